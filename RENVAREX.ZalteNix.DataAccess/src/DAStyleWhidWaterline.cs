/*
 * Reads stock quantities per style and colour, limited to the ids in #sty and #dpt, and labels
 * each total against the clothing's upper and lower stock limits. GetSeatStyCol builds one SQL
 * batch on a SqlBuilderEntity. An id of 1 returns one row per style, colour and size order. Any
 * other id returns one row per style and colour, with one column per size, plus a second table
 * listing the sizes. Validate returns the raw per-size totals that the pivot is built from.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;
using System.Linq;

namespace RENVAREX.ZalteNix.DataAccess
{
    public class DAStyleWhidWaterline : BaseBusiness
    {
        public DataSet GetSeatStyCol(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity entity = new SqlBuilderEntity(db);
            // Both branches inner-join #sty and #dpt, which the batch text never creates, so those
            // tables must exist in the session before the SQL runs.
            entity.AddPowerStyle(p);
            entity.AddPowerDepot(p);

            // Any id other than "1", including an empty one, takes the pivoted branch.
            if (p.Get("id").Value == "1")
            {
                // In this branch the sizeid column holds the size's showorder, not b_size.sizeid,
                // so rows are numbered by display position. The state test checks the upper limit
                // first. With upnums 10 and downnums 3, nums 12 gets the first label, nums 2 the
                // second and nums 5 the third. A missing limit counts as 0, so any positive stock
                // is above it.
                entity.AppendLine(@"
if object_id('tempdb..#sub')<>0 drop table #sub
create table #sub
(
  clothingid varchar(50),
  styleid varchar(50),
  stylename varchar(50),
  colorid varchar(50),
  colorname varchar(50),
  sizeid int,
  nums int,
  upnums int,
  downnums int
)
insert into #sub (clothingid,styleid,stylename,colorid,colorname,sizeid,nums,upnums,downnums)
select max(c.clothingid)clothingid, e.styleid,max(e.s_name)s_name,d.colorid,max(d.colorname)colorname,f.showorder sizeid,SUM(isnull(b.k_num,0))nums,SUM(isnull(c.kc_up_nums,0))kc_up_nums,SUM(isnull(c.kc_dw_nums,0)) kc_dw_nums 
from b_depot a left join b_stock b  on a.id=b.depot_id
inner join  b_clothing c on b.clothing_id=c.id
inner join  #sty sty on sty.id=c.style_id
inner join #dpt dt on a.id=dt.id
left join b_color d on c.color_id=d.id
left join b_style e on c.style_id=e.id
left join b_size f on c.size_id=f.id
group by e.styleid,d.colorid,f.showorder

select ROW_NUMBER()over(order by styleid,colorid,sizeid)xuhao, *,case when upnums<nums then '超出'  when nums<downnums then '低于' else '正常'end states from #sub 
");
            }
            else
            {
                // The size pivot is built with dynamic SQL because the size columns are only known
                // at run time. QUOTENAME makes each sizeid a valid column name. The local #sub is
                // made outside EXEC, because a local temp table made inside EXEC is dropped when
                // EXEC returns; EXEC adds its size columns and fills it. In the main query, upnums
                // and downnums are summed over every stock row of
                // the style and colour, so each limit is counted once per depot and size that
                // holds stock.
                entity.AppendLine(@"
if object_id('tempdb..#main')<>0 drop table #main
select  e.styleid,max(e.s_name)stylename,d.colorid,max(d.colorname)colorname,SUM(isnull(b.k_num,0))nums,sum(isnull(c.kc_up_nums,0))upnums,sum(isnull(c.kc_dw_nums,0)) downnums 
into #main from b_depot a 
left join view_b_stock b  on a.id=b.depot_id
inner join  b_clothing c on b.clothing_id=c.id
inner join #sty sty on c.style_id =sty.id
inner join #dpt dp on a.id=dp.id
left join b_color d on c.color_id=d.id
left join b_style e on c.style_id=e.id
left join b_size f on c.size_id=f.id
group by e.styleid,d.colorid

if object_id('tempdb..#size')<>0 drop table #size
select e.styleid,d.colorid,f.sizeid,f.showorder,sum(b.k_num) znums into #size from b_depot a
left join view_b_stock b  on a.id=b.depot_id
inner join  b_clothing c on b.clothing_id=c.id
inner join #sty sty on c.style_id=sty.id
inner join #dpt dp on a.id=dp.id
left join b_style e on c.style_id=e.id
left join b_color d on c.color_id=d.id
left join b_size f on c.size_id=f.id
group by e.styleid,d.colorid,f.showorder,f.sizeid
order by f.showorder 

if object_id('tempdb..#sub')<>0 drop table #sub
select top 0 styleid,colorid into #sub from #size
Declare @sql varchar(8000)
Declare @size varchar(8000)
Declare @cols varchar(8000)
Select @size=isnull(@size+',','')+QUOTENAME(sizeid) from #size GROUP BY sizeid
Select @cols=isnull(@cols+',','')+QUOTENAME(sizeid)+' int' from #size GROUP BY sizeid
Set @sql='select * from (select styleid,colorid,sizeid,znums from #size) a PIVOT (SUM(znums) FOR sizeid IN  ('+@size+')) AS pvt'
if @size is not null
begin
EXEC ('alter table #sub add '+@cols)
EXEC ('insert into #sub(styleid,colorid,'+@size+') select styleid,colorid,'+@size+' from ('+@sql+') t ')
end


select  ROW_NUMBER()over(order by a.styleid)xuhao,*,case when upnums<nums then '超出'  when nums<downnums then '低于' else '正常'end states from #main a left join #sub b 
on a.styleid=b.styleid and a.colorid=b.colorid


select DISTINCT showorder,sizeid from #size order by showorder
");
            }
            // The query takes no parameters. Branch 1 yields one table. The other branch yields
            // two: the main rows, then the distinct sizes ordered by showorder for use as column
            // order. If no sizes are found, @size stays null, both EXECs are skipped and #sub
            // keeps only styleid and colorid.
            return entity.QueryDataSet(new { });
        }

        /// <summary>
        /// 验证接口
        /// </summary>
        public DataTable Validate(DbBase db, CloudParamEntity p)
        {
            // Builds the same #size totals as the pivoted branch of GetSeatStyCol: one row per
            // style, colour and size, with znums summed over the allowed depots. Because no isnull
            // is applied, znums is null when every matching k_num is null.
            SqlBuilderEntity entity = new SqlBuilderEntity(db);
            entity.AddPowerStyle(p);
            entity.AddPowerDepot(p);

            entity.AppendLine(@"
if object_id('tempdb..#size')<>0 drop table #size
select e.styleid,d.colorid,f.sizeid,f.showorder,sum(b.k_num) znums into #size from b_depot a
left join view_b_stock b  on a.id=b.depot_id
inner join  b_clothing c on b.clothing_id=c.id
inner join #sty sty on c.style_id=sty.id
inner join #dpt dp on a.id=dp.id
left join b_style e on c.style_id=e.id
left join b_color d on c.color_id=d.id
left join b_size f on c.size_id=f.id
group by e.styleid,d.colorid,f.showorder,f.sizeid
order by f.showorder 

select * from #size
");

            // Returns the #size rows as one table. The final select has no ORDER BY of its own, so
            // callers should not rely on row order.
            return entity.QueryTable(new { });
        }


    }
}
