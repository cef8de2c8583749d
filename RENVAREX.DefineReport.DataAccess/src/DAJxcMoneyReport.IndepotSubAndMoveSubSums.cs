/*
 * Builds the detail rows behind cells of a money-based stock report. It covers received-goods
 * records (formtype 1, joined to u_indepot bills) narrowed by style, color, size and optionally
 * depot, and transfer records taken from u_move (formtype 7) and u_msell (formtype 9) bills. Every
 * method runs the same sequence: create a SqlBuilderEntity on the given DbReport, call
 * AddPowerDepot or AddPowerStyle, append SQL text, call Execute with the caller's where object,
 * and return a "from <s.TableName> as tb" fragment. Store users are narrowed to their own depot
 * id, others through a #dpt table, and the depot-level variants use @filter_depot instead.
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 金额进销存报表
    /// </summary>
    public partial class DAJxcMoneyReport
    {
        #region 1.入库类
        /// <summary>
        /// 【1.1.1.】入库-款式
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        public string queryIndepotSubStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // Each call builds its own SqlBuilderEntity, so the SQL text appended here is not
            // mixed with that of any other report request.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // AddPowerDepot is called before any SQL is appended. The non-store branch below reads
            // depot ids from #dpt, so that table must exist in the session when the query runs.
            s.AddPowerDepot(p);
            // The sub CTE pairs each stock record with its b_clothing row to get style, color and
            // size ids, and keeps only formtype 1. Its WHERE clause is left open so that the depot
            // condition appended next can continue it with "and".
            s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 1 AND a.clothing_id=b.id");
            // Store users are limited to the single depot on their parameters; every other user
            // type is limited to the depot ids listed in #dpt.
            if (p.UserType == EnumUserType.店铺)
            {
                // The id is inlined as a literal, so single quotes are doubled to keep it inside
                // the quotes: A'1 becomes 'A''1'. Concatenating with "" turns a null Depot_Id into
                // an empty string instead of throwing.
                s.AppendLine(string.Format("and a.depot_id='{0}'", (p.Depot_Id + "").Replace("'", "''")));
            }
            else
            {
                // EXISTS is a semi-join: a record is kept when its depot id is found in #dpt. A
                // record is never repeated, even if #dpt holds the same id twice.
                s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Closes the CTE with the style and inclusive date-range filters, then attaches the
            // bill, style, depot, supplier, size, color and brand details. The three amounts are
            // quantity times price, so nums 3 at s_price 80 gives spsums 240. The inner joins drop
            // any record whose bill, supplier, size, color or brand row is missing. The left join
            // keeps rows with a null formname, and the last filter removes rows whose quantity is
            // zero or null. The receiving depot shown comes from the bill's depot_id, while the
            // depot filter above checks the stock record's depot_id.
            s.AppendLine(@"AND b.style_id=@filter_style
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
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
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // The SQL refers to @filter_style, @filter_begdate and @filter_enddate, so these must
            // have values when it runs. The caller's where object is the only extra input passed
            // along here.
            s.Execute(where);
            // TableName is read after Execute. The alias tb gives the caller a fixed name to
            // select the collected rows from.
            return "from " + s.TableName + " as tb";
        }


        /// <summary>
        /// 【1.1.2.】入库-款式-颜色
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        public string queryIndepotSubStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // Same sequence as queryIndepotSubStyleSum; only the filters appended at the end
            // differ.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 1 AND a.clothing_id=b.id");
            // The depot restriction follows the same two cases, either the store's own depot or
            // the ids in #dpt.
            if (p.UserType == EnumUserType.店铺)
            {
                s.AppendLine(string.Format("and a.depot_id='{0}'", (p.Depot_Id + "").Replace("'", "''")));
            }
            else
            {
                s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Adds @filter_color to the style filter, so only one color of the style is listed.
            // The select list matches the other received-goods methods, so a column change made
            // here should be repeated in all six to keep the report's columns the same.
            s.AppendLine(@"AND b.style_id=@filter_style AND b.color_id=@filter_color
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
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
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Needs @filter_color in addition to the style and date parameters.
            s.Execute(where);
            return "from " + s.TableName + " as tb";
        }



        /// <summary>
        /// 【1.1.3.】入库-款式-颜色-尺码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        public string queryIndepotSubClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Narrowest of the store-or-#dpt variants: style, color and size are all fixed.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 1 AND a.clothing_id=b.id");
            // The same depot choice is appended here, between the open WHERE clause and the item
            // filters.
            if (p.UserType == EnumUserType.店铺)
            {
                s.AppendLine(string.Format("and a.depot_id='{0}'", (p.Depot_Id + "").Replace("'", "''")));
            }
            else
            {
                s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // With style, color and size ids all fixed, the rows are the received records of one
            // style-color-size combination within the date range. They are joined and filtered
            // exactly as in the two methods above.
            s.AppendLine(@"AND b.style_id=@filter_style AND b.color_id=@filter_color AND b.size_id=@filter_size
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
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
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Needs @filter_size as well as the color, style and date parameters.
            s.Execute(where);
            return "from " + s.TableName + " as tb";
        }



        /// <summary>
        /// 【1.1.4.】入库-仓库-款式
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        public string queryIndepotSubDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // The depot-level variants use this same builder setup, but their SQL has no user-type
            // branch.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            // The depot comes from @filter_depot inside the CTE instead of from the user's store
            // or #dpt. The filter is on the stock record's depot, while the depot name shown is
            // taken from the bill through u_indepot.
            s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 1 AND a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style AND a.sure_date between @filter_begdate AND @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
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
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Requires @filter_depot in addition to the style and date parameters.
            s.Execute(where);
            return "from " + s.TableName + " as tb";
        }


        /// <summary>
        /// 【1.1.5.】入库-仓库-款式-颜色
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        public string queryIndepotSubDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // Same setup as queryIndepotSubDepotStyleSum, adding one more filter level.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            // Fixes depot, style and color, so each row is a received record of one color of the
            // style at that depot.
            s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 1 AND a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style AND b.color_id=@filter_color
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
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
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Requires @filter_depot, @filter_style, @filter_color and both date bounds.
            s.Execute(where);
            return "from " + s.TableName + " as tb";
        }


        /// <summary>
        ///  【1.1.6.】入库-仓库-款式-颜色-尺码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        public string queryIndepotSubDepotClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Finest depot-level variant: depot, style, color and size are all fixed.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            // With every key fixed, the rows are the individual received records of one item at
            // one depot, still dropped when their quantity is zero or null.
            s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 1 AND a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style AND b.color_id=@filter_color AND b.size_id=@filter_size
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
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
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Requires all five filter parameters plus the two date bounds.
            s.Execute(where);
            return "from " + s.TableName + " as tb";
        }

        #endregion
        #region 2.门店调拨类
        /// <summary>
        /// 【2.1.2.】门店调拨-调出-仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public string queryMoveSubDepotSum(DbReport db, object where, CloudParamEntity p)
        {
            // The transfer methods build a two-statement batch instead of a single SELECT INTO.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // AddPowerStyle is used here because the CTEs restrict styles through #sty rather than
            // depots through #dpt. #sty must therefore exist in the session at execution.
            s.AddPowerStyle(p);
            // sub takes formtype 7 records tied to u_move bills, and sub2 takes formtype 9 records
            // tied to u_msell bills, both filtered by #sty, @filter_depot and date range. UNION
            // ALL keeps every row of both, including duplicates. SELECT * needs the two column
            // lists to match in count and order, so a column added to one CTE must be added to the
            // other at the same position. depot_id in #table4 is the bill's depot, shown as the
            // receiver, and setdepot_id is the sender. The inner join on d1 drops rows without a
            // matching sending depot.
            s.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id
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
    where a.formtype = 9 and a.clothing_id=b.id and a.bill_id=c.id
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
            // The first statement creates #table4 with SELECT INTO, which fails if a table of that
            // name already exists in the session.
            s.Execute(where);

            // The fragment points at the final result table, not at #table4.
            return "from " + s.TableName + " as tb";
        }
        /// <summary>
        /// 【2.1.3.】门店调拨-调出-款式
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public string queryMoveSubStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // Same two-CTE shape as queryMoveSubDepotSum, but it restricts by depot and fixes a
            // style instead of restricting styles and fixing a depot.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // AddPowerDepot is used because the branches below may read #dpt.
            s.AddPowerDepot(p);
            // sub is left open after the join conditions, so the depot condition must be appended
            // before its style and date filters.
            s.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment
    from view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 7 and a.clothing_id=b.id and a.bill_id=c.id");
            // Each CTE has its own WHERE clause, so the depot condition is appended twice, once
            // for sub and again for sub2. Removing either copy would leave that source
            // unrestricted by depot.
            if (p.UserType == EnumUserType.店铺)
            {
                s.AppendLine(string.Format("and a.depot_id='{0}'", (p.Depot_Id + "").Replace("'", "''")));
            }
            else
            {
                s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Closes sub and opens sub2, whose WHERE clause is again left open for the second
            // depot condition.
            s.AppendLine(@"and b.style_id=@filter_style 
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
            // Second copy of the depot condition, applied to the u_msell records in sub2.
            if (p.UserType == EnumUserType.店铺)
            {
                s.AppendLine(string.Format("and a.depot_id='{0}'", (p.Depot_Id + "").Replace("'", "''")));
            }
            else
            {
                s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Closes sub2 with the same style and date filters. The union into #table4 and the
            // final join then run as in queryMoveSubDepotSum, so the column-order rule for the two
            // CTEs applies here too.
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
            // Needs @filter_style and both date bounds. #table4 is created here as well, so it
            // must not already exist in the session.
            s.Execute(where);

            // The caller reads the transfer rows through alias tb, just as for the received-goods
            // methods.
            return "from " + s.TableName + " as tb";
        }


        #endregion
    }
}
