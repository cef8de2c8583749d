/*
 * Builds and runs a T-SQL script that reports confirmed u_moveplan documents next to the u_move
 * and u_msell documents that reference them through cz_id, plus u_move and u_msell documents with
 * no cz_id, for one depot within a sure_date window. Each public method makes a fresh
 * SqlBuilderEntity, applies AddPowerStyle with the caller's parameter entity, and reads
 * filter_begdate and filter_enddate from it. It then appends one formatted script, calls Execute,
 * and returns the builder's TableName. The methods differ in two ways: which depot column they
 * filter, and whether rows are whole documents or per-SKU lines.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.CysaVik.DataAccess;


namespace RENVAREX.CysaVik.DataAccess
{
    /// <summary>
    /// Holds no state; every method builds its own SqlBuilderEntity, so calls do not share anything
    /// in C#. Within one script the steps must run in order: #tempplan, then #tempplansub, then the
    /// u_msell UPDATE, then the two direct-document inserts, then the final SELECT INTO.
    /// </summary>
    public class DADepotCargoTracking 
    {      
        /// <summary>
        /// Doubles each single quote so a value placed between the quotes of '{0}', '{1}' or '{2}'
        /// stays one T-SQL string literal. For example, O'Neil becomes O''Neil, which SQL Server
        /// reads back as O'Neil.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // A null input returns null. string.Format writes a null argument as nothing, so the
            // literal in the script becomes two adjacent quotes.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Document-level report filtered on the receiving side: plan rows and direct rows both
        /// need depot_id equal to the given depot. Each output row is one whole document. Its
        /// quantities come from the znums column of the document header, not from line tables.
        /// Compare GetStyleInfo2, which runs the same script but filters setdepot_id instead.
        /// </summary>
        public string GetStyleInfo(DbReport db, string depot_id,CloudParamEntity p)
        {          
            // A new builder per call means the script, the Execute call and the returned TableName
            // all belong to this one report run.
            SqlBuilderEntity b = new Cloud.Public.Entity.SqlBuilderEntity(db);  
            // Applied with the same parameter entity before any script text is appended, so
            // anything it contributes comes ahead of the report SQL in the builder.
            b.AddPowerStyle(p);
            // The dates are pasted as text into BETWEEN '{0}' AND '{1}', which includes both ends.
            // With 2019-05-01 00:00:00.000 and 2019-05-09 23:59:59.998, a document confirmed at
            // 2019-05-09 18:00 is included. A bare end value of 2019-05-09 would stop at midnight
            // at the start of that day.
            string begintime = EscapeSqlLiteral(p.Get("filter_begdate").Value); 
            // Escaped the same way as the begin date. It becomes {1}, the upper bound in every
            // BETWEEN in the script.
            string endtime = EscapeSqlLiteral(p.Get("filter_enddate").Value);
            // Each IF OBJECT_ID check drops a temp table only if it exists: OBJECT_ID returns NULL
            // otherwise, and NULL <> 0 is not true. Without the drop, the SELECT INTO would fail
            // on a session that already holds the table. Plan rows are first joined to u_move
            // (LEFT JOIN, so a plan with no u_move still gives one row with NULL amounts). Any row
            // whose plan also has a u_msell is then overwritten by the UPDATE. Direct documents
            // get an empty planid, plan_id and ov_sure.
            b.Sql.AppendLine(string.Format(@"               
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
WHERE ISNULL(b.sure,0)>=1 
and b.depot_id= '{2}'
and  b.sure_date BETWEEN '{0}' AND '{1}'
--AND EXISTS(select 1 FROM #dpt t1 where b.depot_id=t1.id)  	

--更新同区数据
IF OBJECT_ID('tempdb.dbo.#tempplansub') <> 0 DROP TABLE #tempplansub;       
SELECT a.d_type,a.salestype,a.ov_sure,a.planid,a.plan_id,a.setmerchant_id,a.setdepot_id,a.merchant_id,
a.depot_id,a.sure_date,a.sure_name,a.znums,a.jpsums,a.xpsums,a.spsums,b.code,
(CASE WHEN ISNULL(b.sure,0)>=1 THEN b.znums END) AS setznums,b.sure_date as setsure_date,
(CASE WHEN ISNULL(b.get_sure,0)>=1 THEN b.znums END) AS getznums,b.getsure_date, b.comment
INTO #tempplansub
FROM #tempplan a 
LEFT JOIN dbo.u_move b (NOLOCK) on a.planid=b.cz_id 

--更新跨区数据
UPDATE a SET a.code=b.code,a.setznums=(CASE WHEN ISNULL(b.sure,0)>=1 THEN b.znums END ),
a.setsure_date=b.sure_date,a.getznums=(CASE WHEN ISNULL(b.get_sure,0)>=1 THEN b.znums END),
a.getsure_date=b.getsure_date
FROM #tempplansub a 
INNER JOIN dbo.u_msell b (NOLOCK) ON a.planid=b.cz_id 

/*查直接调拨*/
--同区直发调拨
insert into #tempplansub
(
d_type,salestype,ov_sure,planid,plan_id,setmerchant_id,setdepot_id,merchant_id,
depot_id,sure_date,sure_name,znums,jpsums,xpsums,spsums,code,setznums,setsure_date,
getznums,getsure_date, comment
)
select 
'同区直发' as d_type,a.salestype,''as ov_sure ,
'' as planid,'' as plan_id,a.setmerchant_id,a.setdepot_id,a.merchant_id,
a.depot_id,a.sure_date,a.sure_name,a.znums,a.jpsums,a.xpsums,a.spsums,a.code,
(CASE WHEN ISNULL(a.sure,0)>=1 THEN a.znums END) AS setznums,a.sure_date as setsure_date,
(CASE WHEN ISNULL(a.get_sure,0)>=1 THEN a.znums 
      WHEN ISNULL(a.get_sure,0)=0 THEN 0 
END) AS getznums,a.getsure_date, a.comment
from u_move a 
--inner join #dpt b on a.depot_id=b.id
where isnull(a.sure,0)>=1 and  a.depot_id=  '{2}' and 
        a.sure_date  BETWEEN '{0}' AND '{1}'
      and isnull(a.cz_id,'')=''

