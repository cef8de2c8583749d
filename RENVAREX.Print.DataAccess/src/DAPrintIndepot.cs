/*
 * Builds the data tables used to print one purchase-into-warehouse bill, by running SQL Server
 * scripts through the DbBase it is given. Each public method writes a header table and a detail
 * table, and the Rises methods also write a size-heading table, all under names the caller passes
 * in. Every method runs the GetPrintIndepotMainSql script first. The seven-size, ten-size and
 * by-style methods then add their own final grouping to the shared GetPrintIndepotSubSql script,
 * while the Rises methods carry their own scripts that number sizes within each style's size
 * group. Table names enter the SQL through string.Format, and the bill id and company go in as
 * parameters; once the tables exist, the two flags decide whether cost and price values are
 * overwritten with 0.
 */
using System.Text;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of calls; all work goes through the
    /// DbBase argument.
    /// </summary>
    public class DAPrintIndepot
    {

        /// <summary>
        /// 采购入仓--打印，此SQL将会插入指定的表中，公司名称由参数@company传入
        /// </summary>
        /// <returns>SQL</returns>
        private string GetPrintIndepotMainSql()
        {
                // The returned text keeps the {0} placeholder, which the caller fills with the
                // target table name through string.Format.
                StringBuilder sb = new StringBuilder();

                // Copies the bill's u_indepot row into a new table named by {0}, adding the
                // company name as a column, the supplier code and name, and the depot code, name
                // and contact fields. The derived table d totals the detail lines of each bill:
                // lines of nums 2 at x_price 100 and nums 3 at x_price 50 give sub_znums 5 and
                // sub_xpsums 350. All three joins are INNER, so a bill with no detail line,
                // supplier or depot yields an empty table rather than a header with null totals.
                sb.AppendLine(@"
SELECT  @company AS company,a.* ,
        b.supplierid ,
        b.s_name AS supplier_name ,
        c.depotid ,
        c.s_name AS depot_name,c.st_add,c.st_lx_name,c.st_phone,c.st_container_type,
        d.sub_znums,d.sub_xpsums,d.sub_spsums
INTO {0}
FROM    dbo.u_indepot a
        INNER JOIN dbo.b_supplier b ON a.supplier_id = b.id
        INNER JOIN dbo.b_depot c ON a.depot_id = c.id
        INNER JOIN (
            SELECT t1.code,
                    SUM(t1.nums) AS sub_znums,
                    SUM(t1.x_price * t1.nums) AS sub_xpsums,
                    SUM(t1.s_price * t1.nums) AS sub_spsums
            FROM u_indepotsub t1 
            GROUP BY t1.code
        ) AS d ON d.code = a.id
WHERE a.id = @id");
                return sb.ToString();
        }

        //增加采购入库明细打印扩展展示字段
        private string GetPrintIndepotSubSql()
        {
            // Shared detail preparation with no {0} of its own, so each caller appends a final
            // SELECT ... INTO {0}. Each temp table is dropped first, so running again in the same
            // session does not fail at SELECT INTO. #TempSize gives the bill's distinct sizes an
            // IDENTITY KeyID counted from 1, selected in showorder. #temp_seat lists the style,
            // colour and seat found through the depot seat view. #Temp1 holds one row per detail
            // line with non-zero nums; its KeyID comes from #TempSize, or is 11 if no size
            // matches. Its seat column joins seats A1 and B2 into 'A1,B2', with STUFF removing the
            // leading comma.
            string sql = @"IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;  
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;	
IF OBJECT_ID('tempdb..#Temp2')<>0 DROP TABLE #Temp2;	    
DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id
SELECT IDENTITY(INT, 1, 1) AS KeyID, sub.sizeid, sub.sizename
INTO #TempSize
FROM b_size AS sub
INNER JOIN
(
    SELECT b.size_id
    FROM dbo.u_indepotsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
    WHERE a.code = @BillID
    GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_indepot a
left join u_indepotsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID
group by d1.style_id,d1.color_id,d2.seatid 

SELECT  b.styleid AS 款式编号,
        b.s_name AS 款式名称,
        b.helpid AS 助记码,
        b.unit AS 单位,
        b.st_sup_stycode AS 供应商款式编号,
        b.st_sup_styprice AS 供应商款式吊牌价,
        b.st_sup_stydis AS 供应商供货折扣,
        b.st_sup_stycard AS 供应商包装卡片,
        c.colorid AS 颜色编号,
        c.colorname AS 颜色名称,
        '[' + c.colorid + '] '+c.colorname AS 颜色,
        d.sizeid AS 尺码,
        a.nums AS 数量,
        a.j_cost AS 成本价,
        a.j_price AS 原价,
        a.x_price  AS 现价,
        a.discount  AS 折扣,
        a.s_price  AS 结算价,
        a.nums*a.j_cost AS 成本金额,
        a.nums*a.j_price AS 原价金额,
        a.nums*a.x_price AS 现价金额,
        a.nums*a.s_price AS 结算金额,
        b.j_cost AS 款式实际成本价,
        b.j_price AS 款式原价,
        b.x_price  AS 款式现价,
        b.h_cost  AS 款式计划成本价,
        a.nums*b.j_cost AS 款式实际成本金额,
        a.nums*b.j_price AS 款式原价金额,
        a.nums*b.x_price AS 款式现价金额, 
        a.nums*b.h_cost  AS 款式计划成本金额,     
        a.comment AS 备注,
        g.seatid AS 仓位,    
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM dbo.u_indepotsub AS a
     LEFT JOIN b_clothing AS f on a.clothing_id=f.id
     LEFT JOIN dbo.b_style AS b ON f.style_id = b.id
     LEFT JOIN dbo.b_color AS c ON f.color_id = c.id
     LEFT JOIN dbo.b_size AS d ON f.size_id = d.id
     LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
     LEFT JOIN (
         SELECT a.style_id,a.color_id,
                STUFF((SELECT ','+seatid 
                       FROM #temp_seat t1 
                       WHERE t1.style_id = a.style_id AND t1.color_id = a.color_id FOR XML PATH('')),1,1,'') AS seatid
         FROM #temp_seat AS a 
         GROUP BY a.style_id,a.color_id
     ) AS g ON g.style_id = b.id AND g.color_id = c.id
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID";

            // The caller passes this text through string.Format together with an appended part, so
            // any literal brace added here must be written doubled.
            return sql;
        }
        /// <summary>
        /// 采购入仓七码模式，该模式下各个尺码横向表示
        /// </summary>
        public void GetPrintIndepotSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            //主表数据
            string sql = this.GetPrintIndepotMainSql();
            // Builds the header table under main_table. SELECT ... INTO creates that table, so the
            // name must not exist yet; only id and company are sent as SQL parameters.
            db.Execute(string.Format(sql, main_table), new { id = id, company = company });
            // The detail script is the shared preparation plus the seven-column layout below, run
            // as one batch so the final SELECT can read #Temp1 and #TempSize.
            sql = this.GetPrintIndepotSubSql();

            // Groups #Temp1 by style, colour, the five prices and seat. 尺码1..7 and 尺码编号1..7 repeat
            // the same size names and codes from #TempSize on every row. size1..size6 use ELSE
            // null, so an unused size prints blank. size7 is the total less sizes 1 to 6, so it
            // collects KeyID 7 and above, including the fallback 11: with 2 pieces at KeyID 1, 4
            // at KeyID 8 and 1 at KeyID 11, size1 is 2, size2..size6 are null, and size7 is 7 - 2
            // = 5. system_xuhao numbers rows by seat, style and colour and carries the clustered
            // index.
            sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY A.仓位,A.款式编号,A.颜色编号) AS system_xuhao,A.款式编号,A.款式名称,A.助记码,
       MAX(A.单位) AS 单位,
       MAX(供应商款式编号) AS 供应商款式编号,
       MAX(供应商款式吊牌价) AS 供应商款式吊牌价,
       MAX(供应商供货折扣) AS 供应商供货折扣,
       MAX(供应商包装卡片) AS 供应商包装卡片,
       A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=1) AS 尺码1,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=2) AS 尺码2,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=3) AS 尺码3,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=4) AS 尺码4,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=5) AS 尺码5,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=6) AS 尺码6,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=7) AS 尺码7,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=1) AS 尺码编号1,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=2) AS 尺码编号2,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=3) AS 尺码编号3,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=4) AS 尺码编号4,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=5) AS 尺码编号5,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=6) AS 尺码编号6,
(SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=7) AS 尺码编号7,
SUM(CASE WHEN KeyID = 1 THEN A.数量 ELSE null END) AS size1,
SUM(CASE WHEN KeyID = 2 THEN A.数量 ELSE null END) AS size2,
SUM(CASE WHEN KeyID = 3 THEN A.数量 ELSE null END) AS size3,
SUM(CASE WHEN KeyID = 4 THEN A.数量 ELSE null END) AS size4,
SUM(CASE WHEN KeyID = 5 THEN A.数量 ELSE null END) AS size5,
SUM(CASE WHEN KeyID = 6 THEN A.数量 ELSE null END) AS size6,
SUM(A.数量)
-SUM(CASE WHEN KeyID = 1 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 2 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 3 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 4 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 5 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 6 THEN A.数量 ELSE 0 END) AS size7,
       SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,A.仓位
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位
ORDER BY A.仓位,A.款式编号,A.颜色编号

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // Only id is bound here, because the detail script reads @id alone; sub_table must
            // also be a new table name, for SELECT INTO.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            // The flags act only after both tables exist, so the columns stay in place and only
            // their values become 0.
            if (!byviewcost)
            {
                // The header cost total and the detail cost columns are cleared as a pair, so
                // neither table keeps a figure the other has hidden.
                db.Update(main_table, new { summoney = 0 }, null);
                // 成本价 and 成本金额 are the cost columns this seven-column layout builds from line
                // costs.
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }

            // The price flag works the same way, clearing the header sumxsmoney and the listed
            // detail price columns.
            if (!byviewpirce)
            {
                db.Update(main_table, new { sumxsmoney = 0 }, null);
                // 现价, 结算价 and 现价金额 are all cleared in a single Update call on the detail table.
                db.Update(sub_table, new { 现价 = 0, 结算价 = 0, 现价金额 = 0 }, null);
            }
        }
        /// <summary>
        /// 采购入仓十码模式，该模式下各个尺码横向表示
        /// </summary>
        public void GetPrintIndepotTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            //主表数据
            string sql = this.GetPrintIndepotMainSql();
            // Same header step as the seven-size method; main_table receives one row or none.
            db.Execute(string.Format(sql, main_table), new { id = id, company = company });
            // Reuses the shared preparation, so the KeyID rules and the fallback of 11 are the
            // same as in the seven-column layout.
            sql = this.GetPrintIndepotSubSql();

            // Ten-column layout: size1..size9 each hold one KeyID, and size10 is the remainder, so
            // KeyID 10 and the fallback 11 land there. Example: a total of 12, with 3 pieces at
            // KeyID 2 and 9 at KeyID 11, gives size2 3 and size10 12 - 3 = 9. Size names 尺码1..10
            // and codes 尺码编号1..10 come from #TempSize on every row.
            sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY A.仓位,A.款式编号,A.颜色编号) AS system_xuhao,
       A.款式编号,A.款式名称,A.助记码,
       MAX(A.单位) AS 单位,
       MAX(供应商款式编号) AS 供应商款式编号,
       MAX(供应商款式吊牌价) AS 供应商款式吊牌价,
       MAX(供应商供货折扣) AS 供应商供货折扣,
       MAX(供应商包装卡片) AS 供应商包装卡片,
       A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,
       (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=1) AS 尺码1,
       (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=2) AS 尺码2,
       (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=3) AS 尺码3,
       (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=4) AS 尺码4,
       (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=5) AS 尺码5,
       (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=6) AS 尺码6,
       (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=7) AS 尺码7,
       (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=8) AS 尺码8,
       (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=9) AS 尺码9,
       (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=10) AS 尺码10,
       (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=1) AS 尺码编号1,
       (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=2) AS 尺码编号2,
       (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=3) AS 尺码编号3,
       (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=4) AS 尺码编号4,
       (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=5) AS 尺码编号5,
       (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=6) AS 尺码编号6,
       (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=7) AS 尺码编号7,
       (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=8) AS 尺码编号8,
       (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=9) AS 尺码编号9,
       (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=10) AS 尺码编号10,
       SUM(CASE WHEN KeyID = 1 THEN A.数量 ELSE null END) AS size1,
       SUM(CASE WHEN KeyID = 2 THEN A.数量 ELSE null END) AS size2,
       SUM(CASE WHEN KeyID = 3 THEN A.数量 ELSE null END) AS size3,
       SUM(CASE WHEN KeyID = 4 THEN A.数量 ELSE null END) AS size4,
       SUM(CASE WHEN KeyID = 5 THEN A.数量 ELSE null END) AS size5,
       SUM(CASE WHEN KeyID = 6 THEN A.数量 ELSE null END) AS size6,
       SUM(CASE WHEN KeyID = 7 THEN A.数量 ELSE null END) AS size7, 
       SUM(CASE WHEN KeyID = 8 THEN A.数量 ELSE null END) AS size8, 
       SUM(CASE WHEN KeyID = 9 THEN A.数量 ELSE null END) AS size9, 
       SUM(A.数量)
       -SUM(CASE WHEN KeyID = 1 THEN A.数量 ELSE 0 END)
       -SUM(CASE WHEN KeyID = 2 THEN A.数量 ELSE 0 END)
       -SUM(CASE WHEN KeyID = 3 THEN A.数量 ELSE 0 END)
       -SUM(CASE WHEN KeyID = 4 THEN A.数量 ELSE 0 END)
       -SUM(CASE WHEN KeyID = 5 THEN A.数量 ELSE 0 END)
       -SUM(CASE WHEN KeyID = 6 THEN A.数量 ELSE 0 END)
       -SUM(CASE WHEN KeyID = 7 THEN A.数量 ELSE 0 END)
       -SUM(CASE WHEN KeyID = 8 THEN A.数量 ELSE 0 END)
       -SUM(CASE WHEN KeyID = 9 THEN A.数量 ELSE 0 END) AS size10,
       SUM(A.数量) AS 小计,SUM(A.成本金额) AS 成本金额,SUM(A.原价金额) AS 原价金额,SUM(A.现价金额) AS 现价金额,SUM(A.结算金额) AS 结算金额,A.仓位
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.颜色编号,A.颜色名称,A.颜色,A.成本价,A.原价,A.现价,A.折扣,A.结算价,A.仓位
ORDER BY A.仓位,A.款式编号,A.颜色编号

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // Runs the combined batch, with only @id bound.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            // Clears the same column names as the seven-size method, since both layouts name their
            // cost columns alike.
            if (!byviewcost)
            {
                db.Update(main_table, new { summoney = 0 }, null);
                db.Update(sub_table, new { 成本价 = 0, 成本金额 = 0 }, null);
            }

            // The price step matches the seven-size method column for column.
            if (!byviewpirce)
            {
                db.Update(main_table, new { sumxsmoney = 0 }, null);
                db.Update(sub_table, new { 现价 = 0, 结算价 = 0, 现价金额 = 0 }, null);
            }
        }
        /// <summary>
        /// 采购入仓七码递进模式，该模式下各个尺码横向表示
        /// </summary>
        public void GetPrintIndepotRisesSevenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            //主表数据
            string sql = this.GetPrintIndepotMainSql();
            // The header is built as in the other modes. The size heading and body below run as
            // separate batches, and each one recreates the #Temp it uses.
            db.Execute(string.Format(sql, main_table), new { id = id, company = company });

            //表头尺码
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_indepot a
	INNER JOIN u_indepotstyle b ON a.id=b.code
	WHERE a.id=@BillID
)
INSERT INTO #Temp(SType, SizeId, KeyId)
SELECT rptsizegrp_id,d.sizeid,'Size' + CAST(ROW_NUMBER() OVER(PARTITION BY rptsizegrp_id ORDER BY d.showorder) AS VARCHAR(10)) AS sizegroup
FROM sub AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN dbo.b_sizegroups AS c ON b.rptsizegrp_id = c.code
INNER JOIN dbo.b_size AS d ON c.size_id = d.id
GROUP BY b.rptsizegrp_id,d.sizeid, d.showorder
ORDER BY b.rptsizegrp_id,d.showorder

