/*
 * Builds one SQL batch that totals confirmed documents per depot and SKU over a date range, then
 * rolls the totals up to a chosen summary level. Eight INSERT statements each read one kind of
 * document into the shared #temp table. Each INSERT fills only its own three measure columns:
 * quantity, quantity times the style's x_price, and quantity times the line's s_price. A final
 * SELECT groups #temp by the columns that filter_summarymode selects, adds derived net-shipment,
 * open-quantity and rate columns, and writes the rows INTO @@temptable. The date parameters are
 * bound only when Execute runs the whole batch, and the method returns the builder's TableName.
 */
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// Holds no state, so each GetRepot call builds and runs its own SqlBuilderEntity.
    /// </summary>
    public class DAOrderExecutionRateReport
    {
        /// <summary>
        /// Needs filter_begdate, filter_enddate and filter_summarymode in p. It returns a table
        /// name rather than rows, so the caller reads the result from that table after Execute has
        /// run.
        /// </summary>
        public string GetRepot(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity s_sql = new SqlBuilderEntity(db);
            // Both calls come before any report SQL is appended, so whatever they add runs ahead
            // of the statements below that join or test against #dpt and #sty.
            s_sql.AddPowerDepot(p);
            s_sql.AddPowerStyle(p);
            // Drops any #temp left in the session before creating it, so the CREATE does not fail
            // when the batch runs a second time on the same connection. Every measure column is
            // nullable, because each INSERT below sets only one group of three and leaves the
            // others NULL.
            s_sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
CREATE TABLE #temp (
     depotid varchar(200)
    ,depot_name varchar(200)
    ,styleid varchar(200)
    ,style_name varchar(200)
    ,style_month varchar(200)
    ,colorid varchar(200)
    ,color_name varchar(200)
    ,sizeid varchar(200)
    ,size_name varchar(200)
    ,sku_id bigint
    ,dh_nums decimal(18, 6)
    ,dh_xpsums decimal(18, 6)
    ,dh_spsums decimal(18, 6)
    ,fh_nums decimal(18, 6)
    ,fh_xpsums decimal(18, 6)
    ,fh_spsums decimal(18, 6)
    ,bf_nums decimal(18, 6)
    ,bf_xpsums decimal(18, 6)
    ,bf_spsums decimal(18, 6)
    ,db_nums decimal(18, 6)
    ,db_xpsums decimal(18, 6)
    ,db_spsums decimal(18, 6)
    ,th_nums decimal(18, 6)
    ,th_xpsums decimal(18, 6)
    ,th_spsums decimal(18, 6)
    ,df_nums decimal(18, 6)
    ,df_xpsums decimal(18, 6)
    ,df_spsums decimal(18, 6)
); ");
            // The dh columns come from confirmed u_indent rows with d_type = 0 whose sure_date
            // falls in the range, which BETWEEN treats as inclusive at both ends. The inner joins
            // to #dpt and #sty drop any depot or style not listed there.
            s_sql.AppendLine(@"
INSERT INTO #temp(depotid,depot_name,styleid,style_name,style_month,colorid,color_name,sizeid,size_name,sku_id,dh_nums,dh_xpsums,dh_spsums)
SELECT depot.depotid,depot.s_name,style.styleid,style.s_name,style.st_month,color.colorid,color.colorname
        ,size.sizeid,size.sizename,sku.id skuid,SUM(mains.nums),SUM(style.x_price * mains.nums),SUM(mains.s_price * mains.nums)
FROM u_indent (NOLOCK) main
INNER JOIN u_indentsub (NOLOCK) mains ON mains.code = main.id
INNER JOIN b_depot (NOLOCK) depot ON depot.id = main.depot_id
INNER JOIN b_clothing (NOLOCK) sku ON sku.id = mains.clothing_id
INNER JOIN b_style (NOLOCK) style ON style.id = sku.style_id
INNER JOIN b_color (NOLOCK) color ON color.id = sku.color_id
INNER JOIN b_size (NOLOCK) size ON size.id = sku.size_id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE main.d_type = 0 AND main.sure > 0 AND main.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY depot.depotid,depot.s_name,style.styleid,style.s_name,style.st_month,color.colorid,color.colorname,size.sizeid,size.sizename,sku.id;");
            // The fh columns come from confirmed u_sell rows. Each is traced through u_quota.cz_id
            // back to a u_indent with d_type = 0, so a sale with no such quota and indent chain is
            // left out. The date test applies to the sale's own sure_date, not to the indent's.
            s_sql.AppendLine(@"
INSERT INTO #temp(depotid,depot_name,styleid,style_name,style_month,colorid,color_name,sizeid,size_name,sku_id,fh_nums,fh_xpsums,fh_spsums)
SELECT depot.depotid,depot.s_name,style.styleid,style.s_name,style.st_month,color.colorid,color.colorname
        ,size.sizeid,size.sizename,sku.id skuid,SUM(mains.nums),SUM(style.x_price * mains.nums),SUM(mains.s_price * mains.nums)
FROM u_sell (NOLOCK) main
INNER JOIN u_sellsub (NOLOCK) mains ON mains.code = main.id
INNER JOIN b_depot (NOLOCK) depot ON depot.id = main.depot_id
INNER JOIN b_clothing (NOLOCK) sku ON sku.id = mains.clothing_id
INNER JOIN b_style (NOLOCK) style ON style.id = sku.style_id
INNER JOIN b_color (NOLOCK) color ON color.id = sku.color_id
INNER JOIN b_size (NOLOCK) size ON size.id = sku.size_id
INNER JOIN u_quota (NOLOCK) p0 ON p0.id = main.cz_id
INNER JOIN u_indent (NOLOCK) p1 ON p1.id = p0.cz_id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE p1.d_type = 0 AND main.sure > 0 AND main.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY depot.depotid,depot.s_name,style.styleid,style.s_name,style.st_month,color.colorid,color.colorname,size.sizeid,size.sizename,sku.id;");
            // This INSERT is the same query as the fh one except for p1.d_type = 1, so each sale
            // lands in fh or in bf according to the type of its originating indent, never in both.
            s_sql.AppendLine(@"
INSERT INTO #temp(depotid,depot_name,styleid,style_name,style_month,colorid,color_name,sizeid,size_name,sku_id,bf_nums,bf_xpsums,bf_spsums)
SELECT depot.depotid,depot.s_name,style.styleid,style.s_name,style.st_month,color.colorid,color.colorname
        ,size.sizeid,size.sizename,sku.id skuid,SUM(mains.nums),SUM(style.x_price * mains.nums),SUM(mains.s_price * mains.nums)
FROM u_sell (NOLOCK) main
INNER JOIN u_sellsub (NOLOCK) mains ON mains.code = main.id
INNER JOIN b_depot (NOLOCK) depot ON depot.id = main.depot_id
INNER JOIN b_clothing (NOLOCK) sku ON sku.id = mains.clothing_id
INNER JOIN b_style (NOLOCK) style ON style.id = sku.style_id
INNER JOIN b_color (NOLOCK) color ON color.id = sku.color_id
INNER JOIN b_size (NOLOCK) size ON size.id = sku.size_id
INNER JOIN u_quota (NOLOCK) p0 ON p0.id = main.cz_id
INNER JOIN u_indent (NOLOCK) p1 ON p1.id = p0.cz_id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE p1.d_type = 1 AND main.sure > 0 AND main.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY depot.depotid,depot.s_name,style.styleid,style.s_name,style.st_month,color.colorid,color.colorname,size.sizeid,size.sizename,sku.id;");
            // The db columns take confirmed u_msell rows keyed by depot_id. Depot and style scope
            // use EXISTS rather than joins, which gives the same filtering without multiplying
            // rows if #dpt or #sty holds duplicate ids.
            s_sql.AppendLine(@"
INSERT INTO #temp(depotid,depot_name,styleid,style_name,style_month,colorid,color_name,sizeid,size_name,sku_id,db_nums,db_xpsums,db_spsums)
SELECT depot.depotid,depot.s_name,style.styleid,style.s_name,style.st_month,color.colorid,color.colorname
        ,size.sizeid,size.sizename,sku.id skuid,SUM(mains.nums),SUM(style.x_price * mains.nums),SUM(mains.s_price * mains.nums)
FROM u_msell (NOLOCK) main
INNER JOIN u_msellsub (NOLOCK) mains ON mains.code = main.id
INNER JOIN b_depot (NOLOCK) depot ON depot.id = main.depot_id
INNER JOIN b_clothing (NOLOCK) sku ON sku.id = mains.clothing_id
INNER JOIN b_style (NOLOCK) style ON style.id = sku.style_id
INNER JOIN b_color (NOLOCK) color ON color.id = sku.color_id
INNER JOIN b_size (NOLOCK) size ON size.id = sku.size_id
WHERE main.sure > 0 AND main.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id=depot.id)
AND EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=style.id)
GROUP BY depot.depotid,depot.s_name,style.styleid,style.s_name,style.st_month,color.colorid,color.colorname,size.sizeid,size.sizename,sku.id;");
            // This INSERT also writes the db columns, from u_move by depot_id, so db totals
            // u_msell and u_move together once the final GROUP BY merges the rows.
            s_sql.AppendLine(@"
INSERT INTO #temp(depotid,depot_name,styleid,style_name,style_month,colorid,color_name,sizeid,size_name,sku_id,db_nums,db_xpsums,db_spsums)
SELECT depot.depotid,depot.s_name,style.styleid,style.s_name,style.st_month,color.colorid,color.colorname
        ,size.sizeid,size.sizename,sku.id skuid,SUM(mains.nums),SUM(style.x_price * mains.nums),SUM(mains.s_price * mains.nums)
FROM u_move (NOLOCK) main
INNER JOIN u_movesub (NOLOCK) mains ON mains.code = main.id
INNER JOIN b_depot (NOLOCK) depot ON depot.id = main.depot_id
INNER JOIN b_clothing (NOLOCK) sku ON sku.id = mains.clothing_id
INNER JOIN b_style (NOLOCK) style ON style.id = sku.style_id
INNER JOIN b_color (NOLOCK) color ON color.id = sku.color_id
INNER JOIN b_size (NOLOCK) size ON size.id = sku.size_id
WHERE main.sure > 0 AND main.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id=depot.id)
AND EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=style.id)
GROUP BY depot.depotid,depot.s_name,style.styleid,style.s_name,style.st_month,color.colorid,color.colorname,size.sizeid,size.sizename,sku.id;");
            // The th columns come from u_outindentset. Depot and the #dpt filter are keyed on
            // setdepot_id rather than depot_id.
            s_sql.AppendLine(@"
INSERT INTO #temp(depotid,depot_name,styleid,style_name,style_month,colorid,color_name,sizeid,size_name,sku_id,th_nums,th_xpsums,th_spsums)  
SELECT depot.depotid,depot.s_name,style.styleid,style.s_name,style.st_month,color.colorid,color.colorname
        ,size.sizeid,size.sizename,sku.id skuid,SUM(mains.nums),SUM(style.x_price * mains.nums),SUM(mains.s_price * mains.nums)
FROM u_outindentset (NOLOCK) main
INNER JOIN u_outindentsetsub (NOLOCK) mains ON mains.code = main.id
INNER JOIN b_depot (NOLOCK) depot ON depot.id = main.setdepot_id
INNER JOIN b_clothing (NOLOCK) sku ON sku.id = mains.clothing_id
INNER JOIN b_style (NOLOCK) style ON style.id = sku.style_id
INNER JOIN b_color (NOLOCK) color ON color.id = sku.color_id
INNER JOIN b_size (NOLOCK) size ON size.id = sku.size_id
INNER JOIN #dpt dpt ON dpt.id = main.setdepot_id
INNER JOIN #sty sty ON sty.id = sku.style_id
WHERE main.sure > 0 AND main.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY depot.depotid,depot.s_name,style.styleid,style.s_name,style.st_month,color.colorid,color.colorname,size.sizeid,size.sizename,sku.id;");
            // The df columns read the same u_msell rows as db, but keyed by setdepot_id. One
            // document can therefore add to db for its depot_id and to df for its setdepot_id.
            s_sql.AppendLine(@"
INSERT INTO #temp(depotid,depot_name,styleid,style_name,style_month,colorid,color_name,sizeid,size_name,sku_id,df_nums,df_xpsums,df_spsums)
SELECT depot.depotid,depot.s_name,style.styleid,style.s_name,style.st_month,color.colorid,color.colorname
        ,size.sizeid,size.sizename,sku.id skuid,SUM(mains.nums),SUM(style.x_price * mains.nums),SUM(mains.s_price * mains.nums)  
FROM u_msell (NOLOCK) main
INNER JOIN u_msellsub (NOLOCK) mains ON mains.code = main.id
INNER JOIN b_depot (NOLOCK) depot ON depot.id = main.setdepot_id
INNER JOIN b_clothing (NOLOCK) sku ON sku.id = mains.clothing_id
INNER JOIN b_style (NOLOCK) style ON style.id = sku.style_id
INNER JOIN b_color (NOLOCK) color ON color.id = sku.color_id
INNER JOIN b_size (NOLOCK) size ON size.id = sku.size_id
WHERE main.sure > 0 AND main.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id=depot.id)
AND EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=style.id)
GROUP BY depot.depotid,depot.s_name,style.styleid,style.s_name,style.st_month,color.colorid,color.colorname,size.sizeid,size.sizename,sku.id;");
            // This INSERT also writes the df columns, from u_move by setdepot_id, the mirror of
            // the u_move db insert.
            s_sql.AppendLine(@"
INSERT INTO #temp(depotid,depot_name,styleid,style_name,style_month,colorid,color_name,sizeid,size_name,sku_id,df_nums,df_xpsums,df_spsums)
SELECT depot.depotid,depot.s_name,style.styleid,style.s_name,style.st_month,color.colorid,color.colorname
        ,size.sizeid,size.sizename,sku.id skuid,SUM(mains.nums),SUM(style.x_price * mains.nums),SUM(mains.s_price * mains.nums)
FROM u_move (NOLOCK) main
INNER JOIN u_movesub (NOLOCK) mains ON mains.code = main.id
INNER JOIN b_depot (NOLOCK) depot ON depot.id = main.setdepot_id
INNER JOIN b_clothing (NOLOCK) sku ON sku.id = mains.clothing_id
INNER JOIN b_style (NOLOCK) style ON style.id = sku.style_id
INNER JOIN b_color (NOLOCK) color ON color.id = sku.color_id
INNER JOIN b_size (NOLOCK) size ON size.id = sku.size_id
WHERE main.sure > 0 AND main.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id=depot.id)
AND EXISTS(SELECT 1 FROM #sty sty WHERE sty.id=style.id)
GROUP BY depot.depotid,depot.s_name,style.styleid,style.s_name,style.st_month,color.colorid,color.colorname,size.sizeid,size.sizename,sku.id;");
            // This chain picks the leading SELECT columns and the ROW_NUMBER order for xuhao. The
            // chain at the GROUP BY must test the same mode strings and list the same columns, or
            // the final SELECT names columns that are not grouped.
            if (p.Get("filter_summarymode").Value == "按店铺汇总")
            {
                // Store-level modes number rows by depotid, and style-level modes number them by
                // styleid.
                s_sql.AppendLine("SELECT ROW_NUMBER () OVER (ORDER BY depotid) AS xuhao,depotid,depot_name");
            }
            else if (p.Get("filter_summarymode").Value == "按款式汇总")
            {
                s_sql.AppendLine("SELECT ROW_NUMBER () OVER (ORDER BY styleid) AS xuhao,styleid,style_name,style_month");
            }
            else if (p.Get("filter_summarymode").Value == "按款色汇总")
            {
                s_sql.AppendLine("SELECT ROW_NUMBER () OVER (ORDER BY styleid) AS xuhao,styleid,style_name,style_month,colorid,color_name");
            }
            else if (p.Get("filter_summarymode").Value == "按款号汇总")
            {
                s_sql.AppendLine("SELECT ROW_NUMBER () OVER (ORDER BY styleid) AS xuhao,styleid,style_name,style_month,colorid,color_name,sizeid,size_name");
            }
            else if (p.Get("filter_summarymode").Value == "按店铺+款式汇总")
            {
                // Combined store-plus-style modes still number rows by depotid alone, so rows
                // inside one depot have no fixed order among themselves.
                s_sql.AppendLine("SELECT ROW_NUMBER() OVER(ORDER BY depotid) AS xuhao,depotid,depot_name,styleid,style_name,style_month");
            }
            else if (p.Get("filter_summarymode").Value == "按店铺+款色汇总")
            {
                s_sql.AppendLine("SELECT ROW_NUMBER() OVER(ORDER BY depotid) AS xuhao,depotid,depot_name,styleid,style_name,style_month,colorid,color_name");
            }
            else if (p.Get("filter_summarymode").Value == "按店铺+款号汇总")
            {
                s_sql.AppendLine("SELECT ROW_NUMBER() OVER(ORDER BY depotid) AS xuhao,depotid,depot_name,styleid,style_name,style_month,colorid,color_name,sizeid,size_name");
            }
            // ISNULL turns each unfilled column into 0 before summing, so a key that appears in
            // only some sources still gets numbers. ch = fh + bf + db - df - th; for example 100 +
            // 20 + 10 - 5 - 15 = 110. wc = dh - fh; for example 200 - 150 = 50. exec_rate = fh /
            // dh, so 150 / 200 = 0.75, and it is 0 when dh sums to 0, which avoids a divide by
            // zero.
            s_sql.AppendLine(@"
,SUM(ISNULL(dh_nums,0)) AS dh_nums
,SUM(ISNULL(dh_xpsums,0)) AS dh_xpsums
,SUM(ISNULL(dh_spsums,0)) AS dh_spsums
,SUM(ISNULL(fh_nums,0)) AS fh_nums
,SUM(ISNULL(fh_xpsums,0)) AS fh_xpsums
,SUM(ISNULL(fh_spsums,0)) AS fh_spsums
,SUM(ISNULL(bf_nums,0)) AS bf_nums
,SUM(ISNULL(bf_xpsums,0)) AS bf_xpsums
,SUM(ISNULL(bf_spsums,0)) AS bf_spsums
,SUM(ISNULL(db_nums,0)) AS db_nums
,SUM(ISNULL(db_xpsums,0)) AS db_xpsums
,SUM(ISNULL(db_spsums,0)) AS db_spsums
,SUM(ISNULL(th_nums,0)) AS th_nums
,SUM(ISNULL(th_xpsums,0)) AS th_xpsums
,SUM(ISNULL(th_spsums,0)) AS th_spsums
,SUM(ISNULL(df_nums,0)) AS df_nums
,SUM(ISNULL(df_xpsums,0)) AS df_xpsums
,SUM(ISNULL(df_spsums,0)) AS df_spsums
,SUM(ISNULL(fh_nums,0)) + SUM(ISNULL(bf_nums,0)) + SUM(ISNULL(db_nums,0)) - SUM(ISNULL(df_nums,0)) - SUM(ISNULL(th_nums,0)) AS ch_nums
,SUM(ISNULL(fh_xpsums,0)) + SUM(ISNULL(bf_xpsums,0)) + SUM(ISNULL(db_xpsums,0)) - SUM(ISNULL(df_xpsums,0)) - SUM(ISNULL(th_xpsums,0)) AS ch_xpsums
,SUM(ISNULL(fh_spsums,0)) + SUM(ISNULL(bf_spsums,0)) + SUM(ISNULL(db_spsums,0)) - SUM(ISNULL(df_spsums,0)) - SUM(ISNULL(th_spsums,0)) AS ch_spsums
,SUM(ISNULL(dh_nums,0)) - SUM(ISNULL(fh_nums,0)) AS wc_nums
,SUM(ISNULL(dh_xpsums,0)) - SUM(ISNULL(fh_xpsums,0)) AS wc_xpsums
,SUM(ISNULL(dh_spsums,0)) - SUM(ISNULL(fh_spsums,0)) AS wc_spsums
,CASE WHEN ISNULL(SUM(dh_nums),0) = 0 THEN 0 ELSE ISNULL(SUM(ISNULL(fh_nums,0)),0) / SUM(ISNULL(dh_nums,0)) END AS exec_rate
INTO @@temptable
FROM #temp");
            // This chain must mirror the column chain above, mode for mode. Any SKU key that #temp
            // holds in several rows, one per source, collapses here into a single output row.
            if (p.Get("filter_summarymode").Value == "按店铺汇总")
            {
                s_sql.AppendLine("GROUP BY depotid,depot_name;");
            }
            else if (p.Get("filter_summarymode").Value == "按款式汇总")
            {
                s_sql.AppendLine("GROUP BY styleid,style_name,style_month;");
            }
            else if (p.Get("filter_summarymode").Value == "按款色汇总")
            {
                s_sql.AppendLine("GROUP BY styleid,style_name,style_month,colorid,color_name;");
            }
            else if (p.Get("filter_summarymode").Value == "按款号汇总")
            {
                s_sql.AppendLine("GROUP BY styleid,style_name,style_month,colorid,color_name,sizeid,size_name;");
            }
            else if (p.Get("filter_summarymode").Value == "按店铺+款式汇总")
            {
                s_sql.AppendLine("GROUP BY depotid,depot_name,styleid,style_name,style_month;");
            }
            else if (p.Get("filter_summarymode").Value == "按店铺+款色汇总")
            {
                s_sql.AppendLine("GROUP BY depotid,depot_name,styleid,style_name,style_month,colorid,color_name;");
            }
            else if (p.Get("filter_summarymode").Value == "按店铺+款号汇总")
            {
                s_sql.AppendLine("GROUP BY depotid,depot_name,styleid,style_name,style_month,colorid,color_name,sizeid,size_name;");
            }
            // This runs the whole appended batch at once, binding @filter_begdate and
            // @filter_enddate from p. Nothing runs until this point, and if any statement fails,
            // none of the report rows are produced.
            s_sql.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
            // The name handed back is the builder's TableName, and the caller reads the report
            // from there.
            return s_sql.TableName;
        }
    }
}
