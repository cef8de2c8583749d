/*
 * Builds SQL for eight detail reports over view_stock_records rows with formtype 2 in a sure_date
 * range, each narrowed by style and, depending on the method, by color, size, one depot, a
 * merchant or a province. Every method creates a SqlBuilderEntity and calls AddPowerDepot with the
 * caller's parameters. It then appends a CTE named sub and a SELECT INTO @@temptable that joins
 * each row to its bill, style, depot, supplier, size, color and brand, and calls Execute with the
 * where object. It returns a FROM clause over s.TableName aliased tb, so the caller supplies its
 * own column list. The three methods without a depot, merchant or province filter also scope rows
 * by user type, either to one depot id or to the ids in #dpt.
 */
using System; 
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;
 
namespace RENVAREX.DefineReport.DataAccess
{
public partial class DAJxcReport
{
    /// <summary>
    /// Filters by style alone within the sure_date window. There is no GROUP BY, so each stock
    /// record line that finds all of its inner-join partners stays its own row, with size-level
    /// detail and no totals.
    /// </summary>
    public string queryOutdepotSubStyleSum(DbReport db, object where, CloudParamEntity p)
    {
        // A new builder is made on every call, so no SQL text from an earlier report carries over
        // into this one.
        var s = new SqlBuilderEntity(db);
        // Called before the first AppendLine, so anything AddPowerDepot contributes to the builder
        // comes ahead of the WITH clause.
        s.AddPowerDepot(p);
        // T-SQL requires the statement before a WITH to end with a semicolon, so any text placed
        // ahead of this line must be terminated that way.
        s.AppendLine("with sub as ");
        s.AppendLine("(");
        // sub flattens each record with its clothing's style, color and size ids, so the filters
        // and outer joins can use them. Extended amounts are quantity times price: for example,
        // nums 3 and j_price 100 give jpsums 300.
        s.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
        s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
        s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
        // The comma join, with the equality test in the WHERE below, acts as an inner join. A
        // record whose clothing_id has no b_clothing row never reaches sub.
        s.AppendLine("    FROM view_stock_records a,b_clothing b (NOLOCK)");
        // Only formtype 2 records enter sub; the outer left join to view_formtype later supplies
        // their formname.
        s.AppendLine("    where a.formtype = 2 and a.clothing_id=b.id");
        // A U003 user is limited to the single depot in p.Depot_Id. Every other user type is
        // limited to the depot ids listed in #dpt.
        if (p.UserType == EnumUserType.U003)
        {
            // The depot id is embedded as a literal rather than a parameter. Single quotes are
            // doubled first, so a value a'b is written as 'a''b' in the SQL text.
            s.AppendLine(string.Format("and a.depot_id='{0}'", Convert.ToString((object)p.Depot_Id).Replace("'", "''"))); 
        }
        else
        {
            // #dpt must exist in the session when the batch runs and must hold the permitted depot
            // ids. A depot missing from it contributes no rows.
            s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
        }
        // @filter_style is not declared anywhere in this text, so a value for it has to be
        // supplied when Execute runs the statement.
        s.AppendLine("and b.style_id=@filter_style ");
        // BETWEEN includes both ends, so a record dated exactly at @filter_enddate is kept. If
        // sure_date carries a time of day, entries later than the end value on that day fall
        // outside.
        s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
        s.AppendLine(") ");
        // The outer query reads sub under alias a, and b here is u_outdepot rather than
        // b_clothing. The trailing -- notes inside the strings are captions for the report
        // columns.
        s.AppendLine("SELECT e.formname,--业务类别");
        s.AppendLine("    b.code,--编号");
        s.AppendLine("    b.selltype,--单据类型");
        s.AppendLine("    t1.supplierid,--供应商编号");
        s.AppendLine("    t1.s_name as supplier_name,--供应商名称");
        // d is the depot on the u_outdepot bill, joined on b.depot_id, not the depot_id carried by
        // the stock record in sub.
        s.AppendLine("    d.depotid,--收货地编号");
        s.AppendLine("    d.s_name as depot_name,--收货地名称");
        s.AppendLine("    c.styleid,--款式编号");
        s.AppendLine("    c.s_name as style_name,--款式名称");
        s.AppendLine("    g.colorname as color_name,g.colorid , --颜色编号");
        s.AppendLine("    f.sizeid,--款式尺码");
        s.AppendLine("    a.nums,--数量");
        s.AppendLine("    a.j_price,--原价");
        // The amounts are recomputed from a.nums and each price at this point. The jpsums, xpsums
        // and spsums columns already in sub are never read.
        s.AppendLine("    a.nums*a.j_price as jpsums,--原价金额");
        s.AppendLine("    a.x_price,--现价");
        s.AppendLine("    a.nums*a.x_price as xpsums,--现价金额");
        s.AppendLine("    a.discount,--折扣");
        s.AppendLine("    a.s_price,--结算价");
        s.AppendLine("    a.nums*a.s_price as spsums,--结算金额");
        s.AppendLine("    b.sure_name,--登帐人");
        s.AppendLine("    b.sure_date,--登帐日期");
        s.AppendLine("    b.comment,--单据备注");
        // size_order carries b_size.showorder, so a caller can sort sizes by display order rather
        // than by sizeid.
        s.AppendLine("    f.showorder as size_order,");
        s.AppendLine("    h.[name] AS brand_name ,");
        s.AppendLine("c.[st_year] ,");
        s.AppendLine("c.[st_month] ,");
        s.AppendLine("c.[st_dl] ,");
        s.AppendLine("c.[st_xl] ,");
        s.AppendLine("c.[st_cloth] ,");
        s.AppendLine("c.[st_xz] ,");
        s.AppendLine("c.[st_type] ,");
        s.AppendLine("c.[st_sex] ,");
        s.AppendLine("c.[st_pitch] ,");
        s.AppendLine("c.[st_patern] ,");
        s.AppendLine("c.[st_bd] ,");
        s.AppendLine("c.[st_selltype] ,");
        s.AppendLine("c.[st_form] ,");
        s.AppendLine("c.[st_stylist] ,");
        s.AppendLine("c.[st_price] ,");
        s.AppendLine("c.[unit],");
        s.AppendLine("c.[comment] AS style_comment");
        // SELECT INTO writes the rows into the target named @@temptable. Callers reach the results
        // only through s.TableName in the returned clause.
        s.AppendLine("INTO @@temptable");
        s.AppendLine("FROM sub a");
        // Each inner join below drops a sub row whose bill, style, bill depot, supplier, size,
        // color or brand is missing. view_formtype is the only left join, so an unknown formtype
        // just leaves formname null.
        s.AppendLine("inner join u_outdepot b (NOLOCK) on a.bill_id=b.id");
        s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
        s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
        s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
        s.AppendLine("inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id");
        s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
        s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id"); 
        s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
        // isnull maps a null quantity to 0, so null and zero rows are excluded. Negative
        // quantities such as -2 are nonzero and stay.
        s.AppendLine("where isnull(nums,0)!=0");
        // The built statement runs here with the where object, before the FROM clause is handed
        // back.
        s.Execute(where);
        // Returns only a FROM clause. For a table named T it yields FROM T as tb, which the caller
        // prefixes with its own SELECT list.
        return "FROM " + s.TableName + " as tb";
    }

