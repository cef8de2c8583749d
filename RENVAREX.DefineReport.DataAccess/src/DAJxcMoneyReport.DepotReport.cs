/*
 * Builds a per-depot stock movement report for a date range as one T-SQL batch and runs it. The
 * first statement totals stock records up to the end date into a per-user temp table: opening
 * stock before the begin date, quantity and value for each form-type group inside the range, and
 * closing stock. The second statement merges in-transit quantities into that table. It then copies
 * each row, with a sequence number and closing-plus-in-transit valuations, into the builder's
 * result table. Both statements filter through #dpt and #sty, which the SQL text never creates, so
 * the permission calls stay ahead of it in the same builder.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcMoneyReport
    {
        /// <summary>
        /// Returns a table name rather than rows. Form-type columns count only rows dated on or
        /// after the begin date and use nums unsigned. Opening (qc_) and closing (qm_, sc_) figures
        /// multiply nums by io_type, so receipts and issues net out. For example, a record before
        /// the begin date with io_type -1, nums 5 and x_price 10 adds -5 to qc_kc and -50 to
        /// qc_kcx_price. It also adds -5 to qm_kc, because qm_ spans every row up to the end date.
        /// </summary>
        public string getDepotReport(DbReport db, CloudParamEntity p)
        {
            // The builder collects the SQL fragments in order and executes them together, so a
            // later fragment can use temp tables made by an earlier one.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Only the user type decides which depot restriction is added; the style restriction
            // follows in both cases.
            if (p.UserType == EnumUserType.独立分页用户)
            {
                s.AddPowerDepot2(p);
            }
            else
            {
                s.AddPowerDepot(p);
            }
            // The query below joins b_clothing to reach style_id, and matches that against #sty
            // for this restriction.
            s.AddPowerStyle(p);
            // Suffixing the temp table with UserId keeps users' tables apart. The conditional drop
            // lets a repeated run in the same session redo SELECT INTO without a name clash. No
            // CASE has an ELSE, and SUM skips NULLs, so a depot with no rows of a form type gets
            // NULL, not 0, in that column. zt_nums starts as a NULL int column so the merge below
            // has somewhere to write. The MAX(ISNULL(...,0)) columns keep one unit price per
            // depot, the highest among its rows.
            s.AppendLine(@"
if object_id('tempdb.dbo.#temp" + p.UserId + "')<>0 drop table #temp" + p.UserId + @";

WITH sub AS
(
	SELECT a.formtype,a.sure_date,a.depot_id,a.clothing_id,a.io_type,a.nums  , a.j_cost
  , a.j_price
  , a.x_price
  , a.s_price
  , c.j_price AS styj_price
  , c.x_price AS styx_price
	FROM dbo.view_stock_records a,dbo.b_clothing b (NOLOCK),b_style c (nolock)
	WHERE a.byjxc=1 AND a.clothing_id=b.id AND b.style_id=c.id
		AND a.sure_date<=@filter_enddate
		and EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
	)
SELECT a.depot_id,
	b.depotid,b.s_name AS depot_name,b.helpid,
	SUM(CASE WHEN a.sure_date < @filter_js_begdate THEN a.io_type*a.nums END) AS qc_kc
, SUM ( CASE
          WHEN a.sure_date < @filter_js_begdate THEN a.io_type * a.nums
        END * a.x_price
  ) AS qc_kcx_price
, SUM ( CASE
          WHEN a.sure_date < @filter_js_begdate THEN a.io_type * a.nums
        END * a.s_price
  ) AS qc_kcs_price
, SUM ( CASE
          WHEN a.sure_date < @filter_js_begdate THEN a.io_type * a.nums
        END * a.j_price
  ) AS qc_kcj_price
, SUM ( CASE
          WHEN a.sure_date < @filter_js_begdate THEN a.io_type * a.nums
        END * c.j_price
  ) AS qc_kcstyj_price
, SUM ( CASE
          WHEN a.sure_date < @filter_js_begdate THEN a.io_type * a.nums
        END * c.x_price
  ) AS qc_kcstyx_price
,SUM(CASE WHEN a.formtype=1 AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS rk_nums
, SUM ( CASE
          WHEN a.formtype=1 AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.x_price
  ) AS rk_kcx_price
, SUM ( CASE
          WHEN a.formtype=1 AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.s_price
  ) AS rk_kcs_price
, SUM ( CASE
          WHEN a.formtype=1 AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_price
  ) AS rk_kcj_price
, SUM ( CASE
          WHEN a.formtype=1 AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_cost
  ) AS rk_kcj_cost
, SUM ( CASE
          WHEN a.formtype=1 AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.j_price
  ) AS rk_kcstyj_price
, SUM ( CASE
          WHEN a.formtype=1 AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.x_price
  ) AS rk_kcstyx_price
,SUM(CASE WHEN a.formtype IN(7,9) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS move_sh_nums
, SUM ( CASE
          WHEN a.formtype IN(7,9) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.x_price
  ) AS ms_kcx_price
, SUM ( CASE
          WHEN a.formtype IN(7,9) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.s_price
  ) AS ms_kcs_price
, SUM ( CASE
          WHEN a.formtype IN(7,9) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_price
  ) AS ms_kcj_price
, SUM ( CASE
          WHEN a.formtype IN(7,9) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_cost
  ) AS ms_kcj_cost
, SUM ( CASE
          WHEN a.formtype IN(7,9) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.j_price
  ) AS ms_kcstyj_price
, SUM ( CASE
          WHEN a.formtype IN(7,9) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.x_price
  ) AS ms_kcstyx_price
,SUM(CASE WHEN a.formtype IN(5) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS sell_sh_nums
, SUM ( CASE
          WHEN a.formtype IN(5) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.x_price
  ) AS ss_kcx_price
, SUM ( CASE
          WHEN a.formtype IN(5) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.s_price
  ) AS ss_kcs_price
, SUM ( CASE
          WHEN a.formtype IN(5) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_price
  ) AS ss_kcj_price
, SUM ( CASE
          WHEN a.formtype IN(5) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_cost
  ) AS ss_kcj_cost
, SUM ( CASE
          WHEN a.formtype IN(5) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.j_price
  ) AS ss_kcstyj_price
, SUM ( CASE
          WHEN a.formtype IN(5) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.x_price
  ) AS ss_kcstyx_price
,SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outindent_sh_nums
, SUM ( CASE
          WHEN a.formtype IN(11) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.x_price
  ) AS os_kcx_price
, SUM ( CASE
          WHEN a.formtype IN(11) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.s_price
  ) AS os_kcs_price
, SUM ( CASE
          WHEN a.formtype IN(11) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_price
  ) AS os_kcj_price
, SUM ( CASE
          WHEN a.formtype IN(11) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_cost
  ) AS os_kcj_cost
, SUM ( CASE
          WHEN a.formtype IN(11) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.j_price
  ) AS os_kcstyj_price
, SUM ( CASE
          WHEN a.formtype IN(11) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.x_price
  ) AS os_kcstyx_price
,SUM(CASE WHEN a.formtype IN(6,8) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS move_fh_nums
, SUM ( CASE
          WHEN a.formtype IN(6,8) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.x_price
  ) AS mf_kcx_price
, SUM ( CASE
          WHEN a.formtype IN(6,8) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.s_price
  ) AS mf_kcs_price
, SUM ( CASE
          WHEN a.formtype IN(6,8) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_price
  ) AS mf_kcj_price
, SUM ( CASE
          WHEN a.formtype IN(6,8) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_cost
  ) AS mf_kcj_cost
, SUM ( CASE
          WHEN a.formtype IN(6,8) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.j_price
  ) AS mf_kcstyj_price
, SUM ( CASE
          WHEN a.formtype IN(6,8) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.x_price
  ) AS mf_kcstyx_price
,SUM(CASE WHEN a.formtype IN(4) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS sell_fh_nums
, SUM ( CASE
          WHEN a.formtype IN(4) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.x_price
  ) AS sf_kcx_price
, SUM ( CASE
          WHEN a.formtype IN(4) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.s_price
  ) AS sf_kcs_price
, SUM ( CASE
          WHEN a.formtype IN(4) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_price
  ) AS sf_kcj_price
, SUM ( CASE
          WHEN a.formtype IN(4) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_cost
  ) AS sf_kcj_cost
, SUM ( CASE
          WHEN a.formtype IN(4) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.j_price
  ) AS sf_kcstyj_price
, SUM ( CASE
          WHEN a.formtype IN(4) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.x_price
  ) AS sf_kcstyx_price
,SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outindent_fh_nums
, SUM ( CASE
          WHEN a.formtype IN(10) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.x_price
  ) AS of_kcx_price
, SUM ( CASE
          WHEN a.formtype IN(10) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.s_price
  ) AS of_kcs_price
, SUM ( CASE
          WHEN a.formtype IN(10) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_price
  ) AS of_kcj_price
, SUM ( CASE
          WHEN a.formtype IN(10) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_cost
  ) AS of_kcj_cost
, SUM ( CASE
          WHEN a.formtype IN(10) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.j_price
  ) AS of_kcstyj_price
, SUM ( CASE
          WHEN a.formtype IN(10) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.x_price
  ) AS of_kcstyx_price
,SUM(CASE WHEN a.formtype IN(12) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS retail_nums
, SUM ( CASE
          WHEN a.formtype IN(12) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.x_price
  ) AS retail_kcx_price
, SUM ( CASE
          WHEN a.formtype IN(12) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.s_price
  ) AS retail_kcs_price
, SUM ( CASE
          WHEN a.formtype IN(12) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_price
  ) AS retail_kcj_price
, SUM ( CASE
          WHEN a.formtype IN(12) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_cost
  ) AS retail_kcj_cost
, SUM ( CASE
          WHEN a.formtype IN(12) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.j_price
  ) AS retail_kcstyj_price
, SUM ( CASE
          WHEN a.formtype IN(12) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.x_price
  ) AS retail_kcstyx_price
,SUM(CASE WHEN a.formtype IN(2) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outdepot_nums
, SUM ( CASE
          WHEN a.formtype IN(2) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.x_price
  ) AS outdepot_kcx_price
, SUM ( CASE
          WHEN a.formtype IN(2) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.s_price
  ) AS outdepot_kcs_price
, SUM ( CASE
          WHEN a.formtype IN(2) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_price
  ) AS outdepot_kcj_price
, SUM ( CASE
          WHEN a.formtype IN(2) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_cost
  ) AS outdepot_kcj_cost
, SUM ( CASE
          WHEN a.formtype IN(2) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.j_price
  ) AS outdepot_kcstyj_price
, SUM ( CASE
          WHEN a.formtype IN(2) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.x_price
  ) AS outdepot_kcstyx_price
,SUM(CASE WHEN a.formtype IN(13) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS inventory_nums
, SUM ( CASE
          WHEN a.formtype IN(13) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.x_price
  ) AS inventory_kcx_price
, SUM ( CASE
          WHEN a.formtype IN(13) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.s_price
  ) AS inventory_kcs_price
, SUM ( CASE
          WHEN a.formtype IN(13) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_price
  ) AS inventory_kcj_price
, SUM ( CASE
          WHEN a.formtype IN(13) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * a.j_cost
  ) AS inventory_kcj_cost
, SUM ( CASE
          WHEN a.formtype IN(13) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.j_price
  ) AS inventory_kcstyj_price
, SUM ( CASE
          WHEN a.formtype IN(13) AND a.sure_date >=@filter_js_begdate THEN a.nums
        END * c.x_price
  ) AS inventory_kcstyx_price
,CAST(NULL as int) AS zt_nums,
	SUM(a.io_type*a.nums) AS qm_kc
, SUM ( a.io_type*a.nums * a.x_price ) AS sc_kcx_price
, SUM ( a.io_type*a.nums * a.s_price ) AS sc_kcs_price
, SUM ( a.io_type*a.nums * a.j_price ) AS sc_kcj_price
, SUM ( a.io_type*a.nums * a.j_cost ) AS sc_kcj_cost
, SUM ( a.io_type*a.nums * c.j_price ) AS sc_kcstyj_price
, SUM ( a.io_type*a.nums * c.x_price ) AS sc_kcstyx_price
, MAX(ISNULL(a.x_price,0)) x_price
, MAX(ISNULL(a.s_price,0)) s_price
, MAX(ISNULL(a.j_price,0)) j_price
, MAX(ISNULL(a.j_cost,0)) j_cost
, MAX(ISNULL(c.j_price,0)) styj_price
, MAX(ISNULL(c.x_price,0)) styx_price
INTO #temp" + p.UserId + @"
FROM sub a,dbo.b_depot b (NOLOCK),b_clothing d (NOLOCK),b_style c (NOLOCK)
WHERE a.depot_id=b.id and a.clothing_id=d.id and d.style_id=c.id
GROUP BY a.depot_id,b.depotid,b.s_name,b.helpid;
");

            // In-transit stock is each transport record dated by the end date that was not yet
            // received, or was received after that date. Depots already in the temp table get
            // zt_nums set. Depots with only in-transit stock are inserted with identity columns
            // and zt_nums, so their quantities and unit prices stay NULL and their yc_ values come
            // out NULL. Otherwise yc_ multiplies closing plus in-transit quantity by the per-depot
            // max price: qm_kc 8, zt_nums 2 and x_price 30 give yc_kcx_price 300.
            s.AppendLine(@"MERGE INTO #temp" + p.UserId + @" AS aa
USING
(
	SELECT a.depot_id,c.depotid,c.s_name AS depot_name,helpid,sum(a.nums) as zt_nums
	FROM dbo.view_stock_transport a,dbo.b_clothing b (NOLOCK),dbo.b_depot c (NOLOCK)
	WHERE a.clothing_id= b.id AND a.depot_id=c.id
		and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
		AND a.sure_date <=@filter_enddate
		AND (a.get_sure=0 OR a.getsure_date >@filter_enddate)
	GROUP BY a.depot_id,c.depotid,c.s_name,helpid
) bb ON aa.depot_id=bb.depot_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (depot_id,depotid,depot_name,helpid,zt_nums)
    VALUES(bb.depot_id,bb.depotid,bb.depot_name,bb.helpid,bb.zt_nums);
    
SELECT row_number()over(order by a.depotid ) as xuhao,* 
, (isnull(qm_kc,0)+isnull(zt_nums,0)) * x_price as yc_kcx_price
, (isnull(qm_kc,0)+isnull(zt_nums,0)) * s_price as yc_kcs_price
, (isnull(qm_kc,0)+isnull(zt_nums,0)) * j_price as yc_kcj_price
, (isnull(qm_kc,0)+isnull(zt_nums,0)) * j_cost  as yc_kcj_cost
, (isnull(qm_kc,0)+isnull(zt_nums,0)) * styj_price as yc_kcstyj_price
, (isnull(qm_kc,0)+isnull(zt_nums,0)) * styx_price as yc_kcstyx_price
INTO @@temptable
FROM #temp" + p.UserId + @" a");

            // The SQL's @filter_js_begdate is filled from the "filter_begdate" parameter, not from
            // a key of the same name. filter_enddate bounds both the stock and the in-transit
            // queries. Both appended fragments run in this single call, which is why #temp still
            // exists for the merge.
            s.Execute(new { filter_enddate = p.Get("filter_enddate").Value, filter_js_begdate = p.Get("filter_begdate").Value });
            // Only the builder's TableName goes back to the caller; the report rows stay in the
            // database.
            return s.TableName;
        }
    }
}
