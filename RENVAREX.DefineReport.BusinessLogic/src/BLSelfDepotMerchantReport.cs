/*
 * Builds a cross-tabulated summary report of settlement for self-operated shops and runs its
 * query. GetReport sets the report flags and the date and option filters, then builds a field
 * array whose items are addressed by numeric id. Every field goes in as a group field, ids 1011
 * and 1010 are picked out as cross fields, and id 1012 becomes the summed value. Query forwards
 * the caller's Params and a report database handle to DASelfDepotMerchantReport and returns its
 * result as Data.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
     [ApiAttr("自营店铺结算报表")]
    public class BLSelfDepotMerchantReport : BaseBusiness
    {
          [ApiAttr("report.define.selfdepot.merchant.get","自营店铺结算报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity ret = new CloudDataEntity();
            DefineReportRegister entity = new DefineReportRegister();
            entity.report_type = EnumDefineReport.DEFINE_REPORT_TYPE_SUM;
            entity.bycross = true;
            entity.report_col_summary = false;
            entity.AddPower(EnumDefinePower.POWER_READ);
            // The select filter's default "按店铺日结单" equals the second value from get_filter_dtype;
            // changing either string without the other leaves a default that matches no option.
            entity.AddFilter(
                new DefineReportParam(EnumDefineParam.COMMON_EQUAL,"filter_begdate","开始日期","查询条件",System.DateTime.Now.ToString("yyyy-MM-01"),null,true),
                new DefineReportParam(EnumDefineParam.COMMON_EQUAL, "filter_enddate", "结束日期", "查询条件", System.DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.COMMON_CHECKBOX,"filter_isdayknot","显示店铺日结单","",true,null,true),
                new DefineReportParam(EnumDefineParam.COMMON_SELECT,"filter_reorday","本期销售计算","查询条件","按店铺日结单",get_filter_dtype(),true)
                );
            // The first argument of each field is the numeric id that GetCrossItem and
            // GetSummanyItem are called with below. Ids need not follow list order: 1019 comes
            // right after 1008.
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            fields.AddRange(
                /* 基础字段 */
                new CustomReportFields(1002, 0, "tb.depotid", "店铺编号", 80, EnumFieldSummany.SUMMANY_NO, "tb.depotid",true,true,false,true),
                new CustomReportFields(1003, 0, "tb.depot_hel", "店铺助记码", 90, EnumFieldSummany.SUMMANY_NO, "tb.depot_hel", false, true, false),
                new CustomReportFields(1004, 0, "tb.sys_finance", "财务系统编号", 90, EnumFieldSummany.SUMMANY_NO, "tb.sys_finance", false, true, false),
                new CustomReportFields(1005, 0, "tb.depot_name", "店铺名称", 90, EnumFieldSummany.SUMMANY_NO, "tb.depot_name", false, true, false),
                new CustomReportFields(1006, 0, "tb.qc_sums", "期初未回款", 100, EnumFieldSummany.SUMMANY_1, "tb.qc_sums", true, true, false,true),
                new CustomReportFields(1007, 0, "tb.bq_retail_sums", "本期销售", 100, EnumFieldSummany.SUMMANY_1, "tb.bq_retail_sums", true, true, false,true),
                new CustomReportFields(1008, 0, "tb.bq_certdpt_sums", "本期已回款", 100, EnumFieldSummany.SUMMANY_1, "tb.bq_certdpt_sums", true, true, false,true),
                new CustomReportFields(1019, 0, "tb.qm_sums", "期末回款", 100, EnumFieldSummany.SUMMANY_1, "tb.qm_sums", true, true, false,true),
                /* 横向      字段 */
                new CustomReportFields(1010, 0, "tb.name", "类型名称", 88, EnumFieldSummany.SUMMANY_NO, "tb.name",true,true),
                new CustomReportFields(1011, 0, "tb.dtype", "类型", 60, EnumFieldSummany.SUMMANY_NO, "max(tb.type_number)",true,true),
                /* 统计类型*/
                new CustomReportFields(1012, 0, "tb.sums", "金额", 88, EnumFieldSummany.SUMMANY_1, "tb.nums",false,false,true)
            );
            entity.AddGroupFields(fields);
            // Cross fields are passed as 1011 then 1010, the reverse of their listing order. The
            // type field's expression is "max(tb.type_number)", an aggregate, while the name field
            // uses the plain column.
            entity.AddCrossFields(fields.GetCrossItem(1011), fields.GetCrossItem(1010));
            entity.AddSummanyFields(fields.GetSummanyItem(1012));
            entity.report_query = "Query";
            ret.Data = JsonHelper.ModelToJson<DefineReportRegister>(entity);
            return ret;
        }
        private DbArray get_filter_dtype()
        {
            // There are two options in all, and each one stores its text under the key "value".
            DbArray array = new DbArray();
            array.Add(new DbObject("value", "按零售单"));
            array.Add(new DbObject("value", "按店铺日结单"));
            return array;
        }
          /// <summary>
          /// 获取自营店铺结算报表
          /// </summary>
          /// <returns></returns>
          public CloudDataEntity Query()
        {
            CloudDataEntity ret=new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DASelfDepotMerchantReport access = new DASelfDepotMerchantReport();
                // The handle lives only for the using block, and whatever QueryReport returns is
                // placed in Data unchanged.
                ret.Data = access.QueryReport(db,self.Params);
            }
            return ret;
        }
    }
}
