/*
 * Registers the fixed stocktake report with a grouping option and a date range, and answers
 * queries by prefixing the table source from DAInventoryReport with "select * from". Unlike the
 * current-stock report, the SQL is built once, before any grouping check. The grouping text only
 * decides which column layout goes into MessageInfo.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 固定盘点单报表
    /// </summary>
    [ApiAttr("固定盘点单报表查询")]
    public class BLInventoryReport : BaseBusiness
    {
        /// <summary>
        /// Registers the fixed stocktake report. It uses report type HY, whereas the other two
        /// reports use SY.
        /// </summary>
        [ApiAttr("report.define.inventory.get", "获取固定盘点单查询条件")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity rst = new CloudDataEntity();

            DefineReportRegister define = new DefineReportRegister();
            define.report_type = EnumDefineReport.HY;
            //指定权限
            define.AddPower(EnumDefinePower.ManageDepot);
            // Export is added after ManageDepot. The filters that follow are a Select grouping
            // plus two Date filters that both default to DateTime.Now at the time the parameters
            // are requested, so the range starts as a single day.
            define.AddPower(EnumDefinePower.Export);
            //查询条件
            define.AddFilter(
                 new DefineReportParam(EnumDefineParam.Select, "filter_dtype", "汇总方式", "默认", "按仓店汇总", get_filter_dtype(), true),
                new DefineReportParam(EnumDefineParam.Date, "filter_begdate", "开始日期", "默认", DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "结束日期", "默认", DateTime.Now, null, true)
                );

            define.report_query = "Query";

            rst.Data = JsonHelper.ModelToJson(define);

            return rst;
        }


        /// <summary>
        /// 查询固定盘点单报表
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            // If no grouping text matches, Data still holds the select statement but MessageInfo
            // stays unset. This report never sets Value.
            CloudDataEntity rst = new CloudDataEntity();

            using (DbReport db = self.GetDbReport())
            {
                DAInventoryReport da = new DAInventoryReport();
                // The query key is obtained while the report connection is open. The field lists
                // below do not need the database, so they are built after the connection is
                // disposed.
                rst.Data = "select * from " + da.QueryReport(db, self.Params);
            }
            //按仓店汇总
            if (self.Get("filter_dtype").Value == "按仓店汇总")
            {
                // Each grouping text picks one of five layout builders. These texts are separate
                // from the current-stock report's options and must match this class's own option
                // list.
                rst.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
            }
            //按款式汇总
            if (self.Get("filter_dtype").Value == "按款式汇总")
            {
                rst.MessageInfo = JsonHelper.ModelToJson(get_report_fields1());
            }
            //按款号汇总
            if (self.Get("filter_dtype").Value == "按款号汇总")
            {
                rst.MessageInfo = JsonHelper.ModelToJson(get_report_fields2());
            }
            //按仓店+款式汇总
            if (self.Get("filter_dtype").Value == "按仓店+款式汇总")
            {
                rst.MessageInfo = JsonHelper.ModelToJson(get_report_fields3());
            }
            //按仓店+款号汇总
            if (self.Get("filter_dtype").Value == "按仓店+款号汇总")
            {
                rst.MessageInfo = JsonHelper.ModelToJson(get_report_fields4());
            }

            return rst;
        }


        /// <summary>
        /// The same two-state option list as in the current-stock report, each DbObject holding a
        /// single value key.
        /// </summary>
        private DbArray get_filter_bit_states()
        {
            DbArray rst = new DbArray();
            rst.Add(new DbObject("value", "已审核"));
            rst.Add(new DbObject("value", "已登帐"));
            return rst;
        }


        private List<CloudFieldEntity> get_report_fields()
        {
            return new List<CloudFieldEntity>();
        }
        private List<CloudFieldEntity> get_report_fields1()
        {
            return new List<CloudFieldEntity>();
        }
        private List<CloudFieldEntity> get_report_fields2()
        {
            return new List<CloudFieldEntity>();
        }
        private List<CloudFieldEntity> get_report_fields3()
        {
            return new List<CloudFieldEntity>();
        }
        private List<CloudFieldEntity> get_report_fields4()
        {
            return new List<CloudFieldEntity>();
        }

        private DbArray get_filter_dtype()
        {
            return new DbArray();
        }
    }
}
