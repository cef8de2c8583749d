/*
 * Builds and runs a per-salesperson sales summary over retail receipts whose sure flag is at least
 * 1, within a date range. The method reads store settings and applies the user's style and depot
 * limits to an SqlBuilderEntity. It then appends one of two near-identical T-SQL scripts, which
 * differ only in the lower date bound. Each script rolls receipt lines up through session temp
 * tables and writes numbered rows with share percentages into @@temptable. After Execute runs the
 * assembled SQL, the method returns the builder's TableName rather than the rows.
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
        /// 导购汇总报表
        /// </summary>
        public string Querybydepotcodeemp(DbReport db, string depot_id, CloudParamEntity param)

        {
           
         
                
            // The builder holds the SQL text in it.Sql and is bound to db; everything below goes
            // into this one instance before a single Execute at the end.
            var it = new SqlBuilderEntity(db);
            // Settings come from the paramjson field that Getparms returns for param.Depot_Id, not
            // for the depot_id argument; its P1021 entry decides which branch runs below.
            DbObject paramObj = JsonHelper.JsonToDbObject(this.Getparms(db, param.Depot_Id).GetString("paramjson"));
             // Style and depot permissions are applied to the builder before any report text is
             // appended. The scripts join #sty but never create it, so that table has to exist in
             // the session when they run.
             it.AddPowerStyle(param);
                it.AddPowerDepot(param);  
            // A missing value becomes an empty string, and each single quote is doubled because
            // string.Format places the dates inside quoted SQL literals.
            var filter_begdate = (param.Get("filter_begdate").Value ?? "").Replace("'", "''");
            // The end date is the upper bound of every step in both branches.
            var filter_enddate = (param.Get("filter_enddate").Value ?? "").Replace("'", "''");

                // The narrowed window applies only when P1021 is positive and the caller is an
                // Employ user; a zero or negative setting, or any other user type, takes the else
                // branch with the requested range unchanged.
                if (paramObj.GetInt32("P1021") > 0 && param.UserType == EnumUserType.Employ)//如果是门店营业员调整时间范围
                {
                    // @begdate is the later of filter_begdate and filter_enddate minus (P1021 + 1)
                    // days. With P1021 = 6 the cutoff is seven days before the end date: a range
                    // starting three days before the end is kept, while one starting thirty days
                    // before is cut to seven. {1} and {4} both get P1021 + 1, {0} and {3} the
                    // start, {2}, {5}, {7}, {9}, {11} and {13} the end, and {6}, {8}, {10} and
                    // {12} the depot_id text, which follows "isnull(r.sure,0)>=1" directly. Any
                    // change to the script must be repeated in the else branch.
                    var sql = string.Format(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end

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
                          where   isnull(r.sure,0)>=1  {6} and r.sure_date between @begdate AND '{7}'
                      )C  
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
					      where   isnull(r.sure,0)>=1  {8} and r.sure_date between @begdate AND '{9}'
            ) A
            GROUP BY id
        ) B

      IF OBJECT_ID('tempdb.dbo.#empretailsum') <> 0
	   DROP TABLE #empretailsum;
	   select 	
	   r.id as retail_id,
       r.depot_id,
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
        where   isnull(r.sure,0)>=1  {10} and r.sure_date between @begdate AND '{11}'
	   group by r.id ,r.depot_id

      IF OBJECT_ID('tempdb.dbo.#empretailsum2') <> 0
	   DROP TABLE #empretailsum2;
	   select  
	   retail_id,depot_id,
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
	   r.id as retail_id,r.depot_id,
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
        where   isnull(r.sure,0)>=1  {12} and r.sure_date between @begdate AND '{13}'
	   group by r.id ,a.states,r.depot_id
	   )aa
	   group by aa.retail_id,aa.depot_id
		
     IF OBJECT_ID('tempdb.dbo.#empretailsumhz') <> 0
	 DROP TABLE #empretailsumhz;
	 select 
	 name as retailemp,
     a.depot_id,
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
	 inner join  #empretailsum2 b on a.retail_id=b.retail_id and a.depot_id=b.depot_id	
	 left join #empretailname c on a.retail_id=c.retail_id

	 IF OBJECT_ID('tempdb.dbo.#empretailsumhzsub') <> 0
	 DROP TABLE #empretailsumhzsub;
	 select 
	 retailemp,b.depotid,b.s_name as d_name,
	 COUNT(DISTINCT retail_id) xscnt,
	 sum(nums)  as retailnums,
	 sum(jsnums)  as retailjsnums,
	 sum(retailxsnums)  as retailxsnums,
	 sum(retailssnums)  as retailssnums,
	 sum(retailfssnums)  as retailfssnums,
	 sum(retailxsnums)-sum(retailssnums) as retailysnums,
	 sum(zsxjnums) as zsxjnums
	 into #empretailsumhzsub
	 from #empretailsumhz a inner join b_depot b on a.depot_id=b.id
	 group by a.retailemp,b.depotid,b.s_name 
	 order by retailemp

	 select 
	 ROW_NUMBER()OVER(ORDER BY depotid,d_name,retailemp) AS xuhao, 
     depotid,d_name,
	 retailemp,
	 xscnt,retailnums,retailjsnums,retailxsnums,retailssnums,retailfssnums,retailysnums,zsxjnums,
	 hzretailssnums,
	 STR((retailssnums/ NULLIF(hzretailssnums, 0)) * 100, 6, 2) + '%' AS jssp,
	 hzretailfssnums,
	 STR((retailfssnums/ NULLIF(hzretailfssnums, 0)) * 100, 6, 2) + '%' AS fjssp
	 INTO @@temptable
	 from (
	 select depotid,d_name,retailemp, xscnt,retailnums,retailjsnums,retailxsnums,retailssnums,retailfssnums,retailysnums,zsxjnums,
	 (select sum(retailssnums) from #empretailsumhzsub) hzretailssnums,
	 (select sum(retailfssnums) from #empretailsumhzsub) hzretailfssnums
	 from #empretailsumhzsub) aa  ;", filter_begdate, paramObj.GetInt32("P1021") + 1, filter_enddate, filter_begdate, paramObj.GetInt32("P1021") + 1, filter_enddate, depot_id, filter_enddate, depot_id, filter_enddate, depot_id, filter_enddate, depot_id, filter_enddate);
                    // In both scripts the grand totals hzretailssnums and hzretailfssnums are
                    // summed over all rows of #empretailsumhzsub, so jssp and fjssp give each
                    // row's share of the whole report. NULLIF turns a zero total into a null share
                    // rather than a divide-by-zero error. Otherwise STR pads the value to six
                    // characters with two decimals, so 250 of 1000 gives ' 25.00%'. xuhao numbers
                    // the rows by depotid, d_name, then retailemp, and retailysnums is the x_price
                    // total minus the s_price total.
                    it.Sql.AppendLine(sql);
                }
                else 
                {
                    // {0} is the depot_id text and {1}, {2} are the quoted start and end dates;
                    // string.Format reuses each of them in every step. The script first joins each
                    // receipt's employee names into one comma list with FOR XML PATH, and LEFT
                    // drops the trailing comma, so a receipt served by two people is counted under
                    // the combined name, not split between them. Lines are totalled per receipt
                    // twice, once overall and once split by states 0, -1 and -2 or -3. Only
                    // receipts found in both totals survive the inner join, and a receipt with no
                    // employee rows gets a null retailemp.
                    var sql = string.Format(@"
 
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
                          where   isnull(r.sure,0)>=1 {0} and r.sure_date between '{1}' and '{2}'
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
					      where   isnull(r.sure,0)>=1 {0} and r.sure_date between '{1}' and '{2}'
            ) A
            GROUP BY id
        ) B

      IF OBJECT_ID('tempdb.dbo.#empretailsum') <> 0
	   DROP TABLE #empretailsum;
	   select 	
	   r.id as retail_id,
       r.depot_id,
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
        where   isnull(r.sure,0)>=1 {0} and r.sure_date between'{1}' and '{2}'
	   group by r.id ,r.depot_id

      IF OBJECT_ID('tempdb.dbo.#empretailsum2') <> 0
	   DROP TABLE #empretailsum2;
	   select  
	   retail_id,depot_id,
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
	   r.id as retail_id,r.depot_id,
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
        where   isnull(r.sure,0)>=1 {0} and r.sure_date between '{1}' and '{2}'
	   group by r.id ,a.states,r.depot_id
	   )aa
	   group by aa.retail_id,aa.depot_id
		
     IF OBJECT_ID('tempdb.dbo.#empretailsumhz') <> 0
	 DROP TABLE #empretailsumhz;
	 select 
	 name as retailemp,
     a.depot_id,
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
	 inner join  #empretailsum2 b on a.retail_id=b.retail_id and a.depot_id=b.depot_id	
	 left join #empretailname c on a.retail_id=c.retail_id

	 IF OBJECT_ID('tempdb.dbo.#empretailsumhzsub') <> 0
	 DROP TABLE #empretailsumhzsub;
	 select 
	 retailemp,b.depotid,b.s_name as d_name,
	 COUNT(DISTINCT retail_id) xscnt,
	 sum(nums)  as retailnums,
	 sum(jsnums)  as retailjsnums,
	 sum(retailxsnums)  as retailxsnums,
	 sum(retailssnums)  as retailssnums,
	 sum(retailfssnums)  as retailfssnums,
	 sum(retailxsnums)-sum(retailssnums) as retailysnums,
	 sum(zsxjnums) as zsxjnums
	 into #empretailsumhzsub
	 from #empretailsumhz a inner join b_depot b on a.depot_id=b.id
	 group by a.retailemp,b.depotid,b.s_name 
	 order by retailemp

	 select 
	 ROW_NUMBER()OVER(ORDER BY depotid,d_name,retailemp) AS xuhao, 
     depotid,d_name,
	 retailemp,
	 xscnt,retailnums,retailjsnums,retailxsnums,retailssnums,retailfssnums,retailysnums,zsxjnums,
	 hzretailssnums,
	 STR((retailssnums/ NULLIF(hzretailssnums, 0)) * 100, 6, 2) + '%' AS jssp,
	 hzretailfssnums,
	 STR((retailfssnums/ NULLIF(hzretailfssnums, 0)) * 100, 6, 2) + '%' AS fjssp
	 INTO @@temptable
	 from (
	 select depotid,d_name,retailemp, xscnt,retailnums,retailjsnums,retailxsnums,retailssnums,retailfssnums,retailysnums,zsxjnums,
	 (select sum(retailssnums) from #empretailsumhzsub) hzretailssnums,
	 (select sum(retailfssnums) from #empretailsumhzsub) hzretailfssnums
	 from #empretailsumhzsub) aa  ;", depot_id, filter_begdate, filter_enddate);
                    // Exactly one of the two scripts is appended per call, after the style and
                    // depot limits have been applied to the builder.
                    it.Sql.AppendLine(sql);
                }
          
            // Execute runs the whole assembled script once, with an empty anonymous object as its
            // argument.
            it.Execute(new { });
            // The result rows are not returned; the caller gets only the builder's table name.
            return it.TableName;
        }
    }
}
