/*
 * Builds a detail table of u_make bill lines, one row per line, created by SELECT INTO under
 * data_table. Supplier, receiving-depot and style permission tables are set up first, then the
 * query is appended. Status, date and zero-quantity clauses chosen from p follow, and Execute runs
 * the text with the two dates bound. It has the same shape as the purchase-receipt report but
 * reads other bill tables and fewer columns.
 */
using System;
using Cloud;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// 制订入库明细
    /// </summary>
    public class DAMakeReport
    {
        /// <summary>
        /// data_table is created by the statement. p holds string flags compared with literals such
        /// as "True" and "1".
        /// </summary>
        public void Insertdata_table(DbFactory db, String data_table, CloudParamEntity p)
        {
            /*
             * 注意查询条件： 这条线是根据供应商、仓库、商品款号查询、 对应：供应商条码库、仓库条码库、款号条码库
             * 根据单据状态、单据类型、单据日期查询 也是根据条码来查询
             */
            SqlBuilderEntity builder = new SqlBuilderEntity(db);

            // A bill line survives only if its supplier, receiving depot and style ids appear in
            // #supp, #getdpt and #sty, which the query inner-joins.
            builder.AddPowerSupplier(p);
            builder.AddPowerGetdpt(p);
            builder.AddPowerStyle(p);

            // st_jcsums, st_jpsums and st_xpsums multiply nums by b_clothing prices (c), not
            // b_style prices as in the purchase-receipt report. For example, nums 2 at c.x_price
            // 199 give st_xpsums 398. The inner join to #sty on the left-joined c.style_id drops
            // bills without lines. Empty or NULL selltype and salestype become 'Z其他'.
            builder.AppendLine(@"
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
        CAST( b.discount AS decimal(18,2)) two_discount,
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
FROM    dbo.u_make ( NOLOCK ) a
        LEFT JOIN dbo.u_makesub ( NOLOCK ) b ON b.code = a.id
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
                // A formtype outside "1" to "5" adds no status clause.
                if (p.Get("filter_formtype").Value == "1")
                {
                    builder.Sql.AppendLine("AND a.chk_sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "2")
                {
                    // "2" keeps sure above zero and "4" keeps sure equal to zero, so together they
                    // split bills without overlap.
                    builder.Sql.AppendLine("AND a.sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "3")
                {
                    // Needs chk_sure above zero while sure is still zero.
                    builder.Sql.AppendLine("AND a.chk_sure > 0 AND a.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "4")
                {
                    builder.Sql.AppendLine("AND a.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "5")
                {
                    // Both flags must be zero.
                    builder.Sql.AppendLine("AND a.chk_sure = 0 AND a.sure = 0");
                }
            }

            //{0-确认日期, 1-复核日期, 2-制单日期}
            if (p.Get("filter_datetype").Value == "0")
            {
                // Inclusive at both ends. Only one of the three date checks can match a given
                // filter_datetype. Any other value leaves dates unfiltered.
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
                // NULL quantities count as 0 and are dropped too.
                builder.Sql.AppendLine("AND isnull(b.nums,0)!=0");
            }

            // The dates are bound whether or not a date clause was appended.
            builder.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }
    }
}
