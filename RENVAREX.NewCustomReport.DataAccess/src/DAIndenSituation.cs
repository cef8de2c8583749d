/*
 * Builds summaries that set ordered, restocked and distributed requests against the shipments made
 * for them, either per merchant or per merchant and SKU. Each method adds SQL to a
 * SqlBuilderEntity in a set order: permission setup, a #tmp1 staging table with one row per
 * confirmed request document and one per linked shipment document, then a grouped SELECT INTO that
 * works out the unshipped balances. Execute runs the SQL with the begin and end dates, and the
 * method returns the builder's TableName. Both methods share the same staging logic and differ
 * only in grain.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data.SqlClient;


namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// Holds no state: each call creates its own builder, so an instance keeps nothing between
    /// calls.
    /// </summary>
    public class DAIndenSituation//订铺补汇总表
    {
        public string GetRepot(DbReport db, CloudParamEntity param)
        {
            // A fresh builder for each call; the permission setup, the staging SQL and the final
            // SELECT are added to it and run through the single Execute call below.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Every insert below limits merchants with EXISTS on #jms and styles with EXISTS on
            // #sty, so these two calls must stay ahead of the staging SQL. A merchant or style
            // missing from those tables contributes nothing.
            sql.AddPowerMerchant(param);
            sql.AddPowerStyle(param);
            // OBJECT_ID returns NULL when #tmp1 does not exist, and NULL<>0 is not true, so the
            // drop is skipped. When a #tmp1 from an earlier run in the same session is still
            // there, it is dropped so CREATE TABLE does not fail. Each insert fills only its own
            // pair of quantity and amount columns and leaves the rest NULL, and the final SUMs
            // depend on that.
            sql.Append(@"
IF OBJECT_ID('tempdb..#tmp1')<>0 DROP TABLE #tmp1;
CREATE TABLE #tmp1
(
    id BIGINT,
    merchant_id BIGINT,
    d_type INT,
    d_num INT,
    d_jsnums numeric(18, 2),
    yd_num INT,
    yd_jsnums numeric(18, 2),
    wd_num INT,
    wd_jsnums numeric(18, 2),
    b_num INT,
    b_jsnums numeric(18, 2),
    yb_num INT,
    yb_jsnums numeric(18, 2),
    wb_num INT,
    wb_jsnums numeric(18, 2),
    p_num INT,
    p_jsnums numeric(18, 2),
    yp_num INT,
    yp_jsnums numeric(18, 2),
    wp_num INT,
    wp_jsnums numeric(18, 2),
    ydbp_num INT,
    ydbp_jsnums numeric(18, 2)
)");
            // Statement order matters. Each shipped query takes the ids of the request rows
            // already in #tmp1 and follows them through u_quota to u_sell, so the ordered,
            // restocked and distributed inserts must run before their shipped counterparts. The
            // last block, d_type 4, reads only the request rows in #tmp1, those carrying an
            // ordered, restocked or distributed quantity.
            sql.Append(@"
--订货
insert into #tmp1(id,merchant_id,d_type,d_num,d_jsnums)
SELECT a.id,a.merchant_id,0,SUM(b.nums) AS d_num,SUM(b.nums * b.s_price) AS d_jsnums
FROM dbo.u_indent a,u_indentsub b,b_clothing c
WHERE a.id = b.code
and b.clothing_id=c.id
and ISNULL(a.sure, 0) > 0
and a.d_type = 0
and a.sure_date between @begdate and @enddate
and exists(select 1 from #jms jms where jms.id=a.merchant_id)
and exists(select 1 from #sty sty where sty.id=c.style_id)
GROUP BY a.id,a.merchant_id;

--已发订货
INSERT INTO #tmp1(id,merchant_id,d_type,yd_num,yd_jsnums)
SELECT a.id,a.merchant_id,0,SUM(b.nums) as yd_num,SUM(b.nums * b.s_price) AS yd_jsnums
FROM dbo.u_sell a,u_sellsub b,b_clothing c
WHERE a.id = b.code
and b.clothing_id=c.id
and ISNULL(a.sure, 0) > 0
and a.cz_id IN (SELECT id FROM dbo.u_quota WHERE cz_id IN (SELECT id FROM #tmp1 WHERE d_type=0))
and exists(select 1 from #jms jms where jms.id=a.merchant_id)
and exists(select 1 from #sty sty where sty.id=c.style_id)
GROUP BY a.id,a.merchant_id;

--补货
insert into #tmp1(id,merchant_id,d_type,b_num,b_jsnums)
SELECT a.id,a.merchant_id,1,SUM(b.nums) AS b_num,SUM(b.nums * b.s_price) AS b_jsnums
FROM dbo.u_indent a,u_indentsub b,b_clothing c
WHERE a.id = b.code
and b.clothing_id=c.id
and ISNULL(a.sure, 0) > 0
and a.d_type = 1
and a.sure_date between @begdate and @enddate
and exists(select 1 from #jms jms where jms.id=a.merchant_id)
and exists(select 1 from #sty sty where sty.id=c.style_id)
GROUP BY a.id,a.merchant_id;

--已发补货
insert into #tmp1(id,merchant_id,d_type,yb_num,yb_jsnums)
SELECT a.id,a.merchant_id,1,SUM(b.nums) as yb_num,SUM(b.nums * b.s_price) AS yb_jsnums
FROM dbo.u_sell a,u_sellsub b,b_clothing c
WHERE a.id = b.code
and b.clothing_id=c.id
AND ISNULL(a.sure, 0) > 0
AND a.cz_id IN (SELECT id FROM dbo.u_quota WHERE cz_id IN (SELECT id FROM #tmp1 WHERE d_type=1))
and exists(select 1 from #jms jms where jms.id=a.merchant_id)
and exists(select 1 from #sty sty where sty.id=c.style_id)
GROUP BY a.id,a.merchant_id;


--铺货
insert into #tmp1(id,merchant_id,d_type,p_num,p_jsnums)
SELECT a.id,a.merchant_id,2,SUM(b.nums) AS d_num,SUM(b.nums * b.s_price) AS d_jsnums
FROM dbo.u_indent a,u_indentsub b,b_clothing c
WHERE a.id = b.code
and b.clothing_id=c.id
and ISNULL(a.sure, 0) > 0
and a.d_type = 2
and a.sure_date between @begdate and @enddate
and exists(select 1 from #jms jms where jms.id=a.merchant_id)
and exists(select 1 from #sty sty where sty.id=c.style_id)
GROUP BY a.id,a.merchant_id;

--已发铺货
insert into #tmp1(id,merchant_id,d_type,yp_num,yp_jsnums)
SELECT a.id,a.merchant_id,2,SUM(b.nums) as yp_num,SUM(b.nums * b.s_price) AS yp_jsnums
FROM dbo.u_sell a,u_sellsub b,b_clothing c
WHERE a.id = b.code
and b.clothing_id=c.id
and ISNULL(a.sure, 0) > 0
and a.cz_id IN (SELECT id FROM dbo.u_quota WHERE cz_id IN (SELECT id FROM #tmp1 WHERE d_type=2))
and exists(select 1 from #jms jms where jms.id=a.merchant_id)
and exists(select 1 from #sty sty where sty.id=c.style_id)
GROUP BY a.id,a.merchant_id;

--已发订补铺货
insert into #tmp1(id,merchant_id,d_type,ydbp_num,ydbp_jsnums)
SELECT a.id,a.merchant_id,4,SUM(b.nums) as ydbp_num,SUM(b.nums * b.s_price) AS ydbp_jsnums
FROM dbo.u_sell a,u_sellsub b,b_clothing c
WHERE a.id = b.code
and b.clothing_id=c.id
and ISNULL(a.sure, 0) > 0
and a.cz_id IN (SELECT id FROM dbo.u_quota WHERE cz_id IN (SELECT id FROM #tmp1 WHERE d_num IS NOT NULL OR b_num IS NOT NULL OR p_num IS NOT NULL))
and exists(select 1 from #jms jms where jms.id=a.merchant_id)
and exists(select 1 from #sty sty where sty.id=c.style_id)
GROUP BY a.id,a.merchant_id;
");
            // Collapses all #tmp1 rows of a merchant into one, and the inner join drops rows whose
            // merchant_id has no b_merchant row. Example: order rows with d_num 10 and 5 and a
            // shipment row with yd_num 12 give d_num 15, yd_num 12 and wd_num 3. Shipping all 15
            // gives 0, which NULLIF turns into NULL, so zero cells come out empty. A shipment
            // larger than the order gives a negative balance, and that value is kept. ydbp is
            // summed on its own and is not added into yd, yb or yp.
            sql.Append(@"
select 
row_number() over(order by b.merchantid,b.s_name asc) as xuhao,
b.merchantid,b.s_name as merchant_name,
NULLIF(SUM(a.d_num),0) AS d_num,
NULLIF(SUM(a.d_jsnums),0) AS d_jsnums,
NULLIF(SUM(a.yd_num),0) AS yd_num,
NULLIF(SUM(a.yd_jsnums),0) AS yd_jsnums,
NULLIF(SUM(ISNULL(a.d_num, 0)) - SUM(ISNULL(a.yd_num, 0)),0) AS wd_num,
NULLIF(SUM(ISNULL(a.d_jsnums, 0) - ISNULL(a.yd_jsnums, 0)),0) AS wd_jsnums,
NULLIF(SUM(a.b_num),0) AS b_num,
NULLIF(SUM(a.b_jsnums),0) AS b_jsnums,
NULLIF(SUM(a.yb_num),0) AS yb_num,
NULLIF(SUM(a.yb_jsnums),0) AS yb_jsnums,
NULLIF(SUM(ISNULL(a.b_num, 0)) - SUM(ISNULL(a.yb_num, 0)),0) AS wb_num,
NULLIF(SUM(ISNULL(a.b_jsnums, 0) - ISNULL(a.yb_jsnums, 0)),0) AS wb_jsnums,
NULLIF(SUM(a.p_num),0) AS p_num,
NULLIF(SUM(a.p_jsnums),0) AS p_jsnums,
NULLIF(SUM(a.yp_num),0) AS yp_num,
NULLIF(SUM(a.yp_jsnums),0) AS yp_jsnums,
NULLIF(SUM(ISNULL(a.p_num, 0)) - SUM(ISNULL(a.yp_num, 0)),0) AS wp_num,
NULLIF(SUM(ISNULL(a.p_jsnums, 0) - ISNULL(a.yp_jsnums, 0)),0) AS wp_jsnums,
NULLIF(SUM(ISNULL(a.ydbp_num, 0)),0) AS ydbp_num,
NULLIF(SUM(ISNULL(a.ydbp_jsnums, 0)),0) AS ydbp_jsnums
into @@temptable
from #tmp1 a
INNER JOIN b_merchant b on a.merchant_id=b.id
--WHERE (ISNULL(a.d_num,0)<>0 or ISNULL(a.b_num,0)<>0 or ISNULL(a.p_num,0)<>0)
GROUP BY b.merchantid,b.s_name;
");
            // Both dates are read from the filter parameters by name and bound to @begdate and
            // @enddate. They filter only the request inserts, not the shipped ones.
            sql.Execute(new { begdate = param.Get("filter_begdate").Value, enddate = param.Get("filter_enddate").Value });
            // Only the name comes back. No rows are read in C#; the report rows stay in the
            // database, written by the SELECT ... INTO.
            return sql.TableName;
        }
        /// <summary>
        /// Uses the same staging and totals as GetRepot, but every insert and the final grouping
        /// also carry style_id, color_id and size_id. A request document spread over several SKUs
        /// therefore yields one #tmp1 row per SKU, and the output has one row per merchant and SKU.
        /// </summary>
        public string GetSKURepot(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Has the same #jms and #sty prerequisites as in GetRepot: the inserts below filter on
            // both tables.
            sql.AddPowerMerchant(param);
            sql.AddPowerStyle(param);
            // This #tmp1 has three extra varchar(50) key columns. GetRepot uses the same name with
            // fewer columns, so the drop guard also stops a leftover table of the other shape from
            // blocking this CREATE or the inserts that name the SKU columns.
            sql.Append(@"
IF OBJECT_ID('tempdb..#tmp1')<>0 DROP TABLE #tmp1;
CREATE TABLE #tmp1
(
    id BIGINT,
    merchant_id BIGINT,
    d_type INT,
    d_num INT,
    d_jsnums numeric(18, 2),
    yd_num INT,
    yd_jsnums numeric(18, 2),
    wd_num INT,
    wd_jsnums numeric(18, 2),
    b_num INT,
    b_jsnums numeric(18, 2),
    yb_num INT,
    yb_jsnums numeric(18, 2),
    wb_num INT,
    wb_jsnums numeric(18, 2),
    p_num INT,
    p_jsnums numeric(18, 2),
    yp_num INT,
    yp_jsnums numeric(18, 2),
    wp_num INT,
    wp_jsnums numeric(18, 2),
    ydbp_num INT,
    ydbp_jsnums numeric(18, 2),
	style_id varchar(50),
	color_id varchar(50),
	size_id varchar(50),
)");
            // Has the same order dependency as in GetRepot: each shipped insert selects request
            // ids already in #tmp1, so the blocks must keep this order. Shipped rows are also
            // grouped by SKU, so their quantities meet the request rows of the same SKU only in
            // the final grouping, not row by row.
            sql.Append(@"
--订货
insert into #tmp1(id,merchant_id,d_type,style_id,color_id,size_id,d_num,d_jsnums)
SELECT a.id,a.merchant_id,0,style_id,color_id,size_id,SUM(b.nums) AS d_num,SUM(b.nums * b.s_price) AS d_jsnums
FROM dbo.u_indent a,u_indentsub b,b_clothing c
WHERE a.id = b.code
and b.clothing_id=c.id
and ISNULL(a.sure, 0) > 0
and a.d_type = 0
and a.sure_date between @begdate and @enddate
and exists(select 1 from #jms jms where jms.id=a.merchant_id)
and exists(select 1 from #sty sty where sty.id=c.style_id)
GROUP BY a.id,a.merchant_id,style_id,color_id,size_id;

--已发订货
INSERT INTO #tmp1(id,merchant_id,d_type,style_id,color_id,size_id,yd_num,yd_jsnums)
SELECT a.id,a.merchant_id,0,style_id,color_id,size_id,SUM(b.nums) as yd_num,SUM(b.nums * b.s_price) AS yd_jsnums
FROM dbo.u_sell a,u_sellsub b,b_clothing c
WHERE a.id = b.code
and b.clothing_id=c.id
and ISNULL(a.sure, 0) > 0
and a.cz_id IN (SELECT id FROM dbo.u_quota WHERE cz_id IN (SELECT id FROM #tmp1 WHERE d_type=0))
and exists(select 1 from #jms jms where jms.id=a.merchant_id)
and exists(select 1 from #sty sty where sty.id=c.style_id)
GROUP BY a.id,a.merchant_id,style_id,color_id,size_id;

--补货
insert into #tmp1(id,merchant_id,d_type,style_id,color_id,size_id,b_num,b_jsnums)
SELECT a.id,a.merchant_id,1,style_id,color_id,size_id,SUM(b.nums) AS b_num,SUM(b.nums * b.s_price) AS b_jsnums
FROM dbo.u_indent a,u_indentsub b,b_clothing c
WHERE a.id = b.code
and b.clothing_id=c.id
and ISNULL(a.sure, 0) > 0
and a.d_type = 1
and a.sure_date between @begdate and @enddate
and exists(select 1 from #jms jms where jms.id=a.merchant_id)
and exists(select 1 from #sty sty where sty.id=c.style_id)
GROUP BY a.id,a.merchant_id,style_id,color_id,size_id;
--已发补货
insert into #tmp1(id,merchant_id,d_type,style_id,color_id,size_id,yb_num,yb_jsnums)
SELECT a.id,a.merchant_id,1,style_id,color_id,size_id,SUM(b.nums) as yb_num,SUM(b.nums * b.s_price) AS yb_jsnums
FROM dbo.u_sell a,u_sellsub b,b_clothing c
WHERE a.id = b.code
and b.clothing_id=c.id
AND ISNULL(a.sure, 0) > 0
AND a.cz_id IN (SELECT id FROM dbo.u_quota WHERE cz_id IN (SELECT id FROM #tmp1 WHERE d_type=1))
and exists(select 1 from #jms jms where jms.id=a.merchant_id)
and exists(select 1 from #sty sty where sty.id=c.style_id)
GROUP BY a.id,a.merchant_id,style_id,color_id,size_id;

--铺货
insert into #tmp1(id,merchant_id,d_type,style_id,color_id,size_id,p_num,p_jsnums)
SELECT a.id,a.merchant_id,2,style_id,color_id,size_id,SUM(b.nums) AS d_num,SUM(b.nums * b.s_price) AS d_jsnums
FROM dbo.u_indent a,u_indentsub b,b_clothing c
WHERE a.id = b.code
and b.clothing_id=c.id
and ISNULL(a.sure, 0) > 0
and a.d_type = 2
and a.sure_date between @begdate and @enddate
and exists(select 1 from #jms jms where jms.id=a.merchant_id)
and exists(select 1 from #sty sty where sty.id=c.style_id)
GROUP BY a.id,a.merchant_id,style_id,color_id,size_id;

--已发铺货
insert into #tmp1(id,merchant_id,d_type,style_id,color_id,size_id,yp_num,yp_jsnums)
SELECT a.id,a.merchant_id,2,style_id,color_id,size_id,SUM(b.nums) as yp_num,SUM(b.nums * b.s_price) AS yp_jsnums
FROM dbo.u_sell a,u_sellsub b,b_clothing c
WHERE a.id = b.code
and b.clothing_id=c.id
and ISNULL(a.sure, 0) > 0
and a.cz_id IN (SELECT id FROM dbo.u_quota WHERE cz_id IN (SELECT id FROM #tmp1 WHERE d_type=2))
and exists(select 1 from #jms jms where jms.id=a.merchant_id)
and exists(select 1 from #sty sty where sty.id=c.style_id)
GROUP BY a.id,a.merchant_id,style_id,color_id,size_id;

--已发订补铺货
insert into #tmp1(id,merchant_id,d_type,style_id,color_id,size_id,ydbp_num,ydbp_jsnums)
SELECT a.id,a.merchant_id,4,style_id,color_id,size_id,SUM(b.nums) as ydbp_num,SUM(b.nums * b.s_price) AS ydbp_jsnums
FROM dbo.u_sell a,u_sellsub b,b_clothing c
WHERE a.id = b.code
and b.clothing_id=c.id
and ISNULL(a.sure, 0) > 0
and a.cz_id IN (SELECT id FROM dbo.u_quota WHERE cz_id IN (SELECT id FROM #tmp1 WHERE d_num IS NOT NULL OR b_num IS NOT NULL OR p_num IS NOT NULL))
and exists(select 1 from #jms jms where jms.id=a.merchant_id)
and exists(select 1 from #sty sty where sty.id=c.style_id)
GROUP BY a.id,a.merchant_id,style_id,color_id,size_id;



");
            // The left joins keep SKUs whose style, color or size has no lookup row, with NULL
            // names. MAX only picks the one lookup value per group, because the grouping already
            // fixes style_id, color_id and size_id. f.showorder is in both GROUP BY and ORDER BY,
            // so sizes within a color sort by that value rather than by size_id. ORDER BY on a
            // SELECT INTO does not fix the row order of the new table; xuhao, numbered on the same
            // keys, carries the sequence.
            sql.Append(@"
select 
row_number() over(order by b.merchantid,style_id,color_id,f.showorder) as xuhao,
b.merchantid,b.s_name as merchant_name,MAX(c.styleid)styleid,max(c.s_name)stylename,max(d.colorname)colorname,MAX(d.colorid)colorid,MAX(sizeid)sizeid,f.showorder,
NULLIF(SUM(a.d_num),0) AS d_num,
NULLIF(SUM(a.d_jsnums),0) AS d_jsnums,
NULLIF(SUM(a.yd_num),0) AS yd_num,
NULLIF(SUM(a.yd_jsnums),0) AS yd_jsnums,
NULLIF(SUM(ISNULL(a.d_num, 0)) - SUM(ISNULL(a.yd_num, 0)),0) AS wd_num,
NULLIF(SUM(ISNULL(a.d_jsnums, 0) - ISNULL(a.yd_jsnums, 0)),0) AS wd_jsnums,
NULLIF(SUM(a.b_num),0) AS b_num,
NULLIF(SUM(a.b_jsnums),0) AS b_jsnums,
NULLIF(SUM(a.yb_num),0) AS yb_num,
NULLIF(SUM(a.yb_jsnums),0) AS yb_jsnums,
NULLIF(SUM(ISNULL(a.b_num, 0)) - SUM(ISNULL(a.yb_num, 0)),0) AS wb_num,
NULLIF(SUM(ISNULL(a.b_jsnums, 0) - ISNULL(a.yb_jsnums, 0)),0) AS wb_jsnums,
NULLIF(SUM(a.p_num),0) AS p_num,
NULLIF(SUM(a.p_jsnums),0) AS p_jsnums,
NULLIF(SUM(a.yp_num),0) AS yp_num,
NULLIF(SUM(a.yp_jsnums),0) AS yp_jsnums,
NULLIF(SUM(ISNULL(a.p_num, 0)) - SUM(ISNULL(a.yp_num, 0)),0) AS wp_num,
NULLIF(SUM(ISNULL(a.p_jsnums, 0) - ISNULL(a.yp_jsnums, 0)),0) AS wp_jsnums,
NULLIF(SUM(ISNULL(a.ydbp_num, 0)),0) AS ydbp_num,
NULLIF(SUM(ISNULL(a.ydbp_jsnums, 0)),0) AS ydbp_jsnums
into @@temptable
from #tmp1 a
INNER JOIN b_merchant b on a.merchant_id=b.id
left join b_style c on a.style_id=c.id
left join b_color d on a.color_id=d.id
left join b_size f on a.size_id=f.id
--WHERE (ISNULL(a.d_num,0)<>0 or ISNULL(a.b_num,0)<>0 or ISNULL(a.p_num,0)<>0)
GROUP BY b.merchantid,b.s_name,style_id,color_id,size_id,f.showorder
order by b.merchantid,style_id,color_id,f.showorder
");
            // Binds the dates the same way as GetRepot, and again they limit only the request
            // documents.
            sql.Execute(new { begdate = param.Get("filter_begdate").Value, enddate = param.Get("filter_enddate").Value });
            // Like GetRepot, returns only the builder's table name, not the rows.
            return sql.TableName;
        }
    }
}
