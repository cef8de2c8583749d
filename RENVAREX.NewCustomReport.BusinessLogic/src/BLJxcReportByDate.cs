/*
 * Registers and runs a chart-type report of sales, receipts, dispatches and stock by date over a
 * chosen date range. ReportRegister builds the definition with permissions and two text date
 * filters, then points the host at Query. Query returns the query text built by
 * DAJxcReportByDate.GetRepot in Data and the column list from Filter in MessageInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("固定报表-按日期查询进销存报表")]
    public class BLJxcReportByDate : BaseBusiness
    {
        [ApiAttr("report.newcustom.jxcbydate.get", "按日期查询进销存报表")]
        public CloudDataEntity ReportRegister()
        {
            CloudDataEntity ce = new CloudDataEntity();

            DefineReportRegister register = new DefineReportRegister();
            register.report_type = EnumDefineReport.图表统计;

            #region 报表参数验证
            // Users who are not SHOP type also get the own-shop view permission, and every user
            // gets the view-all permission.
            if (self.Params.UserType != EnumUserType.SHOP)
            {
                register.AddPower(EnumDefinePower.查看本店);
            }

            register.AddPower(EnumDefinePower.查看全部);
            #endregion

            #region 报表参数设置

            // The start date defaults to the first of the current month as a yyyy-MM-01 string,
            // while the end date default is passed as a DateTime value rather than a string.
            register.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.文本,"filter_begdate","开始日期","查询条件",DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.文本, "filter_enddate", "结束日期", "查询条件", DateTime.Now),
            });
            #endregion

            register.report_query = "Query";

            ce.Data = JsonHelper.ModelToJson(register);

            return ce;
        }

        public CloudDataEntity Query()
        {
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity ce = new CloudDataEntity();
                DAJxcReportByDate dal = new DAJxcReportByDate();

                // Data carries query text formed by prefixing select * from to GetRepot's result,
                // not rows.
                ce.Data = "select * from " + dal.GetRepot(db, self.Params);

                ce.MessageInfo = JsonHelper.ModelToJson(Filter());

                ce.Value = "xuhao";

                return ce;
            }
        }

        /// <summary>
        /// Only the per-day quantities and amounts are summed; the running-total columns and the
        /// stock column have no summary, since adding cumulative values across dates would count
        /// the same goods more than once.
        /// </summary>
        private List<CloudFieldEntity> Filter()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new CloudFieldEntity[]
            { 
                new CloudFieldEntity(100501,"sure_date","日期",130),

                new CloudFieldEntity(100502, "retail_nums", "销售数量", 80, "", "SUM"),
                new CloudFieldEntity(100503, "retail_money", "销售金额", 80, "", "SUM"),
                new CloudFieldEntity(100505, "ljretail_nums", "累计销售数量", 80, "", ""),
                new CloudFieldEntity(100506, "ljretail_money", "累计销售金额", 80, "", ""),

                new CloudFieldEntity(100507, "fs_nums", "发货收货", 60, "", "SUM"),
                new CloudFieldEntity(100508, "ds_nums", "调拨收货", 60, "", "SUM"),
                new CloudFieldEntity(100509, "kqs_nums", "跨区收货", 60, "", "SUM"),
                new CloudFieldEntity(100510, "th_nums", "退货发货", 60, "", "SUM"),
                new CloudFieldEntity(100511, "df_nums", "调拨发货", 60, "", "SUM"),
                new CloudFieldEntity(100512, "kqf_nums", "跨区发货", 60, "", "SUM"),
                new CloudFieldEntity(100513, "pc_nums", "盘点差异", 60, "", "SUM"),
                new CloudFieldEntity(100514, "qm_nums", "库存", 80, "", ""),

                new CloudFieldEntity(100504,"comment","备注",200),
            });



            return fields;
        }

    }
}
