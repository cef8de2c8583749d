/*
 * Fills a report table with the lines of u_stylebox records. Each row carries both depots, its
 * product, style, color and size, and three amounts. #temp_main picks the boxes by state and
 * creation date, and the second query reads lines just for those ids. Both queries and the
 * permission text run as one batch.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DAStyleBoxReport
    {
        public void Insertdata_table(DbReport db, string data_table, CloudParamEntity p)
        {
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            // Builds #sty, which the box query below joins, so only lines of styles the user may
            // see are kept.
            sqlBuilder.AddPowerStyle(p);
            // Depot joins are left joins, so a box whose depot row is missing is kept with NULL
            // depot columns.
            sqlBuilder.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_main')<>0 DROP TABLE #temp_main
SELECT a.id,
       b.id AS setdepot_id,b.depotid AS setdepotid,b.s_name AS setdepot_name,
       c.id AS depot_id,c.depotid,c.s_name AS depot_name
INTO #temp_main
FROM u_stylebox AS a (NOLOCK)
LEFT JOIN dbo.b_depot AS b ON a.setdepot_id = b.id
LEFT JOIN dbo.b_depot AS c ON a.depot_id = c.id
WHERE 1 = 1");
            // The three values are tested one by one; any other value adds no condition, so boxes
            // of every date are kept.
            if (p.Get("filter_states").Value == "所有单据")
            {
                sqlBuilder.Sql.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_states").Value == "未审核")
            {
                sqlBuilder.Sql.AppendLine("AND a.sure = 0 AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_states").Value == "已审核")
            {
                sqlBuilder.Sql.AppendLine("AND a.sure > 0 AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }


            // The join to #sty is an inner join, so a box with no lines, or only lines of styles
            // the user may not see, gives no row.
            sqlBuilder.Sql.AppendLine(@"
SELECT t1.depot_id,d.id AS style_id,a.boxid,a.cr_date,a.cr_name,a.sure_date,a.sure_name,a.comment,
       t1.setdepotid AS setdepotid,t1.setdepot_name,t1.depotid,t1.depot_name,
       c.clothingid,d.styleid,d.s_name AS style_name,d.helpid AS style_help,
       e.colorid,e.colorname,f.sizeid,f.showorder AS size_showorder,b.nums,
       b.nums * c.x_price AS sty_xpsums,
       b.nums * c.j_price AS sty_jpsums,
       b.nums * c.j_cost AS sty_jcsums
INTO " + data_table + @"
FROM dbo.u_stylebox AS a (NOLOCK)
INNER JOIN #temp_main AS t1 ON t1.id = a.id
LEFT JOIN dbo.u_styleboxsub AS b (NOLOCK) ON a.id = b.code
LEFT JOIN dbo.b_clothing AS c (NOLOCK) ON b.clothing_id = c.id
INNER JOIN #sty AS t3 ON c.style_id = t3.id
LEFT JOIN dbo.b_style AS d (NOLOCK) ON c.style_id = d.id
LEFT JOIN dbo.b_color AS e (NOLOCK) ON c.color_id = e.id
LEFT JOIN dbo.b_size AS f (NOLOCK) on c.size_id = f.id");

            // Binds the two dates used by whichever date condition was appended. The amounts above
            // are nums times the product's price, e.g. nums 4 at x_price 99 gives sty_xpsums 396.
            sqlBuilder.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
            });
        }
    }
}
