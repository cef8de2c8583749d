/*
 * Defines and queries a detail report of shop shipping price-adjustment documents. GetReport
 * registers the read and depot-modify permissions plus the column list from get_report_fields.
 * Query builds SQL text from DASellPriceChangeTJReport's result and returns the same column list
 * alongside it. get_report_fields creates a fresh list on each call, so both methods serialize
 * identical definitions.
 */
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
     [ApiAttr("店铺发货调价报表")]
    public class BLSellPriceChangeTJReport : BaseBusiness
    {
          [ApiAttr("report.define.sell.changetj.get","店铺发货调价报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity ret = new CloudDataEntity();
            DefineReportRegister entity = new DefineReportRegister();
            entity.report_type = EnumDefineReport.DEFINE_REPORT_TYPE_DETAIL;
            entity.AddPower(EnumDefinePower.POWER_READ);
            entity.AddPower(EnumDefinePower.POWER_DEPOTWHOLE_MODIFY);
            entity.AddFields(get_report_fields());
            entity.report_query = "Query";
            ret.Data = JsonHelper.ModelToJson<DefineReportRegister>(entity);
            return ret;
        }
        /// <summary>
        /// Fourteen fields, with ids 100001 to 100014. system_xuhao carries countType "合计" and code
        /// carries "COUNT"; the rest have none. Unlike the pricing report, this list includes
        /// begdate and enddate columns.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange
            (
                new CloudFieldEntity(100001, "system_xuhao", "序号", 55, countType: "合计"),
                new CloudFieldEntity(100002, "code", "调价单号", 160, countType: "COUNT"),
                new CloudFieldEntity(100003, "set_text", "调价说明", 100),
                new CloudFieldEntity(100004, "set_date", "调价时间", 90),
                new CloudFieldEntity(100005, "begdate", "生效时间", 90),
                new CloudFieldEntity(100006, "enddate", "失效时间", 90),
                new CloudFieldEntity(100007, "depotid", "店铺编号", 90),
                new CloudFieldEntity(100008, "depot_name", "店铺名称", 120),
                new CloudFieldEntity(100009, "styleid", "款式编号", 100),
                new CloudFieldEntity(100010, "style_name", "款式名称", 100),
                new CloudFieldEntity(100011, "j_price", "原价", 77),
                new CloudFieldEntity(100012, "x_price", "现价", 77),
                new CloudFieldEntity(100013, "discount", "折扣", 66),
                new CloudFieldEntity(100014, "s_price", "结算价", 77)
            );
            return fields;
        }
          /// <summary>
        /// 获取查询的数据
          /// </summary>
          /// <returns></returns>
          public CloudDataEntity Query()
        {
            CloudDataEntity ret = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DASellPriceChangeTJReport access = new DASellPriceChangeTJReport();
                // "select * from " is prefixed, so QueryInfo must return something valid after
                // FROM.
                ret.Data = "select * from "+ access.QueryInfo(db, self.Params);
                // "system_xuhao" is the name of the first field in get_report_fields, so the two
                // must stay the same.
                ret.Value = "system_xuhao";
                ret.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
            }
            return ret;
        }
    }
}
