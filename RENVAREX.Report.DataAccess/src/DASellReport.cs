/*
 * Fills the table named by the caller with one row per u_sell line that passes department, style,
 * status and date filters, adding depot, merchant, logistics and WMS state details. A first
 * statement builds #temp, pairing each u_sell id with the code of the u_indent it is reached from
 * through u_quota: indent id equals quota cz_id, and quota id equals sell cz_id. The final SELECT
 * left-joins #temp only to fill indent_code, so that statement changes which rows get an indent
 * code, never which rows appear. Both statements take the same status and date filters from p, one
 * block on alias c and one on alias a.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DASellReport
    {
        //插入参照表
        public void Insertdata_table(DbFactory db, string data_table, CloudParamEntity p)
        {
            #region 权限SQL

            // Permission SQL and report SQL accumulate in this builder and run in one Execute, so
            // #temp, #setdpt, #getdpt and #sty are all available when the final SELECT joins them.
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            //零售商部门过滤
            b.AddPowerSetdpt(p);
            //收货部门过滤
            b.AddPowerGetdpt(p);
            //商品权限
            b.AddPowerStyle(p);

            #endregion

            //将头表结果集放入临时表
            b.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT c.id,a.code
INTO #temp
FROM u_indent AS a ( NOLOCK )
INNER JOIN u_quota AS b ( NOLOCK ) ON a.id = b.cz_id
INNER JOIN u_sell AS c ( NOLOCK ) ON b.id = c.cz_id
WHERE 1 = 1");
            // This block narrows #temp only. Sells it removes still reach the report with a NULL
            // indent_code unless the matching block further down also removes them.
            if (p.Get("filter_all_form").Value != "True")
            {
                // Values 1 to 5 map to chk_sure and sure flags on the shipment here, the same
                // flags the second block tests on the shipment itself.
                if (p.Get("filter_formtype").Value == "1")
                {
                    b.Sql.AppendLine("AND c.chk_sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "2")
                {
                    b.Sql.AppendLine("AND c.sure > 0");
                }
                else if (p.Get("filter_formtype").Value == "3")
                {
                    b.Sql.AppendLine("AND c.chk_sure > 0 AND c.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "4")
                {
                    b.Sql.AppendLine("AND c.sure = 0");
                }
                else if (p.Get("filter_formtype").Value == "5")
                {
                    b.Sql.AppendLine("AND c.chk_sure = 0 AND c.sure = 0");
                }
            }
            // This is the date range for #temp, on the shipment's sure_date, chk_date or cr_date.
            // The same value picks the same column again further down, so both statements cover
            // one period.
            if (p.Get("filter_datetype").Value == "0")
            {
                b.Sql.AppendLine("AND c.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "1")
            {
                b.Sql.AppendLine("AND c.chk_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "2")
            {
                b.Sql.AppendLine("AND c.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }


            //插入表数据
            b.AppendLine(@"
SELECT c.style_id ,
       a.depot_id ,
       a.code ,
       a.bill ,
       a.cz_code ,
       CASE WHEN ISNULL(a.selltype, '') = '' THEN 'Z其他' ELSE a.selltype END AS selltype, 
       CASE WHEN ISNULL(a.salestype, '') = '' THEN 'Z其他' ELSE a.salestype END AS salestype, 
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
       a.comment AS bill_commment ,
       e.colorid ,
       e.colorname ,
       e.showorder AS color_showorder ,
       f.sizeid ,
       f.sizename AS size_name,
       f.showorder AS size_showorder ,
       a.cr_name ,
       CONVERT(VARCHAR(10), a.cr_date, 126) AS cr_date ,
       a.chk_name ,
       CONVERT(VARCHAR(10), a.chk_date, 126) AS chk_date ,
       a.sure_name ,
       CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date,
       DATEDIFF(day,a.sure_date,getdate()) sell_date,
       d.h_cost as style_h_cost,
       d.h_cost*b.nums as st_hcsums,
       SUBSTRING(CONVERT(char(10), a.sure_date, 126), 1, 4) as sureyear,
       SUBSTRING(CONVERT(char(10), a.sure_date, 126), 6, 2) as suremonth,
       SUBSTRING(CONVERT(char(10), a.sure_date, 126), 9, 2) as sureday,
       CONVERT(VARCHAR(10), a.getsure_date, 126) AS getsure_date,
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
       bb.get_address,bb.get_name,bb.get_phone,
       h.st_depotclassify as setst_depotclassify,
       h.st_depotarea as setst_depotarea,
       h.st_commissioner as setst_commissioner,
       setmch.st_mchclassfy AS setst_mchclassfy,
       setmch.st_mcharea AS setst_mcharea,
       setmch.st_mchcommissioner AS setst_mchcommissioner,
       mch.st_mchclassfy AS getst_mchclassfy,
       mch.st_mcharea AS getst_mcharea,
       mch.st_mchcommissioner AS getst_mchcommissioner,
       i.comment AS style_comment,
       g.st_sup_area as getst_sup_area,
       h.st_sup_area as setst_sup_area,
       a.backrate,wms.wms_name,log.exp_number,
       CONVERT(VARCHAR(10), a.backdate, 126) AS backdate,
       j.code AS indent_code
INTO " + data_table +
@"      
FROM dbo.u_sell ( NOLOCK ) a
LEFT JOIN dbo.view_wms_states wms ON wms.wms_states = a.wms_states
left join u_logistics bb on a.id=bb.code
LEFT JOIN dbo.u_sellsub ( NOLOCK ) b ON b.code = a.id
INNER JOIN #setdpt ( NOLOCK ) t1 ON a.setdepot_id=t1.id
INNER JOIN #getdpt ( NOLOCK ) t2 ON a.depot_id=t2.id
LEFT JOIN dbo.b_clothing ( NOLOCK ) c ON c.id = b.clothing_id
INNER JOIN #sty ( NOLOCK ) t3 on c.style_id = t3.id
LEFT JOIN dbo.b_style ( NOLOCK ) d ON d.id = c.style_id
LEFT JOIN dbo.b_color ( NOLOCK ) e ON e.id = c.color_id
LEFT JOIN dbo.b_size ( NOLOCK ) f ON f.id = c.size_id
LEFT JOIN dbo.b_depot ( NOLOCK ) g ON g.id = a.depot_id
LEFT JOIN dbo.b_depot ( NOLOCK ) h ON h.id = a.setdepot_id
LEFT JOIN dbo.b_merchant ( NOLOCK ) mch ON mch.id = g.merchant_id
LEFT JOIN dbo.b_merchant ( NOLOCK ) setmch ON setmch.id = h.merchant_id
LEFT JOIN dbo.u_sellstyle ( NOLOCK ) i ON i.code = a.id and i.style_id=t3.id
LEFT JOIN #temp j ON j.id = a.id
LEFT JOIN u_logistics log on a.id=log.code
WHERE 1=1");
            // From here the clauses extend the final SELECT's WHERE 1=1 on u_sell a and decide
            // which rows reach the table. Values outside 1 to 5 add no condition, and only the
            // exact text "True" in filter_all_form skips this block.
            if (p.Get("filter_all_form").Value != "True")
            {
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
            // sell_date counts days from sure_date to the server's current date. sureyear,
            // suremonth and sureday cut positions 1-4, 6-7 and 9-10 from the yyyy-mm-dd text of
            // sure_date, so all four follow sure_date whichever date column filters here.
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
            // Although u_sellsub is left-joined, the INNER JOIN to #sty on c.style_id already
            // drops sells with no lines, because c.style_id is then NULL. This clause further
            // drops lines whose nums is NULL or 0.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                b.Sql.AppendLine("AND isnull(b.nums,0)!=0");
            }

            // Both dates are bound even when no BETWEEN was added; the property names match
            // @filter_begdate and @filter_enddate, which both statements may use.
            b.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
        }
    }
}
