/*
 * Builds a net-delivery grid per depot, style and color with one quantity column per size, over
 * several calls that pass temp table names between them. QueryData_Rises_Main gathers confirmed
 * shipments, returns and cross-region transfers as signed quantities, adds archived rows from
 * c_history_jfh and returns a detail table keyed by depot codes. QueryData_Column derives ordered
 * sizeN labels from such a table, and QueryData_ColumnNumber reads the highest N.
 * QueryData_Rises_Pivot uses both to spread quantities into gb1..gbN with a total.
 * QueryData_Rises_PivotSum appends a totals row with per-size rates to a table carrying gb and by
 * columns.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.CysaVik.DataAccess
{
    public class DANewOldNetDeliveryReport : BaseBusiness
    {
        /// <summary>
        /// Returns the builder's table name for detail rows. Each row carries depot code and name,
        /// sell type, day, style, color, size, averaged discount and price, and a signed quantity
        /// that is not zero.
        /// </summary>
        public string QueryData_Rises_Main(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerStyle(p);
            sb.AddPowerDepot(p);
            // The sign carries the meaning. Shipments (1发货) and cross-region receipts (3跨区收货) are
            // positive at the receiving depot, while returns (2退货) and cross-region shipments
            // (3跨区发货) are negated at setdepot_id, so summing nums per depot gives net delivery.
            // The cast on the first ywtype fixes the #Curfhth column width, which SELECT INTO
            // would otherwise size to '1发货' and the longer labels inserted later would exceed. The
            // condition sure>0 also excludes NULL sure.
            sb.Sql.AppendLine(@"   
--净发货临时表
IF OBJECT_ID('tempdb..#Curfhth') <> 0 DROP TABLE #Curfhth;

--发货
select cast('1发货' as varchar(10)) as ywtype,
    sell.depot_id as depot_id,
    sell.setdepot_id as setdepot_id,
    sell.depot_id as getdepot_id,sell.selltype ,
    convert(varchar(10),sell.sure_date,126) as suredate,
    clo.clothingid,clo.styleid,clo.colorid,clo.sizeid,
    avg(sellsub.discount) as discount,avg(sellsub.s_price) as s_price,sum(sellsub.nums) as nums
INTO #Curfhth
from u_sellsub  ( NOLOCK ) sellsub 
inner join u_sell  ( NOLOCK ) sell on sellsub.code=sell.id
inner join b_clothing  ( NOLOCK ) clo on sellsub.clothing_id=clo.id
inner join b_style  ( NOLOCK ) sty on clo.style_id=sty.id
inner join #dpt dep on sell.depot_id=dep.id
inner join #sty styone on sty.id=styone.id
where sell.sure>0 
group by sell.depot_id,sell.setdepot_id,sell.selltype ,convert(varchar(10),sell.sure_date,126),clo.clothingid,clo.styleid,clo.colorid,clo.sizeid

--退货
INSERT INTO #Curfhth
select '2退货' as ywtype,
    sell.setdepot_id as depot_id,
    sell.setdepot_id as setdepot_id,
    sell.depot_id as getdepot_id,sell.selltype ,
    convert(varchar(10),sell.sure_date,126) as suredate,
    clo.clothingid,clo.styleid,clo.colorid,clo.sizeid,
    avg(sellsub.discount) as discount,avg(sellsub.s_price) as s_price,-1*sum(sellsub.nums) as nums
from u_outindentsub  ( NOLOCK ) sellsub 
inner join u_outindent  ( NOLOCK ) sell on sellsub.code=sell.id
inner join b_clothing  ( NOLOCK ) clo on sellsub.clothing_id=clo.id
inner join b_style  ( NOLOCK ) sty on clo.style_id=sty.id
inner join #dpt dep on sell.setdepot_id=dep.id
inner join #sty styone on sty.id=styone.id
where sell.sure>0 
group by sell.depot_id,sell.setdepot_id,sell.selltype ,convert(varchar(10),sell.sure_date,126),clo.clothingid,clo.styleid,clo.colorid,clo.sizeid

--跨区发货
INSERT INTO #Curfhth
select '3跨区发货' as ywtype,
    sell.setdepot_id as depot_id,
    sell.setdepot_id as setdepot_id,
    sell.depot_id as getdepot_id,sell.selltype ,
    convert(varchar(10),sell.sure_date,126) as suredate,
    clo.clothingid,clo.styleid,clo.colorid,clo.sizeid,
    avg(sellsub.discount) as discount,avg(sellsub.s_price) as s_price,-1*sum(sellsub.nums) as nums
from u_msellsub     ( NOLOCK ) sellsub 
inner join u_msell    ( NOLOCK ) sell on sellsub.code=sell.id
inner join b_clothing  ( NOLOCK ) clo on sellsub.clothing_id=clo.id
inner join b_style  ( NOLOCK ) sty on clo.style_id=sty.id
inner join #dpt dep on sell.setdepot_id=dep.id
inner join #sty styone on sty.id=styone.id
where sell.sure>0 
group by sell.depot_id,sell.setdepot_id,sell.selltype ,convert(varchar(10),sell.sure_date,126),clo.clothingid,clo.styleid,clo.colorid,clo.sizeid

--跨区收货
INSERT INTO #Curfhth
select '3跨区收货' as ywtype,
    sell.depot_id as depot_id,
    sell.setdepot_id as setdepot_id,
    sell.depot_id as getdepot_id,sell.getselltype AS selltype,
    convert(varchar(10),sell.sure_date,126) as suredate,
    clo.clothingid,clo.styleid,clo.colorid,clo.sizeid,
    avg(sellsub.get_discount) as discount,avg(sellsub.get_s_price) as s_price,sum(sellsub.nums) as nums
from u_msellsub     ( NOLOCK ) sellsub 
inner join u_msell    ( NOLOCK ) sell on sellsub.code=sell.id
inner join b_clothing  ( NOLOCK ) clo on sellsub.clothing_id=clo.id
inner join b_style  ( NOLOCK ) sty on clo.style_id=sty.id
inner join #dpt dep on sell.depot_id=dep.id
inner join #sty styone on sty.id=styone.id
where sell.sure>0 
group by sell.depot_id,sell.setdepot_id,sell.getselltype ,convert(varchar(10),sell.sure_date,126),clo.clothingid,clo.styleid,clo.colorid,clo.sizeid

--获取id的编号
IF OBJECT_ID('tempdb..#Curfhthsub') <> 0
   DROP TABLE #Curfhthsub;
select ywtype,b.depotid,c.depotid as set_depotid,d.depotid as get_depotid,
    selltype,suredate,clothingid,styleid,colorid,sizeid,
    discount,s_price,nums
INTO #Curfhthsub
from #Curfhth a 
inner join b_depot b on a.depot_id=b.id
inner join b_depot c on a.setdepot_id=c.id
inner join b_depot d on a.getdepot_id=d.id

--取历史数据汇总
INSERT INTO #Curfhthsub
select a.ywtype,a.depotid, a.set_depotid,a.get_depotid,
    a.selltype,convert(varchar(10),a.suredate,126) as suredate,a.clothingid,a.styleid,a.colorid,a.sizeid,
    a.discount,a.s_price,a.nums
from dbo.c_history_jfh a 
inner join b_depot b on a.depotid=b.depotid
inner join #dpt dep on b.id=dep.id
inner join b_style c on a.styleid=c.styleid 
inner join #sty styone on c.id=styone.id

--汇总 
IF OBJECT_ID('tempdb..#Curfhthsub_hz') <> 0 DROP TABLE #Curfhthsub_hz;
select ywtype,depotid,set_depotid,get_depotid,selltype,
    suredate,clothingid,styleid,colorid,sizeid,
    avg(discount) as discount,avg(s_price) as s_price,sum(nums) as nums
INTO #Curfhthsub_hz
from #Curfhthsub
group by ywtype,depotid,set_depotid,get_depotid,selltype,suredate,clothingid,styleid,colorid,sizeid

select a.ywtype,a.depotid,b.s_name as depot_name,a.selltype,
    a.suredate,a.styleid,a.colorid,a.sizeid,
    discount,s_price,nums
INTO @@temptable
from #Curfhthsub_hz a 
inner join b_depot b on a.depotid=b.depotid
where isnull(a.nums,0)!=0");
            // Three inner joins to b_depot turn internal ids into depotid codes, dropping a row if
            // any of its three depots has no b_depot row. Archived c_history_jfh rows are already
            // in code form; they are appended and filtered through #dpt and #sty by mapping codes
            // back to ids. The regroup keeps ywtype in its key, so returns never offset shipments
            // there. For example, 4 from current bills and −4 from history under one key sum to 0
            // and are filtered out at the end.
            sb.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
            return sb.TableName;
        }

        /// <summary>
        /// Builds the size list from a detail table: one row per distinct b_size showorder and
        /// sizeid, labeled size1, size2… in showorder order. For example, S, M and L at showorder
        /// 1, 2 and 3 become size1, size2 and size3. The inner join leaves out sizes with no b_size
        /// row.
        /// </summary>
        public string QueryData_Column(DbReport db, string temp1)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AppendLine(@"SELECT 
CASE when ISNULL(a.sizeid,'')='' then '未知尺码' else a.sizeid end as sizeid,
'size' + cast(row_number() over(order by b.showorder,CASE when ISNULL(a.sizeid,'')='' then 9999 else 0 end) AS varchar(10)) as sizegroup,b.showorder
INTO @@temptable
FROM " + temp1 + @" a
INNER JOIN dbo.b_size b ON a.sizeid=b.sizeid
group by b.showorder,a.sizeid
order by b.showorder,a.sizeid;");
            sb.Execute(new { });
            return sb.TableName;
        }

        /// <summary>
        /// Returns the largest N among the sizeN labels. RIGHT drops the four-character 'size'
        /// prefix, so 'size12' (length 6) yields '12', which is cast to 12. The numeric cast
        /// matters for ordering, since as text 'size9' would sort above 'size12'.
        /// </summary>
        public int QueryData_ColumnNumber(DbReport db, string temp2)
        {
            string sql = @"
SELECT TOP 1 CAST(RIGHT(sizegroup,len(sizegroup)-4) AS INT) AS number
FROM " + temp2 + @"
ORDER BY CAST(RIGHT(sizegroup,LEN(sizegroup)-4) AS INT) DESC";
            return db.QueryItem(sql, new { }).GetInt32("number");
        }

        /// <summary>
        /// Lists the size columns in display order, using the showorder and sizeid columns that
        /// QueryData_Column writes.
        /// </summary>
        public DbArray QuerySizeGroup(DbReport db, string temp1, CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"SELECT * FROM {temp1} order by showorder,sizeid");
            return db.Query(sb.ToString(), new { });
        }

        /// <summary>
        /// temp1 is the detail table and temp2 the size list. number must equal the highest sizeN
        /// so that every label becomes a column. Detail rows find their size through the same
        /// empty-to-未知尺码 mapping QueryData_Column applies. PIVOT then sums nums into size1..sizeN,
        /// renamed gb1..gbN.
        /// </summary>
        public string QueryData_Rises_Pivot(DbReport db, string temp1, string temp2, int number, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerGetdpt(p);
            sb.AddPowerDepot(p);
            sb.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
	SELECT a.depotid,a.depot_name,a.ywtype,a.selltype,a.suredate,a.discount,a.s_price,a.styleid,a.colorid,a.sizeid,a.nums,b.sizegroup
	FROM " + temp1 + @" a
	INNER JOIN " + temp2 + @" b ON b.sizeid = CASE when ISNULL(a.sizeid,'')='' then '未知尺码' else a.sizeid end
)
SELECT  depotid,depot_name,ywtype,selltype,suredate,discount,s_price,styleid,colorid");

            // For number = 3 these loops emit ',size1 AS gb1,size2 AS gb2,size3 AS gb3' and the IN
            // list 'size1,size2,size3'. The i == 1 branch writes the first IN entry without a
            // leading comma.
            for (int i = 1; i <= number; i++)
            {
                sb.AppendLine($",size{i} AS gb{i}");
            }
            sb.AppendLine(@"
INTO #temp_pivot1
FROM sub a
PIVOT(SUM(nums) FOR sizegroup IN (");
            for (int i = 1; i <= number; i++)
            {
                if (i == 1)
                {
                    sb.AppendLine($"size{i}");
                }
                else
                {
                    sb.AppendLine($",size{i}");
                }
            }
            sb.AppendLine(@")) AS t1;");
            // sub still carries sizeid, so PIVOT groups by it too and yields one row per size with
            // a single filled gb column. This step regroups by the remaining key to merge those
            // rows. gb_total wraps each gb in ISNULL because sizes a row lacks are NULL after the
            // pivot. The loop starts at 2 because gb1 is already in the expression.
            sb.AppendLine("\r\nif object_id('tempdb.dbo.#temp_main')<>0 drop table #temp_main;\r\nwith sub as \r\n(\r\n\tselect depotid,depot_name,ywtype,selltype,suredate,discount,s_price,styleid,colorid,sum(isnull(gb1,0)");
            for (int i = 2; i <= number; i++)
            {
                sb.AppendLine($"+ isnull(gb{i}, 0)");
            }
            sb.AppendLine(") AS gb_total");
            for (int i = 1; i <= number; i++)
            {
                sb.AppendLine($",sum(gb{i}) AS gb{i}");
            }
            sb.AppendLine("from #temp_pivot1 \r\ngroup by depotid,depot_name,ywtype,selltype,suredate,discount,s_price,styleid,colorid)");

            sb.AppendLine("\r\nselect ROW_NUMBER() OVER(ORDER BY depotid,styleid,colorid,suredate) AS xuhao,depotid,depot_name,ywtype,selltype,suredate,\r\ndiscount,s_price,styleid,colorid,sum(gb_total) as gb_total");
            for (int i = 1; i <= number; i++)
            {
                sb.AppendLine($",sum(a.gb{i}) AS gb{i}");
            }
            sb.AppendLine(@" INTO @@temptable
from sub a
group by a.depotid,a.depot_name,a.ywtype,a.selltype,a.suredate,a.discount,a.s_price,a.styleid,a.colorid
ORDER BY depotid,styleid,colorid,suredate

create clustered index idx_xuhao on @@temptable(xuhao)");

            sb.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
            return sb.TableName;
        }

        /// <summary>
        /// Appends a totals row to temp3. UNION ALL matches columns by position, so temp3 must
        /// hold, in order, depotid, depot_name, gb_sum, by_sum and hgl_sums, then gb, by and hgl
        /// for each size up to number. Each hgl is by over gb times 100 as decimal(18,2), or 0 when
        /// the gb sum is 0; for example, by 45 over gb 60 gives 75.00.
        /// </summary>
        public string QueryData_Rises_PivotSum(DbReport db, string temp3, int number, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AppendLine("\r\nif object_id('tempdb..#temp_sum')<>0 drop table #temp_sum\r\nselect sum(gb1");
            for (int i = 2; i <= number; i++)
            {
                sb.AppendLine($"+gb{i}");
            }
            sb.AppendLine(") AS gb_sum,sum(by1");
            for (int i = 2; i <= number; i++)
            {
                sb.AppendLine($"+by{i}");
            }
            sb.AppendLine(") AS by_sum");

            for (int i = 1; i <= number; i++)
            {
                sb.AppendLine($",sum(gb{i}) as gb{i}");
            }
            for (int i = 1; i <= number; i++)
            {
                sb.AppendLine($",sum(by{i}) as by{i}");
            }
            for (int i = 1; i <= number; i++)
            {
                sb.AppendLine($",convert(decimal(18,2),(case when sum(gb{i})=0 then 0\r\n          else\r\n         convert(decimal(18, 2), sum(by{i})) / sum(gb{i})\r\n     end)*100) as hgl{i}");
            }
            sb.AppendLine("into #temp_sum from " + temp3);
            // The totals row has an empty depotid and 'z合计' as depot_name. Its overall rate is
            // recomputed from gb_sum and by_sum, not averaged from the per-size rates.
            sb.AppendLine("\r\nselect *  INTO @@temptable \r\nfrom (\r\n    select * from " + temp3 + "\r\n    union all\r\n    select '' as depotid,'z合计' as depot_name,gb_sum,by_sum,\r\n    convert(decimal(18,2),(case when gb_sum=0 then 0\r\n          else\r\n         convert(decimal(18, 2), by_sum) / gb_sum\r\n     end)*100) as hgl_sums");
            for (int i = 1; i <= number; i++)
            {
                sb.AppendLine($",gb{i},by{i},hgl{i}");
            }
            sb.AppendLine("from #temp_sum ) as a");
            sb.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
            return sb.TableName;
        }
    }
}
