/*
 * Builds the definition and the query for a master-type report that compares shipped goods,
 * received goods and difference documents between a sending and a receiving location.
 * GetReportParams registers the filters, the permissions and the name of the query method, then
 * serializes that registration into Data. Query opens a report database handle and passes the
 * caller's Params to DASelRetDifReport. It returns the resulting query text together with the
 * serialized column list from get_report_fields. The column list is rebuilt on each call rather
 * than stored.
 */
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
     [ApiAttr("收发差异报表")]
    public class BLSelRetDifReport : BaseBusiness
    {
          [ApiAttr("report.define.selretdif.get","收发差异报表")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity ret = new CloudDataEntity();
            DefineReportRegister entity = new DefineReportRegister();
            entity.report_type = EnumDefineReport.DEFINE_REPORT_TYPE_MASTER;
            entity.AddPower(EnumDefinePower.POWER_READ);
            entity.AddPower(EnumDefinePower.POWER_DEPOTWHOLE_MODIFY);

            // The start date defaults to the first of the current month as a "yyyy-MM-01" string,
            // while the end date defaults to the DateTime value itself, so the two defaults reach
            // the client in different forms; all five document-type checkboxes default to checked.
            entity.AddFilter(
                new DefineReportParam(EnumDefineParam.COMMON_EQUAL,"filter_begdate","开始日期","查询条件",System.DateTime.Now.ToString("yyyy-MM-01"),null,true),
                new DefineReportParam(EnumDefineParam.COMMON_EQUAL, "filter_enddate", "结束日期", "查询条件", System.DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.COMMON_CHECKBOX,"filter_sf","收货","",true,null,true),
                new DefineReportParam(EnumDefineParam.COMMON_CHECKBOX, "filter_cddb", "仓店调拨收货", "", true, null, true),
                new DefineReportParam(EnumDefineParam.COMMON_CHECKBOX, "filter_kqdb", "跨区调拨收货", "", true, null, true),
                new DefineReportParam(EnumDefineParam.COMMON_CHECKBOX, "filter_thsf", "退货收货", "", true, null, true),
                new DefineReportParam(EnumDefineParam.COMMON_CHECKBOX,"filter_thff","退货发货","",true,null,true)
                );

            
            // "Query" must match the name of the public Query method below, which carries no
            // ApiAttr of its own.
            entity.report_query = "Query";
            ret.Data = JsonHelper.ModelToJson(entity);
            return ret;
        }
          /// <summary>
          /// 获取收发差异报表
          /// </summary>
          /// <returns></returns>
          public CloudDataEntity Query()
        {
            CloudDataEntity ret = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DASelRetDifReport reprot = new DASelRetDifReport();
                ret.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                // Data holds SQL text, formed by prefixing "select * from " to whatever
                // QueryMainReport returns, so that return must be valid after FROM, such as a
                // table name or an aliased subquery. The handle is disposed when the using block
                // ends, so only this string leaves the method.
                ret.Data ="select * from " +  reprot.QueryMainReport(db, self.Params);
                // "xuhao" matches the name of the first field from get_report_fields, so renaming
                // either one means changing both.
                ret.Value = "xuhao";
            }
            return ret;
        }
          private CustomReportFieldsArray get_report_fields()
          {
              CustomReportFieldsArray fields = new CustomReportFieldsArray();
              // The two AddRange calls append twenty fields in all, in order. The six quantity and
              // amount fields use SUMMANY_1, xuhao alone uses SUMMANY_TEXT, and the rest are built
              // without a summary setting.
              fields.AddRange(
                  new CustomReportFields("xuhao", "序号", 55, EnumFieldSummany.SUMMANY_TEXT),
                  new CustomReportFields("code", "单据编号", 160),
                  new CustomReportFields("setdepotid", "发货地编号", 88),
                  new CustomReportFields("setdepot_name", "发货地名称", 90),
                  new CustomReportFields("depotid", "收货地编号", 88),
                  new CustomReportFields("depot_name", "收货地名称", 90),
                  new CustomReportFields("d_type", "单据类型", 75),
                  new CustomReportFields("styleid", "款式编号", 88),
                  new CustomReportFields("stylename", "款式名称", 75),
                  new CustomReportFields("colorid", "颜色编号", 75),
                  new CustomReportFields("color_name", "颜色名称", 75),
                  new CustomReportFields("sizeid", "尺码编号", 75),
                  new CustomReportFields("sizename", "尺码名称", 75),
                  new CustomReportFields("set_nums", "发货数量", 80, EnumFieldSummany.SUMMANY_1),
                  new CustomReportFields("set_amts", "发货金额", 80, EnumFieldSummany.SUMMANY_1),
                  new CustomReportFields("cynums", "收货数量", 80, EnumFieldSummany.SUMMANY_1),
                  new CustomReportFields("cyamts", "收货金额", 80, EnumFieldSummany.SUMMANY_1));
              fields.AddRange(
                  new CustomReportFields("cycode", "差异单编号", 160),
                  new CustomReportFields("ret_nums", "差异单数量", 75, EnumFieldSummany.SUMMANY_1),
                  new CustomReportFields("ret_amts", "差异单金额", 88, EnumFieldSummany.SUMMANY_1)
                  );
              return fields;
          }
    }
}
