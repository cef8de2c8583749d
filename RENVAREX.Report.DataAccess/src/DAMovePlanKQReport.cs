/*
 * Fills the table named by the caller with one row per move-plan detail line, for plans with
 * d_type 1 that pass department, style, status and date filters. The batch first keeps the
 * qualifying plan ids in #temp_id, then copies header and detail rows for those ids into
 * #temp_main and #temp_sub. It then sums nums from u_msell lines whose cz_id points at a kept plan
 * and whose sure is above zero, and writes that sum into fh_nums per plan and clothing_id. The SQL
 * joins #setdpt, #getdpt and #sty, which it never creates itself, so the three AddPower calls run
 * before the report SQL.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DAMovePlanKQReport
    {
        /// <summary>
        /// data_table names the table that the final SELECT ... INTO creates, and in SQL Server
        /// that statement fails if a table of that name already exists.
        /// </summary>
        public void Insertdata_table(DbFactory db, string data_table, CloudParamEntity p)
        {
            #region 权限SQL

            // One builder holds the whole batch and runs it in a single Execute, so #temp_id,
            // #temp_main, #temp_sub and #temp_cz still exist for the statements after them.
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            //零售商部门过滤
            b.AddPowerSetdpt(p);
            //收货部门过滤
            b.AddPowerGetdpt(p);
            //商品权限
            b.AddPowerStyle(p);

            #endregion

            //首先对报表数据源表id进行统一过滤
            b.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_id') <> 0 DROP TABLE #temp_id;
SELECT a.id
INTO #temp_id
FROM dbo.u_moveplan AS a ( NOLOCK )
INNER JOIN #setdpt AS t1 ON a.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON a.depot_id = t2.id
WHERE a.d_type = 1");

            // The string compare is exact and case-sensitive, so only the text "True" skips the
            // status filter; "true" or an empty value still applies it.
            if (p.Get("filter_all_form").Value != "True")
            {
                // These AND clauses extend the WHERE a.d_type = 1 of the #temp_id query, so they
                // must be appended straight after it. A value outside 1 to 5 adds no status
                // condition, e.g. "6" keeps every plan as if filter_all_form were True.
                if (p.Get("filter_formtype").Value == "1")
                {
                    b.Sql.AppendLine("AND a.chk_sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "2")
                {
                    b.Sql.AppendLine("AND a.sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "3")
                {
                    b.Sql.AppendLine("AND a.chk_sure > 0 AND a.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "4")
                {
                    b.Sql.AppendLine("AND a.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "5")
                {
                    b.Sql.AppendLine("AND a.chk_sure = 0 AND a.sure = 0");
                }
            }
            // All three ifs test one value, so at most one range is added, on sure_date, chk_date
            // or cr_date. Any other value leaves dates unfiltered, though Execute still binds both
            // parameters.
            if (p.Get("filter_datetype").Value == "0")
            {
                b.Sql.AppendLine("AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "1")
            {
                b.Sql.AppendLine("AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "2")
            {
                b.Sql.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }

            //提取报表数据源
            b.AppendLine(@"
--主表数据
IF OBJECT_ID('tempdb..#temp_main') <> 0 DROP TABLE #temp_main;
SELECT  a.id, a.setdepot_id, a.depot_id, a.code, a.bill,
        a.cz_code, 
        CASE WHEN ISNULL(a.selltype,'') = '' THEN 'Z其他' ELSE a.selltype END AS selltype ,
        CASE WHEN ISNULL(a.salestype,'') = '' THEN 'Z其他' ELSE a.salestype END AS salestype ,
        CONVERT(VARCHAR(10), a.set_date, 126) AS set_date,
        CONVERT(VARCHAR(10), a.get_date, 126) AS get_date,
        CONVERT(VARCHAR(10), a.crdate, 126) AS crdate,
        a.comment AS bill_commment, a.cr_name,
        CONVERT(VARCHAR(10), a.cr_date, 126) AS cr_date,
        a.chk_name,
        CONVERT(VARCHAR(10), a.chk_date, 126) AS chk_date,
        a.sure_name,
        CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date
INTO #temp_main
FROM dbo.u_moveplan AS a ( NOLOCK )
INNER JOIN #temp_id AS b ON a.id = b.id;

--明细数据
IF OBJECT_ID('tempdb..#temp_sub') <> 0 DROP TABLE #temp_sub;
SELECT  a.code,a.clothing_id, a.j_cost, a.j_price, a.x_price,
        a.discount,
        CAST(a.discount AS DECIMAL(18, 2)) two_discount,
        a.s_price, a.nums,
        a.get_x_price ,
        a.get_discount ,
        a.get_s_price,
        NULL AS fh_nums
INTO #temp_sub
FROM dbo.u_moveplansub AS a ( NOLOCK )
INNER JOIN #temp_id AS b ON a.code = b.id;

--参照数据
IF OBJECT_ID('tempdb..#temp_cz') <> 0 DROP TABLE #temp_cz;
SELECT c.id AS code,b.clothing_id,SUM(b.nums) AS fh_nums
INTO #temp_cz
FROM dbo.u_msell AS a ( NOLOCK )
LEFT JOIN dbo.u_msellsub AS b ( NOLOCK ) ON a.id = b.code
INNER JOIN #temp_id AS c ON a.cz_id = c.id
WHERE a.sure > 0
GROUP BY c.id,b.clothing_id;

--更新发货数量 
UPDATE a SET a.fh_nums = b.fh_nums 
FROM #temp_sub AS a 
INNER JOIN #temp_cz AS b ON a.code = b.code AND a.clothing_id = b.clothing_id 

SELECT  c.style_id ,
        a.setdepot_id,
        a.depot_id ,
        a.code ,
        a.bill ,
        a.cz_code ,
        a.selltype ,
        a.salestype ,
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
        CAST(b.discount AS decimal(18,2)) two_discount,
        b.s_price ,
        b.nums ,
        b.nums * b.j_cost AS jcsums ,
        b.nums * b.j_price AS jpsums ,
        b.nums * b.x_price AS xpsums ,
        b.nums * b.s_price AS spsums ,
        b.get_x_price ,
        b.get_discount ,
        b.get_s_price,
        b.nums * b.get_x_price AS get_xpsums ,
        b.nums * b.get_s_price AS get_spsums ,
        c.oldclothing,
        c.clothingid ,
        d.styleid ,
        d.s_name AS style_name ,
        d.helpid AS style_help ,
        b.nums * d.j_cost AS st_jcsums ,
        b.nums * d.j_price AS st_jpsums ,
        b.nums * d.x_price AS st_xpsums ,
        CONVERT(VARCHAR(10), a.crdate, 126) AS crdate ,
        a.bill_commment ,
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
        c.rptsize_id,
        --收货字段列表
        g.st_area as getdepotst_area,
        g.st_level as getdepotst_level,
        g.st_depotclassify as getst_depotclassify,
        g.st_depotarea as getst_depotarea,
        g.st_commissioner as getst_commissioner,
        --发货字段列表
        h.st_area as setdepotst_area,
        h.st_level as setdepotst_level,
        h.st_depotclassify as setst_depotclassify,
        h.st_depotarea as setst_depotarea,
        h.st_commissioner as setst_commissioner,
        b.fh_nums
INTO " + data_table +
@"    
FROM #temp_main AS a
INNER JOIN #temp_sub AS b ON a.id = b.code
LEFT JOIN dbo.b_clothing ( NOLOCK ) AS c ON c.id = b.clothing_id
INNER JOIN #sty ( NOLOCK ) AS t2 on c.style_id = t2.id
LEFT JOIN dbo.b_style ( NOLOCK ) AS d ON d.id = c.style_id
LEFT JOIN dbo.b_color ( NOLOCK ) AS e ON e.id = c.color_id
LEFT JOIN dbo.b_size ( NOLOCK ) AS f ON f.id = c.size_id
LEFT JOIN dbo.b_depot ( NOLOCK ) AS g ON g.id = a.depot_id
LEFT JOIN dbo.b_depot ( NOLOCK ) AS h ON h.id = a.setdepot_id
WHERE 1=1");

            // The final SELECT ends in WHERE 1=1 so this clause can start with AND. ISNULL turns a
            // missing quantity into 0, so lines with NULL nums and lines with 0 nums are both
            // dropped.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                b.Sql.AppendLine("AND isnull(b.nums,0)!=0");
            }

            // The property names match @filter_begdate and @filter_enddate in the SQL. fh_nums
            // stays NULL, not 0, for detail lines with no confirmed u_msell line, since #temp_sub
            // starts it as NULL and the UPDATE touches only joined rows.
            b.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
        }
    }
}
