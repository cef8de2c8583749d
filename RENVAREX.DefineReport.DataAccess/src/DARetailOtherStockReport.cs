/*
 * Builds SQL Server queries for a stock report by depot, style, colour and size, limited to the
 * styles that AddPowerStyle places in #sty. GetSizeGroup returns the distinct sizes in stock,
 * which become the report's size columns. GetQuery and GetQueryByNum each rebuild that size list
 * inside one batch. They turn it into dynamic SQL with one column per size and pivot stock into
 * one row per depot, style and colour, written INTO @@temptable, and they return qs.TableName
 * instead of rows. GetQuery puts a stock-level label in each cell, while GetQueryByNum puts the
 * raw k_num and also limits depots to #getdpt.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DARetailOtherStockReport
    {
        /// <summary>
        /// 获取尺码组，目的拿到尺码列名
        /// </summary>
        public DbArray GetSizeGroup(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity qs = new SqlBuilderEntity(db);
            
            // AddPowerStyle comes before the SELECT because the query joins #sty. Stock rows whose
            // style is not in #sty drop out, so the size list only covers styles the caller has
            // rights to.
            qs.AddPowerStyle(param);
            qs.Sql.Append(@"SELECT DISTINCT
                                        clt.size_id ,
                                        sz.sizeid sizename ,
                                        sz.showorder
                                FROM    dbo.b_stock sk (NOLOCK) ,
                                        dbo.b_clothing clt (NOLOCK) ,
                                        dbo.b_size sz (NOLOCK) ,
                                        dbo.b_depot dpt (NOLOCK) ,
                                        #sty sty
                                WHERE   sk.clothing_id = clt.id
                                        AND clt.size_id = sz.id
                                        AND sk.depot_id = dpt.id
                                        AND clt.style_id = sty.id
                                ORDER BY sz.showorder");

            // The SQL has no parameters, so an empty anonymous object is passed. DISTINCT gives
            // one row per size even when many stock rows share it, ordered by showorder.
            return qs.Query(new { });
        }

        /// <summary>
        /// 直接查询
        /// </summary>
        public string GetQuery(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity qs = new SqlBuilderEntity(db);
            // When filter_dtype is non-empty, styles are matched by text on styleid, s_name or
            // helpid within the user's style rights, and #sty keeps only those matches.
            string filter_dtype = param.Get("filter_dtype").Value;
            if (filter_dtype != "")
            {
                qs.AddPowerStyle(param);
                qs.AppendLine(@"delete from #sty where id not in (select id from b_style 
where styleid like '%' + @dtype + '%'
or s_name like '%' + @dtype + '%'
or helpid like '%' + @dtype + '%')");
            }
            else
            {
                qs.AddPowerStyle(param);
            }
            // The batch first drops any leftover #sizegroup and #stocknums so it can run again on
            // the same connection. @duo, @shao and @wu are read from an inline table as 20, 5 and
            // 5. The CASE then labels each stock row: k_num 25 gives 多, 12 gives 少 (below 20 but
            // at least 5), and 3 gives 无 (below 5). #sizegroup holds the sizes present for the
            // allowed styles and drives the dynamic column list.
            qs.Sql.AppendLine(@"IF OBJECT_ID('tempdb..#sizegroup') <> 0 DROP TABLE #sizegroup;
    
IF OBJECT_ID('tempdb..#stocknums') <> 0 DROP TABLE #stocknums;         

DECLARE @duo INT;
SET @duo = 0;
DECLARE @shao INT;
SET @shao = 0;
DECLARE @wu INT;
SET @wu = 0;

SELECT  @duo = dm.num
FROM    ( SELECT    '1001' d_type ,
                    20 num ,
                    1 display
            UNION ALL
            SELECT    '1001' d_type ,
                    5 num ,
                    2 display
            UNION ALL
            SELECT    '1001' d_type ,
                    5 num ,
                    3 display
        ) dm
WHERE   dm.display = 1;
        
SELECT  @shao = dm.num
FROM    ( SELECT    '1001' d_type ,
                    20 num ,
                    1 display
            UNION ALL
            SELECT    '1001' d_type ,
                    5 num ,
                    2 display
            UNION ALL
            SELECT    '1001' d_type ,
                    5 num ,
                    3 display
        ) dm
WHERE   dm.display = 2;
        
SELECT  @wu = dm.num
FROM    ( SELECT    '1001' d_type ,
                    20 num ,
                    1 display
            UNION ALL
            SELECT    '1001' d_type ,
                    5 num ,
                    2 display
            UNION ALL
            SELECT    '1001' d_type ,
                    5 num ,
                    3 display
        ) dm
WHERE   dm.display = 3;
       
SELECT DISTINCT
        clt.size_id ,
        sz.sizeid sizename ,
        sz.showorder
INTO    #sizegroup
FROM    dbo.b_stock sk (NOLOCK) ,
        dbo.b_clothing clt (NOLOCK) ,
        dbo.b_size sz (NOLOCK) ,
        dbo.b_depot dpt (NOLOCK) ,
        #sty sty
WHERE   sk.clothing_id = clt.id
        AND clt.size_id = sz.id
        AND sk.depot_id = dpt.id
        AND clt.style_id = sty.id
ORDER BY sz.showorder;


SELECT  sk.depot_id ,
        sk.clothing_id ,
        ( CASE WHEN sk.k_num >= @duo THEN '多'
                WHEN sk.k_num < @duo
                    AND sk.k_num >= @shao THEN '少'
                WHEN sk.k_num < @wu THEN '无'
            END ) num
INTO    #stocknums
FROM    dbo.b_stock sk (NOLOCK) ,
        dbo.b_clothing clt (NOLOCK) ,
        dbo.b_depot dpt (NOLOCK) ,
        #sty sty
WHERE   sk.clothing_id = clt.id
        AND sk.depot_id = dpt.id
        AND clt.style_id = sty.id
        ;
DECLARE @T2_Sql VARCHAR(MAX);

SET @T2_Sql = 'SELECT row_number()over(order by MAX(d.depotid),MAX(s.styleid),MAX(cl.colorid)) as xuhao,
                                                    MAX(d.depotid) depotid,
			                                        MAX(d.s_name) s_name,
			                                        MAX(s.styleid) styleid,
			                                        MAX(s.s_name) stylename,
			                                        MAX(cl.colorid) colorid,
			                                        MAX(cl.colorname) colorname,';
SELECT  @T2_Sql = @T2_Sql + 'MAX(case sz.sizename when ''' + grp.sizename
        + ''' then sk.num 
										else null end) as '''
        + grp.sizename + ''','
FROM    #sizegroup AS grp;

SELECT  @T2_Sql = SUBSTRING(@T2_Sql, 0, LEN(@T2_Sql));					
					
SELECT  @T2_Sql = @T2_Sql
        + ' into @@temptable
FROM #stocknums sk,dbo.b_clothing clt (NOLOCK),b_style s (NOLOCK),b_depot d (NOLOCK),b_color cl (NOLOCK),b_size sz (NOLOCK) 
WHERE sk.clothing_id = clt.id
AND clt.style_id = s.id
AND sk.depot_id = d.id
AND clt.color_id = cl.id
AND clt.size_id = sz.id
GROUP BY sk.depot_id,clt.style_id,clt.color_id ORDER BY  MAX(d.depotid),MAX(s.styleid),MAX(cl.colorid)';
		
EXEC  (@T2_Sql);");


            // Execute runs the whole batch, and @dtype is bound from filter_dtype, which only the
            // delete on #sty reads. Inside the batch, each #sizegroup row appends one MAX(CASE
            // ...) column named after its size, so sizes S and M give columns 'S' and 'M'.
            // SUBSTRING(@T2_Sql, 0, LEN(@T2_Sql)) returns all but the last character and so drops
            // the trailing comma. With no sizes it drops the comma after colorname, and the
            // statement still parses.
            qs.Execute(new { dtype = filter_dtype });

            // The caller gets the name of the table filled through INTO @@temptable, with one row
            // per depot, style and colour, numbered xuhao in depotid, styleid, colorid order.
            return qs.TableName;
        }

        /// <summary>
        /// Builds the same pivot as GetQuery, but each size cell holds the stock quantity k_num
        /// instead of a text label, and only depots in #getdpt are included.
        /// </summary>
        public string GetQueryByNum(DbReport db, CloudParamEntity param)
        {

            SqlBuilderEntity qs = new SqlBuilderEntity(db);

            // Both permission helpers run before the batch because its SQL reads #getdpt and #sty.
            // The depot test is applied three times: to the size list, to the stock rows and to
            // the final pivot. As a result, a size stocked only in other depots gets no column.
            qs.AddPowerGetdpt(param);
            qs.AddPowerStyle(param);

            // The pivot takes MAX of k_num per size name. If several clothing rows of one depot,
            // style and colour share a size name, the largest quantity is shown.
            qs.Sql.AppendLine(@"IF OBJECT_ID('tempdb..#sizegroup') <> 0 DROP TABLE #sizegroup;
    
IF OBJECT_ID('tempdb..#stocknums') <> 0 DROP TABLE #stocknums;         

DECLARE @duo INT;
SET @duo = 0;
DECLARE @shao INT;
SET @shao = 0;
DECLARE @wu INT;
SET @wu = 0;

SELECT  @duo = dm.num
FROM    ( SELECT    '1001' d_type ,
                    20 num ,
                    1 display
            UNION ALL
            SELECT    '1001' d_type ,
                    5 num ,
                    2 display
            UNION ALL
            SELECT    '1001' d_type ,
                    5 num ,
                    3 display
        ) dm
WHERE   dm.display = 1;
        
SELECT  @shao = dm.num
FROM    ( SELECT    '1001' d_type ,
                    20 num ,
                    1 display
            UNION ALL
            SELECT    '1001' d_type ,
                    5 num ,
                    2 display
            UNION ALL
            SELECT    '1001' d_type ,
                    5 num ,
                    3 display
        ) dm
WHERE   dm.display = 2;
        
SELECT  @wu = dm.num
FROM    ( SELECT    '1001' d_type ,
                    20 num ,
                    1 display
            UNION ALL
            SELECT    '1001' d_type ,
                    5 num ,
                    2 display
            UNION ALL
            SELECT    '1001' d_type ,
                    5 num ,
                    3 display
        ) dm
WHERE   dm.display = 3;
       
SELECT DISTINCT
        clt.size_id ,
        sz.sizeid sizename ,
        sz.showorder
INTO    #sizegroup
FROM    dbo.b_stock sk (NOLOCK) ,
        dbo.b_clothing clt (NOLOCK) ,
        dbo.b_size sz (NOLOCK) ,
        dbo.b_depot dpt (NOLOCK) ,
        #sty sty
WHERE   sk.clothing_id = clt.id
        AND clt.size_id = sz.id
        AND sk.depot_id = dpt.id
        AND clt.style_id = sty.id                              
        AND EXISTS(SELECT 1 FROM #getdpt getdpt WHERE getdpt.id = dpt.id)
ORDER BY sz.showorder;


SELECT  sk.depot_id ,
        sk.clothing_id ,
        sk.k_num num
INTO    #stocknums
FROM    dbo.b_stock sk (NOLOCK) ,
        dbo.b_clothing clt (NOLOCK) ,
        dbo.b_depot dpt (NOLOCK) ,
        #sty sty
WHERE   sk.clothing_id = clt.id
        AND sk.depot_id = dpt.id
        AND clt.style_id = sty.id
        AND EXISTS(SELECT 1 FROM #getdpt getdpt WHERE getdpt.id = dpt.id);
DECLARE @T2_Sql VARCHAR(MAX);

SET @T2_Sql = 'SELECT row_number()over(order by MAX(d.depotid),MAX(s.styleid),MAX(cl.colorid)) as xuhao,
                      MAX(d.depotid) depotid,
			          MAX(d.s_name) s_name,
			          MAX(s.styleid) styleid,
			          MAX(s.s_name) stylename,
			          MAX(cl.colorid) colorid,
			          MAX(cl.colorname) colorname,';
SELECT  @T2_Sql = @T2_Sql + 'MAX(case sz.sizename when ''' + grp.sizename
        + ''' then sk.num else null end) as '''
        + grp.sizename + ''','
FROM #sizegroup AS grp;

SELECT  @T2_Sql = SUBSTRING(@T2_Sql, 0, LEN(@T2_Sql));					
					
SELECT  @T2_Sql = @T2_Sql
        + ' into @@temptable
FROM #stocknums sk,dbo.b_clothing clt (NOLOCK),b_style s (NOLOCK),b_depot d (NOLOCK),b_color cl (NOLOCK),b_size sz (NOLOCK) 
WHERE sk.clothing_id = clt.id
AND clt.style_id = s.id
AND sk.depot_id = d.id
AND clt.color_id = cl.id
AND clt.size_id = sz.id
AND EXISTS(SELECT 1 FROM #getdpt getdpt WHERE getdpt.id = d.id)
GROUP BY sk.depot_id,clt.style_id,clt.color_id ORDER BY  MAX(d.depotid),MAX(s.styleid),MAX(cl.colorid)';
		
EXEC  (@T2_Sql);

");
            // Nothing is bound here because the batch declares every variable it uses.
            qs.Execute(new { });

            return qs.TableName;
        }
    }
}
