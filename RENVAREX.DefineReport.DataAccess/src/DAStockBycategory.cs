/*
 * Sums stock quantity and stock value for a single depot, grouped by one style attribute chosen by
 * filter_dtype. The C# picks matching SELECT and GROUP BY fragments and splices them into one
 * query. The query reads b_stock rows with nonzero k_num for permitted styles only and writes the
 * groups INTO @@temptable. The method returns a SELECT over that table with alias tb.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Linq;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DAStockBycategory
    {
        /// <summary>
        /// Depot_Id is bound as a parameter, not spliced into the text. Only filter_dtype decides
        /// which SQL fragment is used.
        /// </summary>
        public string GetStockBycategory(DbReport db, CloudParamEntity param, string Depot_Id, string filter_dtype)
        {
            SqlBuilderEntity p = new SqlBuilderEntity(db);

            #region 权限
            // The query reads #sty only. The depot is limited by Depot_Id, not by a depot
            // permission table.
            p.AddPowerStyle(param);
            p.AddPowerGetdpt(param);
            #endregion
            // cols and groups must both be set by one of the six branches below. If neither is
            // set, the SELECT list starts with a bare comma.
            string cols = "";
            string groups = "";
            // For the category-type branches, a NULL or empty value is grouped as 未分类. cols
            // carries the alias, and groups repeats the expression without it because GROUP BY
            // cannot refer to the alias.
            if (filter_dtype == "按年份汇总")
            {
                cols = "a.st_year";
                groups = "a.st_year";
            }
            else if (filter_dtype == "按季节汇总")
            {
                cols = "a.st_month";
                groups = "a.st_month";
            }
            else if (filter_dtype == "按种类汇总")
            {
                cols = "(case isnull(a.st_type,'') when '' then '未分类' else a.st_type end) as st_type";
                groups = "(case isnull(a.st_type,'') when '' then '未分类' else a.st_type end)";
            }
            else if (filter_dtype == "按大类汇总")
            {
                cols = "(case isnull(a.st_dl,'') when '' then '未分类' else a.st_dl end) as st_dl";
                groups = "(case isnull(a.st_dl,'') when '' then '未分类' else a.st_dl end)";
            }
            else if (filter_dtype == "按小类汇总")
            {
                cols = "(case isnull(a.st_xl,'') when '' then '未分类' else a.st_xl end) as st_xl";
                groups = "(case isnull(a.st_xl,'') when '' then '未分类' else a.st_xl end)";
            }
            else if (filter_dtype == "按波段汇总")
            {
                cols = "(case isnull(a.st_bd,'') when '' then '未分类' else a.st_bd end) as st_bd";
                groups = "(case isnull(a.st_bd,'') when '' then '未分类' else a.st_bd end)";
            }
            // price is stock times the style's x_price summed over the group. For example, 5
            // pieces at 120 plus 3 pieces at 80 give k_num 8 and price 840.
            p.Sql.Append($@"
                        SELECT {cols} ,
                               SUM(ISNULL(b.k_num, 0)) AS k_num,
                               SUM(ISNULL(b.k_num * a.x_price, 0)) AS price
                        into @@temptable
                        FROM b_style a,
                             b_stock b(nolock),
                             b_depot c,
                             view_brand e,
	                         dbo.b_clothing f
                        WHERE c.id = @Depot_Id
                              AND 
                              EXISTS(SELECT 1 FROM #sty t2 WHERE t2.id=a.id)
                              AND b.depot_id = c.id
                              AND a.brand_id = e.id
                              AND a.id = f.style_id
	                          AND b.clothing_id = f.id
                              AND ISNULL(b.k_num, 0) <> 0
                        GROUP BY {groups};");
            p.Execute(new
            {
                Depot_Id = Depot_Id
            });

            // Unlike the other reports, this returns a full SELECT statement, so the caller runs
            // it as it stands.
            return " SELECT * FROM  "+ p.TableName + " as tb";
        }
    }
}
