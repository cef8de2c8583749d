/*
 * Builds two report data sets about box (u_tmbox) lines by generating SQL Server batches through
 * SqlBuilderEntity and running them, with the rows written by SELECT INTO into a table the caller
 * names. Each method first calls the builder's AddPower methods, then appends its SQL text and
 * filter conditions chosen from string values in CloudParamEntity. It then executes with the begin
 * and end dates bound as @filter_begdate and @filter_enddate. The first method links each box
 * directly to a u_sell record. The second stages data through #cloth, #temp1, #temp_main and
 * #temp_summery so that each box can be linked to one of thirteen document kinds chosen by its
 * dtype. Neither method returns anything; the report rows end up only in the table named by
 * data_table.
 */
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// Holds no fields; each method builds its own SqlBuilderEntity from the DbFactory it is given,
    /// so the two methods share no state and need no call order.
    /// </summary>
    public class DATmboxReport
    {
        /// <summary>
        /// Fills data_table with one row per box line, limited to boxes whose depot id is in #dpt
        /// and whose clothing's style id is in #sty. Each row carries depot, style, colour, size,
        /// creator, checker and confirmer columns, and quantities priced at the style's j_price and
        /// x_price. Unless filter_all_form is "True", rows are also limited by the state and dates
        /// of the linked u_sell record.
        /// </summary>
        public void Insertdata_table(DbFactory db,string data_table, CloudParamEntity p)
        {
            // The conditions added further down go through sb.Sql after the main SELECT has been
            // appended, so they extend that SELECT's WHERE 1=1 clause; appending them before the
            // SELECT would break the statement.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // The query inner-joins #dpt on the box depot and #sty on the style id, and this
            // method never creates either table. These calls are therefore made before any SQL
            // text is added, so both tables exist when the batch runs.
            sb.AddPowerDepot(p);
            sb.AddPowerStyle(p);
            // Because of the INNER JOIN to u_sell on cz_id, boxes with no matching u_sell row are
            // dropped. Because #sty is inner-joined on c.style_id, lines with no clothing or style
            // also drop, even though b and c are left joins. Dates are converted with style 126
            // into 10-character yyyy-mm-dd text. data_table is spliced in as the SELECT INTO
            // target, which creates the table, so it must not already exist. WHERE 1=1 lets every
            // later condition start with AND.
            sb.AppendLine(@"
        IF OBJECT_ID('tempdb..#temp')<>0 drop table #temp;
        SELECT  c.style_id ,
        a.depot_id ,
        a.code ,
        a.bill ,
        a.sellbox ,
        a.dtype,
        g.depotid ,
        g.s_name AS depot_name ,
        --b.j_cost ,
        --b.j_price ,
        --b.x_price ,
        --b.discount ,
        --CAST(b.discount AS decimal(18,2)) two_discount,
        --b.s_price ,
        b.nums ,
        --b.nums * b.j_cost AS jcsums ,
        --b.nums * b.j_price AS jpsums ,
        --b.nums * b.x_price AS xpsums ,
        --b.nums * b.s_price AS spsums ,
        c.clothingid ,
        d.styleid ,
        d.s_name AS style_name ,
        d.helpid AS style_help ,
        --b.nums * d.j_cost AS st_jcsums ,
        b.nums * d.j_price AS st_jpsums ,
        b.nums * d.x_price AS st_xpsums ,
        a.comment AS bill_commment ,
        e.colorid ,
        e.colorname ,
        e.showorder AS color_showorder ,
        f.sizeid ,
        f.sizename ,
        f.showorder AS size_showorder ,
        a.cr_name ,
        CONVERT(VARCHAR(10), a.cr_date, 126) AS cr_date ,
        a.chk_name ,
        CONVERT(VARCHAR(10), a.chk_date, 126) AS chk_date ,
        a.sure_name ,
        CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date,
        --d.h_cost as style_h_cost,
        --d.h_cost*b.nums as st_hcsums,
        c.rptsize_id,
        --收货字段列表
        g.st_area as getdepotst_area,
        g.st_level as getdepotst_level,
        g.st_depotclassify as getst_depotclassify,
        g.st_depotarea as getst_depotarea,
        g.st_commissioner as getst_commissioner,
        mch.st_mchclassfy AS getst_mchclassfy,
        mch.st_mcharea AS getst_mcharea,
        mch.st_mchcommissioner AS getst_mchcommissioner,
        d.comment AS style_comment,
        g.st_sup_area
INTO " + data_table + @"
FROM    dbo.u_tmbox ( NOLOCK ) a
        LEFT JOIN dbo.u_tmboxsub ( NOLOCK ) b ON b.code = a.id
		INNER JOIN dbo.u_sell (NOLOCK) sell ON a.cz_id = sell.id
        INNER JOIN #dpt ( NOLOCK ) t2 ON a.depot_id=t2.id
        LEFT JOIN dbo.b_clothing ( NOLOCK ) c ON c.id = b.clothing_id
        INNER JOIN #sty ( NOLOCK ) t3 on c.style_id = t3.id
        LEFT JOIN dbo.b_style ( NOLOCK ) d ON d.id = c.style_id
        LEFT JOIN dbo.b_color ( NOLOCK ) e ON e.id = c.color_id
        LEFT JOIN dbo.b_size ( NOLOCK ) f ON f.id = c.size_id
        LEFT JOIN dbo.b_depot ( NOLOCK ) g ON g.id = a.depot_id
        LEFT JOIN dbo.b_merchant ( NOLOCK ) mch ON mch.id = g.merchant_id
--select * INTO " + data_table + @" from #temp

WHERE 1=1");
            // This is an exact, case-sensitive comparison, so "true" or an empty value still turns
            // the date filter on. In this method the date filter exists only inside this branch,
            // unlike in Insertdata_table1.
            if (p.Get("filter_all_form").Value != "True")
            {
                // filter_datetype chooses which u_sell date is tested, using BETWEEN, which
                // includes both ends. Any value other than "0", "1" or "2" adds no condition, so
                // all dates pass.
                if (p.Get("filter_datetype").Value == "0")
                {
                    // "0" also requires sell.sure to be positive, so records with sure at zero are
                    // dropped whatever their sure_date.
                    sb.Sql.AppendLine("AND sell.sure > 0 AND sell.sure_date between @filter_begdate and @filter_enddate");
                }
                if (p.Get("filter_datetype").Value == "1")
                {
                    // "1" pairs the chk_date range with chk_sure > 0, so records with chk_sure at
                    // zero are dropped even when chk_date falls in range.
                    sb.Sql.AppendLine("AND sell.chk_sure > 0 AND sell.chk_date between @filter_begdate and @filter_enddate");
                }
                if (p.Get("filter_datetype").Value == "2")
                {
                    // "2" tests only cr_date and puts no condition on sure or chk_sure, so records
                    // in any state qualify.
                    sb.Sql.AppendLine("AND sell.cr_date between @filter_begdate and @filter_enddate");
                }
            }
            // This filter is independent of filter_all_form. isnull turns a NULL nums from the
            // left-joined line into 0, so those rows are dropped too.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                // Without this option, rows with zero or NULL nums stay in, and their st_jpsums
                // and st_xpsums come out as 0 or NULL.
                sb.Sql.AppendLine("AND isnull(b.nums,0)!=0");
            }
            // The property names must match the @filter_begdate and @filter_enddate placeholders.
            // Both are bound even when no date condition was added, and the values are passed as
            // read from p, with no conversion here.
            sb.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }

        /// <summary>
        /// Fills data_table with box lines that have non-zero quantities. Each line is linked
        /// through cz_id to the document its dtype names, from 0 to 12, and carries that document's
        /// state, dates, comments and express details. It also gets style prices and sending-side
        /// and receiving-side depot or supplier attributes. Work runs in stages: clothing scope,
        /// box lines, one insert per dtype, then enrichment and the final SELECT INTO.
        /// </summary>
        public void Insertdata_table1( DbFactory db, string data_table, CloudParamEntity p)
        {
            // The whole batch, including every temp table and the final SELECT INTO, runs as the
            // single command built here.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // The batch joins #supp, #setdpt, #getdpt and #sty without creating them, so these
            // calls come first, ahead of any SQL text. #supp limits the supplier for dtype 1 and
            // 2, which store supplier_id in setdepot_id.
            sb.AddPowerSupplier(p);
            // #setdpt limits the sending side: setdepot_id for most kinds and depot_id for dtype
            // 12. Dtype 1 and 2 use #supp instead.
            sb.AddPowerSetdpt(p);
            // #getdpt is matched against the box's own depot_id when #temp1 is built, so it
            // applies to every dtype.
            sb.AddPowerGetdpt(p);
            // #sty limits #cloth, and so limits every row of #temp1.
            sb.AddPowerStyle(p);

            // The filter text is built once and spliced into all thirteen INSERTs. Its conditions
            // use alias b, which in each INSERT is the linked document header, so they test that
            // document rather than the box.
            var sqlFilter = new System.Text.StringBuilder();
            // "True" skips only the state conditions. The date condition below still applies,
            // unlike in Insertdata_table.
            if (p.Get("filter_all_form").Value != "True")
            {
                // The else-if chain adds at most one state condition. Values other than "1" to
                // "5", such as an empty value, add none.
                if (p.Get("filter_formtype").Value == "1")
                {
                    sqlFilter.AppendLine("AND b.chk_sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "2")
                {
                    sqlFilter.AppendLine("AND b.sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "3")
                {
                    // Example: "3" keeps documents with chk_sure above zero but sure still zero, a
                    // narrower set than "1" alone.
                    sqlFilter.AppendLine("AND b.chk_sure > 0 AND b.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "4")
                {
                    sqlFilter.AppendLine("AND b.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "5")
                {
                    sqlFilter.AppendLine("AND b.chk_sure = 0 AND b.sure = 0");
                }
            }
            // This check is not gated by filter_all_form. For example, formtype "3" with datetype
            // "1" produces two lines: "AND b.chk_sure > 0 AND b.sure = 0" and "AND b.chk_date
            // BETWEEN @filter_begdate AND @filter_enddate". Both follow "WHERE a.dtype = N" in
            // each INSERT. Values outside "0" to "2" leave dates unfiltered.
            if (p.Get("filter_datetype").Value == "0")
            {
                sqlFilter.AppendLine("AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "1")
            {
                sqlFilter.AppendLine("AND b.chk_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "2")
            {
                sqlFilter.AppendLine("AND b.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }

            // #cloth keeps only clothing whose style is in #sty. #temp1 then holds box lines with
            // non-zero nums whose box depot is in #getdpt and whose clothing is in #cloth; its
            // inner joins drop boxes that have no lines. It keeps cz_id and dtype for the per-kind
            // linking below. cr_date becomes 10-character text here and is converted back to
            // DATETIME on insert into #temp_main, so its time part is lost.
            sb.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#cloth')<>0 DROP TABLE #cloth;
SELECT a.id AS clothing_id,a.oldclothing,a.clothingid,a.style_id,a.color_id,a.size_id
INTO #cloth
FROM dbo.b_clothing AS a (NOLOCK)
INNER JOIN #sty AS b ON a.style_id = b.id

IF OBJECT_ID('tempdb..#temp1')<>0 drop table #temp1;
SELECT a.depot_id, a.code, a.bill, a.sellbox, a.dtype, a.cz_id,
       a.comment AS bill_commment, a.cr_name,
       CONVERT(VARCHAR(10), a.cr_date, 126) AS cr_date,t2.oldclothing,t2.clothingid,t2.style_id, t2.color_id, t2.size_id, b.nums
INTO #temp1
FROM dbo.u_tmbox AS a (NOLOCK)
INNER JOIN dbo.u_tmboxsub AS b (NOLOCK) ON a.id = b.code
INNER JOIN #getdpt AS t1 ON a.depot_id = t1.id
INNER JOIN #cloth AS t2 ON b.clothing_id = t2.clothing_id
WHERE ISNULL(b.nums,0) != 0");
            // The explicit schema gives all thirteen INSERTs, which read different source tables,
            // the same column types. setdepot_id holds supplier ids for dtype 1 and 2 and the
            // depot id for dtype 12. exp_set_name and exp_set_date are filled only for dtype 0, 3,
            // 4, 5, 6 and 10, and stay NULL otherwise.
            sb.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_main')<>0 drop table #temp_main;
CREATE TABLE #temp_main
(
  code VARCHAR(50) ,
  bill VARCHAR(50) ,
  sellbox INT ,
  dtype INT ,
  cz_id BIGINT ,
  bill_commment VARCHAR(500) ,
  style_comment VARCHAR(500) ,
  cr_name VARCHAR(100) ,
  cr_date DATETIME ,
  oldclothing VARCHAR(100) ,
  clothingid VARCHAR(100) ,
  style_id BIGINT ,
  color_id BIGINT ,
  size_id BIGINT ,
  nums INT ,
  sure INT ,
  sure_date DATETIME ,
  sure_name VARCHAR(100) ,
  chk_sure INT ,
  chk_date DATETIME ,
  chk_name VARCHAR(100) ,
  m_type VARCHAR(50) ,
  type_code VARCHAR(50) ,
  type_bill VARCHAR(50) ,
  type_comment VARCHAR(500) ,
  setdepot_id BIGINT ,
  depot_id BIGINT,
  exp_set_name varchar(50),
  exp_set_date DATETIME
);");
            // string.Format fills {0} with the filter text, so any brace added to these SQL
            // strings must be doubled. Dtype 0 links to u_sell. The style-comment subquery groups
            // by code and style_id and takes MAX(comment), so that join adds at most one row per
            // line. A document with several u_express rows produces one row per express row.
            sb.AppendLine(string.Format(@"
INSERT  INTO #temp_main ( code, bill, sellbox, dtype, cz_id, bill_commment,
                      cr_name, cr_date, oldclothing ,clothingid, style_id, color_id, size_id, nums, sure, sure_date,sure_name,
                      chk_sure, chk_date,chk_name, m_type, type_code, type_bill, setdepot_id, depot_id, style_comment,type_comment,exp_set_name,exp_set_date )
SELECT a.code, a.bill, a.sellbox, a.dtype, a.cz_id, a.bill_commment,
                      a.cr_name, a.cr_date, a.oldclothing, a.clothingid, a.style_id, a.color_id, a.size_id, a.nums, b.sure, b.sure_date, b.sure_name,
                      b.chk_sure, b.chk_date, b.chk_name, '商品发货' AS m_type, b.code AS type_code,b.bill AS type_bill, b.setdepot_id, 
                      b.depot_id, i.comment AS style_comment,b.comment AS type_comment, c.set_name as exp_set_name,c.set_date as exp_set_date
FROM #temp1 AS a
INNER JOIN dbo.u_sell AS b (NOLOCK) ON a.cz_id = b.id
LEFT JOIN dbo.u_express AS c ON b.id = c.cz_id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
LEFT JOIN (
    SELECT k1.code,k1.style_id,MAX(comment) AS comment 
    FROM dbo.u_sellstyle AS k1 (NOLOCK) 
    GROUP BY k1.code,k1.style_id
) AS i ON i.code = b.id AND i.style_id = a.style_id
WHERE a.dtype = 0 {0};", sqlFilter));
            // Dtype 1 stores the u_indepot supplier_id in setdepot_id and checks it against #supp
            // rather than #setdpt. There is no express join here.
            sb.AppendLine(string.Format(@"
INSERT  INTO #temp_main ( code, bill, sellbox, dtype, cz_id, bill_commment,
                      cr_name, cr_date, oldclothing ,clothingid, style_id, color_id, size_id, nums, sure, sure_date,sure_name,
                      chk_sure, chk_date,chk_name, m_type, type_code, type_bill, setdepot_id, depot_id, style_comment,type_comment )
SELECT a.code, a.bill, a.sellbox, a.dtype, a.cz_id, a.bill_commment,
                      a.cr_name, a.cr_date, a.oldclothing, a.clothingid, a.style_id, a.color_id, a.size_id, a.nums, b.sure, b.sure_date, b.sure_name,
                      b.chk_sure, b.chk_date, b.chk_name, '商品入库' AS m_type, b.code AS type_code,b.bill AS type_bill, b.supplier_id, 
                      b.depot_id, i.comment AS style_comment,b.comment AS type_comment
FROM #temp1 AS a
INNER JOIN dbo.u_indepot AS b (NOLOCK) ON a.cz_id = b.id
INNER JOIN #supp AS t1 ON b.supplier_id = t1.id
LEFT JOIN dbo.u_indepotstyle AS i (NOLOCK) ON i.code = b.id and i.style_id = a.style_id
WHERE a.dtype = 1 {0};", sqlFilter));
            // Dtype 2 follows the dtype 1 pattern, using u_outdepot and u_outdepotstyle.
            sb.AppendLine(string.Format(@"
INSERT  INTO #temp_main ( code, bill, sellbox, dtype, cz_id, bill_commment,
                      cr_name, cr_date, oldclothing ,clothingid, style_id, color_id, size_id, nums, sure, sure_date,sure_name,
                      chk_sure, chk_date,chk_name, m_type, type_code, type_bill, setdepot_id, depot_id, style_comment,type_comment )
SELECT a.code, a.bill, a.sellbox, a.dtype, a.cz_id, a.bill_commment,
                      a.cr_name, a.cr_date, a.oldclothing, a.clothingid, a.style_id, a.color_id, a.size_id, a.nums, b.sure, b.sure_date, b.sure_name,
                      b.chk_sure, b.chk_date, b.chk_name, '商品退厂' AS m_type, b.code AS type_code,b.bill AS type_bill, b.supplier_id, 
                      b.depot_id, i.comment AS style_comment,b.comment AS type_comment
FROM #temp1 AS a
INNER JOIN dbo.u_outdepot AS b (NOLOCK) ON a.cz_id = b.id
INNER JOIN #supp AS t1 ON b.supplier_id = t1.id
LEFT JOIN dbo.u_outdepotstyle AS i (NOLOCK) ON i.code = b.id and i.style_id = a.style_id
WHERE a.dtype = 2 {0};", sqlFilter));
            // Dtype 3 and dtype 4 both read u_move with identical joins and filters, and differ
            // only in the dtype they accept and the m_type label they write.
            sb.AppendLine(string.Format(@"
INSERT  INTO #temp_main ( code, bill, sellbox, dtype, cz_id, bill_commment,
                      cr_name, cr_date, oldclothing ,clothingid, style_id, color_id, size_id, nums, sure, sure_date,sure_name,
                      chk_sure, chk_date,chk_name, m_type, type_code, type_bill, setdepot_id, depot_id, style_comment,type_comment,exp_set_name,exp_set_date )
SELECT a.code, a.bill, a.sellbox, a.dtype, a.cz_id, a.bill_commment,
                      a.cr_name, a.cr_date, a.oldclothing, a.clothingid, a.style_id, a.color_id, a.size_id, a.nums, b.sure, b.sure_date, b.sure_name,
                      b.chk_sure, b.chk_date, b.chk_name, '仓店调拨发货' AS m_type, b.code AS type_code,b.bill AS type_bill, b.setdepot_id, 
                      b.depot_id, i.comment AS style_comment,b.comment AS type_comment, c.set_name as exp_set_name,c.set_date as exp_set_date
FROM #temp1 AS a
INNER JOIN dbo.u_move AS b (NOLOCK) ON a.cz_id = b.id
LEFT JOIN dbo.u_express AS c ON b.id = c.cz_id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
LEFT JOIN dbo.u_movestyle AS i (NOLOCK) ON i.code = b.id and i.style_id = a.style_id
WHERE a.dtype = 3 {0};", sqlFilter));
            sb.AppendLine(string.Format(@"
INSERT  INTO #temp_main ( code, bill, sellbox, dtype, cz_id, bill_commment,
                      cr_name, cr_date, oldclothing ,clothingid, style_id, color_id, size_id, nums, sure, sure_date,sure_name,
                      chk_sure, chk_date,chk_name, m_type, type_code, type_bill, setdepot_id, depot_id, style_comment,type_comment,exp_set_name,exp_set_date )
SELECT a.code, a.bill, a.sellbox, a.dtype, a.cz_id, a.bill_commment,
                      a.cr_name, a.cr_date, a.oldclothing, a.clothingid, a.style_id, a.color_id, a.size_id, a.nums, b.sure, b.sure_date, b.sure_name,
                      b.chk_sure, b.chk_date, b.chk_name, '仓店调拨收货' AS m_type, b.code AS type_code,b.bill AS type_bill, b.setdepot_id, 
                      b.depot_id, i.comment AS style_comment,b.comment AS type_comment, c.set_name as exp_set_name,c.set_date as exp_set_date
FROM #temp1 AS a
INNER JOIN dbo.u_move AS b (NOLOCK) ON a.cz_id = b.id
LEFT JOIN dbo.u_express AS c ON b.id = c.cz_id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
LEFT JOIN dbo.u_movestyle AS i (NOLOCK) ON i.code = b.id and i.style_id = a.style_id
WHERE a.dtype = 4 {0};", sqlFilter));
            // Dtype 5 and dtype 6 both read u_msell in the same way, separated only by dtype and
            // label.
            sb.AppendLine(string.Format(@"
INSERT  INTO #temp_main ( code, bill, sellbox, dtype, cz_id, bill_commment,
                      cr_name, cr_date, oldclothing ,clothingid, style_id, color_id, size_id, nums, sure, sure_date,sure_name,
                      chk_sure, chk_date,chk_name, m_type, type_code, type_bill, setdepot_id, depot_id, style_comment,type_comment,exp_set_name,exp_set_date  )
SELECT a.code, a.bill, a.sellbox, a.dtype, a.cz_id, a.bill_commment,
                      a.cr_name, a.cr_date, a.oldclothing, a.clothingid, a.style_id, a.color_id, a.size_id, a.nums, b.sure, b.sure_date, b.sure_name,
                      b.chk_sure, b.chk_date, b.chk_name, '跨区调拨发货' AS m_type, b.code AS type_code,b.bill AS type_bill, b.setdepot_id, 
                      b.depot_id, i.comment AS style_comment,b.comment AS type_comment, c.set_name as exp_set_name,c.set_date as exp_set_date
FROM #temp1 AS a
INNER JOIN dbo.u_msell AS b (NOLOCK) ON a.cz_id = b.id
LEFT JOIN dbo.u_express AS c ON b.id = c.cz_id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
LEFT JOIN dbo.u_msellstyle AS i (NOLOCK) ON i.code = b.id and i.style_id = a.style_id
WHERE a.dtype = 5 {0};", sqlFilter));
            sb.AppendLine(string.Format(@"
INSERT  INTO #temp_main ( code, bill, sellbox, dtype, cz_id, bill_commment,
                      cr_name, cr_date, oldclothing ,clothingid, style_id, color_id, size_id, nums, sure, sure_date,sure_name,
                      chk_sure, chk_date,chk_name, m_type, type_code, type_bill, setdepot_id, depot_id, style_comment,type_comment,exp_set_name,exp_set_date  )
SELECT a.code, a.bill, a.sellbox, a.dtype, a.cz_id, a.bill_commment,
                      a.cr_name, a.cr_date, a.oldclothing, a.clothingid, a.style_id, a.color_id, a.size_id, a.nums, b.sure, b.sure_date, b.sure_name,
                      b.chk_sure, b.chk_date, b.chk_name, '跨区调拨收货' AS m_type, b.code AS type_code,b.bill AS type_bill, b.setdepot_id, 
                      b.depot_id, i.comment AS style_comment,b.comment AS type_comment, c.set_name as exp_set_name,c.set_date as exp_set_date
FROM #temp1 AS a
INNER JOIN dbo.u_msell AS b (NOLOCK) ON a.cz_id = b.id
LEFT JOIN dbo.u_express AS c ON b.id = c.cz_id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
LEFT JOIN dbo.u_msellstyle AS i (NOLOCK) ON i.code = b.id and i.style_id = a.style_id
WHERE a.dtype = 6 {0};", sqlFilter));
            // Dtype 7 reads u_outindentset with no express join, so the exp_set columns stay NULL.
            sb.AppendLine(string.Format(@"
INSERT  INTO #temp_main ( code, bill, sellbox, dtype, cz_id, bill_commment,
                      cr_name, cr_date, oldclothing ,clothingid, style_id, color_id, size_id, nums, sure, sure_date,sure_name,
                      chk_sure, chk_date,chk_name, m_type, type_code, type_bill, setdepot_id, depot_id, style_comment,type_comment )
SELECT a.code, a.bill, a.sellbox, a.dtype, a.cz_id, a.bill_commment,
                      a.cr_name, a.cr_date, a.oldclothing, a.clothingid, a.style_id, a.color_id, a.size_id, a.nums, b.sure, b.sure_date, b.sure_name,
                      b.chk_sure, b.chk_date, b.chk_name, '退货发货' AS m_type, b.code AS type_code,b.bill AS type_bill, b.setdepot_id, 
                      b.depot_id, i.comment AS style_comment,b.comment AS type_comment
FROM #temp1 AS a
INNER JOIN dbo.u_outindentset AS b (NOLOCK) ON a.cz_id = b.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
LEFT JOIN dbo.u_outindentsetstyle AS i (NOLOCK) ON i.code = b.id and i.style_id = a.style_id
WHERE a.dtype = 7 {0};", sqlFilter));
            // Dtype 8 reads u_outindent with the same joins as dtype 7.
            sb.AppendLine(string.Format(@"
INSERT  INTO #temp_main ( code, bill, sellbox, dtype, cz_id, bill_commment,
                      cr_name, cr_date, oldclothing ,clothingid, style_id, color_id, size_id, nums, sure, sure_date,sure_name,
                      chk_sure, chk_date,chk_name, m_type, type_code, type_bill, setdepot_id, depot_id, style_comment,type_comment )
SELECT a.code, a.bill, a.sellbox, a.dtype, a.cz_id, a.bill_commment,
                      a.cr_name, a.cr_date, a.oldclothing, a.clothingid, a.style_id, a.color_id, a.size_id, a.nums, b.sure, b.sure_date, b.sure_name,
                      b.chk_sure, b.chk_date, b.chk_name, '退货收货单' AS m_type, b.code AS type_code,b.bill AS type_bill, b.setdepot_id, 
                      b.depot_id, i.comment AS style_comment,b.comment AS type_comment
FROM #temp1 AS a
INNER JOIN dbo.u_outindent AS b (NOLOCK) ON a.cz_id = b.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
LEFT JOIN dbo.u_outindentstyle AS i (NOLOCK) ON i.code = b.id and i.style_id = a.style_id
WHERE a.dtype = 8 {0};", sqlFilter));
            // Dtype 9 and dtype 11 both read u_outindentsq, and d_type decides which one matches:
            // 0 for dtype 9, 1 for dtype 11. A dtype 9 box whose header has d_type 1 matches
            // neither INSERT and is dropped.
            sb.AppendLine(string.Format(@"
INSERT  INTO #temp_main ( code, bill, sellbox, dtype, cz_id, bill_commment,
                      cr_name, cr_date, oldclothing ,clothingid, style_id, color_id, size_id, nums, sure, sure_date,sure_name,
                      chk_sure, chk_date,chk_name, m_type, type_code, type_bill, setdepot_id, depot_id, style_comment,type_comment )
SELECT a.code, a.bill, a.sellbox, a.dtype, a.cz_id, a.bill_commment,
                      a.cr_name, a.cr_date, a.oldclothing, a.clothingid, a.style_id, a.color_id, a.size_id, a.nums, b.sure, b.sure_date, b.sure_name,
                      b.chk_sure, b.chk_date, b.chk_name, '正常退货申请' AS m_type, b.code AS type_code,b.bill AS type_bill, b.setdepot_id, 
                      b.depot_id, i.comment AS style_comment,b.comment AS type_comment
FROM #temp1 AS a
INNER JOIN dbo.u_outindentsq AS b (NOLOCK) ON a.cz_id = b.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
LEFT JOIN dbo.u_outindentsqstyle AS i (NOLOCK) ON i.code = b.id and i.style_id = a.style_id
WHERE a.dtype = 9 AND b.d_type = 0 {0};", sqlFilter));
            // Dtype 10 reads u_selljh and has no style table to join, so style_comment is an empty
            // string rather than NULL. Express columns are still filled.
            sb.AppendLine(string.Format(@"
INSERT  INTO #temp_main ( code, bill, sellbox, dtype, cz_id, bill_commment,
                      cr_name, cr_date, oldclothing ,clothingid, style_id, color_id, size_id, nums, sure, sure_date,sure_name,
                      chk_sure, chk_date,chk_name, m_type, type_code, type_bill, setdepot_id, depot_id, style_comment,type_comment,exp_set_name,exp_set_date )
SELECT a.code, a.bill, a.sellbox, a.dtype, a.cz_id, a.bill_commment,
                      a.cr_name, a.cr_date, a.oldclothing, a.clothingid, a.style_id, a.color_id, a.size_id, a.nums, b.sure, b.sure_date, b.sure_name,
                      b.chk_sure, b.chk_date, b.chk_name, '合并捡货单' AS m_type, b.code AS type_code,b.bill AS type_bill, b.setdepot_id, 
                      b.depot_id, '' AS style_comment,b.comment AS type_comment, c.set_name as exp_set_name,c.set_date as exp_set_date
FROM #temp1 AS a
INNER JOIN dbo.u_selljh AS b (NOLOCK) ON a.cz_id = b.id
LEFT JOIN dbo.u_express AS c ON b.id = c.cz_id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
WHERE a.dtype = 10 {0};", sqlFilter));
            sb.AppendLine(string.Format(@"
INSERT  INTO #temp_main ( code, bill, sellbox, dtype, cz_id, bill_commment,
                      cr_name, cr_date, oldclothing ,clothingid, style_id, color_id, size_id, nums, sure, sure_date,sure_name,
                      chk_sure, chk_date,chk_name, m_type, type_code, type_bill, setdepot_id, depot_id, style_comment,type_comment )
SELECT a.code, a.bill, a.sellbox, a.dtype, a.cz_id, a.bill_commment,
                      a.cr_name, a.cr_date, a.oldclothing, a.clothingid, a.style_id, a.color_id, a.size_id, a.nums, b.sure, b.sure_date, b.sure_name,
                      b.chk_sure, b.chk_date, b.chk_name, '特殊退货申请' AS m_type, b.code AS type_code,b.bill AS type_bill, b.setdepot_id, 
                      b.depot_id, i.comment AS style_comment,b.comment AS type_comment
FROM #temp1 AS a
INNER JOIN dbo.u_outindentsq AS b (NOLOCK) ON a.cz_id = b.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
LEFT JOIN dbo.u_outindentsqstyle AS i (NOLOCK) ON i.code = b.id and i.style_id = a.style_id
WHERE a.dtype = 11 AND b.d_type = 1 {0};", sqlFilter));
            // Dtype 12 copies the u_inventory depot_id into both setdepot_id and depot_id and
            // checks #setdpt against it. As a result, the sending and receiving details filled
            // later resolve to the same depot.
            sb.AppendLine(string.Format(@"
INSERT  INTO #temp_main ( code, bill, sellbox, dtype, cz_id, bill_commment,
                      cr_name, cr_date, oldclothing, clothingid, style_id, color_id, size_id, nums, sure, sure_date,sure_name,
                      chk_sure, chk_date,chk_name, m_type, type_code, type_bill, setdepot_id, depot_id, style_comment,type_comment )
SELECT a.code, a.bill, a.sellbox, a.dtype, a.cz_id, a.bill_commment,
                      a.cr_name, a.cr_date, a.oldclothing, a.clothingid, a.style_id, a.color_id, a.size_id, a.nums, b.sure, b.sure_date, b.sure_name,
                      b.chk_sure, b.chk_date, b.chk_name, '仓店盘点单' AS m_type, b.code AS type_code,b.bill AS type_bill, b.depot_id, 
                      b.depot_id, i.comment AS style_comment,b.comment AS type_comment
FROM #temp1 AS a
INNER JOIN dbo.u_inventory AS b (NOLOCK) ON a.cz_id = b.id
INNER JOIN #setdpt AS t1 ON b.depot_id = t1.id
LEFT JOIN dbo.u_inventorystyle AS i (NOLOCK) ON i.code = b.id and i.style_id = a.style_id
WHERE a.dtype = 12 {0};", sqlFilter));
            // Inner joins to b_style, b_color and b_size drop rows whose ids do not resolve.
            // Amounts are nums times the style price, so nums 3 with j_cost 20 gives st_jcsums 60.
            // The empty VARCHAR placeholders exist for the UPDATEs to fill, and rows that no
            // UPDATE matches keep ''. A document without a matching b_merchant gets no depot
            // details either. The result is copied into data_table along with tm_cr_name, so
            // data_table must not already exist.
            sb.AppendLine(
@"
IF OBJECT_ID('tempdb..#temp_summery')<>0 drop table #temp_summery;
SELECT a.code,a.bill,a.sellbox,a.dtype,a.cz_id,a.bill_commment,a.cr_name,a.cr_date,
       a.oldclothing,a.clothingid,a.style_comment,a.sure_name,a.chk_name,
       b.styleid,b.s_name AS style_name,b.helpid AS style_help,
	   c.colorid,c.colorname,
       d.sizeid,d.showorder AS size_showorder,
       a.nums,a.sure,a.sure_date,a.chk_sure,a.chk_date,a.m_type,a.type_code,a.type_bill,a.type_comment,a.exp_set_name,a.exp_set_date,
	   a.setdepot_id,a.depot_id,a.style_id,a.color_id,a.size_id,
       a.nums * b.j_cost AS st_jcsums ,
       a.nums * b.j_price AS st_jpsums ,
       a.nums * b.x_price AS st_xpsums,
       CONVERT(VARCHAR(100),'') AS setdepotid,
       CONVERT(VARCHAR(200),'') AS setdepot_name,
       CONVERT(VARCHAR(100),'') AS depotid,
       CONVERT(VARCHAR(200),'') AS depot_name, 
       --发货店铺
       CONVERT(VARCHAR(100),'') AS setmerchant_id,
       CONVERT(VARCHAR(100),'') AS setdepotst_area,
       CONVERT(VARCHAR(100),'') AS setdepotst_level,
       CONVERT(VARCHAR(100),'') AS setst_depotclassify,
       CONVERT(VARCHAR(100),'') AS setst_depotarea,
       CONVERT(VARCHAR(100),'') AS setst_commissioner,
       CONVERT(VARCHAR(100),'') AS setst_sup_area,
       --收货店铺
       CONVERT(VARCHAR(100),'') AS getmerchant_id,
       CONVERT(VARCHAR(100),'') AS getdepotst_area,
       CONVERT(VARCHAR(100),'') AS getdepotst_level,
       CONVERT(VARCHAR(100),'') AS getst_depotclassify,
       CONVERT(VARCHAR(100),'') AS getst_depotarea,
       CONVERT(VARCHAR(100),'') AS getst_commissioner,
       CONVERT(VARCHAR(100),'') AS getst_sup_area,
       --发货结算方
       CONVERT(VARCHAR(100),'') AS setst_mchclassfy,
       CONVERT(VARCHAR(100),'') AS setst_mcharea,
       CONVERT(VARCHAR(100),'') AS setst_mchcommissioner,
       --收货结算方
       CONVERT(VARCHAR(100),'') AS getst_mchclassfy,
       CONVERT(VARCHAR(100),'') AS getst_mcharea,
       CONVERT(VARCHAR(100),'') AS getst_mchcommissioner
INTO #temp_summery
FROM #temp_main AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN dbo.b_color AS c ON a.color_id = c.id
INNER JOIN dbo.b_size AS d ON a.size_id = d.id

--更新入库单和退厂单的供应商信息
UPDATE a SET a.setdepotid = b.supplierid,a.setdepot_name = b.s_name
FROM #temp_summery AS a
INNER JOIN dbo.b_supplier AS b ON a.setdepot_id = b.id AND a.dtype IN (1,2)

--更新发货地
UPDATE a SET a.setdepotid = b.depotid,
             a.setdepot_name = b.s_name,
             a.setmerchant_id = b.merchant_id,
             a.setdepotst_area = b.st_area,
             a.setdepotst_level = b.st_level,
             a.setst_depotclassify = b.st_depotclassify,
             a.setst_depotarea = b.st_depotarea,
             a.setst_commissioner = b.st_commissioner,
             a.setst_sup_area = b.st_sup_area,
             a.setst_mchclassfy = c.st_mchclassfy,
             a.setst_mcharea = c.st_mcharea,
             a.setst_mchcommissioner = c.st_mchcommissioner
FROM #temp_summery AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.setdepot_id = b.id AND a.dtype NOT IN (1,2)
INNER JOIN dbo.b_merchant AS c (NOLOCK) ON b.merchant_id = c.id

--更新收货地
UPDATE a SET a.depotid = b.depotid,
             a.depot_name = b.s_name,
             a.getmerchant_id = b.merchant_id,
             a.getdepotst_area = b.st_area,
             a.getdepotst_level = b.st_level,
             a.getst_depotclassify = b.st_depotclassify,
             a.getst_depotarea = b.st_depotarea,
             a.getst_commissioner = b.st_commissioner,
             a.getst_sup_area = b.st_sup_area,
             a.getst_mchclassfy = c.st_mchclassfy,
             a.getst_mcharea = c.st_mcharea,
             a.getst_mchcommissioner = c.st_mchcommissioner
FROM #temp_summery AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id = b.id
INNER JOIN dbo.b_merchant AS c (NOLOCK) ON b.merchant_id = c.id

SELECT *,a.cr_name AS tm_cr_name
INTO " + data_table + @"
FROM #temp_summery AS a
WHERE 1 = 1");
            // Both dates are bound on every run. Placeholders with no matching condition, for
            // example when filter_datetype is outside "0" to "2", simply go unused.
            sb.Execute(new {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }
    }
}
