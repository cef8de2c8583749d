/*
 * Produces four print tables for one merchant's statement over a date range: a one-row summary, a
 * date-ordered detail listing, a detail listing grouped by category, and a one-row total per
 * category. Each of the first three statements drops its temp tables if they already exist before
 * rebuilding them, so the reused names #table and #sub do not collide between calls. The last
 * statement reads the grouped listing in sub_table2 by name, so those two calls must stay in that
 * order. Every target table is created with SELECT INTO and must not exist beforehand.
 */
using System.Linq;
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    public class DAPrintMerchantStatement
    {
        /// <summary>
        /// filter_merchant is compared with b_merchant.id and with the view's merchant_id. The two
        /// date strings are bound as parameters, compared with sure_date inclusively at both ends,
        /// and echoed into the summary as VARCHAR(10).
        /// </summary>
        public void GetPrintMerchantStatementTable(DbBase db,string main_table,string sub_table,string sub_table2,string sub_table3,string filter_merchant,
                                                   string filter_begdate,string filter_enddate,string company)
        {
            // #merch_dj collects deposit vouchers (d_type 1, confirmed, sure > 0) up to the end
            // date. It splits them into opening balance, in-period paid and received, and closing
            // balance. #table then adds account-view totals per category. formtype 0 and 8 count
            // as receivable, 1 and 2 as returns with the sign reversed, and 4 as receipts. The
            // view conditions sit in the left join, so a customer with only deposit vouchers
            // still gets a header row.
            string sql = @"--报表计算
--计算订金
IF OBJECT_ID('tempdb..#merch_dj')<>0 DROP TABLE #merch_dj;
SELECT a.merchant_id,SUM(CASE WHEN a.sure_date<@filter_begdate THEN ISNULL(b.yfsums,0)-ISNULL(b.yssums,0) END) AS qcdj,
	SUM(CASE WHEN a.sure_date BETWEEN @filter_begdate AND @filter_enddate THEN ISNULL(b.yfsums,0) END) AS djyf,
	SUM(CASE WHEN a.sure_date BETWEEN @filter_begdate AND @filter_enddate THEN ISNULL(b.yssums,0) END) AS djys,
	SUM(ISNULL(b.yfsums,0)-ISNULL(b.yssums,0)) AS qmdj
INTO #merch_dj
FROM dbo.u_certmch a,dbo.u_certsub b
WHERE a.id=b.code AND a.d_type=1 AND a.sure>0 AND a.merchant_id = @filter_merchant_id
    and a.sure_date <= @filter_enddate
GROUP BY a.merchant_id;

IF OBJECT_ID('tempdb..#table')<>0 DROP TABLE #table;
SELECT b.id as merchant_id,b.merchantid,b.s_name,MAX(b.helpid) AS helpid,
	SUM(CASE WHEN a.sure_date<@filter_begdate THEN ISNULL(a.yfsums,0) - ISNULL(a.yssums,0) END) AS qcsums,
	MAX(c.qcdj) AS qcdj,
	--本期应收
	SUM(CASE WHEN a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND a.formtype IN(0,8) THEN a.yfsums END ) AS fhsums,
	SUM(CASE WHEN a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND a.formtype IN(4) THEN ISNULL(a.yfsums,0) END ) AS yfsums,
	MAX(c.djyf) AS djyf,
	--本期已收
	SUM(CASE WHEN a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND a.formtype IN(1,2) THEN ISNULL(a.yssums,0)+-1*isnull(a.yfsums,0) END ) AS thsums,
	SUM(CASE WHEN a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND a.formtype IN(4) THEN ISNULL(a.yssums,0) END ) AS yssums,
	MAX(c.djys) AS djys,
	--期末
	SUM(ISNULL(a.yfsums,0) - ISNULL(a.yssums,0)) AS qmsums,
	MAX(c.qmdj) AS qmdj,
	MAX(b.p_pzsums) AS p_bz_sums,
	MAX(b.p_djsums) AS p_dj_sums,
	MAX(b.p_xysums) AS p_xy_sums,
    MAX(b.st_fax) AS st_fax
INTO #table
FROM dbo.b_merchant b
LEFT JOIN view_merchant_account_data a ON a.merchant_id=b.id
    and a.formtype in(0,1,2,4,8)
    and a.sure_date <= @filter_enddate
LEFT JOIN #merch_dj c ON b.id=c.merchant_id
where b.id=@filter_merchant_id
GROUP BY b.id,b.merchantid,b.s_name;

SELECT @company AS company,ROW_NUMBER()OVER(ORDER BY merchantid) AS xuhao,merchant_id,merchantid,s_name,helpid,st_fax,
CONVERT(NUMERIC(18, 2),qcsums) as qcsums,
CONVERT(NUMERIC(18, 2),qcdj) as qcdj,
CONVERT(NUMERIC(18, 2),fhsums) as fhsums,
CONVERT(NUMERIC(18, 2),yfsums) as yfsums,
CONVERT(NUMERIC(18, 2),djyf) as djyf,
CONVERT(NUMERIC(18, 2),thsums) as thsums,
CONVERT(NUMERIC(18, 2),yssums) as yssums,
CONVERT(NUMERIC(18, 2),djys) as djys ,
CONVERT(NUMERIC(18, 2),qmsums) as qmsums,
CONVERT(NUMERIC(18, 2),qmdj) as qmdj,
CONVERT(NUMERIC(18, 2),p_bz_sums) as p_bz_sums,
CONVERT(NUMERIC(18, 2),p_dj_sums) as p_dj_sums,
CONVERT(NUMERIC(18, 2),p_xy_sums) as p_xy_sums,CONVERT(VARCHAR(10),@filter_begdate) as filter_begdate,CONVERT(VARCHAR(10), @filter_enddate) as filter_enddate
INTO {0} 
FROM #table";

            // The summary filters b.id to the merchant, so it yields at most one row, numbered 1,
            // and no row for an unknown id. Every CASE-based SUM has no ELSE, so a category with
            // no matching rows stays NULL after the NUMERIC(18,2) conversion instead of becoming
            // 0. thsums adds yssums minus yfsums: a formtype 2 row with yfsums 50 and yssums 0
            // adds -50. qcsums covers rows dated before the start, and qmsums covers every row up
            // to the end date. p_bz_sums, p_dj_sums and p_xy_sums are copied from the merchant
            // master row.
            db.Execute(string.Format(sql, main_table), new { filter_merchant_id = filter_merchant, filter_begdate, filter_enddate, company = company ?? string.Empty });

            // #sub holds the merchant's view rows of formtypes 0, 1, 2, 4 and 8 inside the date
            // range, and each insert below turns one formtype into listing lines. Sales (formtype
            // 0) are grouped by bill with MAX per column, so several view rows for one u_sell bill
            // collapse to a single line. Discount is spsums divided by xpsums and stays NULL when
            // xpsums is 0 or NULL, so no division by zero occurs. Returns (formtype 1) negate nums
            // and xpsums, move the negated yssums into yfsums and leave yssums NULL. Formtype 2
            // negates the quantities but keeps yfsums as is.
            string sql1 = @"if object_id('tempdb.dbo.#sub')<>0 drop table #sub;
select a.* into #sub
from dbo.view_merchant_account_data a
where a.merchant_id=@filter_merchant_id
	and a.sure_date between @filter_begdate and @filter_enddate
	and a.formtype in(0,1,2,4,8);

--创建临时表
if object_id('tempdb..#table')<>0 drop table #table;
create table #table(   
    sure_date date,
    bill_id varchar(50),
    st_zy varchar(300),
    setdepotid varchar(100),
    setdepot_name varchar(300),
    depotid varchar(100),
    depot_name varchar(300),
    nums int,xpsums numeric(18,2),
    discount numeric(18,6),
    yfsums numeric(18,6),
    yssums numeric(18,6),
    code varchar(100),
    sure_name varchar(100),
    comment varchar(500),
    selltype varchar(100),
    skfs varchar(100)
)

--发货--明细应收正数
insert into #table
select max(a.sure_date),a.bill_id,'应收'+b.code+'发货款' as st_zy,
	c.depotid as setdepotid,c.s_name as setdepot_name,
	d.depotid,d.s_name as depot_name,max(b.znums) as nums,max(b.xpsums),
	max(cast(case when isnull(b.xpsums,0)<>0 then b.spsums / b.xpsums end as numeric(18,6))) as discount,
	max(a.yfsums),max(a.yssums),b.code,b.sure_name,b.comment,b.selltype,null as skfs
from #sub a
inner join u_sell b (NOLOCK) on a.bill_id=b.id
left join dbo.b_depot c (NOLOCK) on b.setdepot_id=c.id 
left join dbo.b_depot d (NOLOCK) on b.depot_id=d.id
where a.formtype = 0
group by a.bill_id,c.depotid,c.s_name,d.depotid,d.s_name,b.code,b.sure_name,b.comment,b.selltype;

--收款凭证
insert into #table
select b.sure_date,b.id as bill_id,c.st_zy as st_zy,null as setdepotid,null as setdepot_name,
	null depotid,null as depot_name,null as nums,null xpsums,
	null as discount,
	c.yfsums,c.yssums,b.code,b.sure_name,b.comment,'收款凭证' as selltype,b.set_fktype as skfs
from dbo.u_certmch b (NOLOCK),u_certsub c (NOLOCK)
where b.id=c.code and exists(select 1 from #sub t1 where t1.formtype=4 and t1.bill_id=b.id and b.merchant_id=t1.merchant_id) and b.d_type=0;

--订金凭证
insert into #table
select b.sure_date,b.id as bill_id,c.st_zy as st_zy,null as setdepotid,null as setdepot_name,
	null depotid,null as depot_name,null as nums,null xpsums,
	null as discount,
	c.yfsums,c.yssums,b.code,b.sure_name,b.comment,'订金凭证' as selltype,b.set_fktype as skfs
from dbo.u_certmch b (NOLOCK),u_certsub c (NOLOCK)
where b.id=c.code and b.merchant_id=@filter_merchant_id and b.sure>0
	and b.sure_date between @filter_begdate and @filter_enddate
	and b.d_type=1;
	
--退货-明细应收负数
insert into #table
select a.sure_date,a.bill_id,'应付'+b.code+'退货单货款' as st_zy,c.depotid as setdepotid,c.s_name as setdepot_name,
	d.depotid,d.s_name as depot_name,-1*b.znums as nums,-1*b.xpsums,
	cast(case when isnull(b.xpsums,0)<>0 then b.spsums / b.xpsums end as numeric(18,6)) as discount,
	-1*a.yssums as yfsums,null as yssums,b.code,b.sure_name,b.comment,b.selltype,null as skfs
from #sub a
inner join dbo.u_outindent b (NOLOCK) on a.bill_id=b.id
left join dbo.b_depot c (NOLOCK) on b.setdepot_id=c.id
left join dbo.b_depot d (NOLOCK) on b.depot_id=d.id
where a.formtype = 1;

--跨区-收货方-明细应收正数
insert into #table
select a.sure_date,a.bill_id,'应付'+b.code+'跨区调货单货款' as st_zy,c.depotid as setdepotid,c.s_name as setdepot_name,
	d.depotid,d.s_name as depot_name,b.znums as nums,b.xpsums,
	cast(case when isnull(b.getxpsums,0)<>0 then b.getspsums / b.getxpsums end as numeric(18,6)) as discount,
	a.yfsums as yfsums,null as yssums,b.code,b.sure_name,b.comment,b.selltype,null as skfs
from #sub a
left join dbo.u_msell b (NOLOCK) on a.bill_id=b.id 
left join dbo.b_depot c (NOLOCK) on b.setdepot_id=c.id 
left join dbo.b_depot d (NOLOCK) on b.depot_id=d.id
where a.formtype = 8

--跨区-发货方-明细应收负数
insert into #table
select a.sure_date,a.bill_id,'应付'+b.code+'跨区调货单货款' as st_zy,c.depotid as setdepotid,c.s_name as setdepot_name,
	d.depotid,d.s_name as depot_name,-1*b.znums as nums,-1*b.xpsums,
	cast(case when isnull(b.xpsums,0)<>0 then b.spsums / b.xpsums end as numeric(18,6)) as discount,
	a.yfsums as yfsums,null as yssums,b.code,b.sure_name,b.comment,b.selltype,null as skfs
from #sub a
left join dbo.u_msell b (NOLOCK) on a.bill_id = b.id
left join dbo.b_depot c (NOLOCK) on b.setdepot_id=c.id
left join dbo.b_depot d (NOLOCK) on b.depot_id=d.id
where a.formtype = 2
						
SELECT row_number()over(order by sure_date) as xuhao,sure_date,bill_id,st_zy,setdepotid,setdepot_name,depotid,depot_name,nums,xpsums, 
CONVERT(NUMERIC(18, 3),discount) as discount,CONVERT(NUMERIC(18, 2),yfsums) as yfsums,CONVERT(NUMERIC(18, 2),yssums) as yssums,code,sure_name,comment,selltype,skfs
INTO {0}
FROM #table
order by sure_date

create clustered index idx_system_xuhao on {0}(xuhao)";
            // Receipt vouchers (d_type 0) come in whole, one line per u_certsub row, whenever any
            // formtype 4 #sub row carries their id. Deposit vouchers (d_type 1, sure > 0) are read
            // directly from u_certmch by merchant and date rather than through #sub. Formtype 8
            // lines take their discount from getspsums over getxpsums. The result is numbered by
            // sure_date alone, so lines sharing a date have no fixed order among themselves, and
            // the table is clustered on xuhao.
            db.Execute(string.Format(sql1, sub_table), new { filter_merchant_id = filter_merchant, filter_begdate, filter_enddate });
            // Uses the same sources as the previous listing except that deposit vouchers are left
            // out, and each line gets a showorder and a project. showorder runs 1 for sales, 2 for
            // formtype 8, 3 for returns, 4 for formtype 2 and 5 for receipts, and xuhao follows
            // showorder, then project, then sure_date. Receipt lines take the subject name
            // st_km_name as project, while the other blocks use fixed labels that sql3 matches
            // exactly.
            string sql2 = @"if object_id('tempdb.dbo.#sub')<>0 drop table #sub;
select a.* into #sub
from dbo.view_merchant_account_data a
where a.merchant_id=@filter_merchant_id
	and a.sure_date between @filter_begdate and @filter_enddate
	and a.formtype in(0,1,2,4,8);

--创建临时表
if object_id('tempdb..#table')<>0 drop table #table;
create table #table(   
    showorder int,
    sure_date date,
    bill_id varchar(50),
    st_zy varchar(300),
    setdepotid varchar(100),
    setdepot_name varchar(300),
    depotid varchar(100),
    depot_name varchar(300),
    nums int,
    xpsums numeric(18,2),
    discount numeric(18,6),
    yfsums numeric(18,6),
    yssums numeric(18,6),
    code varchar(100),
    sure_name varchar(100),
    comment varchar(500),
    selltype varchar(100),
    skfs varchar(100),
    project varchar(100)
)

--发货--明细应收正数
insert into #table
select 1 as showorder,max(a.sure_date),a.bill_id,'应收'+b.code+'发货款' as st_zy,
	c.depotid as setdepotid,c.s_name as setdepot_name,
	d.depotid,d.s_name as depot_name,max(b.znums) as nums,max(b.xpsums),
	max(cast(case when isnull(b.xpsums,0)<>0 then b.spsums / b.xpsums end as numeric(18,6))) as discount,
	max(a.yfsums),max(a.yssums),b.code,b.sure_name,b.comment,b.selltype,null as skfs,'发货款' AS project
from #sub a
inner join u_sell b on a.bill_id=b.id
left join dbo.b_depot c on b.setdepot_id=c.id 
left join dbo.b_depot d on b.depot_id=d.id
where a.formtype = 0
group by a.bill_id,c.depotid,c.s_name,d.depotid,d.s_name,b.code,b.sure_name,b.comment,b.selltype;

--收款凭证
insert into #table
SELECT 5 as showorder,b.sure_date,b.id as bill_id,c.st_zy as st_zy,null as setdepotid,null as setdepot_name,
	null depotid,null as depot_name,null as nums,null xpsums,
	null as discount,
	c.yfsums,c.yssums,b.code,b.sure_name,b.comment,'收款凭证' as selltype,b.set_fktype,c.st_km_name AS project
FROM dbo.u_certmch b
INNER JOIN u_certsub c ON b.id=c.code
LEFT JOIN dbo.b_looksub d ON c.st_km_code=d.lookid AND d.code='4004' 
WHERE EXISTS(SELECT 1 FROM #sub t1 WHERE t1.formtype=4 AND t1.bill_id=b.id AND b.merchant_id=t1.merchant_id) AND b.d_type=0
ORDER BY d.showorder;

--跨区-收货方-明细应收正数
insert into #table
select 2 as showorder,a.sure_date,a.bill_id,'应付'+b.code+'跨区调货单货款' as st_zy,c.depotid as setdepotid,c.s_name as setdepot_name,
	d.depotid,d.s_name as depot_name,b.znums as nums,b.xpsums,
	cast(case when isnull(b.getxpsums,0)<>0 then b.getspsums / b.getxpsums end as numeric(18,6)) as discount,
	a.yfsums as yfsums,null as yssums,b.code,b.sure_name,b.comment,b.selltype,null as skfs,'跨区收货款' AS project
from #sub a
left join dbo.u_msell b on a.bill_id=b.id 
left join dbo.b_depot c on b.setdepot_id=c.id 
left join dbo.b_depot d on b.depot_id=d.id
where a.formtype = 8

--退货-明细应收负数
insert into #table
select 3 as showorder,a.sure_date,a.bill_id,'应付'+b.code+'退货单货款' as st_zy,c.depotid as setdepotid,c.s_name as setdepot_name,
	d.depotid,d.s_name as depot_name,-1*b.znums as nums,-1*b.xpsums,
	cast(case when isnull(b.xpsums,0)<>0 then b.spsums / b.xpsums end as numeric(18,6)) as discount,
	-1*a.yssums as yfsums,null as yssums,b.code,b.sure_name,b.comment,b.selltype,null as skfs,'退货款' AS project
from #sub a
inner join dbo.u_outindent b on a.bill_id=b.id
left join dbo.b_depot c on b.setdepot_id=c.id
left join dbo.b_depot d on b.depot_id=d.id
where a.formtype = 1;

--跨区-发货方-明细应收负数
insert into #table
select 4 as showorder,a.sure_date,a.bill_id,'应付'+b.code+'跨区调货单货款' as st_zy,c.depotid as setdepotid,c.s_name as setdepot_name,
	d.depotid,d.s_name as depot_name,-1*b.znums as nums,-1*b.xpsums,
	cast(case when isnull(b.xpsums,0)<>0 then b.spsums / b.xpsums end as numeric(18,6)) as discount,
	a.yfsums as yfsums,null as yssums,b.code,b.sure_name,b.comment,b.selltype,null as skfs,'跨区发货款' AS project
from #sub a
left join dbo.u_msell b on a.bill_id = b.id
left join dbo.b_depot c on b.setdepot_id=c.id
left join dbo.b_depot d on b.depot_id=d.id
where a.formtype = 2

/*
    订金凭证
    insert into #table
    select b.sure_date,b.id as bill_id,c.st_zy as st_zy,null as setdepotid,null as setdepot_name,
    null depotid,null as depot_name,null as nums,null xpsums,
    null as discount,
    c.yfsums,c.yssums,b.code,b.sure_name,b.comment,'订金凭证' as 
    selltype,b.set_fktype as skfs,c.st_km_name AS project
    from dbo.u_certmch b,u_certsub c
    where b.id=c.code and b.merchant_id=@filter_merchant_id
    and b.sure_date between @filter_begdate and @filter_enddate
    and b.d_type=1;
*/
					
SELECT row_number()over(order by showorder,project,sure_date) as xuhao,sure_date,bill_id,st_zy,setdepotid,setdepot_name,depotid,depot_name,nums,xpsums, 
CONVERT(NUMERIC(18, 3),discount) as discount,CONVERT(NUMERIC(18, 2),yfsums) as yfsums,CONVERT(NUMERIC(18, 2),yssums) as yssums,code,sure_name,comment,selltype,skfs,project
INTO {0}
FROM #table
ORDER BY showorder,project,sure_date

create clustered index idx_{1} on {0}(xuhao)";
            // {1} takes the value of CloudHelper.NewId() to form the index name.
            db.Execute(string.Format(sql2, sub_table2, Cloud.Public.CloudHelper.NewId()), new { filter_merchant_id = filter_merchant, filter_begdate, filter_enddate }); 

            // Spreads each sub_table2 line's yfsums minus yssums into the column named by its
            // project, and any project outside the five fixed labels goes to 其他费用. A receipt line
            // with project 快递费, yfsums 0 and yssums 20 adds -20 to 快递费. A line whose project is
            // NULL matches no CASE branch and adds nothing anywhere. An empty sub_table2 still
            // yields one row, with every column NULL, because SUM over no rows is NULL.
            string sql3 = @"SELECT SUM(ISNULL(发货款,0)) AS 发货款,
SUM(ISNULL(跨区收货款,0)) AS 跨区收货款,
SUM(ISNULL(跨区发货款,0)) AS 跨区发货款,
SUM(ISNULL(退货款,0)) AS 退货款,
SUM(ISNULL(快递费,0)) AS 快递费,
SUM(ISNULL(其他费用,0)) AS 其他费用 
INTO {0}
FROM (
	SELECT CASE WHEN a.project='发货款' THEN ISNULL(a.yfsums,0)-ISNULL(a.yssums,0) END AS '发货款',
		   CASE WHEN a.project='跨区收货款' THEN ISNULL(a.yfsums,0)-ISNULL(a.yssums,0) END AS '跨区收货款',
		   CASE WHEN a.project='跨区发货款' THEN ISNULL(a.yfsums,0)-ISNULL(a.yssums,0) END AS '跨区发货款',
		   CASE WHEN a.project='退货款' THEN ISNULL(a.yfsums,0)-ISNULL(a.yssums,0) END AS '退货款',
		   CASE WHEN a.project='快递费' THEN ISNULL(a.yfsums,0)-ISNULL(a.yssums,0) END AS '快递费',
		   CASE WHEN a.project!='发货款' AND a.project!='跨区收货款' AND a.project!='跨区发货款' AND a.project!='退货款' AND a.project!='快递费' THEN ISNULL(a.yfsums,0)-ISNULL(a.yssums,0) END AS '其他费用'
	FROM " + sub_table2 + @" a
) AS a";
            // This reads sub_table2, so it has to run after the sql2 call above. sub_table2 is
            // spliced into the text by concatenation rather than through the format placeholder.
            db.Execute(string.Format(sql3, sub_table3, Cloud.Public.CloudHelper.NewId()), new { filter_merchant_id = filter_merchant, filter_begdate, filter_enddate });
        }
    }
}
