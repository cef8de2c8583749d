/*
 * Serves the difference reports over the bills a user selected, each endpoint reached through the
 * key in its ApiAttr. A data endpoint opens the report connection and turns the JSON array in the
 * "data" request value into one bill string with GetParams. It then has DADifferenceQuantity fill
 * a table and hands back SQL text that the caller runs later. A field endpoint returns the
 * matching column layout as JSON, so its column names have to agree with that table. Plugin
 * endpoints run their summary query at once and return the rows as JSON, and the 2D stocktake pair
 * both fetch one size list so their dynamic columns line up.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ExtReport.DataAccess;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RENVAREX.ExtReport.BusinessLogic
{
    /// <summary>
    /// Difference reports for selected bills. Most reports come as a trio: a data method that fills
    /// a temp table and returns the select over it, a field method that returns the column layout,
    /// and sometimes a plugin method that returns summary rows as JSON.
    /// </summary>
    [ApiAttr("查看差异")]
    public class BLDifferenceQuantity : BaseBusiness
    {
        #region SellDiffReport
          
        /// <summary>
        /// Data endpoint of the allocation-against-shipping report. Its output only makes sense
        /// read with SellDiffReportFilter, whose column names describe the table filled here.
        /// </summary>
        [ApiAttr("report.define.selldiffdata.register","查看配发差异-数据")]
        public CloudDataEntity SellDiffReportRegister()
        {
            // The report connection is disposed when this block ends. Everything that needs it,
            // including filling the temp table, has to happen inside.
            using (var db = this.self.GetDbReport())
            {
                // Only Data is set on the result. For data endpoints it holds SQL text; for field
                // and plugin endpoints it holds JSON.
                CloudDataEntity data = new CloudDataEntity();
                // The class has no fields, so each request builds its own data-access object and
                // nothing carries over between calls.
                DADifferenceQuantity da = new DADifferenceQuantity();
                // The name is read once into a local so that the fill call and the select text
                // below refer to the same table.
                string tableName = this.self.GetTempTable;
                // The selected bills arrive as a JSON array in the "data" request value, not in
                // Params. The same value is read again by the matching field method of the 2D
                // report.
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                // GetParams turns the JSON array of selected bills into the single string that
                // every data-layer call here takes. An empty selection still reaches the data
                // layer as whatever string GetParams gives for it.
                string  bill_id = da.GetParams(bill_ids);
                 // This fills tableName as a side effect; nothing is returned. It must run before
                 // the select text below is used.
                 da.GetSellDiffRepot(db,this.self.Params,bill_id,tableName);
                 // Data holds SQL text, not rows. It is run after this method returns, so the temp
                 // table filled above must still be readable then. No cynums filter is applied
                 // here, so lines with no difference are listed too.
                 data.Data = string.Format("select * from {0} order by oid;",tableName);
                return data;
            }

        }

        /// <summary>
        /// Field endpoint for the allocation report. It reads no request values and touches no
        /// database, so it returns the same layout whatever bills are selected.
        /// </summary>
        [ApiAttr("report.define.selldifffilter.register","查看配发差异-字段")]
        public CloudDataEntity SellDiffReportFilter()
        {
            // Because no connection is opened here, this layout can be fetched before or after the
            // data endpoint without depending on it.
            CloudDataEntity data = new CloudDataEntity();
            // The list is filled once with AddRange. The id passed first to each entry is separate
            // from the column name, and the name is what has to match the temp table.
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
              
            // Field names must match the column names of the temp table built by GetSellDiffRepot,
            // or the column stays empty. Entries marked "SUM" get a total in the summary row; the
            // others do not.
            fields.AddRange(new CloudFieldEntity[]
            {  new CloudFieldEntity(101000,"oid","序号",60),
               new CloudFieldEntity(101001,"code","单据编号",165),  
               new CloudFieldEntity(101002,"selltype","单据类型",100),
               new CloudFieldEntity(101003,"sdepot_code","发货地编号",100),
               new CloudFieldEntity(101004,"sdepot_name","发货地名称",100),
               new CloudFieldEntity(101005,"depot_code","收货地编号",100),
               new CloudFieldEntity(101006,"depot_name","收货地名称",100),
               new CloudFieldEntity(101007,"salestype","销售类型",100),
               new CloudFieldEntity(101008,"comment","单据备注",100),
               new CloudFieldEntity(101009,"isreceipt","是否收货",60),
               new CloudFieldEntity(101010,"clothingid","款号",100),
               new CloudFieldEntity(101011,"style_code","款式编码",100),
               new CloudFieldEntity(101012,"style_name","款式名称",100),
               new CloudFieldEntity(101013,"color_code","颜色编码",100),
               new CloudFieldEntity(101014,"color_name","颜色名称",100),
               new CloudFieldEntity(101015,"size_code","尺码",80),
               new CloudFieldEntity(101017,"phnums","配货数量",80.0,"","SUM"),
               new CloudFieldEntity(101018,"fhnums","发货数量",80.0,"","SUM"),
               new CloudFieldEntity(101019,"cynums","差异数量",80.0,"","SUM"),
               new CloudFieldEntity(101020,"x_price","现价",80.0),
               new CloudFieldEntity(101021,"discount","折扣",80.0),
               new CloudFieldEntity(101022,"s_price","结算价",80.0,"","SUM"),
               new CloudFieldEntity(101023,"spsums","结算金额",80.0,"","SUM"),
            });
            // The layout is sent as JSON. The order of this list is the order the columns appear
            // in.
            data.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(fields);
            // Data here is JSON text, unlike the data endpoint above whose Data is a SQL
            // statement.
            return  data;
        }


        #endregion

        #region SellpluginReport

        /// <summary>
        /// Plugin for the allocation report. It parses the same "data" bills as
        /// SellDiffReportRegister but uses no temp table, so nothing has to stay readable after the
        /// connection closes.
        /// </summary>
        [ApiAttr("report.define.selldiffdata.plugin.register", "查看配发差异-插件")]
        public CloudDataEntity SellpluginReport()
        {
            // Both the query and the serialisation happen before this block ends, so
            // GetSellpluginRepot has finished with its rows before db is disposed.
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                // Parsing "data" the same way as the data endpoint means the grid and its summary
                // get the same bill string when the caller sends the same value to both.
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string bill_id = da.GetParams(bill_ids);
                // Plugins return the summary rows themselves, serialised to JSON, instead of a SQL
                // text. So they run their query inside this using block while the report
                // connection is open.
                data.Data = JsonHelper.ModelToJson<DbArray>(da.GetSellpluginRepot(db, this.self.Params, bill_id));
                return data;
            }

        }
        #endregion

        #region QuotaDiffReport
        /// <summary>
        /// The quota report has two difference columns, demand against allocation and demand
        /// against shipping. Both come from GetQuotaDiffRepot, with no filter on zero rows.
        /// </summary>
        [ApiAttr("report.define.quotadiffdata.register","查看需求配货差异-数据")]
        public CloudDataEntity QuotaDiffReportRegister()
        {
            // As in the allocation report, the connection is used only for the fill. The select
            // text returned below is run later against the filled table.
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                // Temp table name taken from the request context. The same value goes into the
                // fill call and into the returned select.
                string tableName = this.self.GetTempTable;
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string  bill_id = da.GetParams(bill_ids);
                 // All columns named in QuotaDiffReportFilter, including sj_phnums, have to exist
                 // in the table this call fills.
                 da.GetQuotaDiffRepot(db,this.self.Params,bill_id,tableName);
                 // Ordered by oid, the first column of the quota layout. With no where clause,
                 // rows where both difference columns are zero still appear.
                 data.Data = string.Format("select * from {0} order by oid;",tableName);
                return data;
            }

        }

        /// <summary>
        /// Column layout for the quota report. Unlike the allocation layout it has no isreceipt
        /// column, and it carries two difference columns, quatacynums and sellcynums, instead of
        /// cynums.
        /// </summary>
        [ApiAttr("report.define.quotadifffilter.register","查看需求配货差异-字段")]
        public CloudDataEntity QuotaDiffReportFilter()
        {
            CloudDataEntity data = new CloudDataEntity();
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
              
            // Eight entries are marked SUM: the six quantity and difference columns from nums to
            // sellcynums, plus s_price and spsums. x_price and discount are not totalled.
            fields.AddRange(new CloudFieldEntity[]
            {  new CloudFieldEntity(101000,"oid","序号",60),
               new CloudFieldEntity(101001,"code","单据编号",165),  
               new CloudFieldEntity(101002,"selltype","单据类型",100),
               new CloudFieldEntity(101003,"sdepot_code","发货地编号",100),
               new CloudFieldEntity(101004,"sdepot_name","发货地名称",100),
               new CloudFieldEntity(101005,"depot_code","收货地编号",100),
               new CloudFieldEntity(101006,"depot_name","收货地名称",100),
               new CloudFieldEntity(101007,"salestype","销售类型",100),
               new CloudFieldEntity(101008,"comment","单据备注",100),
               new CloudFieldEntity(101010,"clothingid","款号",100),
               new CloudFieldEntity(101011,"style_code","款式编码",100),
               new CloudFieldEntity(101012,"style_name","款式名称",100),
               new CloudFieldEntity(101013,"color_code","颜色编码",100),
               new CloudFieldEntity(101014,"color_name","颜色名称",100),
               new CloudFieldEntity(101015,"size_code","尺码编码",80),
               new CloudFieldEntity(101017,"nums","需求数量",80.0,"","SUM"),
               new CloudFieldEntity(101018,"phnums","配货数量",80.0,"","SUM"),
               new CloudFieldEntity(190001,"sj_phnums","实际配货数量",80.0,"","SUM"),
               new CloudFieldEntity(101019,"sellnums","发货数量",80.0,"","SUM"),
               new CloudFieldEntity(101020,"quatacynums","配需差异",80.0,"","SUM"),
               new CloudFieldEntity(101021,"sellcynums","需发差异",80.0,"","SUM"),
               new CloudFieldEntity(101022,"x_price","现价",80.0),
               new CloudFieldEntity(101023,"discount","折扣",80.0),
               new CloudFieldEntity(101024,"s_price","结算价",80.0,"","SUM"),
               new CloudFieldEntity(101025,"spsums","结算金额",80.0,"","SUM"),
            });
            data.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(fields);
            return  data;
        }


        #endregion

        #region QuotapluginReport

        /// <summary>
        /// This api key does not follow the quotadiff naming of its data and field keys. Callers
        /// find the plugin by this exact string.
        /// </summary>
        [ApiAttr("report.define.indetdata.plugin.register", "查看需求配货差异-插件")]
        public CloudDataEntity Quotapluginunit()
        {
            // Summary rows for the quota report come from GetQuotapluginRepot while this
            // connection is open. No temp table is involved.
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                // Bills are read from "data" exactly as in QuotaDiffReportRegister, so for the
                // same request value the plugin receives the same bill string as the data
                // endpoint.
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string bill_id = da.GetParams(bill_ids);
                data.Data = JsonHelper.ModelToJson<DbArray>(da.GetQuotapluginRepot(db, this.self.Params, bill_id));
                return data;
            }

        }
        #endregion

        #region TQMoveDiffReport
        /// <summary>
        /// Data endpoint for same-area notice against transfer. It returns every row of the filled
        /// table, zero differences included, ordered by oid.
        /// </summary>
        [ApiAttr("report.define.tqmovediffdata.register","查看同区通知调拨差异-数据")]
        public CloudDataEntity TQMoveDiffReportRegister()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                string tableName = this.self.GetTempTable;
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string  bill_id = da.GetParams(bill_ids);
                 // Same shape as the cross-area transfer report, but built by GetTQMoveDiffRepot.
                 // The two share one field layout.
                 da.GetTQMoveDiffRepot(db,this.self.Params,bill_id,tableName);
                 // There is no cynums filter here, unlike the arrival, approval, request, packing
                 // and return reports further down.
                 data.Data = string.Format("select * from {0} order by oid;",tableName);
                return data;
            }

        }

        /// <summary>
        /// Layout for the same-area transfer report. Its entries are identical to
        /// KQMoveDiffReportFilter's, so changing one without the other makes the two transfer grids
        /// differ.
        /// </summary>
        [ApiAttr("report.define.tqmovedifffilter.register","查看同区通知调拨差异-字段")]
        public CloudDataEntity TQMoveDiffReportFilter()
        {
            CloudDataEntity data = new CloudDataEntity();
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
              
            // tznums, dbnums and cynums are the quantity columns the fill has to produce. s_price
            // is marked SUM here, while x_price and discount are not.
            fields.AddRange(new CloudFieldEntity[]
            {  new CloudFieldEntity(101000,"oid","序号",60),
               new CloudFieldEntity(101001,"code","单据编号",165),  
               new CloudFieldEntity(101002,"selltype","单据类型",100),
               new CloudFieldEntity(101003,"sdepot_code","发货地编号",100),
               new CloudFieldEntity(101004,"sdepot_name","发货地名称",100),
               new CloudFieldEntity(101005,"depot_code","收货地编号",100),
               new CloudFieldEntity(101006,"depot_name","收货地名称",100),
               new CloudFieldEntity(101007,"salestype","销售类型",100),
               new CloudFieldEntity(101008,"comment","单据备注",100),
               new CloudFieldEntity(101009,"isreceipt","是否收货",60),
               new CloudFieldEntity(101010,"clothingid","款号",100),
               new CloudFieldEntity(101011,"style_code","款式编码",100),
               new CloudFieldEntity(101012,"style_name","款式名称",100),
               new CloudFieldEntity(101013,"color_code","颜色编码",100),
               new CloudFieldEntity(101014,"color_name","颜色名称",100),
               new CloudFieldEntity(101015,"size_code","尺码编码",80),
               new CloudFieldEntity(101017,"tznums","通知数量",80.0,"","SUM"),
               new CloudFieldEntity(101018,"dbnums","调拨数量",80.0,"","SUM"),
               new CloudFieldEntity(101019,"cynums","差异数量",80.0,"","SUM"),
               new CloudFieldEntity(101022,"x_price","现价",80.0),
               new CloudFieldEntity(101023,"discount","折扣",80.0),
               new CloudFieldEntity(101024,"s_price","结算价",80.0,"","SUM"),
               new CloudFieldEntity(101025,"spsums","结算金额",80.0,"","SUM"),
            });
            data.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(fields);
            return  data;
        }


        #endregion

        #region KQMoveDiffReport
        /// <summary>
        /// Data endpoint for cross-area notice against transfer. It follows the same steps and
        /// returns the same unfiltered select as the same-area endpoint; only the fill call
        /// differs.
        /// </summary>
        [ApiAttr("report.define.kqmovediffdata.register","查看跨区通知调拨差异-数据")]
        public CloudDataEntity KQMoveDiffReportRegister()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                string tableName = this.self.GetTempTable;
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string  bill_id = da.GetParams(bill_ids);
                 // Uses the same columns as the same-area report: tznums, dbnums and cynums.
                 da.GetKQMoveDiffRepot(db,this.self.Params,bill_id,tableName);
                 data.Data = string.Format("select * from {0} order by oid;",tableName);
                return data;
            }

        }

        /// <summary>
        /// Cross-area layout, entry for entry the same as the same-area one. GetKQMoveDiffRepot has
        /// to emit these same column names for the grid to show values.
        /// </summary>
        [ApiAttr("report.define.kqmovedifffilter.register","查看跨区通知调拨差异-字段")]
        public CloudDataEntity KQMoveDiffReportFilter()
        {
            CloudDataEntity data = new CloudDataEntity();
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
              
            fields.AddRange(new CloudFieldEntity[]
            {  new CloudFieldEntity(101000,"oid","序号",60),
               new CloudFieldEntity(101001,"code","单据编号",165),  
               new CloudFieldEntity(101002,"selltype","单据类型",100),
               new CloudFieldEntity(101003,"sdepot_code","发货地编号",100),
               new CloudFieldEntity(101004,"sdepot_name","发货地名称",100),
               new CloudFieldEntity(101005,"depot_code","收货地编号",100),
               new CloudFieldEntity(101006,"depot_name","收货地名称",100),
               new CloudFieldEntity(101007,"salestype","销售类型",100),
               new CloudFieldEntity(101008,"comment","单据备注",100),
               new CloudFieldEntity(101009,"isreceipt","是否收货",60),
               new CloudFieldEntity(101010,"clothingid","款号",100),
               new CloudFieldEntity(101011,"style_code","款式编码",100),
               new CloudFieldEntity(101012,"style_name","款式名称",100),
               new CloudFieldEntity(101013,"color_code","颜色编码",100),
               new CloudFieldEntity(101014,"color_name","颜色名称",100),
               new CloudFieldEntity(101015,"size_code","尺码编码",80),
               new CloudFieldEntity(101017,"tznums","通知数量",80.0,"","SUM"),
               new CloudFieldEntity(101018,"dbnums","调拨数量",80.0,"","SUM"),
               new CloudFieldEntity(101019,"cynums","差异数量",80.0,"","SUM"),
               new CloudFieldEntity(101022,"x_price","现价",80.0),
               new CloudFieldEntity(101023,"discount","折扣",80.0),
               new CloudFieldEntity(101024,"s_price","结算价",80.0,"","SUM"),
               new CloudFieldEntity(101025,"spsums","结算金额",80.0,"","SUM"),
            });
            data.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(fields);
            return  data;
        }


        #endregion

        #region IndepotDiffReport

        /// <summary>
        /// Data endpoint comparing arrival notices with warehouse receipts. The grid it feeds shows
        /// supplier columns where most other reports show the shipping location.
        /// </summary>
        [ApiAttr("report.define.indepotdiffdata.register","查看到货通知入库差异-数据")]
        public CloudDataEntity IndepotDiffReportRegister()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                string tableName = this.self.GetTempTable;
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string  bill_id = da.GetParams(bill_ids);
                 da.GetIndepotDiffRepot(db,this.self.Params,bill_id,tableName);
                 // Only lines with a real difference are shown. isnull makes a missing cynums
                 // count as 0, so those lines are dropped too.
                 data.Data = string.Format("select * from {0} where isnull(cynums,0)<>0 order by oid;",tableName);
                return data;
            }

        }

        /// <summary>
        /// Layout for the arrival report. merchant_code and merchant_name take the place of
        /// sdepot_code and sdepot_name, and dhnums and rknums are the two compared quantities.
        /// </summary>
        [ApiAttr("report.define.indepotdifffilter.register","查看到货通知入库差异-字段")]
        public CloudDataEntity IndepotDiffReportFilter()
        {
            CloudDataEntity data = new CloudDataEntity();
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
              
            // Entries marked SUM here are dhnums, rknums, cynums, s_price and spsums. x_price and
            // discount are shown without totals.
            fields.AddRange(new CloudFieldEntity[]
            {  new CloudFieldEntity(101000,"oid","序号",60),
               new CloudFieldEntity(101001,"code","单据编号",165),  
               new CloudFieldEntity(101002,"selltype","单据类型",100),
               new CloudFieldEntity(101003,"merchant_code","供应商编号",100),
               new CloudFieldEntity(101004,"merchant_name","供应商名称",100),
               new CloudFieldEntity(101005,"depot_code","收货地编号",100),
               new CloudFieldEntity(101006,"depot_name","收货地名称",100),
               new CloudFieldEntity(101007,"salestype","销售类型",100),
               new CloudFieldEntity(101008,"comment","单据备注",100),
               new CloudFieldEntity(101010,"clothingid","款号",100),
               new CloudFieldEntity(101011,"style_code","款式编码",100),
               new CloudFieldEntity(101012,"style_name","款式名称",100),
               new CloudFieldEntity(101013,"color_code","颜色编码",100),
               new CloudFieldEntity(101014,"color_name","颜色名称",100),
               new CloudFieldEntity(101015,"size_code","尺码编码",80),
               new CloudFieldEntity(101017,"dhnums","到货数量",80.0,"","SUM"),
               new CloudFieldEntity(101018,"rknums","入库数量",80.0,"","SUM"),
               new CloudFieldEntity(101019,"cynums","差异数量",80.0,"","SUM"),
               new CloudFieldEntity(101022,"x_price","现价",80.0),
               new CloudFieldEntity(101023,"discount","折扣",80.0),
               new CloudFieldEntity(101024,"s_price","结算价",80.0,"","SUM"),
               new CloudFieldEntity(101025,"spsums","结算金额",80.0,"","SUM"),
            });
            data.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(fields);
            return  data;
        }


        #endregion

        #region PlanDiffReport
        /// <summary>
        /// Data endpoint for goods plan against order. Unlike most data endpoints here, the fill
        /// call picks the table and returns its name, so GetTempTable is never read.
        /// </summary>
        [ApiAttr("report.define.plandiffdata.register","查看商品计划和制单差异-数据")]
        public CloudDataEntity PlanDiffReportRegister()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
              
                // The bill string is built before the fill call because GetPlanDiffRepot needs it
                // to decide which rows go into its table.
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string  bill_id = da.GetParams(bill_ids);
                // Here the table name comes back from the data layer instead of GetTempTable. The
                // select below must use that returned name, or it reads a table this call never
                // filled.
                string tableName = da.GetPlanDiffRepot(db, this.self.Params , bill_id);
                 // Rows whose cynums is zero or null are left out, since isnull turns null into 0.
                 // This table is ordered by xuhao because it has no oid column; the field list
                 // also uses xuhao as its first column.
                 data.Data = string.Format("select * from {0} where isnull(cynums,0)<>0 order by xuhao;",tableName);
                return data;
            }

        }

        /// <summary>
        /// Layout for the plan report. Its names drop the underscores used elsewhere (supplierid,
        /// styleid, colorid, sizeid) and add sizename, which only this layout and the make layout
        /// carry; all of them must be columns of the table GetPlanDiffRepot returns.
        /// </summary>
        [ApiAttr("report.define.plandifffilter.register","查看商品计划和制单差异-字段")]
        public CloudDataEntity PlanDiffReportFilter()
        {
            CloudDataEntity data = new CloudDataEntity();
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
              
            // xuhao must stay a column of the returned table, since the data endpoint orders by it
            // and this layout shows it first.
            fields.AddRange(new CloudFieldEntity[]
            {  new CloudFieldEntity(101000,"xuhao","序号",60),
               new CloudFieldEntity(101001,"code","单据编号",165),  
               new CloudFieldEntity(101002,"selltype","单据类型",100),
               new CloudFieldEntity(101003,"supplierid","供应商编号",100),
               new CloudFieldEntity(101004,"suppliername","供应商名称",100),
               new CloudFieldEntity(101005,"depotid","计划仓库编号",100),
               new CloudFieldEntity(101006,"depotname","计划仓库名称",100),
               new CloudFieldEntity(101007,"salestype","销售类型",100),
               new CloudFieldEntity(101008,"comment","单据备注",100),
               new CloudFieldEntity(101010,"clothingid","款号",100),
               new CloudFieldEntity(101011,"styleid","款式编码",100),
               new CloudFieldEntity(101012,"stylename","款式名称",100),
               new CloudFieldEntity(101013,"colorid","颜色编码",100),
               new CloudFieldEntity(101014,"colorname","颜色名称",100),
               new CloudFieldEntity(101015,"sizeid","尺码编码",80),
               new CloudFieldEntity(101016,"sizename","尺码名称",80),
               new CloudFieldEntity(101017,"jhnums","计划数量",80.0,"","SUM"),
               new CloudFieldEntity(101018,"zdnums","制单数量",80.0,"","SUM"),
               new CloudFieldEntity(101019,"cynums","差异数量",80.0,"","SUM"),
               new CloudFieldEntity(101022,"x_price","现价",80.0),
               new CloudFieldEntity(101023,"discount","折扣",80.0),
               new CloudFieldEntity(101024,"s_price","结算价",80.0,"","SUM"),
               new CloudFieldEntity(101025,"spsums","结算金额",80.0,"","SUM"),
            });
            data.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(fields);
            return  data;
        }


        #endregion

        #region MakeDiffReport
        /// <summary>
        /// Data endpoint for production order against cutting. Like the plan report, it gets its
        /// table name back from the fill call and does not use GetTempTable.
        /// </summary>
        [ApiAttr("report.define.makediffdata.register","查看生产制造和裁床差异-数据")]
        public CloudDataEntity MakeDiffReportRegister()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
              
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string  bill_id = da.GetParams(bill_ids);
                string tableName = da.GetMakeDiffRepot(db, this.self.Params , bill_id);
                 // Same rules as the plan report: the table name comes from GetMakeDiffRepot, only
                 // rows with a non-zero cynums (null counts as 0) are kept, and rows are ordered
                 // by xuhao.
                 data.Data = string.Format("select * from {0} where isnull(cynums,0)<>0 order by xuhao;",tableName);
                return data;
            }

        }

        /// <summary>
        /// Layout for the make report. It has the same columns as the plan layout except the
        /// compared pair, zdnums and ccnums, and the captions of the depot columns.
        /// </summary>
        [ApiAttr("report.define.makedifffilter.register","查看生产制造和裁床差异-字段")]
        public CloudDataEntity MakeDiffReportFilter()
        {
            CloudDataEntity data = new CloudDataEntity();
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
              
            // zdnums is the first compared quantity here but the second in the plan layout. Column
            // position follows list order, so the two grids differ at that spot.
            fields.AddRange(new CloudFieldEntity[]
            {  new CloudFieldEntity(101000,"xuhao","序号",60),
               new CloudFieldEntity(101001,"code","单据编号",165),  
               new CloudFieldEntity(101002,"selltype","单据类型",100),
               new CloudFieldEntity(101003,"supplierid","供应商编号",100),
               new CloudFieldEntity(101004,"suppliername","供应商名称",100),
               new CloudFieldEntity(101005,"depotid","收货仓库编号",100),
               new CloudFieldEntity(101006,"depotname","收货仓库名称",100),
               new CloudFieldEntity(101007,"salestype","销售类型",100),
               new CloudFieldEntity(101008,"comment","单据备注",100),
               new CloudFieldEntity(101010,"clothingid","款号",100),
               new CloudFieldEntity(101011,"styleid","款式编码",100),
               new CloudFieldEntity(101012,"stylename","款式名称",100),
               new CloudFieldEntity(101013,"colorid","颜色编码",100),
               new CloudFieldEntity(101014,"colorname","颜色名称",100),
               new CloudFieldEntity(101015,"sizeid","尺码编码",80),
               new CloudFieldEntity(101016,"sizename","尺码名称",80),
               new CloudFieldEntity(101017,"zdnums","制单数量",80.0,"","SUM"),
               new CloudFieldEntity(101018,"ccnums","裁床数量",80.0,"","SUM"),
               new CloudFieldEntity(101019,"cynums","差异数量",80.0,"","SUM"),
               new CloudFieldEntity(101022,"x_price","现价",80.0),
               new CloudFieldEntity(101023,"discount","折扣",80.0),
               new CloudFieldEntity(101024,"s_price","结算价",80.0,"","SUM"),
               new CloudFieldEntity(101025,"spsums","结算金额",80.0,"","SUM"),
            });
            data.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(fields);
            return  data;
        }


        #endregion
        #region OutindentChkDiffReport

        /// <summary>
        /// Data endpoint for approval against return. It keeps only lines with a non-zero cynums.
        /// </summary>
        [ApiAttr("report.define.outindentchkdiffdata.register","查看审批退货差异-数据")]
        public CloudDataEntity OutindentChkDiffReportRegister()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                string tableName = this.self.GetTempTable;
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string  bill_id = da.GetParams(bill_ids);
                 // The table filled here must contain spnums and thnums, the two compared columns
                 // in the layout below.
                 da.GetOutindentChkDiffRepot(db,this.self.Params,bill_id,tableName);
                 // Only lines with a non-zero cynums are returned. A missing value counts as zero.
                 data.Data = string.Format("select * from {0} where isnull(cynums,0)<>0 order by oid;",tableName);
                return data;
            }

        }

        /// <summary>
        /// Layout for the approval report. It lists depot_code but no depot_name, and keeps
        /// isreceipt, which the request layout drops.
        /// </summary>
        [ApiAttr("report.define.outindentchkdifffilter.register","查看审批退货差异-字段")]
        public CloudDataEntity OutindentChkDiffReportFilter()
        {
            CloudDataEntity data = new CloudDataEntity();
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
              
            fields.AddRange(new CloudFieldEntity[]
            {  new CloudFieldEntity(101000,"oid","序号",60),
               new CloudFieldEntity(101001,"code","单据编号",165),  
               new CloudFieldEntity(101002,"selltype","单据类型",100),
               new CloudFieldEntity(101003,"sdepot_code","发货地编号",100),
               new CloudFieldEntity(101004,"sdepot_name","发货地名称",100),
               new CloudFieldEntity(101005,"depot_code","收货地编号",100),
               new CloudFieldEntity(101007,"salestype","销售类型",100),
               new CloudFieldEntity(101008,"comment","单据备注",100),
               new CloudFieldEntity(101009,"isreceipt","是否收货",60),
               new CloudFieldEntity(101010,"clothingid","款号",100),
               new CloudFieldEntity(101011,"style_code","款式编码",100),
               new CloudFieldEntity(101012,"style_name","款式名称",100),
               new CloudFieldEntity(101013,"color_code","颜色编码",100),
               new CloudFieldEntity(101014,"color_name","颜色名称",100),
               new CloudFieldEntity(101015,"size_code","尺码编码",80),
               new CloudFieldEntity(101017,"spnums","审批数量",80.0,"","SUM"),
               new CloudFieldEntity(101018,"thnums","退货数量",80.0,"","SUM"),
               new CloudFieldEntity(101019,"cynums","差异数量",80.0,"","SUM"),
               new CloudFieldEntity(101022,"x_price","现价",80.0),
               new CloudFieldEntity(101023,"discount","折扣",80.0),
               new CloudFieldEntity(101024,"s_price","结算价",80.0,"","SUM"),
               new CloudFieldEntity(101025,"spsums","结算金额",80.0,"","SUM"),
            });
            data.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(fields);
            return  data;
        }




        #endregion

        #region OutindentChkpluginReport

        /// <summary>
        /// Plugin paired with the outindentchkdiffdata data key. It parses "data" like the data
        /// endpoint and returns GetOutindentpluginRepot's rows as JSON.
        /// </summary>
        [ApiAttr("report.define.outindentchkdiffdata.plugin.register", "查看审批退货差异-插件")]
        public CloudDataEntity OutindentpluginReportRegister()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string bill_id = da.GetParams(bill_ids);
                data.Data = JsonHelper.ModelToJson<DbArray>(da.GetOutindentpluginRepot(db, this.self.Params, bill_id));
                return data;
            }

        }

        

        #endregion
        #region OutindentApplyDiffReport

        /// <summary>
        /// Data endpoint for approval against request. It uses the same cynums filter and ordering
        /// as the approval report; only the fill call differs.
        /// </summary>
        [ApiAttr("report.define.outindentapplydiffdata.register","查看审批申请差异-数据")]
        public CloudDataEntity OutindentApplyDiffReportRegister()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                string tableName = this.self.GetTempTable;
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string  bill_id = da.GetParams(bill_ids);
                 // This request report is filled by GetOutindentChkDiff, not
                 // GetOutindentChkDiffRepot. The two are separate data-layer calls with the same
                 // arguments.
                 da.GetOutindentChkDiff(db,this.self.Params,bill_id,tableName);
                 // A line with cynums of -1 is kept, while one with 0 or null is dropped.
                 data.Data = string.Format("select * from {0} where isnull(cynums,0)<>0 order by oid;",tableName);
                return data;
            }

        }

        /// <summary>
        /// Layout for the request report. thnums is reused as a column name but captioned 申请数量, the
        /// requested quantity, where the approval layout captions it as the returned quantity.
        /// </summary>
        [ApiAttr("report.define.outindentapplydifffilter.register","查看审批申请差异-字段")]
        public CloudDataEntity OutindentApplyDiffReportFilter()
        {
            CloudDataEntity data = new CloudDataEntity();
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
              
            fields.AddRange(new CloudFieldEntity[]
            {  new CloudFieldEntity(101000,"oid","序号",60),
               new CloudFieldEntity(101001,"code","单据编号",165),  
               new CloudFieldEntity(101002,"selltype","单据类型",100),
               new CloudFieldEntity(101003,"sdepot_code","发货地编号",100),
               new CloudFieldEntity(101004,"sdepot_name","发货地名称",100),
               new CloudFieldEntity(101005,"depot_code","收货地编号",100),
               new CloudFieldEntity(101007,"salestype","销售类型",100),
               new CloudFieldEntity(101008,"comment","单据备注",100),
               new CloudFieldEntity(101010,"clothingid","款号",100),
               new CloudFieldEntity(101011,"style_code","款式编码",100),
               new CloudFieldEntity(101012,"style_name","款式名称",100),
               new CloudFieldEntity(101013,"color_code","颜色编码",100),
               new CloudFieldEntity(101014,"color_name","颜色名称",100),
               new CloudFieldEntity(101015,"size_code","尺码编码",80),
               new CloudFieldEntity(101017,"spnums","审批数量",80.0,"","SUM"),
               new CloudFieldEntity(101018,"thnums","申请数量",80.0,"","SUM"),
               new CloudFieldEntity(101019,"cynums","差异数量",80.0,"","SUM"),
               new CloudFieldEntity(101022,"x_price","现价",80.0),
               new CloudFieldEntity(101023,"discount","折扣",80.0),
               new CloudFieldEntity(101024,"s_price","结算价",80.0,"","SUM"),
               new CloudFieldEntity(101025,"spsums","结算金额",80.0,"","SUM"),
            });
            data.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(fields);
            return  data;
        }




        #endregion

        #region OutindentApplypluginReport

        /// <summary>
        /// Plugin for the request report. It reads "data" like its data endpoint and calls
        /// GetOutindentChkplugin, a different data-layer call from the approval plugin's
        /// GetOutindentpluginRepot.
        /// </summary>
        [ApiAttr("report.define.outindentapplydiffdata.plugin.register", "查看审批申请差异-插件")]
        public CloudDataEntity OutindentApplypluginReportRegister()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                string tableName = this.self.GetTempTable;
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string bill_id = da.GetParams(bill_ids);
                // The summary comes from GetOutindentChkplugin for the same bill string the data
                // method uses.
                data.Data = JsonHelper.ModelToJson<DbArray>(da.GetOutindentChkplugin(db, this.self.Params, bill_id));
                return data;
            }

        }



        #endregion

        #region OutindentsqpluginReport

        /// <summary>
        /// Plugin keyed outindentsqdiffdata, which has no data or field endpoint in this class. Its
        /// bill comes from the "bill_id" request value.
        /// </summary>
        [ApiAttr("report.define.outindentsqdiffdata.plugin.register", "查看申请差异-插件")]
        public CloudDataEntity OutindentsqpluginReportRegister()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                // This plugin reads one bill id straight from "bill_id" and does no JSON array
                // parsing or GetParams step, unlike the other plugins here.
                string bill_id = this.self.Get("bill_id").Value;
                // Nothing here checks bill_id, so whatever the request sends is exactly what
                // Getoutindentsqplugin receives.
                data.Data = JsonHelper.ModelToJson<DbArray>(da.Getoutindentsqplugin(db, this.self.Params, bill_id));
                return data;
            }

        }



        #endregion


        #region SellTmboxDiffReport

        /// <summary>
        /// Data endpoint comparing shipped with packed quantities per box line, paired with
        /// SellTmboxDiffReportFilter.
        /// </summary>
        [ApiAttr("report.define.selltmboxdiffdata.register", "查看发货装箱差异-数据")]
        public CloudDataEntity SellTmboxDiffReportRegister()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                string tableName = this.self.GetTempTable;
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string  bill_id = da.GetParams(bill_ids);
                 da.GetSellTmboxDiffRepot(db,this.self.Params,bill_id,tableName);
                 // Only box lines whose shipped and packed quantities differ are kept. A null
                 // cynums is treated as zero.
                 data.Data = string.Format("select * from {0} where isnull(cynums,0) <>0 order by oid;",tableName);
                return data;
            }

        }

        /// <summary>
        /// Layout for the packing report. It has no selltype, salestype or comment columns, adds
        /// seatid, and lists code last; because list order is column order, the bill number appears
        /// at the far right.
        /// </summary>
        [ApiAttr("report.define.selltmboxdifffilter.register","查看发货装箱差异-字段")]
        public CloudDataEntity SellTmboxDiffReportFilter()
        {
            CloudDataEntity data = new CloudDataEntity();
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();

            // Only fhnums, zxnums and cynums are totalled. There are no discount, s_price or
            // spsums columns in this layout.
            fields.AddRange(new CloudFieldEntity[]
            {  new CloudFieldEntity(101000,"oid","序号",60),
               new CloudFieldEntity(101003,"sdepot_code","发货地编号",100),
               new CloudFieldEntity(101004,"sdepot_name","发货地名称",100),
               new CloudFieldEntity(101005,"depot_code","收货地编号",100),
               new CloudFieldEntity(101006,"depot_name","收货地名称",100),
               new CloudFieldEntity(101008,"seatid","仓位",100),
               new CloudFieldEntity(101010,"clothingid","款号",100),
               new CloudFieldEntity(101011,"style_code","款式编码",100),
               new CloudFieldEntity(101012,"style_name","款式名称",100),
               new CloudFieldEntity(101013,"color_code","颜色编码",100),
               new CloudFieldEntity(101014,"color_name","颜色名称",100),
               new CloudFieldEntity(101015,"size_code","尺码编码",80),
               new CloudFieldEntity(101017,"fhnums","发货数量",80.0,"","SUM"),
               new CloudFieldEntity(101018,"zxnums","装箱数量",80.0,"","SUM"),
               new CloudFieldEntity(101019,"cynums","差异数量",80.0,"","SUM"),
               new CloudFieldEntity(101022,"x_price","现价",80.0),
               new CloudFieldEntity(101001,"code","单据编号",165),
            });
            data.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(fields);
            return  data;
        }


        #endregion


        #region SellTmboxDiffReport
        /// <summary>
        /// Data endpoint for the same packing comparison when bills come from a merged picking
        /// list. It uses the same parse, filter and ordering as SellTmboxDiffReportRegister, but
        /// fills through GetSelljhTmboxDiffRepot.
        /// </summary>
        [ApiAttr("report.define.selljhtmboxdiffdata.register", "合并捡货单查看发货装箱差异-数据")]
        public CloudDataEntity SelljhTmboxDiffReportRegister()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                string tableName = this.self.GetTempTable;
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string bill_id = da.GetParams(bill_ids);
                // The merged picking version adds a box number column, tm_code, which its field
                // list shows. The table filled here must carry it.
                da.GetSelljhTmboxDiffRepot(db, this.self.Params, bill_id, tableName);
                data.Data = string.Format("select * from {0} where isnull(cynums,0) <> 0 order by oid;", tableName);
                return data;
            }

        }

        /// <summary>
        /// Layout for the merged picking report. Compared with the single-bill packing layout, it
        /// moves code up to second place and adds tm_code before seatid.
        /// </summary>
        [ApiAttr("report.define.selljhtmboxdifffilter.register", "合并捡货单查看发货装箱差异-字段")]
        public CloudDataEntity SelljhTmboxDiffReportFilter()
        {
            CloudDataEntity data = new CloudDataEntity();
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();

            // Three columns are totalled here, fhnums, zxnums and cynums. The list ends at
            // x_price.
            fields.AddRange(new CloudFieldEntity[]
            {  new CloudFieldEntity(101000,"oid","序号",60),
               new CloudFieldEntity(101001,"code","单据编号",165),
               new CloudFieldEntity(101003,"sdepot_code","发货地编号",100),
               new CloudFieldEntity(101004,"sdepot_name","发货地名称",100),
               new CloudFieldEntity(101005,"depot_code","收货地编号",100),
               new CloudFieldEntity(101006,"depot_name","收货地名称",100),
               new CloudFieldEntity(101007,"tm_code","箱号",100),
               new CloudFieldEntity(101008,"seatid","仓位",100),
               new CloudFieldEntity(101010,"clothingid","款号",100),
               new CloudFieldEntity(101011,"style_code","款式编码",100),
               new CloudFieldEntity(101012,"style_name","款式名称",100),
               new CloudFieldEntity(101013,"color_code","颜色编码",100),
               new CloudFieldEntity(101014,"color_name","颜色名称",100),
               new CloudFieldEntity(101015,"size_code","尺码编码",80),
               new CloudFieldEntity(101017,"fhnums","发货数量",80.0,"","SUM"),
               new CloudFieldEntity(101018,"zxnums","装箱数量",80.0,"","SUM"),
               new CloudFieldEntity(101019,"cynums","差异数量",80.0,"","SUM"),
               new CloudFieldEntity(101022,"x_price","现价",80.0)
            });
            data.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(fields);
            return data;
        }


        #endregion

        #region InventoryDiffReport

        /// <summary>
        /// Data endpoint for stocktake against stock. The key is spelled inventrydiffdata, and the
        /// matching field key uses the same spelling.
        /// </summary>
        [ApiAttr("report.define.inventrydiffdata.register","查看差异明细盘点-数据")]
        public CloudDataEntity InventoryDiffReportRegister()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                string tableName = this.self.GetTempTable;
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string  bill_id = da.GetParams(bill_ids);
                 // The stocktake table is returned in full, including lines with no difference.
                 // The field list expects cysums and sub_comment beside the quantities.
                 da.GetInventoryDiffRepot(db,this.self.Params,bill_id,tableName);
                 data.Data = string.Format("select * from {0} order by oid;",tableName);
                return data;
            }

        }

        /// <summary>
        /// Layout for the stocktake report: dnums against k_num, with cysums and the reason text
        /// sub_comment after the prices. s_price is not totalled here, while spsums and cysums are.
        /// </summary>
        [ApiAttr("report.define.inventrydifffilter.register","查看差异明细盘点-字段")]
        public CloudDataEntity InventoryDiffReportFilter()
        {
            CloudDataEntity data = new CloudDataEntity();
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
              
            // There is no selltype or depot_code column. st_selltype and depot_name are the only
            // bill or place columns before the item columns, and code comes last.
            fields.AddRange(new CloudFieldEntity[]
            {  new CloudFieldEntity(101000,"oid","序号",60),
               new CloudFieldEntity(101006,"st_selltype","销售类型",100),
               new CloudFieldEntity(101005,"depot_name","仓店名称",100),
               new CloudFieldEntity(101010,"clothingid","款号",120),
               new CloudFieldEntity(101011,"style_code","款式编码",100),
               new CloudFieldEntity(101012,"style_name","款式名称",100),
               new CloudFieldEntity(101013,"style_helpcode","款式助记码",100),
               new CloudFieldEntity(101014,"color_code","颜色编码",100),
               new CloudFieldEntity(101015,"color_name","颜色名称",100),
               new CloudFieldEntity(101016,"size_code","尺码编码",80),
               new CloudFieldEntity(101018,"dnums","盘点数量",80.0,"","SUM"),
               new CloudFieldEntity(101019,"k_num","库存数量",80.0,"","SUM"),
               new CloudFieldEntity(101020,"cynums","差异数量",80.0,"","SUM"),
               new CloudFieldEntity(101023,"x_price","现价",80.0),
               new CloudFieldEntity(101024,"discount","折扣",80.0),
               new CloudFieldEntity(101025,"s_price","结算价",80.0),
               new CloudFieldEntity(101026,"spsums","结算金额",80.0,"","SUM"),
               new CloudFieldEntity(101027,"cysums","差异金额",80.0,"","SUM"),
               new CloudFieldEntity(101008,"sub_comment","差异原因",120.0),
               new CloudFieldEntity(190001,"seatid","仓位",100),
               new CloudFieldEntity(101008,"comment","单据备注",100),
               new CloudFieldEntity(101029,"code","单据编号",165),
            });
            data.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(fields);
            return  data;
        }


        #endregion

        #region TCInventoryDiffReport

        /// <summary>
        /// Data endpoint for the stocktake grid with sizes laid out across. The filled table has
        /// one cy column per size from GetInventoryDiff2DSize, and zero rows are hidden unless
        /// filter_visible asks for them.
        /// </summary>
        [ApiAttr("report.define.inventrydiff2ddata.register","查看差异明细盘点2D-数据")]
        public CloudDataEntity InventoryDiff2DReportRegister()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                string tableName = this.self.GetTempTable;
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string  bill_id = da.GetParams(bill_ids);
                // The size list is fetched first and passed in, so the temp table gets one column
                // per size. The field method asks for the same list again, which keeps the dynamic
                // columns on both sides in the same set and order.
                DbArray sizes = da.GetInventoryDiff2DSize(db, bill_id, this.self.Params);
                 da.GetInventoryDiff2DRepot(db,this.self.Params,bill_id,tableName,sizes);
                 // A filter_visible param of exactly "1" returns every row. Any other value, or
                 // none, drops rows whose total nums is zero, so items with no difference in any
                 // size are hidden by default.
                 if (this.self.Params.Get("filter_visible").Value == "1")
                 {
                     data.Data = string.Format("select * from {0} order by oid;", tableName);
                 }
                 else
                 {
                     // With nums<>0, a row whose nums is NULL is dropped as well, because
                     // comparing NULL with 0 is not true in SQL. A row with nums -2 is kept.
                     data.Data = string.Format("select * from {0} where nums<>0 order by oid;", tableName);
                 }
                 
                return data;
            }

        }

        /// <summary>
        /// The only field endpoint here that opens the report connection, because its size columns
        /// come from the database. The connection is disposed once the layout JSON is built.
        /// </summary>
        [ApiAttr("report.define.inventrydiff2dfilter.register", "查看差异明细盘点2D-字段")]
        public CloudDataEntity InventoryDiff2DReportFilter()
        {
            using (var db = this.self.GetDbReport())
            {
                DADifferenceQuantity da = new DADifferenceQuantity();
                // Reads "data" exactly as InventoryDiff2DReportRegister does. If the two requests
                // carry different bills, the size columns here can differ from the ones in the
                // table.
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                // GetInventoryDiff2DSize takes the bill string before Params, the reverse of the
                // argument order in the fill call, where Params comes first.
                string bill_id = da.GetParams(bill_ids);
                // This call must take the same bill ids and params as the one in the data method.
                // The size columns built below have to match the cy columns that
                // GetInventoryDiff2DRepot wrote, or the grid shows empty or missing size columns.
                DbArray sizes = da.GetInventoryDiff2DSize(db, bill_id, this.self.Params);
                CloudDataEntity data = new CloudDataEntity();
                List<CloudFieldEntity> fields = new List<CloudFieldEntity>();

                // The first columns are fixed. The per-size columns are inserted after color_name,
                // so summing stays on the cy columns and on nums.
                fields.AddRange(new CloudFieldEntity[]
            {  new CloudFieldEntity(101000,"oid","序号",60),
                new CloudFieldEntity(101006,"st_selltype","销售类型",100),
                new CloudFieldEntity(101002,"depot_name","仓店名称",100),
                new CloudFieldEntity(101004,"style_code","款式编码",100),
                new CloudFieldEntity(101005,"style_name","款式名称",100),
                new CloudFieldEntity(101006,"style_helpcode","款式助记码",100),
                new CloudFieldEntity(101007,"color_code","颜色编码",100),
                new CloudFieldEntity(101008,"color_name","颜色名称",100)
            });
                // index only grows per size, so the field ids follow the order in which
                // GetInventoryDiff2DSize returned the sizes.
                int index = 0;
                // Sizes are walked in the order the array holds them. An empty size list adds no
                // cy columns, and the layout then goes straight from color_name to nums.
                foreach (DbObject size in sizes)
                {
                    // Each size gets its own column named "cy" plus the size row's id, headed by
                    // that row's sizeid text. Field ids count up from 101012, so three sizes give
                    // 101012, 101013 and 101014. They stay below the fixed trailing ids starting
                    // at 102010 only while there are fewer than 998 sizes.
                    fields.Add(new CloudFieldEntity(101012 + index, string.Format("cy{0}", size.GetString("id")), size.GetString("sizeid"), 80.0, "", "SUM"));
                    // Incremented after use, so the first size gets 101012 itself and the second
                    // 101013.
                    index++;
                }

                // The fixed columns after the sizes use ids from 102010 up, so they stay apart
                // from the per-size range that starts at 101012.
                fields.AddRange(new CloudFieldEntity[]
            {
               new CloudFieldEntity(102010,"nums","合计数量",80.0,"","SUM"),
               new CloudFieldEntity(102011,"x_price","现价",80.0),
               new CloudFieldEntity(102012,"discount","折扣",80.0),
               new CloudFieldEntity(102013,"s_price","结算价",80.0),
               new CloudFieldEntity(102014,"spsums","结算金额",80.0,"","SUM"),
               new CloudFieldEntity(190001,"seatid","仓位",100),
               new CloudFieldEntity(102015,"comment","单据备注",100),
               new CloudFieldEntity(101001,"code","单据编号",165),
            });
                data.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(fields);
                return data;
            }


        }


        #endregion
        #region InDepotCZNoticeDiff

        /// <summary>
        /// Data endpoint for receipt bills checked against their notice. Its keys end in .data and
        /// .filter rather than the register form used elsewhere in this class.
        /// </summary>
        [ApiAttr("report.define.indepotcznoticediff.data", "入库通知单查看入库单参照通知单差异数据-数据")]
        public CloudDataEntity InDepotCZNoticeDiffData()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                string tableName = this.self.GetTempTable;
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string bill_id = da.GetParams(bill_ids);
                // The notice-against-receipt table is filled here and returned with no filter on
                // cynums.
                da.InDepotCZNoticeDiff(db, this.self.Params, bill_id, tableName);
                data.Data = string.Format("select * from {0} order by oid;", tableName);
                return data;
            }

        }

        /// <summary>
        /// Layout for the notice report. It has supp_code and supp_name for the supplier, tznums
        /// against rknums, and isreceipt, with the same id run from 101000 to 101023 as the
        /// allocation layout.
        /// </summary>
        [ApiAttr("report.define.indepotcznoticediff.filter", "入库通知单查看入库单参照通知单差异数据-字段")]
        public CloudDataEntity InDepotCZNoticeDiffFilter()
        {
            CloudDataEntity data = new CloudDataEntity();
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();

            fields.AddRange(new CloudFieldEntity[]
            {  new CloudFieldEntity(101000,"oid","序号",60),
               new CloudFieldEntity(101001,"code","单据编号",165),  
               new CloudFieldEntity(101002,"selltype","单据类型",100),
               new CloudFieldEntity(101003,"supp_code","供应商编号",100),
               new CloudFieldEntity(101004,"supp_name","供应商名称",100),
               new CloudFieldEntity(101005,"depot_code","收货地编号",100),
               new CloudFieldEntity(101006,"depot_name","收货地名称",100),
               new CloudFieldEntity(101007,"salestype","销售类型",100),
               new CloudFieldEntity(101008,"comment","单据备注",100),
               new CloudFieldEntity(101009,"isreceipt","是否收货",60),
               new CloudFieldEntity(101010,"clothingid","款号",100),
               new CloudFieldEntity(101011,"style_code","款式编码",100),
               new CloudFieldEntity(101012,"style_name","款式名称",100),
               new CloudFieldEntity(101013,"color_code","颜色编码",100),
               new CloudFieldEntity(101014,"color_name","颜色名称",100),
               new CloudFieldEntity(101015,"size_code","尺码",80),
               new CloudFieldEntity(101017,"tznums","通知数量",80.0,"","SUM"),
               new CloudFieldEntity(101018,"rknums","发货数量",80.0,"","SUM"),
               new CloudFieldEntity(101019,"cynums","差异数量",80.0,"","SUM"),
               new CloudFieldEntity(101020,"x_price","现价",80.0),
               new CloudFieldEntity(101021,"discount","折扣",80.0),
               new CloudFieldEntity(101022,"s_price","结算价",80.0,"","SUM"),
               new CloudFieldEntity(101023,"spsums","结算金额",80.0,"","SUM"),
            });
            data.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(fields);
            return data;
        }


        #endregion
        #region OutindentsetDiffReport
        /// <summary>
        /// Data endpoint for returns against what was received. The table is filled by
        /// GetOutindentsetDiff under the GetTempTable name.
        /// </summary>
        [ApiAttr("report.define.outindentsetdiffdata.register","查看退货发货差异-数据")]
        public  CloudDataEntity  outindentsetDiffReportRegister()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                string tableName = this.self.GetTempTable;
                DbArray bill_ids = JsonHelper.JsonToDbArray(this.self.Get("data").Value);
                string  bill_id = da.GetParams(bill_ids);
                 da.GetOutindentsetDiff(db,this.self.Params,bill_id,tableName);
                 // Return lines with no difference between returned and received quantities are
                 // left out. Null cynums counts as 0.
                 data.Data = string.Format("select * from {0} where isnull(cynums,0)<>0 order by oid;",tableName);
                return data;
            }

        }

        /// <summary>
        /// Layout for the return report. It is the only layout here with xpsums beside x_price, and
        /// that column is not totalled; fhnums is captioned as the returned quantity and shnums as
        /// the received one.
        /// </summary>
        [ApiAttr("report.define.outindentsetdifffilter.register","查看退货发货差异-字段")]
        public CloudDataEntity outindentsetDiffReportFilter()
        {
            CloudDataEntity data = new CloudDataEntity();
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
              
            fields.AddRange(new CloudFieldEntity[]
            {  new CloudFieldEntity(101000,"oid","序号",60),
               new CloudFieldEntity(101001,"code","单据编号",165),  
               new CloudFieldEntity(101002,"selltype","单据类型",100),
               new CloudFieldEntity(101003,"sdepot_code","发货地编号",100),
               new CloudFieldEntity(101004,"sdepot_name","发货地名称",100),
               new CloudFieldEntity(101005,"depot_code","收货地编号",100),
               new CloudFieldEntity(101008,"comment","单据备注",100),
               new CloudFieldEntity(101010,"clothingid","款号",100),
               new CloudFieldEntity(101011,"style_code","款式编码",100),
               new CloudFieldEntity(101012,"style_name","款式名称",100),
               new CloudFieldEntity(101013,"color_code","颜色编码",100),
               new CloudFieldEntity(101014,"color_name","颜色名称",100),
               new CloudFieldEntity(101015,"size_code","尺码编码",80),
               new CloudFieldEntity(101017,"fhnums","退货数量",80.0,"","SUM"),
               new CloudFieldEntity(101018,"shnums","收货数量",80.0,"","SUM"),
               new CloudFieldEntity(101019,"cynums","差异数量",80.0,"","SUM"),
               new CloudFieldEntity(101020,"x_price","现价",80.0),
               new CloudFieldEntity(101021,"xpsums","现价金额",80.0),
               new CloudFieldEntity(101022,"discount","折扣",80.0),
               new CloudFieldEntity(101023,"s_price","结算价",80.0,"","SUM"),
               new CloudFieldEntity(101024,"spsums","结算金额",80.0,"","SUM"),
            });
            data.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(fields);
            return  data;
        }


        #endregion
        #region OutindentsetpluginReport
        /// <summary>
        /// Plugin for the return report. Like the request plugin it reads a single "bill_id", while
        /// the return data endpoint reads the "data" array, so the two calls depend on different
        /// request values.
        /// </summary>
        [ApiAttr("report.define.outindentsetdiffdata.plugin.register", "查看退货发货差异-插件")]
        public CloudDataEntity outindentsetpluginReportRegister()
        {
            using (var db = this.self.GetDbReport())
            {
                CloudDataEntity data = new CloudDataEntity();
                DADifferenceQuantity da = new DADifferenceQuantity();
                // As with the request plugin, a single bill_id is taken as is and passed through
                // unchanged.
                string bill_id = this.self.Get("bill_id").Value;
                data.Data = JsonHelper.ModelToJson<DbArray>(da.GetOutindentsetplugin(db, this.self.Params, bill_id));
                return data;
            }

        }
        #endregion
        /// <summary>
        /// The three summary choices, by style, by style and colour, and by style number, are given
        /// as value rows in this fixed order.
        /// </summary>
        private DbArray SummaryMode()
        {
            // Each row holds one "value" entry with its caption. A new array is built on every
            // call, so changing one result has no effect on another.
            return new DbArray(new DbObject[]
            {  new DbObject("value","按款式汇总"),
               new DbObject("value","按款色汇总"),
               new DbObject("value","按款号汇总"),
            });
        }
    }
}
