/*
 * Builds the stock-value report per item variant in two SQL batches run by one Execute. The first
 * groups stock records dated up to filter_enddate into #temptable. Rows before filter_begdate give
 * the opening stock, later rows are split by formtype into movement columns of plain nums, and all
 * rows give the io_type-signed closing stock qm_kc. The second merges in-transit counts into
 * zt_nums by clothing_id, then adds style, supplier, colour and size attributes and writes the
 * numbered rows to the builder's table. The yc_ columns price closing plus in-transit stock, so 10
 * on hand plus 2 in transit at x_price 50 give 600.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
	/// <summary>
	/// Data access for the stock-value report. Each row is one item variant (clothing_id with its
	/// style, colour and size). It carries counts and values for opening stock, each movement type,
	/// stocktaking, closing stock and goods in transit.
	/// </summary>
	public partial class DAJxcMoneyReport
	{
		/// <summary>
		/// Builds and runs the report batch, then returns the builder's TableName. Only variants in
		/// warehouses from #dpt and styles from #sty are counted, so those filters must be added
		/// before the SQL text.
		/// </summary>
		public string getClothingReport(DbReport db, CloudParamEntity p)
		{
			// All permission filters and SQL text go into this one builder, and are run together
			// by the single Execute call at the end.
			var s = new SqlBuilderEntity(db);
			// Shop users get their warehouse filter from AddPowerDepot2, and every other user type
			// from AddPowerDepot. Both paths must give the batch the #dpt table it reads.
			if (p.UserType == EnumUserType.SHOP)
			{
				// Whatever AddPowerDepot2 puts in #dpt decides which depot_id values both the
				// stock pass and the in-transit pass keep. A record from a warehouse outside #dpt
				// is therefore missing from every column: opening, each movement type, closing and
				// in transit.
				s.AddPowerDepot2(p);
			}
			else {
				// Every user type other than SHOP takes this path, DptUser included. This differs
				// from the member points report, where DptUser gets AddDptUserDepot instead. The
				// #dpt built here filters the stock records and the transport records in the same
				// way.
				s.AddPowerDepot(p);
			}
			// Adds the style filter, which the SQL reads as #sty. It runs for every user type.
			s.AddPowerStyle(p);
			
			// First batch: one grouped pass over stock records up to the end date builds
			// #temptable, with one row per variant.
			s.AppendLine (@"
if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;
WITH sub AS
(
	SELECT a.clothing_id,b.style_id,b.color_id,b.size_id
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
	GROUP BY a.clothing_id,b.style_id,b.color_id,b.size_id
	)			
SELECT a.*	
INTO #temptable
FROM  sub a;
    ") ;
			
			// Second batch: goods in transit. These are transport records confirmed on or before
			// the end date that were not yet received by then, either get_sure = 0 or received
			// after the end date.
			s.AppendLine(@"MERGE INTO #temptable AS aa
USING
(
	SELECT a.clothing_id,b.style_id,b.color_id,b.size_id,
		SUM(a.nums) AS zt_nums
	FROM dbo.view_stock_transport a,dbo.b_clothing b (NOLOCK)
	WHERE a.clothing_id= b.id 
		AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
		AND a.sure_date <=@filter_enddate
		AND (a.get_sure=0 OR a.getsure_date >@filter_enddate)
	GROUP BY a.clothing_id,b.style_id,b.color_id,b.size_id
	) bb on aa.clothing_id = bb.clothing_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (clothing_id,style_id,color_id,size_id,zt_nums)
    VALUES(bb.clothing_id,bb.style_id,bb.color_id,bb.size_id,bb.zt_nums);  

--生成字段列表插入到临时表
select ROW_NUMBER()OVER(ORDER BY bs.styleid,d.colorid,e.showorder) AS xuhao,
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
    d.colorid,d.colorname as color_name,e.sizeid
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
left join b_color d (NOLOCK) on a.color_id = d.id
left join b_size e (NOLOCK) on a.size_id = e.id;
");
			// Runs everything added to the builder in one call. The temp tables (#dpt, #sty,
			// #temptable) are shared between the statements in the batch, so the pieces must not
			// be run separately.
			s.Execute(new { filter_enddate = p.Get("filter_enddate").Value, 
			                filter_js_begdate = p.Get("filter_begdate").Value });
			// The caller reads the report rows from the table named by TableName.
			return s.TableName;
		} 
	}
}
