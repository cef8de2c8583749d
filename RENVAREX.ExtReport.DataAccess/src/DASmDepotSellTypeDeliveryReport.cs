/*
 * Builds one SQL Server batch that reports, per warehouse or store, the net quantity and
 * settlement amount moved in a date range, split by sales type. The SqlBuilderEntity first takes
 * the user's style and depot selections, then the script text. The script gathers four kinds of
 * confirmed documents into #tempList and nets them per depot and sales type in #tempMain. From
 * those sales types it builds the ordered header list in #tempColumn, which is returned first. It
 * then assembles and executes a dynamic pivot with one quantity and one amount pair per type.
 * QueryDataSet runs the whole batch with only the two dates bound.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// Report of quantities and settlement amounts shipped per warehouse or store in a date range,
    /// with one quantity column and one amount column for each sales type.
    /// </summary>
    public class DASmDepotSellTypeDeliveryReport
    {
        /// <summary>
        /// Returns two result sets: the column list for the grid header, then the pivoted rows.
        /// begdate and enddate are read from param.Data and bound as parameters.
        /// </summary>
        public System.Data.DataSet GetReport(DbReport db, CloudParamEntity param, DbObject data)
        {
            // The script joins #sty and #dpt without creating them, so the power calls below must
            // be added before the script text.
            SqlBuilderEntity select = new SqlBuilderEntity(db);
            // The script inner-joins #sty on each detail line's style, in all four sources, so
            // only lines whose style is in the user's selection count. An empty selection leaves
            // #tempList empty. The chain then stays empty through #tempMain and
            // #tempSellShowOrder. The header result holds just the five fixed columns, and the
            // pivot returns no rows.
            select.AddPowerStyle(param);
            // The script joins #dpt on a different side for each source. It uses the receiving
            // depot for shipments and cross-region transfers in, and the sending depot for
            // cross-region transfers out and store returns. Each depot's row therefore only shows
            // movements where that depot is selected on the side being credited or debited. For
            // example, take a transfer of 5 units from depot A to depot B with only B selected. B
            // shows +5, and A's −5 never enters #tempList.
            select.AddPowerDepot(param);

            // The dates are compared as text against CONVERT(varchar(10), sure_date, 126). They
            // must therefore be 'yyyy-mm-dd', for example '2019-07-01', and both ends are
            // inclusive.
            var param_data = JsonHelper.JsonToDbObject(param.Data);
            // The value is compared as text, so ordering is character by character. A start date
            // written as '2019-7-1' compares greater than every '2019-07-dd' date, because '7'
            // sorts after '0'. The whole of July is then skipped. The script reads this value as
            // @begdate, and the same value bounds all four sources.
            var begdate = param_data.GetString("begdate");
            // The script reads this value as @enddate. sure_date is cut to ten characters before
            // the comparison, so every time on the end day is included. If enddate is earlier than
            // begdate, no document in any source passes both tests. The result is only the fixed
            // header columns and an empty pivot.
            var enddate = param_data.GetString("enddate");

            // Four sources fill #tempList, each tagged by d_type. Normal shipments (1) are added
            // at the receiving depot. Cross-region transfers out (2) are subtracted at the sending
            // depot. Cross-region transfers in (3) are added at the receiving depot and priced at
            // get_s_price. Store returns (4) are subtracted at the sending depot. A blank or null
            // selltype is grouped as '其他'. Sales types are ordered by the lowest showorder found
            // under b_looksub codes 3000, 3002 and 3004. A type with no entry there gets 99 and
            // sorts last. The header gets five fixed columns and then one column per type. Each
            // pivoted row then carries 数量_<type> and 金额_<type> for every type, and a type with no
            // rows at that depot shows 0. For example, a depot that ships 10 units as one type and
            // takes back 3 as the same type shows 7 for that type.
            select.Append(@"
--DECLARE @begdate VARCHAR(10),@enddate VARCHAR(10)
--SELECT @begdate='2019-07-01',@enddate='2019-08-07';

--if object_id('tempdb..#sty')<>0 drop table #sty;--当前用户所选款
--if object_id('tempdb..#setdpt')<>0 drop table #setdpt;--当前用户所选发货地
--if object_id('tempdb..#getdpt')<>0 drop table #getdpt;--当前用户所选收货地
--if object_id('tempdb..#dpt')<>0 drop table #dpt;--当前用户所选仓店

--select id into #sty from F100_Power..power_sty1087 a where a.[selection]=1 and a.access = 1
--select id into #setdpt from F100_Power..power_setdpt1087 a where a.[selection]=1 and a.access = 1
--select id into #getdpt from F100_Power..power_getdpt1087 a where a.[selection]=1 and a.access = 1
--select id into #dpt from F100_Power..power_dpt1087 a where a.[selection]=1 and a.access = 1

if object_id('tempdb..#tempColumn')<>0 drop table #tempColumn;--表头字段列表
if object_id('tempdb..#tempSell')<>0 drop table #tempSell;
if object_id('tempdb..#tempMSellOut')<>0 drop table #tempMSellOut;
if object_id('tempdb..#tempMSellIn')<>0 drop table #tempMSellIn;
if object_id('tempdb..#tempOut')<>0 drop table #tempOut;

IF OBJECT_ID('tempdb..#tempMain') <> 0 DROP TABLE #tempMain; 
IF OBJECT_ID('tempdb..#tempList') <> 0 DROP TABLE #tempList; 

IF OBJECT_ID('tempdb..#tempSellType') <> 0 DROP TABLE #tempSellType; 
IF OBJECT_ID('tempdb..#tempSellShow') <> 0 DROP TABLE #tempSellShow; 
IF OBJECT_ID('tempdb..#tempSellShowOrder') <> 0 DROP TABLE #tempSellShowOrder; 

--字段列
create table #tempColumn  
(
  [id] int IDENTITY (1, 1) NOT NULL ,
  ColumnName varchar(50),        
  Caption varchar(50),                
  Width int default 80,              
  GroupName varchar(100),
  SummaryType INT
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

--insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('rid','序号',70,'序号');
--insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('depotid','收货地编号',100,'收货地编号');
--insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('dptname','收货地名称',150,'收货地名称');
--insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('znums','发货数量',100,'发货数量');
--insert into #tempColumn(ColumnName,Caption,Width,GroupName) values('zssums','结算价金额',100,'结算价金额');

insert into #tempColumn(ColumnName,Caption,Width,SummaryType) values('rid','序号',70,3);
insert into #tempColumn(ColumnName,Caption,Width) values('depotid','收货地编号',100);
insert into #tempColumn(ColumnName,Caption,Width) values('dptname','收货地名称',150);
insert into #tempColumn(ColumnName,Caption,Width,SummaryType) values('znums','发货数量',100,0);
insert into #tempColumn(ColumnName,Caption,Width,SummaryType) values('zssums','结算价金额',100,0);

--主数据
CREATE TABLE #tempList
(
  depot_id VARCHAR(50) ,
  depotid VARCHAR(50) ,
  d_type INT,
  selltype VARCHAR(50) ,
  znums INT ,
  zssums NUMERIC(18, 6)
);

/*******************正常发货-统计单据明细 begin ********************/

