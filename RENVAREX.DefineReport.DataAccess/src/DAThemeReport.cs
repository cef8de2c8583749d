/*
 * Builds and runs the SQL behind five sales reports: daily sales, pre-transfer stock analysis,
 * customer price with period comparisons, category share per depot, and category stock-to-sales.
 * Each method fills either a temp table the caller names or the @@temptable of a SqlBuilderEntity,
 * whose TableName it returns. Statements built on SqlBuilderEntity call AddPowerDepot and
 * AddPowerStyle before their SQL, and that SQL inner-joins #dpt and #sty, so only those depots and
 * styles are counted. The daily report must run GetSaleSums, GetSaleAnalysisBasicsDase,
 * EditXJSums, EditSaleRate and then EditZJAndXJ, each reading what the one before wrote. The
 * customer-price report creates its table and base rows first, then fills each period's sales and
 * receipts before the ratios that divide by them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 报表-销售专题（日销售分析、调货前分析、客单及同环比分析、各店部类销售占比、大类存销比）
    /// </summary>
    public class DAThemeReport
    {
        /// <summary>The dates of the request, as parameters of every statement below.</summary>
        private object Dates(CloudParamEntity p)
        {
            // Both values go in unconverted, and every statement compares them with BETWEEN, so
            // the begin and end dates are both included.
            return new { begdate = p.Get("filter_begdate").Value, enddate = p.Get("filter_enddate").Value };
        }

        #region 日销售分析报表
        /// <summary>
        /// 基础数据：按一级结算方、款式目标类别汇总时间段内销售与本年累计销售
        /// </summary>
        public void GetSaleSums(DbReport db, string temp1, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The query inner-joins #dpt and #sty, so only the depots and styles listed there are
            // summed.
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
            // sums and cost_sums cover the chosen dates; merchant_sums runs from the first day of
            // the end date's year to the end date.
            sql.AppendLine($@"
SELECT merchanto.s_name AS merchanto_name,ISNULL(style.st_mbtype,'') AS style_mbtype,
       SUM(CASE WHEN retail.sure_date BETWEEN @begdate AND @enddate THEN ISNULL(retailsub.nums,0)*ISNULL(retailsub.fcalcprice,0) ELSE 0 END) AS sums,
       SUM(CASE WHEN retail.sure_date BETWEEN @begdate AND @enddate THEN ISNULL(retailsub.nums,0)*ISNULL(style.j_cost,0) ELSE 0 END) AS cost_sums,
       SUM(CASE WHEN retail.sure_date >= DATEADD(YEAR,DATEDIFF(YEAR,0,@enddate),0) AND retail.sure_date <= @enddate THEN ISNULL(retailsub.nums,0)*ISNULL(retailsub.fcalcprice,0) ELSE 0 END) AS merchant_sums
INTO {temp1}
FROM dbo.u_retail retail (NOLOCK)
INNER JOIN dbo.u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
INNER JOIN dbo.b_depot depot (NOLOCK) ON depot.id = retail.depot_id
INNER JOIN dbo.b_merchant merchanto (NOLOCK) ON merchanto.id = depot.parentid
INNER JOIN dbo.b_clothing sku (NOLOCK) ON sku.id = retailsub.clothing_id
INNER JOIN dbo.b_style style (NOLOCK) ON style.id = sku.style_id
INNER JOIN #dpt dpt ON dpt.id = depot.id
INNER JOIN #sty sty ON sty.id = style.id
WHERE ISNULL(retail.sure,0) > 0
AND (retail.sure_date BETWEEN @begdate AND @enddate OR retail.sure_date BETWEEN DATEADD(YEAR,DATEDIFF(YEAR,0,@enddate),0) AND @enddate)
GROUP BY merchanto.s_name,ISNULL(style.st_mbtype,'');");
            // The WHERE keeps a line if it falls in either range, and the CASEs then split it. A
            // line inside the chosen dates and inside the year-to-date range adds to all three
            // sums. A line earlier in the year but before begdate adds only to merchant_sums.
            sql.Execute(Dates(p));
        }

        /// <summary>
        /// 明细行：按一级结算方、款式目标类别聚合（row_type 0）
        /// </summary>
        public void GetSaleAnalysisBasicsDase(DbReport db, string temp2, string temp1, CloudParamEntity p)
        {
            // gross_rete is (sums - cost_sums) * 100 / sums, and 0 when sums is 0. For example,
            // sums 1000 and cost_sums 600 give 40. The CAST fixes sale_rate as DECIMAL(18,2),
            // because SELECT INTO takes column types from the expressions and EditSaleRate writes
            // decimals into this column later. row_type 0 marks detail rows.
            db.Execute($@"
SELECT merchanto_name,style_mbtype,SUM(sums) AS sums,SUM(cost_sums) AS cost_sums,
       CASE WHEN SUM(sums) = 0 THEN 0 ELSE (SUM(sums) - SUM(cost_sums)) * 100 / SUM(sums) END AS gross_rete,
       CAST(0 AS DECIMAL(18, 2)) AS sale_rate,SUM(merchant_sums) AS merchant_sums,0 AS row_type
INTO {temp2}
FROM {temp1}
GROUP BY merchanto_name,style_mbtype;", new { });
        }

        /// <summary>
        /// 小计行：每个一级结算方一行（row_type 1）
        /// </summary>
        public void EditXJSums(DbReport db, string temp2, string temp1)
        {
            // The subtotals are summed from temp1, not from temp2, giving one row per
            // merchanto_name labelled '小计'. Their sale_rate stays 0 until EditZJAndXJ. This must
            // run before EditSaleRate, whose inner join needs these row_type 1 rows; without them
            // every detail rate would stay 0.
            db.Execute($@"
INSERT INTO {temp2}(merchanto_name,style_mbtype,sums,cost_sums,gross_rete,sale_rate,merchant_sums,row_type)
SELECT merchanto_name,'小计',SUM(sums),SUM(cost_sums),
       CASE WHEN SUM(sums) = 0 THEN 0 ELSE (SUM(sums) - SUM(cost_sums)) * 100 / SUM(sums) END,0,SUM(merchant_sums),1
FROM {temp1}
GROUP BY merchanto_name;", new { });
        }

        /// <summary>
        /// 销售金额占比：明细行占其一级结算方小计的百分比
        /// </summary>
        public void EditSaleRate(DbReport db, string temp2)
        {
            // The table is joined to itself, matching each detail row to its merchant's subtotal
            // row. A detail of 250 under a subtotal of 1000 gets 25.00. A subtotal of 0 gives 0
            // instead of dividing by zero.
            db.Execute($@"
UPDATE a SET a.sale_rate = CASE WHEN ISNULL(b.sums,0) = 0 THEN 0 ELSE CAST(a.sums * 100 / b.sums AS DECIMAL(18, 2)) END
FROM {temp2} a
INNER JOIN {temp2} b ON b.merchanto_name = a.merchanto_name AND b.row_type = 1
WHERE a.row_type = 0;", new { });
        }

        /// <summary>
        /// 总计行（row_type 2），小计行的占比改为占总计的百分比
        /// </summary>
        public void EditZJAndXJ(DbReport db, string temp2, string temp1)
        {
            // An aggregate with no GROUP BY always yields one row, so an empty temp1 still
            // produces a '总计' row, with zeros from ISNULL rather than NULLs. The second statement
            // turns each subtotal's rate into its share of the total: 1000 of 4000 gives 25.00.
            // Detail rates stay relative to their own subtotal.
            db.Execute($@"
INSERT INTO {temp2}(merchanto_name,style_mbtype,sums,cost_sums,gross_rete,sale_rate,merchant_sums,row_type)
SELECT '总计','',ISNULL(SUM(sums),0),ISNULL(SUM(cost_sums),0),
       CASE WHEN ISNULL(SUM(sums),0) = 0 THEN 0 ELSE (SUM(sums) - SUM(cost_sums)) * 100 / SUM(sums) END,100,ISNULL(SUM(merchant_sums),0),2
FROM {temp1};
UPDATE a SET a.sale_rate = CASE WHEN ISNULL(b.sums,0) = 0 THEN 0 ELSE CAST(a.sums * 100 / b.sums AS DECIMAL(18, 2)) END
FROM {temp2} a
INNER JOIN {temp2} b ON b.row_type = 2
WHERE a.row_type = 1;", new { });
        }
        #endregion

        #region 调货前分析
        /// <summary>
        /// 尺码列：list 为各尺码（size_name），按显示顺序
        /// </summary>
        public DbObject GetSizeGroupOBJ(DbReport db, CloudParamEntity p)
        {
            // Each sizeid appears once, ordered by the smallest showorder among the b_size rows
            // that share it.
            DbArray list = db.Query(@"
SELECT size.sizeid AS size_name
FROM dbo.b_size size (NOLOCK)
GROUP BY size.sizeid
ORDER BY MIN(size.showorder);", new { });
            // Wrapped under "list", which GetMoveProcAnalysisReport reads back with GetArray.
            return new DbObject("list", list);
        }

        /// <summary>The size stock of each depot, style and colour, with its sales and in/out dates,
        /// into #move_base (one row per size).</summary>
        private void AppendMoveBase(SqlBuilderEntity sql)
        {
            // Both temp tables are dropped first so that a second run on the same connection can
            // recreate them. #move_base nets stock movements per depot, style, colour and size.
            // Inbound dates come only from positive movements and out_maxdate only from negative
            // ones. #move_sale counts all confirmed sales per depot, style and colour, plus
            // quantity and amounts for the 14 days before GETDATE(), not before the filter dates.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#move_base') IS NOT NULL DROP TABLE #move_base;
SELECT a.depot_id,b.style_id,b.color_id,b.size_id,SUM(ISNULL(a.nums,0)) AS k_nums,
       MIN(CASE WHEN a.nums > 0 THEN a.sure_date END) AS in_mindate,MAX(CASE WHEN a.nums > 0 THEN a.sure_date END) AS in_maxdate,
       MAX(CASE WHEN a.nums < 0 THEN a.sure_date END) AS out_maxdate
INTO #move_base
FROM dbo.view_stock_records a
INNER JOIN dbo.b_clothing b (NOLOCK) ON b.id = a.clothing_id
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
INNER JOIN #sty sty ON sty.id = b.style_id
GROUP BY a.depot_id,b.style_id,b.color_id,b.size_id;
IF OBJECT_ID('tempdb..#move_sale') IS NOT NULL DROP TABLE #move_sale;
SELECT retail.depot_id,sku.style_id,sku.color_id,SUM(ISNULL(retailsub.nums,0)) AS sale_nums,
       SUM(CASE WHEN retail.sure_date >= DATEADD(DAY,-14,GETDATE()) THEN ISNULL(retailsub.nums,0) ELSE 0 END) AS twoweek_nums,
       SUM(CASE WHEN retail.sure_date >= DATEADD(DAY,-14,GETDATE()) THEN ISNULL(retailsub.nums,0)*ISNULL(retailsub.x_price,0) ELSE 0 END) AS twoweek_xsums,
       SUM(CASE WHEN retail.sure_date >= DATEADD(DAY,-14,GETDATE()) THEN ISNULL(retailsub.nums,0)*ISNULL(retailsub.fcalcprice,0) ELSE 0 END) AS twoweek_sums
INTO #move_sale
FROM dbo.u_retail retail (NOLOCK)
INNER JOIN dbo.u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
INNER JOIN dbo.b_clothing sku (NOLOCK) ON sku.id = retailsub.clothing_id
INNER JOIN #dpt dpt ON dpt.id = retail.depot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE ISNULL(retail.sure,0) > 0
GROUP BY retail.depot_id,sku.style_id,sku.color_id;");
        }

        /// <summary>The descriptive columns of a depot, style and colour (aliases a: #move_base rows
        /// grouped, s: #move_sale, style, color, depot, merchant, brand).</summary>
        private const string MoveColumns = @"style.styleid+color.colorid AS skc,style.styleid AS style_code,color.colorid AS color_code,color.colorname AS color_name,
       style.st_type AS style_type,style.st_sex AS style_sex,depot.s_name AS 专柜,style.st_dl AS style_dl,style.st_xl AS style_xl,style.st_type AS 商品系列名称,
       style.s_name AS style_name,style.x_price AS style_xprice,brand.s_name AS brand_name,style.st_month AS style_month,merchant.s_name AS merchant_name,depot.s_name AS depot_name,
       a.in_mindate,a.in_maxdate,a.out_maxdate,ISNULL(s.sale_nums,0) AS sale_nums,
       CASE WHEN ISNULL(s.twoweek_nums,0) + a.k_nums = 0 THEN 0 ELSE CAST(ISNULL(s.twoweek_nums,0) * 100.0 / (ISNULL(s.twoweek_nums,0) + a.k_nums) AS DECIMAL(18, 2)) END AS twoweek_sellout_rate,
       CASE WHEN ISNULL(s.twoweek_xsums,0) = 0 THEN 0 ELSE CAST(s.twoweek_sums / s.twoweek_xsums AS DECIMAL(18, 2)) END AS twoweek_disc,
       CASE WHEN a.size_count < sg.size_count THEN '断码' ELSE '' END AS dm,sg.name AS sizes_name";

        /// <summary>
        /// Appended after the join that brings in alias a, these joins supply the aliases
        /// MoveColumns reads. They are LEFT JOINs so that a row with no merchant, brand, size group
        /// or sales survives. sg counts the sizes in each report size group. If a group has 5 sizes
        /// and only 3 have stock, size_count 3 &lt; 5 marks the row 断码. With no group, the
        /// comparison is unknown and dm is ''.
        /// </summary>
        private const string MoveJoins = @"
INNER JOIN dbo.b_style style (NOLOCK) ON style.id = a.style_id
INNER JOIN dbo.b_color color (NOLOCK) ON color.id = a.color_id
INNER JOIN dbo.b_depot depot (NOLOCK) ON depot.id = a.depot_id
LEFT JOIN dbo.b_merchant merchant (NOLOCK) ON merchant.id = depot.merchant_id
LEFT JOIN dbo.b_looksub brand (NOLOCK) ON brand.id = style.brand_id
LEFT JOIN (SELECT b.id,b.name,COUNT(1) AS size_count FROM dbo.b_sizegroup b (NOLOCK) INNER JOIN dbo.b_sizegroups c (NOLOCK) ON c.code = b.id GROUP BY b.id,b.name) sg ON sg.id = style.rptsizegrp_id
LEFT JOIN #move_sale s ON s.depot_id = a.depot_id AND s.style_id = a.style_id AND s.color_id = a.color_id";

        /// <summary>
        /// 调货前分析（单抬头）：每个尺码一列，库存小计列名为其求和式，在途库存的别名为 U
        /// </summary>
        public string GetMoveProcAnalysisReport(DbReport db, CloudParamEntity p)
        {
            // Every size in b_size becomes a column here, whether or not a row in the report has
            // stock in it.
            DbArray sizes = GetSizeGroupOBJ(db, p).GetArray("list");
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
            // AppendMoveBase goes after the power calls because its SQL joins #dpt and #sty.
            AppendMoveBase(sql);
            StringBuilder cols = new StringBuilder();
            StringBuilder total = new StringBuilder();
            // values carries parameters @size0, @size1, … holding each raw size name. The SQL
            // compares sizeid against the parameter, while the column alias uses the
            // bracket-escaped name.
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (DbObject size in sizes)
            {
                // Doubling ] keeps a name containing ] valid inside brackets, so X] becomes [X]]].
                string name = size.GetString("size_name").Replace("]", "]]");
                values["size" + values.Count] = size.GetString("size_name");
                // values.Count - 1 is the index just added. For the third size this emits SUM(CASE
                // WHEN size.sizeid = @size2 THEN b.k_nums ELSE 0 END) AS [name].
                cols.AppendFormat(",SUM(CASE WHEN size.sizeid = @size{0} THEN b.k_nums ELSE 0 END) AS [{1}]", values.Count - 1, name);
                // For sizes S and M, total becomes "ISNULL([S],0)+ISNULL([M],0)+". The next step
                // appends the in-transit term to it.
                total.AppendFormat("ISNULL([{0}],0)+", name);
            }
            // The subtotal column is named by its own expression, the key the column list gives it.
            string subtotal = (total + "ISNULL(U.zt_nums,0)").Replace("\"", "\"\"");
            // Alias a holds one row per depot, style and colour. Joining #move_base b back in
            // gives per-size rows, which the size CASEs fold into columns. GROUP BY lists every
            // non-aggregated column, so each depot, style and colour stays one row.
            // twoweek_sellout_rate is 20 sold of 20 + 80 stock = 20.00, and twoweek_disc is 700 /
            // 1000 = 0.70. U sums b_stock.zt_num per depot, style and colour.
            sql.AppendLine($@"
SELECT {MoveColumns}{cols},a.k_nums + ISNULL(U.zt_nums,0) AS ""{subtotal}""
INTO @@temptable
FROM (SELECT depot_id,style_id,color_id,SUM(k_nums) AS k_nums,COUNT(CASE WHEN k_nums > 0 THEN 1 END) AS size_count,
             MIN(in_mindate) AS in_mindate,MAX(in_maxdate) AS in_maxdate,MAX(out_maxdate) AS out_maxdate
      FROM #move_base GROUP BY depot_id,style_id,color_id) a
INNER JOIN #move_base b ON b.depot_id = a.depot_id AND b.style_id = a.style_id AND b.color_id = a.color_id
INNER JOIN dbo.b_size size (NOLOCK) ON size.id = b.size_id
LEFT JOIN (SELECT st.depot_id,sku.style_id,sku.color_id,SUM(ISNULL(st.zt_num,0)) AS zt_nums
           FROM dbo.b_stock st (NOLOCK) INNER JOIN dbo.b_clothing sku (NOLOCK) ON sku.id = st.clothing_id
           GROUP BY st.depot_id,sku.style_id,sku.color_id) U ON U.depot_id = a.depot_id AND U.style_id = a.style_id AND U.color_id = a.color_id{MoveJoins}
GROUP BY style.styleid,color.colorid,color.colorname,style.st_type,style.st_sex,style.st_dl,style.st_xl,style.s_name,style.x_price,
         brand.s_name,style.st_month,merchant.s_name,depot.s_name,a.in_mindate,a.in_maxdate,a.out_maxdate,s.sale_nums,s.twoweek_nums,s.twoweek_xsums,s.twoweek_sums,
         a.k_nums,a.size_count,sg.size_count,sg.name,U.zt_nums;");
            // With no sizes, the SELECT has only the fixed columns and a subtotal named
            // ISNULL(U.zt_nums,0).
            sql.Execute(values);
            // The name of the @@temptable the statement created.
            return sql.TableName;
        }

        /// <summary>
        /// 调货前分析（尺码多抬头）基础数据：每个店铺、款色、尺码一行，带报表尺码组
        /// </summary>
        public string GetMoveProcAnalysisMain(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
            // Builds the same #move_base and #move_sale as the single-header report, under the
            // same power tables.
            AppendMoveBase(sql);
            // One row per depot, style, colour and size. nums is that size's stock, and the
            // descriptive columns repeat on every size row. rptsizegrp_id and size_id are the keys
            // GetMoveSizegroup and QueryData_Rises_Pivot use to place each size.
            sql.AppendLine($@"
SELECT {MoveColumns},style.rptsizegrp_id,b.size_id,b.k_nums AS nums
INTO @@temptable
FROM (SELECT depot_id,style_id,color_id,SUM(k_nums) AS k_nums,COUNT(CASE WHEN k_nums > 0 THEN 1 END) AS size_count,
             MIN(in_mindate) AS in_mindate,MAX(in_maxdate) AS in_maxdate,MAX(out_maxdate) AS out_maxdate
      FROM #move_base GROUP BY depot_id,style_id,color_id) a
INNER JOIN #move_base b ON b.depot_id = a.depot_id AND b.style_id = a.style_id AND b.color_id = a.color_id{MoveJoins};");
            sql.Execute(new { });
            // The table's rptsizegrp_id, size_id and nums columns are what the later steps read as
            // their temp1.
            return sql.TableName;
        }

        /// <summary>
        /// 报表尺码组的尺码位置：sizeN 在每个尺码组内按显示顺序编号
        /// </summary>
        public string GetMoveSizegroup(DbReport db, CloudParamEntity p, string temp1)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Only size groups present in temp1 are numbered. Within each group the sizes take
            // size1, size2, … by showorder, so a group ordered S, M, L gives size1, size2, size3.
            // GROUP BY collapses duplicate size rows of a group before ROW_NUMBER runs.
            sql.AppendLine($@"
SELECT a.rptsizegrp_id,d.id AS size_id,'size'+CAST(ROW_NUMBER() OVER(PARTITION BY a.rptsizegrp_id ORDER BY a.rptsizegrp_id,d.showorder) AS VARCHAR(100)) AS sizegroup
INTO @@temptable
FROM (SELECT rptsizegrp_id FROM {temp1} GROUP BY rptsizegrp_id) a
INNER JOIN dbo.b_sizegroup b (NOLOCK) ON a.rptsizegrp_id = b.id
INNER JOIN dbo.b_sizegroups c (NOLOCK) ON b.id = c.code
INNER JOIN dbo.b_size d (NOLOCK) ON d.id = c.size_id
GROUP BY a.rptsizegrp_id,d.id,d.showorder;");
            sql.Execute(new { });
            // The returned name is the temp2 that QueryData_SizeNumber and QueryData_Rises_Pivot
            // read.
            return sql.TableName;
        }

        /// <summary>
        /// 表头用：各尺码组（code、name）的尺码（sizeid）及其位置 sizegroup
        /// </summary>
        public DbArray GetMoveSizegroup(DbReport db, string temp1, CloudParamEntity p)
        {
            // This overload differs from the one above only in parameter order. It returns header
            // rows: each group's code and name with its size codes and their sizeN positions,
            // again by showorder, limited to groups found in temp1.
            return db.Query($@"
SELECT a.code,a.name,c.sizeid,'size'+CONVERT(VARCHAR(100),ROW_NUMBER() OVER(PARTITION BY a.id ORDER BY a.id,c.showorder)) AS sizegroup
FROM dbo.b_sizegroup a (NOLOCK)
INNER JOIN dbo.b_sizegroups b (NOLOCK) ON a.id = b.code
INNER JOIN dbo.b_size c (NOLOCK) ON b.size_id = c.id
WHERE EXISTS(SELECT 1 FROM {temp1} t1 WHERE t1.rptsizegrp_id = a.id)
ORDER BY a.id,c.showorder;", new { });
        }

        /// <summary>
        /// 最多的尺码个数（sizeN 的最大 N）
        /// </summary>
        public int QueryData_SizeNumber(DbReport db, string temp2)
        {
            // RIGHT(sizegroup, LEN - 4) drops the "size" prefix, so size12 gives 12. Casting to
            // INT makes size10 rank above size9, which a text sort would not.
            return db.QueryItem($@"SELECT TOP 1 CAST(RIGHT(sizegroup,LEN(sizegroup)-4) AS INT) AS number
FROM {temp2}
ORDER BY CAST(RIGHT(sizegroup,LEN(sizegroup)-4) AS INT) DESC", new { }).GetInt32("number");
        }

        /// <summary>
        /// 尺码多抬头：按尺码位置透视为 stock1..stockN
        /// </summary>
        public string QueryData_Rises_Pivot(DbReport db, string temp1, string temp2, int number, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Every column of temp1 except rptsizegrp_id, size_id and nums. These columns define
            // one output row.
            string keys = "skc,style_code,color_code,color_name,style_type,style_sex,专柜,style_dl,style_xl,商品系列名称,style_name,style_xprice,brand_name,style_month,merchant_name,depot_name,in_mindate,in_maxdate,out_maxdate,sale_nums,twoweek_sellout_rate,twoweek_disc,dm,sizes_name";
            // The PIVOT targets size1 … sizeN. A label past N matches none of them, so its
            // quantity is dropped.
            string sizes = string.Join(",", Enumerable.Range(1, number).Select(i => "size" + i));
            // sub has only the keys, nums and the sizeN label, so PIVOT groups by the keys and
            // spreads nums into the size columns. A row of size M labelled size2 with nums 4 fills
            // size2 with 4 and leaves the other size columns NULL. The outer SUM renames sizeI to
            // stockI for each I.
            sql.AppendLine($@"
SELECT {keys}{string.Concat(Enumerable.Range(1, number).Select(i => $",SUM(size{i}) AS stock{i}"))}
INTO @@temptable
FROM (SELECT {keys},a.nums,b.sizegroup FROM {temp1} a INNER JOIN {temp2} b ON b.rptsizegrp_id = a.rptsizegrp_id AND b.size_id = a.size_id) sub
PIVOT(SUM(nums) FOR sizegroup IN ({sizes})) AS t1
GROUP BY {keys};");
            sql.Execute(new { });
            return sql.TableName;
        }
        #endregion

        #region 客单及同环比分析
        /// <summary>The row key of the summary mode: the depot, with the day or the sales type.</summary>
        private static string KDKey(CloudParamEntity p)
        {
            string sumstype = p.Get("filter_sumstype").Value;
            if (sumstype == "按天+店铺汇总") return "CAST(retail.sure_date AS DATE)";
            if (sumstype == "按销售类型+店铺汇总") return "ISNULL(retail.selltype,'')";
            // The day mode groups by the date part of sure_date, and the sales-type mode by
            // selltype with NULL read as ''. Any other value groups by depot_id again, so the
            // depot alone forms the row.
            return "retail.depot_id";
        }

        /// <summary>
        /// Must agree with KDKey for the same mode. Day and sales-type rows hold their key in
        /// sure_date or selltype. In the default mode the key is depot_id, which the ON clause
        /// already matches, hence 1 = 1.
        /// </summary>
        private static string KDJoin(CloudParamEntity p)
        {
            string sumstype = p.Get("filter_sumstype").Value;
            if (sumstype == "按天+店铺汇总") return "t.sure_date = s.k";
            if (sumstype == "按销售类型+店铺汇总") return "t.selltype = s.k";
            return "1 = 1";
        }

        /// <summary>
        /// 建表：行为店铺（及日期或销售类型），列为本期、环比、同比的各项指标
        /// </summary>
        public void GetKDAnalysisTable(DbReport db, string temp1, CloudParamEntity p)
        {
            // 3 periods × 11 measures give 33 DECIMAL(18,2) columns such as bq_sale_nums or
            // tb_retailgross_sums. DEFAULT 0 leaves a row with no sales in a period at 0 rather
            // than NULL, and the ratio updates test for that 0.
            StringBuilder cols = new StringBuilder();
            foreach (string period in new[] { "bq", "hb", "tb" })
                foreach (string col in new[] { "sale_nums", "sale_sums", "receipts", "customer_price", "joint_rate", "styhcost_sums", "styhgross_sums", "styjcost_sums", "styjgross_sums", "retailjcost_sums", "retailgross_sums" })
                    cols.AppendFormat(",{0}_{1} DECIMAL(18, 2) DEFAULT 0", period, col);
            // xuhao takes its IDENTITY values in the ORDER BY of AddBasicData's INSERT … SELECT,
            // which is depot code and then key.
            db.Execute($@"
CREATE TABLE {temp1}(xuhao INT IDENTITY(1,1),depot_id BIGINT,sure_date DATE,selltype VARCHAR(50),merchanto_name VARCHAR(200),depot_province VARCHAR(100),
       depot_supervision VARCHAR(100),depot_code VARCHAR(100),depot_name VARCHAR(200){cols});", new { });
        }

        /// <summary>
        /// 基础行：本期有销售的店铺（及日期或销售类型）
        /// </summary>
        public void AddBasicData(DbReport db, string temp1, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            string key = KDKey(p);
            // Compared exactly against the same mode strings as KDKey and KDJoin, so a row gets a
            // sure_date only in the day mode and a selltype only in the sales-type mode.
            string sumstype = p.Get("filter_sumstype").Value;
            // Rows exist only for keys with confirmed sales in the chosen dates. The hb and tb
            // updates fill only these rows, so a depot that sold only in an earlier period gets no
            // row. MAX() picks the depot's single values, since the grouping is by depot.id and
            // the key.
            sql.AppendLine($@"
INSERT INTO {temp1}(depot_id,sure_date,selltype,merchanto_name,depot_province,depot_supervision,depot_code,depot_name)
SELECT depot.id,{(sumstype == "按天+店铺汇总" ? key : "NULL")},{(sumstype == "按销售类型+店铺汇总" ? key : "NULL")},
       MAX(merchanto.s_name),MAX(depot.st_province),MAX(depot.st_sup_area),MAX(depot.depotid),MAX(depot.s_name)
FROM dbo.u_retail retail (NOLOCK)
INNER JOIN dbo.b_depot depot (NOLOCK) ON depot.id = retail.depot_id
LEFT JOIN dbo.b_merchant merchanto (NOLOCK) ON merchanto.id = depot.parentid
INNER JOIN #dpt dpt ON dpt.id = depot.id
WHERE ISNULL(retail.sure,0) > 0 AND retail.sure_date BETWEEN @begdate AND @enddate
GROUP BY depot.id,{key}
ORDER BY MAX(depot.depotid),{key};");
            sql.Execute(Dates(p));
        }

        /// <summary>The dates of a period: the chosen one (bq), the one just before it of the same
        /// length (hb), or the chosen one a year earlier (tb).</summary>
        private static object PeriodDates(CloudParamEntity p, string period)
        {
            // Convert.ToDateTime throws if either filter value is not a date.
            DateTime beg = Convert.ToDateTime(p.Get("filter_begdate").Value);
            DateTime end = Convert.ToDateTime(p.Get("filter_enddate").Value);
            if (period == "hb")
            {
                // hb example: chosen days 10 to 19 give days = 9. The hb end becomes day 9 and its
                // begin 9 days earlier, so it also spans 10 days and ends right before the chosen
                // range.
                int days = (end.Date - beg.Date).Days;
                end = beg.AddDays(-1);
                beg = end.AddDays(-days);
            }
            else if (period == "tb")
            {
                // AddYears moves February 29 to February 28 when the earlier year has no leap day.
                beg = beg.AddYears(-1);
                end = end.AddYears(-1);
            }
            return new { begdate = beg, enddate = end };
        }

        /// <summary>Sets the columns of a period from the sales of its dates, by the row key.</summary>
        private void UpdatePeriod(DbReport db, string temp1, CloudParamEntity p, string period, string set, string select)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            // The subquery groups a period's confirmed sales by depot and KDKey. The join fills
            // only rows whose depot and key match, and other rows keep their defaults. set may
            // name only the columns that select produces as s.
            sql.AppendLine($@"
UPDATE t SET {set}
FROM {temp1} t
INNER JOIN (
    SELECT retail.depot_id,{KDKey(p)} AS k,{select}
    FROM dbo.u_retail retail (NOLOCK)
    INNER JOIN dbo.u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
    INNER JOIN dbo.b_clothing sku (NOLOCK) ON sku.id = retailsub.clothing_id
    INNER JOIN dbo.b_style style (NOLOCK) ON style.id = sku.style_id
    INNER JOIN #dpt dpt ON dpt.id = retail.depot_id
    WHERE ISNULL(retail.sure,0) > 0 AND retail.sure_date BETWEEN @begdate AND @enddate
    GROUP BY retail.depot_id,{KDKey(p)}
) s ON s.depot_id = t.depot_id AND {KDJoin(p)};");
            // The dates bound to @begdate and @enddate are the period's own, so the same SQL
            // serves bq, hb and tb.
            sql.Execute(PeriodDates(p, period));
        }

        private void AddSales(DbReport db, string temp1, CloudParamEntity p, string period)
        {
            // Quantity and amount (nums × fcalcprice) of the period, which the customer-price,
            // joint-rate and gross-sum steps read.
            UpdatePeriod(db, temp1, p, period, $"t.{period}_sale_nums = s.sale_nums,t.{period}_sale_sums = s.sale_sums",
                "SUM(ISNULL(retailsub.nums,0)) AS sale_nums,SUM(ISNULL(retailsub.nums,0)*ISNULL(retailsub.fcalcprice,0)) AS sale_sums");
        }

        private void AddReceipts(DbReport db, string temp1, CloudParamEntity p, string period)
        {
            // COUNT(DISTINCT retail.id) counts bills, not lines. Because of the inner join to
            // retailsub, only bills with at least one line are counted.
            UpdatePeriod(db, temp1, p, period, $"t.{period}_receipts = s.receipts", "COUNT(DISTINCT retail.id) AS receipts");
        }

        /// <summary>客单价 = 销售金额 / 单数</summary>
        private void AddCustomerPrice(DbReport db, string temp1, string period)
        {
            // Must run after the period's sales and receipts. For example, 1200 over 8 bills gives
            // 150. 0 bills give 0 instead of a division error.
            db.Execute($"UPDATE {temp1} SET {period}_customer_price = CASE WHEN {period}_receipts = 0 THEN 0 ELSE {period}_sale_sums / {period}_receipts END;", new { });
        }

        /// <summary>连带率 = 销售数量 / 单数</summary>
        private void AddJointRate(DbReport db, string temp1, string period)
        {
            // 20 pieces over 8 bills give 2.5.
            db.Execute($"UPDATE {temp1} SET {period}_joint_rate = CASE WHEN {period}_receipts = 0 THEN 0 ELSE {period}_sale_nums / {period}_receipts END;", new { });
        }

        /// <summary>成本额与毛利额：款式计划成本、款式实际成本、单据实际成本</summary>
        private void AddGrossSums(DbReport db, string temp1, CloudParamEntity p, string period)
        {
            // Each gross sum subtracts a cost from the period's sale_sums already in the table, so
            // AddSales must run first. The three costs are style h_cost, style j_cost and the
            // line's j_cost. For example, sale_sums 1000 and cost 650 give 350.
            UpdatePeriod(db, temp1, p, period,
                $@"t.{period}_styhcost_sums = s.styhcost,t.{period}_styhgross_sums = t.{period}_sale_sums - s.styhcost,
       t.{period}_styjcost_sums = s.styjcost,t.{period}_styjgross_sums = t.{period}_sale_sums - s.styjcost,
       t.{period}_retailjcost_sums = s.retailjcost,t.{period}_retailgross_sums = t.{period}_sale_sums - s.retailjcost",
                @"SUM(ISNULL(retailsub.nums,0)*ISNULL(style.h_cost,0)) AS styhcost,SUM(ISNULL(retailsub.nums,0)*ISNULL(style.j_cost,0)) AS styjcost,
           SUM(ISNULL(retailsub.nums,0)*ISNULL(retailsub.j_cost,0)) AS retailjcost");
        }

        /// <summary>
        /// Per period, Data and Receipts must precede CustomerPrice and JointRate, and Data must
        /// precede GrossSums. The hb and tb wrappers below follow the same pattern.
        /// </summary>
        public void AddBasicBQData(DbReport db, string temp1, CloudParamEntity p) { AddSales(db, temp1, p, "bq"); }
        public void AddBasicBQReceipts(DbReport db, string temp1, CloudParamEntity p) { AddReceipts(db, temp1, p, "bq"); }
        public void AddBasicBQCustomerPrice(DbReport db, string temp1, CloudParamEntity p) { AddCustomerPrice(db, temp1, "bq"); }
        public void AddBasicBQJointRate(DbReport db, string temp1, CloudParamEntity p) { AddJointRate(db, temp1, "bq"); }
        public void AddBasicBQGrossSums(DbReport db, string temp1, CloudParamEntity p) { AddGrossSums(db, temp1, p, "bq"); }
        public void AddBasicHBData(DbReport db, string temp1, CloudParamEntity p) { AddSales(db, temp1, p, "hb"); }
        public void AddBasicHBReceipts(DbReport db, string temp1, CloudParamEntity p) { AddReceipts(db, temp1, p, "hb"); }
        public void AddBasicHBCustomerPrice(DbReport db, string temp1, CloudParamEntity p) { AddCustomerPrice(db, temp1, "hb"); }
        public void AddBasicHBJointRate(DbReport db, string temp1, CloudParamEntity p) { AddJointRate(db, temp1, "hb"); }
        public void AddBasicHBGrossSums(DbReport db, string temp1, CloudParamEntity p) { AddGrossSums(db, temp1, p, "hb"); }
        public void AddBasicTBData(DbReport db, string temp1, CloudParamEntity p) { AddSales(db, temp1, p, "tb"); }
        public void AddBasicTBReceipts(DbReport db, string temp1, CloudParamEntity p) { AddReceipts(db, temp1, p, "tb"); }
        public void AddBasicTBCustomerPrice(DbReport db, string temp1, CloudParamEntity p) { AddCustomerPrice(db, temp1, "tb"); }
        public void AddBasicTBJointRate(DbReport db, string temp1, CloudParamEntity p) { AddJointRate(db, temp1, "tb"); }
        public void AddBasicTBGrossSums(DbReport db, string temp1, CloudParamEntity p) { AddGrossSums(db, temp1, p, "tb"); }
        #endregion

        #region 各店部类销售占比
        /// <summary>
        /// 时间段内有销售的款式种类（list 的 st_type，无种类记为未分类）
        /// </summary>
        public DbObject GetPivotFilterAndList(DbReport db, CloudParamEntity p)
        {
            // Empty or NULL st_type becomes '未分类' in the select, group and order alike, so
            // CreateDepotStyleType's CASEs compare against the same labels. Depots and styles are
            // limited here by the EXISTS subqueries that p builds, not by #dpt and #sty.
            DbArray list = db.Query($@"
SELECT ISNULL(NULLIF(style.st_type,''),'未分类') AS st_type
FROM dbo.u_retail retail (NOLOCK)
INNER JOIN dbo.u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
INNER JOIN dbo.b_clothing sku (NOLOCK) ON sku.id = retailsub.clothing_id
INNER JOIN dbo.b_style style (NOLOCK) ON style.id = sku.style_id
WHERE ISNULL(retail.sure,0) > 0 AND retail.sure_date BETWEEN @begdate AND @enddate
AND EXISTS({p.GetDepot(1, "retail.depot_id")}) AND EXISTS({p.GetStyle(1, "style.id")})
GROUP BY ISNULL(NULLIF(style.st_type,''),'未分类')
ORDER BY ISNULL(NULLIF(style.st_type,''),'未分类');", Dates(p));
            return new DbObject("list", list);
        }

        /// <summary>
        /// 各店销售金额、目标金额、完成率，及每个款式种类的数量列和销售额列
        /// </summary>
        public string CreateDepotStyleType(DbReport db, CloudParamEntity p)
        {
            // The type list comes from this separate query. Each type found becomes a quantity
            // column and an amount column.
            DbArray types = GetPivotFilterAndList(db, p).GetArray("list");
            StringBuilder cols = new StringBuilder();
            for (int i = 0; i < types.Count; i++)
            {
                // For type X this adds [X] as quantity and [X销售额] as amount. The comparison uses
                // parameter @st_typeI, which holds the raw label.
                cols.AppendFormat(",SUM(CASE WHEN ISNULL(NULLIF(style.st_type,''),'未分类') = @st_type{0} THEN ISNULL(retailsub.nums,0) ELSE 0 END) AS [{1}]", i, types[i].GetString("st_type").Replace("]", "]]"));
                cols.AppendFormat(",SUM(CASE WHEN ISNULL(NULLIF(style.st_type,''),'未分类') = @st_type{0} THEN ISNULL(retailsub.nums,0)*ISNULL(retailsub.fcalcprice,0) ELSE 0 END) AS [{1}销售额]", i, types[i].GetString("st_type").Replace("]", "]]"));
            }
            DbObject values = new DbObject();
            values["begdate"] = p.Get("filter_begdate").Value;
            values["enddate"] = p.Get("filter_enddate").Value;
            // Parameters begdate, enddate and st_type0 … st_typeN-1 line up with the indexes used
            // in the columns above.
            for (int i = 0; i < types.Count; i++) values["st_type" + i] = types[i].GetString("st_type");
            // Adds the plan columns m1 to m12 whose month number lies between begdate's month and
            // enddate's month. For months 3 to 5 that is m3 + m4 + m5, taken from the plan of
            // begdate's year.
            string plan = string.Join("+", Enumerable.Range(1, 12).Select(m => $"CASE WHEN {m} BETWEEN MONTH(@begdate) AND MONTH(@enddate) THEN ISNULL(sp.m{m},0) ELSE 0 END"));
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
            // xuhao follows the depot code. s.* carries the per-type columns. wcl is sale_sums ×
            // 100 / plan: 45000 of 60000 gives 75.00, and a depot without a plan gets 0.
            sql.AppendLine($@"
SELECT ROW_NUMBER() OVER(ORDER BY s.depotid) AS xuhao,s.*,ISNULL(pl.plan_sums,0) AS depot_plan_sale_sums,
       CASE WHEN ISNULL(pl.plan_sums,0) = 0 THEN 0 ELSE CAST(s.sale_sums * 100 / pl.plan_sums AS DECIMAL(18, 2)) END AS wcl
INTO @@temptable
FROM (
    SELECT depot.id AS depot_id,MAX(merchanto.s_name) AS merchanto_name,MAX(depot.depotid) AS depotid,MAX(depot.s_name) AS depot_name,
           SUM(ISNULL(retailsub.nums,0)*ISNULL(retailsub.fcalcprice,0)) AS sale_sums{cols}
    FROM dbo.u_retail retail (NOLOCK)
    INNER JOIN dbo.u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
    INNER JOIN dbo.b_depot depot (NOLOCK) ON depot.id = retail.depot_id
    LEFT JOIN dbo.b_merchant merchanto (NOLOCK) ON merchanto.id = depot.parentid
    INNER JOIN dbo.b_clothing sku (NOLOCK) ON sku.id = retailsub.clothing_id
    INNER JOIN dbo.b_style style (NOLOCK) ON style.id = sku.style_id
    INNER JOIN #dpt dpt ON dpt.id = depot.id
    INNER JOIN #sty sty ON sty.id = style.id
    WHERE ISNULL(retail.sure,0) > 0 AND retail.sure_date BETWEEN @begdate AND @enddate
    GROUP BY depot.id
) s
LEFT JOIN (SELECT sp.depot_id,SUM({plan}) AS plan_sums FROM dbo.s_depotsaleplan sp (NOLOCK)
           WHERE sp.set_year = DATEPART(YEAR,@begdate) GROUP BY sp.depot_id) pl ON pl.depot_id = s.depot_id;");
            sql.Execute(values);
            // The name of the @@temptable holding the per-depot rows.
            return sql.TableName;
        }
        #endregion

        #region 大类存销比
        /// <summary>
        /// 大类存销比：按汇总方式分组的销售、库存、三种成本及各项比例
        /// </summary>
        public string GetlargecategoryentryReport(DbReport db, CloudParamEntity p)
        {
            string group;
            // The grouping columns are inserted into the SQL as text and match the aliases of the
            // inner select t. Any other filter value groups by style_type.
            switch (p.Get("filter_summarytype").Value)
            {
                case "按一级结算方+款式季节": group = "merchanto_name,style_month"; break;
                case "按款式季节+款式种类": group = "style_month,style_type"; break;
                case "按款式种类+款式定位": group = "style_type,style_pitch"; break;
                case "按店汇总查询": group = "merchanto_name,depot_code,depot_name"; break;
                default: group = "style_type"; break;
            }
            StringBuilder rates = new StringBuilder();
            // For each cost kind h, j and b this adds five columns: sale cost, stock cost, gross
            // rate, the stock cost's share of all groups, and the sales share minus that stock
            // share. SUM(SUM(x)) OVER() is the total over every group. A group with 30% of sales
            // and 20% of stock cost gets 10.00.
            foreach (string c in new[] { "h", "j", "b" })
            {
                rates.AppendFormat(@",SUM({0}_sale_cost) AS {0}_sale_cost_sums,SUM({0}_stock_cost) AS {0}_stock_cost_sums,
       CASE WHEN SUM(sale_sums) = 0 THEN 0 ELSE CAST((SUM(sale_sums) - SUM({0}_sale_cost)) * 100 / SUM(sale_sums) AS DECIMAL(18, 2)) END AS {0}_gross_rate,
       CASE WHEN SUM(SUM({0}_stock_cost)) OVER() = 0 THEN 0 ELSE CAST(SUM({0}_stock_cost) * 100 / SUM(SUM({0}_stock_cost)) OVER() AS DECIMAL(18, 2)) END AS {0}_stock_cost_rate,
       CASE WHEN SUM(SUM(sale_sums)) OVER() = 0 THEN 0 ELSE CAST(SUM(sale_sums) * 100 / SUM(SUM(sale_sums)) OVER() AS DECIMAL(18, 2)) END
       - CASE WHEN SUM(SUM({0}_stock_cost)) OVER() = 0 THEN 0 ELSE CAST(SUM({0}_stock_cost) * 100 / SUM(SUM({0}_stock_cost)) OVER() AS DECIMAL(18, 2)) END AS {0}_sale_stock_rate_diff", c);
            }
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            // The sale lines and the stock records are both filtered through #dpt and #sty after
            // being joined to b_clothing.
            sql.AddPowerStyle(p);
            // Sales of the chosen dates and the stock at the end date, one row per depot and style.
            sql.AppendLine($@"
IF OBJECT_ID('tempdb..#lce') IS NOT NULL DROP TABLE #lce;
SELECT a.depot_id,b.style_id,SUM(a.sale_nums) AS sale_nums,SUM(a.sale_sums) AS sale_sums,SUM(a.b_sale_cost) AS b_sale_cost,SUM(a.stock_nums) AS stock_nums
INTO #lce
FROM (
    SELECT retail.depot_id,retailsub.clothing_id,ISNULL(retailsub.nums,0) AS sale_nums,ISNULL(retailsub.nums,0)*ISNULL(retailsub.fcalcprice,0) AS sale_sums,
           ISNULL(retailsub.nums,0)*ISNULL(retailsub.j_cost,0) AS b_sale_cost,0 AS stock_nums
    FROM dbo.u_retail retail (NOLOCK)
    INNER JOIN dbo.u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
    WHERE ISNULL(retail.sure,0) > 0 AND retail.sure_date BETWEEN @begdate AND @enddate
    UNION ALL
    SELECT r.depot_id,r.clothing_id,0,0,0,ISNULL(r.nums,0)
    FROM dbo.view_stock_records r
    WHERE r.sure_date <= @enddate
) a
INNER JOIN dbo.b_clothing b (NOLOCK) ON b.id = a.clothing_id
INNER JOIN #dpt dpt ON dpt.id = a.depot_id
INNER JOIN #sty sty ON sty.id = b.style_id
GROUP BY a.depot_id,b.style_id;
SELECT ROW_NUMBER() OVER(ORDER BY {group}) AS xuhao,{group},SUM(sale_nums) AS sale_nums,SUM(sale_sums) AS sale_sums,SUM(stock_nums) AS stock_nums,
       CASE WHEN SUM(sale_nums) = 0 THEN 0 ELSE CAST(SUM(stock_nums) * 1.0 / SUM(sale_nums) AS DECIMAL(18, 2)) END AS stock_sale_rate,
       CASE WHEN SUM(SUM(sale_sums)) OVER() = 0 THEN 0 ELSE CAST(SUM(sale_sums) * 100 / SUM(SUM(sale_sums)) OVER() AS DECIMAL(18, 2)) END AS sale_sums_rate{rates}
INTO @@temptable
FROM (
    SELECT merchanto.s_name AS merchanto_name,depot.depotid AS depot_code,depot.s_name AS depot_name,style.st_type AS style_type,style.st_month AS style_month,
           style.st_pitch AS style_pitch,l.sale_nums,l.sale_sums,l.stock_nums,
           l.sale_nums*ISNULL(style.h_cost,0) AS h_sale_cost,l.sale_nums*ISNULL(style.j_cost,0) AS j_sale_cost,l.b_sale_cost,
           l.stock_nums*ISNULL(style.h_cost,0) AS h_stock_cost,l.stock_nums*ISNULL(style.j_cost,0) AS j_stock_cost,l.stock_nums*ISNULL(style.j_cost,0) AS b_stock_cost
    FROM #lce l
    INNER JOIN dbo.b_style style (NOLOCK) ON style.id = l.style_id
    INNER JOIN dbo.b_depot depot (NOLOCK) ON depot.id = l.depot_id
    LEFT JOIN dbo.b_merchant merchanto (NOLOCK) ON merchanto.id = depot.parentid
) t
GROUP BY {group};");
            // #lce unions sale lines in the chosen dates with stock records up to enddate.
            // stock_nums is therefore the balance at enddate, and a depot and style with stock but
            // no sales still gets a row. stock_sale_rate is stock over sales: 300 / 100 gives
            // 3.00, and no sales give 0.
            sql.Execute(Dates(p));
            // The name of the @@temptable holding one row per group.
            return sql.TableName;
        }
        #endregion
    }
}
