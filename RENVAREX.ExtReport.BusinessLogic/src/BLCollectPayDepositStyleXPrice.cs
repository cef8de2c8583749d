/*
 * Builds a store daily report of stock received, issued and held, priced at each style's current
 * price, for one API call. ReportRegister opens a report database handle and runs the one-depot
 * check in DACollectPayDepositStyleXPrice. A non-admin who fails that check gets back only a fixed
 * RecordCount. Everyone else gets the fixed column layout from GetFields in MessageInfo and, in
 * Data, the report DataTable built with the session's temp table name, both as JSON.
 */
namespace RENVAREX.ExtReport.BusinessLogic
{
    using Cloud.Public;
    using Cloud.Public.Entity;
    using RENVAREX.ExtReport.DataAccess;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// 报表
    /// </summary>
    [ApiAttr("固定报表-店铺收付存日报表【按款式现价计算】")]
    public class BLCollectPayDepositStyleXPrice : BaseBusiness
    {
        [ApiAttr("report.define.collectpaydepositstylexprice.register", "店铺收付存日报表【按款式现价计算】")]
        public CloudDataEntity ReportRegister()
        {
            CloudDataEntity entity;
            // The using block disposes the report handle on every exit path, including the early
            // return below, so every data-access call has to happen inside it.
            using (DbReport report = base.self.GetDbReport())
            {
                CloudDataEntity entity2 = new CloudDataEntity();
                DACollectPayDepositStyleXPrice da = new DACollectPayDepositStyleXPrice();
                // IsOneDepot is evaluated first, so it runs for every caller, but admin users are
                // let through even when it fails.
                if (!da.IsOneDepot(report, base.self.Params) && (base.self.Params.UserType != EnumUserType.Admin))
                {
                    // On rejection the entity carries this fixed RecordCount and leaves
                    // MessageInfo, Data and Tag unset, so the caller receives no columns and no
                    // rows.
                    entity2.RecordCount = 0x98967f;
                    return entity2;
                }
                entity2.MessageInfo = JsonHelper.ModelToJson<List<DevGridViewColumns>>(GetFields());
                string tableName = base.self.GetTempTable;
                // GetRepot gets the session's temp table name along with the request parameters,
                // and its DataTable is serialized straight into Data.
                entity2.Data = JsonHelper.ModelToJson<DataTable>(da.GetRepot(report, base.self.Params, tableName));
                entity2.Tag = 0x58;
                entity = entity2;
            }
            return entity;
        }

        /// <summary>
        /// Returns a new list of 17 fixed grid columns on each call. It starts with a row number,
        /// then the stock-increase side: business, source item, sending store, day and period
        /// quantity and amount, and in-transit quantity and amount. Then comes the stock-decrease
        /// side: business, destination item, receiving store, and day and period quantity and
        /// amount. Only id carries a summary, a Count.
        /// </summary>
        private List<DevGridViewColumns> GetFields()
        {
            List<DevGridViewColumns> list = new List<DevGridViewColumns>();
            list.AddRange(new DevGridViewColumns[] { new DevGridViewColumns { FieldName = "id", Caption = "序号", Visible = true, Width = 60, SummaryItem = SummaryItem.Count }, new DevGridViewColumns { FieldName = "zkyw", Caption = "增库业务", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "lyxm", Caption = "来源项目", Visible = true, Width = 100, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "lydepot", Caption = "发货店铺", Visible = true, Width = 100, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "day_up_nums", Caption = "本日增数", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "day_up_sums", Caption = "本日增额", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "stage_up_nums", Caption = "本期增数", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "stage_up_sums", Caption = "本期增额", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "zt_nums", Caption = "在途数量", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "zt_sums", Caption = "在途金额", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "jkyw", Caption = "减库业务", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "qxxm", Caption = "去向项目", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "shdepot", Caption = "收货店铺", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "day_dn_nums", Caption = "本日减数", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "day_dn_sums", Caption = "本日减额", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "stage_dn_nums", Caption = "本期减数", Visible = true, Width = 80, SummaryItem = SummaryItem.None }, new DevGridViewColumns { FieldName = "stage_dn_sums", Caption = "本期减额", Visible = true, Width = 80, SummaryItem = SummaryItem.None } });
            return list;
        }
    }
}
