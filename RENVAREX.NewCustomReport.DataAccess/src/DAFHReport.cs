/*
 * Builds a distribution report for region depots showing demand, allocated and still-owed
 * quantities per size. The rows are grouped by depot, style and colour. GetSize lists the sizes
 * found in stock for the permitted depots and styles, and QueryRegion lists the region depots.
 * QueryReport cleans the depot id list and fills per-garment totals from the demand and allocation
 * views. It then unpivots those totals and rebuilds them as one column per kind and size, plus
 * total columns, in the result table. Finally it deletes rows whose total demand and allocation
 * are both empty.
 */
using Cloud.Public;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DAFHReport
    {
        /// <summary>
        /// Collects the stock rows for the allowed depots and styles into #Temp_STOCK. It returns
        /// each size found there once, ordered by b_size.showorder.
        /// </summary>
        public DbArray GetSize(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);

            sb.AddPowerDepot(p);
            sb.AddPowerStyle(p);

            sb.Sql.Append(@"
WITH sub AS
(
    SELECT a.*,b.style_id,b.color_id,b.size_id
    FROM dbo.b_stock a (NOLOCK)
    INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id = b.id
    WHERE 1=1
    AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id=t1.id)
    AND EXISTS(SELECT 1 FROM #sty t2 WHERE b.style_id=t2.id)
)
SELECT * INTO #Temp_STOCK FROM sub a

SELECT b.id AS size_id,b.sizeid
FROM #Temp_STOCK a
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
GROUP BY b.id,b.sizeid,b.showorder
ORDER BY b.showorder;");
            return sb.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
            });
        }
        public string QueryReport(DbReport db, CloudParamEntity p,string regiondpts)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // DepotIdList keeps only integer ids, so the in(...) lists below contain numbers or
            // NULL.
            regiondpts = DepotIdList(regiondpts);

            // The batch pairs each id in u_fh_regiondpt that appears in the cleaned list with
            // every garment of the permitted styles listed in u_fh_fhstyle. It fills demand and
            // allocated amounts per depot and garment, and sets owed to demand minus allocated
            // with NULL counted as 0, so demand 10 with nothing allocated gives 10. Colour groups
            // whose demand and allocated sums are both 0 are removed. A group whose values are all
            // NULL sums to NULL and stays until the final delete.
            sb.AddPowerStyle(p);
            //创建临时列表
            sb.Sql.AppendLine($@"
IF OBJECT_ID('tempdb..#tmp1')<>0 DROP TABLE #tmp1;
CREATE TABLE #tmp1
(
    depot_id BIGINT, --实体区域仓
    clothing_id BIGINT,
    style_id BIGINT,
    color_id BIGINT,
    size_id BIGINT,
    sizeid VARCHAR(33),
    xq_nums int,--需求
    yf_nums int,--已分
    qf_nums int,--欠分
)

IF OBJECT_ID('tempdb..#tmp')<>0 DROP TABLE #tmp;
CREATE TABLE #tmp
(
    itemname VARCHAR(10),
    depot_id BIGINT,
    clothing_id BIGINT,
    style_id BIGINT,
    color_id BIGINT,
    size_id BIGINT,
    sizeid VARCHAR(33),
    nums INT,
)

--基础数据
INSERT INTO #tmp1(depot_id,clothing_id,style_id,color_id,size_id,sizeid)
select aa.depot_id,bb.id,bb.style_id,bb.color_id,bb.size_id,bb.sizeid 
from u_fh_regiondpt aa
inner join b_clothing bb on 1=1
inner join #sty cc on bb.style_id=cc.id
where aa.depot_id in({regiondpts})
and exists(select 1 from u_fh_fhstyle m where m.style_id=cc.id)

--需求
IF OBJECT_ID('tempdb..#tmp_xq')<>0 DROP TABLE #tmp_xq;
SELECT aa.setdepot_id as depot_id,bb.id as clothing_id,bb.style_id,bb.color_id,bb.size_id,bb.sizeid,sum(aa.nums) as nums
into #tmp_xq
FROM view_fh_nums_xq aa 
left join b_clothing bb on (aa.clothing_id=bb.id)
left join #sty cc on bb.style_id=cc.id
WHERE 1=1
and aa.setdepot_id in({regiondpts})
group by aa.setdepot_id,bb.id,bb.style_id,bb.color_id,bb.size_id,bb.sizeid

--已分
IF OBJECT_ID('tempdb..#tmp_yf')<>0 DROP TABLE #tmp_yf;
SELECT aa.depot_id,bb.id as clothing_id,bb.style_id,bb.color_id,bb.size_id,bb.sizeid,sum(aa.nums) as nums
into #tmp_yf
FROM view_fh_nums_yf aa 
left join b_clothing bb on (aa.clothing_id=bb.id)
left join #sty cc on bb.style_id=cc.id
WHERE 1=1
and aa.depot_id in({regiondpts})
group by aa.depot_id,bb.id,bb.style_id,bb.color_id,bb.size_id,bb.sizeid


--更新需求 已分 欠分
update a set a.xq_nums=b.nums from #tmp1 a left join #tmp_xq b on (a.depot_id=b.depot_id and a.clothing_id=b.clothing_id)
update a set a.yf_nums=b.nums from #tmp1 a left join #tmp_yf b on (a.depot_id=b.depot_id and a.clothing_id=b.clothing_id)
update a set a.qf_nums=isnull(a.xq_nums,0)-isnull(a.yf_nums,0) from #tmp1 a


--删除没有需求和没有已分的记录
delete a from #tmp1 a
where exists( 
    select 1
    from #tmp1 aa 
    where aa.depot_id=a.depot_id and aa.style_id=a.style_id and aa.color_id=a.color_id
    group by aa.depot_id,aa.style_id,aa.color_id
    having (sum(aa.xq_nums)=0 and sum(aa.yf_nums)=0)
)

--列转行
INSERT INTO #tmp(itemname,depot_id,clothing_id,style_id,color_id,size_id,sizeid,nums)
SELECT * FROM
(
 SELECT itemname='xq_',depot_id,clothing_id,style_id,color_id,size_id,sizeid,nums=xq_nums FROM #tmp1
 UNION ALL
 SELECT itemname='yf_',depot_id,clothing_id,style_id,color_id,size_id,sizeid,nums=yf_nums FROM #tmp1
 UNION ALL
 SELECT itemname='qf_',depot_id,clothing_id,style_id,color_id,size_id,sizeid,nums=qf_nums FROM #tmp1
) t
");

            // Builds one column per prefix and size in size showorder, so prefix xq_ and size S
            // give the column [xq_S]. It then adds xq_Z1nums, yf_Z1nums and qf_Z1nums. When #tmp
            // is empty, @sql is still NULL and the total columns are added without a leading
            // comma. The depot type label depends on whether d_type is in the listed set.
            sb.Sql.AppendLine(@"
declare @sql varchar(max)
select @sql=isnull(@sql+','+CHAR(13),'')+
'sum(case when a.[itemname]='''+ltrim(a.[itemname])+''' and a.[sizeid]='''+LTRIM(a.[sizeid])+
''' then [nums] else NULL end) as '+QUOTENAME(a.[itemname]+a.[sizeid]) 
FROM #tmp a LEFT JOIN b_size b on a.sizeid=b.sizeid GROUP BY a.[itemname],a.[sizeid],b.showorder ORDER BY b.showorder ASC 

IF @sql IS NULL
BEGIN
SELECT @sql=''
select @sql=@sql+CHAR(13)+'sum(case when [itemname]=''xq_'' then [nums] else NULL end) as '+QUOTENAME('xq_Z1nums') 
END
ELSE
BEGIN
select @sql=@sql+','+CHAR(13)+'sum(case when [itemname]=''xq_'' then [nums] else NULL end) as '+QUOTENAME('xq_Z1nums') 
END

select @sql=@sql+','+CHAR(13)+'sum(case when [itemname]=''yf_'' then [nums] else NULL end) as '+QUOTENAME('yf_Z1nums') 
select @sql=@sql+','+CHAR(13)+'sum(case when [itemname]=''qf_'' then [nums] else NULL end) as '+QUOTENAME('qf_Z1nums') 

SELECT @sql='
SELECT a.*,row_number() over(ORDER BY e.depotid,c.styleid,d.colorid) as xuhao,
c.styleid,c.s_name as stylename,c.[st_bd],c.[x_price],c.st_patern,c.st_year,c.st_month,
d.colorid,d.colorname,
e.depotid,e.s_name as depotname,e.st_level,
CASE WHEN e.d_type IN(0,1,10,80,81,90,91) THEN ''仓'' ELSE ''店'' END AS depottype
into @@temptable
FROM
(
    select [depot_id],[style_id],[color_id],
    '+@sql+' 
    from #tmp a
    group by [depot_id],[style_id],[color_id]
) a 
LEFT JOIN b_style c on a.style_id=c.id
LEFT JOIN b_color d on a.color_id=d.id
LEFT JOIN b_depot e on a.depot_id=e.id
'
EXEC(@sql)
");

            sb.Execute(new
            {
            });


            // Runs after Execute, once the result table exists. It removes rows whose total demand
            // and total allocated are both zero or NULL.
            db.Execute($"delete from {sb.TableName} where isnull(xq_Z1nums,0)=0 and isnull(yf_Z1nums,0)=0");
           

            return sb.TableName;

        }

        /// <summary>
        /// Returns the id and name of every depot listed in u_fh_regiondpt; a depot listed twice
        /// appears twice.
        /// </summary>
        public DbArray QueryRegion(DbReport db)
        {
            string sql = @"select aa.id,aa.s_name as name from u_fh_regiondpt bb inner join b_depot aa on aa.id=bb.depot_id";
            return db.Query(sql, new { });

        }

        /// <summary>
        /// Trims spaces and single quotes and keeps entries that parse as invariant-culture
        /// integers, so "1,'2',x" gives "1,2". If nothing parses it returns NULL, and the in(...)
        /// filters then match no depot.
        /// </summary>
        private static string DepotIdList(string ids)
        {
            List<string> list = new List<string>();
            foreach (string item in (ids ?? "").Split(','))
            {
                long id;
                if (long.TryParse(item.Trim().Trim('\''), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    list.Add(id.ToString(CultureInfo.InvariantCulture));
                }
            }
            return list.Count > 0 ? string.Join(",", list) : "NULL";
        }

    }
}
