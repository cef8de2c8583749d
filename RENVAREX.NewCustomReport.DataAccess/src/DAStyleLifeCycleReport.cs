/*
 * Builds and runs one SQL batch that reports how styles move through production, arrival notices,
 * receipts, shipments to depots, returns and retail sales, alongside current depot and warehouse
 * stock. GetStyleLifeCycle first calls the builder's style and depot steps, then adds three stages
 * to the same SQL text. The first fills #table with one insert per source. The second collapses it
 * into #table_all per clothing and depot. The third selects the rollup picked by filter_dtype into
 * @@temptable. The two date filters bind once at execution, and the builder's TableName is
 * returned.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;


namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// Has no fields. All work happens inside GetStyleLifeCycle on a builder that is local to each
    /// call.
    /// </summary>
    public class DAStyleLifeCycleReport
    {
        /// <summary>
        /// Returns a table name, not rows. param must supply filter_begdate, filter_enddate and
        /// filter_dtype. The first two become SQL parameters. The third is compared as an exact
        /// string to choose the final SELECT.
        /// </summary>
        public string GetStyleLifeCycle(DbReport db, CloudParamEntity param)
        {
            // Every report statement is added to s.Sql and runs in the single Execute call at the
            // end. That is how later statements read #table and #table_all, which earlier
            // statements in the same text created.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // This call comes before any report text is added. Every insert below joins #sty on
            // clt.style_id, and none of the statements this method adds creates #sty.
            s.AddPowerStyle(param);
            // Each insert below joins #dpt on its depot id column, and #dpt is likewise never
            // created by this method's own statements.
            s.AddPowerDepot(param);

            // The dates stay as raw strings. They are handed to Execute as parameters rather than
            // spliced into the SQL text.
            string date_fr = param.Get("filter_begdate").Value;
            string date_to = param.Get("filter_enddate").Value;

            // Drops any leftover #table and #table_all first, so the CREATE does not collide on a
            // connection where they still exist. @ts is the inclusive day count: an end 9 days
            // after the start gives datediff 9 + 1 = 10, and a single day gives 1. With @ts = 10,
            // the later windows work out as follows. bdxs, dtpch and dtpth cover begin through
            // end. sdxs covers begin-10 through begin. ssdxs uses @sdrq = begin-10 and covers
            // begin-20 through begin-10. BETWEEN includes both ends.
            s.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#table') <> 0 DROP TABLE #table; 
IF OBJECT_ID('tempdb..#table_all') <> 0 DROP TABLE #table_all; 
DECLARE @sdrq DATETIME;
declare @ts INT;
set @ts= datediff(day,@filter_begdate,@filter_enddate)+1;

CREATE TABLE #table
(
    --id VARCHAR(50),
    --code VARCHAR(50),
    shdata DATETIME,  --上货期
	sczznums INT,     --生产制造
	dhtznums INT,	  --到货通知
	wrknums INT,	  --未入库
	rknums INT,		  --入库数
	dtpch INT,		  --店铺出货
	ljch INT,		  --累计出货
	dtpth INT,	      --店铺退货
	ljth INT,		  --累计退货
	bdxs INT,		  --本段销售
	sdxs INT,	      --上段销售
	ssdxs INT,	      --上上段销售
	ljxs INT,		  --累计销售
	dtpkc INT,		  --店铺库存
	zckc INT,		  --总仓库存
	style_id VARCHAR(50),
    clothing_id VARCHAR(50),
    depot_id VARCHAR(50)
);");
            // Each insert adds one row per (clothing_id, depot_id) with only its own count filled.
            // The INSERT column list maps by position, so the first select column lands in the
            // listed column whatever its alias says. Receipt, production and notice rows need sure
            // > 0, states = 2 and a depot with d_type = 0. Shipment, return and retail rows need
            // only sure > 0, and returns key on setdepot_id. shdata is the minimum sure_date
            // across both u_sell inserts, which makes it the earliest date overall. dtpkc sums
            // b_stock at d_type <> 0 depots, and zckc at d_type = 0 depots.
            s.Sql.AppendLine(@"
--入库数
insert into #table(rknums,clothing_id,depot_id)
select sum(ssub.nums) as dtpch,
	   clt.id,
	   s.depot_id
from dbo.u_indepot as s (nolock),
     dbo.u_indepotsub as ssub (nolock),
     dbo.b_clothing as clt (nolock),
	 dbo.b_depot as d (nolock),
     #dpt dpt ,
     #sty sty
where s.id = ssub.code
      and ssub.clothing_id = clt.id
      and clt.style_id = sty.id
      and s.depot_id = d.id AND d.id=dpt.id
      and s.sure > 0 AND s.states=2
	  and d.d_type = 0
group by clt.id,s.depot_id;
--生产制造
insert into #table(sczznums,clothing_id,depot_id)
select sum(ssub.nums) as sczznums,
	   clt.id,
	   s.depot_id
from dbo.u_make as s (nolock),
     dbo.u_makesub as ssub (nolock),
     dbo.b_clothing as clt (nolock),
	 dbo.b_depot as d (nolock),
     #dpt dpt ,
     #sty sty
where s.id = ssub.code
      and ssub.clothing_id = clt.id
      and clt.style_id = sty.id
      and s.depot_id = d.id AND d.id=dpt.id
      and s.sure > 0 AND s.states=2
	  and d.d_type = 0
group by clt.id,s.depot_id;
--到货通知
insert into #table(dhtznums,clothing_id,depot_id)
select sum(ssub.nums) as dhtznums,
	   clt.id,
	   s.depot_id
from dbo.u_indepotplan as s (nolock),
     dbo.u_indepotplansub as ssub (nolock),
     dbo.b_clothing as clt (nolock),
	 dbo.b_depot as d (nolock),
     #dpt dpt ,
     #sty sty
where s.id = ssub.code
      and ssub.clothing_id = clt.id
      and clt.style_id = sty.id
      and s.depot_id = d.id AND d.id=dpt.id
      and s.sure > 0 AND s.states=2
	  and d.d_type = 0
group by clt.id,s.depot_id;
--发货单店铺出货
INSERT INTO #table(shdata,dtpch,clothing_id,depot_id)
SELECT MIN(s.sure_date) AS shdata,
	   SUM(ssub.nums) AS dtpch,
	   clt.id,
	   s.depot_id
FROM dbo.u_sell AS s (NOLOCK),
     dbo.u_sellsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id,s.depot_id;
--发货单累计出货
INSERT INTO #table(shdata,ljch,clothing_id,depot_id)
SELECT MIN(s.sure_date) AS shdata,
       SUM(ssub.nums) AS ljch,
	   clt.id,
	   s.depot_id
FROM dbo.u_sell AS s (NOLOCK),
     dbo.u_sellsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
GROUP BY clt.id,s.depot_id;
--退货单店铺退货
INSERT INTO #table(dtpth,clothing_id,depot_id)
SELECT SUM(ssub.nums) AS dtpth,
	   clt.id,
	   s.setdepot_id
FROM dbo.u_outindentset AS s (NOLOCK),
     dbo.u_outindentsetsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.setdepot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id,s.setdepot_id;
--退货单累计退货
INSERT INTO #table(ljth,clothing_id,depot_id)
SELECT SUM(ssub.nums) AS ljth,
	   clt.id,
	   s.setdepot_id
FROM dbo.u_outindentset AS s (NOLOCK),
     dbo.u_outindentsetsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.setdepot_id = dpt.id
      AND s.sure > 0
GROUP BY clt.id,s.setdepot_id;
--本段销售
INSERT INTO #table(bdxs,clothing_id,depot_id)
SELECT SUM(ssub.nums) AS bdxs,
	   clt.id,
	   s.depot_id
FROM dbo.u_retail AS s (NOLOCK),
     dbo.u_retailsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY clt.id,s.depot_id;
--上段销售
INSERT INTO #table(sdxs,clothing_id,depot_id)
SELECT SUM(ssub.nums) AS sdxs,
	   clt.id,
	   s.depot_id
FROM dbo.u_retail AS s (NOLOCK),
     dbo.u_retailsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date BETWEEN DATEADD(dd,-@ts,@filter_begdate) AND @filter_begdate
GROUP BY clt.id,s.depot_id;
SET @sdrq=DATEADD(dd,-@ts,@filter_begdate);
--上上段销售
INSERT INTO #table(ssdxs,clothing_id,depot_id)
SELECT SUM(ssub.nums) AS ssdxs,
	   clt.id,
	   s.depot_id
FROM dbo.u_retail AS s (NOLOCK),
     dbo.u_retailsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date BETWEEN DATEADD(dd,-@ts,@sdrq) AND @sdrq
GROUP BY clt.id,s.depot_id;
--累计销售
INSERT INTO #table(ljxs,clothing_id,depot_id)
SELECT SUM(ssub.nums) AS ljxs,
	   clt.id,
	   s.depot_id
FROM dbo.u_retail AS s (NOLOCK),
     dbo.u_retailsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
GROUP BY clt.id,s.depot_id;
--店铺库存
insert into #table(dtpkc,clothing_id,depot_id)
select sum(s.k_num) as dtpkc,
	   clt.id,
	   s.depot_id
from dbo.b_stock as s (nolock),
     dbo.b_clothing as clt (nolock),
	 dbo.b_depot as d (nolock),
     #dpt dpt ,
     #sty sty
where clt.id = s.clothing_id
	  and clt.style_id = sty.id
      and s.depot_id = d.id AND d.id=dpt.id
	  and d.d_type <> 0
group by clt.id,s.depot_id;
--总仓库存
insert into #table(zckc,clothing_id,depot_id)
select sum(s.k_num) as zckc,
	   clt.id,
	   s.depot_id
from dbo.b_stock as s (nolock),
     dbo.b_clothing as clt (nolock),
	 dbo.b_depot as d (nolock),
     #dpt dpt ,
     #sty sty
where clt.id = s.clothing_id
	  and clt.style_id = sty.id
      and s.depot_id = d.id AND d.id=dpt.id
	  and d.d_type = 0
group by clt.id,s.depot_id;");
            // #table holds one row per source and per (clothing_id, depot_id), with only that
            // source's column filled and the rest NULL. Grouping collapses these into one row per
            // clothing and depot, and SUM skips the NULLs. wrknums is SUM(dhtznums) - SUM(rknums)
            // after grouping. A missing receipt sum counts as 0, so with no receipts it equals the
            // notice total. With no notices for that clothing and depot, the result is NULL.
            s.Sql.AppendLine(@"
SELECT  min(f.shdata) shdata,     --上货期
        SUM(f.sczznums) sczznums,     --生产制造
        SUM(f.dhtznums) dhtznums,     --到货通知
        SUM(f.wrknums) wrknums,     --未库数
	    SUM(f.rknums) rknums,     --入库数
	    SUM(f.dtpch) dtpch,	  --店铺出货
	    SUM(f.ljch) ljch,		  --累计出货
	    SUM(f.dtpth) dtpth,	  --店铺退货
	    SUM(f.ljth) ljth,		  --累计退货
	    SUM(f.bdxs) bdxs,		  --本段销售
	    SUM(f.sdxs) sdxs,	  --上段销售
	    SUM(f.ssdxs) ssdxs,	  --上上段销售
	    SUM(f.ljxs) ljxs,		  --累计销售
	    SUM(f.dtpkc) dtpkc,	  --店铺库存
	    SUM(f.zckc) zckc,		  --总仓库存
	    clothing_id,
        depot_id 
INTO    #table_all
FROM    (SELECT min(shdata) shdata,     --上货期
	            SUM(sczznums) sczznums, --生产制造
	            SUM(dhtznums) dhtznums, --到货通知
	            (SUM(dhtznums) - ISNULL(SUM(rknums),0)) wrknums,   --未入库
	            SUM(rknums) rknums,     --入库数
	            SUM(dtpch) dtpch,	  --店铺出货
	            SUM(ljch) ljch,		  --累计出货
	            SUM(dtpth) dtpth,	  --店铺退货
	            SUM(ljth) ljth,		  --累计退货
	            SUM(bdxs) bdxs,		  --本段销售
	            SUM(sdxs) sdxs,	      --上段销售
	            SUM(ssdxs) ssdxs,	  --上上段销售
	            SUM(ljxs) ljxs,		  --累计销售
	            SUM(dtpkc) dtpkc,	  --店铺库存
	            SUM(zckc) zckc,		  --总仓库存
	            clothing_id,
                depot_id 
           FROM #table a
           GROUP BY a.clothing_id,a.depot_id
        ) f
GROUP BY f.clothing_id,f.depot_id;");
            // The branches compare filter_dtype against distinct fixed strings, so at most one
            // final SELECT is added. Any other value means no statement writes @@temptable, and
            // the batch ends after #table_all. Each branch groups by its key columns plus
            // b.j_price, so one key with several prices yields several rows. This branch keys on
            // styleid and the style's descriptive columns, and numbers rows by styleid.
            if (param.Get("filter_dtype").Value == "按款式")
            {
                // Every branch repeats these formulas, with NULL sums counted as 0. dtpzkc adds
                // both stock sums. avgxs is bdxs per day: 25 over @ts 10 gives 2.50. kxt divides
                // dtpzkc by the rounded avgxs, so stock 100 gives 40.00. It is 0 when avgxs rounds
                // to 0.00, for example bdxs 1 over 300 days. cxb is ljxs over dtpzkc times 100, so
                // 60 over 100 gives 60.00, and it is 0 when there is no stock. rxb is ljxs over
                // rknums with no 100 factor, so 60 over 120 gives 0.50.
                s.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY b.styleid) AS xuhao,
        convert(char(10),min(a.shdata),120) as shdata,    
	    SUM(a.sczznums) sczznums,  
	    SUM(a.dhtznums) dhtznums,  
	    SUM(a.wrknums) wrknums,  
	    SUM(a.rknums) rknums,    
	    SUM(a.dtpch) dtpch,	  
	    SUM(a.ljch) ljch,		 
	    SUM(a.dtpth) dtpth,	 
	    SUM(a.ljth) ljth,		 
	    SUM(a.bdxs) bdxs,		  
	    SUM(a.sdxs) sdxs,	  
	    SUM(a.ssdxs) ssdxs,	 
	    SUM(a.ljxs) ljxs,		  
	    SUM(a.dtpkc) dtpkc,	  
	    SUM(a.zckc) zckc,
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) as dtpzkc,
CAST((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end) AS decimal(18,2)) avgxs,
CAST((case when 
CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))=0 
then 0 ELSE
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) *1.0/ CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))
end) as decimal(18,2)) kxt,
CAST((case when 
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) = 0 
THEN 0 else 
isnull(sum(a.ljxs),0) *1.0/(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0))
END)*100 AS decimal(18,2)) cxb, 
CAST((case when isnull(sum(a.rknums),0)=0 then 0 else isnull(sum(a.ljxs),0) *1.0/SUM(a.rknums) end) AS decimal(18,2)) as rxb,    
	    b.styleid,
	    b.s_name as style_name,
	    b.st_year,
	    b.st_month,
	    b.st_dl,
	    b.st_xl,
	    b.st_bd,
        b.j_price 
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
GROUP BY b.styleid,b.j_price,s_name,st_year,st_month,st_dl,st_xl,st_bd;");
            }
            // One row per style, color and price. The INNER JOIN to b_color drops clothing whose
            // color_id has no b_color row. Rows sharing a styleid get xuhao values in no fixed
            // order among themselves, because ROW_NUMBER orders only by styleid.
            if (param.Get("filter_dtype").Value == "按款式+颜色")
            {
                // min(a.shdata) is NULL for a group with no confirmed u_sell rows. Convert style
                // 120, cut to char(10), keeps only the yyyy-mm-dd part.
                s.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY b.styleid) AS xuhao,
        convert(char(10),min(a.shdata),120) as shdata,    
	    SUM(a.sczznums) sczznums,  
	    SUM(a.dhtznums) dhtznums,  
	    SUM(a.wrknums) wrknums, 
	    SUM(a.rknums) rknums,    
	    SUM(a.dtpch) dtpch,	  
	    SUM(a.ljch) ljch,		 
	    SUM(a.dtpth) dtpth,	 
	    SUM(a.ljth) ljth,		 
	    SUM(a.bdxs) bdxs,		  
	    SUM(a.sdxs) sdxs,	  
	    SUM(a.ssdxs) ssdxs,	 
	    SUM(a.ljxs) ljxs,		  
	    SUM(a.dtpkc) dtpkc,	  
	    SUM(a.zckc) zckc,
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) as dtpzkc,
CAST((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end) AS decimal(18,2)) avgxs,
CAST((case when 
CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))=0 
then 0 ELSE
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) *1.0/ CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))
end) as decimal(18,2)) kxt,
CAST((case when 
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) = 0 
THEN 0 else 
isnull(sum(a.ljxs),0) *1.0/(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0))
END)*100 AS decimal(18,2)) cxb, 
CAST((case when isnull(sum(a.rknums),0)=0 then 0 else isnull(sum(a.ljxs),0) *1.0/SUM(a.rknums) end) AS decimal(18,2)) as rxb,
        b.styleid,
        b.s_name as style_name,
	    b.st_year,
	    b.st_month,
	    b.st_dl,
	    b.st_xl,
	    b.st_bd,
        c.colorid,
        c.colorname,
        b.j_price 
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
INNER JOIN dbo.b_color c ON clo.color_id = c.id
GROUP BY b.styleid,b.s_name,b.st_year,b.st_month,b.st_dl,b.st_xl,b.st_bd,b.j_price,c.colorid,c.colorname;");
            }
            // Finest level. clo.sizeid joins the style and color keys, so a style and color yields
            // one row for each size present in #table_all.
            if (param.Get("filter_dtype").Value == "按明细")
            {
                // wrknums here sums differences already built per clothing and depot. A pair with
                // receipts but no notices carries NULL, and SUM skips it instead of adding a
                // negative amount.
                s.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY b.styleid) AS xuhao,
        convert(char(10),min(a.shdata),120) as shdata, 
	    SUM(a.sczznums) sczznums,  
	    SUM(a.dhtznums) dhtznums,  
	    SUM(a.wrknums) wrknums,    
	    SUM(a.rknums) rknums,    
	    SUM(a.dtpch) dtpch,	  
	    SUM(a.ljch) ljch,		 
	    SUM(a.dtpth) dtpth,	 
	    SUM(a.ljth) ljth,		 
	    SUM(a.bdxs) bdxs,		  
	    SUM(a.sdxs) sdxs,	  
	    SUM(a.ssdxs) ssdxs,	 
	    SUM(a.ljxs) ljxs,		  
	    SUM(a.dtpkc) dtpkc,	  
	    SUM(a.zckc) zckc,
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) as dtpzkc,
CAST((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end) AS decimal(18,2)) avgxs,
CAST((case when 
CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))=0 
then 0 ELSE
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) *1.0/ CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))
end) as decimal(18,2)) kxt,
CAST((case when 
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) = 0 
THEN 0 else 
isnull(sum(a.ljxs),0) *1.0/(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0))
END)*100 AS decimal(18,2)) cxb, 
CAST((case when isnull(sum(a.rknums),0)=0 then 0 else isnull(sum(a.ljxs),0) *1.0/SUM(a.rknums) end) AS decimal(18,2)) as rxb,
        b.styleid,
        b.s_name as style_name,
	    b.st_year,
	    b.st_month,
	    b.st_dl,
	    b.st_xl,
	    b.st_bd,
        c.colorid,
        c.colorname,
        clo.sizeid,
        b.j_price 
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
INNER JOIN dbo.b_color c ON clo.color_id = c.id
GROUP BY b.styleid,b.j_price,s_name,st_year,st_month,st_dl,st_xl,b.st_bd,clo.sizeid,c.colorid,c.colorname;");
            }
            // Rolls up by b.st_dl and price. Styles with no st_dl value form one NULL group. Rows
            // sharing st_dl get xuhao in no fixed order.
            if (param.Get("filter_dtype").Value == "按大类")
            {
                s.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY b.st_dl) AS xuhao,
        convert(char(10),min(a.shdata),120) as shdata, 
	    SUM(a.sczznums) sczznums,  
	    SUM(a.dhtznums) dhtznums,  
	    SUM(a.wrknums) wrknums,    
	    SUM(a.rknums) rknums,    
	    SUM(a.dtpch) dtpch,	  
	    SUM(a.ljch) ljch,		 
	    SUM(a.dtpth) dtpth,	 
	    SUM(a.ljth) ljth,		 
	    SUM(a.bdxs) bdxs,		  
	    SUM(a.sdxs) sdxs,	  
	    SUM(a.ssdxs) ssdxs,	 
	    SUM(a.ljxs) ljxs,		  
	    SUM(a.dtpkc) dtpkc,	  
	    SUM(a.zckc) zckc,
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) as dtpzkc,
CAST((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end) AS decimal(18,2)) avgxs,
CAST((case when 
CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))=0 
then 0 ELSE
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) *1.0/ CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))
end) as decimal(18,2)) kxt,
CAST((case when 
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) = 0 
THEN 0 else 
isnull(sum(a.ljxs),0) *1.0/(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0))
END)*100 AS decimal(18,2)) cxb, 
CAST((case when isnull(sum(a.rknums),0)=0 then 0 else isnull(sum(a.ljxs),0) *1.0/SUM(a.rknums) end) AS decimal(18,2)) as rxb,    
	    b.st_dl,
        b.j_price 
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
GROUP BY b.j_price,st_dl;");
            }
            // Rolls up by b.st_xl and price, numbered by st_xl. Ties among rows with the same
            // st_xl but different prices have no fixed order.
            if (param.Get("filter_dtype").Value == "按小类")
            {
                s.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY b.st_xl) AS xuhao,
        convert(char(10),min(a.shdata),120) as shdata,    
	    SUM(a.sczznums) sczznums,  
	    SUM(a.dhtznums) dhtznums,  
	    SUM(a.wrknums) wrknums, 
	    SUM(a.rknums) rknums,    
	    SUM(a.dtpch) dtpch,	  
	    SUM(a.ljch) ljch,		 
	    SUM(a.dtpth) dtpth,	 
	    SUM(a.ljth) ljth,		 
	    SUM(a.bdxs) bdxs,		  
	    SUM(a.sdxs) sdxs,	  
	    SUM(a.ssdxs) ssdxs,	 
	    SUM(a.ljxs) ljxs,		  
	    SUM(a.dtpkc) dtpkc,	  
	    SUM(a.zckc) zckc,
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) as dtpzkc,
CAST((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end) AS decimal(18,2)) avgxs,
CAST((case when 
CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))=0 
then 0 ELSE
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) *1.0/ CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))
end) as decimal(18,2)) kxt,
CAST((case when 
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) = 0 
THEN 0 else 
isnull(sum(a.ljxs),0) *1.0/(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0))
END)*100 AS decimal(18,2)) cxb, 
CAST((case when isnull(sum(a.rknums),0)=0 then 0 else isnull(sum(a.ljxs),0) *1.0/SUM(a.rknums) end) AS decimal(18,2)) as rxb,    
	    b.st_xl,
        b.j_price 
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
GROUP BY b.st_xl,b.j_price;");
            }
            // Rolls up by brand name, reached through b.brand_id in view_brand. Styles with no
            // matching view_brand row drop out, and brands sharing a name merge into one group per
            // price.
            if (param.Get("filter_dtype").Value == "按品牌")
            {
                s.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY c.name) AS xuhao,
        convert(char(10),min(a.shdata),120) as shdata,
	    SUM(a.sczznums) sczznums,  
	    SUM(a.dhtznums) dhtznums,  
	    SUM(a.wrknums) wrknums,     
	    SUM(a.rknums) rknums,    
	    SUM(a.dtpch) dtpch,	  
	    SUM(a.ljch) ljch,		 
	    SUM(a.dtpth) dtpth,	 
	    SUM(a.ljth) ljth,		 
	    SUM(a.bdxs) bdxs,		  
	    SUM(a.sdxs) sdxs,	  
	    SUM(a.ssdxs) ssdxs,	 
	    SUM(a.ljxs) ljxs,		  
	    SUM(a.dtpkc) dtpkc,	  
	    SUM(a.zckc) zckc,
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) as dtpzkc,
CAST((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end) AS decimal(18,2)) avgxs,
CAST((case when 
CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))=0 
then 0 ELSE
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) *1.0/ CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))
end) as decimal(18,2)) kxt,
CAST((case when 
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) = 0 
THEN 0 else 
isnull(sum(a.ljxs),0) *1.0/(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0))
END)*100 AS decimal(18,2)) cxb, 
CAST((case when isnull(sum(a.rknums),0)=0 then 0 else isnull(sum(a.ljxs),0) *1.0/SUM(a.rknums) end) AS decimal(18,2)) as rxb,
        c.name as band_name,
        b.j_price 
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
INNER JOIN dbo.view_brand c ON b.brand_id = c.id
GROUP BY c.name,b.j_price;");
            }
            // Rolls up by b.st_year and price, numbered by st_year.
            if (param.Get("filter_dtype").Value == "按年份")
            {
                s.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY b.st_year) AS xuhao,
        convert(char(10),min(a.shdata),120) as shdata, 
	    SUM(a.sczznums) sczznums,  
	    SUM(a.dhtznums) dhtznums,  
	    SUM(a.wrknums) wrknums,    
	    SUM(a.rknums) rknums,    
	    SUM(a.dtpch) dtpch,	  
	    SUM(a.ljch) ljch,		 
	    SUM(a.dtpth) dtpth,	 
	    SUM(a.ljth) ljth,		 
	    SUM(a.bdxs) bdxs,		  
	    SUM(a.sdxs) sdxs,	  
	    SUM(a.ssdxs) ssdxs,	 
	    SUM(a.ljxs) ljxs,		  
	    SUM(a.dtpkc) dtpkc,	  
	    SUM(a.zckc) zckc,
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) as dtpzkc,
CAST((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end) AS decimal(18,2)) avgxs,
CAST((case when 
CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))=0 
then 0 ELSE
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) *1.0/ CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))
end) as decimal(18,2)) kxt,
CAST((case when 
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) = 0 
THEN 0 else 
isnull(sum(a.ljxs),0) *1.0/(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0))
END)*100 AS decimal(18,2)) cxb, 
CAST((case when isnull(sum(a.rknums),0)=0 then 0 else isnull(sum(a.ljxs),0) *1.0/SUM(a.rknums) end) AS decimal(18,2)) as rxb,    
	    b.st_year,
        b.j_price 
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
GROUP BY b.st_year,b.j_price;");
            }
            // Rolls up by b.st_month and price, numbered by st_month.
            if (param.Get("filter_dtype").Value == "按季节")
            {
                s.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY b.st_month) AS xuhao,
        convert(char(10),min(a.shdata),120) as shdata,  
	    SUM(a.sczznums) sczznums,  
	    SUM(a.dhtznums) dhtznums,  
	    SUM(a.wrknums) wrknums,   
	    SUM(a.rknums) rknums,    
	    SUM(a.dtpch) dtpch,	  
	    SUM(a.ljch) ljch,		 
	    SUM(a.dtpth) dtpth,	 
	    SUM(a.ljth) ljth,		 
	    SUM(a.bdxs) bdxs,		  
	    SUM(a.sdxs) sdxs,	  
	    SUM(a.ssdxs) ssdxs,	 
	    SUM(a.ljxs) ljxs,		  
	    SUM(a.dtpkc) dtpkc,	  
	    SUM(a.zckc) zckc,
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) as dtpzkc,
CAST((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end) AS decimal(18,2)) avgxs,
CAST((case when 
CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))=0 
then 0 ELSE
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) *1.0/ CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))
end) as decimal(18,2)) kxt,
CAST((case when 
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) = 0 
THEN 0 else 
isnull(sum(a.ljxs),0) *1.0/(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0))
END)*100 AS decimal(18,2)) cxb, 
CAST((case when isnull(sum(a.rknums),0)=0 then 0 else isnull(sum(a.ljxs),0) *1.0/SUM(a.rknums) end) AS decimal(18,2)) as rxb,    
	    b.st_month,
        b.j_price 
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
GROUP BY b.st_month,b.j_price;");
            }
            // Rolls up by b.st_xz and price, numbered by st_xz.
            if (param.Get("filter_dtype").Value == "按类型")
            {
                s.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY b.st_xz) AS xuhao,
        convert(char(10),min(a.shdata),120) as shdata,
	    SUM(a.sczznums) sczznums,  
	    SUM(a.dhtznums) dhtznums,  
	    SUM(a.wrknums) wrknums,     
	    SUM(a.rknums) rknums,    
	    SUM(a.dtpch) dtpch,	  
	    SUM(a.ljch) ljch,		 
	    SUM(a.dtpth) dtpth,	 
	    SUM(a.ljth) ljth,		 
	    SUM(a.bdxs) bdxs,		  
	    SUM(a.sdxs) sdxs,	  
	    SUM(a.ssdxs) ssdxs,	 
	    SUM(a.ljxs) ljxs,		  
	    SUM(a.dtpkc) dtpkc,	  
	    SUM(a.zckc) zckc,
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) as dtpzkc,
CAST((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end) AS decimal(18,2)) avgxs,
CAST((case when 
CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))=0 
then 0 ELSE
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) *1.0/ CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))
end) as decimal(18,2)) kxt,
CAST((case when 
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) = 0 
THEN 0 else 
isnull(sum(a.ljxs),0) *1.0/(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0))
END)*100 AS decimal(18,2)) cxb, 
CAST((case when isnull(sum(a.rknums),0)=0 then 0 else isnull(sum(a.ljxs),0) *1.0/SUM(a.rknums) end) AS decimal(18,2)) as rxb,    
	    b.st_xz,
        b.j_price 
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
GROUP BY b.st_xz,b.j_price;");
            }
            // Groups by st_cloth and price.
            if (param.Get("filter_dtype").Value == "按布种")
            {
                // Like the other single-key branches, the output holds only its key and j_price
                // besides the measures. Readers of @@temptable therefore see a different column
                // set for each filter_dtype value.
                s.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY b.st_cloth) AS xuhao,
        convert(char(10),min(a.shdata),120) as shdata,
	    SUM(a.sczznums) sczznums,  
	    SUM(a.dhtznums) dhtznums,  
	    SUM(a.wrknums) wrknums,     
	    SUM(a.rknums) rknums,    
	    SUM(a.dtpch) dtpch,	  
	    SUM(a.ljch) ljch,		 
	    SUM(a.dtpth) dtpth,	 
	    SUM(a.ljth) ljth,		 
	    SUM(a.bdxs) bdxs,		  
	    SUM(a.sdxs) sdxs,	  
	    SUM(a.ssdxs) ssdxs,	 
	    SUM(a.ljxs) ljxs,		  
	    SUM(a.dtpkc) dtpkc,	  
	    SUM(a.zckc) zckc,
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) as dtpzkc,
CAST((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end) AS decimal(18,2)) avgxs,
CAST((case when 
CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))=0 
then 0 ELSE
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) *1.0/ CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))
end) as decimal(18,2)) kxt,
CAST((case when 
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) = 0 
THEN 0 else 
isnull(sum(a.ljxs),0) *1.0/(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0))
END)*100 AS decimal(18,2)) cxb, 
CAST((case when isnull(sum(a.rknums),0)=0 then 0 else isnull(sum(a.ljxs),0) *1.0/SUM(a.rknums) end) AS decimal(18,2)) as rxb,    
	    b.st_cloth,
        b.j_price 
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
GROUP BY b.st_cloth,b.j_price;");
            }
            // Rolls up by b.st_sex and price, numbered by st_sex.
            if (param.Get("filter_dtype").Value == "按性别")
            {
                s.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY b.st_sex) AS xuhao,
        convert(char(10),min(a.shdata),120) as shdata,  
	    SUM(a.sczznums) sczznums,  
	    SUM(a.dhtznums) dhtznums,  
	    SUM(a.wrknums) wrknums,   
	    SUM(a.rknums) rknums,    
	    SUM(a.dtpch) dtpch,	  
	    SUM(a.ljch) ljch,		 
	    SUM(a.dtpth) dtpth,	 
	    SUM(a.ljth) ljth,		 
	    SUM(a.bdxs) bdxs,		  
	    SUM(a.sdxs) sdxs,	  
	    SUM(a.ssdxs) ssdxs,	 
	    SUM(a.ljxs) ljxs,		  
	    SUM(a.dtpkc) dtpkc,	  
	    SUM(a.zckc) zckc,
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) as dtpzkc,
CAST((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end) AS decimal(18,2)) avgxs,
CAST((case when 
CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))=0 
then 0 ELSE
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) *1.0/ CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))
end) as decimal(18,2)) kxt,
CAST((case when 
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) = 0 
THEN 0 else 
isnull(sum(a.ljxs),0) *1.0/(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0))
END)*100 AS decimal(18,2)) cxb, 
CAST((case when isnull(sum(a.rknums),0)=0 then 0 else isnull(sum(a.ljxs),0) *1.0/SUM(a.rknums) end) AS decimal(18,2)) as rxb,    
	    b.st_sex,
        b.j_price 
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
GROUP BY b.st_sex,b.j_price;");
            }
            // The compared string uses full-width parentheses, so a value written with ASCII
            // parentheses matches no branch. Rolls up by b.st_type and price.
            if (param.Get("filter_dtype").Value == "按系列（种类）")
            {
                s.Sql.AppendLine(@"
select  ROW_NUMBER() OVER (ORDER BY b.st_type) AS xuhao,
        convert(char(10),min(a.shdata),120) as shdata,  
	    SUM(a.sczznums) sczznums,  
	    SUM(a.dhtznums) dhtznums,  
	    SUM(a.wrknums) wrknums,   
	    SUM(a.rknums) rknums,    
	    SUM(a.dtpch) dtpch,	  
	    SUM(a.ljch) ljch,		 
	    SUM(a.dtpth) dtpth,	 
	    SUM(a.ljth) ljth,		 
	    SUM(a.bdxs) bdxs,		  
	    SUM(a.sdxs) sdxs,	  
	    SUM(a.ssdxs) ssdxs,	 
	    SUM(a.ljxs) ljxs,		  
	    SUM(a.dtpkc) dtpkc,	  
	    SUM(a.zckc) zckc,
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) as dtpzkc,
CAST((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end) AS decimal(18,2)) avgxs,
CAST((case when 
CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))=0 
then 0 ELSE
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) *1.0/ CAST(((case when @ts = 0 then 0 else isnull(sum(a.bdxs),0) *1.0/@ts end)) as decimal(18,2))
end) as decimal(18,2)) kxt,
CAST((case when 
(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0)) = 0 
THEN 0 else 
isnull(sum(a.ljxs),0) *1.0/(isnull(sum(a.dtpkc),0) + isnull(sum(a.zckc),0))
END)*100 AS decimal(18,2)) cxb, 
CAST((case when isnull(sum(a.rknums),0)=0 then 0 else isnull(sum(a.ljxs),0) *1.0/SUM(a.rknums) end) AS decimal(18,2)) as rxb,    
	    b.st_type,
        b.j_price 
INTO @@temptable
from #table_all a
INNER JOIN dbo.b_clothing clo on a.clothing_id=clo.id
INNER JOIN dbo.b_style b ON clo.style_id = b.id
GROUP BY b.st_type,b.j_price;");
            }
            // Runs the whole accumulated text once. The anonymous object's property names match
            // @filter_begdate and @filter_enddate in the SQL. Nothing is added after this point,
            // so the branch choice must already be made.
            s.Execute(new
            {
                filter_begdate = date_fr,
                filter_enddate = date_to                
            });
            // Reads TableName from the builder after the run. The caller gets this name, not the
            // selected rows.
            return s.TableName;
        }
    }
}
