/*
 * Builds supplier reconciliation reports from stock-in, return and certificate records in SQL
 * Server, and records which bills a user has marked as reconciled. QueryReport2 totals balances
 * per supplier and flags suppliers whose bills are not all reconciled. QuerySubReport2 lists one
 * supplier's bills with their status from c_ygs_gysdzsub. InsertRecond writes rows for selected
 * bills into that same table, which is where both queries read their status back from.
 * QueryCertSub and QueryBillSub drill into a single certificate or stock bill. Each method runs
 * one T-SQL batch, with dates and supplier id passed as named parameters taken from the
 * CloudParamEntity filter values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// Holds no fields of its own, so every method depends only on its arguments and the database;
    /// temp tables live only for the batch that creates them.
    /// </summary>
    public class DASupperCheck: Cloud.Public.Entity.BaseBusiness
    {
        /// <summary>
        /// Returns a one-row, one-column table holding the first day of the week that contains
        /// date.
        /// </summary>
        public DataTable GetDatetime(DbBase db, string date)
        {
            string sql = "";
            // With DATEFIRST 7 (Sunday = 1), a Wednesday gives weekday 4, so @da = 3 and the
            // result is the date minus 2, a Monday. A Sunday gives @da = 0 and the date minus 6,
            // the previous Monday. A different DATEFIRST shifts which day comes back.
            sql = @"
declare @day date
set @day=@date
declare @da int
set @da=datepart(weekday,@day)-1
if(@da=0)
begin
   select dateadd(d,-6,@day) 
end
else
begin
select dateadd(d,-@da+1,@day) 
end
";

            // The date string is sent as the @date parameter, and the server converts it when it
            // assigns @day; a string it cannot read as a date fails in that conversion.
            return db.QueryTable(sql, new { date = date });

        }

        /// <summary>
        /// Returns one row per supplier with an opening balance, in-range movements, a closing
        /// balance and a reconciled/unreconciled status for the filter_begdate to filter_enddate
        /// range.
        /// </summary>
        public DataTable QueryReport2(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // AddPowerSupplier is applied to the builder before the script is appended, and the
            // script's joins on #supp rely on that table existing with an id column when the batch
            // runs.
            sb.AddPowerSupplier(p);
            // #temp gathers each confirmed bill id (sure > 0) dated in range from the three view
            // pairs. #temp_states then keeps any supplier that has a bill with no c_ygs_gysdzsub
            // row or with states 0. A supplier with no bills in range also lands there, because
            // the left joins leave c.states null. Balances use every bill up to @enddate, not just
            // those in range. The opening balance qcsums counts earlier bills as in_sums - tc_sums
            // + yfsums - yssums. For example, earlier in 100, tc 20, ys 30 gives qcsums 50.
            sb.AppendLine(@"DECLARE @begdate DATETIME,@enddate DATETIME;
SET @begdate = @filter_begdate;
SET @enddate = @filter_enddate;

IF OBJECT_ID('tempdb..#temp') <> 0 DROP TABLE #temp;
CREATE TABLE #temp
(
	id BIGINT,
	supplier_id BIGINT
)
--入库
INSERT INTO #temp(id,supplier_id)
SELECT a.id,a.supplier_id
FROM view_u_indepot AS a
INNER JOIN dbo.view_u_indepotsub AS b ON a.id = b.code
INNER JOIN #supp AS c ON a.supplier_id = c.id
WHERE a.sure > 0 AND a.sure_date BETWEEN @begdate AND @enddate
GROUP BY a.id, a.supplier_id
--退厂
INSERT INTO #temp(id,supplier_id)
SELECT a.id,a.supplier_id
FROM dbo.view_u_outdepot AS a
INNER JOIN dbo.view_u_outdepotsub AS b ON a.id = b.code
INNER JOIN #supp AS c ON a.supplier_id = c.id
WHERE a.sure > 0 AND a.sure_date BETWEEN @begdate AND @enddate
GROUP BY a.id,a.supplier_id
--凭证
INSERT INTO #temp(id,supplier_id)
SELECT a.id,a.supplier_id
FROM dbo.view_u_certsup AS a
INNER JOIN dbo.view_u_certsub AS b ON a.id = b.code
INNER JOIN #supp AS c ON a.supplier_id = c.id
WHERE a.sure > 0 AND a.sure_date BETWEEN @begdate AND @enddate
GROUP BY a.id, b.st_zy, a.supplier_id

IF OBJECT_ID('tempdb..#temp_states') <> 0 DROP TABLE #temp_states;
SELECT a.id AS supplier_id
INTO #temp_states
FROM #supp AS a 
LEFT JOIN #temp AS b ON a.id = b.supplier_id
LEFT JOIN c_ygs_gysdzsub AS c ON b.supplier_id = c.supplier_id AND b.id = c.bill_id
WHERE ISNULL(c.states, 0) = 0
GROUP BY a.id

IF OBJECT_ID('tempdb..#temp_main') <> 0 DROP TABLE #temp_main;
DECLARE @s NUMERIC(18,6),@n INT;
WITH sub AS 
(
	--入库
	SELECT CAST(a.sure_date AS DATE) AS sure_date,a.supplier_id,CAST(SUM(b.nums*b.s_price) AS NUMERIC(18,6)) AS in_sums,
		@s AS tc_sums,@s AS yfsums,@s AS yssums,SUM(b.nums) AS nums
	FROM view_u_indepot a,dbo.view_u_indepotsub b
	WHERE a.id = b.code AND a.sure > 0
		AND a.sure_date <= @enddate
        and a.supplier_id in(select id from #supp)
	GROUP BY CAST(a.sure_date AS DATE),a.supplier_id
	UNION ALL
	--退厂
	SELECT CAST(a.sure_date AS DATE) AS sure_date,a.supplier_id,@s AS in_sums,SUM(b.nums*b.s_price) AS tc_sums,
		@s AS yfsums,@s AS yssums,SUM(b.nums) AS nums
	FROM dbo.view_u_outdepot a,dbo.view_u_outdepotsub b
	WHERE a.id = b.code AND a.sure > 0
		AND a.sure_date <= @enddate
        and a.supplier_id in(select id from #supp)
	GROUP BY CAST(a.sure_date AS DATE),a.supplier_id	
	UNION ALL
	SELECT CAST(a.sure_date AS DATE) AS sure_date,a.supplier_id,@s AS in_sums,@s AS tc_sums,
		b.yfsums,b.yssums,@n AS nums
	FROM dbo.view_u_certsup a,dbo.view_u_certsub b
	WHERE a.id = b.code AND a.sure > 0 AND a.sure_date <= @enddate
        and a.supplier_id in(select id from #supp)
)
SELECT ROW_NUMBER()OVER(ORDER BY b.supplierid) AS xuhao,
	'已对账' AS states,b.supplierid,b.s_name AS s_name,MAX(b.helpid) AS helpid,a.supplier_id,
	SUM(CASE WHEN a.sure_date<@begdate THEN ISNULL(a.in_sums,0)-ISNULL(a.tc_sums,0)+ISNULL(a.yfsums,0)-ISNULL(a.yssums,0) END) AS qcsums,
	SUM(CASE WHEN a.sure_date BETWEEN @begdate AND @enddate THEN a.in_sums END) AS shsums,
	SUM(CASE WHEN a.sure_date BETWEEN @begdate AND @enddate THEN a.yfsums END) AS yfsums,
	SUM(CASE WHEN a.sure_date BETWEEN @begdate AND @enddate THEN a.tc_sums END) AS thsums,
	SUM(CASE WHEN a.sure_date BETWEEN @begdate AND @enddate THEN a.yssums END) AS yssums,
	SUM(ISNULL(a.in_sums,0)-ISNULL(a.tc_sums,0)+ISNULL(a.yfsums,0)-ISNULL(a.yssums,0)) AS qmsums,'N' AS check_states,
    ISNULL(SUM(CASE WHEN a.sure_date<@begdate THEN ISNULL(a.in_sums,0)-ISNULL(a.tc_sums,0)+ISNULL(a.yfsums,0)-ISNULL(a.yssums,0) END) ,0) - 
    ISNULL(SUM(CASE WHEN a.sure_date BETWEEN @begdate AND @enddate THEN a.yfsums END) ,0) AS up_month_balance
INTO #temp_main
FROM sub a
LEFT JOIN dbo.b_supplier b ON a.supplier_id = b.id
GROUP BY a.supplier_id,b.supplierid,b.s_name;

UPDATE a SET a.states = '未对帐'
FROM #temp_main AS a
INNER JOIN #temp_states AS b ON a.supplier_id = b.supplier_id

SELECT * FROM #temp_main");
            // Both dates come from the filter parameters' Value and fill @filter_begdate and
            // @filter_enddate. Because BETWEEN is inclusive, a bill dated exactly at @enddate
            // counts as in range.
            return sb.QueryTable(new { filter_begdate=p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value});
        }

        /// <summary>
        /// Marks the bills listed in json as reconciled for one supplier and date range by
        /// inserting rows with states 1 into c_ygs_gysdzsub, stamped with sure_name and the server
        /// time.
        /// </summary>
        public void InsertRecond(DbReport db, string json,string sure_name, CloudParamEntity p)
        {
            var ids = new List<string>();
            // json is read as a comma-separated list of bill ids, not parsed as JSON. A null value
            // is treated as empty, which still yields one quoted empty entry, so the IN list built
            // below is never syntactically empty.
            foreach (string part in (json ?? "").Split(','))
            {
                // Strips whitespace first, then surrounding single or double quotes. For example,
                // the part  "B2" becomes B2, and 'A1' becomes A1.
                string bill = part.Trim().Trim('\'', '"');
                // Doubles any embedded single quote and wraps the id in single quotes, so A1
                // becomes 'A1' and O'K becomes 'O''K'.
                ids.Add("'" + bill.Replace("'", "''") + "'");
            }
            // The list, for example 'A1','B2', is spliced straight into the MERGE text below as
            // the contents of the IN list.
            string billIds = string.Join(",", ids);

            // #main is built the same way as in QuerySubReport2: stock-in value is folded into
            // yfsums and return value into yssums. The MERGE source keeps listed bills whose
            // c_ygs_gysdzsub row is missing or has a states value other than 1. The MERGE then
            // matches on bill_id alone and has only a NOT MATCHED branch. As a result, a bill that
            // already has any row is left as it is, and only bills with no row get a new row with
            // states 1 and an id from dbo.func_newid().
            string sql = @"
DECLARE @begdate DATETIME,@enddate DATETIME,@supplier_id VARCHAR(100);
SET @begdate = @filter_begdate;
SET @enddate = @filter_enddate;
SET @supplier_id = @filter_supplier_id

DECLARE @s NUMERIC(18,6),@n INT;

IF OBJECT_ID('tempdb..#main') <> 0 DROP TABLE #main;
WITH sub AS (
	--入库
	SELECT   a.id, MAX(a.code) AS code, CAST('商品入库' AS VARCHAR(100)) AS d_type, MAX(a.sure_date) AS sure_date, a.supplier_id,
			CAST(SUM(b.nums * b.s_price) AS NUMERIC(18, 6)) AS in_sums, @s AS tc_sums, @s AS yfsums, @s AS yssums, SUM(b.nums) AS znums,
			'应付' + MAX(a.code) + '生产入库单货款' AS st_zy, MAX(a.cr_name) AS cr_name, MAX(a.cr_date) AS cr_date, MAX(a.sure_name) AS sure_name,
			MAX(a.comment) AS comment, CAST('1' AS VARCHAR(10)) AS formtype
	FROM     view_u_indepot a ,
			dbo.view_u_indepotsub b
	WHERE    a.id = b.code
			AND a.sure > 0
			AND a.sure_date BETWEEN @begdate AND @enddate
			AND a.supplier_id = @supplier_id
	GROUP BY a.id, a.supplier_id
	UNION ALL
	--退厂
	SELECT   a.id, MAX(a.code) AS code, CAST('商品退厂' AS VARCHAR(100)) AS d_type, MAX(a.sure_date) AS sure_date, a.supplier_id, @s AS in_sums,
			SUM(b.nums * b.s_price) AS tc_sums, @s AS yfsums, @s AS yssums, SUM(b.nums) AS znums, '应付' + MAX(a.code) + '次品退货单货款' AS st_zy,
			MAX(a.cr_name) AS cr_name, MAX(a.cr_date) AS cr_date, MAX(a.sure_name) AS sure_name, MAX(a.comment) AS comment,
			CAST('1' AS VARCHAR(10)) AS formtype
	FROM     dbo.view_u_outdepot a ,
			dbo.view_u_outdepotsub b
	WHERE    a.id = b.code
			AND a.sure > 0
			AND a.sure_date BETWEEN @begdate AND @enddate
			AND a.supplier_id = @supplier_id
	GROUP BY a.id, a.supplier_id
	UNION ALL
	SELECT   a.id, MAX(a.code) AS code, CAST('付款凭证' AS VARCHAR(100)) AS d_type, MAX(a.sure_date) AS sure_date, a.supplier_id, @s AS in_sums,
			@s AS tc_sums, SUM(b.yfsums) AS yfsums, SUM(b.yssums) AS yssums, @n AS znums, b.st_zy, MAX(a.cr_name) AS cr_name,
			MAX(a.cr_date) AS cr_date, MAX(a.sure_name) AS sure_name, MAX(a.comment) AS comment, CAST('0' AS VARCHAR(10)) AS formtype
	FROM     dbo.view_u_certsup a ,
			dbo.view_u_certsub b
	WHERE    a.id = b.code
			AND a.sure > 0
			AND a.sure_date BETWEEN @begdate AND @enddate
			AND a.supplier_id = @supplier_id
	GROUP BY a.id, b.st_zy, a.supplier_id 
)
SELECT  a.id AS bill_id, a.code, a.d_type, a.sure_date, a.supplier_id, a.st_zy, a.znums, ISNULL(a.in_sums, 0) + ISNULL(a.yfsums, 0) AS yfsums,
ISNULL(a.tc_sums, 0) + ISNULL(a.yssums, 0) AS yssums, a.cr_name, a.cr_date, a.sure_name, a.comment, a.formtype
INTO #main
FROM sub a;

MERGE INTO c_ygs_gysdzsub AS t
USING (
	SELECT DISTINCT a.bill_id, a.d_type, a.supplier_id
	FROM #main AS a
	LEFT JOIN c_ygs_gysdzsub AS b ON a.supplier_id = b.supplier_id AND a.bill_id = b.bill_id
	WHERE a.bill_id IN (" + billIds + @")
	AND ISNULL(b.states,0) != 1
) AS s ON t.bill_id = s.bill_id
WHEN NOT MATCHED THEN
INSERT ( id, bill_id, d_type, supplier_id, states, sure_date, sure_name)
VALUES ( dbo.func_newid(), s.bill_id, s.d_type, s.supplier_id, 1, GETDATE(), @sure_name);";
  
           
            // Runs the batch through db.Execute rather than a SqlBuilderEntity, and returns
            // nothing, so the caller gets no count of inserted rows.
            db.Execute(sql, new { filter_supplier_id = p.Get("filter_supplier_id").Value,
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
                sure_name = sure_name
            });
        }

        /// <summary>
        /// Lists every confirmed bill for one supplier in the date range, one row per stock-in
        /// bill, return bill or certificate summary line, along with its reconciliation status and
        /// date.
        /// </summary>
        public DataTable QuerySubReport2(DbReport db, CloudParamEntity p)
        {
            
            var sb = new SqlBuilderEntity(db);

            // Certificates are grouped by id and st_zy, so one certificate with two different
            // st_zy values gives two rows. The LEFT JOIN keeps bills that have no c_ygs_gysdzsub
            // row and labels them with the ELSE status literal. A bill with several matching rows
            // appears once per row. Rows are numbered by sure_date, then code.
            sb.AppendLine(@"
DECLARE @begdate DATETIME,@enddate DATETIME,@supplier_id VARCHAR(100);
SET @begdate = @filter_begdate;
SET @enddate = @filter_enddate;
SET @supplier_id = @filter_supplier_id;
DECLARE @s NUMERIC(18, 6),@n INT;

IF OBJECT_ID('tempdb..#main') <> 0 DROP TABLE #main;
WITH sub AS (
	--入库
	SELECT a.id, MAX(a.code) AS code, CAST('商品入库' AS VARCHAR(100)) AS d_type, MAX(a.sure_date) AS sure_date, a.supplier_id,
			CAST(SUM(b.nums * b.s_price) AS NUMERIC(18, 6)) AS in_sums, @s AS tc_sums, @s AS yfsums, @s AS yssums, SUM(b.nums) AS znums,
			'应付' + MAX(a.code) + '生产入库单货款' AS st_zy, MAX(a.cr_name) AS cr_name, MAX(a.cr_date) AS cr_date, MAX(a.sure_name) AS sure_name,
			MAX(a.comment) AS comment, CAST('1' AS VARCHAR(10)) AS formtype
	FROM view_u_indepot a,dbo.view_u_indepotsub b
	WHERE a.id = b.code
		  AND a.sure > 0
		  AND a.sure_date BETWEEN @begdate AND @enddate
		  AND a.supplier_id = @supplier_id
	GROUP BY a.id, a.supplier_id
	UNION ALL
	--退厂
	SELECT a.id, MAX(a.code) AS code, CAST('商品退厂' AS VARCHAR(100)) AS d_type, MAX(a.sure_date) AS sure_date, a.supplier_id, @s AS in_sums,
			SUM(b.nums * b.s_price) AS tc_sums, @s AS yfsums, @s AS yssums, SUM(b.nums) AS znums, '应付' + MAX(a.code) + '次品退货单货款' AS st_zy,
			MAX(a.cr_name) AS cr_name, MAX(a.cr_date) AS cr_date, MAX(a.sure_name) AS sure_name, MAX(a.comment) AS comment,
			CAST('1' AS VARCHAR(10)) AS formtype
	FROM dbo.view_u_outdepot a,dbo.view_u_outdepotsub b
	WHERE a.id = b.code
		  AND a.sure > 0
		  AND a.sure_date BETWEEN @begdate AND @enddate
		  AND a.supplier_id = @supplier_id
	GROUP BY a.id, a.supplier_id
	UNION ALL
	SELECT a.id, MAX(a.code) AS code, CAST('付款凭证' AS VARCHAR(100)) AS d_type, MAX(a.sure_date) AS sure_date, a.supplier_id, @s AS in_sums,
			@s AS tc_sums, SUM(b.yfsums) AS yfsums, SUM(b.yssums) AS yssums, @n AS znums, b.st_zy, MAX(a.cr_name) AS cr_name,
			MAX(a.cr_date) AS cr_date, MAX(a.sure_name) AS sure_name, MAX(a.comment) AS comment, CAST('0' AS VARCHAR(10)) AS formtype
	FROM dbo.view_u_certsup a,dbo.view_u_certsub b
	WHERE a.id = b.code
		  AND a.sure > 0
		  AND a.sure_date BETWEEN @begdate AND @enddate
		  AND a.supplier_id = @supplier_id
	GROUP BY a.id, b.st_zy, a.supplier_id 
)
SELECT a.id AS bill_id,a.code,a.d_type,a.sure_date,a.supplier_id,a.st_zy,a.znums,ISNULL(a.in_sums, 0) + ISNULL(a.yfsums, 0) AS yfsums,
       ISNULL(a.tc_sums, 0) + ISNULL(a.yssums, 0) AS yssums,a.cr_name,a.cr_date,a.sure_name,a.comment,a.formtype
INTO #main
FROM sub a;

SELECT ROW_NUMBER() OVER(ORDER BY a.sure_date,a.code) AS xuhao,CASE b.states WHEN 1 THEN '已对账' ELSE '未对账' END states,
       b.sure_date AS suredate,a.sure_date,a.d_type,a.code,a.st_zy,a.znums,a.yfsums,
       a.yssums,cr_name,cr_date,a.sure_name,a.comment,a.formtype,a.bill_id,a.supplier_id,'N' AS check_states
FROM #main a
LEFT JOIN c_ygs_gysdzsub b ON a.supplier_id = b.supplier_id AND a.bill_id = b.bill_id;");
            // The three named values fill @filter_supplier_id, @filter_begdate and
            // @filter_enddate. The supplier id is compared against supplier_id, with no #supp
            // filter as in QueryReport2.
            return sb.QueryTable(new { filter_supplier_id=p.Get("filter_supplier_id").Value,
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value});
        }


        /// <summary>
        /// Returns the lines of one certificate, identified by id, joined with its supplier,
        /// numbered by code. All rows carry formtype '0', which matches the certificate rows in the
        /// bill lists above.
        /// </summary>
        public DataTable QueryCertSub(DbReport db, CloudParamEntity param, string id)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            // Reads the u_certsup, u_certsub and b_supplier base tables with NOLOCK, so rows from
            // uncommitted transactions can appear. The inner joins drop lines whose supplier is
            // not in b_supplier.
            sb.AppendLine(@"SELECT ROW_NUMBER() over(order by t_m.code)xuhao, t_m.code ,
                                                        t_mc.supplierid ,
                                                        t_mc.s_name merchantname ,
                                                        t_m.set_fktype ,
                                                        CAST(t_m.set_date AS DATE) set_date ,
                                                        t_sub.boxid ,
                                                        t_sub.st_km_code ,
                                                        t_sub.st_km_name ,
                                                        t_sub.st_zy ,
                                                        t_sub.yfsums ,
                                                        t_sub.yssums ,
                                                        CAST(t_m.sure_date AS DATE) sure_date ,
                                                        t_m.sure_name ,
                                                        t_m.comment ,
                                                        t_sub.comment sub_comment ,
                                                        '0' formtype                                     
                                                FROM    dbo.u_certsup t_m (NOLOCK) ,
                                                        dbo.u_certsub t_sub (NOLOCK) ,
                                                        dbo.b_supplier t_mc (NOLOCK)
                                                WHERE   t_m.id = t_sub.code
                                                        AND t_m.supplier_id = t_mc.id
                                                        AND t_m.id = @id;");

            // id is passed as a parameter, so an id with no certificate gives an empty table
            // rather than an error.
            return sb.QueryTable(new { id = id });

        }

        /// <summary>
        /// Returns the lines of one stock bill for one supplier, either totalled per style or
        /// pivoted with one column per size, depending on formtype.
        /// </summary>
        public DataSet QueryBillSub(DbReport db, CloudParamEntity param,string id,string supplier_id, string formtype)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Lines are taken from both u_indepot and u_outdepot with the same @id, so if that id
            // exists in both tables, both sets of lines are included. Each sum is nums times the
            // matching price. hcsums comes from the style's h_cost through LEFT JOINs and is NULL
            // when no style is found. setdepot_id holds the bill's supplier_id, which is what
            // @supplier_id is checked against later.
            sb.AppendLine(@"
IF OBJECT_ID('tempdb..#billsub') <> 0 DROP TABLE #billsub;
CREATE TABLE #billsub
(
  code VARCHAR(50) ,
  d_type VARCHAR(50) ,
  setdepot_id VARCHAR(50) ,
  depot_id VARCHAR(50) ,
  clothing_id VARCHAR(50) ,
  nums INT ,
  j_price NUMERIC(18, 6) ,
  jpsums NUMERIC(18, 6) ,
  h_cost NUMERIC(18, 6) ,
  hcsums NUMERIC(18, 6) ,
  x_price NUMERIC(18, 6) ,
  xpsums NUMERIC(18, 6) ,
  discount NUMERIC(18, 6) ,
  s_price NUMERIC(18, 6) ,
  spsums NUMERIC(18, 6) ,
  cost_sp_sums NUMERIC(18, 6) ,
  sure_date DATE ,
  sure_name VARCHAR(50) ,
  comment VARCHAR(500) ,
  formtype VARCHAR(50) ,
  style_comment VARCHAR(50)
);
    
--入库业务
INSERT  INTO #billsub(code,d_type,hcsums,h_cost,setdepot_id,depot_id,clothing_id,nums,j_price,jpsums,x_price,xpsums,discount,s_price,spsums,sure_date,
                      sure_name,comment,formtype,style_comment)
SELECT  i.code,'入库业务' d_type,style.h_cost*nums AS hcsums,style.h_cost,i.supplier_id setdepot_id,i.depot_id,isub.clothing_id,isub.nums,isub.j_price,
        isub.nums*isub.j_price AS jpsums,isub.x_price,isub.nums*isub.x_price AS xpsums,isub.discount,isub.s_price,isub.s_price*isub.nums AS spsums,
        CAST(i.sure_date AS DATE) sure_date,i.sure_name,i.comment,'1' formtype,style.comment AS style_comment
FROM    dbo.u_indepot i ( NOLOCK ) ,
        dbo.u_indepotsub isub ( NOLOCK )
LEFT JOIN b_clothing clo ON isub.clothing_id=clo.id
LEFT JOIN b_style style ON clo.style_id=style.id
WHERE   i.id=isub.code AND i.id=@id;

--退厂业务
INSERT  INTO #billsub(code,d_type,hcsums,h_cost,setdepot_id,depot_id,clothing_id,nums,j_price,jpsums,x_price,xpsums,discount,s_price,spsums,sure_date,
                      sure_name,comment,formtype,style_comment)
SELECT  oi.code,'退厂业务' d_type,style.h_cost*nums AS hcsums,style.h_cost,oi.supplier_id setdepot_id,oi.depot_id,oisub.clothing_id,oisub.nums,oisub.j_price,
        oisub.nums*oisub.j_price AS jpsums,oisub.x_price,oisub.nums*oisub.x_price AS xpsums,oisub.discount,oisub.s_price,oisub.s_price*oisub.nums AS spsums,
        CAST(oi.sure_date AS DATE) sure_date,oi.sure_name,oi.comment,'1' formtype,style.comment AS style_comment
FROM    dbo.u_outdepot oi ( NOLOCK ) ,
        dbo.u_outdepotsub oisub ( NOLOCK )
LEFT JOIN b_clothing clo ON oisub.clothing_id=clo.id
LEFT JOIN b_style style ON clo.style_id=style.id
WHERE   oi.id=oisub.code AND oi.id=@id;");
            // Only an exact match on this literal selects the per-style totals; any other
            // formtype, null included, gets the size pivot.
            if (formtype == "按款式汇总")
            {
              // The inner joins to supplier, depot, clothing and style drop lines with a missing
              // lookup. cost_sp_sums is the sum of hcsums minus spsums, with nulls counted as 0.
              // The trailing SELECT that returns no rows gives this branch a second, empty result
              // set, so the DataSet has two tables in both branches.
              sb.AppendLine(@"
IF OBJECT_ID('tempdb..#main')<>0 DROP TABLE #main;
--返回数据
SELECT bs.code,bs.d_type,setdpt.supplierid setdepotid,setdpt.s_name setdepotname,dpt.depotid,dpt.s_name depotname,
       s.styleid,s.s_name AS stylename,bs.nums,bs.h_cost,bs.hcsums,bs.j_price,bs.jpsums,bs.x_price,bs.xpsums,
       bs.discount,bs.s_price,bs.spsums,bs.sure_date,bs.sure_name,bs.comment,bs.formtype,bs.style_comment
INTO #main
FROM #billsub bs ,
     dbo.b_supplier setdpt ( NOLOCK ) ,
     dbo.b_depot dpt ( NOLOCK ) ,
     dbo.b_clothing clt ( NOLOCK ) ,
     dbo.b_style s ( NOLOCK )
WHERE bs.setdepot_id=setdpt.id AND bs.depot_id=dpt.id AND bs.clothing_id=clt.id AND clt.style_id=s.id AND bs.setdepot_id=@supplier_id;

SELECT ROW_NUMBER() OVER (ORDER BY a.styleid) xuhao,a.code,
       MAX(a.d_type) AS d_type,MAX(a.setdepotid) AS setdepotid,MAX(a.setdepotname) AS setdepotname,
       MAX(a.depotid) AS depotid,MAX(a.depotname) AS depotname,
       a.styleid,MAX(a.stylename) AS stylename,SUM(a.nums) AS znums,
       MAX(a.h_cost) AS h_cost,SUM(a.hcsums) AS hcsums,MAX(a.j_price) AS j_price,
       SUM(a.jpsums) AS jpsums,MAX(a.x_price) AS x_price,
       SUM(a.xpsums) AS xpsums,MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,
       SUM(a.spsums) AS spsums,MAX(a.sure_date) AS sure_date,MAX(a.sure_name) AS sure_name,
       MAX(a.comment) AS comment,MAX(a.formtype) AS formtype,
       MAX(a.style_comment) AS style_comment,SUM(ISNULL(a.hcsums,0) - ISNULL(a.spsums,0)) AS cost_sp_sums
FROM #main a
GROUP BY a.code,a.styleid;

SELECT 1
WHERE 1 = 2");
            }
            else
            {
                // #size sums quantities per style, colour, size and showorder. @size, @cols and
                // @size_sums are built by string concatenation. For sizes S and M this gives
                // [S],[M], then [S] INT,[M] INT, then ISNULL([S],0)+ISNULL([M],0). The size
                // columns are only known at run time, so the PIVOT, the ALTER TABLE on #sub and
                // the INSERT into it run through EXEC. When #size has no rows, @size stays NULL,
                // #sub keeps only styleid and colorid with no rows, and the inner join into #Count
                // returns nothing. The #sub size totals are per style and colour across every code
                // in #main.
                sb.AppendLine(@"
IF OBJECT_ID('tempdb..#main')<>0 DROP TABLE #main;
--返回数据
SELECT  bs.code,bs.d_type,setdpt.supplierid setdepotid,setdpt.s_name setdepotname,dpt.depotid,dpt.s_name depotname,s.styleid,s.s_name stylename,cl.colorid,
        cl.colorname,sz.sizename,sz.showorder,bs.nums,bs.h_cost,bs.hcsums,bs.j_price,bs.jpsums,bs.x_price,bs.xpsums,bs.discount,bs.s_price,bs.spsums,
        bs.sure_date,bs.sure_name,bs.comment,bs.formtype,bs.style_comment
INTO    #main
FROM    #billsub bs ,
        dbo.b_supplier setdpt ( NOLOCK ) ,
        dbo.b_depot dpt ( NOLOCK ) ,
        dbo.b_clothing clt ( NOLOCK ) ,
        dbo.b_style s ( NOLOCK ) ,
        dbo.b_color cl ( NOLOCK ) ,
        dbo.b_size sz ( NOLOCK )
WHERE   bs.setdepot_id=setdpt.id AND bs.depot_id=dpt.id AND bs.clothing_id=clt.id AND clt.style_id=s.id AND clt.color_id=cl.id AND clt.size_id=sz.id AND bs.setdepot_id=@supplier_id;
										
IF OBJECT_ID('tempdb..#size')<>0 DROP TABLE #size;
SELECT styleid,colorid,sizename,SUM(nums) nums,showorder
INTO #size
FROM #main
GROUP BY styleid,colorid,sizename,showorder
ORDER BY showorder; 

IF OBJECT_ID('tempdb..#sub')<>0 DROP TABLE #sub;
SELECT TOP 0 styleid,colorid INTO #sub FROM #size;
DECLARE @sql VARCHAR(8000);
DECLARE @size VARCHAR(8000);
DECLARE @cols VARCHAR(8000);
SELECT @size=ISNULL(@size+',','')+QUOTENAME(sizename)
FROM #size
GROUP BY sizename;
SELECT @cols=ISNULL(@cols+',','')+QUOTENAME(sizename)+' INT'
FROM #size
GROUP BY sizename;

DECLARE @size_sums VARCHAR(8000);
SELECT @size_sums = ISNULL(@size_sums+'+ISNULL(','ISNULL(')+QUOTENAME(sizename)+',0)'
FROM #size
GROUP BY sizename;

SET @sql='
SELECT *,'+ @size_sums +' AS znums
FROM (
    SELECT styleid,colorid,sizename,nums 
    FROM #size
) AS a 
PIVOT (SUM(nums) FOR sizename IN  ('+@size+')) AS pvt';
IF @size IS NOT NULL
BEGIN
EXEC ('ALTER TABLE #sub ADD '+@cols+',znums INT');
EXEC ('INSERT INTO #sub(styleid,colorid,'+@size+',znums) SELECT styleid,colorid,'+@size+',znums FROM ('+@sql+') t');
END

IF OBJECT_ID('tempdb..#Count')<>0 DROP TABLE #Count;
SELECT a.code,a.d_type,a.setdepotid,a.setdepotname,a.depotid,a.depotname,a.stylename,a.colorname,b.*,a.h_cost,a.hcsums,a.j_price,a.jpsums,a.x_price,
        a.xpsums,a.discount,a.s_price,a.spsums,a.sure_date,a.sure_name,a.comment,a.formtype,a.style_comment,ISNULL(a.hcsums,0) - ISNULL(a.spsums,0) AS cost_sp_sums
INTO #Count
FROM (
    SELECT ROW_NUMBER() OVER (ORDER BY k1.styleid) xuhao,k1.code,
           MAX(k1.d_type) AS d_type,MAX(k1.setdepotid) AS setdepotid,MAX(k1.setdepotname) AS setdepotname,
           MAX(k1.depotid) AS depotid,MAX(k1.depotname) AS depotname,
           k1.styleid,MAX(k1.stylename) AS stylename,
	       k1.colorid,MAX(k1.colorname) AS colorname,
	       MAX(k1.h_cost) AS h_cost,SUM(k1.hcsums) AS hcsums,MAX(k1.j_price) AS j_price,
           SUM(k1.jpsums) AS jpsums,MAX(k1.x_price) AS x_price,
           SUM(k1.xpsums) AS xpsums,MAX(k1.discount) AS discount,MAX(k1.s_price) AS s_price,
           SUM(k1.spsums) AS spsums,MAX(k1.sure_date) AS sure_date,MAX(k1.sure_name) AS sure_name,
           MAX(k1.comment) AS comment,MAX(k1.formtype) AS formtype,
           MAX(k1.style_comment) AS style_comment,SUM(ISNULL(k1.hcsums,0) - ISNULL(k1.spsums,0)) AS cost_sp_sums
    FROM #main AS k1
    GROUP BY k1.code,k1.styleid,colorid
) AS a
INNER JOIN #sub b ON ( a.styleid=b.styleid AND a.colorid=b.colorid );

SELECT ROW_NUMBER() OVER ( ORDER BY styleid, colorid ) xuhao,*
FROM #Count
ORDER BY styleid,colorid;

SELECT DISTINCT showorder,sizename
FROM #size
ORDER BY showorder;");
            }

           
            

            // Both id and supplier_id are bound as parameters. In the pivot branch, the first
            // table holds the per-style and per-colour rows with one column per size, and the
            // second table lists the size names in showorder for use as column headers.
            return sb.QueryDataSet(new { id = id, supplier_id = supplier_id });
        }



     
    }
}
