/*
 * Produces the store receive and dispatch summary report for a grid. ReportRegister first asks
 * DACollectPayDepositBillXPrice.IsOneDepot whether the request Params pass its depot check, and
 * returns early if they do not. On success it sends the column layout built by GetFields in
 * MessageInfo. It sends the rows from GetRepot, which is given the request's temp table name, in
 * Data, and then sets Tag. GetFields builds a fresh list of seventeen grid columns on each call,
 * so no column state is shared between requests.
 */
using System.Collections.Generic;
using System.Transactions;
using System.Windows.Forms;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.ExtReport.DataAccess;

namespace RENVAREX.ExtReport.BusinessLogic
{
    [ApiAttr("固定报表-店铺收发汇总报表")]
    public class BLCollectPayDepositBillXPrice : BaseBusiness
    {
        [ApiAttr("report.define.collectpaydepositbillxprice.register", "店铺收发汇总报表")]
        public CloudDataEntity ReportRegister()
        {
            using (DbReport dr = self.GetDbReport())
            {
                CloudDataEntity rest = new CloudDataEntity();
                DACollectPayDepositBillXPrice dadt = new DACollectPayDepositBillXPrice();
                // A failed depot check returns at once, before any column list is built or any
                // query runs. The entity then carries no MessageInfo, Data or Tag.
                if (!dadt.IsOneDepot(dr, self.Params))
                {
                    // This fixed RecordCount is the only field set on the early return, whereas a
                    // successful result always has MessageInfo, Data and Tag set.
                    rest.RecordCount = 9999999;
                    return rest;
                }
                // The column layout travels separately from the rows, serialized to JSON in
                // MessageInfo.
                rest.MessageInfo = JsonHelper.ModelToJson(this.GetFields());//fields
                // The temp table name comes from the request context and goes straight to
                // GetRepot, whose result is serialized into Data unchanged.
                string str_temptable = self.GetTempTable;
                rest.Data = JsonHelper.ModelToJson(dadt.GetRepot(dr, self.Params, str_temptable));
                // Tag is set to 88 only when the report actually ran; the early-return path leaves
                // it at its default.
                rest.Tag = 88;
                return rest;
            }
        }

        #region [系统内部函数]
        /// <summary>
        /// Returns seventeen DevGridViewColumns in a fixed order, all visible. id is 60 wide, lyxm
        /// and lydepot are 100 wide, and every other column is 80 wide.
        /// </summary>
        private List<DevGridViewColumns> GetFields()
        {
            List<DevGridViewColumns> rest = new List<DevGridViewColumns>();
            // The fields fall into two groups. zkyw through zt_sums cover stock increases: day and
            // period quantity and amount, plus an in-transit pair. jkyw through stage_dn_sums
            // cover decreases, with the same day and period figures but no in-transit pair.
            rest.AddRange(new DevGridViewColumns[] {
                //1
                new DevGridViewColumns() //序号
                {
                    // id is the only column whose SummaryItem is Count. The other sixteen use
                    // None, so none of the quantity or amount columns gets a summary.
                    FieldName = "id",
                    Caption = "序号",
                    Visible = true,
                    Width = 60,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.Count
                }
                //2
                , new DevGridViewColumns() //增加业务
                {
                    FieldName = "zkyw",
                    Caption = "增库业务",
                    Visible = true,
                    Width = 80,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.None
                }
                //3
                , new DevGridViewColumns() //来源项目or店铺
                {
                    FieldName = "lyxm",
                    Caption = "来源项目",
                    Visible = true,
                    Width = 100,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.None
                }
                //4
                , new DevGridViewColumns() //来源店铺
                {
                    FieldName = "lydepot",
                    Caption = "发货店铺",
                    Visible = true,
                    Width = 100,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.None
                }
                //5
                , new DevGridViewColumns() //本日业务增加库存数量
                {
                    FieldName = "day_up_nums",
                    Caption = "本日增数",
                    Visible = true,
                    Width = 80,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.None
                }
                //6
                , new DevGridViewColumns() //本日业务增加库存金额
                {
                    FieldName = "day_up_sums",
                    Caption = "本日增额",
                    Visible = true,
                    Width = 80,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.None
                }
                //7
                , new DevGridViewColumns() //本期增加数
                {
                    FieldName = "stage_up_nums",
                    Caption = "本期增数",
                    Visible = true,
                    Width = 80,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.None
                }
                //8
                , new DevGridViewColumns() //本期增加额
                {
                    FieldName = "stage_up_sums",
                    Caption = "本期增额",
                    Visible = true,
                    Width = 80,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.None
                }
                //9
                , new DevGridViewColumns() //业务在途增加数量
                {
                    FieldName = "zt_nums",
                    Caption = "在途数量",
                    Visible = true,
                    Width = 80,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.None
                }
                //10
                , new DevGridViewColumns() //业务在途增加金额
                {
                    FieldName = "zt_sums",
                    Caption = "在途金额",
                    Visible = true,
                    Width = 80,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.None
                }
                //11
                , new DevGridViewColumns() //减少业务
                {
                    FieldName = "jkyw",
                    Caption = "减库业务",
                    Visible = true,
                    Width = 80,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.None
                }
                //12
                , new DevGridViewColumns() //去向项目or店铺
                {
                    FieldName = "qxxm",
                    Caption = "去向项目",
                    Visible = true,
                    Width = 80,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.None
                }
                //13
                , new DevGridViewColumns() //去向店铺
                {
                    FieldName = "shdepot",
                    Caption = "收货店铺",
                    Visible = true,
                    Width = 80,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.None
                }
                //14
                , new DevGridViewColumns() //本日减少数量
                {
                    FieldName = "day_dn_nums",
                    Caption = "本日减数",
                    Visible = true,
                    Width = 80,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.None
                }
                //15
                , new DevGridViewColumns() //本日减少金额
                {
                    FieldName = "day_dn_sums",
                    Caption = "本日减额",
                    Visible = true,
                    Width = 80,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.None
                }
                //16
                , new DevGridViewColumns() //期间减少数量
                {
                    FieldName = "stage_dn_nums",
                    Caption = "本期减数",
                    Visible = true,
                    Width = 80,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.None
                }
                //17
                , new DevGridViewColumns() //期间减少金额
                {
                    FieldName = "stage_dn_sums",
                    Caption = "本期减额",
                    Visible = true,
                    Width = 80,
                    SummaryItem = Cloud.Public.Entity.SummaryItem.None
                }
            });
            // A new list is built and returned on each call, so a caller that modifies it affects
            // only its own response.
            return rest;
        }
        #endregion
    }
}
