/*
 * Copies every row of dbo.b_stock_records into a fresh temporary table numbered by ascending
 * sure_date. It then counts that table's rows into the ref argument and returns the table name for
 * the caller to read.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 自定义报表【往来账目统计报表】
    /// </summary>
    public class DA1301034
    {
        #region 获取报表内容
        /// <summary>
        /// 获取报表内容
        /// </summary>
        public string QueryData(DbBase db, CloudParamEntity p, ref int r_count)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db, p);
            sb.AppendLine(@"SELECT ROW_NUMBER()OVER(ORDER BY sure_date ASC) AS sys_xuhao,    
    * 
into @@temptable 
FROM dbo.b_stock_records;");

            sb.Execute();
            string temptable = sb.TableName;

            // Counts with a second query against the table that Execute has just filled.
            r_count = db.QueryItem(string.Format("select count(*) as r_count from {0}", temptable), null).GetInt32("r_count");
            return temptable;
        }
        #endregion
    }
}
