/*
 * Builds a per-SKU quantity comparison for one return request, following it through its confirmed
 * approval documents and the confirmed return shipments raised from those approvals. GetReport
 * reads the request's id and code from the JSON in param.Data and appends one T-SQL batch that
 * totals each document level into temp tables. When the batch runs, those two values are bound as
 * @id and @code. The batch ends with two SELECTs: the grid's column layout first, then the detail
 * rows.
 */
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    public class DASkuOutindentsqDiffReport
    {
        /// <summary>
        /// Each detail row starts from a request line total, and every difference is a plain
        /// subtraction in which a missing approval or shipment total counts as 0 through ISNULL.
        /// For example, 10 requested, 8 approved and 5 shipped give sp_cy 2, st_cy 3 and sf_cy 5.
        /// SKUs that appear only on approvals or shipments never show up. A SKU with no b_clothing
        /// row is dropped by the inner join, and rows are ordered by barcode.
        /// </summary>
        public DataSet GetReport(DbReport db, CloudParamEntity param, DbObject data)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerMerchant(param);

            // The request's id and code are taken from this parsed JSON, under the keys order_id
            // and order_code.
            DbObject obj = JsonHelper.JsonToDbObject(param.Data);

            // The temp tables are dropped first so the batch can run again on one connection
            // without clashing on create or select-into. In #tempcolumn, width defaults to 80 and
            // summarytype to 6 (None in the listed enum), so only the barcode column counts (3)
            // and the six quantity columns sum (0). Step 3 needs @id and @code to match the same
            // request; if they disagree, the detail result is empty. Approvals match on cz_id =
            // @id and shipments on cz_id = approval id, and a null sure counts as unconfirmed.
            sql.Append(@"

--DECLARE @id BIGINT,@code VARCHAR(100),@setdepot_id BIGINT,@depot_id BIGINT;
--SELECT @id=id,@code=code,@setdepot_id=[setdepot_id],@depot_id=[depot_id]
--FROM [dbo].[u_outindentsq] WHERE [code]='SQ1002-20190925-000001' 

if object_id('tempdb..#tempcolumn') <>0  drop table  #tempcolumn;
--IF OBJECT_ID('tempdb..#TempSkuID')<>0 DROP table #TempSkuID;
	
IF OBJECT_ID('tempdb..#Temp_outindentsq')<>0 DROP table #Temp_outindentsq;	
IF OBJECT_ID('tempdb..#Temp_outindentsqsub')<>0 DROP table #Temp_outindentsqsub;	

IF OBJECT_ID('tempdb..#Temp_outindentchk')<>0 DROP table #Temp_outindentchk;	
IF OBJECT_ID('tempdb..#Temp_outindentchksub')<>0 DROP table #Temp_outindentchksub;	

IF OBJECT_ID('tempdb..#Temp_outindentset')<>0 DROP table #Temp_outindentset;	
IF OBJECT_ID('tempdb..#Temp_outindentsetsub')<>0 DROP table #Temp_outindentsetsub;	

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

insert into #tempcolumn(columnname,caption,width) values('code','退货申请单号',150);
insert into #tempcolumn(columnname,caption,width,SummaryType) values('clothingid','条码',120,3);
insert into #tempcolumn(columnname,caption,width) values('styleid','款式编码',100);
insert into #tempcolumn(columnname,caption,width) values('styname','款式名称',100);
insert into #tempcolumn(columnname,caption,width) values('colorid','颜色编码',80);
insert into #tempcolumn(columnname,caption,width) values('colorname','颜色名称',80);
insert into #tempcolumn(columnname,caption,width) values('sizeid','尺码',80);

insert into #tempcolumn(columnname,caption,width,SummaryType) values('sq_nums','申请数量',100,0);
insert into #tempcolumn(columnname,caption,width,SummaryType) values('sp_nums','审批数量',100,0);
insert into #tempcolumn(columnname,caption,width,SummaryType) values('sp_cy','审批差异',100,0);
insert into #tempcolumn(columnname,caption,width,SummaryType) values('tf_nums','退发数量',100,0);
insert into #tempcolumn(columnname,caption,width,SummaryType) values('st_cy','审退差异',100,0);
insert into #tempcolumn(columnname,caption,width,SummaryType) values('sf_cy','申请与退发差异',100,0);

--1.获取当前申请单的SKU
--SELECT DISTINCT [clothing_id] INTO #TempSkuID FROM [dbo].[u_outindentsqsub] a WHERE a.[code]=@id

--2.根据当前退货申请单的退货地，收货地 获取相同的历史退货申请单
--SELECT
--    id ,
--    code,
--    CONVERT(VARCHAR(10),a.[sure_date],120) AS sure_date
--INTO
--    #Temp_outindentsq
--FROM
--    [dbo].[u_outindentsq] a
--WHERE
--    1 = 1 
--    AND a.[code] = @code
--    AND ISNULL(a.[sure],0) = 1
--ORDER BY
--    a.sure_date;

--3.申请单明细
SELECT
	A.ID,
    A.[code] ,
    --CONVERT(VARCHAR(10),MAX(a.[sure_date]),120) AS sure_date,
    B.[clothing_id] ,
    SUM(B.[nums]) AS sq_nums
INTO #Temp_outindentsqsub
FROM
    u_outindentsq A
    INNER JOIN [dbo].[u_outindentsqsub] B ON A.[id] = B.[code]
    --INNER JOIN #TempSkuID C ON B.[clothing_id] = C.[clothing_id]
WHERE
    1 = 1 
	AND a.[id]=@id
    AND a.[code] = @code
GROUP BY
	A.ID,
    A.[code] ,
    B.[clothing_id];
    
--SELECT * FROM #Temp_outindentsqsub;

--4.获取退货申请单对应的审批单列表
SELECT
	@id AS sq_id,
	@code AS sq_code,
    a.id AS sp_id,
    a.code AS sp_code
INTO
    #Temp_outindentchk
FROM   
    [dbo].[u_outindentchk] a
WHERE
    1 = 1
	AND ISNULL(a.[sure],0) = 1
	AND a.[cz_id]=@id;
	
--SELECT * FROM #Temp_outindentchk;

--5.审批单明细
SELECT
	a.sq_code,
    B.[clothing_id] ,
    SUM(B.[nums]) AS sp_nums
INTO #Temp_outindentchksub
FROM
    #Temp_outindentchk A
    INNER JOIN [dbo].[u_outindentchksub] B ON A.[sp_id] = B.[code]
GROUP BY
	a.sq_code,
    --A.[code] ,
    B.[clothing_id];

--SELECT * FROM #Temp_outindentchksub;

--6.获取审批单对应的退货发货单
SELECT
	b.sq_id,
	b.sq_code,
    b.sp_id,
    b.sp_code,
    a.id AS tf_id,
    a.code AS tf_code
INTO
    #Temp_outindentset
FROM   
    [dbo].[u_outindentset] a
    INNER JOIN #Temp_outindentchk b on a.[cz_id]=b.[sp_id]
WHERE
    1 = 1
	AND ISNULL(a.[sure],0) = 1

--SELECT * FROM #Temp_outindentset;

--7.退货发货单明细
SELECT
	A.[sq_code],
    --A.[code] ,
    B.[clothing_id] ,
    SUM(B.[nums]) AS tf_nums
INTO #Temp_outindentsetsub
FROM
    #Temp_outindentset A
    INNER JOIN [dbo].[u_outindentsetsub] B ON A.[tf_id] = B.[code]
GROUP BY
	a.sq_code,
    --A.[code] ,
    B.[clothing_id];
    

--SELECT * FROM #Temp_outindentsqsub;
--SELECT * FROM #Temp_outindentchksub;
--SELECT * FROM #Temp_outindentsetsub;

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
    
SELECT
    A.[code] ,
    --A.[sure_date] ,
    A.[clothing_id] ,
    bc.[clothingid] ,
    bc.[styleid] ,
    bs.[s_name] AS styname,
    bc.[colorid] ,
    bco.[colorname] ,
    bc.[sizeid] ,
    ISNULL(a.[sq_nums],0) AS sq_nums,
    ISNULL(B.[sp_nums],0) AS sp_nums,
    ISNULL(A.[sq_nums], 0) - ISNULL(B.[sp_nums], 0) AS sp_cy ,
    ISNULL(C.[tf_nums],0) AS tf_nums,
    ISNULL(B.[sp_nums], 0) - ISNULL(C.[tf_nums], 0) AS st_cy ,
    ISNULL(A.[sq_nums], 0) - ISNULL(C.[tf_nums], 0) AS sf_cy
FROM
    #Temp_outindentsqsub A
    LEFT JOIN #Temp_outindentchksub B ON A.[code] = B.[sq_code] AND A.[clothing_id] = B.[clothing_id]
    LEFT JOIN #Temp_outindentsetsub C ON A.[code] = C.[sq_code] AND A.[clothing_id] = C.[clothing_id]
    INNER JOIN [dbo].[b_clothing] bc ON A.[clothing_id] = bc.[id]
    LEFT JOIN [dbo].[b_style] bs ON bc.[styleid] = bs.[styleid]
    LEFT JOIN [dbo].[b_color] bco ON bc.[colorid] = bco.[colorid]
WHERE
    1 = 1
ORDER BY
    bc.[clothingid];

");

            // The anonymous object's property names must match the @id and @code parameters used
            // in the batch, since the values are bound by name.
            return sql.QueryDataSet(new
            {
                id = obj.GetInt64("order_id"),
                code = obj.GetString("order_code"),
            });
        }
    }
}
