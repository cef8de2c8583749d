/*
 * Builds a stock-by-price summary. Each authorised depot's on-hand quantity is priced at its
 * s_followpricestyc price (d_type 1) for that depot, style and colour when one exists, otherwise
 * at the style price. The quantities are then totalled per depot and price into #data.
 * filter_dtype decides whether the final result is grouped by merchant, depot and price or by
 * merchant and price only. All SQL goes into one SqlBuilderEntity, runs in a single Execute call,
 * and the builder's TableName is returned.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DADJPriceGroup
    {
        /// <summary>
        /// 获取数据集 - 上期库存 - 满足同款同色同价则不改价条件
        /// </summary>
        public string GetSeatStyCol(DbReport db, CloudParamEntity param)
        {
            string filter_dtype = param.Get("filter_dtype").Value;

            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // The stock query below reads #dpt, which this SQL never creates, so one of these
            // depot calls has to be appended first.
            if (param.UserType == EnumUserType.DptUser)
            {
                builder.AddDptUserDepot(param);
            }
            else
            {
                builder.AddPowerDepot(param);
            }

            builder.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#data')<>0 DROP TABLE #data;
SELECT a.depot_id,a.x_price,SUM(a.nums) AS nums
INTO #data
FROM(
    SELECT a.depot_id,CASE WHEN c.s_price IS NULL THEN sty.x_price ELSE c.s_price END AS x_price,a.k_num AS nums
    FROM view_b_stock a 
    INNER JOIN view_b_clothing b ON a.clothing_id=b.id
    INNER JOIN b_style sty (NOLOCK) ON b.style_id=sty.id
    LEFT JOIN s_followpricestyc c (NOLOCK) ON(a.depot_id=c.depot_id AND b.style_id=c.style_id AND b.color_id=c.color_id AND c.d_type=1)
    WHERE EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
)a
GROUP BY a.depot_id,a.x_price 
");

            // Depots whose d_type is in the listed set are excluded, and HAVING drops price tiers
            // whose quantities net to zero, for example +3 and -3 at the same price.
            if (filter_dtype.Equals("分公司+店铺+价位"))
            {
                builder.Sql.AppendLine(@"
SELECT ROW_NUMBER() OVER(ORDER BY CC.merchantid ASC,bb.depotid asc,AA.x_price ASC) AS xuhao,cc.merchantid,cc.s_name as merchantname,bb.depotid,bb.s_name as depotname,aa.x_price,SUM(aa.nums) AS nums
INTO @@temptable
FROM #data aa INNER JOIN b_depot bb (NOLOCK) ON aa.depot_id=bb.id
INNER JOIN b_merchant cc (NOLOCK) ON bb.merchant_id=cc.id
WHERE bb.d_type NOT IN(0,1,10,80,81,90,91)
GROUP BY cc.merchantid,cc.s_name,bb.depotid,bb.s_name,aa.x_price
HAVING SUM(aa.nums)!=0
");
            }
            else if (filter_dtype.Equals("分公司+价位"))
            {
                builder.Sql.AppendLine(@"
SELECT ROW_NUMBER() OVER(ORDER BY CC.merchantid ASC,AA.x_price ASC) AS xuhao,cc.merchantid,cc.s_name as merchantname,aa.x_price,SUM(aa.nums) AS nums
INTO @@temptable
FROM #data aa INNER JOIN b_depot bb (NOLOCK) ON aa.depot_id=bb.id
INNER JOIN b_merchant cc (NOLOCK) ON bb.merchant_id=cc.id
WHERE bb.d_type NOT IN(0,1,10,80,81,90,91)
GROUP BY cc.merchantid,cc.s_name,aa.x_price
HAVING SUM(aa.nums)!=0
");
            }


            builder.Execute(new { });

            return builder.TableName;
        }


    }
}
