/*
 * Builds and runs a T-SQL batch that totals retail sales (receipts whose sure flag is at least 1)
 * by the employee names on each receipt, and returns the name of the table holding the result.
 * Querybycodeemp reads store settings, adds style and depot scope to the builder, then appends one
 * of two scripts. The two scripts differ only in how the start of the date range is set. The
 * script passes data through a chain of temp tables: names per receipt, totals per receipt, totals
 * split by line state, their join, per-name totals, and finally numbered rows with share
 * percentages.
 */
using System;
using System.Linq;
using System.Text;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DASaleStatisticsReport
    {
        /// <summary>
        /// depot_id is pasted verbatim right after `isnull(r.sure,0)&gt;=1` in every WHERE clause,
        /// so it must be empty or a complete condition that starts with AND. param must carry
        /// filter_begdate and filter_enddate, because their values are read without a null check on
        /// the entry itself.
        /// </summary>
        public string Querybycodeemp(DbReport db, string depot_id, CloudParamEntity param)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Settings are looked up by param.Depot_Id, not by the depot_id text. The JSON in the
            // "paramjson" field becomes a DbObject, and its P1021 value later picks the script
            // branch.
            DbObject pa = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));

            // Scope is added to the builder before any script is appended. The scripts join #sty
            // but never create it, so that table must already exist in the batch when the appended
            // text runs.
            sql.AddPowerStyle(param);
            sql.AddPowerDepot(param);

            // The two dates are spliced into the SQL as quoted literals, not passed as parameters,
            // so their text must be something SQL Server can convert to datetime.
            string begdate = param.Get("filter_begdate").Value;
            string enddate = param.Get("filter_enddate").Value;
            // Doubling each single quote keeps the value inside one SQL literal. A null date stays
            // null and interpolates as nothing, so the SQL gets an empty literal ''.
            if (begdate != null) begdate = begdate.Replace("'", "''");
            if (enddate != null) enddate = enddate.Replace("'", "''");

            // The narrowed window applies only when P1021 is positive and the user is
            // EnumUserType.Normal. Every other combination, including P1021 of zero or less, uses
            // the full range from filter_begdate in the else branch.
            if (pa.GetInt32("P1021") > 0 && param.UserType == EnumUserType.Normal)
            {
                // @begdate is the later of filter_begdate and enddate minus (P1021 + 1) days. For
                // example, with P1021 = 7 and enddate on day D, the candidate is D-8. A begdate
                // ten days before D gives a positive DATEDIFF, so @begdate becomes D-8. A begdate
                // three days before D gives a negative DATEDIFF, so begdate is kept. The candidate
                // keeps enddate's time of day. Every later query in this script filters sure_date
                // between @begdate and enddate.
                string str = $@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{begdate}' ,DATEADD(DAY,-{pa.GetInt32("P1021") + 1},'{enddate}'))<0 then '{begdate}' else  DATEADD(DAY,-{pa.GetInt32("P1021") + 1},'{enddate}') end


		--declare @filter_begdate datetime ,@filter_enddate datetime ,@userid varchar(4)
		--set @filter_begdate='2019-07-01 00:00:00.000'
		--set @filter_enddate='2019-07-19 23:59:59.998'
		--set @userid='1001'

		--if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
		--CREATE TABLE #dpt
		--(
		--	   id bigint
		--)
		--INSERT INTO #dpt( id )
		--EXEC TC_PROC_GetPower @Userid, 'DPT'


		--if object_id('tempdb.dbo.#sty')<>0 drop table #sty;
		--CREATE TABLE #sty
		--(
		--	   id bigint
		--)
		--INSERT INTO #sty( id )
		--EXEC TC_PROC_GetPower @Userid, 'sty'

	    --按单营业员隔开
		iF OBJECT_ID('tempdb.dbo.#empretailname') <> 0
		DROP TABLE #empretailname;	

		SELECT B.id as retail_id,
               LEFT(name, LEN(name) - 1) AS name
			   into #empretailname
        FROM
        (
            SELECT id,
                   (
                       SELECT name + ','
                       FROM
                       (
                           SELECT r.id,
                                  c.name
                           FROM u_retail ( NOLOCK ) r
                               INNER JOIN dbo.u_retailemp ( NOLOCK ) B
                                   ON r.id = B.code
                               INNER JOIN dbo.b_employe  ( NOLOCK ) c
                                   ON B.emp_id = c.id
                          where   isnull(r.sure,0)>=1 {depot_id} and r.sure_date between @begdate AND '{enddate}'
                       ) C
                       WHERE C.id = a.id
                       FOR XML PATH('')
                   ) AS name
            FROM
            (
                SELECT r.id,
                       c.name
                FROM u_retail ( NOLOCK ) r
                    INNER JOIN dbo.u_retailemp ( NOLOCK ) B
                        ON r.id = B.code
                    INNER JOIN dbo.b_employe ( NOLOCK ) c
                        ON B.emp_id = c.id
					      where   isnull(r.sure,0)>=1 {depot_id} and r.sure_date between @begdate AND '{enddate}'
            ) A
            GROUP BY id
        ) B

      IF OBJECT_ID('tempdb.dbo.#empretailsum') <> 0
	   DROP TABLE #empretailsum;
	   select 	
	   r.id as retail_id,
	   sum(a.nums) as nums,
	   sum(a.nums*a.j_price) as jsnums,
	   sum(a.nums*a.x_price) as xsnums,
	   sum(a.nums*a.s_price) as ssnums,
	   sum(a.nums*a.fcalcprice) as fsnums
	   into #empretailsum
	   from  u_retailsub ( NOLOCK ) a 
	   inner join u_retail ( NOLOCK )r on a.code=r.id 
	   inner join b_clothing ( NOLOCK )c on a.clothing_id=c.id
	   inner join  #sty sty on c.style_id=sty.id
        where   isnull(r.sure,0)>=1   {depot_id} and r.sure_date between @begdate AND '{enddate}'
	   group by r.id 

      IF OBJECT_ID('tempdb.dbo.#empretailsum2') <> 0
	   DROP TABLE #empretailsum2;
	   select  
	   retail_id,
	   sum(xsnums) as xsnums,
	   sum(xsjsnums) as xsjsnums,
	   sum(xsfcnums) as xsfcnums,
	   sum(zsnums) as zsnums,
	   sum(zsxjnums) as zsxjnums,
	   sum(zsjsnums) as zsjsnums,
	   sum(thnums) as thnums,
	   sum(thjsnums) as thjsnums,
	   sum(thfcnums) as thfcnums
	   into #empretailsum2
	   from (
	   select 	
	   r.id as retail_id,
       (case when a.states=0 then sum(a.nums) end) as xsnums,
	   (case when a.states=0 then sum(a.nums*a.s_price) end) as xsjsnums,
	   (case when a.states=0 then sum(a.nums*a.fcalcprice) end) as xsfcnums,
       (case when a.states=-1 then sum(a.nums) end) as zsnums,
	   (case when a.states=-1 then sum(a.nums*a.x_price) end) as zsxjnums,
	   (case when a.states=-1 then sum(a.nums*a.s_price) end) as zsjsnums,
	   (case when a.states=-2 or a.states=-3 then sum(a.nums) end) as thnums,
	   (case when a.states=-2 or a.states=-3 then sum(a.nums*a.s_price) end) as thjsnums,
	   (case when a.states=-2 or a.states=-3 then sum(a.nums*a.fcalcprice) end) as thfcnums
	   from  u_retailsub ( NOLOCK )a 
	   inner join u_retail ( NOLOCK )r on a.code=r.id 
	   inner join b_clothing ( NOLOCK )c on a.clothing_id=c.id
	   inner join  #sty sty on c.style_id=sty.id
        where   isnull(r.sure,0)>=1   {depot_id} and r.sure_date between @begdate AND '{enddate}'
	   group by r.id ,a.states
	   )aa
	   group by aa.retail_id
		
     IF OBJECT_ID('tempdb.dbo.#empretailsumhz') <> 0
	 DROP TABLE #empretailsumhz;
	 select 
	 name as retailemp,
	 a.retail_id,
	 a.nums,a.jsnums,a.xsnums as retailxsnums,a.ssnums as retailssnums,a.fsnums as retailfssnums,
	 (select sum(jsnums) from #empretailsum ) as hzjsnums,
	 (select sum(xsnums) from #empretailsum ) as hzxsnums,
	 (select sum(ssnums) from #empretailsum ) as hzssnums,
	 (select sum(fsnums) from #empretailsum ) as hzfsnums,
	 b.xsnums,
	 b.xsjsnums,b.xsfcnums,b.zsnums,b.zsxjnums,b.zsjsnums,b.thnums,b.thjsnums,b.thfcnums
	 into #empretailsumhz
	 from #empretailsum a 
	 inner join  #empretailsum2 b on a.retail_id=b.retail_id	
	 left join #empretailname c on a.retail_id=c.retail_id

	 IF OBJECT_ID('tempdb.dbo.#empretailsumhzsub') <> 0
	 DROP TABLE #empretailsumhzsub;
	 select 
	 retailemp,
	 COUNT(DISTINCT retail_id) xscnt,
	 sum(nums)  as retailnums,
	 sum(jsnums)  as retailjsnums,
	 sum(retailxsnums)  as retailxsnums,
	 sum(retailssnums)  as retailssnums,
	 sum(retailfssnums)  as retailfssnums,
	 sum(retailxsnums)-sum(retailssnums) as retailysnums,
	 sum(zsxjnums) as zsxjnums
	 into #empretailsumhzsub
	 from #empretailsumhz
	 group by retailemp
	 order by retailemp

	 select 
	 ROW_NUMBER()OVER(ORDER BY retailemp) AS xuhao, 
	 retailemp,
	 xscnt,retailnums,retailjsnums,retailxsnums,retailssnums,retailfssnums,retailysnums,zsxjnums,
	 hzretailssnums,
	 STR((retailssnums/ NULLIF(hzretailssnums, 0)) * 100, 6, 2) + '%' AS jssp,
	 hzretailfssnums,
	 STR((retailfssnums/ NULLIF(hzretailfssnums, 0)) * 100, 6, 2) + '%' AS fjssp
	 INTO @@temptable
	 from (
	 select retailemp, xscnt,retailnums,retailjsnums,retailxsnums,retailssnums,retailfssnums,retailysnums,zsxjnums,
	 (select sum(retailssnums) from #empretailsumhzsub) hzretailssnums,
	 (select sum(retailfssnums) from #empretailsumhzsub) hzretailfssnums
	 from #empretailsumhzsub) aa  ;";

                // The script is appended after whatever the scope calls already put in the
                // builder, so the temp tables those calls created are visible to it.
                sql.Sql.AppendLine(str);
            }
            else
            {
                // The tables are built in this order. #empretailname joins each receipt's employee
                // names with FOR XML PATH and strips the trailing comma with LEFT(LEN-1).
                // #empretailsum holds the quantity and the quantity times each price column per
                // receipt. #empretailsum2 first groups by receipt and state, leaving NULL in
                // columns for other states, then sums per receipt to fold them into one row: state
                // 0, state -1, and states -2 or -3 together. #empretailsumhz inner-joins both
                // sums, so only receipts present in both survive. The left join leaves retailemp
                // NULL for receipts without employees.
                string str = $@"
 
		--declare @filter_begdate datetime ,@filter_enddate datetime ,@userid varchar(4)
		--set @filter_begdate='2019-07-01 00:00:00.000'
		--set @filter_enddate='2019-07-19 23:59:59.998'
		--set @userid='1001'

		--if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
		--CREATE TABLE #dpt
		--(
		--	   id bigint
		--)
		--INSERT INTO #dpt( id )
		--EXEC TC_PROC_GetPower @Userid, 'DPT'


		--if object_id('tempdb.dbo.#sty')<>0 drop table #sty;
		--CREATE TABLE #sty
		--(
		--	   id bigint
		--)
		--INSERT INTO #sty( id )
		--EXEC TC_PROC_GetPower @Userid, 'sty'

	    --按单营业员隔开
		iF OBJECT_ID('tempdb.dbo.#empretailname') <> 0
		DROP TABLE #empretailname;	

		SELECT B.id as retail_id,
               LEFT(name, LEN(name) - 1) AS name
			   into #empretailname
        FROM
        (
            SELECT id,
                   (
                       SELECT name + ','
                       FROM
                       (
                           SELECT r.id,
                                  c.name
                           FROM u_retail ( NOLOCK ) r
                               INNER JOIN dbo.u_retailemp ( NOLOCK ) B
                                   ON r.id = B.code
                               INNER JOIN dbo.b_employe  ( NOLOCK ) c
                                   ON B.emp_id = c.id
                          where   isnull(r.sure,0)>=1 {depot_id} and r.sure_date between '{begdate}' and '{enddate}'
                       ) C
                       WHERE C.id = a.id
                       FOR XML PATH('')
                   ) AS name
            FROM
            (
                SELECT r.id,
                       c.name
                FROM u_retail ( NOLOCK ) r
                    INNER JOIN dbo.u_retailemp ( NOLOCK ) B
                        ON r.id = B.code
                    INNER JOIN dbo.b_employe ( NOLOCK ) c
                        ON B.emp_id = c.id
					      where   isnull(r.sure,0)>=1 {depot_id} and r.sure_date between '{begdate}' and '{enddate}'
            ) A
            GROUP BY id
        ) B

      IF OBJECT_ID('tempdb.dbo.#empretailsum') <> 0
	   DROP TABLE #empretailsum;
	   select 	
	   r.id as retail_id,
	   sum(a.nums) as nums,
	   sum(a.nums*a.j_price) as jsnums,
	   sum(a.nums*a.x_price) as xsnums,
	   sum(a.nums*a.s_price) as ssnums,
	   sum(a.nums*a.fcalcprice) as fsnums
	   into #empretailsum
	   from  u_retailsub ( NOLOCK ) a 
	   inner join u_retail ( NOLOCK )r on a.code=r.id 
	   inner join b_clothing ( NOLOCK )c on a.clothing_id=c.id
	   inner join  #sty sty on c.style_id=sty.id
        where   isnull(r.sure,0)>=1 {depot_id} and r.sure_date between'{begdate}' and '{enddate}'
	   group by r.id 

      IF OBJECT_ID('tempdb.dbo.#empretailsum2') <> 0
	   DROP TABLE #empretailsum2;
	   select  
	   retail_id,
	   sum(xsnums) as xsnums,
	   sum(xsjsnums) as xsjsnums,
	   sum(xsfcnums) as xsfcnums,
	   sum(zsnums) as zsnums,
	   sum(zsxjnums) as zsxjnums,
	   sum(zsjsnums) as zsjsnums,
	   sum(thnums) as thnums,
	   sum(thjsnums) as thjsnums,
	   sum(thfcnums) as thfcnums
	   into #empretailsum2
	   from (
	   select 	
	   r.id as retail_id,
       (case when a.states=0 then sum(a.nums) end) as xsnums,
	   (case when a.states=0 then sum(a.nums*a.s_price) end) as xsjsnums,
	   (case when a.states=0 then sum(a.nums*a.fcalcprice) end) as xsfcnums,
       (case when a.states=-1 then sum(a.nums) end) as zsnums,
	   (case when a.states=-1 then sum(a.nums*a.x_price) end) as zsxjnums,
	   (case when a.states=-1 then sum(a.nums*a.s_price) end) as zsjsnums,
	   (case when a.states=-2 or a.states=-3 then sum(a.nums) end) as thnums,
	   (case when a.states=-2 or a.states=-3 then sum(a.nums*a.s_price) end) as thjsnums,
	   (case when a.states=-2 or a.states=-3 then sum(a.nums*a.fcalcprice) end) as thfcnums
	   from  u_retailsub ( NOLOCK )a 
	   inner join u_retail ( NOLOCK )r on a.code=r.id 
	   inner join b_clothing ( NOLOCK )c on a.clothing_id=c.id
	   inner join  #sty sty on c.style_id=sty.id
        where   isnull(r.sure,0)>=1 {depot_id} and r.sure_date between '{begdate}' and '{enddate}'
	   group by r.id ,a.states
	   )aa
	   group by aa.retail_id
		
     IF OBJECT_ID('tempdb.dbo.#empretailsumhz') <> 0
	 DROP TABLE #empretailsumhz;
	 select 
	 name as retailemp,
	 a.retail_id,
	 a.nums,a.jsnums,a.xsnums as retailxsnums,a.ssnums as retailssnums,a.fsnums as retailfssnums,
	 (select sum(jsnums) from #empretailsum ) as hzjsnums,
	 (select sum(xsnums) from #empretailsum ) as hzxsnums,
	 (select sum(ssnums) from #empretailsum ) as hzssnums,
	 (select sum(fsnums) from #empretailsum ) as hzfsnums,
	 b.xsnums,
	 b.xsjsnums,b.xsfcnums,b.zsnums,b.zsxjnums,b.zsjsnums,b.thnums,b.thjsnums,b.thfcnums
	 into #empretailsumhz
	 from #empretailsum a 
	 inner join  #empretailsum2 b on a.retail_id=b.retail_id	
	 left join #empretailname c on a.retail_id=c.retail_id

	 IF OBJECT_ID('tempdb.dbo.#empretailsumhzsub') <> 0
	 DROP TABLE #empretailsumhzsub;
	 select 
	 retailemp,
	 COUNT(DISTINCT retail_id) xscnt,
	 sum(nums)  as retailnums,
	 sum(jsnums)  as retailjsnums,
	 sum(retailxsnums)  as retailxsnums,
	 sum(retailssnums)  as retailssnums,
	 sum(retailfssnums)  as retailfssnums,
	 sum(retailxsnums)-sum(retailssnums) as retailysnums,
	 sum(zsxjnums) as zsxjnums
	 into #empretailsumhzsub
	 from #empretailsumhz
	 group by retailemp
	 order by retailemp

	 select 
	 ROW_NUMBER()OVER(ORDER BY retailemp) AS xuhao, 
	 retailemp,
	 xscnt,retailnums,retailjsnums,retailxsnums,retailssnums,retailfssnums,retailysnums,zsxjnums,
	 hzretailssnums,
	 STR((retailssnums/ NULLIF(hzretailssnums, 0)) * 100, 6, 2) + '%' AS jssp,
	 hzretailfssnums,
	 STR((retailfssnums/ NULLIF(hzretailfssnums, 0)) * 100, 6, 2) + '%' AS fjssp
	 INTO @@temptable
	 from (
	 select retailemp, xscnt,retailnums,retailjsnums,retailxsnums,retailssnums,retailfssnums,retailysnums,zsxjnums,
	 (select sum(retailssnums) from #empretailsumhzsub) hzretailssnums,
	 (select sum(retailfssnums) from #empretailsumhzsub) hzretailfssnums
	 from #empretailsumhzsub) aa  ;";

                // Per-name totals group on the whole joined name string. A receipt shared by A and
                // B therefore lands in an "A,B" row, separate from the rows for A or B alone.
                // xscnt counts distinct receipts in each such group.
                sql.Sql.AppendLine(str);
            }

            // In the final step, retailysnums is retailxsnums minus retailssnums. jssp and fjssp
            // divide each row's total by the sum over all rows, times 100, formatted by STR to
            // width 6 with 2 decimals. For example, 250 of 1000 gives " 25.00%". NULLIF turns a
            // zero grand total into NULL, so the division does not fail. Rows are numbered by
            // retailemp into xuhao. No values are bound at execution because every input is
            // already inlined in the text.
            sql.Execute(new { });

            // The final SELECT writes INTO @@temptable instead of returning rows. The caller
            // therefore receives the builder's TableName rather than data.
            return sql.TableName;

        }
    }
}
