/*
 * Builds a report comparing planned purchase quantities with scheduled and received quantities
 * over a confirmed-date range. GetRepot runs two batches. The first stages plan, scheduled and
 * received lines into the table named by tablename and reads the distinct type and size pairs back
 * into sizelist. The second turns each pair into a pivot column, aggregates per plan code, style
 * and color, and appends a subtotal row per code. GetData writes a per-receipt, per-size
 * comparison against receipt-plan lines and returns sql.TableName. GetSizeList reads the sizes
 * from a table with that layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using System.Data;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    public class DAIndentPlanDiffRateReport
    {
        /// <summary>
        /// The pivot columns of the result depend on what the first query returns through sizelist,
        /// so the two batches must run in this order on the same SqlBuilderEntity.
        /// </summary>
        public DataTable GetRepot(DbReport db, CloudParamEntity param, string tablename, DbObject data, ref DbArray sizelist)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            // These calls come before any SQL is appended; every staging insert inner-joins #supp
            // and #sty, so lines whose supplier or style is not in them are left out.
            sql.AddPowerSupplier(param);
            sql.AddPowerStyle(param);
            DbObject json = JsonHelper.JsonToDbObject(param.Data);

            Int16 summary = data.GetInt16("summary");

            StringBuilder fields_A = new StringBuilder();       //转置
            StringBuilder fields_A1 = new StringBuilder();      //转置
            StringBuilder fields_A2 = new StringBuilder();      //转置

            // '1jh' rows are confirmed plan lines. '2cc' and '3rk' rows are scheduled and received
            // lines traced back through u_make (and u_indepotplan for receipts) and stored under
            // the plan's id and code, so all three group by oid. '4cyl' pairs plan and receipt
            // rows on plan id and SKU and stores received over planned, or 0 when planned is 0 or
            // NULL: 40 received against 50 planned gives 0.8. '4cyl' rows leave j_price NULL.
            string tempdb = $@"
IF OBJECT_ID('tempdb..{tablename}') <> 0
    DROP TABLE {tablename}
    ;
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
;

CREATE TABLE {tablename}
(
    dtype VARCHAR(200)
  , oid VARCHAR(200)
  , code VARCHAR(200)
  , czid VARCHAR(200)
  , supplier_id VARCHAR(200)
  , sku VARCHAR(200)
  , style_id VARCHAR(200)
  , color_id VARCHAR(200)
  , size_id VARCHAR(200)
  , nums NUMERIC(18, 6)
  , j_price NUMERIC(18, 6)
  , sure_date DATE
)
;

INSERT INTO {tablename}
(
    dtype
  , oid
  , code
  , supplier_id
  , sku
  , style_id
  , color_id
  , size_id
  , nums
  , j_price
  , sure_date
)
SELECT
    '1jh' dtype
  , main.id
  , main.code
  , main.supplier_id
  , mainsub.clothing_id
  , sku.style_id
  , sku.color_id
  , sku.size_id
  , mainsub.nums
  , mainsub.j_price
  , main.sure_date
FROM
    u_plan main
INNER JOIN u_plansub mainsub ON mainsub.code = main.id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #supp supp ON supp.id = main.supplier_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
;

INSERT INTO {tablename}
(
    dtype
  , oid
  , code
  , supplier_id
  , sku
  , style_id
  , color_id
  , size_id
  , nums
  , j_price
  , sure_date
)
SELECT
    '2cc' dtype
  , pla.id
  , pla.code
  , main.supplier_id
  , mainsub.clothing_id
  , sku.style_id
  , sku.color_id
  , sku.size_id
  , mainsub.nums
  , mainsub.j_price
  , main.sure_date
FROM
    u_plansked main
INNER JOIN u_planskedsub mainsub ON mainsub.code = main.id
INNER JOIN u_make make ON make.id = main.cz_id
INNER JOIN u_plan pla ON pla.id = make.cz_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #supp supp ON supp.id = main.supplier_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
;

INSERT INTO {tablename}
(
    dtype
  , oid
  , code
  , supplier_id
  , sku
  , style_id
  , color_id
  , size_id
  , nums
  , j_price
  , sure_date
)
SELECT
    '3rk' AS dtype
  , pla.id
  , pla.code
  , main.supplier_id
  , mainsub.clothing_id
  , sku.style_id
  , sku.color_id
  , sku.size_id
  , mainsub.nums
  , mainsub.j_price
  , main.sure_date
FROM
    u_indepot main
INNER JOIN u_indepotsub mainsub ON mainsub.code = main.id
INNER JOIN u_indepotplan indepotplan ON indepotplan.id = main.cz_id
INNER JOIN u_make make ON make.id = indepotplan.cz_id
INNER JOIN u_plan pla ON pla.id = make.cz_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN #supp supp ON supp.id = main.supplier_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
;

INSERT INTO {tablename}
(
    dtype
  , oid
  , code
  , supplier_id
  , sku
  , style_id
  , color_id
  , size_id
  , nums
  , sure_date
)
SELECT
    '4cyl' dtype
  , a.oid
  , a.code
  , a.supplier_id
  , a.sku
  , a.style_id
  , a.color_id
  , a.size_id
  , CASE WHEN ISNULL(a.nums, 0) = 0 THEN 0
         ELSE b.nums / CAST(a.nums AS NUMERIC(18, 2))
    END
  , a.sure_date
FROM
    {tablename} a
INNER JOIN {tablename} b ON a.oid = b.oid
                       AND a.sku = b.sku
WHERE
    a.dtype = '1jh'
    AND b.dtype = '3rk'
;
";

            sql.Append(tempdb);

            // Gives one row per dtype and size present in the staged rows, so a size found in both
            // '1jh' and '3rk' yields two rows; the numeric prefixes keep the types in 1jh, 2cc,
            // 3rk, 4cyl order.
            sql.Append($@"
	SELECT
		main.dtype
	  , size.id
	  , size.sizeid
	  , size.sizename
	FROM
		{tablename} main
	INNER JOIN b_size size ON size.id = main.size_id
	GROUP BY
		main.dtype
	  , size.id
	  , size.sizeid
	  , size.sizename
	  , size.showorder
	ORDER BY
		main.dtype
	  , size.id
	  , size.showorder
	;
");

            // The end date gets ' 23:59:59.997' so BETWEEN covers the whole last day; .997 is the
            // last DATETIME value before midnight because DATETIME stores time in steps of about 3
            // ms.
            sizelist = sql.Query(new
            {
                begdater = json.GetString("begdate"),
                enddater = json.GetString("enddate") + " 23:59:59.997"
            });

            // i starts at 1, so n size rows give columns s1 to sn in sizelist order. fields_A sums
            // nums per type and size for detail rows, fields_A1 totals each column for the
            // subtotal row, and fields_A2 names it in the INSERT list, so the three must stay in
            // step.
            int i = 0;
            foreach(DbObject item in (List<DbObject>)sizelist)
            {
                i++;

                // dtype and id are pasted into the SQL text as literals, so single quotes are
                // doubled.
                fields_A.Append(
                    $@"
  , SUM(   CASE WHEN main.dtype = '{(item.GetString("dtype") ?? "").Replace("'", "''")}'
                     AND main.size_id = '{(item.GetString("id") ?? "").Replace("'", "''")}' THEN main.nums
           END
       ) s{i}
"
                    );
                fields_A1.Append(
                    $@"
  , SUM(s{i}) s{i}
"
                    );
                fields_A2.Append(
                    $@"
  , s{i}
"
                    );
            }

            // Clears the first batch's text so it is not sent again; the second batch only reads
            // the rows already in tablename.
            sql.Sql = new StringBuilder();

            // Detail rows group by plan code, style and color; sure_date is the latest receipt
            // date, or NULL when nothing was received. cyls is received over planned, 0 when
            // planned sums to 0. cysums prices the shortfall at the highest unit price: planned
            // 50, received 40, price 12 gives 120. AVG skips the NULL prices of '4cyl' rows.
            sql.Append(
                $@"
SELECT
    main.code
  , cast(MAX(CASE WHEN main.dtype = '3rk' THEN main.sure_date END) as varchar(10)) sure_date
  , style.st_dh_date
  , supplier.supplierid
  , supplier.s_name supp_name
  , style.st_cloth
  , style.styleid
  , style.s_name
  , color.colorid
  , color.colorname
  {fields_A}
  , SUM(   CASE WHEN main.dtype = '1jh' THEN main.nums
           END
       ) jhnums
  , SUM(   CASE WHEN main.dtype = '2cc' THEN main.nums
           END
       ) ccnums
  , SUM(   CASE WHEN main.dtype = '3rk' THEN main.nums
           END
       ) rknums
  , CASE WHEN SUM(   CASE WHEN main.dtype = '1jh' THEN main.nums
                     END
                 ) = 0 THEN 0
         ELSE SUM(   CASE WHEN main.dtype = '3rk' THEN main.nums
                     END
                 ) / CAST(SUM(   CASE WHEN main.dtype = '1jh' THEN main.nums
                                 END
                             ) AS NUMERIC(18, 6))
    END cyls
  , AVG(main.j_price) jprice
  , (SUM(   CASE WHEN main.dtype = '1jh' THEN main.nums
            END
        ) - CAST(ISNULL(SUM(   CASE WHEN main.dtype = '3rk' THEN main.nums
                               END
                           ), 0) AS NUMERIC(18, 6))
    ) * MAX(main.j_price) cysums
INTO #asssaaa
FROM
    {tablename} main
INNER JOIN b_supplier supplier ON supplier.id = main.supplier_id
INNER JOIN b_style style ON style.id = main.style_id
INNER JOIN b_color color ON color.id = main.color_id
GROUP BY
    main.code
  , style.st_dh_date
  , supplier.supplierid
  , supplier.s_name
  , style.st_cloth
  , style.styleid
  , style.s_name
  , color.colorid
  , color.colorname
;



INSERT INTO #asssaaa
(
    code
  , sure_date
  , st_dh_date
  , supplierid
  , supp_name
  , st_cloth
  , styleid
  , s_name
  , colorid
  , colorname
  , jhnums
  , ccnums
  , rknums
  , cyls
  , jprice
  , cysums
  {fields_A2}
)
SELECT
    main.code
  , 'z小计'
  , NULL
  , ''
  , ''
  , ''
  , ''
  , ''
  , ''
  , ''
  , SUM(jhnums) jhnums
  , SUM(ccnums) ccnums
  , SUM(rknums) rknums
  , CASE WHEN ISNULL(SUM(jhnums), 0) = 0 THEN 0
         ELSE SUM(rknums) / SUM(jhnums)
    END cyls
  , AVG(jprice)
  , SUM(cysums)
  {fields_A1}
FROM
    #asssaaa main
GROUP BY
    main.code
;



SELECT row_number() over(order by code) xh,* FROM #asssaaa ORDER BY code, sure_date;

"
                );
            // Each code's subtotal row has sure_date 'z小计', which sorts after the date strings and
            // NULL, so it comes last within its code. Its cyls is total received over total
            // planned, not an average of the detail ratios.
            return sql.QueryTable(new
            {
                begdate = json.GetString("begdate"),
                enddate = json.GetString("enddate") + " 23:59:59.997"
            });
        }

        /// <summary>
        /// Receipt lines are matched on SKU to the lines of the receipt plan named by main.cz_id,
        /// then grouped by receipt code, day, style, color and size. diffrate adds received/planned
        /// - 1 per joined line, or 0 when the plan line is missing or 0: 12 against 10 gives 0.2.
        /// diffsums counts a missing side as 0 and prices the gap at the style's j_price: (12 - 10)
        /// * 5 = 10.
        /// </summary>
        public string GetData(DbReport db, CloudParamEntity param, string tablename, DbObject data)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            sql.AddPowerSupplier(param);
            sql.AddPowerStyle(param);
            DbObject json = JsonHelper.JsonToDbObject(param.Data);

            sql.Append(
                $@"
SELECT
    main.code
  , CAST(main.sure_date AS DATE) sure_date
  , style.st_dh_date
  , supp.supplierid supp_code
  , supp.s_name supp_name
  , style.st_cloth
  , style.styleid style_code
  , style.s_name style_name
  , color.colorid color_code
  , color.colorname color_name
  , size.id size_id
  , size.sizeid size_code
  , size.sizename size_name
  , size.showorder
  , SUM(mainsub.nums) rknums
  , SUM(vicesub.nums) jhnums
  , SUM(   CASE WHEN ISNULL(vicesub.nums, 0) = 0 THEN 0
               ELSE mainsub.nums / vicesub.nums - 1
           END
       ) diffrate
  , AVG(mainsub.s_price) s_price
  , SUM((ISNULL(mainsub.nums, 0) - ISNULL(vicesub.nums, 0)) * style.j_price) diffsums
INTO
    @@temptable
FROM
    u_indepot main
INNER JOIN u_indepotsub mainsub ON mainsub.code = main.id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN #sty sty ON sty.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
INNER JOIN b_supplier supp ON supp.id = main.supplier_id
INNER JOIN #supp sup ON sup.id = main.supplier_id
LEFT JOIN u_indepotplan vice ON vice.id = main.cz_id
LEFT JOIN u_indepotplansub vicesub ON vicesub.code = vice.id
                                  AND vicesub.clothing_id = mainsub.clothing_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdater AND @enddater
GROUP BY
    CAST(main.sure_date AS DATE)
  , main.code
  , style.st_dh_date
  , supp.supplierid
  , supp.s_name
  , style.st_cloth
  , style.styleid
  , style.s_name
  , color.colorid
  , color.colorname
  , size.id
  , size.sizeid
  , size.sizename
  , size.showorder
;
");

            // Nothing is read back here; the rows stay in the table written by SELECT INTO.
            sql.Execute(new
            {
                begdater = json.GetString("begdate"),
                enddater = json.GetString("enddate") + " 23:59:59.997"
            });


            return sql.TableName;
        }

        /// <summary>
        /// Reads the size_id, size_code and showorder columns that GetData's SELECT produces,
        /// giving one row per size ordered by showorder.
        /// </summary>
        public DbArray GetSizeList(DbReport db, string tablename)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            sql.Append($@"
SELECT
    size_id
  , size_code
FROM
    {tablename}
GROUP BY
    size_id
  , size_code
  , showorder
ORDER BY
    showorder
;
");

            return sql.Query(null);
        }

        
    }
}