DELETE A FROM #Temp AS A WHERE CAST(REPLACE(KeyId, 'Size', '') AS INT) > 7

UPDATE #Temp SET [SizeId]=ltrim([SizeId]);
UPDATE #Temp SET [SizeId]=rtrim([SizeId]);

SELECT * 
INTO {0}
FROM #Temp PIVOT(MAX(SizeId) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7)) AS A ORDER BY SType";
            // Builds size_table. Each style on the bill brings its rptsizegrp_id, and that group's
            // sizes are numbered Size1, Size2 and so on by showorder within the group. Numbers
            // above 7 are deleted and codes are trimmed, then PIVOT turns each group into one row
            // whose Size1..Size7 hold size codes. A group of nine sizes therefore heads only its
            // first seven, and a group of five leaves Size6 and Size7 null.
            db.Execute(string.Format(sql, size_table), new { id = id });

            //子表数据
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_indepot a
	INNER JOIN u_indepotstyle b ON a.id=b.code
	WHERE a.id=@BillID
)
INSERT INTO #Temp(SType, SizeId, KeyId)
SELECT rptsizegrp_id,d.id AS size_id,'Size' + CAST(ROW_NUMBER() OVER(PARTITION BY rptsizegrp_id ORDER BY d.showorder) AS VARCHAR(10)) AS sizegroup
FROM sub AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN dbo.b_sizegroups AS c ON b.rptsizegrp_id = c.code
INNER JOIN dbo.b_size AS d ON c.size_id = d.id
GROUP BY b.rptsizegrp_id,d.id, d.showorder
ORDER BY b.rptsizegrp_id,d.showorder

