/*
 * Serves a designer gross-margin report that requires both cost and sales permission. GetReport
 * registers only a begin and end date filter and names Query as the data method. Query returns a
 * fixed column header from get_report_fields together with a SQL select over the table that
 * DADesignerMLRate.GetSeatStyCol builds from the request parameters. The header does not depend on
 * the query result, so its field names have to line up with the columns GetSeatStyCol produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;



namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("设计师毛利率分析")]
    public class BLDesignerMLRate : BaseBusiness
    {
        /// <summary>
        /// 【利润报表分析】设计师毛利率分析
        /// </summary>
        [ApiAttr("report.newcustom.designer.mlrate.get","设计师毛利率分析")]
        public CloudDataEntity GetReport()
        {
            var ret = new CloudDataEntity();
            var register = new DefineReportRegister();
            register.report_type = EnumDefineReport.报表_成本毛利分析;
            register.AddPower(EnumDefinePower.POWER_COST);
            register.AddPower(EnumDefinePower.POWER_SALE);
            // The begin date defaults to the first of the current month through the yyyy-MM-01
            // format string; the end date defaults to the current time.
            register.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.Date, "filter_begdate", "开始日期", "查询条件", System.DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "结束日期", "查询条件", System.DateTime.Now)});
            register.report_query = "Query";
            ret.Data = JsonHelper.ModelToJson(register);
            return ret;
        }

       /// <summary>
       /// 表头字段
       /// </summary>
       private List<CloudFieldEntity> get_report_fields()
        {
            // Each field gets a numeric id, a name, a caption and a width. Quantity and amount
            // columns pass SUM as the fifth argument, while the sell-through, cost, profit and
            // margin columns leave it empty.
            List<CloudFieldEntity> ret = new List<CloudFieldEntity>();
            ret.AddRange(new CloudFieldEntity[]{
               new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "", true, false, 0),
			   new CloudFieldEntity(100002, "st_stylist", "设计师", 80, "", "", true, false, 0),
			   new CloudFieldEntity(100003, "st_year", "款式年份", 80, "", "", true, false, 0),
			   new CloudFieldEntity(100004, "st_month", "款式季节", 80, "", "", true, false, 0),
			   new CloudFieldEntity(100005, "styleid", "款式编号", 80, "", "", true, false, 0),
			   new CloudFieldEntity(100006, "style_name", "款式名称", 80, "", "", true, false, 0),
               new CloudFieldEntity(100007, "ljjrnums", "累计净入库", 80, "", "SUM", true, false, 0),
               new CloudFieldEntity(100008, "k_nums", "库存数量(当前)", 95, "", "SUM", true, false, 0),
               new CloudFieldEntity(100009, "nums", "时间段销售数量", 100, "", "SUM", true, false, 0),
               new CloudFieldEntity(100010, "dpmoney", "时间段销售吊牌金额", 110, "", "SUM", true, false, 0),
               new CloudFieldEntity(100011, "fcalcsums", "时间段销售结算金额", 110, "", "SUM", true, false, 0),
               new CloudFieldEntity(100012, "ljnums", "累计销售数量", 80, "", "SUM", true, false, 0),
               new CloudFieldEntity(100013, "ljdpmoney", "累计销售吊牌额", 90, "", "SUM", true, false, 0),
               new CloudFieldEntity(100014, "ljfcalcsums", "累计销售结算额", 90, "", "SUM", true, false, 0),
			   new CloudFieldEntity(100015, "gql", "售罄率", 90, "", "", true, false, 0),
               new CloudFieldEntity(100017, "j_cost", "成本金额", 80, "", "", true, false, 0),
               new CloudFieldEntity(100018, "ml", "毛利", 80, "", "", true, false, 0),
               new CloudFieldEntity(100019, "mll", "毛利率(%)", 80, "", "", true, false, 0)});
            return ret;
        }

        /// <summary>
        /// 报表查询接口
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity ret = new CloudDataEntity();
          
            using (DbReport dbreport = this.self.GetDbReport())
            {
                DADesignerMLRate sys = new DADesignerMLRate();
                // The header is serialized before the SQL is built and does not depend on the
                // data. Data is SQL text rather than rows, and Value names the xuhao serial
                // column.
                ret.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                ret.Data = "select * from " + sys.GetSeatStyCol(dbreport, this.self.Params) + "";
                ret.Value = "xuhao";
            }
            return ret;
        }
    }
}
