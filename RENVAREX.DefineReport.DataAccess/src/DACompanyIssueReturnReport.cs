/*
 * Builds and runs one T-SQL batch that reports goods moved between depots of different merchants
 * in a date range: issued quantities and amounts, returned ones as negatives, and their net. Each
 * method stages rows from three bill tables into #table_num through four inserts, one bill table
 * read once for each side. It then collapses them into #table_allsums, either per bill or per item
 * and depot. Finally it joins product, depot and merchant tables and writes a grouped,
 * row-numbered result into @@temptable. filter_billtype picks the per-bill or per-item path, and
 * filter_summary adds depot, style, colour and size columns to the grouping and ordering.
 */
using System;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Holds no fields. Each call creates its own SqlBuilderEntity, and each batch drops and
    /// recreates #table_num and #table_allsums before filling them.
    /// </summary>
    public class DACompanyIssueReturnReport
    {
        /// <summary>
        /// In this method only the per-item path joins the brand table and selects the style
        /// attribute columns. The per-bill path reports bill, merchant and summary-level columns
        /// with totals.
        /// </summary>
        public string QueryInfo(DbReport db, CloudParamEntity param)

        {
            // Collects the report SQL, runs it, and supplies the TableName this method returns.
            SqlBuilderEntity sqlBuilderEntity = new SqlBuilderEntity(db);

            // A missing begin or end date becomes an empty string. It is still passed as
            // @begdate/@enddate, and the date filter in every insert compares against it.
            string pBegDate = param.Get("filter_begdate").Value ?? string.Empty;
            string pEndDate = param.Get("filter_enddate").Value ?? string.Empty;
            // True keeps code and bill_type, so each bill forms its own row groups. False merges
            // all bills per item and depot.
            bool pIsSum = param.Get("filter_billtype").ToBool();
            StringBuilder sql = new StringBuilder();
            // #table_num holds one row per bill, item and side. Issue-side inserts fill
            // setdepot_id and the fh_* columns with d_type 1. Return-side inserts fill depot_id
            // and the th_* columns with d_type 2 and leave setdepot_id NULL. Later steps read
            // ISNULL(setdepot_id, depot_id) as the row's depot. jf_* carries the net quantity and
            // amount on both sides.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#table_num') <> 0 DROP TABLE #table_num; 
IF OBJECT_ID('tempdb..#table_allsums') <> 0 DROP TABLE #table_allsums; 

CREATE TABLE #table_num
(
    id VARCHAR(50),
    code VARCHAR(50),
    bill_type VARCHAR(50),
    clothing_id VARCHAR(50),
    setdepot_id VARCHAR(50),
    depot_id VARCHAR(50),
    sure_date datetime,
    x_price NUMERIC(18, 6),
    fh_nums NUMERIC,
    fh_money NUMERIC(18, 6),
    th_nums NUMERIC,
    th_money NUMERIC(18, 6),
    jf_nums NUMERIC,
    jf_money NUMERIC(18, 6),
    d_type INT,
    fh_discount NUMERIC(18, 6),
    th_discount NUMERIC(18, 6), 
    comment VARCHAR(2000)
);");
            // Receiving side of u_sell bills. The bill's depot_id is stored in setdepot_id, and
            // #dpt is joined on that same depot, so the depot filter applies to the receiver. Only
            // bills whose setmerchant_id and merchant_id differ and whose sure is above zero are
            // kept. The upper date bound is the start of the day after @enddate, so the whole end
            // day is included. jf_* wraps quantity and price in ISNULL, so a NULL adds 0.
            sql.AppendLine(@"
--发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,sure_date,x_price,fh_nums,fh_money,jf_nums,jf_money,d_type,fh_discount,comment)
SELECT a.id,a.code,'发货单' bill_type,b.clothing_id,a.depot_id,a.sure_date ,MAX(d.x_price),SUM(b.nums) fh_nums,
       SUM(b.nums * b.s_price) fh_money,SUM(ISNULL(b.nums, 0)) jf_nums,SUM(ISNULL(b.nums, 0) * ISNULL(b.s_price, 0)) jf_money,
       1 AS d_type,SUM(b.discount) fh_discount,a.comment
FROM dbo.u_sell AS a
INNER JOIN dbo.u_sellsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN dbo.b_style AS d ON d.id = c.style_id
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #sty AS t2 ON c.style_id = t2.id
WHERE a.setmerchant_id <> a.merchant_id AND a.sure > 0 AND a.sure_date >= @begdate AND a.sure_date < DATEADD(DAY, 1, CAST(@enddate AS DATE))
GROUP BY a.id,a.code,b.clothing_id,a.depot_id,a.sure_date,a.comment;");

            // Sending side of u_outindent bills. Quantities are multiplied by -1, so returns
            // subtract from the net. Example: 3 units at price 50 give th_nums -3, th_money -150,
            // jf_nums -3 and jf_money -150. The bill's setdepot_id goes into depot_id and is the
            // depot checked against #dpt.
            sql.AppendLine(@"
--退货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,sure_date,x_price,th_nums,th_money,jf_nums,jf_money,d_type,th_discount,comment)
SELECT a.id,a.code,'退货单' bill_type,b.clothing_id,a.setdepot_id,a.sure_date,MAX(d.x_price),
       SUM(-1 * ISNULL(b.nums, 0)) AS th_nums,SUM(-1 * ISNULL(b.nums, 0) * b.s_price) th_money,SUM(-1 * ISNULL(b.nums, 0)) jf_nums,
       SUM(-1 * ISNULL(b.nums, 0) * ISNULL(b.s_price, 0)) jf_money,2 d_type,
       SUM(b.discount) th_discount,a.comment
FROM dbo.u_outindent AS a
INNER JOIN dbo.u_outindentsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN b_style AS d ON d.id = c.style_id
INNER JOIN #dpt AS t1 ON a.setdepot_id = t1.id
INNER JOIN #sty AS t2 ON c.style_id = t2.id
WHERE a.setmerchant_id <> a.merchant_id AND a.sure > 0 AND a.sure_date >= @begdate AND a.sure_date < DATEADD(DAY, 1, CAST(@enddate AS DATE))
GROUP BY a.id,a.code,b.clothing_id,a.setdepot_id,a.sure_date,a.comment;");

            // First of two reads of u_msell. This one books the sending depot (setdepot_id) as a
            // negative return-side row priced with s_price and discount.
            sql.AppendLine(@"
--调拨发货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,sure_date,x_price,th_nums,th_money,jf_nums,jf_money,d_type,th_discount,comment)
SELECT a.id,a.code,'调拨发货单(退)' AS bill_type,b.clothing_id,a.setdepot_id,a.sure_date,MAX(d.x_price),
       SUM(-1 * ISNULL(b.nums, 0)) th_nums,SUM(-1 * ISNULL(b.nums, 0) * b.s_price) th_money,SUM(-1 * ISNULL(b.nums, 0)) jf_nums,
       SUM(-1 * ISNULL(b.nums, 0) * ISNULL(b.s_price, 0)) jf_money,2 d_type,SUM(b.discount) th_discount,a.comment
FROM dbo.u_msell AS a
INNER JOIN dbo.u_msellsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN b_style AS d ON d.id = c.style_id
INNER JOIN #dpt AS t1 ON a.setdepot_id = t1.id
INNER JOIN #sty AS t2 ON c.style_id = t2.id
WHERE a.setmerchant_id <> a.merchant_id AND a.sure > 0 AND a.sure_date >= @begdate AND a.sure_date < DATEADD(DAY, 1, CAST(@enddate AS DATE))
GROUP BY a.id,a.code,b.clothing_id,a.setdepot_id,a.sure_date,a.comment; ");

            // Second read of the same u_msell bills. It books the receiving depot with positive
            // amounts, priced with get_s_price and get_discount. Example: 10 units at 50 on both
            // sides give +10/+500 here and -10/-500 in the previous insert. Each depot keeps its
            // own side.
            sql.AppendLine(@"
 --调拨发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,sure_date,x_price,fh_nums,fh_money,jf_nums,jf_money,d_type,fh_discount,comment)
SELECT a.id,a.code,'调拨发货单(发)' AS bill_type,b.clothing_id,a.depot_id,a.sure_date,MAX(d.x_price),SUM(b.nums) AS fh_nums,
        SUM(b.nums * b.get_s_price) AS fh_money,SUM(ISNULL(b.nums, 0)) AS jf_nums,
        SUM(ISNULL(b.nums, 0) * ISNULL(b.get_s_price, 0)) AS jf_money,1 AS d_type,SUM(b.get_discount) AS fh_discount,a.comment
FROM dbo.u_msell AS a
INNER JOIN dbo.u_msellsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN b_style AS d ON d.id = c.style_id
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #sty AS t2 ON c.style_id = t2.id
WHERE a.setmerchant_id <> a.merchant_id AND a.sure > 0 AND a.sure_date >= @begdate AND a.sure_date < DATEADD(DAY, 1, CAST(@enddate AS DATE))
GROUP BY a.id,a.code,b.clothing_id,a.depot_id,a.sure_date,a.comment;");
            // Per-bill path: code and bill_type stay in every grouping and lead the row numbering.
            if (pIsSum)
            {
                // Two-step grouping. The inner query sums per bill id, item and depot. The outer
                // query drops id, so bills that share code, bill_type, item, depot, sure_date and
                // comment merge into one row. The single depot column is ISNULL(setdepot_id,
                // depot_id), whichever side filled it, and a missing x_price becomes 0.
                sql.AppendLine(@"
SELECT f.code,f.bill_type,f.clothing_id,ISNULL(MAX(f.x_price),0) AS x_price,ISNULL(f.setdepot_id, f.depot_id) AS setdepot_id,f.sure_date,
       SUM(f.fh_nums) fh_nums,CAST(SUM(f.fh_money) AS NUMERIC(18, 6)) fh_money,SUM(f.th_nums) th_nums,
       CAST(SUM(f.th_money) AS NUMERIC(18, 6)) AS th_money,SUM(ISNULL(f.jf_nums, 0)) AS jf_nums,
       CAST(SUM(ISNULL(f.jf_money, 0)) AS NUMERIC(18, 6)) AS jf_money,CAST(SUM(ISNULL(f.fh_discount, 0)) AS NUMERIC(18, 6)) AS fh_discount,
       CAST(SUM(ISNULL(f.th_discount, 0)) AS NUMERIC(18, 6)) AS th_discount,f.comment
INTO #table_allsums
FROM (
      SELECT a.id,a.code,a.bill_type,a.clothing_id,a.setdepot_id,a.depot_id,a.sure_date,MAX(a.x_price) AS x_price,SUM(a.fh_nums) AS fh_nums,
              SUM(a.fh_money) AS fh_money,SUM(a.th_nums) AS th_nums,SUM(a.th_money) AS th_money,SUM(a.jf_nums) AS jf_nums,SUM(a.jf_money) AS jf_money,
              SUM(a.fh_discount) AS fh_discount,SUM(a.th_discount) AS th_discount,a.comment
      FROM #table_num a
      GROUP BY a.id,a.code,a.bill_type,a.clothing_id,a.setdepot_id,a.depot_id,a.sure_date,a.comment
) AS f
GROUP BY f.code,f.bill_type,f.clothing_id,f.setdepot_id,f.depot_id,f.sure_date,f.comment;
       
SELECT ROW_NUMBER() OVER (ORDER BY a.code,a.bill_type,g.merchantid");
                // Completes the ROW_NUMBER order from filter_summary. The slots nest. 按店铺汇总 fills
                // only slot 0 (,f.depotid). 按店铺+款号汇总 fills slots 1 to 3, giving
                // ,f.depotid,c.styleid,d.colorid,e.showorder. 按店铺+款色汇总 stops before e.showorder,
                // and 按店铺+款式汇总 stops after c.styleid. Slots 0 and 1 never both fire, so f.depotid
                // is not repeated. Any other value, null included, adds nothing.
                sql.AppendLine(string.Format(@"
{0}
{1}                                                
{2}  
{3}", (param.Get("filter_summary").Value == "按店铺汇总" ? ",f.depotid" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款式汇总" || param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",f.depotid,c.styleid" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",d.colorid" : ""),
                  (param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",e.showorder" : ""));
                // Closes the window spec. xuhao is the row number. code and bill_type are selected
                // because this path groups by bill.
                sql.AppendLine(") AS xuhao,a.code,a.bill_type,g.merchantid,g.s_name merchantname,a.sure_date");
                // Adds each id with its name for the chosen level. SQL Server needs every
                // non-aggregated column here to also appear in the GROUP BY extension below.
                sql.AppendLine(string.Format(@"
{0}
{1} 
{2}
{3}", (param.Get("filter_summary").Value == "按店铺汇总" ? ",f.depotid,f.s_name depotname" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款式汇总" || param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",f.depotid,f.s_name depotname,c.styleid,c.s_name stylename" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",d.colorid,d.colorname" : ""),
                  (param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",e.sizeid,e.sizename" : ""));
                // Final rollup. Quantities and amounts are summed, x_price takes the maximum, and
                // discounts are averaged over the #table_allsums rows in each group. Inner joins
                // drop rows whose item, style, colour, size, depot or merchant row is missing.
                // Depot f is joined on the merged depot, so merchant g owns the depot the row was
                // booked to.
                sql.AppendLine(@",MAX(a.x_price) AS x_price,SUM(a.fh_nums) AS fh_nums,SUM(a.fh_money) AS fh_money,SUM(a.th_nums) AS th_nums,
    SUM(a.th_money) AS th_money,SUM(a.jf_nums) AS jf_nums,SUM(a.jf_money) AS jf_money,AVG(a.fh_discount) AS fh_discount,
    AVG(a.th_discount) AS th_discount,a.comment AS order_comment
INTO @@temptable
FROM #table_allsums AS a
INNER JOIN dbo.b_clothing AS b ON a.clothing_id = b.id
INNER JOIN dbo.b_style AS c ON b.style_id = c.id
INNER JOIN dbo.b_color AS d ON b.color_id = d.id
INNER JOIN dbo.b_size AS e ON b.size_id = e.id
INNER JOIN dbo.b_depot AS f ON a.setdepot_id = f.id
INNER JOIN dbo.b_merchant AS g ON f.merchant_id = g.id
GROUP BY a.code,a.bill_type,g.merchantid,g.s_name,a.sure_date,a.comment");
                // GROUP BY extension matching the select list. At the size level e.showorder is
                // added because the ordering uses it, though it is not selected.
                sql.AppendLine(string.Format(@"
{0}
{1}
{2}
{3}", (param.Get("filter_summary").Value == "按店铺汇总" ? ",f.depotid,f.s_name" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款式汇总" || param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",f.depotid,f.s_name,c.styleid,c.s_name" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",d.colorid,d.colorname" : ""),
                  (param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",e.sizeid,e.sizename,e.showorder" : ""));
                // Leading order keys match those of the ROW_NUMBER window.
                sql.AppendLine(@"ORDER BY a.code,a.bill_type,g.merchantid");
                // Uses the same slot values as the window spec and ends the statement.
                sql.AppendLine(string.Format(@"
{0}
{1}                                                
{2}
{3};", (param.Get("filter_summary").Value == "按店铺汇总" ? ",f.depotid" : ""), 
             ((param.Get("filter_summary").Value == "按店铺+款式汇总" || param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",f.depotid,c.styleid" : ""),
             ((param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",d.colorid" : ""),
             (param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",e.showorder" : ""));
            }
            else
            {
                // Per-item path. Bills collapse to one row per item and per raw
                // setdepot_id/depot_id pair, so a depot's issue rows and return rows stay separate
                // here. sure_date becomes the latest date as yyyy-mm-dd text (style 126 cut to 10
                // characters). Discounts are averaged and comment takes the MAX. The bare
                // setdepot_id in GROUP BY names the table column, not the ISNULL alias.
                sql.AppendLine(@"
SELECT  a.clothing_id, ISNULL(a.setdepot_id,a.depot_id) AS setdepot_id,CONVERT(VARCHAR(10),MAX(a.sure_date),126) AS sure_date,
        MAX(a.x_price) AS x_price, 
        SUM(a.fh_nums) AS fh_nums,
        SUM(a.fh_money) AS fh_money,
        SUM(a.th_nums) AS th_nums,
        SUM(a.th_money) AS th_money,
        SUM(a.jf_nums) AS jf_nums,
        SUM(a.jf_money) AS jf_money,
        AVG(a.fh_discount) AS fh_discount,
        AVG(a.th_discount) AS th_discount, MAX(a.comment) AS comment
INTO #table_allsums
FROM #table_num AS a
GROUP BY a.clothing_id,setdepot_id,a.depot_id
ORDER BY a.clothing_id,setdepot_id,a.depot_id");
                // Numbering starts from merchant, since this path carries no bill code.
                sql.AppendLine(@"
SELECT ROW_NUMBER() OVER (ORDER BY g.merchantid");
                // Same nested summary slots as the per-bill ordering.
                sql.AppendLine(string.Format(@"
{0}
{1}                                                
{2}
{3}", (param.Get("filter_summary").Value == "按店铺汇总" ? ",f.depotid" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款式汇总" || param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",f.depotid,c.styleid" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",d.colorid" : ""),
                  (param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",e.showorder" : ""));

                // Selects merchant, the text sure_date and the id/name pairs of the chosen level.
                sql.AppendLine(string.Format(@") AS xuhao,g.merchantid,g.s_name merchantname,a.sure_date
{0}
{1}
{2}
{3}", (param.Get("filter_summary").Value == "按店铺汇总" ? ",f.depotid,f.s_name depotname" : ""),
                 ((param.Get("filter_summary").Value == "按店铺+款式汇总" || param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",f.depotid,f.s_name depotname,c.styleid,c.s_name stylename" : ""),
                 ((param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",d.colorid,d.colorname" : ""),
                 (param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",e.sizeid,e.sizename" : ""));
                // Adds brand from b_looksub through c.brand_id and the b_style attributes, all
                // listed again in the GROUP BY. sure_date and comment are grouping keys, so items
                // whose latest date or comment differ stay separate rows. At 按店铺汇总, items of
                // different styles also split wherever their attribute values differ. The inner
                // join drops items whose style has no b_looksub row.
                sql.AppendLine(@",MAX(a.x_price) x_price,SUM(a.fh_nums) fh_nums,SUM(a.fh_money) fh_money,SUM(a.th_nums) th_nums
,SUM(a.th_money) th_money,SUM(a.jf_nums) jf_nums,SUM(a.jf_money) jf_money,AVG(a.fh_discount) fh_discount,AVG(a.th_discount) th_discount
,sub.code brand_code,sub.name AS brand_name,c.helpid,c.j_price,c.j_cost
    ,c.h_cost,c.unit,c.comment,c.st_year,c.st_month,c.st_dl,c.st_xl,c.st_cloth,c.st_xz,c.st_type,c.st_sex
    ,c.st_pitch,c.st_patern,c.st_bd,c.st_selltype,c.st_form,c.st_stylist,c.st_price,a.comment order_comment
INTO @@temptable
FROM #table_allsums AS a
INNER JOIN dbo.b_clothing AS b ON a.clothing_id = b.id
INNER JOIN dbo.b_style AS c ON b.style_id = c.id
INNER JOIN dbo.b_color AS d ON b.color_id = d.id
INNER JOIN dbo.b_size AS e ON b.size_id = e.id
INNER JOIN dbo.b_depot AS f ON a.setdepot_id = f.id
INNER JOIN dbo.b_looksub sub ON c.brand_id = sub.id
INNER JOIN dbo.b_merchant AS g ON f.merchant_id = g.id
GROUP BY g.merchantid,g.s_name,a.sure_date,sub.code,sub.name,c.helpid,c.j_price,c.j_cost,c.h_cost,c.unit,c.comment,c.st_year,c.st_month,c.st_dl,c.st_xl,c.st_cloth,
c.st_xz,c.st_type,c.st_sex,c.st_pitch,c.st_patern,c.st_bd,c.st_selltype,c.st_form,c.st_stylist,c.st_price,a.comment");
                // Summary-level GROUP BY columns, mirroring the select list plus e.showorder at
                // the size level.
                sql.AppendLine(string.Format(@"
{0}
{1} 
{2}
{3}", (param.Get("filter_summary").Value == "按店铺汇总" ? ",f.depotid,f.s_name" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款式汇总" || param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",f.depotid,f.s_name,c.styleid,c.s_name" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",d.colorid,d.colorname" : ""),
                  (param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",e.sizeid,e.sizename,e.showorder" : ""));
                sql.AppendLine(@"ORDER BY g.merchantid");
                // Same slots as the window order, ending the statement.
                sql.AppendLine(string.Format(@"
{0}
{1} 
{2}
{3};", (param.Get("filter_summary").Value == "按店铺汇总" ? ",f.depotid" : ""),
                ((param.Get("filter_summary").Value == "按店铺+款式汇总" || param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",f.depotid,c.styleid" : ""),
                 ((param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",d.colorid" : ""),
                 (param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",e.showorder" : ""));
            }

            // Takes the finished report text before it is handed to the builder.
            string _sql = sql.ToString();

            // The batch joins #dpt and #sty but never creates them, so both must exist when it
            // runs. The depot and style AddPower calls are made on the builder before the report
            // text is appended to its Sql.
            sqlBuilderEntity.AddPowerDepot(param);
            sqlBuilderEntity.AddPowerStyle(param);
            sqlBuilderEntity.Sql.AppendLine(_sql);
            // Runs the batch. The anonymous object's begdate and enddate properties match the
            // @begdate and @enddate placeholders used by all four inserts.
            sqlBuilderEntity.Execute(new { begdate = pBegDate, enddate = pEndDate });
            // Returns only the builder's TableName to the caller.
            return sqlBuilderEntity.TableName;
        }

        /// <summary>
        /// Same staging and paths as QueryInfo, but here the per-bill path also joins b_looksub and
        /// carries the style attribute columns. Brand is aliased g and merchant h in both paths.
        /// </summary>
        public string QueryInfo_StyleAll(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity sqlBuilderEntity = new SqlBuilderEntity(db);
            // Same empty-string fallback as QueryInfo, so missing dates still reach every date
            // filter.
            string pBegDate = param.Get("filter_begdate").Value ?? string.Empty;
            string pEndDate = param.Get("filter_enddate").Value ?? string.Empty;
            // True gives per-bill rows keyed by code and bill_type; false gives per-item rows.
            bool pIsSum = param.Get("filter_billtype").ToBool();
            StringBuilder sql = new StringBuilder();
            // Same #table_num layout, filled by the four inserts below in the same column pattern
            // as QueryInfo.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#table_num') <> 0 DROP TABLE #table_num; 
IF OBJECT_ID('tempdb..#table_allsums') <> 0 DROP TABLE #table_allsums; 

CREATE TABLE #table_num
(
    id VARCHAR(50),
    code VARCHAR(50),
    bill_type VARCHAR(50),
    clothing_id VARCHAR(50),
    setdepot_id VARCHAR(50),
    depot_id VARCHAR(50),
    sure_date DATETIME,   
    x_price NUMERIC(18, 6),
    fh_nums NUMERIC,
    fh_money NUMERIC(18, 6),
    th_nums NUMERIC,
    th_money NUMERIC(18, 6),
    jf_nums NUMERIC,
    jf_money NUMERIC(18, 6),
    d_type INT,
    fh_discount NUMERIC(18, 6),
    th_discount NUMERIC(18, 6),
    comment VARCHAR(2000)
);");
            // Receiving side of u_sell: positive fh_* and jf_*, depot stored in setdepot_id and
            // filtered through #dpt.
            sql.AppendLine(@"
--发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,sure_date,x_price,fh_nums,fh_money,jf_nums,jf_money,d_type,fh_discount,comment)
SELECT a.id,a.code,'发货单' bill_type,b.clothing_id,a.depot_id,a.sure_date,MAX(d.x_price) AS x_price,SUM(b.nums) AS fh_nums,
SUM(b.nums * b.s_price) AS fh_money,SUM(ISNULL(b.nums, 0)) AS jf_nums,SUM(ISNULL(b.nums, 0) * ISNULL(b.s_price, 0)) AS jf_money,
1 AS d_type,SUM(b.discount) AS fh_discount,a.comment
FROM dbo.u_sell AS a
INNER JOIN dbo.u_sellsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c  ON b.clothing_id = c.id
INNER JOIN b_style AS d ON d.id = c.style_id
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #sty AS t2 ON c.style_id = t2.id
WHERE a.setmerchant_id <> a.merchant_id AND a.sure > 0 AND a.sure_date >= @begdate AND a.sure_date < DATEADD(DAY, 1, CAST(@enddate AS DATE))
GROUP BY a.id,a.code,b.clothing_id,a.depot_id,a.sure_date,a.comment;");

            // Sending side of u_outindent: quantities negated, depot stored in depot_id and
            // checked against #dpt on setdepot_id.
            sql.AppendLine(@"
--退货单(按发货方 退)                                
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,sure_date,x_price,th_nums,th_money,jf_nums,jf_money,d_type,th_discount,comment)
SELECT a.id,a.code,'退货单' bill_type,b.clothing_id,a.setdepot_id,a.sure_date,MAX(d.x_price),
       SUM(-1 * ISNULL(b.nums, 0)) th_nums,SUM(-1 * ISNULL(b.nums, 0) * b.s_price) th_money,
       SUM(-1 * ISNULL(b.nums, 0)) jf_nums,SUM(-1 * ISNULL(b.nums, 0) * ISNULL(b.s_price, 0)) jf_money,
       2 d_type,SUM(b.discount) th_discount,a.comment
FROM dbo.u_outindent AS a
INNER JOIN dbo.u_outindentsub AS b ON a.id = b.code 
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN b_style AS d ON d.id = c.style_id
INNER JOIN #dpt AS t1 ON a.setdepot_id = t1.id
INNER JOIN #sty AS t2 ON c.style_id = t2.id
WHERE a.setmerchant_id <> a.merchant_id AND a.sure > 0 AND a.sure_date >= @begdate AND a.sure_date < DATEADD(DAY, 1, CAST(@enddate AS DATE))
GROUP BY a.id,a.code,b.clothing_id,a.setdepot_id,a.sure_date,a.comment;");
            // Sending side of u_msell, negated at s_price.
            sql.AppendLine(@"
--调拨发货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,sure_date,x_price,th_nums,th_money,jf_nums,jf_money,d_type,th_discount,comment)
SELECT a.id,a.code,'调拨发货单(退)' bill_type,b.clothing_id,a.setdepot_id,a.sure_date,MAX(d.x_price),
       SUM(-1 * ISNULL(b.nums, 0)) th_nums,SUM(-1 * ISNULL(b.nums, 0) * b.s_price) th_money,SUM(-1 * ISNULL(b.nums, 0)) jf_nums,
       SUM(-1 * ISNULL(b.nums, 0) * ISNULL(b.s_price, 0)) jf_money,2 d_type,SUM(b.discount) th_discount,a.comment
FROM dbo.u_msell AS a
INNER JOIN dbo.u_msellsub AS b ON a.id = b.code
INNER JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN b_style AS d ON d.id = c.style_id
INNER JOIN #dpt AS t1 ON a.setdepot_id = t1.id
INNER JOIN #sty AS t2 ON c.style_id = t2.id
WHERE a.setmerchant_id <> a.merchant_id AND a.sure > 0 AND a.sure_date >= @begdate AND a.sure_date < DATEADD(DAY, 1, CAST(@enddate AS DATE))
GROUP BY a.id,a.code,b.clothing_id,a.setdepot_id,a.sure_date,a.comment;");
            // Receiving side of the same u_msell bills, positive at get_s_price with get_discount.
            sql.AppendLine(@"
--调拨发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,sure_date,x_price,fh_nums,fh_money,jf_nums,jf_money,d_type,fh_discount,comment)
SELECT a.id,a.code,'调拨发货单(发)' bill_type,b.clothing_id,a.depot_id,a.sure_date,MAX(d.x_price),
       SUM(b.nums) fh_nums,SUM(b.nums * b.get_s_price) fh_money,SUM(ISNULL(b.nums, 0)) jf_nums,
       SUM(ISNULL(b.nums, 0) * ISNULL(b.get_s_price, 0)) jf_money,1 d_type,SUM(b.get_discount) fh_discount,a.comment
FROM dbo.u_msell a
INNER JOIN dbo.u_msellsub b ON a.id = b.code
INNER JOIN dbo.b_clothing c ON b.clothing_id = c.id
INNER JOIN b_style d ON d.id = c.style_id
INNER JOIN #dpt t1 ON a.depot_id = t1.id
INNER JOIN #sty t2 ON c.style_id = t2.id
WHERE a.setmerchant_id <> a.merchant_id AND a.sure > 0 AND a.sure_date >= @begdate AND a.sure_date < DATEADD(DAY, 1, CAST(@enddate AS DATE))
GROUP BY a.id,a.code,b.clothing_id,a.depot_id,a.sure_date,a.comment;");
            // Per-bill path with brand and style attributes.
            if (pIsSum)
            {
                // Same two-step merge as QueryInfo: first per bill id, then without id. ISNULL
                // turns a missing maximum x_price into 0.
                sql.AppendLine(@"
SELECT f.code,f.bill_type,f.clothing_id,ISNULL(f.setdepot_id, f.depot_id) setdepot_id,f.sure_date,
       ISNULL ( MAX(f.x_price), 0) AS x_price,SUM(f.fh_nums) fh_nums,CAST(SUM(f.fh_money) AS NUMERIC(18, 6)) fh_money,
       SUM(f.th_nums) th_nums,CAST(SUM(f.th_money) AS NUMERIC(18, 6)) th_money,SUM(ISNULL(f.jf_nums, 0)) jf_nums,
       CAST(SUM(ISNULL(f.jf_money, 0)) AS NUMERIC(18, 6)) jf_money,CAST(SUM(ISNULL(f.fh_discount, 0)) AS NUMERIC(18, 6)) fh_discount,
       CAST(SUM(ISNULL(f.th_discount, 0)) AS NUMERIC(18, 6)) th_discount,f.comment
INTO #table_allsums
FROM ( 
    SELECT a.id,a.code,a.bill_type,a.clothing_id,a.setdepot_id,a.depot_id,a.sure_date,MAX(a.x_price ) x_price,
           SUM(a.fh_nums) fh_nums,SUM(a.fh_money) fh_money,SUM(a.th_nums) th_nums,SUM(a.th_money) th_money,SUM(a.jf_nums) jf_nums,
           SUM(a.jf_money) jf_money,SUM(a.fh_discount) fh_discount,SUM(a.th_discount) th_discount,a.comment
    FROM #table_num a
    GROUP BY a.id,a.code,a.bill_type,a.clothing_id,a.setdepot_id,a.depot_id,a.sure_date,a.comment
) f
GROUP BY f.code,f.bill_type,f.clothing_id,f.setdepot_id,f.depot_id,f.sure_date,f.comment");
                // Merchant comes from alias h, because g is the brand table in this method.
                sql.AppendLine(@"SELECT ROW_NUMBER() OVER (ORDER BY a.code,a.bill_type,h.merchantid");
                // Same nested filter_summary slots: slot 0 only for the depot level, slots 1 to 3
                // cumulatively for style, colour and size.
                sql.AppendLine(string.Format(@"
{0}
{1}                                                
{2}
{3}", (param.Get("filter_summary").Value == "按店铺汇总" ? ",f.depotid" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款式汇总" || param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",f.depotid,c.styleid" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",d.colorid" : ""),
                  (param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",e.showorder" : ""));

                // Per-bill key columns follow the row number.
                sql.AppendLine(@") AS xuhao,a.code,a.bill_type,h.merchantid,h.s_name merchantname,a.sure_date");
                // Id/name pairs for the chosen level, each also grouped below.
                sql.AppendLine(string.Format(@"
{0}
{1} 
{2}
{3}", (param.Get("filter_summary").Value == "按店铺汇总" ? ",f.depotid,f.s_name depotname" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款式汇总" || param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",f.depotid,f.s_name depotname,c.styleid,c.s_name stylename" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",d.colorid,d.colorname" : ""),
                  (param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",e.sizeid,e.sizename" : ""));
                // Adds brand and style attributes to per-bill output. They are grouping keys, so
                // at 按店铺汇总, one bill splits into as many rows as there are distinct attribute
                // combinations among its styles.
                sql.AppendLine(@"
    ,MAX(a.x_price) AS x_price,SUM(a.fh_nums) AS fh_nums,SUM(a.fh_money) AS fh_money,SUM(a.th_nums) AS th_nums
    ,SUM(a.th_money) AS th_money,SUM(a.jf_nums) AS jf_nums,SUM(a.jf_money) AS jf_money,AVG(a.fh_discount) AS fh_discount
    ,AVG(a.th_discount) AS th_discount,g.code brand_code,g.name AS brand_name,c.helpid,c.j_price,c.j_cost
    ,c.h_cost,c.unit,c.comment,c.st_year,c.st_month,c.st_dl,c.st_xl,c.st_cloth,c.st_xz,c.st_type,c.st_sex
    ,c.st_pitch,c.st_patern,c.st_bd,c.st_selltype,c.st_form,c.st_stylist,c.st_price,a.comment order_comment
INTO @@temptable
FROM #table_allsums a
INNER JOIN dbo.b_clothing b ON a.clothing_id = b.id
INNER JOIN dbo.b_style c ON b.style_id = c.id
INNER JOIN dbo.b_color d ON b.color_id = d.id
INNER JOIN dbo.b_size e ON b.size_id = e.id
INNER JOIN dbo.b_depot f ON a.setdepot_id = f.id
INNER JOIN dbo.b_looksub g ON c.brand_id = g.id
INNER JOIN dbo.b_merchant h ON f.merchant_id = h.id
GROUP BY a.code,a.bill_type,h.merchantid,h.s_name,a.sure_date");
                // Summary-level grouping columns, with e.showorder added at the size level.
                sql.AppendLine(string.Format(@"
{0}
{1} 
{2}
{3}", (param.Get("filter_summary").Value == "按店铺汇总" ? ",f.depotid,f.s_name" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款式汇总" || param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",f.depotid,f.s_name,c.styleid,c.s_name" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",d.colorid,d.colorname" : ""),
                  (param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",e.sizeid,e.sizename,e.showorder" : ""));
                // Groups by every brand and style attribute selected above plus the bill comment.
                // The order then starts with bill code, bill_type and merchant.
                sql.AppendLine(@"
,g.code,g.name,c.helpid,c.j_price,c.j_cost,c.h_cost,c.unit,c.comment,c.st_year,c.st_month,c.st_dl,c.st_xl,c.st_cloth,
c.st_xz,c.st_type,c.st_sex,c.st_pitch,c.st_patern,c.st_bd,c.st_selltype,c.st_form,c.st_stylist,c.st_price,a.comment
ORDER BY a.code,a.bill_type,h.merchantid");
                // Summary-level order keys, kept identical to the window spec.
                sql.AppendLine(string.Format(@"
{0}
{1} 
{2}
  {3};", (param.Get("filter_summary").Value == "按店铺汇总" ? ",f.depotid" : ""),
                 ((param.Get("filter_summary").Value == "按店铺+款式汇总" || param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",f.depotid,c.styleid" : ""),
                 ((param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",d.colorid" : ""),
                 (param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",e.showorder" : ""));
            }
            else
            {
                // Same per-item collapse as QueryInfo: one row per item and raw depot pair, with
                // the latest date as text.
                sql.AppendLine(@"
SELECT  a.clothing_id, ISNULL(a.setdepot_id,a.depot_id) AS setdepot_id,CONVERT(VARCHAR(10),MAX(a.sure_date),126) AS sure_date,
        MAX(a.x_price) AS x_price, 
        SUM(a.fh_nums) AS fh_nums,
        SUM(a.fh_money) AS fh_money,
        SUM(a.th_nums) AS th_nums,
        SUM(a.th_money) AS th_money,
        SUM(a.jf_nums) AS jf_nums,
        SUM(a.jf_money) AS jf_money,
        AVG(a.fh_discount) AS fh_discount,
        AVG(a.th_discount) AS th_discount, MAX(a.comment) AS comment
INTO #table_allsums
FROM #table_num AS a
GROUP BY a.clothing_id,setdepot_id,a.depot_id
ORDER BY a.clothing_id,setdepot_id,a.depot_id");
                // Numbering starts from merchant (alias h) in the per-item path.
                sql.AppendLine(@"SELECT ROW_NUMBER() OVER (ORDER BY h.merchantid");
                // Same nested summary slots as the other paths.
                sql.AppendLine(string.Format(@"
{0}
{1} 
{2}
{3}", (param.Get("filter_summary").Value == "按店铺汇总" ? ",f.depotid" : ""),
                   ((param.Get("filter_summary").Value == "按店铺+款式汇总" || param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",f.depotid,c.styleid" : ""),
                   ((param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",d.colorid" : ""),
                   (param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",e.showorder" : ""));
                // Merchant, its name and the text sure_date lead the selected columns.
                sql.AppendLine(@") AS xuhao,h.merchantid,h.s_name merchantname,a.sure_date");
                // Id/name pairs for the chosen level.
                sql.AppendLine(string.Format(@"
{0}
{1} 
{2}
{3}", (param.Get("filter_summary").Value == "按店铺汇总" ? ",f.depotid,f.s_name depotname" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款式汇总" || param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",f.depotid,f.s_name depotname,c.styleid,c.s_name stylename" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",d.colorid,d.colorname" : ""),
                  (param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",e.sizeid,e.sizename" : ""));
                // Totals plus brand and style attributes. The inner joins to b_looksub and the
                // other lookup tables drop items without matching rows.
                sql.AppendLine(@"
   ,MAX(a.x_price) x_price,SUM(a.fh_nums) fh_nums,SUM(a.fh_money) fh_money,SUM(a.th_nums) th_nums,SUM(a.th_money) th_money
   ,SUM(a.jf_nums) jf_nums,SUM(a.jf_money) jf_money,AVG(a.fh_discount) fh_discount,AVG(a.th_discount) th_discount
   ,g.code brand_code,g.name brand_name,c.helpid,c.j_price,c.j_cost,c.h_cost,c.unit,c.comment,c.st_year
   ,c.st_month,c.st_dl,c.st_xl,c.st_cloth,c.st_xz,c.st_type,c.st_sex,c.st_pitch,c.st_patern,c.st_bd,c.st_selltype
   ,c.st_form,c.st_stylist,c.st_price,a.comment order_comment
INTO @@temptable
FROM #table_allsums a
INNER JOIN dbo.b_clothing b ON a.clothing_id = b.id
INNER JOIN dbo.b_style c ON b.style_id = c.id
INNER JOIN dbo.b_color d ON b.color_id = d.id
INNER JOIN dbo.b_size e ON b.size_id = e.id
INNER JOIN dbo.b_depot f ON a.setdepot_id = f.id
INNER JOIN dbo.b_looksub g ON c.brand_id = g.id
INNER JOIN dbo.b_merchant h ON f.merchant_id = h.id
GROUP BY h.merchantid,h.s_name,a.sure_date");
                // Summary-level grouping columns, with e.showorder added at the size level.
                sql.AppendLine(string.Format(@"
{0}
{1} 
{2}
{3}", (param.Get("filter_summary").Value == "按店铺汇总" ? ",f.depotid,f.s_name" : ""),
                   ((param.Get("filter_summary").Value == "按店铺+款式汇总" || param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",f.depotid,f.s_name,c.styleid,c.s_name" : ""),
                   ((param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",d.colorid,d.colorname" : ""),
                   (param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",e.sizeid,e.sizename,e.showorder" : ""));
                // The rest of the grouping covers every attribute selected and the comment; the
                // order starts with merchant.
                sql.AppendLine(@"
,g.code,g.name,c.helpid,c.j_price,c.j_cost,c.h_cost,c.unit,c.comment,c.st_year,c.st_month,c.st_dl
,c.st_xl,c.st_cloth,c.st_xz,c.st_type,c.st_sex,c.st_pitch,c.st_patern,c.st_bd,c.st_selltype,c.st_form
,c.st_stylist,c.st_price,a.comment
ORDER BY h.merchantid");
                // Summary-level order keys matching the window spec.
                sql.AppendLine(string.Format(@"
{0}
{1}
{2}
{3};", (param.Get("filter_summary").Value == "按店铺汇总" ? ",f.depotid" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款式汇总" || param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",f.depotid,c.styleid" : ""),
                  ((param.Get("filter_summary").Value == "按店铺+款色汇总" || param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",d.colorid" : ""),
                  (param.Get("filter_summary").Value == "按店铺+款号汇总") ? ",e.showorder" : ""));
            }

            string _sql = sql.ToString();

            // #dpt and #sty are read by the inserts above, and the AddPower calls come before the
            // report text is appended.
            sqlBuilderEntity.AddPowerDepot(param);
            sqlBuilderEntity.AddPowerStyle(param);
            sqlBuilderEntity.Sql.AppendLine(_sql);
            // Parameter names match @begdate and @enddate in every insert.
            sqlBuilderEntity.Execute(new { begdate = pBegDate, enddate = pEndDate });
            // Returns the builder's TableName.
            return sqlBuilderEntity.TableName;
        }
    }
}
