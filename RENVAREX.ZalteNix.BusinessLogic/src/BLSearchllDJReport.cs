/*
 * Defines and runs a deposit report per shop. Register returns a report definition with a
 * date-range filter, and its report_query names the Query method. Query returns the column layout
 * together with the query text. Both are built from the same payment-way list, so each payment way
 * gets its own received-deposit column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using RENVAREX.ZalteNix.DataAccess;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    [ApiAttr("查询店铺订金报表")]
    public class BLSearchllDJReport : BaseBusiness
    {
        [ApiAttr("report.define.depotdj.register", "查询店铺订金报表")]
        public CloudDataEntity Register()
        {
            CloudDataEntity res = new CloudDataEntity();
            DefineReportRegister p = new DefineReportRegister();

            p.report_type = EnumDefineReport.statem;
            // Users of type Depot get no Depot power entry on the definition; every other user
            // type gets one.
            if (self.Params.UserType != EnumUserType.Depot)
            {
                p.AddPower(EnumDefinePower.Depot);
            }

            // The start date defaults to day 01 of the current month, given as a yyyy-MM-01
            // string, while the end date is the current DateTime value itself.
            p.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.Date, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null),
                new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null)});
            p.report_query = "Query";

            res.Data = JsonHelper.ModelToJson(p);
            return res;
        }

        /// <summary>
        /// Fixed list of six CloudFieldEntity items that does not depend on payment ways.
        /// </summary>
        private List<CloudFieldEntity> getDepotDJFields()
        {
            List<CloudFieldEntity> res = new List<CloudFieldEntity>();
            res.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001, "xuhao", "序号", 60, "", "SUM"),
                    new CloudFieldEntity(100002, "bill_date", "日期", 90),                    
                    new CloudFieldEntity(100003, "depotid", "店铺编号", 120),
                    new CloudFieldEntity(100003, "depot_name", "店铺名称", 120),
                    new CloudFieldEntity(100004, "sums", "已收订金", 100, "", "SUM"),
                    new CloudFieldEntity(100005, "su_sums", "使用订金", 100, "", "SUM")});
            return res;
        }
        private CustomReportFieldsArray get_report_fields(DbArray payway)
        {
            CustomReportFieldsArray res = new CustomReportFieldsArray();
            res.AddRange(new CustomReportFields[]{
                    new CustomReportFields("xuhao", "序号", 60, EnumFieldSummany.None),
                    new CustomReportFields("bill_date", "日期", 90),
                    new CustomReportFields("depotid", "店铺编号", 120),
                    new CustomReportFields("depot_name", "店铺名称", 120),
                    new CustomReportFields("d_type_name", "订金类型", 120)});
            // Adds one summed column per payment way, placed between d_type_name and su_sums: a
            // way named "W" yields field "xW" with the caption 已收订金|W.
            for (int i = 0; i < payway.Count; i++)
            {
                res.AddRange(new CustomReportFields[]{
                    new CustomReportFields("x" + payway[i].GetString("name"), "已收订金|" + payway[i].GetString("name"), 80, EnumFieldSummany.Sum)});
            }
            res.AddRange(new CustomReportFields[]{
                    new CustomReportFields("su_sums", "使用订金", 100, EnumFieldSummany.Sum),
                    new CustomReportFields("yt_sums", "已退订金", 100, EnumFieldSummany.Sum),
                    new CustomReportFields("selltype", "维修类型", 100),
                    new CustomReportFields("chargesums", "维修金额", 100, EnumFieldSummany.Sum)});
            return res;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbReport query = this.self.GetDbReport())
            {
                DASearchllDJReport da = new DASearchllDJReport();
                // payWay is fetched first because both the report text and the field list depend
                // on it.
                DbArray payWay = da.GetPayWay(query, self.Params);
                //查询结果
                result.Data = "select * from "+da.getDepotDJReport(query, self.Params,payWay);
                result.MessageInfo = JsonHelper.ModelToJson(get_report_fields(payWay));
                // Value holds the field name xuhao.
                result.Value = "xuhao";

            }
            return result;
        }
    }
}
