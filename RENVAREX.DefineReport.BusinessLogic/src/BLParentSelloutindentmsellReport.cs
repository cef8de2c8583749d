/*
 * Describes and serves a settlement-party dispatch and return report in two calls. GetReportParams
 * returns a JSON register holding the query type, two permission flags, a start and end date
 * filter and the column list from get_report_fields, and it names Query as the query method. Query
 * reads no rows itself. It asks DAParentSelloutindentmsellReport for a table source built from the
 * request parameters and returns SQL text that numbers those rows, plus the ordering columns in
 * Value. The system_xuhao column made by that SQL is the first entry of the column list, so the
 * two names must stay the same.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess.综合类报表;
namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("固定报表-综合类报表-查询一级结算方发退货表")]
    public class BLParentSelloutindentmsellReport : BaseBusiness
    {
        [ApiAttr("report.definereport.parentselloutindentmsell.get", "查询一级结算方发退货表")]
        public CloudDataEntity GetReportParams()
        {
            // The register is built by chaining: each AddPower, AddFilter and AddFields call works
            // on the result of the previous one, and the finished object is serialised to JSON as
            // Data. The start date uses the format yyyy-MM-01, which keeps the current year and
            // month but fixes the day to 01, while the end date defaults to today.
            return new CloudDataEntity
                       {
                           Data =
                               JsonHelper.ModelToJson(new DefineReportRegister
                                                          {
                                                              report_type = EnumDefineReport.查询,
                                                              report_query = "Query"
                                                          }.AddPower(EnumDefinePower.联盟店).AddPower(
                                                              EnumDefinePower.跨地区).AddFilter(
                                                                  new List<DefineReportParam>
                                                                      {
                                                                          new DefineReportParam(EnumDefineParam.日期,
                                                                                                "filter_begdate",
                                                                                                "开始日期",
                                                                                                remark: "查询条件",
                                                                                                input_value:
                                                                                                    DateTime.Now.ToString
                                                                                                    ("yyyy-MM-01")),
                                                                          new DefineReportParam(EnumDefineParam.日期,
                                                                                                "filter_enddate",
                                                                                                "结束日期",
                                                                                                remark: "查询条件",
                                                                                                input_value:
                                                                                                    DateTime.Now.ToString
                                                                                                    ("yyyy-MM-dd"))
                                                                      }).AddFields(
                                                                          get_report_fields()))
                       };
        }

        /// <summary>
        /// Returns SQL text rather than rows; the database connection is held only while the data
        /// access object builds the FROM source from self.Params.
        /// </summary>
        public CloudDataEntity Query()
        {
            var cde = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                var da = new DAParentSelloutindentmsellReport();
                // Whatever getReportData returns is appended directly after FROM, so it must be
                // usable as a table source, such as a table name or an aliased subquery. If it
                // returned #t, Data would read SELECT ROW_NUMBER() OVER(ORDER BY
                // merchantid,form_type,code,styleid) AS system_xuhao,* FROM #t.
                cde.Data = "SELECT ROW_NUMBER() OVER(ORDER BY merchantid,form_type,code,styleid) AS system_xuhao,* FROM " +
                           da.getReportData(db, self.Params);
                // Value carries the same four columns, in the same order, as the ORDER BY of the
                // ROW_NUMBER window; changing one without the other makes them disagree.
                cde.Value = "merchantid,form_type,code,styleid";
            }
            return cde;
        }

        /// <summary>
        /// Every column is registered with the same first argument, 100001. nums and spsums are
        /// summed, while merchantid, colorid and sure_date pass an empty aggregate explicitly; the
        /// rest take the constructor's default.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            var fileds = new List<CloudFieldEntity>
            {
                    new CloudFieldEntity(100001, "system_xuhao", "序号", 60),
                    new CloudFieldEntity(100001, "merchantid", "一级结算方编号", 100,aggregate:""),
                    new CloudFieldEntity(100001, "merchant_name", "一级结算方名称", 100),
                    new CloudFieldEntity(100001, "merchant_f_name", "一级结算方全称", 100),
                    new CloudFieldEntity(100001, "form_type_name", "业务类别", 100),
                    new CloudFieldEntity(100001, "selltype", "单据类型", 100),
                    new CloudFieldEntity(100001, "code", "单据编号", 160),
                    new CloudFieldEntity(100001, "cr_name", "制单人", 100),
                    new CloudFieldEntity(100001, "styleid", "款式编码", 100),
                    new CloudFieldEntity(100001, "style_name", "款式名称", 150),
                    new CloudFieldEntity(100001, "st_year", "款式年份", 60),
                    new CloudFieldEntity(100001, "st_month", "款式季节", 80),
                    new CloudFieldEntity(100001, "sizeid", "尺码", 60),
                    new CloudFieldEntity(100001, "colorid", "颜色编号", 80, aggregate: ""),
                    new CloudFieldEntity(100001, "colorname", "颜色名称", 80),
                    new CloudFieldEntity(100001, "sure_date", "登账日期", 80, aggregate: ""),
                    new CloudFieldEntity(100001, "x_price", "现价", 70),
                    new CloudFieldEntity(100001, "discount", "折扣", 70),
                    new CloudFieldEntity(100001, "s_price", "结算价", 70),
                    new CloudFieldEntity(100001, "nums", "数量", 70, aggregate:"SUM"),
                    new CloudFieldEntity(100001, "spsums", "结算金额", 80, aggregate: "SUM"),
                    new CloudFieldEntity(100001, "comment", "单据备注", 80)
            };
            return fileds;
        }
    }
}
