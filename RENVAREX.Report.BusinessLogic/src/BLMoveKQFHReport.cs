/*
 * Serves two report API calls for cross-region transfer shipments: one lists the columns a client
 * may pick, the other stages the data those columns are read from. GetFields builds a
 * CustomReportFieldsArray in fixed batches, blanks cost or settlement-price columns when the
 * byviewcost or byviewprice flags are off, and returns the list as JSON. GetReportData fills
 * temporary tables, adds two sort-order columns, and returns only a SQL FROM clause that joins
 * them under fixed aliases. The two methods share no state; they are tied only by column and alias
 * names such as data_table and base_setmerc_one, so renaming one side needs the same change on the
 * other.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// Each public method below is exposed through its own ApiAttr key and returns its result in a
    /// CloudDataEntity.
    /// </summary>
    [ApiAttr("自定义报表调拨发货")]
    public class BLMoveKQFHReport : BaseBusiness
    {
        /// <summary>
        /// Holds no fields; everything a call needs is read through self when the call runs.
        /// </summary>
        public BLMoveKQFHReport()
        { }

        /// <summary>
        /// Rebuilds the catalog on every call because it depends on the caller's cost and price
        /// flags, user type and system parameters.
        /// </summary>
        [ApiAttr("report.custommovekqfh.fields.get", "获取跨区调拨发货自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            CloudDataEntity result = new CloudDataEntity();
            CustomReportFieldsArray fieldList = new CustomReportFieldsArray();
            BLPublicReportFields blPublicReportFields = new BLPublicReportFields();
            // When one of these two flags is false, the matching money columns stay in the list
            // but are given the calculation "null", so every column id in the catalog still
            // exists.
            DbObject dbObject = self.GetDbObject;
            bool byviewcost = dbObject.GetBoolean("byviewcost");
            bool byviewprice = dbObject.GetBoolean("byviewprice");
            // This first batch holds exactly the eleven columns that the permission checks below
            // may blank. Amount columns use 求和 (sum), unit prices use 按层级 and discounts use 按公式,
            // since adding up prices or discount rates across rows would give meaningless totals.
            fieldList.AddRange(new CustomReportFields[]{
                new CustomReportFields(3025, 0, "data_table.j_cost", "成本价", 60, EnumFieldSummany.按层级
            , "", false, false, true, "", "")
            ,new CustomReportFields(3030, 0, "data_table.jcsums", "成本金额", 60, EnumFieldSummany.求和
            , "", false, false, true, "", "")
            ,new CustomReportFields(3036, 0, "data_table.st_jcsums", "款式实际成本金额", 120, EnumFieldSummany.求和
            , "", false, false, true, "", "")
            ,new CustomReportFields(3042, 0, "data_table.st_h_cost", "款式计划成本价", 120, EnumFieldSummany.按层级
            , "", false, false, true, "", "")
            ,new CustomReportFields(3043, 0, "data_table.st_hcsums", "款式计划成本金额", 120, EnumFieldSummany.求和
            , "", false, false, true, "", "")
            ,new CustomReportFields(3028, 0, "data_table.s_price", "结算价", 60, EnumFieldSummany.按层级
            , "", false, false, true, "", "")
            ,new CustomReportFields(3029, 0, "data_table.discount", "折扣", 60, EnumFieldSummany.按公式
            , "", false, false, true, "", "")
            ,new CustomReportFields(3033, 0, "data_table.spsums", "结算金额", 60, EnumFieldSummany.求和
            , "", false, false, true, "", "")
            ,new CustomReportFields(3038, 0, "data_table.get_s_price", "收货方结算价", 100, EnumFieldSummany.按层级
            , "", false, false, true, "", "")
            ,new CustomReportFields(3039, 0, "data_table.get_discount", "收货方折扣", 90, EnumFieldSummany.按公式
            , "", false, false, true, "", "")
            ,new CustomReportFields(3040, 0, "data_table.getspsums", "收货方结算金额", 110, EnumFieldSummany.求和
            , "", false, false, true, "", "")
            });
            // These calls run after the first batch is added, so each id they name is already in
            // fieldList. The cost set is 3025, 3030, 3036, 3042 and 3043, and the third argument
            // is the reason text for the blank.
            if (!byviewcost)
            {
                fieldList.SetCalcField(3025, "null", "无成本价权限，显示为空");
                fieldList.SetCalcField(3030, "null", "无成本价权限，显示为空");
                fieldList.SetCalcField(3036, "null", "无成本价权限，显示为空");
                fieldList.SetCalcField(3042, "null", "无成本价权限，显示为空");
                fieldList.SetCalcField(3043, "null", "无成本价权限，显示为空");
            }

            // Settlement-price permission blanks the price, discount and amount columns for the
            // sender (3028, 3029, 3033) and the receiver (3038, 3039, 3040). The original- and
            // current-price columns in the next batch are never restricted.
            if (!byviewprice)
            {
                fieldList.SetCalcField(3028, "null", "无结算价权限，显示为空");
                fieldList.SetCalcField(3029, "null", "无结算价权限，显示为空");
                fieldList.SetCalcField(3033, "null", "无结算价权限，显示为空");
                fieldList.SetCalcField(3038, "null", "无结算价权限，显示为空");
                fieldList.SetCalcField(3039, "null", "无结算价权限，显示为空");
                fieldList.SetCalcField(3040, "null", "无结算价权限，显示为空");
            }

            // In this batch, descriptive columns repeat their own column as the expression after
            // the summary kind and set the first two flags, while quantity and price columns leave
            // that expression empty and set the third. Where text needs a custom order, the
            // expression puts an aggregate first: 3004 uses MAX(data_table.selltype_order) and
            // then data_table.selltype, which relies on the selltype_order column that
            // GetReportData adds. 3023 shows sizeid but uses MAX(data_table.size_showorder).
            fieldList.AddRange(new CustomReportFields[]
            {
                    new CustomReportFields(3001, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.按层级
            , "data_table.code", true, true, false, "", "")
            , new CustomReportFields(3002, 0, "data_table.bill", "自编单号", 165, EnumFieldSummany.按层级
            , "data_table.bill", true, true, false, "", "")
            , new CustomReportFields(3003, 0, "data_table.cz_code", "参照单号", 165, EnumFieldSummany.按层级
            , "data_table.cz_code", true, true, false, "", "")
            , new CustomReportFields(3004, 0, "data_table.selltype", "单据类型", 80, EnumFieldSummany.按层级
            , "MAX(data_table.selltype_order),data_table.selltype", true, true, false, "", "")
            , new CustomReportFields(3005, 0, "data_table.setdepotid", "发货地编号", 90, EnumFieldSummany.按层级
            , "data_table.setdepotid", true, true, false, "", "")
            , new CustomReportFields(3006, 0, "data_table.setdepot_name", "发货地名称", 90, EnumFieldSummany.按层级
            , "data_table.setdepot_name", true, true, false, "", "")
            , new CustomReportFields(3007, 0, "data_table.depotid", "收货地编号", 90, EnumFieldSummany.按层级
            , "data_table.depotid", true, true, false, "", "")
            , new CustomReportFields(3008, 0, "data_table.depot_name", "收货地名称", 90, EnumFieldSummany.按层级
            , "data_table.depot_name", true, true, false, "", "")
            , new CustomReportFields(3009, 0, "data_table.set_date", "调拨日期", 80, EnumFieldSummany.按层级
            , "data_table.set_date", true, true, false, "", "")
            , new CustomReportFields(3010, 0, "data_table.bill_commment", "单据备注", 119, EnumFieldSummany.按层级
            , "data_table.bill_commment", true, true, false, "", "")
            , new CustomReportFields(3011, 0, "data_table.cr_name", "制单人", 70, EnumFieldSummany.按层级
            , "data_table.cr_name", true, true, false, "", "")
            , new CustomReportFields(3012, 0, "data_table.cr_date", "制单日期", 80, EnumFieldSummany.按层级
            , "data_table.cr_date", true, true, false, "", "")
            , new CustomReportFields(3013, 0, "data_table.chk_name", "审核人", 70, EnumFieldSummany.按层级
            , "data_table.chk_name", true, true, false, "", "")
            , new CustomReportFields(3014, 0, "data_table.chk_date", "审核日期", 80, EnumFieldSummany.按层级
            , "data_table.chk_date", true, true, false, "", "")
            , new CustomReportFields(3015, 0, "data_table.sure_name", "登账人", 70, EnumFieldSummany.按层级
            , "data_table.sure_name", true, true, false, "", "")
            , new CustomReportFields(3016, 0, "data_table.sure_date", "登账日期", 80, EnumFieldSummany.按层级
            , "data_table.sure_date", true, true, false, "", "")
            , new CustomReportFields(3017, 0, "data_table.clothingid", "款号", 80, EnumFieldSummany.按层级
            , "data_table.clothingid", true, true, false, "", "")
            , new CustomReportFields(3018, 0, "data_table.styleid", "款式编码", 80, EnumFieldSummany.按层级
            , "data_table.styleid", true, true, false, "", "")
            , new CustomReportFields(3019, 0, "data_table.style_name", "款式名称", 80, EnumFieldSummany.按层级
            , "data_table.style_name", true, true, false, "", "")
            , new CustomReportFields(3020, 0, "data_table.style_help", "款式助记码", 90, EnumFieldSummany.按层级
            , "data_table.style_help", true, true, false, "", "")
            , new CustomReportFields(3021, 0, "data_table.colorid", "颜色编号", 80, EnumFieldSummany.按层级
            , "data_table.colorid", true, true, false, "", "")
            , new CustomReportFields(3022, 0, "data_table.colorname", "颜色名称", 80, EnumFieldSummany.按层级
            , "data_table.colorname", true, true, false, "", "")
            , new CustomReportFields(3023, 0, "data_table.sizeid", "款式尺码", 80, EnumFieldSummany.按层级
            , "MAX(data_table.size_showorder)", true, true, false, "", "")
            , new CustomReportFields(3024, 0, "data_table.nums", "调拨数量", 80, EnumFieldSummany.求和
            , "", false, false, true, "", "")
            , new CustomReportFields(3026, 0, "data_table.j_price", "原价", 60, EnumFieldSummany.按层级
            , "", false, false, true, "", "")
            , new CustomReportFields(3027, 0, "data_table.x_price", "现价", 60, EnumFieldSummany.按层级
            , "", false, false, true, "", "")
            , new CustomReportFields(3031, 0, "data_table.jpsums", "原价金额", 80, EnumFieldSummany.求和
            , "", false, false, true, "", "")
            , new CustomReportFields(3032, 0, "data_table.xpsums", "现价金额", 80, EnumFieldSummany.求和
            , "", false, false, true, "", "")
            , new CustomReportFields(3034, 0, "data_table.st_xpsums", "款式现价金额", 100, EnumFieldSummany.求和
            , "", false, false, true, "", "")
            , new CustomReportFields(3035, 0, "data_table.st_jpsums", "款式原价金额", 100, EnumFieldSummany.求和
            , "", false, false, true, "", "")
            , new CustomReportFields(3037, 0, "data_table.get_x_price", "收货方现价", 90, EnumFieldSummany.按层级
            , "", false, false, true, "", "")
            , new CustomReportFields(3041, 0, "data_table.getxpsums", "收货方现价金额", 110, EnumFieldSummany.求和
            , "", false, false, true, "", "")
            });

            // The shared depot and style field sets are appended after the fixed columns.
            // GetStyleFields receives byviewcost so that its cost columns follow the same
            // permission, and GetStyleFields2 varies with self.UserType and self.SystemParams.
            fieldList.AddRange(blPublicReportFields.GetDepotFields());
            fieldList.AddRange(blPublicReportFields.GetStyleFields(byviewcost));
            fieldList.AddRange(blPublicReportFields.GetDepotFields2());
            fieldList.AddRange(blPublicReportFields.GetStyleFields2(self.UserType, self.SystemParams));
            // These receiver-side audit columns, with store classification columns for the
            // receiver (9408–9412) and the sender (9413–9417), all read from data_table.
            fieldList.AddRange(new CustomReportFields[]
            {
                    new CustomReportFields(9401, 0, "data_table.getcr_name", "收货制单人", 80, EnumFieldSummany.按层级
            , "data_table.getcr_name", true, true, false, "", "")
            , new CustomReportFields(9402, 0, "data_table.getcr_date", "收货制单日期", 100, EnumFieldSummany.按层级
            , "data_table.getcr_date", true, true, false, "", "")
            , new CustomReportFields(9403, 0, "data_table.getchk_name", "收货审核人", 80, EnumFieldSummany.按层级
            , "data_table.getchk_name", true, true, false, "", "")
            , new CustomReportFields(9405, 0, "data_table.getchk_date", "收货审核日期", 100, EnumFieldSummany.按层级
            , "data_table.getchk_date", true, true, false, "", "")
            , new CustomReportFields(9406, 0, "data_table.getsure_name", "收货登账人", 80, EnumFieldSummany.按层级
            , "data_table.getsure_name", true, true, false, "", "")
            , new CustomReportFields(9407, 0, "data_table.getsure_date", "收货登账日期", 100, EnumFieldSummany.按层级
            , "data_table.getsure_date", true, true, false, "", "")
            
            , new CustomReportFields(9408, 0, "data_table.getdepotst_area", "收货店铺地区", 100, EnumFieldSummany.按层级
            , "data_table.getdepotst_area", true, true, false, "", "")
            , new CustomReportFields(9409, 0, "data_table.getdepotst_level", "收货店铺等级", 100, EnumFieldSummany.按层级
            , "data_table.getdepotst_level", true, true, false, "", "")
            , new CustomReportFields(9410, 0, "data_table.getst_depotclassify", "收货店铺分级", 100, EnumFieldSummany.按层级
            , "data_table.getst_depotclassify", true, true, false, "", "")
            , new CustomReportFields(9411, 0, "data_table.getst_depotarea", "收货店铺分区", 100, EnumFieldSummany.按层级
            , "data_table.getst_depotarea", true, true, false, "", "")
            , new CustomReportFields(9412, 0, "data_table.getst_commissioner", "收货专员分区", 100, EnumFieldSummany.按层级
            , "data_table.getst_commissioner", true, true, false, "", "")
            
            , new CustomReportFields(9413, 0, "data_table.setdepotst_area", "发货店铺地区", 100, EnumFieldSummany.按层级
            , "data_table.setdepotst_area", true, true, false, "", "")
            , new CustomReportFields(9414, 0, "data_table.setdepotst_level", "发货店铺等级", 100, EnumFieldSummany.按层级
            , "data_table.setdepotst_level", true, true, false, "", "")
            , new CustomReportFields(9415, 0, "data_table.setst_depotclassify", "发货店铺分级", 100, EnumFieldSummany.按层级
            , "data_table.setst_depotclassify", true, true, false, "", "")
            , new CustomReportFields(9416, 0, "data_table.setst_depotarea", "发货店铺分区", 100, EnumFieldSummany.按层级
            , "data_table.setst_depotarea", true, true, false, "", "")
            , new CustomReportFields(9417, 0, "data_table.setst_commissioner", "发货专员分区", 100, EnumFieldSummany.按层级
            , "data_table.setst_commissioner", true, true, false, "", "")
            });
            // The 999xxx fields mix data_table columns with base_setmerc_one columns. The
            // base_setmerc_one columns exist only through the join on data_table.setdepot_id in
            // GetReportData. 999014 uses the same aggregate-first ordering as 3004, backed by the
            // salestype_order column.
            fieldList.AddRange(new CustomReportFields[]
            {
                new CustomReportFields(999001, 0, "data_table.getselltype", "调入类型", 80, EnumFieldSummany.按层级
            , "data_table.getselltype", true, true, false, "", ""),
                new CustomReportFields(999002, 0, "base_setmerc_one.onemer_merchantid", "发货结算方编号", 99, EnumFieldSummany.按层级
            , "base_setmerc_one.onemer_merchantid", true, true, false, "", ""),
                new CustomReportFields(999003, 0, "base_setmerc_one.onemer_merchant_s_name", "发货结算方名称", 99, EnumFieldSummany.按层级
            , "base_setmerc_one.onemer_merchant_s_name", true, true, false, "", ""),
                new CustomReportFields(999004, 0, "base_setmerc_one.onemer_merchant_helpid", "发货结算方助记码", 99, EnumFieldSummany.按层级
            , "base_setmerc_one.onemer_merchant_helpid", true, true, false, "", ""),
                new CustomReportFields(999005, 0, "base_setmerc_one.depot_st_area", "发货店铺地区", 60, EnumFieldSummany.按层级
            , "base_setmerc_one.depot_st_area", true, true, false, "", ""),
                new CustomReportFields(999006, 0, "base_setmerc_one.depot_st_province", "发货店铺省份", 60, EnumFieldSummany.按层级
            , "base_setmerc_one.depot_st_province", true, true, false, "", ""),
                new CustomReportFields(999007, 0, "base_setmerc_one.depot_st_city", "发货店铺城市", 60, EnumFieldSummany.按层级
            , "base_setmerc_one.depot_st_city", true, true, false, "", ""),
                new CustomReportFields(999008, 0, "base_setmerc_one.depot_st_district", "发货店铺区域", 60, EnumFieldSummany.按层级
            , "base_setmerc_one.depot_st_district", true, true, false, "", ""),
                new CustomReportFields(999009, 0, "base_setmerc_one.onemer_merchant_st_area", "一级发货结算方地区", 90, EnumFieldSummany.按层级
            , "base_setmerc_one.onemer_merchant_st_area", true, true, false, "", ""),
                new CustomReportFields(999010, 0, "base_setmerc_one.onemer_merchant_st_province", "一级发货结算方省   份", 90, EnumFieldSummany.按层级
            , "base_setmerc_one.onemer_merchant_st_province", true, true, false, "", ""),
                new CustomReportFields(999011, 0, "base_setmerc_one.onemer_merchant_st_city", "一级发货结算方城市", 90, EnumFieldSummany.按层级
            , "base_setmerc_one.onemer_merchant_st_city", true, true, false, "", ""),
                new CustomReportFields(999012, 0, "base_setmerc_one.onemer_merchant_st_district", "一级发货结算方区域", 90, EnumFieldSummany.按层级
            , "base_setmerc_one.onemer_merchant_st_district", true, true, false, "", ""),
                new CustomReportFields(999013, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.按层级
            , "data_table.oldclothing", true, true, false, "", ""),
                new CustomReportFields(999014, 0, "data_table.salestype", "销售类型", 120, EnumFieldSummany.按层级
            , "MAX(data_table.salestype_order),data_table.salestype", true, true, false, "", ""),
                new CustomReportFields(999015, 0, "data_table.exp_number", "快递单号", 120, EnumFieldSummany.按层级
            , "data_table.exp_number", true, true, false, "", "")

            });

            // The client receives field definitions here, not report rows.
            result.Data = JsonHelper.ModelToJson(fieldList);
            return result;
        }

        /// <summary>
        /// Returns no rows. It stages the report data in temporary tables and puts into result.Data
        /// the FROM clause that the field expressions from GetFields are written against.
        /// </summary>
        [ApiAttr("report.custommovekqfh.data.get", "获取跨区调拨发货自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity result = new CloudDataEntity();
            // All table work runs on this one DbReport, which the using block disposes when the
            // method returns.
            using (DbReport db = self.GetDbReport())
            {
                DAPublicReportFields daPublicReportFields = new DAPublicReportFields();
                DAMoveKQFHReport daReport = new DAMoveKQFHReport();
                // Each table name is the prefix from self.GetTempTable plus a fixed suffix. The
                // same name is used for filling and in the returned FROM clause, so the suffixes
                // and the string.Format placeholders must stay in step.
                string tabel_style = self.GetTempTable + "STYLE";
                daPublicReportFields.Insertbase_style(db, tabel_style, self.Params);
                // The sender and receiver lookup tables are filled by the same Insertbase_merc_one
                // call with the same self.Params, and only the table name differs. The join below
                // decides which side each one serves: SETMERCO through data_table.setdepot_id and
                // GETMERCO through data_table.depot_id.
                string tabel_setdepot = self.GetTempTable + "SETMERCO";
                daPublicReportFields.Insertbase_merc_one(db, tabel_setdepot, self.Params);
                string tabel_depot = self.GetTempTable + "GETMERCO";
                daPublicReportFields.Insertbase_merc_one(db, tabel_depot, self.Params);
                // The fact rows go into the DATA table. Its style_id, setdepot_id and depot_id
                // columns are what the three joins match on.
                string tabel_data = self.GetTempTable + "DATA";
                daReport.Insertdata_table(db, tabel_data, self.Params);

                // The column must exist before UpdateMainShowOrder runs, because that call is
                // given selltype_order as its target column and selltype as its source. Field 3004
                // then orders by MAX(data_table.selltype_order).
                db.Execute("ALTER TABLE " + tabel_data + " ADD selltype_order VARCHAR(50);", new { });
                daPublicReportFields.UpdateMainShowOrder(db, tabel_data, "selltype_order", "selltype", 3002, "", "", self.Params);

                // This is the same two-step pattern for salestype: add the VARCHAR(50) column
                // first, then fill it. Field 999014 depends on it.
                db.Execute("ALTER TABLE " + tabel_data + " ADD salestype_order VARCHAR(50);", new { });
                daPublicReportFields.UpdateMainShowOrder(db, tabel_data, "salestype_order", "salestype", 3010, "", "", self.Params);

                // The table names are concatenated straight into SQL text, and the aliases here
                // are the prefixes that the field expressions use. All three joins are inner, so a
                // data row whose style_id, setdepot_id or depot_id has no match in its lookup
                // table drops out of the report.
                result.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_setmerc_one on base_setmerc_one.id=data_table.setdepot_id
                  inner join {3} AS base_merc_one on base_merc_one.id=data_table.depot_id",
                    tabel_data, tabel_style, tabel_setdepot, tabel_depot);

            }
            // At this point result.Data holds only FROM-clause text; the method never reads any
            // report rows itself.
            return result;
        }
    }
}
