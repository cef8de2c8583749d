/*
 * Produces a per-depot sales and stock table with one group of columns for each style. GetStyle
 * reads the styles the user may see. That list is passed to GetDepotStyle, which creates #TempSty
 * with five columns per style, fills it with separate rows for each measure and style, and then
 * folds those rows into one row per depot in a temporary table whose name it returns. lt and qt
 * sum nums times fcalcprice over short day windows ending the day before the filter end date, lj
 * sums the same product with no date filter, and zt and dc sum zt_num and k_num from view_b_stock.
 */
using System;
using System.Text;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DAStockSellStatus
    {
        public DbArray GetStyle(DbReport db, CloudParamEntity param)
        {
            var sqlBuilder = new SqlBuilderEntity(db);
            sqlBuilder.AddPowerStyle(param);
            sqlBuilder.Append(@"SELECT a.id AS style_id,a.styleid FROM dbo.b_style a
INNER JOIN #sty sty ON a.id=sty.id
ORDER BY a.styleid
");
            return sqlBuilder.Query(new { });
        }

        public String GetDepotStyle(DbReport db, CloudParamEntity param, DbArray style)
        {
            var sqlBuilder = new SqlBuilderEntity(db);
            var qtqsb = new StringBuilder();
            sqlBuilder.AddPowerStyle(param);
            sqlBuilder.AddPowerDepot(param);
            // filter_enddate must have at least 10 characters, or Substring throws. Only its date
            // part is kept, and times are added at Execute.
            string enddate2 = param.Get("filter_enddate").Value.Substring(0, 10);

            sqlBuilder.Append(@"IF OBJECT_ID('tempdb..#TempSty')<>0 DROP TABLE #TempSty;
CREATE TABLE #TempSty
(
    depot_id BIGINT
");
            // Each style adds five columns named by its id, so style_id 15 yields lt15, qt15,
            // lj15, zt15 and dc15. With an empty style list, the table has only depot_id, and the
            // final query returns no rows.
            foreach (DbObject item in style)
            {
                sqlBuilder.Append(string.Format(@"
	                    ,lt{0} numeric(18, 6)
	                    ,qt{1} numeric(18, 6)
	                    ,lj{2} numeric(18, 6)
                        ,zt{3} int
                        ,dc{4} int
                ", item.GetString("style_id"),
   item.GetString("style_id"),
   item.GetString("style_id"),
   item.GetString("style_id"),
   item.GetString("style_id")
    )
 );

                // NULLIF shows a total of 0 as NULL.
                qtqsb.Append(
                        string.Format(@",NULLIF(SUM(lt{0}),0) as lt{1}
                             ,NULLIF(SUM(qt{2}),0) as qt{3}
                             ,NULLIF(SUM(lj{4}),0) as lj{5}
                             ,NULLIF(SUM(zt{6}),0) as zt{7}
                             ,NULLIF(SUM(dc{8}),0) as dc{9}
                 ",
                        item.GetString("style_id"), 
                        item.GetString("style_id"), 
                        item.GetString("style_id"), 
                        item.GetString("style_id"),
                        item.GetString("style_id"),
                        item.GetString("style_id"),
                        item.GetString("style_id"),
                        item.GetString("style_id"),
                        item.GetString("style_id"),
                        item.GetString("style_id")
                        )
                        );

            }
            sqlBuilder.Append(@")");


            foreach (DbObject item in style)
            {
                // Each INSERT fills only its own column and leaves the others NULL, so a depot
                // gets several partial rows. For example, a depot may get (lt15=100), (qt15=400)
                // and (zt15=2, dc15=5). The GROUP BY below sums them into a single row, and SUM
                // ignores the NULLs. lt covers two days before the end date and qt seven days,
                // both stopping at the previous day.
                sqlBuilder.Append(
                    string.Format(@"
INSERT INTO #TempSty(depot_id,lt{0})
SELECT a.depot_id,SUM(b.nums*b.fcalcprice)
FROM dbo.u_retail a (NOLOCK) 
INNER JOIN #dpt dpt ON a.depot_id=dpt.id
LEFT JOIN u_retailsub b (NOLOCK) ON a.id=b.code
LEFT JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
WHERE c.style_id='{1}' AND a.sure_date BETWEEN DATEADD(day, -2, @begdate) AND DATEADD(day, -1, @enddate)
GROUP BY a.depot_id

INSERT INTO #TempSty(depot_id,qt{2})
SELECT a.depot_id,SUM(b.nums*b.fcalcprice)
FROM dbo.u_retail a (NOLOCK) 
INNER JOIN #dpt dpt ON a.depot_id=dpt.id
LEFT JOIN u_retailsub b (NOLOCK) ON a.id=b.code
LEFT JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
WHERE c.style_id='{3}' AND a.sure_date BETWEEN DATEADD(day, -7, @begdate) AND DATEADD(day, -1, @enddate)
GROUP BY a.depot_id

INSERT INTO #TempSty(depot_id,lj{4})
SELECT a.depot_id,SUM(b.nums*b.fcalcprice)
FROM dbo.u_retail a (NOLOCK) 
INNER JOIN #dpt dpt ON a.depot_id=dpt.id
LEFT JOIN u_retailsub b (NOLOCK) ON a.id=b.code
LEFT JOIN dbo.b_clothing c (NOLOCK) ON b.clothing_id=c.id
WHERE c.style_id='{5}'
GROUP BY a.depot_id

INSERT INTO #TempSty(depot_id,zt{6},dc{7})
SELECT a.depot_id,SUM(a.zt_num),SUM(a.k_num)
FROM view_b_stock a
INNER JOIN #dpt dpt ON a.depot_id=dpt.id
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id=b.id
WHERE b.style_id='{8}'
GROUP BY a.depot_id
                ", item.GetString("style_id"),
    item.GetString("style_id"),
    item.GetString("style_id"),
    item.GetString("style_id"),
    item.GetString("style_id"),
    item.GetString("style_id"),
    item.GetString("style_id"),
    item.GetString("style_id"),
    item.GetString("style_id")

    ));
            }

            // The inner join to b_depot drops depots that have no b_depot record. xuhao numbers
            // the rows by depotid.
            sqlBuilder.Append(string.Format(@"
SELECT row_number() over(order by b.depotid) as xuhao,
b.depotid,b.s_name as depot_name,b.st_level
{0}
into @@temptable
FROM #TempSty a
INNER JOIN b_depot b ON a.depot_id=b.id
GROUP BY b.depotid,b.s_name,b.st_level
",qtqsb.ToString()));

            // For 2024-05-10, the lt window runs from 05-08 00:00:00.001 to 05-09 23:59:59.998,
            // and the qt window starts at 05-03 00:00:00.001.
            sqlBuilder.Execute(new
            {
                begdate = enddate2+" 00:00:00.001",
                enddate = enddate2+" 23:59:59.998"
            });
            // The returned name identifies the result table filled by this batch.
            return sqlBuilder.TableName;

        }
    }
}
