/*
 * Builds and runs detail SQL for stock-movement reports. Each method takes movement lines from
 * view_stock_records for one kind of bill and narrows them by style, depot, merchant, season or
 * date filters. It then joins style, depot, color, size, brand and form-type names and writes the
 * rows into @@temptable. Every method follows the same order: create a SqlBuilderEntity on the
 * DbReport, add the style or depot scoping calls, append the SQL text, call Execute with the where
 * object, and return a "from <TableName> as tb" fragment for the caller to select from. The #sty
 * and #dpt temp tables read by the SQL are not created in this text, so they must exist when
 * Execute runs.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using Cloud.Public.Entity;
using Cloud.Public;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 进销存报表
    /// </summary>
    public partial class DAJxcReport
    {
        #region MS工厂批发进销存
        /// <summary>
        /// MS发工厂季节统计带颜色带尺码
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <returns>返回sql命令</returns>
        public string queryMsellSubDepotSeasonSum(DbReport db, object where, CloudParamEntity p)
        {
            // The builder gathers the scoping calls and the SQL text below and is executed once at
            // the end; its TableName is what the returned fragment names.
            var sb = new SqlBuilderEntity(db);
            // The SQL below keeps only styles listed in #sty, and this scoping call is made before
            // that text is appended and run.
            sb.AddPowerStyle(p);
            // Both CTEs select the same columns in the same order because UNION ALL matches
            // columns by position, so a column added to one must go in the same place in the
            // other. sub takes formtype 6 lines with u_move as the bill header, and sub2 takes
            // formtype 8 lines headed by u_msell. Each is limited to one depot, to the season in
            // b_style.st_month, and to sure_date between the two dates, both ends included. UNION
            // ALL keeps duplicate rows.
            sb.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK),b_style(NOLOCK) d
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id and b.style_id=d.id
	and exists(select 1 from #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot and d.st_month=@filter_season
    and a.sure_date between @filter_begdate and @filter_enddate 
),
sub2 AS 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    from view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK),b_style(NOLOCK) d
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id and b.style_id=d.id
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
            // Rows reach @@temptable only with a non-zero, non-null nums and with matching style,
            // receiving depot, sending depot, size, color and brand rows, because those are inner
            // joins. formname comes from a left join and can be null.
            sb.Execute(where);
            // The caller receives only a FROM clause that aliases the filled table as tb, so its
            // select list must use the aliases set in the SQL, such as setdepotid, jpsums and
            // size_order.
            return "from " + sb.TableName + " as tb";
        }
        #endregion

        #region MS工厂批发进销存
        /// <summary>
        /// MS发工厂年度统计带颜色带尺码
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <returns>返回sql命令</returns>
        public string queryMsellSubDepotYearSum(DbReport db, object where, CloudParamEntity p)
        {
            // Year version of the factory wholesale report: it selects by st_year and st_dl and the
            // depots in #dpt, not by one depot and season. The rest of the shape matches the season
            // report, so the comments there apply here as well.
            var sb = new SqlBuilderEntity(db);
            // The SQL keeps the #sty style check of the season report; only the depot and time
            // filters differ.
            sb.AddPowerStyle(p);
            // The year summary counts only the depots in #dpt, filled the same way, so the detail
            // keeps to the same depots.
            if (p.UserType == EnumUserType.DepotLogin)
            {
                // Depot logins take the AddDptUserDepot path; every other user type, including
                // 独立门店, goes through AddPowerDepot.
                sb.AddDptUserDepot(p);
            }
            else
            {
                sb.AddPowerDepot(p);
            }
            // Each CTE checks a.depot_id against #dpt in place of @filter_depot and matches
            // @st_year and d.st_dl in place of the season. The date range still applies, so a line
            // must match the style year and category and also be posted inside the dates.
            sb.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK),b_style(NOLOCK) d
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id and b.style_id=d.id
	and exists(select 1 from #sty t1 where b.style_id=t1.id)
	and exists(select 1 from #dpt t2 where a.depot_id=t2.id)
    and st_year=@st_year and d.st_dl=@st_dl
    and a.sure_date between @filter_begdate and @filter_enddate 
),
sub2 AS 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    from view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK),b_style(NOLOCK) d
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id and b.style_id=d.id
	and exists(select 1 from #sty t1 where b.style_id=t1.id)
	and exists(select 1 from #dpt t2 where a.depot_id=t2.id)
    and st_year=@st_year and d.st_dl=@st_dl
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
            // The same where object is handed to Execute as in the season report, but this SQL
            // reads @st_year and @st_dl as well as the two date parameters.
            sb.Execute(where);
            // The return has the same shape as the season report, so callers can share one select
            // list between the two.
            return "from " + sb.TableName + " as tb";
        }
        #endregion

        #region 门店批发进销存报表
        /// <summary>
        /// 门店销售汇总(带颜色尺码)
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <returns>返回sql语句</returns>
        public string querySellDepotSum(DbReport db, object where, CloudParamEntity p)
        {
            // This and the following store reports read formtype 4 lines and use u_sell as the
            // bill header instead of u_move or u_msell.
            var sb = new SqlBuilderEntity(db);
            // Only #sty is read by this SQL; the depot is fixed by @filter_depot, so no depot
            // scoping call is made.
            sb.AddPowerStyle(p);
            // sub keeps formtype 4 lines of one depot within the dates. u_sell is joined
            // afterwards, so the receiving and sending depots shown come from the header's
            // depot_id and setdepot_id, not from the line's depot_id used in the filter. The code,
            // sure_name, sure_date and comment fields are the bill header's.
            sb.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 4 and a.clothing_id=b.id
    and exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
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
INTO @@temptable
FROM sub a
inner join u_sell b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // A line whose bill_id has no u_sell row is dropped by the inner join, as are lines
            // missing style, size, color, depot or brand rows.
            sb.Execute(where);
            // The returned fragment names the same table that Execute filled.
            return "FROM " + sb.TableName + " as tb";
        }

        /// <summary>
        /// 门店批发交易进销存报表
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <returns>返回sql语句</returns>
        public string querySellMerchantSum(DbReport db, object where, CloudParamEntity p)
        {
            // Gathers the store sale lines of every permitted depot that belongs to one merchant,
            // not one depot.
            var sb = new SqlBuilderEntity(db);
            // Styles are limited through #sty, which the SQL below checks.
            sb.AddPowerStyle(p);
            // Depots are limited through #dpt, so a line must pass both the style and the depot
            // checks.
            sb.AddPowerDepot(p);
            // b_depot c is joined inside sub only to reach merchant_id, so a line's depot must
            // belong to @filter_merchant and also be in #dpt. The alias c is reused for b_style in
            // the outer select, which is a separate scope.
            sb.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK),dbo.b_depot c (nolock)
    where a.formtype = 4 and a.clothing_id=b.id AND a.depot_id=c.id
    and exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)
    and exists(SELECT 1 FROM #dpt t2 where a.depot_id=t2.id)
    and c.merchant_id=@filter_merchant
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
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
INTO @@temptable
FROM sub a
inner join u_sell b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Execution and the returned fragment follow the same pattern as the other store
            // reports.
            sb.Execute(where);
            return "FROM " + sb.TableName + " as tb";
        }

        /// <summary>
        /// 门店款式销售统计报表(带颜色尺码)
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <returns>返回sql语句</returns>
        public string querySellStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // Lists every sale line of one style across the depots the user may see, with color
            // and size.
            var sb = new SqlBuilderEntity(db);
            // No style scoping is added because the SQL filters on the single @filter_style
            // instead of #sty.
            sb.AddPowerDepot(p);
            // The SQL is split across three appends. This one opens sub and leaves its where
            // clause open, so the depot condition and the closing text must be appended in this
            // order.
            sb.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 4 and a.clothing_id=b.id");
            // A 独立门店 user is limited to its own Depot_Id written into the text; every other user
            // type is limited to the depots in #dpt.
            if (p.UserType == EnumUserType.独立门店)
            {
                // Depot_Id is inlined as a quoted literal with each single quote doubled, so a
                // value ab'c becomes and a.depot_id='ab''c'.
                sb.AppendLine(string.Format("and a.depot_id='{0}'", Convert.ToString((object)p.Depot_Id).Replace("'", "''")));
            }
            else
            {
                // The #dpt check continues the where clause of sub opened by the previous append.
                sb.AppendLine(@"and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }

            // Closes sub with the style and date filters. The outer select then joins u_sell for
            // the bill header fields, as querySellDepotSum does.
            sb.AppendLine(@"and b.style_id=@filter_style
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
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
INTO @@temptable
FROM sub a
inner join u_sell b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Rows with zero or null nums are dropped before they reach @@temptable.
            sb.Execute(where);
            // The returned fragment has the same shape as the other store reports, so the same
            // select list fits.
            return "FROM " + sb.TableName + " as tb";
        }

        /// <summary>
        /// 门店款式颜色销售统计报表(带尺码)
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <returns>返回sql语句</returns>
        public string querySellStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // Same as querySellStyleSum but narrowed to one color of the style.
            var sb = new SqlBuilderEntity(db);
            // Depot scoping works the same way as in querySellStyleSum; style scoping is again
            // replaced by a fixed parameter.
            sb.AddPowerDepot(p);
            // Opens sub and leaves its where clause open for the depot condition chosen below.
            sb.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 4 and a.clothing_id=b.id");
            // The same split applies: 独立门店 users see only their own depot, and all others see the
            // depots in #dpt.
            if (p.UserType == EnumUserType.独立门店)
            {
                // Quote doubling keeps the inlined Depot_Id inside its literal, as in
                // querySellStyleSum.
                sb.AppendLine(string.Format("and a.depot_id='{0}'", Convert.ToString((object)p.Depot_Id).Replace("'", "''")));
            }
            else
            {
                // This check relies on #dpt existing when Execute runs.
                sb.AppendLine(@"and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }

            // Adds @filter_color to the style filter, so only lines of that style in that one
            // color are listed, still with every size.
            sb.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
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
INTO @@temptable
FROM sub a
inner join u_sell b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Runs the three appended parts as one batch with the where object.
            sb.Execute(where);
            // The returned fragment names the table just filled, aliased as tb.
            return "FROM " + sb.TableName + " as tb";
        }

        /// <summary>
        /// 门店款式颜色尺码销售统计报表
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <returns>返回sql语句</returns>
        public string querySellClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Narrowest of the store drill-downs: one style, one color and one size across the
            // permitted depots.
            var sb = new SqlBuilderEntity(db);
            // Depot scoping works the same way as in the two methods above.
            sb.AddPowerDepot(p);
            // Opens sub; the depot condition and the item filters follow in later appends.
            sb.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 4 and a.clothing_id=b.id");
            // 独立门店 users are again tied to their own depot, and all others to #dpt.
            if (p.UserType == EnumUserType.独立门店)
            {
                // The depot literal is built the same way as in querySellStyleSum.
                sb.AppendLine(string.Format("and a.depot_id='{0}'", Convert.ToString((object)p.Depot_Id).Replace("'", "''")));
            }
            else
            {
                // The #dpt check continues the where clause of sub.
                sb.AppendLine(@"and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }

            // Matching style, color and size together picks a single b_clothing item, so every row
            // is a sale line of that one item within the dates.
            sb.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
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
INTO @@temptable
FROM sub a
inner join u_sell b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Zero-quantity lines are removed by the final where, as in the sibling reports.
            sb.Execute(where);
            // The return has the same shape as the other store reports.
            return "FROM " + sb.TableName + " as tb";
        }

        /// <summary>
        /// 门店款式销售统计报表(带颜色尺码)
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <returns>返回sql语句</returns>
        public string querySellDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // Lists the sale lines of one style at one depot, with color and size.
            var sb = new SqlBuilderEntity(db);
            sb.AddPowerDepot(p);
            // Unlike the other store queries, sub is bounded only by @filter_depot, @filter_style
            // and the dates, with no #sty or #dpt check in the SQL.
            sb.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 4 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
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
INTO @@temptable
FROM sub a
inner join u_sell b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Execute receives the where object that goes with these filter parameters.
            sb.Execute(where);
            // As with every method here, only the FROM fragment is returned, and the rows
            // themselves stay in the built table.
            return "FROM " + sb.TableName + " as tb";
        }
        #endregion
    }
}
