/*
 * Serves a VIP points-exchange screen and writes orders. It looks up a member by mobile number or
 * VIP code, lists exchangeable goods for a depot and VIP type with stock, builds a payment-method
 * grid, and searches employees split into this depot and other depots. The order methods work on
 * u_order and child tables keyed by code equal to the order id. addOrderEmp totals from
 * u_ordersub, so it must run after the order lines are inserted. delOrder(db, id) clears the
 * header and eight child tables.
 */
using System;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    public class DAVipPointexChange : BaseBusiness
    {
        /// <summary>
        /// 返回积分换领左侧vip信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DataTable GetVipMessage(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // One parameter is matched against both mobtel and vipcode, so several members can
            // come back. The LEFT JOINs keep members that have no card, type or account row.
            sb.AppendLine(@"
SELECT a.id,a.name AS vip_name,a.vipcode,a.mobtel,c.name AS viptype_name,
  c.id as viptype_id,d.centum,a.states as vipuser_states
FROM dbo.vip_user a
LEFT JOIN dbo.vip_cardvip b ON a.vipcard_id = b.id
LEFT JOIN vip_type c ON a.viptype_id = c.id 
LEFT JOIN vip_account d on a.id = d.vipuser_id where a.mobtel=@vipmessage or a.vipcode=@vipmessage
");
            return sb.QueryTable(new 
                                 {
                                     vipmessage = p.Get("vipmessage").Value
                                 });
        }

        /// <summary>
        /// 返回积分换领的下方商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vipid"></param>
        /// <param name="depotid"></param>
        /// <param name="styleid"></param>
        /// <returns></returns>
        public DbArray GetShopDetail(DbBase db, string vipid, string depotid, string styleid)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // #aaa is dropped first so repeated calls on one session can recreate it. ROW_NUMBER
            // partitioned by clothing_id and ordered by sure_date descending keeps, through xuhao
            // = 1, only the line from the latest-confirmed scheme per clothing. A scheme qualifies
            // when it is confirmed, has centum > 0, is linked to the depot and VIP type, and
            // today's yyyy-mm-dd date falls between begdate and enddate. The VIP type is compared
            // through the parameter vipid. k_num is NULL when the depot has no stock row.
            sb.AppendLine(@"
if object_id('tempdb..#aaa')<>0 drop table #aaa;
WITH sub AS
(
	SELECT ROW_NUMBER()OVER (PARTITION BY b.clothing_id ORDER BY a.sure_date DESC ) AS xuhao,
    ROW_NUMBER()OVER (ORDER BY d.styleid,c1.colorid,s1.showorder,s1.sizeid) AS xuhao2,
		b.clothing_id,c.clothingid,d.styleid,d.s_name AS style_name,
		c1.colorid,c1.colorname AS color_name,b.s_centum,
		s1.sizeid,b.centum,b.s_price
	FROM dbo.vip_jfchangestyle a,dbo.vip_jfchangestylesub b,dbo.b_clothing c,b_style d,
		dbo.b_color c1,b_size s1
	WHERE a.id = b.code
		AND b.clothing_id = c.id
		AND c.style_id = d.id
		AND c.color_id = c1.id
		AND c.size_id = s1.id
		AND a.sure > 0
		AND b.centum > 0
		AND EXISTS(SELECT 1 FROM dbo.vip_jfchangstyle_depot t1 WHERE t1.code = a.id AND t1.depot_id = @depotid)
		AND EXISTS(SELECT 1 FROM dbo.vip_jfchangstyle_type t2 WHERE t2.code = a.id AND t2.viptype_id=@vipid)
		AND CONVERT(CHAR(10),GETDATE(),126) BETWEEN a.begdate AND a.enddate
)
SELECT aa.*,bb.k_num
into #aaa FROM sub aa
left join view_b_stock bb on aa.clothing_id = bb.clothing_id and bb.depot_id = @depotid
WHERE aa.xuhao = 1

");
            // The clause is appended right after "WHERE aa.xuhao = 1", so it narrows the rows
            // copied into #aaa. It matches a substring of either clothingid or styleid, and a null
            // or empty styleid skips it.
            if (styleid != null && styleid != "")
            {
                sb.AppendLine(@" and (aa.clothingid like '%'+@styleid+'%' or aa.styleid like '%'+@styleid+'%')
");
            }
            sb.AppendLine("select * from #aaa");
            return sb.Query(new { depotid = depotid, vipid = vipid, styleid = styleid });
        }

        /// <summary>
        /// 返回搜索页面的收款方式
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DataTable GetSearchCollectType(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Takes the first 15 payment methods by showorder with money and comment NULL. Only
            // the row whose lookid is '2001' then receives the money parameter and a single-space
            // comment.
            sb.AppendLine(@"
if object_id('tempdb..#a')<>0 drop table #a;
select top 15 null as ope,name,lookid, CONVERT(decimal(18,2), null) as money,CONVERT(varchar, null) as comment into #a  from view_skfs  order by showorder

update  #a set money=CONVERT(decimal(18,2),@money),comment=' ' where lookid='2001' 

select * from #a;
");
            return sb.QueryTable(new { money = p.Get("money").Value });
        }

        /// <summary>
        /// 返回搜索商品助手页面的信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DataSet GetSeachLikeAssissant(DbBase db, CloudParamEntity p, string depotid)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Returns two tables in order: active employees of the given depot, then active
            // employees of all other depots. Both match code as a substring of code, name,
            // st_phone or helpid, so an empty code matches every non-null value.
            sb.AppendLine(@"
if object_id('tempdb..#one')<>0 drop table #one
	
	SELECT a.*,b.depotid ,b.s_name as depot_name into #one FROM  b_employe a ,b_depot b
WHERE a.states = 1 AND a.depot_id = b.id 
	AND depot_id=@depotid and (a.code like '%'+@code+'%' or a.name like  '%'+@code+'%'
 or a.st_phone like  '%'+@code+'%' or  a.helpid like '%'+@code+'%')



if object_id('tempdb..#others')<>0 drop table #others
SELECT a.id,a.states,a.code,a.name,a.helpid,
	a.st_dut,a.st_phone,a.comment,a.st_work,
	b.depotid,b.s_name AS depot_name,a.depot_id
into #others
FROM  b_employe a,dbo.b_depot b
WHERE a.states = 1
	AND a.depot_id = b.id AND b.id <>@depotid and 
(a.code like '%'+@code+'%' or a.name like  '%'+@code+'%'
 or a.st_phone like  '%'+@code+'%' or  a.helpid like '%'+@code+'%')

select * from #one
select * from #others


");
            return sb.QueryDataSet(new { depotid = depotid, code = p.Get("code").Value });
        }

        /// <summary>
        /// 返回vip
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vipuser_id"></param>
        /// <returns></returns>
        public DbObject getVipUser(DbBase db, string vipuser_id)
        {
            // Same columns as GetVipMessage minus the states column, but found by member id. The
            // result comes back as one item.
            string sql = @"SELECT a.id,a.name AS vip_name,a.vipcode,a.mobtel,c.name AS viptype_name,
  c.id as viptype_id,d.centum
FROM dbo.vip_user a
LEFT JOIN dbo.vip_cardvip b ON a.vipcard_id = b.id
LEFT JOIN vip_type c ON a.viptype_id = c.id
LEFT JOIN vip_account d on a.id = d.vipuser_id
WHERE A.id = @vipuser_id;";
            return db.QueryItem(sql, new { vipuser_id = vipuser_id });
        }

        /// <summary>
        ///返回收款方式 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="lookid"></param>
        /// <returns></returns>
        public DataTable GetTypename(DbBase db, string lookid)
        {
            string sql = @"select name from   view_skfs  where lookid=@lookid";
            return db.QueryTable(sql, new { lookid = lookid });
        }

        /// <summary>
        /// 查询订单收款方式
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderid"></param>
        /// <returns></returns>
        public DbArray searchtype(DbBase db, string orderid)
        {
            // The LEFT JOINs reach the payment lines of retail records tied to the order. Because
            // skfs_id != 2010 is false for NULL, an order without retail payments returns no rows.
            string sql = @"select c.skfs_id from u_order a
left join u_retail b on a.id=b.order_id
left join u_retailskfs c on b.id=c.code where a.id=@orderid and skfs_id!=2010;";
            return db.Query(sql, new { orderid = orderid });
        }

        /// <summary>
        /// 删除订单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="code"></param>
        public void delOrderSub(DbBase db, string code)
        {
            db.Delete("u_ordersub", new { code = code });
        }

        /// <summary>
        /// 插入订单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        public void insertOrderSub(DbBase db, object data)
        {
            db.Insert("u_ordersub", data);
        }

        /// <summary>
        /// 插入订单人员信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="code"></param>
        public void addOrderEmp(DbBase db, string code)
        {
            string sql = @"DELETE FROM dbo.u_orderemp WHERE code = @code;
INSERT INTO u_orderemp(id,code,emp_id,sums)
SELECT dbo.func_newid(),@code,emp_id,SUM(s_price*nums)
FROM dbo.u_ordersub 
WHERE ISNULL(emp_id,'')<>'' AND code = @code
GROUP BY emp_id;";
            db.Execute(sql, new { code = code });
        }

        /// <summary>
        /// 返回款色
        /// </summary>
        /// <param name="db"></param>
        /// <param name="clothing_id"></param>
        /// <returns></returns>
        public DbArray GetClothing(DbBase db, string clothing_id, double price)
        {
            // discount is the given price over the style's x_price, converted to two decimals; for
            // example, price 80 and x_price 100 give 0.80. With no matching style, the style
            // columns and discount are NULL.
            string sql = @"select a.id clothing_id,a.style_id,a.color_id,b.j_cost,b.j_price,b.x_price,Convert(decimal(18,2),(@price/b.x_price)) discount from b_clothing a left join 
b_style b on a.style_id=b.id where a.id=@clothing_id";
            return db.Query(sql, new { clothing_id = clothing_id, price = price });
        }

        /// <summary>
        /// 删除u_orderemp中的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        public void delOrderEmp(DbBase db, object p)
        {
            db.Delete("u_orderemp", p);
        }

        /// <summary>
        /// 删除订单主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        public void delOrder(DbBase db, object p)
        {
            db.Delete("u_order", p);
        }

        /// <summary>
        /// 插入订单u_order
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        public void addOrder(DbBase db, object data)
        {
            db.Insert("u_order", data);
        }

        /// <summary>
        /// 修改u_order表ssums的值
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <param name="ssums"></param>
        public void updateOrder(DbBase db, string id, decimal ssums)
        {
            // Only ssums is changed on the order row with this id.
            string sql = @"update u_order set ssums=@ssums where id=@id";
            db.Execute(sql, new { ssums = ssums, id = id });
        }

        /// <summary>
        /// 根据条形码返回商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public DbObject getClothing(DbBase db, string code)
        {
            // Two steps: the barcode is matched to tmid in b_clothingsub to get the clothing id
            // held in its code column, and then that clothing's details are read.
            string sql = "select code from b_clothingsub where tmid = @code";
            string clothing_id = db.QueryItem(sql, new { code = code }).GetString("code");

            // image_url prefers the color-specific image from b_stylesubc and falls back to the
            // style image.
            string sql2 = @"SELECT b.id as clothing_id,b.style_id,b.color_id,b.clothingid,c.styleid,
    c.s_name,c.x_price,b.colorid,d.colorname,b.sizeid,
	ISNULL(c1.image_url,c.image_url) AS image_url,c.j_price,c.j_cost,
    c.states as style_states
FROM dbo.b_clothing b
LEFT JOIN dbo.b_style c ON b.style_id = c.id
LEFT JOIN dbo.b_stylesubc c1 ON b.style_id=c1.style_id AND b.color_id = c1.color_id
LEFT JOIN b_color d ON b.color_id =d.id
WHERE b.id = @clothing_id
";
            return db.QueryItem(sql2, new { clothing_id = clothing_id });
        }

        /// <summary>
        /// 返回商品库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public int getClothingStock(DbBase db, object p)
        {
            // p must carry depot_id and clothing_id. The read uses nolock and returns that depot's
            // k_num for the item.
            string sql = @"SELECT k_num FROM b_stock (nolock)a WHERE a.depot_id=@depot_id AND a.clothing_id=@clothing_id;";
            return db.QueryItem(sql, p).GetInt32("k_num");
        }

        /// <summary>
        /// 删除指定的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void delOrder(DbBase db, string id)
        {
            // The header is deleted by id, and each child table by code equal to the same id.
            db.Delete("u_order", new { id = id });
            db.Delete("u_ordersub", new { code = id });
            db.Delete("u_orderemp", new { code = id });
            db.Delete("u_orderskfs", new { code = id });
            db.Delete("u_ordersalespro", new { code = id });
            db.Delete("u_ordersalesact", new { code = id });
            db.Delete("u_ordersalesactsub", new { code = id });
            db.Delete("u_orderticket", new { code = id });
            db.Delete("u_ordersalesact_ticket", new { code = id });
        }

        /// <summary>
        /// 查询店员表数据b_employe
        /// </summary>
        /// <param name="db"></param>
        /// <param name="depotid"></param>
        /// <returns></returns>
        public DataSet Getassistant(DbReport db, string depotid)
        {
            // Same split as GetSeachLikeAssissant but with no search filter, and it runs on a
            // DbReport connection. The text columns of #one are converted to varchar. In both
            // tables, NULL or empty helpid, st_dut, st_phone, comment and st_work are then
            // replaced by a single space before the two tables are returned.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AppendLine(@"
if object_id('tempdb..#one')<>0 drop table #one
	
	SELECT a.id,a.states,a.code,a.name,convert(varchar,a.helpid)helpid,
	convert(varchar,a.st_dut)st_dut,convert(varchar,a.st_phone)st_phone,convert(varchar,a.comment)comment,convert(varchar,a.st_work)st_work,
	b.depotid,b.s_name AS depot_name,a.depot_id into #one FROM  b_employe a ,b_depot b
WHERE a.states = 1 AND a.depot_id = b.id 
	AND depot_id=@depotid

if object_id('tempdb..#others')<>0 drop table #others
SELECT a.id,a.states,a.code,a.name,a.helpid,
	a.st_dut,a.st_phone,a.comment,a.st_work,
	b.depotid,b.s_name AS depot_name,a.depot_id
into #others
FROM  b_employe a,dbo.b_depot b
WHERE a.states = 1
	AND a.depot_id = b.id AND b.id <>@depotid

update #one set helpid=' ' where isnull(helpid,'')=''
	update #one set helpid=' ' where isnull(helpid,'')=''
	update #one set st_dut=' ' where isnull(st_dut,'')=''
	update #one set st_phone=' ' where isnull(st_phone,'')=''
	update #one set comment=' ' where isnull(comment,'')=''
	update #one set st_work=' ' where isnull(st_work,'')=''

	update #others set helpid=' ' where isnull(helpid,'')=''
	update #others set helpid=' ' where isnull(helpid,'')=''
	update #others set st_dut=' ' where isnull(st_dut,'')=''
	update #others set st_phone=' ' where isnull(st_phone,'')=''
	update #others set comment=' ' where isnull(comment,'')=''
	update #others set st_work=' ' where isnull(st_work,'')=''

select * from #one 
select * from #others
");
            return sb.QueryDataSet(new { depotid = depotid });
        }
        /// <summary>
        /// Returns only the given depot's active employees as one table, with values as stored and
        /// no space substitution.
        /// </summary>
        public DataTable Getassistantback(DbReport db, string depotid)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AppendLine(@"
	SELECT a.id,a.states,a.code,a.name,a.helpid,
	a.st_dut,a.st_phone,a.comment,a.st_work,
	b.depotid,b.s_name AS depot_name,a.depot_id FROM  b_employe a ,b_depot b
WHERE a.states = 1 AND a.depot_id = b.id 
	AND depot_id=@depotid
");
            return sb.QueryTable(new { depotid = depotid });
        }
    }
}
