/*
 * Serves two report endpoints for cross-region transfer notices. GetFields returns, as JSON, the
 * list of selectable columns, each with an SQL expression, a caption, a width and a summary mode.
 * GetReportData loads the report rows into per-session temp tables and returns the SQL FROM clause
 * that those column expressions are written against. The two are tied by aliases: the fields refer
 * to data_table and base_setmerc_one, which only that FROM clause defines, and the bill-type and
 * sales-type sort expressions read order columns that GetReportData adds. Cost and
 * settlement-price columns are blanked when the caller's database object lacks the matching view
 * flags.
 */
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 自定义报表-跨区调拨通知
    /// </summary>
    [Cloud.Public.ApiAttr("自定义报表跨区调拨通知")]
    public class BLMovePlanKQReport : BaseBusiness
    {
        /// <summary>
        /// 获取自定义报表字段
        /// </summary>
        [Cloud.Public.ApiAttr("report.custommoveplankq.fields.get", "获取跨区调拨通知自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            // Data will carry the serialized field list rather than report rows.
            CloudDataEntity result = new CloudDataEntity();
            CustomReportFieldsArray fildes = new CustomReportFieldsArray();
            BLPublicReportFields blPublicReportFields = new BLPublicReportFields();
            // The permission flags come from the current context's database object: byviewcost
            // governs the cost columns here and in the shared style fields below, and byviewprice
            // governs the settlement columns.
            DbObject dbobject = base.self.GetDbObject;
            bool byViewCost = dbobject.GetBoolean("byviewcost");
            bool byViewPrice = dbobject.GetBoolean("byviewprice");
            // Price and amount columns are added first so that their ids exist before the masking
            // below looks them up. Each entry gives an id, an expression over data_table, a
            // caption, a width and a summary mode of Sums, Average or None; for these measure
            // columns the text after the summary mode is empty.
            fildes.AddRange(new CustomReportFields[] { 
                //价格金额类
                new CustomReportFields(3025, 0, "data_table.j_cost", "成本价", 60, EnumFieldSummany.None, "",false, false, true),
                new CustomReportFields(3030, 0, "data_table.jcsums", "成本金额", 60, EnumFieldSummany.Sums, "",false, false, true),
                new CustomReportFields(3036, 0, "data_table.st_jcsums", "款式成本金额", 80, EnumFieldSummany.Sums, "",false, false, true),
                new CustomReportFields(3028, 0, "data_table.s_price", "结算价", 60, EnumFieldSummany.None,""),
                new CustomReportFields(3029, 0, "data_table.discount", "折扣", 60, EnumFieldSummany.Average,""),
                new CustomReportFields(3033, 0, "data_table.spsums", "结算金额", 60, EnumFieldSummany.Sums, "",false, false, true),
                new CustomReportFields(9402, 0, "data_table.get_discount", "收货折扣", 60, EnumFieldSummany.Average,""),
                new CustomReportFields(9403, 0, "data_table.get_s_price", "收货结算价", 100, EnumFieldSummany.None,""),
                new CustomReportFields(9405, 0, "data_table.get_spsums", "收货结算价金额", 100, EnumFieldSummany.Sums, "",false, false, true)
            });
            // Without cost permission, the unit cost, cost amount and style cost amount columns
            // are looked up by id and given the calculation text null, with a note that they show
            // empty. The columns stay in the list but carry no values.
            if (!byViewCost)
            {
                fildes.SetCalcField(3025, "null", "无成本价权限，显示为空");
                fildes.SetCalcField(3030, "null", "无成本价权限，显示为空");
                fildes.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }
            // Settlement price, discount and their amounts are blanked the same way, including the
            // receiving-side ids 9402, 9403 and 9405. Original-price and current-price columns are
            // not affected by either flag, nor are the receiving current-price ids 9401 and 9404
            // added later.
            if (!byViewPrice)
            {
                fildes.SetCalcField(3028, "null", "无结算价权限，显示为空");
                fildes.SetCalcField(3029, "null", "无结算价权限，显示为空");
                fildes.SetCalcField(3033, "null", "无结算价权限，显示为空");
                fildes.SetCalcField(9402, "null", "无结算价权限，显示为空");
                fildes.SetCalcField(9403, "null", "无结算价权限，显示为空");
                fildes.SetCalcField(9405, "null", "无结算价权限，显示为空");
            }
            // For most descriptive columns the text after the summary mode repeats the field's own
            // column. Bill type (3004) instead uses MAX(selltype_order) ahead of selltype, and
            // size (3023) uses MAX(size_showorder), so these follow a stored display order rather
            // than the text. The selltype_order column is only created in GetReportData.
            fildes.AddRange(new CustomReportFields[] {   
                new CustomReportFields(3001, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.None,"data_table.code", true, true, false),
                new CustomReportFields(3002, 0, "data_table.bill", "自编单号", 165, EnumFieldSummany.None,"data_table.bill", true, true, false),
                new CustomReportFields(3003, 0, "data_table.cz_code", "参照单号", 165, EnumFieldSummany.None,"data_table.cz_code", true, true, false),
                new CustomReportFields(3004, 0, "data_table.selltype", "单据类型", 80, EnumFieldSummany.None,"MAX(data_table.selltype_order),data_table.selltype", true, true, false),
                new CustomReportFields(3005, 0, "data_table.setdepotid", "发货地编号", 90, EnumFieldSummany.None,"data_table.setdepotid", true, true, false),
                new CustomReportFields(3006, 0, "data_table.setdepot_name", "发货地名称", 90, EnumFieldSummany.None,"data_table.setdepot_name", true, true, false),
                new CustomReportFields(3007, 0, "data_table.depotid", "收货地编号", 90, EnumFieldSummany.None,"data_table.depotid", true, true, false),
                new CustomReportFields(3008, 0, "data_table.depot_name", "收货地名称", 90, EnumFieldSummany.None,"data_table.depot_name", true, true, false),
                new CustomReportFields(3009, 0, "data_table.set_date", "通知日期", 80, EnumFieldSummany.None,"data_table.set_date", true, true, false),
                new CustomReportFields(3010, 0, "data_table.bill_commment", "单据备注", 119, EnumFieldSummany.None,"data_table.bill_commment", true, true, false),
                new CustomReportFields(3011, 0, "data_table.cr_name", "制单人", 70, EnumFieldSummany.None,"data_table.cr_name", true, true, false),
                new CustomReportFields(3012, 0, "data_table.cr_date", "制单日期", 80, EnumFieldSummany.None,"data_table.cr_date", true, true, false),
                new CustomReportFields(3013, 0, "data_table.chk_name", "审核人", 70, EnumFieldSummany.None,"data_table.chk_name", true, true, false),
                new CustomReportFields(3014, 0, "data_table.chk_date", "审核日期", 80, EnumFieldSummany.None,"data_table.chk_date", true, true, false),
                new CustomReportFields(3015, 0, "data_table.sure_name", "登账人", 70, EnumFieldSummany.None,"data_table.sure_name", true, true, false),
                new CustomReportFields(3016, 0, "data_table.sure_date", "登账日期", 80, EnumFieldSummany.None,"data_table.sure_date", true, true, false),
                new CustomReportFields(3017, 0, "data_table.clothingid", "款号", 80, EnumFieldSummany.None,"data_table.clothingid", true, true, false),
                new CustomReportFields(3018, 0, "data_table.styleid", "款式编码", 80, EnumFieldSummany.None,"data_table.styleid", true, true, false),
                new CustomReportFields(3019, 0, "data_table.style_name", "款式名称", 80, EnumFieldSummany.None,"data_table.style_name", true, true, false),
                new CustomReportFields(3020, 0, "data_table.style_help", "款式助记码", 90, EnumFieldSummany.None,"data_table.style_help", true, true, false),
                new CustomReportFields(3021, 0, "data_table.colorid", "颜色编号", 80, EnumFieldSummany.None,"data_table.colorid", true, true, false),
                new CustomReportFields(3022, 0, "data_table.colorname", "颜色名称", 80, EnumFieldSummany.None,"data_table.colorname", true, true, false),
                new CustomReportFields(3023, 0, "data_table.sizeid", "款式尺码", 80, EnumFieldSummany.None,"MAX(data_table.size_showorder)", true, true, false),
                new CustomReportFields(3024, 0, "data_table.nums", "通知数量", 80, EnumFieldSummany.Sums, "", false, false, true),
                new CustomReportFields(3026, 0, "data_table.j_price", "原价", 60, EnumFieldSummany.None,"", true, true, false),
                new CustomReportFields(3027, 0, "data_table.x_price", "现价", 60, EnumFieldSummany.None,"", true, true, false),
                new CustomReportFields(3031, 0, "data_table.jpsums", "原价金额", 80, EnumFieldSummany.Sums, "",false, false, true),
                new CustomReportFields(3032, 0, "data_table.xpsums", "现价金额", 80, EnumFieldSummany.Sums, "",false, false, true),
                new CustomReportFields(3034, 0, "data_table.st_xpsums", "款式现价金额", 100, EnumFieldSummany.Sums,"",false, false, true),
                new CustomReportFields(3035, 0, "data_table.st_jpsums", "款式原价金额", 100, EnumFieldSummany.Sums,"",false, false, true)
            });
            // The shared depot and style column sets come from BLPublicReportFields. The style set
            // receives byViewCost so its own cost columns follow the same permission, and the
            // second style set depends on the user type and the system parameters.
            fildes.AddRange(blPublicReportFields.GetDepotFields());
            fildes.AddRange(blPublicReportFields.GetStyleFields(byViewCost));
            fildes.AddRange(blPublicReportFields.GetDepotFields2());
            fildes.AddRange(blPublicReportFields.GetStyleFields2(base.self.UserType, base.self.SystemParams));
            // Receiving and shipping store attributes read from data_table. The shipping
            // settlement-party columns 9417 to 9426 read from base_setmerc_one, which exists only
            // as the alias of the SETMERCO temp table in GetReportData. Sales type (9428) orders
            // by salestype_order in the same way that bill type orders by selltype_order.
            fildes.AddRange(new CustomReportFields[] {   
                new CustomReportFields(9401, 0, "data_table.get_x_price", "收货现价", 80, EnumFieldSummany.None,""),
                new CustomReportFields(9404, 0, "data_table.get_xpsums", "收货现价金额", 100, EnumFieldSummany.Sums,"",false, false, true),
                new CustomReportFields(9406, 0, "data_table.getdepotst_area", "收货店铺地区", 100, EnumFieldSummany.None,"data_table.getdepotst_area"),
                new CustomReportFields(9407, 0, "data_table.getdepotst_level", "收货店铺等级", 100, EnumFieldSummany.None,"data_table.getdepotst_level"),
                new CustomReportFields(9408, 0, "data_table.getst_depotclassify", "收货店铺分级", 100, EnumFieldSummany.None,"data_table.getst_depotclassify"),
                new CustomReportFields(9409, 0, "data_table.getst_depotarea", "收货店铺分区", 100, EnumFieldSummany.None,"data_table.getst_depotarea"),
                new CustomReportFields(9410, 0, "data_table.getst_commissioner", "收货专员分区", 100, EnumFieldSummany.None,"data_table.getst_commissioner"),
                new CustomReportFields(9411, 0, "data_table.setdepotst_area", "发货店铺地区", 100, EnumFieldSummany.None,"data_table.setdepotst_area"),
                new CustomReportFields(9412, 0, "data_table.setdepotst_level", "发货店铺等级", 100, EnumFieldSummany.None,"data_table.setdepotst_level"),
                new CustomReportFields(9413, 0, "data_table.setst_depotclassify", "发货店铺分级", 100, EnumFieldSummany.None,"data_table.setst_depotclassify"),
                new CustomReportFields(9414, 0, "data_table.setst_depotarea", "发货店铺分区", 100, EnumFieldSummany.None,"data_table.setst_depotarea"),
                new CustomReportFields(9415, 0, "data_table.setst_commissioner", "发货专员分区", 100, EnumFieldSummany.None,"data_table.setst_commissioner"),
                new CustomReportFields(9416, 0, "data_table.fh_nums", "发货数量", 80, EnumFieldSummany.Sums, "",false, false, true),
                new CustomReportFields(9417, 0, "base_setmerc_one.onemer_merchantid", "发货结算方编号", 99, EnumFieldSummany.None,"base_setmerc_one.onemer_merchantid"),
                new CustomReportFields(9418, 0, "base_setmerc_one.onemer_merchant_s_name", "发货结算方名称", 99, EnumFieldSummany.None,"base_setmerc_one.onemer_merchant_s_name"),
                new CustomReportFields(9419, 0, "base_setmerc_one.onemer_merchant_helpid", "发货结算方助记码", 99, EnumFieldSummany.None,"base_setmerc_one.onemer_merchant_helpid"),
                new CustomReportFields(9420, 0, "base_setmerc_one.depot_st_province", "发货店铺省份", 60, EnumFieldSummany.None,"base_setmerc_one.depot_st_province"),
                new CustomReportFields(9421, 0, "base_setmerc_one.depot_st_city", "发货店铺城市", 60, EnumFieldSummany.None,"base_setmerc_one.depot_st_city"),
                new CustomReportFields(9422, 0, "base_setmerc_one.depot_st_district", "发货店铺区域", 60, EnumFieldSummany.None,"base_setmerc_one.depot_st_district"),
                new CustomReportFields(9423, 0, "base_setmerc_one.onemer_merchant_st_area", "一级发货结算方地区", 90, EnumFieldSummany.None,"base_setmerc_one.onemer_merchant_st_area"),
                new CustomReportFields(9424, 0, "base_setmerc_one.onemer_merchant_st_province", "一级发货结算方省   份", 90, EnumFieldSummany.None,"base_setmerc_one.onemer_merchant_st_province"),
                new CustomReportFields(9425, 0, "base_setmerc_one.onemer_merchant_st_city", "一级发货结算方城市", 90, EnumFieldSummany.None,"base_setmerc_one.onemer_merchant_st_city"),
                new CustomReportFields(9426, 0, "base_setmerc_one.onemer_merchant_st_district", "一级发货结算方区域", 90, EnumFieldSummany.None,"base_setmerc_one.onemer_merchant_st_district"),
                new CustomReportFields(9427, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.None,"data_table.oldclothing"),
                new CustomReportFields(9428, 0, "data_table.salestype", "销售类型", 120, EnumFieldSummany.None,"MAX(data_table.salestype_order),data_table.salestype")
            });
            // The whole list, masked entries included, is serialized to JSON and returned as Data.
            result.Data = JsonHelper.ModelToJson(fildes);
            return result;
        }

        /// <summary>
        /// 获取自定义报表数据
        /// </summary>
        [Cloud.Public.ApiAttr("report.custommoveplankq.data.get", "获取跨区调拨通知自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            // Data will carry an SQL FROM clause, not rows.
            CloudDataEntity result = new CloudDataEntity();
            // The report connection is disposed when the block ends, after all temp tables have
            // been filled and altered.
            using (DbReport dbReport = self.GetDbReport())
            {
                DAPublicReportFields daPublicReportFields = new DAPublicReportFields();
                DAMovePlanKQReport daMoveKPlanReport = new DAMovePlanKQReport();
                // The temp table names share the context's prefix and differ only by suffix: with
                // a prefix P the tables are P+STYLE, P+SETMERCO, P+GETMERCO and P+DATA. Every fill
                // receives the same request parameters.
                string tmp_style = base.self.GetTempTable + "STYLE";
                daPublicReportFields.Insertbase_style(dbReport, tmp_style, base.self.Params);
                string tmp_setmerco = base.self.GetTempTable + "SETMERCO";
                // The shipping and receiving settlement-party tables are filled by the same
                // routine with identical arguments, but into separate tables, so each can be
                // joined under its own alias and key.
                daPublicReportFields.Insertbase_merc_one(dbReport, tmp_setmerco, base.self.Params);
                string tmp_getmerco = base.self.GetTempTable + "GETMERCO";
                daPublicReportFields.Insertbase_merc_one(dbReport, tmp_getmerco, base.self.Params);
                string tmp_data = base.self.GetTempTable + "DATA";
                // The report rows go into the DATA table. The columns added below extend this
                // table, so it must be created first.
                daMoveKPlanReport.Insertdata_table(dbReport, tmp_data, base.self.Params);

                // This ALTER must run before UpdateMainShowOrder, which writes an order value for
                // each bill type into the new column. Without it, both that update and the
                // MAX(data_table.selltype_order) expression of field 3004 would name a missing
                // column. The empty anonymous object means the statement takes no SQL parameters.
                dbReport.Execute("ALTER TABLE " + tmp_data + " ADD selltype_order VARCHAR(50);", new { });
                daPublicReportFields.UpdateMainShowOrder(dbReport, tmp_data, "selltype_order", "selltype", 3002, "", "", base.self.Params);

                // The same two steps run for sales type, feeding the ordering expression of field
                // 9428.
                dbReport.Execute("ALTER TABLE " + tmp_data + " ADD salestype_order VARCHAR(50);", new { });
                daPublicReportFields.UpdateMainShowOrder(dbReport, tmp_data, "salestype_order", "salestype", 3010, "", "", base.self.Params);

                // Placeholders 0 to 3 become the DATA, STYLE, SETMERCO and GETMERCO tables,
                // aliased as data_table, base_style, base_setmerc_one and base_merc_one. Shipping
                // settlement rows join on setdepot_id and receiving ones on depot_id. Because
                // every join is inner, a data row whose style_id, setdepot_id or depot_id finds no
                // match is dropped from the report.
                result.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_setmerc_one on base_setmerc_one.id=data_table.setdepot_id
                  inner join {3} AS base_merc_one on base_merc_one.id=data_table.depot_id", tmp_data, tmp_style, tmp_setmerco, tmp_getmerco);
            }
            // Only the FROM text is returned; the selected columns come from the field expressions
            // built in GetFields.
            return result;
        }
    }
}
