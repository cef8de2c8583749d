/*
 * Builds and runs SQL Server scripts that compare confirmed request, allocation and shipment
 * quantities over a date range for the stores and styles the caller may see, with stock added in
 * one report. Each public method reads the date bounds and tick flags from the parameter entity
 * and creates a fresh SqlBuilderEntity. It appends the store and style permission tables and then
 * its own script, and runs the builder. GetPlanSizeGroup hands back size rows, while the four
 * report methods end their scripts with a SELECT INTO @@temptable and return the builder's
 * TableName. The class keeps no state between calls, and EscapeSqlValue is the helper they share
 * for both date bounds.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    ///     需求配货发货统计
    /// </summary>
    public class DANeedMatchSellContrastReport
    {
        /// <summary>
        ///     获取配码组
        /// </summary>
        public DbArray GetPlanSizeGroup(DbReport db, CloudParamEntity param)
        {
            // Each call gets its own builder tied to the given db. The permission tables and the
            // size query below are added to it and run together by Query.
            var sqlBuilder = new SqlBuilderEntity(db);
            // The dates are placed inside quoted SQL literals, so single quotes are doubled first
            // to keep them from ending the literal.
            var begDate = EscapeSqlValue(param.Get("filter_begdate").Value);
            // Both bounds are inclusive: the query keeps rows with sure_date >= begDate and <=
            // endDate, so a request confirmed exactly on endDate is kept.
            var endDate = EscapeSqlValue(param.Get("filter_enddate").Value);
            // Each ticked document type adds its d_type code to the IN list. An unticked one adds
            // -99, so the list always has three entries. For example, need and sell ticked gives
            // "0,-99,2".
            var need = param.Get("filter_need").ToBool() ? 0 : -99;
            // Each flag maps to a fixed code: need is 0, match is 1, sell is 2. The order of
            // entries in the IN list does not matter, and repeating -99 for several unticked flags
            // does no harm, because IN matches any one entry.
            var match = param.Get("filter_match").ToBool() ? 1 : -99;
            // With all three flags unticked the list is "-99,-99,-99", so only request headers
            // whose d_type is -99 can pass the filter.
            var sell = param.Get("filter_sell").ToBool() ? 2 : -99;
            // This method builds its list from only three flags. The report methods below use
            // five, so these size groups can leave out sizes that only occur on d_type 3 or 4.
            var filter_dtype = string.Format("{0},{1},{2}", need, match, sell);
            // Sizes come only from confirmed request lines in the date range whose store and style
            // are in #dpt and #sty. They are ordered by show order so columns read smallest to
            // largest.
            var sqlSizegroup = string.Format(@"SELECT  c.size_id,sz.sizeid
                                         FROM    dbo.u_indent a (NOLOCK),
                                                 dbo.u_indentsub b (NOLOCK),
                                                 dbo.b_clothing c (NOLOCK),
                                                 dbo.b_size sz (NOLOCK),
                                                 #dpt d,
                                                 #sty e
                                         WHERE   a.id = b.code
                                                AND a.sure > 0
                                                AND a.sure_date >= '{0}'
                                                AND a.sure_date <= '{1}'
                                                AND b.clothing_id = c.id
                                                AND a.depot_id = d.id
                                                AND c.style_id = e.id
                                                AND c.size_id = sz.id
                                                AND a.d_type IN ( {2} )
                                         GROUP BY c.size_id,sz.sizeid
                                         ORDER BY MAX(sz.showorder);", begDate, endDate, filter_dtype);
            // The store and style permission tables must be appended ahead of the query, because
            // the query joins #dpt and #sty.
            sqlBuilder.AddPowerDepot(param);
            // The style table limits sizes through c.style_id = e.id, so a size used only by
            // styles outside the caller's style rights does not appear as a size column.
            sqlBuilder.AddPowerStyle(param);
            // GROUP BY size_id and sizeid yields one row per size. A size with no matching
            // confirmed request line in the range yields no row at all, and if nothing matches, no
            // size rows come back.
            sqlBuilder.Sql.AppendLine(sqlSizegroup);
            // Only this method reads rows back directly. The report methods below write into a
            // table and return its name.
            return sqlBuilder.Query(new ExecuteOption());
        }

        /// <summary>
        ///     月需求统计表
        /// </summary>
        public string QueryReport(DbReport db, CloudParamEntity param)
        {
            // The builder creates #dpt and #sty before the report script, because every block of
            // that script joins them.
            var sqlBuilder = new SqlBuilderEntity(db);
            // #dpt narrows every block of the script by store, including the stock blocks, which
            // join b_stock.depot_id to it. A store outside the caller's rights contributes no rows
            // of any kind.
            sqlBuilder.AddPowerDepot(param);
            // #sty is joined through b_clothing.style_id in each insert, so items of styles
            // outside the caller's rights are left out of requests, allocations, shipments and
            // stock alike.
            sqlBuilder.AddPowerStyle(param);
            // The bounds fill {0} and {1} wherever they appear in the script: the size list, the
            // three movement inserts and the date checks inside the stock EXISTS tests.
            var begDate = EscapeSqlValue(param.Get("filter_begdate").Value);
            // Both ends are inclusive, the same as in GetPlanSizeGroup.
            var endDate = EscapeSqlValue(param.Get("filter_enddate").Value);
            // The d_type list fills {2} in two places only: the #sizegroup query and the request
            // insert. Allocations from u_quota, shipments from u_sell and stock from b_stock are
            // not filtered by these flags.
            var need = param.Get("filter_need").ToBool() ? 0 : -99;
            // Because of that, unticking a type lowers xq_nums but leaves ph_nums and fh_nums as
            // they were, so the difference columns shift. For example, a request of 10 with 7
            // allocated gives xpcy 3 when its type is ticked, and -7 when it is not, because only
            // the allocation row remains to be summed.
            var match = param.Get("filter_match").ToBool() ? 1 : -99;
            // Each row kind fills its own columns. Request rows put +qty into xq, xpcy and xfcy.
            // Allocation rows put qty into ph and pfcy and -qty into xpcy. Shipment rows put qty
            // into fh and -qty into xfcy and pfcy. Once summed, xpcy is request minus allocation,
            // xfcy is request minus shipment, and pfcy is allocation minus shipment.
            var sell = param.Get("filter_sell").ToBool() ? 2 : -99;
            // help and buy add codes 3 and 4, so the IN list has five entries here. For example,
            // only match ticked gives "-99,1,-99,-99,-99".
            var help = param.Get("filter_help").ToBool() ? 3 : -99;
            // Worked example for one item and store: request 10, allocated 7 and shipped 5 give xq
            // 10, ph 7, fh 5, xpcy 3, xfcy 5 and pfcy 2. A column that a row kind does not set
            // stays null and is skipped by SUM. The dtype tags 1 to 4 in #table name row kinds and
            // are separate from the d_type codes in this list.
            var buy = param.Get("filter_buy").ToBool() ? 4 : -99;
            // Stock rows (dtype 4) come from b_stock for items that appear on a request, then an
            // allocation, then a shipment dated in the range. The EXISTS tests match on item and
            // date only, not on store. The second and third stock inserts skip item and store
            // pairs that already have a dtype 4 row, so stock is counted at most once per pair.
            var filter_dtype = string.Format("{0},{1},{2},{3},{4}", need, match, sell, help, buy);
            // The script fills #table with one row set per measure, each tagged by dtype. A
            // dynamic pivot then turns sizes into columns. The #sizegroup query mirrors
            // GetPlanSizeGroup but uses the five-type list.
            var sqlReport = string.Format(@"
IF OBJECT_ID('tempdb..#table') <> 0 DROP TABLE #table;

IF OBJECT_ID('tempdb..#sizegroup') <> 0 DROP TABLE #sizegroup;

SELECT  c.size_id,
        sz.sizeid
INTO    #sizegroup
FROM    dbo.u_indent a (NOLOCK),
        u_indentsub b (NOLOCK),
        dbo.b_clothing c (NOLOCK),
        dbo.b_size sz (NOLOCK),
        #dpt d,
        #sty e
WHERE   a.id = b.code
        AND a.sure > 0
        AND a.sure_date >= '{0}'
        AND a.sure_date <= '{1}'
        AND b.clothing_id = c.id
        AND a.depot_id = d.id
        AND c.style_id = e.id
        AND c.size_id = sz.id
        AND a.d_type IN ( {2} )
GROUP BY c.size_id,
        sz.sizeid
        ORDER BY MAX(sz.showorder);

CREATE TABLE #table
(
    dtype INT,
    d_name VARCHAR(100),
    clothing_id VARCHAR(50),
    depot_id VARCHAR(36),
    xq_nums INT,
    ph_nums INT,
    xpcy_nums INT,
    fh_nums INT,
    xfcy_nums INT,
    pfcy_nums INT,
    k_num INT,
    p_num INT
);

--计算需求
INSERT INTO #table
( 
    dtype,
    d_name,
    clothing_id,
    depot_id,
    xq_nums,
    xpcy_nums,
    xfcy_nums
)
SELECT 1,
       '需求数',
       b.clothing_id,
       d.id,
       SUM(nums),
       SUM(nums) AS xpcy_nums,
       SUM(nums) AS xfcy_nums
FROM dbo.u_indent a (NOLOCK),
       u_indentsub b (NOLOCK),
       dbo.b_clothing c (NOLOCK),
       #dpt d,
       #sty e
WHERE  a.id = b.code
       AND a.sure > 0
       AND a.sure_date >= '{0}'
       AND a.sure_date <= '{1}'
       AND b.clothing_id = c.id
       AND a.depot_id = d.id
       AND c.style_id = e.id
       AND a.d_type IN ( {2} )
GROUP BY b.clothing_id,d.id ;

--计算配货
INSERT INTO #table
( 
    dtype,
    d_name,
    clothing_id,
    depot_id,
    ph_nums,
    xpcy_nums,
    pfcy_nums
)
SELECT 2,
       '配货数',
       b.clothing_id,
       d.id,
       SUM(nums) AS ph_nums,
       -1 * SUM(nums) AS xpcy_nums,
       SUM(nums) AS pfcy_nums
FROM dbo.u_quota a (NOLOCK),
       u_quotasub b (NOLOCK),
       dbo.b_clothing c (NOLOCK),
       #dpt d,
       #sty e
WHERE  a.id = b.code
       AND a.sure > 0
       AND a.sure_date >= '{0}'
       AND a.sure_date <= '{1}'
       AND b.clothing_id = c.id
       AND a.depot_id = d.id
       AND c.style_id = e.id
GROUP BY b.clothing_id,d.id ;

--计算发货
INSERT INTO #table
(   
    dtype,
    d_name,
    clothing_id,
    depot_id,
    fh_nums,
    xfcy_nums,
    pfcy_nums
)
SELECT 3,
       '发货数',
       b.clothing_id,
       d.id,
       SUM(nums) AS fh_nums,
       -1 * SUM(nums) AS xfcy_nums,
       -1 * SUM(nums) AS pfcy_nums
FROM dbo.u_sell a (NOLOCK),
       u_sellsub b (NOLOCK),
       dbo.b_clothing c (NOLOCK),
       #dpt d,
       #sty e
WHERE  a.id = b.code
       AND a.sure > 0
       AND a.sure_date >= '{0}'
       AND a.sure_date <= '{1}'
       AND b.clothing_id = c.id
       AND a.depot_id = d.id
       AND c.style_id = e.id
GROUP BY b.clothing_id,d.id ;

--计算库存
INSERT  INTO #table
(
    dtype,
    d_name,
    clothing_id,
    depot_id,
    k_num,
    p_num
)
SELECT 4,
       '库存',
       a.clothing_id,
       c.id,
       SUM(a.k_num) AS k_num,
       SUM(a.p_num) AS p_num
FROM dbo.b_stock a (NOLOCK),
       dbo.b_clothing b (NOLOCK),
       #dpt c,
       #sty d
WHERE  a.depot_id = c.id
       AND a.clothing_id = b.id
       AND b.style_id = d.id
       AND EXISTS (  
           SELECT clothing_id
           FROM u_indent (NOLOCK),u_indentsub (NOLOCK) 
           WHERE u_indent.id = u_indentsub.code
                AND a.clothing_id = u_indentsub.clothing_id
                AND sure_date >= '{0}'
                AND sure_date <= '{1}'
        )
GROUP BY a.clothing_id,c.id ;

INSERT  INTO #table
( 
    dtype,
    d_name,
    clothing_id,
    depot_id,
    k_num,
    p_num
)
SELECT 4,
       '库存',
       a.clothing_id,
       c.id,
       SUM(a.k_num) AS k_num,
       SUM(a.p_num) AS p_num
FROM dbo.b_stock a (NOLOCK),
       dbo.b_clothing b (NOLOCK),
       #dpt c,
       #sty d
WHERE  a.depot_id = c.id
       AND a.clothing_id = b.id
       AND b.style_id = d.id
       AND EXISTS (
           SELECT clothing_id
           FROM u_quota (NOLOCK),u_quotasub (NOLOCK) 
           WHERE u_quota.id = u_quotasub.code
               AND a.clothing_id = u_quotasub.clothing_id
               AND sure_date >= '{0}'
               AND sure_date <= '{1}'
               AND NOT EXISTS (SELECT 1 FROM #table t WHERE t.dtype = 4 AND t.clothing_id = a.clothing_id AND t.depot_id = c.id)
       )
GROUP BY a.clothing_id,c.id;

INSERT  INTO #table
( 
    dtype,
    d_name,
    clothing_id,
    depot_id,
    k_num,
    p_num
)
SELECT 4,
       '库存',
       a.clothing_id,
       c.id,
       SUM(a.k_num) AS k_num,
       SUM(a.p_num) AS p_num
FROM dbo.b_stock a (NOLOCK),
       dbo.b_clothing b (NOLOCK),
       #dpt c,
       #sty d
WHERE  a.depot_id = c.id
       AND a.clothing_id = b.id
       AND b.style_id = d.id
       AND EXISTS (  
           SELECT clothing_id
           FROM u_sell (NOLOCK),u_sellsub (NOLOCK)
           WHERE u_sell.id = u_sellsub.code
               AND a.clothing_id = u_sellsub.clothing_id
               AND sure_date >= '{0}'
               AND sure_date <= '{1}'
               AND NOT EXISTS (SELECT 1 FROM #table t WHERE t.dtype = 4 AND t.clothing_id = a.clothing_id AND t.depot_id = c.id)
      )  
GROUP BY a.clothing_id,c.id;

DECLARE @Tech_Sql VARCHAR(MAX);

SET @Tech_Sql = 'SELECT ROW_NUMBER() OVER(ORDER BY s.styleid,cl.colorid) AS xuhao,s.styleid,s.s_name,cl.colorid,cl.colorname,MAX(s.x_price) x_price,';

SELECT  @Tech_Sql = @Tech_Sql + 'SUM(case sz.sizeid when ''' + A.sizeid
        + ''' then t.xq_nums else null end) as ''xq' + A.sizeid + ''','
FROM #sizegroup AS A;

SELECT  @Tech_Sql = @Tech_Sql + 'SUM(case sz.sizeid when ''' + A.sizeid
        + ''' then t.ph_nums else null end) as ''ph' + A.sizeid + ''','
FROM #sizegroup AS A;


SELECT  @Tech_Sql = @Tech_Sql + 'SUM(case sz.sizeid when ''' + A.sizeid
        + ''' then t.xpcy_nums else null end) as ''xpcy' + A.sizeid + ''','
FROM #sizegroup AS A;

SELECT  @Tech_Sql = @Tech_Sql + 'SUM(case sz.sizeid when ''' + A.sizeid
        + ''' then t.fh_nums else null end) as ''fh' + A.sizeid + ''','
FROM #sizegroup AS A;

SELECT  @Tech_Sql = @Tech_Sql + 'SUM(case sz.sizeid when ''' + A.sizeid
        + ''' then t.xfcy_nums else null end) as ''xfcy' + A.sizeid + ''','
FROM #sizegroup AS A;

SELECT  @Tech_Sql = @Tech_Sql + 'SUM(case sz.sizeid when ''' + A.sizeid
        + ''' then t.pfcy_nums else null end) as ''pfcy' + A.sizeid + ''','
FROM #sizegroup AS A;

SELECT  @Tech_Sql = @Tech_Sql + 'SUM(case sz.sizeid when ''' + A.sizeid
        + ''' then t.k_num else null end) as ''k' + A.sizeid + ''','
FROM #sizegroup AS A;

SELECT  @Tech_Sql = @Tech_Sql + 'SUM(case sz.sizeid when ''' + A.sizeid
        + ''' then t.p_num else null end) as ''p' + A.sizeid + ''','
FROM #sizegroup AS A;

SELECT @Tech_Sql = @Tech_Sql + '1' + 'as s_order ';

SELECT @Tech_Sql = @Tech_Sql + ' 
,sum (xq_nums) as xq_sums,sum (ph_nums) as ph_sums,sum (xpcy_nums) as xpcy_sums,sum (fh_nums) as fh_sums
,sum (xfcy_nums) as xfcy_sums,sum (pfcy_nums) as pfcy_sums,sum (k_num) as k_sums,sum (p_num) as p_sums
INTO @@temptable 
FROM #table t                                                                                
INNER JOIN dbo.b_clothing clt (NOLOCK) ON t.clothing_id = clt.id
INNER JOIN dbo.b_style s (NOLOCK) ON clt.style_id = s.id
INNER JOIN dbo.b_color cl (NOLOCK) ON clt.color_id = cl.id
INNER JOIN dbo.b_size sz (NOLOCK) ON clt.size_id = sz.id      
WHERE 1=1
GROUP BY s.styleid,s.s_name,cl.colorid,cl.colorname 
ORDER BY s.styleid,s.s_name,cl.colorid,cl.colorname,MAX(sz.showorder)';
EXEC(@Tech_Sql);", begDate, endDate, filter_dtype);

            // The script runs as one batch. The temp tables it creates depend on the #dpt and #sty
            // tables appended earlier in the same batch.
            sqlBuilder.Sql.AppendLine(sqlReport);

            // The pivot is built as text: for each #sizegroup row, eight CASE sums are appended,
            // one per measure, each named by a prefix plus the size code. For sizes S and M this
            // gives xqS, xqM, phS, phM and so on through kS, kM, pS, pM, then s_order and the
            // eight _sums totals, grouped by style and colour. The totals add up every size in
            // #table, but the per-size columns cover only sizes in #sizegroup. A size seen only in
            // stock or shipments therefore counts in the totals without having its own column.
            sqlBuilder.Execute(new ExecuteOption());

            // The caller gets the builder's table name rather than rows.
            return sqlBuilder.TableName;
        }

        /// <summary>
        ///     单据_需求配货发货统计表
        /// </summary>
        public string QueryByBillReport(DbReport db, CloudParamEntity param)
        {
            // Same permission setup and type list as QueryReport. Here each row is also keyed by
            // request document.
            var sqlBuilder = new SqlBuilderEntity(db);
            // #dpt is checked against the document's depot_id in each of the three inserts. An
            // allocation or shipment at a store outside the caller's rights is dropped even when
            // its request is kept.
            sqlBuilder.AddPowerDepot(param);
            // #sty filters line items by style in all three inserts and in the size list.
            sqlBuilder.AddPowerStyle(param);
            // The bounds fill {0} and {1}, and each document type is checked against its own
            // sure_date. An allocation confirmed after endDate is not counted even if its request
            // falls in the range.
            var begDate = EscapeSqlValue(param.Get("filter_begdate").Value);
            // Both bounds are inclusive, as in the other reports.
            var endDate = EscapeSqlValue(param.Get("filter_enddate").Value);
            // Here {2} appears in three places: the size list, the request insert, and the final
            // WHERE on u_indent.d_type inside the pivot text.
            var need = param.Get("filter_need").ToBool() ? 0 : -99;
            // Allocations and shipments enter #table only by way of a request row, so the flags
            // reach them too. Unticking a type drops its requests, and with them their allocations
            // and shipments.
            var match = param.Get("filter_match").ToBool() ? 1 : -99;
            // All three row kinds carry the request id in the id column. The allocation insert
            // stores a.cz_id there and keeps its own id in phd_id. The shipment insert copies the
            // allocation row's id and keeps its own id in fhd_id. Because the pivot groups by
            // t.id, one request's movements land on the same output row for each style and colour.
            var sell = param.Get("filter_sell").ToBool() ? 2 : -99;
            // Worked example: request R1 has 10 of an item, allocation Q1 with cz_id R1 has 6, and
            // shipment S1 with cz_id Q1 has 4. All three rows get id R1, giving xq 10, ph 6, fh 4,
            // xpcy 4, xfcy 6 and pfcy 2.
            var help = param.Get("filter_help").ToBool() ? 3 : -99;
            // The derived phd table groups by id and phd_id so each allocation appears once before
            // the join. Without that grouping, an allocation with several items would repeat in
            // the join and multiply the shipment sums.
            var buy = param.Get("filter_buy").ToBool() ? 4 : -99;
            // In the same way, xqd groups request rows by id, so a request with several items
            // matches each of its allocations once. setdepot_id and depot_id are taken with MAX
            // per request and item.
            var filter_dtype = string.Format("{0},{1},{2},{3},{4}", need, match, sell, help, buy);

            #region

            // The three inserts must run in this order. Allocations are matched to requests
            // already in #table (dtype 1) through cz_id. Shipments are matched to allocations
            // already in #table (dtype 2) through their phd_id.
            var sqlReport = string.Format(@"IF OBJECT_ID('tempdb..#table') <> 0
                                            DROP TABLE #table;
    
                                        IF OBJECT_ID('tempdb..#sizegroup') <> 0
                                            DROP TABLE #sizegroup;

                                        SELECT  c.size_id,
                                                sz.sizeid
                                        INTO    #sizegroup
                                        FROM    dbo.u_indent a,
                                                u_indentsub b,
                                                dbo.b_clothing c,
                                                dbo.b_size sz,
                                                #dpt d,
                                                #sty e
                                        WHERE   a.id = b.code
                                                AND a.sure > 0
                                                AND a.sure_date >= '{0}'
                                                AND a.sure_date <= '{1}'
                                                AND b.clothing_id = c.id
                                                AND a.depot_id = d.id
                                                AND c.style_id = e.id
                                                AND c.size_id = sz.id
                                                AND a.d_type IN ( {2} )
                                        GROUP BY c.size_id,
                                                sz.sizeid
                                        ORDER BY MAX(sz.showorder);

                                        CREATE TABLE #table
                                            (
                                              id VARCHAR(50),
                                              phd_id VARCHAR(50),
                                              fhd_id VARCHAR(50),                                          
                                              dtype INT,
                                              d_name VARCHAR(100),
                                              setdepot_id VARCHAR(50),
                                              depot_id VARCHAR(50),
                                              clothing_id VARCHAR(50),
                                              xq_nums INT,
                                              ph_nums INT,
                                              xpcy_nums INT,
                                              fh_nums INT,
                                              xfcy_nums INT,
                                              pfcy_nums INT,
                                              k_num INT,
                                              p_num INT
                                            );
    
                                        --计算需求
                                        INSERT  INTO #table
                                                ( id,
                                                  dtype,
                                                  d_name,
                                                  setdepot_id,
                                                  depot_id,
                                                  clothing_id,
                                                  xq_nums,
                                                  xpcy_nums,
                                                  xfcy_nums
                                                )
                                                SELECT  a.id,
                                                        1,
                                                        '需求数',
                                                        MAX(a.setdepot_id) setdepot_id,
                                                        MAX(a.depot_id) depot_id,
                                                        b.clothing_id,
                                                        SUM(nums),
                                                        SUM(nums) AS xpcy_nums,
                                                        SUM(nums) AS xfcy_nums
                                                FROM    dbo.u_indent a,
                                                        u_indentsub b,
                                                        dbo.b_clothing c,
                                                        #dpt d,
                                                        #sty e
                                                WHERE   a.id = b.code
                                                        AND a.sure > 0
                                                        AND a.sure_date >= '{0}'
                                                        AND a.sure_date <= '{1}'
                                                        AND b.clothing_id = c.id
                                                        AND a.depot_id = d.id
                                                        AND c.style_id = e.id
                                                        AND a.d_type IN ( {2} )
                                                GROUP BY a.id,
                                                        b.clothing_id;

                                        --计算配货
                                        INSERT  INTO #table
                                                ( id,
                                                  phd_id, 
                                                  dtype,
                                                  d_name,
                                                  setdepot_id,
                                                  depot_id,
                                                  clothing_id,
                                                  ph_nums,
                                                  xpcy_nums,
                                                  pfcy_nums
                                                )
                                                SELECT  a.cz_id,
                                                        a.id,
                                                        2,
                                                        '配货数',
                                                        MAX(a.setdepot_id) setdepot_id,
                                                        MAX(a.depot_id) depot_id,
                                                        b.clothing_id,
                                                        SUM(nums) AS ph_nums,
                                                        -1 * SUM(nums) AS xpcy_nums,
                                                        SUM(nums) AS pfcy_nums
                                                FROM    dbo.u_quota a,
                                                        ( SELECT    id
                                                          FROM      #table
                                                          WHERE     dtype = 1
                                                          group by id
                                                        ) xqd,
                                                        u_quotasub b,
                                                        dbo.b_clothing c,
                                                        #dpt d,
                                                        #sty e
                                                WHERE   a.cz_id = xqd.id
                                                        AND 
                                                        a.id = b.code
                                                        AND a.sure > 0
                                                        AND a.sure_date >= '{0}'
                                                        AND a.sure_date <= '{1}'
                                                        AND b.clothing_id = c.id
                                                        AND a.depot_id = d.id
                                                        AND c.style_id = e.id
                                                GROUP BY a.cz_id,a.id,
                                                        b.clothing_id;

                                        --计算发货
                                        INSERT  INTO #table
                                                ( id,fhd_id,
                                                  dtype,
                                                  d_name,
                                                  setdepot_id,
                                                  depot_id,
                                                  clothing_id,
                                                  fh_nums,
                                                  xfcy_nums,
                                                  pfcy_nums
                                                )
                                                SELECT  phd.id,a.id,
                                                        3,
                                                        '发货数',
                                                        MAX(a.setdepot_id) setdepot_id,
                                                        MAX(a.depot_id) depot_id,
                                                        b.clothing_id,
                                                        SUM(b.nums) AS fh_nums,
                                                        -1 * SUM(b.nums) AS xfcy_nums,
                                                        -1 * SUM(b.nums) AS pfcy_nums
                                                FROM    dbo.u_sell a,
                                                        ( select    id,phd_id
                                                          from      #table
                                                          where     dtype = 2
														  group by id,phd_id
                                                        ) phd,
                                                        u_sellsub b,
                                                        dbo.b_clothing c,
                                                        #dpt d,
                                                        #sty e
                                                WHERE   a.cz_id = phd.phd_id
                                                        AND 
                                                        a.id = b.code
                                                        AND a.sure > 0
                                                        AND a.sure_date >= '{0}'
                                                        AND a.sure_date <= '{1}'
                                                        AND b.clothing_id = c.id
                                                        AND a.depot_id = d.id
                                                        AND c.style_id = e.id
                                                GROUP BY phd.id,a.id,
                                                        b.clothing_id;

                                        DECLARE @Tech_Sql VARCHAR(MAX);

SET @Tech_Sql = '
SELECT ROW_NUMBER() OVER(ORDER BY MAX(i.code),s.styleid,cl.colorid) AS xuhao,
       MAX(i.code) code,s.styleid,s.s_name,cl.colorid,cl.colorname,
       MAX(setdpt.depotid) setdepotid,MAX(setdpt.s_name) setdepotname,MAX(dpt.depotid) depotid,MAX(dpt.s_name) depotname,MAX(s.x_price) x_price,';

SELECT  @Tech_Sql = @Tech_Sql + 'SUM(case sz.sizeid when ''' + A.sizeid
    + ''' then t.xq_nums else null end) as ''xq' + A.sizeid + ''','
FROM    #sizegroup AS A;

SELECT  @Tech_Sql = @Tech_Sql + 'SUM(case sz.sizeid when ''' + A.sizeid
    + ''' then t.ph_nums else null end) as ''ph' + A.sizeid + ''','
FROM    #sizegroup AS A;


SELECT  @Tech_Sql = @Tech_Sql + 'SUM(case sz.sizeid when ''' + A.sizeid
    + ''' then t.xpcy_nums else null end) as ''xpcy' + A.sizeid + ''','
FROM    #sizegroup AS A;

SELECT  @Tech_Sql = @Tech_Sql + 'SUM(case sz.sizeid when ''' + A.sizeid
    + ''' then t.fh_nums else null end) as ''fh' + A.sizeid + ''','
FROM    #sizegroup AS A;

SELECT  @Tech_Sql = @Tech_Sql + 'SUM(case sz.sizeid when ''' + A.sizeid
    + ''' then t.xfcy_nums else null end) as ''xfcy' + A.sizeid + ''','
FROM    #sizegroup AS A;

SELECT  @Tech_Sql = @Tech_Sql + 'SUM(case sz.sizeid when ''' + A.sizeid
    + ''' then t.pfcy_nums else null end) as ''pfcy' + A.sizeid + ''','
FROM    #sizegroup AS A;

SELECT  @Tech_Sql = @Tech_Sql + '1' + 'as s_order ';

SELECT @Tech_Sql = @Tech_Sql + ' 
,sum (xq_nums) as xq_sums,sum (ph_nums) as ph_sums,sum (xpcy_nums) as xpcy_sums,sum (fh_nums) as fh_sums
,sum (xfcy_nums) as xfcy_sums,sum (pfcy_nums) as pfcy_sums

INTO @@temptable  
FROM  #table t 
INNER JOIN dbo.u_indent i ON t.id = i.id
INNER JOIN dbo.b_clothing clt ON t.clothing_id = clt.id                  
INNER JOIN dbo.b_style s ON clt.style_id = s.id          
INNER JOIN dbo.b_color cl ON clt.color_id = cl.id
INNER JOIN dbo.b_size sz ON clt.size_id = sz.id  
INNER JOIN dbo.b_depot setdpt ON t.setdepot_id = setdpt.id
INNER JOIN dbo.b_depot dpt ON t.depot_id = dpt.id      
WHERE i.d_type IN ( {2} )
GROUP BY t.id,s.styleid,s.s_name,cl.colorid,cl.colorname 
ORDER BY MAX(i.code),s.styleid,s.s_name,cl.colorid,cl.colorname,MAX(sz.showorder)';

EXEC(@Tech_Sql);", begDate, endDate, filter_dtype);

            #endregion

            // The builder runs the permission tables and this script together.
            sqlBuilder.Sql.AppendLine(sqlReport);

            // The pivot text adds six CASE sums per size (xq, ph, xpcy, fh, xfcy, pfcy) and no
            // stock columns. Each row starts with the request code and the setdepot and depot
            // codes and names, all taken through MAX per group, and ROW_NUMBER orders by request
            // code, style and colour. Because b_depot is joined twice with INNER JOIN, a row whose
            // setdepot_id or depot_id has no b_depot match does not appear.
            sqlBuilder.Execute(new ExecuteOption());

            // As in QueryReport, the result is the builder's table name. The number of columns in
            // that table depends on how many sizes #sizegroup held.
            return sqlBuilder.TableName;
        }

        /// <summary>
        ///     货号需求配发统计表
        /// </summary>
        public string QueryOneReport(DbReport db, CloudParamEntity param)
        {
            // The store and style permission tables are appended before the script that joins
            // them.
            var sqlBuilder = new SqlBuilderEntity(db);
            // #dpt is joined in all five inserts, and the final query joins b_depot on depot_id to
            // get the store code and name.
            sqlBuilder.AddPowerDepot(param);
            // #sty is joined through b_clothing in every insert, so each measure is limited to the
            // caller's styles.
            sqlBuilder.AddPowerStyle(param);
            // The bounds fill {0} and {1} in all five inserts, and each is compared with that
            // document's own sure_date.
            var begDate = EscapeSqlValue(param.Get("filter_begdate").Value);
            // Both ends are inclusive.
            var endDate = EscapeSqlValue(param.Get("filter_enddate").Value);
            // Only the request insert uses {2}. The allocation insert, the shipment insert and the
            // two pending-allocation inserts ignore the tick flags.
            var need = param.Get("filter_need").ToBool() ? 0 : -99;
            // As a result, unticking types lowers xq_nums alone, and xpcy and xfcy can become
            // negative, just as in QueryReport.
            var match = param.Get("filter_match").ToBool() ? 1 : -99;
            // The measures follow the same sign pattern as QueryReport: xpcy is request minus
            // allocation, xfcy is request minus shipment, and pfcy is allocation minus shipment.
            var sell = param.Get("filter_sell").ToBool() ? 2 : -99;
            // Rows tagged dtype 4 hold the quantities of confirmed allocations in the range that
            // no u_sell header names through cz_id, whatever that sale's own state or date.
            var help = param.Get("filter_help").ToBool() ? 3 : -99;
            // Rows tagged dtype 5 hold the quantities of confirmed allocations that at least one
            // u_sell header names, where that header has sure < 1 and chk_sure < 1. An allocation
            // with one such sale and one confirmed sale still counts in full.
            var buy = param.Get("filter_buy").ToBool() ? 4 : -99;
            // Example for one store and size: allocation Q1 of 5 with no sale and allocation Q2 of
            // 3 with an unconfirmed sale give ypwf 5 and ytzwf 3.
            var filter_dtype = string.Format("{0},{1},{2},{3},{4}", need, match, sell, help, buy);

            #region

            // This report has no size pivot. Each output row is one store, item and size, so
            // #sizegroup is not built.
            var sqlReport = string.Format(@"
IF OBJECT_ID('tempdb..#table') <> 0 DROP TABLE #table;

CREATE TABLE #table
(
    dtype INT,
    d_name VARCHAR(100),
    clothing_id VARCHAR(50),
    depot_id VARCHAR(36),
    xq_nums INT,
    ph_nums INT,
    xpcy_nums INT,
    fh_nums INT,
    xfcy_nums INT,
    pfcy_nums INT,
    ypwf_nums INT,
    ytzwf_nums INT
);

--计算需求
INSERT INTO #table
( 
    dtype,
    d_name,
    clothing_id,
    depot_id,
    xq_nums,
    xpcy_nums,
    xfcy_nums
)
SELECT 1,
       '需求数',
       b.clothing_id,
       d.id,
       SUM(nums),
       SUM(nums) AS xpcy_nums,
       SUM(nums) AS xfcy_nums
FROM dbo.u_indent a (NOLOCK),
       u_indentsub b (NOLOCK),
       dbo.b_clothing c (NOLOCK),
       #dpt d,
       #sty e
WHERE  a.id = b.code
       AND a.sure > 0
       AND a.sure_date >= '{0}'
       AND a.sure_date <= '{1}'
       AND b.clothing_id = c.id
       AND a.depot_id = d.id
       AND c.style_id = e.id
       AND a.d_type IN ( {2} )
GROUP BY b.clothing_id,d.id ;

--计算配货
INSERT INTO #table
( 
    dtype,
    d_name,
    clothing_id,
    depot_id,
    ph_nums,
    xpcy_nums,
    pfcy_nums
)
SELECT 2,
       '配货数',
       b.clothing_id,
       d.id,
       SUM(nums) AS ph_nums,
       -1 * SUM(nums) AS xpcy_nums,
       SUM(nums) AS pfcy_nums
FROM dbo.u_quota a (NOLOCK),
       u_quotasub b (NOLOCK),
       dbo.b_clothing c (NOLOCK),
       #dpt d,
       #sty e
WHERE  a.id = b.code
       AND a.sure > 0
       AND a.sure_date >= '{0}'
       AND a.sure_date <= '{1}'
       AND b.clothing_id = c.id
       AND a.depot_id = d.id
       AND c.style_id = e.id
GROUP BY b.clothing_id,d.id ;

--计算发货
INSERT INTO #table
(   
    dtype,
    d_name,
    clothing_id,
    depot_id,
    fh_nums,
    xfcy_nums,
    pfcy_nums
)
SELECT 3,
       '发货数',
       b.clothing_id,
       d.id,
       SUM(nums) AS fh_nums,
       -1 * SUM(nums) AS xfcy_nums,
       -1 * SUM(nums) AS pfcy_nums
FROM dbo.u_sell a (NOLOCK),
       u_sellsub b (NOLOCK),
       dbo.b_clothing c (NOLOCK),
       #dpt d,
       #sty e
WHERE  a.id = b.code
       AND a.sure > 0
       AND a.sure_date >= '{0}'
       AND a.sure_date <= '{1}'
       AND b.clothing_id = c.id
       AND a.depot_id = d.id
       AND c.style_id = e.id
GROUP BY b.clothing_id,d.id ;

--计算已配未发
INSERT INTO #table
( 
    dtype,
    d_name,
    clothing_id,
    depot_id,
    ypwf_nums
)
SELECT 4,
       '已配未发',
       b.clothing_id,
       d.id,
       SUM(nums) AS ypwf_nums
FROM dbo.u_quota a (NOLOCK),
       u_quotasub b (NOLOCK),
       dbo.b_clothing c (NOLOCK),
       #dpt d,
       #sty e
WHERE  a.id = b.code
       AND a.sure > 0
       AND a.sure_date >= '{0}'
       AND a.sure_date <= '{1}'
       AND b.clothing_id = c.id
       AND a.depot_id = d.id
       AND c.style_id = e.id
       AND NOT EXISTS(SELECT * FROM dbo.u_sell sel WHERE a.id=sel.cz_id)
GROUP BY b.clothing_id,d.id ;

--计算已通知未发
INSERT INTO #table
( 
    dtype,
    d_name,
    clothing_id,
    depot_id,
    ytzwf_nums
)
SELECT 5,
       '已通知未发',
       b.clothing_id,
       d.id,
       SUM(nums) AS ytzwf_nums
FROM dbo.u_quota a (NOLOCK),
       u_quotasub b (NOLOCK),
       dbo.b_clothing c (NOLOCK),
       #dpt d,
       #sty e
WHERE  a.id = b.code
       AND a.sure > 0
       AND a.sure_date >= '{0}'
       AND a.sure_date <= '{1}'
       AND b.clothing_id = c.id
       AND a.depot_id = d.id
       AND c.style_id = e.id
       AND EXISTS(SELECT * FROM dbo.u_sell sel WHERE sel.sure < 1 AND sel.chk_sure < 1 and a.id=sel.cz_id)
GROUP BY b.clothing_id,d.id ;

SELECT ROW_NUMBER() OVER(ORDER BY dpt.depotid,s.styleid,cl.colorid,sz.showorder,sz.sizeid) AS xuhao
       ,dpt.depotid,dpt.s_name as depot_name,clt.clothingid,s.styleid
       ,s.s_name as style_name,cl.colorid,cl.colorname,sz.sizeid,sz.showorder
       ,sum (xq_nums) as xq_sums,sum (ph_nums) as ph_sums,sum (xpcy_nums) as xpcy_sums,sum (fh_nums) as fh_sums
       ,sum (xfcy_nums) as xfcy_sums,sum (pfcy_nums) as pfcy_sums,sum (ypwf_nums) as ypwf_snums
       ,sum (ytzwf_nums) as ytzwf_snums,s.st_dl,s.st_type,s.st_cloth
into @@temptable 
FROM #table t                                         
INNER JOIN dbo.b_depot dpt (NOLOCK) ON t.depot_id = dpt.id                                     
INNER JOIN dbo.b_clothing clt (NOLOCK) ON t.clothing_id = clt.id                     
INNER JOIN dbo.b_style s (NOLOCK) ON clt.style_id = s.id
INNER JOIN dbo.b_color cl (NOLOCK) ON clt.color_id = cl.id
INNER JOIN dbo.b_size sz (NOLOCK) ON clt.size_id = sz.id      
where 1=1
GROUP BY dpt.depotid,dpt.s_name,clt.clothingid,s.styleid,s.s_name,cl.colorid,cl.colorname,sz.sizeid,s.st_dl,s.st_type,s.st_cloth,sz.showorder
ORDER BY dpt.depotid,s.styleid,cl.colorid,sz.showorder;
", begDate, endDate, filter_dtype);

            #endregion

            // The final SELECT groups by store, item code, style, colour and size, plus the style
            // fields st_dl, st_type and st_cloth, so each output row is one item size at one
            // store. The two pending sums come out as ypwf_snums and ytzwf_snums.
            sqlBuilder.Sql.AppendLine(sqlReport);

            // The script drops #table if it exists before creating it, so a repeated run on the
            // same connection does not fail at CREATE TABLE.
            sqlBuilder.Execute(new ExecuteOption());

            // The rows in the named table are ordered by store code, style, colour and size show
            // order.
            return sqlBuilder.TableName;
        }

        /// <summary>
        ///     商户需求配发统计表
        /// </summary>
        public string QueryOneMerchantReport(DbReport db, CloudParamEntity param)
        {
            // This report works per store over d_type 0 to 4. Each type gets a requested table, a
            // shipped table and a remaining table.
            var sqlBuilder = new SqlBuilderEntity(db);
            // The bounds go into BETWEEN tests, so both ends are inclusive. Every block below
            // filters on the request's sure_date only.
            var begDate = EscapeSqlValue(param.Get("filter_begdate").Value);
            // There is no d_type list here. Each block fixes its own d_type, and the tick flags
            // are applied afterwards by subtracting shipped amounts from the combined totals.
            var endDate = EscapeSqlValue(param.Get("filter_enddate").Value);
            // The permission tables are appended before the drop statements and the blocks. What
            // matters is the order of the appended SQL, not the order in which the C# statements
            // read dates and add tables.
            sqlBuilder.AddPowerDepot(param);
            // #sty is tested with EXISTS on the style of each line's item. In the shipped tables
            // that item comes from u_sellsub, so a request with no shipment yields a null style,
            // fails the test and adds nothing to the shipped totals.
            sqlBuilder.AddPowerStyle(param);
            // Every temp table used later is dropped first, so running again on the same
            // connection does not fail on SELECT INTO.
            sqlBuilder.AppendLine(string.Format(@"
if object_id('tempdb..#dhd')<>0 drop table #dhd;
if object_id('tempdb..#yfdh')<>0 drop table #yfdh;
if object_id('tempdb..#wfdh')<>0 drop table #wfdh;
if object_id('tempdb..#bhd')<>0 drop table #bhd;
if object_id('tempdb..#yfbh')<>0 drop table #yfbh;
if object_id('tempdb..#wfbh')<>0 drop table #wfbh;
if object_id('tempdb..#phd')<>0 drop table #phd;
if object_id('tempdb..#yfph')<>0 drop table #yfph;
if object_id('tempdb..#wfph')<>0 drop table #wfph;
if object_id('tempdb..#dxd')<>0 drop table #dxd;
if object_id('tempdb..#yfdxd')<>0 drop table #yfdxd;
if object_id('tempdb..#wfdxd')<>0 drop table #wfdxd;
if object_id('tempdb..#mdd')<>0 drop table #mdd;
if object_id('tempdb..#yfmdd')<>0 drop table #yfmdd;
if object_id('tempdb..#wfmdd')<>0 drop table #wfmdd;

"));
            // In each block, shipped totals follow request to u_quota to u_sell through cz_id.
            // Only shipped lines whose style passes #sty are summed.
            sqlBuilder.AppendLine(string.Format(@"
select  a.depot_id, SUM(sub.nums)dhnums,SUM(sub.nums*sub.s_price) dhprice ,SUM(sub.nums*sub.x_price) dhxprice
into #dhd
from u_indent a 
left join u_indentsub sub on a.id=sub.code
left join b_clothing clo on sub.clothing_id=clo.id
where a.sure_date between '{0}' and '{1}' and a.d_type=0 and a.sure>0
and exists(select 1 from #dpt  b where a.depot_id=b.id)
and exists(select 1 from #sty  b where clo.style_id=b.id)
group by a.depot_id

select a.depot_id, SUM(sub.nums)yfdhnums,SUM(sub.nums*sub.s_price) yfdhprice,SUM(sub.nums*sub.x_price) yfdhxprice
into #yfdh
from u_indent a 
left join u_quota b on a.id=b.cz_id
left join u_sell c on b.id=c.cz_id
left join u_sellsub sub on c.id=sub.code
left join b_clothing clo on sub.clothing_id=clo.id
where a.sure_date between '{0}' and '{1}' and a.d_type=0 and a.sure>0
and exists(select 1 from #dpt  b where a.depot_id=b.id)
and exists(select 1 from #sty  b where clo.style_id=b.id)
group by a.depot_id

select a.depot_id, case  sum(a.dhnums-isnull(b.yfdhnums,0)) when 0 then null else sum(a.dhnums-isnull(b.yfdhnums,0)) end  wfdhnums ,
case sum(a.dhprice-isnull(b.yfdhprice,0)) when 0 then null else sum(a.dhprice-isnull(b.yfdhprice,0)) end wfdhprice,
case sum(a.dhxprice-isnull(b.yfdhxprice,0)) when 0 then null else sum(a.dhxprice-isnull(b.yfdhxprice,0)) end wfdhxprice,
max(a.dhnums)dhnums,max(a.dhprice)dhprice,max(a.dhxprice)dhxprice,max(b.yfdhprice)yfdhprice,max(b.yfdhxprice)yfdhxprice,max(b.yfdhnums)yfdhnums
into #wfdh
from #dhd a
full outer join #yfdh b on a.depot_id=b.depot_id 
group by a.depot_id ", begDate, endDate));
            // This is the d_type 1 block, with prefix bh: requested amounts go in #bhd, shipped
            // amounts in #yfbh, and remaining amounts in #wfbh. The prefixes run dh, bh, ph, dx
            // and mdd for d_type 0 to 4. Each block sums nums, nums times s_price, and nums times
            // x_price.
            sqlBuilder.AppendLine(string.Format(@"
select  a.depot_id, SUM(sub.nums)bhnums,SUM(sub.nums*sub.s_price) bhprice ,SUM(sub.nums*sub.x_price) bhxprice
into #bhd
from u_indent a 
left join u_indentsub sub on a.id=sub.code
left join b_clothing clo on sub.clothing_id=clo.id
where a.sure_date between '{0}' and '{1}' and a.d_type=1 and a.sure>0
and  exists(select 1 from #dpt  b where a.depot_id=b.id)
and exists(select 1 from #sty  b where clo.style_id=b.id)
group by a.depot_id

select a.depot_id, SUM(sub.nums)yfbhnums,SUM(sub.nums*sub.s_price) yfbhprice,SUM(sub.nums*sub.x_price) yfbhxprice
into #yfbh
from u_indent a 
left join u_quota b on a.id=b.cz_id
left join u_sell c on b.id=c.cz_id
left join u_sellsub sub on c.id=sub.code
left join b_clothing clo on sub.clothing_id=clo.id
where a.sure_date between '{0}' and '{1}' and a.d_type=1 and a.sure>0
and exists(select 1 from #dpt  b where a.depot_id=b.id)
and exists(select 1 from #sty  b where clo.style_id=b.id)
group by a.depot_id

select a.depot_id,case  sum(a.bhnums-isnull(b.yfbhnums,0)) when 0 then null else  sum(a.bhnums-isnull(b.yfbhnums,0)) end wfbhnums,
case sum(a.bhprice-isnull(b.yfbhprice,0)) when 0 then null else sum(a.bhprice-isnull(b.yfbhprice,0)) end  wfbhprice,max(a.bhnums)bhnums,max(a.bhprice)bhprice,max(b.yfbhprice)yfbhprice,max(a.bhxprice)bhxprice,max(b.yfbhxprice)yfbhxprice,max(b.yfbhnums)yfbhnums,
case sum(a.bhxprice-isnull(b.yfbhxprice,0)) when 0 then null else sum(a.bhxprice-isnull(b.yfbhxprice,0)) end  wfbhxprice
into #wfbh
from #bhd a
full outer join #yfbh b on a.depot_id=b.depot_id 
group by a.depot_id ", begDate, endDate));
            // This is the d_type 2 block (ph). The remaining table joins requested and shipped per
            // store with a full outer join and takes requested minus shipped, counting a missing
            // shipped figure as 0. For example, 10 requested and 4 shipped give wfphnums 6, while
            // 10 and 10 give null, because a zero difference is turned into null.
            sqlBuilder.AppendLine(string.Format(@"
            select  a.depot_id, SUM(sub.nums)phnums,SUM(sub.nums*sub.s_price) phprice ,SUM(sub.nums*sub.x_price) phxprice
into #phd
from u_indent a 
left join u_indentsub sub on a.id=sub.code
left join b_clothing clo on sub.clothing_id=clo.id
where a.sure_date between '{0}' and '{1}' and a.d_type=2 and a.sure>0
and  exists(select 1 from #dpt  b where a.depot_id=b.id)
and exists(select 1 from #sty  b where clo.style_id=b.id)
group by a.depot_id

select a.depot_id, SUM(sub.nums)yfphnums,SUM(sub.nums*sub.s_price) yfphprice,SUM(sub.nums*sub.x_price)  yfphxprice
into #yfph
from u_indent a 
left join u_quota b on a.id=b.cz_id
left join u_sell c on b.id=c.cz_id
left join u_sellsub sub on c.id=sub.code
left join b_clothing clo on sub.clothing_id=clo.id
where a.sure_date between '{0}' and '{1}' and a.d_type=2 and a.sure>0
and exists(select 1 from #dpt  b where a.depot_id=b.id)
and exists(select 1 from #sty  b where clo.style_id=b.id)
group by a.depot_id

select a.depot_id, case sum(a.phnums-isnull(b.yfphnums,0)) when 0 then null else sum(a.phnums-isnull(b.yfphnums,0)) end wfphnums,
case sum(a.phprice-isnull(b.yfphprice,0)) when 0 then null else sum(a.phprice-isnull(b.yfphprice,0)) end wfphprice,max(a.phnums)phnums,max(a.phprice)phprice,max(b.yfphprice)yfphprice,max(a.phxprice)phxprice,max(b.yfphxprice)yfphxprice,max(b.yfphnums)yfphnums,
case sum(a.phxprice-isnull(b.yfphxprice,0)) when 0 then null else sum(a.phxprice-isnull(b.yfphxprice,0)) end wfphxprice
into #wfph
from #phd a
full outer join #yfph b on a.depot_id=b.depot_id 
group by a.depot_id ", begDate, endDate));
            // This is the d_type 3 block (dx). The shipped side follows every allocation made from
            // a request and every sale made from those allocations, without checking the sale's
            // date or confirmation. Sales confirmed after endDate therefore still reduce the
            // remaining figure.
            sqlBuilder.AppendLine(string.Format(@"
     

select  a.depot_id, SUM(sub.nums)dxnums,SUM(sub.nums*sub.s_price) dxprice  ,SUM(sub.nums*sub.x_price) dxxprice
into #dxd
from u_indent a 
left join u_indentsub sub on a.id=sub.code
left join b_clothing clo on sub.clothing_id=clo.id
where a.sure_date between '{0}' and '{1}' and a.d_type=3 and a.sure>0
and  exists(select 1 from #dpt  b where a.depot_id=b.id)
and exists(select 1 from #sty  b where clo.style_id=b.id)
group by a.depot_id

select a.depot_id, SUM(sub.nums)yfdxdnums,SUM(sub.nums*sub.s_price) yfdxdprice  ,SUM(sub.nums*sub.x_price)yfdxxdprice
into #yfdxd
from u_indent a 
left join u_quota b on a.id=b.cz_id
left join u_sell c on b.id=c.cz_id
left join u_sellsub sub on c.id=sub.code
left join b_clothing clo on sub.clothing_id=clo.id
where a.sure_date between '{0}' and '{1}' and a.d_type=3 and a.sure>0
and exists(select 1 from #dpt  b where a.depot_id=b.id)
and exists(select 1 from #sty  b where clo.style_id=b.id)
group by a.depot_id

select a.depot_id, case sum(a.dxnums-isnull(b.yfdxdnums,0)) when 0 then null else sum(a.dxnums-isnull(b.yfdxdnums,0)) end wfdxdnums,
case sum(a.dxprice-isnull(b.yfdxdprice,0)) when 0 then null else  sum(a.dxprice-isnull(b.yfdxdprice,0)) end wfdxdprice,max(a.dxnums)dxnums,max(a.dxprice)dxprice,max(b.yfdxdprice)yfdxdprice,max(a.dxxprice)dxxprice,max(b.yfdxxdprice)yfdxxdprice,max(b.yfdxdnums)yfdxdnums,
case sum(a.dxxprice-isnull(b.yfdxxdprice,0)) when 0 then null else  sum(a.dxxprice-isnull(b.yfdxxdprice,0)) end wfdxxdprice
into #wfdxd
from #dxd a
full outer join #yfdxd b on a.depot_id=b.depot_id 
group by a.depot_id  ", begDate, endDate));
            // This is the d_type 4 block (mdd). The MAX columns in each remaining table pass the
            // requested and shipped figures through unchanged, because #mdd and #yfmdd each hold
            // one row per store.
            sqlBuilder.AppendLine(string.Format(@"
select  a.depot_id, SUM(sub.nums)mddnums,SUM(sub.nums*sub.s_price) mddprice ,SUM(sub.nums*sub.x_price) mddxprice
into #mdd
from u_indent a 
left join u_indentsub sub on a.id=sub.code
left join b_clothing clo on sub.clothing_id=clo.id
where a.sure_date between '{0}' and '{1}' and a.d_type=4 and a.sure>0
and  exists(select 1 from #dpt  b where a.depot_id=b.id)
and exists(select 1 from #sty  b where clo.style_id=b.id)
group by a.depot_id

select a.depot_id, SUM(sub.nums)yfmddnums,SUM(sub.nums*sub.s_price) yfmddprice,SUM(sub.nums*sub.x_price) yfmddxprice
into #yfmdd
from u_indent a 
left join u_quota b on a.id=b.cz_id
left join u_sell c on b.id=c.cz_id
left join u_sellsub sub on c.id=sub.code
left join b_clothing clo on sub.clothing_id=clo.id
where a.sure_date between '{0}' and '{1}' and a.d_type=4 and a.sure>0
and exists(select 1 from #dpt  b where a.depot_id=b.id)
and exists(select 1 from #sty  b where clo.style_id=b.id)
group by a.depot_id

select a.depot_id,case sum(a.mddnums-isnull(b.yfmddnums,0)) when 0 then null else sum(a.mddnums-isnull(b.yfmddnums,0)) end  wfmddnums,
case sum(a.mddprice-isnull(b.yfmddprice,0)) when 0 then null else sum(a.mddprice-isnull(b.yfmddprice,0)) end wfmddprice,max(a.mddnums)mddnums,
case sum(a.mddxprice-isnull(b.yfmddxprice,0)) when 0 then null else sum(a.mddxprice-isnull(b.yfmddxprice,0)) end wfmddxprice,
max(a.mddprice)mddprice,max(b.yfmddprice)yfmddprice,max(a.mddxprice)mddxprice,max(b.yfmddxprice)yfmddxprice,max(b.yfmddnums)yfmddnums
into #wfmdd
from #mdd a
full outer join #yfmdd b on a.depot_id=b.depot_id 
group by a.depot_id ", begDate, endDate));
            // The store lists of the five remaining tables are merged in two steps: first types 0,
            // 1 and 2, then types 3 and 4. This way every store seen in any type gets exactly one
            // driving row in #Fivedepotid.
            sqlBuilder.AppendLine(string.Format(@"
if OBJECT_ID('tempdb..#alldepotid')<>0 drop table #alldepotid
select  case isnull(a.depot_id,0) when 0 then c.depot_id else a.depot_id end depot_id 
into #alldepotid
from  #wfph c full outer join
(
select  case isnull(a.depot_id,0)  when 0 then b.depot_id else a.depot_id end depot_id
from  #wfbh a 
full outer join #wfdh b on a.depot_id=b.depot_id
)a
 on a.depot_id=c.depot_id

 if OBJECT_ID('tempdb..#Fivedepotid')<>0 drop table #Fivedepotid
 select  case isnull(a.depot_id,0) when 0 then c.depot_id else a.depot_id end depot_id 
 into #Fivedepotid
 from #alldepotid c
  full outer join
 (
select  case isnull(a.depot_id,0)  when 0 then b.depot_id else a.depot_id end depot_id
from  #wfdxd a  
full outer join #wfmdd b on a.depot_id=b.depot_id
)a
 on a.depot_id=c.depot_id
  

 if OBJECT_ID('tempdb..#coutt')<>0 drop table #coutt;
select row_number()over(order by al.depot_id) xuhao,dp.s_name depotname,dp.depotid,
case isnull(a.bhnums,0) when 0 then null else a.bhnums end  bhnums ,
case isnull(a.bhxprice,0) when 0 then null else a.bhxprice end  bhxprice ,
case isnull(a.bhprice,0)  when 0 then null else a.bhprice end  bhprice
,a.yfbhnums,a.yfbhxprice,a.yfbhprice,a.wfbhnums,a.wfbhxprice,a.wfbhprice,b.dhnums,b.dhprice,b.dhxprice,b.yfdhnums,b.yfdhprice,b.yfdhxprice,b.wfdhnums,b.wfdhprice,b.wfdhxprice,c.phnums,c.phprice,c.phxprice,c.yfphnums,c.yfphprice,c.yfphxprice,c.wfphnums,c.wfphprice,c.wfphxprice,d.dxnums,d.dxprice,d.dxxprice,d.yfdxdnums,d.yfdxdprice,d.yfdxxdprice,d.wfdxdnums,d.wfdxdprice,d.wfdxxdprice,e.mddnums,e.mddprice,e.mddxprice
,e.yfmddnums,e.yfmddprice,e.yfmddxprice,e.wfmddnums,e.wfmddprice,e.wfmddxprice,case isnull(a.yfbhnums,0)+isnull(b.yfdhnums,0)+isnull(c.yfphnums,0)+isnull(d.yfdxdnums,0)+isnull(e.yfmddnums,0)  when 0 then null else isnull(a.yfbhnums,0)+isnull(b.yfdhnums,0)+isnull(c.yfphnums,0)+isnull(d.yfdxdnums,0)+isnull(e.yfmddnums,0) end as znums
,case isnull(a.yfbhprice,0)+isnull(b.yfdhprice,0)+isnull(c.yfphprice,0)+isnull(d.yfdxdprice,0)+isnull(e.yfmddprice,0) when 0 then null else isnull(a.yfbhprice,0)+isnull(b.yfdhprice,0)+isnull(c.yfphprice,0)+isnull(d.yfdxdprice,0)+isnull(e.yfmddprice,0) end as zprice
,case isnull(a.yfbhxprice,0)+isnull(b.yfdhxprice,0)+isnull(c.yfphxprice,0)+isnull(d.yfdxxdprice,0)+isnull(e.yfmddxprice,0) when 0 then null else isnull(a.yfbhxprice,0)+isnull(b.yfdhxprice,0)+isnull(c.yfphxprice,0)+isnull(d.yfdxxdprice,0)+isnull(e.yfmddxprice,0) end as sprice
INTO #coutt
from #Fivedepotid al left join 
#wfbh a on a.depot_id=al.depot_id
full outer join #wfdh b on al.depot_id=b.depot_id
full outer join #wfph c on al.depot_id=c.depot_id
full outer join #wfdxd d on al.depot_id=d.depot_id
full outer join #wfmdd e on al.depot_id=e.depot_id
left join b_depot dp on al.depot_id=dp.id 
", begDate, endDate));
            // Each unticked type has its shipped amounts taken back out of the totals. For
            // example, with need unticked, 8 minus 5 leaves 3. A total already null stays null,
            // because null minus anything is null.
            if (!param.Get("filter_need").ToBool())
            {
                //需求未勾选
                sqlBuilder.AppendLine(
                    @" update #coutt set znums=znums-isnull(yfdhnums,0) , zprice=zprice-isnull(yfdhprice,0),sprice=sprice-isnull(yfdhxprice,0)");
            }
            // Unticked match removes the d_type 1 (yfbh) shipped amounts.
            if (!param.Get("filter_match").ToBool())
            {
                //配货未勾选
                sqlBuilder.AppendLine(
                    @"update #coutt set znums=znums-isnull(yfbhnums,0) , zprice=zprice-isnull(yfbhprice,0),sprice=sprice-isnull(yfbhxprice,0)");
            }
            // Unticked sell removes the d_type 2 (yfph) shipped amounts.
            if (!param.Get("filter_sell").ToBool())
            {
                //发货未勾选
                sqlBuilder.AppendLine(
                    @"update #coutt set znums=znums-isnull(yfphnums,0) , zprice=zprice-isnull(yfphprice,0),sprice=sprice-isnull(yfphxprice,0)");
            }
            // Unticked help removes the d_type 3 (yfdxd) shipped amounts.
            if (!param.Get("filter_help").ToBool())
            {
                //调出调入未勾选
                sqlBuilder.AppendLine(
                    @"update #coutt set znums=znums-isnull(yfdxdnums,0) , zprice=zprice-isnull(yfdxdprice,0),sprice=sprice-isnull(yfdxxdprice,0)");
            }
            // Unticked buy removes the d_type 4 (yfmdd) shipped amounts.
            if (!param.Get("filter_buy").ToBool())
            {
                //门店订货未勾选
                sqlBuilder.AppendLine(
                    @"update #coutt set znums=znums-isnull(yfmddnums,0) , zprice=zprice-isnull(yfmddprice,0),sprice=sprice-isnull(yfmddxprice,0)");
            }
            // The updates above can bring a total to 0, so zero values are mapped to null again
            // for display.
            sqlBuilder.AppendLine(@" select *,case znums when 0 then null else znums end zznums,
                                       case zprice when 0 then null else zprice end zzprice,
                                       case sprice when 0 then null else sprice end ssprice INTO @@temptable  from #coutt ");
            // This WHERE clause attaches to the SELECT just appended, so nothing may be appended
            // between them. Rows whose three totals are all 0 or null are dropped, since null <> 0
            // is not true.
            if (!param.Get("filter_cz_down").ToBool())
            {
                //未勾选筛选待处理商品时,过滤掉所有为空的纪录
                sqlBuilder.AppendLine(@"where (znums<>0 or zprice<>0 or sprice<>0)");
            }

            // All the appended statements run as one batch, in the order they were added.
            sqlBuilder.Execute(new ExecuteOption());

            // In #coutt, znums, zprice and sprice add up the shipped (yf) figures of the five
            // types, using the s_price and x_price products for the two money totals. The caller
            // receives the name of the table holding these rows after the optional subtractions
            // and the zero-to-null mapping.
            return sqlBuilder.TableName;
        }

        /// <summary>
        ///     转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // A null value comes back as null. Any other value has each single quote doubled so it
            // stays inside a quoted SQL literal.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
