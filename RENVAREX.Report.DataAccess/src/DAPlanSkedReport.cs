/*
 * Copies the detail lines of u_plansked bills into a new caller-named table through one SELECT ...
 * INTO. Rows are restricted by inner joins against #supp, #getdpt and #sty, and each row gains
 * supplier, depot, item, style, color and size data. Conditions for status, date and zero quantity
 * are appended from string flags in p, and then the two dates are bound and the statement
 * executes.
 */
using Cloud.Public.Entity;
using Cloud.Public;

namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// Keeps no state; each call builds and executes one statement.
    /// </summary>
    public class DAPlanSkedReport
    {
        /// <summary>
        /// 根据条件生成数据集
        /// </summary>
        public void Insertdata_table(DbFactory db, string data_table,CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // These calls precede the SELECT on the same builder. The query inner-joins #supp on
            // supplier_id, #getdpt on depot_id and #sty on the item's style_id.
            sql.AddPowerSupplier(p);
            sql.AddPowerGetdpt(p);
            sql.AddPowerStyle(p);
            // Unlike the u_plan report, the st_ amounts here multiply nums by the b_clothing
            // prices (alias c), and the query has no style comment or y_nums columns. Because #sty
            // is inner-joined on c.style_id, a bill with no detail line produces no row. SELECT
            // INTO requires that data_table does not yet exist.
            sql.AppendLine(@"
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
        c.oldclothing,
        c.clothingid ,
        d.styleid ,
        d.s_name AS style_name ,
        d.helpid AS style_help ,
        b.nums * c.j_cost AS st_jcsums ,
        b.nums * c.j_price AS st_jpsums ,
        b.nums * c.x_price AS st_xpsums ,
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
        CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date,c.rptsize_id
INTO " + data_table + @"     
FROM    dbo.u_plansked ( NOLOCK ) a
        LEFT JOIN dbo.u_planskedsub ( NOLOCK ) b ON b.code = a.id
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
            // Only the exact string "True" in filter_all_form skips the status condition.
            if (p.Get("filter_all_form").Value != "True")
            {
                // For example, "3" keeps bills with chk_sure > 0 and sure = 0, while a value
                // outside "1" to "5" adds nothing.
                if (p.Get("filter_formtype").Value == "1")
                {
                    sql.Sql.AppendLine("AND a.chk_sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "2")
                {
                    sql.Sql.AppendLine("AND a.sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "3")
                {
                    sql.Sql.AppendLine("AND a.chk_sure > 0 AND a.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "4")
                {
                    sql.Sql.AppendLine("AND a.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "5")
                {
                    sql.Sql.AppendLine("AND a.chk_sure = 0 AND a.sure = 0");
                }
            }
            // "0", "1" and "2" filter on sure_date, chk_date and cr_date respectively, inclusive
            // at both ends. Other values apply no date range.
            if (p.Get("filter_datetype").Value=="0")
            {
                sql.Sql.AppendLine("AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "1")
            {
                sql.Sql.AppendLine("AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "2")
            {
                sql.Sql.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            // isnull turns a missing nums into 0, so lines with zero or NULL quantity are
            // excluded.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                sql.Sql.AppendLine("AND isnull(b.nums,0)!=0");
            }
            // Supplies @filter_begdate and @filter_enddate as the raw parameter strings on every
            // call.
            sql.Execute(new {filter_begdate=p.Get("filter_begdate").Value,filter_enddate=p.Get("filter_enddate").Value});
        }
    }
}
