/*
 * Builds a store-by-store stock and sales report in SQL Server temp tables and returns its rows.
 * QueryData_Rises_Main merges stock from b_stock with sales from u_retail that have sure > 0
 * inside the date range, per store and style, or per store, style and colour when filter_count is
 * not 按款式汇总, into a table whose name it returns. QueryData_Column gives each store with data a
 * number as size1, size2 and so on in a second table, and QueryData_ColumnNumber reads the highest
 * number from it. GetTable then pivots both tables so each store becomes one stock column and one
 * sales column. filter_count must be the same across these calls, because only the non-style table
 * carries color_id; QueryDpt, QueryStockSale and QueryData_ColumnField return store and key lists
 * from the same sources.
 */
using System.Data;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 存储过程名:WhidSale
	/// 备注:库存销售分析-库存销售分析
    /// </summary>
    public class DAStockSaleWhil : BaseBusiness
    {

        /// <summary>
        /// 获取数据
        /// </summary>
        public DataTable GetTable(DbBase db, CloudParamEntity p, DbArray Ddpsty, string rowTable, string columnTable, int number)
        {
            // Builds one batch that pivots per-store stock and sales into numbered columns; number
            // must equal the highest sizeN in columnTable, or stores past it drop out and missing
            // columns fail.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // AddPowerDepot and AddPowerStyle are added before any SQL here, as in the other
            // methods; the pivot below reads only rowTable and columnTable and never joins #dpt or
            // #sty.
            builder.AddPowerDepot(p);
            builder.AddPowerStyle(p);
            // In style mode the pivot keys on style_id alone; the else branch carries color_id
            // through every select, grouping and join.
            if (p.Get("filter_count").Value == "按款式汇总")
            {
                // The CASE maps a blank depot_id to the same placeholder QueryData_Column wrote
                // into columnTable, so rows with no store still find their sizegroup.
                builder.AppendLine("IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;\r\nWITH sub AS\r\n(\r\n\tSELECT a.depot_id,a.style_id,a.k_num,b.sizegroup\r\n\tFROM " + rowTable + " a\r\n\tINNER JOIN " + columnTable + " b ON b.depot_id = CASE when ISNULL(a.depot_id,'')='' then '未知店铺' else a.depot_id end\r\n)\r\nSELECT depot_id,style_id");
                // Each sizeN column that the PIVOT creates is renamed stockN; with number 3 this
                // appends ,size1 AS stock1 through ,size3 AS stock3.
                for (int i = 1; i <= number; i++)
                {
                    builder.AppendLine(",size" + i + " AS stock" + i);
                }
                // PIVOT groups by the columns of sub it does not consume, depot_id and style_id.
                // Each row therefore holds one store's quantity in the single sizeN its store maps
                // to, with NULL in the others: store A as size1 holding 5 of style S gives (A, S,
                // 5, NULL, NULL).
                builder.AppendLine("\r\nINTO #temp_pivot1\r\nFROM sub a\r\nPIVOT(SUM(k_num) FOR sizegroup IN (");
                for (int i = 1; i <= number; i++)
                {
                    // The first name has no leading comma, so the IN list reads (size1,size2,...).
                    if (i == 1)
                    {
                        builder.AppendLine("size" + i);
                    }
                    else
                    {
                        builder.AppendLine(",size" + i);
                    }
                }
                builder.AppendLine(")) AS t1;");

                //销售数量按尺码
                builder.AppendLine("IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;\r\nWITH sub AS\r\n(\r\n\tSELECT a.depot_id,a.style_id,a.sale_nums,b.sizegroup\r\n\tFROM " + rowTable + " a\r\n\tINNER JOIN " + columnTable + " b ON b.depot_id = CASE when ISNULL(a.depot_id,'')='' then '未知店铺' else a.depot_id end)\r\nSELECT depot_id,style_id");
                for (int i = 1; i <= number; i++)
                {
                    builder.AppendLine(",size" + i + " AS retail" + i);
                }
                builder.AppendLine("\r\nINTO #temp_pivot2\r\nFROM sub a\r\nPIVOT(SUM(sale_nums) FOR sizegroup IN (");
                for (int i = 1; i <= number; i++)
                {
                    if (i == 1)
                    {
                        builder.AppendLine("size" + i);
                    }
                    else
                    {
                        builder.AppendLine(",size" + i);
                    }
                }
                builder.AppendLine(")) AS t1;");
                // stock_total adds the N columns of each row, reading NULL as 0, then sums per
                // style. If store A has 5 in stock1 and store B has 3 in stock2 for style S, then
                // stock_total is 8, stock1 is 5 and stock2 is 3.
                builder.AppendLine("\r\nif object_id('tempdb.dbo.#temp_main')<>0 drop table #temp_main;\r\nwith sub as \r\n(\r\n\tselect style_id,sum(isnull(stock1,0)");
                // Starts at 2 because stock1 already opened the sum above.
                for (int i = 2; i <= number; i++)
                {
                    builder.AppendLine("+ isnull(stock" + i + ", 0)");
                }
                builder.AppendLine(") AS stock_total");
                for (int i = 1; i <= number; i++)
                {
                    builder.AppendLine(",sum(isnull(stock" + i + ",0)) as stock" + i);
                }
                // sub2 repeats the same totals over the retailN columns of #temp_pivot2.
                builder.AppendLine("from #temp_pivot1 group by style_id\r\n),sub2 as \r\n(\r\n\tselect style_id,sum(isnull(retail1,0)");
                for (int i = 2; i <= number; i++)
                {
                    builder.AppendLine("+ isnull(retail" + i + ", 0)");
                }
                builder.AppendLine(") AS retail_total");
                for (int i = 1; i <= number; i++)
                {
                    builder.AppendLine(",sum(isnull(retail" + i + ",0)) as retail" + i);
                }

                // An inner join on style keeps only styles present in both pivots; both come from
                // the same rowTable rows, so each style appears in both.
                builder.AppendLine("from #temp_pivot2 group by style_id\r\n)\r\nselect a.style_id,sum(retail_total) as retail_total,sum(stock_total) as stock_total");
                // sub and sub2 already hold one row per style, so the outer SUM and GROUP BY leave
                // their values unchanged.
                for (int i = 1; i <= number; i++)
                {
                    builder.AppendLine(",sum(a.stock" + i + ") AS stock" + i + ",sum(b.retail" + i + ") AS retail" + i );
                }

                //汇总
                builder.AppendLine("INTO #temp_main\r\nfrom sub a\r\ninner join sub2 b on a.style_id=b.style_id\r\ngroup by a.style_id");
                // Rows are numbered by b_style's styleid, totals of 0 come back as NULL, and
                // states is 1 when image_url is set and 0 otherwise.
                builder.AppendLine(@"
select row_number()over(order by b.styleid)xuhao,
case when a.retail_total=0 then null else retail_total end retail_total ,
case when a.stock_total=0 then null else stock_total end stock_total ,
case when image_url is not null then 1 else 0 end states ,image_url img_url,b.styleid
");
                for (int i = 1; i <= number; i++)
                {
                    // The per-store cells follow the same rule: 0 or NULL becomes NULL.
                    builder.AppendLine(",case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end AS stock" + i + ",case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end AS retail" + i);
                }
                // The left joins keep a style whose b_style or supplier row is missing; such rows
                // carry NULL codes, prices and supplier name.
                builder.AppendLine(@" ,b.helpid,b.st_dl,b.j_cost,b.x_price,c.s_name suppliername,b.st_sup_stycode
            from #temp_main a left join b_style b on a.style_id=b.id
            left join b_supplier c on b.supplier_id=c.id
             ");
            }
            else
            {
                // Colour mode runs the same steps as the style branch, with color_id carried
                // through both pivots and every grouping.
                builder.AppendLine("IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;\r\nWITH sub AS\r\n(\r\n\tSELECT a.depot_id,a.style_id,a.color_id,a.k_num,b.sizegroup\r\n\tFROM " + rowTable + " a\r\n\tINNER JOIN " + columnTable + " b ON b.depot_id = CASE when ISNULL(a.depot_id,'')='' then '未知店铺' else a.depot_id end\r\n)\r\nSELECT depot_id,style_id,color_id");
                for (int i = 1; i <= number; i++)
                {
                    builder.AppendLine(",size" + i + " AS stock" + i);
                }
                builder.AppendLine("\r\nINTO #temp_pivot1\r\nFROM sub a\r\nPIVOT(SUM(k_num) FOR sizegroup IN (");
                for (int i = 1; i <= number; i++)
                {
                    if (i == 1)
                    {
                        builder.AppendLine("size" + i);
                    }
                    else
                    {
                        builder.AppendLine(",size" + i);
                    }
                }
                builder.AppendLine(")) AS t1;");

                //销售数量按尺码
                builder.AppendLine("IF OBJECT_ID('tempdb..#temp_pivot2') <> 0 DROP TABLE #temp_pivot2;\r\nWITH sub AS\r\n(\r\n\tSELECT a.depot_id,a.style_id,color_id,a.sale_nums,b.sizegroup\r\n\tFROM " + rowTable + " a\r\n\tINNER JOIN " + columnTable + " b ON b.depot_id = CASE when ISNULL(a.depot_id,'')='' then '未知店铺' else a.depot_id end)\r\nSELECT depot_id,style_id,color_id");
                for (int i = 1; i <= number; i++)
                {
                    builder.AppendLine(",size" + i + " AS retail" + i);
                }
                builder.AppendLine("\r\nINTO #temp_pivot2\r\nFROM sub a\r\nPIVOT(SUM(sale_nums) FOR sizegroup IN (");
                for (int i = 1; i <= number; i++)
                {
                    if (i == 1)
                    {
                        builder.AppendLine("size" + i);
                    }
                    else
                    {
                        builder.AppendLine(",size" + i);
                    }
                }
                builder.AppendLine(")) AS t1;");


                builder.AppendLine("\r\nif object_id('tempdb.dbo.#temp_main')<>0 drop table #temp_main;\r\nwith sub as \r\n(\r\n\tselect style_id,color_id,sum(isnull(stock1,0)");
                for (int i = 2; i <= number; i++)
                {
                    builder.AppendLine("+ isnull(stock" + i + ", 0)");
                }
                builder.AppendLine(") AS stock_total");
                for (int i = 1; i <= number; i++)
                {
                    builder.AppendLine(",sum(isnull(stock" + i + ",0)) as stock" + i);
                }
                builder.AppendLine("from #temp_pivot1 group by style_id,color_id\r\n),sub2 as \r\n(\r\n\tselect style_id,color_id,sum(isnull(retail1,0)");
                for (int i = 2; i <= number; i++)
                {
                    builder.AppendLine("+ isnull(retail" + i + ", 0)");
                }
                builder.AppendLine(") AS retail_total");
                for (int i = 1; i <= number; i++)
                {
                    builder.AppendLine(",sum(isnull(retail" + i + ",0)) as retail" + i);
                }

                // The totals are grouped by style and colour, so each pair appears once in
                // #temp_main.
                builder.AppendLine("from #temp_pivot2 group by style_id,color_id\r\n)\r\nselect a.style_id,a.color_id,sum(retail_total) as retail_total,sum(stock_total) as stock_total");
                for (int i = 1; i <= number; i++)
                {
                    builder.AppendLine(",sum(a.stock" + i + ") AS stock" + i + ",sum(b.retail" + i + ") AS retail" + i);
                }

                //汇总
                builder.AppendLine("INTO #temp_main\r\nfrom sub a\r\ninner join sub2 b on a.style_id=b.style_id and a.color_id=b.color_id\r\ngroup by a.style_id,a.color_id");
                // Rows are numbered by style code, then colour code; b_color supplies colorid and
                // colorname.
                builder.AppendLine(@"
select row_number()over(order by b.styleid,cl.colorid)xuhao,
case when a.retail_total=0 then null else retail_total end retail_total ,
case when a.stock_total=0 then null else stock_total end stock_total ,
case when image_url is not null then 1 else 0 end states ,image_url img_url,b.styleid
");
                for (int i = 1; i <= number; i++)
                {
                    builder.AppendLine(",case when isnull(a.stock" + i + ",0)=0 then null else a.stock" + i + " end AS stock" + i + ",case when isnull(a.retail" + i + ",0)=0 then null else a.retail" + i + " end AS retail" + i);
                }
                builder.AppendLine(@" ,b.helpid,b.st_dl,b.j_cost,b.x_price,c.s_name suppliername,b.st_sup_stycode,cl.colorid,cl.colorname
            from #temp_main a left join b_style b on a.style_id=b.id 
            left join b_color cl on a.color_id=cl.id 
            left join b_supplier c on b.supplier_id=c.id
             ");
            }
            // The dates are passed in case the added permission SQL uses them; the pivot SQL
            // itself only reads rowTable and columnTable.
            return builder.QueryTable(new
            {
                Begdate = p.Get("filter_begdate").Value,
                Enddate = p.Get("filter_enddate").Value
            });
        }

        /// <summary>
        /// 店铺尺码段信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public DbArray QuerySizeGroup(DbBase db, string table, CloudParamEntity p)
        {
            StringBuilder sql = new StringBuilder();
            // table is placed into the SQL as text, so it must be a table name built by this
            // class, not user input.
            sql.AppendLine("SELECT * FROM " + table);
            // Returns the table's rows as they stand; for a table from QueryData_Column these are
            // area_order, depot_id and sizegroup.
            return db.Query(sql.ToString(), new { });
        }

        /// <summary>
        /// 逐一区域店铺查询
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray QueryDpt(DbBase db, CloudParamEntity p)
        {
            // Returns one row per store that has stock or confirmed sales in the date range; rows
            // for a store seen in both are merged into one.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AddPowerDepot(p);
            builder.AddPowerStyle(p);
            // depotid is the largest store-code-plus-style-code string within each store, not the
            // bare store code. Stock rows are not filtered by date; sales count only receipts with
            // sure > 0 and sure_date inside the range.
            builder.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#stock')<>0 DROP TABLE #stock;
select   MAX(c.depotid+b.styleid)depotid,MAX(c.s_name)depotname,depot_id into #stock from b_stock a
left join b_clothing b on a.clothing_id=b.id
left join b_depot c on a.depot_id=c.id
inner join #dpt dpt on a.depot_id=dpt.id
inner join #sty sty on b.style_id=sty.id
group by depot_id

IF OBJECT_ID('tempdb.dbo.#sale')<>0 DROP TABLE #sale;
select  MAX(c.depotid+b.styleid)depotid,MAX(c.s_name)depotname,depot_id into #sale from u_retail a
left join u_retailsub sub on a.id=sub.code
left join b_clothing b on sub.clothing_id=b.id
left join b_depot c on a.depot_id=c.id
inner join #dpt dpt on a.depot_id=dpt.id
inner join #sty sty on b.style_id=sty.id
WHERE a.sure > 0 AND a.sure_date BETWEEN @Begdate AND @Enddate
group by depot_id

select MAX(depotid)depotid,MAX(depotname)depotname from (
select * from #stock 
union all
select * from #sale) t
group by depot_id

");
            // Begdate and Enddate feed the BETWEEN on sure_date, which includes both ends.
            return builder.Query(new
            {
                Begdate = p.Get("filter_begdate").Value,
                Enddate = p.Get("filter_enddate").Value
            });
        }

        /// <summary>
        /// 暂时获取有数据尺码
        /// </summary>
        public DbArray QueryStockSale(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AddPowerDepot(p);
            builder.AddPowerStyle(p);
            if (p.Get("filter_count").Value == "按款式汇总")
            {
                // Each group covers one store and one style, so depotid and depotname are the same
                // in #stock and #sale for a pair found in both. UNION drops duplicate rows and
                // returns that pair once.
                builder.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#stock')<>0 DROP TABLE #stock;
select  MAX(c.depotid+b.styleid)depotid,depot_id,b.style_id,MAX(c.s_name)depotname into #stock from b_stock a
left join b_clothing b on a.clothing_id=b.id
left join b_depot c on a.depot_id=c.id
inner join #dpt dpt on a.depot_id=dpt.id
inner join #sty sty on b.style_id=sty.id
group by depot_id,b.style_id

IF OBJECT_ID('tempdb.dbo.#sale')<>0 DROP TABLE #sale;
select  MAX(c.depotid+b.styleid)depotid,depot_id,b.style_id,MAX(c.s_name)depotname into #sale from u_retail a
left join u_retailsub sub on a.id=sub.code
left join b_clothing b on sub.clothing_id=b.id
left join b_depot c on a.depot_id=c.id
inner join #dpt dpt on a.depot_id=dpt.id
inner join #sty sty on b.style_id=sty.id
WHERE a.sure > 0 AND a.sure_date BETWEEN @Begdate AND @Enddate
group by depot_id,b.style_id

select * from #stock 
union 
select * from #sale

");
            }
            else
            {
                // Colour mode also groups by colour; the same UNION merge then applies per store,
                // style and colour.
                builder.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#stock')<>0 DROP TABLE #stock;
select  MAX(c.depotid+b.styleid)depotid,depot_id,b.style_id,b.color_id,MAX(c.s_name)depotname into #stock from b_stock a
left join b_clothing b on a.clothing_id=b.id
left join b_depot c on a.depot_id=c.id
inner join #dpt dpt on a.depot_id=dpt.id
inner join #sty sty on b.style_id=sty.id
group by depot_id,b.style_id,b.color_id

IF OBJECT_ID('tempdb.dbo.#sale')<>0 DROP TABLE #sale;
select  MAX(c.depotid+b.styleid)depotid,depot_id,b.style_id,b.color_id,MAX(c.s_name)depotname into #sale from u_retail a
left join u_retailsub sub on a.id=sub.code
left join b_clothing b on sub.clothing_id=b.id
left join b_depot c on a.depot_id=c.id
inner join #dpt dpt on a.depot_id=dpt.id
inner join #sty sty on b.style_id=sty.id
WHERE a.sure > 0 AND a.sure_date BETWEEN @Begdate AND @Enddate
group by depot_id,b.style_id,b.color_id

select * from #stock 
union 
select * from #sale

");
            }
            return builder.Query(new
            {
                Begdate = p.Get("filter_begdate").Value,
                Enddate = p.Get("filter_enddate").Value
            });
        }

        public string QueryData_Rises_Main(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AddPowerDepot(p);
            builder.AddPowerStyle(p);
            if (p.Get("filter_count").Value == "按款式汇总")
            {
                // Stock and sales are gathered separately, then stacked with UNION ALL, each side
                // putting 0 in the other's quantity, and summed per key. A pair found in only one
                // source still appears: 10 in stock and no sales gives k_num 10 and sale_nums 0.
                builder.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#stock')<>0 DROP TABLE #stock;
select  depot_id,b.style_id,Sum(k_num)k_num into #stock from b_stock a
left join b_clothing b on a.clothing_id=b.id
left join b_depot c on a.depot_id=c.id
inner join #dpt dpt on a.depot_id=dpt.id
inner join #sty sty on b.style_id=sty.id
group by depot_id,b.style_id

IF OBJECT_ID('tempdb.dbo.#sale')<>0 DROP TABLE #sale;
select depot_id,b.style_id,SUM(sub.nums) sale_nums into #sale from u_retail a
left join u_retailsub sub on a.id=sub.code
left join b_clothing b on sub.clothing_id=b.id
left join b_depot c on a.depot_id=c.id
inner join #dpt dpt on a.depot_id=dpt.id
inner join #sty sty on b.style_id=sty.id
WHERE a.sure > 0 AND a.sure_date BETWEEN @Begdate AND @Enddate
group by depot_id, b.style_id


select depot_id, style_id, sum(k_num)k_num, sum(sale_nums) sale_nums  
INTO @@temptable from(
select depot_id, style_id, k_num, 0 as sale_nums  from #stock 
union all
select depot_id, style_id, 0 as k_num, sale_nums from #sale)
a
group by depot_id, style_id
");
            }
            else
            {
                builder.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#stock')<>0 DROP TABLE #stock;
select  depot_id,b.style_id,b.color_id,Sum(k_num)k_num into #stock from b_stock a
left join b_clothing b on a.clothing_id=b.id
left join b_depot c on a.depot_id=c.id
inner join #dpt dpt on a.depot_id=dpt.id
inner join #sty sty on b.style_id=sty.id
group by depot_id,b.style_id,b.color_id

IF OBJECT_ID('tempdb.dbo.#sale')<>0 DROP TABLE #sale;
select depot_id,b.style_id,b.color_id,SUM(sub.nums) sale_nums into #sale from u_retail a
left join u_retailsub sub on a.id=sub.code
left join b_clothing b on sub.clothing_id=b.id
left join b_depot c on a.depot_id=c.id
inner join #dpt dpt on a.depot_id=dpt.id
inner join #sty sty on b.style_id=sty.id
WHERE a.sure > 0 AND a.sure_date BETWEEN @Begdate AND @Enddate
group by depot_id, b.style_id,b.color_id


select depot_id, style_id,color_id ,sum(k_num)k_num, sum(sale_nums) sale_nums  
INTO @@temptable from(
select depot_id, style_id,color_id, k_num, 0 as sale_nums  from #stock 
union all
select depot_id, style_id,color_id, 0 as k_num, sale_nums from #sale)
a
group by depot_id, style_id,color_id
");
            }
            builder.Execute(new
            {
                Begdate = p.Get("filter_begdate").Value,
                Enddate = p.Get("filter_enddate").Value
            });
            // The returned name is the rowTable from which QueryData_Column, QueryData_ColumnField
            // and GetTable read depot_id, style_id, k_num and sale_nums.
            return builder.TableName;
        }

        public string QueryData_Column(DbBase db, CloudParamEntity p, string rowTable)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // Stores with non-zero stock or sales are numbered by depot_id. A blank depot_id gets
            // area_order 9999, so it sorts last and is shown as 未知店铺: stores D1, D2 and a blank
            // one become size1, size2 and size3. ROW_NUMBER runs after GROUP BY, so each group
            // gets one number.
            builder.AppendLine(string.Format(@"
 select CASE when ISNULL(depot_id,'')='' then 9999 else 0 end as area_order,
CASE when ISNULL(depot_id,'')='' then '未知店铺' else depot_id end as depot_id,
'size' + cast(row_number() over(order by CASE when ISNULL(depot_id,'')='' then 9999 else 0 end, depot_id) AS varchar(10)) as sizegroup
INTO @@temptable from {0} 
where isnull(k_num,0)!=0 or isnull(sale_nums,0)!=0
GROUP BY CASE when ISNULL(depot_id,'')='' then 9999 else 0 END,CASE when ISNULL(depot_id,'')='' then '未知区域' else depot_id END, depot_id
", rowTable));
            // Neither date appears in this SQL; its rows come from rowTable, which is already
            // filtered.
            builder.Execute(new
            {
                Begdate = p.Get("filter_begdate").Value,
                Enddate = p.Get("filter_enddate").Value
            });
            return builder.TableName;
        }

        public DataTable QueryData_ColumnField(DbBase db, CloudParamEntity p, string rowTable)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // Uses the same numbering as QueryData_Column over the same rowTable, so sizeN here
            // names the same store, and adds b_depot's s_name as depot_name. The rows are returned
            // directly and nothing is stored. A blank depot finds no b_depot row, so its name is
            // NULL.
            builder.AppendLine(string.Format(@"
 select CASE when ISNULL(depot_id,'')='' then 9999 else 0 end as area_order,max(b.s_name) depot_name,
CASE when ISNULL(depot_id,'')='' then '未知店铺' else depot_id end as depot_id,
'size' + cast(row_number() over(order by CASE when ISNULL(depot_id,'')='' then 9999 else 0 end, depot_id) AS varchar(10)) as sizegroup
from {0} a left join b_depot b on a.depot_id=b.id
where isnull(k_num,0)!=0 or isnull(sale_nums,0)!=0
GROUP BY CASE when ISNULL(depot_id,'')='' then 9999 else 0 END,CASE when ISNULL(depot_id,'')='' then '未知区域' else depot_id END, depot_id
", rowTable));
            return builder.QueryTable(new
            {
                Begdate = p.Get("filter_begdate").Value,
                Enddate = p.Get("filter_enddate").Value
            });
        }

        public int QueryData_ColumnNumber(DbBase db, string columnTable)
        {
            // Drops the four-character prefix 'size' and casts the rest to an integer: 'size12'
            // has length 6, RIGHT keeps 2 characters, and the result is 12. Sorting on the number
            // rather than the text ranks size12 above size9.
            string sql = @"
SELECT TOP 1 CAST(RIGHT(sizegroup,len(sizegroup)-4) AS INT) AS number
FROM " + columnTable + @"
ORDER BY CAST(RIGHT(sizegroup,LEN(sizegroup)-4) AS INT) DESC";
            // With an empty columnTable no row comes back; the result then depends on how QueryItem and
            // GetInt32 treat that.
            DbObject rowNumber = db.QueryItem(sql, new { });
            return rowNumber.GetInt32("number");
        }
    }
}
