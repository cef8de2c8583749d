/*
 * Builds a stock-movement history for one goods code over a date range, and looks up a style's
 * image. GetTable gathers stock records into a temp table and fills in each row's bill code and
 * its sending and receiving sites from whichever bill table owns that bill_id. It then adds
 * opening and closing balance rows and computes a running balance one row at a time. Both methods
 * read their inputs from the request parameters and return the query result unchanged.
 */
using System.Linq;

using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;

namespace RENVAREX.Melvevo.DataAccess
{
    /// <summary>
    /// Movement history of one style, colour or item, with opening, closing and running stock
    /// balances.
    /// </summary>
    public class DASingleTrackRepot
    {
        /// <summary>
        /// 商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray GetTable(DbBase db, CloudParamEntity p)
        {
            // The styleid parameter is matched against the style code, the item code or the
            // style-colour code, so any of the three selects the movement rows; the opening
            // balance uses the same three-way match.
            var sqlBuilder = new SqlBuilderEntity(db);
            // Added ahead of the query text; the query inner joins #dpt, so stock records whose
            // depot is not in #dpt are left out of the movement rows and of both balances.
            sqlBuilder.AddPowerDepot(p);
            // Default order groups by business type then date; the value "按时间" switches to date
            // only.
            string orderby = "formtype,sure_date";
            // Any other value, including an empty one, keeps the default ordering.
            if (p.Get("filter_date_order").Value == "按时间")
            {
                // Under date ordering both added rows have a NULL sure_date, which SQL Server
                // sorts first, so the opening row (formtype 0) still gets xuhao 1 and the closing
                // row comes second. The closing row's value is then reset by the final update on
                // formtype 14.
                orderby = "sure_date,formtype";
            }
            // Rows are named per bill type by successive updates matched on bill_id; then an
            // opening row (formtype 0, bill_id 0) and a closing row (formtype 14) are added. The
            // running balance walks xuhao in order, adding nums times io_type to the previous row,
            // e.g. opening 10, then +3 in and -2 out gives 13 then 11; the closing row is then
            // overwritten with the computed closing stock. The opening row must sort first under
            // either ordering for the walk to start from it.
            sqlBuilder.AppendLine(string.Format(@"
--业务类型    单据编号   单据日期   发货地编号   发货地名称   收货地编号   收货地名称   数量  现价金额   结存数量
IF OBJECT_ID('tempdb..#temptable')<> 0 DROP TABLE #temptable;
WITH sub AS (
SELECT
a.io_type,
a.depot_id depotid,
a.formtype,
b.styleid,
bill_id,
form_name ,
CAST(NULL AS	VARCHAR(100)) code ,
CONVERT(VARCHAR(100),a.sure_date,23) sure_date,
CAST(NULL AS VARCHAR(100)) setdepot_id,
CAST(NULL AS VARCHAR(100)) setdepot_name,
CAST(NULL AS VARCHAR(100)) depot_id,
CAST(NULL AS VARCHAR(100)) depot_name,
SUM(a.nums) nums,
a.x_price,
CAST(NULL AS INT) znums
FROM dbo.view_stock_records a
LEFT JOIN dbo.b_clothing b ON a.clothing_id = b.id
INNER JOIN #dpt c ON a.depot_id = c.id
left join b_stylesubc subc on (b.style_id=subc.style_id and b.color_id=subc.color_id)
WHERE (b.styleid=@styleid or b.clothingid=@styleid or subc.stylecolor=@styleid) 
AND CONVERT(VARCHAR(10),a.sure_date,126)>= @filter_date    AND CONVERT(VARCHAR(10),a.sure_date,126)<=@filter_date_end
GROUP BY b.styleid,a.bill_id,a.form_name,a.depot_id,a.x_price ,a.sure_date,a.formtype,io_type) 
SELECT a.* INTO #temptable FROM sub a


--店铺销售
UPDATE #temptable SET code = b.code,depot_id=c.depotid,depot_name = c.s_name FROM #temptable a ,dbo.u_retail b (NOLOCK) LEFT JOIN dbo.b_depot c ON c.id = b.depot_id WHERE a.bill_id = b.id 
--调拨发货
UPDATE #temptable SET code = b.code , setdepot_id = d.depotid,setdepot_name = d.s_name,depot_id = c.depotid,depot_name = c.s_name FROM #temptable a ,dbo.u_move b LEFT JOIN dbo.b_depot c ON c.id = b.depot_id LEFT JOIN dbo.b_depot d ON d.id = b.setdepot_id WHERE a.bill_id = b.id
--发货收货
UPDATE #temptable SET code = b.code , setdepot_id = c.depotid ,setdepot_name = c.s_name,depot_id = d.depotid , depot_name = d.s_name FROM #temptable a ,dbo.u_sell b LEFT JOIN dbo.b_depot c ON b.setdepot_id = c.id LEFT JOIN dbo.b_depot d ON d.id = b.depot_id  WHERE a.bill_id = b.id 
--跨区发货
UPDATE #temptable SET code = b.code,setdepot_id = c.depotid,setdepot_name = c.s_name, depot_id = d.depotid ,depot_name = d.s_name	FROM #temptable a,dbo.u_msell b LEFT JOIN dbo.b_depot c ON b.setdepot_id = c.id LEFT JOIN dbo.b_depot d ON b.depot_id =d.id  WHERE a.bill_id = b.id
--盘点差异
UPDATE #temptable SET code = b.code,setdepot_id = d.merchantid,setdepot_name = d.s_name,depot_id = c.depotid,depot_name = c.s_name FROM #temptable a ,dbo.u_inventory b LEFT JOIN dbo.b_depot c ON c.id = b.depot_id  LEFT JOIN dbo.b_merchant d ON b.merchant_id = d.id  WHERE a.bill_id = b.id
--商品入库
UPDATE #temptable SET code = b.code,depot_id = c.depotid , depot_name = c.s_name,setdepot_id = d.supplierid,setdepot_name = d.s_name FROM #temptable a ,dbo.u_indepot b LEFT JOIN dbo.b_depot c ON b.depot_id = c.id  LEFT JOIN dbo.b_supplier d ON d.id = b.supplier_id  WHERE a.bill_id = b.id 
--退货发货
 UPDATE #temptable SET code = b.code , setdepot_id = c.depotid,setdepot_name = c.s_name , depot_id = d.depotid ,depot_name = d.s_name FROM #temptable a ,u_outindentset b LEFT JOIN dbo.b_depot c ON c.id =b.setdepot_id LEFT JOIN dbo.b_depot d ON d.id = b.depot_id  WHERE a.bill_id = b.id
--退货收货
 UPDATE #temptable SET code = b.code , setdepot_id = c.depotid,setdepot_name = c.s_name , depot_id = d.depotid ,depot_name = d.s_name FROM #temptable a ,u_outindent b LEFT JOIN dbo.b_depot c ON c.id =b.setdepot_id LEFT JOIN dbo.b_depot d ON d.id = b.depot_id  WHERE a.bill_id = b.id
 --商品退厂
 UPDATE #temptable SET code = b.code , setdepot_id = c.supplierid,setdepot_name = c.s_name,depot_id = d.depotid ,depot_name = d.s_name FROM #temptable a ,u_outdepot b LEFT JOIN dbo.b_supplier c ON c.id = b.supplier_id LEFT JOIN dbo.b_depot d ON d.id = b.depot_id WHERE a.bill_id = b.id
 


INSERT #temptable
(io_type,depotid,formtype,styleid,bill_id,form_name,sure_date,x_price)
VALUES(NULL,0,0,NULL,'0','期初结存',NULL,NULL) 
INSERT #temptable
(io_type,depotid,formtype,styleid,bill_id,form_name,sure_date,x_price)
VALUES(NULL,0,14,NULL,'1','期末结存',NULL,NULL)

--计算期初
if object_id('tempdb.dbo.#qc_kc_data')<>0 drop table #qc_kc_data; 
SELECT b.styleid, ISNULL(sum(a.io_type*a.nums),0) as nums 
into #qc_kc_data
from b_stock_records a 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
inner join #dpt c on a.depot_id = c.id
left join b_stylesubc subc on (b.style_id=subc.style_id and b.color_id=subc.color_id)
where CONVERT(VARCHAR(10),a.sure_date2,126)< @filter_date AND (b.styleid=@styleid or b.clothingid=@styleid or subc.stylecolor=@styleid)  
group by b.styleid
 
 --计算期末
if object_id('tempdb.dbo.#qm_kc_data')<>0 drop table #qm_kc_data; 
SELECT b.styleid, sum(a.io_type*a.nums) as nums 
into #qm_kc_data
from b_stock_records a 
LEFT JOIN b_clothing b ON a.clothing_id=b.id
inner JOIN #dpt c on a.depot_id = c.id
where CONVERT(VARCHAR(10),a.sure_date2,126) <= @filter_date_end AND b.styleid = @styleid
group by b.styleid


 IF OBJECT_ID('tempdb..#table')<>0 DROP TABLE #table;
 SELECT ROW_NUMBER()OVER (ORDER BY {0}) xuhao,* INTO #table FROM #temptable   ORDER BY xuhao,formtype,sure_date,code 

UPDATE #table SET znums = b.nums FROM #table a, #qc_kc_data b WHERE a.bill_id=0

 DECLARE @i INT, @count int 
 SET @i = 1
 SET @count = (SELECT COUNT(*) FROM #table)-1
 WHILE @i<=@count
 BEGIN
   UPDATE #table SET znums = ((SELECT ISNULL(znums,0) FROM #table WHERE xuhao = @i)+(SELECT isnull(nums,0)*isnuLL(io_type,0)   FROM #table WHERE xuhao = @i+1)) FROM #temptable WHERE xuhao = @i+1 
   SET @i=@i+1
 END	

UPDATE #table SET znums = b.nums FROM #table a, #qm_kc_data b WHERE a.formtype=14
  SELECT *FROM #table a
 
", orderby));
            // Dates are compared as yyyy-mm-dd text, so filter_date and filter_date_end must use
            // that form.
            return sqlBuilder.Query(new { styleid = p.Get("styleid").Value, filter_date = p.Get("filter_date").Value, filter_date_end = p.Get("filter_date_end").Value });
        }

        /// <summary>
        /// Looks up the style whose code equals styleid. An unknown code gives an empty table, and
        /// a style without an image gives one row with states 0 and null URLs.
        /// </summary>
        public DataTable GetStyImage(DbBase db, CloudParamEntity p)
        {
            var sqlBuilder = new SqlBuilderEntity(db);
            // Added the same way as in GetTable, although this query does not join #dpt.
            sqlBuilder.AddPowerDepot(p);
            // states is 1 when the style has an image URL and 0 otherwise.
            sqlBuilder.AppendLine(@"select image_url,case when image_url is not null then 1 else 0 end states ,image_url img_url 
from b_style a
where a.styleid=@styleid
");

            // Returns a DataTable rather than a DbArray; image_url appears twice, the second time
            // under the name img_url.
            return sqlBuilder.QueryTable(new { styleid = p.Get("styleid").Value });
        }
    }
}
