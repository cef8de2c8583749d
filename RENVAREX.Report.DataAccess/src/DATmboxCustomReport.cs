/*
 * Builds the temporary tables behind a custom report over u_tmbox and u_tmboxsub rows, and each
 * method runs one SELECT ... INTO whose target table name comes from the caller. InsertMainIdTemp
 * must run first: it selects u_tmbox ids into main_id by state, date and permission filters, then
 * removes rows whose linked document fails its own checks. InsertSubIdTemp then derives sub_id
 * from main_id. The other methods read main_id or sub_id and add the columns the caller listed in
 * arr_fieldname, picking entries by their "table" value. Each column name passes through
 * ColumnName before it is spliced into SQL, and no target table may exist beforehand.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Cloud.Public;
using Cloud.Public.Entity;



namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// The class has no fields, and every method takes the DbFactory and table names as arguments.
    /// The only state the methods share is the tables their statements create, which later calls
    /// read back by the names the caller passes.
    /// </summary>
    public class DATmboxCustomReport
    {
        #region 营销-市场-门店物流自定义报表
        //初始ID
        public void InsertMainIdTemp(DbFactory db, CloudParamEntity p, DbArray arr_fieldname, string main_id)
        {
            // Builds the SQL for the state and date filters first. One batch then selects the
            // permitted u_tmbox rows into main_id and deletes the rows whose linked document fails
            // its dtype-specific check. The resulting table holds id, depot_id, cz_id and dtype
            // for the later methods.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            // The three permission calls come before any SQL is appended. The batch below joins
            // #supp, #setdpt and #getdpt, so each of them must exist when the batch runs.
            sqlBuilder.AddPowerSupplier(p);
            sqlBuilder.AddPowerSetdpt(p);
            sqlBuilder.AddPowerGetdpt(p);
            // Collects extra conditions, each starting with AND, for the WHERE 1 = 1 clause below.
            // If nothing is added, the SELECT keeps every row that passes the #getdpt join.
            StringBuilder sbFormType = new StringBuilder();
            // The state filters are skipped only when filter_all_form is exactly "True". Any other
            // value lets filter_formtype pick a condition.
            if (p.Get("filter_all_form").Value != "True")
            {
                // chk_sure and sure are only ever compared with zero. Code 1 keeps rows with
                // chk_sure above zero, whatever sure holds. A filter_formtype outside 1 to 5 adds
                // no condition.
                if (p.Get("filter_formtype").Value == "1")//已审
                {
                    sbFormType.AppendLine("AND a.chk_sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "2")//已验
                {
                    sbFormType.AppendLine("AND a.sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "3")//已审未验
                {
                    // Code 3 uses both columns: a row with chk_sure 1 and sure 0 passes, but a row
                    // with chk_sure 1 and sure 1 does not.
                    sbFormType.AppendLine("AND a.chk_sure > 0 AND a.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "4")//未验
                {
                    // Code 4 ignores chk_sure, while code 5 requires both columns to be zero.
                    sbFormType.AppendLine("AND a.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "5")//未审未验
                {
                    sbFormType.AppendLine("AND a.chk_sure = 0 AND a.sure = 0");
                }
            }
            // The date type picks which column is bounded by the begin and end dates, and BETWEEN
            // includes both ends. These are separate ifs, but their values are distinct, so at
            // most one applies. Any other value leaves the dates unfiltered.
            if (p.Get("filter_datetype").Value == "0")//验收日期
            {
                sbFormType.AppendLine("AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "1")//审核日期
            {
                sbFormType.AppendLine("AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "2")//制单日期
            {
                sbFormType.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            // main_id is spliced in as a table name, and SELECT INTO creates that table. ISNULL
            // turns a null dtype into 0, so such rows face the u_sell check. Each DELETE removes
            // rows of one dtype whose cz_id has no document in its source table within the
            // permitted departments. For example, a dtype 1 row survives only if u_indepot holds
            // that cz_id with a supplier in #supp and a depot in #getdpt. Dtypes 3 and 4 share
            // u_move, 5 and 6 share u_msell, and 9 and 11 differ only on d_type. Rows with a dtype
            // outside 0 to 12 are never deleted.
            sqlBuilder.Sql.AppendLine(@"
SELECT a.id,a.depot_id,a.cz_id,ISNULL(a.dtype,0) AS dtype
INTO " + main_id + $@"
FROM dbo.u_tmbox AS a (NOLOCK)
INNER JOIN #getdpt AS t1 ON a.depot_id = t1.id
WHERE 1 = 1 {sbFormType}

--删除发货单
DELETE a
FROM " + main_id + @" AS a
WHERE NOT EXISTS(
	SELECT TOP 1 1 
	FROM u_sell AS t1 
    INNER JOIN #setdpt AS t2 ON t1.setdepot_id = t2.id
    INNER JOIN #getdpt AS t3 ON t1.depot_id = t3.id
	WHERE a.cz_id = t1.id 
)
AND a.dtype = 0

--删除入库单
DELETE a
FROM " + main_id + @" AS a
WHERE NOT EXISTS(
	SELECT TOP 1 1 
	FROM u_indepot AS t1 
    INNER JOIN #supp AS t2 ON t1.supplier_id = t2.id
    INNER JOIN #getdpt AS t3 ON t1.depot_id = t3.id
	WHERE a.cz_id = t1.id 
)
AND a.dtype = 1

--删除退厂单
DELETE a
FROM " + main_id + @" AS a
WHERE NOT EXISTS(
	SELECT TOP 1 1 
	FROM u_outdepot AS t1 
    INNER JOIN #supp AS t2 ON t1.supplier_id = t2.id
    INNER JOIN #getdpt AS t3 ON t1.depot_id = t3.id
	WHERE a.cz_id = t1.id 
)
AND a.dtype = 2

--删除同区调拨发货
DELETE a
FROM " + main_id + @" AS a
WHERE NOT EXISTS(
	SELECT top 1 1
	FROM u_move AS t1 
    INNER JOIN #setdpt AS t2 ON t1.setdepot_id = t2.id
    INNER JOIN #getdpt AS t3 ON t1.depot_id = t3.id
	WHERE a.cz_id = t1.id 
)
AND a.dtype = 3

--删除同区调拨收货
DELETE a
FROM " + main_id + @" AS a
WHERE NOT EXISTS(
	SELECT top 1 1
	FROM u_move AS t1 
    INNER JOIN #setdpt AS t2 ON t1.setdepot_id = t2.id
    INNER JOIN #getdpt AS t3 ON t1.depot_id = t3.id
	WHERE a.cz_id = t1.id 
)
AND a.dtype = 4

--删除跨区调拨发货
DELETE a
FROM " + main_id + @" AS a
WHERE NOT EXISTS(
	SELECT top 1 1
	FROM u_msell AS t1 
    INNER JOIN #setdpt AS t2 ON t1.setdepot_id = t2.id
    INNER JOIN #getdpt AS t3 ON t1.depot_id = t3.id
	WHERE a.cz_id = t1.id 
)
AND a.dtype = 5

--删除跨区调拨收货
DELETE a
FROM " + main_id + @" AS a
WHERE NOT EXISTS(
	SELECT top 1 1
	FROM u_msell AS t1 
    INNER JOIN #setdpt AS t2 ON t1.setdepot_id = t2.id
    INNER JOIN #getdpt AS t3 ON t1.depot_id = t3.id
	WHERE a.cz_id = t1.id 
)
AND a.dtype = 6

--删除退货发货
DELETE a
FROM " + main_id + @" AS a
WHERE NOT EXISTS(
	SELECT top 1 1
	FROM u_outindentset AS t1 
    INNER JOIN #setdpt AS t2 ON t1.setdepot_id = t2.id
    INNER JOIN #getdpt AS t3 ON t1.depot_id = t3.id
	WHERE a.cz_id = t1.id 
)
AND a.dtype = 7

--删除退货收货
DELETE a
FROM " + main_id + @" AS a
WHERE NOT EXISTS(
	SELECT top 1 1
	FROM u_outindent AS t1 
    INNER JOIN #setdpt AS t2 ON t1.setdepot_id = t2.id
    INNER JOIN #getdpt AS t3 ON t1.depot_id = t3.id
	WHERE a.cz_id = t1.id 
)
AND a.dtype = 8

--删除退货申请
DELETE a
FROM " + main_id + @" AS a
WHERE NOT EXISTS(
	SELECT top 1 1
	FROM u_outindentsq AS t1 
    INNER JOIN #setdpt AS t2 ON t1.setdepot_id = t2.id
    INNER JOIN #getdpt AS t3 ON t1.depot_id = t3.id
	WHERE a.cz_id = t1.id 
    AND t1.d_type = 0
)
AND a.dtype = 9

--删除合并发货
DELETE a
FROM " + main_id + @" AS a
WHERE NOT EXISTS(
	SELECT top 1 1
	FROM u_selljh AS t1 
    INNER JOIN #setdpt AS t2 ON t1.setdepot_id = t2.id
    INNER JOIN #getdpt AS t3 ON t1.depot_id = t3.id
	WHERE a.cz_id = t1.id 
)
AND a.dtype = 10

--删除特殊申请
DELETE a
FROM " + main_id + @" AS a
WHERE NOT EXISTS(
	SELECT top 1 1
	FROM u_outindentsq AS t1 
    INNER JOIN #setdpt AS t2 ON t1.setdepot_id = t2.id
    INNER JOIN #getdpt AS t3 ON t1.depot_id = t3.id
	WHERE a.cz_id = t1.id 
    AND t1.d_type = 1
)
AND a.dtype = 11

--删除盘点
DELETE a
FROM " + main_id + @" AS a
WHERE NOT EXISTS(
	SELECT top 1 1
	FROM u_inventory AS t1 
    INNER JOIN #setdpt AS t2 ON t1.depot_id = t2.id
	WHERE a.cz_id = t1.id 
)
AND a.dtype = 12");
                // The whole batch runs at once, so the deletions see the table just created. Both
                // dates are always passed as parameters, even when filter_datetype adds no BETWEEN
                // that uses them.
                sqlBuilder.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
        }
        /// <summary>
        /// 子ID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_id"></param>
        /// <param name="p"></param>
        /// <param name="arr_fieldname"></param>
        /// <param name="sub_id"></param>
        public void InsertSubIdTemp(DbFactory db, string main_id, CloudParamEntity p, DbArray arr_fieldname, string sub_id)
        {
            // Builds sub_id from u_tmboxsub rows whose code is an id in main_id, so
            // InsertMainIdTemp must run first. The b_clothing join adds style, color and size ids,
            // and the #sty join keeps only permitted styles. ISNULL makes a null nums count as 0,
            // so lines with a null or zero quantity are both dropped.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            // Called before the SQL is appended, because the query below joins #sty.
            sqlBuilder.AddPowerStyle(p);
            sqlBuilder.Sql.AppendLine(@"
SELECT a.id,a.code,b.id AS clothing_id,b.style_id,b.color_id,b.size_id
INTO " + sub_id + @"
FROM dbo.u_tmboxsub AS a (NOLOCK)
INNER JOIN " + main_id + @" AS t1 ON a.code = t1.id
INNER JOIN b_clothing AS b (NOLOCK) ON a.clothing_id = b.id
INNER JOIN #sty AS t2 ON b.style_id = t2.id
WHERE ISNULL(a.nums,0) != 0");
            // No parameters are needed, since every value in this query is a column or a spliced
            // table name.
            sqlBuilder.Execute(new { });
        }
        /// <summary>
        /// 消息主表临时表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <param name="arr_fieldname"></param>
        /// <param name="tmbox"></param>
        public void InsertMainTemp(DbFactory db, string main_id, CloudParamEntity p, DbArray arr_fieldname, string tmbox)
        {
            // Copies the chosen u_tmbox columns for every id in main_id into tmbox. a.id always
            // comes first, so the table can be joined back by id.
            var select_import_columns = "a.id,";

            // Only entries whose table is "u_tmbox" count here. Each column name goes through
            // ColumnName, which throws ArgumentException before any SQL runs if the name is not a
            // plain identifier.
            var filed_u_tmbox = arr_fieldname.Where(v => v.GetString("table") == "u_tmbox")
                .Select(v => "a." + ColumnName(v.GetString("column")));
            select_import_columns += string.Join(",", filed_u_tmbox);
            // A trailing comma is added only when columns were joined, so the next line can always
            // cut at the last comma. With columns code and comment, the list goes from
            // "a.id,a.code,a.comment," to "a.id,a.code,a.comment". With no columns, it goes from
            // "a.id," to "a.id".
            select_import_columns += filed_u_tmbox.Count() == 0 ? "" : ",";
            select_import_columns = select_import_columns.Substring(0, select_import_columns.LastIndexOf(","));

            StringBuilder sb = new StringBuilder();
            // The inner join on main_id limits the copy to ids that survived its filters and
            // deletions.
            sb.AppendLine(@"
SELECT " + select_import_columns + @"
INTO " + tmbox + @"
FROM dbo.u_tmbox AS a (NOLOCK)
INNER JOIN " + main_id + " AS b ON a.id = b.id");
            db.Execute(sb.ToString(), new { });
        }
        /// <summary>
        /// 消息子表临时表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sub_id"></param>
        /// <param name="p"></param>
        /// <param name="arr_fieldname"></param>
        /// <param name="tmboxsub"></param>
        public void InsertMainSubTemp(DbFactory db, string sub_id, CloudParamEntity p, DbArray arr_fieldname, string tmboxsub)
        {
            // Copies the chosen u_tmboxsub columns for every id in sub_id into tmboxsub. Two
            // computed amount columns are also available on request.
            var select_import_columns = "a.id,";

            var filed_u_tmboxsub = arr_fieldname.Where(v => v.GetString("table") == "u_tmboxsub")
                .Select(v => "a." + ColumnName(v.GetString("column")));
            select_import_columns += string.Join(",", filed_u_tmboxsub);
            // The trailing comma stays through the rewrites below and is cut afterwards, the same
            // way as in InsertMainTemp.
            select_import_columns += filed_u_tmboxsub.Count() == 0 ? "" : ",";

            var joinSql = "";
            // st_xpsums and st_jpsums are not read from u_tmboxsub. When either is requested, it
            // is computed as quantity times a style price, which needs the b_style join set below.
            // That join is added even if only one of the two is requested.
            if (select_import_columns.Contains("st_xpsums") || select_import_columns.Contains("st_jpsums"))
            {
                var regex = new Regex("a.st_xpsums");
                // With fields nums and st_xpsums, "a.id,a.nums,a.st_xpsums," becomes
                // "a.id,a.nums,a.nums * b.x_price AS st_xpsums,". The output column keeps the name
                // the caller asked for.
                select_import_columns = regex.Replace(select_import_columns, "a.nums * b.x_price AS st_xpsums");
                regex = new Regex("a.st_jpsums");
                select_import_columns = regex.Replace(select_import_columns, "a.nums * b.j_price AS st_jpsums");
                // A LEFT JOIN keeps detail rows whose style has no b_style match, and their
                // computed amounts are then null. t1.style_id comes from sub_id, which
                // InsertSubIdTemp filled from b_clothing.
                joinSql = "LEFT JOIN b_style AS b (NOLOCK) ON t1.style_id = b.id";
            }
            select_import_columns = select_import_columns.Substring(0, select_import_columns.LastIndexOf(","));

            StringBuilder sb = new StringBuilder();
            // Here a is u_tmboxsub and t1 is sub_id, so only detail ids already filtered by
            // InsertSubIdTemp are copied.
            sb.AppendLine(@"
SELECT " + select_import_columns + @" 
INTO " + tmboxsub + @"
FROM dbo.u_tmboxsub AS a (NOLOCK)
INNER JOIN " + sub_id + @" AS t1 ON a.id = t1.id");
            // joinSql is empty unless a price column was requested. In that case it supplies the
            // alias b that the rewritten expressions use.
            sb.AppendLine($"{joinSql}");
            db.Execute(sb.ToString(), new { });
        }
        /// <summary>
        /// 消息行为表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_id"></param>
        /// <param name="sub_id"></param>
        /// <param name="p"></param>
        /// <param name="arr_fieldname"></param>
        /// <param name="business"></param>
        public void InsertBusinessTemp(DbFactory db, string main_id, string sub_id, CloudParamEntity p, DbArray arr_fieldname, string business)
        {
            // Builds one row per document linked from main_id, taking the caller's "business"
            // columns from the source table that each row's dtype selects. b.id is the main_id id,
            // so the result joins back to tmbox by id.
            var select_import_columns = "b.id,";

            var filed_u_business = arr_fieldname.Where(v => v.GetString("table") == "business")
                .Select(v => "a." + ColumnName(v.GetString("column")));
            select_import_columns += string.Join(",", filed_u_business);
            select_import_columns += filed_u_business.Count() == 0 ? "" : ",";
            select_import_columns = select_import_columns.Substring(0, select_import_columns.LastIndexOf(","));

            // Keeps the list as it was before rewriting. The choice of which joins to add reads
            // this copy, and every INSERT after the first uses it as its column list.
            var oldSelectSql = select_import_columns;
            // Each requested derived column is rewritten into an expression on a joined alias. d
            // is the sending side, e is the depot, a supplies the document's own code, bill and
            // comment, c supplies a style comment, and f supplies express data. The SQL below adds
            // the joins that define d, e, c and f only when a matching name is in the original
            // list.
            if (select_import_columns.Contains("setdepotid") || select_import_columns.Contains("setdepot_name"))
            {
                select_import_columns = new Regex("a.setdepotid").Replace(select_import_columns, "d.depotid AS setdepotid");
                select_import_columns = new Regex("a.setdepot_name").Replace(select_import_columns, "d.s_name AS setdepot_name");
            }
            if (select_import_columns.Contains("depotid") || select_import_columns.Contains("depot_name"))
            {
                select_import_columns = new Regex("a.depotid").Replace(select_import_columns, "e.depotid AS depotid");
                select_import_columns = new Regex("a.depot_name").Replace(select_import_columns, "e.s_name AS depot_name");
            }
            if (select_import_columns.Contains("type_code") || select_import_columns.Contains("type_bill") || select_import_columns.Contains("type_comment"))
            {
                // type_code, type_bill and type_comment read the code, bill and comment columns of
                // each document table, but keep the type_ names as output column names.
                select_import_columns = new Regex("a.type_code").Replace(select_import_columns, "a.code AS type_code");
                select_import_columns = new Regex("a.type_bill").Replace(select_import_columns, "a.bill AS type_bill");
                select_import_columns = new Regex("a.type_comment").Replace(select_import_columns, "a.comment AS type_comment");
            }
            if (select_import_columns.Contains("style_comment"))
            {
                select_import_columns = new Regex("a.style_comment").Replace(select_import_columns, "c.comment AS style_comment");
            }
            if (oldSelectSql.Contains("exp_set_name") || oldSelectSql.Contains("exp_set_date"))
            {
                select_import_columns = new Regex("a.exp_set_name").Replace(select_import_columns, "f.set_name AS exp_set_name");
                select_import_columns = new Regex("a.exp_set_date").Replace(select_import_columns, "f.set_date AS exp_set_date");
            }

            StringBuilder sb = new StringBuilder();
            // The first statement drops any earlier #temp_main and creates it by SELECT INTO from
            // the dtype 0 rows, which fixes the column names and types for the inserts that
            // follow. Every statement replaces m_type with its own label cast to VARCHAR(100), so
            // all the labels fit that column. For dtype 1 and 2, d comes from b_supplier. Dtype 10
            // has no style join and gets an empty style_comment. The final SELECT * INTO copies
            // #temp_main to the business table.
            sb.AppendLine($@"
--商品发货
IF OBJECT_ID('tempdb..#temp_main')<> 0 DROP TABLE #temp_main
SELECT {new Regex("a.m_type").Replace(select_import_columns, "CAST('商品发货' AS VARCHAR(100)) AS m_type")}
INTO #temp_main
FROM u_sell AS a
INNER JOIN " + main_id + $@" AS b ON a.id = b.cz_id
{(oldSelectSql.Contains("style_comment") ? $@"LEFT JOIN (
    SELECT k1.code,MAX(comment) AS comment 
    FROM dbo.u_sellstyle AS k1 (NOLOCK) 
    INNER JOIN {sub_id} AS k2 ON k1.code = k2.id AND k1.style_id = k2.style_id
    GROUP BY k1.code
) AS c ON c.code = a.id" : "")}
{(oldSelectSql.Contains("setdepotid") || oldSelectSql.Contains("setdepot_name") ? "LEFT JOIN b_depot AS d (NOLOCK) ON a.setdepot_id = d.id" : "")}
{(oldSelectSql.Contains("depotid") || oldSelectSql.Contains("depot_name") ? "LEFT JOIN b_depot AS e (NOLOCK) ON a.depot_id = e.id" : "")}
{(oldSelectSql.Contains("exp_set_name") || oldSelectSql.Contains("exp_set_date") ? "LEFT JOIN dbo.u_express AS f ON a.id = f.cz_id" : "")}
WHERE b.dtype = 0

--商品入库
INSERT INTO #temp_main(" + oldSelectSql + $@")
SELECT {new Regex("d.s_name AS setdepot_name").Replace(new Regex("d.depotid AS setdepotid").Replace(new Regex("a.m_type").Replace(select_import_columns, "CAST('商品入库' AS VARCHAR(100)) AS m_type")
    , "d.supplierid AS setdepotid"),"d.s_name AS setdepot_name")}
FROM u_indepot AS a
INNER JOIN " + main_id + $@" AS b ON a.id = b.cz_id
{(oldSelectSql.Contains("style_comment") ? $@"LEFT JOIN (
    SELECT k1.code,MAX(comment) AS comment 
    FROM dbo.u_indepotstyle AS k1 (NOLOCK) 
    INNER JOIN {sub_id} AS k2 ON k1.code = k2.id AND k1.style_id = k2.style_id
    GROUP BY k1.code
) AS c ON c.code = a.id" : "")}
{(oldSelectSql.Contains("setdepotid") || oldSelectSql.Contains("setdepot_name") ? "LEFT JOIN b_supplier AS d (NOLOCK) ON a.supplier_id = d.id" : "")}
{(oldSelectSql.Contains("depotid") || oldSelectSql.Contains("depot_name") ? "LEFT JOIN b_depot AS e (NOLOCK) ON a.depot_id = e.id" : "")}
{(oldSelectSql.Contains("exp_set_name") || oldSelectSql.Contains("exp_set_date") ? "LEFT JOIN dbo.u_express AS f ON a.id = f.cz_id" : "")}
WHERE b.dtype = 1

--商品退厂
INSERT INTO #temp_main(" + oldSelectSql + $@")
SELECT {new Regex("d.s_name AS setdepot_name").Replace(new Regex("d.depotid AS setdepotid").Replace(new Regex("a.m_type").Replace(select_import_columns, "CAST('商品退厂' AS VARCHAR(100)) AS m_type")
    , "d.supplierid AS setdepotid"), "d.s_name AS setdepot_name")}
FROM u_outdepot AS a
INNER JOIN " + main_id + $@" AS b ON a.id = b.cz_id
{(oldSelectSql.Contains("style_comment") ? $@"LEFT JOIN (
    SELECT k1.code,MAX(comment) AS comment 
    FROM dbo.u_outdepotstyle AS k1 (NOLOCK) 
    INNER JOIN {sub_id} AS k2 ON k1.code = k2.id AND k1.style_id = k2.style_id
    GROUP BY k1.code
) AS c ON c.code = a.id" : "")}
{(oldSelectSql.Contains("setdepotid") || oldSelectSql.Contains("setdepot_name") ? "LEFT JOIN b_supplier AS d (NOLOCK) ON a.supplier_id = d.id" : "")}
{(oldSelectSql.Contains("depotid") || oldSelectSql.Contains("depot_name") ? "LEFT JOIN b_depot AS e (NOLOCK) ON a.depot_id = e.id" : "")}
{(oldSelectSql.Contains("exp_set_name") || oldSelectSql.Contains("exp_set_date") ? "LEFT JOIN dbo.u_express AS f ON a.id = f.cz_id" : "")}
WHERE b.dtype = 2

--仓店调拨发货
INSERT INTO #temp_main(" + oldSelectSql + $@")
SELECT {new Regex("a.m_type").Replace(select_import_columns, "CAST('仓店调拨发货' AS VARCHAR(100)) AS m_type")}
FROM u_move AS a
INNER JOIN " + main_id + $@" AS b ON a.id = b.cz_id
{(oldSelectSql.Contains("style_comment") ? $@"LEFT JOIN (
    SELECT k1.code,MAX(comment) AS comment 
    FROM dbo.u_movestyle AS k1 (NOLOCK) 
    INNER JOIN {sub_id} AS k2 ON k1.code = k2.id AND k1.style_id = k2.style_id
    GROUP BY k1.code
) AS c ON c.code = a.id" : "")}
{(oldSelectSql.Contains("setdepotid") || oldSelectSql.Contains("setdepot_name") ? "LEFT JOIN b_depot AS d (NOLOCK) ON a.setdepot_id = d.id" : "")}
{(oldSelectSql.Contains("depotid") || oldSelectSql.Contains("depot_name") ? "LEFT JOIN b_depot AS e (NOLOCK) ON a.depot_id = e.id" : "")}
{(oldSelectSql.Contains("exp_set_name") || oldSelectSql.Contains("exp_set_date") ? "LEFT JOIN dbo.u_express AS f ON a.id = f.cz_id" : "")}
WHERE b.dtype = 3

--仓店调拨收货
INSERT INTO #temp_main(" + oldSelectSql + $@")
SELECT {new Regex("a.m_type").Replace(select_import_columns, "CAST('仓店调拨收货' AS VARCHAR(100)) AS m_type")}
FROM u_move AS a
INNER JOIN " + main_id + $@" AS b ON a.id = b.cz_id
{(oldSelectSql.Contains("setdepotid") || oldSelectSql.Contains("setdepot_name") ? "LEFT JOIN b_depot AS d (NOLOCK) ON a.setdepot_id = d.id" : "")}
{(oldSelectSql.Contains("depotid") || oldSelectSql.Contains("depot_name") ? "LEFT JOIN b_depot AS e (NOLOCK) ON a.depot_id = e.id" : "")}
{(oldSelectSql.Contains("style_comment") ? $@"LEFT JOIN (
    SELECT k1.code,MAX(comment) AS comment 
    FROM dbo.u_movestyle AS k1 (NOLOCK) 
    INNER JOIN {sub_id} AS k2 ON k1.code = k2.id AND k1.style_id = k2.style_id
    GROUP BY k1.code
) AS c ON c.code = a.id" : "")}
{(oldSelectSql.Contains("exp_set_name") || oldSelectSql.Contains("exp_set_date") ? "LEFT JOIN dbo.u_express AS f ON a.id = f.cz_id" : "")}
WHERE b.dtype = 4

--跨区调拨发货
INSERT INTO #temp_main(" + oldSelectSql + $@")
SELECT {new Regex("a.m_type").Replace(select_import_columns, "CAST('跨区调拨发货' AS VARCHAR(100)) AS m_type")}
FROM u_msell AS a
INNER JOIN " + main_id + $@" AS b ON a.id = b.cz_id
{(oldSelectSql.Contains("style_comment") ? $@"LEFT JOIN (
    SELECT k1.code,MAX(comment) AS comment 
    FROM dbo.u_msellstyle AS k1 (NOLOCK) 
    INNER JOIN {sub_id} AS k2 ON k1.code = k2.id AND k1.style_id = k2.style_id
    GROUP BY k1.code
) AS c ON c.code = a.id" : "")}
{(oldSelectSql.Contains("setdepotid") || oldSelectSql.Contains("setdepot_name") ? "LEFT JOIN b_depot AS d (NOLOCK) ON a.setdepot_id = d.id" : "")}
{(oldSelectSql.Contains("depotid") || oldSelectSql.Contains("depot_name") ? "LEFT JOIN b_depot AS e (NOLOCK) ON a.depot_id = e.id" : "")}
{(oldSelectSql.Contains("exp_set_name") || oldSelectSql.Contains("exp_set_date") ? "LEFT JOIN dbo.u_express AS f ON a.id = f.cz_id" : "")}
WHERE b.dtype = 5

--跨区调拨收货
INSERT INTO #temp_main(" + oldSelectSql + $@")
SELECT {new Regex("a.m_type").Replace(select_import_columns, "CAST('跨区调拨收货' AS VARCHAR(100)) AS m_type")}
FROM u_msell AS a
INNER JOIN " + main_id + $@" AS b ON a.id = b.cz_id
{(oldSelectSql.Contains("style_comment") ? $@"LEFT JOIN (
    SELECT k1.code,MAX(comment) AS comment 
    FROM dbo.u_msellstyle AS k1 (NOLOCK) 
    INNER JOIN {sub_id} AS k2 ON k1.code = k2.id AND k1.style_id = k2.style_id
    GROUP BY k1.code
) AS c ON c.code = a.id" : "")}
{(oldSelectSql.Contains("setdepotid") || oldSelectSql.Contains("setdepot_name") ? "LEFT JOIN b_depot AS d (NOLOCK) ON a.setdepot_id = d.id" : "")}
{(oldSelectSql.Contains("depotid") || oldSelectSql.Contains("depot_name") ? "LEFT JOIN b_depot AS e (NOLOCK) ON a.depot_id = e.id" : "")}
{(oldSelectSql.Contains("exp_set_name") || oldSelectSql.Contains("exp_set_date") ? "LEFT JOIN dbo.u_express AS f ON a.id = f.cz_id" : "")}
WHERE b.dtype = 6

--退货发货
INSERT INTO #temp_main(" + oldSelectSql + $@")
SELECT {new Regex("a.m_type").Replace(select_import_columns, "CAST('退货发货' AS VARCHAR(100)) AS m_type")}
FROM u_outindentset AS a
INNER JOIN " + main_id + $@" AS b ON a.id = b.cz_id
{(oldSelectSql.Contains("style_comment") ? $@"LEFT JOIN (
    SELECT k1.code,MAX(comment) AS comment 
    FROM dbo.u_outindentsetstyle AS k1 (NOLOCK) 
    INNER JOIN {sub_id} AS k2 ON k1.code = k2.id AND k1.style_id = k2.style_id
    GROUP BY k1.code
) AS c ON c.code = a.id" : "")}
{(oldSelectSql.Contains("setdepotid") || oldSelectSql.Contains("setdepot_name") ? "LEFT JOIN b_depot AS d (NOLOCK) ON a.setdepot_id = d.id" : "")}
{(oldSelectSql.Contains("depotid") || oldSelectSql.Contains("depot_name") ? "LEFT JOIN b_depot AS e (NOLOCK) ON a.depot_id = e.id" : "")}
{(oldSelectSql.Contains("exp_set_name") || oldSelectSql.Contains("exp_set_date") ? "LEFT JOIN dbo.u_express AS f ON a.id = f.cz_id" : "")}
WHERE b.dtype = 7

--退货收货单
INSERT INTO #temp_main(" + oldSelectSql + $@")
SELECT {new Regex("a.m_type").Replace(select_import_columns, "CAST('退货收货单' AS VARCHAR(100)) AS m_type")}
FROM u_outindent AS a
INNER JOIN " + main_id + $@" AS b ON a.id = b.cz_id
{(oldSelectSql.Contains("style_comment") ? $@"LEFT JOIN (
    SELECT k1.code,MAX(comment) AS comment 
    FROM dbo.u_outindentstyle AS k1 (NOLOCK) 
    INNER JOIN {sub_id} AS k2 ON k1.code = k2.id AND k1.style_id = k2.style_id
    GROUP BY k1.code
) AS c ON c.code = a.id" : "")}
{(oldSelectSql.Contains("setdepotid") || oldSelectSql.Contains("setdepot_name") ? "LEFT JOIN b_depot AS d (NOLOCK) ON a.setdepot_id = d.id" : "")}
{(oldSelectSql.Contains("depotid") || oldSelectSql.Contains("depot_name") ? "LEFT JOIN b_depot AS e (NOLOCK) ON a.depot_id = e.id" : "")}
{(oldSelectSql.Contains("exp_set_name") || oldSelectSql.Contains("exp_set_date") ? "LEFT JOIN dbo.u_express AS f ON a.id = f.cz_id" : "")}
WHERE b.dtype = 8

--正常退货申请
INSERT INTO #temp_main(" + oldSelectSql + $@")
SELECT {new Regex("a.m_type").Replace(select_import_columns, "CAST('正常退货申请' AS VARCHAR(100)) AS m_type")}
FROM u_outindentsq AS a
INNER JOIN " + main_id + $@" AS b ON a.id = b.cz_id
{(oldSelectSql.Contains("style_comment") ? $@"LEFT JOIN (
    SELECT k1.code,MAX(comment) AS comment 
    FROM dbo.u_outindentsqstyle AS k1 (NOLOCK) 
    INNER JOIN {sub_id} AS k2 ON k1.code = k2.id AND k1.style_id = k2.style_id
    GROUP BY k1.code
) AS c ON c.code = a.id" : "")}
{(oldSelectSql.Contains("setdepotid") || oldSelectSql.Contains("setdepot_name") ? "LEFT JOIN b_depot AS d (NOLOCK) ON a.setdepot_id = d.id" : "")}
{(oldSelectSql.Contains("depotid") || oldSelectSql.Contains("depot_name") ? "LEFT JOIN b_depot AS e (NOLOCK) ON a.depot_id = e.id" : "")}
{(oldSelectSql.Contains("exp_set_name") || oldSelectSql.Contains("exp_set_date") ? "LEFT JOIN dbo.u_express AS f ON a.id = f.cz_id" : "")}
WHERE b.dtype = 9 AND a.d_type = 0

--合并捡货单
INSERT INTO #temp_main(" + oldSelectSql + $@")
SELECT {(new Regex("c.comment AS style_comment")).Replace(new Regex("a.m_type").Replace(select_import_columns, "CAST('合并捡货单' AS VARCHAR(100)) AS m_type"), "'' AS style_comment")}
FROM u_selljh AS a
INNER JOIN " + main_id + $@" AS b ON a.id = b.cz_id
{(oldSelectSql.Contains("setdepotid") || oldSelectSql.Contains("setdepot_name") ? "LEFT JOIN b_depot AS d (NOLOCK) ON a.setdepot_id = d.id" : "")}
{(oldSelectSql.Contains("depotid") || oldSelectSql.Contains("depot_name") ? "LEFT JOIN b_depot AS e (NOLOCK) ON a.depot_id = e.id" : "")}
{(oldSelectSql.Contains("exp_set_name") || oldSelectSql.Contains("exp_set_date") ? "LEFT JOIN dbo.u_express AS f ON a.id = f.cz_id" : "")}
WHERE b.dtype = 10

--特殊退货申请
INSERT INTO #temp_main(" + oldSelectSql + $@")
SELECT {new Regex("a.m_type").Replace(select_import_columns, "CAST('特殊退货申请' AS VARCHAR(100)) AS m_type")}
FROM u_outindentsq AS a
INNER JOIN " + main_id + $@" AS b ON a.id = b.cz_id
{(oldSelectSql.Contains("style_comment") ? $@"LEFT JOIN (
    SELECT k1.code,MAX(comment) AS comment 
    FROM dbo.u_outindentsqstyle AS k1 (NOLOCK) 
    INNER JOIN {sub_id} AS k2 ON k1.code = k2.id AND k1.style_id = k2.style_id
    GROUP BY k1.code
) AS c ON c.code = a.id" : "")}
{(oldSelectSql.Contains("setdepotid") || oldSelectSql.Contains("setdepot_name") ? "LEFT JOIN b_depot AS d (NOLOCK) ON a.setdepot_id = d.id" : "")}
{(oldSelectSql.Contains("depotid") || oldSelectSql.Contains("depot_name") ? "LEFT JOIN b_depot AS e (NOLOCK) ON a.depot_id = e.id" : "")}
{(oldSelectSql.Contains("exp_set_name") || oldSelectSql.Contains("exp_set_date") ? "LEFT JOIN dbo.u_express AS f ON a.id = f.cz_id" : "")}
WHERE b.dtype = 11 AND a.d_type = 1

--盘点单
INSERT INTO #temp_main(" + oldSelectSql + $@")
SELECT {new Regex("a.m_type").Replace(select_import_columns, "CAST('盘点单' AS VARCHAR(100)) AS m_type")}
FROM u_inventory AS a
INNER JOIN " + main_id + $@" AS b ON a.id = b.cz_id
{(oldSelectSql.Contains("style_comment") ? $@"LEFT JOIN (
    SELECT k1.code,MAX(comment) AS comment 
    FROM dbo.u_inventorystyle AS k1 (NOLOCK) 
    INNER JOIN {sub_id} AS k2 ON k1.code = k2.id AND k1.style_id = k2.style_id
    GROUP BY k1.code
) AS c ON c.code = a.id" : "")}
{(oldSelectSql.Contains("setdepotid") || oldSelectSql.Contains("setdepot_name") ? "LEFT JOIN b_depot AS d (NOLOCK) ON a.depot_id = d.id" : "")}
{(oldSelectSql.Contains("depotid") || oldSelectSql.Contains("depot_name") ? "LEFT JOIN b_depot AS e (NOLOCK) ON a.depot_id = e.id" : "")}
{(oldSelectSql.Contains("exp_set_name") || oldSelectSql.Contains("exp_set_date") ? "LEFT JOIN dbo.u_express AS f ON a.id = f.cz_id" : "")}
WHERE b.dtype = 12

SELECT *
INTO {business}
FROM #temp_main");
            // In each style_comment subquery, grouping by document code with MAX(comment) over
            // styles in sub_id gives at most one row per document, so that join adds no rows. For
            // dtype 12, both d and e join b_depot on the document's depot_id.
            db.Execute(sb.ToString(), new { });
        }

        /// <summary>
        /// 消息款式表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sub_id"></param>
        /// <param name="p"></param>
        /// <param name="arr_fieldname"></param>
        /// <param name="base_style"></param>
        public void InsertMainClothingTemp(DbFactory db, string sub_id, CloudParamEntity p, DbArray arr_fieldname, string base_style)
        {
            // Builds base_style from sub_id with the caller's clothing, style, color and size
            // columns. Each of those tables is joined only when at least one of its columns is
            // requested.
            var select_import_columns = "a.id,";

            //款式条码表
            StringBuilder clothingSql = new StringBuilder();
            // Each of these joins is INNER, so once a table is joined, detail rows with no match
            // in it are left out of base_style.
            var filed_b_clothing = arr_fieldname.Where(v => v.GetString("table") == "b_clothing")
                .Select(v => "clothing." + ColumnName(v.GetString("column")));
            if (filed_b_clothing.Count() != 0)
            {
                select_import_columns += string.Join(",", filed_b_clothing) + ",";
                clothingSql.AppendLine("INNER JOIN b_clothing AS clothing (NOLOCK) ON clothing.id = a.clothing_id");
            }
            //款式
            filed_b_clothing = arr_fieldname.Where(v => v.GetString("table") == "b_style")
                .Select(v => "style." + ColumnName(v.GetString("column")));
            if (filed_b_clothing.Count() != 0)
            {
                select_import_columns += string.Join(",", filed_b_clothing) + ",";
                // Any style column also brings style.image_url, output as style_image_url.
                select_import_columns += "style.image_url AS style_image_url,";
                clothingSql.AppendLine("INNER JOIN b_style AS style (NOLOCK) ON style.id = a.style_id");
                // This test looks for brand_name among all requested columns, whatever their
                // table, but only the text style.brand_name is replaced. The b_looksub join is
                // LEFT, so a style without a brand keeps its row with a null brand_name.
                if (arr_fieldname.Exists(t => t.GetString("column") == "brand_name"))
                {
                    select_import_columns = select_import_columns.Replace("style.brand_name", "brand.name AS brand_name");
                    clothingSql.AppendLine("LEFT JOIN dbo.b_looksub AS brand (NOLOCK) ON brand.id = style.brand_id");
                }
                if (arr_fieldname.Exists(t => t.GetString("column") == "supplierid" || t.GetString("column") == "supplier_name"))
                {
                    // Example: a b_style request for styleid and supplier_name gives
                    // "a.id,style.styleid,style.supplier_name,style.image_url AS
                    // style_image_url,". The replacement turns it into
                    // "a.id,style.styleid,sup.s_name AS supplier_name,style.image_url AS
                    // style_image_url," before the trailing comma is cut.
                    select_import_columns = select_import_columns.Replace("style.supplierid", "sup.supplierid AS supplierid");
                    select_import_columns = select_import_columns.Replace("style.supplier_name", "sup.s_name AS supplier_name");
                    clothingSql.AppendLine("LEFT JOIN dbo.b_supplier AS sup (NOLOCK) ON sup.id = style.supplier_id");
                }
            }
            //颜色
            filed_b_clothing = arr_fieldname.Where(v => v.GetString("table") == "b_color")
                .Select(v => "color." + ColumnName(v.GetString("column")));
            if (filed_b_clothing.Count() != 0)
            {
                select_import_columns += string.Join(",", filed_b_clothing) + ",";
                clothingSql.AppendLine("INNER JOIN b_color AS color (NOLOCK) ON color.id = a.color_id");
            }
            //尺码
            filed_b_clothing = arr_fieldname.Where(v => v.GetString("table") == "b_size")
                .Select(v => "size." + ColumnName(v.GetString("column")));
            if (filed_b_clothing.Count() != 0)
            {
                // size.showorder is added next to any size column, with no alias, so its output
                // column is showorder.
                select_import_columns += string.Join(",", filed_b_clothing) + ",size.showorder,";
                clothingSql.AppendLine("INNER JOIN b_size AS size (NOLOCK) ON size.id = a.size_id");
            }
            // Each block ends its part with a comma, so cutting at the last comma removes exactly
            // one trailing comma. With nothing requested, the list is just a.id.
            select_import_columns = select_import_columns.Substring(0, select_import_columns.LastIndexOf(","));

            StringBuilder sb = new StringBuilder();
            // Alias a is sub_id, whose clothing_id, style_id, color_id and size_id columns, filled
            // by InsertSubIdTemp, drive the joins appended after FROM.
            sb.AppendLine($@"SELECT {select_import_columns} 
INTO {base_style} 
FROM {sub_id} AS a
" + clothingSql.ToString());
            db.Execute(sb.ToString(), new { });
        }

        /// <summary>
        /// 调出门店
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <param name="arr_fieldname"></param>
        /// <param name="base_setdpt"></param>
        public void InsertMainSetDepotTemp(DbFactory db, string main_id, CloudParamEntity p, DbArray arr_fieldname, string base_setdpt)
        {
            // Produces base_setdpt: one row per main_id row, keyed by its id, with the caller's
            // "setdpt" columns from the b_depot row that main_id.depot_id points to.
            var select_import_columns = "b.id,";

            var filed_setdpt = arr_fieldname.Where(v => v.GetString("table") == "setdpt")
                .Select(v => "a." + ColumnName(v.GetString("column")));
            select_import_columns += string.Join(",", filed_setdpt);
            select_import_columns += filed_setdpt.Count() == 0 ? "" : ",";
            // Uses the same trailing-comma cut as the other builders, leaving just b.id when no
            // columns are requested.
            select_import_columns = select_import_columns.Substring(0, select_import_columns.LastIndexOf(","));

            StringBuilder sb = new StringBuilder();
            // This is an INNER JOIN, so a main_id row whose depot_id has no b_depot row gets no
            // row here.
            sb.AppendLine($@"
SELECT {select_import_columns}
INTO {base_setdpt}
FROM b_depot AS a (NOLOCK)
INNER JOIN {main_id} AS b ON a.id = b.depot_id");
            db.Execute(sb.ToString(), new { });
        }

        /// <summary>
        /// 调入门店
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <param name="arr_fieldname"></param>
        /// <param name="base_getdpt"></param>
        public void InsertMainGetDepotTemp(DbFactory db, string main_id, CloudParamEntity p, DbArray arr_fieldname, string base_getdpt)
        {
            // Same shape as InsertMainSetDepotTemp, but reads the "getdpt" entries and writes
            // base_getdpt. It also joins b_depot through main_id.depot_id.
            var select_import_columns = "b.id,";

            var filed_getdpt = arr_fieldname.Where(v => v.GetString("table") == "getdpt")
                .Select(v => "a." + ColumnName(v.GetString("column")));
            select_import_columns += string.Join(",", filed_getdpt);
            select_import_columns += filed_getdpt.Count() == 0 ? "" : ",";
            select_import_columns = select_import_columns.Substring(0, select_import_columns.LastIndexOf(","));

            StringBuilder sb = new StringBuilder();
            sb.AppendLine($@"
SELECT {select_import_columns}
INTO {base_getdpt}
FROM b_depot AS a (NOLOCK)
INNER JOIN {main_id} AS b ON a.id = b.depot_id");
            db.Execute(sb.ToString(), new { });
        }

        /// <summary>
        /// 调出门店所属商家
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <param name="arr_fieldname"></param>
        /// <param name="base_setmer_one"></param>
        public void InsertMainSetMerchantTemp(DbFactory db, string main_id, CloudParamEntity p, DbArray arr_fieldname, string base_setmer_one)
        {
            // Produces base_setmer_one, one row per main_id row, with the caller's "setmer"
            // columns taken from the b_merchant row named by the depot's parentid.
            var select_import_columns = "b.id,";

            var filed_setmer = arr_fieldname.Where(v => v.GetString("table") == "setmer")
                .Select(v => "onemer." + ColumnName(v.GetString("column")));
            select_import_columns += string.Join(",", filed_setmer);
            select_import_columns += filed_setmer.Count() == 0 ? "" : ",";
            // When m_type is requested, its numeric code is turned into a label. Codes 10, 20, 30,
            // 50 and 51 each get their own label, and any other value, null included, gets the
            // ELSE label. The count of 1 and the start index limit the rewrite to the first
            // onemer.m_type.
            if (select_import_columns.Contains("m_type"))
            {
                var regex = new Regex("onemer.m_type");
                select_import_columns = regex.Replace(select_import_columns, "CAST(CASE WHEN onemer.m_type=10 THEN '总公司' WHEN onemer.m_type=20 THEN '分公司' WHEN onemer.m_type=30 THEN '代理商' WHEN onemer.m_type=50 THEN '加盟商' WHEN onemer.m_type=51 THEN '二级结算方' ELSE '未知类型' END AS VARCHAR(100)) AS m_type", 1, select_import_columns.IndexOf("onemer.m_type"));
            }
            select_import_columns = select_import_columns.Substring(0, select_import_columns.LastIndexOf(","));

            StringBuilder sb = new StringBuilder();
            // The LEFT JOIN to b_merchant keeps every depot row. A depot with no matching merchant
            // gets nulls in the merchant columns, and its m_type shows the ELSE label.
            sb.AppendLine($@"
SELECT {select_import_columns}
INTO {base_setmer_one}
FROM b_depot AS a (NOLOCK)
INNER JOIN {main_id} AS b ON a.id = b.depot_id
LEFT join dbo.b_merchant AS onemer (NOLOCK) ON a.parentid = onemer.id");
            db.Execute(sb.ToString(), new { });
        }

        /// <summary>
        /// 调入门店所属商家
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <param name="arr_fieldname"></param>
        /// <param name="base_getmer_one"></param>
        public void InsertMainGetMerchantTemp(DbFactory db, string main_id, CloudParamEntity p, DbArray arr_fieldname, string base_getmer_one)
        {
            // Mirror of InsertMainSetMerchantTemp for the "getmer" entries, writing
            // base_getmer_one. It reaches the merchant the same way, through main_id.depot_id and
            // b_depot.parentid.
            var select_import_columns = "b.id,";

            var filed_getmer = arr_fieldname.Where(v => v.GetString("table") == "getmer")
                .Select(v => "onemer." + ColumnName(v.GetString("column")));
            select_import_columns += string.Join(",", filed_getmer);
            select_import_columns += filed_getmer.Count() == 0 ? "" : ",";
            // Applies the same m_type label rewrite as for the sending merchant.
            if (select_import_columns.Contains("m_type"))
            {
                var regex = new Regex("onemer.m_type");
                select_import_columns = regex.Replace(select_import_columns, "CAST(CASE WHEN onemer.m_type=10 THEN '总公司' WHEN onemer.m_type=20 THEN '分公司' WHEN onemer.m_type=30 THEN '代理商' WHEN onemer.m_type=50 THEN '加盟商' WHEN onemer.m_type=51 THEN '二级结算方' ELSE '未知类型' END AS VARCHAR(100)) AS m_type", 1, select_import_columns.IndexOf("onemer.m_type"));
            }
            select_import_columns = select_import_columns.Substring(0, select_import_columns.LastIndexOf(","));

            StringBuilder sb = new StringBuilder();
            sb.AppendLine($@"
SELECT {select_import_columns}
INTO {base_getmer_one}
FROM b_depot AS a (NOLOCK)
INNER JOIN {main_id} AS b ON a.id = b.depot_id
LEFT join dbo.b_merchant AS onemer (NOLOCK) ON a.parentid = onemer.id");
            db.Execute(sb.ToString(), new { });
        }
        #endregion

        /// <summary>
        /// Checks every column name before it is spliced into SQL. The first character must be a
        /// letter or underscore, and the rest must be letters, decimal digits, _, @, # or $. So
        /// "brand_name" passes, while "a.code", "nums*2" and "1st" throw.
        /// </summary>
        private static string ColumnName(string column)
        {
            if (column == null || !Regex.IsMatch(column, @"^[\p{L}_][\p{L}\p{Nd}_@#$]*$"))
            {
                // The throw happens while a caller enumerates its column list, which always comes
                // before that caller executes any SQL, so nothing runs.
                throw new ArgumentException("Invalid column name: " + column);
            }
            // A valid name comes back unchanged, and the caller adds the table alias.
            return column;
        }
    }
}
