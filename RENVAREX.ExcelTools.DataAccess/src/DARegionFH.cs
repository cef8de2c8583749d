/*
 * Checks rows that an Excel import has loaded into a staging table, then writes the accepted rows
 * into business tables. Each method builds one SQL batch as text and runs it with a single DbBase
 * call. A Check method renames the sheet's Chinese-named columns to English aliases and looks
 * every code up against master tables. It marks failing rows with states -1 and a message, and
 * copies all rows into the table named by invalid_temp. Most AddExcel methods then read a table
 * with those columns and move only rows still at states 0 into target tables, often after deleting
 * the document's old lines. SelectCount, Compare and getItem3 read results back.
 */
using Cloud.Public;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

namespace RENVAREX.ExcelTools.DataAccess
{
    /// <summary>
    /// Holds no state. Every method gets the DbBase to run on and the names of the tables to read
    /// or create, so table names, not fields, carry data from a Check call to the AddExcel call
    /// that follows it.
    /// </summary>
    public class DARegionFH
    {
        #region 总表导入验证
        /// <summary>
        /// Checks a distribution sheet against the u_fh_quota document whose id is code, with both
        /// depots looked up in b_depot. With flag "2" the sheet is a size grid that is first
        /// unpivoted into tmp. invalid_temp keeps every input row: states 0 and '可导入' for rows that
        /// passed, states -1 and the text of the last failed check for the rest.
        /// </summary>
        public void CheckFHManager( DbBase db, string invalid_temp,string temp_excel, string code, string flag, string tmp)
        {
            // Every statement is appended here and sent as one batch, so the unpivot, the #temp
            // build and the checks run in this order on one session.
            StringBuilder cmdText = new StringBuilder();
            //重新组装临时表
            if(flag == "2")
            {
                // Builds a bracketed, comma-separated list of every column of temp_excel except
                // the four key columns, read from syscolumns in the database CloudHelper.TempDB()
                // names, in column order. It then unpivots those columns into (尺码编码, 分货数量) rows in
                // tmp. Any column not excluded is treated as a size. UNPIVOT skips NULL cells, so
                // key columns with S=3, M NULL, L=5 give two rows, (S,3) and (L,5).
                cmdText.AppendLine(string.Format(@"
DECLARE @sql VARCHAR(8000)
SELECT @sql=isnull(@sql+',','')+quotename(Name)
FROM {2}.sys.syscolumns
WHERE ID=object_id('{0}')AND Name NOT IN('分货仓编码','区域仓编码','款式编码','颜色编码')
ORDER BY Colid
SET @sql='select [分货仓编码],[区域仓编码],[款式编码],[颜色编码],[尺码编码],[分货数量] INTO {1} from {0} unpivot ([分货数量] for [尺码编码] in('+@sql+'))b'
exec(@sql)
", temp_excel, tmp, CloudHelper.TempDB()));
                // From here on the batch reads the unpivoted table, which has the same column
                // names as a flat sheet, so the rest of the SQL serves both layouts.
                temp_excel = tmp;
            }

            // Drops any #temp left from an earlier batch on the session, because SELECT INTO fails
            // if the table exists. It then opens a CTE giving each row states 0 and '可导入'.
            // states_text is cast to VARCHAR(200) because SELECT INTO takes the column type from
            // this expression, and the longer messages written later must fit. The CTE has no
            // statement of its own, so the block appended next must follow directly.
            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    分货仓编码 AS setdepotid,
    区域仓编码 AS getdepotid,
    款式编码 AS styleid,
    颜色编码 AS colorid,
    尺码编码 AS sizeid,
    分货数量 AS nums
    FROM {0} a
)", temp_excel));




            // LEFT JOINs look up style, color, style-color, size, style-size, both depots and the
            // SKU in b_clothing, so a missing code shows as NULL ids and no row is lost. All rows
            // sharing receiving depot, style, color and size are marked once that group counts 2
            // or more. Each later UPDATE overwrites states_text, so the last failing check wins.
            // For an unknown style code, the text passes through '款式未启用' and '货号不存在' and ends as
            // '款式尺码不存在' when both depots pass. ISNULL(...,'0') makes a missing row count as not
            // enabled.
            cmdText.AppendLine(@"
SELECT 
b.states AS style_states,
c.states AS color_states,
f.states AS stycol_states,
ss.states AS stysize_states,
d.states AS setdepot_states,
g.states AS getdepot_states,
b.styleid as isstyleid,
c.colorid AS iscolorid,
s.id AS issizeid,
f.id as isstylecolor,
ss.id as isstylesize,
d.depotid as issetdepotid,
g.depotid as isgetdepotid,
e.id AS issub,
a.*,
b.s_name as stylename,
c.colorname as colorname,
d.s_name as setdepotname,
g.s_name as getdepotname,
d.id as setdepot_id,
g.id as getdepot_id,
b.id as style_id,
c.id as color_id,
clo.id as clothing_id,
s.sizename,
clo.clothingid
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_color c on a.colorid=c.colorid
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on a.sizeid=s.sizeid
LEFT JOIN b_stylesubs ss on ss.style_id=b.id AND ss.size_id=s.id
LEFT JOIN b_depot d on a.setdepotid=d.depotid
LEFT JOIN b_depot g on a.getdepotid=g.depotid
LEFT JOIN b_clothing clo on(clo.style_id=b.id and clo.color_id=c.id and clo.size_id=s.id)
LEFT JOIN u_fh_quotasub e on e.depot_id=g.id and e.clothing_id=clo.id and e.code=@code;

WITH sub AS
(
    SELECT getdepotid,styleid,colorid,sizeid,COUNT(1) AS nums
    FROM #temp
    GROUP BY getdepotid,styleid,colorid,sizeid
)
UPDATE #temp SET states=-1,states_text='区域仓编码+颜色编码+尺码编码重复'
FROM #temp a
INNER JOIN sub b ON a.getdepotid=b.getdepotid and a.styleid=b.styleid and a.colorid=b.colorid and a.sizeid=b.sizeid
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='分货仓未启用' WHERE ISNULL(setdepot_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='区域仓未启用' WHERE ISNULL(getdepot_states,'0')!='1'

UPDATE #temp SET states=-1,states_text='分货仓编码不能为空' WHERE ISNULL(setdepotid,'')='';
UPDATE #temp SET states=-1,states_text='区域仓编码不能为空' WHERE ISNULL(getdepotid,'')='';
UPDATE #temp SET states=-1,states_text='款式编码不能为空' WHERE ISNULL(styleid,'')='';
UPDATE #temp SET states=-1,states_text='颜色编码不能为空' WHERE ISNULL(colorid,'')='';
UPDATE #temp SET states=-1,states_text='尺码编码不能为空' WHERE ISNULL(sizeid,'')='';

UPDATE #temp SET states=-1,states_text='货号不存在' WHERE ISNULL(clothing_id,'')='';
UPDATE #temp SET states=-1,states_text='分货仓编码不存在' WHERE ISNULL(issetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='区域仓编码不存在' WHERE ISNULL(isgetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='尺码编码不存在' WHERE ISNULL(issizeid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')=''
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')='';

--EXCEL发货地是否匹配主表里的发货地
WITH sub AS
(
    SELECT aa.setdepot_id
    FROM u_fh_quota aa
    where aa.id=@code
)
UPDATE #temp SET states=-1,states_text='分货仓不匹配'
FROM #temp a
LEFT JOIN sub b ON a.setdepot_id=b.setdepot_id
WHERE b.setdepot_id IS NULL;

--EXCEL收货地是否是启用状态的区域仓
WITH sub AS
(
    SELECT aa.depot_id
    FROM u_fh_regiondpt aa
    where aa.states=1
)
UPDATE #temp SET states=-1,states_text='收货地不是区域仓或者状态未启用'
FROM #temp a
LEFT JOIN sub b ON a.getdepot_id=b.depot_id
WHERE b.depot_id IS NULL;

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");


            // Binds code to @code. The header CTE reads setdepot_id from u_fh_quota by that id. A
            // row whose sending depot id differs, and every row when no header has that id,
            // becomes '分货仓不匹配'. The last check then requires the receiving depot to be in
            // u_fh_regiondpt with states 1.
            db.Execute(cmdText.ToString(), new { code });



        }

        /// <summary>
        /// Runs the CheckFHManager checks on an adjustment sheet whose columns are 发货地编码, 收货地编码 and
        /// 调整数量, with messages worded for sending and receiving places. It takes no flag, so the
        /// sheet must already have one row per size.
        /// </summary>
        public void CheckFHTZ(DbBase db, string invalid_temp, string temp_excel, string code)
        {
            StringBuilder cmdText = new StringBuilder();
            // The CTE, the lookups and all UPDATEs are one literal, and the check order matches
            // CheckFHManager. The sending place is compared with the u_fh_quota header. The
            // receiving place must be an enabled entry of u_fh_regiondpt, so a plain depot that is
            // not registered there ends with '收货地不是区域仓或者状态未启用'.
            cmdText.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    发货地编码 AS setdepotid,
    收货地编码 AS getdepotid,
    款式编码 AS styleid,
    颜色编码 AS colorid,
    尺码编码 AS sizeid,
    调整数量 AS nums
    FROM " + temp_excel + @" a
) 
SELECT 
b.states AS style_states,
c.states AS color_states,
f.states AS stycol_states,
ss.states AS stysize_states,
d.states AS setdepot_states,
g.states AS getdepot_states,
b.styleid as isstyleid,
c.colorid AS iscolorid,
s.id AS issizeid,
f.id as isstylecolor,
ss.id as isstylesize,
d.depotid as issetdepotid,
g.depotid as isgetdepotid,
e.id AS issub,
a.*,
b.s_name as stylename,
c.colorname as colorname,
d.s_name as setdepotname,
g.s_name as getdepotname,
d.id as setdepot_id,
g.id as getdepot_id,
b.id as style_id,
c.id as color_id,
clo.id as clothing_id,
s.sizename,
clo.clothingid
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_color c on a.colorid=c.colorid
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on a.sizeid=s.sizeid
LEFT JOIN b_stylesubs ss on ss.style_id=b.id AND ss.size_id=s.id
LEFT JOIN b_depot d on a.setdepotid=d.depotid
LEFT JOIN b_depot g on a.getdepotid=g.depotid
LEFT JOIN b_clothing clo on(clo.style_id=b.id and clo.color_id=c.id and clo.size_id=s.id)
LEFT JOIN u_fh_quotasub e on e.depot_id=g.id and e.clothing_id=clo.id and e.code=@code;

WITH sub AS
(
    SELECT getdepotid,styleid,colorid,sizeid,COUNT(1) AS nums
    FROM #temp
    GROUP BY getdepotid,styleid,colorid,sizeid
)
UPDATE #temp SET states=-1,states_text='收货地编码+颜色编码+尺码编码重复'
FROM #temp a
INNER JOIN sub b ON a.getdepotid=b.getdepotid and a.styleid=b.styleid and a.colorid=b.colorid and a.sizeid=b.sizeid
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='发货地未启用' WHERE ISNULL(setdepot_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='收货地未启用' WHERE ISNULL(getdepot_states,'0')!='1'

UPDATE #temp SET states=-1,states_text='发货地编码不能为空' WHERE ISNULL(setdepotid,'')='';
UPDATE #temp SET states=-1,states_text='收货地编码不能为空' WHERE ISNULL(getdepotid,'')='';
UPDATE #temp SET states=-1,states_text='款式编码不能为空' WHERE ISNULL(styleid,'')='';
UPDATE #temp SET states=-1,states_text='颜色编码不能为空' WHERE ISNULL(colorid,'')='';
UPDATE #temp SET states=-1,states_text='尺码编码不能为空' WHERE ISNULL(sizeid,'')='';

UPDATE #temp SET states=-1,states_text='货号不存在' WHERE ISNULL(clothing_id,'')='';
UPDATE #temp SET states=-1,states_text='发货地编码不存在' WHERE ISNULL(issetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='收货地编码不存在' WHERE ISNULL(isgetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='尺码编码不存在' WHERE ISNULL(issizeid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')=''
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')='';

--EXCEL发货地是否匹配主表里的发货地
WITH sub AS
(
    SELECT aa.setdepot_id
    FROM u_fh_quota aa
    where aa.id=@code
)
UPDATE #temp SET states=-1,states_text='发货地不匹配'
FROM #temp a
LEFT JOIN sub b ON a.setdepot_id=b.setdepot_id
WHERE b.setdepot_id IS NULL;

--EXCEL收货地是否是启用状态的区域仓
WITH sub AS
(
    SELECT aa.depot_id
    FROM u_fh_regiondpt aa
    where aa.states=1
)
UPDATE #temp SET states=-1,states_text='收货地不是区域仓或者状态未启用'
FROM #temp a
LEFT JOIN sub b ON a.getdepot_id=b.depot_id
WHERE b.depot_id IS NULL;

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");
            // Binds code to @code for the u_fh_quotasub join and the header lookup. Nothing is
            // returned; callers read invalid_temp afterwards, for example through SelectCount.
            db.Execute(cmdText.ToString(), new { code });
        }

        /// <summary>
        /// Checks a recovery sheet in which 回收仓编码 is the sending depot, 区域仓编码 the receiving depot
        /// and 回收数量 the quantity. The rules and their order are those of CheckFHTZ, against the
        /// same u_fh_quota header and u_fh_regiondpt list.
        /// </summary>
        public void CheckFHHS(DbBase db, string invalid_temp, string temp_excel, string code)
        {
            StringBuilder cmdText = new StringBuilder();
            // The duplicate key is receiving depot, style, color and size, without the recovery
            // depot. Two rows from different recovery depots to the same region and SKU are
            // therefore both marked as repeats.
            cmdText.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    回收仓编码 AS setdepotid,
    区域仓编码 AS getdepotid,
    款式编码 AS styleid,
    颜色编码 AS colorid,
    尺码编码 AS sizeid,
    回收数量 AS nums
    FROM " + temp_excel + @" a
) 
SELECT 
b.states AS style_states,
c.states AS color_states,
f.states AS stycol_states,
ss.states AS stysize_states,
d.states AS setdepot_states,
g.states AS getdepot_states,
b.styleid as isstyleid,
c.colorid AS iscolorid,
s.id AS issizeid,
f.id as isstylecolor,
ss.id as isstylesize,
d.depotid as issetdepotid,
g.depotid as isgetdepotid,
e.id AS issub,
a.*,
b.s_name as stylename,
c.colorname as colorname,
d.s_name as setdepotname,
g.s_name as getdepotname,
d.id as setdepot_id,
g.id as getdepot_id,
b.id as style_id,
c.id as color_id,
clo.id as clothing_id,
s.sizename,
clo.clothingid
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_color c on a.colorid=c.colorid
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on a.sizeid=s.sizeid
LEFT JOIN b_stylesubs ss on ss.style_id=b.id AND ss.size_id=s.id
LEFT JOIN b_depot d on a.setdepotid=d.depotid
LEFT JOIN b_depot g on a.getdepotid=g.depotid
LEFT JOIN b_clothing clo on(clo.style_id=b.id and clo.color_id=c.id and clo.size_id=s.id)
LEFT JOIN u_fh_quotasub e on e.depot_id=g.id and e.clothing_id=clo.id and e.code=@code;

WITH sub AS
(
    SELECT getdepotid,styleid,colorid,sizeid,COUNT(1) AS nums
    FROM #temp
    GROUP BY getdepotid,styleid,colorid,sizeid
)
UPDATE #temp SET states=-1,states_text='区域仓编码+颜色编码+尺码编码重复'
FROM #temp a
INNER JOIN sub b ON a.getdepotid=b.getdepotid and a.styleid=b.styleid and a.colorid=b.colorid and a.sizeid=b.sizeid
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='回收仓未启用' WHERE ISNULL(setdepot_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='区域仓未启用' WHERE ISNULL(getdepot_states,'0')!='1'

UPDATE #temp SET states=-1,states_text='回收仓编码不能为空' WHERE ISNULL(setdepotid,'')='';
UPDATE #temp SET states=-1,states_text='区域仓编码不能为空' WHERE ISNULL(getdepotid,'')='';
UPDATE #temp SET states=-1,states_text='款式编码不能为空' WHERE ISNULL(styleid,'')='';
UPDATE #temp SET states=-1,states_text='颜色编码不能为空' WHERE ISNULL(colorid,'')='';
UPDATE #temp SET states=-1,states_text='尺码编码不能为空' WHERE ISNULL(sizeid,'')='';

UPDATE #temp SET states=-1,states_text='货号不存在' WHERE ISNULL(clothing_id,'')='';
UPDATE #temp SET states=-1,states_text='回收仓编码不存在' WHERE ISNULL(issetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='区域仓编码不存在' WHERE ISNULL(isgetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='尺码编码不存在' WHERE ISNULL(issizeid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')=''
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')='';

--EXCEL发货地是否匹配主表里的发货地
WITH sub AS
(
    SELECT aa.setdepot_id
    FROM u_fh_quota aa
    where aa.id=@code
)
UPDATE #temp SET states=-1,states_text='回收仓不匹配'
FROM #temp a
LEFT JOIN sub b ON a.setdepot_id=b.setdepot_id
WHERE b.setdepot_id IS NULL;

--EXCEL收货地是否是启用状态的区域仓
WITH sub AS
(
    SELECT aa.depot_id
    FROM u_fh_regiondpt aa
    where aa.states=1
)
UPDATE #temp SET states=-1,states_text='收货地不是区域仓或者状态未启用'
FROM #temp a
LEFT JOIN sub b ON a.getdepot_id=b.depot_id
WHERE b.depot_id IS NULL;

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");
            // Runs with @code. The sending-side messages read '回收仓…', but the checks behind them
            // are the ones CheckFHManager applies to 分货仓.
            db.Execute(cmdText.ToString(), new { code });
        }
        #endregion

        #region 虚拟区域b总表导入验证
        /// <summary>
        /// 虚拟区域b总表导入验证
        /// </summary>
        public void CheckVirtualFHManagerItem(DbBase db, string invalid_temp, string temp_excel, string code, string flag, string tmp)
        {
            // Collects the optional unpivot and the checks into one batch. The receiving side here
            // is a virtual region in c_hr_virtual_regiondpt, matched on its code column rather
            // than on a b_depot row.
            StringBuilder cmdText = new StringBuilder();
            //重新组装临时表
            if (flag == "2")
            {
                // Same unpivot as CheckFHManager, but 分货类型 and 区域编码 are among the kept columns, so
                // the type is copied onto every size row produced.
                cmdText.AppendLine(string.Format(@"
DECLARE @sql VARCHAR(8000)
SELECT @sql=isnull(@sql+',','')+quotename(Name)
FROM {2}.sys.syscolumns
WHERE ID=object_id('{0}')AND Name NOT IN('分货类型','分货仓编码','区域编码','款式编码','颜色编码')
ORDER BY Colid
SET @sql='select [分货类型],[分货仓编码],[区域编码],[款式编码],[颜色编码],[尺码编码],[分货数量] INTO {1} from {0} unpivot ([分货数量] for [尺码编码] in('+@sql+'))b'
exec(@sql)
", temp_excel, tmp, CloudHelper.TempDB()));
                // The rest of the batch reads the unpivoted rows.
                temp_excel = tmp;
            }

            // Adds itemtype from 分货类型. It becomes part of the duplicate key and must be one of a
            // fixed list of three values.
            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    分货类型 AS itemtype,
    分货仓编码 AS setdepotid,
    区域编码 AS getdepotid,
    款式编码 AS styleid,
    颜色编码 AS colorid,
    尺码编码 AS sizeid,
    分货数量 AS nums
    FROM {0} a
)", temp_excel));




            // The region code joins c_hr_virtual_regiondpt.code, and lines join c_hr_first_fhsub
            // by region id. Rows repeat only when type, region, style, color and size all match,
            // so a SKU may appear once per type. itemtype must be '订货备量', '补货备量' or '铺货备量', and
            // style_id must be in u_fh_fhstyle. NOT IN never matches a NULL style_id, so an
            // unknown style keeps its earlier message. The sending depot is compared with
            // c_hr_first_fh, and the region must have states 1.
            cmdText.AppendLine(@"
SELECT 
b.states AS style_states,
c.states AS color_states,
f.states AS stycol_states,
ss.states AS stysize_states,
d.states AS setdepot_states,
g.states AS getdepot_states,
b.styleid as isstyleid,
c.colorid AS iscolorid,
s.id AS issizeid,
f.id as isstylecolor,
ss.id as isstylesize,
d.depotid as issetdepotid,
g.code as isgetdepotid,
e.id AS issub,
a.*,
b.s_name as stylename,
c.colorname as colorname,
d.s_name as setdepotname,
g.name as getdepotname,
d.id as setdepot_id,
g.id as getdepot_id,
b.id as style_id,
c.id as color_id,
clo.id as clothing_id,
s.sizename,
clo.clothingid
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_color c on a.colorid=c.colorid
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on a.sizeid=s.sizeid
LEFT JOIN b_stylesubs ss on ss.style_id=b.id AND ss.size_id=s.id
LEFT JOIN b_depot d on a.setdepotid=d.depotid
LEFT JOIN c_hr_virtual_regiondpt g on a.getdepotid=g.code
LEFT JOIN b_clothing clo on(clo.style_id=b.id and clo.color_id=c.id and clo.size_id=s.id)
LEFT JOIN c_hr_first_fhsub e on e.regiondpt_id=g.id and e.clothing_id=clo.id and e.code=@code;

WITH sub AS
(
    SELECT itemtype,getdepotid,styleid,colorid,sizeid,COUNT(1) AS nums
    FROM #temp
    GROUP BY itemtype,getdepotid,styleid,colorid,sizeid
)
UPDATE #temp SET states=-1,states_text='分货类型+区域编码+颜色编码+尺码编码重复'
FROM #temp a
INNER JOIN sub b ON a.itemtype=b.itemtype and a.getdepotid=b.getdepotid and a.styleid=b.styleid and a.colorid=b.colorid and a.sizeid=b.sizeid
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='分货仓未启用' WHERE ISNULL(setdepot_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='区域未启用' WHERE ISNULL(getdepot_states,'0')!='1'

UPDATE #temp SET states=-1,states_text='分货仓编码不能为空' WHERE ISNULL(setdepotid,'')='';
UPDATE #temp SET states=-1,states_text='区域仓编码不能为空' WHERE ISNULL(getdepotid,'')='';
UPDATE #temp SET states=-1,states_text='款式编码不能为空' WHERE ISNULL(styleid,'')='';
UPDATE #temp SET states=-1,states_text='颜色编码不能为空' WHERE ISNULL(colorid,'')='';
UPDATE #temp SET states=-1,states_text='尺码编码不能为空' WHERE ISNULL(sizeid,'')='';

UPDATE #temp SET states=-1,states_text='货号不存在' WHERE ISNULL(clothing_id,'')='';
UPDATE #temp SET states=-1,states_text='分货仓编码不存在' WHERE ISNULL(issetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='区域编码不存在' WHERE ISNULL(isgetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='尺码编码不存在' WHERE ISNULL(issizeid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')=''
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')='';

--分货类型
UPDATE #temp SET states=-1,states_text='分货类型必须为 订货备量 补货备量 铺货备量'
FROM #temp a where a.itemtype not in('订货备量','补货备量','铺货备量');

--分货款
UPDATE #temp SET states=-1,states_text='不是分货款'
FROM #temp a where a.style_id not in(select aa.style_id from u_fh_fhstyle aa);

--EXCEL发货地是否匹配主表里的发货地
WITH sub AS
(
    SELECT aa.setdepot_id
    FROM c_hr_first_fh aa
    where aa.id=@code
)
UPDATE #temp SET states=-1,states_text='分货仓不匹配'
FROM #temp a
LEFT JOIN sub b ON a.setdepot_id=b.setdepot_id
WHERE b.setdepot_id IS NULL;

--EXCEL收货地是否是启用状态的区域
WITH sub AS
(
    SELECT aa.id depot_id
    FROM c_hr_virtual_regiondpt aa
    where aa.states=1
)
UPDATE #temp SET states=-1,states_text='收货地不是虚拟区域或者状态未启用'
FROM #temp a
LEFT JOIN sub b ON a.getdepot_id=b.depot_id
WHERE b.depot_id IS NULL;

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");


            // Binds code to @code for the c_hr_first_fhsub join and the c_hr_first_fh header
            // lookup.
            db.Execute(cmdText.ToString(), new { code });



        }

        /// <summary>
        /// Checks a box-scan sheet of box id, style, color, size and quantity. Only product codes
        /// are checked; no depot or document is looked up, and the batch takes no parameters.
        /// </summary>
        public void CheckBoxScanTHSH(DbBase db, string invalid_temp, string temp_excel, string code,string flag, string tmp)
        {
            StringBuilder cmdText = new StringBuilder();
            // flag "2" means the sheet is a size grid. Any other value means it already has one
            // row per size.
            if (flag == "2")
            {
                // Keeps 箱号, 款式编码 and 颜色编码 and turns every other column into a (尺码编码, 数量) row in
                // tmp.
                cmdText.AppendLine(string.Format(@"
DECLARE @sql VARCHAR(8000)
SELECT @sql=isnull(@sql+',','')+quotename(Name)
FROM {2}.sys.syscolumns
WHERE ID=object_id('{0}')AND Name NOT IN('箱号','款式编码','颜色编码')
ORDER BY Colid
SET @sql='select [箱号],[款式编码],[颜色编码],[尺码编码],[数量] INTO {1} from {0} unpivot ([数量] for [尺码编码] in('+@sql+'))b'
exec(@sql)
", temp_excel, tmp, CloudHelper.TempDB()));
                temp_excel = tmp;
            }

            // 箱号 becomes boxid. It is the first part of the duplicate key and is later matched to
            // u_tmbox.sellbox by AddExcelDataBoxScanTHSH.
            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    箱号 AS boxid,
    款式编码 AS styleid,
    颜色编码 AS colorid,
    尺码编码 AS sizeid,
    数量 AS nums
    FROM {0} a
)", temp_excel));




            // Checks only style, color, size, their pairings and the SKU. A row repeats when box,
            // style, color and size match, so the same SKU may appear once in each box. The result
            // keeps boxid, clothing_id, nums and states, which AddExcelDataBoxScanTHSH reads.
            cmdText.AppendLine(@"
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
b.s_name as stylename,
c.colorname as colorname,
b.id as style_id,
c.id as color_id,
clo.id as clothing_id,
s.sizename,
clo.clothingid
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_color c on a.colorid=c.colorid
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on a.sizeid=s.sizeid
LEFT JOIN b_stylesubs ss on ss.style_id=b.id AND ss.size_id=s.id
LEFT JOIN b_clothing clo on(clo.style_id=b.id and clo.color_id=c.id and clo.size_id=s.id);

WITH sub AS
(
    SELECT boxid,styleid,colorid,sizeid,COUNT(1) AS nums
    FROM #temp
    GROUP BY boxid,styleid,colorid,sizeid
)
UPDATE #temp SET states=-1,states_text='箱号+颜色编码+尺码编码重复'
FROM #temp a
INNER JOIN sub b ON a.boxid=b.boxid and a.styleid=b.styleid and a.colorid=b.colorid and a.sizeid=b.sizeid
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1'

UPDATE #temp SET states=-1,states_text='款式编码不能为空' WHERE ISNULL(styleid,'')='';
UPDATE #temp SET states=-1,states_text='颜色编码不能为空' WHERE ISNULL(colorid,'')='';
UPDATE #temp SET states=-1,states_text='尺码编码不能为空' WHERE ISNULL(sizeid,'')='';

UPDATE #temp SET states=-1,states_text='货号不存在' WHERE ISNULL(clothing_id,'')='';
UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='尺码编码不存在' WHERE ISNULL(issizeid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')=''
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')='';


SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");


            // Passes an empty parameter object because the SQL names no parameters.
            db.Execute(cmdText.ToString(), new { });



        }

        #endregion

        #region POS退厂退仓验证
        /// <summary>
        /// POS入库
        /// </summary>
        public void CheckPOSIndepot(DbBase db, string invalid_temp, string temp_excel, string code,  string flag, string tmp, string supplierid,string depotid)
        {
            // Batch for POS inbound checks. Products are found by barcode instead of by style,
            // color and size codes.
            StringBuilder cmdText = new StringBuilder();

            
            // By default supplier and depot come from the @supplierid and @depotid parameters and
            // are the same for every row.
            string supplierAndDepot = @"
    @supplierid AS supplierid,
    @depotid AS depotid,
";
            // With a null or empty supplierid, both codes are read per row from the sheet instead,
            // and the depotid argument does not reach the rows.
            if(string.IsNullOrEmpty(supplierid))
            {
                // These two columns must exist in temp_excel whenever supplierid is null or empty,
                // or the batch fails on an unknown column.
                supplierAndDepot = @"
    供应商编号 AS supplierid,
    入库仓编号 AS depotid,
";
            }
            // The {1} slot takes one of the two snippets above. Each ends in a comma so that 条码 AS
            // tmid can follow it.
            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    {1}
    条码 AS tmid,
    数量 AS nums
    FROM {0} a
)", temp_excel, supplierAndDepot));




            // The barcode resolves through b_clothingsub to b_clothing, then to style, color and
            // size by id. styleid, colorid and sizeid come back as codes so the emptiness checks
            // can test them; an unknown barcode leaves all of them NULL. No duplicate check runs,
            // so a barcode may repeat. '货号不存在' is the last UPDATE, so an unknown barcode always
            // ends with that text. The depot's merchant_id is carried into the result.
            cmdText.AppendLine(@"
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
b.s_name as stylename,
c.colorname as colorname,
b.id as style_id,
c.id as color_id,
clo.id as clothing_id,
s.sizename,
clo.clothingid,
b.styleid,c.colorid,s.sizeid,
supp.states as supplier_states,
supp.id as supplier_id,
supp.s_name as suppliername,
dpt.states as depot_states,
dpt.s_name as depotname,
dpt.id as depot_id,
dpt.merchant_id
INTO #temp
FROM sub a
LEFT JOIN b_clothingsub csub on a.tmid=csub.tmid
LEFT JOIN b_clothing clo on csub.clothingid=clo.clothingid
LEFT JOIN b_style b on clo.style_id=b.id
LEFT JOIN b_color c on clo.color_id=c.id
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on clo.size_id=s.id
LEFT JOIN b_stylesubs ss on ss.style_id=b.id AND ss.size_id=s.id
LEFT JOIN b_supplier supp on(a.supplierid=supp.supplierid)
LEFT JOIN b_depot dpt on(a.depotid=dpt.depotid);

--WITH sub AS
--(
--    SELECT supplierid,depotid,styleid,colorid,sizeid,COUNT(1) AS nums
--    FROM #temp
--    GROUP BY supplierid,depotid,styleid,colorid,sizeid
--)
--UPDATE #temp SET states=-1,states_text='供应商+入库仓+款式颜色尺码 重复'
--FROM #temp a
--INNER JOIN sub b ON a.supplierid=b.supplierid and a.depotid=b.depotid and a.styleid=b.styleid and a.colorid=b.colorid and a.sizeid=b.sizeid
--WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text='供应商未启用' WHERE ISNULL(supplier_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='入库仓未启用' WHERE ISNULL(depot_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1'

UPDATE #temp SET states=-1,states_text='供应商编号不能为空' WHERE ISNULL(supplierid,'')='';
UPDATE #temp SET states=-1,states_text='入库仓编号不能为空' WHERE ISNULL(depotid,'')='';
UPDATE #temp SET states=-1,states_text='款式编码不能为空' WHERE ISNULL(styleid,'')='';
UPDATE #temp SET states=-1,states_text='颜色编码不能为空' WHERE ISNULL(colorid,'')='';
UPDATE #temp SET states=-1,states_text='尺码编码不能为空' WHERE ISNULL(sizeid,'')='';

UPDATE #temp SET states=-1,states_text='供应商编号不存在' WHERE ISNULL(supplierid,'')='';
UPDATE #temp SET states=-1,states_text='入库仓编号不存在' WHERE ISNULL(depotid,'')='';
UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='尺码编码不存在' WHERE ISNULL(issizeid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')=''
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')='';
UPDATE #temp SET states=-1,states_text='货号不存在' WHERE ISNULL(clothing_id,'')='';


SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");


            // Null arguments are sent as empty strings, so both parameters are always bound. If a
            // supplier is given with a null depotid, every row fails the inbound-depot checks.
            db.Execute(cmdText.ToString(), new { supplierid = supplierid ?? "", depotid = depotid ?? "" });



        }

        /// <summary>
        /// POS出库
        /// </summary>
        public void CheckPOSOutdepot(DbBase db, string invalid_temp, string temp_excel, string code, string flag, string tmp, string supplierid, string depotid)
        {
            StringBuilder cmdText = new StringBuilder();


            // As in CheckPOSIndepot, a non-empty supplierid fixes supplier and depot for every
            // row.
            string supplierAndDepot = @"
    @supplierid AS supplierid,
    @depotid AS depotid,
";
            // Without a supplier, each row supplies 供应商编号 and 退厂仓编号, which must then be columns of
            // temp_excel.
            if (string.IsNullOrEmpty(supplierid))
            {
                supplierAndDepot = @"
    供应商编号 AS supplierid,
    退厂仓编号 AS depotid,
";
            }
            // The chosen snippet fills {1} ahead of the barcode and quantity columns.
            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    {1}
    条码 AS tmid,
    数量 AS nums
    FROM {0} a
)", temp_excel, supplierAndDepot));




            // Same barcode lookup and check order as CheckPOSIndepot, with the depot called the
            // return depot in its messages. There is no duplicate check, and '货号不存在' is again the
            // last check.
            cmdText.AppendLine(@"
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
b.s_name as stylename,
c.colorname as colorname,
b.id as style_id,
c.id as color_id,
clo.id as clothing_id,
s.sizename,
clo.clothingid,
b.styleid,c.colorid,s.sizeid,
supp.states as supplier_states,
supp.id as supplier_id,
supp.s_name as suppliername,
dpt.states as depot_states,
dpt.id as depot_id,
dpt.s_name as depotname,
dpt.merchant_id
INTO #temp
FROM sub a
LEFT JOIN b_clothingsub csub on a.tmid=csub.tmid
LEFT JOIN b_clothing clo on csub.clothingid=clo.clothingid
LEFT JOIN b_style b on clo.style_id=b.id
LEFT JOIN b_color c on clo.color_id=c.id
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on clo.size_id=s.id
LEFT JOIN b_stylesubs ss on ss.style_id=b.id AND ss.size_id=s.id
LEFT JOIN b_supplier supp on(a.supplierid=supp.supplierid)
LEFT JOIN b_depot dpt on(a.depotid=dpt.depotid);

UPDATE #temp SET states=-1,states_text='供应商未启用' WHERE ISNULL(supplier_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='退厂仓未启用' WHERE ISNULL(depot_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1'

UPDATE #temp SET states=-1,states_text='供应商编号不能为空' WHERE ISNULL(supplierid,'')='';
UPDATE #temp SET states=-1,states_text='退厂仓编号不能为空' WHERE ISNULL(depotid,'')='';
UPDATE #temp SET states=-1,states_text='款式编码不能为空' WHERE ISNULL(styleid,'')='';
UPDATE #temp SET states=-1,states_text='颜色编码不能为空' WHERE ISNULL(colorid,'')='';
UPDATE #temp SET states=-1,states_text='尺码编码不能为空' WHERE ISNULL(sizeid,'')='';

UPDATE #temp SET states=-1,states_text='供应商编号不存在' WHERE ISNULL(supplierid,'')='';
UPDATE #temp SET states=-1,states_text='退厂仓编号不存在' WHERE ISNULL(depotid,'')='';
UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='尺码编码不存在' WHERE ISNULL(issizeid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')=''
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')='';
UPDATE #temp SET states=-1,states_text='货号不存在' WHERE ISNULL(clothing_id,'')='';

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");


            // Binds supplierid and depotid, turning null into an empty string.
            db.Execute(cmdText.ToString(), new { supplierid = supplierid ?? "", depotid = depotid ?? "" });



        }
        #endregion

        #region 虚拟区域集中下单
        /// <summary>
        /// Checks a centralized order sheet of style, color, size and quantity. No depot or
        /// document is checked, and the batch binds no parameters.
        /// </summary>
        public void CheckVirtualRegionIndent(DbBase db, string invalid_temp, string temp_excel, string code, string flag, string tmp)
        {

            StringBuilder cmdText = new StringBuilder();
            //重新组装临时表
            if (flag == "2")
            {
                // Only 款式编码 and 颜色编码 are kept, so every other column of the grid becomes a (尺码编码,
                // 数量) row.
                cmdText.AppendLine(string.Format(@"
DECLARE @sql VARCHAR(8000)
SELECT @sql=isnull(@sql+',','')+quotename(Name)
FROM {2}.sys.syscolumns
WHERE ID=object_id('{0}')AND Name NOT IN('款式编码','颜色编码')
ORDER BY Colid
SET @sql='select [款式编码],[颜色编码],[尺码编码],[数量] INTO {1} from {0} unpivot ([数量] for [尺码编码] in('+@sql+'))b'
exec(@sql)
", temp_excel, tmp, CloudHelper.TempDB()));
                // The rest of the batch reads the unpivoted table.
                temp_excel = tmp;
            }

            // The CTE renames style, color, size and quantity; the statement that uses it is
            // appended next.
            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    款式编码 AS styleid,
    颜色编码 AS colorid,
    尺码编码 AS sizeid,
    数量 AS nums
    FROM {0} a
)", temp_excel));

            // A row repeats when style, color and size match anywhere in the sheet. After the code
            // and pairing checks, the style must be listed in u_fh_fhstyle. That check runs last,
            // so a style that exists but is not listed ends as '不是分货款' even when an earlier check
            // also failed.
            cmdText.AppendLine(@"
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
b.s_name as stylename,
c.colorname as colorname,
b.id as style_id,
c.id as color_id,
clo.id as clothing_id,
s.sizename,
clo.clothingid
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_color c on a.colorid=c.colorid
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on a.sizeid=s.sizeid
LEFT JOIN b_stylesubs ss on ss.style_id=b.id AND ss.size_id=s.id
LEFT JOIN b_clothing clo on(clo.style_id=b.id and clo.color_id=c.id and clo.size_id=s.id);

WITH sub AS
(
    SELECT styleid,colorid,sizeid,COUNT(1) AS nums
    FROM #temp
    GROUP BY styleid,colorid,sizeid
)
UPDATE #temp SET states=-1,states_text='颜色编码+尺码编码重复'
FROM #temp a
INNER JOIN sub b ON a.styleid=b.styleid and a.colorid=b.colorid and a.sizeid=b.sizeid
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1'

UPDATE #temp SET states=-1,states_text='款式编码不能为空' WHERE ISNULL(styleid,'')='';
UPDATE #temp SET states=-1,states_text='颜色编码不能为空' WHERE ISNULL(colorid,'')='';
UPDATE #temp SET states=-1,states_text='尺码编码不能为空' WHERE ISNULL(sizeid,'')='';

UPDATE #temp SET states=-1,states_text='货号不存在' WHERE ISNULL(clothing_id,'')='';
UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='尺码编码不存在' WHERE ISNULL(issizeid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')=''
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')='';

--分货款
UPDATE #temp SET states=-1,states_text='不是分货款'
FROM #temp a where a.style_id not in(select aa.style_id from u_fh_fhstyle aa);

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");

            // No parameters are bound because the SQL names none.
            db.Execute(cmdText.ToString(), new { });

        }

        /// <summary>
        /// Same as CheckVirtualFHManagerItem without the distribution type: the duplicate key is
        /// region, style, color and size, and no type check runs.
        /// </summary>
        public void CheckVirtualFHManager(DbBase db, string invalid_temp, string temp_excel, string code, string flag, string tmp)
        {
            StringBuilder cmdText = new StringBuilder();
            //重新组装临时表
            if (flag == "2")
            {
                // Keeps 分货仓编码, 区域编码, 款式编码 and 颜色编码. The remaining columns become size rows with
                // 分货数量.
                cmdText.AppendLine(string.Format(@"
DECLARE @sql VARCHAR(8000)
SELECT @sql=isnull(@sql+',','')+quotename(Name)
FROM {2}.sys.syscolumns
WHERE ID=object_id('{0}')AND Name NOT IN('分货仓编码','区域编码','款式编码','颜色编码')
ORDER BY Colid
SET @sql='select [分货仓编码],[区域编码],[款式编码],[颜色编码],[尺码编码],[分货数量] INTO {1} from {0} unpivot ([分货数量] for [尺码编码] in('+@sql+'))b'
exec(@sql)
", temp_excel, tmp, CloudHelper.TempDB()));
                // Later SQL reads the unpivoted rows.
                temp_excel = tmp;
            }

            // The CTE gives every row states 0 before the lookups appended next.
            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    分货仓编码 AS setdepotid,
    区域编码 AS getdepotid,
    款式编码 AS styleid,
    颜色编码 AS colorid,
    尺码编码 AS sizeid,
    分货数量 AS nums
    FROM {0} a
)", temp_excel));




            // Region codes match c_hr_virtual_regiondpt.code; the region id is kept as getdepot_id
            // and its name as getdepotname. Check order is: duplicates, enabled states, empty
            // codes, missing codes, the u_fh_fhstyle list, the c_hr_first_fh sending depot, and
            // last the enabled virtual region.
            cmdText.AppendLine(@"
SELECT 
b.states AS style_states,
c.states AS color_states,
f.states AS stycol_states,
ss.states AS stysize_states,
d.states AS setdepot_states,
g.states AS getdepot_states,
b.styleid as isstyleid,
c.colorid AS iscolorid,
s.id AS issizeid,
f.id as isstylecolor,
ss.id as isstylesize,
d.depotid as issetdepotid,
g.code as isgetdepotid,
e.id AS issub,
a.*,
b.s_name as stylename,
c.colorname as colorname,
d.s_name as setdepotname,
g.name as getdepotname,
d.id as setdepot_id,
g.id as getdepot_id,
b.id as style_id,
c.id as color_id,
clo.id as clothing_id,
s.sizename,
clo.clothingid
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_color c on a.colorid=c.colorid
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on a.sizeid=s.sizeid
LEFT JOIN b_stylesubs ss on ss.style_id=b.id AND ss.size_id=s.id
LEFT JOIN b_depot d on a.setdepotid=d.depotid
LEFT JOIN c_hr_virtual_regiondpt g on a.getdepotid=g.code
LEFT JOIN b_clothing clo on(clo.style_id=b.id and clo.color_id=c.id and clo.size_id=s.id)
LEFT JOIN c_hr_first_fhsub e on e.regiondpt_id=g.id and e.clothing_id=clo.id and e.code=@code;

WITH sub AS
(
    SELECT getdepotid,styleid,colorid,sizeid,COUNT(1) AS nums
    FROM #temp
    GROUP BY getdepotid,styleid,colorid,sizeid
)
UPDATE #temp SET states=-1,states_text='区域编码+颜色编码+尺码编码重复'
FROM #temp a
INNER JOIN sub b ON a.getdepotid=b.getdepotid and a.styleid=b.styleid and a.colorid=b.colorid and a.sizeid=b.sizeid
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='分货仓未启用' WHERE ISNULL(setdepot_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='区域未启用' WHERE ISNULL(getdepot_states,'0')!='1'

UPDATE #temp SET states=-1,states_text='分货仓编码不能为空' WHERE ISNULL(setdepotid,'')='';
UPDATE #temp SET states=-1,states_text='区域仓编码不能为空' WHERE ISNULL(getdepotid,'')='';
UPDATE #temp SET states=-1,states_text='款式编码不能为空' WHERE ISNULL(styleid,'')='';
UPDATE #temp SET states=-1,states_text='颜色编码不能为空' WHERE ISNULL(colorid,'')='';
UPDATE #temp SET states=-1,states_text='尺码编码不能为空' WHERE ISNULL(sizeid,'')='';

UPDATE #temp SET states=-1,states_text='货号不存在' WHERE ISNULL(clothing_id,'')='';
UPDATE #temp SET states=-1,states_text='分货仓编码不存在' WHERE ISNULL(issetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='区域编码不存在' WHERE ISNULL(isgetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='尺码编码不存在' WHERE ISNULL(issizeid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')=''
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')='';

--分货款
UPDATE #temp SET states=-1,states_text='不是分货款'
FROM #temp a where a.style_id not in(select aa.style_id from u_fh_fhstyle aa);

--EXCEL发货地是否匹配主表里的发货地
WITH sub AS
(
    SELECT aa.setdepot_id
    FROM c_hr_first_fh aa
    where aa.id=@code
)
UPDATE #temp SET states=-1,states_text='分货仓不匹配'
FROM #temp a
LEFT JOIN sub b ON a.setdepot_id=b.setdepot_id
WHERE b.setdepot_id IS NULL;

--EXCEL收货地是否是启用状态的区域
WITH sub AS
(
    SELECT aa.id depot_id
    FROM c_hr_virtual_regiondpt aa
    where aa.states=1
)
UPDATE #temp SET states=-1,states_text='收货地不是虚拟区域或者状态未启用'
FROM #temp a
LEFT JOIN sub b ON a.getdepot_id=b.depot_id
WHERE b.depot_id IS NULL;

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");


            // Binds code to @code for the line join and the c_hr_first_fh header lookup.
            db.Execute(cmdText.ToString(), new { code });



        }

        /// <summary>
        /// Recovery version of CheckVirtualFHManagerItem. 回收仓编码 is the sending depot and 回收数量 the
        /// quantity. The type list, style list, c_hr_first_fh header and virtual-region checks are
        /// the same.
        /// </summary>
        public void CheckVirtualFHHSItem(DbBase db, string invalid_temp, string temp_excel, string code, string flag, string tmp)
        {
            StringBuilder cmdText = new StringBuilder();
            //重新组装临时表
            if (flag == "2")
            {
                // Keeps type, recovery depot, region, style and color, so the type is copied onto
                // each size row.
                cmdText.AppendLine(string.Format(@"
DECLARE @sql VARCHAR(8000)
SELECT @sql=isnull(@sql+',','')+quotename(Name)
FROM {2}.sys.syscolumns
WHERE ID=object_id('{0}')AND Name NOT IN('分货类型','回收仓编码','区域编码','款式编码','颜色编码')
ORDER BY Colid
SET @sql='select [分货类型],[回收仓编码],[区域编码],[款式编码],[颜色编码],[尺码编码],[回收数量] INTO {1} from {0} unpivot ([回收数量] for [尺码编码] in('+@sql+'))b'
exec(@sql)
", temp_excel, tmp, CloudHelper.TempDB()));
                // The rest of the batch reads the unpivoted table.
                temp_excel = tmp;
            }

            // A region whose states is not 1 first gets '虚拟区域未启用'. The final region check then
            // overwrites that with '不是虚拟区域或者状态未启用', so that second text is what the caller sees.
            cmdText.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    分货类型 AS itemtype,
    回收仓编码 AS setdepotid,
    区域编码 AS getdepotid,
    款式编码 AS styleid,
    颜色编码 AS colorid,
    尺码编码 AS sizeid,
    回收数量 AS nums
    FROM " + temp_excel + @" a
) 
SELECT 
b.states AS style_states,
c.states AS color_states,
f.states AS stycol_states,
ss.states AS stysize_states,
d.states AS setdepot_states,
g.states AS getdepot_states,
b.styleid as isstyleid,
c.colorid AS iscolorid,
s.id AS issizeid,
f.id as isstylecolor,
ss.id as isstylesize,
d.depotid as issetdepotid,
g.code as isgetdepotid,
e.id AS issub,
a.*,
b.s_name as stylename,
c.colorname as colorname,
d.s_name as setdepotname,
g.name as getdepotname,
d.id as setdepot_id,
g.id as getdepot_id,
b.id as style_id,
c.id as color_id,
clo.id as clothing_id,
s.sizename,
clo.clothingid
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_color c on a.colorid=c.colorid
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on a.sizeid=s.sizeid
LEFT JOIN b_stylesubs ss on ss.style_id=b.id AND ss.size_id=s.id
LEFT JOIN b_depot d on a.setdepotid=d.depotid
LEFT JOIN c_hr_virtual_regiondpt g on a.getdepotid=g.code
LEFT JOIN b_clothing clo on(clo.style_id=b.id and clo.color_id=c.id and clo.size_id=s.id)
LEFT JOIN c_hr_first_fhsub e on e.regiondpt_id=g.id and e.clothing_id=clo.id and e.code=@code;

WITH sub AS
(
    SELECT itemtype,getdepotid,styleid,colorid,sizeid,COUNT(1) AS nums
    FROM #temp
    GROUP BY itemtype,getdepotid,styleid,colorid,sizeid
)
UPDATE #temp SET states=-1,states_text='分货类型+区域编码+颜色编码+尺码编码重复'
FROM #temp a
INNER JOIN sub b ON a.itemtype=b.itemtype and a.getdepotid=b.getdepotid and a.styleid=b.styleid and a.colorid=b.colorid and a.sizeid=b.sizeid
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='回收仓未启用' WHERE ISNULL(setdepot_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='虚拟区域未启用' WHERE ISNULL(getdepot_states,'0')!='1'

UPDATE #temp SET states=-1,states_text='回收仓编码不能为空' WHERE ISNULL(setdepotid,'')='';
UPDATE #temp SET states=-1,states_text='区域编码不能为空' WHERE ISNULL(getdepotid,'')='';
UPDATE #temp SET states=-1,states_text='款式编码不能为空' WHERE ISNULL(styleid,'')='';
UPDATE #temp SET states=-1,states_text='颜色编码不能为空' WHERE ISNULL(colorid,'')='';
UPDATE #temp SET states=-1,states_text='尺码编码不能为空' WHERE ISNULL(sizeid,'')='';

UPDATE #temp SET states=-1,states_text='货号不存在' WHERE ISNULL(clothing_id,'')='';
UPDATE #temp SET states=-1,states_text='回收仓编码不存在' WHERE ISNULL(issetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='区域编码不存在' WHERE ISNULL(isgetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='尺码编码不存在' WHERE ISNULL(issizeid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')=''
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')='';

--分货类型
UPDATE #temp SET states=-1,states_text='分货类型必须为 订货备量 补货备量 铺货备量'
FROM #temp a where a.itemtype not in('订货备量','补货备量','铺货备量');

--分货款
UPDATE #temp SET states=-1,states_text='不是分货款'
FROM #temp a where a.style_id not in(select aa.style_id from u_fh_fhstyle aa);

--EXCEL发货地是否匹配主表里的发货地
WITH sub AS
(
    SELECT aa.setdepot_id
    FROM c_hr_first_fh aa
    where aa.id=@code
)
UPDATE #temp SET states=-1,states_text='回收仓不匹配'
FROM #temp a
LEFT JOIN sub b ON a.setdepot_id=b.setdepot_id
WHERE b.setdepot_id IS NULL;

--EXCEL收货地是否是启用状态的区域
WITH sub AS
(
    SELECT aa.id depot_id
    FROM c_hr_virtual_regiondpt aa
    where aa.states=1
)
UPDATE #temp SET states=-1,states_text='不是虚拟区域或者状态未启用'
FROM #temp a
LEFT JOIN sub b ON a.getdepot_id=b.depot_id
WHERE b.depot_id IS NULL;

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");


            // Binds code to @code for the line join and the header lookup.
            db.Execute(cmdText.ToString(), new { code });



        }

        /// <summary>
        /// Same as CheckVirtualFHHSItem without the type column: the duplicate key drops itemtype
        /// and no type check runs.
        /// </summary>
        public void CheckVirtualFHHS(DbBase db, string invalid_temp, string temp_excel, string code, string flag, string tmp)
        {
            StringBuilder cmdText = new StringBuilder();
            // Only flag "2" triggers the unpivot; otherwise temp_excel is read as it is.
            if (flag == "2")
            {
                // Keeps the recovery depot, region, style and color, and makes each other column a
                // (尺码编码, 回收数量) row.
                cmdText.AppendLine(string.Format(@"
DECLARE @sql VARCHAR(8000)
SELECT @sql=isnull(@sql+',','')+quotename(Name)
FROM {2}.sys.syscolumns
WHERE ID=object_id('{0}')AND Name NOT IN('回收仓编码','区域编码','款式编码','颜色编码')
ORDER BY Colid
SET @sql='select [回收仓编码],[区域编码],[款式编码],[颜色编码],[尺码编码],[回收数量] INTO {1} from {0} unpivot ([回收数量] for [尺码编码] in('+@sql+'))b'
exec(@sql)
", temp_excel, tmp, CloudHelper.TempDB()));
                // The checks below read the unpivoted table.
                temp_excel = tmp;
            }

            // As in CheckVirtualFHManager, the style must be in u_fh_fhstyle, and the recovery
            // depot must equal the sending depot of the c_hr_first_fh header identified by @code.
            cmdText.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    回收仓编码 AS setdepotid,
    区域编码 AS getdepotid,
    款式编码 AS styleid,
    颜色编码 AS colorid,
    尺码编码 AS sizeid,
    回收数量 AS nums
    FROM " + temp_excel + @" a
) 
SELECT 
b.states AS style_states,
c.states AS color_states,
f.states AS stycol_states,
ss.states AS stysize_states,
d.states AS setdepot_states,
g.states AS getdepot_states,
b.styleid as isstyleid,
c.colorid AS iscolorid,
s.id AS issizeid,
f.id as isstylecolor,
ss.id as isstylesize,
d.depotid as issetdepotid,
g.code as isgetdepotid,
e.id AS issub,
a.*,
b.s_name as stylename,
c.colorname as colorname,
d.s_name as setdepotname,
g.name as getdepotname,
d.id as setdepot_id,
g.id as getdepot_id,
b.id as style_id,
c.id as color_id,
clo.id as clothing_id,
s.sizename,
clo.clothingid
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_color c on a.colorid=c.colorid
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on a.sizeid=s.sizeid
LEFT JOIN b_stylesubs ss on ss.style_id=b.id AND ss.size_id=s.id
LEFT JOIN b_depot d on a.setdepotid=d.depotid
LEFT JOIN c_hr_virtual_regiondpt g on a.getdepotid=g.code
LEFT JOIN b_clothing clo on(clo.style_id=b.id and clo.color_id=c.id and clo.size_id=s.id)
LEFT JOIN c_hr_first_fhsub e on e.regiondpt_id=g.id and e.clothing_id=clo.id and e.code=@code;

WITH sub AS
(
    SELECT getdepotid,styleid,colorid,sizeid,COUNT(1) AS nums
    FROM #temp
    GROUP BY getdepotid,styleid,colorid,sizeid
)
UPDATE #temp SET states=-1,states_text='区域编码+颜色编码+尺码编码重复'
FROM #temp a
INNER JOIN sub b ON a.getdepotid=b.getdepotid and a.styleid=b.styleid and a.colorid=b.colorid and a.sizeid=b.sizeid
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='回收仓未启用' WHERE ISNULL(setdepot_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='虚拟区域未启用' WHERE ISNULL(getdepot_states,'0')!='1'

UPDATE #temp SET states=-1,states_text='回收仓编码不能为空' WHERE ISNULL(setdepotid,'')='';
UPDATE #temp SET states=-1,states_text='区域编码不能为空' WHERE ISNULL(getdepotid,'')='';
UPDATE #temp SET states=-1,states_text='款式编码不能为空' WHERE ISNULL(styleid,'')='';
UPDATE #temp SET states=-1,states_text='颜色编码不能为空' WHERE ISNULL(colorid,'')='';
UPDATE #temp SET states=-1,states_text='尺码编码不能为空' WHERE ISNULL(sizeid,'')='';

UPDATE #temp SET states=-1,states_text='货号不存在' WHERE ISNULL(clothing_id,'')='';
UPDATE #temp SET states=-1,states_text='回收仓编码不存在' WHERE ISNULL(issetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='区域编码不存在' WHERE ISNULL(isgetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='尺码编码不存在' WHERE ISNULL(issizeid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')=''
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')='';


--分货款
UPDATE #temp SET states=-1,states_text='不是分货款'
FROM #temp a where a.style_id not in(select aa.style_id from u_fh_fhstyle aa);

--EXCEL发货地是否匹配主表里的发货地
WITH sub AS
(
    SELECT aa.setdepot_id
    FROM c_hr_first_fh aa
    where aa.id=@code
)
UPDATE #temp SET states=-1,states_text='回收仓不匹配'
FROM #temp a
LEFT JOIN sub b ON a.setdepot_id=b.setdepot_id
WHERE b.setdepot_id IS NULL;

--EXCEL收货地是否是启用状态的区域
WITH sub AS
(
    SELECT aa.id depot_id
    FROM c_hr_virtual_regiondpt aa
    where aa.states=1
)
UPDATE #temp SET states=-1,states_text='不是虚拟区域或者状态未启用'
FROM #temp a
LEFT JOIN sub b ON a.getdepot_id=b.depot_id
WHERE b.depot_id IS NULL;

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");


            // Binds code to @code.
            db.Execute(cmdText.ToString(), new { code });



        }

        /// <summary>
        /// Checks a virtual-region adjustment sheet without unpivoting. Both 发货地编码 and 收货地编码 are
        /// looked up in c_hr_virtual_regiondpt by code.
        /// </summary>
        public void CheckVirtualFHTZ(DbBase db, string invalid_temp, string temp_excel, string code)
        {
            StringBuilder cmdText = new StringBuilder();
            // Sending (d) and receiving (g) both join c_hr_virtual_regiondpt. setdepot_id is
            // therefore a region id, and it is compared with setdepot_id of the c_hr_first_fh
            // header. Unlike CheckVirtualFHManager, no u_fh_fhstyle check runs.
            cmdText.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    发货地编码 AS setdepotid,
    收货地编码 AS getdepotid,
    款式编码 AS styleid,
    颜色编码 AS colorid,
    尺码编码 AS sizeid,
    调整数量 AS nums
    FROM " + temp_excel + @" a
) 
SELECT 
b.states AS style_states,
c.states AS color_states,
f.states AS stycol_states,
ss.states AS stysize_states,
d.states AS setdepot_states,
g.states AS getdepot_states,
b.styleid as isstyleid,
c.colorid AS iscolorid,
s.id AS issizeid,
f.id as isstylecolor,
ss.id as isstylesize,
d.code as issetdepotid,
g.code as isgetdepotid,
e.id AS issub,
a.*,
b.s_name as stylename,
c.colorname as colorname,
d.name as setdepotname,
g.name as getdepotname,
d.id as setdepot_id,
g.id as getdepot_id,
b.id as style_id,
c.id as color_id,
clo.id as clothing_id,
s.sizename,
clo.clothingid
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_color c on a.colorid=c.colorid
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on a.sizeid=s.sizeid
LEFT JOIN b_stylesubs ss on ss.style_id=b.id AND ss.size_id=s.id
LEFT JOIN c_hr_virtual_regiondpt d on a.setdepotid=d.code
LEFT JOIN c_hr_virtual_regiondpt g on a.getdepotid=g.code
LEFT JOIN b_clothing clo on(clo.style_id=b.id and clo.color_id=c.id and clo.size_id=s.id)
LEFT JOIN c_hr_first_fhsub e on e.regiondpt_id=g.id and e.clothing_id=clo.id and e.code=@code;

WITH sub AS
(
    SELECT getdepotid,styleid,colorid,sizeid,COUNT(1) AS nums
    FROM #temp
    GROUP BY getdepotid,styleid,colorid,sizeid
)
UPDATE #temp SET states=-1,states_text='收货地编码+颜色编码+尺码编码重复'
FROM #temp a
INNER JOIN sub b ON a.getdepotid=b.getdepotid and a.styleid=b.styleid and a.colorid=b.colorid and a.sizeid=b.sizeid
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='发货地未启用' WHERE ISNULL(setdepot_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='收货地未启用' WHERE ISNULL(getdepot_states,'0')!='1'

UPDATE #temp SET states=-1,states_text='发货地编码不能为空' WHERE ISNULL(setdepotid,'')='';
UPDATE #temp SET states=-1,states_text='收货地编码不能为空' WHERE ISNULL(getdepotid,'')='';
UPDATE #temp SET states=-1,states_text='款式编码不能为空' WHERE ISNULL(styleid,'')='';
UPDATE #temp SET states=-1,states_text='颜色编码不能为空' WHERE ISNULL(colorid,'')='';
UPDATE #temp SET states=-1,states_text='尺码编码不能为空' WHERE ISNULL(sizeid,'')='';

UPDATE #temp SET states=-1,states_text='货号不存在' WHERE ISNULL(clothing_id,'')='';
UPDATE #temp SET states=-1,states_text='发货地编码不存在' WHERE ISNULL(issetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='收货地编码不存在' WHERE ISNULL(isgetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='尺码编码不存在' WHERE ISNULL(issizeid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')=''
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')='';

--EXCEL发货地是否匹配主表里的发货地
WITH sub AS
(
    SELECT aa.setdepot_id
    FROM c_hr_first_fh aa
    where aa.id=@code
)
UPDATE #temp SET states=-1,states_text='发货地不匹配'
FROM #temp a
LEFT JOIN sub b ON a.setdepot_id=b.setdepot_id
WHERE b.setdepot_id IS NULL;

--EXCEL收货地是否是启用状态的区域
WITH sub AS
(
    SELECT aa.id depot_id
    FROM c_hr_virtual_regiondpt aa
    where aa.states=1
)
UPDATE #temp SET states=-1,states_text='收货地不是虚拟区域或者状态未启用'
FROM #temp a
LEFT JOIN sub b ON a.getdepot_id=b.depot_id
WHERE b.depot_id IS NULL;

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");
            // Binds code to @code.
            db.Execute(cmdText.ToString(), new { code });
        }
        #endregion

        #region 二批发货单
        /// <summary>
        /// 区域款式明细
        /// </summary>
        public void CheckSecondFHStyle(DbBase db, string invalid_temp, string temp_excel, string code, string flag, string tmp)
        {
            // Batch for second-level distribution. The sending side 区域仓编码 and the receiving side
            // 收货地编码 are both b_depot codes.
            StringBuilder cmdText = new StringBuilder();
            //重新组装临时表
            if (flag == "2")
            {
                // Keeps the two depot codes, style and color. Other columns become size rows with
                // 分货数量.
                cmdText.AppendLine(string.Format(@"
DECLARE @sql VARCHAR(8000)
SELECT @sql=isnull(@sql+',','')+quotename(Name)
FROM {2}.sys.syscolumns
WHERE ID=object_id('{0}')AND Name NOT IN('区域仓编码','收货地编码','款式编码','颜色编码')
ORDER BY Colid
SET @sql='select [区域仓编码],[收货地编码],[款式编码],[颜色编码],[尺码编码],[分货数量] INTO {1} from {0} unpivot ([分货数量] for [尺码编码] in('+@sql+'))b'
exec(@sql)
", temp_excel, tmp, CloudHelper.TempDB()));
                // Later statements read tmp.
                temp_excel = tmp;
            }

            // The CTE is followed directly by the lookup block appended next.
            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    区域仓编码 AS setdepotid,
    收货地编码 AS getdepotid,
    款式编码 AS styleid,
    颜色编码 AS colorid,
    尺码编码 AS sizeid,
    分货数量 AS nums
    FROM {0} a
)", temp_excel));




            // The sending depot must equal setdepot_id of the u_fh_quota header. The last check
            // then needs the receiving depot listed in u_fh_regiondptsub under a u_fh_regiondpt
            // whose depot_id is this row's sending depot, so each pair is checked together.
            // Example: region depot R has shops S1 and S2, so a row R→S3 ends as '收货地不是区域仓下的店铺'.
            cmdText.AppendLine(@"
SELECT 
b.states AS style_states,
c.states AS color_states,
f.states AS stycol_states,
ss.states AS stysize_states,
d.states AS setdepot_states,
g.states AS getdepot_states,
b.styleid as isstyleid,
c.colorid AS iscolorid,
s.id AS issizeid,
f.id as isstylecolor,
ss.id as isstylesize,
d.depotid as issetdepotid,
g.depotid as isgetdepotid,
e.id AS issub,
a.*,
b.s_name as stylename,
c.colorname as colorname,
d.s_name as setdepotname,
g.s_name as getdepotname,
d.id as setdepot_id,
g.id as getdepot_id,
b.id as style_id,
c.id as color_id,
clo.id as clothing_id,
s.sizename,
clo.clothingid
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_color c on a.colorid=c.colorid
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on a.sizeid=s.sizeid
LEFT JOIN b_stylesubs ss on ss.style_id=b.id AND ss.size_id=s.id
LEFT JOIN b_depot d on a.setdepotid=d.depotid
LEFT JOIN b_depot g on a.getdepotid=g.depotid
LEFT JOIN b_clothing clo on(clo.style_id=b.id and clo.color_id=c.id and clo.size_id=s.id)
LEFT JOIN u_fh_quotasub e on e.depot_id=g.id and e.clothing_id=clo.id and e.code=@code;

WITH sub AS
(
    SELECT getdepotid,styleid,colorid,sizeid,COUNT(1) AS nums
    FROM #temp
    GROUP BY getdepotid,styleid,colorid,sizeid
)
UPDATE #temp SET states=-1,states_text='收货地编码+款式编码+颜色编码+尺码编码重复'
FROM #temp a
INNER JOIN sub b ON a.getdepotid=b.getdepotid and a.styleid=b.styleid and a.colorid=b.colorid and a.sizeid=b.sizeid
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='区域仓未启用' WHERE ISNULL(setdepot_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='收货地未启用' WHERE ISNULL(getdepot_states,'0')!='1'

UPDATE #temp SET states=-1,states_text='区域仓编码不能为空' WHERE ISNULL(setdepotid,'')='';
UPDATE #temp SET states=-1,states_text='收货地编码不能为空' WHERE ISNULL(getdepotid,'')='';
UPDATE #temp SET states=-1,states_text='款式编码不能为空' WHERE ISNULL(styleid,'')='';
UPDATE #temp SET states=-1,states_text='颜色编码不能为空' WHERE ISNULL(colorid,'')='';
UPDATE #temp SET states=-1,states_text='尺码编码不能为空' WHERE ISNULL(sizeid,'')='';

UPDATE #temp SET states=-1,states_text='货号不存在' WHERE ISNULL(clothing_id,'')='';
UPDATE #temp SET states=-1,states_text='区域仓编码不存在' WHERE ISNULL(issetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='收货地编码不存在' WHERE ISNULL(isgetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='尺码编码不存在' WHERE ISNULL(issizeid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')=''
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')='';

--EXCEL发货地是否匹配主表里的发货地
WITH sub AS
(
    SELECT aa.setdepot_id
    FROM u_fh_quota aa
    where aa.id=@code
)
UPDATE #temp SET states=-1,states_text='EXCEL区域仓与单据区域仓不匹配'
FROM #temp a
LEFT JOIN sub b ON a.setdepot_id=b.setdepot_id
WHERE b.setdepot_id IS NULL;

--EXCEL收货地是否是区域仓下的店铺
WITH sub AS
(
    SELECT bb.depot_id as setdepot_id,aa.depot_id
    FROM u_fh_regiondptsub aa left join u_fh_regiondpt bb on aa.code=bb.id
)
UPDATE #temp SET states=-1,states_text='收货地不是区域仓下的店铺'
FROM #temp a
LEFT JOIN sub b ON (a.setdepot_id=b.setdepot_id and a.getdepot_id=b.depot_id)
WHERE b.depot_id IS NULL;

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");


            // Binds code to @code for the u_fh_quotasub join and the header lookup.
            db.Execute(cmdText.ToString(), new { code });



        }

        /// <summary>
        /// Checks a second-level sheet where 区域编码 names a virtual region and 收货地编码 a b_depot shop,
        /// plus a distribution type. The document is c_hr_second_fh, identified by code.
        /// </summary>
        public void CheckVirtualSecondFHStyle(DbBase db, string invalid_temp, string temp_excel, string code, string flag, string tmp)
        {
            StringBuilder cmdText = new StringBuilder();
            //重新组装临时表
            if (flag == "2")
            {
                // Keeps type, region, receiving code, style and color; the rest become size rows.
                cmdText.AppendLine(string.Format(@"
DECLARE @sql VARCHAR(8000)
SELECT @sql=isnull(@sql+',','')+quotename(Name)
FROM {2}.sys.syscolumns
WHERE ID=object_id('{0}')AND Name NOT IN('分货类型','区域编码','收货地编码','款式编码','颜色编码')
ORDER BY Colid
SET @sql='select [分货类型],[区域编码],[收货地编码],[款式编码],[颜色编码],[尺码编码],[分货数量] INTO {1} from {0} unpivot ([分货数量] for [尺码编码] in('+@sql+'))b'
exec(@sql)
", temp_excel, tmp, CloudHelper.TempDB()));
                // The checks read the unpivoted table.
                temp_excel = tmp;
            }

            // 区域编码 is kept as regioncode. This layout has no sending-depot column.
            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    分货类型 AS itemtype,
    区域编码 AS regioncode,
    收货地编码 AS getdepotid,
    款式编码 AS styleid,
    颜色编码 AS colorid,
    尺码编码 AS sizeid,
    分货数量 AS nums
    FROM {0} a
)", temp_excel));




            // The duplicate key is receiving depot, style, color and size, without the type. The
            // type must be '订货发货', '补货发货' or '铺货发货', a different list from the first-level one.
            // The region id must equal regiondpt_id of the c_hr_second_fh header. Last, the
            // receiving depot must be listed in c_hr_virtual_regiondptsub under that same region.
            cmdText.AppendLine(@"
SELECT 
b.states AS style_states,
c.states AS color_states,
f.states AS stycol_states,
ss.states AS stysize_states,
d.states AS region_states,
g.states AS getdepot_states,
b.styleid as isstyleid,
c.colorid AS iscolorid,
s.id AS issizeid,
f.id as isstylecolor,
ss.id as isstylesize,
d.code as isregioncode,
g.depotid as isgetdepotid,
e.id AS issub,
a.*,
b.s_name as stylename,
c.colorname as colorname,
d.name as regionname,
g.s_name as getdepotname,
d.id as regiondpt_id,
g.id as getdepot_id,
b.id as style_id,
c.id as color_id,
clo.id as clothing_id,
s.sizename,
clo.clothingid
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_color c on a.colorid=c.colorid
LEFT JOIN b_stylesubc f on f.style_id=b.id AND f.color_id=c.id
LEFT JOIN b_size s on a.sizeid=s.sizeid
LEFT JOIN b_stylesubs ss on ss.style_id=b.id AND ss.size_id=s.id
LEFT JOIN c_hr_virtual_regiondpt d on a.regioncode=d.code
LEFT JOIN b_depot g on a.getdepotid=g.depotid
LEFT JOIN b_clothing clo on(clo.style_id=b.id and clo.color_id=c.id and clo.size_id=s.id)
LEFT JOIN c_hr_second_fhsub e on e.depot_id=g.id and e.clothing_id=clo.id and e.code=@code;

WITH sub AS
(
    SELECT getdepotid,styleid,colorid,sizeid,COUNT(1) AS nums
    FROM #temp
    GROUP BY getdepotid,styleid,colorid,sizeid
)
UPDATE #temp SET states=-1,states_text='收货地编码+款式编码+颜色编码+尺码编码重复'
FROM #temp a
INNER JOIN sub b ON a.getdepotid=b.getdepotid and a.styleid=b.styleid and a.colorid=b.colorid and a.sizeid=b.sizeid
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='颜色未启用' WHERE ISNULL(color_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式颜色未启用' WHERE ISNULL(stycol_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式尺码未启用' WHERE ISNULL(stysize_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='区域未启用' WHERE ISNULL(region_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='收货地未启用' WHERE ISNULL(getdepot_states,'0')!='1'

UPDATE #temp SET states=-1,states_text='区域编码不能为空' WHERE ISNULL(regioncode,'')='';
UPDATE #temp SET states=-1,states_text='收货地编码不能为空' WHERE ISNULL(getdepotid,'')='';
UPDATE #temp SET states=-1,states_text='款式编码不能为空' WHERE ISNULL(styleid,'')='';
UPDATE #temp SET states=-1,states_text='颜色编码不能为空' WHERE ISNULL(colorid,'')='';
UPDATE #temp SET states=-1,states_text='尺码编码不能为空' WHERE ISNULL(sizeid,'')='';

UPDATE #temp SET states=-1,states_text='货号不存在' WHERE ISNULL(clothing_id,'')='';
UPDATE #temp SET states=-1,states_text='区域编码不存在' WHERE ISNULL(isregioncode,'')=''
UPDATE #temp SET states=-1,states_text='收货地编码不存在' WHERE ISNULL(isgetdepotid,'')=''
UPDATE #temp SET states=-1,states_text='款式编码不存在' WHERE ISNULL(isstyleid,'')=''
UPDATE #temp SET states=-1,states_text='颜色编码不存在' WHERE ISNULL(iscolorid,'')=''
UPDATE #temp SET states=-1,states_text='尺码编码不存在' WHERE ISNULL(issizeid,'')=''
UPDATE #temp SET states=-1,states_text='款式颜色不存在' WHERE ISNULL(isstylecolor,'')=''
UPDATE #temp SET states=-1,states_text='款式尺码不存在' WHERE ISNULL(isstylesize,'')='';

--分货类型
UPDATE #temp SET states=-1,states_text='分货类型必须为 订货发货 补货发货 铺货发货'
FROM #temp a where a.itemtype not in('订货发货','补货发货','铺货发货');

--分货款
UPDATE #temp SET states=-1,states_text='不是分货款'
FROM #temp a where a.style_id not in(select aa.style_id from u_fh_fhstyle aa);

--EXCEL区域是否匹配主表里的区域
WITH sub AS
(
    SELECT aa.regiondpt_id
    FROM c_hr_second_fh aa
    where aa.id=@code
)
UPDATE #temp SET states=-1,states_text='EXCEL区域与单据区域不匹配'
FROM #temp a
LEFT JOIN sub b ON a.regiondpt_id=b.regiondpt_id
WHERE b.regiondpt_id IS NULL;

--EXCEL收货地是否是区域下的店铺
WITH sub AS
(
    SELECT bb.id as regiondpt_id,aa.depot_id
    FROM c_hr_virtual_regiondptsub aa left join c_hr_virtual_regiondpt bb on aa.code=bb.id
)
UPDATE #temp SET states=-1,states_text='收货地不是区域下的店铺'
FROM #temp a
LEFT JOIN sub b ON (a.regiondpt_id=b.regiondpt_id and a.getdepot_id=b.depot_id)
WHERE b.depot_id IS NULL;

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");


            // Binds code to @code for the c_hr_second_fhsub join and the header lookup.
            db.Execute(cmdText.ToString(), new { code });



        }
        #endregion

        #region EXCEL导入分货单

        /// <summary>
        /// Replaces the style and line rows of u_fh_quota document code with the rows of tablename
        /// at states 0. Those rows must carry style_id, getdepot_id, clothing_id and nums, as
        /// written by CheckFHManager.
        /// </summary>
        public void AddExcelDataFH(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            // The deletes come first, so both merges only insert. The style merge writes one
            // u_fh_quotastyle row per style, with that style's j_price from b_style. The line
            // merge joins back to those new rows to get style_code, so the style merge must run
            // first. Example: rows (R1, SKU a, 3) and (R2, SKU a, 4) of one style give one style
            // row and two line rows keyed by depot and SKU.
            cmdText.AppendFormat(@"
DELETE FROM u_fh_quotastyle WHERE CODE=@code;
DELETE FROM u_fh_quotasub WHERE CODE=@code;

--u_fh_quotastyle
merge into u_fh_quotastyle as t
using
(
    select a.style_id,b.j_price
    from {0} a inner join b_style b on a.style_id=b.id
    where a.states=0
    group by a.style_id,b.j_price
) as s on t.code=@code and t.style_id=s.style_id
when not matched then insert(id,code,style_id,j_price)
values(dbo.func_newid(),@code,s.style_id,s.j_price);

--u_fh_quotasub
merge into u_fh_quotasub as t
using
(
    select a.getdepot_id,a.clothing_id,b.id as style_code,a.nums
    from {0} a inner join u_fh_quotastyle b on a.style_id=b.style_id
    where a.states=0 and b.code=@code
) as s on t.code=@code and t.depot_id=s.getdepot_id and t.clothing_id=s.clothing_id
when not matched then insert(id,code,style_code,depot_id,clothing_id,nums)
values(dbo.func_newid(),@code,s.style_code,s.getdepot_id,s.clothing_id,s.nums);

", tablename);
            // Binds code to @code in the deletes, the merge keys and the inserted values.
            db.Execute(cmdText.ToString(), new { code });
        }
        #endregion

        #region EXCEL导入调整单
        /// <summary>
        /// Same replacement as AddExcelDataFH, plus the document's depot list u_fh_quotadpt,
        /// rebuilt from the distinct receiving depots.
        /// </summary>
        public void AddExcelDataTZ(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            // The depot merge groups by getdepot_id, so three rows for one receiving depot give
            // one u_fh_quotadpt row. Styles and lines follow in the same order as AddExcelDataFH,
            // since lines need the new style ids.
            cmdText.AppendFormat(@"
DELETE FROM u_fh_quotadpt WHERE CODE=@code;
DELETE FROM u_fh_quotastyle WHERE CODE=@code;
DELETE FROM u_fh_quotasub WHERE CODE=@code;

--u_fh_quotadpt
merge into u_fh_quotadpt as t
using
(
    select a.getdepot_id as depot_id
    from {0} a 
    where a.states=0
    group by a.getdepot_id
) as s on t.code=@code and t.depot_id=s.depot_id
when not matched then insert(id,code,depot_id)
values(dbo.func_newid(),@code,s.depot_id);

--u_fh_quotastyle
merge into u_fh_quotastyle as t
using
(
    select a.style_id,b.j_price
    from {0} a inner join b_style b on a.style_id=b.id
    where a.states=0
    group by a.style_id,b.j_price
) as s on t.code=@code and t.style_id=s.style_id
when not matched then insert(id,code,style_id,j_price)
values(dbo.func_newid(),@code,s.style_id,s.j_price);

--u_fh_quotasub
merge into u_fh_quotasub as t
using
(
    select a.getdepot_id,a.clothing_id,b.id as style_code,a.nums
    from {0} a inner join u_fh_quotastyle b on a.style_id=b.style_id
    where a.states=0 and b.code=@code
) as s on t.code=@code and t.depot_id=s.getdepot_id and t.clothing_id=s.clothing_id
when not matched then insert(id,code,style_code,depot_id,clothing_id,nums)
values(dbo.func_newid(),@code,s.style_code,s.getdepot_id,s.clothing_id,s.nums);

", tablename);
            // Binds code to @code.
            db.Execute(cmdText.ToString(), new { code });
        }
        #endregion

        #region 虚拟区域EXCEL导入分货单

        /// <summary>
        /// Replaces the c_hr_first_fhstyle and c_hr_first_fhsub rows of document code with valid
        /// rows. Lines keep itemtype, and regiondpt_id is the virtual region id held in
        /// getdepot_id.
        /// </summary>
        public void AddExcelDataVirtualFHItem(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            // The style list has no price. The line key is region, SKU and type, so one SKU for
            // one region is stored once per type. style_code links each line to the style row just
            // inserted.
            cmdText.AppendFormat(@"
DELETE FROM c_hr_first_fhstyle WHERE CODE=@code;
DELETE FROM c_hr_first_fhsub WHERE CODE=@code;

merge into c_hr_first_fhstyle as t
using
(
    select a.style_id
    from {0} a inner join b_style b on a.style_id=b.id
    where a.states=0
    group by a.style_id
) as s on t.code=@code and t.style_id=s.style_id
when not matched then insert(id,code,style_id)
values(dbo.func_newid(),@code,s.style_id);

merge into c_hr_first_fhsub as t
using
(
    select a.getdepot_id,a.clothing_id,b.id as style_code,a.nums,b.style_id,a.itemtype
    from {0} a inner join c_hr_first_fhstyle b on a.style_id=b.style_id
    where a.states=0 and b.code=@code
) as s on t.code=@code and t.regiondpt_id=s.getdepot_id and t.clothing_id=s.clothing_id and t.itemtype=s.itemtype
when not matched then insert(id,code,style_code,regiondpt_id,style_id,clothing_id,nums,itemtype)
values(dbo.func_newid(),@code,s.style_code,s.getdepot_id,s.style_id,s.clothing_id,s.nums,itemtype);

", tablename);
            // Binds code to @code.
            db.Execute(cmdText.ToString(), new { code });
        }

        /// <summary>
        /// Replaces the lines of c_hr_virtual_indent document code and stores their total quantity
        /// on that header.
        /// </summary>
        public void AddExcelDataVirtualRegionIndent(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            // Inserts one line per valid row without a merge. The header update sums nums over the
            // document's lines, so rows of 3 and 5 give znums 8. Because of the LEFT JOIN, a
            // document left with no lines gets znums NULL rather than 0.
            cmdText.AppendFormat(@"
DELETE FROM c_hr_virtual_indentsub WHERE CODE=@code;
insert into c_hr_virtual_indentsub(id,code,style_id,clothing_id,nums)
select dbo.func_newid(),@code,a.style_id,a.clothing_id,a.nums
from {0} a
where a.states=0;

update a set a.znums=b.nums 
from c_hr_virtual_indent a left join
(
	select aa.code,sum(aa.nums) as nums
	from c_hr_virtual_indentsub aa
	group by aa.code
)b on a.id=b.code
where a.id=@code

", tablename);
            // Binds code to @code.
            db.Execute(cmdText.ToString(), new { code });
        }

        /// <summary>
        /// Adds scanned quantities to the boxes of u_outindent document code and creates boxes that
        /// do not exist yet. Nothing is deleted first, so repeated imports add their quantities on
        /// top of earlier ones.
        /// </summary>
        public void AddExcelDataBoxScanTHSH(DbBase db, string tablename, string code,string username)
        {

            StringBuilder cmdText = new StringBuilder();
            // Box merge: valid rows are crossed with the u_outindent header, one source row per
            // box. A new u_tmbox row gets code bill+'-'+box, states, chk_sure and sure 0, dtype 7
            // and username; an existing box gets only its update stamp. No header with id code
            // means no boxes. SKU merge sums nums per box and SKU, cast to int, and adds them to
            // get_nums, so 4 stored plus 3 imported gives 7. Each box's znums is then reset to its
            // get_nums total, or 0 with no lines.
            cmdText.AppendFormat(@"

merge into u_tmbox as aa
using(
    select cast(a.boxid as varchar(50)) as boxid,b.code as bill,b.depot_id 
    from {0} a,u_outindent b 
    where b.id=@code and a.states=0
    group by a.boxid,b.code,b.depot_id 
)as bb on(aa.cz_id=@code and aa.sellbox=bb.boxid)
when not matched then insert(id,states,code,bill,cz_id,sellbox,dtype,depot_id,chk_sure,sure,cr_date,cr_name)
values(dbo.func_newid(),0,bb.bill+'-'+bb.boxid,bb.bill,@code,bb.boxid,7,bb.depot_id,0,0,getdate(),@username)
when matched then update set aa.update_date=getdate(),aa.update_name=@username;

merge into u_tmboxsub as aa
using(
    select b.id as code,a.clothing_id,sum(cast(a.nums as int)) as nums
    from {0} a inner join u_tmbox b on a.boxid=b.sellbox
    where b.cz_id=@code and a.states=0
    group by b.id,a.clothing_id
)as bb on(aa.code=bb.code and aa.clothing_id=bb.clothing_id)
when not matched then insert(id,code,clothing_id,get_nums,update_date)
values(dbo.func_newid(),bb.code,bb.clothing_id,bb.nums,getdate())
when matched then update set aa.get_nums=isnull(aa.get_nums,0)+isnull(bb.nums,0);

update a set a.znums=isnull(b.nums,0) 
from u_tmbox a left join
(
	select aa.code,sum(aa.get_nums) as nums
	from u_tmboxsub aa
	group by aa.code
)b on a.id=b.code
where a.cz_id=@code

", tablename);
            // Binds code and username. username becomes cr_name on new boxes and update_name on
            // existing ones.
            db.Execute(cmdText.ToString(), new { code, username });
        }

        /// <summary>
        /// Returns the u_outindent row whose id is code: the same header AddExcelDataBoxScanTHSH
        /// reads bill and depot_id from.
        /// </summary>
        public DbObject getItem3(DbBase db ,string code)
        {
            string cmdText = "select * from u_outindent where id=@code";
            return db.QueryItem(cmdText, new { code });
        }

        /// <summary>
        /// Same as AddExcelDataVirtualFHItem without itemtype: lines are keyed by region and SKU
        /// only.
        /// </summary>
        public void AddExcelDataVirtualFH(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            // Deleting first leaves both merges insert-only. When tablename comes from
            // CheckVirtualFHManager, any two rows with the same region and SKU were already marked
            // as repeats and so are not read here.
            cmdText.AppendFormat(@"
DELETE FROM c_hr_first_fhstyle WHERE CODE=@code;
DELETE FROM c_hr_first_fhsub WHERE CODE=@code;

merge into c_hr_first_fhstyle as t
using
(
    select a.style_id
    from {0} a inner join b_style b on a.style_id=b.id
    where a.states=0
    group by a.style_id
) as s on t.code=@code and t.style_id=s.style_id
when not matched then insert(id,code,style_id)
values(dbo.func_newid(),@code,s.style_id);

merge into c_hr_first_fhsub as t
using
(
    select a.getdepot_id,a.clothing_id,b.id as style_code,a.nums,b.style_id
    from {0} a inner join c_hr_first_fhstyle b on a.style_id=b.style_id
    where a.states=0 and b.code=@code
) as s on t.code=@code and t.regiondpt_id=s.getdepot_id and t.clothing_id=s.clothing_id
when not matched then insert(id,code,style_code,regiondpt_id,style_id,clothing_id,nums)
values(dbo.func_newid(),@code,s.style_code,s.getdepot_id,s.style_id,s.clothing_id,s.nums);

", tablename);
            // Binds code to @code.
            db.Execute(cmdText.ToString(), new { code });
        }

        /// <summary>
        /// Same as AddExcelDataVirtualFH, plus c_hr_first_fhdpt, which lists the distinct receiving
        /// regions of the document.
        /// </summary>
        public void AddExcelDataVirtualTZ(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            // The region list groups by getdepot_id, the region id that CheckVirtualFHTZ writes,
            // and stores it as regiondpt_id. The three merges then run in the order depots,
            // styles, lines.
            cmdText.AppendFormat(@"
DELETE FROM c_hr_first_fhdpt WHERE CODE=@code;
DELETE FROM c_hr_first_fhstyle WHERE CODE=@code;
DELETE FROM c_hr_first_fhsub WHERE CODE=@code;

merge into c_hr_first_fhdpt as t
using
(
    select a.getdepot_id as regiondpt_id
    from {0} a 
    where a.states=0
    group by a.getdepot_id
) as s on t.code=@code and t.regiondpt_id=s.regiondpt_id
when not matched then insert(id,code,regiondpt_id)
values(dbo.func_newid(),@code,s.regiondpt_id);

merge into c_hr_first_fhstyle as t
using
(
    select a.style_id
    from {0} a inner join b_style b on a.style_id=b.id
    where a.states=0
    group by a.style_id
) as s on t.code=@code and t.style_id=s.style_id
when not matched then insert(id,code,style_id)
values(dbo.func_newid(),@code,s.style_id);

merge into c_hr_first_fhsub as t
using
(
    select a.getdepot_id,a.clothing_id,b.id as style_code,a.nums,b.style_id
    from {0} a inner join c_hr_first_fhstyle b on a.style_id=b.style_id
    where a.states=0 and b.code=@code
) as s on t.code=@code and t.regiondpt_id=s.getdepot_id and t.clothing_id=s.clothing_id
when not matched then insert(id,code,style_code,regiondpt_id,style_id,clothing_id,nums)
values(dbo.func_newid(),@code,s.style_code,s.getdepot_id,s.style_id,s.clothing_id,s.nums);

", tablename);
            // Binds code to @code.
            db.Execute(cmdText.ToString(), new { code });
        }


        /// <summary>
        /// Rebuilds the depot list, styles and lines of a u_fh_quota document from valid rows. The
        /// SQL matches AddExcelDataTZ apart from the order of the three deletes, which all run
        /// before any merge.
        /// </summary>
        public void AddExcelDataSecondFHStyle(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            // getdepot_id is the receiving shop from CheckSecondFHStyle, so u_fh_quotadpt gets one
            // row per shop however many SKUs it receives.
            cmdText.AppendFormat(@"
DELETE FROM u_fh_quotastyle WHERE CODE=@code;
DELETE FROM u_fh_quotasub WHERE CODE=@code;
DELETE FROM u_fh_quotadpt WHERE CODE=@code;

--u_fh_quotadpt
merge into u_fh_quotadpt as t
using
(
    select a.getdepot_id as depot_id
    from {0} a
    where a.states=0
    group by a.getdepot_id
) as s on t.code=@code and t.depot_id=s.depot_id
when not matched then insert(id,code,depot_id)
values(dbo.func_newid(),@code,s.depot_id);

--u_fh_quotastyle
merge into u_fh_quotastyle as t
using
(
    select a.style_id,b.j_price
    from {0} a inner join b_style b on a.style_id=b.id
    where a.states=0
    group by a.style_id,b.j_price
) as s on t.code=@code and t.style_id=s.style_id
when not matched then insert(id,code,style_id,j_price)
values(dbo.func_newid(),@code,s.style_id,s.j_price);

--u_fh_quotasub
merge into u_fh_quotasub as t
using
(
    select a.getdepot_id,a.clothing_id,b.id as style_code,a.nums
    from {0} a inner join u_fh_quotastyle b on a.style_id=b.style_id
    where a.states=0 and b.code=@code
) as s on t.code=@code and t.depot_id=s.getdepot_id and t.clothing_id=s.clothing_id
when not matched then insert(id,code,style_code,depot_id,clothing_id,nums)
values(dbo.func_newid(),@code,s.style_code,s.getdepot_id,s.clothing_id,s.nums);

", tablename);
            // Binds code to @code.
            db.Execute(cmdText.ToString(), new { code });
        }



        /// <summary>
        /// Rebuilds the shop list, styles and typed lines of a c_hr_second_fh document from valid
        /// rows.
        /// </summary>
        public void AddExcelDataVirtualSecondFHStyle(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            // The style source groups by style_id and j_price, but only style_id is inserted.
            // Lines are keyed on type, shop and SKU. CheckVirtualSecondFHStyle marks repeats of
            // shop and SKU regardless of type, so each shop and SKU pair reaches here at most
            // once.
            cmdText.AppendFormat(@"
DELETE FROM c_hr_second_fhstyle WHERE CODE=@code;
DELETE FROM c_hr_second_fhsub WHERE CODE=@code;
DELETE FROM c_hr_second_fhdpt WHERE CODE=@code;

merge into c_hr_second_fhdpt as t
using
(
    select a.getdepot_id as depot_id
    from {0} a
    where a.states=0
    group by a.getdepot_id
) as s on t.code=@code and t.depot_id=s.depot_id
when not matched then insert(id,code,depot_id)
values(dbo.func_newid(),@code,s.depot_id);

merge into c_hr_second_fhstyle as t
using
(
    select a.style_id,b.j_price
    from {0} a inner join b_style b on a.style_id=b.id
    where a.states=0
    group by a.style_id,b.j_price
) as s on t.code=@code and t.style_id=s.style_id
when not matched then insert(id,code,style_id)
values(dbo.func_newid(),@code,s.style_id);

merge into c_hr_second_fhsub as t
using
(
    select a.itemtype,a.getdepot_id,b.style_id,a.clothing_id,b.id as style_code,a.nums
    from {0} a inner join c_hr_second_fhstyle b on a.style_id=b.style_id
    where a.states=0 and b.code=@code
) as s on t.code=@code and t.itemtype=s.itemtype and t.depot_id=s.getdepot_id and t.clothing_id=s.clothing_id
when not matched then insert(id,code,style_code,depot_id,style_id,clothing_id,nums,itemtype)
values(dbo.func_newid(),@code,s.style_code,s.getdepot_id,s.style_id,s.clothing_id,s.nums,itemtype);

", tablename);
            // Binds code to @code.
            db.Execute(cmdText.ToString(), new { code });
        }
        #endregion

        #region EXCEL导入销售计划
        /// <summary>
        /// Checks a yearly sales plan sheet of one row per shop with twelve month columns. Only the
        /// shop is looked up.
        /// </summary>
        public void CheckSalesPlan(DbBase db, string invalid_temp, string temp_excel, string code)
        {
            StringBuilder cmdText = new StringBuilder();
            // Each month cell is cast to DECIMAL(18,6) inside the CTE, so a cell that cannot
            // convert raises an error and stops the whole batch instead of marking a row. A shop
            // code appearing twice marks both rows. A shop missing from b_depot or not enabled
            // gets '店铺未启用或不存在'.
            cmdText.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    [店铺编号] AS depotid,
    CAST([1月] AS DECIMAL(18,6)) AS m1,
    CAST([2月] AS DECIMAL(18,6)) AS m2,
    CAST([3月] AS DECIMAL(18,6)) AS m3,
    CAST([4月] AS DECIMAL(18,6)) AS m4,
    CAST([5月] AS DECIMAL(18,6)) AS m5,
    CAST([6月] AS DECIMAL(18,6)) AS m6,
    CAST([7月] AS DECIMAL(18,6)) AS m7,
    CAST([8月] AS DECIMAL(18,6)) AS m8,
    CAST([9月] AS DECIMAL(18,6)) AS m9,
    CAST([10月] AS DECIMAL(18,6)) AS m10,
    CAST([11月] AS DECIMAL(18,6)) AS m11,
    CAST([12月] AS DECIMAL(18,6)) AS m12
    FROM " + temp_excel + @" a
) 
SELECT 
a.*,
d.id as depot_id,
d.states AS depot_states,
d.s_name as depotname
INTO #temp
FROM sub a
LEFT JOIN b_depot d on a.depotid=d.depotid
;

WITH sub AS
(
    SELECT depotid,COUNT(1) AS nums
    FROM #temp
    GROUP BY depotid
)
UPDATE #temp SET states=-1,states_text='店铺编号重复'
FROM #temp a
INNER JOIN sub b ON a.depotid=b.depotid 
WHERE b.nums>=2;

UPDATE #temp SET states=-1,states_text='店铺未启用或不存在' WHERE ISNULL(DEPOT_states,'0')!='1'

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");

            // Binds no parameters.
            db.Execute(cmdText.ToString(), new { });
        }
        /// <summary>
        /// Checks a daily plan grid with one row per shop and one column per date, always
        /// unpivoting it into tmp. A row passes only if the shop exists, is enabled and already has
        /// a plan row for that date.
        /// </summary>
        public void CheckDepotSalesPlan(DbBase db, string invalid_temp, string temp_excel, string code,string tmp)
        {

            StringBuilder cmdText = new StringBuilder();
            // Every column other than 店铺编号 is taken as a date and becomes a (日期, 计划金额) row.
            cmdText.AppendLine(string.Format(@"
DECLARE @sql VARCHAR(8000)
SELECT @sql=isnull(@sql+',','')+quotename(Name)
FROM {2}.sys.syscolumns
WHERE ID=object_id('{0}')AND Name NOT IN('店铺编号')
ORDER BY Colid
SET @sql='select [店铺编号],[日期],[计划金额] INTO {1} from {0} unpivot ([计划金额] for [日期] in('+@sql+'))b'
exec(@sql)
", temp_excel, tmp, CloudHelper.TempDB()));
            // The statements below read the unpivoted table.
            temp_excel = tmp;
            // Opens the CTE that renames shop, amount and date; the statement that uses it is
            // appended next.
            cmdText.AppendLine(string.Format(@"

            IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
            WITH sub AS 
            (
                SELECT 0 AS states,
                CAST('可导入' AS VARCHAR(200)) AS states_text,
                店铺编号 AS depotid,
                计划金额 AS money,
                日期   AS date
                FROM {0} a
            )", temp_excel));




            // DISTINCT merges identical rows. Column a is 1 when s_depotsaleplanday has a row for
            // that shop id and date, and NULL otherwise. style_states holds the shop's states. The
            // no-plan check skips rows already marked '店铺不存在', so that message stays. xuhao
            // numbers rows per shop by date, so three dates give 1, 2, 3. The shop's b_depot id
            // stays as id for Compare and AddExcelDataDepotSalesPlan.
            cmdText.AppendLine(@"
            select  distinct a.*,b.s_name,b.states as style_states,b.id, 
			(select top 1 1 from s_depotsaleplanday c where b.id=c.depot_id and a.date=c.sale_date)a
            into #temp from sub a 
            left join b_depot b on a.depotid=b.depotid

            
            UPDATE #temp SET states=-1,states_text='店铺未启用' WHERE ISNULL(style_states,'0')!='1'
            UPDATE #temp SET states=-1,states_text='店铺不存在' WHERE ISNULL(s_name,'')=''
		    update #temp set states=-1,states_text='店铺没有销售计划' where ISNULL(a,'0')!='1' and states_text!='店铺不存在'
       
            SELECT ROW_NUMBER()over(partition by depotid order by date) xuhao, * 
            INTO " + invalid_temp + @"
            FROM #temp
            ");
            // Binds no parameters.
            db.Execute(cmdText.ToString(), new { });


        }
        /// <summary>
        /// Returns one row per shop code: states 1 when the shop's imported amounts add up to the
        /// same total as its stored daily m_sums, and -1 otherwise.
        /// </summary>
        public DataTable Compare(DbBase db, string tablename)
        {
            StringBuilder cmdText = new StringBuilder();
            // The inner join keeps only dates that have a plan row, and all rows of tablename are
            // summed whatever their states. Example: plan days of 100 and 200 against imported 120
            // and 180 give 300 − 300 = 0, so states is 1.
            cmdText.AppendFormat(string.Format(@" select case when sum(m_sums)-sum(convert(numeric, money))<>0 then -1 else 1 end states ,b.depotid
			from s_depotsaleplanday a inner join {0} b on  a.depot_id=b.id
			and date=a.sale_date group by depotid", tablename));
            // Returns the result as a DataTable.
            return db.QueryTable(cmdText.ToString(), new { });
        }
        /// <summary>
        /// Overwrites daily plan values in s_depotsaleplanday with the imported amounts of valid
        /// rows, capped at the value already stored.
        /// </summary>
        public void AddExcelDataDepotSalesPlan(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            // set_money keeps the stored m_sums when the import is larger, and takes the import
            // otherwise. Stored 100 with 150 imported keeps 100; with 80 imported it writes 80.
            // Where no plan row exists, ISNULL gives 0 and the import is kept, but the inner-join
            // update then finds no row to change.
            cmdText.AppendFormat(@"
--u_salesplansub
      IF OBJECT_ID('tempdb..#saleplanday')<>0 DROP TABLE #saleplanday;
      select distinct a.*,case  when  isnull(b.m_sums-a.money,0)<0 then m_sums else a.money end set_money
      into #saleplanday from {0} a 
      left join s_depotsaleplanday  b on a.id=b.depot_id and a.date=b.sale_date
     where states=0 

update b set b.m_sums=a.set_money from #saleplanday a inner join s_depotsaleplanday b  on a.id=b.depot_id and a.date=b.sale_date
", tablename);
            // Binds code to @code.
            db.Execute(cmdText.ToString(), new { code });
        }
        /// <summary>
        /// Replaces the u_salesplansub lines of document code with one row per valid shop, storing
        /// the twelve months and their totals.
        /// </summary>
        public void AddExcelDataSalesPlan(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            // Quarter, half-year and year totals count NULL months as 0, while the month columns
            // keep NULL. So m1 10, m2 NULL, m3 5 store season_1 as 15. The merge key is document
            // and depot_id, and after the delete it only inserts.
            cmdText.AppendFormat(@"
DELETE FROM u_salesplansub WHERE CODE=@code;

--u_salesplansub
merge into u_salesplansub as t
using
(
    select a.depot_id,a.m1,a.m2,a.m3,a.m4,a.m5,a.m6,a.m7,a.m8,a.m9,a.m10,a.m11,a.m12,
    ISNULL(a.m1,0)+ISNULL(a.m2,0)+ISNULL(a.m3,0) as season_1,
    ISNULL(a.m4,0)+ISNULL(a.m5,0)+ISNULL(a.m6,0) as season_2,
    ISNULL(a.m1,0)+ISNULL(a.m2,0)+ISNULL(a.m3,0)+ISNULL(a.m4,0)+ISNULL(a.m5,0)+ISNULL(a.m6,0) as halfyear_first,
    ISNULL(a.m7,0)+ISNULL(a.m8,0)+ISNULL(a.m9,0) as season_3,
    ISNULL(a.m10,0)+ISNULL(a.m11,0)+ISNULL(a.m12,0) as season_4,
    ISNULL(a.m7,0)+ISNULL(a.m8,0)+ISNULL(a.m9,0)+ISNULL(a.m10,0)+ISNULL(a.m11,0)+ISNULL(a.m12,0) as halfyear_second,
    ISNULL(a.m1,0)+ISNULL(a.m2,0)+ISNULL(a.m3,0)+ISNULL(a.m4,0)+ISNULL(a.m5,0)+ISNULL(a.m6,0)+ISNULL(a.m7,0)+ISNULL(a.m8,0)+ISNULL(a.m9,0)+ISNULL(a.m10,0)+ISNULL(a.m11,0)+ISNULL(a.m12,0) as m_year_all
    from {0} a 
    where a.states=0
) as s on t.code=@code and t.depot_id=s.depot_id
when not matched then insert(id,code,depot_id,m1,m2,m3,season_1,m4,m5,m6,season_2,halfyear_first,m7,m8,m9,season_3,m10,m11,m12,season_4,halfyear_second,m_year_all)
values(dbo.func_newid(),@code,s.depot_id,s.m1,s.m2,s.m3,s.season_1,s.m4,s.m5,s.m6,s.season_2,s.halfyear_first,s.m7,s.m8,s.m9,s.season_3,s.m10,s.m11,s.m12,s.season_4,s.halfyear_second,s.m_year_all);

", tablename);
            // Binds code to @code.
            db.Execute(cmdText.ToString(), new { code });
        }


        #endregion

        #region Excel导入积分换购
        /// <summary>
        /// Replaces the points-exchange SKU lines of document id with every row of tablename not
        /// marked -1. Each style code is expanded to all of its SKUs in b_clothing.
        /// </summary>
        public void AddExcelCentumChange(DbBase db, string tablename, string id, CloudParamEntity p)
        {
            StringBuilder cmdText = new StringBuilder();

            // #main joins on styleid, so a style with six SKUs gives six rows sharing centum,
            // s_price and s_centum. The merge keys on document and clothing_id, only inserts, and
            // stamps @cr_date and @cr_name on each new line.
            cmdText.AppendLine(string.Format(@"
DELETE FROM vip_jfchangestylesub where code=@code;

if object_id('tempdb..#main')<>0 drop table #main;
select a.*,b.id clothing_id into #main from {0} a left join b_clothing b on a.styleid=b.styleid
where a.states<>-1

merge into vip_jfchangestylesub as t
using
(
select * from #main
)as s on t.code=@code  and t.clothing_id=s.clothing_id
when not matched then insert(id,code,clothing_id,centum,s_price,cr_date,cr_name,s_centum)
values(dbo.func_newid(),@code,s.clothing_id,s.centum,s.s_price,@cr_date,@cr_name,s.s_centum);
", tablename));
            // code is bound from id. cr_date is the ToString text of DateTime.Now, and cr_name is
            // the user name from p.
            db.Execute(cmdText.ToString(), new { code = id, cr_date = System.DateTime.Now.ToString(), cr_name = p.UserName });
        }
        #endregion

        #region Excel导入广州款式集中下单
        /// <summary>
        /// Replaces the u_indentstyle rows of document code with one row per distinct style_id in
        /// dt, starting at row 1. Each row's box id is built from the index of the row where that
        /// style first appears.
        /// </summary>
        public void AddExcelOrderBDPlan(DbBase db, string tablename, string code,DataTable dt)
        {
            // Records styles already inserted, so each style is written once.
            Dictionary<string, int> insertedStyles = new Dictionary<string, int>();
            string str = "";
            StringBuilder cmdText = new StringBuilder();

            // Delete of the document's existing style rows; it runs only when dt has rows to
            // insert.
            cmdText.AppendLine(@"
DELETE FROM u_indentstyle WHERE code=@code;

");
            // A single-row insert, reused for every style with its own box id and style_id.
            string insertText = @"
insert into u_indentstyle(id,boxid,code,style_id) values(dbo.func_newid(),@sellboxid,@code,@style_id)";
            // With one row or none, nothing is deleted and the loop below does not run.
            if (dt.Rows.Count > 1)
            {
                db.Execute(cmdText.ToString(), new { code });
            }
            // Row 0 is never read.
            for (int i = 1; i < dt.Rows.Count; i++)
            {
                 // Convert.ToString turns a DBNull cell into an empty string, which is then
                 // handled as one more style key.
                 str = Convert.ToString(dt.Rows[i]["style_id"]);
                // All three branches give 'L' plus the index padded to five digits: row 7 gives
                // L00007, row 42 gives L00042, row 123 gives L00123.
                if (i < 10)
                {
                    // Only the first row of a style inserts. Rows 1 A, 2 A, 3 B give A box L00001
                    // and B box L00003.
                    if (!insertedStyles.ContainsKey(str))
                    {
                        string sellboxid = "L0000" + i;
                        // Each style is sent as its own Execute call.
                        db.Execute(insertText, new { code, sellboxid, style_id = str });
                        insertedStyles.Add(str, 1);
                    }
                }
                // Indices 10 to 99 need three leading zeros to reach five digits.
                if (i >= 10 && i < 100)
                {
                    if (!insertedStyles.ContainsKey(str))
                    {
                        string sellboxid = "L000" + i;
                        db.Execute(insertText, new { code, sellboxid, style_id = str });
                        insertedStyles.Add(str, 1);
                    }
                }
                // From index 100 on, formatting pads the number instead of using a fixed prefix.
                if (i >= 100)
                {
                    if (!insertedStyles.ContainsKey(str))
                    {
                        // D5 pads to at least five digits, so index 100000 gives L100000.
                        string sellboxid = "L" + i.ToString("D5");
                        db.Execute(insertText, new { code, sellboxid, style_id = str });
                        insertedStyles.Add(str, 1);
                    }
                }
            }
            insertedStyles.Clear();
        }

        #endregion
        #region 导入EXCEL的订货会订货商品数据的验证
        /// <summary>
        /// Checks an order-fair sheet given as a size grid, always unpivoted into tmp, against the
        /// u_indentsub lines of document code. Only the style is checked.
        /// </summary>
        public void CheckDBHOrder(DbBase db, string invalid_temp, string temp_excel, string code, string tmp)
        {
            StringBuilder cmdText = new StringBuilder();
            // Keeps 款式编号 and 颜色编号. Every other column becomes a (尺码编码, 调整数量) row.
            cmdText.AppendLine(string.Format(@"
DECLARE @sql VARCHAR(8000)
SELECT @sql=isnull(@sql+',','')+quotename(Name)
FROM {2}.sys.syscolumns
WHERE ID=object_id('{0}')AND Name NOT IN('款式编号','颜色编号')
ORDER BY Colid
SET @sql='select [款式编号],[颜色编号],[尺码编码],[调整数量] INTO {1} from {0} unpivot ([调整数量] for [尺码编码] in('+@sql+'))b'
exec(@sql)
", temp_excel, tmp, CloudHelper.TempDB()));
            // The rest of the batch reads the unpivoted table.
            temp_excel = tmp;

            // Drops any #style and #temp left from an earlier batch on the session, then opens the
            // CTE that the next block uses.
            cmdText.AppendLine(string.Format(@"
            IF OBJECT_ID('tempdb..#style')<>0 DROP TABLE #style;
            IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
            WITH sub AS 
            (
                SELECT 0 AS states,
                CAST('可导入' AS VARCHAR(200)) AS states_text,
                款式编号 AS styleid,
                颜色编号 AS colorid,
                尺码编码 AS sizeid,
                调整数量   AS nums
                FROM {0} a
            )", temp_excel));




            // #style turns style, color and size codes into ids, and #temp adds the SKU id and
            // clothingid from b_clothing. Only two checks run, style not enabled and then style
            // code missing, so an unknown style ends as '款式编号不存在'. Color, size and SKU lookups
            // that find nothing leave NULLs and keep states 0.
            cmdText.AppendLine(@"
            select a.*,e.s_name,d.colorname, e.styleid as styleidid ,e.states as style_states ,e.id style_id,d.id color_id,f.id size_id
            INTO #style from sub a 
            left join b_style e on a.styleid=e.styleid
            left join b_color d on a.colorid=d.colorid
            left join b_size f on a.sizeid=f.sizeid

		    select a.*,c.id,c.clothingid into #temp from #style a 
			left join b_clothing c on (a.style_id=c.style_id and a.color_id=c.color_id and a.size_id=c.size_id)
            left join u_indentsub b on c.id=b.clothing_id and b.code=@code

            UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
            UPDATE #temp SET states=-1,states_text='款式编号不存在' WHERE ISNULL(styleidid,'')=''

            SELECT * 
            INTO " + invalid_temp + @"
            FROM #temp
            order by states
            ");
            // Binds code to @code for the u_indentsub join.
            db.Execute(cmdText.ToString(), new { code });
        }
        #endregion
        #region 导入款式积分变动表验证
        /// <summary>
        /// Checks a points-exchange sheet of style code, points, extra payment and points-only
        /// value. Only the style is checked, in the same two steps as CheckDBHOrder.
        /// </summary>
        public void CheckCentumchangeShop(DbBase db, string invalid_temp, string temp_excel, string code)
        {
            StringBuilder cmdText = new StringBuilder();

            // Renames 兑换积分, 换购加钱 and 纯积分换购 to centum, s_price and s_centum, the names
            // AddExcelCentumChange inserts.
            cmdText.AppendLine(string.Format(@"

            IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
            WITH sub AS 
            (
                SELECT 0 AS states,
                CAST('可导入' AS VARCHAR(200)) AS states_text,
                款式编号 AS styleid,
                兑换积分 AS centum,
                换购加钱 AS s_price,
                纯积分换购  AS s_centum
                FROM {0} a
            )", temp_excel));




            // The second check runs after the first, so a style missing from b_style ends as
            // '款式编号不存在'.
            cmdText.AppendLine(@"
            select a.*,b.states as style_states,b.styleid as styleidid into #temp from sub a left join b_style b on a.styleid=b.styleid

            UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
            UPDATE #temp SET states=-1,states_text='款式编号不存在' WHERE ISNULL(styleidid,'')=''

            SELECT * 
            INTO " + invalid_temp + @"
            FROM #temp
            order by states
            ");
            // Binds no parameters.
            db.Execute(cmdText.ToString(), new { });

        }
        #endregion
        #region 查询验证表
        /// <summary>
        /// Returns every row of the table named by invalid_temp, so callers get the full check
        /// result with states and states_text.
        /// </summary>
        public DataTable SelectCount(DbBase db, string invalid_temp)
        {
            string cmdText = "select * from " + invalid_temp + "" + "";
            return db.QueryTable(cmdText);
        }
        #endregion
        #region 导入款式安全库存数据验证
        /// <summary>
        /// Checks a stock-limit sheet keyed by the SKU code 款号, with upper and lower alert
        /// quantities.
        /// </summary>
        public void CheckStyleWhid(DbBase db, string invalid_temp, string temp_excel, string code)
        {
            StringBuilder cmdText = new StringBuilder();

            // Renames 款号, 警戒上限 and 警戒下限 to clothingid, kc_up_nums and kc_dw_nums, the names
            // AddExcelStyleWhid reads.
            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    款号 AS clothingid,
    警戒上限 AS kc_up_nums,
    警戒下限 AS kc_dw_nums
    FROM {0} a
)", temp_excel));

            // The SKU code is looked up in b_clothing, and size, color and style are then read
            // through its ids. An unknown SKU leaves styleid NULL and ends as '款式编号不存在'. showorder
            // from b_size is carried along.
            cmdText.AppendLine(@"
select a.*,e.s_name,d.colorid,d.colorname,f.showorder,e.styleid ,e.states as style_states
INTO #temp from sub a 
left join b_clothing c on a.clothingid=c.clothingid
left join b_size f on c.size_id=f.id
left join b_color d on c.color_id=d.id
left join b_style e on c.style_id=e.id


UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式编号不存在' WHERE ISNULL(styleid,'')=''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");

            // Binds no parameters.
            db.Execute(cmdText.ToString(), new { });

        }

        /// <summary>
        /// Writes kc_up_nums and kc_dw_nums onto existing b_clothing rows whose clothingid matches.
        /// It never inserts, and it reads every row of tablename whatever its states.
        /// </summary>
        public void AddExcelStyleWhid(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            cmdText.AppendFormat(@"

--b_clothing
merge into b_clothing as t
using
(
select a.clothingid,a.kc_up_nums,a.kc_dw_nums
from {0} a 
) as s on t.clothingid=s.clothingid
when  matched then update set t.kc_up_nums=s.kc_up_nums,t.kc_dw_nums=s.kc_dw_nums;
", tablename);
            db.Execute(cmdText.ToString(), new { });
        }
        #endregion
        #region EXCEL导入利润核算表-完美维持率款销货利润数据 商品估价表
        /// <summary>
        /// Checks a monthly style settlement-price sheet. Only the style is checked.
        /// </summary>
        public void CheckProfit1(DbBase db, string invalid_temp, string temp_excel, string code, string flag, string tmp)
        {
            StringBuilder cmdText = new StringBuilder();

            // Renames 年月, 款式编号 and 结算价 to setyearmonth, styleid and sprice.
            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    年月 AS setyearmonth,
    款式编号 AS styleid,
    结算价 AS sprice
    FROM {0} a
)", temp_excel));
            // set_yearmonth takes the first seven characters of CONVERT style 126, which for a
            // date value is its yyyy-mm prefix. A text value is simply cut to seven characters,
            // because the style applies only to dates. sprice is cast to DECIMAL(18,6), and a
            // value that cannot convert stops the batch.
            cmdText.AppendLine(@"
SELECT 
b.states AS style_states,
b.styleid as isstyleid,
b.id as style_id,
b.s_name as stylename,
CONVERT(CHAR(7),a.setyearmonth,126) as set_yearmonth,
cast(a.sprice as decimal(18,6)) as s_price,
a.*
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式编号不存在' WHERE ISNULL(isstyleid,'')=''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");
            // Binds no parameters.
            db.Execute(cmdText.ToString(), new { });
        }

        /// <summary>
        /// Upserts one settlement price per month and style from valid rows into
        /// c_jhhy_stysprice_bymonth.
        /// </summary>
        public void AddExcelDataProfit1(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            // A new row also stores x_price from b_style. An existing row gets only s_price and a
            // fresh cr_date, so its x_price keeps the value first stored.
            cmdText.AppendFormat(@"

merge into c_jhhy_stysprice_bymonth as t
using
(
    select a.set_yearmonth,a.style_id,b.x_price,a.s_price
    from {0} a left join b_style b on a.style_id=b.id
    where a.states=0
) as s on (t.set_yearmonth=s.set_yearmonth and t.style_id=s.style_id)
when not matched then insert(id,set_yearmonth,style_id,x_price,s_price,cr_date)
values(dbo.func_newid(),s.set_yearmonth,s.style_id,s.x_price,s.s_price,getdate())
when matched then update set t.s_price=s.s_price,t.cr_date=getdate();

", tablename);
            db.Execute(cmdText.ToString(), new { code });
        }
        #endregion
        #region EXCEL导入利润核算表-完美维持率款销货利润数据 新品表
        /// <summary>
        /// Checks a month and style list, with the same yyyy-mm conversion and style checks as
        /// CheckProfit1.
        /// </summary>
        public void CheckProfit2(DbBase db, string invalid_temp, string temp_excel, string code, string flag, string tmp)
        {
            StringBuilder cmdText = new StringBuilder();

            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    年月 AS setyearmonth,
    款式编号 AS styleid
    FROM {0} a
)", temp_excel));
            // Same lookups as CheckProfit1 without the price column.
            cmdText.AppendLine(@"
SELECT 
b.states AS style_states,
b.styleid as isstyleid,
b.id as style_id,
b.s_name as stylename,
CONVERT(CHAR(7),a.setyearmonth,126) as set_yearmonth,
a.*
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式编号不存在' WHERE ISNULL(isstyleid,'')=''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");
            db.Execute(cmdText.ToString(), new { });
        }

        /// <summary>
        /// Adds each valid month and style pair missing from c_jhhy_newsty_bymonth. Pairs already
        /// present are left unchanged, since the merge has no matched branch.
        /// </summary>
        public void AddExcelDataProfit2(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            cmdText.AppendFormat(@"

merge into c_jhhy_newsty_bymonth as t
using
(
    select a.set_yearmonth,a.style_id
    from {0} a left join b_style b on a.style_id=b.id
    where a.states=0
) as s on (t.set_yearmonth=s.set_yearmonth and t.style_id=s.style_id)
when not matched then insert(id,set_yearmonth,style_id,cr_date)
values(dbo.func_newid(),s.set_yearmonth,s.style_id,getdate());

", tablename);
            db.Execute(cmdText.ToString(), new { code });
        }
        #endregion
        #region EXCEL导入利润核算表-完美维持率款销货利润数据 完美维持率款表
        /// <summary>
        /// Checks a plain list of style codes, marking styles that are missing or not enabled.
        /// </summary>
        public void CheckProfit3(DbBase db, string invalid_temp, string temp_excel, string code, string flag, string tmp)
        {
            StringBuilder cmdText = new StringBuilder();

            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    款式编号 AS styleid
    FROM {0} a
)", temp_excel));
            // An unknown style code gets '款式未启用' first, and then '款式编号不存在', which is kept.
            cmdText.AppendLine(@"
SELECT 
b.states AS style_states,
b.styleid as isstyleid,
b.id as style_id,
b.s_name as stylename,
a.*
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式编号不存在' WHERE ISNULL(isstyleid,'')=''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");
            db.Execute(cmdText.ToString(), new { });
        }

        /// <summary>
        /// Replaces the whole c_jhhy_sell_wlsty table with the valid styles. code plays no part, so
        /// every earlier row is deleted.
        /// </summary>
        public void AddExcelDataProfit3(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            cmdText.AppendFormat(@"

delete from c_jhhy_sell_wlsty;

merge into c_jhhy_sell_wlsty as t
using
(
    select a.style_id
    from {0} a 
    where a.states=0
) as s on t.style_id=s.style_id
when not matched then insert(style_id)
values(s.style_id);

", tablename);
            db.Execute(cmdText.ToString(), new { code });
        }
        #endregion
        #region EXCEL导入利润核算表-完美维持率款销货利润数据 大客户导购提成比例表-按店铺 提成比例表按月
        /// <summary>
        /// Checks monthly commission rates per shop and style.
        /// </summary>
        public void CheckProfit4(DbBase db, string invalid_temp, string temp_excel, string code, string flag, string tmp)
        {
            StringBuilder cmdText = new StringBuilder();

            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    年月 AS setyearmonth,
    店铺编号 AS depotid,
    款式编号 AS styleid,
    提成比例 AS drrate
    FROM {0} a
)", temp_excel));
            // Shop checks run before style checks, so a row with both a missing shop and a missing
            // style ends as '款式编号不存在'. rate is the 提成比例 cell cast to DECIMAL(18,6), and
            // set_yearmonth uses the same seven-character conversion as CheckProfit1.
            cmdText.AppendLine(@"
SELECT 
b.states AS style_states,
b.styleid as isstyleid,
b.id as style_id,
b.s_name as stylename,
c.states AS depot_states,
c.depotid as isdepotid,
c.id as depot_id,
c.s_name as depotname,
CONVERT(CHAR(7),a.setyearmonth,126) as set_yearmonth,
cast(a.drrate as decimal(18,6)) as rate,
a.*
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_depot c on a.depotid=c.depotid

UPDATE #temp SET states=-1,states_text='店铺未启用' WHERE ISNULL(depot_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='店铺编号不存在' WHERE ISNULL(isdepotid,'')=''

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式编号不存在' WHERE ISNULL(isstyleid,'')=''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");
            // Binds no parameters.
            db.Execute(cmdText.ToString(), new { });
        }
        #endregion
        #region EXCEL导入利润核算表-完美维持率款销货利润数据 大客户导购提成比例表-按结算方 提成比例表按月
        /// <summary>
        /// Same as CheckProfit4, with a settlement party from b_merchant in place of the shop.
        /// </summary>
        public void CheckProfit5(DbBase db, string invalid_temp, string temp_excel, string code, string flag, string tmp)
        {
            StringBuilder cmdText = new StringBuilder();

            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    年月 AS setyearmonth,
    结算方编号 AS merchantid,
    款式编号 AS styleid,
    提成比例 AS drrate
    FROM {0} a
)", temp_excel));
            // Merchant checks run first and style checks last, so the style message wins when both
            // fail.
            cmdText.AppendLine(@"
SELECT 
b.states AS style_states,
b.styleid as isstyleid,
b.id as style_id,
b.s_name as stylename,
c.states AS merchant_states,
c.merchantid as ismerchantid,
c.id as merchant_id,
c.s_name as merchantname,
CONVERT(CHAR(7),a.setyearmonth,126) as set_yearmonth,
cast(a.drrate as decimal(18,6)) as rate,
a.*
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid
LEFT JOIN b_merchant c on a.merchantid=c.merchantid

UPDATE #temp SET states=-1,states_text='结算方未启用' WHERE ISNULL(merchant_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='结算方编号不存在' WHERE ISNULL(ismerchantid,'')=''

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式编号不存在' WHERE ISNULL(isstyleid,'')=''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");
            db.Execute(cmdText.ToString(), new { });
        }
        #endregion
        #region EXCEL导入利润核算表-完美维持率款销货利润数据 大客户导购提成比例表-按结算方 提成比例表按日
        /// <summary>
        /// Checks daily commission rates per style. No merchant column is read; AddExcelDataProfit6
        /// takes the merchant from its code argument.
        /// </summary>
        public void CheckProfit6(DbBase db, string invalid_temp, string temp_excel, string code, string flag, string tmp)
        {
            StringBuilder cmdText = new StringBuilder();

            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    日期 AS setday,
    款式编号 AS styleid,
    提成比例 AS drrate
    FROM {0} a
)", temp_excel));
            // CONVERT(CHAR(10), ..., 120) gives the yyyy-mm-dd form of a date value, stored as
            // set_day and used as a merge key later.
            cmdText.AppendLine(@"
SELECT 
b.states AS style_states,
b.styleid as isstyleid,
b.id as style_id,
b.s_name as stylename,
CONVERT(CHAR(10),a.setday,120) as set_day,
cast(a.drrate as decimal(18,6)) as rate,
a.*
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式编号不存在' WHERE ISNULL(isstyleid,'')=''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");
            db.Execute(cmdText.ToString(), new { });
        }
        #endregion
        #region EXCEL导入利润核算表-完美维持率款销货利润数据 大客户导购提成比例表-按结算方 出货—商家款（结算方供货款式）按款式
        /// <summary>
        /// Checks per-style latest return dates for quantity and for amount. Only the style is
        /// checked, and the two date columns pass through as entered.
        /// </summary>
        public void CheckMchStyOutindentDate(DbBase db, string invalid_temp, string temp_excel, string code, string flag, string tmp)
        {
            StringBuilder cmdText = new StringBuilder();

            cmdText.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT 0 AS states,
    CAST('可导入' AS VARCHAR(200)) AS states_text,
    款式编号 AS styleid,
    [最迟退货日期(数量)] AS nums_enddate,
    [最迟退货日期(金额)] AS sums_enddate
    FROM {0} a
)", temp_excel));
            // Columns carry their sheet values unchanged next to the style lookups.
            cmdText.AppendLine(@"
SELECT 
b.states AS style_states,
b.styleid as isstyleid,
b.id as style_id,
b.s_name as stylename,
a.*
INTO #temp
FROM sub a
LEFT JOIN b_style b on a.styleid=b.styleid

UPDATE #temp SET states=-1,states_text='款式未启用' WHERE ISNULL(style_states,'0')!='1'
UPDATE #temp SET states=-1,states_text='款式编号不存在' WHERE ISNULL(isstyleid,'')=''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states
");
            db.Execute(cmdText.ToString(), new { });
        }
        #endregion
        #region EXCEL导入利润核算表-完美维持率表 大客户导购提成比例表-按店铺
        /// <summary>
        /// Upserts rate per month, shop and style into c_dk_conststy_bymonthdpt. A matched row gets
        /// the new rate and cr_date.
        /// </summary>
        public void AddExcelDataProfit4(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            cmdText.AppendFormat(@"

merge into c_dk_conststy_bymonthdpt as t
using
(
    select a.set_yearmonth,a.depot_id,a.style_id,a.rate
    from {0} a
    where a.states=0
) as s on (t.set_yearmonth=s.set_yearmonth and t.depot_id=s.depot_id and t.style_id=s.style_id)
when not matched then insert(id,set_yearmonth,depot_id,style_id,rate,cr_date)
values(dbo.func_newid(),s.set_yearmonth,s.depot_id,s.style_id,s.rate,getdate())
when matched then update set t.rate=s.rate,t.cr_date=getdate();

", tablename);
            db.Execute(cmdText.ToString(), new { code });
        }
        #endregion
        #region EXCEL导入利润核算表-完美维持率表 大客户导购提成比例表-按结算方提成比例表按月
        /// <summary>
        /// Upserts rate per month, merchant and style into c_tm_conststy_bymonthmch, updating rate
        /// and cr_date on a match.
        /// </summary>
        public void AddExcelDataProfit5(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            cmdText.AppendFormat(@"

merge into c_tm_conststy_bymonthmch as t
using
(
    select a.set_yearmonth,a.merchant_id,a.style_id,a.rate
    from {0} a
    where a.states=0
) as s on (t.set_yearmonth=s.set_yearmonth and t.merchant_id=s.merchant_id and t.style_id=s.style_id)
when not matched then insert(id,set_yearmonth,merchant_id,style_id,rate,cr_date)
values(dbo.func_newid(),s.set_yearmonth,s.merchant_id,s.style_id,s.rate,getdate())
when matched then update set t.rate=s.rate,t.cr_date=getdate();

", tablename);
            db.Execute(cmdText.ToString(), new { code });
        }
        #endregion
        #region EXCEL导入利润核算表-完美维持率表 大客户导购提成比例表-按结算方提成比例表按日
        public void AddExcelDataProfit6(DbBase db, string tablename, string code)
        {

            StringBuilder cmdText = new StringBuilder();
            cmdText.AppendFormat(@"

merge into c_tm_conststy_bydaymch as t
using
(
    select a.set_day,@code as merchant_id,a.style_id,a.rate
    from {0} a
    where a.states=0
) as s on (t.set_day=s.set_day and t.merchant_id=s.merchant_id and t.style_id=s.style_id)
when not matched then insert(id,set_day,merchant_id,style_id,rate,cr_date)
values(dbo.func_newid(),s.set_day,s.merchant_id,s.style_id,s.rate,getdate())
when matched then update set t.rate=s.rate,t.cr_date=getdate();

", tablename);
            db.Execute(cmdText.ToString(), new { code });
        }
        #endregion
        #region EXCEL导入利润核算表-完美维持率表  审核 出货—商家款（结算方供货款式）按款式
        /// <summary>
        /// EXCEL导入利润核算表-完美维持率表
        /// </summary>
        public void AddExcelDataOutindentStyleDate(DbBase db, string tablename, string code,string merchant_id)
        {
            // One MERGE makes the style lines of document code and merchant_id equal to the valid
            // rows. Matched styles get both dates updated, new ones are inserted, and that
            // document's lines missing from the import are deleted. Example: stored A and B,
            // imported B and C, leave B updated, C added and A removed. The delete branch repeats
            // both conditions, so other documents and merchants are untouched.
            string sql = string.Format(@"
MERGE INTO c_myn_oc_stylebillsub AS aa
USING(
    SELECT @code AS code,@merchant_id AS merchant_id,a.style_id,a.nums_enddate,a.sums_enddate
    FROM {0} a
    WHERE a.states=0
)AS bb ON (aa.code=bb.code AND aa.merchant_id=bb.merchant_id AND aa.style_id=bb.style_id)
WHEN MATCHED THEN UPDATE SET aa.nums_enddate=bb.nums_enddate,aa.sums_enddate=bb.sums_enddate
WHEN NOT MATCHED BY TARGET THEN INSERT(ID,CODE,MERCHANT_ID,STYLE_ID,NUMS_ENDDATE,SUMS_ENDDATE)VALUES(dbo.func_newid(),bb.code,bb.merchant_id,bb.style_id,bb.nums_enddate,bb.sums_enddate)
WHEN NOT MATCHED BY SOURCE AND aa.code=@code AND aa.merchant_id=@merchant_id THEN DELETE;
", tablename);
            // Binds code and merchant_id, which are used both in the source rows and in the delete
            // condition.
            db.Execute(sql, new { code, merchant_id });
        }
        #endregion
    }
}
