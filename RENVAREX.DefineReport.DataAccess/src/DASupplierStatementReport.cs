/*
 * Builds SQL Server batches for a supplier statement: a balance summary for each supplier, a
 * document list for one supplier over a period, and line detail for a single goods document or a
 * single voucher. Each method creates its own SqlBuilderEntity over the given DbReport and appends
 * one batch that writes its result INTO @@temptable. It binds values read from the
 * CloudParamEntity through an anonymous object passed to Execute, then returns the builder's
 * TableName, either bare or wrapped as a from clause. Rows come from goods receipts, factory
 * returns and vouchers, and formtype '1' marks goods documents while '0' marks vouchers. The
 * methods share no fields, so they can be called in any order.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Holds no fields. Each query's state lives in its own SqlBuilderEntity and in the temporary
    /// tables of the batch it runs, so one instance can serve repeated calls.
    /// </summary>
    public class DASupplierStatementReport
    {
        public string QueryReport2(DbReport db, CloudParamEntity p)
        {
            // qcsums and the period columns use CASE without ELSE, so a supplier with no rows in
            // that range gets NULL there rather than 0. qmsums always holds a number because every
            // term is wrapped in ISNULL and each group has at least one row. The join to
            // b_supplier is a LEFT JOIN, so a supplier id missing there still yields a row with
            // NULL supplierid and s_name. Grouping by a.supplier_id keeps such ids apart, and
            // xuhao follows supplierid order.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Every union branch filters with supplier_id in (select id from #supp). Which
            // suppliers appear therefore depends only on the rows this call leaves in #supp, and
            // an empty #supp gives an empty result table.
            sql.AddPowerSupplier(p);
            // This batch reads #supp, so AddPowerSupplier runs first and its supplier rows must
            // exist before the batch does. @s and @n are declared but never set, so they are NULL.
            // Each union branch uses them to fill the columns it does not own, which keeps the
            // three branches aligned. That is why every balance formula below wraps each column in
            // ISNULL.
            sql.AppendLine(@"DECLARE @begdate DATETIME,@enddate DATETIME;
SET @begdate = @filter_begdate;
SET @enddate = @filter_enddate;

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
SELECT ROW_NUMBER()OVER(ORDER BY b.supplierid) AS xuhao,b.supplierid,b.s_name AS s_name,
	MAX(b.helpid) AS helpid,a.supplier_id,
	SUM(CASE WHEN a.sure_date<@begdate THEN ISNULL(a.in_sums,0)-ISNULL(a.tc_sums,0)+ISNULL(a.yfsums,0)-ISNULL(a.yssums,0) END) AS qcsums,
	SUM(CASE WHEN a.sure_date BETWEEN @begdate AND @enddate THEN a.in_sums END) AS shsums,
	SUM(CASE WHEN a.sure_date BETWEEN @begdate AND @enddate THEN a.yfsums END) AS yfsums,
	SUM(CASE WHEN a.sure_date BETWEEN @begdate AND @enddate THEN a.tc_sums END) AS thsums,
	SUM(CASE WHEN a.sure_date BETWEEN @begdate AND @enddate THEN a.yssums END) AS yssums,
	SUM(ISNULL(a.in_sums,0)-ISNULL(a.tc_sums,0)+ISNULL(a.yfsums,0)-ISNULL(a.yssums,0)) AS qmsums
INTO @@temptable
FROM sub a
LEFT JOIN dbo.b_supplier b ON a.supplier_id = b.id
GROUP BY a.supplier_id,b.supplierid,b.s_name;");
            // The DATETIME filters are passed through as given. sure_date is cast to DATE, so the
            // in-period comparisons assume @begdate and @enddate fall on a day boundary. Otherwise
            // a partial first or last day can land in either the opening balance or the period
            // columns.
            sql.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            // Callers query this generated table name, not a result set.
            return sql.TableName;
        }

        /// <summary>
        /// Lists one supplier's documents between the filter dates as flat rows. Goods receipts and
        /// returns are grouped per header, so each document yields one row with its summed amount.
        /// Voucher rows are not grouped, so a voucher yields one row per line in u_certsub.
        /// formtype '1' marks goods documents and '0' marks vouchers. QueryBillSub and QueryCertSub
        /// return the same flags.
        /// </summary>
        public string QuerySubReport(DbReport db, CloudParamEntity p)
        {
            // The batch fills #sub with three INSERTs, one per document kind. They read the header
            // tables u_indepot, u_outdepot and u_certsup directly and test no sure flag, whereas
            // QueryReport2 and QuerySubReport2 read the views and require sure > 0. INSERT maps
            // columns by position, so in the returns INSERT the 0 lands in yfsums and the summed
            // amount lands in yssums, whatever the aliases say. A receipt with lines of 10 × 5.00
            // and 2 × 20.00 gives one row with yfsums 90 and yssums 0. The dates are tested with
            // BETWEEN, so both ends are inclusive.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            // #sub is dropped when it already exists, so a second run on the same connection does
            // not fail on CREATE TABLE.
            sql.Sql.Append(@"DECLARE @begtime DATETIME,@endtime DATETIME
SELECT @begtime=@filter_begdate;
SELECT @endtime=@filter_enddate;

IF OBJECT_ID('tempdb..#sub')<>0 DROP TABLE #sub

CREATE TABLE #sub(
   sure_date Datetime,
   d_type VARCHAR(50),
   code VARCHAR(50),
   st_zy VARCHAR(50),
   znums INT,
   yfsums NUMERIC(18,6),
   yssums NUMERIC(18,6),
   cr_name VARCHAR(100),
   cr_date Datetime,
   sure_name VARCHAR(100),
   comment VARCHAR(100),
   bill_id varchar(50),
   formtype VARCHAR(50)
)

INSERT INTO #sub(sure_date,d_type,code,st_zy,znums,yfsums,yssums,cr_name,cr_date,sure_name,comment,bill_id,formtype)
SELECT a.sure_date,'入库业务' AS d_type,a.code,'应付'+a.code+'生产入库单货款' AS st_zy,a.znums,SUM(b.s_price*b.nums) as yfsums,0 AS yssums,a.cr_name,a.cr_date,a.sure_name,a.comment,a.id as bill_id , '1' as formtype
FROM u_indepot a (NOLOCK)
inner join u_indepotsub b (NOLOCK) on a.id=b.code
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND a.supplier_id=@supplier_id
GROUP BY a.sure_date,a.code,a.znums,a.cr_name,a.cr_date,a.sure_name,a.comment,a.id

INSERT INTO #sub(sure_date,d_type,code,st_zy,znums,yfsums,yssums,cr_name,cr_date,sure_name,comment,bill_id,formtype)
SELECT a.sure_date,'退厂业务' AS d_type,a.code,'应付'+a.code+'次品退货单货款' AS st_zy,a.znums,0 AS yfsums,SUM(b.s_price*b.nums) as yfsums,a.cr_name,a.cr_date,a.sure_name,a.comment,a.id as bill_id, '1' as formtype
FROM dbo.u_outdepot a (NOLOCK)
INNER JOIN dbo.u_outdepotsub b (NOLOCK) ON a.id=b.code
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND a.supplier_id=@supplier_id
GROUP BY a.sure_date,a.code,a.znums,a.cr_name,a.cr_date,a.sure_name,a.comment,a.id

INSERT INTO #sub(sure_date,d_type,code,st_zy,znums,yfsums,yssums,cr_name,cr_date,sure_name,comment,bill_id,formtype)
SELECT a.sure_date,'收款凭证' AS d_type,a.code,b.st_zy,0 AS znums,b.yfsums,b.yssums,a.cr_name,a.cr_date,a.sure_name,a.comment,a.id as bill_id, '0' as formtype
FROM dbo.u_certsup a (NOLOCK)
INNER JOIN dbo.u_certsub b (NOLOCK) ON a.id=b.code
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND a.supplier_id=@supplier_id
");
            // filter_point is set just before it is checked, so the two-decimal branch is the one
            // that runs. Rounding to NUMERIC(18,2) keeps these amounts consistent with the summary
            // totals.
            p.Set("filter_point", "true", CloudDataType.FixedValue);
            // CONVERT to NUMERIC(18,2) rounds rather than truncates, so a stored 12.345678 shows
            // as 12.35. The columns are listed by name so the two amounts can be converted, and
            // they keep the names and order of #sub, with xuhao first.
            if (p.CheckParameter("filter_point"))
            {
                // 显示与总表相同小数点位数字段
                sql.AppendLine(@"
            select row_number() over(order by sure_date) as xuhao,sure_date,d_type,code,st_zy,znums,CONVERT(NUMERIC(18, 2), yfsums) as yfsums,CONVERT(NUMERIC(18, 2), yssums) as yssums,cr_name,cr_date,sure_name,comment,bill_id,formtype 
            INTO @@temptable
            from #sub");
            }
            else
            {
                // This branch copies #sub as it is, with xuhao ahead of all thirteen columns and
                // the amounts kept at six decimals.
                sql.AppendLine("SELECT ROW_NUMBER() OVER(ORDER BY sure_date) AS xuhao,* INTO @@temptable FROM #sub");
            }

            // supplier_id is bound directly into every WHERE clause, so an empty value matches no
            // rows and the result table is created but left empty.
            sql.Execute(new
            {
                supplier_id = p.Get("supplier_id").Value,
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            // Returns the bare table name, as QueryReport2 and QuerySubReport2 do, whereas
            // QueryBillSub and QueryCertSub return a from clause.
            return sql.TableName;
        }

        /// <summary>
        /// Lists the confirmed documents of one supplier within the period, one row per document.
        /// Receipts and returns are grouped by header id. The header columns use MAX because they
        /// hold a single value per id. Vouchers are also grouped by st_zy, so a voucher with
        /// several distinct summaries yields several rows. The final select folds the four amount
        /// columns into two. yfsums is receipts plus voucher yfsums, and yssums is returns plus
        /// voucher yssums. For example, a receipt worth 800 shows yfsums 800 and yssums 0, and a
        /// return worth 120 shows yfsums 0 and yssums 120. Rows are numbered by date, then by code,
        /// so documents sharing a date keep a stable order.
        /// </summary>
        public string QuerySubReport2(DbReport db, CloudParamEntity p)
        {
            // This batch uses no temporary table, because the CTE feeds the final SELECT INTO
            // directly. Every branch reads the views with sure > 0, so only confirmed documents
            // appear. As in QueryReport2, @s and @n are NULL. Vouchers therefore carry a NULL
            // znums, and goods rows carry NULL yfsums and yssums inside the CTE until the outer
            // ISNULL folding turns them into numbers.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Each branch compares the DATETIME locals with BETWEEN, so both ends are inclusive,
            // and an end value at midnight leaves out later times on that day. d_type is cast to
            // VARCHAR(100) and formtype to VARCHAR(10) in every branch, so the UNION ALL columns
            // take one fixed type. cz_code, like the other header columns, is taken with MAX
            // because grouping is by header id.
            sql.AppendLine(@"DECLARE @begdate DATETIME,@enddate DATETIME,@supplier_id VARCHAR(100);
SET @begdate = @filter_begdate;
SET @enddate = @filter_enddate;
SET @supplier_id = @filter_supplier_id

DECLARE @s NUMERIC(18,6),@n INT;

WITH sub AS 
(
	--入库
	SELECT a.id,MAX(a.code) AS code,CAST('商品入库' AS VARCHAR(100)) AS d_type,MAX(a.sure_date) AS sure_date,a.supplier_id,CAST(SUM(b.nums*b.s_price) AS NUMERIC(18,6)) AS in_sums,
		@s AS tc_sums,@s AS yfsums,@s AS yssums,SUM(b.nums) AS znums,
		'应付'+MAX(a.code)+'生产入库单货款' AS st_zy,
		MAX(a.cr_name) AS cr_name,MAX(a.cr_date) AS cr_date,MAX(a.sure_name) AS sure_name,
		MAX(a.comment) AS comment,cast('1' as varchar(10)) as formtype,
        max(a.cz_code) as cz_code
	FROM view_u_indepot a,dbo.view_u_indepotsub b
	WHERE a.id = b.code AND a.sure > 0
		AND a.sure_date BETWEEN @begdate AND @enddate
        and a.supplier_id  = @supplier_id
	GROUP BY a.id,a.supplier_id
	UNION ALL
	--退厂
	SELECT a.id,MAX(a.code) AS code,CAST('商品退厂' AS VARCHAR(100)) AS d_type,MAX(a.sure_date) AS sure_date,a.supplier_id,@s AS in_sums,SUM(b.nums*b.s_price) AS tc_sums,
		@s AS yfsums,@s AS yssums,SUM(b.nums) AS znums,
		'应付'+MAX(a.code)+'次品退货单货款' AS st_zy,
		MAX(a.cr_name) AS cr_name,MAX(a.cr_date) AS cr_date,MAX(a.sure_name) AS sure_name,
		MAX(a.comment) AS comment,cast('1' as varchar(10)) as formtype,
        max(a.cz_code) as cz_code
	FROM dbo.view_u_outdepot a,dbo.view_u_outdepotsub b
	WHERE a.id = b.code AND a.sure > 0
		AND a.sure_date BETWEEN @begdate AND @enddate
        and a.supplier_id  = @supplier_id
	GROUP BY a.id,a.supplier_id	
	UNION ALL
	SELECT a.id,MAX(a.code) AS code,CAST('付款凭证' AS VARCHAR(100)) AS d_type,MAX(a.sure_date) AS sure_date,a.supplier_id,@s AS in_sums,@s AS tc_sums,
		SUM(b.yfsums) AS yfsums,SUM(b.yssums) AS yssums,@n AS znums,
		b.st_zy,MAX(a.cr_name) AS cr_name,MAX(a.cr_date) AS cr_date,MAX(a.sure_name) AS sure_name,
		MAX(a.comment) AS comment,cast('0' as varchar(10)) as formtype
        ,max(a.cz_code) as cz_code
	FROM dbo.view_u_certsup a,dbo.view_u_certsub b
	WHERE a.id = b.code AND a.sure > 0 
	AND a.sure_date BETWEEN @begdate AND @enddate
        and a.supplier_id  = @supplier_id
	GROUP BY a.id,b.st_zy,a.supplier_id
	) 
SELECT ROW_NUMBER()OVER(ORDER BY a.sure_date,a.code) AS xuhao,
	a.id AS bill_id,a.code,a.d_type,a.sure_date,a.supplier_id,
	a.st_zy,a.znums,ISNULL(a.in_sums,0)+ISNULL(a.yfsums,0) AS yfsums,
	ISNULL(a.tc_sums,0)+ISNULL(a.yssums,0) AS yssums,
	a.cr_name,a.cr_date,a.sure_name,a.comment,a.formtype,
    a.cz_code
INTO @@temptable
FROM sub a;");
            // The supplier parameter is read as supplier_id but bound under the name
            // filter_supplier_id. The batch copies that into a VARCHAR(100) local before
            // filtering.
            sql.Execute(new
            {
                filter_supplier_id = p.Get("supplier_id").Value,
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            // SELECT INTO creates the table even when nothing matches, so an unknown supplier or
            // an empty period still returns a usable, empty table name.
            return sql.TableName;
        }

        /// <summary>
        /// 对账单 供应商单据子表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryBillSub(DbReport db, CloudParamEntity param)
        {
            // Builds line-level detail for one receipt or return. Lines are staged in #billsub
            // with amounts computed per line, and sure_date is cast to DATE, which drops the time.
            // For example, nums 3 at j_price 50, x_price 80 and s_price 40 gives j_amts 150,
            // x_amts 240 and s_amts 120. The final SELECT resolves ids to codes and names through
            // inner joins. A line whose supplier, depot, clothing, style, colour or size row is
            // missing drops out of the result.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // id is a document header id, and both INSERTs filter on it. Only lines from the
            // header table that holds this id are staged, and an unknown id leaves both #billsub
            // and the result empty.
            string id = param.Get("id").Value;
            // supplier_id is applied only in the final SELECT, against setdepot_id, which the
            // INSERTs fill from the header's supplier_id. A document that belongs to a different
            // supplier is staged but returns no rows.
            string supplier_id = param.Get("supplier_id").Value;

            // #billsub is dropped before it is created so that repeated calls on one connection
            // start empty.
            sql.Sql.AppendLine(@"IF OBJECT_ID('tempdb..#billsub') <> 0
                                                    DROP TABLE #billsub;
    
                                                CREATE TABLE #billsub
                                                    (
                                                      code VARCHAR(50) ,
                                                      d_type VARCHAR(50) ,
                                                      setdepot_id VARCHAR(50) ,
                                                      depot_id VARCHAR(50) ,
                                                      clothing_id VARCHAR(50) ,
                                                      nums INT ,
                                                      j_price NUMERIC(18,6) ,
                                                      j_amts NUMERIC(18,6) ,
                                                      x_price NUMERIC(18,6) ,
                                                      x_amts NUMERIC(18,6) ,
                                                      discount NUMERIC(18,6) ,
                                                      s_price NUMERIC(18,6) ,
                                                      s_amts NUMERIC(18,6) ,
                                                      sure_date DATE ,
                                                      sure_name VARCHAR(50) ,
                                                      comment VARCHAR(500) ,
                                                      formtype VARCHAR(50)
                                                    );
    
                                                --入库业务
                                                INSERT  INTO #billsub
                                                        ( code ,
                                                          d_type ,
                                                          setdepot_id ,
                                                          depot_id ,
                                                          clothing_id ,
                                                          nums ,
                                                          j_price ,
                                                          j_amts ,
                                                          x_price ,
                                                          x_amts ,
                                                          discount ,
                                                          s_price ,
                                                          s_amts ,
                                                          sure_date ,
                                                          sure_name ,
                                                          comment ,
                                                          formtype
                                                        )
                                                        SELECT  i.code ,
                                                                '入库业务' d_type ,
                                                                i.supplier_id setdepot_id ,
                                                                i.depot_id ,
                                                                isub.clothing_id ,
                                                                isub.nums ,
                                                                isub.j_price ,
                                                                isub.nums * isub.j_price j_amts ,
                                                                isub.x_price ,
                                                                isub.nums * isub.x_price x_amts ,
                                                                isub.discount ,
                                                                isub.s_price ,
                                                                isub.s_price * isub.nums s_amts ,
                                                                CAST(i.sure_date AS DATE) sure_date ,
                                                                i.sure_name ,
                                                                i.comment  ,
                                                                '1' formtype
                                                        FROM    dbo.u_indepot i (NOLOCK) ,
                                                                dbo.u_indepotsub isub (NOLOCK)
                                                        WHERE   i.id = isub.code
                                                                AND i.id = @id ;

                                                --退厂业务
                                                INSERT  INTO #billsub
                                                        ( code ,
                                                          d_type ,
                                                          setdepot_id ,
                                                          depot_id ,
                                                          clothing_id ,
                                                          nums ,
                                                          j_price ,
                                                          j_amts ,
                                                          x_price ,
                                                          x_amts ,
                                                          discount ,
                                                          s_price ,
                                                          s_amts ,
                                                          sure_date ,
                                                          sure_name ,
                                                          comment ,
                                                          formtype
                                                        )
                                                        SELECT  oi.code ,
                                                                '退厂业务' d_type ,
                                                                oi.supplier_id setdepot_id ,
                                                                oi.depot_id ,
                                                                oisub.clothing_id ,
                                                                oisub.nums ,
                                                                oisub.j_price ,
                                                                oisub.nums * oisub.j_price j_amts ,
                                                                oisub.x_price ,
                                                                oisub.nums * oisub.x_price x_amts ,
                                                                oisub.discount ,
                                                                oisub.s_price ,
                                                                oisub.s_price * oisub.nums s_amts ,
                                                                CAST(oi.sure_date AS DATE) sure_date ,
                                                                oi.sure_name ,
                                                                oi.comment  ,
                                                                '1' formtype
                                                        FROM    dbo.u_outdepot oi (NOLOCK) ,
                                                                dbo.u_outdepotsub oisub (NOLOCK)
                                                        WHERE   oi.id = oisub.code
                                                                AND oi.id = @id;

                                                --返回数据
                                                SELECT  bs.code ,
                                                        bs.d_type ,
                                                        setdpt.supplierid setdepotid ,
                                                        setdpt.s_name setdepotname ,
                                                        dpt.depotid ,
                                                        dpt.s_name depotname ,
                                                        s.styleid ,
                                                        s.s_name stylename ,
                                                        s.helpid ,
                                                        s.st_sup_stycode ,
                                                        cl.colorid ,
                                                        cl.colorname ,
                                                        sz.sizename ,
                                                        sz.showorder ,
                                                        bs.nums ,
                                                        bs.j_price ,
                                                        bs.j_amts ,
                                                        bs.x_price ,
                                                        bs.x_amts ,
                                                        bs.discount ,
                                                        bs.s_price ,
                                                        bs.s_amts ,
                                                        bs.sure_date ,
                                                        bs.sure_name ,
                                                        bs.comment  ,
                                                        bs.formtype
                                                INTO @@temptable
                                                FROM    #billsub bs ,
                                                        dbo.b_supplier setdpt (NOLOCK) ,
                                                        dbo.b_depot dpt (NOLOCK) ,
                                                        dbo.b_clothing clt (NOLOCK) ,
                                                        dbo.b_style s (NOLOCK) ,
                                                        dbo.b_color cl (NOLOCK) ,
                                                        dbo.b_size sz (NOLOCK)
                                                WHERE   bs.setdepot_id = setdpt.id
                                                        AND bs.depot_id = dpt.id
                                                        AND bs.clothing_id = clt.id
                                                        AND clt.style_id = s.id
                                                        AND clt.color_id = cl.id
                                                        AND clt.size_id = sz.id 
                                                        and bs.setdepot_id = @supplier_id;");
            // Both values go in as parameters, not text, so neither one is spliced into the SQL.
            sql.Execute(new { id = id, supplier_id = supplier_id });
            // Wraps the name as a from clause aliased tb, so the caller can put its own select
            // list in front of it.
            return "from " + sql.TableName + " as tb";
        }

        /// <summary>
        /// 付款单 供应商单据子表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryCertSub(DbReport db, CloudParamEntity param)
        {
            // Returns every line of one voucher together with its header fields and the supplier's
            // code and name. Unlike QueryBillSub, this batch has no supplier filter and no staging
            // table. The join to b_supplier is inner, so a voucher whose supplier_id has no
            // b_supplier row returns nothing.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // id is the voucher header id in u_certsup. Lines are the u_certsub rows whose code
            // equals it, so a voucher with no lines gives an empty table.
            string id = param.Get("id").Value;
            // set_date and sure_date are cast to DATE, which drops the time. formtype is the
            // constant '0' that also marks vouchers in QuerySubReport and QuerySubReport2.
            // sub_comment carries the line comment alongside the header comment.
            sql.Sql.AppendLine(@"SELECT  t_m.code ,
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
                                                INTO @@temptable
                                                FROM    dbo.u_certsup t_m (NOLOCK) ,
                                                        dbo.u_certsub t_sub (NOLOCK) ,
                                                        dbo.b_supplier t_mc (NOLOCK)
                                                WHERE   t_m.id = t_sub.code
                                                        AND t_m.supplier_id = t_mc.id
                                                        AND t_m.id = @id;");
            // Only id is bound, since the batch names no other parameter.
            sql.Execute(new { id = id });
            // Uses the same from-clause shape as QueryBillSub, so callers can read both detail
            // results the same way.
            return "from " + sql.TableName + " as tb";
        }
    }
}
