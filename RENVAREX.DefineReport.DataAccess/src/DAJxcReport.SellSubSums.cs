/*
 * Builds and runs one SQL statement per method. Each statement copies sales-shipment stock records
 * into a result table, and the method returns a FROM clause that names that table. Every method
 * follows the same order: create a SqlBuilderEntity on the given DbReport, register permission
 * scopes from the CloudParamEntity, and append a CTE named sub. The CTE selects formtype 5
 * records, narrows them by depot, merchant, style, color or size parameters and by a sure_date
 * range, and then joins to bill, style, depot, size, color and brand tables with SELECT INTO
 * @@temptable. Execute is called with the where object before the fragment is returned. The
 * methods differ only in the filters inside sub, in whether the depot condition is branched on
 * user type, and in which permission calls they make.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcReport
    {
        /// <summary>
        /// 官方查询，销售发货流水帐
        /// (3级商、配送员) -> setDepot(发货地)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        public string querySellSubDepotSum(DbReport db, object where, CloudParamEntity p)
        {
            // A new builder is created on each call, so nothing is shared between the methods or
            // between calls, and each report run gets its own statement and TableName.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //款式权限
            sql.AddPowerStyle(p);
            // The CTE reads #sty, which this text does not create, so it must exist by the time
            // Execute runs. Records are kept only for formtype 5, for the chosen depot and for a
            // sure_date inside the BETWEEN range, which includes both ends. The inner joins below
            // drop any record whose bill, style, receiving or shipping depot, size, color or brand
            // row is missing, while the left join to view_formtype only leaves formname null.
            // Amounts are nums times price: 3 pieces at s_price 80 give spsums 240. The final
            // WHERE removes rows whose quantity is null or 0 but keeps negative ones.
            sql.AppendLine
                (@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 5 and a.clothing_id=b.id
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
    b.getsure_name as sure_name,--登帐人
    b.getsure_date as sure_date,--登帐日期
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

            // Runs the whole appended statement with the where object, so @filter_depot,
            // @filter_begdate and @filter_enddate, referenced above, must be resolvable at this
            // point.
            sql.Execute(where);
            // Returns only a FROM clause aliased tb, so the code using it supplies its own SELECT
            // list and refers to columns such as tb.spsums or tb.size_order.
            return "FROM " + sql.TableName + " as tb";
        }

        /// <summary>
        /// 官方查询，销售发货流水帐
        /// (2级商) -> merchant(供应商) - depot(供货地)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        public string querySellSubMerchantSum(DbReport db, object where, CloudParamEntity p)
        {
            // Follows the same builder order as the depot variant, but registers both style and
            // depot scopes before the text, because this CTE reads both #sty and #dpt.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //款式权限
            sql.AddPowerStyle(p);
            //仓库权限
            sql.AddPowerDepot(p);
            // The extra b_depot join inside sub, alias c, is local to the CTE and unrelated to the
            // outer c on b_style. It lets records be picked by the merchant that owns their stock
            // depot, through @filter_merchant, rather than by a single depot id. A record must
            // pass both permission tables, with its style in #sty and its depot in #dpt, so a
            // merchant's depot outside #dpt contributes no rows.
            sql.AppendLine
                (@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK),dbo.b_depot c (nolock)
    where a.formtype = 5 and a.clothing_id=b.id and a.depot_id=c.id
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
    b.getsure_name as sure_name,--登帐人
    b.getsure_date as sure_date,--登帐日期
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

            // Executes with the where object, which must resolve @filter_merchant along with the
            // two date bounds.
            sql.Execute(where);
            // Returns the same fragment shape as every other method, so results from any variant
            // can be read the same way.
            return "FROM " + sql.TableName + " as tb";
        }

        /// <summary>
        /// 官方查询，销售发货流水帐
        /// (1级商) -> depot（仓库）->style(款式)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        public string querySellSubStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // No style-permission call here; the style is fixed by @filter_style inside the CTE
            // instead of through #sty.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //仓库权限
            sql.AddPowerDepot(p);
            // Appends only the opening of the CTE. The depot condition follows and the rest of the
            // statement comes after it, so the three AppendLine calls must stay in this order to
            // form valid SQL.
            sql.AppendLine
                (@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 5 and a.clothing_id=b.id");
            // Client users are tied to the single depot carried in p.Depot_Id, and all other users
            // are limited to the depots held in #dpt.
            if (p.UserType == EnumUserType.Client)
            {
                // Writes the depot id into the SQL as a quoted literal after doubling each single
                // quote, so ab'c becomes 'ab''c' and the value cannot end the literal early.
                sql.AppendLine(string.Format("and a.depot_id='{0}'", Convert.ToString((object)p.Depot_Id).Replace("'", "''")));
            }
            else
            {
                // For non-client users #dpt must already exist when the statement runs;
                // AddPowerDepot is called at the top of the method, before Execute.
                sql.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // Closes the CTE with the style and date filters and appends the same joined SELECT
            // INTO as the other variants, so the output columns match across all methods.
            sql.AppendLine(@"and b.style_id=@filter_style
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
    b.getsure_name as sure_name,--登帐人
    b.getsure_date as sure_date,--登帐日期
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

            // Executes with the where object, which has to resolve @filter_style and the date
            // bounds.
            sql.Execute(where);
            // Returns the FROM fragment over the table filled by the statement just executed.
            return "FROM " + sql.TableName + " as tb";
        }

        /// <summary>
        /// 官方查询，销售发货流水帐（含明细）
        /// (1级商) -> depot（仓库）->style(款式) -> color(颜色)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        public string querySellSubStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // Starts a fresh builder. The structure mirrors querySellSubStyleSum with one extra
            // filter on color.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            //仓库权限
            sql.AddPowerDepot(p);
            // Uses the same CTE head as the style variant, and the depot condition is appended
            // between this text and the remainder.
            sql.AppendLine
                (@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 5 and a.clothing_id=b.id");
            // Splits on user type the same way as the style variant: one fixed depot for clients,
            // the #dpt scope for everyone else.
            if (p.UserType == EnumUserType.Client)
            {
                // Builds the same quote-doubled literal as above, so a client sees only records
                // from its own depot.
                sql.AppendLine(string.Format("and a.depot_id='{0}'", Convert.ToString((object)p.Depot_Id).Replace("'", "''")));
            }
            else
            {
                // Restricts non-client users to depots listed in #dpt.
                sql.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // Adds @filter_color to the style filter, so only records whose clothing row carries
            // both that style and that color are kept; the statement after the CTE is identical to
            // the other variants.
            sql.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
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
    b.getsure_name as sure_name,--登帐人
    b.getsure_date as sure_date,--登帐日期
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

            // Executes with the where object, which must now also resolve @filter_color.
            sql.Execute(where);
            // Returns a fragment with the same shape as the other variants.
            return "FROM " + sql.TableName + " as tb";
        }

        /// <summary>
        /// 官方查询，销售发货流水帐（支持尺码组）
        /// (1级商) -> depot（仓库）->style(款式) -> color(颜色) -> clothing(尺码组)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        public string querySellSubClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Starts a fresh builder. This variant narrows one step further than the color
            // variant, adding a size filter.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            //仓库权限
            sql.AddPowerDepot(p);
            // Appends the CTE head, which is completed after the depot condition below.
            sql.AppendLine
                (@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 5 and a.clothing_id=b.id");
            // Fixes client users to p.Depot_Id again and limits all others to #dpt.
            if (p.UserType == EnumUserType.Client)
            {
                // Uses the quote-doubled depot literal, as in the other client branches.
                sql.AppendLine(string.Format("and a.depot_id='{0}'", Convert.ToString((object)p.Depot_Id).Replace("'", "''")));
            }
            else
            {
                // Applies the non-client depot scope, which needs #dpt to be present at execution.
                sql.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // Narrows to one style, one color and one size id at once, so only records whose
            // clothing row matches all three are kept within the date range.
            sql.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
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
    b.getsure_name as sure_name,--登帐人
    b.getsure_date as sure_date,--登帐日期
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

            // Executes with the where object, which must resolve @filter_size in addition to
            // style, color and dates.
            sql.Execute(where);
            // Returns the FROM fragment over this call's result table.
            return "FROM " + sql.TableName + " as tb";
        }

        /// <summary>
        /// 官方查询，销售发货流水帐
        /// setDepot(发货地)->depot（仓库）->style(款式) 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        public string querySellSubDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // Registers the depot scope first. In this CTE text, however, depot rows are chosen by
            // the @filter_depot parameter rather than through #dpt.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //仓库权限
            sql.AddPowerDepot(p);
            // Builds a single statement with no branching on user type. Depot and style come from
            // @filter_depot and @filter_style, and the same date range and final joins apply as in
            // the other methods.
            sql.AppendLine
                (@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 5 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style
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
    b.getsure_name as sure_name,--登帐人
    b.getsure_date as sure_date,--登帐日期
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

            // Executes with the where object, which must resolve @filter_depot, @filter_style and
            // the date bounds.
            sql.Execute(where);
            // Returns the same FROM fragment shape, aliased tb.
            return "FROM " + sql.TableName + " as tb";
        }

        /// <summary>
        /// 官方查询，销售发货流水帐
        /// setDepot(发货地)->depot（仓库）->style(款式) -> color(颜色)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        public string querySellSubDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // Starts a fresh builder for the depot, style and color case.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            //仓库权限
            sql.AddPowerDepot(p);
            // Adds @filter_color to the depot and style filters of the previous method; everything
            // after the CTE is unchanged, so the columns and join rules are the same.
            sql.AppendLine
                (@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 5 and a.clothing_id=b.id  AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color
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
    b.getsure_name as sure_name,--登帐人
    b.getsure_date as sure_date,--登帐日期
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

            // Executes with the where object, which must resolve @filter_color as well as depot,
            // style and dates.
            sql.Execute(where);
            // Returns the FROM fragment aliased tb.
            return "FROM " + sql.TableName + " as tb";
        }

        /// <summary>
        /// 官方查询，销售发货流水帐
        /// setDepot(发货地)->depot（仓库）->style(款式) -> color(颜色) -> clothing(尺码组)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        public string querySellSubDepotClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Starts a fresh builder for the narrowest depot variant, which adds size.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            //仓库权限
            sql.AddPowerDepot(p);
            // Filters by depot, style, color and size parameters together; the joins and the
            // removal of null or zero quantities match every other method.
            sql.AppendLine
                (@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 5 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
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
    b.getsure_name as sure_name,--登帐人
    b.getsure_date as sure_date,--登帐日期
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

            // Executes with the where object, which must resolve all four filter parameters plus
            // both date bounds.
            sql.Execute(where);
            // Returns a FROM fragment with the same shape as every other method, so callers can
            // swap variants without changing their SELECT list.
            return "FROM " + sql.TableName + " as tb";
        }
    }
}
