/*
 * Groups confirmed VIP sales from a date range by depot into eight age bands (20 and under, 21–25,
 * 26–30, 31–35, 36–40, 41–45, 46–55, 56 and over), each with a sales sum, a count of distinct
 * members and the band's share of the grand total. GetMainTable runs this as one SQL batch that
 * fills temporary tables in sequence, copies the per-depot band figures into the table named by
 * temp, and returns one numbered row per depot. GetColums then totals those bands across all
 * depots, so it must run after GetMainTable has created that table, and on the same session if the
 * name is a local temporary table. Shares divide by the total over every depot, not by the depot's
 * own total, and are rounded to two places, so a band with 1500 out of a 6000 total shows 0.25.
 * Zero sums and shares are turned into nulls before the rows are returned. Each intermediate group
 * is one member in one depot, so a member who bought 300 in a depot at age 23 adds 300 to sums_21
 * and 1 to nums_21.
 */
using System.Data;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// VIP客单消费额年龄分布 数据访问类
    /// 功能：负责完成与 VIP客单消费额年龄分布 相关的一切SQL操作
    /// </summary>
    public class DAConSumption : BaseBusiness
    {
        /// <summary>
        /// 取主表数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray GetMainTable(DbBase db, CloudParamEntity p,string temp)
        {
            // Sets up the power depot and style tables, which are read below as #dpt and #sty.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Both power calls have to be added before the main SQL, because the batch joins #dpt
            // and #sty in two SELECT INTO statements. Only sales whose depot appears in #dpt are
            // counted in any band, in any member count or in the grand total used for the shares.
            s.AddPowerDepot( p );
            // A sale line whose clothing has no matching style row drops out, because the left
            // join to b_clothing is followed by an inner join on #sty that needs clo.style_id.
            s.AddPowerStyle(p );
            // {0} is the name of a table created by SELECT INTO, so it must not already exist.
            // GetColums later reads the per-depot band figures from that table.
            s.AppendLine(string.Format(
            @"
    
   if object_id('tempdb..#VipCustom')<>0 drop table #VipCustom;
   create table #VipCustom
   (
    depotid varchar(500),
	depotname varchar(30),
	sums_20 numeric(18,2),
	rate_20 numeric(18,2),
	nums_20  int,
   	sums_21 numeric(18,2),
	rate_21 numeric(18,2),
	nums_21  int,
	sums_26 numeric(18,2),
	rate_26 numeric(18,2),
	nums_26  int,
	sums_31 numeric(18,2),
	rate_31 numeric(18,2),
	nums_31  int,
	sums_36 numeric(18,2),
	rate_36 numeric(18,2),
	nums_36  int,
	sums_41 numeric(18,2),
	rate_41 numeric(18,2),
	nums_41  int,
	sums_46 numeric(18,2),
	rate_46 numeric(18,2),
	nums_46 int,
	sums_56 numeric(18,2),
	rate_56 numeric(18,2),
	nums_56 int,
   )

   if OBJECT_ID('tempdb..#Dpt_Total')<>0 drop table #Dpt_Total;
   select a.depot_id,  sum(b.nums*b.s_price) znums  
   into #Dpt_Total from u_retail( NOLOCK ) a 
   inner join u_retailsub( NOLOCK ) b on a.id=b.code
   left join b_clothing clo on b.clothing_id=clo.id
   inner join vip_user c on a.vipuser_id=c.id
   inner join #sty sty on sty.id=clo.style_id
   inner join #dpt dpt on dpt.id=a.depot_id
   where a.sure>0 and a.sure_date between @filter_begdate and @filter_enddate
   group by a.depot_id



   if OBJECT_ID('tempdb..#Dpt_sum')<>0 drop table #Dpt_sum;
   select a.depot_id,c.st_birthday,
   case  when  datediff(year,c.st_birthday,getdate())<=20 then isnull(sum(b.nums*b.s_price),0) end sums_20,
   case  when  datediff(year,c.st_birthday,getdate())<=20 then max(c.id) end nums_20,
   case  when  datediff(year,c.st_birthday,getdate()) between 21 and 25 then  isnull(sum(b.nums*b.s_price),0) end sums_21,
   case  when  datediff(year,c.st_birthday,getdate()) between 21 and 25 then max(c.id) end nums_21,
   case  when  datediff(year,c.st_birthday,getdate()) between 26 and 30 then sum(b.nums*b.s_price) end sums_26,
   case  when  datediff(year,c.st_birthday,getdate()) between 26 and 30 then max(c.id) end nums_26,
   case  when  datediff(year,c.st_birthday,getdate()) between 31 and 35 then  isnull(sum(b.nums*b.s_price),0) end sums_31,
   case  when  datediff(year,c.st_birthday,getdate()) between 31 and 35 then max(c.id) end nums_31,
   case  when  datediff(year,c.st_birthday,getdate()) between 36 and 40 then  isnull(sum(b.nums*b.s_price),0) end sums_36,
   case  when  datediff(year,c.st_birthday,getdate()) between 36 and 40 then max(c.id) end nums_36,
   case  when  datediff(year,c.st_birthday,getdate()) between 41 and 45 then  isnull(sum(b.nums*b.s_price),0) end sums_41,
   case  when  datediff(year,c.st_birthday,getdate()) between 41 and 45 then max(c.id) end nums_41,
   case  when  datediff(year,c.st_birthday,getdate()) between 46 and 55 then  isnull(sum(b.nums*b.s_price),0) end sums_46,
   case  when  datediff(year,c.st_birthday,getdate()) between 46 and 55 then max(c.id) end nums_46,
   case  when  datediff(year,c.st_birthday,getdate())>=56  then  isnull(sum(b.nums*b.s_price),0) end sums_56,
   case  when  datediff(year,c.st_birthday,getdate())>=56 then max(c.id) end nums_56
   into #Dpt_sum  from u_retail( NOLOCK ) a 
   inner join u_retailsub( NOLOCK ) b on a.id=b.code
   left join b_clothing clo on b.clothing_id=clo.id
   inner join vip_user c on a.vipuser_id=c.id 
   inner join #sty sty on sty.id=clo.style_id
   inner join #dpt dpt on dpt.id=a.depot_id
   where a.sure>0 and a.sure_date between @filter_begdate and @filter_enddate
   group by a.depot_id,c.st_birthday,c.id

    if OBJECT_ID('tempdb..#Dpt_count')<>0 drop table #Dpt_count;
	select depot_id,SUM(sums_20)sums_20,case when COUNT(distinct nums_20)=0 then null else COUNT(distinct nums_20) end nums_20,
	SUM(sums_21)sums_21,case when COUNT(distinct nums_21)=0 then null else COUNT(distinct nums_21) end nums_21,
	SUM(sums_26)sums_26,case when COUNT(distinct nums_26)=0 then null else COUNT(distinct nums_26) end nums_26,
	SUM(sums_31)sums_31,case when COUNT(distinct nums_31)=0 then null else COUNT(distinct nums_31) end nums_31,
	SUM(sums_36)sums_36,case when COUNT(distinct nums_36)=0 then null else COUNT(distinct nums_36) end nums_36,
	SUM(sums_41)sums_41,case when COUNT(distinct nums_41)=0 then null else COUNT(distinct nums_41) end nums_41,
	SUM(sums_46)sums_46,case when COUNT(distinct nums_46)=0 then null else COUNT(distinct nums_46) end nums_46,
	SUM(sums_56)sums_56,case when COUNT(distinct nums_56)=0 then null else COUNT(distinct nums_56) end nums_56
	into #Dpt_count from #Dpt_sum  
	group by depot_id

    select *into {0} from #Dpt_count;

	if OBJECT_ID('tempdb..#sum')<>0 drop table #sum;
   	select isnull(sum(sums_20),0)+isnull(sum(sums_21),0)+isnull(sum(sums_26),0)+isnull(sum(sums_31),0)+isnull(sum(sums_36),0)+isnull(sum(sums_41),0)+isnull(sum(sums_46),0)+isnull(sum(sums_56),0) znums into #sum from #Dpt_count
 
    if OBJECT_ID('tempdb..#Dpt_rate')<>0 drop table #Dpt_rate;
	select b.depot_id, 
	round(isnull(sums_20,0)/CAST(a.znums as decimal(18,2)),2) rate_20,
	round(CAST(isnull(sums_21,0) as decimal(18,2))/CAST(a.znums as decimal(18,2)),2) rate_21,
	round(CAST(isnull(sums_26,0) as decimal(18,2))/CAST(a.znums as decimal(18,2)),2) rate_26,
	round(CAST(isnull(sums_31,0) as decimal(18,2))/CAST(a.znums as decimal(18,2)),2) rate_31,
	round(CAST(isnull(sums_36,0) as decimal(18,2))/CAST(a.znums as decimal(18,2)),2) rate_36,
	round(CAST(isnull(sums_41,0) as decimal(18,2))/CAST(a.znums as decimal(18,2)),2) rate_41,
	round(CAST(isnull(sums_46,0) as decimal(18,2))/CAST(a.znums as decimal(18,2)),2) rate_46,
	round(CAST(isnull(sums_56,0) as decimal(18,2))/CAST(a.znums as decimal(18,2)),2) rate_56
    into #Dpt_rate from #sum a
	, #Dpt_count b 


	insert into #VipCustom (depotid,depotname,sums_20,nums_20,rate_20,sums_21,nums_21,rate_21,sums_26,nums_26,rate_26,sums_31,nums_31,rate_31,sums_36,nums_36,rate_36,sums_41,nums_41,rate_41,sums_46,nums_46,rate_46,sums_56,nums_56,rate_56)
	select  c.depotid,c.s_name, 
    case when isnull(sums_20,0)=0 then null else sums_20 end,nums_20,case when isnull(rate_20,0)=0 then null else rate_20 end ,
	case when isnull(sums_21,0)=0 then null else sums_21 end,nums_21,case when isnull(rate_21,0)=0 then null else rate_21 end,
	case when isnull(sums_26,0)=0 then null else sums_26 end,nums_26,case when isnull(rate_26,0)=0 then null else rate_26 end,
	case when isnull(sums_31,0)=0 then null else sums_31 end,nums_31,case when isnull(rate_31,0)=0 then null else rate_31 end,
	case when isnull(sums_36,0)=0 then null else sums_36 end,nums_36,case when isnull(rate_36,0)=0 then null else rate_36 end,
	case when isnull(sums_41,0)=0 then null else sums_41 end,nums_41,case when isnull(rate_41,0)=0 then null else rate_41 end,
	case when isnull(sums_46,0)=0 then null else sums_46 end,nums_46,case when isnull(rate_46,0)=0 then null else rate_46 end,
	case when isnull(sums_56,0)=0 then null else sums_56 end,nums_56,case when isnull(rate_56,0)=0 then null else rate_56 end from #Dpt_count a
	inner join #Dpt_rate b on a.depot_id=b.depot_id
	left join b_depot c on a.depot_id=c.id

select row_number()over(order by depotid)xuhao, *  from #VipCustom
" ,temp));

            // Bands are based on whole-year datediff to the current date, which counts
            // calendar-year boundaries and ignores the exact birthday. Someone born in December of
            // last year counts as 1.
            return s.Query( new
                {
                    filter_begdate = p.Get("filter_begdate").Value,
                    filter_enddate = p.Get("filter_enddate").Value
                } );
        }



     /// <summary>
     /// 查表各区间消费总金额
     /// </summary>
     /// <param name="db"></param>
     /// <param name="temp"></param>
     /// <returns></returns>
        public System.Data.DataTable GetColums(DbBase db,string temp)
        {
         
            // Returns the band totals across all depots from the table written by GetMainTable,
            // plus a grand total. Null bands count as 0.
            string sql = string.Format("select  isnull(sum(sums_20),0) sums_20,isnull(sum(sums_21),0)sums_21,isnull(sum(sums_26),0)sums_26,isnull(sum(sums_31),0)sums_31,isnull(sum(sums_36),0)sums_36\r\n    , isnull(sum(sums_41),0)sums_41, isnull(sum(sums_46),0) sums_46, isnull(sum(sums_56),0) sums_56, \r\n    isnull(sum(sums_20),0)+isnull(sum(sums_21),0)+isnull(sum(sums_26),0)+isnull(sum(sums_31),0)+isnull(sum(sums_36),0)+isnull(sum(sums_41),0)+isnull(sum(sums_46),0)+isnull(sum(sums_56),0) total from {0}", temp);
     
            // The table name is formatted into the text because a SQL parameter cannot stand for a
            // table name, so no parameters are sent. An aggregate with no GROUP BY returns exactly
            // one row. An empty table therefore still gives one row, with every band 0 and total
            // 0. If only sums_21 is 1200 and sums_36 is 800, total is 2000.
            return db.QueryTable(sql, new {});
        }
        

    }
}
