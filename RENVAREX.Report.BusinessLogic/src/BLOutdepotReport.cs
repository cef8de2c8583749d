/*
 * Serves the custom report for goods returned to suppliers (退厂单) through two API entry points.
 * GetFields builds the list of columns a user may pick, with their captions, widths, summary kinds
 * and grouping expressions, and returns it as JSON. Cost and settlement-price columns are blanked
 * when the current user lacks the matching permission flags. GetReportData fills per-request
 * temporary tables and returns a SQL FROM clause joining them under the aliases data_table,
 * base_style and base_merc_one, which the column expressions from GetFields refer to.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;
using Cloud.Public.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// M0305 商品退厂单自定义报表
    /// </summary>
    [ApiAttr("自定义报表商品退厂单")]
    public class BLOutdepotReport : BaseBusiness
    {
        /// <summary>
        /// M0305  商品退厂单自定义报表字段
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.customoutdepot.fields.get", "获取商品退厂单自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            // The result carries the serialized field list in Data; no rows are read here.
            CloudDataEntity entity = new CloudDataEntity();
            CustomReportFieldsArray fieldsArray = new CustomReportFieldsArray();

            // Supplies the shared depot and style column sets that are appended after this
            // report's own columns.
            BLPublicReportFields BLFields = new BLPublicReportFields();
            var paras = self.GetDbObject;
            // Both flags come from the current session's database object and decide whether cost
            // or settlement-price columns keep their real values.
            bool canShowCost = paras.GetBoolean("byviewcost");//是否有成本价权限
            bool canShowPrice = paras.GetBoolean("byviewprice");//是否有结算价权限

            // Money and price columns go in first so the permission checks below can target their
            // ids. These fields have an empty grouping expression and the last flag set, unlike
            // the descriptive columns further down.
            fieldsArray.AddRange(new CustomReportFields[] 
            {
                #region 汇总字段
                new CustomReportFields(3025, 0, "data_table.j_cost", "成本价", 60, EnumFieldSummany.EnumNone, "", false, false, true, "", ""),
                new CustomReportFields(3030, 0, "data_table.jcsums", "成本金额", 60, EnumFieldSummany.EnumSum, "", false, false, true, "", ""),
                new CustomReportFields(3036, 0, "data_table.st_jcsums", "款式实际成本金额", 80, EnumFieldSummany.EnumSum, "", false, false, true, "", ""),
                new CustomReportFields(999001, 0, "data_table.st_hcsums", "款式计划成本金额", 120, EnumFieldSummany.EnumSum, "", false, false, true, "", ""),

                new CustomReportFields(3028, 0, "data_table.s_price", "结算价", 60, EnumFieldSummany.EnumNone, "", false, false, true, "", ""),
                new CustomReportFields(3029, 0, "data_table.discount", "折扣", 60, EnumFieldSummany.EnumAvg, "", false, false, true, "", ""),
                new CustomReportFields(3033, 0, "data_table.spsums", "结算金额", 60, EnumFieldSummany.EnumSum, "", false, false, true, "", ""),
                #endregion
            });
            // Without cost permission, the four cost-based columns, including the planned-cost one
            // with id 999001, are turned into calculated fields with the expression "null", so
            // they still appear in the list but show empty.
            if (!canShowCost)
            {
                fieldsArray.SetCalcField(3025, "null", "无成本价权限，显示为空");
                fieldsArray.SetCalcField(3030, "null", "无成本价权限，显示为空");
                fieldsArray.SetCalcField(3036, "null", "无成本价权限，显示为空");
                fieldsArray.SetCalcField(999001, "null", "无成本价权限，显示为空");
            }
            // Settlement price, discount and settlement amount are blanked the same way when price
            // permission is missing. Discount is included because it is averaged from
            // settlement-related data.
            if (!canShowPrice)
            {
                fieldsArray.SetCalcField(3028, "null", "无结算价权限，显示为空");
                fieldsArray.SetCalcField(3029, "null", "无结算价权限，显示为空");
                fieldsArray.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }
            // Descriptive columns group by their own data_table column. Bill type 3004 instead
            // groups by "MAX(data_table.selltype_order),data_table.selltype", which needs the
            // selltype_order column that GetReportData adds to the data table.
            fieldsArray.AddRange(new CustomReportFields[]
            {
                #region data_table
                new CustomReportFields(3001, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.EnumNone, "data_table.code", true, true, false, "", ""),
                new CustomReportFields(3002, 0, "data_table.bill", "自编单号", 165, EnumFieldSummany.EnumNone, "data_table.bill", true, true, false, "", ""),
                new CustomReportFields(3003, 0, "data_table.cz_code", "参照单号", 165, EnumFieldSummany.EnumNone, "data_table.cz_code", true, true, false, "", ""),
                new CustomReportFields(3004, 0, "data_table.selltype", "单据类型", 80, EnumFieldSummany.EnumNone, "MAX(data_table.selltype_order),data_table.selltype", true, true, false, "", ""),
                new CustomReportFields(3005, 0, "data_table.supplierid", "供应商编号", 90, EnumFieldSummany.EnumNone, "data_table.supplierid", true, true, false, "", ""),
                new CustomReportFields(3006, 0, "data_table.supplier_name", "供应商名称", 90, EnumFieldSummany.EnumNone, "data_table.supplier_name", true, true, false, "", ""),

                new CustomReportFields(3007, 0, "data_table.depotid", "退厂仓库编号", 100, EnumFieldSummany.EnumNone, "data_table.depotid", true, true, false, "", ""),
                new CustomReportFields(3008, 0, "data_table.depot_name", "退厂仓库名称", 100, EnumFieldSummany.EnumNone, "data_table.depot_name", true, true, false, "", ""),

                new CustomReportFields(3009, 0, "data_table.set_date", "退厂日期", 80, EnumFieldSummany.EnumNone, "data_table.set_date", true, true, false, "", ""),
                new CustomReportFields(3010, 0, "data_table.bill_commment", "单据备注", 119, EnumFieldSummany.EnumNone, "data_table.bill_commment", true, true, false, "", ""),
                new CustomReportFields(3011, 0, "data_table.cr_name", "制单人", 70, EnumFieldSummany.EnumNone, "data_table.cr_name", true, true, false, "", ""),
                new CustomReportFields(3012, 0, "data_table.cr_date", "制单日期", 80, EnumFieldSummany.EnumNone, "data_table.cr_date", true, true, false, "", ""),
                new CustomReportFields(3013, 0, "data_table.chk_name", "审核人", 70, EnumFieldSummany.EnumNone, "data_table.chk_name", true, true, false, "", ""),
                new CustomReportFields(3014, 0, "data_table.chk_date", "审核日期", 80, EnumFieldSummany.EnumNone, "data_table.chk_date", true, true, false, "", ""),
                new CustomReportFields(3015, 0, "data_table.sure_name", "登账人", 70, EnumFieldSummany.EnumNone, "data_table.sure_name", true, true, false, "", ""),
                new CustomReportFields(3016, 0, "data_table.sure_date", "登账日期", 80, EnumFieldSummany.EnumNone, "data_table.sure_date", true, true, false, "", ""),
                new CustomReportFields(3017, 0, "data_table.clothingid", "款号", 80, EnumFieldSummany.EnumNone, "data_table.clothingid", true, true, false, "", ""),
                new CustomReportFields(3018, 0, "data_table.styleid", "款式编码", 80, EnumFieldSummany.EnumNone, "data_table.styleid", true, true, false, "", ""),
                new CustomReportFields(3019, 0, "data_table.style_name", "款式名称", 80, EnumFieldSummany.EnumNone, "data_table.style_name", true, true, false, "", ""),
                new CustomReportFields(3020, 0, "data_table.style_help", "款式助记码", 90, EnumFieldSummany.EnumNone, "data_table.style_help", true, true, false, "", ""),
                new CustomReportFields(3021, 0, "data_table.colorid", "颜色编号", 80, EnumFieldSummany.EnumNone, "data_table.colorid", true, true, false, "", ""),
                new CustomReportFields(3022, 0, "data_table.colorname", "颜色名称", 80, EnumFieldSummany.EnumNone, "data_table.colorname", true, true, false, "", ""),
                new CustomReportFields(3023, 0, "data_table.sizeid", "款式尺码", 80, EnumFieldSummany.EnumNone, "MAX(data_table.size_showorder)", true, true, false, "", ""),

                new CustomReportFields(3024, 0, "data_table.nums", "退厂数量", 80, EnumFieldSummany.EnumSum, "", false, false, true, "", ""),
                new CustomReportFields(3026, 0, "data_table.j_price", "原价", 60, EnumFieldSummany.EnumNone, "", false, false, true, "", ""),
                new CustomReportFields(3027, 0, "data_table.x_price", "现价", 60, EnumFieldSummany.EnumNone, "", false, false, true, "", ""),

                new CustomReportFields(3031, 0, "data_table.jpsums", "原价金额", 80, EnumFieldSummany.EnumSum, "", false, false, true, "", ""),
                new CustomReportFields(3032, 0, "data_table.xpsums", "现价金额", 80, EnumFieldSummany.EnumSum, "", false, false, true, "", ""),

                new CustomReportFields(3034, 0, "data_table.st_xpsums", "款式现价金额", 100, EnumFieldSummany.EnumSum, "", false, false, true, "", ""),
                new CustomReportFields(3035, 0, "data_table.st_jpsums", "款式原价金额", 100, EnumFieldSummany.EnumSum, "", false, false, true, "", ""),
                #endregion
            });
            #region base_depot
            // Column sets from BLPublicReportFields are appended in a fixed order: depot, style,
            // second depot set, second style set.
            fieldsArray.AddRange(BLFields.GetDepotFields());
            #endregion
            #region base_style
            // The cost permission is passed on so the shared style fields can apply the same
            // restriction to their own cost columns.
            fieldsArray.AddRange(BLFields.GetStyleFields(canShowCost));
            #endregion

            #region base_depot2
            fieldsArray.AddRange(BLFields.GetDepotFields2());
            #endregion
            #region base_style2
            // The second style set depends on the user type and system parameters of the current
            // session.
            fieldsArray.AddRange(BLFields.GetStyleFields2(self.UserType,self.SystemParams));
            #endregion
            #region 附加内容分组
            // Extra columns use ids from 99999001 upward. Sales type, like bill type, groups by an
            // order column, salestype_order, that GetReportData creates.
            fieldsArray.AddRange(new CustomReportFields[]
            {
                new CustomReportFields(99999001, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.EnumNone, "data_table.oldclothing", true, true, false, "", ""),
                new CustomReportFields(99999002, 0, "data_table.salestype", "销售类型", 120, EnumFieldSummany.EnumNone, "MAX(data_table.salestype_order),data_table.salestype", true, true, false, "", ""),
                new CustomReportFields(99999003, 0, "data_table.st_sup_stycode", "供应商款式编号", 120, EnumFieldSummany.EnumNone, "data_table.st_sup_stycode", true, true, false, "", ""),

                new CustomReportFields(99999004, 0, "data_table.date_year", "登账年份", 100, EnumFieldSummany.EnumNone, "data_table.date_year", true, true, false, "", ""),
                new CustomReportFields(99999005, 0, "data_table.date_month", "登账月份", 100, EnumFieldSummany.EnumNone, "data_table.date_month", true, true, false, "", ""),
            });
            #endregion
            
            // The whole array, including the blanked calculated fields, is serialized into one
            // JSON string.
            entity.Data = JsonHelper.ModelToJson<CustomReportFieldsArray>(fieldsArray);
            return entity;
        }
        /// <summary>
        /// M0305 获取商品退厂单自定义报表数据
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.customoutdepot.data.get", "获取商品退厂单自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            // Data receives a SQL fragment, not result rows.
            CloudDataEntity entity = new CloudDataEntity();
            // All temporary-table work uses one report connection, which is disposed when the
            // block ends.
            using (var dbRep = self.GetDbReport())
            {
                // baseDA fills the shared lookup tables, and daOut fills this report's own data
                // table.
                DAPublicReportFields baseDA = new DAPublicReportFields();
                DAOutdepotReport daOut = new DAOutdepotReport();

                //生成相应表
                string temp_base_style = self.GetTempTable + "STYLE";
                // Each temp table name is the session's temp prefix plus a fixed suffix ("STYLE",
                // "MERCO", "DATA"), so the three names cannot collide with each other.
                baseDA.Insertbase_style(dbRep, temp_base_style, self.Params);

                string temp_base_merc_one = self.GetTempTable + "MERCO";
                // This table is later joined to data_table.depot_id, so it holds the depot-side
                // lookup rows.
                baseDA.Insertbase_merc_one(dbRep, temp_base_merc_one, self.Params);

                string tempTableName_Data = self.GetTempTable + "DATA";
                // The data table must exist before the two ALTER TABLE statements below add
                // columns to it.
                daOut.Insertdata_table(dbRep, tempTableName_Data, self.Params);
                //添加需要的字段
                dbRep.Execute("ALTER TABLE " + tempTableName_Data + " ADD selltype_order VARCHAR(50);", new { });
                // Fills selltype_order from selltype. The column has to be added first, and it is
                // what field 3004's grouping expression reads.
                baseDA.UpdateMainShowOrder(dbRep, tempTableName_Data, "selltype_order", "selltype", 3001, "", "", self.Params);

                // The same two steps, adding the column and then filling it, are repeated for
                // salestype, with 3010 passed where the bill-type step passed 3001.
                dbRep.Execute("ALTER TABLE " + tempTableName_Data + " ADD salestype_order VARCHAR(50);", new { });
                baseDA.UpdateMainShowOrder(dbRep, tempTableName_Data, "salestype_order", "salestype", 3010, "", "", self.Params);


                // The returned clause uses inner joins, so any data row whose style_id has no
                // match in the style table, or whose depot_id has no match in the depot table, is
                // left out of the report. The aliases must match the "data_table."-style prefixes
                // used in the field expressions.
                entity.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id",
                      tempTableName_Data, temp_base_style, temp_base_merc_one);
            }
            // The entity goes back to the caller after the using block closes, so only the SQL
            // text leaves this method.
            return entity;
        }

    }
}
