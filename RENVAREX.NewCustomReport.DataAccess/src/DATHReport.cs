/*
 * Turns the filter parameters into one T-SQL batch and runs it through a SqlBuilderEntity. The
 * batch first puts the merchants in scope into #data_mch. It then seeds #data from the lookup and
 * rate tables. Next it sums orders, shipments, closed and open return approvals, and cross-area
 * transfers into separate temp tables. Those sums are written back into #data in a fixed order of
 * UPDATE steps, and the allowances are computed from them. The last SELECT joins b_merchant for
 * the merchant code and name and copies depotid and depotname onto every row. It turns zero
 * amounts into null and numbers the rows by merchant code, year, season and category.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// 退货报表
    /// </summary>
    public class DATHReport
    {
        /// <summary>
        /// 查询
        /// </summary>
        public string QueryReport(DbReport db, CloudParamEntity p, string depotid, string depotname)
        {
            // Builds the return allowance report for one year, season and category taken from the
            // filter parameters, per settlement merchant, and returns the result table name.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // With filter_rate on, the inner join keeps only merchants that have a configured rate
            // row. Otherwise every merchant is kept, and those without a rate get states 0 and
            // skip all the later states>0 updates.
            string joinType = p.Get("filter_rate").ToBool() ? "inner" : "left";           //订货是否订货单配置中的折扣大类
            // These hold column names, not values, so string.Format splices them into the SQL text
            // instead of binding them as parameters. price must name a column that exists on
            // u_indentsub, u_sellsub, u_outindentsub, u_outindentchksub and u_msellsub, because
            // every {1} reads ss.{1} from one of those detail tables.
            string price = "s_price";                                                     //进价字段
            // Only the cross-area transfer receipt query uses this, as ss.{2} on u_msellsub. The
            // transfer shipment query reads the same table through {1}, so one u_msellsub row can
            // be priced by two different columns depending on its direction.
            string getprice = "get_s_price";                                              //进价字段
            // {1} is the price column used for order, shipment and return amounts. {2} is the
            // price column for transfer receipts. Clients use the x_ columns; everyone else uses
            // the s_ columns.
            if (p.UserType == EnumUserType.CHAIN_MERCHANT)
            {
                // The SQL appended next selects from #jms. This call therefore has to come before
                // that append so that #jms exists at that point in the batch.
                sb.AddPowerMerchant(p);
                // Copying the ids into #data_mch gives the later SQL one merchant table with one
                // column name for both user types. Every detail query joins and filters on
                // #data_mch without knowing which branch filled it.
                sb.Sql.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#data_mch')<>0 DROP TABLE #data_mch;
select id as merchant_id into #data_mch from #jms;
"));
            }
            else
            {
                // The non-chain case covers exactly one merchant, bound as @merchant_id.
                sb.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#data_mch')<>0 DROP TABLE #data_mch;
select @merchant_id as merchant_id into #data_mch;
");
                // The check sits inside the non-chain branch, so a chain merchant keeps s_ columns
                // whatever else is true. Any user type other than CLIENT also falls through with
                // the defaults.
                if (p.UserType == EnumUserType.CLIENT)
                {
                    // For a client, dh_sums becomes sum(nums*x_price). For example, 10 ordered
                    // units at an x_price of 25 add 250 to dh_sums. The same column drives the
                    // shipment, return, open-approval and transfer-shipment amounts.
                    price = "x_price";
                    // For a client, kqdbsh_sums becomes sum(nums*get_x_price) over confirmed
                    // transfers that have been received. The transfer steps do not test states>0,
                    // so merchants without a rate row can still show transfer amounts while every
                    // other amount stays null.
                    getprice = "get_x_price";
                }
            }
            // Order matters here. #data must be seeded before the detail queries, because they
            // filter on its rows. Returned totals (djyt/kjyt) must be filled before totalsykt_sums
            // is computed. The final update reads the allowances set in the step before it. The
            // cross-join of b_looksub on codes 1001, 1002 and 1003 yields one row per merchant
            // only if the filter names exist as lookup values; otherwise #data is empty and so is
            // the report.
            sb.Sql.AppendLine(string.Format(@"
--结算方+年份+季节+大类
IF OBJECT_ID('tempdb..#data')<>0 DROP TABLE #data;
CREATE TABLE #data
(
    states int,                 --1可退 -1不可退 0可退(未设置退货率)
    states_text varchar(200),   --状态描述 
    merchant_id BIGINT NOT NULL,--一级结算方
    depotid varchar(50),
    depotname varchar(50),
    st_year VARCHAR(50),        --年份
	st_month VARCHAR(50),       --季节
	st_dl VARCHAR(50),          --大类
    dh_nums int,                --订货数量
    dh_sums DECIMAL(18,6),      --订货金额
    fh_nums int,                --订货单发货数量(所有单据类型)
    fh_sums DECIMAL(18,6),      --订货单发货金额(所有单据类型)
    dhfh_nums int,              --订货发货数量(订货发货)
    dhfh_sums DECIMAL(18,6),    --订货发货金额(订货发货)
    bhfh_nums int,              --订货发货数量(补货发货)
    bhfh_sums DECIMAL(18,6),    --订货发货金额(补货发货)
    phfh_nums int,              --铺货单发货数量
    phfh_sums DECIMAL(18,6),    --铺货单发货金额
    bhhh_nums int,              --补货发货数量(参照补货单的发货 换货发货类型)
    bhhh_sums DECIMAL(18,6),    --补货发货金额(参照补货单的发货 换货发货类型)
    begdate1 date,
    enddate1 date,
    rate1 decimal(18,6),
    begdate2 date,
    enddate2 date,
    rate2 decimal(18,6),
    total_nums int,             --总可退数量
    total_sums DECIMAL(18,6),   --总可退金额
    totalsykt_sums DECIMAL(18,6),--总剩余可退金额
    djkt_nums int,              --当季可退数量
    djkt_sums DECIMAL(18,6),    --当季可退金额
    kjkt_nums int,              --跨季可退数量
    kjkt_sums DECIMAL(18,6),    --跨季可退金额
    djyt_nums int,              --当季已退数量
    djyt_sums DECIMAL(18,6),    --当季已退金额
    kjyt_nums int,              --跨季已退数量
    kjyt_sums DECIMAL(18,6),    --订补跨季已退金额
    djsykt_nums int,            --当季剩余可退数量
    djsykt_sums DECIMAL(18,6),  --当季剩余可退金额
    kjsykt_nums int,            --跨季剩余可退数量
    kjsykt_sums DECIMAL(18,6),  --订补跨季可退金额

    dbdjkh_sums DECIMAL(18,6),  --订补当季可换金额
    djxhh_sums DECIMAL(18,6),   --当季需换回金额
    kqdbsh_sums DECIMAL(18,6),  --跨区调拨收货金额
    kqdbfh_sums DECIMAL(18,6),  --跨区调拨发货金额
)

--基础数据
INSERT INTO #data(states,merchant_id,st_year,st_month,st_dl,begdate1,enddate1,rate1,begdate2,enddate2,rate2,depotid,depotname)
SELECT
case when dd.id is null then 0 else 1 end,
cc.merchant_id,@st_year,@st_month,@st_dl,dd.begdate1,dd.enddate1,dd.rate1,dd.begdate2,dd.enddate2,dd.rate2
,@depotid,@depotname
FROM b_looksub aa(nolock)
inner join b_looksub bb(nolock) on (1=1)
inner join b_looksub xx(nolock) on (1=1)
inner join #data_mch cc on(1=1)
{0} join c_ay_outindent_rate dd(nolock) on(dd.merchant_id=cc.merchant_id and dd.st_year=@st_year and dd.st_month=@st_month and dd.st_dl=@st_dl)
WHERE aa.code='1001' and bb.code='1002' and xx.code='1003'
and aa.name=@st_year and bb.name=@st_month and xx.name=@st_dl

--订货信息
IF OBJECT_ID('tempdb..#data_dh')<>0 DROP TABLE #data_dh;
select mm.merchant_id,cc.st_year,cc.st_month,cc.st_dl,sum(ss.nums) as dh_nums,sum(ss.nums*ss.{1}) as dh_sums
into #data_dh
from u_indent aa (nolock)
inner join #data_mch mm on aa.merchant_id=mm.merchant_id
inner join u_indentsub ss (nolock) on aa.id=ss.code
left join b_clothing bb(nolock) on ss.clothing_id=bb.id
left join b_style cc(nolock) on bb.style_id=cc.id
where aa.sure>0
and exists(select 1 from #data_mch m where m.merchant_id=aa.merchant_id)
and exists(select 1 from #data m where m.st_year=cc.st_year and m.st_month=cc.st_month and m.st_dl=cc.st_dl and m.states>0)
group by mm.merchant_id,cc.st_year,cc.st_month,cc.st_dl

--更新订货信息
update a set a.dh_nums=b.dh_nums,a.dh_sums=b.dh_sums from #data a left join #data_dh b on (a.merchant_id=b.merchant_id and a.st_year=b.st_year and a.st_month=b.st_month and a.st_dl=b.st_dl)

--订货发货 铺货发货信息
IF OBJECT_ID('tempdb..#data_fh')<>0 DROP TABLE #data_fh;
select mm.merchant_id,cc.st_year,cc.st_month,cc.st_dl
,sum(case when nn.d_type=0 then ss.nums else 0 end) as fh_nums
,sum(case when nn.d_type=0 then ss.nums*ss.{1} else 0 end) as fh_sums
,sum(case when (nn.d_type=0 and nn.selltype='订货发货') then ss.nums else 0 end) as dhfh_nums
,sum(case when (nn.d_type=0 and nn.selltype='订货发货') then ss.nums*ss.{1} else 0 end) as dhfh_sums
,sum(case when (nn.d_type=0 and nn.selltype='补货发货') then ss.nums else 0 end) as bhfh_nums
,sum(case when (nn.d_type=0 and nn.selltype='补货发货') then ss.nums*ss.{1} else 0 end) as bhfh_sums
,sum(case when (nn.d_type=1 and nn.selltype='换货发货') then ss.nums else 0 end) as bhhh_nums
,sum(case when (nn.d_type=1 and nn.selltype='换货发货') then ss.nums*ss.{1} else 0 end) as bhhh_sums
into #data_fh
from u_sell aa (nolock)
inner join u_quota qq(nolock) on aa.cz_id=qq.id
inner join u_indent nn(nolock) on qq.cz_id=nn.id
inner join #data_mch mm on aa.merchant_id=mm.merchant_id
inner join u_sellsub ss (nolock) on aa.id=ss.code
left join b_clothing bb(nolock) on ss.clothing_id=bb.id
left join b_style cc(nolock) on bb.style_id=cc.id
where aa.sure>0
and exists(select 1 from #data_mch m where m.merchant_id=aa.merchant_id)
and exists(select 1 from #data m where m.st_year=cc.st_year and m.st_month=cc.st_month and m.st_dl=cc.st_dl and m.states>0)
--and exists(select 1 from u_quota mm(nolock) inner join u_indent nn(nolock) on mm.cz_id=nn.id where nn.d_type=0 and aa.cz_id=mm.id)
group by mm.merchant_id,cc.st_year,cc.st_month,cc.st_dl

--退货审批(已结案 取退货收货 排除收发差异)
IF OBJECT_ID('tempdb..#data_th')<>0 DROP TABLE #data_th;
select mm.merchant_id,cc.st_year,cc.st_month,cc.st_dl,
sum(case when chk.selltype='换货退货' then (ss.nums-isnull(ms.cy_nums,0)) else 0 end) as djth_nums,
sum(case when chk.selltype='换货退货' then (ss.nums-isnull(ms.cy_nums,0))*ss.{1} else 0 end) as djth_sums,
sum(case when chk.selltype='跨季退货' then (ss.nums-isnull(ms.cy_nums,0)) else 0 end) as kjth_nums,
sum(case when chk.selltype='跨季退货' then (ss.nums-isnull(ms.cy_nums,0))*ss.{1} else 0 end) as kjth_sums
into #data_th
from u_outindent aa (nolock)
inner join u_outindentset aaa (nolock) on aa.cz_id=aaa.id
inner join u_outindentchk chk(nolock) on aaa.cz_id=chk.id
inner join u_outindentsq sq(nolock) on chk.cz_id=sq.id
inner join #data_mch mm on aa.setmerchant_id=mm.merchant_id
inner join u_outindentsub ss (nolock) on aa.id=ss.code
left join (
    select sm.cybill_id,sb.clothing_id,sum(sb.nums) as cy_nums
    from u_sell sm(nolock) inner join u_sellsub sb(nolock) on sm.id=sb.code
    where sm.d_type=-1 and sm.sure>0
    group by sm.cybill_id,sb.clothing_id
) ms on ms.cybill_id=aa.id and ms.clothing_id=ss.clothing_id
left join b_clothing bb(nolock) on ss.clothing_id=bb.id
left join b_style cc(nolock) on bb.style_id=cc.id
where aa.sure>0 and isnull(chk.ov_sure,0)=1
and sq.d_type=0
and chk.selltype IN('换货退货','跨季退货')
and exists(select 1 from #data_mch m where m.merchant_id=aa.setmerchant_id)
and exists(select 1 from #data m where m.st_year=cc.st_year and m.st_month=cc.st_month and m.st_dl=cc.st_dl and m.states>0)
group by mm.merchant_id,cc.st_year,cc.st_month,cc.st_dl

--退货审批(未结案)
IF OBJECT_ID('tempdb..#data_thchk')<>0 DROP TABLE #data_thchk;
select mm.merchant_id,cc.st_year,cc.st_month,cc.st_dl,
sum(case when aa.selltype='换货退货' then ss.nums else 0 end) as djchk_nums,
sum(case when aa.selltype='换货退货' then ss.nums*ss.{1} else 0 end) as djchk_sums,
sum(case when aa.selltype='跨季退货' then ss.nums else 0 end) as kjchk_nums,
sum(case when aa.selltype='跨季退货' then ss.nums*ss.{1} else 0 end) as kjchk_sums
into #data_thchk
from u_outindentchk aa (nolock)
inner join u_outindentsq sq(nolock) on aa.cz_id=sq.id
inner join #data_mch mm on aa.setmerchant_id=mm.merchant_id
inner join u_outindentchksub ss (nolock) on aa.id=ss.code
left join b_clothing bb(nolock) on ss.clothing_id=bb.id
left join b_style cc(nolock) on bb.style_id=cc.id
where aa.sure>0 and sq.d_type=0 and isnull(aa.ov_sure,0)=0
and exists(select 1 from #data_mch m where m.merchant_id=aa.setmerchant_id)
and exists(select 1 from #data m where m.st_year=cc.st_year and m.st_month=cc.st_month and m.st_dl=cc.st_dl and m.states>0)
group by mm.merchant_id,cc.st_year,cc.st_month,cc.st_dl

--跨区调拨收货
IF OBJECT_ID('tempdb..#data_kqdbsh')<>0 DROP TABLE #data_kqdbsh;
select mm.merchant_id,cc.st_year,cc.st_month,cc.st_dl,sum(ss.nums*ss.{2}) as kqdbsh_sums
into #data_kqdbsh
from u_msell aa (nolock)
inner join #data_mch mm on aa.merchant_id=mm.merchant_id
inner join u_msellsub ss (nolock) on aa.id=ss.code
left join b_clothing bb(nolock) on ss.clothing_id=bb.id
left join b_style cc(nolock) on bb.style_id=cc.id
where aa.sure>0 and isnull(aa.get_sure,0)=1
and exists(select 1 from #data m where m.st_year=cc.st_year and m.st_month=cc.st_month and m.st_dl=cc.st_dl)
group by mm.merchant_id,cc.st_year,cc.st_month,cc.st_dl

--跨区调拨发货
IF OBJECT_ID('tempdb..#data_kqdbfh')<>0 DROP TABLE #data_kqdbfh;
select mm.merchant_id,cc.st_year,cc.st_month,cc.st_dl,sum(ss.nums*ss.{1}) as kqdbfh_sums
into #data_kqdbfh
from u_msell aa (nolock)
inner join #data_mch mm on aa.setmerchant_id=mm.merchant_id
inner join u_msellsub ss (nolock) on aa.id=ss.code
left join b_clothing bb(nolock) on ss.clothing_id=bb.id
left join b_style cc(nolock) on bb.style_id=cc.id
where aa.sure>0
and exists(select 1 from #data m where m.st_year=cc.st_year and m.st_month=cc.st_month and m.st_dl=cc.st_dl)
group by mm.merchant_id,cc.st_year,cc.st_month,cc.st_dl

--更新跨区调拨收货发货金额
update a set a.kqdbsh_sums=b.kqdbsh_sums
from #data a left join #data_kqdbsh b on (a.merchant_id=b.merchant_id and a.st_year=b.st_year and a.st_month=b.st_month and a.st_dl=b.st_dl)

update a set a.kqdbfh_sums=b.kqdbfh_sums
from #data a left join #data_kqdbfh b on (a.merchant_id=b.merchant_id and a.st_year=b.st_year and a.st_month=b.st_month and a.st_dl=b.st_dl)

--更新已退信息 当季/跨季总已退=退货+占用的审批
update a set a.djyt_nums=b.djth_nums,a.djyt_sums=b.djth_sums,a.kjyt_nums=b.kjth_nums,a.kjyt_sums=b.kjth_sums
from #data a left join #data_th b on (a.merchant_id=b.merchant_id and a.st_year=b.st_year and a.st_month=b.st_month and a.st_dl=b.st_dl)
where a.states>0

update a set 
a.djyt_nums=isnull(a.djyt_nums,0)+isnull(b.djchk_nums,0),a.djyt_sums=isnull(a.djyt_sums,0)+isnull(b.djchk_sums,0),
a.kjyt_nums=isnull(a.kjyt_nums,0)+isnull(b.kjchk_nums,0),a.kjyt_sums=isnull(a.kjyt_sums,0)+isnull(b.kjchk_sums,0) 
from #data a left join #data_thchk b on (a.merchant_id=b.merchant_id and a.st_year=b.st_year and a.st_month=b.st_month and a.st_dl=b.st_dl)
where a.states>0

--更新发货信息 当季可退数量 跨季可退数量 总可退数量 都 = 发货数量
update a set a.fh_nums=b.fh_nums,a.fh_sums=b.fh_sums,a.total_nums=b.fh_nums,a.djkt_nums=b.fh_nums,a.kjkt_nums=b.fh_nums
,a.dhfh_nums=b.dhfh_nums
,a.dhfh_sums=b.dhfh_sums
,a.bhfh_nums=b.bhfh_nums
,a.bhfh_sums=b.bhfh_sums
,a.bhhh_nums=b.bhhh_nums
,a.bhhh_sums=b.bhhh_sums
from #data a left join #data_fh b on (a.merchant_id=b.merchant_id and a.st_year=b.st_year and a.st_month=b.st_month and a.st_dl=b.st_dl)
where a.states>0

--更新 当季/跨季 可退金额=退货率*订货发货金额  总可退金额=当季可退金额+跨季可退金额
update a set a.djkt_sums=a.fh_sums*a.rate1,a.kjkt_sums=a.fh_sums*a.rate2,
a.total_sums=isnull(a.fh_sums*a.rate1,0)+isnull(a.fh_sums*a.rate2,0),
a.totalsykt_sums=isnull(a.fh_sums*a.rate1,0)+isnull(a.fh_sums*a.rate2,0)-isnull(a.djyt_sums,0)-isnull(a.kjyt_sums,0)
from #data a
where a.states>0

--更新 当季剩余可退数量  当季剩余可退金额 跨季剩余可退数量  跨季剩余可退金额
update a set 
a.dbdjkh_sums=isnull(a.djkt_sums,0)-isnull(a.bhhh_sums,0),
a.djxhh_sums=isnull(a.djyt_sums,0)-isnull(a.bhhh_sums,0),
a.djsykt_nums=isnull(a.total_nums,0)-isnull(a.djyt_nums,0)-isnull(a.kjyt_nums,0),
a.djsykt_sums=case when isnull(a.djkt_sums,0)-isnull(a.djyt_sums,0) < isnull(a.totalsykt_sums,0) then isnull(a.djkt_sums,0)-isnull(a.djyt_sums,0) else isnull(a.totalsykt_sums,0) end,
a.kjsykt_nums=isnull(a.total_nums,0)-isnull(a.kjyt_nums,0)-isnull(a.djyt_nums,0),
a.kjsykt_sums=case when isnull(a.kjkt_sums,0)-isnull(a.kjyt_sums,0) < isnull(a.totalsykt_sums,0) then isnull(a.kjkt_sums,0)-isnull(a.kjyt_sums,0) else isnull(a.totalsykt_sums,0) end 
from #data a
where a.states>0

SELECT a.st_year, a.st_month, a.st_dl, a.rate1, a.rate2,
case when a.dhfh_sums=0 then null else a.dhfh_sums end as dhfh_sums,
case when a.bhfh_sums = 0 then null else a.bhfh_sums end as bhfh_sums,
case when a.phfh_sums = 0 then null else a.phfh_sums end as phfh_sums,
case when a.bhhh_sums = 0 then null else a.bhhh_sums end as bhhh_sums,
case when a.djyt_sums = 0 then null else a.djyt_sums end as djyt_sums,
case when a.dbdjkh_sums = 0 then null else a.dbdjkh_sums end as dbdjkh_sums,
case when a.djxhh_sums = 0 then null else a.djxhh_sums end as djxhh_sums,
case when a.kjyt_sums = 0 then null else a.kjyt_sums end as kjyt_sums,
case when a.kjsykt_sums = 0 then null else a.kjsykt_sums end as kjsykt_sums,
case when a.kqdbsh_sums = 0 then null else a.kqdbsh_sums end as kqdbsh_sums,
case when a.kqdbfh_sums = 0 then null else a.kqdbfh_sums end as kqdbfh_sums,
a.depotid,a.depotname,
b.merchantid,b.s_name as merchantname,row_number() over(order by b.merchantid,a.st_year,a.st_month,a.st_dl) as xuhao
into @@temptable 
FROM #data a inner join b_merchant b on a.merchant_id=b.id;
", joinType, price, getprice));
            // Parameter names must match the @ names used in the SQL. merchant_id is bound even
            // for chain users, where the SQL does not use it.
            sb.Execute(new
            {
                st_year = p.Get("filter_dtype").Value,
                st_month = p.Get("filter_dtype2").Value,
                st_dl = p.Get("filter_dtype3").Value,
                depotid = depotid,
                depotname = depotname,
                merchant_id = p.Merchant_Id,
            });
            // Worked example of the allowance steps, with fh_sums 1000, rate1 0.1 and rate2 0.05.
            // djkt_sums is 100, kjkt_sums is 50 and total_sums is 150. With djyt_sums 30 and
            // kjyt_sums 10, totalsykt_sums is 110. djsykt_sums is the smaller of 100-30=70 and
            // 110, so 70. kjsykt_sums is the smaller of 50-10=40 and 110, so 40. In the output,
            // any of these amounts equal to zero appears as null.
            return sb.TableName;
        }
    }
}
