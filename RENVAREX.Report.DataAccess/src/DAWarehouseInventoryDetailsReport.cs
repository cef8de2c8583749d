/*
 * Builds SQL Server scripts over inventory-count documents (u_inventory headers with
 * u_inventorysub lines) and runs each through a fresh SqlBuilderEntity to fill report tables.
 * Every method first adds the depot and style permission filters, then appends a script whose
 * checks read #dpt and #sty, which the script itself never creates. Insertdata_table and
 * WarehouseInventoryDetailsQuery expand each line into three rows (counted, stock and difference
 * quantity) in a #billsub scratch table, then join style, color, size and brand data into the
 * output. GetData keeps one row per line and adds status, date and zero-quantity filters taken
 * from the parameters.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DAWarehouseInventoryDetailsReport
    {

        /// <summary>
        /// Writes into the table named by data_table; SELECT ... INTO creates that table, so SQL
        /// Server fails if it already exists.
        /// </summary>
        public void Insertdata_table(DbFactory db, string data_table,
            CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Both permission calls must come before the script text, because its EXISTS clauses
            // read #dpt and #sty and the script does not create them.
            sb.AddPowerDepot(p);
            sb.AddPowerStyle(p);
            // Each posted (sure > 0) line is inserted three times with type_sort 1, 2 and 3. Only
            // one of pd_nums, kc_nums and cy_nums is set per row, and the other two stay NULL. For
            // a line with nums 5, k_num 7 and dnums -2, the three rows carry nums 5, 7 and -2.
            // xpsums and damount multiply cy_nums, so they are NULL on the counted and stock rows.
            // The final SELECT uses inner joins, so a row whose style, color, size or brand is
            // missing is dropped.
            sb.Sql.AppendLine(string.Format(@"
IF OBJECT_ID ( 'tempdb..#billsub' ) <> 0
  DROP TABLE #billsub
  ;
CREATE TABLE #billsub (
  order_code varchar(50)
, clothing_id VARCHAR(50)
, clothing_code varchar(50)
, d_type VARCHAR(50)
, nums NUMERIC(18, 6)
, j_price NUMERIC(18, 6)
, x_price NUMERIC(18, 6)
, s_price NUMERIC(18, 6)
, discount NUMERIC(18, 6)
, style_id VARCHAR(50)
, color_id VARCHAR(50)
, size_id VARCHAR(50)
, type_sort int
, pd_nums NUMERIC(18, 6)
, kc_nums NUMERIC(18, 6)
, cy_nums NUMERIC(18, 6)
, rptsize_id int
, depot_id bigint
, selltype VARCHAR(50)
)
;

INSERT INTO
  #billsub (
  order_code
, clothing_id
, clothing_code
, d_type
, nums
, j_price
, x_price
, s_price
, discount
, style_id
, color_id
, size_id
, type_sort
, pd_nums
, rptsize_id
, depot_id
, selltype
)
  SELECT
    c.code
  , a.clothing_id
  , b.clothingid
  , '盘点数量'
  , a.nums
  , a.j_price
  , a.x_price
  , a.s_price
  , a.discount
  , b.style_id
  , b.color_id
  , b.size_id
  , 1 AS type_sort
  , a.nums AS pd_nums
  , b.rptsize_id
  , c.depot_id
  , c.selltype
  FROM
    u_inventorysub ( NOLOCK ) a
  , b_clothing ( NOLOCK ) b
  , u_inventory ( NOLOCK ) c
  WHERE
    a.clothing_id = b.id 
    AND c.id = a.code
    AND c.sure > 0
    AND EXISTS ( SELECT 1 FROM #dpt dpt WHERE dpt.id = c.depot_id )
    AND EXISTS ( SELECT 1 FROM #sty sty WHERE sty.id = b.style_id )
;

INSERT INTO
  #billsub (
  order_code
, clothing_id
, clothing_code
, d_type
, nums
, j_price
, x_price
, s_price
, discount
, style_id
, color_id
, size_id
, type_sort
, kc_nums
, rptsize_id
, depot_id
, selltype
)
  SELECT
    c.code
  , a.clothing_id
  , b.clothingid
  , '库存数量'
  , a.k_num AS nums
  , a.j_price
  , a.x_price
  , a.s_price
  , a.discount
  , b.style_id
  , b.color_id
  , b.size_id
  , 2 AS type_sort
  , a.k_num AS kc_nums
  , b.rptsize_id
  , c.depot_id
  , c.selltype
  FROM
    u_inventorysub ( NOLOCK ) a
  , b_clothing ( NOLOCK ) b
  , u_inventory ( NOLOCK ) c
  WHERE
    a.clothing_id = b.id 
    AND c.id = a.code
    AND c.sure > 0
    AND EXISTS ( SELECT 1 FROM #dpt dpt WHERE dpt.id = c.depot_id )
    AND EXISTS ( SELECT 1 FROM #sty sty WHERE sty.id = b.style_id )
;

INSERT INTO
  #billsub (
  order_code
, clothing_id
, clothing_code
, d_type
, nums
, j_price
, x_price
, s_price
, discount
, style_id
, color_id
, size_id
, type_sort
, cy_nums
, rptsize_id
, depot_id
, selltype
)
  SELECT
    c.code
  , a.clothing_id
  , b.clothingid
  , '差异数量'
  , a.dnums AS nums
  , a.j_price
  , a.x_price
  , a.s_price
  , a.discount
  , b.style_id
  , b.color_id
  , b.size_id
  , 3 AS type_sort
  , a.dnums AS cy_nums
  , b.rptsize_id
  , c.depot_id
  , c.selltype
  FROM
    u_inventorysub ( NOLOCK ) a
  , b_clothing ( NOLOCK ) b
  , u_inventory ( NOLOCK ) c
  WHERE
    a.clothing_id = b.id 
    AND c.id = a.code
    AND c.sure > 0 
    AND EXISTS ( SELECT 1 FROM #dpt dpt WHERE dpt.id = c.depot_id )
    AND EXISTS ( SELECT 1 FROM #sty sty WHERE sty.id = b.style_id )
;

SELECT
  a.order_code
, a.depot_id
, a.clothing_code
, b.id style_id
, b.styleid AS style_code_db
, b.s_name AS style_name_db
, b.helpid AS style_help
, c.colorid
, c.colorname AS color_name
, d.sizeid
, d.showorder AS size_order
, a.nums
, a.j_price
, a.x_price
, a.s_price
, a.discount
, CAST( a.discount AS decimal(18,2)) as two_discount
, a.cy_nums * a.s_price AS xpsums
, a.nums * a.s_price AS spsums
, a.d_type
, a.type_sort
, a.pd_nums
, a.kc_nums
, a.cy_nums
, e.[name] AS brand_name
, b.[st_year]
, b.[st_month]
, b.[st_dl]
, b.[st_xl]
, b.[st_cloth]
, b.[st_xz]
, b.[st_type]
, b.[st_sex]
, b.[st_pitch]
, b.[st_patern]
, b.[st_bd]
, b.[st_selltype]
, b.[st_form]
, b.[st_stylist]
, b.[st_price]
, b.[unit]
, b.[comment] AS style_comment
, ( a.cy_nums * a.j_price ) damount
, a.rptsize_id
, b.rptsizegrp_id sys_rptsizegrp_id
, d.showorder
, a.selltype
INTO 
  {0}
FROM
  #billsub ( NOLOCK ) a
, b_style ( NOLOCK ) b
, b_color ( NOLOCK ) c
, b_size ( NOLOCK ) d
, b_looksub ( NOLOCK ) e
WHERE
  a.style_id = b.id
  AND a.color_id = c.id
  AND a.size_id = d.id
  AND b.brand_id = e.id
;
", data_table));
            // Runs the whole batch in one call. #billsub is dropped and recreated first, so a
            // leftover copy from an earlier run on the same connection does not break the CREATE.
            sb.Execute();
        }


        /// <summary>
        /// Same three-row expansion as Insertdata_table, but it takes lines from every inventory
        /// whatever its sure flag. It has no NOLOCK hints, and it does not carry depot_id, selltype
        /// or two_discount.
        /// </summary>
        public string WarehouseInventoryDetailsQuery(DbFactory db, CloudParamEntity param)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerDepot(param);
            sb.AddPowerStyle(param);
            // The output target is written as @@temptable instead of a caller-supplied name.
            sb.Append(@"
IF OBJECT_ID ( 'tempdb..#billsub' ) <> 0
  DROP TABLE #billsub
  ;
CREATE TABLE #billsub (
  order_code varchar(50)
, clothing_id VARCHAR(50)
, clothing_code varchar(50)
, d_type VARCHAR(50)
, nums NUMERIC(18, 6)
, j_price NUMERIC(18, 6)
, x_price NUMERIC(18, 6)
, s_price NUMERIC(18, 6)
, discount NUMERIC(18, 6)
, style_id VARCHAR(50)
, color_id VARCHAR(50)
, size_id VARCHAR(50)
, type_sort int
, pd_nums NUMERIC(18, 6)
, kc_nums NUMERIC(18, 6)
, cy_nums NUMERIC(18, 6)
, rptsize_id int
)
;

INSERT INTO
  #billsub (
  order_code
, clothing_id
, clothing_code
, d_type
, nums
, j_price
, x_price
, s_price
, discount
, style_id
, color_id
, size_id
, type_sort
, pd_nums
, rptsize_id
)
  SELECT
    c.code
  , a.clothing_id
  , b.clothingid
  , '盘点数量'
  , a.nums
  , a.j_price
  , a.x_price
  , a.s_price
  , a.discount
  , b.style_id
  , b.color_id
  , b.size_id
  , 1 AS type_sort
  , a.nums AS pd_nums
  , b.rptsize_id
  FROM
    u_inventorysub a
  , b_clothing b
  , u_inventory c
  WHERE
    a.clothing_id = b.id 
    AND c.id = a.code
    AND EXISTS ( SELECT 1 FROM #dpt dpt WHERE dpt.id = c.depot_id )
    AND EXISTS ( SELECT 1 FROM #sty sty WHERE sty.id = b.style_id )
;

INSERT INTO
  #billsub (
  order_code
, clothing_id
, clothing_code
, d_type
, nums
, j_price
, x_price
, s_price
, discount
, style_id
, color_id
, size_id
, type_sort
, kc_nums
, rptsize_id
)
  SELECT
    c.code
  , a.clothing_id
  , b.clothingid
  , '库存数量'
  , a.k_num AS nums
  , a.j_price
  , a.x_price
  , a.s_price
  , a.discount
  , b.style_id
  , b.color_id
  , b.size_id
  , 2 AS type_sort
  , a.k_num AS kc_nums
  , b.rptsize_id
  FROM
    u_inventorysub a
  , b_clothing b
  , u_inventory c
  WHERE
    a.clothing_id = b.id 
    AND c.id = a.code
    AND EXISTS ( SELECT 1 FROM #dpt dpt WHERE dpt.id = c.depot_id )
    AND EXISTS ( SELECT 1 FROM #sty sty WHERE sty.id = b.style_id )
;

INSERT INTO
  #billsub (
  order_code
, clothing_id
, clothing_code
, d_type
, nums
, j_price
, x_price
, s_price
, discount
, style_id
, color_id
, size_id
, type_sort
, cy_nums
, rptsize_id
)
  SELECT
    c.code
  , a.clothing_id
  , b.clothingid
  , '差异数量'
  , a.dnums AS nums
  , a.j_price
  , a.x_price
  , a.s_price
  , a.discount
  , b.style_id
  , b.color_id
  , b.size_id
  , 3 AS type_sort
  , a.dnums AS cy_nums
  , b.rptsize_id
  FROM
    u_inventorysub a
  , b_clothing b
  , u_inventory c
  WHERE
    a.clothing_id = b.id 
    AND c.id = a.code
    AND EXISTS ( SELECT 1 FROM #dpt dpt WHERE dpt.id = c.depot_id )
    AND EXISTS ( SELECT 1 FROM #sty sty WHERE sty.id = b.style_id )
;

SELECT
  a.order_code
, a.clothing_code
, b.styleid AS style_code_db
, b.s_name AS style_name_db
, b.helpid AS style_help
, c.colorid 
, c.colorname AS color_name
, d.sizeid
, d.showorder AS size_order
, a.nums
, a.j_price
, a.x_price
, a.s_price
, a.discount
, a.cy_nums * a.s_price AS xpsums
, a.nums * a.s_price AS spsums
, a.d_type
, a.type_sort
, a.pd_nums
, a.kc_nums
, a.cy_nums
, e.[name] AS brand_name
, b.[st_year]
, b.[st_month]
, b.[st_dl]
, b.[st_xl]
, b.[st_cloth]
, b.[st_xz]
, b.[st_type]
, b.[st_sex]
, b.[st_pitch]
, b.[st_patern]
, b.[st_bd]
, b.[st_selltype]
, b.[st_form]
, b.[st_stylist]
, b.[st_price]
, b.[unit]
, b.[comment] AS style_comment
, ( a.cy_nums * a.j_price ) damount
, a.rptsize_id
, b.rptsizegrp_id sys_rptsizegrp_id
, d.showorder
INTO 
  @@temptable
FROM
  #billsub a
, b_style b
, b_color c
, b_size d
, b_looksub e
WHERE
  a.style_id = b.id
  AND a.color_id = c.id
  AND a.size_id = d.id
  AND b.brand_id = e.id
;
");
            sb.Execute();
            // Gives the caller the builder's TableName, read only after Execute has run the
            // script.
            return sb.TableName;
        }


        /// <summary>
        /// Builds one row per inventory line into data_table, with no three-row expansion. list
        /// holds the report's field rows, and it is read only to decide which quantity columns the
        /// zero filter tests.
        /// </summary>
        public void GetData(DbFactory db, string data_table,
            CloudParamEntity p, DbArray list)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerDepot(p);
            sb.AddPowerStyle(p);
            // Blank or NULL selltype and salestype fall back to a fixed label. Convert style 120
            // gives "yyyy-mm-dd hh:mi:ss". VARCHAR(10) keeps only the date part and VARCHAR(20)
            // keeps the full timestamp. For d_type 3 or 5, cynums takes the counted nums instead
            // of dnums. type_name is NULL for any d_type other than 0, 1, 3 and 5. WHERE 1 = 1
            // lets every later filter start with AND.
            sb.Sql.AppendLine(string.Format(@"
SELECT a.code order_code, a.depot_id, 
       CASE WHEN ISNULL(a.selltype, '') = '' THEN 'Z其他' ELSE a.selltype END AS selltype, 
       CASE WHEN ISNULL(a.salestype, '') = '' THEN 'Z其他' ELSE a.salestype END AS salestype, 
       a.cr_name, a.cr_date, a.chk_name,
       a.chk_date, a.sure_name, CONVERT(VARCHAR(10), a.sure_date, 120) sure_date, CONVERT(VARCHAR(20), a.sure_date, 120) sure_datetime, a.comment,
       b.clothing_id, sku.oldclothing, sku.clothingid clothing_code, b.nums pd_nums, b.k_num kc_nums, 
       CASE WHEN a.d_type IN ( 3, 5 ) THEN b.nums ELSE b.dnums END AS cynums, 
       b.j_cost, b.j_price, b.x_price, b.s_price,
       b.nums * b.s_price spsums, b.nums * b.j_price jpricesums, b.dnums * b.s_price cysums, b.discount, CAST(b.discount AS DECIMAL(18, 2)) AS two_discount,
       style.j_cost AS sty_j_cost,   --款式实际成本
       style.h_cost AS sty_h_cost,   --款式计划成本
       style.j_cost * b.dnums AS sty_cyjcsums,     --差异款式实际成本
       style.h_cost * b.dnums AS sty_cyhcsums,     --差异款式计划成本
       style.j_cost * b.nums AS jcsums,     --款式实际成本
       style.h_cost * b.nums AS hcsums,     --款式计划成本
       style.j_price * b.nums styjsums,     --款式原价金额
       sku.style_id, sku.color_id, sku.size_id, sku.rptsize_id, style.styleid,
       style.s_name AS style_name,     --style_name_db
       style.helpid style_help, color.colorid, color.colorname color_name, size.sizeid, size.showorder size_order, looksub.name brand_name, style.st_year,
       style.st_month, style.st_dl, style.st_xl, style.st_cloth, style.st_xz, style.st_type, style.st_sex, style.st_pitch, style.st_patern, style.st_bd,
       style.st_selltype, style.st_form, style.st_stylist, style.st_price, style.unit, style.comment style_comment, style.rptsizegrp_id sys_rptsizegrp_id,
       CASE WHEN a.d_type = 0 THEN '全局盘点' 
            WHEN a.d_type = 1 THEN '局部盘点' 
            WHEN a.d_type = 3 THEN '库存调整单' 
            WHEN a.d_type = 5 THEN '款式库存调整单' 
       END AS type_name
INTO {0}
FROM u_inventory a
INNER JOIN u_inventorysub b ON b.code = a.id
INNER JOIN b_clothing sku ON sku.id = b.clothing_id
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
INNER JOIN b_looksub looksub ON looksub.id = style.brand_id
WHERE 1 = 1", data_table));
            // The test is an exact string match, so any text other than "True" applies the status
            // filter.
            if (p.Get("filter_all_form").Value != "True")
            {
                // A filter_formtype outside 1 to 5 adds no status condition.
                if (p.Get("filter_formtype").Value == "1")    //已审核
                {
                    sb.Sql.AppendLine("AND a.chk_sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "2")   //已过账
                {
                    sb.Sql.AppendLine("AND a.sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "3")   //已审核未过账
                {
                    sb.Sql.AppendLine("AND a.chk_sure > 0 AND a.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "4")
                {
                    sb.Sql.AppendLine("AND a.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "5")   //未审核未过账
                {
                    sb.Sql.AppendLine("AND a.chk_sure = 0 AND a.sure = 0");
                }
            }
            // These are three independent checks on one value, so at most one date range is added.
            // Any other value leaves dates unfiltered, although both date parameters are still
            // passed.
            if (p.Get("filter_datetype").Value == "0")
            {
                sb.Sql.AppendLine("AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "1")
            {
                sb.Sql.AppendLine("AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "2")
            {
                sb.Sql.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            // zero records whether at least one column test was appended inside the bracket opened
            // below.
            Boolean zero = false;
            if (p.Get("filter_zero_nums").Value == "True")    //剔除零数量
            {
                // Each requested quantity column adds an "ISNULL(x,0)!=0 OR" test, so a line
                // survives if any one of those quantities is non-zero.
                sb.Sql.Append("AND (");
                // The counted column is tested when either pd_nums or spsums is shown, since
                // spsums is derived from b.nums.
                if (list.Exists(v1 => v1.GetString("FieldName") == "data_table.pd_nums")||
                    list.Exists(v1 => v1.GetString("FieldName") == "data_table.spsums"))
                {
                    zero = true;
                    sb.Sql.Append(" ISNULL(b.nums,0)!=0 OR");
                }
                if (list.Exists(v1 => v1.GetString("FieldName") == "data_table.kc_nums"))
                {
                    zero = true;
                    sb.Sql.Append(" ISNULL(b.k_num,0)!=0 OR");
                }
                if (list.Exists(v1 => v1.GetString("FieldName") == "data_table.cynums")||
                    list.Exists(v1 => v1.GetString("FieldName") == "data_table.cysums"))
                {
                    zero = true;
                    sb.Sql.Append(" ISNULL(b.dnums,0)!=0 OR");
                }
                // When no quantity column is shown, the bracket is closed as "(1=1)", so the
                // opened "AND (" stays valid and filters nothing.
                if (!zero)
                    sb.Sql.Append("1=1)");
                else
                {
                    // The last appended fragment always ends in "OR", so dropping two characters
                    // removes it. For example, "... ISNULL(b.k_num,0)!=0 OR" becomes "...
                    // ISNULL(b.k_num,0)!=0 " and then gets ")".
                    String where=sb.Sql.ToString();
                    where = where.Substring(0, where.Length - 2);
                    // The whole buffer, including the permission SQL added earlier, is cleared and
                    // written back without the trailing OR.
                    sb.Sql.Length = 0;
                    sb.Sql.AppendLine(where);
                    sb.Sql.Append(")");
                }
            }
            // The begin and end dates are bound as parameters rather than formatted into the text,
            // and they are matched by the @filter_begdate and @filter_enddate names used in the
            // date clauses.
            sb.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }

    }

}
