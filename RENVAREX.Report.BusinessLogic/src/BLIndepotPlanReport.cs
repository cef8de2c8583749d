/*
 * Provides a custom goods-arrival-notice report through two API calls. GetFields lists the
 * selectable columns: supplier, warehouse, bill, style and amount fields, shared extension fields,
 * and two 999xxx fields. Cost and settlement-price columns are nulled when the user lacks
 * permission. GetReportData fills style, depot and data tables under one prefix and adds the
 * selltype and salestype order columns that two grouping expressions rely on. It returns the FROM
 * clause that ties the tables to the data_table, base_style and base_merc_one aliases.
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
    /// 商品到货通知报表
    /// </summary>
    [ApiAttr("自定义报表商品到货通知")]
    public class BLIndepotPlanReport : BaseBusiness
    {

        /// <summary>
        /// 获取字段
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.customindepotplan.fields.get", "获取商品到货通知自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            // The six cost and price fields are placed in the list before the permission checks,
            // because SetCalcField picks them out by FieldId. Discount 3029 here is summarized
            // with 均值_百分比 rather than a plain average.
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
            {  new CustomReportFields(3025, 0, "data_table.j_cost", "成本价", 70,EnumFieldSummany.平均值, "", false, false, true),
                new CustomReportFields(3030, 0, "data_table.jcsums", "成本金额", 60,EnumFieldSummany.求和, "", false, false, true),
                new CustomReportFields(3036, 0, "data_table.st_jcsums", "款式成本金额", 80,EnumFieldSummany.求和, "", false, false, true),
                new CustomReportFields(3028, 0, "data_table.s_price", "结算价", 60,EnumFieldSummany.平均值, "", false, false, true),
                new CustomReportFields(3029, 0, "data_table.discount", "折扣", 60,EnumFieldSummany.均值_百分比, "", false, false, true),
                new CustomReportFields(3033, 0, "data_table.spsums", "结算金额", 60,EnumFieldSummany.求和, "", false, false, true)
            };

            BLPublicReportFields blobj = new BLPublicReportFields();

            // byviewcost and byviewprice decide which amount columns are nulled. byviewcost also
            // goes to GetStyleFields, so it shapes the style extension fields too.
            DbObject dbobj = self.GetDbObject;
            bool bl_costdb = dbobj.GetBoolean("byviewcost");
            bool bl_pricedb = dbobj.GetBoolean("byviewprice");

            // Lacking cost permission, 3025, 3030 and 3036 remain listed but with the calculation
            // "null" and a note that they display empty.
            if (!bl_costdb)//没有成本价权限
            {
                li.SetCalcField(3025, "null", "无成本价权限，显示为空");
                li.SetCalcField(3030, "null", "无成本价权限，显示为空");
                li.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }
            // Lacking settlement-price permission, price, discount and amount (3028, 3029, 3033)
            // are nulled together. The original and current price fields added later are not
            // checked.
            if (!bl_pricedb)//没有结算价权限
            {
                li.SetCalcField(3028, "null", "无结算价权限，显示为空");
                li.SetCalcField(3029, "null", "无结算价权限，显示为空");
                li.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }

            // Field 3004 groups by MAX(data_table.selltype_order) and then selltype, and 3023 by
            // MAX(data_table.size_showorder). selltype_order is only created in GetReportData, so
            // renaming it means changing both places. Measures have no grouping expression and are
            // summed or averaged.
            li.AddRange(new CustomReportFields[]{
                new CustomReportFields(3001, 0, "data_table.code", "单据编号", 165,EnumFieldSummany.平均值, "data_table.code", true, true, false),
                new CustomReportFields(3002, 0, "data_table.bill", "自编单号", 165,EnumFieldSummany.平均值, "data_table.bill", true, true, false),
                new CustomReportFields(3003, 0, "data_table.cz_code", "参照单号", 165,EnumFieldSummany.平均值, "data_table.cz_code", true, true, false),
                new CustomReportFields(3004, 0, "data_table.selltype", "单据类型", 80,EnumFieldSummany.平均值, "MAX(data_table.selltype_order),data_table.selltype", true, true, false),

                new CustomReportFields(3005, 0, "data_table.supplierid", "供应商编号", 90,EnumFieldSummany.平均值, "data_table.supplierid", true, true, false),
                new CustomReportFields(3006, 0, "data_table.supplier_name", "供应商名称", 90,EnumFieldSummany.平均值, "data_table.supplier_name", true, true, false),
                new CustomReportFields(3007, 0, "data_table.depotid", "入库仓库编号", 100,EnumFieldSummany.平均值, "data_table.depotid", true, true, false),
                new CustomReportFields(3008, 0, "data_table.depot_name", "入库仓库名称", 100,EnumFieldSummany.平均值, "data_table.depot_name", true, true, false),

                new CustomReportFields(3009, 0, "data_table.set_date", "通知日期", 80,EnumFieldSummany.平均值, "data_table.set_date", true, true, false),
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
                new CustomReportFields(3024, 0, "data_table.nums", "通知数量", 80,EnumFieldSummany.求和, "", false, false, true),

                new CustomReportFields(3026, 0, "data_table.j_price", "原价", 60,EnumFieldSummany.平均值, "", false, false, true),
                new CustomReportFields(3027, 0, "data_table.x_price", "现价", 60,EnumFieldSummany.平均值, "", false, false, true),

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
                new CustomReportFields(999001, 0, "data_table.oldclothing", "旧货号", 120,EnumFieldSummany.平均值, "data_table.oldclothing", true, true, false),
                new CustomReportFields(999002, 0, "data_table.salestype", "销售类型", 120,EnumFieldSummany.平均值, "MAX(data_table.salestype_order),data_table.salestype", true, true, false)
            });

            // The list is serialized as built, ending with 999001 (old style number) and 999002
            // (sales type). 999002 groups by salestype_order, which is also added in
            // GetReportData.
            cde.Data = JsonHelper.ModelToJson(li);
            return cde;
        }

        /// <summary>
        /// 获取最终的查询sql数据集
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.customindepotplan.data.get", "获取商品到货通知自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            // Data carries a FROM clause rather than rows. The fields from GetFields are written
            // against its aliases.
            CloudDataEntity cde = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DAPublicReportFields daobj = new DAPublicReportFields();
                DAIndepotPlanReport dao = new DAIndepotPlanReport();

                // Table names are GetTempTable plus STYLE, MERCO or DATA. A prefix P gives PSTYLE,
                // PMERCO and PDATA, all created through db and joined below.
                string style_tablename = self.GetTempTable + "STYLE";
                daobj.Insertbase_style(db, style_tablename, self.Params);

                string depot_tablename = self.GetTempTable + "MERCO";
                daobj.Insertbase_merc_one(db, depot_tablename, self.Params);

                string tablename = self.GetTempTable + "DATA";//数据库表名

                // DAIndepotPlanReport fills the notice rows from Params. This must happen before
                // the ALTER TABLE statements, which need the table to exist.
                dao.Insertdata_table(db, tablename, self.Params);

                //以下为单据相关业务字段的处理
                db.Execute("ALTER TABLE " + tablename + " ADD selltype_order VARCHAR(50);", new { });
                // Each order column is added empty and then filled by UpdateMainShowOrder from its
                // source column: selltype keyed 3001 here. Reversing the two steps would leave the
                // update with no column to write.
                daobj.UpdateMainShowOrder(db, tablename, "selltype_order", "selltype", 3001, "", "", self.Params);
                db.Execute("ALTER TABLE " + tablename + " ADD salestype_order VARCHAR(50);", new { });
                // salestype_order is filled, keyed 3010, for the grouping of field 999002.
                daobj.UpdateMainShowOrder(db, tablename, "salestype_order", "salestype", 3010, "", "", self.Params);

                // Both joins are inner, so notice rows whose style_id or depot_id has no match in
                // the style or depot table are left out of the report.
                cde.Data = string.Format("FROM {0} AS data_table \r\n                  inner join {1} AS base_style on data_table.style_id=base_style.id \r\n                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id", tablename,
                                                                                     style_tablename, depot_tablename);
            }
            return cde;
        }
    }
}
