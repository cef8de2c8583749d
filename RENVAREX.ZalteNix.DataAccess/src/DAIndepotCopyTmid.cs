/*
 * Builds T-SQL over tm_formlist for copying tag codes between documents. GetQuerySql joins the ids
 * of a DbArray into one comma-separated string. DeleteTmid and GetdistinctTmid take such a string
 * of source document codes. Both act on the rows of document @id whose tmid also occurs in any
 * source document: the first deletes them, and the second copies them into a named table and
 * returns that table.
 */
using System.Linq;
using System.Text;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 复制明细货码临时数据交互
    /// </summary>
    public class DAIndepotCopyTmid
    {
        public string GetQuerySql(DbBase db, CloudParamEntity p,DbArray copyid)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DbObject dic in copyid)
            {
                sb.Append(string.Format("{0},", dic.GetString("id")));
            }

            // Cuts the trailing comma, so ids 5 and 9 give "5,9," and then "5,9". At least one
            // element is required: with none, Length - 1 is -1 and Substring throws.
            return sb.ToString().Substring(0, sb.ToString().Length - 1);
        }


        /// <summary>
        /// tm_formlist表删除已存在数据单据与来源单据交集的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <param name="id">单据编码</param>
        /// <param name="code">源单据编码</param>
        /// <returns></returns>
        public DbArray DeleteTmid(DbBase db, CloudParamEntity p, string id, string code)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // Spaces are stripped from @codes and both sides are wrapped in commas. Code 12
            // therefore matches "3, 12" through ",12," but does not match 112.
            builder.AppendLine(@"
delete from  @@dblabel.dbo.tm_formlist where code=@id and tmid in 
(select tmid from  @@dblabel.dbo.tm_formlist where charindex(','+cast(code as varchar(50))+',', ','+replace(@codes,' ','')+',')>0)
");
            return builder.Query(new { id = id, codes = code });
        }
        /// <summary>
        /// 查询两个单据集合不相同的tmid
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <param name="id">单据编码</param>
        /// <param name="code">源单据编码</param>
        /// <param name="table">临时表名</param>
        /// <returns></returns>
        public DbArray GetdistinctTmid(DbBase db, CloudParamEntity p, string id, string code,string table)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            string tableName = QuoteName(table);
            // SELECT ... INTO creates the table, so the name must not already exist when this
            // runs.
            builder.AppendLine(string.Format(@"
with a as 
(
select code,tmid,clothingid from  @@dblabel.dbo.tm_formlist where charindex(','+cast(code as varchar(50))+',', ','+replace(@codes,' ','')+',')>0
) 
select tmid,clothingid,code into {0} from  @@dblabel.dbo.tm_formlist where  code=@id and tmid in (select tmid from a)

select *from {1}
", tableName, tableName));
            return builder.Query(new { id = id, codes = code });
        }

        private static string QuoteName(string name)
        {
            // Doubles every ], so a]b becomes [a]]b], and null becomes [].
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }
    }
}
