/*
 * Builds and runs one SQL batch that gathers detail lines from up to seven kinds of goods
 * documents into a report table whose name the caller gives. The method first passes the
 * parameters to three builder methods. It then appends SQL that narrows the clothing catalogue by
 * #sty and stages the matching document lines in #temp_main, with one INSERT for each enabled
 * document flag. Last, it copies the staged rows, joined to the style, color, size, depot and
 * supplier lookups, into the target table. One WHERE fragment, built from the status, date and
 * zero-quantity filters, is spliced into every INSERT, and the two dates go in as parameters on
 * the single Execute call at the end.
 */
using System.Text;
using System.Text.RegularExpressions;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// Holds no fields, so nothing carries over between calls; all the work happens inside
    /// Insertdata_table.
    /// </summary>
    public class DAComplexProductReport
    {
        /// <summary>
        /// Writes the report rows into the table named by data_table and returns nothing. Seven
        /// flags in p decide which document types add rows: filter_plan, filter_make,
        /// filter_plansked, filter_indepotplan, filter_indepot, filter_outdepotplan and
        /// filter_outdepot. If none is set, #temp_main stays empty, and the target table is still
        /// created with all its columns but no rows.
        /// </summary>
        public void Insertdata_table(DbReport db, string data_table, CloudParamEntity p)
        {
            // All SQL below is appended to this one builder and sent as a single batch. The joins
            // further down use #sty, #supp and #getdpt, which no SQL in this method creates. These
            // three calls are the only additions made to the builder before that SQL.
            var BuilderBase = new SqlBuilderEntity(db);
            BuilderBase.AddPowerSupplier(p);
            BuilderBase.AddPowerGetdpt(p);
            BuilderBase.AddPowerStyle(p);

            // Collects the extra conditions shared by every INSERT. Each line starts with AND so
            // it can follow the fixed WHERE 1 = 1, and if the builder stays empty that WHERE keeps
            // all rows. The conditions use a for the document header and b for its detail line,
            // the same aliases all seven INSERTs use.
            var BuilderSql = new StringBuilder();
            // The status filter applies only when filter_all_form is not exactly the text True. A
            // formtype outside 1 to 5, or a missing one, adds no status condition.
            if (p.Get("filter_all_form").Value != "True")
            {
                if (p.Get("filter_formtype").Value == "1")
                {
                    BuilderSql.AppendLine("AND a.chk_sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "2")
                {
                    BuilderSql.AppendLine("AND a.sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "3")
                {
                    // Type 3 keeps documents with chk_sure above zero but sure at zero. Type 4
                    // keeps any document with sure at zero, whatever chk_sure is. Type 5 keeps
                    // documents with both at zero.
                    BuilderSql.AppendLine("AND chk_sure > 0 AND sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "4")
                {
                    BuilderSql.AppendLine("AND sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "5")
                {
                    BuilderSql.AppendLine("AND chk_sure = 0 AND sure = 0");
                }
            }

            // filter_datetype picks which header date must fall between the two parameters: 0 uses
            // sure_date, 1 uses chk_date and 2 uses cr_date. BETWEEN includes both ends. Any other
            // value adds no date range, though the parameters are still passed at Execute.
            if (p.Get("filter_datetype").Value == "0")
            {
                BuilderSql.AppendLine("AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "1")
            {
                BuilderSql.AppendLine("AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "2")
            {
                BuilderSql.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            // Drops detail lines whose quantity is zero or NULL; without this flag such lines
            // still reach the report.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                BuilderSql.AppendLine("AND isnull(b.nums,0)!=0");
            }

            // Keeps only catalogue items whose style is in #sty. Every INSERT inner-joins its
            // detail lines to this table, so lines for other styles never reach #temp_main.
            // Dropping the table first lets the batch run again on a connection where it survived
            // an earlier run.
            BuilderBase.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_clothing')<>0 DROP TABLE #temp_clothing
SELECT a.id AS clothing_id,a.style_id,a.color_id,a.size_id,a.oldclothing,a.clothingid,a.rptsize_id
INTO #temp_clothing
FROM b_clothing AS a (NOLOCK)
INNER JOIN #sty AS t1 (NOLOCK) ON a.style_id = t1.id");

            // Staging table with one row per document detail line. Only the inbound-order INSERT
            // fills the rk_ columns and only the outdepot INSERT fills the tc_ columns; both fill
            // jrk_. A row from any other document type therefore carries header data and nums,
            // with NULL amounts.
            BuilderBase.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_main')<>0 DROP TABLE #temp_main
CREATE TABLE #temp_main
(
    orderby INT,
    formtype INT,
    dtype VARCHAR(30),
	code VARCHAR(100),
	bill VARCHAR(100),
	cz_code VARCHAR(100),
    salestype VARCHAR(100),
	selltype VARCHAR(100),
	set_date DATETIME,
	get_date DATETIME,
	supplier_id BIGINT,
	depot_id BIGINT,
	style_id BIGINT,
	color_id BIGINT,
	size_id BIGINT,
    oldclothing VARCHAR(100),
	clothingid VARCHAR(100),
	comment VARCHAR(500),
	cr_name VARCHAR(100),
	cr_date DATETIME,
	chk_name VARCHAR(100),
	chk_date DATETIME,
	sure_name VARCHAR(100),
	sure_date DATETIME,
    rptsize_id INT,
	nums INT,
	--入库
	rk_j_cost NUMERIC(18,6),
	rk_j_price NUMERIC(18,6),
	rk_x_price NUMERIC(18,6),
	rk_discount NUMERIC(18,6),
	rk_s_price NUMERIC(18,6),
	rk_nums NUMERIC(18,6),
	rk_jcsums NUMERIC(18,6),
	rk_jpsums NUMERIC(18,6),
	rk_xpsums NUMERIC(18,6),
	rk_spsums NUMERIC(18,6),
	--退厂
	tc_j_cost NUMERIC(18,6),
	tc_j_price NUMERIC(18,6),
	tc_x_price NUMERIC(18,6),
	tc_discount NUMERIC(18,6),
	tc_s_price NUMERIC(18,6),
	tc_nums NUMERIC(18,6),
	tc_jcsums NUMERIC(18,6),
	tc_jpsums NUMERIC(18,6),
	tc_xpsums NUMERIC(18,6),
	tc_spsums NUMERIC(18,6),
	--净入库
	jrk_nums INT ,
	jrk_jcsums NUMERIC(18,6),
	jrk_jpsums NUMERIC(18,6),
	jrk_xpsums NUMERIC(18,6),
	jrk_spsums NUMERIC(18,6)
)");
            // Each enabled flag appends one INSERT that reads a header table and its sub table.
            // orderby numbers the document types 1 to 7 in the order they appear here, formtype is
            // always 1, and dtype carries a fixed label. A blank or NULL salestype or selltype is
            // replaced with a label specific to the document type, so blanks from different types
            // stay apart when grouped.
            if (p.Get("filter_plan").ToBool())
            {
                BuilderBase.AppendLine(string.Format(@"
INSERT INTO #temp_main(orderby,formtype,dtype,code,bill,cz_code,salestype,selltype,set_date,get_date,depot_id,nums,comment,cr_name,cr_date,
                       chk_name,chk_date,sure_name,sure_date,supplier_id,style_id,color_id,size_id,oldclothing,clothingid,rptsize_id)
SELECT 1 AS orderby,1 AS formtype,'A商品计划单' AS dtype,a.code,a.bill,a.cz_code,
       CASE WHEN ISNULL(a.salestype,'') = '' THEN 'A计划_其他' ELSE a.salestype END AS salestype ,
       CASE WHEN ISNULL(a.selltype,'') = '' THEN 'A计划_其他' ELSE a.selltype END AS selltype ,
       a.set_date,a.get_date,a.depot_id,b.nums,a.comment,a.cr_name,a.cr_date,
       a.chk_name,a.chk_date,a.sure_name,a.sure_date,a.supplier_id,t3.style_id,t3.color_id,t3.size_id,t3.oldclothing,t3.clothingid,t3.rptsize_id
FROM dbo.u_plan AS a (NOLOCK)
INNER JOIN #supp AS t1 ON a.supplier_id=t1.id
INNER JOIN #getdpt AS t2 ON a.depot_id=t2.id 
LEFT JOIN dbo.u_plansub AS b (NOLOCK) ON b.code = a.id
INNER JOIN #temp_clothing AS t3 ON b.clothing_id = t3.clothing_id 
WHERE 1 = 1 {0}", BuilderSql));
            }
            // Same column list, joins and shared WHERE fragment as the plan INSERT; only the
            // source tables, orderby and labels change, and no amount columns are filled.
            if (p.Get("filter_make").ToBool())
            {
                BuilderBase.AppendLine(string.Format(@"
INSERT INTO #temp_main(orderby,formtype,dtype,code,bill,cz_code,salestype,selltype,set_date,get_date,depot_id,nums,comment,cr_name,cr_date,
                       chk_name,chk_date,sure_name,sure_date,supplier_id,style_id,color_id,size_id,oldclothing,clothingid,rptsize_id)
SELECT 2 AS orderby,1 AS formtype,'B商品制造单' AS dtype,a.code,a.bill,a.cz_code, 
       CASE WHEN ISNULL(a.salestype,'') = '' THEN 'B制造_其他' ELSE a.salestype END AS salestype ,
       CASE WHEN ISNULL(a.selltype,'') = '' THEN 'B制造_其他' ELSE a.selltype END AS selltype ,
       a.set_date,a.get_date,a.depot_id,b.nums,a.comment,a.cr_name,a.cr_date,
       a.chk_name,a.chk_date,a.sure_name,a.sure_date,a.supplier_id,t3.style_id,t3.color_id,t3.size_id,t3.oldclothing,t3.clothingid,t3.rptsize_id
FROM dbo.u_make AS a (NOLOCK)
INNER JOIN #supp AS t1 ON a.supplier_id=t1.id
INNER JOIN #getdpt AS t2 ON a.depot_id=t2.id 
LEFT JOIN dbo.u_makesub AS b (NOLOCK) ON b.code = a.id
INNER JOIN #temp_clothing AS t3 ON b.clothing_id = t3.clothing_id 
WHERE 1 = 1 {0}", BuilderSql));
            }
            // Like the two INSERTs above, this one fills only header fields, item keys and nums.
            if (p.Get("filter_plansked").ToBool())
            {
                BuilderBase.AppendLine(string.Format(@"
INSERT INTO #temp_main(orderby,formtype,dtype,code,bill,cz_code,salestype,selltype,set_date,get_date,depot_id,nums,comment,cr_name,cr_date,
                       chk_name,chk_date,sure_name,sure_date,supplier_id,style_id,color_id,size_id,oldclothing,clothingid,rptsize_id)
SELECT 3 AS orderby,1 AS formtype,'C商品裁床单' AS dtype,a.code,a.bill,a.cz_code, 
       CASE WHEN ISNULL(a.salestype,'') = '' THEN 'C裁床_其他' ELSE a.salestype END AS salestype ,
       CASE WHEN ISNULL(a.selltype,'') = '' THEN 'C裁床_其他' ELSE a.selltype END AS selltype ,
       a.set_date,a.get_date,a.depot_id,b.nums,a.comment,a.cr_name,a.cr_date,
       a.chk_name,a.chk_date,a.sure_name,a.sure_date,a.supplier_id,t3.style_id,t3.color_id,t3.size_id,t3.oldclothing,t3.clothingid,t3.rptsize_id
FROM dbo.u_plansked AS a (NOLOCK)
INNER JOIN #supp AS t1 ON a.supplier_id=t1.id
INNER JOIN #getdpt AS t2 ON a.depot_id=t2.id 
LEFT JOIN dbo.u_planskedsub AS b (NOLOCK) ON b.code = a.id
INNER JOIN #temp_clothing AS t3 ON b.clothing_id = t3.clothing_id 
WHERE 1 = 1 {0}", BuilderSql));
            }
            if (p.Get("filter_indepotplan").ToBool())
            {
                BuilderBase.AppendLine(string.Format(@"
INSERT INTO #temp_main(orderby,formtype,dtype,code,bill,cz_code,salestype,selltype,set_date,get_date,depot_id,nums,comment,cr_name,cr_date,
                       chk_name,chk_date,sure_name,sure_date,supplier_id,style_id,color_id,size_id,oldclothing,clothingid,rptsize_id)
SELECT 4 AS orderby,1 AS formtype,'D入库通知单' AS dtype,a.code,a.bill,a.cz_code,
       CASE WHEN ISNULL(a.salestype,'') = '' THEN 'D入库通知_其他' ELSE a.salestype END AS salestype ,
       CASE WHEN ISNULL(a.selltype,'') = '' THEN 'D入库通知_其他' ELSE a.selltype END AS selltype ,
       a.set_date,a.get_date,a.depot_id,b.nums,a.comment,a.cr_name,a.cr_date,
       a.chk_name,a.chk_date,a.sure_name,a.sure_date,a.supplier_id,t3.style_id,t3.color_id,t3.size_id,t3.oldclothing,t3.clothingid,t3.rptsize_id
FROM dbo.u_indepotplan AS a (NOLOCK)
INNER JOIN #supp AS t1 ON a.supplier_id=t1.id
INNER JOIN #getdpt AS t2 ON a.depot_id=t2.id 
LEFT JOIN dbo.u_indepotplansub AS b (NOLOCK) ON b.code = a.id
INNER JOIN #temp_clothing AS t3 ON b.clothing_id = t3.clothing_id 
WHERE 1 = 1 {0}", BuilderSql));
            }
            // Inbound documents fill the rk_ columns from the line's own prices, and also fill the
            // jrk_ net columns with the same positive values. For a line of 5 pieces at j_cost 20,
            // rk_jcsums and jrk_jcsums are both 100.
            if (p.Get("filter_indepot").ToBool())
            {
                BuilderBase.AppendLine(string.Format(@"
INSERT INTO #temp_main(orderby,formtype,dtype,code,bill,cz_code,salestype,selltype,set_date,get_date,depot_id,nums,comment,cr_name,cr_date,
                       chk_name,chk_date,sure_name,sure_date,supplier_id,style_id,color_id,size_id,oldclothing,clothingid,rptsize_id,
                       rk_j_cost,rk_j_price,rk_x_price,rk_discount,rk_s_price,rk_nums,rk_jcsums,rk_jpsums,rk_xpsums,rk_spsums,
                       jrk_nums,jrk_jcsums,jrk_jpsums,jrk_xpsums,jrk_spsums)
SELECT 5 AS orderby,1 AS formtype,'E商品入库单' AS dtype,a.code,a.bill,a.cz_code,
       CASE WHEN ISNULL(a.salestype,'') = '' THEN 'E入库_其他' ELSE a.salestype END AS salestype ,
       CASE WHEN ISNULL(a.selltype,'') = '' THEN 'E入库_其他' ELSE a.selltype END AS selltype ,
       a.set_date,a.get_date,a.depot_id,b.nums,a.comment,a.cr_name,a.cr_date,
       a.chk_name,a.chk_date,a.sure_name,a.sure_date,a.supplier_id,t3.style_id,t3.color_id,t3.size_id,t3.oldclothing,t3.clothingid,t3.rptsize_id,
       b.j_cost,b.j_price,b.x_price,b.discount,b.s_price,b.nums,
       b.nums * b.j_cost AS rk_jcsums,
       b.nums * b.j_price AS rk_jpsums,
       b.nums * b.x_price AS rk_xpsums,
       b.nums * b.s_price AS rk_spsums,
       b.nums AS jrk_nums,
       b.nums * b.j_cost AS jrk_jcsums,
       b.nums * b.j_price AS jrk_jpsums,
       b.nums * b.x_price AS jrk_xpsums,
       b.nums * b.s_price AS jrk_spsums
FROM dbo.u_indepot AS a (NOLOCK)
INNER JOIN #supp AS t1 ON a.supplier_id=t1.id
INNER JOIN #getdpt AS t2 ON a.depot_id=t2.id 
LEFT JOIN dbo.u_indepotsub AS b (NOLOCK) ON b.code = a.id
INNER JOIN #temp_clothing AS t3 ON b.clothing_id = t3.clothing_id 
WHERE 1 = 1 {0}", BuilderSql));
            }
            if (p.Get("filter_outdepotplan").ToBool())
            {
                BuilderBase.AppendLine(string.Format(@"
INSERT INTO #temp_main(orderby,formtype,dtype,code,bill,cz_code,salestype,selltype,set_date,get_date,depot_id,nums,comment,cr_name,cr_date,
                       chk_name,chk_date,sure_name,sure_date,supplier_id,style_id,color_id,size_id,oldclothing,clothingid,rptsize_id)
SELECT 6 AS orderby,1 AS formtype,'F次品通知单' AS dtype,a.code,a.bill,a.cz_code,
       CASE WHEN ISNULL(a.salestype,'') = '' THEN 'F次品通知_其他' ELSE a.salestype END AS salestype ,
       CASE WHEN ISNULL(a.selltype,'') = '' THEN 'F次品通知_其他' ELSE a.selltype END AS selltype ,
       a.set_date,a.get_date,a.depot_id,b.nums,a.comment,a.cr_name,a.cr_date,
       a.chk_name,a.chk_date,a.sure_name,a.sure_date,a.supplier_id,t3.style_id,t3.color_id,t3.size_id,t3.oldclothing,t3.clothingid,t3.rptsize_id
FROM dbo.u_outdepotplan AS a (NOLOCK)
INNER JOIN #supp AS t1 ON a.supplier_id=t1.id
INNER JOIN #getdpt AS t2 ON a.depot_id=t2.id 
LEFT JOIN dbo.u_outdepotplansub AS b (NOLOCK) ON b.code = a.id
INNER JOIN #temp_clothing AS t3 ON b.clothing_id = t3.clothing_id 
WHERE 1 = 1 {0}", BuilderSql));
            }
            // Outdepot documents fill the tc_ columns with positive amounts but write the jrk_ net
            // columns negated, so summing jrk_ over both types gives net receipts. A line of 3
            // pieces at j_cost 20 gives tc_jcsums 60, jrk_nums -3 and jrk_jcsums -60. Added to the
            // inbound line above, jrk_nums totals 2 and jrk_jcsums totals 40.
            if (p.Get("filter_outdepot").ToBool())
            {
                BuilderBase.AppendLine(string.Format(@"
INSERT INTO #temp_main(orderby,formtype,dtype,code,bill,cz_code,salestype,selltype,set_date,get_date,depot_id,nums,comment,cr_name,cr_date,
                       chk_name,chk_date,sure_name,sure_date,supplier_id,style_id,color_id,size_id,oldclothing,clothingid,rptsize_id,
                       tc_j_cost,tc_j_price,tc_x_price,tc_discount,tc_s_price,tc_nums,tc_jcsums,tc_jpsums,tc_xpsums,tc_spsums,
                       jrk_nums,jrk_jcsums,jrk_jpsums,jrk_xpsums,jrk_spsums)
SELECT 7 AS orderby,1 AS formtype,'G次品退厂单' AS dtype,a.code,a.bill,a.cz_code,
       CASE WHEN ISNULL(a.salestype,'') = '' THEN 'G退厂_其他' ELSE a.salestype END AS salestype ,
       CASE WHEN ISNULL(a.selltype,'') = '' THEN 'G退厂_其他' ELSE a.selltype END AS selltype ,
       a.set_date,a.get_date,a.depot_id,b.nums,a.comment,a.cr_name,a.cr_date,
       a.chk_name,a.chk_date,a.sure_name,a.sure_date,a.supplier_id,t3.style_id,t3.color_id,t3.size_id,t3.oldclothing,t3.clothingid,t3.rptsize_id,
       b.j_cost,b.j_price,b.x_price,b.discount,b.s_price,b.nums,
       b.nums * b.j_cost AS tc_jcsums,
       b.nums * b.j_price AS tc_jpsums,
       b.nums * b.x_price AS tc_xpsums,
       b.nums * b.s_price AS tc_spsums,
       -1 * b.nums AS jrk_nums,
       -1 * b.nums * b.j_cost AS jrk_jcsums,
       -1 * b.nums * b.j_price AS jrk_jpsums,
       -1 * b.nums * b.x_price AS jrk_xpsums,
       -1 * b.nums * b.s_price AS jrk_spsums
FROM dbo.u_outdepot AS a (NOLOCK)
INNER JOIN #supp AS t1 ON a.supplier_id=t1.id
INNER JOIN #getdpt AS t2 ON a.depot_id=t2.id 
LEFT JOIN dbo.u_outdepotsub AS b (NOLOCK) ON b.code = a.id
INNER JOIN #temp_clothing AS t3 ON b.clothing_id = t3.clothing_id
WHERE  1 = 1 {0}", BuilderSql));
            }

            // The table name is spliced into the SQL text, not passed as a parameter. So every
            // character except word characters, #, dot and square brackets is removed; for example
            // "#rpt 1;x" becomes "#rpt1x". A null name stays null.
            var safeTable = data_table == null ? null : Regex.Replace(data_table, @"[^\w#.\[\]]", "");

            // SELECT INTO creates the target table from these columns, so that table must not
            // already exist. Dates are cut to the first ten characters of style 126, giving
            // yyyy-mm-dd text. The sty_ columns multiply rk_nums or tc_nums by the style's own
            // prices from b_style, not the line prices. They are NULL on rows from other document
            // types, because those quantities are NULL there. date_year and date_month come from
            // sure_date and are NULL wherever it is NULL. The LEFT JOINs keep a row even when a
            // lookup record is missing.
            BuilderBase.AppendLine($@"
SELECT a.orderby,a.formtype,a.dtype,a.style_id,a.depot_id,a.code,a.bill,a.cz_code,ISNULL(a.salestype, '') AS salestype,ISNULL(a.selltype, '') AS selltype,
       CONVERT(VARCHAR(10),a.set_date,126) AS set_date,
       CONVERT(VARCHAR(10),a.get_date,126) AS get_date,a.comment AS bill_commment,a.rptsize_id,a.oldclothing,a.clothingid,b.styleid,a.nums,
       --入库
       a.rk_j_cost,a.rk_j_price,a.rk_x_price,a.rk_discount,a.rk_s_price,rk_nums,
       a.rk_jcsums,a.rk_jpsums,a.rk_xpsums,a.rk_spsums,
       a.rk_nums * b.h_cost as sty_rk_hpsums,a.rk_nums * b.j_cost AS sty_rk_jcsums,a.rk_nums * b.j_price AS sty_rk_jpsums,a.rk_nums * b.x_price AS sty_rk_xpsums,
       --退厂
       a.tc_j_cost,a.tc_j_price,a.tc_x_price,a.tc_discount,a.tc_s_price,tc_nums,
       a.tc_jcsums,a.tc_jpsums,a.tc_xpsums,a.tc_spsums,
       a.tc_nums * b.h_cost as sty_tc_hpsums,a.tc_nums * b.j_cost AS sty_tc_jcsums,a.tc_nums * b.j_price AS sty_tc_jpsums,a.tc_nums * b.x_price AS sty_tc_xpsums,
       --净入库
       a.jrk_nums,a.jrk_jcsums,a.jrk_jpsums,a.jrk_xpsums,a.jrk_spsums,
       CONVERT(VARCHAR(10),a.cr_date,126) AS cr_date,a.cr_name,
       CONVERT(VARCHAR(10),a.chk_date,126) AS chk_date,a.chk_name,
       CONVERT(VARCHAR(10),a.sure_date,126) AS sure_date,a.sure_name,
        YEAR(a.sure_date) AS date_year,
        MONTH(a.sure_date) AS date_month,
       b.s_name AS style_name,b.helpid AS style_help,
       c.colorid,c.colorname AS color_name,c.showorder AS color_showorder,
       d.sizeid,d.sizename,d.showorder AS size_showorder,
       e.depotid,e.s_name AS depot_name,
       f.supplierid,f.s_name AS supplier_name
INTO {safeTable}
FROM #temp_main AS a
LEFT JOIN dbo.b_style AS b (NOLOCK) ON a.style_id = b.id
LEFT JOIN dbo.b_color AS c (NOLOCK) ON a.color_id = c.id
LEFT JOIN dbo.b_size AS d (NOLOCK) ON a.size_id = d.id
LEFT JOIN dbo.b_depot AS e (NOLOCK) ON a.depot_id = e.id
LEFT JOIN dbo.b_supplier AS f (NOLOCK) ON a.supplier_id = f.id");

            // Runs the whole batch once. The anonymous object's property names match the
            // @filter_begdate and @filter_enddate placeholders, and it carries the text values
            // from p whether or not a date condition was added.
            BuilderBase.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
        }
    }
}
