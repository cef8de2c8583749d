/*
 * Builds SQL Server report batches that copy stock-record detail rows into a report temp table,
 * then hands back a FROM clause over that table. Each public method creates a SqlBuilderEntity,
 * calls one AddPower method on it, appends a batch and runs it with Execute(where). It then
 * returns "from <TableName> as tb" for the caller to query. The five inventory methods read only
 * form type 13 rows joined to u_inventory and differ only in which @filter_ parameters narrow
 * them. The two transit methods stage rows in per-user #main/#temp tables, gathering form types 4,
 * 6, 8 and 10 from four bill tables before the final select.
 */
using System;
using System.Linq;
using System.Text;

using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcMoneyReport
    {
        /// <summary>
        /// Turns any value into text for a single-quoted SQL literal by doubling each single quote,
        /// so O'Neil becomes O''Neil. Used where a depot id is spliced into the batch text between
        /// quotes.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Keeps only letters, digits and underscores from the value's text, so the result can be
        /// appended directly to a temp table name. For example "ab-12 x" becomes "ab12x".
        /// char.IsLetterOrDigit also accepts non-ASCII letters, so those pass through unchanged.
        /// </summary>
        private static string SafeName(object value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in Convert.ToString(value))
            {
                if (char.IsLetterOrDigit(c) || c == '_')
                    sb.Append(c);
            }
            // A null value converts to an empty string through Convert.ToString, so the result is
            // empty and the table names below become plain #main and #temp.
            return sb.ToString();
        }

        #region 进销存明细中款式颜色合计的临时表
        /// <summary>
        /// 进销存明细中款式颜色合计的临时表
        /// </summary>
        public string queryInventorySubStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {

            // One builder per call holds the batch text, and its TableName is what the method
            // returns after Execute.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // Called before any text is appended. In the 发货员 branch below the batch reads #dpt,
            // and nothing appended here creates that table, so it has to exist when the batch
            // runs.
            s.AddPowerDepot(p);

            // The CTE picks the raw detail lines first. The outer select then only has to join
            // lookup tables onto this reduced set.
            s.AppendLine("with sub as ");
            s.AppendLine("(");
            s.AppendLine("    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            // Old-style comma join; the a.clothing_id=b.id condition in the WHERE clause makes it
            // behave as an inner join to b_clothing, which supplies style, color and size ids.
            s.AppendLine("    from view_stock_records a,b_clothing b (NOLOCK)");
            // Only form type 13 rows are taken, and they are later matched against u_inventory by
            // bill_id.
            s.AppendLine("    where a.formtype = 13 and a.clothing_id=b.id");
            // A 发货员 user is limited to the single depot on the parameter object, quoted through
            // SqlText. Every other user type is limited to the depots listed in #dpt.
            if (p.UserType == EnumUserType.发货员)
                s.AppendLine(string.Format( "and a.depot_id='{0}'", SqlText(p.Depot_Id)));
            else
                s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            // Narrows to one style and one color. Size is left open, so every size of that
            // style/color pair comes back as separate rows.
            s.AppendLine("and b.style_id=@filter_style and b.color_id=@filter_color");
            // BETWEEN includes both ends, so records posted exactly on the begin or end date are
            // counted.
            s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            s.AppendLine(") ");
            // Each row keeps its own bill, depot and size, with no grouping. Sums are left to
            // whatever the caller builds on top of the returned FROM clause.
            s.AppendLine("select e.formname,--业务类别");
            s.AppendLine("    b.code,--编号");
            s.AppendLine("    b.selltype,--单据类型");
            s.AppendLine("    d.depotid,--收货地编号");
            s.AppendLine("    d.s_name as depot_name,--收货地名称");
            s.AppendLine("    c.styleid,--款式编号");
            s.AppendLine("    c.s_name as style_name,--款式名称");
            s.AppendLine("    g.colorname as color_name,--颜色");
            s.AppendLine("    f.sizeid,--款式尺码");
            s.AppendLine("    a.nums,--数量");
            s.AppendLine("    a.j_price,--原价");
            // Line amounts are quantity times unit price, computed per row. For example nums 3 and
            // j_price 120.5 give jpsums 361.5. A negative quantity gives a negative amount.
            s.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
            s.AppendLine("    a.x_price,--现价");
            s.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
            s.AppendLine("    a.discount,--折扣");
            s.AppendLine("    a.s_price,--结算价");
            s.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
            s.AppendLine("    b.sure_name,--登帐人");
            s.AppendLine("    b.sure_date,--登帐日期");
            s.AppendLine("    b.comment,--单据备注");
            s.AppendLine("    f.showorder as size_order,");//尺码排序
            s.AppendLine("    h.[name] AS brand_name ,");//商品品牌
            s.AppendLine("    c.[st_year] ,");//年份
            s.AppendLine("    c.[st_month] ,");//月份
            s.AppendLine("    c.[st_dl] ,");//大类
            s.AppendLine("    c.[st_xl] ,");
            s.AppendLine("    c.[st_cloth] ,");
            s.AppendLine("    c.[st_xz] ,");
            s.AppendLine("    c.[st_type] ,");
            s.AppendLine("    c.[st_sex] ,");
            s.AppendLine("    c.[st_pitch] ,");
            s.AppendLine("    c.[st_patern] ,");
            s.AppendLine("    c.[st_bd] ,");
            s.AppendLine("    c.[st_selltype] ,");
            s.AppendLine("    c.[st_form] ,");
            s.AppendLine("    c.[st_stylist] ,");
            s.AppendLine("    c.[st_price] ,");
            s.AppendLine("    c.[unit],");
            s.AppendLine("    c.[comment] AS style_comment");
            // The detail rows are selected into the @@temptable placeholder rather than returned
            // directly.
            s.AppendLine("into @@temptable");
            s.AppendLine("from sub a");
            // Inner joins drop any detail line whose bill, style, depot, size or color id has no
            // matching row in its lookup table.
            s.AppendLine("inner join u_inventory b (NOLOCK) on a.bill_id=b.id");
            s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            // The depot shown is the one on the inventory bill (b.depot_id), not the depot_id from
            // the stock record used in the permission filter above.
            s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            // Left join, so a form type missing from view_formtype still yields the row, with
            // formname NULL.
            s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            // Inner join on brand, so a style whose brand_id has no b_looksub row is left out of
            // the report entirely.
            s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            // ISNULL makes a NULL quantity count as 0, so rows with NULL or zero quantity are
            // dropped while negative quantities are kept.
            s.AppendLine("where isnull(nums,0)!=0");
            // The caller's where object is passed along with the batch; the @filter_ parameters in
            // the text are not set anywhere in this method.
            s.Execute( where);

            // The returned fragment aliases the table as tb, so callers must refer to its columns
            // through tb.
            return "from "+s.TableName+" as tb";

        }
        #endregion

        #region 进销存明细中按款式汇总
        /// <summary>
        /// 进销存明细中按款式汇总
        /// </summary>
        public string queryInventorySubStyleNumSum(DbReport db, object where, CloudParamEntity p)
        {

            // Same batch as the style/color version, except the size filter below, so results come
            // down to one style, color and size.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            s.AddPowerDepot(p);



            s.AppendLine("with sub as ");
            s.AppendLine("(");
            s.AppendLine("    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            s.AppendLine("    from view_stock_records a,b_clothing b (NOLOCK)");
            s.AppendLine("    where a.formtype = 13 and a.clothing_id=b.id");
            // Same permission split as the style/color version: the user's own depot for 发货员,
            // otherwise the #dpt list.
            if (p.UserType == EnumUserType.发货员)
                s.AppendLine(string.Format("and a.depot_id='{0}'", SqlText(p.Depot_Id)));
            else
                s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            // Adding @filter_size means each row has the same style, color and size, differing
            // only by bill and depot.
            s.AppendLine("and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size");
            s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            s.AppendLine(") ");
            s.AppendLine("select e.formname,--业务类别");
            s.AppendLine("    b.code,--编号");
            s.AppendLine("    b.selltype,--单据类型");
            s.AppendLine("    d.depotid,--收货地编号");
            s.AppendLine("    d.s_name as depot_name,--收货地名称");
            s.AppendLine("    c.styleid,--款式编号");
            s.AppendLine("    c.s_name as style_name,--款式名称");
            s.AppendLine("    g.colorname as color_name,--颜色");
            s.AppendLine("    f.sizeid,--款式尺码");
            s.AppendLine("    a.nums,--数量");
            s.AppendLine("    a.j_price,--原价");
            s.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
            s.AppendLine("    a.x_price,--现价");
            s.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
            s.AppendLine("    a.discount,--折扣");
            s.AppendLine("    a.s_price,--结算价");
            s.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
            s.AppendLine("    b.sure_name,--登帐人");
            s.AppendLine("    b.sure_date,--登帐日期");
            s.AppendLine("    b.comment,--单据备注");
            s.AppendLine("    f.showorder as size_order,");//尺码排序
            s.AppendLine("    h.[name] AS brand_name ,");//商品品牌
            s.AppendLine("    c.[st_year] ,");//年份
            s.AppendLine("    c.[st_month] ,");//月份
            s.AppendLine("    c.[st_dl] ,");//大类
            s.AppendLine("    c.[st_xl] ,");
            s.AppendLine("    c.[st_cloth] ,");
            s.AppendLine("    c.[st_xz] ,");
            s.AppendLine("    c.[st_type] ,");
            s.AppendLine("    c.[st_sex] ,");
            s.AppendLine("    c.[st_pitch] ,");
            s.AppendLine("    c.[st_patern] ,");
            s.AppendLine("    c.[st_bd] ,");
            s.AppendLine("    c.[st_selltype] ,");
            s.AppendLine("    c.[st_form] ,");
            s.AppendLine("    c.[st_stylist] ,");
            s.AppendLine("    c.[st_price] ,");
            s.AppendLine("    c.[unit],");
            s.AppendLine("    c.[comment] AS style_comment");
            s.AppendLine("into @@temptable");
            s.AppendLine("from sub a");
            s.AppendLine("inner join u_inventory b (NOLOCK) on a.bill_id=b.id");
            s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            s.AppendLine("where isnull(nums,0)!=0");
            // Runs with the caller's where object, exactly as the style/color version does.
            s.Execute(where);

            return "from " + s.TableName + " as tb";

        }
        #endregion

        #region 按仓库款式汇总表
        /// <summary>
        /// 按仓库款式汇总表
        /// </summary>
        public string queryInventorySubDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {

            // Unlike the two methods above, the depot comes from @filter_depot rather than from
            // the user's permissions. No #dpt or 发货员 check appears in this batch text.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            s.AddPowerDepot(p);


            s.AppendLine("with sub as ");
            s.AppendLine("(");
            s.AppendLine("    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            s.AppendLine("    from view_stock_records a,b_clothing b (NOLOCK)");
            // The depot and style are both fixed, so the rows span every color and size of that
            // style at that depot.
            s.AppendLine("    where a.formtype = 13 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style ");
            s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            s.AppendLine(") ");
            s.AppendLine("select e.formname,--业务类别");
            s.AppendLine("    b.code,--编号");
            s.AppendLine("    b.selltype,--单据类型");
            s.AppendLine("    d.depotid,--收货地编号");
            s.AppendLine("    d.s_name as depot_name,--收货地名称");
            s.AppendLine("    c.styleid,--款式编号");
            s.AppendLine("    c.s_name as style_name,--款式名称");
            s.AppendLine("    g.colorname as color_name,--颜色");
            s.AppendLine("    f.sizeid,--款式尺码");
            s.AppendLine("    a.nums,--数量");
            s.AppendLine("    a.j_price,--原价");
            s.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
            s.AppendLine("    a.x_price,--现价");
            s.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
            s.AppendLine("    a.discount,--折扣");
            s.AppendLine("    a.s_price,--结算价");
            s.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
            s.AppendLine("    b.sure_name,--登帐人");
            s.AppendLine("    b.sure_date,--登帐日期");
            s.AppendLine("    b.comment,--单据备注");
            s.AppendLine("    f.showorder as size_order,");//尺码排序
            s.AppendLine("    h.[name] AS brand_name ,");//商品品牌
            s.AppendLine("    c.[st_year] ,");//年份
            s.AppendLine("    c.[st_month] ,");//月份
            s.AppendLine("    c.[st_dl] ,");//大类
            s.AppendLine("    c.[st_xl] ,");
            s.AppendLine("    c.[st_cloth] ,");
            s.AppendLine("    c.[st_xz] ,");
            s.AppendLine("    c.[st_type] ,");
            s.AppendLine("    c.[st_sex] ,");
            s.AppendLine("    c.[st_pitch] ,");
            s.AppendLine("    c.[st_patern] ,");
            s.AppendLine("    c.[st_bd] ,");
            s.AppendLine("    c.[st_selltype] ,");
            s.AppendLine("    c.[st_form] ,");
            s.AppendLine("    c.[st_stylist] ,");
            s.AppendLine("    c.[st_price] ,");
            s.AppendLine("    c.[unit],");
            s.AppendLine("    c.[comment] AS style_comment");
            s.AppendLine("into @@temptable");
            s.AppendLine("from sub a");
            s.AppendLine("inner join u_inventory b (NOLOCK) on a.bill_id=b.id");
            s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            s.AppendLine("where isnull(nums,0)!=0");
            // The depot filter here is on the stock record's depot_id, while the depot_name column
            // comes from the inventory bill's depot_id.
            s.Execute(where);

            return "from " + s.TableName + " as tb";

        }
        #endregion

        #region 按仓库款式颜色汇总表
        /// <summary>
        /// 按仓库款式颜色汇总表
        /// </summary>
        public string queryInventorySubDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {

            // Same as the depot/style version, with a color filter added to the CTE.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            s.AddPowerDepot(p);


            s.AppendLine("with sub as ");
            s.AppendLine("(");
            s.AppendLine("    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            s.AppendLine("    from view_stock_records a,b_clothing b (NOLOCK)");
            // Depot, style and color are all fixed, so the rows differ only by size and bill.
            s.AppendLine("    where a.formtype = 13 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color");
            s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            s.AppendLine(") ");
            s.AppendLine("select e.formname,--业务类别");
            s.AppendLine("    b.code,--编号");
            s.AppendLine("    b.selltype,--单据类型");
            s.AppendLine("    d.depotid,--收货地编号");
            s.AppendLine("    d.s_name as depot_name,--收货地名称");
            s.AppendLine("    c.styleid,--款式编号");
            s.AppendLine("    c.s_name as style_name,--款式名称");
            s.AppendLine("    g.colorname as color_name,--颜色");
            s.AppendLine("    f.sizeid,--款式尺码");
            s.AppendLine("    a.nums,--数量");
            s.AppendLine("    a.j_price,--原价");
            s.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
            s.AppendLine("    a.x_price,--现价");
            s.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
            s.AppendLine("    a.discount,--折扣");
            s.AppendLine("    a.s_price,--结算价");
            s.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
            s.AppendLine("    b.sure_name,--登帐人");
            s.AppendLine("    b.sure_date,--登帐日期");
            s.AppendLine("    b.comment,--单据备注");
            s.AppendLine("    f.showorder as size_order,");//尺码排序
            s.AppendLine("    h.[name] AS brand_name ,");//商品品牌
            s.AppendLine("    c.[st_year] ,");//年份
            s.AppendLine("    c.[st_month] ,");//月份
            s.AppendLine("    c.[st_dl] ,");//大类
            s.AppendLine("    c.[st_xl] ,");
            s.AppendLine("    c.[st_cloth] ,");
            s.AppendLine("    c.[st_xz] ,");
            s.AppendLine("    c.[st_type] ,");
            s.AppendLine("    c.[st_sex] ,");
            s.AppendLine("    c.[st_pitch] ,");
            s.AppendLine("    c.[st_patern] ,");
            s.AppendLine("    c.[st_bd] ,");
            s.AppendLine("    c.[st_selltype] ,");
            s.AppendLine("    c.[st_form] ,");
            s.AppendLine("    c.[st_stylist] ,");
            s.AppendLine("    c.[st_price] ,");
            s.AppendLine("    c.[unit],");
            s.AppendLine("    c.[comment] AS style_comment");
            s.AppendLine("into @@temptable");
            s.AppendLine("from sub a");
            s.AppendLine("inner join u_inventory b (NOLOCK) on a.bill_id=b.id");
            s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            s.AppendLine("where isnull(nums,0)!=0");
            s.Execute(where);

            return "from " + s.TableName + " as tb";

        }
        #endregion

        #region 按仓库款式颜色尺码汇总表
        /// <summary>
        /// 按仓库款式颜色尺码汇总表
        /// </summary>
        public string queryInventorySubDepotStyleNumSum(DbReport db, object where, CloudParamEntity p)
        {

            // Most specific inventory variant: depot, style, color and size are all fixed by
            // parameters.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            s.AddPowerDepot(p);


            s.AppendLine("with sub as ");
            s.AppendLine("(");
            s.AppendLine("    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            s.AppendLine("    from view_stock_records a,b_clothing b (NOLOCK)");
            // With all four ids fixed, each row differs only by bill, quantity, prices and posting
            // data.
            s.AppendLine("    where a.formtype = 13 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size");
            s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            s.AppendLine(") ");
            s.AppendLine("select e.formname,--业务类别");
            s.AppendLine("    b.code,--编号");
            s.AppendLine("    b.selltype,--单据类型");
            s.AppendLine("    d.depotid,--收货地编号");
            s.AppendLine("    d.s_name as depot_name,--收货地名称");
            s.AppendLine("    c.styleid,--款式编号");
            s.AppendLine("    c.s_name as style_name,--款式名称");
            s.AppendLine("    g.colorname as color_name,--颜色");
            s.AppendLine("    f.sizeid,--款式尺码");
            s.AppendLine("    a.nums,--数量");
            s.AppendLine("    a.j_price,--原价");
            s.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
            s.AppendLine("    a.x_price,--现价");
            s.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
            s.AppendLine("    a.discount,--折扣");
            s.AppendLine("    a.s_price,--结算价");
            s.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
            s.AppendLine("    b.sure_name,--登帐人");
            s.AppendLine("    b.sure_date,--登帐日期");
            s.AppendLine("    b.comment,--单据备注");
            s.AppendLine("    f.showorder as size_order,");//尺码排序
            s.AppendLine("    h.[name] AS brand_name ,");//商品品牌
            s.AppendLine("    c.[st_year] ,");//年份
            s.AppendLine("    c.[st_month] ,");//月份
            s.AppendLine("    c.[st_dl] ,");//大类
            s.AppendLine("    c.[st_xl] ,");
            s.AppendLine("    c.[st_cloth] ,");
            s.AppendLine("    c.[st_xz] ,");
            s.AppendLine("    c.[st_type] ,");
            s.AppendLine("    c.[st_sex] ,");
            s.AppendLine("    c.[st_pitch] ,");
            s.AppendLine("    c.[st_patern] ,");
            s.AppendLine("    c.[st_bd] ,");
            s.AppendLine("    c.[st_selltype] ,");
            s.AppendLine("    c.[st_form] ,");
            s.AppendLine("    c.[st_stylist] ,");
            s.AppendLine("    c.[st_price] ,");
            s.AppendLine("    c.[unit],");
            s.AppendLine("    c.[comment] AS style_comment");
            s.AppendLine("into @@temptable");
            s.AppendLine("from sub a");
            s.AppendLine("inner join u_inventory b (NOLOCK) on a.bill_id=b.id");
            s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            s.AppendLine("where isnull(nums,0)!=0");
            s.Execute(where);

            return "from " + s.TableName + " as tb";

        }
        #endregion


        #region 往来进销存明细仓库汇总
        /// <summary>
        /// 往来进销存明细仓库汇总
        /// </summary>
        public string queryZtStockSubDepotSum(DbReport db, object where, CloudParamEntity p)
        {

            // The transit detail for one depot. It stages rows in two per-user temp tables before
            // the final select into @@temptable.
            SqlBuilderEntity s = new SqlBuilderEntity(db);        

            // This variant calls AddPowerStyle instead of AddPowerDepot. The staging query below
            // reads #sty, which the appended text never creates.
            s.AddPowerStyle(p);

            // The sanitized user id is added as a suffix to #main and #temp, so different users
            // get differently named staging tables.
            string userId = SafeName(p.UserId);

            s.AppendLine("");

            // Drops any tables left from an earlier run in the same session. Otherwise CREATE
            // TABLE and SELECT INTO would fail because the names exist. When OBJECT_ID finds
            // nothing it returns NULL, and the <>0 test does not hold, so the DROP is skipped.
            s.AppendLine("IF OBJECT_ID('tempdb.dbo.#main" + userId + "')<>0 DROP TABLE #main" + userId + ";");
            s.AppendLine("IF OBJECT_ID('tempdb.dbo.#temp" + userId + "')<>0 DROP TABLE #temp" + userId + ";" );
            // #temp is created with fixed column types. Values inserted later are converted to
            // them: ids to VARCHAR(50), nums to INT, prices to NUMERIC(18,6), comment to
            // VARCHAR(200).
            s.AppendLine("CREATE TABLE #temp" + userId + "");
            s.AppendLine("(");
            s.AppendLine("  formtype int,");
            s.AppendLine("  code VARCHAR(50),");
            s.AppendLine("  selltype VARCHAR(50),");
            s.AppendLine("  setdepot_id VARCHAR(50),");
            s.AppendLine("  depot_id VARCHAR(50),");
            s.AppendLine("  style_id VARCHAR(50),");
            s.AppendLine("  color_id VARCHAR(50),");
            s.AppendLine("  size_id VARCHAR(50),");
            s.AppendLine("  nums INT,");
            s.AppendLine("  j_price NUMERIC(18,6),");
            s.AppendLine("  x_price NUMERIC(18,6),");
            s.AppendLine("  discount NUMERIC(18,6),");
            s.AppendLine("  s_price NUMERIC(18,6),");
            s.AppendLine("  sure_name VARCHAR(50),");
            s.AppendLine("  sure_date DATETIME,");
            s.AppendLine("  comment VARCHAR(200),");
            s.AppendLine(")");
            s.AppendLine("");
            // Picks the raw transit lines into #main. Bill header fields are added later by
            // joining each bill table separately.
            s.AppendLine("SELECT a.formtype,a.bill_id,b.style_id,b.color_id,b.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price");
            s.AppendLine("INTO #main" + userId + "");
            s.AppendLine("FROM dbo.view_stock_transport a");
            s.AppendLine("INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id ");
            // Only styles listed in #sty are kept.
            s.AppendLine("WHERE EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)");
            // A record is kept if it was posted on or before the end date and was still open at
            // that date. Open means either get_sure is 0 or its getsure_date falls after the end
            // date. For example, a record posted two days before the end date and get-confirmed
            // three days after it is included. One get-confirmed the day before the end date is
            // not.
            s.AppendLine("\tAND a.sure_date <=@filter_enddate");
            s.AppendLine("\tAND (a.get_sure= 0 OR a.getsure_date >@filter_enddate)");
            // Fixes the depot_id of the transit record to the depot parameter. The report shows
            // both this receiving depot and the bill's sending depot.
            s.AppendLine("\tAND a.depot_id=@filter_depot");
            s.AppendLine("");
            // Each of the four inserts takes a single form type from #main and joins it to a
            // single bill table. Rows of any other form type, or whose bill_id is missing from the
            // matching table, never reach #temp.
            s.AppendLine("INSERT INTO #temp" + userId + "(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)");
            // sure_date and comment are unqualified, and #main has no such columns, so they come
            // from the joined bill table b.
            s.AppendLine("SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment");
            s.AppendLine("FROM #main"+userId+" a");
            s.AppendLine("INNER JOIN dbo.u_sell b (NOLOCK) ON a.bill_id=b.id");
            // Form type 4 rows take their header data from u_sell.
            s.AppendLine("WHERE a.formtype=4");
            s.AppendLine("");
            s.AppendLine("INSERT INTO #temp" + userId + "(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)");
            s.AppendLine("SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment");
            s.AppendLine("FROM #main"+userId+" a");
            s.AppendLine("INNER JOIN dbo.u_move b (NOLOCK) ON a.bill_id=b.id");
            // Form type 6 rows take their header data from u_move.
            s.AppendLine("WHERE a.formtype=6");
            s.AppendLine("");
            s.AppendLine("INSERT INTO #temp" + userId + "(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)");
            s.AppendLine("SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment");
            s.AppendLine("FROM #main"+userId+" a");
            s.AppendLine("INNER JOIN dbo.u_msell b (NOLOCK) ON a.bill_id=b.id");
            // Form type 8 rows take their header data from u_msell.
            s.AppendLine("WHERE a.formtype=8");
            s.AppendLine("");
            s.AppendLine("INSERT INTO #temp" + userId + "(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)");
            s.AppendLine("SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment");
            s.AppendLine("FROM #main" + userId + " a");
            s.AppendLine("INNER JOIN dbo.u_outindentset b (NOLOCK) ON a.bill_id=b.id");
            // Form type 10 rows take their header data from u_outindentset.
            s.AppendLine("WHERE a.formtype=10");
            s.AppendLine("");
            // The final select resolves ids in #temp to display codes and names and writes the
            // detail rows into @@temptable.
            s.AppendLine("SELECT ");
            s.AppendLine("    h.formname,--业务类别");
            s.AppendLine("    a.code,--编号");
            s.AppendLine("    a.selltype,--单据类型");
            // b_depot is joined twice under different aliases: d resolves the sending depot from
            // setdepot_id and c the receiving depot from depot_id.
            s.AppendLine("    d.depotid setdepotid,--发货地编号");
            s.AppendLine("    d.s_name as setdepot_name,--发货地名称");
            s.AppendLine("    c.depotid,--收货地编号");
            s.AppendLine("    c.s_name as depot_name,--收货地名称");
            s.AppendLine("    b.styleid,--款式编号");
            s.AppendLine("    b.s_name as style_name,--款式名称");
            s.AppendLine("    e.colorname as color_name,--颜色");
            s.AppendLine("    f.sizeid,--款式尺码");
            s.AppendLine("    a.nums,--数量");
            s.AppendLine("    a.j_price,--原价");
            // Amounts are worked out here from the converted #temp values. For example nums 2 and
            // j_price 99.5 give jpsums 199.
            s.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
            s.AppendLine("    a.x_price,--现价");
            s.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
            s.AppendLine("    a.discount,--折扣");
            s.AppendLine("    a.s_price,--结算价");
            s.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
            s.AppendLine("    a.sure_name,--登帐人");
            s.AppendLine("    a.sure_date,--登帐日期");
            s.AppendLine("    a.comment,--单据备注");
            s.AppendLine("    f.showorder as size_order,");//尺码排序
            s.AppendLine("    g.[name] AS brand_name ,");//商品品牌
            s.AppendLine("    b.[st_year] ,");//年份
            s.AppendLine("    b.[st_month] ,");//月份
            s.AppendLine("    b.[st_dl] ,");//大类
            s.AppendLine("    b.[st_xl] ,");
            s.AppendLine("    b.[st_cloth] ,");
            s.AppendLine("    b.[st_xz] ,");
            s.AppendLine("    b.[st_type] ,");
            s.AppendLine("    b.[st_sex] ,");
            s.AppendLine("    b.[st_pitch] ,");
            s.AppendLine("    b.[st_patern] ,");
            s.AppendLine("    b.[st_bd] ,");
            s.AppendLine("    b.[st_selltype] ,");
            s.AppendLine("    b.[st_form] ,");
            s.AppendLine("    b.[st_stylist] ,");
            s.AppendLine("    b.[st_price] ,");
            s.AppendLine("    b.[unit],");
            s.AppendLine("    b.[comment] AS style_comment");
            s.AppendLine("into @@temptable");
            // All joins from #temp are inner. A row is dropped if any of its style, either depot,
            // color, size, brand or form type lookup fails.
            s.AppendLine("FROM #temp" + userId + " a");
            s.AppendLine("INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id");
            s.AppendLine("INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id");
            s.AppendLine("INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id");
            s.AppendLine("INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id");
            s.AppendLine("INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id");
            s.AppendLine("INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id");
            // Inner join, unlike the inventory methods' left join. A form type without a
            // view_formtype row removes the row instead of leaving formname NULL.
            s.AppendLine("INNER JOIN view_formtype h ON h.formtype = a.formtype");
            // NULL or zero quantities are dropped, and negative quantities stay.
            s.AppendLine("where isnull(a.nums,0)!=0");
            // Runs the whole batch, temp table setup included, as one piece of text with the
            // caller's where object.
            s.Execute(where);

            // Only the result table is returned. The #main and #temp staging tables are not
            // dropped by this batch and remain until a later run or the session ends.
            return "from " + s.TableName + " as tb";

        }
        #endregion

        #region 往来进销存明细款式汇总
        /// <summary>
        /// 往来进销存明细款式汇总
        /// </summary>
        public string queryZtStockSubStyleSum(DbReport db, object where, CloudParamEntity p)
        {

            // Transit detail for one style across permitted depots. The staging steps are the same
            // as the depot version, but the permission and filter conditions differ.
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // This variant limits by depot permission (#dpt) rather than by style permission
            // (#sty).
            s.AddPowerDepot(p);

            // The same per-user table suffix as the depot version. A run of either method drops
            // and recreates the same #main and #temp names for that user.
            string userId = SafeName(p.UserId);

            s.AppendLine("");

            // The same drop-before-create guard as the depot version, so repeated runs in one
            // session do not collide with existing tables.
            s.AppendLine("IF OBJECT_ID('tempdb.dbo.#main" + userId + "')<>0 DROP TABLE #main" + userId + ";");
            s.AppendLine("IF OBJECT_ID('tempdb.dbo.#temp" + userId + "')<>0 DROP TABLE #temp" + userId + ";");
            s.AppendLine("CREATE TABLE #temp" + userId + "");
            s.AppendLine("(");
            s.AppendLine("  formtype int,");
            s.AppendLine("  code VARCHAR(50),");
            s.AppendLine("  selltype VARCHAR(50),");
            s.AppendLine("  setdepot_id VARCHAR(50),");
            s.AppendLine("  depot_id VARCHAR(50),");
            s.AppendLine("  style_id VARCHAR(50),");
            s.AppendLine("  color_id VARCHAR(50),");
            s.AppendLine("  size_id VARCHAR(50),");
            s.AppendLine("  nums INT,");
            s.AppendLine("  j_price NUMERIC(18,6),");
            s.AppendLine("  x_price NUMERIC(18,6),");
            s.AppendLine("  discount NUMERIC(18,6),");
            s.AppendLine("  s_price NUMERIC(18,6),");
            s.AppendLine("  sure_name VARCHAR(50),");
            s.AppendLine("  sure_date DATETIME,");
            s.AppendLine("  comment VARCHAR(200),");
            s.AppendLine(")");
            s.AppendLine("");
            s.AppendLine("SELECT a.formtype,a.bill_id,b.style_id,b.color_id,b.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price");
            s.AppendLine("INTO #main" + userId + "");
            s.AppendLine("FROM dbo.view_stock_transport a");
            s.AppendLine("INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id ");
            // The posted-by-end-date condition comes first here, so the permission branch below
            // can append its AND directly.
            s.AppendLine("WHERE a.sure_date <=@filter_enddate");
            // A 发货员 user sees only transit records whose depot_id equals the depot on the
            // parameter object. Other users see only depots listed in #dpt.
            if (p.UserType == EnumUserType.发货员)
                s.AppendLine(string.Format("and a.depot_id='{0}'", SqlText(p.Depot_Id)));
            else
                s.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");

            // The still-open test matches the depot version: get_sure is 0, or its getsure_date
            // falls after the end date.
            s.AppendLine("AND (a.get_sure= 0 OR a.getsure_date >@filter_enddate)");
            // Only the style is fixed. Rows can come from any permitted depot and any color or
            // size.
            s.AppendLine("    AND b.style_id=@filter_style ");
            s.AppendLine("");
            // The same four inserts by form type (4, 6, 8, 10) as the depot version, each joined
            // to its own bill table.
            s.AppendLine("INSERT INTO #temp" + userId + "(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)");
            s.AppendLine("SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment");
            s.AppendLine("FROM #main" + userId + " a");
            s.AppendLine("INNER JOIN dbo.u_sell b (NOLOCK) ON a.bill_id=b.id");
            s.AppendLine("WHERE a.formtype=4");
            s.AppendLine("");
            s.AppendLine("INSERT INTO #temp" + userId + "(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)");
            s.AppendLine("SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment");
            s.AppendLine("FROM #main" + userId + " a");
            s.AppendLine("INNER JOIN dbo.u_move b (NOLOCK) ON a.bill_id=b.id");
            s.AppendLine("WHERE a.formtype=6");
            s.AppendLine("");
            s.AppendLine("INSERT INTO #temp" + userId + "(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)");
            s.AppendLine("SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment");
            s.AppendLine("FROM #main" + userId + " a");
            s.AppendLine("INNER JOIN dbo.u_msell b (NOLOCK) ON a.bill_id=b.id");
            s.AppendLine("WHERE a.formtype=8");
            s.AppendLine("");
            s.AppendLine("INSERT INTO #temp" + userId + "(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)");
            s.AppendLine("SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment");
            s.AppendLine("FROM #main" + userId + " a");
            s.AppendLine("INNER JOIN dbo.u_outindentset b (NOLOCK) ON a.bill_id=b.id");
            s.AppendLine("WHERE a.formtype=10");
            s.AppendLine("");
            // The same final projection as the depot version, with both the sending and receiving
            // depot resolved by name.
            s.AppendLine("SELECT ");
            s.AppendLine("    h.formname,--业务类别");
            s.AppendLine("    a.code,--编号");
            s.AppendLine("    a.selltype,--单据类型");
            s.AppendLine("    d.depotid setdepotid,--发货地编号");
            s.AppendLine("    d.s_name as setdepot_name,--发货地名称");
            s.AppendLine("    c.depotid,--收货地编号");
            s.AppendLine("    c.s_name as depot_name,--收货地名称");
            s.AppendLine("    b.styleid,--款式编号");
            s.AppendLine("    b.s_name as style_name,--款式名称");
            s.AppendLine("    e.colorname as color_name,--颜色");
            s.AppendLine("    f.sizeid,--款式尺码");
            s.AppendLine("    a.nums,--数量");
            s.AppendLine("    a.j_price,--原价");
            s.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
            s.AppendLine("    a.x_price,--现价");
            s.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
            s.AppendLine("    a.discount,--折扣");
            s.AppendLine("    a.s_price,--结算价");
            s.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
            s.AppendLine("    a.sure_name,--登帐人");
            s.AppendLine("    a.sure_date,--登帐日期");
            s.AppendLine("    a.comment,--单据备注");
            s.AppendLine("    f.showorder as size_order,");//尺码排序
            s.AppendLine("    g.[name] AS brand_name ,");//商品品牌
            s.AppendLine("    b.[st_year] ,");//年份
            s.AppendLine("    b.[st_month] ,");//月份
            s.AppendLine("    b.[st_dl] ,");//大类
            s.AppendLine("    b.[st_xl] ,");
            s.AppendLine("    b.[st_cloth] ,");
            s.AppendLine("    b.[st_xz] ,");
            s.AppendLine("    b.[st_type] ,");
            s.AppendLine("    b.[st_sex] ,");
            s.AppendLine("    b.[st_pitch] ,");
            s.AppendLine("    b.[st_patern] ,");
            s.AppendLine("    b.[st_bd] ,");
            s.AppendLine("    b.[st_selltype] ,");
            s.AppendLine("    b.[st_form] ,");
            s.AppendLine("    b.[st_stylist] ,");
            s.AppendLine("    b.[st_price] ,");
            s.AppendLine("    b.[unit],");
            s.AppendLine("    b.[comment] AS style_comment");
            s.AppendLine("into @@temptable");
            s.AppendLine("FROM #temp" + userId + " a");
            s.AppendLine("INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id");
            s.AppendLine("INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id");
            s.AppendLine("INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id");
            s.AppendLine("INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id");
            s.AppendLine("INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id");
            s.AppendLine("INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id");
            // Inner join on view_formtype, so unknown form types are dropped here as well.
            s.AppendLine("INNER JOIN view_formtype h ON h.formtype = a.formtype");
            s.AppendLine("where isnull(a.nums,0)!=0");
            // Executes the full batch with the caller's where object.
            s.Execute(where);

            // Returns the result table with the tb alias. The staging tables stay behind, as in
            // the depot version.
            return "from " + s.TableName + " as tb";

        }
        #endregion

    }
}
