/*
 * Produces a move-plan detail table named data_table in staged steps inside one batch. Plan ids
 * that pass the depot, type, status and date filters go into #temp_id, and copies of their headers
 * and lines go into #temp_main and #temp_sub. Quantities already sent by confirmed u_move rows
 * that reference each plan are summed into #temp_cz and written onto the lines as fh_nums. The
 * final SELECT INTO then adds item, style, colour, size and depot data. The status and date
 * filters must be appended right after the #temp_id query, and the zero-quantity filter must come
 * last, because each one extends whichever statement is open at that point.
 */
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DAMovePlanReport
    {
        public void Insertdata_table(DbFactory db, string data_table, CloudParamEntity p)
        {
            // #setdpt and #getdpt are joined in the #temp_id query and #sty in the final SELECT,
            // so they must exist before the batch runs; these calls are added first.
            SqlBuilderEntity sqlE = new SqlBuilderEntity(db);
            //权限过滤
            sqlE.AddPowerSetdpt(p);
            sqlE.AddPowerGetdpt(p);
            sqlE.AddPowerStyle(p);

            // Each IF OBJECT_ID ... DROP clears a temp table left over in the same session.
            // OBJECT_ID gives NULL when no such table exists, so the comparison fails and nothing
            // is dropped. Only plans with d_type 0 whose sending and receiving depots are in the
            // permission tables are kept.
            sqlE.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_id') <> 0 DROP TABLE #temp_id;
SELECT a.id
INTO #temp_id
FROM dbo.u_moveplan AS a ( NOLOCK )
INNER JOIN #setdpt AS t1 ON a.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON a.depot_id = t2.id
WHERE a.d_type = 0");

            // These clauses extend the WHERE of the #temp_id query, since that is the last
            // statement appended so far. Status values 1 to 5 and date types 0 to 2 work as in the
            // other reports, and any other value adds nothing.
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

            // fh_nums starts as NULL and is filled from #temp_cz, which sums nums of every
            // confirmed (sure > 0) u_move whose cz_id points at the plan, per plan and item. For
            // example, two confirmed moves sending 4 and 6 of one item give fh_nums 10 on that
            // plan line. Lines that were never sent keep NULL. The dates in #temp_main are already
            // ten-character strings, so the second CONVERT leaves them as they are. INNER JOIN
            // #temp_sub drops plans that have no lines.
            sqlE.AppendLine(@"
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
        NULL AS fh_nums
INTO #temp_sub
FROM dbo.u_moveplansub AS a ( NOLOCK )
INNER JOIN #temp_id AS b ON a.code = b.id;

--参照数据
IF OBJECT_ID('tempdb..#temp_cz') <> 0 DROP TABLE #temp_cz;
SELECT c.id AS code,b.clothing_id,SUM(b.nums) AS fh_nums
INTO #temp_cz
FROM dbo.u_move AS a ( NOLOCK )
LEFT JOIN dbo.u_movesub AS b ( NOLOCK ) ON a.id = b.code
INNER JOIN #temp_id AS c ON a.cz_id = c.id
WHERE a.sure > 0
GROUP BY c.id,b.clothing_id;

--更新发货数量 
UPDATE a SET a.fh_nums = b.fh_nums 
FROM #temp_sub AS a 
INNER JOIN #temp_cz AS b ON a.code = b.code AND a.clothing_id = b.clothing_id 

SELECT  c.style_id ,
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
INTO " + data_table + @"    
FROM #temp_main AS a
INNER JOIN #temp_sub AS b ON a.id = b.code
LEFT JOIN dbo.b_clothing ( NOLOCK ) AS c ON c.id = b.clothing_id
INNER JOIN #sty ( NOLOCK ) AS t2 on c.style_id = t2.id
LEFT JOIN dbo.b_style ( NOLOCK ) AS d ON d.id = c.style_id
LEFT JOIN dbo.b_color ( NOLOCK ) AS e ON e.id = c.color_id
LEFT JOIN dbo.b_size ( NOLOCK ) AS f ON f.id = c.size_id
LEFT JOIN dbo.b_depot ( NOLOCK ) AS g ON g.id = a.depot_id
LEFT JOIN dbo.b_depot ( NOLOCK ) AS h ON h.id = a.setdepot_id");

            // The final SELECT has no WHERE yet, so this clause must begin with WHERE and stay the
            // last text appended. It drops lines whose nums is NULL or zero.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                sqlE.Sql.AppendLine("WHERE isnull(b.nums,0)!=0");
            }
            // The dates bind only in the #temp_id query, and both are passed even when no date
            // clause was added.
            sqlE.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value
                ,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }
    }
}
