/*
 * Builds a cross-tab stock report for one style, with sizes spread across columns. GetReportParams
 * registers it as a cross report with a style search text and check boxes for the stock measures.
 * Query reads the style text and lets DADepotStyleStockTwoGet build a stock source and return its
 * name. It then reads the list of sizes from that source and uses that one size list for both the
 * column list and the data text. An empty size list ends the request with a ResultException
 * instead of an empty report.
 */
using RENVAREX.NewCustomReport.DataAccess;
using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    /// <summary>
    /// 扩展报表-单款库存查询-二维报表
    /// </summary>
    [ApiAttr("扩展报表-单款库存查询-二维报表")]
    public class BLDepotStyleStockTwoGet : BaseBusiness
    {
        #region  01查询二维单款库存报表 report.extreport.depotstystock.two.get
        /// <summary>
        ///01查询二维单款库存报表 report.extreport.depotstystock.two.get
        /// </summary>
        /// <param name="a">款式条码/编号/助记符/名称</param>
        /// <param name="by1">库存为零不显示</param>
        /// <param name="knum">目前库存</param>
        /// <param name="pnum">可配库存</param>
        /// <param name="ztnum">在途库存</param>
        /// <returns></returns>
        [ApiAttr("report.extreport.depotstystock.two.get", "查询二维单款库存报表")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity default_entity = new CloudDataEntity();
            // Among the registrations in this document, only this one sets bycross to true.
            var reg = new DefineReportRegister()
            {
                bycross=true,
                report_type = EnumDefineReport._仓库
            };
            // Both the advanced data power and the administrator power are added.
            reg.AddPower(EnumDefinePower._高级数据权限);
            reg.AddPower(EnumDefinePower._系统管理员);
            // filter_style1 has no default value. filter_by1 and filter_knum start checked, so by
            // default only the current-stock block of columns appears. filter_pnum and
            // filter_ztnum start unchecked.
            reg.AddFilter(
                new DefineReportParam(EnumDefineParam._文本, "filter_style1", "条码/款式编号/助记码/名称", "查询条件", null, null, true),
                new DefineReportParam(EnumDefineParam._复选框, "filter_by1", "库存为零不显示", "查询条件", true, null, true),
              new DefineReportParam(EnumDefineParam._复选框, "filter_knum", "目前库存", "查询条件", true, null, true),
              new DefineReportParam(EnumDefineParam._复选框, "filter_pnum", "可配库存", "查询条件", false, null, true),
              new DefineReportParam(EnumDefineParam._复选框, "filter_ztnum", "在途库存", "查询条件", false, null, true)
            );
            reg.report_query = "Query";
            default_entity.Data = JsonHelper.ModelToJson(reg);
            return default_entity;
        }

        #endregion





        #region  01查询二维单款库存报表 report.extreport.depotstystock.two.get
        /// <summary>
        /// 01查询二维单款库存报表 report.extreport.depotstystock.two.get
        /// </summary>
        /// <returns></returns>
        private CustomReportFieldsArray get_report_fields(DbArray arr_size)
        {
            CustomReportFieldsArray fields = new CustomReportFieldsArray();

            // Nine fixed columns come first, from the row number through to the current price.
            fields.AddRange(new CustomReportFields[]{
                new CustomReportFields("xuhao", "序号", 55, EnumFieldSummany._String, "", ""),
                new CustomReportFields("depotid", "店铺编号", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("depot_name", "店铺名称", 90, EnumFieldSummany._String, "", ""),
                new CustomReportFields("styleid", "款式编号", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("style_name", "款式名称", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("helpid", "助记码", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("colorid", "颜色编号", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("color_name", "颜色名称", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("x_price", "现价", 80, EnumFieldSummany._String, "", "")
            });
            // Each checked measure adds one column per size and then a total column. Column names
            // use sizegroup, while captions join the measure name and the sizeid with a bar.
            // Example: with sizes in groups 1, 2 and 3 and only knum checked, the names are
            // knum_1, knum_2, knum_3 and knum_total.
            if (self.Get("filter_knum").Value == "True")
            {
                foreach (DbObject item in arr_size)
                {
                    fields.AddRange(
                    new CustomReportFields[]{
                        new CustomReportFields("knum_"+item.GetString("sizegroup"), "目前库存|"+ item.GetString("sizeid"), 55, EnumFieldSummany._Money, "", "")
                });
                }
                fields.AddRange(
                   new CustomReportFields[]{
                        new CustomReportFields("knum_total", "合计", 55, EnumFieldSummany._Money, "", "")
                });
            }
            // The available-stock block repeats the same pattern with the pnum_ prefix, in the
            // same size order as arr_size.
            if (self.Get("filter_pnum").Value == "True")
            {
                foreach (DbObject item in arr_size)
                {
                    fields.AddRange(
                 new CustomReportFields[]{
                        new CustomReportFields("pnum_"+item.GetString("sizegroup"), "可配库存|"+ item.GetString("sizeid"), 55, EnumFieldSummany._Money, "", "")
                });
                }
                fields.AddRange(
                    new CustomReportFields[]{
                        new CustomReportFields("pnum_total", "合计", 55, EnumFieldSummany._Money, "", "")
                });
            }
            // In-transit stock uses the ztnum_ prefix. Example: three sizes with all three boxes
            // checked give 9 + 3 × (3 + 1) + 1 = 22 columns.
            if (self.Get("filter_ztnum").Value == "True")
            {
                foreach (DbObject item in arr_size)
                {
                    fields.AddRange(
                    new CustomReportFields[]{
                        new CustomReportFields("ztnum_"+item.GetString("sizegroup"), "在途库存|"+ item.GetString("sizeid"), 55, EnumFieldSummany._Money, "", "")
                });
                }
                fields.AddRange(
                    new CustomReportFields[]{
                        new CustomReportFields("ztnum_total", "合计", 55, EnumFieldSummany._Money, "", "")
                });
            }
            // The supplier column always closes the list, after any measure blocks.
            fields.AddRange(
            new CustomReportFields[]{
                new CustomReportFields("supplier_name", "供应商", 80, EnumFieldSummany._String, "", "")
            });
            return fields;
        }
        #endregion



        #region  01查询二维单款库存报表  report.extreport.depotstystock.two.get
        /// <summary>
        /// 01查询二维单款库存报表  report.extreport.depotstystock.two.get
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            // The style text is passed on exactly as given. No trimming or empty check happens
            // here.
            string styleid = self.Get("filter_style1").Value;
            CloudDataEntity default_entity = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DADepotStyleStockTwoGet da = new DADepotStyleStockTwoGet();
                // The source for this style is built first and its name is returned. Both the size
                // lookup and the final data read that same name, so this call has to come before
                // them.
                string tablename = da.QueryDepotStyleStockInput(db, self.Params, styleid);
                DbArray arr_size = da.QueryData_Size(db, tablename);
                // An empty size list leaves nothing to spread into columns. The request is
                // therefore stopped with an error message rather than returned with no measure
                // columns.
                if (arr_size.Count > 0)
                {
                    // get_report_fields and QueryData receive the same arr_size, so the column
                    // names and the data are built from one size list in one order.
                    default_entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields(arr_size));
                    // Unlike the other reports in this document, the returned source is followed
                    // by the alias tb in the select text.
                    default_entity.Data = "SELECT * FROM " + da.QueryData(db, tablename, arr_size, self.Params) + " AS tb";
                    default_entity.Value = "xuhao";
                }
                else
                {
                    throw new ResultException("没有库存数据！");
                }
            }
            return default_entity;

        }
        #endregion

    }
}