--总部发货-店铺收货
INSERT INTO #tempList
SELECT
    --a.setdepot_id,
    --fhd.[depotid] AS setdepotid,
    a.[depot_id],
    shd.[depotid],
    1 AS d_type,
    (CASE WHEN ISNULL(a.[selltype],'')='' THEN '其他' ELSE a.[selltype] END) AS selltype,
	--CONVERT(VARCHAR(10), A.[setsure_date], 126) AS Sure_date,
    SUM(c.nums) AS znums ,
    SUM(c.s_price * c.nums) AS zssums
--INTO #tempSell
FROM
    [dbo].[u_sell] (NOLOCK) a 
    --inner join [dbo].[u_sellstyle](nolock) b on a.[id] = b.[code]
    INNER JOIN [dbo].[u_sellsub] (NOLOCK) c ON a.[id] = c.[code]
    INNER join [dbo].b_clothing(nolock) d on c.clothing_id = d.id
    INNER JOIN [dbo].[b_depot] fhd ON a.setdepot_id=fhd.[id]
    INNER JOIN [dbo].[b_depot] shd ON a.[depot_id]=shd.[id]
    --left join [dbo].[b_clothing] e on c.[clothing_id] = e.[id]
    --left join [dbo].[b_color] f on e.[colorid] = f.[colorid]
    --left join [dbo].[b_size] g on e.[sizeid] = g.[sizeid]
    --inner join #setdpt sd on a.[setdepot_id]=sd.id 
    --INNER JOIN #getdpt gd ON a.[depot_id] = gd.id
    INNER JOIN #dpt dpt ON a.[depot_id] = dpt.id
    inner join #sty st on d.[style_id]=st.[id]
