/*
 * Builds a set of tables for a retail report from a chosen field list, where each entry names a
 * source table and column. InsertMainIdTemp comes first and writes the ids of confirmed retail
 * bills in the date range for shops the user may see. InsertSubIdTemp then reads that table and
 * writes the bills' detail rows, limited to styles the user may see. Each other method reads one
 * of these two id tables and writes the chosen columns into a caller-named table, rewriting some
 * column names into joins or computed expressions. Every output table is keyed by the bill id or
 * the detail id.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DARetailCustomReport
    {
        #region 主临时表
        /// <summary>
        /// Writes the bill ids into main_id, which every later method here reads, directly or
        /// through sub_id.
        /// </summary>
        public void InsertMainIdTemp(DbFactory db, CloudParamEntity p, DbArray arr_fieldname, string main_id)
        {
            string select = "a.id,";

            // depot_id is kept when a depot or merchant field is chosen, and vipuser_id when a
            // member field is chosen. InsertMainDepotTemp, InsertMainMerchantTemp and
            // InsertMainVipTemp join on b.depot_id and b.vipuser_id, so they need the same
            // arr_fieldname as this call.
            if (arr_fieldname.Exists(t => t.GetString("table") == "b_depot") || arr_fieldname.Exists(t => t.GetString("table") == "b_merchant"))
            {
                select += "a.depot_id,";
            }
            if (arr_fieldname.Exists(t => t.GetString("table") == "vip_user"))
            {
                select += "a.vipuser_id,";
            }
            // select always holds "a.id," so a comma is always found. Cutting at the last one
            // drops the trailing comma, e.g. "a.id,a.depot_id," becomes "a.id,a.depot_id".
            select = select.Substring(0, select.LastIndexOf(","));

            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // AddPowerDepot is called before the SQL text is added because the query joins #dpt.
            builder.AddPowerDepot(p);
            builder.Sql.AppendLine(@"
SELECT " + select + @"
INTO " + main_id + @"
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
WHERE 1 = 1 ");
            // Only confirmed bills (sure > 0) are kept, and BETWEEN includes both the begin and
            // the end date.
            builder.Sql.AppendLine(@"AND a.sure > 0 AND a.sure_date between @filter_begdate and @filter_enddate");  //加了确认时间的筛选
            builder.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }
        /// <summary>
        /// Writes the detail rows of the bills in main_id, keyed by detail id, with the bill code
        /// and the SKU's style, colour and size ids that InsertMainSubTemp and
        /// InsertMainClothingTemp join on. arr_fieldname is not read here.
        /// </summary>
        public void InsertSubIdTemp(DbFactory db, string main_id, CloudParamEntity p, DbArray arr_fieldname, string sub_id)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // AddPowerStyle supplies #sty, so details of styles the user may not see are dropped.
            builder.AddPowerStyle(p);
            builder.Sql.AppendLine(@"
SELECT a.id,a.code,b.id AS clothing_id,b.style_id,b.color_id,b.size_id
INTO " + sub_id + @"
FROM dbo.u_retailsub AS a (NOLOCK)
INNER JOIN " + main_id + @" AS t1 ON a.code = t1.id
INNER JOIN b_clothing AS b (NOLOCK) ON a.clothing_id = b.id
INNER JOIN #sty AS t2 ON b.style_id = t2.id");
            builder.Execute(new { });
        }
        /// <summary>
        /// Writes the chosen u_retail columns for each bill in main_id into retail. Names are first
        /// written as "a.column" and then rewritten in groups into a joined column or an
        /// expression, each group only when one of its names is present. Each group also sets the
        /// join clause it needs.
        /// </summary>
        public void InsertMainTemp(DbFactory db, string main_id, CloudParamEntity p, DbArray arr_fieldname, string retail)
        {
            string select = "a.id,";
            if (arr_fieldname.Exists(t => t.GetString("table") == "b_depot"))
            {
                select += "a.depot_id,";
            }
            if (arr_fieldname.Exists(t => t.GetString("table") == "vip_user"))
            {
                select += "a.vipuser_id,";
            }
            IEnumerable<string> _fields = from v in arr_fieldname
                                          where v.GetString("table") == "u_retail"
                                          select "a." + v.GetString("column");
            // Each field is followed by a comma, so select ends in a comma until the trim below.
            // The date patterns further down depend on that trailing comma.
            select += string.Join(",", _fields) + (_fields.Count() == 0 ? "" : ",");

            string _innerPay = "";
            // These four columns come from u_retailskfs instead. The subquery sums each bill's
            // payment rows, one column per skfs_id value. A bill with no row of that type gets
            // NULL.
            if (select.Contains("cxsums") || select.Contains("czzf_sums") || select.Contains("czdk_sums") || select.Contains("dk_sums"))
            {
                Regex regex = new Regex("a.cxsums");
                select = regex.Replace(select, "c.cxsums");
                regex = new Regex("a.czzf_sums");
                select = regex.Replace(select, "c.czzf_sums");
                regex = new Regex("a.czdk_sums");
                select = regex.Replace(select, "c.czdk_sums");
                regex = new Regex("a.dk_sums");
                select = regex.Replace(select, "c.dk_sums");
                _innerPay = @"LEFT JOIN (
    SELECT t1.code,
           SUM(CASE WHEN t1.skfs_id = '2008' THEN t1.sums END) AS cxsums,
           SUM(CASE WHEN t1.skfs_id = '2005' THEN t1.sums END) AS czzf_sums,
           SUM(CASE WHEN t1.skfs_id = '2006' THEN t1.sums END) AS czdk_sums,
           SUM(CASE WHEN t1.skfs_id = '2010' THEN t1.sums END) AS dk_sums
    FROM u_retailskfs AS t1 (NOLOCK)
    INNER JOIN " + main_id + @" AS t2 ON t1.code = t2.id
    GROUP BY t1.code
) AS c ON a.id = c.code";
            }


            //专柜销售人
            string _innerSales = "";
            // The promotion columns come from the bill's order. Each FOR XML PATH('') subquery
            // joins the values with leading commas, and STUFF removes the first one, so rows "A"
            // and "B" give "A,B".
            if (select.Contains("cx_sales_code") || select.Contains("cx_sales_name") || select.Contains("cx_comment"))
            {
                Regex regex = new Regex("a.cx_sales_code");
                select = regex.Replace(select, "saless.cx_sales_code");
                regex = new Regex("a.cx_sales_name");
                select = regex.Replace(select, "saless.cx_sales_name");
                regex = new Regex("a.cx_comment");
                select = regex.Replace(select, "saless.cx_comment");
                _innerSales = @"LEFT JOIN (
SELECT a.id as retail_id,
    STUFF((SELECT ','+c.code FROM u_ordersalespro b INNER JOIN u_salespro c on b.salespro_id=c.id WHERE b.code=a.order_id FOR XML PATH('')),1,1,'') as cx_sales_code,
    STUFF((SELECT ','+c.sales_name FROM u_ordersalespro b INNER JOIN u_salespro c on b.salespro_id=c.id WHERE b.code=a.order_id FOR XML PATH('')),1,1,'') as cx_sales_name,
    STUFF((SELECT ','+c.comment FROM u_ordersalespro b INNER JOIN u_salespro c on b.salespro_id=c.id WHERE b.code=a.order_id FOR XML PATH('')),1,1,'') as cx_comment
FROM u_retail ( NOLOCK ) a 
INNER JOIN " + main_id + @" AS t2 ON a.id = t2.id
) AS saless ON a.id = saless.retail_id";
            }
            
            // The patterns include the trailing comma, so they match only the exact column names.
            // Style 126 is the ISO 8601 text form: VARCHAR(4) keeps the year, and the last two
            // characters of VARCHAR(7) and VARCHAR(10) give the month and the day.
            if (select.Contains("sale_year") || select.Contains("sale_month") || select.Contains("sale_week") || select.Contains("sale_day"))
            {
                select = new Regex("a.sale_year,").Replace(select, "CONVERT(VARCHAR(4),sure_date, 126) AS sale_year,");
                select = new Regex("a.sale_month,").Replace(select, "RIGHT(CONVERT(VARCHAR(7),sure_date, 126),2) as sale_month,");
                // DATEPART(WEEK) depends on SET DATEFIRST 1 in the final statement, which makes
                // Monday the first day of the week.
                select = new Regex("a.sale_week,").Replace(select, "DATEPART(WEEK, a.sure_date) AS sale_week,");
                select = new Regex("a.sale_day,").Replace(select, "RIGHT(CONVERT(VARCHAR(10),sure_date, 126),2) AS sale_day,");
            }

            // The trailing comma keeps "a.sure_date," from matching sure_date_hmx or the other
            // longer names. None of the rewritten texts contains "a.sure_date,", so the last
            // replacement hits only the plain column, which becomes yyyy-mm-dd text.
            if (select.Contains("sure_date") || select.Contains("sure_date_hmx") || select.Contains("sure_date_hh") || select.Contains("sure_date_mi") || select.Contains("sure_date_ss"))
            {
                select = new Regex("a.sure_date_hmx,").Replace(select, "a.sure_date AS sure_date_hmx,");
                select = new Regex("a.sure_date_hh,").Replace(select, "DATEPART(hh, a.sure_date) AS sure_date_hh,");
                select = new Regex("a.sure_date_mi,").Replace(select, "DATEPART(mi, a.sure_date) AS sure_date_mi,");
                select = new Regex("a.sure_date_ss,").Replace(select, "DATEPART(ss, a.sure_date) AS sure_date_ss,");
                select = new Regex("a.sure_date,").Replace(select, "CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date,");
            }

            // The cast drops the time part.
            if (select.Contains("set_date"))
                select = new Regex("a.set_date").Replace(select, "CAST(a.set_date AS DATE) AS set_date");

            string _innerEmp = "";
            // Employee names are built in a separate step. #temp_emp pairs each bill id with its
            // employees' names. The names for each bill are then joined, each followed by a comma,
            // and LEFT(name, LEN(name) - 1) cuts the last comma, so "X,Y," becomes "X,Y".
            if (select.Contains("emp_name"))
            {
                SqlBuilderEntity builder_emp = new SqlBuilderEntity(db, p);
                builder_emp.AppendLine(@"    
IF OBJECT_ID('tempdb.dbo.#temp_emp') <> 0 DROP TABLE #temp_emp;
SELECT a.code AS id,b.name
INTO #temp_emp
FROM u_retailemp AS a
LEFT JOIN b_employe AS b on a.emp_id = b.id
INNER JOIN " + main_id + @" AS c ON a.code = c.id

SELECT b.id,LEFT(name, LEN(name) - 1) AS emp_name
INTO @@temptable
FROM
(
    SELECT a.id,(SELECT name + ',' FROM #temp_emp AS c WHERE c.id = a.id FOR XML PATH('')) AS name
    FROM #temp_emp AS a
    GROUP BY a.id
) AS b
WHERE 1 = 1");

                builder_emp.Execute(new { });
                // The INTO target is written as @@temptable, and the table name is read back from
                // TableName after Execute to build the join.
                string temp_emp_table_id = builder_emp.TableName;

                select = new Regex("a.emp_name").Replace(select, "emp.emp_name");

                _innerEmp = "LEFT JOIN " + temp_emp_table_id + " AS emp ON a.id = emp.id";
            }

            // Removes the comma left after the last field. a.id guarantees at least one comma.
            select = select.Substring(0, select.LastIndexOf(","));

            StringBuilder builder = new StringBuilder();
            // No power tables are added here, because main_id already limits the bills. Joins that
            // were not needed are empty strings and only add blank lines.
            builder.AppendLine(@"
SET DATEFIRST 1 --设置周期几位第一天

SELECT " + select + @"
INTO " + retail + @"
FROM dbo.u_retail AS a (NOLOCK)
INNER JOIN " + main_id + @" AS b ON a.id = b.id");
            builder.AppendLine(string.Format("{0}", _innerPay));
            builder.AppendLine(string.Format("{0}", _innerEmp));
            builder.AppendLine(string.Format("{0}", _innerSales));
            db.Execute(builder.ToString(), new { });
        }
        #endregion

        #region 子临时表
        /// <summary>
        /// Writes the chosen u_retailsub columns for each detail row in sub_id into retailsub.
        /// clothing_id is added when any clothing, style, colour or size field is chosen. Here the
        /// comma is trimmed before the rewrites, so later additions start with a comma instead of
        /// ending with one.
        /// </summary>
        public void InsertMainSubTemp(DbFactory db, string sub_id, CloudParamEntity p, DbArray arr_fieldname, string retailsub)
        {
            string select = "a.id,";
            if (arr_fieldname.Exists(t => t.GetString("table") == "b_clothing" || t.GetString("table") == "b_style" || t.GetString("table") == "b_color" || t.GetString("table") == "b_size"))
                select += "a.clothing_id,";
            IEnumerable<string> _fields = from v in arr_fieldname
                                          where v.GetString("table") == "u_retailsub"
                                          select "a." + v.GetString("column");
            select += string.Join(",", _fields) + (_fields.Count() == 0 ? "" : ",");


            select = select.Substring(0, select.LastIndexOf(","));
            // The row discount columns are removed instead of being selected. xpsums, spsums and
            // fcalcsums are added when missing. These additions come before the replacements
            // below, so they are also turned into computed sums.
            if (select.Contains("js_dis") || select.Contains("js_fcalcdisc"))
            {
                //删除 行结算折扣
                select = select.Replace(",a.js_dis", "");
                select = select.Replace(",a.js_fcalcdisc", "");
                if (!select.Contains("xpsums")) select += ",a.xpsums";
                if (!select.Contains("spsums")) select += ",a.spsums";
                if (!select.Contains("fcalcsums")) select += ",a.fcalcsums";
            }
            // Sums are computed as price times quantity; for example, x_price 100 and nums 2 give
            // xpsums 200.
            if (select.Contains("jpsums")) select = select.Replace("a.jpsums", "a.j_price * a.nums AS jpsums");
            if (select.Contains("jcsums")) select = select.Replace("a.jcsums", "a.j_cost * a.nums AS jcsums");
            if (select.Contains("xpsums")) select = select.Replace("a.xpsums", "a.x_price * a.nums AS xpsums");
            if (select.Contains("spsums")) select = select.Replace("a.spsums", "a.s_price * a.nums AS spsums");
            // fcalcsums is replaced before fcalcdisc, so the a.fcalcsums inside the fcalcdisc
            // expression stays the stored column. That expression divides fcalcsums by nums *
            // x_price and gives 1 when the divisor is zero or NULL. For example, fcalcsums 150,
            // nums 2 and x_price 100 give 0.75.
            if (select.Contains("fcalcsums")) select = select.Replace("a.fcalcsums", "a.fcalcprice * a.nums AS fcalcsums");
            //促销单据折扣
            if (select.Contains("fcalcdisc")) select = select.Replace("a.fcalcdisc", "CAST(CASE WHEN ISNULL(a.nums * a.x_price, 0) = 0 THEN 1 ELSE a.fcalcsums / (a.nums * a.x_price) END AS NUMERIC(18, 2)) AS fcalcdisc");

            string _innerCost = "";
            // Cost and margin columns use the style's h_cost and j_cost, joined through the
            // style_id kept in sub_id (t1). A margin is quantity times price minus quantity times
            // cost: nums 3, s_price 80 and h_cost 50 give hmlsums 240 - 150 = 90. The fcal_
            // variants use fcalcprice in place of s_price.
            if (select.Contains("st_hcsums") || select.Contains("st_jcsums") || select.Contains("hmlsums") || select.Contains("jmlsums") || select.Contains("fcal_hmlsums") || select.Contains("fcal_jmlsums"))
            {
                select = new Regex("a.st_hcsums").Replace(select, "a.nums * b.h_cost AS st_hcsums");
                select = new Regex("a.st_jcsums").Replace(select, "a.nums * b.j_cost AS st_jcsums");
                select = new Regex("a.hmlsums").Replace(select, "a.nums * a.s_price - a.nums * b.h_cost AS hmlsums");
                select = new Regex("a.jmlsums").Replace(select, "a.nums * a.s_price - a.nums * b.j_cost AS jmlsums");
                select = new Regex("a.fcal_hmlsums").Replace(select, "a.nums * a.fcalcprice - a.nums * b.h_cost AS fcal_hmlsums");
                select = new Regex("a.fcal_jmlsums").Replace(select, "a.nums * a.fcalcprice - a.nums * b.j_cost AS fcal_jmlsums");

                _innerCost = "LEFT JOIN b_style AS b ON t1.style_id = b.id";
            }

            StringBuilder builder = new StringBuilder();
            builder.AppendLine(@"
SELECT " + select + @" 
INTO " + retailsub + @"
FROM dbo.u_retailsub AS a (NOLOCK)
INNER JOIN " + sub_id + @" AS t1 ON a.id = t1.id");
            builder.AppendLine(string.Format("{0}", _innerCost));

            db.Execute(builder.ToString(), new { });
        }
        /// <summary>
        /// Writes the chosen clothing, style, colour and size columns for each detail row in sub_id
        /// into base_style. Each table is joined only when one of its fields is chosen. These are
        /// INNER JOINs, so a detail without a matching row in a joined table is dropped. Brand and
        /// supplier use LEFT JOIN and give NULL instead.
        /// </summary>
        public void InsertMainClothingTemp(DbFactory db, string sub_id, CloudParamEntity p, DbArray arr_fieldname, string base_style)
        {
            string select = "a.id,";

            StringBuilder innerJoin = new StringBuilder();

            IEnumerable<string> _fields = from v in arr_fieldname
                                          where v.GetString("table") == "b_clothing"
                                          select "clothing." + v.GetString("column");
            if (_fields.Count() != 0)
            {
                select += string.Join(",", _fields) + ",";
                innerJoin.AppendLine(@"INNER JOIN b_clothing AS clothing (NOLOCK) ON clothing.id = a.clothing_id");
            }

            _fields = from v in arr_fieldname
                      where v.GetString("table") == "b_style"
                      select "style." + v.GetString("column");
            if (_fields.Count() != 0)
            {
                select += string.Join(",", _fields) + ",";
                // style_image_url is added whenever any style field is chosen.
                select += "style.image_url AS style_image_url,";
                innerJoin.AppendLine(@"INNER JOIN b_style AS style (NOLOCK) ON style.id = a.style_id");
                // These checks match on the column name only, whatever table the entry names. The
                // style column is then rewritten to the joined table's column.
                if (arr_fieldname.Exists(t => t.GetString("column") == "brand_name"))
                {
                    select = select.Replace("style.brand_name", "brand.name AS brand_name");
                    innerJoin.AppendLine(@"LEFT JOIN dbo.b_looksub AS brand (NOLOCK) ON brand.id = style.brand_id");
                }
                if (arr_fieldname.Exists(t => t.GetString("column") == "supplierid" || t.GetString("column") == "supplier_name"))
                {
                    select = select.Replace("style.supplierid", "sup.supplierid AS supplierid");
                    select = select.Replace("style.supplier_name", "sup.s_name AS supplier_name");
                    innerJoin.AppendLine(@"LEFT JOIN dbo.b_supplier AS sup (NOLOCK) ON sup.id = style.supplier_id");
                }
            }

            _fields = from v in arr_fieldname
                      where v.GetString("table") == "b_color"
                      select "color." + v.GetString("column");
            if (_fields.Count() != 0)
            {
                select += string.Join(",", _fields) + ",";
                innerJoin.AppendLine(@"INNER JOIN b_color AS color (NOLOCK) ON color.id = a.color_id");
            }

            _fields = from v in arr_fieldname
                      where v.GetString("table") == "b_size"
                      select "size." + v.GetString("column");
            if (_fields.Count() != 0)
            {
                // size.showorder is added along with any size field.
                select += string.Join(",", _fields) + ",size.showorder,";
                innerJoin.AppendLine(@"INNER JOIN b_size AS size (NOLOCK) ON size.id = a.size_id");
            }

            // a.id guarantees at least one comma, so the trailing one can always be cut.
            select = select.Substring(0, select.LastIndexOf(","));

            StringBuilder builder = new StringBuilder();
            builder.AppendLine(@"SELECT " + select + @" 
INTO " + base_style + @" 
FROM " + sub_id + @" AS a
" + innerJoin.ToString() ?? "");

            db.Execute(builder.ToString(), new { });
        }
        #endregion
        
        #region 客户表
        /// <summary>
        /// Writes one row per bill in main_id, with the chosen b_depot columns of the bill's shop.
        /// It joins on main_id's depot_id, which InsertMainIdTemp adds only when a depot or
        /// merchant field is chosen.
        /// </summary>
        public void InsertMainDepotTemp(DbFactory db, string main_id, CloudParamEntity p, DbArray arr_fieldname, string depot)
        {
            string select = "b.id,";
            IEnumerable<string> _fields = from v in arr_fieldname
                                          where v.GetString("table") == "b_depot"
                                          select "a." + v.GetString("column");
            select += string.Join(",", _fields) + (_fields.Count() == 0 ? "" : ",");

            select = select.Substring(0, select.LastIndexOf(","));

            StringBuilder builder = new StringBuilder();
            builder.AppendLine(@"
SELECT " + select + @"
INTO " + depot + @"
FROM b_depot AS a (NOLOCK)
INNER JOIN " + main_id + @" AS b ON a.id = b.depot_id");

            db.Execute(builder.ToString(), new { });
        }
        /// <summary>
        /// Has the same shape as InsertMainDepotTemp, but the columns come from the merchant that
        /// is the shop's parent (a.parentid). A shop without a matching merchant gets NULLs through
        /// the LEFT JOIN.
        /// </summary>
        public void InsertMainMerchantTemp(DbFactory db, string main_id, CloudParamEntity p, DbArray arr_fieldname, string merchant)
        {
            string select = "b.id,";
            IEnumerable<string> _fields = from v in arr_fieldname
                                          where v.GetString("table") == "b_merchant"
                                          select "onemer." + v.GetString("column");
            select += string.Join(",", _fields) + (_fields.Count() == 0 ? "" : ",");

            // Only the first occurrence is replaced: count is 1 and the search starts at its
            // index. The CASE turns the listed codes into fixed text labels and any other code
            // into a fallback label.
            if (select.Contains("m_type"))
            {
                Regex regex = new Regex(@"onemer.m_type");
                select = regex.Replace(select, @"CASE WHEN onemer.m_type=10 THEN '总公司' WHEN onemer.m_type=20 THEN '分公司' WHEN onemer.m_type=30 THEN '代理商' WHEN onemer.m_type=50 THEN '加盟商' WHEN onemer.m_type=51 THEN '二级结算方' ELSE '未知类型' END AS m_type", 1, select.IndexOf("onemer.m_type"));
            }

            select = select.Substring(0, select.LastIndexOf(","));

            StringBuilder builder = new StringBuilder();
            builder.AppendLine(@"
SELECT " + select + @"
INTO " + merchant + @"
FROM b_depot AS a (NOLOCK)
INNER JOIN " + main_id + @" AS b ON a.id = b.depot_id
LEFT join dbo.b_merchant AS onemer (NOLOCK) ON a.parentid = onemer.id");

            db.Execute(builder.ToString(), new { });
        }
        #endregion

        #region 会员临时表
        /// <summary>
        /// Writes one row per bill in main_id that has a member, with the chosen vip_user columns.
        /// Bills with no vipuser_id match no vip_user row and are dropped by the INNER JOIN.
        /// Several names are rewritten into joins, as in InsertMainTemp.
        /// </summary>
        public void InsertMainVipTemp(DbFactory db, string main_id, CloudParamEntity p, DbArray arr_fieldname, string vip_user)
        {
            string select = "b.id,";
            IEnumerable<string> _fields = from v in arr_fieldname
                                          where v.GetString("table") == "vip_user"
                                          select "a." + v.GetString("column");
            select += string.Join(",", _fields) + (_fields.Count() == 0 ? "" : ",");
            //会员类型
            string _innerViptype = "";
            // This is an INNER JOIN, so a member whose viptype_id has no vip_type row is dropped.
            if (select.Contains("viptype_name"))
            {
                Regex regex = new Regex("a.viptype_name");
                select = regex.Replace(select, "c.name AS viptype_name");
                _innerViptype = "INNER JOIN vip_type AS c (NOLOCK) ON a.viptype_id = c.id";
            }
            //所属店铺
            string _innerDepot = "";
            if (select.Contains("vip_depotid") || select.Contains("vip_depotname"))
            {
                Regex regex = new Regex("a.vip_depotid");
                select = regex.Replace(select, "d.depotid AS vip_depotid");
                regex = new Regex(@"a.vip_depotname");
                select = regex.Replace(select, "d.s_name AS vip_depotname");
                _innerDepot = "LEFT JOIN b_depot AS d (NOLOCK) ON a.depot_id = d.id";
            }
            //所属员工
            string _innerEmploye = "";
            if (select.Contains("vip_empid") || select.Contains("vip_empname"))
            {
                Regex regex = new Regex("a.vip_empid");
                select = regex.Replace(select, "e.code AS vip_empid");
                regex = new Regex(@"a.vip_empname");
                select = regex.Replace(select, "e.name AS vip_empname");
                _innerEmploye = "LEFT JOIN dbo.b_employe AS e (NOLOCK) ON a.employe_id = e.id";
            }
            //生日 年 月
            if (select.Contains("vip_year") || select.Contains("vip_month"))
            {
                // Year and month are taken from st_birthday.
                Regex regex = new Regex("a.vip_year");
                select = regex.Replace(select, "YEAR(a.st_birthday) AS vip_year");
                regex = new Regex(@"a.vip_month");
                select = regex.Replace(select, "MONTH(a.st_birthday) AS vip_month");
            }
            //会员最后消费
            string _innerSure_date = "";
            // The last purchase is the member's confirmed bill with the latest sure_date, picked
            // by ROW_NUMBER per vipuser_id where inx = 1. It looks at all of the member's bills in
            // u_retail, not only those in the report's date range.
            if (select.Contains("vip_last_date") || select.Contains("vip_last_code") || select.Contains("vip_last_depotid") || select.Contains("vip_last_depotname"))
            {
                Regex regex = new Regex("a.vip_last_date");
                select = regex.Replace(select, "f.vip_last_date");
                regex = new Regex(@"a.vip_last_code");
                select = regex.Replace(select, "f.vip_last_code");
                regex = new Regex(@"a.vip_last_depotid");
                select = regex.Replace(select, "f.vip_last_depotid");
                regex = new Regex(@"a.vip_last_depotname");
                select = regex.Replace(select, "f.vip_last_depotname");
                _innerSure_date = @"LEFT JOIN (
    SELECT k1.vipuser_id,k1.vip_last_code,k1.vip_last_date,k2.depotid AS vip_last_depotid,k2.s_name AS vip_last_depotname
    FROM (
	    SELECT ROW_NUMBER() OVER(PARTITION BY t1.vipuser_id ORDER BY t1.sure_date DESC) AS inx,
		        t1.depot_id,t1.vipuser_id,t1.sure_date AS vip_last_date,t1.code AS vip_last_code
	    FROM dbo.u_retail AS t1 (NOLOCK)
	    INNER JOIN " + main_id + @" AS t2 ON t1.vipuser_id = t2.vipuser_id
	    WHERE ISNULL(t1.vipuser_id,'') != '' AND t1.sure > 0 
    ) AS k1
    INNER JOIN b_depot AS k2 (NOLOCK) ON k1.depot_id = k2.id
    WHERE k1.inx = 1
) AS f ON f.vipuser_id = a.id";
            }

            //会员账户
            string _innerAccount = "";
            // Account values come from vip_account through an INNER JOIN. When any of these
            // columns is chosen, a member without an account row is dropped.
            if (select.Contains("spsums") || select.Contains("centum") || select.Contains("balance") || select.Contains("waysums"))
            {
                Regex regex = new Regex(@"a.spsums");
                select = regex.Replace(select, "g.spsums");
                regex = new Regex(@"a.centum");
                select = regex.Replace(select, "g.centum");
                regex = new Regex(@"a.balance");
                select = regex.Replace(select, "g.balance");
                regex = new Regex(@"a.waysums");
                select = regex.Replace(select, "g.waysums");
                _innerAccount = "INNER JOIN dbo.vip_account AS g (NOLOCK) ON a.id = g.vipuser_id";
            }

            // Cuts the comma after the last field; a member column rewritten to a joined one keeps
            // its trailing comma, so the cut still lands at the end.
            select = select.Substring(0, select.LastIndexOf(","));

            StringBuilder builder = new StringBuilder();
            builder.AppendLine(@"
SELECT " + select + @"
INTO " + vip_user + @"
FROM vip_user AS a (NOLOCK)
INNER JOIN " + main_id + @" AS b ON a.id = b.vipuser_id");
            builder.AppendLine(string.Format("{0}", _innerViptype));
            builder.AppendLine(string.Format("{0}", _innerDepot));
            builder.AppendLine(string.Format("{0}", _innerEmploye));
            builder.AppendLine(string.Format("{0}", _innerSure_date));
            builder.AppendLine(string.Format("{0}", _innerAccount));

            db.Execute(builder.ToString(), new { });
        }
        #endregion
    }
}