    /// <summary>
    /// Produces the same rows and columns as queryOutdepotSubStyleSum, with color added to the
    /// style test. Both must match, so a record of the right style in another color is left out.
    /// </summary>
    public string queryOutdepotSubStyleColorSum(DbReport db, object where, CloudParamEntity p)
    {
        var s = new SqlBuilderEntity(db);
        s.AddPowerDepot(p);
        s.AppendLine("with sub as ");
        s.AppendLine("(");
        s.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
        s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
        s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
        s.AppendLine("    FROM view_stock_records a,b_clothing b (NOLOCK)");
        s.AppendLine("    where a.formtype = 2 and a.clothing_id=b.id");
        // Same user-type split as in queryOutdepotSubStyleSum: a U003 user sees only p.Depot_Id,
        // and everyone else sees only the depots in #dpt.
        if (p.UserType == EnumUserType.U003)
        {
            // Quotes in the depot id are doubled before the value is placed between single quotes
            // in the SQL text.
            s.AppendLine(string.Format("and a.depot_id='{0}'", Convert.ToString((object)p.Depot_Id).Replace("'", "''")));
        }
        else
        {
            s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
        }
        // Both ids are compared with plain equality. If either parameter is null, no row matches,
        // because an equality test with null is never true in SQL.
        s.AppendLine("and b.style_id=@filter_style and b.color_id=@filter_color");
        s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
        s.AppendLine(") ");
        s.AppendLine("SELECT e.formname,--业务类别");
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
        s.AppendLine("c.[st_year] ,");
        s.AppendLine("c.[st_month] ,");
        s.AppendLine("c.[st_dl] ,");
        s.AppendLine("c.[st_xl] ,");
        s.AppendLine("c.[st_cloth] ,");
        s.AppendLine("c.[st_xz] ,");
        s.AppendLine("c.[st_type] ,");
        s.AppendLine("c.[st_sex] ,");
        s.AppendLine("c.[st_pitch] ,");
        s.AppendLine("c.[st_patern] ,");
        s.AppendLine("c.[st_bd] ,");
        s.AppendLine("c.[st_selltype] ,");
        s.AppendLine("c.[st_form] ,");
        s.AppendLine("c.[st_stylist] ,");
        s.AppendLine("c.[st_price] ,");
        s.AppendLine("c.[unit],");
        s.AppendLine("c.[comment] AS style_comment");
        // The output columns are identical across all eight methods, so a caller can read any of
        // these tables with the same SELECT list.
        s.AppendLine("INTO @@temptable");
        s.AppendLine("FROM sub a");
        s.AppendLine("inner join u_outdepot b (NOLOCK) on a.bill_id=b.id");
        s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
        s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
        s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
        s.AppendLine("inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id");
        s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
        s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
        s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
        s.AppendLine("where isnull(nums,0)!=0");
        // Execution happens inside the method, and the where object is the only caller-supplied
        // value that reaches Execute.
        s.Execute(where);
        return "FROM " + s.TableName + " as tb";
    }

