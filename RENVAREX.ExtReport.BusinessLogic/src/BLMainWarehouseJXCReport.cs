/*
 * Returns the main-warehouse inventory movement report together with a fixed grid layout.
 * ReportRegister parses the request filters from self.Data. It passes them, the request parameters
 * and one temporary table name to DAMainWarehouseJXCReport.GetReport, whose rows go back in Data.
 * GetFields supplies the column definitions in MessageInfo. Unlike the allocation report, this
 * layout does not change with the filters.
 */
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.BusinessLogic
{
    [ApiAttr("固定报表-总仓进销存报表")]
    public class BLMainWarehouseJXCReport : BaseBusiness
    {
        [ApiAttr("report.define.mainwarehousejxcreport.register", "总仓进销存报表")]
        public CloudDataEntity ReportRegister()
        {
            // The connection is disposed when the block exits, including when GetReport throws.
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity ret = new CloudDataEntity();
                RENVAREX.ExtReport.DataAccess.DAMainWarehouseJXCReport da = new RENVAREX.ExtReport.DataAccess.DAMainWarehouseJXCReport();
                // Filters are parsed from self.Data as JSON and are passed to GetReport; GetFields
                // also receives them.
                DbObject queryParams = JsonHelper.JsonToDbObject(self.Data);

                string tempTable = self.GetTempTable;
                string tempPtable2 = self.GetTempTable;
                string tempPtable3 = self.GetTempTable;

                // Rows are built in a single data-access call that receives tempTable as its
                // working table, with no separate size or table-name step as in the allocation
                // report.
                ret.Data = JsonHelper.ModelToJson(da.GetReport(db, self.Params, tempTable, queryParams));

                // Layout is serialized separately into MessageInfo, so one response carries both
                // rows and column definitions.
                ret.MessageInfo = JsonHelper.ModelToJson(GetFields(queryParams));
                // Tag is set to 88, the same value BLDeliverAllocationReport uses.
                ret.Tag = 88;
                return ret;
            }
        }

        /// <summary>
        /// Returns the same 29 columns on every call, whatever the filters contain.
        /// </summary>
        private List<DevGridViewColumns> GetFields(DbObject data)
        {
            List<DevGridViewColumns> items = new List<DevGridViewColumns>();

            // Three store identity columns are followed by 13 pairs of _nums and _sums fields, one
            // pair per stock movement. The pairs run from opening stock through production
            // receipts, transfers in and out with their in-transit amounts, shipments to own and
            // franchise stores, and in-transit returns and stock count, to closing balance. Both
            // columns of a pair share one GroupTitle, with captions for quantity and retail
            // amount. The prefix, such as qc in qc_nums and qc_sums, ties the pair together, and
            // every one of these columns is a Sum column.
            items.AddRange(new DevGridViewColumns[] {
                new DevGridViewColumns{FieldName="id",Caption="序号",Visible =true,Width=60,SummaryItem=SummaryItem.None }
                ,new DevGridViewColumns{FieldName="depotid",Caption="店铺编码",Visible =true,Width=100,SummaryItem=SummaryItem.None }
                ,new DevGridViewColumns{FieldName="s_name",Caption="店铺名称",Visible =true,Width=100,SummaryItem=SummaryItem.None }
                ,new DevGridViewColumns{FieldName="qc_nums",Caption="数量",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="期初库存"}
                ,new DevGridViewColumns{FieldName="qc_sums",Caption="零售金额",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="期初库存"}
                ,new DevGridViewColumns{FieldName="scrk_nums",Caption="数量",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="生产入库"}
                ,new DevGridViewColumns{FieldName="scrk_sums",Caption="零售金额",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="生产入库"}
                ,new DevGridViewColumns{FieldName="dbrk_nums",Caption="数量",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="调入库存"}
                ,new DevGridViewColumns{FieldName="dbrk_sums",Caption="零售金额",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="调入库存"}
                ,new DevGridViewColumns{FieldName="dbrkzt_nums",Caption="数量",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="调入在途"}
                ,new DevGridViewColumns{FieldName="dbrkzt_sums",Caption="零售金额",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="调入在途"}

                ,new DevGridViewColumns{FieldName="dbck_nums",Caption="数量",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="调出库存"}
                ,new DevGridViewColumns{FieldName="dbck_sums",Caption="零售金额",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="调出库存"}
                ,new DevGridViewColumns{FieldName="dbckzt_nums",Caption="数量",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="调出在途"}
                ,new DevGridViewColumns{FieldName="dbckzt_sums",Caption="零售金额",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="调出在途"}


                ,new DevGridViewColumns{FieldName="zcckdp_nums",Caption="数量",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="自营出库"}
                ,new DevGridViewColumns{FieldName="zcckdp_sums",Caption="零售金额",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="自营出库"}
                ,new DevGridViewColumns{FieldName="zcckdpzt_nums",Caption="数量",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="自营出库在途"}
                ,new DevGridViewColumns{FieldName="zcckdpzt_sums",Caption="零售金额",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="自营出库在途"}
                ,new DevGridViewColumns{FieldName="zcckjms_nums",Caption="数量",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="加盟商出库"}
                ,new DevGridViewColumns{FieldName="zcckjms_sums",Caption="零售金额",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="加盟商出库"}

                ,new DevGridViewColumns{FieldName="dpmovezczt_nums",Caption="数量",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="自营退仓在途"}
                ,new DevGridViewColumns{FieldName="dpmovezczt_sums",Caption="零售金额",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="自营退仓在途"}
                ,new DevGridViewColumns{FieldName="jmsmovezczt_nums",Caption="数量",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="加盟退仓在途"}
                ,new DevGridViewColumns{FieldName="jmsmovezczt_sums",Caption="零售金额",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="加盟退仓在途"}

                ,new DevGridViewColumns{FieldName="pd_nums",Caption="数量",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="盘点"}
                ,new DevGridViewColumns{FieldName="pd_sums",Caption="零售金额",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="盘点"}
                ,new DevGridViewColumns{FieldName="qm_nums",Caption="数量",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="结存"}
                ,new DevGridViewColumns{FieldName="qm_sums",Caption="零售金额",Visible =true,Width=100,SummaryItem=SummaryItem.Sum,GroupTitle="结存"}
                
            });

            return items;
        }
    }
}
