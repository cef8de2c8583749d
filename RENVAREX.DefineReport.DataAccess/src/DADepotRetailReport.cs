/*
 * Builds a per-depot retail summary for one user. It first adds the user's depot permissions to a
 * SqlBuilderEntity, then appends one T-SQL batch that narrows depots through the user's data scope
 * and the merchant and depot flags. It sums retail quantity and amounts per depot into the
 * builder's result table. Getparms decides which of two batches is used: a store manager whose
 * store paramjson has a positive P1021 gets a shortened window, and every other user gets the full
 * range. The batch reads #dpt, so that table must already exist in the session when Execute runs.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Text;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DADepotRetailReport
    {

        /// <summary>
        /// Reads the paramjson column of one b_depot row by id; the caller treats a null result as
        /// no row.
        /// </summary>
        public DbObject Getparms(DbFactory db, string id)
        {
            string sql = @"SELECT paramjson FROM dbo.b_depot where id=@id";
            return db.QueryItem(sql, new { id = id });

        }

        public string GetDepotRetail(DbReport db, string filter_begdate, string filter_enddate, CloudParamEntity p)
        {
            SqlBuilderEntity sqa = new SqlBuilderEntity(db);
            // This is called before any batch text is appended, so its part of the builder comes
            // ahead of the report SQL.
            sqa.AddPowerDepot(p);
            // Getparms returns the raw paramjson of the store, so P1021 must be read after parsing
            // it; a missing store row or missing paramjson leaves json null and P1021 unused.
            DbObject parms = Getparms(db, p.Depot_Id);
            string paramjson = parms == null ? null : parms.GetString("paramjson");
            // Only a store manager with a non-empty paramjson has it parsed, so every other user
            // falls through to the full-range batch.
            DbObject json = p.UserType == EnumUserType.店长 && !string.IsNullOrEmpty(paramjson) ? JsonHelper.JsonToDbObject(paramjson) : null;
            if (json != null && json.GetInt32("P1021") > 0 && p.UserType == EnumUserType.店长)
            {
                // {0} is P1021+1, so with P1021 = 7 and a range of day 1 to day 30, DATEADD gives
                // day 22. DATEDIFF(day 1, day 22) = 21 is not negative, so @begdate becomes day
                // 22. With a range of day 25 to day 30 the difference is negative and @begdate
                // stays day 25, so the window never starts before filter_begdate. #gdpt keeps only
                // the #dpt depots whose parent merchant id also appears in #merchant.
                sqa.Sql.AppendLine(string.Format(@"
declare @begdate datetime
set @begdate=case when DATEDIFF(day, @filter_begdate ,DATEADD(DAY,-{0},@filter_enddate))<0 then @filter_begdate else  DATEADD(DAY,-{0},@filter_enddate) end


if OBJECT_ID('tempdb..#user')<>0 drop table #user
SELECT a.d_type,a.data_id,MAX(a.d_type_name) AS d_type_name,MAX(a.code) AS code,MAX(a.name) AS name
into #user FROM view_plat_user_datahty  a,dbo.plat_datahty b
where a.user_id = @user_id
  and a.data_id = b.id
GROUP BY a.d_type,a.data_id
ORDER BY a.d_type,MAX(CASE ISNULL(b.showorder,0) WHEN 0 THEN 99999 ELSE b.showorder END),
MAX(a.code),MAX(a.name)

if OBJECT_ID('tempdb..#merchant')<>0 drop table #merchant
SELECT distinct ISNULL(s1.by3,0) AS bynum,
   s1.id
into #merchant FROM dbo.b_merchant a
LEFT JOIN s_datahtysub b ON a.id=b.data_id AND b.code in (select data_id from #user ) AND b.d_type=2
LEFT JOIN dbo.b_merchant s1 ON a.parentid = s1.id
where isnull(a.states,0) <> 0  and s1.by3=1

if OBJECT_ID('tempdb..#get')<>0 drop table #get
SELECT distinct ISNULL(by1,0) AS bynum,
       s1.id,a.id depot_id
into #get FROM dbo.b_depot a
LEFT JOIN s_datahtysub b ON a.id=b.data_id AND b.code in (select data_id from #user )AND b.d_type=6
LEFT JOIN dbo.b_merchant s1 ON a.parentid = s1.id
where a.states <> 0 and by1=1;

if OBJECT_ID('tempdb..#gdpt')<>0 drop table #gdpt;
with sub as (
select  a.depot_id id from #get a 
inner join #merchant b on a.id=b.id)
select a.id into #gdpt  from #dpt a  inner join sub b on  a.id=b.id 

SELECT ROW_NUMBER() OVER(ORDER BY b.depotid desc) as xuhao,b.depotid,b.s_name AS depot_name,SUM(a.znums) AS znums,SUM(a.spsums) AS spsums,SUM(a.fcalcsums) AS fcalcsums
into @@temptable 
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id=b.id
INNER JOIN #gdpt c on c.id=a.depot_id
WHERE a.sure_date >= @begdate AND a.sure_date <= @filter_enddate
GROUP BY b.depotid,b.s_name", json.GetInt32("P1021") + 1));
            }
            else {
                // This is the same batch as the P1021 branch except that the sales filter uses
                // filter_begdate directly, so the whole requested range counts. xuhao numbers the
                // depots by depotid in descending order.
                sqa.Sql.AppendLine(@"
if OBJECT_ID('tempdb..#user')<>0 drop table #user
SELECT a.d_type,a.data_id,MAX(a.d_type_name) AS d_type_name,MAX(a.code) AS code,MAX(a.name) AS name
into #user FROM view_plat_user_datahty  a,dbo.plat_datahty b
where a.user_id = @user_id
  and a.data_id = b.id
GROUP BY a.d_type,a.data_id
ORDER BY a.d_type,MAX(CASE ISNULL(b.showorder,0) WHEN 0 THEN 99999 ELSE b.showorder END),
MAX(a.code),MAX(a.name)

if OBJECT_ID('tempdb..#merchant')<>0 drop table #merchant
SELECT distinct ISNULL(s1.by3,0) AS bynum,
   s1.id
into #merchant FROM dbo.b_merchant a
LEFT JOIN s_datahtysub b ON a.id=b.data_id AND b.code in (select data_id from #user ) AND b.d_type=2
LEFT JOIN dbo.b_merchant s1 ON a.parentid = s1.id
where isnull(a.states,0) <> 0  and s1.by3=1

if OBJECT_ID('tempdb..#get')<>0 drop table #get
SELECT distinct ISNULL(by1,0) AS bynum,
       s1.id,a.id depot_id
into #get FROM dbo.b_depot a
LEFT JOIN s_datahtysub b ON a.id=b.data_id AND b.code in (select data_id from #user )AND b.d_type=6
LEFT JOIN dbo.b_merchant s1 ON a.parentid = s1.id
where a.states <> 0 and by1=1;

if OBJECT_ID('tempdb..#gdpt')<>0 drop table #gdpt;
with sub as (
select  a.depot_id id from #get a 
inner join #merchant b on a.id=b.id)
select a.id into #gdpt  from #dpt a  inner join sub b on  a.id=b.id 

SELECT ROW_NUMBER() OVER(ORDER BY b.depotid desc) as xuhao,b.depotid,b.s_name AS depot_name,SUM(a.znums) AS znums,SUM(a.spsums) AS spsums,SUM(a.fcalcsums) AS fcalcsums
into @@temptable 
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id=b.id
INNER JOIN #gdpt c on c.id=a.depot_id
WHERE a.sure_date >= @filter_begdate AND a.sure_date <= @filter_enddate
GROUP BY b.depotid,b.s_name");
            }
            // Only the two dates and the user id are passed in, because @begdate is declared
            // inside the batch and needs no parameter.
            sqa.Execute(new { filter_begdate = filter_begdate, filter_enddate = filter_enddate, user_id = p.User_Id });
            // Returns the result table's name rather than a query, unlike QueryReport in the
            // payment-method report.
            return sqa.TableName;
        }
    }
}
