/*
 * Builds and runs T-SQL for a report of quantity and amount differences between source bills and
 * the difference bills linked to them, then reshapes the result by size. QueryMainReport gathers
 * detail rows into a session temp table from up to five bill sources, each switched on by a
 * boolean parameter. It then selects them with depot, style, colour and size names into a result
 * table whose name it returns. QueryColumn, QueryColumnSet and QueryColumnGet number the distinct
 * sizes of such a table by showorder. QueryColumnNumber reads the highest index from QueryColumn's
 * output, and QueryData_Pivot uses both tables and that count to spread quantities into one column
 * per size.
 */
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Cloud.Public.BusinessLogic;
using Cloud.Public;
using Cloud.Public.Entity;
 
namespace RENVAREX.DefineReport.DataAccess
{
    public class DASelRetDifReport
    {
        /// <summary>
        /// Assembles one SQL batch in the builder and executes it once at the end, so each enabled
        /// branch only appends an INSERT into #temp_cytable. With every filter flag off, the final
        /// SELECT still runs over the empty table. Every insert inner-joins #dpt and #sty, which
        /// this method does not create, so only rows whose setdepot_id and style_id appear there
        /// survive.
        /// </summary>
        public string QueryMainReport(DbReport db,CloudParamEntity param)
        {
            var sqlbuilder = new SqlBuilderEntity(db);
            sqlbuilder.AddPowerDepot(param);
            sqlbuilder.AddPowerStyle(param);

            var strCyFilter = "";
            // Begins without AND because it is placed straight after WHERE in the first three
            // inserts; the two return branches use their own AND-prefixed filters after WHERE 1 =
            // 1 instead. Both date bounds come from the parameters bound in Execute.
            var strBillFilter =@"
        a.get_sure > 0
    AND a.getsure_date BETWEEN @filter_begdate AND @filter_enddate
";

            // Turns the LEFT JOIN to the difference bill into a required match: a source bill with
            // no linked difference bill has c.cybill_id NULL, ISNULL makes it 0, and the row is
            // dropped.
            strCyFilter = " AND ISNULL(c.cybill_id, 0) != 0 ";
            // Drops any leftover #temp_cytable first so the CREATE does not fail when the batch
            // runs again on the same connection.
            sqlbuilder.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_cytable')<>0 DROP TABLE #temp_cytable;
CREATE TABLE #temp_cytable
(
    id VARCHAR(50) ,
    code VARCHAR(50) ,
    cycode VARCHAR(50) ,
    setdepot_id VARCHAR(50) ,
    depot_id VARCHAR(50) ,
    d_type VARCHAR(50) ,
    style_id VARCHAR(50) ,
    color_id VARCHAR(50) ,
    size_id VARCHAR(50) ,
    set_nums INT ,
    get_nums INT ,
    set_amts NUMERIC(18,6) ,
    ret_nums INT ,
    ret_amts NUMERIC(18,6) ,
    cynums INT ,
    cyamts NUMERIC(18,6)
)");


            if (param.Get("filter_sf").ToBool())
            {
                // Each detail line b of a confirmed bill is paired with the line d of the same
                // clothing_id on the linked difference bill. cynums is b minus d: 10 on b and 8 on
                // d give 2, and at price 5 cyamts is 50 - 40 = 10. With no matching d line, ISNULL
                // treats it as 0, so the whole 10 counts.
                sqlbuilder.Sql.AppendLine($@"
--收货
INSERT INTO #temp_cytable(id,code,cycode,setdepot_id,depot_id,d_type,style_id,color_id,size_id,set_nums,set_amts,ret_nums,ret_amts,cynums,cyamts)
SELECT a.id,a.code,c.code,a.setdepot_id,a.depot_id,'收货' AS d_type,e.style_id,e.color_id,e.size_id,
b.nums AS set_nums,(b.nums*b.s_price) AS set_amts,
d.nums AS ret_nums,(d.nums*d.s_price) AS ret_amts,
ISNULL(b.nums,0)-ISNULL(d.nums,0) AS cynums,
ISNULL(b.nums * b.s_price,0)-ISNULL(d.nums*d.s_price,0) AS cyamts
FROM dbo.u_sell a
INNER JOIN dbo.u_sellsub b ON a.id = b.code
LEFT OUTER JOIN dbo.u_outindentset c ON c.cybill_id = a.id
LEFT OUTER JOIN dbo.u_outindentsetsub d ON c.id = d.code AND b.clothing_id = d.clothing_id
INNER JOIN dbo.b_clothing e ON b.clothing_id = e.id
INNER JOIN #dpt t1 ON a.setdepot_id = t1.id
INNER JOIN #sty t2 ON e.style_id = t2.id
WHERE {strBillFilter} {strCyFilter};");
                // Same shape as the previous insert but reads u_selljh and u_selljhsub, with the
                // same date and difference-bill filters and the same d_type label.
                sqlbuilder.Sql.AppendLine($@"
--合并收货
INSERT INTO #temp_cytable(id,code,cycode,setdepot_id,depot_id,d_type,style_id,color_id,size_id,set_nums,set_amts,ret_nums,ret_amts,cynums,cyamts)
SELECT a.id,a.code,c.code,a.setdepot_id,a.depot_id,'收货' AS d_type,e.style_id,e.color_id,e.size_id,b.nums AS set_nums,(b.nums*b.s_price) AS set_amts,d.nums AS ret_nums,(d.nums*d.s_price) AS ret_amts,ISNULL(b.nums,0)-ISNULL(d.nums,0) AS cynums,ISNULL(b.nums * b.s_price,0)-ISNULL(d.nums*d.s_price,0) AS cyamts
FROM dbo.u_selljh a
INNER JOIN dbo.u_selljhsub b ON a.id = b.code
LEFT OUTER JOIN dbo.u_outindentset c ON c.cybill_id = a.id
LEFT OUTER JOIN dbo.u_outindentsetsub d ON c.id = d.code AND b.clothing_id = d.clothing_id
INNER JOIN dbo.b_clothing e ON b.clothing_id = e.id
INNER JOIN #dpt t1 ON a.setdepot_id = t1.id
INNER JOIN #sty t2 ON e.style_id = t2.id
WHERE {strBillFilter} {strCyFilter};");
            }

            if (param.Get("filter_cddb").ToBool())
            {
                // Here the difference bill is another u_move row pointing back through cybill_id,
                // so the table is self-joined as c and d.
                sqlbuilder.Sql.AppendLine($@"
--仓店调拨收货差异
INSERT INTO #temp_cytable(id,code,cycode,setdepot_id,depot_id,d_type,style_id,color_id,size_id,set_nums,set_amts,ret_nums,ret_amts,cynums,cyamts)
SELECT a.id,a.code,c.code,a.setdepot_id,a.depot_id,'仓店调拨收货' AS d_type,e.style_id,e.color_id,e.size_id,b.nums AS set_nums,(b.nums * b.s_price) AS set_amts,d.nums AS ret_nums,(d.nums*d.s_price) AS ret_amts,ISNULL(b.nums,0)-ISNULL(d.nums,0) AS cynums,ISNULL(b.nums*b.s_price,0)-ISNULL(d.nums*d.s_price,0) AS cyamts
FROM dbo.u_move a
INNER JOIN dbo.u_movesub b ON a.id = b.code
LEFT OUTER JOIN dbo.u_move c ON c.cybill_id = a.id
LEFT OUTER JOIN dbo.u_movesub d ON c.id = d.code AND b.clothing_id = d.clothing_id
INNER JOIN dbo.b_clothing e ON b.clothing_id = e.id
INNER JOIN #dpt t1 ON a.setdepot_id = t1.id
INNER JOIN #sty t2 ON e.style_id = t2.id
WHERE {strBillFilter} {strCyFilter};");
            }

            if (param.Get("filter_kqdb").ToBool())
            {
                // Same self-join pattern on u_msell; each branch writes its own d_type label, so
                // rows from different sources stay distinguishable after they are merged in the
                // temp table.
                sqlbuilder.Sql.AppendLine($@"
--跨区调拨收货差异
INSERT INTO #temp_cytable(id,code,cycode,setdepot_id,depot_id,d_type,style_id,color_id,size_id,set_nums,set_amts,ret_nums,ret_amts,cynums,cyamts)
SELECT a.id,a.code,c.code,a.setdepot_id,a.depot_id,'跨区调拨收货' AS d_type,e.style_id,e.color_id,e.size_id,b.nums AS set_nums,(b.nums*b.s_price) AS set_amts,d.nums AS ret_nums,(d.nums*d.s_price) AS ret_amts,ISNULL(b.nums,0)-ISNULL(d.nums,0) AS cynums,ISNULL(b.nums*b.s_price,0)-ISNULL(d.nums*d.s_price,0) AS cyamts
FROM dbo.u_msell a
INNER JOIN dbo.u_msellsub b ON a.id = b.code
LEFT OUTER JOIN dbo.u_msell c ON c.cybill_id = a.id
LEFT OUTER JOIN dbo.u_msellsub d ON c.id = d.code AND b.clothing_id = d.clothing_id
INNER JOIN dbo.b_clothing e ON b.clothing_id = e.id
INNER JOIN #dpt t1 ON a.setdepot_id = t1.id
INNER JOIN #sty t2 ON e.style_id = t2.id
WHERE {strBillFilter} {strCyFilter};");

            }

            if (param.Get("filter_thsf").ToBool())
            {
                // Return bills are filtered on sure and sure_date rather than get_sure and
                // getsure_date; the leading AND fits the WHERE 1 = 1 it follows. Linked u_sell
                // bills point back to the return through cybill_id.
                var strBillFilter1 = "AND a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate";
                sqlbuilder.Sql.AppendLine($@"
--退货收货差异
INSERT INTO #temp_cytable(id,code,cycode,setdepot_id,depot_id,d_type,style_id,color_id,size_id,set_nums,set_amts,ret_nums,ret_amts,cynums,cyamts)
SELECT a.id,a.code,c.code,a.setdepot_id,a.depot_id,'退货收货' AS d_type,e.style_id,e.color_id,e.size_id,b.nums AS set_nums,(b.nums*b.s_price) AS set_amts,d.nums AS ret_nums,(d.nums*d.s_price) AS ret_amts,ISNULL(b.nums,0)-ISNULL(d.nums,0) AS cynums,ISNULL(b.nums*b.s_price,0)-ISNULL(d.nums*d.s_price,0) AS cyamts
FROM dbo.u_outindent a
INNER JOIN dbo.u_outindentsub b ON a.id = b.code
LEFT OUTER JOIN dbo.u_sell c ON a.id = c.cybill_id
LEFT OUTER JOIN dbo.u_sellsub d ON c.id = d.code AND b.clothing_id = d.clothing_id
INNER JOIN dbo.b_clothing e ON b.clothing_id = e.id
INNER JOIN #dpt t1 ON a.setdepot_id = t1.id
INNER JOIN #sty t2 ON e.style_id = t2.id
WHERE 1 = 1 {strBillFilter1} {strCyFilter};");
            }

            if (param.Get("filter_thff").ToBool())
            {
                // This branch links the other way: the difference bill c is a u_outindent whose
                // cz_id names the bill a, and a row is kept only when such a link exists.
                // strCyFilter is not appended here; the cz_id test takes its place.
                var strBillFilter2 = "AND a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate";
                sqlbuilder.Sql.AppendLine($@"
--退货发货差异
INSERT INTO #temp_cytable(id,code,cycode,setdepot_id,depot_id,d_type,style_id,color_id,size_id,set_nums,set_amts,ret_nums,ret_amts,cynums,cyamts)
SELECT a.id,a.code,c.code,a.setdepot_id,a.depot_id,'退货发货' AS d_type,e.style_id,e.color_id,e.size_id,b.nums AS set_nums,(b.nums*b.s_price) AS set_amts,d.nums AS ret_nums,(d.nums*d.s_price) AS ret_amts,ISNULL(b.nums,0)-ISNULL(d.nums,0) AS cynums,ISNULL(b.nums*b.s_price,0)-ISNULL(d.nums*d.s_price,0) AS cyamts
FROM dbo.u_outindentset a
INNER JOIN dbo.u_outindentsetsub b ON a.id = b.code
LEFT OUTER JOIN dbo.u_outindent c ON a.id = c.cz_id
LEFT OUTER JOIN dbo.u_outindentsub d ON c.id = d.code AND b.clothing_id = d.clothing_id
INNER JOIN dbo.b_clothing e ON b.clothing_id = e.id
INNER JOIN #dpt t1 ON a.setdepot_id = t1.id
INNER JOIN #sty t2 ON e.style_id = t2.id
WHERE 1 = 1  AND ISNULL(c.cz_id, 0) != 0 {strBillFilter2};");
            }
            // Resolves ids to display codes and names with inner joins, so a row whose style,
            // depot, colour or size id has no master record is left out. xuhao numbers rows by
            // bill code, depots, style, colour and size showorder.
            sqlbuilder.Sql.AppendLine(@"
SELECT row_number() over(order by a.code,c.depotid,d.depotid,s.styleid,e.colorid,b.showorder,b.sizeid) as xuhao,
a.id,a.code,a.cycode,a.setdepot_id,
c.depotid as setdepotid,
c.s_name as setdepot_name,
a.depot_id,
d.depotid as depotid,
d.s_name as depot_name,
a.d_type,s.styleid,s.s_name as stylename, a.color_id,
e.colorid,e.colorname as color_name,
b.sizeid,b.sizename,b.showorder,a.set_nums,a.set_amts,a.ret_nums,a.ret_amts,a.cynums,a.cyamts
INTO @@temptable
FROM #temp_cytable a 
INNER JOIN b_style s on a.style_id=s.id
INNER JOIN b_depot c on a.setdepot_id=c.id
INNER JOIN b_depot d on a.depot_id=d.id
INNER JOIN b_color e on a.color_id=e.id
INNER JOIN dbo.b_size b ON a.size_id = b.id");
            // Binds @filter_begdate and @filter_enddate, which every date filter in the batch
            // uses.
            sqlbuilder.Execute(new
            {
                filter_begdate  = param.Get("filter_begdate").Value,
                filter_enddate = param.Get("filter_enddate").Value
            });
            return sqlbuilder.TableName;
        }

        /// <summary>
        /// Assigns each distinct size in temp1 a field name column1, column2 and so on in
        /// showorder; sizes with showorder 1, 2 and 3 become column1 to column3. temp1 needs
        /// size_id, sizeid and showorder, which QueryMainReport's final select provides, and its
        /// name is concatenated into the SQL text.
        /// </summary>
        public string QueryColumn(DbReport db, string temp1)
        {
            var sqlbuilder = new SqlBuilderEntity(db);
            sqlbuilder.AppendLine($@"
SELECT a.size_id,a.sizeid,'column'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
INTO @@temptable
FROM " + temp1 + @" a
GROUP BY a.size_id,a.sizeid,a.showorder
ORDER BY a.showorder");
            sqlbuilder.Execute(new  {});
            return sqlbuilder.TableName;
        }

        /// <summary>
        /// Same numbering as QueryColumn but with the set_col prefix, returned as rows instead of
        /// saved to a table; the names match the set_col columns QueryData_Pivot emits.
        /// </summary>
        public DbArray QueryColumnSet(DbReport db, string temp1)
        {
            var sql = new StringBuilder();
            sql.AppendLine(@"
SELECT a.size_id,a.sizeid,'set_col'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
FROM " + temp1 + @" a
GROUP BY a.size_id,a.sizeid,a.showorder
ORDER BY a.showorder");
            return db.Query(sql.ToString(), new  { });
        }

        /// <summary>
        /// Like QueryColumnSet with the get_col prefix, matching the get_col columns
        /// QueryData_Pivot fills from the difference quantities.
        /// </summary>
        public DbArray QueryColumnGet(DbReport db, string temp1)
        {
            var sql = new StringBuilder();
            sql.AppendLine(@"
SELECT a.size_id,a.sizeid,'get_col'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
FROM " + temp1 + @" a
GROUP BY a.size_id,a.sizeid,a.showorder
ORDER BY a.showorder");
            return db.Query(sql.ToString(), new { });
        }

        /// <summary>
        /// Strips the first six characters of col_field, the length of the column prefix, and casts
        /// the rest: 'column12' has length 8, so RIGHT keeps 2 characters, giving 12. Sorting
        /// descending and taking TOP 1 yields the largest index, which equals the number of sizes
        /// because ROW_NUMBER has no gaps.
        /// </summary>
        public int QueryColumnNumber(DbReport db, string temp2)
        {
            var sql = @"SELECT TOP 1 CAST(RIGHT(col_field,len(col_field)-6) AS INT) as number
FROM " + temp2 + @"
ORDER BY CAST(RIGHT(col_field,len(col_field)-6) AS INT) DESC";
            return db.QueryItem(sql,new  {}).GetInt32("number");
        }

        /// <summary>
        /// temp1 must have the detail columns of QueryMainReport's output, and temp2 the size_id to
        /// col_field mapping from QueryColumn; number is the highest column index. With number 3,
        /// str_col is column1,column2,column3 and the set list is SUM(ISNULL(a.column1,null)) as
        /// set_col1 and so on up to set_col3. With number below 2 the loops never run and only
        /// column1 is used.
        /// </summary>
        public string QueryData_Pivot(DbReport db, string temp1, string temp2, int number, CloudParamEntity p)
        {
            var sqlbuilder = new SqlBuilderEntity(db);

            var str_col = "column1";
            for (var i = 2; i <= number; i++)
            {
                str_col = str_col + ",column" + i;
            }
            
            var str_set_col = "SUM(ISNULL(a.column1,null)) as set_col1";
            for (var i = 2; i <= number; i++)
            {
                str_set_col = str_set_col + ",SUM(ISNULL(a.column" + i + ",null)) as set_col" + i;
            }

            var str_get_col = "SUM(ISNULL(b.column1,null)) as get_col1";
            for (var i = 2; i <= number; i++)
            {
                str_get_col = str_get_col + ",SUM(ISNULL(b.column" + i + ",null)) as get_col" + i;
            }

            var str_set_col_names = "set_col1";
            for (var i = 2; i <= number; i++)
            {
                str_set_col_names = str_set_col_names + ",set_col" + i;
            }


            var str_get_col_names = "get_col1";
            for (var i = 2; i <= number; i++)
            {
                str_get_col_names = str_get_col_names + ",get_col" + i;
            }
            

            // The first pivot spreads set_nums into one column per size. The second spreads cynums
            // the same way, so the get_col columns hold per-size differences and get_total and
            // get_amts hold cynums and cyamts. Because size_id and the totals stay in the pivot
            // input, each pivot row still covers one size. The last CTE joins the two pivots row
            // for row and groups by bill, style and colour, summing into one row per bill and
            // colour.
            sqlbuilder.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
    SELECT a.id,a.code,a.cycode,a.setdepot_id,a.depot_id,a.d_type,a.style_id,a.color_id,a.size_id,a.set_nums,a.set_nums AS set_total,a.set_amts AS set_amts,a.ret_nums,a.ret_amts,a.cynums,a.cyamts,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
)
SELECT *
INTO #temp_pivot1
FROM sub a
PIVOT(SUM(set_nums) FOR col_field IN("+ str_col + @")) AS t1;

IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;
WITH sub AS
(
    SELECT a.id,a.code,a.cycode,a.setdepot_id,a.depot_id,a.d_type,a.style_id,a.color_id,a.size_id,a.cynums AS get_nums,a.cynums AS get_total,a.cyamts AS get_amts,a.ret_nums,a.ret_amts,a.cynums,a.cyamts,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
)
SELECT *
INTO #temp_pivot2
FROM sub a
PIVOT(SUM(get_nums) FOR col_field IN(" + str_col + @")) AS t1;

WITH sub AS
(
	SELECT a.id,a.code,a.cycode,a.setdepot_id,a.depot_id,a.d_type,a.style_id,a.color_id," + str_set_col + "," + str_get_col + @",sum(a.set_total) as set_total,sum(a.set_amts) as set_amts,SUM(b.get_total) AS get_total,SUM(b.get_amts) AS get_amts,SUM(a.ret_nums) AS ret_nums,SUM(a.ret_amts) AS ret_amts,SUM(a.cynums) AS cynums,SUM(a.cyamts) AS cyamts
	FROM #temp_pivot1 a
	INNER JOIN #temp_pivot2 b ON a.id=b.id AND b.style_id = a.style_id AND b.color_id = a.color_id AND b.size_id = a.size_id
	GROUP BY a.id,a.code,a.cycode,a.setdepot_id,a.depot_id,a.d_type,a.style_id,a.color_id
)
select row_number() over(order by b.depotid,c.depotid,d.styleid,e.colorid) as xuhao,
a.id,a.code,a.cycode,b.depotid AS setdepotid,b.s_name AS setdepot_name,c.depotid,c.s_name AS depot_name,a.d_type,d.styleid,d.s_name AS style_name,e.colorid,e.colorname AS color_name," + str_set_col_names + "," + str_get_col_names + @",set_total,set_amts,get_total,get_amts,ret_nums,ret_amts,cynums,cyamts
INTO @@temptable
from sub a 
inner join dbo.b_depot b on a.setdepot_id=b.id
inner join dbo.b_depot c on a.depot_id=c.id
inner join dbo.b_style d on a.style_id=d.id
inner join dbo.b_color e on a.color_id=e.id
order by b.depotid,c.depotid,d.styleid,e.colorid");
            sqlbuilder.Execute(new { }); 
            return sqlbuilder.TableName;
        }
    }
}
