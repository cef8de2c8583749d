/*
 * Reports on u_plan documents and their u_plansub lines. GetReportData lists plans with quantity
 * totals, limited to the suppliers and styles in #supp and #sty. GetReportSubData returns the
 * lines of one plan by id, without that limit.
 */
using Entity = Cloud.Public.Entity;
using Public = Cloud.Public;
namespace RENVAREX.DefineReport.DataAccess
{
   public class DAPanTaskReport
    {
       public Public.DbArray GetReportData(Public.DbReport db, Public.CloudParamEntity p)
       {
           Entity.SqlBuilderEntity sql = new Entity.SqlBuilderEntity(db);
           // Runs before the SQL, which inner-joins #supp and #sty without creating them itself.
           sql.AddPowerSupplier(p);
           sql.AddPowerStyle(p);
           // Although the other joins are LEFT, the inner joins to #supp and to #sty (the latter
           // through the line's clothing) drop plans with no line of a permitted style. b.s_price
           // is in the GROUP BY, so a plan yields one row per distinct line price: lines of 2 at
           // 10 and 3 at 12 give two rows, nums 2 and 3, not one row of 5.
           sql.AppendLine(@" 
                                         SELECT a.states states, a.id, a.code ,a.selltype ,a.set_date , c.supplierid ,c.s_name suppname ,
                                         d.depotid ,d.s_name deoptname ,a.znums ,b.s_price ,SUM(b.nums) nums ,
                                         a.refnums ,a.salestype ,a.cr_name ,a.cr_date ,a.chk_name ,a.chk_date ,
                                         a.sure_name , a.sure_date ,a.cz_code ,a.bill ,a.comment 
                                         FROM u_plan a      
                                         LEFT JOIN dbo.u_plansub b ON b.code = a.id
                                         LEFT JOIN dbo.b_supplier c ON c.id = a.supplier_id
                                         LEFT JOIN dbo.b_depot d ON d.id = a.depot_id 
                                         LEFT JOIN dbo.b_clothing g on g.id = b.clothing_id
                                         inner join #supp e on e.id = a.supplier_id
                                         inner join #sty f on f.id = g.style_id
                                         GROUP BY  a.code ,a.selltype ,a.set_date , c.supplierid ,c.s_name ,
                                         d.depotid ,d.s_name ,a.znums ,b.s_price ,
                                         a.refnums ,a.salestype ,a.cr_name ,a.cr_date ,a.chk_name ,a.chk_date ,
                                         a.sure_name , a.sure_date ,a.cz_code ,a.bill ,a.comment ,a.id ,a.states  ");

            // No values are bound; the output depends only on the table contents and the
            // permission tables.
            return sql.Query(new { });
       }
       public Public.DbArray GetReportSubData(Public.DbReport db, Public.CloudParamEntity p)
       {
           Entity.SqlBuilderEntity sql = new Entity.SqlBuilderEntity(db);
           // The LEFT JOINs keep a line even when its clothing, style, colour or size row is
           // missing, with those columns null. Lines equal in every grouped field are summed into
           // one row.
           sql.AppendLine(@"SELECT c.styleid style_code  ,c.styleid  ,c.s_name  ,b.colorid  
                                        ,d.colorname  ,b.sizeid  ,e.sizename  ,a.j_price  ,a.x_price  ,a.discount  ,
                                        a.s_price  ,SUM(a.nums) nums  ,a.comment  
                                        FROM  dbo.u_plansub a
                                        LEFT JOIN dbo.b_clothing b ON b.id = a.clothing_id
                                        LEFT JOIN dbo.b_style c ON c.id = b.style_id
                                         LEFT JOIN dbo.b_color d ON d.id = b.color_id
                                         LEFT JOIN dbo.b_size e ON e.id = b.size_id
                                         WHERE a.code = @id
                                        GROUP BY c.styleid  ,c.styleid  ,c.s_name  ,b.colorid  
                                        ,d.colorname  ,b.sizeid  ,e.sizename  ,a.j_price  ,a.x_price    ,a.discount  ,
                                        a.s_price ,a.comment ");

           // id is compared with u_plansub.code, the plan id that the header query returns as id.
           return sql.Query(new { id = p.Get("id").Value });

       }
    }
}
