/*
 * Builds three production-tracking reports, summarised by style, by style and color, or by
 * clothing item, over plan, make-order, cutting, arrival-notice and stock-in documents. Each
 * method reads a begin and end date from the parameter entity and adds supplier, depot and style
 * permissions to a fresh SqlBuilderEntity. It then appends one T-SQL script and executes it with
 * the dates bound as @filter_begdate and @filter_enddate. The scripts join the temp tables #supp,
 * #dpt and #sty without creating them, and each method makes its permission calls on the same
 * builder before appending and executing the script. Each method returns query text over the
 * builder's TableName rather than rows, and each script's last SELECT writes its result INTO
 * @@temptable.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;
using System.Data.SqlClient;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Holds no fields. Each method builds its own builder, so calls share no state here and each
    /// report runs as a separate script.
    /// </summary>
    public class DAProductByStyleColorFollow
    {

        /*生产跟踪报表-按款*/
        public string QueryStyleReport(DbReport db, CloudParamEntity param)
        {
            //获取查询条件
            string filter_date_begdate = param.Get("filter_begdate").Value;
            // Both dates go unchanged into BETWEEN, which includes both ends. An end value at
            // midnight therefore leaves out documents confirmed later that day.
            string filter_date_enddate = param.Get("filter_enddate").Value;

            // A new builder per call; its TableName is read after Execute to form the returned
            // query.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            // These three calls limit the report: a document line survives the script's inner
            // joins only if its supplier id is in #supp, its depot id is in #dpt and its
            // clothing's style id is in #sty.
            sqlBuilder.AddPowerSupplier(param);
            sqlBuilder.AddPowerDepot(param);
            sqlBuilder.AddPowerStyle(param);
            #region
            // #temp gets one row per document line from each of five sources, and each insert
            // fills only its own date and quantity pair, leaving the other four pairs NULL.
            // Make-order lines are chosen by the header's sure_date but dated by
            // u_makestyle.get_date. Because the final GROUP BY includes all five dates, stages
            // never merge: 100 planned on one day and 40 returned on another give two rows, one
            // with plan_nums 100 and NULL make columns, the other with make_nums 40 and NULL plan
            // columns.
            sqlBuilder.Sql.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
CREATE TABLE #temp
(
  clothing_id BIGINT,
  plan_date DATETIME,--计划时间
  plan_nums INT,--计划数量
  make_date DATETIME,--回货时间
  make_nums INT,--回货数量
  sked_date DATETIME,--裁床时间
  sked_nums INT,--裁床数量
  indepotplan_date DATETIME,--通知时间
  indepotplan_nums INT,--通知数量
  indepot_date DATETIME,--入库时间
  indepot_nums INT,--入库数量
)
INSERT INTO #temp(clothing_id,plan_date,plan_nums)
SELECT b.clothing_id,a.sure_date,b.nums
FROM dbo.u_plan a (NOLOCK)
INNER JOIN dbo.u_plansub b (NOLOCK) ON a.id=b.code
INNER JOIN #supp supp on a.supplier_id=supp.id
INNER JOIN #dpt dep on a.depot_id=dep.id
INNER JOIN dbo.b_clothing clo (NOLOCK) on b.clothing_id=clo.id
INNER JOIN #sty sty on clo.style_id=sty.id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate 

INSERT INTO #temp(clothing_id,make_date,make_nums)
SELECT c.clothing_id,b.get_date,c.nums
FROM dbo.u_make a (NOLOCK)
INNER JOIN dbo.u_makestyle b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.u_makesub c (NOLOCK) ON a.id=c.code and c.style_code=b.id
INNER JOIN #supp supp on a.supplier_id=supp.id
INNER JOIN #dpt dep on a.depot_id=dep.id
INNER JOIN dbo.b_clothing clo (NOLOCK) on c.clothing_id=clo.id
INNER JOIN #sty sty on clo.style_id=sty.id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate 

INSERT INTO #temp(clothing_id,sked_date,sked_nums)
SELECT b.clothing_id,a.sure_date,b.nums
FROM dbo.u_plansked a (NOLOCK)
INNER JOIN dbo.u_planskedsub b (NOLOCK) ON a.id=b.code
INNER JOIN #supp supp on a.supplier_id=supp.id
INNER JOIN #dpt dep on a.depot_id=dep.id
INNER JOIN dbo.b_clothing clo (NOLOCK) on b.clothing_id=clo.id
INNER JOIN #sty sty on clo.style_id=sty.id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate 

INSERT INTO #temp(clothing_id,indepotplan_date,indepotplan_nums)
SELECT b.clothing_id,a.sure_date,b.nums
FROM dbo.u_indepotplan a (NOLOCK)
INNER JOIN dbo.u_indepotplansub b (NOLOCK) ON a.id=b.code
INNER JOIN #supp supp on a.supplier_id=supp.id
INNER JOIN #dpt dep on a.depot_id=dep.id
INNER JOIN dbo.b_clothing clo (NOLOCK) on b.clothing_id=clo.id
INNER JOIN #sty sty on clo.style_id=sty.id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate 

INSERT INTO #temp(clothing_id,indepot_date,indepot_nums)
SELECT b.clothing_id,a.sure_date,b.nums
FROM dbo.u_indepot a (NOLOCK)
INNER JOIN dbo.u_indepotsub b (NOLOCK) ON a.id=b.code
INNER JOIN #supp supp on a.supplier_id=supp.id
INNER JOIN #dpt dep on a.depot_id=dep.id
INNER JOIN dbo.b_clothing clo (NOLOCK) on b.clothing_id=clo.id
INNER JOIN #sty sty on clo.style_id=sty.id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate 

SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS system_xuhao,c.styleid,c.s_name AS style_name,
CONVERT(VARCHAR(10),a.plan_date,126) AS plan_date,SUM(a.plan_nums) AS plan_nums,
a.make_date,SUM(a.make_nums) AS make_nums,
a.sked_date,SUM(a.sked_nums) AS sked_nums,
a.indepotplan_date,SUM(a.indepotplan_nums) AS indepotplan_nums,
a.indepot_date,SUM(a.indepot_nums) AS indepot_nums
into @@temptable 
FROM #temp a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id=b.id
INNER JOIN dbo.b_style c (NOLOCK) ON c.id=b.style_id
INNER JOIN dbo.b_color d (NOLOCK) ON d.id=b.color_id
GROUP BY c.styleid,c.s_name,a.plan_date,a.make_date,a.sked_date,a.indepotplan_date,a.indepot_date
ORDER BY c.styleid;");
            #endregion
            // Runs the script with the two dates as named parameters. Its last statement numbers
            // rows by styleid into system_xuhao. Only plan_date is turned into a 10-character
            // yyyy-mm-dd string by CONVERT style 126; the other four dates stay DATETIME. The
            // inner join to b_color adds no columns, but it drops any clothing whose color_id has
            // no b_color row.
            sqlBuilder.Execute(new
            {
                filter_begdate = filter_date_begdate,
                filter_enddate = filter_date_enddate,

            });

            // The caller gets query text, not data: a select over the table the builder reports in
            // TableName.
            return "select * from " + sqlBuilder.TableName;

        }
        /*生产跟踪报表- 按款色*/
        public string QueryStyleColorReport(DbReport db, CloudParamEntity param)
        {
            //获取查询条件
            string filter_date_begdate = param.Get("filter_begdate").Value;
            // Same two date filters as the by-style report; the script below builds the same
            // five-source #temp and differs only in its final grouping.
            string filter_date_enddate = param.Get("filter_enddate").Value;

            // Fresh builder, as in the by-style report; nothing is shared between the two calls.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            // As in the by-style report, these calls come before the script, which joins #supp,
            // #dpt and #sty without creating them.
            sqlBuilder.AddPowerSupplier(param);
            sqlBuilder.AddPowerDepot(param);
            sqlBuilder.AddPowerStyle(param);
            #region
            // Grouping adds colorid and colorname, so by-style rows split per color. A style with
            // 60 planned in red and 40 in blue on the same plan date gives two rows of 60 and 40
            // instead of one row of 100. Each stage still forms its own rows with NULL in the
            // other stages' columns, and system_xuhao follows style, name, color and color name.
            sqlBuilder.Sql.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
CREATE TABLE #temp
(
  clothing_id BIGINT,
  plan_date DATETIME,--计划时间
  plan_nums INT,--计划数量
  make_date DATETIME,--回货时间
  make_nums INT,--回货数量
  sked_date DATETIME,--裁床时间
  sked_nums INT,--裁床数量
  indepotplan_date DATETIME,--通知时间
  indepotplan_nums INT,--通知数量
  indepot_date DATETIME,--入库时间
  indepot_nums INT,--入库数量
)
INSERT INTO #temp(clothing_id,plan_date,plan_nums)
SELECT b.clothing_id,a.sure_date,b.nums
FROM dbo.u_plan a (NOLOCK)
INNER JOIN dbo.u_plansub b (NOLOCK) ON a.id=b.code
INNER JOIN #supp supp ON a.supplier_id=supp.id
INNER JOIN #dpt dep ON a.depot_id=dep.id
INNER JOIN  dbo.b_clothing clo (NOLOCK) ON b.clothing_id=clo.id
INNER JOIN #sty sty ON clo.style_id=sty.id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate 

INSERT INTO #temp(clothing_id,make_date,make_nums)
SELECT c.clothing_id,b.get_date,c.nums
FROM dbo.u_make a (NOLOCK)
INNER JOIN dbo.u_makestyle b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.u_makesub c (NOLOCK) ON a.id=c.code and c.style_code=b.id
INNER JOIN #supp supp ON a.supplier_id=supp.id
INNER JOIN #dpt dep ON a.depot_id=dep.id
INNER JOIN  dbo.b_clothing clo (NOLOCK) ON c.clothing_id=clo.id
INNER JOIN #sty sty ON clo.style_id=sty.id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate

INSERT INTO #temp(clothing_id,sked_date,sked_nums)
SELECT b.clothing_id,a.sure_date,b.nums
FROM dbo.u_plansked a (NOLOCK)
INNER JOIN dbo.u_planskedsub b (NOLOCK) ON a.id=b.code
INNER JOIN #supp supp ON a.supplier_id=supp.id
INNER JOIN #dpt dep ON a.depot_id=dep.id
INNER JOIN  dbo.b_clothing clo (NOLOCK) ON b.clothing_id=clo.id
INNER JOIN #sty sty ON clo.style_id=sty.id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate

INSERT INTO #temp(clothing_id,indepotplan_date,indepotplan_nums)
SELECT b.clothing_id,a.sure_date,b.nums
FROM dbo.u_indepotplan a (NOLOCK)
INNER JOIN dbo.u_indepotplansub b (NOLOCK) ON a.id=b.code
INNER JOIN #supp supp ON a.supplier_id=supp.id
INNER JOIN #dpt dep ON a.depot_id=dep.id
INNER JOIN  dbo.b_clothing clo (NOLOCK) ON b.clothing_id=clo.id
INNER JOIN #sty sty ON clo.style_id=sty.id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate

INSERT INTO #temp(clothing_id,indepot_date,indepot_nums)
SELECT b.clothing_id,a.sure_date,b.nums
FROM dbo.u_indepot a (NOLOCK)
INNER JOIN dbo.u_indepotsub b (NOLOCK) ON a.id=b.code
INNER JOIN #supp supp ON a.supplier_id=supp.id
INNER JOIN #dpt dep ON a.depot_id=dep.id
INNER JOIN dbo.b_clothing clo (NOLOCK) ON b.clothing_id=clo.id
INNER JOIN #sty sty ON clo.style_id=sty.id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate

SELECT 
ROW_NUMBER()OVER(ORDER BY c.styleid,c.s_name,d.colorid,d.colorname) AS system_xuhao, 
c.styleid,c.s_name AS style_name,d.colorid,d.colorname AS color_name,
CONVERT(VARCHAR(10),a.plan_date,126) AS plan_date,SUM(a.plan_nums) AS plan_nums,
a.make_date,SUM(a.make_nums) AS make_nums,
a.sked_date,SUM(a.sked_nums) AS sked_nums,
a.indepotplan_date,SUM(a.indepotplan_nums) AS indepotplan_nums,
a.indepot_date,SUM(a.indepot_nums) AS indepot_nums
into @@temptable 
FROM #temp a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id=b.id
INNER JOIN dbo.b_style c (NOLOCK) ON c.id=b.style_id
INNER JOIN dbo.b_color d (NOLOCK) ON d.id=b.color_id
GROUP BY c.styleid,c.s_name,d.colorid,d.colorname ,a.plan_date,a.make_date,a.sked_date,a.indepotplan_date,a.indepot_date
order by c.styleid,d.colorid;");
            #endregion
            // Executes with the dates bound to @filter_begdate and @filter_enddate. The final
            // ORDER BY uses styleid and colorid, while the row numbering also breaks ties by the
            // two names.
            sqlBuilder.Execute(new
            {
                filter_begdate = filter_date_begdate,
                filter_enddate = filter_date_enddate,

            });

            // Returns only a select over the builder's TableName; the caller must run it to read
            // the rows.
            return "select * from " + sqlBuilder.TableName;

        }

        
        /*生产跟踪报表-按货号*/
        public string QueryClothingReport(DbReport db, CloudParamEntity param)
        {
            //获取查询条件
            string filter_date_begdate = param.Get("filter_begdate").Value;
            // Here the dates filter seven document kinds: defect return notices and defect returns
            // are added to the five the other reports use.
            string filter_date_enddate = param.Get("filter_enddate").Value;

            // Fresh builder per call, as in the other two reports.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            // All seven per-stage selects and both closed-quantity selects inner join #sty, #supp
            // and #dpt, so these permission calls shape every total below.
            sqlBuilder.AddPowerSupplier(param);
            sqlBuilder.AddPowerDepot(param);
            sqlBuilder.AddPowerStyle(param);
            #region
            // Only documents with sure >= 1 and sure_date in range enter the seven per-stage temp
            // tables; cutting and stock-in rows get ov_sure fixed at 0. #jhhz unions them with
            // zeros in the other stages' columns and sums per clothing_id, which collapses the
            // inner per-ov_sure split and keeps every sum a number rather than NULL. For example,
            // one item with 100 planned, 80 made and 20 stocked in gives one #jhhz row of 100, 80,
            // 0, 0, 20, 0, 0.
            sqlBuilder.Sql.AppendLine(@"
				/*按货号查询*/

			     ----选择款式
                --if object_id('tempdb.dbo.#sty')<>0 drop table #sty;
                --select id into #sty from [CloudPower].dbo.power_sty6120 where selection=1 and access = 1
                ----选择仓店
                --if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
                --select id into #dpt from  [CloudPower].dbo.power_dpt6120 where selection=1 and access = 1
				----供应商
				--if object_id('tempdb.dbo.#supp')<>0 drop table #supp;
                --select id into #supp from   [CloudPower].[dbo].[power_supp6120] where selection=1 and access = 1

                --declare @filter_begdate datetime ,@filter_enddate datetime 
                --set @filter_begdate='2019-04-04 00:00:00.000'
                --set @filter_enddate='2019-04-04 23:59:59.998'

				--商品计划单数量
				if object_id('tempdb.dbo.#plan')<>0 drop table #plan
				SELECT a.code AS planid,
					   a.style_code,
					   a.clothing_id,
					   a.nums AS plannums,
					   a.j_cost,
					   a.j_price,
					   a.x_price,
					   a.discount,
					   a.s_price,
					   b.supplier_id,
					   b.depot_id,
					   isnull(b.ov_sure,0)as ov_sure
				INTO #plan
				FROM u_plansub a
					INNER JOIN u_plan b
						ON a.code = b.id
					INNER JOIN b_clothing c
						ON a.clothing_id = c.id
					INNER JOIN #sty sty
						ON c.style_id = sty.id
					INNER JOIN #supp supp
						ON b.supplier_id = supp.id
					INNER JOIN #dpt dep ON b.depot_id=dep.id

				WHERE 1 = 1
					  AND b.sure >= 1
					  AND b.sure_date
					  BETWEEN @filter_begdate AND @filter_enddate

				--生产制造单数量
				if object_id('tempdb.dbo.#make')<>0 drop table #make
				SELECT a.code AS planid,
					   a.style_code,
					   a.clothing_id,
					   a.nums AS makenums,
					   a.j_cost,
					   a.j_price,
					   a.x_price,
					   a.discount,
					   a.s_price,
					   b.supplier_id,
					   b.depot_id,
					   isnull(b.ov_sure,0)as ov_sure
				INTO #make
				FROM u_makesub a
					INNER JOIN u_make b
						ON a.code = b.id
					INNER JOIN b_clothing c
						ON a.clothing_id = c.id
					INNER JOIN #sty sty
						ON c.style_id = sty.id
					INNER JOIN #supp supp
						ON b.supplier_id = supp.id
				    INNER JOIN #dpt dep 
						ON b.depot_id=dep.id
				WHERE 1 = 1
					  AND b.sure >= 1
					  AND b.sure_date
					  BETWEEN @filter_begdate AND @filter_enddate

				--裁床单数量
				if object_id('tempdb.dbo.#plansked')<>0 drop table #plansked
				SELECT a.code AS planid,
					   a.style_code,
					   a.clothing_id,
					   a.nums AS planskednums,
					   a.j_cost,
					   a.j_price,
					   a.x_price,
					   a.discount,
					   a.s_price,
					   b.supplier_id,
					   b.depot_id,
					   0 as ov_sure
				INTO #plansked
				FROM u_planskedsub a
					INNER JOIN u_plansked b
						ON a.code = b.id
					INNER JOIN b_clothing c
						ON a.clothing_id = c.id
					INNER JOIN #sty sty
						ON c.style_id = sty.id
					INNER JOIN #supp supp
						ON b.supplier_id = supp.id
				    INNER JOIN #dpt dep 
						ON b.depot_id=dep.id
				WHERE 1 = 1
					  AND b.sure >= 1
					  AND b.sure_date
					  BETWEEN @filter_begdate AND @filter_enddate

				--到货通知数量
				if object_id('tempdb.dbo.#indepotplan')<>0 drop table #indepotplan
				SELECT a.code AS planid,
					   a.style_code,
					   a.clothing_id,
					   a.nums AS indepotplannums,
					   a.j_cost,
					   a.j_price,
					   a.x_price,
					   a.discount,
					   a.s_price,
					   b.supplier_id,
					   b.depot_id,
					   isnull(b.ov_sure,0)as ov_sure
				INTO #indepotplan
				FROM u_indepotplansub a
					INNER JOIN u_indepotplan b
						ON a.code = b.id
					INNER JOIN b_clothing c
						ON a.clothing_id = c.id
					INNER JOIN #sty sty
						ON c.style_id = sty.id
					INNER JOIN #supp supp
						ON b.supplier_id = supp.id
				    INNER JOIN #dpt dep 
						ON b.depot_id=dep.id
				WHERE 1 = 1
					  AND b.sure >= 1
					  AND b.sure_date
					  BETWEEN @filter_begdate AND @filter_enddate
				--入库单数量
				if object_id('tempdb.dbo.#indepot')<>0 drop table #indepot;
				SELECT a.code AS planid,
					   a.style_code,
					   a.clothing_id,
					   a.nums AS indepotnums,
					   a.j_cost,
					   a.j_price,
					   a.x_price,
					   a.discount,
					   a.s_price,
					   b.supplier_id,
					   b.depot_id,
					   0 as ov_sure
				INTO #indepot
				FROM u_indepotsub a
					INNER JOIN u_indepot b
						ON a.code = b.id
					INNER JOIN b_clothing c
						ON a.clothing_id = c.id
					INNER JOIN #sty sty
						ON c.style_id = sty.id
					INNER JOIN #supp supp
						ON b.supplier_id = supp.id
				    INNER JOIN #dpt dep 
						ON b.depot_id=dep.id
				WHERE 1 = 1
					  AND b.sure >= 1
					  AND b.sure_date
					  BETWEEN @filter_begdate AND @filter_enddate

				--次品退厂通知单
				if object_id('tempdb.dbo.#outdepotplan')<>0 drop table #outdepotplan;
				SELECT a.code AS planid,
					   a.style_code,
					   a.clothing_id,
					   a.nums AS outdepotplannums,
					   a.j_cost,
					   a.j_price,
					   a.x_price,
					   a.discount,
					   a.s_price,
					   b.supplier_id,
					   b.depot_id,
					   isnull(b.ov_sure,0)as ov_sure
				INTO #outdepotplan
				FROM u_outdepotplansub a
					INNER JOIN u_outdepotplan b
						ON a.code = b.id
					INNER JOIN b_clothing c
						ON a.clothing_id = c.id
					INNER JOIN #sty sty
						ON c.style_id = sty.id
					INNER JOIN #supp supp
						ON b.supplier_id = supp.id
				    INNER JOIN #dpt dep 
						ON b.depot_id=dep.id
				WHERE 1 = 1
					  AND b.sure >= 1
					  AND b.sure_date
					  BETWEEN @filter_begdate AND @filter_enddate

				--次品退厂单
				if object_id('tempdb.dbo.#outdepot')<>0 drop table #outdepot
				SELECT a.code AS planid,
					   a.style_code,
					   a.clothing_id,
					   a.nums AS outdepotnums,
					   a.j_cost,
					   a.j_price,
					   a.x_price,
					   a.discount,
					   a.s_price,
					   b.supplier_id,
					   b.depot_id,
					  0 as ov_sure
				INTO #outdepot
				FROM u_outdepotsub a
					INNER JOIN u_outdepot b
						ON a.code = b.id
					INNER JOIN b_clothing c
						ON a.clothing_id = c.id
					INNER JOIN #sty sty
						ON c.style_id = sty.id
					INNER JOIN #supp supp
						ON b.supplier_id = supp.id
				    INNER JOIN #dpt dep 
						ON b.depot_id=dep.id
				WHERE 1 = 1
					  AND b.sure >= 1
					  AND b.sure_date
					  BETWEEN @filter_begdate AND @filter_enddate

				--汇总
				if object_id('tempdb.dbo.#jhhz')<>0 drop table #jhhz
				select  
				clothing_id,
				sum(plannums) as plannums,sum(makenums)as  makenums,sum(planskednums)as  planskednums,
				sum(indepotplannums)as  indepotplannums,sum(indepotnums)as  indepotnums,
				sum(outdepotplannums)as outdepotplannums,sum(outdepotnums)as  outdepotnums
				into #jhhz
				from (
				select clothing_id,ov_sure,sum(plannums)as  plannums,0 as makenums,0 as planskednums,0 as indepotplannums,0 as  indepotnums,0 as outdepotplannums,0 as outdepotnums
				from #plan
				group by clothing_id,ov_sure
				union all
				select clothing_id,ov_sure,0 as plannums,sum(makenums)as  makenums,0 as planskednums,0 as indepotplannums,0 as  indepotnums,0 as outdepotplannums,0 as outdepotnums
				from #make
				group by clothing_id,ov_sure
				union all
				select clothing_id,ov_sure,0 as plannums,0 as makenums,sum(planskednums)as  planskednums,0 as indepotplannums,0 as  indepotnums,0 as outdepotplannums,0 as outdepotnums
				from #plansked
				group by clothing_id,ov_sure
				union all
				select clothing_id,ov_sure,0 as plannums,0 as makenums,0 as  planskednums,sum(indepotplannums)as  indepotplannums,0 as  indepotnums,0 as outdepotplannums,0 as outdepotnums
				from #indepotplan
				group by clothing_id,ov_sure
				union all
				select clothing_id,ov_sure,0 as plannums,0 as makenums,0 as  planskednums,0 as  indepotplannums,sum(indepotnums)as  indepotnums,0 as outdepotplannums,0 as outdepotnums
				from #indepot
				group by clothing_id,ov_sure
				union all
				select clothing_id,ov_sure,0 as plannums,0 as makenums,0 as  planskednums,0 as  indepotplannums, 0 as indepotnums,sum(outdepotplannums)as outdepotplannums,0 as outdepotnums
				from #outdepotplan
				group by clothing_id,ov_sure
				union all
				select clothing_id,ov_sure,0 as plannums,0 as makenums,0 as  planskednums,0 as  indepotplannums, 0 as indepotnums,0 as outdepotplannums,sum(outdepotnums)as  outdepotnums
				from #outdepot
				group by clothing_id,ov_sure) bb
				group by clothing_id

			--查询结案的数据
				--商品计划结案数量
				if object_id('tempdb.dbo.#planovsurenums')<>0 drop table #planovsurenums;
				SELECT 
					   a.clothing_id,
					   sum(isnull(a.nums,0) )AS planovsurenums
				INTO #planovsurenums
				FROM u_plansub a
					INNER JOIN u_plan b
						ON a.code = b.id
					INNER JOIN b_clothing c
						ON a.clothing_id = c.id
					INNER JOIN #sty sty
						ON c.style_id = sty.id
					INNER JOIN #supp supp
						ON b.supplier_id = supp.id
				    INNER JOIN #dpt dep 
						ON b.depot_id=dep.id
				WHERE 1 = 1
					  AND b.sure >= 1 and isnull(b.ov_sure,0)>=1
					  AND b.sure_date
					  BETWEEN @filter_begdate AND @filter_enddate
					  group by a.clothing_id

				--生产制造单结案数量
				if object_id('tempdb.dbo.#makeovsure')<>0 drop table #makeovsure
				SELECT 
					   a.clothing_id,
					   sum(isnull(a.nums,0)) AS makeovsurenums
				INTO #makeovsure
				FROM u_makesub a
					INNER JOIN u_make b
						ON a.code = b.id
					INNER JOIN b_clothing c
						ON a.clothing_id = c.id
					INNER JOIN #sty sty
						ON c.style_id = sty.id
					INNER JOIN #supp supp
						ON b.supplier_id = supp.id
				    INNER JOIN #dpt dep 
						ON b.depot_id=dep.id
				WHERE 1 = 1
					  AND b.sure >= 1 and isnull(b.ov_sure,0)>=1
					  AND b.sure_date
					  BETWEEN @filter_begdate AND @filter_enddate
					  group by a.clothing_id

					  if object_id('tempdb.dbo.#jhhzsub')<>0 drop table #jhhzsub
					  select 
					  a.clothing_id,
					  a.plannums,a.makenums,a.planskednums,a.indepotplannums,a.indepotnums,a.outdepotplannums,a.outdepotnums,
					  b.makeovsurenums ,c.planovsurenums,
					  isnull(a.plannums-isnull(c.planovsurenums,0)+a.indepotnums,0) as newplannums,
					  isnull(a.makenums-isnull(b.makeovsurenums,0)+a.indepotnums,0) as newmakenums
					  into #jhhzsub
					  from #jhhz a 
					  left join #makeovsure b on a.clothing_id=b.clothing_id
					  left join #planovsurenums c on a.clothing_id=c.clothing_id


					  select 
                      ROW_NUMBER()OVER(ORDER BY b.clothingid,c.showorder) AS system_xuhao, 
                      b.clothingid,
                      sty.s_name as style_s_name,
                      sty.j_cost as style_cost,
                      sty.x_price as style_xprice,
                      supp.s_name as supplier_s_name,
					  a.plannums,a.makenums,a.planskednums,a.indepotplannums,a.indepotnums,a.outdepotplannums,a.outdepotnums,
					  a.makeovsurenums ,a.planovsurenums,a.newplannums,a.newmakenums,
					  a.plannums-a.indepotnums as plan_indepot_nums,
					  a.makenums-a.indepotnums as make_indepot_nums,
					  a.newplannums-a.indepotnums as newplan_indepot_nums,
					  a.newmakenums-a.indepotnums as newmake_indepot_nums
					  into @@temptable 
					  from #jhhzsub a 
                      inner join b_clothing b 	on a.clothing_id=b.id
					  inner join b_size c on b.size_id=c.id 
                      inner join b_style sty on b.style_id =sty.id
                      left  join b_supplier supp on sty.supplier_id=supp.id
					  ");
            #endregion
            // Runs the script. #planovsurenums and #makeovsure sum lines on plans and make orders
            // with ov_sure >= 1. #jhhzsub then derives newplannums as plannums minus closed plan
            // plus indepotnums, and newmakenums the same way. With 100 planned, 30 of it closed
            // and 20 stocked in, newplannums is 90, newplan_indepot_nums is 90 − 20 = 70 and
            // plan_indepot_nums is 100 − 20 = 80. Items with no closed documents count as 0 inside
            // the arithmetic but show NULL in the two closed-quantity columns.
            sqlBuilder.Execute(new
            {
                filter_begdate = filter_date_begdate,
                filter_enddate = filter_date_enddate,

            });

            // The final select keeps only items with a b_size row, because that join is an inner
            // join. It numbers rows by clothingid and then size showorder. The supplier name comes
            // from the style's supplier through a left join, so it is NULL when no supplier row
            // matches. As with the other reports, only a select over TableName is returned.
            return "select * from " + sqlBuilder.TableName;

        }



    }
}
