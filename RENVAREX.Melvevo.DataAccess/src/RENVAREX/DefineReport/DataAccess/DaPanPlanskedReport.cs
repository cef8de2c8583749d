/*
 * Reports on u_plansked documents. GetRepotData lists header fields beside each detail line,
 * limited to suppliers and styles in #supp and #sty. GetRepotSubData returns one document's lines
 * by id, in style, colour and size order. Neither query aggregates, so quantities come back per
 * line.
 */
using Entity = Cloud.Public.Entity;
using Public = Cloud.Public;
namespace RENVAREX.DefineReport.DataAccess
{
   public class DaPanPlanskedReport
    {
       public Public.DbArray GetRepotData(Public.DbReport db, Public.CloudParamEntity p)
        {

           Entity.SqlBuilderEntity sql = new Entity.SqlBuilderEntity(db);
           // Runs before the SQL, which inner-joins #supp and #sty without creating them.
           sql.AddPowerSupplier(p);
           sql.AddPowerStyle(p);
           // With no GROUP BY, a document appears once per permitted line, its header columns
           // repeated and zdnums holding that line's own quantity; a document with three such
           // lines gives three rows.
           sql.AppendLine(@"SELECT  a.states,  a.id, a.code, a.selltype,   a.set_date,  d.supplierid,    d.s_name suppname,
                                        e.depotid,    e.s_name depotname,   a.znums jhnums,  b.s_price , b.nums zdnums, a.refnums , a.salestype,
                                        a.cr_name, a.cr_date, a.chk_name, a.chk_date, a.sure_name, a.sure_date,  a.cz_code,
                                        a.bill, a.comment
                                        FROM dbo.u_plansked a
                                        INNER JOIN dbo.u_planskedsub b ON a.id = b.code
                                        INNER JOIN dbo.b_clothing c ON b.clothing_id = c.id
                                        INNER JOIN dbo.b_supplier d ON a.supplier_id = d.id
                                        INNER JOIN dbo.b_depot e ON a.depot_id = e.id 
                                        inner join #supp f on f.id = a.supplier_id
                                        INNER JOIN #sty g on g.id = c.style_id  ");
           // No values are bound, because the SQL uses no parameter.
           return sql.Query(new {  });
       } 


       public Public.DbArray GetRepotSubData(Public.DbReport db, Public.CloudParamEntity p)
       {
           Entity.SqlBuilderEntity sql = new Entity.SqlBuilderEntity(db);
            // Sorting by e.showorder puts sizes in their configured display order rather than by
            // size code. The inner joins drop lines missing a clothing, style, colour or size row.
            sql.AppendLine(@"SELECT  c.styleid  stylecode, c.styleid, c.s_name, d.colorid,d.colorname,e.sizeid,
                                    e.sizename, a.j_price,a.s_price ,a.x_price x_price,a.discount,a.nums,a.comment 
                                    FROM dbo.u_planskedsub a
                                    INNER JOIN dbo.b_clothing b ON a.clothing_id = b.id
                                    INNER JOIN dbo.b_style c ON c.id = b.style_id 
                                    INNER JOIN dbo.b_color d ON d.id = b.color_id
                                    INNER JOIN dbo.b_size e ON e.id = b.size_id
                                    where a.code = @id
                                    ORDER BY c.styleid,b.colorid,e.showorder"
                
                 );
            // id is matched against u_planskedsub.code, the document id that GetRepotData returns
            // as id.
            return sql.Query(new { id=p.Get("id").Value });
       }
    }
}
