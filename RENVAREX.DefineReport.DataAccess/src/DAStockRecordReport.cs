/*
 * Builds a stock-movement summary from b_stock_records. Rows are filtered by confirmation date and
 * by the caller's depot and style permissions, then grouped by form type, day, depot, style, color
 * and size with quantities summed. The result is written INTO @@temptable, and the builder's
 * TableName is returned after Execute.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DAStockRecordReport
    {
        //查询报表数据
        public string QueryReport(DbReport db,CloudParamEntity p)
        {
            var s = new SqlBuilderEntity(db);

            // WHERE 1=1 lets every later condition start with "and". size_order uses
            // max(showorder) because showorder is not a grouping column.
            s.Sql.Append(@"SELECT a.formtype,g.formname,CAST(a.sure_date AS DATE) AS sure_date,
	b.depotid,b.s_name AS depot_name,d.styleid,d.s_name AS style_name,
	e.colorid,e.colorname AS color_name,f.sizeid,SUM(a.nums) AS nums,
    max(f.showorder) as size_order
INTO @@temptable
FROM b_stock_records a
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_clothing c (NOLOCK) ON a.clothing_id=c.id
INNER JOIN dbo.b_style d (NOLOCK) ON c.style_id=d.id
INNER JOIN dbo.b_color e (NOLOCK) ON c.color_id=e.id
INNER JOIN dbo.b_size f (NOLOCK) ON c.size_id=f.id
INNER JOIN view_formtype g ON a.formtype=g.formtype
WHERE 1=1");
            // Both sides are compared as dates and BETWEEN is inclusive, so a record at any time
            // on the end date is counted.
            s.AddWhere(" and cast(a.sure_date as date) between @filter_begdate and @filter_enddate");
            s.SetPowerDepot(p, "a.depot_id");
            s.SetPowerStyle(p, "c.style_id");
            // GROUP BY is appended after the filter calls, and grouping on the cast date merges
            // all records from one day.
            s.Sql.AppendLine(@"GROUP BY a.formtype,g.formname,CAST(a.sure_date AS DATE),
	b.depotid,b.s_name,d.styleid,d.s_name,
	e.colorid,e.colorname,f.sizeid");

            string dateBegin = p.Get("filter_begdate").Value;
            string dateEnd = p.Get("filter_enddate").Value;

            // These values bind @filter_begdate and @filter_enddate in the date condition.
            s.Execute(new { filter_begdate = dateBegin, filter_enddate=dateEnd  });

            return s.TableName;
        }

    }
}