    /// <summary>
    /// Narrows the result to one clothing item by requiring style, color and size to match
    /// together. Otherwise it is built the same way as the two methods above.
    /// </summary>
    public string queryOutdepotSubClothingSum(DbReport db, object where, CloudParamEntity p)
    {
        var s = new SqlBuilderEntity(db);
        s.AddPowerDepot(p);
        s.AppendLine("with sub as ");
        s.AppendLine("(");
        s.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
        s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
        s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
        s.AppendLine("    FROM view_stock_records a,b_clothing b (NOLOCK)");
        s.AppendLine("    where a.formtype = 2 and a.clothing_id=b.id");
        // The depot scoping here depends on p.UserType exactly as in the style-only and
        // style-color methods.
        if (p.UserType == EnumUserType.U003)
        {
            s.AppendLine(string.Format("and a.depot_id='{0}'", Convert.ToString((object)p.Depot_Id).Replace("'", "''")));
        }
        else
        {
            s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
        }
        // Size is matched on b_clothing.size_id. The outer join to b_size then reads sizeid and
        // showorder for that same id.
        s.AppendLine("and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size");
        s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
        s.AppendLine(") ");
        s.AppendLine("SELECT e.formname,--业务类别");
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
        s.AppendLine("c.[st_year] ,");
        s.AppendLine("c.[st_month] ,");
        s.AppendLine("c.[st_dl] ,");
        s.AppendLine("c.[st_xl] ,");
        s.AppendLine("c.[st_cloth] ,");
        s.AppendLine("c.[st_xz] ,");
        s.AppendLine("c.[st_type] ,");
        s.AppendLine("c.[st_sex] ,");
        s.AppendLine("c.[st_pitch] ,");
        s.AppendLine("c.[st_patern] ,");
        s.AppendLine("c.[st_bd] ,");
        s.AppendLine("c.[st_selltype] ,");
        s.AppendLine("c.[st_form] ,");
        s.AppendLine("c.[st_stylist] ,");
        s.AppendLine("c.[st_price] ,");
        s.AppendLine("c.[unit],");
        s.AppendLine("c.[comment] AS style_comment");
        s.AppendLine("INTO @@temptable");
        s.AppendLine("FROM sub a");
        s.AppendLine("inner join u_outdepot b (NOLOCK) on a.bill_id=b.id");
        s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
        s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
        s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
        s.AppendLine("inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id");
        s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
        s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
        s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
        // Filtering on nums happens after every join, so a zero-quantity record is dropped even
        // when all its lookups succeed.
        s.AppendLine("where isnull(nums,0)!=0");
        s.Execute(where);
        return "FROM " + s.TableName + " as tb";
    }

