/*
 * Builds detail row sets for drill-down reports on stock records: formtype 10 lines joined to
 * u_outindentset bills, and formtype 12 lines joined to u_retail bills. Each method creates its
 * own SqlBuilderEntity, adds permission steps (AddPowerStyle, AddPowerDepot or AddDptUserDepot)
 * ahead of SQL that reads #sty or #dpt, and appends one statement. In that statement, the CTE sub
 * picks the matching stock lines, and the outer select joins bill, style, depot, size, color and
 * brand details into @@temptable. The method then runs it with the caller's where object and
 * returns a FROM clause over s.TableName aliased tb. The two formtype 10 methods add sending and
 * receiving depot columns. The six formtype 12 methods add emp_name from a shared per-bill
 * employee subquery.
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcReport
    {
        public string queryOutindentDepotSeasonSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Added before the SQL text because the CTE keeps only styles present in #sty; a style
            // missing from #sty contributes no rows at all.
            s.AddPowerStyle(p);
            // The outer select uses inner joins for bill, style, both depots, size, color and
            // brand, so a line whose bill, setdepot, size, color or brand row is missing is
            // dropped. The left join keeps lines with no view_formtype match, with formname NULL.
            // Amount columns are quantity times unit price, e.g. nums 3 at j_price 120 gives
            // jpsums 360. The final where drops lines whose nums is 0 or NULL.
            s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK),b_style(NOLOCK) d
    where a.formtype = 10 and a.clothing_id=b.id and b.style_id=d.id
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
inner join u_outindentset b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // This method sets no values for @filter_depot, @filter_season or the date parameters
            // itself; the where object handed to Execute is the only other input it passes along.
            s.Execute(where);


            // The returned text is only a FROM clause naming the filled table with alias tb, so
            // callers build their own column list on top of it.
            return "from " + s.TableName + " as tb";
        }

        /// <summary>
        /// This report has the same output columns as the season report. The difference is the
        /// style filter: it uses st_year together with st_dl instead of depot and st_month, so
        /// transfers from every depot in #dpt are included.
        /// </summary>
        public string queryOutindentDepotYearSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Applied first, as in the season report, because the CTE below keeps only styles
            // found in #sty.
            s.AddPowerStyle(p);
            // The year summary counts only the depots in #dpt, filled the same way, so the detail
            // keeps to the same depots.
            if (p.UserType == EnumUserType.DepotLogin)
            {
                // Depot-login users get AddDptUserDepot, all other users AddPowerDepot; the SQL
                // that follows reads #dpt in both cases.
                s.AddDptUserDepot(p);
            }
            else
            {
                s.AddPowerDepot(p);
            }
            // No single depot parameter is used here: the stock line's depot must appear in #dpt,
            // and the style must match both @st_year and @st_dl, still limited by #sty and the
            // inclusive date range.
            s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK),b_style(NOLOCK) d
    where a.formtype = 10 and a.clothing_id=b.id and b.style_id=d.id
    and exists(select 1 from #sty t1 where b.style_id=t1.id)
    and exists(select 1 from #dpt t2 where a.depot_id=t2.id)
    and st_year=@st_year and d.st_dl=@st_dl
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
inner join u_outindentset b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // As in the season report, @st_year, @st_dl and the date parameters get no values in
            // this method; the where object is passed along unchanged.
            s.Execute(where);


            return "from " + s.TableName + " as tb";
        }

        public string queryRetailSubDepotSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Only style permissions are added here. The depot is fixed by @filter_depot, so this
            // query does not read #dpt.
            s.AddPowerStyle(p);
            // The em subquery gives one row per bill, so a bill served by two different employees
            // still matches once and each of its lines appears once. Because em is a left join, a
            // bill with no employee recorded keeps its lines, and emp_name is NULL.
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 12 and a.clothing_id=b.id
    and exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot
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
    c.[comment] AS style_comment,
    em.name emp_name
INTO @@temptable
FROM sub a
inner join u_retail b (NOLOCK) on a.bill_id=b.id
left join (
select  a.id,max(em.name) as name,max(em.code) as code from u_retail a
inner join u_retailsub sub on a.id=sub.code
inner join b_employe em on sub.emp_id=em.id
and a.sure_date between @filter_begdate and @filter_enddate
group by a.id
) em on em.id=a.bill_id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // The date parameters appear both in the CTE and in the em subquery, so the two use
            // the same range.
            s.Execute(where);


            return "FROM " + s.TableName + " as tb";
        }

        public string queryRetailSubMerchantSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerStyle(p);
            // Both permission steps run before the SQL because the CTE below filters on #sty and
            // on #dpt.
            s.AddPowerDepot(p);
            // Inside the CTE, alias c is b_depot, used only to test merchant_id. In the outer
            // select, c is b_style, so the st_* columns and style_comment come from the style. The
            // em left join is written before u_retail here, but the later inner join to u_retail
            // still drops lines without a bill.
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK),dbo.b_depot c (nolock)
    where a.formtype = 12 and a.clothing_id=b.id AND a.depot_id=c.id
    and exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)
    and exists(SELECT 1 FROM #dpt t2 where a.depot_id=t2.id)
    and c.merchant_id=@filter_merchant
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
    c.[comment] AS style_comment,
    em.name emp_name
INTO @@temptable
FROM sub a
left join (
select  a.id,max(em.name) as name,max(em.code) as code from u_retail a
inner join u_retailsub sub on a.id=sub.code
inner join b_employe em on sub.emp_id=em.id
and a.sure_date between @filter_begdate and @filter_enddate
group by a.id
) em on em.id=a.bill_id
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // The where object is passed to Execute unchanged, as in the other methods;
            // @filter_merchant gets no value here.
            s.Execute(where);


            return "FROM " + s.TableName + " as tb";
        }
        public string queryRetailSubStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            // This fragment stops in the middle of the CTE's where clause. Every line appended
            // next must therefore begin with "and", and must be appended in this order before the
            // closing text.
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 12 and a.clothing_id=b.id");
            // For 权限仓库 users the depot is fixed to p.Depot_Id, written as a quoted literal with
            // each single quote doubled (a value O'K becomes 'O''K'). Every other user type is
            // limited to the depots in #dpt.
            if (p.UserType == EnumUserType.权限仓库)
                s.AppendLine(string.Format("and a.depot_id='{0}'", Convert.ToString((object)p.Depot_Id).Replace("'", "''")));
            else
                s.AppendLine(@"and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");

            // Completes the where clause with the style and date filters and closes the CTE. The
            // outer select and the employee subquery are the same as in the other retail methods.
            s.AppendLine(@"and b.style_id=@filter_style 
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
    c.[comment] AS style_comment,
    em.name emp_name
INTO @@temptable
FROM sub a
left join (
select  a.id,max(em.name) as name,max(em.code) as code from u_retail a
inner join u_retailsub sub on a.id=sub.code
inner join b_employe em on sub.emp_id=em.id
and a.sure_date between @filter_begdate and @filter_enddate
group by a.id
) em on em.id=a.bill_id
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // The style and date parameters get no values in this method; they are left to
            // whatever the where object carries into Execute.
            s.Execute(where);


            return "FROM " + s.TableName + " as tb";
        }

        public string queryRetailSubStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Added before the SQL so that #dpt is available when the non-权限仓库 branch below reads
            // it.
            s.AddPowerDepot(p);
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 12 and a.clothing_id=b.id");
            // The depot restriction is chosen here, between the two halves of the CTE text. 权限仓库
            // users get their own Depot_Id as a literal with quotes doubled, and all others get
            // the #dpt check.
            if (p.UserType == EnumUserType.权限仓库)
                s.AppendLine(string.Format("and a.depot_id='{0}'", Convert.ToString((object)p.Depot_Id).Replace("'", "''")));
            else
                s.AppendLine(@"and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");

            // Adding the color condition means a line must match both the style and the color of
            // the same b_clothing row. The output columns are identical to the style detail.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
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
    c.[comment] AS style_comment,
    em.name emp_name
INTO @@temptable
FROM sub a
left join (
select  a.id,max(em.name) as name,max(em.code) as code from u_retail a
inner join u_retailsub sub on a.id=sub.code
inner join b_employe em on sub.emp_id=em.id
and a.sure_date between @filter_begdate and @filter_enddate
group by a.id
) em on em.id=a.bill_id
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            s.Execute(where);


            return "FROM " + s.TableName + " as tb";
        }

        public string queryRetailSubClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 12 and a.clothing_id=b.id");
            // Same depot choice as the style and color details: a single quoted Depot_Id for 权限仓库
            // users, the #dpt table for everyone else.
            if (p.UserType == EnumUserType.权限仓库)
                s.AppendLine(string.Format("and a.depot_id='{0}'", Convert.ToString((object)p.Depot_Id).Replace("'", "''")));
            else
                s.AppendLine(@"and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");

            // All three conditions test the same b_clothing row, so a line qualifies only when its
            // style, color and size all match.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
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
    c.[comment] AS style_comment,
    em.name emp_name
INTO @@temptable
FROM sub a
left join (
select  a.id,max(em.name) as name,max(em.code) as code from u_retail a
inner join u_retailsub sub on a.id=sub.code
inner join b_employe em on sub.emp_id=em.id
and a.sure_date between @filter_begdate and @filter_enddate
group by a.id
) em on em.id=a.bill_id
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            s.Execute(where);


            return "FROM " + s.TableName + " as tb";
        }

        public string queryRetailSubDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // This query text reads neither #dpt nor #sty; depot and style come only from the two
            // parameters.
            s.AddPowerDepot(p);
            // The whole CTE is one fixed string because there is no per-user depot branch here. A
            // line must match both the depot and the style parameter.
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 12 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style 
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
    c.[comment] AS style_comment,
    em.name emp_name
INTO @@temptable
FROM sub a
left join (
select  a.id,max(em.name) as name,max(em.code) as code from u_retail a
inner join u_retailsub sub on a.id=sub.code
inner join b_employe em on sub.emp_id=em.id
and a.sure_date between @filter_begdate and @filter_enddate
group by a.id
) em on em.id=a.bill_id
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // As in the other methods, the depot, style and date parameters are not set here, and
            // the where object goes to Execute unchanged.
            s.Execute(where);


            return "FROM " + s.TableName + " as tb";
        }

    }
}
