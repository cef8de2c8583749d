/*
 * Reports stored-value account activity from vip_account_records, limited to form types 0, 10, 11
 * and 12 and to records up to the end date. GetVipBalance gives one row per member with start,
 * period and closing sums of balance and waysums. QuerySubReport2 lists the individual top-up and
 * retail bills behind one member's period figures at one depot. Both split records at
 * @filter_begdate and show zero results as NULL.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    public class DAVipCardmoney : BaseBusiness
    {
        /// <summary>
        /// qc_balance adds the cz, ref and use sums from before the begin date. bq_balance adds
        /// only cz and ref from the begin date on, and bq_use_balance is the negated use sum.
        /// qm_balance = qc + bq - bq_use. With qc 70, bq 50 and a period use sum of -20, bq_use is
        /// 20 and qm is 100. Any of these that comes to 0 is returned as NULL.
        /// </summary>
        public DbArray GetVipBalance(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sbe = new SqlBuilderEntity(db);
            // #temp gets per-member sums. qc_ columns take records before @filter_begdate and bq_
            // columns those from it on; form type 10 feeds cz, 11 feeds ref, and 0 and 12 feed
            // use. sure_date is cut to yyyy-mm-dd text before the @filter_enddate test, so with an
            // end date in that form the whole end day counts. Type comes through the member's
            // card, so a member with no matching card gets a null type.
            sbe.Sql.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#temp')<>0 DROP TABLE #temp;
WITH sub AS
(
SELECT a.formtype,d.code AS viptype_code,d.name AS viptype_name,b.vipcode,b.name AS vipname,b.mobtel,e.depotid,e.s_name AS depot_name,a.sure_date,a.balance,a.waysums,b.id
FROM dbo.vip_account_records a (NOLOCK)
inner JOIN dbo.vip_user b (NOLOCK) ON a.vipuser_id=b.id
LEFT JOIN dbo.vip_cardvip c (NOLOCK) ON b.vipcard_id=c.id
LEFT JOIN dbo.vip_type d (NOLOCK) ON c.viptype_id=d.id
LEFT JOIN dbo.b_depot e (NOLOCK) on e.id=b.depot_id
WHERE CONVERT(VARCHAR(10),a.sure_date,126)<=@filter_enddate  
AND a.formtype IN ('0','10','11','12')
)
SELECT viptype_code,viptype_name,vipcode,vipname,mobtel,depotid,a.depot_name,a.id,
    SUM(CASE WHEN a.formtype IN(10) AND a.sure_date < @filter_begdate THEN a.balance END) AS qc_cz_balance,
	SUM(CASE WHEN a.formtype IN(10) AND a.sure_date < @filter_begdate THEN a.waysums END) AS qc_cz_waysums,
	SUM(CASE WHEN a.formtype IN(11) AND a.sure_date < @filter_begdate THEN a.balance END) AS qc_ref_balance,
	SUM(CASE WHEN a.formtype IN(11) AND a.sure_date < @filter_begdate THEN a.waysums END) AS qc_ref_waysums,
	SUM(CASE WHEN a.formtype IN(0,12) AND a.sure_date < @filter_begdate THEN a.balance END) AS qc_use_balance,
	SUM(CASE WHEN a.formtype IN(0,12) AND a.sure_date < @filter_begdate THEN a.waysums END) AS qc_use_waysums,
	                                                 
	SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_begdate THEN a.balance END) AS bq_cz_balance,
	SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_begdate THEN a.waysums END) AS bq_cz_waysums,
	SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_begdate THEN a.balance END) AS bq_ref_balance,
	SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_begdate THEN a.waysums END) AS bq_ref_waysums,
	SUM(CASE WHEN a.formtype IN(0,12) AND a.sure_date >=@filter_begdate THEN a.balance END) AS bq_use_balance,
	SUM(CASE WHEN a.formtype IN(0,12) AND a.sure_date >=@filter_begdate THEN a.waysums END) AS bq_use_waysums
INTO #temp
FROM sub a
GROUP BY viptype_code,viptype_name,vipcode,vipname,mobtel,depotid,a.depot_name,a.id

IF OBJECT_ID('tempdb.dbo.#temp_count')<>0 DROP TABLE #temp_count;
SELECT a.id,viptype_code,viptype_name,vipcode,vipname,mobtel,depotid,a.depot_name,
case qc_balance when 0 then null else qc_balance end qc_balance,
case qc_waysums when 0 then null else qc_waysums end qc_waysums,
case bq_balance when 0 then null else bq_balance end bq_balance,
case bq_waysums  when 0 then null else bq_waysums end bq_waysums,
case bq_use_balance  when 0 then null else bq_use_balance end bq_use_balance,
case bq_use_waysums  when 0 then null else bq_use_waysums end bq_use_waysums,
case a.qc_balance+a.bq_balance-a.bq_use_balance  when 0  then null else  a.qc_balance+a.bq_balance-a.bq_use_balance  end qm_balance,
case a.qc_waysums+a.bq_waysums-a.bq_use_waysums  when 0  then null else  a.qc_waysums+a.bq_waysums-a.bq_use_waysums  end qm_waysums
into #temp_count
FROM
(
SELECT viptype_code,viptype_name,vipcode,vipname,mobtel,depotid,a.depot_name,a.id,
CONVERT(decimal(18,2), ISNULL(qc_cz_balance,0)+ISNULL(qc_ref_balance,0)+ISNULL(qc_use_balance,0)) AS qc_balance,
CONVERT(decimal(18,2), ISNULL(qc_cz_waysums,0)+ISNULL(qc_ref_waysums,0)+ISNULL(qc_use_waysums,0)) AS qc_waysums,
CONVERT(decimal(18,2), ISNULL(bq_cz_balance,0)+ISNULL(bq_ref_balance,0)) AS bq_balance,
CONVERT(decimal(18,2), ISNULL(bq_cz_waysums,0)+ISNULL(bq_ref_waysums,0)) AS bq_waysums,
CONVERT(decimal(18,2),-ISNULL(bq_use_balance,0)) AS bq_use_balance,
CONVERT(decimal(18,2),-ISNULL(bq_use_waysums,0)) AS bq_use_waysums
FROM #temp a
) a
where 1=1");

            // The filter is appended to the WHERE of the #temp_count insert, so it narrows rows
            // before numbering. It matches vipcode text anywhere in the code, and a null or empty
            // value keeps every member.
            string vipcode = p.Get("filter_text").Value;
            if (!string.IsNullOrEmpty(vipcode))
            {
                sbe.Sql.AppendLine(" AND a.vipcode like '%'+@filter_text+'%'");
            }

            // system_xuhao is numbered in the same depotid, vipcode order the rows are returned
            // in.
            sbe.Sql.AppendLine(" select row_number() OVER(ORDER BY depotid,vipcode) AS system_xuhao,* from #temp_count ORDER BY depotid,vipcode");
            // @filter_text is bound whether or not the clause above uses it.
            return sbe.Query(new
            {
                filter_enddate = p.Get("filter_enddate").Value,
                filter_begdate = p.Get("filter_begdate").Value,
                filter_text = vipcode
            });
        }

        /// <summary>
        /// Lists the bills behind one member's period figures at one depot. Top-up rows come from
        /// records whose bill_id is a vip_balance row, and spending rows from records whose bill_id
        /// is a u_retail row. depotid is compared with b_depot.depotid of the member's home depot,
        /// not with its id.
        /// </summary>
        public DbArray QuerySubReport2(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sbe = new SqlBuilderEntity(db);
            // #temp is grouped down to acountid, so each account record stays its own row. Records
            // before @filter_begdate pass the end-date cut but get NULL in every bq_ sum. They
            // become 0 via ISNULL and are dropped by the nonzero tests in #a and #b. acountid is
            // carried into #a and #b so that UNION, which drops duplicate rows, keeps two records
            // with equal bill fields; it is not copied into #count. Dates are stored as yyyy-mm-dd
            // hh:mi:ss text, and zero amounts as NULL.
            sbe.Sql.AppendLine(@"IF OBJECT_ID('tempdb.dbo.#temp')<>0 DROP TABLE #temp;
WITH sub AS
(
SELECT e.depotid,e.s_name depotname,a.balance,a.waysums,a.sure_date,formtype,b.id,e.id depot_id,a.bill_id ,a.id acountid
FROM dbo.vip_account_records a (NOLOCK)
LEFT JOIN dbo.vip_user b (NOLOCK) ON a.vipuser_id=b.id
LEFT JOIN dbo.b_depot e (NOLOCK) on e.id=b.depot_id
WHERE CONVERT(VARCHAR(10),a.sure_date,126)<=@filter_enddate  
AND a.formtype IN ('0','10','11','12') and b.id=@vipuserid and e.depotid=@depotid
)
SELECT  CAST('充值' as varchar)d_type,depotid, depotname,sure_date,formtype,id,depot_id,bill_id,acountid,
 
	SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_begdate THEN a.balance END) AS bq_cz_balance,
	SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_begdate THEN a.waysums END) AS bq_cz_waysums,
	SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_begdate THEN a.balance END) AS bq_ref_balance,
	SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_begdate THEN a.waysums END) AS bq_ref_waysums,
	SUM(CASE WHEN a.formtype IN(0,12) AND a.sure_date >=@filter_begdate THEN a.balance END) AS bq_use_balance,
	SUM(CASE WHEN a.formtype IN(0,12) AND a.sure_date >=@filter_begdate THEN a.waysums END) AS bq_use_waysums
	into #temp
FROM sub a
GROUP BY depotid, depotname,sure_date,formtype,id,depot_id,bill_id,acountid


IF OBJECT_ID('tempdb.dbo.#a')<>0 DROP TABLE #a;
SELECT  a.id,CAST('充值' as varchar)d_type,a.code,a.selltype,a.depotid,a.depotname,a.cr_date,a.comment,a.sure_name,a.sure_date,a.set_text,bq_balance,bq_waysums,a.bq_use_balance,a.bq_use_waysums,acountid
into #a
FROM
(
SELECT a.id, b.code,b.selltype,a.depotid,a.depotname,b.cr_date,b.comment,b.sure_name,a.sure_date,b.set_text,acountid,
ISNULL(bq_cz_balance,0)+ISNULL(bq_ref_balance,0) AS bq_balance,
ISNULL(bq_cz_waysums,0)+ISNULL(bq_ref_waysums,0) AS bq_waysums,
-ISNULL(bq_use_balance,0) AS bq_use_balance,
-ISNULL(bq_use_waysums,0) AS bq_use_waysums 
FROM #temp a inner join vip_balance b on a.bill_id=b.id
) a
where (a.bq_balance <>0 or bq_waysums<>0)
ORDER BY depotid

IF OBJECT_ID('tempdb.dbo.#b')<>0 DROP TABLE #b;

SELECT  a.id,CAST('消费' as varchar)d_type,a.code,a.selltype,a.depotid,a.depotname,a.cr_date,a.comment,a.sure_name,a.sure_date,a.set_text,bq_balance,bq_waysums,a.bq_use_balance,a.bq_use_waysums,acountid
into #b
FROM
(
SELECT a.id, b.code,b.selltype,a.depotid,a.depotname,b.cr_date,b.comment,b.sure_name,a.sure_date,cast(null as varchar)set_text,acountid,
ISNULL(bq_cz_balance,0)+ISNULL(bq_ref_balance,0) AS bq_balance,
ISNULL(bq_cz_waysums,0)+ISNULL(bq_ref_waysums,0) AS bq_waysums,
-ISNULL(bq_use_balance,0) AS bq_use_balance,
-ISNULL(bq_use_waysums,0) AS bq_use_waysums 
FROM #temp a inner join u_retail b on a.bill_id=b.id
) a
where (bq_use_balance<>0 or bq_use_waysums<>0)
ORDER BY depotid

if OBJECT_ID('tempdb.dbo.#count')<>0 DROP TABLE #count;
create table #count
(
  d_type varchar(20),
  code varchar(70),
  selltype varchar(40),
  depotid varchar(50),
  depotname varchar(50), 
  cr_date varchar(50),
  comment varchar(80),
  sure_name varchar(50),
  sure_date varchar(50),
  set_text varchar(50),
  bq_balance  decimal(18,2),
  bq_waysums decimal(18,2),
  bq_use_balance  decimal(18,2),
  bq_use_waysums decimal(18,2),
)insert into #count (d_type,code,selltype,depotid,depotname,cr_date,comment,sure_name,sure_date,set_text,bq_balance,bq_waysums,bq_use_balance,bq_use_waysums)
select d_type,code,selltype,depotid,depotname,CONVERT(VARCHAR(20),cr_date,120),comment,sure_name,CONVERT(VARCHAR(20),sure_date,120),set_text,
case bq_balance when 0 then null else bq_balance end ,
case bq_waysums  when 0 then null else bq_waysums end,
case bq_use_balance  when 0 then null else bq_use_balance end,
case bq_use_waysums  when 0 then null else bq_use_waysums end
from (
select *from #a  
union 
select *from #b 
)a

select row_number()over(order by code) xuhao,* from #count
");
            // vipuserid matches vip_user.id and depotid matches the depot code; the batch uses all
            // four values.
            return sbe.Query(new
            {
                vipuserid = p.Get("vipuserid").Value,
                depotid = p.Get("depotid").Value,
                filter_enddate = p.Get("filter_enddate").Value,
                filter_begdate = p.Get("filter_begdate").Value
            });

        }
    }
}
