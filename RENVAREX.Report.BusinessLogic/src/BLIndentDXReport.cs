/*
 * Serves a custom consignment-demand report through two API methods that work as a pair. GetFields
 * builds the catalogue of selectable report columns and returns it as JSON. It blanks the cost and
 * settlement-price columns when the caller lacks permission to view them. GetReportData fills
 * three temporary tables in the report database, adds sort-order columns to the data table, and
 * returns a SQL FROM clause joining the tables. Every field expression written by GetFields uses
 * the alias data_table, which that FROM clause defines, so the two methods must agree on aliases
 * and column names.
 */
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;
using System.Data;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// Both methods read the caller's context through self. GetFields uses its permission flags,
    /// user type and system parameters, while GetReportData uses its report connection, temp-table
    /// prefix and request parameters.
    /// </summary>
    [ApiAttr("自定义报表代销需求")]
    public class BLIndentDXReport: BaseBusiness
    {
        /// <summary>
        /// 获取代销需求自定义报表字段
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.customindentdx.fields.get", "获取代销需求自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            CloudDataEntity result = new CloudDataEntity();
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            BLPublicReportFields blField = new BLPublicReportFields();

            // The two permission flags are read once from the caller's DbObject and decide below
            // whether the price-sensitive columns keep their real expressions.
            DbObject cdo = self.GetDbObject;
            bool byviewCost = cdo.GetBoolean("byviewcost");
            bool byviewPrice = cdo.GetBoolean("byviewprice");

            // These six price-sensitive columns are added before the permission checks, which
            // target them by id: 3025, 3030 and 3036 for cost, and 3028, 3029 and 3033 for
            // settlement.
            fields.AddRange(new CustomReportFields[]{
                new CustomReportFields(3025, 0, "data_table.j_cost","成本价", 70, EnumFieldSummany.合计, "", false, false, true, "", ""),
                new CustomReportFields(3030, 0, "data_table.jcsums","成本金额",60, EnumFieldSummany.求和, "", false, false, true, "", ""),
                new CustomReportFields(3036, 0, "data_table.st_jcsums","款式成本金额",80, EnumFieldSummany.求和, "", false, false, true, "", ""),
                new CustomReportFields(3028, 0, "data_table.s_price","结算价", 60, EnumFieldSummany.合计 , "", false, false, true, "", ""),
                new CustomReportFields(3029, 0, "data_table.discount","折扣", 60, EnumFieldSummany.所占百分比, "", false, false, true, "", ""),
                new CustomReportFields(3033, 0, "data_table.spsums","结算金额",60, EnumFieldSummany.求和 , "", false, false, true, "", "")
            });
            //字段权限
            if (!byviewCost)
            {
                // When byviewcost is false, each cost column gets the expression "null" and a note
                // saying it shows as empty for lack of cost-price permission, so the column stays
                // selectable but carries no cost figures.
                fields.SetCalcField(3025, "null", "无成本价权限，显示为空");
                fields.SetCalcField(3030, "null", "无成本价权限，显示为空");
                fields.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }
            if (!byviewPrice)
            {
                // The discount column 3029 is masked together with the settlement price and
                // amount, so it depends on byviewprice, not on byviewcost.
                fields.SetCalcField(3028, "null", "无结算价权限，显示为空");
                fields.SetCalcField(3029, "null", "无结算价权限，显示为空");
                fields.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }

            // Descriptive columns repeat their own expression as the seventh argument and use the
            // flags true, true, false, whereas the quantity, price and amount columns further down
            // leave it empty and use false, false, true. Two entries differ from that pattern:
            // 3004 uses MAX(data_table.selltype_order), which reads the column GetReportData adds,
            // and 3023 uses MAX(data_table.size_showorder).
            fields.AddRange(new CustomReportFields[]{
               new CustomReportFields(3001, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.合计, "data_table.code", true, true, false, "", ""),
               new CustomReportFields(3002, 0, "data_table.bill", "自编单号", 165, EnumFieldSummany.合计, "data_table.bill", true, true, false, "", ""),
               new CustomReportFields(3003, 0, "data_table.cz_code", "参照单号", 165, EnumFieldSummany.合计, "data_table.cz_code", true, true, false, "", ""),
               new CustomReportFields(3004, 0, "data_table.selltype", "单据类型", 80, EnumFieldSummany.合计, "MAX(data_table.selltype_order),data_table.selltype", true, true, false, "", ""),
               new CustomReportFields(3005, 0, "data_table.setdepotid", "仓库编号",80, EnumFieldSummany.合计, "data_table.setdepotid", true, true, false, "", ""),
               new CustomReportFields(3006, 0, "data_table.setdepot_name", "仓库名称",90,EnumFieldSummany.合计,"data_table.setdepot_name", true, true, false, "", ""),
               new CustomReportFields(3007, 0, "data_table.depotid", "订货店铺编号",100, EnumFieldSummany.合计, "data_table.depotid", true, true, false, "", ""),
               new CustomReportFields(3008, 0, "data_table.depot_name", "订货店铺名称",100, EnumFieldSummany.合计, "data_table.depot_name", true, true, false, "", ""),
               new CustomReportFields(3009, 0, "data_table.set_date", "代销日期",80, EnumFieldSummany.合计, "data_table.set_date", true, true, false, "", ""),
               new CustomReportFields(3010, 0, "data_table.bill_commment", "单据备注",119, EnumFieldSummany.合计, "data_table.bill_commment", true, true, false, "", ""),
               new CustomReportFields(3011, 0, "data_table.cr_name", "制单人",70, EnumFieldSummany.合计, "data_table.cr_name", true, true, false, "", ""),
               new CustomReportFields(3012, 0, "data_table.cr_date", "制单日期",80, EnumFieldSummany.合计, "data_table.cr_date", true, true, false, "", ""),
               new CustomReportFields(3013, 0, "data_table.chk_name", "审核人",70, EnumFieldSummany.合计, "data_table.chk_name", true, true, false, "", ""),
               new CustomReportFields(3014, 0, "data_table.chk_date", "审核日期",80, EnumFieldSummany.合计, "data_table.chk_date", true, true, false, "", ""),
               new CustomReportFields(3015, 0, "data_table.sure_name", "登账人",70, EnumFieldSummany.合计, "data_table.sure_name", true, true, false, "", ""),
               new CustomReportFields(3016, 0, "data_table.sure_date", "登账日期",80, EnumFieldSummany.合计, "data_table.sure_date", true, true, false, "", ""),
               new CustomReportFields(3017, 0, "data_table.clothingid", "款号", 100, EnumFieldSummany.合计, "data_table.clothingid", true, true, false, "", ""),
               new CustomReportFields(3018, 0, "data_table.styleid", "款式编码",80, EnumFieldSummany.合计, "data_table.styleid", true, true, false, "", ""),
               new CustomReportFields(3019, 0, "data_table.style_name", "款式名称",80, EnumFieldSummany.合计, "data_table.style_name", true, true, false, "", ""),
               new CustomReportFields(3020, 0, "data_table.style_help", "款式助记码",90, EnumFieldSummany.合计 , "data_table.style_help", true, true, false, "", ""),
               new CustomReportFields(3021, 0, "data_table.colorid", "颜色编号",80, EnumFieldSummany.合计, "data_table.colorid", true, true, false, "", ""),
               new CustomReportFields(3022, 0, "data_table.colorname", "颜色名称",80, EnumFieldSummany.合计, "data_table.colorname", true, true, false, "", ""),
               new CustomReportFields(3023, 0, "data_table.sizeid", "款式尺码",80, EnumFieldSummany.合计, "MAX(data_table.size_showorder)", true, true, false, "", ""),
               new CustomReportFields(3024, 0, "data_table.nums", "代销数量", 80, EnumFieldSummany.求和, "", false, false, true, "", ""),
               new CustomReportFields(3026, 0, "data_table.j_price","原价", 60, EnumFieldSummany.合计, "", false, false, true, "", ""),
               new CustomReportFields(3027, 0, "data_table.x_price","现价", 60, EnumFieldSummany.合计 , "", false, false, true, "", ""),
               new CustomReportFields(3031, 0, "data_table.jpsums","原价金额",80, EnumFieldSummany.求和 , "", false, false, true, "", ""),
               new CustomReportFields(3032, 0, "data_table.xpsums","现价金额",80, EnumFieldSummany.求和, "", false, false, true, "", ""),
               new CustomReportFields(3034, 0, "data_table.st_xpsums","款式现价金额",100, EnumFieldSummany.求和, "", false, false, true, "", ""),
               new CustomReportFields(3035, 0, "data_table.st_jpsums","款式原价金额",100, EnumFieldSummany.求和, "", false, false, true, "", "")
                
            });
            // Shared store and style column sets come from BLPublicReportFields. GetStyleFields
            // receives byViewCost, so the cost permission also reaches that set, and
            // GetStyleFields2 is given the caller's user type and system parameters.
            fields.AddRange(blField.GetDepotFields());
            fields.AddRange(blField.GetStyleFields(byviewCost));
            fields.AddRange(blField.GetDepotFields2());
            fields.AddRange(blField.GetStyleFields2(this.self.UserType, this.self.SystemParams));
            // The 999xxx columns cover the consignment year, month and day, the sales type, and
            // the area, level, grading and commissioner of the receiving and sending shops and
            // settlement parties. Id 999004 reads data_table.salestype_order, which exists only
            // after GetReportData adds and fills it.
            fields.AddRange(new CustomReportFields[]{
                new CustomReportFields(999001, 0, "data_table.bsureyear", "代销年份", 120, EnumFieldSummany.合计, "data_table.bsureyear", true, true, false, "", ""),
                 new CustomReportFields(999002, 0, "data_table.bsuremonth", "代销月份", 120, EnumFieldSummany.合计, "data_table.bsuremonth", true, true, false, "", ""),
                 new CustomReportFields(999003, 0, "data_table.bsureday", "代销天", 120, EnumFieldSummany.合计, "data_table.bsureday", true, true, false, "", ""),
                 new CustomReportFields(999004, 0, "data_table.salestype", "销售类型", 120, EnumFieldSummany.合计, "MAX(data_table.salestype_order),data_table.salestype", true, true, false, "", ""),
                 new CustomReportFields(999005, 0, "data_table.style_comment", "单据款式备注", 120, EnumFieldSummany.合计, "data_table.style_comment", true, true, false, "", ""),
                 new CustomReportFields(999006, 0, "data_table.getdepotst_area", "收货店铺地区",100, EnumFieldSummany.合计, "data_table.getdepotst_area", true, true, false, "", ""),
                 new CustomReportFields(999007, 0, "data_table.getdepotst_level", "收货店铺等级",100, EnumFieldSummany.合计, "data_table.getdepotst_level", true, true, false, "", ""),
                 new CustomReportFields(999008, 0, "data_table.getst_depotclassify", "收货店铺分级",100, EnumFieldSummany.合计, "data_table.getst_depotclassify", true, true, false, "", ""),
                 new CustomReportFields(999009, 0, "data_table.getst_depotarea", "收货店铺分区",100, EnumFieldSummany.合计, "data_table.getst_depotarea", true, true, false, "", ""),
                 new CustomReportFields(999010, 0, "data_table.getst_commissioner", "收货专员分区",100, EnumFieldSummany.合计, "data_table.getst_commissioner", true, true, false, "", ""),

                 new CustomReportFields(999011, 0, "data_table.setdepotst_area", "发货店铺地区",100, EnumFieldSummany.合计, "data_table.setdepotst_area", true, true, false, "", ""),
                 new CustomReportFields(999012, 0, "data_table.setdepotst_level", "发货店铺等级", 100, EnumFieldSummany.合计, "data_table.setdepotst_level", true, true, false, "", ""),
                 new CustomReportFields(999013, 0, "data_table.setst_depotclassify", "发货店铺分级", 100, EnumFieldSummany.合计, "data_table.setst_depotclassify", true, true, false, "", ""),
                 new CustomReportFields(999014, 0, "data_table.setst_depotarea", "发货店铺分区", 100, EnumFieldSummany.合计, "data_table.setst_depotarea", true, true, false, "", ""),
                 new CustomReportFields(999015, 0, "data_table.setst_commissioner", "发货专员分区", 100, EnumFieldSummany.合计, "data_table.setst_commissioner", true, true, false, "", ""),

                 new CustomReportFields(999016, 0, "data_table.getst_mchclassfy", "收货结算方分级",100, EnumFieldSummany.合计, "data_table.getst_mchclassfy", true, true, false, "", ""),
                 new CustomReportFields(999017, 0, "data_table.getst_mcharea", "收货结算方分区",100, EnumFieldSummany.合计, "data_table.getst_mcharea", true, true, false, "", ""),
                 new CustomReportFields(999018, 0, "data_table.getst_mchcommissioner", "收货结算方专员",100, EnumFieldSummany.合计, "data_table.getst_mchcommissioner", true, true, false, "", ""),

                 new CustomReportFields(999019, 0, "data_table.setst_mchclassfy", "发货结算方分级", 100, EnumFieldSummany.合计, "data_table.setst_mchclassfy", true, true, false, "", ""),
                 new CustomReportFields(999020, 0, "data_table.setst_mcharea", "发货结算方分区", 100, EnumFieldSummany.合计, "data_table.setst_mcharea", true, true, false, "", ""),
                 new CustomReportFields(999021, 0, "data_table.setst_mchcommissioner", "发货结算方专员", 100, EnumFieldSummany.合计, "data_table.setst_mchcommissioner", true, true, false, "", ""),

                 new CustomReportFields(999022, 0, "data_table.oldclothing", "旧货号",120, EnumFieldSummany.合计, "data_table.oldclothing", true, true, false, "", ""),
            });

            // Only Data is set on the result: the full field array serialized to JSON.
            result.Data = JsonHelper.ModelToJson<CustomReportFieldsArray>(fields);
            return result;
        }

        /// <summary>
        /// 获取代销需求自定义报表数据
        /// </summary>
        [ApiAttr("report.customindentdx.data.get", "获取代销需求自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity result = new CloudDataEntity();
            // The report connection lives only inside this using block. Every temp-table name is
            // the caller's GetTempTable prefix plus a fixed suffix, so the three tables share one
            // prefix.
            using (var db = self.GetDbReport())
            {
                var cdaPublicField = new DAPublicReportFields();
                var cdaIndentDxReport = new DAIndentDXReport();

                string style = self.GetTempTable + "STYLE";
                // The style table is filled first, then the merchant table, then the data table,
                // each from the same request parameters. All three must exist before the ALTER
                // statements and before the FROM clause below can refer to them.
                cdaPublicField.Insertbase_style(db, style, self.Params);
                string merco = self.GetTempTable + "MERCO";
                cdaPublicField.Insertbase_merc_one(db, merco, self.Params);
                string data = self.GetTempTable + "DATA";
                // The data table's rows supply every data_table column named in GetFields,
                // including style_id and depot_id, which the joins use.
                cdaIndentDxReport.Insertdata_table(db, data, self.Params);

                // The column must be added before UpdateMainShowOrder runs, because that call
                // writes selltype_order from selltype. Field 3004 in GetFields reads this column
                // through MAX(data_table.selltype_order).
                db.Execute("ALTER TABLE " + data + " ADD selltype_order VARCHAR(50);", new { });
                // The numeric argument 3000 and the empty strings are passed through unchanged.
                cdaPublicField.UpdateMainShowOrder(db, data, "selltype_order", "selltype", 3000, "", "", self.Params);

                // This does the same for salestype: the column is added, then filled from
                // salestype with 3010 passed through. Field 999004 reads it.
                db.Execute("ALTER TABLE " + data + " ADD salestype_order VARCHAR(50);", new { });
                cdaPublicField.UpdateMainShowOrder(db, data, "salestype_order", "salestype", 3010, "", "", self.Params);
                // Data holds SQL text, not rows. The aliases data_table, base_style and
                // base_merc_one must match the prefixes used in the field expressions. Because the
                // joins are inner joins, a data row whose style_id has no matching style row, or
                // whose depot_id has no merchant row, is left out of the report.
                result.Data = string.Format(
                    @"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id",
                  data, style, merco);
            }
            // The result is returned after the using block has disposed the connection, and it
            // carries only the FROM clause string.
            return result;
        }
    }
}
