/*
 * Registers and serves a combined report of dispatch, retail and stock data. RegisterReport
 * bundles permissions, filters, a help text from get_report_comment and the column list from
 * GetFields, and names GetReportData as the report's query. GetFields builds the column
 * definitions and replaces cost or price columns with SQL null when the current object's
 * permission flags are off. GetReportData fills a data temp table, adds and populates two ordering
 * columns, builds a style temp table, and returns a FROM clause that joins them. The column
 * expressions from GetFields all use the alias data_table that this FROM clause defines.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 发货零售库存综合自定义报表
    /// </summary>
    [ApiAttr("报表管理-发货零售库存综合自定义报表-综合报表")]
    public class BLComplexSellRetailStockReport : BaseBusiness
    {
        /// <summary>
        /// 报表注册
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.complex.sellretailstock.register", "注册发货零售库存综合自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            CloudDataEntity rv = new CloudDataEntity();
            // Collects the permissions, help text, filters and query name that are serialised into
            // MessageInfo at the end.
            DefineReportRegister par = new DefineReportRegister();
            // Two powers are added here, depot view and style view; they travel with the
            // registration as part of the serialised object.
            par.AddPower(EnumDefinePower.DepotView);
            par.AddPower(EnumDefinePower.StyleView);
            par.report_comment = this.get_report_comment();
            // Five filters: a split-by-date check box, then a begin and end date for dispatch and
            // another pair for retail. Date defaults are computed when this method runs, so on the
            // 17th of a month the begin dates default to the 1st of that month and the end dates
            // to the 17th.
            par.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.CheckBox, "filter_date", "是否拆分日期", "日期选项", false, null, true),
                new DefineReportParam(EnumDefineParam.Date, "filter_sell_begdate", "开始日期", "发货业务", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.Date, "filter_sell_enddate", "结束日期", "发货业务", DateTime.Now.ToString("yyyy-MM-dd"), null, true),
                new DefineReportParam(EnumDefineParam.Date, "filter_retail_begdate", "开始日期", "零售业务", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.Date, "filter_retail_enddate", "结束日期", "零售业务", DateTime.Now.ToString("yyyy-MM-dd"), null, true) });
            // Holds the data method's name as plain text, matching GetReportData below, so a
            // rename there must be repeated here.
            par.report_query = "GetReportData";
            // Data carries the column list and MessageInfo the registration settings, both as
            // JSON.
            rv.Data = JsonHelper.ModelToJson(this.GetFields());
            rv.MessageInfo = JsonHelper.ModelToJson(par);
            return rv;
        }
        /// <summary>
        /// 获取字段定义
        /// </summary>
        /// <returns></returns>
        public CustomReportFieldsArray GetFields()
        {
            CustomReportFieldsArray rv = new CustomReportFieldsArray();
            BLPublicReportFields blpub = new BLPublicReportFields();
            // The two permission flags are read once from the current object and decide, below,
            // which columns are replaced by null.
            DbObject par = this.self.GetDbObject;
            bool viewcost = par.GetBoolean("byviewcost");
            bool viewprice = par.GetBoolean("byviewprice");
            // Cost, price and discount columns come first; the SetCalcField calls that follow
            // refer to them by these numeric ids, so an id changed here must be changed there too.
            rv.AddRange(new CustomReportFields[] {
                new CustomReportFields(3024, 0, "data_table.j_cost", "成本", 88, EnumFieldSummany.Type2, "", false, false, true, "", ""),
                new CustomReportFields(3028, 0, "data_table.jcsums", "成本金额", 88, EnumFieldSummany.Type1, "", false, false, true, "", ""),
                new CustomReportFields(3033, 0, "data_table.sty_jcsums", "款式成本金额", 105, EnumFieldSummany.Type1, "", false, false, true, "", "取值：款式成本金额 = 数量 * 款式档案的实际成本"),
                new CustomReportFields(99999026, 0, "data_table.sty_jcsums_new", "款式实际成本金额", 120, EnumFieldSummany.Type1, "", false, false, true, "", "取值：款式实际成本金额 = 数量 * 款式档案的实际成本"),
                new CustomReportFields(99999027, 0, "data_table.sty_hcsums_new", "款式计划成本金额", 120, EnumFieldSummany.Type1, "", false, false, true, "", "取值：款式计划成本金额 = 数量 * 款式档案的计划成本"),
                //结算价
                new CustomReportFields(3023, 0, "data_table.s_price", "结算价", 88, EnumFieldSummany.Type5, "", false, false, true, "", ""),
                new CustomReportFields(3027, 0, "data_table.spsums", "结算金额", 88, EnumFieldSummany.Type1, "", false, false, true, "", ""),
                new CustomReportFields(3030, 0, "data_table.fcalcsums", "实销金额", 88, EnumFieldSummany.Type1, "", false, false, true, "", ""),
                new CustomReportFields(99999001, 0, "data_table.discount", "折扣", 88, EnumFieldSummany.Type5, "", false, false, true, "", ""),
                new CustomReportFields(99999002, 0, "data_table.fh_disc", "发货折扣", 88, EnumFieldSummany.Type5, "", false, false, true, "", ""),
                new CustomReportFields(99999003, 0, "data_table.ls_disc", "零售折扣", 88, EnumFieldSummany.Type5, "", false, false, true, "", ""),
                new CustomReportFields(99999004, 0, "data_table.ls_fcalcdisc", "实销折扣", 88, EnumFieldSummany.Type5, "", false, false, true, "", ""),
                new CustomReportFields(99999005, 0, "data_table.fh_s_price", "发货结算价", 88, EnumFieldSummany.Type5, "", false, false, true, "", ""),
                new CustomReportFields(99999006, 0, "data_table.ls_s_price", "零售结算价", 88, EnumFieldSummany.Type5, "", false, false, true, "", ""),
                new CustomReportFields(99999007, 0, "data_table.fh_spsums", "发货结算金额", 88, EnumFieldSummany.Type1, "", false, false, true, "", ""),
                new CustomReportFields(99999008, 0, "data_table.ls_spsums", "零售结算金额", 88, EnumFieldSummany.Type1, "", false, false, true, "", ""),
                new CustomReportFields(99999009, 0, "data_table.fcalcprice", "实销价", 88, EnumFieldSummany.Type5, "", false, false, true, "", ""),
                new CustomReportFields(99999010, 0, "data_table.js_dis", "计算折扣", 88, EnumFieldSummany.Type5, "", false, false, true, "", ""),
                new CustomReportFields(99999011, 0, "data_table.js_fh_dis", "计算发货折扣", 88, EnumFieldSummany.Type5, "", false, false, true, "", ""),
                new CustomReportFields(99999012, 0, "data_table.js_ls_dis", "计算零售折扣", 88, EnumFieldSummany.Type5, "", false, false, true, "", ""),
                new CustomReportFields(99999013, 0, "data_table.js_fcalcdisc", "计算实销折扣", 88, EnumFieldSummany.Type5, "", false, false, true, "", "")
            });
            // Computed discount ratio over the group. For example, sums of 80 in spsums and 100 in
            // xpsums give 0.80. When the xpsums sum is 0 or null, the case branch yields 0 instead
            // of dividing by zero. The result is cast to numeric(18,2).
            rv.SetCalcField(99999010, "cast(case isnull(sum(data_table.xpsums),0) when 0 then 0 else sum(data_table.spsums) / sum(data_table.xpsums) end as numeric(18,2))", "【计算折扣】取值：SUM(结算金额)/SUM(现价金额)，保留2位小数");
            // Same ratio pattern, with the dispatch settlement sum fh_spsums as the numerator.
            rv.SetCalcField(99999011, "cast(case isnull(sum(data_table.xpsums),0) when 0 then 0 else sum(data_table.fh_spsums) / sum(data_table.xpsums) end as numeric(18,2))", "【计算发货折扣】取值：SUM(发货结算金额)/SUM(现价金额)，保留2位小数");
            // Same ratio pattern, with the retail settlement sum ls_spsums as the numerator.
            rv.SetCalcField(99999012, "cast(case isnull(sum(data_table.xpsums),0) when 0 then 0 else sum(data_table.ls_spsums) / sum(data_table.xpsums) end as numeric(18,2))", "【计算零售折扣】取值：SUM(零售结算金额)/SUM(现价金额)，保留2位小数");
            // Same ratio pattern, with fcalcsums as the numerator. Like the three above, its
            // result is 0 when the xpsums sum is 0.
            rv.SetCalcField(99999013, "cast(case isnull(sum(data_table.xpsums),0) when 0 then 0 else sum(data_table.fcalcsums) / sum(data_table.xpsums) end as numeric(18,2))", "【计算实销折扣】取值：SUM(实销结算金额)/SUM(现价金额)，保留2位小数");
            // Without cost permission, each cost column keeps its place in the layout but its
            // expression becomes SQL null, so the values are not selected.
            if (!viewcost)
            {
                // 3024, 3028 and 3033 are blanked, together with the style actual and planned cost
                // columns 99999026 and 99999027.
                rv.SetCalcField(3024, "null", "无成本价权限，显示为空");
                rv.SetCalcField(3028, "null", "无成本价权限，显示为空");
                rv.SetCalcField(3033, "null", "无成本价权限，显示为空");
                rv.SetCalcField(99999026, "null", "无成本价权限，显示为空");
                rv.SetCalcField(99999027, "null", "无成本价权限，显示为空");
            }
            // Without price permission, sixteen columns get a null expression: 3023, 3027, 3030
            // and 99999001 to 99999013. That set includes 99999010 to 99999013, so those ids
            // receive a second SetCalcField call after their ratio formulas above.
            if (!viewprice)
            {
                rv.SetCalcField(3023, "null", "无结算价权限，显示为空");
                rv.SetCalcField(3027, "null", "无结算价权限，显示为空");
                rv.SetCalcField(3030, "null", "无结算价权限，显示为空");
                rv.SetCalcField(99999001, "null", "无结算价权限，显示为空");
                rv.SetCalcField(99999002, "null", "无结算价权限，显示为空");
                rv.SetCalcField(99999003, "null", "无结算价权限，显示为空");
                rv.SetCalcField(99999004, "null", "无结算价权限，显示为空");
                rv.SetCalcField(99999005, "null", "无结算价权限，显示为空");
                rv.SetCalcField(99999006, "null", "无结算价权限，显示为空");
                rv.SetCalcField(99999007, "null", "无结算价权限，显示为空");
                rv.SetCalcField(99999008, "null", "无结算价权限，显示为空");
                rv.SetCalcField(99999009, "null", "无结算价权限，显示为空");
                rv.SetCalcField(99999010, "null", "无结算价权限，显示为空");
                rv.SetCalcField(99999011, "null", "无结算价权限，显示为空");
                rv.SetCalcField(99999012, "null", "无结算价权限，显示为空");
                rv.SetCalcField(99999013, "null", "无结算价权限，显示为空");
            }
            // Grouping and dimension columns. For 3005 and 3006 the seventh argument is MAX over
            // selltype_order or salestype_order together with the plain column. Those two order
            // columns exist only after GetReportData adds them to the data table. Size 3020 uses
            // MAX(size_showorder) in the same slot.
            rv.AddRange(new CustomReportFields[] {
                new CustomReportFields(3001, 0, "data_table.bill_type", "业务类型", 70, EnumFieldSummany.Type2, "data_table.bill_type", true, true, false, "", ""),
                new CustomReportFields(3002, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.Type2, "data_table.code", true, true, false, "", ""),
                new CustomReportFields(3003, 0, "data_table.bill", "自编单号", 165, EnumFieldSummany.Type2, "data_table.bill", true, true, false, "", ""),
                new CustomReportFields(3004, 0, "data_table.sure_date", "登账日期", 80, EnumFieldSummany.Type2, "data_table.sure_date", true, true, false, "", ""),
                new CustomReportFields(3005, 0, "data_table.selltype", "单据类型", 88, EnumFieldSummany.Type2, "MAX(data_table.selltype_order),data_table.selltype", true, true, false, "", ""),
                new CustomReportFields(3006, 0, "data_table.salestype", "销售类型", 88, EnumFieldSummany.Type2, "MAX(data_table.salestype_order),data_table.salestype", true, true, false, "", ""),
                new CustomReportFields(3007, 0, "data_table.depotid", "店铺编号", 100, EnumFieldSummany.Type2, "data_table.depotid", true, true, false, "", ""),
                new CustomReportFields(3008, 0, "data_table.depot_name", "店铺名称", 120, EnumFieldSummany.Type2, "data_table.depot_name", true, true, false, "", ""),
                new CustomReportFields(3009, 0, "data_table.bill_comment", "备注", 250, EnumFieldSummany.Type2, "data_table.bill_comment", true, true, false, "", ""),
                new CustomReportFields(3010, 0, "data_table.sub_comment", "备注", 250, EnumFieldSummany.Type2, "data_table.sub_comment", true, true, false, "", ""),
                new CustomReportFields(3011, 0, "data_table.supplier_name", "款式供应商名称", 250, EnumFieldSummany.Type2, "data_table.supplier_name", true, true, false, "", ""),
                new CustomReportFields(3012, 0, "data_table.supplier_shutname", "款式供应商全称", 250, EnumFieldSummany.Type2, "data_table.supplier_shutname", true, true, false, "", ""),
                new CustomReportFields(3013, 0, "data_table.supplier_tel", "款式供应商电话", 250, EnumFieldSummany.Type2, "data_table.supplier_tel", true, true, false, "", ""),
                new CustomReportFields(3014, 0, "data_table.clothingid", "款号", 120, EnumFieldSummany.Type2, "data_table.clothingid", true, true, false, "", ""),
                new CustomReportFields(3015, 0, "data_table.styleid", "款式编码", 100, EnumFieldSummany.Type2, "data_table.styleid", true, true, false, "", ""),
                new CustomReportFields(3016, 0, "data_table.style_name", "款式名称", 150, EnumFieldSummany.Type2, "data_table.style_name", true, true, false, "", ""),
                new CustomReportFields(3017, 0, "data_table.style_help", "款式助记码", 120, EnumFieldSummany.Type2, "data_table.style_help", true, true, false, "", ""),
                new CustomReportFields(3018, 0, "data_table.colorid", "颜色编号", 77, EnumFieldSummany.Type2, "data_table.colorid", true, true, false, "", ""),
                new CustomReportFields(3019, 0, "data_table.color_name", "颜色名称", 77, EnumFieldSummany.Type2, "data_table.color_name", true, true, false, "", ""),
                new CustomReportFields(3020, 0, "data_table.sizeid", "款式尺码", 80, EnumFieldSummany.Type2, "MAX(data_table.size_showorder)", true, true, false, "", ""),
                new CustomReportFields(3021, 0, "data_table.nums", "数量", 100, EnumFieldSummany.Type1, "", false, false, true, "", ""),
                new CustomReportFields(3022, 0, "data_table.x_price", "现价", 88, EnumFieldSummany.Type2, "", false, false, true, "", ""),
                new CustomReportFields(3025, 0, "data_table.j_price", "原价", 88, EnumFieldSummany.Type2, "", false, false, true, "", ""),
                new CustomReportFields(3026, 0, "data_table.xpsums", "现价金额", 88, EnumFieldSummany.Type1, "", false, false, true, "", ""),
                new CustomReportFields(3029, 0, "data_table.jpsums", "原价金额", 88, EnumFieldSummany.Type1, "", false, false, true, "", ""),
                new CustomReportFields(3031, 0, "data_table.sty_xpsums", "款式现价金额", 105, EnumFieldSummany.Type1, "", false, false, true, "", ""),
                new CustomReportFields(3032, 0, "data_table.sty_jpsums", "款式原价金额", 105, EnumFieldSummany.Type1, "", false, false, true, "", "")
            });
            // Shared depot and style columns come from BLPublicReportFields. The style set is
            // given viewcost, so its cost columns follow the same permission as the ones above.
            rv.AddRange(blpub.GetDepotFields());
            rv.AddRange(blpub.GetStyleFields(viewcost));
            rv.AddRange(blpub.GetDepotFields2());
            // The second style set depends on the current user type and the system parameters.
            rv.AddRange(blpub.GetStyleFields2(this.self.UserType, this.self.SystemParams));
            // Extra columns in the 99999xxx range. Ids 99999026 and 99999027 are defined in the
            // first batch, so new ids here should avoid both ranges already used.
            rv.AddRange(new CustomReportFields[] {
                new CustomReportFields(99999000, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.Type2, "data_table.oldclothing", true, true, false, "", ""),
                new CustomReportFields(99999014, 0, "data_table.jf_znums", "净发数量", 100, EnumFieldSummany.Type1, "", false, false, true, "", ""),
                new CustomReportFields(99999015, 0, "data_table.unit", "计量单位", 88, EnumFieldSummany.Type2, "data_table.unit", true, true, false, "", ""),
                new CustomReportFields(99999016, 0, "data_table.st_supplier1", "供应商1", 100, EnumFieldSummany.Type2, "data_table.st_supplier1", true, true, false, "", ""),
                new CustomReportFields(99999017, 0, "data_table.st_supplier2", "供应商2", 100, EnumFieldSummany.Type2, "data_table.st_supplier2", true, true, false, "", ""),
                new CustomReportFields(99999018, 0, "data_table.st_supplier3", "供应商3", 100, EnumFieldSummany.Type2, "data_table.st_supplier3", true, true, false, "", ""),
                new CustomReportFields(99999019, 0, "data_table.st_supplier4", "供应商4", 100, EnumFieldSummany.Type2, "data_table.st_supplier4", true, true, false, "", ""),
                new CustomReportFields(99999020, 0, "data_table.st_sup_stycode", "供应商款式编号", 120, EnumFieldSummany.Type2, "data_table.st_sup_stycode", true, true, false, "", ""),
                new CustomReportFields(99999021, 0, "data_table.st_sup_styprice", "供应商款式吊牌价", 120, EnumFieldSummany.Type2, "data_table.st_sup_styprice", true, true, false, "", ""),
                new CustomReportFields(99999022, 0, "data_table.st_sup_stydis", "供应商供货折扣", 120, EnumFieldSummany.Type2, "data_table.st_sup_stydis", true, true, false, "", ""),
                new CustomReportFields(99999023, 0, "data_table.st_sup_stycard", "供应商包装卡片", 120, EnumFieldSummany.Type2, "data_table.st_sup_stycard", true, true, false, "", ""),
                new CustomReportFields(99999024, 0, "data_table.p_nums", "公司总仓可配库存数量", 125, EnumFieldSummany.Type1, "", false, false, true, "", ""),
                new CustomReportFields(99999025, 0, "data_table.retail_selltype", "销售单据类型", 120, EnumFieldSummany.Type2, "data_table.retail_selltype", true, true, false, "", "")
            });
            // Returns the first batch, the dimension batch, the four shared sets and this extra
            // batch, in that order.
            return rv;
        }
        /// <summary>
        /// 获取报表说明
        /// </summary>
        /// <returns></returns>
        public string get_report_comment()
        {
            // Builds the help text stored as report_comment at registration. AppendLine ends each
            // of the three lines with a newline.
            StringBuilder str = new StringBuilder();
            str.AppendLine("报表字段说明");
            // Explains that the current price and its amount come only from dispatch, return and
            // retail rows, not from stock.
            str.AppendLine("1.现价、现价金额: 只发货、退货及零售取值，库存无法取到。");
            // Explains that the actual-sale price and amount come only from retail rows.
            str.AppendLine("2.实销价、实销金额: 只零售取值，发货、退货及库存无法取到。");
            return str.ToString();
        }
        /// <summary>
        /// 数据源
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity GetReportData()
        {
            // Data ends up holding SQL FROM-clause text rather than result rows; the temp tables
            // it names are filled inside the using block.
            CloudDataEntity rv = new CloudDataEntity();
            // The using block disposes the report database object when the block ends, after every
            // temp table step below has run.
            using (DbReport db = this.self.GetDbReport())
            {
                DAPublicReportFields dal = new DAPublicReportFields();
                DAComplexSellRetailStockReport dbal = new DAComplexSellRetailStockReport();
                // The data temp table's name is the current temp-table prefix plus DATA; the same
                // prefix with STY names the style table below.
                string tb_data = this.self.GetTempTable + "DATA";
                // Fills the data table from the request parameters. The ALTER and UPDATE steps
                // that follow work on its rows, so it must run first.
                dbal.Insertdata_table(db, tb_data, this.self.Params);
                // The order column is added only after the insert, and before any update that
                // writes to it.
                db.Execute($"ALTER TABLE {tb_data} ADD selltype_order VARCHAR(50);", new { });
                // Rows of formtype 1, 2 and 3 each get selltype_order from their own numbered set,
                // passed as 3000, 3004 and 3003, each with the same "A" argument.
                dal.UpdateMainShowOrder(db, tb_data, "selltype_order", "selltype", 3000, "A", "WHERE formtype = 1", this.self.Params);
                dal.UpdateMainShowOrder(db, tb_data, "selltype_order", "selltype", 3004, "A", "WHERE formtype = 2", this.self.Params);
                dal.UpdateMainShowOrder(db, tb_data, "selltype_order", "selltype", 3003, "A", "WHERE formtype = 3", this.self.Params);
                // Formtype 4 rows get the fixed key 'ZD' instead of a looked-up order.
                db.Execute($@"UPDATE a SET a.selltype_order = 'ZD' FROM {tb_data} AS a WHERE a.formtype = 4", new { });
                // salestype_order is added the same way, after the selltype steps.
                db.Execute($"ALTER TABLE {tb_data} ADD salestype_order VARCHAR(50);", new { });
                // With an empty WHERE argument, this update covers rows of every formtype, using
                // set 3010.
                dal.UpdateMainShowOrder(db, tb_data, "salestype_order", "salestype", 3010, "", "", this.self.Params);
                // Same fixed 'ZD' key for formtype 4 on the sales type order, written after the
                // generic update above so it is the value that remains for those rows.
                db.Execute($@"UPDATE a SET a.salestype_order = 'ZD' FROM {tb_data} AS a WHERE a.formtype = 4", new { });
                string tb_sty = this.self.GetTempTable + "STY";
                // Builds the style temp table that the returned FROM clause joins on
                // base_style.id.
                dal.UpdateBaseStyle(db, tb_sty, this.self.Params);
                // Inner joins mean that data rows with no matching style id or depot id are left
                // out of the report. The alias data_table must stay as written, because every
                // column expression in GetFields uses it.
                rv.Data = string.Format("\r\nFROM {0} AS data_table \r\nINNER JOIN {1} AS base_style ON data_table.style_id = base_style.id \r\nINNER JOIN view_report_basemercone AS base_merc_one ON base_merc_one.id = data_table.depot_id", tb_data, tb_sty);
            }
            // Returns the FROM text; the temp tables are referred to only by name.
            return rv;
        }
    }
}
