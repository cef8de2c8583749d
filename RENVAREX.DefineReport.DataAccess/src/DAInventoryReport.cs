/*
 * Builds a stock-movement summary for a date range. It sums the opening quantity before the begin
 * date and the movement totals by form type within the range, per depot, style, colour, size,
 * price and sure_date. It then groups these at the level chosen by filter_dtype, fills a table
 * through @@temptable and returns that table's name.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DAInventoryReport
    {
        /// <summary>
        /// Two parallel if-chains on filter_dtype pick the final SELECT and its matching GROUP BY.
        /// A value outside the five listed adds neither, so no SELECT INTO is appended.
        /// </summary>
        public string QueryReport(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // #temp1 lists every depot, style, colour, size, price and sure_date combination that
            // has records created up to the end date. cr_date is compared as yyyy-mm-dd text,
            // which orders correctly only when the filter values use the same form. #temp2
            // attaches qckc, the sum of nums for records created before the begin date, and
            // subquery c, which splits in-range nums by formtype into twelve columns. The
            // sure_date joins treat two nulls as equal, because = alone would drop rows without a
            // sure_date.
            sb.Sql.AppendLine(@"IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
SELECT a.depot_id,b.style_id,b.color_id,b.size_id,b.j_price,a.sure_date INTO #temp1 FROM b_stock_records a INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id WHERE convert(VARCHAR(10),a.cr_date,126) <= @filter_enddate GROUP BY a.depot_id,b.style_id,b.color_id,b.size_id,b.j_price,a.sure_date

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.depot_id,a.style_id,a.color_id,a.size_id,a.j_price,b.qckc,c.sprk,c.sptc,c.spfh,c.spsh,c.cdfh,c.cdsh,c.kqfh,c.kqsh,c.thfh,c.thsh,c.spxs,c.cdpd,a.sure_date
INTO #temp2
FROM #temp1 a
LEFT JOIN 
(
	SELECT a.depot_id,b.style_id,b.color_id,b.size_id,a.sure_date,SUM(nums) as qckc
	FROM dbo.b_stock_records AS a
    INNER JOIN dbo.b_clothing AS b (NOLOCK) ON a.clothing_id=b.id
	WHERE convert(VARCHAR(10),a.cr_date,126)<@filter_begdate
	GROUP BY a.depot_id,b.style_id,b.color_id,b.size_id,a.sure_date
) AS b ON a.depot_id=b.depot_id AND b.style_id = a.style_id AND b.color_id = a.color_id AND b.size_id = a.size_id AND (b.sure_date = a.sure_date OR (b.sure_date IS NULL AND a.sure_date IS NULL))
LEFT JOIN 
(
	SELECT SUM(CASE formtype WHEN '1' THEN a.nums ELSE 0 END) sprk,SUM(CASE formtype WHEN '2' THEN a.nums ELSE 0 END) sptc,SUM(CASE formtype WHEN '4' THEN a.nums ELSE 0 END) spfh,SUM(CASE formtype WHEN '5' THEN a.nums ELSE 0 END) spsh,SUM(CASE formtype WHEN '6' THEN a.nums ELSE 0 END) cdfh,SUM(CASE formtype WHEN '7' THEN a.nums ELSE 0 END) cdsh,SUM(CASE formtype WHEN '8' THEN a.nums ELSE 0 END) kqfh,SUM(CASE formtype WHEN '9' THEN a.nums ELSE 0 END) kqsh,SUM(CASE formtype WHEN '10' THEN a.nums ELSE 0 END) thfh,SUM(CASE formtype WHEN '11' THEN a.nums ELSE 0 END) thsh,SUM(CASE formtype WHEN '12' THEN a.nums ELSE 0 END) spxs,SUM(CASE formtype WHEN '13' THEN a.nums ELSE 0 END) cdpd ,a.depot_id,b.style_id,b.color_id,b.size_id,a.sure_date
	FROM dbo.b_stock_records AS a 
    INNER JOIN dbo.b_clothing AS b (NOLOCK) ON a.clothing_id=b.id");
            // The range condition sits inside subquery c, before its GROUP BY, so it limits only
            // the movement columns and not #temp1 or qckc. BETWEEN includes both end dates.
            sb.AddWhere(@" WHERE convert(VARCHAR(10),a.cr_date,126) between @filter_begdate and @filter_enddate");
            sb.Sql.AppendLine("GROUP BY a.depot_id,b.style_id,b.color_id,b.size_id,a.sure_date");
            // Combinations with no movements in the range keep null movement columns from this
            // left join.
            sb.Sql.AppendLine(@") AS c ON a.depot_id=c.depot_id AND c.style_id = a.style_id AND c.color_id = a.color_id AND c.size_id = a.size_id AND (c.sure_date = a.sure_date OR (c.sure_date IS NULL AND a.sure_date IS NULL))");

            // Each branch selects from #temp2 as alias a, joins only the code tables its grouping
            // needs, and writes into @@temptable.
            if (p.Get("filter_dtype").Value == "按仓店汇总")
            { 
                sb.Sql.AppendLine(@"SELECT depotid,s_name as depot_name,SUM(qckc) AS qckc,SUM(sprk) AS sprk,SUM(sptc) AS sptc,SUM(spfh) AS spfh,SUM(spsh) AS spsh,SUM(cdfh) AS cdfh,SUM(cdsh) AS cdsh,SUM(kqfh) AS kqfh,SUM(kqsh) AS kqsh,SUM(thfh) AS thfh,SUM(thsh) AS thsh,SUM(spxs) AS spxs,SUM(cdpd) AS cdpd,CONVERT(VARCHAR(10),sure_date,126) AS sure_date into @@temptable
FROM #temp2 a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id=b.id
WHERE 1=1
");
            }
            if (p.Get("filter_dtype").Value == "按款式汇总")
            {
                sb.Sql.AppendLine(@"SELECT c.styleid,c.s_name as style_name,a.j_price,SUM(qckc) AS qckc,SUM(sprk) AS sprk,SUM(sptc) AS sptc,SUM(spfh) AS spfh,SUM(spsh) AS spsh,SUM(cdfh) AS cdfh,SUM(cdsh) AS cdsh,SUM(kqfh) AS kqfh,SUM(kqsh) AS kqsh,SUM(thfh) AS thfh,SUM(thsh) AS thsh,SUM(spxs) AS spxs,SUM(cdpd) AS cdpd,CONVERT(VARCHAR(10),sure_date,126) AS sure_date into @@temptable
FROM #temp2 a
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id=c.id
WHERE 1=1
");
            }
            if (p.Get("filter_dtype").Value == "按款号汇总")
            {
                // clothingid concatenates the style, colour and size codes: 'S1', 'C2' and '3'
                // give 'S1C23'.
                sb.Sql.AppendLine(@"SELECT c.styleid,c.s_name AS style_name,d.colorid,d.colorname AS color_name,e.sizeid,e.sizename AS size_name,(c.styleid+d.colorid+e.sizeid) AS clothingid,a.j_price,SUM(qckc) AS qckc,SUM(sprk) AS sprk,SUM(sptc) AS sptc,SUM(spfh) AS spfh,SUM(spsh) AS spsh,SUM(cdfh) AS cdfh,SUM(cdsh) AS cdsh,SUM(kqfh) AS kqfh,SUM(kqsh) AS kqsh,SUM(thfh) AS thfh,SUM(thsh) AS thsh,SUM(spxs) AS spxs,SUM(cdpd) AS cdpd,CONVERT(VARCHAR(10),sure_date,126) AS sure_date into @@temptable
FROM #temp2 a
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id=c.id
INNER JOIN dbo.b_color AS d (NOLOCK) ON a.color_id=d.id
INNER JOIN dbo.b_size AS e (NOLOCK) ON a.size_id=e.id
WHERE 1=1
");
            }
            if (p.Get("filter_dtype").Value == "按仓店+款式汇总")
            {
                sb.Sql.AppendLine(@"SELECT b.depotid,b.s_name as depot_name,c.styleid,c.s_name as style_name,a.j_price,SUM(qckc) AS qckc,SUM(sprk) AS sprk,SUM(sptc) AS sptc,SUM(spfh) AS spfh,SUM(spsh) AS spsh,SUM(cdfh) AS cdfh,SUM(cdsh) AS cdsh,SUM(kqfh) AS kqfh,SUM(kqsh) AS kqsh,SUM(thfh) AS thfh,SUM(thsh) AS thsh,SUM(spxs) AS spxs,SUM(cdpd) AS cdpd,CONVERT(VARCHAR(10),sure_date,126) AS sure_date into @@temptable
FROM #temp2 a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id=c.id
WHERE 1=1");
            }
            if (p.Get("filter_dtype").Value == "按仓店+款号汇总")
            {
                sb.Sql.AppendLine(@"SELECT b.depotid,b.s_name AS depot_name,(c.styleid+d.colorid+e.sizeid) AS clothingid,c.styleid,c.s_name AS style_name,d.colorid,d.colorname AS color_name,e.sizeid,e.sizename AS size_name,a.j_price,SUM(qckc) AS qckc,SUM(sprk) AS sprk,SUM(sptc) AS sptc,SUM(spfh) AS spfh,SUM(spsh) AS spsh,SUM(cdfh) AS cdfh,SUM(cdsh) AS cdsh,SUM(kqfh) AS kqfh,SUM(kqsh) AS kqsh,SUM(thfh) AS thfh,SUM(thsh) AS thsh,SUM(spxs) AS spxs,SUM(cdpd) AS cdpd,CONVERT(VARCHAR(10),sure_date,126) AS sure_date into @@temptable
FROM #temp2 a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id=c.id
INNER JOIN dbo.b_color AS d (NOLOCK) ON a.color_id=d.id
INNER JOIN dbo.b_size AS e (NOLOCK) ON a.size_id=e.id
WHERE 1=1");
            }
            // Called after the chosen SELECT's WHERE 1=1 and before its GROUP BY, passing columns
            // of alias a, which every branch uses.
            sb.SetPowerDepot(p, "a.depot_id");
            sb.SetPowerStyle(p, "a.style_id");
            // Each GROUP BY lists the same non-aggregated columns as the SELECT chosen above for
            // the same value. sure_date is grouped in its yyyy-mm-dd form, so records from the
            // same day merge.
            if (p.Get("filter_dtype").Value == "按仓店汇总")
            {
                sb.Sql.AppendLine(@"GROUP BY b.depotid,b.s_name,CONVERT(VARCHAR(10),sure_date,126)");
            }
            if (p.Get("filter_dtype").Value == "按款式汇总")
            {
                sb.Sql.AppendLine(@"GROUP BY c.styleid,s_name,a.j_price,CONVERT(VARCHAR(10),sure_date,126)");
            }
            if (p.Get("filter_dtype").Value == "按款号汇总")
            {
                sb.Sql.AppendLine(@"GROUP BY c.styleid,c.s_name,d.colorid,d.colorname,e.sizeid,e.sizename,a.j_price,CONVERT(VARCHAR(10),sure_date,126)");
            }
            if (p.Get("filter_dtype").Value == "按仓店+款式汇总")
            {
                sb.Sql.AppendLine(@"GROUP BY b.depotid,b.s_name,c.styleid,c.s_name,a.j_price,CONVERT(VARCHAR(10),sure_date,126)");
            }
            if (p.Get("filter_dtype").Value == "按仓店+款号汇总")
            {
                sb.Sql.AppendLine(@"GROUP BY b.depotid,b.s_name,c.styleid,c.s_name,d.colorid,d.colorname,e.sizeid,e.sizename,a.j_price,CONVERT(VARCHAR(10),sure_date,126)");
            }
            // Binds the begin and end dates used by #temp1, qckc and subquery c, then returns the
            // name of the result table.
            sb.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
            return sb.TableName;
        }
    }
}