UPDATE #Temp SET KeyId = 'Size7' WHERE CAST(REPLACE(KeyId, 'Size', '') AS INT) > 7 

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_indepot a
left join u_indepotsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID
group by d1.style_id,d1.color_id,d2.seatid 

SELECT d.styleid,d.s_name,d.helpid,
       d.st_sup_stycode AS 供应商款式编号,
       d.st_sup_styprice AS 供应商款式吊牌价,
       d.st_sup_stydis AS 供应商供货折扣,
       d.st_sup_stycard AS 供应商包装卡片,
       e.colorid,e.colorname,d.j_cost, d.j_price,
       d.x_price,b.discount,b.s_price,b.nums,
       g.KeyId,d.h_cost AS h_cost,i.seatid
INTO #Temp1
FROM dbo.u_indepotsub b
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
LEFT JOIN (
SELECT a.style_id,a.color_id,
STUFF((select ','+seatid from #temp_seat t1 WHERE t1.style_id=a.style_id AND t1.color_id=a.color_id for xml path('')),1,1,'') as seatid
FROM #temp_seat as a 
GROUP BY a.style_id,a.color_id
) i ON  i.style_id=d.id and i.color_id=e.id
WHERE ISNULL(b.nums,0)!=0 AND b.code = @BillID;

WITH sub AS
(
    SELECT a.*,b.jcsums,b.jpsums,b.xpsums,b.spsums,b.total,b.hcsums
	FROM #Temp1 AS a 
	INNER JOIN
	(
		SELECT styleid,a.colorid,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total,
        SUM(a.nums*a.h_cost) AS hcsums       
		
        FROM #Temp1 a
		GROUP BY a.styleid,a.colorid,a.discount,a.s_price
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid
		AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL))
		AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT ROW_NUMBER() OVER(ORDER BY a.seatid,a.styleid,a.colorid) AS system_xuhao,
       a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,
       a.供应商款式编号,a.供应商款式吊牌价,a.供应商供货折扣,a.供应商包装卡片,
       a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,a.hcsums as 款式计划成本金额,Size1,Size2,Size3,Size4,Size5,Size6,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)) AS Size7,total AS 小计,a.seatid AS 仓位
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6)) AS A 
ORDER BY a.seatid,a.styleid,a.colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // In the body batch, #Temp is rebuilt on the size's id rather than its code, and
            // numbers above 7 are renamed Size7 instead of deleted, so extra sizes add to the last
            // column. #Temp1 keeps only lines with non-zero nums whose size is in their style's
            // group, because the INNER joins drop the rest. Each line gets the totals of its
            // style, colour, discount and s_price, with NULL matching NULL. PIVOT sums nums into
            // Size1..Size6, and Size7 is the total less those six: a total of 10 with Size1 3 and
            // Size2 2 gives Size7 5.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            // In this layout the cost columns are named 成本 and 成本金额, so the Update names differ
            // from the seven-size method.
            if (!byviewcost)
            {
                db.Update(main_table, new { summoney = 0 }, null);
                // 成本 here holds the style's j_cost, not a line cost, because #Temp1 takes prices
                // from b_style.
                db.Update(sub_table, new { 成本金额 = 0, 成本 = 0 }, null);
            }

            // The price columns keep the same names as in the non-Rises layouts, so this step
            // matches theirs.
            if (!byviewpirce)
            {
                db.Update(main_table, new { sumxsmoney = 0 }, null);
                db.Update(sub_table, new { 现价 = 0, 结算价 = 0, 现价金额 = 0 }, null);
            }
        }

        /// <summary>
        /// 采购入仓十码递进模式，该模式下各个尺码横向表示
        /// </summary>
        public void GetPrintIndepotRisesTenSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            //主表数据
            string sql = this.GetPrintIndepotMainSql();
            // Ten-column version of the Rises method: it builds the same three tables with the
            // size cut-off at 10.
            db.Execute(string.Format(sql, main_table), new { id = id, company = company });

            //表头尺码
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_indepot a
	INNER JOIN u_indepotstyle b ON a.id=b.code
	WHERE a.id=@BillID
)
INSERT INTO #Temp(SType, SizeId, KeyId)
SELECT rptsizegrp_id,d.sizeid,'Size' + CAST(ROW_NUMBER() OVER(PARTITION BY rptsizegrp_id ORDER BY d.showorder) AS VARCHAR(10)) AS sizegroup
FROM sub AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN dbo.b_sizegroups AS c ON b.rptsizegrp_id = c.code
INNER JOIN dbo.b_size AS d ON c.size_id = d.id
GROUP BY b.rptsizegrp_id,d.sizeid, d.showorder
ORDER BY b.rptsizegrp_id,d.showorder

