/*
 * Builds two net-delivery summaries over bills whose sure_date falls in the filter range, and both
 * methods share one SQL batch shape. Each method stages line rows from four bill types into
 * #temp_data, with outgoing quantity in nums and returned or transferred-out quantity in thnums.
 * It then copies them into #ftsum and aggregates. GetStyleInfo totals by style pitch, style, color
 * and sell type, while GetStyleInfo2 totals quantities and amounts by receiving depot. Both
 * restrict rows through #dpt and #sty, execute with the two filter dates and return the builder's
 * TableName.
 */
using System.Data.SqlClient;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.CysaVik.DataAccess
{
    /// <summary>
    /// Both methods repeat the same four staging inserts, so a change to how a bill type is counted
    /// has to be made in both SQL strings to keep the two reports consistent.
    /// </summary>
    public class DANetDeliveryReport : BaseBusiness
    {
        /// <summary>
        /// 得到款式的信息
        /// </summary>
        public string GetStyleInfo(DbReport db, CloudParamEntity p)
        {
            // Text appended to sb.Sql forms one batch, which Execute runs with the filter
            // parameters.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // The batch joins #sty and #dpt but never creates them, so these two calls stay ahead
            // of the SQL text. Every staging join is INNER, so a style or depot missing from those
            // tables drops its rows from all four inserts.
            sb.AddPowerStyle(p);
            sb.AddPowerDepot(p);
            // 发货收货 counts u_sell lines at depot_id as nums. 跨区调入 counts u_msell lines at depot_id
            // as nums, using the get_ prices. 退货收货 counts u_outindent lines at setdepot_id as
            // thnums and reuses sure_date as getsure_date. 跨区调出 counts u_msell lines at
            // setdepot_id as thnums. A cross-region bill can therefore appear twice, once per
            // side, when both depots are in #dpt. ISNULL(sure,0)>=1 drops bills whose sure is NULL
            // or below 1, and BETWEEN includes both filter dates.
            sb.Sql.AppendLine(@"
            IF OBJECT_ID('tempdb..#temp_data') <> 0 DROP TABLE #temp_data
CREATE TABLE #temp_data
(
	typename VARCHAR(50) NULL,
	bill_id BIGINT NULL ,
	billid VARCHAR(22) NULL ,
	depot_id BIGINT NULL ,
	sure_date VARCHAR(10) NULL ,
	selltype VARCHAR(50) NULL ,
	salestype VARCHAR(50) NULL ,
	sure_name VARCHAR(50) NULL ,
	getsure_date VARCHAR(10) NULL ,
	clothing_id BIGINT NULL ,
	nums INT NULL ,
	thnums INT NULL ,
	x_price NUMERIC(18,6) NULL ,
	discount NUMERIC(18,6) NULL ,
	s_price NUMERIC(18,6) NULL ,
);

INSERT INTO #temp_data(typename,bill_id,billid,depot_id,sure_date,selltype,salestype,sure_name,getsure_date,clothing_id,nums,thnums,x_price,discount,s_price)
--发货收货
SELECT '发货收货' AS typename, b.id AS bill_id, b.code AS billid,b.depot_id, CONVERT(VARCHAR(10), b.sure_date, 126) AS sure_date, b.selltype, b.salestype, b.sure_name, CONVERT(VARCHAR(10), b.getsure_date, 126) getsure_date, a.clothing_id, a.nums, 0 AS thnums, a.x_price, a.discount, a.s_price
FROM u_sellsub(NOLOCK)a
        INNER JOIN u_sell(NOLOCK)b ON a.code=b.id
        INNER JOIN b_clothing(NOLOCK)c ON a.clothing_id=c.id
        INNER JOIN #dpt dept ON b.depot_id=dept.id
        INNER JOIN #sty sty ON c.style_id=sty.id
WHERE ISNULL(b.sure, 0)>=1 AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate

--跨区调入
INSERT INTO #temp_data(typename,bill_id,billid,depot_id,sure_date,selltype,salestype,sure_name,getsure_date,clothing_id,nums,thnums,x_price,discount,s_price)
SELECT '跨区调入' AS typename, b.id AS bill_id, b.code AS billid,b.depot_id, CONVERT(VARCHAR(10), b.sure_date, 126) AS sure_date, b.selltype, b.salestype, b.sure_name, CONVERT(VARCHAR(10), b.getsure_date, 126) getsure_date, a.clothing_id, a.nums, 0 AS thnums, a.get_x_price AS x_price, a.get_discount AS discount, a.get_s_price AS s_price
FROM u_msellsub(NOLOCK)a
        INNER JOIN u_msell(NOLOCK)b ON a.code=b.id
        INNER JOIN b_clothing(NOLOCK)c ON a.clothing_id=c.id
        INNER JOIN #dpt dept ON b.depot_id=dept.id
        INNER JOIN #sty sty ON c.style_id=sty.id
WHERE ISNULL(b.sure, 0)>=1 AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate

--退货收货
INSERT INTO #temp_data(typename,bill_id,billid,depot_id,sure_date,selltype,salestype,sure_name,getsure_date,clothing_id,nums,thnums,x_price,discount,s_price)
SELECT '退货收货' AS typename, b.id AS bill_id, b.code AS billid, b.setdepot_id, CONVERT(VARCHAR(10), b.sure_date, 126) AS sure_date, b.selltype, b.salestype, b.sure_name, CONVERT(VARCHAR(10), b.sure_date, 126) AS getsure_date, a.clothing_id, 0 AS nums, a.nums AS thnums, a.x_price, a.discount, a.s_price
FROM u_outindentsub(NOLOCK)a
        INNER JOIN u_outindent(NOLOCK)b ON a.code=b.id
        INNER JOIN b_clothing(NOLOCK)c ON a.clothing_id=c.id
        INNER JOIN #dpt dept ON b.setdepot_id=dept.id
        INNER JOIN #sty sty ON c.style_id=sty.id
WHERE ISNULL(b.sure, 0)>=1 AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate

--跨区调出
INSERT INTO #temp_data(typename,bill_id,billid,depot_id,sure_date,selltype,salestype,sure_name,getsure_date,clothing_id,nums,thnums,x_price,discount,s_price)
SELECT '跨区调出' AS typename, b.id AS bill_id, b.code AS billid, b.setdepot_id, CONVERT(VARCHAR(10), b.sure_date, 126) AS sure_date, b.selltype, b.salestype, b.sure_name, CONVERT(VARCHAR(10), b.getsure_date, 126) getsure_date, a.clothing_id, 0 AS nums, a.nums AS thnums, a.x_price, a.discount, a.s_price
FROM u_msellsub(NOLOCK)a
        INNER JOIN u_msell(NOLOCK)b ON a.code=b.id
        INNER JOIN b_clothing(NOLOCK)c ON a.clothing_id=c.id
        INNER JOIN #dpt dept ON b.setdepot_id=dept.id
        INNER JOIN #sty sty ON c.style_id=sty.id
WHERE ISNULL(b.sure, 0)>=1 AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate

/*按收货地查询净发货*/
IF OBJECT_ID('tempdb.dbo.#ftsum')<>0 DROP TABLE #ftsum;
SELECT typename, bill_id, billid, depot_id, sure_date, selltype, salestype, sure_name, getsure_date, clothing_id, nums, thnums, x_price, discount, s_price
INTO #ftsum
FROM #temp_data AS aa;

IF OBJECT_ID('tempdb.dbo.#ftsumsub')<>0 DROP TABLE #ftsumsub;
SELECT c.st_pitch, c.styleid, d.colorid, a.selltype, SUM(nums) AS nums, SUM(thnums) AS thnums, SUM(nums)-SUM(thnums) AS jfnums
INTO #ftsumsub
FROM #ftsum a
     INNER JOIN b_clothing b ON a.clothing_id=b.id
     INNER JOIN b_style c ON b.style_id=c.id
     INNER JOIN b_color d ON b.color_id=d.id
GROUP BY c.st_pitch, c.styleid, d.colorid, a.selltype;

SELECT ROW_NUMBER() OVER (ORDER BY st_pitch, styleid, colorid, selltype) AS xhao, st_pitch, styleid, colorid, selltype, nums, thnums, jfnums
INTO @@temptable
FROM #ftsumsub
ORDER BY st_pitch, styleid, colorid, selltype;
            ");
            // Before this call the batch groups #ftsum by st_pitch, styleid, colorid and selltype,
            // with jfnums = nums − thnums. For example, one color and sell type with 10 shipped
            // plus 5 transferred in, against 3 returned and 2 transferred out, gives nums 15,
            // thnums 5 and jfnums 10. xhao numbers the grouped rows in the same order as the ORDER
            // BY.
            sb.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
            return sb.TableName;
        }
   
        /// <summary>
        /// 按收货地查询净发货
        /// </summary>
        public string GetStyleInfo2(DbReport db, CloudParamEntity p)
        {
            // The setup matches GetStyleInfo: the batch joins #sty and #dpt without creating them,
            // so these calls precede the SQL.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerStyle(p);
            sb.AddPowerDepot(p);
            // Staging is identical to GetStyleInfo; only the final grouping differs. Rows group by
            // the b_depot row of #temp_data.depot_id. That column holds depot_id for shipments and
            // transfers in, but setdepot_id for returns and transfers out, so each depot nets its
            // receipts against what it sent back. Amounts use each line's s_price: 10 received at
            // 50 gives fhsums 500 and 2 returned at 50 gives thsums 100, so jfnums is 8 and jssums
            // is 400. A depot_id with no b_depot row is dropped by the inner join.
            sb.Sql.AppendLine(@"                            
IF OBJECT_ID('tempdb..#temp_data') <> 0 DROP TABLE #temp_data
CREATE TABLE #temp_data
(
	typename VARCHAR(50) NULL,
	bill_id BIGINT NULL ,
	billid VARCHAR(22) NULL ,
	depot_id BIGINT NULL ,
	sure_date VARCHAR(10) NULL ,
	selltype VARCHAR(50) NULL ,
	salestype VARCHAR(50) NULL ,
	sure_name VARCHAR(50) NULL ,
	getsure_date VARCHAR(10) NULL ,
	clothing_id BIGINT NULL ,
	nums INT NULL ,
	thnums INT NULL ,
	x_price NUMERIC(18,6) NULL ,
	discount NUMERIC(18,6) NULL ,
	s_price NUMERIC(18,6) NULL ,
);

INSERT INTO #temp_data(typename,bill_id,billid,depot_id,sure_date,selltype,salestype,sure_name,getsure_date,clothing_id,nums,thnums,x_price,discount,s_price)
--发货收货
SELECT '发货收货' AS typename, b.id AS bill_id, b.code AS billid,b.depot_id, CONVERT(VARCHAR(10), b.sure_date, 126) AS sure_date, b.selltype, b.salestype, b.sure_name, CONVERT(VARCHAR(10), b.getsure_date, 126) getsure_date, a.clothing_id, a.nums, 0 AS thnums, a.x_price, a.discount, a.s_price
FROM u_sellsub(NOLOCK)a
        INNER JOIN u_sell(NOLOCK)b ON a.code=b.id
        INNER JOIN b_clothing(NOLOCK)c ON a.clothing_id=c.id
        INNER JOIN #dpt dept ON b.depot_id=dept.id
        INNER JOIN #sty sty ON c.style_id=sty.id
WHERE ISNULL(b.sure, 0)>=1 AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate

--跨区调入
INSERT INTO #temp_data(typename,bill_id,billid,depot_id,sure_date,selltype,salestype,sure_name,getsure_date,clothing_id,nums,thnums,x_price,discount,s_price)
SELECT '跨区调入' AS typename, b.id AS bill_id, b.code AS billid,b.depot_id, CONVERT(VARCHAR(10), b.sure_date, 126) AS sure_date, b.selltype, b.salestype, b.sure_name, CONVERT(VARCHAR(10), b.getsure_date, 126) getsure_date, a.clothing_id, a.nums, 0 AS thnums, a.get_x_price AS x_price, a.get_discount AS discount, a.get_s_price AS s_price
FROM u_msellsub(NOLOCK)a
        INNER JOIN u_msell(NOLOCK)b ON a.code=b.id
        INNER JOIN b_clothing(NOLOCK)c ON a.clothing_id=c.id
        INNER JOIN #dpt dept ON b.depot_id=dept.id
        INNER JOIN #sty sty ON c.style_id=sty.id
WHERE ISNULL(b.sure, 0)>=1 AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate

--退货收货
INSERT INTO #temp_data(typename,bill_id,billid,depot_id,sure_date,selltype,salestype,sure_name,getsure_date,clothing_id,nums,thnums,x_price,discount,s_price)
SELECT '退货收货' AS typename, b.id AS bill_id, b.code AS billid, b.setdepot_id, CONVERT(VARCHAR(10), b.sure_date, 126) AS sure_date, b.selltype, b.salestype, b.sure_name, CONVERT(VARCHAR(10), b.sure_date, 126) AS getsure_date, a.clothing_id, 0 AS nums, a.nums AS thnums, a.x_price, a.discount, a.s_price
FROM u_outindentsub(NOLOCK)a
        INNER JOIN u_outindent(NOLOCK)b ON a.code=b.id
        INNER JOIN b_clothing(NOLOCK)c ON a.clothing_id=c.id
        INNER JOIN #dpt dept ON b.setdepot_id=dept.id
        INNER JOIN #sty sty ON c.style_id=sty.id
WHERE ISNULL(b.sure, 0)>=1 AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate

--跨区调出
INSERT INTO #temp_data(typename,bill_id,billid,depot_id,sure_date,selltype,salestype,sure_name,getsure_date,clothing_id,nums,thnums,x_price,discount,s_price)
SELECT '跨区调出' AS typename, b.id AS bill_id, b.code AS billid, b.setdepot_id, CONVERT(VARCHAR(10), b.sure_date, 126) AS sure_date, b.selltype, b.salestype, b.sure_name, CONVERT(VARCHAR(10), b.getsure_date, 126) getsure_date, a.clothing_id, 0 AS nums, a.nums AS thnums, a.x_price, a.discount, a.s_price
FROM u_msellsub(NOLOCK)a
        INNER JOIN u_msell(NOLOCK)b ON a.code=b.id
        INNER JOIN b_clothing(NOLOCK)c ON a.clothing_id=c.id
        INNER JOIN #dpt dept ON b.setdepot_id=dept.id
        INNER JOIN #sty sty ON c.style_id=sty.id
WHERE ISNULL(b.sure, 0)>=1 AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate

/*按收货地查询净发货*/
IF OBJECT_ID('tempdb.dbo.#ftsum')<>0 DROP TABLE #ftsum;
SELECT typename, bill_id, billid, depot_id, sure_date, selltype, salestype, sure_name, getsure_date, clothing_id, nums, thnums, x_price, discount, s_price
INTO #ftsum
FROM #temp_data AS aa;

IF OBJECT_ID('tempdb.dbo.#ftsumsub')<>0 DROP TABLE #ftsumsub;
SELECT getdep.depotid AS get_depotid, getdep.s_name AS get_s_name, SUM(nums) AS nums, SUM(nums * s_price) AS fhsums, SUM(thnums) AS thnums, SUM(thnums * s_price) AS thsums, SUM(nums)-SUM(thnums) AS jfnums, SUM(nums * s_price)-SUM(thnums * s_price) AS jssums
INTO #ftsumsub
FROM #ftsum a
INNER JOIN b_depot getdep ON a.depot_id = getdep.id
GROUP BY getdep.depotid, getdep.s_name;

SELECT ROW_NUMBER() OVER (ORDER BY get_depotid, get_s_name) AS xhao, get_depotid, get_s_name, nums, fhsums, thnums, thsums, jfnums, jssums
INTO @@temptable
FROM #ftsumsub
ORDER BY get_depotid, get_s_name;");

            // Only the two filter dates are bound; all other filtering comes from #dpt and #sty.
            sb.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
            return sb.TableName;
        }
    }
}
