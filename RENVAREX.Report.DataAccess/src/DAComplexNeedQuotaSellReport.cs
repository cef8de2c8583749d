/*
 * Builds and runs one SQL Server script that turns demand bills (u_indent) into a per-bill,
 * per-item report comparing demanded quantities with allocated (u_quota) and shipped (u_sell)
 * quantities, and stores the result in a caller-named table. The single method checks the target
 * name and lets SqlBuilderEntity add its setup from p. It then appends the script in three pieces:
 * the demand query head, WHERE clauses chosen in C# from p, and the rest of the pipeline. The
 * script stages data through #cloth, #temp1, #temp2, #temp3 and #temp4, each joining an earlier
 * one, so their order matters.
 */
using System;
using System.Text.RegularExpressions;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DAComplexNeedQuotaSellReport
    {
        /// <summary>
        /// Runs the whole report through a single Execute call and returns nothing. Its filters
        /// come from p by name: filter_all_form, filter_formtype, filter_datetype,
        /// filter_zero_nums, filter_begdate and filter_enddate. The output is written into
        /// data_table.
        /// </summary>
        public void Insertdata_table(DbReport db, string data_table, CloudParamEntity p)
        {
            // The name is spliced into the SQL text, not bound, so only word characters, '#', '.',
            // '[' and ']' are accepted. Names like dbo.[rpt] or #out pass, while 'x; y' fails on
            // the semicolon and space. The check runs only for a non-empty name.
            if (!string.IsNullOrEmpty(data_table) && !Regex.IsMatch(data_table, @"^[\w#.\[\]]+$"))
            {
                throw new ArgumentException("Invalid table name.", "data_table");
            }

            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The script appended below reads #sty, #setdpt and #getdpt without creating them;
            // these three builder calls, each given p, come before that text.
            sql.AddPowerSetdpt(p);
            sql.AddPowerGetdpt(p);
            sql.AddPowerStyle(p);
            // #cloth narrows b_clothing to items whose style is in #sty. #temp1 groups demand
            // lines into one row per bill id and clothing_id; columns of a go through MAX to fit
            // the grouping, and amounts are SUMs of nums times each price. Dates become yyyy-mm-dd
            // strings via style 126, and the sure date is cut into year, month and day strings.
            // d_type 0 to 4 map to labelled bill types; any other value gives NULL. Blank
            // salestype or selltype get the 'Z其他' label. WHERE 1 = 1 lets every filter below start
            // with AND.
            sql.Sql.AppendLine(@"
SELECT a.id AS clothing_id,a.oldclothing,a.clothingid,a.style_id,a.color_id,a.size_id,a.rptsize_id
INTO #cloth
FROM dbo.b_clothing AS a (NOLOCK)
INNER JOIN #sty AS b ON a.style_id = b.id

--需求单
IF OBJECT_ID('tempdb.dbo.#temp1')<>0 DROP TABLE #temp1;
SELECT a.id AS indent_id,
       MAX(a.code) AS code,
       MAX(a.cz_code) AS cz_code,
       CASE WHEN MAX(ISNULL(a.d_type,0)) = 0 THEN 'A订货单' 
            WHEN MAX(ISNULL(a.d_type,0)) = 1 THEN 'B补货单' 
            WHEN MAX(ISNULL(a.d_type,0)) = 2 THEN 'C铺货单' 
            WHEN MAX(ISNULL(a.d_type,0)) = 3 THEN 'D代销单' 
            WHEN MAX(ISNULL(a.d_type,0)) = 4 THEN 'E买断单' 
       END AS bill_type,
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
FROM u_indent AS a (NOLOCK)
INNER JOIN u_indentsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #setdpt AS c ON a.setdepot_id = c.id
INNER JOIN #getdpt AS d ON a.depot_id = d.id
INNER JOIN #cloth AS e ON b.clothing_id = e.clothing_id
WHERE 1 = 1");

            // Unless filter_all_form is exactly "True", filter_formtype adds one status condition
            // on chk_sure and sure; values other than 1 to 5 add none. Matching is exact string
            // comparison, so "true" counts as not set.
            if (p.Get("filter_all_form").Value!="True")
            {
                if (p.Get("filter_formtype").Value =="1")
                {
                    sql.Sql.AppendLine("AND a.chk_sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "2")
                {
                    sql.Sql.AppendLine("AND a.sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "3")
                {
                    sql.Sql.AppendLine("AND chk_sure > 0 AND sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "4")
                {
                    sql.Sql.AppendLine("AND sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "5")
                {
                    sql.Sql.AppendLine("AND chk_sure = 0 AND sure = 0"); 
                }
            }
		
            // filter_datetype picks which date column the two bound parameters limit: 0 sure date,
            // 1 check date, 2 create date. Any other value leaves dates unfiltered, and the dates
            // passed at execution then go unused.
            if (p.Get("filter_datetype").Value =="0")
            {
                sql.Sql.AppendLine("AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");             
            }
            if (p.Get("filter_datetype").Value == "1")
            {
                sql.Sql.AppendLine("AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value=="2")
            {
                sql.Sql.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }

            // When set, demand lines whose nums is zero or NULL are dropped before grouping.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                sql.Sql.AppendLine("AND isnull(b.nums,0)!=0");
            }

            // Closes the #temp1 grouping. #temp2 keeps confirmed quota rows whose cz_id and item
            // match a #temp1 row, and #temp3 keeps confirmed sell rows whose cz_id and item match
            // a #temp2 quota. Stage prices are averages and amounts are sums. The added #temp1
            // columns are filled per bill and item; sp counts a quota's allocation while ov_sure
            // is 0 and its shipped amount otherwise. Example: nums 20, quota A (ov_sure 0) with
            // 10, and quota B (ov_sure 1) with 8, of which 6 shipped. This gives ph_nums 18,
            // sp_nums 16 and fh_nums 6, hence xpcy 2, sjxpcy 4, pfcy 12 and xfcy 14.
            sql.Sql.AppendLine(@"
GROUP BY a.id,b.clothing_id

--配货单
IF OBJECT_ID('tempdb.dbo.#temp2')<>0 DROP TABLE #temp2;
SELECT a.id AS quota_id,MAX(a.cz_id) AS indent_id,MAX(a.code) AS quota_code,b.clothing_id,
       MAX(CONVERT(INT,a.ov_sure)) AS ov_sure,
       SUM(b.nums) AS ph_nums,
       AVG(b.x_price) AS ph_x_price,
       AVG(b.s_price) AS ph_s_price,
       SUM(b.nums * b.x_price) AS ph_xpsums,
       SUM(b.nums * b.s_price) AS ph_spsums
INTO #temp2
FROM dbo.u_quota AS a (NOLOCK)
INNER JOIN dbo.u_quotasub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #temp1 AS c ON a.cz_id = c.indent_id AND b.clothing_id = c.clothing_id
INNER JOIN #cloth AS d ON d.clothing_id = b.clothing_id
WHERE a.sure > 0
GROUP BY a.id,b.clothing_id;

--发货单
IF OBJECT_ID('tempdb.dbo.#temp3')<>0 DROP TABLE #temp3;
SELECT a.id AS sell_id,MAX(a.cz_id) AS quota_id,MAX(a.code) AS sell_code,b.clothing_id,
       SUM(b.nums) AS fh_nums,
       AVG(b.x_price) AS fh_x_price,
       AVG(b.s_price) AS fh_s_price,
       SUM(b.nums * b.s_price) AS fh_spsums,
       SUM(b.nums * b.x_price) AS fh_xpsums
INTO #temp3
FROM u_sell AS a (NOLOCK)
INNER JOIN u_sellsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #temp2 AS c ON a.cz_id = c.quota_id AND b.clothing_id = c.clothing_id
WHERE a.sure > 0
GROUP BY a.id,b.clothing_id; 

--实配字段
ALTER TABLE #temp1 ADD sp_nums INT;
ALTER TABLE #temp1 ADD sp_xpsums NUMERIC(18,6);
ALTER TABLE #temp1 ADD sp_spsums NUMERIC(18,6);
--配货数量
ALTER TABLE #temp1 ADD ph_nums INT;
ALTER TABLE #temp1 ADD ph_x_price NUMERIC(18,6);
ALTER TABLE #temp1 ADD ph_s_price NUMERIC(18,6);
ALTER TABLE #temp1 ADD ph_xpsums NUMERIC(18,6);
ALTER TABLE #temp1 ADD ph_spsums NUMERIC(18,6);
--发货数量
ALTER TABLE #temp1 ADD fh_nums INT;
ALTER TABLE #temp1 ADD fh_x_price NUMERIC(18,6);
ALTER TABLE #temp1 ADD fh_s_price NUMERIC(18,6);
ALTER TABLE #temp1 ADD fh_xpsums NUMERIC(18,6);
ALTER TABLE #temp1 ADD fh_spsums NUMERIC(18,6);

--更新实配数量
UPDATE a SET a.sp_nums = b.sp_nums,a.sp_xpsums = b.sp_xpsums,a.sp_spsums = b.sp_spsums,
             a.ph_nums = b.ph_nums,a.ph_x_price = b.ph_x_price,a.ph_s_price = b.ph_s_price,a.ph_xpsums = b.ph_xpsums,a.ph_spsums = b.ph_spsums,
             a.fh_nums = b.fh_nums,a.fh_x_price = b.fh_x_price,a.fh_s_price = b.fh_s_price,a.fh_xpsums = b.fh_xpsums,a.fh_spsums = b.fh_spsums
FROM #temp1 AS a
INNER JOIN (
 SELECT t1.indent_id,t1.clothing_id,
		SUM(t1.ph_nums) AS ph_nums,
	 MAX(t1.ph_x_price) AS ph_x_price,
	 MAX(t1.ph_s_price) AS ph_s_price,
	 SUM(t1.ph_xpsums) AS ph_xpsums,
	 SUM(t1.ph_spsums) AS ph_spsums,
		SUM(CASE WHEN t1.ov_sure = 0 THEN ISNULL(t1.ph_nums, 0) ELSE ISNULL(t2.fh_nums, 0) END) AS sp_nums,
	 SUM(CASE WHEN t1.ov_sure = 0 THEN ISNULL(t1.ph_xpsums, 0) ELSE ISNULL(t2.fh_xpsums, 0) END) AS sp_xpsums,
	 SUM(CASE WHEN t1.ov_sure = 0 THEN ISNULL(t1.ph_spsums, 0) ELSE ISNULL(t2.fh_spsums, 0) END) AS sp_spsums,
	 SUM(t2.fh_nums) AS fh_nums,
	 MAX(t2.fh_x_price) AS fh_x_price,
	 MAX(t2.fh_s_price) AS fh_s_price,
	 SUM(t2.fh_xpsums) AS fh_xpsums,
	 SUM(t2.fh_spsums) AS fh_spsums
 FROM #temp2 AS t1
 LEFT JOIN #temp3 AS t2 ON t1.quota_id = t2.quota_id AND t1.clothing_id = t2.clothing_id
 GROUP BY t1.indent_id,t1.clothing_id
) AS b ON a.indent_id = b.indent_id AND b.clothing_id = a.clothing_id

IF OBJECT_ID('tempdb.dbo.#temp4')<>0 DROP TABLE #temp4;
SELECT rptsize_id,a.depot_id,a.style_id,a.code,a.bill,a.cz_code,a.bill_type,a.backrate,a.backdate,
       setdpt.depotid AS setdepotid,setdpt.s_name AS setdepot_name,dpt.depotid,dpt.s_name AS depot_name,
       CONVERT(VARCHAR(10), a.set_date, 126) AS set_date,
       CONVERT(VARCHAR(10), a.get_date, 126) AS get_date,
       a.oldclothing,a.clothingid,d.styleid,d.s_name AS style_name,d.helpid AS style_help,
       a.nums * d.j_cost AS st_jcsums,
       a.nums * d.j_price AS st_jpsums,
       a.nums * d.x_price AS st_xpsums,
       a.comment AS bill_commment,e.colorid,f.sizeid,e.colorname,f.sizename,f.showorder AS size_showorder,
       a.cr_date,a.cr_name,chk_date,a.chk_name,a.sure_date,a.sure_name,bsureyear,bsuremonth,bsureday,
       a.salestype,
       a.selltype,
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
	   --需求数量
       a.nums,jcsums,jpsums,a.xpsums,a.spsums,a.j_cost,a.j_price,a.x_price,a.discount,a.s_price,
	   --实际配货数量
       a.sp_nums, a.sp_xpsums, a.sp_spsums,
       --实际订配差
       a.nums - ISNULL(a.sp_nums, 0) AS sjxpcy_nums,
       a.spsums - ISNULL(a.sp_spsums, 0) AS sjxpcy_spsums,
       --订配差
       a.nums - ISNULL(a.ph_nums, 0) AS xpcy_nums,
       a.spsums - ISNULL(a.ph_spsums, 0) AS xpcy_spsums,
       --配货数量
       ph_nums,ph_x_price,ph_s_price,ph_xpsums,ph_spsums,
       --发货数量
       fh_nums,fh_x_price,fh_s_price,fh_xpsums,fh_spsums,
       --配发差
       a.ph_nums - ISNULL(a.fh_nums, 0) AS pfcy_nums,
       a.ph_spsums - ISNULL(a.fh_spsums, 0) AS pfcy_spsums,
       --需发差
       a.nums - ISNULL(a.fh_nums, 0) AS xfcy_nums,
       a.xpsums - ISNULL(a.fh_xpsums, 0) AS xfcy_xpsums,
       a.spsums - ISNULL(a.fh_spsums, 0) AS xfcy_spsums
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
	SELECT k1.code,k1.style_id,max(comment) AS comment 
	FROM dbo.u_indentstyle AS k1 (NOLOCK) 
	GROUP BY k1.code,k1.style_id
) AS i ON i.code = a.indent_id AND i.style_id = a.style_id

UPDATE #temp4 SET sp_nums = NULL WHERE sp_nums = 0
UPDATE #temp4 SET sp_xpsums = NULL WHERE sp_xpsums = 0
UPDATE #temp4 SET sp_spsums = NULL WHERE sp_spsums = 0
UPDATE #temp4 SET ph_nums = NULL WHERE ph_nums = 0
UPDATE #temp4 SET ph_xpsums = NULL WHERE ph_xpsums = 0
UPDATE #temp4 SET ph_spsums = NULL WHERE ph_spsums = 0
UPDATE #temp4 SET fh_nums = NULL WHERE fh_nums = 0
UPDATE #temp4 SET fh_xpsums = NULL WHERE fh_xpsums = 0
UPDATE #temp4 SET fh_spsums = NULL WHERE fh_spsums = 0
UPDATE #temp4 SET sjxpcy_nums = NULL WHERE sjxpcy_nums = 0
UPDATE #temp4 SET sjxpcy_spsums = NULL WHERE sjxpcy_spsums = 0
UPDATE #temp4 SET xpcy_nums = NULL WHERE xpcy_nums = 0
UPDATE #temp4 SET xpcy_spsums = NULL WHERE xpcy_spsums = 0
UPDATE #temp4 SET pfcy_nums = NULL WHERE pfcy_nums = 0
UPDATE #temp4 SET pfcy_spsums = NULL WHERE pfcy_spsums = 0

UPDATE #temp4 SET xfcy_nums = NULL WHERE xfcy_nums = 0
UPDATE #temp4 SET xfcy_xpsums = NULL WHERE xfcy_xpsums = 0
UPDATE #temp4 SET xfcy_spsums = NULL WHERE xfcy_spsums = 0

SELECT * 
INTO " + data_table + @" 
FROM #temp4");
            // Only the two dates are bound as parameters. The resulting table holds the #temp4
            // rows, one per bill and item, with depot, merchant, style, colour and size attributes
            // joined in. A bill with no confirmed quota keeps NULL allocation and shipment
            // columns, so its demand-minus differences equal the demand. Every zero quantity or
            // difference is stored as NULL. Because SELECT INTO creates data_table, a table of
            // that name must not already exist.
            sql.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
        }
    }
}
