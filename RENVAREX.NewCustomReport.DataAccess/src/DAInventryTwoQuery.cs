/*
 * Builds and runs T-SQL batches for an inventory-count report over one or more documents whose
 * numeric ids arrive as a comma-separated string. GetStockSizeType lists the sizes used on those
 * documents. GetStockTwo reads items with the same id and sizeid fields as its sizelist, and turns
 * each size into its own cy_, pd_ and kc_ columns in a table it creates. Both methods pass the ids
 * through IdList, and GetStockTwo passes every size code through SizeColumn, before the values are
 * spliced into the SQL text.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DAInventryTwoQuery
    {
         /// <summary>
         /// Returns one row per distinct size (id, sizeid, sizename, showorder) found on detail
         /// lines of the given documents, sorted by showorder. Lines whose dnums is null or zero
         /// are dropped, and so are documents with no detail line, because their dnums comes out
         /// NULL from the left joins. The GROUP BY over all four selected columns works as a
         /// DISTINCT.
         /// </summary>
         public DbArray GetStockSizeType(DbReport db, string ids, CloudParamEntity param)
        {
            var builder = new SqlBuilderEntity(db);
            // Any #size left on the connection is dropped first, because SELECT INTO fails when
            // the table already exists.
            builder.Append(string.Format(@"
IF OBJECT_ID('tempdb..#size') <> 0
    DROP TABLE #size
    ;
SELECT
    size.id
  , size.sizeid
  , size.sizename
  , size.showorder
INTO
    #size
FROM u_inventory main
left JOIN u_inventorystyle mainsty ON mainsty.code = main.id
left JOIN u_inventorysub mainsub ON mainsub.style_code = mainsty.id
left JOIN b_clothing sku ON sku.id = mainsub.clothing_id
left JOIN b_size size ON size.id = sku.size_id
WHERE ISNULL(mainsub.dnums, 0) <> 0
      AND main.id IN ( {0} )
;
SELECT
    id
  , sizeid
  , sizename
  , showorder
FROM #size
GROUP BY id
       , sizeid
       , sizename
       , showorder
ORDER BY showorder
;
", IdList(ids)));
            return builder.Query();
        }

        /// <summary>
        /// Parses each comma-separated piece as a trimmed invariant-culture long and writes the
        /// parsed number back, so only formatted numbers reach the SQL. For example " 12, 007,,3"
        /// yields "12,7,3". Empty pieces are skipped, and null or empty input yields an empty
        /// string. A non-integer or out-of-range piece makes long.Parse throw, which stops the
        /// query before it is built.
        /// </summary>
        private static string IdList(string ids)
        {
            var parts = (ids ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var list = new StringBuilder();
            foreach (var part in parts)
            {
                long id = long.Parse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
                if (list.Length > 0)
                {
                    list.Append(',');
                }
                list.Append(id.ToString(CultureInfo.InvariantCulture));
            }
            return list.ToString();
        }

        /// <summary>
        /// Doubles every closing bracket so that a size code can sit inside [ ] as a column name:
        /// "A]B" becomes "A]]B" and renders as [A]]B]. A null sizeid is returned as null.
        /// </summary>
        private static string SizeColumn(DbObject item)
        {
            var sizeid = item.GetString("sizeid");
            return sizeid == null ? null : sizeid.Replace("]", "]]");
        }

        /// <summary>
        /// Builds a single batch that ends with SELECT INTO the table named by tablename, so no
        /// table of that name may exist yet. The method returns nothing, and the result is read
        /// from that table. Each sizelist item needs sizeid, which becomes the PIVOT column, and
        /// id, which becomes the column suffix.
        /// </summary>
        public void GetStockTwo(DbReport db, CloudParamEntity param, string ids, string tablename, DbArray sizelist)
        {
            var builder = new SqlBuilderEntity(db);
            // Each builder collects one pivot's row-total expression; the trailing "+" is cut off
            // before use.
            StringBuilder sbsizecy = new StringBuilder();
            StringBuilder sbsizepd = new StringBuilder();
            StringBuilder sbsizekc = new StringBuilder();


            // Collects the distinct seatid values per style and colour at the document's depot.
            // #temp_seatstr then joins them into one string: FOR XML PATH('') yields ",S1,S2" and
            // STUFF removes the first character, giving "S1,S2".
            builder.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp_seat') <> 0 DROP TABLE #temp_seat
SELECT c.style_id,c.color_id,e.seatid 
INTO #temp_seat
FROM u_inventory AS a
LEFT JOIN u_inventorysub AS b on a.id = b.code
LEFT JOIN b_clothing AS c on b.clothing_id = c.id
LEFT JOIN view_depot_clothing_seat AS d on a.depot_id = d.depot_id and b.clothing_id = d.clothing_id
LEFT JOIN b_seat AS e on d.seat_id = e.id
WHERE a.id IN ( {0} )
GROUP BY c.style_id,c.color_id,e.seatid

IF OBJECT_ID('tempdb..#temp_seatstr') <> 0 DROP TABLE #temp_seatstr
SELECT a.style_id,a.color_id,STUFF((SELECT ','+seatid FROM #temp_seat AS t1 WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id FOR XML PATH('')),1,1,'') AS seatid
INTO #temp_seatstr
FROM #temp_seat AS a 
GROUP BY a.style_id,a.color_id", IdList(ids)));

            // With no sizes, the output has no size columns. It holds one row per document line
            // numbered into oid by code, style_code and colour showorder. Here dnums is not
            // filtered, nums is 0, and spsums is 0 * s_price, which is 0, or NULL where s_price is
            // NULL.
            if (sizelist.Count < 1)
            {
                builder.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp_main') <> 0 DROP TABLE #temp_main
SELECT a.id,a.code,a.selltype,c.depotid AS depot_code,c.s_name AS depot_name,a.salestype,
       a.comment,e.styleid AS style_code,e.s_name AS style_name,e.helpid AS style_helpcode,f.colorid AS color_code,
       f.colorname AS color_name,f.showorder AS showorder,g.sizeid AS size_code,
       ISNULL(b.dnums, 0) AS cynums,ISNULL(b.nums, 0) AS pdnums,ISNULL(b.k_num, 0) AS kcnums,
       b.x_price,b.discount,b.s_price,h.seatid,e.st_selltype
INTO #temp_main
FROM u_inventory AS a
LEFT JOIN u_inventorysub AS b ON a.id = b.code
LEFT JOIN b_depot AS c ON c.id = a.depot_id
LEFT JOIN b_clothing AS d ON d.id = b.clothing_id
LEFT JOIN b_style AS e ON e.id = d.style_id
LEFT JOIN b_color AS f ON f.id = d.color_id
LEFT JOIN b_size AS g ON g.id = d.size_id
LEFT JOIN #temp_seatstr AS h ON h.style_id = e.id and h.color_id = f.id
WHERE a.id IN ( {0} )

SELECT ROW_NUMBER() OVER(ORDER BY a.code,a.style_code,a.showorder) AS oid,a.id,a.code,a.selltype,a.depot_code,a.depot_name,
       a.salestype,a.comment,a.style_code,a.style_name,a.style_helpcode,a.color_code,a.color_name,a.x_price,a.discount,
       a.s_price,0 * a.s_price spsums,0 nums,a.seatid
INTO {1}
FROM #temp_main AS a;", IdList(ids), tablename));
            }
            else
            {
                // This branch drops lines with null or zero dnums. It also carries size_id,
                // because the three pivots are later joined on it.
                builder.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp_main') <> 0 DROP TABLE #temp_main
SELECT a.id,a.code,a.selltype,c.depotid AS depot_code,c.s_name AS depot_name,a.salestype,
       a.comment,e.styleid AS style_code,e.s_name AS style_name,e.helpid AS style_helpcode,f.colorid AS color_code,
       f.colorname AS color_name,f.showorder AS showorder,g.sizeid AS size_code,g.id as size_id,
       ISNULL(b.dnums,0) AS cynums,ISNULL(b.nums, 0) AS pdnums,ISNULL(b.k_num, 0) AS kcnums,
       b.x_price,b.discount,b.s_price,h.seatid,e.st_selltype
INTO #temp_main
FROM u_inventory AS a
LEFT JOIN u_inventorysub AS b ON a.id = b.code
LEFT JOIN b_depot AS c ON c.id = a.depot_id
LEFT JOIN b_clothing AS d ON d.id = b.clothing_id
LEFT JOIN b_style AS e ON e.id = d.style_id
LEFT JOIN b_color AS f ON f.id = d.color_id
LEFT JOIN b_size AS g ON g.id = d.size_id
LEFT JOIN #temp_seatstr AS h ON h.style_id = e.id and h.color_id = f.id
WHERE ISNULL(b.dnums, 0) <> 0 AND a.id IN ( {0} )", IdList(ids)));

                // PIVOT spreads cynums into one column per size code, aliased cy_ plus the size
                // id. MAX supplies the value, and PIVOT implicitly groups by every other
                // #temp_main column, size_id included.
                builder.AppendLine(@"
--差异数
IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
SELECT b.id,b.code,b.selltype,b.depot_code,b.st_selltype,
    b.depot_name,b.salestype,b.comment,b.style_code,b.style_name,b.style_helpcode,b.color_code,
    b.color_name,b.size_id,b.x_price,b.discount,b.s_price,b.seatid");
                foreach (var item in sizelist)
                {
                    builder.AppendLine(",[" + SizeColumn(item) + "] AS cy_" + item.GetString("id"));
                }
                builder.AppendLine(" ,(");
                foreach (var item in sizelist)
                {
                    // For sizes S and M this builds " ISNULL([S], 0) + ISNULL([M], 0) +". The
                    // Substring below drops the last "+", and the sum becomes the row's cynums,
                    // with missing sizes counting as zero.
                    sbsizecy.Append(string.Format(" ISNULL([{0}], 0) +", SizeColumn(item)));
                }
                builder.AppendLine(string.Format(@"{0} ) as cynums
INTO #temp_pivot1
FROM #temp_main AS a
PIVOT (MAX(a.cynums) FOR a.size_code IN (", sizelist.Count < 1 ? "0" : sbsizecy.ToString().Substring(0, sbsizecy.ToString().Length - 1)));
                // Only the first entry goes without a leading comma. Every sizeid must be
                // distinct, since SQL Server rejects a repeated column name in a PIVOT IN list.
                foreach (var item in sizelist)
                {
                    if (sizelist.IndexOf(item) == 0)
                    {
                        builder.AppendLine("[" + SizeColumn(item) + "]");
                    }
                    else
                    {
                        builder.AppendLine(",[" + SizeColumn(item) + "]");
                    }
                }
                builder.AppendLine(@")) b ");

                // Same shape as the first pivot, but for pdnums into pd_ columns in #temp_pivot2.
                builder.AppendLine(@"
--盘点数
IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
SELECT b.id,b.code,b.selltype,b.depot_code,b.st_selltype,
    b.depot_name,b.salestype,b.comment,b.style_code,b.style_name,b.style_helpcode,b.color_code,
    b.color_name,b.size_id,b.x_price,b.discount,b.s_price,b.seatid");
                foreach (var item in sizelist)
                {
                    builder.AppendLine(",[" + SizeColumn(item) + "] AS pd_" + item.GetString("id"));
                }
                builder.AppendLine(" ,(");
                foreach (var item in sizelist)
                {
                    sbsizepd.Append(string.Format(" ISNULL([{0}], 0) +", SizeColumn(item)));
                }
                builder.AppendLine(string.Format(@"{0} ) as pdnums
INTO #temp_pivot2
FROM #temp_main AS a
PIVOT (MAX(a.pdnums) FOR a.size_code IN (", sizelist.Count < 1 ? "0" : sbsizepd.ToString().Substring(0, sbsizepd.ToString().Length - 1)));
                foreach (var item in sizelist)
                {
                    if (sizelist.IndexOf(item) == 0)
                    {
                        builder.AppendLine("[" + SizeColumn(item) + "]");
                    }
                    else
                    {
                        builder.AppendLine(",[" + SizeColumn(item) + "]");
                    }
                }
                builder.AppendLine(@")) b ");

                // Same shape again for kcnums into kc_ columns. The semicolon after this statement
                // is needed because a WITH clause that is not the first statement must follow a
                // terminated one.
                builder.AppendLine(@"
--库存数
IF OBJECT_ID('tempdb..#temp_pivot3') <> 0 DROP TABLE #temp_pivot3;
SELECT b.id,b.code,b.selltype,b.depot_code,b.st_selltype,
    b.depot_name,b.salestype,b.comment,b.style_code,b.style_name,b.style_helpcode,b.color_code,
    b.color_name,b.size_id,b.x_price,b.discount,b.s_price,b.seatid");
                foreach (var item in sizelist)
                {
                    builder.AppendLine(",[" + SizeColumn(item) + "] AS kc_" + item.GetString("id"));
                }
                builder.AppendLine(" ,(");
                foreach (var item in sizelist)
                {
                    sbsizekc.Append(string.Format(" ISNULL([{0}], 0) +", SizeColumn(item)));
                }
                builder.AppendLine(string.Format(@"{0} ) as kcnums
INTO #temp_pivot3
FROM #temp_main AS a
PIVOT (MAX(a.kcnums) FOR a.size_code IN (", sizelist.Count < 1 ? "0" : sbsizekc.ToString().Substring(0, sbsizekc.ToString().Length - 1)));
                foreach (var item in sizelist)
                {
                    if (sizelist.IndexOf(item) == 0)
                    {
                        builder.AppendLine("[" + SizeColumn(item) + "]");
                    }
                    else
                    {
                        builder.AppendLine(",[" + SizeColumn(item) + "]");
                    }
                }
                builder.AppendLine(@")) b ;");

                // The three pivots are joined on document id, depot, style, colour and size id, then summed per
                // document line, which collapses the one-row-per-size pivot output into one row
                // per style and colour.
                builder.AppendLine(@"
WITH sub AS 
(
SELECT b.id,b.code,b.selltype,b.depot_code,b.st_selltype,
    b.depot_name,b.salestype,b.comment,b.style_code,b.style_name,b.style_helpcode,b.color_code,
    b.color_name,b.x_price,b.discount,b.s_price,b.seatid");
                // Within a pivot row, only the column of that row's own size is non-null. Summing
                // each size column therefore takes each size's value once.
                foreach (var item in sizelist)
                {
                    builder.AppendLine(",sum(cy_" + item.GetString("id") + ") as cy_" + item.GetString("id") + ",sum(pd_" + item.GetString("id") + ") as pd_" + item.GetString("id") + ",sum(kc_" + item.GetString("id") + ") as kc_" + item.GetString("id"));
                }

                // Each total comes from its own pivot: cynums from a, pdnums from b and kcnums
                // from c.
                builder.AppendLine(@",sum(b.pdnums) as pdnums,sum(c.kcnums) as kcnums,sum(a.cynums) as cynums
FROM #temp_pivot1 a
INNER JOIN #temp_pivot2 b ON a.id=b.id AND a.depot_code=b.depot_code AND a.style_code=b.style_code AND a.color_code=b.color_code AND a.size_id=b.size_id
INNER JOIN #temp_pivot3 c ON a.id=c.id AND a.depot_code=c.depot_code AND a.style_code=c.style_code AND a.color_code=c.color_code AND a.size_id=c.size_id
GROUP BY b.id,b.code,b.selltype,b.depot_code,
    b.depot_name,b.salestype,b.comment,b.style_code,b.style_name,b.style_helpcode,b.color_code,
    b.color_name,b.x_price,b.discount,b.s_price,b.seatid,b.st_selltype
)");

                // xuhao numbers the rows by code and style_code. NULLIF stores every zero sum as
                // NULL, so a size whose cy_ sum is 0 ends up NULL.
                builder.AppendLine(@"
SELECT ROW_NUMBER() OVER(ORDER BY b.code,b.style_code) AS xuhao,
b.id,b.code,b.selltype,b.depot_code,b.st_selltype,
    b.depot_name,b.salestype,b.comment,b.style_code,b.style_name,b.style_helpcode,b.color_code,
    b.color_name,b.x_price,b.discount,b.s_price,b.seatid");
                foreach (var item in sizelist)
                {
                    builder.AppendLine(",NULLIF(sum(cy_" + item.GetString("id") + "),0) as cy_" + item.GetString("id") + ",NULLIF(sum(pd_" + item.GetString("id") + "),0) as pd_" + item.GetString("id") + ",NULLIF(sum(kc_" + item.GetString("id") + "),0) as kc_" + item.GetString("id"));
                }

                // xpsums and spsums are the summed pdnums times x_price and s_price; both prices
                // are grouping columns, so the product is allowed here. For example, pdnums 4 with
                // s_price 25 gives spsums 100.
                builder.AppendLine(string.Format(@",NULLIF(sum(b.pdnums),0) as pdnums,NULLIF(sum(b.kcnums),0) as kcnums,NULLIF(sum(b.cynums),0) as cynums,NULLIF(sum(b.pdnums) * b.x_price,0) as xpsums,NULLIF(sum(b.pdnums) * b.s_price,0) as spsums
INTO {0}
FROM sub b", tablename));
                builder.AppendLine(@"
GROUP BY b.id,b.code,b.selltype,b.depot_code,b.st_selltype,
    b.depot_name,b.salestype,b.comment,b.style_code,b.style_name,b.style_helpcode,b.color_code,
    b.color_name,b.x_price,b.discount,b.s_price,b.seatid");
            }
            // Runs everything in one call with no parameters, since the ids are already part of
            // the text.
            builder.Execute(new { });
        }
    }
}
