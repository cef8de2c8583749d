/*
 * Defines an extend-type report that totals scan quantities between two dates, grouped either by
 * document number or by scanner. GetReportParams registers three filters and names Query as the
 * data method. Query picks one of two column sets from the filter_dtype value and returns it
 * alongside SQL text that adds a row number to the data-access result. The two column sets share
 * xuhao, sure_date, plantc and nums, and differ only in their second column, code or sure_name.
 */
using RENVAREX.ReportScannums.DataAccess;
using Cloud.Public.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Public = Cloud.Public;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// 按条件汇总扫描数量
    /// </summary>
   public class BLSummaryScan:BaseBusiness
    {
        [Cloud.Public.ApiAttr("report.define.sunmmaryscan.get", "获取扫描数据")]
        public CloudDataEntity GetReportParams()
        {
            var result = new CloudDataEntity();

            var register = new DefineReportRegister();

            // The begin date defaults to day 01 of the current month through the format string,
            // and the end date defaults to the current moment. The grouping filter defaults to
            // grouping by document number, with its options supplied by get_filter_dtype.
            register.report_type = EnumDefineReport.extend;
                            //开始日期                   结束日期                   汇总方式：按单据号或扫描人
            register.AddFilter(new[] { 
                new DefineReportParam(EnumDefineParam.date,   "filter_begdate"      ,   "开始日期",             "查询条件",     System.DateTime.Now.ToString("yyyy-MM-01"),    null,            true),
                new DefineReportParam(EnumDefineParam.date,   "filter_enddate"      ,   "结束日期",             "查询条件",     System.DateTime.Now,    null,            true),
                new DefineReportParam(EnumDefineParam.dict,   "filter_dtype",           "汇总方式",             "默认",           "按单据号汇总",    get_filter_dtype(),       true),
            });
            register.report_query = "Query";

            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(register);

            return result;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity cloudResult = new CloudDataEntity();

            string type = this.self.Get("filter_dtype").Value;
            // This is an exact string match against the option text from get_filter_dtype. Any
            // other value, including the scanner option, selects the scanner column set.
            if (type == "按单据号汇总")
            {
                cloudResult.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields_Code());
            }
            else
            {
                cloudResult.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields_name());
            }


            using (DbReport report = this.self.GetDbReport())
            {
                DAscaningsum da = new DAscaningsum();
                // ROW_NUMBER ordered by plantc produces the xuhao column that both field lists
                // expect. Rows with equal plantc get numbers in no guaranteed order.
                cloudResult.Data = "select ROW_number()over(order by plantc) xuhao,* from " + da.GetSeatStyCol(report, this.self.Params);
            }
            return cloudResult;
        }
        /// <summary>
        /// 获取汇总方式
        /// </summary>
        /// <returns></returns>
        private DbArray get_filter_dtype()
        {
            // The option text here is also the filter's default and the value Query compares
            // against, so changing it means changing all three places.
            DbArray ary = new DbArray();

            DbObject item = new DbObject();
            item.Add("value", "按单据号汇总");
          

         
            DbObject item2 = new DbObject();
            item2.Add("value", "按扫描人汇总");
           


            ary.Add(item);
            ary.Add(item2);

            return ary;
        }
        /// <summary>
        /// These are the columns for grouping by document number: ids 100000 to 100004, with nums
        /// summed.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields_Code()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();

            list.AddRange(new[] 
            {
                new CloudFieldEntity(100000, "xuhao", "序号", 40, "", Public.Entity.EnumFieldsStat.COUNT,true,false,ColumnAlign.left),
                new CloudFieldEntity(100001, "code", "单据号", 180, "", Public.Entity.EnumFieldsStat.COUNT,true,false,ColumnAlign.left),
                new CloudFieldEntity(100002, "sure_date", "日期", 120, "", Public.Entity.EnumFieldsStat.COUNT,true,false,ColumnAlign.left),
                 new CloudFieldEntity(100003, "plantc", "业务类型", 70, "", Public.Entity.EnumFieldsStat.COUNT,true,false,ColumnAlign.left),
                 new CloudFieldEntity(100004, "nums", "数量", 70, "", Public.Entity.EnumFieldsStat.SUM,true,false,ColumnAlign.left),

            });

            return list;
        }
        /// <summary>
        /// These are the columns for grouping by scanner. The ids match the other set, so id 100001
        /// is sure_name here instead of code.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields_name()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();

            list.AddRange(new[] 
            {
                new CloudFieldEntity(100000, "xuhao", "序号", 40, "", Public.Entity.EnumFieldsStat.COUNT,true,false,ColumnAlign.left),
                new CloudFieldEntity(100001, "sure_name", "扫描人", 70, "", Public.Entity.EnumFieldsStat.COUNT,true,false,ColumnAlign.left),
                new CloudFieldEntity(100002, "sure_date", "日期", 70, "", Public.Entity.EnumFieldsStat.COUNT,true,false,ColumnAlign.left),

                new CloudFieldEntity(100003, "plantc", "业务类型", 70, "", Public.Entity.EnumFieldsStat.COUNT,true,false,ColumnAlign.left),
                new CloudFieldEntity(100004, "nums", "数量", 79, "", Public.Entity.EnumFieldsStat.SUM,true,false,ColumnAlign.left),

            });

            return list;
        }

    }
}