    public string queryOutdepotSubDepotStyleSum(DbReport db, object where, CloudParamEntity p)
    {
        var s = new SqlBuilderEntity(db);
        s.AddPowerDepot(p);
        s.AppendLine("WITH sub as ");
        s.AppendLine("(");
        s.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
        s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
        s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
        s.AppendLine("    FROM view_stock_records a,b_clothing b (NOLOCK)");
        // The depot test is applied to the record's depot_id in view_stock_records. The depot_name
        // column, however, comes from the bill's depot, so the two can differ when a bill's depot
        // is not its records' depot.
        s.AppendLine("    where a.formtype = 2 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style ");
        // Uses the same inclusive sure_date range as every other method in this class.
        s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
        s.AppendLine(") ");
        s.AppendLine("SELECT e.formname,--业务类别");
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
        s.AppendLine("c.[st_year] ,");
        s.AppendLine("c.[st_month] ,");
        s.AppendLine("c.[st_dl] ,");
        s.AppendLine("c.[st_xl] ,");
        s.AppendLine("c.[st_cloth] ,");
        s.AppendLine("c.[st_xz] ,");
        s.AppendLine("c.[st_type] ,");
        s.AppendLine("c.[st_sex] ,");
        s.AppendLine("c.[st_pitch] ,");
        s.AppendLine("c.[st_patern] ,");
        s.AppendLine("c.[st_bd] ,");
        s.AppendLine("c.[st_selltype] ,");
        s.AppendLine("c.[st_form] ,");
        s.AppendLine("c.[st_stylist] ,");
        s.AppendLine("c.[st_price] ,");
        s.AppendLine("c.[unit],");
        s.AppendLine("c.[comment] AS style_comment");
        s.AppendLine("INTO @@temptable");
        s.AppendLine("FROM sub a");
        s.AppendLine("inner join u_outdepot b (NOLOCK) on a.bill_id=b.id");
        s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
        s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
        s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
        s.AppendLine("inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id");
        s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
        s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
        s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
        // As in the other methods, rows with a null or zero quantity are removed after the joins.
        s.AppendLine("where isnull(nums,0)!=0");
        s.Execute(where);
        return "FROM " + s.TableName + " as tb";
    }

    /// <summary>
    /// Adds a color test to the depot and style filters. Apart from the extra color check and a few
    /// lock hints, the SQL is the same as in queryOutdepotSubDepotStyleSum.
    /// </summary>
    public string queryOutdepotSubDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
    {
        var s = new SqlBuilderEntity(db);
        s.AddPowerDepot(p);
        s.AppendLine("WITH sub as ");
        s.AppendLine("(");
        s.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
        s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
        s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
        s.AppendLine("    FROM view_stock_records a,b_clothing b(NOLOCK)");
        // Depot, style and color must all match on the same record. A record in the right depot
        // and style but another color is excluded.
        s.AppendLine("    where a.formtype = 2 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color");
        s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
        s.AppendLine(") ");
        s.AppendLine("SELECT e.formname,--业务类别");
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
        s.AppendLine("h.[name] AS brand_name ,");
        s.AppendLine("c.[st_year] ,");
        s.AppendLine("c.[st_month] ,");
        s.AppendLine("c.[st_dl] ,");
        s.AppendLine("c.[st_xl] ,");
        s.AppendLine("c.[st_cloth] ,");
        s.AppendLine("c.[st_xz] ,");
        s.AppendLine("c.[st_type] ,");
        s.AppendLine("c.[st_sex] ,");
        s.AppendLine("c.[st_pitch] ,");
        s.AppendLine("c.[st_patern] ,");
        s.AppendLine("c.[st_bd] ,");
        s.AppendLine("c.[st_selltype] ,");
        s.AppendLine("c.[st_form] ,");
        s.AppendLine("c.[st_stylist] ,");
        s.AppendLine("c.[st_price] ,");
        s.AppendLine("c.[unit],");
        s.AppendLine("c.[comment] AS style_comment");
        s.AppendLine("INTO @@temptable");
        s.AppendLine("FROM sub a");
        s.AppendLine("inner join u_outdepot b(NOLOCK) on a.bill_id=b.id");
        s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
        s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
        // view_formtype is read with NOLOCK only in this method. The hint changes locking
        // behavior, not which rows the left join matches.
        s.AppendLine("left join view_formtype e (NOLOCK) on a.formtype=e.formtype");
        s.AppendLine("inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id");
        s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
        s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
        s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
        s.AppendLine("where isnull(nums,0)!=0");
        // Runs the statement and then returns the clause that names the filled table.
        s.Execute(where);
        return "FROM " + s.TableName + " as tb";
    }

