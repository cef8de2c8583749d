/*
 * Builds a report over u_make orders and their u_makesub lines on a DbReport connection.
 * GetReportData returns one summary row per order, and GetReportSubData returns the lines of a
 * single order chosen by id. Only the summary query applies the supplier and style limits through
 * #supp and #sty; the line query reads any order id it is given. Neither method filters by date or
 * status.
 */
using Entity = Cloud.Public.Entity;
using Public = Cloud.Public;
namespace RENVAREX.DefineReport.DataAccess
{
   public class DAPanOutPotReport
    {
      public Public.DbArray GetReportData(Public.DbReport db, Public.CloudParamEntity p)
        {
            Entity.SqlBuilderEntity sql = new Entity.SqlBuilderEntity(db);
            // These two calls come before the SQL because the summary query inner-joins #supp and
            // #sty, which its own text does not create.
            sql.AddPowerSupplier(p);
            // The join to #sty goes through b_clothing, so only lines whose clothing has a
            // permitted style count. For example, 4 units of a permitted style and 6 of another
            // give zdnums 4, and an order with no permitted line vanishes from the result. s_price
            // shows the highest line price, and null znums or refnums come back as 0.
            sql.AddPowerStyle(p);
            // One row per order: SUM(b.nums) totals the permitted lines, while the header
            // quantity a.znums is taken once per order.
            sql.AppendLine(@"SELECT
                                        a.states states,
                                        a.id id,
                                        a.code code,
                                        a.selltype selltype,
                                        a.set_date set_date,
                                        c.supplierid supplierid,
                                        c.s_name suppname,
                                        d.depotid depotid, 
                                        d.s_name depotname,
                                        ISNULL(a.znums,0)   jhnums  ,
                                       ISNULL(MAX(b.s_price),0)  s_price, 
                                        SUM(b.nums) zdnums,
                                           ISNULL(a.refnums,0)  refnums,
                                        a.salestype salestype,
                                        a.cr_name cr_name,
                                        a.cr_date cr_date,
                                        a.chk_name chk_name,
                                        a.chk_date chk_date, 
                                        a.sure_name sure_name,
                                        a.sure_date sure_date, 
                                        a.cz_code cz_code,
                                        a.bill bill, 
                                        a.comment comment
                                        FROM dbo.u_make a 
                                        INNER JOIN dbo.u_makesub b ON a.id = b.code
                                        INNER JOIN dbo.b_supplier c ON a.supplier_id = c.id
                                        INNER JOIN dbo.b_depot d ON a.depot_id = d.id
                                         LEFT JOIN dbo.b_clothing g on g.id = b.clothing_id
                                        INNER JOIN #supp e ON e.id = a.supplier_id
                                        INNER JOIN #sty f on f.id = g.style_id
                                        GROUP BY  a.code  ,a.selltype ,a.set_date  ,c.supplierid  ,c.s_name  ,
                                        d.depotid  , d.s_name  ,a.znums  ,
                                        a.salestype  ,a.cr_name  ,a.cr_date  ,a.chk_name  ,a.chk_date  , 
                                        a.sure_name  ,a.sure_date  , a.cz_code  ,a.bill  , a.comment  ,a.refnums,a.id,a.states "
                                       );

            // No values are bound; the result depends only on the table rows and on what #supp and
            // #sty hold.
            return sql.Query(new
            {

            });
        }


        public Public.DbArray GetReportSubData(Public.DbReport db, Public.CloudParamEntity p)
        {
            Entity.SqlBuilderEntity sql = new Entity.SqlBuilderEntity(db);
            // SUM(nums) merges lines that share style, colour, size, all four prices and the
            // comment, so two such lines of 2 and 3 return as one row of 5; lines differing only
            // in price stay separate. The INNER JOINs drop any line whose clothing, style, colour
            // or size row is missing.
            sql.AppendLine(@"SELECT 
                                    b.styleid stylecode,
                                    b.styleid styleid,
                                    c.s_name s_name,
                                    b.colorid colorid,
                                    d.colorname colorname,
                                    e.sizeid sizeid,
                                    e.sizename sizename,
                                    a.j_price j_price,
                                    a.x_price x_price,
                                    a.discount discount,
                                    a.s_price s_price,
                                    SUM(a.nums) nums,
                                    a.comment comment
                                    FROM dbo.u_makesub a
                                    INNER JOIN dbo.b_clothing b ON a.clothing_id  = b.id
                                    INNER JOIN dbo.b_style c ON c.id = b.style_id
                                    INNER JOIN dbo.b_color d ON d.id = b.color_id
                                    INNER JOIN dbo.b_size e ON e.id = b.size_id
                                     WHERE a.code =@id
                                    GROUP BY  b.styleid  ,b.styleid  ,c.s_name  ,b.colorid  ,
                                    d.colorname  ,e.sizeid  , e.sizename  ,
                                    a.j_price  ,a.x_price  ,a.discount  ,a.s_price  ,a.comment ");
            // id is matched against u_makesub.code, which holds the u_make id that the summary
            // query returns as id.
            return sql.Query(new
            { 
                 id=p.Get("id").Value,
            });

        }
    }
}