WHERE
    1 = 1 
    AND a.[sure] = 1
    --AND ISNULL(selltype,'')!=''
    --AND a.merchant_id=fhd.[parentid]
    --AND a.[code] IN ('PFxs17-20190711-000002','PFXS52-20190711-000006')
    and convert(varchar(10),a.[sure_date],126)>=@begdate
    and convert(varchar(10),a.[sure_date],126)<=@enddate
GROUP BY
    --a.setdepot_id,
    --fhd.[depotid] ,
    a.[depot_id],
    shd.[depotid],
    (CASE WHEN ISNULL(a.[selltype],'')='' THEN '其他' ELSE a.[selltype] END)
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
    2 AS d_type,
    (CASE WHEN ISNULL(a.[selltype],'')='' THEN '其他' ELSE a.[selltype] END) AS selltype,
	--CONVERT(VARCHAR(10), A.[setsure_date], 126) AS Sure_date,
    -1 * SUM(c.nums) AS znums ,
    -1 * SUM(c.s_price * c.nums) AS zssums
--INTO #tempMSellOut
FROM
    [dbo].[u_msell] (NOLOCK) a 
    --inner join [dbo].[u_msellstyle](nolock) b on a.[id] = b.[code]
    INNER JOIN [dbo].[u_msellsub] (NOLOCK) c ON a.[id] = c.[code]
    INNER join [dbo].b_clothing(nolock) d on c.clothing_id = d.id
    INNER JOIN [dbo].[b_depot] fhd ON a.setdepot_id=fhd.[id]
    INNER JOIN [dbo].[b_depot] shd ON a.[depot_id]=shd.[id]
    --left join [dbo].[b_clothing] e on c.[clothing_id] = e.[id]
    --left join [dbo].[b_color] f on e.[colorid] = f.[colorid]
    --left join [dbo].[b_size] g on e.[sizeid] = g.[sizeid]
    --inner join #setdpt sd on a.[setdepot_id]=sd.id 
    --INNER JOIN #getdpt gd ON a.[depot_id] = gd.id
    INNER JOIN #dpt dpt ON a.setdepot_id = dpt.id
    inner join #sty st on d.[style_id]=st.[id]
WHERE
    1 = 1 
    AND a.[sure] = 1
    --AND A.[get_sure]=1
    --AND ISNULL(selltype,'')!=''
	--AND a.setmerchant_id<>a.merchant_id
    --AND a.[code] IN ('TDXJ03-2017-06-17-0001','TDXJ03-2016-08-31-0009')
    and convert(varchar(10),a.[sure_date],126)>=@begdate
    and convert(varchar(10),a.[sure_date],126)<=@enddate
