/*
 * Copies the lines of u_indepotplan documents into the table named by data_table, joined to style,
 * colour, size, receiving depot and supplier. No document-type condition applies, so WHERE 1=1
 * only gives the appended AND conditions a place to attach. Permission calls come first, then the
 * SELECT ... INTO, then conditions picked from p, then one Execute with the two dates.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DAIndepotPlanReport
    {

        /// <summary>
        /// data_table is spliced into the text after INTO. Settings in p are compared as exact
        /// strings.
        /// </summary>
        public void Insertdata_table(DbFactory db, string data_table, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            #region 按数据权限进行数据过滤
            //权限筛选1:供应商
            //权限筛选2:收货机构
            //权限筛选3:产品年份季节
            sql.AddPowerSupplier(p);
            // The SELECT inner-joins #supp, #getdpt and #sty, so a line stays only when its
            // supplier, receiving depot and style ids appear there; these calls come before the
            // SELECT.
            sql.AddPowerGetdpt(p);
            sql.AddPowerStyle(p);

            #endregion
            
            // SELECT INTO creates data_table, so it must not exist beforehand. b_clothing is LEFT
            // JOINed, but #sty is then inner-joined on c.style_id, which drops lines with no
            // matching clothing. Sums are nums times price, e.g. 5 pieces at j_price 30 give
            // jpsums 150; st_ sums use style prices from d. Unlike the indent reports, this one
            // also returns color_showorder and has no merchant or style-comment columns.
            sql.AppendLine(@"
SELECT c.style_id ,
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
       a.cr_name ,
       CONVERT(VARCHAR(10), a.cr_date, 126) AS cr_date ,
       a.chk_name ,
       CONVERT(VARCHAR(10), a.chk_date, 126) AS chk_date ,
       a.sure_name ,
       CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date,c.rptsize_id
INTO " + data_table + @"
FROM dbo.u_indepotplan ( NOLOCK ) a
     LEFT JOIN dbo.u_indepotplansub ( NOLOCK ) b ON b.code = a.id
     INNER JOIN #supp ( NOLOCK ) t1 ON a.supplier_id=t1.id
     INNER JOIN #getdpt ( NOLOCK ) t2 ON a.depot_id=t2.id      
     LEFT JOIN dbo.b_clothing ( NOLOCK ) c ON c.id = b.clothing_id
     INNER JOIN #sty ( NOLOCK ) t3 on c.style_id = t3.id
     LEFT JOIN dbo.b_style ( NOLOCK ) d ON d.id = c.style_id
     LEFT JOIN dbo.b_color ( NOLOCK ) e ON e.id = c.color_id
     LEFT JOIN dbo.b_size ( NOLOCK ) f ON f.id = c.size_id
     LEFT JOIN dbo.b_depot ( NOLOCK ) g ON g.id = a.depot_id
     LEFT JOIN dbo.b_supplier ( NOLOCK ) h ON h.id = a.supplier_id
WHERE 1=1 ");


            //审核单据|确认单据|已审未确认|未确认|未审未确认

            if (p.Get("filter_all_form").Value != "True")
            {
                // Skipped when filter_all_form is "True". filter_formtype values other than "1" to
                // "5" add no condition.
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
                    // Type 3 means chk_sure above 0 while sure is 0.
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

            //过滤日期类型0-业务日期|1-审核日期|2-制单日期
            if (p.Get("filter_datetype").Value == "0")
            {
                sql.Sql.AppendLine("AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            // Separate ifs on one value add at most one inclusive range, and other filter_datetype
            // values leave dates open.
            if (p.Get("filter_datetype").Value == "1")
            {
                sql.Sql.AppendLine("AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "2")
            {
                sql.Sql.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }

            // Null and zero quantities are both removed, since isnull maps null to 0.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                sql.Sql.AppendLine("AND isnull(b.nums,0)!=0");
            }

            // Both dates are always passed, even when no range was appended.
            sql.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }
    }
}
