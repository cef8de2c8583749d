/*
 * Validates Excel-staged archive data and writes it into SQL Server for styles, colours, sizes,
 * matching (quota) records and price changes. Each Check method copies a staging table into a
 * session temp table, sets every row's states to 0 (importable) or -1 with a reason in
 * states_text, and creates the table named by invalid_temp with SELECT INTO, ordered by states so
 * failed rows come first. The Add and Insert methods then write accepted data into the b_ and u_
 * tables, either one object at a time through db.Insert or as set-based SQL around a SELECT the
 * caller builds. Comma-separated colour and size lists are split with a generated numbers table.
 * Table names are spliced into the SQL text, and invalid_temp must not already exist, because
 * SELECT INTO creates it.
 */
using System;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

using System.Data.SqlClient;

using System.Data;

namespace RENVAREX.ExcelTools.DataAccess
{
	//档案类数据表导入功能
	public partial class DAArchives
	{
		//款式档案
		public void CheckStyleArchivesCoverDataValid(DbBase db, string invalid_temp,string temp_excel)
		{
			//执行校验前先判断所需字段是否已经存在, 不再数据字典中添加模板中有但临时表缺少的字段.
			db.Execute(@"
IF COL_LENGTH('"+temp_excel+@"','供应商1') IS NULL
    ALTER TABLE "+temp_excel+@" ADD 供应商1 VARCHAR(100)
IF COL_LENGTH('"+temp_excel+@"','供应商2') IS NULL
    ALTER TABLE "+temp_excel+@" ADD 供应商2 VARCHAR(100)
IF COL_LENGTH('"+temp_excel+@"','供应商3') IS NULL
    ALTER TABLE "+temp_excel+@" ADD 供应商3 VARCHAR(100)
IF COL_LENGTH('"+temp_excel+@"','供应商4') IS NULL
    ALTER TABLE "+temp_excel+@" ADD 供应商4 VARCHAR(100)
IF COL_LENGTH('"+temp_excel+@"','供应商款式编号') IS NULL
    ALTER TABLE "+temp_excel+@" ADD 供应商款式编号 VARCHAR(100)
IF COL_LENGTH('"+temp_excel+@"','供应商款式吊牌价') IS NULL
    ALTER TABLE "+temp_excel+@" ADD 供应商款式吊牌价 NUMERIC(18, 6)
IF COL_LENGTH('"+temp_excel+@"','供应商供货折扣') IS NULL
    ALTER TABLE "+temp_excel+@" ADD 供应商供货折扣 NUMERIC(18, 6)
IF COL_LENGTH('"+temp_excel+@"','供应商包装卡片') IS NULL
    ALTER TABLE "+temp_excel+@" ADD 供应商包装卡片 VARCHAR(100)");

			// The ALTER batch above adds any missing supplier columns to the staging table first,
			// so the SELECT below, which names every template column, does not fail when a sheet
			// leaves one out.
			StringBuilder sqlstb = new StringBuilder();
			// A row fails if its style code is empty or has no match in b_style, so this import
			// only covers existing styles. The duplicate check runs afterwards and overwrites that
			// message: two rows with style code X both fail as duplicates, even if X exists. Rows
			// with a NULL style code group together in the count, but the equality join never
			// matches NULL, so those rows keep the empty-code message.
			sqlstb.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(100)) AS states_text,款式编码 AS styleid,款式名称 AS style_name,助记码 AS helpid,计量单位 as unit,款式年份 AS st_year,款式季节 AS st_month,款式大类 AS st_dl,款式小类 AS st_xl,款式布种 AS st_cloth,款式科目 AS st_xz,款式种类 AS st_type,款式性别 AS st_sex,款式定位 AS st_pitch,款式风格 AS st_patern,款式波段 AS st_bd,销售类型 AS st_selltype,打板师傅 AS st_form,设计师 AS st_stylist,价格带 AS st_price,面料 AS st_material,款式风格 AS st_style,版型 AS st_template,领型 AS st_element,元素 AS st_colour,衣长 AS st_clothlen,袖长 AS st_outside,厚度 AS st_thickness,买手 AS st_buyer,订货季度 AS st_dh_month,订货类型 AS st_dh_type,上货日期 AS st_dh_date,款式属性 AS st_attribute,款式色系 as st_color_system,款式色块 as st_color_block,年龄段 as st_ages,目标类别 as st_mbtype,款式说明 as style_label,卖点说明 as st_sell_label,描述 as comment,产地 as st_produces,供应商1 AS st_supplier1,供应商2 AS st_supplier2,供应商3 AS st_supplier3,供应商4 AS st_supplier4,供应商款式编号 AS st_sup_stycode,供应商款式吊牌价 AS st_sup_styprice,供应商供货折扣 AS st_sup_stydis,供应商包装卡片 AS st_sup_stycard
INTO #temp
FROM "+temp_excel+@" a;

IF OBJECT_ID('tempdb..#temp_data')<>0 DROP TABLE #temp_data;
SELECT a.*,c.id AS isstyle
into #temp_data
FROM #temp a
LEFT JOIN dbo.b_style c ON c.styleid=a.styleid

UPDATE a
SET a.states = CASE WHEN ISNULL(a.styleid,'')='' THEN -1
                    WHEN ISNULL(a.isstyle,'')='' THEN -1
            ELSE '0' END,
	a.states_text = CASE WHEN ISNULL(a.styleid,'')='' THEN '款式编码不能为空' 
                         WHEN ISNULL(a.isstyle,'')='' THEN '款式编码不存在'
			ELSE '可导入' END
FROM #temp_data a;

WITH sub AS
(
    SELECT styleid,COUNT(1) AS nums 
    FROM #temp
    GROUP BY styleid
)
UPDATE a SET states=-1,states_text='款式编码重复'
FROM #temp_data a
INNER JOIN sub b ON a.styleid=b.styleid 
WHERE b.nums>=2;

SELECT *
INTO "+invalid_temp+@"
FROM #temp_data a
order by a.states");

			// All statements go in one batch, so #temp and #temp_data stay visible to every step
			// that follows.
			db.Execute(sqlstb.ToString());
		}