GROUP BY
    --a.setdepot_id,
    --fhd.[depotid] ,
    a.setdepot_id ,
    fhd.[depotid] ,
    (CASE WHEN ISNULL(a.[selltype],'')='' THEN '其他' ELSE a.[selltype] END)
ORDER BY
    fhd.[depotid]

--跨区调拨：跨区调入
INSERT INTO #tempList
SELECT
    --a.setdepot_id,
    --fhd.[depotid] AS setdepotid,
    a.[depot_id],
    shd.[depotid],
	3 AS d_type,
    (CASE WHEN ISNULL(a.[selltype],'')='' THEN '其他' ELSE a.[selltype] END) AS selltype,
	--CONVERT(VARCHAR(10), A.[setsure_date], 126) AS Sure_date,
    SUM(c.nums) AS znums ,
    SUM(c.get_s_price * c.nums) AS zssums
--INTO #tempMSellIn
FROM
    [dbo].[u_msell] (NOLOCK) a 
    --inner join [dbo].[u_msellstyle](nolock) b on a.[id] = b.[code]
    INNER JOIN [dbo].[u_msellsub] (NOLOCK) c ON a.[id] = c.[code]
    INNER join [dbo].b_clothing(nolock) d on c.clothing_id = d.id
    INNER JOIN [dbo].[b_depot] fhd ON a.setdepot_id=fhd.[id]
    INNER JOIN [dbo].[b_depot] shd ON a.[depot_id]=shd.[id]
    --left join [dbo].[b_clothing] e on c.[clothing_id] = e.[id]
    --left join [dbo].[b_color] f on e.[colorid] = f.[colorid]
    --left join [dbo].[b_size] g on e.[sizeid] = g.[sizeid]
    --inner join #setdpt sd on a.[setdepot_id]=sd.id 
    --INNER JOIN #getdpt gd ON a.[depot_id] = gd.id
    INNER JOIN #dpt dpt ON a.depot_id = dpt.id
    inner join #sty st on d.[style_id]=st.[id]
WHERE
    1 = 1 
    AND a.[sure] = 1
    --AND A.[get_sure]=1
    --AND ISNULL(selltype,'')!=''
	--AND a.setmerchant_id<>a.merchant_id
    --AND a.[code] IN ('TDXJ03-2017-06-17-0001','TDXJ03-2016-08-31-0009')
    and convert(varchar(10),a.[sure_date],126)>=@begdate
    and convert(varchar(10),a.[sure_date],126)<=@enddate
GROUP BY
    --a.setdepot_id,
    --fhd.[depotid] ,
    a.[depot_id],
    shd.[depotid],
    (CASE WHEN ISNULL(a.[selltype],'')='' THEN '其他' ELSE a.[selltype] END)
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
    4 AS d_type,
    (CASE WHEN ISNULL(a.[selltype],'')='' THEN '其他' ELSE a.[selltype] END) AS selltype,
	--CONVERT(VARCHAR(10), A.[setsure_date], 126) AS Sure_date,
    -1 * SUM(c.nums) AS znums ,
    -1 * SUM(c.s_price * c.nums) AS zssums
--INTO #tempOut
FROM
    [dbo].[u_Outindent] (NOLOCK) a 
    --inner join [dbo].[u_Outindentstyle](nolock) b on a.[id] = b.[code]
    INNER JOIN [dbo].[u_Outindentsub] (NOLOCK) c ON a.[id] = c.[code]
    INNER join [dbo].b_clothing(nolock) d on c.clothing_id = d.id
    INNER JOIN [dbo].[b_depot] fhd ON a.setdepot_id=fhd.[id]
    INNER JOIN [dbo].[b_depot] shd ON a.[depot_id]=shd.[id]
    --left join [dbo].[b_clothing] e on c.[clothing_id] = e.[id]
    --left join [dbo].[b_color] f on e.[colorid] = f.[colorid]
    --left join [dbo].[b_size] g on e.[sizeid] = g.[sizeid]
    --inner join #setdpt sd on a.[setdepot_id]=sd.id 
    --INNER JOIN #getdpt gd ON a.[depot_id] = gd.id
    INNER JOIN #dpt dpt ON a.setdepot_id = dpt.id
    INNER join #sty st on d.[style_id]=st.[id]
