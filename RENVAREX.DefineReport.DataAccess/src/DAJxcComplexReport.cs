/*
 * Builds a stock ledger report on SQL Server in steps that pass temp table names from one call to
 * the next. QueryMainReport sums quantities per depot, SKU and section into one result table.
 * QueryColumn gives each size in a section a numbered column name. QueryColumnNumber reads how
 * many columns each section has, and QueryData_Pivot spreads the sizes into those columns and
 * groups the rows by the layout named in filter_dtype. QueryColumnData returns the column mapping
 * of one section. The steps share the filter_* flags and the section labels such as 'A期初库存', so a
 * flag or label changed in one method must be changed in the others.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// The class has no fields. Each method gets its connection and parameters as arguments, so the
    /// only state carried between calls is the temp tables whose names the methods return and
    /// receive.
    /// </summary>
    public class DAJxcComplexReport
    {
        #region 复合型报表
        #region 查询
        /// <summary>
        /// 查询主数据集
        /// </summary>
        public string QueryMainReport(DbReport db, CloudParamEntity p)
        {
            // #dpt and #sty are built by these two calls and are referenced by name in the SQL
            // below, so they must be added before that text is appended.
            var s = new SqlBuilderEntity(db);

            // Every section in this method joins on #dpt. A depot that is not in #dpt therefore
            // adds no rows to any figure: opening, movement, closing or in transit.
            s.AddPowerDepot(p);
            // #sku is built from #sty a few statements later. Style filtering reaches every
            // section only through the SKU join on clothing_id.
            s.AddPowerStyle(p);

            // #temp is a long-format staging table. Each insert fills d_type and only its own
            // quantity column and leaves the rest NULL, so one row carries one section's figure.
            // #sku maps each clothing id in b_clothing to its style, colour and size, limited to
            // the styles in #sty.
            s.AppendLine(@"
IF OBJECT_ID('tempdb..#temp') <> 0 DROP TABLE #temp
CREATE TABLE #temp
(
  d_type VARCHAR(50) ,
  depot_id BIGINT NULL ,
  style_id BIGINT NULL ,
  color_id BIGINT NULL ,
  size_id BIGINT NULL ,
  qckc INT NULL ,
  --入库
  indepot INT NULL ,
  sellget INT NULL ,
  moveget INT NULL ,
  outindentget INT NULL ,
  --出库
  retail INT NULL ,
  outdepot INT NULL ,
  sellset INT NULL ,
  moveset INT NULL ,
  outindentset INT NULL ,
  --盘点
  inventory INT NULL ,
  qmkc INT NULL ,
  ztkc INT NULL,
  zckc INT NULL,

);

IF OBJECT_ID('tempdb..#sku')<>0 DROP TABLE #sku
SELECT a.id,a.style_id,a.color_id,a.size_id
INTO #sku
FROM dbo.b_clothing AS a
INNER JOIN #sty AS b ON a.style_id = b.id");

            // Opening stock filters on sure_date2, while the period extract further down filters
            // on sure_date. The two sections therefore read different date columns of
            // b_stock_records.
            if (p.Get("filter_qckc").ToBool())
            {
                // The opening stock is the signed sum of every stock record confirmed by
                // sure_date2 before filter_begdate. With inbound 10 and outbound 3 it gives 10 - 3
                // = 7.
                s.AppendLine(@"
--A期初库存
INSERT INTO #temp(d_type,depot_id,style_id,color_id,size_id,qckc)
SELECT 'A期初库存' AS d_type,a.depot_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.io_type * a.nums) AS nums
FROM b_stock_records AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #sku AS t2 ON a.clothing_id = t2.id
WHERE a.sure_date2 < @filter_begdate
GROUP BY a.depot_id,t2.style_id,t2.color_id,t2.size_id;");
            }
            // Either flag triggers this insert. The central-warehouse section later reads its
            // figures from the J期末库存 rows, so it needs the opening part of closing stock even when
            // closing stock itself is not shown. With only filter_zckc set, these J rows feed
            // nothing but zckc.
            if (p.Get("filter_qmkc").ToBool() || p.Get("filter_zckc").ToBool())
            {
                // This closing-stock insert takes the same rows as the opening stock, everything
                // confirmed before filter_begdate. Added to the period movement inserted further
                // down, the summed qmkc per SKU and depot comes out as opening plus net movement.
                s.AppendLine(@"
--J期末库存
INSERT INTO #temp(d_type,depot_id,style_id,color_id,size_id,qmkc)
SELECT 'J期末库存' AS d_type,a.depot_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.io_type * a.nums) AS nums
FROM b_stock_records AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #sku AS t2 ON a.clothing_id = t2.id
WHERE a.sure_date2 < @filter_begdate
GROUP BY a.depot_id,t2.style_id,t2.color_id,t2.size_id;");
            }

            // #temp_main holds every stock movement from filter_begdate through filter_enddate,
            // restricted to depots in #dpt and SKUs in #sku, so each section below reads one
            // shared extract. BETWEEN includes both ends, and the extra "sure_date >=
            // @filter_begdate" in each section repeats a condition that is already true.
            s.AppendLine(@"
IF OBJECT_ID('tempdb.dbo.#temp_main') <> 0 DROP TABLE #temp_main;
SELECT a.formtype,a.sure_date,a.depot_id,t2.style_id,t2.color_id,t2.size_id,a.io_type,a.nums
INTO #temp_main
FROM b_stock_records AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #sku AS t2 ON a.clothing_id = t2.id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate");

            // Each movement section is an optional INSERT that selects from #temp_main by
            // formtype. Turning a flag off leaves that statement out of the batch, and the section
            // later gets no columns at all.
            if (p.Get("filter_indepot").ToBool())
            {
                // Each movement section sums raw nums with no io_type sign, so all of its columns
                // hold positive quantities.
                s.AppendLine(@"
--B生产入库
INSERT INTO #temp(d_type,depot_id,style_id,color_id,size_id,indepot)
SELECT 'B生产入库' AS d_type,a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.nums) AS nums
FROM #temp_main AS a
WHERE a.formtype = 1 AND a.sure_date >= @filter_begdate
GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id;");
            }
            // Form type 2 goes into the outdepot column under the label C次品退货. That label and the
            // 'outdepot' prefix in QueryColumn and QueryColumnNumber must stay paired.
            if (p.Get("filter_outdepot").ToBool())
            {
                // When no form type 2 rows fall in the period, the INSERT adds nothing and
                // QueryColumnNumber records no count for C次品退货.
                s.AppendLine(@"
--C次品退货
INSERT INTO #temp(d_type,depot_id,style_id,color_id,size_id,outdepot)
SELECT 'C次品退货' AS d_type,a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.nums) AS nums
FROM #temp_main AS a
WHERE a.formtype = 2 AND a.sure_date >= @filter_begdate
GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id;");
            }
            // One flag produces two sections: form type 4 goes into sellset and form type 5 into
            // sellget, each with its own label. The later steps test filter_sell for both.
            if (p.Get("filter_sell").ToBool())
            {
                // Movements are grouped per depot and SKU. For example, two type 4 rows of 6 and 4
                // for the same depot, style, colour and size give one sellset row of 10.
                s.AppendLine(@"
--D商品发货
INSERT INTO #temp(d_type,depot_id,style_id,color_id,size_id,sellset)
SELECT 'D商品发货' AS d_type,a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.nums) AS nums
FROM #temp_main AS a
WHERE a.formtype = 4 AND a.sure_date >= @filter_begdate
GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id;");

                // The received side uses the same #temp_main rows keyed by form type 5. It is a
                // separate section with its own size numbering later on.
                s.AppendLine(@"
--D发货收货
INSERT INTO #temp(d_type,depot_id,style_id,color_id,size_id,sellget)
SELECT 'D发货收货' AS d_type,a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.nums) AS nums
FROM #temp_main AS a
WHERE a.formtype = 5 AND a.sure_date >= @filter_begdate
GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id;");
            }
            // filter_outindent also yields two sections: form type 10 into outindentset and form
            // type 11 into outindentget.
            if (p.Get("filter_outindent").ToBool())
            {
                // Like the other movement sections this sums raw nums, so returns show as positive
                // quantities in outindentset.
                s.AppendLine(@"
--E商品退货
INSERT INTO #temp(d_type,depot_id,style_id,color_id,size_id,outindentset)
SELECT 'E商品退货' AS d_type,a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.nums) AS nums
FROM #temp_main AS a
WHERE a.formtype = 10 AND a.sure_date >= @filter_begdate
GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id;");

                // The label E退货收货 must match the literal used in QueryColumn, QueryColumnNumber
                // and QueryData_Pivot, or the section drops out of the pivot.
                s.AppendLine(@"
--E退货收货
INSERT INTO #temp(d_type,depot_id,style_id,color_id,size_id,outindentget)
SELECT 'E退货收货' AS d_type,a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.nums) AS nums
FROM #temp_main AS a
WHERE a.formtype = 11 AND a.sure_date >= @filter_begdate
GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id;");
            }
            // Retail has a single section, fed by form type 12 only.
            if (p.Get("filter_retail").ToBool())
            {
                // Retail rows are summed per depot and SKU. Sales of 1, 2 and 2 for one SKU at one
                // depot give retail 5.
                s.AppendLine(@"
--F商品零售
INSERT INTO #temp(d_type,depot_id,style_id,color_id,size_id,retail)
SELECT 'F商品零售' AS d_type,a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.nums) AS nums
FROM #temp_main AS a
WHERE a.formtype = 12 AND a.sure_date >= @filter_begdate
GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id;");
            }
            // Outgoing and incoming transfers have separate flags, so either side can be shown
            // without the other.
            if (p.Get("filter_moveset").ToBool())
            {
                // Form types 6 and 8 both count as transfer out, and 7 and 9 both count as
                // transfer in, so a transfer is booked against each depot involved.
                s.AppendLine(@"
--G调拨发货
INSERT INTO #temp(d_type,depot_id,style_id,color_id,size_id,moveset)
SELECT 'G调拨发货' AS d_type,a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.nums) AS nums
FROM #temp_main AS a
WHERE a.formtype IN (6,8) AND a.sure_date >= @filter_begdate
GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id;");
            }
            // Form types 7 and 9 are summed together. Five units of type 7 and three of type 9 for
            // the same depot and SKU give moveget 8.
            if (p.Get("filter_moveget").ToBool())
            {
                s.AppendLine(@"
--H调拨收货
INSERT INTO #temp(d_type,depot_id,style_id,color_id,size_id,moveget)
SELECT 'H调拨收货' AS d_type,a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.nums) AS nums
FROM #temp_main AS a
WHERE a.formtype IN (7,9) AND a.sure_date >= @filter_begdate
GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id;");
            }
            // Stock-count rows use form type 13 and sum raw nums without io_type, like the other
            // movement sections.
            if (p.Get("filter_inventory").ToBool())
            {
                s.AppendLine(@"
--I商品盘点
INSERT INTO #temp(d_type,depot_id,style_id,color_id,size_id,inventory)
SELECT 'I商品盘点' AS d_type,a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.nums) AS nums
FROM #temp_main AS a
WHERE a.formtype = 13 AND a.sure_date >= @filter_begdate
GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id;");
            }

            // Closing stock is always inserted here, whatever filter_qmkc says, as the sum of
            // io_type times nums over the period rows in #temp_main; io_type carries the sign, so
            // inbound rows add and outbound rows subtract.
            s.AppendLine(@"
--J期末库存
INSERT INTO #temp(d_type,depot_id,style_id,color_id,size_id,qmkc)
SELECT 'J期末库存' AS d_type,a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.io_type * a.nums) AS nums
FROM #temp_main AS a
GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id;");

            // Both J期末库存 inserts have run by this point, so zckc for a depot with b_depot.d_type 0
            // is opening plus period movement. For example, opening 7 and period net -2 give zckc
            // 5.
            if (p.Get("filter_zckc").ToBool())
            {
                // The central-warehouse figure reads from #temp itself and must therefore come
                // after every closing-stock insert above it. It keeps only closing-stock rows
                // whose depot has b_depot.d_type 0, and it picks up the in-transit rows added to
                // J期末库存 only when those are appended before this point.
                s.AppendLine(@"
--L总仓库存
INSERT INTO #temp(d_type,depot_id,style_id,color_id,size_id,zckc)
SELECT 'L总仓库存' AS d_type,a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.qmkc) AS nums
FROM #temp AS a
INNER JOIN b_depot AS b ON a.depot_id = b.id
WHERE b.d_type = 0 AND a.d_type = 'J期末库存'
GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id;");
            }

            // In-transit data comes from view_stock_transport, not b_stock_records, and is bounded
            // only by filter_enddate. It therefore does not depend on filter_begdate.
            if (p.Get("filter_qmkc").ToBool())
            {
                // A goods-in-transit row counts when it was sent by the end date and was either
                // never received or received after the end date. Both this block and its column
                // are controlled by filter_qmkc.
                s.AppendLine(@"
--在途库存
IF OBJECT_ID('tempdb..#temp_ztkc') <> 0 DROP TABLE #temp_ztkc
SELECT a.depot_id,t2.style_id,t2.color_id,t2.size_id,SUM(a.nums) AS zt_nums
INTO #temp_ztkc
FROM dbo.view_stock_transport AS a
INNER JOIN #dpt AS t1 ON a.depot_id = t1.id
INNER JOIN #sku AS t2 ON a.clothing_id = t2.id
WHERE a.sure_date <= @filter_enddate AND (a.get_sure = 0 OR a.getsure_date > @filter_enddate)
GROUP BY a.depot_id,t2.style_id,t2.color_id,t2.size_id;");
                // The in-transit sums go into #temp as K在途库存 rows in the ztkc column. #temp_ztkc
                // stays in place for the optional closing-stock insert that follows.
                s.AppendLine(@"
--K在途库存
INSERT INTO #temp(d_type,depot_id,style_id,color_id,size_id,ztkc)
SELECT 'K在途库存' AS d_type,a.depot_id,a.style_id,a.color_id,a.size_id,a.zt_nums
FROM #temp_ztkc AS a");
                // For example, with closing stock 20 and 4 in transit for one SKU and depot, qmkc
                // shows 24 when filter_qmkcinztkc is set and 20 when it is not; ztkc shows 4
                // either way.
                if (p.Get("filter_qmkcinztkc").ToBool())
                {
                    // When filter_qmkcinztkc is set, in-transit quantities are also added to
                    // closing stock, so qmkc_total already contains them.
                    s.AppendLine(@"
INSERT INTO #temp(d_type,depot_id,style_id,color_id,size_id,qmkc)
SELECT 'J期末库存' AS d_type,a.depot_id,a.style_id,a.color_id,a.size_id,a.zt_nums
FROM #temp_ztkc AS a");
                }
            }

            // The result table name comes from the builder's @@temptable placeholder, and the
            // caller passes it into QueryColumn and QueryData_Pivot as temp1.
            s.AppendLine(@"
SELECT * 
INTO @@temptable
FROM #temp 
ORDER BY d_type");
            // The two dates are the only parameters. The property names match @filter_begdate and
            // @filter_enddate in the text, and every temp table built above is used within this
            // one Execute call.
            s.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            // The results stay in the table named here and the method returns no rows itself. A
            // caller that loses this name cannot reach the data.
            return s.TableName;
        }

        /// <summary>
        /// 动态查询列
        /// </summary>
        public string QueryColumn(DbReport db, string temp1, CloudParamEntity p)
        {
            // temp1 is put into the SQL as a table name, not as a parameter, so it must be exactly
            // the name that QueryMainReport returned.
            var s = new SqlBuilderEntity(db);

            // The size of each section is turned into a numbered column name; for example, sizes
            // with showorder 3, 1 and 5 become retail2, retail1 and retail3. The numbering runs
            // separately for each d_type, so one size_id can receive a different number in each
            // section.
            s.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_col') <> 0 DROP TABLE #temp_col
CREATE TABLE #temp_col
(
  d_type VARCHAR(50) NULL,
  size_id BIGINT NULL ,
  sizeid VARCHAR(50) NULL ,
  col_field VARCHAR(20) NULL
);

IF OBJECT_ID('tempdb..#temp') <> 0 DROP TABLE #temp
SELECT a.d_type,a.size_id,b.sizeid,b.showorder
INTO #temp
FROM " + temp1 + @" AS a
INNER JOIN dbo.b_size AS b ON a.size_id = b.id");
            // Every d_type label used in a WHERE here must exactly match a label written in
            // QueryMainReport, or that section gets no columns.
            if (p.Get("filter_qckc").ToBool())
            {
                // GROUP BY collapses the many depot and style rows of a section into one row per
                // size, so ROW_NUMBER counts distinct sizes. Three sizes give qckc1 to qckc3.
                // Sizes that share a showorder get consecutive numbers in no fixed order between
                // them.
                s.AppendLine(@"
INSERT INTO #temp_col(d_type,size_id,sizeid,col_field)
SELECT a.d_type,a.size_id,a.sizeid,'qckc'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
FROM #temp AS a
WHERE a.d_type = 'A期初库存'
GROUP BY a.d_type,a.size_id,a.sizeid,a.showorder
ORDER BY a.d_type,a.showorder,a.sizeid");
            }
            // Each section has its own IF and its own ROW_NUMBER, so the numbering starts again at
            // 1 for every label.
            if (p.Get("filter_indepot").ToBool())
            {
                // The numbers come from the ORDER BY inside ROW_NUMBER, not from the trailing
                // ORDER BY of the INSERT.
                s.AppendLine(@"
INSERT INTO #temp_col(d_type,size_id,sizeid,col_field)
SELECT a.d_type,a.size_id,a.sizeid,'indepot'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
FROM #temp AS a
WHERE a.d_type = 'B生产入库'
GROUP BY a.d_type,a.size_id,a.sizeid,a.showorder
ORDER BY a.d_type,a.showorder,a.sizeid");
            }
            // The 'outdepot' prefix has 8 characters, which QueryColumnNumber strips off to read
            // the number back.
            if (p.Get("filter_outdepot").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_col(d_type,size_id,sizeid,col_field)
SELECT a.d_type,a.size_id,a.sizeid,'outdepot'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
FROM #temp AS a
WHERE a.d_type = 'C次品退货'
GROUP BY a.d_type,a.size_id,a.sizeid,a.showorder
ORDER BY a.d_type,a.showorder,a.sizeid");
            }
            // The two shipment sections are numbered separately, so a size that appears only in
            // received rows can be sellget1 and have no sellset column.
            if (p.Get("filter_sell").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_col(d_type,size_id,sizeid,col_field)
SELECT a.d_type,a.size_id,a.sizeid,'sellset'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
FROM #temp AS a
WHERE a.d_type = 'D商品发货'
GROUP BY a.d_type,a.size_id,a.sizeid,a.showorder
ORDER BY a.d_type,a.showorder,a.sizeid");

                // The 'sellget' prefix has 7 characters, the same length as 'sellset', and
                // QueryColumnNumber relies on that length for both.
                s.AppendLine(@"
INSERT INTO #temp_col(d_type,size_id,sizeid,col_field)
SELECT a.d_type,a.size_id,a.sizeid,'sellget'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
FROM #temp AS a
WHERE a.d_type = 'D发货收货'
GROUP BY a.d_type,a.size_id,a.sizeid,a.showorder
ORDER BY a.d_type,a.showorder,a.sizeid");
            }
            // 'outindentset' and 'outindentget' both have 12 characters, which matches the single
            // length QueryColumnNumber uses for the two return sections.
            if (p.Get("filter_outindent").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_col(d_type,size_id,sizeid,col_field)
SELECT a.d_type,a.size_id,a.sizeid,'outindentset'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
FROM #temp AS a
WHERE a.d_type = 'E商品退货'
GROUP BY a.d_type,a.size_id,a.sizeid,a.showorder
ORDER BY a.d_type,a.showorder,a.sizeid");

                // Only sizes that have received-return rows in temp1 get an outindentget column. A
                // size with nothing returned in the period has no column here.
                s.AppendLine(@"
INSERT INTO #temp_col(d_type,size_id,sizeid,col_field)
SELECT a.d_type,a.size_id,a.sizeid,'outindentget'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
FROM #temp AS a
WHERE a.d_type = 'E退货收货'
GROUP BY a.d_type,a.size_id,a.sizeid,a.showorder
ORDER BY a.d_type,a.showorder,a.sizeid");
            }
            // For example, sizes with showorder 2 and 7 in the retail rows become retail1 and
            // retail2, whatever their size_id values are.
            if (p.Get("filter_retail").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_col(d_type,size_id,sizeid,col_field)
SELECT a.d_type,a.size_id,a.sizeid,'retail'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
FROM #temp AS a
WHERE a.d_type = 'F商品零售'
GROUP BY a.d_type,a.size_id,a.sizeid,a.showorder
ORDER BY a.d_type,a.showorder,a.sizeid");
            }
            // The 'moveset' prefix has 7 characters, matching the length used for G调拨发货 in
            // QueryColumnNumber.
            if (p.Get("filter_moveset").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_col(d_type,size_id,sizeid,col_field)
SELECT a.d_type,a.size_id,a.sizeid,'moveset'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
FROM #temp AS a
WHERE a.d_type = 'G调拨发货'
GROUP BY a.d_type,a.size_id,a.sizeid,a.showorder
ORDER BY a.d_type,a.showorder,a.sizeid");
            }
            // The 'moveget' prefix is 7 characters long as well. Its numbering is independent of
            // moveset even when both sections hold the same sizes.
            if (p.Get("filter_moveget").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_col(d_type,size_id,sizeid,col_field)
SELECT a.d_type,a.size_id,a.sizeid,'moveget'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
FROM #temp AS a
WHERE a.d_type = 'H调拨收货'
GROUP BY a.d_type,a.size_id,a.sizeid,a.showorder
ORDER BY a.d_type,a.showorder,a.sizeid");
            }
            // The 'inventory' prefix has 9 characters. Sizes counted in stock-count rows get
            // inventory1 upward in showorder order.
            if (p.Get("filter_inventory").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_col(d_type,size_id,sizeid,col_field)
SELECT a.d_type,a.size_id,a.sizeid,'inventory'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
FROM #temp AS a
WHERE a.d_type = 'I商品盘点'
GROUP BY a.d_type,a.size_id,a.sizeid,a.showorder
ORDER BY a.d_type,a.showorder,a.sizeid");
            }
            // The closing-stock and in-transit columns are both controlled by filter_qmkc, the
            // same flag that builds those sections in QueryMainReport.
            if (p.Get("filter_qmkc").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_col(d_type,size_id,sizeid,col_field)
SELECT a.d_type,a.size_id,a.sizeid,'qmkc'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
FROM #temp AS a
WHERE a.d_type = 'J期末库存'
GROUP BY a.d_type,a.size_id,a.sizeid,a.showorder
ORDER BY a.d_type,a.showorder,a.sizeid");
            }
            // In-transit columns come only from K在途库存 rows. Those exist only when filter_qmkc was
            // on in QueryMainReport.
            if (p.Get("filter_qmkc").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_col(d_type,size_id,sizeid,col_field)
SELECT a.d_type,a.size_id,a.sizeid,'ztkc'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
FROM #temp AS a
WHERE a.d_type = 'K在途库存'
GROUP BY a.d_type,a.size_id,a.sizeid,a.showorder
ORDER BY a.d_type,a.showorder,a.sizeid");
            }
            // L总仓库存 rows exist only when filter_zckc was on in QueryMainReport, so the flag must
            // have the same value in both calls.
            if (p.Get("filter_zckc").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_col(d_type,size_id,sizeid,col_field)
SELECT a.d_type,a.size_id,a.sizeid,'zckc'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field
FROM #temp AS a
WHERE a.d_type = 'L总仓库存'
GROUP BY a.d_type,a.size_id,a.sizeid,a.showorder
ORDER BY a.d_type,a.showorder,a.sizeid");
            }

            // This table is the temp2 used by QueryColumnNumber and QueryData_Pivot.
            s.AppendLine(@"
SELECT * 
INTO @@temptable 
FROM #temp_col");
            // No parameters are needed because temp1 is already written into the text.
            s.Execute(new { });
            // The name returned here is the mapping table that QueryColumnNumber, QueryColumnData
            // and QueryData_Pivot read as temp2.
            return s.TableName;
        }

        /// <summary>
        /// 动态查询列数
        /// </summary>
        public DbArray QueryColumnNumber(DbReport db, string temp2, CloudParamEntity p)
        {
            // Unlike the two table-building methods, this one uses a plain StringBuilder and
            // db.Query. It creates no result table and returns the rows of #temp_number directly.
            var s = new StringBuilder();
            // For each section this reads the highest column number, stripping the field prefix by
            // its length, for example 'retail' has 6 characters, so retail12 becomes 12. Each
            // length below must match the prefix string used in QueryColumn.
            s.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_number') <> 0 DROP TABLE #temp_number
CREATE TABLE #temp_number
(
  d_type VARCHAR(50) NULL,
  number INT NULL
);");
            // The CAST to INT makes the sort numeric, so qckc10 ranks above qckc9; a text sort
            // would put qckc9 first.
            if (p.Get("filter_qckc").ToBool())
            {
                // TOP 1 with a descending order gives the number of size columns. When a section
                // has no rows nothing is inserted, and the pivot then treats that section as
                // having zero columns.
                s.AppendLine(@"
INSERT INTO #temp_number(d_type, number)
SELECT TOP 1 a.d_type,CAST(RIGHT(col_field, LEN(col_field) - 4) AS INT) AS number
FROM " + temp2 + @" AS a
WHERE a.d_type = 'A期初库存'
ORDER BY CAST(RIGHT(col_field, LEN(col_field) - 4) AS INT) DESC");
            }
            // 'indepot' has 7 characters. indepot4 therefore becomes RIGHT('indepot4', 1), which
            // is 4.
            if (p.Get("filter_indepot").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_number(d_type, number)
SELECT TOP 1 a.d_type,CAST(RIGHT(col_field, LEN(col_field) - 7) AS INT) AS number
FROM " + temp2 + @" AS a
WHERE a.d_type = 'B生产入库'
ORDER BY CAST(RIGHT(col_field, LEN(col_field) - 7) AS INT) DESC");
            }
            // 'outdepot' has 8 characters. outdepot12 has length 10, so RIGHT keeps 2 characters
            // and gives 12.
            if (p.Get("filter_outdepot").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_number(d_type, number)
SELECT TOP 1 a.d_type,CAST(RIGHT(col_field, LEN(col_field) - 8) AS INT) AS number
FROM " + temp2 + @" AS a
WHERE a.d_type = 'C次品退货'
ORDER BY CAST(RIGHT(col_field, LEN(col_field) - 8) AS INT) DESC");
            }
            // Each of the two shipment sections gets its own row in #temp_number, so one of them
            // can have columns while the other has none.
            if (p.Get("filter_sell").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_number(d_type, number)
SELECT TOP 1 a.d_type,CAST(RIGHT(col_field, LEN(col_field) - 7) AS INT) AS number
FROM " + temp2 + @" AS a
WHERE a.d_type = 'D商品发货'
ORDER BY CAST(RIGHT(col_field, LEN(col_field) - 7) AS INT) DESC");

                s.AppendLine(@"
INSERT INTO #temp_number(d_type, number)
SELECT TOP 1 a.d_type,CAST(RIGHT(col_field, LEN(col_field) - 7) AS INT) AS number
FROM " + temp2 + @" AS a
WHERE a.d_type = 'D发货收货'
ORDER BY CAST(RIGHT(col_field, LEN(col_field) - 7) AS INT) DESC");
            }
            // Both return sections strip 12 characters, matching the length of 'outindentset' and
            // 'outindentget'.
            if (p.Get("filter_outindent").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_number(d_type, number)
SELECT TOP 1 a.d_type,CAST(RIGHT(col_field, LEN(col_field) - 12) AS INT) AS number
FROM " + temp2 + @" AS a
WHERE a.d_type = 'E商品退货'
ORDER BY CAST(RIGHT(col_field, LEN(col_field) - 12) AS INT) DESC");

                s.AppendLine(@"
INSERT INTO #temp_number(d_type, number)
SELECT TOP 1 a.d_type,CAST(RIGHT(col_field, LEN(col_field) - 12) AS INT) AS number
FROM " + temp2 + @" AS a
WHERE a.d_type = 'E退货收货'
ORDER BY CAST(RIGHT(col_field, LEN(col_field) - 12) AS INT) DESC");
            }
            // 'retail' is 6 characters. retail3 has length 7, so RIGHT keeps 1 character and gives
            // 3.
            if (p.Get("filter_retail").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_number(d_type, number)
SELECT TOP 1 a.d_type,CAST(RIGHT(col_field, LEN(col_field) - 6) AS INT) AS number
FROM " + temp2 + @" AS a
WHERE a.d_type = 'F商品零售'
ORDER BY CAST(RIGHT(col_field, LEN(col_field) - 6) AS INT) DESC");
            }
            // Outgoing transfers strip 7 characters for 'moveset'.
            if (p.Get("filter_moveset").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_number(d_type, number)
SELECT TOP 1 a.d_type,CAST(RIGHT(col_field, LEN(col_field) - 7) AS INT) AS number
FROM " + temp2 + @" AS a
WHERE a.d_type = 'G调拨发货'
ORDER BY CAST(RIGHT(col_field, LEN(col_field) - 7) AS INT) DESC");
            }
            // Incoming transfers strip 7 characters for 'moveget'.
            if (p.Get("filter_moveget").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_number(d_type, number)
SELECT TOP 1 a.d_type,CAST(RIGHT(col_field, LEN(col_field) - 7) AS INT) AS number
FROM " + temp2 + @" AS a
WHERE a.d_type = 'H调拨收货'
ORDER BY CAST(RIGHT(col_field, LEN(col_field) - 7) AS INT) DESC");
            }
            // 'inventory' is 9 characters, so inventory2, of length 10, leaves 1 character.
            if (p.Get("filter_inventory").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_number(d_type, number)
SELECT TOP 1 a.d_type,CAST(RIGHT(col_field, LEN(col_field) - 9) AS INT) AS number
FROM " + temp2 + @" AS a
WHERE a.d_type = 'I商品盘点'
ORDER BY CAST(RIGHT(col_field, LEN(col_field) - 9) AS INT) DESC");
            }
            // Closing stock and in transit are both gated by filter_qmkc and both strip 4
            // characters, the length of 'qmkc' and 'ztkc'.
            if (p.Get("filter_qmkc").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_number(d_type, number)
SELECT TOP 1 a.d_type,CAST(RIGHT(col_field, LEN(col_field) - 4) AS INT) AS number
FROM " + temp2 + @" AS a
WHERE a.d_type = 'J期末库存'
ORDER BY CAST(RIGHT(col_field, LEN(col_field) - 4) AS INT) DESC");
            }
            if (p.Get("filter_qmkc").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_number(d_type, number)
SELECT TOP 1 a.d_type,CAST(RIGHT(col_field, LEN(col_field) - 4) AS INT) AS number
FROM " + temp2 + @" AS a
WHERE a.d_type = 'K在途库存'
ORDER BY CAST(RIGHT(col_field, LEN(col_field) - 4) AS INT) DESC");
            }
            // 'zckc' is 4 characters. The row is added only when filter_zckc is on and temp2 holds
            // L总仓库存 mappings.
            if (p.Get("filter_zckc").ToBool())
            {
                s.AppendLine(@"
INSERT INTO #temp_number(d_type, number)
SELECT TOP 1 a.d_type,CAST(RIGHT(col_field, LEN(col_field) - 4) AS INT) AS number
FROM " + temp2 + @" AS a
WHERE a.d_type = 'L总仓库存'
ORDER BY CAST(RIGHT(col_field, LEN(col_field) - 4) AS INT) DESC");
            }

            // The output has at most one row per enabled section, with d_type and number.
            // QueryData_Pivot looks these rows up by label.
            s.AppendLine(@"SELECT * FROM #temp_number");
            // The empty anonymous object passes no parameters, because temp2 is part of the text.
            return db.Query(s.ToString(), new { });
        }

        /// <summary>
        /// 动态查询列数据
        /// </summary>
        public DbArray QueryColumnData(DbReport db, string temp2, string d_type)
        {
            // Returns every column mapping for one section, which lets the caller label each
            // numbered size column.
            var s = new StringBuilder();
            s.AppendLine(@"
SELECT * 
FROM " + temp2 + @" AS a 
WHERE a.d_type = @d_type");
            // d_type is bound as a parameter, while temp2 is joined into the text as a table name.
            return db.Query(s.ToString(), new { d_type = d_type });
        }

        /// <summary>
        /// 查询主数据集（Pivot）
        /// </summary>
        public string QueryData_Pivot(DbReport db, string temp1, string temp2, DbArray arr_number, CloudParamEntity p)
        {
            // arr_number must be built from the same temp2 that is passed here. Otherwise the
            // numbered names created below will not match the col_field values in the PIVOT IN
            // lists.
            var s = new SqlBuilderEntity(db);

            // #temp_pivot starts with the grouping keys only. Each enabled section widens it with
            // ALTER TABLE before inserting, so its final shape depends on which sections had data.
            s.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_pivot') <> 0 DROP TABLE #temp_pivot;
CREATE TABLE #temp_pivot
(
  depot_id BIGINT NULL ,
  style_id BIGINT NULL ,
  color_id BIGINT NULL 
);");

            // outputColumns gathers the output column names and sumColumns the aggregate expressions for all enabled
            // sections. Both start with a comma so they can be placed directly after the fixed
            // grouping columns in the final SELECT.
            var outputColumns = "";
            // For example, with two qckc columns and one retail column, outputColumns ends as
            // ',qckc1,qckc2,qckc_total,retail1,retail_total', and sumColumns holds the matching
            // SUM expressions in the same order.
            var sumColumns = "";

            // 期初库存
            if (p.Get("filter_qckc").ToBool())
            {
                // A missing entry in arr_number gives 0, and then the section adds no columns and
                // is left out of the output entirely.
                var number = (from x in arr_number where x.GetString("d_type") == "A期初库存" select x).Count() == 0 ? 0 : (from x in arr_number where x.GetString("d_type") == "A期初库存" select x).First().GetInt32("number");
                // number is the highest column index for the section. For example, 3 leads to
                // qckc1, qckc2, qckc3 and qckc_total.
                if (number != 0)
                {
                    var sectionColumns = "qckc1";
                    // ISNULL with a NULL replacement returns the column unchanged. SUM therefore
                    // skips sizes that had no row, and a column stays NULL when nothing filled it.
                    var sectionSums = "SUM(ISNULL(qckc1,null)) AS qckc1";
                    // Columns are added one by one with ALTER TABLE so that #temp_pivot has
                    // exactly number size columns plus a total for this section, named to match
                    // the col_field values in temp2.
                    s.AppendLine("ALTER TABLE #temp_pivot ADD qckc1 INT;");
                    // The loop starts at 2 because column 1 was added above. With number equal to
                    // 1 the loop adds nothing.
                    for (int i = 2; i <= number; i++)
                    {
                        sectionColumns += ",qckc" + i;
                        sectionSums += ",SUM(ISNULL(qckc" + i + ",null)) AS qckc" + i;
                        s.AppendLine("ALTER TABLE #temp_pivot ADD qckc" + i + " INT;");
                    }

                    // The total column is written by name in the INSERT list after sectionColumns.
                    // It sits outside the PIVOT IN list and keeps the sum carried from sub.
                    s.AppendLine("ALTER TABLE #temp_pivot ADD qckc_total INT;");
                    sectionSums += ",SUM(qckc_total) AS qckc_total";
                    // The join to temp2 is on size_id alone. Because one size_id appears once for
                    // each section in temp2, the sub rows can also carry col_field values from
                    // other sections; the PIVOT IN list keeps only this section's names. Each
                    // section inserts separate rows into #temp_pivot, and the final summary SUM
                    // folds them together.
                    s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.qckc) AS qckc,SUM(a.qckc) AS qckc_total,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
    WHERE a.d_type = 'A期初库存'
	GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id,b.col_field
)
INSERT INTO #temp_pivot(depot_id,style_id,color_id," + sectionColumns + @",qckc_total)
SELECT depot_id,style_id,color_id," + sectionSums + @"
FROM sub a
PIVOT(SUM(qckc) FOR col_field IN(" + sectionColumns + @")) AS t1
GROUP BY depot_id,style_id,color_id;");
                    // Sections add their names in the order of these blocks, A through L, so that
                    // is the order of section columns in the final output.
                    outputColumns += "," + sectionColumns + ",qckc_total";
                    sumColumns += "," + sectionSums;
                }
            }

            // 生产入库
            if (p.Get("filter_indepot").ToBool())
            {
                // Same lookup for B生产入库. The LINQ query is enumerated twice, once to count and
                // once to read the first match.
                var number = (from x in arr_number where x.GetString("d_type") == "B生产入库" select x).Count() == 0 ? 0 : (from x in arr_number where x.GetString("d_type") == "B生产入库" select x).First().GetInt32("number");
                if (number != 0)
                {
                    var sectionColumns = "indepot1";
                    var sectionSums = "SUM(ISNULL(indepot1,null)) AS indepot1";
                    s.AppendLine("ALTER TABLE #temp_pivot ADD indepot1 INT;");
                    for (int i = 2; i <= number; i++)
                    {
                        sectionColumns += ",indepot" + i;
                        sectionSums += ",SUM(ISNULL(indepot" + i + ",null)) AS indepot" + i;
                        s.AppendLine("ALTER TABLE #temp_pivot ADD indepot" + i + " INT;");
                    }

                    s.AppendLine("ALTER TABLE #temp_pivot ADD indepot_total INT;");
                    sectionSums += ",SUM(indepot_total) AS indepot_total";
                    // sub sums the section's column per size and col_field. The PIVOT then places
                    // each sum in the column named by col_field, and the outer GROUP BY merges the
                    // sizes into one row per depot, style and colour.
                    s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.indepot) AS indepot,SUM(a.indepot) AS indepot_total,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
    WHERE a.d_type = 'B生产入库'
	GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id,b.col_field
)
INSERT INTO #temp_pivot(depot_id,style_id,color_id," + sectionColumns + @",indepot_total)
SELECT depot_id,style_id,color_id," + sectionSums + @"
FROM sub a
PIVOT(SUM(indepot) FOR col_field IN(" + sectionColumns + @")) AS t1
GROUP BY depot_id,style_id,color_id;");
                    // The indepot names are appended only when number is not 0, so a section with
                    // no data leaves no trace in the final SELECT.
                    outputColumns += "," + sectionColumns + ",indepot_total";
                    sumColumns += "," + sectionSums;
                }
            }

            // 次品退货
            if (p.Get("filter_outdepot").ToBool())
            {
                // A missing C次品退货 row in arr_number gives 0 and skips this block, including its
                // ALTER TABLE statements.
                var number = (from x in arr_number where x.GetString("d_type") == "C次品退货" select x).Count() == 0 ? 0 : (from x in arr_number where x.GetString("d_type") == "C次品退货" select x).First().GetInt32("number");
                if (number != 0)
                {
                    var sectionColumns = "outdepot1";
                    var sectionSums = "SUM(ISNULL(outdepot1,null)) AS outdepot1";
                    s.AppendLine("ALTER TABLE #temp_pivot ADD outdepot1 INT;");
                    for (int i = 2; i <= number; i++)
                    {
                        sectionColumns += ",outdepot" + i;
                        sectionSums += ",SUM(ISNULL(outdepot" + i + ",null)) AS outdepot" + i;
                        s.AppendLine("ALTER TABLE #temp_pivot ADD outdepot" + i + " INT;");
                    }

                    s.AppendLine("ALTER TABLE #temp_pivot ADD outdepot_total INT;");
                    sectionSums += ",SUM(outdepot_total) AS outdepot_total";
                    // The IN list is built from the same sectionColumns string as the ALTER TABLE
                    // statements, so every pivot target column exists in #temp_pivot.
                    s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.outdepot) AS outdepot,SUM(a.outdepot) AS outdepot_total,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
    WHERE a.d_type = 'C次品退货'
	GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id,b.col_field
)
INSERT INTO #temp_pivot(depot_id,style_id,color_id," + sectionColumns + @",outdepot_total)
SELECT depot_id,style_id,color_id," + sectionSums + @"
FROM sub a
PIVOT(SUM(outdepot) FOR col_field IN(" + sectionColumns + @")) AS t1
GROUP BY depot_id,style_id,color_id;");
                    outputColumns += "," + sectionColumns + ",outdepot_total";
                    sumColumns += "," + sectionSums;
                }
            }

            // 商品发货
            if (p.Get("filter_sell").ToBool())
            {
                // The D商品发货 count decides how many sellset columns exist. A size numbered above
                // that count in temp2 would find no target column.
                var number = (from x in arr_number where x.GetString("d_type") == "D商品发货" select x).Count() == 0 ? 0 : (from x in arr_number where x.GetString("d_type") == "D商品发货" select x).First().GetInt32("number");
                if (number != 0)
                {
                    var sectionColumns = "sellset1";
                    var sectionSums = "SUM(ISNULL(sellset1,null)) AS sellset1";
                    s.AppendLine("ALTER TABLE #temp_pivot ADD sellset1 INT;");
                    for (int i = 2; i <= number; i++)
                    {
                        sectionColumns += ",sellset" + i;
                        sectionSums += ",SUM(ISNULL(sellset" + i + ",null)) AS sellset" + i;
                        s.AppendLine("ALTER TABLE #temp_pivot ADD sellset" + i + " INT;");
                    }

                    s.AppendLine("ALTER TABLE #temp_pivot ADD sellset_total INT;");
                    sectionSums += ",SUM(sellset_total) AS sellset_total";
                    // Shipments are pivoted from the sellset column of temp1. The received rows of
                    // the same flag are handled in the next block.
                    s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.sellset) AS sellset,SUM(a.sellset) AS sellset_total,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
    WHERE a.d_type = 'D商品发货'
	GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id,b.col_field
)
INSERT INTO #temp_pivot(depot_id,style_id,color_id," + sectionColumns + @",sellset_total)
SELECT depot_id,style_id,color_id," + sectionSums + @"
FROM sub a
PIVOT(SUM(sellset) FOR col_field IN(" + sectionColumns + @")) AS t1
GROUP BY depot_id,style_id,color_id;");
                    outputColumns += "," + sectionColumns + ",sellset_total";
                    sumColumns += "," + sectionSums;
                }
            }

            // 发货收货
            if (p.Get("filter_sell").ToBool())
            {
                // The shipment-received section uses the filter_sell flag, the same one as
                // shipments, matching how QueryMainReport fills it.
                var number = (from x in arr_number where x.GetString("d_type") == "D发货收货" select x).Count() == 0 ? 0 : (from x in arr_number where x.GetString("d_type") == "D发货收货" select x).First().GetInt32("number");
                // The received section can be skipped on its own when its count is 0, even while
                // sellset columns are produced.
                if (number != 0)
                {
                    var sectionColumns = "sellget1";
                    var sectionSums = "SUM(ISNULL(sellget1,null)) AS sellget1";
                    s.AppendLine("ALTER TABLE #temp_pivot ADD sellget1 INT;");
                    for (int i = 2; i <= number; i++)
                    {
                        sectionColumns += ",sellget" + i;
                        sectionSums += ",SUM(ISNULL(sellget" + i + ",null)) AS sellget" + i;
                        s.AppendLine("ALTER TABLE #temp_pivot ADD sellget" + i + " INT;");
                    }

                    s.AppendLine("ALTER TABLE #temp_pivot ADD sellget_total INT;");
                    sectionSums += ",SUM(sellget_total) AS sellget_total";
                    s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.sellget) AS sellget,SUM(a.sellget) AS sellget_total,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
    WHERE a.d_type = 'D发货收货'
	GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id,b.col_field
)
INSERT INTO #temp_pivot(depot_id,style_id,color_id," + sectionColumns + @",sellget_total)
SELECT depot_id,style_id,color_id," + sectionSums + @"
FROM sub a
PIVOT(SUM(sellget) FOR col_field IN(" + sectionColumns + @")) AS t1
GROUP BY depot_id,style_id,color_id;");
                    outputColumns += "," + sectionColumns + ",sellget_total";
                    sumColumns += "," + sectionSums;
                }
            }

            // 商品退货
            if (p.Get("filter_outindent").ToBool())
            {
                // The E商品退货 lookup works the same way. Its columns carry the 'outindentset'
                // prefix, which matches QueryColumn.
                var number = (from x in arr_number where x.GetString("d_type") == "E商品退货" select x).Count() == 0 ? 0 : (from x in arr_number where x.GetString("d_type") == "E商品退货" select x).First().GetInt32("number");
                if (number != 0)
                {
                    var sectionColumns = "outindentset1";
                    var sectionSums = "SUM(ISNULL(outindentset1,null)) AS outindentset1";
                    s.AppendLine("ALTER TABLE #temp_pivot ADD outindentset1 INT;");
                    for (int i = 2; i <= number; i++)
                    {
                        sectionColumns += ",outindentset" + i;
                        sectionSums += ",SUM(ISNULL(outindentset" + i + ",null)) AS outindentset" + i;
                        s.AppendLine("ALTER TABLE #temp_pivot ADD outindentset" + i + " INT;");
                    }

                    s.AppendLine("ALTER TABLE #temp_pivot ADD outindentset_total INT;");
                    sectionSums += ",SUM(outindentset_total) AS outindentset_total";
                    s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.outindentset) AS outindentset,SUM(a.outindentset) AS outindentset_total,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
    WHERE a.d_type = 'E商品退货'
	GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id,b.col_field
)
INSERT INTO #temp_pivot(depot_id,style_id,color_id," + sectionColumns + @",outindentset_total)
SELECT depot_id,style_id,color_id," + sectionSums + @"
FROM sub a
PIVOT(SUM(outindentset) FOR col_field IN(" + sectionColumns + @")) AS t1
GROUP BY depot_id,style_id,color_id;");
                    outputColumns += "," + sectionColumns + ",outindentset_total";
                    sumColumns += "," + sectionSums;
                }
            }

            // 退货收货
            if (p.Get("filter_outindent").ToBool())
            {
                // The E退货收货 block follows; a count of 0 leaves out both its size columns and its
                // outindentget_total.
                var number = (from x in arr_number where x.GetString("d_type") == "E退货收货" select x).Count() == 0 ? 0 : (from x in arr_number where x.GetString("d_type") == "E退货收货" select x).First().GetInt32("number");
                if (number != 0)
                {
                    var sectionColumns = "outindentget1";
                    var sectionSums = "SUM(ISNULL(outindentget1,null)) AS outindentget1";
                    s.AppendLine("ALTER TABLE #temp_pivot ADD outindentget1 INT;");
                    for (int i = 2; i <= number; i++)
                    {
                        sectionColumns += ",outindentget" + i;
                        sectionSums += ",SUM(ISNULL(outindentget" + i + ",null)) AS outindentget" + i;
                        s.AppendLine("ALTER TABLE #temp_pivot ADD outindentget" + i + " INT;");
                    }

                    s.AppendLine("ALTER TABLE #temp_pivot ADD outindentget_total INT;");
                    sectionSums += ",SUM(outindentget_total) AS outindentget_total";
                    s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.outindentget) AS outindentget,SUM(a.outindentget) AS outindentget_total,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
    WHERE a.d_type = 'E退货收货'
	GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id,b.col_field
)
INSERT INTO #temp_pivot(depot_id,style_id,color_id," + sectionColumns + @",outindentget_total)
SELECT depot_id,style_id,color_id," + sectionSums + @"
FROM sub a
PIVOT(SUM(outindentget) FOR col_field IN(" + sectionColumns + @")) AS t1
GROUP BY depot_id,style_id,color_id;");
                    outputColumns += "," + sectionColumns + ",outindentget_total";
                    sumColumns += "," + sectionSums;
                }
            }

            // 商品零售
            if (p.Get("filter_retail").ToBool())
            {
                // The retail count comes from the F商品零售 row of arr_number.
                var number = (from x in arr_number where x.GetString("d_type") == "F商品零售" select x).Count() == 0 ? 0 : (from x in arr_number where x.GetString("d_type") == "F商品零售" select x).First().GetInt32("number");
                if (number != 0)
                {
                    var sectionColumns = "retail1";
                    var sectionSums = "SUM(ISNULL(retail1,null)) AS retail1";
                    s.AppendLine("ALTER TABLE #temp_pivot ADD retail1 INT;");
                    for (int i = 2; i <= number; i++)
                    {
                        sectionColumns += ",retail" + i;
                        sectionSums += ",SUM(ISNULL(retail" + i + ",null)) AS retail" + i;
                        s.AppendLine("ALTER TABLE #temp_pivot ADD retail" + i + " INT;");
                    }

                    s.AppendLine("ALTER TABLE #temp_pivot ADD retail_total INT;");
                    sectionSums += ",SUM(retail_total) AS retail_total";
                    // The retail rows of temp1 are pivoted. For example, retail 2 in size A and 3
                    // in size B for one depot, style and colour become one row with retail1 2 and
                    // retail2 3.
                    s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.retail) AS retail,SUM(a.retail) AS retail_total,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
    WHERE a.d_type = 'F商品零售'
	GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id,b.col_field
)
INSERT INTO #temp_pivot(depot_id,style_id,color_id," + sectionColumns + @",retail_total)
SELECT depot_id,style_id,color_id," + sectionSums + @"
FROM sub a
PIVOT(SUM(retail) FOR col_field IN(" + sectionColumns + @")) AS t1
GROUP BY depot_id,style_id,color_id;");
                    outputColumns += "," + sectionColumns + ",retail_total";
                    sumColumns += "," + sectionSums;
                }
            }

            // 调拨发货
            if (p.Get("filter_moveset").ToBool())
            {
                // Outgoing transfers use the G调拨发货 label. With number 1 only moveset1 and
                // moveset_total are added.
                var number = (from x in arr_number where x.GetString("d_type") == "G调拨发货" select x).Count() == 0 ? 0 : (from x in arr_number where x.GetString("d_type") == "G调拨发货" select x).First().GetInt32("number");
                if (number != 0)
                {
                    var sectionColumns = "moveset1";
                    var sectionSums = "SUM(ISNULL(moveset1,null)) AS moveset1";
                    s.AppendLine("ALTER TABLE #temp_pivot ADD moveset1 INT;");
                    for (int i = 2; i <= number; i++)
                    {
                        sectionColumns += ",moveset" + i;
                        sectionSums += ",SUM(ISNULL(moveset" + i + ",null)) AS moveset" + i;
                        s.AppendLine("ALTER TABLE #temp_pivot ADD moveset" + i + " INT;");
                    }

                    s.AppendLine("ALTER TABLE #temp_pivot ADD moveset_total INT;");
                    sectionSums += ",SUM(moveset_total) AS moveset_total";
                    s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.moveset) AS moveset,SUM(a.moveset) AS moveset_total,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
    WHERE a.d_type = 'G调拨发货'
	GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id,b.col_field
)
INSERT INTO #temp_pivot(depot_id,style_id,color_id," + sectionColumns + @",moveset_total)
SELECT depot_id,style_id,color_id," + sectionSums + @"
FROM sub a
PIVOT(SUM(moveset) FOR col_field IN(" + sectionColumns + @")) AS t1
GROUP BY depot_id,style_id,color_id;");
                    outputColumns += "," + sectionColumns + ",moveset_total";
                    sumColumns += "," + sectionSums;
                }
            }

            // 调拨收货
            if (p.Get("filter_moveget").ToBool())
            {
                // Incoming transfers use the H调拨收货 label, and their own count sets how many
                // moveget columns there are.
                var number = (from x in arr_number where x.GetString("d_type") == "H调拨收货" select x).Count() == 0 ? 0 : (from x in arr_number where x.GetString("d_type") == "H调拨收货" select x).First().GetInt32("number");
                if (number != 0)
                {
                    var sectionColumns = "moveget1";
                    var sectionSums = "SUM(ISNULL(moveget1,null)) AS moveget1";
                    s.AppendLine("ALTER TABLE #temp_pivot ADD moveget1 INT;");
                    for (int i = 2; i <= number; i++)
                    {
                        sectionColumns += ",moveget" + i;
                        sectionSums += ",SUM(ISNULL(moveget" + i + ",null)) AS moveget" + i;
                        s.AppendLine("ALTER TABLE #temp_pivot ADD moveget" + i + " INT;");
                    }

                    s.AppendLine("ALTER TABLE #temp_pivot ADD moveget_total INT;");
                    sectionSums += ",SUM(moveget_total) AS moveget_total";
                    s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.moveget) AS moveget,SUM(a.moveget) AS moveget_total,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
    WHERE a.d_type = 'H调拨收货'
	GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id,b.col_field
)
INSERT INTO #temp_pivot(depot_id,style_id,color_id," + sectionColumns + @",moveget_total)
SELECT depot_id,style_id,color_id," + sectionSums + @"
FROM sub a
PIVOT(SUM(moveget) FOR col_field IN(" + sectionColumns + @")) AS t1
GROUP BY depot_id,style_id,color_id;");
                    outputColumns += "," + sectionColumns + ",moveget_total";
                    sumColumns += "," + sectionSums;
                }
            }

            // 商品盘点
            if (p.Get("filter_inventory").ToBool())
            {
                // Stock-count columns are sized by the I商品盘点 count.
                var number = (from x in arr_number where x.GetString("d_type") == "I商品盘点" select x).Count() == 0 ? 0 : (from x in arr_number where x.GetString("d_type") == "I商品盘点" select x).First().GetInt32("number");
                if (number != 0)
                {
                    var sectionColumns = "inventory1";
                    var sectionSums = "SUM(ISNULL(inventory1,null)) AS inventory1";
                    s.AppendLine("ALTER TABLE #temp_pivot ADD inventory1 INT;");
                    for (int i = 2; i <= number; i++)
                    {
                        sectionColumns += ",inventory" + i;
                        sectionSums += ",SUM(ISNULL(inventory" + i + ",null)) AS inventory" + i;
                        s.AppendLine("ALTER TABLE #temp_pivot ADD inventory" + i + " INT;");
                    }

                    s.AppendLine("ALTER TABLE #temp_pivot ADD inventory_total INT;");
                    sectionSums += ",SUM(inventory_total) AS inventory_total";
                    s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.inventory) AS inventory,SUM(a.inventory) AS inventory_total,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
    WHERE a.d_type = 'I商品盘点'
	GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id,b.col_field
)
INSERT INTO #temp_pivot(depot_id,style_id,color_id," + sectionColumns + @",inventory_total)
SELECT depot_id,style_id,color_id," + sectionSums + @"
FROM sub a
PIVOT(SUM(inventory) FOR col_field IN(" + sectionColumns + @")) AS t1
GROUP BY depot_id,style_id,color_id;");
                    outputColumns += "," + sectionColumns + ",inventory_total";
                    sumColumns += "," + sectionSums;
                }
            }

            // 期末库存
            if (p.Get("filter_qmkc").ToBool())
            {
                // Closing stock uses the J期末库存 rows, which already contain any in-transit
                // quantities that QueryMainReport added when filter_qmkcinztkc was set.
                var number = (from x in arr_number where x.GetString("d_type") == "J期末库存" select x).Count() == 0 ? 0 : (from x in arr_number where x.GetString("d_type") == "J期末库存" select x).First().GetInt32("number");
                if (number != 0)
                {
                    var sectionColumns = "qmkc1";
                    var sectionSums = "SUM(ISNULL(qmkc1,null)) AS qmkc1";
                    s.AppendLine("ALTER TABLE #temp_pivot ADD qmkc1 INT;");
                    for (int i = 2; i <= number; i++)
                    {
                        sectionColumns += ",qmkc" + i;
                        sectionSums += ",SUM(ISNULL(qmkc" + i + ",null)) AS qmkc" + i;
                        s.AppendLine("ALTER TABLE #temp_pivot ADD qmkc" + i + " INT;");
                    }

                    s.AppendLine("ALTER TABLE #temp_pivot ADD qmkc_total INT;");
                    sectionSums += ",SUM(qmkc_total) AS qmkc_total";
                    s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.qmkc) AS qmkc,SUM(a.qmkc) AS qmkc_total,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
    WHERE a.d_type = 'J期末库存'
	GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id,b.col_field
)
INSERT INTO #temp_pivot(depot_id,style_id,color_id," + sectionColumns + @",qmkc_total)
SELECT depot_id,style_id,color_id," + sectionSums + @"
FROM sub a
PIVOT(SUM(qmkc) FOR col_field IN(" + sectionColumns + @")) AS t1
GROUP BY depot_id,style_id,color_id;");
                    outputColumns += "," + sectionColumns + ",qmkc_total";
                    sumColumns += "," + sectionSums;
                }
            }

            // 在途库存
            if (p.Get("filter_qmkc").ToBool())
            {
                // The in-transit section is also gated by filter_qmkc, the flag under which
                // QueryMainReport built K在途库存.
                var number = (from x in arr_number where x.GetString("d_type") == "K在途库存" select x).Count() == 0 ? 0 : (from x in arr_number where x.GetString("d_type") == "K在途库存" select x).First().GetInt32("number");
                if (number != 0)
                {
                    var sectionColumns = "ztkc1";
                    var sectionSums = "SUM(ISNULL(ztkc1,null)) AS ztkc1";
                    s.AppendLine("ALTER TABLE #temp_pivot ADD ztkc1 INT;");
                    for (int i = 2; i <= number; i++)
                    {
                        sectionColumns += ",ztkc" + i;
                        sectionSums += ",SUM(ISNULL(ztkc" + i + ",null)) AS ztkc" + i;
                        s.AppendLine("ALTER TABLE #temp_pivot ADD ztkc" + i + " INT;");
                    }

                    s.AppendLine("ALTER TABLE #temp_pivot ADD ztkc_total INT;");
                    sectionSums += ",SUM(ztkc_total) AS ztkc_total";
                    s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.ztkc) AS ztkc,SUM(a.ztkc) AS ztkc_total,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
    WHERE a.d_type = 'K在途库存'
	GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id,b.col_field
)
INSERT INTO #temp_pivot(depot_id,style_id,color_id," + sectionColumns + @",ztkc_total)
SELECT depot_id,style_id,color_id," + sectionSums + @"
FROM sub a
PIVOT(SUM(ztkc) FOR col_field IN(" + sectionColumns + @")) AS t1
GROUP BY depot_id,style_id,color_id;");
                    outputColumns += "," + sectionColumns + ",ztkc_total";
                    sumColumns += "," + sectionSums;
                }
            }

            // 总仓库存
            if (p.Get("filter_zckc").ToBool())
            {
                // The central-warehouse section pivots the zckc values, which QueryMainReport
                // wrote only for depots with b_depot.d_type 0.
                var number = (from x in arr_number where x.GetString("d_type") == "L总仓库存" select x).Count() == 0 ? 0 : (from x in arr_number where x.GetString("d_type") == "L总仓库存" select x).First().GetInt32("number");
                if (number != 0)
                {
                    var sectionColumns = "zckc1";
                    var sectionSums = "SUM(ISNULL(zckc1,null)) AS zckc1";
                    s.AppendLine("ALTER TABLE #temp_pivot ADD zckc1 INT;");
                    for (int i = 2; i <= number; i++)
                    {
                        sectionColumns += ",zckc" + i;
                        sectionSums += ",SUM(ISNULL(zckc" + i + ",null)) AS zckc" + i;
                        s.AppendLine("ALTER TABLE #temp_pivot ADD zckc" + i + " INT;");
                    }

                    s.AppendLine("ALTER TABLE #temp_pivot ADD zckc_total INT;");
                    sectionSums += ",SUM(zckc_total) AS zckc_total";
                    s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id,a.size_id,SUM(a.zckc) AS zckc,SUM(a.zckc) AS zckc_total,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.size_id = a.size_id
    WHERE a.d_type = 'L总仓库存'
	GROUP BY a.depot_id,a.style_id,a.color_id,a.size_id,b.col_field
)
INSERT INTO #temp_pivot(depot_id,style_id,color_id," + sectionColumns + @",zckc_total)
SELECT depot_id,style_id,color_id," + sectionSums + @"
FROM sub a
PIVOT(SUM(zckc) FOR col_field IN(" + sectionColumns + @")) AS t1
GROUP BY depot_id,style_id,color_id;");
                    outputColumns += "," + sectionColumns + ",zckc_total";
                    sumColumns += "," + sectionSums;
                }
            }

            // 按款色汇总
            if (p.Get("filter_dtype").Value == "按款色汇总")
            {
                // The SUM expressions in sumColumns merge the per-section rows of #temp_pivot for each
                // grouping key; xuhao is a row number in display order.
                s.AppendLine(@"
WITH sub AS
(
    SELECT a.style_id,a.color_id" + sumColumns + @"
    FROM #temp_pivot a
    GROUP BY a.style_id,a.color_id
)
SELECT ROW_NUMBER() OVER(ORDER BY b.styleid,c.colorid,c.showorder) AS xuhao,
       b.styleid,b.s_name AS style_name,c.colorid,
       c.colorname AS color_name,b.x_price" + outputColumns + @"
INTO @@temptable
FROM sub AS a
INNER JOIN dbo.b_style AS b (NOLOCK) ON a.style_id = b.id
INNER JOIN dbo.b_color AS c (NOLOCK) ON a.color_id = c.id
ORDER BY b.styleid,c.colorid,c.showorder");
            }

            // 按店铺+款式+颜色+计划上货日期汇总
            if (p.Get("filter_dtype").Value == "按店铺+款式+颜色+计划上货日期汇总")
            {
                // This layout adds the planned shipment date st_dh_date from b_style as an output
                // column; it is not part of the grouping.
                s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id" + sumColumns + @"
    FROM #temp_pivot a
    GROUP BY a.depot_id,a.style_id,a.color_id
)
SELECT ROW_NUMBER() OVER(ORDER BY b.depotid,c.styleid,d.colorid,d.showorder) AS xuhao,
       b.depotid,b.s_name AS depot_name,c.styleid,c.s_name AS style_name,d.colorid,
       d.colorname AS color_name,c.x_price,c.st_dh_date" + outputColumns + @"
INTO @@temptable
FROM sub AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id=c.id
INNER JOIN dbo.b_color AS d (NOLOCK) ON a.color_id=d.id
ORDER BY b.depotid,c.styleid,d.colorid,d.showorder");
            }

            // 按店铺+款色汇总
            if (p.Get("filter_dtype").Value == "按店铺+款色汇总")
            {
                // This layout groups by depot, style and colour, as the planned-date layout does,
                // but leaves out st_dh_date.
                s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id" + sumColumns + @"
    FROM #temp_pivot a
    GROUP BY a.depot_id,a.style_id,a.color_id
)
SELECT ROW_NUMBER() OVER(ORDER BY b.depotid,c.styleid,d.colorid,d.showorder) AS xuhao,
       b.depotid,b.s_name AS depot_name,c.styleid,c.s_name AS style_name,d.colorid,
       d.colorname AS color_name,c.x_price" + outputColumns + @"
INTO @@temptable
FROM sub AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id=c.id
INNER JOIN dbo.b_color AS d (NOLOCK) ON a.color_id=d.id
ORDER BY b.depotid,c.styleid,d.colorid,d.showorder");
            }

            // 按款式汇总
            if (p.Get("filter_dtype").Value == "按款式汇总")
            {
                // Grouping by style alone sums all depots and colours into one row per style.
                // x_price comes from b_style.
                s.AppendLine(@"
WITH sub AS
(
    SELECT a.style_id" + sumColumns + @"
    FROM #temp_pivot a
    GROUP BY a.style_id
)
SELECT ROW_NUMBER() OVER(ORDER BY b.styleid) AS xuhao,
       b.styleid,b.s_name AS style_name,b.x_price" + outputColumns + @"
INTO @@temptable
FROM sub AS a
INNER JOIN dbo.b_style AS b (NOLOCK) ON a.style_id = b.id
ORDER BY b.styleid");
            }

            // 按店铺+款式汇总
            if (p.Get("filter_dtype").Value == "按店铺+款式汇总")
            {
                // This layout has the same grouping as the style-then-depot layout below. Only the
                // column order and the row order differ.
                s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id" + sumColumns + @"
    FROM #temp_pivot a
    GROUP BY a.depot_id,a.style_id
)
SELECT ROW_NUMBER() OVER(ORDER BY b.depotid,c.styleid) AS xuhao,
       b.depotid,b.s_name AS depot_name,c.styleid,c.s_name AS style_name,c.x_price" + outputColumns + @"
INTO @@temptable
FROM sub AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id=c.id
ORDER BY b.depotid,c.styleid");
            }

            // 按款式+店铺汇总
            if (p.Get("filter_dtype").Value == "按款式+店铺汇总")
            {
                // Sorting by style first puts all depots of one style next to each other, and
                // xuhao follows that order.
                s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id" + sumColumns + @"
    FROM #temp_pivot a
    GROUP BY a.depot_id,a.style_id
)
SELECT ROW_NUMBER() OVER(ORDER BY c.styleid,b.depotid) AS xuhao,
       c.styleid,c.s_name AS style_name,c.x_price,
       b.depotid,b.s_name AS depot_name" + outputColumns + @"
INTO @@temptable
FROM sub AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id=c.id
ORDER BY c.styleid,b.depotid");
            }

            // 按店铺汇总
            if (p.Get("filter_dtype").Value == "按店铺汇总")
            {
                // Only depot columns and section columns are output. The inner join drops any
                // depot_id that has no b_depot row.
                s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id" + sumColumns + @"
    FROM #temp_pivot a
    GROUP BY a.depot_id
)
SELECT ROW_NUMBER() OVER(ORDER BY b.depotid) AS xuhao,
       b.depotid,b.s_name AS depot_name" + outputColumns + @"
INTO @@temptable
FROM sub AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id=b.id
ORDER BY b.depotid");
            }

            // 按款式小类汇总
            if (p.Get("filter_dtype").Value == "按款式小类汇总")
            {
                // Styles with a NULL st_xl are grouped under an empty string so that they form one
                // row.
                s.AppendLine(@"
WITH sub AS
(
    SELECT ISNULL(b.st_xl,'') AS st_xl" + sumColumns + @"
    FROM #temp_pivot a
    INNER JOIN dbo.b_style AS b (NOLOCK) ON a.style_id = b.id
    GROUP BY ISNULL(b.st_xl,'')
)
SELECT ROW_NUMBER() OVER(ORDER BY a.st_xl) AS xuhao,a.st_xl" + outputColumns + @"
INTO @@temptable
FROM sub AS a
ORDER BY a.st_xl");
            }

            // 按波段+款色+店铺汇总
            if (p.Get("filter_dtype").Value == "按波段+款色+店铺汇总")
            {
                // st_bd from b_style leads both the output and the sort, so rows are ordered by
                // that value before style, colour and depot.
                s.AppendLine(@"
WITH sub AS
(
    SELECT a.depot_id,a.style_id,a.color_id" + sumColumns + @"
    FROM #temp_pivot a
    GROUP BY a.depot_id,a.style_id,a.color_id
)
SELECT ROW_NUMBER() OVER(ORDER BY c.st_bd,c.styleid,d.colorid,d.showorder,b.depotid) AS xuhao,
       c.st_bd,c.styleid,c.s_name AS style_name,d.colorid,
       d.colorname AS color_name,c.x_price,
       b.depotid,b.s_name AS depot_name" + outputColumns + @"
INTO @@temptable
FROM sub AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.depot_id=b.id
INNER JOIN dbo.b_style AS c (NOLOCK) ON a.style_id=c.id
INNER JOIN dbo.b_color AS d (NOLOCK) ON a.color_id=d.id
ORDER BY c.st_bd,c.styleid,d.colorid,d.showorder,b.depotid");
            }

            // The final layout is picked by comparing filter_dtype with each literal exactly. If
            // none matches, no SELECT INTO @@temptable is appended and the batch ends after the
            // pivot inserts.
            s.Execute(new { });
            // The returned name points at the final report table that the caller reads.
            return s.TableName;
        }
        #endregion
        #endregion
    }
}
