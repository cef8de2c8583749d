/*
 * Builds a custom report of returned-goods shipments in two steps: one method lists the columns,
 * the other prepares the tables they are read from. GetFields collects column definitions in
 * display order, blanks cost and settlement columns when the current user lacks the matching
 * permission, then appends the shared organisation and style sets and the extra columns, and
 * returns everything as JSON. GetReportData fills style, organisation and data temporary tables
 * from the request parameters and adds sort-order columns to the data table. It then returns a
 * FROM clause whose aliases match the table prefixes in the field names, so each column's
 * expression can run against it. The two calls share no state inside this class; they are tied
 * only by the column names and aliases they both use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// API entry point for the returned-goods shipment custom report: one call lists the columns,
    /// the other builds the data source they are read from.
    /// </summary>
    [ApiAttr("自定义报表退货发货")]
    public class BLOutIndentFHReport : BaseBusiness
    {
        /// <summary>
        /// Returns every column the report can show, as JSON. The order of the AddRange calls is
        /// the order the columns are offered in.
        /// </summary>
        [ApiAttr("report.customoutindentfh.fields.get", "获取退货发货自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            // The result's Data is set once, at the end, to the serialized column list; nothing is
            // returned before that.
            CloudDataEntity aReturn = new CloudDataEntity();

            // Collects every column in the order AddRange is called, and that order is kept
            // through to the JSON output.
            CustomReportFieldsArray aFields = new CustomReportFieldsArray(); 

            // Supplies the shared depot and style column sets appended after the report's own
            // columns.
            BLPublicReportFields blFields = new BLPublicReportFields(); 
            //当前用户成本价查看权限
            bool bViewCost = base.self.GetDbObject.GetBoolean("byviewcost");
            // Both flags come from the current user's record. bViewCost is also passed to
            // GetStyleFields, so the shared style set can react to the same cost permission.
            bool bViewPrice = base.self.GetDbObject.GetBoolean("byviewprice");

            //按接口可获得字段先录入显示顺序
            aFields.AddRange( new CustomReportFields[] { 
                new CustomReportFields(3025, 0, "data_table.j_cost", "成本价", 60, EnumFieldSummany.Count, "", false,false, true,"",""),
                new CustomReportFields(3030, 0, "data_table.jcsums", "成本金额", 60, EnumFieldSummany.Sum, "", false,false, true,"",""),
                new CustomReportFields(3036, 0, "data_table.st_jcsums", "款式实际成本金额", 80, EnumFieldSummany.Sum, "", false,false, true,"",""),
                new CustomReportFields(3037, 0, "data_table.st_h_cost", "款式计划成本价", 120, EnumFieldSummany.Count, "", false,false, true,"",""),
                new CustomReportFields(3038, 0, "data_table.st_hcsums", "款式计划成本金额", 120, EnumFieldSummany.Sum, "", false,false, true,"",""),

                new CustomReportFields(3028, 0, "data_table.s_price", "结算价", 60, EnumFieldSummany.Count, "", false,false, true,"",""),
                new CustomReportFields(3029, 0, "data_table.discount", "折扣", 60, EnumFieldSummany.None, "", false,false, true,"",""),
                new CustomReportFields(3033, 0, "data_table.spsums", "结算金额", 60, EnumFieldSummany.Sum, "", false,false, true,"","")
            });

            //设置计算字段无权限屏蔽
            if (!bViewCost)
            {
                // Without cost permission the five cost columns (3025, 3030, 3036 to 3038) are
                // replaced by a null expression. The columns stay listed but always show empty.
                aFields.SetCalcField(3025, "null", "无成本价权限，显示为空");
                // These calls come after the first AddRange, which is the one that adds the ids
                // 3025 to 3038 they refer to. For example, a user with byviewcost false and
                // byviewprice true gets the five cost columns blanked while the settlement columns
                // keep their real expressions.
                aFields.SetCalcField(3030, "null", "无成本价权限，显示为空");
                // Same null replacement for the style actual cost amount column.
                aFields.SetCalcField(3036, "null", "无成本价权限，显示为空");
                // Same null replacement for the style planned cost price column.
                aFields.SetCalcField(3037, "null", "无成本价权限，显示为空");
                // Same null replacement for the style planned cost amount column, the last of the
                // five cost ids.
                aFields.SetCalcField(3038, "null", "无成本价权限，显示为空");
            }

            // Discount (3029) is blanked together with the settlement price and amount, not on its
            // own permission.
            if (!bViewPrice)
            {
                // The three price ids also come from the first AddRange, so this block has to stay
                // after it.
                aFields.SetCalcField(3028, "null", "无结算价权限，显示为空");
                // Discount is blanked with the same message as the settlement price.
                aFields.SetCalcField(3029, "null", "无结算价权限，显示为空");
                // Settlement amount is the third and last column hidden by the price permission.
                aFields.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }

            //按接口可获得字段先录入显示顺序
            aFields.AddRange(new CustomReportFields[] { 
                new CustomReportFields(3001, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.Count, "data_table.code", true,true, false,"",""), 
                new CustomReportFields(3002, 0, "data_table.bill", "自编单号", 165, EnumFieldSummany.Count, "data_table.bill", true,true, false,"",""), 
                new CustomReportFields(3003, 0, "data_table.cz_code", "参照单号", 165, EnumFieldSummany.Count, "data_table.cz_code", true,true, false,"",""), 
                new CustomReportFields(3004, 0, "data_table.selltype", "单据类型", 80, EnumFieldSummany.Count, "MAX(data_table.selltype_order),data_table.selltype", true, true, false,"",""), 
                new CustomReportFields(3005, 0, "data_table.setdepotid", "退货仓店编号", 100, EnumFieldSummany.Count, "data_table.setdepotid", true,true, false,"",""), 
                new CustomReportFields(3006, 0, "data_table.setdepot_name", "退货仓店名称", 100, EnumFieldSummany.Count, "data_table.setdepot_name", true,true, false,"",""), 
                new CustomReportFields(3007, 0, "data_table.depotid", "收货地编号", 90, EnumFieldSummany.Count, "data_table.depotid", true,true, false,"",""), 
                new CustomReportFields(3008, 0, "data_table.depot_name", "收货地名称", 90, EnumFieldSummany.Count, "data_table.depot_name", true,true, false,"",""), 
                new CustomReportFields(3009, 0, "data_table.set_date", "退货日期", 80, EnumFieldSummany.Count, "data_table.set_date", true,true, false,"",""),  
                new CustomReportFields(3010, 0, "data_table.bill_commment", "单据备注", 119, EnumFieldSummany.Count, "data_table.bill_commment", true,true, false,"",""), 
                new CustomReportFields(3011, 0, "data_table.cr_name", "制单人", 70, EnumFieldSummany.Count, "data_table.cr_name", true,true, false,"",""), 
                new CustomReportFields(3012, 0, "data_table.cr_date", "制单日期", 80, EnumFieldSummany.Count, "data_table.cr_date", true,true, false,"",""), 
                new CustomReportFields(3013, 0, "data_table.chk_name", "审核人", 70, EnumFieldSummany.Count, "data_table.chk_name", true,true, false,"",""), 
                new CustomReportFields(3014, 0, "data_table.chk_date", "审核日期", 80, EnumFieldSummany.Count, "data_table.chk_date", true,true, false,"",""), 
                new CustomReportFields(3015, 0, "data_table.sure_name", "登账人", 70, EnumFieldSummany.Count, "data_table.sure_name", true,true, false,"",""), 
                new CustomReportFields(3016, 0, "data_table.sure_date", "登账日期", 80, EnumFieldSummany.Count, "data_table.sure_date", true,true, false,"",""), 
                new CustomReportFields(3017, 0, "data_table.clothingid", "款号", 80, EnumFieldSummany.Count, "data_table.clothingid", true,true, false,"",""), 
                new CustomReportFields(3018, 0, "data_table.styleid", "款式编码", 80, EnumFieldSummany.Count, "data_table.styleid", true,true, false,"",""), 
                new CustomReportFields(3019, 0, "data_table.style_name", "款式名称", 80, EnumFieldSummany.Count, "data_table.style_name", true,true, false,"",""), 
                new CustomReportFields(3020, 0, "data_table.style_help", "款式助记码", 90, EnumFieldSummany.Count, "data_table.style_help", true,true, false,"",""), 
                new CustomReportFields(3021, 0, "data_table.colorid", "颜色编号", 80, EnumFieldSummany.Count, "data_table.colorid", true,true, false,"",""), 
                new CustomReportFields(3022, 0, "data_table.colorname", "颜色名称", 80, EnumFieldSummany.Count, "data_table.colorname", true,true, false,"",""), 
                new CustomReportFields(3023, 0, "data_table.sizeid", "款式尺码", 80, EnumFieldSummany.Count, "MAX(data_table.size_showorder)", true,true, false,"",""), 
                new CustomReportFields(3024, 0, "data_table.nums", "退货数量", 80, EnumFieldSummany.Sum, "", false,false, true,"",""), 
                new CustomReportFields(3026, 0, "data_table.j_price", "原价", 60, EnumFieldSummany.Count, "", false,false, true,"",""), 
                new CustomReportFields(3027, 0, "data_table.x_price", "现价", 60, EnumFieldSummany.Count, "", false,false, true,"",""), 
                new CustomReportFields(3031, 0, "data_table.jpsums", "原价金额", 80, EnumFieldSummany.Sum, "", false,false, true,"",""), 
                new CustomReportFields(3032, 0, "data_table.xpsums", "现价金额", 80, EnumFieldSummany.Sum, "", false,false, true,"",""),
                new CustomReportFields(3034, 0, "data_table.st_xpsums", "款式现价金额", 100, EnumFieldSummany.Sum, "", false,false, true,"",""),
                new CustomReportFields(3035, 0, "data_table.st_jpsums", "款式原价金额", 100, EnumFieldSummany.Sum, "", false,false, true,"","")
            });

            // Shared organisation and style column sets follow the report's own columns. Their ids
            // have to stay clear of the 3001 to 3038 and 999001 to 999023 ranges used here.
            aFields.AddRange(blFields.GetDepotFields());

            //商品信息
            aFields.AddRange(blFields.GetStyleFields(bViewCost));

            // The second depot set is added between the two style sets, so it appears after the
            // first style columns in the list.
            aFields.AddRange(blFields.GetDepotFields2());

            // The second style set depends on the user type and system parameters, so its columns
            // can differ between users.
            aFields.AddRange(blFields.GetStyleFields2(base.self.UserType, base.self.SystemParams));

            //计算字段单独append
            aFields.AddRange( new CustomReportFields[] { 
                new CustomReportFields(999001, 0, "data_table.tfsureyear", "退货发货年份", 100, EnumFieldSummany.Count, "data_table.tfsureyear", true,true, false,"",""), 
                new CustomReportFields(999002, 0, "data_table.tfsuremonth", "退货发货月份", 100, EnumFieldSummany.Count, "data_table.tfsuremonth", true,true, false,"",""), 
                new CustomReportFields(999003, 0, "data_table.tfsureday", "退货发货天", 100, EnumFieldSummany.Count, "data_table.tfsureday", true,true, false,"",""), 
                new CustomReportFields(999004, 0, "data_table.salestype", "销售类型", 120, EnumFieldSummany.Count, "MAX(data_table.salestype_order),data_table.salestype", true, true, false,"",""), 
                new CustomReportFields(999005, 0, "data_table.style_comment", "单据款式备注", 120, EnumFieldSummany.Count, "data_table.style_comment", true,true, false,"",""), 
                
                new CustomReportFields(999006, 0, "data_table.getdepotst_area", "收货店铺地区", 100, EnumFieldSummany.Count, "data_table.getdepotst_area", true, true, false, "", ""),
                new CustomReportFields(999007, 0, "data_table.getdepotst_level", "收货店铺等级", 100, EnumFieldSummany.Count, "data_table.getdepotst_level", true, true, false, "", ""),
                new CustomReportFields(999008, 0, "data_table.getst_depotclassify", "收货店铺分级", 100, EnumFieldSummany.Count, "data_table.getst_depotclassify", true, true, false, "", ""),
                new CustomReportFields(999009, 0, "data_table.getst_depotarea", "收货店铺分区", 100, EnumFieldSummany.Count, "data_table.getst_depotarea", true, true, false, "", ""),
                new CustomReportFields(999010, 0, "data_table.getst_commissioner", "收货专员分区", 100, EnumFieldSummany.Count, "data_table.getst_commissioner", true, true, false, "", ""),
                new CustomReportFields(999011, 0, "data_table.setdepotst_area", "发货店铺地区", 100, EnumFieldSummany.Count, "data_table.setdepotst_area", true, true, false, "", ""),
                new CustomReportFields(999012, 0, "data_table.setdepotst_level", "发货店铺等级", 100, EnumFieldSummany.Count, "data_table.setdepotst_level", true, true, false, "", ""),
                new CustomReportFields(999013, 0, "data_table.setst_depotclassify", "发货店铺分级", 100, EnumFieldSummany.Count, "data_table.setst_depotclassify", true, true, false, "", ""),
                new CustomReportFields(999014, 0, "data_table.setst_depotarea", "发货店铺分区", 100, EnumFieldSummany.Count, "data_table.setst_depotarea", true, true, false, "", ""),
                new CustomReportFields(999015, 0, "data_table.setst_commissioner", "发货专员分区", 100, EnumFieldSummany.Count, "data_table.setst_commissioner", true, true, false, "", ""),

                new CustomReportFields(999016, 0, "data_table.getst_mchclassfy", "收货结算方分级", 100, EnumFieldSummany.Count, "data_table.getst_mchclassfy", true, true, false, "", ""),
                new CustomReportFields(999017, 0, "data_table.getst_mcharea", "收货结算方分区", 100, EnumFieldSummany.Count, "data_table.getst_mcharea", true, true, false, "", ""),
                new CustomReportFields(999018, 0, "data_table.getst_mchcommissioner", "收货结算方专员", 100, EnumFieldSummany.Count, "data_table.getst_mchcommissioner", true, true, false, "", ""),
                new CustomReportFields(999019, 0, "data_table.setst_mchclassfy", "发货结算方分级", 100, EnumFieldSummany.Count, "data_table.setst_mchclassfy", true, true, false, "", ""),
                new CustomReportFields(999020, 0, "data_table.setst_mcharea", "发货结算方分区", 100, EnumFieldSummany.Count, "data_table.setst_mcharea", true, true, false, "", ""),
                new CustomReportFields(999021, 0, "data_table.setst_mchcommissioner", "发货结算方专员", 100, EnumFieldSummany.Count, "data_table.setst_mchcommissioner", true, true, false, "", ""),
                new CustomReportFields(999022, 0, "base_merc_one.m_type", "机构类别", 100, EnumFieldSummany.Count, "base_merc_one.m_type", true, true, false, "", ""),
                new CustomReportFields(999023, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.Count, "data_table.oldclothing", true, true, false, "", ""), 
            });

            // The whole list is serialized in the order it was added. That means the
            // permission-controlled cost and price columns come first, followed by the id 3001 to
            // 3035 columns, the shared sets, and finally the 999001 to 999023 columns.
            aReturn.Data = JsonHelper.ModelToJson(aFields);
            // Returned with only Data set; no failure path is shown here.
            return aReturn;
        }

        /// <summary>
        /// Fills three temporary tables for this request and returns the FROM clause that the
        /// selected column expressions are run against.
        /// </summary>
        [ApiAttr("report.customoutindentfh.data.get", "获取退货发货自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            // Data here ends up as SQL text for a FROM clause, not as rows. The caller combines it
            // with the chosen column expressions.
            CloudDataEntity aReturn = new CloudDataEntity();
            // All three temporary tables are created and altered through this one connection. The
            // ALTER and UPDATE steps run in the same session as the inserts that created the
            // tables.
            using (DbReport db = (DbReport)base.self.GetDbReport())
            {
                // Fills the shared style and organisation tables and the show-order columns.
                DAPublicReportFields daField = new DAPublicReportFields();
                // Fills the report-specific data table.
                DAOutIndentFHReport daReport = new DAOutIndentFHReport();

                //创建款式临时表
                string sStyleTempTable = base.self.GetTempTable + "STYLE";
                // Style and organisation tables are filled from the same request parameters as the
                // data table, so the joins below only see rows inside that filter.
                daField.Insertbase_style(db, sStyleTempTable, base.self.Params);

                //创建机构临时表
                string sMercoTempTable = base.self.GetTempTable + "MERCO";
                // This table is joined on data_table.setdepot_id, so it describes the returning
                // (shipping) organisation. The base_merc_one.m_type column (999022) in GetFields
                // reads from it.
                daField.Insertbase_merc_one(db, sMercoTempTable, base.self.Params);

                //创建数据临时表
                string sDataTempTable = base.self.GetTempTable + "DATA";
                // The data table must exist before the ALTER statements below add columns to it.
                daReport.Insertdata_table(db, sDataTempTable, base.self.Params);

                //单据类型 
                db.Execute("ALTER TABLE " + sDataTempTable + " ADD selltype_order VARCHAR(50);");
                // Fills selltype_order from selltype and passes 3004, the same id the
                // document-type column has in GetFields. That column's group expression,
                // MAX(data_table.selltype_order),data_table.selltype, depends on this column
                // existing.
                daField.UpdateMainShowOrder(db, sDataTempTable, "selltype_order", "selltype", 3004, "", "", base.self.Params);

                //销售类型 
                db.Execute("ALTER TABLE " + sDataTempTable + " ADD salestype_order VARCHAR(50);");
                // Fills salestype_order from salestype. Column 999004's group expression,
                // MAX(data_table.salestype_order),data_table.salestype, reads this column, so the
                // ALTER must run before the FROM clause is used.
                daField.UpdateMainShowOrder(db, sDataTempTable, "salestype_order", "salestype", 3010, "", "", base.self.Params);

                // The aliases data_table, base_style and base_merc_one must match the prefixes
                // used in the field names of GetFields. Because these are inner joins, data rows
                // with no matching style or no matching shipping organisation are dropped from the
                // report.
                aReturn.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.setdepot_id",
                    sDataTempTable, sStyleTempTable, sMercoTempTable);
            }

            // Table names are the request's temporary-table prefix plus a fixed suffix. For
            // example, a prefix P gives PSTYLE, PMERCO and PDATA, and those names are inserted
            // into the FROM clause in that order as {1}, {2} and {0}.
            return aReturn;
        }
    }
}
