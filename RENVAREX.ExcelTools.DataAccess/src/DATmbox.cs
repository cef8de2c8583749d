/*
 * Reads and writes a packing document: the main record is in u_tmbox, its detail rows are in
 * u_tmboxsub and its per-style rows are in u_tmboxstyle. Detail and style rows are tied to the
 * main record's id through their code column. Each method runs one insert, update, query or SQL
 * batch on the DbBase the caller passes in. GetTmBoxStyle and GetTmBoxSummany build style groups
 * and a quantity total from the detail rows, and delsub clears both detail tables. getTmboxExcelCy
 * compares a caller-named table of incoming quantities with reference and already-packed
 * quantities.
 */
using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Linq;
using System.Text;
using Cloud.Public;

namespace RENVAREX.ExcelTools.DataAccess
{
    public class DATmbox
    {
        /// <summary>
        /// 添加明细表
        /// </summary>
        /// <param name="db">DB</param>
        public void AddSub(DbBase db, Object data)
        {
            db.Insert("u_tmboxsub", data);
        }

        #region 获取入箱明细
        public DbArray GetTmBoxStyle(DbBase db, string main_id)
        {
            // Rows are grouped per style. nums is summed, and every other column takes MAX, so
            // different prices within one style collapse to the largest. boxid is a 1-based
            // sequence ordered by c.styleid, not a stored id.
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment 
FROM u_tmboxsub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        #region 添加款式
        /// <summary>
        /// 添加款式
        /// </summary>
        /// <param name="db">DB</param>
        public void AddTmBoxStyle(DbBase db, Object data)
        {
            db.Insert("u_tmboxstyle", data);
        }
        #endregion

        /// <summary>
        /// 统计箱数
        /// </summary>
        /// <param name="main_id"></param>
        public DbObject GetTmBoxSummany(DbBase db, string main_id)
        {
            // SUM over no matching rows yields NULL, so znums is null for a document with no
            // detail rows.
            return db.Single(@"select sum(nums) as znums from u_tmboxsub where code=@main_id
             ", new { main_id });
        }

        public void UpdateSummany(DbBase db, Object data, string main_id)
        {
            db.Update("u_tmbox", data, new { id = main_id });
        }

        #region 删除明细
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            // Both deletes run as one batch with the same parameter: style rows first, then detail
            // rows.
            sqlBuilder.AppendLine(@"delete from u_tmboxstyle where code=@main_id;
delete from u_tmboxsub where code=@main_id;");
            db.Execute(sqlBuilder.ToString(), new { main_id });
        }
        #endregion
        #endregion

        #region 保存
        /// <summary>
        /// 添加主表
        /// </summary>
        /// <param name="db">DB</param>
        public void Add(DbBase db, Object data)
        {
            db.Insert("u_tmbox", data);
        }
        #endregion

        #region 获得单据主表记录
        /// <summary>
        /// 获得单据主表记录
        /// </summary>
        /// <param name="db">DB</param>

        public DbObject getTmbox(DbBase db, string id)
        {
            return db.QueryItem("select * from u_tmbox where id = @id", new { id });
        }
        #endregion        

        #region 获取箱数是否超量
        public DbArray getTmboxExcelCy(DbBase db, string invalid_temp, string main_id)
        {
            // The name is spliced into the SQL text by string.Format, so only word characters, #,
            // dots and brackets are accepted. This allows #temp and schema.table forms.
            if (invalid_temp != null && !Regex.IsMatch(invalid_temp, @"^[\w#.\[\]]+$"))
            {
                throw new ArgumentException("Invalid table name.", "invalid_temp");
            }
            // Builds #refsub per clothing id. nums comes from nonzero rows with states = 0 in the
            // given table. tm_nums comes from every u_tmbox record sharing this record's cz_id,
            // and refnums from u_tmboxref for that cz_id. cynums = refnums - tm_nums - nums, with
            // nulls counted as 0; for example 10 - 6 - 5 = -1, so that row is returned as
            // exceeding the reference.
            string sql = string.Format(@"IF OBJECT_ID('tempdb..#refsub')<>0 DROP TABLE #refsub;
CREATE TABLE #refsub(clothing_id BIGINT,refnums INT,tm_nums INT,nums INT,cynums INT);

INSERT INTO #refsub(clothing_id,nums)
SELECT b.id,SUM(a.nums) AS nums
FROM {0} a,dbo.b_clothing(NOLOCK) b
WHERE a.clothingid = b.clothingid
	AND a.states = 0 AND ISNULL(a.nums,0)<>0
GROUP BY b.id;

--插入已装箱数
DECLARE @cz_id BIGINT;
SELECT @cz_id = a.cz_id 
FROM dbo.u_tmbox a WHERE a.id = @code;

UPDATE aa
SET aa.tm_nums = bb.tm_nums
FROM #refsub AS aa,
(
	SELECT b.clothing_id,SUM(b.nums) AS tm_nums
	FROM dbo.u_tmbox a,dbo.u_tmboxsub b
	WHERE a.id=b.code AND a.cz_id = @cz_id
	GROUP BY b.clothing_id
	) bb WHERE aa.clothing_id=bb.clothing_id;

--插入参数量
UPDATE aa
SET aa.refnums = bb.nums
FROM #refsub aa,
(
	SELECT clothing_id,nums
	FROM dbo.u_tmboxref
	WHERE code = @cz_id
	) bb WHERE aa.clothing_id= bb.clothing_id;

UPDATE aa
SET aa.cynums = ISNULL(refnums,0) - ISNULL(tm_nums,0) - ISNULL(nums,0)
FROM #refsub aa;

SELECT * FROM #refsub
WHERE ISNULL(cynums,0) < 0", invalid_temp);
            // main_id binds to @code, which the batch uses to look up cz_id.
            return db.Query(sql, new { code = main_id });
        }
        #endregion
    }

}
