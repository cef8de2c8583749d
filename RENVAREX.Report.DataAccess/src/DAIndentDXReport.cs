/*
 * Copies the lines of u_indent bills with d_type 3 that pass the permission and filter conditions
 * into the table named by data_table. Each line is widened with its style, colour, size, sending
 * and receiving depot, their merchants and a per-style bill comment. Permission calls go into the
 * builder first, then the SELECT ... INTO text ending in its WHERE clause, then AND conditions
 * picked from string values in p. One Execute runs the whole batch with the two date parameters.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DAIndentDXReport
    {
        /// <summary>
        /// data_table is spliced into the text as the INTO target rather than passed as a
        /// parameter. Every setting in p is read through Get(...).Value and compared as a string,
        /// so "true" would not match "True".
        /// </summary>
        public void Insertdata_table(DbFactory db, string data_table, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            #region 按数据权限进行数据过滤
            //权限筛选1:发货机构
            //权限筛选2:收货机构
            //权限筛选3:产品年份季节
            sql.AddPowerSetdpt(p);
            // The SELECT inner-joins #setdpt, #getdpt and #sty, so a line survives only if its
            // sending depot, receiving depot and style ids appear there; these calls sit ahead of
            // the SELECT in the same builder.
            sql.AddPowerGetdpt(p);
            sql.AddPowerStyle(p);

            #endregion
            
            // SELECT INTO creates data_table, so no table of that name may already exist. Because
            // b_clothing and #sty are inner-joined on b's columns, a bill without u_indentsub
            // lines yields no row despite the LEFT JOIN. Sums multiply quantity by price, e.g.
            // nums 3 and j_cost 40 give jcsums 120; st_ sums use the style master prices in d.
            // two_discounts rounds discount to two places, so 0.8567 becomes 0.86. Style 126 cut
            // to char(10) reads yyyy-mm-dd, so substrings at 1, 6 and 9 give year, month and day.
            // Grouping u_indentstyle keeps one comment per bill and style, so lines are not
            // multiplied.
            sql.Sql.AppendLine(@"
SELECT c.style_id ,
       a.depot_id ,
       a.code ,
       a.bill ,
       a.cz_code ,
       CASE WHEN ISNULL(a.selltype,'') = '' THEN 'Z其他' ELSE a.selltype END AS selltype ,
       CASE WHEN ISNULL(a.salestype,'') = '' THEN 'Z其他' ELSE a.salestype END AS salestype ,
       setdpt.depotid AS setdepotid ,
       setdpt.s_name AS setdepot_name ,
       dpt.depotid ,
       dpt.s_name AS depot_name ,
       CONVERT(VARCHAR(10), a.set_date, 126) AS set_date,
       CONVERT(VARCHAR(10), a.get_date, 126) AS get_date,
       b.j_cost ,
       b.j_price ,
       b.x_price ,
       b.discount ,
       CAST (b.discount AS decimal(18,2)) two_discounts,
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
       CONVERT(VARCHAR(10), a.crdate, 126) AS crdate,
       a.comment AS bill_commment ,
       e.colorid ,
       f.sizeid ,
       e.colorname ,
       f.sizename ,
       f.showorder ,
       a.cr_name ,
       CONVERT(VARCHAR(10), a.cr_date, 126) AS cr_date,
       a.chk_name ,
       CONVERT(VARCHAR(10), a.chk_date, 126) AS chk_date,
       a.sure_name ,
       CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date,
       f.showorder AS size_showorder,
       SUBSTRING(CONVERT(char(10), a.sure_date, 126), 1, 4) AS bsureyear,
       SUBSTRING(CONVERT(char(10), a.sure_date, 126), 6, 2) AS bsuremonth,
       SUBSTRING(CONVERT(char(10), a.sure_date, 126), 9, 2) AS bsureday,
       c.rptsize_id,        
       --发货店铺
       setdpt.st_area AS setdepotst_area,
       setdpt.st_level AS setdepotst_level,
       setdpt.st_depotclassify AS setst_depotclassify,
       setdpt.st_depotarea AS setst_depotarea,
       setdpt.st_commissioner AS setst_commissioner,
       --收货店铺
       dpt.st_area AS getdepotst_area,
       dpt.st_level AS getdepotst_level,
       dpt.st_depotclassify AS getst_depotclassify,
       dpt.st_depotarea AS getst_depotarea,
       dpt.st_commissioner AS getst_commissioner,
       --发货结算方
       setmch.st_mchclassfy AS setst_mchclassfy,
       setmch.st_mcharea AS setst_mcharea,
       setmch.st_mchcommissioner AS setst_mchcommissioner,
       --收货结算方
       mch.st_mchclassfy AS getst_mchclassfy,
       mch.st_mcharea AS getst_mcharea,
       mch.st_mchcommissioner AS getst_mchcommissioner,
       i.comment AS style_comment
INTO " + data_table + @"
FROM dbo.u_indent ( NOLOCK ) a
LEFT JOIN dbo.u_indentsub ( NOLOCK ) b ON b.code = a.id
INNER JOIN #setdpt ( NOLOCK ) t1 ON a.setdepot_id=t1.id
INNER JOIN #getdpt ( NOLOCK ) t2 ON a.depot_id=t2.id       
INNER JOIN dbo.b_clothing ( NOLOCK ) c ON c.id = b.clothing_id     
INNER JOIN #sty ( NOLOCK ) t3 on c.style_id = t3.id
LEFT JOIN dbo.b_style ( NOLOCK ) d ON d.id = c.style_id
LEFT JOIN dbo.b_color ( NOLOCK ) e ON e.id = c.color_id
LEFT JOIN dbo.b_size ( NOLOCK ) f ON f.id = c.size_id
LEFT JOIN dbo.b_depot ( NOLOCK ) setdpt ON setdpt.id = a.setdepot_id
LEFT JOIN dbo.b_depot ( NOLOCK ) dpt ON dpt.id = a.depot_id
LEFT JOIN dbo.b_merchant ( NOLOCK ) setmch ON setmch.id = setdpt.merchant_id
LEFT JOIN dbo.b_merchant ( NOLOCK ) mch ON mch.id = dpt.merchant_id
LEFT JOIN (select k1.code,k1.style_id,max(comment) as comment from dbo.u_indentstyle AS k1 (NOLOCK) group by k1.code,k1.style_id) AS i ON i.code=a.id and i.style_id=t3.id
WHERE a.d_type = 3");

            //审核单据|确认单据|已审未确认|未确认|未审未确认

            if (p.Get("filter_all_form").Value != "True")
            {
                // Reached only when filter_all_form is not "True". A filter_formtype outside "1"
                // to "5" adds no condition, so bills of every status stay in.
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
                    // Type 3 needs chk_sure positive while sure is still 0.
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
            // These are separate ifs on one value, so at most one range is added. BETWEEN includes
            // both ends, and any other filter_datetype leaves dates unfiltered.
            if (p.Get("filter_datetype").Value == "1")
            {
                sql.Sql.AppendLine("AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "2")
            {
                sql.Sql.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }

            // isnull turns a missing quantity into 0, so lines with null nums and lines with zero
            // nums are both dropped.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                sql.Sql.AppendLine("AND isnull(b.nums,0)!=0");
            }

            // Both dates are bound even when no date condition was appended; the names must match
            // @filter_begdate and @filter_enddate in the text.
            sql.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });

        }
    }
}
