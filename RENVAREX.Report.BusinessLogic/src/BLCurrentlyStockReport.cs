/*
 * Serves the custom current-stock report in two calls: GetFields returns, as JSON, the catalogue
 * of columns a user may pick, and GetReportData fills temporary tables and returns only the SQL
 * FROM clause that names them. Catalogue expressions are written against the alias data_table,
 * which the FROM clause binds to the data temp table and inner-joins to the base_style and
 * base_merc_one temp tables. The cost-view flag from the request keeps cost-amount columns in the
 * catalogue but turns their expressions into null when the flag is false.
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
    /// Both endpoints follow the same contract: the field list names columns as data_table.xxx, so
    /// the alias in GetReportData's FROM text must not change without changing every field
    /// expression.
    /// </summary>
    [ApiAttr("自定义报表目前库存")]
    public class BLCurrentlyStockReport : BaseBusiness
    {
        /// <summary>
        /// Builds the catalogue in a fixed order. First come the core stock and amount columns,
        /// then the shared depot and style fields from BLPublicReportFields, then further price and
        /// store-attribute columns, and last the 99999xxx block. SetCalcField addresses columns by
        /// the numeric id passed to it, so the cost ids it names must already be in the list when
        /// it runs.
        /// </summary>
        [ApiAttr("report.customcurrently.fields.get", "获取目前库存自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            CloudDataEntity cdo = new CloudDataEntity();
            var list = new CustomReportFieldsArray();
            var plist = new BLPublicReportFields();
            // Request flags come from the posted object. A missing or false "byviewcost" takes the
            // no-cost branch below.
            var dbObject = self.GetDbObject;
            //按成本价字段权限
            var byviewcost = dbObject.GetBoolean("byviewcost");
            //按零售价字段权限
            var byviewprice = dbObject.GetBoolean("byviewprice");
            // Each entry gives an id, a 0, the field expression, a label, a column width, the
            // summary kind, and a seventh expression, followed by flags. SUM amount columns leave
            // the seventh expression empty. Most GROUP columns repeat their own column there.
            // sizeid instead uses MAX(data_table.size_showorder), so grouped sizes follow their
            // stored show order rather than the text of the size id.
            list.AddRange(new CustomReportFields[] {
                new CustomReportFields( 3028, 0, "data_table.jcsums", "库存款式实际成本金额",150, EnumFieldSummany.SUM,"",false, false, true ),
                new CustomReportFields( 3029, 0, "data_table.hcsums", "库存款式计划成本金额",150, EnumFieldSummany.SUM,"",false, false, true ),
                new CustomReportFields( 9406, 0, "data_table.zt_jcostnums", "在途款式实际成本金额",150, EnumFieldSummany.SUM,"",false, false, true ),
                new CustomReportFields( 9407, 0, "data_table.zt_jhostnums", "在途款式计划成本金额",150, EnumFieldSummany.SUM,"",false, false, true ),
                new CustomReportFields( 9408, 0, "data_table.jcostallnums", "总库存款式实际成本金额",150, EnumFieldSummany.SUM,"",false, false, true ),
                new CustomReportFields( 9409, 0, "data_table.hcostallnums", "总库存款式计划成本金额",150, EnumFieldSummany.SUM,"",false, false, true ),
                new CustomReportFields( 3007, 0, "data_table.depotid", "仓库编号",77, EnumFieldSummany.GROUP, "data_table.depotid",true,true ),
                new CustomReportFields( 3008, 0, "data_table.depot_name", "仓库名称",80, EnumFieldSummany.GROUP, "data_table.depot_name",true,true ),
                new CustomReportFields( 3134, 0, "data_table.Allnum", "总库存",80, EnumFieldSummany.SUM,"",false, false, true ),
                new CustomReportFields( 3017, 0, "data_table.clothingid", "货号",120, EnumFieldSummany.GROUP, "data_table.clothingid",true,true ),
                new CustomReportFields( 3018, 0, "data_table.styleid", "款式编码",100, EnumFieldSummany.GROUP, "data_table.styleid",true,true ),
                new CustomReportFields( 3019, 0, "data_table.style_name", "款式名称",120, EnumFieldSummany.GROUP, "data_table.style_name",true ,true),
                new CustomReportFields( 3020, 0, "data_table.style_help", "款式助记码",90, EnumFieldSummany.GROUP, "data_table.style_help",true,true ),
                new CustomReportFields( 3021, 0, "data_table.colorid", "颜色编号",80, EnumFieldSummany.GROUP, "data_table.colorid",true,true ),
                new CustomReportFields( 3022, 0, "data_table.color_name", "颜色名称",80, EnumFieldSummany.GROUP, "data_table.color_name",true,true ),
                new CustomReportFields( 3023, 0, "data_table.sizeid", "款式尺码",80, EnumFieldSummany.GROUP, "MAX(data_table.size_showorder)",true,true ),
                new CustomReportFields( 3024, 0, "data_table.k_num", "库存数量",60, EnumFieldSummany.SUM,"",false, false, true ),
                new CustomReportFields( 3025, 0, "data_table.kp_num", "当前可配数量",80, EnumFieldSummany.SUM,"",false, false, true ),
                new CustomReportFields( 3026, 0, "data_table.zt_num", "结束日期在途数量",120, EnumFieldSummany.SUM,"",false, false, true ),
                new CustomReportFields( 3027, 0, "data_table.xpsums", "库存款式现价金额",120, EnumFieldSummany.SUM,"",false, false, true ),
                new CustomReportFields( 3030, 0, "data_table.st_level", "店铺等级",150, EnumFieldSummany.GROUP, "",true,true ),
                new CustomReportFields( 3135, 0, "data_table.defseatid", "款式默认仓位",150, EnumFieldSummany.GROUP, "data_table.defseatid",true, true ),
                new CustomReportFields( 3136, 0, "data_table.unit", "计量单位",80, EnumFieldSummany.GROUP, "data_table.unit",true,true ),
            });
            // Without cost permission, these six actual and planned cost amounts stay selectable
            // but are computed as the literal null, so they show empty. Current-price and
            // original-price amounts such as 3027 or 9403 are not affected.
            if (!byviewcost)
            {
                list.SetCalcField(3028, "null", "无成本价权限，显示为空");
                list.SetCalcField(3029, "null", "无成本价权限，显示为空");
                list.SetCalcField(9406, "null", "无成本价权限，显示为空");
                list.SetCalcField(9407, "null", "无成本价权限，显示为空");
                list.SetCalcField(9408, "null", "无成本价权限，显示为空");
                list.SetCalcField(9409, "null", "无成本价权限，显示为空");
            }
            // Shared depot columns come from BLPublicReportFields and are appended unchanged.
            list.AddRange(plist.GetDepotFields());
            // The cost flag is passed on, so whether style-level cost columns are hidden is
            // decided inside GetStyleFields, not by the SetCalcField calls above.
            list.AddRange(plist.GetStyleFields(byviewcost));
            // These are in-transit and total original or current price amounts plus store and
            // style attribute columns. Their ids 9401–9418 interleave with 9406–9409, which were
            // added in the first block, so a new id here must not reuse one of those.
            list.AddRange(new CustomReportFields[]
            {
                new CustomReportFields(9401, 0, "data_table.zt_jnums", "在途款式原价金额", 120, EnumFieldSummany.SUM, "",false, false, true),
                new CustomReportFields(9402, 0, "data_table.zt_xnums", "在途款式现价金额", 120, EnumFieldSummany.SUM, "",false, false, true),
                new CustomReportFields(9403, 0, "data_table.jpsums", "库存款式原价金额", 120, EnumFieldSummany.SUM, "",false,false,true),               
                new CustomReportFields(9404, 0, "data_table.jallnums", "总库存款式原价金额", 120, EnumFieldSummany.SUM, "",false, false, true),
                new CustomReportFields(9405, 0, "data_table.xallnums", "总库存款式现价金额", 120, EnumFieldSummany.SUM, "",false, false, true),
                new CustomReportFields(9410, 0, "data_table.depotst_area", "店铺属性-地区档案",120, EnumFieldSummany.GROUP, "data_table.depotst_area",true, true),
                new CustomReportFields(9411, 0, "data_table.depotst_level", "店铺属性-店铺等级",120, EnumFieldSummany.GROUP, "data_table.depotst_level",true, true),
                new CustomReportFields(9412, 0, "data_table.st_depotclassify", "店铺属性-店铺分级",120, EnumFieldSummany.GROUP, "data_table.st_depotclassify",true, true),
                new CustomReportFields(9413, 0, "data_table.st_depotarea", "店铺属性-店铺分区",120, EnumFieldSummany.GROUP, "data_table.st_depotarea",true, true),
                new CustomReportFields(9414, 0, "data_table.st_commissioner", "店铺属性-专员分区",120, EnumFieldSummany.GROUP, "data_table.st_commissioner",true, true),
                new CustomReportFields(9415, 0, "data_table.style_label", "款式说明",120, EnumFieldSummany.GROUP, "data_table.style_label",true, true),
                new CustomReportFields(9416, 0, "data_table.st_sell_label", "款式卖点说明",120, EnumFieldSummany.GROUP, "data_table.st_sell_label",true, true),
                new CustomReportFields(9417, 0, "data_table.px_price", "批发价",80, EnumFieldSummany.GROUP, "data_table.px_price",true, true),
                new CustomReportFields(9418, 0, "data_table.k_price", "大客价",80, EnumFieldSummany.GROUP, "data_table.k_price",true, true),
            });
            // Extension columns use the 99999001 range. size_name orders by MAX(size_showorder),
            // the same way as sizeid, so both size columns sort alike.
            list.AddRange(new CustomReportFields[]
            {
                new CustomReportFields(99999001, 0, "data_table.st_sup_area", "店铺督导分区",120, EnumFieldSummany.GROUP, "data_table.st_sup_area",true, true),
                new CustomReportFields(99999002, 0, "data_table.size_name", "尺码名称",120, EnumFieldSummany.GROUP, "MAX(data_table.size_showorder)",true, true),
                new CustomReportFields(99999003, 0, "data_table.seatid", "仓库货位",120, EnumFieldSummany.GROUP, "data_table.seatid",true, true),
                new CustomReportFields(99999004, 0, "data_table.oldclothing", "旧货号",120, EnumFieldSummany.GROUP, "data_table.oldclothing",true, true),
                new CustomReportFields(99999005, 0, "data_table.suppliername", "供应商",100, EnumFieldSummany.GROUP, "data_table.suppliername",true, true),
                new CustomReportFields(99999006, 0, "data_table.st_sup_stycode", "供应商款式编号",100, EnumFieldSummany.GROUP, "data_table.st_sup_stycode",true, true),
            });
            // The whole list, including the null-expression cost columns, is serialized in the
            // order built above.
            cdo.Data = JsonHelper.ModelToJson(list);
            return cdo;
        }

        /// <summary>
        /// Returns no rows. It prepares three temp tables in the report database and hands back a
        /// FROM clause over them. The style and merchant tables must exist before the data table is
        /// built and the clause is returned.
        /// </summary>
        [ApiAttr("report.customcurrently.data.get", "获取目前库存自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity cdo = new CloudDataEntity();
            using (var db = this.self.GetDbReport())
            {
                var dao_report = new DAPublicReportFields();
                var dao = new DACurrentlyStockReport();
                // Each temp table name is the request's GetTempTable prefix plus a fixed suffix
                // (STYLE, MERCO, DATA), so the three tables of one request get distinct names.
                string tmp_styletable = self.GetTempTable + "STYLE";
                dao_report.Insertbase_style(db, tmp_styletable, self.Params);
                string tmp_mercotwotable = self.GetTempTable + "MERCO";
                dao_report.Insertbase_merc_one(db, tmp_mercotwotable, self.Params);
                string tmp_datatable = self.GetTempTable + "DATA";
                // The posted array is passed only to the data-table insert. The two base tables
                // are filled from self.Params alone.
                var list = this.self.GetDbArray;
                dao.Insertdata_table(db, tmp_datatable, this.self.Params, list);
                // Because both joins are inner, a data row whose style_id has no row in the style
                // table, or whose depot_id has no row in the merchant table, drops out of the
                // report.
                cdo.Data = string.Format(
@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id",
   tmp_datatable, tmp_styletable, tmp_mercotwotable);
            }

            return cdo;
        }
    }
}
