/*
 * Builds and runs stock movement (进销存) report queries grouped by depot, by merchant, by style, and
 * by style plus color. Each public method follows the same sequence. It adds permission setup,
 * then computes opening stock from b_stock_total before the begin date and sums period movements
 * by form type. It then merges the opening and in-transit quantities into #temptable, numbers the
 * rows and copies them into @@temptable. The appended blocks share session temp tables (#dpt,
 * #sty, #qc_kc_data, #temptable), so they depend on running in the appended order through one
 * Execute call. Closing stock is opening quantity plus the signed net movement of the period.
 */
using Cloud.Public;
using Cloud.Public.Entity;

/*
 * 进销存报表
 */

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcReport
    {
        private void jsview_stock_transport(DbFactory db, string temptable)
        {
        }
        
        //按店报表
        public string getDepotReport(DbReport db, CloudParamEntity p)
        {
            // A fresh builder per report; every AppendLine adds text that the single Execute call
            // below runs, and later blocks read temp tables that earlier blocks create.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            // Shop users and other users take different permission setup paths; the query text
            // below filters on #dpt and #sty, so this setup is appended ahead of it.
            if (p.UserType == EnumUserType.店铺用户)
            {
                sb.AddDptUserDepot(p);
            }
            else
            {
                sb.AddPowerDepot(p);
            }

            //增加款权限
            sb.AddPowerStyle(p);

            // Opening stock per depot and item is built from b_stock_total rows confirmed strictly
            // before the begin date, signed by io_type. For example, a row with io_type 1 and nums
            // 10 plus one with io_type -1 and nums 4 net to 6. The EXISTS test on b.style_id also
            // drops rows whose clothing_id has no b_clothing match, because b.style_id is then
            // NULL.
            sb.AppendLine(@"
--计算期初
SELECT a.depot_id,a.clothing_id,sum(a.io_type*a.nums) as nums 
INTO #qc_kc_data
FROM b_stock_total a(nolock) 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
where a.sure_date < @filter_js_begdate
and exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)
and exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)
group by a.depot_id,a.clothing_id;");

            // The DROP lets SELECT INTO recreate #temptable if an earlier run left it in the
            // session. Period rows run from the begin date through the end date, both inclusive.
            // The per-form-type columns sum raw nums without the io_type sign, while qm_kc2 is the
            // signed net change. The merge then fills qc_kc for depots with period activity and
            // inserts a row for depots that have only opening stock. HAVING skips opening totals
            // of zero, so such depots keep qc_kc NULL.
            sb.AppendLine(@"
--准备本期数据
if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;
WITH sub AS
(
	SELECT a.formtype,a.sure_date,a.depot_id,a.clothing_id,a.io_type,a.nums
	FROM b_stock_records a LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id=b.id
	where   a.sure_date between @filter_js_begdate and @filter_enddate
	and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)
	and exists(SELECT 1 FROM #sty t2 where b.style_id=t2.id)
	)
SELECT a.depot_id,
	b.depotid,b.s_name AS depot_name,b.helpid,
	cast(null as int) AS qc_kc,
	SUM(CASE WHEN a.formtype=1 AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS rk_nums,
	SUM(CASE WHEN a.formtype IN(7,9) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS move_sh_nums,
	SUM(CASE WHEN a.formtype IN(5) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS sell_sh_nums,
	SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outindent_sh_nums,
	SUM(CASE WHEN a.formtype IN(6,8) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS move_fh_nums,
	SUM(CASE WHEN a.formtype IN(4) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS sell_fh_nums,
	SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outindent_fh_nums,
	SUM(CASE WHEN a.formtype IN(12) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS retail_nums,
	SUM(CASE WHEN a.formtype IN(2) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outdepot_nums,
	SUM(CASE WHEN a.formtype IN(13) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS inventory_nums,
	CAST(NULL as int) AS zt_nums,
	SUM(a.io_type*a.nums) AS qm_kc2
INTO #temptable
FROM sub a left join dbo.b_depot b (nolock) on  a.depot_id=b.id
left join b_clothing c (nolock) on a.clothing_id=c.id
group by a.depot_id,b.depotid,b.s_name,b.helpid;

--期初按店汇总
merge INTO #temptable as aa
using
(
	SELECT a.depot_id,b.depotid,b.s_name as depot_name,b.helpid,sum(nums) as nums 
	FROM  #qc_kc_data a,b_depot b
	where a.depot_id = b.id
	group by a.depot_id,b.depotid,b.s_name,b.helpid
	HAVING ISNULL(SUM(nums),0) != 0
) as bb on aa.depot_id = bb.depot_id
when matched then
    update set aa.qc_kc = bb.nums	
when not matched then  
    insert (depot_id,depotid,depot_name,helpid,qc_kc)
    values(bb.depot_id,bb.depotid,bb.depot_name,bb.helpid,bb.nums); 
");

            // In-transit rows are transport rows confirmed on or before the end date whose
            // get_sure is 0 or whose getsure_date falls after the end date. Depots that only have
            // in-transit stock get a new row. The final SELECT numbers rows by depot code and sets
            // qm_kc = isnull(qc_kc,0)+isnull(qm_kc2,0). For example, qc_kc 6 with qm_kc2 -2 gives
            // 4, and a row holding only zt_nums gives 0. zt_nums never enters qm_kc.
            sb.AppendLine(@"MERGE INTO #temptable AS aa
USING
(
	SELECT a.depot_id,c.depotid,c.s_name as depot_name,helpid,sum(a.nums) as zt_nums
	FROM dbo.view_stock_transport a 
	LEFT JOIN dbo.b_clothing b (nolock) ON a.clothing_id= b.id
	left join dbo.b_depot c (nolock) on a.depot_id=c.id
	where 
		exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)
		and exists(SELECT 1 FROM #sty t2 where b.style_id=t2.id)
		and a.sure_date <=@filter_enddate
		and (a.get_sure=0 or a.getsure_date >@filter_enddate)
	group by a.depot_id,c.depotid,c.s_name,helpid
	HAVING ISNULL(SUM(nums),0) != 0
) bb ON aa.depot_id=bb.depot_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (depot_id,depotid,depot_name,helpid,zt_nums)
    VALUES(bb.depot_id,bb.depotid,bb.depot_name,bb.helpid,bb.zt_nums);       
    
SELECT row_number()over(order by a.depotid) as xuhao,*,isnull(qc_kc,0)+isnull(qm_kc2,0) as qm_kc
INTO @@temptable
FROM #temptable a");
            // The SQL name @filter_js_begdate is bound from the "filter_begdate" parameter, so
            // renaming either side breaks the mapping; depotlist is passed too, though none of the
            // query text appended above names @depotlist.
            sb.Execute(new { depotlist = p.Depot_Id, filter_enddate = p.Get("filter_enddate").Value, filter_js_begdate = p.Get("filter_begdate").Value });
            // The only result is the builder's TableName, read after Execute; no rows are returned
            // directly.
            return sb.TableName;
        }

        //按结算方报表
        public string getMerchantReport(DbReport db, CloudParamEntity p)
        {
            // Same pipeline as getDepotReport, but each stock row is mapped to a merchant through
            // its depot's merchant_id, so several depots roll up into one row.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            if (p.UserType == EnumUserType.店铺用户)
            {
                sb.AddDptUserDepot(p);
            }
            else
            {
                sb.AddPowerDepot(p);
            }

            //增加款权限
            sb.AddPowerStyle(p);

            // Opening stock is grouped per merchant and item; the join to b_merchant d adds no
            // column or filter here. The period query keeps depots without a merchant as a NULL
            // merchant_id group through its left join. The opening merge instead uses an inner
            // join to b_merchant, so those rows drop out of it.
            sb.AppendLine(@"
--计算期初
SELECT c.merchant_id,a.clothing_id,sum(a.io_type*a.nums) as nums 
INTO #qc_kc_data
FROM dbo.b_stock_total(NOLOCK) a 
left join b_clothing b on a.clothing_id=b.id
LEFT JOIN dbo.b_depot c ON a.depot_id=c.id
left join dbo.b_merchant d on c.merchant_id=d.id
where a.sure_date < @filter_js_begdate
and exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)
and exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)
group by c.merchant_id,a.clothing_id;

--准备本期数据
if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;
WITH sub AS
(
	SELECT a.formtype,a.sure_date,c.merchant_id,a.clothing_id,a.io_type,a.nums
	FROM b_stock_records a 
	LEFT join dbo.b_clothing b (nolock) on a.clothing_id=b.id
	LEFT join dbo.b_depot c (nolock) on a.depot_id=c.id
	where   a.sure_date between @filter_js_begdate and @filter_enddate
	and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)
	and exists(SELECT 1 FROM #sty t2 where b.style_id=t2.id)
	)
SELECT a.merchant_id,
	b.merchantid,b.s_name as merchant_name,b.helpid,
	cast(null as int) AS qc_kc,
	SUM(CASE WHEN a.formtype=1 AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS rk_nums,
	SUM(CASE WHEN a.formtype IN(7,9) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS move_sh_nums,
	SUM(CASE WHEN a.formtype IN(5) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS sell_sh_nums,
	SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outindent_sh_nums,
	SUM(CASE WHEN a.formtype IN(6,8) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS move_fh_nums,
	SUM(CASE WHEN a.formtype IN(4) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS sell_fh_nums,
	SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outindent_fh_nums,
	SUM(CASE WHEN a.formtype IN(12) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS retail_nums,
	SUM(CASE WHEN a.formtype IN(2) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outdepot_nums,
	SUM(CASE WHEN a.formtype IN(13) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS inventory_nums,
	CAST(NULL as int) AS zt_nums,
	SUM(a.io_type*a.nums) AS qm_kc2
INTO #temptable
FROM sub a left join dbo.b_merchant b (nolock) on  a.merchant_id=b.id
left join b_clothing c (nolock) on a.clothing_id=c.id
group by a.merchant_id,b.merchantid,b.s_name,b.helpid;

--期初按结算方汇总
merge INTO #temptable as aa
using
(
	SELECT a.merchant_id,b.merchantid,b.s_name as merchant_name,b.helpid,sum(nums) as nums 
	FROM  #qc_kc_data a,b_merchant b
	where a.merchant_id = b.id
	group by a.merchant_id,b.merchantid,b.s_name,b.helpid
	HAVING ISNULL(SUM(nums),0) != 0
) as bb on aa.merchant_id = bb.merchant_id
when matched then
    update set aa.qc_kc = bb.nums	
when not matched then  
    insert (merchant_id,merchantid,merchant_name,helpid,qc_kc)
    values(bb.merchant_id,bb.merchantid,bb.merchant_name,bb.helpid,bb.nums); 
");

            // In-transit quantities per merchant use the same end-date rule as the depot report.
            // Matching is on merchant_id equality, so a NULL merchant_id never matches and is
            // inserted as its own row. Final rows are numbered by merchant code.
            sb.AppendLine(@"merge INTO #temptable as aa
using
(
	SELECT c.merchant_id,d.merchantid,d.s_name as merchant_name,d.helpid,sum(a.nums) as zt_nums
	FROM dbo.view_stock_transport a 
	left join dbo.b_clothing b (nolock) on a.clothing_id= b.id
	left join dbo.b_depot c (nolock) on a.depot_id=c.id
	left join dbo.b_merchant d (nolock) on c.merchant_id=d.id
	where 
		exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)
		and exists(SELECT 1 FROM #sty t2 where b.style_id=t2.id)
		and a.sure_date <=@filter_enddate
		and (a.get_sure=0 or a.getsure_date >@filter_enddate)
	group by c.merchant_id,d.merchantid,d.s_name,d.helpid
	HAVING ISNULL(SUM(nums),0) != 0
) bb on aa.merchant_id=bb.merchant_id
when matched then
    update set aa.zt_nums = bb.zt_nums	
when not matched then  
    insert (merchant_id,merchantid,merchant_name,helpid,zt_nums)
    values(bb.merchant_id,bb.merchantid,bb.merchant_name,bb.helpid,bb.zt_nums);       
    
SELECT row_number()over(order by a.merchantid) AS xuhao,*,isnull(qc_kc,0)+isnull(qm_kc2,0) as qm_kc
INTO @@temptable
FROM #temptable a");
            // Parameters are identical to the depot report, including the filter_begdate to
            // @filter_js_begdate mapping.
            sb.Execute(new { depotlist = p.Depot_Id, filter_enddate = p.Get("filter_enddate").Value, filter_js_begdate = p.Get("filter_begdate").Value });
            return sb.TableName;
        }


        //按款号进销存报表（只显示计算进销存款的数据）
        public string getStyleReport(DbReport db, CloudParamEntity p)
        {
            // Style-level report: period movements come from view_stock_records limited to byjxc =
            // 1 and grouped by style, and style master data is joined only in the last step.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            if (p.UserType == EnumUserType.店铺用户)
            {
                sb.AddDptUserDepot(p);
            }
            else
            {
                sb.AddPowerDepot(p);
            }

            //增加款权限
            sb.AddPowerStyle(p);

            // Opening stock is still taken per depot and item, then rolled up to style in the
            // merge through b_clothing; this opening query has no byjxc condition. The CTE already
            // aggregates per style, so #temptable holds one row per style_id with qc_kc and
            // zt_nums as NULL placeholders. A style with opening stock but no period movement gets
            // a row with only style_id and qc_kc.
            sb.AppendLine(@"
--计算期初
SELECT a.depot_id,a.clothing_id,sum(a.io_type*a.nums) as nums 
INTO #qc_kc_data
FROM dbo.b_stock_total(NOLOCK) a 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
where a.sure_date < @filter_js_begdate
    and exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)
    and exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)
group by a.depot_id,a.clothing_id;

if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;
--准备本期数据
WITH sub AS
(
	SELECT b.style_id,
		cast(null as int) AS qc_kc,
		SUM(CASE WHEN a.formtype=1 AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS rk_nums,
		SUM(CASE WHEN a.formtype IN(7,9) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS move_sh_nums,
		SUM(CASE WHEN a.formtype IN(5) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS sell_sh_nums,
		SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outindent_sh_nums,
		SUM(CASE WHEN a.formtype IN(6,8) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS move_fh_nums,
		SUM(CASE WHEN a.formtype IN(4) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS sell_fh_nums,
		SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outindent_fh_nums,
		SUM(CASE WHEN a.formtype IN(12) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS retail_nums,
		SUM(CASE WHEN a.formtype IN(2) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outdepot_nums,
		SUM(CASE WHEN a.formtype IN(13) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS inventory_nums,
		CAST(NULL as int) AS zt_nums,
		SUM(a.io_type*a.nums) AS qm_kc2                   
        FROM     view_stock_records a LEFT JOIN 
                dbo.b_clothing b (NOLOCK) ON a.clothing_id = b.id
        WHERE    a.byjxc = 1
			AND a.sure_date between @filter_js_begdate and @filter_enddate
			AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
			AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
    GROUP BY b.style_id                         
		) 
SELECT a.*	
INTO #temptable
FROM sub a;

--期初按款汇总
merge INTO #temptable as aa
using
(
	SELECT b.style_id,sum(nums) as nums 
	FROM  #qc_kc_data a,b_clothing b
	where a.clothing_id=b.id
	group by b.style_id
	HAVING ISNULL(SUM(nums),0) != 0
) as bb on aa.style_id = bb.style_id
WHEN MATCHED THEN
    UPDATE SET aa.qc_kc = bb.nums	
WHEN NOT MATCHED THEN  
    INSERT (style_id,qc_kc)
    VALUES(bb.style_id,bb.nums);  
    ");

            // In-transit quantities per style are merged by style_id. The final SELECT numbers
            // rows by style code and computes qm_kc as opening plus signed net movement. It
            // attaches style, supplier and size-group attributes through left joins, so a style
            // without a b_style row keeps its figures with NULL attributes. st_wl shows '是' only
            // when it equals 1, and 0 and NULL both show '否'.
            sb.AppendLine(@"MERGE INTO #temptable AS aa
USING
(
	SELECT b.style_id,
		SUM(a.nums) AS zt_nums
	FROM dbo.view_stock_transport a left join dbo.b_clothing b (NOLOCK) on a.clothing_id= b.id 
	WHERE  EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
		AND a.sure_date <=@filter_enddate
		AND (a.get_sure=0 OR a.getsure_date >@filter_enddate)
	GROUP BY b.style_id
	HAVING ISNULL(SUM(nums),0) != 0
	) bb on aa.style_id = bb.style_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (style_id,zt_nums)
    VALUES(bb.style_id,bb.zt_nums);  

--生成字段列表插入到临时表
SELECT ROW_NUMBER()OVER(ORDER BY bs.styleid) AS xuhao,
    a.*,
    isnull(a.qc_kc,0) + isnull(a.qm_kc2,0) as qm_kc,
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
    bs.j_price ,
    bs.x_price ,
    bs.pj_price ,
    bs.px_price ,
    bs.j_cost ,
    bs.h_cost ,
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
INTO @@temptable
FROM #temptable a
LEFT JOIN dbo.b_style AS bs (NOLOCK) ON bs.id = a.style_id
LEFT JOIN dbo.b_supplier AS bs2 (NOLOCK) ON bs2.id = bs.supplier_id
LEFT JOIN dbo.b_sizegroup AS bs3 (NOLOCK) ON bs3.id = bs.rptsizegrp_id;
");
            // Unlike the depot and merchant reports, no depotlist is passed; only the two dates
            // are bound, the begin date again coming from "filter_begdate".
            sb.Execute(new { filter_enddate = p.Get("filter_enddate").Value, filter_js_begdate = p.Get("filter_begdate").Value });
            return sb.TableName;
        }

        //按款色号进销存报表（只显示计算进销存款的数据）
        public string getStyleColorReport(DbReport db, CloudParamEntity p)
        {
            // Style-and-color report: same flow as getStyleReport but keyed on (style_id,
            // color_id) taken from b_clothing, with color code and name added from b_color.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            if (p.UserType == EnumUserType.店铺用户)
            {
                sb.AddDptUserDepot(p);
            }
            else
            {
                sb.AddPowerDepot(p);
            }

            //增加款权限
            sb.AddPowerStyle(p);

            // Opening and period data are keyed by style and color. The merge matches both columns
            // with plain equality, so a pair whose color_id is NULL never matches and is inserted
            // as a separate row rather than updating one.
            sb.AppendLine(@"
--计算期初
SELECT a.depot_id,a.clothing_id,sum(a.io_type*a.nums) as nums 
INTO #qc_kc_data
FROM dbo.b_stock_total(NOLOCK) a 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
where a.sure_date < @filter_js_begdate
and exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)
and exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)
group by a.depot_id,a.clothing_id;

--准备本期数据
if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;
WITH sub AS
(
	SELECT b.style_id,b.color_id,
		cast(null as int) AS qc_kc,
		SUM(CASE WHEN a.formtype=1 AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS rk_nums,
		SUM(CASE WHEN a.formtype IN(7,9) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS move_sh_nums,
		SUM(CASE WHEN a.formtype IN(5) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS sell_sh_nums,
		SUM(CASE WHEN a.formtype IN(11) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outindent_sh_nums,
		SUM(CASE WHEN a.formtype IN(6,8) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS move_fh_nums,
		SUM(CASE WHEN a.formtype IN(4) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS sell_fh_nums,
		SUM(CASE WHEN a.formtype IN(10) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outindent_fh_nums,
		SUM(CASE WHEN a.formtype IN(12) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS retail_nums,
		SUM(CASE WHEN a.formtype IN(2) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS outdepot_nums,
		SUM(CASE WHEN a.formtype IN(13) AND a.sure_date >=@filter_js_begdate THEN a.nums END) AS inventory_nums,
		CAST(NULL as int) AS zt_nums,
		SUM(a.io_type*a.nums) AS qm_kc2
	FROM  view_stock_records a LEFT JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id=b.id
	WHERE a.byjxc=1
		AND a.sure_date between @filter_js_begdate and @filter_enddate
		AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
	GROUP BY b.style_id,b.color_id
	)
SELECT a.*
INTO #temptable
FROM sub a;

--期初按款色汇总
merge INTO #temptable as aa
using
(
	SELECT b.style_id,b.color_id,sum(nums) as nums 
	FROM  #qc_kc_data a,b_clothing b
	where a.clothing_id=b.id
	group by b.style_id,b.color_id
	HAVING ISNULL(SUM(nums),0) != 0
) as bb on aa.style_id = bb.style_id and aa.color_id = bb.color_id
WHEN MATCHED THEN
    UPDATE SET aa.qc_kc = bb.nums	
WHEN NOT MATCHED THEN  
    INSERT (style_id,color_id,qc_kc)
    VALUES(bb.style_id,bb.color_id,bb.nums);  
");
            // In-transit quantities by style and color follow the same end-date rule. Final rows
            // are ordered by style code, then color code. qm_kc =
            // isnull(qc_kc,0)+isnull(qm_kc2,0), so opening stock of 12 with no period movement
            // gives 12.
            sb.AppendLine(@"MERGE INTO #temptable AS aa
USING
(
	SELECT b.style_id,b.color_id,
		SUM(a.nums) AS zt_nums
	FROM dbo.view_stock_transport a LEFT JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id 
	WHERE 
		EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
		AND a.sure_date <=@filter_enddate
		AND (a.get_sure=0 OR a.getsure_date >@filter_enddate)
	GROUP BY b.style_id,b.color_id
	HAVING ISNULL(SUM(nums),0) != 0
	) bb on aa.style_id = bb.style_id and aa.color_id = bb.color_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (style_id,color_id,zt_nums)
    VALUES(bb.style_id,bb.color_id,bb.zt_nums);  

--生成字段列表插入到临时表
SELECT ROW_NUMBER()OVER(ORDER BY bs.styleid,d.colorid) AS xuhao,
    a.*,
    isnull(a.qc_kc,0)+isnull(a.qm_kc2,0) as qm_kc,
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
    bs.j_price ,
    bs.x_price ,
    bs.pj_price ,
    bs.px_price ,
    bs.j_cost ,
    bs.h_cost ,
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
    d.colorid,d.colorname as color_name
INTO @@temptable
FROM #temptable a
LEFT JOIN dbo.b_style AS bs (NOLOCK) ON bs.id = a.style_id
LEFT JOIN dbo.b_supplier AS bs2 (NOLOCK) ON bs2.id = bs.supplier_id
LEFT JOIN dbo.b_sizegroup AS bs3 (NOLOCK) ON bs3.id = bs.rptsizegrp_id
left join b_color d (NOLOCK) on a.color_id = d.id
");
            // Same two date bindings as getStyleReport, with no depotlist value.
            sb.Execute(new { filter_enddate = p.Get("filter_enddate").Value, filter_js_begdate = p.Get("filter_begdate").Value });
            return sb.TableName;
        }
    }
}
