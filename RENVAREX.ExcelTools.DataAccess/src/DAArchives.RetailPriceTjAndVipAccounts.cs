/*
 * Validates Excel imports for retail price adjustment sheets and member points adjustments, then
 * turns the accepted rows into detail records. The raw sheet is read from the staging table named
 * by temp_excel. Each check method copies it into a new table named by invalid_temp, where every
 * row gets states 0 and states_text '可导入', or states -1 and a reason. The Get, Merge and Insert
 * methods later read that same invalid_temp table by name and use only the rows that passed, so a
 * check must run first. The iscover value picks the sheet layout, and the check and read methods
 * must be given the same value.
 */
using System;
using System.Text;
using Cloud.Public;

namespace RENVAREX.ExcelTools.DataAccess {
    public partial class DAArchives {

        /// <summary>
        /// 店铺零售价调整单导入-校验数据合法
        /// </summary>
        public void CheckDepotRetailPriceTjDataValid(DbBase db, string invalid_temp, string temp_excel, string iscover, string code, CloudParamEntity p) {
            StringBuilder strSql = new StringBuilder();
            // When iscover is "1" or "2", the sheet has no store column. Any other value, null
            // included, takes the store-level branch, which reads 店铺编码 and also checks for
            // duplicates and existing details against @code.
            if (iscover == "1" || iscover == "2") {
                //导入款式数据
				if (!p.CheckParameter("filter_sel_style"))
				{
					// Here the sheet has a color code column, and each row is matched to b_color
					// by 颜色编码. If the sheet has a 折扣 column, the discount is read from it and
					// s_price = x_price * discount. Otherwise 结算价 becomes s_price and discount =
					// s_price / x_price, rounded to 6 places, or 0 when the price is 0. A null or
					// 0 现价 falls back to b_style.x_price. For example, 现价 0, style price 200 and
					// 结算价 150 give x_price 200 and discount 0.75.
					strSql.AppendLine(@"
DECLARE @isdiscount VARCHAR(10);
DECLARE @str VARCHAR(500)
IF COL_LENGTH('" + temp_excel + @"','折扣') is not null
BEGIN
    SET @isdiscount='折扣'
    SET @str='(CASE WHEN ISNULL(a.x_price,0)!=0 THEN a.x_price ElSE ISNULL(b.x_price,0) END) AS x_price,a.折扣 AS discount,(CASE WHEN ISNULL(a.x_price,0)!=0 THEN a.x_price ElSE ISNULL(b.x_price,0) END)*a.折扣 AS s_price'
END
ELSE
BEGIN
    SET @isdiscount='结算价'
    SET @str='(CASE WHEN ISNULL(a.x_price,0)!=0 THEN a.x_price ElSE ISNULL(b.x_price,0) END) AS x_price,(CASE WHEN (CASE WHEN ISNULL(a.x_price,0)!=0 THEN a.x_price ElSE ISNULL(b.x_price,0) END)!=0 
            THEN CAST(CAST(a.结算价 AS NUMERIC(18,6))/(CASE WHEN ISNULL(a.x_price,0)!=0 THEN a.x_price ElSE ISNULL(b.x_price,0) END) AS NUMERIC(18,6)) 
            ELSE 0 END) AS discount,a.结算价 AS s_price'
END

DECLARE @sql varchar(8000);

SET @sql='IF OBJECT_ID(''tempdb..#temp'')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT CAST(''0'' AS int) AS states,CAST(''可导入'' AS VARCHAR(20)) AS states_text,款式编码 AS styleid,颜色编码 AS colorid,CAST(现价 AS NUMERIC(18,6)) AS x_price,'+ @isdiscount +'
    FROM " + temp_excel + @" a
) 
SELECT b.states AS style_states,c.states AS color_states,f.states AS stycol_states,b.styleid as isstyleid,c.colorid AS iscolorid,
       b.s_name as style_name,c.colorname as color_name,f.id as isstylecolor,a.states,a.states_text,a.styleid,a.colorid,'+ @str +'
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_color c on a.colorid=c.colorid
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id;

UPDATE #temp SET states=-1,states_text=''款式未启用'' WHERE ISNULL(style_states,''0'')!=''1''
UPDATE #temp SET states=-1,states_text=''颜色未启用'' WHERE ISNULL(color_states,''0'')!=''1''
UPDATE #temp SET states=-1,states_text=''款式颜色未启用'' WHERE ISNULL(stycol_states,''0'')!=''1''

--校验款式编码不能为空
UPDATE #temp SET states=-1,states_text=''款式编码不能为空'' WHERE ISNULL(styleid,'''')='''' OR REPLACE(REPLACE(REPLACE(REPLACE(styleid,CHAR(13),''''),CHAR(10),''''),CHAR(9),''''),'' '','''')='''';
--校验颜色编码不能为空
UPDATE #temp SET states=-1,states_text=''颜色编码不能为空'' WHERE ISNULL(colorid,'''')='''' OR REPLACE(REPLACE(REPLACE(REPLACE(colorid,CHAR(13),''''),CHAR(10),''''),CHAR(9),''''),'' '','''')='''';

--校验款式编码是否存在
UPDATE #temp SET states=-1,states_text=''款式编码不存在'' WHERE ISNULL(isstyleid,'''')=''''
--校验颜色编码是否存在
UPDATE #temp SET states=-1,states_text=''颜色编码不存在'' WHERE ISNULL(iscolorid,'''')=''''
--校验款式颜色是否存在
UPDATE #temp SET states=-1,states_text=''款式颜色不存在'' WHERE ISNULL(isstylecolor,'''')=''''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states'
EXEC(@sql);");
				}
				else
				{
					// With filter_sel_style set, the sheet's color column is ignored. Colors come
					// from b_stylesubc, so one sheet row becomes one row per color of its style: a
					// style with 3 colors yields 3 rows. Colorid here is c.colorid, so the later
					// reads can still join on a.colorid.
					strSql.AppendLine(@"
DECLARE @isdiscount VARCHAR(10);
DECLARE @str VARCHAR(500)
IF COL_LENGTH('" + temp_excel + @"','折扣') is not null
BEGIN
    SET @isdiscount='折扣'
    SET @str='(CASE WHEN ISNULL(a.x_price,0)!=0 THEN a.x_price ElSE ISNULL(b.x_price,0) END) AS x_price,a.折扣 AS discount,(CASE WHEN ISNULL(a.x_price,0)!=0 THEN a.x_price ElSE ISNULL(b.x_price,0) END)*a.折扣 AS s_price'
END
ELSE
BEGIN
    SET @isdiscount='结算价'
    SET @str='(CASE WHEN ISNULL(a.x_price,0)!=0 THEN a.x_price ElSE ISNULL(b.x_price,0) END) AS x_price,(CASE WHEN (CASE WHEN ISNULL(a.x_price,0)!=0 THEN a.x_price ElSE ISNULL(b.x_price,0) END)!=0 
            THEN CAST(CAST(a.结算价 AS NUMERIC(18,6))/(CASE WHEN ISNULL(a.x_price,0)!=0 THEN a.x_price ElSE ISNULL(b.x_price,0) END) AS NUMERIC(18,6)) 
            ELSE 0 END) AS discount,a.结算价 AS s_price'
END

DECLARE @sql varchar(8000);

SET @sql='IF OBJECT_ID(''tempdb..#temp'')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT CAST(''0'' AS int) AS states,CAST(''可导入'' AS VARCHAR(20)) AS states_text,款式编码 AS styleid,CAST(现价 AS NUMERIC(18,6)) AS x_price,'+ @isdiscount +'
    FROM " + temp_excel + @" a
) 
SELECT b.states AS style_states,c.states AS color_states,f.states AS stycol_states,b.styleid as isstyleid,c.colorid AS iscolorid,
       b.s_name as style_name,c.colorname as color_name,f.id as isstylecolor,a.states,a.states_text,a.styleid,c.colorid,'+ @str +'
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_stylesubc f on f.style_id=b.id
LEFT JOIN b_color c on f.color_id=c.id


UPDATE #temp SET states=-1,states_text=''款式未启用'' WHERE ISNULL(style_states,''0'')!=''1''
UPDATE #temp SET states=-1,states_text=''颜色未启用'' WHERE ISNULL(color_states,''0'')!=''1''
UPDATE #temp SET states=-1,states_text=''款式颜色未启用'' WHERE ISNULL(stycol_states,''0'')!=''1''

--校验款式编码不能为空
UPDATE #temp SET states=-1,states_text=''款式编码不能为空'' WHERE ISNULL(styleid,'''')='''' OR REPLACE(REPLACE(REPLACE(REPLACE(styleid,CHAR(13),''''),CHAR(10),''''),CHAR(9),''''),'' '','''')='''';
--校验颜色编码不能为空
--UPDATE #temp SET states=-1,states_text=''颜色编码不能为空'' WHERE ISNULL(colorid,'''')='''' OR REPLACE(REPLACE(REPLACE(REPLACE(colorid,CHAR(13),''''),CHAR(10),''''),CHAR(9),''''),'' '','''')='''';

--校验款式编码是否存在
UPDATE #temp SET states=-1,states_text=''款式编码不存在'' WHERE ISNULL(isstyleid,'''')=''''
--校验颜色编码是否存在
UPDATE #temp SET states=-1,states_text=''颜色编码不存在'' WHERE ISNULL(iscolorid,'''')=''''
--校验款式颜色是否存在
UPDATE #temp SET states=-1,states_text=''款式颜色不存在'' WHERE ISNULL(isstylecolor,'''')=''''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states'
EXEC(@sql);");
				}
            } else {
                // The store branch declares @sql as nvarchar(max) and runs it through
                // sp_executesql, which passes @code into the inner batch. Issub is filled when
                // u_pricechangestytjcolor already has a line for the same code, style, color and
                // store. Every UPDATE below overwrites states_text, so the last failed check wins.
                // For example, a missing style first gets '款式未启用' and ends with '款式编码不存在'.
                strSql.AppendLine(@"
DECLARE @isdiscount VARCHAR(10);
DECLARE @str VARCHAR(500)
IF COL_LENGTH('" + temp_excel + @"','折扣') is not null
BEGIN
    SET @isdiscount='折扣'
    SET @str='(CASE WHEN ISNULL(a.x_price,0)!=0 THEN a.x_price ElSE ISNULL(b.x_price,0) END) AS x_price,a.折扣 AS discount,(CASE WHEN ISNULL(a.x_price,0)!=0 THEN a.x_price ElSE ISNULL(b.x_price,0) END)*a.折扣 AS s_price'
END
ELSE
BEGIN
    SET @isdiscount='结算价'
    SET @str='(CASE WHEN ISNULL(a.x_price,0)!=0 THEN a.x_price ElSE ISNULL(b.x_price,0) END) AS x_price,(CASE WHEN (CASE WHEN ISNULL(a.x_price,0)!=0 THEN a.x_price ElSE ISNULL(b.x_price,0) END)!=0 
            THEN CAST(CAST(a.结算价 AS NUMERIC(18,6))/(CASE WHEN ISNULL(a.x_price,0)!=0 THEN a.x_price ElSE ISNULL(b.x_price,0) END) AS NUMERIC(18,6)) 
            ELSE 0 END) AS discount,a.结算价 AS s_price'
END

DECLARE @sql nvarchar(max);
SET @sql='IF OBJECT_ID(''tempdb..#temp'')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT CAST(''0'' AS int) AS states,CAST(''可导入'' AS VARCHAR(20)) AS states_text,店铺编码 AS depotid,款式编码 AS styleid,颜色编码 AS colorid,CAST(现价 AS NUMERIC(18,6)) AS x_price,'+ @isdiscount +'
    FROM " + temp_excel + @" a
) 
SELECT b.states AS style_states,c.states AS color_states,f.states AS stycol_states,d.states AS depot_states,b.styleid as isstyleid,c.colorid AS iscolorid,
       f.id as isstylecolor,d.depotid as isdepotid,e.id AS issub,b.s_name as style_name,c.colorname as color_name,d.s_name as depot_name,
       a.states,a.states_text,a.depotid,a.styleid,a.colorid,'+ @str +'
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_color c on a.colorid=c.colorid
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_depot d on a.depotid=d.depotid
LEFT JOIN u_pricechangestytjcolor e on e.style_id=b.id and e.color_id=c.id and e.depot_id=d.id and e.code=ISNULL(@code,'''');

WITH sub AS
(
    SELECT depotid,styleid,colorid,COUNT(1) AS nums
    FROM #temp
    GROUP BY depotid,styleid,colorid
)
UPDATE #temp SET states=-1,states_text=''店铺+款式颜色重复''
FROM #temp a
INNER JOIN sub b ON a.depotid=b.depotid and a.styleid=b.styleid and a.colorid=b.colorid
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text=''款式未启用'' WHERE ISNULL(style_states,''0'')!=''1''
UPDATE #temp SET states=-1,states_text=''颜色未启用'' WHERE ISNULL(color_states,''0'')!=''1''
UPDATE #temp SET states=-1,states_text=''款式颜色未启用'' WHERE ISNULL(stycol_states,''0'')!=''1''
UPDATE #temp SET states=-1,states_text=''店铺未启用'' WHERE ISNULL(depot_states,''0'')!=''1''

--校验店铺编码不能为空
UPDATE #temp SET states=-1,states_text=''店铺编码不能为空'' WHERE ISNULL(depotid,'''')='''' OR REPLACE(REPLACE(REPLACE(REPLACE(depotid,CHAR(13),''''),CHAR(10),''''),CHAR(9),''''),'' '','''')='''';
--校验款式编码不能为空
UPDATE #temp SET states=-1,states_text=''款式编码不能为空'' WHERE ISNULL(styleid,'''')='''' OR REPLACE(REPLACE(REPLACE(REPLACE(styleid,CHAR(13),''''),CHAR(10),''''),CHAR(9),''''),'' '','''')='''';
--校验颜色编码不能为空
UPDATE #temp SET states=-1,states_text=''颜色编码不能为空'' WHERE ISNULL(colorid,'''')='''' OR REPLACE(REPLACE(REPLACE(REPLACE(colorid,CHAR(13),''''),CHAR(10),''''),CHAR(9),''''),'' '','''')='''';

--校验店铺编码是否存在
UPDATE #temp SET states=-1,states_text=''店铺编码不存在'' WHERE ISNULL(isdepotid,'''')=''''
--校验款式编码是否存在
UPDATE #temp SET states=-1,states_text=''款式编码不存在'' WHERE ISNULL(isstyleid,'''')=''''
--校验颜色编码是否存在
UPDATE #temp SET states=-1,states_text=''颜色编码不存在'' WHERE ISNULL(iscolorid,'''')=''''
--校验款式颜色是否存在
UPDATE #temp SET states=-1,states_text=''款式颜色不存在'' WHERE ISNULL(isstylecolor,'''')=''''
--校验明细是否存在
UPDATE #temp SET states=-1,states_text=''调价明细已存在'' WHERE ISNULL(issub,'''')!=''''

--校验值是否正确
--UPDATE #temp SET states=-1,states_text=''数据值错误'' WHERE CAST(x_price AS NUMERIC(18,2)) * CAST(discount AS NUMERIC(18,2)) != CAST(s_price AS NUMERIC(18,2))

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states'
EXEC sp_executesql @sql, N'@code NVARCHAR(MAX)', @code=@code;");
            }
            // SELECT INTO creates the invalid_temp table, so its name must not refer to an
            // existing table. The bound code is only used by the store branch's batch.
            db.Execute(strSql.ToString(), new { code });
        }


		/// <summary>
		/// Removes the detail lines of one document for one store only. Lines of the same document
		/// for other stores stay.
		/// </summary>
		public void DeleteDepotRetailPriceTj(DbBase db, string id, string depot_id)
		{
			StringBuilder strSql = new StringBuilder();
			strSql.AppendLine(@"DELETE a FROM u_pricechangestytjcolor a WHERE a.code = @id and depot_id = @depot_id");
			db.Execute(strSql.ToString(), new { id, depot_id });
		}
        /// <summary>
        /// Removes every detail line of the document, across all stores.
        /// </summary>
        public void DeleteRetailPriceTj(DbBase db, string id) {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine(@"DELETE a FROM u_pricechangestytjcolor a WHERE a.code=@id");
            db.Execute(strSql.ToString(), new { id });
        }
        /// <summary>
        /// Returns only the rows that passed validation, with style and color ids resolved through
        /// inner joins, so a row whose code has no match is dropped. In the store branch, rows of
        /// any store already linked to the document in u_pricechangestytjdpt are also left out.
        /// </summary>
        public DbArray GetDepotRetailPriceTj(DbBase db, string invalid_temp, string iscover, string id, string depot_id) {
            StringBuilder strSql = new StringBuilder();
            if (iscover == "1" || iscover == "2") {
                strSql.AppendLine(@"
SELECT a.*,b.id AS style_id,c.id AS color_id,b.x_price,a.discount,b.j_price
FROM " + invalid_temp + @" a
INNER JOIN b_style b ON a.styleid = b.styleid
INNER JOIN b_color c ON a.colorid = c.colorid
WHERE a.states != -1");
            } else {
                strSql.AppendLine(@"
SELECT a.*,b.id AS style_id,c.id AS color_id,d.id as depot_id,a.x_price,a.discount,b.j_price
FROM " + invalid_temp + @" a
INNER JOIN b_style b ON a.styleid=b.styleid
INNER JOIN b_color c ON a.colorid=c.colorid
INNER JOIN b_depot d on a.depotid=d.depotid
WHERE a.states!=-1 AND NOT EXISTS(SELECT 1 FROM u_pricechangestytjdpt e WHERE e.depot_id=d.id and e.code=@id)");
            }
            // id and depot_id are bound; only the store branch's query references id.
            return db.Query(strSql.ToString(), new { id, depot_id });
        }
        /// <summary>
        /// Writes one detail row into u_pricechangestytjcolor from the columns of data.
        /// </summary>
        public void AddDepotRetailPriceTj(DbBase db, Object data) {
            db.Insert("u_pricechangestytjcolor", data);
        }
        /// <summary>
        /// The MERGE only inserts lines for the given document and store whose style and color are
        /// not there yet. There is no WHEN MATCHED clause, so existing lines keep their prices.
        /// Each new line takes its id from dbo.func_id(), and j_price comes from the current
        /// b_style row.
        /// </summary>
        public void MergeDepotRetailPriceTj(DbBase db, string invalid_temp, string id, string depot_id) {
            db.Execute(@"
MERGE INTO dbo.u_pricechangestytjcolor AS aa 
USING
(
    SELECT b.id AS style_id,c.id AS color_id,b.j_price,a.x_price,a.discount,a.s_price
    FROM " + invalid_temp + @" a
    INNER JOIN b_style b ON a.styleid = b.styleid
    INNER JOIN b_color c ON a.colorid = c.colorid
    WHERE a.states != -1
) AS bb ON aa.code = @id AND aa.depot_id = @depot_id AND aa.style_id = bb.style_id AND aa.color_id = bb.color_id
WHEN NOT MATCHED THEN INSERT(id, code, depot_id, style_id, color_id, j_price, x_price, discount, s_price)
VALUES(dbo.func_id(), @id, @depot_id, bb.style_id, bb.color_id, bb.j_price, bb.x_price, bb.discount, bb.s_price);", new { id, depot_id });
        }
        /// <summary>
        /// For iscover "1" or "2", the stores already linked to the document are returned, with
        /// GROUP BY giving each once. Otherwise the result is the distinct valid stores from the
        /// import that are not linked yet, so running it again yields no store twice.
        /// </summary>
        public DbArray GetRetailPriceTj_Depot(DbBase db, string invalid_temp, string id, string iscover) {
            StringBuilder strSql = new StringBuilder();
            if (iscover == "1" || iscover == "2") {
                strSql.AppendLine(@"
SELECT a.depot_id
FROM u_pricechangestytjdpt a
WHERE a.code = @id
GROUP BY a.depot_id");
            } else {
                strSql.AppendLine(@"
SELECT DISTINCT b.id as depot_id
FROM " + invalid_temp + @" a
INNER JOIN b_depot b on a.depotid=b.depotid
WHERE a.states!=-1 AND NOT EXISTS(SELECT 1 FROM u_pricechangestytjdpt c WHERE c.depot_id=b.id and c.code=@id)");
            }
            return db.Query(strSql.ToString(), new { id });
        }
        /// <summary>
        /// Writes one store row into u_pricechangestytjdpt from the columns of data.
        /// </summary>
        public void AddRetailPriceTj_Depot(DbBase db, Object data) {
            db.Insert("u_pricechangestytjdpt", data);
        }
        /// <summary>
        /// Each passed row's colorid may hold a comma list. It is wrapped as XML and split with
        /// nodes('/v'), so 'A01,B02' becomes &lt;v&gt;A01&lt;/v&gt;&lt;v&gt;B02&lt;/v&gt; and then
        /// two rows, and DISTINCT drops repeated style and color pairs. A style color record is
        /// inserted only when the style exists and the color exists with states 1. Its stylecolor
        /// is styleid followed by colorid.
        /// </summary>
        public void InsertColor(DbBase db, string invalid_temp, string userName) {
            db.Execute(@"IF OBJECT_ID('tempdb..#temp_color')<>0 DROP TABLE #temp_color;
WITH sub AS
(
SELECT DISTINCT[styleid], b.[colorid]
FROM(SELECT[styleid],[colorid] = CAST('<v>' + REPLACE([colorid], ',', '</v><v>') + '</v>' AS xml)
FROM " + invalid_temp + @"
WHERE states='0'
) a
OUTER APPLY(SELECT[colorid] = T.C.value('.', 'varchar(50)') FROM a.[colorid].nodes('/v') AS T(C)) b
)
SELECT a.styleid,a.colorid
INTO #temp_color
FROM sub a;

----添加颜色档案
--INSERT INTO dbo.b_color(id, states, colorid, colorname, showorder, comment, cr_date, cr_name)
--SELECT dbo.func_newid(),1, a.colorid,a.colorname,(SELECT MAX(showorder) FROM b_color)+idx,'excel批量添加', GETDATE() AS cr_date, @userName AS cr_name FROM (
--     SELECT a.colorid,a.colorid AS colorname,ROW_NUMBER() OVER(ORDER BY colorid) idx
--     FROM #temp_color a
--     WHERE NOT EXISTS(SELECT * FROM dbo.b_color b WHERE a.colorid = b.colorid)
--     GROUP BY a.colorid
--) a

--添加款式颜色档案
INSERT INTO b_stylesubc(id, states, style_id, color_id, stylecolor, cr_date, cr_name)
SELECT dbo.func_newid(), 1, b.id AS style_id, c.id AS color_id, b.styleid + a.colorid, GETDATE() AS cr_date, @userName AS cr_name
FROM #temp_color a
INNER JOIN dbo.b_style b ON a.styleid = b.styleid
INNER JOIN dbo.b_color c ON a.colorid = c.colorid
where c.states=1", new { userName });
        }

        /// <summary>
        /// Works like InsertColor but on the comma-separated sizeid column. It adds b_stylesubs
        /// rows only for styles that exist and sizes with states 1.
        /// </summary>
        public void InsertSize(DbBase db, string invalid_temp, string userName) {
            db.Execute(@"IF OBJECT_ID('tempdb..#temp_size')<>0 DROP TABLE #temp_size;
WITH sub AS
(
SELECT DISTINCT[styleid], b.[sizeid]
FROM(SELECT[styleid],[sizeid] = CAST('<v>' + REPLACE([sizeid], ',', '</v><v>') + '</v>' AS xml)
FROM " + invalid_temp + @"
WHERE states='0'
) a
OUTER APPLY(SELECT[sizeid] = T.C.value('.', 'varchar(50)') FROM a.[sizeid].nodes('/v') AS T(C)) b
)
SELECT a.styleid,a.sizeid
INTO #temp_size
FROM sub a;

----添加尺码档案
--INSERT INTO dbo.b_size(id, states, sizeid,sizename, showorder, comment,cr_date ,cr_name)
--SELECT dbo.func_newid(),1, a.sizeid,a.sizename,(SELECT max(showorder) FROM b_size)+idx,'excel批量添加', GETDATE() AS cr_date, @userName AS cr_name FROM (
-- SELECT a.sizeid,a.sizeid AS sizename,ROW_NUMBER() OVER(ORDER BY sizeid) idx
-- FROM #temp_size a
-- WHERE NOT EXISTS(SELECT * FROM dbo.b_size b WHERE a.sizeid = b.sizeid)
-- GROUP BY a.sizeid
--) a

--添加款式尺码档案
INSERT INTO b_stylesubs(id, states, style_id, size_id, cr_date, cr_name)
SELECT dbo.func_newid(), 1, b.id AS style_id, c.id AS size_id, GETDATE() AS cr_date, @userName AS cr_name
FROM #temp_size a
INNER JOIN dbo.b_style b ON a.styleid = b.styleid
INNER JOIN dbo.b_size c ON a.sizeid = c.sizeid
where c.states=1", new { userName });
        }

        /// <summary>
        /// 检查积分调整单excel数据是否检验（跳转积分-调整excel）
        /// </summary>
        public void CheckVipCentrumTzDataValid(DbBase db, string invalid_temp, string temp_excel, string code)
        {
            // Runs as plain SQL, not dynamic SQL, so @code binds directly. The sheet supplies 会员卡号
            // and 调整积分. Issub is set when vip_jfchangesub already holds the member under this
            // code. The duplicate check runs first and marks every copy of a repeated card number.
            // Later checks overwrite that text, so for example an unknown card ends with
            // '会员卡号不存在'.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(20)) AS states_text,
会员卡号 AS vipcode,调整积分 AS centrum
FROM " + temp_excel + @" a
) 
SELECT b.vipcode AS isvipcode,c.id AS issub,b.id as vipuser_id,a.*
INTO #temp
FROM sub a
LEFT JOIN dbo.vip_user b ON a.vipcode=b.vipcode
LEFT JOIN dbo.vip_jfchangesub c ON c.vipuser_id=b.id AND c.code=@code;

WITH sub AS
(
    SELECT vipcode,COUNT(1) AS nums 
    FROM #temp
    GROUP BY vipcode
)
UPDATE #temp SET states=-1,states_text='会员卡号重复'
FROM #temp a
INNER JOIN sub b ON a.vipcode=b.vipcode
WHERE b.nums>=2;

--校验会员卡号不能为空
UPDATE #temp SET states=-1,states_text='会员卡号不能为空'
FROM #temp a
WHERE ISNULL(a.vipcode,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(a.vipcode,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';

--校验会员卡号不存在是否存在
UPDATE #temp SET states=-1,states_text='会员卡号不存在' WHERE ISNULL(vipuser_id,'')=''

--校验明细是否存在
UPDATE #temp SET states=-1,states_text='积分调整明细已存在' WHERE ISNULL(issub,'')!=''

SELECT * 
INTO "+ invalid_temp + @"
FROM #temp
order by states");
            // Code is bound as @code for the existing-detail lookup. SELECT INTO creates the
            // invalid_temp table, so it must not already exist.
            db.Execute(strSql.ToString(), new { code });
        }


        /// <summary>
        /// 新增积分调整明细表（跳转积分-调整excel）
        /// </summary>
        public void AddCentumArchives(DbBase db, Object data)
        {
            // Writes one points adjustment detail row into dbo.vip_jfchangesub from the columns of
            // data.
            db.Insert("dbo.vip_jfchangesub", data);
        }

        /// <summary>
        /// Writes one balance detail row into dbo.vip_balancesub from the columns of data.
        /// </summary>
        public void AddBalanceArchives(DbBase db, Object data)
        {
            db.Insert("dbo.vip_balancesub", data);
        }
	}
}
