/*
 * Builds and runs report queries that copy stock-record lines into a report table and return a
 * FROM clause naming that table. Every method works in the same order: create a SqlBuilderEntity
 * over the DbReport, apply a data-permission scope, append a CTE named sub that reads
 * view_stock_records lines joined to b_clothing for one form type, append a select that joins the
 * bill header, style, depot, size, color and brand tables, then call Execute with the caller's
 * where object. Form type 4 lines are joined to u_sell bills and form type 10 lines to
 * u_outindentset bills. The methods differ in which depot, style, color and size filters they
 * apply and in how the permission scope is enforced.
 */
using System;
using System.Linq;

using Cloud.Public.Entity;
using Cloud.Public;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcMoneyReport
    {
        //查询已出货总额
        public string querySellClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // The builder is local to this call: all SQL below is appended to it, and its
            // TableName is what the method returns, so no state is shared between report calls
            // through this class.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Runs before any SQL text is appended, because the else branch below reads #dpt.
            s.AddPowerDepot(p);//资料权限
            // sub keeps only form type 4 lines and takes style, color and size ids from
            // b_clothing. The text stops partway through its WHERE clause, so each later
            // AppendLine must begin with and until the closing parenthesis is appended.
            s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 4 and a.clothing_id=b.id");
            // A depot user is limited to its own depot through a literal value. Every other user
            // type is limited to the depots listed in #dpt.
            if (p.UserType == EnumUserType.DEPOT_USER)
            {
                // The "" + concatenation turns a null Depot_Id into an empty string, so Replace is
                // never called on null. Each single quote is doubled so the value stays inside the
                // SQL literal; for example A'1 is written as 'A''1'.
                s.AppendLine(string.Format("and a.depot_id='{0}'", ("" + p.Depot_Id).Replace("'", "''")));
            }
            else
            {
                // exists keeps a stock line only when its depot id appears in #dpt, so an empty
                // #dpt gives an empty report.
                s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Closes sub after matching one exact style, color and size and a sure_date range that
            // includes both end dates. The outer select recomputes each amount as quantity times
            // price; for example 3 pieces at x_price 50 give xpsums 150. Inner joins drop any line
            // whose bill, style, depot, setdepot, size, color or brand row is missing, while the
            // left join to view_formtype keeps such a line with a null formname. The final
            // condition drops lines whose quantity is zero or null.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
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
            // The query runs only here, after all text has been appended, and this is the only use
            // of the where object in this method.
            s.Execute(where);
            // Only a FROM fragment aliased tb is returned, so the caller writes its own select
            // list over the columns produced above, such as spsums and size_order.
            return "from " + s.TableName + " as tb";
        }

        //按款式查询已出货总额
        public string querySellDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // The depot is taken from @filter_depot and is also held to the stores in #dpt that
            // AddPowerDepot sets up.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);//资料权限
            // Unlike querySellClothingSum, the depot comes from @filter_depot for every user type,
            // and only style is matched, not color or size.
            s.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 4 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style");
            // Kept as a separate condition. Both it and @filter_depot must hold, so a
            // @filter_depot outside the permitted depots returns no rows.
            s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            // The leading spaces and the and continue the WHERE of sub. The select that follows
            // has the same column list and joins as the other form type 4 query.
            s.AppendLine(@"    and a.sure_date between @filter_begdate and @filter_enddate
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
            // Runs the built SQL and returns the same tb-aliased FROM fragment as every other
            // method here.
            s.Execute(where);
            return "from " + s.TableName + " as tb";
        }

        //按颜色查询已出货总额
        public string querySellDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // The scope call still runs first, but the query below applies no #dpt condition; its
            // depot filter is @filter_depot alone.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);//资料权限
            // The whole query is one literal. Depot, style and color all come from @filter_ names,
            // so every color-level call narrows to one depot, one style and one color within the
            // inclusive date range.
            s.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 4 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color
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
            // Executes with the caller's where object and returns a FROM clause over the builder's
            // TableName.
            s.Execute(where);
            return "from " + s.TableName + " as tb";
        }

        //按尺码查询已出货总额
        public string querySellDepotClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // The builder holds the scope and the SQL for this call only.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);//资料权限
            // The narrowest form type 4 query: one depot, style, color and size within the date
            // range. As in the color query, no #dpt condition is appended.
            s.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 4 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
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
            // The result table lists each matching line separately and adds no totals. Any summing
            // is left to the caller that selects from tb.
            s.Execute(where);
            return "from " + s.TableName + " as tb";
        }

        //查询按发货地明细
        public string queryOutindentDepotSum(DbReport db, object where, CloudParamEntity p)
        {
            // The builder is created the same way, but the scope applied next is by style rather
            // than by depot.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // This is the only method here that calls AddPowerStyle, and its CTE reads #sty
            // instead of #dpt.
            s.AddPowerStyle(p);//资料权限
            // Form type 10 lines are matched on @filter_depot and the date range and kept only
            // when their style appears in #sty. In the outer select the bill header comes from
            // u_outindentset, whose depot_id and setdepot_id fill the two depot column pairs.
            // Style, color and size are not fixed, so all goods of permitted styles for that depot
            // are returned.
            s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 10 and a.clothing_id=b.id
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
inner join u_outindentset b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Execute receives the where object. The returned fragment names the builder's
            // TableName with alias tb.
            s.Execute(where);
            return "from " + s.TableName + " as tb";
        }

        //查询按款式出货总额
        public string queryOutindentStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // The steps match querySellClothingSum, but on form type 10 lines and u_outindentset
            // bills.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);//资料权限
            // The CTE head again stops partway through its WHERE clause, so the depot condition
            // chosen below must begin with and.
            s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 10 and a.clothing_id=b.id");
            // The same user-type split as in querySellClothingSum: a literal own depot for a depot
            // user, #dpt membership for everyone else.
            if (p.UserType == EnumUserType.DEPOT_USER)
            {
                // Quotes are doubled and a null Depot_Id becomes an empty string before the value
                // is placed inside the single-quoted literal.
                s.AppendLine(string.Format("and a.depot_id='{0}'", ("" + p.Depot_Id).Replace("'", "''")));
            }
            else
            {
                s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Only style is fixed here, so every color and size of that style across the permitted
            // depots and the inclusive date range is returned.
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
inner join u_outindentset b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // The query runs once, after the conditional depot text has been placed between the
            // CTE head and its tail.
            s.Execute(where);
            return "from " + s.TableName + " as tb";
        }

        //查询按款式颜色出货总额
        public string queryOutindentStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // Starts a new builder for the color-level form type 10 query.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);//资料权限
            // Form type 10 lines joined to b_clothing. The depot condition follows according to
            // user type.
            s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 10 and a.clothing_id=b.id");
            // A depot user sees only its own depot. Other users see lines from depots in #dpt.
            if (p.UserType == EnumUserType.DEPOT_USER)
            {
                // The value is written as a quoted literal with doubled single quotes, for example
                // A'1 becomes 'A''1'.
                s.AppendLine(string.Format("and a.depot_id='{0}'", ("" + p.Depot_Id).Replace("'", "''")));
            }
            else
            {
                s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Fixes both style and color, so only the sizes of that one color vary across the
            // result rows.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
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
            // Executes the assembled text and returns the FROM clause for the caller's select.
            s.Execute(where);
            return "from " + s.TableName + " as tb";
        }

        //查询按款式总尺码出货总额
        public string queryOutindentStyleNumSum(DbReport db, object where, CloudParamEntity p)
        {
            // The builder for the size-level form type 10 query, with the same order of steps as
            // the other methods.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);//资料权限
            // Same CTE head as the other form type 10 queries that split the depot condition by
            // user type.
            s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 10 and a.clothing_id=b.id");
            // The depot condition is chosen by user type, as in the other scoped queries.
            if (p.UserType == EnumUserType.DEPOT_USER)
            {
                // A depot user's own depot is inlined, with quotes doubled and null treated as an
                // empty string.
                s.AppendLine(string.Format("and a.depot_id='{0}'", ("" + p.Depot_Id).Replace("'", "''")));
            }
            else
            {
                // Non-depot users are limited to depots present in #dpt.
                s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Style, color and size are all fixed, the same filter set as querySellClothingSum, so
            // each row is one line of that exact item on a u_outindentset bill.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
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
            // Runs the SQL and returns the FROM clause over the filled table.
            s.Execute(where);
            return "from " + s.TableName + " as tb";
        }

        //按发货地，款式查询已出货总额
        public string queryOutindentDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // The builder for the depot-and-style query on form type 10 lines.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // The scope is applied, but the SQL below reads no #dpt condition.
            s.AddPowerDepot(p);//资料权限
            // Mirrors querySellDepotStyleSum for form type 10 lines and u_outindentset bills.
            // Depot and style come only from @filter_depot and @filter_style, and the #dpt
            // condition that method adds is left out.
            s.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 10 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style 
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
            // Execute receives the where object. The returned fragment is the same shape as every
            // other method's.
            s.Execute(where);
            return "from " + s.TableName + " as tb";
        }
    }
}
