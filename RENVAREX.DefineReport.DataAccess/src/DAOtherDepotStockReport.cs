/*
 * Builds depot stock reports that show quantities as one column per size. Each method composes
 * T-SQL on its own SqlBuilderEntity and runs it, and the report methods select their rows into
 * @@temptable and return the builder's TableName. Every method first queues the depot permission
 * step, then fills #sty with the styles the user may see, narrowed by filter_seach when that text
 * is not empty. GetOtherDepotStockReport gets its size columns from GetSizeList and splices them
 * into a fixed PIVOT over stock records up to an end date. The numbered variants read current
 * b_stock quantities and build their size columns inside SQL with dynamic SQL.
 */
using System;
using System.Linq;
using System.Text;

using System.Data;
using System.Data.SqlClient;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DAOtherDepotStockReport
    {
        /// <summary>
        /// 报表主查询
        /// </summary>
        public string GetOtherDepotStockReport(DbReport db, CloudParamEntity param)
        {
            var b = new SqlBuilderEntity(db);

            #region 仓库权限、款号表
            // Must come before the report SQL below, which filters depots with EXISTS against
            // #getdpt.
            b.AddPowerGetdpt(param);
            // An empty value means no search, and style selection is left to AddPowerStyle; any
            // other text is matched as a substring of name_id, name or helpid.
            var filter_seach = param.Get("filter_seach").Value; //款号/名称/助记符
            if (filter_seach != "")
            {
                // This branch fills #sty from the user's style permission table, limited to rows
                // that are selected, accessible and match the search, as the other methods do.
                b.AppendLine("select id into #sty from " + param.PowerDb_name + ".dbo.power_sty" + param.UserId +
                    " where selection=1 AND access = 1 AND (name_id like '%' + @filter_seach + '%' or name like '%' + @filter_seach + '%' or helpid like '%' + @filter_seach + '%')");
            }
            else
            {
                // With no search text, the main query's EXISTS on #sty depends on this call to
                // provide that table.
                b.AddPowerStyle(param);
            }
            #endregion

            //尺码集合
            var size = GetSizeList(db, param);

            //主语句
            b.Append(string.Format(@"
SELECT ROW_NUMBER() OVER(ORDER BY t.depot_code,t.style_code,t.color_code) AS xuhao,
       t.depot_code,t.depot_name,t.supp_name,t.style_code,t.style_name,t.style_sex,t.style_pitch,t.style_patern,t.style_year,t.style_month,t.style_dl,
       t.style_xl,t.style_type,t.color_code,t.color_name,CAST(({0}) * t.x_price AS decimal(18, 2)) AS sums,
       CAST(t.x_price AS decimal(18, 2)) AS price {1},{2} nums
INTO @@temptable
FROM (
      SELECT depot.depotid depot_code,depot.s_name depot_name,supp.s_name supp_name,style.styleid style_code,style.s_name style_name,color.colorid color_code,
          color.colorname color_name,size.sizeid size_code,style.st_sex style_sex,style.st_pitch style_pitch,style.st_patern style_patern,style.st_year style_year,
          style.st_month style_month,style.st_dl style_dl,style.st_xl style_xl,style.st_type style_type,
          SUM(ISNULL(main.io_type, 0) * ISNULL(main.nums, 0)) AS nums,style.x_price
      FROM b_stock_records AS main (NOLOCK)
      INNER JOIN b_clothing sku (NOLOCK) ON sku.id = main.clothing_id
      INNER JOIN b_size size (NOLOCK) ON size.id = sku.size_id
      INNER JOIN b_color color (NOLOCK) ON color.id = sku.color_id
      INNER JOIN b_style style (NOLOCK) ON style.id = sku.style_id
      INNER JOIN b_depot depot (NOLOCK) ON depot.id = main.depot_id
      LEFT JOIN b_supplier supp (NOLOCK) ON supp.id = style.supplier_id
      WHERE main.byjxc = 1
      AND main.sure_date <= @filter_date
      AND EXISTS ( SELECT 1 FROM #getdpt getdpt WHERE getdpt.id = depot.id )
      AND EXISTS ( SELECT 1 FROM #sty sty WHERE sty.id = style.id )
      AND ISNULL ( size.sizeid, '' ) <> ''
      AND ISNULL ( size.sizename, '' ) <> ''
      GROUP BY depot.depotid,depot.s_name,supp.s_name,style.styleid,style.s_name,color.colorid,color.colorname,size.sizeid,style.st_sex,
              style.st_pitch,style.st_patern,style.st_year,style.st_month,style.st_dl,style.st_xl,style.st_type,style.x_price
) AS main
PIVOT (SUM(main.nums) FOR size_code IN ({3})) AS t
ORDER BY t.depot_code,t.style_code,t.color_code;",
                         size.GetString("nums"),//数量
                         size.GetString("filter"),
                         size.GetString("nums"),
                         size.GetString("pivot") //尺码
                    )
            );

            // Stock records with byjxc = 1 and sure_date up to the end date are summed per depot,
            // style, colour and size as io_type times nums, with NULLs counted as 0, and then
            // pivoted by size. Example: S = 3, M = 2 and x_price 50 give size_S 3, size_M 2, nums
            // 5 and sums 250.00. Only the search text and the date are bound as parameters.
            b.Execute(new { filter_date = param.Get("filter_enddate").Value, filter_seach = filter_seach }); //filter_date 实际库存截至日期

            return b.TableName;
        }

        /// <summary>
        /// 获取尺码集合
        /// </summary>
        public DbObject GetSizeList(DbReport db, CloudParamEntity param)
        {
            var b = new SqlBuilderEntity(db);
            //款号
            b.AddPowerGetdpt(param);
            var filter_seach = param.Get("filter_seach").Value;
            if (filter_seach != "")
            {
                // Drops any existing #sty first, because SELECT INTO fails when the target table
                // already exists.
                b.AppendLine(
                @"IF OBJECT_ID('tempdb.dbo.#sty')<>0 DROP TABLE #sty;
select id into #sty from " + param.PowerDb_name + ".dbo.power_sty" + param.UserId +
                   @" where selection=1 AND access = 1 AND (name_id like '%' + @filter_seach + '%'
or name like '%' + @filter_seach + '%' or helpid like '%' + @filter_seach + '%')");
            }
            else
            {
                b.AddPowerStyle(param);
            }
            // Sizes come from every SKU of the permitted styles, not only stocked ones. They are
            // grouped so each code and name pair appears once, and ordered by showorder. Empty
            // codes or names are excluded exactly as the report's inner query excludes them, so
            // every pivoted size has a matching column.
            b.Append(@"
SELECT size.sizeid size_code,size.sizename size_name
FROM b_clothing sku (NOLOCK)
INNER JOIN b_size size (NOLOCK) ON size.id = sku.size_id
INNER JOIN b_style style (NOLOCK) ON style.id = sku.style_id
WHERE EXISTS(SELECT 1 FROM #sty sty WHERE sty.id = sku.style_id )
     AND ISNULL(size.sizeid, '') <> ''
     AND ISNULL(size.sizename, '') <> ''
GROUP BY size.sizeid,size.sizename,size.showorder
ORDER BY size.showorder;");
            b.Execute(new { filter_seach = param.Get("filter_seach").Value });

            string pgkeyid = b.TableName;//生成临时后的ID

            // An empty result means no style in #sty has a size with both a code and a name.
            var arr = b.Query(new { filter_seach = param.Get("filter_seach").Value });
            // Also protects the Substring calls below, which would be given a length of -1 on an
            // empty builder and throw.
            if (arr.Count < 1) throw new Exception("无有效尺码!");

            var result = new DbObject();
            var sbPivot = new StringBuilder();
            var sbFilter = new StringBuilder();
            var sbNums = new StringBuilder();

            // Example: for sizes S and M, pivot becomes " [S] , [M] ,", filter becomes ", [S]
            // 'size_S', [M] 'size_M'" and nums becomes " ISNULL ( [S], 0 ) + ISNULL ( [M], 0 ) +".
            foreach (var row in arr)
            {
                sbPivot.Append(string.Format(" [{0}] ,", row.GetString("size_code")));
                sbFilter.Append(string.Format(", [{0}] 'size_{1}'", row.GetString("size_code"), row.GetString("size_code")));
                sbNums.Append(string.Format(" ISNULL ( [{0}], 0 ) +", row.GetString("size_code")));
            }

            result.Add("list", arr);
            // Removes the one trailing comma so the text is a valid IN list. filter keeps its
            // leading comma because it is spliced directly after the price column.
            result.Add("pivot", sbPivot.ToString().Substring(0, sbPivot.ToString().Length - 1)); //尺码代码
            result.Add("filter", sbFilter.ToString()); //过滤数据源
            // Removes the trailing plus. ISNULL matters because PIVOT yields NULL for a size with
            // no rows, and a single NULL term would make the whole total NULL.
            result.Add("nums", sbNums.ToString().Substring(0, sbNums.ToString().Length - 1)); //数量

            return result;
        }

        /// <summary>
        /// 获取尺码集合
        /// </summary>
        public DbArray GetSize(DbReport db, CloudParamEntity p, string getdpt)
        {
            var builder = new SqlBuilderEntity(db);

            builder.AddPowerGetdpt(p);

            //款号
            string styName = p.Get("filter_seach").Value.Trim();
            // The text is trimmed first, so whitespace alone counts as no search and goes to
            // AddPowerStyle.
            if (styName != "")
            {
                builder.AppendLine(
                @"IF OBJECT_ID('tempdb.dbo.#sty')<>0 DROP TABLE #sty;
select id into #sty from " + p.PowerDb_name + ".dbo.power_sty" + p.UserId +
                   @" where selection=1 AND access = 1 AND (name_id like '%' + @filter_seach + '%'
or name like '%' + @filter_seach + '%' or helpid like '%' + @filter_seach + '%')");
            }
            else
            {
                builder.AddPowerStyle(p);
            }

            // {0} is the caller's depot table name, inserted as-is. Stock rows for permitted
            // depots and styles are copied into #Temp_STOCK, and the distinct sizes found in them
            // are returned in showorder, each size id paired with its code.
            builder.Sql.Append(string.Format(@"
;WITH sub AS
(
    SELECT a.*,b.style_id,b.color_id,b.size_id
    FROM dbo.b_stock a (NOLOCK)
    INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id = b.id
    WHERE 1=1
    AND EXISTS(SELECT 1 FROM {0} t1 WHERE a.depot_id=t1.id)
    AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
)
SELECT * INTO #Temp_STOCK FROM sub a

SELECT b.id AS size_id,b.sizeid as size_code
FROM #Temp_STOCK a
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder
ORDER BY b.showorder;
", getdpt));

            return builder.Query(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value, filter_seach = styName });
        }

        /// <summary>
        /// Stock-by-size report on current b_stock quantities (k_num, with no date filter) for the
        /// depots listed in the table named by getdpt. It includes supplier, helpid and style
        /// attribute columns, and its size columns come from the sizes actually present.
        /// </summary>
        public string GetOtherDepotStockReport1(DbReport db, CloudParamEntity param, string getdpt)
        {
            var b = new SqlBuilderEntity(db);

            #region 仓库权限、款号表
            b.AddPowerGetdpt(param);
            var filter_seach = param.Get("filter_seach").Value; //款号/名称/助记符
            if (filter_seach != "")
            {
                b.AppendLine(
                @"IF OBJECT_ID('tempdb.dbo.#sty')<>0 DROP TABLE #sty;
select id into #sty from " + param.PowerDb_name + ".dbo.power_sty" + param.UserId +
                   @" where selection=1 AND access = 1 AND (name_id like '%' + @filter_seach + '%'
or name like '%' + @filter_seach + '%' or helpid like '%' + @filter_seach + '%')");
            }
            else
            {
                b.AddPowerStyle(param);
            }
            #endregion
            // #tmp1 holds one row per stock record with its descriptive columns, size code,
            // quantity and style price. It is dropped first so a repeat run in the same session
            // starts empty.
            b.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#tmp1') <> 0 DROP TABLE #tmp1;
CREATE TABLE #tmp1
(
    depot_code VARCHAR(50),
    depot_name VARCHAR(50),
    supp_name VARCHAR(50),
    style_code VARCHAR(50),
    style_name VARCHAR(50),
    helpid VARCHAR(50),
    style_sex VARCHAR(50),
    style_pitch VARCHAR(50),
    style_patern VARCHAR(50),
    style_year VARCHAR(50),
    style_month VARCHAR(50),
    style_dl VARCHAR(50),
    style_xl VARCHAR(50),
    style_type VARCHAR(50),
    color_code VARCHAR(50),
    color_name VARCHAR(50),
    style_id VARCHAR(50),
    color_id VARCHAR(50),
    size_id VARCHAR(50),
    sizeid VARCHAR(50),
    nums int,
    price decimal(18,2)
)
");

            // The pivot runs inside EXEC, and a # table created there disappears when EXEC
            // returns, so the result goes to a ## table. The GUID in "N" format (32 hex digits, no
            // hyphens) keeps the name a valid identifier and distinct between concurrent runs.
            var countTable = "##count_" + Guid.NewGuid().ToString("N");
            // Zero quantities become NULL, so empty cells stay blank and a line whose sizes are
            // all zero totals NULL. @sql gets one SUM(CASE) column per distinct sizeid, named with
            // QUOTENAME; sizes S and M give columns [S] and [M]. Then come nums and sums =
            // sum(nums*price). If #tmp1 is empty, @sql stays NULL and only nums and sums are
            // built, so no leading comma appears.
            b.Sql.AppendLine(string.Format(
                @"
INSERT INTO #tmp1(depot_code,depot_name,supp_name,style_code,style_name,helpid,style_sex,style_pitch,style_patern,style_year,style_month,
                  style_dl,style_xl,style_type,color_code,color_name,style_id,color_id,size_id,sizeid,nums,price)
SELECT a.depotid,a.s_name,g.s_name,d.styleid,d.s_name,d.helpid,d.st_sex,d.st_pitch,d.st_patern,d.st_year,
d.st_month,d.st_dl,d.st_xl,d.st_type,e.colorid,e.colorname,d.id,e.id,f.id,f.sizeid,a.k_num,d.x_price
FROM b_clothing AS b (NOLOCK)
INNER JOIN 
(
    SELECT aa.depot_id,cc.depotid,cc.s_name,aa.clothing_id,aa.k_num
    FROM b_stock AS aa (nolock) 
    INNER JOIN b_depot AS cc (nolock) ON aa.depot_id = cc.id
    WHERE 1=1
    AND EXISTS(SELECT 1 from {0} AS t0 WHERE aa.depot_id = t0.id)
) AS a ON b.id=a.clothing_id
LEFT JOIN b_style AS d (nolock) ON b.style_id = d.id
LEFT JOIN b_color AS e (nolock) ON b.color_id = e.id
LEFT JOIN b_size AS f (nolock) ON b.size_id = f.id
LEFT JOIN b_supplier AS g (nolock) ON d.supplier_id = g.id
WHERE 1=1
AND EXISTS(SELECT 1 FROM #sty t1 WHERE b.style_id = t1.id)

UPDATE a SET a.nums = NULL FROM #tmp1 a where a.nums = 0;

if object_id('tempdb..{1}')<>0 drop table {1};
DECLARE @sql varchar(max)
SELECT @sql = isnull(@sql + ',' + CHAR(13), '') + 'sum(case when #tmp1.[sizeid]=''' + LTRIM(#tmp1.[sizeid]) + ''' then [nums] else NULL end) as ' + QUOTENAME(#tmp1.[sizeid])
FROM #tmp1 
GROUP BY #tmp1.[sizeid]

IF @sql IS NULL
BEGIN
SELECT @sql=''
    SELECT @sql=@sql+char(13)+'sum([nums]) as '+quotename('nums') 
END
ELSE
BEGIN
    SELECT @sql=@sql+','+char(13)+'sum([nums]) as '+quotename('nums') 
END

SELECT @sql=@sql+','+CHAR(13)+'sum([nums]*[price]) as '+QUOTENAME('sums') 
SELECT @sql = '
SELECT 
       [depot_code],[depot_name],[supp_name],[style_code],[style_name],[helpid],
       [style_sex],[style_pitch],[style_patern],[style_year],[style_month],[style_dl],
       [style_xl],[style_type],[color_code],[color_name],[price],' + @sql + ' 
INTO {1}
FROM #tmp1 
GROUP BY [depot_code],[depot_name],[supp_name],[style_code],[style_name],[helpid],[style_sex],
         [style_pitch],[style_patern],[style_year],[style_month],[style_dl],[style_xl],[style_type],
         [color_code],[color_name],[price]
ORDER BY [depot_code],[style_code],[color_code] '

EXEC(@sql)", getdpt, countTable));

            // The comparison is an exact string match on "True". It removes lines whose total is
            // NULL, meaning every size was zero or missing, because SUM over only NULLs is NULL; a
            // colour with S = 0 and M = 0 is therefore dropped.
            if (param.Get("filter_zeronums").Value == "True")
            {
                b.Sql.AppendLine(" \r\nDELETE FROM " + countTable + " WHERE nums IS NULL ");
            }

            // Numbers the rows in depot, style and colour order into @@temptable, then drops the
            // global table so it does not outlive this batch.
            b.Sql.AppendLine("select ROW_NUMBER() OVER(ORDER BY depot_code,style_code,color_code) AS xuhao,* into @@temptable from " + countTable + ";\r\ndrop table " + countTable);

            // Only @filter_seach is bound; the depot table name and the generated table name are
            // already part of the SQL text.
            b.Execute(new { filter_seach = filter_seach });

            return b.TableName;
        }
        /// <summary>
        /// Follows the same flow as GetOtherDepotStockReport1, but #tmp1 and the output keep only
        /// depot, style and colour codes and names plus price, so the select list and GROUP BY are
        /// shorter.
        /// </summary>
        public string GetOtherDepotStockReport2(DbReport db, CloudParamEntity param, string getdpt)
        {
            var b = new SqlBuilderEntity(db);

            #region 仓库权限、款号表
            b.AddPowerGetdpt(param);
            var filter_seach = param.Get("filter_seach").Value; //款号/名称/助记符
            if (filter_seach != "")
            {
                b.AppendLine(
                @"IF OBJECT_ID('tempdb.dbo.#sty')<>0 DROP TABLE #sty;
select id into #sty from " + param.PowerDb_name + ".dbo.power_sty" + param.UserId +
                   @" where selection=1 AND access = 1 AND (name_id like '%' + @filter_seach + '%'
or name like '%' + @filter_seach + '%' or helpid like '%' + @filter_seach + '%')");
            }
            else
            {
                b.AddPowerStyle(param);
            }
            #endregion
            b.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#tmp1') <> 0 DROP TABLE #tmp1;
CREATE TABLE #tmp1
(
    depot_code VARCHAR(50),
    depot_name VARCHAR(50),
    style_code VARCHAR(50),
    style_name VARCHAR(50),
    color_code VARCHAR(50),
    color_name VARCHAR(50),
    style_id VARCHAR(50),
    color_id VARCHAR(50),
    size_id VARCHAR(50),
    sizeid VARCHAR(50),
    nums int,
    price decimal(18,2)
)
");

            // A fresh global table name for each call, as in GetOtherDepotStockReport1, so
            // concurrent runs do not collide.
            var countTable = "##count_" + Guid.NewGuid().ToString("N");
            b.Sql.AppendLine(string.Format(
                @"
INSERT INTO #tmp1(depot_code,depot_name,style_code,style_name,color_code,color_name,style_id,color_id,size_id,sizeid,nums,price)
SELECT a.depotid,a.s_name,d.styleid,d.s_name,e.colorid,e.colorname,d.id,e.id,f.id,f.sizeid,a.k_num,d.x_price
FROM b_clothing AS b (NOLOCK)
INNER JOIN
(
    SELECT aa.depot_id,cc.depotid,cc.s_name,aa.clothing_id,aa.k_num
    FROM b_stock AS aa (nolock) 
    INNER JOIN b_depot AS cc (nolock) ON aa.depot_id=cc.id
    WHERE 1 = 1
    AND EXISTS(SELECT 1 FROM {0} AS t0 WHERE aa.depot_id = t0.id)
) AS a ON b.id = a.clothing_id
LEFT join b_style d (nolock) ON b.style_id=d.id
LEFT join b_color e (nolock) ON b.color_id=e.id
LEFT join b_size f (nolock) ON b.size_id=f.id
LEFT join b_supplier g(nolock) ON d.supplier_id=g.id
WHERE 1=1
AND EXISTS(SELECT 1 FROM #sty AS t1 WHERE b.style_id = t1.id)

UPDATE a SET a.nums = NULL FROM #tmp1 a WHERE a.nums = 0;

if object_id('tempdb..{1}')<>0 drop table {1};

declare @sql varchar(max)
SELECT @sql = ISNULL(@sql + ',' + CHAR(13), '') + 'sum(case when #tmp1.[sizeid]=''' + LTRIM(#tmp1.[sizeid]) + ''' then [nums] else NULL end) as ' + QUOTENAME(#tmp1.[sizeid])
FROM #tmp1 
GROUP BY #tmp1.[sizeid]

IF @sql IS NULL
BEGIN
SELECT @sql=''
select @sql=@sql+char(13)+'sum([nums]) as '+quotename('nums') 
END
ELSE
BEGIN
select @sql=@sql+','+char(13)+'sum([nums]) as '+quotename('nums') 
END

select @sql=@sql+','+CHAR(13)+'sum([nums]*[price]) as '+QUOTENAME('sums') 
SELECT @sql = '
SELECT 
       [depot_code],[depot_name],[style_code],[style_name],[color_code],[color_name],[price],' + @sql + ' 
INTO {1}
FROM #tmp1 
GROUP BY [depot_code],[depot_name],[style_code],[style_name],[color_code],[color_name],[price] 
ORDER BY [depot_code],[style_code],[color_code] '

EXEC(@sql)", getdpt, countTable));

            // Same rule as GetOtherDepotStockReport1: with "True", lines whose size cells are all
            // NULL are removed before numbering.
            if (param.Get("filter_zeronums").Value == "True")
            {
                b.Sql.AppendLine(" \r\nDELETE FROM " + countTable + " WHERE nums IS NULL ");
            }

            b.Sql.AppendLine("select ROW_NUMBER() OVER(ORDER BY depot_code,style_code,color_code) AS xuhao,* into @@temptable from " + countTable + ";\r\ndrop table " + countTable);

            b.Execute(new { filter_seach = filter_seach });

            return b.TableName;
        }

        /// <summary>
        /// 获取数据权限（按当前用户增加权限表），并返回临时表
        /// </summary>
        public DbArray GetGetdpt(DbReport db, CloudParamEntity param, string temp)
        {
            var builder = new SqlBuilderEntity(db);

            //获取当前用户数据权限（仓库）
            builder.AddPowerGetdpt(param);

            // #user collects the data-permission entries of param.User_Id, one row per type and
            // data id. #merchant keeps the ids of parent merchants whose by3 is 1 and that have a
            // child merchant with nonzero states. #get maps each depot with nonzero states to its
            // parent merchant. The final select writes into the table named by temp the #getdpt
            // depot ids whose parent merchant is in #merchant; a depot without a parent gets a
            // NULL id and drops out.
            builder.Sql.AppendLine(string.Format(@"
if OBJECT_ID('tempdb..#user')<>0 drop table #user
SELECT a.d_type,a.data_id,MAX(a.d_type_name) AS d_type_name,MAX(a.code) AS code,MAX(a.name) AS name
into #user FROM view_plat_user_datahty  a,dbo.plat_datahty b
where a.user_id = {0}
  and a.data_id = b.id
GROUP BY a.d_type,a.data_id
ORDER BY a.d_type,MAX(CASE ISNULL(b.showorder,0) WHEN 0 THEN 99999 ELSE b.showorder END),
MAX(a.code),MAX(a.name)

if OBJECT_ID('tempdb..#merchant')<>0 drop table #merchant
SELECT distinct ISNULL(s1.by3,0) AS bynum,
   s1.id
into #merchant FROM dbo.b_merchant a
LEFT JOIN s_datahtysub b ON a.id=b.data_id AND b.code in (select data_id from #user ) AND b.d_type=2
LEFT JOIN dbo.b_merchant s1 ON a.parentid = s1.id
where isnull(a.states,0) <> 0  and s1.by3=1

--不要收货权限限制
if OBJECT_ID('tempdb..#get')<>0 drop table #get
SELECT  s1.id,a.id depot_id
into  #get FROM dbo.b_depot a
LEFT JOIN dbo.b_merchant s1 ON a.parentid = s1.id
where isnull(a.states,0) <> 0 ;

with sub as (
select  a.depot_id id from #get a 
inner join #merchant b on a.id=b.id)
select a.id into {1}  from #getdpt a  inner join sub b on  a.id=b.id 
", param.User_Id, temp));

            // Runs the batch with no parameters; the filtered depot ids are written into the table
            // named by temp.
            return builder.Query(new { });
        }
    }
}
