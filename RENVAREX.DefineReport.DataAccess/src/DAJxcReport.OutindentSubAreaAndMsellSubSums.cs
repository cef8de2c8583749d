/*
 * Builds detail reports: each public method assembles a T-SQL script in a SqlBuilderEntity, runs
 * it with Execute so the matching stock-record lines are written into a result table, and returns
 * a FROM clause over that table with the alias tb. Two methods read formtype 11 lines joined to
 * u_outindent bill headers. The other four read formtype 6 lines joined to u_move and formtype 8
 * lines joined to u_msell, stack them into #table4, then add names from the lookup tables. Every
 * method calls AddPowerStyle before appending SQL, and every script filters styles through #sty;
 * several also filter depots through #dpt, so those tables must exist by the time Execute runs.
 * Each output line carries bill, depot, style, colour, size and brand details plus three
 * quantity-times-price amounts, and lines whose quantity is null or zero are dropped.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;
using System.Data.Common;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// jxc报表
    /// </summary>
    public partial class DAJxcReport
    {

        /// <summary>
        /// 渠道报表 按收货方
        /// </summary>
        /// <returns></returns>
        public string queryOutindentSubDepotSeasonSum(DbReport db, object where, CloudParamEntity p)
        {
            // A fresh builder per call, so SQL text from one report never carries over into
            // another.
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            // Called before any text is appended. The script below reads #sty, so that table has
            // to be present when Execute runs.
            b.AddPowerStyle(p);


            // The CTE keeps only formtype 11 lines for one stock-record depot and one season,
            // where the season is matched against the style's st_month. Lines whose style is not
            // in #sty are excluded. BETWEEN includes both ends, so lines dated exactly
            // @filter_begdate or @filter_enddate count. The outer select takes the shipping and
            // receiving depots from the u_outindent header, not from the stock record. All joins
            // except view_formtype are inner, so a line with no matching style, depot, size,
            // colour or brand row is lost, while a missing form type only leaves formname null.
            // Example: nums 3 at j_price 120 gives jpsums 360. A line with nums -2 is kept; null
            // or 0 is dropped.
            b.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK),b_style(NOLOCK) d
    where a.formtype = 11 and a.clothing_id=b.id and b.style_id=d.id
    and exists(select 1 from #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot and d.st_month=@filter_season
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
inner join u_outindent b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // The where argument is handed to Execute as it is; this method never reads it, and it
            // binds none of the @ parameters itself.
            b.Execute(where);

            // The result is SQL text rather than rows: a FROM clause over the builder's table
            // name, aliased tb, which the caller has to complete with its own select list.
            return "from " + b.TableName + " as tb";
        }

        /// <summary>
        /// 渠道报表 按年份大类
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryOutindentSubDepotYearSum(DbReport db, object where, CloudParamEntity p)
        {
            // Same shape as the season report, but the depot restriction comes from #dpt instead
            // of a single @filter_depot.
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            b.AddPowerStyle(p);
            // The year summary counts only the depots in #dpt, filled the same way, so the detail
            // keeps to the same depots.
            if (p.UserType == EnumUserType.DepotLogin)
            {
                // Both branches are followed by a script that joins against #dpt. The branch only
                // chooses which helper prepares it, keyed on whether p.UserType is DepotLogin.
                b.AddDptUserDepot(p);
            }
            else
            {
                b.AddPowerDepot(p);
            }


            // The year and category filters use the unqualified names st_year and st_dl. They must
            // resolve to exactly one table in the FROM list; if another joined table gains a
            // column with either name, SQL Server rejects the query as ambiguous. The rest of the
            // script matches the season report line for line, so a change to one output list
            // belongs in both.
            b.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK),b_style(NOLOCK) d
    where a.formtype = 11 and a.clothing_id=b.id and b.style_id=d.id
    and exists(select 1 from #sty t1 where b.style_id=t1.id)
    and exists(select 1 from #dpt t2 where a.depot_id=t2.id)
    and st_year=@st_year and st_dl=@st_dl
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
inner join u_outindent b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // As in the season report, where goes straight to Execute, and the result table has
            // the same columns as the season report's.
            b.Execute(where);

            return "from " + b.TableName + " as tb";
        }

        /// <summary>
        /// 零售统计 按仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryMsellSubDepotSum(DbReport db, object where, CloudParamEntity p)
        {
            // Retail detail for one depot. Transfer lines (formtype 6 with u_move) and sales lines
            // (formtype 8 with u_msell) are combined, so each bill's details come from its own
            // header table.
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            // Only the style restriction is prepared here. The depot limit is the single
            // @filter_depot in both CTEs.
            b.AddPowerStyle(p);

            // sub and sub2 must list the same columns in the same order, because the UNION ALL
            // uses SELECT * and matches columns by position. Adding a column to one CTE only
            // breaks the union, or shifts values into the wrong columns. UNION ALL keeps duplicate
            // lines, so a line found in both sources is counted twice. The depot_id and
            // setdepot_id passed on come from the bill header (c), while @filter_depot is tested
            // against the stock record's depot, so the depot names shown can differ from the
            // filtered depot. #table4 is created with SELECT INTO, so the name must be free in the
            // session.
            b.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id
	and exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot
    and a.sure_date between @filter_begdate and @filter_enddate 
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id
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

            // Execute runs the whole batch at once, so #table4 and the final SELECT INTO run in
            // one call.
            b.Execute(where);

            return "FROM " + b.TableName + " as tb";

        }
        /// <summary>
        /// 零售统计 按商家类型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryMsellSubMerchantSum(DbReport db, object where, CloudParamEntity p)
        {
            // Like the depot report, but limited to stock-record depots that belong to one
            // merchant and are also present in #dpt.
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            b.AddPowerStyle(p);
            // Unlike the depot report, this one also prepares the depot restriction, because both
            // CTEs below test a.depot_id against #dpt.
            b.AddPowerDepot(p);

            // Each CTE joins b_depot d on the stock record's depot to test d.merchant_id. Both
            // conditions apply: a depot inside #dpt but owned by another merchant is excluded.
            // Inside the CTE, d is that stock-record depot; in the outer select, d is rejoined on
            // the bill header's depot_id, so the receiving depot shown comes from the bill. The
            // two CTEs still have to stay column-for-column identical for the positional UNION
            // ALL.
            b.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK),dbo.b_depot d (nolock)
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=d.id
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
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK),dbo.b_depot d (nolock)
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=d.id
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

            // where again goes to Execute as it is. The output columns match the depot report, so
            // callers can read either report the same way.
            b.Execute(where);

            return "FROM " + b.TableName + " as tb";

        }

        /// <summary>
        /// 零售统计 按款式
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryMsellSubStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // Retail detail for a single style, assembled in pieces so the depot condition can
            // change with the user type.
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            b.AddPowerStyle(p);
            // Both the style and depot restrictions are loaded here; the report is further
            // limited to the single @filter_style.
            b.AddPowerDepot(p);

            // This piece opens sub and stops in the middle of its WHERE clause. The next
            // AppendLine must add a condition starting with "and", and the piece after it closes
            // the CTE, so these three calls have to stay in this order.
            b.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id");

            // For users of type EnumUserType.店铺, the depot filter is one literal depot id taken
            // from p.Depot_Id. Every other user type is checked against #dpt.
            if (p.UserType == EnumUserType.店铺)
            {

                // The id is converted to text and each single quote is doubled before it goes
                // inside quotes. Example: ab'c becomes 'ab''c'.
                b.AppendLine(string.Format("and a.depot_id='{0}'", Convert.ToString(p.Depot_Id).Replace("'", "''"))); ;

            }
            else
            {
                // The alias t1 is reused here because #sty is aliased t2 in the following piece.
                b.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // Closes sub. @filter_style picks the one style, and the #sty test still applies, so a
            // style outside #sty returns no lines even when it is named in @filter_style.
            b.AppendLine(@"and b.style_id=@filter_style 
    and exists(SELECT 1 FROM #sty t2 where b.style_id=t2.id)
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id");

            // The depot condition is repeated for sub2. If the rule changes, both copies must
            // change together, or transfer lines and sales lines are filtered differently.
            if (p.UserType == EnumUserType.店铺)
            {

                // Same literal as in sub, with the same quote doubling.
                b.AppendLine(string.Format("and a.depot_id='{0}'", Convert.ToString(p.Depot_Id).Replace("'", "''"))); ;

            }
            else
            {
                b.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // Closes sub2 and continues with the same positional UNION ALL into #table4 and the
            // same outer select as the depot report, so the column lists must stay aligned.
            b.AppendLine(@"and b.style_id=@filter_style 
    and exists(SELECT 1 FROM #sty t2 where b.style_id=t2.id)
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

            // The script has to be complete before Execute runs; every conditional piece above is
            // appended first.
            b.Execute(where);

            return "FROM " + b.TableName + " as tb";

        }

        /// <summary>
        /// 零售统计 按款式颜色
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryMsellSubStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // Retail detail for one style and colour pair, built from the same pieces as the style
            // report.
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            b.AddPowerStyle(p);
            // As in the style report, the style restriction is loaded; the result is narrowed to
            // one @filter_style and @filter_color pair.
            b.AddPowerDepot(p);

            // As in the style report, the CTE text is left open for one depot condition starting
            // with "and", followed by the style and colour piece.
            b.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id");

            // EnumUserType.店铺 users get their own depot id as a literal; everyone else is checked
            // against #dpt.
            if (p.UserType == EnumUserType.店铺)
            {

                b.AppendLine(string.Format("and a.depot_id='{0}'", Convert.ToString(p.Depot_Id).Replace("'", "''"))); ;

            }
            else
            {
               b.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }

            // Both @filter_style and @filter_color must match the clothing row. Example: a style
            // with four colours contributes only the lines of the requested colour, and a colour
            // that does not belong to the style gives an empty result.
            b.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
    and exists(SELECT 1 FROM #sty t2 where b.style_id=t2.id)
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id");

            if (p.UserType == EnumUserType.店铺)
            {

                b.AppendLine(string.Format("and a.depot_id='{0}'", Convert.ToString(p.Depot_Id).Replace("'", "''"))); ;

            }
            else
            {
                b.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // The sub2 copy must keep the same style and colour conditions as sub, or sales lines
            // and transfer lines would be filtered differently.
            b.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
    and exists(SELECT 1 FROM #sty t2 where b.style_id=t2.id)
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

            // Runs the assembled batch; where is not inspected here.
            b.Execute(where);

            // The return value has the same shape as in the other five methods, a FROM clause
            // aliased tb.
            return "FROM " + b.TableName + " as tb";

        }
    }
}
