/*
 * Builds and runs one SQL batch that lists retail sale lines within a date range next to the
 * prices from a matching tj price-change record, and returns the result as a DataTable. Sale lines
 * are first copied into #temp1 and then stamped with price-change fields by depot, style and
 * color. They are then joined to the depot, style, clothing and color tables for display. Optional
 * filters keep only rows whose sale price is above or below the price-change price.
 */
using System.Text;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DARetailOrTJContrast
    {
        public System.Data.DataTable GetReport(DbReport db, CloudParamEntity param, string tablename, string filter_datestar, string filter_dateend
            , string checkBoxdgc, string checkBoxdy)
        {
            // The inserted rows are limited by inner joins to #dpt and #sty, so these two calls
            // must be appended before the SQL that uses those tables.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            sqlBuilder.AddPowerDepot(param);
            sqlBuilder.AddPowerStyle(param);

            var insertBuilder = new StringBuilder();
            var updateBuilder = new StringBuilder();
            var tempTableBuilder = new StringBuilder();

            // Dropping before creating lets the batch run again in the same session and start from
            // an empty #temp1.
            sqlBuilder.Append(@"
IF OBJECT_ID('tempdb..#temp1') <> 0 DROP TABLE #temp1;
CREATE TABLE #temp1
(
    sure_date datetime,
    retail_code VARCHAR(50),
    depot_id BIGINT,
    style_id BIGINT,
    color_id BIGINT,
    size_id BIGINT,
    clothing_id BIGINT,

    rej_cost numeric(18, 2),
    rej_price numeric(18, 2),
    rex_price numeric(18, 2),
    rediscount numeric(18, 2),
    res_price numeric(18, 2),
    renums INT,

    tjj_price numeric(18, 2),
    tjx_price numeric(18, 2),
    tjdiscount numeric(18, 2),
    tjs_price numeric(18, 2),

    mxcomment VARCHAR(300),
    comment VARCHAR(300),
    vipcode VARCHAR(300),
    tjcomment VARCHAR(300),
    tj_code VARCHAR(50)
)");



            // Dates are compared as 10-character yyyy-mm-dd strings (style 126), so @begdater and
            // @enddater must use that form, and BETWEEN includes both end days. A price-change
            // record counts only if its begdate is strictly before @enddater and its enddate
            // strictly after @begdater, so a record ending on the first report day is not matched.
            // In the output, a line with res_price 80, tjs_price 60 and renums 2 gives xssums 160,
            // tjsums 120 and cysums 40. Unmatched lines keep NULL tj fields, so their tjsums and
            // cysums are NULL. "where 1=1" lets each optional filter start with "and".
            sqlBuilder.Append(@"
--销售单
INSERT INTO #temp1(sure_date,retail_code,depot_id,style_id,color_id,size_id,clothing_id,rej_cost,rej_price,rex_price,rediscount,res_price,renums,mxcomment,comment,vipcode)
SELECT CONVERT(CHAR(10), a.sure_date, 126) AS sure_date,a.code,a.depot_id,d.style_id,d.color_id,d.size_id,d.id,
b.j_cost,b.j_price,b.x_price,b.discount,b.s_price,b.nums,b.comment,a.comment,vip.vipcode
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing d (NOLOCK) ON b.clothing_id=d.id
LEFT JOIN dbo.vip_user vip (NOLOCK) ON a.vipuser_id=vip.id
INNER JOIN #dpt dpt ON a.depot_id=dpt.id
INNER JOIN #sty sty ON d.style_id=sty.id
WHERE ISNULL(a.sure,0)>0 and CONVERT(CHAR(10), a.sure_date, 126) BETWEEN @begdater AND @enddater

--调价单
UPDATE #temp1 SET tj_code=a.code,depot_id=b.depot_id,style_id=b.style_id,color_id=b.color_id,tjj_price=b.j_price,tjx_price=b.x_price,tjdiscount=b.discount,tjs_price=b.s_price,tjcomment=a.comment
FROM #temp1 main
LEFT JOIN dbo.u_pricechangestytjcolor b (NOLOCK) ON main.depot_id=b.depot_id AND main.style_id=b.style_id AND main.color_id=b.color_id
INNER JOIN dbo.u_pricechangestytj a (NOLOCK) ON a.id=b.code
WHERE ISNULL(a.sure,0)>0 and CONVERT(CHAR(10), a.begdate, 126) < @enddater and CONVERT(CHAR(10), a.enddate, 126) > @begdater

SELECT ROW_NUMBER() OVER (ORDER BY CONVERT(CHAR(10), a.sure_date, 126) desc,b.depotid,c.styleid,e.colorid,d.sizeid) xuhao,
       a.sure_date,
       a.retail_code,
       b.depotid,
       b.s_name as depot_name,
       c.styleid,
       c.s_name as style_name,
       d.clothingid,
       e.colorid,
       e.colorname,
       d.sizeid,
       a.rej_cost AS j_cost,
       a.rej_price,
       a.rex_price,
       a.rediscount,
       a.res_price,
       a.renums,
       a.tjj_price,
       a.tjx_price,
       a.tjdiscount,
       a.tjs_price,
       a.res_price * a.renums AS xssums,
       a.tjs_price * a.renums AS tjsums,
       (a.res_price * a.renums) - (a.tjs_price * a.renums) AS cysums,
       a.vipcode,
       a.mxcomment,
       a.comment,
       a.tjcomment,
       a.tj_code
FROM #temp1 a
LEFT JOIN b_depot b ON a.depot_id = b.id
LEFT JOIN b_style c ON a.style_id = c.id
LEFT JOIN b_clothing d ON a.clothing_id = d.id
LEFT JOIN b_color e ON a.color_id = e.id
where 1=1 ");

            // The flag must equal "True" exactly, because the C# comparison is case-sensitive.
            // ISNULL turns a missing price-change price into 0, so an unmatched line with a
            // positive sale price passes this filter.
            if (checkBoxdgc == "True")
            {
                sqlBuilder.Append(" and isnull(a.res_price,0)>isnull(a.tjs_price,0)");
            }

            // If both flags are "True", no row can be both above and below, and the table comes
            // back empty.
            if (checkBoxdy == "True")
            {
                sqlBuilder.Append(" and isnull(a.res_price,0)<isnull(a.tjs_price,0)");
            }

            // The property names must match @begdater and @enddater in the SQL.
            return sqlBuilder.QueryTable(new
            {
                begdater = filter_datestar,
                enddater = filter_dateend
            });


        }
    }
}
