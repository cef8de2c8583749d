/*
 * Four report queries each list stock-movement document lines for one style and color, posted on
 * or before @filter_enddate and either with get_sure 0 or a getsure_date after that date; three of
 * them also narrow to one size. Each method strips the user id into a temp-table suffix, creates a
 * SqlBuilderEntity, calls AddPowerDepot and appends one SQL script. The script stages matching
 * lines in #main, copies them with bill header fields into #temp from a bill table chosen by
 * formtype, and then selects them with style, depot, color, size, brand and form names into the
 * @@temptable token. After Execute(where) runs the script, the method returns a FROM clause over
 * sqlBuilder.TableName with alias tb. The methods share no state and differ only in the WHERE that
 * fills #main.
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcReport
    {
        /// <summary>
        /// 存销统计报表 - 款色
        /// </summary>
        public string queryZtStockSubDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // Keeps only letters, digits and underscores from p.UserId and uses the result as the
            // suffix spliced into the #main and #temp table names, so the names stay plain
            // identifiers. For example, a UserId of "ab-12" gives "ab12" and the tables #mainab12
            // and #tempab12. Every later reference in the script must use this same suffix,
            // because the staging SELECT, the four INSERTs and the final SELECT all find the
            // tables by that name.
            var uid = new string(Convert.ToString((object)p.UserId).Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
            // A fresh builder for each call, so script text appended by an earlier report call is
            // not carried into this one. It is bound to db and is the only object that the later
            // Execute and TableName calls use.
            var sqlBuilder = new SqlBuilderEntity(db);
            // Receives p before any script text is appended; all four methods keep this order,
            // with AddPowerDepot first and AppendLine second.
            sqlBuilder.AddPowerDepot(p);
            //一次性得到所有单据信息
            sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#main" + uid + @"')<>0 DROP TABLE #main" + uid + @";
IF OBJECT_ID('tempdb.dbo.#temp" + uid + @"')<>0 DROP TABLE #temp" + uid + @";
CREATE TABLE #temp" + uid + @"
(
  formtype int,
  code VARCHAR(50),
  selltype VARCHAR(100),
  setdepot_id VARCHAR(50),
  depot_id VARCHAR(50),
  style_id VARCHAR(50),
  color_id VARCHAR(50),
  size_id VARCHAR(50),
  nums INT,
  j_price NUMERIC(18,6),
  x_price NUMERIC(18,6),
  discount NUMERIC(18,6),
  s_price NUMERIC(18,6),
  sure_name VARCHAR(50),
  sure_date DATETIME,
  comment VARCHAR(500),
)

SELECT a.formtype,a.bill_id,b.style_id,b.color_id,b.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price
INTO #main" + uid + @"
FROM dbo.view_stock_transport a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id 
WHERE a.sure_date <=@filter_enddate AND (a.get_sure= 0 OR a.getsure_date >@filter_enddate) AND a.depot_id=@filter_depot AND b.style_id=@filter_style AND b.color_id=@filter_color 
INSERT INTO #temp" + uid + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + uid + @" a
INNER JOIN dbo.u_sell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=4

INSERT INTO #temp" + uid + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + uid + @" a
INNER JOIN dbo.u_move b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=6

INSERT INTO #temp" + uid + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + uid + @" a
INNER JOIN dbo.u_msell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=8

INSERT INTO #temp" + uid + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + uid + @" a
INNER JOIN dbo.u_outindentset b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=10

SELECT 
    h.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型
    d.depotid setdepotid,--发货地编号
    d.s_name as setdepot_name,--发货地名称
    c.depotid,--收货地编号
    c.s_name as depot_name,--收货地名称
    b.styleid,--款式编号
    b.s_name as style_name,--款式名称
    e.colorname as color_name,e.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    a.sure_name,--登帐人
    a.sure_date,--登帐日期
    a.comment,--单据备注
    f.showorder as size_order,
    g.[name] AS brand_name ,
    b.[st_year] ,
    b.[st_month] ,
    b.[st_dl] ,
    b.[st_xl] ,
    b.[st_cloth] ,
    b.[st_xz] ,
    b.[st_type] ,
    b.[st_sex] ,
    b.[st_pitch] ,
    b.[st_patern] ,
    b.[st_bd] ,
    b.[st_selltype] ,
    b.[st_form] ,
    b.[st_stylist] ,
    b.[st_price] ,
    b.[unit],
    b.[comment] AS style_comment
INTO @@temptable
FROM #temp" + uid + @" a
INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id
INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id
INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id
INNER JOIN view_formtype h ON h.formtype = a.formtype
where isnull(a.nums,0)!=0");
            // Runs the whole script and is the only place the where argument enters. Nothing in
            // this method binds @filter_enddate, @filter_depot, @filter_style or @filter_color,
            // yet the script reads them. The script first drops any #main or #temp table with this
            // suffix left in the session; OBJECT_ID gives NULL when the table is absent, so the
            // DROP is skipped. It then stages the lines and sends formtype 4, 6, 8 and 10 to
            // u_sell, u_move, u_msell and u_outindentset. Any other formtype is discarded because
            // no INSERT selects it.
            sqlBuilder.Execute(where);
            // Returns only a FROM fragment with alias tb, so the caller supplies the select list,
            // grouping and ordering. Amount columns are computed per line as nums times price; for
            // example, nums 3 with j_price 120.5 gives jpsums 361.5. Lines whose nums is 0 or NULL
            // are removed by isnull(a.nums,0)!=0, while negative quantities remain.
            return "FROM " + sqlBuilder.TableName + " as tb";
        }
        /// <summary>
        /// 存销统计 - 库单(数量核对)
        /// </summary>
        public string queryZtStockSubDepotClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Uses the same suffix rule as the style-color report. Both methods create #main and
            // #temp under this suffix, so running one after the other in the same session works
            // only because each script drops the existing tables first.
            var uid = new string(Convert.ToString((object)p.UserId).Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
            // A separate builder from the other report methods; this one's script narrows the
            // staging query by size as well.
            var sqlBuilder = new SqlBuilderEntity(db);
            // Kept ahead of AppendLine, as in the other methods.
            sqlBuilder.AddPowerDepot(p);
            //一次性得到所有单据信息
            sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#main" + uid + @"')<>0 DROP TABLE #main" + uid + @";
IF OBJECT_ID('tempdb.dbo.#temp" + uid + @"')<>0 DROP TABLE #temp" + uid + @";
CREATE TABLE #temp" + uid + @"
(
  formtype int,
  code VARCHAR(50),
  selltype VARCHAR(100),
  setdepot_id VARCHAR(50),
  depot_id VARCHAR(50),
  style_id VARCHAR(50),
  color_id VARCHAR(50),
  size_id VARCHAR(50),
  nums INT,
  j_price NUMERIC(18,6),
  x_price NUMERIC(18,6),
  discount NUMERIC(18,6),
  s_price NUMERIC(18,6),
  sure_name VARCHAR(50),
  sure_date DATETIME,
  comment VARCHAR(500),
)

SELECT a.formtype,a.bill_id,b.style_id,b.color_id,b.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price
INTO #main" + uid + @"
FROM dbo.view_stock_transport a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id 
WHERE a.sure_date <=@filter_enddate AND (a.get_sure= 0 OR a.getsure_date >@filter_enddate) AND a.depot_id=@filter_depot AND b.style_id=@filter_style AND b.color_id=@filter_color AND b.size_id=@filter_size

INSERT INTO #temp" + uid + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + uid + @" a
INNER JOIN dbo.u_sell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=4

INSERT INTO #temp" + uid + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + uid + @" a
INNER JOIN dbo.u_move b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=6

INSERT INTO #temp" + uid + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + uid + @" a
INNER JOIN dbo.u_msell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=8

INSERT INTO #temp" + uid + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + uid + @" a
INNER JOIN dbo.u_outindentset b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=10

SELECT 
    h.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型
    d.depotid setdepotid,--发货地编号
    d.s_name as setdepot_name,--发货地名称
    c.depotid,--收货地编号
    c.s_name as depot_name,--收货地名称
    b.styleid,--款式编号
    b.s_name as style_name,--款式名称
    e.colorname as color_name,e.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    a.sure_name,--登帐人
    a.sure_date,--登帐日期
    a.comment,--单据备注
    f.showorder as size_order,
    g.[name] AS brand_name ,
    b.[st_year] ,
    b.[st_month] ,
    b.[st_dl] ,
    b.[st_xl] ,
    b.[st_cloth] ,
    b.[st_xz] ,
    b.[st_type] ,
    b.[st_sex] ,
    b.[st_pitch] ,
    b.[st_patern] ,
    b.[st_bd] ,
    b.[st_selltype] ,
    b.[st_form] ,
    b.[st_stylist] ,
    b.[st_price] ,
    b.[unit],
    b.[comment] AS style_comment
INTO @@temptable
FROM #temp" + uid + @" a
INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id
INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id
INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id
INNER JOIN view_formtype h ON h.formtype = a.formtype
where isnull(a.nums,0)!=0");
            // The staging SELECT here also requires b.size_id=@filter_size, so only one size of
            // the style-color reaches #temp. A line survives only if its clothing row matches,
            // through the inner join to b_clothing. In the final SELECT it also needs matching
            // rows for the style, both depots, the color, the size, the style's brand in b_looksub
            // and the formtype in view_formtype. A missing lookup row removes the line rather than
            // leaving NULL names.
            sqlBuilder.Execute(where);
            // The fragment has the same shape as in the other methods, so a caller reads depot,
            // merchant and province results the same way. Its columns include the style attributes
            // st_year through st_price, unit and style_comment.
            return "FROM " + sqlBuilder.TableName + " as tb";
        }
        /// <summary>
        /// 存销统计 - 库单(数量核对)
        /// </summary>
        public string queryZtStockSubMerchantClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // The merchant scope builds its suffix the same way, so its temp tables share names
            // with the depot reports run under the same user. It relies on the same
            // drop-before-create step.
            var uid = new string(Convert.ToString((object)p.UserId).Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
            // Its own builder, bound to db and used only through Execute and TableName below.
            var sqlBuilder = new SqlBuilderEntity(db);
            // Receives p first, before the script, as in the depot reports.
            sqlBuilder.AddPowerDepot(p);
            //一次性得到所有单据信息
            sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#main" + uid + @"')<>0 DROP TABLE #main" + uid + @";
IF OBJECT_ID('tempdb.dbo.#temp" + uid + @"')<>0 DROP TABLE #temp" + uid + @";
CREATE TABLE #temp" + uid + @"
(
  formtype int,
  code VARCHAR(50),
  selltype VARCHAR(100),
  setdepot_id VARCHAR(50),
  depot_id VARCHAR(50),
  style_id VARCHAR(50),
  color_id VARCHAR(50),
  size_id VARCHAR(50),
  nums INT,
  j_price NUMERIC(18,6),
  x_price NUMERIC(18,6),
  discount NUMERIC(18,6),
  s_price NUMERIC(18,6),
  sure_name VARCHAR(50),
  sure_date DATETIME,
  comment VARCHAR(500),
)

SELECT a.formtype,a.bill_id,b.style_id,b.color_id,b.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price
INTO #main" + uid + @"
FROM dbo.view_stock_transport a
LEFT JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id 
LEFT JOIN b_depot c (NOLOCK) on a.depot_id=c.id
WHERE c.merchant_id=@filter_merchant AND a.sure_date <=@filter_enddate AND (a.get_sure= 0 OR a.getsure_date >@filter_enddate)  AND b.style_id=@filter_style AND b.color_id=@filter_color AND b.size_id=@filter_size

INSERT INTO #temp" + uid + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + uid + @" a
INNER JOIN dbo.u_sell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=4

INSERT INTO #temp" + uid + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + uid + @" a
INNER JOIN dbo.u_move b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=6

INSERT INTO #temp" + uid + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + uid + @" a
INNER JOIN dbo.u_msell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=8

INSERT INTO #temp" + uid + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + uid + @" a
INNER JOIN dbo.u_outindentset b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=10

SELECT 
    h.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型
    d.depotid setdepotid,--发货地编号
    d.s_name as setdepot_name,--发货地名称
    c.depotid,--收货地编号
    c.s_name as depot_name,--收货地名称
    b.styleid,--款式编号
    b.s_name as style_name,--款式名称
    e.colorname as color_name,e.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    a.sure_name,--登帐人
    a.sure_date,--登帐日期
    a.comment,--单据备注
    f.showorder as size_order,
    g.[name] AS brand_name ,
    b.[st_year] ,
    b.[st_month] ,
    b.[st_dl] ,
    b.[st_xl] ,
    b.[st_cloth] ,
    b.[st_xz] ,
    b.[st_type] ,
    b.[st_sex] ,
    b.[st_pitch] ,
    b.[st_patern] ,
    b.[st_bd] ,
    b.[st_selltype] ,
    b.[st_form] ,
    b.[st_stylist] ,
    b.[st_price] ,
    b.[unit],
    b.[comment] AS style_comment
INTO @@temptable
FROM #temp" + uid + @" a
INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id
INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id
INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id
INNER JOIN view_formtype h ON h.formtype = a.formtype
where isnull(a.nums,0)!=0");
            // The merchant script differs in its staging SELECT. It LEFT JOINs b_clothing and
            // b_depot and matches depots through c.merchant_id=@filter_merchant instead of a
            // single depot id. The WHERE also compares c.merchant_id, b.style_id, b.color_id and
            // b.size_id with parameters. A line with no matching depot or clothing row has NULL in
            // those columns and is filtered out, so the staged set is what inner joins would give.
            // Every depot carrying that merchant id is covered.
            sqlBuilder.Execute(where);
            // Returns the merchant result as a FROM fragment over sqlBuilder.TableName with alias
            // tb.
            return "FROM " + sqlBuilder.TableName + " as tb";
        }
        /// <summary>
        /// 存销统计 - 省份款色尺码数量核对
        /// </summary>
        public string queryZtStockSubProvinceClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // The province scope builds its suffix the same way. p.UserId is the only value these
            // methods read from p directly; the whole of p goes to AddPowerDepot.
            var uid = new string(Convert.ToString((object)p.UserId).Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
            // Its own builder for the province script.
            var sqlBuilder = new SqlBuilderEntity(db);
            // Receives p before the script text, keeping the order shared by all four methods.
            sqlBuilder.AddPowerDepot(p);
            //一次性得到所有单据信息
            sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#main" + uid + @"')<>0 DROP TABLE #main" + uid + @";
IF OBJECT_ID('tempdb.dbo.#temp" + uid + @"')<>0 DROP TABLE #temp" + uid + @";
CREATE TABLE #temp" + uid + @"
(
  formtype int,
  code VARCHAR(50),
  selltype VARCHAR(100),
  setdepot_id VARCHAR(50),
  depot_id VARCHAR(50),
  style_id VARCHAR(50),
  color_id VARCHAR(50),
  size_id VARCHAR(50),
  nums INT,
  j_price NUMERIC(18,6),
  x_price NUMERIC(18,6),
  discount NUMERIC(18,6),
  s_price NUMERIC(18,6),
  sure_name VARCHAR(50),
  sure_date DATETIME,
  comment VARCHAR(500),
)

SELECT a.formtype,a.bill_id,b.style_id,b.color_id,b.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price
INTO #main" + uid + @"
FROM dbo.view_stock_transport a
LEFT JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id 
LEFT JOIN b_depot c (NOLOCK) on a.depot_id=c.id
WHERE a.sure_date <=@filter_enddate AND (a.get_sure= 0 OR a.getsure_date >@filter_enddate) AND c.st_province=@filter_province AND b.style_id=@filter_style AND b.color_id=@filter_color AND b.size_id=@filter_size

INSERT INTO #temp" + uid + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + uid + @" a
INNER JOIN dbo.u_sell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=4

INSERT INTO #temp" + uid + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + uid + @" a
INNER JOIN dbo.u_move b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=6

INSERT INTO #temp" + uid + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + uid + @" a
INNER JOIN dbo.u_msell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=8

INSERT INTO #temp" + uid + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + uid + @" a
INNER JOIN dbo.u_outindentset b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=10

SELECT 
    h.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型
    d.depotid setdepotid,--发货地编号
    d.s_name as setdepot_name,--发货地名称
    c.depotid,--收货地编号
    c.s_name as depot_name,--收货地名称
    b.styleid,--款式编号
    b.s_name as style_name,--款式名称
    e.colorname as color_name,e.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    a.sure_name,--登帐人
    a.sure_date,--登帐日期
    a.comment,--单据备注
    f.showorder as size_order,
    g.[name] AS brand_name ,
    b.[st_year] ,
    b.[st_month] ,
    b.[st_dl] ,
    b.[st_xl] ,
    b.[st_cloth] ,
    b.[st_xz] ,
    b.[st_type] ,
    b.[st_sex] ,
    b.[st_pitch] ,
    b.[st_patern] ,
    b.[st_bd] ,
    b.[st_selltype] ,
    b.[st_form] ,
    b.[st_stylist] ,
    b.[st_price] ,
    b.[unit],
    b.[comment] AS style_comment
INTO @@temptable
FROM #temp" + uid + @" a
INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id
INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id
INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id
INNER JOIN view_formtype h ON h.formtype = a.formtype
where isnull(a.nums,0)!=0");
            // The province script LEFT JOINs b_depot as the merchant report does, but matches
            // c.st_province=@filter_province, so lines from every depot recorded under that
            // province are staged. As in that report, the equality tests in the WHERE drop lines
            // that have no depot or clothing row. The final SELECT reuses the alias c for the bill
            // header's depot_id. So the province filter tests the depot_id of
            // view_stock_transport, while the displayed receiving depot comes from the bill
            // header.
            sqlBuilder.Execute(where);
            // The caller selects from the returned fragment; its table holds one row per staged
            // line, and no grouping is done here.
            return "FROM " + sqlBuilder.TableName + " as tb";
        }
    }
}
