/*
 * Registers a VIP sales analysis report and, when it runs, picks one of four summary modes from
 * the filter_dtype dropdown. The registration method sets the filters and names GetVIPSaleAnalysis
 * as the query method. get_filter_dtype supplies the four dropdown strings. GetVIPSaleAnalysis
 * compares the selected value against those same strings to choose a data-access method that
 * builds a result table. It also chooses the matching column list: by month and store, by date and
 * store, by date only, or by store only. The four column lists share the same metric columns and
 * differ only in their leading date and store columns. The store-only list also adds a total VIP
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using RENVAREX.DefineReport.DataAccess;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("固定报表-VIP销售分析报表")]
    public class BLVIPSaleAnalysisReport : BaseBusiness
    {
        #region  VIP销售分析报表
        /// <summary>
        /// Builds the registration and serializes it into entity.Data. Despite its name, it
        /// registers the VIP sales analysis report.
        /// </summary>
        [ApiAttr("report.define.vipsaleanalysis.register", "VIP销售分析报表")]
        public CloudDataEntity OtherDepotStockReport()
        {
            CloudDataEntity entity = new CloudDataEntity();
            DefineReportRegister obj = new DefineReportRegister();
            obj.report_type = EnumDefineReport.表格模式;

            // The goods power is added only for users who are not store users. The export power is
            // added for everyone.
            if (self.Params.UserType != EnumUserType.店铺)
            {
                obj.AddPower(EnumDefinePower.商品权限);
            }
            obj.AddPower(EnumDefinePower.导出权限);

            // The start date uses the format "yyyy-MM-01", which keeps the current year and month
            // but fixes the day to 01, so it defaults to the first of the month. The end date
            // defaults to now. The summary mode defaults to the first dropdown entry. The four
            // exclusion checkboxes have separate defaults: exclude whole-order returns and exclude
            // exchanges start on, while exclude partial returns and exclude retail gifts start
            // off.
            obj.AddFilter(
                new DefineReportParam(EnumDefineParam.日期框, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.日期框, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.下拉选择, "filter_dtype", "汇总方式", "查询条件", "按月+店铺汇总", get_filter_dtype(), true),
                new DefineReportParam(EnumDefineParam.是否选择, "filter_exc_zd", "排除整单退货", "计算条件", true, null, true),
                new DefineReportParam(EnumDefineParam.是否选择, "filter_exc_bf", "排除部分退货", "计算条件", false, null, true),
                new DefineReportParam(EnumDefineParam.是否选择, "filter_exc_hh", "排除换货", "计算条件", true, null, true),
                new DefineReportParam(EnumDefineParam.是否选择, "filter_exc_zs", "排除零售单赠送", "计算条件", false, null, true)
             );

            // Must match the name of the query method GetVIPSaleAnalysis below.
            obj.report_query = "GetVIPSaleAnalysis";

            entity.Data = JsonHelper.ModelToJson(obj);
            return entity;
        }

        /// <summary>
        /// Builds the dropdown options as DbObjects, each under the key "value". The strings must
        /// stay identical to those compared in GetVIPSaleAnalysis, or that mode matches no branch.
        /// </summary>
        private DbArray get_filter_dtype()
        {
            DbArray dr = new DbArray();
            DbObject l;
            l = new DbObject("value", "按月+店铺汇总");
            dr.Add(l);
            l = new DbObject("value", "按日期+店铺汇总");
            dr.Add(l);
            l = new DbObject("value", "按日期汇总");
            dr.Add(l);
            l = new DbObject("value", "按店铺汇总");
            dr.Add(l);
            return dr;
        }

        /// <summary>
        /// Columns for the month and store mode: a month column, then store code and name, then the
        /// metrics. Amounts, counts and VIP numbers use SUM. Rates and per-order or per-item prices
        /// use AVG.
        /// </summary>
        public List<CloudFieldEntity> VIPSaleAnalysisFilterMonth()
        {

            List<CloudFieldEntity> list = new List<CloudFieldEntity>();

            list.AddRange(new CloudFieldEntity[]{
                   new CloudFieldEntity(100001001, "xuhao", "序号", 60),
                   new CloudFieldEntity(100001002, "date_month", "月份", 80),
                   new CloudFieldEntity(100001003, "depot_code", "店铺编号", 88),
                   new CloudFieldEntity(100001004, "depot_name", "店铺名称", 88),
                   new CloudFieldEntity(100001005, "spsums", "结算金额", 100, "","SUM"),
                   new CloudFieldEntity(100001006, "fcalcsums", "实销金额", 100, "","SUM"),
                   new CloudFieldEntity(100001007, "vipsalesums", "VIP销售金额", 100, "","SUM"),
                   new CloudFieldEntity(100001008, "nonvipsalesums", "非VIP销售金额", 100, "","SUM"),
                   new CloudFieldEntity(100001009, "vipsalerate", "VIP销售占比", 80, "","AVG"),
                   new CloudFieldEntity(100001009, "vipordernums", "VIP销售单数", 75, "", "SUM"),
                   new CloudFieldEntity(100001008, "ordernums", "单数", 60, "", "SUM"),
                   new CloudFieldEntity(100001010, "vipjnums", "VIP销售件数", 75, "", "SUM"),
                   new CloudFieldEntity(100001009, "nums", "件数", 60, "", "SUM"),
                   new CloudFieldEntity(100001012, "jointrate", "连带率", 60, "","AVG"),
                   new CloudFieldEntity(100001013, "customerprice", "客单价", 90, "","AVG"),
                   new CloudFieldEntity(100001014, "unit_price", "件单价", 90, "","AVG"),
                    new CloudFieldEntity(100001015, "bigordernums", "件数>=2单数", 60, "", "SUM"),
                    new CloudFieldEntity(100001016, "bigjointrate", "件数>=2连带率", 60, "","AVG"),
                   new CloudFieldEntity(100001010, "vipsalenums", "VIP销售人数", 75, "", "SUM"),
                   new CloudFieldEntity(100001017, "newvipnums", "新开VIP", 60, "", "SUM"),
                   new CloudFieldEntity(100001021, "newvipprice", "新开VIP消费金额", 80, "", "SUM"),
                   new CloudFieldEntity(100001018, "backbuy_cnt_bydate", "时间段回购会员数",80, "", "SUM"),
                   new CloudFieldEntity(100001019, "backbuy_cnt", "回购会员数", 80, "", "SUM"),
                   new CloudFieldEntity(100001020, "backbuy_sums", "回购会员金额", 80, "", "SUM"),

               });

            return list;
        }

        /// <summary>
        /// Columns for the date and store mode. They are the same as the monthly list, except that
        /// the first data column is date_day instead of date_month.
        /// </summary>
        public List<CloudFieldEntity> VIPSaleAnalysisFilter()
        {
            
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();

            list.AddRange(new CloudFieldEntity[]{
                   new CloudFieldEntity(100001001, "xuhao", "序号", 60),
                   new CloudFieldEntity(100001002, "date_day", "日期", 80),
                   new CloudFieldEntity(100001003, "depot_code", "店铺编号", 88),
                   new CloudFieldEntity(100001004, "depot_name", "店铺名称", 88),
                   new CloudFieldEntity(100001005, "spsums", "结算金额", 100, "","SUM"),
                   new CloudFieldEntity(100001006, "fcalcsums", "实销金额", 100, "","SUM"),
                   new CloudFieldEntity(100001007, "vipsalesums", "VIP销售金额", 100, "","SUM"),
                   new CloudFieldEntity(100001008, "nonvipsalesums", "非VIP销售金额", 100, "","SUM"),
                   new CloudFieldEntity(100001009, "vipsalerate", "VIP销售占比", 80, "","AVG"),
                   new CloudFieldEntity(100001009, "vipordernums", "VIP销售单数", 75, "", "SUM"),
                   new CloudFieldEntity(100001008, "ordernums", "单数", 60, "", "SUM"),
                   new CloudFieldEntity(100001010, "vipjnums", "VIP销售件数", 75, "", "SUM"),
                   new CloudFieldEntity(100001009, "nums", "件数", 60, "", "SUM"),
                   new CloudFieldEntity(100001012, "jointrate", "连带率", 60, "","AVG"),
                   new CloudFieldEntity(100001013, "customerprice", "客单价", 90, "","AVG"),
                   new CloudFieldEntity(100001014, "unit_price", "件单价", 90, "","AVG"),
                    new CloudFieldEntity(100001015, "bigordernums", "件数>=2单数", 60, "", "SUM"),
                    new CloudFieldEntity(100001016, "bigjointrate", "件数>=2连带率", 60, "","AVG"),
                   new CloudFieldEntity(100001010, "vipsalenums", "VIP销售人数", 75, "", "SUM"),
                   new CloudFieldEntity(100001017, "newvipnums", "新开VIP", 60, "", "SUM"),
                   new CloudFieldEntity(100001021, "newvipprice", "新开VIP消费金额", 80, "", "SUM"),
                   new CloudFieldEntity(100001018, "backbuy_cnt_bydate", "时间段回购会员数",80, "", "SUM"),
                   new CloudFieldEntity(100001019, "backbuy_cnt", "回购会员数", 80, "", "SUM"),
                   new CloudFieldEntity(100001020, "backbuy_sums", "回购会员金额", 80, "", "SUM"),
                  
               });

            return list;
        }


        /// <summary>
        /// Columns for the date-only mode. It has date_day but no store columns, since each row
        /// summarizes a date.
        /// </summary>
        public List<CloudFieldEntity> VIPSaleAnalysisFilter1()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();

            list.AddRange(new CloudFieldEntity[]{
                   new CloudFieldEntity(100001001, "xuhao", "序号", 60),
                   new CloudFieldEntity(100001002, "date_day", "日期", 80),
                   new CloudFieldEntity(100001003, "spsums", "结算金额", 100, "","SUM"),
                   new CloudFieldEntity(100001004, "fcalcsums", "实销金额", 100, "","SUM"),
                   new CloudFieldEntity(100001005, "vipsalesums", "VIP销售金额", 100, "","SUM"),
                   new CloudFieldEntity(100001006, "nonvipsalesums", "非VIP销售金额", 100, "","SUM"),
                   new CloudFieldEntity(100001007, "vipsalerate", "VIP销售占比", 80, "","AVG"),
                   new CloudFieldEntity(100001009, "vipordernums", "VIP销售单数", 75, "", "SUM"),
                   new CloudFieldEntity(100001008, "ordernums", "单数", 60, "", "SUM"),
                   new CloudFieldEntity(100001010, "vipjnums", "VIP销售件数", 75, "", "SUM"),
                   new CloudFieldEntity(100001009, "nums", "件数", 60, "", "SUM"),
                   new CloudFieldEntity(100001010, "jointrate", "连带率", 60,"","AVG"),
                   new CloudFieldEntity(100001011, "customerprice", "客单价", 90, "","AVG"),
                   new CloudFieldEntity(100001012, "unit_price", "件单价", 90, "","AVG"),
                    new CloudFieldEntity(100001013, "bigordernums", "件数>=2单数", 60, "", "SUM"),
                    new CloudFieldEntity(100001014, "bigjointrate", "件数>=2连带率", 60, "","AVG"),
                   new CloudFieldEntity(100001010, "vipsalenums", "VIP销售人数", 75, "", "SUM"),
                   new CloudFieldEntity(100001015, "newvipnums", "新开VIP", 60, "", "SUM"),
                   new CloudFieldEntity(100001021, "newvipprice", "新开VIP消费金额", 80, "", "SUM"),
                   new CloudFieldEntity(100001016, "backbuy_cnt_bydate", "时间段回购会员数",80, "", "SUM"),
                   new CloudFieldEntity(100001017, "backbuy_cnt", "回购会员数", 80, "", "SUM"),
                   new CloudFieldEntity(100001019, "backbuy_sums", "回购会员金额", 80, "", "SUM")

            });

            return list;
        }

        /// <summary>
        /// Columns for the store-only mode. It has store columns but no date, and adds vipnums
        /// (total VIP count) ahead of the repurchase columns.
        /// </summary>
        public List<CloudFieldEntity> VIPSaleAnalysisFilter2()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();

            list.AddRange(new CloudFieldEntity[]{
                   new CloudFieldEntity(100001001, "xuhao", "序号", 60),
                   new CloudFieldEntity(100001002, "depot_code", "店铺编号", 88),
                   new CloudFieldEntity(100001003, "depot_name", "店铺名称", 88),
                   new CloudFieldEntity(100001004, "spsums", "结算金额", 100, "","SUM"),
                   new CloudFieldEntity(100001005, "fcalcsums", "实销金额", 100, "","SUM"),
                   new CloudFieldEntity(100001006, "vipsalesums", "VIP销售金额", 100, "","SUM"),
                   new CloudFieldEntity(100001007, "nonvipsalesums", "非VIP销售金额", 100, "","SUM"),
                   new CloudFieldEntity(100001008, "vipsalerate", "VIP销售占比", 80, "","AVG"),
                   new CloudFieldEntity(100001009, "vipordernums", "VIP销售单数", 75, "", "SUM"),
                   new CloudFieldEntity(100001009, "ordernums", "单数", 60, "", "SUM"),
                   new CloudFieldEntity(100001010, "vipjnums", "VIP销售件数", 75, "", "SUM"),
                   new CloudFieldEntity(100001010, "nums", "件数", 60, "", "SUM"),
                   new CloudFieldEntity(100001011, "jointrate", "连带率", 60,"","AVG"),
                   new CloudFieldEntity(100001012, "customerprice", "客单价", 90, "","AVG"),
                   new CloudFieldEntity(100001013, "unit_price", "件单价", 90, "","AVG"),
                    new CloudFieldEntity(100001014, "bigordernums", "件数>=2单数", 60, "", "SUM"),
                    new CloudFieldEntity(100001015, "bigjointrate", "件数>=2连带率", 60, "","AVG"),
                   new CloudFieldEntity(100001010, "vipsalenums", "VIP销售人数", 75, "", "SUM"),
                   new CloudFieldEntity(100001016, "newvipnums", "新开VIP", 60, "", "SUM"),
                   new CloudFieldEntity(100001021, "newvipprice", "新开VIP消费金额", 80, "", "SUM"),
                   new CloudFieldEntity(100001017, "vipnums", "总VIP数量", 60, "", "SUM"),
                   new CloudFieldEntity(100001018, "backbuy_cnt_bydate", "时间段回购会员数",80, "", "SUM"),
                   new CloudFieldEntity(100001019, "backbuy_cnt", "回购会员数", 80, "", "SUM"),
                   new CloudFieldEntity(100001020, "backbuy_sums", "回购会员金额", 80, "", "SUM")

            });

            return list;
        }

        /// <summary>
        /// Picks the data-access method and column list for the chosen mode. Each data-access call
        /// builds a table and returns its name, which is then wrapped in a select statement.
        /// </summary>
        public CloudDataEntity GetVIPSaleAnalysis()
        {
            using (DbReport report = self.GetDbReport())
            {
                DAVIPSaleAnalysisReport da = new DAVIPSaleAnalysisReport();
                CloudDataEntity entity = new CloudDataEntity();
                string tablename = "";
                // Reads the mode through self.Get, while the data-access calls receive
                // self.Params.
                string filter_dtype = self.Get("filter_dtype").Value;

                // The four checks are separate ifs on exact strings. If the value matches none of
                // them, tablename stays empty and MessageInfo is never set.
                if (filter_dtype == "按月+店铺汇总")
                {
                    tablename = da.GetVIPSaleAnalysisMonth(report, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(VIPSaleAnalysisFilterMonth());
                }
                if (filter_dtype == "按日期+店铺汇总")
                {
                    tablename = da.GetVIPSaleAnalysis(report, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(VIPSaleAnalysisFilter());
                }
                if (filter_dtype == "按日期汇总")
                {
                    tablename = da.GetVIPSaleAnalysisByDate(report, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(VIPSaleAnalysisFilter1());
                }
                if (filter_dtype == "按店铺汇总")
                {
                    tablename = da.GetVIPSaleAnalysisByDepot(report, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(VIPSaleAnalysisFilter2());
                }

                // Data holds the SQL text, not the rows. With no matching mode it becomes "select
                // * from " with nothing after it.
                entity.Data = string.Format("select * from {0}", tablename);

                // Names xuhao, the first column in every layout, as the entity's Value.
                entity.Value = "xuhao";
                return entity;
            }
        }

        #endregion 
    }
}
