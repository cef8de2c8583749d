/*
 * Builds eight SQL batches for a report that differ only in how the detail rows are narrowed: by
 * style; by style and colour; by style, colour and size; the same three per location (the last two
 * levels there fixing colour, then colour and size); and finally style, colour and size per
 * merchant or per province. Each method creates a SqlBuilderEntity on the given DbReport and calls
 * AddPowerDepot with the caller's parameters. It then appends a CTE over formtype 10 records from
 * view_stock_records, with the filters and a user-type location restriction, followed by a SELECT
 * ... INTO @@temptable that joins the bill, style, location, size, colour, form-type and brand
 * tables. Execute runs the batch with the where object, and the method returns a FROM clause
 * naming s.TableName as tb for the caller to select from. The methods share no state beyond the
 * builder each one creates for itself.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 订货会明细
    /// </summary>
    public partial class DAJxcReport
    {
        /// <summary>
        /// 款式数汇总
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryOutindentStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // A fresh builder is made on every call, so no SQL text carries over from one call or
            // method to the next.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // AddPowerDepot is called before any SQL text is appended and gets the same p whose
            // UserType picks the location filter below; the #dpt table that the non-营业员 branch
            // reads is not created anywhere in this method.
            s.AddPowerDepot(p);
            // The CTE keeps only formtype 10 records and joins b_clothing through the comma list
            // with a.clothing_id=b.id, so a record whose clothing_id has no b_clothing row is
            // dropped. The amount columns are plain products, e.g. nums 3 and j_price 120 give
            // jpsums 360, and the outer SELECT computes the same products again from the CTE's
            // columns.
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 10 and a.clothing_id=b.id");
            // For a 营业员 user the records are pinned to that user's own Depot_Id written as a
            // quoted literal; for every other user type they must match a row in #dpt. Doubling
            // each single quote keeps the value inside the literal, so A'B becomes 'A''B', and
            // appending an empty string turns a null Depot_Id into an empty literal instead of
            // throwing.
            if (p.UserType == EnumUserType.营业员)
                s.AppendLine("and a.depot_id='" + (p.Depot_Id + "").Replace("'", "''") + "'");
            else s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            // The between test includes both @filter_begdate and @filter_enddate themselves. In
            // the outer query every join except view_formtype is inner, so a record whose bill is
            // not in u_outindentset, or whose style, either location, size, colour or brand row is
            // missing, is left out; only formname can come back null. The last filter drops rows
            // whose nums is 0 or null, while negative quantities stay.
            s.AppendLine(@"and b.style_id=@filter_style 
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
inner join u_outindentset b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // The where object is handed to Execute unchanged; this method binds none of the
            // @filter_ names that the SQL text refers to.
            s.Execute(where);
            // The result is only a FROM fragment with the alias tb; callers supply their own
            // SELECT list and any grouping, using the column names listed in the SELECT ... INTO
            // above.
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 款式颜色数汇总
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryOutindentStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // Follows the same order as the style-only method: builder, permission call, CTE head,
            // location split, the rest of the query, then Execute.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 10 and a.clothing_id=b.id");
            if (p.UserType == EnumUserType.营业员)
                s.AppendLine("and a.depot_id='" + (p.Depot_Id + "").Replace("'", "''") + "'");
            else s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            // Adds b.color_id=@filter_color to the style and date filters, so only one colour of
            // the style is kept; the outer SELECT, joins and zero-quantity filter are unchanged,
            // so the caller gets the same columns as from the style-only method.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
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
inner join u_outindentset b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Compared with the style-only method, @filter_color is one more parameter name the
            // batch refers to.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }
        /// <summary>
        /// 款式尺数汇总
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryOutindentStyleNumSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 10 and a.clothing_id=b.id");
            if (p.UserType == EnumUserType.营业员)
                s.AppendLine("and a.depot_id='" + (p.Depot_Id + "").Replace("'", "''") + "'");
            else s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            // Fixes style, colour and size together, which pins a single b_clothing combination;
            // rows still differ by bill, location and date, so one size can yield several rows,
            // one per matching stock record.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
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
inner join u_outindentset b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // The batch refers to @filter_style, @filter_color, @filter_size, @filter_begdate and
            // @filter_enddate, none of which is bound in this method.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 按发货地款式款式颜色数汇总
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryOutindentDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // From here on, location comes from @filter_depot, still held to the user's own
            // location or #dpt by the same user-type split.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);//添加权限
            // The location, style and date filters all sit inside the CTE, so the temp table only
            // holds records whose own a.depot_id is @filter_depot. The outer depotid and
            // setdepotid columns come instead from the bill's depot_id and setdepot_id, so they
            // can name other locations.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 10 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style ");
            // For a 营业员 this adds a second equality on a.depot_id, so if @filter_depot differs
            // from that user's Depot_Id the CTE is empty and the report has no rows; for other
            // users @filter_depot must also appear in #dpt.
            if (p.UserType == EnumUserType.营业员)
                s.AppendLine("and a.depot_id='" + (p.Depot_Id + "").Replace("'", "''") + "'");
            else s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            // Only the date range follows the location split here, since location and style were
            // already fixed in the CTE's first condition list.
            s.AppendLine(@"    and a.sure_date between @filter_begdate and @filter_enddate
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
inner join u_outindentset b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // @filter_depot joins @filter_style and the two date names among the parameters this
            // batch refers to.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }
        /// <summary>
        /// 按发货地款式颜色款式颜色数汇总
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryOutindentDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);//添加权限
            // Location, style and colour are all filtered in the CTE, with the same user-type
            // split.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 10 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color");
            // As in the per-location style method, a 营业员 who asks for a location other than their
            // own gets no rows, because both conditions test the same a.depot_id.
            if (p.UserType == EnumUserType.营业员)
                s.AppendLine("and a.depot_id='" + (p.Depot_Id + "").Replace("'", "''") + "'");
            else s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            // The outer SELECT is the same one every method here uses, so the st_ columns, unit
            // and style_comment always come from b_style whatever filter level is chosen.
            s.AppendLine(@"    and a.sure_date between @filter_begdate and @filter_enddate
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
inner join u_outindentset b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }
        /// <summary>
        /// 按发货地款式颜色款式尺码数汇总（实际就是款式明细报表）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryOutindentDepotClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);//添加权限
            // Fixes one location and one full style, colour and size combination at once, the
            // narrowest cut among the per-location methods.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 10 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size");
            // The same 营业员 rule applies: the result is empty unless @filter_depot equals that
            // user's own Depot_Id.
            if (p.UserType == EnumUserType.营业员)
                s.AppendLine("and a.depot_id='" + (p.Depot_Id + "").Replace("'", "''") + "'");
            else s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            s.AppendLine(@"    and a.sure_date between @filter_begdate and @filter_enddate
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
inner join u_outindentset b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // The batch refers to six parameter names: @filter_depot, @filter_style,
            // @filter_color, @filter_size, @filter_begdate and @filter_enddate.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }
        /// <summary>
        /// 按零售商款式颜色款式尺码数汇总（批发明细）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryOutindentMerchantClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Groups by merchant rather than by a single location. Every permitted location whose
            // merchant_id matches is taken in.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);//添加权限
            // b_clothing and b_depot are left-joined here, but the WHERE tests on b.style_id,
            // b.color_id, b.size_id and c.merchant_id reject rows where either join found nothing,
            // so only records with both matches remain. Inside the CTE the alias c names b_depot;
            // the outer c is b_style.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a
    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id
    LEFT JOIN b_depot c (NOLOCK) ON a.depot_id=c.id
	where a.formtype = 10 AND c.merchant_id=@filter_merchant AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size");
            // The user-type split still applies on top of the merchant test, so a 营业员 sees only
            // their own location's records, and only when that location's merchant_id equals
            // @filter_merchant.
            if (p.UserType == EnumUserType.营业员)
                s.AppendLine("and a.depot_id='" + (p.Depot_Id + "").Replace("'", "''") + "'");
            else s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            s.AppendLine(@"    and a.sure_date between @filter_begdate and @filter_enddate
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
inner join u_outindentset b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // @filter_merchant takes the place of @filter_depot among the names the batch refers
            // to.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }
        /// <summary>
        /// 按省份款式颜色款式尺码数汇总（省份批发明细）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryOutindentProvinceClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Groups by province: every permitted location whose st_province matches is taken in.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);//添加权限
            // Same shape as the merchant method, with c.st_province=@filter_province in place of
            // the merchant test; a location whose st_province is null never matches, since an
            // equality with null is not true.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
	FROM view_stock_records a
    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id
    LEFT JOIN b_depot c (NOLOCK) ON a.depot_id=c.id
    where a.formtype = 10 AND c.st_province=@filter_province  AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size");
            // For a non-营业员 user only the province's locations that are listed in #dpt count, so
            // two users asking for the same province can get different rows.
            if (p.UserType == EnumUserType.营业员)
                s.AppendLine("and a.depot_id='" + (p.Depot_Id + "").Replace("'", "''") + "'");
            else s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            s.AppendLine(@"    and a.sure_date between @filter_begdate and @filter_enddate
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
inner join u_outindentset b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // @filter_province takes the place of @filter_merchant among the names the batch
            // refers to.
            s.Execute(where);
            // As in every method here, the caller receives a FROM clause over s.TableName aliased
            // tb, with the same column list as the other seven methods.
            return "FROM " + s.TableName + " as tb";
        }
    }
}
