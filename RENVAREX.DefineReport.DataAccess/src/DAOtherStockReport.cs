/*
 * Builds a stock-by-size matrix in stages that pass temp tables by name. QueryMainReport gathers
 * nonzero stock per depot, style, color and size under the permission filters. QueryColumn gives
 * each size found there a column name column1, column2, ... in size display order.
 * QueryColumnNumber reads how many such columns exist. QueryData_Pivot or QueryData_PivotByNums
 * then pivots the stock on those names into one row per depot, style and color. Their number
 * argument must come from the same column table, since the pivot names columns 1 to number.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DAOtherStockReport
    {
        /// <summary>
        /// Stock rows come from b_stock joined to clothing and size and inner-joined to #getdpt and
        /// #sty, so only rows for depots and styles listed there remain; sizeid and showorder are
        /// kept for the column step.
        /// </summary>
        public string QueryMainReport(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            sb.AddPowerGetdpt(p);//数据权限
            sb.AddPowerStyle(p);

            string begdate = p.Get("filter_begdate").Value;
            string enddate = p.Get("filter_enddate").Value;

            sb.AppendLine(@"SELECT a.depot_id,b.style_id,b.color_id,b.size_id,c.sizeid,c.showorder,CASE ISNULL(a.k_num,0) WHEN 0 THEN NULL ELSE a.k_num END AS nums
INTO @@temptable
FROM dbo.b_stock a (NOLOCK)
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id = b.id
INNER JOIN dbo.b_size c (NOLOCK) ON c.id=b.size_id
INNER JOIN #getdpt d ON a.depot_id = d.id
INNER JOIN #sty e ON b.style_id = e.id
WHERE ISNULL(a.k_num,0) !=0");

            // When business_condition equals this value, sizes with stock of 5 or less are dropped
            // as well.
            if (p.Get("business_condition").Value == "模糊查询")
            {
                sb.AppendLine("AND ISNULL(a.k_num,0) > 5 --库存小于5，隐藏尺码");
            }         
            sb.Execute(new { });

            return sb.TableName;
        }

        /// <summary>
        /// temp1 is the table from QueryMainReport. GROUP BY gives one row per size and ROW_NUMBER
        /// runs after grouping, so sizes with showorder 1, 3 and 7 become column1, column2 and
        /// column3.
        /// </summary>
        public string QueryColumn (DbReport db, string temp1, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AppendLine(@"
SELECT a.size_id,a.sizeid,'column'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
INTO @@temptable
FROM " + temp1 + @" a
INNER JOIN dbo.b_style b ON a.style_id=b.id
WHERE 1=1");

            // Repeats the business_condition rule on nums so a size becomes a column only if it
            // has rows kept by that rule.
            if (p.Get("business_condition").Value == "模糊查询")
            {
                sb.AppendLine("AND a.nums > 5 --库存小于5，隐藏尺码");
            }

            // An empty filter_dtype skips the style-code filter; the parameter is passed to
            // Execute either way.
            if (p.Get("filter_dtype").Value != "")
            {
                sb.AppendLine("AND b.styleid=@filter_dtype");
            }

            sb.AppendLine(@"GROUP BY a.size_id,a.sizeid,a.showorder
ORDER BY a.showorder");

            sb.Execute(new { filter_dtype = p.Get("filter_dtype").Value });

            return sb.TableName;
        }

        /// <summary>
        /// RIGHT(col_field, len-6) strips the six-letter prefix, so column12 gives 12; sorting on
        /// the cast integer rather than the text keeps column9 from outranking column12, and the
        /// top value is the column count.
        /// </summary>
        public int QueryColumnNumber (DbReport db, string temp2)
        {
            string sql = @"SELECT TOP 1 CAST(RIGHT(col_field,len(col_field)-6) AS INT) as number
FROM " + temp2 + @"
ORDER BY CAST(RIGHT(col_field,len(col_field)-6) AS INT) DESC";

            return db.QueryItem(sql, new { }).GetInt32("number");
        }

        public DbArray QueryColumnData (DbReport db ,string temp2)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("select * from "+ temp2+"");

            return db.Query(sb.ToString(), new { });
        }

        /// <summary>
        /// With number 3 the pivot list is column1,column2,column3; with number below 2 the loops
        /// add nothing and only column1 is used.
        /// </summary>
        public string QueryData_Pivot (DbReport db ,string temp1,string temp2,int number,CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            //行转列  
            String pivotColumns = "column1";
            for (int i = 2; i <= number; i++)
            {
                pivotColumns += ",column" + (i);
            }

            string sumColumns = "SUM(ISNULL(column1,null)) as column1";

            for (int i = 2; i <= number; i++)
            {
                sumColumns += ",SUM(ISNULL(column" + i + ",null)) as column" + i;
            }

            // Each column reads 多 at 20 or more, 少 from 5 to 19 and empty below 5, with a missing
            // size counted as 0; for example 25, 12 and 3 give 多, 少 and empty.
            string outputColumns = "(CASE WHEN ISNULL(a.column1,0) >= @duo THEN '多' WHEN ISNULL(a.column1,0) < @duo AND ISNULL(a.column1,0) >= @shao THEN '少' WHEN ISNULL(a.column1,0) < @wu THEN '' END) AS column1";

            for (int i = 2; i <= number; i++)
            {
                outputColumns += ",(CASE WHEN ISNULL(a.column" + i + ",0) >= @duo THEN '多' WHEN ISNULL(a.column" + i + ",0) < @duo AND ISNULL(a.column" + i + ",0) >= @shao THEN '少' WHEN ISNULL(a.column" + i + ",0) < @wu THEN '' END) AS column" + i;
            }

            // #temp_pivot1 is dropped first so a later run on the same connection can recreate it.
            // PIVOT groups on every other column of sub, including size_id, so each pivoted row
            // has one filled size column.
            sb.AppendLine(@"
DECLARE @duo INT,@shao INT,@wu INT;
SET @duo = 20;     --当库存大于20表示多
SET @shao = 5;     --当库存小于20大于5表示少
SET @wu = 5;       --当库存小于5表示无

IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,a.sizeid,a.nums,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
)
SELECT *
INTO #temp_pivot1
FROM sub a
PIVOT(SUM(nums) FOR col_field IN(" + pivotColumns + ")) AS t1;");

            // Summing by depot, style and color merges the one-size rows into one row per color;
            // xuhao numbers rows by depot code, style code, color code and color showorder.
            sb.AppendLine(@"WITH sub AS
(
SELECT a.depot_id,a.style_id,a.color_id," + sumColumns + @"
FROM #temp_pivot1 a
GROUP BY a.depot_id,a.style_id,a.color_id
)
select row_number() over(order by b.depotid,c.styleid,d.colorid,d.showorder) as xuhao,b.depotid,b.s_name as depot_name,c.styleid,c.s_name as style_name,d.colorid,d.colorname as color_name," + outputColumns + @"
INTO @@temptable
from sub a
inner join dbo.b_depot b (NOLOCK) on a.depot_id=b.id
inner join dbo.b_style c (NOLOCK) on a.style_id=c.id
inner join dbo.b_color d (NOLOCK) on a.color_id=d.id");

            if (p.Get("filter_dtype").Value != "")
            {
                sb.AppendLine("where c.styleid=@filter_dtype");
            }

            sb.AppendLine("order by b.depotid,c.styleid,d.colorid,d.showorder");

            sb.Execute(new { filter_dtype = p.Get("filter_dtype").Value });

            return sb.TableName;
        }

        /// <summary>
        /// Same pivot as QueryData_Pivot, but each output column holds the summed quantity itself
        /// instead of a stock-level label, so no threshold variables are declared.
        /// </summary>
        public string QueryData_PivotByNums(DbReport db, string temp1, string temp2, int number,CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            //行转列  
            String pivotColumns = "column1";
            for (int i = 2; i <= number; i++)
            {
                pivotColumns += ",column" + (i);
            }

            string sumColumns = "SUM(ISNULL(column1,null)) as column1";

            for (int i = 2; i <= number; i++)
            {
                sumColumns += ",SUM(ISNULL(column" + i + ",null)) as column" + i;
            }

            string outputColumns = "ISNULL(a.column1,null) AS column1";

            for (int i = 2; i <= number; i++)
            {
                outputColumns += ",ISNULL(a.column" + i + ",null) AS column" + i;
            }

            sb.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,a.sizeid,a.nums,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
)
SELECT *
INTO #temp_pivot1
FROM sub a
PIVOT(SUM(nums) FOR col_field IN(" + pivotColumns + ")) AS t1;");

            sb.AppendLine(@"WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id," + sumColumns + @"
    FROM #temp_pivot1 a
    GROUP BY a.depot_id,a.style_id,a.color_id
)
select row_number() over(order by b.depotid,c.styleid,d.colorid,d.showorder) as xuhao,b.depotid,b.s_name as depot_name,c.styleid,c.s_name as style_name,d.colorid,d.colorname as color_name," + outputColumns + @"
INTO @@temptable
from sub a
inner join dbo.b_depot b (NOLOCK) on a.depot_id=b.id
inner join dbo.b_style c (NOLOCK) on a.style_id=c.id
inner join dbo.b_color d (NOLOCK) on a.color_id=d.id");

            if (p.Get("filter_dtype").Value != "")
            {
                sb.AppendLine("where c.styleid=@filter_dtype");
            }

            sb.AppendLine("order by b.depotid,c.styleid,d.colorid,d.showorder");

            sb.Execute(new { filter_dtype = p.Get("filter_dtype").Value });

            return sb.TableName;
        }
    }

}