DELETE A FROM #Temp AS A WHERE CAST(REPLACE(KeyId, 'Size', '') AS INT) > 10

UPDATE #Temp SET [SizeId]=ltrim([SizeId]);
UPDATE #Temp SET [SizeId]=rtrim([SizeId]);

SELECT * 
INTO {0}
FROM #Temp PIVOT(MAX(SizeId) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10)) AS A ORDER BY SType";
            // The heading pivot keeps Size1..Size10, and numbers above 10 are deleted, so a group
            // of twelve sizes heads only its first ten.
            db.Execute(string.Format(sql, size_table), new { id = id });

            //表体数据
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_indepot a
	INNER JOIN u_indepotstyle b ON a.id=b.code
	WHERE a.id=@BillID
)
INSERT INTO #Temp(SType, SizeId, KeyId)
SELECT rptsizegrp_id,d.id AS size_id,'Size' + CAST(ROW_NUMBER() OVER(PARTITION BY rptsizegrp_id ORDER BY d.showorder) AS VARCHAR(10)) AS sizegroup
FROM sub AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN dbo.b_sizegroups AS c ON b.rptsizegrp_id = c.code
INNER JOIN dbo.b_size AS d ON c.size_id = d.id
GROUP BY b.rptsizegrp_id,d.id, d.showorder
ORDER BY b.rptsizegrp_id,d.showorder

