/*
 * Builds three stock-history reports for clothing items that share one flow and differ only in the
 * grouping key: the depot, the depot's merchant_id, or the depot's st_province. Each method first
 * scopes depots by user type and scopes styles, then appends one T-SQL batch. The batch reads
 * opening stock from b_stock_total and pivots period movements from view_stock_records into
 * per-formtype columns in #temptable. It merges in opening stock and in-transit quantities, and
 * writes the enriched rows into @@temptable. The two AppendLine blocks in each method share
 * #qc_kc_data and #temptable, so their order cannot change, and Execute must come last.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcReport
    {

        /// <summary>
        /// (服装)经营历史总表
        /// </summary>
        public string getDepotClothingReport(DbReport db, CloudParamEntity p)
        {
            // One builder per call holds the depot and style scope, the SQL text and the
            // parameters, and its TableName is what the method returns.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // Department users are scoped by AddDptUserDepot and every other user type by
            // AddPowerDepot; the SQL below restricts depots only through the #dpt table.
            if (p.UserType == EnumUserType.DEPARTMENT_USER)
            {
                s.AddDptUserDepot(p);
            }
            else
            {
                s.AddPowerDepot(p);
            }
            // Every source query below also requires the clothing's style_id to be in #sty; a
            // stock row whose clothing id has no b_clothing match gets a NULL style_id from the
            // LEFT JOIN, fails that EXISTS test and is left out.
            s.AddPowerStyle(p);

            // Opening stock is the io_type-signed sum of nums strictly before the begin date, per
            // depot and clothing. #temptable is dropped first so SELECT INTO can recreate it
            // within one session. It gets one row per depot and clothing with byjxc=1 movements
            // between the begin and end dates inclusive, and each formtype group gets its own
            // column. qc_kc and zt_nums start as typed NULL ints for the merges to fill. Example:
            // opening 10, then rows of 5 with io_type 1 and 3 with io_type -1, give qc_kc 10 and
            // qm_kc2 2.
            s.AppendLine(@"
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
WITH sub AS
(
	SELECT a.clothing_id,b.style_id,b.color_id,b.size_id,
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
		SUM(a.io_type*a.nums) AS qm_kc2  ,a.depot_id
	FROM dbo.view_stock_records a left join dbo.b_clothing b (NOLOCK) on  a.clothing_id=b.id
	WHERE a.byjxc=1 
		AND a.sure_date between @filter_js_begdate and @filter_enddate
		AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
	GROUP BY a.clothing_id,b.style_id,b.color_id,b.size_id,a.depot_id
	)			
SELECT a.*	
INTO #temptable
FROM  sub a;

--期初按店铺+款号汇总
merge INTO #temptable as aa
using
(
	SELECT a.depot_id,a.clothing_id,b.style_id,b.color_id,b.size_id,sum(nums) as nums 
	FROM  #qc_kc_data a,b_clothing b
    where a.clothing_id = b.id
	group by a.depot_id,a.clothing_id,b.style_id,b.color_id,b.size_id
	HAVING ISNULL(SUM(nums),0) != 0
) as bb on aa.depot_id = bb.depot_id and aa.clothing_id = bb.clothing_id
WHEN MATCHED THEN
    UPDATE SET aa.qc_kc = bb.nums	
WHEN NOT MATCHED THEN  
    INSERT (clothing_id,style_id,color_id,size_id,qc_kc,depot_id)
    VALUES(bb.clothing_id,bb.style_id,bb.color_id,bb.size_id,bb.nums,bb.depot_id);  
    ");


            // In transit means sent on or before the end date and still unreceived (get_sure=0) or
            // received after it. Unlike the opening merge, the match uses all five keys, and an
            // unmatched item gets a row with only zt_nums set. zt_nums is reported beside, not
            // added to, qm_kc. In the final SELECT, qm_kc treats missing opening or period totals
            // as 0, so an item with only opening stock 7 shows qm_kc 7. xuhao numbers rows in the
            // same depot, style, color and size-showorder order as the output. st_wl maps 1 to the
            // yes character and any other value, NULL included, to no.
            s.AppendLine(@"MERGE INTO #temptable AS aa
USING
(
	SELECT a.clothing_id,b.style_id,b.color_id,b.size_id,
		SUM(a.nums) AS zt_nums,a.depot_id
	FROM dbo.view_stock_transport a left join dbo.b_clothing b (NOLOCK) on a.clothing_id= b.id 
	WHERE 
		 EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
		AND a.sure_date <=@filter_enddate
		AND (a.get_sure=0 OR a.getsure_date >@filter_enddate)
	GROUP BY a.clothing_id,b.style_id,b.color_id,b.size_id,a.depot_id
	HAVING ISNULL(SUM(nums),0) != 0
	) bb on aa.clothing_id = bb.clothing_id AND aa.depot_id=bb.depot_id AND aa.style_id=bb.style_id AND aa.color_id=bb.color_id AND aa.size_id=bb.size_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (clothing_id,style_id,color_id,size_id,zt_nums,depot_id)
    VALUES(bb.clothing_id,bb.style_id,bb.color_id,bb.size_id,bb.zt_nums,bb.depot_id);  

--生成字段列表插入到临时表
SELECT ROW_NUMBER()OVER(order by bd.depotid,bs.styleid,d.colorid,e.showorder) AS xuhao,
    a.*,isnull(a.qc_kc,0) + isnull(a.qm_kc2,0) as qm_kc,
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
    d.colorid,d.colorname as color_name,e.sizeid,
	bd.depotid,
	bd.s_name depotName,
    bs.styleid+d.colorid+e.sizeid as clothingid
INTO @@temptable
FROM #temptable a
LEFT JOIN dbo.b_style AS bs (NOLOCK) ON bs.id = a.style_id
LEFT JOIN dbo.b_supplier AS bs2 (NOLOCK) ON bs2.id = bs.supplier_id
LEFT JOIN dbo.b_sizegroup AS bs3 (NOLOCK) ON bs3.id = bs.rptsizegrp_id
left join b_color d (NOLOCK) on a.color_id = d.id
left join b_size e (NOLOCK) on a.size_id = e.id
LEFT JOIN dbo.b_depot AS bd (NOLOCK) ON bd.id=a.depot_id
order by bd.depotid,bs.styleid,d.colorid,e.showorder
");

            // The anonymous object's property names match @filter_enddate and @filter_js_begdate
            // in the SQL; the begin date is read from the filter_begdate parameter under a
            // different name.
            s.Execute(new { filter_enddate = p.Get("filter_enddate").Value, filter_js_begdate = p.Get("filter_begdate").Value });

            // The caller gets the builder's table name after the whole batch has run; the final
            // SELECT writes its rows into @@temptable.
            return s.TableName;
        }


        /// <summary>
        /// (服装)经营历史总表
        /// </summary>
        public string getMerchantClothingReport(DbReport db, CloudParamEntity p)
        {
            // Same flow as the depot report, except every quantity is keyed by the merchant_id of
            // the depot that recorded it.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // Depot scoping is chosen by user type exactly as in the depot report, so a merchant's
            // total only includes the depots this user is scoped to.
            if (p.UserType == EnumUserType.DEPARTMENT_USER)
            {
                s.AddDptUserDepot(p);
            }
            else
            {
                s.AddPowerDepot(p);
            }
            // The style scope must be added alongside the depot scope, since every source query
            // below filters styles through #sty.
            s.AddPowerStyle(p);


            // Opening and period rows pick up merchant_id by joining b_depot on depot_id, so
            // depots of one merchant collapse into one row. Example: two in-scope depots of one
            // merchant each holding 4 of a clothing before the begin date give a single qc_kc of
            // 8. The opening merge matches on merchant_id and clothing_id. Opening totals that net
            // to zero are skipped by HAVING, so such an item only appears if it moved in the
            // period.
            s.AppendLine(@"
--计算期初
SELECT d.merchant_id,a.clothing_id,sum(a.io_type*a.nums) as nums 
INTO #qc_kc_data
FROM dbo.b_stock_total(NOLOCK) a 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
LEFT JOIN b_depot d ON  a.depot_id=d.id
where a.sure_date < @filter_js_begdate
	and exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)
	and exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)
group by d.merchant_id,a.clothing_id;

if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;
WITH sub AS
(
	SELECT a.clothing_id,b.style_id,b.color_id,b.size_id,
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
		SUM(a.io_type*a.nums) AS qm_kc2  ,c.merchant_id
	FROM dbo.view_stock_records a left join dbo.b_clothing b (NOLOCK) on a.clothing_id=b.id
    left join dbo.b_depot c (NOLOCK) on a.depot_id=c.id
	WHERE a.byjxc=1
		AND a.sure_date between @filter_js_begdate and @filter_enddate
		AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
	GROUP BY a.clothing_id,b.style_id,b.color_id,b.size_id,c.merchant_id
	)			
SELECT a.*	
INTO #temptable
FROM  sub a;

--期初按结算方+款号汇总
merge INTO #temptable as aa
using
(
	SELECT a.merchant_id,a.clothing_id,b.style_id,b.color_id,b.size_id,sum(nums) as nums 
	FROM  #qc_kc_data a,b_clothing b
    where a.clothing_id = b.id
	group by a.merchant_id,a.clothing_id,b.style_id,b.color_id,b.size_id
	HAVING ISNULL(SUM(nums),0) != 0
) as bb on aa.merchant_id = bb.merchant_id and aa.clothing_id = bb.clothing_id
WHEN MATCHED THEN
    UPDATE SET aa.qc_kc = bb.nums	
WHEN NOT MATCHED THEN  
    INSERT (clothing_id,style_id,color_id,size_id,qc_kc,merchant_id)
    VALUES(bb.clothing_id,bb.style_id,bb.color_id,bb.size_id,bb.nums,bb.merchant_id);  
    ");


            // In-transit quantities are also summed per merchant through the depot join. The final
            // SELECT looks up the merchant code and name from b_merchant by merchant_id and
            // numbers and orders rows by that merchant code first. For this reason it does not
            // join b_depot, and no depot columns are output.
            s.AppendLine(@"MERGE INTO #temptable AS aa
USING
(
	SELECT a.clothing_id,b.style_id,b.color_id,b.size_id,
		SUM(a.nums) AS zt_nums,c.merchant_id
	FROM dbo.view_stock_transport a left join dbo.b_clothing b (NOLOCK) on a.clothing_id= b.id 
    left join dbo.b_depot c (NOLOCK) on a.depot_id=c.id
	WHERE 
		 EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
		AND a.sure_date <=@filter_enddate
		AND (a.get_sure=0 OR a.getsure_date >@filter_enddate)
	GROUP BY a.clothing_id,b.style_id,b.color_id,b.size_id,c.merchant_id
	HAVING ISNULL(SUM(nums),0) != 0
	) bb on aa.clothing_id = bb.clothing_id AND aa.merchant_id=bb.merchant_id AND aa.style_id=bb.style_id AND aa.color_id=bb.color_id AND aa.size_id=bb.size_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (clothing_id,style_id,color_id,size_id,zt_nums,merchant_id)
    VALUES(bb.clothing_id,bb.style_id,bb.color_id,bb.size_id,bb.zt_nums,bb.merchant_id);  

--生成字段列表插入到临时表
SELECT ROW_NUMBER()OVER(order by bd.merchantid,bs.styleid,d.colorid,e.showorder) AS xuhao,
    a.*,isnull(a.qc_kc,0) + isnull(a.qm_kc2,0) as qm_kc,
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
    d.colorid,d.colorname as color_name,e.sizeid,
	bd.merchantid,
	bd.s_name merchantname,
    bs.styleid+d.colorid+e.sizeid as clothingid
INTO @@temptable
FROM #temptable a
LEFT JOIN dbo.b_style AS bs (NOLOCK) ON bs.id = a.style_id
LEFT JOIN dbo.b_supplier AS bs2 (NOLOCK) ON bs2.id = bs.supplier_id
LEFT JOIN dbo.b_sizegroup AS bs3 (NOLOCK) ON bs3.id = bs.rptsizegrp_id
left join b_color d (NOLOCK) on a.color_id = d.id
left join b_size e (NOLOCK) on a.size_id = e.id
LEFT JOIN dbo.b_merchant AS bd (NOLOCK) ON bd.id=a.merchant_id
order by bd.merchantid,bs.styleid,d.colorid,e.showorder
");

            // Binds the same two dates as the depot report: the end date for @filter_enddate and
            // the filter_begdate parameter for @filter_js_begdate.
            s.Execute(new { filter_enddate = p.Get("filter_enddate").Value, filter_js_begdate = p.Get("filter_begdate").Value });

            // As in the depot report, the result table is identified only by the builder's
            // TableName.
            return s.TableName;
        }



        /// <summary>
        /// (服装)经营历史总表
        /// </summary>
        public string getProvinceClothingReport(DbReport db, CloudParamEntity p)
        {
            // Same flow again, keyed by the st_province value stored on each depot row rather than
            // by an id.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // Province totals only cover depots inside the user's scope chosen here, so two users
            // can see different totals for one province.
            if (p.UserType == EnumUserType.DEPARTMENT_USER)
            {
                s.AddDptUserDepot(p);
            }
            else
            {
                s.AddPowerDepot(p);
            }
            // Styles are scoped the same way as in the other two reports.
            s.AddPowerStyle(p);

            // Both opening and period rows read st_province straight from b_depot, so depots with
            // the same st_province value are summed together. The opening merge matches on
            // st_province and clothing_id. Items held before the begin date with no period
            // movement are inserted with only qc_kc set. In that case qm_kc2 stays NULL and the
            // closing stock equals the opening stock.
            s.AppendLine(@"
--计算期初
SELECT d.st_province,a.clothing_id,sum(a.io_type*a.nums) as nums 
INTO #qc_kc_data
FROM dbo.b_stock_total(NOLOCK) a 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
LEFT JOIN b_depot d ON  a.depot_id=d.id
where a.sure_date < @filter_js_begdate
	and exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)
	and exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)
group by d.st_province,a.clothing_id;

if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;
WITH sub AS
(
	SELECT a.clothing_id,b.style_id,b.color_id,b.size_id,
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
		SUM(a.io_type*a.nums) AS qm_kc2  ,c.st_province
	FROM dbo.view_stock_records a left join dbo.b_clothing b (NOLOCK) on a.clothing_id=b.id
    left join dbo.b_depot c (NOLOCK) on a.depot_id=c.id
	WHERE a.byjxc=1
		AND a.sure_date between @filter_js_begdate and @filter_enddate
		AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
	GROUP BY a.clothing_id,b.style_id,b.color_id,b.size_id,c.st_province
)			
SELECT a.*	
INTO #temptable
FROM  sub a;

--期初按省份+款号汇总
merge INTO #temptable as aa
using
(
	SELECT a.st_province,a.clothing_id,b.style_id,b.color_id,b.size_id,sum(nums) as nums 
	FROM  #qc_kc_data a,b_clothing b
    WHERE a.clothing_id = b.id
	GROUP BY a.st_province,a.clothing_id,b.style_id,b.color_id,b.size_id
	HAVING ISNULL(SUM(nums),0) != 0
) as bb on aa.st_province = bb.st_province and aa.clothing_id = bb.clothing_id
WHEN MATCHED THEN
    UPDATE SET aa.qc_kc = bb.nums	
WHEN NOT MATCHED THEN  
    INSERT (clothing_id,style_id,color_id,size_id,qc_kc,st_province)
    VALUES(bb.clothing_id,bb.style_id,bb.color_id,bb.size_id,bb.nums,bb.st_province);  
    ");


            // In-transit totals are grouped by the depot's st_province as well. The final SELECT
            // has no province lookup table: st_province reaches the output only through a.*, and
            // rows are numbered and ordered by that raw value, then by style code, color code and
            // size showorder.
            s.AppendLine(@"MERGE INTO #temptable AS aa
USING
(
	SELECT a.clothing_id,b.style_id,b.color_id,b.size_id,
		SUM(a.nums) AS zt_nums,c.st_province
	FROM dbo.view_stock_transport a left join dbo.b_clothing b (NOLOCK) on a.clothing_id= b.id
 left join dbo.b_depot c (NOLOCK) on a.depot_id=c.id
	WHERE  
		 EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
		AND a.sure_date <=@filter_enddate
		AND (a.get_sure=0 OR a.getsure_date >@filter_enddate)
	GROUP BY a.clothing_id,b.style_id,b.color_id,b.size_id,c.st_province
	HAVING ISNULL(SUM(nums),0) != 0
	) bb on aa.clothing_id = bb.clothing_id AND aa.st_province=bb.st_province AND aa.style_id=bb.style_id AND aa.color_id=bb.color_id AND aa.size_id=bb.size_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (clothing_id,style_id,color_id,size_id,zt_nums,st_province)
    VALUES(bb.clothing_id,bb.style_id,bb.color_id,bb.size_id,bb.zt_nums,bb.st_province);  

--生成字段列表插入到临时表
SELECT ROW_NUMBER()OVER(order by a.st_province,bs.styleid,d.colorid,e.showorder) AS xuhao,
    a.*,isnull(a.qc_kc,0) + isnull(a.qm_kc2,0) as qm_kc,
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
    d.colorid,d.colorname as color_name,e.sizeid,
    bs.styleid+d.colorid+e.sizeid as clothingid
INTO @@temptable
FROM #temptable a
LEFT JOIN dbo.b_style AS bs (NOLOCK) ON bs.id = a.style_id
LEFT JOIN dbo.b_supplier AS bs2 (NOLOCK) ON bs2.id = bs.supplier_id
LEFT JOIN dbo.b_sizegroup AS bs3 (NOLOCK) ON bs3.id = bs.rptsizegrp_id
left join b_color d (NOLOCK) on a.color_id = d.id
left join b_size e (NOLOCK) on a.size_id = e.id
order by a.st_province,bs.styleid,d.colorid,e.showorder");

            // Same parameter binding as the other two reports; the begin date comes from
            // filter_begdate.
            s.Execute(new { filter_enddate = p.Get("filter_enddate").Value, filter_js_begdate = p.Get("filter_begdate").Value });

            // The province report's rows are reached through the builder's TableName like the
            // others.
            return s.TableName;
        }




    }
}
