/*
 * Fills a new caller-named table with one row per detail line of u_outindentsq bills whose d_type
 * is 1. It has the same column set as the d_type 0 report, except that the sure-date parts are
 * named sq1sureyear, sq1suremonth and sq1sureday. Inner joins against #setdpt, #getdpt and #sty
 * limit the depots and styles. The WHERE clause grows from string flags in p, and Execute binds
 * the begin and end dates as parameters.
 */
using Cloud.Public.Entity;
using Cloud.Public;

namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// Carries no state; every call creates a fresh builder and issues a single statement.
    /// </summary>
    public class DAOutIndentTSSQReport
    {
        /// <summary>
        /// 根据条件生成数据集
        /// </summary>
        public void Insertdata_table(DbFactory db, string data_table,CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // These run on the builder ahead of the SELECT. The query joins #setdpt on
            // setdepot_id, #getdpt on depot_id and #sty on the item's style_id.
            sql.AddPowerSetdpt(p);
            sql.AddPowerGetdpt(p);
            sql.AddPowerStyle(p);
            // Empty or NULL selltype and salestype are replaced by the fixed label 'Z其他', so these
            // columns never come out blank. CAST to decimal(18,2) rounds discount to two places
            // into two_discount. The style comment is matched on both bill id and style, and
            // setmch and mch come from the merchant of each depot. The header filter is
            // a.d_type=1, and the appended clauses extend it with AND.
            sql.AppendLine(@"SELECT  c.style_id ,
        a.setdepot_id ,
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
        SUBSTRING(CONVERT(char(10), a.sure_date, 126), 1, 4) as sq1sureyear,
        SUBSTRING(CONVERT(char(10), a.sure_date, 126), 6, 2) as sq1suremonth,
        SUBSTRING(CONVERT(char(10), a.sure_date, 126), 9, 2) as sq1sureday,
        CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date,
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
FROM    dbo.u_outindentsq ( NOLOCK ) a
        LEFT JOIN dbo.u_outindentsqsub ( NOLOCK ) b ON b.code = a.id
        INNER JOIN #setdpt ( NOLOCK ) t1 ON a.setdepot_id=t1.id
        INNER JOIN #getdpt ( NOLOCK ) t2 ON a.depot_id=t2.id
        LEFT JOIN dbo.b_clothing ( NOLOCK ) c ON c.id = b.clothing_id
        INNER JOIN #sty ( NOLOCK ) t3 on c.style_id = t3.id
        LEFT JOIN dbo.b_style ( NOLOCK ) d ON d.id = c.style_id
        LEFT JOIN dbo.b_color ( NOLOCK ) e ON e.id = c.color_id
        LEFT JOIN dbo.b_size ( NOLOCK ) f ON f.id = c.size_id
        LEFT JOIN dbo.b_depot ( NOLOCK ) setdpt ON setdpt.id = a.setdepot_id
        LEFT JOIN dbo.b_depot ( NOLOCK ) dpt ON dpt.id = a.depot_id
        LEFT JOIN dbo.b_merchant ( NOLOCK ) setmch ON setmch.id = setdpt.merchant_id
        LEFT JOIN dbo.b_merchant ( NOLOCK ) mch ON mch.id = dpt.merchant_id
        LEFT JOIN dbo.u_outindentsqstyle ( NOLOCK ) i ON i.code = a.id and i.style_id=t3.id
WHERE a.d_type=1 ");

            // Only the exact string "True" skips the status clause. Every other value, including
            // empty, goes on to test filter_formtype.
            if (p.Get("filter_all_form").Value != "True")
            {
                // Values "1" to "5" each append one fixed condition on chk_sure and sure. For
                // example, "5" requires both to be 0, and "4" only requires sure = 0.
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
            // Each branch compares a different bill date column with @filter_begdate and
            // @filter_enddate. Since the values are distinct, at most one branch fires, and a
            // value other than "0", "1" or "2" leaves dates unfiltered.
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
            // isnull maps a missing quantity to 0, so lines with NULL nums are excluded together
            // with zero lines.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                sql.Sql.AppendLine("AND isnull(b.nums,0)!=0");
            }
            // The anonymous object supplies the two names used by the date clauses. The values are
            // the raw parameter strings.
            sql.Execute(new {filter_begdate=p.Get("filter_begdate").Value,filter_enddate=p.Get("filter_enddate").Value});
        }
    }
}
