/*
 * Serves the production goods-warehousing custom report in two calls. GetFields builds the column
 * catalogue. It starts with this report's own cost and price columns, which are blanked when the
 * current user's byviewcost or byviewprice flag is false. It then adds document and style columns,
 * shared depot and style columns from BLPublicReportFields and a few extra columns, and serializes
 * the whole list to JSON. GetReportData fills three temporary tables for the request, adds two
 * ordering columns to the data table and returns only a FROM clause joining them, under the
 * data_table alias that the catalogue's expressions name.
 */
using System.Data;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 车间入库单
    /// </summary>
    [ApiAttr("自定义报表商品生产入库")]
    public class BLIndepotReport : BaseBusiness
    {
        #region  GetFields
        /// <summary>
        /// 返回自定义报表字段
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.customindepot.fields.get", "获取商品生产入库自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            CloudDataEntity jsonEntity = new CloudDataEntity();
            CustomReportFieldsArray listReportFields = new CustomReportFieldsArray();
            BLPublicReportFields blPublicReportFields = new BLPublicReportFields();

            // Both permission flags are read once from the session's DbObject; they decide which
            // price columns are blanked below, and bycost is also passed to GetStyleFields.
            DbObject dbObject = this.self.GetDbObject;

            bool bycost = dbObject.GetBoolean("byviewcost");
            bool bystprice = dbObject.GetBoolean("byviewprice");

            // The cost and settlement-price columns are added first so that the permission checks
            // below can address them by id. Ids are not in numeric order across the AddRange
            // calls, so the id, not the position, is what SetCalcField uses to find a field.
            listReportFields.AddRange(
                new CustomReportFields(3025, 0, "data_table.j_cost", "成本价", 60, EnumFieldSummany.完整),
                new CustomReportFields(3030, 0, "data_table.jcsums", "成本金额", 60, EnumFieldSummany.求和),
                new CustomReportFields(3036, 0, "data_table.st_jcsums", "款式实际成本金额", 80, EnumFieldSummany.求和),
                new CustomReportFields(3037, 0, "data_table.toalh_cost", "款式计划成本价金额", 100, EnumFieldSummany.求和),
                new CustomReportFields(3028, 0, "data_table.s_price", "结算价", 60, EnumFieldSummany.完整),
                new CustomReportFields(3029, 0, "data_table.discount", "折扣", 60, EnumFieldSummany.平均),
                new CustomReportFields(3033, 0, "data_table.spsums", "结算金额", 60, EnumFieldSummany.求和)
                );
            //根据权限设置字段是否可计算
            if (!bycost)
            {
                // Without cost permission, the four cost columns stay in the catalogue but get the
                // SQL text null with a note that they show empty. For example, bycost false and
                // bystprice true blanks 3025, 3030, 3036 and 3037, while 3028, 3029 and 3033 keep
                // their data_table expressions.
                listReportFields.SetCalcField(3025, "null", "无成本价权限，显示为空");
                listReportFields.SetCalcField(3030, "null", "无成本价权限，显示为空");
                listReportFields.SetCalcField(3036, "null", "无成本价权限，显示为空");
                listReportFields.SetCalcField(3037, "null", "无成本价权限，显示为空");
            }
            if (!bystprice)
            {
                // Settlement price, discount and settlement amount follow the price flag
                // independently of the cost flag, so a user can see one group and not the other.
                listReportFields.SetCalcField(3028, "null", "无结算价权限，显示为空");
                listReportFields.SetCalcField(3029, "null", "无结算价权限，显示为空");
                listReportFields.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }
            // These are the document, supplier, warehouse, date, style, colour, size and quantity
            // columns. Each grouped field carries a second expression. For 3004 it is
            // MAX(data_table.selltype_order),data_table.selltype, which depends on the
            // selltype_order column that GetReportData adds. For 3023 it is
            // MAX(data_table.size_showorder) rather than the size id itself.
            listReportFields.AddRange(
                new CustomReportFields(3001, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.完整, "data_table.code", true, true, false),
                new CustomReportFields(3002, 0, "data_table.bill", "自编单号", 165, EnumFieldSummany.完整, "data_table.bill", true, true, false),
                new CustomReportFields(3003, 0, "data_table.cz_code", "参照单号", 165, EnumFieldSummany.完整, "data_table.cz_code", true, true, false),
                new CustomReportFields(3004, 0, "data_table.selltype", "单据类型", 80, EnumFieldSummany.完整, "MAX(data_table.selltype_order),data_table.selltype", true, true, false),
                new CustomReportFields(3005, 0, "data_table.supplierid", "供应商编号", 90, EnumFieldSummany.完整, "data_table.supplierid", true, true, false),
                new CustomReportFields(3006, 0, "data_table.supplier_name", "供应商名称", 90, EnumFieldSummany.完整, "data_table.supplier_name", true, true, false),
                new CustomReportFields(3007, 0, "data_table.depotid", "入库仓库编号", 100, EnumFieldSummany.完整, "data_table.depotid", true, true, false),
                new CustomReportFields(3008, 0, "data_table.depot_name", "入库仓库名称", 100, EnumFieldSummany.完整, "data_table.depot_name", true, true, false),
                new CustomReportFields(3009, 0, "data_table.set_date", "到货日期", 80, EnumFieldSummany.完整, "data_table.set_date", true, true, false),
                new CustomReportFields(3010, 0, "data_table.bill_commment", "单据备注", 119, EnumFieldSummany.完整, "data_table.bill_commment", true, true, false),
                new CustomReportFields(3011, 0, "data_table.cr_name", "制单人", 70, EnumFieldSummany.完整, "data_table.cr_name", true, true, false),
                new CustomReportFields(3012, 0, "data_table.cr_date", "制单日期", 80, EnumFieldSummany.完整, "data_table.cr_date", true, true, false),
                new CustomReportFields(3013, 0, "data_table.chk_name", "审核人", 70, EnumFieldSummany.完整, "data_table.chk_name", true, true, false),
                new CustomReportFields(3014, 0, "data_table.chk_date", "审核日期", 80, EnumFieldSummany.完整, "data_table.chk_date", true, true, false),
                new CustomReportFields(3015, 0, "data_table.sure_name", "登账人", 70, EnumFieldSummany.完整, "data_table.sure_name", true, true, false),
                new CustomReportFields(3016, 0, "data_table.sure_date", "登账日期", 80, EnumFieldSummany.完整, "data_table.sure_date", true, true, false),
                new CustomReportFields(3017, 0, "data_table.clothingid", "款号", 80, EnumFieldSummany.完整, "data_table.clothingid", true, true, false),
                new CustomReportFields(3018, 0, "data_table.styleid", "款式编码", 80, EnumFieldSummany.完整, "data_table.styleid", true, true, false),
                new CustomReportFields(3019, 0, "data_table.style_name", "款式名称", 80, EnumFieldSummany.完整, "data_table.style_name", true, true, false),
                new CustomReportFields(3020, 0, "data_table.style_help", "款式助记码", 90, EnumFieldSummany.完整, "data_table.style_help", true, true, false),
                new CustomReportFields(3021, 0, "data_table.colorid", "颜色编号", 80, EnumFieldSummany.完整, "data_table.colorid", true, true, false),
                new CustomReportFields(3022, 0, "data_table.colorname", "颜色名称", 80, EnumFieldSummany.完整, "data_table.colorname", true, true, false),
                new CustomReportFields(3023, 0, "data_table.sizeid", "款式尺码", 80, EnumFieldSummany.完整, "MAX(data_table.size_showorder)", true, true, false),
                new CustomReportFields(3024, 0, "data_table.nums", "入库数量", 80, EnumFieldSummany.求和),
                new CustomReportFields(3026, 0, "data_table.j_price", "原价", 60, EnumFieldSummany.完整),
                new CustomReportFields(3027, 0, "data_table.x_price", "现价", 60, EnumFieldSummany.完整),
                new CustomReportFields(3031, 0, "data_table.jpsums", "原价金额", 80, EnumFieldSummany.求和),
                new CustomReportFields(3032, 0, "data_table.xpsums", "现价金额", 80, EnumFieldSummany.求和),
                new CustomReportFields(3034, 0, "data_table.st_xpsums", "款式现价金额", 100, EnumFieldSummany.求和),
                new CustomReportFields(3035, 0, "data_table.st_jpsums", "款式原价金额", 100, EnumFieldSummany.求和)
                );
            // Shared depot and style columns from BLPublicReportFields follow. The first style set
            // is built with the cost flag, and the second with the session's user type and system
            // parameters.
            listReportFields.AddRange(blPublicReportFields.GetDepotFields());
            listReportFields.AddRange(blPublicReportFields.GetStyleFields(bycost));
            listReportFields.AddRange(blPublicReportFields.GetDepotFields2());
            listReportFields.AddRange(blPublicReportFields.GetStyleFields2(this.self.UserType, this.self.SystemParams));

            // Extra columns in the 999xxx id range. Field 999002 also relies on an ordering
            // column, salestype_order, which only GetReportData creates.
            listReportFields.AddRange(
                new CustomReportFields(999001, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.完整, "data_table.oldclothing", true, true, false),
                new CustomReportFields(999002, 0, "data_table.salestype", "销售类型", 120, EnumFieldSummany.完整, "MAX(data_table.salestype_order),data_table.salestype", true, true, false),
                new CustomReportFields(999003, 0, "data_table.st_sup_stycode", "供应商款式编号", 100, EnumFieldSummany.完整, "data_table.st_sup_stycode", true, true, false),
                new CustomReportFields(999004, 0, "data_table.date_year", "登账年份", 100, EnumFieldSummany.完整, "data_table.date_year", true, true, false),
                new CustomReportFields(999005, 0, "data_table.date_month", "登账月份", 100, EnumFieldSummany.完整, "data_table.date_month", true, true, false)
                );
            

            // The full catalogue, including any blanked fields, is returned as a JSON string in
            // Data.
            jsonEntity.Data = JsonHelper.ModelToJson<CustomReportFieldsArray>(listReportFields);
            return jsonEntity;
        }

        #endregion

        #region GetReportData
        /// <summary>
        /// 返回自定义报表数据
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.customindepot.data.get", "获取商品生产入库自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity jsonEntity = new CloudDataEntity();
            // The report connection is disposed when this block ends, after the tables are filled
            // and the clause is built. The caller receives SQL text, not rows.
            using (DbReport db = this.self.GetDbReport())
            {
                DAPublicReportFields daPublicReportFields = new DAPublicReportFields();
                DAIndepotReport thisClass = new DAIndepotReport();

                // Each temporary table name is the session's GetTempTable value plus a fixed
                // suffix, so the three tables share one prefix and the returned clause can name
                // them directly.
                string base_style_table = this.self.GetTempTable + "STYLE";
                // The style, depot and data table inserts all receive the same request Params.
                daPublicReportFields.Insertbase_style(db, base_style_table, this.self.Params);

                string base_merc_one_table = this.self.GetTempTable + "MERCO";
                daPublicReportFields.Insertbase_merc_one(db, base_merc_one_table, this.self.Params);

                string data_table = this.self.GetTempTable + "DATA";
                thisClass.Insertdata_table(db, data_table, this.self.Params);
                //临时表添加排序字段
                db.Execute(@"ALTER TABLE " + data_table + " ADD selltype_order VARCHAR(50);", new { });
                // The ALTER must run before UpdateMainShowOrder writes to selltype_order. Both
                // ordering columns must also exist before the report query runs, because fields
                // 3004 and 999002 read MAX of them.
                daPublicReportFields.UpdateMainShowOrder(db, data_table, "selltype_order", "selltype", 3001, "", "", this.self.Params);
                db.Execute(@"ALTER TABLE " + data_table + " ADD salestype_order VARCHAR(50);", new { });
                // The same two-step pattern applies to salestype, whose order column field 999002
                // reads through MAX(data_table.salestype_order).
                daPublicReportFields.UpdateMainShowOrder(db, data_table, "salestype_order", "salestype", 3010, "", "", this.self.Params);

                // The inner joins keep only data rows whose style_id has a base_style row and
                // whose depot_id has a base_merc_one row. The aliases here must match the prefixes
                // used in the field expressions.
                jsonEntity.Data = string.Format(
                    @"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id"
                    , data_table, base_style_table, base_merc_one_table);
            }

            return jsonEntity;
        }
        #endregion
    }
}
