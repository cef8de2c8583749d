/*
 * Builds a per-store retail sales summary for a date range and leaves it in a database table whose
 * name is returned. The permission calls set up the style and store filters that the SQL reads as
 * #sty and #dpt. The batch then finds each store's latest received delivery price per item and
 * totals confirmed retail lines per store. Finally it derives the difference column and numbers
 * the rows by store code.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 销售分析汇总表数据访问层
    /// </summary>
    public class DASaleAnalysisSummaryReport
    {
        #region public string GetDbReport(DbReport db, CloudParamEntity param)
        /// <summary>
        /// 根据条件获取零售分析汇总表查询列表
        /// </summary>
        /// <param name="param">查询参数</param>
        /// <returns></returns>
        public string GetDbReport(DbReport db, CloudParamEntity param)
        {
            var auto = new SqlBuilderEntity(db);
            auto.AddPowerStyle(param);
            // B users get their store filter from AddDptUserDepot and all other users from
            // AddPowerDepot; the SQL reads #dpt either way.
            if (param.UserType == EnumUserType.B)
            {
                auto.AddDptUserDepot(param);
            }
            else
            {
                auto.AddPowerDepot(param);
            }

            // In #tmp2, ROW_NUMBER ordered by getsure_date descending keeps one price per store
            // and item, taken from the most recently received delivery. Items with no such
            // delivery leave jhspsums NULL, which the UPDATE treats as 0. For example, jhspsums
            // 800 and fcalcsums 1000 give cyspsums -200, while no delivery and fcalcsums 1000 give
            // -1000. The discount column is a plain average of line discounts and is not weighted
            // by quantity.
            auto.Append(@"
IF OBJECT_ID('tempdb..#tmp') <> 0 DROP TABLE #tmp;
CREATE TABLE #tmp
(
    depotid VARCHAR(100),
    depotname VARCHAR(300),
    nums int,
    xpsums DECIMAL(18,2),
    spsums DECIMAL(18,2),
    fcalcsums DECIMAL(18,2),
    discount DECIMAL(18,2),
    jhspsums DECIMAL(18,2),
    cyspsums DECIMAL(18,2)
)   

--最后一次进货（发货收货）结算价
IF OBJECT_ID('tempdb..#tmp2') <> 0 DROP TABLE #tmp2;
SELECT a.depot_id,a.clothing_id,a.s_price
INTO #tmp2
FROM (
    SELECT ROW_NUMBER() OVER(PARTITION BY t.depot_id,t.clothing_id ORDER BY t.getsure_date DESC) AS rid,*
    FROM
    (
        SELECT 
        aa.getsure_date,aa.depot_id,bb.clothing_id,bb.s_price
        FROM U_SELL aa (NOLOCK) 
        LEFT JOIN U_SELLSUB (NOLOCK) bb on aa.id=bb.code
        LEFT JOIN b_clothing cc (NOLOCK) on bb.clothing_id=cc.id
        WHERE aa.sure>0 AND aa.get_sure>0
        AND EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=cc.style_id)
        AND EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id=aa.depot_id)
        GROUP BY aa.getsure_date,aa.depot_id,bb.clothing_id,bb.s_price
    )t
)a
WHERE rid = 1;

--销售数据
INSERT INTO #tmp(depotid,depotname,nums,xpsums,spsums,fcalcsums,discount,jhspsums)
SELECT c.depotid,c.s_name,SUM(b.nums),SUM(b.nums*b.x_price),
SUM(b.nums*b.s_price),SUM(b.fcalcsums),AVG(b.discount),SUM(b.nums*e.s_price)
FROM u_retail a (NOLOCK)
LEFT JOIN u_retailsub b (NOLOCK) on a.id=b.code
LEFT JOIN b_depot c (NOLOCK) on a.depot_id=c.id
LEFT JOIN b_clothing d (NOLOCK) on b.clothing_id=d.id
LEFT JOIN #tmp2 e ON (a.depot_id=e.depot_id and b.clothing_id=e.clothing_id)
WHERE a.sure>0
AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=d.style_id)
AND EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id=a.depot_id)
GROUP BY c.depotid,c.s_name;

--更新差异金额
UPDATE a
SET a.cyspsums=ISNULL(a.jhspsums,0)-ISNULL(a.fcalcsums,0)
FROM #tmp a

SELECT ROW_NUMBER() OVER(ORDER BY a.depotid ASC) AS xuhao, a.* INTO @@temptable FROM #tmp a;
");

            // BETWEEN makes both the begin and end dates inclusive.
            auto.Execute(new
            {
                filter_begdate = param.Get("filter_begdate").Value,
                filter_enddate = param.Get("filter_enddate").Value,

            });
            return auto.TableName;
        }
        #endregion
    }
}
