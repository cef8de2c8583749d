/*
 * Defines an order execution rate report in two stages. ReportRegister describes the report: its
 * powers, its date and summary-mode filters, and the name Query as its query entry. Query then
 * returns SQL text plus the column layout for the chosen filters. Both the filter options and the
 * column layout depend on the filter_summarymode value. SummaryMode lists the seven accepted
 * strings, and get_fields compares the incoming value against those same literals, so the two
 * lists must be edited together. Query hands all request parameters to DAOrderExecutionRateReport,
 * whose result is wrapped by a SELECT.
 */
using System;
using System.Collections.Generic;
using Cloud.Public.Entity;
using Cloud.Public;
using RENVAREX.ExtReport.DataAccess;
namespace RENVAREX.ExtReport.BusinessLogic
{
    [ApiAttr("固定报表-订单执行率")]
    public class BLOrderExecutionRateReport : Cloud.Public.Entity.BaseBusiness
    {
        /// <summary>
        /// Returns the report definition serialized as JSON in Data, not any rows. report_type is
        /// fixed to 报表, and report_query points the definition at Query by name.
        /// </summary>
        [ApiAttr("report.define.orderecextate.register", "订单执行率")]
        public CloudDataEntity ReportRegister()
        {
            CloudDataEntity ret = new CloudDataEntity();
            DefineReportRegister entity = new DefineReportRegister();
            entity.report_type = EnumDefineReport.报表;
            // Users whose type is not 商厂 get the 商厂 power added. 总部调拨 is added for every caller,
            // so a 商厂 user's definition carries only that one power.
            if (base.self.Params.UserType != EnumUserType.商厂)
            {
                entity.AddPower(EnumDefinePower.商厂);
             }
            entity.AddPower(EnumDefinePower.总部调拨);
            // filter_begdate defaults to day 01 of the current month as a formatted string, while
            // filter_enddate defaults to the current DateTime object itself. filter_summarymode
            // defaults to 按店铺汇总, which must stay one of the SummaryMode values. filter_date is the
            // only filter passed false in the last argument.
            entity.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.日期多选,"filter_date","按日期查询","查询条件",null,null,false) ,
                   new DefineReportParam(EnumDefineParam.日期,"filter_begdate","开始日期","查询条件",DateTime.Now.ToString("yyyy-MM-01"),null,true) ,
                     new DefineReportParam(EnumDefineParam.日期,"filter_enddate","结束日期","查询条件",DateTime.Now,null,true) ,
                    new DefineReportParam(EnumDefineParam.登账下拉框,"filter_summarymode","汇总方式","查询条件","按店铺汇总",SummaryMode(),true)           
            });
            // Holds the name of this class's Query method as a plain string, so renaming that
            // method needs this value changed too; the compiler does not tie the two together.
            entity.report_query = "Query";
            ret.Data = JsonHelper.ModelToJson<DefineReportRegister>(entity);
            return ret;
        }
        /// <summary>
        /// Builds the column layout for Query in three parts. First comes the serial column xuhao,
        /// the only one given the extra 合计 argument. Then come the grouping columns for the chosen
        /// summary mode. Last come 25 metric columns: eight groups of quantity, current-price
        /// amount and settlement amount, plus exec_rate, all marked SUM.
        /// </summary>
        private List<CloudFieldEntity> get_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new CloudFieldEntity[]{
              new CloudFieldEntity(100001,"xuhao","序号",60,"","合计")
            });
            // Each mode is tested by a separate if against the exact literal from SummaryMode. The
            // values are distinct, so at most one block runs, and a value matching none of them
            // leaves only xuhao and the metric columns.
            if (base.self.Params.Get("filter_summarymode").Value == "按店铺汇总")
            {
                fields.AddRange(new CloudFieldEntity[]{
              new CloudFieldEntity(100002,"depotid","店铺编号",80,""),
              new CloudFieldEntity(100003,"depot_name","店铺名称",80,"")
              });
            }
            // Column ids are reused across the mode blocks, for example styleid is 100004 in every
            // mode that shows it, so the same column keeps one id whichever mode is picked.
            if (base.self.Params.Get("filter_summarymode").Value == "按款式汇总")
            {
                fields.AddRange(new CloudFieldEntity[]{
              new CloudFieldEntity(100004,"styleid","款式编号",80,""),
              new CloudFieldEntity(100005,"style_name","款式名称",80,""),
              new CloudFieldEntity(100006,"style_month","季节",80,"")
            });
            }
            if (base.self.Params.Get("filter_summarymode").Value == "按款色汇总")
            {
                fields.AddRange(new CloudFieldEntity[]{
              new CloudFieldEntity(100004,"styleid","款式编号",80,""),
              new CloudFieldEntity(100005,"style_name","款式名称",80,""),
              new CloudFieldEntity(100006,"style_month","季节",80,""),
                 new CloudFieldEntity(100007,"colorid","颜色编号",80,""),
              new CloudFieldEntity(100008,"color_name","颜色名称",80,"")
            });

            }
            // 按款号汇总 extends 按款色汇总 by sizeid alone. As a worked count, 按店铺+款号汇总 below gives 1 + 8 +
            // 25 = 34 columns, against 1 + 2 + 25 = 28 for 按店铺汇总.
            if (base.self.Params.Get("filter_summarymode").Value == "按款号汇总")
            {
                fields.AddRange(new CloudFieldEntity[]{
              new CloudFieldEntity(100004,"styleid","款式编号",80,""),
              new CloudFieldEntity(100005,"style_name","款式名称",80,""),
              new CloudFieldEntity(100006,"style_month","季节",80,""),
                 new CloudFieldEntity(100007,"colorid","颜色编号",80,""),
              new CloudFieldEntity(100008,"color_name","颜色名称",80,""),
              new CloudFieldEntity(100009,"sizeid","尺码编号",80,"")
            });
            }
            if (base.self.Params.Get("filter_summarymode").Value == "按店铺+款式汇总")
            {
                fields.AddRange(new CloudFieldEntity[]{
              new CloudFieldEntity(100002,"depotid","店铺编号",80,""),
              new CloudFieldEntity(100003,"depot_name","店铺名称",80,""),
              new CloudFieldEntity(100004,"styleid","款式编号",80,""),
              new CloudFieldEntity(100005,"style_name","款式名称",80,""),
              new CloudFieldEntity(100006,"style_month","季节",80,"")
            });
            }
            if (base.self.Params.Get("filter_summarymode").Value == "按店铺+款色汇总")
            {
                fields.AddRange(new CloudFieldEntity[]{
              new CloudFieldEntity(100002,"depotid","店铺编号",80,""),
              new CloudFieldEntity(100003,"depot_name","店铺名称",80,""),
              new CloudFieldEntity(100004,"styleid","款式编号",80,""),
              new CloudFieldEntity(100005,"style_name","款式名称",80,""),
              new CloudFieldEntity(100006,"style_month","季节",80,""),
                 new CloudFieldEntity(100007,"colorid","颜色编号",80,""),
              new CloudFieldEntity(100008,"color_name","颜色名称",80,"")
            });
            }
            if (base.self.Params.Get("filter_summarymode").Value == "按店铺+款号汇总")
            {
                fields.AddRange(new CloudFieldEntity[]{
              new CloudFieldEntity(100002,"depotid","店铺编号",80,""),
              new CloudFieldEntity(100003,"depot_name","店铺名称",80,""),
              new CloudFieldEntity(100004,"styleid","款式编号",80,""),
              new CloudFieldEntity(100005,"style_name","款式名称",80,""),
              new CloudFieldEntity(100006,"style_month","季节",80,""),
                 new CloudFieldEntity(100007,"colorid","颜色编号",80,""),
              new CloudFieldEntity(100008,"color_name","颜色名称",80,""),
              new CloudFieldEntity(100009,"sizeid","尺码编号",80,"")
            });
            }
            // Appended in every mode after the grouping columns, so the metric columns always end
            // the layout. The fifth argument carries a label shared by each triple of quantity,
            // current-price and settlement columns.
            fields.AddRange(new CloudFieldEntity[]{
              new CloudFieldEntity(100011,"dh_nums","数量",60,"订单","SUM"),
              new CloudFieldEntity(100012,"dh_xpsums","现价金额",60,"订单","SUM"),
              new CloudFieldEntity(100013,"dh_spsums","结算金额",60,"订单","SUM"),
               
              new CloudFieldEntity(100014,"fh_nums","数量",60,"订单发货","SUM"),
              new CloudFieldEntity(100015,"fh_xpsums","现价金额",60,"订单发货","SUM"),
              new CloudFieldEntity(100016,"fh_spsums","结算金额",60,"订单发货","SUM"),

              new CloudFieldEntity(100017,"bf_nums","数量",60,"补货发货","SUM"),
              new CloudFieldEntity(100018,"bf_xpsums","现价金额",60,"补货发货","SUM"),
              new CloudFieldEntity(100019,"bf_spsums","结算金额",60,"补货发货","SUM"),
              
              new CloudFieldEntity(100020,"db_nums","数量",60,"调拨收货","SUM"),  
              new CloudFieldEntity(100021,"db_xpsums","现价金额",60,"调拨收货","SUM"),
              new CloudFieldEntity(100022,"db_spsums","结算金额",60,"调拨收货","SUM"),

              new CloudFieldEntity(100023,"th_nums","数量",60,"店铺退货","SUM"),
              new CloudFieldEntity(100024,"th_xpsums","现价金额",60,"店铺退货","SUM"),
              new CloudFieldEntity(100025,"th_spsums","结算金额",60,"店铺退货","SUM"),
              
              new CloudFieldEntity(100026,"df_nums","数量",60,"调拨发货","SUM"),  
              new CloudFieldEntity(100027,"df_xpsums","现价金额",60,"调拨发货","SUM"),
              new CloudFieldEntity(100028,"df_spsums","结算金额",60,"调拨发货","SUM"),

              new CloudFieldEntity(100029,"ch_nums","数量",60,"实际出货","SUM"),
              new CloudFieldEntity(100030,"ch_xpsums","现价金额",60,"实际出货","SUM"),
              new CloudFieldEntity(100031,"ch_spsums","结算金额",60,"实际出货","SUM"),

              new CloudFieldEntity(100032,"wc_nums","数量",60,"订单期货未出","SUM"),  
              new CloudFieldEntity(100033,"wc_xpsums","现价金额",60,"订单期货未出","SUM"),
              new CloudFieldEntity(100034,"wc_spsums","结算金额",60,"订单期货未出","SUM"),

              new CloudFieldEntity(100035,"exec_rate","订单执行率",80,"","SUM")
               });
            return fields;
        }
        /// <summary>
        /// Supplies the seven option strings for the filter_summarymode dropdown, each as a
        /// DbObject under the key value, in the order added. get_fields compares against these
        /// exact literals.
        /// </summary>
        private DbArray SummaryMode()
        {
            DbArray arr = new DbArray();
            arr.Add(new DbObject("value", "按店铺汇总"));
            arr.Add(new DbObject("value", "按款式汇总"));
            arr.Add(new DbObject("value", "按款色汇总"));
            arr.Add(new DbObject("value", "按款号汇总"));
            arr.Add(new DbObject("value", "按店铺+款式汇总"));
            arr.Add(new DbObject("value", "按店铺+款色汇总"));
            arr.Add(new DbObject("value", "按店铺+款号汇总"));
            return arr;
        }
        public CloudDataEntity Query()
        {
            CloudDataEntity ret = new CloudDataEntity();
            // The DbReport is opened for this call and disposed when the using block ends, after
            // the SQL text and the layout are both built.
            using (DbReport dr = base.self.GetDbReport())
            {
                DAOrderExecutionRateReport da = new DAOrderExecutionRateReport();
                // Data holds SQL text, not rows: whatever GetRepot builds from the full request
                // parameters is placed after SELECT * FROM, so it must work as a FROM source.
                ret.Data = "SELECT * FROM " + da.GetRepot(dr, base.self.Params);
                ret.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_fields());
                // Value names xuhao, the first column get_fields always emits, so renaming that
                // column key needs this string changed as well.
                ret.Value = "xuhao";
            }
            return ret;
        }
    }
}
