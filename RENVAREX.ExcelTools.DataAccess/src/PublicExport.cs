/*
 * Builds and runs SQL Server batches that produce a merchant account statement for a date range
 * and lay it out as spreadsheet-style rows of lettered text columns. MerchantStatementExport has
 * to run first: it writes one summary row per merchant into the table named by temp_main and the
 * dated detail lines into the table named by temp_sub. MerchantStatementExport1 through
 * MerchantStatementExport4 then read those two tables, given the same names and the same db, and
 * return different layouts ordered by xuhao. DjStatementExport is self-contained and builds a
 * deposit-only statement from the voucher views. GetMerchantInfo and GetBillInfo each fetch a
 * single row, and GetBillInfo uses QuoteTableName to bracket a caller-supplied table name.
 */
using System;
using System.Text;
using Cloud.Public;
using System.Data;

namespace RENVAREX.ExcelTools.DataAccess
{
    /// <summary>
    /// Holds no state, so every method gets its database, its parameters and its temp table names
    /// from the caller. Each date filter comes from p.Get("filter_begdate") and
    /// p.Get("filter_enddate").
    /// </summary>
    public class PublicExport
    {
        /// <summary>
        /// 获取加盟商信息
        /// </summary>
        public DbObject GetMerchantInfo(DbBase db, string merchant_id)
        {
            // A StringBuilder is used here only for consistency with the other methods; the query
            // is a single fixed line.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT * FROM b_merchant WHERE id = @merchant_id");
            // The anonymous object's property name becomes the @merchant_id parameter, so the
            // property name has to match the placeholder in the SQL.
            return db.QueryItem(sb.ToString(), new object[] { new { merchant_id } });
        }