UPDATE #Temp SET KeyId = 'Size10' WHERE CAST(REPLACE(KeyId, 'Size', '') AS INT) > 10

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_indepot a
left join u_indepotsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,
       d.st_sup_stycode AS 供应商款式编号,
       d.st_sup_styprice AS 供应商款式吊牌价,
       d.st_sup_stydis AS 供应商供货折扣,
       d.st_sup_stycard AS 供应商包装卡片,
       e.colorid,e.colorname,d.j_cost,d.j_price,
       d.x_price,b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_indepotsub b
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
LEFT JOIN (
SELECT a.style_id,a.color_id,
STUFF((select ','+seatid from #temp_seat t1 WHERE t1.style_id=a.style_id AND t1.color_id=a.color_id for xml path('')),1,1,'') as seatid
FROM #temp_seat as a 
GROUP BY a.style_id,a.color_id
) i ON  i.style_id=d.id and i.color_id=e.id
WHERE ISNULL(b.nums,0)!=0 AND b.code = @BillID;

WITH sub AS
(
    SELECT a.*,b.jcsums,b.jpsums,b.xpsums,b.spsums,b.total
	FROM #Temp1 AS a 
	INNER JOIN
	(
		SELECT styleid,a.colorid,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total
		FROM #Temp1 a
		GROUP BY a.styleid,a.colorid,a.discount,a.s_price
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid
		AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL))
		AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT ROW_NUMBER() OVER(ORDER BY a.seatid,a.styleid,a.colorid) AS system_xuhao,
       a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,
       a.供应商款式编号,a.供应商款式吊牌价,a.供应商供货折扣,a.供应商包装卡片,
       a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)) AS Size10,total AS 小计,a.seatid AS 仓位
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9)) AS A 
ORDER BY a.seatid,a.styleid,a.colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // Follows the seven-column Rises body with the cut-off at 10 and without the
            // planned-cost column. Keys above 10 become Size10, PIVOT fills Size1..Size9, and
            // Size10 is the total less those nine. Example: twelve sizes with 1 piece each give
            // Size1..Size9 1 each and Size10 12 - 9 = 3.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            // Uses the same column names as the seven-column Rises method: 成本 and 成本金额.
            if (!byviewcost)
            {
                db.Update(main_table, new { summoney = 0 }, null);
                db.Update(sub_table, new { 成本金额 = 0, 成本 = 0 }, null);
            }

            // Same price clearing as the other Rises layouts.
            if (!byviewpirce)
            {
                db.Update(main_table, new { sumxsmoney = 0 }, null);
                db.Update(sub_table, new { 现价 = 0, 结算价 = 0, 现价金额 = 0 }, null);
            }
        }

         /// <summary>
        /// 采购入仓十五码递进模式，该模式下各个尺码横向表示
        /// </summary>
        public void GetPrintIndepotRisesTenFiveSizeTable(DbBase db, string main_table, string size_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            //主表数据
            string sql = this.GetPrintIndepotMainSql();
            // Fifteen-column version of the Rises method; the columns run from Size1 to Size15.
            db.Execute(string.Format(sql, main_table), new { id = id, company = company });

            //表头尺码
            sql = @"IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;

DECLARE @BillID VARCHAR(50)
SELECT @BillID = @id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_indepot a
	INNER JOIN u_indepotstyle b ON a.id=b.code
	WHERE a.id=@BillID
)
INSERT INTO #Temp(SType, SizeId, KeyId)
SELECT rptsizegrp_id,d.sizeid,'Size' + CAST(ROW_NUMBER() OVER(PARTITION BY rptsizegrp_id ORDER BY d.showorder) AS VARCHAR(10)) AS sizegroup
FROM sub AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN dbo.b_sizegroups AS c ON b.rptsizegrp_id = c.code
INNER JOIN dbo.b_size AS d ON c.size_id = d.id
GROUP BY b.rptsizegrp_id,d.sizeid, d.showorder
ORDER BY b.rptsizegrp_id,d.showorder

DELETE A FROM #Temp AS A WHERE CAST(REPLACE(KeyId, 'Size', '') AS INT) > 15

UPDATE #Temp SET [SizeId]=ltrim([SizeId]);
UPDATE #Temp SET [SizeId]=rtrim([SizeId]);

