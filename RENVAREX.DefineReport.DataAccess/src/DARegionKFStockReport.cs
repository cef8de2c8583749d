/*
 * Builds SQL for a stock report over virtual region depots, read from c_hr_b_stock. GetSize lists
 * sizes for regions matched by keyword, and QueryRegion lists the region rows. QueryReport pivots
 * kf_num and a derived sjkf_num per size for region ids passed as a comma string. FormatIdList
 * reduces that string to plain integers before it is formatted into the SQL text. QueryReport
 * writes INTO @@temptable and returns the builder's TableName.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DARegionKFStockReport
    {
        /// <summary>
        /// Only styles are filtered by permission; regions are matched by filter_keywords against
        /// their code or name. A null keyword becomes empty, so the pattern '%%' matches every
        /// stock row that has a region row. Rows without one have NULL code and name, and the LIKE
        /// rejects them.
        /// </summary>
        public DbArray GetSize(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerStyle(p);
            s.Sql.Append(
@"
WITH sub AS
(
    SELECT a.*,b.style_id,b.color_id,b.size_id
    FROM dbo.c_hr_b_stock a (NOLOCK)
    INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id = b.id
    LEFT JOIN c_hr_virtual_regiondpt c on a.depot_id=c.id
    WHERE 1=1
    AND (c.code like '%' + @filter_keywords + '%' or c.name like '%' + @filter_keywords + '%')
    AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
    AND EXISTS(SELECT 1 FROM u_fh_fhstyle AA WHERE AA.STYLE_ID=B.STYLE_ID)
)
SELECT * INTO #Temp_STOCK FROM sub a

SELECT b.id AS size_id,b.sizeid
FROM #Temp_STOCK a
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder
ORDER BY b.showorder;");
            return s.Query(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value, filter_keywords = p.Get("filter_keywords").Value ?? "" });
        }

        public DbArray QueryRegion(DbReport db, string user_id)
        {
            // Returns id and name of every c_hr_virtual_regiondpt row; the SQL text applies no
            // filter.
            string sql = "select bb.id,bb.name from c_hr_virtual_regiondpt bb";

            return db.Query(sql, new { user_id = user_id });
        }


        /// <summary>
        /// 查询报表数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data_size"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string QueryReport(DbReport db, DbArray data_size, CloudParamEntity p, string ids_str)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerStyle(p);

            // The id list goes straight into the SQL text, so only integers are kept. If none
            // remain, c.id in (NULL) matches nothing and the report comes back empty, instead of
            // an empty IN () raising a syntax error.
            ids_str = FormatIdList(ids_str);

            // The system flag becomes "1" when P1005013 is true and "0" otherwise. It is written
            // into the batch as {1} and picks the sjkf_num rule.
            string is_hide_stock_nums = p.SystemParams.GetBoolean("P1005013") ? "1" : "0";

            // zy_num and sjkf_num are added as int columns set to 0 so the later UPDATE has a
            // column to write. Any literal brace added to these format strings must be doubled for
            // string.Format.
            s.Sql.AppendLine(

            string.Format(@"



IF object_id('tempdb..#Temp_STOCK')<>0 drop table #Temp_STOCK;
with sub as
(
select a.*,b.style_id,b.color_id,b.size_id
from dbo.c_hr_b_stock a (NOLOCK)
inner join dbo.b_clothing b (NOLOCK) on a.clothing_id = b.id
LEFT JOIN c_hr_virtual_regiondpt c on a.depot_id=c.id
where 1=1
AND c.id in ({0})
and exists(select 1 from #sty t2 where b.style_id=t2.id)
AND EXISTS(SELECT 1 FROM u_fh_fhstyle AA WHERE AA.STYLE_ID=B.STYLE_ID)
)
select a.*,cast(0 as int) as zy_num,cast(0 as int) as sjkf_num into #temp_stock from sub a where 1=1 ", ids_str));


            // #temp_zy sums, per region and clothing, the quantities on quota documents with sure
            // below 1 and positive vfh_id and vregion_id. When the flag is "1", sjkf_num is kf_num
            // minus zy_num with nulls as 0, so 10 minus 4 in drafts gives 6. Otherwise sjkf_num
            // equals kf_num.
            s.Sql.Append(
string.Format(@"

--由虚拟分货产生的草稿的配货单占用二级可分
if object_id('tempdb..#temp_zy')<>0 drop table #temp_zy;
select vregion_id,b.clothing_id,sum(b.nums) as zy_num into #temp_zy
from u_quota a (nolock) 
inner join u_quotasub b(nolock) on a.id=b.code
inner join #temp_stock c on (a.vregion_id=c.depot_id and b.clothing_id=c.clothing_id)
where isnull(a.sure,0)<1
and vfh_id>0
and vregion_id>0
and exists(select 1 from #temp_stock aa where aa.clothing_id=b.clothing_id and aa.depot_id=a.vregion_id)
group by a.vregion_id,b.clothing_id

if {1}='1'
begin
    --更新实际可分
    update a set a.sjkf_num=isnull(a.kf_num,0)-isnull(b.zy_num,0)
    from #temp_stock a left join #temp_zy b on(a.depot_id=b.vregion_id and a.clothing_id=b.clothing_id)
end
else
begin
    --更新实际可分
    update a set a.sjkf_num=isnull(a.kf_num,0)
    from #temp_stock a
end

--查询店铺
if object_id('tempdb..#temp2')<>0 drop table #temp2
select a.id as depot_id,a.code as depotid,a.name as depot_name,a.code as depot_help
into #temp2
from dbo.c_hr_virtual_regiondpt a (NOLOCK)
where (a.id in ({0}))


--查询款号
if object_id('tempdb..#temp3')<>0 drop table #temp3
SELECT a.style_id,a.id AS clothing_id,a.clothingid,b.styleid,b.s_name as style_name,b.helpid as style_help,b.h_cost,b.j_cost,c.colorid,c.colorname as color_name,d.sizeid,isnull(b.x_price,0) as x_price,d.showorder
into #temp3
from dbo.b_clothing a (NOLOCK)
inner join dbo.b_style b (NOLOCK) on a.style_id=b.id
inner join dbo.b_color c (NOLOCK) on a.color_id=c.id
inner join dbo.b_size d (NOLOCK) on a.size_id=d.id

if object_id('tempdb..#temp4')<>0 drop table #temp4
select * into #temp4 
from #temp3 a
where exists(select 1 from #sty t2 where a.style_id=t2.id);", ids_str, is_hide_stock_nums));


            if (p.Get("filter_dtype").Value == "按店铺+款式汇总")
            {
                s.Sql.AppendLine(
                   "select row_number() over (order by b.depotid,c.styleid) as xuhao,b.depotid,MAX(b.depot_name) as depot_name,MAX(b.depot_help) as depot_helpid,c.styleid,MAX(c.style_name) as style_name,MAX(c.style_help) AS style_help,");
            }
            if (p.Get("filter_dtype").Value == "按店铺+款色汇总")
            {
                s.Sql.AppendLine(
                 "select row_number() over (order by b.depotid,c.styleid,c.colorid) as xuhao,b.depotid,MAX(b.depot_name) as depot_name,MAX(b.depot_help) as depot_helpid,c.styleid,MAX(c.style_name) as style_name,MAX(c.style_help) AS style_help,c.colorid,MAX(c.color_name) AS color_name,");
            }
            if (p.Get("filter_dtype").Value == "按款式汇总")
            {
                s.Sql.AppendLine(
               "select row_number() over (order by c.styleid) as xuhao,c.styleid,MAX(c.style_name) as style_name,MAX(c.style_help) AS style_help,");
            }
            if (p.Get("filter_dtype").Value == "按款色汇总")
            {
                s.Sql.AppendLine(
               "select row_number() over (order by c.styleid,c.colorid) as xuhao,c.styleid,MAX(c.style_name) as style_name,MAX(c.style_help) AS style_help,c.colorid,MAX(c.color_name) AS color_name,");
            }
            // The two loops put all kf columns before all sjkf columns: sizes S and M give kfS,
            // kfM, sjkfS, sjkfM. ELSE NULL leaves a size with no rows as NULL.
            foreach (DbObject o in data_size)
            {

                s.Sql.AppendLine("SUM(case c.sizeid when '" + o.GetString("sizeid") + "' then a.kf_num else null end) as 'kf" + o.GetString("sizeid") + "',");

            }

            foreach (DbObject o in data_size)
            {

                s.Sql.AppendLine(" SUM(case c.sizeid when '" + o.GetString("sizeid") + "' then a.sjkf_num else null end) as 'sjkf" + o.GetString("sizeid") + "',");

            }

            s.Sql.AppendLine(@"SUM(a.kf_num) AS kf_num,SUM(a.sjkf_num) AS sjkf_num         
            into @@temptable
           from #temp_stock a
INNER JOIN #temp2 b ON a.depot_id=b.depot_id
INNER JOIN #temp4 c ON c.clothing_id = a.clothing_id
where 1 = 1 ");


            // This must come before the GROUP BY because it extends the WHERE. It drops rows where
            // both kf_num and sjkf_num are 0.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                s.Sql.AppendLine("AND ((a.kf_num!=0) OR (a.sjkf_num!=0))");
            }
            if (p.Get("filter_dtype").Value == "按店铺+款式汇总")
            {
                s.Sql.AppendLine("GROUP BY b.depotid,c.styleid order by b.depotid,c.styleid;");
            }
            if (p.Get("filter_dtype").Value == "按店铺+款色汇总")
            {
                s.Sql.AppendLine("GROUP BY b.depotid,c.styleid,c.colorid order by b.depotid,c.styleid,c.colorid;");
            }
            if (p.Get("filter_dtype").Value == "按款式汇总")
            {
                s.Sql.AppendLine("GROUP BY c.styleid order by c.styleid;");
            }
            if (p.Get("filter_dtype").Value == "按款色汇总")
            {
                s.Sql.AppendLine("GROUP BY c.styleid,c.colorid order by c.styleid,c.colorid;");
            }


            s.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });

            return s.TableName;
        }

        /// <summary>
        /// Splits on commas, trims each part, and keeps parts that parse as a long in invariant
        /// culture, rewritten by ToString, so " 12, abc,007,-7" gives "12,7,-7". Empty or
        /// out-of-range parts are dropped, and duplicates are kept.
        /// </summary>
        private static string FormatIdList(string ids_str)
        {
            List<string> ids = new List<string>();
            if (ids_str != null)
            {
                foreach (string part in ids_str.Split(','))
                {
                    long id;
                    if (long.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                    {
                        ids.Add(id.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
            // A null input, or one with no valid part, yields the literal NULL.
            return ids.Count > 0 ? string.Join(",", ids) : "NULL";
        }


    }
}
