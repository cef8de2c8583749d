/*
 * Registers a promotion discount detail report and supplies its data query. OtherDepotStockReport
 * returns the report definition: a data-table layout, access powers and a date-range filter, with
 * report_query naming GetReportData as the data step. GetReportData has the data-access layer fill
 * a table for the current request parameters. It then returns a SELECT over that table, together
 * with the column layout from GetRportField and xuhao as the row-number column.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
using System;
using System.Collections.Generic;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 促销活动折扣明细报表
    /// </summary>
    [ApiAttr("促销活动折扣明细报表")]
    public class BLPromotionDiscountReport : BaseBusiness
    {
        /// <summary>
        /// 报表参数
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.promotion.discount.get", "查询促销活动折扣明细报表")]
        public CloudDataEntity OtherDepotStockReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister report = new DefineReportRegister();
            report.report_type = EnumDefineReport.tDataTable;
            // Admin power is added for every user type except shop users; the reading power below
            // is added for all users.
            if (self.Params.UserType != EnumUserType.asShop)
            {
                report.AddPower(EnumDefinePower.tAdmin);
            }
            report.AddPower(EnumDefinePower.tUserReading);
            // The start date defaults to the first of the current month, e.g. a request on the
            // 17th gives that month's day 01; the end date defaults to the current time.
            report.AddFilter(new DefineReportParam(EnumDefineParam.tDate, "filter_begdate", "开始日期", "查询条件",DateTime.Now.ToString("yyyy-MM-01")));
            report.AddFilter(new DefineReportParam(EnumDefineParam.tDate, "filter_enddate", "结束日期", "查询条件",DateTime.Now));


            // This string equals the name of GetReportData in this class.
            report.report_query = "GetReportData";
            result.Data = report.ModelToJson();
            return result;
        }

        public List<CloudFieldEntity> GetRportField()
        {
            List<CloudFieldEntity> listfield = new List<CloudFieldEntity>();
            // Each entry takes an id, the column key, its caption and a width; amount and quantity
            // columns add SUM as the last argument, and discount and rate columns add AVG.
            listfield.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001,"xuhao","序号",60),
                new CloudFieldEntity(100002,"depotid","店铺编号",88),
                new CloudFieldEntity(100003,"depot_name","店铺名称",100),
                new CloudFieldEntity(100004,"sure_date","销售日期",100),
                new CloudFieldEntity(100005,"code","销售单号",170),
                new CloudFieldEntity(100006,"st_year","年份",60),
                new CloudFieldEntity(100007,"st_month","季节",60),
                new CloudFieldEntity(100007,"st_brand","品牌",60),
                new CloudFieldEntity(100008,"styleid","款式编号",100),
                new CloudFieldEntity(100009,"style_name","款式名称",100),
                new CloudFieldEntity(100010,"colorid","颜色编号",80),
                new CloudFieldEntity(100011,"color_name","颜色名称",80),
                new CloudFieldEntity(100012,"sizeid","尺码编号",60),
                new CloudFieldEntity(100013,"jpsums","原价金额",95,"","SUM"),
                new CloudFieldEntity(100014,"discount","折扣",77,"","AVG"),
                new CloudFieldEntity(100015,"spsums","结算价金额",95,"","SUM"),
                new CloudFieldEntity(100016,"rlsums","让利金额",95,"","SUM"),
                new CloudFieldEntity(100017,"fcalcsums","实销金额",95,"","SUM"),
                new CloudFieldEntity(100018,"nums","销售数量",70,"","SUM"),
                new CloudFieldEntity(100019,"sales_name","方案名称",100),
                new CloudFieldEntity(100020,"act_name","活动名称",100),
                new CloudFieldEntity(100021,"cxdisc","折算折扣",80,"","AVG"),
                new CloudFieldEntity(100022,"actcxdisc","实际折扣",77,"","AVG"),
                new CloudFieldEntity(100023,"cxprice","实际折扣金额",95,"","SUM"),
                new CloudFieldEntity(100024,"employee_name","营业员",88),
                new CloudFieldEntity(100025,"disocunt_rate","折实率",77,"","AVG")
            });
            return listfield;
        }

        public CloudDataEntity GetReportData()
        {
            using (DbReport db = self.GetDbReport())
            {
                DAPromotionDiscountReport da = new DAPromotionDiscountReport();
                // The data-access call receives the open connection and the request parameters and
                // returns a table name; the text built below only reads from that table.
                string tablename = da.GetReportData(db, self.Params);

                CloudDataEntity dataResult = new CloudDataEntity();
                dataResult.MessageInfo = GetRportField().ModelToJson();
                // Data carries SQL text, not rows; it is built while the connection is open but is
                // not executed in this method.
                dataResult.Data = string.Format(@"SELECT * FROM {0}", tablename);
                // Value names xuhao, the first column in GetRportField.
                dataResult.Value = "xuhao";
                return dataResult;

            }
        }
    }
}
