/*
 * Defines a customer profit report per store and style. GetReport returns a registration with the
 * sales-analysis type, three permission scopes and a begin/end date filter, and names Query as the
 * data method. Query returns the fixed column list from get_report_fields together with a select
 * statement. That statement reads from the table the data-access layer builds from the request
 * parameters. No temp table name is passed in; the table name comes back from GetSeatStyCol1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("客户利润分析表")]
    public class BLCustomerProfit : BaseBusiness
    {
        [ApiAttr("report.newcustom.profitanalysis.get", "客户利润分析表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity entity = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            
            register.report_type = EnumDefineReport.销售分析;
            register.AddPower(EnumDefinePower.店铺专区);
            register.AddPower(EnumDefinePower.店铺);
            register.AddPower(EnumDefinePower.仓库);
            #region 查询条件
            // The begin date defaults to the first day of the current month and the end date to
            // the current moment, as in the other date-filtered reports.
            register.AddFilter(new DefineReportParam[] { 
                new DefineReportParam(EnumDefineParam.DATETIME,"filter_begdate","开始日期","查询条件", DateTime.Now.ToString("yyyy-MM-01"), null,true),
                new DefineReportParam(EnumDefineParam.DATETIME,"filter_enddate","结束日期","查询条件", DateTime.Now,null, true)
            });
            #endregion

            register.report_query = "Query";
            entity.Data = JsonHelper.ModelToJson<DefineReportRegister>(register);
            return entity;
        }
        private List<CloudFieldEntity> get_report_fields()
        {
            // Field ids run from 100001 to 100020 in display order. The "SUM" argument is set on
            // the four quantity columns and on fcalcsums, dpmoney and jfmoney. The two discount
            // averages, j_cost and mll leave it empty, so the layout asks for no total on them.
            List<CloudFieldEntity> lst = new List<CloudFieldEntity>();
            lst.AddRange(new CloudFieldEntity[] { 
                new CloudFieldEntity(100001 ,"xuhao"        ,"序号"            ,50,"","",true,false),
                new CloudFieldEntity(100002 ,"brand_name"   ,"品牌"            ,80,"","",true,false),
                new CloudFieldEntity(100003 ,"st_depotarea" ,"客户性质"        ,80,"","",true,false),
                new CloudFieldEntity(100004 ,"depotid"      ,"店铺编号"        ,80,"","",true,false),
                new CloudFieldEntity(100005 ,"depot_name"   ,"店铺名称"        ,80,"","",true,false),
                new CloudFieldEntity(100006 ,"styleid"      ,"款式编号"        ,80,"","",true,false),
                new CloudFieldEntity(100007 ,"style_name"   ,"款式名称"        ,80,"","",true,false),
                new CloudFieldEntity(100008 ,"st_year"      ,"款式年份"        ,80,"","",true,false),
                new CloudFieldEntity(100009 ,"st_month"     ,"款式季节"        ,80,"","",true,false),
                new CloudFieldEntity(100010 ,"fhnums"       ,"发货数量"        ,80,"","SUM",true,false),
                new CloudFieldEntity(100011 ,"thnums"       ,"退货数量"        ,80,"","SUM",true,false),
                new CloudFieldEntity(100012 ,"jfnums"       ,"净发货数量"      ,80,"","SUM",true,false),
                new CloudFieldEntity(100013 ,"nums"         ,"销售数量"        ,80,"","SUM",true,false),
                new CloudFieldEntity(100014 ,"xsdis"        ,"销售平均折扣"    ,80,"","",true,false),
                new CloudFieldEntity(100015 ,"fhdis"        ,"发货平均折扣"    ,80,"","",true,false),
                new CloudFieldEntity(100016 ,"fcalcsums"    ,"销售结算金额"    ,80,"","SUM",true,false),
                new CloudFieldEntity(100017 ,"dpmoney"      ,"销售吊牌金额"    ,80,"","SUM",true,false),
                new CloudFieldEntity(100018 ,"jfmoney"      ,"净发货吊牌金额"  ,90,"","SUM",true,false),
                new CloudFieldEntity(100019 ,"j_cost"       ,"成本金额"        ,80,"","",true,false),
                new CloudFieldEntity(100020 ,"mll"          ,"毛利率%"         ,80,"","",true,false)
            });
            return lst;
        }
        /// <summary>
        /// 获取报表数据
        /// </summary>
        /// <returns></returns>

        public CloudDataEntity Query()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DACustomerProfit da = new DACustomerProfit();
                // The column list is fixed and does not depend on the query, so it is serialised
                // before the data-access call runs.
                entity.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_fields());
                // Data is a select string over the table name GetSeatStyCol1 returns, not the
                // rows. Value marks xuhao as the key column, matching the first field in the
                // layout.
                entity.Data = "select * from "+da.GetSeatStyCol1(db, self.Params);
                entity.Value = "xuhao";
            }
            return entity;
        }
    }
}
