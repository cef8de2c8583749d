/*
 * Builds per-clothing quantity comparisons for inbound documents and inbound plans. Each
 * comparison is written with SqlBuilderEntity into the table that stands for @@temptable, and the
 * method returns sb.TableName. GetQuerySql reads any table whose name it is given and adds
 * clothing, style, color and size codes, so it can read the table an insert method has just
 * returned. The two GetCheck methods look up the code column of an inbound record or an inbound
 * plan by id.
 */
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    public class DAFormCheckIndepot : BaseBusiness
    {
        /// <summary>
        /// 将入库单信息插入复合入库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public string InsertIndepotRefSub(DbBase db, string id)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            // Each UNION branch fills one quantity column and leaves the others NULL. The plan
            // lines of the plan linked by cz_id fill plan_nums, other confirmed (sure > 0) inbound
            // records under the same cz_id fill in_nums, and this record's lines fill bd_nums. The
            // first branch's CASTs fix the INT column types. Rows are grouped per clothing_id, and
            // cy_nums treats NULL as 0; for example, plan 10, earlier 4 and current 3 give cy_nums
            // 3.
            sb.AppendLine(@"DECLARE @cz_id BIGINT;
SELECT @cz_id = cz_id FROM dbo.u_indepot a WHERE a.id = @id;
WITH sub AS 
(
	SELECT b.clothing_id,b.nums AS plan_nums,CAST(NULL AS INT) AS in_nums,CAST(NULL AS INT) AS bd_nums
	FROM u_indepotplan a,dbo.u_indepotplansub b 
	WHERE a.id = b.code AND a.id = @cz_id
	UNION ALL
	SELECT b.clothing_id,NULL,b.nums AS in_nums,NULL
	FROM u_indepot a,u_indepotsub b 
	WHERE a.id = b.code AND a.sure > 0 AND a.cz_id= @cz_id
		AND a.id <>@id
	UNION ALL
	SELECT b.clothing_id,NULL,NULL,b.nums
	FROM u_indepot a,u_indepotsub b 
	WHERE a.id = b.code AND a.id = @id
	)
SELECT sub.clothing_id,SUM(sub.plan_nums) AS plan_nums,SUM(sub.in_nums) AS in_nums,SUM(sub.bd_nums) AS bd_nums,
	SUM(ISNULL(sub.plan_nums,0) - ISNULL(sub.in_nums,0) - ISNULL(sub.bd_nums,0)) AS cy_nums
INTO @@temptable
FROM sub
GROUP BY sub.clothing_id;
");

            // The id is bound to @id, and the name of the filled table is returned so the caller
            // can read it later.
            sb.Execute(new { id = id });
            return sb.TableName;
        }

        /// <summary>
        /// 根据指令单id返回指令单编号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataTable GetCheckDetail(DbBase db, string id)
        {
            string sql = "select code from u_indepot where id=@id";
            return db.QueryTable(sql, new { id = id });
        }

        /// <summary>
        /// 根据计划单id返回计划单编号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataTable GetCheckPlanDetail(DbBase db, string id)
        {
            string sql = "select code from u_indepotplan where id=@id";
            return db.QueryTable(sql, new { id = id });
        }

        /// <summary>
        /// 查询数据原表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="temp"></param>
        /// <returns></returns>
        public DataTable GetQuerySql(DbBase db, string temp)
        {
            // temp is placed into the FROM clause as text, so it must name a table with a
            // clothing_id column. The LEFT JOINs keep rows with no matching clothing, leaving
            // their codes NULL.
            string sql = string.Format(@"
select aa.*,
    b.clothingid,d.styleid,d.s_name AS style_name,
	e.colorid,e.colorname AS color_name,f.sizeid
from {0} aa
LEFT JOIN dbo.b_clothing b ON aa.clothing_id=b.id
LEFT JOIN dbo.b_style d ON b.style_id=d.id
LEFT JOIN dbo.b_color e ON b.color_id=e.id
LEFT JOIN dbo.b_size f ON b.size_id=f.id
ORDER BY d.styleid,e.colorid,f.showorder;", temp);
            return db.QueryTable(sql, null);
        }
        /// <summary>
        /// 将计划转入库单信息插入复合入库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public string InsertIndepotPlanRefSub(DbBase db, string id)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            // Scheduled quantities come from u_plansked lines that share this plan's cz_id, and
            // this plan's own lines fill bd_nums. in_nums stays NULL, so cy_nums is plan minus bd;
            // for example, scheduled 12 and this plan 5 give 7.
            sb.AppendLine(@"DECLARE @cz_id BIGINT;
SELECT @cz_id = cz_id FROM dbo.u_indepotplan a WHERE a.id = @id;
WITH sub AS 
(
	SELECT b.clothing_id,b.nums AS plan_nums,CAST(NULL AS INT) AS in_nums,CAST(NULL AS INT) AS bd_nums
	FROM u_plansked a,dbo.u_planskedsub b 
	WHERE a.id = b.code AND a.cz_id = @cz_id
	UNION ALL
	SELECT b.clothing_id,NULL,NULL,b.nums
	FROM u_indepotplan a,u_indepotplansub b 
	WHERE a.id = b.code AND a.id = @id
	)
SELECT sub.clothing_id,SUM(sub.plan_nums) AS plan_nums,SUM(sub.in_nums) AS in_nums,SUM(sub.bd_nums) AS bd_nums,
	SUM(ISNULL(sub.plan_nums,0) - ISNULL(sub.in_nums,0) - ISNULL(sub.bd_nums,0)) AS cy_nums
INTO @@temptable
FROM sub
GROUP BY sub.clothing_id;
");

            sb.Execute(new { id = id });
            return sb.TableName;
        }
    }
}
