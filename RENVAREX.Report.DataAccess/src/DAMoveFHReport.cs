/*
 * Builds and runs one SQL Server batch that copies u_move headers with their u_movesub lines into
 * a new table named by data_table. Each output row is one line, with item, style, colour, size,
 * sending and receiving depot and logistics columns plus quantity-times-price totals. A
 * SqlBuilderEntity collects the text in order: the three AddPower calls, then the fixed SELECT
 * INTO, then optional AND clauses chosen from string values in the CloudParamEntity. Execute then
 * runs it with the two date parameters.
 */
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DAMoveFHReport
    {
        public void Insertdata_table(DbFactory db, string data_table, CloudParamEntity p)
        {
            // The three AddPower calls run on the same builder before any SQL text is appended.
            // The SELECT below inner-joins #setdpt, #getdpt and #sty, so those tables must exist
            // when Execute runs, and only rows whose ids they hold are copied.
            SqlBuilderEntity sqlE = new SqlBuilderEntity(db);
            //权限过滤
            sqlE.AddPowerSetdpt(p);
            sqlE.AddPowerGetdpt(p);
            sqlE.AddPowerStyle(p);

            // SELECT INTO creates data_table, so a table of that name must not already exist. Line
            // totals multiply nums by the line price: nums 3 and j_cost 12.5 give jcsums 37.5. The
            // st_ totals use the style's prices from b_style instead. The INNER JOIN to #sty on
            // c.style_id comes after LEFT JOINs to lines and items, so headers with no lines are
            // dropped. WHERE 1=1 lets every later clause start with AND.
            sqlE.AppendLine(@"
SELECT  c.style_id ,
        a.depot_id ,
        a.code ,
        a.bill ,
        a.cz_code ,
        CASE WHEN ISNULL(a.selltype,'') = '' THEN 'Z其他' ELSE a.selltype END AS selltype ,
        CASE WHEN ISNULL(a.salestype,'') = '' THEN 'Z其他' ELSE a.salestype END AS salestype ,
        h.depotid AS setdepot_id ,
        h.s_name AS setdepot_name ,
        g.depotid ,
        g.s_name AS depot_name ,
        CONVERT(VARCHAR(10), a.set_date, 126) AS set_date ,
        CONVERT(VARCHAR(10), a.get_date, 126) AS get_date ,
        b.j_cost ,
        b.j_price ,
        b.x_price ,
        b.discount ,
        CAST(b.discount AS decimal(18,2)) two_discount ,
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
        CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date,
        a.getcr_name ,
        CONVERT(VARCHAR(10), a.getcr_date, 126) AS getcr_date ,
        a.getchk_name ,
        CONVERT(VARCHAR(10), a.getchk_date, 126) AS getchk_date ,
        a.getsure_name ,
        CONVERT(VARCHAR(10), a.getsure_date, 126) AS getsure_date,
        g.st_area as getdepotst_area,
        g.st_level as getdepotst_level,
        g.st_depotclassify as getst_depotclassify,
        g.st_depotarea as getst_depotarea,
        g.st_commissioner as getst_commissioner,
        h.st_area as setdepotst_area,
        h.st_level as setdepotst_level,
        h.st_depotclassify as setst_depotclassify,
        h.st_depotarea as setst_depotarea,
        h.st_commissioner as setst_commissioner,
		a.getspsums, --收货方结算金额
		a.getxpsums, --收货方现价金额
		b.get_x_price, --收货方现价
		b.get_discount,--收货方折扣
		CAST(b.get_discount AS decimal(18,2)) AS two_get_discount,--收货方折扣
		b.get_s_price, --收货方结算价
        d.h_cost AS st_h_cost,log.exp_number,
        d.h_cost * b.nums AS st_hcsums,
        c.rptsize_id,
        a.getselltype
INTO " + data_table + @"
FROM    dbo.u_move ( NOLOCK ) a
        LEFT JOIN dbo.u_movesub ( NOLOCK ) b ON b.code = a.id
        INNER JOIN #setdpt ( NOLOCK ) t1 ON a.setdepot_id=t1.id
        INNER JOIN #getdpt ( NOLOCK ) t2 ON a.depot_id=t2.id 
        LEFT JOIN dbo.b_clothing ( NOLOCK ) c ON c.id = b.clothing_id
        INNER JOIN #sty ( NOLOCK ) t3 on c.style_id = t3.id
        LEFT JOIN dbo.b_style ( NOLOCK ) d ON d.id = c.style_id
        LEFT JOIN dbo.b_color ( NOLOCK ) e ON e.id = c.color_id
        LEFT JOIN dbo.b_size ( NOLOCK ) f ON f.id = c.size_id
        LEFT JOIN dbo.b_depot ( NOLOCK ) g ON g.id = a.depot_id
        LEFT JOIN dbo.b_depot ( NOLOCK ) h ON h.id = a.setdepot_id
        LEFT JOIN u_logistics log on a.id=log.code
WHERE 1=1
--AND EXISTS(SELECT 1 FROM #setdpt t1 WHERE h.id=t1.id)
--AND EXISTS(SELECT 1 FROM #getdpt t2 WHERE g.id=t2.id)
--AND EXISTS(SELECT 1 FROM #sty t3 WHERE c.style_id=t3.id)");



            // The status filter applies only when filter_all_form is not exactly "True". Values 1
            // to 5 each pick one condition on chk_sure and sure, and any other value adds nothing,
            // which keeps every status.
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
            // filter_datetype adds at most one date condition: 0 uses sure_date, 1 chk_date and 2
            // cr_date. BETWEEN includes both bounds, and any other value leaves dates unfiltered.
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

               

            // When this is "True", lines whose nums is NULL or 0 are dropped; ISNULL makes NULL
            // count as zero.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                sqlE.Sql.AppendLine("AND isnull(b.nums,0)!=0");
            }
            // Both date values are always bound, even when no date clause uses them.
            sqlE.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value
                ,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }
    }
}
