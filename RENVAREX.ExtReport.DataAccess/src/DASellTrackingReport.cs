/*
 * Tracks shipped boxes by tying each box in u_tmbox to its confirmed shipment document, from
 * u_sell or from merged shipments in u_selljh, where the receiving depot is inside #dpt. Each box
 * is then enriched with logistics and express-receipt data and a figure for days elapsed. One
 * script stages both sources in #selltmpbox, adds u_logistics fields in #selltmpboxsub and writes
 * numbered final rows into @@temptable. The method binds the two dates and returns the table name.
 */
using Cloud.Public;
using Cloud.Public.Entity;



namespace RENVAREX.ExtReport.DataAccess
{ 
    public  class DASellTrackingReport
    {
        /// <summary>
        /// Returns sql.TableName after running the script.
        /// </summary>
        public string GetStyleInfo(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Added first because both staging inserts inner-join #dpt on the receiving depot.
            sql.AddPowerDepot(p);
            // Each box row carries a cztype literal naming its source, 发货单 for u_sell and 合单发货 for
            // u_selljh, and both inserts use the same column list. Logistics data joins on czid =
            // u_logistics.code and express data on boxcode = u_expressub.tm_code, both as left
            // joins, so a box with no match keeps NULLs and a box with several matches is
            // repeated. cy_date counts days from sure_date to getsure_date, or to today while
            // getsure_date is empty: confirmed on the 1st and received on the 5th gives 4.
            sql.Sql.AppendLine(@"
--declare @filter_begdate datetime ,@filter_enddate datetime ,@userid varchar(4)
--set @filter_begdate='2018-10-01 00:00:00.000'
--set @filter_enddate='2018-10-30 23:59:59.998'
--set @userid='0001'

--if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
--CREATE TABLE #dpt
--(
--       id bigint
--)
--INSERT INTO #dpt( id )
--EXEC TC_PROC_GetPower @Userid, 'DPT'


--if object_id('tempdb.dbo.#sty')<>0 drop table #sty;
--CREATE TABLE #sty
--(
--       id bigint
--)
--INSERT INTO #sty( id )
--EXEC TC_PROC_GetPower @Userid, 'sty'


IF OBJECT_ID('tempdb.dbo.#selltmpbox') <> 0
   DROP TABLE #selltmpbox;
CREATE TABLE [#selltmpbox]
(
[czid]  bigint,
[cztype] VARCHAR(50),
[boxcode] VARCHAR(50) NOT NULL,
[sellbox] INT NOT NULL,
[cr_date] DATETIME,
[znums] INT NOT NULL,
[boxget_sure] BIT,
[boxget_msg] VARCHAR(100),
[boxgetsure_name] VARCHAR(100),
[boxgetsure_date] DATETIME,
[czcode] VARCHAR(100) NOT NULL,
[sure_date] DATETIME,
[sure_name] VARCHAR(100),
[czgetsure] INT,
[getsure_date] DATETIME,
[getsure_name] VARCHAR(100),
[setdepotid] VARCHAR(100) NOT NULL,
[setd_name] VARCHAR(200) NOT NULL,
[getdepotid] VARCHAR(100) NOT NULL,
[getd_name] VARCHAR(200) NOT NULL,
[selltype] VARCHAR(50),
[salestype] VARCHAR(50),
)
--发货单
INSERT   INTO #selltmpbox
(
[czid],
[cztype] ,
[boxcode] ,
[sellbox] ,
[cr_date],
[znums] ,
[boxget_sure] ,
[boxget_msg] ,
[boxgetsure_name] ,
[boxgetsure_date] ,
[czcode] ,
[sure_date] ,
[sure_name] ,
[czgetsure] ,
[getsure_date] ,
[getsure_name] ,
[setdepotid] ,
[setd_name] ,
[getdepotid] ,
[getd_name],
[selltype],
[salestype]
)
SELECT 
       b.id as czid,
       '发货单' AS cztype ,
	   a.code AS boxcode,
       a.sellbox,
       a.cr_date,
       a.znums,
       a.get_sure,
       a.get_msg,
       a.getsure_name,
       a.getsure_date,
       b.code AS czcode,
       b.sure_date,
       b.sure_name,
       b.get_sure AS czgetsure,
       b.getsure_date,
       b.getsure_name,
	   setdep.depotid AS setdepotid,
	   setdep.s_name AS setd_name,
	   getdep.depotid AS getdepotid,
	   getdep.s_name AS getd_name,	
       b.selltype,b.salestype
FROM dbo.u_tmbox (NOLOCK) a
    INNER JOIN dbo.u_sell (NOLOCK) b
        ON a.cz_id = b.id
	INNER JOIN dbo.b_depot (NOLOCK) setdep ON b.setdepot_id=setdep.id
	INNER JOIN dbo.b_depot  (NOLOCK) getdep ON b.depot_id=getdep.id
	inner join #dpt getdep2 on b.depot_id=getdep2.id
WHERE ISNULL(b.sure, 0) >= 1 AND b.sure_date between @filter_begdate and @filter_enddate


--合单收货
INSERT   INTO #selltmpbox
(
[czid],
[cztype] ,
[boxcode] ,
[sellbox] ,
[cr_date],
[znums] ,
[boxget_sure] ,
[boxget_msg] ,
[boxgetsure_name] ,
[boxgetsure_date] ,
[czcode] ,
[sure_date] ,
[sure_name] ,
[czgetsure] ,
[getsure_date] ,
[getsure_name] ,
[setdepotid] ,
[setd_name] ,
[getdepotid] ,
[getd_name],
[selltype],
[salestype]
)
SELECT  
	   b.id as czid,
	   '合单发货' AS cztype ,
	   a.code AS boxcode,
       a.sellbox,
       a.cr_date,
       a.znums,
       a.get_sure,
       a.get_msg,
       a.getsure_name,
       a.getsure_date,
       b.code AS czcode,
       b.sure_date,
       b.sure_name,
       b.get_sure AS czgetsure,
       b.getsure_date,
       b.getsure_name,
	   setdep.depotid AS setdepotid,
	   setdep.s_name AS setd_name,
	   getdep.depotid AS getdepotid,
	   getdep.s_name AS getd_name,b.selltype,b.salestype
FROM dbo.u_tmbox  (NOLOCK) a
    INNER JOIN dbo.u_selljh  (NOLOCK)b
        ON a.cz_id = b.id
		INNER JOIN dbo.b_depot  (NOLOCK)setdep ON b.setdepot_id=setdep.id
		INNER JOIN dbo.b_depot (NOLOCK) getdep ON b.depot_id=getdep.id
	inner join #dpt getdep2 on b.depot_id=getdep2.id
WHERE ISNULL(b.sure, 0) >= 1 AND b.sure_date between @filter_begdate and @filter_enddate


IF OBJECT_ID('tempdb.dbo.#selltmpboxsub') <> 0
   DROP TABLE #selltmpboxsub;

select a.*,
b.exp_name,b.exp_number,b.exp_nums,b.exp_cartons,b.exp_weight,
b.exp_weight_sure,b.exp_extra, b.exp_fkfs,b.exp_capacity,
b.comment as exp_comment,b.cr_date as exp_crdate,b.cr_name as exp_cr_name
into #selltmpboxsub
from #selltmpbox a left  join u_logistics b on a.czid=b.code

SELECT 
ROW_NUMBER()OVER(ORDER BY a.czcode) AS xhao, 
a.cztype,
a.czcode,a.setdepotid,a.setd_name,a.getdepotid,a.getd_name,a.sure_date,a.sure_name,
a.czgetsure,a.getsure_date,a.getsure_name,
a.boxcode,a.sellbox,a.cr_date,a.znums,a.boxget_sure,a.boxget_msg,a.boxgetsure_name,
a.boxgetsure_date,a.exp_name,a.exp_number,a.exp_nums,a.exp_cartons,a.exp_weight,
a.exp_weight_sure,a.exp_extra,a.exp_fkfs,a.exp_capacity,a.exp_comment,a.exp_crdate,a.exp_cr_name,
(case when isnull(a.getsure_date,'')='' then  datediff(day,a.sure_date,getdate())
      when isnull(a.getsure_date,'')!=''then  datediff(day,a.sure_date,a.getsure_date)
   end 
) as cy_date,a.selltype,a.salestype,
b.cr_date as fhqrdate,b.cr_name as fhqrname,
b.get_date as fhshqrdate,b.get_name as fhshqrname
INTO @@temptable
FROM #selltmpboxsub a left join u_expressub b on a.boxcode=b.tm_code  
ORDER BY a.czcode,a.sure_date
            ");
            // Only the two dates are bound. In both inserts they are compared directly against
            // b.sure_date, and BETWEEN includes both ends.
            sql.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            return sql.TableName;
        }
    }
}