		public void AddStyleArchives(DbBase db, object data)
		{
			// Inserts one row into b_style from the supplied object.
			db.Insert("b_style", data);
		}

		/// <summary>
		/// Bulk-loads the DataTable into the table named by temp_look, on its own connection opened
		/// from connectionString. No column mappings are set, so the DataTable columns must be in
		/// the same order as the destination columns.
		/// </summary>
		public void TransferDataStyleCommonArchives(DbTemp db_temp, string connectionString, string temp_look, DataTable dt)
		{
			try{
				using(SqlBulkCopy sqlbulkcopy = new SqlBulkCopy(connectionString))
				{
					// Rows go to the server in batches of 10000. With no transaction option set,
					// rows already sent stay in the table if a later batch fails.
					sqlbulkcopy.BatchSize = 10000;
					sqlbulkcopy.NotifyAfter = 1000;
					sqlbulkcopy.DestinationTableName = temp_look;
					sqlbulkcopy.WriteToServer(dt);
				}
			}catch(Exception ex){
				// Any failure is rethrown as a ResultException that carries only the original
				// message, not the original exception type or stack trace.
				throw new ResultException(ex.Message);
			}finally{
				GC.Collect();
			}
		}

		public void CheckStyleCommon(DbBase db, string temp_style, string temp_look,string invalid_temp)
		{
			StringBuilder sqlstb = new StringBuilder();
			// sub holds each distinct style and attribute pair from temp_look whose code and
			// trimmed name have no row in b_looksub. Each affected style in temp_style is set to
			// -1, with the missing look_name values joined by commas through FOR XML PATH; STUFF
			// then removes the leading comma. Example: style S1 missing A and B gets the message
			// ending in 'A,B'. The full table, sorted by states and then styleid, is then copied
			// into invalid_temp.
			sqlstb.AppendLine(@"
WITH sub AS
(
    SELECT DISTINCT styleid,look_name
    FROM "+temp_look+@" a 
    LEFT JOIN b_looksub b ON a.code = b.code AND LTRIM(RTRIM(a.name)) = LTRIM(RTRIM(b.name))
    WHERE b.id IS NULL
)
UPDATE a SET states=-1,states_text='款式属性不存在：'+STUFF((select ','+t1.look_name FROM sub t1 WHERE t1.styleid=a.styleid for xml path('')),1,1,'')
FROM " + temp_style + @" a
INNER JOIN sub b ON a.styleid=b.styleid

SELECT *
INTO "+invalid_temp+@"
FROM "+temp_style+@" a
order by a.states,a.styleid");

			db.Execute(sqlstb.ToString(), new { });
		}

		public bool CheckSizeGroup(DbBase db, string invalid_temp, string field,string styleid, string code, string username)
		{
			return db.ExistsSql("select 1 from plat_api where api_code = @api_code");
		}

		public void InsertCommon(DbBase db, string sqlstb, string username)
		{
			StringBuilder strSql = new StringBuilder();
			// sqlstb must be a SELECT that yields code and name columns. New lookids continue per
			// code after the highest existing 'EX' lookid. Example: code C already has EX0007, and
			// new names 'a' and 'b' get EX0008 and EX0009, numbered in name order. A code with no
			// EX rows starts at EX0001, because ISNULL turns the missing maximum into 0. NOT
			// EXISTS skips names that already exist for the code; this comparison is exact and
			// does not trim.
			strSql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_look')<>0 DROP TABLE #temp_look;
SELECT * 
INTO #temp_look 
FROM ("+sqlstb+@") a;

WITH sub AS
(
SELECT a.code,RIGHT('0000'+CAST(MAX(RIGHT(lookid,4)) as varchar),4) AS max_lookid
FROM dbo.b_looksub a
WHERE lookid LIKE 'EX%'
GROUP BY a.code
)
INSERT INTO dbo.b_looksub(id,states,code,lookid,name,cr_date,cr_name)
SELECT dbo.func_newid() AS id,1 AS states,a.code,
'EX'+RIGHT('0000'+CAST(ISNULL(max_lookid,0)+ROW_NUMBER() OVER(PARTITION BY a.code ORDER BY a.name) as varchar),4) AS max_lookid,
a.name,getdate() AS cr_date,@username AS cr_name
FROM #temp_look a
LEFT JOIN sub b ON a.code=b.code
WHERE NOT EXISTS(SELECT * FROM dbo.b_looksub t1 WHERE a.code=t1.code AND a.name=t1.name)");

			// The caller's username is stored as cr_name on every inserted row.
			db.Execute(strSql.ToString(), new { username = username });
		}

		public Cloud.Public.DbObject GetMaxSizeGroupIndex(DbBase db)
		{
			// Returns one row whose idx is the largest last-four-characters value among
			// b_sizegroup codes containing EX. The values are compared as strings, and idx is NULL
			// when no such code exists.
			return db.QueryItem(@"SELECT MAX(CAST(RIGHT(a.code,4) as varchar)) as idx
FROM dbo.b_sizegroup a
WHERE a.code LIKE '%EX%'");
		}

		public void InsertSizeGroup(DbBase db, string sqlstb, string username)
		{
			// Runs the caller-built statement unchanged, with no parameters bound.
			db.Execute(sqlstb, new { });
		}

		public void InsertSizeGroupSize(DbBase db, string sqlstb, string username)
		{
			// sqlstb must yield code and sizeid columns. Each row is linked to b_size by sizeid
			// and stored in b_sizegroups with that size's id. The inner join drops any row whose
			// sizeid has no match in b_size.
			db.Execute(string.Format(@"
INSERT INTO dbo.b_sizegroups(id,code,size_id,cr_name,cr_date)
SELECT dbo.func_newid(),a.code,b.id AS size_id,@username,GETDATE()
FROM
(
{0}
) a
INNER JOIN dbo.b_size b ON b.sizeid = a.sizeid
",sqlstb), new { username = username });
		}

		public void InsertStyleArchives(DbBase db, string sqlstb)
		{
			// Runs the caller-built statement unchanged.
			db.Execute(sqlstb, new { });
		}

		public void UpdateStyleArchives(DbBase db, string sqlstb)
		{
			// sqlstb must yield styleid and rptsizegrp_id. Only styles that appear in its result
			// are updated; all other b_style rows keep their values.
			db.Execute(string.Format(@"UPDATE dbo.b_style SET rptsizegrp_id=b.rptsizegrp_id FROM dbo.b_style a
INNER JOIN ({0}) b ON a.styleid=b.styleid
",sqlstb));
		}

		public DbArray CheckColor(DbBase db, string invalid_temp, string styleid)
		{
			// #tempcolor holds the numbers 1 to 8000, built by cross-joining syscolumns with
			// itself. A token starts at every position where ',' + colorid has a comma and runs up
			// to the next comma. Example: 'R,BL' becomes ',R,BL', which has commas at positions 1
			// and 3, giving 'R' (length 2-1) and 'BL' (length 5-3). A NULL colorid yields no
			// tokens. Only the colour codes for this style that are not in b_color are returned.
			return db.Query(@"IF OBJECT_ID('tempdb..#tempcolor') <> 0 DROP TABLE #tempcolor
IF OBJECT_ID('tempdb..#checkcolor') <> 0 DROP TABLE #checkcolor
IF OBJECT_ID('tempdb..#color') <> 0 DROP TABLE #color
SELECT TOP 8000 id = IDENTITY(int, 1, 1) INTO #tempcolor FROM syscolumns a, syscolumns b 
SELECT a.styleid, colorid = SUBSTRING(a.colorid, b.id, CHARINDEX(',', a.colorid + ',', b.id) - b.id)
INTO #checkcolor
FROM " + invalid_temp + @" a, #tempcolor b
WHERE SUBSTRING(',' + a.colorid, b.id, 1) = ',';

SELECT DISTINCT styleid,a.colorid
FROM #checkcolor a
LEFT JOIN dbo.b_color b ON a.colorid = b.colorid
WHERE ISNULL(b.colorid, '0')= '0' AND styleid = @styleid", new { styleid = styleid });
		}

		public DbArray GetStyleSubColor(DbBase db, string invalid_temp, string styleid)
		{
			StringBuilder sqlstb = new StringBuilder();
			// Splits colours the same way as CheckColor but returns the b_color id of each token.
			// Because of the LEFT JOIN, an unknown code comes back as a row with a NULL color_id
			// instead of being dropped.
			sqlstb.AppendLine(@"
IF OBJECT_ID('tempdb..#tempcolor') <> 0 DROP TABLE #tempcolor
IF OBJECT_ID('tempdb..#checkcolor') <> 0 DROP TABLE #checkcolor
IF OBJECT_ID('tempdb..#color') <> 0 DROP TABLE #color
SELECT TOP 8000 id = IDENTITY(int, 1, 1) INTO #tempcolor FROM syscolumns a, syscolumns b 
SELECT a.styleid , colorid = SUBSTRING(a.colorid, b.id, CHARINDEX(',', a.colorid + ',', b.id) - b.id)
INTO #checkcolor
FROM " + invalid_temp + @" a, #tempcolor b
WHERE SUBSTRING(',' + a.colorid, b.id, 1) = ','

SELECT DISTINCT styleid,b.id as color_id
FROM #checkcolor a
LEFT JOIN dbo.b_color b ON a.colorid = b.colorid
WHERE a.styleid = @styleid");

			return db.Query(sqlstb.ToString(), new { styleid = styleid });
		}

		public void AddStyleColorArchives(DbBase db, object data)
		{
			// Inserts one style-colour row into b_stylesubc.
			db.Insert("b_stylesubc", data);
		}

		public DbArray CheckSize(DbBase db, string invalid_temp, string styleid)
		{
			// Splits the comma list in sizeid the same way CheckColor splits colours, and returns
			// this style's size codes that are not in b_size.
			return db.Query(@"IF OBJECT_ID('tempdb..#tempsize') <> 0 DROP TABLE #tempsize
IF OBJECT_ID('tempdb..#checksize') <> 0 DROP TABLE #checksize
IF OBJECT_ID('tempdb..#size') <> 0 DROP TABLE #size
SELECT TOP 8000 id = IDENTITY(int, 1, 1) INTO #tempsize FROM syscolumns a, syscolumns b 
SELECT a.styleid, sizeid = SUBSTRING(a.sizeid, b.id, CHARINDEX(',', a.sizeid + ',', b.id) - b.id)
INTO #checksize
FROM " + invalid_temp + @" a, #tempsize b
WHERE SUBSTRING(',' + a.sizeid, b.id, 1) = ','

SELECT DISTINCT styleid,a.sizeid
FROM #checksize a
LEFT JOIN dbo.b_size b ON a.sizeid = b.sizeid
WHERE ISNULL(b.sizeid, '0')= '0' AND styleid = @styleid", new { styleid = styleid });
		}

		public DbArray GetStyleSubSize(DbBase db, string invalid_temp, string styleid)
		{
			StringBuilder sqlstb = new StringBuilder();
			// Returns the b_size id for each of this style's size tokens. An unknown code gives a
			// NULL size_id.
			sqlstb.AppendLine(@"--排除已存在的款式
IF OBJECT_ID('tempdb..#tempsize') <> 0 DROP TABLE #tempsize
IF OBJECT_ID('tempdb..#checksize') <> 0 DROP TABLE #checksize
IF OBJECT_ID('tempdb..#size') <> 0 DROP TABLE #size
SELECT TOP 8000 id = IDENTITY(int, 1, 1) INTO #tempsize FROM syscolumns a, syscolumns b 
SELECT a.styleid , sizeid = SUBSTRING(a.sizeid, b.id, CHARINDEX(',', a.sizeid + ',', b.id) - b.id)
INTO #checksize
FROM " + invalid_temp + @" a, #tempsize b
WHERE SUBSTRING(',' + a.sizeid, b.id, 1) = ',';

SELECT DISTINCT styleid,b.id as size_id
FROM #checksize a
LEFT JOIN dbo.b_size b ON a.sizeid = b.sizeid
WHERE a.styleid = @styleid");

			return db.Query(sqlstb.ToString(), new { styleid = styleid });
		}

		public void AddStyleSizeArchives(DbBase db, object data)
		{
			// Inserts one style-size row into b_stylesubs.
			db.Insert("b_stylesubs", data);
		}
		//颜色档案
		public void CheckColorArchivesDataValid(DbBase db, string invalid_temp,string temp_excel)
		{
			StringBuilder sqlstb = new StringBuilder();
			// Each later UPDATE overwrites states_text, so the last failing rule wins:
			// already-exists beats empty name, which beats empty code, which beats duplicate.
			// Example: a duplicated code that is already in b_color ends up with the
			// already-exists message. The blank tests strip CR, LF, tab and spaces, so a value
			// made only of whitespace counts as empty.
			sqlstb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(20)) AS states_text,颜色编码 AS colorid,颜色名称 AS colorname,描述 AS comment,显示次序 AS showorder
FROM "+temp_excel+@" a
) 
SELECT c.colorid AS iscolor,a.*
INTO #temp
FROM sub a
LEFT JOIN dbo.b_color c ON c.colorid=a.colorid;

WITH sub AS
(
    SELECT colorid,COUNT(1) AS nums 
    FROM #temp
    GROUP BY colorid
)
UPDATE #temp SET states=-1,states_text='颜色编码重复'
FROM #temp a
INNER JOIN sub b ON a.colorid=b.colorid 
WHERE b.nums>=2;

--WITH sub AS
--(
--    SELECT colorname,COUNT(1) AS nums 
--    FROM #temp
--    GROUP BY colorname
--)
--UPDATE #temp SET states=-1,states_text='颜色名称重复'
--FROM #temp a
--INNER JOIN sub b ON a.colorname=b.colorname 
--WHERE b.nums>=2;

--校验尺码编码是否存在
UPDATE #temp SET states=-1,states_text='颜色编码不能为空'
FROM #temp a
WHERE ISNULL(a.colorid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(a.colorid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';

--校验尺码名称是否存在
UPDATE #temp SET states=-1,states_text='颜色名称不能为空'
FROM #temp a
WHERE ISNULL(a.colorname,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(a.colorname,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';

--校验颜色编码是否存在
UPDATE #temp SET states=-1,states_text='颜色编码已存在' WHERE ISNULL(iscolor,'')!=''

SELECT * 
INTO "+invalid_temp+@"
FROM #temp
order by states
");

			// Runs as one batch so #temp persists across all the steps.
			db.Execute(sqlstb.ToString());
		}

		public void AddColorArchives(DbBase db, object data)
		{
			// Inserts one colour row into b_color.
			db.Insert("b_color", data);
		}
		//尺码档案
		public void CheckSizeArchivesDataValid(DbBase db, string invalid_temp, string temp_excel)
		{
			StringBuilder sqlstb = new StringBuilder();
			// Uses the same rules and the same last-rule-wins order as the colour check, applied
			// to b_size. Example: a blank size code that is also duplicated ends with the
			// empty-code message.
			sqlstb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(20)) AS states_text,尺码编码 AS sizeid,尺码名称 AS sizename,描述 AS comment,显示次序 AS showorder
FROM "+temp_excel+@" a
) 
SELECT c.sizeid AS issize,a.*
INTO #temp
FROM sub a
LEFT JOIN dbo.b_size c ON c.sizeid=a.sizeid;

WITH sub AS
(
    SELECT sizeid,COUNT(1) AS nums 
    FROM #temp
    GROUP BY sizeid
)
UPDATE #temp SET states=-1,states_text='尺码编码重复'

FROM #temp a
INNER JOIN sub b ON a.sizeid=b.sizeid 
WHERE b.nums>=2;

--WITH sub AS
--(
--    SELECT sizename,COUNT(1) AS nums 
--    FROM #temp
--    GROUP BY sizename
--)
--UPDATE #temp SET states=-1,states_text='尺码名称重复'
--FROM #temp a
--INNER JOIN sub b ON a.sizename=b.sizename 
--WHERE b.nums>=2;

--校验尺码编码是否存在
UPDATE #temp SET states=-1,states_text='尺码编码不能为空'
FROM #temp a
WHERE ISNULL(a.sizeid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(a.sizeid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';

--校验尺码名称是否存在
UPDATE #temp SET states=-1,states_text='尺码名称不能为空'
FROM #temp a
WHERE ISNULL(replace(a.sizename,' ',''),'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(a.sizename,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';

--校验尺码编码是否存在
UPDATE #temp SET states=-1,states_text='尺码编码已存在' WHERE ISNULL(issize,'')!=''

SELECT * 
INTO "+invalid_temp+@"
FROM #temp
order by states
");

			// Runs as one batch so #temp persists across all the steps.
			db.Execute(sqlstb.ToString());
		}

		public void AddSizeArchives(DbBase db, object data)
		{
			// Inserts one size row into b_size.
			db.Insert("b_size", data);
		}

		//搭配档案
		public void CheckquotadpDataValid(DbBase db, string invalid_temp,string temp_excel)
		{
			StringBuilder sqlstb = new StringBuilder();
			// Each clothing code and matching code is resolved through b_clothing, then on to its
			// style, colour, size, style-colour and style-size rows, keeping both their ids and
			// their states. An item counts as enabled only when its states is 1. The duplicate
			// test counts the matching code across the whole sheet, not per clothing code. The
			// later UPDATEs overwrite earlier ones, so an unknown clothing code, where every
			// lookup is NULL, ends with the clothing-not-found message.
			sqlstb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT CAST('0' AS int) AS states
    ,CAST('可导入' AS VARCHAR(50)) AS states_text
    ,发货货号 AS clothingid
    ,搭配货号 AS dp_clothingid
    ,搭配数量 AS dp_nums
    FROM "+temp_excel+@" a
) 
SELECT 
b.states AS style_states,
c.states AS color_states,
f.states AS stycol_states,
ss.states AS stysize_states,
b.styleid as isstyleid,
c.colorid AS iscolorid,
s.id AS issizeid,
f.id as isstylecolor,
ss.id as isstylesize,
a.*,
clo.id as clothing_id,
clodp.id as dp_clothing_id
INTO #temp
FROM sub a
LEFT JOIN b_clothing clo on a.clothingid=clo.clothingid
LEFT JOIN b_clothing clodp on a.dp_clothingid=clodp.clothingid
LEFT JOIN b_style b on clo.style_id=b.id
LEFT JOIN b_color c on clo.color_id=c.id
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on clo.size_id=s.id
LEFT JOIN b_stylesubs ss on ss.style_id=b.id AND ss.size_id=s.id;

WITH sub AS
(
    SELECT dp_clothingid,COUNT(1) AS nums 
    FROM #temp
    GROUP BY dp_clothingid
)
UPDATE a SET states=-1,states_text='搭配货号重复'
FROM #temp a
INNER JOIN sub b ON a.dp_clothingid=b.dp_clothingid 
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1';

UPDATE #temp SET states=-1,states_text='发货货号不能为空' WHERE ISNULL(clothingid,'')='';
UPDATE #temp SET states=-1,states_text='搭配货号不能为空' WHERE ISNULL(dp_clothingid,'')='';

UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='尺码编码不存在' WHERE ISNULL(issizeid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')=''
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')=''
UPDATE #temp SET states=-1,states_text='搭配货号不存在' WHERE ISNULL(dp_clothing_id,'')=''
UPDATE #temp SET states=-1,states_text='发货货号不存在' WHERE ISNULL(clothing_id,'')='';

SELECT * 
INTO "+invalid_temp+@"
FROM #temp
order by states
");

			db.Execute(sqlstb.ToString());
		}
		
		public void AddExcelDataQuota(DbBase db, string tablename, DateTime cr_date, string cr_name)
		{
			StringBuilder sqlstb = new StringBuilder();
			// Uses only rows with states 0 from the validated table. The first MERGE adds a
			// b_quotadp header for each distinct clothing_id not yet present. The second adds a
			// b_quotadpsub line for each clothing and matching pair not yet present, with a NULL
			// quantity stored as 0. Existing headers and lines are never updated, so their dp_nums
			// stay as they were.
			sqlstb.AppendFormat(@"
MERGE b_quotadp AS aa
USING
(
	SELECT a.clothing_id FROM {0} a where a.states=0
    GROUP BY a.clothing_id
	) bb ON aa.clothing_id=bb.clothing_id
WHEN NOT MATCHED THEN INSERT(clothing_id,sure,cr_date,cr_name,states)
VALUES(bb.clothing_id,0,@cr_date,@cr_name,0);

MERGE dbo.b_quotadpsub AS T
USING
(
	SELECT a.clothing_id,a.dp_clothing_id,ISNULL(a.dp_nums,0) AS dp_nums FROM {0} a where a.states=0
	) S ON T.clothing_id=S.clothing_id AND T.dp_clothing_id=S.dp_clothing_id
WHEN NOT MATCHED 
THEN INSERT(id,clothing_id,dp_clothing_id,dp_nums,sure,cr_date,cr_name)
VALUES(dbo.func_newid(),S.clothing_id,S.dp_clothing_id,S.dp_nums,0,@cr_date,@cr_name);", tablename);

			db.Execute(sqlstb.ToString(), new { cr_date = cr_date, cr_name = cr_name });
		}

		public void AddBillExcelData(DbBase db, string tablename, DateTime cr_date, string cr_name,string code)
		{
			StringBuilder sqlstb = new StringBuilder();
			// First records the accepted pairs under the bill code in u_quotadpc and
			// u_quotadpcsub, where matches also compare code. It then applies the same global
			// b_quotadp and b_quotadpsub merges as AddExcelDataQuota, so each new pair lands in
			// both the bill tables and the base tables.
			sqlstb.AppendFormat(@"
MERGE u_quotadpc AS aa
USING
(
	SELECT a.clothing_id FROM {0} a where a.states=0
    GROUP BY a.clothing_id
	) bb ON aa.clothing_id=bb.clothing_id AND aa.code=@code
WHEN NOT MATCHED THEN INSERT(id,code,clothing_id)
VALUES(dbo.func_newid(),@code,bb.clothing_id);

MERGE dbo.u_quotadpcsub AS T
USING
(
	SELECT a.clothing_id,a.dp_clothing_id,ISNULL(a.dp_nums,0) AS dp_nums FROM {0} a where a.states=0
	) S ON T.clothing_id=S.clothing_id AND T.dp_clothing_id=S.dp_clothing_id AND T.code=@code
WHEN NOT MATCHED 
THEN INSERT(id,code,clothing_id,dp_clothing_id,dp_nums)
VALUES(dbo.func_newid(),@code,S.clothing_id,S.dp_clothing_id,S.dp_nums);

MERGE b_quotadp AS aa
USING
(
	SELECT a.clothing_id FROM {0} a where a.states=0
    GROUP BY a.clothing_id
	) bb ON aa.clothing_id=bb.clothing_id
WHEN NOT MATCHED THEN INSERT(clothing_id,sure,cr_date,cr_name,states)
VALUES(bb.clothing_id,0,@cr_date,@cr_name,0);

MERGE dbo.b_quotadpsub AS T
USING
(
	SELECT a.clothing_id,a.dp_clothing_id,ISNULL(a.dp_nums,0) AS dp_nums FROM {0} a where a.states=0
	) S ON T.clothing_id=S.clothing_id AND T.dp_clothing_id=S.dp_clothing_id
WHEN NOT MATCHED 
THEN INSERT(id,clothing_id,dp_clothing_id,dp_nums,sure,cr_date,cr_name)
VALUES(dbo.func_newid(),S.clothing_id,S.dp_clothing_id,S.dp_nums,0,@cr_date,@cr_name);", tablename);

			db.Execute(sqlstb.ToString(), new { cr_date = cr_date, cr_name = cr_name ,code=code});
		}

		public void CheckpricechangeDataValid(DbBase db, string invalid_temp,string temp_excel)
		{

			StringBuilder sqlstb = new StringBuilder();
			// The staging sheet carries either a discount column or a settlement-price column, so
			// the chosen column name and pricing expression are spliced into dynamic SQL, with
			// quotes doubled inside @sql. In both cases discount is truncated to two places with
			// FLOOR(x*100)/100. Example: x_price 200 and settlement 157 give 0.785, so discount is
			// 0.78 and s_price stays 157. With discount 0.857, discount becomes 0.85 and s_price
			// is 170. A zero or missing x_price gives discount 0. Rows with a blank style code are
			// dropped before any check.
			sqlstb.AppendLine(@"
DECLARE @isdiscount VARCHAR(10);
DECLARE @str VARCHAR(500)
IF COL_LENGTH('"+temp_excel+@"','折扣') is not null
BEGIN
    SET @isdiscount='折扣'
    SET @str='ISNULL(b.x_price,0) AS x_price,(FLOOR(a.折扣 * 100.00) * 1.00 / 100.00) AS discount,ISNULL(b.x_price,0) * (FLOOR(a.折扣 * 100.00) * 1.00 / 100.00) AS s_price'
END
ELSE
BEGIN
    SET @isdiscount='结算价'
    SET @str='ISNULL(b.x_price,0) AS x_price,(FLOOR((CASE WHEN ISNULL(b.x_price,0) != 0 THEN CAST(CAST(a.结算价 AS NUMERIC(18,6)) / ISNULL(b.x_price,0) AS NUMERIC(18,6)) ELSE 0 END) * 100.00) * 1.00 / 100.00) AS discount,a.结算价 AS s_price'
END

DECLARE @sql varchar(8000);

SET @sql='IF OBJECT_ID(''tempdb..#temp'')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT CAST(''0'' AS int) AS states,CAST(''可导入'' AS VARCHAR(50)) AS states_text,款式编码 AS styleid,颜色编码 AS colorid,'+ @isdiscount +'
    FROM "+temp_excel+@" a
    WHERE ISNULL(款式编码,'''') != ''''
) 
SELECT b.states AS style_states,c.states AS color_states,f.states AS stycol_states,b.styleid as isstyleid,c.colorid AS iscolorid,f.id as isstylecolor,a.*,'+ @str +'
INTO #temp
FROM sub a
LEFT JOIN b_style AS b ON a.styleid=b.styleid
LEFT JOIN b_color AS c ON a.colorid=c.colorid
LEFT JOIN b_stylesubc AS f ON f.style_id=b.id AND f.color_id = c.id;

UPDATE #temp SET states=-1,states_text=''款式未启用'' WHERE ISNULL(style_states,''0'')!=''1''
UPDATE #temp SET states=-1,states_text=''颜色未启用'' WHERE ISNULL(color_states,''0'')!=''1''
UPDATE #temp SET states=-1,states_text=''款式颜色未启用'' WHERE ISNULL(stycol_states,''0'')!=''1'';

UPDATE #temp SET states=-1,states_text=''款式编码不存在'' WHERE ISNULL(isstyleid,'''')=''''
UPDATE #temp SET states=-1,states_text=''颜色编码不存在'' WHERE ISNULL(iscolorid,'''')=''''
UPDATE #temp SET states=-1,states_text=''款式颜色不存在'' WHERE ISNULL(isstylecolor,'''')='''';

WITH sub AS
(
    SELECT styleid,colorid,COUNT(1) AS nums
    FROM #temp
    GROUP BY styleid,colorid
)
UPDATE #temp SET states=-1,states_text=''款式重复''
FROM #temp a
INNER JOIN sub b ON a.styleid = b.styleid AND a.colorid = b.colorid
WHERE b.nums >= 2;

SELECT * 
INTO "+invalid_temp+@"
FROM #temp
ORDER BY states'

EXEC(@sql);");

			// The style and colour duplicate check runs last inside @sql, so its message replaces
			// any earlier failure on those rows.
			db.Execute(sqlstb.ToString());
		}
	}
}
