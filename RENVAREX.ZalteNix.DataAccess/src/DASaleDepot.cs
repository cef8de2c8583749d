/*
 * Lists active b_looksub entries under code '3003', flagging one of them, and checks that a retail
 * document belongs to a given depot.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    public class DASaleDepot : BaseBusiness
    {
        public DbArray GetQuerySql(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity be = new SqlBuilderEntity((DbFactory)db);

            be.AppendLine(@" 
if object_id('tempdb..#a')<>0 drop table #a
select lookid,name,'' as ope,value_str into #a from b_looksub where code='3003' and states=1 order by showorder 

update #a set ope='Y' where name='销售类型01'
select * from #a ");

            return be.Query(new { });
        }

        /// <summary>
        /// Throws ResultException when no u_retail row has this code and depot_id, and returns
        /// normally otherwise.
        /// </summary>
        public void checkDptOut(DbBase db, string id, string depot_id)
        {
            string sql = @"SELECT TOP 1 1
FROM u_retail a
WHERE a.code=@id and depot_id=@depot_id";

            if (!((DbFactory)db).ExistsSql(sql, new { id, depot_id }))
            {
                throw new ResultException("该销售单非本店铺产生,不允许换货！");
            }
        }
    }
}
