/*
 * Validates spreadsheet rows already staged in a SQL table, stores a per-row verdict in a result
 * table, reads the accepted rows back with internal ids, and inserts them as price detail rows.
 * The check methods take three table names and a code. They build one T-SQL batch that copies the
 * staged rows into #temp, marks rejected rows with states -1 and a reason, and copies everything
 * into the table named by invalid_temp. The matching Get method then reads that same invalid_temp
 * table, so a check must run before its Get. Add inserts one object into the detail table.
 */
using System.Text;
using Cloud.Public;

using System;
namespace RENVAREX.ExcelTools.DataAccess
{
    /// <summary>
    /// 档案导入导出模块--数据访问层
    /// </summary>
    public partial class DAArchives
    {
        #region S006003档案--进销存期初
        #region 档案款式颜色子类导入导出
        /// <summary>
        /// 获取款式颜色子类数据
        /// </summary>
        public DbArray GetSeatStyleColorSubArchives(DbBase db, string temp1,string temp2)
        {
            // temp2 is the row source and temp1 only filters it by depot, style and colour. Rows
            // survive only where b_seatstylec and b_seat both match. A c.id that is NULL or '0' is
            // replaced by a fresh dbo.func_newid() value. Each distinct row also gets its own new
            // id from the outer select.
            string sql = string.Format(@"
SELECT dbo.func_newid() AS id ,* FROM 
(
    SELECT DISTINCT CASE ISNULL(c.id,'0') WHEN '0' THEN dbo.func_newid() ELSE c.id END AS code,d.id AS seat_id,a.seatnums,c.style_id
    FROM (
        SELECT a.depot_id,a.style_id,a.color_id,a.id AS code,seatid,seatnums
        FROM {0} AS a
        INNER JOIN {1} AS b ON a.depot_id = b.depot_id AND a.style_id = b.style_id AND a.color_id = b.color_id
    ) a
    INNER JOIN b_seatstylec AS c ON a.depot_id = c.depot_id AND a.style_id = c.style_id AND a.color_id = c.color_id
    INNER JOIN dbo.b_seat AS d ON d.depot_id = a.depot_id AND d.seatid=a.seatid
) a
", temp2, temp1);
            // The query runs with no parameters; all values come from the tables named in the
            // text.
            return db.Query(sql);
        }
        #endregion

        #region 仓库零售定价导入/导出
        /// <summary>
        /// Reads the staged sheet named by temp_excel, where each row is keyed by 款式编码 and 颜色编码.
        /// Writes every row, valid or not, into the table named by invalid_temp. Valid rows keep
        /// states 0. Rejected rows get states -1 and a reason text.
        /// </summary>
        public void CheckDepotRetailPriceFixDataValid(DbBase db, string invalid_temp, string temp_excel, string code)
        {
            StringBuilder sb = new StringBuilder();
            // If the staged table has a 折扣 column, discount is read and s_price is price times
            // discount, so 100 at 0.8 gives 80. Otherwise discount is 结算价 divided by price, so 150
            // over 200 gives 0.75, and it becomes 0 when the price is 0. The price is 现价, and when
            // that is NULL or 0 the b_style x_price is used instead. Each reject UPDATE overwrites
            // states_text, so the last failing rule wins. A blank style code passes 未启用, then
            // 不能为空, and ends as 款式编码不存在. The code value has each quote quadrupled because it sits
            // inside two nested string literals.
            sb.AppendLine(string.Format(@"
DECLARE @isdiscount VARCHAR(10);
DECLARE @str VARCHAR(500)
IF COL_LENGTH('{1}','折扣') is not null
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
    FROM {1} a
) 
SELECT b.states AS style_states,b.styleid as isstyleid,
       c.colorid AS iscolorid,f.id as isstylecolor,c.states AS color_states,f.states AS stycol_states,
       d.id as issub,
       b.s_name as style_name,c.colorname as color_name,
       a.states,a.states_text,a.styleid,a.colorid,'+ @str +'
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_color c on a.colorid=c.colorid
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN u_retailpricefollowsub d on d.style_id=b.id and d.color_id=c.id and d.code=''{0}'';

WITH sub AS
(
    SELECT styleid,colorid,COUNT(1) AS nums
    FROM #temp
    GROUP BY styleid,colorid
)
UPDATE #temp SET states=-1,states_text=''款式颜色重复''
FROM #temp a
INNER JOIN sub b ON a.styleid=b.styleid and a.colorid=b.colorid
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text=''款式未启用'' WHERE ISNULL(style_states,''0'')!=''1''
UPDATE #temp SET states=-1,states_text=''颜色未启用'' WHERE ISNULL(color_states,''0'')!=''1''
UPDATE #temp SET states=-1,states_text=''款式颜色未启用'' WHERE ISNULL(stycol_states,''0'')!=''1''

--校验款式编码不能为空
UPDATE #temp SET states=-1,states_text=''款式编码不能为空'' WHERE ISNULL(styleid,'''')='''' OR REPLACE(REPLACE(REPLACE(REPLACE(styleid,CHAR(13),''''),CHAR(10),''''),CHAR(9),''''),'' '','''')='''';
--校验颜色编号不能为空
UPDATE #temp SET states=-1,states_text=''颜色编号不能为空'' WHERE ISNULL(colorid,'''')='''' OR REPLACE(REPLACE(REPLACE(REPLACE(colorid,CHAR(13),''''),CHAR(10),''''),CHAR(9),''''),'' '','''')='''';
--校验仓库编号是否存在
UPDATE #temp SET states=-1,states_text=''款式编码不存在'' WHERE ISNULL(isstyleid,'''')='''' 
--校验款式编号是否存在
UPDATE #temp SET states=-1,states_text=''颜色编号不存在'' WHERE ISNULL(iscolorid,'''')=''''
--校验款式颜色是否存在
UPDATE #temp SET states=-1,states_text=''款式颜色不存在'' WHERE ISNULL(isstylecolor,'''')=''''
--校验明细是否存在
UPDATE #temp SET states=-1,states_text=''定价明细已存在'' WHERE ISNULL(issub,'''')!=''''

--校验值是否正确
--UPDATE #temp SET states=-1,states_text=''数据值错误'' WHERE CAST(x_price AS NUMERIC(18,2)) * CAST(discount AS NUMERIC(18,2)) != CAST(s_price AS NUMERIC(18,2))

SELECT * 
INTO {2}
FROM #temp
order by states'
EXEC(@sql);",(code ?? string.Empty).Replace("'", "''''"),temp_excel,invalid_temp));

            // The whole batch, including the inner EXEC of @sql, runs as one call. It creates or
            // fills the invalid_temp table and returns nothing.
            db.Execute(sb.ToString());
        }

        /// <summary>
        /// Works like the per-colour check, but the sheet only has 款式编码. Each style is joined to
        /// every b_stylesubc row of that style, so one sheet row fans out into one #temp row per
        /// colour.
        /// </summary>
        public void CheckDepotRetailPriceFixByStyleDataValid(DbBase db, string invalid_temp, string temp_excel, string code)
        {
            StringBuilder sb = new StringBuilder();
            // Colour and colour-state come from b_color through c.color_id. A style with no colour
            // rows keeps a NULL colour and finally reads 款式颜色不存在. The duplicate check on styleid
            // plus colorid flags a style that appears twice in the sheet, because every colour row
            // then appears twice too. Rows with a NULL key never match the equality join, so they
            // are not flagged as duplicates.
            sb.AppendLine(string.Format(@"
DECLARE @isdiscount VARCHAR(10);
DECLARE @str VARCHAR(500)
IF COL_LENGTH('{1}','折扣') is not null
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
    FROM {1} AS a
) 
SELECT b.states AS style_states,c.states AS stycol_states,e.states AS color_states,
       b.styleid AS isstyleid,c.id AS isstylecolor,b.s_name AS style_name,
       e.colorid,e.colorid AS iscolorid,e.colorname AS color_name,
       d.id AS issub,
       a.states,a.states_text,a.styleid,'+ @str +'
INTO #temp
FROM sub AS a
LEFT JOIN b_style AS b ON a.styleid = b.styleid
LEFT JOIN b_stylesubc AS c ON b.id = c.style_id
LEFT JOIN u_retailpricefollowsub AS d on d.style_id = b.id AND d.color_id = c.color_id AND d.code = ''{0}''
LEFT JOIN dbo.b_color AS e ON e.id = c.color_id;

WITH sub AS
(
    SELECT styleid,colorid,COUNT(1) AS nums
    FROM #temp
    GROUP BY styleid,colorid
)
UPDATE #temp SET states=-1,states_text=''款式颜色重复''
FROM #temp a
INNER JOIN sub b ON a.styleid = b.styleid AND a.colorid = b.colorid
WHERE b.nums >= 2;

UPDATE #temp SET states=-1,states_text=''款式未启用'' WHERE ISNULL(style_states,''0'')!=''1''
UPDATE #temp SET states=-1,states_text=''颜色未启用'' WHERE ISNULL(color_states,''0'')!=''1''
UPDATE #temp SET states=-1,states_text=''款式颜色未启用'' WHERE ISNULL(stycol_states,''0'')!=''1''

--校验款式编码不能为空
UPDATE #temp SET states=-1,states_text=''款式编码不能为空'' WHERE ISNULL(styleid,'''')='''' OR REPLACE(REPLACE(REPLACE(REPLACE(styleid,CHAR(13),''''),CHAR(10),''''),CHAR(9),''''),'' '','''')='''';
--校验颜色编号不能为空
UPDATE #temp SET states=-1,states_text=''颜色编号不能为空'' WHERE ISNULL(colorid,'''')='''' OR REPLACE(REPLACE(REPLACE(REPLACE(colorid,CHAR(13),''''),CHAR(10),''''),CHAR(9),''''),'' '','''')='''';
--校验仓库编号是否存在
UPDATE #temp SET states=-1,states_text=''款式编码不存在'' WHERE ISNULL(isstyleid,'''')='''' 
--校验款式编号是否存在
UPDATE #temp SET states=-1,states_text=''颜色编号不存在'' WHERE ISNULL(iscolorid,'''')=''''
--校验款式颜色是否存在
UPDATE #temp SET states=-1,states_text=''款式颜色不存在'' WHERE ISNULL(isstylecolor,'''')=''''
--校验明细是否存在
UPDATE #temp SET states=-1,states_text=''定价明细已存在'' WHERE ISNULL(issub,'''')!=''''

--校验值是否正确
--UPDATE #temp SET states=-1,states_text=''数据值错误'' WHERE CAST(x_price AS NUMERIC(18,2)) * CAST(discount AS NUMERIC(18,2)) != CAST(s_price AS NUMERIC(18,2))

SELECT * 
INTO {2}
FROM #temp
order by states'
EXEC(@sql);", (code ?? string.Empty).Replace("'", "''''"), temp_excel, invalid_temp));

            db.Execute(sb.ToString());
        }

        /// <summary>
        /// Returns only the rows that no rule rejected. The join adds the b_style and b_color ids
        /// and b_style.j_price. Inner joins drop any row whose codes no longer match.
        /// </summary>
        public DbArray GetDepotRetailPriceFix(DbBase db, string invalid_temp)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format(@"SELECT a.*,b.id AS style_id,c.id AS color_id,a.x_price,a.discount,b.j_price
FROM {0} a
INNER JOIN b_style b ON a.styleid=b.styleid
INNER JOIN b_color c on a.colorid=c.colorid 
WHERE a.states!=-1", invalid_temp));
            // An empty anonymous object is passed because the text has no parameters.
            return db.Query(sb.ToString(), new { });
        }

        /// <summary>
        /// data is handed to db.Insert as is, so its members must match the columns of
        /// u_retailpricefollowsub, which include style_id, color_id and code.
        /// </summary>
        public void AddDepotRetailPriceFix(DbBase db, object data)
        {
            db.Insert("dbo.u_retailpricefollowsub", data);
        }
        #endregion

        #region 仓库销售定价定导入导出
        /// <summary>
        /// 关联款式导入plas 判断
        /// </summary>
        public void CheckDepotSellPriceFixDataValid(DbBase db, string invalid_temp, string temp_excel,string code)
        {
            // Same discount and price handling as the retail checks, but keyed by style alone. The
            // existing-detail test looks in u_sellpricefollowsub for the given code.
            StringBuilder sb = new StringBuilder();
            // Rule order here is duplicate, not enabled, blank, not existing, then existing
            // detail. Because later updates overwrite earlier ones, a duplicated style that
            // already has a detail row reads 定价明细已存在.
            sb.AppendLine(string.Format(@"
DECLARE @isdiscount VARCHAR(10);
DECLARE @str VARCHAR(500)
IF COL_LENGTH('{1}','折扣') is not null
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
   FROM {1} AS a
)
SELECT b.states AS style_states,b.styleid as isstyleid,c.id AS issub,b.s_name as style_name,
       a.states,a.states_text,a.styleid,'+ @str +'
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN u_sellpricefollowsub c on c.style_id=b.id and c.code=''{0}'';

WITH sub AS
(
    SELECT styleid,COUNT(1) AS nums
    FROM #temp
    GROUP BY styleid
)
UPDATE #temp SET states=-1,states_text=''款式重复''
FROM #temp a
INNER JOIN sub b ON a.styleid=b.styleid
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text=''款式未启用'' WHERE ISNULL(style_states,''0'')!=''1''

--校验款式编码不能为空
UPDATE #temp SET states=-1,states_text=''款式编码不能为空'' WHERE ISNULL(styleid,'''')='''' OR REPLACE(REPLACE(REPLACE(REPLACE(styleid,CHAR(13),''''),CHAR(10),''''),CHAR(9),''''),'' '','''')='''';
--校验仓库编号是否存在
UPDATE #temp SET states=-1,states_text=''款式编码不存在'' WHERE ISNULL(isstyleid,'''')=''''
--校验明细是否存在
UPDATE #temp SET states=-1,states_text=''定价明细已存在'' WHERE ISNULL(issub,'''')!=''''

--校验值是否正确
--UPDATE #temp SET states=-1,states_text=''数据值错误'' WHERE CAST(x_price AS NUMERIC(18,2)) * CAST(discount AS NUMERIC(18,2)) != CAST(s_price AS NUMERIC(18,2))

SELECT * 
INTO {2}
FROM #temp
order by states'
EXEC(@sql);", (code ?? string.Empty).Replace("'", "''''"),temp_excel, invalid_temp));

            // Fills the invalid_temp table for GetDepotSellPriceFix to read.
            db.Execute(sb.ToString());
        }

        /// <summary>
        /// Reads accepted rows from the table that CheckDepotSellPriceFixDataValid filled. It adds
        /// only the b_style id and j_price, since this import has no colour.
        /// </summary>
        public DbArray GetDepotSellPriceFix(DbBase db, string invalid_temp)
        {
            StringBuilder sb = new StringBuilder();
            // Rows with states -1 are excluded here rather than deleted, so the table keeps every
            // rejected row and its reason.
            sb.AppendLine(string.Format(@"SELECT a.*,b.id AS style_id,a.x_price,a.discount,b.j_price
FROM {0} a
INNER JOIN b_style b ON a.styleid=b.styleid
WHERE a.states!=-1",invalid_temp));
            return db.Query(sb.ToString(), new { });
        }

        /// <summary>
        /// data must carry the columns of u_sellpricefollowsub that match its keys, such as
        /// style_id and code.
        /// </summary>
        public void AddDepotSellPriceFix(DbBase db, object data)
        {
            db.Insert("u_sellpricefollowsub", data);
        }
        #endregion

        #region 仓库调价/特价定导入导出
        #region Plas导入

        /// <summary>
        /// (款式/店铺维度)避开关联款式导入plas 判断
        /// </summary>
        public void CheckDepotSellPriceTjDataValid(DbBase db, string invalid_temp, string temp_excel, string iscover, string code)
        {
            // iscover selects the shape of the sheet. The value "1" or "2" means style-only rows.
            // Any other value, including null, means rows keyed by shop (店铺编码) and style.
            StringBuilder sb = new StringBuilder();
            // The style-only branch does not test u_pricechangestytjsub for existing rows. Its
            // duplicate rule runs last, so a repeated style always ends as 款式重复 whatever else
            // failed.
            if (iscover == "1" || iscover == "2")
            {
                sb.AppendLine(string.Format(@"
DECLARE @isdiscount VARCHAR(10);
DECLARE @str VARCHAR(500)
IF COL_LENGTH('{1}','折扣') is not null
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
    FROM {1} a
) 
SELECT b.states AS style_states,b.styleid as isstyleid,b.s_name AS style_name,a.states,a.states_text,a.styleid,'+ @str +'
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid;

--校验款式不启用
UPDATE #temp SET states=-1,states_text=''款式未启用'' WHERE ISNULL(style_states,''0'')!=''1''
--校验款式编码不能为空
UPDATE #temp SET states=-1,states_text=''款式编码不能为空'' WHERE ISNULL(styleid,'''')='''' OR REPLACE(REPLACE(REPLACE(REPLACE(styleid,CHAR(13),''''),CHAR(10),''''),CHAR(9),''''),'' '','''')='''';
--校验款式编码是否存在
UPDATE #temp SET states=-1,states_text=''款式编码不存在'' WHERE ISNULL(isstyleid,'''')='''';

WITH sub AS
(
    SELECT styleid,COUNT(1) AS nums
    FROM #temp
    GROUP BY styleid
)
UPDATE #temp SET states=-1,states_text=''款式重复''
FROM #temp a
INNER JOIN sub b ON a.styleid = b.styleid
WHERE b.nums>=2;

SELECT * 
INTO {2}
FROM #temp
ORDER BY states'
EXEC(@sql);", (code ?? string.Empty).Replace("'", "''''"), temp_excel, invalid_temp));
            }
            else
            {
                // The shop branch also checks that the shop exists and is enabled, flags repeated
                // shop-plus-style pairs, and rejects pairs that already have a detail row under
                // this code. The final reasons follow update order, so a blank shop code ends as
                // 店铺编号不存在.
                sb.AppendLine(string.Format(@"
DECLARE @isdiscount VARCHAR(10);
DECLARE @str VARCHAR(500)
IF COL_LENGTH('{1}','折扣') is not null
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
   SELECT CAST(''0'' AS int) AS states,CAST(''可导入'' AS VARCHAR(20)) AS states_text,店铺编码 AS depotid,款式编码 AS styleid,CAST(现价 AS NUMERIC(18,6)) AS x_price,'+ @isdiscount +'
   FROM {1} a
) 
SELECT b.states AS style_states,c.states AS depot_states,b.styleid as isstyleid,c.depotid as isdepotid,d.id AS issub,
       b.s_name as style_name,c.s_name as depot_name,a.states,a.states_text,a.styleid,a.depotid,'+ @str +'
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_depot c on a.depotid=c.depotid
LEFT JOIN u_pricechangestytjsub d on d.style_id = b.id and d.depot_id = c.id and d.code = ''{0}'';

WITH sub AS
(
    SELECT depotid,styleid,COUNT(1) AS nums
    FROM #temp
    GROUP BY depotid,styleid
)
UPDATE #temp SET states=-1,states_text=''店铺+款式重复''
FROM #temp a
INNER JOIN sub b ON a.depotid = b.depotid AND a.styleid = b.styleid
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text=''款式未启用'' WHERE ISNULL(style_states,''0'')!=''1''
UPDATE #temp SET states=-1,states_text=''店铺未启用'' WHERE ISNULL(depot_states,''0'')!=''1''

--校验款式编码不能为空
UPDATE #temp SET states=-1,states_text=''店铺编号不能为空'' WHERE ISNULL(depotid,'''')='''' OR REPLACE(REPLACE(REPLACE(REPLACE(depotid,CHAR(13),''''),CHAR(10),''''),CHAR(9),''''),'' '','''')='''';
--校验款式编码不能为空
UPDATE #temp SET states=-1,states_text=''款式编码不能为空'' WHERE ISNULL(styleid,'''')='''' OR REPLACE(REPLACE(REPLACE(REPLACE(styleid,CHAR(13),''''),CHAR(10),''''),CHAR(9),''''),'' '','''')='''';

--校验仓库编号是否存在
UPDATE #temp SET states=-1,states_text=''店铺编号不存在'' WHERE ISNULL(isdepotid,'''')=''''
--校验仓库编号是否存在
UPDATE #temp SET states=-1,states_text=''款式编码不存在'' WHERE ISNULL(isstyleid,'''')=''''
--校验明细是否存在
UPDATE #temp SET states=-1,states_text=''调价明细已存在'' WHERE ISNULL(issub,'''')!=''''

SELECT * 
INTO {2}
FROM #temp
ORDER BY states'
EXEC(@sql);", (code ?? string.Empty).Replace("'", "''''"), temp_excel, invalid_temp));
            }

            // The batch is sent with an anonymous parameter object, while the code value itself is
            // written into the SQL text.
            db.Execute(sb.ToString(), new
            {
                code = code
            });
        }

        /// <summary>
        /// iscover must match the value given to CheckDepotSellPriceTjDataValid, because only the
        /// shop branch of the check writes a depotid column that the final branch here joins on.
        /// </summary>
        public DbArray GetDepotSellPriceTj(DbBase db, string invalid_temp, string iscover, string id, string depot_id)
        {
            StringBuilder sb = new StringBuilder();
            // "1" first deletes the existing u_pricechangestytjsub rows for this id and depot_id,
            // then returns the accepted rows, so newly inserted rows replace that shop's rows.
            if (iscover == "1")
            {
                sb.AppendLine(string.Format(@"
DELETE a FROM u_pricechangestytjsub a WHERE a.code=@id and depot_id=@depot_id

SELECT a.*,b.id AS style_id,a.x_price,a.discount,b.j_price
FROM {0} a
INNER JOIN b_style b ON a.styleid=b.styleid
WHERE a.states!=-1", invalid_temp));

            }
            else if(iscover == "2")
            {
                // "2" deletes every detail row under the id for all depots, then returns the
                // accepted style rows.
                sb.AppendLine(string.Format(@"
DELETE a FROM u_pricechangestytjsub a WHERE a.code=@id

SELECT a.*,b.id AS style_id,a.x_price,a.discount,b.j_price
FROM {0} a
INNER JOIN b_style b ON a.styleid=b.styleid
WHERE a.states!=-1", invalid_temp));
            }
            else
            {
                // Other values delete nothing. The depot id comes from b_depot through each row's
                // depotid, and rows whose shop code no longer matches are dropped by the inner
                // join.
                sb.AppendLine(string.Format(@"SELECT a.*,b.id AS style_id,a.x_price,a.discount,b.j_price,c.id as depot_id
FROM {0} a
INNER JOIN b_style b ON a.styleid=b.styleid
INNER JOIN b_depot c ON a.depotid=c.depotid
WHERE a.states!=-1", invalid_temp));
            }

            // id and depot_id bind @id and @depot_id in the delete branches. The final branch
            // ignores them.
            return db.Query(sb.ToString(), 
                new
                {
                    id = id,
                    depot_id = depot_id
                });
        }

        /// <summary>
        /// data goes straight to db.Insert, so its members must match the columns of
        /// u_pricechangestytjsub, such as style_id, depot_id and code.
        /// </summary>
        public void AddDepotSellPriceTj(DbBase db, object data)
        {
            db.Insert("u_pricechangestytjsub", data);
        }
        #endregion
        #endregion
        #endregion
    }
}
