/*
 * Builds detail reports of stock-record lines for a chosen depot, style, color or size over a date
 * range, using one SqlBuilderEntity per call. Each method takes the same path: create the builder,
 * in most cases register a depot or style scope, append one SQL batch, run it with the caller's
 * where object, and return a FROM clause over the builder's table aliased tb. The outindent
 * methods read formtype 11 lines and take bill header fields from u_outindent. The msell methods
 * merge formtype 6 lines from u_move with formtype 8 lines from u_msell through a #table4 staging
 * table. The methods share no state; each builder lives for one call only.
 */
using System;
using System.Linq;

using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcMoneyReport
    {
        /// <summary>
        /// Lists each outindent line of one exact clothing item, with style, color and size all
        /// fixed, across the depots the caller may see. A store user is limited to one depot, and
        /// any other user to the depots listed in #dpt. The rows land in the builder's table; the
        /// method returns only the text that selects from it.
        /// </summary>
        public string queryOutindentSubClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Called before any SQL text is appended. The non-store branch below filters through
            // #dpt, which this batch reads but never creates.
            sb.AddPowerDepot(p);
            // The sub CTE joins stock records to b_clothing so the style, color and size ids can
            // be read from the item. It also precomputes the three line amounts; for example, nums
            // 3 at j_price 100 gives jpsums 300. The WHERE is left open so the depot condition can
            // be appended next.
            sb.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 11 and a.clothing_id=b.id");
            // The user type chooses the depot condition, so the CTE text is split around this
            // branch.
            if (p.UserType == Cloud.Public.EnumUserType.门店用户)
            {
                // The depot id is inlined as a string literal. Appending an empty string turns a
                // null Depot_Id into '', giving depot_id=''. Each single quote is doubled so the
                // value stays inside the literal; for example, ab'c becomes 'ab''c'.
                sb.AppendLine(string.Format(@"and a.depot_id='{0}'", (p.Depot_Id + "").Replace("'", "''")));
            }
            else 
            {
                // Every other user type keeps only rows whose depot id appears in #dpt, so an
                // empty #dpt gives an empty report.
                sb.AppendLine(@"and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Closes the CTE with the item filters and an inclusive date range, then writes one
            // row per line into @@temptable. Inner joins drop any line whose bill, style, depot,
            // ship-from depot, size, color or brand row is missing. Only view_formtype is
            // left-joined, so formname may be null. The last filter drops lines whose quantity is
            // null or zero but keeps negative quantities.
            sb.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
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
inner join u_outindent b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // This method binds none of the @filter_ parameters itself; where is the only other
            // input passed to Execute.
            sb.Execute(where);
            // Builds the caller's FROM clause. For example, a table name #t9 yields "from #t9 as
            // tb", so column lists written against tb can be placed in front of it.
            return "from " + sb.TableName + " as tb";
        }

        public string queryOutindentSubDepotStyleSum(DbReport db, object where, Cloud.Public.CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerDepot(p);
            // The depot filter applies to the stock record's depot_id. The output's depot columns
            // come from the bill header's depot_id and setdepot_id, so a row can show depots other
            // than @filter_depot.
            sb.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 11 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style 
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
inner join u_outindent b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            sb.Execute(where);
            return "from " + sb.TableName + " as tb";
        }

        public string queryOutindentSubDepotStyleColorSum(DbReport db, object where, Cloud.Public.CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            sb.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 11 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color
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
inner join u_outindent b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // Runs the batch with the caller's where object, the same way as the other variants.
            sb.Execute(where);
            return "from " + sb.TableName + " as tb";


        }

        /// <summary>
        /// The narrowest outindent variant: one depot plus one exact item given by style, color and
        /// size.
        /// </summary>
        public string queryOutindentSubDepotClothingSum(DbReport db, object where, Cloud.Public.CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerDepot(p);
            sb.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 11 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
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
inner join u_outindent b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            sb.Execute(where);
            return "from " + sb.TableName + " as tb";
        }



        /// <summary>
        /// Lists formtype 6 and formtype 8 lines for one depot, across the styles in #sty instead
        /// of one fixed style. Each CTE reads the header fields (code, both depots, signer, date,
        /// comment) straight from u_move or u_msell, so the final select needs no bill join.
        /// </summary>
        public string queryMsellSubDepotSum(DbReport db, object where, Cloud.Public.CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Registers a style scope instead of a depot scope; both CTEs below filter styles
            // through #sty.
            sb.AddPowerStyle(p);
            // sub and sub2 list the same columns in the same order, which the SELECT * under UNION
            // ALL depends on. A column added to one must be added at the same position in the
            // other. UNION ALL keeps every line from both sources, including identical ones. In
            // the final select, d and d1 join on the bill's depot_id and setdepot_id carried
            // through the CTEs, not on the stock record's depot.
            sb.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id
	and exists(select 1 from #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot
    and a.sure_date between @filter_begdate and @filter_enddate 
),
sub2 AS 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id
	and exists(select 1 from #sty t1 where b.style_id=t1.id)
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

            // One Execute call runs the whole batch, both the #table4 staging step and the final
            // select.
            sb.Execute(where);
            return "from " + sb.TableName + " as tb";
        }

        /// <summary>
        /// Merges formtype 6 and 8 lines for one style across the depots the user may see. The
        /// user-type depot rule is applied separately inside each CTE.
        /// </summary>
        public string queryMsellSubStyleSum(DbReport db, object where, Cloud.Public.CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerDepot(p);
            sb.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id");
            // Each CTE needs its own depot condition, so this branch appears twice; a change to
            // the rule must be made in both copies.
            if (p.UserType == Cloud.Public.EnumUserType.门店用户)
            {
                // Quoted the same way as in the outindent item query: null becomes '' and quotes
                // are doubled.
                sb.AppendLine(string.Format(@"and a.depot_id='{0}'", (p.Depot_Id + "").Replace("'", "''")));
            }
            else 
            {
                sb.AppendLine(@"and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Closes sub with the style and inclusive date filters, then opens sub2 on u_msell
            // with its WHERE left open for the second depot condition.
            sb.AppendLine(@"and b.style_id=@filter_style 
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
            // Second copy of the depot rule, this time for sub2's stock records.
            if (p.UserType == Cloud.Public.EnumUserType.门店用户)
            {
                sb.AppendLine(string.Format(@"and a.depot_id='{0}'", (p.Depot_Id + "").Replace("'", "''")));
            }
            else 
            {
                sb.AppendLine(@"and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // After the style and date filters, the two CTEs are merged into #table4 and joined to
            // the lookup tables the same way as in queryMsellSubDepotSum.
            sb.AppendLine(@"and b.style_id=@filter_style 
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

            // Runs the batch; #table4 is created inside the batch on each call.
            sb.Execute(where);
            return "from " + sb.TableName + " as tb";
        }

        /// <summary>
        /// Same as the style-level merged query but also fixed to one color, so only sizes vary in
        /// the output.
        /// </summary>
        public string queryMsellSubStyleColorSum(DbReport db, object where, Cloud.Public.CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerDepot(p);
            sb.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id");
            // First copy of the depot rule, for sub's u_move lines.
            if (p.UserType == Cloud.Public.EnumUserType.门店用户)
            {
                sb.AppendLine(string.Format(@"and a.depot_id='{0}'", (p.Depot_Id + "").Replace("'", "''")));
            }
            else 
            {
                sb.AppendLine(@"and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // The color filter must appear in both CTEs; leaving it out of one would let all
            // colors through from that source.
            sb.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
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
            // Second copy of the depot rule, for sub2's u_msell lines.
            if (p.UserType == Cloud.Public.EnumUserType.门店用户)
            {
                sb.AppendLine(string.Format(@"and a.depot_id='{0}'", (p.Depot_Id + "").Replace("'", "''")));
            }
            else 
            {
                sb.AppendLine(@"and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Repeats the style, color and date filters for sub2, so that both sources cover the
            // same slice before the union.
            sb.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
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

            // Runs the batch with the caller's where object; the rows end up in the builder's
            // table.
            sb.Execute(where);
            return "from " + sb.TableName + " as tb";
        
        }


    }
}
