/*
 * Builds one temp result table of non-zero stock for the depots the caller may see, at three
 * levels of detail: style, color and size; style and color; or style alone. Each method follows
 * the same order on a fresh SqlBuilderEntity: add the depot scope (and, with no search text, the
 * style scope), append a SELECT INTO @@temptable, add either a code search or the style filter,
 * run it, and return the builder's TableName. The SQL reads #dpt for depots and #sty for styles.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DADepotStock
    {
        /// <summary>
        /// One row per stock record at style, color and size level; nums is k_num and xpsums is
        /// x_price times k_num, so x_price 199 and k_num 3 give 597. Negative quantities are kept
        /// and only zero or NULL quantities are dropped.
        /// </summary>
        public string GetData1(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // The scope calls come before the SELECT text because that SQL reads #dpt and #sty.
            sb.AddDptUserDepot(param);

            // With search text, #sty is not added and the clothing code match takes the place of
            // the style restriction.
            string seachValue = param.Get("filter_seach").Value.Trim();
            if (string.IsNullOrEmpty(seachValue))
                sb.AddPowerStyle(param);

            sb.Sql.AppendLine(@"
SELECT 
row_number()over(order by c.styleid,d.showorder,e.showorder) as xuhao,
c.styleid,
c.s_name as stylename,
c.st_sex,
c.st_patern,
c.st_year,
c.st_month,
c.st_dl,
c.st_xl,
c.x_price,
d.colorid,
d.colorname,
e.sizeid,
e.sizename,
a.k_num as nums,
(c.x_price*a.k_num) as xpsums
INTO @@temptable
FROM b_stock a (NOLOCK)
INNER JOIN b_clothing b (NOLOCK) on a.clothing_id=b.id
INNER JOIN b_style c (NOLOCK) on b.style_id=c.id
INNER JOIN b_color d (NOLOCK) on b.color_id=d.id
INNER JOIN b_size e (NOLOCK) on b.size_id=e.id
WHERE 1=1
AND ISNULL(a.k_num,0)<>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE t1.id=a.depot_id)
");
            if (!string.IsNullOrEmpty(seachValue))
            {
                // Doubling single quotes keeps the text inside the literal, so O'K becomes LIKE
                // '%O''K%'.
                sb.Sql.AppendLine(" AND b.clothingid like '%" + seachValue.Replace("'", "''") + "%'");
            }
            else
            {
                sb.Sql.AppendLine(" AND EXISTS(SELECT 1 FROM #sty t2 WHERE t2.id=c.id)");
            }
        
            sb.Execute(new object[] { });
            return sb.TableName;
        }

        /// <summary>
        /// Sums stock per style and color across all sizes and permitted depots.
        /// </summary>
        public string GetData2(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddDptUserDepot(param);
            string seachValue = param.Get("filter_seach").Value.Trim();
            if (string.IsNullOrEmpty(seachValue))
                sb.AddPowerStyle(param);

            sb.Sql.AppendLine(@"
SELECT 
row_number()over(order by c.styleid,d.showorder) as xuhao,
c.styleid,
c.s_name as stylename,
c.st_sex,
c.st_patern,
c.st_year,
c.st_month,
c.st_dl,
c.st_xl,
c.x_price,
d.colorid,
d.colorname,
SUM(a.k_num) as nums,
SUM(c.x_price*a.k_num) as xpsums
INTO @@temptable
FROM b_stock a (NOLOCK)
INNER JOIN b_clothing b (NOLOCK) on a.clothing_id=b.id
INNER JOIN b_style c (NOLOCK) on b.style_id=c.id
INNER JOIN b_color d (NOLOCK) on b.color_id=d.id
WHERE 1=1
AND ISNULL(a.k_num,0)<>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE t1.id=a.depot_id)
");
            if (!string.IsNullOrEmpty(seachValue))
            {
                sb.Sql.AppendLine(" AND b.clothingid like '%" + seachValue.Replace("'", "''") + "%'");
            }
            else
            {
                sb.Sql.AppendLine(" AND EXISTS(SELECT 1 FROM #sty t2 WHERE t2.id=c.id)");
            }
            // d.showorder must be in the GROUP BY because row_number orders by it in an aggregate
            // query.
            sb.Sql.AppendLine(@" 
GROUP BY c.styleid,c.s_name,c.st_sex,c.st_patern,c.st_year,c.st_month,c.st_dl,c.st_xl,c.x_price,d.colorid,d.colorname,d.showorder");

            sb.Execute(new object[] { });
            return sb.TableName;
        }

        
        /// <summary>
        /// Sums per style over every color, size and permitted depot. The k_num filter runs before
        /// the sum, so +2 and -2 in one style still give a row with nums 0.
        /// </summary>
        public string GetData3(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddDptUserDepot(param);

            string seachValue = param.Get("filter_seach").Value.Trim();
            if (string.IsNullOrEmpty(seachValue))
                sb.AddPowerStyle(param);

            sb.Sql.AppendLine(@"
SELECT 
row_number()over(order by c.styleid) as xuhao,
c.styleid,
c.s_name as stylename,
c.st_sex,
c.st_patern,
c.st_year,
c.st_month,
c.st_dl,
c.st_xl,
c.x_price,
SUM(a.k_num) as nums,
SUM(c.x_price*a.k_num) as xpsums
INTO @@temptable
FROM b_stock a (NOLOCK)
INNER JOIN b_clothing b (NOLOCK) on a.clothing_id=b.id
INNER JOIN b_style c (NOLOCK) on b.style_id=c.id
WHERE 1=1
AND ISNULL(a.k_num,0)<>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE t1.id=a.depot_id)
");
            if (!string.IsNullOrEmpty(seachValue))
            {
                sb.Sql.AppendLine(" AND b.clothingid like '%" + seachValue.Replace("'", "''") + "%'");
            }
            else
            {
                sb.Sql.AppendLine(" AND EXISTS(SELECT 1 FROM #sty t2 WHERE t2.id=c.id)");
            }
            sb.Sql.AppendLine(@"
GROUP BY c.styleid,c.s_name,c.st_sex,c.st_patern,c.st_year,c.st_month,c.st_dl,c.st_xl,c.x_price
");

            sb.Execute(new object[] { });
            return sb.TableName;
        }

        
    }
}
