/*
 * Produces a movement list of goods sent out and received by the permitted depots within the date
 * range, one row per depot, document, form type and clothing item. Outgoing lines are stored with
 * negated quantity and amount. They are keyed by the sending depot (setdepot_id) and dated by
 * sure_date. Incoming lines keep positive signs, are keyed by the receiving depot, are dated by
 * getsure_date and are counted only once confirmed (get_sure above 0). Both halves land in #temp1
 * and are then joined to the depot, style, colour and size views and to #dpt and #sty.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Linq;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 发货和收货表
    /// </summary>
    public class DASellAndOutIndepotReport
    {
        public string GetReportData(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity bd = new SqlBuilderEntity(db);

            #region 过滤仓库的权限
            bd.AddPowerDepot(p);
            bd.AddPowerStyle(p);
            #endregion

            // For example, 10 pieces sent at s_price 50 give a sender row of nums -10 and spsums
            // -500. The receiver row shows 10 and 500. For form_type 1004, the receiver side uses
            // the get_ price, discount and s_price columns. Form types other than 1001 to 1004 get
            // a NULL form_type_name.
            bd.AppendLine(@"if object_id('tempdb.dbo.#temp1')<>0 drop table #temp1;
create table #temp1(
	depot_id varchar(100),form_type int,form_type_name varchar(100),selltype varchar(100),code varchar(100),
	style_id varchar(100),color_id varchar(100),size_id varchar(100),x_price numeric(18,6),discount numeric(18,6),
	s_price numeric(18,6),nums int,spsums numeric(18,6),cr_name varchar(100)
);

--计算我发出的
INSERT INTO #temp1(depot_id,form_type,form_type_name,selltype,code,style_id,color_id,size_id,x_price,discount,s_price,nums,spsums,cr_name)
SELECT a.setdepot_id,a.form_type,case a.form_type when 1001 then '发货业务-发货'
		when 1002 then '退货业务-退发' when 1003 then '退货业务-退发' when 1004 then '跨区业务-发货' 
		end form_type_name,a.selltype,a.code,c.style_id,c.color_id,c.size_id
,MAX(a.x_price),MAX(a.discount),MAX(a.s_price),-1*SUM(a.nums),-1*SUM(a.s_price*a.nums),max(a.sure_name)
FROM view_report_parent_selloutindentmsell a
INNER JOIN #dpt b ON a.setdepot_id=b.id
INNER JOIN view_b_clothing c ON a.clothing_id=c.id
WHERE a.sure_date between @filter_begdate and @filter_enddate
group by a.setdepot_id,a.form_type,a.form_type_name,a.selltype,a.code,c.style_id,c.color_id,c.size_id;

--计算我收到的
INSERT INTO #temp1(depot_id,form_type,form_type_name,selltype,code,style_id,color_id,size_id,x_price,discount,s_price,nums,spsums,cr_name)
SELECT a.depot_id,a.form_type,case a.form_type when 1001 then '发货业务-收货'
		when 1002 then '退货业务-退收'when 1003 then '退货业务-退收' when 1004 then '跨区业务-收货' 
		end form_type_name,
    a.selltype,a.code,c.style_id,c.color_id,c.size_id,
	max(case a.form_type when 1004 then a.get_x_price else a.x_price end),
	max(case a.form_type when 1004 then a.get_discount else a.discount end),
	max(case a.form_type when 1004 then a.get_s_price else a.s_price end),sum(a.nums),
	sum(case a.form_type when 1004 then a.get_s_price*a.nums else a.s_price*a.nums end),
    max(sure_name)
FROM view_report_parent_selloutindentmsell a
INNER JOIN #dpt b ON a.depot_id=b.id
INNER JOIN view_b_clothing c ON a.clothing_id=c.id
WHERE a.get_sure >0 AND a.getsure_date between @filter_begdate and @filter_enddate
GROUP BY a.depot_id,a.form_type,a.form_type_name,a.selltype,a.code,c.style_id,c.color_id,c.size_id;

SELECT ROW_NUMBER() OVER(ORDER BY a.code,b.depotid,c.styleid) AS system_xuhao,b.depotid,b.s_name AS depot_name
		,form_type,form_type_name,selltype,code,c.styleid,c.s_name AS style_name,c.st_month,d.colorid,d.colorname AS color_name,e.sizeid,e.showorder as size_order,a.x_price
		,a.discount,a.s_price,a.nums,a.spsums,a.cr_name
into @@temptable
FROM #temp1 a
INNER JOIN dbo.view_b_depot b ON a.depot_id=b.id
INNER JOIN dbo.view_b_style c ON a.style_id=c.id
INNER JOIN dbo.view_b_color d ON a.color_id=d.id
INNER JOIN dbo.view_b_size e ON a.size_id=e.id
INNER JOIN #dpt f on f.id=b.id
INNER JOIN #sty g on g.id=c.id");
            // Both halves of the script use the same two dates, but against different columns:
            // sure_date for sending and getsure_date for receiving.
            bd.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            // Returns a FROM clause with alias tb rather than a bare table name, so the caller
            // appends it after its own SELECT list.
            return "from " + bd.TableName + " as tb";
        }
    }
}
