/*
 * Builds the detail rows behind several sales and order summary reports, each method filling a
 * result table with one row per stock line and returning a FROM fragment over it. Every method
 * follows the same path: create a SqlBuilderEntity on the given DbReport, run permission setup
 * (AddPowerDepot, AddPowerStyle or AddDptUserDepot), append a CTE named sub that picks
 * view_stock_records lines by formtype, date range and the report's own filters, then append a
 * SELECT ... INTO that joins the bill header, style, depots, size, color and brand. Sell reports
 * use formtype 5 with u_sell bills, order reports formtype 11 with u_outindent bills. The setup
 * calls come first in each method, ahead of SQL text whose CTE reads #dpt or #sty. Execute(where)
 * runs the text, and the method returns "FROM " + sql.TableName + " as tb", with the same output
 * columns in all eight methods.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcReport
    {
        #region 进销存类报表

        /// <summary>
        /// 分商铺款式颜色尺码统计(销货) 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string querySellSubMerchantClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Each call works on its own builder bound to db. The permission call comes before any
            // SQL text, and the CTE further down filters depots through #dpt.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //---新增品牌访问权限 start---
            sql.AddPowerDepot(p);
            //---新增品牌访问权限 end---
            sql.AppendLine("WITH sub as ");
            // The CTE narrows view_stock_records to formtype 5 lines for one merchant, style,
            // color and size inside the date range. The outer SELECT then adds the descriptive
            // columns for each line.
            sql.AppendLine("(");
            sql.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            sql.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            sql.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            sql.AppendLine("    FROM view_stock_records a");
            // The WHERE below tests b.style_id, b.color_id, b.size_id and c.merchant_id. A line
            // with no matching b_clothing or b_depot row has NULL there and drops out, so these
            // LEFT JOINs keep only matched lines.
            sql.AppendLine("    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id");
            sql.AppendLine("    LEFT JOIN b_depot c (NOLOCK) ON a.depot_id=c.id");
            // The merchant is found through the depot of the stock line (c.merchant_id), not
            // through the bill header. A NULL in any of the four @filter parameters makes its
            // equality unknown, and the CTE then returns no rows.
            sql.AppendLine("    where a.formtype = 5 AND c.merchant_id=@filter_merchant AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size");
            // A stock line whose depot_id is not listed in #dpt is excluded, even when it matches
            // every other filter.
            sql.AppendLine("    and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            // BETWEEN includes both ends. If sure_date carries a time of day and @filter_enddate
            // is midnight, later lines on the end date fall outside the range.
            sql.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            sql.AppendLine(") ");
            // The outer query reads sub as a, so nums and the prices come from the stock line.
            // Here b names the u_sell bill and c names b_style, which are different tables from
            // the b and c used inside the CTE.
            sql.AppendLine("SELECT e.formname,--业务类别");
            sql.AppendLine("    b.code,--编号");
            sql.AppendLine("    b.selltype,--单据类型");
            sql.AppendLine("    d1.depotid setdepotid,--发货地编号");
            sql.AppendLine("    d1.s_name as setdepot_name,--发货地名称");
            sql.AppendLine("    d.depotid,--收货地编号");
            sql.AppendLine("    d.s_name as depot_name,--收货地名称");
            sql.AppendLine("    c.styleid,--款式编号");
            sql.AppendLine("    c.s_name as style_name,--款式名称");
            sql.AppendLine("    g.colorname as color_name,--颜色");
            sql.AppendLine("    g.colorid , --颜色编号");
            sql.AppendLine("    f.sizeid,--款式尺码");
            sql.AppendLine("    a.nums,--数量");
            sql.AppendLine("    a.j_price,--原价");
            // Amounts are recomputed per line. nums 3 at j_price 120.00 gives jpsums 360.00. A
            // negative quantity such as -2 at 50.00 gives -100.00, and the final filter keeps it.
            sql.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
            sql.AppendLine("    a.x_price,--现价");
            sql.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
            sql.AppendLine("    a.discount,--折扣");
            sql.AppendLine("    a.s_price,--结算价");
            sql.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
            // u_sell supplies the posting person and date from its getsure columns. They are
            // renamed sure_name and sure_date so the sell and order reports expose the same column
            // names.
            sql.AppendLine("    b.getsure_name as sure_name,--登帐人");
            sql.AppendLine("    b.getsure_date as sure_date,--登帐日期");
            sql.AppendLine("    b.comment,--单据备注");
            sql.AppendLine("    f.showorder as size_order,");
            sql.AppendLine("    h.[name] AS brand_name ,");
            sql.AppendLine("    c.[st_year] ,");
            sql.AppendLine("    c.[st_month] ,");
            sql.AppendLine("    c.[st_dl] ,");
            sql.AppendLine("    c.[st_xl] ,");
            sql.AppendLine("    c.[st_cloth] ,");
            sql.AppendLine("    c.[st_xz] ,");
            sql.AppendLine("    c.[st_type] ,");
            sql.AppendLine("    c.[st_sex] ,");
            sql.AppendLine("    c.[st_pitch] ,");
            sql.AppendLine("    c.[st_patern] ,");
            sql.AppendLine("    c.[st_bd] ,");
            sql.AppendLine("    c.[st_selltype] ,");
            sql.AppendLine("    c.[st_form] ,");
            sql.AppendLine("    c.[st_stylist] ,");
            sql.AppendLine("    c.[st_price] ,");
            sql.AppendLine("    c.[unit],");
            sql.AppendLine("    c.[comment] AS style_comment");
            // SELECT INTO takes its columns from this list, so the filled table's schema is
            // exactly these aliases. Queries against tb depend on names such as jpsums, size_order
            // and style_comment staying unchanged.
            sql.AppendLine("INTO @@temptable");
            sql.AppendLine("FROM sub a");
            // Inner joins drop a line when its bill, style, either depot, size, color or brand row
            // is missing. Only view_formtype is a left join, so formname is NULL when no form type
            // matches.
            sql.AppendLine("inner join u_sell b (NOLOCK) on a.bill_id=b.id");
            sql.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            sql.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            sql.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            // d1 joins on the bill's setdepot_id and d on its depot_id. Both ids must resolve to
            // b_depot rows for the line to survive.
            sql.AppendLine("inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id ");
            sql.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            sql.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            sql.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            // Keeps lines whose quantity is non-zero, with NULL treated as zero. Null and zero
            // quantities are dropped, while negative ones stay.
            sql.AppendLine("where isnull(nums,0)!=0");
            // The text names parameters such as @filter_merchant, @filter_style and
            // @filter_begdate. They must be resolvable when Execute runs, and where is the only
            // value handed to it.
            sql.Execute(where);
            // The caller receives only a FROM fragment over the filled table, aliased tb, and
            // supplies its own select list, grouping and order.
            return "FROM " + sql.TableName + " as tb";
        }
        
        /// <summary>
        /// 分省份款式颜色尺码统计(销货)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string querySellSubProvinceClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // AddPowerDepot builds #dpt, which the CTE below uses to limit this province report
            // to the depots the user may see.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //---新增品牌访问权限 start---
            sql.AddPowerDepot(p);
            //---新增品牌访问权限 end---
            sql.AppendLine("WITH sub as ");
            // Same CTE shape as querySellSubMerchantClothingSum, except each stock line's depot is
            // matched on its st_province column instead of merchant_id.
            sql.AppendLine("(");
            sql.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            sql.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            sql.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            sql.AppendLine("    FROM view_stock_records a");
            sql.AppendLine("    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id");
            sql.AppendLine("    LEFT JOIN b_depot c (NOLOCK) ON a.depot_id=c.id");
            // Filters on c.st_province plus style, color and size. As in the merchant report,
            // testing b and c columns in WHERE drops lines without a clothing or depot row, and a
            // NULL parameter matches nothing.
            sql.AppendLine("    where a.formtype = 5 AND c.st_province=@filter_province and a.clothing_id=b.id AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size");
            sql.AppendLine("    and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            sql.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            sql.AppendLine(") ");
            // From here the column list is identical to the merchant report, so both produce
            // tables with the same shape.
            sql.AppendLine("SELECT e.formname,--业务类别");
            sql.AppendLine("    b.code,--编号");
            sql.AppendLine("    b.selltype,--单据类型");
            sql.AppendLine("    d1.depotid setdepotid,--发货地编号");
            sql.AppendLine("    d1.s_name as setdepot_name,--发货地名称");
            sql.AppendLine("    d.depotid,--收货地编号");
            sql.AppendLine("    d.s_name as depot_name,--收货地名称");
            sql.AppendLine("    c.styleid,--款式编号");
            sql.AppendLine("    c.s_name as style_name,--款式名称");
            sql.AppendLine("    g.colorname as color_name,--颜色");
            sql.AppendLine("    g.colorid , --颜色编号");
            sql.AppendLine("    f.sizeid,--款式尺码");
            sql.AppendLine("    a.nums,--数量");
            sql.AppendLine("    a.j_price,--原价");
            sql.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
            sql.AppendLine("    a.x_price,--现价");
            sql.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
            sql.AppendLine("    a.discount,--折扣");
            sql.AppendLine("    a.s_price,--结算价");
            sql.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
            sql.AppendLine("    b.getsure_name as sure_name,--登帐人");
            sql.AppendLine("    b.getsure_date as sure_date,--登帐日期");
            sql.AppendLine("    b.comment,--单据备注");
            sql.AppendLine("    f.showorder as size_order,");
            sql.AppendLine("    h.[name] AS brand_name ,");
            sql.AppendLine("    c.[st_year] ,");
            sql.AppendLine("    c.[st_month] ,");
            sql.AppendLine("    c.[st_dl] ,");
            sql.AppendLine("    c.[st_xl] ,");
            sql.AppendLine("    c.[st_cloth] ,");
            sql.AppendLine("    c.[st_xz] ,");
            sql.AppendLine("    c.[st_type] ,");
            sql.AppendLine("    c.[st_sex] ,");
            sql.AppendLine("    c.[st_pitch] ,");
            sql.AppendLine("    c.[st_patern] ,");
            sql.AppendLine("    c.[st_bd] ,");
            sql.AppendLine("    c.[st_selltype] ,");
            sql.AppendLine("    c.[st_form] ,");
            sql.AppendLine("    c.[st_stylist] ,");
            sql.AppendLine("    c.[st_price] ,");
            sql.AppendLine("    c.[unit],");
            sql.AppendLine("    c.[comment] AS style_comment");
            sql.AppendLine("INTO @@temptable");
            sql.AppendLine("FROM sub a");
            // The joins and output are the same as in querySellSubMerchantClothingSum; only the
            // CTE filter differs. A change to the output shape has to be repeated in every method
            // of this file separately.
            sql.AppendLine("inner join u_sell b (NOLOCK) on a.bill_id=b.id");
            sql.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            sql.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            sql.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            sql.AppendLine("inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id ");
            sql.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            sql.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            sql.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            // Non-zero quantities only, with NULL counted as zero, as in the other reports.
            sql.AppendLine("where isnull(nums,0)!=0");
            // Runs the assembled text with where. The return below has the same form as the
            // merchant report, so callers can handle both alike.
            sql.Execute(where);
            return "FROM " + sql.TableName + " as tb";
        }
        
        /// <summary>
        /// 分店季统计(销货)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string querySellSubDepotSeasonSum(DbReport db, object where, CloudParamEntity p)
        {
            // This report limits by style rather than depot. AddPowerStyle is the only setup call,
            // the CTE reads #sty, and the depot comes from @filter_depot alone.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //---新增品牌访问权限 start---
            sql.AddPowerStyle(p);
            //---新增品牌访问权限 end---
            sql.AppendLine("with sub as ");
            // The CTE picks formtype 5 lines for one depot whose style has the requested st_month
            // value, within the date range.
            sql.AppendLine("(");
            sql.AppendLine("    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            sql.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            sql.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            // Comma-listed tables with their join tests in WHERE act as inner joins, so a stock
            // line needs matching b_clothing and b_style rows. b_style appears here only so
            // st_month can be tested.
            sql.AppendLine("    from view_stock_records a,b_clothing b (NOLOCK),b_style c(NOLOCK)");
            sql.AppendLine("    where a.formtype = 5 and a.clothing_id=b.id and b.style_id=c.id");
            // Lines whose style is not listed in #sty are left out.
            sql.AppendLine("    and exists(select 1 from #sty t1 where b.style_id=t1.id)");
            // The two C# strings are concatenated into "and a.depot_id=@filter_depot  and
            // c.st_month=@filter_season", with a double space that SQL ignores. The style's
            // st_month column is compared to the @filter_season parameter as it stands.
            sql.AppendLine("    and a.depot_id=@filter_depot " + " and c.st_month=@filter_season");
            sql.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            sql.AppendLine(") ");
            // The output columns and joins from here on are the same as in the province and
            // merchant sell reports, only written in lower case.
            sql.AppendLine("select e.formname,--业务类别");
            sql.AppendLine("    b.code,--编号");
            sql.AppendLine("    b.selltype,--单据类型");
            sql.AppendLine("    d1.depotid setdepotid,--发货地编号");
            sql.AppendLine("    d1.s_name as setdepot_name,--发货地名称");
            sql.AppendLine("    d.depotid,--收货地编号");
            sql.AppendLine("    d.s_name as depot_name,--收货地名称");
            sql.AppendLine("    c.styleid,--款式编号");
            sql.AppendLine("    c.s_name as style_name,--款式名称");
            sql.AppendLine("    g.colorname as color_name,--颜色");
            sql.AppendLine("    g.colorid , --颜色编号");
            sql.AppendLine("    f.sizeid,--款式尺码");
            sql.AppendLine("    a.nums,--数量");
            sql.AppendLine("    a.j_price,--原价");
            sql.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
            sql.AppendLine("    a.x_price,--现价");
            sql.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
            sql.AppendLine("    a.discount,--折扣");
            sql.AppendLine("    a.s_price,--结算价");
            sql.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
            sql.AppendLine("    b.getsure_name as sure_name,--登帐人");
            sql.AppendLine("    b.getsure_date as sure_date,--登帐日期");
            sql.AppendLine("    b.comment,--单据备注");
            sql.AppendLine("    f.showorder as size_order,");
            sql.AppendLine("    h.[name] AS brand_name ,");
            sql.AppendLine("    c.[st_year] ,");
            sql.AppendLine("    c.[st_month] ,");
            sql.AppendLine("    c.[st_dl] ,");
            sql.AppendLine("    c.[st_xl] ,");
            sql.AppendLine("    c.[st_cloth] ,");
            sql.AppendLine("    c.[st_xz] ,");
            sql.AppendLine("    c.[st_type] ,");
            sql.AppendLine("    c.[st_sex] ,");
            sql.AppendLine("    c.[st_pitch] ,");
            sql.AppendLine("    c.[st_patern] ,");
            sql.AppendLine("    c.[st_bd] ,");
            sql.AppendLine("    c.[st_selltype] ,");
            sql.AppendLine("    c.[st_form] ,");
            sql.AppendLine("    c.[st_stylist] ,");
            sql.AppendLine("    c.[st_price] ,");
            sql.AppendLine("    c.[unit],");
            sql.AppendLine("    c.[comment] AS style_comment");
            sql.AppendLine("into @@temptable");
            sql.AppendLine("from sub a");
            sql.AppendLine("inner join u_sell b (NOLOCK) on a.bill_id=b.id");
            sql.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            sql.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            sql.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            sql.AppendLine("inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id ");
            sql.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            sql.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            sql.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            // Drops lines whose quantity is zero or NULL.
            sql.AppendLine("where isnull(nums,0)!=0");
            sql.Execute(where);
            // Returns a lower-case "from" fragment. SQL keywords are case-insensitive, so callers
            // get the same shape as from the other reports.
            return "from " + sql.TableName + " as tb";
        }

        /// <summary>
        /// 分店年统计（销货）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string querySellSubDepotYearSum(DbReport db, object where, CloudParamEntity p)
        {
            // Both restrictions apply here: style through #sty and depot through #dpt, with the
            // style setup run first.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //---新增品牌访问权限 start---
            sql.AddPowerStyle(p);
            //---新增品牌访问权限 end---
            // The year summary counts only the depots in #dpt, filled the same way, so the detail
            // keeps to the same depots.
            if (p.UserType == EnumUserType.DepotLogin)
            {
                // Users of type DepotLogin take AddDptUserDepot, and every other user type takes
                // AddPowerDepot. The CTE reads #dpt on both paths, so whichever call runs has to
                // leave that table available.
                sql.AddDptUserDepot(p);
            }
            else
            {
                sql.AddPowerDepot(p);
            }
            // The CTE picks formtype 5 lines across all depots in #dpt, for styles with the
            // requested st_dl and st_year, inside the date range.
            sql.AppendLine("with sub as ");
            sql.AppendLine("(");
            sql.AppendLine("    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            sql.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            sql.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            sql.AppendLine("    from view_stock_records a,b_clothing b (NOLOCK),b_style c(NOLOCK)");
            sql.AppendLine("    where a.formtype = 5 and a.clothing_id=b.id and b.style_id=c.id");
            sql.AppendLine("    and exists(select 1 from #sty t1 where b.style_id=t1.id)");
            // No single depot is given here, unlike querySellSubDepotSeasonSum, so lines from
            // every depot in #dpt count.
            sql.AppendLine("    and exists(select 1 from #dpt t2 where a.depot_id=t2.id)");
            // st_dl and st_year are unqualified and resolve to b_style columns only while no other
            // table in this CTE has a column with the same name. These parameters lack the filter_
            // prefix, so the caller must supply @st_dl and @st_year under exactly these names.
            sql.AppendLine("    and st_dl=@st_dl " + " and st_year=@st_year");
            sql.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            sql.AppendLine(") ");
            // The outer query has the same columns and joins as the other sell reports, reading
            // bills from u_sell.
            sql.AppendLine("select e.formname,--业务类别");
            sql.AppendLine("    b.code,--编号");
            sql.AppendLine("    b.selltype,--单据类型");
            sql.AppendLine("    d1.depotid setdepotid,--发货地编号");
            sql.AppendLine("    d1.s_name as setdepot_name,--发货地名称");
            sql.AppendLine("    d.depotid,--收货地编号");
            sql.AppendLine("    d.s_name as depot_name,--收货地名称");
            sql.AppendLine("    c.styleid,--款式编号");
            sql.AppendLine("    c.s_name as style_name,--款式名称");
            sql.AppendLine("    g.colorname as color_name,--颜色");
            sql.AppendLine("    g.colorid , --颜色编号");
            sql.AppendLine("    f.sizeid,--款式尺码");
            sql.AppendLine("    a.nums,--数量");
            sql.AppendLine("    a.j_price,--原价");
            sql.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
            sql.AppendLine("    a.x_price,--现价");
            sql.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
            sql.AppendLine("    a.discount,--折扣");
            sql.AppendLine("    a.s_price,--结算价");
            sql.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
            sql.AppendLine("    b.getsure_name as sure_name,--登帐人");
            sql.AppendLine("    b.getsure_date as sure_date,--登帐日期");
            sql.AppendLine("    b.comment,--单据备注");
            sql.AppendLine("    f.showorder as size_order,");
            sql.AppendLine("    h.[name] AS brand_name ,");
            sql.AppendLine("    c.[st_year] ,");
            sql.AppendLine("    c.[st_month] ,");
            sql.AppendLine("    c.[st_dl] ,");
            sql.AppendLine("    c.[st_xl] ,");
            sql.AppendLine("    c.[st_cloth] ,");
            sql.AppendLine("    c.[st_xz] ,");
            sql.AppendLine("    c.[st_type] ,");
            sql.AppendLine("    c.[st_sex] ,");
            sql.AppendLine("    c.[st_pitch] ,");
            sql.AppendLine("    c.[st_patern] ,");
            sql.AppendLine("    c.[st_bd] ,");
            sql.AppendLine("    c.[st_selltype] ,");
            sql.AppendLine("    c.[st_form] ,");
            sql.AppendLine("    c.[st_stylist] ,");
            sql.AppendLine("    c.[st_price] ,");
            sql.AppendLine("    c.[unit],");
            sql.AppendLine("    c.[comment] AS style_comment");
            sql.AppendLine("into @@temptable");
            sql.AppendLine("from sub a");
            sql.AppendLine("inner join u_sell b (NOLOCK) on a.bill_id=b.id");
            sql.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            sql.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            sql.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            sql.AppendLine("inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id ");
            sql.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            sql.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            sql.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            // Lines with zero or NULL quantity are excluded here as well.
            sql.AppendLine("where isnull(nums,0)!=0");
            // Runs the text with where. The returned fragment reads from sql.TableName, aliased
            // tb.
            sql.Execute(where);
            return "from " + sql.TableName + " as tb";
        }
        
        /// <summary>
        /// 分店统计（订货）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryOutindentSubDepotSum(DbReport db, object where, CloudParamEntity p)
        {
            // An order report: formtype 11 lines with bills from u_outindent. Only the style
            // permission is prepared before the SQL text.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //---新增品牌访问权限 start---
            sql.AddPowerStyle(p);
            //---新增品牌访问权限 end---
            sql.AppendLine("with sub as ");
            // The CTE picks formtype 11 lines for one depot, limited to styles in #sty and to the
            // date range.
            sql.AppendLine("(");
            sql.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            sql.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            sql.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            // b_style is not part of this CTE. The style limit comes only from matching b.style_id
            // against #sty.
            sql.AppendLine("    FROM view_stock_records a,b_clothing b (NOLOCK)");
            sql.AppendLine("    where a.formtype = 11 and a.clothing_id=b.id");
            sql.AppendLine("    and exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)");
            // The depot is fixed by @filter_depot alone; no #dpt test is applied here, unlike
            // queryOutindentSubMerchantSum.
            sql.AppendLine("    and a.depot_id=@filter_depot");
            sql.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            sql.AppendLine(") ");
            sql.AppendLine("SELECT e.formname,--业务类别");
            sql.AppendLine("    b.code,--编号");
            sql.AppendLine("    b.selltype,--单据类型");
            sql.AppendLine("    d1.depotid setdepotid,--发货地编号");
            sql.AppendLine("    d1.s_name as setdepot_name,--发货地名称");
            sql.AppendLine("    d.depotid,--收货地编号");
            sql.AppendLine("    d.s_name as depot_name,--收货地名称");
            sql.AppendLine("    c.styleid,--款式编号");
            sql.AppendLine("    c.s_name as style_name,--款式名称");
            sql.AppendLine("    g.colorname as color_name,--颜色");
            sql.AppendLine("    g.colorid , --颜色编号");
            sql.AppendLine("    f.sizeid,--款式尺码");
            sql.AppendLine("    a.nums,--数量");
            sql.AppendLine("    a.j_price,--原价");
            sql.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
            sql.AppendLine("    a.x_price,--现价");
            sql.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
            sql.AppendLine("    a.discount,--折扣");
            sql.AppendLine("    a.s_price,--结算价");
            sql.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
            // u_outindent exposes sure_name and sure_date directly, unlike u_sell's getsure
            // columns. The output names match in both cases.
            sql.AppendLine("    b.sure_name,--登帐人");
            sql.AppendLine("    b.sure_date,--登帐日期");
            sql.AppendLine("    b.comment,--单据备注");
            sql.AppendLine("    f.showorder as size_order,");
            sql.AppendLine("    h.[name] AS brand_name ,");
            sql.AppendLine("    c.[st_year] ,");
            sql.AppendLine("    c.[st_month] ,");
            sql.AppendLine("    c.[st_dl] ,");
            sql.AppendLine("    c.[st_xl] ,");
            sql.AppendLine("    c.[st_cloth] ,");
            sql.AppendLine("    c.[st_xz] ,");
            sql.AppendLine("    c.[st_type] ,");
            sql.AppendLine("    c.[st_sex] ,");
            sql.AppendLine("    c.[st_pitch] ,");
            sql.AppendLine("    c.[st_patern] ,");
            sql.AppendLine("    c.[st_bd] ,");
            sql.AppendLine("    c.[st_selltype] ,");
            sql.AppendLine("    c.[st_form] ,");
            sql.AppendLine("    c.[st_stylist] ,");
            sql.AppendLine("    c.[st_price] ,");
            sql.AppendLine("    c.[unit],");
            sql.AppendLine("    c.[comment] AS style_comment");
            sql.AppendLine("INTO @@temptable");
            sql.AppendLine("FROM sub a");
            // The bill join goes to u_outindent instead of u_sell, so a line whose bill_id has no
            // u_outindent row is dropped. The other joins are the same as in the sell reports.
            sql.AppendLine("inner join u_outindent b (NOLOCK) on a.bill_id=b.id");
            sql.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            sql.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            sql.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            sql.AppendLine("inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id ");
            sql.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            sql.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            sql.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            // Only non-zero quantities are kept, with NULL treated as zero.
            sql.AppendLine("where isnull(nums,0)!=0");
            // Executes with where, which must be able to supply @filter_depot and the date range
            // parameters.
            sql.Execute(where);
            // Returns the same FROM fragment form as every other method here.
            return "FROM " + sql.TableName + " as tb";
        }

        /// <summary>
        /// 分商铺统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryOutindentSubMerchantSum(DbReport db, object where, CloudParamEntity p)
        {
            // Both style and depot permission are prepared, in that order, before any SQL text.
            // The CTE then reads #sty and #dpt.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //---新增品牌访问权限 start---
            sql.AddPowerStyle(p);
            // The CTE reads #dpt at its second exists test, so this call has to stay ahead of the
            // appended SQL.
            sql.AddPowerDepot(p);
            //---新增品牌访问权限 end---
            sql.AppendLine("with sub as ");
            // The CTE picks formtype 11 lines for one merchant's depots, limited to both
            // permission tables and to the date range.
            sql.AppendLine("(");
            sql.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            sql.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            sql.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            // Inside this CTE c is b_depot, read for merchant_id. In the outer query c is b_style
            // again.
            sql.AppendLine("    FROM view_stock_records a,b_clothing b (NOLOCK),dbo.b_depot c (nolock)");
            sql.AppendLine("    where a.formtype = 11 and a.clothing_id=b.id AND a.depot_id=c.id");
            sql.AppendLine("    and exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)");
            sql.AppendLine("    and exists(SELECT 1 FROM #dpt t2 where a.depot_id=t2.id)");
            // The merchant is found through the stock line's depot, as in
            // querySellSubMerchantClothingSum. A line must also pass both the #sty and #dpt
            // checks.
            sql.AppendLine("    and c.merchant_id=@filter_merchant");
            sql.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            sql.AppendLine(") ");
            sql.AppendLine("SELECT e.formname,--业务类别");
            sql.AppendLine("    b.code,--编号");
            sql.AppendLine("    b.selltype,--单据类型");
            sql.AppendLine("    d1.depotid setdepotid,--发货地编号");
            sql.AppendLine("    d1.s_name as setdepot_name,--发货地名称");
            sql.AppendLine("    d.depotid,--收货地编号");
            sql.AppendLine("    d.s_name as depot_name,--收货地名称");
            sql.AppendLine("    c.styleid,--款式编号");
            sql.AppendLine("    c.s_name as style_name,--款式名称");
            sql.AppendLine("    g.colorname as color_name,--颜色");
            sql.AppendLine("    g.colorid , --颜色编号");
            sql.AppendLine("    f.sizeid,--款式尺码");
            sql.AppendLine("    a.nums,--数量");
            sql.AppendLine("    a.j_price,--原价");
            sql.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
            sql.AppendLine("    a.x_price,--现价");
            sql.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
            sql.AppendLine("    a.discount,--折扣");
            sql.AppendLine("    a.s_price,--结算价");
            sql.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
            sql.AppendLine("    b.sure_name,--登帐人");
            sql.AppendLine("    b.sure_date,--登帐日期");
            sql.AppendLine("    b.comment,--单据备注");
            sql.AppendLine("    f.showorder as size_order,");
            sql.AppendLine("    h.[name] AS brand_name ,");
            sql.AppendLine("    c.[st_year] ,");
            sql.AppendLine("    c.[st_month] ,");
            sql.AppendLine("    c.[st_dl] ,");
            sql.AppendLine("    c.[st_xl] ,");
            sql.AppendLine("    c.[st_cloth] ,");
            sql.AppendLine("    c.[st_xz] ,");
            sql.AppendLine("    c.[st_type] ,");
            sql.AppendLine("    c.[st_sex] ,");
            sql.AppendLine("    c.[st_pitch] ,");
            sql.AppendLine("    c.[st_patern] ,");
            sql.AppendLine("    c.[st_bd] ,");
            sql.AppendLine("    c.[st_selltype] ,");
            sql.AppendLine("    c.[st_form] ,");
            sql.AppendLine("    c.[st_stylist] ,");
            sql.AppendLine("    c.[st_price] ,");
            sql.AppendLine("    c.[unit],");
            sql.AppendLine("    c.[comment] AS style_comment");
            sql.AppendLine("INTO @@temptable");
            sql.AppendLine("FROM sub a");
            // Bills come from u_outindent. From here the output is the same as in
            // queryOutindentSubDepotSum.
            sql.AppendLine("inner join u_outindent b (NOLOCK) on a.bill_id=b.id");
            sql.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            sql.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            sql.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            sql.AppendLine("inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id ");
            sql.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            sql.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            sql.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            sql.AppendLine("where isnull(nums,0)!=0");
            // Runs the text with where, which must be able to supply @filter_merchant and the
            // dates.
            sql.Execute(where);
            return "FROM " + sql.TableName + " as tb";
        }

        /// <summary>
        /// 订货款式颜色尺码统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryOutindentSubStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // Each call builds on a fresh builder bound to db.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // AddPowerDepot runs for every user type, but only the else branch below reads #dpt.
            sql.AddPowerDepot(p);
            // The CTE picks formtype 11 lines for one style and color, limited by depot according
            // to the user type, within the date range.
            sql.AppendLine("with sub as ");
            sql.AppendLine("(");
            sql.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            sql.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            sql.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            sql.AppendLine("    FROM view_stock_records a,b_clothing b (NOLOCK)");
            sql.AppendLine("    where a.formtype = 11 and a.clothing_id=b.id");
            // Users of type 分店用户 are limited to their own depot by a literal compared in SQL. All
            // other users are limited through #dpt.
            if (p.UserType == EnumUserType.分店用户)
            {
                // "" + p.Depot_Id turns null into an empty string, giving a.depot_id=''. Single
                // quotes are doubled, so a value ab'c becomes 'ab''c'. The line continues the
                // CTE's WHERE with "and", and the missing indent does not matter to SQL.
                sql.AppendLine(string.Format("and a.depot_id='{0}'", ("" + p.Depot_Id).Replace("'", "''")));
            }
            else//一般总部用户
            {
                // Lines whose depot is not in #dpt are dropped for these users.
                sql.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // Style and color must both match, while size is not filtered, so every size of that
            // color is listed. This line is appended after either branch, so it applies to all
            // users.
            sql.AppendLine("and b.style_id=@filter_style and b.color_id=@filter_color");
            sql.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            sql.AppendLine(") ");
            sql.AppendLine("SELECT e.formname,--业务类别");
            sql.AppendLine("    b.code,--编号");
            sql.AppendLine("    b.selltype,--单据类型");
            sql.AppendLine("    d1.depotid setdepotid,--发货地编号");
            sql.AppendLine("    d1.s_name as setdepot_name,--发货地名称");
            sql.AppendLine("    d.depotid,--收货地编号");
            sql.AppendLine("    d.s_name as depot_name,--收货地名称");
            sql.AppendLine("    c.styleid,--款式编号");
            sql.AppendLine("    c.s_name as style_name,--款式名称");
            sql.AppendLine("    g.colorname as color_name,--颜色");
            sql.AppendLine("    g.colorid , --颜色编号");
            sql.AppendLine("    f.sizeid,--款式尺码");
            sql.AppendLine("    a.nums,--数量");
            sql.AppendLine("    a.j_price,--原价");
            sql.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
            sql.AppendLine("    a.x_price,--现价");
            sql.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
            sql.AppendLine("    a.discount,--折扣");
            sql.AppendLine("    a.s_price,--结算价");
            sql.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
            // Posting person and date come straight from u_outindent, keeping the column names
            // used by the sell reports.
            sql.AppendLine("    b.sure_name,--登帐人");
            sql.AppendLine("    b.sure_date,--登帐日期");
            sql.AppendLine("    b.comment,--单据备注");
            sql.AppendLine("    f.showorder as size_order,");
            sql.AppendLine("    h.[name] AS brand_name ,");
            sql.AppendLine("    c.[st_year] ,");
            sql.AppendLine("    c.[st_month] ,");
            sql.AppendLine("    c.[st_dl] ,");
            sql.AppendLine("    c.[st_xl] ,");
            sql.AppendLine("    c.[st_cloth] ,");
            sql.AppendLine("    c.[st_xz] ,");
            sql.AppendLine("    c.[st_type] ,");
            sql.AppendLine("    c.[st_sex] ,");
            sql.AppendLine("    c.[st_pitch] ,");
            sql.AppendLine("    c.[st_patern] ,");
            sql.AppendLine("    c.[st_bd] ,");
            sql.AppendLine("    c.[st_selltype] ,");
            sql.AppendLine("    c.[st_form] ,");
            sql.AppendLine("    c.[st_stylist] ,");
            sql.AppendLine("    c.[st_price] ,");
            sql.AppendLine("    c.[unit],");
            sql.AppendLine("    c.[comment] AS style_comment");
            sql.AppendLine("INTO @@temptable");
            sql.AppendLine("FROM sub a");
            // Inner joins here drop a line when its bill, style, depot, size, color or brand row
            // is missing.
            sql.AppendLine("inner join u_outindent b (NOLOCK) on a.bill_id=b.id");
            sql.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            sql.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            sql.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            sql.AppendLine("inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id ");
            sql.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            sql.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            sql.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            // Zero and NULL quantities are excluded from the filled table.
            sql.AppendLine("where isnull(nums,0)!=0");
            // Executes with where, which must be able to supply @filter_style, @filter_color and
            // the date range.
            sql.Execute(where);
            // Returns the FROM fragment over the filled table, aliased tb, as every method here
            // does.
            return "FROM " + sql.TableName + " as tb";
        }

        /// <summary>
        /// 订货款式统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="where"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string queryOutindentSubStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // Same structure as queryOutindentSubStyleColorSum, with the color filter left out.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Runs for every user type, though #dpt is read only on the head-office branch below.
            sql.AddPowerDepot(p);
            // The CTE picks formtype 11 lines for one style, limited by depot according to the
            // user type, within the date range.
            sql.AppendLine("with sub as ");
            sql.AppendLine("(");
            sql.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            sql.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            sql.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            sql.AppendLine("    FROM view_stock_records a,b_clothing b (NOLOCK)");
            sql.AppendLine("    where a.formtype = 11 and a.clothing_id=b.id");
            // Same user-type split as queryOutindentSubStyleColorSum: 分店用户 gets a literal depot
            // test, and every other type gets the #dpt check.
            if (p.UserType == EnumUserType.分店用户)
            {
                // A null Depot_Id becomes '' and embedded quotes are doubled before the value is
                // placed inside single quotes.
                sql.AppendLine(string.Format("and a.depot_id='{0}'", ("" + p.Depot_Id).Replace("'", "''")));
            }
            else//一般总部用户
            {
                // Only depots listed in #dpt are kept on this path.
                sql.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // Only the style is fixed, so every color and size of it appears. The trailing space
            // before the line break is harmless.
            sql.AppendLine("and b.style_id=@filter_style ");
            sql.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            sql.AppendLine(") ");
            sql.AppendLine("SELECT e.formname,--业务类别");
            sql.AppendLine("    b.code,--编号");
            sql.AppendLine("    b.selltype,--单据类型");
            sql.AppendLine("    d1.depotid setdepotid,--发货地编号");
            sql.AppendLine("    d1.s_name as setdepot_name,--发货地名称");
            sql.AppendLine("    d.depotid,--收货地编号");
            sql.AppendLine("    d.s_name as depot_name,--收货地名称");
            sql.AppendLine("    c.styleid,--款式编号");
            sql.AppendLine("    c.s_name as style_name,--款式名称");
            sql.AppendLine("    g.colorname as color_name,--颜色");
            sql.AppendLine("    g.colorid , --颜色编号");
            sql.AppendLine("    f.sizeid,--款式尺码");
            sql.AppendLine("    a.nums,--数量");
            sql.AppendLine("    a.j_price,--原价");
            sql.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
            sql.AppendLine("    a.x_price,--现价");
            sql.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
            sql.AppendLine("    a.discount,--折扣");
            sql.AppendLine("    a.s_price,--结算价");
            sql.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
            sql.AppendLine("    b.sure_name,--登帐人");
            sql.AppendLine("    b.sure_date,--登帐日期");
            sql.AppendLine("    b.comment,--单据备注");
            sql.AppendLine("    f.showorder as size_order,");
            sql.AppendLine("    h.[name] AS brand_name ,");
            sql.AppendLine("    c.[st_year] ,");
            sql.AppendLine("    c.[st_month] ,");
            sql.AppendLine("    c.[st_dl] ,");
            sql.AppendLine("    c.[st_xl] ,");
            sql.AppendLine("    c.[st_cloth] ,");
            sql.AppendLine("    c.[st_xz] ,");
            sql.AppendLine("    c.[st_type] ,");
            sql.AppendLine("    c.[st_sex] ,");
            sql.AppendLine("    c.[st_pitch] ,");
            sql.AppendLine("    c.[st_patern] ,");
            sql.AppendLine("    c.[st_bd] ,");
            sql.AppendLine("    c.[st_selltype] ,");
            sql.AppendLine("    c.[st_form] ,");
            sql.AppendLine("    c.[st_stylist] ,");
            sql.AppendLine("    c.[st_price] ,");
            sql.AppendLine("    c.[unit],");
            sql.AppendLine("    c.[comment] AS style_comment");
            sql.AppendLine("INTO @@temptable");
            sql.AppendLine("FROM sub a");
            // Bills come from u_outindent. The rest of the join list matches the other order
            // reports.
            sql.AppendLine("inner join u_outindent b (NOLOCK) on a.bill_id=b.id");
            sql.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            sql.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            sql.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            sql.AppendLine("inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id ");
            sql.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            sql.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            sql.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            // Lines with zero or NULL quantity are excluded.
            sql.AppendLine("where isnull(nums,0)!=0");
            // Executes with where, which must be able to supply @filter_style and the date range.
            sql.Execute(where);
            // Returns "FROM " + sql.TableName + " as tb" for the caller to query.
            return "FROM " + sql.TableName + " as tb";
        }
        #endregion
    }
}
