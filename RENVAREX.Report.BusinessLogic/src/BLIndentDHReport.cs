/*
 * Builds the order-demand custom report in two steps: one method returns the list of columns a
 * user may pick, as JSON, and the other fills the report's working tables and returns the FROM
 * clause those columns are read against. The two halves share the aliases data_table, base_style
 * and base_merc_one, so a field expression such as data_table.nums only resolves inside the text
 * GetReportData returns. The caller's cost and settlement-price flags decide whether the matching
 * columns carry real values or the expression null. GetReportData also adds the selltype_order and
 * salestype_order columns that two field definitions in GetFields sort by.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;
using RENVAREX.Report.BusinessLogic;

namespace RENVAREX.Report.BusinessLogic
{
    //订货需求
    /// <summary>
    /// 订货需求
    /// </summary>
    [ApiAttr("自定义报表订货需求")]
    public class BLIndentDHReport : BaseBusiness
    {
        /// <summary>
        /// 订货需求自定字段
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.customindentdh.fields.get", "获取订货需求自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            // The method reports no error itself; its only output is the JSON placed in Data at
            // the end.
            CloudDataEntity result = new CloudDataEntity();

            // Every field is appended to this one array, and the id is the key that SetCalcField
            // uses below, so ids must stay unique. Across the first three AddRange calls, ids 3001
            // to 3036 each appear exactly once.
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            //公共自定义字段列表
            BLPublicReportFields blPublicReportFields = new BLPublicReportFields();


            // Both flags come from the caller's request object and drive every permission branch
            // in this method. byviewcost is also passed to GetStyleFields further down.
            DbObject p = self.GetDbObject;
            //成本价权限
            bool byviewcost = p.GetBoolean("byviewcost");
            //结算价权限
            bool byviewprice = p.GetBoolean("byviewprice");

            // The six cost and settlement-price fields are added before the others so the
            // permission checks below can rewrite them by id. Like the other numeric fields here,
            // they have an empty seventh argument and false, false, true flags, while descriptive
            // fields have a column or ordering expression and true, true, false.
            fields.AddRange(new CustomReportFields(3025, 0, "data_table.j_cost", "成本价", 70, EnumFieldSummany.最高价, "", false, false, true, "", ""),
                            new CustomReportFields(3030, 0, "data_table.jcsums", "成本金额", 60, EnumFieldSummany.求和, "", false, false, true, "", ""),
                            new CustomReportFields(3036, 0, "data_table.st_jcsums", "款式成本金额", 80, EnumFieldSummany.求和, "", false, false, true, "", ""),
                            new CustomReportFields(3028, 0, "data_table.s_price", "结算价", 60, EnumFieldSummany.最高价, "", false, false, true, "", ""),
                            new CustomReportFields(3029, 0, "data_table.discount", "折扣", 60, EnumFieldSummany.求平均值, "", false, false, true, "", ""),
                            new CustomReportFields(3033, 0, "data_table.spsums", "结算金额", 60, EnumFieldSummany.求和, "", false, false, true, "", "")
                            );

            // Without cost permission, ids 3025, 3030 and 3036 (cost price, cost amount and style
            // cost amount) get the expression null with a note that they show empty. The columns
            // stay in the list, so saved report layouts that name them still find them.
            if (!byviewcost)
            {
                fields.SetCalcField(3025, "null", "无成本价权限，显示为空");
                fields.SetCalcField(3030, "null", "无成本价权限，显示为空");
                fields.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }

            // The same rule applies to settlement: ids 3028, 3033 and the discount field 3029
            // become null when byviewprice is false. Discount is grouped with price, so its
            // visibility follows the price flag, not the cost flag.
            if (!byviewprice)
            {
                fields.SetCalcField(3028, "null", "无结算价权限，显示为空");
                fields.SetCalcField(3029, "null", "无结算价权限，显示为空");
                fields.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }

            // These are the descriptive columns. For most of them the seventh argument is the
            // column itself. Two are exceptions: 3004 uses
            // MAX(data_table.selltype_order),data_table.selltype, which relies on the
            // selltype_order column that GetReportData adds. 3023 uses
            // MAX(data_table.size_showorder) in place of sizeid.
            fields.AddRange(new CustomReportFields(3001, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.最高价, "data_table.code", true, true, false, "", ""),
                            new CustomReportFields(3002, 0, "data_table.bill", "自编单号", 165, EnumFieldSummany.最高价, "data_table.bill", true, true, false, "", ""),
                            new CustomReportFields(3003, 0, "data_table.cz_code", "参照单号", 165, EnumFieldSummany.最高价, "data_table.cz_code", true, true, false, "", ""),
                            new CustomReportFields(3004, 0, "data_table.selltype", "单据类型", 80, EnumFieldSummany.最高价, "MAX(data_table.selltype_order),data_table.selltype", true, true, false, "", ""),
                            new CustomReportFields(3005, 0, "data_table.setdepotid", "仓库编号", 80, EnumFieldSummany.最高价, "data_table.setdepotid", true, true, false, "", ""),
                            new CustomReportFields(3006, 0, "data_table.setdepot_name", "仓库名称", 80, EnumFieldSummany.最高价, "data_table.setdepot_name", true, true, false, "", ""),
                            new CustomReportFields(3007, 0, "data_table.depotid", "订货店铺", 80, EnumFieldSummany.最高价, "data_table.depotid", true, true, false, "", ""),
                            new CustomReportFields(3008, 0, "data_table.depot_name", "店铺名称", 80, EnumFieldSummany.最高价, "data_table.depot_name", true, true, false, "", ""),
                            new CustomReportFields(3009, 0, "data_table.set_date", "订货日期", 80, EnumFieldSummany.最高价, "data_table.set_date", true, true, false, "", ""),
                            new CustomReportFields(3010, 0, "data_table.bill_commment", "单据备注", 80, EnumFieldSummany.最高价, "data_table.bill_commment", true, true, false, "", ""),

                            new CustomReportFields(3011, 0, "data_table.cr_name", "制单人", 80, EnumFieldSummany.最高价, "data_table.cr_name", true, true, false, "", ""),
                            new CustomReportFields(3012, 0, "data_table.cr_date", "制单日期", 80, EnumFieldSummany.最高价, "data_table.cr_date", true, true, false, "", ""),
                            new CustomReportFields(3013, 0, "data_table.chk_name", "审核人", 80, EnumFieldSummany.最高价, "data_table.chk_name", true, true, false, "", ""),
                            new CustomReportFields(3014, 0, "data_table.chk_date", "审核日期", 80, EnumFieldSummany.最高价, "data_table.chk_date", true, true, false, "", ""),
                            new CustomReportFields(3015, 0, "data_table.sure_name", "登账人", 80, EnumFieldSummany.最高价, "data_table.sure_name", true, true, false, "", ""),
                            new CustomReportFields(3016, 0, "data_table.sure_date", "登账日期", 80, EnumFieldSummany.最高价, "data_table.sure_date", true, true, false, "", ""),
                                                            
                            new CustomReportFields(3017, 0, "data_table.clothingid", "款号", 90, EnumFieldSummany.最高价, "data_table.clothingid", true, true, false, "", ""),
                            new CustomReportFields(3018, 0, "data_table.styleid", "款式编码", 80, EnumFieldSummany.最高价, "data_table.styleid", true, true, false, "", ""),
                            new CustomReportFields(3019, 0, "data_table.style_name", "款式名称", 80, EnumFieldSummany.最高价, "data_table.style_name", true, true, false, "", ""),
                            new CustomReportFields(3020, 0, "data_table.style_help", "款式助记码", 90, EnumFieldSummany.最高价, "data_table.style_help", true, true, false, "", ""),
                            new CustomReportFields(3021, 0, "data_table.colorid", "颜色编号", 80, EnumFieldSummany.最高价, "data_table.colorid", true, true, false, "", ""),
                            new CustomReportFields(3022, 0, "data_table.colorname", "颜色名称", 80, EnumFieldSummany.最高价, "data_table.colorname", true, true, false, "", ""),
                            new CustomReportFields(3023, 0, "data_table.sizeid", "款式尺码", 80, EnumFieldSummany.最高价, "MAX(data_table.size_showorder)", true, true, false, "", ""),
                            new CustomReportFields(3024, 0, "data_table.nums", "订货数量", 80, EnumFieldSummany.求和, "", false, false, true, "", ""),
                            new CustomReportFields(3026, 0, "data_table.j_price", "原价", 60, EnumFieldSummany.最高价, "", false, false, true, "", ""),
                            new CustomReportFields(3027, 0, "data_table.x_price", "现价", 60, EnumFieldSummany.最高价, "", false, false, true, "", "")
                            );
            // These four amount fields have no permission check, so original-price and
            // current-price totals stay visible to every caller.
            fields.AddRange(new CustomReportFields(3031, 0, "data_table.jpsums", "原价金额", 80, EnumFieldSummany.求和, "", false, false, true, "", ""),
                            new CustomReportFields(3032, 0, "data_table.xpsums", "现价金额", 80, EnumFieldSummany.求和, "", false, false, true, "", ""),
                            new CustomReportFields(3034, 0, "data_table.st_xpsums", "款式现价金额", 100, EnumFieldSummany.求和, "", false, false, true, "", ""),
                            new CustomReportFields(3035, 0, "data_table.st_jpsums", "款式原价金额", 100, EnumFieldSummany.求和, "", false, false, true, "", "")
                            );
            //店铺
            fields.AddRange(blPublicReportFields.GetDepotFields());
            //款式
            fields.AddRange(blPublicReportFields.GetStyleFields(byviewcost));
            //店铺
            fields.AddRange(blPublicReportFields.GetDepotFields2());
            //款式
            fields.AddRange(blPublicReportFields.GetStyleFields2(self.UserType, self.SystemParams));
            // Date-part, sales-type and receiving and shipping store or settlement-party columns
            // use ids from 999001 up, apart from the 3000 range. Id 999004 sorts by
            // salestype_order, the second column GetReportData adds.
            fields.AddRange(new CustomReportFields(999001, 0, "data_table.bsureyear", "订货年份", 120, EnumFieldSummany.最高价, "data_table.bsureyear", true, true, false, "", ""),
                            new CustomReportFields(999002, 0, "data_table.bsuremonth", "订货月份", 120, EnumFieldSummany.最高价, "data_table.bsuremonth", true, true, false, "", ""),
                            new CustomReportFields(999003, 0, "data_table.bsureday", "订货天", 120, EnumFieldSummany.最高价, "data_table.bsureday", true, true, false, "", ""),
                            new CustomReportFields(999004, 0, "data_table.salestype", "销售类型", 120, EnumFieldSummany.最高价, "MAX(data_table.salestype_order),data_table.salestype", true, true, false, "", ""),
                            new CustomReportFields(999005, 0, "data_table.style_comment", "单据款式备注", 120, EnumFieldSummany.最高价, "data_table.style_comment", true, true, false, "", ""),



                            new CustomReportFields(999006, 0, "data_table.getdepotst_area", "收货店铺地区", 100, EnumFieldSummany.最高价, "data_table.getdepotst_area", true, true, false, "", ""),
                            new CustomReportFields(999007, 0, "data_table.getdepotst_level", "收货店铺等级", 100, EnumFieldSummany.最高价, "data_table.getdepotst_level", true, true, false, "", ""),
                            new CustomReportFields(999008, 0, "data_table.getst_depotclassify", "收货店铺分级", 100, EnumFieldSummany.最高价, "data_table.getst_depotclassify", true, true, false, "", ""),
                            new CustomReportFields(999009, 0, "data_table.getst_depotarea", "收货店铺分区", 100, EnumFieldSummany.最高价, "data_table.getst_depotarea", true, true, false, "", ""),
                            new CustomReportFields(999010, 0, "data_table.getst_commissioner", "收货专员分区", 100, EnumFieldSummany.最高价, "data_table.getst_commissioner", true, true, false, "", ""),
                            new CustomReportFields(999011, 0, "data_table.setdepotst_area", "发货店铺地区", 100, EnumFieldSummany.最高价, "data_table.setdepotst_area", true, true, false, "", ""),
                            new CustomReportFields(999012, 0, "data_table.setdepotst_level", "发货店铺等级", 100, EnumFieldSummany.最高价, "data_table.setdepotst_level", true, true, false, "", ""),
                            new CustomReportFields(999013, 0, "data_table.setst_depotclassify", "发货店铺分级", 100, EnumFieldSummany.最高价, "data_table.setst_depotclassify", true, true, false, "", ""),
                            new CustomReportFields(999014, 0, "data_table.setst_depotarea", "发货店铺分区", 100, EnumFieldSummany.最高价, "data_table.setst_depotarea", true, true, false, "", ""),
                            new CustomReportFields(999015, 0, "data_table.setst_commissioner", "发货专员分区", 100, EnumFieldSummany.最高价, "data_table.setst_commissioner", true, true, false, "", ""),
                            new CustomReportFields(999016, 0, "data_table.getst_mchclassfy", "收货结算方分级", 100, EnumFieldSummany.最高价, "data_table.getst_mchclassfy", true, true, false, "", ""),
                            new CustomReportFields(999017, 0, "data_table.getst_mcharea", "收货结算方分区", 100, EnumFieldSummany.最高价, "data_table.getst_mcharea", true, true, false, "", ""),
                            new CustomReportFields(999018, 0, "data_table.getst_mchcommissioner", "收货结算方专员", 100, EnumFieldSummany.最高价, "data_table.getst_mchcommissioner", true, true, false, "", ""),
                            new CustomReportFields(999019, 0, "data_table.setst_mchclassfy", "发货结算方分级", 100, EnumFieldSummany.最高价, "data_table.setst_mchclassfy", true, true, false, "", ""),
                            new CustomReportFields(999020, 0, "data_table.setst_mcharea", "发货结算方分区", 100, EnumFieldSummany.最高价, "data_table.setst_mcharea", true, true, false, "", ""),
                            new CustomReportFields(999021, 0, "data_table.setst_mchcommissioner", "发货结算方专员", 100, EnumFieldSummany.最高价, "data_table.setst_mchcommissioner", true, true, false, "", ""),

                            new CustomReportFields(999022, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.最高价, "data_table.oldclothing", true, true, false, "", ""));
            // The whole array is serialized at once, so the order of the AddRange calls is the
            // order the fields appear in the JSON.
            result.Data = JsonHelper.ModelToJson(fields);
            return result;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.customindentdh.data.get", "获取订货需求自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            // GetReportData returns only SQL text, not rows. Its Data holds a FROM clause that the
            // column expressions from GetFields are meant to be placed in front of.
            CloudDataEntity result = new CloudDataEntity();
            // Every table-building step runs on this one report connection, which is disposed when
            // the using block ends.
            using (var _db = self.GetDbReport())
            {
                //公共报表数据
                DAPublicReportFields publicReport = new DAPublicReportFields();
                // This object builds the order-demand rows, while publicReport supplies the shared
                // style and store tables.
                DAIndentDHReport report = new DAIndentDHReport();

                //款式表
                string temp_table_base_style = self.GetTempTable + "STYLE";
                // The three table names share the GetTempTable prefix and differ only by the
                // suffixes STYLE, MERCO and DATA, so they must stay distinct or one table would
                // overwrite another.
                publicReport.Insertbase_style(_db, temp_table_base_style, self.Params);
                //店铺表
                string temp_table_base_merc_one = self.GetTempTable + "MERCO";
                // The store table is filled from the same request parameters as the style table.
                publicReport.Insertbase_merc_one(_db, temp_table_base_merc_one, self.Params);

                //数据表
                string temp_table_data_table = self.GetTempTable + "DATA";
                // The data table must exist before the ALTER TABLE statements below can change it.
                report.Insertdata_table(_db,temp_table_data_table, self.Params);
                // The table name is joined into the SQL text, not passed as a parameter, which is
                // why the empty anonymous object is the only argument. The column is created first
                // so that the following UpdateMainShowOrder call has a column to work with.
                _db.Execute("ALTER TABLE " + temp_table_data_table + " ADD selltype_order VARCHAR(50);", new { });
                // This fills selltype_order from selltype. The 3000 here and the 3010 below are
                // passed as given, so each column gets its own setting.
                publicReport.UpdateMainShowOrder(_db, temp_table_data_table, "selltype_order", "selltype", 3000, "", "", self.Params);

                // The same add-then-update step is repeated for salestype, which field 999004 in
                // GetFields sorts by.
                _db.Execute("ALTER TABLE " + temp_table_data_table + " ADD salestype_order VARCHAR(50);", new { });
                // If either update is removed, the MAX(...) ordering expressions in GetFields read
                // an empty column.
                publicReport.UpdateMainShowOrder(_db, temp_table_data_table, "salestype_order", "salestype", 3010, "", "", self.Params);
                // The inner joins keep only data rows whose style_id matches a row in the style
                // table and whose depot_id matches a row in the store table. A missing style or
                // store drops the row from the report. The aliases here must match the data_table,
                // base_style and base_merc_one prefixes used in the field lists.
                result.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id", temp_table_data_table, temp_table_base_style, temp_table_base_merc_one);
            }
            // The FROM text is returned after the connection is disposed, so it names the tables
            // but carries no data.
            return result;
        }
    }
}
