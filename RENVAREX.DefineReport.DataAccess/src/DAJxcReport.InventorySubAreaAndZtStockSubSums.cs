/*
 * Builds the detail-row SQL behind stock drill-down reports and runs it so that each result lands
 * in a report table. Each method creates a SqlBuilderEntity on the given DbReport and calls
 * AddPowerDepot, AddPowerStyle or AddDptUserDepot with p before it appends its query text. It then
 * runs one T-SQL batch whose SELECT INTO target is the @@temptable token, and returns a "FROM
 * <TableName> as tb" fragment for the caller to select from. The first five methods read formtype
 * 13 rows from view_stock_records joined to u_inventory bills, and differ only in how their CTE
 * narrows those rows. The last two collect goods still in transit at the end date from
 * view_stock_transport, across four bill tables, into temp tables named per user.
 */
using System;
using System.Linq;
using Cloud.Public.Entity;
using Cloud.Public;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcReport
    {
        /// <summary>
        /// 仓库店铺报表统计  -- 款式数量统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryInventorySubDepotStyleNumSum(DbReport db, object where, CloudParamEntity p)
        {
            // The builder holds the query text and the table name that is read back after Execute,
            // so one instance serves exactly one report query.
            SqlBuilderEntity sqlb = new SqlBuilderEntity(db);
            // This is called before the query text is appended; the SQL below does not mention
            // #dpt or #sty itself.
            sqlb.AddPowerDepot(p);

            // The CTE keeps only formtype 13 stock records for one depot and one style, colour and
            // size, with sure_date inside the date range. BETWEEN includes both ends, so records
            // dated exactly on @filter_begdate or @filter_enddate are kept. The outer query
            // recomputes each amount as quantity times unit price. For example, nums 3 and j_price
            // 99.5 give jpsums 298.5. Every join except view_formtype is inner, so a row is
            // dropped if its bill, style, depot, size, colour or brand has no match. A row with no
            // form name is kept, with formname null.
            sqlb.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 13 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_inventory b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // The where object goes to Execute together with the built text. Nothing else in this
            // method supplies the @filter_ names used in the SQL.
            sqlb.Execute(where);
            // Callers put their own column list in front of this fragment and use the alias tb.
            // The fragment is only valid after Execute has created the table.
            return "FROM " + sqlb.TableName + " as tb";
        }

        /// <summary>
        /// 上下游报表统计  -- 款式数量统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryInventorySubMerchantStyleNumSum(DbReport db, object where, CloudParamEntity p)
        {
            // Builds the same detail columns as the single-depot version, but matches depots by
            // their merchant rather than by one depot id.
            SqlBuilderEntity sqlb = new SqlBuilderEntity(db);
            // Called before the query text is appended, as in the other methods.
            sqlb.AddPowerDepot(p);

            // The b_clothing and b_depot joins are written as LEFT JOIN, but the WHERE clause
            // compares columns from both tables. A record with no matching clothing or depot row
            // therefore fails those comparisons and is dropped, just as with an inner join. Every
            // depot whose merchant_id equals @filter_merchant contributes rows, and each row
            // reports the depot of its own u_inventory bill.
            sqlb.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a
    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id
    LEFT JOIN b_depot c (NOLOCK) ON a.depot_id=c.id
	where a.formtype = 13 AND c.merchant_id=@filter_merchant  AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_inventory b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // The where object reaches Execute; the @filter_merchant, style, colour, size and date
            // names in the batch have no other source here.
            sqlb.Execute(where);
            // Returns a fragment aliased tb over the table that Execute filled.
            return "FROM " + sqlb.TableName + " as tb";
        }

        /// <summary>
        /// 省业务报表统计  -- 款式数量统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryInventorySubProvinceStyleNumSum(DbReport db, object where, CloudParamEntity p)
        {
            // Same shape as the merchant version; the filter is on the depot's st_province column.
            SqlBuilderEntity sqlb = new SqlBuilderEntity(db);
            // Called before the query text is appended.
            sqlb.AddPowerDepot(p);

            // The filter on c.st_province, like the style, colour and size filters on b, turns the
            // LEFT JOINs into inner matches. Records from depots with no province value, or with
            // no clothing row, never reach the outer query.
            sqlb.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
	FROM view_stock_records a
    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id
    LEFT JOIN b_depot c (NOLOCK) ON a.depot_id=c.id
    where a.formtype = 13 AND c.st_province=@filter_province  AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_inventory b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // Runs the batch with the caller's where object.
            sqlb.Execute(where);
            // Returns a fragment aliased tb over the filled table.
            return "FROM " + sqlb.TableName + " as tb";
        }

        /// <summary>
        /// 仓库店铺报表统计  -- 大类季度统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryInventorySubDepotSeasonSum(DbReport db, object where, CloudParamEntity p)
        {
            // Matches one depot and a season value, limited to the styles listed in #sty instead
            // of to one style, colour and size.
            SqlBuilderEntity sqlb = new SqlBuilderEntity(db);
            // The CTE reads #sty, so this call comes before the query text is appended.
            sqlb.AddPowerStyle(p);

            // Inside the CTE the alias d is b_style and supplies st_month for the @filter_season
            // test. In the outer query d is b_depot. The two aliases live in separate scopes and
            // do not clash. A style that is missing from #sty is excluded even if it matches the
            // season.
            sqlb.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK) ,b_style(NOLOCK) d
    where a.formtype = 13 and a.clothing_id=b.id and b.style_id=d.id
    and exists(select 1 from #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot and d.st_month=@filter_season
    and a.sure_date between @filter_begdate and @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
into @@temptable
from sub a
inner join u_inventory b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // Runs the batch; @filter_depot, @filter_season and the dates are not supplied
            // anywhere else in this method.
            sqlb.Execute(where);
            // Returns a fragment aliased tb over the filled table; lower-case "from" works the
            // same as in the other methods.
            return "from " + sqlb.TableName + " as tb";
        }

        /// <summary>
        /// 仓库店铺报表统计  -- 大类累计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryInventorySubDepotYearSum(DbReport db, object where, CloudParamEntity p)
        {
            // Both #sty and #dpt appear in the CTE below, so both set-up calls must happen before
            // AppendLine.
            SqlBuilderEntity sqlb = new SqlBuilderEntity(db);
            // The sub CTE filters on #sty. It also matches st_year and st_dl without one chosen
            // depot, so rows from every depot in #dpt are included.
            sqlb.AddPowerStyle(p);
            // The year summary counts only the depots in #dpt, filled the same way, so the detail
            // keeps to the same depots.
            if (p.UserType == EnumUserType.DepotLogin)
            {
                // Depot-login users get their depot set through AddDptUserDepot.
                sqlb.AddDptUserDepot(p);
            }
            else
            {
                // Every user type other than DepotLogin goes through AddPowerDepot.
                sqlb.AddPowerDepot(p);
            }

            // st_year and st_dl are not qualified. @st_year and @st_dl use a different prefix from
            // the @filter_ parameters, so the where object must supply both kinds of name. A
            // record counts only if its style is in #sty and its depot is in #dpt.
            sqlb.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK) ,b_style(NOLOCK) d
    where a.formtype = 13 and a.clothing_id=b.id and b.style_id=d.id
    and exists(select 1 from #sty t1 where b.style_id=t1.id)
    and exists(select 1 from #dpt t2 where a.depot_id=t2.id)
    and st_year=@st_year and st_dl=@st_dl
    and a.sure_date between @filter_begdate and @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
into @@temptable
from sub a
inner join u_inventory b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // Runs the batch with the caller's where object.
            sqlb.Execute(where);
            // Returns a fragment aliased tb over the filled table.
            return "from " + sqlb.TableName + " as tb";
        }

        /// <summary>
        /// Lists goods shipped to one depot that had not been received by the end date, one row per
        /// bill line.
        /// </summary>
        public string queryZtStockSubDepotSum(DbReport db, object where, CloudParamEntity p)
        {
            // A fresh builder is used here; its temp-table names are separate from the #main and
            // #temp tables created below.
            SqlBuilderEntity sqlb = new SqlBuilderEntity(db);
            // #sty is read by the #main query, so this call comes before the batch text.
            sqlb.AddPowerStyle(p);
            // The user id is spliced into temp-table names. Only letters, digits and underscores
            // are kept, so the names stay valid identifiers. For example, "ab-12 3" becomes
            // "ab123". A null UserId gives an empty suffix, so the tables are named plain #main
            // and #temp.
            string userId = new string((Convert.ToString(p.UserId) ?? "").Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());

            // The leading OBJECT_ID checks drop any #main or #temp tables left from an earlier
            // call in the same session. Without them, SELECT INTO and CREATE TABLE would fail
            // because the names exist. When a table is absent, OBJECT_ID returns NULL, the <>0
            // test is not true, and nothing is dropped. #main holds records with sure_date on or
            // before @filter_enddate where get_sure is 0 or getsure_date falls after that date.
            // For example, with an end date of the 31st, a record with getsure_date on the 2nd of
            // the next month is kept. Only formtypes 4, 6, 8 and 10 are copied into #temp, each
            // joined to its own bill table. Other formtypes in #main are left out. In each INSERT,
            // the unqualified sure_date and comment come from the bill table, because #main has no
            // such columns. The final query joins b_depot twice: c for the receiving depot and d
            // for the sending depot. Here view_formtype is an inner join, so rows with no form
            // name are dropped.
            sqlb.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#main" + userId + @"')<>0 DROP TABLE #main" + userId + @";
IF OBJECT_ID('tempdb.dbo.#temp" + userId + @"')<>0 DROP TABLE #temp" + userId + @";
CREATE TABLE #temp" + userId + @"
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
INTO #main" + userId + @"
FROM dbo.view_stock_transport a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id 
WHERE EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
	AND a.sure_date <=@filter_enddate
	AND (a.get_sure= 0 OR a.getsure_date >@filter_enddate)
	AND a.depot_id=@filter_depot

INSERT INTO #temp" + userId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + userId + @" a
INNER JOIN dbo.u_sell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=4

INSERT INTO #temp" + userId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + userId + @" a
INNER JOIN dbo.u_move b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=6

INSERT INTO #temp" + userId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + userId + @" a
INNER JOIN dbo.u_msell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=8

INSERT INTO #temp" + userId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + userId + @" a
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
FROM #temp" + userId + @" a
INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id
INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id
INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id
INNER JOIN view_formtype h ON h.formtype = a.formtype
where isnull(a.nums,0)!=0");
            // Runs the whole batch. The table drops, the inserts and the final SELECT INTO all
            // execute in this one call.
            sqlb.Execute(where);
            // Returns a fragment aliased tb over the filled table. #main and #temp are not dropped
            // afterwards; the checks at the start of the next call in the session clear them.
            return "FROM " + sqlb.TableName + " as tb";
        }

        /// <summary>
        /// The merchant version of the in-transit listing; it takes every depot of the merchant
        /// that is also in #dpt.
        /// </summary>
        public string queryZtStockSubMerchantSum(DbReport db, object where, CloudParamEntity p)
        {
            // A separate builder per call; it shares nothing with the depot version.
            SqlBuilderEntity sqlb = new SqlBuilderEntity(db);
            // #sty is used in the #main filter.
            sqlb.AddPowerStyle(p);
            // #dpt is used in the #main filter alongside the merchant test.
            sqlb.AddPowerDepot(p);
            // Same cleaning of the user id as in the depot version, so both methods use the same
            // #main and #temp names for the same user. The drops at the start of each batch keep a
            // call to one method from clashing with a call to the other.
            string userId = new string((Convert.ToString(p.UserId) ?? "").Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());

            // #main joins b_depot to test merchant_id and also requires the depot to appear in
            // #dpt. A depot of the merchant that is missing from #dpt is excluded. The two
            // subqueries both use the alias t2, which is allowed because each EXISTS has its own
            // scope. The in-transit date rule, the four formtype inserts and the final joins match
            // the depot version.
            sqlb.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#main" + userId + @"')<>0 DROP TABLE #main" + userId + @";
IF OBJECT_ID('tempdb.dbo.#temp" + userId + @"')<>0 DROP TABLE #temp" + userId + @";
CREATE TABLE #temp" + userId + @"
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
INTO #main" + userId + @"
FROM dbo.view_stock_transport a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id 
INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id= c.id 
WHERE EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
    and exists(SELECT 1 FROM #dpt t2 where a.depot_id=t2.id)
	AND a.sure_date <=@filter_enddate
	AND (a.get_sure= 0 OR a.getsure_date >@filter_enddate)
	AND c.merchant_id=@filter_merchant

INSERT INTO #temp" + userId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + userId + @" a
INNER JOIN dbo.u_sell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=4

INSERT INTO #temp" + userId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + userId + @" a
INNER JOIN dbo.u_move b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=6

INSERT INTO #temp" + userId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + userId + @" a
INNER JOIN dbo.u_msell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=8

INSERT INTO #temp" + userId + @"(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main" + userId + @" a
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
FROM #temp" + userId + @" a
INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id
INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id
INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id
INNER JOIN view_formtype h ON h.formtype = a.formtype
where isnull(a.nums,0)!=0");
            // Runs the batch with the caller's where object; @filter_merchant and @filter_enddate
            // have no other source here.
            sqlb.Execute(where);
            // Returns a fragment aliased tb over the filled table.
            return "FROM " + sqlb.TableName + " as tb";
        }
    }
    
}
