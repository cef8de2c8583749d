/*
 * These methods build detail queries behind summary reports over stock movement records in
 * view_stock_records. Each one creates a SqlBuilderEntity on the given DbReport, adds a permission
 * setup from p, appends a WITH sub query and a joined SELECT INTO @@temptable, runs it with
 * Execute(where), and returns a "from <TableName> as tb" fragment for the caller to select from.
 * Form type 10 rows are joined to u_outindentset bills and form type 12 rows to u_retail bills.
 * The retail style methods choose the depot restriction from the user type, while the others take
 * a single depot from @filter_depot. The methods share no state beyond the builder each one
 * creates.
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 进销存报表
    /// </summary>
    public partial class DAJxcMoneyReport
    {

        /// <summary>
        /// 掌柜听收货统计表-区域款色汇总
        /// </summary>
        public string queryOutindentDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // A new builder is made on every call, so nothing carries over between reports. The
            // table name returned at the end comes from this instance.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // The permission setup is added before any query text. Every method in this file keeps
            // this order.
            s.AddPowerDepot(p);

            // The sub CTE keeps only form type 10 records for one depot, style and colour. The
            // comma join with a.clothing_id=b.id acts as an inner join, so records without a
            // b_clothing row are dropped. BETWEEN includes both @filter_begdate and
            // @filter_enddate. The outer SELECT uses inner joins to reach bill, style, receiving
            // depot (b.depot_id), sending depot (b.setdepot_id), size, colour and brand, so a
            // missing row in any of these drops the record. Only view_formtype is left-joined, so
            // formname can be null. The final filter removes rows whose nums is null or 0.
            s.AppendLine(
@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 10 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color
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
inner join u_outindentset b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // This runs the assembled text with the caller's where object. Nothing in this method
            // sets the @filter_* values the text refers to.
            s.Execute(where);

            // The returned fragment aliases the result table as tb. Callers build their own SELECT
            // in front of it, so column names from the INTO list, such as jpsums, are what they
            // can reference.
            return "from " + s.TableName + " as tb";
        }

        /// <summary>
        /// 区域订货详细查询-款色码汇总
        /// </summary>
        public string queryOutindentDepotClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // The builder lifecycle is the same as in queryOutindentDepotStyleColorSum. Only the
            // query text differs.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // The depot permission setup is added before the text, the same order as the other
            // methods use.
            s.AddPowerDepot(p);

            // This is identical to the style-colour outindent query except that
            // b.size_id=@filter_size is also required. The result narrows to one exact clothing
            // item (style, colour and size) at one depot. Each amount column is nums times a
            // price. For example, nums 3 and s_price 80 give spsums 240. Negative nums give
            // negative amounts.
            s.AppendLine(
@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 10 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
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
inner join u_outindentset b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // This executes with the caller's where object. Any @filter_size value must reach the
            // query from outside this method.
            s.Execute(where);

            // The return has the same "from <TableName> as tb" shape, so callers can treat every
            // method here alike.
            return "from " + s.TableName + " as tb";
        }

        public string queryRetailSubDepotSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // AddPowerStyle comes before the text. The sub CTE below reads #sty, which this method
            // does not create itself.
            s.AddPowerStyle(p);

            // The EXISTS check keeps a record when its style id is in #sty, however many #sty rows
            // match. It therefore adds no duplicates, unlike a join. Zero-quantity lines are
            // removed by the last WHERE, after all joins.
            s.AppendLine(
@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 12 and a.clothing_id=b.id
    and exists(select 1 from #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot
    and a.sure_date between @filter_begdate and @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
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
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // This runs with the where object. Date bounds are inclusive through BETWEEN.
            s.Execute(where);

            return "from " + s.TableName + " as tb";
        }

        /// <summary>
        /// 零售统计表-款式汇总
        /// </summary>
        public string queryRetailSubStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // The depot scope is chosen at run time from p.UserType, and the style is fixed by
            // @filter_style. The SQL is therefore appended in three pieces: the CTE head, one
            // depot clause, and the rest.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // The depot permission setup is added first. The non-shop branch below reads #dpt.
            s.AddPowerDepot(p);

            // string.Format is given only a format string here, so the text passes through
            // unchanged as long as it contains no braces. A literal { or } added to this text
            // would need doubling. The head ends mid WHERE, so the next appended line must start
            // with "and".
            s.AppendLine(
string.Format(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 12 and a.clothing_id=b.id")
);

            // A shop user is limited to its own depot. Any other user type gets every depot listed
            // in #dpt.
            if (p.UserType == EnumUserType.Shop)
            {
                // The depot id is inlined as a quoted literal, and each single quote is doubled.
                // For example, A'B becomes 'A''B'. A null Depot_Id becomes an empty string through
                // + "", which yields a.depot_id=''.
                s.AppendLine(string.Format("and a.depot_id='{0}'", (p.Depot_Id + "").Replace("'", "''")));
            }
            else
            {
                // The EXISTS check against #dpt keeps one row per stock record even if #dpt lists
                // a depot twice.
                s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }

            // This piece completes the CTE WHERE clause and closes the CTE, so it depends on the
            // head and the depot clause appended just before it. The outer query has the same
            // shape as the other retail queries: inner joins to bill, style, depot, size, colour
            // and brand, a left join to view_formtype, and nonzero quantities only.
            s.AppendLine(@"and b.style_id=@filter_style 
    and a.sure_date between @filter_begdate and @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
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
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0"
            );

            // This executes the three appended pieces as one statement with the caller's where
            // object.
            s.Execute(where);

            // The return has the same fragment shape as every other method here.
            return "from " + s.TableName + " as tb";
        }

        /// <summary>
        /// 零售统计表-款色汇总
        /// </summary>
        public string queryRetailSubStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // This follows the same three-step assembly as queryRetailSubStyleSum. The only change
            // is the added colour filter.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // The depot permission setup comes first, because the non-shop clause below reads
            // #dpt.
            s.AddPowerDepot(p);

            // The head matches the other retail heads and also ends inside the WHERE clause.
            s.AppendLine(
string.Format(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 12 and a.clothing_id=b.id")
);

            // Shop users see only their own depot. Other users see the depots in #dpt.
            if (p.UserType == EnumUserType.Shop)
            {
                // Quotes are doubled before inlining. A depot id O'K would be written as 'O''K'.
                s.AppendLine(string.Format("and a.depot_id='{0}'", (p.Depot_Id + "").Replace("'", "''")));
            }
            else
            {
                // Non-shop users are limited to the #dpt depots through EXISTS, which cannot
                // multiply rows.
                s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }

            // This requires both @filter_style and @filter_color, so each row is one style-colour
            // line. The date range includes both end points.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
    and a.sure_date between @filter_begdate and @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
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
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0"
            );

            // This runs the assembled text with where.
            s.Execute(where);

            // The return is the shared fragment shape.
            return "from " + s.TableName + " as tb";
        }

        /// <summary>
        /// 零售统计表-款色码汇总
        /// </summary>
        public string queryRetailSubClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // This is the same assembly as the style-colour retail query, with a size filter added
            // to reach a single clothing item.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // The depot permission setup is added before the text that reads #dpt.
            s.AddPowerDepot(p);

            // The head stops inside the WHERE clause and relies on the depot clause coming next.
            s.AppendLine(
string.Format(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 12 and a.clothing_id=b.id")
);

            // The user type picks the depot clause here, the same way as in the two methods above.
            if (p.UserType == EnumUserType.Shop)
            {
                // Quote doubling keeps the inlined depot literal well formed. An empty or null id
                // matches a.depot_id=''.
                s.AppendLine(string.Format("and a.depot_id='{0}'", (p.Depot_Id + "").Replace("'", "''")));
            }
            else
            {
                // Non-shop scope comes from #dpt.
                s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }

            // Style, colour and size all have to match. For example, nums 2 at x_price 150 gives
            // xpsums 300 on one output row per stock record.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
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
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0"
            );

            // This executes with where.
            s.Execute(where);

            // The return is the shared fragment shape.
            return "from " + s.TableName + " as tb";
        }

        /// <summary>
        /// 零售统计表-区域款式汇总
        /// </summary>
        public string queryRetailSubDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // Unlike the retail style summary, this version takes its depot from @filter_depot for
            // every user type. The depot permission setup is still added but not referenced in the
            // text.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // This keeps the same permission-first order as the other methods.
            s.AddPowerDepot(p);

            // The single-piece text filters form type 12 for one depot and one style, inclusive of
            // both dates. Records lacking a size, colour or brand match are dropped by the inner
            // joins.
            s.AppendLine(
@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 12 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style 
    and a.sure_date between @filter_begdate and @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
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
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // This runs with the caller's where object.
            s.Execute(where);

            // The return is the shared fragment shape.
            return "from " + s.TableName + " as tb";
        }

        /// <summary>
        /// 零售统计表-区域款色汇总
        /// </summary>
        public string queryRetailSubDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // This is the depot-and-style query narrowed further by colour.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // The permission setup comes before the text.
            s.AddPowerDepot(p);

            // The text matches the style version except for b.color_id=@filter_color. The
            // zero-quantity filter still runs last.
            s.AppendLine(
@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 12 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color
    and a.sure_date between @filter_begdate and @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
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
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // This executes with where.
            s.Execute(where);

            // The return is the shared fragment shape.
            return "from " + s.TableName + " as tb";
        }

        /// <summary>
        /// 零售统计表-区域款色码汇总
        /// </summary>
        public string queryRetailSubDepotClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // This is the narrowest retail variant: one depot, style, colour and size.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // The permission setup comes before the text.
            s.AddPowerDepot(p);

            // All four identity filters sit in the CTE, so the outer joins only add descriptive
            // columns. Rows whose nums is null or 0 are removed at the end.
            s.AppendLine(
@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 12 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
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
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0"
            );

            // This runs the query with the where object.
            s.Execute(where);

            // The return is the same "from <TableName> as tb" fragment as every method in this
            // class.
            return "from " + s.TableName + " as tb";
        }
    }
}
