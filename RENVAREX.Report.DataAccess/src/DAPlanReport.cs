/*
 * Copies the detail lines of u_plan bills into a new table whose name the caller supplies, using a
 * single SELECT ... INTO. Access is limited through inner joins to #supp, #getdpt and #sty. Each
 * row adds supplier, receiving depot, item, style, color and size data, along with a
 * planned-versus-original quantity difference. Status, date and zero-quantity filters are appended
 * from the string flags in p before the dates are bound and the statement runs.
 */
using Cloud.Public.Entity;
using Cloud.Public;

namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// Has no fields; each call is independent and issues one statement through its own builder.
    /// </summary>
    public class DAPlanReport
    {
        /// <summary>
        /// 根据条件生成数据集
        /// </summary>
        public void Insertdata_table(DbFactory db, string data_table,CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The supplier filter replaces the shipping-depot filter used by the outbound reports.
            // The query inner-joins #supp on a.supplier_id, as well as #getdpt and #sty.
            sql.AddPowerSupplier(p);
            sql.AddPowerGetdpt(p);
            sql.AddPowerStyle(p);
            // tz_nums is isnull(y_nums,0) minus nums: y_nums 10 and nums 7 give 3, while NULL
            // y_nums and nums 4 give -4. The style comment comes from a subquery grouped by code
            // and style_id that keeps max(comment), so each bill and style contributes at most one
            // comment and does not multiply detail rows. WHERE 1=1 lets every appended clause
            // start with AND.
            sql.AppendLine(@"SELECT  c.style_id ,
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
        b.nums * d.j_cost AS st_jcsums ,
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
        CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date,c.rptsize_id,
        i.comment AS style_comment,
        isnull(b.y_nums,0)-b.nums AS tz_nums,
        isnull(b.y_nums,0) AS y_nums
INTO " + data_table + @"  
FROM    dbo.u_plan ( NOLOCK ) a
        LEFT JOIN dbo.u_plansub ( NOLOCK ) b ON b.code = a.id
        INNER JOIN #supp ( NOLOCK ) t1 ON a.supplier_id=t1.id
        INNER JOIN #getdpt ( NOLOCK ) t2 ON a.depot_id=t2.id
        LEFT JOIN dbo.b_clothing ( NOLOCK ) c ON c.id = b.clothing_id
        INNER JOIN #sty ( NOLOCK ) t3 on c.style_id = t3.id
        LEFT JOIN dbo.b_style ( NOLOCK ) d ON d.id = c.style_id
        LEFT JOIN dbo.b_color ( NOLOCK ) e ON e.id = c.color_id
        LEFT JOIN dbo.b_size ( NOLOCK ) f ON f.id = c.size_id
        LEFT JOIN dbo.b_depot ( NOLOCK ) g ON g.id = a.depot_id
        LEFT JOIN dbo.b_supplier ( NOLOCK ) h ON h.id = a.supplier_id
        LEFT JOIN (select k1.code,k1.style_id,max(comment) as comment from dbo.u_planstyle AS k1 (NOLOCK) group by k1.code,k1.style_id) AS i ON i.code=a.id and i.style_id=t3.id
WHERE 1=1 
--AND EXISTS(SELECT 1 FROM #supp t1 WHERE h.id=t1.id)
--AND EXISTS(SELECT 1 FROM #getdpt t2 WHERE g.id=t2.id)
--AND EXISTS(SELECT 1 FROM #sty t3 WHERE c.style_id=t3.id)");
            // The status clause is added only when filter_all_form differs from the exact string
            // "True".
            if (p.Get("filter_all_form").Value != "True")
            {
                // For example, "1" keeps bills with chk_sure > 0 and "2" keeps bills with sure >
                // 0. An unlisted value adds no condition.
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
            // "0", "1" and "2" compare sure_date, chk_date and cr_date respectively, with BETWEEN
            // inclusive at both ends. Any other value leaves the date unrestricted.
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
            // Drops detail lines whose quantity is 0 or NULL.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                sql.Sql.AppendLine("AND isnull(b.nums,0)!=0");
            }
            // The begin and end dates are bound whether or not a date clause was added.
            sql.Execute(new {filter_begdate=p.Get("filter_begdate").Value,filter_enddate=p.Get("filter_enddate").Value});
        }
    }
}
