/*
 * Builds stock and retail reports in SQL Server temp tables with one column per size. Each step
 * reads tables named by an earlier step and returns the name of the table it fills. One route
 * numbers the sizes in a source table and pivots on those numbers into stock_/retail_ columns. The
 * other gathers stock and retail per depot, style, color and size, numbers each report size
 * group's sizes, finds the widest group and pivots into stockN/retailN columns by position. Source
 * table names are concatenated into the SQL text rather than passed as parameters.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.Melvevo.DataAccess.Practice
{
    public class DASalesSubRepot
    {
        /// <summary>
        /// 查询数据尺码组
        /// </summary>
        public DbArray QueryData_Size(DbReport db, string temp1)
        {
            // Sizes are numbered by showorder, then size_id, so three sizes with showorder 1, 2
            // and 3 become size1, size2 and size3. GROUP BY keeps one row per size however many
            // rows share it. QueryData rebuilds the same numbering in #temp_sizegroup, so these
            // names match its pivot values only when both run over the same temp1.
            string sql = @"SELECT a.size_id,b.sizeid,'size'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY b.showorder,a.size_id)) AS sizegroup 
FROM " + temp1 + @" a
INNER JOIN dbo.b_size b (NOLOCK) ON a.size_id=b.id
GROUP BY a.size_id,b.sizeid,b.showorder;";
            return db.Query(sql, new { });
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns>二次表名，输出</returns>
        public string QueryData(DbReport db, String temp1, DbArray arr_size,CloudParamEntity p)
        {
            SqlBuilderEntity tsql = new SqlBuilderEntity(db);
            tsql.AddPowerDepot(p);
            tsql.AddPowerStyle(p);
            //各店铺款色的单据日期范围及累计零售数
            tsql.AppendLine(@"if object_id('tempdb.dbo.#stock_recordsday')<>0 drop table #stock_recordsday;
select  
depot_id,style_id,color_id,min(minday) as minday,max(maxday) as  maxday,max(thmaxday) as  thmaxday,SUM(ljretail_nums) as ljretail_nums,SUM(ljretail_two_nums)as ljretail_two_nums
into #stock_recordsday
from (
select a.depot_id,b.style_id,b.color_id,
(case when a.formtype in(5,7,9) then convert(varchar(10),min(sure_date),126)  end)as minday ,
(case when a.formtype in(5,7,9) then convert(varchar(10),max(sure_date),126)  end)as maxday,
(case when a.formtype in(10,6,8) then convert(varchar(10),max(sure_date),126) end)as  thmaxday,
(case when a.formtype=12 then SUM(isnull(a.nums,0)) end )as ljretail_nums,
(case when a.formtype=12 and datediff(dd, a.sure_date, getdate()) <= 15 then SUM(isnull(a.nums,0)) end )as ljretail_two_nums
from b_stock_records a 
inner join dbo.b_clothing b (NOLOCK) on a.clothing_id=b.id
where a.byjxc=1 
and exists(select 1 from #sty t2 where b.style_id=t2.id)
and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
group by a.depot_id,b.style_id,b.color_id,a.formtype, a.sure_date) aa
group by depot_id,style_id,color_id");

            tsql.AppendLine(@"
if object_id('tempdb..#temp_sizegroup') <> 0 drop table #temp_sizegroup;
SELECT a.size_id,b.sizeid,'size'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY b.showorder,a.size_id)) AS sizegroup 
INTO  #temp_sizegroup
FROM " + temp1 + @" a
INNER JOIN dbo.b_size b (NOLOCK) ON a.size_id=b.id
GROUP BY a.size_id,b.sizeid,b.showorder;

IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
with sub as
(
SELECT a.depot_id,a.style_id,a.color_id,a.size_id,b.sizegroup,a.k_nums,k_nums as stock_total 
FROM " + temp1 + @" a
INNER JOIN #temp_sizegroup b ON a.size_id=b.size_id
)
SELECT depot_id,style_id,color_id,size_id,stock_total");
            // Emits size1 AS stock_size1 and so on, using the sizegroup values directly as column
            // names.
            foreach (var item in arr_size)
            {
                tsql.AppendLine("," + item.GetString("sizegroup") + " AS stock_" + item.GetString("sizegroup"));
            }
            tsql.AppendLine(@"
INTO #temp_pivot1
FROM sub a
pivot(sum(k_nums) for sizegroup in (");
            // The first name goes in without a leading comma. arr_size must hold at least one
            // entry, or the IN list is empty.
            foreach (var item in arr_size)
            {
                if (arr_size.IndexOf(item)==0)
                    tsql.AppendLine(item.GetString("sizegroup"));
                else
                    tsql.AppendLine("," + item.GetString("sizegroup"));
            }
            // The pivot keeps size_id and stock_total as grouping columns, so each row fills only
            // its own size column. With k_nums 3 for size1 and 5 for size2, it gives the rows (3,
            // NULL) and (NULL, 5). The later sum per depot, style and color turns these into 3, 5
            // and stock_total 8.
            tsql.AppendLine(@")) as a 
IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
with sub as
(
SELECT a.depot_id,a.style_id,a.color_id,a.size_id,b.sizegroup,a.retail_nums,retail_nums as retail_total 
FROM " + temp1 + @" a
INNER JOIN #temp_sizegroup b ON a.size_id=b.size_id
)
SELECT depot_id,style_id,color_id,size_id,a.retail_total");
            // Same layout over retail_nums with retail_ prefixes. Both pivots come from the same
            // temp1 join, so each size row here has a partner in #temp_pivot1 for the inner join
            // below.
            foreach (var item in arr_size)
            {
                tsql.AppendLine("," + item.GetString("sizegroup") + " AS retail_" + item.GetString("sizegroup"));
            }
            tsql.AppendLine(@"
INTO #temp_pivot2
FROM sub a
pivot(sum(retail_nums) for sizegroup in (");
            foreach (var item in arr_size)
            {
                if (arr_size.IndexOf(item) == 0)
                    tsql.AppendLine(item.GetString("sizegroup"));
                else
                    tsql.AppendLine("," + item.GetString("sizegroup"));
            }
            tsql.AppendLine(@")) as a ;

WITH sub AS 
(
SELECT a.depot_id,a.style_id,a.color_id");
            // Sums the one-per-size pivot rows back into one row per depot, style and color.
            foreach (var item in arr_size)
            {
                tsql.AppendLine(",sum(isnull(stock_" + item.GetString("sizegroup") + ",null)) as stock_" + item.GetString("sizegroup") + ",sum(isnull(retail_" + item.GetString("sizegroup") + ",null)) as retail_" + item.GetString("sizegroup"));
            }
            // When filter_dtype is 按结算方+店铺汇总, depot id and name enter the row order, the select
            // list and the GROUP BY slot. Otherwise depots under one merchant are summed together.
            tsql.AppendLine(@",sum(a.stock_total) as stock_total,sum(b.retail_total) as retail_total
FROM #temp_pivot1 a
INNER JOIN #temp_pivot2 b ON a.depot_id=b.depot_id AND a.style_id=b.style_id AND a.color_id=b.color_id AND a.size_id=b.size_id
GROUP BY a.depot_id,a.style_id,a.color_id
)
SELECT row_number() over(order by bm.merchantid,"+ (p.Get("filter_dtype").Value== "按结算方+店铺汇总" ? "b.depotid," :"") + @"c.styleid,d.colorid) as xuhao,
"+ (p.Get("filter_dtype").Value == "按结算方+店铺汇总" ? "b.depotid,b.s_name AS depot_name," : "") + @"
c.styleid,c.s_name AS style_name,
d.colorid,d.colorname AS color_name,
e.name AS brand_name,
c.[st_year],c.[st_month],c.[st_dl],c.[st_xl],
c.[st_cloth],c.[st_xz],c.[st_type],c.[st_sex],
c.[st_pitch],c.[st_patern],c.[st_bd],c.[st_selltype],
c.[st_form],c.[st_stylist],c.[st_price],c.[unit],
c.[comment] AS style_comment,c.x_price as style_xprice,
bm.merchantid,bm.s_name merchantname,MIN(shday.minday) minday,MAX(shday.maxday) maxday,MAX(shday.thmaxday) thmaxday,
SUM(shday.ljretail_nums) ljretail_nums,SUM(shday.ljretail_two_nums) ljretail_two_nums,");
           
            // Each size adds SUM(stock_sizeN) and SUM(retail_sizeN) with a trailing comma, which
            // the totals appended next close off.
            foreach (var item in arr_size)
            {
                tsql.AppendLine("SUM(stock_" + item.GetString("sizegroup") + ") stock_" + item.GetString("sizegroup") + ", SUM(retail_" + item.GetString("sizegroup") + ") retail_" + item.GetString("sizegroup") + ",");
            }

            // The inner joins drop rows whose depot, style, color, brand or parent merchant has no
            // match. The left join keeps style-colors without record days and leaves those columns
            // NULL.
            tsql.AppendLine(@"SUM(a.stock_total) stock_total,SUM(a.retail_total)retail_total
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_style c (NOLOCK) ON a.style_id=c.id
INNER JOIN dbo.b_color d (NOLOCK) ON a.color_id=d.id
INNER JOIN dbo.b_looksub e (NOLOCK) on e.id=c.brand_id
INNER JOIN dbo.b_merchant AS bm (NOLOCK) ON bm.id=b.parentid
left join #stock_recordsday shday on a.depot_id =shday.depot_id and a.style_id=shday.style_id and a.color_id=shday.color_id");
            // The {0} slot adds b.depotid, b.s_name under the same filter_dtype test, keeping it
            // in step with the two conditional select fragments.
            tsql.AppendLine(string.Format(@"
GROUP BY c.styleid
       , c.s_name
       , d.colorid
       , d.colorname
       , e.name
       , c.st_year
       , c.st_month
       , c.st_dl
       , c.st_xl
       , c.st_cloth
       , c.st_xz
       , c.st_type
       , c.st_sex
       , c.st_pitch
       , c.st_patern
       , c.st_bd
       , c.st_selltype
       , c.st_form
       , c.st_stylist
       , c.st_price
       , c.unit
       , c.comment
       , c.x_price
       , bm.merchantid
       , bm.s_name
{0}
",(p.Get("filter_dtype").Value == "按结算方+店铺汇总" ? ", b.depotid, b.s_name" : "")));

            // Every value is already in the text, so no parameters are sent. The returned name is
            // what callers pass on.
            tsql.Execute(new { });
            return tsql.TableName;
        }
        /// <summary>
        /// Numbers the sizes of each size group referenced by temp's rptsizegrp_id, restarting at
        /// size1 for each group. A group with S, M and L gives size1 to size3, and one with 28 and
        /// 30 gives size1 and size2. Within a group the order matches QueryData_Rises_SizeGroup, so
        /// each row shows which size sits at a given sizeN position.
        /// </summary>
        public DbArray QuerySizeGroup(DbReport db, string temp, CloudParamEntity p)
        {
            StringBuilder tsql = new StringBuilder();
            tsql.AppendLine(@"
SELECT a.code,a.name,c.sizeid,'size'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(PARTITION BY a.id ORDER BY a.id,c.showorder,c.sizeid)) AS sizegroup
FROM dbo.b_sizegroup a
INNER JOIN dbo.b_sizegroups b ON a.id=b.code 
INNER JOIN dbo.b_size c ON b.size_id=c.id
WHERE EXISTS(SELECT 1 FROM " + temp + @" t1 WHERE t1.rptsizegrp_id=a.id)
GROUP BY a.code,a.name,c.sizeid,a.id,c.showorder
order by a.id,c.showorder");
            return db.Query(tsql.ToString(), new { });
        }
        /// <summary>
        /// 零售统计 主函(查询数据2)
        /// </summary>
        public string QueryData_Rises_Main(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity tsql = new SqlBuilderEntity(db);
            tsql.AddPowerDepot(p);
            tsql.AddPowerStyle(p);
            // Retail rows are inserted first, holding formtype 12 quantities dated from
            // filter_begdate to filter_enddate with k_nums 0. A key with no such record gets NULL
            // retail_nums from the CASE without ELSE. The no-retail filters below depend on these
            // rows already being there.
            tsql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1') <> 0 DROP TABLE #temp1
CREATE TABLE #temp1(depot_id varchar(36),style_id varchar(36),color_id varchar(36),size_id varchar(36),k_nums INT,retail_nums INT)

INSERT INTO #temp1(depot_id,style_id,color_id,size_id,k_nums,retail_nums)
select a.depot_id,b.style_id,b.color_id,b.size_id,0 AS k_nums ,
sum(case when a.formtype=12 and a.sure_date >=@filter_begdate then isnull(a.nums,0) end) as retail_nums
from dbo.b_stock_records a,dbo.b_clothing b
	where a.byjxc=1 and a.clothing_id=b.id
		and a.sure_date<=@filter_enddate
		and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
	group by a.depot_id,b.style_id,b.color_id,b.size_id
");
            // When filter_zt_visible is "False", stock comes from b_stock: k_num for 目前库存 or p_num
            // for 可配库存. Any other filter_kc value inserts no stock rows.
            if (p.Get("filter_zt_visible").Value == "False")
            {
                if (p.Get("filter_kc").Value == "目前库存")
                {
                    tsql.AppendLine(@"
                            INSERT INTO #temp1(depot_id,style_id,color_id,size_id,k_nums,retail_nums)
                            SELECT sk.depot_id,style_id,color_id,size_id,sk.k_num,0 AS retail_nums
                            FROM dbo.b_stock sk,b_clothing clt,#dpt t1,#sty t2
                            WHERE sk.depot_id = t1.id and sk.clothing_id = clt.id and clt.style_id = t2.id");
                }
                if (p.Get("filter_kc").Value == "可配库存")
                {
                    tsql.AppendLine(@"
                            INSERT INTO #temp1(depot_id,style_id,color_id,size_id,k_nums,retail_nums)
                            SELECT sk.depot_id,style_id,color_id,size_id,sk.p_num,0 AS retail_nums
                            FROM dbo.b_stock sk,b_clothing clt,#dpt t1,#sty t2
                            WHERE sk.depot_id = t1.id and sk.clothing_id = clt.id and clt.style_id = t2.id");
                }
                // This clause extends whichever stock INSERT was just appended, keeping only keys
                // with nonzero retail in #temp1. The filter_kc test keeps it from being appended
                // when no INSERT precedes it.
                if (p.Get("filter_noretail_visible").Value == "False" && (p.Get("filter_kc").Value == "目前库存" || p.Get("filter_kc").Value == "可配库存"))
                {
                    tsql.AppendLine(@" AND EXISTS(SELECT 1 FROM #temp1 t3 WHERE t3.depot_id=sk.depot_id AND t3.style_id=clt.style_id AND t3.color_id=clt.color_id AND t3.size_id=clt.size_id AND t3.retail_nums!=0)");
                }
            }
            else
            {
                // Stock here is taken as of filter_enddate. qm_kc sums io_type times nums up to
                // that date, and transit rows add quantities sent by then but not received by then
                // (get_sure 0 or a later getsure_date). Each #jschz row holds only one of the two
                // values, so the ISNULLs are needed. For example, +10 and -3 plus 2 in transit
                // give k_nums 9.
                tsql.AppendLine(@"
IF OBJECT_ID('tempdb..#jschz') <> 0 DROP TABLE #jschz;
with sub as
(
	select a.depot_id,a.clothing_id,
			cast(null as int) as zt_nums,
		sum(a.io_type*a.nums) as qm_kc	
	from dbo.b_stock_records a,dbo.b_clothing b
	where a.byjxc=1 and a.clothing_id=b.id
		and a.sure_date<=@filter_enddate
		and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
	group by a.depot_id,a.clothing_id,b.style_id,b.color_id,b.size_id
	)			
select 
    a.depot_id,a.clothing_id,zt_nums,qm_kc    
into #jschz
from  sub a
 
--计算在途

   insert into #jschz
   ( depot_id,clothing_id,zt_nums)
	select a.depot_id,a.clothing_id,
		sum(a.nums) as zt_nums
	from dbo.b_stock_transport a,dbo.b_clothing b
	where a.clothing_id= b.id 
		and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
		and a.sure_date <=@filter_enddate
		and (a.get_sure=0 or a.getsure_date >@filter_enddate)
	group by a.depot_id,a.clothing_id

INSERT INTO #temp1(depot_id,style_id,color_id,size_id,k_nums,retail_nums)
select
a.depot_id,b.style_id,b.color_id,b.size_id,sum(isnull(a.qm_kc,0)+isnull(a.zt_nums,0)) as k_nums,0 as retail_nums
from  #jschz a inner join dbo.b_clothing b on a.clothing_id=b.id

where 1=1
");
                // Goes between WHERE 1=1 and the GROUP BY appended next, so this order must be
                // kept.
                if (p.Get("filter_noretail_visible").Value == "False")
                {
                    tsql.AppendLine(@" AND EXISTS(SELECT 1 FROM #temp1 t3 WHERE t3.depot_id=a.depot_id AND t3.style_id=b.style_id AND t3.color_id=b.color_id AND t3.size_id=b.size_id AND t3.retail_nums!=0)");
                }

                tsql.AppendLine(@"group by a.depot_id,b.style_id,b.color_id,b.size_id

   ");
            }
            // The WHERE runs before grouping and drops each #temp1 row whose k_nums and
            // retail_nums are both zero or NULL. GROUP BY then merges a key's retail and stock
            // rows into one.
            tsql.AppendLine(@"SELECT b.rptsizegrp_id,a.depot_id,a.style_id,a.color_id,a.size_id,c.showorder AS size_order,SUM(a.k_nums) AS k_nums,SUM(a.retail_nums) AS retail_nums
INTO @@temptable
FROM #temp1 a
INNER JOIN dbo.b_style b ON b.id=a.style_id
INNER JOIN dbo.b_size c ON c.id=a.size_id
where isnull(a.k_nums,0)!=0 or isnull(a.retail_nums,0)!=0
GROUP BY b.rptsizegrp_id,a.depot_id,a.style_id,a.color_id,a.size_id,b.id,c.showorder");

            // Only the two dates are sent, matching @filter_begdate and @filter_enddate in the
            // text.
            tsql.Execute(new {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            return tsql.TableName;
        }
        /// <summary>
        /// 尺码组明细
        /// </summary>
        public string QueryData_Rises_SizeGroup(DbReport db, String temp1, CloudParamEntity p)
        {
            SqlBuilderEntity tsql = new SqlBuilderEntity(db);
            tsql.AddPowerDepot(p);
            tsql.AddPowerStyle(p);
            tsql.AppendLine(@"
SELECT a.rptsizegrp_id,d.id AS size_id,'size'+CAST(ROW_NUMBER() OVER(PARTITION BY rptsizegrp_id ORDER BY rptsizegrp_id,d.showorder,d.sizeid) AS VARCHAR(10)) AS sizegroup
INTO @@temptable
FROM (
    SELECT rptsizegrp_id 
    FROM " + temp1 + @" a
    GROUP BY rptsizegrp_id
) a
INNER JOIN dbo.b_sizegroup b ON a.rptsizegrp_id=b.id
INNER JOIN dbo.b_sizegroups c ON b.id=c.code
INNER JOIN dbo.b_size d ON d.id=c.size_id
GROUP BY a.rptsizegrp_id,d.id,d.sizeid,d.showorder
ORDER BY sizegroup");
            tsql.Execute(new { });
            return tsql.TableName;
        }
        /// <summary>
        /// RIGHT drops the four-character prefix so the index sorts as a number rather than as
        /// text, where size9 would rank above size10. With groups of 5 and 8 sizes, the result is
        /// 8, and QueryData_Rises_Pivot emits that many column pairs.
        /// </summary>
        public int QueryData_SizeNumber(DbReport db, String temp2)
        {
            string sql = @"SELECT TOP 1 CAST(RIGHT(sizegroup,len(sizegroup)-4) AS INT) as number
FROM " + temp2 + @"
ORDER BY CAST(RIGHT(sizegroup,len(sizegroup)-4) AS INT) DESC";
            return db.QueryItem(sql, new { }).GetInt32("number");
        }
        /// <summary>
        /// 查询数据2 数据透视
        /// </summary>
        public string QueryData_Rises_Pivot(DbReport db, String temp1, String temp2, int number, CloudParamEntity p)
        {
            SqlBuilderEntity tsql = new SqlBuilderEntity(db);
            tsql.AddPowerDepot(p);
            tsql.AddPowerStyle(p);
            //各店铺款色的单据日期范围及累计零售数
            tsql.AppendLine(@"if object_id('tempdb.dbo.#stock_recordsday')<>0 drop table #stock_recordsday;
select  
depot_id,style_id,color_id,min(minday) as minday,max(maxday) as  maxday,max(thmaxday) as  thmaxday,SUM(ljretail_nums) as ljretail_nums,SUM(ljretail_two_nums)as ljretail_two_nums
into #stock_recordsday
from (
select a.depot_id,b.style_id,b.color_id,
(case when  a.formtype in(5,7,9) then convert(varchar(10),min(sure_date),126)  end)as minday ,
(case when  a.formtype in(5,7,9) then convert(varchar(10),max(sure_date),126)  end)as maxday,
(case when  a.formtype in(10,6,8) then convert(varchar(10),max(sure_date),126) end)as  thmaxday,
(case when  a.formtype=12         then SUM(isnull(a.nums,0)) end )as ljretail_nums,
(case when  a.formtype=12 and datediff(dd, a.sure_date, getdate()) <= 15 then SUM(isnull(a.nums,0)) end )as ljretail_two_nums
from b_stock_records a inner join dbo.b_clothing b on a.clothing_id=b.id
where a.byjxc=1 
and exists(select 1 from #sty t2 where b.style_id=t2.id)
and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
group by a.depot_id,b.style_id,b.color_id,a.formtype, a.sure_date) aa
group by  depot_id,style_id,color_id");
            tsql.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
SELECT a.depot_id,a.style_id,a.color_id,a.size_id,a.rptsizegrp_id,a.size_order,k_nums,k_nums AS stock_total,b.sizegroup
FROM " + temp1 + @" a
INNER JOIN " + temp2 + @" b ON b.rptsizegrp_id = a.rptsizegrp_id AND b.size_id = a.size_id
)
SELECT 
depot_id,style_id,color_id,size_id,rptsizegrp_id,stock_total");
            // The column count comes from number rather than from each group, so a shorter group
            // leaves its upper columns NULL.
            for (int i = 1; i <= number; i++)
            {
                tsql.AppendLine(",size" + i + " AS stock" + i);
            }
            tsql.AppendLine(@"
INTO #temp_pivot1
FROM sub a
PIVOT(SUM(k_nums) FOR sizegroup IN (");
            for (int i = 1; i <= number; i++)
            {
                if (i == 1)
                    tsql.AppendLine("size" + i);
                else
                    tsql.AppendLine(",size" + i);
            }
            tsql.AppendLine(@")) AS t1

IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
WITH sub AS
(
	SELECT a.depot_id,a.style_id,a.color_id,a.size_id,a.rptsizegrp_id,a.size_order,retail_nums,retail_nums AS retail_total,b.sizegroup
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.rptsizegrp_id = a.rptsizegrp_id AND b.size_id = a.size_id
)
SELECT depot_id,style_id,color_id,size_id,rptsizegrp_id,retail_total");
            for (int i = 1; i <= number; i++)
            {
                tsql.AppendLine(",size" + i + " AS retail" + i);
            }
            tsql.AppendLine(@"
INTO #temp_pivot2
FROM sub a
PIVOT(SUM(retail_nums) FOR sizegroup IN (");
            for (int i = 1; i <= number; i++)
            {
                if (i == 1)
                    tsql.AppendLine("size" + i);
                else
                    tsql.AppendLine(",size" + i);
            }
            tsql.AppendLine(@")) AS t1;

WITH sub AS 
(
SELECT a.depot_id,a.style_id,a.color_id,");
            // Each entry ends with a comma that the totals appended next close off.
            for (int i = 1; i <= number; i++)
            {
                tsql.AppendLine("sum(isnull(stock" + i + ",null)) as stock" + i + ",sum(isnull(retail" + i + ",null)) as retail" + i + ", ");
            }
            // Output matches QueryData apart from column names. The 按结算方+店铺汇总 option again adds
            // depot columns to the order, the select and the GROUP BY slot below.
            tsql.AppendLine(@"sum(a.stock_total) AS stock_total,sum(b.retail_total) AS retail_total
FROM #temp_pivot1 a
INNER JOIN #temp_pivot2 b ON a.depot_id=b.depot_id AND b.style_id = a.style_id AND b.color_id = a.color_id AND b.size_id = a.size_id
GROUP BY a.depot_id,a.style_id,a.color_id
)
SELECT row_number() over(order by bm.merchantid,"+ (p.Get("filter_dtype").Value == "按结算方+店铺汇总" ? "b.depotid," : "") + @"c.styleid,d.colorid) as xuhao,
"+ (p.Get("filter_dtype").Value == "按结算方+店铺汇总" ? "b.depotid,b.s_name AS depot_name," : "") + @"
bm.merchantid,bm.s_name merchantname,
c.styleid,c.s_name AS style_name,
d.colorid,d.colorname AS color_name,
e.name AS brand_name,
c.[st_year],c.[st_month],c.[st_dl],c.[st_xl],
c.[st_cloth],c.[st_xz],c.[st_type],c.[st_sex],
c.[st_pitch],c.[st_patern],c.[st_bd],c.[st_selltype],
c.[st_form],c.[st_stylist],c.[st_price],c.[unit],
c.[comment] AS style_comment,c.x_price as style_xprice,
MIN(shday.minday) minday,MAX(shday.maxday) maxday,MAX(shday.thmaxday) thmaxday,SUM(shday.ljretail_nums) ljretail_nums,SUM(shday.ljretail_two_nums) ljretail_two_nums,");
            for (int i = 1; i <= number; i++)
            {
                tsql.AppendLine("SUM(stock" + i + ") stock" + i + ",SUM(retail" + i + ") retail" + i + ",");
            }
            tsql.AppendLine(@"SUM(a.stock_total) stock_total,SUM(a.retail_total) retail_total
INTO @@temptable
FROM sub a
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_style c ON a.style_id=c.id
INNER JOIN dbo.b_color d ON a.color_id=d.id
INNER JOIN dbo.b_looksub e on e.id=c.brand_id
INNER JOIN dbo.b_merchant AS bm ON bm.id=b.parentid
left join #stock_recordsday shday on a.depot_id =shday.depot_id and a.style_id=shday.style_id and a.color_id=shday.color_id
");
            tsql.AppendLine(string.Format(@"
GROUP BY c.styleid
       , c.s_name
       , d.colorid
       , d.colorname
       , e.name
       , c.st_year
       , c.st_month
       , c.st_dl
       , c.st_xl
       , c.st_cloth
       , c.st_xz
       , c.st_type
       , c.st_sex
       , c.st_pitch
       , c.st_patern
       , c.st_bd
       , c.st_selltype
       , c.st_form
       , c.st_stylist
       , c.st_price
       , c.unit
       , c.comment
       , c.x_price
       , bm.merchantid
       , bm.s_name       
{0}
;
",(p.Get("filter_dtype").Value == "按结算方+店铺汇总" ? ", b.depotid, b.s_name" : "")));

            // Runs without parameters, since temp1, temp2 and number are already written into the
            // text.
            tsql.Execute(new { });
            return tsql.TableName;
        }
    }
}
