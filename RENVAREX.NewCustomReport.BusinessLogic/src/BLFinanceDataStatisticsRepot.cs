/*
 * Defines a financial statistics report and produces its query and column layout. GetReport
 * returns a JSON descriptor with browse and export rights, three filters (start date, end date and
 * a grouping mode whose options come from get_filter_dtype), and the name of the query method.
 * Query then takes a DbReport from self and passes it with self.Params to
 * DAFinanceDataStatisticsRepot. It returns SQL text that selects from whatever source the data
 * layer names, plus the column list that get_report_fields builds. That column list depends on the
 * filter_type value the user chose. It starts with a few grouping columns picked for that mode and
 * then adds a shared block of measure columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    /// <summary>
    /// The label on the class is the same report title that GetReport carries on its own ApiAttr.
    /// </summary>
    [ApiAttr("财务综合数据统计表")]
    public class BLFinanceDataStatisticsRepot : BaseBusiness
    {
        /// <summary>
        /// Builds only the report's definition and runs no query. The result is a
        /// DefineReportRegister serialized to JSON and placed in Data.
        /// </summary>
        [ApiAttr("report.newcustom.finance.statistics.report", "财务综合数据统计表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity mReturn = new CloudDataEntity();
            DefineReportRegister mUIReport = new DefineReportRegister();
            mUIReport.report_type = EnumDefineReport.donate_report;
            // Only browse and export rights are granted here.
            mUIReport.AddPower(EnumDefinePower.Browse);
            mUIReport.AddPower(EnumDefinePower.Export);
            // The keys filter_begdate, filter_enddate and filter_type name the filters.
            // filter_type is read back through self.Get in get_report_fields, so renaming a key
            // breaks that lookup. The start default uses the format yyyy-MM-01, which keeps the
            // current year and month and forces the day to 01, so the default range opens on the
            // first of this month. The end default passes DateTime.Now itself rather than a
            // formatted string. The combo default 按货号 is the first option of get_filter_dtype and
            // matches the first branch of get_report_fields.
            mUIReport.AddFilter(new DefineReportParam(EnumDefineParam.TextBox, "filter_begdate", "开始日期", "查询条件",
                DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.TextBox, "filter_enddate", "结束日期", "查询条件",
                DateTime.Now, null, true)
                , new DefineReportParam(EnumDefineParam.ComboBox1, "filter_type", "汇总方式", "汇总方式",
                "按货号", get_filter_dtype(), true)
              );
            // This string matches the name of the Query method below, so the two must be renamed
            // together.
            mUIReport.report_query = "Query";
            mReturn.Data = JsonHelper.ModelToJson(mUIReport);
            return mReturn;
        }

        #region 报表定义
        /// <summary>
        /// Builds the columns for the current grouping mode. Each block compares filter_type with
        /// one label by exact string equality. The blocks are separate ifs, not else-if, but the
        /// labels are all different, so at most one of them adds columns. If the value matches no
        /// label, the list holds only the shared measure block added at the end. The numeric ids
        /// are not tied to one column: depot_name is 100003 under 按店铺 but 100004 under 按登账日期+店铺, so
        /// an id only identifies a column within one mode.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // Mode by item number. This is the widest layout: store, discount, item and style
            // details, style category, year and season, tag price and cost price.
            if (self.Get("filter_type").Value == "按货号")
            {
                fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列
                new CloudFieldEntity(100002,"depotid","店铺编号",80,"","",true,false,0),//Query第二列设定为数据列
                new CloudFieldEntity(100003,"depot_name","店铺名称",80,"","",true,false,0),

                new CloudFieldEntity(100004,"discount","折扣",80,"","",true,false,0),
                new CloudFieldEntity(100005,"clothingid","货号",80,"","",true,false,0),
                new CloudFieldEntity(100006,"styleid","款式编号",80,"","",true,false,0),
                new CloudFieldEntity(100007,"style_name","款式名称",80,"","",true,false,0),

                new CloudFieldEntity(100008,"st_dl","款式大类",80,"","",true,false,0),
                new CloudFieldEntity(100009,"st_year","款式年份",80,"","",true,false,0),
                new CloudFieldEntity(100010,"st_month","款式季节",80,"","",true,false,0),

                new CloudFieldEntity(100011,"x_price","吊牌价",80,"","",true,false,0),

                new CloudFieldEntity(100082,"j_cost","成本价",80,"","",true,false,0)
                                      });
            }
            // Mode by posting date. Only the serial number, sure_date and discount come before the
            // measures.
            if (self.Get("filter_type").Value == "按登账日期")
            {
                fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列
                new CloudFieldEntity(100002,"sure_date","登账日期",80,"","",true,false,0),//Query第二列设定为数据列

                new CloudFieldEntity(100004,"discount","折扣",80,"","",true,false,0),
                                      });
            }
            // Mode by store. The store id and name come before discount.
            if (self.Get("filter_type").Value == "按店铺")
            {
                fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列
                new CloudFieldEntity(100002,"depotid","店铺编号",80,"","",true,false,0),//Query第二列设定为数据列
                new CloudFieldEntity(100003,"depot_name","店铺名称",80,"","",true,false,0),

                new CloudFieldEntity(100004,"discount","折扣",80,"","",true,false,0),
                                      });
            }
            // Mode by posting date plus store. Because sure_date takes id 100002, the store and
            // discount ids each move up by one compared with the 按店铺 block.
            if (self.Get("filter_type").Value == "按登账日期+店铺")
            {
                fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列
                new CloudFieldEntity(100002,"sure_date","登账日期",80,"","",true,false,0),//Query第二列设定为数据列                
                new CloudFieldEntity(100003,"depotid","店铺编号",80,"","",true,false,0),
                new CloudFieldEntity(100004,"depot_name","店铺名称",80,"","",true,false,0),

                new CloudFieldEntity(100005,"discount","折扣",80,"","",true,false,0),
                                      });
            }
            // Mode by settlement party. Id 100002 is not used here; merchantid starts at 100003,
            // and tag price and cost price follow discount.
            if (self.Get("filter_type").Value == "按结算方")
            {
                fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列
                new CloudFieldEntity(100003,"merchantid","结算方编号",80,"","",true,false,0),//Query第二列设定为数据列
                new CloudFieldEntity(100004,"merchant_name","结算方名称",80,"","",true,false,0),

                new CloudFieldEntity(100005,"discount","折扣",80,"","",true,false,0),
                new CloudFieldEntity(100011,"x_price","吊牌价",80,"","",true,false,0),

                new CloudFieldEntity(100082,"j_cost","成本价",80,"","",true,false,0)
                                      });
            }
            // Mode by posting date plus settlement party. This is the 按结算方 layout with sure_date
            // placed first.
            if (self.Get("filter_type").Value == "按登账日期+结算方")
            {
                fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列
                new CloudFieldEntity(100002,"sure_date","登账日期",80,"","",true,false,0),//Query第二列设定为数据列                
                new CloudFieldEntity(100003,"merchantid","结算方编号",80,"","",true,false,0),
                new CloudFieldEntity(100004,"merchant_name","结算方名称",80,"","",true,false,0),

                new CloudFieldEntity(100005,"discount","折扣",80,"","",true,false,0),
                new CloudFieldEntity(100011,"x_price","吊牌价",80,"","",true,false,0),

                new CloudFieldEntity(100082,"j_cost","成本价",80,"","",true,false,0)
                                      });
            }
            // Mode by style number, with discount, tag price and cost price.
            if (self.Get("filter_type").Value == "按款式编号")
            {
                fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列                
                new CloudFieldEntity(100003,"styleid","款式编号",80,"","",true,false,0),//Query第二列设定为数据列
                
                new CloudFieldEntity(100005,"discount","折扣",80,"","",true,false,0),
                new CloudFieldEntity(100011,"x_price","吊牌价",80,"","",true,false,0),

                new CloudFieldEntity(100082,"j_cost","成本价",80,"","",true,false,0)
                                      });
            }
            // Mode by store plus style number. This is the style-number layout with the store id
            // and name placed before styleid.
            if (self.Get("filter_type").Value == "按店铺+款式编号")
            {
                fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列                
                new CloudFieldEntity(100002,"depotid","店铺编号",80,"","",true,false,0),//Query第二列设定为数据列
                new CloudFieldEntity(100003,"depot_name","店铺名称",80,"","",true,false,0),
                new CloudFieldEntity(100004,"styleid","款式编号",80,"","",true,false,0),
                
                new CloudFieldEntity(100005,"discount","折扣",80,"","",true,false,0),
                new CloudFieldEntity(100011,"x_price","吊牌价",80,"","",true,false,0),

                new CloudFieldEntity(100082,"j_cost","成本价",80,"","",true,false,0)
                                      });
            }           
            // The style-name, style-category and store-prefixed variants below have no discount,
            // tag price or cost column. Only the grouping keys come before the measures.
            if (self.Get("filter_type").Value == "按款式名称")
            {
                fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列                
                new CloudFieldEntity(100004,"style_name","款式名称",80,"","",true,false,0)
                                      });
            }
            if (self.Get("filter_type").Value == "按店铺+款式名称")
            {
                fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列                
                new CloudFieldEntity(100002,"depotid","店铺编号",80,"","",true,false,0),//Query第二列设定为数据列
                new CloudFieldEntity(100003,"depot_name","店铺名称",80,"","",true,false,0),
                new CloudFieldEntity(100004,"style_name","款式名称",80,"","",true,false,0)
                                      });
            }
            if (self.Get("filter_type").Value == "按款式大类")
            {
                fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列                
                new CloudFieldEntity(100004,"st_dl","款式大类",80,"","",true,false,0)
                                      });
            }
            if (self.Get("filter_type").Value == "按店铺+款式大类")
            {
                fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列                
                new CloudFieldEntity(100002,"depotid","店铺编号",80,"","",true,false,0),//Query第二列设定为数据列
                new CloudFieldEntity(100003,"depot_name","店铺名称",80,"","",true,false,0),
                new CloudFieldEntity(100004,"st_dl","款式大类",80,"","",true,false,0)
                                      });
            }
            // The brand, year, season and area modes each add their single key followed by
            // discount.
            if (self.Get("filter_type").Value == "按品牌")
            {
                fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列                
                new CloudFieldEntity(100004,"brand_name","品牌",80,"","",true,false,0),
                new CloudFieldEntity(100005,"discount","折扣",80,"","",true,false,0)
                                      });
            }
            if (self.Get("filter_type").Value == "按年份")
            {
                fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列                
                new CloudFieldEntity(100004,"st_year","款式年份",80,"","",true,false,0),
                new CloudFieldEntity(100005,"discount","折扣",80,"","",true,false,0)
                                      });
            }
            if (self.Get("filter_type").Value == "按季节")
            {
                fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列                
                new CloudFieldEntity(100004,"st_month","款式季节",80,"","",true,false,0),
                new CloudFieldEntity(100005,"discount","折扣",80,"","",true,false,0)
                                      });
            }
            if (self.Get("filter_type").Value == "按地区")
            {
                fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列                
                new CloudFieldEntity(100004,"st_area","地区",80,"","",true,false,0),
                new CloudFieldEntity(100005,"discount","折扣",80,"","",true,false,0)
                                      });
            }
           // Added after every branch, so in each mode the grouping columns come first and the
           // measures follow. The groups are shipments, returns, actual shipments, transfers in
           // and out, retail, settlement, stock, expense and profit. Most entries carry SUM in the
           // sixth argument. hk_price, fy_price, lr_price and lrl are left without it.
           fields.AddRange(new[]{
                new CloudFieldEntity(100012,"fhnums","数量",80,"期间发货","SUM",true,false,0),
                new CloudFieldEntity(100013,"fhx_price","吊牌金额",80,"期间发货","SUM",true,false,0),

                new CloudFieldEntity(100014,"thnums","数量",80,"期间退货","SUM",true,false,0),
                new CloudFieldEntity(100015,"thx_price","吊牌金额",80,"期间退货","SUM",true,false,0),

                new CloudFieldEntity(100016,"sjnums","数量",80,"实际发货","SUM",true,false,0),
                new CloudFieldEntity(100017,"sjx_price","吊牌金额",80,"实际发货","SUM",true,false,0),

                new CloudFieldEntity(100018,"drnums","数量",80,"调入","SUM",true,false,0),
                new CloudFieldEntity(100019,"drx_price","吊牌金额",80,"调入","SUM",true,false,0),

                new CloudFieldEntity(100020,"dcnums","数量",80,"调出","SUM",true,false,0),
                new CloudFieldEntity(100021,"dcx_price","吊牌金额",80,"调出","SUM",true,false,0),

                new CloudFieldEntity(100022,"lsnums","数量",80,"期间零售","SUM",true,false,0),
                new CloudFieldEntity(100023,"lsx_price","吊牌金额",80,"期间零售","SUM",true,false,0),
                new CloudFieldEntity(100024,"lsce_price","调价差额",80,"期间零售","SUM",true,false,0),
                new CloudFieldEntity(100025,"lszk_price","折扣金额",90,"期间零售","SUM",true,false,0),
                new CloudFieldEntity(100026,"lsq_price","劵金额",90,"期间零售","SUM",true,false,0),
                new CloudFieldEntity(100027,"lsj_cost","销售成本",90,"期间零售","SUM",true,false,0),
                new CloudFieldEntity(100028,"lsfcalcsums","实销金额",90,"期间零售","SUM",true,false,0),

                new CloudFieldEntity(100029,"lss_price","结算金额",100,"","SUM",true,false,0),
                new CloudFieldEntity(100030,"hk_price","实际回款",100,"","",true,false,0),

                new CloudFieldEntity(100031,"kcnums","数量",100,"库存","SUM",true,false,0),
                new CloudFieldEntity(100032,"kcx_price","吊牌金额",80,"库存","SUM",true,false,0),
                new CloudFieldEntity(100033,"kcj_cost","成本金额",80,"库存","SUM",true,false,0),

                new CloudFieldEntity(100034,"fy_price","费用金额",80,"","",true,false,0),

                new CloudFieldEntity(100035,"lr_price","利润",80,"","",true,false,0),
                new CloudFieldEntity(100036,"lrl","利润率(%)",80,"","",true,false,0)
                                      });

            // Returns a new list on each call, so the layout always reflects the filter_type value
            // in effect at that moment.
            return fields;
        }

        private List<CloudFieldEntity> get_report_fields1()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),//Query第一列设定为数据列                
                new CloudFieldEntity(100004,"depotid","店铺编号",80,"","",true,false,0),//Query第二列设定为数据列
                new CloudFieldEntity(100010,"depot_name","店铺名称",80,"","",true,false,0),

                new CloudFieldEntity(100011,"helpid","助记码",80,"","",true,false,0),

                new CloudFieldEntity(100012,"bxnums","本销数量",80,"本期销","SUM",true,false,0),
                new CloudFieldEntity(100013,"bxj_cost","本销成本金额",80,"本期销","SUM",true,false,0),
                new CloudFieldEntity(100014,"bxfcalcsums","本销销售金额",80,"本期销","SUM",true,false,0),
                new CloudFieldEntity(100015,"bxx_price","本销吊牌金额",80,"本期销","SUM",true,false,0),

                new CloudFieldEntity(100016,"sxnums","上销数量",80,"上期销","SUM",true,false,0),
                new CloudFieldEntity(100017,"sxj_cost","上销成本金额",80,"上期销","SUM",true,false,0),
                new CloudFieldEntity(100018,"sxfcalcsums","上销销售金额",80,"上期销","SUM",true,false,0),
                new CloudFieldEntity(100019,"sxx_price","上销吊牌金额",80,"上期销","SUM",true,false,0),

                new CloudFieldEntity(100020,"txnums","同销数量",80,"同期销","SUM",true,false,0),
                new CloudFieldEntity(100021,"txj_cost","同销成本金额",80,"同期销","SUM",true,false,0),
                new CloudFieldEntity(100022,"txfcalcsums","同销销售金额",80,"同期销","SUM",true,false,0),
                new CloudFieldEntity(100023,"txx_price","同销吊牌金额",80,"同期销","SUM",true,false,0),

                new CloudFieldEntity(100024,"txxnums","同下销数量",80,"同下期销","SUM",true,false,0),
                new CloudFieldEntity(100025,"txxj_cost","同下销成本金额",90,"同下期销","SUM",true,false,0),
                new CloudFieldEntity(100026,"txxfcalcsums","同下销销售金额",90,"同下期销","SUM",true,false,0),
                new CloudFieldEntity(100027,"txxx_price","同下销吊牌金额",90,"同下期销","SUM",true,false,0),

                new CloudFieldEntity(100028,"txxxnums","同下下销数量",90,"同下下期销","SUM",true,false,0),
                new CloudFieldEntity(100029,"txxxj_cost","同下下销成本金额",100,"同下下期销","SUM",true,false,0),
                new CloudFieldEntity(100030,"txxxfcalcsums","同下下销销售金额",100,"同下下期销","SUM",true,false,0),
                new CloudFieldEntity(100031,"txxxx_price","同下下销吊牌金额",100,"同下下期销","SUM",true,false,0),

                new CloudFieldEntity(100032,"bknums","本库数量",80,"本期库存","SUM",true,false,0),
                new CloudFieldEntity(100033,"bkx_price","本库吊牌",80,"本期库存","SUM",true,false,0),
                new CloudFieldEntity(100034,"bkj_cost","本库成本",80,"本期库存","SUM",true,false,0),

                new CloudFieldEntity(100035,"lnums","累数量",80,"累计进货","SUM",true,false,0),
                new CloudFieldEntity(100036,"lj_cost","累成本金额",80,"累计进货","SUM",true,false,0),
                new CloudFieldEntity(100037,"lx_price","累金额",80,"累计进货","SUM",true,false,0),

                new CloudFieldEntity(100038,"bjnums","本进数量",80,"本期进货","SUM",true,false,0),
                new CloudFieldEntity(100039,"bjj_cost","本进成本金额",80,"本期进货","SUM",true,false,0),
                new CloudFieldEntity(100040,"bjx_price","本进金额",80,"本期进货","SUM",true,false,0),

                new CloudFieldEntity(100041,"tknums","同库数量",80,"同期库存","SUM",true,false,0),
                new CloudFieldEntity(100042,"tkx_price","同库吊牌",80,"同期库存","SUM",true,false,0),
                new CloudFieldEntity(100043,"tkj_cost","同库成本",80,"同期库存","SUM",true,false,0)
                                      });

            return fields;
        }
        #endregion
        //汇总方式
        public DbArray get_filter_dtype()
        {
            DbArray dbdtype = new DbArray();
            dbdtype.Add(new DbObject("value", "按货号"));
            dbdtype.Add(new DbObject("value", "按登账日期"));
            dbdtype.Add(new DbObject("value", "按店铺"));
            dbdtype.Add(new DbObject("value", "按登账日期+店铺"));
            dbdtype.Add(new DbObject("value", "按结算方"));
            dbdtype.Add(new DbObject("value", "按登账日期+结算方"));
            dbdtype.Add(new DbObject("value", "按款式编号"));
            dbdtype.Add(new DbObject("value", "按店铺+款式编号"));
            dbdtype.Add(new DbObject("value", "按款式名称"));
            dbdtype.Add(new DbObject("value", "按店铺+款式名称"));
            dbdtype.Add(new DbObject("value", "按款式大类"));
            dbdtype.Add(new DbObject("value", "按店铺+款式大类"));
            dbdtype.Add(new DbObject("value", "按品牌"));
            dbdtype.Add(new DbObject("value", "按年份"));
            dbdtype.Add(new DbObject("value", "按季节"));
            dbdtype.Add(new DbObject("value", "按地区"));
            return dbdtype;
        }

        #region 取数
        /// <summary>
        /// Runs when the report is queried. Data receives SQL text, not rows. MessageInfo receives
        /// the JSON column list for the current grouping mode, and Value names the serial-number
        /// column.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity retValue = new CloudDataEntity();
            // The using block disposes the DbReport even if the data-access call throws. Only the
            // finished string is kept after disposal.
            using (DbReport dr = self.GetDbReport())
            {
                DAFinanceDataStatisticsRepot da = new DAFinanceDataStatisticsRepot();
                // Concatenates select * from with the source name returned by the data layer. The
                // filters reach that call only through self.Params.
                retValue.Data = "select * from " + da.GetFinanceDataStatisticsReport(dr, self.Params);
                // get_report_fields reads filter_type again at this point, so the columns follow
                // the same parameters the data layer received.
                retValue.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                // xuhao is the first column in every branch of get_report_fields, so this name is
                // valid in every grouping mode.
                retValue.Value = "xuhao";
            }
            return retValue;
        }
        #endregion

    }
}