    /// <summary>
    /// Depot, style, color and size together pin down one clothing item in one depot.
    /// </summary>
    public string queryOutdepotSubDepotClothingSum(DbReport db, object where, CloudParamEntity p)
    {
        var s = new SqlBuilderEntity(db);
        s.AddPowerDepot(p);
        s.AppendLine("WITH sub as ");
        s.AppendLine("(");
        s.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
        s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
        s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
        s.AppendLine("    FROM view_stock_records a,b_clothing b (NOLOCK)");
        // If any of the five @filter_ values is null, the equality tests match nothing and the
        // report comes back empty.
        s.AppendLine("    where a.formtype = 2 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size");
        s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
        s.AppendLine(") ");
        s.AppendLine("SELECT e.formname,--业务类别");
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
        s.AppendLine("c.[st_year] ,");
        s.AppendLine("c.[st_month] ,");
        s.AppendLine("c.[st_dl] ,");
        s.AppendLine("c.[st_xl] ,");
        s.AppendLine("c.[st_cloth] ,");
        s.AppendLine("c.[st_xz] ,");
        s.AppendLine("c.[st_type] ,");
        s.AppendLine("c.[st_sex] ,");
        s.AppendLine("c.[st_pitch] ,");
        s.AppendLine("c.[st_patern] ,");
        s.AppendLine("c.[st_bd] ,");
        s.AppendLine("c.[st_selltype] ,");
        s.AppendLine("c.[st_form] ,");
        s.AppendLine("c.[st_stylist] ,");
        s.AppendLine("c.[st_price] ,");
        s.AppendLine("c.[unit],");
        s.AppendLine("c.[comment] AS style_comment");
        s.AppendLine("INTO @@temptable");
        s.AppendLine("FROM sub a");
        s.AppendLine("inner join u_outdepot b (NOLOCK) on a.bill_id=b.id");
        s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
        s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
        // This is the only outer join, so a missing formtype description never removes a row.
        s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
        s.AppendLine("inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id");
        s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
        s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
        s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
        s.AppendLine("where isnull(nums,0)!=0");
        s.Execute(where);
        return "FROM " + s.TableName + " as tb";
    }

    public string queryOutdepotSubMerchantClothingSum(DbReport db, object where, CloudParamEntity p)
    {
        var s = new SqlBuilderEntity(db);
        s.AddPowerDepot(p);
        s.AppendLine("WITH sub as ");
        s.AppendLine("(");
        s.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
        s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
        s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
        // Unlike the earlier methods, clothing and depot are left-joined here. The WHERE tests on
        // b and c still reject any row where either join found nothing, because those columns are
        // then null.
        s.AppendLine("    FROM view_stock_records a");
        s.AppendLine("    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id");
        // Inside sub, c is b_depot. The outer query reuses the alias c for b_style, which is a
        // separate scope.
        s.AppendLine("    LEFT JOIN b_depot c (NOLOCK) ON a.depot_id=c.id");
        // The merchant is matched on the depot of the stock record, not on the bill's depot that
        // the outer query reports as depot_name.
        s.AppendLine("	where a.formtype = 2 AND c.merchant_id=@filter_merchant  AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size");
        s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
        s.AppendLine(") ");
        s.AppendLine("SELECT e.formname,--业务类别");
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
        s.AppendLine("c.[st_year] ,");
        s.AppendLine("c.[st_month] ,");
        s.AppendLine("c.[st_dl] ,");
        s.AppendLine("c.[st_xl] ,");
        s.AppendLine("c.[st_cloth] ,");
        s.AppendLine("c.[st_xz] ,");
        s.AppendLine("c.[st_type] ,");
        s.AppendLine("c.[st_sex] ,");
        s.AppendLine("c.[st_pitch] ,");
        s.AppendLine("c.[st_patern] ,");
        s.AppendLine("c.[st_bd] ,");
        s.AppendLine("c.[st_selltype] ,");
        s.AppendLine("c.[st_form] ,");
        s.AppendLine("c.[st_stylist] ,");
        s.AppendLine("c.[st_price] ,");
        s.AppendLine("c.[unit],");
        s.AppendLine("c.[comment] AS style_comment");
        s.AppendLine("INTO @@temptable");
        s.AppendLine("FROM sub a");
        // Here b is u_outdepot again, joined through the bill_id that sub carried from the record.
        s.AppendLine("inner join u_outdepot b (NOLOCK) on a.bill_id=b.id");
        s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
        s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
        s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
        s.AppendLine("inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id");
        s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
        s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
        s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
        s.AppendLine("where isnull(nums,0)!=0");
        s.Execute(where);
        // Callers get the same FROM clause shape as from the other seven methods.
        return "FROM " + s.TableName + " as tb";
    }

