/*
 * Builds six drill-down detail queries over transfer-type documents. Each method puts one SQL
 * batch into a SqlBuilderEntity, runs it, and returns a FROM clause over the builder's table with
 * the alias tb. Every batch takes stock records of form type 7 matched to u_move and form type 9
 * matched to u_msell. It stacks both sets with UNION ALL into #table4, then adds depot, style,
 * color, size, brand and form names to each row and drops zero quantities. The methods differ only
 * in the permission step they call before appending the SQL and in the filters inside the two
 * CTEs: depot, merchant, province, season or year.
 */
using System.Linq;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcReport
    {
        #region 调拨单----
        /// <summary>
        /// 调拨单款式颜色合计--
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryMoveSubDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // Returns a FROM clause over s.TableName, not rows. The detail is limited to one
            // depot, one style and one color within the sure_date range. There is no size
            // condition, so every size of that color comes back, each on its own row.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Called before AppendLine. The CTEs below still filter by @filter_depot directly and
            // never read #dpt.
            s.AddPowerDepot(p);

            // sub takes form type 7 records matched to u_move, and sub2 takes form type 9 records
            // matched to u_msell. Both select the same columns in the same order, which UNION ALL
            // needs because it pairs columns by position. The depot_id kept in #table4 is the
            // bill's c.depot_id, not the a.depot_id used in the filter, so the outer join to d
            // shows the bill's receiving depot. BETWEEN includes both end dates.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 9 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color
    and a.sure_date between @filter_begdate and @filter_enddate
)
SELECT * INTO #table4
FROM 
(
SELECT * FROM sub
UNION ALL
SELECT * FROM sub2
) aa;

SELECT 
	e.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型
a.getselltype,
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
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
FROM #table4 a
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on a.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on a.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Execute is called once, after the whole batch is appended. In the final SELECT,
            // inner joins to style, both depots, size, color and brand drop any row missing one of
            // those lookups. The left join to view_formtype keeps the row and leaves formname
            // null. isnull(nums,0)!=0 removes null and zero quantities. Amounts are nums times
            // price, for example 3 at s_price 59.5 gives spsums 178.5.
            s.Execute(where);
            // The caller gets text, not data: "FROM " plus the builder's table name with alias tb.
            // Column references in the caller's query therefore resolve against tb.
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 调拨单品牌合计---
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryMoveSubDepotClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Same batch as the style-color query with one extra condition,
            // b.size_id=@filter_size, in both CTEs. The detail therefore narrows to a single size
            // of one style and color at one depot, within the date range.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);

            // sub and sub2 are separate queries joined by UNION ALL. A filter added to only one of
            // them would narrow the form 7 rows and the form 9 rows differently, so the conditions
            // are repeated in each.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 9 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size and a.sure_date between @filter_begdate and @filter_enddate
)
SELECT * INTO #table4
FROM 
(
SELECT * FROM sub
UNION ALL
SELECT * FROM sub2
) aa;

SELECT 
	e.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型
a.getselltype,
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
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
FROM #table4 a
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on a.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on a.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // The decoration, the inner-join drops and the zero-quantity filter match the other
            // methods. The output column list is identical across all six queries.
            s.Execute(where);
            // Same FROM clause shape as the other methods, aliased tb.
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 批发单品牌合计---
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryMoveSubMerchantClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Selects by merchant instead of by one depot. A stock record is kept when its own
            // depot, looked up in b_depot, has merchant_id equal to @filter_merchant, and when
            // style, color, size and sure_date also match.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);

            
            // The joins inside these CTEs are LEFT JOINs, but the WHERE compares b and d columns
            // with parameters. A NULL from a missing match never equals a parameter, so such
            // records are excluded just as an inner join would exclude them. Here d is the stock
            // record's depot. In the outer SELECT, d is the bill's depot_id carried in #table4.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a 
    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id
    LEFT JOIN u_move c (NOLOCK) on a.bill_id=c.id 
    LEFT JOIN b_depot d (NOLOCK) on a.depot_id=d.id
    where a.formtype = 7 AND d.merchant_id=@filter_merchant AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a 
    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id
    LEFT JOIN u_msell c (NOLOCK) on a.bill_id=c.id 
    LEFT JOIN b_depot d (NOLOCK) on a.depot_id=d.id
    where a.formtype = 9 and d.merchant_id=@filter_merchant AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size and a.sure_date between @filter_begdate and @filter_enddate
)
SELECT * INTO #table4
FROM 
(
SELECT * FROM sub
UNION ALL
SELECT * FROM sub2
) aa;

SELECT 
	e.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型
