/*
 * Builds a two-table report from one SQL batch that is sent through a builder holding the merchant
 * restriction and two values read from the request JSON. The batch first fixes the item set from
 * the approval detail of the order and the organization set from matching helpids. It then gathers
 * confirmed shipments as positive quantities and confirmed store returns as negative ones into one
 * list. Subtotal and total rows are computed from that same list and merged with it through sort
 * keys, so the caller gets rows ready to display. The builder is created, restricted and filled
 * with SQL, and only then queried.
 */
using System.Data;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// Lists confirmed shipments and store returns of the items on one order, across organizations
    /// that share the order merchant's helpid. It adds store subtotals, organization subtotals and
    /// a grand total.
    /// </summary>
    public class DASkuSellOutindentReport
    {
        /// <summary>
        /// Returns the column layout first, then the detail rows mixed with their subtotal rows,
        /// already in display order.
        /// </summary>
        public DataSet GetReport(DbReport db, CloudParamEntity param, DbObject data)
        {
            // Every later step goes through this one builder, and it is queried only after the
            // merchant restriction and the SQL text have been added to it.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The restriction is taken from param and added before any SQL text is appended, so it
            // is in place when the batch below is queried.
            sql.AddPowerMerchant(param);

            // Only order_id and merchant_id are read from param.Data, both as 64-bit integers.
            // merchant_id selects the helpid to match. If that merchant's helpid is null or empty,
            // #tempjms stays empty, no detail or subtotal rows appear, and the data table holds
            // only the grand total row, whose nums is NULL because SUM over no rows returns NULL.
            DbObject obj = JsonHelper.JsonToDbObject(param.Data);

            // In the return half, the set and get columns are swapped: the get side shows the
            // sending store and the matched organization. As a result, each subtotal groups by the
            // organization from #tempjms in both halves. Returns are negated, so an item shipped
            // 10 and returned 3 at one store subtotals to 7. The keys aid, bid and cid only order
            // the rows and are dropped from the output. For an organization with stores S1 and S2,
            // the order is S1 details (cid 1), S1 subtotal (cid 2), S2 details, S2 subtotal, then
            // the organization subtotal (bid 3), and the grand total (aid 9) comes last.
            sql.Append(@"

if object_id('tempdb..#tempjms')<>0 drop table #tempjms;
if object_id('tempdb..#tempsku')<>0 drop table #tempsku;
if object_id('tempdb..#templist')<>0 drop table #templist;
if object_id('tempdb..#tempcolumn') <>0  drop table  #tempcolumn;

--字段列
create table #tempcolumn  
(
  [id] int identity (1, 1) not null ,
  columnname varchar(50),        
  caption varchar(50),                
  width int default 80,              
  groupname varchar(100),
  summarytype int default(6)
);

insert into #tempcolumn(columnname,caption,width) values('d_type','业务类型',70);
insert into #tempcolumn(columnname,caption,width) values('setmerchantid','发货机构编号',100);
insert into #tempcolumn(columnname,caption,width) values('setmerchantname','发货机构名称',100);

insert into #tempcolumn(columnname,caption,width) values('setdepotid','发货店铺编号',100);
insert into #tempcolumn(columnname,caption,width) values('sethelpid','发货店铺助记码',100);
insert into #tempcolumn(columnname,caption,width) values('setdepotname','发货店铺名称',150);

insert into #tempcolumn(columnname,caption,width) values('getmerchantid','收货机构编号',100);
insert into #tempcolumn(columnname,caption,width) values('getmerchantname','收货机构名称',100);

insert into #tempcolumn(columnname,caption,width) values('getdepotid','收货店铺编号',100);
insert into #tempcolumn(columnname,caption,width) values('gethelpid','收货店铺助记码',100);
insert into #tempcolumn(columnname,caption,width) values('getdepotname','收货店铺名称',150);
insert into #tempcolumn(columnname,caption,width) values('code','单号',160);

insert into #tempcolumn(columnname,caption,width) values('selltype','单据类型',100);
insert into #tempcolumn(columnname,caption,width) values('clothingid','款号',150);
insert into #tempcolumn(columnname,caption,width) values('styleid','款式编码',100);
insert into #tempcolumn(columnname,caption,width) values('styname','款式名称',100);
insert into #tempcolumn(columnname,caption,width) values('colorid','颜色编码',80);

insert into #tempcolumn(columnname,caption,width) values('colorname','颜色名称',100);
insert into #tempcolumn(columnname,caption,width) values('sizeid','尺码编码',80);
insert into #tempcolumn(columnname,caption,width) values('sizename','尺码名称',100);
insert into #tempcolumn(columnname,caption,width) values('nums','数量',80);
insert into #tempcolumn(columnname,caption,width) values('st_year','款式年份',80);

--sku列表
select distinct [clothing_id] into #tempsku from [dbo].[u_outindentchksub] a where a.[code] = @order_id;

--助记码与当前单据相同的机构列表
select id,[merchantid],[s_name],[helpid] into #tempjms from [dbo].[b_merchant] a 
where isnull(a.[helpid],'') in(
	select [helpid] from [dbo].[b_merchant] a where a.id=@merchant_id and isnull(helpid,'') !=''
);

--select * from #tempjms;

select * into #templist from
(
--正常发货
select
    --1 as zf_type,
    '发货' as d_type,
    
    bm.[merchantid] as setmerchantid,
    bm.[s_name] as setmerchantname,
    fhd.[depotid] as setdepotid,
    isnull(fhd.[helpid],'') as sethelpid,
    fhd.[s_name] as setdepotname,
    --a.[depot_id],
    
    jms.[merchantid] as getmerchantid,
    jms.[s_name] as getmerchantname,
    shd.[depotid] as getdepotid,
    isnull(shd.[helpid],'') as gethelpid,
    shd.[s_name] as getdepotname,

    a.[code],
    isnull(a.[selltype],'') as selltype,
    d.[clothingid],
    s.[styleid],
    s.[s_name] as styname,
    
    d.[colorid],
    bc.[colorname],
    d.[sizeid],
    bs.[sizename],
    c.nums,
    
    s.[st_year]
from
    [dbo].[u_sell] (nolock) a 
    --inner join [dbo].[u_sellstyle](nolock) b on a.[id] = b.[code]
    inner join [dbo].[u_sellsub] (nolock) c on a.[id] = c.[code]
    inner join [dbo].b_clothing(nolock) d on c.clothing_id = d.id
    left join [dbo].[b_style] (nolock) s on d.[style_id]=s.[id]
    left join [dbo].[b_color] bc on d.[color_id]=bc.[id]
    left join [dbo].[b_size] bs on d.[size_id]=bs.[id]
    inner join [dbo].[b_depot] fhd on a.setdepot_id=fhd.[id]
    inner join [dbo].[b_depot] shd on a.[depot_id]=shd.[id]
    left join [dbo].[b_merchant] bm on a.[setmerchant_id]=bm.id
    --inner join #dpt dpt on a.[depot_id] = dpt.id
    --inner join #sty st on d.[style_id]=st.[id]
    inner join #tempsku sk on c.[clothing_id]=sk.[clothing_id]
    inner join #tempjms jms on a.[merchant_id]=jms.[id] 
where
    1 = 1 
    and a.[sure] =1
    and fhd.[d_type] in (0,1)
--order by
--   jms.[merchantid],shd.[depotid],d.[clothingid];

union all   
   
--门店退货
select
    --2 as zf_type,
    '退货' as d_type,
    
    bm.[merchantid] as setmerchantid, 
    bm.[s_name] as setmerchantname, 
    shd.[depotid] as setdepotid,
    isnull(shd.[helpid],'') as sethelpid,
    shd.[s_name] as setdepotname,
    
    jms.[merchantid] as getmerchantid,
    jms.[s_name] as getmerchantname,
    fhd.[depotid] as getdepotid,
    isnull(fhd.[helpid],'') as gethelpid,
    fhd.[s_name] as getdepotname,
    --a.[depot_id],
    
    a.[code],
    isnull(a.[selltype],'') as selltype,
    d.[clothingid],
    s.[styleid],
    s.[s_name] as styname,
    
    d.[colorid],
    bc.[colorname],
    d.[sizeid],
    bs.[sizename],
    -1 * c.nums as nums,
    
    s.[st_year]
from
    [dbo].[u_outindent] (nolock) a 
    --inner join [dbo].[u_outindentstyle](nolock) b on a.[id] = b.[code]
    inner join [dbo].[u_outindentsub] (nolock) c on a.[id] = c.[code]
    inner join [dbo].b_clothing(nolock) d on c.clothing_id = d.id
    left join [dbo].[b_style] (nolock) s on d.[style_id]=s.[id]
    left join [dbo].[b_color] bc on d.[color_id]=bc.[id]
    left join [dbo].[b_size] bs on d.[size_id]=bs.[id]
    inner join [dbo].[b_depot] fhd on a.setdepot_id=fhd.[id]
    inner join [dbo].[b_depot] shd on a.[depot_id]=shd.[id]
    left join [dbo].[b_merchant] bm on a.[merchant_id]=bm.id
    --inner join #dpt dpt on a.setdepot_id = dpt.id
    --inner join #sty st on d.[style_id]=st.[id]
    inner join #tempsku sk on c.[clothing_id]=sk.[clothing_id]
    inner join #tempjms jms on a.[setmerchant_id]=jms.[id] 
where
    1 = 1 
    and a.[sure] = 1
	and shd.[d_type] in (0,1)
--order by
--    fhd.[depotid];
) a;


--字段列
select
    id ,
    columnname ,
    caption,
    width ,
    groupname ,
    summarytype
from
    #tempcolumn
order by
    id;

--数据展现
select
    d_type ,
    setmerchantid ,
    setmerchantname ,
    setdepotid ,
    sethelpid ,
    setdepotname ,
    getmerchantid ,
    getmerchantname ,
    getdepotid ,
    gethelpid ,
    getdepotname ,
    code ,
    selltype ,
    clothingid ,
    styleid ,
    styname ,
    colorid ,
    colorname ,
    sizeid ,
    sizename ,
    nums ,
    st_year
from
(
	select
		1 as aid,
		1 as bid,
		1 as cid,
		d_type ,
		setmerchantid ,
		setmerchantname ,
		setdepotid ,
		sethelpid ,
		setdepotname ,
		getmerchantid ,
		getmerchantname ,
		getdepotid ,
		gethelpid ,
		getdepotname ,
		code ,
		selltype ,
		clothingid ,
		styleid ,
		styname ,
		colorid ,
		colorname ,
		sizeid ,
		sizename ,
		nums ,
		st_year
	from
		#templist a
	    
	union all

	--店铺小计
	select
		1 as aid,
		1 as bid,
		2 as cid,
		null as d_type ,
		null as setmerchantid ,
		null as setmerchantname ,
		null as setdepotid ,
		null as sethelpid ,
		null as setdepotname ,
		getmerchantid ,
		null as getmerchantname ,
		getdepotid ,
		null as gethelpid ,
		max(a.[getdepotname])+'----小计' as getdepotname,
		null as code ,
		null as selltype ,
		null as clothingid ,
		null as styleid ,
		null as styname ,
		null as colorid ,
		null as colorname ,
		null as sizeid ,
		null as sizename ,
		sum(nums) as nums ,
		null as st_year
	from
		#templist a
	group by
		a.[getmerchantid],
		a.[getdepotid]

	union all

	--机构小计
	select
		1 as aid,
		3 as bid,
		3 as cid,

		null as d_type ,
		null as setmerchantid ,
		null as setmerchantname ,
		null as setdepotid ,
		null as sethelpid ,
		null as setdepotname ,
		getmerchantid ,
		max(a.getmerchantname)+'----小计' as getmerchantname,
		null as getdepotid ,
		null as gethelpid ,
		null as getdepotname,
		null as code ,
		null as selltype ,
		null as clothingid ,
		null as styleid ,
		null as styname ,
		null as colorid ,
		null as colorname ,
		null as sizeid ,
		null as sizename ,
		sum(nums) as nums ,
		null as st_year
	from
		#templist a
	group by
		a.[getmerchantid]

	union all

	--总计
	select
		9 as aid,
		9 as bid,
		9 as cid,

		null as d_type ,
		'总     计' as setmerchantid ,
		null as setmerchantname ,
		null as setdepotid ,
		null as sethelpid ,
		null as setdepotname ,
		null as getmerchantid ,
		null as getmerchantname ,
		null as getdepotid ,
		null as gethelpid ,
		null as getdepotname,
		null as code ,
		null as selltype ,
		null as clothingid ,
		null as styleid ,
		null as styname ,
		null as colorid ,
		null as colorname ,
		null as sizeid ,
		null as sizename ,
		sum(nums) as nums ,
		null as st_year
	from
		#templist a
) a
order by aid,[getmerchantid],bid,[getdepotid],cid

");

            // The SQL reads @order_id and @merchant_id. A changed key name here must also change
            // in the SQL text.
            return sql.QueryDataSet(new
            {
                order_id = obj.GetInt64("order_id"),
                merchant_id = obj.GetInt64("merchant_id"),
            });
        }
    }
}
