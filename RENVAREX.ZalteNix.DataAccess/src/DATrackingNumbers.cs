/*
 * Looks up a stock bill by code and returns two tables: the tracking-list rows linked to that
 * bill, then the bill row with its depot names.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess {
    public class DATrackingNumbers : BaseBusiness {
        public DataSet GetTrackingnumber(Cloud.Public.DbBase db, Cloud.Public.CloudParamEntity p) {
            SqlBuilderEntity sbe = new SqlBuilderEntity(db);
            // Both statements filter on the same @code. The first matches tm_formlist.code to the
            // bill's id. setdepotname takes the b_depot name when setdepot_id matches a depot, and
            // otherwise the b_supplier name.
            sbe.Sql.AppendLine("\r\n         select b.id,b.code,b.typename,a.clothingid,tmid,Convert(varchar(20) ,a.cr_date,120)cr_date ,a.cr_name \r\n         from @@dblabel.dbo.tm_formlist a \r\n         inner join F100.dbo.view_stock_bill b on a.code=b.id  \r\n         where b.code=@code\r\n          \r\n         select b.*,\r\n         case isnull(d.s_name,'1') when '1' then f.s_name else d.s_name end setdepotname,e.s_name depotname from F100.dbo.view_stock_bill b\r\n         left join b_depot d on b.setdepot_id=d.id\r\n         left join b_depot e on b.depot_id=e.id\r\n\t\t left join b_supplier f on  b.setdepot_id=f.id\r\n         where code=@code\r\n         ");
            return sbe.QueryDataSet(new {
                code = p.Get("code").Value
            });
        }
    }
}