a.getselltype,
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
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
FROM #table4 a
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on a.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on a.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Runs the merchant batch. Rows whose bill lacks a style, depot, size, color or brand
            // match still disappear at the outer inner joins.
            s.Execute(where);
            // Returns the same FROM text as the depot-based queries, so callers can swap these
            // methods without changing their select list.
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 调拨单品牌合计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryMoveSubProvinceClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Same shape as the merchant query, but keyed on the depot's st_province compared with
            // @filter_province, together with style, color, size and the sure_date range.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);

            // Province is read from the depot of the stock record (a.depot_id), not from the
            // bill's sending or receiving depot. A record is counted by where that depot lies,
            // even though the output shows the bill's depots.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a 
    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id
    LEFT JOIN u_move c (NOLOCK) on a.bill_id=c.id 
    LEFT JOIN b_depot d (NOLOCK) ON a.depot_id=d.id
    where a.formtype = 7 AND d.st_province=@filter_province AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a 
    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id
    LEFT JOIN u_msell c (NOLOCK) on a.bill_id=c.id 
    LEFT JOIN b_depot d (NOLOCK) ON a.depot_id=d.id
    where a.formtype = 9 and d.st_province=@filter_province AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size and a.sure_date between @filter_begdate and @filter_enddate
)
SELECT * INTO #table4
FROM 
(
SELECT * FROM sub
UNION ALL
SELECT * FROM sub2
) aa;

SELECT 
	e.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型 
a.getselltype,
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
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
FROM #table4 a
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on a.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on a.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Runs the province batch. The decoration and the removal of zero or null quantities
            // match the other methods.
            s.Execute(where);
            // Returns the FROM clause over the builder's table, aliased tb.
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 款式年份季度分解---
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryMoveSubDepotSeasonSum(DbReport db, object where, CloudParamEntity p)
        {
            // Filters by season: b_style is joined in each CTE as d, and its st_month column is
            // compared with @filter_season. One depot and the sure_date range also apply. There is
            // no style, color or size parameter, so every permitted style of that season is
            // returned.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Calls the style permission step instead of the depot one. Both CTEs then test each
            // style against #sty, so only styles present there reach #table4.
            s.AddPowerStyle(p);

            // The EXISTS test keeps a record once if its style id appears in #sty. Unlike a join,
            // it never duplicates a record when #sty holds several matching rows. Inside the CTEs
            // d means b_style, while in the outer SELECT d means the bill's depot.
            s.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK),b_style d(NOLOCK)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id and d.id=b.style_id
	and exists(select 1 from #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot and d.st_month=@filter_season
    and a.sure_date between @filter_begdate and @filter_enddate 
),
sub2 AS  
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    from view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK),b_style d(NOLOCK)
    where a.formtype = 9 and a.clothing_id=b.id and a.bill_id=c.id and d.id=b.style_id
	and exists(select 1 from #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot and d.st_month=@filter_season
    and a.sure_date between @filter_begdate and @filter_enddate 
)
SELECT * INTO #table4
FROM 
(
SELECT * FROM sub
UNION ALL
SELECT * FROM sub2
) aa;

SELECT 
	e.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型
a.getselltype,
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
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
FROM #table4 a
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on a.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on a.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Runs the season batch. A style that passes #sty can still be dropped later if its
            // brand_id has no b_looksub row, because the brand join is inner.
            s.Execute(where);
            // Lowercase "from" here and in the year query. SQL keywords are case-insensitive, so
            // the returned text behaves like the uppercase form.
            return "from " + s.TableName + " as tb";
        }

        /// <summary>
        /// 款式年份分解---
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryMoveSubDepotYearSum(DbReport db, object where, CloudParamEntity p)
        {
            // Builds detail for a style year and category (@st_year, @st_dl) within the sure_date
            // range. It first prepares the style filter, then the depot filter by login type, and
            // then appends the batch.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // As in the season query, the #sty filter below depends on AddPowerStyle.
            s.AddPowerStyle(p);
            // The year summary counts only the depots in #dpt, filled the same way, so the detail
            // keeps to the same depots.
            if (p.UserType == EnumUserType.DepotLogin)
            {
                // Only a DepotLogin user takes this branch. Every other UserType gets the general
                // depot permission step instead.
                s.AddDptUserDepot(p);
            }
            else
            {
                s.AddPowerDepot(p);
            }

            // Unlike the season query, this one does not filter by one depot. It takes every depot
            // in #dpt within the permitted styles, narrowed by @st_year, @st_dl and the date range.
            s.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK),b_style d(NOLOCK)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id and d.id=b.style_id
	and exists(select 1 from #sty t1 where b.style_id=t1.id)
	and exists(select 1 from #dpt t2 where a.depot_id=t2.id)
    and st_year=@st_year and st_dl=@st_dl
    and a.sure_date between @filter_begdate and @filter_enddate 
),
sub2 AS  
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    from view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK),b_style d(NOLOCK)
    where a.formtype = 9 and a.clothing_id=b.id and a.bill_id=c.id and d.id=b.style_id
	and exists(select 1 from #sty t1 where b.style_id=t1.id)
	and exists(select 1 from #dpt t2 where a.depot_id=t2.id)
    and st_year=@st_year and st_dl=@st_dl
    and a.sure_date between @filter_begdate and @filter_enddate 
)
SELECT * INTO #table4
FROM 
(
SELECT * FROM sub
UNION ALL
SELECT * FROM sub2
) aa;

SELECT 
	e.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型
a.getselltype,
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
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
FROM #table4 a
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on a.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on a.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Runs the year batch. Each record must pass both the #sty and #dpt EXISTS tests
            // before the usual lookups and the zero-quantity filter.
            s.Execute(where);
            // Returns the FROM clause over the builder's table, aliased tb, the same as the season
            // query.
            return "from " + s.TableName + " as tb";
        }
        #endregion
    }
}
