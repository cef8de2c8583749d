/*
 * Defines and runs a salesperson commission summary report. GetReportParams builds the report
 * registration: permissions, date filters, a summary-mode list and a price-mode list, plus "Query"
 * as the method that runs the report. Query gets a main result from DAEmployTargetSummaryReport,
 * derives a column source from it and counts its columns. It stops with a message when there are
 * none. Otherwise the field layout goes into MessageInfo and the SQL text over the pivot result
 * goes into Data. get_report_fields lays out the grid: key columns picked by the chosen summary
 * mode, one numbered column per column-group row, then a subtotal.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
using System.Data.SqlClient;
using System.Data;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 查询导购提成汇总报表
    /// </summary>
    [ApiAttr("查询导购提成汇总报表")]
    public class BLEmployTargetSummaryReport : BaseBusiness
    {
        [ApiAttr("report.define.employ.targetsummary.get", "查询导购提成汇总报表")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity rst = new CloudDataEntity();

            DefineReportRegister define = new DefineReportRegister();
            define.report_type = EnumDefineReport.SY;
            // The default summary mode must be one of the options get_filter_summary offers. A
            // SuperRoot user only gets the first two options, so the first is the default here.
            string Filter_Name = "按营业员汇总";
            // Non-SuperRoot users also get the ManageDepot permission and default to the
            // date+store+salesperson mode. Export is added for every user.
            if (self.Params.UserType != EnumUserType.SuperRoot)
            {
                Filter_Name = "按日期+店铺+营业员汇总";
                //指定权限
                define.AddPower(EnumDefinePower.ManageDepot);
            }
            //指定权限
            define.AddPower(EnumDefinePower.Export);
            //查询条件
            define.AddFilter(
                new DefineReportParam(EnumDefineParam.Date, "filter_date", "按日期查询", "查询条件", null, null, false),
                new DefineReportParam(EnumDefineParam.Date, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.Select, "filter_summary", "汇总方式", "默认", Filter_Name, get_filter_summary(), true),
                new DefineReportParam(EnumDefineParam.Select, "filter_show", "取值方式", "默认", "取结算价", get_filter_show(), true)
                );

            // Names the public method the framework calls to run the report. It must match Query
            // below.
            define.report_query = "Query";

            rst.Data = JsonHelper.ModelToJson(define);

            return rst;
        }

        private DbArray get_filter_summary()
        {
            DbArray rst = new DbArray();

            rst.Add(new DbObject("value", "按营业员汇总"));
            rst.Add(new DbObject("value", "按日期+营业员汇总"));

            // Uses the same test as GetReportParams, so the non-SuperRoot default value is always
            // present in this list.
            if (self.Params.UserType != EnumUserType.SuperRoot)
            {
                rst.Add(new DbObject("value", "按日期+店铺+营业员汇总"));
            }


            return rst;

        }

        private DbArray get_filter_show()
        {
            DbArray rst = new DbArray();

            rst.Add(new DbObject("value", "取结算价"));
            rst.Add(new DbObject("value", "取实销价"));

            return rst;
        }


        public CloudDataEntity Query()
        {
            CloudDataEntity rst = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DAEmployTargetSummaryReport da = new DAEmployTargetSummaryReport();

                // Order matters: the column source is built from the main result, and the count is
                // read from the column source.
                string tb_main = da.QueryData_Rises_Main(db, self.Params);
                string tb_column = da.QueryData_Column(db, tb_main);
                int tb_column_n = da.QueryData_ColumnNumber(db, tb_column);

                // With zero columns there is nothing to pivot, so no field layout is built.
                if (tb_column_n > 0)
                {
                    DbArray rises_arr = da.QuerySizeGroup(db, tb_column, self.Params);

                    // Field layout JSON goes in MessageInfo, while Data carries only SQL text and
                    // not rows.
                    rst.MessageInfo = JsonHelper.ModelToJson(get_report_fields(rises_arr));
                    // The name returned by the pivot step is wrapped as "select * from <name> as
                    // tb".
                    rst.Data = "select * from " + da.QueryData_Rises_Pivot(db, tb_main, tb_column, tb_column_n, self.Params) + " as tb";
                    rst.Value = "xuhao";
                }
                else
                {
                    throw new ResultException("无数据，请重新选择查询条件！");
                }
            }
            return rst;
        }
        private CustomReportFieldsArray get_report_fields(DbArray rises_arr)
        {
            CustomReportFieldsArray rst = new CustomReportFieldsArray();

            // Exact string match against the option values above. Any other value reaches the
            // exception below.
            if (self.Params.Get("filter_summary").Value == "按营业员汇总")
            {
                rst.AddRange(
                    new CustomReportFields("employeid", "营业员编号", 90, EnumFieldSummany.None, "", ""),
                    new CustomReportFields("employe_name", "营业员名称", 90, EnumFieldSummany.None, "", "")
                    );
            }
            else if (self.Params.Get("filter_summary").Value == "按日期+营业员汇总")
            {
                rst.AddRange(
                    new CustomReportFields("sure_date", "销售日期", 130, EnumFieldSummany.None, "", ""),
                    new CustomReportFields("employeid", "营业员编号", 90, EnumFieldSummany.None, "", ""),
                    new CustomReportFields("employe_name", "营业员名称", 90, EnumFieldSummany.None, "", "")
                    );
            }
            else if (self.Params.Get("filter_summary").Value == "按日期+店铺+营业员汇总")
            {
                rst.AddRange(
                    new CustomReportFields("sure_date", "销售日期", 130, EnumFieldSummany.None, "", ""),
                    new CustomReportFields("depotid", "店铺编号", 90, EnumFieldSummany.None, "", ""),
                    new CustomReportFields("depot_name", "店铺名称", 90, EnumFieldSummany.None, "", ""),
                    new CustomReportFields("employeid", "营业员编号", 90, EnumFieldSummany.None, "", ""),
                    new CustomReportFields("employe_name", "营业员名称", 90, EnumFieldSummany.None, "", "")
                    );
            }
            else
            {
                throw new Exception("汇总方式错误！");
            }

            foreach (DbObject obj in rises_arr)
            {

                // Gives 1-based positions, so the third row becomes field "size3". Its caption
                // joins st_mbtype and dis_desc with "|".
                int index = rises_arr.IndexOf(obj) + 1;

                rst.AddRange(
                        new CustomReportFields("size" + index, obj.GetString("st_mbtype") + "|" + obj.GetString("dis_desc"), 80, EnumFieldSummany.Sum, "", "")

                );
            }
            // A summed "sums" subtotal column always comes last, after every size column.
            rst.AddRange(

                 new CustomReportFields("sums", "小计", 90, EnumFieldSummany.Sum, "", "")

                );

            return rst;
        }
    }
}
