/*
 * Builds a gross margin report by small category, broken out by month between two dates. GetReport
 * registers a warehouse report with start and end date filters. Query asks DAGrossProfitMarginxl
 * for the list of months in the range and then builds the report source from that list. It builds
 * the matching column list from the same months. Each month adds five columns named by a prefix
 * plus the month value, and five total columns follow all the months.
 */
using RENVAREX.NewCustomReport.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    /// <summary>
    /// 固定报表-毛利率查询（小类）
    /// </summary>
    [ApiAttr("固定报表-毛利率查询（小类）")]
    public class BLGrossProfitMarginxl : BaseBusiness
    {
        #region   01毛利率查询   report.newcustom.profitmarginxl.get
        /// <summary>
        /// 01毛利率查询  report.newcustom.profitmarginxl.get
        /// </summary>
        /// <param name="") filter_begdate">开始日期</param>
        /// <param name="") filter_enddate">结束日期</param>
        /// <returns></returns>
        [ApiAttr("report.newcustom.profitmarginxl.get", "毛利率查询（小类）")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity default_entity = new CloudDataEntity();
            var reg = new DefineReportRegister()
            {
                report_type = EnumDefineReport._仓库,
            };
            // Two powers are added: system administrator and advanced data.
            reg.AddPower(EnumDefinePower._系统管理员);
            reg.AddPower(EnumDefinePower._高级数据权限);
            // The start date defaults to day 01 of the current month, given as text. The end date
            // defaults to the current moment, given as a DateTime.
            reg.AddFilter(
                new DefineReportParam(EnumDefineParam._时间, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam._时间, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true)
                );
            reg.report_query = "Query";
            default_entity.Data = JsonHelper.ModelToJson(reg);
            return default_entity;
        }
        #endregion

        #region  01毛利率查询  report.newcustom.profitmarginxl.get
        /// <summary>
        /// 01毛利率查询  report.newcustom.profitmarginxl.get
        /// </summary>
        /// <returns></returns>
        private CustomReportFieldsArray get_report_fields(DbArray arr)
        {
            CustomReportFieldsArray custom_fields = new CustomReportFieldsArray();
            // Five fixed grouping columns open the list: row number, brand, year, season and small
            // category.
            custom_fields.AddRange(new CustomReportFields[]{
                new CustomReportFields("xuhao", "序号", 55, EnumFieldSummany._String, "", ""),
                 new CustomReportFields("lookname", "品牌", 80, EnumFieldSummany._String, "", ""),
                  new CustomReportFields("st_year", "年份", 90, EnumFieldSummany._String, "", ""),
                  new CustomReportFields("st_month", "季节", 90, EnumFieldSummany._String, "", ""),
                  new CustomReportFields("st_xl", "小类", 80, EnumFieldSummany._String, "", "")
            });

            // Each month in arr adds columns for settlement sales, tag price sales, cost, profit
            // and margin, with names ending in the months value. Example: months M1 and M2 give
            // xsM1 through mllM1, then xsM2 through mllM2, so two months make 5 + 10 + 5 = 20
            // columns.
            foreach (DbObject item in arr)
            {
                // The two sales amounts use the _Money summary kind, while cost, profit and margin
                // use _String.
                custom_fields.AddRange(new CustomReportFields[]{
                  new CustomReportFields("xs"+item.GetString("months"), item.GetString("months")+"|销售结算金额",100, EnumFieldSummany._Money, "", ""),
                  new CustomReportFields("dp"+item.GetString("months"), item.GetString("months")+"|销售吊牌金额",100, EnumFieldSummany._Money, "", ""),
                  new CustomReportFields("cb"+item.GetString("months"), item.GetString("months")+"|成本金额",88, EnumFieldSummany._String, "", ""),
                  new CustomReportFields("ml"+item.GetString("months"), item.GetString("months")+"|毛利",88, EnumFieldSummany._String, "", ""),
                  new CustomReportFields("mll"+item.GetString("months"), item.GetString("months")+"|毛利率%",88, EnumFieldSummany._String, "", "")
              });
            }
            // The five totals follow all the month blocks and use the same summary kinds as the
            // month columns.
            custom_fields.AddRange(new CustomReportFields[]{
                  new CustomReportFields("totalxs",  "合计|销售结算金额",88, EnumFieldSummany._Money, "", ""),
                  new CustomReportFields("totaldp", "合计|销售吊牌金额",88, EnumFieldSummany._Money, "", ""),
                  new CustomReportFields("totalcb", "合计|成本金额",88, EnumFieldSummany._String, "", ""),
                  new CustomReportFields("totalml", "合计|毛利",88, EnumFieldSummany._String, "", ""),
                  new CustomReportFields("totalmll", "合计|毛利率%",88, EnumFieldSummany._String, "", "")
              });

            return custom_fields;
        }

        #endregion

        #region   01毛利率查询    report.newcustom.profitmarginxl.get
        /// <summary>
        /// 01毛利率查询   report.newcustom.profitmarginxl.get
        /// </summary>
        /// <param name="") filter_begdate">开始日期</param>
        /// <param name="") filter_enddate">结束日期</param>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            CloudDataEntity default_entity = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DAGrossProfitMarginxl da = new DAGrossProfitMarginxl();
                // GetTempTable is read once for the month step and again for the report step.
                string tablename = self.GetTempTable;
                // GetMonth has to run first, because its month list drives both GetRepot1 and the
                // column list.
                DbArray arr = da.GetMonth(db, self.Params, tablename);
                string tablename2 = self.GetTempTable;
                // The report data is built from tablename2 and the month list; tablename is not
                // passed to this call.
                default_entity.Data = "select * from " + da.GetRepot1(db, self.Params, tablename2, arr);
                default_entity.Value = "xuhao";
                // The columns are built after the data text but from the same arr, so their month
                // suffixes match the months used for the data.
                default_entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields(arr));
            }
            return default_entity;
        }
        #endregion


    }
}
