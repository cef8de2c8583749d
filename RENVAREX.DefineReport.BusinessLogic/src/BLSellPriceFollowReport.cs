/*
 * Defines and queries a detail report of shop shipping pricing documents. GetReport registers the
 * read and depot-modify permissions and the column list. Query prefixes "select * from " to the
 * text from DASellPriceFollowReport.QueryInfo and returns it with the same list, freshly built by
 * get_report_fields on each call.
 */
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
     [ApiAttr("店铺发货定价报表")]
    public class BLSellPriceFollowReport : BaseBusiness
    {
          [ApiAttr("report.define.sell.follow.get","店铺发货定价报表")]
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
        /// Twelve fields with ids 100001 to 100012, numbered consecutively in list order. There are
        /// no begin or end date columns. system_xuhao carries countType "合计" and code carries
        /// "COUNT".
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange
            (
                new CloudFieldEntity(100001, "system_xuhao", "序号", 55, countType: "合计"),
                new CloudFieldEntity(100002, "code", "定价单号", 160, countType: "COUNT"),
                new CloudFieldEntity(100003, "set_text", "定价说明", 150),
                new CloudFieldEntity(100004, "set_date", "定价时间", 135),
                new CloudFieldEntity(100005, "depotid", "店铺编号", 90),
                new CloudFieldEntity(100006, "depot_name", "店铺名称", 120),
                new CloudFieldEntity(100007, "styleid", "款式编号", 100),
                new CloudFieldEntity(100008, "style_name", "款式名称", 100),
                new CloudFieldEntity(100009, "j_price", "原价", 77),
                new CloudFieldEntity(100010, "x_price", "现价", 77),
                new CloudFieldEntity(100011, "discount", "折扣", 66),
                new CloudFieldEntity(100012, "s_price", "结算价", 77)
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
                DASellPriceFollowReport access = new DASellPriceFollowReport();
                // The text after the prefix comes from QueryInfo, so its result must be valid
                // after FROM.
                ret.Data = "select * from "+ access.QueryInfo(db, self.Params);
                ret.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                // Value must stay "system_xuhao" to match the first field's name. The three
                // assignments are independent of each other, so their order here has no effect.
                ret.Value = "system_xuhao";
            }
            return ret;
        }
    }
}
