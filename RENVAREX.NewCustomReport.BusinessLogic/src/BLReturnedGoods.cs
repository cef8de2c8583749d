/*
 * Defines a returns report in two steps. GetReport returns a JSON registration holding
 * permissions, four date filters and the name of the query method. Query answers that method with
 * the column definitions plus SQL text, not rows. It chains three DAReturnedGoods calls: the style
 * condition from the first feeds the second, and both feed the third, whose result becomes the
 * FROM source of a numbered select.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENVAREX.NewCustomReport.DataAccess;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using System.Data.SqlClient;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("退换货报表")]
    public class BLReturnedGoods:BaseBusiness
    {
        /// <summary>
        /// 退换货报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.newcustom.returnedgoods.get", "退换货报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister r = new DefineReportRegister();
            r.report_type = EnumDefineReport.BillReport;

            // Every user type except Depot gets the depot permission attached.
            if (self.Params.UserType != EnumUserType.Depot)
            {
                r.AddPower(EnumDefinePower.DepotPower);
            }

            // Two separate date ranges are registered, one for the return and one for the original
            // sale. The format string fixes the day at 01, so in mid-March each begin date
            // defaults to yyyy-03-01, while each end date defaults to the current moment.
            r.AddFilter(new DefineReportParam[]{
                new DefineReportParam(
                    EnumDefineParam.Date, "filter_begdate", "退货开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(
                    EnumDefineParam.Date, "filter_enddate", "退货结束日期", "查询条件", DateTime.Now, null, true),
                new DefineReportParam(
                    EnumDefineParam.Date, "xsfilter_begdate", "销售开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(
                    EnumDefineParam.Date, "xsfilter_enddate", "销售结束日期", "查询条件", DateTime.Now, null, true)});

            // Matches the name of the Query method below.
            r.report_query = "Query";

            result.Data = JsonHelper.ModelToJson(r);

            return result;
        }

        /// <summary>
        /// Builds the column list that Query returns in MessageInfo. The ids are unique but not in
        /// display order: 100015 and 100016 sit between 100005 and 100006. Only nums, x_price and
        /// fcalcsums carry the SUM aggregate.
        /// </summary>
        List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();

            fields.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "", true, false),
                new CloudFieldEntity(100002, "set_date", "退货日期", 80),
                new CloudFieldEntity(100003, "code", "退货单号", 160),
                new CloudFieldEntity(100004, "cz_id", "退货商品购买时的单号", 160),
                new CloudFieldEntity(100005, "sure_name", "退货经手人"),
                new CloudFieldEntity(100015, "emp_code", "营业员编号",100),
                new CloudFieldEntity(100016, "emp_name", "营业员名称",120),
                new CloudFieldEntity(100006, "st_type", "款式种类"),
                new CloudFieldEntity(100007, "styleid", "退货款号"),
                new CloudFieldEntity(100008, "colorid", "颜色"),
                new CloudFieldEntity(100009, "colorname", "颜色名称"),
                new CloudFieldEntity(100010, "sizeid", "尺码"),
                new CloudFieldEntity(100011, "nums", "数量", 80, "", "SUM"),
                new CloudFieldEntity(100012, "x_price", "吊牌价", 80, "", "SUM"),
                new CloudFieldEntity(100013, "fcalcsums", "退货实际金额", 80, "", "SUM"),
                new CloudFieldEntity(100014, "comment", "备注", 240)
            });

            return fields;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbReport dbReport = self.GetDbReport())
            {
                DAReturnedGoods danj = new DAReturnedGoods();

                string tempTable = self.GetTempTable;

                result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());

                // The style condition is computed once, used as an input to the sales condition,
                // and also passed on to GetALL.
                string style_where=danj.GetSeatStyCol(dbReport,self.Params);//款式条件

                string serch_condition = danj.GetSeatStyColxs(dbReport, self.Params, style_where);
                
                //查询类容
                result.Data = "select  ROW_NUMBER() OVER (ORDER BY styleid,nums,cz_id,set_date,code) xuhao,* from "+danj.GetALL(dbReport,self.Params,style_where,serch_condition);
                
                //支持sum
                result.Value = "styleid,nums,cz_id,set_date,code";
            }

            return result;
        }
    }
}
