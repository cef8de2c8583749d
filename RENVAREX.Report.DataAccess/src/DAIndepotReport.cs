/*
 * Builds a purchase-receipt detail table with one row per receipt line, created by SELECT ... INTO
 * under the name the caller passes as data_table. The permission calls come first. Then the fixed
 * query text is appended. Then optional WHERE clauses for bill status, date range and zero
 * quantity are added, each chosen by comparing a string value read from p. Last, Execute runs the
 * whole text with only the begin and end dates bound as parameters.
 */
using System;
using Cloud;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// 采购入库明细报表
    /// </summary>
    public class DAIndepotReport
    {
        /// <summary>
        /// data_table becomes the target of SELECT INTO, so the statement creates a table under
        /// that name when it runs. Every filter in p is read as a string and compared with literals
        /// such as "True" or "1".
        /// </summary>
        public void Insertdata_table(DbFactory db, String data_table, CloudParamEntity p)
        {
            /*
             * 注意查询条件： 这条线是根据供应商、仓库、商品款号查询、 对应：供应商条码库、仓库条码库、款号条码库
             * 根据单据状态、单据类型、单据日期查询 也是根据条码来查询
             */
            SqlBuilderEntity builder = new SqlBuilderEntity(db);

            // The query below inner-joins #supp, #getdpt and #sty on supplier_id, depot_id and
            // style_id. A receipt line is kept only when all three ids appear in those tables.
            builder.AddPowerSupplier(p);
            builder.AddPowerGetdpt(p);
            builder.AddPowerStyle(p);

            // u_indepotsub and b_clothing are left-joined, but the inner join to #sty on
            // c.style_id drops any bill without lines, because a NULL style id matches nothing.
            // Each amount is quantity times unit price, e.g. nums 3 and j_cost 40 give jcsums 120.
            // two_discount rounds discount to two places, so 0.856 becomes 0.86. Style 126 cuts
            // dates to yyyy-mm-dd. date_year and date_month take yyyy and mm from sure_date. Empty
            // or NULL selltype and salestype become 'Z其他'.
            builder.AppendLine(@"SELECT  c.style_id ,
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
        CAST( b.discount AS decimal(18,2)) two_discount,
        b.s_price ,
        b.nums ,
        b.nums * b.j_cost AS jcsums ,
        b.nums * b.j_price AS jpsums ,
        b.nums * b.x_price AS xpsums ,
        b.nums * b.s_price AS spsums ,
        b.nums * d.h_cost as toalh_cost,
        c.oldclothing ,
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
        a.cr_name ,d.st_sup_stycode,
        CONVERT(VARCHAR(10), a.cr_date, 126) AS cr_date ,
        a.chk_name ,
        CONVERT(VARCHAR(10), a.chk_date, 126) AS chk_date ,
        a.sure_name ,
        CONVERT(VARCHAR(4),a.sure_date, 126) AS date_year,
        RIGHT(CONVERT(VARCHAR(7),a.sure_date, 126),2) AS date_month,
        CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date,c.rptsize_id
INTO " + data_table + @"    
FROM    dbo.u_indepot ( NOLOCK ) a
        LEFT JOIN dbo.u_indepotsub ( NOLOCK ) b ON b.code = a.id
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

            //{1-已审核, 2-已确认, 3-已复核未确认, 4-未确认, 5-未审核}
            if (p.Get("filter_all_form").Value != "True")
            {
                // Only values "1" to "5" add a status clause. Any other value, like
                // filter_all_form being "True", keeps bills of every status.
                if (p.Get("filter_formtype").Value == "1")
                {
                    builder.Sql.AppendLine("AND a.chk_sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "2")
                {
                    builder.Sql.AppendLine("AND a.sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "3")
                {
                    // Keeps bills whose chk_sure is above zero while sure is still zero.
                    builder.Sql.AppendLine("AND a.chk_sure > 0 AND a.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "4")
                {
                    builder.Sql.AppendLine("AND a.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "5")
                {
                    // Needs both flags at zero, a narrower set than "4", which checks sure alone.
                    builder.Sql.AppendLine("AND a.chk_sure = 0 AND a.sure = 0");
                }
            }

            //{0-确认日期, 1-复核日期, 2-制单日期}
            if (p.Get("filter_datetype").Value == "0")
            {
                // BETWEEN includes both ends. If filter_datetype is not "0", "1" or "2", no date
                // clause is added and every date qualifies.
                builder.Sql.AppendLine("AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            }

            if (p.Get("filter_datetype").Value == "1")
            {
                builder.Sql.AppendLine("AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate");
            }

            if (p.Get("filter_datetype").Value == "2")
            {
                builder.Sql.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }

            if (p.Get("filter_zero_nums").Value == "True")
            {
                // ISNULL turns a missing quantity into 0, so lines with NULL nums are dropped
                // along with zero ones.
                builder.Sql.AppendLine("AND ISNULL(b.nums,0)!=0");
            }

            // Both dates are bound even when no date clause uses them.
            builder.Execute(new {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }
    }
}
