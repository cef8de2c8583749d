/*
 * Builds cargo-tracking report tables in SQL Server. Each method appends one T-SQL script to a
 * SqlBuilderEntity, executes it with a begin/end date pair, and returns the table name the builder
 * then reports. Each script first collects confirmed u_moveplan rows in the date window and
 * attaches the u_move and u_msell documents whose cz_id points at each plan. It then adds
 * confirmed u_move and u_msell documents that have no cz_id, and joins depot and merchant names
 * into the final table. GetStyleInfo and GetStyleInfo2 work per document using header totals,
 * while GetStyleInfo3 and GetStyleInfo4 work per SKU line and also filter on #sty; within each
 * pair the scripts differ only in whether #dpt is matched against depot_id or setdepot_id.
 */
using System.Linq;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;
namespace RENVAREX.DefineReport.DataAccess
{
	/// <summary>
	/// Holds no fields, so the four methods share no state and can be called in any order. Each
	/// script drops and rebuilds #tempplan and #tempplansub if they already exist before filling
	/// them.
	/// </summary>
	public class DACargoTracking
	{
		        /// <summary>
		        /// Document-level tracking keyed to the receiving side: plans and direct transfers
		        /// qualify when depot_id, reported as get_depot_id, is in #dpt and sure_date falls
		        /// inside the inclusive BETWEEN window. Output rows are numbered xhao by d_type,
		        /// then newest sure_date first. cyznums is plan quantity minus sent quantity, e.g.
		        /// znums 100 with setznums 60 gives 40, and with no confirmed document gives 100.
		        /// Rows whose depot or merchant ids on either side are missing from b_depot or
		        /// b_merchant are dropped by the inner joins.
		        /// </summary>
		        public string GetStyleInfo(DbReport db, CloudParamEntity p)
        {
            // One builder per call, bound to db; the two Add calls and the script below all go
            // through this instance before Execute, so nothing carries over from the other
            // methods.
            SqlBuilderEntity Builder = new SqlBuilderEntity(db);
            // Called with the report parameters before the script is appended. This script never
            // reads #sty; only GetStyleInfo3 and GetStyleInfo4 join to it.
            Builder.AddPowerStyle(p);
            // The script reads #dpt by id without creating it, so #dpt must exist when the script
            // runs. This call is made before the script is appended. An empty #dpt yields an empty
            // report, because plans use EXISTS on it and direct documents inner-join it.
            Builder.AddPowerDepot(p);
            // In #tempplansub, a plan LEFT JOINed to two u_move rows becomes two rows, and a plan
            // with none keeps one row with NULL code. The UPDATE then covers plans that have
            // u_msell links: setznums and getznums become sums over all of that plan's confirmed
            // or received u_msell rows, e.g. 30 sent and received plus 20 sent only gives 50 and
            // 30, while code and dates come from one matched u_msell row. Direct rows need an
            // empty or NULL cz_id, carry '' for planid, plan_id and ov_sure, and, having passed
            // sure>=1, always get setznums equal to znums.
            Builder.Sql.AppendLine(@"               
----选择仓店
--if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
--select id into #dpt from f100_power.dbo.power_dpt0001 where selection=1 and access = 1;

--declare @filter_begdate datetime ,@filter_enddate datetime ,@twofilter_begdate datetime,@twofilter_enddate datetime 
--set @filter_begdate='2019-05-01 00:00:00.000'
--set @filter_enddate='2019-05-09 23:59:59.998'

/*查参照单据*/
--按单跟踪 
IF OBJECT_ID('tempdb.dbo.#tempplan') <> 0 DROP TABLE #tempplan;   
SELECT (CASE WHEN b.d_type=0 THEN '同区通知' WHEN b.d_type=1 THEN '跨区通知' END) AS d_type, 
       (CASE WHEN ISNULL(b.ov_sure,0)=0 THEN '未结案'WHEN ISNULL(b.ov_sure,0)=1 THEN '已结案'END) AS ov_sure,
       b.salestype,b.code AS plan_id,b.id AS planid,b.setmerchant_id,b.setdepot_id,
       b.merchant_id,b.depot_id,b.sure_date,b.sure_name,b.znums,b.jpsums,b.xpsums,b.spsums, b.comment
INTO #tempplan
FROM u_moveplan b (NOLOCK)
WHERE ISNULL(b.sure,0)>=1 and  b.sure_date between @filter_begdate and @filter_enddate
AND EXISTS(select 1 FROM #dpt t1 where b.depot_id=t1.id)  	

--更新同区数据
IF OBJECT_ID('tempdb.dbo.#tempplansub') <> 0 DROP TABLE #tempplansub;       
SELECT a.d_type,a.salestype,a.ov_sure,a.planid,a.plan_id,a.setmerchant_id,a.setdepot_id,a.merchant_id,
a.depot_id,a.sure_date,a.sure_name,a.znums,a.jpsums,a.xpsums,a.spsums,b.code,
(CASE WHEN ISNULL(b.sure,0)>=1 THEN b.znums END) AS setznums,b.sure_date as setsure_date,
(CASE WHEN ISNULL(b.get_sure,0)>=1 THEN b.znums END) AS getznums,b.getsure_date, b.comment,b.selltype
INTO #tempplansub
FROM #tempplan a 
LEFT JOIN dbo.u_move b (NOLOCK) on a.planid=b.cz_id 

--更新跨区数据
UPDATE a SET a.code=b.code,a.setznums=(SELECT SUM(b2.znums) FROM dbo.u_msell b2 (NOLOCK) WHERE b2.cz_id=a.planid AND ISNULL(b2.sure,0)>=1),
a.setsure_date=b.sure_date,a.getznums=(SELECT SUM(b2.znums) FROM dbo.u_msell b2 (NOLOCK) WHERE b2.cz_id=a.planid AND ISNULL(b2.get_sure,0)>=1),
a.getsure_date=b.getsure_date
FROM #tempplansub a 
INNER JOIN dbo.u_msell b (NOLOCK) ON a.planid=b.cz_id 

/*查直接调拨*/
--同区直发调拨
insert into #tempplansub
(
d_type,salestype,ov_sure,planid,plan_id,setmerchant_id,setdepot_id,merchant_id,
depot_id,sure_date,sure_name,znums,jpsums,xpsums,spsums,code,setznums,setsure_date,
getznums,getsure_date, comment,selltype
)
select 
'同区直发' as d_type,a.salestype,''as ov_sure ,
'' as planid,'' as plan_id,a.setmerchant_id,a.setdepot_id,a.merchant_id,
a.depot_id,a.sure_date,a.sure_name,a.znums,a.jpsums,a.xpsums,a.spsums,a.code,
(CASE WHEN ISNULL(a.sure,0)>=1 THEN a.znums END) AS setznums,a.sure_date as setsure_date,
(CASE WHEN ISNULL(a.get_sure,0)>=1 THEN a.znums 
      WHEN ISNULL(a.get_sure,0)=0 THEN 0 
END) AS getznums,a.getsure_date, a.comment,a.selltype
from u_move a inner join #dpt b on a.depot_id=b.id
where isnull(a.sure,0)>=1 and a.sure_date between @filter_begdate and @filter_enddate
      and isnull(a.cz_id,'')=''

--跨区直发调拨
insert into #tempplansub
(
d_type,salestype,ov_sure,planid,plan_id,setmerchant_id,setdepot_id,merchant_id,
depot_id,sure_date,sure_name,znums,jpsums,xpsums,spsums,code,setznums,setsure_date,
getznums,getsure_date, comment,selltype
)
select 
'跨区直发' as d_type,a.salestype,''as ov_sure ,
'' as planid,'' as plan_id,a.setmerchant_id,a.setdepot_id,a.merchant_id,
a.depot_id,a.sure_date,a.sure_name,a.znums,a.jpsums,a.xpsums,a.spsums,a.code,
(CASE WHEN ISNULL(a.sure,0)>=1 THEN a.znums END) AS setznums,a.sure_date as setsure_date,
(CASE WHEN ISNULL(a.get_sure,0)>=1 THEN a.znums 
      WHEN ISNULL(a.get_sure,0)=0 THEN 0 
END) AS getznums,a.getsure_date, a.comment,a.selltype
from u_msell a inner join #dpt b on a.depot_id=b.id
where isnull(a.sure,0)>=1 and a.sure_date between @filter_begdate and @filter_enddate
      and isnull(a.cz_id,'')=''

--汇总生成查询表
SELECT ROW_NUMBER()OVER(ORDER BY a.d_type,a.sure_date DESC) AS xhao,a.d_type,a.salestype,a.ov_sure,
a.plan_id,c.merchantid AS get_merchantid,c.s_name AS get_mercants_name,b.depotid AS get_depot_id,
b.s_name AS get_depots_name,f.merchantid AS set_merchantid,f.s_name AS set_mercants_name,
d.depotid AS set_depot_id,d.s_name AS set_depots_name,CONVERT(VARCHAR(10),a.sure_date,126) AS plan_sure_date,
a.sure_name AS plan_sure_name,a.znums AS plan_znums,a.code AS move_id,ISNULL(a.setznums,0) AS setznums,
ISNULL(a.getznums,0) as getznums,ISNULL(a.znums,0)-ISNULL(a.setznums,0) AS cyznums,
CONVERT(VARCHAR(10),a.setsure_date,126) AS setsure_date,CONVERT(VARCHAR(10),a.getsure_date,126) AS getsure_date, a.comment,a.selltype
INTO @@temptable
FROM #tempplansub a 
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_merchant c (NOLOCK) ON a.merchant_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_merchant f (NOLOCK) ON a.setmerchant_id=f.id
ORDER BY a.d_type,a.sure_date DESC");
            // The script reads only these two @ variables, under exactly these names. Both bound
            // the BETWEEN tests on plans and direct documents, so a row dated exactly at the end
            // value is included.
            Builder.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
            // Returns Builder.TableName as read after Execute; the method itself hands back no
            // rows.
            return Builder.TableName;
        }
		        /// <summary>
		        /// SKU-line tracking on the receiving side: the same flow as GetStyleInfo, but
		        /// every plan and document is expanded through its sub-table to one row per
		        /// clothing_id, and rows are limited to styles in #sty as well as depots in #dpt.
		        /// Plan-line amounts are computed as price times nums, e.g. j_price 25 and nums 4
		        /// give jpsums 100. The final table adds style, color and size codes plus three
		        /// style prices.
		        /// </summary>
		        public string GetStyleInfo3(DbReport db, CloudParamEntity p)
        {
            // Separate builder instance, so nothing from the other methods' scripts carries into
            // this one.
            SqlBuilderEntity Builder = new SqlBuilderEntity(db);
            // The script filters on #sty.id through EXISTS for plan lines and through an inner
            // join for direct lines, so #sty must exist when the script runs, and an empty #sty
            // yields no rows.
            Builder.AddPowerStyle(p);
            // Plan lines match #dpt on depot_id through EXISTS, and direct lines inner-join it on
            // depot_id.
            Builder.AddPowerDepot(p);
            // Per-SKU matching needs both keys: u_movesub joins on the document id and the same
            // clothing_id, so a confirmed u_move that lacks a plan's SKU leaves that line's
            // setznums NULL, reported as 0. The UPDATE inner-joins u_msellsub on clothing_id too,
            // so it touches only lines whose SKU appears in a linked u_msell, and each sum is per
            // planid plus clothing_id. Lines without matching b_clothing, b_style, b_color or
            // b_size rows are dropped. The closing LEFT JOIN to b_style matches on the styleid
            // code and leaves the three style prices NULL when no style has that code.
            Builder.Sql.AppendLine(@"               
----选择仓店
--if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
--select id into #dpt from f100_power.dbo.power_dpt0001 where selection=1 and access = 1;

--declare @filter_begdate datetime ,@filter_enddate datetime ,@twofilter_begdate datetime,@twofilter_enddate datetime 
--set @filter_begdate='2019-05-01 00:00:00.000'
--set @filter_enddate='2019-05-09 23:59:59.998'

--按单跟踪 
IF OBJECT_ID('tempdb.dbo.#tempplan') <> 0
    DROP TABLE #tempplan
    ;
SELECT (CASE
            WHEN b.d_type = 0 THEN
                '同区通知'
            WHEN b.d_type = 1 THEN
                '跨区通知'
        END
       ) AS d_type
     , (CASE
            WHEN ISNULL(b.ov_sure, 0) = 0 THEN
                '未结案'
            WHEN ISNULL(b.ov_sure, 0) = 1 THEN
                '已结案'
        END
       ) AS ov_sure
     , b.salestype
     , b.code AS plan_id
     , b.id AS planid
     , b.setmerchant_id
     , b.setdepot_id
     , b.merchant_id
     , b.depot_id
     , b.sure_date
     , b.sure_name
     , c.nums as znums
     , c.j_price*c.nums as jpsums
     , c.x_price*c.nums as xpsums
     , c.s_price*c.nums as spsums
     , c.nums
     , c.j_price
     , c.x_price
     , c.s_price
     , style.styleid
     , style.s_name
     , color.colorid
     , color.colorname
     , size.sizeid
     , sku.id clothing_id
     , b.comment
INTO
    #tempplan
FROM u_moveplan b (NOLOCK)
INNER JOIN u_moveplansub c (NOLOCK) ON c.code = b.id
INNER JOIN b_clothing sku ON sku.id = c.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE ISNULL(b.sure, 0) >= 1
      AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate
      AND EXISTS
(
    SELECT 1 FROM #dpt t1 WHERE b.depot_id = t1.id
)
AND EXISTS
(
    SELECT 1 FROM #sty t1 WHERE style.id = t1.id
)
;

--更新同区数据
IF OBJECT_ID('tempdb.dbo.#tempplansub') <> 0
    DROP TABLE #tempplansub
    ;
SELECT
    a.d_type
  , a.salestype
  , a.ov_sure
  , a.planid
  , a.plan_id
  , a.setmerchant_id
  , a.setdepot_id
  , a.merchant_id
  , a.depot_id
  , a.sure_date
  , a.sure_name
  , a.znums
  , a.jpsums
  , a.xpsums
  , a.spsums
  , a.nums
  , a.j_price
  , a.x_price
  , a.s_price
  , a.styleid
  , a.s_name
  , a.colorid
  , a.colorname
  , a.sizeid
  , b.code
  , a.clothing_id
  , (CASE
         WHEN ISNULL(b.sure, 0) >= 1 THEN
             c.nums
     END
    ) AS setznums
  , b.sure_date AS setsure_date
  , (CASE
         WHEN ISNULL(b.get_sure, 0) >= 1 THEN
             c.nums
     END
    ) AS getznums
  , b.getsure_date
  , b.comment
  , b.selltype 
INTO
    #tempplansub
FROM #tempplan a
LEFT JOIN dbo.u_move b (NOLOCK) ON a.planid = b.cz_id
LEFT JOIN u_movesub c (NOLOCK) ON c.code = b.id
                                  AND c.clothing_id = a.clothing_id


--更新跨区数据
UPDATE
    a
SET
    a.code = b.code
  , a.setznums = (SELECT SUM(c2.nums) FROM dbo.u_msell b2 (NOLOCK)
                  INNER JOIN u_msellsub c2 (NOLOCK) ON c2.code = b2.id
                  WHERE b2.cz_id = a.planid AND c2.clothing_id = a.clothing_id
                        AND ISNULL(b2.sure, 0) >= 1
                 )
  , a.setsure_date = b.sure_date
  , a.getznums = (SELECT SUM(c2.nums) FROM dbo.u_msell b2 (NOLOCK)
                  INNER JOIN u_msellsub c2 (NOLOCK) ON c2.code = b2.id
                  WHERE b2.cz_id = a.planid AND c2.clothing_id = a.clothing_id
                        AND ISNULL(b2.get_sure, 0) >= 1
                 )
  , a.getsure_date = b.getsure_date
FROM #tempplansub a
INNER JOIN dbo.u_msell b (NOLOCK) ON a.planid = b.cz_id
INNER JOIN u_msellsub c (NOLOCK) ON c.code = b.id
                                    AND c.clothing_id = a.clothing_id


--查询直发数据
--同区直发
insert into #tempplansub
(  d_type
  , salestype
  , ov_sure
  , planid
  , plan_id
  , setmerchant_id
  , setdepot_id
  , merchant_id
  , depot_id
  , sure_date
  , sure_name
  , znums
  , jpsums
  , xpsums
  , spsums
  , nums
  , j_price
  , x_price
  , s_price
  , styleid
  , s_name
  , colorid
  ,colorname
  , sizeid
  , code
  , clothing_id,setznums,setsure_date,getznums,getsure_date
  , comment
  , selltype
)
select 
	'同区直发' as d_type
  , salestype
  , ''as ov_sure
  , ''as planid
  , ''as plan_id
  , setmerchant_id
  , setdepot_id
  , merchant_id
  , depot_id
  , sure_date
  , sure_name
  , nums AS ZNUMS
  , jpsums
  , xpsums
  , spsums
  , nums
  , b.j_price
  , b.x_price
  , b.s_price
  , style.styleid
  , style.s_name
  , color.colorid
  ,color.colorname
  , size.sizeid
  , a.code
  , clothing_id,
  (CASE WHEN ISNULL(a.sure,0)>=1 THEN b.nums END) AS setznums,a.sure_date as setsure_date,
  (CASE WHEN ISNULL(a.get_sure,0)>=1 THEN b.nums
      WHEN ISNULL(a.get_sure,0)=0 THEN 0 
END) AS getznums,a.getsure_date
  , a.comment,a.selltype
from  u_move a inner join u_movesub b on a.id=b.code
inner join #dpt dep on a.depot_id=dep.id
INNER JOIN b_clothing sku ON sku.id = b.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
inner join #sty sty on style.id=sty.id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE ISNULL(a.sure, 0) >= 1
      AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
	  and isnull(a.cz_id,'')=''

--跨区直发
insert into #tempplansub
(  d_type
  , salestype
  , ov_sure
  , planid
  , plan_id
  , setmerchant_id
  , setdepot_id
  , merchant_id
  , depot_id
  , sure_date
  , sure_name
  , znums
  , jpsums
  , xpsums
  , spsums
  , nums
  , j_price
  , x_price
  , s_price
  , styleid
  , s_name
  , colorid
  ,colorname
  , sizeid
  , code
  , clothing_id,setznums,setsure_date,getznums,getsure_date
  , comment
  , selltype
)
select 
	'跨区直发' as d_type
  , salestype
  , ''as ov_sure
  , ''as planid
  , ''as plan_id
  , setmerchant_id
  , setdepot_id
  , merchant_id
  , depot_id
  , sure_date
  , sure_name
  ,  nums AS ZNUMS
  , jpsums
  , xpsums
  , spsums
  , nums
  , b.j_price
  , b.x_price
  , b.s_price
  , style.styleid
  , style.s_name
  , color.colorid
  ,color.colorname
  , size.sizeid
  , a.code
  , clothing_id,
  (CASE WHEN ISNULL(a.sure,0)>=1 THEN b.nums END) AS setznums,a.sure_date as setsure_date,
  (CASE WHEN ISNULL(a.get_sure,0)>=1 THEN b.nums
      WHEN ISNULL(a.get_sure,0)=0 THEN 0 
END) AS getznums,a.getsure_date
  , a.comment,a.selltype
from  u_msell a inner join u_msellsub b on a.id=b.code
inner join #dpt dep on a.depot_id=dep.id
INNER JOIN b_clothing sku ON sku.id = b.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
inner join #sty sty on style.id=sty.id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE ISNULL(a.sure, 0) >= 1
      AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
	  and isnull(a.cz_id,'')=''

--汇总生成查询表
SELECT
    ROW_NUMBER() OVER (ORDER BY a.d_type,a.sure_date DESC) AS xhao
  , a.d_type
  , a.salestype
  , a.ov_sure
  , a.plan_id
  , c.merchantid AS get_merchantid
  , c.s_name AS get_mercants_name
  , b.depotid AS get_depot_id
  , b.s_name AS get_depots_name
  , f.merchantid AS set_merchantid
  , f.s_name AS set_mercants_name
  , d.depotid AS set_depot_id
  , d.s_name AS set_depots_name
  , CONVERT(VARCHAR(10), a.sure_date, 126) AS plan_sure_date
  , a.sure_name AS plan_sure_name
  , a.nums AS plan_znums
  , a.code AS move_id
  , ISNULL(a.setznums, 0) AS setznums
  , ISNULL(a.getznums, 0) AS getznums
  , ISNULL(a.znums, 0) - ISNULL(a.setznums, 0) AS cyznums
  , CONVERT(VARCHAR(10), a.setsure_date, 126) AS setsure_date
  , CONVERT(VARCHAR(10), a.getsure_date, 126) AS getsure_date
  , a.styleid style_code
  , a.s_name style_name
  , a.colorid color_code
  , a.colorname color_name
  , a.sizeid size_code
  , a.comment
  , a.selltype
  ,style.x_price as style_x_price,style.k_price as style_k_price,style.px_price as style_px_price
INTO @@temptable
FROM #tempplansub a
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_merchant c (NOLOCK) ON a.merchant_id = c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id = d.id
INNER JOIN dbo.b_merchant f (NOLOCK) ON a.setmerchant_id = f.id
left join b_style(nolock) style on a.styleid = style.styleid
ORDER BY a.d_type,a.sure_date DESC;
");
            // Same two date keys as the other methods; plan and direct-document sure_date must
            // fall between them, inclusive.
            Builder.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
            // Only the builder's table name comes back, as in GetStyleInfo.
            return Builder.TableName;
        }
		        /// <summary>
		        /// Document-level tracking keyed to the sending side: identical to GetStyleInfo
		        /// except that plans and direct transfers qualify when setdepot_id, reported as
		        /// set_depot_id, is in #dpt. A transfer whose depot_id and setdepot_id are both
		        /// selected therefore appears in the results of both methods.
		        /// </summary>
		        public string GetStyleInfo2(DbReport db, CloudParamEntity p)
        {
            // Own builder per call, as in the other methods.
            SqlBuilderEntity Builder = new SqlBuilderEntity(db);
            // #sty is not read by this script either.
            Builder.AddPowerStyle(p);
            // Here #dpt is matched against setdepot_id for both plans and direct documents, so the
            // selection applies to the sending depot.
            Builder.AddPowerDepot(p);
            // The linked-document steps apply no depot filter: once a plan qualifies through its
            // setdepot_id, every u_move and u_msell carrying its id in cz_id is attached, whatever
            // depots those documents use. The final inner joins still need b_depot and b_merchant
            // rows for both sides, so a plan whose receiving depot or merchant is missing from
            // those tables drops out even after passing the filter.
            Builder.Sql.AppendLine(@"

                ----选择仓店
                --if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
                --select id into #dpt from f100_power.dbo.power_dpt0001 where selection=1 and access = 1;

                --declare @filter_begdate datetime ,@filter_enddate datetime ,@twofilter_begdate datetime,@twofilter_enddate datetime 
                --set @filter_begdate='2019-05-01 00:00:00.000'
                --set @filter_enddate='2019-05-09 23:59:59.998'

                /*查参照单据*/
                --按单跟踪 
                IF OBJECT_ID('tempdb.dbo.#tempplan') <> 0 DROP TABLE #tempplan;   
                SELECT (CASE WHEN b.d_type=0 THEN '同区通知' WHEN b.d_type=1 THEN '跨区通知' END) AS d_type, 
                       (CASE WHEN ISNULL(b.ov_sure,0)=0 THEN '未结案'WHEN ISNULL(b.ov_sure,0)=1 THEN '已结案'END) AS ov_sure,
                       b.salestype,b.code AS plan_id,b.id AS planid,b.setmerchant_id,b.setdepot_id,
                       b.merchant_id,b.depot_id,b.sure_date,b.sure_name,b.znums,b.jpsums,b.xpsums,b.spsums, b.comment
                INTO #tempplan
                FROM u_moveplan b (NOLOCK)
                WHERE ISNULL(b.sure,0)>=1 and  b.sure_date between @filter_begdate and @filter_enddate
                AND EXISTS(select 1 FROM #dpt t1 where b.setdepot_id=t1.id)  	

                --更新同区数据
                IF OBJECT_ID('tempdb.dbo.#tempplansub') <> 0 DROP TABLE #tempplansub;       
                SELECT a.d_type,a.salestype,a.ov_sure,a.planid,a.plan_id,a.setmerchant_id,a.setdepot_id,a.merchant_id,
                a.depot_id,a.sure_date,a.sure_name,a.znums,a.jpsums,a.xpsums,a.spsums,b.code,
                (CASE WHEN ISNULL(b.sure,0)>=1 THEN b.znums END) AS setznums,b.sure_date as setsure_date,
                (CASE WHEN ISNULL(b.get_sure,0)>=1 THEN b.znums END) AS getznums,b.getsure_date, b.comment,b.selltype
                INTO #tempplansub
                FROM #tempplan a 
                LEFT JOIN dbo.u_move b (NOLOCK) on a.planid=b.cz_id 

                --更新跨区数据
                UPDATE a SET a.code=b.code,a.setznums=(SELECT SUM(b2.znums) FROM dbo.u_msell b2 (NOLOCK) WHERE b2.cz_id=a.planid AND ISNULL(b2.sure,0)>=1),
                a.setsure_date=b.sure_date,a.getznums=(SELECT SUM(b2.znums) FROM dbo.u_msell b2 (NOLOCK) WHERE b2.cz_id=a.planid AND ISNULL(b2.get_sure,0)>=1),
                a.getsure_date=b.getsure_date
                FROM #tempplansub a 
                INNER JOIN dbo.u_msell b (NOLOCK) ON a.planid=b.cz_id 

                /*查直接调拨*/

                --同区直发调拨
                insert into #tempplansub
                (
                d_type,salestype,ov_sure,planid,plan_id,setmerchant_id,setdepot_id,merchant_id,
                depot_id,sure_date,sure_name,znums,jpsums,xpsums,spsums,code,setznums,setsure_date,
                getznums,getsure_date, comment,selltype
                )
                select 
                '同区直发' as d_type,a.salestype,''as ov_sure ,
                '' as planid,'' as plan_id,a.setmerchant_id,a.setdepot_id,a.merchant_id,
                a.depot_id,a.sure_date,a.sure_name,a.znums,a.jpsums,a.xpsums,a.spsums,a.code,
                (CASE WHEN ISNULL(a.sure,0)>=1 THEN a.znums END) AS setznums,a.sure_date as setsure_date,
                (CASE WHEN ISNULL(a.get_sure,0)>=1 THEN a.znums 
                      WHEN ISNULL(a.get_sure,0)=0 THEN 0 
                END) AS getznums,a.getsure_date, a.comment,a.selltype
                from u_move a inner join #dpt b on a.setdepot_id=b.id
                where isnull(a.sure,0)>=1 and a.sure_date between @filter_begdate and @filter_enddate
                      and isnull(a.cz_id,'')=''

                --跨区直发调拨
                insert into #tempplansub
                (
                d_type,salestype,ov_sure,planid,plan_id,setmerchant_id,setdepot_id,merchant_id,
                depot_id,sure_date,sure_name,znums,jpsums,xpsums,spsums,code,setznums,setsure_date,
                getznums,getsure_date, comment,selltype
                )
                select 
                '跨区直发' as d_type,a.salestype,''as ov_sure ,
                '' as planid,'' as plan_id,a.setmerchant_id,a.setdepot_id,a.merchant_id,
                a.depot_id,a.sure_date,a.sure_name,a.znums,a.jpsums,a.xpsums,a.spsums,a.code,
                (CASE WHEN ISNULL(a.sure,0)>=1 THEN a.znums END) AS setznums,a.sure_date as setsure_date,
                (CASE WHEN ISNULL(a.get_sure,0)>=1 THEN a.znums 
                      WHEN ISNULL(a.get_sure,0)=0 THEN 0 
                END) AS getznums,a.getsure_date, a.comment,a.selltype
                from u_msell a inner join #dpt b on a.setdepot_id=b.id
                where isnull(a.sure,0)>=1 and a.sure_date between @filter_begdate and @filter_enddate
                      and isnull(a.cz_id,'')=''

                --汇总生成查询表
                SELECT ROW_NUMBER()OVER(ORDER BY a.d_type,a.sure_date DESC) AS xhao,a.d_type,a.salestype,a.ov_sure,
                a.plan_id,c.merchantid AS get_merchantid,c.s_name AS get_mercants_name,b.depotid AS get_depot_id,
                b.s_name AS get_depots_name,f.merchantid AS set_merchantid,f.s_name AS set_mercants_name,
                d.depotid AS set_depot_id,d.s_name AS set_depots_name,CONVERT(VARCHAR(10),a.sure_date,126) AS plan_sure_date,
                a.sure_name AS plan_sure_name,a.znums AS plan_znums,a.code AS move_id,ISNULL(a.setznums,0) AS setznums,
                ISNULL(a.getznums,0) as getznums,ISNULL(a.znums,0)-ISNULL(a.setznums,0) AS cyznums,
                CONVERT(VARCHAR(10),a.setsure_date,126) AS setsure_date,CONVERT(VARCHAR(10),a.getsure_date,126) AS getsure_date, a.comment,a.selltype
                INTO @@temptable
                FROM #tempplansub a 
                INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id=b.id
                INNER JOIN dbo.b_merchant c (NOLOCK) ON a.merchant_id=c.id
                INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
                INNER JOIN dbo.b_merchant f (NOLOCK) ON a.setmerchant_id=f.id
                ORDER BY a.d_type,a.sure_date DESC
");
            // Binds the same two date keys.
            Builder.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
            // Returns the builder's table name after execution.
            return Builder.TableName;
        }
		        /// <summary>
		        /// SKU-line tracking keyed to the sending side: the GetStyleInfo3 flow with #dpt
		        /// matched on setdepot_id instead of depot_id, still limited to styles in #sty. The
		        /// output columns match GetStyleInfo3.
		        /// </summary>
		        public string GetStyleInfo4(DbReport db, CloudParamEntity p)
        {
            // Own builder per call.
            SqlBuilderEntity Builder = new SqlBuilderEntity(db);
            // #sty is used as in GetStyleInfo3: EXISTS for plan lines, inner join for direct
            // lines.
            Builder.AddPowerStyle(p);
            // #dpt is matched on setdepot_id for both plan lines and direct lines here.
            Builder.AddPowerDepot(p);
            // Direct lines come from u_move and u_msell with an empty or NULL cz_id, one row per
            // sub-table line that passes the #dpt and #sty joins. Their setznums is always the
            // line's b.nums, because sure>=1 is already required. Their getznums is b.nums once
            // get_sure is 1 or more and 0 when get_sure is NULL or 0, e.g. a 12-piece line not yet
            // received reports setznums 12 and getznums 0. For plan lines, plan_znums and cyznums
            // both start from the same line quantity, since znums was copied from nums.
            Builder.Sql.AppendLine(@"
--选择仓店
--if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
--select id into #dpt from f100_power.dbo.power_dpt0001 where selection=1 and access = 1;

--declare @filter_begdate datetime ,@filter_enddate datetime ,@twofilter_begdate datetime,@twofilter_enddate datetime 
--set @filter_begdate='2019-05-01 00:00:00.000'
--set @filter_enddate='2019-05-09 23:59:59.998'

--按单跟踪 
IF OBJECT_ID('tempdb.dbo.#tempplan') <> 0
    DROP TABLE #tempplan
    ;
SELECT (CASE
            WHEN b.d_type = 0 THEN
                '同区通知'
            WHEN b.d_type = 1 THEN
                '跨区通知'
        END
       ) AS d_type
     , (CASE
            WHEN ISNULL(b.ov_sure, 0) = 0 THEN
                '未结案'
            WHEN ISNULL(b.ov_sure, 0) = 1 THEN
                '已结案'
        END
       ) AS ov_sure
     , b.salestype
     , b.code AS plan_id
     , b.id AS planid
     , b.setmerchant_id
     , b.setdepot_id
     , b.merchant_id
     , b.depot_id
     , b.sure_date
     , b.sure_name
     , c.nums as znums
     , c.j_price*c.nums as jpsums
     , c.x_price*c.nums as xpsums
     , c.s_price*c.nums as spsums
     , c.nums
     , c.j_price
     , c.x_price
     , c.s_price
     , style.styleid
     , style.s_name
     , color.colorid
     , color.colorname
     , size.sizeid
     , sku.id clothing_id
     , b.comment
INTO
    #tempplan
FROM u_moveplan b (NOLOCK)
INNER JOIN u_moveplansub c (NOLOCK) ON c.code = b.id
INNER JOIN b_clothing sku ON sku.id = c.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE ISNULL(b.sure, 0) >= 1
      AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate
      AND EXISTS
(
    SELECT 1 FROM #dpt t1 WHERE b.setdepot_id = t1.id
)
AND EXISTS
(
    SELECT 1 FROM #sty t1 WHERE style.id = t1.id
)
;

--更新同区数据
IF OBJECT_ID('tempdb.dbo.#tempplansub') <> 0
    DROP TABLE #tempplansub
    ;
SELECT
    a.d_type
  , a.salestype
  , a.ov_sure
  , a.planid
  , a.plan_id
  , a.setmerchant_id
  , a.setdepot_id
  , a.merchant_id
  , a.depot_id
  , a.sure_date
  , a.sure_name
  , a.znums
  , a.jpsums
  , a.xpsums
  , a.spsums
  , a.nums
  , a.j_price
  , a.x_price
  , a.s_price
  , a.styleid
  , a.s_name
  , a.colorid
  , a.colorname
  , a.sizeid
  , b.code
  , a.clothing_id
  , (CASE
         WHEN ISNULL(b.sure, 0) >= 1 THEN
             c.nums
     END
    ) AS setznums
  , b.sure_date AS setsure_date
  , (CASE
         WHEN ISNULL(b.get_sure, 0) >= 1 THEN
             c.nums
     END
    ) AS getznums
  , b.getsure_date
  , b.comment
  , b.selltype
INTO
    #tempplansub
FROM #tempplan a
LEFT JOIN dbo.u_move b (NOLOCK) ON a.planid = b.cz_id
LEFT JOIN u_movesub c (NOLOCK) ON c.code = b.id
                                  AND c.clothing_id = a.clothing_id


--更新跨区数据
UPDATE
    a
SET
    a.code = b.code
  , a.setznums = (SELECT SUM(c2.nums) FROM dbo.u_msell b2 (NOLOCK)
                  INNER JOIN u_msellsub c2 (NOLOCK) ON c2.code = b2.id
                  WHERE b2.cz_id = a.planid AND c2.clothing_id = a.clothing_id
                        AND ISNULL(b2.sure, 0) >= 1
                 )
  , a.setsure_date = b.sure_date
  , a.getznums = (SELECT SUM(c2.nums) FROM dbo.u_msell b2 (NOLOCK)
                  INNER JOIN u_msellsub c2 (NOLOCK) ON c2.code = b2.id
                  WHERE b2.cz_id = a.planid AND c2.clothing_id = a.clothing_id
                        AND ISNULL(b2.get_sure, 0) >= 1
                 )
  , a.getsure_date = b.getsure_date
FROM #tempplansub a
INNER JOIN dbo.u_msell b (NOLOCK) ON a.planid = b.cz_id
INNER JOIN u_msellsub c (NOLOCK) ON c.code = b.id
                                    AND c.clothing_id = a.clothing_id


--查询直发数据
--同区直发
insert into #tempplansub
(  d_type
  , salestype
  , ov_sure
  , planid
  , plan_id
  , setmerchant_id
  , setdepot_id
  , merchant_id
  , depot_id
  , sure_date
  , sure_name
  , znums
  , jpsums
  , xpsums
  , spsums
  , nums
  , j_price
  , x_price
  , s_price
  , styleid
  , s_name
  , colorid
  ,colorname
  , sizeid
  , code
  , clothing_id,setznums,setsure_date,getznums,getsure_date
  , comment
  , selltype
)
select 
	'同区直发' as d_type
  , salestype
  , ''as ov_sure
  , ''as planid
  , ''as plan_id
  , setmerchant_id
  , setdepot_id
  , merchant_id
  , depot_id
  , sure_date
  , sure_name
  , nums AS ZNUMS
  , jpsums
  , xpsums
  , spsums
  , nums
  , b.j_price
  , b.x_price
  , b.s_price
  , style.styleid
  , style.s_name
  , color.colorid
  ,color.colorname
  , size.sizeid
  , a.code
  , clothing_id,
  (CASE WHEN ISNULL(a.sure,0)>=1 THEN b.nums END) AS setznums,a.sure_date as setsure_date,
  (CASE WHEN ISNULL(a.get_sure,0)>=1 THEN b.nums
      WHEN ISNULL(a.get_sure,0)=0 THEN 0 
END) AS getznums,a.getsure_date
  , a.comment ,a.selltype
from  u_move a inner join u_movesub b on a.id=b.code
inner join #dpt dep on a.setdepot_id=dep.id
INNER JOIN b_clothing sku ON sku.id = b.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
inner join #sty sty on style.id=sty.id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE ISNULL(a.sure, 0) >= 1
      AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
	  and isnull(a.cz_id,'')=''

--跨区直发
insert into #tempplansub
(  d_type
  , salestype
  , ov_sure
  , planid
  , plan_id
  , setmerchant_id
  , setdepot_id
  , merchant_id
  , depot_id
  , sure_date
  , sure_name
  , znums
  , jpsums
  , xpsums
  , spsums
  , nums
  , j_price
  , x_price
  , s_price
  , styleid
  , s_name
  , colorid
  ,colorname
  , sizeid
  , code
  , clothing_id,setznums,setsure_date,getznums,getsure_date
  , comment
  , selltype
)
select 
	'跨区直发' as d_type
  , salestype
  , ''as ov_sure
  , ''as planid
  , ''as plan_id
  , setmerchant_id
  , setdepot_id
  , merchant_id
  , depot_id
  , sure_date
  , sure_name
  , nums AS ZNUMS
  , jpsums
  , xpsums
  , spsums
  , nums
  , b.j_price
  , b.x_price
  , b.s_price
  , style.styleid
  , style.s_name
  , color.colorid
  ,color.colorname
  , size.sizeid
  , a.code
  , clothing_id,
  (CASE WHEN ISNULL(a.sure,0)>=1 THEN b.nums END) AS setznums,a.sure_date as setsure_date,
  (CASE WHEN ISNULL(a.get_sure,0)>=1 THEN b.nums
      WHEN ISNULL(a.get_sure,0)=0 THEN 0 
END) AS getznums,a.getsure_date
  , a.comment,a.selltype
from  u_msell a inner join u_msellsub b on a.id=b.code
inner join #dpt dep on a.setdepot_id=dep.id
INNER JOIN b_clothing sku ON sku.id = b.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
inner join #sty sty on style.id=sty.id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE ISNULL(a.sure, 0) >= 1
      AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
	  and isnull(a.cz_id,'')=''

--汇总生成查询表
SELECT
    ROW_NUMBER() OVER (ORDER BY a.d_type,a.sure_date DESC) AS xhao
  , a.d_type
  , a.salestype
  , a.ov_sure
  , a.plan_id
  , c.merchantid AS get_merchantid
  , c.s_name AS get_mercants_name
  , b.depotid AS get_depot_id
  , b.s_name AS get_depots_name
  , f.merchantid AS set_merchantid
  , f.s_name AS set_mercants_name
  , d.depotid AS set_depot_id
  , d.s_name AS set_depots_name
  , CONVERT(VARCHAR(10), a.sure_date, 126) AS plan_sure_date
  , a.sure_name AS plan_sure_name
  , a.nums AS plan_znums
  , a.code AS move_id
  , ISNULL(a.setznums, 0) AS setznums
  , ISNULL(a.getznums, 0) AS getznums
  , ISNULL(a.znums, 0) - ISNULL(a.setznums, 0) AS cyznums
  , CONVERT(VARCHAR(10), a.setsure_date, 126) AS setsure_date
  , CONVERT(VARCHAR(10), a.getsure_date, 126) AS getsure_date
  , a.styleid style_code
  , a.s_name style_name
  , a.colorid color_code
  , a.colorname color_name
  , a.sizeid size_code
  , a.comment
  , a.selltype
  ,style.x_price as style_x_price,style.k_price as style_k_price,style.px_price as style_px_price
INTO @@temptable
FROM #tempplansub a
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_merchant c (NOLOCK) ON a.merchant_id = c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id = d.id
INNER JOIN dbo.b_merchant f (NOLOCK) ON a.setmerchant_id = f.id
left join b_style (nolock) style on a.styleid = style.styleid
ORDER BY a.d_type,a.sure_date DESC
;
");
            // Binds the two date keys the script reads.
            Builder.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
            // Returns the table name read from the builder after Execute.
            return Builder.TableName;
        }
    }
}
