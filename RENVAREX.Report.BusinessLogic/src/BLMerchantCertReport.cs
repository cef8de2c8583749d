/*
 * Builds a custom report over merchant receipt vouchers. GetFields serializes a fixed list of
 * column definitions into Data. GetReportData has the data-access class fill a table, then returns
 * a FROM clause that aliases that table as data_table, the prefix every field expression uses.
 * Unlike the manufacture report, no permission flags are read and no columns are blanked.
 */
using System.Collections.Generic;
using RENVAREX.Report.DataAccess;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 自定义报表结算方收款凭证
    /// </summary>
    [ApiAttr("自定义报表结算方收款凭证")]
    public class BLMerchantCertReport : BaseBusiness
    {
        /// <summary>
        /// 获取字段数组
        /// </summary>
        /// <returns>自定义报表字段数组</returns>
        [ApiAttr("report.merchantcertreport.fields.get", "获取结算方收款凭证自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            CloudDataEntity result = new CloudDataEntity();
            CustomReportFieldsArray customReportFieldsArray = new CustomReportFieldsArray();
            BLPublicReportFields blPublicReportFields = new BLPublicReportFields();

            // Ids run from 10101001 to 10101026. Every column except two groups on its own
            // expression with both flags true. The received amount (yfsums) and the paid amount
            // (yssums) are summed, pass "" as the grouping expression, and use width 60. Most text
            // columns share width 165.
            customReportFieldsArray.AddRange(
                new CustomReportFields(10101001, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.Max, "data_table.code", true, true),
                new CustomReportFields(10101002, 0, "data_table.merchant_code", "结算方编码", 165, EnumFieldSummany.Max, "data_table.merchant_code", true, true),
                new CustomReportFields(10101003, 0, "data_table.s_name", "结算方名称", 165, EnumFieldSummany.Max, "data_table.s_name", true, true),
                new CustomReportFields(10101004, 0, "data_table.set_fktype", "付款方式", 165, EnumFieldSummany.Max, "data_table.set_fktype", true, true),
                new CustomReportFields(10101005, 0, "data_table.set_date", "付款日期", 165, EnumFieldSummany.Max, "data_table.set_date", true, true),
                new CustomReportFields(10101006, 0, "data_table.comment", "单据备注", 165, EnumFieldSummany.Max, "data_table.comment", true, true),
                new CustomReportFields(10101007, 0, "data_table.cr_name", "制单人", 165, EnumFieldSummany.Max, "data_table.cr_name", true, true),
                new CustomReportFields(10101008, 0, "data_table.cr_date", "制单日期", 165, EnumFieldSummany.Max, "data_table.cr_date", true, true),
                new CustomReportFields(10101009, 0, "data_table.chk_name", "审核人", 165, EnumFieldSummany.Max, "data_table.chk_name", true, true),
                new CustomReportFields(10101010, 0, "data_table.chk_date", "审核日期", 165, EnumFieldSummany.Max, "data_table.chk_date", true, true),
                new CustomReportFields(10101011, 0, "data_table.sure_name", "登账人", 165, EnumFieldSummany.Max, "data_table.sure_name", true, true),
                new CustomReportFields(10101012, 0, "data_table.sure_date", "登账日期", 165, EnumFieldSummany.Max, "data_table.sure_date", true, true),
                new CustomReportFields(10101013, 0, "data_table.st_km_code", "科目编号", 165, EnumFieldSummany.Max, "data_table.st_km_code", true, true),
                new CustomReportFields(10101014, 0, "data_table.st_km_name", "科目名称", 165, EnumFieldSummany.Max, "data_table.st_km_name", true, true),
                new CustomReportFields(10101015, 0, "data_table.st_zy", "摘要", 165, EnumFieldSummany.Max, "data_table.st_zy", true, true),
                new CustomReportFields(10101016, 0, "data_table.yfsums", "应收", 60, EnumFieldSummany.Sum, "", false, false, true),
                new CustomReportFields(10101017, 0, "data_table.yssums", "已收", 60, EnumFieldSummany.Sum, "", false, false, true),
                new CustomReportFields(10101018, 0, "data_table.subcomment", "备注", 165, EnumFieldSummany.Max, "data_table.subcomment", true, true),
                new CustomReportFields(10101019, 0, "data_table.st_mchclassfy", "分级", 165, EnumFieldSummany.Max, "data_table.st_mchclassfy", true, true),
                new CustomReportFields(10101020, 0, "data_table.st_mcharea", "分区", 165, EnumFieldSummany.Max, "data_table.st_mcharea", true, true),
                new CustomReportFields(10101021, 0, "data_table.st_mchcommissioner", "专员", 165, EnumFieldSummany.Max, "data_table.st_mchcommissioner", true, true),
                new CustomReportFields(10101022, 0, "data_table.bill", "帐单编号", 165, EnumFieldSummany.Max, "data_table.bill", true, true),
                new CustomReportFields(10101023, 0, "data_table.account_name", "账户名称", 165, EnumFieldSummany.Max, "data_table.account_name", true, true),
                new CustomReportFields(10101024, 0, "data_table.depotid", "店铺编号", 80, EnumFieldSummany.Max, "data_table.depotid", true, true),
                new CustomReportFields(10101025, 0, "data_table.depot_name", "店铺名称", 100, EnumFieldSummany.Max, "data_table.depot_name", true, true),
                new CustomReportFields(10101026, 0, "data_table.month_day", "月份", 30, EnumFieldSummany.Max, "data_table.month_day", true, true)
                );
            // Only Data is set here; MessageInfo stays unset in this method.
            result.Data = JsonHelper.ModelToJson(customReportFieldsArray);
            return result;
        }

        /// <summary>
        /// 获取报表数据
        /// </summary>
        /// <returns>报表数据</returns>
        [ApiAttr("report.merchantcertreport.data.get", "获取结算方收款凭证自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbReport db = self.GetDbReport())
            {
                DAPublicReportFields daPublicReportFields = new DAPublicReportFields();
                DAMerchantCertReport daMerchantCertReport = new DAMerchantCertReport();
                // Here the data-access call returns the table name it filled, whereas the
                // manufacture report builds its temporary table names itself from GetTempTable.
                string table = daMerchantCertReport.Insertdata_table(db, self.Params);
                // No joins are added, so every column must come from the single table aliased
                // data_table. Keep this alias in step with the "data_table." prefix used in
                // GetFields.
                result.Data = string.Format(@"FROM {0} AS data_table ", table);
            }

            return result;
        }
    }
}
