/*
 * Serves two stored-value member balance reports. The summary report fetches balance rows with the
 * request parameters and returns them as Data, with a grid column layout from GetFields as
 * MessageInfo. The detail report fetches its rows from a separate data-access query and returns
 * only Data, with no column layout. Both methods open a database handle in a using block, so it is
 * released before the entity is returned.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// 业务逻辑
    /// </summary>
   public class BLVipCardmoney: BaseBusiness
    {       
        /// <summary>
        /// 储值余额报表查询
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.evrirex.vipbalance.select", "查询会员储值余额报表")]
       public CloudDataEntity QueryVipCardmoney()
        {
            CloudDataEntity d = new CloudDataEntity();
            // The handle is disposed when the block ends, so serialisation must finish inside the
            // block while the data is still reachable.
            using (var db = this.self.GetDbBase())
            {
                DAVipCardmoney da = new DAVipCardmoney();

                var list = da.GetVipBalance(db, this.self.Params);

                // Rows and columns both go through the fastJSON serialiser, so the client receives
                // two JSON payloads: one for the rows and one for the grid layout.
                d.Data = JsonHelper.ModelTofastJSON(list);

                d.MessageInfo = JsonHelper.ModelTofastJSON(GetFields());

            }
            return d;
        }

       /// <summary>
       /// 储值余额明细
       /// </summary>
       /// <returns></returns>
       [ApiAttr("report.evrirex.vipbalance.sub", "查询会员储值余额明细报表")]
       public CloudDataEntity QueryCardSub()
       {
           CloudDataEntity d = new CloudDataEntity();
           using (var db = this.self.GetDbBase())
           {
               DAVipCardmoney da = new DAVipCardmoney();

               // The detail query returns no column layout, so the caller must lay out the grid
               // from the rows themselves.
               var list = da.QuerySubReport2(db, this.self.Params);

               d.Data = JsonHelper.ModelTofastJSON(list);               

           }
           return d;
       }
        /// <summary>
        /// Builds the grid layout in display order. The FieldName values must match the column
        /// names in the balance query's rows, or those columns show empty. GroupTitle places
        /// columns under shared headers: opening balance, current period and closing balance.
        /// </summary>
        private List<DevGridViewColumns> GetFields()
        {
            List<DevGridViewColumns> dc = new List<DevGridViewColumns>();


            // The identity columns come first and have an empty group title. Only the row number
            // is counted, and the card number is hidden, though it still travels with each row.
            dc.AddRange(new DevGridViewColumns[] {
                new DevGridViewColumns{FieldName="system_xuhao",Caption="序号",Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.count },
                new DevGridViewColumns{FieldName="viptype_name",Caption="卡类型",Visible=true,Width=100,GroupTitle="",SummaryItem=SummaryItem.文本 },
                new DevGridViewColumns{FieldName="vipcode",Caption="卡号",Visible=false,Width=100,GroupTitle="",SummaryItem=SummaryItem.文本 },
                new DevGridViewColumns{FieldName="vipname",Caption="姓名",Visible=true,Width=120,GroupTitle="",SummaryItem=SummaryItem.文本 },
                new DevGridViewColumns{FieldName="mobtel",Caption="电话",Visible=true,Width=100 ,GroupTitle="",SummaryItem=SummaryItem.文本},
                new DevGridViewColumns{FieldName="depot_name",Caption="开卡店铺",Visible=true,Width=100 ,GroupTitle="",SummaryItem=SummaryItem.文本}
               
            });

            //期初
            dc.AddRange(new DevGridViewColumns[] {
                new DevGridViewColumns{FieldName="qc_balance",Caption="储值金额",Visible=true,Width=100,GroupTitle="期初",SummaryItem=SummaryItem.sum },
                new DevGridViewColumns{FieldName="qc_waysums",Caption="赠送余额",Visible=true,Width=100,GroupTitle="期初",SummaryItem=SummaryItem.sum }


            });

            //本期
            dc.AddRange(new DevGridViewColumns[] {
                new DevGridViewColumns{FieldName="bq_balance",Caption="充值",Visible=true,Width=100,GroupTitle="本期",SummaryItem=SummaryItem.sum },
                new DevGridViewColumns{FieldName="bq_waysums",Caption="充值赠送",Visible=true,Width=100,GroupTitle="本期",SummaryItem=SummaryItem.sum },
                new DevGridViewColumns{FieldName="bq_use_balance",Caption="储值支付",Visible=true,Width=100,GroupTitle="本期",SummaryItem=SummaryItem.sum },
                new DevGridViewColumns{FieldName="bq_use_waysums",Caption="储值抵扣",Visible=true,Width=100,GroupTitle="本期",SummaryItem=SummaryItem.sum }


            });

            //期末
            dc.AddRange(new DevGridViewColumns[] {
                new DevGridViewColumns{FieldName="qm_balance",Caption="储值金额",Visible=true,Width=100,GroupTitle="期末",SummaryItem=SummaryItem.sum },
                new DevGridViewColumns{FieldName="qm_waysums",Caption="赠送余额",Visible=true,Width=100,GroupTitle="期末",SummaryItem=SummaryItem.sum }


            });

            // The remark column closes the layout under a single-space group title, which keeps it
            // out of the three period groups.
            dc.AddRange(new DevGridViewColumns[] {
                new DevGridViewColumns{FieldName="comment",Caption="备注",Visible=true,Width=100,GroupTitle=" ",SummaryItem=SummaryItem.sum }


            });
          
            return dc;
        }

    }
}
