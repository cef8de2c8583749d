/*
 * Builds two stock-movement detail reports, each as one SQL batch run through a SqlBuilderEntity.
 * Each method appends text that recreates #tmp1, fills it with one block per bill kind read from
 * header, line, goods, depot, merchant or supplier tables, adds per-type subtotal rows and one
 * grand-total row, then copies #tmp1 into @@temptable. Rows are limited to a whole-day window
 * built from filter_begdate and filter_enddate, and to depots and styles listed in #dpt and #sty.
 * GetData1 has four detail blocks over three bill tables. GetData2 has eleven, with positive rows
 * for the receiving depot of each transfer kind and negative rows for the sending depot, plus
 * retail, supplier receipts and supplier returns.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Linq;


namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Holds no fields: each call makes its own SqlBuilderEntity, so the two methods share no state
    /// through this class.
    /// </summary>
    public class DAInOutDetail
    {
        /// <summary>
        /// The order inside is fixed: the Add calls first, then the appended SQL blocks, then
        /// Execute, then TableName. Blocks 1 and 3 filter on the bill's depot_id and keep
        /// quantities positive, while blocks 2 and 4 filter on setdepot_id and negate them. Every
        /// block here tests sure_date, never getsure_date.
        /// </summary>
        public string GetData1(DbReport db, CloudParamEntity p)
        {
            // A new builder per call, so the Sql text and TableName read at the end belong to this
            // call alone.
            var s = new SqlBuilderEntity(db);

            // #dpt and #sty are read by every EXISTS filter below but never created in this text,
            // so they must exist when the batch runs; these calls are made before any SQL is
            // appended.
            s.AddPowerDepot(p);
            s.AddPowerStyle(p);

            // OBJECT_ID returns NULL when no #tmp1 exists, so NULL <> 0 is unknown and DROP is
            // skipped; when one exists, it is dropped so CREATE TABLE does not fail. sure_date and
            // clothingid are VARCHAR because the subtotal and total rows write labels such as '总计'
            // into them; the CAST to DATE values are stored as text.
            s.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#tmp1') <> 0 DROP TABLE #tmp1;
CREATE TABLE #tmp1
(
    type1 VARCHAR(300),--性质
    type2 VARCHAR(300),--单据类型
    setdepotid VARCHAR(300),--发货机构编号
    setdepotname VARCHAR(300),--发货机构名称
    getdepotid VARCHAR(300),--收货机构编号
    getdepotname VARCHAR(300),--收货机构名称
    code VARCHAR(300),--单号
    type3 VARCHAR(300),--发/退货类型
    sure_date VARCHAR(300),--日期
    clothingid VARCHAR(300),--货号
    nums int,--数量
    x_price decimal(18,2),--现价
    xpsums decimal(18,2),--现价金额
    s_price decimal(18,2),--结算价
    spsums decimal(18,2),--结算金额
    discount decimal(18,6),--折扣
    comment VARCHAR(3000)--备注
)
");

            // Sell bills. type1 uses the d_type of the bill's depot_id depot: below 79 gives
            // '1自营', anything else, including a NULL d_type, gives '2加盟'. The receiving columns
            // come from b_merchant, not b_depot. INNER JOINs drop any line whose goods, depot or
            // merchant has no match, and NOLOCK reads without shared locks.
            s.Sql.AppendLine(@"
--1发货
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
CASE WHEN c.d_type<79 THEN '1自营' ELSE '2加盟' END,
'1发货',
d.depotid,
d.s_name,
e.merchantid,
e.s_name,
a.code,
a.selltype,
CAST(a.sure_date as DATE),
clo.clothingid,
sub.nums,
sub.x_price,
sub.nums*sub.x_price,
sub.s_price,
sub.nums*sub.s_price,
sub.discount,
a.comment
FROM u_sell a (NOLOCK)
INNER JOIN u_sellsub sub (NOLOCK) on a.id=sub.code
INNER JOIN b_clothing clo (NOLOCK) on clo.id=sub.clothing_id
INNER JOIN b_depot c (NOLOCK) on a.depot_id=c.id
INNER JOIN b_depot d (NOLOCK) on a.setdepot_id=d.id
INNER JOIN b_merchant e (NOLOCK) on a.merchant_id=e.id
WHERE 
(a.sure_date BETWEEN @begdate AND @enddate) 
AND a.sure>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id);
");

            // Return bills, signed negative: a line of 3 at s_price 50 is stored as nums -3 and
            // spsums -150. The sending columns come from b_merchant via setmerchant_id, while
            // type1 and the depot filter use setdepot_id.
            s.Sql.Append(@"
--2退货
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
CASE WHEN c.d_type<79 THEN '1自营' ELSE '2加盟' END,
'2退货',
d.merchantid,
d.s_name,
e.merchantid,
e.s_name,
a.code,
a.selltype,
CAST(a.sure_date as DATE),
clo.clothingid,
sub.nums*-1,
sub.x_price,
sub.nums*sub.x_price*-1,
sub.s_price,
sub.nums*sub.s_price*-1,
sub.discount,
a.comment
FROM u_outindent a (NOLOCK)
INNER JOIN u_outindentsub sub (NOLOCK) on a.id=sub.code
INNER JOIN b_clothing clo (NOLOCK) on clo.id=sub.clothing_id
INNER JOIN b_depot c (NOLOCK) on a.setdepot_id=c.id
INNER JOIN b_merchant d (NOLOCK) on a.setmerchant_id=d.id
INNER JOIN b_merchant e (NOLOCK) on a.merchant_id=e.id
WHERE 
(a.sure_date BETWEEN @begdate AND @enddate) 
AND a.sure>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.setdepot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id);
");

            // Receiving side of u_msell bills: positive quantities priced with get_x_price,
            // get_s_price and get_discount, filtered and classed by the bill's depot_id.
            s.Sql.Append(@"
--3跨区（跨区收货）
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
CASE WHEN c.d_type<79 THEN '1自营' ELSE '2加盟' END,
'3跨区',
d.merchantid,
d.s_name,
e.merchantid,
e.s_name,
a.code,
a.selltype,
CAST(a.sure_date as DATE),
clo.clothingid,
sub.nums,
sub.get_x_price,
sub.nums*sub.get_x_price,
sub.get_s_price,
sub.nums*sub.get_s_price,
sub.get_discount,
a.comment
FROM u_msell a (NOLOCK)
INNER JOIN u_msellsub sub (NOLOCK) on a.id=sub.code
INNER JOIN b_clothing clo (NOLOCK) on clo.id=sub.clothing_id
INNER JOIN b_depot c (NOLOCK) on a.depot_id=c.id
INNER JOIN b_merchant d (NOLOCK) on a.setmerchant_id=d.id
INNER JOIN b_merchant e (NOLOCK) on a.merchant_id=e.id
WHERE 
(a.sure_date BETWEEN @begdate AND @enddate) 
AND a.sure>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id);
");

            // Sending side of the same u_msell bills, negated and priced with the ordinary x_price
            // and s_price. When both depots are in #dpt, a bill yields rows from both blocks: 10
            // pieces with get_s_price 40 and s_price 45 give +400 and -450, so nums nets to 0
            // while spsums nets to -50.
            s.Sql.Append(@"
--4跨区
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
CASE WHEN c.d_type<79 THEN '1自营' ELSE '2加盟' END,
'4跨区',
d.merchantid,
d.s_name,
e.merchantid,
e.s_name,
a.code,
a.selltype,
CAST(a.sure_date as DATE),
clo.clothingid,
sub.nums*-1,
sub.x_price,
sub.nums*sub.x_price*-1,
sub.s_price,
sub.nums*sub.s_price*-1,
sub.discount,
a.comment
FROM u_msell a (NOLOCK)
INNER JOIN u_msellsub sub (NOLOCK) on a.id=sub.code
INNER JOIN b_clothing clo (NOLOCK) on clo.id=sub.clothing_id
INNER JOIN b_depot c (NOLOCK) on a.setdepot_id=c.id
INNER JOIN b_merchant d (NOLOCK) on a.setmerchant_id=d.id
INNER JOIN b_merchant e (NOLOCK) on a.merchant_id=e.id
WHERE 
(a.sure_date BETWEEN @begdate AND @enddate) 
AND a.sure>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.setdepot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id);
");

            // Runs once, after every detail block, so it groups only detail rows, giving one row
            // per type1/type2 pair. Quantities and amounts are summed, but prices and discount are
            // plain averages over lines: 1 piece at 100 and 9 at 50 average 75, while amount over
            // quantity is 55. With no detail rows, GROUP BY yields no subtotal rows.
            s.Sql.Append(@"
--ZZ小计
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
type1,
type2,
'ZZ小计',
'ZZ小计',
'ZZ小计',
'ZZ小计',
'ZZ小计',
'ZZ小计',
'ZZ小计',
'ZZ小计',
SUM(nums),
AVG(x_price),
SUM(xpsums),
AVG(s_price),
SUM(spsums),
AVG(discount),
''
FROM #tmp1
GROUP BY type1,type2;
");

            // The <> 'ZZ小计' test keeps subtotals out, so each detail line is counted once: detail
            // nums 5 and -2 total 3, not 6. With no detail rows, an aggregate without GROUP BY
            // still inserts one total row whose sums are NULL.
            s.Sql.Append(@"
--总计
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
'总计',
'总计',
'总计',
'总计',
'总计',
'总计',
'总计',
'总计',
'总计',
'总计',
SUM(nums),
AVG(x_price),
SUM(xpsums),
AVG(s_price),
SUM(spsums),
AVG(discount),
''
FROM #tmp1 WHERE setdepotid<>'ZZ小计';
");

            // Copies every row of #tmp1, detail, subtotal and total, into the table named
            // @@temptable; no ORDER BY is applied here.
            s.Sql.Append(" SELECT * INTO @@temptable FROM #tmp1 ");

            // The property names match @begdate and @enddate in the text. Only the first ten
            // characters of each filter value are kept, so any time part is dropped; with BETWEEN
            // being inclusive, the window runs from the start of the first day to 23:59:59.996 on
            // the last. A value shorter than ten characters makes Substring throw
            // ArgumentOutOfRangeException.
            s.Execute(new
            {
                @begdate = p.Get("filter_begdate").Value.Substring(0, 10) + " 00:00:00.000",
                @enddate = p.Get("filter_enddate").Value.Substring(0, 10) + " 23:59:59.996"
            });

            // Read after Execute; this name is the method's only output, and the rows are read
            // through it.
            return s.TableName;
        }

        /// <summary>
        /// Receiving blocks 01, 03, 05 and 10 filter on the bill's depot_id and class type1 by that
        /// depot. Blocks 01, 03 and 05 also test getsure_date and need both sure and get_sure above
        /// zero. Sending blocks 02, 04, 06 and 07 test sure_date, need only sure above zero, filter
        /// on setdepot_id and negate. A bill confirmed in the window but not yet received therefore
        /// shows only its negative row.
        /// </summary>
        public string GetData2(DbReport db, CloudParamEntity p)
        {
            var s = new SqlBuilderEntity(db);

            // As in GetData1, #dpt and #sty must exist before the batch runs, so these calls
            // precede the appended text.
            s.AddPowerDepot(p);
            s.AddPowerStyle(p);

            // The same #tmp1 name and layout as GetData1, so the DROP guard covers a table left by
            // either method in the same session.
            s.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#tmp1') <> 0 DROP TABLE #tmp1;
CREATE TABLE #tmp1
(
    type1 VARCHAR(300),--性质
    type2 VARCHAR(300),--单据类型
    setdepotid VARCHAR(300),--发货机构编号
    setdepotname VARCHAR(300),--发货机构名称
    getdepotid VARCHAR(300),--收货机构编号
    getdepotname VARCHAR(300),--收货机构名称
    code VARCHAR(300),--单号
    type3 VARCHAR(300),--发/退货类型
    sure_date VARCHAR(300),--日期
    clothingid VARCHAR(300),--货号
    nums int,--数量
    x_price decimal(18,2),--现价
    xpsums decimal(18,2),--现价金额
    s_price decimal(18,2),--结算价
    spsums decimal(18,2),--结算金额
    discount decimal(18,6),--折扣
    comment VARCHAR(3000)--备注
)
");

            // Both ends come from b_depot here, unlike GetData1. The two-digit prefixes keep text
            // order equal to block order: '09零售' sorts before '10入库', which '9零售' would not.
            s.Sql.AppendLine(@"
--01发货
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
CASE WHEN e.d_type<79 THEN '1自营' ELSE '2加盟' END,
'01发货',
d.depotid,
d.s_name,
e.depotid,
e.s_name,
a.code,
a.selltype,
CAST(a.getsure_date as DATE),
clo.clothingid,
sub.nums,
sub.x_price,
sub.nums*sub.x_price,
sub.s_price,
sub.nums*sub.s_price,
sub.discount,
a.comment
FROM u_sell a (NOLOCK)
INNER JOIN u_sellsub sub (NOLOCK) on a.id=sub.code
INNER JOIN b_clothing clo (NOLOCK) on clo.id=sub.clothing_id
INNER JOIN b_depot d (NOLOCK) on a.setdepot_id=d.id
INNER JOIN b_depot e (NOLOCK) on a.depot_id=e.id
WHERE 
(a.getsure_date BETWEEN @begdate AND @enddate) 
AND a.sure>0 AND a.get_sure>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id);
");

            // Sending side of the u_sell bills read by 01, so a bill with both depots in #dpt nets
            // its quantity to zero once it is received.
            s.Sql.AppendLine(@"
--02发货
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
CASE WHEN d.d_type<79 THEN '1自营' ELSE '2加盟' END,
'02发货',
d.depotid,
d.s_name,
e.depotid,
e.s_name,
a.code,
a.selltype,
CAST(a.sure_date as DATE),
clo.clothingid,
sub.nums*-1,
sub.x_price,
sub.nums*sub.x_price*-1,
sub.s_price,
sub.nums*sub.s_price*-1,
sub.discount,
a.comment
FROM u_sell a (NOLOCK)
INNER JOIN u_sellsub sub (NOLOCK) on a.id=sub.code
INNER JOIN b_clothing clo (NOLOCK) on clo.id=sub.clothing_id
INNER JOIN b_depot d (NOLOCK) on a.setdepot_id=d.id
INNER JOIN b_depot e (NOLOCK) on a.depot_id=e.id
WHERE 
(a.sure_date BETWEEN @begdate AND @enddate) 
AND a.sure>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.setdepot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id);
");

            // Receiving side of u_msell, priced with the get_ columns; sending-side rows for the
            // same bills come from 04 at ordinary prices, so their amounts need not cancel.
            s.Sql.Append(@"
--03跨区（跨区收货）
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
CASE WHEN e.d_type<79 THEN '1自营' ELSE '2加盟' END,
'03跨区',
d.depotid,
d.s_name,
e.depotid,
e.s_name,
a.code,
a.selltype,
CAST(a.getsure_date as DATE),
clo.clothingid,
sub.nums,
sub.get_x_price,
sub.nums*sub.get_x_price,
sub.get_s_price,
sub.nums*sub.get_s_price,
sub.get_discount,
a.comment
FROM u_msell a (NOLOCK)
INNER JOIN u_msellsub sub (NOLOCK) on a.id=sub.code
INNER JOIN b_clothing clo (NOLOCK) on clo.id=sub.clothing_id
INNER JOIN b_depot d (NOLOCK) on a.setdepot_id=d.id
INNER JOIN b_depot e (NOLOCK) on a.depot_id=e.id
WHERE 
(a.getsure_date BETWEEN @begdate AND @enddate) 
AND a.sure>0 AND a.get_sure>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id);
");

            s.Sql.Append(@"
--04跨区（跨区发货）
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
CASE WHEN d.d_type<79 THEN '1自营' ELSE '2加盟' END,
'04跨区',
d.depotid,
d.s_name,
e.depotid,
e.s_name,
a.code,
a.selltype,
CAST(a.sure_date as DATE),
clo.clothingid,
sub.nums*-1,
sub.x_price,
sub.nums*sub.x_price*-1,
sub.s_price,
sub.nums*sub.s_price*-1,
sub.discount,
a.comment
FROM u_msell a (NOLOCK)
INNER JOIN u_msellsub sub (NOLOCK) on a.id=sub.code
INNER JOIN b_clothing clo (NOLOCK) on clo.id=sub.clothing_id
INNER JOIN b_depot d (NOLOCK) on a.setdepot_id=d.id
INNER JOIN b_depot e (NOLOCK) on a.depot_id=e.id
WHERE 
(a.sure_date BETWEEN @begdate AND @enddate) 
AND a.sure>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.setdepot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id);
");

            // Transfer bills from u_move follow the same receive/send pairing as 03 and 04, with
            // 06 as the sending half.
            s.Sql.Append(@"
--05调拨（调拨收货）
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
CASE WHEN e.d_type<79 THEN '1自营' ELSE '2加盟' END,
'05调拨',
d.depotid,
d.s_name,
e.depotid,
e.s_name,
a.code,
a.selltype,
CAST(a.getsure_date as DATE),
clo.clothingid,
sub.nums,
sub.get_x_price,
sub.nums*sub.get_x_price,
sub.get_s_price,
sub.nums*sub.get_s_price,
sub.get_discount,
a.comment
FROM u_move a (NOLOCK)
INNER JOIN u_movesub sub (NOLOCK) on a.id=sub.code
INNER JOIN b_clothing clo (NOLOCK) on clo.id=sub.clothing_id
INNER JOIN b_depot d (NOLOCK) on a.setdepot_id=d.id
INNER JOIN b_depot e (NOLOCK) on a.depot_id=e.id
WHERE 
(a.getsure_date BETWEEN @begdate AND @enddate) 
AND a.sure>0 AND a.get_sure>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id);
");

            s.Sql.Append(@"
--06调拨（调拨发货）
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
CASE WHEN d.d_type<79 THEN '1自营' ELSE '2加盟' END,
'06调拨',
d.depotid,
d.s_name,
e.depotid,
e.s_name,
a.code,
a.selltype,
CAST(a.sure_date as DATE),
clo.clothingid,
sub.nums*-1,
sub.x_price,
sub.nums*sub.x_price*-1,
sub.s_price,
sub.nums*sub.s_price*-1,
sub.discount,
a.comment
FROM u_move a (NOLOCK)
INNER JOIN u_movesub sub (NOLOCK) on a.id=sub.code
INNER JOIN b_clothing clo (NOLOCK) on clo.id=sub.clothing_id
INNER JOIN b_depot d (NOLOCK) on a.setdepot_id=d.id
INNER JOIN b_depot e (NOLOCK) on a.depot_id=e.id
WHERE 
(a.sure_date BETWEEN @begdate AND @enddate) 
AND a.sure>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.setdepot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id);
");

            // Return bills from u_outindentset, counted against the sending depot with negative
            // quantities; 08 reads the receiving counterpart.
            s.Sql.AppendLine(@"
--07退发
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
CASE WHEN d.d_type<79 THEN '1自营' ELSE '2加盟' END,
'07退发',
d.depotid,
d.s_name,
e.depotid,
e.s_name,
a.code,
a.selltype,
CAST(a.sure_date as DATE),
clo.clothingid,
sub.nums*-1,
sub.x_price,
sub.nums*sub.x_price*-1,
sub.s_price,
sub.nums*sub.s_price*-1,
sub.discount,
a.comment
FROM u_outindentset a (NOLOCK)
INNER JOIN u_outindentsetsub sub (NOLOCK) on a.id=sub.code
INNER JOIN b_clothing clo (NOLOCK) on clo.id=sub.clothing_id
INNER JOIN b_depot d (NOLOCK) on a.setdepot_id=d.id
INNER JOIN b_depot e (NOLOCK) on a.depot_id=e.id
WHERE 
(a.sure_date BETWEEN @begdate AND @enddate) 
AND a.sure>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.setdepot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id);
");

            // This reads the u_outindent return-receipt bills, the receiving side of the returns
            // that 07 reads from u_outindentset, from the receiving depot, with positive quantities.
            s.Sql.AppendLine(@"
--08退收
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
CASE WHEN e.d_type<79 THEN '1自营' ELSE '2加盟' END,
'08退收',
d.depotid,
d.s_name,
e.depotid,
e.s_name,
a.code,
a.selltype,
CAST(a.sure_date as DATE),
clo.clothingid,
sub.nums,
sub.x_price,
sub.nums*sub.x_price,
sub.s_price,
sub.nums*sub.s_price,
sub.discount,
a.comment
FROM u_outindent a (NOLOCK)
INNER JOIN u_outindentsub sub (NOLOCK) on a.id=sub.code
INNER JOIN b_clothing clo (NOLOCK) on clo.id=sub.clothing_id
INNER JOIN b_depot d (NOLOCK) on a.setdepot_id=d.id
INNER JOIN b_depot e (NOLOCK) on a.depot_id=e.id
WHERE 
(a.sure_date BETWEEN @begdate AND @enddate) 
AND a.sure>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id);
");

            // d and e are both joined on depot_id, so the sending and receiving columns name the
            // same depot; quantities are negated, so a sale of 2 shows nums -2.
            s.Sql.AppendLine(@"
--09零售
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
CASE WHEN e.d_type<79 THEN '1自营' ELSE '2加盟' END,
'09零售',
d.depotid,
d.s_name,
e.depotid,
e.s_name,
a.code,
a.selltype,
CAST(a.sure_date as DATE),
clo.clothingid,
sub.nums*-1,
sub.x_price,
sub.nums*sub.x_price*-1,
sub.s_price,
sub.nums*sub.s_price*-1,
sub.discount,
a.comment
FROM u_retail a (NOLOCK)
INNER JOIN u_retailsub sub (NOLOCK) on a.id=sub.code
INNER JOIN b_clothing clo (NOLOCK) on clo.id=sub.clothing_id
INNER JOIN b_depot d (NOLOCK) on a.depot_id=d.id
INNER JOIN b_depot e (NOLOCK) on a.depot_id=e.id
WHERE 
(a.sure_date BETWEEN @begdate AND @enddate) 
AND a.sure>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id);
");

            // The sending columns come from b_supplier, so setdepotid holds a supplierid rather
            // than a depot code; the filter, type1 and positive sign all follow the receiving
            // depot.
            s.Sql.AppendLine(@"
--10入库
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
CASE WHEN e.d_type<79 THEN '1自营' ELSE '2加盟' END,
'10入库',
d.supplierid,
d.s_name,
e.depotid,
e.s_name,
a.code,
a.selltype,
CAST(a.sure_date as DATE),
clo.clothingid,
sub.nums,
sub.x_price,
sub.nums*sub.x_price,
sub.s_price,
sub.nums*sub.s_price,
sub.discount,
a.comment
FROM u_indepot a (NOLOCK)
INNER JOIN u_indepotsub sub (NOLOCK) on a.id=sub.code
INNER JOIN b_clothing clo (NOLOCK) on clo.id=sub.clothing_id
INNER JOIN b_supplier d (NOLOCK) on a.supplier_id=d.id
INNER JOIN b_depot e (NOLOCK) on a.depot_id=e.id
WHERE 
(a.sure_date BETWEEN @begdate AND @enddate) 
AND a.sure>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id);
");

            // The supplier fills the receiving columns; the bill's depot_id is the depot giving
            // stock, so it drives the filter, type1 and the negative sign.
            s.Sql.AppendLine(@"
--11退厂
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
CASE WHEN d.d_type<79 THEN '1自营' ELSE '2加盟' END,
'11退厂',
d.depotid,
d.s_name,
e.supplierid,
e.s_name,
a.code,
a.selltype,
CAST(a.sure_date as DATE),
clo.clothingid,
sub.nums*-1,
sub.x_price,
sub.nums*sub.x_price*-1,
sub.s_price,
sub.nums*sub.s_price*-1,
sub.discount,
a.comment
FROM u_outdepot a (NOLOCK)
INNER JOIN u_outdepotsub sub (NOLOCK) on a.id=sub.code
INNER JOIN b_clothing clo (NOLOCK) on clo.id=sub.clothing_id
INNER JOIN b_depot d (NOLOCK) on a.depot_id=d.id
INNER JOIN b_supplier e (NOLOCK) on a.supplier_id=e.id
WHERE 
(a.sure_date BETWEEN @begdate AND @enddate) 
AND a.sure>0
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id);
");

            // Same rule as in GetData1. With eleven type2 values and two type1 values, this yields
            // at most 22 subtotal rows.
            s.Sql.Append(@"
--ZZ小计
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
type1,
type2,
'ZZ小计',
'ZZ小计',
'ZZ小计',
'ZZ小计',
'ZZ小计',
'ZZ小计',
'ZZ小计',
'ZZ小计',
SUM(nums),
AVG(x_price),
SUM(xpsums),
AVG(s_price),
SUM(spsums),
AVG(discount),
''
FROM #tmp1
GROUP BY type1,type2;
");

            // Excludes subtotal rows, as in GetData1, so the total sums detail lines from all
            // eleven blocks once.
            s.Sql.Append(@"
--总计
INSERT INTO #tmp1(type1,type2,setdepotid,setdepotname,getdepotid,getdepotname,code,type3,sure_date,clothingid,nums,x_price,xpsums,s_price,spsums,discount,comment)
SELECT 
'总计',
'总计',
'总计',
'总计',
'总计',
'总计',
'总计',
'总计',
'总计',
'总计',
SUM(nums),
AVG(x_price),
SUM(xpsums),
AVG(s_price),
SUM(spsums),
AVG(discount),
''
FROM #tmp1 WHERE setdepotid<>'ZZ小计';
");

            s.Sql.Append(" SELECT * INTO @@temptable FROM #tmp1 ");

            // Builds the same day-aligned range as GetData1; for received bills it bounds
            // getsure_date, and for all others sure_date.
            s.Execute(new
                   {
                       @begdate = p.Get("filter_begdate").Value.Substring(0, 10) + " 00:00:00.000",
                       @enddate = p.Get("filter_enddate").Value.Substring(0, 10) + " 23:59:59.996"
                   });

            // Read after Execute, like GetData1; callers reach this report's rows through this
            // name.
            return s.TableName;
        }
    }
}
