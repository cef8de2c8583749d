/*
 * Builds and runs detail reports of stock transfer lines, each method narrowing to one slice: a
 * depot, a merchant's depots, a style, a style and color, a style with color and size, or a depot
 * and style. Every method follows the same path. It creates a SqlBuilderEntity over db, calls
 * AddPowerStyle and/or AddPowerDepot with p, appends a T-SQL batch, calls Execute(where) and
 * returns a FROM fragment over the builder's table. Each batch takes view_stock_records rows of
 * formtype 7 joined to u_move and of formtype 9 joined to u_msell, unions them into #table4, then
 * joins style, depot, size, color and brand lookups for the output. The methods share no state,
 * and Execute is always called before the fragment is returned.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcReport
    {
        public string queryMoveSubDepotSum(DbReport db, object where, CloudParamEntity p)
        {
            // A new builder per call keeps each report's appended text separate from any other
            // report's batch.
            var s = new SqlBuilderEntity(db);
            // Runs before any query text is appended; the batch below reads #sty in both EXISTS
            // filters and does not create that table itself.
            s.AddPowerStyle(p);
            // Both CTEs must list the same columns in the same order, because UNION ALL pairs them
            // by position. sub takes formtype 7 rows whose bill_id is a u_move id, and sub2 takes
            // formtype 9 rows whose bill_id is a u_msell id. UNION ALL keeps duplicate lines
            // rather than collapsing them. The date range tests the stock record's sure_date with
            // inclusive BETWEEN bounds, while the output sure_name and sure_date come from the
            // bill's getsure_name and getsure_date.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id
	and exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot
    and a.sure_date between @filter_begdate and @filter_enddate 
),
sub2 AS  
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 9 and a.clothing_id=b.id and a.bill_id=c.id
	and exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot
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
            // where is the only value handed to Execute along with the text, so it has to supply
            // the @filter_depot, @filter_begdate and @filter_enddate values the batch uses.
            s.Execute(where);
            // Returns a clause fragment of the form "FROM <TableName> as tb"; callers put their
            // own SELECT in front and refer to the report columns through the tb alias.
            return "FROM " + s.TableName + " as tb";
        }

        public string queryMoveSubMerchantSum(DbReport db, object where, CloudParamEntity p)
        {
            var s = new SqlBuilderEntity(db);
            // Both steps come before the text because this batch reads both #sty and #dpt, and
            // neither table is created in the appended text.
            s.AddPowerStyle(p);
            s.AddPowerDepot(p);
            // The extra b_depot d in each CTE is there only to read merchant_id for a.depot_id,
            // and as an inner join it drops stock lines whose depot has no b_depot row. Example:
            // depots 3 and 5 belong to merchant 12 and only 3 is in #dpt, so with @filter_merchant
            // 12 just depot 3's lines remain.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK),dbo.b_depot d (nolock)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=d.id
	and exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)
    and exists(SELECT 1 FROM #dpt t2 where a.depot_id=t2.id)
    and d.merchant_id=@filter_merchant
    and a.sure_date between @filter_begdate and @filter_enddate 
),
sub2 AS  
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK),dbo.b_depot d (nolock)
    where a.formtype = 9 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=d.id
	and exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)
    and exists(SELECT 1 FROM #dpt t2 where a.depot_id=t2.id)
    and d.merchant_id=@filter_merchant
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
            // Same execution step as the depot report; where must carry @filter_merchant as well
            // as the two date bounds.
            s.Execute(where);
            // Same fragment shape as the other reports, so the caller's SELECT works unchanged.
            return "FROM " + s.TableName + " as tb";
        }

        public string queryMoveSubStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            var s = new SqlBuilderEntity(db);
            // Only AddPowerDepot is called: this batch has no #sty clause, and the style comes
            // solely from @filter_style.
            s.AddPowerDepot(p);
            // The text stops right after the CTE's join conditions, so the depot test chosen below
            // lands inside sub's where clause; AppendLine puts each added "and" on its own line.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id");
            // 门店User users get a literal equality test on their own depot; any other user type
            // gets the #dpt EXISTS filter instead.
            if (p.UserType == EnumUserType.门店User)
            {
                // p.Depot_Id is turned into a string, with null replaced by an empty string, and
                // each single quote is doubled so it stays inside the SQL literal; for example an
                // ID of A'1 becomes and a.depot_id='A''1'.
                s.AppendLine(string.Format("and a.depot_id='{0}'", (Convert.ToString(p.Depot_Id) ?? string.Empty).Replace("'", "''")));
            }
            else
            {
                // Other user types see only depots listed in #dpt.
                s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // Finishes sub with the style and date conditions; the closing parenthesis and the
            // sub2 header are in this same string, so the next branch applies to sub2.
            s.AppendLine(@"and b.style_id=@filter_style 
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 9 and a.clothing_id=b.id and a.bill_id=c.id");
            // Repeats the same choice for sub2; without it, sub2 rows from every depot would enter
            // the union while sub stays restricted.
            if (p.UserType == EnumUserType.门店User)
            {
                s.AppendLine(string.Format("and a.depot_id='{0}'", (Convert.ToString(p.Depot_Id) ?? string.Empty).Replace("'", "''")));
            }
            else
            {
                s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // In the final SELECT, inner joins to b_style, b_depot (receiving and sending),
            // b_size, b_color and b_looksub drop any #table4 row whose id has no match, while the
            // left join to view_formtype keeps the row with a null formname. Brand is reached
            // through b_style.brand_id, so a style without a matching b_looksub row vanishes from
            // the report.
            s.AppendLine(@"and b.style_id=@filter_style 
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
            // where must carry @filter_style and the two date bounds for Execute.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }

        public string queryMoveSubStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            var s = new SqlBuilderEntity(db);
            // As with the style report, only AddPowerDepot is called; style and color come from
            // parameters.
            s.AddPowerDepot(p);
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id");
            // Same 门店User choice as the style report, applied to sub.
            if (p.UserType == EnumUserType.门店User)
            {
                s.AppendLine(string.Format("and a.depot_id='{0}'", (Convert.ToString(p.Depot_Id) ?? string.Empty).Replace("'", "''")));
            }
            else
            {
                s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // The color test sits next to the style test, and both belong to sub's where clause.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 9 and a.clothing_id=b.id and a.bill_id=c.id");
            // Applies the same depot test to sub2 so both halves of the union match.
            if (p.UserType == EnumUserType.门店User)
            {
                s.AppendLine(string.Format("and a.depot_id='{0}'", (Convert.ToString(p.Depot_Id) ?? string.Empty).Replace("'", "''")));
            }
            else
            {
                s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // The final filter isnull(nums,0)!=0 removes lines with a null or zero quantity and
            // keeps negative ones; a line with nums -2 and s_price 50 stays, with spsums -100.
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
            // where must also supply @filter_color.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// Narrowest drill-down by item: one style, color and size combination, with the same depot
        /// handling as the style report.
        /// </summary>
        public string queryMoveSubClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            var s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id");
            if (p.UserType == EnumUserType.门店User)
            {
                s.AppendLine(string.Format("and a.depot_id='{0}'", (Convert.ToString(p.Depot_Id) ?? string.Empty).Replace("'", "''")));
            }
            else
            {
                s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // Each added test narrows sub further: style, then color, then size; a b_clothing row
            // must match all three.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 9 and a.clothing_id=b.id and a.bill_id=c.id");
            if (p.UserType == EnumUserType.门店User)
            {
                s.AppendLine(string.Format("and a.depot_id='{0}'", (Convert.ToString(p.Depot_Id) ?? string.Empty).Replace("'", "''")));
            }
            else
            {
                s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // Amounts are quantity times unit price per line, so 3 units at j_price 120 and
            // x_price 90 give jpsums 360 and xpsums 270; the final SELECT computes them again from
            // the #table4 columns.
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
            // where supplies @filter_size as well as style, color and dates.
            s.Execute(where);

            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// Lists one style within one depot; both come from parameters written straight into each
        /// CTE, with no 门店User branch.
        /// </summary>
        public string queryMoveSubDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            var s = new SqlBuilderEntity(db);
            // The batch below has no #dpt or #sty clause; the depot is taken only from
            // @filter_depot.
            s.AddPowerDepot(p);
            // Both CTEs repeat the depot and style tests, so sub and sub2 are filtered alike;
            // changing one without the other would let unrelated lines through the union.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style 
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.getsure_name as sure_name,c.getsure_date as sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 9 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style 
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
            // where needs @filter_depot, @filter_style and both date bounds.
            s.Execute(where);
            // Same fragment as every other method, so callers can treat all six reports the same
            // way.
            return "FROM " + s.TableName + " as tb";
        }
    }
}