        /// <summary>
        /// Fills temp_main and temp_sub for one merchant in two separate Execute calls, and the
        /// detail batch depends on nothing the first batch creates. Both temp names are spliced
        /// into SELECT ... INTO, which creates the tables, so neither may already exist when this
        /// runs.
        /// </summary>
        public void MerchantStatementExport(DbBase db,CloudParamEntity p,string temp_main,string temp_sub,string filter_merchant) 
        {
            //临时表
            StringBuilder sb = new StringBuilder();
            // First builds #merch_dj from deposit vouchers (u_certmch d_type=1 with sure>0) dated
            // up to the end date. qcdj is the net yfsums-yssums before the begin date, djyf and
            // djys are gross amounts inside the range, and qmdj is the net over everything up to
            // the end date. For example, a voucher before the range with yf 500 and ys 200, plus
            // one inside it with yf 100, gives qcdj 300, djyf 100, djys 0 and qmdj 400. CASE
            // without ELSE yields NULL, and SUM skips NULLs, so a column with no matching rows
            // comes out NULL rather than 0.
            sb.AppendLine(@"--报表计算
--计算订金
IF OBJECT_ID('tempdb..#merch_dj')<>0 DROP TABLE #merch_dj;
SELECT a.merchant_id,SUM(CASE WHEN a.sure_date<@filter_begdate THEN ISNULL(b.yfsums,0)-ISNULL(b.yssums,0) END) AS qcdj,
	SUM(CASE WHEN a.sure_date between @filter_begdate AND @filter_enddate THEN ISNULL(b.yfsums,0) END) AS djyf,
	SUM(CASE WHEN a.sure_date between @filter_begdate AND @filter_enddate THEN ISNULL(b.yssums,0) END) AS djys,
	SUM(ISNULL(b.yfsums,0)-ISNULL(b.yssums,0)) AS qmdj
INTO #merch_dj
FROM dbo.u_certmch a (nolock),dbo.u_certsub b (nolock)
WHERE a.id=b.code AND a.d_type=1 AND a.sure>0 AND a.merchant_id=@filter_merchant
    AND a.sure_date <= @filter_enddate
GROUP BY a.merchant_id;

IF OBJECT_ID('tempdb..#table')<>0 DROP TABLE #table;
SELECT b.id AS merchant_id,b.merchantid,b.s_name,MAX(b.helpid) AS helpid,
	SUM(CASE WHEN a.sure_date<@filter_begdate THEN ISNULL(a.yfsums,0) - ISNULL(a.yssums,0) END) AS qcsums,
	MAX(c.qcdj) AS qcdj,
	--本期应收
	SUM(CASE WHEN a.sure_date between @filter_begdate AND @filter_enddate AND a.formtype IN (0,8) THEN a.yfsums END ) AS fhsums,
	SUM(CASE WHEN a.sure_date between @filter_begdate AND @filter_enddate AND a.formtype IN (4) THEN ISNULL(a.yfsums,0) END ) AS yfsums,
	MAX(c.djyf) AS djyf,
	--本期已收
	SUM(CASE WHEN a.sure_date between @filter_begdate AND @filter_enddate AND a.formtype IN (1,2) THEN ISNULL(a.yssums,0)+-1*ISNULL(a.yfsums,0) END ) AS thsums,
	SUM(CASE WHEN a.sure_date between @filter_begdate AND @filter_enddate AND a.formtype IN (4) THEN ISNULL(a.yssums,0) END ) AS yssums,
	MAX(c.djys) AS djys,
	--期末
	SUM(ISNULL(a.yfsums,0) - ISNULL(a.yssums,0)) AS qmsums,
	MAX(c.qmdj) AS qmdj,
	MAX(b.p_pzsums) AS p_bz_sums,
	MAX(b.p_djsums) AS p_dj_sums,
	MAX(b.p_xysums) AS p_xy_sums,
	MAX(b.st_fax) AS st_fax,
	MAX(b.st_lx_name) AS st_lx_name,
    MAX(b.comment) AS comment
INTO #table
FROM dbo.b_merchant b (nolock)
LEFT JOIN [view_merchant_account_data] a on a.merchant_id=b.id
LEFT JOIN #merch_dj c on b.id=c.merchant_id
WHERE a.formtype IN (0,1,2,4,8) AND a.sure_date <= @filter_enddate
AND b.id = @filter_merchant
GROUP BY b.id,b.merchantid,b.s_name;

SELECT merchant_id,merchantid,s_name,helpid,st_fax,st_lx_name,comment,
		CONVERT(NUMERIC(18, 2),qcsums) AS qcsums,
		CONVERT(NUMERIC(18, 2),qcdj) AS qcdj,
		CONVERT(NUMERIC(18, 2),fhsums) AS fhsums,
		CONVERT(NUMERIC(18, 2),yfsums) AS yfsums,
		CONVERT(NUMERIC(18, 2),djyf) AS djyf,
		CONVERT(NUMERIC(18, 2),thsums) AS thsums,
		CONVERT(NUMERIC(18, 2),yssums) AS yssums,
		CONVERT(NUMERIC(18, 2),djys) AS djys,
		CONVERT(NUMERIC(18, 2),qmsums) AS qmsums,
		CONVERT(NUMERIC(18, 2),qmdj) AS qmdj,
		CONVERT(NUMERIC(18, 2),p_bz_sums) AS p_bz_sums,
		CONVERT(NUMERIC(18, 2),p_dj_sums) AS p_dj_sums,
		CONVERT(NUMERIC(18, 2),p_xy_sums) AS p_xy_sums 
INTO " + temp_main + @"
FROM #table");

            // The filter_merchant argument and the two dates from p are bound by name to
            // @filter_merchant, @filter_begdate and @filter_enddate. The second batch below binds
            // the same three parameters.
            db.Execute(sb.ToString(), new object[] { new { filter_merchant = filter_merchant, filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value } });

            //收支明细临时表
            StringBuilder sbSub = new StringBuilder();
            // #sub takes only account rows inside the date range for formtypes 0, 1, 2, 4 and 8.
            // #table2 gives every kind of detail line one fixed shape. d_type 1 marks sales
            // (formtype 0 from u_sell), d_type 3 marks payment vouchers, and d_type 4 marks
            // deposit vouchers. The layout methods branch on these d_type values.
            sbSub.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#sub') <> 0 DROP TABLE #sub;
SELECT a.*
INTO #sub
FROM dbo.view_merchant_account_data AS a
WHERE a.merchant_id = @filter_merchant
AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND a.formtype IN ( 0, 1, 2, 4, 8 );

IF OBJECT_ID('tempdb.dbo.#table2') <> 0 DROP TABLE #table2;
CREATE TABLE #table2
(
	d_type INT ,
	bill_id VARCHAR(50) ,
	sure_date DATETIME ,
	st_zy VARCHAR(300) ,
	setdepot_id BIGINT ,
	depot_id BIGINT ,
	nums INT ,
	xpsums NUMERIC(18, 2) ,
	discount NUMERIC(18, 6) ,
	yfsums NUMERIC(18, 6) ,
	yssums NUMERIC(18, 6) ,
	code VARCHAR(100) ,
	sure_name VARCHAR(100) ,
	comment VARCHAR(500) ,
	selltype VARCHAR(100) ,
	set_fktype VARCHAR(100)
);

--发货--明细应收正数
INSERT INTO #table2(d_type,bill_id,sure_date,st_zy,setdepot_id,depot_id,nums,xpsums,discount,yfsums,yssums,code,sure_name,comment,selltype)
SELECT 1 AS d_type,a.bill_id,a.sure_date,'应收' + b.code + '发货款' AS st_zy,b.setdepot_id,b.depot_id,b.znums,b.xpsums,
	   CAST(CASE WHEN ISNULL(b.xpsums,0)<>0 THEN b.spsums / b.xpsums END AS NUMERIC(18,6)) AS discount,
	   a.yfsums,a.yssums,b.code,b.sure_name,b.comment,b.selltype
FROM #sub AS a
INNER JOIN dbo.u_sell AS b (NOLOCK) ON a.bill_id = b.id
WHERE a.formtype = 0;

--收款凭证
INSERT INTO #table2(d_type,bill_id,sure_date,st_zy,yfsums,yssums,code,sure_name,comment,selltype,set_fktype)
SELECT 3 AS d_type,b.id AS bill_id,b.sure_date,c.st_zy AS st_zy,
	   case when isnull(b.set_fktype,'')='定金转货款' then null else c.yfsums end as yfsums,
       case when isnull(b.set_fktype,'')='定金转货款' then -1*c.yfsums else c.yssums end as yssums,
       b.code,b.sure_name,c.comment,
      '收款凭证' AS selltype,b.set_fktype
FROM dbo.u_certmch AS b (NOLOCK)
INNER JOIN u_certsub AS c (NOLOCK) ON b.id = c.code
WHERE EXISTS(SELECT 1 FROM #sub AS t1 WHERE t1.formtype = 4 AND t1.bill_id = b.id AND b.merchant_id = t1.merchant_id) 
AND b.d_type = 0 
AND b.sure > 0;

--订金凭证
INSERT INTO #table2(d_type,bill_id,sure_date,st_zy,yfsums,yssums,code,sure_name,comment,selltype,set_fktype)
SELECT 4 AS d_type,b.id AS bill_id,b.sure_date,c.st_zy AS st_zy,c.yfsums,c.yssums,b.code,b.sure_name,c.comment,
       '订金凭证' AS selltype,b.set_fktype
FROM dbo.u_certmch AS b (NOLOCK)
INNER JOIN u_certsub AS c (NOLOCK) ON b.id = c.code
WHERE b.merchant_id = @filter_merchant
AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND b.d_type = 1 AND b.sure > 0;
");
            // AppendLine ends the first chunk with a newline, so the statements below continue the
            // same batch and can still see #sub and #table2.
            sbSub.AppendLine(@"	
--退货-明细应收负数
INSERT INTO #table2(d_type,bill_id,sure_date,st_zy,setdepot_id,depot_id,nums,xpsums,discount,yfsums,code,sure_name,comment,selltype)
SELECT 2 AS d_type,a.bill_id,a.sure_date,'应付' + b.code + '退货单货款' AS st_zy,b.setdepot_id,
	   b.depot_id,-1 * b.znums AS nums,-1 * b.xpsums,
	   CAST(CASE WHEN ISNULL(b.xpsums,0) <> 0 THEN b.spsums / b.xpsums END AS NUMERIC(18,6)) AS discount,
	   -1 * a.yssums AS yfsums,b.code,b.sure_name,b.comment,b.selltype
FROM #sub AS a
INNER JOIN dbo.u_outindent AS b (NOLOCK) ON a.bill_id = b.id
WHERE a.formtype = 1;

--跨区-收货方-明细应收正数
INSERT INTO #table2(d_type,bill_id,sure_date,st_zy,setdepot_id,depot_id,nums,xpsums,discount,yfsums,code,sure_name,comment,selltype)
SELECT 1 AS d_type,a.bill_id,a.sure_date,'应付' + b.code + '跨区调货单货款' AS st_zy,b.setdepot_id,
	   b.depot_id,b.znums AS nums,b.xpsums,
	   CAST(CASE WHEN ISNULL(b.getxpsums,0)<>0 THEN b.getspsums / b.getxpsums END AS NUMERIC(18,6)) AS discount,
	   a.yfsums AS yfsums,b.code,b.sure_name,b.comment,b.selltype
FROM #sub AS a
LEFT JOIN dbo.u_msell AS b (NOLOCK) ON a.bill_id = b.id 
LEFT JOIN dbo.b_depot AS c (NOLOCK) ON b.setdepot_id = c.id 
LEFT JOIN dbo.b_depot AS d (NOLOCK) ON b.depot_id = d.id
WHERE a.formtype = 8

--跨区-发货方-明细应收负数
INSERT INTO #table2(d_type,bill_id,sure_date,st_zy,setdepot_id,depot_id,nums,xpsums,discount,yfsums,code,sure_name,comment,selltype)
SELECT 1 AS d_type,a.bill_id,a.sure_date,'应付' + b.code + '跨区调货单货款' AS st_zy,b.setdepot_id,
	   b.depot_id,-1 * b.znums AS nums,-1 * b.xpsums,
	   CAST(CASE WHEN ISNULL(b.xpsums,0)<>0 THEN b.spsums / b.xpsums END AS NUMERIC(18,6)) AS discount,
	   a.yfsums AS yfsums,b.code,b.sure_name,b.comment,b.selltype
FROM #sub AS a
LEFT JOIN dbo.u_msell AS b (NOLOCK) ON a.bill_id = b.id
WHERE a.formtype = 2

SELECT ROW_NUMBER() OVER(ORDER BY a.sure_date) AS xuhao,a.d_type,a.sure_date,a.bill_id,a.st_zy,
       b.depotid AS setdepotid,b.s_name AS setdepot_name,b.helpid AS setdepot_helpid,
       c.depotid,c.s_name AS depot_name,c.helpid AS depot_helpid,
       d.merchantid AS setmerchantid,d.s_name AS setmerchant_name,d.helpid AS setmerchant_helpid,
       e.merchantid AS merchantid,e.s_name AS merchant_name,e.helpid AS merchant_helpid,       
	   nums,xpsums,CONVERT(NUMERIC(18,3),a.discount) AS discount,CONVERT(NUMERIC(18,2),yfsums) AS yfsums,
       CONVERT(NUMERIC(18,2),a.yssums) AS yssums,code,a.sure_name,a.comment,a.selltype,a.set_fktype
INTO " + temp_sub + @"
FROM #table2 AS a
LEFT JOIN b_depot AS b ON a.setdepot_id = b.id
LEFT JOIN b_depot AS c ON a.depot_id = c.id
LEFT JOIN b_merchant AS d ON b.parentid = d.id
LEFT JOIN b_merchant AS e ON c.parentid = e.id;");

            // Runs the detail batch on its own, so temp_sub can be built again for the same
            // temp_main as long as the temp_sub name is free.
            db.Execute(sbSub.ToString(), new object[] { new { filter_merchant = filter_merchant, filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value } });
        }

        /// <summary>
        /// Returns a 12-column layout (A to L) for one merchant, built from temp_main and temp_sub.
        /// Every value is stored as VARCHAR(500), so numbers are converted to text when they are
        /// inserted. Deposit lines (d_type 4) are left out of the detail and total rows.
        /// </summary>
        public DataTable MerchantStatementExport1(DbBase db, CloudParamEntity p, string temp_main, string temp_sub,string company,string filter_merchant)
        {
            //收支明细临时表
            StringBuilder sb = new StringBuilder();
            // #table3 is dropped and recreated on each call. xuhao marks the row group, and the
            // final SELECT sorts on it.
            sb.AppendLine(@"
IF OBJECT_ID('tempdb..#table3') <> 0 DROP TABLE #table3;
CREATE TABLE #table3 
( 
  xuhao INT,
  A VARCHAR(500),
  B VARCHAR(500),
  C VARCHAR(500),
  D VARCHAR(500),
  E VARCHAR(500),
  F VARCHAR(500),
  G VARCHAR(500),
  H VARCHAR(500),
  I VARCHAR(500),
  J VARCHAR(500),
  K VARCHAR(500),
  L VARCHAR(500),
);");

            // Rows 2 to 4 produce one row per row in temp_main, so they are missing when
            // MerchantStatementExport found no account rows for the merchant. Casting to MONEY
            // before VARCHAR gives two decimal places, for example 1234.5 becomes '1234.50'.
            sb.AppendLine(@"
INSERT #table3
SELECT 1 AS xuhao,@company + '结算方对账单' AS A,'' AS B,'' AS C,'' AS D,'' AS E,'' AS F,'' AS G,'' AS H,'' AS I,'' AS J,'' AS K,'' AS L
UNION ALL
SELECT 2 AS xuhao,'加盟商名称：' + ISNULL(a.s_name,'') AS A,'' AS B,'' AS C,
				  '' AS D,'' AS E,'传真：' +ISNULL(a.st_fax,'') AS F,
				  '' AS G,'' AS H,'联系人：' + ISNULL(a.st_lx_name,'') AS I,'' AS J,'' AS K,'' AS L
FROM " + temp_main + @" a
INSERT #table3
SELECT 3 AS xuhao,'统计日期：'+ CONVERT(VARCHAR(10),@filter_begdate,120)+'至'+CONVERT(VARCHAR(10),@filter_enddate,120) AS A,'' AS B,'' AS C,
                  '' AS D,'' AS E,'保证金：' + CAST(CAST(ISNULL(a.p_bz_sums,0) AS MONEY) AS VARCHAR(30)) AS F,
                  '' AS G,'' AS H,'备注：' + ISNULL(a.comment,'') AS I,'' AS J,'' AS K,'' AS L
FROM " + temp_main + @" a
INSERT #table3
SELECT 4 AS xuhao,'期初余额：'+ CAST(CAST(ISNULL(a.qcsums,0) AS MONEY) AS VARCHAR(30)) AS A,'' AS B,'' AS C,
                  '' AS D,'' AS E,'期初订金：' + CAST(CAST(ISNULL(a.qcdj,0) AS MONEY) AS VARCHAR(30)) AS F,'' AS G,'' AS H,'' AS I,'' AS J,'' AS K,'' AS L
FROM " + temp_main + @" a
INSERT #table3
SELECT 5 AS xuhao,'日期' AS A,'摘要' AS B,'数量' AS C,'发货地名称' AS D,'收货地名称' AS E,'零售金额' AS F,'平均折扣' AS G,'应收金额' AS H,'已收金额' AS I,'付款方式' AS J,'余额' AS K,'备注' AS L
INSERT #table3
SELECT 6 AS xuhao,CONVERT(VARCHAR(19),sure_date,120) AS A,st_zy AS B,nums AS C,setdepot_name AS D,depot_name AS E,xpsums AS F,discount AS G,CAST(ISNULL(a.yfsums,0) AS MONEY) AS
 H,CAST(ISNULL(a.yssums,0) AS MONEY) AS I,set_fktype AS J,
(
	SELECT CAST(SUM(ISNULL(t1.yfsums,0) - ISNULL(t1.yssums,0)) AS MONEY) AS bqsums
    FROM [view_merchant_account_data] t1
    WHERE t1.formtype IN (0,1,2,4,8) AND t1.sure_date <= a.sure_date AND t1.merchant_id=@filter_merchant
) AS K,a.comment AS L
FROM " + temp_sub + @" a
WHERE a.d_type != 4  --排除订金收入
ORDER BY a.xuhao
");

            // Row 7 totals the non-deposit detail lines. Row 9 stamps GETDATE() and the @user_name
            // parameter. The final ORDER BY sorts by xuhao only, so it orders the groups; rows
            // within one group have no guaranteed order.
            sb.AppendLine(@"
INSERT #table3
SELECT 7 AS xuhao,'本期发生额' AS A,'' AS B,SUM(a.nums) AS C,'' AS D,'' AS E,CAST(SUM(a.xpsums) AS MONEY) AS F,'' AS G,CAST(SUM(ISNULL(a.yfsums,0)) AS MONEY) AS H,CAST(SUM(ISNULL(a.yssums,0)) AS MONEY) AS I,'' AS J,'' AS K,'' AS L
FROM " + temp_sub + @" a
WHERE a.d_type != 4  --排除订金收入

INSERT #table3
SELECT 8 AS xuhao,'期末余额：'+CAST(CAST(ISNULL(a.qmsums,0) AS MONEY) AS VARCHAR(30)) AS A,'' AS B,'' AS C,
                  '' AS D,'' AS E,'期末订金：' +CAST(CAST(ISNULL(a.qmdj,0) AS MONEY) AS VARCHAR(30)) AS F,'' AS G,'' AS H,'' AS I,'' AS J,'' AS K,'' AS L
FROM " + temp_main + @" a

INSERT #table3
SELECT 9 AS xuhao,'打印日期：' +CONVERT(VARCHAR(19),GETDATE(),120) AS A,'' AS B,'' AS C,
                  '' AS D,'' AS E,'打印人：' + @user_name AS F,
                  '' AS G,'' AS H,'对方确认人：' AS I,'' AS J ,'' AS K,'' AS L

SELECT A,B,C,D,E,F,G,H,I,J,K,L FROM #table3
ORDER BY xuhao");

            // @user_name comes from p.UserName, and company defaults to an empty string so that
            // the concatenation in row 1 is not turned into NULL.
            return db.QueryTable(sb.ToString(), new object[] { new { filter_merchant = filter_merchant, filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value, company = company ?? "", user_name = Convert.ToString(p.UserName) ?? "" } });
        }

        /// <summary>
        /// Returns an 11-column layout (A to K) for one merchant. It uses two heading rows, and
        /// amounts are split into columns by d_type instead of showing raw yfsums and yssums.
        /// </summary>
        public DataTable MerchantStatementExport2(DbBase db, CloudParamEntity p, string temp_main, string temp_sub, string company,string filter_merchant)
        {
            //收支明细临时表
            StringBuilder sb = new StringBuilder();
            // In row 2 a.merchantid is concatenated without ISNULL, so a NULL merchantid turns the
            // whole text in A into NULL. Rows 5 and 6 together make a two-level heading.
            sb.AppendLine(@"
IF OBJECT_ID('tempdb..#table3') <> 0 DROP TABLE #table3;
CREATE TABLE #table3 
( 
	xuhao INT,
	A VARCHAR(500),
	B VARCHAR(500),
	C VARCHAR(500),
	D VARCHAR(500),
	E VARCHAR(500),
	F VARCHAR(500),
	G VARCHAR(500),
	H VARCHAR(500),
	I VARCHAR(500),
	J VARCHAR(500),
	K VARCHAR(500)
);

INSERT #table3
SELECT 1 AS xuhao,@company AS A,'' AS B,'' AS C,'' AS D,'' AS E,'' AS F,'' AS G,'' AS H,'' AS I,'' AS J,'' AS K 
INSERT #table3
SELECT 2 AS xuhao, '加盟商名称：' + ISNULL(a.s_name, '') + '[' + a.merchantid + ']' AS A, '' AS B, '传真：' + ISNULL(a.st_fax, '') AS C, '' AS D, '' AS E, '联系人：' + ISNULL(a.st_lx_name, '') AS F, '' AS G, '' AS H, '' AS I, '' AS J, '' AS K
FROM " + temp_main + @" a
INSERT #table3
SELECT  3 AS xuhao, '统计日期：' + CONVERT(VARCHAR(10), @filter_begdate, 120) + '至' + CONVERT(VARCHAR(10), @filter_enddate, 120) AS A, '' AS B, '' AS C, '' AS D, '' AS E, '保证金：' + CAST(CAST(ISNULL(a.p_bz_sums, 0) AS MONEY) AS VARCHAR(30)) AS F, '' AS G, '' AS H, '冻结金额：' + CAST(CAST(ISNULL(a.p_dj_sums, 0) AS MONEY) AS VARCHAR(30)) AS I, '' AS J, '' AS K
FROM " + temp_main + @" a
INSERT #table3
SELECT 4 AS xuhao, '期初应收帐款余额：' + CAST(CAST(ISNULL(a.qcsums, 0) AS MONEY) AS VARCHAR(30)) AS A, '' AS B, '' AS C,
                  '' AS D, '' AS E, '订金期初余额：' + CAST(CAST(ISNULL(a.qcdj, 0) AS MONEY) AS VARCHAR(30)) AS F, '' AS G, '' AS H, '' AS I, '' AS J, '' AS K
FROM " + temp_main + @" a
INSERT #table3
SELECT 5 AS xuhao, '日期' AS A, '摘要' AS B, '销售' AS C, '' AS D, '' AS E, '已收货款' AS F, '余额' AS G, '订金情况' AS H, '' AS I, '' AS J, '备注' AS K
INSERT #table3
SELECT 6 AS xuhao, '' AS A, '' AS B, '数量' AS C, '销售金额' AS D, '退货金额' AS E, '' AS F, '' AS G, '订金转货款' AS H, '订金收入' AS I, '订金余额' AS J, '' AS K
INSERT #table3
SELECT 7 AS xuhao, CONVERT(VARCHAR(10), sure_date, 120) AS A, st_zy AS B, nums AS C, CASE WHEN d_type = 1 THEN CAST(ISNULL(a.yfsums, 0) AS MONEY) ELSE 0 END
 AS D, CASE WHEN d_type = 2 THEN CAST(ISNULL(a.yfsums, 0) AS MONEY) ELSE 0 END AS E, CASE WHEN d_type = 3 THEN CAST(ISNULL(a.yfsums, 0) - ISNULL(a.yssums, 0) AS MONEY) ELSE 0 END AS F,
(
    SELECT CAST(SUM(ISNULL(t1.yfsums, 0) - ISNULL(t1.yssums, 0)) AS MONEY) AS bqsums
    FROM[view_merchant_account_data] t1
    WHERE t1.formtype IN (0, 1, 2, 4, 8) AND t1.sure_date <= a.sure_date AND t1.merchant_id = @filter_merchant
) AS G,'' AS H, CASE WHEN d_type = 4 THEN CAST(ISNULL(a.yfsums, 0) - ISNULL(a.yssums, 0) AS MONEY) ELSE 0 END AS I,
(
    SELECT CAST(SUM(ISNULL(t2.yfsums, 0) - ISNULL(t2.yssums, 0)) AS MONEY) AS bqdj
    FROM dbo.u_certmch t1 (nolock), dbo.u_certsub t2(nolock)
    WHERE t1.id = t2.code AND t1.d_type = 1 AND t1.sure > 0 AND t1.merchant_id = @filter_merchant
    AND t1.sure_date <= a.sure_date
) AS J, a.comment AS K
 FROM " + temp_sub + @" a
 ORDER BY a.xuhao
 INSERT #table3
SELECT 8 AS xuhao,'本期发生额' AS A,'' AS B, SUM(a.nums)AS C, SUM(CASE WHEN d_type = 1 THEN CAST(ISNULL(a.yfsums, 0) AS MONEY) ELSE 0 END) AS D, SUM(CASE WHEN d_type = 2 THEN CAST(ISNULL(a.yfsums, 0) AS MONEY) ELSE 0 END) AS E, SUM(CASE WHEN d_type = 3 THEN CAST(ISNULL(a.yfsums, 0) - ISNULL(a.yssums, 0) AS MONEY) ELSE 0 END) AS F, '' AS G, '' AS H, SUM(CASE WHEN d_type = 4 THEN CAST(ISNULL(a.yfsums, 0) - ISNULL(a.yssums, 0) AS MONEY) ELSE 0 END) AS I, '' AS J, '' AS K
FROM " + temp_sub + @" a
INSERT #table3
SELECT 9 AS xuhao, '期末应收帐款余额：' + CAST(CAST(ISNULL(a.qmsums, 0) AS MONEY) AS VARCHAR(30)) AS A, '' AS B, '订金期末余额：' + CAST(CAST(ISNULL(a.qmdj, 0) AS MONEY) AS VARCHAR(30)) AS C,
                '' AS D, '' AS E, '' AS F, '' AS G, '' AS H, '' AS I, '' AS J, '' AS K
FROM " + temp_main + @" a
INSERT #table3
SELECT 10 AS xuhao, '打印日期：' + CONVERT(VARCHAR(19), GETDATE(), 120) AS A, '' AS B, '打印人：张三' AS C,
                '' AS D, '' AS E, '对方确认人：' AS F,
                '' AS G, '' AS H, '' AS I, '' AS J, '' AS K
INSERT #table3
SELECT 11 AS xuhao, '备注：请与7日内签字回传，未回传视为默认账单准确无误，谢谢！' AS A, '' AS B, '' AS C,
                '' AS D, '' AS E, '' AS F,
                '' AS G, '' AS H, '' AS I, '' AS J, '' AS K


SELECT A, B, C, D, E, F, G, H, I, J, K FROM #table3
ORDER BY xuhao");

            // Unlike MerchantStatementExport1, this call binds no @user_name, because this SQL
            // does not reference it.
            return db.QueryTable(sb.ToString(), new object[] { new { filter_merchant = filter_merchant, filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value, company = company ?? "" } });
        }

        /// <summary>
        /// Returns the MerchantStatementExport2 layout with ship-from and ship-to depot names added
        /// as C and D. Every later column moves right by two, giving 13 columns (A to M).
        /// </summary>
        public DataTable MerchantStatementExport3(DbBase db, CloudParamEntity p, string temp_main, string temp_sub, string company,string filter_merchant)
        {
            //收支明细临时表
            StringBuilder sb = new StringBuilder();
            // INSERT #table3 without a column list maps values by position, and the AS aliases are
            // ignored. In row 8, the values after xuhao therefore land in order in A to L, with M
            // left NULL. The d_type 3 total ends up in H and the d_type 4 total in K, the same
            // columns row 7 uses for them.
            sb.AppendLine(@"
IF OBJECT_ID('tempdb..#table3') <> 0 DROP TABLE #table3;
CREATE TABLE #table3 
( 
	xuhao INT,
	A VARCHAR(500),
	B VARCHAR(500),
	C VARCHAR(500),
	D VARCHAR(500),
	E VARCHAR(500),
	F VARCHAR(500),
	G VARCHAR(500),
	H VARCHAR(500),
	I VARCHAR(500),
	J VARCHAR(500),
	K VARCHAR(500),
	L VARCHAR(500),
	M VARCHAR(500)
);

INSERT #table3
SELECT 1 AS xuhao,@company AS A,'' AS B,'' AS C,'' AS D,'' AS E,'' AS F,'' AS G,'' AS H,'' AS I,'' AS J,'' AS K,'' AS L,'' AS M
INSERT #table3
SELECT 2 AS xuhao, '加盟商名称：' + ISNULL(a.s_name, '') + '[' + a.merchantid + ']' AS A, '' AS B,'' AS C,'' AS D, '传真：' + ISNULL(a.st_fax, '') AS E, '' AS F, '' AS G, '联系人：' + ISNULL(a.st_lx_name, '') AS H, '' AS I, '' AS J, '' AS K, '' AS L, '' AS M
FROM " + temp_main + @" a
INSERT #table3
SELECT  3 AS xuhao, '统计日期：' + CONVERT(VARCHAR(10), @filter_begdate, 120) + '至' + CONVERT(VARCHAR(10), @filter_enddate, 120) AS A, '' AS B,'' AS C,'' AS D, '' AS E, '' AS F, '' AS G, '保证金：' + CAST(CAST(ISNULL(a.p_bz_sums, 0) AS MONEY) AS VARCHAR(30)) AS H, '' AS I, '' AS J, '冻结金额：' + CAST(CAST(ISNULL(a.p_dj_sums, 0) AS MONEY) AS VARCHAR(30)) AS K, '' AS L, '' AS M
FROM " + temp_main + @" a
INSERT #table3
SELECT 4 AS xuhao, '期初应收帐款余额：' + CAST(CAST(ISNULL(a.qcsums, 0) AS MONEY) AS VARCHAR(30)) AS A, '' AS B,'' AS C,'' AS D, '' AS E, '' AS F, '' AS G, '订金期初余额：' + CAST(CAST(ISNULL(a.qcdj, 0) AS MONEY) AS VARCHAR(30)) AS H, '' AS I, '' AS J, '' AS K, '' AS L, '' AS M
FROM " + temp_main + @" a
INSERT #table3
SELECT 5 AS xuhao, '日期' AS A, '摘要' AS B,'发货地名称' AS C,'收货地名称' AS D, '销售' AS E, '' AS F, '' AS G, '已收货款' AS H, '余额' AS I, '订金情况' AS J, '' AS K, '' AS L, '备注' AS M
INSERT #table3
SELECT 6 AS xuhao, '' AS A, '' AS B, '' AS C, '' AS D, '数量' AS E, '销售金额' AS F, '退货金额' AS G, '' AS H, '' AS I, '订金转货款' AS J, '订金收入' AS K, '订金余额' AS L, '' AS M
INSERT #table3
SELECT 7 AS xuhao, CONVERT(VARCHAR(10), sure_date, 120) AS A, st_zy AS B,setdepot_name AS C,depot_name AS D,nums AS E, 
       CASE WHEN d_type = 1 THEN CAST(ISNULL(a.yfsums, 0) AS MONEY) ELSE 0 END AS F, 
       CASE WHEN d_type = 2 THEN CAST(ISNULL(a.yfsums, 0) AS MONEY) ELSE 0 END AS G, 
       CASE WHEN d_type = 3 THEN CAST(ISNULL(a.yfsums, 0) - ISNULL(a.yssums, 0) AS MONEY) ELSE 0 END AS H,
       (
           SELECT CAST(SUM(ISNULL(t1.yfsums, 0) - ISNULL(t1.yssums, 0)) AS MONEY) as bqsums
           FROM[view_merchant_account_data] t1
           WHERE t1.formtype IN (0, 1, 2, 4, 8) AND t1.sure_date <= a.sure_date AND t1.merchant_id = @filter_merchant
       ) AS I,
       '' AS J, 
       CASE WHEN d_type = 4 THEN CAST(ISNULL(a.yfsums, 0) - ISNULL(a.yssums, 0) AS MONEY) ELSE 0 END AS K,
       (
           SELECT CAST(SUM(ISNULL(t2.yfsums, 0) - ISNULL(t2.yssums, 0)) AS MONEY) as bqdj
           FROM dbo.u_certmch t1 (nolock), dbo.u_certsub t2(nolock)
           WHERE t1.id = t2.code AND t1.d_type = 1 AND t1.sure > 0 AND t1.merchant_id = @filter_merchant
           AND t1.sure_date <= a.sure_date
       ) AS L, a.comment AS M
 FROM " + temp_sub + @" a
 ORDER BY a.xuhao
INSERT #table3
SELECT 8 AS xuhao,'本期发生额' AS A,'' AS B,'' AS C,'' AS D, SUM(a.nums)AS E, 
       SUM(CASE WHEN d_type = 1 THEN CAST(ISNULL(a.yfsums, 0) AS MONEY) ELSE 0 END) AS F, 
       SUM(CASE WHEN d_type = 2 THEN CAST(ISNULL(a.yfsums, 0) AS MONEY) ELSE 0 END) AS G,
       SUM(CASE WHEN d_type = 3 THEN CAST(ISNULL(a.yfsums, 0) - ISNULL(a.yssums, 0) AS MONEY) ELSE 0 END) AS F,
       '' AS H, '' AS I, 
       SUM(CASE WHEN d_type = 4 THEN CAST(ISNULL(a.yfsums, 0) - ISNULL(a.yssums, 0) AS MONEY) ELSE 0 END) AS J,
       '' AS K, '' AS L
FROM " + temp_sub + @" a
INSERT #table3
SELECT 9 AS xuhao, '期末应收帐款余额：' + CAST(CAST(ISNULL(a.qmsums, 0) AS MONEY) AS VARCHAR(30)) AS A, 
       '' AS B,'' AS C,'' AS D, 
       '订金期末余额：' + CAST(CAST(ISNULL(a.qmdj, 0) AS MONEY) AS VARCHAR(30)) AS E,
       '' AS F, '' AS G, '' AS H, '' AS I, '' AS J, '' AS K, '' AS L, '' AS M
FROM " + temp_main + @" a
INSERT #table3
SELECT 10 AS xuhao, '打印日期：' + CONVERT(VARCHAR(19), GETDATE(), 120) AS A, '' AS B,'' AS C,'' AS D,
       '打印人：张三' AS E, '' AS F, '' AS G, '对方确认人：' AS H,'' AS I, '' AS J, '' AS K, '' AS L, '' AS M
INSERT #table3
SELECT 11 AS xuhao, '备注：请与7日内签字回传，未回传视为默认账单准确无误，谢谢！' AS A, '' AS B,'' AS C,
       '' AS D, '' AS E,'' AS F, '' AS G, '' AS H,'' AS I, '' AS J, '' AS K, '' AS L, '' AS M

SELECT A, B, C, D, E, F, G, H, I, J, K, L, M FROM #table3
ORDER BY xuhao");

            // Binds the same four parameters as MerchantStatementExport2.
            return db.QueryTable(sb.ToString(), new object[] { new { filter_merchant = filter_merchant, filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value, company = company ?? "" } });
        }

        /// <summary>
        /// Returns a wide 25-column layout (A to Y) that puts each header value on its own row in
        /// column A. It then lists every field of the non-deposit detail lines, including depot
        /// codes, helpids and parent merchants, ending with a totals row and a closing note.
        /// </summary>
        public DataTable MerchantStatementExport4(DbBase db, CloudParamEntity p, string temp_main, string temp_sub, string company,string filter_merchant)
        {
            //收支明细临时表
            StringBuilder sb = new StringBuilder();
            // Only the table is created here. The next AppendLine adds the inserts on a new line
            // of the same batch.
            sb.AppendLine(@"
IF OBJECT_ID('tempdb..#table3') <> 0 DROP TABLE #table3;
CREATE TABLE #table3 
( 
	xuhao INT,
	A VARCHAR(500),
	B VARCHAR(500),
	C VARCHAR(500),
	D VARCHAR(500),
	E VARCHAR(500),
	F VARCHAR(500),
	G VARCHAR(500),
	H VARCHAR(500),
	I VARCHAR(500),
	J VARCHAR(500),
	K VARCHAR(500),
	L VARCHAR(500),
	M VARCHAR(500),
	N VARCHAR(500),
	O VARCHAR(500),
	P VARCHAR(500),
	Q VARCHAR(500),
	R VARCHAR(500),
	S VARCHAR(500),
	T VARCHAR(500),
	U VARCHAR(500),
	V VARCHAR(500),
	W VARCHAR(500),
	X VARCHAR(500),
	Y VARCHAR(500)
);");

            // In row 10 the detail code is written to both M and N. Row 11 uses count(1) for the
            // number of lines and AVG(discount), which skips NULL discounts, so lines with zero or
            // NULL xpsums do not drag the average down. Like the other layouts, rows 2 to 8 depend
            // on temp_main having a row.
            sb.AppendLine(@"
INSERT #table3
SELECT 1 AS xuhao,@company AS A,'' AS B,'' AS C,'' AS D,'' AS E,'' AS F,'' AS G,'' AS H,'' AS I,'' AS J,'' AS K,'' AS L,'' AS M,'' AS N,'' AS O,'' AS P,'' AS Q,'' AS R,'' AS S,'' AS T,'' AS U,'' AS V,'' AS W,'' AS X,'' AS Y
INSERT #table3
SELECT 2 AS xuhao,'加盟商：' + a.merchantid + '[' + ISNULL(a.s_name,'') + ']' AS A,'' AS B,'' AS C,'' AS D,'' AS E,'传真：' + ISNULL(a.st_fax,'') AS F,'' AS G,'' AS H,'' AS I,'' AS J,'' AS K,'' AS L,'' AS M,'' AS N,'' AS O,'' AS P,'' AS Q,'' AS R,'' AS S,'' AS T,'' AS U,'' AS V,'' AS W,'' AS X,'' AS Y
FROM " + temp_main + @" a
INSERT #table3
SELECT 3 AS xuhao,'统计日期：' + CONVERT(VARCHAR(10),@filter_begdate,120)+'至'+CONVERT(VARCHAR(10),@filter_enddate,120) AS A,'' AS B,'' AS C,'' AS D,'' AS E,'' AS F,'' AS G,'' AS H,'' AS I,'' AS J,'' AS K,'' AS L,'' AS M,'' AS N,'' AS O,'' AS P,'' AS Q,'' AS R,'' AS S,'' AS T,'' AS U,'' AS V,'' AS W,'' AS X,'' AS Y
FROM " + temp_main + @" a
INSERT #table3
SELECT 4 AS xuhao,'期初余额：' + CAST(CAST(ISNULL(a.qcsums,0) AS MONEY) AS VARCHAR(30)) AS A,'' AS B,'' AS C,'' AS D,'' AS E,'' AS F,'' AS G,'' AS H,'' AS I,'' AS J,'' AS K,'' AS L,'' AS M,'' AS N,'' AS O,'' AS P,'' AS Q,'' AS R,'' AS S,'' AS T,'' AS U,'' AS V,'' AS W,'' AS X,'' AS Y
FROM " + temp_main + @" a
INSERT #table3
SELECT 5 AS xuhao,'期末余额：' + CAST(CAST(ISNULL(a.qmsums,0) AS MONEY) AS VARCHAR(30)) AS A,'' AS B,'' AS C,'' AS D,'' AS E,'' AS F,'' AS G,'' AS H,'' AS I,'' AS J,'' AS K,'' AS L,'' AS M,'' AS N,'' AS O,'' AS P,'' AS Q,'' AS R,'' AS S,'' AS T,'' AS U,'' AS V,'' AS W,'' AS X,'' AS Y
FROM " + temp_main + @" a
INSERT #table3
SELECT 6 AS xuhao,'期初订金：' + CAST(CAST(ISNULL(a.qcdj,0) AS MONEY) AS VARCHAR(30)) AS A,'' AS B,'' AS C,'' AS D,'' AS E,'' AS F,'' AS G,'' AS H,'' AS I,'' AS J,'' AS K,'' AS L,'' AS M,'' AS N,'' AS O,'' AS P,'' AS Q,'' AS R,'' AS S,'' AS T,'' AS U,'' AS V,'' AS W,'' AS X,'' AS Y
FROM " + temp_main + @" a
INSERT #table3
SELECT 7 AS xuhao,'期末订金：' + CAST(CAST(ISNULL(a.qmdj,0) AS MONEY) AS VARCHAR(30)) AS A,'' AS B,'' AS C,'' AS D,'' AS E,'' AS F,'' AS G,'' AS H,'' AS I,'' AS J,'' AS K,'' AS L,'' AS M,'' AS N,'' AS O,'' AS P,'' AS Q,'' AS R,'' AS S,'' AS T,'' AS U,'' AS V,'' AS W,'' AS X,'' AS Y
FROM " + temp_main + @" a
INSERT #table3
SELECT 8 AS xuhao,'保证金：' + CAST(CAST(ISNULL(a.p_bz_sums,0) AS MONEY) AS VARCHAR(30)) AS A,'' AS B,'' AS C,'' AS D,'' AS E,'' AS F,'' AS G,'' AS H,'' AS I,'' AS J,'' AS K,'' AS L,'' AS M,'' AS N,'' AS O,'' AS P,'' AS Q,'' AS R,'' AS S,'' AS T,'' AS U,'' AS V,'' AS W,'' AS X,'' AS Y
FROM " + temp_main + @" a
INSERT #table3
SELECT 9 AS xuhao,'日期' AS A,'摘要' AS B,'发货地编号' AS C,'发货地名称' AS D,'收货地编号' AS E,'收货地名称' AS F,'数量' AS G,
       '零售金额' AS H,'平均折扣' AS I,'应收金额' AS J,'已收金额' AS K,'付款方式' AS L,'帐单号' AS M,'单据编号' AS N,'备注' AS O,
       '登账人' AS P,'单据类型' AS Q,'发货地助记码' AS R,'收货地助记码' AS S,'发货地一级编号' AS T,'发货地一级名称' AS U,'发货地一级助记码' AS V,
       '收货地一级编号' AS W,'收货地一级名称' AS X,'收货地一级助记码' AS Y
INSERT #table3
SELECT 10 AS xuhao,CONVERT(VARCHAR(10), sure_date, 120) AS A,st_zy AS B,setdepotid AS C,setdepot_name AS D,depotid AS E,depot_name AS F,nums AS G,
       xpsums AS H,discount AS I,CAST(ISNULL(yfsums,0) AS MONEY) AS J,CAST(ISNULL(yssums,0) AS MONEY) AS K,set_fktype AS L,code AS M,code AS N,comment AS O,
       sure_name AS P,selltype AS Q,setdepot_helpid AS R,depot_helpid AS S,setmerchantid AS T,setmerchant_name AS U,setmerchant_helpid AS V,
       merchantid AS W,merchant_name AS X,merchant_helpid AS Y
FROM " + temp_sub + @" a
WHERE a.d_type != 4  --排除订金收入
ORDER BY a.xuhao

INSERT #table3
SELECT 11 AS xuhao,'合计' AS A,count(1) AS B,'' AS C,'' AS D, '' AS E,'' AS F,
       SUM(a.nums) AS G,
       CAST(SUM(a.xpsums) AS MONEY) AS H,
       AVG(discount) AS I,
       CAST(SUM(yfsums) AS MONEY) AS J,
       CAST(SUM(yssums) AS MONEY) AS K,'' AS L,'' AS M,'' AS N,'' AS O,'' AS P,
       '' AS Q,'' AS R,'' AS S,'' AS T,'' AS U,'' AS V,'' AS W,'' AS X,'' AS Y
FROM " + temp_sub + @" a
WHERE a.d_type != 4  --排除订金收入

INSERT #table3
SELECT 12 AS xuhao,'为了及时核对双方的往来帐务，请收到对帐单后三天内确认回传，否则视为默认，谢谢！' AS A,'' AS B,'' AS C,'' AS D,'' AS E,'' AS F,'' AS G,'' AS H,'' AS I,
       '' AS J,'' AS K,'' AS L,'' AS M,'' AS N,'' AS O,'' AS P,'' AS Q,
       '' AS R,'' AS S,'' AS T,'' AS U,'' AS V,'' AS W,'' AS X,'' AS Y

SELECT A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R,S,T,U,V,W,X,Y FROM #table3
ORDER BY xuhao");

            // Binds the same four parameters as MerchantStatementExport2.
            return db.QueryTable(sb.ToString(), new object[] { new { filter_merchant = filter_merchant, filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value, company = company ?? "" } });
        }

        /// <summary>
        /// 订金对账单
        /// </summary>
        public DataTable DjStatementExport(DbBase db,CloudParamEntity p,string company)
        {
            //收支明细临时表
            StringBuilder sb = new StringBuilder();
            // Reads the merchant from p instead of taking an argument, and builds everything it
            // needs in temp tables inside the batch, so no earlier export call is required.
            // #merch_dj uses the same qcdj, djyf, djys and qmdj rules as MerchantStatementExport,
            // but reads view_u_certmch and view_u_certsub.
            sb.AppendLine(@"--计算订金
IF OBJECT_ID('tempdb..#merch_dj')<>0 DROP TABLE #merch_dj;
SELECT a.merchant_id,
	   SUM(CASE WHEN a.sure_date<@filter_begdate THEN ISNULL(b.yfsums,0)-ISNULL(b.yssums,0) END) AS qcdj,
	   SUM(CASE WHEN a.sure_date BETWEEN @filter_begdate AND @filter_enddate THEN ISNULL(b.yfsums,0) END) AS djyf,
	   SUM(CASE WHEN a.sure_date BETWEEN @filter_begdate AND @filter_enddate THEN ISNULL(b.yssums,0) END) AS djys,
	   SUM(ISNULL(b.yfsums,0)-ISNULL(b.yssums,0)) AS qmdj
INTO #merch_dj
FROM dbo.view_u_certmch a
INNER JOIN dbo.view_u_certsub b ON a.id=b.code
WHERE a.d_type=1 AND a.sure>0
AND a.sure_date <= @filter_enddate
AND a.merchant_id=@filter_merchant
GROUP BY a.merchant_id;

IF OBJECT_ID('tempdb..#merch_dj_main')<>0 DROP TABLE #merch_dj_main;
SELECT a.merchant_id,b.merchantid,b.s_name AS merchant_name,b.st_fax,b.st_lx_name,b.p_pzsums AS p_bz_sums,a.qcdj,a.djyf,a.djys,a.qmdj
,CASE WHEN ISNULL(a.djyf,0)>ISNULL(a.djys,0) THEN ISNULL(a.djyf,0)-ISNULL(a.djys,0) END AS wssums
,CASE WHEN ISNULL(a.djys,0)>ISNULL(a.djyf,0) THEN ISNULL(a.djys,0)-ISNULL(a.djyf,0) END  AS wfsums,b.comment
INTO #merch_dj_main
FROM #merch_dj a
INNER JOIN dbo.view_b_merchant b ON a.merchant_id=b.id
ORDER BY b.merchantid

--订金凭证明细
IF OBJECT_ID('tempdb..#merch_dj_sub')<>0 DROP TABLE #merch_dj_sub;
SELECT a.id,CONVERT(DATE,a.sure_date) AS sure_date,a.bill,a.set_date,a.set_fktype,a.account_name,b.st_km_name,b.st_zy,b.yfsums,b.yssums,a.code,a.sure_name,a.sure_date as sure_datetime,b.comment
INTO #merch_dj_sub
FROM dbo.view_u_certmch a
INNER JOIN dbo.view_u_certsub b ON a.id=b.code
WHERE a.merchant_id=@filter_merchant
	AND a.sure_date between @filter_begdate and @filter_enddate
	AND a.d_type=1 AND a.sure>0
ORDER BY a.sure_date

IF OBJECT_ID('tempdb..#table')<>0 DROP TABLE #table;
CREATE TABLE #table
(
	xuhao INT,
	A VARCHAR(100),
	B VARCHAR(100),
	C VARCHAR(100),
	D VARCHAR(100),
	E VARCHAR(100),
	F VARCHAR(100),
	G VARCHAR(100),
	H VARCHAR(100),
)
INSERT #table
SELECT 1 AS xuhao,@company + '订金对账单' AS A,'' AS B,'' AS C,'' AS D,'' AS E,'' AS F,'' AS G,'' AS H
UNION ALL
SELECT 2 AS xuhao,'加盟商名称：' + ISNULL(a.merchant_name,'') AS A,'' AS B,'' AS C,
				  '传真：' +ISNULL(a.st_fax,'') AS D,'' AS E,'' AS F,
				  '联系人：' + ISNULL(a.st_lx_name,'') AS G,'' AS H 
FROM #merch_dj_main a
INSERT #table
SELECT 3 AS xuhao,'统计日期：'+@filter_begdate+'至'+@filter_enddate AS A,'' AS B,'' AS C,
                  '保证金：' +CAST(ISNULL(a.p_bz_sums,0) AS VARCHAR(30)) AS D,'' AS E,'' AS F,
                  '备注：'+ISNULL(comment,'') AS G,'' AS H 
FROM #merch_dj_main a
INSERT #table
SELECT 4 AS xuhao,'期初订金：'+CAST(ISNULL(a.qcdj,0) AS VARCHAR(30)) AS A,'' AS B,'' AS C,
                  '' AS D,'' AS E,'' AS F,'' AS G,'' AS H
FROM #merch_dj_main a
INSERT #table
SELECT 5 AS xuhao,'日期' AS A,'摘要' AS B,'数量' AS C,'应收金额' AS D,'已收金额' AS E,'付款方式' AS F,'余额' AS G,'备注' AS H
INSERT #table
SELECT 6 AS xuhao,CONVERT(VARCHAR(19),sure_date,120) AS A,st_zy AS B,'' AS C,yfsums AS
 D,yssums AS E,set_fktype AS F,'' AS G,a.comment AS H
FROM #merch_dj_sub a
ORDER BY a.sure_date
INSERT #table
SELECT 7 AS xuhao,'本期发生额' AS A,'' AS B,'' AS C,SUM(ISNULL(a.yfsums,0)) AS D,SUM(ISNULL(a.yssums,0)) AS E,'' AS F,'' AS G,'' AS H
FROM #merch_dj_sub a
INSERT #table
SELECT 8 AS xuhao,'期末余额：'+CAST(ISNULL(a.qmdj,0) AS VARCHAR(30)) AS A,'' AS B,'' AS C,
                  '' AS D,'' AS E,'' AS F,'' AS G,'' AS H
FROM #merch_dj_main a
INSERT #table
SELECT 9 AS xuhao,'打印日期：' + CONVERT(VARCHAR(19),GETDATE(),120) AS A,'' AS B,'' AS C,
                  '打印人：' + @user_id AS D,'' AS E,'' AS F,
                  '对方确认人：' AS G,'' AS H
SELECT A,B,C,D,E,F,G,H FROM #table");

            // filter_merchant comes from p.Get("filter_merchant"), and @user_id comes from
            // p.UserId.
            return db.QueryTable(sb.ToString(), new object[] { new { filter_merchant = p.Get("filter_merchant").Value, filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value, company = company ?? "", user_id = Convert.ToString(p.UserId) ?? "" } });
        }


        /// <summary>
        /// Sums s_price*nums over the sub rows of one bill and returns the total both as spsums and
        /// as text from dbo.fn_getformatmoney. The header table is table_name, and the detail table
        /// is table_name with "sub" appended, linked through sub.code = header.id.
        /// </summary>
        public DbObject GetBillInfo(DbBase db, string id, string table_name)
        {
            StringBuilder sb = new StringBuilder();
            // For table_name "dbo.u_sell", this reads [dbo].[u_sell] joined to [dbo].[u_sellsub].
            // Because of the inner join and the GROUP BY, a bill with no sub rows returns nothing.
            sb.AppendLine(@"
SELECT a.id,MAX(a.comment) AS comment,SUM(b.s_price * b.nums) AS spsums,
       dbo.fn_getformatmoney(SUM(b.s_price * b.nums)) AS amount
FROM " + QuoteTableName(table_name, "") + @" AS a
INNER JOIN " + QuoteTableName(table_name, "sub") + @" AS b ON a.id = b.code 
WHERE a.id = @id
GROUP BY a.id");
            // Only @id is a real parameter; the table names are spliced into the SQL text after
            // bracketing.
            return db.QueryItem(sb.ToString(), new object[] { new { id } });
        }

        /// <summary>
        /// Splits a possibly schema-qualified name on '.', appends suffix to the last part, and
        /// wraps every part in square brackets.
        /// </summary>
        private static string QuoteTableName(string table_name, string suffix)
        {
            // A null table_name becomes an empty string. Splitting that gives a single empty part,
            // so the result is "[]" or "[sub]".
            string[] parts = (table_name ?? "").Split('.');
            // The suffix goes only on the object name, never on the schema, so "dbo.u_sell" with
            // "sub" becomes u_sellsub under dbo.
            parts[parts.Length - 1] += suffix;
            for (int i = 0; i < parts.Length; i++)
            {
                // A ']' inside a part is doubled, following SQL Server's escaping for bracketed
                // identifiers, so a part "a]b" becomes "[a]]b]" and cannot close the bracket
                // early.
                parts[i] = "[" + parts[i].Replace("]", "]]") + "]";
            }
            // Rejoins the parts with '.'. A name whose own text contains a dot has already been
            // split, so each piece is bracketed separately.
            return string.Join(".", parts);
        }
    }
}
