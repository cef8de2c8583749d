/*
 * Lists, for the permitted depots and styles, which storage seats each style and colour is
 * assigned to, together with its current stock. Both methods read b_seatstylec records joined to
 * style, colour and depot names. They add the summed stock per depot, style and colour through a
 * LEFT JOIN, so the stock is NULL where none exists. GetSeatStyCol also attaches every seat line
 * and then fills seat_name from b_seat. GetSeatStyColSub first stages the headers in #seatsty and
 * then joins the seat lines in a way chosen by filter_seatname.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Linq;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 货位款色分布查询
    /// </summary>
    public class DASeatStyColReport
    {
        public string GetSeatStyCol(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity bd = new SqlBuilderEntity(db);

            #region 过滤仓库的权限
            bd.AddPowerDepot(p);
            bd.AddPowerStyle(p);
            #endregion

            // The seat lines in b_seatstylecsub are inner-joined inside page_table, so a record
            // with no seat line does not appear. The MERGE runs after the insert and overwrites
            // seat_name with b_seat.seatid matched on seat_id. Rows with no matching seat keep the
            // value set in the SELECT.
            bd.Sql.AppendLine(@"
with page_table as 
(
    select *
    from (SELECT a.*,b.styleid,b.s_name AS style_name,c.colorid,c.colorname AS color_name,e.seat_id,e.seatnums,f.depotid,f.s_name AS depot_name
FROM dbo.b_seatstylec a,b_style b,dbo.b_color c,b_seatstylecsub e,b_depot f,#sty t1,#dpt t2
WHERE a.depot_id = t2.id AND a.style_id = b.id AND a.color_id = c.id AND a.id=e.code AND a.depot_id=f.id
	AND b.id = t1.id) as tb 
)
select maintable.* ,dd.k_num,tt1.seatid as defseat_name,seatid AS seat_name
INTO @@temptable 
from page_table maintable
LEFT JOIN (
	SELECT d1.depot_id,d2.style_id,d2.color_id,SUM(k_num) AS k_num
	FROM dbo.view_b_stock d1,dbo.b_clothing d2,#sty d3,#dpt d4
	WHERE d1.depot_id = d4.id AND d1.clothing_id=d2.id AND d2.style_id = d3.id
	GROUP BY d1.depot_id,d2.style_id,d2.color_id
	) dd ON maintable.depot_id = dd.depot_id AND maintable.style_id=dd.style_id AND maintable.color_id = dd.color_id
LEFT JOIN b_seat tt1 on maintable.defseat_id = tt1.id;
merge into @@temptable a
using b_seat b
on(a.seat_id=b.id)  
when matched then update set a.seat_name=b.seatid;
");

            // No values are bound; the depot and style filters act only through #dpt and #sty.
            bd.Execute(new { });
            return bd.TableName;
        }

        /// <summary>
        /// The default seat name is taken only from seats whose states is above 0. Otherwise
        /// defseat_name stays NULL.
        /// </summary>
        public string GetSeatStyColSub(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity bd = new SqlBuilderEntity(db);

            #region 过滤仓库的权限
            bd.AddPowerDepot(p);
            bd.AddPowerStyle(p);
            #endregion

            bd.Sql.AppendLine(@"
if object_id('tempdb.dbo.#seatsty')<>0 drop table #seatsty;
with page_table as 
(
    select * 
    from (select a.*,b.styleid,b.s_name as style_name,c.colorid,c.colorname as color_name,f.depotid,f.s_name as depot_name
from dbo.b_seatstylec a,b_style b,dbo.b_color c,b_depot f,#sty t1,#dpt t2
where a.depot_id = t2.id and a.style_id = b.id and a.color_id = c.id and a.depot_id=f.id
	and b.id = t1.id) as tb 
)
select maintable.* ,dd.k_num,tt1.seatid as defseat_name
into #seatsty 
from page_table maintable
left join (
	select d1.depot_id,d2.style_id,d2.color_id,sum(k_num) as k_num
	from dbo.view_b_stock d1,dbo.b_clothing d2,#sty d3,#dpt d4
	where d1.depot_id = d4.id and d1.clothing_id=d2.id and d2.style_id = d3.id
	group by d1.depot_id,d2.style_id,d2.color_id
	) dd on maintable.depot_id = dd.depot_id and maintable.style_id=dd.style_id and maintable.color_id = dd.color_id
left join b_seat tt1 on maintable.defseat_id = tt1.id AND tt1.states > 0;");
            // With "False", inner joins keep only records that have seat lines, and seats with
            // states above -1. Any other value uses left joins, so records without lines still
            // appear. Those records have NULL seat_id, seatnums and seat_name, and a seat name
            // appears only when states is above 0.
            if (p.Get("filter_seatname").Value == "False")
            {
                bd.Sql.AppendLine(@"SELECT a.*,tt1.seatid as seat_name,b.seat_id,b.seatnums 
INTO @@temptable
FROM #seatsty AS a
INNER JOIN b_seatstylecsub AS b ON a.id = b.code
INNER JOIN b_seat AS tt1 on b.seat_id = tt1.id AND tt1.states > -1");
            }
            else
            {
                bd.Sql.AppendLine(@"
SELECT a.*,tt1.seatid as seat_name,b.seat_id,b.seatnums 
INTO @@temptable
FROM #seatsty AS a
LEFT JOIN b_seatstylecsub AS b ON a.id = b.code
LEFT JOIN b_seat AS tt1 on b.seat_id = tt1.id AND tt1.states > 0");
            }
            
            // #seatsty is dropped and rebuilt at the top of the script, so a repeat call on the
            // same connection does not fail on an existing table.
            bd.Execute(new { });
            return bd.TableName;
        }
    }
}
