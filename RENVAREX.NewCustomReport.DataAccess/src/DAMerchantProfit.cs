/*
 * Works out monthly commission, gross margin, tax and profit per merchant in a series of steps,
 * chosen one at a time by the exec_step parameter. Step 01 creates a detail table of confirmed
 * retail lines (retailtable) and a summary table with one row per merchant in #jms (temptable).
 * Steps 02 to 05 tag the detail rows by commission rule and sum each rule into the summary. Step
 * 06 adds the discount, cost, material and allowance figures, and step 07 derives the margin and
 * profit and writes the report table. Later steps read columns that earlier steps fill in, so the
 * calls must run in numbered order with the same two table names and year-month.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DAMerchantProfit
    {
        public string GetData1(DbFactory db, CloudParamEntity p, string retailtable, string temptable, string set_yearmonth)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Every step's SQL limits merchants by joining #jms, so this call comes before any
            // step text.
            sb.AddPowerMerchant(p);

            //零售数据
            if (p.Get("exec_step").Value == "01,查询销售数据")
            {
                string sprice = "";
                // filter_dtype picks which retail price counts as the settlement amount in
                // retail_spsums: the settled price s_price or the actual sales price fcalcprice.
                if (p.Get("filter_dtype").Value == "零售单结算价")
                {
                    sprice = "aa.s_price";
                }
                else if (p.Get("filter_dtype").Value == "零售单实销价")
                {
                    sprice = "aa.fcalcprice";
                }


                // Copies confirmed retail lines for the month into {0} with dissums NULL and
                // jstype 0, which marks the lines as not yet claimed by a commission rule. It also
                // seeds {1} with one row per #jms merchant. Retail totals leave out material
                // styles listed in c_jhhy_sell_wlsty.
                sb.AppendLine(string.Format(@"

IF OBJECT_ID('tempdb..#tmp')<>0 DROP TABLE #tmp;
CREATE TABLE #tmp
(
    merchant_id bigint,
    retail_xpsums decimal(18,6),--零售现价金额
    retail_spsums decimal(18,6),--零售结算金额
    sty_dissums decimal(18,6),--固定款式提成金额
    newold_dissums decimal(18,6),--新旧款提成金额
    discount_dissums decimal(18,6),--折扣范围提成金额
    xprice_dissums decimal(18,6),--吊牌价提成金额
    fcsums decimal(18,6),--分成金额

    discount decimal(18,6),--折扣
    costsums decimal(18,6),--零售成本金额
    wl_spsums decimal(18,6),--物料发货结算金额
    wl_costsums decimal(18,6),--物料发货成本金额
    cutsums decimal(18,6),--折让金额
    mlsums decimal(18,6),--毛利金额
    mll decimal(18,6),--毛利率
    taxsums decimal(18,6),--税费
    after_mlsums decimal(18,6),--税后毛利
    fysums decimal(18,6),--费用
    profit decimal(18,6)--利润
)

insert into #tmp(merchant_id)
select id from #jms;

select * into {1} from #tmp; 

--计算销售
DECLARE @n NUMERIC(18,6),@jstype INT=0;
DECLARE @jstypename varchar(100)='';
IF object_id('tempdb..#retail')<>0 DROP TABLE #retail;
select CONVERT(CHAR(7),a.sure_date,126) AS set_yearmonth,a.sure_date,
c.merchant_id,a.code,a.depot_id,d.clothingid,d.style_id,b.x_price,b.j_price,b.j_cost,b.s_price,b.fcalcprice,b.discount,b.nums,
@n AS dissums,@jstype AS jstype,@jstypename as jstypename
INTO {0}
FROM u_retail a (nolock) 
left join b_depot c (nolock) on a.depot_id=c.id
left join u_retailsub b (nolock) on a.id=b.code
left join b_clothing d (nolock) on b.clothing_id=d.id
where a.sure>0
and CONVERT(CHAR(7),a.sure_date,126)=@set_yearmonth
and exists(select 1 from #jms jms where jms.id=c.merchant_id)

update a
set a.retail_xpsums=b.retail_xpsums,a.retail_spsums=b.retail_spsums
from {1} a inner join
(
    select 
    aa.merchant_id,
    sum(aa.x_price*aa.nums) as retail_xpsums,
    sum({2}*aa.nums) as retail_spsums
    from {0} aa 
    where 1=1
    and not exists(select 1 from c_jhhy_sell_wlsty bb where bb.style_id=aa.style_id)
    group by aa.merchant_id
) b on a.merchant_id=b.merchant_id

", retailtable, temptable, sprice));
            }
            else if (p.Get("exec_step").Value == "02,固定款式提成金额")
            {
                // Lines whose style has a fixed monthly settlement price get s_price times nums as
                // commission and jstype 1001. This update does not check jstype, so the
                // fixed-style step must come before steps 03 to 05, which only claim rows still at
                // jstype 0.
                sb.AppendLine(string.Format(@"

--按月判断固定款结算款：按客户当前销售单款式属于固定款，则取所设置的结算价，做为分成；
UPDATE aa SET aa.dissums=bb.s_price*aa.nums,aa.jstype=1001,aa.jstypename='固定款分成'
FROM {0} aa,c_jhhy_stysprice_bymonth bb
WHERE aa.set_yearmonth=bb.set_yearmonth and aa.style_id=bb.style_id;

update a
set a.sty_dissums=b.sty_dissums
from {1} a inner join
(
    select 
    aa.merchant_id,
    sum(aa.dissums) as sty_dissums
    from {0} aa 
    where aa.jstype=1001
    group by aa.merchant_id
) b on a.merchant_id=b.merchant_id

", retailtable, temptable));
            }
            else if (p.Get("exec_step").Value == "03,新旧款提成金额")
            {
                // Applies to merchants with gettype 0. The first two updates store the new-style
                // or old-style rate in dissums, and the third turns it into an amount: a rate of
                // 0.3 with nums 2 and s_price 100 gives 0.3*2*100 = 60. The multiply only touches
                // jstype 2002 and 2003, so fixed-style amounts stay as they are.
                sb.AppendLine(string.Format(@"

--按月标识新旧款分成比例 2002 新款
UPDATE aa SET aa.dissums=bb.new_discount,aa.jstype=2002,aa.jstypename='新款分成'
FROM {0} aa,c_jhhy_customer_newolddis bb
WHERE aa.merchant_id=bb.merchant_id AND aa.set_yearmonth=bb.set_yearmonth AND aa.jstype=0
	AND EXISTS(SELECT 1 FROM c_jhhy_newsty_bymonth t2 WHERE t2.set_yearmonth=aa.set_yearmonth AND t2.style_id=aa.style_id)
	AND EXISTS(SELECT 1 FROM c_jhhy_customer_gettype t3 WHERE ISNULL(t3.gettype,0)=0 AND t3.merchant_id=bb.merchant_id);

--按月标识新旧款分成比例 2003 旧款
UPDATE aa SET aa.dissums=bb.old_discount,aa.jstype=2003,aa.jstypename='旧款分成'
FROM {0} aa,c_jhhy_customer_newolddis bb
WHERE aa.merchant_id=bb.merchant_id AND aa.set_yearmonth=bb.set_yearmonth AND aa.jstype=0
	AND NOT EXISTS(SELECT 1 FROM c_jhhy_newsty_bymonth t2 WHERE t2.set_yearmonth=aa.set_yearmonth AND t2.style_id=aa.style_id)
	AND EXISTS(SELECT 1 FROM c_jhhy_customer_gettype t3 WHERE ISNULL(t3.gettype,0)=0 AND t3.merchant_id=bb.merchant_id)
    and not exists(select 1 from c_jhhy_sell_wlsty xx where xx.style_id=aa.style_id)--排除物料款
    and not exists(select 1 from c_jhhy_stysprice_bymonth mm where mm.set_yearmonth=@set_yearmonth and mm.style_id=aa.style_id)--排除固定款

--计算按新旧款式提成的客户分成
UPDATE {0} SET dissums=dissums*nums*s_price WHERE jstype IN (2002,2003);

update a
set a.newold_dissums=b.newold_dissums
from {1} a inner join
(
    select 
    aa.merchant_id,
    sum(aa.dissums) as newold_dissums
    from {0} aa 
    where aa.jstype in(2002,2003)
    group by aa.merchant_id
) b on a.merchant_id=b.merchant_id

", retailtable, temptable));
            }
            else if (p.Get("exec_step").Value == "04,折扣范围提成金额")
            {
                // Applies to merchants with gettype 1. A line whose discount falls within the
                // BETWEEN bounds, which include both ends, earns that range's rate times nums
                // times s_price, and jstypename takes the range's name.
                sb.AppendLine(string.Format(@"

--计算按折扣范围提成的客户分成
UPDATE aa SET aa.dissums=cc.discount*aa.nums*aa.s_price,aa.jstype=3001,aa.jstypename=dd.name
FROM {0} aa
inner join c_jhhy_customer_discount cc on (aa.set_yearmonth=cc.set_yearmonth and aa.merchant_id=cc.merchant_id)
inner join c_jhhy_self_discount dd on (cc.selfdiscount_id=dd.id)
WHERE aa.discount BETWEEN dd.begdiscount AND dd.enddiscount 
AND aa.jstype=0
AND EXISTS(SELECT 1 FROM c_jhhy_customer_gettype bb where bb.merchant_id=aa.merchant_id and bb.gettype=1)
and not exists(select 1 from c_jhhy_sell_wlsty xx where xx.style_id=aa.style_id)--排除物料款
and not exists(select 1 from c_jhhy_stysprice_bymonth mm where mm.set_yearmonth=@set_yearmonth and mm.style_id=aa.style_id)--排除固定款

update a
set a.discount_dissums=b.discount_dissums
from {1} a inner join
(
    select 
    aa.merchant_id,
    sum(aa.dissums) as discount_dissums
    from {0} aa 
    where aa.jstype=3001
    group by aa.merchant_id
) b on a.merchant_id=b.merchant_id

", retailtable, temptable));
            }
            else if (p.Get("exec_step").Value == "05,吊牌价提成金额")
            {
                // Applies to merchants with gettype 2. Commission is the settled amount less the
                // discounted tag price: s_price 80, x_price 100, rate 0.5 and nums 2 give 160-100
                // = 60. fcsums then adds up the four rule totals, with missing ones counted as 0,
                // so steps 02 to 04 must already have run.
                sb.AppendLine(string.Format(@"

--计算吊牌价分成
UPDATE aa SET aa.dissums=aa.s_price*aa.nums-cc.discount*aa.x_price*aa.nums,aa.jstype=5001,aa.jstypename='吊牌价分成'
FROM {0} aa
inner join c_jhhy_customer_xpricedis cc on (aa.set_yearmonth=cc.set_yearmonth and aa.merchant_id=cc.merchant_id)
WHERE aa.jstype=0
AND EXISTS(SELECT 1 FROM c_jhhy_customer_gettype bb where bb.merchant_id=aa.merchant_id and bb.gettype=2)
    and not exists(select 1 from c_jhhy_sell_wlsty xx where xx.style_id=aa.style_id)--排除物料款
    and not exists(select 1 from c_jhhy_stysprice_bymonth mm where mm.set_yearmonth=@set_yearmonth and mm.style_id=aa.style_id)--排除固定款

update a
set a.xprice_dissums=b.xprice_dissums
from {1} a inner join
(
    select 
    aa.merchant_id,
    sum(aa.dissums) as xprice_dissums
    from {0} aa 
    where aa.jstype=5001
    group by aa.merchant_id
) b on a.merchant_id=b.merchant_id

--分成金额
update a
set a.fcsums= 
isnull(a.sty_dissums,0)
+isnull(a.newold_dissums,0)
+isnull(a.discount_dissums,0)
+isnull(a.xprice_dissums,0)
from {1} a 

", retailtable, temptable));
            }
            else if (p.Get("exec_step").Value == "06,折扣&物料&折让")
            {
                string cost = "";
                // filter_cost picks the unit cost for retail lines and material shipments: the
                // style's planned cost or the document's actual cost. The alias c is a line row in
                // each query that uses it.
                if (p.Get("filter_cost").Value == "款式计划成本")
                {
                    cost = "sty.h_cost";
                }
                else if (p.Get("filter_cost").Value == "单据实际成本")
                {
                    cost = "c.j_cost";
                }

                // The discount ratio leaves the fixed-style amount out of the numerator. Material
                // shipments and returns share one column layout so SELECT * can UNION them, and
                // returns are negated so they reduce wl_spsums and wl_costsums. cutsums adds the
                // header yssums of each confirmed voucher for the month that has at least one line
                // marked 折让.
                sb.AppendLine(string.Format(@"
--折扣
update a
set a.discount= case when a.retail_xpsums is null then null else
(isnull(a.newold_dissums,0)+isnull(a.discount_dissums,0)+isnull(a.xprice_dissums,0))*1.0/a.retail_xpsums end
from {1} a 

--零售成本金额 选择款式成本计算方式*零售数量，排除物料款的销售
update a
set a.costsums=b.costsums
from {1} a inner join
(
    select 
    c.merchant_id,
    sum({2}*c.nums) as costsums
    from {0} c left join b_style sty on c.style_id=sty.id
    where 1=1
    and not exists(select 1 from c_jhhy_sell_wlsty bb where bb.style_id=c.style_id)
    group by c.merchant_id
) b on a.merchant_id=b.merchant_id

--计算物料结算（取数：发货结算价金额和退货收货结算价金额）
IF object_id('tempdb..#fhsums')<>0 DROP TABLE #fhsums;
SELECT	CONVERT(CHAR(7),a.sure_date,126) AS set_yearmonth,a.sure_date,b.merchant_id,
		SUM(c.s_price*c.nums) AS spsums,SUM({2}*c.nums) AS costsums
INTO #fhsums		
FROM u_sell a (nolock) 
left join b_depot b (nolock) on a.depot_id=b.id
left join u_sellsub c (nolock) on a.id=c.code
left join b_clothing d (nolock) on c.clothing_id=d.id
left join b_style sty (nolock) on d.style_id=sty.id
WHERE a.sure>0
and CONVERT(CHAR(7),a.sure_date,126)=@set_yearmonth
and exists(select 1 from #jms jms where jms.id=b.merchant_id)
and exists(select 1 from c_jhhy_sell_wlsty t1 where d.style_id=t1.style_id)
GROUP BY CONVERT(CHAR(7),a.sure_date,126),a.sure_date,b.merchant_id;	

IF object_id('tempdb..#thsums')<>0 DROP TABLE #thsums;
SELECT	CONVERT(CHAR(7),a.sure_date,126) AS set_yearmonth,a.sure_date,b.merchant_id,
		-1*SUM(c.s_price*c.nums) AS spsums,-1*SUM({2}*c.nums) AS costsums
INTO #thsums		
FROM u_outindent a (nolock) 
left join b_depot b (nolock) on a.depot_id=b.id
left join u_outindentsub c (nolock) on a.id=c.code
left join b_clothing d (nolock) on c.clothing_id=d.id
left join b_style sty (nolock) on d.style_id=sty.id
WHERE a.sure>0
and CONVERT(CHAR(7),a.sure_date,126)=@set_yearmonth
and exists(select 1 from #jms jms where jms.id=b.merchant_id)
and exists(select 1 from c_jhhy_sell_wlsty t1 where d.style_id=t1.style_id)
GROUP BY CONVERT(CHAR(7),a.sure_date,126),a.sure_date,b.merchant_id;

--物料结算
update a
set a.wl_spsums=b.wl_spsums,a.wl_costsums=b.wl_costsums
from {1} a inner join
(
    select aa.merchant_id,
    sum(aa.spsums) as wl_spsums,
    sum(aa.costsums) as wl_costsums
    FROM 
    (
	    SELECT * FROM #fhsums
	    UNION all
	    SELECT * FROM #thsums
    ) aa
    GROUP BY aa.merchant_id
) b on a.merchant_id=b.merchant_id

--折让金额
update a
set a.cutsums=b.cutsums
from {1} a inner join
(
    select aa.merchant_id,
    sum(aa.yssums) as cutsums
    from u_certmch_retail aa
    where aa.sure>0
    and CONVERT(CHAR(7),aa.set_date,126)=@set_yearmonth
    and exists(select 1 from #jms jms where jms.id=aa.merchant_id)
    and exists(select 1 from u_certmch_retailsub bb where bb.code=aa.id and bb.st_zy='折让')
    group by aa.merchant_id
) b on a.merchant_id=b.merchant_id

", retailtable, temptable, cost));
            }
            else if (p.Get("exec_step").Value == "07,毛利和利润")
            {
                // Margin is commission plus material settlement, less retail cost, material cost
                // and allowance; fcsums 1000, costsums 600 and the rest NULL give 400. Zero
                // results are set to NULL. Tax takes (fcsums+wl_spsums-cutsums)/1.17 times the
                // month's rate, so 1170 at 0.06 gives 60; with no rate row, @tax_rate stays NULL
                // and so does taxsums. isnull lets after_mlsums and profit be worked out while
                // taxsums or fysums is NULL. The final SELECT joins merchant details and the rule
                // name and numbers the rows by merchant code.
                sb.AppendLine(string.Format(@"
--毛利金额
update a
set a.mlsums= 
isnull(a.fcsums,0)
-isnull(a.costsums,0)
-isnull(a.wl_costsums,0)
+isnull(a.wl_spsums,0)
-isnull(a.cutsums,0)
from {1} a 

update a set a.mlsums=null from {1} a where a.mlsums=0;

--毛利率：毛利金额/(折扣范围提成金额+固定款式提成金额+新旧款提成金额+吊牌价提成金额+物料发货结算额)
update a
set a.mll=case when isnull(a.fcsums,0)+isnull(a.wl_spsums,0)=0 then NULL
else a.mlsums*1.0/(isnull(a.fcsums,0)+isnull(a.wl_spsums,0)) end
from {1} a 

--税费：	【（折扣范围提成金额+固定款式提成金额+新旧款提成金额+吊牌价提成金额+物料发货结算金额-折让金额）/1.17】*税费比例
--税后毛利：	毛利金额-税费
--费用：	商城付款凭证界面的应收金额。
--利润：	税后毛利-费用

declare @tax_rate decimal(18,6)=NULL;
select @tax_rate=tax_rate from c_jhhy_company_taxrate where set_yearmonth=@set_yearmonth

--税费
update a
set a.taxsums= ((isnull(a.fcsums,0)+isnull(a.wl_spsums,0)-isnull(a.cutsums,0))/1.17)*@tax_rate
from {1} a 

--税后毛利
update a
set a.after_mlsums=isnull(a.mlsums,0)-isnull(a.taxsums,0)
from {1} a

update a set a.after_mlsums=null from {1} a where a.after_mlsums=0;

--费用 TODO...

--利润
update a
set a.profit=isnull(a.after_mlsums,0)-isnull(a.fysums,0)
from {1} a

update a set a.profit=null from {1} a where a.profit=0;

select row_number() over(order by b.merchantid asc) as xuhao, 
a.*,
@set_yearmonth as set_yearmonth,
CASE isnull(c.gettype,-1) WHEN -1 THEN ''
WHEN 0 THEN '按新旧款式计算分成'
WHEN 1 THEN '按折扣范围计算分成'
WHEN 2 THEN '按吊牌价计算分成'
WHEN 3 THEN '按结算方款式计算分成'
ELSE '' END as gettypename,
b.merchantid,
b.s_name as merchantname,
b.helpid 
into @@temptable 
from {1} a left join b_merchant b on a.merchant_id=b.id
left join c_jhhy_customer_gettype c on a.merchant_id=c.merchant_id

", retailtable, temptable));

                
                // Only the last step returns the builder's report table, filled from @@temptable.
                sb.Execute(new { set_yearmonth });
                return sb.TableName;
            }

            // Other steps return the two working table names joined by '@' so they can be passed
            // to the next step. An unrecognised step runs only what AddPowerMerchant added.
            sb.Execute(new { set_yearmonth });
            return retailtable + "@" + temptable;
        }
    }
}
