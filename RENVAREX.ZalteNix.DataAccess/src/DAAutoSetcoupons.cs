/*
 * Reads and writes the automatic coupon rules in vip_auto_ticket, and adds two lookup queries over
 * membership card types and coupons that can be issued. Every method builds a SqlBuilderEntity on
 * the DbBase cast to DbFactory, appends one SQL batch, then queries or executes it. Values come
 * from CloudParamEntity keys or from plain string arguments. Rules are keyed by id and also carry
 * a code: GetIsExits checks a code, and the updates select rows by id, by code, or by both. The
 * methods share no state between calls.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
	/// 自动定义优惠券
    /// </summary>
    public class DAAutoSetcoupons : BaseBusiness
    {
        /// <summary>
        /// 获取单据类型下拉框
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray GetBillsPager (DbBase db, CloudParamEntity p)
        {
            // Returns every rule sorted by code, with d_type turned into a display label and the
            // linked coupon's code and name joined in.
            SqlBuilderEntity SB = new SqlBuilderEntity(db as DbFactory);
            // The CASE gives labels only for d_type values '0' through '4'; any other value yields
            // NULL. Because of the left join, a rule whose ticket_id matches no vip_ticket row
            // still appears, with NULL ticktype_name and name. #main is dropped first so a
            // repeated call on the same connection does not fail on an existing table.
            SB.AppendLine(@" 
if object_id('tempdb..#main')<>0 drop table #main
select  a.id,a.states,a.code,case a.d_type when '0' then '自动给会员发送生日券' when '1'then '自动给员工发送优惠券'when '2' then '按月自动给会员发券' when '3' then '按周自动给会员发券' when '4' then '按月自动给会员发送生日券' end d_type,d_filter,ticket_id,a.comment,a.cr_name,a.cr_date,a.update_name,a.update_date,b.code+' '+b.name AS ticktype_name,a.viptype_name
,b.name  ,param_json into #main from vip_auto_ticket a  left join vip_ticket b on  a.ticket_id=b.id order by code asc

 select * from #main
 ");
            return SB.Query(new { });
        }
        /// <summary>
        /// 获取会员卡类型ID是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray GetIsExits (DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity SB = new SqlBuilderEntity(db as DbFactory);
            SB.AppendLine(@" 
if object_id('tempdb..#main')<>0 drop table #main
select id into #main from vip_auto_ticket where code=@code

select * from #main
 ");
            // Returns the ids of rules whose code equals the given code; an empty result means no
            // rule uses that code.
            return SB.Query(new { @code = p.Get("code").Value}); 
        }

        /// <summary>
        /// 会员卡类型修改
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        public void UpdateCardtype(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity SB = new SqlBuilderEntity(db as DbFactory);
            // Overwrites card type id, card type name, d_type and param_json for the row with this
            // id; code, ticket_id and states stay as they were.
            SB.AppendLine(@"update vip_auto_ticket set viptype_id=@viptype_id,viptype_name=@viptype_name,d_type=@d_type,param_json=@param_json where id=@id");
            SB.Execute(new { viptype_id = p.Get("viptype_id").Value, id = p.Get("id").Value
                , viptype_name = p.Get("viptype_name").Value, d_type = p.Get("d_type").Value, param_json = p.Get("param_json").Value });
        }
        /// <summary>
        /// 修改状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        public void UpdateStaes(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity SB = new SqlBuilderEntity(db as DbFactory);
            // A non-empty id limits the update to the row matching both id and code. An empty id
            // updates every row that has that code, so states and comment change together for all
            // of them.
            if (p.Get("id").Value != "")
            {
             SB.AppendLine(@"update vip_auto_ticket set states=@states,comment=@comment where id=@id and code=@code"); 
            }
            else
            {
                SB.AppendLine(@"update vip_auto_ticket set states=@states,comment=@comment where code=@code");
            }
            SB.Execute(new { states = p.Get("states").Value, comment = p.Get("comment").Value, id = p.Get("id").Value, code = p.Get("code").Value });
        }

        /// <summary>
        /// 自动定义优惠券修改
        /// </summary>
        /// <param name="db"></param>
        /// <param name="code"></param>
        /// <param name="comment"></param>
        /// <param name="id"></param>
        /// <param name="dtype"></param>
        /// <param name="cr_name"></param>
        /// <param name="time"></param>
        public void UpdateDetail(DbBase db,string ticket_id,string code,string comment,string id,string dtype,string cr_name,string time,string param_json)
        {
            SqlBuilderEntity SB = new SqlBuilderEntity(db as DbFactory);
            // An empty ticket_id keeps the stored ticket_id and code. Only a non-empty one
            // rewrites both, along with d_type, comment, param_json and the update name and date.
            if (ticket_id == "")
            {
                SB.AppendLine(@"update vip_auto_ticket set d_type=@dtype, comment=@comment,update_name=@cr_name,update_date=@time,param_json=@param_json where id=@id");
            }
            else
            {
                SB.AppendLine(@"update vip_auto_ticket set d_type=@dtype, ticket_id=@ticket_id, comment=@comment,update_name=@cr_name,update_date=@time,code=@code,param_json=@param_json where id=@id"); 
            }
            SB.Execute(new { dtype, ticket_id, comment, cr_name, time, code, param_json, id });
        }
        /// <summary>
        /// 自动优惠券修改
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <param name="cr_name"></param>
        /// <param name="time"></param>
        public void UpdateDetail(DbBase db, string id, string ticket_id,string cr_name, string time)
        {
            SqlBuilderEntity SB = new SqlBuilderEntity(db as DbFactory);
            if (ticket_id != "")
            {
                // Changes only the coupon link and the update name and date of one rule, leaving
                // d_type, code and param_json alone.
                SB.AppendLine(@"update vip_auto_ticket set  ticket_id=@ticket_id,update_name=@cr_name,update_date=@time where id=@id"); 
            }
            SB.Execute(new { ticket_id, cr_name, time, id });
        }
        public void UpdateDetail(DbBase db, string id, string dtype, string param_json)
        {
            SqlBuilderEntity SB = new SqlBuilderEntity(db as DbFactory);
            // Rewrites just d_type and param_json; this overload leaves update_name and
            // update_date unchanged.
            SB.AppendLine(@"update vip_auto_ticket set  d_type=@dtype,param_json=@param_json where id=@id"); 
            SB.Execute(new { dtype, param_json, id });
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        public void Insert(DbBase db, CloudParamEntity p, string id,string viptype_id,string viptype_name, string cr_name, string time)
        {
            SqlBuilderEntity SB = new SqlBuilderEntity(db as DbFactory);
            // New rules start with states 0, and the creator name and time also fill update_name
            // and update_date. The coupon id comes from the 'ticketid' key of p, and code and
            // d_type come from p's 'code' and 'd_type'; comment and param_json are not written
            // here.
            SB.AppendLine(@"insert into vip_auto_ticket(id,states,viptype_id,viptype_name,code,d_type,cr_name,cr_date,update_name,update_date,ticket_id)  
values(@id,0,@viptype_id,@viptype_name,@code,@d_type,@cr_name,@time,@cr_name,@time,@ticket_id)");
            SB.Execute(new { id, viptype_id, viptype_name, code = p.Get("code").Value, d_type = p.Get("d_type").Value, cr_name, time, ticket_id = p.Get("ticketid").Value });
            }

        public void InsertOne(DbBase db, CloudParamEntity p, string id, string viptype_id, string tickid, string cr_name, string time,string param_json)
        {
            SqlBuilderEntity SB = new SqlBuilderEntity(db as DbFactory);
            // Unlike Insert, this variant takes the coupon id from the tickid argument, writes
            // comment and param_json, and does not set viptype_name. states again starts at 0.
            SB.AppendLine(@"insert into vip_auto_ticket(id,states,viptype_id,code,d_type,ticket_id,comment,cr_name,cr_date,update_name,update_date,param_json)  
values(@id,0,@viptype_id,@code,@d_type,@tickid,@comment,@cr_name,@time,@cr_name,@time,@param_json)");
            SB.Execute(new { id, viptype_id, code = p.Get("code").Value, d_type = p.Get("d_type").Value, tickid, comment = p.Get("comment").Value, cr_name, time, param_json });
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        public void DeleteOne(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity SB = new SqlBuilderEntity(db as DbFactory);
            // Removes the rule with this id; an id that matches nothing affects no row.
            SB.AppendLine(@"delete from vip_auto_ticket where id=@id");
            SB.Execute(new { id = p.Get("id").Value });
        }
        /// <summary>
        /// table
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public System.Data.DataTable Selectisxists(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity SB = new SqlBuilderEntity(db as DbFactory);
            SB.AppendLine(@" 
select * from vip_auto_ticket where id=@id ");
            // Returns all columns of the rows with this id as a DataTable; an empty table means no
            // rule has that id.
            return SB.QueryTable(new { id = p.Get("id").Value }); 
        }
        
                /// <summary>
        /// 带过滤会员卡类型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray GetVipcardType(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity SB = new SqlBuilderEntity(db as DbFactory);
            // Lists only card types with states 1, ordered by code. ticket_name is empty when the
            // type has no matching coupon. Otherwise it is the coupon name followed by its value
            // rounded to two decimals, with a NULL value shown as 0.00; for example, a coupon
            // named A with ticket_value 50 gives 'A （面值/折扣：50.00）'.
            SB.AppendLine(@"
select a.*,
	CASE WHEN  b.id IS NULL THEN '' 
	    ELSE b.name+' （面值/折扣：'+LTRIM(CAST(ISNULL(b.ticket_value,0.00) AS NUMERIC(12,2))) + '）'  END AS ticket_name
FROM vip_type a
left join dbo.view_vip_ticket b ON a.ticket_id = b.id
where a.states=1 
order by code
");
            return SB.Query(new { });
        }

        /// <summary>
        /// 查询所有满足条件的优惠券
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray SearchAllVip (DbBase db, CloudParamEntity p )
        {
            SqlBuilderEntity SB = new SqlBuilderEntity(db as DbFactory);
            // Collects coupons with states 1 and d_type 1 that can be issued today. A coupon
            // qualifies either with day-based validity (set_type 0 or NULL) and useday above 0, or
            // with set_type 1 and today inside begdate to enddate, both ends included. set_type 0
            // blanks the begin and end dates in the output. Rows list the newest coupons first,
            // then lower ticket_value, then code.
            SB.AppendLine(@" 
if object_id('tempdb..#detail')<>0 drop table #detail
create table #detail
(
id bigint,
code varchar(50),
name varchar(50),
ticktype_name varchar(40),
ticket_value numeric(12,2),
set_type_name varchar(50),
useday int,
s_begdate varchar(30),
s_enddate varchar(30),
comment varchar(50)
)
insert into #detail(id,code,name,ticktype_name,ticket_value,s_begdate,s_enddate,set_type_name,useday,comment)
SELECT a.id,a.code,a.name,b.code+' '+b.name AS ticktype_name,a.ticket_value,
	case a.set_type when 0 then null else a.begdate end as s_begdate,
	case a.set_type when 0 then null else a.enddate end as s_enddate,
	case a.set_type when 0 then '按天数设置有效期' else '按指定日期范围生效' end as set_type_name,a.useday,a.comment
FROM dbo.vip_ticket a
LEFT JOIN dbo.vip_ticktype b ON a.ticktype_id=b.id
WHERE a.states = 1
	AND d_type = 1
	AND
	(
		  (ISNULL(a.set_type,0) = 0 and a.useday>0) OR
			(ISNULL(a.set_type,0) = 1 AND cast(getdate() as date) BETWEEN a.begdate AND a.enddate)
			)
ORDER BY a.cr_date desc,a.ticket_value asc,a.code

select * from #detail

 ");
            return SB.Query(new { });
        }
    }
}
