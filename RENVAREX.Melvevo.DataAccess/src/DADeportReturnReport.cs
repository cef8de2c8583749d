/*
 * Builds and runs SQL Server batches that total goods moved between different merchants over a
 * confirmed-date range, covering delivery bills, return bills and both sides of transfer bills.
 * Each method fills the session temp table #table_num with one row per bill and clothing item,
 * aggregates it into #table_allsums, then joins the clothing, style, color, size, depot and
 * merchant tables and groups by the columns the filter_summary value selects, writing into
 * @@temptable. filter_billtype chooses between per-bill detail and totals per clothing item and
 * depot. The date placeholders {0} and {1} stay in the text until the whole batch is formatted
 * once at the end; the SqlBuilderEntity then gets the depot and style power calls, the SQL and
 * Execute, and its TableName is returned. The second method repeats these steps and adds brand and
 * style attribute columns.
 */
using System;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Melvevo.DataAccess
{
    /// <summary>
    /// 窜货单统计
    /// </summary>
    public class DADeportReturnReport
    {
        /// <summary>
        ///查询  发货\退货\调拨发货\调拨退货汇总表
        /// </summary>
        /// <returns></returns>
        public String QueryInfo(DbReport db, CloudParamEntity param)
        {
            // One builder per call. The power calls, the report SQL and Execute below all go
            // through this instance, and its TableName is what the method returns.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Raw filter text that the final Format places inside the quoted BETWEEN literals of
            // every insert. A value with no time part converts to midnight, so as an end bound it
            // leaves out later times on that last day.
            string begdate = param.Get("filter_begdate").Value;
            string enddate = param.Get("filter_enddate").Value;
            // True keeps each bill's code and type in the output. False collapses the bills into
            // totals per clothing item and depot.
            bool btype = param.Get("filter_billtype").ToBool();//开关，类型
            // Despite its name this holds the whole batch. Text appended as a plain string keeps
            // its {0}/{1} date placeholders for the Format at the end, while each final SELECT is
            // formatted on its own before it is appended.
            StringBuilder sbWhere = new StringBuilder();
            // Drops leftovers from an earlier run in the same session, so CREATE TABLE and the
            // later SELECT INTO do not fail on an existing name. In #table_num each row fills
            // either setdepot_id or depot_id and either the fh_ or th_ columns, while jf_ carries
            // the signed net for both kinds of row.
            sbWhere.AppendLine(@"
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
            // Confirmed delivery bills whose two merchant ids differ. Quantities stay positive and
            // are valued at s_price, and the bill's depot_id is stored in the setdepot_id column.
            // Example: 10 units at 50 give fh_nums 10 and fh_money 500, and the same 10 and 500 in
            // jf_. fh_money has no ISNULL, so a line with a null price yields null and SUM skips
            // it. If every line is null, fh_money stays NULL while jf_money is 0.
            sbWhere.AppendLine(@"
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
WHERE a.setmerchant_id <> a.merchant_id AND a.sure > 0 AND a.sure_date BETWEEN '{0}' AND '{1}'
GROUP BY a.id,a.code,b.clothing_id,a.depot_id,a.sure_date,a.comment;");
            // Return bills are negated, so 3 units at 50 give th_nums -3, th_money -150 and jf_
            // -3/-150. Beside the delivery example that leaves a jf_ net of 7 units and 350. The
            // bill's setdepot_id goes into the depot_id column, the mirror of the delivery insert,
            // which is why later steps read ISNULL(setdepot_id, depot_id).
            sbWhere.AppendLine(@"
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
WHERE a.setmerchant_id <> a.merchant_id AND a.sure > 0 AND a.sure_date BETWEEN '{0}' AND '{1}'
GROUP BY a.id,a.code,b.clothing_id,a.setdepot_id,a.sure_date,a.comment;");
            // Each confirmed transfer bill is read twice. This pass books it as a return on the
            // sending side (setdepot_id), negated and priced with s_price and discount.
            sbWhere.AppendLine(@"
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
WHERE a.setmerchant_id <> a.merchant_id AND a.sure > 0 AND a.sure_date BETWEEN '{0}' AND '{1}'
GROUP BY a.id,a.code,b.clothing_id,a.setdepot_id,a.sure_date,a.comment; ");
            // The second pass over the same transfer bills books them as a delivery to the
            // receiving depot_id, priced with get_s_price and get_discount. One transfer therefore
            // shows as a return on one side and a delivery on the other.
            sbWhere.AppendLine(@"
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
WHERE a.setmerchant_id <> a.merchant_id AND a.sure > 0 AND a.sure_date BETWEEN '{0}' AND '{1}'
GROUP BY a.id,a.code,b.clothing_id,a.depot_id,a.sure_date,a.comment;");
            // Both branches build #table_allsums with a single setdepot_id key. The final SELECT
            // inner-joins that key to b_depot and then to b_merchant, so a row whose depot or
            // merchant is not found is dropped.
            if (btype)
            {
                // Detail mode. The inner query totals per bill id, and the outer query regroups by
                // code and bill type, merging rows that share a code, and folds the two depot
                // columns into one key. ROW_NUMBER numbers xuhao in code, bill type and merchant
                // order. Placeholders {0}-{3} extend that order, {4}-{7} add output columns,
                // {8}-{11} extend the grouping and {12}-{15} the final ORDER BY, each filled from
                // filter_summary.
                sbWhere.AppendLine(string.Format(@"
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
       
SELECT ROW_NUMBER() OVER (ORDER BY a.code,a.bill_type,g.merchantid{0}{1}                                                {2}  {3}) AS xuhao,a.code,a.bill_type,g.merchantid,g.s_name merchantname,a.sure_date{4} 
{5} {6}
{7},MAX(a.x_price) AS x_price,SUM(a.fh_nums) AS fh_nums,SUM(a.fh_money) AS fh_money,SUM(a.th_nums) AS th_nums,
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
GROUP BY a.code,a.bill_type,g.merchantid,g.s_name,a.sure_date,a.comment{8}{9}{10}{11}
ORDER BY a.code,a.bill_type,g.merchantid
{12}{13}                                                {14}
{15};", 
                    param.Get("filter_summary").Value == "按店铺汇总" ? @",f.depotid" : "",
                    (param.Get("filter_summary").Value == "按店铺+款式汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",f.depotid,c.styleid" : "",
                    (param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",d.colorid" : "",
                    param.Get("filter_summary").Value == "按店铺+款号汇总" ? @",e.showorder" : "",
                    param.Get("filter_summary").Value == "按店铺汇总" ? @",f.depotid,f.s_name depotname" : "",
                    (param.Get("filter_summary").Value == "按店铺+款式汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",f.depotid,f.s_name depotname,c.styleid,c.s_name stylename" : "",
                    (param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",d.colorid,d.colorname" : "",
                    param.Get("filter_summary").Value == "按店铺+款号汇总" ? @",e.sizeid,e.sizename" : "",
                    param.Get("filter_summary").Value == "按店铺汇总" ? @",f.depotid,f.s_name" : "",
                    (param.Get("filter_summary").Value == "按店铺+款式汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",f.depotid,f.s_name,c.styleid,c.s_name" : "",
                    (param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",d.colorid,d.colorname" : "",
                    param.Get("filter_summary").Value == "按店铺+款号汇总" ? @",e.sizeid,e.sizename,e.showorder" : "",
                    param.Get("filter_summary").Value == "按店铺汇总" ? @",f.depotid" : "",
                    (param.Get("filter_summary").Value == "按店铺+款式汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",f.depotid,c.styleid" : "",
                    (param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",d.colorid" : "",
                    param.Get("filter_summary").Value == "按店铺+款号汇总" ? @",e.showorder" : ""));
            }
            else
            {
                // Summary mode groups by clothing item and the two source depot columns rather
                // than by bill. The bare setdepot_id in GROUP BY is the table column, not the
                // alias. Delivery rows (setdepot_id X, depot_id NULL) and return rows (NULL, X)
                // for one item therefore stay in separate groups, and both come out with
                // setdepot_id X. sure_date becomes the latest date as a yyyy-mm-dd string, comment
                // the largest text, and discounts are averaged rather than summed.
                sbWhere.AppendLine(@"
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
                // The two rows per item and depot from the previous step merge here only if their
                // sure_date and comment also match. The summary modes add columns cumulatively.
                // With 按店铺汇总 only depot id and name are added. With 按店铺+款式汇总 style id and name are
                // added as well, and 按店铺+款色汇总 adds color id and name. 按店铺+款号汇总 also adds size id
                // and name and orders by size showorder. Any other value, empty included, leaves
                // all sixteen placeholders blank, so rows group by merchant, date and comment
                // alone.
                sbWhere.AppendLine(string.Format(@"
SELECT ROW_NUMBER() OVER (ORDER BY g.merchantid{0}{1}                                                {2}{3}) AS xuhao,g.merchantid,g.s_name merchantname,a.sure_date{4}
{5}{6}{7}
,MAX(a.x_price) x_price,SUM(a.fh_nums) fh_nums,SUM(a.fh_money) fh_money,SUM(a.th_nums) th_nums
,SUM(a.th_money) th_money,SUM(a.jf_nums) jf_nums,SUM(a.jf_money) jf_money,AVG(a.fh_discount) fh_discount,AVG(a.th_discount) th_discount
,a.comment order_comment
INTO @@temptable
FROM #table_allsums AS a
INNER JOIN dbo.b_clothing AS b ON a.clothing_id = b.id
INNER JOIN dbo.b_style AS c ON b.style_id = c.id
INNER JOIN dbo.b_color AS d ON b.color_id = d.id
INNER JOIN dbo.b_size AS e ON b.size_id = e.id
INNER JOIN dbo.b_depot AS f ON a.setdepot_id = f.id
INNER JOIN dbo.b_merchant AS g ON f.merchant_id = g.id
GROUP BY g.merchantid,g.s_name,a.sure_date,a.comment{8}{9}{10}{11}
ORDER BY g.merchantid{12}{13} 
{14}{15};",
                    param.Get("filter_summary").Value == "按店铺汇总" ? @",f.depotid" : "",
                    (param.Get("filter_summary").Value == "按店铺+款式汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款号汇总")  ? @",f.depotid,c.styleid" : "",//款式
                    (param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款号汇总")  ? @",d.colorid" : "",
                    param.Get("filter_summary").Value == "按店铺+款号汇总" ? @",e.showorder" : "",
                    param.Get("filter_summary").Value == "按店铺汇总" ? @",f.depotid,f.s_name depotname" : "",
                    (param.Get("filter_summary").Value == "按店铺+款式汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",f.depotid,f.s_name depotname,c.styleid,c.s_name stylename" : "",
                    (param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",d.colorid,d.colorname" : "",
                    param.Get("filter_summary").Value == "按店铺+款号汇总" ? @",e.sizeid,e.sizename" : "",
                    param.Get("filter_summary").Value == "按店铺汇总" ? @",f.depotid,f.s_name" : "",
                    (param.Get("filter_summary").Value == "按店铺+款式汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",f.depotid,f.s_name,c.styleid,c.s_name" : "",
                    (param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",d.colorid,d.colorname" : "",
                    param.Get("filter_summary").Value == "按店铺+款号汇总" ? @",e.sizeid,e.sizename,e.showorder" : "",
                    param.Get("filter_summary").Value == "按店铺汇总" ? @",f.depotid" : "",
                    (param.Get("filter_summary").Value == "按店铺+款式汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",f.depotid,c.styleid" : "",
                    (param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",d.colorid" : "",
                    param.Get("filter_summary").Value == "按店铺+款号汇总" ? @",e.showorder" : ""));
            }

            // Formats the assembled batch once, replacing {0} and {1} in the four inserts. Quotes
            // are doubled so each value stays inside its literal, and null becomes an empty
            // literal instead of throwing at Replace. Any other {n} or stray brace left in the
            // text would make this Format throw.
            string sql = string.Format(sbWhere.ToString(), (begdate ?? "").Replace("'", "''"), (enddate ?? "").Replace("'", "''"));

            // Called before the report SQL is appended, so whatever these calls add to the builder
            // comes ahead of the batch. The inserts inner-join #dpt and #sty and keep only the
            // depots and styles listed there.
            sb.AddPowerDepot(param);
            sb.AddPowerStyle(param);

            // The batch drops and recreates its own temp tables at the start, so a repeat run on
            // the same session begins from empty tables.
            sb.Sql.AppendLine(sql);
            // Execute runs everything the builder holds, and the name from sb.TableName is then
            // handed back to the caller.
            sb.Execute(new ExecuteOption());
            return sb.TableName;
        }
        #region 查询按款式的窜货数据
        /// <summary>
        /// Same pipeline as QueryInfo with brand code and name (b_looksub through brand_id) and
        /// many style attributes added to the output and grouping. The extra inner join drops
        /// clothing whose style has no matching b_looksub row.
        /// </summary>
        public String QueryInfo_StyleAll(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            string begdate = param.Get("filter_begdate").Value;
            string enddate = param.Get("filter_enddate").Value;
            // Same switch as in QueryInfo: true gives per-bill rows, false gives totals per
            // clothing item and depot.
            bool btype = param.Get("filter_billtype").ToBool();//开关，类型
            StringBuilder sbWhere = new StringBuilder();
            // Same temp-table layout as QueryInfo. The inserts and final SELECTs below rely on
            // these column names and types, so any change must be made in both methods.
            sbWhere.AppendLine(@"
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
            // Same filters, signs and column swap as the first insert of QueryInfo. A change to
            // which bills count has to be repeated there to keep the two reports consistent.
            sbWhere.AppendLine(@"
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
WHERE a.setmerchant_id <> a.merchant_id AND a.sure > 0 AND a.sure_date BETWEEN '{0}' AND '{1}'
GROUP BY a.id,a.code,b.clothing_id,a.depot_id,a.sure_date,a.comment;");
            // Return bills negated and keyed by setdepot_id in the depot_id column, matching the
            // return insert of QueryInfo.
            sbWhere.AppendLine(@"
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
WHERE a.setmerchant_id <> a.merchant_id AND a.sure > 0 AND a.sure_date BETWEEN '{0}' AND '{1}'
GROUP BY a.id,a.code,b.clothing_id,a.setdepot_id,a.sure_date,a.comment;");
            // Sending side of each transfer, booked as a negative return on setdepot_id at s_price
            // and discount.
            sbWhere.AppendLine(@"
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
WHERE a.setmerchant_id <> a.merchant_id AND a.sure > 0 AND a.sure_date BETWEEN '{0}' AND '{1}'
GROUP BY a.id,a.code,b.clothing_id,a.setdepot_id,a.sure_date,a.comment;");
            // Receiving side of the same transfers, booked as a positive delivery on depot_id at
            // get_s_price and get_discount.
            sbWhere.AppendLine(@"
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
WHERE a.setmerchant_id <> a.merchant_id AND a.sure > 0 AND a.sure_date BETWEEN '{0}' AND '{1}'
GROUP BY a.id,a.code,b.clothing_id,a.depot_id,a.sure_date,a.comment;");
            // Picks detail or summary for #table_allsums and for the final SELECT together. Each
            // final SELECT expects the columns that its own branch produced.
            if (btype)
            {
                // There is no trailing semicolon here. AppendLine's newline separates this
                // statement from the next SELECT, which T-SQL accepts as a new statement.
                sbWhere.AppendLine(@"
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
                // The style attribute and brand columns are in GROUP BY even when filter_summary
                // leaves out style. Rows then split by those attribute values, so in practice by
                // style, rather than summing a whole merchant or depot into one line. The
                // placeholders follow the same sixteen-slot scheme as QueryInfo, with h as the
                // merchant alias.
                sbWhere.AppendLine(string.Format(@"SELECT ROW_NUMBER() OVER (ORDER BY a.code,a.bill_type,h.merchantid{0}{1}                                                {2}{3}) AS xuhao,a.code,a.bill_type,h.merchantid,h.s_name merchantname,a.sure_date{4} 
{5} 
{6}
{7}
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
GROUP BY a.code,a.bill_type,h.merchantid,h.s_name,a.sure_date{8}{9}{10}{11}
,g.code,g.name,c.helpid,c.j_price,c.j_cost,c.h_cost,c.unit,c.comment,c.st_year,c.st_month,c.st_dl
,c.st_xl,c.st_cloth,c.st_xz,c.st_type,c.st_sex,c.st_pitch,c.st_patern,c.st_bd,c.st_selltype,c.st_form
,c.st_stylist,c.st_price,a.comment
ORDER BY a.code,a.bill_type,h.merchantid
{12}{13} 
{14}
  {15};", param.Get("filter_summary").Value == "按店铺汇总" ? @",f.depotid" : "",
    (param.Get("filter_summary").Value == "按店铺+款式汇总" ||
     param.Get("filter_summary").Value == "按店铺+款色汇总" ||
     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",f.depotid,c.styleid" : "",
    (param.Get("filter_summary").Value == "按店铺+款色汇总" ||
     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",d.colorid" : "",
    param.Get("filter_summary").Value == "按店铺+款号汇总" ? @",e.showorder" : "",
    param.Get("filter_summary").Value == "按店铺汇总" ? @",f.depotid,f.s_name depotname" : "",
    (param.Get("filter_summary").Value == "按店铺+款式汇总" ||
     param.Get("filter_summary").Value == "按店铺+款色汇总" ||
     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",f.depotid,f.s_name depotname,c.styleid,c.s_name stylename" : "",
    (param.Get("filter_summary").Value == "按店铺+款色汇总" ||
     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",d.colorid,d.colorname" : "",
    param.Get("filter_summary").Value == "按店铺+款号汇总" ? @",e.sizeid,e.sizename" : "",
    param.Get("filter_summary").Value == "按店铺汇总" ? @",f.depotid,f.s_name" : "",
    (param.Get("filter_summary").Value == "按店铺+款式汇总" ||
     param.Get("filter_summary").Value == "按店铺+款色汇总" ||
     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",f.depotid,f.s_name,c.styleid,c.s_name" : "",
    (param.Get("filter_summary").Value == "按店铺+款色汇总" ||
     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",d.colorid,d.colorname" : "",
    param.Get("filter_summary").Value == "按店铺+款号汇总" ? @",e.sizeid,e.sizename,e.showorder" : "",
    param.Get("filter_summary").Value == "按店铺汇总" ? @",f.depotid" : "",
    (param.Get("filter_summary").Value == "按店铺+款式汇总" ||
     param.Get("filter_summary").Value == "按店铺+款色汇总" ||
     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",f.depotid,c.styleid" : "",
    (param.Get("filter_summary").Value == "按店铺+款色汇总" ||
     param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",d.colorid" : "",
    param.Get("filter_summary").Value == "按店铺+款号汇总" ? @",e.showorder" : ""));
            }
            else
            {
                // Same per-item, per-depot-column collapse as the summary branch of QueryInfo,
                // including the separate delivery and return groups for one item.
                sbWhere.AppendLine(@"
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
                    // Summary output with brand and style attributes. Like the detail form, the
                    // attribute grouping keeps styles apart even when the chosen summary mode does
                    // not include style columns.
                    sbWhere.AppendLine(string.Format(@"SELECT ROW_NUMBER() OVER (ORDER BY h.merchantid{0}{1} {2}{3}) AS xuhao,h.merchantid,h.s_name merchantname,a.sure_date{4}
{5}{6}{7}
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
GROUP BY h.merchantid,h.s_name,a.sure_date{8}{9}{10}{11}
,g.code,g.name,c.helpid,c.j_price,c.j_cost,c.h_cost,c.unit,c.comment,c.st_year,c.st_month,c.st_dl
,c.st_xl,c.st_cloth,c.st_xz,c.st_type,c.st_sex,c.st_pitch,c.st_patern,c.st_bd,c.st_selltype,c.st_form
,c.st_stylist,c.st_price,a.comment
ORDER BY h.merchantid{12}{13} 
{14}
{15};", param.Get("filter_summary").Value == "按店铺汇总" ? @",f.depotid" : "",
                      (param.Get("filter_summary").Value == "按店铺+款式汇总" ||
                       param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                       param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",f.depotid,c.styleid" : "",//款式
                      (param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                       param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",d.colorid" : "",
                      param.Get("filter_summary").Value == "按店铺+款号汇总" ? @",e.showorder" : "",
                      param.Get("filter_summary").Value == "按店铺汇总" ? @",f.depotid,f.s_name depotname" : "",
                      (param.Get("filter_summary").Value == "按店铺+款式汇总" ||
                       param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                       param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",f.depotid,f.s_name depotname,c.styleid,c.s_name stylename" : "",
                      (param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                       param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",d.colorid,d.colorname" : "",
                      param.Get("filter_summary").Value == "按店铺+款号汇总" ? @",e.sizeid,e.sizename" : "",
                      param.Get("filter_summary").Value == "按店铺汇总" ? @",f.depotid,f.s_name" : "",
                      (param.Get("filter_summary").Value == "按店铺+款式汇总" ||
                       param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                       param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",f.depotid,f.s_name,c.styleid,c.s_name" : "",
                      (param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                       param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",d.colorid,d.colorname" : "",
                      param.Get("filter_summary").Value == "按店铺+款号汇总" ? @",e.sizeid,e.sizename,e.showorder" : "",
                      param.Get("filter_summary").Value == "按店铺汇总" ? @",f.depotid" : "",
                      (param.Get("filter_summary").Value == "按店铺+款式汇总" ||
                       param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                       param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",f.depotid,c.styleid" : "",
                      (param.Get("filter_summary").Value == "按店铺+款色汇总" ||
                       param.Get("filter_summary").Value == "按店铺+款号汇总") ? @",d.colorid" : "",
                      param.Get("filter_summary").Value == "按店铺+款号汇总" ? @",e.showorder" : ""));
            }

            // Formats the whole batch once for the two date values, doubling quotes and turning
            // null into an empty literal. Only {0} and {1} may remain in the text at this point.
            string sql = string.Format(sbWhere.ToString(), (begdate ?? "").Replace("'", "''"), (enddate ?? "").Replace("'", "''"));

            // Runs before the SQL is added to sb.Sql, so its contributions precede the inserts
            // that join #dpt and #sty.
            sb.AddPowerDepot(param);
            sb.AddPowerStyle(param);

            sb.Sql.AppendLine(sql);
            // Executes the builder's full contents, and sb.TableName is then returned to the
            // caller.
            sb.Execute(new ExecuteOption());
            return sb.TableName;
        }
        #endregion
    }
}
