/*
 * Registers and serves a cross-tab report of shipment and return documents. GetReport declares
 * date filters and a fixed list of grouping fields. One of those fields is chosen as the cross
 * (column) dimension, and one as the summed value. Query only passes the filter parameters to the
 * data-access class and returns its result. Unlike layouts built in Query, the field layout here
 * is fixed at registration.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using RENVAREX.DefineReport.DataAccess;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("发货退货固定报表")]
    public class BLSellAndOutIndepotReport : BaseBusiness
    {
        [ApiAttr("report.define.sellandoutindent.get", "发货退货固定报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity ce = new CloudDataEntity();
            DefineReportRegister reg = new DefineReportRegister();
            // bycross marks this as a cross report, and report_col_summary turns off column
            // summaries for it.
            reg.report_type = EnumDefineReport.交叉报表;
            reg.bycross = true;
            reg.report_col_summary = false;
            reg.AddPower(EnumDefinePower.报表查询权限);   //权限参数
            reg.AddPower(EnumDefinePower.条数设置权限);
            reg.AddFilter(new DefineReportParam[]    //查询条件
            {
                new DefineReportParam(EnumDefineParam.文本, "filter_begdate", "开始日期", "查询条件", System.DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.文本, "filter_enddate", "结束日期", "查询条件", System.DateTime.Now, null, true),
            });
            // Ids 1002 to 1018 identify each field, and GetCrossItem and GetSummanyItem below
            // select fields by these ids. The size field gives "max(tb.size_order)" as its
            // expression in place of its own column name.
            CustomReportFieldsArray results = new CustomReportFieldsArray();
            results.AddRange(new CustomReportFields[] {
                new CustomReportFields(1002, 0, "tb.depotid", "店铺编号", 80, EnumFieldSummany.计数, "tb.depotid", true, true, false, true, "", ""),     //店铺字段
                new CustomReportFields(1003, 0, "tb.depot_name", "店铺名称", 100, EnumFieldSummany.计数, "tb.depot_name", false, false, false, "", ""),

                new CustomReportFields(1004, 0, "tb.form_type_name", "业务类别", 100, EnumFieldSummany.计数, "tb.form_type_name", false, false, false, "", ""),
                new CustomReportFields(1005, 0, "tb.selltype", "单据类型", 100, EnumFieldSummany.计数, "tb.selltype", false, false, false, "", ""),
                new CustomReportFields(1006, 0, "tb.code", "单据编号", 160, EnumFieldSummany.计数, "tb.code", false, true, false, true, "", ""),
                new CustomReportFields(1007, 0, "tb.cr_name", "制单人", 100, EnumFieldSummany.计数, "tb.cr_name", false, false, false, "", ""),

                new CustomReportFields(1008, 0, "tb.styleid", "款式编码", 100, EnumFieldSummany.计数, "tb.styleid", false, true, false, true, "", ""),     //商品字段
                new CustomReportFields(1009, 0, "tb.style_name", "款式名称", 100, EnumFieldSummany.计数, "tb.style_name", false, false, false, "", ""),
                new CustomReportFields(1010, 0, "tb.st_month", "款式季节", 100, EnumFieldSummany.计数, "tb.st_month", false, false, false, "", ""),
                new CustomReportFields(1011, 0, "tb.colorid", "颜色编号", 80, EnumFieldSummany.计数, "tb.colorid", false, true, false, true, "", ""),
                new CustomReportFields(1012, 0, "tb.color_name", "颜色名称", 80, EnumFieldSummany.计数, "tb.color_name", false, false, false, "", ""),
                new CustomReportFields(1013, 0, "tb.sizeid", "尺码", 66, EnumFieldSummany.计数, "max(tb.size_order)", true, true, false, "", ""),

                new CustomReportFields(1014, 0, "tb.x_price", "现价", 80, EnumFieldSummany.计数, "", false, false, false, "", ""),
                new CustomReportFields(1015, 0, "tb.discount", "折扣", 80, EnumFieldSummany.计数, "", false, false, false, "", ""),
                new CustomReportFields(1016, 0, "tb.s_price", "结算价", 80, EnumFieldSummany.计数, "", false, false, false, "", ""),

                new CustomReportFields(1017, 0, "tb.nums", "小计", 66, EnumFieldSummany.求和, "", false, false, false, "", ""),
                new CustomReportFields(1018, 0, "tb.spsums", "结算金额", 100, EnumFieldSummany.求和, "", false, false, false, "", ""),
            });
            // Every field is registered as a group field first. Then the size field (1013) becomes
            // the cross dimension and the quantity subtotal (1017) the summed cell value. Changing
            // either id requires the matching entry above to keep that id.
            reg.AddGroupFields(results);
            reg.AddCrossFields(new CustomReportFields[] { results.GetCrossItem(1013) });
            reg.AddSummanyFields(new CustomReportFields[] { results.GetSummanyItem(1017) });
            reg.report_query = "Query";
            ce.Data = JsonHelper.ModelToJson(reg);
            return ce;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity ce = new CloudDataEntity();
            using (DbReport dbReport = self.GetDbReport())
            {
                // The result of GetReportData is passed through unchanged. No key column or layout
                // is set here because the layout was registered in GetReport.
                DASellAndOutIndepotReport da= new DASellAndOutIndepotReport();
                ce.Data = da.GetReportData(dbReport, self.Params);
            }
            return ce;
        }
    }
}
