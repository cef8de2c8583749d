/*
 * Keeps a bill in u_retail, with lines in u_retailsub, style rows in u_retailstyle and skfs
 * amounts in u_retailskfs, all tied to the header id through code. Besides the shared line, rollup
 * and total queries, it upserts one skfs amount and reads one view_skfs row by a fixed name. It
 * also groups the rows of a caller-named table under new ids.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Cloud.Public;
namespace RENVAREX.ExcelTools.DataAccess
{
    public class DARetail
    {
        public void AddSub(DbBase db, object data)
        {
            db.Insert("u_retailsub", data);
        }

        /// <summary>
        /// Adds up sums for every other skfs_id on the bill, excluding the one given; with no other
        /// rows the result is NULL.
        /// </summary>
        public DbObject GetSkfsOtherSums(DbBase db, string code, string skfs_id)
        {
            return db.QueryItem(@"select SUM(sums) as sums from u_retailskfs where code=@code AND skfs_id!=@skfs_id" , new { code, skfs_id });
        }

        public void UpdateSkfs(DbBase db,object p)
        {
            // The source picks the existing row's id for code and skfs_id, because aa 1 sorts
            // first under TOP 1; otherwise it picks the fallback row from the UNION. A match only
            // rewrites sums, while no match inserts a full row, so p must carry every inserted
            // field.
            db.Execute(@"MERGE INTO dbo.u_retailskfs AS bb
USING
(
    SELECT TOP 1 * FROM (
		SELECT 1 AS aa,id FROM dbo.u_retailskfs WHERE code = @code AND skfs_id = @skfs_id
		UNION ALL
		SELECT 2 AS aa,'' AS id
    ) AS a
    ORDER BY aa
) AS aa ON aa.id = bb.id
WHEN MATCHED THEN
    UPDATE SET bb.sums = @sums
WHEN NOT MATCHED THEN
    INSERT(id, code, skfs_id, sums, byfcalc, cr_name, cr_date, comment)
    VALUES(@id, @code, @skfs_id, @sums, @byfcalc, @cr_name, @cr_date, @comment);", p);
        }
        public DbArray GetRetailStyle(DbBase db, string main_id)
        {
            string sql = @"SELECT ROW_NUMBER()OVER(ORDER BY c.styleid) AS boxid,
	MAX(a.style_code) AS id,b.style_id,SUM(a.nums) AS nums,
	MAX(a.j_cost) AS j_cost,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
	MAX(a.discount) AS discount,MAX(a.s_price) AS s_price,MAX(a.comment) AS comment	
FROM u_retailsub a
INNER JOIN dbo.b_clothing b ON b.id=a.clothing_id
INNER JOIN dbo.b_style c ON b.style_id=c.id
WHERE a.clothing_id=b.id AND a.code=@main_id
GROUP BY b.style_id,c.styleid";
            return db.Query(sql, new { main_id });
        }
        public void AddRetailStyle(DbBase db, object data)
        {
            db.Insert("u_retailstyle", data);
        }
        public DbObject GetRetailSummany(DbBase db, string main_id)
        {
            return db.Single(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_retailsub where code=@main_id
             ", new { main_id });
        }

        public DbObject GetXjSkfs(DbBase db)
        {
            // id is cast to varchar(36) and value_bit is renamed byfcalc, the column name
            // UpdateSkfs inserts.
            return db.QueryItem("SELECT cast(id as varchar(36)) as id,lookid,name,bysys,value_bit AS byfcalc FROM view_skfs WHERE name='现金'", new { });
        }

        public void UpdateSummany(DbBase db, object data, string main_id)
        {
            db.Update("u_retail", data, new { id = main_id });
        }
        public void delsub(DbBase db, string main_id)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"delete from u_retailstyle where code=@main_id;
delete from u_retailsub where code=@main_id;");
            db.Execute(sql.ToString(), new { main_id });
        }

        public DbArray GetBatch(DbBase db,string temp)
        {
            // temp is spliced into the SQL as a table name, so a non-empty name may contain only
            // word characters, '#', '.' and brackets.
            if (!string.IsNullOrEmpty(temp) && !Regex.IsMatch(temp, @"^[\w#.\[\]]+$"))
                throw new ArgumentException("Invalid table name.", "temp");
            // Each distinct set_date and depotid pair gets one id from dbo.func_newid, which every
            // matching row of temp shares: rows (d1,A), (d1,A), (d1,B) yield two ids. Rows with
            // NULL in either column fail the join and are left out.
            return db.Query(@"IF OBJECT_ID('tempdb..#Temp_NewID')<>0 DROP TABLE #Temp_NewID
CREATE TABLE #Temp_NewID
(
id VARCHAR(36),
set_date DATETIME,
depotid VARCHAR(50)
)
INSERT INTO #Temp_NewID(id,set_date,depotid)
SELECT dbo.func_newid(),a.set_date,a.depotid FROM (
SELECT DISTINCT a.set_date,a.depotid
FROM " + temp + @" a
) AS a

SELECT b.id,a.set_date,a.depotid,a.clothingid,a.styleid,a.colorid,a.sizeid,a.nums,a.s_price,a.bill,a.selltype,a.stylecomment,a.comment
FROM " + temp + @" a
INNER JOIN #Temp_NewID b ON a.set_date=b.set_date AND b.depotid = a.depotid", null);
        }
        public void Add(DbBase db, object data)
        {
            db.Insert("u_retail", data);
        }
    }
}
