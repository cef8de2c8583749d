/*
 * Counts stock per permitted depot and per value of a caller-named style column, and writes the
 * result into a temp table whose name the method returns.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DADepotStockGroup
    {
        public string GetData1(DbReport db, CloudParamEntity param, string filedname)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddDptUserDepot(param);
            sb.AddPowerStyle(param);

            // Every #sty style is paired with every #dpt depot through ON 1=1, and then matched to
            // its per-depot stock sum. Rows with an empty column value, and groups whose total is
            // zero, are dropped.
            sb.Sql.AppendLine(string.Format(@"
SELECT 
b.depotid,
b.depotname,
{0} as itemname,
SUM(c.nums) as nums
INTO @@temptable 
FROM 
b_style a (NOLOCK)
LEFT JOIN 
(
    SELECT aa.id,aa.depotid,aa.s_name as depotname
    FROM b_depot aa (NOLOCK)
    WHERE EXISTS(SELECT 1 FROM #dpt t1 WHERE t1.id=aa.id)
)b on 1=1
LEFT JOIN
(
    SELECT aa.depot_id,bb.style_id,SUM(aa.k_num) as nums 
    FROM b_stock aa (NOLOCK) 
    INNER JOIN b_clothing bb (NOLOCK) on aa.clothing_id=bb.id
    WHERE EXISTS(SELECT 1 FROM #dpt t1 WHERE t1.id=aa.depot_id)
    GROUP BY aa.depot_id,bb.style_id
)c on a.id=c.style_id AND c.depot_id=b.id
WHERE 1=1
AND EXISTS(SELECT 1 FROM #sty t2 WHERE t2.id=a.id)
AND ISNULL({0},'')<>''
GROUP BY b.depotid,b.depotname,{0}
HAVING ISNULL(SUM(c.nums),0)<>0
", QuoteColumnName(filedname)));
            
            sb.Execute(new object[] { });
            return sb.TableName;
        }

        /// <summary>
        /// Brackets each dot-separated part so it can be placed into the SQL. An existing bracket
        /// pair is removed and its ]] turned back into ] first, so a.st_year and [a].[st_year] both
        /// come out as [a].[st_year].
        /// </summary>
        private static string QuoteColumnName(string name)
        {
            string[] parts = name.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i].Trim();
                if (part.Length >= 2 && part.StartsWith("[") && part.EndsWith("]"))
                    part = part.Substring(1, part.Length - 2).Replace("]]", "]");
                parts[i] = "[" + part.Replace("]", "]]") + "]";
            }
            return string.Join(".", parts);
        }

    }
}
