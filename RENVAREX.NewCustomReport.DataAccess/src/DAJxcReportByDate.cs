/*
 * Builds a per-day stock movement and retail report for the depots and styles in the user's scope,
 * between the begdate and enddate parameters. Each source, confirmed retail sales or one
 * stock-record formtype, inserts rows into #tmp1. Those rows fill only a date, a label and one
 * measure column, and a GROUP BY sure_date folds them into one row per day in #tmpall. Two loops
 * then turn the daily retail into running totals and the daily movement into a closing stock per
 * day. The result is copied to @@temptable, and GetRepot returns builder.TableName.
 */
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
	public class DAJxcReportByDate
	{
        public string GetRepot(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);

            // Department users get their depot scope from a different builder call than other
            // users. The SQL below filters every source through #dpt and #sty without creating
            // them, so these calls come first.
            if (param.UserType == EnumUserType.Departmnet)
            {
                builder.AddDptUserDepot(param);
            }
            else
            {
                builder.AddPowerDepot(param);
            }
            builder.AddPowerStyle(param);
            // Each block leaves every other measure NULL, ready for the later per-day SUM. Dates
            // are grouped on the first ten characters of CONVERT style 120 (yyyy-mm-dd), so all
            // times of one day share a row. Stock quantities are io_type*nums, with one formtype
            // per block. The th_nums, df_nums and kqf_nums blocks check the bill's setdepot_id
            // against #dpt; the other blocks check the record's own depot_id. #tmpretail keeps a
            // single total for the whole range, which the running totals use.
            builder.Append(@"
IF OBJECT_ID('tempdb..#tmpall')<>0 DROP TABLE #tmpall;
IF OBJECT_ID('tempdb..#tmpretail')<>0 DROP TABLE #tmpretail;
IF OBJECT_ID('tempdb..#tmp1')<>0 DROP TABLE #tmp1;
CREATE TABLE #tmp1
(
    --depot_id BIGINT,
    --clothing_id bigint,
    --style_id BIGINT,
    sure_date date,
    --code VARCHAR(500),
    --bill VARCHAR(500),
    --stdepot_id BIGINT,
    businesstype VARCHAR(500),
    qc_nums INT,
    --rk_nums INT,
    kqs_nums INT,
    ds_nums INT,
    fs_nums INT,
    --ts_nums INT,
    kqf_nums INT,
    df_nums INT,
    --fh_nums INT,
    th_nums INT,
    retail_nums INT,
    retail_money numeric(18, 6),
    ljretail_nums INT,
    ljretail_money numeric(18, 6),
    --tc_nums INT,
    pc_nums INT,
    zt_nums INT,
    qm_nums INT,
    comment VARCHAR(500),
)
--销售
insert into #tmp1(sure_date,businesstype,retail_nums,retail_money,comment)
SELECT left(CONVERT(VARCHAR(100), a.sure_date, 120),10) as time,'销售',SUM(b.nums),
SUM(b.nums*b.fcalcprice),max(a.comment)
from u_retail a (nolock) 
left JOIN dbo.u_retailsub b (nolock) on a.id=b.code 
left join b_clothing c (nolock) on b.clothing_id=c.id
where 1=1 and ISNULL(a.sure,0) >0 
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
and exists(select 1 from #sty sty where sty.id=c.style_id)
group by left(CONVERT(VARCHAR(100), a.sure_date, 120),10)
order by time

--累计销售
SELECT SUM(b.nums) as nums,SUM(b.nums*b.fcalcprice) as money
into #tmpretail
from u_retail a (nolock) 
left JOIN dbo.u_retailsub b (nolock) on a.id=b.code 
left join b_clothing c (nolock) on b.clothing_id=c.id
where 1=1 and ISNULL(a.sure,0) >0 
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
and exists(select 1 from #sty sty where sty.id=c.style_id)

--调入
--发货收货
insert into #tmp1(sure_date,businesstype,fs_nums)
select left(CONVERT(VARCHAR(100), a.sure_date, 120),10) as time,'发货收货',sum(io_type*nums)
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_sell c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=5
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by left(CONVERT(VARCHAR(100), a.sure_date, 120),10)
order by time

--调拨收货
insert into #tmp1(sure_date,businesstype,ds_nums)
select left(CONVERT(VARCHAR(100), a.sure_date, 120),10) as time,'调拨收货',sum(io_type*nums)
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_move c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=7
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by left(CONVERT(VARCHAR(100), a.sure_date, 120),10)
order by time

--跨区收货
insert into #tmp1(sure_date,businesstype,kqs_nums)
select left(CONVERT(VARCHAR(100), a.sure_date, 120),10) as time,'跨区收货',sum(io_type*nums)
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_msell c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=9
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by left(CONVERT(VARCHAR(100), a.sure_date, 120),10)
order by time

--调出

--退货发货
insert into #tmp1(sure_date,businesstype,th_nums)
select left(CONVERT(VARCHAR(100), a.sure_date, 120),10) as time,'退货发货',sum(io_type*nums)
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_outindentset c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=10
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=c.setdepot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by left(CONVERT(VARCHAR(100), a.sure_date, 120),10)
order by time

--调拨发货
insert into #tmp1(sure_date,businesstype,df_nums)
select left(CONVERT(VARCHAR(100), a.sure_date, 120),10) as time,'调拨发货',sum(io_type*nums)
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_move c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=6
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=c.setdepot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by left(CONVERT(VARCHAR(100), a.sure_date, 120),10)
order by time

--跨区发货
insert into #tmp1(sure_date,businesstype,kqf_nums)
select left(CONVERT(VARCHAR(100), a.sure_date, 120),10) as time,'跨区发货',sum(io_type*nums)
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_msell c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=8
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=c.setdepot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by left(CONVERT(VARCHAR(100), a.sure_date, 120),10)
order by time

--盘点差异
insert into #tmp1(sure_date,businesstype,pc_nums)
select left(CONVERT(VARCHAR(100), a.sure_date, 120),10) as time,'盘点差异',sum(io_type*nums)
from b_stock_records a
left join b_clothing b (nolock) on a.clothing_id=b.id
left join u_inventory c (nolock) on a.bill_id=c.id
where 1=1 
and a.formtype=13
and a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by left(CONVERT(VARCHAR(100), a.sure_date, 120),10)
order by time

--期末库存
insert into #tmp1(sure_date,qm_nums)
select left(CONVERT(VARCHAR(100), a.sure_date, 120),10) as time,SUM(a.io_type*a.nums) as nums
from b_stock_records a 
LEFT join b_clothing b (nolock) on a.clothing_id=b.id
where a.sure_date between @begdate and @enddate
and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
group by left(CONVERT(VARCHAR(100), a.sure_date, 120),10)
order by time
");

            // SUM skips NULLs, so a day without a given movement stays NULL in that column, and
            // xuhao numbers the days in ascending date order. The first loop sets each day's
            // ljretail values to the #tmpretail total minus the retail of all later days, so daily
            // sales of 3, 5 and 2 give 3, 8 and 10. The second loop does the same for qm_nums,
            // starting from the stock sum before @enddate. It walks upward so that later rows
            // still hold their raw movement: 100 with movements 10, -5 and 20 gives 85, 80 and
            // 100.
            builder.Append(@"
select 
row_number() over(order by sure_date asc) as xuhao,
sure_date,
SUM(retail_nums) AS retail_nums,
SUM(retail_money) AS retail_money,
MAX(comment) AS comment,
SUM(ljretail_nums) AS ljretail_nums,
SUM(ljretail_money) AS ljretail_money,
SUM(fs_nums) AS fs_nums,
SUM(ds_nums) AS ds_nums,
SUM(kqs_nums) AS kqs_nums,
SUM(th_nums) AS th_nums,
SUM(df_nums) AS df_nums,
SUM(kqf_nums) AS kqf_nums,
SUM(pc_nums) AS pc_nums,
SUM(qm_nums) AS qm_nums
into #tmpall
from #tmp1 
GROUP BY sure_date;

--累计销售
declare @ljcount int
declare @ljxuhao int

select @ljcount = count(1) from #tmpall
set @ljxuhao = 1

while @ljxuhao<=@ljcount
begin
		IF(@ljxuhao = @ljcount)
		BEGIN
	        update a set 
                a.ljretail_nums=ISNULL((SELECT SUM(nums) FROM #tmpretail),0),
                a.ljretail_money=ISNULL((SELECT SUM(money) FROM #tmpretail),0)
                FROM #tmpall a where a.xuhao=@ljxuhao
        END
		ELSE
		BEGIN
	   update a set 
               a.ljretail_nums=ISNULL((SELECT SUM(nums) FROM #tmpretail),0) - ISNULL((SELECT SUM(retail_nums) FROM #tmpall WHERE xuhao>@ljxuhao),0),
               a.ljretail_money=ISNULL((SELECT SUM(money) FROM #tmpretail),0) - ISNULL((SELECT SUM(retail_money) FROM #tmpall WHERE xuhao>@ljxuhao),0)
               FROM #tmpall a where a.xuhao=@ljxuhao 
		END
set @ljxuhao=@ljxuhao+1
end

--期末库存
declare @totalcount int
declare @xuhao int
declare @qm_nums int=null

set @qm_nums =(select SUM(a.io_type*a.nums)
from b_stock_records a 
LEFT join b_clothing b (nolock) on a.clothing_id=b.id
where a.sure_date <@enddate
and exists(select 1 from #dpt dpt where dpt.id=a.depot_id)
and exists(select 1 from #sty sty where sty.id=b.style_id)
)

select @totalcount = count(1) from #tmpall
set @xuhao = 1

while @xuhao<=@totalcount
begin
		IF(@xuhao = @totalcount)
		BEGIN
		update a set a.qm_nums=ISNULL(@qm_nums,0) FROM #tmpall a where a.xuhao=@xuhao
        END
		ELSE
		BEGIN
	   update a set a.qm_nums=ISNULL(@qm_nums,0) - ISNULL((SELECT SUM(qm_nums) FROM #tmpall WHERE xuhao>@xuhao),0) from #tmpall a where a.xuhao=@xuhao 
		END
set @xuhao=@xuhao+1
end

select * into @@temptable from #tmpall
");

            // The filter values are passed unchanged. The daily blocks compare them with BETWEEN,
            // and the closing-stock sum compares with < @enddate.
            builder.Execute(new { begdate = param.Get("filter_begdate").Value, enddate = param.Get("filter_enddate").Value });
            return builder.TableName;
        }

    }

}
