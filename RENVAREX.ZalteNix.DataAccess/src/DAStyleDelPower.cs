/*
 * Finds styles flagged with states -1 that no business record still references, and deletes a
 * chosen set of styles with their dependent rows. SeachStyle runs one SQL batch. It gathers the
 * flagged style ids, records every table that still uses each of them, and returns only the
 * flagged styles left unreferenced. DelStyle takes rows shaped like that result and deletes each
 * style's rows from several tables in a single batch. Nothing is shared between the two methods
 * except the DbArray the caller passes from one to the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENVAREX.ZalteNix.DataAccess
{
    using Cloud.Public;
    using Cloud.Public.Entity;

    /// <summary>
    /// 【实体描述】数据访问类
    /// 【创建时间】2017-2-13 16:31:33
    /// </summary>
    public class DAStyleDelPower : BaseBusiness
    {
        
        /// <summary>
        /// 查询款式无依赖查询
        /// </summary>
        public DbArray SeachStyle(DbBase db, CloudParamEntity p)
        {

            // The whole search runs as one batch, so the temp tables #sty and #main live only for
            // that batch's connection.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // The drop guards let the batch run again on a connection where #sty or #main still
            // exists; when a table is absent, object_id returns NULL and the comparison skips the
            // drop. Each UNION ALL branch adds one (table name, style id) row per flagged style
            // that the table references. Detail tables reach the style through b_clothing. Their
            // left join acts like an inner join, because an unmatched row has a NULL style_id and
            // fails the exists test. In b_stock, only rows with non-zero k_num count. Example:
            // flagged style 7 found in u_retailsub and u_movestyle adds two #main rows and is
            // excluded. Flagged style 9 whose only use is a b_stock row with k_num 0 adds none and
            // is returned.
            builder.AppendLine(@"
--1、盘点单
--2、零售单
--3、商品计划单
--4、生产裁床单
--5、到货通知单
--6、商品入库单
--7、次品退厂通知单
--8、次品退厂单
--9、需求单
--10、配货单据
--11、发货单据
--12、退货申请单
--13、退货审批单
--14、退货发货单
--15、退货收货单
--16、调拨通知单
--17、同区调拨发货单
--18、跨区调拨发货单
--19、库存
if object_id('tempdb..#sty')<>0 drop table #sty; 
select id into #sty from b_style  where states=-1

if OBJECT_ID('tempdb..#main')<>0 drop table #main;
create table #main
(
type varchar(100),
id bigint
)
---插入有业务操作的数据
INSERT INTO #main (type,ID)
select  'u_inventory' AS type ,b.style_id from u_inventorysub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL  
select  'u_retailsub' AS type ,b.style_id from u_retailsub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL  
select  'u_makesub' AS type ,b.style_id from u_makesub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL  
select  'u_planskedsub' AS type ,b.style_id from u_planskedsub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL  
select  'u_indepotplansub' AS type ,b.style_id from u_indepotplansub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL 
select  'u_indepotsub' AS type ,b.style_id from u_indepotsub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL 
select  'u_outdepotplansub' AS type ,b.style_id from u_outdepotplansub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL 
select  'u_outdepotsub' AS type ,b.style_id from u_outdepotsub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL  
select  'u_indentsub' AS type ,b.style_id from u_indentsub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL  
select  'u_quotasub' AS type ,b.style_id from u_quotasub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL  
select  'u_sellsub' AS type ,b.style_id from u_sellsub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL 
select  'u_outindentsqsub' AS type ,b.style_id from u_outindentsqsub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL 
select  'u_outindentchksub' AS type ,b.style_id from u_outindentchksub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL 
select  'u_outindentsetsub' AS type ,b.style_id from u_outindentsetsub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL 
select  'u_outindentsub' AS type ,b.style_id from u_outindentsub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL  
select  'u_moveplansub' AS type ,b.style_id from u_moveplansub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL  
select  'u_movesub' AS type ,b.style_id from u_movesub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL 
select  'u_msellsub' AS type ,b.style_id from u_msellsub a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id )
group by  style_id
UNION ALL  
select  'b_stock' AS type ,b.style_id from b_stock a
left join b_clothing b on a.clothing_id=b.id  where exists(select top 1 1 from #sty t1 where t1.id=b.style_id  )
and k_num!=0
group by  style_id
----按款式业务表插入
UNION ALL  
select  'u_inventorystyle' AS type ,a.style_id from u_inventorystyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL  
select  'u_retailstyle' AS type ,a.style_id from u_retailstyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL  
select  'u_makestyle' AS type ,a.style_id from u_makestyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL  
select  'u_planskedstyle' AS type ,a.style_id from u_planskedstyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL  
select  'u_indepotplanstyle' AS type ,a.style_id from u_indepotplanstyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL 
select  'u_indepotstyle' AS type ,a.style_id from u_indepotstyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL 
select  'u_outdepotplanstyle' AS type ,a.style_id from u_outdepotplanstyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL 
select  'u_outdepotstyle' AS type ,a.style_id from u_outdepotstyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL  
select  'u_indentstyle' AS type ,a.style_id from u_indentstyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL  
select  'u_quotastyle' AS type ,a.style_id from u_quotastyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL  
select  'u_sellstyle' AS type ,a.style_id from u_sellstyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL 
select  'u_outindentsqstyle' AS type ,a.style_id from u_outindentsqstyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL 
select  'u_outindentchkstyle' AS type ,a.style_id from u_outindentchkstyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL 
select  'u_outindentsetstyle' AS type ,a.style_id from u_outindentsetstyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL 
select  'u_outindentstyle' AS type ,a.style_id from u_outindentstyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL  
select  'u_moveplanstyle' AS type ,a.style_id from u_moveplanstyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL  
select  'u_movestyle' AS type ,a.style_id from u_movestyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id
UNION ALL 
select  'u_msellstyle' AS type ,a.style_id from u_msellstyle a
where exists(select top 1 1 from #sty t1 where t1.id=a.style_id )
group by  style_id


 select *,null as check_states from b_style where id in
 (select id from #sty where id not in( select id from #main group by id))
");
            // The anonymous object is empty because the SQL takes no parameters. The result holds
            // every b_style column plus a check_states column that is always NULL.
            return builder.Query(new { });
        }
        /// <summary>
        /// 【方法描述】删除款式方法
        /// </summary>
        public void DelStyle(DbBase db, CloudParamEntity p,DbArray dbr)
        {

            // All deletes for all styles go into this one builder and run together in a single
            // Execute call.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // The loop depends on dbr converting to List<DbObject>, and on each row having an "id"
            // field, as the rows returned by SeachStyle do.
            foreach (DbObject obj in ((System.Collections.Generic.List<Cloud.Public.DbObject>)dbr))
            {
                // Doubling each single quote keeps the id text inside the quoted literals of the
                // formatted SQL. A null field becomes an empty string, so it matches no rows
                // instead of failing.
                string id = Convert.ToString(obj["id"]).Replace("'", "''");
                // The same escaped id fills all nine placeholders. b_clothingsub is deleted before
                // b_clothing because its subquery finds codes through the b_clothing rows of the
                // style. Deleting b_clothing first would leave those sub rows unmatched. The
                // b_style row itself goes last, after every table keyed by style_id.
                builder.AppendLine(string.Format(@"
DELETE FROM b_stylesubc WHERE style_id='{0}';
DELETE FROM b_stylesubs WHERE style_id='{1}';
DELETE FROM dbo.b_clothingsub WHERE code IN(SELECT id FROM dbo.b_clothing WHERE style_id='{2}');
DELETE FROM dbo.b_clothing WHERE style_id='{3}';
DELETE FROM b_styleattr WHERE style_id = '{4}';
DELETE FROM b_style_sellprice WHERE style_id = '{5}';
DELETE FROM dbo.b_styleimage WHERE style_id='{6}';
DELETE FROM dbo.b_style_tmlabel WHERE style_id = '{7}';
DELETE FROM b_style WHERE id = '{8}';
", id, id, id, id, id, id, id, id, id));
            }

            // Every statement appended in the loop is sent together here. An error partway through
            // leaves the statements before it applied unless the caller wraps this call in a
            // transaction.
            builder.Execute(new { });
        }
    }
}
