/*
 * Builds a gross-margin report with SQL Server batches. GetMonth splits the filter_begdate to
 * filter_enddate range into one interval per calendar month and returns those rows. GetMaolv reads
 * the same begdate, enddate and months columns from its month argument. For each depot, subject
 * and month it sums u_certsub amounts, then derives totals and percentage columns and returns
 * builder.TableName as the result table.
 */
using System;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 毛利率统计查询数据层
    /// </summary>
    public class DAMaolilv : BaseBusiness
    {
        /// <summary>
        /// 获取时间区间
        /// </summary>
        /// <param name="db">数据库操作类实例</param>
        /// <param name="param">查询参数实体</param>
        /// <param name="tablename">临时表名</param>
        /// <returns>按月拆分的时间区间</returns>
        public DbArray GetMonth(DbReport db, CloudParamEntity param, string tablename)
        {
            // The temp table name is spliced into the SQL text, while the two dates are passed as
            // the parameters @begdater and @enddater.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // @months counts month boundaries crossed, and the loop runs @months + 1 times, from
            // @t = 0 to @months. Example: a range from the 15th of one month to the 10th of the
            // month two later gives @months = 2 and three rows. The rows are the 15th to that
            // month's end, the whole middle month, and the 1st to the 10th. When @months = 0 the
            // single row keeps both original dates. If the end precedes the start, @months is
            // negative and no rows are inserted. Month ends are the next month's first instant
            // minus 3 ms, the last DATETIME tick, so BETWEEN filters stay inclusive.
            builder.Append($@"
SET DATEFIRST 1
;
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
  , @months INT = 0
  , @t INT = 0
;
SELECT
    @months = datediff(MONTH, @begdate, @enddate)
;
IF OBJECT_ID('tempdb..{tablename}') <> 0
    DROP TABLE {tablename}
    ;
CREATE TABLE {tablename}
(
    id BIGINT IDENTITY
  , begdate DATETIME
  , enddate DATETIME
  , months varchar(20)
)
;
WHILE (@t <= @months)
    BEGIN
        IF (@t = 0)
            BEGIN
                INSERT INTO {tablename}
                (
                    begdate
                  , enddate
                  , months
                )
                VALUES
                (@begdate, CASE WHEN @months = 0 THEN @enddate ELSE DATEADD(ms,-3,DATEADD(mm, DATEDIFF(m,0,@begdate)+1, 0)) END,convert(varchar(7),@begdate,120))
                ;
            END
            ;
        ELSE IF (@t <= @months - 1)
                 BEGIN
                     INSERT INTO {tablename}
                     (
                         begdate
                       , enddate
                       , months
                     )
                     VALUES
                     (DATEADD(mm, DATEDIFF(mm,0,DATEADD(MONTH,@t,@begdate)), 0), DATEADD(ms,-3,DATEADD(mm, DATEDIFF(m,0,DATEADD(MONTH,@t,@begdate))+1, 0)),convert(varchar(7),DATEADD(mm, DATEDIFF(mm,0,DATEADD(MONTH,@t,@begdate)), 0),120))
                     ;
                 END
                 ;
        ELSE
                 BEGIN
                     INSERT INTO {tablename}
                     (
                         begdate
                       , enddate
                       , months
                     )
                     VALUES
                     (DATEADD(mm, DATEDIFF(mm,0,@enddate), 0),@enddate,convert(varchar(7),@enddate,120))
                     ;
                 END
                 ;
        SET @t = @t + 1
        ;
    END
    ;
SELECT
    *
FROM {tablename}
ORDER BY id
;
");
            // Returns every interval row ordered by id. Because of IDENTITY, that is the insertion
            // order, oldest month first.
            return builder.Query(new
            {
                begdater = param.Get("filter_begdate").Value,
                enddater = param.Get("filter_enddate").Value
            });
        }

        /// <summary>
        /// 获取计算结果
        ///  注意：调用之前，该方法必须知道#dpt的表
        /// </summary>
        /// <param name="db">数据库操作类实例</param>
        /// <param name="obj">费用科目列表</param>
        /// <param name="month">月份区间列表</param>
        /// <param name="p">查询参数实体</param>
        /// <returns>临时表名</returns>
        public string GetMaolv(DbReport db, DbArray obj, DbArray month, CloudParamEntity p)
        {
            // One builder accumulates every statement below, and the whole batch runs in the
            // single Execute call at the end.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AddPowerDepot(p);

            // Each #Main row fills only one amount column. Taking max(isnull(x,0)) per depot and
            // month collapses those rows into one, with 0 for columns that had no row. If two obj
            // entries share a fieldname, the larger value is kept rather than the two being added.
            var mergedFields = $@" max(isnull(spsums,0))spsums,max(isnull(elsesums,0))elsesums,max(isnull(zzs,0))zzs,max(isnull(jss,0))jss,max(isnull(jyf,0))jyf,max(isnull(dfjyf,0))dfjyf,max(isnull(sds,0))sds,max(isnull(yhs,0))yhs,max(isnull(ppdk,0))ppdk,
            max(isnull(djf,0))djf,max(isnull(zxf,0))zxf,max(isnull(clf,0))clf,max(isnull(yf,0))yf,max(isnull(scfy,0))scfy,max(isnull(hdf,0))hdf,max(isnull(dptysum,0))dptysum,max(isnull(dptysb,0))dptysb,max(isnull(dptwl,0))dptwl,max(isnull(dptzf,0))dptzf,max(isnull(scbzj,0))scbzj,max(isnull(ppbzj,0))ppbzj,max(isnull(hpyj,0))hpyj,max(isnull(htbzj,0))htbzj ";//合并的字段
            // The four derived totals are included, so the final output shows null instead of 0
            // for them too.
            var zeroToNullFields = $@"case when spsums=0 then null else spsums  end spsums,
case when elsesums=0 then null else elsesums end elsesums,case when zzs=0 then null else  zzs end zzs,
case when jss=0 then null else jss end jss,case when jyf=0 then null else jyf end jyf,
case when dfjyf=0 then null else dfjyf end dfjyf,case when sds=0 then null else sds end sds,
case when yhs=0 then null else yhs end yhs,case when ppdk=0 then null else ppdk  end ppdk,
case when djf=0 then null else djf end djf,case when zxf=0 then null else zxf  end zxf,
case when clf=0 then null else clf end clf,case when yf=0 then null else yf end yf,
case when scfy=0 then null else scfy end scfy,case when hdf=0 then null else hdf  end hdf,
case when dptysum=0 then null else dptysum end dptysum,case when dptysb=0 then null else dptysb end dptysb,
case when dptwl=0 then null else dptwl end dptwl,case when dptzf=0 then null else dptzf end dptzf,
case when scbzj=0 then null else scbzj end scbzj,case when ppbzj=0 then null else ppbzj end ppbzj,
case when hpyj=0 then null else hpyj end hpyj,case when htbzj=0 then null else htbzj end htbzj,
case when zspums=0 then null else zspums end zspums,case when othersums=0 then null else othersums end othersums,
case when zsfums=0 then null else zsfums end zsfums,case when zzcums=0 then null else zzcums end zzcums ";//分别除0
            // st_year receives the 'yyyy-MM' months value of each interval, not a year.
            builder.AppendLine($@"
if object_id('tempdb..#Main')<>0 drop table #Main;
create table #Main
(
  depot_id bigint,
  st_km_name varchar(30),
  st_year varchar(30),
  spsums numeric(18,2),
  elsesums numeric(18,2),
  zzs numeric(18,2),
  jss numeric(18,2),
  jyf numeric(18,2),
  dfjyf numeric(18,2),
  sds numeric(18,2),
  yhs numeric(18,2),
  ppdk numeric(18,2),
  djf numeric(18,2),
  zxf numeric(18,2),
  clf numeric(18,2),
  yf numeric(18,2),
  scfy numeric(18,2),
  hdf numeric(18,2),
  dptysum numeric(18,2),
  dptysb numeric(18,2),
  dptwl numeric(18,2),
  dptzf numeric(18,2),
  scbzj numeric(18,2),
  ppbzj numeric(18,2),
  hpyj numeric(18,2),
  htbzj numeric(18,2),
)
");
            // The number of inserts is obj.Count × month.Count. Each obj entry supplies fieldname,
            // the #Main column to fill, and colums, the st_km_name to match.
            foreach (var item in obj)
            {
                foreach (var item2 in month)
                {
                    // Because of the group by, a depot gets a row only if it has certificates for
                    // that subject in that interval. The interval bounds are compared inclusively
                    // on sure_date.
                    builder.AppendLine($@"
insert into #Main(depot_id,st_km_name,st_year,{item.GetValue("fieldname")})
select t.id,b.st_km_name, '{item2.GetValue("months")}' ,isnull(SUM(b.yssums),0) {item.GetValue("fieldname")}
from u_certdpt a 
left join u_certsub b on a.id=b.code
inner join #dpt t on a.depot_id=t.id
where a.sure_date between '{item2.GetValue("begdate")}' and '{item2.GetValue("enddate")}' and b.st_km_name='{item.GetValue("colums")}'
group by t.id,b.st_km_name
");
                }
            }
            // The totals add already null-free columns, so they are never null. zzcums includes
            // every term of zsfums plus the remaining expense columns, while othersums is kept
            // separate from zzcums.
            builder.AppendLine($@"
if object_id('tempdb..#Main_group')<>0 drop table #Main_group
select  depot_id,st_year,{mergedFields} into #Main_group from #Main  group by depot_id,st_year


if object_id('tempdb..#Main_Sum')<>0 drop table #Main_Sum
select  spsums+elsesums zspums,zzs+jss+jyf+dfjyf+sds+yhs zsfums,zzs+jss+jyf+dfjyf+sds+yhs+ppdk+djf+zxf+clf+yf+scfy+hdf+dptysum+dptysb+dptwl+dptzf zzcums,scbzj+ppbzj+hpyj+htbzj othersums ,* 
into  #Main_Sum from   #main_group 
");
            // The alternative output is chosen by comparing filter_group to the literal "含占总比".
            // Any other value, including none, takes the else branch.
            if (p.Get("filter_group").Value == "含占总比")
            {
                // Each ratio is part / total × 100, formatted by str(…,10,2) and suffixed with
                // '%'. A zero or null total yields null for the whole string. Example: zspums 1000
                // and zzcums 800 give cysums 200 and cymlv '     20.00%'. Revenue parts divide by
                // zspums; expense parts divide by zzcums.
                builder.AppendLine($@"
select row_number()over(order by depot_id,st_year)xuhao,b.s_name depotname,zspums-zzcums cysums,str((case when isnull(zspums,0)=0 then null else  (Convert( decimal(18,2) , zspums-zzcums) / Convert( decimal(18,2),zspums))end)*100,10,2) +'%' cymlv, str((case when isnull(zspums,0)=0 then null else  (Convert( decimal(18,2) , spsums) / Convert( decimal(18,2),zspums))end)*100,10,2) +'%'spsumslv , --结算占比
       str((case when isnull(zspums,0)=0 then null else  (Convert( decimal(18,2) , elsesums) / Convert( decimal(18,2),zspums))end)*100,10,2) +'%'elsesumslv , --其他占比
	   str((case when isnull(zzcums,0)=0 then null else   (Convert( decimal(18,2) , zsfums) / Convert( decimal(18,2),zzcums))end)*100,10,2) +'%' zsfumslv, --税费占占比
	   str((case when isnull(zzcums,0)=0 then null else   (Convert( decimal(18,2) , ppdk) / Convert( decimal(18,2),zzcums))end)*100,10,2) +'%' ppdklv, --品牌货款占比
	   str((case when isnull(zzcums,0)=0 then null else   (Convert( decimal(18,2) , djf) / Convert( decimal(18,2),zzcums))end)*100,10,2) +'%' djflv, --道具费占比
	   str((case when isnull(zzcums,0)=0 then null else   (Convert( decimal(18,2) , zxf) / Convert( decimal(18,2),zzcums))end)*100,10,2) +'%' zxflv, --装修费占比
	   str((case when isnull(zzcums,0)=0 then null else   (Convert( decimal(18,2) , clf) / Convert( decimal(18,2),zzcums))end)*100,10,2) +'%' clflv, --差旅费占比
	   str((case when isnull(zzcums,0)=0 then null else   (Convert( decimal(18,2) , yf) / Convert( decimal(18,2),zzcums))end)*100,10,2) +'%' yflv, --运费占比
	   str((case when isnull(zzcums,0)=0 then null else   (Convert( decimal(18,2) , scfy) / Convert( decimal(18,2),zzcums))end)*100,10,2) +'%'scfylv , --商场费用占比
	   str((case when isnull(zzcums,0)=0 then null else   (Convert( decimal(18,2) , hdf) / Convert( decimal(18,2),zzcums))end)*100,10,2) +'%' hdflv, --活动费占比
	   str((case when isnull(zzcums,0)=0 then null else   (Convert( decimal(18,2) , dptysum) / Convert( decimal(18,2),zzcums))end)*100,10,2) +'%' dptysumlv , --店铺人员工资占比
	   str((case when isnull(zzcums,0)=0 then null else   (Convert( decimal(18,2) , dptysb) / Convert( decimal(18,2),zzcums))end)*100,10,2) +'%' dptysblv , --店铺人员社保占比
	   str((case when isnull(zzcums,0)=0 then null else   (Convert( decimal(18,2) , dptwl) / Convert( decimal(18,2),zzcums))end)*100,10,2) +'%' dptwllv, --店铺物料占比
	   str((case when isnull(zzcums,0)=0 then null else   (Convert( decimal(18,2) , dptzf) / Convert( decimal(18,2),zzcums))end)*100,10,2) +'%' dptzflv, --店铺杂费占比
	   a.st_year,{zeroToNullFields}
INTO @@temptable from #Main_Sum  a left join b_depot b on a.depot_id=b.id
");
            }
            else
            {
                // This branch keeps only the margin amount and margin rate plus the raw columns.
                // xuhao numbers rows by depot then month. The left join leaves depotname null for
                // depots missing from b_depot.
                builder.AppendLine($@"
select row_number()over(order by depot_id,st_year)xuhao, zspums-zzcums cysums,str((case when isnull(zspums,0)=0 then null else  (Convert( decimal(18,2) , zspums-zzcums) / Convert( decimal(18,2),zspums))end)*100,10,2) +'%' cymlv, b.s_name depotname ,a.st_year,{zeroToNullFields}INTO @@temptable from #Main_Sum a left join b_depot b on a.depot_id=b.id
");
            }
            // No parameters are bound, since every value in this batch was interpolated into the
            // text.
            builder.Execute(new
            {
            });
            // The caller reads the report from this table name.
            return builder.TableName;
        }
    }
}
