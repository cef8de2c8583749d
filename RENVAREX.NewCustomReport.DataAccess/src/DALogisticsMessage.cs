/*
 * Builds and runs one SQL batch that lists confirmed shipping documents with their logistics
 * details for a range of confirmation dates. Rows from u_sell, both direct and through merged
 * u_selljh documents, go into #sell. Rows from u_move and u_msell go into #count. Both are unioned
 * into #all, and a final select joins depot, merchant, express and pick data into @@temptable.
 * Depot permission filters are appended last, and GetSeatStyCol returns sql.TableName.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DALogisticsMessage
    {
        public string GetSeatStyCol(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Both permission helpers are called before the report text is appended, so anything
            // they write into sql.Sql comes ahead of the batch that ends with the exists filters
            // below.
            sql.AddPowerSetdpt(param);
            sql.AddPowerGetdpt(param);
            // The dates stay strings and are passed as parameters. BETWEEN includes both ends, so
            // a document confirmed exactly at filter_enddate is kept.
            string filter_begdate = param.Get("filter_begdate").Value;
            string filter_enddate = param.Get("filter_enddate").Value;

            // The second #sell branch starts from merged u_selljh documents. Logistics is joined
            // on the merged document's id, while code, type, depots and comment come from each
            // member u_sell row through u_selljhcode. One merged shipment therefore gives one row
            // per member, all with the same logistics data. The first branch leaves out u_sell
            // rows whose byselljh is set. Because the final joins are LEFT JOINs, a document with
            // two u_express rows appears twice. The trailing where 1=1 lets each later filter
            // begin with and.
            sql.Sql.AppendLine(@"
if OBJECT_ID('tempdb..#sell')<>0 drop table #sell;
select * into #sell from 
(
select a.id,get_name,get_phone,get_address,exp_name,g.set_date,exp_number,g.comment exp_comment
,exp_nums,exp_weight,exp_cartons,exp_weight_sure,exp_fkfs,exp_capacity,exp_extra
,a.code,a.selltype,a.comment,a.sure_name,a.sure_date,a.znums,setdepot_id,depot_id
from u_sell a 
inner JOIN u_logistics g ON a.id=g.code
WHERE a.sure >0 and isnull(a.byselljh,0) = 0
AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
union all
select c.id,get_name,get_phone,get_address,exp_name,g.set_date,exp_number,g.comment exp_comment
,exp_nums,exp_weight,exp_cartons,exp_weight_sure,exp_fkfs,exp_capacity,exp_extra
,c.code,c.selltype,c.comment,c.sure_name,c.sure_date ,a.znums,c.setdepot_id,c.depot_id
from u_selljh a
Left join u_selljhcode b on a.id=b.code
Left join u_sell c on b.cz_id=c.id
inner join u_logistics g ON a.id=g.code
WHERE a.sure >0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
)a  

if OBJECT_ID('tempdb..#count')<>0 drop table #count;
select * into #count from 
(
select a.id,get_name,get_phone,get_address,exp_name,g.set_date,exp_number,g.comment exp_comment
,exp_nums,exp_weight,exp_cartons,exp_weight_sure,exp_fkfs,exp_capacity,exp_extra
,a.code,a.selltype,a.comment,a.sure_name,a.sure_date,a.znums,setdepot_id,depot_id
from u_move a 
inner JOIN u_logistics g ON a.id=g.code
WHERE a.sure >0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
union all 
select a.id,get_name,get_phone,get_address,exp_name,g.set_date,exp_number,g.comment exp_comment
,exp_nums,exp_weight,exp_cartons,exp_weight_sure,exp_fkfs,exp_capacity,exp_extra
,a.code,a.selltype,a.comment,a.sure_name,a.sure_date,a.znums,setdepot_id,depot_id
from u_msell a 
inner JOIN u_logistics g ON a.id=g.code
WHERE a.sure >0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
)a

if OBJECT_ID('tempdb..#all')<>0 drop table #all;
select * into #all from
(
select * from #sell 
union all
select * from #count
)a

SELECT  a.code,a.selltype,b.depotid AS setdepotid,b.s_name AS setdepot_name,
	c.depotid AS depotid,c.s_name AS depot_name,d.merchantid,d.s_name AS merchant_name,
	e.box_count AS box_count,a.znums,a.sure_name,a.sure_date,a.comment,exp.set_name as exp_set_name,exp.set_date as exp_set_date,
	a.get_name,a.get_phone,a.get_address,a.exp_name,a.set_date,a.exp_number,a.exp_comment,
	a.exp_nums,a.exp_weight,a.exp_cartons,a.exp_weight_sure,a.exp_fkfs,a.exp_capacity,a.exp_extra
INTO @@temptable
FROM #all a
LEFT JOIN u_express exp ON a.id=exp.cz_id
LEFT JOIN dbo.b_depot b ON a.setdepot_id=b.id
LEFT JOIN dbo.b_depot c ON a.depot_id=c.id
LEFT JOIN b_merchant d ON c.merchant_id = d.id
LEFT JOIN u_sellpick e ON a.id=e.code
where 1=1");
            // The depot filters use the final alias a, so they apply alike to rows from all four
            // sources.
            sql.Sql.AppendFormat(" and exists({0})", param.GetSetdpt(1, "a.setdepot_id"));
            sql.Sql.AppendFormat(" and exists({0})", param.GetGetdpt(1, "a.depot_id"));
            // Convert.ToBoolean accepts only true or false text, in any case, and returns false
            // for null; other text such as 1 throws FormatException. When the flag is set, only
            // rows with no u_express match, or with a null or zero states, remain.
            if (Convert.ToBoolean(param.Get("filter_Unsure").Value))
            {
                sql.Sql.AppendFormat(" and isnull(exp.states,0)=0");
            }

            // The anonymous object's property names match the @filter_begdate and @filter_enddate
            // markers used throughout the batch.
            sql.Execute(new { filter_begdate, filter_enddate });
            return sql.TableName;
        }
    }
}