SELECT * 
INTO {0}
FROM #Temp PIVOT(MAX(SizeId) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14,Size15)) AS A ORDER BY SType";
            // Keeps Size1..Size15 per size group; sizes numbered above 15 are deleted from the
            // heading.
            db.Execute(string.Format(sql, size_table), new { id = id });

            //表体数据
            sql = @"
IF OBJECT_ID('tempdb..#Temp')<>0 DROP TABLE #Temp;
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;

DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id

CREATE TABLE #Temp(SType VARCHAR(50), SizeId VARCHAR(50), KeyId VARCHAR(10));
WITH sub AS
(
	SELECT b.style_id
	FROM dbo.u_indepot a
	INNER JOIN u_indepotstyle b ON a.id=b.code
	WHERE a.id=@BillID
)
INSERT INTO #Temp(SType, SizeId, KeyId)
SELECT rptsizegrp_id,d.id AS size_id,'Size' + CAST(ROW_NUMBER() OVER(PARTITION BY rptsizegrp_id ORDER BY d.showorder) AS VARCHAR(10)) AS sizegroup
FROM sub AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN dbo.b_sizegroups AS c ON b.rptsizegrp_id = c.code
INNER JOIN dbo.b_size AS d ON c.size_id = d.id
GROUP BY b.rptsizegrp_id,d.id, d.showorder
ORDER BY b.rptsizegrp_id,d.showorder

UPDATE #Temp SET KeyId = 'Size15' WHERE CAST(REPLACE(KeyId, 'Size', '') AS INT) > 15

IF OBJECT_ID('tempdb..#temp_seat')<>0 DROP TABLE #temp_seat
select d1.style_id,d1.color_id,d2.seatid 
INTO #temp_seat
from u_indepot a
left join u_indepotsub b on a.id = b.code
left join b_clothing d1 on b.clothing_id = d1.id
left join view_depot_clothing_seat c1 on a.depot_id = c1.depot_id and b.clothing_id = c1.clothing_id
left join b_seat d2 on c1.seat_id = d2.id
where a.id = @BillID
group by d1.style_id,d1.color_id,d2.seatid

SELECT d.styleid,d.s_name,d.helpid,
       d.st_sup_stycode AS 供应商款式编号,
       d.st_sup_styprice AS 供应商款式吊牌价,
       d.st_sup_stydis AS 供应商供货折扣,
       d.st_sup_stycard AS 供应商包装卡片,
       e.colorid,e.colorname,d.j_cost,d.j_price,d.x_price,
       b.discount,b.s_price,b.nums,g.KeyId,i.seatid
