/*
 * Builds a stock table per depot, style, colour and size, then pivots its quantities into one
 * column per size for a depot, style and colour report. QueryDepotStyleStockInput collects
 * candidate clothing codes in two ways: codes in b_clothingsub whose tmid matches the filter, and
 * every size of the styles in #sty. It joins these to b_stock for the depots in #dpt and returns
 * the name of the result table. QueryData_Size and QueryData take that name as temp1.
 * QueryData_Size numbers the sizes as size1, size2 and so on. QueryData pivots each enabled
 * quantity under those labels, merges the quantities, and returns the final table's name.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Linq;
using System.Text;

namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// 仓库、商品、颜色 库存数量(二级查询)
    /// </summary>
    public class DADepotStyleStockTwoGet
    {
        /// <summary>
        /// 库存查询数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string QueryDepotStyleStockInput(DbReport db, CloudParamEntity p,string filter_style)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // For unit users, #dpt holds only the depot bound as @filter_depot, which is
            // p.Depot_Id at execute time. The main query inner-joins #dpt, so the other branch
            // must also leave a #dpt defined.
            if (p.UserType == EnumUserType.Unit)//经销商授权查询
            {
                sql.AppendLine("select id into #dpt from b_depot where id = @filter_depot");
            }
            else
            {
                sql.AddPowerDepot(p);
            }
            // #cloth seeds the selection with the clothing codes whose tmid equals the filter
            // text. It is built before the style branch because that branch prunes it.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#cloth') <> 0 DROP TABLE #cloth
SELECT code AS clothing_id 
INTO #cloth 
FROM dbo.b_clothingsub AS a (NOLOCK)
WHERE a.tmid = @filter_style;");
            //款式、款号、助记符
            if (filter_style == "")
            {
                // An empty filter_style means #sty comes from the user's style permissions.
                // Otherwise the text is matched by LIKE against style code, name and help code,
                // within the permission set.
                sql.AddPowerStyle(p);
            }
            else
            {
                // Deletes from #cloth every clothing whose style fails the permission subquery
                // from p.GetStyle. Codes found through b_clothingsub then obey the same style
                // rights as the LIKE search.
                sql.AppendLine(@"
DELETE c FROM #cloth AS c
INNER JOIN dbo.b_clothing AS b (NOLOCK) ON c.clothing_id = b.id
WHERE NOT EXISTS(" + p.GetStyle(1, "b.style_id") + ")");
                // The text is wrapped in % on both sides, so a filter of AB matches a code, name
                // or help code containing AB anywhere. Rows from #cloth and from these styles are
                // later merged in #tmid, and GROUP BY in #screen keeps each clothing once.
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#sty') <> 0 DROP TABLE #sty
SELECT a.id
INTO #sty 
FROM b_style AS a (NOLOCK)
WHERE (a.styleid LIKE '%'+@filter_style+'%' OR a.s_name LIKE '%'+@filter_style+'%' OR a.helpid LIKE '%'+@filter_style+'%')
AND EXISTS(" + p.GetStyle(1, "a.id") + ")");
            }
            //取#sty、#cloth包含的所有颜色尺码
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#tmid') <> 0 DROP TABLE #tmid
CREATE TABLE #tmid
(
    clothing_id BIGINT,
    style_id BIGINT,
    color_id BIGINT,
    size_id BIGINT,
)

INSERT INTO #tmid(clothing_id,style_id,color_id,size_id)
SELECT a.id AS clothing_id,a.style_id,a.color_id,a.size_id
FROM dbo.b_clothing AS a (NOLOCK)
INNER JOIN #cloth AS b ON a.id = b.clothing_id

INSERT INTO #tmid(clothing_id,style_id,color_id,size_id)
SELECT a.id AS clothing_id,a.style_id,a.color_id,a.size_id
FROM dbo.b_clothing AS a (NOLOCK)
INNER JOIN #sty AS b ON a.style_id = b.id

IF OBJECT_ID('tempdb..#screen') <> 0 DROP TABLE #screen
SELECT a.clothing_id,a.style_id,a.color_id,a.size_id
INTO #screen
FROM #tmid AS a
GROUP BY a.clothing_id,a.style_id,a.color_id,a.size_id");
            //主体
            sql.AppendLine(@"
SELECT a.depot_id,t2.style_id,t2.color_id,t2.size_id,a.k_num,a.zt_num,a.p_num
INTO @@temptable
FROM dbo.b_stock AS a (NOLOCK)
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #screen AS t2 ON a.clothing_id = t2.clothing_id");
            // This AND extends the ON clause of the last inner join, which makes it a filter on
            // stock rows. It is appended only when filter_by1 is the string "True".
            if (p.Get("filter_by1").Value == "True")
            {
                // A row with k_num 0, zt_num null and p_num 0 is dropped. A row with any nonzero
                // quantity is kept.
                sql.AppendLine(@"AND (ISNULL(a.k_num,0) <> 0 OR ISNULL(a.zt_num,0) <> 0 OR ISNULL(a.p_num,0) <> 0)");
            }
            // filter_style is bound as a parameter for both the tmid match and the LIKE patterns.
            // filter_depot is referenced only by the unit-user branch.
            sql.Execute(new { filter_style, filter_depot = p.Depot_Id });
            // The returned name becomes temp1 in QueryData_Size and QueryData. Both read its
            // depot_id, style_id, color_id, size_id, k_num, zt_num and p_num columns.
            return sql.TableName;
        }

        /// <summary>
        /// Lists each distinct size in temp1 with its code and a label sizeN, numbered by showorder
        /// and then size_id. For example, sizes with showorder 2, 1, 3 get size2, size1, size3.
        /// QueryData recomputes this numbering into #temp_sizegroup, so the labels in arr_size
        /// match the PIVOT labels only while both queries keep the same ordering.
        /// </summary>
        public DbArray QueryData_Size(DbReport db, string temp1)
        {
            string sql = $@"SELECT a.size_id,b.sizeid,'size'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY b.showorder,a.size_id)) AS sizegroup 
FROM {temp1} a
INNER JOIN dbo.b_size b (NOLOCK) ON a.size_id=b.id
GROUP BY a.size_id,b.sizeid,b.showorder;";
            return db.Query(sql, new { });
        }

        /// <summary>
        /// Pivots each quantity enabled by filter_knum, filter_pnum or filter_ztnum into one column
        /// per size label. It then merges the quantities per depot, style and colour and adds
        /// depot, style, colour and supplier names.
        /// </summary>
        public string QueryData(DbReport db, string temp1, DbArray arr_size, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_sizegroup') <> 0 DROP TABLE #temp_sizegroup
SELECT a.size_id,b.sizeid,'size'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY b.showorder,a.size_id)) AS sizegroup
INTO #temp_sizegroup
FROM " + temp1 + @" a
INNER JOIN dbo.b_size b (NOLOCK) ON a.size_id=b.id
GROUP BY a.size_id,b.sizeid,b.showorder;");

            string pivotColumns = "", pivotInList = "";
            string knumColumnDefs, pnumColumnDefs, ztnumColumnDefs, knumColumns, pnumColumns, ztnumColumns, knumSums, pnumSums, ztnumSums;
            // For labels size1 and size2, pivotColumns becomes ",size1 AS knum_size1,size2 AS
            // knum_size2" and pivotInList becomes "size1,size2". The index check leaves out the
            // comma before the first label.
            if (p.Get("filter_knum").Value == "True")
            {
                foreach (DbObject o in arr_size)
                {
                    pivotColumns = pivotColumns + "," + o.GetString("sizegroup") + " AS knum_" + o.GetString("sizegroup");
                    if (arr_size.IndexOf(o) == 0)
                    {
                        pivotInList = pivotInList + o.GetString("sizegroup");
                    }
                    else
                    {
                        pivotInList = pivotInList + "," + o.GetString("sizegroup");
                    }
                }
                // The CTE keeps size_id, so PIVOT groups by depot, style, colour, size and total.
                // Each output row therefore fills only its own size column. The WHERE drops zero
                // or null quantities before pivoting.
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,b.sizegroup,a.k_num,a.k_num AS knum_total 
    FROM " + temp1 + @" a
    INNER JOIN #temp_sizegroup b ON a.size_id=b.size_id
    WHERE ISNULL(a.k_num,0) <> 0
)
SELECT depot_id,style_id,color_id,size_id,knum_total" + pivotColumns + @"
INTO #temp_pivot1
FROM sub
PIVOT(SUM(k_num) FOR sizegroup IN (" + pivotInList + ")) AS a");
            }
            // Reset so the p_num lists do not carry the knum_ aliases built above.
            pivotColumns = ""; pivotInList = "";
            if (p.Get("filter_pnum").Value == "True")
            {
                foreach (DbObject o in arr_size)
                {
                    pivotColumns = pivotColumns + "," + o.GetString("sizegroup") + " AS pnum_" + o.GetString("sizegroup");
                    if (arr_size.IndexOf(o) == 0)
                    {
                        pivotInList = pivotInList + o.GetString("sizegroup");
                    }
                    else
                    {
                        pivotInList = pivotInList + "," + o.GetString("sizegroup");
                    }
                }
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,b.sizegroup,a.p_num,a.p_num AS pnum_total 
    FROM " + temp1 + @" a
    INNER JOIN #temp_sizegroup b ON a.size_id=b.size_id
    WHERE ISNULL(a.p_num,0) <> 0
)
SELECT depot_id,style_id,color_id,size_id,pnum_total" + pivotColumns + @"
INTO #temp_pivot2
FROM sub
PIVOT(SUM(p_num) FOR sizegroup IN (" + pivotInList + ")) AS a");
            }
            // Reset again before building the zt_num lists.
            pivotColumns = ""; pivotInList = "";
            if (p.Get("filter_ztnum").Value == "True")
            {
                foreach (DbObject o in arr_size)
                {
                    pivotColumns = pivotColumns + "," + o.GetString("sizegroup") + " AS ztnum_" + o.GetString("sizegroup");
                    if (arr_size.IndexOf(o) == 0)
                    {
                        pivotInList = pivotInList + o.GetString("sizegroup");
                    }
                    else
                    {
                        pivotInList = pivotInList + "," + o.GetString("sizegroup");
                    }
                }
                sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_pivot3') <> 0 DROP TABLE #temp_pivot3;
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,b.sizegroup,a.zt_num,a.zt_num AS ztnum_total 
    FROM " + temp1 + @" a
    INNER JOIN #temp_sizegroup b ON a.size_id=b.size_id
    WHERE ISNULL(a.zt_num,0) <> 0
)
SELECT depot_id,style_id,color_id,size_id,ztnum_total" + pivotColumns + @"
INTO #temp_pivot3
FROM sub
PIVOT(SUM(zt_num) FOR sizegroup IN (" + pivotInList + ")) AS a");
            }


            knumColumnDefs = "";
            pnumColumnDefs = "";
            ztnumColumnDefs = "";
            knumColumns = "";
            pnumColumns = "";
            ztnumColumns = "";
            knumSums = "";
            pnumSums = "";
            ztnumSums = "";
            // Every fragment begins with a comma so it can directly follow a fixed column. For
            // size1 and size2, knumColumnDefs is ",knum_size1 INT,knum_size2 INT", and knumSums
            // sums each column back under the same name.
            foreach (DbObject r in arr_size)
            {
                knumColumnDefs = knumColumnDefs + ",knum_" + r.GetString("sizegroup") + " INT";
                pnumColumnDefs = pnumColumnDefs + ",pnum_" + r.GetString("sizegroup") + " INT";
                ztnumColumnDefs = ztnumColumnDefs + ",ztnum_" + r.GetString("sizegroup") + " INT";
                knumColumns = knumColumns + ",knum_" + r.GetString("sizegroup");
                pnumColumns = pnumColumns + ",pnum_" + r.GetString("sizegroup");
                ztnumColumns = ztnumColumns + ",ztnum_" + r.GetString("sizegroup");
                knumSums = knumSums + ",SUM(ISNULL(knum_" + r.GetString("sizegroup") + ",null)) AS knum_" + r.GetString("sizegroup");
                pnumSums = pnumSums + ",SUM(ISNULL(pnum_" + r.GetString("sizegroup") + ",null)) AS pnum_" + r.GetString("sizegroup");
                ztnumSums = ztnumSums + ",SUM(ISNULL(ztnum_" + r.GetString("sizegroup") + ",null)) AS ztnum_" + r.GetString("sizegroup");
            }
            // #temp_main always has columns for all three quantities, whichever flags are set. The
            // columns of quantities that are not enabled stay null.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_main') <> 0 DROP TABLE #temp_main;
CREATE TABLE #temp_main
(
    depot_id BIGINT,
    style_id BIGINT,
    color_id BIGINT
    " + knumColumnDefs + @"
    " + pnumColumnDefs + @"
    " + ztnumColumnDefs + @",
    knum_total INT,
    pnum_total INT,
    ztnum_total INT
)");
            // The GROUP BY collapses the per-size pivot rows into one row per depot, style and
            // colour. Each enabled quantity inserts its own rows, so a combination can appear up
            // to three times here. The final GROUP BY merges those rows.
            if (p.Get("filter_knum").Value == "True")
            {
                sql.AppendLine(@"
INSERT INTO #temp_main(depot_id,style_id,color_id" + knumColumns + @",knum_total)
SELECT a.depot_id,a.style_id,a.color_id" + knumSums + @",SUM(a.knum_total) AS knum_total
FROM #temp_pivot1 AS a
GROUP BY a.depot_id,a.style_id,a.color_id");
            }

            if (p.Get("filter_pnum").Value == "True")
            {
                sql.AppendLine(@"
INSERT INTO #temp_main(depot_id,style_id,color_id" + pnumColumns + @",pnum_total)
SELECT a.depot_id,a.style_id,a.color_id" + pnumSums + @",SUM(a.pnum_total) AS pnum_total
FROM #temp_pivot2 AS a
GROUP BY a.depot_id,a.style_id,a.color_id");
            }
            if (p.Get("filter_ztnum").Value == "True")
            {
                sql.AppendLine(@"
INSERT INTO #temp_main(depot_id,style_id,color_id" + ztnumColumns + @",ztnum_total)
SELECT a.depot_id,a.style_id,a.color_id" + ztnumSums + @",SUM(a.ztnum_total) AS ztnum_total
FROM #temp_pivot3 AS a
GROUP BY a.depot_id,a.style_id,a.color_id");
            }
            // Names are taken with MAX because the inner select groups by ids. ROW_NUMBER sets
            // xuhao in order of depot, style and colour codes.
            sql.AppendLine(@"
SELECT ROW_NUMBER() OVER(ORDER BY a.depotid,a.styleid,a.colorid) AS xuhao,* 
INTO @@temptable
FROM (
    SELECT MAX(b.depotid) AS depotid, MAX(b.s_name) AS depot_name,
           MAX(c.styleid) AS styleid, MAX(c.s_name) AS style_name, MAX(c.helpid) AS helpid,
           MAX(d.colorid) AS colorid, MAX(d.colorname) AS color_name,
           MAX(e.s_name) AS supplier_name,MAX(c.x_price) AS x_price");
            // Each sum fragment starts with a comma, so it continues the select list after
            // x_price. Only enabled quantities appear in the result.
            if (p.Get("filter_knum").Value == "True")
            {
                sql.AppendLine(knumSums + ",SUM(a.knum_total) AS knum_total");
            }
            if (p.Get("filter_pnum").Value == "True")
            {
                sql.AppendLine(pnumSums + ",SUM(a.pnum_total) AS pnum_total");
            }
            if (p.Get("filter_ztnum").Value == "True")
            {
                sql.AppendLine(ztnumSums + ",SUM(a.ztnum_total) AS ztnum_total");
            }
            // The supplier join is LEFT, so a style without a supplier stays with a null
            // supplier_name. The inner joins drop rows whose depot, style or colour id has no
            // match.
            sql.AppendLine(@"
FROM #temp_main AS a
    INNER JOIN dbo.b_depot AS b ON a.depot_id = b.id
    INNER JOIN dbo.b_style AS c ON a.style_id = c.id
    INNER JOIN dbo.b_color AS d ON a.color_id = d.id
    LEFT JOIN dbo.b_supplier AS e ON c.supplier_id = e.id
    GROUP BY a.depot_id, a.style_id, a.color_id
) AS a");
            // Runs with no parameters, because every value is already written into the text.
            sql.Execute(new { });
            return sql.TableName;
        }
    }
}
