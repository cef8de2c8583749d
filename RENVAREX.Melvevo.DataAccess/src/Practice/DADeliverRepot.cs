/*
 * Compares, for one fixed style sent from one fixed depot to one fixed store, the quantity on each
 * confirmed delivery line with the quantity packed into boxes, and returns the result as a
 * DataSet. A single SqlBuilderEntity carries the whole batch. The two permission calls on p go in
 * first, the report text is appended after them, and QueryDataSet runs everything once.
 */
using System;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.Melvevo.DataAccess.Practice
{
    public class DADeliverRepot
    {
    /// <summary>
    /// The filters are literals in the SQL, so p is read only by the two permission calls. Only
    /// documents with sure above zero are included.
    /// </summary>
    public DataSet GetReportData(DbReport db, CloudParamEntity p, Object data)
    {
        SqlBuilderEntity tsql = new SqlBuilderEntity(db);
        tsql.AddPowerSupplier(p);
        tsql.AddPowerStyle(p);
        // #zxsub sums the packed quantity per delivery and clothing (cz_id = u_sell.id) and is
        // matched to each delivery line by clothing. cynums is shipped minus packed, the whole
        // shipped quantity when there is no box row. Two result sets are returned: the comparison
        // rows, then the style's sizes from #sizeid.
        tsql.AppendLine(@"
                                                                
--装箱数
IF OBJECT_ID('tempdb..#zxsub')<>0 DROP TABLE #zxsub;
SELECT    SUM(b.nums)  zxnums,a.cz_id,b.clothing_id
INTO #zxsub
FROM dbo.u_tmbox a
LEFT JOIN dbo.u_tmboxsub b ON a.id = b.code 
LEFT JOIN dbo.b_clothing c ON c.id = b.clothing_id 
LEFT JOIN dbo.b_depot d ON d.id = a.depot_id
WHERE c.styleid = '8111201'  AND d.s_name='湖南总仓'  
GROUP BY a.cz_id,b.clothing_id

IF OBJECT_ID('tempdb..#sizeid')<>0 DROP TABLE #sizeid; 
SELECT c.sizename,c.sizeid
INTO #sizeid
FROM dbo.b_style a 
LEFT JOIN dbo.b_stylesubs b ON a.id = b.style_id
LEFT JOIN dbo.b_size c ON c.id = b.size_id
WHERE a.styleid = '8111201'

SELECT	DISTINCT
ROW_NUMBER() OVER(ORDER BY g1.showorder) xvhao,
a.code AS code,
a.set_date AS set_date,
b.depotid AS depotid,
b.s_name AS set_depot,
c.depotid AS get_depotid,
c.s_name AS get_depot,
e.styleid AS	styleid,
f.s_name AS style_name,
g.colorid AS colorid,
g.colorname  AS colorname,
SUM(d.nums) AS fhnums ,
e.sizeid AS  fh_size,
ISNULL(h.zxnums,0) AS zxnums,
g1.sizename AS zx_size,
ISNULL(SUM(d.nums)-ISNULL(h.zxnums,0),0) cynums,
g1.sizename cy_nums,
g.showorder,g1.showorder
FROM dbo.u_sell a
LEFT  JOIN dbo.b_depot b ON a.setdepot_id = b.id
LEFT  JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT  JOIN dbo.u_sellsub d ON a.id = d.code
LEFT  JOIN dbo.b_clothing e ON e.id = d.clothing_id
LEFT  JOIN dbo.b_style f ON f.id = e.style_id
LEFT  JOIN dbo.b_color g ON g.id = e.color_id
INNER	  JOIN dbo.b_size g1 ON g1.id = e.size_id
LEFT  JOIN #zxsub h ON h.cz_id = a.id AND h.clothing_id = d.clothing_id
LEFT	 JOIN #sizeid i ON i.sizeid = g1.sizeid
where 1=1 
AND f.styleid = '8111201' 
AND a.sure>0
AND	 b.s_name = '湖南总仓'
AND c.s_name = '示例商场'   
GROUP BY a.code ,a.set_date,b.depotid ,b.s_name ,c.depotid,c.s_name ,e.styleid ,f.s_name ,g.colorid ,
g.colorname , e.sizeid ,h.zxnums,g1.sizename, g1.sizename ,g.showorder,g1.showorder 

SELECT * FROM #sizeid

");

        // Nothing in the text is parameterised, so an empty anonymous object is passed. Example of
        // cynums: 12 shipped and 9 packed give 3, and 12 shipped with no box row give 12.
        return tsql.QueryDataSet(new { });
    }


    }
}
