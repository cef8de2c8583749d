/*
 * Gathers, for a date range, one row per confirmed document across nine document types, each with
 * a piece or box count. GetSeatStyCol fills the session temp table #temp through nine inserts,
 * each labelled by a fixed plantc text. It then copies the rows, numbered per type, into the table
 * named by @@temptable, with everything run in one Execute call. The caller reads the rows through
 * the returned s.TableName.
 */
using System.Linq;
using Cloud.Public.Entity;
using Cloud.Public;

namespace RENVAREX.ReportScannums.DataAccess
{
    /// <summary>
    /// 当天单据统计 数据访问类
    /// 功能：负责完成与 当天单据统计 相关的一切SQL操作
    /// </summary>
    public class DAscaningsum : BaseBusiness
    {
        /// <summary>
        /// 取主表数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string GetSeatStyCol(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            string dtype = p.Get("filter_dtype").Value;

            // Every insert matches sure_date cut to yyyy-mm-dd text by style 126, so the range
            // covers whole days inclusively; a document confirmed in the last minute of the end
            // day still counts. Left joins with isnull give 0 for documents without detail rows.
            // The 发货单 insert uses an inner join to u_tmbox, so sells without boxes are left out.
            // The 退货收货单 insert groups by the full sure_date and keeps its time of day. In the
            // final copy, ice numbers rows within each plantc by sure_date, newest first.
            s.AppendLine(string.Format(@"
if OBJECT_ID('tempdb..#temp')<>0 drop table #temp
create table #temp
(
  code varchar(50),
  sure_date datetime,
  plantc varchar(30),
  nums int,
  sure_name varchar(30)
)
insert into #temp(code,sure_date,plantc,nums,sure_name)
select  a.code,convert(varchar(10),a.sure_date,126) sure_date,'次品退厂单' as plantc,isnull(SUM(nums),0) as nums,a.sure_name
from  u_outdepot a left join u_outdepotsub b on a.id=b.code 
where a.sure>0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate
group by a.code ,convert(varchar(10),a.sure_date,126) ,a.sure_name,a.sure 


 insert into #temp(code,sure_date,plantc,nums,sure_name)
select a.code, convert(varchar(10),a.sure_date,126) sure_date, '捡货单' as plantc, isnull(SUM(b.box_nums),0) as nums, a.sure_name
from u_sell a left join u_sellpick b on a.id = b.code
where  a.sure > 0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate
group by a.code, convert(varchar(10),a.sure_date,126), sure_name


insert into #temp(code,sure_date,plantc,nums,sure_name)
select a.code ,convert(varchar(10),a.sure_date,126) sure_date,'合并捡货' as plantc,isnull(SUM(b.box_nums),0) as nums,a.sure_name
 from u_selljh a left join u_sellpick b ON a.id = b.code
 where a.sure > 0  and convert(varchar(10),a.sure_date,126) between @begdate and @enddate
group by a.code,convert(varchar(10),a.sure_date,126),sure_name 

insert into #temp(code,sure_date,plantc,nums,sure_name)
select a.code,convert(varchar(10),a.sure_date,126) sure_date,'调拨发货' as plantc,isnull(SUM(nums),0) as nums,a.sure_name
from u_move a left join u_movesub b on a.id = b.code
where a.sure > 0  and convert(varchar(10),a.sure_date,126) between @begdate and @enddate
group by a.code ,convert(varchar(10),a.sure_date,126) ,a.sure_name


 insert into #temp(code,sure_date,plantc,nums,sure_name)
select a.code,convert(varchar(10),a.sure_date,126) sure_date,'调拨收货' as plantc,isnull(SUM(b.d_nums),0) as nums,a.sure_name
from u_move a left join u_tmtake b on a.id = b.code
where a.sure>0 and a.getchk_sure>0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate
group by a.code ,convert(varchar(10),a.sure_date,126),a.sure_name

insert into #temp(code,sure_date,plantc,nums,sure_name)
select a.code,sure_date,'退货收货单' as plantc,isnull(sum(b.d_nums),0) as nums,sure_name
 from u_outindent a left join u_tmtake b on b.code = a.id
where a.sure > 0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate
group by a.code,sure_date,sure_name


insert into #temp(code,sure_date,plantc,nums,sure_name)
 select a.code,convert(varchar(10),a.sure_date,126) sure_date,'盘点单'as plantc,isnull(sum(b.nums),0)as nums,sure_name
from u_inventory a left join u_inventorysub  b 
on a.id=b.code
where sure>0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate
group by a.code,sure_date,sure_name

  insert into #temp(code,sure_date,plantc,nums,sure_name)
 select a.code,convert(varchar(10),a.sure_date,126) sure_date,'发货单' as plantc,isnull(sum(c.nums),0) nums,a.sure_name
  from u_sell a inner join u_tmbox b on a.id = b.cz_id
  left join u_tmboxsub c on b.id = c.code
where a.sure > 0 and convert(varchar(10),a.sure_date,126)  between @begdate and @enddate
  group by a.code ,convert(varchar(10),a.sure_date,126) ,a.sure_name


insert into #temp(code,sure_date,plantc,nums,sure_name)
select a.bill as code,convert(varchar(10),a.sure_date,126) sure_date,'入库单' as plantc,isnull(sum(b.nums),0) nums,a.sure_name
from  u_tmbox a left join u_tmboxsub b on a.id = b.code
where a.sure > 0
and convert(varchar(10),a.sure_date,126)  between @begdate and @enddate
group by a.bill,convert(varchar(10),a.sure_date,126),a.sure_name

select ROW_number()over(partition by plantc order by sure_date desc) ice,* into @@temptable from #temp;
"));
            // Only begdate and enddate are bound. Both are compared as text against yyyy-mm-dd
            // dates, so they must use that same form to compare correctly.
            s.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,

            });
            // Returns the table name rather than rows. The data exist only once the Execute call
            // above has run.
            return s.TableName;

        }
    }
}
