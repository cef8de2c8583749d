/*
 * Replaces express_code on u_expressub rows whose tm_code belongs to boxes linked to the business
 * document with the given code, optionally only for rows created on the given day.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;


namespace RENVAREX.Melvevo.DataAccess
{
    public class DAEditLogisticsDoc : BaseBusiness
    {
        public DbArray EditCode(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);          
            string code = p.Get("code").Value;
            string strdate = p.Get("sure_date").Value;
            string strnewcode = p.Get("new_code").Value;
            // Only an exact empty string skips the day filter; a null sure_date takes the else
            // branch, is bound as empty text, and then matches no row because the converted date
            // text is never empty.
            if (strdate == "")
            {


                sb.Append("UPDATE dbo.u_expressub SET express_code=@new_code FROM u_expressub WHERE tm_code IN (SELECT c.tm_code FROM dbo.view_stock_business a LEFT JOIN dbo.u_tmbox b ON a.id = b.cz_id LEFT JOIN dbo.u_expressub c ON b.code = c.tm_code WHERE a.code = @code)");

            }
            else
            {
                sb.Append("UPDATE dbo.u_expressub SET express_code=@new_code  FROM u_expressub WHERE tm_code IN (SELECT c.tm_code FROM dbo.view_stock_business a LEFT JOIN dbo.u_tmbox b ON a.id = b.cz_id  LEFT JOIN dbo.u_expressub c ON b.code = c.tm_code WHERE a.code = @code) AND   CONVERT(VARCHAR(100),u_expressub.cr_date,23) = @sure_date");
            }
        return sb.Query(new
        {
            new_code = strnewcode ?? "",
            code = code ?? "",
            sure_date = strdate ?? ""
        });
        }
    }
}
