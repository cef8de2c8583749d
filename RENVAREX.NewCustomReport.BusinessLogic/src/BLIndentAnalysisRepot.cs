/*
 * Registers and runs a per-store analysis of ordered, replenished and distributed goods, with
 * per-size columns for demand, allocated, shipped and available quantities, plus optional
 * difference columns. GetReport returns the JSON definition with a date range, three document-type
 * check boxes and three difference check boxes. Query turns the type boxes into a list with
 * Gettype and validates the combination. It then calls DAIndentAnalysisRepot in a fixed order: a
 * first call returns a table name, QueryData_Size reads that table's size rows, and QueryData or
 * QueryData2 builds the final source. The same size rows drive the column layout, so each size
 * becomes one column in every per-size block.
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
    [ApiAttr("订、补、铺货配发差分析表")]
    public class BLIndentAnalysisRepot : BaseBusiness
    {
        [ApiAttr("report.newcustom.indentanalysis.repot", "订、补、铺货配发差分析表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity cloudData = new CloudDataEntity();
            DefineReportRegister defineRepot = new Cloud.Public.Entity.DefineReportRegister();

            defineRepot.report_type = EnumDefineReport.ReportCustom_IndentAnalysisRepot;
            defineRepot.AddPower(EnumDefinePower.Power_OnlyDepot);
            defineRepot.AddPower(EnumDefinePower.Power_AllDepot);
            defineRepot.AddPower(EnumDefinePower.Power_Export);
            defineRepot.AddPower(EnumDefinePower.Power_Print);

            // Only the order box starts checked, so a default run has type "0" and goes through
            // the main branch of Query. The three difference boxes start unchecked; they either
            // add columns or select the difference-only path.
            defineRepot.AddFilter(
                new DefineReportParam(EnumDefineParam.ParamDateTime, "filter_begdate", "开始日期", @"查询条件", DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.ParamDateTime, "filter_enddate", "结束日期", @"查询条件", DateTime.Now),
                new DefineReportParam(EnumDefineParam.ParamCheck, "filter_dh", @"订货", "查询条件", true),
                new DefineReportParam(EnumDefineParam.ParamCheck, "filter_bh", @"补货", "查询条件", false),
                new DefineReportParam(EnumDefineParam.ParamCheck, "filter_ph", @"铺货", "查询条件", false),
                new DefineReportParam(EnumDefineParam.ParamCheck, "filter_xpc", @"需配差", "查询条件", false),
                new DefineReportParam(EnumDefineParam.ParamCheck, "filter_xfc", @"需发差", "查询条件", false),
                new DefineReportParam(EnumDefineParam.ParamCheck, "filter_pfc", @"配发差", "查询条件", false));

            defineRepot.report_query = "Query";

            cloudData.Data = JsonHelper.ModelToJson(defineRepot);

            return cloudData;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity cloudData = new CloudDataEntity();
            // cloudData is created outside the using block so it can be returned after the
            // DbReport is disposed; a ResultException thrown inside still disposes it.
            using (DbReport dbRepot = this.self.GetDbReport())
            {
                DAIndentAnalysisRepot da = new DAIndentAnalysisRepot();
                string type = Gettype();
                // With no document type checked, the only accepted combination is 配发差 alone. The
                // request fails if 配发差 is unchecked or if either 需配差 or 需发差 is checked. For
                // example, 配发差 alone passes, while 配发差 plus 需配差 throws.
                if (type == "")
                {
                    if (this.self.Params.Get("filter_pfc").Value == "False" || this.self.Params.Get("filter_xpc").Value == "True" || this.self.Params.Get("filter_xfc").Value == "True")
                    {
                        throw new ResultException("请选择一种单据类型！");
                    }
                }
                // After the check above, this branch is reached exactly when no document type is
                // checked and only 配发差 is. Every request with a document type goes to the else
                // branch, whatever the difference boxes say.
                if (this.self.Params.Get("filter_pfc").Value == "True" && type == "" && this.self.Params.Get("filter_xpc").Value == "False" && this.self.Params.Get("filter_xfc").Value == "False")
                {
                    // QueryData_Rises returns a table name that QueryData_Size and QueryData2 both
                    // read, so the three calls must run in this order on the same DbReport.
                    string tablename = da.QueryData_Rises(dbRepot, this.self.Params);
                    DbArray arr_size = da.QueryData_Size(dbRepot, tablename);
                    // When no size rows come back, the request ends with an error rather than an
                    // empty result.
                    if (arr_size.Count > 0)
                    {
                        cloudData.MessageInfo = JsonHelper.ModelToJson(get_report_fields2(arr_size));
                        // The DA result is wrapped as "select * from <result> as tb", so it must
                        // be a table expression that accepts that alias.
                        cloudData.Data = @"select * from " + da.QueryData2(dbRepot, tablename, arr_size, this.self.Params) + " as tb";
                        cloudData.Value = "xuhao";
                    }
                    else
                    {
                        throw new ResultException("没有数据！");
                    }
                }
				else
                {
                    // The type string from Gettype, for example "0,2", is passed to
                    // QueryData_Rises_Main together with the two fixed numbers 1012 and 1013. As
                    // in the other branch, the returned table name feeds both QueryData_Size and
                    // QueryData.
                    string tablename = da.QueryData_Rises_Main(dbRepot, this.self.Params, 1012, 1013, type);
                    DbArray arr_size = da.QueryData_Size(dbRepot, tablename);
                    if (arr_size.Count > 0)
                    {
                        cloudData.MessageInfo = JsonHelper.ModelToJson(get_report_fields(arr_size));
                        cloudData.Data = @"select * from " + da.QueryData(dbRepot, tablename, arr_size, this.self.Params) + " as tb";
                        cloudData.Value = "xuhao";
                    }
                    else
                    {
                        throw new ResultException("没有数据！");
                    }
                }
            }
            return cloudData;
        }

        /// <summary>
        /// 组织表头栏目
        /// </summary>
        /// <param name="arr_size"></param>
        /// <returns></returns>
        private CustomReportFieldsArray get_report_fields(DbArray arr_size)
        {
            // Main-branch layout: eleven fixed columns, then one block per measure. In each block,
            // every row of arr_size adds a column keyed by the measure prefix plus its sizegroup
            // and captioned with the measure, "|" and its sizeid, and a _total column closes the
            // block. For example, with sizegroups "1" and "2" the first block is xqnums_1,
            // xqnums_2, xqnums_total. The keys must match the columns that QueryData produces.
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            fields.AddRange(new CustomReportFields[]{
                new CustomReportFields("xuhao","序号",55),
                new CustomReportFields("depotid","店铺编号",90),
                new CustomReportFields("depot_name","店铺名称",100),
                new CustomReportFields("st_area","地区",90),
                new CustomReportFields("d_type","类型",90),
                new CustomReportFields("st_bd","波段",90),
                new CustomReportFields("styleid","款式编号",100),
                new CustomReportFields("style_name","款式名称",120),
                new CustomReportFields("helpid","助记码",120),
                new CustomReportFields("colorid","颜色编号",66),
                new CustomReportFields("color_name","颜色名称",66)});
            foreach (DbObject obj in arr_size)
            {
                fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("xqnums_" + obj.GetString("sizegroup"),"需求数|"+obj.GetString("sizeid"),55,EnumFieldSummany.SUM)});
            }
            fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("xqnums_total","合计",55,EnumFieldSummany.SUM)});

            foreach (DbObject obj in arr_size)
            {
                fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("phnums_" + obj.GetString("sizegroup"),"配货数|"+obj.GetString("sizeid"),55,EnumFieldSummany.SUM)});
            }
            fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("phnums_total","合计",55,EnumFieldSummany.SUM)});
            foreach (DbObject obj in arr_size)
            {
                fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("fhnums_" + obj.GetString("sizegroup"),"发货数|"+obj.GetString("sizeid"),55,EnumFieldSummany.SUM)});
            }
            fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("fhnums_total","合计",55,EnumFieldSummany.SUM)});
            // The three difference blocks appear only when their boxes are checked, in the fixed
            // order 需配差, 需发差, 配发差, between the shipped block and the available-stock block.
            if (this.self.Params.Get("filter_xpc").Value == "True")
            {
                foreach (DbObject obj in arr_size)
                {
                    fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("phcy_" + obj.GetString("sizegroup"),"需配差|"+obj.GetString("sizeid"),55,EnumFieldSummany.SUM)});
                }
                fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("phcy_total","合计",55,EnumFieldSummany.SUM)});
            }
            if (this.self.Params.Get("filter_xfc").Value == "True")
            {
                foreach (DbObject obj in arr_size)
                {
                    fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("fhcy_" + obj.GetString("sizegroup"),"需发差|"+obj.GetString("sizeid"),55,EnumFieldSummany.SUM)});
                }
                fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("fhcy_total","合计",55,EnumFieldSummany.SUM)});
            }
            if (this.self.Params.Get("filter_pfc").Value == "True")
            {
                foreach (DbObject obj in arr_size)
                {
                    fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("pfcy_" + obj.GetString("sizegroup"),"配发差|"+obj.GetString("sizeid"),55,EnumFieldSummany.SUM)});
                }
                fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("pfcy_total","合计",55,EnumFieldSummany.SUM)});
            }
            // The stock block is the only per-size block built without EnumFieldSummany.SUM, and
            // that includes its total.
            foreach (DbObject obj in arr_size)
            {
                fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("stock_" + obj.GetString("sizegroup"),"可配数|"+obj.GetString("sizeid"),55)});
            }
            fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("stock_total","合计",55)});
            return fields;
        }
        private CustomReportFieldsArray get_report_fields2(DbArray arr_size)
        {
            // Difference-only layout: the same fixed columns without d_type, then the allocated
            // and shipped blocks and the 配发差 block. Query calls this only when 配发差 is checked, so
            // that block is always present.
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            fields.AddRange(new CustomReportFields[]{
                new CustomReportFields("xuhao","序号",55),
                new CustomReportFields("depotid","店铺编号",90),
                new CustomReportFields("depot_name","店铺名称",100),
                new CustomReportFields("st_area","地区",90),
                new CustomReportFields("st_bd","波段",90),
                new CustomReportFields("styleid","款式编号",100),
                new CustomReportFields("style_name","款式名称",120),
                new CustomReportFields("helpid","助记码",120),
                new CustomReportFields("colorid","颜色编号",66),
                new CustomReportFields("color_name","颜色名称",66)});
            foreach (DbObject obj in arr_size)
            {
                fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("phnums_" + obj.GetString("sizegroup"),"配货数|"+obj.GetString("sizeid"),55,EnumFieldSummany.SUM)});
            }
            fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("phnums_total","合计",55,EnumFieldSummany.SUM)});
            foreach (DbObject obj in arr_size)
            {
                fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("fhnums_" + obj.GetString("sizegroup"),"发货数|"+obj.GetString("sizeid"),55,EnumFieldSummany.SUM)});
            }
            fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("fhnums_total","合计",55,EnumFieldSummany.SUM)});
            if (this.self.Params.Get("filter_pfc").Value == "True")
            {
                foreach (DbObject obj in arr_size)
                {
                    fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("pfcy_" + obj.GetString("sizegroup"),"配发差|"+obj.GetString("sizeid"),55,EnumFieldSummany.SUM)});
                }
                fields.AddRange(new CustomReportFields[]{
                    new CustomReportFields("pfcy_total","合计",55,EnumFieldSummany.SUM)});
            }
            return fields;
        }
        private string Gettype()
        {
            // Each later test overwrites the earlier ones, so the result lists every checked type
            // in ascending order. With order and distribution checked, type becomes "0", then "2",
            // then "0,2"; all three checked give "0,1,2", and none checked leaves it empty. Only
            // the exact text "True" counts as checked.
            string type = "";
            if (this.self.Params.Get("filter_dh").Value == "True")
            {
                type = "0";
            }
            if (this.self.Params.Get("filter_bh").Value == "True")
            {
                type = "1";
            }
            if (this.self.Params.Get("filter_ph").Value == "True")
            {
                type = "2";
            }
            if (this.self.Params.Get("filter_dh").Value == "True" && this.self.Params.Get("filter_bh").Value == "True")
            {
                type = "0,1";
            }
            if (this.self.Params.Get("filter_dh").Value == "True" && this.self.Params.Get("filter_ph").Value == "True")
            {
                type = "0,2";
            }
            if (this.self.Params.Get("filter_bh").Value == "True" && this.self.Params.Get("filter_ph").Value == "True")
            {
                type = "1,2";
            }
            if (this.self.Params.Get("filter_dh").Value == "True" && this.self.Params.Get("filter_bh").Value == "True" && this.self.Params.Get("filter_ph").Value == "True")
            {
                type = "0,1,2";
            }
            return type;
        }
    }
}
