/*
 * Lists each permitted merchant's settings together with its per-brand discount rates from
 * b_merchantdis, giving one row per merchant and brand, ordered by merchantid. Merchants are
 * limited to the ids in #jms, which is not created here. Because the comma joins act as inner
 * joins, merchants that have no discount rows, or whose brand has no b_looksub entry, do not
 * appear.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.DefineReport.DataAccess
{
    public class DASellDiscountReport
    {
        public string QueryReport(DbReport db, CloudParamEntity param)
        {
            var t = new SqlBuilderEntity(db);
            t.AddPowerMerchant(param);
            // The format string contains no placeholders, so the empty argument has no effect.
            t.Sql.AppendLine(string.Format(@"select a.[id]
      ,a.[states]
      ,a.[merchantid]
      ,a.[s_name]
      ,a.[f_name]
      ,a.[m_type]
      ,a.st_area
      ,a.[helpid]
      ,a.[comment]
      ,a.[p_xysums]
      ,a.[p_djsums]
      ,a.[p_pzsums]
      ,a.[p_pfsums]
      ,a.[p_pfdate]
      ,a.[p_fhsums]
      ,a.[p_fhdate]
      ,a.[p_htbegdate]
      ,a.[p_htenddate]
      ,a.[p_zb_set]
      ,a.[p_wt_th]
      ,a.[p_lk_kc]
      ,a.[p_dh_backrate]
      ,a.[p_bh_backrate]
      ,a.[p_ph_backrate]
      ,a.[p_dx_backrate]
      ,a.[p_md_backrate]
      ,a.[p_th_day]
	  ,c.lookid as brand_code
	  ,c.name as brand_name
	  ,b.p_dh_dis
	  ,b.p_bh_dis
	  ,b.p_ph_dis
	  ,b.p_dx_dis
	  ,b.p_md_dis
      INTO @@temptable
      from b_merchant a 
	  , b_merchantdis b 
	  , b_looksub c 
	  , #jms jms
	  where a.id = b.code and c.id = b.brand_id and a.id = jms.id ",
                ""));
            t.Sql.AppendLine(@" order by a.merchantid");
            var obj = new
            {

            };
            // The SQL uses no @ parameters, so an empty object is passed.
            t.Execute(obj);
            return "from " + t.TableName + " as tb";
        }
    }
}
