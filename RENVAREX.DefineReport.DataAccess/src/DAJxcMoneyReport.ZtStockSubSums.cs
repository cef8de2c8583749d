/*
 * Builds the SQL for four drill-down detail reports of stock in transit: transfer lines confirmed
 * as sent on or before @filter_enddate and not yet confirmed as received by that date. Each method
 * feeds one SqlBuilderEntity the same pipeline. It drops and recreates the per-user temp tables
 * #main and #temp, and copies matching rows of view_stock_transport into #main. It then joins them
 * to their bill headers in one of four bill tables chosen by formtype, and adds depot, style,
 * color, size, brand and form names in the builder's result table. The methods differ only in how
 * #main is filtered, and each returns a FROM clause over the builder's table.
 */
using System;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcMoneyReport
    {
        #region 左桌面尺码明细

        /// <summary>
        /// Lists in-transit lines for one style and color across the depots the user may see. A
        /// store user is limited to its own depot; any other user type is limited to the depots
        /// found in #dpt.
        /// </summary>
        public String queryZtStockSubStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {

            // A fresh builder per call accumulates the whole script as text, so the order of
            // AppendLine calls is the order in which the statements run.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            // The script below reads #dpt without creating it, so this call is made before any SQL
            // is appended.
            sb.AddPowerDepot(p);
            // Suffixing the temp table names with p.UserId keeps them distinct per user. Dropping
            // them first lets the script rerun in a session that still holds them, because CREATE
            // TABLE and SELECT INTO fail on an existing table. OBJECT_ID yields NULL when the
            // table is absent, so the comparison is not true and nothing is dropped. A line counts
            // as in transit when it was sent by the end date and is either unreceived or received
            // after it. For example, with end day 30, a line sent on day 28 and received on day 33
            // is kept, while one received on day 29 is not.
            sb.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#main" + p.UserId + @"')<>0 DROP TABLE #main" + p.UserId + @";
IF OBJECT_ID('tempdb.dbo.#temp" + p.UserId + @"')<>0 DROP TABLE #temp" + p.UserId + @";
CREATE TABLE #temp" + p.UserId + @"
(
  formtype int,
  code VARCHAR(50),
  selltype VARCHAR(50),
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
  comment VARCHAR(200),
)

SELECT a.formtype,a.bill_id,b.style_id,b.color_id,b.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price
INTO #main" + p.UserId + @"
FROM dbo.view_stock_transport a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id 
WHERE a.sure_date <=@filter_enddate");

            // This branch appends to the WHERE clause of the #main SELECT, which is why it begins
            // with "and".
            if (p.UserType == EnumUserType.门店用户)
            {
                // Adding "" turns a null Depot_Id into an empty string, and doubling single quotes
                // keeps the value inside the literal, so A'1 is written as 'A''1'.
                sb.AppendLine(string.Format(@"and a.depot_id='{0}'", (p.Depot_Id + "").Replace("'", "''")));
            }
            else
            {
                // A row passes only if its receiving depot_id appears as an id in #dpt; duplicate
                // ids in #dpt do not duplicate rows, because EXISTS only tests for a match.
                sb.AppendLine(@"and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }

            // After the last filter, each INSERT copies #main rows of one formtype together with
            // their header fields: 4 from u_sell, 6 from u_move, 8 from u_msell and 10 from
            // u_outindentset. Rows of any other formtype never reach #temp. The final SELECT uses
            // inner joins, so a line whose depot, style, color, size, brand or form type has no
            // matching row is dropped. Amounts are quantity times price; for example, nums 3 at
            // s_price 59.5 gives spsums 178.5. Lines with a null or zero quantity are excluded.
            sb.AppendLine(@"AND (a.get_sure= 0 OR a.getsure_date >@filter_enddate)
    AND b.style_id=@filter_style AND b.color_id=@filter_color

INSERT INTO #temp" + p.UserId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + p.UserId + @" a
INNER JOIN dbo.u_sell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=4

INSERT INTO #temp" + p.UserId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + p.UserId + @" a
INNER JOIN dbo.u_move b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=6

INSERT INTO #temp" + p.UserId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + p.UserId + @" a
INNER JOIN dbo.u_msell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=8

INSERT INTO #temp" + p.UserId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + p.UserId + @" a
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
    e.colorname as color_name,--颜色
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
into @@temptable
FROM #temp" + p.UserId + @" a
INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id
INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id
INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id
INNER JOIN view_formtype h ON h.formtype = a.formtype
where isnull(a.nums,0)!=0");

            // Runs the assembled batch, passing along the caller's where object. The values used
            // for @filter_enddate, @filter_style and @filter_color must come with that execution,
            // since the script only refers to them.
            sb.Execute(@where);
            // Only a FROM fragment over the result table, aliased tb, is returned, so the caller
            // writes its own select list against that alias.
            return "from " + sb.TableName + " as tb";
        }

        #endregion

        #region 左桌面尺码明细.SKU

        public String queryZtStockSubClothingSum(DbReport db, object where, CloudParamEntity p)
        {

            // Everything appended below goes into this one builder and runs as one batch on
            // Execute.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            // This call is made before the script is appended, because the non-store branch below
            // reads #dpt.
            sb.AddPowerDepot(p);
            // Same drop, create and in-transit selection as the style-and-color report. The #main
            // SELECT stays open so that the depot condition and the SKU filters can be appended
            // after it.
            sb.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#main" + p.UserId + @"')<>0 DROP TABLE #main" + p.UserId + @";
IF OBJECT_ID('tempdb.dbo.#temp" + p.UserId + @"')<>0 DROP TABLE #temp" + p.UserId + @";
CREATE TABLE #temp" + p.UserId + @"
(
  formtype int,
  code VARCHAR(50),
  selltype VARCHAR(50),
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
  comment VARCHAR(200),
)

SELECT a.formtype,a.bill_id,b.style_id,b.color_id,b.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price
INTO #main" + p.UserId + @"
FROM dbo.view_stock_transport a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id 
WHERE a.sure_date <=@filter_enddate");

            // A store user sees only rows whose receiving depot is its own Depot_Id; other users
            // see the depots listed in #dpt.
            if (p.UserType == EnumUserType.门店用户)
            {
                // A null Depot_Id becomes an empty string, which matches no depot, and doubled
                // quotes keep the id inside the literal.
                sb.AppendLine(string.Format(@"and a.depot_id='{0}'", (p.Depot_Id + "").Replace("'", "''")));
            }
            else
            {
                // This appends to the #main WHERE clause, so it has to come before the AND filters
                // that follow.
                sb.AppendLine(@"and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }

            // Adding the size condition is the only change from the style-and-color script. The
            // following inserts and the final SELECT behave the same way: only formtypes 4, 6, 8
            // and 10 survive, unmatched master rows drop out, and zero quantities are excluded.
            sb.AppendLine(@"AND (a.get_sure= 0 OR a.getsure_date >@filter_enddate) AND b.style_id=@filter_style AND b.color_id=@filter_color AND b.size_id=@filter_size

INSERT INTO #temp" + p.UserId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + p.UserId + @" a
INNER JOIN dbo.u_sell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=4

INSERT INTO #temp" + p.UserId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + p.UserId + @" a
INNER JOIN dbo.u_move b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=6

INSERT INTO #temp" + p.UserId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + p.UserId + @" a
INNER JOIN dbo.u_msell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=8

INSERT INTO #temp" + p.UserId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + p.UserId + @" a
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
    e.colorname as color_name,--颜色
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
into @@temptable
FROM #temp" + p.UserId + @" a
INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id
INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id
INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id
INNER JOIN view_formtype h ON h.formtype = a.formtype
where isnull(a.nums,0)!=0");

            // Executes the batch with the caller's where object, which has to supply @filter_size
            // in addition to the end date, style and color.
            sb.Execute(@where);
            // Returns the same kind of FROM fragment over sb.TableName, aliased tb.
            return "from " + sb.TableName + " as tb";
        }

        #endregion

        #region 右桌面尺码款式明细

        public String queryZtStockSubDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {

            // A new builder per call keeps this report's script separate from the others.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            // This call still runs first, although nothing in this script reads #dpt.
            sb.AddPowerDepot(p);
            // The whole #main filter is fixed text here. It keeps lines sent by the end date that
            // are unreceived or received after it, whose receiving depot equals @filter_depot and
            // whose style equals @filter_style, across all colors and sizes. The four formtype
            // inserts and the final enriched SELECT match the other reports, including the inner
            // joins and the removal of zero quantities.
            sb.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#main" + p.UserId + @"')<>0 DROP TABLE #main" + p.UserId + @";
IF OBJECT_ID('tempdb.dbo.#temp" + p.UserId + @"')<>0 DROP TABLE #temp" + p.UserId + @";
CREATE TABLE #temp" + p.UserId + @"
(
  formtype int,
  code VARCHAR(50),
  selltype VARCHAR(50),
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
  comment VARCHAR(200),
)

SELECT a.formtype,a.bill_id,b.style_id,b.color_id,b.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price
INTO #main" + p.UserId + @"
FROM dbo.view_stock_transport a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id 
WHERE a.sure_date <=@filter_enddate AND (a.get_sure= 0 OR a.getsure_date >@filter_enddate) AND a.depot_id=@filter_depot AND b.style_id=@filter_style

INSERT INTO #temp" + p.UserId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + p.UserId + @" a
INNER JOIN dbo.u_sell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=4

INSERT INTO #temp" + p.UserId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + p.UserId + @" a
INNER JOIN dbo.u_move b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=6

INSERT INTO #temp" + p.UserId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + p.UserId + @" a
INNER JOIN dbo.u_msell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=8

INSERT INTO #temp" + p.UserId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + p.UserId + @" a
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
    e.colorname as color_name,--颜色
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
into @@temptable
FROM #temp" + p.UserId + @" a
INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id
INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id
INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id
INNER JOIN view_formtype h ON h.formtype = a.formtype
where isnull(a.nums,0)!=0");

            // Runs the batch; the where object has to provide @filter_enddate, @filter_depot and
            // @filter_style.
            sb.Execute(@where);
            // The caller selects from the returned fragment through alias tb.
            return "from " + sb.TableName + " as tb";
        }


        #endregion

        #region 右桌面尺码明细.

        public String queryZtStockSubDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {

            // One builder collects the script for a single execution.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            // This call is kept first, matching the other three methods.
            sb.AddPowerDepot(p);
            // The only difference from the depot-and-style script is the added color condition on
            // b.color_id. The INSERT follows on the next line without a blank line, which T-SQL
            // accepts because statements in a batch need no separator. Rows still pass through the
            // formtype split, the inner joins and the non-zero quantity check.
            sb.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#main" + p.UserId + @"')<>0 DROP TABLE #main" + p.UserId + @";
IF OBJECT_ID('tempdb.dbo.#temp" + p.UserId + @"')<>0 DROP TABLE #temp" + p.UserId + @";
CREATE TABLE #temp" + p.UserId + @"
(
  formtype int,
  code VARCHAR(50),
  selltype VARCHAR(50),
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
  comment VARCHAR(200),
)

SELECT a.formtype,a.bill_id,b.style_id,b.color_id,b.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price
INTO #main" + p.UserId + @"
FROM dbo.view_stock_transport a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id 
WHERE a.sure_date <=@filter_enddate AND (a.get_sure= 0 OR a.getsure_date >@filter_enddate) AND a.depot_id=@filter_depot AND b.style_id=@filter_style AND b.color_id=@filter_color 
INSERT INTO #temp" + p.UserId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + p.UserId + @" a
INNER JOIN dbo.u_sell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=4

INSERT INTO #temp" + p.UserId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + p.UserId + @" a
INNER JOIN dbo.u_move b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=6

INSERT INTO #temp" + p.UserId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + p.UserId + @" a
INNER JOIN dbo.u_msell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=8

INSERT INTO #temp" + p.UserId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + p.UserId + @" a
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
    e.colorname as color_name,--颜色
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
into @@temptable
FROM #temp" + p.UserId + @" a
INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id
INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id
INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id
INNER JOIN view_formtype h ON h.formtype = a.formtype
where isnull(a.nums,0)!=0");

            // Executes the batch; @filter_color is needed in addition to the end date, depot and
            // style.
            sb.Execute(@where);
            // Returns "from <result table> as tb" for the caller to build its final query on.
            return "from " + sb.TableName + " as tb";
        }

        #endregion
    }

}