WHERE
    1 = 1 
    AND a.[sure] = 1
    --AND ISNULL(selltype,'')!=''
    --AND A.[setmerchant_id] <> shd.[parentid]
    --AND a.[code] IN ('TDXJ05-2018-07-31-0007','TDXJ05-2018-07-31-0027')
    and convert(varchar(10),a.[sure_date],126)>=@begdate
    and convert(varchar(10),a.[sure_date],126)<=@enddate
GROUP BY
    a.setdepot_id,
    fhd.[depotid] ,
    --a.[depot_id] ,
    --shd.[depotid] ,
    (CASE WHEN ISNULL(a.[selltype],'')='' THEN '其他' ELSE a.[selltype] END)
ORDER BY
    fhd.[depotid];
    
/*******************退货发货-统计单据明细 end ********************/

--SELECT * FROM #tempList WHERE [depotid]='1001';

SELECT
    a.depot_id ,
    a.depotid ,
    MAX(c.[s_name]) AS dptname,
    a.selltype ,
    SUM(a.znums) AS znums ,
    SUM(a.zssums) AS zssums
INTO #tempMain
FROM
    #tempList A
    left join [b_depot] c on A.depot_id=c.id
    --WHERE [depotid] = '1001';
GROUP BY
    a.depot_id ,
    a.depotid ,
    a.selltype;
    
--SELECT * FROM #tempMain WHERE [depotid]='1001';

SELECT DISTINCT [selltype] INTO #tempSellType FROM #tempMain;

SELECT
    name ,
    MIN(ISNULL(showorder, 0)) AS showorder
INTO #tempSellShow
FROM
    [dbo].[b_looksub] c
WHERE
    c.[code] IN ( '3000', '3002', '3004' )
GROUP BY
    name
ORDER BY
    MIN(ISNULL(showorder, 0));

--SELECT * FROM #tempSellShow;

SELECT
    A.selltype,
    ISNULL(B.[showorder], 99) AS showorder
INTO #tempSellShowOrder
FROM
    #tempSellType A
    LEFT JOIN #tempSellShow B ON A.[selltype] = B.name
ORDER BY
    ISNULL(B.[showorder], 99);

--SELECT * FROM #tempSellShowOrder;

insert into #tempColumn(ColumnName,Caption,Width,GroupName,SummaryType)
SELECT selltype,selltype,100,selltype,0 FROM #tempSellShowOrder;

--动态抬头列：发货类型
SELECT ColumnName,Caption,Width,GroupName,SummaryType FROM #tempColumn;

declare @deptsql varchar(max); 

set @deptsql = 'select  row_number() over(order by b.depotid) as rid,
						b.depotid, 
						max(b.dptname) as dptname,
						SUM(znums) as znums,
						SUM(zssums) as zssums '
	select @deptsql = @deptsql + ',
	SUM(case selltype when '''+REPLACE(a.selltype,'''','''''')+''' then isnull(b.znums,0) else 0 end) as ''数量_'+REPLACE(a.selltype,'''','''''')+''',
	SUM(case selltype when '''+REPLACE(a.selltype,'''','''''')+''' then isnull(b.zssums,0) else 0 end) as ''金额_'+REPLACE(a.selltype,'''','''''')+''''
	from #tempSellShowOrder as a
	select @deptsql = @deptsql+'
	from #tempMain b 
	group by
			b.depot_id ,
			b.depotid 
	order by b.depotid ';

--print @deptsql;
exec(@deptsql);

");
            // Only begdate and enddate are bound. Everything else in the script is fixed text or
            // comes from the temp tables.
            return select.QueryDataSet(new { begdate, enddate });
        }
    }
}
