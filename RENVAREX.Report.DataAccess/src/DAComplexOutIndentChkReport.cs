/*
 * Builds and runs one T-SQL batch that fills a caller-named table with a return-approval report.
 * Each approved order line appears once per approval and clothing item, next to the quantities and
 * amounts of the confirmed dispatch and receipt orders that trace back to it. The method sets
 * permission scopes on a SqlBuilderEntity and turns filter_formtype and filter_datetype into extra
 * WHERE text. It then formats that text into the script and executes it with the two date bounds
 * as parameters. Inside the script, approvals are staged in #temp1, and dispatches and receipts
 * are summed into #temp2 and #temp3 and written back onto #temp1. A final SELECT INTO adds depot,
 * merchant, style, colour and size details plus difference columns.
 */
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// Holds no state; each call builds its own SqlBuilderEntity from the DbFactory it is given, so
    /// separate calls share nothing on the C# side.
    /// </summary>
    public class DAComplexOutIndentChkReport
    {
        #region 退货审批查询报表

        /// <summary>
        /// Creates data_table through SELECT INTO, so that table must not already exist, and the
        /// name is concatenated into the SQL text as is rather than passed as a parameter. Reads
        /// filter_all_form, filter_formtype, filter_datetype, filter_begdate and filter_enddate
        /// from p, and returns nothing: the result exists only as the new table.
        /// </summary>
        public void Insertdata_table(DbFactory db, string data_table, CloudParamEntity p)
        {
            // The permission setup and the SQL text both accumulate on this builder and are sent
            // together by the single Execute call at the end.
            SqlBuilderEntity SQLBE = new SqlBuilderEntity(db);
            // These calls come before any SQL is appended. The script joins #setdpt, #getdpt and
            // #sty but never creates them, so they must exist under those names when Execute runs.
            // #sty limits the styles read into #cloth, and #setdpt and #getdpt limit the sending
            // and receiving depots.
            SQLBE.AddPowerSetdpt(p);
            SQLBE.AddPowerGetdpt(p);
            SQLBE.AddPowerStyle(p);

            // Collects optional conditions that are spliced in after WHERE 1 = 1 in the #temp1
            // query; each fragment begins with AND, so any number of them, including none, still
            // gives valid SQL.
            StringBuilder strWhere = new StringBuilder();

            // The status filter is skipped when filter_all_form is exactly "True". Otherwise 1
            // keeps approvals with chk_sure above zero, 2 those with sure above zero, 3 those
            // checked but not confirmed, 4 those not confirmed whatever their check state, and 5
            // those neither checked nor confirmed; any other value adds no condition.
            if (p.Get("filter_all_form").Value != "True")
            {
                if (p.Get("filter_formtype").Value == "1")
                {
                    strWhere.AppendLine("AND a.chk_sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "2")
                {
                    strWhere.AppendLine("AND a.sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "3")
                {
                    strWhere.AppendLine("AND chk_sure > 0 AND sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "4")
                {
                    strWhere.AppendLine("AND sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "5")
                {
                    strWhere.AppendLine("AND chk_sure = 0 AND sure = 0");
                }
            }

            // Picks which header date the range applies to: 0 for sure_date, 1 for chk_date, 2 for
            // cr_date. The ifs are not chained but test distinct values, so at most one fires; any
            // other value leaves the report unbounded by date. BETWEEN includes both ends.
            if (p.Get("filter_datetype").Value == "0")
            {
                strWhere.AppendLine("AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "1")
            {
                strWhere.AppendLine("AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "2")
            {
                strWhere.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }

            // Puts strWhere at {0} after WHERE 1 = 1 and appends data_table after INTO. #temp1
            // groups by approval id and clothing id, so MAX only passes through the single header
            // value of each group while quantities and amounts are summed. Blank sales and sell
            // types become 'Z其他', and sure_date in yyyy-mm-dd form is cut into year (characters
            // 1-4), month (6-7) and day (9-10). Receipts in #temp3 count scanned d_nums when a
            // #temp_sm row matches and the line nums otherwise: a receipt line of 5 with 4 scanned
            // gives sh_nums 4.
            SQLBE.Sql.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb.dbo.#cloth')<>0 DROP TABLE #cloth;
SELECT a.id AS clothing_id,a.oldclothing,a.clothingid,a.style_id,a.color_id,a.size_id,a.rptsize_id
INTO #cloth
FROM dbo.b_clothing AS a (NOLOCK)
INNER JOIN #sty AS b ON a.style_id = b.id

--退货审批单
IF OBJECT_ID('tempdb.dbo.#temp1')<>0 DROP TABLE #temp1;
SELECT a.id AS chk_id,
       MAX(a.code) AS code,
       MAX(a.cz_code) AS cz_code,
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
FROM dbo.u_outindentchk AS a (NOLOCK)
INNER JOIN dbo.u_outindentchksub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #setdpt AS c ON a.setdepot_id = c.id
INNER JOIN #getdpt AS d ON a.depot_id = d.id
INNER JOIN #cloth AS e ON b.clothing_id = e.clothing_id
WHERE 1 = 1 {0}
GROUP BY a.id,b.clothing_id

--退货发货单
IF OBJECT_ID('tempdb.dbo.#temp_fh')<>0 DROP TABLE #temp_fh;
SELECT chk_id
INTO #temp_fh
FROM #temp1
GROUP BY chk_id

IF OBJECT_ID('tempdb.dbo.#temp2')<>0 DROP TABLE #temp2;
SELECT c.chk_id,
       b.clothing_id,
       SUM(b.nums) AS fh_nums,
       AVG(b.x_price) AS fh_x_price,
       AVG(b.s_price) AS fh_s_price,
       SUM(b.nums * b.x_price) AS fh_xpsums,
       SUM(b.nums * b.s_price) AS fh_spsums
INTO #temp2
FROM dbo.u_outindentset AS a (NOLOCK)
INNER JOIN dbo.u_outindentsetsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #temp_fh AS c ON a.cz_id = c.chk_id
INNER JOIN #cloth AS d ON d.clothing_id = b.clothing_id
WHERE a.sure > 0
GROUP BY c.chk_id,b.clothing_id;

--退货收货单
IF OBJECT_ID('tempdb.dbo.#temp_sh')<>0 DROP TABLE #temp_sh;
SELECT c.chk_id,a.id AS sh_id
INTO #temp_sh
FROM dbo.u_outindent AS a
INNER JOIN dbo.u_outindentset AS b ON a.cz_id = b.id
INNER JOIN #temp1 AS c ON b.cz_id = c.chk_id
GROUP BY chk_id,a.id

IF OBJECT_ID('tempdb.dbo.#temp_sm')<>0 DROP TABLE #temp_sm;
SELECT a.code AS sh_id,a.clothing_id,SUM(a.d_nums) AS d_nums
INTO #temp_sm
FROM dbo.u_tmtake AS a
INNER JOIN #temp_sh AS b ON a.code = b.sh_id
GROUP BY a.code,a.clothing_id

IF OBJECT_ID('tempdb.dbo.#temp3')<>0 DROP TABLE #temp3;
SELECT c.chk_id,
       b.clothing_id,
       SUM(d.d_nums) AS d_nums,
       SUM(CASE WHEN ISNULL(d.sh_id, '') !='' THEN d.d_nums ELSE b.nums END) AS sh_nums,
       AVG(b.x_price) AS sh_x_price,
       AVG(b.s_price) AS sh_s_price,
       SUM(b.nums * b.x_price) AS sh_xpsums,
       SUM(b.nums * b.s_price) AS sh_spsums
INTO #temp3
FROM dbo.u_outindent AS a (NOLOCK)
INNER JOIN dbo.u_outindentsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #temp_sh AS c ON a.id = c.sh_id
LEFT JOIN #temp_sm AS d ON a.id = d.sh_id AND b.clothing_id = d.clothing_id
WHERE a.sure > 0
GROUP BY c.chk_id,b.clothing_id;

--发货数量
ALTER TABLE #temp1 ADD fh_nums INT;
ALTER TABLE #temp1 ADD fh_x_price NUMERIC(18,6);
ALTER TABLE #temp1 ADD fh_s_price NUMERIC(18,6);
ALTER TABLE #temp1 ADD fh_xpsums NUMERIC(18,6);
ALTER TABLE #temp1 ADD fh_spsums NUMERIC(18,6);

--收货数量
ALTER TABLE #temp1 ADD d_nums INT;
ALTER TABLE #temp1 ADD sh_nums INT;
ALTER TABLE #temp1 ADD sh_x_price NUMERIC(18,6);
ALTER TABLE #temp1 ADD sh_s_price NUMERIC(18,6);
ALTER TABLE #temp1 ADD sh_xpsums NUMERIC(18,6);
ALTER TABLE #temp1 ADD sh_spsums NUMERIC(18,6);

--更新发货数
UPDATE a SET a.fh_nums = b.fh_nums,
		     a.fh_x_price = b.fh_x_price,
		     a.fh_s_price = b.fh_s_price,
		     a.fh_xpsums = b.fh_xpsums,
		     a.fh_spsums = b.fh_spsums
FROM #temp1 AS a
INNER JOIN #temp2 AS b ON a.chk_id = b.chk_id AND b.clothing_id = a.clothing_id

--更新收货数
UPDATE a SET a.d_nums = b.d_nums,
             a.sh_nums = b.sh_nums,
		     a.sh_x_price = b.sh_x_price,
		     a.sh_s_price = b.sh_s_price,
		     a.sh_xpsums = b.sh_xpsums,
		     a.sh_spsums = b.sh_spsums
FROM #temp1 AS a
INNER JOIN #temp3 AS b ON a.chk_id = b.chk_id AND b.clothing_id = a.clothing_id

UPDATE #temp1 SET nums = NULL WHERE nums = 0
UPDATE #temp1 SET xpsums = NULL WHERE xpsums = 0
UPDATE #temp1 SET spsums = NULL WHERE spsums = 0
UPDATE #temp1 SET fh_nums = NULL WHERE fh_nums = 0
UPDATE #temp1 SET fh_xpsums = NULL WHERE fh_xpsums = 0
UPDATE #temp1 SET fh_spsums = NULL WHERE fh_spsums = 0
UPDATE #temp1 SET d_nums = NULL WHERE d_nums = 0
UPDATE #temp1 SET sh_nums = NULL WHERE sh_nums = 0
UPDATE #temp1 SET sh_xpsums = NULL WHERE sh_xpsums = 0
UPDATE #temp1 SET sh_spsums = NULL WHERE sh_spsums = 0

SELECT rptsize_id,a.depot_id,a.style_id,a.code,a.bill,a.cz_code,
       setdpt.depotid AS setdepotid,setdpt.s_name AS setdepot_name,dpt.depotid,dpt.s_name AS depot_name,
       CONVERT(VARCHAR(10), a.set_date, 126) AS set_date,
       CONVERT(VARCHAR(10), a.get_date, 126) AS get_date,
       a.oldclothing,a.clothingid,d.styleid,d.s_name AS style_name,d.helpid AS style_help,
       a.comment AS bill_comment,
       i.comment AS style_comment,
       e.colorid,f.sizeid,e.colorname,f.sizename,f.showorder AS size_showorder,
       a.cr_date,a.cr_name,chk_date,a.chk_name,a.sure_date,a.sure_name,bsureyear,bsuremonth,bsureday,
       a.salestype,       
       a.selltype,
       --发货店铺
       setdpt.st_area AS setdepotst_area,
       setdpt.st_level AS setdepotst_level,
       setdpt.st_depotclassify AS setst_depotclassify,
       setdpt.st_depotarea AS setst_depotarea,
       setdpt.st_commissioner AS setst_commissioner,
       --收货仓库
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
	   --审批数量
       a.nums,
       a.j_cost,
       a.j_price,
       a.x_price,
       a.discount,
       a.s_price,
       a.xpsums,
       a.spsums,
       a.jpsums,
       a.jcsums,
       a.nums * d.x_price AS st_xpsums,
       a.nums * d.j_price AS st_jpsums,
       a.nums * d.j_cost AS st_jcsums,
       a.nums * d.h_cost AS st_hcsums,
	   --发货数量
       a.fh_nums, a.fh_xpsums, a.fh_spsums,
	   --收货数量
       a.d_nums,
       CASE WHEN ISNULL(a.d_nums, 0) = 0 THEN a.sh_nums ELSE a.d_nums END AS sh_nums, a.sh_xpsums, a.sh_spsums,
       --审发差
       a.nums - ISNULL(a.fh_nums, 0) AS spfhcy_nums,
       a.spsums - ISNULL(a.fh_spsums, 0) AS spfhcy_spsums,
       --发收差
       a.fh_nums - ISNULL(a.sh_nums, 0) AS fhshcy_nums,
       a.fh_spsums - ISNULL(a.sh_spsums, 0) AS fhshcy_spsums,
       --审收差
       a.nums - ISNULL(a.sh_nums, 0) AS spshcy_nums,
       a.spsums - ISNULL(a.sh_spsums, 0) AS spshcy_spsums
INTO ", strWhere.ToString()) + data_table + @" 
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
	FROM dbo.u_outindentstyle AS k1 (NOLOCK) 
	GROUP BY k1.code,k1.style_id
) AS i ON i.code = a.chk_id AND i.style_id = a.style_id");

            // Runs the whole batch once, binding filter_begdate and filter_enddate even when no
            // date condition uses them. By then zero totals in #temp1 are NULL, and the difference
            // columns wrap only the subtracted side in ISNULL. So nums 10 with no dispatch gives
            // spfhcy_nums 10, while fhshcy_nums is NULL because fh_nums is NULL. The output
            // sh_nums prefers a non-zero d_nums, but the differences subtract the stored sh_nums.
            SQLBE.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });

        }

        #endregion
    }
}
