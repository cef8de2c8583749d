/*
 * Registers an in-transit documents stock report and serves its query text and column layout.
 * GetReport describes the report's filters, its view and print permissions and the name of its
 * query method, then returns that description as JSON. Query reads the chosen summary mode and
 * asks DAArDepotCopy for the matching source, prefixed with "select * from ". It returns that text
 * together with the column list from get_report_fields. Each mode is matched by exact string
 * equality, so the option values in get_filter_summary must stay identical to the literals
 * compared in Query and get_report_fields.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using RENVAREX.ZalteNix.DataAccess;
using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// 查询在途单据报表
    /// </summary>
    [ApiAttr("查询在途单据报表")]
    public class BLArDepotCopy : BaseBusiness
    {
        /// <summary>
        /// 返回报表主数据
        /// </summary>
        [ApiAttr("report.zaltenix.Documentsintransit.get", "查询在途单据")]
        public CloudDataEntity GetReport()
        {
            // The report definition travels back to the caller as a JSON string in Data; no other
            // property of the result is set here.
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister reg = new DefineReportRegister();
            // The report is registered as a stock report.
            reg.report_type = EnumDefineReport.StockReport;
            // Only the View and Print permissions are added, in that order.
            reg.AddPower(EnumDefinePower.View);
            reg.AddPower(EnumDefinePower.Print);
            // Both date defaults are computed when GetReport runs, as yyyy-MM-dd text. On the 17th
            // of a month, filter_begdate defaults to day 01 of that month and filter_enddate to
            // the 17th. The four document-kind radios default to true, filter_style defaults to
            // false, and the summary combo box defaults to 按单汇总, the first option from
            // get_filter_summary.
            reg.AddFilter(
                new DefineReportParam[]{
                	new DefineReportParam(EnumDefineParam.Date,"filter_begdate","开始时间","开始时间",
                                          DateTime.Now.ToString("yyyy-MM-01"),null,true),
                    new DefineReportParam(EnumDefineParam.Date,"filter_enddate","结束时间","结束时间",
                                          DateTime.Now.ToString("yyyy-MM-dd"),null,true),
                    new DefineReportParam(EnumDefineParam.Radio,"filter_usell","发货收货","",
                                          true,null,true),
                      new DefineReportParam(EnumDefineParam.Radio,"filter_umove","调拨收货","",
                                          true,null,true),
                      new DefineReportParam(EnumDefineParam.Radio,"filter_umsell","跨区调拨收货","",
                                          true,null,true),
                      new DefineReportParam(EnumDefineParam.Radio,"filter_uoutindent","退货发货","",
                                          true,null,true),
                    new DefineReportParam(EnumDefineParam.ComboBox, "filter_summary","汇总方式", "默认",
                                          "按单汇总", this.get_filter_summary(), true),
                    new DefineReportParam(EnumDefineParam.Radio,"filter_style","是否显示款式属性","",
                                          false,null,true)
                });
            // This string equals the name of the Query method in this class; renaming one without
            // the other would leave the two names different.
            reg.report_query = "Query";
            // The whole DefineReportRegister, filters and powers included, is serialized in one
            // step.
            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(reg);
            return result;
        }
        /// <summary>
        /// Builds the four option rows for the filter_summary combo box, each a DbObject with a
        /// single "value" entry. Each value is compared literally elsewhere; a changed spelling
        /// here makes every mode branch in Query and get_report_fields fail to match.
        /// </summary>
        private DbArray get_filter_summary()
        {
            DbArray result = new DbArray();
            // This first value also serves as the combo box default set in GetReport.
            result.Add(new DbObject("value","按单汇总"));
            result.Add(new DbObject("value", "按单+款式汇总"));
            result.Add(new DbObject("value", "按单+款色汇总"));
            result.Add(new DbObject("value", "按单+款号汇总"));
            return result;
        }
        /// <summary>
        /// 查询报表数据
        /// </summary>
        public CloudDataEntity Query()
        {
            // Receives the query text in Data, the key column name in Value and the column
            // definitions in MessageInfo.
            CloudDataEntity Result = new CloudDataEntity();
            // The DbReport is disposed when the block ends, so the DAArDepotCopy calls that use it
            // must finish inside the block.
            using(DbReport report = this.self.GetDbReport())
            {
                // A fresh data-access object is created for each call.
                DAArDepotCopy da = new DAArDepotCopy();
                // Four separate if statements rather than else-if; the four values differ, so at
                // most one branch runs. If filter_summary holds none of them, Data stays unset,
                // while Value and MessageInfo are still filled, the latter with an empty column
                // list.
                if(this.self.Get("filter_summary").Value == "按单汇总")
                {
                    // The data-access method's return value is appended directly after "select *
                    // from ", so it must read as a table source. All request parameters, not only
                    // filter_summary, are passed along.
                    Result.Data = "select * from " + da.GetSeatStyCol(report, this.self.Params);
                }
                if (this.self.Get("filter_summary").Value == "按单+款式汇总")
                {
                    // Same pattern as above, using GetSeatStyCol2 for the document-plus-style
                    // mode.
                    Result.Data = "select * from " + da.GetSeatStyCol2(report, this.self.Params);
                }
                if (this.self.Get("filter_summary").Value == "按单+款色汇总")
                {
                    // Same pattern, using GetSeatStyCol3 for the document-plus-colour mode.
                    Result.Data = "select * from " + da.GetSeatStyCol3(report, this.self.Params);
                }
                if (this.self.Get("filter_summary").Value == "按单+款号汇总")
                {
                    // Same pattern, using GetSeatStyCol4 for the document-plus-item-number mode.
                    Result.Data = "select * from " + da.GetSeatStyCol4(report, this.self.Params);
                }

                // "xuhao" is the key of the first column in every field list, the only one with
                // the COUNT keyword.
                Result.Value = "xuhao";
                // The column layout goes out as JSON in MessageInfo, separate from the query text
                // in Data, and reads filter_summary again through get_report_fields.
                Result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_fields());
            }
            return Result;
        }
        /// <summary>
        /// Builds the column list for the current summary mode. The modes nest: 按单汇总 has 21
        /// columns; 按单+款式汇总 inserts styleid and style_name after gs_name (23); 按单+款色汇总 also adds
        /// colorid and colorname (25); 按单+款号汇总 also adds sizeid and clothingid (27). Optional
        /// style-attribute columns may then be appended.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();
            // Like Query, this compares the raw filter_summary text, so both methods stay in step
            // only while their literals match.
            if (this.self.Get("filter_summary").Value == "按单汇总")
            {
                // The sixth constructor argument is the aggregation keyword: COUNT for xuhao, SUM
                // for the quantity and amount columns (nums, xpsums, spsums, px_price, k_price),
                // and NONE for the rest. The fourth argument is the width, for example 180 for the
                // document code and 40 for the serial number.
                result.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100000, "xuhao", "序号", 40, "", "COUNT", true, false, 0),
                new CloudFieldEntity(100001,"code","单据编号",180,"","NONE",true,false,0),
                new CloudFieldEntity(100002,"plantc","业务类型",100,"","NONE",true,false,0),
                new CloudFieldEntity(100003,"selltype","单据类型",70,"","NONE",true,false,0),
                new CloudFieldEntity(100004,"getselltype","调入类型",70,"","NONE",true,false,0),  
                new CloudFieldEntity(100005,"sure_date","发货日期",80,"","NONE",true,false,0),
                new CloudFieldEntity(100006,"sdepotid","发货地",70,"","NONE",true,false,0),
                new CloudFieldEntity(100007,"ss_name","发货地名称",70,"","NONE",true,false,0),
                new CloudFieldEntity(100008,"gdepotid","收货地",70,"","NONE",true,false,0),
                new CloudFieldEntity(100009,"gs_name","收货地名称",70,"","NONE",true,false,0),
                new CloudFieldEntity(100010,"nums","发货数量",70,"","SUM",true,false,0),
                new CloudFieldEntity(100011,"xpsums","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"spsums","结算金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100011,"px_price","批发价",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"k_price","大客价",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"salestype","销售类型",70,"","NONE",true,false,0),
                new CloudFieldEntity(100014,"cr_name","制单人",70,"","NONE",true,false,0),
                new CloudFieldEntity(100015,"cr_date","制单时间",140,"","NONE",true,false,0),
                new CloudFieldEntity(100016,"sure_name","发货人",60,"","NONE",true,false,0),
                new CloudFieldEntity(100017,"getsure_date","发货时间",140,"","NONE",true,false,0),
                new CloudFieldEntity(100018,"comment","单据备注",140,"","NONE",true,false,0),
               
                });
                
            }
            // Document-plus-style mode: the base layout with the two style columns placed between
            // the destination columns and nums.
            if (this.self.Get("filter_summary").Value == "按单+款式汇总")
            {
                result.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100000, "xuhao", "序号", 40, "", "COUNT", true, false, 0),
                new CloudFieldEntity(100001,"code","单据编号",180,"","NONE",true,false,0),
                new CloudFieldEntity(100002,"plantc","业务类型",100,"","NONE",true,false,0),
                new CloudFieldEntity(100003,"selltype","单据类型",70,"","NONE",true,false,0),
                new CloudFieldEntity(100004,"getselltype","调入类型",70,"","NONE",true,false,0),  
                new CloudFieldEntity(100005,"sure_date","发货日期",80,"","NONE",true,false,0),
                new CloudFieldEntity(100006,"sdepotid","发货地",70,"","NONE",true,false,0),
                new CloudFieldEntity(100007,"ss_name","发货地名称",70,"","NONE",true,false,0),
                new CloudFieldEntity(100008,"gdepotid","收货地",70,"","NONE",true,false,0),
                new CloudFieldEntity(100009,"gs_name","收货地名称",70,"","NONE",true,false,0),
                new CloudFieldEntity(100051,"styleid","款式编号",70,"","NONE",true,false,0),
                new CloudFieldEntity(100052,"style_name","款式名称",70,"","NONE",true,false,0),
                new CloudFieldEntity(100010,"nums","发货数量",70,"","SUM",true,false,0),
                new CloudFieldEntity(100011,"xpsums","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"spsums","结算金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100011,"px_price","批发价",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"k_price","大客价",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"salestype","销售类型",70,"","NONE",true,false,0),
                new CloudFieldEntity(100014,"cr_name","制单人",70,"","NONE",true,false,0),
                new CloudFieldEntity(100015,"cr_date","制单时间",140,"","NONE",true,false,0),
                new CloudFieldEntity(100016,"sure_name","发货人",60,"","NONE",true,false,0),
                new CloudFieldEntity(100017,"getsure_date","发货时间",140,"","NONE",true,false,0),
                new CloudFieldEntity(100018,"comment","单据备注",140,"","NONE",true,false,0),
               
                });
            }
            // Document-plus-colour mode: the style columns followed by the two colour columns,
            // ahead of nums.
            if (this.self.Get("filter_summary").Value == "按单+款色汇总")
            {
                result.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100000, "xuhao", "序号", 40, "", "COUNT", true, false, 0),
                new CloudFieldEntity(100001,"code","单据编号",180,"","NONE",true,false,0),
                new CloudFieldEntity(100002,"plantc","业务类型",100,"","NONE",true,false,0),
                new CloudFieldEntity(100003,"selltype","单据类型",70,"","NONE",true,false,0),
                new CloudFieldEntity(100004,"getselltype","调入类型",70,"","NONE",true,false,0),  
                new CloudFieldEntity(100005,"sure_date","发货日期",80,"","NONE",true,false,0),
                new CloudFieldEntity(100006,"sdepotid","发货地",70,"","NONE",true,false,0),
                new CloudFieldEntity(100007,"ss_name","发货地名称",70,"","NONE",true,false,0),
                new CloudFieldEntity(100008,"gdepotid","收货地",70,"","NONE",true,false,0),
                new CloudFieldEntity(100009,"gs_name","收货地名称",70,"","NONE",true,false,0),
                new CloudFieldEntity(100051,"styleid","款式编号",70,"","NONE",true,false,0),
                new CloudFieldEntity(100052,"style_name","款式名称",70,"","NONE",true,false,0),
                new CloudFieldEntity(100053,"colorid","颜色编号",70,"","NONE",true,false,0),
                new CloudFieldEntity(100054,"colorname","颜色名称",70,"","NONE",true,false,0),
                new CloudFieldEntity(100010,"nums","发货数量",70,"","SUM",true,false,0),
                new CloudFieldEntity(100011,"xpsums","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"spsums","结算金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100011,"px_price","批发价",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"k_price","大客价",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"salestype","销售类型",70,"","NONE",true,false,0),
                new CloudFieldEntity(100014,"cr_name","制单人",70,"","NONE",true,false,0),
                new CloudFieldEntity(100015,"cr_date","制单时间",140,"","NONE",true,false,0),
                new CloudFieldEntity(100016,"sure_name","发货人",60,"","NONE",true,false,0),
                new CloudFieldEntity(100017,"getsure_date","发货时间",140,"","NONE",true,false,0),
                new CloudFieldEntity(100018,"comment","单据备注",140,"","NONE",true,false,0),
               
                });
            }
            // Document-plus-item-number mode: adds sizeid (width 30) and clothingid after the
            // colour columns, still ahead of nums.
            if (this.self.Get("filter_summary").Value == "按单+款号汇总")
            {
                result.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100000, "xuhao", "序号", 40, "", "COUNT", true, false, 0),
                new CloudFieldEntity(100001,"code","单据编号",180,"","NONE",true,false,0),
                new CloudFieldEntity(100002,"plantc","业务类型",100,"","NONE",true,false,0),
                new CloudFieldEntity(100003,"selltype","单据类型",70,"","NONE",true,false,0),
                new CloudFieldEntity(100004,"getselltype","调入类型",70,"","NONE",true,false,0),  
                new CloudFieldEntity(100005,"sure_date","发货日期",80,"","NONE",true,false,0),
                new CloudFieldEntity(100006,"sdepotid","发货地",70,"","NONE",true,false,0),
                new CloudFieldEntity(100007,"ss_name","发货地名称",70,"","NONE",true,false,0),
                new CloudFieldEntity(100008,"gdepotid","收货地",70,"","NONE",true,false,0),
                new CloudFieldEntity(100009,"gs_name","收货地名称",70,"","NONE",true,false,0),
                new CloudFieldEntity(100051,"styleid","款式编号",70,"","NONE",true,false,0),
                new CloudFieldEntity(100052,"style_name","款式名称",70,"","NONE",true,false,0),
                new CloudFieldEntity(100053,"colorid","颜色编号",70,"","NONE",true,false,0),
                new CloudFieldEntity(100054,"colorname","颜色名称",70,"","NONE",true,false,0),
                new CloudFieldEntity(100054,"sizeid","尺码编号",30,"","NONE",true,false,0),
                new CloudFieldEntity(100055,"clothingid","货号",100,"","NONE",true,false,0),
                new CloudFieldEntity(100010,"nums","发货数量",70,"","SUM",true,false,0),
                new CloudFieldEntity(100011,"xpsums","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"spsums","结算金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100011,"px_price","批发价",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"k_price","大客价",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"salestype","销售类型",70,"","NONE",true,false,0),
                new CloudFieldEntity(100014,"cr_name","制单人",70,"","NONE",true,false,0),
                new CloudFieldEntity(100015,"cr_date","制单时间",140,"","NONE",true,false,0),
                new CloudFieldEntity(100016,"sure_name","发货人",60,"","NONE",true,false,0),
                new CloudFieldEntity(100017,"getsure_date","发货时间",140,"","NONE",true,false,0),
                new CloudFieldEntity(100018,"comment","单据备注",140,"","NONE",true,false,0),
               
                });
            }
            // filter_style is read through Params.Get(...).ToBool(), while filter_summary is read
            // through this.self.Get(...).Value. The attribute columns are added only when the
            // toggle is true and the mode is anything other than 按单汇总. They go after every mode
            // column, so they always end the list.
            if (this.self.Params.Get("filter_style").ToBool() && this.self.Get("filter_summary").Value != "按单汇总")
            {
                // Most attribute columns pass an empty aggregation keyword rather than "NONE";
                // only the trailing px_price and k_price carry SUM. With this block added, the
                // keys comment, px_price and k_price each appear twice in the list.
                result.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100020,"helpid","助记码",70,"","",true,false,0),
                new CloudFieldEntity(100021,"j_price","零售价",70,"","",true,false,0),
                new CloudFieldEntity(100022,"j_cost","成本价",70,"","",true,false,0),
                new CloudFieldEntity(100023,"h_cost","计划成本",70,"","",true,false,0),
                new CloudFieldEntity(100024,"unit","计量单位",70,"","",true,false,0),
                new CloudFieldEntity(100025,"comment","描述",70,"","",true,false,0),
                new CloudFieldEntity(100028,"st_year","款式年份",70,"","",true,false,0),
                new CloudFieldEntity(100029,"st_month","款式季节",70,"","",true,false,0),
                new CloudFieldEntity(100030,"st_dl","款式大类",70,"","",true,false,0),
                new CloudFieldEntity(100031,"st_xl","款式小类",70,"","",true,false,0),
                new CloudFieldEntity(100032,"st_cloth","款式布种",70,"","",true,false,0),
                new CloudFieldEntity(100033,"st_xz","款式科目",70,"","",true,false,0),
                new CloudFieldEntity(100034,"st_type","款式种类",70,"","",true,false,0),
                new CloudFieldEntity(100035,"st_sex","款式性别",70,"","",true,false,0),
                new CloudFieldEntity(100036,"st_pitch","款式定位",70,"","",true,false,0),
                new CloudFieldEntity(100037,"st_patern","款式风格",70,"","",true,false,0),
                new CloudFieldEntity(100038,"st_bd","款式波段",70,"","",true,false,0),
                new CloudFieldEntity(100039,"st_selltype","销售类型",70,"","",true,false,0),
                new CloudFieldEntity(100040,"st_form","打板师傅",70,"","",true,false,0),
                new CloudFieldEntity(100041,"st_stylist","设计师",70,"","",true,false,0),
                new CloudFieldEntity(100042,"st_price","价格带",70,"","",true,false,0),
                new CloudFieldEntity(100011,"px_price","批发价",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"k_price","大客价",80,"","SUM",true,false,0)
                });
            }
            // Empty when filter_summary matches no mode, because the style block alone requires a
            // mode other than 按单汇总 and still adds columns only in that case.
            return result;
        }
    }
   
}
