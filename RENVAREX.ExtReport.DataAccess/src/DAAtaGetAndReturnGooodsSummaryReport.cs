/*
 * Builds a per-depot summary of goods received, goods sent back and net intake over a
 * confirmed-date range, and returns it as a DataSet. GetReport registers the merchant and style
 * permission filters on a SqlBuilderEntity and reads the date range and zbtype from the JSON in
 * param.Data. It then appends one T-SQL batch whose text changes with zbtype. The batch collects
 * signed movement rows into #tempList and rolls them up per depot and movement type into #tempSum.
 * It then emits a column-layout result set, followed by depot, merchant-subtotal, area-subtotal
 * and grand-total rows, and QueryDataSet binds the dates and runs it.
 */
using Cloud.Public;
using System.Data;
using Cloud.Public.Entity;

using System.Linq;
using System.Text;
namespace RENVAREX.ExtReport.DataAccess
{
	/// <summary>
	/// The class holds no fields, so each GetReport call works only from its arguments and the
	/// database behind the DbReport it is given.
	/// </summary>
	public class DAAtaGetAndReturnGooodsSummaryReport
	{
		/// <summary>
		/// Returns two result sets in this order. The first is the column layout: one row per
		/// column inserted into #tempColumn, ordered by its identity id. The second is the grid,
		/// whose column names must match those ColumnName values for the layout to line up. Grid
		/// rows sort by AID, showorder, BID, merchantid, CID. Depot rows are (1,1,1). A merchant
		/// subtotal (1,1,2) follows its own depots because it shares their merchantid and has the
		/// higher CID. An area subtotal (1,3,3) follows every merchant with the same showorder. The
		/// grand total (9,9,9, showorder 99999) comes last.
		/// </summary>
		public DataSet GetReport(DbReport db, CloudParamEntity param, DbObject data)
		{
			// The builder accumulates the permission filters and the script text. Nothing reaches
			// the database until QueryDataSet, so every filter call and the Append must come
			// before that final call.
			SqlBuilderEntity builder = new SqlBuilderEntity(db);
			// Called before the script is appended. The batch inner-joins #jms on each document's
			// merchant: setmerchant_id for cross-region transfers out and store returns,
			// merchant_id for shipments and transfers in. So only documents whose merchant appears
			// in #jms are counted, and #jms must exist in the session when the batch runs.
			builder.AddPowerMerchant(param);//加盟商权限过滤
			// The batch also inner-joins #sty on each item's style id, so an item line whose style
			// is absent from #sty is dropped from every quantity and amount. If nothing survives
			// the joins, the grouped SELECTs return no rows and the grid holds only the ungrouped
			// grand-total row, whose sums are NULL.
			builder.AddPowerStyle(param);//款式权限过滤

			// param.Data is a JSON string, and the keys read from it are begdate, enddate and
			// zbtype. The dates are passed on as strings and compared as text against a yyyy-mm-dd
			// rendering of sure_date (style 126 cut to ten characters). They must use the same
			// zero-padded form for the inclusive whole-day range to select the right documents.
			DbObject input = JsonHelper.JsonToDbObject(param.Data);
			// zbtype shapes the SQL text itself: a value above zero splices an extra condition
			// into each of the four movement queries. With zbtype = 1, shipments keep only sending
			// depots whose d_type is 0 or 1. Both cross-region transfer queries keep only depot
			// pairs with different parentid values. Store returns keep only receiving depots whose
			// d_type is 0 or 1. With zbtype = 0 or below, none of these conditions is added.
			int zbtype = input.GetInt32("zbtype");
			// Signs drive the later arithmetic. Shipment receipts and cross-region transfers in
			// are stored positive with zf_type 1 against the receiving depot. Transfers out and
			// store returns are stored negated with zf_type 2 against the sending depot. #tempSum
			// adds a zf_type 3 row per depot summing all its rows, which gives the net figure. For
			// example, a depot receiving 100 units and returning 30 gets rows +100 and -30, a net
			// row of 70, and a displayed return of 30 via ABS. Transfers in price settlement and
			// current amounts with get_s_price and get_x_price.
			builder.Append(@"
--DECLARE @begdate VARCHAR(10),@enddate VARCHAR(10),@zbtype INT 
--SELECT @begdate='2019-06-01',@enddate='2019-07-15',@zbtype=1;

--IF OBJECT_ID('tempdb..#sty')<>0 drop table #sty;--当前用户所选款
--IF OBJECT_ID('tempdb.dbo.#jms')<>0 DROP TABLE #jms;--当前用户所选结算方

--select id into #sty from F100_Power..power_sty1087 a where a.[selection]=1 and a.access = 1
--select id into #jms from F100_Power..power_jms1087 a WHERE 1=1
----AND a.[selection]=1 and a.access = 1
----AND A.[name_id] IN (14002,23009,21008,62005)

--SELECT * from F100_Power..power_sty1087  a where a.[selection]=1 and a.access = 1
--SELECT * from F100_Power..power_jms1087 a where a.[selection]=1 and a.access = 1

IF Object_id('Tempdb..#tempColumn') <>0  DROP TABLE  #tempColumn;
IF OBJECT_ID('tempdb..#tempList') <> 0 DROP TABLE #tempList; 
IF OBJECT_ID('tempdb..#tempSum') <> 0 DROP TABLE #tempSum; 
--IF OBJECT_ID('tempdb..#tempMain') <> 0 DROP TABLE #tempMain; 

--字段列
create table #tempColumn  
(
  [id] int IDENTITY (1, 1) NOT NULL ,
  ColumnName varchar(50),        
  Caption varchar(50),                
  Width int default 80,              
  GroupName varchar(100),
  SummaryType INT default(6)
);

/*
SummaryType:
Sum = 0,
Min = 1,
Max = 2,
Count = 3,
Average = 4,
Custom = 5,
None = 6
*/
        
insert into #tempColumn(ColumnName,Caption,Width) values('st_area','区域',70);
insert into #tempColumn(ColumnName,Caption,Width) values('merchantid','加盟商编号',100);
insert into #tempColumn(ColumnName,Caption,Width) values('merchant_name','加盟商名称',150);
insert into #tempColumn(ColumnName,Caption,Width) values('depotid','仓店编号',100);
insert into #tempColumn(ColumnName,Caption,Width) values('dtpname','仓店名称',200);

--insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('数量','数量',100,'数量');
--insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('原价金额','原价金额',100,'原价金额');
--insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('结算金额','净进货',100,'结算金额');
--insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('现价金额','净进货',100,'现价金额');
--insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('成本金额','净进货',100,'成本金额');
--insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('款式成本金额','净进货',100,'款式成本金额');

insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('进货_数量','进货',100,'数量');
insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('退货_数量','退货',100,'数量');
insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('净进货_数量','净进货',100,'数量');

insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('进货_原价金额','进货',100,'原价金额');
insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('退货_原价金额','退货',100,'原价金额');
insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('净进货_原价金额','净进货',100,'原价金额');

insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('进货_结算金额','进货',100,'结算金额');
insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('退货_结算金额','退货',100,'结算金额');
insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('净进货_结算金额','净进货',100,'结算金额');

insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('进货_现价金额','进货',100,'现价金额');
insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('退货_现价金额','退货',100,'现价金额');
insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('净进货_现价金额','净进货',100,'现价金额');

insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('进货_成本金额','进货',100,'成本金额');
insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('退货_成本金额','退货',100,'成本金额');
insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('净进货_成本金额','净进货',100,'成本金额');

insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('进货_款式成本金额','进货',100,'款式成本金额');
insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('退货_款式成本金额','退货',100,'款式成本金额');
insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('净进货_款式成本金额','净进货',100,'款式成本金额');
    
CREATE TABLE #tempList
(
  depot_id VARCHAR(50) ,
  depotid VARCHAR(50) ,
  order_type VARCHAR(50) ,
  zf_type INT , --1 进货，2退货，3净进货
  --selltype VARCHAR(50) ,
  znums INT ,
  jsums NUMERIC(18, 6),
  ssums NUMERIC(18, 6),
  xsums NUMERIC(18, 6),
  csums NUMERIC(18, 6),
  sty_csums NUMERIC(18, 6)
);

/*******************正常发货-统计单据明细 begin ********************/

--总部发货-店铺收货
INSERT INTO #tempList
SELECT
    --a.setdepot_id,
    --fhd.[depotid] AS setdepotid,
    a.[depot_id],
    shd.[depotid],
    '发货收货' AS d_type,
    1 AS zf_type,
    SUM(c.nums) AS znums ,
    SUM(c.j_price * c.nums) AS jsums,
    SUM(c.s_price * c.nums) AS ssums,
    SUM(c.x_price * c.nums) AS xsums,
    SUM(c.j_cost * c.nums) AS csums,
    SUM(s.j_cost * c.nums) AS sty_csums
FROM
    [dbo].[u_sell] (NOLOCK) a 
    --INNER join [dbo].[u_sellstyle](nolock) b on a.[id] = b.[code]
    INNER JOIN [dbo].[u_sellsub] (NOLOCK) c ON a.[id] = c.[code]
    INNER join [dbo].b_clothing(nolock) d on c.clothing_id = d.id
    LEFT JOIN [dbo].[b_style] (nolock) s ON d.[style_id]=S.[id]
    INNER JOIN [dbo].[b_depot] fhd ON a.setdepot_id=fhd.[id]
    INNER JOIN [dbo].[b_depot] shd ON a.[depot_id]=shd.[id]
    --INNER JOIN #dpt dpt ON a.[depot_id] = dpt.id
    INNER JOIN #sty st on d.[style_id]=st.[id]
    INNER JOIN #jms jms on a.[merchant_id]=jms.[id] 
WHERE
    1 = 1 
    AND a.[sure] =1
    and convert(varchar(10),a.[sure_date],126)>=@begdate
    and convert(varchar(10),a.[sure_date],126)<=@enddate
" + (zbtype > 0 ? " and fhd.[d_type] IN (0,1) " : "") + @"
GROUP BY
    --a.setdepot_id,
    --fhd.[depotid] ,
    a.[depot_id],
    shd.[depotid]
ORDER BY
   shd.[depotid];

--RETURN;
/*******************正常发货-统计单据明细 end ********************/


/*******************跨区调拨-统计单据明细 begin ********************/

--跨区调拨：跨区调出
INSERT INTO #tempList
SELECT
    --a.setdepot_id,
    --fhd.[depotid] AS setdepotid,
    a.setdepot_id AS depot_id,
    fhd.[depotid],
    '跨区调出' AS d_type,
    2 AS zf_type,
    -1 * SUM(c.nums) AS znums ,
    -1 * SUM(c.j_price * c.nums) AS jsums,
    -1 * SUM(c.s_price * c.nums) AS ssums,
    -1 * SUM(c.x_price * c.nums) AS xsums,
    -1 * SUM(c.j_cost * c.nums) AS csums,
    -1 * SUM(s.j_cost * c.nums) AS sty_csums
FROM
    [dbo].[u_msell] (NOLOCK) a 
    --inner join [dbo].[u_msellstyle](nolock) b on a.[id] = b.[code]
    INNER JOIN [dbo].[u_msellsub] (NOLOCK) c ON a.[id] = c.[code]
    INNER join [dbo].b_clothing(nolock) d on c.clothing_id = d.id
    LEFT JOIN [dbo].[b_style] (nolock) s ON d.[style_id]=S.[id]
    INNER JOIN [dbo].[b_depot] fhd ON a.setdepot_id=fhd.[id]
    INNER JOIN [dbo].[b_depot] shd ON a.[depot_id]=shd.[id]
    --INNER JOIN #dpt dpt ON a.setdepot_id = dpt.id
    INNER JOIN #sty st on d.[style_id]=st.[id]
    INNER JOIN #jms jms on a.[setmerchant_id]=jms.[id] 
WHERE
    1 = 1 
    AND a.[sure] = 1
    --AND a.[code] IN ('TDXJ03-2017-06-17-0001','TDXJ03-2016-08-31-0009')
    and convert(varchar(10),a.[sure_date],126)>=@begdate
    and convert(varchar(10),a.[sure_date],126)<=@enddate
" + (zbtype > 0 ? " AND fhd.[parentid]<>shd.[parentid] " : "") + @"
GROUP BY
    --a.setdepot_id,
    --fhd.[depotid] ,
    a.setdepot_id ,
    fhd.[depotid]
ORDER BY
    fhd.[depotid]

--跨区调拨：跨区调入
INSERT INTO #tempList
SELECT
    --a.setdepot_id,
    --fhd.[depotid] AS setdepotid,
    a.[depot_id],
    shd.[depotid],
    '跨区调入' AS d_type,
	1 AS zf_type,
    SUM(c.nums) AS znums ,
    --SUM(c.get_s_price * c.nums) AS zssums
    SUM(c.j_price * c.nums) AS jsums,
    SUM(c.get_s_price * c.nums) AS ssums,
    SUM(c.get_x_price * c.nums) AS xsums,
    SUM(c.j_cost * c.nums) AS csums,
    SUM(s.j_cost * c.nums) AS sty_csums
FROM
    [dbo].[u_msell] (NOLOCK) a 
    --inner join [dbo].[u_msellstyle](nolock) b on a.[id] = b.[code]
    INNER JOIN [dbo].[u_msellsub] (NOLOCK) c ON a.[id] = c.[code]
    INNER join [dbo].b_clothing(nolock) d on c.clothing_id = d.id
    LEFT JOIN [dbo].[b_style] (nolock) s ON d.[style_id]=S.[id]
    INNER JOIN [dbo].[b_depot] fhd ON a.setdepot_id=fhd.[id]
    INNER JOIN [dbo].[b_depot] shd ON a.[depot_id]=shd.[id]
    --INNER JOIN #dpt dpt ON a.depot_id = dpt.id
    inner join #sty st on d.[style_id]=st.[id]
    INNER JOIN #jms jms on a.[merchant_id]=jms.[id] 
WHERE
    1 = 1 
    AND a.[sure] = 1
    and convert(varchar(10),a.[sure_date],126)>=@begdate
    and convert(varchar(10),a.[sure_date],126)<=@enddate
" + (zbtype > 0 ? " AND fhd.[parentid]<>shd.[parentid] " : "") + @"
GROUP BY
    --a.setdepot_id,
    --fhd.[depotid] ,
    a.[depot_id],
    shd.[depotid]
ORDER BY
     shd.[depotid];
    
/*******************跨区调拨-统计单据明细 end ********************/

    
/*******************退货发货-统计单据明细 begin ********************/

--门店退货
INSERT INTO #tempList
SELECT
    --a.setdepot_id,
    --fhd.[depotid] AS setdepotid,
    a.setdepot_id AS depot_id,
    fhd.[depotid],
    '门店退货' AS d_type,
    2 AS zf_type,
    -1 * SUM(c.nums) AS znums ,
    -1 * SUM(c.j_price * c.nums) AS jsums,
    -1 * SUM(c.s_price * c.nums) AS ssums,
    -1 * SUM(c.x_price * c.nums) AS xsums,
    -1 * SUM(c.j_cost * c.nums) AS csums,
    -1 * SUM(s.j_cost * c.nums) AS sty_csums
FROM
    [dbo].[u_Outindent] (NOLOCK) a 
    --inner join [dbo].[u_Outindentstyle](nolock) b on a.[id] = b.[code]
    INNER JOIN [dbo].[u_Outindentsub] (NOLOCK) c ON a.[id] = c.[code]
    INNER join [dbo].b_clothing(nolock) d on c.clothing_id = d.id
    LEFT JOIN [dbo].[b_style] (nolock) s ON d.[style_id]=S.[id]
    INNER JOIN [dbo].[b_depot] fhd ON a.setdepot_id=fhd.[id]
    INNER JOIN [dbo].[b_depot] shd ON a.[depot_id]=shd.[id]
    --INNER JOIN #dpt dpt ON a.setdepot_id = dpt.id
    INNER join #sty st on d.[style_id]=st.[id]
    INNER JOIN #jms jms on a.[setmerchant_id]=jms.[id] 
WHERE
    1 = 1 
    AND a.[sure] = 1
    --AND a.[code] IN ('TDXJ05-2018-07-31-0007','TDXJ05-2018-07-31-0027')
    and convert(varchar(10),a.[sure_date],126)>=@begdate
    and convert(varchar(10),a.[sure_date],126)<=@enddate
" + (zbtype > 0 ? " AND shd.[d_type] IN (0,1) " : "") + @"
GROUP BY
    a.setdepot_id,
    fhd.[depotid]
ORDER BY
    fhd.[depotid];
    
/*******************退货发货-统计单据明细 end ********************/


/*******************汇总单据明细 begin ********************/
--SELECT * FROM #tempList a
--WHERE [depotid]='1001'
--ORDER BY a.[depotid]
--,a.[d_type]

SELECT * INTO #tempSum FROM 
(
SELECT
	ISNULL(MAX(D.showorder),999) AS showorder,
	(CASE WHEN ISNULL(MAX(C.st_area),'未知区域') !='' THEN ISNULL(MAX(C.st_area),'未知区域') ELSE '未知区域' END) AS st_area,
	MAX(C.merchantid) AS merchantid,
	MAX(C.s_name) AS merchant_name,
    a.depot_id ,
    a.depotid ,
    MAX(B.[s_name]) AS dtpname,
    a.zf_type ,
    SUM(a.znums) AS znums ,
    SUM(a.jsums) AS jsums,
    SUM(a.ssums) AS ssums,
    SUM(a.xsums) AS xsums,
    SUM(a.csums) AS csums,
    SUM(a.sty_csums) AS sty_csums
FROM
    #tempList A
    left join [b_depot] B on A.depot_id=B.id
    left JOIN [dbo].[b_merchant] C ON B.[merchant_id]=C.ID
	left join [dbo].[b_looksub] d on c.st_area=d.[name] and d.[code]='2006'
    --WHERE [depotid] = '1001';
GROUP BY
    a.depot_id ,
    a.depotid ,
    a.zf_type
    
UNION ALL

SELECT
	ISNULL(MAX(D.showorder),999) AS showorder,
	(CASE WHEN ISNULL(MAX(C.st_area),'未知区域') !='' THEN ISNULL(MAX(C.st_area),'未知区域') ELSE '未知区域' END) AS st_area,
	MAX(C.merchantid) AS merchantid,
	MAX(C.s_name) AS merchant_name,
    a.depot_id ,
    a.depotid ,
    MAX(B.[s_name]) AS dtpname,
    3 AS zf_type ,
    SUM(a.znums) AS znums ,
    SUM(a.jsums) AS jsums,
    SUM(a.ssums) AS ssums,
    SUM(a.xsums) AS xsums,
    SUM(a.csums) AS csums,
    SUM(a.sty_csums) AS sty_csums
FROM
    #tempList A
    left join [b_depot] B on A.depot_id=B.id
    left JOIN [dbo].[b_merchant] C ON B.[merchant_id]=C.ID
	left join [dbo].[b_looksub] d on c.st_area=d.[name] and d.[code]='2006'
    --WHERE [depotid] = '1001';
GROUP BY
    a.depot_id ,
    a.depotid   
) A
    
--SELECT * FROM #tempMain a
----WHERE [depotid]='99010001'
--ORDER BY a.[depotid],[a].[zf_type];

/*******************汇总单据明细 end ********************/

/*******************显示查询结果 begin ********************/

--字段列
SELECT
    id ,
    ColumnName ,
    Caption,
    Width ,
    GroupName ,
    SummaryType
FROM
    #tempColumn
ORDER BY
    id;

--查询数据
SELECT
    st_area ,
    merchantid ,
    merchant_name ,
    depotid ,
    dtpname ,
    进货_数量 ,
    ABS(退货_数量) AS 退货_数量 ,
    净进货_数量 ,
    
    进货_原价金额 ,
    ABS(退货_原价金额) AS 退货_原价金额 ,
    净进货_原价金额 ,
    
    进货_结算金额 ,
    ABS(退货_结算金额) AS 退货_结算金额 ,
    净进货_结算金额 ,
    
    进货_现价金额 ,
    ABS(退货_现价金额) AS 退货_现价金额 ,
    净进货_现价金额 ,
    
    进货_成本金额 ,
    ABS(退货_成本金额) AS 退货_成本金额 ,
    净进货_成本金额 ,
    
    进货_款式成本金额 ,
    ABS(退货_款式成本金额) AS 退货_款式成本金额 ,
    净进货_款式成本金额
FROM 
(
SELECT
	1 AS AID,
	1 AS BID,
	1 AS CID,
	A.showorder,
	A.st_area,
	A.merchantid,
	A.merchant_name,
	--A.depot_id,
	A.depotid, 
    max(dtpname) as dtpname,
	SUM(case zf_type when 1 then znums else 0 end) AS 进货_数量,
	SUM(case zf_type when 2 then znums else 0 end) AS 退货_数量,
	SUM(case zf_type when 3 then znums else 0 end) AS 净进货_数量,
	
	SUM(case zf_type when 1 then jsums else 0 end) AS 进货_原价金额,
	SUM(case zf_type when 2 then jsums else 0 end) AS 退货_原价金额,
	SUM(case zf_type when 3 then jsums else 0 end) AS 净进货_原价金额,
	
	SUM(case zf_type when 1 then ssums else 0 end) AS 进货_结算金额,
	SUM(case zf_type when 2 then ssums else 0 end) AS 退货_结算金额,
	SUM(case zf_type when 3 then ssums else 0 end) AS 净进货_结算金额,	 
	
	SUM(case zf_type when 1 then xsums else 0 end) AS 进货_现价金额,
	SUM(case zf_type when 2 then xsums else 0 end) AS 退货_现价金额,
	SUM(case zf_type when 3 then xsums else 0 end) AS 净进货_现价金额,	
	
	SUM(case zf_type when 1 then csums else 0 end) AS 进货_成本金额,
	SUM(case zf_type when 2 then csums else 0 end) AS 退货_成本金额,
	SUM(case zf_type when 3 then csums else 0 end) AS 净进货_成本金额,	

	SUM(case zf_type when 1 then sty_csums else 0 end) AS 进货_款式成本金额,
	SUM(case zf_type when 2 then sty_csums else 0 end) AS 退货_款式成本金额,
	SUM(case zf_type when 3 then sty_csums else 0 end) AS 净进货_款式成本金额
--INTO #tempMain
from #tempSum A
WHERE 1=1
--AND [depotid]='99010001'
group BY
	A.showorder,
	A.st_area,
	A.merchantid,
	A.merchant_name,
	--A.depot_id ,
	A.depotid 

UNION ALL

SELECT
	1 AS AID,
	1 AS BID,
	2 AS CID,
	A.showorder,
	A.st_area,
	A.merchantid,
	A.merchant_name,
	--A.depot_id,
	NULL AS depotid, 
    A.merchant_name+'----小计' AS dtpname,
	SUM(case zf_type when 1 then znums else 0 end) AS 进货_数量,
	SUM(case zf_type when 2 then znums else 0 end) AS 退货_数量,
	SUM(case zf_type when 3 then znums else 0 end) AS 净进货_数量,
	
	SUM(case zf_type when 1 then jsums else 0 end) AS 进货_原价金额,
	SUM(case zf_type when 2 then jsums else 0 end) AS 退货_原价金额,
	SUM(case zf_type when 3 then jsums else 0 end) AS 净进货_原价金额,
	
	SUM(case zf_type when 1 then ssums else 0 end) AS 进货_结算金额,
	SUM(case zf_type when 2 then ssums else 0 end) AS 退货_结算金额,
	SUM(case zf_type when 3 then ssums else 0 end) AS 净进货_结算金额,	 
	
	SUM(case zf_type when 1 then xsums else 0 end) AS 进货_现价金额,
	SUM(case zf_type when 2 then xsums else 0 end) AS 退货_现价金额,
	SUM(case zf_type when 3 then xsums else 0 end) AS 净进货_现价金额,	
	
	SUM(case zf_type when 1 then csums else 0 end) AS 进货_成本金额,
	SUM(case zf_type when 2 then csums else 0 end) AS 退货_成本金额,
	SUM(case zf_type when 3 then csums else 0 end) AS 净进货_成本金额,	

	SUM(case zf_type when 1 then sty_csums else 0 end) AS 进货_款式成本金额,
	SUM(case zf_type when 2 then sty_csums else 0 end) AS 退货_款式成本金额,
	SUM(case zf_type when 3 then sty_csums else 0 end) AS 净进货_款式成本金额
--INTO #tempMain
from #tempSum A
WHERE 1=1
--AND [depotid]='99010001'
group BY
	A.showorder,
	A.st_area,
	A.merchantid,
	A.merchant_name
	--A.depot_id ,
	--A.depotid 

UNION ALL

SELECT
	1 AS AID,
	3 AS BID,
	3 AS CID,
	A.showorder,
	A.st_area,
	NULL AS merchantid,
	A.st_area+'---小计' AS merchant_name,
	--A.depot_id,
	NULL AS depotid, 
    NULL AS dtpname,
	SUM(case zf_type when 1 then znums else 0 end) AS 进货_数量,
	SUM(case zf_type when 2 then znums else 0 end) AS 退货_数量,
	SUM(case zf_type when 3 then znums else 0 end) AS 净进货_数量,
	
	SUM(case zf_type when 1 then jsums else 0 end) AS 进货_原价金额,
	SUM(case zf_type when 2 then jsums else 0 end) AS 退货_原价金额,
	SUM(case zf_type when 3 then jsums else 0 end) AS 净进货_原价金额,
	
	SUM(case zf_type when 1 then ssums else 0 end) AS 进货_结算金额,
	SUM(case zf_type when 2 then ssums else 0 end) AS 退货_结算金额,
	SUM(case zf_type when 3 then ssums else 0 end) AS 净进货_结算金额,	 
	
	SUM(case zf_type when 1 then xsums else 0 end) AS 进货_现价金额,
	SUM(case zf_type when 2 then xsums else 0 end) AS 退货_现价金额,
	SUM(case zf_type when 3 then xsums else 0 end) AS 净进货_现价金额,	
	
	SUM(case zf_type when 1 then csums else 0 end) AS 进货_成本金额,
	SUM(case zf_type when 2 then csums else 0 end) AS 退货_成本金额,
	SUM(case zf_type when 3 then csums else 0 end) AS 净进货_成本金额,	

	SUM(case zf_type when 1 then sty_csums else 0 end) AS 进货_款式成本金额,
	SUM(case zf_type when 2 then sty_csums else 0 end) AS 退货_款式成本金额,
	SUM(case zf_type when 3 then sty_csums else 0 end) AS 净进货_款式成本金额
--INTO #tempMain
from #tempSum A
WHERE 1=1
--AND [depotid]='99010001'
group BY
	A.showorder,
	A.st_area
	--A.merchantid,
	--A.merchant_name
	--A.depot_id ,
	--A.depotid 

UNION ALL

SELECT
	9 AS AID,
	9 AS BID,
	9 AS CID,
	99999 AS showorder,	
	'总     计' AS st_area,
	NULL AS merchantid,
	NULL AS merchant_name,
	--A.depot_id,
	NULL AS depotid, 
    NULL AS dtpname,
	SUM(case zf_type when 1 then znums else 0 end) AS 进货_数量,
	SUM(case zf_type when 2 then znums else 0 end) AS 退货_数量,
	SUM(case zf_type when 3 then znums else 0 end) AS 净进货_数量,
	
	SUM(case zf_type when 1 then jsums else 0 end) AS 进货_原价金额,
	SUM(case zf_type when 2 then jsums else 0 end) AS 退货_原价金额,
	SUM(case zf_type when 3 then jsums else 0 end) AS 净进货_原价金额,
	
	SUM(case zf_type when 1 then ssums else 0 end) AS 进货_结算金额,
	SUM(case zf_type when 2 then ssums else 0 end) AS 退货_结算金额,
	SUM(case zf_type when 3 then ssums else 0 end) AS 净进货_结算金额,	 
	
	SUM(case zf_type when 1 then xsums else 0 end) AS 进货_现价金额,
	SUM(case zf_type when 2 then xsums else 0 end) AS 退货_现价金额,
	SUM(case zf_type when 3 then xsums else 0 end) AS 净进货_现价金额,	
	
	SUM(case zf_type when 1 then csums else 0 end) AS 进货_成本金额,
	SUM(case zf_type when 2 then csums else 0 end) AS 退货_成本金额,
	SUM(case zf_type when 3 then csums else 0 end) AS 净进货_成本金额,	

	SUM(case zf_type when 1 then sty_csums else 0 end) AS 进货_款式成本金额,
	SUM(case zf_type when 2 then sty_csums else 0 end) AS 退货_款式成本金额,
	SUM(case zf_type when 3 then sty_csums else 0 end) AS 净进货_款式成本金额
--INTO #tempMain
from #tempSum A
WHERE 1=1
--AND [depotid]='99010001'
--group BY
--	A.st_area,
	--A.merchantid,
	--A.merchant_name
	--A.depot_id ,
	--A.depotid 
) a
ORDER BY AID,[showorder],BID,[merchantid],CID

--SELECT 
--	CASE when grouping(st_area)=1 then '合   计' else cast(st_area as varchar) end AS st_area,
	
--    case when grouping(merchantid)=1 and grouping(st_area)=0 then '区域小计' else cast(merchantid as varchar) end AS merchantid,
--    case when grouping(merchantid)=1 and grouping(st_area)=0 then '' else cast(MAX(merchant_name) as varchar) end AS merchant_name,
    
--    (case when grouping(depotid)=1 and grouping(merchantid)=0 then '结算方小计' else cast(depotid as varchar) end) AS depotid,
--    (case when grouping(depotid)=1 and grouping(merchantid)=0 then '' else cast(MAX(dtpname) as varchar) END) AS dtpname,
--	SUM(进货_数量),
--	SUM(退货_数量),
--	SUM(净进货_数量) 
--FROM #tempMain
--group by st_area,merchantid,depotid
--WITH rollup 
--having grouping(st_area)=1 or grouping(merchantid)=0

/*******************显示查询结果 end ********************/

");
			// Binds begdate, enddate and zbtype as named parameters from the anonymous object,
			// with the dates taken as the raw JSON strings. The batch drops and recreates
			// #tempColumn, #tempList and #tempSum at its start, so a rerun on the same session
			// starts empty. A depot whose merchant area has no lookup row under code 2006 sorts
			// with showorder 999. A NULL or empty area is labelled with the fixed unknown-area
			// text. Style cost comes through a left join, and SUM skips NULLs, so items without a
			// style row add nothing to the style-cost columns.
			return builder.QueryDataSet(new { begdate = input.GetString("begdate"), enddate = input.GetString("enddate"), zbtype = input.GetInt32("zbtype") });
		}
	}
}
