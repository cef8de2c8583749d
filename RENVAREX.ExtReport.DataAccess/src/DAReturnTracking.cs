/*
 * Lists return requests from u_outindentsq, with the check, return-shipment and receipt documents
 * chained off each one by cz_id. Only requests whose settle depot is in the #dpt scope are kept,
 * and they are filtered by date on either the request or the return shipment.
 */
using Cloud.Public;
using Cloud.Public.Entity;



namespace RENVAREX.ExtReport.DataAccess
{ 
    public  class DAReturnTracking
    {
        public string GetStyleInfo(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The query inner-joins #dpt, so the depot scope is added first.
            sql.AddPowerDepot(p);
            // Left joins keep requests that have no later documents. Return shipments count only
            // with sure>=1, and getznums is NULL while the receipt's sure is 0.
            sql.Sql.AppendLine(@"
--declare @filter_begdate datetime ,@filter_enddate datetime ,@userid varchar(4)
--set @filter_begdate='2018-10-01 00:00:00.000'
--set @filter_enddate='2018-10-30 23:59:59.998'
--set @userid='0001'

--if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
--CREATE TABLE #dpt
--(
--       id bigint
--)
--INSERT INTO #dpt( id )
--EXEC TC_PROC_GetPower @Userid, 'DPT'


--if object_id('tempdb.dbo.#sty')<>0 drop table #sty;
--CREATE TABLE #sty
--(
--       id bigint
--)
--INSERT INTO #sty( id )
--EXEC TC_PROC_GetPower @Userid, 'sty'

select 
ROW_NUMBER()OVER(ORDER BY setdep.depotid,a.code) AS xhao, 
a.code as sqcode,a.bill as sqbill,a.salestype,a.selltype,
setdep.depotid as setdep_depotid,
setdep.s_name as setdep_s_name,
dep.depotid  as dep_depotid,
dep.s_name as dep_s_name,
a.cr_date as sqcr_date,
a.cr_name as  sqcr_name,
a.sure_date as sqsure_date,
a.sure_name as sqsure_name,
a.znums as sqznums,
(case when isnull(a.ov_sure,0)=1 then '已结案' else '未结案' end) as sqovsure,
b.code as chkcode,
b.sure_date as chk_sure_date,
b.sure_name as chk_sure_name,
b.znums as chkznums,
(case when isnull(b.ov_sure,0)=1 then '已结案' else '未结案' end) as chkovsure,
c.code as setcode,
c.sure_date as set_sure_date,
c.sure_name as set_sure_name,
c.znums as setznums,
d.code as getcode,
d.sure_date as get_sure_date,
d.sure_name as get_sure_name,
case  d.sure when 0 then null else d.znums end getznums
INTO @@temptable
from u_outindentsq a left join u_outindentchk b
on a.id =b.cz_id
left join u_outindentset c on b.id=c.cz_id and c.sure>=1
left join u_outindent d on c.id=d.cz_id
inner join b_depot setdep on a.setdepot_id=setdep.id 
inner join #dpt setdep2 on setdep.id=setdep2.id
inner join b_depot dep on a.depot_id=dep.id
where a.sure>=1 ");
            // Dates are compared as yyyy-mm-dd text. Filtering on c.sure_date drops requests with
            // no confirmed return shipment, since their NULL date fails the range. Both branches
            // end with the same ORDER BY.
            if (p.Get("filter_dtype").Value == "按退货发货时间查询")
            {
                sql.Sql.AppendLine(@" and CONVERT(varchar(10),c.sure_date,126) between @filter_begdate and @filter_enddate
order by setdep.depotid,a.code");
            }
            else
            {
                sql.Sql.AppendLine(@" and CONVERT(varchar(10),a.sure_date,126) between @filter_begdate and @filter_enddate
order by setdep.depotid,a.code");
            }
            sql.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            return sql.TableName;
        }
    }
}
