#region 程序描述｜REPORT
/*
 * 描述：计划与库存对比表   方法接口声明
 */

#endregion


using System;
using System.Data;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 计划与库存对比表  类接口定义
    /// </summary>
    public class DAPlanAndStockContrastReport
    {
        /// <summary>
        /// 获取计划尺码数据集
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public DbArray GetPlanSizeGroup(DbReport db, CloudParamEntity param)
        {
            // Builds one SQL batch that gathers every size appearing in plans, make orders,
            // cutting schedules, arrival notices, stock records, factory returns and current
            // stock, then returns the distinct size names ordered by their display order.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // The two filter dates are pasted into the script as quoted literals instead of SQL
            // parameters, so both go through EscapeSql before formatting.
            string begDate = param.Get("filter_begdate").Value;
            string endDate = param.Get("filter_enddate").Value;
            // The script joins #dpt, #sty and #supp but never creates them, so it depends on
            // whatever the builder already holds; here that is the three AddPower calls, whose
            // output is placed ahead of this text. The same size can be inserted once per source,
            // and the final GROUP BY sz.sizeid removes those repeats. The current-stock block has
            // no date or supplier condition, so it adds every size held in the permitted depots
            // and styles. The stock-records block has no supplier join.
            string seltxt = @"IF OBJECT_ID('tempdb..#sizegroup') <> 0 DROP TABLE #sizegroup;

CREATE TABLE #sizegroup(size_id VARCHAR(50));

--计划尺码    
INSERT INTO #sizegroup(size_id)
SELECT  c.size_id
FROM    dbo.u_plan a (NOLOCK) ,
        dbo.u_plansub b (NOLOCK) ,
        dbo.b_clothing c (NOLOCK) ,
        #dpt d ,
        #sty e ,
        #supp sup
WHERE   a.id = b.code
        AND a.sure > 0
        AND a.sure_date >= '{0}'
        AND a.sure_date <= '{1}'
        AND b.clothing_id = c.id
        AND a.depot_id = d.id
        AND c.style_id = e.id
        AND a.supplier_id = sup.id
GROUP BY c.size_id;

--生产制造尺码  
INSERT INTO #sizegroup(size_id)
SELECT  c.size_id
FROM    dbo.u_make a (NOLOCK) ,
        dbo.u_makesub b (NOLOCK) ,
        dbo.b_clothing c (NOLOCK) ,
        #dpt d ,
        #sty e ,
        #supp sup
WHERE   a.id = b.code
        AND a.sure > 0
        AND a.sure_date >= '{0}'
        AND a.sure_date <= '{1}'
        AND b.clothing_id = c.id
        AND a.depot_id = d.id
        AND c.style_id = e.id
        AND a.supplier_id = sup.id
GROUP BY c.size_id;

--生产裁床尺码  
INSERT INTO #sizegroup(size_id)
SELECT  c.size_id
FROM    dbo.u_plansked a (NOLOCK) ,
        dbo.u_planskedsub b (NOLOCK) ,
        dbo.b_clothing c (NOLOCK) ,
        #dpt d ,
        #sty e ,
        #supp sup
WHERE   a.id = b.code
        AND a.sure > 0
        AND a.sure_date >= '{0}'
        AND a.sure_date <= '{1}'
        AND b.clothing_id = c.id
        AND a.depot_id = d.id
        AND c.style_id = e.id
        AND a.supplier_id = sup.id
GROUP BY c.size_id;

--到货通知尺码  
INSERT INTO #sizegroup(size_id)
SELECT  c.size_id
FROM    dbo.u_indepotplan a (NOLOCK) ,
        dbo.u_indepotplansub b (NOLOCK) ,
        dbo.b_clothing c (NOLOCK) ,
        #dpt d ,
        #sty e ,
        #supp sup
WHERE a.id = b.code
        AND a.sure > 0
        AND a.sure_date >= '{0}'
        AND a.sure_date <= '{1}'
        AND b.clothing_id = c.id
        AND a.depot_id = d.id
        AND c.style_id = e.id
        AND a.supplier_id = sup.id
GROUP BY c.size_id;

--入库尺码        
INSERT INTO #sizegroup(size_id)
SELECT c.size_id
FROM dbo.b_stock_records a ,
     dbo.b_clothing c (NOLOCK) ,
     #dpt d ,
     #sty e
WHERE 1 = 1
     AND a.sure_date >= '{0}'
     AND a.sure_date <= '{1}'
     AND a.clothing_id = c.id
     AND a.depot_id = d.id
     AND c.style_id = e.id
GROUP BY c.size_id;
        
--退厂尺码  
INSERT INTO #sizegroup(size_id)
SELECT c.size_id
FROM dbo.u_outdepot a (NOLOCK) ,
     dbo.u_outdepotsub b (NOLOCK) ,
     dbo.b_clothing c (NOLOCK) ,
     #dpt d ,
     #sty e ,
     #supp sup
WHERE a.id = b.code
      AND a.sure > 0
      AND a.sure_date >= '{0}'
      AND a.sure_date <= '{1}'
      AND b.clothing_id = c.id
      AND a.depot_id = d.id
      AND c.style_id = e.id
      AND a.supplier_id = sup.id
GROUP BY c.size_id;

--库存尺码        
INSERT INTO #sizegroup(size_id)
SELECT  b.size_id
FROM    dbo.b_stock a (NOLOCK) ,
        dbo.b_clothing b (NOLOCK) ,
        #dpt c ,
        #sty d
WHERE   a.depot_id = c.id
        AND a.clothing_id = b.id
        AND b.style_id = d.id
GROUP BY b.size_id;

        
SELECT  sz.sizeid sizename
FROM    #sizegroup sg ,
        dbo.b_size sz (NOLOCK)
WHERE   sg.size_id = sz.id
GROUP BY sz.sizeid
ORDER BY MAX(showorder);";
            // string.Format fills {0} and {1} with the escaped begin and end dates. Any literal
            // brace added to the template later must be doubled, or Format throws a
            // FormatException.
            seltxt = string.Format(seltxt, EscapeSql(begDate), EscapeSql(endDate));
            // These three calls run before the script is appended, so their SQL comes first in
            // sb.Sql and can set up the temp tables the script joins.
            sb.AddPowerSupplier(param);
            sb.AddPowerDepot(param);
            sb.AddPowerStyle(param);
            sb.Sql.AppendLine(seltxt);
            // All values are already inlined in the SQL text, so an empty anonymous object is
            // passed as the parameter set.
            return sb.Query(new { });
        }



        /// <summary>
        /// 返回表名称
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryReport(DbReport db, CloudParamEntity param)
        {
            // Builds a per-size pivot of plan, make, cut, arrival, in-depot, return and stock
            // quantities for the date range. It also computes several net differences between
            // these stages, then writes the result into a table and returns that table's name. Two
            // batches run in order: the first fixes the size columns, and the second fills #table
            // and pivots it.
            string begDate = param.Get("filter_begdate").Value;
            string endDate = param.Get("filter_enddate").Value;
            string sby = param.Get("filter_dtype").Value;
            int sub_total=param.Get("filter_subtotal").ToBool()?1:0;
            int total = param.Get("filter_total").ToBool() ? 1 : 0;
            // The escaped dates are computed once and reused by every string.Format below.
            string safeBegDate = EscapeSql(begDate);
            string safeEndDate = EscapeSql(endDate);

            //过滤临时表
            SqlBuilderEntity dplist = new SqlBuilderEntity(db);

            // dplist is a short-lived builder used only to find the size columns. It carries its
            // own copy of the supplier, depot and style filters because its script joins #supp,
            // #dpt and #sty.
            dplist.AddPowerSupplier(param);
            dplist.AddPowerDepot(param);
            dplist.AddPowerStyle(param);

            // This collects candidate sizes into #size from the same seven sources as
            // GetPlanSizeGroup. The in-depot source here reads u_indepot/u_indepotsub with a
            // supplier join. TOP 14 keeps only the first 14 distinct size names by showorder. Only
            // those sizes get pivot columns below, and rows for any other size add nothing to any
            // column, including the totals.
            dplist.Sql.Append(string.Format(@"
IF OBJECT_ID('tempdb..#sizegroup') <> 0 DROP TABLE #sizegroup;
                                        
IF OBJECT_ID('tempdb..#size') <> 0 DROP TABLE #size;
    
CREATE TABLE #size ( size_id VARCHAR(50) );

--计划尺码    
INSERT INTO #size(size_id)
SELECT c.size_id
FROM dbo.u_plan a (NOLOCK) ,
     dbo.u_plansub b (NOLOCK) ,
     dbo.b_clothing c (NOLOCK) ,
     #dpt d ,
     #sty e ,
     #supp sup
WHERE a.id = b.code
      AND a.sure > 0
      AND a.sure_date >= '{0}'
      AND a.sure_date <= '{1}'
      AND b.clothing_id = c.id
      AND a.depot_id = d.id
      AND c.style_id = e.id
      AND a.supplier_id = sup.id
GROUP BY c.size_id;

--生产制造尺码  
INSERT INTO #size(size_id)
SELECT c.size_id
FROM dbo.u_make a (NOLOCK) ,
     dbo.u_makesub b (NOLOCK) ,
     dbo.b_clothing c (NOLOCK) ,
     #dpt d ,
     #sty e ,
     #supp sup
WHERE a.id = b.code
      AND a.sure > 0
      AND a.sure_date >= '{0}'
      AND a.sure_date <= '{1}'
      AND b.clothing_id = c.id
      AND a.depot_id = d.id
      AND c.style_id = e.id
      AND a.supplier_id = sup.id
GROUP BY c.size_id;

--生产裁床尺码  
INSERT INTO #size(size_id)
SELECT c.size_id
FROM dbo.u_plansked a (NOLOCK) ,
     dbo.u_planskedsub b (NOLOCK) ,
     dbo.b_clothing c (NOLOCK) ,
     #dpt d ,
     #sty e ,
     #supp sup
WHERE a.id = b.code
      AND a.sure > 0
      AND a.sure_date >= '{0}'
      AND a.sure_date <= '{1}'
      AND b.clothing_id = c.id
      AND a.depot_id = d.id
      AND c.style_id = e.id
      AND a.supplier_id = sup.id
GROUP BY c.size_id;

--到货通知尺码  
INSERT INTO #size(size_id)
SELECT c.size_id
FROM dbo.u_indepotplan a (NOLOCK) ,
     dbo.u_indepotplansub b (NOLOCK) ,
     dbo.b_clothing c (NOLOCK) ,
     #dpt d ,
     #sty e ,
     #supp sup
WHERE a.id = b.code
      AND a.sure > 0
      AND a.sure_date >= '{0}'
      AND a.sure_date <= '{1}'
      AND b.clothing_id = c.id
      AND a.depot_id = d.id
      AND c.style_id = e.id
      AND a.supplier_id = sup.id
GROUP BY c.size_id;

--入库尺码        
INSERT INTO #size(size_id)
SELECT c.size_id
FROM dbo.u_indepot a (NOLOCK) ,
     dbo.u_indepotsub b (NOLOCK) ,
     dbo.b_clothing c (NOLOCK) ,
     #dpt d ,
     #sty e,
     #supp sup
WHERE 1 = 1
      AND a.id = b.code
      AND a.sure > 0
      AND a.sure_date >= '{0}'
      AND a.sure_date <= '{1}'
      AND b.clothing_id = c.id
      AND a.depot_id = d.id
      AND c.style_id = e.id
      AND a.supplier_id = sup.id
GROUP BY c.size_id;
        
--退厂尺码  
INSERT INTO #size(size_id)
SELECT c.size_id
FROM dbo.u_outdepot a (NOLOCK) ,
     dbo.u_outdepotsub b (NOLOCK) ,
     dbo.b_clothing c (NOLOCK) ,
     #dpt d ,
     #sty e ,
     #supp sup
WHERE a.id = b.code
      AND a.sure > 0
      AND a.sure_date >= '{0}'
      AND a.sure_date <= '{1}'
      AND b.clothing_id = c.id
      AND a.depot_id = d.id
      AND c.style_id = e.id
      AND a.supplier_id = sup.id
GROUP BY c.size_id

--库存尺码        
INSERT INTO #size(size_id)
SELECT b.size_id
FROM dbo.b_stock a (NOLOCK) ,
     dbo.b_clothing b (NOLOCK) ,
     #dpt c ,
     #sty d
WHERE a.depot_id = c.id
      AND a.clothing_id = b.id
      AND b.style_id = d.id
GROUP BY b.size_id;
        
SELECT top 14 sz.sizeid
FROM #size sg ,
     dbo.b_size sz (NOLOCK)
WHERE sg.size_id = sz.id
GROUP BY sz.sizeid
ORDER BY MAX(showorder);", safeBegDate, safeEndDate));

            // This runs immediately, before the second builder is filled, because its rows decide
            // which SUM(CASE …) columns the main SELECT will contain.
            DataTable dt = db.QueryTable(dplist.Sql.ToString());

            // sb is a separate builder for the main batch. The three AddPower calls are repeated
            // for it because its inserts join #supp, #dpt and #sty again.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerSupplier(param);
            sb.AddPowerDepot(param);
            sb.AddPowerStyle(param);
            // #table is a long staging table with one row per source per clothing_id. Each source
            // fills only its own columns and leaves the rest NULL, so the pivot later can SUM
            // across rows without the sources interfering. The *_dif columns hold signed
            // contributions: the earlier stage adds and the later stage subtracts.
            sb.AppendLine(@"  
IF OBJECT_ID('tempdb..#table') <> 0 DROP TABLE #table;    
                                              
CREATE TABLE #table
(
    dtype INT ,
    d_name VARCHAR(100) ,
    clothing_id VARCHAR(50) ,
    sure_date DATE,
    min_makedate DATE,
    max_makedate DATE,
    jh_nums INT ,
    rk_nums INT ,
    cy_nums INT ,
    tc_nums INT ,
    k_num INT ,
    zz_num int ,
    cc_num int ,
    dh_num int ,
    jhzz_dif int ,--计划制造差异
    zzcc_dif int ,--制造裁床差异
    dhrk_dif int ,--到货入库差异
    zzrk_dif int , --制造入库差异
	ccrk_dif int --裁床入库差异 
)");
            //计算计划数量
            if (Convert.ToBoolean(param.Get("filter_plan").Value))
            {
                // Plan rows use dtype 1. They add nums positively to jh_nums, to cy_nums (plan
                // minus in-depot minus returns) and to jhzz_dif (plan minus make).
                // Convert.ToBoolean on the flag's string accepts "True"/"False" in any case,
                // treats null as false and throws FormatException on other text.
                sb.AppendLine(string.Format(@"  
--计算计划数量
INSERT  INTO #table(dtype,d_name,clothing_id,jh_nums,cy_nums,jhzz_dif)
SELECT 1 ,
       '计划数' ,
       b.clothing_id ,
       SUM(nums) jh_nums ,
       SUM(nums) AS cy_nums ,
       SUM(nums) AS jhzz_dif
FROM dbo.u_plan a (NOLOCK) ,
     dbo.u_plansub b (NOLOCK) ,
     dbo.b_clothing c (NOLOCK) ,
     #dpt d ,
     #sty e ,
     #supp sup
WHERE a.id = b.code
      AND a.sure > 0
      AND a.sure_date >= '{0}'
      AND a.sure_date <= '{1}'
      AND b.clothing_id = c.id
      AND a.depot_id = d.id
      AND c.style_id = e.id
      AND a.supplier_id = sup.id
GROUP BY b.clothing_id;
", safeBegDate, safeEndDate));
            }

            //计算制造数量
            if (Convert.ToBoolean(param.Get("filter_make").Value))
            {
                // Make rows use dtype 6. They subtract from jhzz_dif and add to zzcc_dif and
                // zzrk_dif. They also record the earliest and latest make sure_date per
                // clothing_id. For example, plan 100 and make 90 sum to jhzz_dif 10.
                sb.AppendLine(string.Format(@"  
--计算制造数量
INSERT INTO #table(dtype,d_name,clothing_id,min_makedate,max_makedate,zz_num,jhzz_dif,zzcc_dif,zzrk_dif)
SELECT 6 ,
       '制造数' ,
       b.clothing_id ,	  
       CAST(min(a.sure_date) as date) min_makedate,
	   CAST(max(a.sure_date) as date) max_makedate,
       SUM(nums) zz_num,
       SUM(-1 * nums) AS jhzz_dif,
       SUM(nums) zzcc_dif,
       SUM(nums) zzrk_dif
FROM dbo.u_make a (NOLOCK) ,
     dbo.u_makesub b (NOLOCK) ,
     dbo.b_clothing c (NOLOCK) ,
     #dpt d ,
     #sty e ,
     #supp sup
WHERE a.id = b.code
      AND a.sure > 0
      AND a.sure_date >= '{0}'
      AND a.sure_date <= '{1}'
      AND b.clothing_id = c.id
      AND a.depot_id = d.id
      AND c.style_id = e.id
      AND a.supplier_id = sup.id
GROUP BY b.clothing_id;
", safeBegDate, safeEndDate));
            }

            //计算裁床数量
            if (Convert.ToBoolean(param.Get("filter_plansked").Value))
            {
                // Cutting rows use dtype 7. They subtract from zzcc_dif (make minus cut) and add
                // to ccrk_dif (cut minus in-depot). For example, make 90 and cut 85 give zzcc_dif
                // 5.
                sb.AppendLine(string.Format(@"  
  --计算裁床数量
INSERT INTO #table(dtype,d_name,clothing_id,cc_num,zzcc_dif,ccrk_dif)
SELECT 7 ,
       '裁床数' ,
       b.clothing_id ,
       SUM(nums) cc_num ,       
       SUM(-1 * nums) AS zzcc_dif,
       SUM(nums) ccrk_dif
FROM dbo.u_plansked a (NOLOCK) ,
     dbo.u_planskedsub b (NOLOCK) ,
     dbo.b_clothing c (NOLOCK) ,
     #dpt d ,
     #sty e ,
     #supp sup
WHERE a.id = b.code
      AND a.sure > 0
      AND a.sure_date >= '{0}'
      AND a.sure_date <= '{1}'
      AND b.clothing_id = c.id
      AND a.depot_id = d.id
      AND c.style_id = e.id
      AND a.supplier_id = sup.id
GROUP BY b.clothing_id;
", safeBegDate, safeEndDate));
            }
            //计算到货数量
            if (Convert.ToBoolean(param.Get("filter_dptplan").Value))
            {
                // Arrival-notice rows use dtype 8. They add to dh_num and to dhrk_dif, which the
                // in-depot rows later reduce.
                sb.AppendLine(string.Format(@"
--计算到货数量
INSERT INTO #table(dtype,d_name,clothing_id,dh_num,dhrk_dif)
SELECT 8 ,
       '到货数' ,
       b.clothing_id ,
       SUM(nums) AS dh_num ,
       SUM(nums) AS dhrk_dif
FROM dbo.u_indepotplan a (NOLOCK) ,
     u_indepotplansub b (NOLOCK) ,
     dbo.b_clothing c (NOLOCK) ,
     #dpt d ,
     #sty e ,
     #supp sup
WHERE a.id = b.code
      AND a.sure > 0
      AND a.sure_date >= '{0}'
      AND a.sure_date <= '{1}'
      AND b.clothing_id = c.id
      AND a.depot_id = d.id
      AND c.style_id = e.id
      AND a.supplier_id = sup.id
GROUP BY b.clothing_id;
", safeBegDate, safeEndDate));
            }

            // When a source flag is off, its rows are missing, and every difference involving it
            // shows only the other side. For example, with in-depot off, dhrk_dif equals the
            // arrival quantity.
            if (Convert.ToBoolean(param.Get("filter_indepot").Value))
            {
                // In-depot rows use dtype 2. They are the only rows that set sure_date (earliest
                // in-depot date). They subtract their total from cy_nums, dhrk_dif, zzrk_dif and
                // ccrk_dif. For example, plan 100, in-depot 80 and return 5 give cy_nums 15; cut
                // 85 with in-depot 80 gives ccrk_dif 5.
                sb.AppendLine(string.Format(@"
 --计算入库数
INSERT INTO #table(dtype,d_name,clothing_id,sure_date,rk_nums,cy_nums,dhrk_dif,zzrk_dif,ccrk_dif)
SELECT 2 ,
       '入库数' ,
       b.clothing_id ,
       CAST(MIN(sure_date) AS DATE) sure_date ,
       SUM(nums) AS rk_nums ,
       -1 * SUM(nums) AS cy_nums ,
       -1 * SUM(nums) AS dhrk_dif ,
       -1 * SUM(nums) AS zzrk_dif,
       -1 * sum(nums) AS ccrk_dif
FROM dbo.u_indepot a (NOLOCK) ,
     u_indepotsub b (NOLOCK) ,
     dbo.b_clothing c (NOLOCK) ,
     #dpt d ,
     #sty e ,
     #supp sup
WHERE 1 = 1
      AND a.id = b.code
      AND a.sure > 0
      AND a.sure_date >= '{0}'
      AND a.sure_date <= '{1}'
      AND b.clothing_id = c.id
      AND a.depot_id = d.id
      AND c.style_id = e.id
      AND a.supplier_id = sup.id
GROUP BY b.clothing_id;
", safeBegDate, safeEndDate));
            }
            if (Convert.ToBoolean(param.Get("filter_outdepot").Value))
            {
                // Return rows use dtype 4. They fill tc_nums and subtract from cy_nums only, so
                // they affect no other difference.
                sb.AppendLine(string.Format(@"
 --计算退厂数量
INSERT INTO #table(dtype,d_name,clothing_id,tc_nums,cy_nums)
SELECT 4,
       '退厂',
       b.clothing_id,
       SUM(b.nums),
       SUM(-1 * b.nums)
FROM dbo.u_outdepot a (NOLOCK) ,
     dbo.u_outdepotsub b (NOLOCK) ,
     dbo.b_clothing c (NOLOCK) ,
     #dpt d ,
     #sty e ,
     #supp sup
WHERE a.id = b.code
      AND a.sure > 0
      AND a.sure_date >= '{0}'
      AND a.sure_date <= '{1}'
      AND b.clothing_id = c.id
      AND a.depot_id = d.id
      AND c.style_id = e.id
      AND a.supplier_id = sup.id
GROUP BY b.clothing_id;
  ", safeBegDate, safeEndDate));
            }
            //计算库存
            if (param.Get("filter_isstock").ToBool())
            {
                // Stock rows use dtype 5. They take current k_num from b_stock with no date or
                // supplier condition. The date arguments passed to Format have no placeholder in
                // this text and change nothing.
                sb.AppendLine(string.Format(@"
--计算库存
INSERT INTO #table(dtype,d_name,clothing_id,k_num)
SELECT 5 ,
       '库存' ,
       a.clothing_id ,
       SUM(a.k_num) AS k_num
FROM dbo.b_stock a (NOLOCK) ,
     dbo.b_clothing b (NOLOCK) ,
     #dpt c ,
     #sty d
WHERE a.depot_id = c.id
      AND a.clothing_id = b.id
      AND b.style_id = d.id
GROUP BY a.clothing_id", safeBegDate, safeEndDate));
            }

            // This opens the final SELECT, and its leading columns must match the GROUP BY chosen
            // in the matching branch at the tail. The comparison is an exact string match, and any
            // unmatched filter_dtype value falls through to the style+colour layout. Every
            // fragment here ends with a comma because the size columns and the closing "1 as
            // s_order" follow.
            if (param.Get("filter_dtype").Value == "按供应商+款+色汇总")
                sb.Sql.Append(@"
SELECT row_number()over(order by s.supplier_id,s.styleid,cl.colorid) AS xuhao,MAX(sp.s_name)suppliername,
       s.styleid,s.s_name,cl.colorid,cl.colorname,MIN(sure_date) sure_date,MIN(min_makedate)min_makedate,MAX(max_makedate)max_makedate, MAX(s.x_price) x_price,");
            else if (param.Get("filter_dtype").Value == "按小类汇总")
                sb.Sql.Append(@"
SELECT row_number()over(order by s.st_xl) AS xuhao,s.st_xl,
      MIN(sure_date) sure_date, MAX(s.x_price) x_price,");
            else if (param.Get("filter_dtype").Value == "按大类汇总")
                sb.Sql.Append(@"
SELECT row_number()over(order by s.st_dl) AS xuhao,s.st_dl,
       MIN(sure_date) sure_date, MAX(s.x_price) x_price,");
            else
                sb.Sql.Append(@"
SELECT row_number()over(order by s.styleid,cl.colorid) AS xuhao,
       s.styleid,s.s_name,cl.colorid,cl.colorname,MIN(sure_date) sure_date, MAX(s.x_price) x_price,");

            // If the size query returned no rows, no per-size or total columns are added, and the
            // SELECT goes straight from x_price to s_order.
            if (dt != null && dt.Rows.Count != 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // A DBNull cell turns into an empty string through ToString, so both NULL and
                    // blank size names are skipped by the Trim test.
                    if (dr["sizeid"] != null && dr["sizeid"].ToString().Trim() != "")
                    {
                        // The size name is used both inside a string literal and inside a quoted
                        // column alias, so it is escaped once and reused.
                        string sizeId = EscapeSql(dr["sizeid"].ToString());
                        // Each size gets one column per measure, named with a prefix plus the size
                        // name. For size "L" this gives mkL, skinL, tcL, zzL and so on. ELSE NULL
                        // leaves a cell NULL when no row of that size carried that measure,
                        // instead of showing 0.
                        sb.Sql.AppendLine(" SUM(case sz.sizeid when '" + sizeId + "'then t.jh_nums else null end) as 'mk" + sizeId + "',");
                        sb.Sql.AppendLine(" SUM(case sz.sizeid when '" + sizeId + "'then t.rk_nums else null end) as 'skin" + sizeId + "',");
                        sb.Sql.AppendLine(" SUM(case sz.sizeid when '" + sizeId + "'then t.tc_nums else null end) as 'tc" + sizeId + "',");
                        sb.Sql.AppendLine(" SUM(case sz.sizeid when '" + sizeId + "'then t.zz_num else null end) as 'zz" + sizeId + "',");
                        sb.Sql.AppendLine(" SUM(case sz.sizeid when '" + sizeId + "'then t.cc_num else null end) as 'cc" + sizeId + "',");
                        sb.Sql.AppendLine(" SUM(case sz.sizeid when '" + sizeId + "'then t.dh_num else null end) as 'dh" + sizeId + "',");
                        // dif uses cy_nums, which is plan minus in-depot minus returns, summed
                        // across the staging rows of that size.
                        sb.Sql.AppendLine(" SUM(case sz.sizeid when '" + sizeId + "'then t.cy_nums else null end) as 'dif" + sizeId + "',");
                        sb.Sql.AppendLine(" SUM(case sz.sizeid when '" + sizeId + "'then t.jhzz_dif else null end) as 'jhzz" + sizeId + "',");
                        sb.Sql.AppendLine(" SUM(case sz.sizeid when '" + sizeId + "'then t.zzcc_dif else null end) as 'zzcc" + sizeId + "',");
                        sb.Sql.AppendLine(" SUM(case sz.sizeid when '" + sizeId + "'then t.dhrk_dif else null end) as 'dhrk" + sizeId + "',");
                        sb.Sql.AppendLine(" SUM(case sz.sizeid when '" + sizeId + "'then t.zzrk_dif else null end) as 'zzrk" + sizeId + "',");
                        sb.Sql.AppendLine(" SUM(case sz.sizeid when '" + sizeId + "'then t.ccrk_dif else null end) as 'ccrk" + sizeId + "',");
                        // The stock column is only emitted when filter_isstock is set, matching
                        // the condition that decides whether stock rows were inserted.
                        if (param.Get("filter_isstock").ToBool())
                        {
                            sb.Sql.AppendLine(" SUM(case sz.sizeid when '" + sizeId + "'then t.k_num else null end) as 'sk" + sizeId + "',");
                        }
                    }
                }

            }


            // This block and the ones that follow build one total column per measure by adding the
            // per-size sums of the listed sizes.
            if (dt != null && dt.Rows.Count != 0)
            {
                StringBuilder sizeSum = new StringBuilder();
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["sizeid"] != null && dr["sizeid"].ToString().Trim() != "")
                    {
                        // ELSE 0 keeps each term numeric, so one size with no rows does not make
                        // the whole sum NULL, as NULL + number would.
                        sizeSum.Append(string.Format(" SUM(CASE sz.sizeid WHEN '{0}' THEN t.jh_nums ELSE 0 END ) +",
                                                 EscapeSql(dr["sizeid"].ToString())));
                    }
                }
                // The loop leaves a trailing "+". Dropping the last character removes it: for
                // sizes S and M the text "SUM(…'S'…) + SUM(…'M'…) +" becomes "SUM(…'S'…) +
                // SUM(…'M'…) ", then gets the alias mknums.
                sb.Sql.AppendLine(string.Format("{0} AS 'mknums',", sizeSum.ToString().Substring(0, sizeSum.ToString().Length - 1)));
            }

            if (dt != null && dt.Rows.Count != 0)
            {
                StringBuilder sizeSum = new StringBuilder();
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["sizeid"] != null && dr["sizeid"].ToString().Trim() != "")
                    {
                        sizeSum.Append(string.Format(" SUM(CASE sz.sizeid WHEN '{0}' THEN t.rk_nums ELSE 0 END ) +",
                                                 EscapeSql(dr["sizeid"].ToString())));
                    }
                }
                sb.Sql.AppendLine(string.Format("{0} AS 'skinnums',", sizeSum.ToString().Substring(0, sizeSum.ToString().Length - 1)));
            }
            if (dt != null && dt.Rows.Count != 0)
            {
                StringBuilder sizeSum = new StringBuilder();
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["sizeid"] != null && dr["sizeid"].ToString().Trim() != "")
                    {
                        sizeSum.Append(string.Format(" SUM(CASE sz.sizeid WHEN '{0}' THEN t.tc_nums ELSE 0 END ) +",
                                                 EscapeSql(dr["sizeid"].ToString())));
                    }
                }
                sb.Sql.AppendLine(string.Format("{0} AS 'tcnums',", sizeSum.ToString().Substring(0, sizeSum.ToString().Length - 1)));
            }
            if (dt != null && dt.Rows.Count != 0)
            {
                StringBuilder sizeSum = new StringBuilder();
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["sizeid"] != null && dr["sizeid"].ToString().Trim() != "")
                    {
                        sizeSum.Append(string.Format(" SUM(CASE sz.sizeid WHEN '{0}' THEN t.zz_num ELSE 0 END ) +",
                                                 EscapeSql(dr["sizeid"].ToString())));
                    }
                }
                sb.Sql.AppendLine(string.Format("{0} AS 'zznums',", sizeSum.ToString().Substring(0, sizeSum.ToString().Length - 1)));
            }
            if (dt != null && dt.Rows.Count != 0)
            {
                StringBuilder sizeSum = new StringBuilder();
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["sizeid"] != null && dr["sizeid"].ToString().Trim() != "")
                    {
                        sizeSum.Append(string.Format(" SUM(CASE sz.sizeid WHEN '{0}' THEN t.cc_num ELSE 0 END ) +",
                                                 EscapeSql(dr["sizeid"].ToString())));
                    }
                }
                sb.Sql.AppendLine(string.Format("{0} AS 'ccnums',", sizeSum.ToString().Substring(0, sizeSum.ToString().Length - 1)));
            }
            if (dt != null && dt.Rows.Count != 0)
            {
                StringBuilder sizeSum = new StringBuilder();
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["sizeid"] != null && dr["sizeid"].ToString().Trim() != "")
                    {
                        sizeSum.Append(string.Format(" SUM(CASE sz.sizeid WHEN '{0}' THEN t.dh_num ELSE 0 END ) +",
                                                 EscapeSql(dr["sizeid"].ToString())));
                    }
                }
                sb.Sql.AppendLine(string.Format("{0} AS 'dhnums',", sizeSum.ToString().Substring(0, sizeSum.ToString().Length - 1)));
            }
            // difnums totals cy_nums over the listed sizes, which is the overall plan minus
            // in-depot minus returns for the group.
            if (dt != null && dt.Rows.Count != 0)
            {
                StringBuilder sizeSum = new StringBuilder();
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["sizeid"] != null && dr["sizeid"].ToString().Trim() != "")
                    {
                        sizeSum.Append(string.Format(" SUM(CASE sz.sizeid WHEN '{0}' THEN t.cy_nums ELSE 0 END ) +",
                                                 EscapeSql(dr["sizeid"].ToString())));
                    }
                }
                sb.Sql.AppendLine(string.Format("{0} AS 'difnums',", sizeSum.ToString().Substring(0, sizeSum.ToString().Length - 1)));
            }
            // The four blocks from here total the stage differences: jhzznums (plan minus make),
            // zzccnums (make minus cut), dhrknums (arrival minus in-depot), zzrknums (make minus
            // in-depot) and ccrknums (cut minus in-depot).
            if (dt != null && dt.Rows.Count != 0)
            {
                StringBuilder sizeSum = new StringBuilder();
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["sizeid"] != null && dr["sizeid"].ToString().Trim() != "")
                    {
                        sizeSum.Append(string.Format(" SUM(CASE sz.sizeid WHEN '{0}' THEN t.jhzz_dif ELSE 0 END ) +",
                                                 EscapeSql(dr["sizeid"].ToString())));
                    }
                }
                sb.Sql.AppendLine(string.Format("{0} AS 'jhzznums',", sizeSum.ToString().Substring(0, sizeSum.ToString().Length - 1)));
            }
            if (dt != null && dt.Rows.Count != 0)
            {
                StringBuilder sizeSum = new StringBuilder();
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["sizeid"] != null && dr["sizeid"].ToString().Trim() != "")
                    {
                        sizeSum.Append(string.Format(" SUM(CASE sz.sizeid WHEN '{0}' THEN t.zzcc_dif ELSE 0 END ) +",
                                                 EscapeSql(dr["sizeid"].ToString())));
                    }
                }
                sb.Sql.AppendLine(string.Format("{0} AS 'zzccnums',", sizeSum.ToString().Substring(0, sizeSum.ToString().Length - 1)));
            }
            if (dt != null && dt.Rows.Count != 0)
            {
                StringBuilder sizeSum = new StringBuilder();
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["sizeid"] != null && dr["sizeid"].ToString().Trim() != "")
                    {
                        sizeSum.Append(string.Format(" SUM(CASE sz.sizeid WHEN '{0}' THEN t.dhrk_dif ELSE 0 END ) +",
                                                 EscapeSql(dr["sizeid"].ToString())));
                    }
                }
                sb.Sql.AppendLine(string.Format("{0} AS 'dhrknums',", sizeSum.ToString().Substring(0, sizeSum.ToString().Length - 1)));
            }
            if (dt != null && dt.Rows.Count != 0)
            {
                StringBuilder sizeSum = new StringBuilder();
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["sizeid"] != null && dr["sizeid"].ToString().Trim() != "")
                    {
                        sizeSum.Append(string.Format(" SUM(CASE sz.sizeid WHEN '{0}' THEN t.zzrk_dif ELSE 0 END ) +",
                                                 EscapeSql(dr["sizeid"].ToString())));
                    }
                }
                sb.Sql.AppendLine(string.Format("{0} AS 'zzrknums',", sizeSum.ToString().Substring(0, sizeSum.ToString().Length - 1)));
            }
            if (dt != null && dt.Rows.Count != 0)
            {
                StringBuilder sizeSum = new StringBuilder();
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["sizeid"] != null && dr["sizeid"].ToString().Trim() != "")
                    {
                        sizeSum.Append(string.Format(" SUM(CASE sz.sizeid WHEN '{0}' THEN t.ccrk_dif ELSE 0 END ) +",
                                                 EscapeSql(dr["sizeid"].ToString())));
                    }
                }
                sb.Sql.AppendLine(string.Format("{0} AS 'ccrknums',", sizeSum.ToString().Substring(0, sizeSum.ToString().Length - 1)));
            }
            // The stock total is emitted only with filter_isstock, just like the per-size sk
            // columns.
            if (param.Get("filter_isstock").ToBool())
            {
                if (dt != null && dt.Rows.Count != 0)
                {
                    StringBuilder sizeSum = new StringBuilder();
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (dr["sizeid"] != null && dr["sizeid"].ToString().Trim() != "")
                        {
                            sizeSum.Append(string.Format(" SUM(CASE sz.sizeid WHEN '{0}' THEN t.k_num ELSE 0 END ) +",
                                                     EscapeSql(dr["sizeid"].ToString())));
                        }
                    }
                    sb.Sql.AppendLine(string.Format("{0} AS 'sknums',", sizeSum.ToString().Substring(0, sizeSum.ToString().Length - 1)));
                }
            }

            // s_order closes the select list, so every column appended before it can end with a
            // comma.
            sb.Sql.Append(@" 1 as s_order ");

            // The tail chosen here has to agree with the header branch above. The supplier layout
            // groups by s.supplier_id as well, which allows its row_number to order by supplier;
            // supplier name is taken with MAX because b_supplier is left-joined. The class layouts
            // group only by st_xl or st_dl. Each layout writes its rows INTO @@temptable.
            if (param.Get("filter_dtype").Value == "按供应商+款+色汇总")
                sb.Sql.Append(string.Format(@"INTO @@temptable 
FROM #table t                                                                    
INNER JOIN dbo.b_clothing clt (NOLOCK) ON t.clothing_id = clt.id
INNER JOIN dbo.b_style s (NOLOCK) ON clt.style_id = s.id
INNER JOIN dbo.b_color cl (NOLOCK) ON clt.color_id = cl.id
INNER JOIN dbo.b_size sz (NOLOCK) ON clt.size_id = sz.id  
left join b_supplier sp (NOLOCK) ON s.supplier_id=sp.id
GROUP BY s.styleid,s.s_name,cl.colorid,cl.colorname,s.supplier_id
ORDER BY s.styleid,s.s_name,cl.colorid,cl.colorname,MAX(sz.showorder)"));
            else if (param.Get("filter_dtype").Value == "按小类汇总")
                sb.Sql.Append(string.Format(@"INTO @@temptable 
FROM #table t                                                                    
INNER JOIN dbo.b_clothing clt (NOLOCK) ON t.clothing_id = clt.id
INNER JOIN dbo.b_style s (NOLOCK) ON clt.style_id = s.id
INNER JOIN dbo.b_color cl (NOLOCK) ON clt.color_id = cl.id
INNER JOIN dbo.b_size sz (NOLOCK) ON clt.size_id = sz.id  
left join b_supplier sp (NOLOCK) ON s.supplier_id=sp.id
GROUP BY s.st_xl"));
            else if (param.Get("filter_dtype").Value == "按大类汇总")
                sb.Sql.Append(string.Format(@"INTO @@temptable 
FROM #table t                                                                    
INNER JOIN dbo.b_clothing clt (NOLOCK) ON t.clothing_id = clt.id
INNER JOIN dbo.b_style s (NOLOCK) ON clt.style_id = s.id
INNER JOIN dbo.b_color cl (NOLOCK) ON clt.color_id = cl.id
INNER JOIN dbo.b_size sz (NOLOCK) ON clt.size_id = sz.id  
left join b_supplier sp (NOLOCK) ON s.supplier_id=sp.id
GROUP BY s.st_dl"));
            else
                sb.Sql.Append(string.Format(@"INTO @@temptable 
FROM #table t                                                                    
INNER JOIN dbo.b_clothing clt (NOLOCK) ON t.clothing_id = clt.id
INNER JOIN dbo.b_style s (NOLOCK) ON clt.style_id = s.id
INNER JOIN dbo.b_color cl (NOLOCK) ON clt.color_id = cl.id
INNER JOIN dbo.b_size sz (NOLOCK) ON clt.size_id = sz.id  
GROUP BY s.styleid,s.s_name,cl.colorid,cl.colorname
ORDER BY s.styleid,s.s_name,cl.colorid,cl.colorname,MAX(sz.showorder)"));

            // Execute runs the whole second batch: the power filters, the #table fill and the
            // pivot SELECT INTO.
            sb.Execute(new { });
            // The caller gets the builder's table name and reads the report rows from that table,
            // not from a returned result set.
            return sb.TableName;
        }

        /// <summary>
        /// 转义 SQL 字符串常量中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Doubling each single quote lets the value sit inside a '…' SQL literal, so a'b
            // becomes a''b. A null input returns null, which string.Format renders as an empty
            // string.
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
