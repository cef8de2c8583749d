/*
 * Computes each permitted supplier's closing balance over all dates: inbound receipts minus
 * returns to the supplier, plus payable minus receivable settlement amounts. GetBillsPager unions
 * the three sources in one CTE, sums them per supplier into #main with an optional search filter,
 * and returns #main numbered by supplier code.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 供应商往来利用数据处理
    /// </summary>
    public class DASupperlierBalance : BaseBusiness
    {
        public DbArray GetBillsPager(DbBase db, CloudParamEntity p)
        {
            var sql = new SqlBuilderEntity(db);
            // Supplies #supp, which each branch of the CTE uses to limit suppliers.
            sql.AddPowerSupplier(p);
            // @s and @n are declared but never assigned, so they act as typed NULL columns that
            // line up the UNION ALL branches, and ISNULL turns them into 0 in qmsums. Example:
            // receipts 1000, returns 200, payable 0 and receivable 300 give 500.
            sql.AppendLine(@" 
--IF OBJECT_ID('tempdb.dbo.#supp')<>0 DROP TABLE #supp;
--SELECT id INTO #supp FROM CloudPower.dbo.power_supp1123 WHERE selection=1 AND access = 1;

if object_id('tempdb..#main')<>0 drop table #main;

DECLARE @s NUMERIC(18,6),@n INT;

WITH sub AS 
(
	--入库
	SELECT CAST(a.sure_date AS DATE) AS sure_date,a.supplier_id,CAST(SUM(b.nums*b.s_price) AS NUMERIC(18,6)) AS in_sums,
		@s AS tc_sums,@s AS yfsums,@s AS yssums,SUM(b.nums) AS nums
	FROM view_u_indepot a,dbo.view_u_indepotsub b
	WHERE a.id = b.code AND a.sure > 0
        and a.supplier_id in(select id from #supp)
	GROUP BY CAST(a.sure_date AS DATE),a.supplier_id
	UNION ALL
	--退厂
	SELECT CAST(a.sure_date AS DATE) AS sure_date,a.supplier_id,@s AS in_sums,SUM(b.nums*b.s_price) AS tc_sums,
		@s AS yfsums,@s AS yssums,SUM(b.nums) AS nums
	FROM dbo.view_u_outdepot a,dbo.view_u_outdepotsub b
	WHERE a.id = b.code AND a.sure > 0
        and a.supplier_id in(select id from #supp)
	GROUP BY CAST(a.sure_date AS DATE),a.supplier_id	
	UNION ALL
	SELECT CAST(a.sure_date AS DATE) AS sure_date,a.supplier_id,@s AS in_sums,@s AS tc_sums,
		b.yfsums,b.yssums,@n AS nums
	FROM dbo.view_u_certsup a,dbo.view_u_certsub b
        where a.id = b.code
        and a.supplier_id in(select id from #supp)
	) 
SELECT b.supplierid,b.s_name as suppliername,max(b.st_tel)st_tel,max(b.comment)comment,
	SUM(ISNULL(a.in_sums,0)-ISNULL(a.tc_sums,0)+ISNULL(a.yfsums,0)-ISNULL(a.yssums,0)) AS qmsums
into #main
FROM sub a
LEFT JOIN dbo.b_supplier b ON a.supplier_id = b.id
where 1=1 

 ");
            // The search conditions extend the 'where 1=1' clause, so they must come before the
            // GROUP BY. That is why both branches repeat the same GROUP BY and final select.
            if (p.Get("filter_search_text").Value != "")
            {
                sql.AppendLine(@"
and (b.supplierid like '%'+@filter_search_text+'%'
or b.s_name like '%'+@filter_search_text+'%'
or b.st_tel like '%'+@filter_search_text+'%'
)
GROUP BY a.supplier_id,b.supplierid,b.s_name;

select  ROW_NUMBER()OVER(ORDER BY supplierid) AS xuhao,* from #main
");

            }
            else
            {
                sql.AppendLine(@"
GROUP BY a.supplier_id,b.supplierid,b.s_name;

select  ROW_NUMBER()OVER(ORDER BY supplierid) AS xuhao,* from #main
");

            }


            return sql.Query(new { filter_search_text = p.Get("filter_search_text").Value });
        }

    }
}
