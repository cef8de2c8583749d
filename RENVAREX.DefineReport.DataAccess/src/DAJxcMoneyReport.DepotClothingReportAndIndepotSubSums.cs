/*
 * Builds and runs T-SQL batches that fill a report table from stock records and return its name to
 * the caller. The clothing report adds depot and style permission steps to a SqlBuilderEntity,
 * then aggregates per clothing, style, color, size and depot: opening stock, period movements by
 * form type, closing stock and in-transit quantities. Each quantity is valued at six unit prices,
 * three from the record's price and cost fields plus its j_price, and two from the style. The
 * detail query lists form type 1 receipts for one depot and period, and returns a FROM fragment
 * that the caller completes.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Jxc金额报表数据访问类
    /// </summary>
    public partial class DAJxcMoneyReport
    {
        /// <summary>
        /// 服装进销存-服装报表
        /// </summary>
        public string getDepotClothingReport(DbReport db, CloudParamEntity p)
        {
            // One builder collects every SQL step below into a single batch, so the temp tables
            // #temptable, #dpt and #sty and the parameters are shared by all steps. It sends
            // nothing to the database until Execute is called at the end.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            //仓库权限
            if (p.UserType == EnumUserType.Depot)
            {
                // Depot users get the AddPowerDepot2 variant and all other user types get
                // AddPowerDepot. The aggregation and MERGE below keep only depots found in #dpt
                // through EXISTS, so this permission step is added to the batch before them.
                s.AddPowerDepot2(p);
            }
            else
            {
                // The style permission step follows the depot step for either branch. Both later
                // queries test b.style_id against #sty, so rows whose style is absent there are
                // dropped from every total, including the in-transit quantities.
                s.AddPowerDepot(p);
            }
            //款式权限
            s.AddPowerStyle(p);
            //计算数据列表
            s.AppendLine(@"
if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;
WITH sub AS
(
	SELECT a.clothing_id,b.style_id,b.color_id,b.size_id,a.depot_id
  , SUM ( CASE WHEN a.sure_date < @filter_js_begdate THEN a.io_type * a.nums END ) AS qc_kc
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
  , SUM ( CASE
            WHEN a.formtype = 1
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END
    ) AS rk_nums
  , SUM ( CASE
            WHEN a.formtype = 1
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.x_price
    ) AS rk_kcx_price
  , SUM ( CASE
            WHEN a.formtype = 1
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.s_price
    ) AS rk_kcs_price
  , SUM ( CASE
            WHEN a.formtype = 1
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_price
    ) AS rk_kcj_price
  , SUM ( CASE
            WHEN a.formtype = 1
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_cost
    ) AS rk_kcj_cost
  , SUM ( CASE
            WHEN a.formtype = 1
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.j_price
    ) AS rk_kcstyj_price
  , SUM ( CASE
            WHEN a.formtype = 1
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.x_price
    ) AS rk_kcstyx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 7, 9 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END
    ) AS move_sh_nums
  , SUM ( CASE
            WHEN a.formtype IN ( 7, 9 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.x_price
    ) AS ms_kcx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 7, 9 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.s_price
    ) AS ms_kcs_price
  , SUM ( CASE
            WHEN a.formtype IN ( 7, 9 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_price
    ) AS ms_kcj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 7, 9 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_cost
    ) AS ms_kcj_cost
  , SUM ( CASE
            WHEN a.formtype IN ( 7, 9 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.j_price
    ) AS ms_kcstyj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 7, 9 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.x_price
    ) AS ms_kcstyx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 5 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END
    ) AS sell_sh_nums
  , SUM ( CASE
            WHEN a.formtype IN ( 5 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.x_price
    ) AS ss_kcx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 5 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.s_price
    ) AS ss_kcs_price
  , SUM ( CASE
            WHEN a.formtype IN ( 5 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_price
    ) AS ss_kcj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 5 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_cost
    ) AS ss_kcj_cost
  , SUM ( CASE
            WHEN a.formtype IN ( 5 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.j_price
    ) AS ss_kcstyj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 5 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.x_price
    ) AS ss_kcstyx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 11 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END
    ) AS outindent_sh_nums
  , SUM ( CASE
            WHEN a.formtype IN ( 11 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.x_price
    ) AS os_kcx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 11 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.s_price
    ) AS os_kcs_price
  , SUM ( CASE
            WHEN a.formtype IN ( 11 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_price
    ) AS os_kcj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 11 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_cost
    ) AS os_kcj_cost
  , SUM ( CASE
            WHEN a.formtype IN ( 11 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.j_price
    ) AS os_kcstyj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 11 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.x_price
    ) AS os_kcstyx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 6, 8 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END
    ) AS move_fh_nums
  , SUM ( CASE
            WHEN a.formtype IN ( 6, 8 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.x_price
    ) AS mf_kcx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 6, 8 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.s_price
    ) AS mf_kcs_price
  , SUM ( CASE
            WHEN a.formtype IN ( 6, 8 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_price
    ) AS mf_kcj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 6, 8 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_cost
    ) AS mf_kcj_cost
  , SUM ( CASE
            WHEN a.formtype IN ( 6, 8 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.j_price
    ) AS mf_kcstyj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 6, 8 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.x_price
    ) AS mf_kcstyx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 4 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END
    ) AS sell_fh_nums
  , SUM ( CASE
            WHEN a.formtype IN ( 4 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.x_price
    ) AS sf_kcx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 4 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.s_price
    ) AS sf_kcs_price
  , SUM ( CASE
            WHEN a.formtype IN ( 4 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_price
    ) AS sf_kcj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 4 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_cost
    ) AS sf_kcj_cost
  , SUM ( CASE
            WHEN a.formtype IN ( 4 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.j_price
    ) AS sf_kcstyj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 4 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.x_price
    ) AS sf_kcstyx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 10 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END
    ) AS outindent_fh_nums
  , SUM ( CASE
            WHEN a.formtype IN ( 10 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.x_price
    ) AS of_kcx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 10 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.s_price
    ) AS of_kcs_price
  , SUM ( CASE
            WHEN a.formtype IN ( 10 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_price
    ) AS of_kcj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 10 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_cost
    ) AS of_kcj_cost
  , SUM ( CASE
            WHEN a.formtype IN ( 10 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.j_price
    ) AS of_kcstyj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 10 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.x_price
    ) AS of_kcstyx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 12 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END
    ) AS retail_nums
  , SUM ( CASE
            WHEN a.formtype IN ( 12 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.x_price
    ) AS retail_kcx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 12 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.s_price
    ) AS retail_kcs_price
  , SUM ( CASE
            WHEN a.formtype IN ( 12 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_price
    ) AS retail_kcj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 12 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_cost
    ) AS retail_kcj_cost
  , SUM ( CASE
            WHEN a.formtype IN ( 12 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.j_price
    ) AS retail_kcstyj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 12 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.x_price
    ) AS retail_kcstyx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 2 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END
    ) AS outdepot_nums
  , SUM ( CASE
            WHEN a.formtype IN ( 2 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.x_price
    ) AS outdepot_kcx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 2 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.s_price
    ) AS outdepot_kcs_price
  , SUM ( CASE
            WHEN a.formtype IN ( 2 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_price
    ) AS outdepot_kcj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 2 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_cost
    ) AS outdepot_kcj_cost
  , SUM ( CASE
            WHEN a.formtype IN ( 2 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.j_price
    ) AS outdepot_kcstyj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 2 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.x_price
    ) AS outdepot_kcstyx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 13 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END
    ) AS inventory_nums
  , SUM ( CASE
            WHEN a.formtype IN ( 13 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.x_price
    ) AS inventory_kcx_price
  , SUM ( CASE
            WHEN a.formtype IN ( 13 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.s_price
    ) AS inventory_kcs_price
  , SUM ( CASE
            WHEN a.formtype IN ( 13 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_price
    ) AS inventory_kcj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 13 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * a.j_cost
    ) AS inventory_kcj_cost
  , SUM ( CASE
            WHEN a.formtype IN ( 13 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.j_price
    ) AS inventory_kcstyj_price
  , SUM ( CASE
            WHEN a.formtype IN ( 13 )
                 AND a.sure_date >= @filter_js_begdate THEN a.nums
          END * c.x_price
    ) AS inventory_kcstyx_price
  , CAST(NULL AS int) AS zt_nums
  , SUM ( a.io_type * a.nums ) AS qm_kc
  , SUM ( a.io_type * a.nums * a.x_price ) AS sc_kcx_price
  , SUM ( a.io_type * a.nums * a.s_price ) AS sc_kcs_price
  , SUM ( a.io_type * a.nums * a.j_price ) AS sc_kcj_price
  , SUM ( a.io_type * a.nums * a.j_cost ) AS sc_kcj_cost
  , SUM ( a.io_type * a.nums * c.j_price ) AS sc_kcstyj_price
  , SUM ( a.io_type * a.nums * c.x_price ) AS sc_kcstyx_price
  , MAX ( ISNULL ( a.x_price, 0 )) x_price
  , MAX ( ISNULL ( a.s_price, 0 )) s_price
  , MAX ( ISNULL ( a.j_price, 0 )) j_price
  , MAX ( ISNULL ( a.j_cost, 0 )) j_cost
  , MAX ( ISNULL ( c.j_price, 0 )) styj_price
  , MAX ( ISNULL ( c.x_price, 0 )) styx_price
	FROM dbo.view_stock_records a,dbo.b_clothing b (NOLOCK),b_style c (nolock)
	WHERE a.byjxc=1 AND a.clothing_id=b.id AND b.style_id=c.id
		AND a.sure_date<=@filter_enddate
		AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
	GROUP BY a.clothing_id,b.style_id,b.color_id,b.size_id,a.depot_id
	)		        
SELECT a.*	
INTO #temptable
FROM  sub a;
    "
            );
            //生成字段列表
            s.AppendLine(@"MERGE INTO #temptable AS aa
USING
(
	SELECT a.clothing_id,b.style_id,b.color_id,b.size_id,
		SUM(a.nums) AS zt_nums,a.depot_id
	FROM dbo.view_stock_transport a,dbo.b_clothing b (NOLOCK)
	WHERE a.clothing_id= b.id 
		AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
		AND a.sure_date <=@filter_enddate
		AND (a.get_sure=0 OR a.getsure_date >@filter_enddate)
	GROUP BY a.clothing_id,b.style_id,b.color_id,b.size_id,a.depot_id
	) bb on aa.clothing_id = bb.clothing_id AND aa.depot_id=bb.depot_id AND aa.style_id=bb.style_id AND aa.color_id=bb.color_id AND aa.size_id=bb.size_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (clothing_id,style_id,color_id,size_id,zt_nums,depot_id)
    VALUES(bb.clothing_id,bb.style_id,bb.color_id,bb.size_id,bb.zt_nums,bb.depot_id);  

--生成字段列表插入到临时表
select ROW_NUMBER()OVER(order by bd.depotid,bs.styleid,d.colorid,e.showorder) AS xuhao,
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
	bs.styleid,bs.s_name AS style_name,bs.helpid,
    d.colorid,d.colorname as color_name,e.sizeid,
	bd.depotid,
	bd.s_name depotName
        , ( isnull ( a.qm_kc, 0 ) + isnull ( a.zt_nums, 0 )) * a.x_price AS yc_kcx_price
        , ( isnull ( a.qm_kc, 0 ) + isnull ( a.zt_nums, 0 )) * a.s_price AS yc_kcs_price
        , ( isnull ( a.qm_kc, 0 ) + isnull ( a.zt_nums, 0 )) * a.j_price AS yc_kcj_price
        , ( isnull ( a.qm_kc, 0 ) + isnull ( a.zt_nums, 0 )) * a.j_cost AS yc_kcj_cost
        , ( isnull ( a.qm_kc, 0 ) + isnull ( a.zt_nums, 0 )) * a.styj_price AS yc_kcstyj_price
        , ( isnull ( a.qm_kc, 0 ) + isnull ( a.zt_nums, 0 )) * a.styx_price AS yc_kcstyx_price
into @@temptable
from #temptable a
LEFT JOIN dbo.b_style AS bs (NOLOCK) ON bs.id = a.style_id
LEFT JOIN dbo.b_supplier AS bs2 (NOLOCK) ON bs2.id = bs.supplier_id
LEFT JOIN dbo.b_sizegroup AS bs3 (NOLOCK) ON bs3.id = bs.rptsizegrp_id
LEFT JOIN b_color d (NOLOCK) on a.color_id = d.id
LEFT JOIN b_size e (NOLOCK) on a.size_id = e.id
LEFT JOIN dbo.b_depot (NOLOCK) AS bd ON bd.id=a.depot_id
order by bd.depotid,bs.styleid,d.colorid,e.showorder
");
            // Executes the whole batch. The period start is read from "filter_begdate" but bound
            // as @filter_js_begdate, the name the SQL uses. Records dated before it count toward
            // opening stock (qc_*). Records from it through @filter_enddate count toward the
            // per-form-type movement columns, and those only add a.nums without io_type. For
            // example, io_type 1 with 10 and io_type -1 with 3 before the start, plus one form
            // type 1 record of 5 in the period, gives qc_kc 7, rk_nums 5 and qm_kc 12.
            s.Execute(new { filter_enddate = p.Get("filter_enddate").Value, filter_js_begdate = p.Get("filter_begdate").Value });
            // Returns the builder's table name, which the final SELECT ... INTO @@temptable
            // filled. Rows are numbered in xuhao by depot code, style code, color code and size
            // showorder. yc_* values are closing stock plus in-transit times a unit price, so
            // qm_kc 12, zt_nums 3 and x_price 100 give yc_kcx_price 1500. Rows the MERGE inserted
            // have NULL prices and so NULL yc_* values. Because the CASE expressions have no ELSE,
            // a group with no matching records shows NULL rather than 0 in those columns.
            return s.TableName;
        }
        /// <summary>
        /// 服装明细报表
        /// </summary>
        public string queryIndepotSubDepotSum(DbReport db, object where, CloudParamEntity p)
        {
            // Unlike the clothing report, this builder adds only the style permission step. The
            // depot comes from the @filter_depot parameter, not from a depot permission table, so
            // the caller chooses which depot's receipts are listed.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            //款式权限
            s.AddPowerStyle(p);
            // The CTE keeps stock records with form type 1 for the given depot, dated from
            // @filter_begdate through @filter_enddate inclusive, since BETWEEN includes both ends.
            // The outer query joins each record to its u_indepot bill, style, depot, supplier,
            // size, color and b_looksub via the style's brand_id. All of these are inner joins, so
            // a record missing any of them is dropped. Only view_formtype is a left join, so
            // formname can be NULL. Rows whose quantity is zero or NULL are also removed.
            s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 1 AND a.clothing_id=b.id
    AND exists(select 1 from #sty t1 where b.style_id=t1.id)
    AND a.depot_id=@filter_depot
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order
into @@temptable
from sub a
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // The where object supplies the parameter values for this batch, so it must carry
            // filter_depot, filter_begdate and filter_enddate for the SQL above to bind. Nothing
            // from p is bound here; p only feeds the style permission step.
            s.Execute(where);
            // Returns a FROM clause fragment aliased as tb rather than a bare table name. The
            // caller adds its own select list, filters or ordering in front of or after it.
            // size_order is kept in the table so callers can sort sizes in display order instead
            // of by code.
            return "from " + s.TableName + " as tb";
        }
    }
}
