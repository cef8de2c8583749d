/*
 * Serves two API calls for a custom distribution-demand report, where users pick columns and the
 * report is built over prepared data. GetFields builds the catalogue of selectable columns: fixed
 * bill, depot, style and amount fields, shared extension fields from BLPublicReportFields, and
 * extra 999xxx fields. It hides cost or settlement-price values when the user lacks permission.
 * GetReportData fills three tables that share one name prefix. It adds sort-order columns that
 * some grouping expressions in GetFields refer to, and returns the FROM clause that joins the
 * tables under the aliases used by every field name.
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
    /// 铺货需求自定义报表
    /// </summary>
    [ApiAttr("自定义报表铺货需求")]
    public class BLIndentPHReport : BaseBusiness
    {
        /// <summary>
        /// 获取字段
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.customindentph.fields.get", "获取铺货需求自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            // The field list is returned as JSON in Data. The six cost and price fields are built
            // first, in their own list, because the permission checks below address them by
            // FieldId and need them to be present already.
            CloudDataEntity cde = new CloudDataEntity();
            //字段定义说明：
            //FieldId：字段编码，报表自定义字段的唯一编码
            //ShowType：字段显示类型
            //FieldName:字段名，报表每个自定义字段的名称，在报表的选择字段中的字段名就是这里的值，
            //Width：列宽
            //Summary：字段的汇总类型。
            //EncodeFieldSource：用于在查询时字段分组的时候对字段进行特殊处理的，如果某些特殊的字段需要按照一定的规则进行分组，就可以使用这个字段
            //NotAllowGroupby：禁止分组，禁止字段参与分组
            //NotViewDimension：是否对系统屏蔽GROUP BY 根据字段
            //Col_IsShowCustom：设置是否可以自定义显示列
            CustomReportFieldsArray li = new CustomReportFieldsArray
            {new CustomReportFields(3025, 0, "data_table.j_cost", "成本价", 70,EnumFieldSummany.平均值, "", false, false, true),
                new CustomReportFields(3030, 0, "data_table.jcsums", "成本金额", 60,EnumFieldSummany.求和, "", false, false, true),
                new CustomReportFields(3036, 0, "data_table.st_jcsums", "款式成本金额", 80,EnumFieldSummany.求和, "", false, false, true),
                new CustomReportFields(3028, 0, "data_table.s_price", "结算价", 60,EnumFieldSummany.平均值, "", false, false, true),
                new CustomReportFields(3029, 0, "data_table.discount", "折扣", 70,EnumFieldSummany.平均值, "", false, false, true),
                new CustomReportFields(3033, 0, "data_table.spsums", "结算金额", 60,EnumFieldSummany.求和, "", false, false, true)
            };

            // blobj supplies the depot and style extension fields that are appended after the
            // fixed bill fields.
            BLPublicReportFields blobj = new BLPublicReportFields();

            // Both permission flags come from the current user's DbObject. bl_costdb is also
            // passed to GetStyleFields, so the cost check affects the style extension fields as
            // well as the three cost columns here.
            DbObject dbobj = self.GetDbObject;
            bool bl_costdb = dbobj.GetBoolean("byviewcost");
            bool bl_pricedb = dbobj.GetBoolean("byviewprice");

            // Without cost permission, fields 3025, 3030 and 3036 stay in the list but get the
            // calculation "null" with a note that they show empty. The fields still appear, but
            // carry no cost figures.
            if (!bl_costdb)//没有成本价权限
            {
                li.SetCalcField(3025, "null", "无成本价权限，显示为空");
                li.SetCalcField(3030, "null", "无成本价权限，显示为空");
                li.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }
            // Without settlement-price permission, price 3028, discount 3029 and amount 3033 are
            // nulled together. Fields 3026, 3027, 3031, 3032, 3034 and 3035 are added afterwards
            // and are not covered by either check.
            if (!bl_pricedb)//没有结算价权限
            {
                li.SetCalcField(3028, "null", "无结算价权限，显示为空");
                li.SetCalcField(3029, "null", "无结算价权限，显示为空");
                li.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }

            // Dimension fields carry a grouping expression, usually their own column. Measures
            // have an empty one and a summary of 求和 or 平均值. Two dimensions differ: 3004 groups by
            // MAX(data_table.selltype_order) and then selltype, and 3023 groups only by
            // MAX(data_table.size_showorder). selltype_order exists only after GetReportData adds
            // it, so the column name must match in both methods. FieldIds 3001–3036 each occur
            // once across the two fixed lists.
            li.AddRange(new CustomReportFields[]{
                new CustomReportFields(3001, 0, "data_table.code", "单据编号", 165,EnumFieldSummany.平均值, "data_table.code", true, true, false),
                new CustomReportFields(3002, 0, "data_table.bill", "自编单号", 165,EnumFieldSummany.平均值, "data_table.bill", true, true, false),
                new CustomReportFields(3003, 0, "data_table.cz_code", "参照单号", 165,EnumFieldSummany.平均值, "data_table.cz_code", true, true, false),
                new CustomReportFields(3004, 0, "data_table.selltype", "单据类型", 80,EnumFieldSummany.平均值, "MAX(data_table.selltype_order),data_table.selltype", true, true, false),
                new CustomReportFields(3005, 0, "data_table.setdepotid", "仓库编号", 80,EnumFieldSummany.平均值, "data_table.setdepotid", true, true, false),
                new CustomReportFields(3006, 0, "data_table.setdepot_name", "仓库名称", 100,EnumFieldSummany.平均值, "data_table.setdepot_name", true, true, false),
                new CustomReportFields(3007, 0, "data_table.depotid", "铺场店铺编号", 100,EnumFieldSummany.平均值, "data_table.depotid", true, true, false),
                new CustomReportFields(3008, 0, "data_table.depot_name", "铺场店铺名称", 100,EnumFieldSummany.平均值, "data_table.depot_name", true, true, false),
                new CustomReportFields(3009, 0, "data_table.set_date", "铺货日期", 80,EnumFieldSummany.平均值, "data_table.set_date", true, true, false),
                new CustomReportFields(3010, 0, "data_table.bill_commment", "单据备注", 119,EnumFieldSummany.平均值, "data_table.bill_commment", true, true, false),
                new CustomReportFields(3011, 0, "data_table.cr_name", "制单人", 70,EnumFieldSummany.平均值, "data_table.cr_name", true, true, false),
                new CustomReportFields(3012, 0, "data_table.cr_date", "制单日期", 80,EnumFieldSummany.平均值, "data_table.cr_date", true, true, false),
                new CustomReportFields(3013, 0, "data_table.chk_name", "审核人", 70,EnumFieldSummany.平均值, "data_table.chk_name", true, true, false),
                new CustomReportFields(3014, 0, "data_table.chk_date", "审核日期", 80,EnumFieldSummany.平均值, "data_table.chk_date", true, true, false),
                new CustomReportFields(3015, 0, "data_table.sure_name", "登账人", 70,EnumFieldSummany.平均值, "data_table.sure_name", true, true, false),
                new CustomReportFields(3016, 0, "data_table.sure_date", "登账日期", 80,EnumFieldSummany.平均值, "data_table.sure_date", true, true, false),
                new CustomReportFields(3017, 0, "data_table.clothingid", "款号", 80,EnumFieldSummany.平均值, "data_table.clothingid", true, true, false),
                new CustomReportFields(3018, 0, "data_table.styleid", "款式编码", 80,EnumFieldSummany.平均值, "data_table.styleid", true, true, false),
                new CustomReportFields(3019, 0, "data_table.style_name", "款式名称", 80,EnumFieldSummany.平均值, "data_table.style_name", true, true, false),
                new CustomReportFields(3020, 0, "data_table.style_help", "款式助记码", 90,EnumFieldSummany.平均值, "data_table.style_help", true, true, false),
                new CustomReportFields(3021, 0, "data_table.colorid", "颜色编号", 80,EnumFieldSummany.平均值, "data_table.colorid", true, true, false),
                new CustomReportFields(3022, 0, "data_table.colorname", "颜色名称", 80,EnumFieldSummany.平均值, "data_table.colorname", true, true, false),
                new CustomReportFields(3023, 0, "data_table.sizeid", "款式尺码", 80,EnumFieldSummany.平均值, "MAX(data_table.size_showorder)", true, true, false),
                new CustomReportFields(3024, 0, "data_table.nums", "铺货数量", 80,EnumFieldSummany.求和, "", false, false, true),

                new CustomReportFields(3026, 0, "data_table.j_price", "原价", 70,EnumFieldSummany.平均值, "", false, false, true),
                new CustomReportFields(3027, 0, "data_table.x_price", "现价", 70,EnumFieldSummany.平均值, "", false, false, true),

                new CustomReportFields(3031, 0, "data_table.jpsums", "原价金额", 80,EnumFieldSummany.求和, "", false, false, true),
                new CustomReportFields(3032, 0, "data_table.xpsums", "现价金额", 80,EnumFieldSummany.求和, "", false, false, true),
                new CustomReportFields(3034, 0, "data_table.st_xpsums", "款式现价金额", 100,EnumFieldSummany.求和, "", false, false, true),
                new CustomReportFields(3035, 0, "data_table.st_jpsums", "款式原价金额", 100,EnumFieldSummany.求和, "", false, false, true),
            });


            //获取仓店的扩展型字段
            li.AddRange(blobj.GetDepotFields());
            //获取款式的扩展型字段
            li.AddRange(blobj.GetStyleFields(bl_costdb));
            //获取仓店的扩展型字段
            li.AddRange(blobj.GetDepotFields2());
            //获取款式的扩展型字段
            li.AddRange(blobj.GetStyleFields2(self.UserType, self.SystemParams));

            //添加程序单据相关的数据
            li.AddRange(new CustomReportFields[]{
                new CustomReportFields(999001, 0, "data_table.bsureyear", "铺货年份", 120,EnumFieldSummany.平均值, "data_table.bsureyear", true, true, false),
                new CustomReportFields(999002, 0, "data_table.bsuremonth", "铺货月份", 120,EnumFieldSummany.平均值, "data_table.bsuremonth", true, true, false),
                new CustomReportFields(999003, 0, "data_table.bsureday", "铺货天", 120,EnumFieldSummany.平均值, "data_table.bsureday", true, true, false),
                new CustomReportFields(999004, 0, "data_table.salestype", "销售类型", 120,EnumFieldSummany.平均值, "MAX(data_table.salestype_order),data_table.salestype", true, true, false),

                new CustomReportFields(999005, 0, "data_table.style_comment", "单据款式备注", 120,EnumFieldSummany.平均值, "data_table.style_comment", true, true, false),

                new CustomReportFields(999006, 0, "data_table.getdepotst_area", "收货店铺地区", 100,EnumFieldSummany.平均值, "data_table.getdepotst_area", true, true, false),
                new CustomReportFields(999007, 0, "data_table.getdepotst_level", "收货店铺等级", 100,EnumFieldSummany.平均值, "data_table.getdepotst_level", true, true, false),
                new CustomReportFields(999008, 0, "data_table.getst_depotclassify", "收货店铺分级", 100,EnumFieldSummany.平均值, "data_table.getst_depotclassify", true, true, false),
                new CustomReportFields(999009, 0, "data_table.getst_depotarea", "收货店铺分区", 100,EnumFieldSummany.平均值, "data_table.getst_depotarea", true, true, false),
                new CustomReportFields(999010, 0, "data_table.getst_commissioner", "收货专员分区", 100,EnumFieldSummany.平均值, "data_table.getst_commissioner", true, true, false),

                new CustomReportFields(999011, 0, "data_table.setdepotst_area", "发货店铺地区", 100,EnumFieldSummany.平均值, "data_table.setdepotst_area", true, true, false),
                new CustomReportFields(999012, 0, "data_table.setdepotst_level", "发货店铺等级", 100,EnumFieldSummany.平均值, "data_table.setdepotst_level", true, true, false),
                new CustomReportFields(999013, 0, "data_table.setst_depotclassify", "发货店铺分级", 100,EnumFieldSummany.平均值, "data_table.setst_depotclassify", true, true, false),
                new CustomReportFields(999014, 0, "data_table.setst_depotarea", "发货店铺分区", 100,EnumFieldSummany.平均值, "data_table.setst_depotarea", true, true, false),
                new CustomReportFields(999015, 0, "data_table.setst_commissioner", "发货专员分区", 100,EnumFieldSummany.平均值, "data_table.setst_commissioner", true, true, false),


                new CustomReportFields(999016, 0, "data_table.getst_mchclassfy", "收货结算方分级", 100,EnumFieldSummany.平均值, "data_table.getst_mchclassfy", true, true, false),
                new CustomReportFields(999017, 0, "data_table.getst_mcharea", "收货结算方分区", 100,EnumFieldSummany.平均值, "data_table.getst_mcharea", true, true, false),
                new CustomReportFields(999018, 0, "data_table.getst_mchcommissioner", "收货结算方专员", 100,EnumFieldSummany.平均值, "data_table.getst_mchcommissioner", true, true, false),

                new CustomReportFields(999019, 0, "data_table.setst_mchclassfy", "发货结算方分级", 100,EnumFieldSummany.平均值, "data_table.setst_mchclassfy", true, true, false),
                new CustomReportFields(999020, 0, "data_table.setst_mcharea", "发货结算方分区", 100,EnumFieldSummany.平均值, "data_table.setst_mcharea", true, true, false),
                new CustomReportFields(999021, 0, "data_table.setst_mchcommissioner", "发货结算方专员", 100,EnumFieldSummany.平均值, "data_table.setst_mchcommissioner", true, true, false),
                new CustomReportFields(999022, 0, "data_table.oldclothing", "旧货号", 120,EnumFieldSummany.平均值, "data_table.oldclothing", true, true, false)
            });

            // The list is serialized in the order it was built: permission-checked amounts, bill
            // fields, the four extension groups, then 999001–999022. Field 999004 groups by
            // salestype_order, which is the second column that GetReportData adds.
            cde.Data = JsonHelper.ModelToJson(li);
            return cde;
        }

        /// <summary>
        /// 获取最终的查询sql数据集
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.customindentph.data.get", "获取铺货需求自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            // Data receives SQL text, not rows: a FROM clause that the field expressions from
            // GetFields can be placed against.
            CloudDataEntity cde = new CloudDataEntity();

            // Every table is created and filled through this one db, before the clause is built.
            // db is disposed when the block ends.
            using (DbReport db = self.GetDbReport())
            {
                DAPublicReportFields daobj = new DAPublicReportFields();
                DAIndentPHReport dao = new DAIndentPHReport();

                // All three table names start with GetTempTable. With a prefix P they become
                // PSTYLE, PMERCO and PDATA, and these names go into the join below.
                string style_tablename = self.GetTempTable + "STYLE";
                // The style table is filled from the same request Params as the data table. It is
                // joined below as base_style.
                daobj.Insertbase_style(db, style_tablename, self.Params);

                string depot_tablename = self.GetTempTable + "MERCO";
                // The depot table is joined below as base_merc_one, on its id against
                // data_table.depot_id.
                daobj.Insertbase_merc_one(db, depot_tablename, self.Params);

                string tablename = self.GetTempTable + "DATA";//数据库表名

                // DAIndentPHReport fills the report's own rows. The table must exist before the
                // ALTER TABLE statements that follow, or they fail.
                dao.Insertdata_table(db, tablename, self.Params);

                //以下为单据相关业务字段的处理
                db.Execute("ALTER TABLE " + tablename + " ADD selltype_order VARCHAR(50);", new { });
                // The column is added empty and then filled by UpdateMainShowOrder from selltype,
                // keyed 3000. The add has to come first, because the update writes into that
                // column. MAX(selltype_order) in the 3004 grouping reads it.
                daobj.UpdateMainShowOrder(db, tablename, "selltype_order", "selltype", 3000, "", "", self.Params);
                // The same two steps produce salestype_order, keyed 3010, for the grouping of
                // field 999004.
                db.Execute("ALTER TABLE " + tablename + " ADD salestype_order VARCHAR(50);", new { });
                daobj.UpdateMainShowOrder(db, tablename, "salestype_order", "salestype", 3010, "", "", self.Params);

                // The alias data_table prefixes every fixed field name. Both joins are inner
                // joins, so a data row whose style_id has no match in the style table, or whose
                // depot_id has no match in the depot table, drops out of the report.
                cde.Data = string.Format("FROM {0} AS data_table \r\n                  inner join {1} AS base_style on data_table.style_id=base_style.id \r\n                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id", tablename,
                                                                                     style_tablename, depot_tablename);
            }
            // Data refers to the filled tables only by name.
            return cde;
        }
    }
}
