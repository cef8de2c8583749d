/*
 * Builds and runs SQL Server batches for a clothing retail report that puts sales beside shop
 * stock for each clothing item, with one stock/sales column pair per area, shop or settlement
 * party chosen by filter_show. The stages hand tables to one another: the main query sums sales
 * and stock per label, the column query numbers the distinct labels size1..sizeN, the count query
 * reads N back, and a pivot query spreads the figures into stockN and retailN columns before
 * adding style data, head-warehouse stock and last activity dates. Each stage returns the name of
 * the table it filled. The Plugin_ methods run the same stages one exec_step at a time, reading
 * table names from the exec_temptable JSON.
 */
using System.Data;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Holds no fields. Each method works only from its arguments and the database, and the stages
    /// share data solely through the tables whose names the caller passes between them. Most
    /// methods create a fresh SqlBuilderEntity and finish with one Execute call, so the statements
    /// they append run as one script in the order they were appended.
    /// </summary>
    public class DAClothingRetailRankReport
    {
        /// <summary>
        /// Main stage: gathers sales and shop stock into #temp1, then sums them per label and
        /// clothing item into the builder's result table and returns its name. QueryData_Column and
        /// the pivot methods read that table as temp1. filter_show picks the label: st_area for one
        /// value, depotid with depot_name for the next, and merchantid with merchant_name for the
        /// third. filter_enddate_kc and filter_zt decide how stock is measured, and
        /// filter_no_retail can drop groups that have no sales.
        /// </summary>
        public string QueryData_Rises_Main(DbReport db, CloudParamEntity p)
        {
            // Everything appended to s runs in the single Execute call at the end, so #temp1,
            // created by the first statement, is still there for the grouping SELECT that reads
            // it.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            //得到分公司id集和款式主类
            //预处理过滤条件
            s.AddPowerDepot(p);
            // Both calls are made before any report SQL is appended, so whatever they add comes
            // ahead of the statements below, which restrict depots by joining #dpt and styles by
            // joining #sty.
            s.AddPowerStyle(p);

            
            // #temp1 holds both kinds of row in one shape: a sales row has k_nums 0 and the line
            // quantity in retail_nums, while a stock row has retail_nums 0. The later GROUP BY can
            // therefore add them into one line per key. The drop-if-exists lets the batch run
            // again in a session that still holds #temp1. A sales line counts only when its header
            // is confirmed (sure > 0), its sure_date lies between the two parameters, its depot is
            // in #dpt and its style is in #sty. Each line is inserted without summing.
            s.AppendLine(@"
if object_id('tempdb.dbo.#temp1')<>0 drop table #temp1;
CREATE TABLE #temp1(depot_id varchar(36),clothing_id varchar(36),style_id varchar(36),color_id varchar(36),size_id varchar(36),k_nums INT,retail_nums INT)
if object_id('tempdb.dbo.#temp_kc_retail')<>0 drop table #temp_kc_retail;

--查询销售
INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums,retail_nums)
SELECT a.depot_id,b.clothing_id,c.style_id,c.color_id,c.size_id,0 AS k_nums,b.nums AS retail_nums
FROM u_retail a (NOLOCK),u_retailsub b (NOLOCK),b_clothing c,#dpt t1,#sty t2
WHERE a.id = b.code AND b.clothing_id = c.id 
	AND a.sure > 0
	AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
	AND a.depot_id = t1.id AND c.style_id = t2.id");

            // With filter_enddate_kc set, stock is rebuilt as it stood at the end date from
            // view_stock_records_nums instead of being read from current b_stock. Every record up
            // to @filter_enddate is summed per depot and item. Records whose jxc_nums is zero or
            // null are dropped before summing, but a group can still total 0: +4 and -4 give
            // k_nums 0. The WHERE clause of the grouping step later removes such rows when they
            // also have no sales.
            if (p.Get("filter_enddate_kc").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums,retail_nums)
SELECT a.depot_id,a.clothing_id,b.style_id,b.color_id,b.size_id,sum(a.jxc_nums) k_nums,0 AS retail_nums
FROM dbo.view_stock_records_nums a,b_clothing b,#dpt t1,#sty t2
WHERE a.clothing_id = b.id and a.depot_id = t1.id and b.style_id = t2.id 
    and a.sure_date <= @filter_enddate and isnull(a.jxc_nums,0)<>0
group by a.depot_id,a.clothing_id,b.style_id,b.color_id,b.size_id");
                // The test is on the literal text "False". Any other value, including an empty
                // one, adds goods in transit as extra stock rows.
                if (p.Get("filter_zt").Value != "False")
                {
                    // Transit quantities land in k_nums because INSERT matches columns by
                    // position; the zt_nums alias plays no part. A shipment counts when it was
                    // confirmed by the end date and was either not yet received (get_sure = 0) or
                    // received after the end date, so goods still on the move that day are
                    // included.
                    s.AppendLine(@"INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums,retail_nums)
select a.depot_id,a.clothing_id,b.style_id,b.color_id,b.size_id,sum(a.nums) as zt_nums,0 as retail_nums
from dbo.view_stock_transport a,dbo.b_clothing b (nolock)
where a.clothing_id= b.id 
	and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
	and exists(select 1 from #sty t2 where b.style_id=t2.id)
	and a.sure_date <=@filter_enddate
	and (a.get_sure=0 or a.getsure_date >@filter_enddate)
group by a.depot_id,a.clothing_id,b.style_id,b.color_id,b.size_id");
                }
            }
            else
            {
                // Without filter_enddate_kc the stock is the current b_stock balance, limited to
                // depots whose d_type is above 1. Depots of d_type 0 and 1 are the ones the pivot
                // stage sums separately into #temp_zc_kums. Here, filter_zt equal to "False" means
                // stock on hand only.
                if (p.Get("filter_zt").Value == "False")
                {
                    // Zero or null balances are skipped, so every row inserted here carries a
                    // non-zero k_nums.
                    s.AppendLine(@"--店铺目前库存
INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums,retail_nums)
SELECT a.depot_id,a.clothing_id,c.style_id,c.color_id,c.size_id,ISNULL(a.k_num,0) AS k_nums,0 AS retail_nums
FROM dbo.b_stock a(nolock)
INNER JOIN b_depot b on a.depot_id=b.id
INNER JOIN dbo.b_clothing c ON a.clothing_id = c.id
INNER JOIN #dpt t1 ON a.depot_id = t1.id
INNER JOIN #sty t2 ON c.style_id = t2.id
WHERE b.d_type>1 and isnull(a.k_num,0)!=0 ");
                }
                else
                {
                    // In this branch zt_num is added to k_num before the zero test. For example,
                    // k_num 3 and zt_num 2 give k_nums 5, while a 0 paired with a null is skipped.
                    s.AppendLine(@"--店铺目前库存
INSERT INTO #temp1(depot_id,clothing_id,style_id,color_id,size_id,k_nums,retail_nums)
SELECT a.depot_id,a.clothing_id,c.style_id,c.color_id,c.size_id,ISNULL(a.k_num,0)+ISNULL(a.zt_num,0) AS k_nums,0 AS retail_nums
FROM dbo.b_stock a(nolock)
INNER JOIN b_depot b on a.depot_id=b.id
INNER JOIN dbo.b_clothing c ON a.clothing_id = c.id
INNER JOIN #dpt t1 ON a.depot_id = t1.id
INNER JOIN #sty t2 ON c.style_id = t2.id
WHERE b.d_type>1 and isnull(a.k_num,0)+isnull(a.zt_num,0)!=0 ");
                }
            }

            // The grouping also includes the depot id b.id, so two shops in the same area still
            // give two rows here. Their figures merge only in the pivot, where SUM folds every row
            // that shares a sizegroup. size_order carries b_size.showorder along with each row.
            // Rows where both figures are zero, such as a +4/-4 stock sum with no sales, are
            // dropped before grouping.
            if (p.Get("filter_show").Value == "按区")
            {
                s.AppendLine(@"--按区域汇总销售和库存
SELECT b.st_area,a.clothing_id,a.style_id,a.color_id,a.size_id,c.showorder AS size_order,SUM(a.k_nums) AS k_nums,SUM(ISNULL(a.retail_nums,0)) AS retail_nums
INTO @@temptable
FROM #temp1 a
INNER JOIN dbo.b_depot b ON b.id = a.depot_id
INNER JOIN dbo.b_size c ON c.id=a.size_id
WHERE ISNULL(a.k_nums,0)!=0 OR ISNULL(a.retail_nums,0)!=0
GROUP BY b.st_area,a.clothing_id,a.style_id,a.color_id,a.size_id,b.id,c.showorder");
            }
            // depot_name becomes the label that QueryData_Column groups on, so two shops with the
            // same s_name end up in one column even though they stay separate rows here.
            if (p.Get("filter_show").Value == "按店")
            {
                s.AppendLine(@"--按店铺汇总销售和库存
SELECT b.depotid,b.s_name as depot_name,a.clothing_id,a.style_id,a.color_id,a.size_id,c.showorder AS size_order,SUM(a.k_nums) AS k_nums,SUM(ISNULL(a.retail_nums,0)) AS retail_nums
INTO @@temptable
FROM #temp1 a
INNER JOIN dbo.b_depot b ON b.id = a.depot_id
INNER JOIN dbo.b_size c ON c.id=a.size_id
WHERE ISNULL(a.k_nums,0)!=0 OR ISNULL(a.retail_nums,0)!=0
GROUP BY b.depotid,b.s_name,a.clothing_id,a.style_id,a.color_id,a.size_id,b.id,c.showorder");
            }
            // Depots reach a settlement party through b_depot.merchant_id. A depot whose
            // merchant_id has no b_merchant row falls out of the inner join, and its sales and
            // stock are left out of this grouping.
            if (p.Get("filter_show").Value == "按结算方")
            {
                s.AppendLine(@"--按结算方汇总销售和库存
SELECT mer.merchantid,mer.s_name as merchant_name,a.clothing_id,a.style_id,a.color_id,a.size_id,c.showorder AS size_order,SUM(a.k_nums) AS k_nums,SUM(ISNULL(a.retail_nums,0)) AS retail_nums
INTO @@temptable
FROM #temp1 a
INNER JOIN dbo.b_depot b ON b.id = a.depot_id
INNER JOIN dbo.b_merchant mer ON b.merchant_id = mer.id
INNER JOIN dbo.b_size c ON c.id=a.size_id
WHERE ISNULL(a.k_nums,0)!=0 OR ISNULL(a.retail_nums,0)!=0
GROUP BY mer.merchantid,mer.s_name,a.clothing_id,a.style_id,a.color_id,a.size_id,b.id,c.showorder");
            }
            // HAVING is appended directly after whichever GROUP BY was just added, so it filters
            // that grouping. Groups whose summed sales are zero are dropped, which removes items
            // that have stock but no sales in the period.
            if (p.Get("filter_no_retail").ToBool())
            {
                s.AppendLine(@"HAVING SUM(ISNULL(a.retail_nums,0))!=0");
            }

            // Only the two dates are bound. They set the sales range and, when filter_enddate_kc
            // is set, the cut-off for stock records and transit.
            s.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
            });
            // This is the table created by SELECT ... INTO @@temptable above. Callers hand this
            // name to QueryData_Column and to the pivot methods as temp1.
            return s.TableName;
        }

        /// <summary>
        /// Column stage: reads the aggregated table temp1 and gives each distinct label a column
        /// key 'size1', 'size2' and so on. The keys are stored in the returned table as sizegroup,
        /// next to the label in st_area and its area_order. filter_show must be the value used in
        /// QueryData_Rises_Main, because each branch reads the label column that the matching
        /// branch created there.
        /// </summary>
        public string QueryData_Column(DbReport db, CloudParamEntity p, string temp1)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // Blank or null areas are merged under '未知区域'. area_order is 0 for named areas and
            // 9999 for that merged label, and row_number sorts only by that key, so the merged
            // label gets the highest number. Example: areas A, B and a blank give area_order 0, 0
            // and 9999. A and B receive size1 and size2 in whatever order the server returns them,
            // and the blank group receives size3.
            if (p.Get("filter_show").Value == "按区")
            {
                // row_number is evaluated after GROUP BY, so it numbers labels rather than the
                // underlying rows. Rows with both figures zero are filtered out before grouping,
                // so they cannot create a column of their own.
                s.AppendLine(@"SELECT CASE when ISNULL(a.st_area,'')='' then 9999 else 0 end as area_order,
CASE when ISNULL(a.st_area,'')='' then '未知区域' else a.st_area end as st_area,
'size' + cast(row_number() over(order by CASE when ISNULL(a.st_area,'')='' then 9999 else 0 end) AS varchar(10)) as sizegroup
INTO @@temptable
FROM " + temp1 + @" a
where isnull(a.k_nums,0)!=0 or isnull(retail_nums,0)!=0
GROUP BY CASE when ISNULL(a.st_area,'')='' then 9999 else 0 END,CASE when ISNULL(a.st_area,'')='' then '未知区域' else a.st_area END
ORDER BY area_order;");
            }

            // Shop names are written to a column that is still named st_area, so the pivot can
            // join on b.st_area whatever filter_show is. Blank names become '未知店铺' and take the
            // last number.
            if (p.Get("filter_show").Value == "按店")
            {
                s.AppendLine(@"SELECT CASE when ISNULL(a.depot_name,'')='' then 9999 else 0 end as area_order,
CASE when ISNULL(a.depot_name,'')='' then '未知店铺' else a.depot_name end as st_area,
'size' + cast(row_number() over(order by CASE when ISNULL(a.depot_name,'')='' then 9999 else 0 end) AS varchar(10)) as sizegroup
INTO @@temptable
FROM " + temp1 + @" a
where isnull(a.k_nums,0)!=0 or isnull(retail_nums,0)!=0
GROUP BY CASE when ISNULL(a.depot_name,'')='' then 9999 else 0 END,CASE when ISNULL(a.depot_name,'')='' then '未知店铺' else a.depot_name END
ORDER BY area_order;");
            }

            // Settlement-party names are handled the same way, with '未知结算方' standing for blank
            // names and sorted last.
            if (p.Get("filter_show").Value == "按结算方")
            {
                s.AppendLine(@"SELECT CASE when ISNULL(a.merchant_name,'')='' then 9999 else 0 end as area_order,
CASE when ISNULL(a.merchant_name,'')='' then '未知结算方' else a.merchant_name end as st_area,
'size' + cast(row_number() over(order by CASE when ISNULL(a.merchant_name,'')='' then 9999 else 0 end) AS varchar(10)) as sizegroup
INTO @@temptable
FROM " + temp1 + @" a
where isnull(a.k_nums,0)!=0 or isnull(retail_nums,0)!=0
GROUP BY CASE when ISNULL(a.merchant_name,'')='' then 9999 else 0 END,CASE when ISNULL(a.merchant_name,'')='' then '未知结算方' else a.merchant_name END
ORDER BY area_order;");
            }

            // There is nothing to bind, because temp1 is spliced into the SQL text rather than
            // passed as a parameter.
            s.Execute(new { });

            // This is the name of the label table. The pivot methods read it as temp2, and
            // QueryData_ColumnNumber reads N from it.
            return s.TableName;
        }


        /// <summary>
        /// Returns N, the highest sizegroup number in temp2. The pivot methods need this value as
        /// number so they can write one stock/retail column pair per label.
        /// </summary>
        public int QueryData_ColumnNumber(DbReport db, string temp2)
        {
            // RIGHT(sizegroup, len - 4) strips the four-letter 'size' prefix: 'size12' has length
            // 6, so RIGHT keeps '12' and the CAST gives 12. Ordering by the integer rather than
            // the text keeps size10 above size9, which a string sort would reverse. Because
            // row_number counts from 1 without gaps, the top value equals the number of labels.
            string sql = @"
SELECT TOP 1 CAST(RIGHT(sizegroup,len(sizegroup)-4) AS INT) AS number
FROM " + temp2 + @"
ORDER BY CAST(RIGHT(sizegroup,LEN(sizegroup)-4) AS INT) DESC";

            // Reads the one column of the single returned row as an int.
            return db.QueryItem(sql, new { }).GetInt32("number");
        }


        /// <summary>
        /// Returns every row of the given table as it stands. With the table from QueryData_Column,
        /// that is one row per label holding area_order, st_area and sizegroup, which links each
        /// column number back to its label.
        /// </summary>
        public DbArray QuerySizeGroup(DbReport db, string temp1, CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT * FROM " + temp1);

            return db.Query(sb.ToString(), new { });
        }


        /// <summary>
        /// Pivot stage, area-only form: joins temp1 to the label table temp2 through the area label
        /// whatever filter_show says, and pivots stock and sales into number column pairs. It then
        /// adds per-item head-warehouse stock and the last sell, retail and move dates, and writes
        /// one line per clothing item into the returned table. number must be the value
        /// QueryData_ColumnNumber returned for the same temp2.
        /// </summary>
        public string QueryData_Rises_Pivot(DbReport db, string temp1,string temp2, int number, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // #getdpt is read only by the head-warehouse stock query. #dpt restricts the retail
            // and move dates, and #sty restricts each of the helper queries below.
            s.AddPowerGetdpt(p);
            s.AddPowerDepot(p);
            s.AddPowerStyle(p);

            // The CASE repeats the one in QueryData_Column, so a blank area in temp1 finds the
            // '未知区域' row of temp2. A row whose label has no match in temp2 drops out of the pivot.
            s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,k_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.st_area,'')='' then '未知区域' else a.st_area end
)
SELECT clothing_id,style_id,color_id,size_id");
            // Adds one output column per label, renaming the pivoted sizeN to stockN. For number 3
            // this appends ',size1 AS stock1', ',size2 AS stock2' and ',size3 AS stock3'. This
            // loop and the IN list below must cover the same 1..number range, or the SELECT names
            // a column that the PIVOT never creates.
            for (int i = 1; i <= number; i++)
            {
                s.AppendLine(",size"+i+" AS stock"+i);
            }
            // PIVOT groups by every column of sub except k_nums and sizegroup, that is
            // clothing_id, style_id, color_id and size_id. It sums k_nums into the column named by
            // each row's sizegroup, so rows from several depots of one area add up in that area's
            // column.
            s.AppendLine(@"
INTO #temp_pivot1
FROM sub a
PIVOT(SUM(k_nums) FOR sizegroup IN (");
            // Writes 'size1' and then ',size2' and so on, so the list has no leading comma. number
            // must be at least 1 for the IN list to contain an entry.
            for (int i = 1; i <= number; i++)
            {
                if(i==1)
                {
                    s.AppendLine("size" + i);
                }else{
                    s.AppendLine(",size" + i);
                }
            }
            // t1 is the alias that PIVOT requires. #temp_pivot1 holds null in every cell where an
            // item has no row for that label.
            s.AppendLine(")) AS t1;");

            // The same pivot is run over retail_nums into retail1..retailN in #temp_pivot2. Both
            // pivots read identical sub rows, so each clothing item appears in both tables.
            s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,a.retail_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.st_area,'')='' then '未知区域' else a.st_area end
)
SELECT clothing_id,style_id, color_id, size_id");
            for (int i = 1; i <= number; i++)
            {
                s.AppendLine(",size" + i + " AS retail" + i);
            }
            s.AppendLine(@"
INTO #temp_pivot2
FROM sub a
PIVOT(SUM(retail_nums) FOR sizegroup IN (");
            for (int i = 1; i <= number; i++)
            {
                if(i==1)
                {
                    s.AppendLine("size" + i);
                }else{
                    s.AppendLine(",size" + i);
                }
            }
            s.AppendLine(")) AS t1;");


            // Head-warehouse stock per item: only depots of d_type 0 or 1 that are also in
            // #getdpt, summed into zc_knums. With filter_zt "False" only k_num counts; otherwise
            // zt_num is added, matching the shop-stock choice in QueryData_Rises_Main. Zero
            // balances are skipped, so an item with no warehouse stock has no row here and gets a
            // null zc_knums through the later LEFT JOIN.
            if (p.Get("filter_zt").Value == "False")
            {
                s.AppendLine(@"--总仓(收货地)目前库存
if object_id('tempdb.dbo.#temp_zc_kums')<>0 drop table #temp_zc_kums;
SELECT a.clothing_id,sum(ISNULL(a.k_num,0)) AS zc_knums
INTO #temp_zc_kums
FROM dbo.b_stock a(nolock)
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_clothing c on a.clothing_id = c.id
INNER JOIN #getdpt t1 on a.depot_id = t1.id
INNER JOIN #sty t2 on c.style_id = t2.id
WHERE (b.d_type=0 or b.d_type=1) AND isnull(k_num,0)!=0
GROUP BY a.clothing_id");
            }
            else
            {
                s.AppendLine(@"--总仓(收货地)目前库存
if object_id('tempdb.dbo.#temp_zc_kums')<>0 drop table #temp_zc_kums;
SELECT a.clothing_id,sum(ISNULL(a.k_num,0)+ISNULL(a.zt_num,0)) AS zc_knums
INTO #temp_zc_kums
FROM dbo.b_stock a(nolock)
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_clothing c on a.clothing_id = c.id
INNER JOIN #getdpt t1 on a.depot_id = t1.id
INNER JOIN #sty t2 on c.style_id = t2.id
WHERE (b.d_type=0 or b.d_type=1) AND isnull(k_num,0)+isnull(zt_num,0)!=0
GROUP BY a.clothing_id");
            }

            // First and last sell dates per item, taken from every u_sell header whose lines
            // belong to a style in #sty. No date, depot or confirmation condition applies here,
            // and the final select uses only last_sell_date.
            s.AppendLine(@"IF object_id('tempdb.dbo.#temp_last_sell')<>0 drop table #temp_last_sell;
SELECT b.clothing_id,MIN(sure_date) AS first_sell_date,MAX(sure_date) AS last_sell_date
INTO #temp_last_sell
FROM dbo.u_sell a
INNER JOIN dbo.u_sellsub b ON a.id=b.code 
INNER JOIN dbo.b_clothing c ON c.id=b.clothing_id
INNER JOIN #sty t1 ON t1.id=c.style_id
GROUP by b.clothing_id");
            // CONVERT with style 126 gives 'yyyy-mm-ddThh:mi:ss.mmm', and CHAR(10) keeps only the
            // 'yyyy-mm-dd' part, so the range is tested on date text. When the bounds are passed
            // as yyyy-mm-dd strings, a retail confirmed late on the end day still falls inside.
            // Only confirmed headers from depots in #dpt count.
            s.AppendLine(@"if object_id('tempdb.dbo.#temp_last_retail')<>0 drop table #temp_last_retail;
SELECT b.clothing_id,MIN(sure_date) AS first_retail_date,MAX(sure_date) AS last_retail_date
INTO #temp_last_retail
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c ON c.id=b.clothing_id
INNER JOIN #sty t1 ON t1.id=c.style_id
INNER JOIN #dpt t2 ON t2.id=a.depot_id
WHERE ISNULL(a.sure, 0) > 0 AND CONVERT(CHAR(10), sure_date, 126) BETWEEN @filter_begdate AND @filter_enddate
GROUP by b.clothing_id");
            // Latest confirmed movement per item. The inner queries take the newest sure_date from
            // u_msell and from u_move separately, for headers whose setdepot_id is in #dpt. The
            // outer MAX over the UNION ALL then picks the later of the two: day 10 from one source
            // and day 20 from the other give day 20. An item found in only one source keeps that
            // date.
            s.AppendLine(@"if object_id('tempdb.dbo.#temp_last_move')<>0 drop table #temp_last_move;
SELECT t.clothing_id,MAX(t.last_move_date) AS last_move_date
INTO #temp_last_move
FROM   ( SELECT    b.clothing_id ,
                MAX(a.sure_date) AS last_move_date
      FROM      dbo.u_msell a
                INNER JOIN dbo.u_msellsub b ON a.id = b.code
                INNER JOIN dbo.b_clothing c ON c.id=b.clothing_id
                INNER JOIN #dpt t1 ON a.setdepot_id = t1.id
                INNER JOIN #sty t2 ON c.style_id = t2.id
      WHERE ISNULL(a.sure, 0) > 0
      GROUP BY  b.clothing_id
      UNION ALL
      SELECT    b.clothing_id ,
                MAX(a.sure_date) AS last_move_date
      FROM      dbo.u_move a
                INNER JOIN dbo.u_movesub b ON a.id = b.code
                INNER JOIN dbo.b_clothing c ON c.id = b.clothing_id
                INNER JOIN #dpt t1 ON a.setdepot_id = t1.id
                INNER JOIN #sty t2 ON c.style_id = t2.id
      WHERE     ISNULL(a.sure, 0) > 0
      GROUP BY  b.clothing_id
    ) t
GROUP BY t.clothing_id;");

            // #temp_main condenses both pivots into one row per clothing_id. The literal opens
            // sum(isnull(stock1,0) and the loop from 2 appends the remaining terms, so for number
            // 3 stock_total is sum(isnull(stock1,0)+ isnull(stock2, 0)+ isnull(stock3, 0)). The
            // isnull matters because a single null term would make the whole row's addition null,
            // and that row would then add nothing to the total.
            s.AppendLine(@"
if object_id('tempdb.dbo.#temp_main')<>0 drop table #temp_main;
with sub as 
(
	select clothing_id,sum(isnull(stock1,0)");
            // Starts at 2 because stock1 is already written in the literal above. With number 1
            // the loop adds nothing and the total is the stock1 column alone.
            for (int i = 2; i <= number; i++)
            {
                s.AppendLine("+ isnull(stock" + i + ", 0)");
            }
            s.AppendLine(") AS stock_total");
            // Per-label sums follow. Grouping by clothing_id folds the style, colour and size keys
            // the pivot kept; for one clothing_id these are a single combination, since each comes
            // from that item's b_clothing row.
            for (int i = 1; i <= number; i++)
            {
                s.AppendLine(",sum(isnull(stock"+i+",0)) as stock"+i);
            }
            // sub2 builds retail_total and retail1..retailN from #temp_pivot2 in exactly the same
            // way.
            s.AppendLine(@"from #temp_pivot1 group by clothing_id
),sub2 as 
(
	select clothing_id,sum(isnull(retail1,0)");
            for (int i = 2; i <= number; i++)
            {
                s.AppendLine("+ isnull(retail" + i + ", 0)");
            }
            s.AppendLine(") AS retail_total");
            for (int i = 1; i <= number; i++)
            {
                s.AppendLine(",sum(isnull(retail"+i+",0)) as retail"+i);
            }
            s.AppendLine(@"from #temp_pivot2 group by clothing_id
)
select a.clothing_id,sum(retail_total) as retail_total,sum(stock_total) as stock_total");
            // The inner join on clothing_id keeps items present in both pivots, and here both come
            // from the same sub rows. The outer sums each run over one row per side, so they only
            // carry the values through into #temp_main.
            for (int i = 1; i <= number; i++)
            {
                // Stock and retail columns are written in pairs, stock1, retail1, stock2, retail2
                // and so on, which fixes the column order of the result table.
                s.AppendLine(",sum(a.stock"+i+") AS stock"+i+",sum(b.retail"+i+") AS retail"+i);
            }
            s.AppendLine(@"INTO #temp_main
from sub a
inner join sub2 b on a.clothing_id=b.clothing_id
group by a.clothing_id");
            // Final rows, one per clothing item. xuhao numbers them in styleid, colorid, sizeid
            // and showorder order. Every total or cell that is zero or null is turned into null,
            // so empty cells come out blank rather than 0.
            s.AppendLine(@"
SELECT row_number() over(order by c.styleid,d.colorid,e.sizeid,e.showorder) as xuhao,a.clothing_id,case when isnull(retail_total,0)=0 then null else retail_total end as retail_total,case when isnull(stock_total,0)=0 then null else stock_total end as stock_total");
            for (int i = 1; i <= number; i++)
            {
                s.AppendLine(",case when isnull(a.stock"+i+",0)=0 then null else a.stock"+i+" end AS stock"+i+",case when isnull(a.retail"+i+",0)=0 then null else a.retail"+i+" end AS retail"+i);
            }
            // Style attributes and prices come from b_style. The four helper columns are null
            // wherever the item has no row in the matching temp table.
            s.AppendLine(@",c.styleid,c.s_name as style_name,d.colorid,d.colorname as color_name,e.sizeid,e.showorder,c.st_bd,c.st_dl,c.st_xl,c.st_type,c.st_sex,c.st_dh_date,st_selltype,
       f.zc_knums,g.last_sell_date,h.last_retail_date,i.last_move_date,c.j_price,c.x_price");
            
            // The LEFT JOINs keep items that lack warehouse stock or any of the dates. The inner
            // joins to b_style, b_color and b_size drop an item whose style, colour or size row is
            // missing.
            s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
INNER JOIN dbo.b_color d on b.color_id=d.id
INNER JOIN dbo.b_size e on b.size_id=e.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
ORDER by c.styleid,d.colorid,e.sizeid,e.showorder");

            // The dates are bound again because this batch's retail-date query uses them.
            s.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
            });
            return s.TableName;
        }

        /// <summary>
        /// Pivot stage with a choice of label and of summary level. The pivot joins on the label
        /// column that filter_show selects, and filter_summary decides whether the output stays one
        /// line per clothing item or is summed per style, colour, brand or another b_style
        /// attribute. Arguments and preconditions are as for QueryData_Rises_Pivot.
        /// </summary>
        public string QueryData_Rises_Pivot1(DbReport db, string temp1, string temp2,int number, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            s.AddPowerGetdpt(p);
            s.AddPowerDepot(p);
            s.AddPowerStyle(p);

            // Area labels: the join repeats the CASE from QueryData_Column, so blank areas meet
            // the '未知区域' row.
            if (p.Get("filter_show").Value == "按区")
            {
                s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,k_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.st_area,'')='' then '未知区域' else a.st_area end
)
SELECT clothing_id,style_id,color_id,size_id");
            }
            // Shop labels: depot_name in temp1 is compared with temp2.st_area, where
            // QueryData_Column stored the shop names. Blank names are written as '未知店铺', just as
            // they were there.
            if (p.Get("filter_show").Value == "按店")
            {
                s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,k_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.depot_name,'')='' then '未知店铺' else a.depot_name end
)
SELECT clothing_id,style_id,color_id,size_id");
            }

            // Settlement-party labels: merchant_name in temp1 is compared with temp2.st_area.
            if (p.Get("filter_show").Value == "按结算方")
            {
                s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,k_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.merchant_name,'')='' then '未知区域' else a.merchant_name end
)
SELECT clothing_id,style_id,color_id,size_id");
            }
            
            // One of the three headers above must have been appended for these column lines to
            // follow a SELECT. From here the stock pivot is the same as in QueryData_Rises_Pivot.
            for (int i = 1; i <= number; i++)
            {
                s.AppendLine(",size" + i + " AS stock" + i);
            }
            s.AppendLine(@"
INTO #temp_pivot1
FROM sub a
PIVOT(SUM(k_nums) FOR sizegroup IN (");
            for (int i = 1; i <= number; i++)
            {
                if (i == 1)
                {
                    s.AppendLine("size" + i);
                }
                else
                {
                    s.AppendLine(",size" + i);
                }
            }
            s.AppendLine(")) AS t1;");

            // The retail pivot chooses its label column by filter_show again, so both pivots join
            // on the same temp1 column.
            if (p.Get("filter_show").Value == "按区")
            {
                s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,a.retail_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.st_area,'')='' then '未知区域' else a.st_area end
)
SELECT clothing_id,style_id, color_id, size_id");
            }
            if (p.Get("filter_show").Value == "按店")
            {
                s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,a.retail_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.depot_name,'')='' then '未知区域' else a.depot_name end
)
SELECT clothing_id,style_id, color_id, size_id");
            }
            if (p.Get("filter_show").Value == "按结算方")
            {
                s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,a.retail_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.merchant_name,'')='' then '未知区域' else a.merchant_name end
)
SELECT clothing_id,style_id, color_id, size_id");
            }

            // Same numbering as the stock columns: for number 2 this appends ',size1 AS retail1'
            // and ',size2 AS retail2'.
            for (int i = 1; i <= number; i++)
            {
                s.AppendLine(",size" + i + " AS retail" + i);
            }
            s.AppendLine(@"
INTO #temp_pivot2
FROM sub a
PIVOT(SUM(retail_nums) FOR sizegroup IN (");
            for (int i = 1; i <= number; i++)
            {
                if (i == 1)
                {
                    s.AppendLine("size" + i);
                }
                else
                {
                    s.AppendLine(",size" + i);
                }
            }
            s.AppendLine(")) AS t1;");

            
            // Head-warehouse stock is built as in QueryData_Rises_Pivot, with zero balances
            // excluded, so the summary branches below sum zc_knums only over items that have a
            // non-zero warehouse row.
            if (p.Get("filter_zt").Value == "False")
            {
                s.AppendLine(@"--总仓(收货地)目前库存
if object_id('tempdb.dbo.#temp_zc_kums')<>0 drop table #temp_zc_kums;
SELECT a.clothing_id,sum(ISNULL(a.k_num,0)) AS zc_knums
INTO #temp_zc_kums
FROM dbo.b_stock a(nolock)
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_clothing c on a.clothing_id = c.id
INNER JOIN #getdpt t1 on a.depot_id = t1.id
INNER JOIN #sty t2 on c.style_id = t2.id
WHERE (b.d_type=0 or b.d_type=1) AND isnull(k_num,0)!=0
GROUP BY a.clothing_id");
            }
            else
            {
                s.AppendLine(@"--总仓(收货地)目前库存
if object_id('tempdb.dbo.#temp_zc_kums')<>0 drop table #temp_zc_kums;
SELECT a.clothing_id,sum(ISNULL(a.k_num,0)+ISNULL(a.zt_num,0)) AS zc_knums
INTO #temp_zc_kums
FROM dbo.b_stock a(nolock)
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_clothing c on a.clothing_id = c.id
INNER JOIN #getdpt t1 on a.depot_id = t1.id
INNER JOIN #sty t2 on c.style_id = t2.id
WHERE (b.d_type=0 or b.d_type=1) AND isnull(k_num,0)+isnull(zt_num,0)!=0
GROUP BY a.clothing_id");
            }
            // The sell, retail and move date tables are built exactly as in QueryData_Rises_Pivot.
            // They depend only on #sty, #dpt and the two dates, not on the label choice.
            s.AppendLine(@"IF object_id('tempdb.dbo.#temp_last_sell')<>0 drop table #temp_last_sell;
SELECT b.clothing_id,MIN(sure_date) AS first_sell_date,MAX(sure_date) AS last_sell_date
INTO #temp_last_sell
FROM dbo.u_sell a
INNER JOIN dbo.u_sellsub b ON a.id=b.code 
INNER JOIN dbo.b_clothing c ON c.id=b.clothing_id
INNER JOIN #sty t1 ON t1.id=c.style_id
GROUP by b.clothing_id");
            s.AppendLine(@"if object_id('tempdb.dbo.#temp_last_retail')<>0 drop table #temp_last_retail;
SELECT b.clothing_id,MIN(sure_date) AS first_retail_date,MAX(sure_date) AS last_retail_date
INTO #temp_last_retail
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c ON c.id=b.clothing_id
INNER JOIN #sty t1 ON t1.id=c.style_id
INNER JOIN #dpt t2 ON t2.id=a.depot_id
WHERE ISNULL(a.sure, 0) > 0 AND CONVERT(CHAR(10), sure_date, 126) BETWEEN @filter_begdate AND @filter_enddate
GROUP by b.clothing_id");
            s.AppendLine(@"if object_id('tempdb.dbo.#temp_last_move')<>0 drop table #temp_last_move;
SELECT t.clothing_id,MAX(t.last_move_date) AS last_move_date
INTO #temp_last_move
FROM   ( SELECT    b.clothing_id ,
                MAX(a.sure_date) AS last_move_date
      FROM      dbo.u_msell a
                INNER JOIN dbo.u_msellsub b ON a.id = b.code
                INNER JOIN dbo.b_clothing c ON c.id=b.clothing_id
                INNER JOIN #dpt t1 ON a.setdepot_id = t1.id
                INNER JOIN #sty t2 ON c.style_id = t2.id
      WHERE ISNULL(a.sure, 0) > 0
      GROUP BY  b.clothing_id
      UNION ALL
      SELECT    b.clothing_id ,
                MAX(a.sure_date) AS last_move_date
      FROM      dbo.u_move a
                INNER JOIN dbo.u_movesub b ON a.id = b.code
                INNER JOIN dbo.b_clothing c ON c.id = b.clothing_id
                INNER JOIN #dpt t1 ON a.setdepot_id = t1.id
                INNER JOIN #sty t2 ON c.style_id = t2.id
      WHERE     ISNULL(a.sure, 0) > 0
      GROUP BY  b.clothing_id
    ) t
GROUP BY t.clothing_id;");

            // #temp_main is assembled as in QueryData_Rises_Pivot: one row per clothing_id with
            // both totals and the per-label cells.
            s.AppendLine(@"
if object_id('tempdb.dbo.#temp_main')<>0 drop table #temp_main;
with sub as 
(
	select clothing_id,sum(isnull(stock1,0)");
            for (int i = 2; i <= number; i++)
            {
                s.AppendLine("+ isnull(stock" + i + ", 0)");
            }
            s.AppendLine(") AS stock_total");
            for (int i = 1; i <= number; i++)
            {
                s.AppendLine(",sum(isnull(stock"+i+",0)) as stock"+i);
            }
            s.AppendLine(@"from #temp_pivot1 group by clothing_id
),sub2 as 
(
	select clothing_id,sum(isnull(retail1,0)");
            for (int i = 2; i <= number; i++)
            {
                s.AppendLine("+ isnull(retail" + i + ", 0)");
            }
            s.AppendLine(") AS retail_total");
            for (int i = 1; i <= number; i++)
            {
                s.AppendLine(",sum(isnull(retail"+i+",0)) as retail"+i);
            }
            s.AppendLine(@"from #temp_pivot2 group by clothing_id
)
select a.clothing_id,sum(retail_total) as retail_total,sum(stock_total) as stock_total");
            for (int i = 1; i <= number; i++)
            {
                s.AppendLine(",sum(a.stock"+i+") AS stock"+i+",sum(b.retail"+i+") AS retail"+i);
            }
            s.AppendLine(@"INTO #temp_main
from sub a
inner join sub2 b on a.clothing_id=b.clothing_id
group by a.clothing_id");

            // Each filter_summary value matches at most one of the branches below, and only that
            // branch appends the final SELECT ... INTO. In the grouped branches every cell is
            // SUM(case ... then null ...): zeros become nulls before summing, and a SUM over nulls
            // alone is null. A group whose cells are all zero therefore shows empty, while cells
            // of 0 and 5 give 5.
            if (p.Get("filter_summary").Value == "按款式查")
            {
                // Per style: xuhao is assigned in c.styleid order, matching the ORDER BY at the
                // end of this branch.
                s.AppendLine(@"
SELECT row_number() over(order by c.styleid) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock"+i+",0)=0 then null else a.stock"+i+" end) AS stock"+i+",SUM(case when isnull(a.retail"+i+",0)=0 then null else a.retail"+i+" end) AS retail"+i);
                }
                // zc_knums adds up the warehouse stock of the style's items, counting each item
                // once because #temp_zc_kums holds one row per clothing_id. The three dates take
                // the latest value among those items.
                s.AppendLine(@",c.styleid,c.s_name as style_name,
                              --d.colorid,d.colorname as color_name,e.sizeid,e.showorder,
                              c.st_bd,c.st_dl,c.st_xl,c.st_type,c.st_sex,c.st_dh_date,st_selltype,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");
            
                // Every grouped column of c comes from the same b_style row, so each style gives
                // one row. Colour and size are not joined, so items of every colour and size fold
                // together.
                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
--INNER JOIN dbo.b_color d on b.color_id=d.id
--INNER JOIN dbo.b_size e on b.size_id=e.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.styleid,c.s_name,c.st_bd,c.st_dl,c.st_xl,c.st_type,c.st_sex,c.st_dh_date,c.st_selltype,c.j_price,c.x_price
ORDER by c.styleid");
            }

            // Per style and colour: b_color is joined to add colorid and colorname to the
            // grouping, so each colour of a style gets its own row. The rows are ordered by
            // styleid and then colorid.
            if (p.Get("filter_summary").Value == "按款式+颜色查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.styleid) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.styleid,c.s_name as style_name,
                              d.colorid,d.colorname as color_name,--e.sizeid,e.showorder,
                              c.st_bd,c.st_dl,c.st_xl,c.st_type,c.st_sex,c.st_dh_date,st_selltype,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");
            
                // The size join stays out, so items of every size within one style and colour add
                // up into a single row.
                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
INNER JOIN dbo.b_color d on b.color_id=d.id
--INNER JOIN dbo.b_size e on b.size_id=e.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.styleid,c.s_name,d.colorid,d.colorname,c.st_bd,c.st_dl,c.st_xl,c.st_type,c.st_sex,c.st_dh_date,c.st_selltype,
       c.j_price,c.x_price
ORDER by c.styleid,d.colorid");
            }

            // Detail level: there is no GROUP BY, so the output has one row per clothing item, the
            // same shape QueryData_Rises_Pivot produces. The nulling is applied per cell, without
            // SUM.
            if (p.Get("filter_summary").Value == "按明细查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.styleid,d.colorid,e.showorder) as xuhao,a.clothing_id,case when isnull(retail_total,0)=0 then null else retail_total end as retail_total,case when isnull(stock_total,0)=0 then null else stock_total end as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",case when isnull(a.stock"+i+",0)=0 then null else a.stock"+i+" end AS stock"+i+",case when isnull(a.retail"+i+",0)=0 then null else a.retail"+i+" end AS retail"+i);
                }
                s.AppendLine(@",c.styleid,c.s_name as style_name,d.colorid,d.colorname as color_name,e.sizeid,e.showorder,c.st_bd,c.st_dl,c.st_xl,c.st_type,c.st_sex,c.st_dh_date,st_selltype,
       f.zc_knums,g.last_sell_date,h.last_retail_date,i.last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
INNER JOIN dbo.b_color d on b.color_id=d.id
INNER JOIN dbo.b_size e on b.size_id=e.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
ORDER by c.styleid,d.colorid,e.sizeid,e.showorder");
            }
            // Per c.st_dl. The GROUP BY also holds st_dh_date, st_selltype, j_price and x_price,
            // so one st_dl value gives a separate row for each combination of those style values
            // among its items. For example, two styles in the same st_dl with x_price 99 and 129
            // give two rows.
            if (p.Get("filter_summary").Value == "按大类查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_dl) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock"+i+",0)=0 then null else a.stock"+i+" end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_dl,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_dl,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
            }
            // Two filter_summary values share this branch and produce the same grouping, by
            // c.st_xl together with the same four extra style columns.
            if (p.Get("filter_summary").Value == "按小类查" || p.Get("filter_summary").Value == "按小类+现价查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_xl) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock"+i+",0)=0 then null else a.stock"+i+" end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_xl,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_xl,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
            }

            // Per brand: b_looksub is joined on c.brand_id and d.name becomes the key. A style
            // whose brand_id has no b_looksub row is dropped by the inner join.
            if (p.Get("filter_summary").Value == "按品牌查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by d.name) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",d.name as brand_name,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
INNER JOIN dbo.b_looksub d on c.brand_id=d.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY d.name,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
            }
            // Per c.st_year, split further by the four extra GROUP BY columns, as in the st_dl
            // branch.
            if (p.Get("filter_summary").Value == "按年份查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_year) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock"+i+",0)=0 then null else a.stock"+i+" end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_year,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_year,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
            }
            // Per c.st_month, with the same four extra grouping columns.
            if (p.Get("filter_summary").Value == "按季节查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_month) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock"+i+",0)=0 then null else a.stock"+i+" end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_month,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_month,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
            }
            // Per c.st_xz, with the same four extra grouping columns.
            if (p.Get("filter_summary").Value == "按类型查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_xz) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock"+i+",0)=0 then null else a.stock"+i+" end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_xz,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_xz,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
            }
            // Per c.st_cloth, with the same four extra grouping columns.
            if (p.Get("filter_summary").Value == "按布种查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_cloth) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock"+i+",0)=0 then null else a.stock"+i+" end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_cloth,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_cloth,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
            }
            // Per c.st_sex. Here st_selltype is listed before st_dh_date in the GROUP BY, which
            // does not change the groups.
            if (p.Get("filter_summary").Value == "按性别查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_sex) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock"+i+",0)=0 then null else a.stock"+i+" end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_sex,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_sex,c.st_selltype,c.st_dh_date,c.j_price,c.x_price");
            }
            // Per c.st_type, with the same four extra grouping columns.
            if (p.Get("filter_summary").Value == "按系列查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_type) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_type,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_type,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
            }
            // Per b.clothingid, the code column of b_clothing, with rows numbered in that code's
            // order. Items sharing a code add up into one row.
            if (p.Get("filter_summary").Value == "按款号查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by b.clothingid) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock"+i+",0)=0 then null else a.stock"+i+" end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",b.clothingid,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY b.clothingid,c.st_selltype,c.st_dh_date,c.j_price,c.x_price");
            }
            // Per c.st_bd, with the same four extra grouping columns.
            if (p.Get("filter_summary").Value == "按波段查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_bd) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock"+i+",0)=0 then null else a.stock"+i+" end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_bd,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_bd,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
            }
            // Per c.st_selltype. Because it is already the key, it appears only once in the select
            // list and the GROUP BY.
            if (p.Get("filter_summary").Value == "按销售类型查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_selltype) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock"+i+",0)=0 then null else a.stock"+i+" end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_selltype,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_selltype,c.st_dh_date,c.j_price,c.x_price");
            }


            // Bound for the retail-date query. If filter_summary matches none of the branches, the
            // helper tables are still built but no SELECT ... INTO is appended.
            s.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
            });
            return s.TableName;
        }

        /// <summary>
        /// Same stages as QueryData_Rises_Pivot1, with differences in the output. #temp_zc_kums
        /// keeps zero balances, and the per-style summary starts from that warehouse table instead
        /// of #temp_main. The category branches neither select nor group by st_selltype, so each of
        /// their groups splits only by st_dh_date and the two prices.
        /// </summary>
        public string QueryData_Rises_Pivot2(DbReport db, string temp1, string temp2, int number, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            s.AddPowerGetdpt(p);
            s.AddPowerDepot(p);
            s.AddPowerStyle(p);

            // Label selection for the stock pivot, the same as in QueryData_Rises_Pivot1.
            if (p.Get("filter_show").Value == "按区")
            {
                s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,k_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.st_area,'')='' then '未知区域' else a.st_area end
)
SELECT clothing_id,style_id,color_id,size_id");
            }
            if (p.Get("filter_show").Value == "按店")
            {
                s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,k_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.depot_name,'')='' then '未知店铺' else a.depot_name end
)
SELECT clothing_id,style_id,color_id,size_id");
            }
            if (p.Get("filter_show").Value == "按结算方")
            {
                s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,k_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.merchant_name,'')='' then '未知区域' else a.merchant_name end
)
SELECT clothing_id,style_id,color_id,size_id");
            }

            // For number 2, this loop writes ',size1 AS stock1' and ',size2 AS stock2', and the IN
            // list below reads 'size1' and ',size2'.
            for (int i = 1; i <= number; i++)
            {
                s.AppendLine(",size" + i + " AS stock" + i);
            }
            s.AppendLine(@"
INTO #temp_pivot1
FROM sub a
PIVOT(SUM(k_nums) FOR sizegroup IN (");
            for (int i = 1; i <= number; i++)
            {
                if (i == 1)
                {
                    s.AppendLine("size" + i);
                }
                else
                {
                    s.AppendLine(",size" + i);
                }
            }
            s.AppendLine(")) AS t1;");

            // The retail pivot picks the same temp1 label column as the stock pivot, according to
            // filter_show.
            if (p.Get("filter_show").Value == "按区")
            {
                s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,a.retail_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.st_area,'')='' then '未知区域' else a.st_area end
)
SELECT clothing_id,style_id, color_id, size_id");
            }
            if (p.Get("filter_show").Value == "按店")
            {
                s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,a.retail_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.depot_name,'')='' then '未知区域' else a.depot_name end
)
SELECT clothing_id,style_id, color_id, size_id");
            }
            if (p.Get("filter_show").Value == "按结算方")
            {
                s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,a.retail_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.merchant_name,'')='' then '未知区域' else a.merchant_name end
)
SELECT clothing_id,style_id, color_id, size_id");
            }

            for (int i = 1; i <= number; i++)
            {
                s.AppendLine(",size" + i + " AS retail" + i);
            }
            s.AppendLine(@"
INTO #temp_pivot2
FROM sub a
PIVOT(SUM(retail_nums) FOR sizegroup IN (");
            for (int i = 1; i <= number; i++)
            {
                if (i == 1)
                {
                    s.AppendLine("size" + i);
                }
                else
                {
                    s.AppendLine(",size" + i);
                }
            }
            s.AppendLine(")) AS t1;");


            // The non-zero condition is commented out in both variants, so every item held in a
            // d_type 0 or 1 depot of #getdpt gets a row, even when its balance sums to 0. The
            // per-style branch below starts from these rows.
            if (p.Get("filter_zt").Value == "False")
            {
                s.AppendLine(@"--总仓(收货地)目前库存
if object_id('tempdb.dbo.#temp_zc_kums')<>0 drop table #temp_zc_kums;
SELECT a.clothing_id,sum(ISNULL(a.k_num,0)) AS zc_knums
INTO #temp_zc_kums
FROM dbo.b_stock a(nolock)
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_clothing c on a.clothing_id = c.id
INNER JOIN #getdpt t1 on a.depot_id = t1.id
INNER JOIN #sty t2 on c.style_id = t2.id
WHERE (b.d_type=0 or b.d_type=1) --AND isnull(k_num,0)!=0
GROUP BY a.clothing_id");
            }
            else
            {
                // With transit included, zc_knums is k_num plus zt_num summed over the warehouse
                // rows. For example, 10 and 2 in one warehouse and 5 and 0 in another give 17.
                s.AppendLine(@"--总仓(收货地)目前库存
if object_id('tempdb.dbo.#temp_zc_kums')<>0 drop table #temp_zc_kums;
SELECT a.clothing_id,sum(ISNULL(a.k_num,0)+ISNULL(a.zt_num,0)) AS zc_knums
INTO #temp_zc_kums
FROM dbo.b_stock a(nolock)
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_clothing c on a.clothing_id = c.id
INNER JOIN #getdpt t1 on a.depot_id = t1.id
INNER JOIN #sty t2 on c.style_id = t2.id
WHERE (b.d_type=0 or b.d_type=1) --AND isnull(k_num,0)!=0
GROUP BY a.clothing_id");
            }
            // The date helper tables are built the same way as in QueryData_Rises_Pivot.
            s.AppendLine(@"IF object_id('tempdb.dbo.#temp_last_sell')<>0 drop table #temp_last_sell;
SELECT b.clothing_id,MIN(sure_date) AS first_sell_date,MAX(sure_date) AS last_sell_date
INTO #temp_last_sell
FROM dbo.u_sell a
INNER JOIN dbo.u_sellsub b ON a.id=b.code 
INNER JOIN dbo.b_clothing c ON c.id=b.clothing_id
INNER JOIN #sty t1 ON t1.id=c.style_id
GROUP by b.clothing_id");
            s.AppendLine(@"if object_id('tempdb.dbo.#temp_last_retail')<>0 drop table #temp_last_retail;
SELECT b.clothing_id,MIN(sure_date) AS first_retail_date,MAX(sure_date) AS last_retail_date
INTO #temp_last_retail
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c ON c.id=b.clothing_id
INNER JOIN #sty t1 ON t1.id=c.style_id
INNER JOIN #dpt t2 ON t2.id=a.depot_id
WHERE ISNULL(a.sure, 0) > 0 AND CONVERT(CHAR(10), sure_date, 126) BETWEEN @filter_begdate AND @filter_enddate
GROUP by b.clothing_id");
            s.AppendLine(@"if object_id('tempdb.dbo.#temp_last_move')<>0 drop table #temp_last_move;
SELECT t.clothing_id,MAX(t.last_move_date) AS last_move_date
INTO #temp_last_move
FROM   ( SELECT    b.clothing_id ,
                MAX(a.sure_date) AS last_move_date
      FROM      dbo.u_msell a
                INNER JOIN dbo.u_msellsub b ON a.id = b.code
                INNER JOIN dbo.b_clothing c ON c.id=b.clothing_id
                INNER JOIN #dpt t1 ON a.setdepot_id = t1.id
                INNER JOIN #sty t2 ON c.style_id = t2.id
      WHERE ISNULL(a.sure, 0) > 0
      GROUP BY  b.clothing_id
      UNION ALL
      SELECT    b.clothing_id ,
                MAX(a.sure_date) AS last_move_date
      FROM      dbo.u_move a
                INNER JOIN dbo.u_movesub b ON a.id = b.code
                INNER JOIN dbo.b_clothing c ON c.id = b.clothing_id
                INNER JOIN #dpt t1 ON a.setdepot_id = t1.id
                INNER JOIN #sty t2 ON c.style_id = t2.id
      WHERE     ISNULL(a.sure, 0) > 0
      GROUP BY  b.clothing_id
    ) t
GROUP BY t.clothing_id;");

            // #temp_main is built as in QueryData_Rises_Pivot, one row per clothing_id.
            s.AppendLine(@"
if object_id('tempdb.dbo.#temp_main')<>0 drop table #temp_main;
with sub as 
(
	select clothing_id,sum(isnull(stock1,0)");
            for (int i = 2; i <= number; i++)
            {
                s.AppendLine("+ isnull(stock" + i + ", 0)");
            }
            s.AppendLine(") AS stock_total");
            for (int i = 1; i <= number; i++)
            {
                s.AppendLine(",sum(isnull(stock" + i + ",0)) as stock" + i);
            }
            s.AppendLine(@"from #temp_pivot1 group by clothing_id
),sub2 as 
(
	select clothing_id,sum(isnull(retail1,0)");
            for (int i = 2; i <= number; i++)
            {
                s.AppendLine("+ isnull(retail" + i + ", 0)");
            }
            s.AppendLine(") AS retail_total");
            for (int i = 1; i <= number; i++)
            {
                s.AppendLine(",sum(isnull(retail" + i + ",0)) as retail" + i);
            }
            s.AppendLine(@"from #temp_pivot2 group by clothing_id
)
select a.clothing_id,sum(retail_total) as retail_total,sum(stock_total) as stock_total");
            for (int i = 1; i <= number; i++)
            {
                s.AppendLine(",sum(a.stock" + i + ") AS stock" + i + ",sum(b.retail" + i + ") AS retail" + i);
            }
            s.AppendLine(@"INTO #temp_main
from sub a
inner join sub2 b on a.clothing_id=b.clothing_id
group by a.clothing_id");
            #region 按款式查
            // Per style, driven by head-warehouse stock rather than by the shop pivot.
            if (p.Get("filter_summary").Value == "按款式查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.styleid) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.styleid,c.s_name as style_name,
                              --d.colorid,d.colorname as color_name,e.sizeid,e.showorder,
                              c.st_bd,c.st_dl,c.st_xl,c.st_type,c.st_sex,c.st_dh_date,st_selltype,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                // Here the rows start from #temp_zc_kums and #temp_main is LEFT JOINed, so a style
                // whose items have only warehouse rows still appears, with null stock and sales
                // cells. The date joins key on a.clothing_id, which is null for such items, so
                // their dates come back null.
                s.AppendLine(@"INTO @@temptable
FROM #temp_zc_kums f                                                                                                      
INNER JOIN dbo.b_clothing b on f.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
--INNER JOIN dbo.b_color d on b.color_id=d.id
--INNER JOIN dbo.b_size e on b.size_id=e.id
LEFT JOIN #temp_main a on f.clothing_id = a.clothing_id
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.styleid,c.s_name,c.st_bd,c.st_dl,c.st_xl,c.st_type,c.st_sex,c.st_dh_date,c.st_selltype,
       c.j_price,c.x_price
ORDER by c.styleid");
            }
            #endregion

            #region 按款式+颜色查
            // Per style and colour, driven by #temp_main as in QueryData_Rises_Pivot1, so items
            // without shop figures do not appear in this branch.
            if (p.Get("filter_summary").Value == "按款式+颜色查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.styleid) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.styleid,c.s_name as style_name,
                              d.colorid,d.colorname as color_name,--e.sizeid,e.showorder,
                              c.st_bd,c.st_dl,c.st_xl,c.st_type,c.st_sex,c.st_dh_date,st_selltype,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
INNER JOIN dbo.b_color d on b.color_id=d.id
--INNER JOIN dbo.b_size e on b.size_id=e.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.styleid,c.s_name,d.colorid,d.colorname,c.st_bd,c.st_dl,c.st_xl,c.st_type,c.st_sex,c.st_dh_date,c.st_selltype,
       c.j_price,c.x_price
ORDER by c.styleid,d.colorid");
            }
            #endregion

            #region 按明细查
            // Detail level, one row per item of #temp_main, with the same columns as in
            // QueryData_Rises_Pivot.
            if (p.Get("filter_summary").Value == "按明细查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.styleid,d.colorid,e.sizeid,e.showorder) as xuhao,a.clothing_id,case when isnull(retail_total,0)=0 then null else retail_total end as retail_total,case when isnull(stock_total,0)=0 then null else stock_total end as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end AS stock" + i + ",case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end AS retail" + i);
                }
                s.AppendLine(@",c.styleid,c.s_name as style_name,d.colorid,d.colorname as color_name,e.sizeid,e.showorder,c.st_bd,c.st_dl,c.st_xl,c.st_type,c.st_sex,c.st_dh_date,st_selltype,
       f.zc_knums,g.last_sell_date,h.last_retail_date,i.last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
INNER JOIN dbo.b_color d on b.color_id=d.id
INNER JOIN dbo.b_size e on b.size_id=e.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
ORDER by c.styleid,d.colorid,e.sizeid,e.showorder");
            }
            #endregion

            #region 按大类查
            // Per c.st_dl, split only by st_dh_date, j_price and x_price, so different st_selltype
            // values of the same st_dl fall into one row.
            if (p.Get("filter_summary").Value == "按大类查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_dl) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_dl,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_dl,c.st_dh_date,c.j_price,c.x_price");
            }
            #endregion

            #region 按小类查 ；按小类+现价查
            // Both filter_summary values group by c.st_xl with st_dh_date and the two prices.
            if (p.Get("filter_summary").Value == "按小类查" || p.Get("filter_summary").Value == "按小类+现价查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_xl) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_xl,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_xl,c.st_dh_date,c.j_price,c.x_price");
            }
            #endregion

            #region 按品牌查
            // Per brand name from b_looksub. Styles without a matching brand row drop out of the
            // inner join.
            if (p.Get("filter_summary").Value == "按品牌查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by d.name) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",d.name as brand_name,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
INNER JOIN dbo.b_looksub d on c.brand_id=d.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY d.name,c.st_dh_date,c.j_price,c.x_price");
            }
            #endregion

            #region 按年份查
            // Per c.st_year, split by st_dh_date and the two prices.
            if (p.Get("filter_summary").Value == "按年份查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_year) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_year,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_year,c.st_dh_date,c.j_price,c.x_price");
            }
            #endregion

            #region 按季节查
            // Per c.st_month, split by st_dh_date and the two prices.
            if (p.Get("filter_summary").Value == "按季节查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_month) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_month,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_month,c.st_dh_date,c.j_price,c.x_price");
            }
            #endregion

            #region 按类型查
            // Per c.st_xz, split by st_dh_date and the two prices.
            if (p.Get("filter_summary").Value == "按类型查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_xz) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                } 
                s.AppendLine(@",c.st_xz,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_xz,c.st_dh_date,c.j_price,c.x_price");
            }
            #endregion

            #region 按布种查
            // Per c.st_cloth, split by st_dh_date and the two prices.
            if (p.Get("filter_summary").Value == "按布种查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_cloth) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_cloth,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_cloth,c.st_dh_date,c.j_price,c.x_price");
            }
            #endregion

            #region 按性别查
            // Per c.st_sex, split by st_dh_date and the two prices.
            if (p.Get("filter_summary").Value == "按性别查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_sex) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_sex,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_sex,c.st_dh_date,c.j_price,c.x_price");
            }
            #endregion

            #region 按系列查
            // Per c.st_type, split by st_dh_date and the two prices.
            if (p.Get("filter_summary").Value == "按系列查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_type) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_type,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_type,c.st_dh_date,c.j_price,c.x_price");
            }
            #endregion

            #region 按款号查
            // Per b.clothingid, split by st_dh_date and the two prices.
            if (p.Get("filter_summary").Value == "按款号查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by b.clothingid) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",b.clothingid,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY b.clothingid,c.st_dh_date,c.j_price,c.x_price");
            }
            #endregion

            #region 按波段查
            // Per c.st_bd, split by st_dh_date and the two prices.
            if (p.Get("filter_summary").Value == "按波段查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_bd) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_bd,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_bd,c.st_dh_date,c.j_price,c.x_price");
            }
            #endregion

            #region 按销售类型查
            // Per c.st_selltype, split by st_dh_date and the two prices. This is the same key as
            // in QueryData_Rises_Pivot1.
            if (p.Get("filter_summary").Value == "按销售类型查")
            {
                s.AppendLine(@"
SELECT row_number() over(order by c.st_selltype) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                }
                s.AppendLine(@",c.st_selltype,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_selltype,c.st_dh_date,c.j_price,c.x_price");
            }
            #endregion


            // The dates feed #temp_last_retail, the only statement in this batch that refers to
            // them.
            s.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
            });
            return s.TableName;
        }
        
        /// <summary>
        /// Checks a table name before it is spliced into SQL text. It throws ArgumentException with
        /// the message "exec_temptable" when the name contains anything other than word characters,
        /// '#', '.', '[' or ']', and otherwise returns the name unchanged.
        /// </summary>
        private static string CheckTableName(string name)
        {
            // null is tested as "", and the * quantifier accepts the empty string, so null and ""
            // both pass and the original value is returned. '#tmp_1' and '[dbo].[t1]' pass, while
            // a name containing a space, quote, semicolon or dash fails. In .NET, \w also matches
            // letters and digits outside the Latin alphabet.
            if (!System.Text.RegularExpressions.Regex.IsMatch(name ?? "", @"^[\w#.\[\]]*$"))
            {
                throw new System.ArgumentException("exec_temptable");
            }
            return name;
        }

#region 插件相关的方法
        /// <summary>
        /// Plugin step 01: when exec_step is "01,创建临时表", it creates the builder's result table with
        /// the same seven columns as #temp1 and returns its name. That is the shape steps 02 to 04
        /// insert into and read from under the name temp1. For any other step the builder is
        /// executed with nothing appended.
        /// </summary>
        public string Plugin_InsertTemp(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            if (p.Get("exec_step").Value == "01,创建临时表")
            {
                s.AppendLine(@"
CREATE TABLE @@temptable
(
    depot_id VARCHAR(36) ,
    clothing_id VARCHAR(36) ,
    style_id VARCHAR(36) ,
    color_id VARCHAR(36) ,
    size_id VARCHAR(36) ,
    k_nums INT ,
    retail_nums INT
);");
            }

            s.Execute(new { });
            return s.TableName;
        }
        /// <summary>
        /// Plugin steps 02 to 04 of the main stage. Steps 02 and 03 insert sales and stock rows
        /// into the table named temp1 in exec_temptable, exactly as QueryData_Rises_Main does into
        /// #temp1. Step 04 groups temp1 into a new result table. The method returns that new table
        /// for step 04 and temp1 for the other steps.
        /// </summary>
        public string Plugin_QueryData_Rises_Main(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            //临时表的名称做为参数。
            string temp1 = "";
            // exec_temptable carries a JSON object whose temp1 entry names the table from step 01.
            // Only a non-empty value is parsed; otherwise temp1 stays empty.
            string jsonString1 = p.Get("exec_temptable").Value;
            if (jsonString1.ToString() != "")
            {
                // The name is checked before it is spliced into the INSERT INTO and FROM clauses
                // below.
                temp1 = CheckTableName(JsonHelper.JsonToDbObject(jsonString1).GetString("temp1"));
            }
            
            // Step 02: the same sales rows as the first insert of QueryData_Rises_Main, added to
            // temp1 instead of #temp1. #dpt and #sty are requested inside each step branch, so
            // each step's batch carries its own restriction tables.
            if (p.Get("exec_step").Value == "02,获取销售数据")
            {
                s.AddPowerDepot(p);
                s.AddPowerStyle(p);
                s.AppendLine(@"
--查询销售
if object_id('tempdb.dbo.#temp_kc_retail')<>0 drop table #temp_kc_retail;
INSERT INTO " + temp1 + @"(depot_id,clothing_id,style_id,color_id,size_id,k_nums,retail_nums)
SELECT a.depot_id,b.clothing_id,c.style_id,c.color_id,c.size_id,0 AS k_nums,b.nums AS retail_nums
FROM u_retail a (NOLOCK),u_retailsub b (NOLOCK),b_clothing c,#dpt t1,#sty t2
WHERE a.id = b.code AND b.clothing_id = c.id 
	AND a.sure > 0
	AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
	AND a.depot_id = t1.id AND c.style_id = t2.id");
            }

            // Step 03: stock rows follow the same rules as in QueryData_Rises_Main. Stock is taken
            // as at the end date when filter_enddate_kc is set, with transit added unless
            // filter_zt is "False"; otherwise the current shop balances are used.
            if (p.Get("exec_step").Value == "03,获取库存数据")
            {
                s.AddPowerDepot(p);
                s.AddPowerStyle(p);
                // Stock is rebuilt from dated records up to @filter_enddate, with zero records
                // dropped before summing.
                if (p.Get("filter_enddate_kc").ToBool())
                {
                    s.AppendLine(@"
INSERT INTO " + temp1 + @"(depot_id,clothing_id,style_id,color_id,size_id,k_nums,retail_nums)
SELECT a.depot_id,a.clothing_id,b.style_id,b.color_id,b.size_id,sum(a.jxc_nums) k_nums,0 AS retail_nums
FROM dbo.view_stock_records_nums a,b_clothing b,#dpt t1,#sty t2
WHERE a.clothing_id = b.id and a.depot_id = t1.id and b.style_id = t2.id 
    and a.sure_date <= @filter_enddate and isnull(a.jxc_nums,0)<>0
group by a.depot_id,a.clothing_id,b.style_id,b.color_id,b.size_id");
                    // Any filter_zt value other than the literal "False" adds the open transit
                    // rows as extra k_nums.
                    if (p.Get("filter_zt").Value != "False")
                    {
                        s.AppendLine(@"INSERT INTO " + temp1 + @"(depot_id,clothing_id,style_id,color_id,size_id,k_nums,retail_nums)
select a.depot_id,a.clothing_id,b.style_id,b.color_id,b.size_id,sum(a.nums) as zt_nums,0 as retail_nums
from dbo.view_stock_transport a,dbo.b_clothing b (nolock)
where a.clothing_id= b.id 
	and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
	and exists(select 1 from #sty t2 where b.style_id=t2.id)
	and a.sure_date <=@filter_enddate
	and (a.get_sure=0 or a.getsure_date >@filter_enddate)
group by a.depot_id,a.clothing_id,b.style_id,b.color_id,b.size_id");
                    }
                }else{
                    // Current balances of depots with d_type above 1, either k_num alone or k_num
                    // plus zt_num.
                    if (p.Get("filter_zt").Value == "False")
                    {
                        s.AppendLine(@"--店铺目前库存
INSERT INTO " + temp1 + @"(depot_id,clothing_id,style_id,color_id,size_id,k_nums,retail_nums)
SELECT a.depot_id,a.clothing_id,c.style_id,c.color_id,c.size_id,ISNULL(a.k_num,0) AS k_nums,0 AS retail_nums
FROM dbo.b_stock a(nolock)
INNER JOIN b_depot b on a.depot_id=b.id
INNER JOIN dbo.b_clothing c ON a.clothing_id = c.id
INNER JOIN #dpt t1 ON a.depot_id = t1.id
INNER JOIN #sty t2 ON c.style_id = t2.id
WHERE b.d_type>1 and isnull(a.k_num,0)!=0 ");
                    }
                    else
                    {
                        s.AppendLine(@"--店铺目前库存
INSERT INTO " + temp1 + @"(depot_id,clothing_id,style_id,color_id,size_id,k_nums,retail_nums)
SELECT a.depot_id,a.clothing_id,c.style_id,c.color_id,c.size_id,ISNULL(a.k_num,0)+ISNULL(a.zt_num,0) AS k_nums,0 AS retail_nums
FROM dbo.b_stock a(nolock)
INNER JOIN b_depot b on a.depot_id=b.id
INNER JOIN dbo.b_clothing c ON a.clothing_id = c.id
INNER JOIN #dpt t1 ON a.depot_id = t1.id
INNER JOIN #sty t2 ON c.style_id = t2.id
WHERE b.d_type>1 and isnull(a.k_num,0)+isnull(a.zt_num,0)!=0 ");
                    }
                }
            }

            // Step 04: groups temp1 per label exactly like the grouping part of
            // QueryData_Rises_Main, writing into the builder's own result table.
            if (p.Get("exec_step").Value == "04,按条件汇总数据")
            {
                s.AddPowerDepot(p);
                s.AddPowerStyle(p);
                if (p.Get("filter_show").Value == "按区")
                {
                    s.AppendLine(@"--按区域汇总销售和库存
SELECT b.st_area,a.clothing_id,a.style_id,a.color_id,a.size_id,c.showorder AS size_order,SUM(a.k_nums) AS k_nums,SUM(ISNULL(a.retail_nums,0)) AS retail_nums
INTO @@temptable
FROM " + temp1 + @" a
INNER JOIN dbo.b_depot b ON b.id = a.depot_id
INNER JOIN dbo.b_size c ON c.id=a.size_id
WHERE ISNULL(a.k_nums,0)!=0 OR ISNULL(a.retail_nums,0)!=0
GROUP BY b.st_area,a.clothing_id,a.style_id,a.color_id,a.size_id,b.id,c.showorder");
                }
                if (p.Get("filter_show").Value == "按店")
                {
                    s.AppendLine(@"--按店铺汇总销售和库存
SELECT b.depotid,b.s_name as depot_name,a.clothing_id,a.style_id,a.color_id,a.size_id,c.showorder AS size_order,SUM(a.k_nums) AS k_nums,SUM(ISNULL(a.retail_nums,0)) AS retail_nums
INTO @@temptable
FROM " + temp1 + @" a
INNER JOIN dbo.b_depot b ON b.id = a.depot_id
INNER JOIN dbo.b_size c ON c.id=a.size_id
WHERE ISNULL(a.k_nums,0)!=0 OR ISNULL(a.retail_nums,0)!=0
GROUP BY b.depotid,b.s_name,a.clothing_id,a.style_id,a.color_id,a.size_id,b.id,c.showorder");
                }
                if (p.Get("filter_show").Value == "按结算方")
                {
                    s.AppendLine(@"--按结算方汇总销售和库存
SELECT mer.merchantid,mer.s_name as merchant_name,a.clothing_id,a.style_id,a.color_id,a.size_id,c.showorder AS size_order,SUM(a.k_nums) AS k_nums,SUM(ISNULL(a.retail_nums,0)) AS retail_nums
INTO @@temptable
FROM " + temp1 + @" a
INNER JOIN dbo.b_depot b ON b.id = a.depot_id
INNER JOIN dbo.b_merchant mer ON b.merchant_id = mer.id
INNER JOIN dbo.b_size c ON c.id=a.size_id
WHERE ISNULL(a.k_nums,0)!=0 OR ISNULL(a.retail_nums,0)!=0
GROUP BY mer.merchantid,mer.s_name,a.clothing_id,a.style_id,a.color_id,a.size_id,b.id,c.showorder");
                }
                // This HAVING follows the GROUP BY appended just above and removes groups that
                // have no sales in the period.
                if (p.Get("filter_no_retail").ToBool())
                {
                    s.AppendLine(@"HAVING SUM(ISNULL(a.retail_nums,0))!=0");
                }
            }
            // Bound for every step, though only steps 02 and 03 refer to the dates.
            s.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
            });

            // Steps 02 and 03 fill an existing table, so they return its name unchanged. Step 04
            // creates a table here and returns the new name.
            if (p.Get("exec_step").Value == "04,按条件汇总数据")
            {
                return s.TableName;
            }
            else
            {
                return temp1;
            }
        }

        /// <summary>
        /// Plugin step 05: the same labelling as QueryData_Column, reading temp1 from
        /// exec_temptable. For any other step nothing is appended, and the builder's table name is
        /// still returned.
        /// </summary>
        public string Plugin_QueryData_Column(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            if (p.Get("exec_step").Value == "05,获取交叉字段")
            {
                //当前步骤的临时表名称作为参数。
                string temp1 = "";
                string jsonString1 = p.Get("exec_temptable").Value;
                if (jsonString1.ToString() != "")
                {
                    // Here temp1 names the grouped table from step 04, not the raw table from step
                    // 01.
                    temp1 = CheckTableName(JsonHelper.JsonToDbObject(jsonString1).GetString("temp1"));
                }
                
                // Each filter_show branch writes its label into st_area and numbers it, just as
                // the non-plugin column stage does.
                if (p.Get("filter_show").Value == "按区")
                {
                    s.AppendLine(@"SELECT CASE when ISNULL(a.st_area,'')='' then 9999 else 0 end as area_order,
CASE when ISNULL(a.st_area,'')='' then '未知区域' else a.st_area end as st_area,
'size' + cast(row_number() over(order by CASE when ISNULL(a.st_area,'')='' then 9999 else 0 end) AS varchar(10)) as sizegroup
INTO @@temptable
FROM " + temp1 + @" a
where isnull(a.k_nums,0)!=0 or isnull(retail_nums,0)!=0
GROUP BY CASE when ISNULL(a.st_area,'')='' then 9999 else 0 END,CASE when ISNULL(a.st_area,'')='' then '未知区域' else a.st_area END
ORDER BY area_order;");
                }

                if (p.Get("filter_show").Value == "按店")
                {
                    s.AppendLine(@"SELECT CASE when ISNULL(a.depot_name,'')='' then 9999 else 0 end as area_order,
CASE when ISNULL(a.depot_name,'')='' then '未知店铺' else a.depot_name end as st_area,
'size' + cast(row_number() over(order by CASE when ISNULL(a.depot_name,'')='' then 9999 else 0 end) AS varchar(10)) as sizegroup
INTO @@temptable
FROM " + temp1 + @" a
where isnull(a.k_nums,0)!=0 or isnull(retail_nums,0)!=0
GROUP BY CASE when ISNULL(a.depot_name,'')='' then 9999 else 0 END,CASE when ISNULL(a.depot_name,'')='' then '未知店铺' else a.depot_name END
ORDER BY area_order;");
                }

                if (p.Get("filter_show").Value == "按结算方")
                {
                    s.AppendLine(@"SELECT CASE when ISNULL(a.merchant_name,'')='' then 9999 else 0 end as area_order,
CASE when ISNULL(a.merchant_name,'')='' then '未知结算方' else a.merchant_name end as st_area,
'size' + cast(row_number() over(order by CASE when ISNULL(a.merchant_name,'')='' then 9999 else 0 end) AS varchar(10)) as sizegroup
INTO @@temptable
FROM " + temp1 + @" a
where isnull(a.k_nums,0)!=0 or isnull(retail_nums,0)!=0
GROUP BY CASE when ISNULL(a.merchant_name,'')='' then 9999 else 0 END,CASE when ISNULL(a.merchant_name,'')='' then '未知结算方' else a.merchant_name END
ORDER BY area_order;");
                }
            }

            // No parameters are bound, since the table name is spliced into the text.
            s.Execute(new { });

            return s.TableName;
        }

        /// <summary>
        /// Plugin counterpart of QueryData_ColumnNumber. It takes the label table from the temp2
        /// entry of exec_temptable and returns the highest sizegroup number.
        /// </summary>
        public int Plugin_QueryData_ColumnNumber(DbReport db, CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();

            //临时表的名称作为参数。
            string temp2 = "";
            string jsonString2 = p.Get("exec_temptable").Value;
            if (jsonString2.ToString() != "")
            {
                // temp2 is read as it stands here and passes through CheckTableName at the point
                // where it is spliced into the FROM clause below.
                temp2 = JsonHelper.JsonToDbObject(jsonString2).GetString("temp2");
            }
            
            // 'sizeN' loses its four-letter prefix and is cast to int, so 'size10' counts as 10
            // and sorts above 'size9'.
            sb.AppendLine(@"
SELECT TOP 1 CAST(RIGHT(sizegroup,len(sizegroup)-4) AS INT) AS number
FROM " + CheckTableName(temp2) + @"
ORDER BY CAST(RIGHT(sizegroup,LEN(sizegroup)-4) AS INT) DESC");

            return db.QueryItem(sb.ToString(), new { }).GetInt32("number");
        }


        /// <summary>
        /// Plugin counterpart of QuerySizeGroup for the temp2 entry of exec_temptable, returning
        /// every label row with its sizegroup.
        /// </summary>
        public DbArray Plugin_QuerySizeGroup(DbReport db, CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();

            //临时表的名称作为参数。
            string temp2 = "";
            string jsonString2 = p.Get("exec_temptable").Value;
            if (jsonString2.ToString() != "")
            {
                temp2 = CheckTableName(JsonHelper.JsonToDbObject(jsonString2).GetString("temp2"));
            }
            
            sb.AppendLine("SELECT * FROM " + temp2);

            return db.Query(sb.ToString(), new { });
        }
        
        /// <summary>
        /// Plugin step 08: the QueryData_Rises_Pivot1 batch, with temp1 and temp2 both taken from
        /// exec_temptable. For other steps only what the three AddPower calls added is executed.
        /// </summary>
        public string Plugin_QueryData_Rises_Pivot1(DbReport db, int number, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            s.AddPowerGetdpt(p);
            s.AddPowerDepot(p);
            s.AddPowerStyle(p);

            //临时表的名称做为参数。
            string temp1 = "";
            string temp2 = "";
            string jsonString1 = p.Get("exec_temptable").Value;
            if (jsonString1.ToString() != "")
            {
                // Both names come from the same JSON object, which is parsed once for each name,
                // and both are checked before use.
                temp1 = CheckTableName(JsonHelper.JsonToDbObject(jsonString1).GetString("temp1"));
                temp2 = CheckTableName(JsonHelper.JsonToDbObject(jsonString1).GetString("temp2"));
            }
            
            // Everything below this point matches QueryData_Rises_Pivot1 statement for statement,
            // with number supplied by the caller.
            if (p.Get("exec_step").Value == "08,交叉数据")
            {
                if (p.Get("filter_show").Value == "按区")
                {
                    s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,k_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.st_area,'')='' then '未知区域' else a.st_area end
)
SELECT clothing_id,style_id,color_id,size_id");
                }
                if (p.Get("filter_show").Value == "按店")
                {
                    s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,k_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.depot_name,'')='' then '未知店铺' else a.depot_name end
)
SELECT clothing_id,style_id,color_id,size_id");
                }

                if (p.Get("filter_show").Value == "按结算方")
                {
                    s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,k_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.merchant_name,'')='' then '未知区域' else a.merchant_name end
)
SELECT clothing_id,style_id,color_id,size_id");
                }
                // The column loop and the IN loop below must both run to the same number.
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",size" + i + " AS stock" + i);
                }
                s.AppendLine(@"
INTO #temp_pivot1
FROM sub a
PIVOT(SUM(k_nums) FOR sizegroup IN (");
                for (int i = 1; i <= number; i++)
                {
                    if (i == 1)
                    {
                        s.AppendLine("size" + i);
                    }
                    else
                    {
                        s.AppendLine(",size" + i);
                    }
                }
                s.AppendLine(")) AS t1;");

                if (p.Get("filter_show").Value == "按区")
                {
                    s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,a.retail_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.st_area,'')='' then '未知区域' else a.st_area end
)
SELECT clothing_id,style_id, color_id, size_id");
                }
                if (p.Get("filter_show").Value == "按店")
                {
                    s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,a.retail_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.depot_name,'')='' then '未知区域' else a.depot_name end
)
SELECT clothing_id,style_id, color_id, size_id");
                }
                if (p.Get("filter_show").Value == "按结算方")
                {
                    s.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
WITH sub AS
(
	SELECT a.clothing_id,a.style_id,a.color_id,a.size_id,a.retail_nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.st_area = CASE when ISNULL(a.merchant_name,'')='' then '未知区域' else a.merchant_name end
)
SELECT clothing_id,style_id, color_id, size_id");
                }
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",size" + i + " AS retail" + i);
                }
                s.AppendLine(@"
INTO #temp_pivot2
FROM sub a
PIVOT(SUM(retail_nums) FOR sizegroup IN (");
                for (int i = 1; i <= number; i++)
                {
                    if (i == 1)
                    {
                        s.AppendLine("size" + i);
                    }
                    else
                    {
                        s.AppendLine(",size" + i);
                    }
                }
                s.AppendLine(")) AS t1;");

                
                // Head-warehouse stock excludes zero balances, as in QueryData_Rises_Pivot1.
                if (p.Get("filter_zt").Value == "False")
                {
                    s.AppendLine(@"--总仓(收货地)目前库存
if object_id('tempdb.dbo.#temp_zc_kums')<>0 drop table #temp_zc_kums;
SELECT a.clothing_id,sum(ISNULL(a.k_num,0)) AS zc_knums
INTO #temp_zc_kums
FROM dbo.b_stock a(nolock)
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_clothing c on a.clothing_id = c.id
INNER JOIN #getdpt t1 on a.depot_id = t1.id
INNER JOIN #sty t2 on c.style_id = t2.id
WHERE (b.d_type=0 or b.d_type=1) AND isnull(k_num,0)!=0
GROUP BY a.clothing_id");
                }
                else
                {
                    s.AppendLine(@"--总仓(收货地)目前库存
if object_id('tempdb.dbo.#temp_zc_kums')<>0 drop table #temp_zc_kums;
SELECT a.clothing_id,sum(ISNULL(a.k_num,0)+ISNULL(a.zt_num,0)) AS zc_knums
INTO #temp_zc_kums
FROM dbo.b_stock a(nolock)
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_clothing c on a.clothing_id = c.id
INNER JOIN #getdpt t1 on a.depot_id = t1.id
INNER JOIN #sty t2 on c.style_id = t2.id
WHERE (b.d_type=0 or b.d_type=1) AND isnull(k_num,0)+isnull(zt_num,0)!=0
GROUP BY a.clothing_id");
                }
                // The date helper tables do not depend on the label, only on #sty, #dpt and the
                // two dates.
                s.AppendLine(@"IF object_id('tempdb.dbo.#temp_last_sell')<>0 drop table #temp_last_sell;
SELECT b.clothing_id,MIN(sure_date) AS first_sell_date,MAX(sure_date) AS last_sell_date
INTO #temp_last_sell
FROM dbo.u_sell a
INNER JOIN dbo.u_sellsub b ON a.id=b.code 
INNER JOIN dbo.b_clothing c ON c.id=b.clothing_id
INNER JOIN #sty t1 ON t1.id=c.style_id
GROUP by b.clothing_id");
                s.AppendLine(@"if object_id('tempdb.dbo.#temp_last_retail')<>0 drop table #temp_last_retail;
SELECT b.clothing_id,MIN(sure_date) AS first_retail_date,MAX(sure_date) AS last_retail_date
INTO #temp_last_retail
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c ON c.id=b.clothing_id
INNER JOIN #sty t1 ON t1.id=c.style_id
INNER JOIN #dpt t2 ON t2.id=a.depot_id
WHERE ISNULL(a.sure, 0) > 0 AND CONVERT(CHAR(10), sure_date, 126) BETWEEN @filter_begdate AND @filter_enddate
GROUP by b.clothing_id");
                s.AppendLine(@"if object_id('tempdb.dbo.#temp_last_move')<>0 drop table #temp_last_move;
SELECT t.clothing_id,MAX(t.last_move_date) AS last_move_date
INTO #temp_last_move
FROM   ( SELECT    b.clothing_id ,
                MAX(a.sure_date) AS last_move_date
      FROM      dbo.u_msell a
                INNER JOIN dbo.u_msellsub b ON a.id = b.code
                INNER JOIN dbo.b_clothing c ON c.id=b.clothing_id
                INNER JOIN #dpt t1 ON a.setdepot_id = t1.id
                INNER JOIN #sty t2 ON c.style_id = t2.id
      WHERE ISNULL(a.sure, 0) > 0
      GROUP BY  b.clothing_id
      UNION ALL
      SELECT    b.clothing_id ,
                MAX(a.sure_date) AS last_move_date
      FROM      dbo.u_move a
                INNER JOIN dbo.u_movesub b ON a.id = b.code
                INNER JOIN dbo.b_clothing c ON c.id = b.clothing_id
                INNER JOIN #dpt t1 ON a.setdepot_id = t1.id
                INNER JOIN #sty t2 ON c.style_id = t2.id
      WHERE     ISNULL(a.sure, 0) > 0
      GROUP BY  b.clothing_id
    ) t
GROUP BY t.clothing_id;");

                // #temp_main: one row per clothing_id with stock_total, retail_total and the
                // per-label cells.
                s.AppendLine(@"
if object_id('tempdb.dbo.#temp_main')<>0 drop table #temp_main;
with sub as 
(
	select clothing_id,sum(isnull(stock1,0)");
                for (int i = 2; i <= number; i++)
                {
                    s.AppendLine("+ isnull(stock" + i + ", 0)");
                }
                s.AppendLine(") AS stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",sum(isnull(stock" + i + ",0)) as stock" + i);
                }
                s.AppendLine(@"from #temp_pivot1 group by clothing_id
),sub2 as 
(
	select clothing_id,sum(isnull(retail1,0)");
                for (int i = 2; i <= number; i++)
                {
                    s.AppendLine("+ isnull(retail" + i + ", 0)");
                }
                s.AppendLine(") AS retail_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",sum(isnull(retail" + i + ",0)) as retail" + i);
                }
                s.AppendLine(@"from #temp_pivot2 group by clothing_id
)
select a.clothing_id,sum(retail_total) as retail_total,sum(stock_total) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    s.AppendLine(",sum(a.stock" + i + ") AS stock" + i + ",sum(b.retail" + i + ") AS retail" + i);
                }
                s.AppendLine(@"INTO #temp_main
from sub a
inner join sub2 b on a.clothing_id=b.clothing_id
group by a.clothing_id");

                #region 按款式查
                // Per style, from #temp_main, so items without shop figures are absent.
                if (p.Get("filter_summary").Value == "按款式查")
                {
                    s.AppendLine(@"
SELECT row_number() over(order by c.styleid) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                    for (int i = 1; i <= number; i++)
                    {
                        s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                    }
                    s.AppendLine(@",c.styleid,c.s_name as style_name,
                              --d.colorid,d.colorname as color_name,e.sizeid,e.showorder,
                              c.st_bd,c.st_dl,c.st_xl,c.st_type,c.st_sex,c.st_dh_date,st_selltype,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                    s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
--INNER JOIN dbo.b_color d on b.color_id=d.id
--INNER JOIN dbo.b_size e on b.size_id=e.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.styleid,c.s_name,c.st_bd,c.st_dl,c.st_xl,c.st_type,c.st_sex,c.st_dh_date,c.st_selltype,c.j_price,c.x_price
ORDER by c.styleid");
                }
                #endregion

                #region 按款式+颜色查
                // Per style and colour, ordered by styleid and then colorid.
                if (p.Get("filter_summary").Value == "按款式+颜色查")
                {
                    s.AppendLine(@"
SELECT row_number() over(order by c.styleid) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                    for (int i = 1; i <= number; i++)
                    {
                        s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                    }
                    s.AppendLine(@",c.styleid,c.s_name as style_name,
                              d.colorid,d.colorname as color_name,--e.sizeid,e.showorder,
                              c.st_bd,c.st_dl,c.st_xl,c.st_type,c.st_sex,c.st_dh_date,st_selltype,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                    s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
INNER JOIN dbo.b_color d on b.color_id=d.id
--INNER JOIN dbo.b_size e on b.size_id=e.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.styleid,c.s_name,d.colorid,d.colorname,c.st_bd,c.st_dl,c.st_xl,c.st_type,c.st_sex,c.st_dh_date,c.st_selltype,
       c.j_price,c.x_price
ORDER by c.styleid,d.colorid");
                }
                #endregion

                #region 按明细查
                // Detail level, one row per clothing item with no aggregation.
                if (p.Get("filter_summary").Value == "按明细查")
                {
                    s.AppendLine(@"
SELECT row_number() over(order by c.styleid,d.colorid,e.sizeid,e.showorder) as xuhao,a.clothing_id,case when isnull(retail_total,0)=0 then null else retail_total end as retail_total,case when isnull(stock_total,0)=0 then null else stock_total end as stock_total");
                    for (int i = 1; i <= number; i++)
                    {
                        s.AppendLine(",case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end AS stock" + i + ",case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end AS retail" + i);
                    }
                    s.AppendLine(@",c.styleid,c.s_name as style_name,d.colorid,d.colorname as color_name,e.sizeid,e.showorder,c.st_bd,c.st_dl,c.st_xl,c.st_type,c.st_sex,c.st_dh_date,st_selltype,
       f.zc_knums,g.last_sell_date,h.last_retail_date,i.last_move_date,c.j_price,c.x_price");

                    s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
INNER JOIN dbo.b_color d on b.color_id=d.id
INNER JOIN dbo.b_size e on b.size_id=e.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
ORDER by c.styleid,d.colorid,e.sizeid,e.showorder");
                }
                #endregion

                #region 按大类查
                // Per c.st_dl, also split by st_dh_date, st_selltype and the two prices.
                if (p.Get("filter_summary").Value == "按大类查")
                {
                    s.AppendLine(@"
SELECT row_number() over(order by c.st_dl) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                    for (int i = 1; i <= number; i++)
                    {
                        s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                    }
                    s.AppendLine(@",c.st_dl,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                    s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_dl,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
                }
                #endregion

                #region 按小类查 ；按小类+现价查
                // Both filter_summary values share this c.st_xl grouping.
                if (p.Get("filter_summary").Value == "按小类查" || p.Get("filter_summary").Value == "按小类+现价查")
                {
                    s.AppendLine(@"
SELECT row_number() over(order by c.st_xl) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                    for (int i = 1; i <= number; i++)
                    {
                        s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                    }
                    s.AppendLine(@",c.st_xl,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                    s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_xl,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
                }
                #endregion

                #region 按品牌查
                // Per brand name. Styles whose brand_id has no b_looksub row are dropped.
                if (p.Get("filter_summary").Value == "按品牌查")
                {
                    s.AppendLine(@"
SELECT row_number() over(order by d.name) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                    for (int i = 1; i <= number; i++)
                    {
                        s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                    }
                    s.AppendLine(@",d.name as brand_name,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                    s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
INNER JOIN dbo.b_looksub d on c.brand_id=d.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY d.name,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
                }
                #endregion

                #region 按年份查
                // Per c.st_year with the four extra grouping columns.
                if (p.Get("filter_summary").Value == "按年份查")
                {
                    s.AppendLine(@"
SELECT row_number() over(order by c.st_year) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                    for (int i = 1; i <= number; i++)
                    {
                        s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                    }
                    s.AppendLine(@",c.st_year,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                    s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_year,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
                }
                #endregion

                #region 按季节查
                // Per c.st_month with the four extra grouping columns.
                if (p.Get("filter_summary").Value == "按季节查")
                {
                    s.AppendLine(@"
SELECT row_number() over(order by c.st_month) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                    for (int i = 1; i <= number; i++)
                    {
                        s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                    }
                    s.AppendLine(@",c.st_month,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                    s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_month,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
                }
                #endregion

                #region 按类型查
                // Per c.st_xz with the four extra grouping columns.
                if (p.Get("filter_summary").Value == "按类型查")
                {
                    s.AppendLine(@"
SELECT row_number() over(order by c.st_xz) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                    for (int i = 1; i <= number; i++)
                    {
                        s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                    }
                    s.AppendLine(@",c.st_xz,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                    s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_xz,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
                }
                #endregion

                #region 按布种查
                // Per c.st_cloth with the four extra grouping columns.
                if (p.Get("filter_summary").Value == "按布种查")
                {
                    s.AppendLine(@"
SELECT row_number() over(order by c.st_cloth) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                    for (int i = 1; i <= number; i++)
                    {
                        s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                    }
                    s.AppendLine(@",c.st_cloth,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                    s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_cloth,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
                }
                #endregion

                #region 按性别查
                // Per c.st_sex with the four extra grouping columns.
                if (p.Get("filter_summary").Value == "按性别查")
                {
                    s.AppendLine(@"
SELECT row_number() over(order by c.st_sex) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                    for (int i = 1; i <= number; i++)
                    {
                        s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                    }
                    s.AppendLine(@",c.st_sex,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                    s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_sex,c.st_selltype,c.st_dh_date,c.j_price,c.x_price");
                }
                #endregion

                #region 按系列查
                // Per c.st_type with the four extra grouping columns.
                if (p.Get("filter_summary").Value == "按系列查")
                {
                    s.AppendLine(@"
SELECT row_number() over(order by c.st_type) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                    for (int i = 1; i <= number; i++)
                    {
                        s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                    }
                    s.AppendLine(@",c.st_type,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                    s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_type,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
                }
                #endregion

                #region 按款号查
                // Per b.clothingid with the four extra grouping columns.
                if (p.Get("filter_summary").Value == "按款号查")
                {
                    s.AppendLine(@"
SELECT row_number() over(order by b.clothingid) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                    for (int i = 1; i <= number; i++)
                    {
                        s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                    }
                    s.AppendLine(@",b.clothingid,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                    s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY b.clothingid,c.st_selltype,c.st_dh_date,c.j_price,c.x_price");
                }
                #endregion

                #region 按波段查
                // Per c.st_bd with the four extra grouping columns.
                if (p.Get("filter_summary").Value == "按波段查")
                {
                    s.AppendLine(@"
SELECT row_number() over(order by c.st_bd) as xuhao,c.st_selltype,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                    for (int i = 1; i <= number; i++)
                    {
                        s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                    }
                    s.AppendLine(@",c.st_bd,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                    s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_bd,c.st_dh_date,c.st_selltype,c.j_price,c.x_price");
                }
                #endregion

                #region 按销售类型查
                // Per c.st_selltype, which is itself the key.
                if (p.Get("filter_summary").Value == "按销售类型查")
                {
                    s.AppendLine(@"
SELECT row_number() over(order by c.st_selltype) as xuhao,
SUM(case when isnull(retail_total,0)=0 then null else retail_total end) as retail_total,
SUM(case when isnull(stock_total,0)=0 then null else stock_total end) as stock_total");
                    for (int i = 1; i <= number; i++)
                    {
                        s.AppendLine(",SUM(case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end) AS stock" + i + ",SUM(case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end) AS retail" + i);
                    }
                    s.AppendLine(@",c.st_selltype,c.st_dh_date,
                              sum(f.zc_knums) AS zc_knums,max(g.last_sell_date) AS last_sell_date,max(h.last_retail_date) AS last_retail_date,max(i.last_move_date) AS last_move_date,c.j_price,c.x_price");

                    s.AppendLine(@"INTO @@temptable
FROM #temp_main a                                                                                                      
INNER JOIN dbo.b_clothing b on a.clothing_id=b.id  
INNER JOIN dbo.b_style c on b.style_id=c.id
LEFT JOIN #temp_zc_kums f on f.clothing_id = a.clothing_id 
LEFT JOIN #temp_last_sell g on g.clothing_id = a.clothing_id
LEFT JOIN #temp_last_retail h on h.clothing_id = a.clothing_id
LEFT JOIN #temp_last_move i on i.clothing_id = a.clothing_id
GROUP BY c.st_selltype,c.st_dh_date,c.j_price,c.x_price");
                }
                #endregion
            }

            // The dates are bound for #temp_last_retail in step 08; for other steps they are bound
            // but unused.
            s.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
            });
            // The table filled by the chosen summary branch, or the builder's name when no step-08
            // SQL was appended.
            return s.TableName;
        }
#endregion
    }
}
