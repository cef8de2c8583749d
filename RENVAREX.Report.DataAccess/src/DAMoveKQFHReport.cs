/*
 * Builds a detail table of u_msell bill lines, created by SELECT INTO under data_table. Each bill
 * moves goods from a sending depot (setdepot_id) to a receiving depot (depot_id). Permission
 * tables for both depots and for styles are set up first, then the query is appended. Status, date
 * and zero-quantity clauses chosen from p follow, and Execute binds the two dates. Sender and
 * receiver each get their own b_depot join, attribute columns and price fields.
 */
using System;
using Cloud;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// 配发出库明细
    /// </summary>
    public class DAMoveKQFHReport
    {
        /// <summary>
        /// data_table is created by the statement. p holds string flags compared with literals.
        /// </summary>
        public void Insertdata_table(DbFactory db, String data_table, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            
            // #setdpt is matched to the sending depot and #getdpt to the receiving one. A line
            // needs both depot ids and its style present in the inner-joined tables.
            builder.AddPowerSetdpt(p);
            builder.AddPowerGetdpt(p);
            builder.AddPowerStyle(p);

            // b_depot is joined twice: g on depot_id for the get-prefixed receiver columns, and h
            // on setdepot_id for the set-prefixed sender columns. Receiver amounts use the get_
            // prices, e.g. nums 4 at get_s_price 80 give getspsums 320, next to spsums from
            // s_price. st_hcsums is the style h_cost times nums. u_logistics is left-joined per
            // bill, so a line repeats once for each matching logistics row, and exp_number is NULL
            // when there is none. getselltype replaces only NULL with '其他'. selltype also treats
            // an empty string as missing and uses 'Z其他'.
            builder.AppendLine(@"
SELECT  c.style_id ,
        a.setdepot_id ,
        a.depot_id ,
        a.code ,
        a.bill ,
        a.cz_code ,
        CASE WHEN ISNULL(a.selltype,'') = '' THEN 'Z其他' ELSE a.selltype END AS selltype ,
        CASE WHEN ISNULL(a.salestype,'') = '' THEN 'Z其他' ELSE a.salestype END AS salestype ,
        h.depotid AS setdepotid ,
        h.s_name AS setdepot_name ,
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
        b.nums * b.get_s_price getspsums, --收货方结算金额
		b.nums * b.get_x_price getxpsums, --收货方现价金额
		b.get_x_price, --收货方现价
		b.get_discount,--收货方折扣
		CAST(b.get_discount AS decimal(18,2)) two_get_discount,--收货方折扣
		b.get_s_price ,--收货方结算价
        d.h_cost as st_h_cost,
        d.h_cost *b.nums as st_hcsums,
        c.rptsize_id,log.exp_number,
        ISNULL(a.getselltype,'其他') AS getselltype
INTO " + data_table + @"     
FROM    dbo.u_msell ( NOLOCK ) a
        LEFT JOIN dbo.u_msellsub ( NOLOCK ) b ON b.code = a.id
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

            //{1-已审核, 2-已确认, 3-已复核未确认, 4-未确认, 5-未审核}
            if (p.Get("filter_all_form").Value != "True")
            {
                // Values outside "1" to "5" add no status clause.
                if (p.Get("filter_formtype").Value == "1")
                {
                    builder.Sql.AppendLine("AND a.chk_sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "2")
                {
                    // "2" keeps sure above zero and "4" keeps sure at zero, splitting bills with
                    // no overlap.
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
                // The three date checks are separate ifs, but only one can match a given value.
                // Each range includes both ends, and any other value leaves dates unfiltered.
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
                // NULL quantities count as 0 and are dropped along with zero ones.
                builder.Sql.AppendLine("AND isnull(b.nums,0)!=0");
            }

            // Both dates are bound even when no date clause refers to them.
            builder.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }
    }
}
