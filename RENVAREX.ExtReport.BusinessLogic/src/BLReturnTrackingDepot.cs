/*
 * Defines and runs a cross-style store return tracking report with a drill-down. GetReport returns
 * only a report definition: its filters, the API code of the detail call, and the name of the
 * method that runs the main query, Query. Query and GetReportSub each return a column list in
 * MessageInfo and, in Data, a SELECT over a source whose name the data-access class returns,
 * rather than the rows themselves. GetReportSub narrows its result by the sqcode request value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cloud;
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;

using RENVAREX.ExtReport.DataAccess;

namespace RENVAREX.ExtReport.BusinessLogic
{
    public class BLReturnTrackingDepot : BaseBusiness
    {
        [ApiAttr("report.fixedtype.depotreturntracking.get", "查询店铺退货跟踪报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity entity = new CloudDataEntity();

            DefineReportRegister register = new DefineReportRegister();
            // Turning on sub display, together with showsub_apicode below, ties row drill-down to
            // GetReportSub, whose ApiAttr carries the same code; the two strings have to stay
            // identical.
            register.byshowsub = true; 
            register.showsub_apicode = "report.fixedtype.depotreturntracking.sub.get";
            register.report_type = EnumDefineReport.CROSS;

            string depot_id = this.self.Depot_Id;

            // The begin date defaults to the first of the current month because the format string
            // fixes the day as 01, so any day in a month yields that month's first day; the end
            // date defaults to now. The summary-mode filter offers only the one option from
            // get_filter_dtype, and its default text is the value Query compares against.
            register.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.QUERY, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null),
                new DefineReportParam(EnumDefineParam.QUERY, "filter_enddate", "结束日期", "查询条件", DateTime.Now),
                new DefineReportParam(EnumDefineParam.USER, "filter_dtype", "汇总方式", "查询条件", "按单查询", this.get_filter_dtype()) });

            // Names the method that runs the main query, so renaming Query means changing this
            // string too.
            register.report_query = "Query";

            entity.Data = JsonHelper.ModelToJson(register);

            return entity;
        }

        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> reporttable = new List<CloudFieldEntity>();
            // The list order sets the column order, not the numeric ids: the two status columns
            // 100025 and 100026 sit after the quantity column of their stage. The four quantity
            // columns carry SUM so the grid totals them.
            reporttable.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "xhao", "序号", 30),
                new CloudFieldEntity(100002, "sqcode", "退货申请单号", 180),
                new CloudFieldEntity(100003, "sqbill", "退货申请自编号", 180),
                new CloudFieldEntity(100004, "setdep_depotid", "发货仓店编号", 100),
                new CloudFieldEntity(100005, "setdep_s_name", "发货仓店名称", 100),
                new CloudFieldEntity(100006, "dep_depotid", "收货仓店编号", 100),
                new CloudFieldEntity(100007, "dep_s_name", "收货仓店名称", 100),
                new CloudFieldEntity(100008, "sqcr_date", "退货申请建立时间", 120),
                new CloudFieldEntity(100009, "sqcr_name", "退货申请建立人", 100),
                new CloudFieldEntity(100010, "sqsure_date", "退货申请登账时间", 120),
                new CloudFieldEntity(100011, "sqsure_name", "退货申请登账人", 100),
                new CloudFieldEntity(100012, "sqznums", "退货申请数量", 80, "", "SUM"),
                new CloudFieldEntity(100025, "sqsure", "退货申请状态", 80),
                new CloudFieldEntity(100013, "chkcode", "退货审批单号", 180),
                new CloudFieldEntity(100014, "chk_sure_date", "退货审批登账时间", 120),
                new CloudFieldEntity(100015, "chk_sure_name", "退货审批登账人", 100),
                new CloudFieldEntity(100016, "chkznums", "退货审批数量", 100, "", "SUM"),
                new CloudFieldEntity(100026, "chksure", "退货审批状态", 80),
                new CloudFieldEntity(100017, "setcode", "退货发货单号", 180),
                new CloudFieldEntity(100018, "set_sure_date", "退货发货登账时间", 120),
                new CloudFieldEntity(100019, "set_sure_name", "退货发货登账人", 120),
                new CloudFieldEntity(100020, "setznums", "退货发货数量", 80, "", "SUM"),
                new CloudFieldEntity(100021, "getcode", "退货收货单号", 180),
                new CloudFieldEntity(100022, "get_sure_date", "退货收货登账时间", 120),
                new CloudFieldEntity(100023, "get_sure_name", "退货收货登账人", 80),
                new CloudFieldEntity(100024, "getznums", "退货收货数量", 80, "", "SUM") });

            return reporttable;
        }

        private List<CloudFieldEntity> get_report_fieldssub()
        {
            List<CloudFieldEntity> reporttable = new List<CloudFieldEntity>();
            reporttable.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "xhao", "序号", 30),
                new CloudFieldEntity(100002, "sq_code", "退货申请单号", 160),
                new CloudFieldEntity(100003, "clothingid", "货号", 120),
                new CloudFieldEntity(100004, "styleid", "款式编号", 100),
                new CloudFieldEntity(100005, "style_s_name", "款式名称", 120),
                new CloudFieldEntity(100006, "colorid", "颜色编号", 80),
                new CloudFieldEntity(100007, "colorname", "颜色名称", 80),
                new CloudFieldEntity(100008, "sizeid", "尺码编号", 80),
                new CloudFieldEntity(100009, "nums", "申请数量", 80, "", "sum"),
                new CloudFieldEntity(100010, "chknums", "审批数量", 80, "", "sum"),
                new CloudFieldEntity(100011, "outsetnums", "退发数量", 80, "", "sum"),
                new CloudFieldEntity(100012, "shsnums", "退收数量", 80, "", "sum") });

            return reporttable;
        }

        /// <summary>
        /// Supplies the choice list for filter_dtype; an option added here without a matching
        /// branch in Query would return an entity with no columns or data.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray arr = new DbArray();
            arr.Add(new DbObject("value", "按单查询"));
            return arr;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport dbreport = this.self.GetDbReport())
            {
                DAReturnTrackingDepot da = new DAReturnTrackingDepot();
                // Only the single supported mode fills the entity; any other filter_dtype value
                // returns it with no columns, data or key.
                if (this.self.Get("filter_dtype").Value == "按单查询")
                {
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                    // Data holds SQL text, not rows: whatever name the data-access call returns is
                    // appended after the select-from.
                    entity.Data = "select * from " + da.GetStyleInfo(dbreport, this.self.Params);
                    // xhao, the sequence column, is named as the row key field.
                    entity.Value = "xhao";
                }
            }
            return entity;
        }

        [ApiAttr("report.fixedtype.depotreturntracking.sub.get", "查询店铺退货跟踪报表-穿透明细")]
        public CloudDataEntity GetReportSub()
        {
            CloudDataEntity entity = new CloudDataEntity();

            // The detail query is keyed only by the sqcode request value; the detail field list
            // names the same number sq_code, so main and detail grids use different field names
            // for it.
            string sqcode = this.self.Get("sqcode").Value;
            using (DbReport dbreport = this.self.GetDbReport())
            {
                DAReturnTrackingDepot da = new DAReturnTrackingDepot();
                entity.MessageInfo = JsonHelper.ModelToJson(get_report_fieldssub());
                entity.Data = "select * from " + da.GetStyleInfosub(dbreport, this.self.Params, sqcode);
            }
            return entity;
        }
    }
}
