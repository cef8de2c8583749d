/*
 * Builds and runs T-SQL batches that list, line by line, the transfer records posted by an end
 * date but not received by it. The four methods cover one style; one style and colour; one style,
 * colour and size; and one depot and style. Each follows the same path. AddPowerDepot prepares the
 * allowed depots. A #main temp table takes matching lines from view_stock_transport. Four inserts
 * add bill headers from four bill tables into #temp, and a final SELECT joins lookup tables into
 * @@temptable. Execute runs the batch, and the returned FROM clause lets the caller read the
 * result under alias tb.
 */
using System;

using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;


namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcReport
    {
        public string queryZtStockSubStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // One builder collects the whole batch as text, so every AppendLine below adds to a
            // single script that runs only when Execute is called.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // The else branch below reads #dpt, and no statement in this method creates it, so
            // this call must stay before the first AppendLine.
            s.AddPowerDepot(p);
            // Both temp table names end in p.UserId, and the OBJECT_ID checks drop them first so
            // that CREATE TABLE and SELECT INTO do not fail when the tables still exist from an
            // earlier run. #main keeps only lines posted on or before @filter_enddate. It also
            // keeps bill_id, so the inserts below can join it to the bill headers.
            s.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#main" + p.UserId + @"')<>0 DROP TABLE #main" + p.UserId + @";
IF OBJECT_ID('tempdb.dbo.#temp" + p.UserId + @"')<>0 DROP TABLE #temp" + p.UserId + @";
CREATE TABLE #temp" + p.UserId + @"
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
INTO #main" + p.UserId + @"
FROM dbo.view_stock_transport a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id 
WHERE a.sure_date <=@filter_enddate");

            // This single-depot filter is inlined as a quoted literal, with each quote doubled.
            // For example, ab'c becomes 'ab''c', so the value cannot end the SQL string early.
            if (p.UserType == EnumUserType.分店) s.AppendLine("and a.depot_id='" + Convert.ToString(p.Depot_Id).Replace("'", "''") + "'");
            else s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");

            // A line counts as open at the end date if it is still unconfirmed (get_sure = 0) or
            // was confirmed only after that date. Each of the four inserts keeps one formtype: 4,
            // 6, 8 or 10, each paired with its own bill table. Lines of any other formtype, or
            // whose bill_id has no matching header, never reach #temp. sure_date and comment are
            // unqualified, and #main has no such columns, so they come from the bill header b. In
            // the final SELECT, every join is INNER, so a row missing its style, either depot,
            // colour, size, brand or formtype entry is dropped. The amount columns are quantity
            // times price; for example, nums 3 with j_price 120.5 gives jpsums 361.5. Rows whose
            // nums is NULL or 0 are excluded.
            s.AppendLine(@"AND (a.get_sure= 0 OR a.getsure_date >@filter_enddate)
    AND b.style_id=@filter_style 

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
FROM #temp" + p.UserId + @" a
INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id
INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id
INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id
INNER JOIN view_formtype h ON h.formtype = a.formtype
where isnull(a.nums,0)!=0");
            // Nothing reaches the database until this call, which receives the caller's where
            // object with the batch. The @filter_ names are not declared in the batch text.
            s.Execute(where);

            // The caller gets only a FROM clause over the result table, with alias tb, and
            // supplies its own column list and any further clauses.
            return "FROM " + s.TableName + " as tb";
        }


        public string queryZtStockSubStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // Each call builds a fresh builder, so nothing from the other report methods carries
            // over into this batch.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // The else branch below reads #dpt, which this method never creates, so this call must
            // come before the SQL that uses it.
            s.AddPowerDepot(p);
            // The tables are dropped first so CREATE TABLE and SELECT INTO #main succeed even if
            // tables of the same names remain from an earlier run.
            s.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#main" + p.UserId + @"')<>0 DROP TABLE #main" + p.UserId + @";
IF OBJECT_ID('tempdb.dbo.#temp" + p.UserId + @"')<>0 DROP TABLE #temp" + p.UserId + @";
CREATE TABLE #temp" + p.UserId + @"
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
INTO #main" + p.UserId + @"
FROM dbo.view_stock_transport a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id 
WHERE a.sure_date <=@filter_enddate");

            // Users of type EnumUserType.分店 are limited to their own depot, with quotes doubled
            // inside the literal. All other users are limited to the depots in #dpt.
            if (p.UserType == EnumUserType.分店) s.AppendLine("and a.depot_id='" + Convert.ToString(p.Depot_Id).Replace("'", "''") + "'");
            else s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");

            // Adding the colour condition here, before the bill-header inserts, trims #main early.
            // The four inserts and the final lookup joins then see only lines of that style and
            // colour.
            s.AppendLine(@"AND (a.get_sure= 0 OR a.getsure_date >@filter_enddate)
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
FROM #temp" + p.UserId + @" a
INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id
INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id
INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id
INNER JOIN view_formtype h ON h.formtype = a.formtype
where isnull(a.nums,0)!=0");
            // The batch runs here with the caller's where argument. Everything appended above
            // exists only as text until this point.
            s.Execute(where);

            // The returned FROM clause names the builder's TableName, aliased tb, for the caller's
            // own SELECT.
            return "FROM " + s.TableName + " as tb";
        }


        public string queryZtStockSubClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // A new builder is created for each call, and this method relies on no shared state.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // #dpt is read by the non-single-depot branch below, so the depot list has to be
            // prepared before that text is appended.
            s.AddPowerDepot(p);
            // The drop-if-exists guards keep a second run from failing on an existing #main or
            // #temp. #temp is created explicitly because it takes rows from four separate inserts.
            s.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#main" + p.UserId + @"')<>0 DROP TABLE #main" + p.UserId + @";
IF OBJECT_ID('tempdb.dbo.#temp" + p.UserId + @"')<>0 DROP TABLE #temp" + p.UserId + @";
CREATE TABLE #temp" + p.UserId + @"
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
INTO #main" + p.UserId + @"
FROM dbo.view_stock_transport a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id 
WHERE a.sure_date <=@filter_enddate");

            // The branch depends only on p.UserType. A user of type EnumUserType.分店 is limited to
            // p.Depot_Id as a quoted literal, while other users are limited to the #dpt list.
            if (p.UserType == EnumUserType.分店) s.AppendLine("and a.depot_id='" + Convert.ToString(p.Depot_Id).Replace("'", "''") + "'");
            else s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");

            // Here the three item conditions sit on one line with the open-at-end-date test. A
            // line must match style, colour and size together to enter #main.
            s.AppendLine(@"AND (a.get_sure= 0 OR a.getsure_date >@filter_enddate) AND b.style_id=@filter_style AND b.color_id=@filter_color AND b.size_id=@filter_size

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
FROM #temp" + p.UserId + @" a
INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id
INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id
INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id
INNER JOIN view_formtype h ON h.formtype = a.formtype
where isnull(a.nums,0)!=0");
            // Execute runs the full batch, from the temp-table setup through the final SELECT INTO
            // @@temptable, with the caller's where argument.
            s.Execute(where);

            // Only the FROM part is returned, so the caller chooses which columns of tb to read.
            return "FROM " + s.TableName + " as tb";
        }



        public string queryZtStockSubDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // A fresh builder holds this batch alone, separate from any other report call.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // The #dpt restriction appended below depends on this call, so the order of the two
            // must be kept.
            s.AddPowerDepot(p);
            // All #main filters sit in the WHERE clause here: the end-date and open-line tests,
            // the depot and the style. The appended #dpt check then adds one more AND condition.
            s.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#main" + p.UserId + @"')<>0 DROP TABLE #main" + p.UserId + @";
IF OBJECT_ID('tempdb.dbo.#temp" + p.UserId + @"')<>0 DROP TABLE #temp" + p.UserId + @";
CREATE TABLE #temp" + p.UserId + @"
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
INTO #main" + p.UserId + @"
FROM dbo.view_stock_transport a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id 
WHERE a.sure_date <=@filter_enddate AND (a.get_sure= 0 OR a.getsure_date >@filter_enddate) AND a.depot_id=@filter_depot AND b.style_id=@filter_style");

            // The store is limited to the #dpt list that AddPowerDepot builds.
            s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");

            // From here on the batch matches the other variants. The four formtype inserts fill
            // #temp, and the final SELECT drops rows that lack any lookup entry or whose quantity
            // is NULL or 0.
            s.AppendLine(@"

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
FROM #temp" + p.UserId + @" a
INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id
INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id
INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id
INNER JOIN view_formtype h ON h.formtype = a.formtype
where isnull(a.nums,0)!=0");
            // The batch runs with the caller's where argument, and the result table is filled only
            // by this call.
            s.Execute(where);

            // The caller receives a FROM clause over the result table with alias tb, just as from
            // the other three methods.
            return "FROM " + s.TableName + " as tb";
        }


    }
}
