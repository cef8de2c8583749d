/*
 * Builds a salesperson performance report whose payment-method columns are found at query time.
 * GetReport registers a date range and requires sales permission except for store-manager users.
 * Query calls DAEmpAchievementSkfs in a fixed order: QueryMainReport fills a table, QueryColumn
 * derives the pivot column list from it, and QueryColumnNumber counts those columns. Only when the
 * count is positive are the column rows fetched for the header and the pivoted SQL built.
 * SingleRisesFields turns those rows into one column each plus a total column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;



namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("营业员业绩分析报表")]
    public class BLEmpAchievementSkfs : BaseBusiness
    {
        [ApiAttr("report.newcustom.emp.achievement.get","营业员业绩分析报表")]
        public CloudDataEntity GetReport()
        {
            var ret = new CloudDataEntity();
            var register = new DefineReportRegister();
            register.report_type = EnumDefineReport.报表_综合查询;

            // Store managers get the report without the sales permission requirement; every other
            // user type must hold it.
            if (this.self.Params.UserType != EnumUserType.店长)
            {
                register.AddPower(EnumDefinePower.POWER_SALE);
            }

            register.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.Date, "filter_begdate", "开始日期", "查询条件", System.DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "结束日期", "查询条件", System.DateTime.Now)});
            register.report_query = "Query";
            ret.Data = JsonHelper.ModelToJson(register);
            return ret;
        }
        private CustomReportFieldsArray get_report_fields(DbArray rises_arr)
        {
            CustomReportFieldsArray qarr = new CustomReportFieldsArray();
            qarr.AddRange(new CustomReportFields[]{
			  new CustomReportFields("depotid","店铺编号",80, EnumFieldSummany.SUMMANY_SINGLE, "", ""),
              new CustomReportFields("depot_name", "店铺名称", 80, EnumFieldSummany.SUMMANY_SUM, "", ""),
              new CustomReportFields("empcode","营业员编号",80, EnumFieldSummany.SUMMANY_SUM, "", ""),
              new CustomReportFields("empname","营业员名称",80, EnumFieldSummany.SUMMANY_SUM, "", "")});
            // Payment-method columns sit between the employee columns and the rate columns. Each
            // takes its field name from col_field and its caption from skfs_name, and the group
            // ends with the skfs_total column.
            SingleRisesFields(qarr, rises_arr, "col_field", "收款方式", "skfs_name", true, "skfs_total", 75, EnumFieldSummany.SUMMANY_SUBTOTAL); //收款方式字段组装
            qarr.AddRange(new CustomReportFields[]{
              new CustomReportFields("join_rate","连带率",80, EnumFieldSummany.SUMMANY_SUM, "", ""),
              new CustomReportFields("money_rate","金额占比",80, EnumFieldSummany.SUMMANY_SUM, "", ""),
              new CustomReportFields("xuhao","排名",80, EnumFieldSummany.SUMMANY_SUM, "", "")});
            return qarr;
        }
        public CloudDataEntity Query()
        {
            CloudDataEntity ret = new CloudDataEntity();
            using (DbReport dbreport = this.self.GetDbReport())
            {
                DAEmpAchievementSkfs sys = new DAEmpAchievementSkfs();
                string tablename = sys.QueryMainReport(dbreport, this.self.Params);
                string pivot_in = sys.QueryColumn(dbreport, tablename);
                int columnnubmer = sys.QueryColumnNumber(dbreport, pivot_in);
                // With zero pivot columns there is nothing to pivot, so the call ends with a
                // ResultException instead of returning an empty report.
                if (columnnubmer > 0)
                {
                    DbArray rises_arr = sys.QueryColumnData(dbreport, pivot_in);
                    ret.MessageInfo = JsonHelper.ModelToJson(get_report_fields(rises_arr));
                    ret.Data = "select * from " + sys.QueryData_Pivot(dbreport, tablename, pivot_in, columnnubmer, this.self.Params) + " as tb";
                    ret.Value = "xuhao";
                }
                else
                {
                    throw new ResultException("没有销售数据！");
                }
            }
            return ret;
        }


        /// <summary>
        /// Appends to qarr in place and returns the same instance. A row whose rises1 column holds
        /// F and whose rises3 column holds N becomes field F with caption rises2|N. The total
        /// column ignores fieldwidth and fieldsummany and uses width 85 with SUMMANY_SUBTOTAL. A
        /// null rises_arr adds nothing, not even the total.
        /// </summary>
        public  CustomReportFieldsArray SingleRisesFields(CustomReportFieldsArray qarr, DbArray rises_arr, string rises1, string rises2, string rises3, bool istotal, string total, int fieldwidth, EnumFieldSummany fieldsummany)
        {
            if (rises_arr != null)
            {
                foreach (DbObject row in rises_arr)
                {
                    qarr.AddRange(new CustomReportFields[]{
		              new CustomReportFields(row.GetString(rises1),rises2+"|"+row.GetString(rises3),fieldwidth,fieldsummany,"","")});
                }
                if (istotal)
                {
                    qarr.AddRange(new CustomReportFields[]{
		              new CustomReportFields(total,"合计金额",85,EnumFieldSummany.SUMMANY_SUBTOTAL,"","")});
                }
            }
            return qarr;
        }
    }
}
