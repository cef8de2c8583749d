/*
 * Builds one T-SQL batch and runs it; the batch copies filtered u_quota bills into a table named
 * by the caller, with one row per bill and clothing item. Bill lines are totalled per item and
 * compared with confirmed u_sell documents whose cz_id points back to the bill. Each row also gets
 * depot, merchant, style, color and size attributes. The text is assembled in order: builder
 * setup, the fixed #cloth and #temp1 script, filter lines chosen from the parameters, then the
 * grouping, shipment and output script.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess 
{
	public class DAComplexQuotaSellReport
	{
		/// <summary>
		/// data_table is spliced verbatim after SELECT INTO, so it must name a table that does not
		/// exist yet, or the batch fails there. p must supply filter_all_form, filter_formtype,
		/// filter_datetype, filter_zero_nums, filter_begdate and filter_enddate.
		/// </summary>
		public void Insertdata_table(DbReport db, string data_table, CloudParamEntity p)
		{
			SqlBuilderEntity builder = new SqlBuilderEntity(db);
			// The script below reads #sty, #setdpt and #getdpt without creating them, so it
			// depends on what these calls put ahead of it in the builder; they must stay before
			// the main text.
			builder.AddPowerSetdpt(p);
			builder.AddPowerGetdpt(p);
			builder.AddPowerStyle(p);

			// #cloth limits items to styles found in #sty. #temp1 wraps header columns in MAX
			// because they repeat on every line of one bill, while SUM totals quantities and
			// amounts per bill and item. The year, month and day columns are cut from positions
			// 1-4, 6-7 and 9-10 of the yyyy-mm-dd string. Blank or null sale types collapse into
			// one shared label. WHERE 1 = 1 lets each later filter start with AND.
			builder.Sql.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#cloth')<>0 DROP TABLE #cloth;
SELECT a.id AS clothing_id,a.oldclothing,a.clothingid,a.style_id,a.color_id,a.size_id,a.rptsize_id
INTO #cloth
FROM dbo.b_clothing AS a (NOLOCK)
INNER JOIN #sty AS b ON a.style_id = b.id

IF OBJECT_ID('tempdb.dbo.#temp1')<>0 DROP TABLE #temp1;
SELECT a.id,
       MAX(a.code) AS code,
       b.clothing_id,
       MAX(e.rptsize_id) AS rptsize_id,
       MAX(a.bill) AS bill,
       MAX(CONVERT(VARCHAR(10), a.set_date, 126)) AS set_date,
       MAX(CONVERT(VARCHAR(10), a.get_date, 126)) AS get_date,
       MAX(a.setdepot_id) AS setdepot_id,
       MAX(a.depot_id) AS depot_id,
       MAX(CASE WHEN ISNULL(a.salestype,'') = '' THEN 'Z其他' ELSE a.salestype END) AS salestype ,
       MAX(CASE WHEN ISNULL(a.selltype,'') = '' THEN 'Z其他' ELSE a.selltype END) AS selltype ,
       MAX(a.backrate) AS backrate,
       MAX(CONVERT(VARCHAR(10), a.backdate, 126)) AS backdate,
       MAX(a.cr_name) AS cr_name,
       MAX(a.chk_name) AS chk_name,
       MAX(a.sure_name) AS sure_name,
       MAX(a.comment) AS comment,
	   MAX(CONVERT(VARCHAR(10), a.cr_date, 126)) AS cr_date,
       MAX(CONVERT(VARCHAR(10), a.chk_date, 126)) AS chk_date, 
       MAX(CONVERT(VARCHAR(10), a.sure_date, 126)) AS sure_date, 
       MAX(SUBSTRING(CONVERT(VARCHAR(10), a.sure_date, 126), 1, 4)) AS bsureyear, 
       MAX(SUBSTRING(CONVERT(VARCHAR(10), a.sure_date, 126), 6, 2)) AS bsuremonth,
       MAX(SUBSTRING(CONVERT(VARCHAR(10), a.sure_date, 126), 9, 2)) AS bsureday,
       MAX(CONVERT(VARCHAR(19), a.sure_date, 120)) AS sure_datetime,
       MAX(e.oldclothing) AS oldclothing,
       MAX(e.clothingid) AS clothingid,
       MAX(e.style_id) AS style_id,
       MAX(e.color_id) AS color_id,
       MAX(e.size_id) AS size_id,
       MAX(b.comment) AS sub_comment, 
       MAX(b.j_cost) AS j_cost,
       MAX(b.j_price) AS j_price,
       MAX(b.x_price) AS x_price,
       MAX(b.discount) AS discount,
       MAX(b.s_price) AS s_price,
       SUM(b.nums) AS nums,
       SUM(b.nums * b.j_cost) AS jcsums,
       SUM(b.nums * b.j_price) AS jpsums,
       SUM(b.nums * b.x_price) AS xpsums,
       SUM(b.nums * b.s_price) AS spsums
INTO #temp1
FROM dbo.u_quota AS a
INNER JOIN u_quotasub AS b ON a.id = b.code
INNER JOIN #setdpt AS c ON a.setdepot_id = c.id
INNER JOIN #getdpt AS d ON a.depot_id = d.id
INNER JOIN #cloth AS e ON b.clothing_id  = e.clothing_id
WHERE 1 = 1");
			#region 单据类型
			// Status filters apply only when filter_all_form is not exactly "True"; a formtype
			// outside 1 to 5 adds no condition, so every status passes.
			if (p.Get("filter_all_form").Value != "True")
			{
				// chk_sure and sure are tested against zero: type 1 keeps bills with chk_sure set,
				// 2 with sure set, 3 with chk_sure but not sure, 4 without sure, 5 with neither.
				if (p.Get("filter_formtype").Value == "1")
				{
					builder.Sql.AppendLine("AND a.chk_sure > 0");
				}
				else if (p.Get("filter_formtype").Value == "2")
				{
					builder.Sql.AppendLine("AND a.sure > 0");
				}
				else if (p.Get("filter_formtype").Value == "3")
				{
					builder.Sql.AppendLine("AND chk_sure > 0 AND sure = 0");
				}
				else if (p.Get("filter_formtype").Value == "4")
				{
					builder.Sql.AppendLine("AND sure = 0");
				}
				else if (p.Get("filter_formtype").Value == "5")
				{
					builder.Sql.AppendLine("AND chk_sure = 0 AND sure = 0");
				}
			}

			// filter_datetype picks the column for the range: 0 sure_date, 1 chk_date, 2 cr_date;
			// any other value leaves dates unfiltered. BETWEEN includes both bounds.
			if (p.Get("filter_datetype").Value == "0")
			{
				builder.Sql.AppendLine("AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
			}
			if (p.Get("filter_datetype").Value == "1")
			{
				builder.Sql.AppendLine("AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate");
			}
			if (p.Get("filter_datetype").Value == "2")
			{
				builder.Sql.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
			}
			// Drops lines whose quantity is zero or null before grouping, so those items never
			// reach the output.
			if (p.Get("filter_zero_nums").Value == "True")
			{
				builder.Sql.AppendLine("AND isnull(b.nums,0)!=0");
			}
			#endregion

			// GROUP BY must follow every appended filter. #temp2 keeps sell documents with sure >
			// 0 matching a bill and item in #temp1; their totals are summed per bill and item into
			// columns added to #temp1, leaving NULL where nothing shipped. Example: bill quantity
			// 10, shipments 6 and 3 give fh_nums 9 and pfcy_nums 1; with no shipment pfcy_nums is
			// 10. #temp4 inner-joins both depots, so a bill with a missing depot row drops out.
			// Zero figures become NULL before the copy.
			builder.Sql.AppendLine(@"
GROUP BY a.id,b.clothing_id

--发货单
IF OBJECT_ID('tempdb.dbo.#temp2')<>0 DROP TABLE #temp2;
SELECT a.id AS sell_id,
	   MAX(a.cz_id) AS quota_id,
	   MAX(a.code) AS sell_code,
	   b.clothing_id,
       SUM(b.nums) AS fh_nums,
       SUM(b.nums * b.x_price) AS fh_xpsums,
       SUM(b.nums * b.s_price) AS fh_spsums,
       MAX(CONVERT(VARCHAR(10), a.getsure_date, 126)) AS getsure_date, 
       MAX(CONVERT(VARCHAR(19), a.getsure_date, 120)) AS getsure_datetime
INTO #temp2
FROM dbo.u_sell AS a (NOLOCK)
INNER JOIN dbo.u_sellsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #temp1 AS c ON a.cz_id = c.id AND b.clothing_id = c.clothing_id
INNER JOIN #cloth AS d ON d.clothing_id = b.clothing_id
WHERE a.sure > 0
AND EXISTS(SELECT TOP 1 1 FROM #temp1 AS t1 WHERE t1.id = a.cz_id)
GROUP BY a.id,b.clothing_id;

--发货数量
ALTER TABLE #temp1 ADD fh_nums INT;
ALTER TABLE #temp1 ADD fh_xpsums NUMERIC(18,6);
ALTER TABLE #temp1 ADD fh_spsums NUMERIC(18,6);
ALTER TABLE #temp1 ADD getsure_date DATE;
ALTER TABLE #temp1 ADD getsure_datetime DATETIME;

--更新发货数量
UPDATE a SET a.fh_nums = b.fh_nums,a.fh_xpsums = b.fh_xpsums,a.fh_spsums = b.fh_spsums,a.getsure_date = b.getsure_date,a.getsure_datetime = b.getsure_datetime
FROM #temp1 AS a
INNER JOIN (
	SELECT t1.quota_id,t1.clothing_id,SUM(t1.fh_nums) AS fh_nums,SUM(t1.fh_xpsums) AS fh_xpsums,SUM(t1.fh_spsums) AS fh_spsums,MAX(getsure_date) AS getsure_date,MAX(getsure_datetime) AS getsure_datetime
	FROM #temp2 AS t1
	GROUP BY t1.quota_id,t1.clothing_id
) AS b ON a.id = b.quota_id AND b.clothing_id = a.clothing_id

IF OBJECT_ID('tempdb.dbo.#temp4')<>0 DROP TABLE #temp4;
SELECT rptsize_id,a.depot_id,a.style_id,a.code,a.bill,a.backrate,a.backdate,
       setdpt.depotid AS setdepotid,setdpt.s_name AS setdepot_name,dpt.depotid,dpt.s_name AS depot_name,
       CONVERT(VARCHAR(10), a.set_date, 126) AS set_date,
       CONVERT(VARCHAR(10), a.get_date, 126) AS get_date,
       a.oldclothing,a.clothingid,d.styleid,d.s_name AS style_name,d.helpid AS style_help,
       a.nums * d.j_cost AS st_jcsums,a.nums * d.j_price AS st_jpsums,a.nums * d.x_price AS st_xpsums,
       a.comment AS bill_commment,e.colorid,f.sizeid,e.colorname,f.sizename,f.showorder AS size_showorder,
       a.cr_date,a.cr_name,chk_date,a.chk_name,a.sure_date,a.sure_name,bsureyear,bsuremonth,bsureday,sure_datetime,getsure_date,getsure_datetime,
       a.selltype,
       a.salestype,
       --发货店铺
       setdpt.st_area AS setdepotst_area,
       setdpt.st_level AS setdepotst_level,
       setdpt.st_depotclassify AS setst_depotclassify,
       setdpt.st_depotarea AS setst_depotarea,
       setdpt.st_commissioner AS setst_commissioner,
       --收货店铺
       dpt.st_area AS getdepotst_area,
       dpt.st_level AS getdepotst_level,
       dpt.st_depotclassify AS getst_depotclassify,
       dpt.st_depotarea AS getst_depotarea,
       dpt.st_commissioner AS getst_commissioner,
       --发货结算方
       setmch.st_mchclassfy AS setst_mchclassfy,
       setmch.st_mcharea AS setst_mcharea,
       setmch.st_mchcommissioner AS setst_mchcommissioner,
       --收货结算方
       mch.st_mchclassfy AS getst_mchclassfy,
       mch.st_mcharea AS getst_mcharea,
       mch.st_mchcommissioner AS getst_mchcommissioner,
       i.comment AS style_comment,
	   --配货数量
       a.nums,jcsums,jpsums,a.xpsums,a.spsums,a.j_cost,a.j_price,a.x_price,a.discount,a.s_price,
       --发货数量
       fh_nums, 
       fh_xpsums, 
       fh_spsums,
       --配发差
       a.nums - ISNULL(a.fh_nums, 0) AS pfcy_nums, 
       a.spsums - ISNULL(a.fh_spsums, 0) AS pfcy_spsums
INTO #temp4
FROM #temp1 AS a
INNER JOIN dbo.b_depot AS setdpt ON a.setdepot_id = setdpt.id
INNER JOIN dbo.b_depot AS dpt ON a.depot_id = dpt.id
LEFT JOIN dbo.b_merchant AS setmch (NOLOCK) ON setmch.id = setdpt.merchant_id
LEFT JOIN dbo.b_merchant AS mch (NOLOCK) ON mch.id = dpt.merchant_id
LEFT JOIN dbo.b_style AS d (NOLOCK) ON d.id = a.style_id
LEFT JOIN dbo.b_color AS e (NOLOCK) ON e.id = a.color_id
LEFT JOIN dbo.b_size AS f (NOLOCK) ON f.id = a.size_id
LEFT JOIN (
	SELECT k1.code,k1.style_id,MAX(comment) AS comment
	FROM dbo.u_quotastyle AS k1 (NOLOCK) 
	GROUP BY k1.code,k1.style_id
) AS i ON i.code = a.id AND i.style_id = a.style_id

UPDATE #temp4 SET nums = NULL WHERE nums = 0
UPDATE #temp4 SET xpsums = NULL WHERE xpsums = 0
UPDATE #temp4 SET spsums = NULL WHERE spsums = 0
UPDATE #temp4 SET fh_nums = NULL WHERE fh_nums = 0
UPDATE #temp4 SET fh_xpsums = NULL WHERE fh_xpsums = 0
UPDATE #temp4 SET fh_spsums = NULL WHERE fh_spsums = 0
UPDATE #temp4 SET pfcy_nums = NULL WHERE pfcy_nums = 0
UPDATE #temp4 SET pfcy_spsums = NULL WHERE pfcy_spsums = 0

SELECT * 
INTO " + data_table + @" 
FROM #temp4");

			// Only the two date bounds travel as parameters, as the raw strings in p; every other
			// filter is already written into the SQL text.
			builder.Execute(new
			{
				filter_begdate = p.Get("filter_begdate").Value,
				filter_enddate = p.Get("filter_enddate").Value
			});
		}
	}
}
