/*
 * Builds and runs a per-style inventory movement report in SQL Server and returns the name of the
 * table that holds the result. getStyleReport first adds the depot and style permission filters to
 * a SqlBuilderEntity, then appends a two-stage T-SQL script, then executes it with the period
 * dates. The first stage groups stock records by style into #temptable. Each style gets its
 * opening stock, its movements per form type inside the period, and its closing stock, each valued
 * at six prices. The second stage merges in-transit quantities, joins style, supplier and
 * size-group attributes, and writes the finished rows into the builder's output table.
 */
using System.Linq;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcMoneyReport
    {

               


        /// <summary>
        /// 获取视图数据源
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public string getStyleReport(DbReport db, CloudParamEntity p)
        {
            // The builder collects every SQL fragment appended below and runs them together in one
            // Execute call, so the temp tables each fragment creates stay visible to the fragments
            // after it.
            SqlBuilderEntity mysql = new SqlBuilderEntity(db);
            //权限连接
            
            if(p.UserType==EnumUserType.Supper){
                // Super users get the AddPowerDepot2 variant of the depot permission filter, and
                // every other user type gets AddPowerDepot. The script below keeps a record only
                // when its depot_id exists in #dpt, so the depot filter has to be appended before
                // that script.
                mysql.AddPowerDepot2(p);
            }else{
                // Non-super users take this branch. The later SQL reads #dpt the same way
                // whichever of the two calls ran.
                mysql.AddPowerDepot(p);
            }
            
            // The script checks each style_id against #sty with EXISTS. Styles not covered by the
            // user's style permission are therefore left out of both the stock totals and the
            // in-transit totals.
            mysql.AddPowerStyle(p);
            mysql.AppendLine(@"
if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;

--计算进销存数据
WITH sub AS
(
	SELECT b.style_id,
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
        END * a.j_cost
  ) AS qc_kcj_cost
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
        FROM view_stock_records a,dbo.b_clothing b (NOLOCK),b_style c (nolock)
        WHERE    a.byjxc = 1
                AND a.clothing_id = b.id AND b.style_id=c.id
			AND a.sure_date <= @filter_enddate
			AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
			AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
    GROUP BY b.style_id
		) 
SELECT a.*	
INTO #temptable
FROM sub a;
    ");

            // The MERGE counts goods in transit per style. A transport record counts when it was
            // confirmed by the end date and was either never received (get_sure = 0) or received
            // after the end date. A style already in #temptable gets its zt_nums updated. A style
            // that has in-transit goods but no stock records is inserted with only style_id and
            // zt_nums, so all its other columns stay NULL. The final SELECT numbers rows with
            // ROW_NUMBER in styleid order as xuhao. It turns st_wl 1 into '是' and any other value,
            // NULL included, into '否'. The yc_* values value closing plus in-transit stock, with a
            // missing qm_kc or zt_nums counted as 0. Example: qm_kc 10, zt_nums 4 and x_price 50
            // give yc_kcx_price 700. LEFT JOINs keep styles that have no matching style, supplier
            // or size-group row, and their attribute columns come back NULL. The rows go into the
            // table that the @@temptable name stands for in the builder.
            mysql.AppendLine(@"MERGE INTO #temptable AS aa
USING
(
	SELECT b.style_id,
		SUM(a.nums) AS zt_nums
	FROM dbo.view_stock_transport a,dbo.b_clothing b (NOLOCK)
	WHERE a.clothing_id= b.id 
		AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
		AND a.sure_date <=@filter_enddate
		AND (a.get_sure=0 OR a.getsure_date >@filter_enddate)
	GROUP BY b.style_id
	) bb on aa.style_id = bb.style_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (style_id,zt_nums)
    VALUES(bb.style_id,bb.zt_nums);  

--生成字段列表插入到临时表
select ROW_NUMBER()OVER(ORDER BY bs.styleid) AS xuhao,
    a.*,
    bs.st_year ,
    bs.st_month ,
    bs.st_type ,
    bs.st_mbtype ,
    bs2.supplierid ,
    bs2.s_name suppliername ,
    bs3.name ,
    bs3.code ,
    bs.st_dl ,
    bs.st_xl ,
    bs.st_cloth ,
    bs.st_xz ,
    bs.st_sex ,
    bs.st_pitch ,
    bs.st_patern ,
    bs.st_bd ,
    bs.st_selltype ,
    bs.st_form ,
    bs.st_stylist ,
    bs.st_price ,
    bs.pj_price ,
    bs.px_price ,
    bs.unit ,
    bs.comment ,
    bs.st_material ,
    bs.style_label ,
    bs.st_template ,
    bs.st_element ,
    bs.st_colour ,
    bs.st_clothlen ,
    bs.st_outside ,
    bs.st_thickness ,
    bs.st_dh_month ,
    bs.st_dh_type ,
    bs.st_dh_date ,
    bs.st_attribute ,
    bs.st_color_system ,
    bs.st_color_block ,
    bs.st_buyer ,
    CASE bs.st_wl
    WHEN 1 THEN '是'
    ELSE '否'
    END st_wl ,
    bs.st_ages ,
    bs.st_sell_label ,
    bs.st_produces,
	bs.styleid,bs.s_name AS style_name,bs.helpid
 , (isnull(a.qm_kc,0)+isnull(a.zt_nums,0)) * a.x_price as yc_kcx_price
 , (isnull(a.qm_kc,0)+isnull(a.zt_nums,0)) * a.s_price as yc_kcs_price
 , (isnull(a.qm_kc,0)+isnull(a.zt_nums,0)) * a.j_price as yc_kcj_price
 , (isnull(a.qm_kc,0)+isnull(a.zt_nums,0)) * a.j_cost  as yc_kcj_cost
 , (isnull(a.qm_kc,0)+isnull(a.zt_nums,0)) * a.styj_price  as yc_kcstyj_price
 , (isnull(a.qm_kc,0)+isnull(a.zt_nums,0)) * a.styx_price  as yc_kcstyx_price
into @@temptable
from #temptable a
LEFT JOIN dbo.b_style AS bs (NOLOCK) ON bs.id = a.style_id
LEFT JOIN dbo.b_supplier AS bs2 (NOLOCK) ON bs2.id = bs.supplier_id
LEFT JOIN dbo.b_sizegroup AS bs3 (NOLOCK) ON bs3.id = bs.rptsizegrp_id;");

            // The SQL parameter @filter_js_begdate gets its value from the "filter_begdate" entry
            // in p, not from an entry of the same name. @filter_enddate comes from
            // "filter_enddate". Both dates bound every filter above, so an entry missing from p
            // reaches Get(...).Value unchecked.
            mysql.Execute(new {filter_enddate=p.Get("filter_enddate").Value,filter_js_begdate=p.Get("filter_begdate").Value});
            // The method returns the builder's TableName, not the rows. Callers read the report
            // from that table after Execute has filled it.
            return mysql.TableName;
        }
       
    }
}
