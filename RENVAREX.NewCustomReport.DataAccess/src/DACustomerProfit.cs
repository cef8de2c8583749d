/*
 * Builds a customer profit report per shop and style from retail sales, shipments and return
 * shipments. Each method fills three temp tables: shipments grouped by sending shop, receiving
 * shop and style; returns grouped by shop and style; and branded retail sales grouped by shop and
 * style. It then left-joins the shipment and return figures onto the sales rows and writes the
 * result into the builder's table, whose name it returns. GetSeatStyCol adds cost and margin rate,
 * while GetSeatStyCol1 adds tag values, net shipped money and discount ratios.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data.SqlClient;

namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// 客户利润统计
    /// </summary>
    public class DACustomerProfit
    {
        /// <summary>
        /// 客户利润统计列表
        /// </summary>
        /// <returns></returns>
        public string GetSeatStyCol(DbReport db, CloudParamEntity param)
        {
            // The SQL joins #sty, #getdpt and #setdpt without creating them. These calls come
            // first so those tables can restrict styles, receiving shops and sending shops.
            SqlBuilderEntity cmd = new SqlBuilderEntity(db);
            cmd.AddPowerStyle(param);
            cmd.AddPowerGetdpt(param);
            cmd.AddPowerSetdpt(param);
            // Both dates are read as strings and sent as query parameters, so their text must
            // convert to a date for the BETWEEN comparisons.
            string filter_begdate = param.Get("filter_begdate").Value;
            string filter_enddate = param.Get("filter_enddate").Value;
            // The date filter in these steps uses cr_date with sure='1', while GetSeatStyCol1 uses
            // sure_date with sure>0, so the two reports can count different documents.
            cmd.Sql.AppendLine($@"
if object_id('tempdb.#temp1')<>0 drop table #temp1;
if object_id('tempdb.#temp2')<>0 drop table #temp2;
if object_id('tempdb.#temp3')<>0 drop table #temp3;
--发货单
select SUM(ISNULL(sub.nums,0)) as fhnums,b.id as setdepot_id,c.id as depot_id,e.id as style_id
into #temp1
FROM dbo.u_sell a 
INNER JOIN dbo.u_sellsub sub ON a.id=sub.code
INNER JOIN #setdpt setdpt ON setdpt.id = a.setdepot_id
INNER JOIN #getdpt getdpt ON getdpt.id = a.depot_id
INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
INNER JOIN dbo.b_depot c ON a.depot_id=c.id
INNER JOIN dbo.b_clothing clo ON sub.clothing_id=clo.id
INNER JOIN #sty sty on sty.id = clo.style_id
INNER JOIN dbo.b_style e ON e.id = clo.style_id
WHERE a.sure='1' AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY b.id,c.id,e.id;

--退货发货单
select sum(isnull(sub.nums,0)) as thnums,b.id as setdepot_id,e.id as style_id
into #temp2
from u_outindentset a
inner join dbo.u_outindentsetsub sub on a.id=sub.code
--inner join #setdpt setdpt on setdpt.id = a.depot_id
inner join #getdpt getdpt on getdpt.id = a.setdepot_id
inner join dbo.b_depot b on a.setdepot_id=b.id
--inner join dbo.b_depot c on a.depot_id=c.id
inner join dbo.b_clothing clo on sub.clothing_id=clo.id
inner join #sty sty on sty.id = clo.style_id
inner join dbo.b_style e on e.id = clo.style_id
where a.sure='1' AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate
group by b.id,e.id;

--销售单
SELECT f.name AS brand_name,b.id AS depot_id,b.st_depotarea,b.depotid,b.s_name AS depot_name,
e.id AS style_id,e.styleid,e.s_name AS style_name,e.st_year,e.st_month,
SUM(sub.nums) AS nums,SUM(sub.fcalcsums) AS fcalcsums,SUM(ISNULL(sub.nums,0)*ISNULL(e.j_cost,0)) AS j_cost,
CAST(CASE WHEN ISNULL(SUM(sub.fcalcsums),0) =0
	 THEN 0
	 ELSE (SUM(sub.fcalcsums) - SUM(ISNULL(sub.nums,0)*ISNULL(e.j_cost,0)))/SUM(sub.fcalcsums) 
	 END * 100 AS NUMERIC(18, 2)) as mll
into #temp3
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.u_retailsub sub (NOLOCK) ON a.id=sub.code
INNER JOIN #getdpt getdpt ON getdpt.id = a.depot_id
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_clothing clo ON sub.clothing_id=clo.id
INNER JOIN #sty sty on sty.id = clo.style_id
INNER JOIN dbo.b_style e ON e.id = clo.style_id
INNER JOIN dbo.b_looksub f ON f.id = e.brand_id AND f.code='1000'
WHERE a.sure ='1' AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate
group by f.name,b.id ,b.st_depotarea,b.depotid,b.s_name ,e.id ,e.styleid,e.s_name ,e.st_year,e.st_month;

SELECT t3.brand_name,t3.st_depotarea,t3.depotid,t3.depot_name,t3.styleid,t3.style_name,
t3.st_year,t3.st_month,t3.nums,t3.fcalcsums,t3.j_cost,t3.mll,
t2.thnums,t1.fhnums,(ISNULL(t1.fhnums,0) - ISNULL(t2.thnums,0)) as jfnums
INTO @@temptable
FROM #temp3 t3
left join #temp2 t2 on t3.style_id = t2.style_id and t3.depot_id=t2.setdepot_id
left join #temp1 t1 on t3.style_id = t1.style_id and t3.depot_id=t1.depot_id;
");
            // Output rows come only from #temp3, so shipments and returns show up only where the
            // shop also sold that style. A return matches when the retail shop is the return's
            // setdepot_id. jfnums treats a missing side as 0: 10 shipped and 3 returned give 7,
            // while 3 returned with no shipment give -3. mll is margin over sales times 100, with
            // a missing j_cost taken as 0. Example: sales 500 on 4 units at j_cost 100 give a cost
            // of 400 and an mll of 20.00.
            cmd.Execute(new
            {
                filter_begdate = filter_begdate,
                filter_enddate = filter_enddate
            });
            // Returns the builder's table name, where the joined rows were written.
            return cmd.TableName;
        }

        /// <summary>
        /// 客户利润统计列表(客户分析表)
        /// </summary>
        /// <returns></returns>
        public string GetSeatStyCol1(DbReport db, CloudParamEntity param)
        {
            // Has the same three-step shape as GetSeatStyCol. Here documents count when sure is
            // above 0 and sure_date falls in range, and the shipment and return steps take
            // style_id straight from b_clothing without joining b_style.
            SqlBuilderEntity cmd = new SqlBuilderEntity(db);
            // As in GetSeatStyCol, these calls set up #sty, #getdpt and #setdpt before the SQL
            // text is appended.
            cmd.AddPowerStyle(param);
            cmd.AddPowerGetdpt(param);
            cmd.AddPowerSetdpt(param);
            // The dates are passed as parameters and compared against sure_date in all three
            // steps.
            string filter_begdate = param.Get("filter_begdate").Value;
            string filter_enddate = param.Get("filter_enddate").Value;
            // fhdis and xsdis are discount ratios against tag value, 0 when the tag value is 0.
            // Example: settled 80 on a tag of 100 gives 0.80.
            cmd.Sql.AppendLine($@"
if object_id('tempdb..#temp1')<>0 drop table #temp1;
if object_id('tempdb..#temp2')<>0 drop table #temp2;
if object_id('tempdb..#temp3')<>0 drop table #temp3;
--发货单
select SUM(ISNULL(sub.nums,0)) as fhnums,b.id as setdepot_id,c.id as depot_id,clo.style_id,
sum(sub.nums*sub.x_price) as fhxj,
CAST(CASE WHEN SUM(sub.nums * sub.x_price)=0  THEN 0 ELSE
SUM(sub.nums*sub.s_price) / sum(sub.nums*sub.x_price)
END AS NUMERIC(18, 2)) AS fhdis
into #temp1
FROM dbo.u_sell a 
INNER JOIN dbo.u_sellsub sub ON a.id=sub.code
INNER JOIN #setdpt setdpt ON setdpt.id = a.setdepot_id
INNER JOIN #getdpt getdpt ON getdpt.id = a.depot_id
INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
INNER JOIN dbo.b_depot c ON a.depot_id=c.id
INNER JOIN dbo.b_clothing clo ON sub.clothing_id=clo.id
INNER JOIN #sty sty on sty.id = clo.style_id
WHERE isnull(a.sure,0) > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY b.id,c.id,clo.style_id;

--退货发货单
select sum(isnull(sub.nums,0)) as thnums,b.id as setdepot_id,clo.style_id,
sum(sub.nums*sub.x_price) as thxj
into #temp2
from u_outindentset a
inner join dbo.u_outindentsetsub sub on a.id=sub.code
--inner join #setdpt setdpt on setdpt.id = a.depot_id
inner join #getdpt getdpt on getdpt.id = a.setdepot_id
inner join dbo.b_depot b on a.setdepot_id=b.id
--inner join dbo.b_depot c on a.depot_id=c.id
inner join dbo.b_clothing clo on sub.clothing_id=clo.id
inner join #sty sty on sty.id = clo.style_id
where isnull(a.sure,0) > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
group by b.id,clo.style_id;

--销售单
SELECT f.name AS brand_name,b.id AS depot_id,b.st_depotarea,b.depotid,b.s_name AS depot_name,
e.id AS style_id,e.styleid,e.s_name AS style_name,e.st_year,e.st_month,
SUM(sub.nums) AS nums,SUM(sub.fcalcsums) AS fcalcsums,sum(sub.nums*sub.x_price) as dpmoney,
CAST(CASE WHEN SUM(sub.nums * sub.x_price)=0  THEN 0 ELSE
SUM(sub.fcalcsums) / sum(sub.nums*sub.x_price)
END AS NUMERIC(18, 2)) AS xsdis
into #temp3
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.u_retailsub sub (NOLOCK) ON a.id=sub.code
INNER JOIN #getdpt getdpt ON getdpt.id = a.depot_id
INNER JOIN dbo.b_depot b ON a.depot_id=b.id
INNER JOIN dbo.b_clothing clo ON sub.clothing_id=clo.id
INNER JOIN #sty sty on sty.id = clo.style_id
INNER JOIN dbo.b_style e ON e.id = clo.style_id
INNER JOIN dbo.b_looksub f ON f.id = e.brand_id AND f.code='1000'
WHERE isnull(a.sure,0) > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
group by f.name,b.id ,b.st_depotarea,b.depotid,b.s_name ,e.id ,e.styleid,e.s_name ,e.st_year,e.st_month;

SELECT ROW_NUMBER() OVER (ORDER BY t3.brand_name,t3.st_depotarea,t3.depotid) xuhao,
t3.brand_name,t3.st_depotarea,t3.depotid,t3.depot_name,t3.styleid,t3.style_name,
t3.st_year,t3.st_month,t3.nums,t3.fcalcsums,
t2.thnums,t1.fhnums,(ISNULL(t1.fhnums,0) - ISNULL(t2.thnums,0)) as jfnums,
t3.dpmoney,(ISNULL(t1.fhxj,0) - ISNULL(t2.thxj,0)) as jfmoney,t3.xsdis,t1.fhdis
INTO @@temptable
FROM #temp3 t3
left join #temp2 t2 on t3.style_id = t2.style_id and t3.depot_id=t2.setdepot_id
left join #temp1 t1 on t3.style_id = t1.style_id and t3.depot_id=t1.depot_id;
");
            // Rows are numbered by brand, area and shop code. jfmoney is shipped tag value minus
            // returned tag value, with a missing side counted as 0, so 1,000 shipped and 200
            // returned give 800. fhdis comes from the shipment table alone, while xsdis comes from
            // the retail lines.
            cmd.Execute(new
            {
                filter_begdate = filter_begdate,
                filter_enddate = filter_enddate
            });
            // Returns the builder's table name for the joined, numbered rows.
            return cmd.TableName;
        }
    }
}
