/*
 * Builds one SQL Server batch that copies u_outdepot headers with their u_outdepotsub lines into a
 * new table named data_table, one row per line. Each row carries supplier, receiving depot, item,
 * style, colour and size data, price totals, and the year and month parts of sure_date. The
 * SqlBuilderEntity first receives the permission tables, then the fixed SELECT INTO with WHERE
 * 1=1, then optional AND clauses picked from string parameters. Execute then binds the date range.
 */
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DAOutdepotReport
    {
        public void Insertdata_table(DbFactory db, string data_table, CloudParamEntity p)
        {
            // #supp, #getdpt and #sty are inner-joined on supplier, receiving depot and style, so
            // only rows whose ids they hold are copied.
            SqlBuilderEntity sqlE = new SqlBuilderEntity(db);
            //权限过滤
            sqlE.AddPowerSupplier(p);
            sqlE.AddPowerGetdpt(p);
            sqlE.AddPowerStyle(p);

            // toalh_cost and st_hcsums hold the same product, nums times the style's h_cost: nums
            // 2 and h_cost 30 give 60 in both. date_year keeps the first four characters of the
            // style-126 string, and date_month keeps the two characters after the hyphen, so month
            // seven appears as "07". A NULL sure_date gives NULL for both. The INNER JOIN to #sty
            // drops headers that have no lines.
            sqlE.AppendLine(@"
SELECT  c.style_id ,
        a.depot_id ,
        a.code ,
        a.bill ,
        a.cz_code ,
        CASE WHEN ISNULL(a.selltype,'') = '' THEN 'Z其他' ELSE a.selltype END AS selltype ,
        CASE WHEN ISNULL(a.salestype,'') = '' THEN 'Z其他' ELSE a.salestype END AS salestype ,
        h.supplierid ,
        h.s_name AS supplier_name ,
        g.depotid ,
        g.s_name AS depot_name ,
        CONVERT(VARCHAR(10), a.set_date, 126) AS set_date ,
        CONVERT(VARCHAR(10), a.get_date, 126) AS get_date ,
        b.j_cost ,
        b.j_price ,
        b.x_price ,
        b.discount ,
        CAST(b.discount AS decimal(18,2)) two_discount,
        b.s_price ,
        b.nums ,
        b.nums * b.j_cost AS jcsums ,
        b.nums * b.j_price AS jpsums ,
        b.nums * b.x_price AS xpsums ,
        b.nums * b.s_price AS spsums ,
        b.nums * d.h_cost as toalh_cost,
        c.oldclothing,
        c.clothingid ,
        d.styleid ,
        d.s_name AS style_name ,
        d.helpid AS style_help ,
        d.st_sup_stycode,
        b.nums * d.j_cost AS st_jcsums ,
        b.nums * d.h_cost AS st_hcsums ,
        b.nums * d.j_price AS st_jpsums ,
        b.nums * d.x_price AS st_xpsums ,
        CONVERT(VARCHAR(10), a.crdate, 126) AS crdate ,
        a.comment AS bill_commment ,
        e.colorid ,
        e.colorname ,
        e.showorder AS color_showorder ,
        f.sizeid ,
        f.sizename ,
        f.showorder AS size_showorder ,
        a.cr_name ,
        CONVERT(VARCHAR(10), a.cr_date, 126) AS cr_date ,
        a.chk_name ,
        CONVERT(VARCHAR(10), a.chk_date, 126) AS chk_date ,
        a.sure_name ,
        CONVERT(VARCHAR(4),a.sure_date, 126) AS date_year,
        RIGHT(CONVERT(VARCHAR(7),a.sure_date, 126),2) AS date_month,
        CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date,c.rptsize_id
INTO " + data_table + @"
FROM    dbo.u_outdepot ( NOLOCK ) a
        LEFT JOIN dbo.u_outdepotsub ( NOLOCK ) b ON b.code = a.id
        INNER JOIN #supp ( NOLOCK ) t1 ON a.supplier_id=t1.id
        INNER JOIN #getdpt ( NOLOCK ) t2 ON a.depot_id=t2.id
        LEFT JOIN dbo.b_clothing ( NOLOCK ) c ON c.id = b.clothing_id
        INNER JOIN #sty ( NOLOCK ) t3 on c.style_id = t3.id
        LEFT JOIN dbo.b_style ( NOLOCK ) d ON d.id = c.style_id
        LEFT JOIN dbo.b_color ( NOLOCK ) e ON e.id = c.color_id
        LEFT JOIN dbo.b_size ( NOLOCK ) f ON f.id = c.size_id
        LEFT JOIN dbo.b_depot ( NOLOCK ) g ON g.id = a.depot_id
        LEFT JOIN dbo.b_supplier ( NOLOCK ) h ON h.id = a.supplier_id
WHERE 1=1 
--AND EXISTS(SELECT 1 FROM #supp t1 WHERE h.id=t1.id)
--AND EXISTS(SELECT 1 FROM #getdpt t2 WHERE g.id=t2.id)
--AND EXISTS(SELECT 1 FROM #sty t3 WHERE c.style_id=t3.id)");



            // This applies only when filter_all_form is not "True". Then filter_formtype 1 to 5
            // adds one chk_sure and sure condition, and other values add nothing.
            if (p.Get("filter_all_form").Value != "True")
            {
                if (p.Get("filter_formtype").Value == "1")
                {
                    sqlE.Sql.AppendLine("AND a.chk_sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "2")
                {
                    sqlE.Sql.AppendLine("AND a.sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "3")
                {
                    sqlE.Sql.AppendLine("AND a.chk_sure > 0 AND a.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "4")
                {
                    sqlE.Sql.AppendLine("AND a.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "5")
                {
                    sqlE.Sql.AppendLine("AND a.chk_sure = 0 AND a.sure = 0");
                }
            }
            // filter_datetype 0, 1 or 2 adds one inclusive range on sure_date, chk_date or
            // cr_date; any other value skips it.
            if (p.Get("filter_datetype").Value == "0")
            {
                sqlE.Sql.AppendLine("AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "1")
            {
                sqlE.Sql.AppendLine("AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "2")
            {
                sqlE.Sql.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }

              

            // Drops lines whose nums is zero or NULL.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                sqlE.Sql.AppendLine("AND isnull(b.nums,0)!=0");
            }
            // The dates are bound whether or not a date clause was added.
            sqlE.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value
                ,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }
    }
}
