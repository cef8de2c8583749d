/*
 * Builds and runs SQL batches for a report of the quantities still open on allocation orders
 * (u_quota) and transfer plans (u_moveplan): documents that are approved and not closed, reduced
 * by what approved shipping documents have already covered. QueryReport, QueryReport1 and
 * GetReportData each fill a detail table with one row per document and clothing item; QueryReport1
 * applies a date range and GetReportData does not. The remaining methods read such a table by
 * name. They number its sizes as size1, size2 and so on, either within each report size group or
 * across all sizes present, and then pivot quantities into one column per number. The methods
 * share no state: each builds its own SqlBuilderEntity or string and hands results on as table
 * names or DbArray rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using RENVAREX.DefineReport.DataAccess;
using Cloud.Public.Entity;


namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Has no fields, so each method depends only on the DbReport and the parameters passed to it.
    /// </summary>
    public class DAOccupyStockReport
    {
        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryReport(DbReport db, CloudParamEntity param)
        {
            // The batch below joins #dpt and #sty but never creates them, so both must already
            // exist when it runs. The two permission calls are added to the builder ahead of that
            // SQL text.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(param);
            sql.AddPowerStyle(param);
            // The dates are read as strings and are not spliced into the SQL text; they reach the
            // @filter_begdate and @filter_enddate placeholders as parameters at Execute. The @ on
            // the C# names only makes them verbatim identifiers, so the variables are plain
            // filter_begdate and filter_enddate.
            var @filter_begdate = param.Get("filter_begdate").Value;
            var @filter_enddate = param.Get("filter_enddate").Value;

            // In this early layout each notice and the last shipped document of each plan are
            // inserted separately. Shipped rows hold ordered minus all shipped per plan line.
            sql.Sql.AppendLine($@"IF OBJECT_ID('tempdb..#temp_kczy') <> 0 DROP TABLE #temp_kczy;

CREATE TABLE #temp_kczy
(
  id VARCHAR(50) ,
  code VARCHAR(50) ,
  d_type VARCHAR(50) ,
  set_depotid VARCHAR(50) ,
  depot_id VARCHAR(50) ,
  sure_name VARCHAR(100) ,
  sure_date DATE ,
  clothing_id VARCHAR(50) ,
  nums INT
);

--同区调拨通知  已审已登未发货(发货单未审核登账)
INSERT INTO #temp_kczy(id,code,d_type,set_depotid,depot_id,sure_name,sure_date,clothing_id,nums)
SELECT mp.id,mp.code,'仓店调拨通知' AS d_type,mp.setdepot_id,mp.depot_id,mp.sure_name,CAST(mp.sure_date AS DATE) AS sure_date,mpsub.clothing_id,mpsub.nums
FROM dbo.u_moveplan mp (NOLOCK)
INNER JOIN dbo.u_moveplansub mpsub (NOLOCK) ON mp.id = mpsub.code
INNER JOIN #dpt dpt ON mp.setdepot_id = dpt.id
WHERE mp.sure >= 1 AND mp.d_type = 0 AND NOT EXISTS(SELECT 1 FROM dbo.u_move m (NOLOCK) WHERE m.cz_id = mp.id AND m.sure >= 1)
AND mp.sure_date BETWEEN @filter_begdate AND @filter_enddate AND ISNULL(mp.ov_sure, 0) = 0;

INSERT INTO #temp_kczy(id,code,d_type,set_depotid,depot_id,sure_name,sure_date,clothing_id,nums)
SELECT  s.id,s.code,'仓店调拨发货' d_type,s.setdepot_id,s.depot_id,s.sure_name,CAST(s.sure_date AS DATE) AS sure_date,qsub.clothing_id,(ISNULL(qsub.nums,0) - ISNULL(ssub.nums,0)) AS nums
FROM dbo.u_move s (NOLOCK)
        INNER JOIN #dpt dpt ON s.setdepot_id = dpt.id
        INNER JOIN dbo.u_moveplan q (NOLOCK) ON s.cz_id = q.id
        INNER JOIN dbo.u_moveplansub qsub (NOLOCK) ON q.id = qsub.code
        LEFT JOIN (SELECT a.cz_id,b.clothing_id,SUM(b.nums) AS nums
                   FROM dbo.u_move a (NOLOCK)
                   INNER JOIN dbo.u_movesub b (NOLOCK) ON a.id = b.code
                   WHERE a.sure >= 1
                   GROUP BY a.cz_id,b.clothing_id) ssub ON q.id = ssub.cz_id AND qsub.clothing_id = ssub.clothing_id
WHERE s.sure >= 1 AND s.id = (SELECT MAX(t.id) FROM dbo.u_move t (NOLOCK) WHERE t.cz_id = q.id AND t.sure >= 1)
AND ISNULL(q.ov_sure, 0) = 0 AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate 

--跨区调拨通知  已审已登未发货(发货单未审核登账)
INSERT INTO #temp_kczy(id,code,d_type,set_depotid,depot_id,sure_name,sure_date,clothing_id,nums)
SELECT mp.id,mp.code,'跨区调拨通知' AS d_type,mp.setdepot_id,mp.depot_id,mp.sure_name,CAST(mp.sure_date AS DATE) AS sure_date,mpsub.clothing_id,mpsub.nums
FROM dbo.u_moveplan mp (NOLOCK)
INNER JOIN dbo.u_moveplansub mpsub (NOLOCK) ON mp.id = mpsub.code
INNER JOIN #dpt dpt ON mp.setdepot_id = dpt.id
WHERE mp.sure >= 1 AND mp.d_type = 1 AND NOT EXISTS(SELECT 1 FROM dbo.u_msell ms (NOLOCK) WHERE ms.cz_id = mp.id AND ms.sure >= 1)
AND mp.sure_date BETWEEN @filter_begdate AND @filter_enddate AND ISNULL(mp.ov_sure, 0) = 0;  

INSERT INTO #temp_kczy(id,code,d_type,set_depotid,depot_id,sure_name,sure_date,clothing_id,nums)
SELECT  s.id,s.code,'跨区调拨发货' d_type,s.setdepot_id,s.depot_id,s.sure_name,CAST(s.sure_date AS DATE) AS sure_date,qsub.clothing_id,(ISNULL(qsub.nums,0) - ISNULL(ssub.nums,0)) AS nums
FROM dbo.u_msell s (NOLOCK)
        INNER JOIN #dpt dpt ON s.setdepot_id = dpt.id
        INNER JOIN dbo.u_moveplan q (NOLOCK) ON s.cz_id = q.id
        INNER JOIN dbo.u_moveplansub qsub (NOLOCK) ON q.id = qsub.code
        LEFT JOIN (SELECT a.cz_id,b.clothing_id,SUM(b.nums) AS nums
                   FROM dbo.u_msell a (NOLOCK)
                   INNER JOIN dbo.u_msellsub b (NOLOCK) ON a.id = b.code
                   WHERE a.sure >= 1
                   GROUP BY a.cz_id,b.clothing_id) ssub ON q.id = ssub.cz_id AND qsub.clothing_id = ssub.clothing_id
WHERE s.sure >= 1 AND s.id = (SELECT MAX(t.id) FROM dbo.u_msell t (NOLOCK) WHERE t.cz_id = q.id AND t.sure >= 1)
AND ISNULL(q.ov_sure, 0) = 0 AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate 

--1、配货单已审、已登、未结案、未发货
--2、发货单未生成、已生成未审核登账
INSERT INTO #temp_kczy(id,code,d_type,set_depotid,depot_id,sure_name,sure_date,clothing_id,nums)
SELECT  q.id,q.code,'配货单' d_type,q.setdepot_id,q.depot_id,q.sure_name,CAST(q.sure_date AS DATE) AS sure_date,qsub.clothing_id,qsub.nums
FROM dbo.u_quota q (NOLOCK)
INNER JOIN dbo.u_quotasub qsub (NOLOCK) ON q.id = qsub.code
INNER JOIN #dpt dpt ON q.setdepot_id = dpt.id
WHERE q.sure >= 1 AND NOT EXISTS(SELECT 1 FROM dbo.u_sell s (NOLOCK) WHERE s.cz_id = q.id AND s.sure >= 1)
AND ISNULL(q.ov_sure, 0) = 0 AND q.sure_date BETWEEN @filter_begdate AND @filter_enddate

--1、发货单已审核登账,
--2、配货单未结案,显示差异数量
INSERT INTO #temp_kczy(id,code,d_type,set_depotid,depot_id,sure_name,sure_date,clothing_id,nums)
SELECT  s.id,s.code,'发货单' d_type,s.setdepot_id,s.depot_id,s.sure_name,CAST(s.sure_date AS DATE) AS sure_date,qsub.clothing_id,(ISNULL(qsub.nums,0) - ISNULL(ssub.nums,0)) AS nums
FROM dbo.u_sell s (NOLOCK)
        INNER JOIN #dpt dpt ON s.setdepot_id = dpt.id
        INNER JOIN dbo.u_quota q (NOLOCK) ON s.cz_id = q.id
        INNER JOIN dbo.u_quotasub qsub (NOLOCK) ON q.id = qsub.code
        LEFT JOIN (SELECT a.cz_id,b.clothing_id,SUM(b.nums) AS nums
                   FROM dbo.u_sell a (NOLOCK)
                   INNER JOIN dbo.u_sellsub b (NOLOCK) ON a.id = b.code
                   WHERE a.sure >= 1
                   GROUP BY a.cz_id,b.clothing_id) ssub ON q.id = ssub.cz_id AND qsub.clothing_id = ssub.clothing_id
WHERE s.sure >= 1 AND s.id = (SELECT MAX(t.id) FROM dbo.u_sell t (NOLOCK) WHERE t.cz_id = q.id AND t.sure >= 1)
AND ISNULL(q.ov_sure, 0) = 0 AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate 

SELECT  kczy.code,setdpt.depotid setdepotid,setdpt.s_name setdepotname,dpt.depotid,dpt.s_name depotname,kczy.d_type,
		kczy.sure_name,kczy.sure_date,s.styleid,s.s_name stylename,cl.colorid,cl.colorname,sz.sizeid,sz.sizename,
        kczy.nums,sz.showorder
INTO @@temptable
FROM #temp_kczy kczy,
     dbo.b_depot setdpt (NOLOCK),
     dbo.b_depot dpt (NOLOCK),
     dbo.b_clothing clt (NOLOCK),
     dbo.b_style s (NOLOCK),
     dbo.b_color cl (NOLOCK),
     dbo.b_size sz (NOLOCK),
     #sty sty  
WHERE kczy.set_depotid = setdpt.id AND kczy.depot_id = dpt.id AND kczy.clothing_id = clt.id AND clt.style_id = s.id
        and s.id=sty.id AND clt.color_id = cl.id AND clt.size_id = sz.id;");

            // The property names of the anonymous object must match the placeholders in the batch,
            // or a placeholder is left unbound. BETWEEN keeps both end dates. Notice rows are
            // filtered on the plan's sure_date, while shipped rows are filtered on the date of the
            // shipping document.
            sql.Execute(new { filter_begdate = @filter_begdate, filter_enddate = @filter_enddate });

            // The later methods return a bare table name, but this one returns a FROM clause that
            // aliases the result as tb, for a caller to append to its own SELECT. Rows whose
            // remainder is zero or negative are not removed here. Each item is resolved to its
            // depots, style, color and size through inner joins, so an item missing any of them
            // drops out.
            return $"from {sql.TableName} as tb";
        }

        /// <summary>
        /// 查询尺码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="temp1"></param>
        /// <returns></returns>
        public DbArray QueryData_Size(DbReport db, string temp1)
        {
            // Numbers every distinct size present in temp1 across all styles, ordered by
            // b_size.showorder with size_id as the tie-break. GROUP BY leaves one row per size, so
            // ROW_NUMBER counts sizes rather than detail rows. For example, sizes with showorder
            // 1, 2 and 5 become size1, size2 and size3. QueryData builds #temp_sizegroup with this
            // same statement, so these labels are the pivot column names there.
            string sql = $@"SELECT a.size_id,b.sizeid,'size'+CONVERT(VARCHAR(100),ROW_NUMBER() OVER(ORDER BY b.showorder,a.size_id)) AS sizegroup 
FROM {temp1} a
INNER JOIN dbo.b_size b (NOLOCK) ON a.size_id=b.id
GROUP BY a.size_id,b.sizeid,b.showorder;";

            // temp1 is spliced into the text as a table name, so it must name a table holding a
            // size_id column, such as the one QueryReport1 or GetReportData returns.
            return db.Query(sql, new { });
        }

        /// <summary>
        /// 查询报表(3.0版)
        /// 根据选择的款式的尺码分类来显示报表数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryReport1(DbReport db, CloudParamEntity param)
        {
            // Distributor users get their depot restriction from AddDptUserDepot and all other
            // users from AddPowerDepot. In either case the batch joins #dpt on the sending depot,
            // setdepot_id.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            if (param.UserType == EnumUserType.分销商)
            {
                sql.AddDptUserDepot(param);
            }
            else
            {
                sql.AddPowerDepot(param);
            }
            sql.AddPowerStyle(param);
            // #temp_kczy collects one row per document and clothing item before the depot, color
            // and size names are looked up. #clothing narrows b_clothing to the styles in #sty and
            // copies the style fields each row needs. These include rptsizegrp_id, the report size
            // group that QueryData_Rises_SizeGroup later numbers. The DROP guards let the batch
            // run again on a connection where these tables still exist.
            sql.Sql.AppendLine($@"
IF OBJECT_ID('tempdb..#temp_kczy') <> 0 DROP TABLE #temp_kczy;
CREATE TABLE #temp_kczy
(
  id BIGINT,
  code VARCHAR(50) ,
  tz_states VARCHAR(50),
  d_type VARCHAR(50) ,
  setdepot_id BIGINT,
  depot_id BIGINT,
  sure_name VARCHAR(100) ,
  sure_date DATETIME ,
  styleid VARCHAR(50) ,
  stylename VARCHAR(100) ,
  st_type VARCHAR(50) ,
  st_pitch VARCHAR(50) ,
  st_sex VARCHAR(50) ,
  st_xl VARCHAR(50) ,
  color_id BIGINT,
  size_id BIGINT,
  rptsizegrp_id BIGINT,
  nums INT
);

IF OBJECT_ID('tempdb..#clothing') <> 0 DROP TABLE #clothing;
SELECT a.id,a.color_id,a.size_id,a.clothingid,b.styleid,b.s_name AS stylename,b.st_type,b.st_pitch,b.st_sex,b.st_xl,b.rptsizegrp_id
INTO #clothing
FROM b_clothing AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN #sty AS t1 ON b.id = t1.id");
            // Selects allocation orders that are approved (sure >= 1), not closed (ov_sure null or
            // 0) and dated within the range. nums is the ordered quantity minus the total shipped
            // on approved u_sell documents for the same order and item; for example, 10 ordered
            // with approved shipments of 4 and 3 gives 3. tz_states takes the notified label when
            // any u_sell row points at the order, approved or not, and the other label otherwise.
            // Only shipments from depots in #dpt and for items in #clothing are counted.
            sql.Sql.AppendLine($@"
--配货单未结案
INSERT INTO #temp_kczy(id,code,d_type,setdepot_id,depot_id,sure_name,sure_date,styleid,stylename,st_type,st_pitch,st_sex,st_xl,color_id,size_id,nums,rptsizegrp_id,tz_states)
SELECT q.id,q.code,'配货单' d_type,q.setdepot_id,q.depot_id,q.sure_name,q.sure_date,
       cloth.styleid,cloth.stylename,cloth.st_type,cloth.st_pitch,cloth.st_sex,cloth.st_xl,cloth.color_id,cloth.size_id,qsub.nums - ISNULL(sell.nums,0),cloth.rptsizegrp_id,
       (CASE WHEN EXISTS(SELECT 1 FROM dbo.u_sell (NOLOCK) t1 WHERE t1.cz_id > 0 AND t1.cz_id = q.id) 
             THEN '已通知发货' ELSE '未通知发货'END) AS tz_states
FROM dbo.u_quota q (NOLOCK)
INNER JOIN dbo.u_quotasub qsub (NOLOCK) ON q.id = qsub.code
INNER JOIN #clothing AS cloth ON qsub.clothing_id = cloth.id
INNER JOIN #dpt dpt ON q.setdepot_id = dpt.id
LEFT JOIN (
    SELECT a.cz_id,b.clothing_id,sum(b.nums) AS nums
    FROM u_sell AS a (NOLOCK)
    INNER JOIN u_sellsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN #clothing AS cloth ON b.clothing_id = cloth.id
    INNER JOIN #dpt dpt ON a.setdepot_id = dpt.id
    WHERE a.sure >= 1
    GROUP BY a.cz_id,b.clothing_id
) AS sell ON q.id = sell.cz_id AND qsub.clothing_id = sell.clothing_id
WHERE q.sure >= 1 
AND ISNULL(q.ov_sure, 0) = 0 
AND q.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            // Same shape as the allocation block, but for transfer plans with d_type 0, whose
            // shipments are the u_move and u_movesub rows linked by cz_id. The INSERT column list
            // must stay aligned with the SELECT, which puts nums before rptsizegrp_id and
            // tz_states last.
            sql.Sql.AppendLine($@"
--同区调拨通知单未结案
INSERT INTO #temp_kczy(id,code,d_type,setdepot_id,depot_id,sure_name,sure_date,styleid,stylename,st_type,st_pitch,st_sex,st_xl,color_id,size_id,nums,rptsizegrp_id,tz_states)
SELECT q.id,q.code,'仓店调拨通知单' d_type,q.setdepot_id,q.depot_id,q.sure_name,q.sure_date,
       cloth.styleid,cloth.stylename,cloth.st_type,cloth.st_pitch,cloth.st_sex,cloth.st_xl,cloth.color_id,cloth.size_id,qsub.nums - ISNULL(sell.nums,0),cloth.rptsizegrp_id,
       (CASE WHEN EXISTS(SELECT 1 FROM dbo.u_move (NOLOCK) t1 WHERE t1.cz_id > 0 AND t1.cz_id = q.id) 
             THEN '已通知发货' ELSE '未通知发货'END) AS tz_states
FROM dbo.u_moveplan AS q (NOLOCK)
INNER JOIN dbo.u_moveplansub AS qsub (NOLOCK) ON q.id = qsub.code
INNER JOIN #clothing AS cloth ON qsub.clothing_id = cloth.id
INNER JOIN #dpt AS dpt ON q.setdepot_id = dpt.id
LEFT JOIN (
    SELECT a.cz_id,b.clothing_id,sum(b.nums) AS nums
    FROM u_move AS a (NOLOCK)
    INNER JOIN u_movesub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN #clothing AS cloth ON b.clothing_id = cloth.id
    INNER JOIN #dpt dpt ON a.setdepot_id = dpt.id
    WHERE a.sure >= 1
    GROUP BY a.cz_id,b.clothing_id
) AS sell ON q.id = sell.cz_id AND qsub.clothing_id = sell.clothing_id
WHERE q.sure >= 1 AND q.d_type = 0
AND ISNULL(q.ov_sure, 0) = 0 AND q.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            // Transfer plans with d_type 1 are handled the same way but matched against u_msell
            // and u_msellsub. The d_type filter therefore decides which shipping table a plan's
            // remainder is taken from.
            sql.Sql.AppendLine($@"
--跨区调拨通知单未结案
INSERT INTO #temp_kczy(id,code,d_type,setdepot_id,depot_id,sure_name,sure_date,styleid,stylename,st_type,st_pitch,st_sex,st_xl,color_id,size_id,nums,rptsizegrp_id,tz_states)
SELECT q.id,q.code,'跨区调拨通知单' d_type,q.setdepot_id,q.depot_id,q.sure_name,q.sure_date,
       cloth.styleid,cloth.stylename,cloth.st_type,cloth.st_pitch,cloth.st_sex,cloth.st_xl,cloth.color_id,cloth.size_id,qsub.nums - ISNULL(sell.nums,0),cloth.rptsizegrp_id,
       (CASE WHEN EXISTS(SELECT 1 FROM dbo.u_msell (NOLOCK) t1 WHERE t1.cz_id > 0 AND t1.cz_id = q.id) 
             THEN '已通知发货' ELSE '未通知发货'END) AS tz_states
FROM dbo.u_moveplan AS q (NOLOCK)
INNER JOIN dbo.u_moveplansub AS qsub (NOLOCK) ON q.id = qsub.code
INNER JOIN #clothing AS cloth ON qsub.clothing_id = cloth.id
INNER JOIN #dpt AS dpt ON q.setdepot_id = dpt.id
LEFT JOIN (
    SELECT a.cz_id,b.clothing_id,sum(b.nums) AS nums
    FROM u_msell AS a (NOLOCK)
    INNER JOIN u_msellsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN #clothing AS cloth ON b.clothing_id = cloth.id
    INNER JOIN #dpt dpt ON a.setdepot_id = dpt.id
    WHERE a.sure >= 1
    GROUP BY a.cz_id,b.clothing_id
) AS sell ON q.id = sell.cz_id AND qsub.clothing_id = sell.clothing_id
WHERE q.sure >= 1 AND q.d_type = 1
AND ISNULL(q.ov_sure, 0) = 0 AND q.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            // Resolves the sending and receiving depot codes, the color and the size through inner
            // joins, so a row whose depot, color or size is missing drops out. nums != 0 removes
            // fully shipped lines but keeps negative ones, where approved shipments exceed the
            // plan. sure_date is cut to a date here, after the range test has already used the
            // full value.
            sql.Sql.AppendLine($@"
SELECT a.code,b.depotid AS setdepotid,b.s_name AS setdepotname,c.depotid,c.s_name AS depotname,a.d_type,
	   a.sure_name,CAST(a.sure_date AS DATE) AS sure_date,a.rptsizegrp_id,a.styleid,a.stylename,a.st_type,a.st_pitch,a.st_sex,a.st_xl,d.colorid,d.colorname,e.id AS size_id,
       a.nums,e.showorder,a.tz_states
INTO @@temptable
FROM #temp_kczy AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot AS c (NOLOCK) ON a.depot_id = c.id
INNER JOIN dbo.b_color AS d (NOLOCK) ON a.color_id = d.id
INNER JOIN dbo.b_size AS e (NOLOCK) ON a.size_id = e.id
WHERE a.nums != 0");
            // These lines extend the WHERE clause of the final SELECT, so they must be appended
            // directly after it and before Execute. Any other filter value, including an empty
            // one, keeps both labels in the result.
            if (param.Get("filter_tzstates").Value == "未通知发货")
            {
                sql.Sql.AppendLine("AND a.tz_states = '未通知发货'");
            }
            else if (param.Get("filter_tzstates").Value == "已通知发货")
            {
                sql.Sql.AppendLine("AND a.tz_states = '已通知发货'");
            }

            // Supplies the two range parameters used by all three insert blocks, passing the
            // values exactly as given.
            sql.Execute(new { filter_begdate = param.Get("filter_begdate").Value, filter_enddate = param.Get("filter_enddate").Value });

            // The returned name is what the size-numbering and pivot methods below take as temp1
            // or temp.
            return sql.TableName;
        }

        /// <summary>
        /// 查询报表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetReportData(DbReport db, CloudParamEntity param)
        {
            // Differs from QueryReport1 only in having no sure_date range on any of the three
            // blocks, so every open document within the depot and style restrictions is included.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            if (param.UserType == EnumUserType.分销商)
            {
                sql.AddDptUserDepot(param);
            }
            else
            {
                sql.AddPowerDepot(param);
            }
            sql.AddPowerStyle(param);
            sql.Sql.AppendLine($@"
IF OBJECT_ID('tempdb..#temp_kczy') <> 0 DROP TABLE #temp_kczy;
CREATE TABLE #temp_kczy
(
  id BIGINT,
  code VARCHAR(50) ,
  tz_states VARCHAR(50),
  d_type VARCHAR(50) ,
  setdepot_id BIGINT,
  depot_id BIGINT,
  sure_name VARCHAR(100) ,
  sure_date DATETIME ,
  styleid VARCHAR(50) ,
  stylename VARCHAR(100) ,
  st_type VARCHAR(50) ,
  st_pitch VARCHAR(50) ,
  st_sex VARCHAR(50) ,
  st_xl VARCHAR(50) ,
  color_id BIGINT,
  size_id BIGINT,
  rptsizegrp_id BIGINT,
  nums INT
);

IF OBJECT_ID('tempdb..#clothing') <> 0 DROP TABLE #clothing;
SELECT a.id,a.color_id,a.size_id,a.clothingid,b.styleid,b.s_name AS stylename,b.st_type,b.st_pitch,b.st_sex,b.st_xl,b.rptsizegrp_id
INTO #clothing
FROM b_clothing AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN #sty AS t1 ON b.id = t1.id");
            sql.Sql.AppendLine($@"
--配货单未结案
INSERT INTO #temp_kczy(id,code,d_type,setdepot_id,depot_id,sure_name,sure_date,styleid,stylename,st_type,st_pitch,st_sex,st_xl,color_id,size_id,nums,rptsizegrp_id,tz_states)
SELECT q.id,q.code,'配货单' d_type,q.setdepot_id,q.depot_id,q.sure_name,q.sure_date,
       cloth.styleid,cloth.stylename,st_type,st_pitch,st_sex,st_xl,cloth.color_id,cloth.size_id,qsub.nums - ISNULL(sell.nums,0),cloth.rptsizegrp_id,
       (CASE WHEN EXISTS(SELECT 1 FROM dbo.u_sell (NOLOCK) t1 WHERE t1.cz_id > 0 AND t1.cz_id = q.id) 
             THEN '已通知发货' ELSE '未通知发货'END) AS tz_states
FROM dbo.u_quota q (NOLOCK)
INNER JOIN dbo.u_quotasub qsub (NOLOCK) ON q.id = qsub.code
INNER JOIN #clothing AS cloth ON qsub.clothing_id = cloth.id
INNER JOIN #dpt dpt ON q.setdepot_id = dpt.id
LEFT JOIN (
    SELECT a.cz_id,b.clothing_id,sum(b.nums) AS nums
    FROM u_sell AS a (NOLOCK)
    INNER JOIN u_sellsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN #clothing AS cloth ON b.clothing_id = cloth.id
    INNER JOIN #dpt dpt ON a.setdepot_id = dpt.id
    WHERE a.sure >= 1
    GROUP BY a.cz_id,b.clothing_id
) AS sell ON q.id = sell.cz_id AND qsub.clothing_id = sell.clothing_id
WHERE q.sure >= 1 
AND ISNULL(q.ov_sure, 0) = 0");
            sql.Sql.AppendLine($@"
--同区调拨通知单未结案
INSERT INTO #temp_kczy(id,code,d_type,setdepot_id,depot_id,sure_name,sure_date,styleid,stylename,st_type,st_pitch,st_sex,st_xl,color_id,size_id,nums,rptsizegrp_id,tz_states)
SELECT q.id,q.code,'仓店调拨通知单' d_type,q.setdepot_id,q.depot_id,q.sure_name,q.sure_date,
       cloth.styleid,cloth.stylename,st_type,st_pitch,st_sex,st_xl,cloth.color_id,cloth.size_id,qsub.nums - ISNULL(sell.nums,0),cloth.rptsizegrp_id,
       (CASE WHEN EXISTS(SELECT 1 FROM dbo.u_move (NOLOCK) t1 WHERE t1.cz_id > 0 AND t1.cz_id = q.id) 
             THEN '已通知发货' ELSE '未通知发货'END) AS tz_states
FROM dbo.u_moveplan AS q (NOLOCK)
INNER JOIN dbo.u_moveplansub AS qsub (NOLOCK) ON q.id = qsub.code
INNER JOIN #clothing AS cloth ON qsub.clothing_id = cloth.id
INNER JOIN #dpt AS dpt ON q.setdepot_id = dpt.id
LEFT JOIN (
    SELECT a.cz_id,b.clothing_id,sum(b.nums) AS nums
    FROM u_move AS a (NOLOCK)
    INNER JOIN u_movesub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN #clothing AS cloth ON b.clothing_id = cloth.id
    INNER JOIN #dpt dpt ON a.setdepot_id = dpt.id
    WHERE a.sure >= 1
    GROUP BY a.cz_id,b.clothing_id
) AS sell ON q.id = sell.cz_id AND qsub.clothing_id = sell.clothing_id
WHERE q.sure >= 1 AND q.d_type = 0
AND ISNULL(q.ov_sure, 0) = 0");
            sql.Sql.AppendLine($@"
--跨区调拨通知单未结案
INSERT INTO #temp_kczy(id,code,d_type,setdepot_id,depot_id,sure_name,sure_date,styleid,stylename,st_type,st_pitch,st_sex,st_xl,color_id,size_id,nums,rptsizegrp_id,tz_states)
SELECT q.id,q.code,'跨区调拨通知单' d_type,q.setdepot_id,q.depot_id,q.sure_name,q.sure_date,
       cloth.styleid,cloth.stylename,st_type,st_pitch,st_sex,st_xl,cloth.color_id,cloth.size_id,qsub.nums - ISNULL(sell.nums,0),cloth.rptsizegrp_id,
       (CASE WHEN EXISTS(SELECT 1 FROM dbo.u_msell (NOLOCK) t1 WHERE t1.cz_id > 0 AND t1.cz_id = q.id) 
             THEN '已通知发货' ELSE '未通知发货'END) AS tz_states
FROM dbo.u_moveplan AS q (NOLOCK)
INNER JOIN dbo.u_moveplansub AS qsub (NOLOCK) ON q.id = qsub.code
INNER JOIN #clothing AS cloth ON qsub.clothing_id = cloth.id
INNER JOIN #dpt AS dpt ON q.setdepot_id = dpt.id
LEFT JOIN (
    SELECT a.cz_id,b.clothing_id,sum(b.nums) AS nums
    FROM u_msell AS a (NOLOCK)
    INNER JOIN u_msellsub AS b (NOLOCK) ON a.id = b.code
    INNER JOIN #clothing AS cloth ON b.clothing_id = cloth.id
    INNER JOIN #dpt dpt ON a.setdepot_id = dpt.id
    WHERE a.sure >= 1
    GROUP BY a.cz_id,b.clothing_id
) AS sell ON q.id = sell.cz_id AND qsub.clothing_id = sell.clothing_id
WHERE q.sure >= 1 AND q.d_type = 1
AND ISNULL(q.ov_sure, 0) = 0");
            sql.Sql.AppendLine($@"
SELECT a.code,b.depotid AS setdepotid,b.s_name AS setdepotname,c.depotid,c.s_name AS depotname,a.d_type,
	   a.sure_name,CAST(a.sure_date AS DATE) AS sure_date,a.rptsizegrp_id,a.styleid,a.stylename,a.st_type,a.st_pitch,a.st_sex,a.st_xl,d.colorid,d.colorname,e.id AS size_id,
       a.nums,e.showorder,a.tz_states
INTO @@temptable
FROM #temp_kczy AS a
INNER JOIN dbo.b_depot AS b (NOLOCK) ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot AS c (NOLOCK) ON a.depot_id = c.id
INNER JOIN dbo.b_color AS d (NOLOCK) ON a.color_id = d.id
INNER JOIN dbo.b_size AS e (NOLOCK) ON a.size_id = e.id
WHERE a.nums != 0");
            if (param.Get("filter_tzstates").Value == "未通知发货")
            {
                sql.Sql.AppendLine("AND a.tz_states = '未通知发货'");
            }
            else if (param.Get("filter_tzstates").Value == "已通知发货")
            {
                sql.Sql.AppendLine("AND a.tz_states = '已通知发货'");
            }

            // No parameters are passed because this batch contains no placeholders.
            sql.Execute(new { });
            return sql.TableName;
        }

        /// <summary>
        /// 取出增加的尺码(2.0)
        /// 根据查询数据取增加的尺码类型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="temp1"></param>
        /// <returns></returns>
        public string QueryData_Rises_SizeGroup(DbReport db, string temp1, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            sql.AddPowerStyle(p);
            // For each report size group used in temp1, lists that group's sizes from b_sizegroups
            // and numbers them from size1 within the group, ordered by showorder and then sizeid.
            // Because numbering restarts per group, size1 can be a different size in two groups,
            // so the pivot has to join on rptsizegrp_id and size_id together. For example, a group
            // with S, M and L gives size1 to size3, and a group with 30 and 32 gives size1 and
            // size2. Sizes listed in a group but absent from temp1 still receive a number.
            sql.AppendLine($@"
SELECT a.rptsizegrp_id,d.id AS size_id,'size'+CAST(ROW_NUMBER() OVER(PARTITION BY rptsizegrp_id ORDER BY rptsizegrp_id,d.showorder,d.sizeid) AS VARCHAR(100)) AS sizegroup
INTO @@temptable
FROM (
    SELECT rptsizegrp_id 
    FROM {temp1} a
    GROUP BY rptsizegrp_id
) a
INNER JOIN dbo.b_sizegroup b ON a.rptsizegrp_id=b.id
INNER JOIN dbo.b_sizegroups c ON b.id=c.code
INNER JOIN dbo.b_size d ON d.id=c.size_id
GROUP BY a.rptsizegrp_id,d.id,d.sizeid,d.showorder
ORDER BY sizegroup");
            // The created table holds rptsizegrp_id, size_id and sizegroup, which are the columns
            // QueryData_SizeNumber and QueryData_Rises_Pivot read from their temp2.
            sql.Execute(new { });
            return sql.TableName;
        }

        /// <summary>
        /// 取出增加的尺码(1.0)
        /// 根据查询数据取增加的最大尺码值
        /// </summary>
        /// <param name="db"></param>
        /// <param name="temp2"></param>
        /// <returns></returns>
        public int QueryData_SizeNumber(DbReport db, string temp2)
        {
            // Strips the four-character prefix and casts the rest, so size12 gives RIGHT('size12',
            // 2) = '12', which is 12. Sorting on the integer rather than the text keeps size12
            // above size9. The result is the largest size count of any group, which is how many
            // stock columns the pivot needs for every group to fit.
            string sql = $@"SELECT TOP 1 CAST(RIGHT(sizegroup,len(sizegroup)-4) AS INT) as number
FROM {temp2}
ORDER BY CAST(RIGHT(sizegroup,len(sizegroup)-4) AS INT) DESC";//把尺码的出现的最大个数当成次数循环出来。
            // The value is read from the number column; QueryData_Rises_Pivot takes it as its
            // number argument, which must be at least 1.
            return db.QueryItem(sql, new { }).GetInt32("number");
        }

        /// <summary>
        /// 3.0版
        /// 根据款式的尺码对应的尺码组来显示换算组
        /// </summary>
        /// <param name="db"></param>
        /// <param name="temp"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray QuerySizeGroup(DbReport db, string temp, CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            // For each size group referenced in temp, returns the group's code and name together
            // with each sizeid and its sizeN label. PARTITION BY a.id and the showorder then
            // sizeid ordering mirror QueryData_Rises_SizeGroup, so size3 here names the same size
            // as the stock3 column the pivot produces for that group. Changing one ordering
            // without the other would mislabel columns.
            sb.AppendLine($@"
SELECT a.code,a.name,c.sizeid,'size'+CONVERT(VARCHAR(100),ROW_NUMBER() OVER(PARTITION BY a.id ORDER BY a.id,c.showorder,c.sizeid)) AS sizegroup
FROM dbo.b_sizegroup a
INNER JOIN dbo.b_sizegroups b ON a.id=b.code 
INNER JOIN dbo.b_size c ON b.size_id=c.id
WHERE EXISTS(SELECT 1 FROM {temp} t1 WHERE t1.rptsizegrp_id=a.id)
GROUP BY a.code,a.name,c.sizeid,a.id,c.showorder
order by a.id,c.showorder");
            return db.Query(sb.ToString(), new { });
        }

        /// <summary>
        /// 查询大类透视是表的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="temp1"></param>
        /// <returns></returns>
        public string QueryData_Rises_Pivot(DbReport db, string temp1, string temp2, int number, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            if (p.UserType == EnumUserType.分销商)
            {
                sql.AddDptUserDepot(p);
            }
            else
            {
                sql.AddPowerDepot(p);
            }
            sql.AddPowerStyle(p);
            // Accumulates the ISNULL(sizeN,0) terms that are summed into stock_total.
            string stock_total = "";
            sql.AppendLine($"if object_id('tempdb.dbo.#stock_recordsday')<>0 drop table #stock_recordsday;\r\nselect * \r\ninto #stock_recordsday\r\nfrom {temp1};");
            // The CTE tags each detail row with its sizeN label by joining on both rptsizegrp_id
            // and size_id; rows whose size is not listed in temp2 for their group are dropped. It
            // also carries nums a second time as stock_total. PIVOT groups by every column it does
            // not pivot, so that copy splits the pivot output by quantity, and the outer GROUP BY
            // with MAX folds these rows back into one per document, style and color. xuhao numbers
            // the grouped rows by style and then color.
            sql.AppendLine($@"
WITH sub AS
(
SELECT a.code,a.tz_states,a.setdepotid,a.setdepotname,a.depotid,a.depotname,a.d_type,a.sure_name,a.sure_date,a.styleid,a.stylename,a.st_type,a.st_pitch,a.st_sex,a.st_xl,a.colorid,a.colorname,a.nums,a.nums as stock_total,b.sizegroup
FROM {temp1} a
INNER JOIN {temp2} b ON b.rptsizegrp_id = a.rptsizegrp_id AND b.size_id = a.size_id
)
SELECT 
row_number() over(order by styleid,colorid) as xuhao,
code,tz_states,setdepotid,setdepotname,depotid,depotname,d_type,sure_name,sure_date,styleid,stylename,st_type,st_pitch,st_sex,st_xl,colorid,colorname");
            // For number = 3 this adds max(size1) AS stock1 through max(size3) AS stock3 and
            // builds ISNULL(size1,0)+ISNULL(size2,0)+ISNULL(size3,0)+. Columns beyond a group's
            // own size count stay null for that group's rows.
            for (int i = 1; i <= number; i++)
            {
                sql.AppendLine($",max(size{i}) AS stock{i}");
                stock_total = stock_total + $"ISNULL(size{i},0)+";
            }
            // Drops the trailing plus. number must be at least 1: with 0 the string is empty,
            // Remove receives index -1, and it throws ArgumentOutOfRangeException.
            stock_total = stock_total.Remove(stock_total.Length - 1, 1);
            // SUM runs over the pivot rows that the GROUP BY folds together, adding up each row's
            // size columns into the total for the line.
            sql.AppendLine($",SUM({stock_total}) as stock_total");
            sql.AppendLine($@"
INTO @@temptable
FROM sub a
PIVOT(SUM(nums) FOR sizegroup IN (");
            // Emits the IN list size1, size2 and so on, with a comma before every name but the
            // first. These names must match the sizegroup values in temp2, otherwise the
            // corresponding columns come out null.
            for (int i = 1; i <= number; i++)
            {
                if (i == 1)
                {
                    sql.AppendLine($"size{i}");
                }
                else
                {
                    sql.AppendLine($",size{i}");
                }
            }
            // Closes the pivot with alias t1. The GROUP BY list must name every non-aggregated
            // column in the SELECT above.
            sql.AppendLine(@")) AS t1
            GROUP BY code,tz_states,setdepotid,setdepotname,depotid,depotname,d_type,sure_name,sure_date,styleid,stylename,st_type,st_pitch,st_sex,st_xl,colorid,colorname;");

            sql.Execute(new { });
            return sql.TableName;
        }
        /// <summary>
        /// 取查询结果
        /// </summary>
        /// <param name="db"></param>
        /// <param name="arr_size"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string QueryData(DbReport db, string temp1, DbArray arr_size, CloudParamEntity p)
        {
            // Provides the other layout: sizes are numbered once across all of temp1 rather than
            // per group, so every style shares one set of columns and detail rows are joined on
            // size_id alone.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            if (p.UserType == EnumUserType.分销商)
            {
                sql.AddDptUserDepot(p);
            }
            else
            {
                sql.AddPowerDepot(p);
            }
            sql.AddPowerStyle(p);
            string stock_total = "";
            // Rebuilds the numbering with the same statement as QueryData_Size, so arr_size should
            // be that method's result for the same temp1. A label in arr_size that this numbering
            // does not produce becomes an all-null column. A produced label missing from arr_size
            // has its quantities left out of both the columns and stock_total.
            sql.AppendLine($@"
if object_id('tempdb..#temp_sizegroup') <> 0 drop table #temp_sizegroup;
SELECT a.size_id,b.sizeid,'size'+CONVERT(VARCHAR(100),ROW_NUMBER() OVER(ORDER BY b.showorder,a.size_id)) AS sizegroup 
INTO  #temp_sizegroup
FROM {temp1} a
INNER JOIN dbo.b_size b (NOLOCK) ON a.size_id=b.id
GROUP BY a.size_id,b.sizeid,b.showorder;

with sub as
(
SELECT a.code,a.tz_states,a.setdepotid,a.setdepotname,a.depotid,a.depotname,a.d_type,a.sure_name,a.sure_date,a.styleid,a.stylename,a.st_type,a.st_pitch,a.st_sex,a.st_xl,a.colorid,a.colorname,a.nums,a.nums as stock_total,b.sizegroup
FROM {temp1} a
INNER JOIN #temp_sizegroup b ON a.size_id=b.size_id
)
SELECT row_number() over(order by code,styleid,colorid) as xuhao,
code,tz_states,setdepotid,setdepotname,depotid,depotname,d_type,sure_name,sure_date,styleid,stylename,st_type,st_pitch,st_sex,st_xl,colorid,colorname");
            // For each size row, adds max(sizeK) AS stock_sizeK. The column names here therefore
            // carry the full label, as in stock_size1, unlike stock1 in QueryData_Rises_Pivot.
            foreach (var item in arr_size)
            {
                sql.AppendLine($",max({item.GetString("sizegroup")}) AS stock_{item.GetString("sizegroup")}");
                stock_total = stock_total + $"ISNULL({item.GetString("sizegroup")},0)+";
            }
            // An empty arr_size leaves stock_total empty, and Remove then throws, so at least one
            // size row is required.
            stock_total = stock_total.Remove(stock_total.Length - 1, 1);
            sql.AppendLine($",SUM({stock_total}) as stock_total");
            sql.AppendLine(@"
INTO @@temptable
FROM sub a
pivot(sum(nums) for sizegroup in (");
            // IndexOf(item) == 0 marks the first element, which is written without a leading
            // comma.
            foreach (var item in arr_size)
            {
                if (arr_size.IndexOf(item) == 0)
                {
                    sql.AppendLine($"{item.GetString("sizegroup")}");
                }
                else
                {
                    sql.AppendLine($",{item.GetString("sizegroup")}");
                }
            }
            // Uses the same grouping as QueryData_Rises_Pivot, but xuhao here orders by code first
            // and then by style and color.
            sql.AppendLine(@")) as t1
            GROUP BY code,tz_states,setdepotid,setdepotname,depotid,depotname,d_type,sure_name,sure_date,styleid,stylename,st_type,st_pitch,st_sex,st_xl,colorid,colorname;");

            sql.Execute(new { });
            return sql.TableName;
        }
    }
}
