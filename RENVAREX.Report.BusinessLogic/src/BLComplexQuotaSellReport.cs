/*
 * Describes a custom quota-distribution report to a report engine and prepares the data it reads.
 * RegisterReport returns two JSON payloads: the column definitions from GetFields and a register
 * object whose query entry names GetReportData. GetFields reads the user's cost and
 * settlement-price flags and turns the matching columns into empty values when a flag is off.
 * GetReportData fills three temporary tables and adds two ordering columns to the data table. It
 * then returns a FROM clause that joins the tables under the aliases data_table, base_style and
 * base_merc_one, which the column expressions in GetFields refer to.
 */
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;
using System.Collections.Generic;
using System.Data;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// Exposes one endpoint that registers the report and one method that its register info names
    /// as the query step; it holds no state of its own between calls.
    /// </summary>
    [ApiAttr("报表管理-配发综合自定义报表-综合报表")]
    public class BLComplexQuotaSellReport : Cloud.Public.Entity.BaseBusiness
    {
        /// <summary>
        /// Builds the registration payload: Data carries the serialized column list and MessageInfo
        /// carries the register settings, both as JSON strings.
        /// </summary>
        [ApiAttr("report.complex.quotasell.register", "获取配发综合自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            // A fresh entity is returned on each call, so no registration state is shared between
            // requests.
            CloudDataEntity cdEntity = new CloudDataEntity();
            // The three powers added here are stored in the register object and sent to the caller
            // inside MessageInfo.
            DefineReportRegister defineReportRegister = new DefineReportRegister();
            defineReportRegister.AddPower(EnumDefinePower.OUT_QUOTASELL);
            defineReportRegister.AddPower(EnumDefinePower.IN_QUOTASELL);
            defineReportRegister.AddPower(EnumDefinePower.BALANCE);
            //专有的数据查询方法
            defineReportRegister.report_query = "GetReportData";
            //字段
            cdEntity.Data = JsonHelper.ModelToJson(this.GetFields());
            //其他信息
            cdEntity.MessageInfo = JsonHelper.ModelToJson(defineReportRegister);
            // The string "GetReportData" set above matches the method name of this class, so
            // renaming that method would break the link unless the string changes with it.
            return cdEntity;
        }

        /// <summary>
        /// Assembles the column list in a fixed order: the price-sensitive columns first, then the
        /// general columns, then the shared depot, style, region and custom-attribute columns, then
        /// four extra columns. Cost and price columns are blanked when the user lacks the matching
        /// permission.
        /// </summary>
        public CustomReportFieldsArray GetFields()
        {
            // The shared-field helper created below supplies the depot, style and region columns
            // appended near the end.
            CustomReportFieldsArray rFields = new CustomReportFieldsArray();
            //报表公共字段
            BLPublicReportFields blPublicReportFields = new BLPublicReportFields();

            // Both permission flags come from the current user's database object. byViewCost is
            // also passed to the shared style fields so that they follow the same rule.
            DbObject dbObject = this.self.GetDbObject;
            //是否有成本价权限
            bool byViewCost = (bool)(dbObject.GetBoolean("byviewcost"));
            //是否有结算价权限
            bool byViewPrice = (bool)(dbObject.GetBoolean("byviewprice"));

            //公共后的字段
            rFields.AddRange(new CustomReportFields[]{
                new CustomReportFields(3029, (int)0, "data_table.j_cost", "成本价", 60, EnumFieldSummany.NULL, "", false,false, true),
                new CustomReportFields(3033, (int)0, "data_table.jcsums", "成本金额", 60, EnumFieldSummany.SUM, "", false,false, true),
                new CustomReportFields(3036, (int)0, "data_table.st_jcsums", "款式成本金额", 80, EnumFieldSummany.SUM, "", false,false, true),
                new CustomReportFields(3026, (int)0, "data_table.discount", "折扣", 60, EnumFieldSummany.AVG, "", false,false, true),
                new CustomReportFields(3027, (int)0, "data_table.s_price", "结算价", 60, EnumFieldSummany.NULL, "", false,false, true),
                new CustomReportFields(3031, (int)0, "data_table.spsums", "结算金额", 60, EnumFieldSummany.SUM, "", false,false, true),
                new CustomReportFields(3062, (int)0, "data_table.fh_spsums", "发货结算金额", 100, EnumFieldSummany.SUM, "", false,false, true),
                new CustomReportFields(3064, (int)0, "data_table.pfcy_spsums", "配发差异结算金额", 135, EnumFieldSummany.SUM, "", false,false, true),
            });

            // The ids here are the three cost columns added just above: cost price, cost amount
            // and style cost amount. Each is given the expression "null" with a note, so the
            // column stays in the layout but shows no value.
            if (!byViewCost) {
            rFields.SetCalcField((int)3029, "null", "无成本价权限，显示为空");
            rFields.SetCalcField((int)3033, "null", "无成本价权限，显示为空");
            rFields.SetCalcField((int)3036, "null", "无成本价权限，显示为空");
            }
            // Blanks the five settlement-price columns from the first block: discount, settlement
            // price, settlement amount, shipped settlement amount and distribution-difference
            // settlement amount. Columns added later, such as the current-price and original-price
            // amounts, are never affected.
            if (!byViewPrice) {
            rFields.SetCalcField((int)3026, "null", "无结算价权限，显示为空");
            rFields.SetCalcField((int)3027, "null", "无结算价权限，显示为空");
            rFields.SetCalcField((int)3031, "null", "无结算价权限，显示为空");
            rFields.SetCalcField((int)3062, "null", "无结算价权限，显示为空");
            rFields.SetCalcField((int)3064, "null", "无结算价权限，显示为空");
            }
            // Two shapes repeat in this block. Descriptive columns pass a non-empty expression and
            // true,true,false. Numeric columns pass an empty expression and false,false,true, with
            // SUM on quantities and amounts. The entries for document type (3004) and sales type
            // (3040) use MAX over selltype_order and salestype_order. These columns do not come
            // from the data insert; GetReportData adds them with ALTER TABLE.
            rFields.AddRange(new CustomReportFields[]{
                new CustomReportFields(3002, (int)0, "data_table.code", "单据编号",165, EnumFieldSummany.NULL, "data_table.code", true,true, false),
                new CustomReportFields(3003, (int)0, "data_table.bill", "自编单号", 165,EnumFieldSummany.NULL, "data_table.bill", true,true, false),
                new CustomReportFields(3004, (int)0, "data_table.selltype", "单据类型",70, EnumFieldSummany.NULL, "MAX(data_table.selltype_order),data_table.selltype", true,true, false),
                new CustomReportFields(3005, (int)0, "data_table.setdepotid", "仓库编号",77, EnumFieldSummany.NULL, "data_table.setdepotid", true,true, false),
                new CustomReportFields(3006, (int)0, "data_table.setdepot_name", "仓库名称",99, EnumFieldSummany.NULL, "data_table.setdepot_name", true,true, false),
                new CustomReportFields(3007, (int)0, "data_table.depotid", "配货店铺编号",100, EnumFieldSummany.NULL, "data_table.depotid", true,true, false),
                new CustomReportFields(3008, (int)0, "data_table.depot_name", "配货店铺名称",100, EnumFieldSummany.NULL, "data_table.depot_name", true,true, false),
                new CustomReportFields(3009, (int)0, "data_table.set_date", "配货日期",75, EnumFieldSummany.NULL, "data_table.set_date", true,true, false),
                new CustomReportFields(3010, (int)0, "data_table.bill_commment", "单据备注",119, EnumFieldSummany.NULL, "data_table.bill_commment", true,true, false),
                new CustomReportFields(3011, (int)0, "data_table.cr_name", "制单人",55, EnumFieldSummany.NULL, "data_table.cr_name", true,true, false),
                new CustomReportFields(3012, (int)0, "data_table.cr_date", "制单日期",75, EnumFieldSummany.NULL, "data_table.cr_date", true,true, false),
                new CustomReportFields(3013, (int)0, "data_table.chk_name", "审核人",55, EnumFieldSummany.NULL, "data_table.chk_name", true,true, false),
                new CustomReportFields(3014, (int)0, "data_table.chk_date", "审核日期",75, EnumFieldSummany.NULL, "data_table.chk_date", true,true, false),
                new CustomReportFields(3015, (int)0, "data_table.sure_name", "登账人",55, EnumFieldSummany.NULL, "data_table.sure_name", true,true, false),
                new CustomReportFields(3016, (int)0, "data_table.sure_date", "登账日期",75, EnumFieldSummany.NULL, "data_table.sure_date", true,true, false),
                new CustomReportFields(3017, (int)0, "data_table.clothingid", "款号",100, EnumFieldSummany.NULL, "data_table.clothingid", true,true, false),
                new CustomReportFields(3018, (int)0, "data_table.styleid", "款式编码",80, EnumFieldSummany.NULL, "data_table.styleid", true,true, false),
                new CustomReportFields(3019, (int)0, "data_table.style_name", "款式名称",100, EnumFieldSummany.NULL, "data_table.style_name", true,true, false),
                new CustomReportFields(3020, (int)0, "data_table.style_help", "款式助记码",70, EnumFieldSummany.NULL, "data_table.style_help", true,true, false),
                new CustomReportFields(3021, (int)0, "data_table.colorid", "颜色编号",70, EnumFieldSummany.NULL, "data_table.colorid", true,true, false),
                new CustomReportFields(3022, (int)0, "data_table.colorname", "颜色名称",70, EnumFieldSummany.NULL, "data_table.colorname", true,true, false),
                new CustomReportFields(3023, (int)0, "data_table.sizeid", "款式尺码",60, EnumFieldSummany.NULL, "MAX(data_table.size_showorder)", true,true, false),
                new CustomReportFields(3024, (int)0, "data_table.nums", "配货数量",100, EnumFieldSummany.SUM, "", false,false, true),
                new CustomReportFields(3025, (int)0, "data_table.x_price", "现价",60, EnumFieldSummany.NULL, "", false,false, true),
                new CustomReportFields(3028, (int)0, "data_table.j_price", "原价",60, EnumFieldSummany.NULL, "", false,false, true),
                new CustomReportFields(3030, (int)0, "data_table.xpsums", "现价金额",60, EnumFieldSummany.SUM, "", false,false, true),
                new CustomReportFields(3032, (int)0, "data_table.jpsums", "原价金额",60, EnumFieldSummany.SUM, "", false,false, true),
                new CustomReportFields(3034, (int)0, "data_table.st_xpsums", "款式现价金额", 80,EnumFieldSummany.SUM, "", false,false, true),
                new CustomReportFields(3035, (int)0, "data_table.st_jpsums", "款式原价金额", 80,EnumFieldSummany.SUM, "", false,false, true),
                new CustomReportFields(3037, (int)0, "data_table.bsureyear", "配货年份", 120,EnumFieldSummany.NULL, "data_table.bsureyear", true,true, false),
                new CustomReportFields(3038, (int)0, "data_table.bsuremonth", "配货月份",120, EnumFieldSummany.NULL, "data_table.bsuremonth", true,true, false),
                new CustomReportFields(3039, (int)0, "data_table.bsureday", "配货天",120,   EnumFieldSummany.NULL, "data_table.bsureday", true,true, false),
                new CustomReportFields(3040, (int)0, "data_table.salestype", "销售类型",120,   EnumFieldSummany.NULL, "MAX(data_table.salestype_order),data_table.salestype", true,true, false),
                new CustomReportFields(3041, (int)0, "data_table.style_comment", "单据款式备注", 120,  EnumFieldSummany.NULL, "data_table.style_comment", true,true, false),
                new CustomReportFields(3042, (int)0, "data_table.getdepotst_area", "收货店铺地区", 100, EnumFieldSummany.NULL, "data_table.getdepotst_area", true,true, false),
                new CustomReportFields(3043, (int)0, "data_table.getdepotst_level", "收货店铺等级", 100, EnumFieldSummany.NULL, "data_table.getdepotst_level", true,true, false),
                new CustomReportFields(3044, (int)0, "data_table.getst_depotclassify", "收货店铺分级", 100, EnumFieldSummany.NULL, "data_table.getst_depotclassify", true,true, false),
                new CustomReportFields(3045, (int)0, "data_table.getst_depotarea", "收货店铺分区", 100, EnumFieldSummany.NULL, "data_table.getst_depotarea", true,true, false),
                new CustomReportFields(3046, (int)0, "data_table.getst_commissioner", "收货专员分区", 100, EnumFieldSummany.NULL, "data_table.getst_commissioner", true,true, false),
                new CustomReportFields(3047, (int)0, "data_table.setdepotst_area", "发货店铺地区", 100,  EnumFieldSummany.NULL, "data_table.setdepotst_area", true,true, false),
                new CustomReportFields(3048, (int)0, "data_table.setdepotst_level", "发货店铺等级", 100, EnumFieldSummany.NULL, "data_table.setdepotst_level", true,true, false),
                new CustomReportFields(3049, (int)0, "data_table.setst_depotclassify", "发货店铺分级", 100, EnumFieldSummany.NULL, "data_table.setst_depotclassify", true,true, false),
                new CustomReportFields(3050, (int)0, "data_table.setst_depotarea", "发货店铺分区", 100, EnumFieldSummany.NULL, "data_table.setst_depotarea", true,true, false),
                new CustomReportFields(3051, (int)0, "data_table.setst_commissioner", "发货专员分区", 100, EnumFieldSummany.NULL, "data_table.setst_commissioner", true,true, false),
                new CustomReportFields(3052, (int)0, "data_table.getst_mchclassfy", "收货结算方分级", 100, EnumFieldSummany.NULL, "data_table.getst_mchclassfy", true,true, false),
                new CustomReportFields(3053, (int)0, "data_table.getst_mcharea", "收货结算方分区", 100,  EnumFieldSummany.NULL, "data_table.getst_mcharea", true,true, false),
                new CustomReportFields(3054, (int)0, "data_table.getst_mchcommissioner", "收货结算方专员", 100, EnumFieldSummany.NULL, "data_table.getst_mchcommissioner", true,true, false),
                new CustomReportFields(3055, (int)0, "data_table.setst_mchclassfy", "发货结算方分级", 100, EnumFieldSummany.NULL, "data_table.setst_mchclassfy", true,true, false),
                new CustomReportFields(3056, (int)0, "data_table.setst_mcharea", "发货结算方分区", 100,  EnumFieldSummany.NULL, "data_table.setst_mcharea", true,true, false),
                new CustomReportFields(3057, (int)0, "data_table.setst_mchcommissioner", "发货结算方专员", 100, EnumFieldSummany.NULL, "data_table.setst_mchcommissioner", true,true, false),
                new CustomReportFields(3058, (int)0, "data_table.backrate", "退换货率",100, EnumFieldSummany.NULL, "data_table.backrate", true,true, false),
                new CustomReportFields(3059, (int)0, "data_table.backdate", "退货日期",100, EnumFieldSummany.NULL, "data_table.backdate", true,true, false),
                new CustomReportFields(3060, (int)0, "data_table.fh_nums", "发货数量", 100,  EnumFieldSummany.SUM, "", false,false, true),
                new CustomReportFields(3061, (int)0, "data_table.fh_xpsums", "发货现价金额", 100,  EnumFieldSummany.SUM, "", false,false, true),
                new CustomReportFields(3063, (int)0, "data_table.pfcy_nums", "配发差异数量", 100,  EnumFieldSummany.SUM, "", false,false, true),
            });


            //店铺
            rFields.AddRange(blPublicReportFields.GetDepotFields());

            //款式
            //款式字段
            rFields.AddRange(blPublicReportFields.GetStyleFields(byViewCost));

            //地区
            rFields.AddRange(blPublicReportFields.GetDepotFields2());

            //读取商品的自定义信息
            rFields.AddRange(blPublicReportFields.GetStyleFields2(this.self.UserType, this.self.SystemParams));
            // These four extra columns use ids from 99999000 upward, well apart from the 3002 to
            // 3064 range of this report's own columns.
            rFields.AddRange(new CustomReportFields[]{
                   new CustomReportFields(99999000, (int)0,"data_table.oldclothing","旧货号",120,EnumFieldSummany.NULL,"data_table.oldclothing",true,true,false),
                   new CustomReportFields(99999001, (int)0,"data_table.sure_datetime","登账时间",135,EnumFieldSummany.NULL,"data_table.sure_datetime",true,true,false),
                   new CustomReportFields(99999002, (int)0,"data_table.getsure_date","收货日期",135,EnumFieldSummany.NULL,"data_table.getsure_date",true,true,false),
                   new CustomReportFields(99999003, (int)0,"data_table.getsure_datetime","收货时间",135,EnumFieldSummany.NULL,"data_table.getsure_datetime",true,true,false),               
              });
            // The same list feeds RegisterReport, so any column added here is published to the
            // caller with its permission blanking already applied.
            return rFields;
        }

        /// <summary>
        /// Named by the register's query entry. It builds the temporary tables and returns only the
        /// FROM part of the query, with no SELECT or WHERE. The column expressions from GetFields
        /// are meant to be used with this clause, since they all point at data_table.
        /// </summary>
        public CloudDataEntity GetReportData()
        {
            // Only Data is filled on the returned entity; MessageInfo is left unset here.
            CloudDataEntity cloudData = new CloudDataEntity();
            // All table creation and the ALTER and UPDATE statements run on this one report
            // connection.
            using (DbReport db = this.self.GetDbReport())
            {
                //公共的DA()
                DAPublicReportFields daPublicReportFields = new DAPublicReportFields();

                //调用本类特定DA()
                DAComplexQuotaSellReport dAComplexQuotaSellReport = new DAComplexQuotaSellReport();
                // Each temporary table takes the same per-request prefix plus a fixed suffix. For
                // example, a prefix tmp gives tmpSTYLE, tmpMERCO and tmpDATA, so the three tables
                // never share a name.
                string tempTableNameSTYLE = (this.self.GetTempTable) + "STYLE";
                // Fills the style table from the request parameters. It is joined below on
                // data_table.style_id = base_style.id.
                daPublicReportFields.Insertbase_style(db, tempTableNameSTYLE, this.self.Params);

                //收发店铺字段
                string tempTableNameMERCO = (this.self.GetTempTable) + "MERCO";
                // Fills the depot/merchant table, which is joined below on data_table.depot_id =
                // base_merc_one.id.
                daPublicReportFields.Insertbase_merc_one(db, tempTableNameMERCO, this.self.Params);

                // The main data table must exist before the ALTER statements below, because they
                // add columns to it.
                string tempTableNameDATA = (this.self.GetTempTable) + "DATA";
                // The report-specific insert fills data_table from the same request parameters as
                // the two lookup tables.
                dAComplexQuotaSellReport.Insertdata_table(db, tempTableNameDATA, this.self.Params);

               
                // Adds the column that the document-type entry in GetFields reads through
                // MAX(data_table.selltype_order). The ALTER must run before the update on the next
                // line, which writes into this new column. The table name is joined into the SQL
                // text, and the empty object passes no parameters.
                db.Execute("ALTER TABLE " + tempTableNameDATA + " ADD selltype_order VARCHAR(50);",new { });
                // Fills selltype_order for each row based on its selltype value. The shared helper
                // does the work, with this report's code 3000 and the request parameters.
                daPublicReportFields.UpdateMainShowOrder(db, tempTableNameDATA, "selltype_order", "selltype", 3000, "", "", this.self.Params);

                // Does the same for the sales type: it adds salestype_order, which field 3040
                // reads, before the update below fills it.
                db.Execute("ALTER TABLE " + tempTableNameDATA + " ADD salestype_order VARCHAR(50);",new { });
                // Fills salestype_order from salestype through the same helper, this time with
                // code 3010.
                daPublicReportFields.UpdateMainShowOrder(db, tempTableNameDATA, "salestype_order", "salestype", 3010, "", "", this.self.Params);


                // Both joins are inner joins. A data row whose style_id has no match in the style
                // table, or whose depot_id has no match in the merchant table, is left out of the
                // report.
                cloudData.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style ON data_table.style_id = base_style.id 
                  inner join {2} AS base_merc_one ON data_table.depot_id = base_merc_one.id", tempTableNameDATA, tempTableNameSTYLE, tempTableNameMERCO);
            }

            // The caller gets only the FROM clause text, and the tables it names were filled
            // inside the using block above.
            return cloudData;

        }
    }
}
