/*
 * Builds a per-store, per-style, per-color report as a series of SQL steps, where the caller picks
 * one step per call with the exec_step parameter. Step 01 creates the work table with one row for
 * every store and style-color pair and returns its name. Steps 02 to 09 each fill one group of
 * columns in the table named by temptable. Step 10 groups that table into one of several summary
 * layouts, then deletes summary rows that have no quantities.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Linq;

namespace RENVAREX.NewCustomReport.DataAccess
{
    #region 款单
    /// <summary>
    /// Holds only GetData1, which has no fields and keeps no state between calls, so the work
    /// table's name passed in as temptable is the only link from one step to the next.
    /// </summary>
    public class DAStyleBusiness
    {
        /// <summary>
        /// The result depends on the step: step 01 and step 10 return sqlBuilder.TableName, and the
        /// fill steps return temptable unchanged. Every fill step updates columns of {0} that only
        /// step 01 creates, so step 01 must run first and its returned name must be passed back as
        /// temptable.
        /// </summary>
        public string GetData1(DbFactory db, CloudParamEntity p, string temptable)
        {
            // The SQL below reads #dpt and #sty, and nothing in this method creates them, so they
            // must already be in scope when the builder runs its script.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            sqlBuilder.AddPowerDepot(p);
            sqlBuilder.AddPowerStyle(p);

            #region 参数
            // exec_step and filter_dtype are compared as exact strings that include both the
            // number and the label, so "03" alone matches no branch.
            string execStep = p.Get("exec_step").Value;
            string filterDtype = p.Get("filter_dtype").Value;
            // Keeps the first ten characters of the date and adds the start of the day. A value
            // shorter than ten characters makes Substring throw before any SQL runs.
            string filterBegdate = p.Get("filter_begdate").Value.Substring(0, 10) + " 00:00:00.000";
            // The end bound goes to the last moment of the day, so with BETWEEN a report for a
            // single day covers its full span; a time in the input is ignored.
            string filterEnddate = p.Get("filter_enddate").Value.Substring(0, 10) + " 23:59:59.888";
            #endregion

            // Step 01 is the only branch that creates the work table and runs its own Execute,
            // then returns at once instead of reaching the shared Execute at the end.
            if (execStep == "01,生产计划")
            {
                // The insert crosses every store in #dpt with every style-color row of b_stylesubc
                // whose style is in #sty. For example, 3 stores and 2 styles with 4 colors each
                // give 24 rows. The production-plan update then fills scjh_* from confirmed plans
                // in the date range; combinations with no plan are left NULL by the left join. The
                // last SELECT INTO copies the filled table into @@temptable.
                sqlBuilder.AppendLine(@"

IF OBJECT_ID('tempdb..#tmp')<>0 DROP TABLE #tmp;
CREATE TABLE #tmp
(
    depot_id bigint,
    style_id bigint,
    color_id bigint,
    first_fhdate varchar(100),
    scjh_nums int,
    scjh_sums decimal(18,2),
    rk_nums int,
    rk_sums decimal(18,2),
    dh_nums int,
    dh_sums decimal(18,2),
    bh_nums int,
    bh_sums decimal(18,2),
    ph_nums int,
    ph_sums decimal(18,2),
    md_nums int,
    md_sums decimal(18,2),
    dhfh_nums int,
    dhfh_sums decimal(18,2),
    bhfh_nums int,
    bhfh_sums decimal(18,2),
    phfh_nums int,
    phfh_sums decimal(18,2),
    mdfh_nums int,
    mdfh_sums decimal(18,2),
    thfh_nums int,
    thfh_sums decimal(18,2),
    kqdbfh_nums int,
    kqdbfh_sums decimal(18,2),
    kqdbsh_nums int,
    kqdbsh_sums decimal(18,2),
    retail_nums int,
    fcalcsums decimal(18,2),
    k_num int,
    k_jpsums decimal(18,2),
    p_num int,
    p_jpsums decimal(18,2),
)  

--店铺款色交叉
insert into #tmp(depot_id,style_id,color_id)
select a.id,b.style_id,b.color_id 
from #dpt a left join b_stylesubc b (nolock) on(1=1)
where exists(select 1 from #sty sty where sty.id=b.style_id)

--生产计划
update a
set a.scjh_nums=b.nums,a.scjh_sums=b.sums
from #tmp a left join
(
    select aa.depot_id,cc.style_id,cc.color_id,sum(bb.nums) as nums,sum(bb.nums*bb.s_price) as sums
    from u_plan aa (nolock)  
    left join u_plansub bb (nolock) on aa.id=bb.code
    left join b_clothing cc (nolock) on bb.clothing_id=cc.id
    where aa.sure>0
    and aa.sure_date between @begdate and @enddate
    and exists(select 1 from #dpt dpt where dpt.id=aa.depot_id)
    and exists(select 1 from #sty sty where sty.id=cc.style_id)
    group by aa.depot_id,cc.style_id,cc.color_id
)b on (a.depot_id=b.depot_id and a.style_id=b.style_id and a.color_id=b.color_id)

select * into @@temptable from #tmp;
");

                // The anonymous object supplies @begdate and @enddate to the script, so its
                // property names must match the SQL parameter names.
                sqlBuilder.Execute(new
                {
                    begdate = filterBegdate,
                    enddate = filterEnddate
                });

                // The table from @@temptable is identified by sqlBuilder.TableName, and the fill
                // steps that follow expect this name as temptable.
                return sqlBuilder.TableName;
            }
            else if (execStep == "02,入库")
            {
                // Stock-in uses formtype 1 records and multiplies nums by io_type, so records of
                // opposite direction offset each other. For example, 10 in and 3 out at io_type 1
                // and -1 give rk_nums 7. Only this text is appended here; the shared Execute at
                // the end of the method runs it.
                sqlBuilder.AppendLine(string.Format(@"

--入库
update a
set a.rk_nums=b.nums,a.rk_sums=b.sums
from {0} a left join
(
    select aa.depot_id,cc.style_id,cc.color_id,sum(aa.nums*aa.io_type) as nums,sum(aa.nums*aa.io_type*aa.s_price) as sums
    from b_stock_records_sums aa
    left JOIN b_clothing cc (nolock) on aa.clothing_id=cc.id
    where aa.sure_date between @begdate and @enddate
    and aa.formtype=1
    and EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id=aa.depot_id)
    and EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=cc.style_id)
    group by aa.depot_id,cc.style_id,cc.color_id
)b on (a.depot_id=b.depot_id and a.style_id=b.style_id and a.color_id=b.color_id)

", temptable));

            }
            else if (execStep == "03,订货")
            {
                // Order rows are split by the order's d_type into four column pairs: 0 to dh, 1 to
                // bh, 2 to ph and 4 to md. Orders of any other d_type fall into no column. A CASE
                // with no ELSE yields NULL, so a store with no order of one type keeps NULL for
                // that pair, not 0.
                sqlBuilder.AppendLine(string.Format(@"

--订货
update a
set a.dh_nums=b.dh_nums, a.dh_sums=b.dh_sums,
a.bh_nums=b.bh_nums,a.bh_sums=b.bh_sums,
a.ph_nums=b.ph_nums,a.ph_sums=b.ph_sums,
a.md_nums=b.md_nums,a.md_sums=b.md_sums
from {0} a left join
(
    select aa.depot_id,cc.style_id,cc.color_id,
    sum(case aa.d_type when 0 then bb.nums end) as dh_nums,
    sum(case aa.d_type when 0 then bb.nums*bb.s_price end) as dh_sums,

    sum(case aa.d_type when 1 then bb.nums end) as bh_nums,
    sum(case aa.d_type when 1 then bb.nums*bb.s_price end) as bh_sums,

    sum(case aa.d_type when 2 then bb.nums end) as ph_nums,
    sum(case aa.d_type when 2 then bb.nums*bb.s_price end) as ph_sums,

    sum(case aa.d_type when 4 then bb.nums end) as md_nums,
    sum(case aa.d_type when 4 then bb.nums*bb.s_price end) as md_sums

    from u_indent aa (nolock)  
    left join u_indentsub bb (nolock) on aa.id=bb.code
    left join b_clothing cc (nolock) on bb.clothing_id=cc.id
    where aa.sure>0
    and aa.sure_date between @begdate and @enddate
    and exists(select 1 from #dpt dpt where dpt.id=aa.depot_id)
    and exists(select 1 from #sty sty where sty.id=cc.style_id)
    group by aa.depot_id,cc.style_id,cc.color_id
)b on (a.depot_id=b.depot_id and a.style_id=b.style_id and a.color_id=b.color_id)

", temptable));

            }
            else if (execStep == "04,订补铺买断发货")
            {
                // A sale line counts only if its cz_id is set. The chain through u_quota to
                // u_indent finds the originating order, and that order's d_type picks the
                // dhfh/bhfh/phfh/mdfh pair. The second update writes first_fhdate as the earliest
                // confirmed sale date for each combination already in {0}, with no date filter.
                // For example, sales on the 5th and the 2nd give the 2nd, because ROW_NUMBER
                // orders by sure_date and only rid 1 is kept.
                sqlBuilder.AppendLine(string.Format(@"

--订补铺买断发货
update a
set a.dhfh_nums=b.dhfh_nums,a.dhfh_sums=b.dhfh_sums,
a.bhfh_nums=b.bhfh_nums,a.bhfh_sums=b.bhfh_sums,
a.phfh_nums=b.phfh_nums,a.phfh_sums=b.phfh_sums,
a.mdfh_nums=b.mdfh_nums,a.mdfh_sums=b.mdfh_sums
from {0} a left join
(
    select aa.depot_id as depot_id,cc.style_id,cc.color_id,
    sum(case dd.d_type when 0 then bb.nums end) as dhfh_nums,
    sum(case dd.d_type when 0 then bb.nums*bb.s_price end) as dhfh_sums,

    sum(case dd.d_type when 1 then bb.nums end) as bhfh_nums,
    sum(case dd.d_type when 1 then bb.nums*bb.s_price end) as bhfh_sums,

    sum(case dd.d_type when 2 then bb.nums end) as phfh_nums,
    sum(case dd.d_type when 2 then bb.nums*bb.s_price end) as phfh_sums,

    sum(case dd.d_type when 4 then bb.nums end) as mdfh_nums,
    sum(case dd.d_type when 4 then bb.nums*bb.s_price end) as mdfh_sums

    from u_sell aa (nolock)
    left join u_sellsub bb (nolock) on aa.id=bb.code
    left join b_clothing cc (nolock) on bb.clothing_id=cc.id
	left join u_quota ee (nolock) on aa.cz_id=ee.id
    left join u_indent dd (nolock) on ee.cz_id=dd.id
    where aa.sure>0
    and aa.cz_id is not null
    and aa.sure_date between @begdate and @enddate
    and exists(select 1 from #dpt dpt where dpt.id=aa.depot_id)
    and exists(select 1 from #sty sty where sty.id=cc.style_id)
    group by aa.depot_id,cc.style_id,cc.color_id
)b on (a.depot_id=b.depot_id and a.style_id=b.style_id and a.color_id=b.color_id)

--首次发货日期
UPDATE a
SET a.first_fhdate=CAST(b.sure_date AS DATE)
FROM {0} a LEFT JOIN 
(
    SELECT a.depot_id,a.style_id,a.color_id,a.sure_date
    FROM (
        SELECT ROW_NUMBER() OVER(PARTITION BY t.depot_id,t.style_id,t.color_id ORDER BY t.sure_date ASC) AS rid,*
        FROM
        (
            SELECT 
            aa.sure_date,aa.depot_id as depot_id,cc.style_id,cc.color_id
            FROM U_SELL aa (NOLOCK) 
            LEFT JOIN U_SELLSUB (NOLOCK) bb on aa.id=bb.code
            LEFT JOIN b_clothing cc (NOLOCK) on (bb.clothing_id=cc.id)
            WHERE aa.sure>0
            and exists(select 1 from {0} dd where dd.depot_id=aa.depot_id and cc.style_id=dd.style_id and cc.color_id=dd.color_id)
            GROUP BY aa.sure_date,aa.depot_id,cc.style_id,cc.color_id
        )t
    )a
    WHERE rid = 1
) b on a.depot_id=b.depot_id and a.style_id=b.style_id and a.color_id=b.color_id

", temptable));

            }
            else if (execStep == "05,退货发货")
            {
                // Return shipments read formtype 10 records and sum nums as stored, without
                // io_type, so the sign of thfh_nums is whatever the records hold.
                sqlBuilder.AppendLine(string.Format(@"

--退货发货
update a
set a.thfh_nums=b.nums,a.thfh_sums=b.sums
from {0} a left join
(
    select aa.depot_id,cc.style_id,cc.color_id,sum(aa.nums) as nums,sum(aa.nums*aa.s_price) as sums
    from b_stock_records_sums aa
    left JOIN b_clothing cc (nolock) on aa.clothing_id=cc.id
    where aa.sure_date between @begdate and @enddate
    and aa.formtype=10
    and EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id=aa.depot_id)
    and EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=cc.style_id)
    group by aa.depot_id,cc.style_id,cc.color_id
)b on (a.depot_id=b.depot_id and a.style_id=b.style_id and a.color_id=b.color_id)

", temptable));

            }
            else if (execStep == "06,跨区调拨发货")
            {
                // Cross-region transfer-out uses formtype 8 and also sums nums without io_type,
                // unlike the transfer-in step that follows.
                sqlBuilder.AppendLine(string.Format(@"

--跨区调拨发货
update a
set a.kqdbfh_nums=b.nums,a.kqdbfh_sums=b.sums
from {0} a left join
(
    select aa.depot_id,cc.style_id,cc.color_id,sum(aa.nums) as nums,sum(aa.nums*aa.s_price) as sums
    from b_stock_records_sums aa
    left JOIN b_clothing cc (nolock) on aa.clothing_id=cc.id
    where aa.sure_date between @begdate and @enddate
    and aa.formtype=8
    and EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id=aa.depot_id)
    and EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=cc.style_id)
    group by aa.depot_id,cc.style_id,cc.color_id
)b on (a.depot_id=b.depot_id and a.style_id=b.style_id and a.color_id=b.color_id)

", temptable));

            }
            else if (execStep == "07,跨区调拨收货")
            {
                // Cross-region transfer-in uses formtype 9 and multiplies by io_type, in the same
                // way as the stock-in step.
                sqlBuilder.AppendLine(string.Format(@"

--跨区调拨收货
update a
set a.kqdbsh_nums=b.nums,a.kqdbsh_sums=b.sums
from {0} a left join
(
    select aa.depot_id,cc.style_id,cc.color_id,sum(aa.nums*aa.io_type) as nums,sum(aa.nums*aa.io_type*aa.s_price) as sums
    from b_stock_records_sums aa
    left JOIN b_clothing cc (nolock) on aa.clothing_id=cc.id
    where aa.sure_date between @begdate and @enddate
    and aa.formtype=9
    and EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id=aa.depot_id)
    and EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=cc.style_id)
    group by aa.depot_id,cc.style_id,cc.color_id
)b on (a.depot_id=b.depot_id and a.style_id=b.style_id and a.color_id=b.color_id)

", temptable));

            }
            else if (execStep == "08,零售")
            {
                // Retail amounts use fcalcprice, not s_price, so fcalcsums is valued differently
                // from the other *_sums columns.
                sqlBuilder.AppendLine(string.Format(@"
--零售
update a
set a.retail_nums=b.retail_nums, a.fcalcsums=b.fcalcsums
from {0} a left join
(
    select aa.depot_id,cc.style_id,cc.color_id,
    sum(bb.nums) as retail_nums,
    sum(bb.nums*bb.fcalcprice)as fcalcsums
    from u_retail aa (nolock)  
    left join u_retailsub bb (nolock) on aa.id=bb.code
    left join b_clothing cc (nolock) on bb.clothing_id=cc.id
    where aa.sure>0
    and aa.sure_date between @begdate and @enddate
    and exists(select 1 from #dpt dpt where dpt.id=aa.depot_id)
    and exists(select 1 from #sty sty where sty.id=cc.style_id)
    group by aa.depot_id,cc.style_id,cc.color_id
)b on (a.depot_id=b.depot_id and a.style_id=b.style_id and a.color_id=b.color_id)

", temptable));

            }
            else if (execStep == "09,库存")
            {
                // Stock has no start bound: it adds every signed record up to @enddate to get the
                // quantity on hand at the end of the period, valued at j_price. Stores whose
                // d_type is 0 or 1 are skipped, so their k_num stays NULL.
                sqlBuilder.AppendLine(string.Format(@"
--仓店结束时间 目前库存
update a
set a.k_num=b.nums, a.k_jpsums=b.sums
from {0} a left join
(
    select aa.depot_id,cc.style_id,cc.color_id,sum(aa.nums*aa.io_type) as nums,sum(aa.nums*aa.io_type*aa.j_price) as sums
    from b_stock_records_sums aa
    left JOIN b_clothing cc (nolock) on aa.clothing_id=cc.id
    left join b_depot dd on aa.depot_id=dd.id
    where aa.sure_date <= @enddate
    and EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id=aa.depot_id)
    and EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=cc.style_id)
    and dd.d_type not in(0,1)
    group by aa.depot_id,cc.style_id,cc.color_id
)b on (a.depot_id=b.depot_id and a.style_id=b.style_id and a.color_id=b.color_id)


", temptable));

            }
            else if (execStep == "10,汇总数据")
            {
                #region （1）分类汇总
                //按款色汇总
                if (filterDtype == "按款色汇总")
                {
                    // Each summary layout below is its own if, so only the block whose label
                    // equals filter_dtype adds SQL. If no label matches, no SELECT INTO is
                    // appended, yet the delete below still targets sqlBuilder.TableName. In this
                    // layout, returns count only when the store's merchant has s_type 0. p_num and
                    // p_jpsums come from subquery s, which is limited to stores with d_type 0 and
                    // ignores #dpt and the dates. Every row in a group carries the same s values,
                    // so max() returns that one value and does not add it up once per joined row.
                    sqlBuilder.AppendLine(string.Format(@"
select 
row_number() over (order by b.styleid asc,c.colorid asc) as xuhao,
b.st_bd,
b.helpid,
min(a.first_fhdate) as first_fhdate,
b.styleid,
b.s_name as stylename,
c.colorid,
c.colorname,
sum(a.scjh_nums) as scjh_nums,
sum(a.rk_nums) as rk_nums,
sum(a.dh_nums) as dh_nums,
sum(a.dhfh_nums) as dhfh_nums,
sum(a.bhfh_nums) as bhfh_nums,
sum(a.phfh_nums) as phfh_nums,
sum(a.mdfh_nums) as mdfh_nums,
--sum(a.thfh_nums) as thfh_nums,
sum(case when d.s_type=0 then a.thfh_nums end) as thfh_nums,
sum(a.kqdbfh_nums) as kqdbfh_nums,
sum(a.kqdbsh_nums) as kqdbsh_nums,
sum(a.retail_nums) as retail_nums,
sum(a.k_num) as k_num,
max(s.nums) as p_num,
max(s.sums) as p_jpsums
into @@temptable
from {0} a left join b_style b (nolock) on a.style_id=b.id
left join b_color c (nolock) on a.color_id=c.id
left join b_depot cc (nolock) on a.depot_id=cc.id
left join b_merchant d (nolock) on cc.merchant_id=d.id
left join b_merchant e (nolock) on d.parentid=e.id
left join
(
    select cc.style_id,cc.color_id,sum(aa.p_num) as nums,sum(aa.p_num*ss.j_price) as sums
    from view_b_stock aa
    left JOIN b_clothing cc (nolock) on aa.clothing_id=cc.id
    left join b_depot dd (nolock) on aa.depot_id=dd.id
    left join b_style ss (nolock) on cc.style_id=ss.id
    where 1=1
    and dd.d_type=0
    and EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=cc.style_id)
    group by cc.style_id,cc.color_id
)s on b.id=s.style_id and c.id=s.color_id
group by a.style_id,a.color_id,b.st_bd,b.helpid,b.styleid,b.s_name,c.colorid,c.colorname

", temptable));
                }

                //按款式汇总
                if (filterDtype == "按款式汇总")
                {
                    // Groups by style only, and s is also totalled per style. Unlike the
                    // style-color layout, thfh_nums here is not limited by merchant s_type.
                    sqlBuilder.AppendLine(string.Format(@"
select 
row_number() over (order by b.styleid asc) as xuhao,
b.st_bd,
b.helpid,
min(a.first_fhdate) as first_fhdate,
b.styleid,
b.s_name as stylename,
sum(a.scjh_nums) as scjh_nums,
sum(a.rk_nums) as rk_nums,
sum(a.dh_nums) as dh_nums,
sum(a.dhfh_nums) as dhfh_nums,
sum(a.bhfh_nums) as bhfh_nums,
sum(a.phfh_nums) as phfh_nums,
sum(a.mdfh_nums) as mdfh_nums,
sum(a.thfh_nums) as thfh_nums,
sum(a.kqdbfh_nums) as kqdbfh_nums,
sum(a.kqdbsh_nums) as kqdbsh_nums,
sum(a.retail_nums) as retail_nums,
sum(a.k_num) as k_num,
max(s.nums) as p_num,
max(s.sums) as p_jpsums
into @@temptable
from {0} a left join b_style b (nolock) on a.style_id=b.id
left join
(
    select cc.style_id,sum(aa.p_num) as nums,sum(aa.p_num*ss.j_price) as sums
    from view_b_stock aa
    left JOIN b_clothing cc (nolock) on aa.clothing_id=cc.id
    left join b_depot dd (nolock) on aa.depot_id=dd.id
    left join b_style ss (nolock) on cc.style_id=ss.id
    where 1=1
    and dd.d_type=0
    and EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=cc.style_id)
    group by cc.style_id
)s on b.id=s.style_id
group by a.style_id,b.st_bd,b.helpid,b.styleid,b.s_name

", temptable));
                }

                //按店铺分区+波段汇总
                if (filterDtype == "按店铺分区+波段汇总")
                {
                    // Groups by store area and band, and s is totalled per band (st_bd). b_depot
                    // is joined twice, as c for the area and as cc for the merchant link used in
                    // the s_type 0 filter on returns.
                    sqlBuilder.AppendLine(string.Format(@"
select 
row_number() over (order by c.st_depotarea asc,b.st_bd asc) as xuhao,
c.st_depotarea as depotarea,
b.st_bd,
sum(a.scjh_nums) as scjh_nums,
sum(a.rk_nums) as rk_nums,
sum(a.dh_nums) as dh_nums,
sum(a.dhfh_nums) as dhfh_nums,
sum(a.bhfh_nums) as bhfh_nums,
sum(a.phfh_nums) as phfh_nums,
sum(a.mdfh_nums) as mdfh_nums,
--sum(a.thfh_nums) as thfh_nums,
sum(case when d.s_type=0 then a.thfh_nums end) as thfh_nums,
sum(a.kqdbfh_nums) as kqdbfh_nums,
sum(a.kqdbsh_nums) as kqdbsh_nums,
sum(a.retail_nums) as retail_nums,
sum(a.k_num) as k_num,
max(s.nums) as p_num,
max(s.sums) as p_jpsums
into @@temptable
from {0} a left join b_style b (nolock) on a.style_id=b.id
left join b_depot c (nolock) on a.depot_id=c.id
left join b_depot cc (nolock) on a.depot_id=cc.id
left join b_merchant d (nolock) on cc.merchant_id=d.id
left join b_merchant e (nolock) on d.parentid=e.id
left join
(
    select ee.st_bd,sum(aa.p_num) as nums,sum(aa.p_num*ee.j_price) as sums
    from view_b_stock aa
    left JOIN b_clothing cc (nolock) on aa.clothing_id=cc.id
    left join b_depot dd (nolock) on aa.depot_id=dd.id
    left join b_style ee (nolock) on ee.id=cc.style_id
    where 1=1
    and dd.d_type=0
    and EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=cc.style_id)
    group by ee.st_bd
)s on b.st_bd=s.st_bd
group by c.st_depotarea,b.st_bd

", temptable));
                }

                //按店铺+款式汇总
                if (filterDtype == "按店铺+款式汇总")
                {
                    // Groups by store and style, but s is totalled per style for all d_type 0
                    // stores. The same p_num therefore appears on each store's row for that style;
                    // it is not the store's own figure.
                    sqlBuilder.AppendLine(string.Format(@"
select 
row_number() over (order by c.depotid asc,b.styleid asc) as xuhao,
b.st_bd,
b.helpid,
min(a.first_fhdate) as first_fhdate,
b.styleid,
b.s_name as stylename,
c.depotid,
c.s_name as depotname,
sum(a.scjh_nums) as scjh_nums,
sum(a.rk_nums) as rk_nums,
sum(a.dh_nums) as dh_nums,
sum(a.dhfh_nums) as dhfh_nums,
sum(a.bhfh_nums) as bhfh_nums,
sum(a.phfh_nums) as phfh_nums,
sum(a.mdfh_nums) as mdfh_nums,
sum(a.thfh_nums) as thfh_nums,
sum(a.kqdbfh_nums) as kqdbfh_nums,
sum(a.kqdbsh_nums) as kqdbsh_nums,
sum(a.retail_nums) as retail_nums,
sum(a.k_num) as k_num,
max(s.nums) as p_num,
max(s.sums) as p_jpsums
into @@temptable
from {0} a left join b_style b (nolock) on a.style_id=b.id
left join b_depot c (nolock) on a.depot_id=c.id
left join
(
    select cc.style_id,sum(aa.p_num) as nums,sum(aa.p_num*ss.j_price) as sums
    from view_b_stock aa
    left JOIN b_clothing cc (nolock) on aa.clothing_id=cc.id
    left join b_depot dd (nolock) on aa.depot_id=dd.id
    left join b_style ss (nolock) on cc.style_id=ss.id
    where 1=1
    and dd.d_type=0
    and EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=cc.style_id)
    group by cc.style_id
)s on b.id=s.style_id
group by c.depotid,c.s_name,a.style_id,b.st_bd,b.helpid,b.styleid,b.s_name

", temptable));
                }

                //按店铺+款色汇总
                if (filterDtype == "按店铺+款色汇总")
                {
                    // Groups by store, style and color, and s is matched on style and color. The
                    // row number is ordered by style and color only, so rows of different stores
                    // with the same style-color have no set order between them.
                    sqlBuilder.AppendLine(string.Format(@"
select 
row_number() over (order by b.styleid asc,c.colorid asc) as xuhao,
b.st_bd,
b.helpid,
min(a.first_fhdate) as first_fhdate,
b.styleid,
b.s_name as stylename,
cc.depotid,
cc.s_name as depotname,
c.colorid,
c.colorname,
sum(a.scjh_nums) as scjh_nums,
sum(a.rk_nums) as rk_nums,
sum(a.dh_nums) as dh_nums,
sum(a.dhfh_nums) as dhfh_nums,
sum(a.bhfh_nums) as bhfh_nums,
sum(a.phfh_nums) as phfh_nums,
sum(a.mdfh_nums) as mdfh_nums,
--sum(a.thfh_nums) as thfh_nums,
sum(case when d.s_type=0 then a.thfh_nums end) as thfh_nums,
sum(a.kqdbfh_nums) as kqdbfh_nums,
sum(a.kqdbsh_nums) as kqdbsh_nums,
sum(a.retail_nums) as retail_nums,
sum(a.k_num) as k_num,
max(s.nums) as p_num,
max(s.sums) as p_jpsums
into @@temptable
from {0} a left join b_style b (nolock) on a.style_id=b.id
left join b_color c (nolock) on a.color_id=c.id
left join b_depot cc (nolock) on a.depot_id=cc.id
left join b_merchant d (nolock) on cc.merchant_id=d.id
left join b_merchant e (nolock) on d.parentid=e.id
left join
(
    select cc.style_id,cc.color_id,sum(aa.p_num) as nums,sum(aa.p_num*ss.j_price) as sums
    from view_b_stock aa
    left JOIN b_clothing cc (nolock) on aa.clothing_id=cc.id
    left join b_depot dd (nolock) on aa.depot_id=dd.id
    left join b_style ss (nolock) on cc.style_id=ss.id
    where 1=1
    and dd.d_type=0
    and EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=cc.style_id)
    group by cc.style_id,cc.color_id
)s on b.id=s.style_id and c.id=s.color_id
group by cc.depotid,cc.s_name,a.style_id,a.color_id,b.st_bd,b.helpid,b.styleid,b.s_name,c.colorid,c.colorname

", temptable));
                }

                //按店铺汇总
                if (filterDtype == "按店铺汇总")
                {
                    // Subquery s has no GROUP BY, so it returns one grand-total row. Joined on
                    // 1=1, that total is shown on every store row.
                    sqlBuilder.AppendLine(string.Format(@"
select 
row_number() over (order by c.depotid asc) as xuhao,
c.depotid,
c.s_name as depotname,
sum(a.scjh_nums) as scjh_nums,
sum(a.rk_nums) as rk_nums,
sum(a.dh_nums) as dh_nums,
sum(a.dhfh_nums) as dhfh_nums,
sum(a.bhfh_nums) as bhfh_nums,
sum(a.phfh_nums) as phfh_nums,
sum(a.mdfh_nums) as mdfh_nums,
sum(a.thfh_nums) as thfh_nums,
sum(a.kqdbfh_nums) as kqdbfh_nums,
sum(a.kqdbsh_nums) as kqdbsh_nums,
sum(a.retail_nums) as retail_nums,
sum(a.k_num) as k_num,
max(s.nums) as p_num,
max(s.sums) as p_jpsums
into @@temptable
from {0} a left join b_style b (nolock) on a.style_id=b.id
left join b_depot c (nolock) on a.depot_id=c.id
left join
(
    select sum(aa.p_num) as nums,sum(aa.p_num*ss.j_price) as sums
    from view_b_stock aa
    left JOIN b_clothing cc (nolock) on aa.clothing_id=cc.id
    left join b_depot dd (nolock) on aa.depot_id=dd.id
    left join b_style ss (nolock) on cc.style_id=ss.id
    where 1=1
    and dd.d_type=0
    and EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=cc.style_id)
)s on 1=1
group by c.depotid,c.s_name

", temptable));
                }

                //按店铺汇总+结算金额
                if (filterDtype == "按店铺+结算金额汇总")
                {
                    // The same grouping as the store layout, but each quantity also has its *_sums
                    // amount, including fcalcsums and k_jpsums.
                    sqlBuilder.AppendLine(string.Format(@"
select 
row_number() over (order by c.depotid asc) as xuhao,
c.depotid,
c.s_name as depotname,
sum(a.scjh_nums) as scjh_nums,
sum(a.scjh_sums) as scjh_sums,
sum(a.rk_nums) as rk_nums,
sum(a.rk_sums) as rk_sums,
sum(a.dh_nums) as dh_nums,
sum(a.dh_sums) as dh_sums,
sum(a.dhfh_nums) as dhfh_nums,
sum(a.dhfh_sums) as dhfh_sums,
sum(a.bhfh_nums) as bhfh_nums,
sum(a.bhfh_sums) as bhfh_sums,
sum(a.phfh_nums) as phfh_nums,
sum(a.phfh_sums) as phfh_sums,
sum(a.mdfh_nums) as mdfh_nums,
sum(a.mdfh_sums) as mdfh_sums,
sum(a.thfh_nums) as thfh_nums,
sum(a.thfh_sums) as thfh_sums,
sum(a.kqdbfh_nums) as kqdbfh_nums,
sum(a.kqdbfh_sums) as kqdbfh_sums,
sum(a.kqdbsh_nums) as kqdbsh_nums,
sum(a.kqdbsh_sums) as kqdbsh_sums,
sum(a.retail_nums) as retail_nums,
sum(a.fcalcsums) as fcalcsums,
sum(a.k_num) as k_num,
sum(a.k_jpsums) as k_jpsums,
max(s.nums) as p_num,
max(s.sums) as p_jpsums
into @@temptable
from {0} a left join b_style b (nolock) on a.style_id=b.id
left join b_depot c (nolock) on a.depot_id=c.id
left join
(
    select sum(aa.p_num) as nums,sum(aa.p_num*ss.j_price) as sums
    from view_b_stock aa
    left JOIN b_clothing cc (nolock) on aa.clothing_id=cc.id
    left join b_depot dd (nolock) on aa.depot_id=dd.id
    left join b_style ss (nolock) on cc.style_id=ss.id
    where 1=1
    and dd.d_type=0
    and EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=cc.style_id)
)s on 1=1
group by c.depotid,c.s_name

", temptable));
                }

                //按一级结算方+款式统计
                if (filterDtype == "按一级结算方+款式汇总")
                {
                    // d is the store's merchant and e is that merchant's parent, so rows group by
                    // the parent merchant. Plan, order, shipment and transfer figures count only
                    // when d.s_type is 0; retail and stock count for all. A store whose merchant
                    // has no parent falls into a group with NULL merchantid. Only these
                    // settlement-party layouts output bh_nums, ph_nums and md_nums.
                    sqlBuilder.AppendLine(string.Format(@"
select 
row_number() over (order by e.merchantid asc,b.styleid asc) as xuhao,
b.st_bd,
b.helpid,
min(a.first_fhdate) as first_fhdate,
b.styleid,
b.s_name as stylename,
e.merchantid,
e.s_name as merchantname,
sum(case when d.s_type=0 then a.scjh_nums end) as scjh_nums,
sum(case when d.s_type=0 then a.rk_nums end) as rk_nums,
sum(case when d.s_type=0 then a.dh_nums end) as dh_nums,
sum(case when d.s_type=0 then a.bh_nums end) as bh_nums,
sum(case when d.s_type=0 then a.ph_nums end) as ph_nums,
sum(case when d.s_type=0 then a.md_nums end) as md_nums,
sum(case when d.s_type=0 then a.dhfh_nums end) as dhfh_nums,
sum(case when d.s_type=0 then a.bhfh_nums end) as bhfh_nums,
sum(case when d.s_type=0 then a.phfh_nums end) as phfh_nums,
sum(case when d.s_type=0 then a.mdfh_nums end) as mdfh_nums,
sum(case when d.s_type=0 then a.thfh_nums end) as thfh_nums,
sum(case when d.s_type=0 then a.kqdbfh_nums end) as kqdbfh_nums,
sum(case when d.s_type=0 then a.kqdbsh_nums end) as kqdbsh_nums,
sum(a.retail_nums) as retail_nums,
sum(a.k_num) as k_num,
max(s.nums) as p_num,
max(s.sums) as p_jpsums
into @@temptable
from {0} a left join b_style b (nolock) on a.style_id=b.id
left join b_depot c (nolock) on a.depot_id=c.id
left join b_merchant d (nolock) on c.merchant_id=d.id
left join b_merchant e (nolock) on d.parentid=e.id
left join
(
    select cc.style_id,sum(aa.p_num) as nums,sum(aa.p_num*ss.j_price) as sums
    from view_b_stock aa
    left JOIN b_clothing cc (nolock) on aa.clothing_id=cc.id
    left join b_depot dd (nolock) on aa.depot_id=dd.id
    left join b_style ss (nolock) on cc.style_id=ss.id
    where 1=1
    and dd.d_type=0
    and EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=cc.style_id)
    group by cc.style_id
)s on b.id=s.style_id
group by e.merchantid,e.s_name,a.style_id,b.st_bd,b.helpid,b.styleid,b.s_name

", temptable));
                }

                //按一级结算方统计
                if (filterDtype == "按一级结算方汇总")
                {
                    // The same filters as the layout above, but grouped by parent merchant only,
                    // with the single grand-total s row joined to every group.
                    sqlBuilder.AppendLine(string.Format(@"
select 
row_number() over (order by e.merchantid asc) as xuhao,
e.merchantid,
e.s_name as merchantname,
sum(case when d.s_type=0 then a.scjh_nums end) as scjh_nums,
sum(case when d.s_type=0 then a.rk_nums end) as rk_nums,
sum(case when d.s_type=0 then a.dh_nums end) as dh_nums,
sum(case when d.s_type=0 then a.bh_nums end) as bh_nums,
sum(case when d.s_type=0 then a.ph_nums end) as ph_nums,
sum(case when d.s_type=0 then a.md_nums end) as md_nums,
sum(case when d.s_type=0 then a.dhfh_nums end) as dhfh_nums,
sum(case when d.s_type=0 then a.bhfh_nums end) as bhfh_nums,
sum(case when d.s_type=0 then a.phfh_nums end) as phfh_nums,
sum(case when d.s_type=0 then a.mdfh_nums end) as mdfh_nums,
sum(case when d.s_type=0 then a.thfh_nums end) as thfh_nums,
sum(case when d.s_type=0 then a.kqdbfh_nums end) as kqdbfh_nums,
sum(case when d.s_type=0 then a.kqdbsh_nums end) as kqdbsh_nums,
sum(a.retail_nums) as retail_nums,
sum(a.k_num) as k_num,
max(s.nums) as p_num,
max(s.sums) as p_jpsums
into @@temptable
from {0} a left join b_style b (nolock) on a.style_id=b.id
left join b_depot c (nolock) on a.depot_id=c.id
left join b_merchant d (nolock) on c.merchant_id=d.id
left join b_merchant e (nolock) on d.parentid=e.id
left join
(
    select sum(aa.p_num) as nums,sum(aa.p_num*ss.j_price) as sums
    from view_b_stock aa
    left JOIN b_clothing cc (nolock) on aa.clothing_id=cc.id
    left join b_depot dd (nolock) on aa.depot_id=dd.id
    left join b_style ss (nolock) on cc.style_id=ss.id
    where 1=1
    and dd.d_type=0
    and EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=cc.style_id)
)s on 1=1
group by e.merchantid,e.s_name

", temptable));
                }

                // Runs the chosen summary SELECT INTO. The table it creates must exist before the
                // delete builder below refers to sqlBuilder.TableName.
                sqlBuilder.Execute(new
                {
                    begdate = filterBegdate,
                    enddate = filterEnddate
                });
                #endregion

                #region （2）删除无数据空行

                // A second builder is used because the delete can only be written after the
                // summary table's name is known, and it runs as a separate script.
                SqlBuilderEntity sqlBuilder2 = new SqlBuilderEntity(db);
                // The settlement-party layouts are the only ones that output bh_nums, ph_nums and
                // md_nums. The other layouts lack those columns, so a delete that named them would
                // fail there; this check keeps the two column lists apart.
                if (filterDtype.Contains("结算方"))
                {
                    // Deletes a row only when every listed quantity is NULL or 0. p_num is not
                    // checked, so a row that has only central stock is still removed.
                    sqlBuilder2.AppendLine(string.Format(@"
DELETE a FROM {0} a 
where ISNULL(a.scjh_nums,0) =0
AND ISNULL(a.rk_nums,0) =0
AND ISNULL(a.dh_nums,0) =0
AND ISNULL(a.bh_nums,0) =0
AND ISNULL(a.ph_nums,0) =0
AND ISNULL(a.md_nums,0) =0
AND ISNULL(a.dhfh_nums,0) =0
AND ISNULL(a.bhfh_nums,0) =0
AND ISNULL(a.phfh_nums,0) =0
AND ISNULL(a.mdfh_nums,0) =0
AND ISNULL(a.thfh_nums,0) =0
AND ISNULL(a.kqdbfh_nums,0) =0
AND ISNULL(a.kqdbsh_nums,0) =0
AND ISNULL(a.retail_nums,0) =0
AND ISNULL(a.k_num,0) =0
", sqlBuilder.TableName));
                }
                else
                {
                    // The same rule without bh/ph/md. For the store-area and band layout, the
                    // columns named here are all present in its output as well.
                    sqlBuilder2.AppendLine(string.Format(@"
DELETE a FROM {0} a 
where ISNULL(a.scjh_nums,0)=0
AND ISNULL(a.rk_nums,0) =0
AND ISNULL(a.dh_nums,0)=0 
AND ISNULL(a.dhfh_nums,0) =0
AND ISNULL(a.bhfh_nums,0) =0
AND ISNULL(a.phfh_nums,0) =0
AND ISNULL(a.mdfh_nums,0) =0
AND ISNULL(a.thfh_nums,0) =0
AND ISNULL(a.kqdbfh_nums,0) =0
AND ISNULL(a.kqdbsh_nums,0) =0
AND ISNULL(a.retail_nums,0) =0
AND ISNULL(a.k_num,0) =0
", sqlBuilder.TableName));
                }

                // The delete uses no parameters, so it passes an empty object.
                sqlBuilder2.Execute(new { });
                #endregion

                // Returns the summary table's name, which now holds only the rows that have at
                // least one non-zero quantity.
                return sqlBuilder.TableName;
            }

            #region 其它
            // Steps 02 to 09 reach this point with their update appended and run it here with the
            // date parameters. An exec_step that matches no branch also reaches this point and
            // runs with no step SQL appended.
            sqlBuilder.Execute(new
            {
                begdate = filterBegdate,
                enddate = filterEnddate
            });
            // Returns the input table name, so the caller keeps the same work table for the next
            // step.
            return temptable;
            #endregion
        }
    }
    #endregion

}
