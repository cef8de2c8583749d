/*
 * Builds three stock movement reports that differ only in how they group rows: one per clothing
 * item (style, colour and size), one per depot and style, and one per depot, style and colour.
 * Each method sets depot and style permission filters on a SqlBuilderEntity and appends one SQL
 * batch in order. The batch gathers opening stock into #qc_kc_data and period movements into
 * #temptable, merges opening and in-transit quantities into #temptable, then joins style,
 * supplier, size group, colour, size or depot details into @@temptable. Execute runs the batch
 * with the begin and end dates, and the builder's TableName is returned.
 */
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcReport
    {

        /// <summary>
        /// 颜色尺码进销存
        /// </summary>
        public string getClothingReport(DbReport db, CloudParamEntity p)
        {
            // Every statement below is appended to this builder, and nothing is sent to the
            // database until Execute near the end of the method, so the order of the AppendLine
            // calls is the order in which the SQL runs.
            SqlBuilderEntity sqlbuilder = new SqlBuilderEntity(db);
            //添加权限过滤控制
            if (p.UserType == EnumUserType.Depotor)
            {
                // Depot-role users are limited through AddDptUserDepot. Every later query filters
                // depots by an EXISTS against #dpt, so a depot missing from #dpt adds no opening,
                // period or in-transit quantity.
                sqlbuilder.AddDptUserDepot(p);
            }
            else
            {
                // Every user type other than Depotor takes this branch.
                sqlbuilder.AddPowerDepot(p);
            }
            // Style filtering applies to all user types. Each later query keeps only clothing
            // whose style_id, looked up through b_clothing, appears in #sty.
            sqlbuilder.AddPowerStyle(p);

            // Opening stock per depot and clothing item: io_type*nums summed over records
            // confirmed strictly before the begin date, so a record dated on the begin date falls
            // in the period instead. The result keeps depot_id so the merge can regroup it; this
            // report sums it per clothing item across depots.
            sqlbuilder.AppendLine("\r\n--计算期初\r\nSELECT a.depot_id,a.clothing_id,sum(a.io_type*a.nums) as nums \r\nINTO #qc_kc_data\r\nFROM dbo.b_stock_total(NOLOCK) a \r\nLEFT JOIN b_clothing b ON a.clothing_id=b.id\r\nwhere a.sure_date < @filter_js_begdate\r\nand exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)\r\nand exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)\r\ngroup by a.depot_id,a.clothing_id;");

            // Period movements for records with byjxc=1 dated from the begin date to the end date,
            // both ends included, one row per clothing item. Each *_nums column sums nums for its
            // own formtype set and stays NULL when no record matches. qc_kc comes out NULL for
            // every row, because its CASE asks for dates that the WHERE excludes; zt_nums is NULL
            // by design. The merges that follow fill both columns. Any #temptable left in the
            // session is dropped first, so that SELECT INTO can create it again.
            sqlbuilder.AppendLine(@"
--准备本期数据
if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;
WITH sub AS
(
	SELECT a.clothing_id,b.style_id,b.color_id,b.size_id,
		SUM(CASE WHEN a.sure_date < @filter_js_begdate THEN a.io_type*a.nums END) AS qc_kc,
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
	FROM dbo.view_stock_records a LEFT JOIN dbo.b_clothing b (NOLOCK) ON  a.clothing_id=b.id
	WHERE a.byjxc=1 
		AND a.sure_date between @filter_js_begdate and @filter_enddate
		AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
	GROUP BY a.clothing_id,b.style_id,b.color_id,b.size_id
	)			
SELECT a.*	
INTO #temptable
FROM  sub a;
");

            //设置期初
            sqlbuilder.AppendLine(@"
--期初按款号汇总
merge INTO #temptable as aa
using
(
	SELECT a.clothing_id,b.style_id,b.color_id,b.size_id,sum(nums) as nums 
	FROM  #qc_kc_data a,b_clothing b
    where a.clothing_id = b.id
	group by a.clothing_id,b.style_id,b.color_id,b.size_id
	HAVING ISNULL(SUM(nums),0) != 0
) as bb on aa.clothing_id = bb.clothing_id
WHEN MATCHED THEN
    UPDATE SET aa.qc_kc = bb.nums	
WHEN NOT MATCHED THEN  
    INSERT (clothing_id,style_id,color_id,size_id,qc_kc)
    VALUES(bb.clothing_id,bb.style_id,bb.color_id,bb.size_id,bb.nums); 
    ");

            //设置在途数量
            sqlbuilder.AppendLine(@"MERGE INTO #temptable AS aa
USING
(
	SELECT a.clothing_id,b.style_id,b.color_id,b.size_id,
		SUM(a.nums) AS zt_nums
	FROM dbo.view_stock_transport a LEFT JOIN dbo.b_clothing b (NOLOCK) ON  a.clothing_id= b.id 
	WHERE EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
		AND a.sure_date <=@filter_enddate
		AND (a.get_sure=0 OR a.getsure_date >@filter_enddate)
	GROUP BY a.clothing_id,b.style_id,b.color_id,b.size_id
	HAVING ISNULL(SUM(nums),0) != 0
) bb on aa.clothing_id = bb.clothing_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (clothing_id,style_id,color_id,size_id,zt_nums)
    VALUES(bb.clothing_id,bb.style_id,bb.color_id,bb.size_id,bb.zt_nums);  
");

            //生成最终的临时表            
            sqlbuilder.AppendLine(@"
--生成字段列表插入到临时表
SELECT ROW_NUMBER()OVER(ORDER BY bs.styleid,d.colorid,e.showorder) AS xuhao,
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
left join b_size e (NOLOCK) on a.size_id = e.id;
");
            // Before this point the batch merges opening stock, matched on clothing_id alone, into
            // #temptable; items with opening stock but no period movement are inserted. It then
            // merges in-transit stock: sent by the end date and either not yet received
            // (get_sure=0) or received after that date. Groups whose sum is zero are skipped and
            // stay NULL, which qm_kc treats as 0. For example, an opening of 10 and a period
            // io_type*nums total of -3 give a qm_kc of 7. The SQL parameter @filter_js_begdate is
            // filled from the filter_begdate entry of p.
            sqlbuilder.Execute(new { filter_enddate = p.Get("filter_enddate").Value, 
                filter_js_begdate = p.Get("filter_begdate").Value
            });

            // The name is returned only after Execute, so the final SELECT has already run by the
            // time the caller gets it.
            return sqlbuilder.TableName;
        }      
        /// <summary>
        /// Runs the same pipeline as the clothing report but groups by depot and style, so each
        /// style appears once per depot and colour and size are dropped. Rows are numbered and
        /// ordered by depot code, then style code.
        /// </summary>
        public string getDepotStyleReport(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sqlbuilder = new SqlBuilderEntity(db);
            //添加权限过滤控制
            if (p.UserType == EnumUserType.Depotor)
                sqlbuilder.AddDptUserDepot(p);
            else
                sqlbuilder.AddPowerDepot(p);
            sqlbuilder.AddPowerStyle(p);
            
            // Same opening query as the clothing report. Regrouping to depot and style happens in
            // the merge that follows the period query.
            sqlbuilder.AppendLine("\r\n--计算期初\r\nSELECT a.depot_id,a.clothing_id,sum(a.io_type*a.nums) as nums \r\nINTO #qc_kc_data\r\nFROM dbo.b_stock_total(NOLOCK) a \r\nLEFT JOIN b_clothing b ON a.clothing_id=b.id\r\nwhere a.sure_date < @filter_js_begdate\r\nand exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)\r\nand exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)\r\ngroup by a.depot_id,a.clothing_id;");

            // Period movements grouped by style_id and depot_id, with qc_kc and zt_nums cast to
            // NULL so the merges can fill them. The opening merge matches on depot_id and
            // style_id; a depot-style pair with nonzero opening stock but no movement in the range
            // is inserted with only style_id, depot_id and qc_kc set. The in-transit merge uses
            // the same two keys and the same rule as the other reports: sent by the end date, and
            // not received or received after it.
            sqlbuilder.AppendLine(@"
if object_id('tempdb.dbo.#temptable')<>0 drop table #temptable;
--计算进销存数据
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
		SUM(a.io_type*a.nums) AS qm_kc2,a.depot_id	                   
        FROM view_stock_records a LEFT JOIN  dbo.b_clothing b (NOLOCK) ON a.clothing_id = b.id
        WHERE a.byjxc = 1
			AND a.sure_date between @filter_js_begdate and @filter_enddate
			AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
			AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
    GROUP BY b.style_id,a.depot_id                         
		) 
SELECT a.*	
INTO #temptable
FROM sub a;
");

            //设置期初
            sqlbuilder.AppendLine(@"
--期初按店铺+款式汇总
merge INTO #temptable as aa
using
(
	SELECT a.depot_id,b.style_id,sum(nums) as nums 
	FROM  #qc_kc_data a,b_clothing b
    where a.clothing_id = b.id
	group by a.depot_id,b.style_id
	HAVING ISNULL(SUM(nums),0) != 0
) as bb on aa.depot_id = bb.depot_id and aa.style_id = bb.style_id
WHEN MATCHED THEN
    UPDATE SET aa.qc_kc = bb.nums	
WHEN NOT MATCHED THEN  
    INSERT (style_id,qc_kc,depot_id)
    VALUES(bb.style_id,bb.nums,bb.depot_id);   
    ");
            //设置在途数量
            sqlbuilder.AppendLine(@"MERGE INTO #temptable AS aa
USING
(
	SELECT b.style_id,
		SUM(a.nums) AS zt_nums,a.depot_id
	FROM dbo.view_stock_transport a left join dbo.b_clothing b (NOLOCK) on a.clothing_id= b.id 
	WHERE 
		EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
		AND a.sure_date <=@filter_enddate
		AND (a.get_sure=0 OR a.getsure_date >@filter_enddate)
	GROUP BY b.style_id,a.depot_id
	HAVING ISNULL(SUM(nums),0) != 0
) bb on aa.style_id = bb.style_id AND aa.depot_id=bb.depot_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (style_id,zt_nums,depot_id)
    VALUES(bb.style_id,bb.zt_nums,bb.depot_id);  
");
            //生成最终的临时表  
            sqlbuilder.AppendLine(@"
--生成字段列表插入到临时表
SELECT ROW_NUMBER()OVER(ORDER BY bd.depotid,bs.styleid) AS xuhao,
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
	bs.styleid,
    bs.s_name AS style_name,
    bs.helpid ,
    bd.depotid,
	bd.s_name depotName   
INTO @@temptable
FROM #temptable a
LEFT JOIN dbo.b_style AS bs (NOLOCK) ON bs.id = a.style_id
LEFT JOIN dbo.b_supplier AS bs2 (NOLOCK) ON bs2.id = bs.supplier_id
LEFT JOIN dbo.b_sizegroup AS bs3 (NOLOCK) ON bs3.id = bs.rptsizegrp_id
LEFT JOIN dbo.b_depot AS bd (NOLOCK) ON bd.id = a.depot_id
ORDER BY bd.depotid,bs.styleid
");
            // The two dates are bound once for the whole batch. The filter_begdate value feeds
            // both the opening cut-off (strictly before) and the period start (included), so each
            // stock record lands on exactly one side.
            sqlbuilder.Execute(new { filter_enddate = p.Get("filter_enddate").Value, 
                filter_js_begdate = p.Get("filter_begdate").Value
            });

            return sqlbuilder.TableName;
        }
        
        /// <summary>
        /// 店铺款号色进销存
        /// </summary>
        public string getDepotStyleColorReport(DbReport db, CloudParamEntity p)
        {
            // Repeats getDepotStyleReport with color_id added to every grouping and merge key,
            // which gives one row per depot, style and colour.
            SqlBuilderEntity sqlbuilder = new SqlBuilderEntity(db);
            //添加权限过滤控制
            if (p.UserType == EnumUserType.Depotor)
                sqlbuilder.AddDptUserDepot(p);
            else
                sqlbuilder.AddPowerDepot(p);
            sqlbuilder.AddPowerStyle(p);

            // Opening stock per depot and clothing item before the begin date. The merge after the
            // period query rolls it up to depot, style and colour.
            sqlbuilder.AppendLine("\r\n--计算期初\r\nSELECT a.depot_id,a.clothing_id,sum(a.io_type*a.nums) as nums \r\nINTO #qc_kc_data\r\nFROM dbo.b_stock_total(NOLOCK) a \r\nLEFT JOIN b_clothing b ON a.clothing_id=b.id\r\nwhere a.sure_date < @filter_js_begdate\r\nand exists(SELECT 1 FROM #dpt aa where aa.id=a.depot_id)\r\nand exists(SELECT 1 FROM #sty aa where aa.id=b.style_id)\r\ngroup by a.depot_id,a.clothing_id;");
            // Period movements grouped by style_id, color_id and depot_id. A clothing item whose
            // b_clothing row is missing has no style_id, so it fails the #sty check and is left
            // out.
            sqlbuilder.AppendLine(@"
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
		CAST(NULL as int) AS zt_nums,a.depot_id,
		SUM(a.io_type*a.nums) AS qm_kc2
	FROM  view_stock_records a left join dbo.b_clothing b (NOLOCK) on a.clothing_id=b.id
	WHERE a.byjxc=1
		AND a.sure_date between @filter_js_begdate and @filter_enddate
		AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
	GROUP BY b.style_id,b.color_id,a.depot_id
	)
SELECT a.*
INTO #temptable
FROM sub a;
");

            // Opening stock is merged on depot, style and colour together; a combination with
            // opening stock but no period movement is inserted with only its keys and qc_kc. The
            // in-transit merge that follows uses the same three keys. The final SELECT numbers
            // rows by depot code, depot id, style code and colour code, and adds the opening stock
            // to the period net to give qm_kc.
            sqlbuilder.AppendLine(@"
--期初按店铺+款色汇总
merge INTO #temptable as aa
using
(
	SELECT a.depot_id,b.style_id,b.color_id,sum(nums) as nums 
	FROM  #qc_kc_data a,b_clothing b
    where a.clothing_id = b.id
	group by a.depot_id,b.style_id,b.color_id
	HAVING ISNULL(SUM(nums),0) != 0
) as bb on aa.depot_id = bb.depot_id and aa.style_id = bb.style_id and aa.color_id = bb.color_id
WHEN MATCHED THEN
    UPDATE SET aa.qc_kc = bb.nums	
WHEN NOT MATCHED THEN  
    INSERT (style_id,qc_kc,depot_id,color_id)
    VALUES(bb.style_id,bb.nums,bb.depot_id,bb.color_id); 
");
            //设置在途数量
            sqlbuilder.AppendLine(@"MERGE INTO #temptable AS aa
USING
(
	SELECT b.style_id,b.color_id,
		SUM(a.nums) AS zt_nums,a.depot_id
	FROM dbo.view_stock_transport a left join dbo.b_clothing b (NOLOCK) on a.clothing_id= b.id 
	WHERE 
		 EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
		AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
		AND a.sure_date <=@filter_enddate
		AND (a.get_sure=0 OR a.getsure_date >@filter_enddate)
	GROUP BY b.style_id,b.color_id,a.depot_id
	HAVING ISNULL(SUM(nums),0) != 0
	) bb on aa.style_id = bb.style_id and aa.color_id = bb.color_id AND aa.depot_id=bb.depot_id
WHEN MATCHED THEN
    UPDATE SET aa.zt_nums = bb.zt_nums	
WHEN NOT MATCHED THEN  
    INSERT (style_id,color_id,zt_nums,depot_id)
    VALUES(bb.style_id,bb.color_id,bb.zt_nums,bb.depot_id);  
");

            //生成最终的临时表  
            sqlbuilder.AppendLine(@"
--生成字段列表插入到临时表
SELECT ROW_NUMBER()OVER(ORDER BY bd.depotid,a.depot_id,bs.styleid, d.colorid) AS xuhao,
    a.*,isnull(a.qc_kc,0)+isnull(a.qm_kc2,0)  as qm_kc,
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
    d.colorid,d.colorname as color_name,
    bd.depotid,
	bd.s_name depotName
INTO @@temptable
FROM #temptable a
LEFT JOIN dbo.b_style AS bs (NOLOCK) ON bs.id = a.style_id
LEFT JOIN dbo.b_supplier AS bs2 (NOLOCK) ON bs2.id = bs.supplier_id
LEFT JOIN dbo.b_sizegroup AS bs3 (NOLOCK) ON bs3.id = bs.rptsizegrp_id
left join b_color d (NOLOCK) on a.color_id = d.id
LEFT JOIN dbo.b_depot AS bd (NOLOCK) ON bd.id=a.depot_id
ORDER BY bd.depotid,a.depot_id,bs.styleid, d.colorid
");
            // One Execute runs the whole batch with the end date and begin date taken from p. The
            // begin date is read from filter_begdate but bound as @filter_js_begdate, so both
            // names must stay in step.
            sqlbuilder.Execute(new { filter_enddate = p.Get("filter_enddate").Value, 
                filter_js_begdate = p.Get("filter_begdate").Value
            });

            // The caller reads the report through this table name after the batch has completed.
            return sqlbuilder.TableName;
        }
    }
}
