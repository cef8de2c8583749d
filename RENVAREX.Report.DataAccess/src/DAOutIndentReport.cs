/*
 * Produces a detail report of out-indent documents in staged steps inside one batch. #temp1 holds
 * filtered header and line rows. #temp2 and #temp3 hold permitted sending and receiving depots
 * with their merchant attributes. #temp4 and #temp5 hold clothing with style, color and size,
 * restricted to #sty. A final SELECT INTO the caller-named table joins these stages and adds the
 * taken quantity from u_tmtake and the boxed quantity summed from box records. Filter conditions
 * attach only to the first stage, so they must be appended before the later stages' text.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DAOutIndentReport
    {
        /// <summary>
        /// db is cast to DbFactory, so passing any other DbBase subtype throws InvalidCastException
        /// at the cast.
        /// </summary>
        public void Insertdata_table(DbBase db, string data_table, CloudParamEntity p)
        {
            #region SqlStr
            SqlBuilderEntity sql = new SqlBuilderEntity((DbFactory)db);
            // These calls are issued before any SQL text because every stage joins #setdpt,
            // #getdpt or #sty.
            sql.AddPowerSetdpt(p);
            sql.AddPowerGetdpt(p);
            sql.AddPowerStyle(p);
            // The first stage inner-joins b_clothing, so headers without lines are excluded. Each
            // temp table is dropped first if it exists, so the batch can run again in the same
            // session. set_date, cr_date and the other dates are stored here as yyyy-mm-dd text.
            sql.AppendLine(@"
--查询单据记录
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
SELECT c.id AS clothing_id ,
       a.merchant_id ,
       a.setdepot_id,
       a.depot_id,        
       a.code ,
       a.bill ,
       a.cz_code ,
       CASE WHEN ISNULL(a.selltype,'') = '' THEN 'Z其他' ELSE a.selltype END AS selltype ,
       CASE WHEN ISNULL(a.salestype,'') = '' THEN 'Z其他' ELSE a.salestype END AS salestype ,
       CONVERT(VARCHAR(10), a.set_date, 126) AS set_date,
       CONVERT(VARCHAR(10), a.get_date, 126) AS get_date,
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
       CONVERT(VARCHAR(10), a.crdate, 126) AS crdate,
       a.comment AS bill_commment ,
       a.cr_name,CONVERT(VARCHAR(10), a.cr_date, 126) AS cr_date,
       a.chk_name,CONVERT(VARCHAR(10), a.chk_date, 126) AS chk_date,
       a.sure_name,CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date,
       SUBSTRING(CONVERT(char(10), a.sure_date, 126), 1, 4) AS tssureyear,
       SUBSTRING(CONVERT(char(10), a.sure_date, 126), 6, 2) AS tssuremonth,
       SUBSTRING(CONVERT(char(10), a.sure_date, 126), 9, 2) AS tssureday,
       c.rptsize_id,a.get_comment,a.id,i.comment AS style_comment
INTO #temp1
FROM dbo.u_outindent AS a (NOLOCK)
LEFT JOIN dbo.u_outindentsub AS b (NOLOCK) ON b.code = a.id
INNER JOIN #setdpt AS t1 ON a.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON a.depot_id = t2.id
INNER JOIN dbo.b_clothing AS c (NOLOCK) ON b.clothing_id = c.id
INNER JOIN #sty AS t3 on c.style_id = t3.id
LEFT JOIN dbo.u_outindentstyle AS i (NOLOCK) ON i.code = a.id AND i.style_id = t3.id
WHERE 1 = 1");
            // This is appended straight after the WHERE of #temp1 and removes lines with zero or
            // null quantity.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                sql.Sql.AppendLine("AND ISNULL(b.nums,0) != 0 ");
            }

            // The value that means all documents skips the state filter. Any value not matched
            // below also adds no condition.
            if (p.Get("filter_states").Value != "所有单据")
            {
                if (p.Get("filter_states").Value == "已收货")
                {
                    // Received documents are those with sure above zero and are filtered by their
                    // receiving date. Unreceived ones are filtered by their creation date instead.
                    sql.Sql.AppendLine("AND ISNULL(a.sure,0) > 0 AND a.sure_date between @filter_begdate and @filter_enddate");
                }

                if (p.Get("filter_states").Value == "未收货")
                {
                    sql.Sql.AppendLine("AND ISNULL(a.sure,0) = 0 AND a.cr_date between @filter_begdate and @filter_enddate");
                }

                //历史在途
                if (p.Get("filter_states").Value == "历史在途")
                {
                    // This keeps documents in transit as of the end date. The linked
                    // u_outindentset record found through cz_id must have a sure_date on or before
                    // filter_enddate. This document must be unreceived or received after
                    // filter_enddate, and filter_begdate plays no part. TOP 1 without ORDER BY
                    // takes any one match.
                    sql.Sql.AppendLine("AND (SELECT top 1 sure_date FROM u_outindentset k1 WHERE k1.id = a.cz_id) <= @filter_enddate AND (ISNULL(a.sure,0) = 0 OR a.sure_date > @filter_enddate)");
                }

            }

            // Appending this text closes the #temp1 statement, so no condition can reach #temp1
            // after this point. #temp2 and #temp3 inner-join b_merchant, so a depot without a
            // merchant row removes its documents from the final table. #temp4 turns missing style
            // prices into 0 for the st_ sums. inboxnums sums get_nums per cz_id and clothing; for
            // example, box lines of 5 and 7 give 12. smnums and inboxnums stay null when no row
            // matches.
            sql.AppendLine(@"--查询发货店铺
IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id AS setdepot_id,a.merchant_id AS setmerchant_id,a.depotid AS setdepotid,a.s_name AS setdepot_name,a.st_area,a.st_level,a.st_depotclassify,a.st_depotarea,a.st_commissioner,c.st_mchclassfy,c.st_mcharea,st_mchcommissioner
INTO #temp2
FROM dbo.b_depot (NOLOCK) a
INNER JOIN #setdpt b on a.id = b.id
INNER JOIN b_merchant (NOLOCK) c on c.id = a.merchant_id

--查询收货店铺
IF OBJECT_ID('tempdb..#temp3')<>0 DROP TABLE #temp3
SELECT a.id AS depot_id,a.merchant_id,a.depotid,a.s_name AS depot_name,a.st_area,a.st_level,a.st_depotclassify,a.st_depotarea,a.st_commissioner,c.st_mchclassfy,c.st_mcharea,st_mchcommissioner
INTO #temp3
FROM dbo.b_depot AS a (NOLOCK)
INNER JOIN #getdpt AS b ON a.id = b.id
INNER JOIN b_merchant AS c (NOLOCK) ON c.id = a.merchant_id

--查询款号
if object_id('tempdb..#temp4')<>0 DROP TABLE #temp4
SELECT a.id AS clothing_id,a.style_id,a.oldclothing,a.clothingid,b.styleid,b.s_name as style_name,
       b.helpid as style_help,c.colorid,c.colorname,d.sizeid,d.sizename,isnull(b.x_price,0) AS x_price,
       ISNULL(b.j_price,0) as j_price,isnull(b.j_cost,0) as j_cost,d.showorder
INTO #temp4
FROM dbo.b_clothing AS a (NOLOCK)
INNER JOIN dbo.b_style AS b (NOLOCK) ON a.style_id = b.id
INNER JOIN dbo.b_color AS c (NOLOCK) ON a.color_id = c.id
INNER JOIN dbo.b_size AS d (NOLOCK) ON a.size_id = d.id

if object_id('tempdb..#temp5')<>0 DROP TABLE #temp5
SELECT * 
INTO #temp5 
FROM #temp4 AS a
WHERE EXISTS(SELECT 1 FROM #sty AS t2 WHERE a.style_id = t2.id)

IF OBJECT_ID('tempdb..#temp6')<>0 DROP TABLE #temp6
SELECT a.code,a.bill,a.cz_code,a.selltype,CONVERT(VARCHAR(10),a.set_date,126) AS set_date,d.style_id,a.merchant_id,a.setdepot_id,a.depot_id,a.j_cost,a.j_price,a.x_price,a.discount,a.s_price,a.nums,a.jcsums,a.jpsums,a.xpsums,a.spsums,a.oldclothing,a.clothingid,d.styleid ,d.style_name ,d.style_help ,a.nums * d.j_cost AS st_jcsums ,a.nums * d.j_price AS st_jpsums ,a.nums * d.x_price AS st_xpsums ,CONVERT(VARCHAR(10),a.crdate,126) AS crdate,a.bill_commment,d.colorid ,d.sizeid ,d.colorname,d.sizename ,a.cr_name,CONVERT(VARCHAR(10),a.cr_date,126) AS cr_date,a.chk_name,CONVERT(VARCHAR(10),a.chk_date,126) AS chk_date,a.sure_name,CONVERT(VARCHAR(10),a.sure_date,126) AS sure_date,b.setdepotid,b.setdepot_name,c.depotid,c.depot_name,d.showorder as size_showorder,a.rptsize_id,SUBSTRING(CONVERT(char(10), a.sure_date, 126), 1, 4) as tssureyear,SUBSTRING(CONVERT(char(10), a.sure_date, 126), 6, 2) as tssuremonth,SUBSTRING(CONVERT(char(10), a.sure_date, 126), 9, 2) as tssureday,a.salestype,a.get_comment,a.style_comment,e.d_nums AS smnums,
        --收货字段列表
        c.st_area as getdepotst_area,
        c.st_level as getdepotst_level,
        c.st_depotclassify as getst_depotclassify,
        c.st_depotarea as getst_depotarea,
        c.st_commissioner as getst_commissioner,
        --发货字段列表
        b.st_area as setdepotst_area,
        b.st_level as setdepotst_level,
        b.st_depotclassify as setst_depotclassify,
        b.st_depotarea as setst_depotarea,
        b.st_commissioner as setst_commissioner,
        --发货字段列表
        b.st_mchclassfy AS setst_mchclassfy,
        b.st_mcharea AS setst_mcharea,
        b.st_mchcommissioner AS setst_mchcommissioner,
        --收货字段列表
        c.st_mchclassfy AS getst_mchclassfy,
        c.st_mcharea AS getst_mcharea,
        c.st_mchcommissioner AS getst_mchcommissioner,
        f.inboxnums
INTO " + data_table + @"
FROM #temp1 AS a
INNER JOIN #temp2 AS b ON a.setdepot_id = b.setdepot_id
INNER JOIN #temp3 AS c ON a.depot_id = c.depot_id
INNER JOIN #temp5 AS d ON a.clothing_id = d.clothing_id
LEFT JOIN u_tmtake AS e ON e.clothing_id = a.clothing_id AND e.code = a.id
LEFT JOIN 
(
    SELECT aa.cz_id as code,bb.clothing_id,sum(bb.get_nums) as inboxnums FROM U_TMBOX aa(nolock) inner join u_tmboxsub bb(nolock) on aa.id=bb.code
    group by aa.cz_id,bb.clothing_id
)f on(f.clothing_id = a.clothing_id AND f.code = a.id)
");
            #endregion SqlStr
            // Both dates are bound every time. When filter_states selects all documents, no
            // statement refers to them.
            sql.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
        }
        
    }
}
