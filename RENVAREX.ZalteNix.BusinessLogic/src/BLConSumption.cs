/*
 * Builds the consumption-by-age report. Query opens a database connection and asks DAConSumption
 * for the report rows under a temporary table name, then for a one-row summary table under that
 * same name. GetFields turns that summary into the grid column layout. The rows go out as JSON in
 * Data and the layout as JSON in MessageInfo, so one response carries both the data and its
 * headers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    [ApiAttr("查询消费年龄层分析")]
    public class BLConSumption : BaseBusiness
    {
        /// <summary>
        /// 查询消费年龄层分析
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.evrirex.constomage.get", "消费年龄分析报表")]
        public CloudDataEntity Query()
        {
            var result = new CloudDataEntity();
            // The connection is disposed at the end of this block, so both data-access calls and
            // the column build run inside it.
            using (var mis = self.GetDbBase())
            {
                var da = new DAConSumption();
                // The temporary table name is read once and passed to both the row query and the
                // column query, so both calls work on the same table name.
                var datatableName = self.GetTempTable;
                result.Data =   JsonHelper.ModelToJson(da.GetMainTable(mis, self.Params, datatableName));
                // headTable must hold a first row with a total column and one sums_ column per age
                // band, because GetFields reads only that row.
                var headTable = da.GetColums(mis, datatableName);
                // The column layout travels in MessageInfo rather than Data, so the client reads
                // the headers from a separate field.
                result.MessageInfo = JsonHelper.ModelToJson(GetFields(headTable));
            }
            return result;
        }
        
        /// <summary>
        /// 生成表头
        /// </summary>
        private List<DevGridViewColumns> GetFields(DataTable dt)
        {
            // Columns are appended in display order: the fixed columns first, then one group of
            // three for each age band, from youngest to oldest.
            var list = new List<DevGridViewColumns>();

            // Only the first row is read, so dt needs at least one row or the indexer throws, and
            // a DBNull value makes Convert.ToInt32 throw. If total is 0 or less, the row-number
            // and store columns are left out, but each age band below is still checked on its own.
            if(Convert.ToInt32(dt.Rows[0]["total"])>0)
            {
                // The row-number column counts rows in its footer, while the store id and name
                // columns have no summary.
                list.AddRange(new DevGridViewColumns[]{
                    new DevGridViewColumns(){FieldName="xuhao", Caption="序号", Visible=true, Width=40, GroupTitle="", SummaryItem=SummaryItem.Count },
                    new DevGridViewColumns(){FieldName="depotid", Caption="店铺编号", Visible=true, Width=90, GroupTitle="", SummaryItem=SummaryItem.Skip },
                    new DevGridViewColumns(){FieldName="depotname", Caption="店铺名称", Visible=true, Width=90, GroupTitle="", SummaryItem=SummaryItem.Skip }
                });
            }
           // A band is shown only when its amount is above zero after conversion. For example,
           // sums_20 = 1500 adds sums_20, rate_20 and nums_20 under the 20-and-under heading,
           // while 0, or 0.4, which Convert.ToInt32 rounds to 0, leaves the band out. The three
           // columns share a GroupTitle, so they sit under one band header, and each sums in the
           // footer.
           if(Convert.ToInt32(dt.Rows[0]["sums_20"])>0)
           {
               list.AddRange(new DevGridViewColumns[]{
                    new DevGridViewColumns(){FieldName="sums_20", Caption="消费金额", Visible=true, Width=80, GroupTitle="20岁及以下", SummaryItem=SummaryItem.Sum },
                    new DevGridViewColumns(){FieldName="rate_20", Caption="消费比率", Visible=true, Width=80, GroupTitle="20岁及以下", SummaryItem=SummaryItem.Sum },
                    new DevGridViewColumns(){FieldName="nums_20", Caption="消费卡个数", Visible=true, Width=80, GroupTitle="20岁及以下", SummaryItem=SummaryItem.Sum }
               });
           }
           // Each field suffix is the lower bound of its band, so sums_21 belongs to the 21-25
           // heading.
           if(Convert.ToInt32(dt.Rows[0]["sums_21"])>0)
           {
               list.AddRange(new DevGridViewColumns[]{
                    new DevGridViewColumns(){FieldName="sums_21", Caption="消费金额", Visible=true, Width=80, GroupTitle="21-25", SummaryItem=SummaryItem.Sum },
                    new DevGridViewColumns(){FieldName="rate_21", Caption="消费比率", Visible=true, Width=80, GroupTitle="21-25", SummaryItem=SummaryItem.Sum },
                    new DevGridViewColumns(){FieldName="nums_21", Caption="消费卡个数", Visible=true, Width=80, GroupTitle="21-25", SummaryItem=SummaryItem.Sum }
               });
           }
           if(Convert.ToInt32(dt.Rows[0]["sums_26"])>0)
           {
               list.AddRange(new DevGridViewColumns[]{
                    new DevGridViewColumns(){FieldName="sums_26", Caption="消费金额", Visible=true, Width=80, GroupTitle="26-30", SummaryItem=SummaryItem.Sum },
                    new DevGridViewColumns(){FieldName="rate_26", Caption="消费比率", Visible=true, Width=80, GroupTitle="26-30", SummaryItem=SummaryItem.Sum },
                    new DevGridViewColumns(){FieldName="nums_26", Caption="消费卡个数", Visible=true, Width=80, GroupTitle="26-30", SummaryItem=SummaryItem.Sum }
               });
           }
           if(Convert.ToInt32(dt.Rows[0]["sums_31"])>0)
           {
               list.AddRange(new DevGridViewColumns[]{
                    new DevGridViewColumns(){FieldName="sums_31", Caption="消费金额", Visible=true, Width=80, GroupTitle="31-35", SummaryItem=SummaryItem.Sum },
                    new DevGridViewColumns(){FieldName="rate_31", Caption="消费比率", Visible=true, Width=80, GroupTitle="31-35", SummaryItem=SummaryItem.Sum },
                    new DevGridViewColumns(){FieldName="nums_31", Caption="消费卡个数", Visible=true, Width=80, GroupTitle="31-35", SummaryItem=SummaryItem.Sum }
               });
           }
           if(Convert.ToInt32(dt.Rows[0]["sums_36"])>0)
           {
               list.AddRange(new DevGridViewColumns[]{
                    new DevGridViewColumns(){FieldName="sums_36", Caption="消费金额", Visible=true, Width=80, GroupTitle="36-40", SummaryItem=SummaryItem.Sum },
                    new DevGridViewColumns(){FieldName="rate_36", Caption="消费比率", Visible=true, Width=80, GroupTitle="36-40", SummaryItem=SummaryItem.Sum },
                    new DevGridViewColumns(){FieldName="nums_36", Caption="消费卡个数", Visible=true, Width=80, GroupTitle="36-40", SummaryItem=SummaryItem.Sum }
               });
           }
           if(Convert.ToInt32(dt.Rows[0]["sums_41"])>0)
           {
               list.AddRange(new DevGridViewColumns[]{
                    new DevGridViewColumns(){FieldName="sums_41", Caption="消费金额", Visible=true, Width=80, GroupTitle="41-45", SummaryItem=SummaryItem.Sum },
                    new DevGridViewColumns(){FieldName="rate_41", Caption="消费比率", Visible=true, Width=80, GroupTitle="41-45", SummaryItem=SummaryItem.Sum },
                    new DevGridViewColumns(){FieldName="nums_41", Caption="消费卡个数", Visible=true, Width=80, GroupTitle="41-45", SummaryItem=SummaryItem.Sum }
               });
           }
           // This band's suffix is 46, but its heading spans 46-55, which is wider than the
           // five-year bands before it.
           if(Convert.ToInt32(dt.Rows[0]["sums_46"])>0)
           {
               list.AddRange(new DevGridViewColumns[]{
                    new DevGridViewColumns(){FieldName="sums_46", Caption="消费金额", Visible=true, Width=80, GroupTitle="46-55", SummaryItem=SummaryItem.Sum },
                    new DevGridViewColumns(){FieldName="rate_46", Caption="消费比率", Visible=true, Width=80, GroupTitle="46-55", SummaryItem=SummaryItem.Sum },
                    new DevGridViewColumns(){FieldName="nums_46", Caption="消费卡个数", Visible=true, Width=80, GroupTitle="46-55", SummaryItem=SummaryItem.Sum }
               });
           }
           // The last band is open-ended and covers every age from 56 up.
           if(Convert.ToInt32(dt.Rows[0]["sums_56"])>0)
           {
               list.AddRange(new DevGridViewColumns[]{
                    new DevGridViewColumns(){FieldName="sums_56", Caption="消费金额", Visible=true, Width=80, GroupTitle="56岁及以上", SummaryItem=SummaryItem.Sum },
                    new DevGridViewColumns(){FieldName="rate_56", Caption="消费比率", Visible=true, Width=80, GroupTitle="56岁及以上", SummaryItem=SummaryItem.Sum },
                    new DevGridViewColumns(){FieldName="nums_56", Caption="消费卡个数", Visible=true, Width=80, GroupTitle="56岁及以上", SummaryItem=SummaryItem.Sum }
               });
           }
            // The list is empty when total and every band sum are 0 or less.
            return list;
        }
    }
}
