/*
 * Produces a demand-versus-allocation comparison: it reads confirmed order lines within a date
 * range and a set of order types, totals demand per SKU, subtracts quantities from confirmed
 * allocation documents linked to those orders, and rolls the results up per style and color.
 * GetReport cleans the order-type filter, appends one SQL batch after the permission setup, and
 * runs it with the dates as parameters. The batch returns the size list first, then a pivot with
 * one row per style and color and three columns per size.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace RENVAREX.ExtReport.DataAccess
{
    public class DASmNeedMatchSellContrastReport
    {
        /// <summary>
        /// param.Data must carry JSON holding begdate, enddate and ordertype.
        /// </summary>
        public System.Data.DataSet GetReport(DbReport db, CloudParamEntity param, DbObject data)
        {
            // The three AddPower calls come before the batch. The batch inner joins #setdpt,
            // #getdpt and #sty without creating them, so those tables must exist when it runs;
            // they limit rows to the selected sending depots, receiving depots and styles.
            SqlBuilderEntity select = new SqlBuilderEntity(db);
            select.AddPowerSetdpt(param);
            select.AddPowerGetdpt(param);
            select.AddPowerStyle(param);

            var param_data = JsonHelper.JsonToDbObject(param.Data);
            // Dates are compared as text against the first ten characters of sure_date in ISO
            // form, so they must be given as yyyy-mm-dd. Both ends are inclusive.
            var begdate = param_data.GetString("begdate");
            var enddate = param_data.GetString("enddate");
            var ordertype = param_data.GetString("ordertype");
            var ordertypes = new List<string>();
            // Only items that parse as integers survive, rewritten from the parsed value, because
            // the list is concatenated straight into the SQL rather than passed as a parameter.
            // For example, " 1, 2,x" becomes "1,2".
            foreach (var item in (ordertype ?? string.Empty).Split(','))
            {
                int value;
                if (int.TryParse(item.Trim(), out value)) ordertypes.Add(value.ToString());
            }
            // If no item is valid, the filter becomes d_type in (null), which matches no rows, so
            // the report comes back empty instead of unfiltered.
            ordertype = ordertypes.Count > 0 ? string.Join(",", ordertypes) : "null";

            // Grouping order lines per clothingid keeps the maximum of the descriptive columns and
            // the maximum order id. Allocation lines count only when their cz_id equals that kept
            // id. The per-SKU difference is demand minus allocated: 10 ordered and 7 allocated
            // gives 3, and no allocation gives 0 allocated and 10. The pivot doubles single quotes
            // in each sizeid before embedding it, and names columns such as 需求数量_M, 实配数量_M and
            // 实际补配差_M.
            select.Append(@"
--0订货单，1补货单，2铺货单，4买断单 数量
--if object_id('tempdb..#sty')<>0 drop table #sty;--当前用户所选款
--if object_id('tempdb..#setdpt')<>0 drop table #setdpt;--当前用户所选发货地
--if object_id('tempdb..#getdpt')<>0 drop table #getdpt;--当前用户所选收货地

if object_id('tempdb..#tempxqlist')<>0 drop table #tempxqlist;
if object_id('tempdb..#tempphlist')<>0 drop table #tempphlist;

if object_id('tempdb..#tempxq')<>0 drop table #tempxq;
if object_id('tempdb..#tempph')<>0 drop table #tempph;
if object_id('tempdb..#tempsize')<>0 drop table #tempsize;
--if object_id('tempdb..#tempTitleSize')<>0 drop table #tempTitleSize;

--select id into #sty from cloudpower..power_sty1086 a where a.[selection]=1 and a.access = 1
--select id into #setdpt from cloudpower..power_setdpt1086 a where a.[selection]=1 and a.access = 1
--select id into #getdpt from cloudpower..power_getdpt1086 a where a.[selection]=1 and a.access = 1

select
    --a.[code],
    --a.[setdepot_id],
    --c.[depotid],
    --a.[depot_id],
    --d.[depotid],
    --b.[style_id],
    a.[id],
    a.[code],
    e.[styleid],
    e.[colorid],
    f.[colorname],
    e.[sizeid],
    g.[sizename],
    g.[showorder],
    isnull(e.[j_price],0) as j_price,
    e.[clothingid] ,
    c.[nums] as sku_num
into #tempxqlist
from
    [dbo].[u_indent] (nolock) a 
    --inner join [dbo].[u_indentstyle](nolock) b on a.[id] = b.[code]
    inner join [dbo].[u_indentsub] (nolock) c on a.[id] = c.[code]
    left join [dbo].[b_clothing] e on c.[clothing_id] = e.[id]
    left join [dbo].[b_color] f on e.[colorid] = f.[colorid]
    left join [dbo].[b_size] g on e.[sizeid] = g.[sizeid]
    inner join #setdpt sd on a.[setdepot_id]=sd.id 
    inner join #getdpt gd on a.[depot_id] = gd.id
    inner join #sty st on e.[style_id]=st.[id]
where
    1 = 1 
    and a.[sure] = 1
    and convert(varchar(10),a.[sure_date],126)>=@begdate
    and convert(varchar(10),a.[sure_date],126)<=@enddate
    and a.[d_type] in (" + ordertype + @")
    --and a.[code] in('dh1002-20190509-000001','bh8088-20190411-000007')
--group by
--	a.[id],
--    a.[code],
--    e.[clothingid]
order by
	a.[id],
    a.[code],
    e.[clothingid];
    
--select * from  #tempxqlist a where a.[styleid]='18111111238a'    
 
select
    max([id]) as id ,
    max(styleid) as styleid ,
    max(colorid) as colorid ,
    max(colorname) as colorname ,
    max(sizeid) as sizeid ,
    max(sizename) as sizename ,
    max(showorder) as showorder ,
    max(j_price) as j_price ,
    a.[clothingid] ,
    sum([a].[sku_num]) as sku_num,
    null as sku_ph_num,
    null as sku_cy_num,
    null as color_nums,
    null as color_ph_num,
    null as color_cy_num
into #tempxq
from
    #tempxqlist a
group by
    a.[clothingid]
order by
    a.[clothingid];
	
--select * from  #tempxq a where a.[styleid]='18111111238a'    

select
    --a.[code],
    --a.[setdepot_id],
    --c.[depotid],
    --a.[depot_id],
    --d.[depotid],
    --b.[style_id],
    a.[id],
    a.[code],
    e.[styleid],
    e.[colorid],
    e.[sizeid],
    e.[clothingid] ,
    c.[nums] as ph_num
into #tempphlist
from
    [u_quota] (nolock) a
    inner join [dbo].[u_quotasub] (nolock) c on a.[id] = c.[code]
    left join [dbo].[b_clothing] e on c.[clothing_id] = e.[id]
where 1=1
    and a.[sure] > 0
    and exists (select 1 from #tempxq x where a.[cz_id]=x.[id])
order by
	a.[id],
    a.[code],
    e.[clothingid];

--select * from  #tempphlist a where a.[styleid]='18111111238a'    

select
    a.[clothingid] ,
    sum([a].ph_num) as ph_num
into #tempph
from
    #tempphlist a
group by
    a.[clothingid]
order by
    a.[clothingid];
	
--select * from #tempxq where styleid='18000022258' and colorid='0006';

update a set
	a.sku_ph_num=isnull(b.ph_num,0),
	a.sku_cy_num=isnull(a.[sku_num],0)-isnull(b.ph_num,0)
from #tempxq a left join #tempph b on a.[clothingid]=b.[clothingid];

with sub as
(
    select
        [styleid] ,
        [colorid] ,
        sum([sku_num]) as color_nums,
        sum(sku_ph_num) as color_ph_num,
		sum([sku_num])-sum(sku_ph_num) as color_cy_num
    from
        #tempxq
    group by
        [styleid] ,
        [colorid]
) 
update a set
	a.color_nums=b.color_nums,
	a.color_ph_num=b.color_ph_num,
	a.color_cy_num=b.color_cy_num
from #tempxq a left join sub b on a.[styleid]=b.[styleid] and a.[colorid]=b.[colorid];

select
    a.[sizeid] ,
    a.[showorder]
into
    #tempsize
from
    #tempxq a
group by
    a.[sizeid] ,
    a.[showorder]
order by
    a.[showorder];


----所选款对应的【尺码】作为动态抬头
select * from #tempsize;

--select
--    a.[sizeid],
--    max(a.[sizename]) as sizename,
--    a.[showorder]
--into #tempTitleSize
--from
--    #tempxqlist
--group by
--    a.[sizeid],
--    a.[showorder]
--order by
--	g.[showorder]

declare @deptsql varchar(max); 

set @deptsql = 'select  row_number() over(order by styleid,colorid) as rid,
						styleid, 
						colorid,
						max(colorname) as colorname,
						max(j_price) as j_price '
	select @deptsql = @deptsql + ',
	max(case b.sizeid when '''+a.sizeid+''' then isnull(b.sku_num,0) else 0 end) as ''需求数量_'+a.[sizeid]+''',
	max(case b.sizeid when '''+a.sizeid+''' then isnull(b.sku_ph_num,0) else 0 end) as ''实配数量_'+a.[sizeid]+''',
	max(case b.sizeid when '''+a.sizeid+''' then isnull(b.sku_cy_num,0) else 0 end) as ''实际补配差_'+a.[sizeid]+''''
	from (select replace(sizeid,'''','''''') as sizeid from #tempsize) as a
	select @deptsql = @deptsql+',
					max(color_nums) as color_nums,
					max(color_ph_num) as color_ph_num,
					max(color_cy_num) as color_cy_num
	from #tempxq b 
	group by
			styleid ,
			colorid 
	order by styleid,colorid ';

--print @deptsql;
exec(@deptsql);
");
            // The dates go in as @begdate and @enddate. The batch's own result sets are the size
            // list and then the pivot, in that order.
            return select.QueryDataSet(new { begdate, enddate });
        }
    }
}
