/*
 * Creates the table named by data_table from u_indent headers and their u_indentsub lines. The
 * rows are limited to the d_type codes chosen by five boolean flags and to the depots and styles
 * in the permission temp tables, and optionally to a bill status and a date range.
 * Insertdata_table builds the SQL in a fixed order. The permission setup calls come first, then
 * the SELECT ... INTO with its joins and an open WHERE, then the d_type condition, which must come
 * next. AND-prefixed status and date conditions follow, and a single Execute binds the two dates.
 */
using System;
using System.Linq;

namespace RENVAREX.Report.DataAccess
{
    using Cloud.Public;
    using Cloud.Public.Entity;

    public class DAIndentDBMXHReport : BaseBusiness
    {
        /// <summary>
        /// 把查询的数据插入临时表
        /// </summary>
        public void Insertdata_table(DbFactory db, string data_table, CloudParamEntity p)
        {
            // The FROM clause joins #setdpt, #getdpt and #sty, which this SQL never creates; these
            // calls come before any of the SQL is appended.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AddPowerSetdpt(p);
            builder.AddPowerGetdpt(p);
            builder.AddPowerStyle(p);
            // StrDType collects the chosen d_type codes as an SQL IN list, and each flag that
            // converts to true adds its code and a comma. Convert.ToBoolean accepts only "True" or
            // "False" in any case and throws FormatException on other text, so a flag value such
            // as "1" stops the method here.
            string StrDType = "(";
            if (Convert.ToBoolean(p.Get("filter_dh").Value)) { StrDType += "0,"; }
            if (Convert.ToBoolean(p.Get("filter_bh").Value)) { StrDType += "1,"; }
            if (Convert.ToBoolean(p.Get("filter_ph").Value)) { StrDType += "2,"; }
            if (Convert.ToBoolean(p.Get("filter_dx").Value)) { StrDType += "3,"; }
            if (Convert.ToBoolean(p.Get("filter_md").Value)) { StrDType += "4,"; }

            // Drops the trailing comma, or substitutes "(NULL" when no flag is set and only "("
            // remains. Example: filter_dh and filter_ph true give "(0,2," and then "(0,2)". With
            // no flags the list is "(NULL)", and since d_type IN (NULL) is never true, the table
            // is created with no rows.
            StrDType = (StrDType.Length > 1 ? StrDType.Substring(0, StrDType.Length - 1) : "(NULL") + ")";

            // Ends with a bare WHERE, so the d_type condition appended next must come first and
            // every later condition starts with AND. cynums is isnull(y_nums,0) minus nums: y_nums
            // null and nums 5 give -5, while yxpsums and yspsums use y_nums directly and stay
            // null. The line sums use the prices in b, and the st_ sums use the style prices in d.
            // The i subquery keeps max(comment) per code and style, so each line joins at most one
            // style comment.
            builder.Sql.AppendLine(@"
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
       b.y_nums,
       isnull(b.y_nums,0)-b.nums cynums,
       b.y_nums * b.x_price AS yxpsums ,
       b.y_nums * b.s_price AS yspsums ,
       (isnull(b.y_nums,0)-b.nums) * b.x_price As cyxprice,
       (isnull(b.y_nums,0)-b.nums) * b.s_price As cysprice,
      -- tz.cyxprice,tz.cysprice,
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
WHERE ");
                // This is the first predicate after WHERE and the only one added unconditionally;
                // the status and date conditions below depend on it being in place.
                builder.Sql.AppendLine(string.Format(" a.d_type in {0}", StrDType));

                //是否过滤单据状态
                if (p.Get("filter_all_form").Value != "True")
                {
                    //过滤单据           
                    if (p.Get("filter_formtype").Value == "1")
                    {
                        // Runs only when filter_all_form is not exactly "True". Values "1" to "5"
                        // each pick one combination of chk_sure and sure on header a, and any
                        // other value adds no status condition.
                        builder.Sql.AppendLine("AND a.chk_sure > 0");
                    }
                    else if (p.Get("filter_formtype").Value == "2")
                    {
                        builder.Sql.AppendLine("AND a.sure > 0");
                    }
                    else if (p.Get("filter_formtype").Value == "3")
                    {
                        builder.Sql.AppendLine("AND a.chk_sure > 0 AND a.sure = 0");
                    }
                    else if (p.Get("filter_formtype").Value == "4")
                    {
                        builder.Sql.AppendLine("AND a.sure = 0");
                    }
                    else if (p.Get("filter_formtype").Value == "5")
                    {
                        builder.Sql.AppendLine("AND a.chk_sure = 0 AND a.sure = 0");
                    }
                }

                // Only values 0, 1 and 2 pick sure_date, chk_date or cr_date for the range; any
                // other value leaves the date range out. BETWEEN includes both bounds.
                if (p.Get("filter_datetype").Value == "0")
                    builder.Sql.AppendLine("AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
                if (p.Get("filter_datetype").Value == "1")
                    builder.Sql.AppendLine("AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate");
                if (p.Get("filter_datetype").Value == "2")
                    builder.Sql.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
                // Both dates are bound on every call, whether or not a date condition uses them.
                builder.Execute(new
                {
                    filter_begdate = p.Get("filter_begdate").Value,
                    filter_enddate = p.Get("filter_enddate").Value
                });
        }
    }
}
