/*
 * Reads stock move documents for a list of document ids and returns their detail lines laid out as
 * a size matrix. Both methods parse the same JSON id list and keep only ids that parse as long
 * integers. Both then join the move header, its detail lines, the SKU and its style, colour, size
 * and depot tables. GetTable pivots quantities into one column per size id. GetSize returns the
 * distinct size ids of the same lines ordered by showorder, so its rows line up with the pivot's
 * size columns.
 */
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Melvevo.DataAccess
{
    public class DAMoveSub
    {
        public DbArray GetTable(DbBase db, CloudParamEntity p)
        {
            // The "id" parameter holds a JSON array of objects, each carrying its own "id" member,
            // and every element is read the same way.
            DbArray arry = JsonHelper.JsonToDbArray(p.Get("id").Value);
            string s = "";
            foreach (DbObject item in arry)
            {
                string id = item.GetString("id");
                long value;
                // Only ids that parse as a long are appended, each followed by a comma; any other
                // value is dropped without notice.
                if (long.TryParse(id, out value))
                {
                    s = s + id + ",";
                }
            }
            var dba = new SqlBuilderEntity(db);
            // The trailing comma is closed by the literal 0 after {0}: ids 12 and 34 give "in (
            // 12,34,0 )", and an empty list gives "in ( 0 )". The batch fills #main and builds the
            // size column list with quotename. It then runs a PIVOT that sums nums per sizeid and
            // numbers the rows by code as xuhao.
            dba.Append(string.Format(@" if object_id('tempdb..#main')<>0 drop table #main;
                                        SELECT  DISTINCT
                                        style.st_type as style_zl
                                        , style.st_pitch as style_dw
                                        , style.st_xl as style_xl
                                        , style.styleid as style_id
                                        , style.s_name as style_name
                                        , color.colorid as color_id
                                        , color.colorname as color_name
                                        , size.sizeid as sizeid
                                        , depot.s_name as depot_name
                                        , main.code as code
                                        , mainsub.nums as nums INTO #main
                                        from
                                        u_move main
                                        inner join u_movesub mainsub on mainsub.code = main.id
                                        inner join b_clothing sku on sku.id = mainsub.clothing_id
                                        inner join b_style style on style.id = sku.style_id
                                        inner join b_color color on color.id = sku.color_id
                                        inner join b_size size on size.id = sku.size_id
                                        inner join b_depot depot on depot.id = main.depot_id
                                        where
                                        main.id in ( {0}0 )
                                         order BY
                                        style.st_type
                                        , style.st_pitch
                                        , style.st_xl
                                        , style.styleid
                                        , color.colorid 
                                        if object_id('tempdb..##th_size')<>0 drop table ##th_size;
                                        declare @th_sql_str varchar(MAX)
                                        declare @th_sql_col varchar(MAX)
                                        select @th_sql_col = isnull(@th_sql_col + ',','') + quotename(sizeid)   from #main group by  sizeid
                                        set @th_sql_str = 'select row_number() over (order by code) as xuhao,*  from (select *  from #main) p pivot (sum(nums) for sizeid in ('+@th_sql_col+')) as pvt'						
                                        exec (@th_sql_str)  ", s));
            // The SQL carries no parameters, so an empty anonymous object is passed.
            return dba.Query(new { });
        }
        public DbArray GetSize(DbBase db, CloudParamEntity p)
        {
            // The id filtering is the same as in GetTable, so both queries cover the same
            // documents.
            DbArray arry = JsonHelper.JsonToDbArray(p.Get("id").Value);
            string s = "";
            foreach (DbObject item in arry)
            {
                string id = item.GetString("id");
                long value;
                if (long.TryParse(id, out value))
                {
                    s = s + id + ",";
                }
            }
            var dba = new SqlBuilderEntity(db);
            // DISTINCT over sizeid and showorder returns one row per distinct pair, ordered for
            // display by showorder.
            dba.Append(string.Format(@"SELECT DISTINCT size.sizeid AS sizeid  ,size.showorder
                                     FROM u_move main
                                     inner join u_movesub mainsub on mainsub.code = main.id
                                     inner join b_clothing sku on sku.id = mainsub.clothing_id
                                     inner join b_style style on style.id = sku.style_id
                                     inner join b_color color on color.id = sku.color_id
                                     inner join b_size size on size.id = sku.size_id
                                     inner join b_depot depot on depot.id = main.depot_id
                                     WHERE main.id in ({0}0)
                                     ORDER BY size.showorder",s));
            return dba.Query(new { });
        }

    }
}
