/*
 * Serves a family of inventory summary reports to a report engine that calls members by name.
 * Register, RegisterHistory and GetJXCTZ each return a serialized DefineReportRegister that names
 * a filter form and a query member. That member, Query or TZQuery, returns SQL text and a JSON
 * column layout, not executed rows. The filter_dtype string the user picks selects both the
 * DAJxcReport SQL builder and the private layout method, so the combo lists, the if-chains and the
 * layouts must all use the same literal strings. Clicking a quantity cell leads to GetJxcSub,
 * which maps the clicked column id to one Query*Sub member and a drill-down field set with sizes
 * as the cross axis; that member reads the clicked row from the data parameter and passes its keys
 * and the filter dates to a DAJxcReport builder. The class declares no fields, and every call
 * reads its inputs from self.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using RENVAREX.DefineReport.DataAccess;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic.report;
using System.Data;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 进销存综合汇总报表
    /// </summary>
    [ApiAttr("自定义报表-进销存综合汇总报表")]
    public class BLJxcReport : BaseBusiness
    {
        #region //注册报表

        /// <summary>
        /// Registers the purchase–sales–stock summary: a list report whose data comes from the
        /// Query method named in report_query.
        /// </summary>
        [ApiAttr("report.define.jxc.register", "进销存综合汇总报表")]
        public CloudDataEntity Register()
        {
            // The serialized register goes back in Data, so any setting made after the ModelToJson
            // call is not sent.
            CloudDataEntity result = new CloudDataEntity();
            // A new register is built on every call, so the default dates below are evaluated at
            // request time. A request made on the 20th of a month defaults the begin date to the
            // 1st of that month and the end date to the current moment.
            DefineReportRegister register = new DefineReportRegister();
            // A list report pairs with the flat column layout that Query returns. The drill-down
            // that GetJxcSub registers pairs a cross type with cross and summary fields instead.
            register.report_type = EnumDefineReport.list;//报表类型            

            //添加报表字段权限
            if (self.Params.UserType != EnumUserType.supp)
                register.AddPower(EnumDefinePower.byViewCost);//是否显示成本
            // The province right is added for every user type.
            register.AddPower(EnumDefinePower.byViewProvince);
            //添加查询条件
            //送货时间条件
            register.AddFilter(new DefineReportParam[]{
                    new DefineReportParam(EnumDefineParam.radio, "filter_date", "按日期查询", "查询条件", null, null, false),
                    new DefineReportParam(EnumDefineParam.date, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                    new DefineReportParam(EnumDefineParam.date, "filter_enddate", "结束日期", "查询条件",DateTime.Now, null, true),
                    new DefineReportParam(EnumDefineParam.combo, "filter_dtype", "汇总方式", "查询条件","按店铺汇总", this.get_filter_dtype(), true)
             });

            // The report engine calls this member by name, so renaming Query breaks the report.
            register.report_query = "Query";

            // Only Data is filled here. MessageInfo and Value stay as a new CloudDataEntity has
            // them, whereas Query fills all three.
            result.Data = JsonHelper.ModelToJson(register);
            return result;
        }

        /// <summary>
        /// This has the same layout and filters as Register and is also served by Query. It differs
        /// from Register only in its API name.
        /// </summary>
        [ApiAttr("report.define.history.jxc.register", "历史进销存表")]
        public CloudDataEntity RegisterHistory()
        {
            // Every step below copies Register one for one. A change to the powers, filters or
            // defaults made in only one of the two methods makes the two API names offer different
            // filter forms for the same Query.
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            register.report_type = EnumDefineReport.list;//报表类型            

            //添加报表字段权限
            if (self.Params.UserType != EnumUserType.supp)
                register.AddPower(EnumDefinePower.byViewCost);//是否显示成本
            // As in Register, province viewing is granted to every user type. The cost right just
            // above is withheld only from supplier users.
            register.AddPower(EnumDefinePower.byViewProvince);
            //添加查询条件
            //送货时间条件
            register.AddFilter(new DefineReportParam[]{
                    new DefineReportParam(EnumDefineParam.radio, "filter_date", "按日期查询", "查询条件", null, null, false),
                    new DefineReportParam(EnumDefineParam.date, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                    new DefineReportParam(EnumDefineParam.date, "filter_enddate", "结束日期", "查询条件",DateTime.Now, null, true),
                    new DefineReportParam(EnumDefineParam.combo, "filter_dtype", "汇总方式", "查询条件","按店铺汇总", this.get_filter_dtype(), true)
             });
            // Both registrations name the same Query member, so nothing here selects a separate
            // historical data source. The rows depend only on the filter values the user submits.
            register.report_query = "Query";

            result.Data = JsonHelper.ModelToJson(register);
            return result;
        }
        #endregion

        #region 查询数据

        #region 汇总
        /// <summary>
        /// Builds the SQL text and the column layout; it does not run the query. Data holds a
        /// select over the derived table returned by DAJxcReport, MessageInfo holds the column list
        /// as JSON, and Value names the row-number column. If filter_dtype matches no branch, all
        /// three stay unset.
        /// </summary>
        public CloudDataEntity Query()
        {
            // r starts empty, and each matching branch sets Data, MessageInfo and Value together.
            // The caller therefore receives either a complete SQL-and-layout triple or nothing at
            // all.
            CloudDataEntity r = new CloudDataEntity();
            // The DbReport obtained here is handed to the chosen DAJxcReport builder and disposed
            // when the using block ends. The builder must therefore finish composing its SQL text
            // within this call.
            using (DbReport rpt = self.GetDbReport())
            {
                // Each get*Report builder returns text that is appended after FROM. That text must
                // be a table name or a parenthesised derived table with an alias, or the outer
                // select cannot parse.
                DAJxcReport reportSql = new DAJxcReport();
                BLBusinessDataGet blBussinessData = new BLBusinessDataGet();
                // Each branch must test the exact string offered by get_filter_dtype. A label
                // edited in one place and not the other silently yields an empty result.
                if (self.Get("filter_dtype").Value == "按店铺汇总")
                {
                    // The expected stock qm_yc is the actual stock plus in-transit stock. isnull
                    // treats a missing side as 0, so qm_kc 10 with zt_nums null gives 10, not
                    // null.
                    r.Data = "select *,isnull(qm_kc,0)+isnull(zt_nums,0) as qm_yc from " + reportSql.getDepotReport(rpt, self.Params);
                    // The qm_yc column declared by getDepotReportFields is not supplied by the
                    // builder. It appears only because the outer select computes it.
                    r.MessageInfo = JsonHelper.ModelToJson(getDepotReportFields());
                    // xuhao is the row-number column, and every field layout below begins with it.
                    r.Value = "xuhao";
                }
                // This test starts a second if/else chain rather than continuing the first.
                // Because the strings differ, a by-depot request fails every test from here down
                // and keeps what the first branch set.
                if (self.Get("filter_dtype").Value == "按结算方汇总")
                {
                    // Every branch passes the whole self.Params to its builder, which picks its
                    // own filters out of it. Between branches, only the builder and the layout
                    // change.
                    r.Data = "select *,isnull(qm_kc,0)+isnull(zt_nums,0) as qm_yc from " + reportSql.getMerchantReport(rpt, self.Params);
                    // getMerchantReportFields names its keys merchantid and merchant_name. The
                    // merchant builder must return columns with exactly those names for them to be
                    // filled.
                    r.MessageInfo = JsonHelper.ModelToJson(getMerchantReportFields());
                    r.Value = "xuhao";
                }
                else if (self.Get("filter_dtype").Value == "按款式汇总")
                {
                    // The by-style layout has no colour or size columns, so each row is keyed by
                    // style alone.
                    r.Data = "select *,isnull(qm_kc,0)+isnull(zt_nums,0) as qm_yc from " + reportSql.getStyleReport(rpt, self.Params);
                    r.MessageInfo = JsonHelper.ModelToJson(getStyleReportFields());
                    r.Value = "xuhao";
                }
                else if (self.Get("filter_dtype").Value == "按款色汇总")
                {
                    // getStyleColorReportFields adds colorid and color_name after the style
                    // columns, so this builder must return both alongside styleid.
                    r.Data = "select *,isnull(qm_kc,0)+isnull(zt_nums,0) as qm_yc from " + reportSql.getStyleColorReport(rpt, self.Params);
                    r.MessageInfo = JsonHelper.ModelToJson(getStyleColorReportFields());
                    r.Value = "xuhao";
                }
                else if (self.Get("filter_dtype").Value == "按款号汇总")
                {
                    // In plain by-size mode, getClothingReportFields matches none of its three
                    // special filter values. The layout then runs straight from xuhao to
                    // clothingid and the style, colour and size keys.
                    r.Data = "select *,isnull(qm_kc,0)+isnull(zt_nums,0) as qm_yc from " + reportSql.getClothingReport(rpt, self.Params);
                    r.MessageInfo = JsonHelper.ModelToJson(getClothingReportFields());
                    r.Value = "xuhao";
                }
                else if (self.Get("filter_dtype").Value == "按店铺+款式汇总")
                {
                    // The builder here is the depot-and-style one, while the layout comes from the
                    // plain style method. Both must agree on depotid and depotName for the leading
                    // columns to be filled.
                    r.Data = "select *,isnull(qm_kc,0)+isnull(zt_nums,0) as qm_yc from " + reportSql.getDepotStyleReport(rpt, self.Params);
                    // The depot-and-style mode reuses the style layout; getStyleReportFields adds
                    // the depot columns itself when it sees this filter value.
                    r.MessageInfo = JsonHelper.ModelToJson(getStyleReportFields());
                    r.Value = "xuhao";
                }
                else if (self.Get("filter_dtype").Value == "按店铺+款色汇总")
                {
                    // For this mode, getStyleColorReportFields puts depotid and depotName after
                    // xuhao, ahead of the style and colour keys.
                    r.Data = "select *,isnull(qm_kc,0)+isnull(zt_nums,0) as qm_yc from " + reportSql.getDepotStyleColorReport(rpt, self.Params);
                    // The depot-and-style-colour mode reuses the style-colour layout, which adds
                    // depot columns for this filter value.
                    r.MessageInfo = JsonHelper.ModelToJson(getStyleColorReportFields());
                    r.Value = "xuhao";
                }
                else if (self.Get("filter_dtype").Value == "按店铺+款号汇总")
                {
                    // In this mode each row is keyed by depot, style, colour and size together,
                    // the finest grouping the combo offers.
                    r.Data = "select *,isnull(qm_kc,0)+isnull(zt_nums,0) as qm_yc from " + reportSql.getDepotClothingReport(rpt, self.Params);
                    // The depot, merchant and province modes by size all share
                    // getClothingReportFields. That method picks the leading grouping columns from
                    // filter_dtype.
                    r.MessageInfo = JsonHelper.ModelToJson(getClothingReportFields());
                    r.Value = "xuhao";
                }
                else if (self.Get("filter_dtype").Value == "按结算方+款号汇总")
                {
                    // For this value, getClothingReportFields adds merchantid and merchantname as
                    // leading columns, so the merchant-by-size builder must return those names.
                    r.Data = "select *,isnull(qm_kc,0)+isnull(zt_nums,0) as qm_yc from " + reportSql.getMerchantClothingReport(rpt, self.Params);
                    r.MessageInfo = JsonHelper.ModelToJson(getClothingReportFields());
                    r.Value = "xuhao";
                }
                else if (self.Get("filter_dtype").Value == "按省份+款号汇总")
                {
                    // For this value, getClothingReportFields adds a single st_province leading
                    // column before the style, colour and size keys.
                    r.Data = "select *,isnull(qm_kc,0)+isnull(zt_nums,0) as qm_yc from " + reportSql.getProvinceClothingReport(rpt, self.Params);
                    r.MessageInfo = JsonHelper.ModelToJson(getClothingReportFields());
                    r.Value = "xuhao";
                }
                else if (self.Get("filter_dtype").Value == "按店铺+年份+品牌+季节汇总")
                {
                    // The column names in GetGroup1ReportFields must match what GetGroup1Report
                    // selects, because the layout is matched to result columns by name.
                    r.Data = "SELECT *,ISNULL(qm_kc,0)+ISNULL(zt_nums,0) AS qm_yc FROM " + reportSql.GetGroup1Report(rpt, self.Params);
                    // GetGroup1ReportFields is used only by this branch. Unlike the shared
                    // layouts, it has no helpid column, and it keys rows by depot, year, brand and
                    // season.
                    r.MessageInfo = JsonHelper.ModelToJson(GetGroup1ReportFields());
                    r.Value = "xuhao";
                }
                else if (self.Get("filter_dtype").Value == "按店铺+季节汇总")
                {
                    // The depot-and-season layout carries the season in st_month, so this builder
                    // must return the season under that column name for the layout to show it.
                    r.Data = "select *,isnull(qm_kc,0)+isnull(zt_nums,0) as qm_yc from " + reportSql.getDdepotSeasonReport(rpt, self.Params);
                    r.MessageInfo = JsonHelper.ModelToJson(getDepotSeasonReportFields());
                    r.Value = "xuhao";
                }
                else if (self.Get("filter_dtype").Value == "按年份+款式大类汇总")
                {
                    // The year-and-category layout has st_year and st_dl as its only keys and no
                    // depot column.
                    r.Data = "select *,isnull(qm_kc,0)+isnull(zt_nums,0) as qm_yc from " + reportSql.getYearStyleDLReport(rpt, self.Params);
                    r.MessageInfo = JsonHelper.ModelToJson(getYearStyleDLReportFields());
                    r.Value = "xuhao";
                }
            }

            // r is returned after the using block, so rpt is already disposed. Only the SQL text,
            // the serialized layout and the row-number column name go back to the engine.
            return r;
        }

        /// <summary>
        /// Column layout for grouping by depot and season. The st_month column carries the season.
        /// </summary>
        private List<CloudFieldEntity> getDepotSeasonReportFields()
        {
            // The sixth constructor argument is 合计 on xuhao, COUNT on the first key and SUM on
            // every quantity column. The fifth argument places the quantities under 期初, 本期收入,
            // 本期支出, 盘点 or 期末, and columns sharing a value stand next to each other.
            List<CloudFieldEntity> fs = new List<CloudFieldEntity>();

            //序号
            fs.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001, "xuhao", "序号", 60,"","合计",true,false,0),
                new CloudFieldEntity(100002, "depotid", "仓店编号", 90,"","COUNT" ,true,false,0),
                new CloudFieldEntity(100003, "depot_name", "仓店名称", 120,"","",true,false,0),
                new CloudFieldEntity(100004, "st_month", "季节", 70,"","",true,false,0),
                 new CloudFieldEntity(100004, "helpid", "助记码", 100,"","" ,true,false,0),
                  new CloudFieldEntity(100005, "qc_kc", "库存", 80,"期初", "SUM",true,false,0),
                new CloudFieldEntity(100006, "rk_nums", "生产入库", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100007, "move_sh_nums", "调拨收货", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100008, "sell_sh_nums", "发货收货", 80,"本期收入", "SUM" ,true,false,0),
                new CloudFieldEntity(100009, "outindent_sh_nums", "退货收货", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100010, "move_fh_nums", "调拨发货", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100011, "sell_fh_nums", "发货", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100012, "outindent_fh_nums", "退货", 80,"本期支出", "SUM" ,true,false,0),
                
                 new CloudFieldEntity(100013, "retail_nums", "零售", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100014, "outdepot_nums", "商品退厂", 80,"本期支出", "SUM" ,true,false,0),
                new CloudFieldEntity(100015, "inventory_nums", "差异", 80,"盘点", "SUM" ,true,false,0),
                new CloudFieldEntity(100016, "zt_nums", "在途", 80,"期末", "SUM" ,true,false,0),
                new CloudFieldEntity(100017, "qm_kc", "实存", 80,"期末", "SUM" ,true,false,0),
                new CloudFieldEntity(100018, "qm_yc", "应存", 80,"期末", "SUM" ,true,false,0)
            });

            // st_month and helpid both carry id 100004, so searching this list by FieldId finds
            // st_month first. The list has 19 entries: xuhao, four key columns and 14 quantities.
            return fs;
        }

        /// <summary>
        /// Column layout for grouping by year and major style category.
        /// </summary>
        private List<CloudFieldEntity> getYearStyleDLReportFields()
        {
            // The two keys, st_year and st_dl, use the same names that the drill-down methods read
            // from a clicked row in the year-and-category mode.
            List<CloudFieldEntity> fs = new List<CloudFieldEntity>();

            //序号
            fs.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001, "xuhao", "序号", 60,"","合计",true,false,0),
                new CloudFieldEntity(100002, "st_year", "年份", 90,"","COUNT" ,true,false,0),
                new CloudFieldEntity(100003, "st_dl", "款式大类", 120,"","",true,false,0),
                 new CloudFieldEntity(100004, "helpid", "助记码", 100,"","" ,true,false,0),
                  new CloudFieldEntity(100005, "qc_kc", "库存", 80,"期初", "SUM",true,false,0),
                new CloudFieldEntity(100006, "rk_nums", "生产入库", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100007, "move_sh_nums", "调拨收货", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100008, "sell_sh_nums", "发货收货", 80,"本期收入", "SUM" ,true,false,0),
                new CloudFieldEntity(100009, "outindent_sh_nums", "退货收货", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100010, "move_fh_nums", "调拨发货", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100011, "sell_fh_nums", "发货", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100012, "outindent_fh_nums", "退货", 80,"本期支出", "SUM" ,true,false,0),
                
                 new CloudFieldEntity(100013, "retail_nums", "零售", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100014, "outdepot_nums", "商品退厂", 80,"本期支出", "SUM" ,true,false,0),
                new CloudFieldEntity(100015, "inventory_nums", "差异", 80,"盘点", "SUM" ,true,false,0),
                new CloudFieldEntity(100016, "zt_nums", "在途", 80,"期末", "SUM" ,true,false,0),
                new CloudFieldEntity(100017, "qm_kc", "实存", 80,"期末", "SUM" ,true,false,0),
                new CloudFieldEntity(100018, "qm_yc", "应存", 80,"期末", "SUM" ,true,false,0)
            });

            // There are 18 entries here: xuhao, st_year, st_dl, helpid and 14 quantity columns.
            return fs;
        }


        /// <summary>
        /// Column layout for every per-size grouping. Optional leading columns depend on
        /// filter_dtype: depot, merchant, province, or none for plain by-size.
        /// </summary>
        private object getClothingReportFields()
        {
            // The method is declared to return object, and Query only passes the result to
            // ModelToJson. Internally it is a List<CloudFieldEntity>, which is what lets Find and
            // Remove work below.
            List<CloudFieldEntity> fs = new List<CloudFieldEntity>();

            //序号
            fs.Add(new CloudFieldEntity(100001, "xuhao", "序号", 60,"","合计",true,false,0));

            // These leading columns use ids 110001 and 110002, outside the 1000xx range of the
            // shared columns.
            if (self.Get("filter_dtype").Value == "按店铺+款号汇总")
            {
                // Both leading columns go right after xuhao and before the style keys, so depot
                // code and name are the first keys shown.
                fs.Add(new CloudFieldEntity(110001, "depotid", "店铺编号", 80,"","" ,true,false,0));
                // This layout names the column depotName, while getDepotReportFields uses
                // depot_name. Each layout must match the column names its own builder returns.
                fs.Add(new CloudFieldEntity(110002, "depotName", "店铺名称", 80,"","" ,true,false,0));
            }
            else if (self.Get("filter_dtype").Value == "按结算方+款号汇总")
            {
                // The merchant name column here is merchantname, without the underscore used in
                // getMerchantReportFields.
                fs.Add(new CloudFieldEntity(110001, "merchantid", "结算方编号", 80,"","" ,true,false,0));
                fs.Add(new CloudFieldEntity(110002, "merchantname", "结算方名称", 80,"","" ,true,false,0));
            }
            else if (self.Get("filter_dtype").Value == "按省份+款号汇总")
            {
                // The province grouping has only one leading column, because it has no separate
                // code and name.
                fs.Add(new CloudFieldEntity(110001, "st_province", "省份", 80,"","" ,true,false,0));
            }
            // The shared block lists style, colour and size keys, then the quantity groups, then
            // style attributes. Ids repeat inside it, such as 100002 on clothingid and styleid and
            // 100004 on helpid, color_name and sizeid, so an id alone does not identify a column
            // here.
            fs.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100002, "clothingid", "款号", 100,"","COUNT" ,true,false,0),
                new CloudFieldEntity(100002, "styleid", "款式编码", 90,"","COUNT" ,true,false,0),
                new CloudFieldEntity(100003, "style_name", "款式名称", 120,"","",true,false,0),
                 new CloudFieldEntity(100004, "helpid", "助记码", 100,"","" ,true,false,0),
                 new CloudFieldEntity(100129,"x_price","款式现价",100,"","" ,true,false,0),
                new CloudFieldEntity(100003, "colorid", "颜色编号", 80,"","" ,true,false,0),
                new CloudFieldEntity(100004, "color_name", "颜色名称", 90,"","" ,true,false,0),
                new CloudFieldEntity(100004, "sizeid", "尺码", 60,"","" ,true,false,0),
                  new CloudFieldEntity(100005, "qc_kc", "库存", 80,"期初", "SUM",true,false,0),
                new CloudFieldEntity(100006, "rk_nums", "生产入库", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100007, "move_sh_nums", "调拨收货", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100008, "sell_sh_nums", "发货收货", 80,"本期收入", "SUM" ,true,false,0),
                new CloudFieldEntity(100009, "outindent_sh_nums", "退货收货", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100010, "move_fh_nums", "调拨发货", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100011, "sell_fh_nums", "发货", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100012, "outindent_fh_nums", "退货", 80,"本期支出", "SUM" ,true,false,0),
                
                 new CloudFieldEntity(100013, "retail_nums", "零售", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100014, "outdepot_nums", "商品退厂", 80,"本期支出", "SUM" ,true,false,0),
                new CloudFieldEntity(100015, "inventory_nums", "差异", 80,"盘点", "SUM" ,true,false,0),
                new CloudFieldEntity(100016, "zt_nums", "在途", 80,"期末", "SUM" ,true,false,0),
                new CloudFieldEntity(100017, "qm_kc", "实存", 80,"期末", "SUM" ,true,false,0),
                new CloudFieldEntity(100018, "qm_yc", "应存", 80,"期末", "SUM" ,true,false,0),

                new CloudFieldEntity(100028, "st_type", "款式种类", 100,"","",true,false,0),

                new CloudFieldEntity(100022, "suppliername", "款式供应商", 100,"","",true,false,0),
                new CloudFieldEntity(100023, "st_year", "款式年份", 100,"","",true,false,0),
                new CloudFieldEntity(100024, "st_month", "款式季节", 100,"","",true,false,0),
                new CloudFieldEntity(100025, "st_dl", "款式大类", 100,"","",true,false,0),
                new CloudFieldEntity(100026, "st_xl", "款式小类", 100,"","",true,false,0),

                 new CloudFieldEntity(100029, "st_sex", "款式性别", 100,"","",true,false,0),
                  new CloudFieldEntity(100030, "st_pitch", "款式定位", 100,"","",true,false,0),
                   new CloudFieldEntity(100031, "st_patern", "款式风格", 100,"","",true,false,0)
            });

            //加入权限
            if (self.Params.UserType == EnumUserType.supp)
            {
                // For supplier users, system parameter P1002023 drops the style-supplier column.
                if (self.SystemParams.GetBoolean("P1002023"))
                {
                    // Find returns the first entry with id 100022, and only that entry is removed.
                    fs.Remove(fs.Find(j => j.FieldId == 100022));
                }
            }

            // The list goes back with zero, one or two leading columns after xuhao, depending on
            // filter_dtype. It lacks suppliername when a supplier user has P1002023 switched on.
            return fs;
        }


        /// <summary>
        /// Column layout for grouping by style and colour, with depot columns added first when
        /// grouping by depot as well.
        /// </summary>
        private object getStyleColorReportFields()
        {
            // Like getClothingReportFields, this returns object, and its only use in Query is
            // serialization.
            List<CloudFieldEntity> fs = new List<CloudFieldEntity>();

            //序号
            fs.Add(new CloudFieldEntity(100001, "xuhao", "序号", 60, "", "合计", true, false, 0));

            // Only the depot-and-style-colour value adds leading columns. The plain
            // by-style-colour branch also calls this method and gets none.
            if (self.Get("filter_dtype").Value == "按店铺+款色汇总")
            {
                // The depot columns reuse ids 110001 and 110002, as in every other layout that
                // adds depot columns.
                fs.Add(new CloudFieldEntity(110001, "depotid", "店铺编号", 80, "", "", true, false, 0));
                fs.Add(new CloudFieldEntity(110002, "depotName", "店铺名称", 80, "", "", true, false, 0));
            }

            // Up to qm_yc this matches getStyleReportFields, with colorid and color_name inserted
            // after x_price, and no attribute block follows. colorid reuses 100003 and color_name
            // 100004, ids already held by style_name and helpid.
            fs.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100002, "styleid", "款式编码", 90, "", "COUNT", true, false, 0),
                new CloudFieldEntity(100003, "style_name", "款式名称", 120, "", "", true, false, 0),
                new CloudFieldEntity(100004, "helpid", "助记码", 100, "", "", true, false, 0),
                new CloudFieldEntity(100028, "st_type", "款式种类", 100,"","",true,false,0),
                 new CloudFieldEntity(100029, "x_price", "款式现价", 100, "", "", true, false, 0),
                new CloudFieldEntity(100003, "colorid", "颜色编号", 80, "", "", true, false, 0),
                new CloudFieldEntity(100004, "color_name", "颜色名称", 90, "", "", true, false, 0),
                new CloudFieldEntity(100005, "qc_kc", "库存", 80, "期初", "SUM",true,false,0),
                new CloudFieldEntity(100006, "rk_nums", "生产入库", 80, "本期收入", "SUM", true, false, 0),
                new CloudFieldEntity(100007, "move_sh_nums", "调拨收货", 80, "本期收入", "SUM", true, false, 0),
                new CloudFieldEntity(100008, "sell_sh_nums", "发货收货", 80, "本期收入", "SUM", true, false, 0),
                new CloudFieldEntity(100009, "outindent_sh_nums", "退货收货", 80, "本期收入", "SUM", true, false, 0),
                new CloudFieldEntity(100010, "move_fh_nums", "调拨发货", 80, "本期支出", "SUM", true, false, 0),
                new CloudFieldEntity(100011, "sell_fh_nums", "发货", 80, "本期支出", "SUM", true, false, 0),
                new CloudFieldEntity(100012, "outindent_fh_nums", "退货", 80, "本期支出", "SUM", true, false, 0),

                 new CloudFieldEntity(100013, "retail_nums", "零售", 80, "本期支出", "SUM", true, false, 0),
                new CloudFieldEntity(100014, "outdepot_nums", "商品退厂", 80, "本期支出", "SUM", true, false, 0),
                new CloudFieldEntity(100015, "inventory_nums", "差异", 80, "盘点", "SUM", true, false, 0),
                new CloudFieldEntity(100016, "zt_nums", "在途", 80, "期末", "SUM", true, false, 0),
                new CloudFieldEntity(100017, "qm_kc", "实存", 80, "期末", "SUM", true, false, 0),
                new CloudFieldEntity(100018, "qm_yc", "应存", 80, "期末", "SUM", true, false, 0)
            });

            // The plain layout has 22 columns: xuhao, seven style and colour columns and 14
            // quantities. The depot variant adds two, for 24.
            return fs;
        }

        /// <summary>
        /// Column layout for grouping by style, with depot columns added first when grouping by
        /// depot as well. The second block appends style attribute columns after the closing-stock
        /// columns.
        /// </summary>
        private List<CloudFieldEntity> getStyleReportFields()
        {
            List<CloudFieldEntity> fs = new List<CloudFieldEntity>();

            //序号
            fs.Add(new CloudFieldEntity(100001, "xuhao", "序号", 60,"","合计",true,false,0));


            // The plain by-style branch in Query also calls this method and gets no depot columns,
            // because its filter value differs.
            if (self.Get("filter_dtype").Value == "按店铺+款式汇总")
            {
                fs.Add(new CloudFieldEntity(110001, "depotid", "店铺编号", 80,"","" ,true,false,0));
                fs.Add(new CloudFieldEntity(110002, "depotName", "店铺名称", 80,"","" ,true,false,0));
            }

            // This first block has 19 entries: five style keys and attributes, then the 14
            // quantity columns from qc_kc to qm_yc.
            fs.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100002, "styleid", "款式编码", 90,"","COUNT" ,true,false,0),
                new CloudFieldEntity(100003, "style_name", "款式名称", 120,"","",true,false,0),
                new CloudFieldEntity(100004, "helpid", "助记码", 100,"","" ,true,false,0),
                 new CloudFieldEntity(100028, "st_type", "款式种类", 100,"","",true,false,0),
                 new CloudFieldEntity(100029, "x_price", "款式现价", 100,"","",true,false,0),
                  new CloudFieldEntity(100005, "qc_kc", "库存", 80,"期初", "SUM",true,false,0),
                new CloudFieldEntity(100006, "rk_nums", "生产入库", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100007, "move_sh_nums", "调拨收货", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100008, "sell_sh_nums", "发货收货", 80,"本期收入", "SUM" ,true,false,0),
                new CloudFieldEntity(100009, "outindent_sh_nums", "退货收货", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100010, "move_fh_nums", "调拨发货", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100011, "sell_fh_nums", "发货", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100012, "outindent_fh_nums", "退货", 80,"本期支出", "SUM" ,true,false,0),
                
                 new CloudFieldEntity(100013, "retail_nums", "零售", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100014, "outdepot_nums", "商品退厂", 80,"本期支出", "SUM" ,true,false,0),
                new CloudFieldEntity(100015, "inventory_nums", "差异", 80,"盘点", "SUM" ,true,false,0),
                new CloudFieldEntity(100016, "zt_nums", "在途", 80,"期末", "SUM" ,true,false,0),
                new CloudFieldEntity(100017, "qm_kc", "实存", 80,"期末", "SUM" ,true,false,0),
                new CloudFieldEntity(100018, "qm_yc", "应存", 80,"期末", "SUM" ,true,false,0)
            });

            // These attribute columns come after the quantities, so the quantity groups keep the
            // same position as in the other layouts.
            fs.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100024, "unit", "计量单位", 70,"","",true,false,0),
                new CloudFieldEntity(100025, "comment", "描述" , 70,"","",true,false,0),
                new CloudFieldEntity(100028, "st_year", "款式年份" , 70,"","",true,false,0),
                new CloudFieldEntity(100029, "st_month", "款式季节" , 70,"","",true,false,0),
                new CloudFieldEntity(100030, "st_dl", "款式大类" , 70,"","",true,false,0),
                new CloudFieldEntity(100031, "st_xl", "款式小类" , 70,"","",true,false,0),
                new CloudFieldEntity(100032, "st_cloth", "款式布种" , 70,"","",true,false,0),
                new CloudFieldEntity(100033, "st_xz", "款式科目" , 70,"","",true,false,0),
                new CloudFieldEntity(100035, "st_sex", "款式性别" , 70,"","",true,false,0),
                new CloudFieldEntity(100036, "st_pitch", "款式定位" , 70,"","",true,false,0),
                new CloudFieldEntity(100037, "st_patern", "款式风格" , 70,"","",true,false,0),
                new CloudFieldEntity(100038, "st_bd", "款式波段" , 70,"","",true,false,0),
                new CloudFieldEntity(100039, "st_selltype", "销售类型" , 70,"","",true,false,0),
                new CloudFieldEntity(100040, "st_form", "打板师傅" , 70,"","",true,false,0),
                new CloudFieldEntity(100041, "st_stylist", "设计师" , 70,"","",true,false,0),
                new CloudFieldEntity(100042, "st_price", "价格带" , 70,"","",true,false,0),
            });

            // The attribute block reuses ids from above: 100028 is on both st_type and st_year,
            // and 100029 on both x_price and st_month, so id lookups find the earlier column. In
            // total the plain layout has 36 columns and the depot one 38.
            return fs;
        }
        /// <summary>
        /// Column layout for grouping by depot.
        /// </summary>
        private List<CloudFieldEntity> getDepotReportFields()
        {
            // depotid, the first key, takes COUNT as its sixth argument, the slot that holds SUM
            // on the quantity columns.
            List<CloudFieldEntity> fs = new List<CloudFieldEntity>();

            //序号
            fs.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001, "xuhao", "序号", 60,"","合计",true,false,0),
                new CloudFieldEntity(100002, "depotid", "仓店编号", 90,"","COUNT" ,true,false,0),
                new CloudFieldEntity(100003, "depot_name", "仓店名称", 120,"","",true,false,0),
                 new CloudFieldEntity(100004, "helpid", "助记码", 100,"","" ,true,false,0),
                  new CloudFieldEntity(100005, "qc_kc", "库存", 80,"期初", "SUM",true,false,0),
                new CloudFieldEntity(100006, "rk_nums", "生产入库", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100007, "move_sh_nums", "调拨收货", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100008, "sell_sh_nums", "发货收货", 80,"本期收入", "SUM" ,true,false,0),
                new CloudFieldEntity(100009, "outindent_sh_nums", "退货收货", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100010, "move_fh_nums", "调拨发货", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100011, "sell_fh_nums", "发货", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100012, "outindent_fh_nums", "退货", 80,"本期支出", "SUM" ,true,false,0),
                
                 new CloudFieldEntity(100013, "retail_nums", "零售", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100014, "outdepot_nums", "商品退厂", 80,"本期支出", "SUM" ,true,false,0),
                new CloudFieldEntity(100015, "inventory_nums", "差异", 80,"盘点", "SUM" ,true,false,0),
                new CloudFieldEntity(100016, "zt_nums", "在途", 80,"期末", "SUM" ,true,false,0),
                new CloudFieldEntity(100017, "qm_kc", "实存", 80,"期末", "SUM" ,true,false,0),
                new CloudFieldEntity(100018, "qm_yc", "应存", 80,"期末", "SUM" ,true,false,0)
            });

            // There are 18 columns in all: xuhao, three key columns (depotid, depot_name, helpid)
            // and 14 quantity columns.
            return fs;
        }
        /// <summary>
        /// Column layout for grouping by settlement party.
        /// </summary>
        private List<CloudFieldEntity> getMerchantReportFields()
        {
            // This is identical to getDepotReportFields except for its two key columns, merchantid
            // and merchant_name.
            List<CloudFieldEntity> fs = new List<CloudFieldEntity>();

            //序号
            fs.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001, "xuhao", "序号", 60,"","合计",true,false,0),
                new CloudFieldEntity(100002, "merchantid", "结算方编号", 90,"","COUNT" ,true,false,0),
                new CloudFieldEntity(100003, "merchant_name", "结算方名称", 120,"","",true,false,0),
                 new CloudFieldEntity(100004, "helpid", "助记码", 100,"","" ,true,false,0),
                  new CloudFieldEntity(100005, "qc_kc", "库存", 80,"期初", "SUM",true,false,0),
                new CloudFieldEntity(100006, "rk_nums", "生产入库", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100007, "move_sh_nums", "调拨收货", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100008, "sell_sh_nums", "发货收货", 80,"本期收入", "SUM" ,true,false,0),
                new CloudFieldEntity(100009, "outindent_sh_nums", "退货收货", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100010, "move_fh_nums", "调拨发货", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100011, "sell_fh_nums", "发货", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100012, "outindent_fh_nums", "退货", 80,"本期支出", "SUM" ,true,false,0),
                
                 new CloudFieldEntity(100013, "retail_nums", "零售", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100014, "outdepot_nums", "商品退厂", 80,"本期支出", "SUM" ,true,false,0),
                new CloudFieldEntity(100015, "inventory_nums", "差异", 80,"盘点", "SUM" ,true,false,0),
                new CloudFieldEntity(100016, "zt_nums", "在途", 80,"期末", "SUM" ,true,false,0),
                new CloudFieldEntity(100017, "qm_kc", "实存", 80,"期末", "SUM" ,true,false,0),
                new CloudFieldEntity(100018, "qm_yc", "应存", 80,"期末", "SUM" ,true,false,0)
            });

            return fs;
        }

        /// <summary>
        /// Column layout for grouping by depot, year, brand and season. Its field ids are shifted
        /// by two from the other layouts, so the quantity columns carry 100007 to 100020.
        /// </summary>
        private List<CloudFieldEntity> GetGroup1ReportFields()
        {
            // Five key columns come before the quantities here, two more than the depot layout's
            // two keys plus helpid. That is why each quantity id sits two higher.
            List<CloudFieldEntity> fs = new List<CloudFieldEntity>();

            //序号
            fs.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001, "xuhao", "序号", 60,"","合计",true,false,0),
                new CloudFieldEntity(100002, "depotid", "店铺编号", 80,"","COUNT" ,true,false,0),
                new CloudFieldEntity(100003, "depot_name", "店铺名称", 80,"","",true,false,0),
                  new CloudFieldEntity(100004, "st_year", "款式年份", 90,"","",true,false,0),
                 new CloudFieldEntity(100005, "brand_name", "款式品牌", 120,"","" ,true,false,0),
                 new CloudFieldEntity(100006, "st_month", "款式季节", 100,"","",true,false,0),
                  new CloudFieldEntity(100007, "qc_kc", "库存", 80,"期初", "SUM",true,false,0),
                new CloudFieldEntity(100008, "rk_nums", "生产入库", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100009, "move_sh_nums", "调拨收货", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100010, "sell_sh_nums", "发货收货", 80,"本期收入", "SUM" ,true,false,0),
                new CloudFieldEntity(100011, "outindent_sh_nums", "退货收货", 80,"本期收入", "SUM",true,false,0),
                new CloudFieldEntity(100012, "move_fh_nums", "调拨发货", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100013, "sell_fh_nums", "发货", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100014, "outindent_fh_nums", "退货", 80,"本期支出", "SUM" ,true,false,0),
                
                 new CloudFieldEntity(100015, "retail_nums", "零售", 80,"本期支出", "SUM",true,false,0),
                new CloudFieldEntity(100016, "outdepot_nums", "商品退厂", 80,"本期支出", "SUM" ,true,false,0),
                new CloudFieldEntity(100017, "inventory_nums", "差异", 80,"盘点", "SUM" ,true,false,0),
                new CloudFieldEntity(100018, "zt_nums", "在途", 80,"期末", "SUM" ,true,false,0),
                new CloudFieldEntity(100019, "qm_kc", "实存", 80,"期末", "SUM" ,true,false,0),
                new CloudFieldEntity(100020, "qm_yc", "应存", 80,"期末", "SUM" ,true,false,0)
            });

            // There are 20 columns: xuhao, five keys and 14 quantities.
            return fs;
        }

        #endregion


        /// <summary>
        /// The grouping choices offered in the filter. Each value must equal a branch in Query and
        /// in every drill-down Query*Sub method.
        /// </summary>
        private DbArray get_filter_dtype()
        {
            // The order here is the order shown in the combo. The first entry equals the 按店铺汇总
            // default set in Register and RegisterHistory, so that default is one of the offered
            // values.
            DbArray items = new DbArray();
            items.Add(new DbObject("value", "按店铺汇总"));           
             items.Add(new DbObject("value", "按结算方汇总"));
            items.Add(new DbObject("value", "按款式汇总"));
            items.Add(new DbObject("value", "按款色汇总"));
            items.Add(new DbObject("value", "按款号汇总"));
            items.Add(new DbObject("value", "按店铺+款式汇总"));
            items.Add(new DbObject("value", "按店铺+款色汇总"));
            items.Add(new DbObject("value", "按店铺+款号汇总"));
            items.Add(new DbObject("value", "按结算方+款号汇总"));
            items.Add(new DbObject("value", "按省份+款号汇总"));
            // The combo offers 按店铺+季节汇总 before 按店铺+年份+品牌+季节汇总, while Query tests them the other
            // way round. Only the string is compared, never the position.
            items.Add(new DbObject("value", "按店铺+季节汇总"));
            items.Add(new DbObject("value", "按店铺+年份+品牌+季节汇总"));
            items.Add(new DbObject("value", "按年份+款式大类汇总"));

            // A new DbArray is built on each call, so each registration gets its own list.
            return items;
        }
        #endregion


        #region //进销存穿透
        /// <summary>
        /// Registers the drill-down for one clicked summary column. fieldid picks both the detail
        /// query and its field set. An unmatched id returns a register with no query set.
        /// </summary>
        [ApiAttr("report.define.jxc.sub.register", "进销存明细穿透")]
        public CloudDataEntity GetJxcSub()
        {
            // Ids 100006 to 100016 are the quantity-column ids of the shorter layouts: 100006 is
            // rk_nums, and so on through 100016, zt_nums.
            int fieldId = self.Get("fieldid").ToInt32();
            // Only Data is set on cde, and it holds the serialized register.
            CloudDataEntity cde = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            // bycross and report_type are set before any branch runs. Even an unmatched fieldid
            // therefore yields a cross register, just without a query or any fields.
            register.bycross = true;
            // A cross report: size becomes the column axis and quantity is the summed cell value.
            register.report_type = EnumDefineReport.cross;//报表类型
            // Each test is a separate if on a distinct value, so at most one branch runs. The ids
            // run from 100006 to 100016, in step with the quantity columns of the shorter summary
            // layouts.
            if (fieldId == 100006)
            {
                // QueryIndepotSub reads filter_dtype and the clicked row itself when the engine
                // calls it, so this register only names it.
                register.report_query = "QueryIndepotSub";
                // The field set is built fresh on every call, so appending style attributes below
                // changes only this request's list.
                CustomReportFieldsArray fields = this.GetJxcSubFieldsSuppAndGetdpt();
                // Group fields are registered before the optional style attribute fields are
                // appended to the same list.
                register.AddGroupFields(fields);
                // Style attribute columns are added only when the caller passes
                // filter_styleattr_visible. They are read from alias tb, like the other detail
                // columns.
                if (self.Params.CheckParameter("filter_styleattr_visible"))
                {
                    BLReportBaseFieldsAttr blStyleAttr = new BLReportBaseFieldsAttr();
                    fields.AddRange(blStyleAttr.GetStyleFields("tb", true));
                }
                // In this field set, id 1011 is tb.sizeid, the cross axis, and it is ordered by
                // max(tb.size_order).
                register.AddCrossFields(new CustomReportFields[] { 
                    fields.GetCrossItem(1011)
                });
                // Id 1012 is tb.nums, the value that is summed in each size cell.
                register.AddSummanyFields(new CustomReportFields[]{
                     fields.GetSummanyItem(1012)
                });
            }
            // Transfer receipts use the field set that also shows the receiver's document type.
            if (fieldId == 100007)
            {
                // Transfer receipts drill into QueryMoveSub, which dispatches on filter_dtype to
                // the queryMoveSub* builders.
                register.report_query = "QueryMoveSub";
                // In this set, tb.getselltype takes 1004 and the sender, receiver and style
                // columns move up one id. sizeid still has 1011 and nums 1012, so the cross and
                // sum lookups below are the same as elsewhere.
                CustomReportFieldsArray fields = this.GetJxcSubFieldsSetdptAndGetdpt1();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))
                {
                    BLReportBaseFieldsAttr blStyleAttr = new BLReportBaseFieldsAttr();
                    fields.AddRange(blStyleAttr.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { 
                    fields.GetCrossItem(1011)
                });
                register.AddSummanyFields(new CustomReportFields[]{
                     fields.GetSummanyItem(1012)
                });
            }
            if (fieldId == 100008)
            {
                // Shipment receipts drill into QuerySellSub, using the sender-and-receiver set
                // without the receiver's document type.
                register.report_query = "QuerySellSub";
                CustomReportFieldsArray fields = this.GetJxcSubFieldsSetdptAndGetdpt();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))
                {
                    BLReportBaseFieldsAttr blStyleAttr = new BLReportBaseFieldsAttr();
                    fields.AddRange(blStyleAttr.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { 
                    fields.GetCrossItem(1011)
                });
                register.AddSummanyFields(new CustomReportFields[]{
                     fields.GetSummanyItem(1012)
                });
            }
            if (fieldId == 100009)
            {
                // Returned goods received drill into QueryOutindentSub and use the same
                // sender-and-receiver set as shipment receipts.
                register.report_query = "QueryOutindentSub";
                CustomReportFieldsArray fields = this.GetJxcSubFieldsSetdptAndGetdpt();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))
                {
                    BLReportBaseFieldsAttr blStyleAttr = new BLReportBaseFieldsAttr();
                    fields.AddRange(blStyleAttr.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { 
                    fields.GetCrossItem(1011)
                });
                register.AddSummanyFields(new CustomReportFields[]{
                     fields.GetSummanyItem(1012)
                });
            }
            // Transfer shipments use the same field set as transfer receipts, including the
            // receiver's document type.
            if (fieldId == 100010)
            {
                // Transfer shipments drill into QueryMsellSub, which calls the queryMsellSub*
                // builders.
                register.report_query = "QueryMsellSub";
                CustomReportFieldsArray fields = this.GetJxcSubFieldsSetdptAndGetdpt1();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))
                {
                    BLReportBaseFieldsAttr blStyleAttr = new BLReportBaseFieldsAttr();
                    fields.AddRange(blStyleAttr.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { 
                    fields.GetCrossItem(1011)
                });
                register.AddSummanyFields(new CustomReportFields[]{
                     fields.GetSummanyItem(1012)
                });
            }
            if (fieldId == 100011)
            {
                // The shipped-quantity column drills into QuerySell, a member without the Sub
                // suffix that calls DAJxcReport's querySell* builders.
                register.report_query = "QuerySell";
                CustomReportFieldsArray fields = this.GetJxcSubFieldsSetdptAndGetdpt();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))
                {
                    BLReportBaseFieldsAttr blStyleAttr = new BLReportBaseFieldsAttr();
                    fields.AddRange(blStyleAttr.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { 
                    fields.GetCrossItem(1011)
                });
                register.AddSummanyFields(new CustomReportFields[]{
                     fields.GetSummanyItem(1012)
                });
            }
            if (fieldId == 100012)
            {
                // Returns sent out drill into QueryOutindent, also without the Sub suffix, and use
                // the sender-and-receiver set.
                register.report_query = "QueryOutindent";
                CustomReportFieldsArray fields = this.GetJxcSubFieldsSetdptAndGetdpt();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))
                {
                    BLReportBaseFieldsAttr blStyleAttr = new BLReportBaseFieldsAttr();
                    fields.AddRange(blStyleAttr.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { 
                    fields.GetCrossItem(1011)
                });
                register.AddSummanyFields(new CustomReportFields[]{
                     fields.GetSummanyItem(1012)
                });
            }
            // Retail uses the depot-sale field set. There, id 1009 is sizeid and 1010 is nums, so
            // the cross and sum ids differ from the other branches.
            if (fieldId == 100013)
            {
                register.report_query = "QueryRetailSub";
                // The depot-sale set adds tb.emp_name for the salesperson, a column that no other
                // drill-down set has.
                CustomReportFieldsArray fields = this.GetJxcSubFieldsDepotsale();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))
                {
                    BLReportBaseFieldsAttr blStyleAttr = new BLReportBaseFieldsAttr();
                    fields.AddRange(blStyleAttr.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { 
                    fields.GetCrossItem(1009)
                });
                register.AddSummanyFields(new CustomReportFields[]{
                     fields.GetSummanyItem(1010)
                });
            }
            if (fieldId == 100014)
            {
                // Returns to the factory reuse the supplier-and-depot set from the
                // production-receipt branch. The P1002023 rule that hides supplier columns from
                // supplier users therefore applies here too.
                register.report_query = "QueryOutdepotSub";
                CustomReportFieldsArray fields = this.GetJxcSubFieldsSuppAndGetdpt();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))
                {
                    BLReportBaseFieldsAttr blStyleAttr = new BLReportBaseFieldsAttr();
                    fields.AddRange(blStyleAttr.GetStyleFields("tb", true));
                }

                register.AddCrossFields(new CustomReportFields[] { 
                    fields.GetCrossItem(1011)
                });
                register.AddSummanyFields(new CustomReportFields[]{
                     fields.GetSummanyItem(1012)
                });
            }
            // Stocktake differences use the depot-only field set, where 1009 is sizeid and 1010 is
            // nums.
            if (fieldId == 100015)
            {
                // Stocktake differences drill into QueryInventorySub, with a set that has one
                // depot pair and no sender or supplier.
                register.report_query = "QueryInventorySub";
                CustomReportFieldsArray fields = this.GetJxcSubFieldsDepot();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))
                {
                    BLReportBaseFieldsAttr blStyleAttr = new BLReportBaseFieldsAttr();
                    fields.AddRange(blStyleAttr.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { 
                    fields.GetCrossItem(1009)
                });
                register.AddSummanyFields(new CustomReportFields[]{
                     fields.GetSummanyItem(1010)
                });
            }
            if (fieldId == 100016)
            {
                // In-transit stock drills into QueryZtStockSub with the sender-and-depot set.
                // There sizeid is 1010 and nums 1011, one below the pair most branches use.
                register.report_query = "QueryZtStockSub";
                CustomReportFieldsArray fields = this.GetJxcSubFieldsDepotandGetdpt();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))
                {
                    BLReportBaseFieldsAttr blStyleAttr = new BLReportBaseFieldsAttr();
                    fields.AddRange(blStyleAttr.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { 
                    fields.GetCrossItem(1010)
                });
                register.AddSummanyFields(new CustomReportFields[]{
                     fields.GetSummanyItem(1011)
                });
            }
            // Any fieldid outside 100006 to 100016 reaches here with only bycross and report_type
            // set, so the register names no query member for the engine to call.
            cde.Data = JsonHelper.ModelToJson(register);
            return cde;
        }

        /// <summary>
        /// 进销存穿透——供应商和店铺字段name
        /// </summary>
        /// <returns></returns>
        private CustomReportFieldsArray GetJxcSubFieldsSuppAndGetdpt()
        {
            // Each entry's third argument is an expression on alias tb, so the rows behind this
            // drill-down must be exposed under that alias.
            CustomReportFieldsArray list = new CustomReportFieldsArray();
            // Ids skip 1004, 1011 and 1012 come after the colour columns, and 1013 is on both
            // colorid and color_name, so a search by 1013 finds colorid. The cross id 1011 and the
            // sum id 1012 are unique.
            list.AddRange(new CustomReportFields[]{
                 new CustomReportFields(1001,0,"tb.formname","业务类别",100,EnumFieldSummany.DistinctCount,"tb.formname",false,false,false),
                 new CustomReportFields(1002,0,"tb.code","单据编号",200,EnumFieldSummany.DistinctCount,"tb.code",false,true,false,true),
                 new CustomReportFields(1003,0,"tb.selltype","单据类型",100,EnumFieldSummany.DistinctCount,"tb.selltype",false,false,false),

                 
                 new CustomReportFields(1005,0,"tb.supplierid","供应商编号",80,EnumFieldSummany.DistinctCount,"tb.supplierid",false,false,false),
                 new CustomReportFields(1006,0,"tb.supplier_name","供应商名称",80,EnumFieldSummany.DistinctCount,"tb.supplier_name",false,false,false),
                 new CustomReportFields(1007,0,"tb.depotid","收货地编号",80,EnumFieldSummany.DistinctCount,"tb.depotid",false,false,false),
                 new CustomReportFields(1008,0,"tb.depot_name","收货地名称",80,EnumFieldSummany.DistinctCount,"tb.depot_name",false,false,false),
                 new CustomReportFields(1009,0,"tb.styleid","款式编号",80,EnumFieldSummany.DistinctCount,"tb.styleid",false,true,false,true),
                 new CustomReportFields(1010,0,"tb.style_name","款式名称",80,EnumFieldSummany.DistinctCount,"tb.style_name",false),
                 
                 
                 new CustomReportFields(1013,0,"tb.colorid","颜色编号",80,EnumFieldSummany.DistinctCount,"tb.colorid",false,true,false,true),
                
                 
                 new CustomReportFields(1013,0,"tb.color_name","颜色名称",80,EnumFieldSummany.DistinctCount,"tb.color_name",false,true,false,true),
                
                 
                 new CustomReportFields(1011,0,"tb.sizeid","款式尺码",60,EnumFieldSummany.DistinctCount,"max(tb.size_order)",true),
                 new CustomReportFields(1012,0,"tb.nums","数量",60,EnumFieldSummany.Sum,"",false,false,true),
                 new CustomReportFields(1014,0,"tb.j_price","原价",60,EnumFieldSummany.DistinctCount,"",false,false,false),
                 new CustomReportFields(1015,0,"tb.jpsums","原价金额",60,EnumFieldSummany.Sum,"",false,false,true),
                 new CustomReportFields(1016,0,"tb.x_price","现价",60,EnumFieldSummany.DistinctCount,"",false,false,false),
                 new CustomReportFields(1017,0,"tb.xpsums","现价金额",60,EnumFieldSummany.Sum,"",false,false,true),
                 new CustomReportFields(1018,0,"tb.discount","折扣",60,EnumFieldSummany.DistinctCount,"",false),
                 new CustomReportFields(1019,0,"tb.s_price","结算价",60,EnumFieldSummany.DistinctCount,"",false),
                 new CustomReportFields(1020,0,"tb.spsums","结算金额",60,EnumFieldSummany.Sum,"",false,false,true),
                 new CustomReportFields(1021,0,"tb.sure_date","登帐日期",150,EnumFieldSummany.DistinctCount,"tb.sure_date",false,false,false),
                 new CustomReportFields(1022,0,"tb.sure_name","登帐人",80,EnumFieldSummany.DistinctCount,"tb.sure_name",false),
                 new CustomReportFields(1023,0,"tb.comment" ,"单据备注",80,EnumFieldSummany.DistinctCount,"tb.comment",false)
            });

            //加入权限
            if (self.Params.UserType == EnumUserType.supp)
            {
                // Supplier users lose the supplier code and name columns when P1002023 is on.
                if (self.SystemParams.GetBoolean("P1002023"))
                {
                    // Find returns the first entry with the given id. Here 1005 is supplierid and
                    // 1006 supplier_name, and each is unique in this list.
                    list.Remove(list.Find(j => j.FieldId == 1005));
                    list.Remove(list.Find(j => j.FieldId == 1006));
                }
            }
            // Without the price-viewing right, discount, settlement price and settlement amount
            // are removed by their ids in this list, 1018 to 1020.
            if (!this.self.GetMenuPower.byViewpirce)
            {
                // 1018 is tb.discount, 1019 tb.s_price and 1020 tb.spsums. The original-price and
                // current-price columns stay visible.
                list.Remove(list.Find(j => j.FieldId == 1018));
                list.Remove(list.Find(j => j.FieldId == 1019));
                list.Remove(list.Find(j => j.FieldId == 1020));
            }
            return list;
        }
        /// <summary>
        /// 进销存穿透——发货地和店铺字段name
        /// </summary>
        /// <returns></returns>
        private CustomReportFieldsArray GetJxcSubFieldsSetdptAndGetdpt()
        {
            // This set has a sender pair, setdepotid and setdepot_name at 1004 and 1005, before
            // the receiver pair at 1006 and 1007.
            CustomReportFieldsArray list = new CustomReportFieldsArray();
            // 1013 marks both colorid and j_price, and color_name takes 1010. The ids GetJxcSub
            // looks up here, 1011 for sizeid and 1012 for nums, are unique.
            list.AddRange(new CustomReportFields[]{
                 new CustomReportFields(1001,0,"tb.formname","业务类别",100,EnumFieldSummany.DistinctCount,"tb.formname",false,false,false),
                 new CustomReportFields(1002,0,"tb.code","单据编号",200,EnumFieldSummany.DistinctCount,"tb.code",false,true,false,true),
                 new CustomReportFields(1003,0,"tb.selltype","单据类型",100,EnumFieldSummany.DistinctCount,"tb.selltype",false,false,false),

                 
                 new CustomReportFields(1004,0,"tb.setdepotid","发货地编号",80,EnumFieldSummany.DistinctCount,"tb.setdepotid",false,false,false),
                 new CustomReportFields(1005,0,"tb.setdepot_name","发货地名称",80,EnumFieldSummany.DistinctCount,"tb.setdepot_name",false,false,false),
                 new CustomReportFields(1006,0,"tb.depotid","收货地编号",80,EnumFieldSummany.DistinctCount,"tb.depotid",false,false,false),
                 new CustomReportFields(1007,0,"tb.depot_name","收货地名称",80,EnumFieldSummany.DistinctCount,"tb.depot_name",false,false,false),
                 new CustomReportFields(1008,0,"tb.styleid","款式编号",80,EnumFieldSummany.DistinctCount,"tb.styleid",false,true,false,true),
                 new CustomReportFields(1009,0,"tb.style_name","款式名称",80,EnumFieldSummany.DistinctCount,"tb.style_name",false),
                 
                 
                 new CustomReportFields(1013,0,"tb.colorid","颜色编号",80,EnumFieldSummany.DistinctCount,"tb.colorid",false,true,false,true),
                 
                 
                 new CustomReportFields(1010,0,"tb.color_name","颜色",80,EnumFieldSummany.DistinctCount,"tb.color_name",false,true,false,true),
                 
                 
                 new CustomReportFields(1011,0,"tb.sizeid","款式尺码",60,EnumFieldSummany.DistinctCount,"max(tb.size_order)",true),
                 new CustomReportFields(1012,0,"tb.nums","数量",60,EnumFieldSummany.Sum,"",false,false,true),
                 new CustomReportFields(1013,0,"tb.j_price","原价",60,EnumFieldSummany.DistinctCount,"",false,false,false),
                 new CustomReportFields(1014,0,"tb.jpsums","原价金额",60,EnumFieldSummany.Sum,"",false,false,true),
                 new CustomReportFields(1015,0,"tb.x_price","现价",60,EnumFieldSummany.DistinctCount,"",false,false,false),
                 new CustomReportFields(1016,0,"tb.xpsums","现价金额",60,EnumFieldSummany.Sum,"",false,false,true),
                 new CustomReportFields(1017,0,"tb.discount","折扣",60,EnumFieldSummany.DistinctCount,"",false),
                 new CustomReportFields(1018,0,"tb.s_price","结算价",60,EnumFieldSummany.DistinctCount,"",false),
                 new CustomReportFields(1019,0,"tb.spsums","结算金额",60,EnumFieldSummany.Sum,"",false,false,true),
                 new CustomReportFields(1020,0,"tb.sure_date","登帐日期",150,EnumFieldSummany.DistinctCount,"tb.sure_date",false,false,false),
                 new CustomReportFields(1021,0,"tb.sure_name","登帐人",80,EnumFieldSummany.DistinctCount,"tb.sure_name",false),
                 new CustomReportFields(1022,0,"tb.comment" ,"单据备注",80,EnumFieldSummany.DistinctCount,"tb.comment",false)
            });

            // In this list the discount and settlement columns carry ids 1017 to 1019, so the
            // removed ids differ from the other field sets.
            if (!this.self.GetMenuPower.byViewpirce)
            {
                // Here 1017 is tb.discount, 1018 tb.s_price and 1019 tb.spsums.
                list.Remove(list.Find(j => j.FieldId == 1017));
                list.Remove(list.Find(j => j.FieldId == 1018));
                list.Remove(list.Find(j => j.FieldId == 1019));
            }
            return list;
        }
        /// <summary>
        /// 进销存穿透——发货地和店铺字段name（入库的单据类型是收货方标记的单据类型）
        /// </summary>
        /// <returns></returns>
        private CustomReportFieldsArray GetJxcSubFieldsSetdptAndGetdpt1()
        {
            CustomReportFieldsArray list = new CustomReportFieldsArray();
            // Compared with GetJxcSubFieldsSetdptAndGetdpt, tb.getselltype takes 1004 and every
            // column from setdepotid to style_name moves up one id. color_name takes 1024, and the
            // price columns run from 1014 to 1020.
            list.AddRange(new CustomReportFields[]{
                 new CustomReportFields(1001,0,"tb.formname","业务类别",100,EnumFieldSummany.DistinctCount,"tb.formname",false,false,false),
                 new CustomReportFields(1002,0,"tb.code","单据编号",200,EnumFieldSummany.DistinctCount,"tb.code",false,true,false,true),
                 new CustomReportFields(1003,0,"tb.selltype","单据类型",100,EnumFieldSummany.DistinctCount,"tb.selltype",false,false,false),
                 new CustomReportFields(1004,0,"tb.getselltype","收货方单据类型",100,EnumFieldSummany.DistinctCount,"tb.getselltype",false,false,false),
                 new CustomReportFields(1005,0,"tb.setdepotid","发货地编号",80,EnumFieldSummany.DistinctCount,"tb.setdepotid",false,false,false),
                 new CustomReportFields(1006,0,"tb.setdepot_name","发货地名称",80,EnumFieldSummany.DistinctCount,"tb.setdepot_name",false,false,false),
                 new CustomReportFields(1007,0,"tb.depotid","收货地编号",80,EnumFieldSummany.DistinctCount,"tb.depotid",false,false,false),
                 new CustomReportFields(1008,0,"tb.depot_name","收货地名称",80,EnumFieldSummany.DistinctCount,"tb.depot_name",false,false,false),
                 new CustomReportFields(1009,0,"tb.styleid","款式编号",80,EnumFieldSummany.DistinctCount,"tb.styleid",false,true,false,true),
                 new CustomReportFields(1010,0,"tb.style_name","款式名称",80,EnumFieldSummany.DistinctCount,"tb.style_name",false),
                 
                 
                 new CustomReportFields(1013,0,"tb.colorid","颜色编号",80,EnumFieldSummany.DistinctCount,"tb.colorid",false,true,false,true),
                 
                 
                 new CustomReportFields(1024,0,"tb.color_name","颜色",80,EnumFieldSummany.DistinctCount,"tb.color_name",false,true,false,true),
                 
                 
                 new CustomReportFields(1011,0,"tb.sizeid","款式尺码",60,EnumFieldSummany.DistinctCount,"max(tb.size_order)",true),
                 new CustomReportFields(1012,0,"tb.nums","数量",60,EnumFieldSummany.Sum,"",false,false,true),
                 new CustomReportFields(1014,0,"tb.j_price","原价",60,EnumFieldSummany.DistinctCount,"",false,false,false),
                 new CustomReportFields(1015,0,"tb.jpsums","原价金额",60,EnumFieldSummany.Sum,"",false,false,true),
                 new CustomReportFields(1016,0,"tb.x_price","现价",60,EnumFieldSummany.DistinctCount,"",false,false,false),
                 new CustomReportFields(1017,0,"tb.xpsums","现价金额",60,EnumFieldSummany.Sum,"",false,false,true),
                 new CustomReportFields(1018,0,"tb.discount","折扣",60,EnumFieldSummany.DistinctCount,"",false),
                 new CustomReportFields(1019,0,"tb.s_price","结算价",60,EnumFieldSummany.DistinctCount,"",false),
                 new CustomReportFields(1020,0,"tb.spsums","结算金额",60,EnumFieldSummany.Sum,"",false,false,true),
                 new CustomReportFields(1021,0,"tb.sure_date","登帐日期",150,EnumFieldSummany.DistinctCount,"tb.sure_date",false,false,false),
                 new CustomReportFields(1022,0,"tb.sure_name","登帐人",80,EnumFieldSummany.DistinctCount,"tb.sure_name",false),
                 new CustomReportFields(1023,0,"tb.comment" ,"单据备注",80,EnumFieldSummany.DistinctCount,"tb.comment",false)
            });
            // After that shift, discount, settlement price and settlement amount sit at 1018 to
            // 1020, the same ids as in the supplier-and-depot set.
            if (!this.self.GetMenuPower.byViewpirce)
            {
                list.Remove(list.Find(j => j.FieldId == 1018));
                list.Remove(list.Find(j => j.FieldId == 1019));
                list.Remove(list.Find(j => j.FieldId == 1020));
            }
            return list;
        }
        /// <summary>
        /// 进销存穿透——仓店字段name
        /// </summary>
        /// <returns></returns>
        private CustomReportFieldsArray GetJxcSubFieldsDepot()
        {
            CustomReportFieldsArray list = new CustomReportFieldsArray();
            // sizeid is 1009 and nums 1010 in this set, which is why the stocktake branch in
            // GetJxcSub looks up those two ids. 1013 sits on both colorid and jpsums.
            list.AddRange(new CustomReportFields[]{
                 new CustomReportFields(1001,0,"tb.formname","业务类别",100,EnumFieldSummany.DistinctCount,"tb.formname",false,false,false),
                 new CustomReportFields(1002,0,"tb.code","单据编号",200,EnumFieldSummany.DistinctCount,"tb.code",false,true,false,true),
                 new CustomReportFields(1003,0,"tb.selltype","单据类型",100,EnumFieldSummany.DistinctCount,"tb.selltype",false,false,false),

                 new CustomReportFields(1005,0,"tb.depotid","仓店编号",80,EnumFieldSummany.DistinctCount,"tb.depotid",false,false,false),
                 new CustomReportFields(1006,0,"tb.depot_name","仓店名称",80,EnumFieldSummany.DistinctCount,"tb.depot_name",false,false,false),
                 new CustomReportFields(1007,0,"tb.styleid","款式编号",80,EnumFieldSummany.DistinctCount,"tb.styleid",false,true,false,true),
                 new CustomReportFields(1008,0,"tb.style_name","款式名称",80,EnumFieldSummany.DistinctCount,"tb.style_name",false),
                 
                 
                 new CustomReportFields(1013,0,"tb.colorid","颜色编号",80,EnumFieldSummany.DistinctCount,"tb.colorid",false,true,false,true),
                 
                 
                 new CustomReportFields(1022,0,"tb.color_name","颜色",80,EnumFieldSummany.DistinctCount,"tb.color_name",false,true,false,true),
                 
                 
                 new CustomReportFields(1009,0,"tb.sizeid","款式尺码",60,EnumFieldSummany.DistinctCount,"max(tb.size_order)",true),
                 new CustomReportFields(1010,0,"tb.nums","数量",60,EnumFieldSummany.Sum,"",false,false,true),

                 new CustomReportFields(1012,0,"tb.j_price","原价",60,EnumFieldSummany.DistinctCount,"",false,false,false),
                 new CustomReportFields(1013,0,"tb.jpsums","原价金额",60,EnumFieldSummany.Sum,"",false,false,true),

                 new CustomReportFields(1014,0,"tb.x_price","现价",60,EnumFieldSummany.DistinctCount,"",false,false,false),
                 new CustomReportFields(1015,0,"tb.xpsums","现价金额",60,EnumFieldSummany.Sum,"",false,false,true),


                 new CustomReportFields(1016,0,"tb.discount","折扣",60,EnumFieldSummany.DistinctCount,"",false),
                 new CustomReportFields(1017,0,"tb.s_price","结算价",60,EnumFieldSummany.DistinctCount,"",false),
                 new CustomReportFields(1018,0,"tb.spsums","结算金额",60,EnumFieldSummany.Sum,"",false,false,true),
                 new CustomReportFields(1019,0,"tb.sure_date","登帐日期",150,EnumFieldSummany.DistinctCount,"tb.sure_date",false,false,false),
                 new CustomReportFields(1020,0,"tb.sure_name","登帐人",80,EnumFieldSummany.DistinctCount,"tb.sure_name",false),
                 new CustomReportFields(1021,0,"tb.comment" ,"单据备注",80,EnumFieldSummany.DistinctCount,"tb.comment",false)
            });

            // The ids 1016 to 1018 here cover discount, settlement price and settlement amount.
            if (!this.self.GetMenuPower.byViewpirce)
            {
                list.Remove(list.Find(j => j.FieldId == 1016));
                list.Remove(list.Find(j => j.FieldId == 1017));
                list.Remove(list.Find(j => j.FieldId == 1018));
            }
            // The list returns with 20 entries, or 17 without the price right.
            return list;
        }
        /// <summary>
        /// 进销存穿透——仓店字段name(店铺汇总和结算汇总)
        /// </summary>
        /// <returns></returns>
        private CustomReportFieldsArray GetJxcSubFieldsDepotandGetdpt()
        {
            CustomReportFieldsArray list = new CustomReportFieldsArray();
            // This is like GetJxcSubFieldsDepot, with a sender pair added at 1004 and 1005. That
            // pushes the depot pair to 1006 and 1007, and sizeid and nums to 1010 and 1011.
            list.AddRange(new CustomReportFields[]{
                 new CustomReportFields(1001,0,"tb.formname","业务类别",100,EnumFieldSummany.DistinctCount,"tb.formname",false,false,false),
                 new CustomReportFields(1002,0,"tb.code","单据编号",200,EnumFieldSummany.DistinctCount,"tb.code",false,true,false,true),
                 new CustomReportFields(1003,0,"tb.selltype","单据类型",100,EnumFieldSummany.DistinctCount,"tb.selltype",false,false,false),

                 new CustomReportFields(1004,0,"tb.setdepotid","发货地编号",100,EnumFieldSummany.DistinctCount,"tb.setdepotid",false,false,false),
                 new CustomReportFields(1005,0,"tb.setdepot_name","发货地名称",100,EnumFieldSummany.DistinctCount,"tb.setdepot_name",false,false,false),
                 new CustomReportFields(1006,0,"tb.depotid","仓店编号",80,EnumFieldSummany.DistinctCount,"tb.depotid",false,false,false),
                 new CustomReportFields(1007,0,"tb.depot_name","仓店名称",80,EnumFieldSummany.DistinctCount,"tb.depot_name",false,false,false),
                 new CustomReportFields(1008,0,"tb.styleid","款式编号",80,EnumFieldSummany.DistinctCount,"tb.styleid",false,true,false,true),
                 new CustomReportFields(1009,0,"tb.style_name","款式名称",80,EnumFieldSummany.DistinctCount,"tb.style_name",false),


                 new CustomReportFields(1013,0,"tb.colorid","颜色编号",80,EnumFieldSummany.DistinctCount,"tb.colorid",false,true,false,true),
                 
                 
                 new CustomReportFields(1022,0,"tb.color_name","颜色",80,EnumFieldSummany.DistinctCount,"tb.color_name",false,true,false,true),
                 
                 
                 new CustomReportFields(1010,0,"tb.sizeid","款式尺码",60,EnumFieldSummany.DistinctCount,"max(tb.size_order)",true),
                 new CustomReportFields(1011,0,"tb.nums","数量",60,EnumFieldSummany.Sum,"",false,false,true),

                 new CustomReportFields(1012,0,"tb.j_price","原价",60,EnumFieldSummany.DistinctCount,"",false,false,false),
                 new CustomReportFields(1013,0,"tb.jpsums","原价金额",60,EnumFieldSummany.Sum,"",false,false,true),

                 new CustomReportFields(1014,0,"tb.x_price","现价",60,EnumFieldSummany.DistinctCount,"",false,false,false),
                 new CustomReportFields(1015,0,"tb.xpsums","现价金额",60,EnumFieldSummany.Sum,"",false,false,true),


                 new CustomReportFields(1016,0,"tb.discount","折扣",60,EnumFieldSummany.DistinctCount,"",false),
                 new CustomReportFields(1017,0,"tb.s_price","结算价",60,EnumFieldSummany.DistinctCount,"",false),
                 new CustomReportFields(1018,0,"tb.spsums","结算金额",60,EnumFieldSummany.Sum,"",false,false,true),
                 new CustomReportFields(1019,0,"tb.sure_date","登帐日期",150,EnumFieldSummany.DistinctCount,"tb.sure_date",false,false,false),
                 new CustomReportFields(1020,0,"tb.sure_name","登帐人",80,EnumFieldSummany.DistinctCount,"tb.sure_name",false),
                 new CustomReportFields(1021,0,"tb.comment" ,"单据备注",80,EnumFieldSummany.DistinctCount,"tb.comment",false)
            });

            // The removal ids 1016 to 1018 are discount, s_price and spsums, the same as in
            // GetJxcSubFieldsDepot.
            if (!this.self.GetMenuPower.byViewpirce)
            {
                list.Remove(list.Find(j => j.FieldId == 1016));
                list.Remove(list.Find(j => j.FieldId == 1017));
                list.Remove(list.Find(j => j.FieldId == 1018));
            }
            return list;
        }
        /// <summary>
        /// 进销存穿透销售(店铺汇总和结算汇总)
        /// </summary>
        /// <returns></returns>
        private CustomReportFieldsArray GetJxcSubFieldsDepotsale()
        {
            CustomReportFieldsArray list = new CustomReportFieldsArray();
            // This uses the same ids as GetJxcSubFieldsDepot, with tb.emp_name added before the
            // comment. emp_name and color_name both carry 1022.
            list.AddRange(new CustomReportFields[]{
                 new CustomReportFields(1001,0,"tb.formname","业务类别",100,EnumFieldSummany.DistinctCount,"tb.formname",false,false,false),
                 new CustomReportFields(1002,0,"tb.code","单据编号",200,EnumFieldSummany.DistinctCount,"tb.code",false,true,false,true),
                 new CustomReportFields(1003,0,"tb.selltype","单据类型",100,EnumFieldSummany.DistinctCount,"tb.selltype",false,false,false),

                 new CustomReportFields(1005,0,"tb.depotid","仓店编号",80,EnumFieldSummany.DistinctCount,"tb.depotid",false,false,false),
                 new CustomReportFields(1006,0,"tb.depot_name","仓店名称",80,EnumFieldSummany.DistinctCount,"tb.depot_name",false,false,false),
                 new CustomReportFields(1007,0,"tb.styleid","款式编号",80,EnumFieldSummany.DistinctCount,"tb.styleid",false,true,false,true),
                 new CustomReportFields(1008,0,"tb.style_name","款式名称",80,EnumFieldSummany.DistinctCount,"tb.style_name",false),
                 
                 
                 new CustomReportFields(1013,0,"tb.colorid","颜色编号",80,EnumFieldSummany.DistinctCount,"tb.colorid",false,true,false,true),
                 
                 
                 new CustomReportFields(1022,0,"tb.color_name","颜色",80,EnumFieldSummany.DistinctCount,"tb.color_name",false,true,false,true),
                 
                 
                 new CustomReportFields(1009,0,"tb.sizeid","款式尺码",60,EnumFieldSummany.DistinctCount,"max(tb.size_order)",true),
                 new CustomReportFields(1010,0,"tb.nums","数量",60,EnumFieldSummany.Sum,"",false,false,true),

                 new CustomReportFields(1012,0,"tb.j_price","原价",60,EnumFieldSummany.DistinctCount,"",false,false,false),
                 new CustomReportFields(1013,0,"tb.jpsums","原价金额",60,EnumFieldSummany.Sum,"",false,false,true),

                 new CustomReportFields(1014,0,"tb.x_price","现价",60,EnumFieldSummany.DistinctCount,"",false,false,false),
                 new CustomReportFields(1015,0,"tb.xpsums","现价金额",60,EnumFieldSummany.Sum,"",false,false,true),


                 new CustomReportFields(1016,0,"tb.discount","折扣",60,EnumFieldSummany.DistinctCount,"",false),
                 new CustomReportFields(1017,0,"tb.s_price","结算价",60,EnumFieldSummany.DistinctCount,"",false),
                 new CustomReportFields(1018,0,"tb.spsums","结算金额",60,EnumFieldSummany.Sum,"",false,false,true),
                 new CustomReportFields(1019,0,"tb.sure_date","登帐日期",150,EnumFieldSummany.DistinctCount,"tb.sure_date",false,false,false),
                 new CustomReportFields(1020,0,"tb.sure_name","登帐人",80,EnumFieldSummany.DistinctCount,"tb.sure_name",false),
                 new CustomReportFields(1022,0,"tb.emp_name" ,"营业员",80,EnumFieldSummany.DistinctCount,"tb.emp_name",false),
                 new CustomReportFields(1021,0,"tb.comment" ,"单据备注",80,EnumFieldSummany.DistinctCount,"tb.comment",false)
            });

            // Only discount, s_price and spsums are removed, and both 1022 columns stay.
            if (!this.self.GetMenuPower.byViewpirce)
            {
                list.Remove(list.Find(j => j.FieldId == 1016));
                list.Remove(list.Find(j => j.FieldId == 1017));
                list.Remove(list.Find(j => j.FieldId == 1018));
            }
            return list;
        }

        /// <summary>
        /// 进销存穿透——供应商汇总和店铺字段name
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity QueryIndepotSub()
        {
            // Data stays unset unless one branch below matches.
            CloudDataEntity data = new CloudDataEntity();
            // The begin and end dates pass on as the strings the filter posted, with no parsing
            // here.
            string begdate = self.Get("filter_begdate").Value;
            string enddate = self.Get("filter_enddate").Value;
            // filter_dtype is read once into a local and compared by each branch, rather than
            // re-read for every test as Query does.
            string filter_dtype = self.Get("filter_dtype").Value;
            // The key names read below must match the column names in the summary row JSON. A
            // missing key reaches the data layer as whatever GetString returns for it.
            DbObject jsdata = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);
            // The report connection opened here is used by whichever builder runs and is disposed
            // before the method returns.
            using (DbReport rpt = self.GetDbReport())
            {
                // The branches are independent ifs on distinct strings, so at most one matches. An
                // unknown filter_dtype leaves Data unset.
                if (filter_dtype == "按店铺汇总")
                {
                    // depot_id from the clicked row becomes the filter_depot property. The
                    // property names of the anonymous object are what the builder sees, so they
                    // form the contract with it.
                    string depotid = jsdata.GetString("depot_id");
                    // A new DAJxcReport is created inside each branch. Since at most one branch
                    // runs, only one is created per call.
                    DAJxcReport reportSql = new DAJxcReport();
                    // The begin and end dates come from the report filter, not the row, so the
                    // detail covers the same period as the summary.
                    data.Data = reportSql.queryIndepotSubDepotSum(rpt, new { filter_depot = depotid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按结算方汇总")
                {
                    // In the merchant mode, the row key is merchant_id, and it is passed on as
                    // filter_merchant.
                    string merchantid = jsdata.GetString("merchant_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryIndepotSubMerchantSum(rpt, new { filter_merchant = merchantid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款式汇总")
                {
                    // The style mode passes only filter_style and the dates, and any colour or
                    // size in the row is ignored.
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryIndepotSubStyleSum(rpt, new { filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款色汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    // For example, a clicked by-style-colour row with style_id S1 and color_id 02
                    // gives filter_style S1 and filter_color 02, plus the report's begin and end
                    // dates.
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryIndepotSubStyleColorSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款号汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    // size_id is read only in the four by-size modes, and it goes on as
                    // filter_size.
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryIndepotSubClothingSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款式汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    // Depot and style together narrow the detail to one style in one depot.
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryIndepotSubDepotStyleSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款色汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryIndepotSubDepotStyleColorSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款号汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    // The depot-and-size mode passes all four keys: depot, style, colour and size.
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryIndepotSubDepotClothingSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按结算方+款号汇总")
                {
                    // The merchant-and-size mode swaps the depot key for merchant_id but keeps the
                    // three item keys.
                    string merchantid = jsdata.GetString("merchant_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryIndepotSubMerchantClothingSum(rpt, new { filter_merchant = merchantid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按省份+款号汇总")
                {
                    // The province key keeps its row name st_province and is passed as
                    // filter_province.
                    string st_province = jsdata.GetString("st_province");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryIndepotSubProvinceClothingSum(rpt, new { filter_province = st_province, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按店铺+季节汇总")
                {
                    // st_month from the row is passed as filter_season, because in the
                    // depot-and-season layout that column carries the season.
                    string st_month = jsdata.GetString("st_month");
                    string depotid = jsdata.GetString("depot_id");

                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryIndepotSubDepotSeasonSum(rpt, new { filter_season = st_month, filter_depot = depotid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按年份+款式大类汇总")
                {
                    // This branch passes st_year and st_dl under their own names rather than as
                    // filter_ properties, so its builder reads different property names from the
                    // others.
                    string st_year = jsdata.GetString("st_year");
                    string st_dl = jsdata.GetString("st_dl");

                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryIndepotSubDepotYearSum(rpt, new { st_year = st_year, st_dl = st_dl, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
            }
            // Data holds whatever the chosen builder returned, and MessageInfo and Value are left
            // untouched.
            return data;
        }
        /// <summary>
        /// 进销存穿透——发货地汇总和店铺字段name
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity QueryMoveSub()
        {
            // Transfer-receipt detail runs the same dispatch as QueryIndepotSub, but every branch
            // calls a queryMoveSub* builder.
            CloudDataEntity data = new CloudDataEntity();
            // filter_begdate and filter_enddate are the names Register declared for the two date
            // filters, so the same names are read here.
            string begdate = self.Get("filter_begdate").Value;
            string enddate = self.Get("filter_enddate").Value;
            string filter_dtype = self.Get("filter_dtype").Value;
            // data holds the clicked summary row as JSON. It is parsed into a DbObject so each
            // branch can read its keys with GetString.
            DbObject jsdata = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);
            using (DbReport rpt = self.GetDbReport())
            {
                if (filter_dtype == "按店铺汇总")
                {
                    // For example, clicking the transfer-receipt cell of a by-depot row whose
                    // depot_id is D01 calls queryMoveSubDepotSum with filter_depot D01 and the two
                    // report dates.
                    string depotid = jsdata.GetString("depot_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryMoveSubDepotSum(rpt, new { filter_depot = depotid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按结算方汇总")
                {
                    // The merchant row's key goes on as filter_merchant, the same property name
                    // QueryIndepotSub uses.
                    string merchantid = jsdata.GetString("merchant_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryMoveSubMerchantSum(rpt, new { filter_merchant = merchantid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款式汇总")
                {
                    // Only the style key and the dates reach queryMoveSubStyleSum.
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryMoveSubStyleSum(rpt, new { filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款色汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryMoveSubStyleColorSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款号汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    // A by-size row supplies style_id, color_id and size_id, and all three reach
                    // queryMoveSubClothingSum as filter_style, filter_color and filter_size.
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryMoveSubClothingSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款式汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    // style_id is read with depot_id, so the detail is limited to that style
                    // within that depot.
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryMoveSubDepotStyleSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款色汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryMoveSubDepotStyleColorSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款号汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Four keys narrow the transfer detail to one depot, style, colour and size.
                    data.Data = reportSql.queryMoveSubDepotClothingSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按结算方+款号汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // The merchant-and-size branch mirrors the depot-and-size one, with
                    // filter_merchant in place of filter_depot.
                    data.Data = reportSql.queryMoveSubMerchantClothingSum(rpt, new { filter_merchant = merchantid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按省份+款号汇总")
                {
                    string st_province = jsdata.GetString("st_province");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // The province branch sends filter_province together with the three item keys.
                    data.Data = reportSql.queryMoveSubProvinceClothingSum(rpt, new { filter_province = st_province, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按店铺+季节汇总")
                {
                    // This branch reads depot_id before st_month, the reverse of QueryIndepotSub.
                    // The order of the reads has no effect; only the property names passed on
                    // matter.
                    string depotid = jsdata.GetString("depot_id");
                    string st_month = jsdata.GetString("st_month");

                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryMoveSubDepotSeasonSum(rpt, new { filter_depot = depotid, filter_season = st_month, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按年份+款式大类汇总")
                {
                    string st_year = jsdata.GetString("st_year");
                    string st_dl = jsdata.GetString("st_dl");

                    DAJxcReport reportSql = new DAJxcReport();
                    // Year and category go on as st_year and st_dl, not with the filter_ prefix.
                    data.Data = reportSql.queryMoveSubDepotYearSum(rpt, new { st_year = st_year, st_dl = st_dl, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
            }
            // The result carries only Data, filled by at most one builder.
            return data;
        }
        /// <summary>
        /// 进销存穿透——收货方汇总和店铺字段name
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity QuerySellSub()
        {
            // Shipment-receipt detail: each branch hands the row's keys to a querySellSub*
            // builder.
            CloudDataEntity data = new CloudDataEntity();
            string begdate = self.Get("filter_begdate").Value;
            string enddate = self.Get("filter_enddate").Value;
            string filter_dtype = self.Get("filter_dtype").Value;
            // The row JSON comes from the data parameter the engine sends on a drill-down click.
            DbObject jsdata = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);
            using (DbReport rpt = self.GetDbReport())
            {
                if (filter_dtype == "按店铺汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // For example, a by-depot row with depot_id D07 yields querySellSubDepotSum
                    // with filter_depot D07 and the report's date range.
                    data.Data = reportSql.querySellSubDepotSum(rpt, new { filter_depot = depotid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按结算方汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // The merchant_id key from the row becomes filter_merchant.
                    data.Data = reportSql.querySellSubMerchantSum(rpt, new { filter_merchant = merchantid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款式汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.querySellSubStyleSum(rpt, new { filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款色汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Style and colour both narrow the shipment-receipt detail.
                    data.Data = reportSql.querySellSubStyleColorSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款号汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // All three item keys reach querySellSubClothingSum.
                    data.Data = reportSql.querySellSubClothingSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款式汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.querySellSubDepotStyleSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款色汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Depot, style and colour are passed, but no size, because this grouping stops
                    // at colour.
                    data.Data = reportSql.querySellSubDepotStyleColorSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款号汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.querySellSubDepotClothingSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按结算方+款号汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // This is the merchant-and-size receipt detail, keyed on merchant, style,
                    // colour and size.
                    data.Data = reportSql.querySellSubMerchantClothingSum(rpt, new { filter_merchant = merchantid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按省份+款号汇总")
                {
                    string st_province = jsdata.GetString("st_province");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // st_province goes on as filter_province, the name shared by every province
                    // branch in these methods.
                    data.Data = reportSql.querySellSubProvinceClothingSum(rpt, new { filter_province = st_province, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按店铺+季节汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string st_month = jsdata.GetString("st_month");

                    DAJxcReport reportSql = new DAJxcReport();
                    // The depot and season keys go on as filter_depot and filter_season.
                    data.Data = reportSql.querySellSubDepotSeasonSum(rpt, new { filter_depot = depotid, filter_season = st_month, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按年份+款式大类汇总")
                {
                    string st_year = jsdata.GetString("st_year");
                    string st_dl = jsdata.GetString("st_dl");

                    DAJxcReport reportSql = new DAJxcReport();
                    // The year-and-category builder receives st_year and st_dl under their bare
                    // names.
                    data.Data = reportSql.querySellSubDepotYearSum(rpt, new { st_year = st_year, st_dl = st_dl, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
            }
            return data;
        }
        /// <summary>
        /// 进销存穿透——退货收货汇总和店铺字段name
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity QueryOutindentSub()
        {
            // Returned-goods receipts are dispatched on filter_dtype to the queryOutindentSub*
            // builders.
            CloudDataEntity data = new CloudDataEntity();
            string begdate = self.Get("filter_begdate").Value;
            string enddate = self.Get("filter_enddate").Value;
            string filter_dtype = self.Get("filter_dtype").Value;
            // The clicked row JSON is parsed once and shared by whichever branch matches.
            DbObject jsdata = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);
            using (DbReport rpt = self.GetDbReport())
            {
                if (filter_dtype == "按店铺汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // For example, a by-depot row with depot_id D03 gives
                    // queryOutindentSubDepotSum the filter_depot D03.
                    data.Data = reportSql.queryOutindentSubDepotSum(rpt, new { filter_depot = depotid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按结算方汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryOutindentSubMerchantSum(rpt, new { filter_merchant = merchantid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款式汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // The style key alone is passed, so the detail covers every colour and size of
                    // that style.
                    data.Data = reportSql.queryOutindentSubStyleSum(rpt, new { filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款色汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryOutindentSubStyleColorSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款号汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // A by-size row with style_id S1, color_id 02 and size_id L sends those three
                    // values as filter_style, filter_color and filter_size.
                    data.Data = reportSql.queryOutindentSubClothingSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款式汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryOutindentSubDepotStyleSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款色汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Depot, style and colour narrow the returned-goods receipts to one coloured
                    // style in one depot.
                    data.Data = reportSql.queryOutindentSubDepotStyleColorSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款号汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryOutindentSubDepotClothingSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按结算方+款号汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Merchant plus the three item keys go to
                    // queryOutindentSubMerchantClothingSum.
                    data.Data = reportSql.queryOutindentSubMerchantClothingSum(rpt, new { filter_merchant = merchantid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按省份+款号汇总")
                {
                    string st_province = jsdata.GetString("st_province");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // This is the province-and-size branch, with filter_province and the three
                    // item keys.
                    data.Data = reportSql.queryOutindentSubProvinceClothingSum(rpt, new { filter_province = st_province, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }



                if (filter_dtype == "按店铺+季节汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string st_month = jsdata.GetString("st_month");

                    DAJxcReport reportSql = new DAJxcReport();
                    // depot_id and st_month go on as filter_depot and filter_season.
                    data.Data = reportSql.queryOutindentSubDepotSeasonSum(rpt, new { filter_depot = depotid, filter_season = st_month, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按年份+款式大类汇总")
                {
                    string st_year = jsdata.GetString("st_year");
                    string st_dl = jsdata.GetString("st_dl");

                    DAJxcReport reportSql = new DAJxcReport();
                    // Year and major category pass as st_year and st_dl.
                    data.Data = reportSql.queryOutindentSubDepotYearSum(rpt, new { st_year = st_year, st_dl = st_dl, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
            }
            // Data is set only if filter_dtype matched one of the tests above.
            return data;
        }
        /// <summary>
        /// 进销存穿透——调拨发货汇总
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity QueryMsellSub()
        {
            // Transfer-shipment detail; every branch calls a queryMsellSub* builder with the row
            // keys and the report dates.
            CloudDataEntity data = new CloudDataEntity();
            string begdate = self.Get("filter_begdate").Value;
            string enddate = self.Get("filter_enddate").Value;
            string filter_dtype = self.Get("filter_dtype").Value;
            // The clicked row is parsed from the data parameter, like the other drill-down
            // members.
            DbObject jsdata = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);
            using (DbReport rpt = self.GetDbReport())
            {
                if (filter_dtype == "按店铺汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // For example, a by-depot row with depot_id D02 gives queryMsellSubDepotSum
                    // the filter_depot D02.
                    data.Data = reportSql.queryMsellSubDepotSum(rpt, new { filter_depot = depotid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按结算方汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // merchant_id from the row becomes filter_merchant.
                    data.Data = reportSql.queryMsellSubMerchantSum(rpt, new { filter_merchant = merchantid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款式汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryMsellSubStyleSum(rpt, new { filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款色汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Style and colour pass as filter_style and filter_color.
                    data.Data = reportSql.queryMsellSubStyleColorSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款号汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // All three item keys reach queryMsellSubClothingSum.
                    data.Data = reportSql.queryMsellSubClothingSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款式汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryMsellSubDepotStyleSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款色汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryMsellSubDepotStyleColorSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款号汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // This is the depot-and-size transfer-shipment detail, keyed on depot, style,
                    // colour and size.
                    data.Data = reportSql.queryMsellSubDepotClothingSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按结算方+款号汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryMsellSubMerchantClothingSum(rpt, new { filter_merchant = merchantid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按省份+款号汇总")
                {
                    string st_province = jsdata.GetString("st_province");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // filter_province is sent with the three item keys.
                    data.Data = reportSql.queryMsellSubProvinceClothingSum(rpt, new { filter_province = st_province, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按店铺+季节汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string st_month = jsdata.GetString("st_month");

                    DAJxcReport reportSql = new DAJxcReport();
                    // filter_depot and filter_season come from depot_id and st_month in the row.
                    data.Data = reportSql.queryMsellSubDepotSeasonSum(rpt, new { filter_depot = depotid, filter_season = st_month, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按年份+款式大类汇总")
                {
                    string st_year = jsdata.GetString("st_year");
                    string st_dl = jsdata.GetString("st_dl");

                    DAJxcReport reportSql = new DAJxcReport();
                    // st_year and st_dl keep their own names as properties.
                    data.Data = reportSql.queryMsellSubDepotYearSum(rpt, new { st_year = st_year, st_dl = st_dl, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
            }
            return data;
        }
        /// <summary>
        /// 进销存穿透——发货汇总
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity QuerySell()
        {
            // Shipment detail: unlike the Sub-suffixed members, these branches call the querySell*
            // builders without Sub.
            CloudDataEntity data = new CloudDataEntity();
            string begdate = self.Get("filter_begdate").Value;
            string enddate = self.Get("filter_enddate").Value;
            string filter_dtype = self.Get("filter_dtype").Value;
            // The clicked row JSON comes from the data parameter.
            DbObject jsdata = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);
            using (DbReport rpt = self.GetDbReport())
            {
                if (filter_dtype == "按店铺汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // For example, a by-depot row with depot_id D05 calls querySellDepotSum with
                    // filter_depot D05.
                    data.Data = reportSql.querySellDepotSum(rpt, new { filter_depot = depotid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按结算方汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.querySellMerchantSum(rpt, new { filter_merchant = merchantid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                // The style-colour test comes before the style test in this method. The order is
                // immaterial, because the strings differ and each if stands alone.
                if (filter_dtype == "按款色汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.querySellStyleColorSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款式汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Only filter_style and the dates reach querySellStyleSum.
                    data.Data = reportSql.querySellStyleSum(rpt, new { filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款号汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // The three item keys go to querySellClothingSum.
                    data.Data = reportSql.querySellClothingSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款式汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.querySellDepotStyleSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款色汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.querySellDepotStyleColorSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款号汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // All four keys, depot, style, colour and size, reach
                    // querySellDepotClothingSum.
                    data.Data = reportSql.querySellDepotClothingSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按结算方+款号汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // For the merchant-by-size and province-by-size groupings, this calls the same
                    // querySellSub* methods used by QuerySellSub.
                    data.Data = reportSql.querySellMerchantClothingSum(rpt, new { filter_merchant = merchantid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按省份+款号汇总")
                {
                    string st_province = jsdata.GetString("st_province");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // filter_province goes with the three item keys to
                    // querySellProvinceClothingSum.
                    data.Data = reportSql.querySellProvinceClothingSum(rpt, new { filter_province = st_province, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按店铺+季节汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string st_month = jsdata.GetString("st_month");

                    DAJxcReport reportSql = new DAJxcReport();
                    // depot_id and st_month become filter_depot and filter_season.
                    data.Data = reportSql.querySellDepotSeasonSum(rpt, new { filter_depot = depotid, filter_season = st_month, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按年份+款式大类汇总")
                {
                    string st_year = jsdata.GetString("st_year");
                    string st_dl = jsdata.GetString("st_dl");

                    DAJxcReport reportSql = new DAJxcReport();
                    // st_year and st_dl pass under their own names to querySellDepotYearSum.
                    data.Data = reportSql.querySellDepotYearSum(rpt, new { st_year = st_year, st_dl = st_dl, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
            }
            return data;
        }
        /// <summary>
        /// 进销存穿透——退货汇总
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity QueryOutindent()
        {
            // Detail for returns sent out; each branch calls a queryOutindent* builder without the
            // Sub suffix.
            CloudDataEntity data = new CloudDataEntity();
            string begdate = self.Get("filter_begdate").Value;
            string enddate = self.Get("filter_enddate").Value;
            string filter_dtype = self.Get("filter_dtype").Value;
            DbObject jsdata = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);
            using (DbReport rpt = self.GetDbReport())
            {
                if (filter_dtype == "按店铺汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // For example, depot_id D04 from a by-depot row becomes filter_depot D04 for
                    // queryOutindentDepotSum.
                    data.Data = reportSql.queryOutindentDepotSum(rpt, new { filter_depot = depotid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按结算方汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // merchant_id goes on as filter_merchant.
                    data.Data = reportSql.queryOutindentMerchantSum(rpt, new { filter_merchant = merchantid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款式汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryOutindentStyleSum(rpt, new { filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款色汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Style and colour pass as filter_style and filter_color.
                    data.Data = reportSql.queryOutindentStyleColorSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款号汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // The by-size builder in this member is queryOutindentStyleNumSum rather than
                    // a ClothingSum name. It takes the same three item keys.
                    data.Data = reportSql.queryOutindentStyleNumSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款式汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryOutindentDepotStyleSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款色汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Depot, style and colour go to queryOutindentDepotStyleColorSum.
                    data.Data = reportSql.queryOutindentDepotStyleColorSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款号汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryOutindentDepotClothingSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按结算方+款号汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Merchant plus the three item keys go to queryOutindentMerchantClothingSum.
                    data.Data = reportSql.queryOutindentMerchantClothingSum(rpt, new { filter_merchant = merchantid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按省份+款号汇总")
                {
                    string st_province = jsdata.GetString("st_province");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // filter_province is sent with style, colour and size.
                    data.Data = reportSql.queryOutindentProvinceClothingSum(rpt, new { filter_province = st_province, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按店铺+季节汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string st_month = jsdata.GetString("st_month");

                    DAJxcReport reportSql = new DAJxcReport();
                    // The season key goes on as filter_season, alongside filter_depot.
                    data.Data = reportSql.queryOutindentDepotSeasonSum(rpt, new { filter_depot = depotid, filter_season = st_month, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按年份+款式大类汇总")
                {
                    string st_year = jsdata.GetString("st_year");
                    string st_dl = jsdata.GetString("st_dl");

                    DAJxcReport reportSql = new DAJxcReport();
                    // st_year and st_dl are passed as they are named in the row.
                    data.Data = reportSql.queryOutindentDepotYearSum(rpt, new { st_year = st_year, st_dl = st_dl, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
            }
            return data;
        }
        /// <summary>
        /// 进销存穿透——零售汇总和店铺字段name
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity QueryRetailSub()
        {
            // Retail detail; every branch calls a queryRetailSub* builder, and the depot-sale
            // field set shows the rows.
            CloudDataEntity data = new CloudDataEntity();
            string begdate = self.Get("filter_begdate").Value;
            string enddate = self.Get("filter_enddate").Value;
            string filter_dtype = self.Get("filter_dtype").Value;
            // The clicked row is read from the data parameter as JSON.
            DbObject jsdata = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);
            using (DbReport rpt = self.GetDbReport())
            {
                if (filter_dtype == "按店铺汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // For example, a by-depot row with depot_id D09 gives queryRetailSubDepotSum
                    // the filter_depot D09.
                    data.Data = reportSql.queryRetailSubDepotSum(rpt, new { filter_depot = depotid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按结算方汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // merchant_id becomes filter_merchant for the merchant retail detail.
                    data.Data = reportSql.queryRetailSubMerchantSum(rpt, new { filter_merchant = merchantid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款式汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryRetailSubStyleSum(rpt, new { filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款色汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Style and colour narrow the retail detail to one coloured style.
                    data.Data = reportSql.queryRetailSubStyleColorSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款号汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // All three item keys go to queryRetailSubClothingSum.
                    data.Data = reportSql.queryRetailSubClothingSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款式汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryRetailSubDepotStyleSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款色汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryRetailSubDepotStyleColorSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款号汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Depot, style, colour and size reach queryRetailSubDepotClothingSum.
                    data.Data = reportSql.queryRetailSubDepotClothingSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按结算方+款号汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryRetailSubMerchantClothingSum(rpt, new { filter_merchant = merchantid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按省份+款号汇总")
                {
                    string st_province = jsdata.GetString("st_province");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Province and the three item keys go to queryRetailSubProvinceClothingSum.
                    data.Data = reportSql.queryRetailSubProvinceClothingSum(rpt, new { filter_province = st_province, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按店铺+季节汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string st_month = jsdata.GetString("st_month");

                    DAJxcReport reportSql = new DAJxcReport();
                    // filter_depot and filter_season are taken from depot_id and st_month.
                    data.Data = reportSql.queryRetailSubDepotSeasonSum(rpt, new { filter_depot = depotid, filter_season = st_month, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按年份+款式大类汇总")
                {
                    string st_year = jsdata.GetString("st_year");
                    string st_dl = jsdata.GetString("st_dl");

                    DAJxcReport reportSql = new DAJxcReport();
                    // Year and major category pass under their row names.
                    data.Data = reportSql.queryRetailSubDepotYearSum(rpt, new { st_year = st_year, st_dl = st_dl, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
            }
            return data;
        }
        /// <summary>
        /// 进销存穿透——供应商汇总和仓店字段name
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity QueryOutdepotSub()
        {
            // Detail for returns to the factory; each branch calls a queryOutdepotSub* builder
            // with the row keys and the report dates.
            CloudDataEntity data = new CloudDataEntity();
            string begdate = self.Get("filter_begdate").Value;
            string enddate = self.Get("filter_enddate").Value;
            string filter_dtype = self.Get("filter_dtype").Value;
            // The row JSON is parsed from the data parameter once per call.
            DbObject jsdata = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);
            using (DbReport rpt = self.GetDbReport())
            {
                if (filter_dtype == "按店铺汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // For example, depot_id D06 becomes filter_depot D06 for
                    // queryOutdepotSubDepotSum.
                    data.Data = reportSql.queryOutdepotSubDepotSum(rpt, new { filter_depot = depotid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按结算方汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // merchant_id goes on as filter_merchant.
                    data.Data = reportSql.queryOutdepotSubMerchantSum(rpt, new { filter_merchant = merchantid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款式汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryOutdepotSubStyleSum(rpt, new { filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款色汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Style and colour pass as filter_style and filter_color.
                    data.Data = reportSql.queryOutdepotSubStyleColorSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款号汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // All three item keys reach queryOutdepotSubClothingSum.
                    data.Data = reportSql.queryOutdepotSubClothingSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款式汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryOutdepotSubDepotStyleSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款色汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryOutdepotSubDepotStyleColorSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款号汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // The depot-and-size branch passes depot, style, colour and size.
                    data.Data = reportSql.queryOutdepotSubDepotClothingSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按结算方+款号汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryOutdepotSubMerchantClothingSum(rpt, new { filter_merchant = merchantid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按省份+款号汇总")
                {
                    string st_province = jsdata.GetString("st_province");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // filter_province is sent with the three item keys.
                    data.Data = reportSql.queryOutdepotSubProvinceClothingSum(rpt, new { filter_province = st_province, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按店铺+季节汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string st_month = jsdata.GetString("st_month");

                    DAJxcReport reportSql = new DAJxcReport();
                    // depot_id and st_month become filter_depot and filter_season.
                    data.Data = reportSql.queryOutdepotSubDepotSeasonSum(rpt, new { filter_depot = depotid, filter_season = st_month, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按年份+款式大类汇总")
                {
                    string st_year = jsdata.GetString("st_year");
                    string st_dl = jsdata.GetString("st_dl");

                    DAJxcReport reportSql = new DAJxcReport();
                    // st_year and st_dl keep their bare names.
                    data.Data = reportSql.queryOutdepotSubDepotYearSum(rpt, new { st_year = st_year, st_dl = st_dl, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
            }
            return data;
        }
        /// <summary>
        /// 进销存穿透——期初库存统计汇总和仓店字段name
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity QueryInventorySub()
        {
            // Stocktake-difference detail; each branch calls a queryInventorySub* builder.
            CloudDataEntity data = new CloudDataEntity();
            string begdate = self.Get("filter_begdate").Value;
            string enddate = self.Get("filter_enddate").Value;
            string filter_dtype = self.Get("filter_dtype").Value;
            // The clicked row is parsed from the data parameter.
            DbObject jsdata = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);
            using (DbReport rpt = self.GetDbReport())
            {
                if (filter_dtype == "按店铺汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // For example, a by-depot row with depot_id D08 calls
                    // queryInventorySubDepotSum with filter_depot D08.
                    data.Data = reportSql.queryInventorySubDepotSum(rpt, new { filter_depot = depotid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按结算方汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // merchant_id becomes filter_merchant.
                    data.Data = reportSql.queryInventorySubMerchantSum(rpt, new { filter_merchant = merchantid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款式汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryInventorySubStyleSum(rpt, new { filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款色汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryInventorySubStyleColorSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款号汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // In this member, the by-size builders use StyleNumSum names: plain, depot,
                    // merchant and province by size. The arguments match the ClothingSum builders
                    // elsewhere.
                    data.Data = reportSql.queryInventorySubStyleNumSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款式汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryInventorySubDepotStyleSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款色汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Depot, style and colour go to queryInventorySubDepotStyleColorSum.
                    data.Data = reportSql.queryInventorySubDepotStyleColorSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款号汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // This is the depot-and-size stocktake detail, with four keys sent to
                    // queryInventorySubDepotStyleNumSum.
                    data.Data = reportSql.queryInventorySubDepotStyleNumSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按结算方+款号汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Merchant plus style, colour and size go to
                    // queryInventorySubMerchantStyleNumSum.
                    data.Data = reportSql.queryInventorySubMerchantStyleNumSum(rpt, new { filter_merchant = merchantid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按省份+款号汇总")
                {
                    string st_province = jsdata.GetString("st_province");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Province plus the three item keys go to
                    // queryInventorySubProvinceStyleNumSum.
                    data.Data = reportSql.queryInventorySubProvinceStyleNumSum(rpt, new { filter_province = st_province, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }


                if (filter_dtype == "按店铺+季节汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string st_month = jsdata.GetString("st_month");

                    DAJxcReport reportSql = new DAJxcReport();
                    // filter_depot and filter_season come from depot_id and st_month.
                    data.Data = reportSql.queryInventorySubDepotSeasonSum(rpt, new { filter_depot = depotid, filter_season = st_month, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按年份+款式大类汇总")
                {
                    string st_year = jsdata.GetString("st_year");
                    string st_dl = jsdata.GetString("st_dl");

                    DAJxcReport reportSql = new DAJxcReport();
                    // st_year and st_dl pass under their own names.
                    data.Data = reportSql.queryInventorySubDepotYearSum(rpt, new { st_year = st_year, st_dl = st_dl, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
            }
            return data;
        }
        /// <summary>
        /// 进销存穿透——在途统计汇总和仓店字段name
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity QueryZtStockSub()
        {
            // In-transit detail; each branch calls a queryZtStockSub* builder with the row keys
            // and the report dates.
            CloudDataEntity data = new CloudDataEntity();
            string begdate = self.Get("filter_begdate").Value;
            string enddate = self.Get("filter_enddate").Value;
            string filter_dtype = self.Get("filter_dtype").Value;
            // The clicked row JSON is read from the data parameter.
            DbObject jsdata = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);
            using (DbReport rpt = self.GetDbReport())
            {
                if (filter_dtype == "按店铺汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // For example, a by-depot row with depot_id D10 gives queryZtStockSubDepotSum
                    // the filter_depot D10.
                    data.Data = reportSql.queryZtStockSubDepotSum(rpt, new { filter_depot = depotid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按结算方汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // merchant_id goes on as filter_merchant.
                    data.Data = reportSql.queryZtStockSubMerchantSum(rpt, new { filter_merchant = merchantid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款式汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryZtStockSubStyleSum(rpt, new { filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款色汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Style and colour pass as filter_style and filter_color.
                    data.Data = reportSql.queryZtStockSubStyleColorSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按款号汇总")
                {
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // All three item keys reach queryZtStockSubClothingSum.
                    data.Data = reportSql.queryZtStockSubClothingSum(rpt, new { filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款式汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryZtStockSubDepotStyleSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款色汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryZtStockSubDepotStyleColorSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按店铺+款号汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // Depot, style, colour and size go to queryZtStockSubDepotClothingSum.
                    data.Data = reportSql.queryZtStockSubDepotClothingSum(rpt, new { filter_depot = depotid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按结算方+款号汇总")
                {
                    string merchantid = jsdata.GetString("merchant_id");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    data.Data = reportSql.queryZtStockSubMerchantClothingSum(rpt, new { filter_merchant = merchantid, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按省份+款号汇总")
                {
                    string st_province = jsdata.GetString("st_province");
                    string styleid = jsdata.GetString("style_id");
                    string colorid = jsdata.GetString("color_id");
                    string sizeid = jsdata.GetString("size_id");
                    DAJxcReport reportSql = new DAJxcReport();
                    // filter_province is sent with the three item keys.
                    data.Data = reportSql.queryZtStockSubProvinceClothingSum(rpt, new { filter_province = st_province, filter_style = styleid, filter_color = colorid, filter_size = sizeid, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }

                if (filter_dtype == "按店铺+季节汇总")
                {
                    string depotid = jsdata.GetString("depot_id");
                    string st_month = jsdata.GetString("st_month");

                    DAJxcReport reportSql = new DAJxcReport();
                    // depot_id and st_month become filter_depot and filter_season.
                    data.Data = reportSql.queryZtStockSubDepotSeasonSum(rpt, new { filter_depot = depotid, filter_season = st_month, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
                if (filter_dtype == "按年份+款式大类汇总")
                {
                    string st_year = jsdata.GetString("st_year");
                    string st_dl = jsdata.GetString("st_dl");

                    DAJxcReport reportSql = new DAJxcReport();
                    // Year and major category pass as st_year and st_dl.
                    data.Data = reportSql.queryZtStockSubDepotYearSum(rpt, new { st_year = st_year, st_dl = st_dl, filter_begdate = begdate, filter_enddate = enddate }, self.Params);
                }
            }
            // As in the other drill-down members, only Data is set, and only when a branch
            // matched.
            return data;
        }
        #endregion

        #region //进销存台账
        /// <summary>
        /// Registers the daily stock ledger. Unlike Register, it grants the cost right to every
        /// user type, and it defaults to grouping by style.
        /// </summary>
        [ApiAttr("report.define.jxctz.register", "进销存台账汇总报表")]
        public CloudDataEntity GetJXCTZ()
        {
            // Only Data is filled, with the serialized register, as in Register.
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            // This is a list report, so TZQuery supplies a flat column layout.
            register.report_type = EnumDefineReport.list;//报表类型            

            //添加报表字段权限
            register.AddPower(EnumDefinePower.byViewProvince);
            // Cost viewing is added without the supplier-user check that Register applies.
            register.AddPower(EnumDefinePower.byViewCost);//是否显示成本
            //添加查询条件
            //送货时间条件
            register.AddFilter(new DefineReportParam[]{
                    new DefineReportParam(EnumDefineParam.radio, "filter_date", "按日期查询", "查询条件", null, null, false),
                    new DefineReportParam(EnumDefineParam.date, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                    new DefineReportParam(EnumDefineParam.date, "filter_enddate", "结束日期", "查询条件",DateTime.Now, null, true),
                    new DefineReportParam(EnumDefineParam.combo, "filter_dtype", "汇总方式", "查询条件","按款式汇总", this.get_tzfilter_dtype(), true)
             });

            // The report engine calls TZQuery by name.
            register.report_query = "TZQuery";

            // The default grouping 按款式汇总 is the first entry of get_tzfilter_dtype, so the default
            // is always one of the offered values.
            result.Data = JsonHelper.ModelToJson(register);
            return result;
        }

        /// <summary>
        /// Builds the ledger SQL for the current depot (self.Depot_Id) and the matching column
        /// layout.
        /// </summary>
        public CloudDataEntity TZQuery()
        {
            // r is filled on every call, because every filter_dtype value maps to some type.
            // TZQuery therefore never returns an empty result the way Query can.
            CloudDataEntity r = new CloudDataEntity();
            // The connection opened here is used by GetJXCTZReport and disposed before the method
            // returns.
            using (DbReport rpt = self.GetDbReport())
            {
                // GetJXCTZReport receives the connection, the request parameters, the current
                // depot and the type. The depot comes from self.Depot_Id, since the filter form
                // has no depot filter.
                DAJxcReport reportSql = new DAJxcReport();
                BLBusinessDataGet blBussinessData = new BLBusinessDataGet();
                // Type 1 is by style and 2 is by style and colour. Any other value, including the
                // by-size option, gives 3, so type is always between 1 and 3.
                int type = self.Get("filter_dtype").Value == "按款式汇总" ? 1 : (self.Get("filter_dtype").Value == "按款色汇总" ? 2 : 3);//1按款式2按款色3按款码
                // The ledger expression has no qm_yc column, because the ledger shows only actual
                // stock.
                r.Data = "select * from " + reportSql.GetJXCTZReport(rpt, self.Params, self.Depot_Id, type);
                // GetJXCTZFields gets the same type as the builder, so the key columns shown
                // follow the grouping used to build the SQL.
                r.MessageInfo = JsonHelper.ModelToJson(GetJXCTZFields(type));
                // xuhao is the row-number column here too, and GetJXCTZFields puts it first.
                r.Value = "xuhao";
            }

            // As in Query, rpt is disposed before r is returned, and only text goes back.
            return r;
        }

        /// <summary>
        /// type controls the depth of the key columns: 1 shows style only, 2 adds colour, and 3
        /// adds colour and size.
        /// </summary>
        private List<CloudFieldEntity> GetJXCTZFields(int type)
        {
            // Columns are appended one by one, so their order is the display order.
            List<CloudFieldEntity> fs = new List<CloudFieldEntity>();

            //序号
            fs.Add(new CloudFieldEntity(100001, "xuhao", "序号", 60,"","合计",true,false,0));
            // The ledger's keys start with date, placed before depot and style, a key that none of
            // the summary layouts have.
            fs.Add(new CloudFieldEntity(100002, "date", "日期", 90,"","",true,false,0));
            // The depot code column is named depot_code here, not depotid as in the summary
            // layouts. The ledger builder must return that name.
            fs.Add(new CloudFieldEntity(100003, "depot_code", "店铺编号", 90,"","",true,false,0));
            fs.Add(new CloudFieldEntity(100004, "depot_name", "店铺名称", 90,"","",true,false,0));
            // styleid and helpid both carry id 100005, so a search by that id finds styleid.
            fs.Add(new CloudFieldEntity(100005, "styleid", "款式编号", 90,"","",true,false,0));
            fs.Add(new CloudFieldEntity(100005, "helpid", "助记码", 90,"","",true,false,0));
            fs.Add(new CloudFieldEntity(100006, "style_name", "款式名称", 90,"","",true,false,0));
            // Colour code and name appear for type 2 and above.
            if (type > 1)
            fs.Add(new CloudFieldEntity(100007, "colorid", "颜色编号", 90,"","",true,false,0));
            // For example, there are seven fixed key columns from xuhao to style_name. Type 1
            // keeps 7, type 2 adds colorid and color_name for 9, and type 3 adds the size pair for
            // 11.
            if (type > 1)
            fs.Add(new CloudFieldEntity(100008, "color_name", "颜色名称", 90,"","",true,false,0));
            // Size code and name appear only for type 3.
            if (type > 2)
            fs.Add(new CloudFieldEntity(100009, "sizeid", "尺码编号", 90,"","",true,false,0));
            // Both size columns are guarded by the same type > 2 test, so they appear or vanish
            // together.
            if (type > 2)
            fs.Add(new CloudFieldEntity(100010, "sizename", "尺码名称", 90,"","",true,false,0));
            // The ledger quantity columns have an empty fifth argument, so they are not grouped
            // under the period headers the summary layouts use. Their order also differs:
            // receipts, then return to factory, shipments, retail and stocktake.
            fs.Add(new CloudFieldEntity(100011, "rk_nums", "生产入库", 80,"","SUM",true,false,0));
            fs.Add(new CloudFieldEntity(100012, "sell_sh_nums", "发货收货", 80,"","SUM",true,false,0));
            fs.Add(new CloudFieldEntity(100013, "move_sh_nums", "调拨收货", 80,"","SUM",true,false,0));
            fs.Add(new CloudFieldEntity(100014, "outindent_sh_nums", "退货收货", 80,"","SUM",true,false,0));
            fs.Add(new CloudFieldEntity(100015, "outdepot_nums", "商品退厂", 80,"","SUM",true,false,0));
            fs.Add(new CloudFieldEntity(100016, "sell_fh_nums", "商品发货", 80,"","SUM",true,false,0));
            fs.Add(new CloudFieldEntity(100017, "move_fh_nums", "调拨发货", 80,"","SUM",true,false,0));
            fs.Add(new CloudFieldEntity(100018, "retail_nums", "店铺零售", 80,"","SUM",true,false,0));
            fs.Add(new CloudFieldEntity(100019, "inventory_nums", "差异", 80,"","SUM",true,false,0));
            // The ledger's qm_kc is headed "库存", not "实存", and it has no opening column.
            fs.Add(new CloudFieldEntity(100020, "qm_kc", "库存", 80,"","SUM",true,false,0));

            // There are 10 quantity columns, so the list has 17, 19 or 21 entries for type 1, 2 or
            // 3.
            return fs;
        }

        /// <summary>
        /// The ledger offers only three groupings. Their strings must match the comparisons in
        /// TZQuery.
        /// </summary>
        private DbArray get_tzfilter_dtype()
        {
            // The three values here are a subset of get_filter_dtype. TZQuery tests the first two
            // and treats everything else as type 3.
            DbArray items = new DbArray();
            items.Add(new DbObject("value", "按款式汇总"));
            items.Add(new DbObject("value", "按款色汇总"));
            
            // 按款号汇总 reaches type 3 in TZQuery, and so would any string other than the first two.
            items.Add(new DbObject("value", "按款号汇总"));
            // A new DbArray is built on each call to GetJXCTZ.
            return items;
        }
        #endregion
    }
}