--跨区直发调拨
insert into #tempplansub
(
d_type,salestype,ov_sure,planid,plan_id,setmerchant_id,setdepot_id,merchant_id,
depot_id,sure_date,sure_name,znums,jpsums,xpsums,spsums,code,setznums,setsure_date,
getznums,getsure_date, comment
)
select 
'跨区直发' as d_type,a.salestype,''as ov_sure ,
'' as planid,'' as plan_id,a.setmerchant_id,a.setdepot_id,a.merchant_id,
a.depot_id,a.sure_date,a.sure_name,a.znums,a.jpsums,a.xpsums,a.spsums,a.code,
(CASE WHEN ISNULL(a.sure,0)>=1 THEN a.znums END) AS setznums,a.sure_date as setsure_date,
(CASE WHEN ISNULL(a.get_sure,0)>=1 THEN a.znums 
      WHEN ISNULL(a.get_sure,0)=0 THEN 0 
END) AS getznums,a.getsure_date, a.comment
from u_msell a 
--inner join #dpt b on a.depot_id=b.id
where isnull(a.sure,0)>=1 and  a.depot_id=  '{2}' and 
        a.sure_date  BETWEEN '{0}' AND '{1}'
      and isnull(a.cz_id,'')=''

--汇总生成查询表
SELECT ROW_NUMBER()OVER(ORDER BY a.d_type,a.sure_date DESC) AS xhao,a.d_type,a.salestype,a.ov_sure,
a.plan_id,c.merchantid AS get_merchantid,c.s_name AS get_mercants_name,b.depotid AS get_depot_id,
b.s_name AS get_depots_name,f.merchantid AS set_merchantid,f.s_name AS set_mercants_name,
d.depotid AS set_depot_id,d.s_name AS set_depots_name,CONVERT(VARCHAR(10),a.sure_date,126) AS plan_sure_date,
a.sure_name AS plan_sure_name,a.znums AS plan_znums,a.code AS move_id,ISNULL(a.setznums,0) AS setznums,
ISNULL(a.getznums,0) as getznums,ISNULL(a.znums,0)-ISNULL(a.setznums,0) AS cyznums,
CONVERT(VARCHAR(10),a.setsure_date,126) AS setsure_date,CONVERT(VARCHAR(10),a.getsure_date,126) AS getsure_date, a.comment
INTO @@temptable
FROM #tempplansub a 
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_merchant c (NOLOCK) ON a.merchant_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_merchant f (NOLOCK) ON a.setmerchant_id=f.id
ORDER BY a.d_type,a.sure_date DESC",begintime,endtime,EscapeSqlLiteral(depot_id)));
            // Runs the whole appended script through the builder. It is called once, after all SQL
            // text has been appended.
            b.Execute(new ExecuteOption());
            // Returns the builder's TableName; the script's final SELECT writes its rows INTO
            // @@temptable.
            return b.TableName; 

        }

        /// <summary>
        /// Per-SKU version of GetStyleInfo, filtered on depot_id. #tempplan is built from
        /// u_moveplansub lines joined through b_clothing to b_style, b_color and b_size, so one
        /// plan gives one row per line. Its sent and received amounts come from the u_movesub or
        /// u_msellsub line with the same clothing_id, not from the header znums.
        /// </summary>
        public string GetStyleInfo3(DbReport db, string depot_id, CloudParamEntity p)
        {
            // Separate builder from the other methods; nothing built here is visible to them.
            SqlBuilderEntity b = new Cloud.Public.Entity.SqlBuilderEntity(db);
            // Same parameter entity and order as the other methods, before any SQL text is added.
            b.AddPowerStyle(p);
            // Both bounds are escaped before formatting. For example, 2019-05-01 and 2019-05-09
            // 23:59:59.998 become {0} and {1} of each BETWEEN; the plan and direct-document
            // filters use the same bounds.
            string begintime = EscapeSqlLiteral(p.Get("filter_begdate").Value);
            string endtime = EscapeSqlLiteral(p.Get("filter_enddate").Value);
            // Line amounts are derived per row. For example, nums 4 with j_price 25 gives jpsums
            // 100. The LEFT JOIN to u_movesub also matches on clothing_id, so a SKU that the
            // u_move did not carry keeps NULL setznums. The UPDATE uses INNER JOINs to u_msell and
            // u_msellsub, so it only changes rows whose plan and SKU both match a u_msell line.
            // For direct lines, getznums is 0 when get_sure is 0 or NULL, and NULL for any other
            // get_sure below 1.
            b.Sql.AppendLine(string.Format(@"               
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
      and b.depot_id='{2}'
      AND b.sure_date BETWEEN '{0}' AND '{1}'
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
  , a.setznums = (CASE
                      WHEN ISNULL(b.sure, 0) >= 1 THEN
                          c.nums
                  END
                 )
  , a.setsure_date = b.sure_date
  , a.getznums = (CASE
                      WHEN ISNULL(b.get_sure, 0) >= 1 THEN
                          c.nums
                  END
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
  , b.nums as znums
  , b.j_price*b.nums as jpsums
  , b.x_price*b.nums as xpsums
  , b.s_price*b.nums as spsums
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
  , a.comment
from  u_move a inner join u_movesub b on a.id=b.code
INNER JOIN b_clothing sku ON sku.id = b.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE ISNULL(a.sure, 0) >= 1      and a.depot_id='{2}'
      AND a.sure_date BETWEEN '{0}' AND '{1}'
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
  , b.nums as znums
  , b.j_price*b.nums as jpsums
  , b.x_price*b.nums as xpsums
  , b.s_price*b.nums as spsums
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
  , a.comment
from  u_msell a inner join u_msellsub b on a.id=b.code
INNER JOIN b_clothing sku ON sku.id = b.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE ISNULL(a.sure, 0) >= 1   and a.depot_id='{2}'
      AND a.sure_date BETWEEN '{0}' AND '{1}'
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
INTO @@temptable
FROM #tempplansub a
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_merchant c (NOLOCK) ON a.merchant_id = c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id = d.id
INNER JOIN dbo.b_merchant f (NOLOCK) ON a.setmerchant_id = f.id
ORDER BY a.d_type,a.sure_date DESC", begintime, endtime, EscapeSqlLiteral(depot_id)));
            // Executes the per-SKU script once, after the single AppendLine call that holds the
            // whole script.
            b.Execute(new ExecuteOption());
            // Returns the builder's TableName for the rows selected INTO @@temptable, which
            // include style_code, color_code and size_code.
            return b.TableName;

        }
        /// <summary>
        /// Document-level report filtered on the sending side: u_moveplan, u_move and u_msell rows
        /// need setdepot_id equal to the given depot. Apart from that filter, the steps, columns
        /// and ordering match GetStyleInfo, so a change to one script usually needs the same change
        /// in the other.
        /// </summary>
        public string GetStyleInfo2(DbReport db, string depot_id,CloudParamEntity p)
        {          
            // Fresh builder for this call only.
            SqlBuilderEntity b = new Cloud.Public.Entity.SqlBuilderEntity(db);  
            // Applied before the script, as in the other methods.
            b.AddPowerStyle(p);
            // Both dates and depot_id go through EscapeSqlLiteral, because all three are written
            // inside single quotes in the script.
            string begintime = EscapeSqlLiteral(p.Get("filter_begdate").Value); 
            // Upper bound of the inclusive sure_date window.
            string endtime = EscapeSqlLiteral(p.Get("filter_enddate").Value);
            // In the final SELECT, cyznums is znums minus setznums, with NULL read as 0. A plan
            // with znums 10 and setznums 7 gives 3. A plan with no matching u_move or u_msell
            // gives 10. setznums stays NULL unless the matched document has sure of at least 1.
            // The four INNER JOINs to b_depot and b_merchant drop any row whose depot_id,
            // merchant_id, setdepot_id or setmerchant_id has no match. The get_ columns describe
            // depot_id and merchant_id; the set_ columns describe setdepot_id and setmerchant_id.
            b.Sql.AppendLine(string.Format(@"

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
                WHERE ISNULL(b.sure,0)>=1  
                and b.setdepot_id='{2}' and 
                b.sure_date between '{0}' and  '{1}' 
                --AND EXISTS(select 1 FROM #dpt t1 where b.setdepot_id=t1.id)  	

                --更新同区数据
                IF OBJECT_ID('tempdb.dbo.#tempplansub') <> 0 DROP TABLE #tempplansub;       
                SELECT a.d_type,a.salestype,a.ov_sure,a.planid,a.plan_id,a.setmerchant_id,a.setdepot_id,a.merchant_id,
                a.depot_id,a.sure_date,a.sure_name,a.znums,a.jpsums,a.xpsums,a.spsums,b.code,
                (CASE WHEN ISNULL(b.sure,0)>=1 THEN b.znums END) AS setznums,b.sure_date as setsure_date,
                (CASE WHEN ISNULL(b.get_sure,0)>=1 THEN b.znums END) AS getznums,b.getsure_date, b.comment
                INTO #tempplansub
                FROM #tempplan a 
                LEFT JOIN dbo.u_move b (NOLOCK) on a.planid=b.cz_id 

                --更新跨区数据
                UPDATE a SET a.code=b.code,a.setznums=(CASE WHEN ISNULL(b.sure,0)>=1 THEN b.znums END ),
                a.setsure_date=b.sure_date,a.getznums=(CASE WHEN ISNULL(b.get_sure,0)>=1 THEN b.znums END),
                a.getsure_date=b.getsure_date
                FROM #tempplansub a 
                INNER JOIN dbo.u_msell b (NOLOCK) ON a.planid=b.cz_id 

                /*查直接调拨*/

                --同区直发调拨
                insert into #tempplansub
                (
                d_type,salestype,ov_sure,planid,plan_id,setmerchant_id,setdepot_id,merchant_id,
                depot_id,sure_date,sure_name,znums,jpsums,xpsums,spsums,code,setznums,setsure_date,
                getznums,getsure_date, comment
                )
                select 
                '同区直发' as d_type,a.salestype,''as ov_sure ,
                '' as planid,'' as plan_id,a.setmerchant_id,a.setdepot_id,a.merchant_id,
                a.depot_id,a.sure_date,a.sure_name,a.znums,a.jpsums,a.xpsums,a.spsums,a.code,
                (CASE WHEN ISNULL(a.sure,0)>=1 THEN a.znums END) AS setznums,a.sure_date as setsure_date,
                (CASE WHEN ISNULL(a.get_sure,0)>=1 THEN a.znums 
                      WHEN ISNULL(a.get_sure,0)=0 THEN 0 
                END) AS getznums,a.getsure_date, a.comment
                from u_move a 
                where isnull(a.sure,0)>=1 and a.setdepot_id='{2}'and a.sure_date between '{0}' and  '{1}' 
                      and isnull(a.cz_id,'')=''

                --跨区直发调拨
                insert into #tempplansub
                (
                d_type,salestype,ov_sure,planid,plan_id,setmerchant_id,setdepot_id,merchant_id,
                depot_id,sure_date,sure_name,znums,jpsums,xpsums,spsums,code,setznums,setsure_date,
                getznums,getsure_date, comment
                )
                select 
                '跨区直发' as d_type,a.salestype,''as ov_sure ,
                '' as planid,'' as plan_id,a.setmerchant_id,a.setdepot_id,a.merchant_id,
                a.depot_id,a.sure_date,a.sure_name,a.znums,a.jpsums,a.xpsums,a.spsums,a.code,
                (CASE WHEN ISNULL(a.sure,0)>=1 THEN a.znums END) AS setznums,a.sure_date as setsure_date,
                (CASE WHEN ISNULL(a.get_sure,0)>=1 THEN a.znums 
                      WHEN ISNULL(a.get_sure,0)=0 THEN 0 
                END) AS getznums,a.getsure_date, a.comment
                from u_msell a 
                where isnull(a.sure,0)>=1 and a.setdepot_id='{2}'and a.sure_date between '{0}' and  '{1}' 
                      and isnull(a.cz_id,'')=''

                --汇总生成查询表
                SELECT ROW_NUMBER()OVER(ORDER BY a.d_type,a.sure_date DESC) AS xhao,a.d_type,a.salestype,a.ov_sure,
                a.plan_id,c.merchantid AS get_merchantid,c.s_name AS get_mercants_name,b.depotid AS get_depot_id,
                b.s_name AS get_depots_name,f.merchantid AS set_merchantid,f.s_name AS set_mercants_name,
                d.depotid AS set_depot_id,d.s_name AS set_depots_name,CONVERT(VARCHAR(10),a.sure_date,126) AS plan_sure_date,
                a.sure_name AS plan_sure_name,a.znums AS plan_znums,a.code AS move_id,ISNULL(a.setznums,0) AS setznums,
                ISNULL(a.getznums,0) as getznums,ISNULL(a.znums,0)-ISNULL(a.setznums,0) AS cyznums,
                CONVERT(VARCHAR(10),a.setsure_date,126) AS setsure_date,CONVERT(VARCHAR(10),a.getsure_date,126) AS getsure_date, a.comment
                INTO @@temptable
                FROM #tempplansub a 
                INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id=b.id
                INNER JOIN dbo.b_merchant c (NOLOCK) ON a.merchant_id=c.id
                INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
                INNER JOIN dbo.b_merchant f (NOLOCK) ON a.setmerchant_id=f.id
                ORDER BY a.d_type,a.sure_date DESC",begintime,endtime,EscapeSqlLiteral(depot_id)));
            // Runs the sending-side document script once.
            b.Execute(new ExecuteOption());
            // Returns the builder's TableName; the rows selected INTO @@temptable have the same
            // columns as GetStyleInfo's.
            return b.TableName; 

        }

        /// <summary>
        /// Per-SKU report filtered on the sending side. It is GetStyleInfo3 with setdepot_id in
        /// place of depot_id in the plan filter and in both direct-document filters. Rows are one
        /// per document line, with style, color and size codes and names taken from b_style,
        /// b_color and b_size through b_clothing.
        /// </summary>
        public string GetStyleInfo4(DbReport db, string depot_id, CloudParamEntity p)
        {
            // New builder; the script below is its only SQL.
            SqlBuilderEntity b = new Cloud.Public.Entity.SqlBuilderEntity(db);
            // Applied before the script text, matching every other method here.
            b.AddPowerStyle(p);
            // Lower bound of the inclusive window. It is escaped so a quote in the parameter value
            // cannot end the literal early.
            string begintime = EscapeSqlLiteral(p.Get("filter_begdate").Value);
            // Upper bound of the window, used with {0} in the plan filter and in both
            // direct-document filters.
            string endtime = EscapeSqlLiteral(p.Get("filter_enddate").Value);
            // CONVERT with style 126 gives an ISO 8601 string such as 2019-05-09T18:00:00.
            // VARCHAR(10) keeps only 2019-05-09, so the plan, set and get dates show no time. xhao
            // comes from ROW_NUMBER over d_type, then sure_date descending, the same order as the
            // ORDER BY. In this per-SKU output, plan_znums shows nums, and cyznums subtracts the
            // line's setznums from znums; both columns hold the line quantity.
            b.Sql.AppendLine(string.Format(@"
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
WHERE ISNULL(b.sure, 0) >= 1  and  b.setdepot_id='{2}'
      AND b.sure_date BETWEEN '{0}' AND '{1}'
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
  , a.setznums = (CASE
                      WHEN ISNULL(b.sure, 0) >= 1 THEN
                          c.nums
                  END
                 )
  , a.setsure_date = b.sure_date
  , a.getznums = (CASE
                      WHEN ISNULL(b.get_sure, 0) >= 1 THEN
                          c.nums
                  END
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
  , b.nums as znums
  , b.j_price*b.nums as jpsums
  , b.x_price*b.nums as xpsums
  , b.s_price*b.nums as spsums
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
  , a.comment
from  u_move a inner join u_movesub b on a.id=b.code
INNER JOIN b_clothing sku ON sku.id = b.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE ISNULL(a.sure, 0) >= 1 and a.setdepot_id='{2}'
      AND a.sure_date BETWEEN '{0}' AND '{1}'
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
  , b.nums as znums
  , b.j_price*b.nums as jpsums
  , b.x_price*b.nums as xpsums
  , b.s_price*b.nums as spsums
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
  , a.comment
from  u_msell a inner join u_msellsub b on a.id=b.code
INNER JOIN b_clothing sku ON sku.id = b.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE ISNULL(a.sure, 0) >= 1 and a.setdepot_id='{2}'
      AND a.sure_date BETWEEN '{0}' AND '{1}'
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
INTO @@temptable
FROM #tempplansub a
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_merchant c (NOLOCK) ON a.merchant_id = c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id = d.id
INNER JOIN dbo.b_merchant f (NOLOCK) ON a.setmerchant_id = f.id
ORDER BY a.d_type,a.sure_date DESC", begintime, endtime, EscapeSqlLiteral(depot_id)));
            // Runs the sending-side per-SKU script once, after it has been fully appended.
            b.Execute(new ExecuteOption());
            // Returns the builder's TableName; @@temptable receives the per-SKU rows with the same
            // columns as GetStyleInfo3's.
            return b.TableName;

        }
        
    }
}
