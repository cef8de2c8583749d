/*
 * Registers the logistics department performance report and returns the query text that reads it.
 * GetReport assembles the registration and serializes it to JSON: a current-type report, the
 * NetUser permission, a begin/end date filter, the column list from get_report_fields, and Query
 * as the data method. Query opens a report connection and has DALogisticsAchieve build the source
 * from the request parameters. It then returns a select over that source, plus the name of the
 * row-number column.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using RENVAREX.DefineReport.DataAccess;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.BusinessLogic
{
    #region 物流部绩效报表
    /// <summary>
    /// 物流部绩效报表
    /// </summary>
    [ApiAttr("物流部绩效报表")]
    public class BLLogisticsAchieve : BaseBusiness
    {
        [ApiAttr("report.define.logistics.achieve.get", "物流部绩效报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister model = new DefineReportRegister();
            model.report_type = EnumDefineReport.Current;
            model.AddPower(EnumDefinePower.NetUser);
            // The begin date defaults to the first of the current month through the fixed 01 day
            // in the format; the end date goes in as a DateTime rather than a formatted string.
            model.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.String, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.String, "filter_enddate", "结束日期", "查询条件", DateTime.Now)
            });
            // Columns are registered up front here, unlike the member consumption report, which
            // sends its columns back only with its final query step.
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
            // Ids start at 100001 and rise but skip some numbers, among them 100008, 100010,
            // 100031 and 100047. The first column, system_xuhao, is the same name that Query
            // returns in result.Value, so the two must be renamed together.
            fields.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "system_xuhao", "序号", 50, "", ""),
                new CloudFieldEntity(100002, "bill_date", "业务时间",99),
                new CloudFieldEntity(100003, "depotid", "店铺编号",99),
                new CloudFieldEntity(100004, "depot_name", "店铺名称",99),

                new CloudFieldEntity(100005, "indepot_count", "单数", 99,"入库","",true,false),
                new CloudFieldEntity(100006, "indepot_box_count", "箱数", 99,"入库","",true,false),
                new CloudFieldEntity(100007, "indepot_nums", "件数", 99,"入库","",true,false),

                new CloudFieldEntity(100009, "outdepotplan_count", "单数", 88,"退厂通知","",true,false),
                new CloudFieldEntity(100011, "outdepotplan_nums", "件数", 88,"退厂通知","",true,false),

                new CloudFieldEntity(100013, "outdepot_count", "单数", 88,"退厂单","",true,false),
                new CloudFieldEntity(100015, "outdepot_nums", "件数", 88,"退厂单","",true,false),

                new CloudFieldEntity(100017, "out_complete_rate", "完成率(%)", 88,"退厂单","",true,false),

                new CloudFieldEntity(100018, "sellpick_tz_count", "通知单数", 88,"发货","",true,false),
                new CloudFieldEntity(100019, "sellpick_tz_nums", "通知件数", 88,"发货","",true,false),
                new CloudFieldEntity(100020, "sellpick_count", "发货单数", 88,"发货","",true,false),
                new CloudFieldEntity(100021, "pick_box_count", "发货箱数", 88,"发货","",true,false),
                new CloudFieldEntity(100022, "sellpick_nums", "发货件数", 88,"发货","",true,false),
                new CloudFieldEntity(100023, "logistics_count", "物流提货单数", 88,"发货","",true,false),
                new CloudFieldEntity(100024, "logistics_box_count", "物流提货箱数", 88,"发货","",true,false),
                new CloudFieldEntity(100025, "logistics_box_nums", "物流提货件数", 88,"发货","",true,false),
                new CloudFieldEntity(100026, "sell_comp_rate", "发货完成率(%)", 88,"发货","",true,false),
                new CloudFieldEntity(100027, "logis_comp_rate", "物流提货率(%)", 88,"发货","",true,false),

                new CloudFieldEntity(100028, "outindentset_count", "退货单数", 88,"退货收货","",true,false),
                new CloudFieldEntity(100029, "outindentset_box_count", "退货箱数", 88,"退货收货","",true,false),
                new CloudFieldEntity(100030, "outindentset_nums", "退货件数", 88,"退货收货","",true,false),

                new CloudFieldEntity(100032, "move_count", "单数", 88,"调出","",true,false),
                new CloudFieldEntity(100033, "move_box_count", "箱数", 88,"调出","",true,false),
                new CloudFieldEntity(100034, "move_nums", "件数", 88,"调出","",true,false),

                new CloudFieldEntity(100036, "getmove_count", "单数", 88,"调入","",true,false),
                new CloudFieldEntity(100037, "getmove_box_count", "箱数", 88,"调入","",true,false),
                new CloudFieldEntity(100038, "getmove_nums", "件数", 88,"调入","",true,false),

                new CloudFieldEntity(100040, "inventory_count", "单数", 88,"盘点单","",true,false),
                new CloudFieldEntity(100041, "inventory_box_count", "箱数", 88,"盘点单","",true,false),
                new CloudFieldEntity(100042, "inventory_nums", "件数", 88,"盘点单","",true,false),

                new CloudFieldEntity(100044, "stylestocktz_count", "单数", 88,"款式库存调整","",true,false),
                new CloudFieldEntity(100045, "stylestocktz_box_count", "箱数", 88,"款式库存调整","",true,false),
                new CloudFieldEntity(100046, "stylestocktz_nums", "件数", 88,"款式库存调整","",true,false),

                new CloudFieldEntity(100048, "stocktz_count", "单数", 88,"库存调整单","",true,false),
                new CloudFieldEntity(100049, "stocktz_box_count", "箱数", 88,"库存调整单","",true,false),
                new CloudFieldEntity(100050, "stocktz_nums", "件数", 88,"库存调整单","",true,false),
                new CloudFieldEntity(100051, "stocktz_box_nums", "装箱数", 88,"库存调整单","",true,false)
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
                DALogisticsAchieve dao = new DALogisticsAchieve();
                // The $ prefix has no placeholders to fill; the DAO string is concatenated as the
                // FROM target. The text is built while the report connection is open and returned
                // after that connection is disposed.
                result.Data = $"select * from " + dao.QueryReport(db, self.Params);
                // result.Value names system_xuhao, the first column declared in get_report_fields,
                // so renaming either one leaves them out of step.
                result.Value = "system_xuhao";
            }
            return result;
        }
    }
    #endregion
}
