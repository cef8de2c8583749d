/*
 * Builds and runs SQL Server report queries that list individual stock-record lines for one date
 * range, enriched with bill, style, depot, size, colour and brand details. Every public method
 * follows the same path: create a SqlBuilderEntity over db, register a permission scope
 * (AddPowerDepot, or AddPowerStyle in querySellDepotSum), append a T-SQL batch filtered by
 * @filter_ parameters, call Execute with the caller's where object, then return a from-clause
 * naming the builder's table. The queryMsellSub methods combine formtype 6 lines headed by u_move
 * with formtype 8 lines headed by u_msell. The querySell methods read formtype 4 lines headed by
 * u_sell.
 */
using System;
using Cloud.Public.Entity;
using Cloud.Public;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcMoneyReport
    {
        /// <summary>
        /// Doubles every single quote so the value can sit between quotes in a T-SQL literal; for
        /// example ab'c becomes ab''c and is written into the query as 'ab''c'. Convert.ToString
        /// turns the object into text first, so a depot id of any type is accepted.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 商品集合
        /// </summary>
        public string queryMsellSubClothingSum(DbReport db, Object where, CloudParamEntity p)
        {
            // A new builder per call, so SQL text from one report never mixes with another's;
            // every later AppendLine and the Execute call go through this instance.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);

            // Registered before any SQL is appended; the non-store branch below reads the #dpt
            // table, so this call must stay ahead of the first AppendLine.
            builder.AddPowerDepot(p);
            // First CTE: formtype 6 stock lines joined to their b_clothing item (for style, colour
            // and size ids) and to the u_move header (for depots, code, type, posting user, date
            // and comment). Amount columns are quantity times unit price, e.g. nums 3 and s_price
            // 49.5 give spsums 148.5.
            builder.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id");
            // Store users are pinned to their own depot as a quoted literal; every other user type
            // is limited to depots listed in #dpt. Both fragments start with and, so they extend
            // the WHERE clause of the CTE above.
            if (p.UserType==EnumUserType.专卖店)
            {
                // Depot_Id goes through EscapeSqlLiteral because it is spliced into the SQL text
                // instead of being passed as a parameter.
                builder.AppendLine(string.Format("and a.depot_id='{0}'",EscapeSqlLiteral(p.Depot_Id)));
            }
            else
            {
                builder.AppendLine(@"and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Closes the first CTE with style, colour and size all fixed, so only one
            // style-colour-size combination is listed, plus the date range, where BETWEEN includes
            // both end dates. It then opens sub2, which repeats the same column list for formtype
            // 8 lines headed by u_msell. Both CTEs must keep identical column order, because they
            // are combined with SELECT * and UNION ALL.
            builder.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id");
            // Same depot scope as the first CTE, applied again because each CTE has its own WHERE
            // clause.
            if (p.UserType==EnumUserType.专卖店)
            {
                builder.AppendLine(string.Format("and a.depot_id='{0}'",EscapeSqlLiteral(p.Depot_Id)));
            }
            else
            {
                builder.AppendLine(@"and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // UNION ALL keeps duplicate rows from both sources, and SELECT INTO creates #table4 in
            // the session, so a #table4 already present in that session makes the batch fail. In
            // the final select, inner joins drop any line whose style, depot, sending depot, size,
            // colour or brand row is absent; view_formtype is a left join, so formname may be
            // null. Null or zero quantities are dropped, but negatives stay and give negative
            // sums, e.g. nums -2 at s_price 10 gives spsums -20.
            builder.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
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
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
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

            // Runs the batch with the caller's where object; the rows land in the table the
            // builder exposes as TableName.
            builder.Execute(where);
            // Returns a FROM clause rather than data: callers put their own select list in front
            // and read the rows through alias tb.
            return "from " + builder.TableName + " as tb";
        }
        /// <summary>
        /// 商品集合
        /// </summary>
        public string queryMsellSubDepotStyleSum(DbReport db, Object where, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);

            // Same permission scope as queryMsellSubClothingSum, needed for the #dpt check in
            // sub2.
            builder.AddPowerDepot(p);
            // Here the formtype 6 CTE is fixed to @filter_depot directly and gets no user-type
            // branch; only the formtype 8 CTE below is scoped by user type. Only style is pinned,
            // so every colour and size of that style is listed.
            builder.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style 
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id");
            // Store users see only their own depot's formtype 8 lines; other users see lines from
            // depots in #dpt.
            if (p.UserType == EnumUserType.专卖店)
            {
                builder.AppendLine(string.Format("and a.depot_id='{0}'", EscapeSqlLiteral(p.Depot_Id)));
            }
            else
            {
                builder.AppendLine(@"and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Style and date filters close sub2. The same union into #table4 and the same enriched
            // final select follow as in queryMsellSubClothingSum, with the same #table4
            // precondition and nonzero-quantity filter.
            builder.AppendLine(@"and b.style_id=@filter_style 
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
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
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

            // Execution and the returned fragment work as in queryMsellSubClothingSum.
            builder.Execute(where);
            return "from " + builder.TableName + " as tb";
        }
        /// <summary>
        /// 商品集合
        /// </summary>
        public string queryMsellSubDepotStyleColorSum(DbReport db, Object where, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);

            builder.AddPowerDepot(p);
            // Works like queryMsellSubDepotStyleSum, except that both CTEs also pin colour, so one
            // style in one colour is listed across all sizes. The formtype 6 CTE still uses
            // @filter_depot rather than the user-type branch.
            builder.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id");
            // Depot scope for the formtype 8 lines only; the formtype 6 lines above are already
            // fixed to one depot.
            if (p.UserType == EnumUserType.专卖店)
            {
                builder.AppendLine(string.Format("and a.depot_id='{0}'", EscapeSqlLiteral(p.Depot_Id)));
            }
            else
            {
                builder.AppendLine(@"and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // sub2 gets the matching style and colour filters; the rest of the batch matches the
            // other formtype 6 and 8 queries.
            builder.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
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
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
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

            // Rows go to the builder's table; the caller receives only the from-clause below.
            builder.Execute(where);
            return "from " + builder.TableName + " as tb";
        }
        /// <summary>
        /// 商品集合
        /// </summary>
        public string queryMsellSubDepotClothingSum(DbReport db, Object where, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);

            builder.AddPowerDepot(p);
            // This is the narrowest of the formtype 6 and 8 queries. In sub, depot, style, colour
            // and size are all fixed, so it lists one style-colour-size combination at one depot.
            // sub2 is scoped by user type instead of by @filter_depot.
            builder.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id");
            // Store users get their own depot as an escaped literal; others get the #dpt
            // membership check.
            if (p.UserType == EnumUserType.专卖店)
            {
                builder.AppendLine(string.Format("and a.depot_id='{0}'", EscapeSqlLiteral(p.Depot_Id)));
            }
            else
            {
                builder.AppendLine(@"and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // sub2 also pins style, colour and size. After that, the shared union, lookups and
            // nonzero-quantity filter run unchanged.
            builder.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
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
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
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

            // Same execution and return as the other methods in this class.
            builder.Execute(where);
            return "from " + builder.TableName + " as tb";
        }
        /// <summary>
        /// 商品集合（按地点）
        /// </summary>
        public string querySellDepotSum(DbReport db, Object where, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);

            // Unlike the other methods, this one scopes by style: the CTE keeps only items whose
            // style id appears in #sty, so AddPowerStyle must run before the SQL is appended.
            builder.AddPowerStyle(p);
            // Reads only formtype 4 lines at the single depot @filter_depot, with no user-type
            // branch. The CTE carries no bill header columns. Code, type, depots, posting user,
            // date and comment come from u_sell, joined in the final select on bill_id, so the
            // depots shown are the header's rather than the stock line's. The same inner-join
            // dropping and nonzero-quantity filter apply.
            builder.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 4 and a.clothing_id=b.id
    and exists(select 1 from #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot
    and a.sure_date between @filter_begdate and @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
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
inner join u_sell b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // Writes into the builder's table and returns the from-clause aliased tb, as the other
            // methods do.
            builder.Execute(where);
            return "from " + builder.TableName + " as tb";
        }
        /// <summary>
        /// 商品集合（按款式）
        /// </summary>
        public string querySellStyleSum(DbReport db, Object where, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);

            // Back to depot scoping through #dpt, since no depot parameter is fixed in this query.
            builder.AddPowerDepot(p);
            // Formtype 4 lines for one style across every colour and size; bill header details
            // again come from the u_sell join after the CTE.
            builder.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 4 and a.clothing_id=b.id");
            // Store users get their own depot as an escaped literal; others get the #dpt list.
            if (p.UserType == EnumUserType.专卖店)
            {
                builder.AppendLine(string.Format("and a.depot_id='{0}'", EscapeSqlLiteral(p.Depot_Id)));
            }
            else
            {
                builder.AppendLine(@"and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Closes the CTE with the style and inclusive date-range filters. No #table4 is
            // created here: the final select reads the CTE directly and writes straight into the
            // result table.
            builder.AppendLine(@"and b.style_id=@filter_style
    and a.sure_date between @filter_begdate and @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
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
inner join u_sell b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // Runs the batch and returns the from-clause for the caller's select.
            builder.Execute(where);
            return "from " + builder.TableName + " as tb";
        }
        /// <summary>
        /// 商品集合（按款色）
        /// </summary>
        public string querySellStyleColorSum(DbReport db, Object where, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);

            // Depot scope registered first, because the branch below may read #dpt.
            builder.AddPowerDepot(p);
            // Same as querySellStyleSum, except that the CTE also pins colour, so one style in one
            // colour is listed across its sizes.
            builder.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 4 and a.clothing_id=b.id");
            // Store users get a literal own-depot filter; every other user type gets the #dpt
            // check.
            if (p.UserType == EnumUserType.专卖店)
            {
                builder.AppendLine(string.Format("and a.depot_id='{0}'", EscapeSqlLiteral(p.Depot_Id)));
            }
            else
            {
                builder.AppendLine(@"and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Style and colour filters close the CTE. The same u_sell join, lookups and
            // nonzero-quantity filter as in querySellStyleSum follow.
            builder.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
    and a.sure_date between @filter_begdate and @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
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
inner join u_sell b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // Returns the fragment callers select from; this method itself hands back no rows.
            builder.Execute(where);
            return "from " + builder.TableName + " as tb";
        }

    }
}
