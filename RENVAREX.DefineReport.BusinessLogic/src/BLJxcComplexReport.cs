/*
 * Builds a configurable cross-tab report of stock movements. GetReportParams publishes the filter
 * form, the grouping choices from get_filter_dtype and the name of the query method. Query runs
 * the data-access steps, fetches the size-column data for each movement category and packs it as
 * JSON into one DbObject keyed by category. It passes that object to get_report_fields, which
 * reads the same request filters through self.Get to choose the row-header columns for the
 * grouping and the size column groups for each enabled movement. The result carries column
 * definitions in MessageInfo, SQL select text in Data and the row-number field name in Value.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 自定义报表->进销存综合交叉汇总表
    /// </summary>
    [ApiAttr("进销存综合交叉汇总报表")]
    public class BLJxcComplexReport : BaseBusiness
    {

        #region 报表配置

        /// <summary>
        /// Registers the report's filter form. The filter keys declared here are the keys
        /// get_report_fields reads back through self.Get, so a key renamed here must be renamed
        /// there too.
        /// </summary>
        [ApiAttr("report.complex.jxc.stock.get", "进销存综合交叉汇总报表")]
        public CloudDataEntity GetReportParams()
        {
            var result = new CloudDataEntity();
            // The register is filled step by step and serialized only at the end, so every Add
            // call must come before ModelToJson.
            var register_obj = new DefineReportRegister();
            register_obj.report_type = EnumDefineReport.CustomQueryWare;//自定义上传类别
            register_obj.AddPower(EnumDefinePower.看成本资料);//权限说明
            register_obj.AddPower(EnumDefinePower.系统参数设置);//权限说明
            //查询条件
            register_obj.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.D_D,"filter_date","按日期查询","查询条件",null,null,false),
                 new DefineReportParam(EnumDefineParam.D_D,"filter_begdate","开始日期","查询条件",DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.D_D,"filter_enddate","结束日期","查询条件",DateTime.Now),
                new DefineReportParam(EnumDefineParam.D_B,"filter_qckc","期初库存","查询条件",true),
                new DefineReportParam(EnumDefineParam.D_B,"filter_indepot","生产入库单","查询条件",true),
                new DefineReportParam(EnumDefineParam.D_B,"filter_outdepot","次品退货单","查询条件",true),
                new DefineReportParam(EnumDefineParam.D_B,"filter_sell","商品发货单","查询条件",true),
                new DefineReportParam(EnumDefineParam.D_B,"filter_outindent","商品退货单","查询条件",true),
                new DefineReportParam(EnumDefineParam.D_B,"filter_retail","零售单","查询条件",true),
                new DefineReportParam(EnumDefineParam.D_B,"filter_moveset","调拨发货单","查询条件",true),
                new DefineReportParam(EnumDefineParam.D_B,"filter_moveget","调拨收货单","查询条件",true),
                new DefineReportParam(EnumDefineParam.D_B,"filter_inventory","仓店盘点单","查询条件",true),
                new DefineReportParam(EnumDefineParam.D_B,"filter_qmkc","期末库存","查询条件",true),
                new DefineReportParam(EnumDefineParam.D_B,"filter_zckc","总仓库存","查询条件",false),
                new DefineReportParam(EnumDefineParam.D_B,"filter_qmkcinztkc","期末库存包含在途","查询条件",false),
                new DefineReportParam(EnumDefineParam.SELECT,"filter_dtype","汇总方式","默认","按款色汇总",get_filter_dtype(),true),
                new DefineReportParam(EnumDefineParam.D_INT,"filter_width","尺码列宽度","查询条件",55)//宽度
            });
            register_obj.report_query = "Query";
            // The whole register goes back as JSON text in Data, not as an object.
            result.Data = JsonHelper.ModelToJson(register_obj);
            return result;
        }

        #region 构造select所需数据
        /// <summary>
        /// Supplies the nine grouping options for the filter_dtype select, each as a DbObject with
        /// a single value key. get_report_fields compares filter_dtype against these same texts by
        /// exact equality. Editing a label here without editing the matching comparison leaves that
        /// grouping with only the xuhao column.
        /// </summary>
        private DbArray get_filter_dtype()
        {
            var result = new DbArray();
            result.Add(new DbObject("value","按款色汇总"));
            result.Add(new DbObject("value", "按店铺+款式+颜色+计划上货日期汇总"));
            result.Add(new DbObject("value", "按店铺+款色汇总"));
            result.Add(new DbObject("value", "按款式汇总"));
            result.Add(new DbObject("value", "按店铺+款式汇总"));
            result.Add(new DbObject("value", "按款式+店铺汇总"));
            result.Add(new DbObject("value", "按店铺汇总"));
            result.Add(new DbObject("value", "按款式小类汇总"));
            result.Add(new DbObject("value", "按波段+款色+店铺汇总"));
            return result;
        }
        #endregion
        #endregion

        #region 构造自定义报表字段
        /// <summary>
        /// Builds the column list sent to the client: first the xuhao row-number column, then the
        /// row-header columns for the chosen grouping, then size column groups for each enabled
        /// movement. rises_obj must already hold the JSON arrays built in Query, under the key
        /// names used there. For dispatch, returns and in-transit stock those key names differ from
        /// the flag names.
        /// </summary>
        private CustomReportFieldsArray get_report_fields(DbObject rises_obj)
        {
            var result = new CustomReportFieldsArray();
            result.AddRange(new CustomReportFields[] {
                new CustomReportFields("xuhao","序号",55, EnumFieldSummany.LEFT,"","")
            });
            // The grouping checks are separate ifs rather than else-if. Each compares the same
            // value against a different text, so at most one block runs. A value matching none of
            // them adds no header columns.
            if(self.Get("filter_dtype").Value=="按款色汇总")
            {
                //分行表头必备
                result.AddRange(new CustomReportFields[] {
                    new CustomReportFields("styleid","款式编号", 90, EnumFieldSummany.N,"",""),
                    new CustomReportFields("style_name", "款式名称", 110,EnumFieldSummany.N,"",""),
                    new CustomReportFields("colorid", "颜色编号", 77,EnumFieldSummany.N,"",""),
                    new CustomReportFields("color_name", "颜色名称", 77,EnumFieldSummany.N,"",""),
                    new CustomReportFields("x_price", "款式现价", 66, EnumFieldSummany.N,"","")
                });
            }
            // Same header as the shop+style+colour grouping, with st_dh_date inserted before the
            // price.
            if (self.Get("filter_dtype").Value == "按店铺+款式+颜色+计划上货日期汇总")
            {
                //分行表头必备
                result.AddRange(new CustomReportFields[] {
                    new CustomReportFields("depotid","店铺编号", 90, EnumFieldSummany.N,"",""),
                    new CustomReportFields("depot_name", "店铺名称", 110,EnumFieldSummany.N,"",""),
                    new CustomReportFields("styleid","款式编号", 90, EnumFieldSummany.N,"",""),
                    new CustomReportFields("style_name", "款式名称", 110,EnumFieldSummany.N,"",""),
                    new CustomReportFields("colorid", "颜色编号", 77,EnumFieldSummany.N,"",""),
                    new CustomReportFields("color_name", "颜色名称", 77,EnumFieldSummany.N,"",""),
                    new CustomReportFields("st_dh_date", "计划上货日期", 77,EnumFieldSummany.N,"",""),
                    new CustomReportFields("x_price", "款式现价", 66, EnumFieldSummany.N,"","")
                });
            }
            // Shop, style and colour with price, without the planned delivery date.
            if(self.Get("filter_dtype").Value== "按店铺+款色汇总")
            {
                //分行表头必备
                result.AddRange(new CustomReportFields[] {
                    new CustomReportFields("depotid","店铺编号", 90, EnumFieldSummany.N,"",""),
                    new CustomReportFields("depot_name", "店铺名称", 110,EnumFieldSummany.N,"",""),
                    new CustomReportFields("styleid","款式编号", 90, EnumFieldSummany.N,"",""),
                    new CustomReportFields("style_name", "款式名称", 110,EnumFieldSummany.N,"",""),
                    new CustomReportFields("colorid", "颜色编号", 77,EnumFieldSummany.N,"",""),
                    new CustomReportFields("color_name", "颜色名称", 77,EnumFieldSummany.N,"",""),
                    new CustomReportFields("x_price", "款式现价", 66, EnumFieldSummany.N,"","")
                });
            }
            // The style-only grouping keeps the price but drops the colour and shop columns.
            if (self.Get("filter_dtype").Value == "按款式汇总")
            {
                //分行表头必备
                result.AddRange(new CustomReportFields[] {
                    new CustomReportFields("styleid","款式编号", 90, EnumFieldSummany.N,"",""),
                    new CustomReportFields("style_name", "款式名称", 110, EnumFieldSummany.N,"",""),
                    new CustomReportFields("x_price", "款式现价", 66, EnumFieldSummany.N,"","")
                });
            }
            // Shop first, then style and price, with no colour columns.
            if (self.Get("filter_dtype").Value == "按店铺+款式汇总")
            {
                //分行表头必备
                result.AddRange(new CustomReportFields[] {
                    new CustomReportFields("depotid","店铺编号", 90, EnumFieldSummany.N,"",""),
                    new CustomReportFields("depot_name", "店铺名称", 110,EnumFieldSummany.N,"",""),
                    new CustomReportFields("styleid","款式编号", 90, EnumFieldSummany.N,"",""),
                    new CustomReportFields("style_name", "款式名称", 110, EnumFieldSummany.N,"",""),
                    new CustomReportFields("x_price", "款式现价", 66, EnumFieldSummany.N,"","")
                });
            }
            // Same fields as the shop+style grouping, but the style columns and price come first
            // and the shop columns follow.
            if (self.Get("filter_dtype").Value == "按款式+店铺汇总")
            {
                //分行表头必备
                result.AddRange(new CustomReportFields[] {
                    new CustomReportFields("styleid","款式编号", 90, EnumFieldSummany.N,"",""),
                    new CustomReportFields("style_name", "款式名称", 110, EnumFieldSummany.N,"",""),
                    new CustomReportFields("x_price", "款式现价", 66, EnumFieldSummany.N,"",""),
                    new CustomReportFields("depotid","店铺编号", 90, EnumFieldSummany.N,"",""),
                    new CustomReportFields("depot_name", "店铺名称", 110,EnumFieldSummany.N,"","")
                });
            }
            // The shop-only grouping shows no style, colour or price columns.
            if (self.Get("filter_dtype").Value == "按店铺汇总")
            {
                //分行表头必备
                result.AddRange(new CustomReportFields[] {
                    new CustomReportFields("depotid","店铺编号", 90, EnumFieldSummany.N,"",""),
                    new CustomReportFields("depot_name", "店铺名称", 110, EnumFieldSummany.N,"","")
                });
            }
            // The style subcategory grouping has the single header column st_xl and no price
            // column.
            if (self.Get("filter_dtype").Value == "按款式小类汇总")
            {
                //分行表头必备
                result.AddRange(new CustomReportFields[] {
                    new CustomReportFields("st_xl","款式小类", 90, EnumFieldSummany.N,"","")
                });
            }
            // The wave grouping puts st_bd first, then style, colour and price, and the shop
            // columns last.
            if (self.Get("filter_dtype").Value == "按波段+款色+店铺汇总")
            {
                //分行表头必备
                result.AddRange(new CustomReportFields[] {
                    new CustomReportFields("st_bd","款式波段", 90, EnumFieldSummany.N,"",""),
                    new CustomReportFields("styleid","款式编号", 90, EnumFieldSummany.N,"",""),
                    new CustomReportFields("style_name", "款式名称", 110,EnumFieldSummany.N,"",""),
                    new CustomReportFields("colorid", "颜色编号", 77,EnumFieldSummany.N,"",""),
                    new CustomReportFields("color_name", "颜色名称", 77,EnumFieldSummany.N,"",""),
                    new CustomReportFields("x_price", "款式现价", 66, EnumFieldSummany.N,"",""),
                    new CustomReportFields("depotid","店铺编号", 90, EnumFieldSummany.N,"",""),
                    new CustomReportFields("depot_name", "店铺名称", 110, EnumFieldSummany.N,"","")
                });
            }
            //尺码需根据选择动态添加
            if (self.Get("filter_qckc").ToBool())
                new BLPublicReportRisesFields().SingleRisesFields3(result,JsonHelper.JsonToDbArray(rises_obj.GetString("filter_qckc")),"col_field","期初库存","sizeid", true, "qckc_total", "期初库存", self.Get("filter_width").AsInt32);
            // Each enabled movement calls SingleRisesFields3 with the result list and that
            // movement's size array from rises_obj. It also passes the category header, a total
            // field named after the category with _total, and the width from filter_width. The
            // return value is not used. The calls run in a fixed order: opening stock, inbound
            // groups, outbound groups, stock count, closing and in-transit stock, then head-office
            // stock.
            if (self.Get("filter_indepot").ToBool())
                new BLPublicReportRisesFields().SingleRisesFields3(result,JsonHelper.JsonToDbArray(rises_obj.GetString("filter_indepot")), "col_field", "A入库|生产入库", "sizeid", true, "indepot_total", "A入库|生产入库", self.Get("filter_width").AsInt32);
            // filter_sell drives two groups: the receiving side here, read from filter_sellget,
            // and the dispatch side further down, read from filter_sellset. Both are added only
            // when the flag is true.
            if (self.Get("filter_sell").ToBool())
                new BLPublicReportRisesFields().SingleRisesFields3(result, JsonHelper.JsonToDbArray(rises_obj.GetString("filter_sellget")), "col_field", "A入库|发货收货", "sizeid", true, "sellget_total", "A入库|发货收货", self.Get("filter_width").AsInt32);
            if (self.Get("filter_moveget").ToBool())
                new BLPublicReportRisesFields().SingleRisesFields3(result, JsonHelper.JsonToDbArray(rises_obj.GetString("filter_moveget")), "col_field", "A入库|调拨收货", "sizeid", true, "moveget_total", "A入库|调拨收货", self.Get("filter_width").AsInt32);
            // filter_outindent likewise drives both the returns-received group here and the
            // returns-dispatched group from filter_outindentset below.
            if (self.Get("filter_outindent").ToBool())
                new BLPublicReportRisesFields().SingleRisesFields3(result, JsonHelper.JsonToDbArray(rises_obj.GetString("filter_outindentget")), "col_field", "A入库|退货收货", "sizeid", true, "outindentget_total", "A入库|退货收货", self.Get("filter_width").AsInt32);
            

            // The outbound groups share the B出库| header prefix, as the inbound groups above share
            // A入库|.
            if (self.Get("filter_retail").ToBool())
                new BLPublicReportRisesFields().SingleRisesFields3(result, JsonHelper.JsonToDbArray(rises_obj.GetString("filter_retail")), "col_field", "B出库|商品零售", "sizeid", true, "retail_total", "B出库|商品零售", self.Get("filter_width").AsInt32);
            if (self.Get("filter_outdepot").ToBool())
                new BLPublicReportRisesFields().SingleRisesFields3(result, JsonHelper.JsonToDbArray(rises_obj.GetString("filter_outdepot")), "col_field", "B出库|次品退货", "sizeid", true, "outdepot_total", "B出库|次品退货", self.Get("filter_width").AsInt32);
            if (self.Get("filter_sell").ToBool())
                new BLPublicReportRisesFields().SingleRisesFields3(result, JsonHelper.JsonToDbArray(rises_obj.GetString("filter_sellset")), "col_field", "B出库|商品发货", "sizeid", true, "sellset_total", "B出库|商品发货", self.Get("filter_width").AsInt32);
            if (self.Get("filter_moveset").ToBool())
                new BLPublicReportRisesFields().SingleRisesFields3(result, JsonHelper.JsonToDbArray(rises_obj.GetString("filter_moveset")), "col_field", "B出库|调拨发货", "sizeid", true, "moveset_total", "B出库|调拨发货", self.Get("filter_width").AsInt32);
            if (self.Get("filter_outindent").ToBool())
                new BLPublicReportRisesFields().SingleRisesFields3(result, JsonHelper.JsonToDbArray(rises_obj.GetString("filter_outindentset")), "col_field", "B出库|退货发货", "sizeid", true, "outindentset_total", "B出库|退货发货", self.Get("filter_width").AsInt32);


            // Stock-count columns come after every inbound and outbound group.
            if (self.Get("filter_inventory").ToBool())
                new BLPublicReportRisesFields().SingleRisesFields3(result, JsonHelper.JsonToDbArray(rises_obj.GetString("filter_inventory")), "col_field", "商品盘点", "sizeid", true, "inventory_total", "商品盘点", self.Get("filter_width").AsInt32);
            if (self.Get("filter_qmkc").ToBool())
                new BLPublicReportRisesFields().SingleRisesFields3(result, JsonHelper.JsonToDbArray(rises_obj.GetString("filter_qmkc")), "col_field", "期末库存", "sizeid", true, "qmkc_total", "期末库存", self.Get("filter_width").AsInt32);
            // The in-transit group is tied to filter_qmkc rather than a flag of its own. It reads
            // the filter_ztkc array, which Query fills from the K在途库存 segment.
            if (self.Get("filter_qmkc").ToBool())
                new BLPublicReportRisesFields().SingleRisesFields3(result, JsonHelper.JsonToDbArray(rises_obj.GetString("filter_ztkc")), "col_field", "期末库存|在途库存", "sizeid", true, "ztkc_total", "期末库存|在途库存", self.Get("filter_width").AsInt32);
            // Head-office stock defaults to false in the filter form, so this group appears only
            // when filter_zckc is set.
            if (self.Get("filter_zckc").ToBool())
                new BLPublicReportRisesFields().SingleRisesFields3(result, JsonHelper.JsonToDbArray(rises_obj.GetString("filter_zckc")), "col_field", "总仓库存", "sizeid", true, "zckc_total", "总仓库存", self.Get("filter_width").AsInt32);
            return result;
        }
        #endregion
        #region 报表查询
        /// <summary>
        /// Runs the report on one DbReport, which is disposed when the using block ends.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbReport db = self.GetDbReport())
            {

                // One data-access instance runs every step. temp_main_table and temp_column are
                // strings returned by earlier steps and passed into later ones, so the calls must
                // keep this order.
                DAJxcComplexReport da = new DAJxcComplexReport();
                //1.查询基础内容
                string temp_main_table = da.QueryMainReport(db, self.Params);

                //2.动态查询列
                string temp_column = da.QueryColumn(db, temp_main_table, self.Params);
                //3.查询需要做列转行的数据
                var cloumn_ls = da.QueryColumnNumber(db, temp_column, self.Params);
                
                // When QueryColumnNumber returns no entries, nothing is added to result:
                // MessageInfo, Data and Value stay unset and an empty entity is returned.
                if (cloumn_ls.Count > 0)
                {
                    //4.查询分段数据(为前台构造自定义字段准备数据)
                    DbObject rises_obj = new DbObject();
                    // Fourteen segments are queried from temp_column, D and E twice each for the
                    // two sides of dispatch and returns, whether or not their flags are set. Each
                    // is stored as JSON text under the key get_report_fields reads.
                    rises_obj.Add("filter_qckc", JsonHelper.ModelToJson(da.QueryColumnData(db, temp_column, "A期初库存")));
                    rises_obj.Add("filter_indepot", JsonHelper.ModelToJson(da.QueryColumnData(db, temp_column, "B生产入库")));
                    rises_obj.Add("filter_outdepot", JsonHelper.ModelToJson(da.QueryColumnData(db, temp_column, "C次品退货")));
                    rises_obj.Add("filter_sellset", JsonHelper.ModelToJson(da.QueryColumnData(db, temp_column, "D商品发货")));
                    rises_obj.Add("filter_sellget", JsonHelper.ModelToJson(da.QueryColumnData(db, temp_column, "D发货收货")));
                    rises_obj.Add("filter_outindentset", JsonHelper.ModelToJson(da.QueryColumnData(db, temp_column, "E商品退货")));
                    rises_obj.Add("filter_outindentget", JsonHelper.ModelToJson(da.QueryColumnData(db, temp_column, "E退货收货")));
                    rises_obj.Add("filter_retail", JsonHelper.ModelToJson(da.QueryColumnData(db, temp_column, "F商品零售")));
                    rises_obj.Add("filter_moveset", JsonHelper.ModelToJson(da.QueryColumnData(db, temp_column, "G调拨发货")));
                    rises_obj.Add("filter_moveget", JsonHelper.ModelToJson(da.QueryColumnData(db, temp_column, "H调拨收货")));
                    rises_obj.Add("filter_inventory", JsonHelper.ModelToJson(da.QueryColumnData(db, temp_column, "I商品盘点")));
                    rises_obj.Add("filter_qmkc", JsonHelper.ModelToJson(da.QueryColumnData(db, temp_column, "J期末库存")));
                    rises_obj.Add("filter_ztkc", JsonHelper.ModelToJson(da.QueryColumnData(db, temp_column, "K在途库存")));
                    rises_obj.Add("filter_zckc", JsonHelper.ModelToJson(da.QueryColumnData(db, temp_column, "L总仓库存")));

                    // Column definitions are built only after every rises_obj entry is added,
                    // because get_report_fields reads them. They go back as JSON in MessageInfo.
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields(rises_obj));
                    //5.最终列转行
                    result.Data = "select * from " + da.QueryData_Pivot(db, temp_main_table, temp_column, cloumn_ls, self.Params) + " as tb";
                    //行号
                    result.Value = "xuhao";
                }
            }
            // Data holds SQL text selecting from the pivot result aliased tb, not the rows
            // themselves. Value names xuhao, the column get_report_fields always adds first.
            return result;
        }
        #endregion
    }
}
