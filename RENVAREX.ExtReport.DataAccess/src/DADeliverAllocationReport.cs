/*
 * Builds a delivery-versus-allocation report for each SKU in three steps against a report
 * database. GetRepot runs one SQL batch that totals shipped and planned quantities into two named
 * work tables, puts net stock for each clothing_id into a third, and merges and joins them into a
 * result table. Getsizelist lists the sizes in that result in display order. GetReport pivots the
 * result by those sizes at the grouping level set by the summary value. The other two methods read
 * only columns that GetRepot's final SELECT creates (sizeid, showorder, nums, fnums, wfnums,
 * zcnums), so they depend on it having run.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Data;
using System.Text;

namespace RENVAREX.ExtReport.DataAccess
{
    public class DADeliverAllocationReport
    {
        /// <summary>
        /// Runs one batch for the date range in param.Data and returns the builder's TableName.
        /// Shipped totals from u_sell and u_msell go to tablename2. Totals from u_indent and
        /// u_moveplan, with fnums fixed at 0, go to tablename. Net stock for each clothing_id goes
        /// to tablename3. The MERGE writes each shipped total into fnums of the tablename row with
        /// the same clothing, merchant and depot code, or inserts it with nums NULL when no such
        /// row exists. The final select inner-joins stock by clothing_id, so a SKU with no stock
        /// row is dropped from the result.
        /// </summary>
        public string GetRepot(DbReport db, CloudParamEntity param, string tablename, string tablename2, string tablename3, DbObject data)
        {
            // One builder carries the whole batch, so every statement runs in the single Execute
            // below and shares the declared @begdate and @enddate.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerDepot(param);
            sb.AddPowerStyle(param);
            // The date range comes from the JSON in param.Data, not from data; only its begdate
            // and enddate strings are bound below.
            DbObject paramObj = JsonHelper.JsonToDbObject(param.Data);
            DbArray sizelist = new DbArray();
            Int16 summary = data.GetInt16("summary");
            StringBuilder sb_column = new StringBuilder();
            StringBuilder sb_column2 = new StringBuilder();
            StringBuilder sb_column3 = new StringBuilder();
            // In the format arguments, {0}-{2} are tablename2, {3}-{5} tablename, {6}-{8}
            // tablename3, {9} and {11} tablename, {10} tablename2, and {12} tablename3. Stock sums
            // io_type times nums, so a row with io_type -1 and nums 5 lowers its total by 5.
            // Transit rows count only while getsure_date is 0 or later than the end date. wfnums
            // counts NULL as 0: nums 10 and fnums 4 give 6, and an inserted row with fnums 3 gives
            // -3.
            sb.Append(string.Format(@"
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
;
--IF OBJECT_ID('{0}') <> 0
--    DROP TABLE {1}
--    ;

SELECT
    a.clothing_id
  , a.merchant_code
  , a.merchant_name
  , a.depot_code
  , a.depot_name
  , a.st_pitch
  , a.st_cloth
  , a.style_code
  , a.x_price
  , a.colorid
  , a.colorname
  , a.sizeid
  , a.sizename
  , a.showorder
  , SUM(a.nums) nums
INTO
    {2}
FROM
(
    SELECT
        1 tp
      , mainsub.clothing_id
      , merchant.merchantid merchant_code
      , merchant.s_name merchant_name
      , depot.depotid depot_code
      , depot.s_name depot_name
      , style.st_pitch
      , style.st_cloth
      , style.styleid style_code
      , style.x_price
      , color.colorid
      , color.colorname
      , size.sizeid
      , size.sizename
      , size.showorder 
      , mainsub.nums
    FROM
        u_sell main
    LEFT JOIN u_sellsub mainsub ON mainsub.code = main.id
    INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
    INNER JOIN b_depot fdepot ON fdepot.id = main.depot_id
    INNER JOIN b_depot depot ON depot.id = main.setdepot_id
    INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
    INNER JOIN b_style sty ON sty.id = sku.style_id
    INNER JOIN b_style style ON style.id = sku.style_id
    INNER JOIN b_color color ON color.id = sku.color_id
    INNER JOIN b_size size ON size.id = sku.size_id
    INNER JOIN b_merchant merchant ON merchant.id = main.setmerchant_id
    WHERE
        main.sure > 0
        AND main.sure_date BETWEEN @begdate AND @enddate
    UNION ALL
    SELECT
        2 tp
      , mainsub.clothing_id
      , merchant.merchantid merchant_code
      , merchant.s_name merchant_name
      , depot.depotid depot_code
      , depot.s_name depot_name
      , style.st_pitch
      , style.st_cloth
      , style.styleid style_code
      , style.x_price
      , color.colorid
      , color.colorname
      , size.sizeid
      , size.sizename
      , size.showorder 
      , mainsub.nums
    FROM
        u_msell main
    LEFT JOIN u_msellsub mainsub ON mainsub.code = main.id
    INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
    INNER JOIN b_depot fdepot ON fdepot.id = main.depot_id
    INNER JOIN b_depot depot ON depot.id = main.setdepot_id
    INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
    INNER JOIN b_style sty ON sty.id = sku.style_id
    INNER JOIN b_style style ON style.id = sku.style_id
    INNER JOIN b_color color ON color.id = sku.color_id
    INNER JOIN b_size size ON size.id = sku.size_id
    INNER JOIN b_merchant merchant ON merchant.id = main.setmerchant_id
    WHERE
        main.sure > 0
        AND main.sure_date BETWEEN @begdate AND @enddate
) a
GROUP BY
    clothing_id
  , merchant_code
  , merchant_name
  , depot_code
  , depot_name
  , st_pitch
  , st_cloth
  , style_code
  , x_price
  , colorid
  , colorname
  , sizeid
  , sizename
  , showorder 
;

--IF OBJECT_ID('{3}') <> 0
--    DROP TABLE {4}
--    ;

SELECT
    b.clothing_id
  , b.merchant_code
  , b.merchant_name
  , b.depot_code
  , b.depot_name
  , b.st_pitch
  , b.style_code
  , b.st_cloth
  , b.x_price
  , b.colorid
  , b.colorname
  , b.sizeid
  , b.sizename
  , b.showorder
  , SUM(b.nums) nums
  , SUM(b.fnums) fnums
INTO
    {5}
FROM
(
    SELECT
        1 tp
      , mainsub.clothing_id
      , merchant.merchantid merchant_code
      , merchant.s_name merchant_name
      , depot.depotid depot_code
      , depot.s_name depot_name
      , style.st_pitch
      , style.styleid style_code
      , style.st_cloth
      , style.x_price
      , color.colorid
      , color.colorname
      , size.sizeid
      , size.sizename
      , size.showorder
      , mainsub.nums
      , 0 fnums
    FROM
        u_indent main
    INNER JOIN u_indentsub mainsub ON mainsub.code = main.id
    INNER JOIN b_depot sdpt ON sdpt.id = main.setdepot_id
    INNER JOIN b_depot fdpt ON fdpt.id = main.depot_id
    INNER JOIN b_depot depot ON depot.id = main.setdepot_id
    INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
    INNER JOIN b_style sty ON sty.id = sku.style_id
    INNER JOIN b_style style ON style.id = sku.style_id
    INNER JOIN b_color color ON color.id = sku.color_id
    INNER JOIN b_size size ON size.id = sku.size_id
    INNER JOIN b_merchant merchant ON merchant.id = main.setmerchant_id
    WHERE
        main.d_type IN ( 0, 1, 2, 3, 4 )
        AND main.sure_date BETWEEN @begdate AND @enddate
    UNION ALL
    SELECT
        2 tp
      , mainsub.clothing_id
      , merchant.merchantid merchant_code
      , merchant.s_name merchant_name
      , depot.depotid depot_code
      , depot.s_name depot_name
      , style.st_pitch
      , style.st_cloth
      , style.styleid style_code
      , style.x_price
      , color.colorid
      , color.colorname
      , size.sizeid
      , size.sizename
      , size.showorder
      , mainsub.nums
      , 0 fnums
    FROM
        u_moveplan main
    INNER JOIN u_moveplansub mainsub ON mainsub.code = main.id
    INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
    INNER JOIN b_depot fdepot ON fdepot.id = main.depot_id
    INNER JOIN b_depot depot ON depot.id = main.setdepot_id
    INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
    INNER JOIN b_style sty ON sty.id = sku.style_id
    INNER JOIN b_style style ON style.id = sku.style_id
    INNER JOIN b_color color ON color.id = sku.color_id
    INNER JOIN b_size size ON size.id = sku.size_id
    INNER JOIN b_merchant merchant ON merchant.id = main.setmerchant_id
    WHERE
        main.sure > 0
        AND main.sure_date BETWEEN @begdate AND @enddate
) b
GROUP BY
    clothing_id
  , merchant_code
  , merchant_name
  , depot_code
  , depot_name
  , st_pitch
  , st_cloth
  , style_code
  , x_price
  , colorid
  , colorname
  , sizeid
  , sizename
  , showorder
;

IF OBJECT_ID('{6}') <> 0
    DROP TABLE {7}
    ;
SELECT
    zc.clothing_id
  , SUM(zc.nums) nums
INTO
    {8}
FROM
(
    SELECT
        main.clothing_id
      , main.io_type * main.nums nums
    FROM
        view_stock_records main
    INNER JOIN b_depot depot ON depot.id = main.depot_id
    INNER JOIN b_clothing sku ON sku.id = main.clothing_id
    WHERE
        depot.d_type IN ( 0, 1 )
        AND depot.d_type IN ( 0, 1 )
        AND main.sure_date <= @enddate
    UNION ALL
    SELECT
        main.clothing_id
      , main.io_type * main.nums kc_nums
    FROM
        view_stock_transport main
    INNER JOIN b_depot depot ON depot.id = main.depot_id
    INNER JOIN b_clothing sku ON sku.id = main.clothing_id
    WHERE
        depot.d_type IN ( 0, 1 )
        AND main.sure_date <= @enddate
        AND
        (
            main.getsure_date = 0
            OR main.getsure_date > @enddate
        )
) zc
GROUP BY
    zc.clothing_id
;

MERGE INTO {9} a
USING {10} b
ON a.clothing_id = b.clothing_id
   AND a.merchant_code = b.merchant_code
   AND a.depot_code = b.depot_code
WHEN MATCHED THEN
    UPDATE SET
        a.fnums = b.nums
WHEN NOT MATCHED THEN
    INSERT
    (
        clothing_id
      , merchant_code
      , merchant_name
      , depot_code
      , depot_name
      , st_pitch
      , st_cloth
      , style_code
      , x_price
      , colorid
      , colorname
      , sizeid
      , sizename
      , showorder 
      , nums
      , fnums
    )
    VALUES
    (
        b.clothing_id, b.merchant_code, b.merchant_name, b.depot_code, b.depot_name, b.st_pitch, b.st_cloth, b.style_code, b.x_price, b.colorid, b.colorname, b.sizeid, b.sizename, b.showorder, NULL, b.nums
    )
;

SELECT
    main.clothing_id
  , main.merchant_code
  , main.merchant_name
  , main.depot_code
  , main.depot_name
  , main.st_pitch
  , main.st_cloth
  , main.style_code
  , MAX(main.x_price) x_price
  , main.colorid
  , main.colorname
  , main.sizeid
  , main.sizename
  , main.showorder
  , SUM(main.nums) nums
  , SUM(main.fnums) fnums
  , SUM(ISNULL(main.nums, 0)) - SUM(ISNULL(fnums, 0)) wfnums
  , SUM(mains.nums) zcnums
INTO
     @@temptable
FROM
    {11} main
INNER JOIN {12} mains ON mains.clothing_id = main.clothing_id
GROUP BY
    main.clothing_id
  , main.merchant_code
  , main.merchant_name
  , main.depot_code
  , main.depot_name
  , main.st_pitch
  , main.st_cloth
  , main.style_code
  , main.colorid
  , main.colorname
  , main.sizeid
  , main.sizename
  , main.showorder
;
", tablename2, tablename2, tablename2, tablename, tablename, tablename, tablename3, tablename3, tablename3, tablename, tablename2, tablename, tablename3));

            // Appending 23:59:59.997 makes the end date inclusive for the whole day. This is the
            // last tick DATETIME can hold before midnight, because .999 would round up to the next
            // day. The begdater and enddater names are bound to the @begdater and @enddater
            // placeholders in the SQL text.
            sb.Execute(new { begdater = paramObj.GetString("begdate"), enddater = paramObj.GetString("enddate") + " 23:59:59.997" });

            // The rows of the result carry nums, fnums, wfnums and zcnums for each clothing,
            // merchant, depot, style, color and size combination.
            return sb.TableName;

        }

        /// <summary>
        /// Queries the given table at the level set by data's summary and returns the rows as a
        /// DataTable. Below 3, there is one row per style, or per style and color when summary is
        /// 2, with totals only. From 3 up, there is one row per style and color with four columns
        /// for each size in sizelist. Depot is added when summary is 4, and merchant when it is 4
        /// or more, so summary 5 groups by merchant but not by depot.
        /// </summary>
        public DataTable GetReport(DbReport db, DbArray sizelist, string tablename, DbObject data)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            StringBuilder sb_kc = new StringBuilder();
            StringBuilder sb_fh = new StringBuilder();
            StringBuilder sb_wfh = new StringBuilder();
            StringBuilder sb_zc = new StringBuilder();
            Int16 summary = data.GetInt16("summary");

            // Each size adds one CASE column to each of the four builders in sizelist order, so
            // the pivot columns follow that order. For sizeid S the columns are [jhS] from nums,
            // [yfS] from fnums, [wfS] from wfnums and [zcS] from zcnums. With no ELSE, other sizes
            // yield NULL, which SUM skips, so a group lacking size S shows NULL, not 0.
            foreach (DbObject sz in sizelist)
            {
                // sizeid is escaped differently for its two places: as a quoted string literal in
                // the CASE test and inside the bracketed column name.
                sb_kc.AppendLine(string.Format(@"
  , SUM(   CASE WHEN main.sizeid = '{0}' THEN main.nums
           END
       ) [jh{1}]
", EscapeSqlLiteral(sz.GetString("sizeid")), EscapeSqlIdentifier(sz.GetString("sizeid"))));

                sb_fh.AppendLine(string.Format(@"
  , SUM(   CASE WHEN main.sizeid = '{0}' THEN main.fnums
           END
       ) [yf{1}]
", EscapeSqlLiteral(sz.GetString("sizeid")), EscapeSqlIdentifier(sz.GetString("sizeid"))));

                sb_wfh.AppendLine(string.Format(@"
  , SUM(   CASE WHEN main.sizeid = '{0}' THEN main.wfnums
           END
       ) [wf{1}]
", EscapeSqlLiteral(sz.GetString("sizeid")), EscapeSqlIdentifier(sz.GetString("sizeid"))));

                sb_zc.AppendLine(string.Format(@"
  , SUM(   CASE WHEN main.sizeid = '{0}' THEN main.zcnums
           END
       ) [zc{1}]
", EscapeSqlLiteral(sz.GetString("sizeid")), EscapeSqlIdentifier(sz.GetString("sizeid"))));
            }

            // In both branches id is numbered by st_pitch only, so rows that share a st_pitch get
            // numbers in no set order.
            if (summary < 3)
            {
            // The same optional color text goes into the select list and into GROUP BY, so the two
            // stay equal; a non-aggregated column in one but not the other would make SQL Server
            // reject the query.
            sb.Append(string.Format(@"
SELECT
    ROW_NUMBER() OVER (ORDER BY main.st_pitch) id
  , main.st_pitch
  , main.st_cloth
  , main.style_code
  , MAX(main.x_price) x_price
  {0}
  , SUM(main.nums) nums
  , SUM(main.fnums) fnums
  , SUM(ISNULL(main.nums, 0)) - SUM(ISNULL(fnums, 0)) cynums
  , SUM(main.zcnums) zcnums
FROM
    {1} main
GROUP BY
    main.st_pitch
  , main.st_cloth
  , main.style_code
  {2}
;
", summary == 2 ? @"
  , main.colorid
  , main.colorname
" : "", tablename, summary == 2 ? @"
  , main.colorid
  , main.colorname
" : ""));
            }
            else
            {
                // Arguments {0} and {7} add depot only when summary is 4, and {1} and {8} add
                // merchant when it is 4 or more. {2}-{5} insert the size columns grouped as all
                // jh, then yf, wf and zc.
                sb.Append(string.Format(@"
SELECT
    ROW_NUMBER() OVER (ORDER BY main.st_pitch) id
  , main.st_pitch
  , main.st_cloth
  , main.style_code
  {0}
  {1}
  , MAX(main.x_price) x_price
  , main.colorid
  , main.colorname
  {2}
  {3}
  {4}
  {5}
FROM
    {6} main
GROUP BY
    main.st_pitch
  , main.st_cloth
  , main.style_code
  , main.colorid
  , main.colorname
  {7}
  {8}
;
", summary == 4 ? @"
  , main.depot_code
  , main.depot_name
" : "", summary >= 4 ? @"
  , main.merchant_code
  , main.merchant_name
" : "", sb_kc.ToString(), sb_fh.ToString(), sb_wfh.ToString(), sb_zc.ToString(), tablename, summary == 4 ? @"
  , main.depot_code
  , main.depot_name
" : "", summary >= 4 ? @"
  , main.merchant_code
  , main.merchant_name
" : ""));
            }

            
            return sb.QueryTable();

        }

        /// <summary>
        /// Lists the sizes in the given table by ascending showorder; each row carries the sizeid
        /// that GetReport reads from its sizelist entries. Grouping on both sizeid and showorder
        /// gives one row per pair, so a sizeid stored with two showorder values appears twice.
        /// </summary>
        public DbArray Getsizelist(DbReport db, string tablename)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.Append(string.Format(@"
SELECT
    main.sizeid
FROM
    {0} main
GROUP BY
    main.sizeid
  , main.showorder
ORDER BY
    main.showorder ASC
;
", tablename));

            return sb.Query();

        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal: a'b becomes a''b.
        /// A null stays null, and string.Format writes null as an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Doubles each closing bracket so the value can sit inside [...]: x]y becomes [x]]y],
        /// which still names the column x]y.
        /// </summary>
        private static string EscapeSqlIdentifier(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }
    }
}
