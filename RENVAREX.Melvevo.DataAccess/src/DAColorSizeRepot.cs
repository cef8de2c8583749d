/*
 * Reads lookup rows for colors and sizes; each method builds a fixed query with SqlBuilderEntity
 * on the caller's DbBase and returns the result as a DbArray.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Melvevo.DataAccess
{
    public class DAColorSizeRepot
    {
        public DbArray GetColor(DbBase db ,CloudParamEntity p)
        {
            SqlBuilderEntity sb=new SqlBuilderEntity(db);
            // Only rows with states above zero are returned, ordered by showorder.
            sb.AppendLine(@"SELECT colorid,colorname,st_colour,comment,cr_name,cr_date FROM dbo.b_color  WHERE states>0 ORDER BY showorder");
            return sb.Query(new { });
        }

        public DbArray GetSize(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Same filter and ordering as the color query.
            sb.AppendLine(@"SELECT sizeid,sizename,adv_nums,showorder,comment,cr_name,cr_date FROM dbo.b_size WHERE states>0 ORDER BY showorder");
            return sb.Query(new { });
        }
    }
}
