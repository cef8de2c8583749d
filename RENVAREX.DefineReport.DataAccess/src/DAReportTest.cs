/*
 * Sample report queries built with SqlBuilderEntity. Each method appends SQL whose SELECT writes
 * INTO the @@temptable placeholder, runs it with Execute, and returns a value built from the
 * builder's TableName. QueryReport returns the bare name, while insertCrossSubdata returns a ready
 * FROM clause aliased tb.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Transactions;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 分析报表样板
    /// </summary>
    [ApiAttr("标准报表框架测试")]
    public class DAReportTest
    {

        /// <summary>
        /// 单表统计
        /// </summary>
        public string QueryReport(DbReport db, CloudParamEntity p)
        {
            var s = new SqlBuilderEntity(db);

            s.Sql.Append(@"SELECT a.* into @@temptable FROM dbo.b_stock a,b_clothing b 
where a.clothing_id = b.id");
            // The depot and style permission filters are bound to the aliases a.depot_id and
            // b.style_id, so these must match the aliases in the FROM list above.
            s.SetPowerDepot(p, "a.depot_id");
            s.SetPowerStyle(p, "b.style_id");

            string dateBegin = p.Get("filter_begdate").Value;
            string dateEnd = p.Get("filter_enddate").Value;

            // The date range is read from the request parameters and passed as the named values
            // filter_begdate and filter_enddate.
            s.Execute(new { filter_begdate = dateBegin, filter_enddate = dateEnd });

            return s.TableName;
        }

        /// <summary>
        /// 横表统计
        /// </summary>
        public string insertCrossSubdata(DbReport db)
        {
            
            SqlBuilderEntity x = new SqlBuilderEntity(db);

            // Joins quota sub rows to clothing to get style, color and size ids, then resolves
            // their codes and names. xpsums and spsums are line totals, e.g. nums 3 at x_price 50
            // gives xpsums 150.
            x.AppendLine(@"WITH sub AS 
(
	SELECT a.clothing_id,a.nums,a.j_price,a.x_price,a.s_price,a.discount,
		b.style_id,b.color_id,b.size_id
	FROM u_quotasub a,dbo.b_clothing b
	WHERE a.clothing_id=b.id
	) 
SELECT b.styleid,b.s_name AS style_name,b.helpid AS style_help,
	c.colorid,c.colorname AS color_name,d.sizeid,d.showorder AS size_order,
	a.nums,a.j_price,a.x_price,a.s_price,a.discount,
	a.nums*a.x_price AS xpsums,a.nums*a.s_price AS spsums
INTO @@temptable
FROM sub a,dbo.b_style b,dbo.b_color c,dbo.b_size d
WHERE a.style_id=b.id AND a.color_id=c.id AND a.size_id=d.id");
            x.Execute(null);

            // Unlike QueryReport, this returns a FROM fragment aliased tb, e.g. "from <TableName>
            // as tb".
            return "from " + x.TableName + " as tb";
        }

        public DAReportTest()
        {
        }
    }
}
