/*
 * Defines a warehouse stock report whose parts share only the request parameters held in self.
 * GetReport returns a JSON registration with one power, the filters and the text Query, and it
 * takes the summary-mode options from get_filter_dtype. Query opens a report database and asks
 * DADepotStock for the data source that matches the chosen summary mode. It returns that source as
 * select text, together with a column list from get_report_fields. The column list and the data
 * source are both chosen by the same filter_dtype string, so the option values must read the same
 * in every place that compares them.
 */
using RENVAREX.NewCustomReport.DataAccess;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;


namespace RENVAREX.NewCustomReport.BusinessLogic
{
    public class BLDepotStock : BaseBusiness
    {
        #region   01查询一维目前库存报表 report.newcustom.depotstock.get
        /// <summary>
        /// 01查询一维目前库存报表  report.newcustom.depotstock.get
        /// </summary>
        /// <param name="filter_filter_seach">模糊查询</param>
        /// <param name="filter_filter_dtype">汇总方式</param>
        /// <param name="filter_filter_attr">显示款式属性</param>
        /// <returns></returns>
        [ApiAttr("report.newcustom.depotstock.get", "查询一维目前库存报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity default_entity = new CloudDataEntity();
            var reg = new DefineReportRegister()
            {
                report_type = EnumDefineReport._仓库,
            };
            // Only the system administrator power is added here. The other reports in this
            // document that use it also add the advanced data power.
            reg.AddPower(EnumDefinePower._系统管理员);
            // filter_dtype defaults to the first value produced by get_filter_dtype and takes its
            // option list from it. filter_attr defaults to false, so get_report_fields adds no
            // style attribute columns unless the box is checked.
            reg.AddFilter(new DefineReportParam(EnumDefineParam._文本, "filter_seach", "模糊查询", "", "", null, true),
               new DefineReportParam(EnumDefineParam._单选列表, "filter_dtype", "汇总方式", "查询条件", "按款式+颜色+尺码", get_filter_dtype(), true),
                new DefineReportParam(EnumDefineParam._复选框, "filter_attr", "显示款式属性", "默认", false, null, true)
                );
            // report_query holds the text Query, which is the name of the method below that builds
            // the data text and columns.
            reg.report_query = "Query";
            default_entity.Data = JsonHelper.ModelToJson(reg);
            return default_entity;
        }
        #endregion

        #region  01查询一维目前库存报表  report.newcustom.depotstock.get
        /// <summary>
        /// 01查询一维目前库存报表  report.newcustom.depotstock.get
        /// </summary>
        /// <returns></returns>
        private CustomReportFieldsArray get_report_fields()
        {
            CustomReportFieldsArray fields = new CustomReportFieldsArray();

            // Style id and style name open every variant of the column list, whatever filters are
            // set.
            fields.AddRange(new CustomReportFields[]{
                new CustomReportFields("styleid", "款式编号", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("stylename", "款式名称", 80, EnumFieldSummany._String, "", "")
            });
            // Only the exact string True adds the seven style attribute columns. Any other text,
            // including an empty value, skips them.
            if (self.Params.Get("filter_attr").Value == "True")
            {
                fields.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("st_sex", "款式性别", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("st_pitch", "款式定位", 100, EnumFieldSummany._String, "", ""),
                new CustomReportFields("st_patern", "款式风格", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("st_year", "款式年份", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("st_month", "款式季节", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("st_dl", "款式大类", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("st_xl", "款式小类", 80, EnumFieldSummany._String, "", "")
                });
            }
            // The size-level mode puts color and size columns after the style columns. Example:
            // with filter_attr off, the list is styleid, stylename, colorid, colorname, sizeid,
            // sizename and then the three closing columns, nine in all.
            if (self.Get("filter_dtype").Value == "按款式+颜色+尺码")
            {
                fields.AddRange(
            new CustomReportFields[]{
                new CustomReportFields("colorid", "颜色编号", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("colorname", "颜色名称", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("sizeid", "尺码编号", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("sizename", "尺码名称", 80, EnumFieldSummany._String, "", "")
            }
                 );
            }
            // Color mode adds only the two color columns. The style-only mode matches neither
            // test, so it adds nothing between the style columns and the closing columns.
            if (self.Get("filter_dtype").Value == "按款式+颜色")
            {
                fields.AddRange(
            new CustomReportFields[]{
                new CustomReportFields("colorid", "颜色编号", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("colorname", "颜色名称", 80, EnumFieldSummany._String, "", "")
            }
                 );
            }

            // Price, price amount and current stock close every variant. xpsums and nums carry the
            // _Money summary kind, while x_price is a string.
            fields.AddRange(
            new CustomReportFields[]{
                new CustomReportFields("x_price", "现价", 80, EnumFieldSummany._String, "", ""),
                new CustomReportFields("xpsums", "现价金额", 80, EnumFieldSummany._Money, "", ""),
                new CustomReportFields("nums", "目前库存", 80, EnumFieldSummany._Money, "", "")
            }
                 );



            return fields;

        }
        #endregion

        #region  单据类型01生成单据类型数据集 filter_filter_dtype
        /// <summary>
        /// 单据类型01生成单据类型数据集 filter_filter_dtype
        /// </summary>
        /// <returns></returns>
        public DbArray get_filter_dtype()
        {
            // Each option is an object with a single value key. These strings are compared
            // literally in get_report_fields and Query, so an option renamed only here would match
            // none of those comparisons.
            DbArray arr = new DbArray();
            arr.Add(new DbObject("value", "按款式+颜色+尺码"));
            arr.Add(new DbObject("value", "按款式+颜色"));
            arr.Add(new DbObject("value", "按款式"));
            return arr;
        }
        #endregion

        #region  01查询一维目前库存报表  report.newcustom.depotstock.get
        /// <summary>
        /// 01查询一维目前库存报表  report.newcustom.depotstock.get
        /// </summary>
        /// <param name="filter_filter_seach">模糊查询</param>
        /// <param name="filter_filter_dtype">汇总方式</param>
        /// <param name="filter_filter_attr">显示款式属性</param>
        /// <returns></returns>
        public CloudDataEntity Query()
        {

            CloudDataEntity default_entity = new CloudDataEntity();
            // The database object lives only inside this block. Every DADepotStock call that takes
            // db has to run here, and only the text it returns is kept after the block.
            using (DbReport db = self.GetDbReport())
            {
                DADepotStock da = new DADepotStock();

                // The columns come from the same filter values as the data choice below, so they
                // follow the selected mode.
                default_entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                // The three tests compare against different strings, so at most one branch runs.
                // If filter_dtype matches none of them, this method does not set Data.
                if (self.Get("filter_dtype").Value == "按款式+颜色+尺码")
                {
                    // GetData1, GetData2 and GetData3 each receive the open db and all request
                    // parameters. Their result is placed directly after select * from.
                    default_entity.Data = "select * from " + da.GetData1(db, self.Params);
                }
                if (self.Get("filter_dtype").Value == "按款式+颜色")
                {
                    default_entity.Data = "select * from " + da.GetData2(db, self.Params);
                }
                if (self.Get("filter_dtype").Value == "按款式")
                {
                    default_entity.Data = "select * from " + da.GetData3(db, self.Params);
                }
                // Value is set to the column name xuhao, whichever mode ran.
                default_entity.Value = "xuhao";

            }
            return default_entity;

        }
        #endregion





    }
}
