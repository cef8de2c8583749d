/*
 * Builds one summary report over confirmed u_indent documents of up to four types, chosen by the
 * filter_dtype0 to filter_dtype3 flags. GetSearchll first applies department and style permissions
 * on the builder, then appends one SQL block for each chosen type. Each block totals quantities
 * and amounts from u_indentsub and inserts its rows into the shared #Composite temp table with
 * orders 1. When at least one type is chosen, a single total row with orders 2 is added, and the
 * final select numbers all rows by orders. With no flag set, the batch returns an empty result.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 订货单，补货单，铺货单，买断单合计表
    /// </summary>
    public class DAComposite : BaseBusiness
    {
        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray GetSearchll(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity SB = new SqlBuilderEntity(db as DbFactory);
            // The appended SQL inner-joins #getdpt and #sty, so these permission calls are made on
            // the builder before any report text is added. Rows outside the permitted depots or
            // styles drop out of every block.
            SB.AddPowerGetdpt(p);
            SB.AddPowerStyle(p);  //款式权限
            bool dingh = false;
            bool buh = false;
            bool puh = false;
            bool maid = false;
            // Flags filter_dtype0, 1, 2 and 3 turn on the blocks that filter u_indent.d_type 0, 1,
            // 2 and 4 respectively.
            if (p.Get("filter_dtype0").ToBool())
            {
                dingh = true;
            }
            if (p.Get("filter_dtype1").ToBool())
            {
                buh = true;
            }
            if (p.Get("filter_dtype2").ToBool())
            {
                puh = true;
            }
            if (p.Get("filter_dtype3").ToBool())
            {
                maid = true;
            }
        
            // #Composite is created whatever the flags are, so the final select still runs when no
            // flag is set, and then it returns no rows.
            SB.AppendLine(@"
if object_id('tempdb..#Composite')<>0 drop table #Composite;
create table #Composite
(
selltype varchar(20),
styleid varchar(50),
style_name varchar(50),
color_name varchar(50),
colorid varchar(50),
sizeid varchar(50),
discount decimal(18,2),
nums int,
spsums decimal(18,2),
x_price decimal(18,2),
xpsums decimal(18,2),
setdepot_name varchar(50),
depot_name varchar(50),
orders int
);
"); 
            if (dingh)
            {
                // The CTE groups lines per clothing item, warehouse pair, sale price and discount,
                // so one item sold at two prices yields two rows; only documents with sure above 0
                // and d_type 0 count. The left join acts as an inner join because the WHERE
                // repeats u.id=a.code. The semicolon after the DROP is needed because WITH must
                // begin its own statement. The second step regroups per setdepot name, depot name,
                // style, color and size, summing nums and amounts and keeping the largest price
                // and discount.
                SB.AppendLine(@"
if object_id('tempdb..#DH')<>0 drop table #DH;
--订货单
WITH sub AS 
(   
		select a.clothing_id,sum(a.nums) nums, sum(a.x_price*nums) xpsums,sum(a.s_price*nums) spsums,b.clothingid,a.discount,a.x_price,
		b.style_id,b.color_id,b.size_id,u.setdepot_id,depot_id
		FROM u_indent u left join u_indentsub a on u.id=a.code,
	dbo.b_clothing b
	WHERE u.id=a.code and a.clothing_id=b.id and u.sure>0 and d_type=0  
	group by a.clothing_id,a.j_price,b.clothingid,b.style_id,b.color_id,b.size_id,u.setdepot_id,depot_id,a.x_price,a.discount
	) 
SELECT '订货单' as selltype ,a.clothingid,b.styleid,b.s_name AS style_name,a.style_id,
	c.colorid,c.colorname AS color_name,d.sizeid,d.showorder AS size_order,
	a.nums,a.spsums,a.xpsums,a.x_price,a.discount,a.setdepot_id,a.depot_id
	into #DH
FROM sub a,dbo.b_style b,dbo.b_color c,dbo.b_size d,b_looksub e
WHERE a.style_id=b.id AND a.color_id=c.id AND a.size_id=d.id and b.brand_id=e.id

if object_id('tempdb..#DHD')<>0 drop table #DHD;
select max(a.clothingid)clothingid,a.styleid,a.colorid,a.sizeid,MAX(a.color_name)color_name,b.s_name AS setdepot_name ,c.s_name AS depot_name,
max(a.discount)discount,sum(a.nums)nums,max(a.selltype)selltype,max(a.setdepot_id)setdepot_id,max(a.size_order)size_order,
sum(a.spsums)spsums,max(a.style_name)style_name,max(a.x_price)x_price,sum(a.xpsums)xpsums
into #DHD from #DH a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
INNER JOIN #getdpt get on  a.depot_id=get.id 
INNER JOIN #sty sty on a.style_id=sty.id
group by b.s_name,c.s_name,styleid,colorid,sizeid
order by b.s_name,styleid,c.s_name,colorid,size_order

insert into #Composite (selltype,styleid,style_name,color_name,colorid,sizeid,discount,nums,spsums,x_price,xpsums,setdepot_name,depot_name,orders)
select  selltype,styleid,style_name,color_name,colorid,sizeid,discount,nums,spsums,x_price,xpsums,setdepot_name,depot_name,1 from #DHD
"); 
            }
            if (buh)
            {
                // Same steps as the previous block but for d_type 1, through #BH and #BHD. The
                // inner join to b_looksub on the style's brand_id drops items whose brand has no
                // row there.
                SB.AppendLine(@"
--补货单
if object_id('tempdb..#BH')<>0 drop table #BH;
WITH sub AS 
(   
     select a.clothing_id,sum(a.nums) nums, sum(a.x_price*nums) xpsums,sum(a.s_price*nums) spsums,b.clothingid,a.discount,a.x_price,
	 b.style_id,b.color_id,b.size_id,u.setdepot_id,depot_id
    FROM u_indent u left join u_indentsub a on u.id=a.code,
	dbo.b_clothing b
	WHERE u.id=a.code and a.clothing_id=b.id and u.sure>0 and d_type=1
	group by a.clothing_id,a.j_price,b.clothingid,b.style_id,b.color_id,b.size_id,u.setdepot_id,depot_id,a.x_price,a.discount
	) 
SELECT '补货单' as selltype ,a.clothingid,b.styleid,b.s_name AS style_name,a.style_id,
	c.colorid,c.colorname AS color_name,d.sizeid,d.showorder AS size_order,
	a.nums,a.spsums,a.xpsums,a.x_price,a.discount,a.setdepot_id,a.depot_id
	into #BH
FROM sub a,dbo.b_style b,dbo.b_color c,dbo.b_size d,b_looksub e
WHERE a.style_id=b.id AND a.color_id=c.id AND a.size_id=d.id and b.brand_id=e.id


if object_id('tempdb..#BHD')<>0 drop table #BHD;
select max(a.clothingid)clothingid,a.styleid,a.colorid,a.sizeid,MAX(a.color_name)color_name,b.s_name AS setdepot_name ,c.s_name AS depot_name,
max(a.discount)discount,sum(a.nums)nums,max(a.selltype)selltype,max(a.setdepot_id)setdepot_id,max(a.size_order)size_order,
sum(a.spsums)spsums,max(a.style_name)style_name,max(a.x_price)x_price,sum(a.xpsums)xpsums
into #BHD from #BH a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
INNER JOIN #getdpt get on  a.depot_id=get.id 
INNER JOIN #sty sty on a.style_id=sty.id
group by b.s_name,c.s_name,styleid,colorid,sizeid
order by b.s_name,styleid,c.s_name,colorid,size_order

insert into #Composite (selltype,styleid,style_name,color_name,colorid,sizeid,discount,nums,spsums,x_price,xpsums,setdepot_name,depot_name,orders)
select  selltype,styleid,style_name,color_name,colorid,sizeid,discount,nums,spsums,x_price,xpsums,setdepot_name,depot_name,1 from #BHD
"); 
            }
            if (puh)
            {
                // Same steps for d_type 2, through #PH and #PHD.
                SB.AppendLine(@"
--铺货单
if object_id('tempdb..#PH')<>0 drop table #PH;
WITH sub AS 
(   
     select a.clothing_id,sum(a.nums) nums, sum(a.x_price*nums) xpsums,sum(a.s_price*nums) spsums,b.clothingid,a.discount,a.x_price,
	 b.style_id,b.color_id,b.size_id,u.setdepot_id,depot_id
    FROM u_indent u left join u_indentsub a on u.id=a.code,
	dbo.b_clothing b
	WHERE u.id=a.code and a.clothing_id=b.id and u.sure>0 and d_type=2
	group by a.clothing_id,a.j_price,b.clothingid,b.style_id,b.color_id,b.size_id,u.setdepot_id,depot_id,a.x_price,a.discount
	) 
SELECT '铺货单' as selltype ,a.clothingid,b.styleid,b.s_name AS style_name,a.style_id,
	c.colorid,c.colorname AS color_name,d.sizeid,d.showorder AS size_order,
	a.nums,a.spsums,a.xpsums,a.x_price,a.discount,a.setdepot_id,a.depot_id
	into #PH
FROM sub a,dbo.b_style b,dbo.b_color c,dbo.b_size d,b_looksub e
WHERE a.style_id=b.id AND a.color_id=c.id AND a.size_id=d.id and b.brand_id=e.id

if object_id('tempdb..#PHD')<>0 drop table #PHD;
select max(a.clothingid)clothingid,a.styleid,a.colorid,a.sizeid,MAX(a.color_name)color_name,b.s_name AS setdepot_name ,c.s_name AS depot_name,
max(a.discount)discount,sum(a.nums)nums,max(a.selltype)selltype,max(a.setdepot_id)setdepot_id,max(a.size_order)size_order,
sum(a.spsums)spsums,max(a.style_name)style_name,max(a.x_price)x_price,sum(a.xpsums)xpsums
into #PHD from #PH a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
INNER JOIN #getdpt get on  a.depot_id=get.id 
INNER JOIN #sty sty on a.style_id=sty.id
group by b.s_name,c.s_name,styleid,colorid,sizeid
order by b.s_name,styleid,c.s_name,colorid,size_order

insert into #Composite (selltype,styleid,style_name,color_name,colorid,sizeid,discount,nums,spsums,x_price,xpsums,setdepot_name,depot_name,orders)
select  selltype,styleid,style_name,color_name,colorid,sizeid,discount,nums,spsums,x_price,xpsums,setdepot_name,depot_name,1 from #PHD
"); 
            }
            if(maid)
            {
                // Same steps for d_type 4, through #MD and #MDD; no block reads d_type 3.
                SB.AppendLine(@"
--买断单
if object_id('tempdb..#MD')<>0 drop table #MD;
WITH sub AS 
(   
     select a.clothing_id,sum(a.nums) nums, sum(a.x_price*nums) xpsums,sum(a.s_price*nums) spsums,b.clothingid,a.discount,a.x_price,
	 b.style_id,b.color_id,b.size_id,u.setdepot_id,depot_id
    FROM u_indent u left join u_indentsub a on u.id=a.code,
	dbo.b_clothing b
	WHERE u.id=a.code and a.clothing_id=b.id and u.sure>0 and d_type=4
	group by a.clothing_id,a.j_price,b.clothingid,b.style_id,b.color_id,b.size_id,u.setdepot_id,depot_id,a.x_price,a.discount
	) 
SELECT '买断单' as selltype ,a.clothingid,b.styleid,b.s_name AS style_name,a.style_id,
	c.colorid,c.colorname AS color_name,d.sizeid,d.showorder AS size_order,
	a.nums,a.spsums,a.xpsums,a.x_price,a.discount,a.setdepot_id,a.depot_id
	into #MD
FROM sub a,dbo.b_style b,dbo.b_color c,dbo.b_size d,b_looksub e
WHERE a.style_id=b.id AND a.color_id=c.id AND a.size_id=d.id and b.brand_id=e.id

if object_id('tempdb..#MDD')<>0 drop table #MDD;
select max(a.clothingid)clothingid,a.styleid,a.colorid,a.sizeid,MAX(a.color_name)color_name,b.s_name AS setdepot_name ,c.s_name AS depot_name,
max(a.discount)discount,sum(a.nums)nums,max(a.selltype)selltype,max(a.setdepot_id)setdepot_id,max(a.size_order)size_order,
sum(a.spsums)spsums,max(a.style_name)style_name,max(a.x_price)x_price,sum(a.xpsums)xpsums
into #MDD from #MD a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
INNER JOIN #getdpt get on  a.depot_id=get.id 
INNER JOIN #sty sty on a.style_id=sty.id
group by b.s_name,c.s_name,styleid,colorid,sizeid
order by b.s_name,styleid,c.s_name,colorid,size_order

insert into #Composite (selltype,styleid,style_name,color_name,colorid,sizeid,discount,nums,spsums,x_price,xpsums,setdepot_name,depot_name,orders)
select  selltype,styleid,style_name,color_name,colorid,sizeid,discount,nums,spsums,x_price,xpsums,setdepot_name,depot_name,1 from #MDD
");
            }
            // The total row is added only when at least one block has run. It sums nums, spsums,
            // x_price and xpsums over all detail rows of every chosen type, leaves the text
            // columns empty and discount NULL, and uses orders 2 so it sorts last. For example,
            // detail rows with nums 3 and 5 give a total nums of 8.
            if (dingh || buh  || puh ||  maid )
            {
                SB.AppendLine(@"
insert into #Composite (selltype,styleid,style_name,color_name,colorid,sizeid,nums,spsums,x_price,xpsums,setdepot_name,depot_name,orders)
select '合计','','', '', '', '',SUM(nums),SUM(spsums),SUM(x_price),SUM(xpsums),'','',2 from #Composite
");}
            // xuhao counts from 1 in orders sequence, so the total row gets the highest number.
            // All detail rows share orders 1, so no column fixes their order among themselves.
            SB.AppendLine(@"
select ROW_NUMBER()over(order by orders) xuhao,* from #Composite ");
            return SB.Query(new { });
        }


    }
}
