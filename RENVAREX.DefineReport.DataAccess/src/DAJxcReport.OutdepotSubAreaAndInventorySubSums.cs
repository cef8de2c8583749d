/*
 * Builds detail reports of stock-record lines for outbound bills and stock-count bills. Each one
 * writes its rows into a temporary table and returns a FROM clause over that table. All nine
 * methods follow the same path: create a SqlBuilderEntity on the given DbReport, register the
 * permission tables the SQL refers to, and append a CTE named sub that picks the matching stock
 * lines with their clothing's style, color and size. Each then appends an outer SELECT ... INTO
 * @@temptable that joins the bill header, style, depots, size, color and brand, runs the batch
 * with Execute(where), and returns the builder's TableName aliased tb. The two outbound queries
 * (formtype 2, u_outdepot) add supplier columns, while the seven count queries (formtype 13,
 * u_inventory) narrow by depot, merchant, style, color and size in different combinations.
 * Permission calls must come before Execute, and every @ parameter named in the SQL must be
 * supplied through where.
 */
using System.Data.SqlClient;
using System;
using Cloud.Public.Entity;
using Cloud.Public;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcReport
    {
        /// <summary>
        /// Outbound detail for one store and one season. Rows come from stock records with formtype
        /// 2, matched to their bill in u_outdepot. The result is written to a temporary table, and
        /// the method returns "from &lt;table&gt; as tb" for the caller to page over.
        /// </summary>
        public string queryOutdepotSubDepotSeasonSum(DbReport db, object where, CloudParamEntity p)
        {
            // The builder gathers the permission setup and every line appended below into one
            // batch that Execute runs. TableName is read from the same instance afterwards, so the
            // returned clause names the table this run filled.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // This must run before Execute because the query below filters on #sty. Only styles
            // listed there reach the report.
            s.AddPowerStyle(p);
            // sub narrows the raw stock records to the wanted lines first. The outer query then
            // joins the descriptive tables only for those lines.
            s.AppendLine("with sub as ");
            s.AppendLine("(");
            // clothing_id is resolved through b_clothing to style_id, color_id and size_id here.
            // The outer query joins style, size and color by these ids and never joins b_clothing
            // itself.
            s.AppendLine("    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            // The amounts in sub are nums times price, for example nums 2 at j_price 120 gives
            // jpsums 240. The outer select computes its output amounts again from a.nums and the
            // prices.
            s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            // Joining b_style here lets the season filter use the style's st_month before the
            // detail joins run.
            s.AppendLine("    from view_stock_records a,b_clothing b (NOLOCK),b_style(NOLOCK) d");
            // The comma-separated tables with conditions in WHERE act as inner joins. A record
            // whose clothing_id has no b_clothing row, or whose clothing's style has no b_style
            // row, is dropped here. formtype = 2 keeps one bill type, whose bill_id the outer
            // query then looks up in u_outdepot.
            s.AppendLine("    where a.formtype = 2 and a.clothing_id=b.id and b.style_id=d.id");
            // EXISTS is a semi-join, so a record is kept once whether its style appears once or
            // several times in #sty. The permission table therefore cannot duplicate report lines,
            // and an empty #sty gives an empty report.
            s.AppendLine("    and exists(select 1 from #sty t1 where b.style_id=t1.id)");
            // All four @filter_ parameters must be supplied through where. BETWEEN includes both
            // the begin and the end date.
            s.AppendLine("    and a.depot_id=@filter_depot and d.st_month=@filter_season");
            // The season is a property of the style, not of the record date. A record dated inside
            // the range is still dropped when its style's st_month differs from @filter_season.
            s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            s.AppendLine(") ");
            // Each expression below is named, and these names become the columns of the temporary
            // table that callers read as tb.<name>.
            s.AppendLine("select e.formname,--业务类别");
            s.AppendLine("    b.code,--编号");
            s.AppendLine("    b.selltype,--单据类型");
            // The supplier is found through the bill's supplier_id using the alias t1. This t1 is
            // unrelated to the t1 over #sty inside sub, because the CTE has its own alias scope.
            s.AppendLine("    t1.supplierid,--供应商编号");
            s.AppendLine("    t1.s_name as supplier_name,--供应商名称");
            s.AppendLine("    d.depotid,--收货地编号");
            // d is joined through the bill's depot_id, so the depot shown is the bill's, while the
            // @filter_depot test in sub was made on the stock record's depot_id.
            s.AppendLine("    d.s_name as depot_name,--收货地名称");
            s.AppendLine("    c.styleid,--款式编号");
            s.AppendLine("    c.s_name as style_name,--款式名称");
            // Color is output both as colorname, renamed color_name, and colorid. Size is output
            // as sizeid plus showorder as size_order, which gives callers an ordering other than
            // the text order of sizeid.
            s.AppendLine("    g.colorname as color_name,g.colorid , --颜色编号");
            s.AppendLine("    f.sizeid,--款式尺码");
            s.AppendLine("    a.nums,--数量");
            s.AppendLine("    a.j_price,--原价");
            // Output amounts are nums times the matching price. For example, nums 4 at j_price 99
            // gives jpsums 396, and at x_price 79 gives xpsums 316. discount is passed through and
            // is not applied to any amount here.
            s.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
            s.AppendLine("    a.x_price,--现价");
            s.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
            s.AppendLine("    a.discount,--折扣");
            s.AppendLine("    a.s_price,--结算价");
            s.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
            // sure_name, sure_date and comment come from the bill header b, so every line of one
            // bill shows the same values.
            s.AppendLine("    b.sure_name,--登帐人");
            s.AppendLine("    b.sure_date,--登帐日期");
            s.AppendLine("    b.comment,--单据备注");
            s.AppendLine("    f.showorder as size_order,");
            s.AppendLine("    h.[name] AS brand_name ,");
            // The st_ columns, unit and brand_name describe the style. Callers can group or filter
            // the temporary table by them without joining b_style again.
            s.AppendLine("    c.[st_year] ,");
            s.AppendLine("    c.[st_month] ,");
            s.AppendLine("    c.[st_dl] ,");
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
            // SELECT INTO needs a distinct name for every column. That is why the three s_name
            // columns become style_name, depot_name and supplier_name, and the style's comment
            // becomes style_comment beside the bill's comment.
            s.AppendLine("    c.[comment] AS style_comment");
            // @@temptable is the placeholder for the builder's temporary table, and TableName in
            // the return value names the same table.
            s.AppendLine("into @@temptable");
            s.AppendLine("from sub a");
            // u_outdepot supplies code, selltype, sure_name, sure_date, the bill comment, the
            // supplier and the receiving depot for each line.
            s.AppendLine("inner join u_outdepot b (NOLOCK) on a.bill_id=b.id");
            // NOLOCK lets these reads proceed without waiting for locks held by other
            // transactions, so a report can include changes that are not yet committed.
            // view_stock_records and view_formtype are read here without the hint.
            s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            // This is the only outer join. A record whose formtype has no entry in view_formtype
            // is kept with a null formname, whereas the inner joins drop any record that lacks a
            // matching bill, style, depot, supplier, size, color or brand.
            s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            s.AppendLine("inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id");
            s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            // Brand is reached through the style's brand_id rather than the bill, so all lines of
            // one style carry the same brand_name.
            s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            // Lines with a zero or null quantity are left out, so every amount column comes from a
            // non-zero count. For example, 3 at an s_price of 50 gives an spsums of 150.
            s.AppendLine("where isnull(nums,0)!=0");
            // Execute runs the permission setup and the appended SQL as one batch. Nothing here
            // catches an error it raises, so a failed run reaches the caller before any FROM
            // clause is returned.
            s.Execute(where);
            // Callers receive only a FROM clause over the temporary table and build their own
            // select and paging on top of it.
            return "from " + s.TableName + " as tb";
        }

        /// <summary>
        /// This is the same outbound detail as the season query, but filtered by style year and
        /// st_dl instead of store and season. No single depot is chosen, so all receiving stores
        /// in #dpt appear.
        /// </summary>
        public string queryOutdepotSubDepotYearSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // #sty is registered first, as in the season query, because sub checks it for every
            // record.
            s.AddPowerStyle(p);
            // The year summary counts only the depots in #dpt, filled the same way, so the detail
            // keeps to the same depots.
            if (p.UserType == EnumUserType.DepotLogin)
            {
                // The SQL after this branch is the same for every user type and reads #dpt, so
                // whichever of the two calls runs must leave that table in place before Execute.
                s.AddDptUserDepot(p);
            }
            else
            {
                s.AddPowerDepot(p);
            }
            // sub has the same columns as in the season query, so the outer select below can match
            // it exactly.
            s.AppendLine("with sub as ");
            s.AppendLine("(");
            s.AppendLine("    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            s.AppendLine("    from view_stock_records a,b_clothing b (NOLOCK),b_style(NOLOCK) d");
            s.AppendLine("    where a.formtype = 2 and a.clothing_id=b.id and b.style_id=d.id");
            s.AppendLine("    and exists(select 1 from #sty t1 where b.style_id=t1.id)");
            // No single @filter_depot is used here, so every depot listed in #dpt passes. An empty
            // #dpt yields an empty report.
            s.AppendLine("    and exists(select 1 from #dpt t2 where a.depot_id=t2.id)");
            // st_year and st_dl are not prefixed with a table alias. They are meant as attributes
            // of the joined style, and @st_year and @st_dl must be supplied through where.
            s.AppendLine("    and st_year=@st_year and st_dl=@st_dl");
            // The date range still applies to each record's sure_date, so a style of the requested
            // year appears only through records confirmed inside the range.
            s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            s.AppendLine(") ");
            // From here on the text matches queryOutdepotSubDepotSeasonSum line for line. A column
            // change must be made in both methods to keep their temporary tables alike.
            s.AppendLine("select e.formname,--业务类别");
            s.AppendLine("    b.code,--编号");
            s.AppendLine("    b.selltype,--单据类型");
            s.AppendLine("    t1.supplierid,--供应商编号");
            s.AppendLine("    t1.s_name as supplier_name,--供应商名称");
            s.AppendLine("    d.depotid,--收货地编号");
            s.AppendLine("    d.s_name as depot_name,--收货地名称");
            s.AppendLine("    c.styleid,--款式编号");
            s.AppendLine("    c.s_name as style_name,--款式名称");
            s.AppendLine("    g.colorname as color_name,g.colorid , --颜色编号");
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
            s.AppendLine("    f.showorder as size_order,");
            s.AppendLine("    h.[name] AS brand_name ,");
            s.AppendLine("    c.[st_year] ,");
            s.AppendLine("    c.[st_month] ,");
            s.AppendLine("    c.[st_dl] ,");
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
            s.AppendLine("inner join u_outdepot b (NOLOCK) on a.bill_id=b.id");
            s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            // As in the season query, the supplier comes from the bill header. A bill whose
            // supplier_id has no b_supplier row loses all its lines.
            s.AppendLine("inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id");
            s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            // A line with nums null or 0 is dropped, while one with nums -2 passes, because the
            // test is inequality to zero.
            s.AppendLine("where isnull(nums,0)!=0");
            s.Execute(where);
            // This method and the season query return a lowercase "from", while the count queries
            // return "FROM". SQL keywords ignore case, so callers can prefix either form the same
            // way.
            return "from " + s.TableName + " as tb";
        }
        /// <summary>
        /// 查询门店盘点单，商品明细表
        /// </summary>
        public string queryInventorySubDepotSum(DbReport db, object where, CloudParamEntity p)
        {
            // Only #sty is registered here, because the depot is fixed by @filter_depot and sub
            // has no #dpt check.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerStyle(p);
            s.AppendLine("with sub as ");
            s.AppendLine("(");
            s.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            // Only b_clothing is joined inside sub, since no season or style attribute is tested
            // here. Style attributes are read later from b_style in the outer select.
            s.AppendLine("    FROM view_stock_records a,b_clothing b (NOLOCK) ");
            // Formtype 13 is what ties these records to u_inventory bills in the outer join. With
            // any other formtype, no bill would match and the rows would drop out.
            s.AppendLine("    where a.formtype = 13 and a.clothing_id=b.id");
            s.AppendLine("    and exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)");
            // Unlike the outbound season query there is no season test, so every permitted style
            // counted in this depot within the range is listed.
            s.AppendLine("    and a.depot_id=@filter_depot");
            s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            s.AppendLine(") ");
            // The outer select has no supplier columns, and its column list is the same in all
            // seven count queries, so their temporary tables share one shape.
            s.AppendLine("SELECT e.formname,--业务类别");
            s.AppendLine("    b.code,--编号");
            s.AppendLine("    b.selltype,--单据类型");
            s.AppendLine("    d.depotid,--收货地编号");
            s.AppendLine("    d.s_name as depot_name,--收货地名称");
            s.AppendLine("    c.styleid,--款式编号");
            s.AppendLine("    c.s_name as style_name,--款式名称");
            s.AppendLine("    g.colorname as color_name,g.colorid , --颜色编号");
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
            s.AppendLine("    f.showorder as size_order,");
            s.AppendLine("    h.[name] AS brand_name ,");
            s.AppendLine("    c.[st_year] ,");
            s.AppendLine("    c.[st_month] ,");
            s.AppendLine("    c.[st_dl] ,");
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
            s.AppendLine("INTO @@temptable");
            s.AppendLine("FROM sub a");
            // Count bills carry no supplier, so the supplier join and columns of the outbound
            // queries are absent here.
            s.AppendLine("inner join u_inventory b (NOLOCK) on a.bill_id=b.id");
            s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            // The formtype name is optional for a line, while the bill, style, depot, size, color
            // and brand are required by the inner joins around it.
            s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            s.AppendLine("where isnull(nums,0)!=0");
            // where must supply @filter_depot, @filter_begdate and @filter_enddate. Execute runs
            // before the return, so the temporary table is already filled when the caller uses the
            // clause.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 查询商户盘点单，商品明细表
        /// </summary>
        public string queryInventorySubMerchantSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerStyle(p);
            // This fills the permitted-store list that the #dpt filter below relies on. Both lists
            // must be in place before Execute.
            s.AddPowerDepot(p);
            s.AppendLine("with sub as ");
            s.AppendLine("(");
            s.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            // b_depot is joined inside sub only so that the merchant filter can be applied. The
            // outer query joins b_depot again, through the bill, to get store names.
            s.AppendLine("    FROM view_stock_records a,b_clothing b (NOLOCK) ,dbo.b_depot c (nolock)");
            // a.depot_id=c.id ties each record to its depot row. A record whose depot is missing
            // from b_depot is dropped before the merchant test.
            s.AppendLine("    where a.formtype = 13 and a.clothing_id=b.id AND a.depot_id=c.id");
            s.AppendLine("    and exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)");
            // Both the permission list and the merchant must admit the depot. A depot of this
            // merchant that is not in #dpt is left out, and so is a permitted depot of another
            // merchant.
            s.AppendLine("    and exists(SELECT 1 FROM #dpt t2 where a.depot_id=t2.id)");
            // The merchant filter checks the store on the stock record, while the depotid shown in
            // the result comes from the bill's depot.
            s.AppendLine("    and c.merchant_id=@filter_merchant");
            s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            s.AppendLine(") ");
            // In this outer select the alias c means b_style. The b_depot alias c inside sub is
            // not visible here, so c.styleid and the st_ columns read the style.
            s.AppendLine("SELECT e.formname,--业务类别");
            s.AppendLine("    b.code,--编号");
            s.AppendLine("    b.selltype,--单据类型");
            s.AppendLine("    d.depotid,--收货地编号");
            s.AppendLine("    d.s_name as depot_name,--收货地名称");
            s.AppendLine("    c.styleid,--款式编号");
            s.AppendLine("    c.s_name as style_name,--款式名称");
            s.AppendLine("    g.colorname as color_name,g.colorid , --颜色编号");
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
            s.AppendLine("    f.showorder as size_order,");
            s.AppendLine("    h.[name] AS brand_name ,");
            s.AppendLine("    c.[st_year] ,");
            s.AppendLine("    c.[st_month] ,");
            s.AppendLine("    c.[st_dl] ,");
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
            s.AppendLine("INTO @@temptable");
            s.AppendLine("FROM sub a");
            s.AppendLine("inner join u_inventory b (NOLOCK) on a.bill_id=b.id");
            s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            s.AppendLine("where isnull(nums,0)!=0");
            // where must supply @filter_merchant and the date range. No @filter_depot appears in
            // this query.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 查询款式盘点单，商品明细表
        /// </summary>
        public string queryInventorySubStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // No AddPowerStyle call is made here because the style is fixed by @filter_style and
            // sub has no #sty check. #dpt is registered before the branch because the else part
            // reads it.
            s.AddPowerDepot(p);
            s.AppendLine("with sub as ");
            s.AppendLine("(");
            s.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            s.AppendLine("    FROM view_stock_records a,b_clothing b (NOLOCK)");
            // The WHERE clause of sub is left open at this line. The branch and the next
            // AppendLine each add conditions that start with "and", so both must stay in this
            // order.
            s.AppendLine("    where a.formtype = 13 and a.clothing_id=b.id");
            // Users of type S006_005 see only their own store. All other users see the stores in
            // #dpt.
            if (p.UserType == EnumUserType.S006_005)
            {
                // The depot id is written into the SQL as a quoted literal. Doubling every single
                // quote keeps the value inside that literal, and a null Depot_Id becomes an empty
                // string, which matches no depot.
                s.AppendLine("and a.depot_id='" + Convert.ToString((object)p.Depot_Id).Replace("'", "''") + "'");
            }
            else
            {
                // The indentation of these conditions differs from the rest, but they still belong
                // to the WHERE clause inside sub.
                s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // @filter_style must be supplied through where, together with the date range.
            s.AppendLine("and b.style_id=@filter_style ");
            // The date range is the last condition in sub, and the next line closes the CTE before
            // the outer select begins.
            s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            s.AppendLine(") ");
            s.AppendLine("SELECT e.formname,--业务类别");
            s.AppendLine("    b.code,--编号");
            s.AppendLine("    b.selltype,--单据类型");
            s.AppendLine("    d.depotid,--收货地编号");
            s.AppendLine("    d.s_name as depot_name,--收货地名称");
            s.AppendLine("    c.styleid,--款式编号");
            s.AppendLine("    c.s_name as style_name,--款式名称");
            s.AppendLine("    g.colorname as color_name,g.colorid , --颜色编号");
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
            s.AppendLine("    f.showorder as size_order,");
            s.AppendLine("    h.[name] AS brand_name ,");
            s.AppendLine("    c.[st_year] ,");
            s.AppendLine("    c.[st_month] ,");
            s.AppendLine("    c.[st_dl] ,");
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
            s.AppendLine("INTO @@temptable");
            s.AppendLine("FROM sub a");
            s.AppendLine("inner join u_inventory b (NOLOCK) on a.bill_id=b.id");
            s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            // This is the only query in this file that also reads view_formtype with NOLOCK.
            s.AppendLine("left join view_formtype e (NOLOCK) on a.formtype=e.formtype");
            s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            s.AppendLine("where isnull(nums,0)!=0");
            // where must supply @filter_style and the date range. @filter_depot is not used,
            // because the depot comes from the user's own store or from #dpt.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 查询款式颜色盘点单，商品明细表
        /// </summary>
        public string queryInventorySubStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            s.AppendLine("with sub as ");
            s.AppendLine("(");
            s.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            s.AppendLine("    FROM view_stock_records a,b_clothing b (NOLOCK)");
            // As in the style query, the WHERE clause stays open here for the depot branch and the
            // style and color conditions after it.
            s.AppendLine("    where a.formtype = 13 and a.clothing_id=b.id");
            // Users of type S006_005 are limited to their own store, and all others to #dpt, as in
            // queryInventorySubStyleSum.
            if (p.UserType == EnumUserType.S006_005)
            {
                // For an S006_005 user whose Depot_Id is 12, this line becomes and
                // a.depot_id='12'. A value such as O'B becomes 'O''B', which SQL Server reads back
                // as O'B.
                s.AppendLine("and a.depot_id='" + Convert.ToString((object)p.Depot_Id).Replace("'", "''") + "'");
            }
            else
            {
                // For every other user type, any depot listed in #dpt passes, and an empty #dpt
                // gives an empty report.
                s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // @filter_style and @filter_color must both be supplied. A missing value makes the
            // comparison fail, and the result is empty.
            s.AppendLine("and b.style_id=@filter_style and b.color_id=@filter_color");
            s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            s.AppendLine(") ");
            s.AppendLine("SELECT e.formname,--业务类别");
            s.AppendLine("    b.code,--编号");
            s.AppendLine("    b.selltype,--单据类型");
            s.AppendLine("    d.depotid,--收货地编号");
            s.AppendLine("    d.s_name as depot_name,--收货地名称");
            s.AppendLine("    c.styleid,--款式编号");
            s.AppendLine("    c.s_name as style_name,--款式名称");
            s.AppendLine("    g.colorname as color_name,g.colorid , --颜色编号");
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
            s.AppendLine("    f.showorder as size_order,");
            s.AppendLine("    h.[name] AS brand_name ,");
            s.AppendLine("    c.[st_year] ,");
            s.AppendLine("    c.[st_month] ,");
            s.AppendLine("    c.[st_dl] ,");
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
            s.AppendLine("INTO @@temptable");
            s.AppendLine("FROM sub a");
            s.AppendLine("inner join u_inventory b (NOLOCK) on a.bill_id=b.id");
            s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            s.AppendLine("where isnull(nums,0)!=0");
            // The style query's parameters apply here as well, and where must also carry
            // @filter_color.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 查询款式尺码盘点单，商品明细表
        /// </summary>
        public string queryInventorySubStyleNumSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            s.AppendLine("with sub as ");
            s.AppendLine("(");
            s.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            s.AppendLine("    FROM view_stock_records a,b_clothing b (NOLOCK)");
            // The WHERE clause is again left open for the depot branch and the clothing conditions
            // that follow.
            s.AppendLine("    where a.formtype = 13 and a.clothing_id=b.id");
            // The same user-type store rule as the style and color queries applies.
            if (p.UserType == EnumUserType.S006_005)
            {
                // The literal pins the depot before the style, color and size conditions below
                // narrow the lines further.
                s.AppendLine("and a.depot_id='" + Convert.ToString((object)p.Depot_Id).Replace("'", "''") + "'");
            }
            else
            {
                s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // A record passes only if its clothing matches all three values. For example, a record
            // of the right style and color but size L is dropped when @filter_size names size M.
            s.AppendLine("and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size");
            s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            s.AppendLine(") ");
            s.AppendLine("SELECT e.formname,--业务类别");
            s.AppendLine("    b.code,--编号");
            s.AppendLine("    b.selltype,--单据类型");
            s.AppendLine("    d.depotid,--收货地编号");
            s.AppendLine("    d.s_name as depot_name,--收货地名称");
            s.AppendLine("    c.styleid,--款式编号");
            s.AppendLine("    c.s_name as style_name,--款式名称");
            s.AppendLine("    g.colorname as color_name,g.colorid , --颜色编号");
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
            s.AppendLine("    f.showorder as size_order,");
            s.AppendLine("    h.[name] AS brand_name ,");
            s.AppendLine("    c.[st_year] ,");
            s.AppendLine("    c.[st_month] ,");
            s.AppendLine("    c.[st_dl] ,");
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
            s.AppendLine("INTO @@temptable");
            s.AppendLine("FROM sub a");
            s.AppendLine("inner join u_inventory b (NOLOCK) on a.bill_id=b.id");
            s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            s.AppendLine("where isnull(nums,0)!=0");
            // where must supply @filter_style, @filter_color, @filter_size, @filter_begdate and
            // @filter_enddate.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 查询店内款式盘点单，商品明细表
        /// </summary>
        public string queryInventorySubDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            s.AppendLine("with sub as ");
            s.AppendLine("(");
            s.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            // As in the other count queries, sub reads clothing only to get style, color and size
            // ids for the outer joins.
            s.AppendLine("    FROM view_stock_records a,b_clothing b (NOLOCK)");
            // The store and style come only from the supplied parameters. No #sty or #dpt
            // condition appears in this query.
            s.AppendLine("    where a.formtype = 13 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style ");
            // The date range is the only condition added after the fixed depot and style, and it
            // closes the WHERE clause of sub.
            s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            s.AppendLine(") ");
            s.AppendLine("SELECT e.formname,--业务类别");
            s.AppendLine("    b.code,--编号");
            s.AppendLine("    b.selltype,--单据类型");
            s.AppendLine("    d.depotid,--收货地编号");
            s.AppendLine("    d.s_name as depot_name,--收货地名称");
            s.AppendLine("    c.styleid,--款式编号");
            s.AppendLine("    c.s_name as style_name,--款式名称");
            s.AppendLine("    g.colorname as color_name,g.colorid , --颜色编号");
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
            s.AppendLine("    f.showorder as size_order,");
            s.AppendLine("    h.[name] AS brand_name ,");
            s.AppendLine("    c.[st_year] ,");
            s.AppendLine("    c.[st_month] ,");
            s.AppendLine("    c.[st_dl] ,");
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
            s.AppendLine("INTO @@temptable");
            s.AppendLine("FROM sub a");
            // Even with one depot chosen, the depotid shown comes from the bill, while
            // @filter_depot was tested on the stock record's depot.
            s.AppendLine("inner join u_inventory b (NOLOCK) on a.bill_id=b.id");
            s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            s.AppendLine("where isnull(nums,0)!=0");
            // where must supply @filter_depot, @filter_style and the date range.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 查询店内款式颜色盘点单，商品明细表
        /// </summary>
        public string queryInventorySubDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            s.AppendLine("with sub as ");
            s.AppendLine("(");
            s.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
            s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
            s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
            // Only b_clothing is joined inside sub, and the color is tested through its color_id.
            s.AppendLine("    FROM view_stock_records a,b_clothing b (NOLOCK)");
            // As in queryInventorySubDepotStyleSum, only the supplied store, style and color limit
            // the rows, apart from the date range.
            s.AppendLine("    where a.formtype = 13 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color");
            // The date range closes the WHERE clause of sub, and the CTE ends on the next line.
            s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
            s.AppendLine(") ");
            s.AppendLine("SELECT e.formname,--业务类别");
            s.AppendLine("    b.code,--编号");
            s.AppendLine("    b.selltype,--单据类型");
            s.AppendLine("    d.depotid,--收货地编号");
            s.AppendLine("    d.s_name as depot_name,--收货地名称");
            s.AppendLine("    c.styleid,--款式编号");
            s.AppendLine("    c.s_name as style_name,--款式名称");
            s.AppendLine("    g.colorname as color_name,g.colorid , --颜色编号");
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
            s.AppendLine("    f.showorder as size_order,");
            s.AppendLine("    h.[name] AS brand_name ,");
            s.AppendLine("    c.[st_year] ,");
            s.AppendLine("    c.[st_month] ,");
            s.AppendLine("    c.[st_dl] ,");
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
            s.AppendLine("INTO @@temptable");
            s.AppendLine("FROM sub a");
            // The bill header supplies code, selltype, the confirming name and date, the bill
            // comment and the depot shown for each line.
            s.AppendLine("inner join u_inventory b (NOLOCK) on a.bill_id=b.id");
            s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
            s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
            s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
            s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
            s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
            s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
            s.AppendLine("where isnull(nums,0)!=0");
            // where must supply @filter_depot, @filter_style, @filter_color and the date range.
            // The returned clause names the table that Execute has just filled.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }
    }
}
