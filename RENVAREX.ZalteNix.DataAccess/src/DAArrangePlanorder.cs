/*
 * Lists plans with per-plan totals and line details, and bulk-replaces or deletes a style, color
 * or size value across chosen plans. InsertTempData first copies the chosen plans' lines into a
 * work table named by the caller. The Check methods report plans that lack the old or new value,
 * already have u_make orders, or would need an SKU that b_clothing lacks, and DeleteTempById drops
 * such plans from the work table. GetReplaceSub, UpdataTemp, GetOrderStyleCodeTemp, AddSub and
 * AddStyleSub must then run in that order, each reading what an earlier one wrote, before
 * UpdateSummany refreshes plan totals. rep_states picks the dimension: 0 style, 1 color, 2 size, 3
 * style+color, 4 style+color+size.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// Work-table names (temp, tempsub, temp_style) are pasted into the SQL text rather than bound
    /// as parameters. The caller must pass the same valid table name to every step. Because the
    /// tables are created with SELECT INTO or CREATE TABLE, a name must not already exist on the
    /// connection when its creating step runs.
    /// </summary>
    public class DAArrangePlanorder : BaseBusiness
    {
        /// <summary>
        /// Builds one batch that fills #plan with a summary row per plan, then returns that table.
        /// filter_states picks the date rule, and filter_begdate and filter_enddate bound the
        /// range. filter_search_text, when present and non-empty, narrows the rows by code, depot,
        /// supplier, bill or comment.
        /// </summary>
        public DbArray Getable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            // The SELECT inner-joins #getdpt on the plan's depot and #sty on each line's style, so
            // only those plans and lines are counted. These two calls come before the SELECT text,
            // so anything they append is placed ahead of it in the batch.
            b.AddPowerGetdpt(p);
            b.AddPowerStyle(p);
            // Lines are summed per group: nums is the quantity, and js, xj and yj are quantity
            // times s_price, x_price and j_price. Example: lines of 3 at s_price 10 and 2 at
            // s_price 20 give nums 5 and js 70. sure_states is Y when max(a.sure) is neither 0 nor
            // NULL, and check_states is fixed at N. The leading drop lets the batch run again on a
            // connection where #plan survived an earlier call.
            b.AppendLine(@"
if object_id('tempdb..#plan')<>0 drop table #plan
select max(a.id)id,a.code,b.supplierid,max(b.s_name)ss_name,c.depotid,max(c.s_name)ds_name,
isnull(sum(d.nums),0) nums,isnull(sum(nums*d.s_price),0) js,isnull(sum(nums*d.x_price),0) xj,isnull(sum(nums*d.j_price),0) yj, a.sure_date,max(a.cr_date)cr_date,
 CASE WHEN isnull(max(a.sure),0)!=0 THEN 'Y' ELSE 'N' END AS sure_states,'N' AS check_states,max(a.comment)comment
into #plan from u_plan a
left join dbo.u_plansub d on a.id=d.code
LEFT JOIN dbo.b_supplier b ON a.supplier_id=b.id
LEFT JOIN dbo.b_depot c ON a.depot_id=c.id
left join dbo.b_clothing f on d.clothing_id=f.id
INNER JOIN #sty AS g ON g.id = f.style_id
INNER JOIN #getdpt AS s1 ON a.depot_id = s1.id
where 1=1
");
            // filter_states 0 keeps plans created in the range whatever their confirmation. Value
            // 1 keeps confirmed plans (chk_sure and sure both 1) by confirmation date, and 2 keeps
            // unconfirmed plans by creation date. Any other value adds no date or status condition
            // at all.
            if (p.Get("filter_states").Value == "0")
            {
                b.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_states").Value == "1")
            {
                b.AppendLine("AND a.chk_sure = 1 AND a.sure = 1");
                b.AppendLine("AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (p.Get("filter_states").Value == "2")
            {
                b.AppendLine("AND a.sure = 0");
                b.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            // Keeps only plans that have a u_planstyle row passing the condition text from
            // p.GetStyle, which is pasted into the SQL, not bound. Inside that condition, a is
            // u_planstyle, so a.style_id tests the style row. In code=a.id, a is the outer u_plan,
            // because the inner alias is scoped to derived table b.
            b.AppendLine(string.Format("AND EXISTS(SELECT 1 FROM (SELECT code FROM dbo.u_planstyle a WHERE exists({0})) b WHERE code=a.id)", p.GetStyle(1, "a.style_id")));
            // The clause is added only for a present, non-empty value. With an empty value,
            // '%'+''+'%' would be '%%', which matches every non-NULL column, so skipping the
            // clause spares the OR chain.
            if (p.CheckParameter("filter_search_text"))
            {
                if (p.Get("filter_search_text").Value != "")
                {
                    b.AppendLine(@"
AND (a.code like '%'+@filter_search_text+'%' 
OR c.depotid like '%'+@filter_search_text+'%' 
OR c.s_name like '%'+@filter_search_text+'%' 
OR b.supplierid like '%'+@filter_search_text+'%' 
OR b.s_name like '%'+@filter_search_text+'%' 
OR a.bill like '%'+@filter_search_text+'%' 
OR a.comment like '%'+@filter_search_text+'%')");
                }
            }
            // a.id is not in the grouping key, so max(a.id) picks one id per group. Two plans
            // sharing code, supplier, depot and sure_date would merge into a single row with
            // combined sums.
            b.AppendLine("group by a.code,b.supplierid,c.depotid,a.sure_date");
            b.AppendLine("ORDER BY c.depotid,a.sure_date desc");
            b.AppendLine("select * from #plan");
            // Search text and dates are bound as parameters. The returned rows are those of the
            // final select from #plan.
            return db.Query(b.Sql.ToString(), new { filter_search_text = p.Get("filter_search_text").Value, filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
        }

        /// <summary>
        /// Returns the lines of the plan whose id is in parameter id, as style, color and size
        /// codes with quantity and prices. Lines are sorted by style code, color code, the size
        /// table's showorder and then size code. The inner join to #sty leaves out lines whose
        /// style is not in it.
        /// </summary>
        public DbArray DetailGetable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            b.AddPowerStyle(p);
            // #plandetail is dropped first so that repeated calls on one connection can recreate
            // it with SELECT INTO.
            b.AppendLine(@"
if object_id('tempdb..#plandetail')<>0 drop table #plandetail
select d.styleid,d.s_name as style_name,e.colorid,e.colorname as color_name,f.sizeid,b.nums,b.j_price,b.x_price,b.discount,b.s_price 
into #plandetail  from u_plan a left join u_plansub b on a.id=b.code
inner join b_clothing c on b.clothing_id=c.id 
left join b_style d on c.style_id=d.id
left join b_color e on c.color_id=e.id
left join b_size  f on c.size_id=f.id
INNER JOIN #sty AS g ON c.style_id = g.id
where b.code=@code
order by d.styleid,e.colorid,f.showorder,f.sizeid

select * from #plandetail
");
            // @code is matched against u_plansub.code, which holds the parent plan's id, so
            // parameter id must be a plan id, not the plan's code text.
            return b.Query(new { code = p.Get("id").Value });
        }
        
        /// <summary>
        /// Creates the work table named by temp with one row per plan line. sub_id is the u_plansub
        /// id, id and code are the plan's id and code, and the row also holds clothing_id with its
        /// style, color and size ids. Every later step that takes temp reads this table, so this
        /// must run first. Lines whose style is not in #sty are not copied.
        /// </summary>
        public void InsertTempData(DbBase db, CloudParamEntity p, string temp, string id)
        {
            SqlBuilderEntity b = new SqlBuilderEntity(db);
            b.AddPowerStyle(p);
            // Plans are chosen by wrapping both sides in single quotes before CHARINDEX, which
            // works when @id lists ids as 101','205. That value becomes '101','205', and id 205
            // becomes '205' and is found. Id 10 becomes '10', which does not occur in that text,
            // so a partial number never matches.
            b.AppendLine(@"
--插入整理数据临时表
SELECT b.id AS sub_id,a.id,a.code,c.id AS clothing_id,c.style_id,c.color_id,c.size_id
INTO " + temp + @"
FROM dbo.u_plan AS a
INNER JOIN u_plansub AS b ON a.id = b.code
LEFT JOIN dbo.b_clothing AS c ON b.clothing_id = c.id
INNER JOIN #sty AS d ON d.id = c.style_id
WHERE CHARINDEX('''' + CAST(a.id AS NVARCHAR(MAX)) + '''', '''' + @id + '''') > 0");
            db.Execute(b.ToSql(), new { id });
        }

        /// <summary>
        /// Reports the plans in temp that have no line with the old value, as distinct id and code
        /// rows. An empty DbArray means every plan has the value, or rep_states is outside 0 to 4.
        /// txt_old is a style, color or size code (styleid, colorid, sizeid), or for modes 3 and 4
        /// comma-separated codes in style, color, size order.
        /// </summary>
        public DbArray CheckMakeOrderOldValueExists(DbBase db, CloudParamEntity p, string temp, string txt_old)
        {
            // One builder serves the whole method. At most one rep_states branch can run, because
            // each compares against a different constant.
            StringBuilder b = new StringBuilder();
            DbArray arr = new DbArray();
            //款式
            if (p.Get("rep_states").Value == "0")
            {
                string style_id = txt_old;
                // #temp1 turns the code into b_style ids. #temp2 then takes every work-table row
                // whose plan has no line with such an id. An unknown code leaves #temp1 empty, so
                // every plan is reported. Rows repeat once per line of the plan, hence the GROUP
                // BY in the final select. The drops let the batch rebuild both tables when an
                // earlier run left them on the connection.
                b.AppendLine(@"
--判断旧值款式是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
SELECT t1.id AS style_id 
INTO #temp1
FROM dbo.b_style t1 
WHERE t1.styleid = @style_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.style_id = t2.style_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                // ExistsSql runs the setup plus this probe select first. The full list is fetched
                // only when the probe returns a row.
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { style_id }))
                {
                    // The builder is cleared and the setup written again because the probe text
                    // ends with the probe select. The second batch recreates #temp1 and #temp2
                    // before reading the list from them.
                    b.Clear();
                    b.AppendLine(@"
--判断旧值款式是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
SELECT t1.id AS style_id 
INTO #temp1
FROM dbo.b_style t1 
WHERE t1.styleid = @style_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.style_id = t2.style_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                    // GROUP BY collapses the one-row-per-line repeats into a single row per plan.
                    b.AppendLine("SELECT id,code FROM #temp2 GROUP BY id,code");
                    arr = db.Query(b.ToString(), new { style_id });
                }
            }
            //颜色
            if (p.Get("rep_states").Value == "1")
            {
                // Same check as the style branch, keyed on b_color.colorid and the work table's
                // color_id.
                string color_id = txt_old;
                b.AppendLine(@"
--判断旧值颜色是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
SELECT t1.id AS color_id 
INTO #temp1
FROM dbo.b_color t1 
WHERE t1.colorid = @color_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.color_id = t2.color_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { color_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断旧值颜色是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
SELECT t1.id AS color_id 
INTO #temp1
FROM dbo.b_color t1 
WHERE t1.colorid = @color_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.color_id = t2.color_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                    b.AppendLine("SELECT id,code FROM #temp2 GROUP BY id,code");
                    arr = db.Query(b.ToString(), new { color_id });
                }
            }
            //尺码
            if (p.Get("rep_states").Value == "2")
            {
                // Same check again, keyed on b_size.sizeid and the work table's size_id.
                string size_id = txt_old;
                b.AppendLine(@"
--判断旧值尺码是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
SELECT t1.id AS size_id 
INTO #temp1
FROM dbo.b_size t1 
WHERE t1.sizeid = @size_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.size_id = t2.size_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { size_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断旧值尺码是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
SELECT t1.id AS size_id 
INTO #temp1
FROM dbo.b_size t1 
WHERE t1.sizeid = @size_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.size_id = t2.size_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                    b.AppendLine("SELECT id,code FROM #temp2 GROUP BY id,code");
                    arr = db.Query(b.ToString(), new { size_id });
                }
            }


            //款式+颜色 
            if (p.Get("rep_states").Value == "3")
            {
                // Split uses the ASCII comma and does not trim, so S01,RED gives S01 and RED,
                // while S01, RED passes ' RED' to the lookup as written. Any count other than
                // exactly two throws ResultException before any SQL runs.
                string[] old = txt_old.Split(',');
                if (old.Count() != 2)
                {
                    throw new ResultException("旧值请‘，’分割款式和颜色！");
                }
                string style_id = old[0];
                string color_id = old[1];
                // #temp1 gets one row per matching style, with color_id filled by a scalar
                // subquery. If the color code is unknown, color_id stays NULL, the join on
                // color_id never matches, and every plan is reported. The style and color must
                // occur together on the same line to count.
                b.AppendLine(@"
--判断旧值款式+颜色是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
CREATE TABLE #temp1
(
	style_id BIGINT,
	color_id BIGINT
)
INSERT INTO #temp1(style_id,color_id)
SELECT t1.id AS style_id,NULL AS color_id
FROM dbo.b_style t1 
WHERE t1.styleid = @style_id

UPDATE #temp1 SET color_id=(SELECT t1.id AS color_id FROM dbo.b_color t1 WHERE t1.colorid = @color_id)

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.style_id = t2.style_id AND t1.color_id = t2.color_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { style_id, color_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断旧值款式+颜色是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
CREATE TABLE #temp1
(
	style_id BIGINT,
	color_id BIGINT
)
INSERT INTO #temp1(style_id,color_id)
SELECT t1.id AS style_id,NULL AS color_id
FROM dbo.b_style t1 
WHERE t1.styleid = @style_id

UPDATE #temp1 SET color_id=(SELECT t1.id AS color_id FROM dbo.b_color t1 WHERE t1.colorid = @color_id)

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.style_id = t2.style_id AND t1.color_id = t2.color_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                    b.AppendLine("SELECT id,code FROM #temp2 GROUP BY id,code");
                    arr = db.Query(b.ToString(), new { style_id, color_id });
                }
            }


            //款式+颜色+尺码
            if (p.Get("rep_states").Value == "4")
            {
                // Exactly three parts are required, in style, color, size order; S01,RED would
                // throw here.
                string[] old = txt_old.Split(',');
                if (old.Count() != 3)
                {
                    throw new ResultException("旧值请‘，’分割款式和颜色、尺码！");
                }
                string style_id = old[0];
                string color_id = old[1];
                string size_id = old[2];
                // Like mode 3 with size added. Each UPDATE's scalar subquery makes the batch fail
                // if its code matches more than one row in b_color or b_size.
                b.AppendLine(@"
--判断旧值款式+颜色+尺码是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
CREATE TABLE #temp1
(
	style_id BIGINT,
	color_id BIGINT,
	size_id BIGINT,
)
INSERT INTO #temp1(style_id,color_id,size_id)
SELECT t1.id AS style_id,NULL AS color_id,NULL AS size_id
FROM dbo.b_style t1 
WHERE t1.styleid = @style_id

UPDATE #temp1 SET color_id=(SELECT t1.id AS color_id FROM dbo.b_color t1 WHERE t1.colorid = @color_id)
UPDATE #temp1 SET size_id=(SELECT t1.id AS size_id FROM dbo.b_size t1 WHERE t1.sizeid = @size_id)

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.style_id = t2.style_id AND t1.color_id = t2.color_id AND t1.size_id = t2.size_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { style_id, color_id, size_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断旧值款式+颜色+尺码是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
CREATE TABLE #temp1
(
	style_id BIGINT,
	color_id BIGINT,
	size_id BIGINT,
)
INSERT INTO #temp1(style_id,color_id,size_id)
SELECT t1.id AS style_id,NULL AS color_id,NULL AS size_id
FROM dbo.b_style t1 
WHERE t1.styleid = @style_id

UPDATE #temp1 SET color_id=(SELECT t1.id AS color_id FROM dbo.b_color t1 WHERE t1.colorid = @color_id)
UPDATE #temp1 SET size_id=(SELECT t1.id AS size_id FROM dbo.b_size t1 WHERE t1.sizeid = @size_id)

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.style_id = t2.style_id AND t1.color_id = t2.color_id AND t1.size_id = t2.size_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                    b.AppendLine("SELECT id,code FROM #temp2 GROUP BY id,code");
                    arr = db.Query(b.ToString(), new { style_id, color_id, size_id });
                }
            }
            // Stays an empty DbArray unless a branch's probe found at least one plan.
            return arr;
        }

        /// <summary>
        /// Removes every work-table row of the plans listed in del_id, using the same quoted-list
        /// CHARINDEX match as InsertTempData. del_id must use that format, e.g. 101','205. Every
        /// later step that reads temp then skips those plans.
        /// </summary>
        public void DeleteTempById(DbBase db, string temp, string del_id)
        {
            StringBuilder b = new StringBuilder();
            b.AppendLine("DELETE a FROM " + temp + " AS a WHERE CHARINDEX('''' + CAST(a.id AS NVARCHAR(MAX)) + '''', '''' + @del_id + '''') > 0");
            db.Execute(b.ToString(), new { del_id });
        }

        /// <summary>
        /// Mirror of CheckMakeOrderOldValueExists for txt_new: it returns the plans in temp that
        /// have no line with the new value. It uses the same parsing, code lookups and
        /// probe-then-fetch pattern, with the codes taken from txt_new.
        /// </summary>
        public DbArray CheckMakeOrderNewValueExists(DbBase db, CloudParamEntity p, string temp, string txt_new)
        {
            StringBuilder b = new StringBuilder();
            DbArray arr = new DbArray();
            //款式
            if (p.Get("rep_states").Value == "0")
            {
                string style_id = txt_new;
                b.AppendLine(@"
--判断旧值款式是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
SELECT t1.id AS style_id 
INTO #temp1
FROM dbo.b_style t1 
WHERE t1.styleid = @style_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.style_id = t2.style_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { style_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断旧值款式是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
SELECT t1.id AS style_id 
INTO #temp1
FROM dbo.b_style t1 
WHERE t1.styleid = @style_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.style_id = t2.style_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                    b.AppendLine("SELECT id,code FROM #temp2 GROUP BY id,code");
                    arr = db.Query(b.ToString(), new { style_id });
                }
            }
            //颜色
            if (p.Get("rep_states").Value == "1")
            {
                string color_id = txt_new;
                b.AppendLine(@"
--判断旧值颜色是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
SELECT t1.id AS color_id 
INTO #temp1
FROM dbo.b_color t1 
WHERE t1.colorid = @color_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.color_id = t2.color_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { color_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断旧值颜色是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
SELECT t1.id AS color_id 
INTO #temp1
FROM dbo.b_color t1 
WHERE t1.colorid = @color_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.color_id = t2.color_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                    b.AppendLine("SELECT id,code FROM #temp2 GROUP BY id,code");
                    arr = db.Query(b.ToString(), new { color_id });
                }
            }
            //尺码
            if (p.Get("rep_states").Value == "2")
            {
                string size_id = txt_new;
                b.AppendLine(@"
--判断旧值尺码是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
SELECT t1.id AS size_id 
INTO #temp1
FROM dbo.b_size t1 
WHERE t1.sizeid = @size_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.size_id = t2.size_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { size_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断旧值尺码是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
SELECT t1.id AS size_id 
INTO #temp1
FROM dbo.b_size t1 
WHERE t1.sizeid = @size_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.size_id = t2.size_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                    b.AppendLine("SELECT id,code FROM #temp2 GROUP BY id,code");
                    arr = db.Query(b.ToString(), new { size_id });
                }
            }


            //款式+颜色 
            if (p.Get("rep_states").Value == "3")
            {
                // Same two-part rule as for the old value, checked on txt_new; the message names
                // the new value so the user can tell which input is malformed.
                string[] news = txt_new.Split(',');
                if (news.Count() != 2)
                {
                    throw new ResultException("新值请‘，’分割款式和颜色！");
                }
                string style_id = news[0];
                string color_id = news[1];
                b.AppendLine(@"
--判断旧值款式+颜色是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
CREATE TABLE #temp1
(
	style_id BIGINT,
	color_id BIGINT
)
INSERT INTO #temp1(style_id,color_id)
SELECT t1.id AS style_id,NULL AS color_id
FROM dbo.b_style t1 
WHERE t1.styleid = @style_id

UPDATE #temp1 SET color_id=(SELECT t1.id AS color_id FROM dbo.b_color t1 WHERE t1.colorid = @color_id)

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.style_id = t2.style_id AND t1.color_id = t2.color_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { style_id, color_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断旧值款式+颜色是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
CREATE TABLE #temp1
(
	style_id BIGINT,
	color_id BIGINT
)
INSERT INTO #temp1(style_id,color_id)
SELECT t1.id AS style_id,NULL AS color_id
FROM dbo.b_style t1 
WHERE t1.styleid = @style_id

UPDATE #temp1 SET color_id=(SELECT t1.id AS color_id FROM dbo.b_color t1 WHERE t1.colorid = @color_id)

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.style_id = t2.style_id AND t1.color_id = t2.color_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                    b.AppendLine("SELECT id,code FROM #temp2 GROUP BY id,code");
                    arr = db.Query(b.ToString(), new { style_id, color_id });
                }
            }


            //款式+颜色+尺码
            if (p.Get("rep_states").Value == "4")
            {
                // Three parts are required here as well, in style, color, size order.
                string[] news = txt_new.Split(',');
                if (news.Count() != 3)
                {
                    throw new ResultException("新值请‘，’分割款式和颜色、尺码！");
                }
                string style_id = news[0];
                string color_id = news[1];
                string size_id = news[2];
                b.AppendLine(@"
--判断旧值款式+颜色+尺码是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
CREATE TABLE #temp1
(
	style_id BIGINT,
	color_id BIGINT,
	size_id BIGINT,
)
INSERT INTO #temp1(style_id,color_id,size_id)
SELECT t1.id AS style_id,NULL AS color_id,NULL AS size_id
FROM dbo.b_style t1 
WHERE t1.styleid = @style_id

UPDATE #temp1 SET color_id=(SELECT t1.id AS color_id FROM dbo.b_color t1 WHERE t1.colorid = @color_id)
UPDATE #temp1 SET size_id=(SELECT t1.id AS size_id FROM dbo.b_size t1 WHERE t1.sizeid = @size_id)

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.style_id = t2.style_id AND t1.color_id = t2.color_id AND t1.size_id = t2.size_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { style_id, color_id, size_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断旧值款式+颜色+尺码是否存在
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1
CREATE TABLE #temp1
(
	style_id BIGINT,
	color_id BIGINT,
	size_id BIGINT,
)
INSERT INTO #temp1(style_id,color_id,size_id)
SELECT t1.id AS style_id,NULL AS color_id,NULL AS size_id
FROM dbo.b_style t1 
WHERE t1.styleid = @style_id

UPDATE #temp1 SET color_id=(SELECT t1.id AS color_id FROM dbo.b_color t1 WHERE t1.colorid = @color_id)
UPDATE #temp1 SET size_id=(SELECT t1.id AS size_id FROM dbo.b_size t1 WHERE t1.sizeid = @size_id)

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT a.id,a.code 
INTO #temp2
FROM " + temp + @" AS a
WHERE NOT EXISTS (
	SELECT top 1 1
	FROM " + temp + @" AS t1
	INNER JOIN #temp1 AS t2 ON t1.style_id = t2.style_id AND t1.color_id = t2.color_id AND t1.size_id = t2.size_id
	WHERE a.id = t1.id
	GROUP BY t1.id
)");
                    b.AppendLine("SELECT id,code FROM #temp2 GROUP BY id,code");
                    arr = db.Query(b.ToString(), new { style_id, color_id, size_id });
                }
            }
            return arr;
        }

        /// <summary>
        /// Finds plans in temp that already have u_make rows (u_make.cz_id equals the plan id)
        /// whose u_makesub lines use clothing with the old value. Returns distinct id (plan id),
        /// code (the u_make code) and cz_code (the plan code). Argument order differs from the
        /// other Check methods: txt_old comes before temp.
        /// </summary>
        public DbArray CheckMakeOrderQuotaExists(DbBase db, CloudParamEntity p, string txt_old, string temp)
        {
            StringBuilder b = new StringBuilder();
            DbArray arr = new DbArray();
            //款式
            if (p.Get("rep_states").Value == "0")
            {
                string style_id = txt_old;
                // The code is resolved into @old_style_id first. If no style matches, the variable
                // stays NULL, d.style_id = NULL is never true, and nothing is reported. The work
                // table repeats each plan once per line, so one make line yields several rows
                // until the GROUP BY.
                b.AppendLine(@"
--判断旧值按款式SKU是否生成制造单
DECLARE @old_style_id BIGINT
SELECT @old_style_id = id FROM dbo.b_style WHERE styleid = @style_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.code as cz_code,a.code,t1.id
INTO #temp2
FROM dbo.u_make AS a
INNER JOIN " + temp + @" AS t1 ON a.cz_id = t1.id
INNER JOIN dbo.u_makesub AS c ON a.id = c.code
INNER JOIN dbo.b_clothing AS d ON c.clothing_id = d.id
WHERE d.style_id = @old_style_id");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { style_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断旧值按款式SKU是否生成制造单
DECLARE @old_style_id BIGINT
SELECT @old_style_id = id FROM dbo.b_style WHERE styleid = @style_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.code as cz_code,a.code,t1.id
INTO #temp2
FROM dbo.u_make AS a
INNER JOIN " + temp + @" AS t1 ON a.cz_id = t1.id
INNER JOIN dbo.u_makesub AS c ON a.id = c.code
INNER JOIN dbo.b_clothing AS d ON c.clothing_id = d.id
WHERE d.style_id = @old_style_id");
                    // Grouping on id, code and cz_code removes the repeats caused by joining the
                    // per-line work table.
                    b.AppendLine("SELECT id,code,cz_code FROM #temp2 GROUP BY id,code,cz_code");
                    arr = db.Query(b.ToString(), new { style_id });
                }
            }
            //颜色
            if (p.Get("rep_states").Value == "1")
            {
                string color_id = txt_old;
                // The filter sits in the last join's ON clause instead of WHERE. With inner joins,
                // both forms keep the same rows.
                b.AppendLine(@"
--判断旧值按颜色SKU是否生成制造单
DECLARE @old_color_id BIGINT
SELECT @old_color_id = id FROM dbo.b_color WHERE colorid = @color_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.id,t1.code as cz_code,a.code
INTO #temp2
FROM dbo.u_make AS a
INNER JOIN " + temp + @" AS t1 ON a.cz_id = t1.id
INNER JOIN dbo.u_makesub AS c ON a.id = c.code
INNER JOIN dbo.b_clothing AS d ON c.clothing_id = d.id
AND d.color_id = @old_color_id");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { color_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断旧值按颜色SKU是否生成制造单
DECLARE @old_color_id BIGINT
SELECT @old_color_id = id FROM dbo.b_color WHERE colorid = @color_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.id,t1.code as cz_code,a.code
INTO #temp2
FROM dbo.u_make AS a
INNER JOIN " + temp + @" AS t1 ON a.cz_id = t1.id
INNER JOIN dbo.u_makesub AS c ON a.id = c.code
INNER JOIN dbo.b_clothing AS d ON c.clothing_id = d.id
AND d.color_id = @old_color_id");
                    b.AppendLine("SELECT id,code,cz_code FROM #temp2 GROUP BY id,code,cz_code");
                    arr = db.Query(b.ToString(), new { color_id });
                }
            }
            //尺码
            if (p.Get("rep_states").Value == "2")
            {
                string size_id = txt_old;
                b.AppendLine(@"
--判断旧值按尺码SKU是否生成制造单
DECLARE @old_size_id BIGINT
SELECT @old_size_id = id FROM dbo.b_size WHERE sizeid = @size_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.id,t1.code as cz_code,a.code
INTO #temp2
FROM dbo.u_make AS a
INNER JOIN " + temp + @" AS t1 ON a.cz_id = t1.id
INNER JOIN dbo.u_makesub AS c ON a.id = c.code
INNER JOIN dbo.b_clothing AS d ON c.clothing_id = d.id
AND d.size_id = @old_size_id");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { size_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断旧值按尺码SKU是否生成制造单
DECLARE @old_size_id BIGINT
SELECT @old_size_id = id FROM dbo.b_size WHERE sizeid = @size_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.id,t1.code as cz_code,a.code
INTO #temp2
FROM dbo.u_make AS a
INNER JOIN " + temp + @" AS t1 ON a.cz_id = t1.id
INNER JOIN dbo.u_makesub AS c ON a.id = c.code
INNER JOIN dbo.b_clothing AS d ON c.clothing_id = d.id
AND d.size_id = @old_size_id");
                    b.AppendLine("SELECT id,code,cz_code FROM #temp2 GROUP BY id,code,cz_code");
                    arr = db.Query(b.ToString(), new { size_id });
                }
            }


            //款式+颜色 
            if (p.Get("rep_states").Value == "3")
            {
                // Only txt_old is split here. A count other than two throws before any query runs.
                string[] old = txt_old.Split(',');
                if (old.Count() != 2)
                {
                    throw new ResultException("请‘，’分割款式和颜色！");
                }
                string style_id = old[0];
                string color_id = old[1];
                // Both codes resolve to ids. A make line counts only when its clothing has both
                // the old style and the old color. An unknown code leaves its variable NULL, so
                // nothing matches.
                b.AppendLine(@"
--判断旧值按款式+颜色SKU是否生成制造单
DECLARE @old_style_id BIGINT,@old_color_id BIGINT
SELECT @old_style_id = id FROM dbo.b_style WHERE styleid = @style_id
SELECT @old_color_id = id FROM dbo.b_color WHERE colorid = @color_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.id,t1.code as cz_code,a.code
INTO #temp2
FROM dbo.u_make AS a
INNER JOIN " + temp + @" AS t1 ON a.cz_id = t1.id
INNER JOIN dbo.u_makesub AS c ON a.id = c.code
INNER JOIN dbo.b_clothing AS d ON c.clothing_id = d.id
AND d.style_id = @old_style_id AND d.color_id = @old_color_id");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { style_id, color_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断旧值按款式+颜色SKU是否生成制造单
DECLARE @old_style_id BIGINT,@old_color_id BIGINT
SELECT @old_style_id = id FROM dbo.b_style WHERE styleid = @style_id
SELECT @old_color_id = id FROM dbo.b_color WHERE colorid = @color_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.id,t1.code as cz_code,a.code
INTO #temp2
FROM dbo.u_make AS a
INNER JOIN " + temp + @" AS t1 ON a.cz_id = t1.id
INNER JOIN dbo.u_makesub AS c ON a.id = c.code
INNER JOIN dbo.b_clothing AS d ON c.clothing_id = d.id
AND d.style_id = @old_style_id AND d.color_id = @old_color_id");
                    b.AppendLine("SELECT id,code,cz_code FROM #temp2 GROUP BY id,code,cz_code");
                    arr = db.Query(b.ToString(), new { style_id, color_id });
                }
            }


            //款式+颜色+尺码
            if (p.Get("rep_states").Value == "4")
            {
                string[] old = txt_old.Split(',');
                if (old.Count() != 3)
                {
                    throw new ResultException("请‘，’分割款式和颜色、尺码！");
                }
                string style_id = old[0];
                string color_id = old[1];
                string size_id = old[2];
                // Matches only make lines whose clothing is exactly the old style, color and size
                // SKU.
                b.AppendLine(@"
--判断旧值按款式+颜色+尺码SKU是否生成制造单
DECLARE @old_style_id BIGINT,@old_color_id BIGINT,@old_size_id BIGINT
SELECT @old_style_id = id FROM dbo.b_style WHERE styleid = @style_id
SELECT @old_color_id = id FROM dbo.b_color WHERE colorid = @color_id
SELECT @old_size_id = id FROM dbo.b_size WHERE sizeid = @size_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.id,t1.code as cz_code,a.code
INTO #temp2
FROM dbo.u_make AS a
INNER JOIN " + temp + @" AS t1 ON a.cz_id = t1.id
INNER JOIN dbo.u_makesub AS c ON a.id = c.code
INNER JOIN dbo.b_clothing AS d ON c.clothing_id = d.id
AND d.style_id = @old_style_id AND d.color_id = @old_color_id AND d.size_id = @old_size_id");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { style_id, color_id, size_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断旧值按款式+颜色+尺码SKU是否生成制造单
DECLARE @old_style_id BIGINT,@old_color_id BIGINT,@old_size_id BIGINT
SELECT @old_style_id = id FROM dbo.b_style WHERE styleid = @style_id
SELECT @old_color_id = id FROM dbo.b_color WHERE colorid = @color_id
SELECT @old_size_id = id FROM dbo.b_size WHERE sizeid = @size_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.id,t1.code as cz_code,a.code
INTO #temp2
FROM dbo.u_make AS a
INNER JOIN " + temp + @" AS t1 ON a.cz_id = t1.id
INNER JOIN dbo.u_makesub AS c ON a.id = c.code
INNER JOIN dbo.b_clothing AS d ON c.clothing_id = d.id
AND d.style_id = @old_style_id AND d.color_id = @old_color_id AND d.size_id = @old_size_id");
                    b.AppendLine("SELECT id,code,cz_code FROM #temp2 GROUP BY id,code,cz_code");
                    arr = db.Query(b.ToString(), new { style_id, color_id, size_id });
                }
            }

            return arr;
        }

        /// <summary>
        /// Reports SKUs that a replacement would need but b_clothing lacks. In each plan with lines
        /// carrying both the old and the new value, old-value lines are paired with the plan's
        /// new-value lines. The SKU formed from the new value plus the old line's other dimensions
        /// is then looked up. Missing SKUs come back as id, code and clothingid. Plans lacking
        /// either value produce no rows. Only modes 0 to 3 are handled.
        /// </summary>
        public DbArray CheckMakeOrderNewSkuExists(DbBase db, CloudParamEntity p, string temp, string txt_old, string txt_new)
        {
            StringBuilder b = new StringBuilder();
            DbArray arr = new DbArray();
            //款式
            if (p.Get("rep_states").Value == "0")
            {
                string old_style_id = txt_old;
                string new_style_id = txt_new;
                // Example for mode 0, old S01 and new S02: a plan with an S01/RED/M line and any
                // S02 line yields a row when b_clothing has no S02/RED/M. In this branch,
                // #temp_old and #temp_new are joined on the plan id column.
                b.AppendLine(@"
--判断新值按款SKU是否存在
DECLARE @old_style_id BIGINT,@new_style_id BIGINT
SELECT @old_style_id = id FROM dbo.b_style WHERE styleid = @old_style
SELECT @new_style_id = id FROM dbo.b_style WHERE styleid = @new_style

IF OBJECT_ID('tempdb..#temp_old')<>0 DROP TABLE #temp_old
IF OBJECT_ID('tempdb..#temp_new')<>0 DROP TABLE #temp_new

SELECT id,code,style_id,color_id,size_id
INTO #temp_old
FROM " + temp + @"
WHERE style_id=@old_style_id

SELECT id,code,style_id,color_id,size_id
INTO #temp_new
FROM " + temp + @"
WHERE style_id=@new_style_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.id,t1.code,t2.style_id,t1.color_id,t1.size_id
INTO #temp2
FROM #temp_old AS t1
INNER JOIN #temp_new AS t2 ON t1.id = t2.id
LEFT JOIN dbo.b_clothing AS t3 ON t3.style_id=t2.style_id AND t3.color_id = t1.color_id AND t3.size_id=t1.size_id
WHERE t3.id IS NULL");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                // The C# values are bound as old_style and new_style to match @old_style and
                // @new_style. @old_style_id and @new_style_id are T-SQL variables set inside the
                // batch.
                if (db.ExistsSql(b.ToString(), new { old_style = old_style_id, new_style = new_style_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断新值按款SKU是否存在
DECLARE @old_style_id BIGINT,@new_style_id BIGINT
SELECT @old_style_id = id FROM dbo.b_style WHERE styleid = @old_style
SELECT @new_style_id = id FROM dbo.b_style WHERE styleid = @new_style

IF OBJECT_ID('tempdb..#temp_old')<>0 DROP TABLE #temp_old
IF OBJECT_ID('tempdb..#temp_new')<>0 DROP TABLE #temp_new

SELECT id,code,style_id,color_id,size_id
INTO #temp_old
FROM " + temp + @"
WHERE style_id=@old_style_id

SELECT id,code,style_id,color_id,size_id
INTO #temp_new
FROM " + temp + @"
WHERE style_id=@new_style_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.id,t1.code,t2.style_id,t1.color_id,t1.size_id
INTO #temp2
FROM #temp_old AS t1
INNER JOIN #temp_new AS t2 ON t1.id = t2.id
LEFT JOIN dbo.b_clothing AS t3 ON t3.style_id=t2.style_id AND t3.color_id = t1.color_id AND t3.size_id=t1.size_id
WHERE t3.id IS NULL");
                    // clothingid is the three codes joined together, e.g. S02 + RED + M gives
                    // S02REDM. GROUP BY removes the repeats that arise when one old line pairs
                    // with several new lines.
                    b.AppendLine(@"
SELECT a.id,a.code,b.styleid+c.colorid+d.sizeid AS clothingid
FROM #temp2 AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN dbo.b_color AS c ON a.color_id = c.id
INNER JOIN dbo.b_size AS d ON a.size_id = d.id
GROUP by a.id,a.code,b.styleid,c.colorid,d.sizeid");
                    arr = db.Query(b.ToString(), new { old_style = old_style_id, new_style = new_style_id });
                }
            }
            //颜色
            if (p.Get("rep_states").Value == "1")
            {
                string old_color_id = txt_old;
                string new_color_id = txt_new;
                // Here, and in modes 2 and 3, #temp_old and #temp_new are joined on plan code,
                // while mode 0 joins on plan id. Only the color changes, so style and size come
                // from the old line.
                b.AppendLine(@"
--判断新值按颜色SKU是否存在
DECLARE @old_color_id BIGINT,@new_color_id BIGINT
SELECT @old_color_id = id FROM dbo.b_color WHERE colorid = @old_color
SELECT @new_color_id = id FROM dbo.b_color WHERE colorid = @new_color

IF OBJECT_ID('tempdb..#temp_old')<>0 DROP TABLE #temp_old
IF OBJECT_ID('tempdb..#temp_new')<>0 DROP TABLE #temp_new

SELECT id,code,style_id,color_id,size_id
INTO #temp_old
FROM " + temp + @"
WHERE color_id = @old_color_id

SELECT id,code,style_id,color_id,size_id
INTO #temp_new
FROM " + temp + @"
WHERE color_id = @new_color_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.id,t1.code,t1.style_id,t2.color_id,t1.size_id
INTO #temp2
FROM #temp_old AS t1
INNER JOIN #temp_new AS t2 ON t1.code = t2.code
LEFT JOIN dbo.b_clothing AS t3 ON t3.style_id=t1.style_id AND t3.color_id = t2.color_id AND t3.size_id=t1.size_id
WHERE t3.id IS NULL");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { old_color = old_color_id, new_color = new_color_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断新值按颜色SKU是否存在
DECLARE @old_color_id BIGINT,@new_color_id BIGINT
SELECT @old_color_id = id FROM dbo.b_color WHERE colorid = @old_color
SELECT @new_color_id = id FROM dbo.b_color WHERE colorid = @new_color

IF OBJECT_ID('tempdb..#temp_old')<>0 DROP TABLE #temp_old
IF OBJECT_ID('tempdb..#temp_new')<>0 DROP TABLE #temp_new

SELECT id,code,style_id,color_id,size_id
INTO #temp_old
FROM " + temp + @"
WHERE color_id = @old_color_id

SELECT id,code,style_id,color_id,size_id
INTO #temp_new
FROM " + temp + @"
WHERE color_id = @new_color_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.id,t1.code,t1.style_id,t2.color_id,t1.size_id
INTO #temp2
FROM #temp_old AS t1
INNER JOIN #temp_new AS t2 ON t1.code = t2.code
LEFT JOIN dbo.b_clothing AS t3 ON t3.style_id=t1.style_id AND t3.color_id = t2.color_id AND t3.size_id=t1.size_id
WHERE t3.id IS NULL");
                    b.AppendLine(@"
SELECT a.id,a.code,b.styleid+c.colorid+d.sizeid AS clothingid
FROM #temp2 AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN dbo.b_color AS c ON a.color_id = c.id
INNER JOIN dbo.b_size AS d ON a.size_id = d.id
GROUP by a.id,a.code,b.styleid,c.colorid,d.sizeid");
                    arr = db.Query(b.ToString(), new { old_color = old_color_id, new_color = new_color_id });
                }
            }
            //尺码
            if (p.Get("rep_states").Value == "2")
            {
                string old_size_id = txt_old;
                string new_size_id = txt_new;
                // Size swap: the SKU checked is the old line's style and color with the new size.
                b.AppendLine(@"
--判断新值按尺码SKU是否存在
DECLARE @old_size_id BIGINT,@new_size_id BIGINT
SELECT @old_size_id = id FROM dbo.b_size WHERE sizeid = @old_size
SELECT @new_size_id = id FROM dbo.b_size WHERE sizeid = @new_size

IF OBJECT_ID('tempdb..#temp_old')<>0 DROP TABLE #temp_old
IF OBJECT_ID('tempdb..#temp_new')<>0 DROP TABLE #temp_new

SELECT id,code,style_id,color_id,size_id
INTO #temp_old
FROM " + temp + @"
WHERE size_id = @old_size_id

SELECT id,code,style_id,color_id,size_id
INTO #temp_new
FROM " + temp + @"
WHERE size_id = @new_size_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.id,t1.code,t1.style_id,t1.color_id,t2.size_id
INTO #temp2
FROM #temp_old AS t1
INNER JOIN #temp_new AS t2 ON t1.code = t2.code
LEFT JOIN dbo.b_clothing AS t3 ON t3.style_id=t1.style_id AND t3.color_id = t1.color_id AND t3.size_id=t2.size_id
WHERE t3.id IS NULL");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { old_size = old_size_id, new_size = new_size_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断新值按尺码SKU是否存在
DECLARE @old_size_id BIGINT,@new_size_id BIGINT
SELECT @old_size_id = id FROM dbo.b_size WHERE sizeid = @old_size
SELECT @new_size_id = id FROM dbo.b_size WHERE sizeid = @new_size

IF OBJECT_ID('tempdb..#temp_old')<>0 DROP TABLE #temp_old
IF OBJECT_ID('tempdb..#temp_new')<>0 DROP TABLE #temp_new

SELECT id,code,style_id,color_id,size_id
INTO #temp_old
FROM " + temp + @"
WHERE size_id = @old_size_id

SELECT id,code,style_id,color_id,size_id
INTO #temp_new
FROM " + temp + @"
WHERE size_id = @new_size_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.id,t1.code,t1.style_id,t1.color_id,t2.size_id
INTO #temp2
FROM #temp_old AS t1
INNER JOIN #temp_new AS t2 ON t1.code = t2.code
LEFT JOIN dbo.b_clothing AS t3 ON t3.style_id=t1.style_id AND t3.color_id = t1.color_id AND t3.size_id=t2.size_id
WHERE t3.id IS NULL");
                    b.AppendLine(@"
SELECT a.id,a.code,b.styleid+c.colorid+d.sizeid AS clothingid
FROM #temp2 AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN dbo.b_color AS c ON a.color_id = c.id
INNER JOIN dbo.b_size AS d ON a.size_id = d.id
GROUP by a.id,a.code,b.styleid,c.colorid,d.sizeid");
                    arr = db.Query(b.ToString(), new { old_size = old_size_id, new_size = new_size_id });
                }
            }


            //款式+颜色 
            if (p.Get("rep_states").Value == "3")
            {
                // Both inputs must split into exactly two parts. txt_old is checked first, so a
                // malformed old value is reported even when txt_new is also malformed.
                string[] old = txt_old.Split(',');
                if (old.Count() != 2)
                {
                    throw new ResultException("旧值请‘，’分割款式和颜色！");
                }
                string old_style_id = old[0];
                string old_color_id = old[1];
                string[] news = txt_new.Split(',');
                if (news.Count() != 2)
                {
                    throw new ResultException("新值请‘，’分割款式和颜色！");
                }
                string new_style_id = news[0];
                string new_color_id = news[1];
                // Style and color are replaced together: the SKU checked is the new style and new
                // color with the old line's size. Both pairs must each occur on some line of the
                // plan.
                b.AppendLine(@"
--判断新值按款式+颜色SKU是否存在
DECLARE @old_style_id BIGINT,@old_color_id BIGINT,@new_style_id BIGINT,@new_color_id BIGINT
SELECT @old_style_id = id FROM dbo.b_style WHERE styleid = @old_style
SELECT @old_color_id = id FROM dbo.b_color WHERE colorid = @old_color

SELECT @new_style_id = id FROM dbo.b_style WHERE styleid = @new_style
SELECT @new_color_id = id FROM dbo.b_color WHERE colorid = @new_color

IF OBJECT_ID('tempdb..#temp_old')<>0 DROP TABLE #temp_old
IF OBJECT_ID('tempdb..#temp_new')<>0 DROP TABLE #temp_new

SELECT id,code,style_id,color_id,size_id
INTO #temp_old
FROM " + temp + @"
WHERE style_id = @old_style_id AND color_id = @old_color_id

SELECT id,code,style_id,color_id,size_id
INTO #temp_new
FROM " + temp + @"
WHERE style_id = @new_style_id AND color_id = @new_color_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.id,t1.code,t2.style_id,t2.color_id,t1.size_id
INTO #temp2
FROM #temp_old AS t1
INNER JOIN #temp_new AS t2 ON t1.code = t2.code
LEFT JOIN dbo.b_clothing AS t3 ON t3.style_id=t2.style_id AND t3.color_id = t2.color_id AND t3.size_id=t1.size_id
WHERE t3.id IS NULL");
                b.AppendLine("SELECT top 1 1 FROM #temp2");
                if (db.ExistsSql(b.ToString(), new { old_style = old_style_id, old_color = old_color_id, new_style = new_style_id, new_color = new_color_id }))
                {
                    b.Clear();
                    b.AppendLine(@"
--判断新值按款式+颜色SKU是否存在
DECLARE @old_style_id BIGINT,@old_color_id BIGINT,@new_style_id BIGINT,@new_color_id BIGINT
SELECT @old_style_id = id FROM dbo.b_style WHERE styleid = @old_style
SELECT @old_color_id = id FROM dbo.b_color WHERE colorid = @old_color

SELECT @new_style_id = id FROM dbo.b_style WHERE styleid = @new_style
SELECT @new_color_id = id FROM dbo.b_color WHERE colorid = @new_color

IF OBJECT_ID('tempdb..#temp_old')<>0 DROP TABLE #temp_old
IF OBJECT_ID('tempdb..#temp_new')<>0 DROP TABLE #temp_new

SELECT id,code,style_id,color_id,size_id
INTO #temp_old
FROM " + temp + @"
WHERE style_id = @old_style_id AND color_id = @old_color_id

SELECT id,code,style_id,color_id,size_id
INTO #temp_new
FROM " + temp + @"
WHERE style_id = @new_style_id AND color_id = @new_color_id

IF OBJECT_ID('tempdb..#temp2')<>0 DROP TABLE #temp2
SELECT t1.id,t1.code,t2.style_id,t2.color_id,t1.size_id
INTO #temp2
FROM #temp_old AS t1
INNER JOIN #temp_new AS t2 ON t1.code = t2.code
LEFT JOIN dbo.b_clothing AS t3 ON t3.style_id=t2.style_id AND t3.color_id = t2.color_id AND t3.size_id=t1.size_id
WHERE t3.id IS NULL");
                    b.AppendLine(@"
SELECT a.id,a.code,b.styleid+c.colorid+d.sizeid AS clothingid
FROM #temp2 AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN dbo.b_color AS c ON a.color_id = c.id
INNER JOIN dbo.b_size AS d ON a.size_id = d.id");
                    arr = db.Query(b.ToString(), new { old_style = old_style_id, old_color = old_color_id, new_style = new_style_id, new_color = new_color_id });
                }
            }

            // Empty when no SKU is missing, or when rep_states is 4 or outside 0 to 3.
            return arr;
        }

        /// <summary>
        /// True while the work table still has at least one row, that is, while some plan remains
        /// after DeleteTempById.
        /// </summary>
        public bool ExistsOrderByValid(DbBase db, string temp)
        {
            return db.ExistsSql(@"select top 1 1 from " + temp);
        }

        /// <summary>
        /// Maps a style code to its b_style id as a single-row DbObject; p is not used. The color
        /// and size lookups below follow the same pattern against b_color and b_size.
        /// </summary>
        public DbObject GetOrderStyleValue(DbBase db, CloudParamEntity p, string value)
        {
            StringBuilder b = new StringBuilder();
            b.AppendLine(@"SELECT id FROM dbo.b_style WHERE styleid = @value;");
            return db.QueryItem(b.ToString(), new { value });
        }

        public DbObject GetOrderColorValue(DbBase db, CloudParamEntity p, string value)
        {
            StringBuilder b = new StringBuilder();
            b.AppendLine(@"SELECT id FROM dbo.b_color WHERE colorid = @value;");
            return db.QueryItem(b.ToString(), new { value });
        }

        public DbObject GetOrderSizeValue(DbBase db, CloudParamEntity p, string value)
        {
            StringBuilder b = new StringBuilder();
            b.AppendLine(@"SELECT id FROM dbo.b_size WHERE sizeid = @value;");
            return db.QueryItem(b.ToString(), new { value });
        }

        /// <summary>
        /// Creates tempsub and fills it with the plan lines carrying the old value (dtype 0) and
        /// those carrying the new value (dtype 1). Rows come from u_plansub, limited to lines
        /// recorded in temp by the join on plan id and clothing_id. In tempsub, id is the plan id.
        /// The old and new ids come from obj_old and obj_new under keys such as old_style_id and
        /// new_color_id.
        /// </summary>
        public void GetReplaceSub(DbBase db, CloudParamEntity p, string temp, string tempsub, DbObject obj_old, DbObject obj_new)
        {
            StringBuilder b = new StringBuilder();
            // For rep_states outside 0 to 4 both conditions stay empty, leaving WHERE ; in the
            // SQL, which SQL Server rejects, so the batch fails.
            string old_where = "";
            string new_where = "";
            if (p.Get("rep_states").Value == "0")
            {
                old_where = "b.style_id = @old_style_id";
                new_where = "b.style_id = @new_style_id";
            }
            if (p.Get("rep_states").Value == "1")
            {
                old_where = "b.color_id = @old_color_id";
                new_where = "b.color_id = @new_color_id";
            }
            if (p.Get("rep_states").Value == "2")
            {
                old_where = "b.size_id = @old_size_id";
                new_where = "b.size_id = @new_size_id";
            }
            if (p.Get("rep_states").Value == "3")
            {
                old_where = "b.style_id = @old_style_id AND b.color_id = @old_color_id";
                new_where = "b.style_id = @new_style_id AND b.color_id = @new_color_id";
            }
            if (p.Get("rep_states").Value == "4")
            {
                old_where = "b.style_id = @old_style_id AND b.color_id = @old_color_id AND b.size_id = @old_size_id";
                new_where = "b.style_id = @new_style_id AND b.color_id = @new_color_id AND b.size_id = @new_size_id";
            }
            // string.Format fills {0} and {1}. Any literal brace added to this SQL, or present in
            // the table names concatenated into it, must be doubled, or Format throws.
            b.AppendLine(string.Format(@"
--获取明细数据
CREATE TABLE " + tempsub + @"
(
    dtype INT,
    id BIGINT,
    style_id BIGINT,
    color_id BIGINT,
    size_id BIGINT,
    nums INT,
    j_cost NUMERIC(18,6),
    j_price NUMERIC(18,6),
    x_price NUMERIC(18,6),
    discount NUMERIC(18,6),
    s_price NUMERIC(18,6)
)
--旧值数据
INSERT INTO " + tempsub + @"(dtype,id,style_id,color_id,size_id,nums,j_cost,j_price,x_price,discount,s_price)
SELECT 0 AS dtype,a.code AS id,b.style_id,b.color_id,b.size_id,a.nums,a.j_cost,a.j_price,a.x_price,a.discount,a.s_price
FROM dbo.u_plansub a
INNER JOIN " + temp + @" AS b ON b.id = a.code AND a.clothing_id = b.clothing_id
WHERE {0};

--新值数据
INSERT INTO " + tempsub + @"(dtype,id,style_id,color_id,size_id,nums,j_cost,j_price,x_price,discount,s_price)
SELECT 1 AS dtype,a.code AS id,b.style_id,b.color_id,b.size_id,a.nums,a.j_cost,a.j_price,a.x_price,a.discount,a.s_price
FROM dbo.u_plansub a
INNER JOIN " + temp + @" AS b ON b.id = a.code AND a.clothing_id = b.clothing_id
WHERE {1}", old_where, new_where));

            // All six ids are bound every time; the batch ignores those its chosen condition does
            // not mention.
            db.Execute(b.ToString(), new { old_style_id = obj_old.GetString("old_style_id"), old_color_id = obj_old.GetString("old_color_id"), old_size_id = obj_old.GetString("old_size_id"), new_style_id = obj_new.GetString("new_style_id"), new_color_id = obj_new.GetString("new_color_id"), new_size_id = obj_new.GetString("new_size_id") });
        }

        /// <summary>
        /// Rewrites the dtype 0 (old-value) rows of tempsub to carry the new value. Old and new
        /// lines of the same SKU then match in style, color and size, so AddSub can merge them.
        /// Example for mode 1, old RED and new BLUE: a row S01/RED/M becomes S01/BLUE/M. Returns
        /// the count that db.Execute reports.
        /// </summary>
        public int UpdataTemp(DbBase db, CloudParamEntity p, string tempsub, DbObject obj_old, DbObject obj_new)
        {
            StringBuilder b = new StringBuilder();
            // For a value outside 0 to 4, new_set stays empty and the UPDATE has no SET list, so
            // the batch fails.
            string new_set = "";
            if (p.Get("rep_states").Value == "0")
            {
                new_set = "a.style_id = @new_style_id";
            }
            if (p.Get("rep_states").Value == "1")
            {
                new_set = "a.color_id = @new_color_id";
            }
            if (p.Get("rep_states").Value == "2")
            {
                new_set = "a.size_id = @new_size_id";
            }
            if (p.Get("rep_states").Value == "3")
            {
                new_set = "a.style_id = @new_style_id, a.color_id = @new_color_id";
            }
            if (p.Get("rep_states").Value == "4")
            {
                new_set = "a.style_id = @new_style_id, a.color_id = @new_color_id, a.size_id = @new_size_id";
            }
            b.AppendLine(string.Format(@"
--修改款式明细
--更新旧值数据
UPDATE a SET {0} FROM " + tempsub + @" AS a WHERE a.dtype = 0;", new_set));
            return db.Execute(b.ToString(), new { old_style_id = obj_old.GetString("old_style_id"), old_color_id = obj_old.GetString("old_color_id"), old_size_id = obj_old.GetString("old_size_id"), new_style_id = obj_new.GetString("new_style_id"), new_color_id = obj_new.GetString("new_color_id"), new_size_id = obj_new.GetString("new_size_id") });
        }

        /// <summary>
        /// Creates temp_style, linking each tempsub row to the id of the u_planstyle row for the
        /// same plan and style. It must run after UpdataTemp. Old-value rows then hold the new
        /// style, so in style modes they match only when the plan already has a u_planstyle row for
        /// the new style. AddSub's inner join drops unmatched rows.
        /// </summary>
        public void GetOrderStyleCodeTemp(DbBase db, string tempsub, string temp_style)
        {
            StringBuilder b = new StringBuilder();
            b.AppendLine(@"--修改明细
SELECT a.id,a.code,b.style_id,b.color_id,b.size_id
INTO " + temp_style + @"
FROM dbo.u_planstyle AS a 
INNER JOIN " + tempsub + @" AS b ON a.code = b.id AND a.style_id = b.style_id
GROUP BY a.id,a.code,b.style_id,b.color_id,b.size_id;");
            db.Execute(b.ToString(), new { });
        }

        /// <summary>
        /// Replaces the affected u_plansub lines with merged ones. First it deletes every line in
        /// the tempsub plans whose clothing has the old value, then those with the new value. It
        /// then inserts one line per plan, SKU and style_code from tempsub. The deletes come first
        /// so the fresh rows survive, and the insert reads tempsub, not u_plansub, so it still sees
        /// the removed data.
        /// </summary>
        public int AddSub(DbBase db, CloudParamEntity p, string tempsub, string temp_style, DbObject obj_old, DbObject obj_new)
        {
            StringBuilder b = new StringBuilder();
            string old_where = "";
            string new_where = "";
            if (p.Get("rep_states").Value == "0")
            {
                old_where = "b.style_id = @old_style_id";
                new_where = "b.style_id = @new_style_id";
            }
            if (p.Get("rep_states").Value == "1")
            {
                old_where = "b.color_id = @old_color_id";
                new_where = "b.color_id = @new_color_id";
            }
            if (p.Get("rep_states").Value == "2")
            {
                old_where = "b.size_id = @old_size_id";
                new_where = "b.size_id = @new_size_id";
            }
            if (p.Get("rep_states").Value == "3")
            {
                old_where = "b.style_id = @old_style_id AND b.color_id = @old_color_id";
                new_where = "b.style_id = @new_style_id AND b.color_id = @new_color_id";
            }
            if (p.Get("rep_states").Value == "4")
            {
                old_where = "b.style_id = @old_style_id AND b.color_id = @old_color_id AND b.size_id = @old_size_id";
                new_where = "b.style_id = @new_style_id AND b.color_id = @new_color_id AND b.size_id = @new_size_id";
            }
            // rep_price picks which rows supply the prices: 0 the old-value rows, 1 the new-value
            // rows. Any other value falls back to 0. It is an int, so appending it to the SQL can
            // only yield 0 or 1.
            int rep_price = 0;
            if (p.Get("rep_price").Value == "0")
            {
                rep_price = 0;
            }
            if (p.Get("rep_price").Value == "1")
            {
                rep_price = 1;
            }
            // Quantities are summed, and prices are the MAX over the chosen dtype rows of the same
            // plan and style, not of the same SKU. Example for mode 1: old S01/RED/M with nums 3
            // at price 10 and new S01/BLUE/M with nums 2 at price 12 both become S01/BLUE/M. The
            // insert writes nums 5, at 10 when rep_price is 0 or 12 when it is 1. A plan and style
            // with no rows of the chosen dtype fails the join to d, so its lines are not
            // reinserted.
            b.AppendLine(string.Format(@"
--删除旧值明细数
DELETE a 
FROM dbo.u_plansub AS a
INNER JOIN dbo.b_clothing AS b ON a.clothing_id = b.id 
INNER JOIN " + tempsub + @" AS c ON a.code = c.id
WHERE {0};

--删除新值明细数
DELETE a 
FROM dbo.u_plansub AS a
INNER JOIN dbo.b_clothing AS b ON a.clothing_id = b.id 
INNER JOIN " + tempsub + @" AS c ON a.code = c.id
WHERE {1};

--插入新的明细数据
INSERT INTO dbo.u_plansub(id,code,style_code,clothing_id,nums,j_cost,j_price,x_price,discount,s_price)
SELECT dbo.func_newid(),
       a.id,
       c.id AS style_code,
       b.id AS clothing_id,
       SUM(a.nums) AS nums,
       MAX(d.j_cost) AS j_cost,
       MAX(d.j_price) AS j_price, 
       MAX(d.x_price) AS x_price,
       MAX(d.discount) AS discount, 
       MAX(d.s_price) AS s_price
FROM " + tempsub + @" AS a
INNER JOIN dbo.b_clothing AS b ON a.style_id = b.style_id AND a.color_id = b.color_id AND a.size_id = b.size_id
INNER JOIN " + temp_style + @" AS c ON a.id = c.code AND a.style_id = c.style_id AND a.color_id = c.color_id AND a.size_id = c.size_id
INNER JOIN (
	SELECT id,style_id,MAX(j_cost) AS j_cost,MAX(j_price) AS j_price,MAX(x_price) AS x_price,MAX(discount) AS discount,MAX(s_price) AS s_price
	FROM " + tempsub + @"
	WHERE dtype = " + rep_price + @"
	GROUP BY id,style_id
) AS d ON a.id = d.id AND a.style_id = d.style_id
GROUP BY a.id,b.id,c.id", old_where, new_where));
            return db.Execute(b.ToString(), new { old_style_id = obj_old.GetString("old_style_id"), old_color_id = obj_old.GetString("old_color_id"), old_size_id = obj_old.GetString("old_size_id"), new_style_id = obj_new.GetString("new_style_id"), new_color_id = obj_new.GetString("new_color_id"), new_size_id = obj_new.GetString("new_size_id") });
        }

        /// <summary>
        /// Rebuilds u_planstyle for every plan in tempsub from its current u_plansub lines, but
        /// only in modes 0, 3 and 4, where a line's style can change. For modes 1 and 2 no SQL is
        /// appended to the builder.
        /// </summary>
        public void AddStyleSub(DbBase db, CloudParamEntity p, string tempsub, DbObject obj_old, DbObject obj_new)
        {
            StringBuilder b = new StringBuilder();
            if (p.Get("rep_states").Value == "0" || p.Get("rep_states").Value == "3" || p.Get("rep_states").Value == "4")
            {
                // Each rebuilt row takes its id from the lines' style_code, with quantity summed
                // and prices as the MAX across those lines. A style with no lines left gets no row
                // back. boxid is R plus the row number padded to five digits: row 7 gives
                // '0000'+'7' = 00007, so R00007, and row 12 gives R00012. ROW_NUMBER runs over the
                // whole result, not per plan, so numbers continue across plans.
                b.AppendLine(@"
--删除旧值明细数
DELETE a
FROM dbo.u_planstyle AS a
INNER JOIN(
    SELECT id FROM " + tempsub + @" GROUP BY id
) AS c ON a.code = c.id

--插入新的款式明细数据
INSERT INTO dbo.u_planstyle(id, code, boxid, style_id, nums, j_cost, j_price, x_price, discount, s_price)
SELECT a.style_code AS id, a.code, 'R' + right(cast('0000' + rtrim(ROW_NUMBER() OVER(ORDER BY b.style_id)) as varchar(20)), 5) AS boxid,
b.style_id, sum(a.nums), MAX(a.j_cost) AS j_cost, MAX(a.j_price) AS j_price, MAX(a.x_price) AS x_price, MAX(a.discount) AS discount, MAX(a.s_price) AS s_price
FROM dbo.u_plansub AS a
INNER JOIN dbo.b_clothing AS b ON a.clothing_id = b.id
INNER JOIN(
    SELECT id FROM " + tempsub + @" GROUP BY id
) AS c ON a.code = c.id
GROUP BY a.style_code, a.code, b.style_id");
            }

            // The six bound ids are not referenced by this SQL.
            db.Execute(b.ToString(), new { old_style_id = obj_old.GetString("old_style_id"), old_color_id = obj_old.GetString("old_color_id"), old_size_id = obj_old.GetString("old_size_id"), new_style_id = obj_new.GetString("new_style_id"), new_color_id = obj_new.GetString("new_color_id"), new_size_id = obj_new.GetString("new_size_id") });
        }

        /// <summary>
        /// Recomputes the header totals of every plan in temp from its u_plansub lines. znums is
        /// the total quantity; spsums, jcsums, xpsums and jpsums are quantity times s_price,
        /// j_cost, x_price and j_price. Example: lines of 5 at s_price 10 and 2 at 12 give znums 7
        /// and spsums 74. The LEFT JOIN with ISNULL sets a plan with no lines left to 0 instead of
        /// NULL.
        /// </summary>
        public void UpdateSummany(DbBase db, string temp)
        {
            string sql=@"
UPDATE a SET a.znums=ISNULL(b.znums,0),a.spsums=ISNULL(b.spsums,0),a.jcsums=ISNULL(b.jcsums,0),a.xpsums=ISNULL(b.xpsums,0),a.jpsums=ISNULL(b.jpsums,0)
FROM dbo.u_plan AS a
LEFT JOIN (
	SELECT t1.code,sum(t1.nums) as znums,sum(t1.nums*t1.s_price) as spsums,sum(t1.nums*t1.j_cost) as jcsums,
	sum(t1.nums*t1.x_price) as xpsums,sum(t1.nums*t1.j_price) as jpsums 
	FROM u_plansub AS t1
    INNER JOIN (
        SELECT id FROM " + temp + @" GROUP BY id
    ) AS t2 ON t1.code = t2.id 
    GROUP BY t1.code
) AS b ON a.id = b.code
INNER JOIN (
   SELECT id FROM " + temp + @" GROUP BY id
) AS c ON a.id = c.id";
            db.Execute(sql, new { });
        }

        /// <summary>
        /// Same u_planstyle rebuild as AddStyleSub but without the rep_states gate, so it runs for
        /// every mode. The del_* values are bound, but the SQL does not use them.
        /// </summary>
        public void EditStyleSub(DbBase db, CloudParamEntity p, string tempsub,DbObject obj_del)
        {
            StringBuilder b = new StringBuilder();
            b.AppendLine(@"
--删除旧值明细数
DELETE a 
FROM dbo.u_planstyle AS a
INNER JOIN (
	SELECT id FROM " + tempsub + @" GROUP BY id
) AS c ON a.code = c.id

--插入新的款式明细数据
INSERT INTO dbo.u_planstyle(id,code,boxid,style_id,nums,j_cost,j_price,x_price,discount,s_price)
SELECT a.style_code AS id,a.code,'R'+right(cast('0000'+rtrim(ROW_NUMBER() OVER(ORDER BY b.style_id)) as varchar(20)),5) AS boxid,
b.style_id,sum(a.nums),MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,MAX(a.discount) AS discount,MAX(a.s_price) AS s_price
FROM dbo.u_plansub AS a
INNER JOIN dbo.b_clothing AS b ON a.clothing_id = b.id
INNER JOIN (
	SELECT id FROM " + tempsub + @" GROUP BY id
) AS c ON a.code = c.id
GROUP BY a.style_code,a.code,b.style_id");
            db.Execute(b.ToString(), new { del_style_id = obj_del.GetString("del_style_id"), del_color_id = obj_del.GetString("del_color_id"), del_size_id = obj_del.GetString("del_size_id") });
        }

        /// <summary>
        /// Deletes from the plans in temp the u_plansub lines holding the value to remove. The ids
        /// come from obj_del as del_style_id, del_color_id and del_size_id, chosen by rep_states.
        /// Only lines recorded in temp are affected, through the join on plan id and clothing_id.
        /// u_planstyle and plan totals are not changed here; EditStyleSub and UpdateSummany
        /// recompute them from the lines.
        /// </summary>
        public int DeleteOrderSub(DbBase db, CloudParamEntity p, string temp, DbObject obj_del)
        {
            StringBuilder b = new StringBuilder();
            // Outside 0 to 4, del_where stays empty and the DELETE ends in WHERE ;, which fails to
            // parse, so nothing is deleted.
            string del_where = "";
            if (p.Get("rep_states").Value == "0")
            {
                del_where = "b.style_id = @del_style_id";
            }
            if (p.Get("rep_states").Value == "1")
            {
                del_where = "b.color_id = @del_color_id";
            }
            if (p.Get("rep_states").Value == "2")
            {
                del_where = "b.size_id = @del_size_id";
            }
            if (p.Get("rep_states").Value == "3")
            {
                del_where = "b.style_id = @del_style_id AND b.color_id = @del_color_id";
            }
            if (p.Get("rep_states").Value == "4")
            {
                del_where = "b.style_id = @del_style_id AND b.color_id = @del_color_id AND b.size_id = @del_size_id";
            }
            b.AppendLine(string.Format(@"
DELETE a
FROM dbo.u_plansub a
INNER JOIN " + temp + @" AS b ON b.id = a.code AND a.clothing_id = b.clothing_id
WHERE {0};", del_where));
            return db.Execute(b.ToString(), new { del_style_id = obj_del.GetString("del_style_id"), del_color_id = obj_del.GetString("del_color_id"), del_size_id = obj_del.GetString("del_size_id") });
        }
    }
}
