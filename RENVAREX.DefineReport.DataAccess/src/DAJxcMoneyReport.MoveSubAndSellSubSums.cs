/*
 * Builds detail-row report queries over view_stock_records: transfer rows (formtype 7 joined to
 * u_move bills, 9 to u_msell bills) and formtype 5 rows joined to u_sell bills, each narrowed by
 * style, colour, size, branch and date filters. Each public method creates its own
 * SqlBuilderEntity, calls a permission step first, and appends T-SQL in pieces so the branch
 * condition can change with the user type. It then runs the text with the caller's where object.
 * It returns a FROM fragment over s.TableName aliased tb, which the caller completes with its own
 * select list. The transfer methods stage two unioned sources into #table4 before joining lookups;
 * the sell methods join straight from one CTE.
 */
using System;
using System.Linq;

using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcMoneyReport
    {

		/// <summary>
        /// 调拨连款色汇总分析
        /// </summary>
        public string queryMoveSubStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
        	// A new builder per call, so SQL text appended here never mixes with another query's
        	// text.
        	SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Runs before any AppendLine because the non-depot branch below reads #dpt;
            // AddPowerDepot is the step expected to prepare that branch list for this user.
            s.AddPowerDepot(p);
			
			// Transfer source: formtype 7 rows from view_stock_records joined to b_clothing for
			// style, colour and size ids, and to u_move for bill header fields. Each line amount
			// is nums times price, so nums 3 at j_price 40 gives jpsums 120. The string stops
			// mid-WHERE so the branch condition can be added next.
			s.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id");
			// Depot users are limited to their own Depot_Id. All other users are limited to the
			// #dpt list, so this branch decides which stock rows each kind of user can see.
			if (p.UserType == EnumUserType.DEPOT_USER)
			{
				// Adding an empty string turns a null Depot_Id into text rather than throwing.
				// Doubling each single quote keeps a quote inside the id from closing the literal:
				// O'K is written as 'O''K'.
				s.AppendLine(string.Format("and a.depot_id='{0}'",(p.Depot_Id + "").Replace("'", "''")));
			}else{
				// EXISTS checks only for a match in #dpt, so a branch listed twice there does not
				// repeat rows.
				s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
			}
			
			// Closes the first CTE with the style and colour filters and an inclusive date range;
			// BETWEEN keeps rows dated exactly on @filter_begdate or @filter_enddate. The second
			// CTE matches the first column for column, which UNION ALL requires, but takes
			// formtype 9 rows and reads bill headers from u_msell.
			s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 9 and a.clothing_id=b.id and a.bill_id=c.id");
			// Same branch rule as the first CTE, so both sources are filtered alike.
			if (p.UserType == EnumUserType.DEPOT_USER)
			{
				// Same quoting as above; the value is inlined into the SQL text, not passed as a
				// parameter.
				s.AppendLine(string.Format("and a.depot_id='{0}'",(p.Depot_Id + "").Replace("'", "''")));
			}else{
				// Reads the same #dpt list as the first CTE.
				s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
			}
			
			// UNION ALL keeps duplicate rows, so a line in both sources is counted twice. SELECT
			// INTO creates #table4, so #table4 must not already exist in the session. The final
			// SELECT writes into @@temptable: inner joins drop rows whose style, depots, size,
			// colour or brand has no match, while the left join keeps rows with no formname. The d
			// join uses the bill's depot_id carried into #table4. Rows with null or zero nums are
			// left out.
			s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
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

            // The @filter_ names in the text are not set in this method, so their values must come
            // through the where object or the builder when this runs.
            s.Execute(where);

            // The caller gets a fragment, not rows: it is expected to put its own select list and
            // clauses in front of "from <table> as tb".
            return "from " + s.TableName + " as tb";	
        }
		
		/// <summary>
        /// 调拨连款色尺汇总分析
        /// </summary>
        public string queryMoveSubClothingSum(DbReport db, object where, CloudParamEntity p)
        {
        	// Same shape as the style-and-colour query, with a size filter added to both sources.
        	SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Needed first for the #dpt reference in the non-depot branch.
            s.AddPowerDepot(p);
			
			// Transfer source text, left open after the bill join so the branch condition can
			// follow.
			s.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id");
			// The user type picks between a single own-branch filter and the #dpt list.
			if (p.UserType == EnumUserType.DEPOT_USER)
			{
				// Null becomes text, and quotes are doubled before the id is inlined.
				s.AppendLine(string.Format("and a.depot_id='{0}'",(p.Depot_Id + "").Replace("'", "''")));
			}else{
				// Non-depot users see every branch in #dpt.
				s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
			}
			
			// Adds b.size_id=@filter_size to both CTEs, so only one size of one style and colour
			// remains. Everything after the filters matches the style-and-colour query: #table4
			// staging, the same lookup joins and the nonzero nums rule.
			s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 9 and a.clothing_id=b.id and a.bill_id=c.id");
			// The second source gets the same branch rule as the first.
			if (p.UserType == EnumUserType.DEPOT_USER)
			{
				// Same inlined and escaped Depot_Id.
				s.AppendLine(string.Format("and a.depot_id='{0}'",(p.Depot_Id + "").Replace("'", "''")));
			}else{
				// Same #dpt limit for the formtype 9 rows.
				s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
			}
			
			// Size filter repeated for the u_msell source; without it the two halves of the UNION
			// ALL would cover different ranges.
			s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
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

            // Runs the assembled text; the where object is passed on unchanged.
            s.Execute(where);

            // Returns the FROM fragment over the result table.
            return "from " + s.TableName + " as tb";	
        }
		
		/// <summary>
        /// 调拨按发货地连款汇总分析
        /// </summary>
        public string queryMoveSubDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {
        	// In this query the branch is chosen through @filter_depot inside the SQL, and is also
        	// limited to the #dpt list that AddPowerDepot builds before the text.
        	SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Both CTEs below always add the #dpt condition, so a branch in @filter_depot that is
            // not in #dpt gives no rows.
            s.AddPowerDepot(p);
			
			// Branch, style and dates are fixed inside the text, with no user-type branching,
			// unlike the queries above.
			s.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style 
    and a.sure_date between @filter_begdate and @filter_enddate");
			// Each AppendLine starts a new line, so this condition joins the WHERE clause above
			// it.
			s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
			// The second source repeats the filters for formtype 9 rows against u_msell headers.
			s.AppendLine(@"),
sub2 AS 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 9 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style 
    and a.sure_date between @filter_begdate and @filter_enddate");
			// The same #dpt limit applies to the second source, keeping both halves under one
			// rule.
			s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
			// Stages both sources into #table4 and joins the lookups as in the other transfer
			// queries; with no colour filter, every colour of the style is listed.
			s.AppendLine(@")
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

            // The filter values again come from outside this method.
            s.Execute(where);

            // Returns "from <table> as tb" for the caller to finish.
            return "from " + s.TableName + " as tb";	
        }
		
		/// <summary>
        /// 调拨按发货地连款色汇总分析
        /// </summary>
        public string queryMoveSubDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
        	// This is the branch-and-style query with a colour filter added. It relies on
        	// @filter_depot in the same way, with the same branch limit.
        	SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Prepares the branch list that both CTEs check.
            s.AddPowerDepot(p);
			
			// Adds b.color_id=@filter_color to the branch and style filters.
			s.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color
    and a.sure_date between @filter_begdate and @filter_enddate");
			// Joins the first CTE's WHERE as an AND.
			s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
			// The formtype 9 source with the same branch, style, colour and date filters.
			s.AppendLine(@"),
sub2 AS 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 9 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color
    and a.sure_date between @filter_begdate and @filter_enddate");
			// Same #dpt check on the second source.
			s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
			// Union, staging and lookup joins match the queries above; only the filter set
			// differs.
			s.AppendLine(@")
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

            // Runs the text with the caller's where object.
            s.Execute(where);

            // Same FROM fragment shape as the other methods.
            return "from " + s.TableName + " as tb";	
        }
		
		/// <summary>
        /// 调拨按发货地连款色尺汇总分析
        /// </summary>
        public string queryMoveSubDepotClothingSum(DbReport db, object where, CloudParamEntity p)
        {
        	// The narrowest transfer query: one branch, style, colour and size.
        	SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Both CTEs rely on #dpt, so this must run before the text is used.
            s.AddPowerDepot(p);
			
			// All filters sit on one line ahead of the #dpt condition appended next.
			s.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size and a.sure_date between @filter_begdate and @filter_enddate");
			// AND-ed into the first source's WHERE.
			s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
			// The second source repeats every filter, including size, for formtype 9 rows.
			s.AppendLine(@"),
sub2 AS 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 9 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size and a.sure_date between @filter_begdate and @filter_enddate");
			// Keeps the second source inside the same branch list.
			s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
			// Same #table4 staging and lookup joins; dropping rows with zero or null nums happens
			// only here, after the union.
			s.AppendLine(@")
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

            // Runs with the caller's where object.
            s.Execute(where);

            // Returns the FROM fragment.
            return "from " + s.TableName + " as tb";	
        }
		
		/// <summary>
        /// 销售退厂按客户汇总分析
        /// </summary>
        public string querySellSubDepotSum(DbReport db, object where, CloudParamEntity p)
        {
        	// This query reads the #sty style list instead of #dpt.
        	SqlBuilderEntity s = new SqlBuilderEntity(db);
            // AddPowerStyle runs first because the CTE checks b.style_id against #sty.
            s.AddPowerStyle(p);
			
			// One CTE of formtype 5 rows limited by #sty, @filter_depot and an inclusive date
			// range. Bill header fields come from u_sell in the final join, so a row whose bill_id
			// has no u_sell match is dropped. Both depot joins use the bill's depot_id and
			// setdepot_id. Amounts are nums times price, so nums -2 at s_price 50 gives spsums
			// -100.
			s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 5 and a.clothing_id=b.id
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

            // Runs with the caller's where object.
            s.Execute(where);

            // Returns the FROM fragment.
            return "from " + s.TableName + " as tb";	
        }
		
		/// <summary>
        /// 销售退厂按款号汇总分析
        /// </summary>
        public string querySellSubStyleSum(DbReport db, object where, CloudParamEntity p)
        {
        	// Same formtype 5 source as the query above, but limited by branch permissions and a
        	// single style.
        	SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Needed before the non-depot branch refers to #dpt.
            s.AddPowerDepot(p);
			
			// The CTE text stops after the clothing join so the branch condition can be added.
			s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 5 and a.clothing_id=b.id");
			// The user type picks between the own-branch filter and the #dpt list.
			if (p.UserType == EnumUserType.DEPOT_USER)
			{
				// Null Depot_Id becomes text, and quotes are doubled before the id is inlined.
				s.AppendLine(string.Format("and a.depot_id='{0}'",(p.Depot_Id + "").Replace("'", "''")));
			}else{
				// Non-depot users get rows from every branch in #dpt.
				s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
			}
			
			// Closes the CTE with the style and inclusive date filters, then joins u_sell and the
			// lookups. Inner joins drop unmatched rows, the form-name join is optional, and rows
			// with zero or null nums are removed.
			s.AppendLine(@"and b.style_id=@filter_style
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

            // Runs the assembled text; the @filter_ values come through what Execute receives or
            // what the builder holds.
            s.Execute(where);

            // Returns "from <table> as tb" for the caller's select list.
            return "from " + s.TableName + " as tb";	
        }
    }
}