INTO #Temp1
FROM dbo.u_indepotsub b
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style AS d ON c.style_id=d.id
INNER JOIN dbo.b_color AS e ON c.color_id=e.id
INNER JOIN dbo.b_size AS f ON c.size_id=f.id
INNER JOIN #Temp AS g ON g.SType=d.rptsizegrp_id AND g.SizeId=f.id
LEFT JOIN (
SELECT a.style_id,a.color_id,
STUFF((select ','+seatid from #temp_seat t1 WHERE t1.style_id=a.style_id AND t1.color_id=a.color_id for xml path('')),1,1,'') as seatid
FROM #temp_seat as a 
GROUP BY a.style_id,a.color_id
) i ON i.style_id=d.id and i.color_id=e.id
WHERE ISNULL(b.nums,0)!=0 AND b.code = @BillID;

WITH sub AS
(
    SELECT a.*,b.jcsums,b.jpsums,b.xpsums,b.spsums,b.total
	FROM #Temp1 AS a 
	INNER JOIN
	(
		SELECT styleid,a.colorid,a.colorname,a.discount,a.s_price,SUM(a.nums*a.j_cost) AS jcsums,SUM(a.nums*a.j_price) AS jpsums,SUM(a.nums*a.x_price) AS xpsums,SUM(a.nums*a.s_price) AS spsums, SUM(a.nums) AS total
		FROM #Temp1 a
		GROUP BY a.styleid,a.colorid,a.colorname,a.discount,a.s_price
	) AS b ON a.styleid = b.styleid AND a.colorid = b.colorid
		AND (a.discount = b.discount OR (a.discount IS NULL AND b.discount IS NULL))
		AND (a.s_price = b.s_price OR (a.s_price IS NULL AND b.s_price IS NULL))
)
SELECT ROW_NUMBER() OVER(ORDER BY a.seatid,a.styleid,a.colorid) AS system_xuhao,
       a.styleid AS 款式编号,s_name AS 款式名称,helpid AS 助记码,
       a.供应商款式编号,a.供应商款式吊牌价,a.供应商供货折扣,a.供应商包装卡片,
       a.colorid AS 颜色编号,a.colorname AS 颜色名称,'[' + a.colorid + '] ' + a.colorname AS 颜色,j_cost AS 成本,j_price AS 原价,x_price AS 现价,discount AS 折扣,s_price AS 结算价,a.jcsums AS 成本金额,a.jpsums AS 原价金额,a.xpsums AS 现价金额,a.spsums AS 结算金额,Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14,total-(ISNULL(Size1,0)+ISNULL(Size2,0)+ISNULL(Size3,0)+ISNULL(Size4,0)+ISNULL(Size5,0)+ISNULL(Size6,0)+ISNULL(Size7,0)+ISNULL(Size8,0)+ISNULL(Size9,0)+ISNULL(Size10,0)+ISNULL(Size11,0)+ISNULL(Size12,0)+ISNULL(Size13,0)+ISNULL(Size14,0)) AS Size15,total AS 小计,a.seatid AS 仓位
into {0}
FROM sub a
PIVOT(SUM(nums) FOR KeyId IN (Size1,Size2,Size3,Size4,Size5,Size6,Size7,Size8,Size9,Size10,Size11,Size12,Size13,Size14)) AS A 
ORDER BY a.seatid,a.styleid,a.colorid

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(system_xuhao)";
            // Keys above 15 become Size15, PIVOT fills Size1..Size14, and Size15 is whatever
            // remains of the total. Example: a group of 16 sizes with 2 pieces each gives
            // Size1..Size14 2 each and Size15 32 - 28 = 4. The totals subquery also groups by
            // colorname, but it joins back only on style, colour, discount and s_price.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            // Clears the same cost column names as the other Rises layouts.
            if (!byviewcost)
            {
                db.Update(main_table, new { summoney = 0 }, null);
                db.Update(sub_table, new { 成本金额 = 0, 成本 = 0 }, null);
            }

            // Same price clearing as the other Rises layouts.
            if (!byviewpirce)
            {
                db.Update(main_table, new { sumxsmoney = 0 }, null);
                db.Update(sub_table, new { 现价 = 0, 结算价 = 0, 现价金额 = 0 }, null);
            }
        }

         /// <summary>
        /// 采购入仓打印按款式
        /// </summary>
        public void GetPrintIndepotByStyleTable(DbBase db, string main_table, string sub_table, string id, string company, bool byviewcost, bool byviewpirce)
        {
            //主表数据
            string sql = this.GetPrintIndepotMainSql();
            // The by-style mode builds its header exactly as the size-column modes do.
            db.Execute(string.Format(sql, main_table), new { id = id, company = company });
            // Reuses the shared preparation, so #Temp1 with its remark and seat columns is ready
            // for the grouping below.
            sql = this.GetPrintIndepotSubSql();

            // Groups #Temp1 by style code, name, helpid and remark, so one style with two
            // different remarks prints on two rows, and 仓位 takes MAX of the seat strings. 结算价 and
            // 款式计划成本价 are plain averages over detail lines, while the amounts sum nums times
            // price: lines of 2 at 100 and 8 at 50 give 结算价 75 and 结算金额 600. 序号 numbers rows in
            // grouping order and carries the clustered index, whose name is shared with the other
            // layouts.
            sql += @"
SELECT ROW_NUMBER() OVER(ORDER BY 款式编号,款式名称,助记码,备注) AS 序号,
       款式编号,款式名称,助记码,
       MAX(单位) AS 单位,
       MAX(供应商款式编号) AS 供应商款式编号,
       MAX(供应商款式吊牌价) AS 供应商款式吊牌价,
       MAX(供应商供货折扣) AS 供应商供货折扣,
       MAX(供应商包装卡片) AS 供应商包装卡片,MAX(仓位) AS 仓位,
       SUM(数量) AS 数量,AVG(结算价) AS 结算价,AVG(款式计划成本价) AS 款式计划成本价 ,
       SUM(数量*结算价) AS 结算金额,SUM(数量*款式计划成本价) AS 款式计划成本金额,备注
INTO {0}
FROM #Temp1  
GROUP BY 款式编号,款式名称,助记码,备注
ORDER BY 款式编号,款式名称,助记码,备注

CREATE CLUSTERED INDEX idx_system_xuhao ON {0}(序号)";
            // Only @id is bound, and sub_table must be a name that does not exist yet.
            db.Execute(string.Format(sql, sub_table), new { id = id });

            // In this layout the cost flag clears 款式计划成本价 and 款式计划成本金额, the only cost columns it
            // builds.
            if (!byviewcost)
            {
                db.Update(main_table, new { summoney = 0 }, null);
                db.Update(sub_table, new { 款式计划成本价 = 0, 款式计划成本金额 = 0 }, null);
            }

            // The price flag clears 结算价 and 结算金额 along with the header sumxsmoney.
            if (!byviewpirce)
            {
                db.Update(main_table, new { sumxsmoney = 0 }, null);
                db.Update(sub_table, new { 结算价 = 0, 结算金额 = 0 }, null);
            }
        }
    }

}
