/*
 * Registers the merchant (settlement party) ledger report and returns the query text that reads
 * it. GetReportParams limits the report to the Merchant permission, offers a by-date option plus
 * begin and end dates, and declares fifteen columns. Query has DAMerchantLedgerReport build the
 * source from the request parameters, and returns a select over it with system_xuhao as the
 * row-number column.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    #region 结算方台账查询
    /// <summary>
    /// 结算方台账查询
    /// </summary>
    [ApiAttr("获取结算方台账查询条件")]
    public class BLMerchantLedgerReport : BaseBusiness
    {
        [ApiAttr("report.define.merchant.ledger.get", "获取结算方台账查询条件")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister model = new DefineReportRegister();
            model.report_type = EnumDefineReport.Current;
            model.AddPower(EnumDefinePower.Merchant);
            model.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.ByDate, "filter_date", "按日期查询", "查询条件", null, null, false),
                new DefineReportParam(EnumDefineParam.String, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.String, "filter_enddate", "结束日期", "查询条件", DateTime.Now)
            });
            model.AddFields(get_report_fields());
            model.report_query = "Query";
            result.Data = JsonHelper.ModelToJson(model);
            return result;
        }

        /// <summary>
        /// 自定义报表
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            #region [归集字段]
            fields.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "system_xuhao", "序号", 60, "", "合计", true, false,0xfbeee4),
                new CloudFieldEntity(100002, "merchantid", "结算方编号", 77, "", "COUNT", true, false,0xfbeee4),
                new CloudFieldEntity(100003, "s_name", "结算方名称", 77, "", "", true, false, 0xfbeee4),
                new CloudFieldEntity(100004, "helpid", "助记码", 77, "", "", true, false, 0xfbeee4),
                new CloudFieldEntity(100005, "sure_date", "日期", 77, "", "", true, false,0xfbeee4),
                new CloudFieldEntity(100006, "qc_sums", "期初余额", 99, "", "", true, false, 0xfbeee4),
                new CloudFieldEntity(100007, "qh_sums", "配货金额", 99, "", "SUM"),
                new CloudFieldEntity(100008, "fc_sums", "发货金额", 99, "", "SUM"),
                new CloudFieldEntity(100009, "sp_sums", "退货审批金额", 99, "", "SUM"),
                new CloudFieldEntity(100010, "ov_sums", "结案金额", 99, "", "SUM"),
                new CloudFieldEntity(100011, "th_sums", "退货收货金额", 99, "", "SUM"),
                new CloudFieldEntity(100012, "kq_sums", "跨区结算金额", 99, "", "SUM"),
                new CloudFieldEntity(100013, "yf_sums", "凭证应收金额", 99, "", "SUM"),
                new CloudFieldEntity(100014, "ys_sums", "凭证已收金额", 99, "", "SUM"),
                new CloudFieldEntity(100015, "qm_sums", "期末余额", 99, "", "", true, false, 0xfbeee4)
            });
            #endregion
            return fields;
        }

        /// <summary>
        /// 自定义报表(数据查询)
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DAMerchantLedgerReport dao = new DAMerchantLedgerReport();
                // The DAO's string is concatenated as the FROM target, so Data is SQL text built
                // while the report connection is open.
                result.Data = $"select * from " + dao.QueryReport(db, self.Params);
                // This must stay equal to the name of the first column declared in
                // get_report_fields.
                result.Value = "system_xuhao";
            }
            return result;
        }
    }
    #endregion
}