    /// <summary>
    /// Built the same way as queryOutdepotSubMerchantClothingSum, except that depots are chosen by
    /// the province column of b_depot instead of by merchant.
    /// </summary>
    public string queryOutdepotSubProvinceClothingSum(DbReport db, object where, CloudParamEntity p)
    {
        var s = new SqlBuilderEntity(db);
        s.AddPowerDepot(p);
        s.AppendLine("WITH sub as ");
        s.AppendLine("(");
        s.AppendLine("    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,");
        s.AppendLine("        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,");
        s.AppendLine("        a.discount,a.s_price,a.nums*a.s_price as spsums");
        s.AppendLine("	FROM view_stock_records a");
        s.AppendLine("    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id");
        s.AppendLine("    LEFT JOIN b_depot c (NOLOCK) ON a.depot_id=c.id");
        // The province is read from the record's depot through b_depot.st_province. A null
        // st_province never equals @filter_province, so such depots contribute nothing.
        s.AppendLine("    where a.formtype = 2 AND c.st_province=@filter_province  AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size");
        s.AppendLine("    and a.sure_date between @filter_begdate and @filter_enddate");
        s.AppendLine(") ");
        s.AppendLine("SELECT e.formname,--业务类别");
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
        s.AppendLine("c.[st_year] ,");
        s.AppendLine("c.[st_month] ,");
        s.AppendLine("c.[st_dl] ,");
        s.AppendLine("c.[st_xl] ,");
        s.AppendLine("c.[st_cloth] ,");
        s.AppendLine("c.[st_xz] ,");
        s.AppendLine("c.[st_type] ,");
        s.AppendLine("c.[st_sex] ,");
        s.AppendLine("c.[st_pitch] ,");
        s.AppendLine("c.[st_patern] ,");
        s.AppendLine("c.[st_bd] ,");
        s.AppendLine("c.[st_selltype] ,");
        s.AppendLine("c.[st_form] ,");
        s.AppendLine("c.[st_stylist] ,");
        s.AppendLine("c.[st_price] ,");
        s.AppendLine("c.[unit],");
        s.AppendLine("c.[comment] AS style_comment");
        s.AppendLine("INTO @@temptable");
        s.AppendLine("FROM sub a");
        s.AppendLine("inner join u_outdepot b (NOLOCK) on a.bill_id=b.id");
        s.AppendLine("inner join b_style c (NOLOCK) on a.style_id=c.id");
        s.AppendLine("inner join b_depot d (NOLOCK) on b.depot_id=d.id");
        // The formtype description join stays a left join here, so rows survive even without a
        // view_formtype match.
        s.AppendLine("left join view_formtype e on a.formtype=e.formtype");
        s.AppendLine("inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id");
        s.AppendLine("inner join b_size f (NOLOCK) on a.size_id=f.id");
        s.AppendLine("inner join b_color g (NOLOCK) on a.color_id=g.id");
        s.AppendLine("inner join b_looksub h (NOLOCK) on c.brand_id=h.id");
        s.AppendLine("where isnull(nums,0)!=0");
        // where is passed to Execute together with the statement built above.
        s.Execute(where);
        // As in every method here, only the FROM clause over s.TableName is returned, never the
        // rows themselves.
        return "FROM " + s.TableName + " as tb";
    }



}
}
