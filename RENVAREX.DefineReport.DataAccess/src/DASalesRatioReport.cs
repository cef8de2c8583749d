/*
 * Copies sales lines from active stores into a temporary table, then returns a FROM clause over
 * that table for callers to add their own select list. AddPowerDepot runs first; the select-into
 * is then appended, executed, and the result is linked back through sw.TableName.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 销售占比数据访问类
    /// </summary>
    public partial class DASalesRatioReport
    {
        #region [销售占比]

        /// <summary>
        /// 获取销售占比信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetSalesRatioInfo(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity sw = new SqlBuilderEntity(db);
            sw.AddPowerDepot(param);
            // The inner join on #dpt keeps only stores found there, and h.states = 1 drops rows
            // whose store is inactive or missing.
            sw.Sql.AppendLine(
                    string.Format(
@"select
a.id
, d.clothingid + f.colorname as SKU
, d.clothingid --商品代码
, f.colorid --颜色代码
, f.colorname --颜色名称
, e.st_month --货品季节
, e.st_type --品类
, e.st_xl --小类
, e.st_dl --大类
, e.s_name --商品名称
, e.j_price --吊牌价
, g.name --品牌
, h.s_name AS depot_name 
, a.znums
into @@temptable
from u_retail a (NOLOCK)
left join u_retailsub b (NOLOCK) on a.id = b.code
left join u_retailstyle c (NOLOCK) on a.id = c.code and b.style_code = c.id
left join b_clothing d (NOLOCK) on b.clothing_id = d.id
left join b_style e (NOLOCK) on d.style_id = e.id and c.style_id = e.id
left join b_color f (NOLOCK) on d.color_id = f.id
left join b_looksub g (NOLOCK) on e.brand_id = g.id
left join b_depot h (NOLOCK) on a.depot_id = h.id
inner JOIN #dpt dpt ON h.id = dpt.id
where h.states = 1 "));
            sw.Execute(new ExecuteOption());

            // Leading spaces let callers append this straight after a select list.
            return "  from " + sw.TableName + " as tb";
        }

        #endregion
    }
}
