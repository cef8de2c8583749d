/*
 * Builds and runs a SQL Server report of goods receipts and supplier returns for a date range,
 * limited by depot and supplier permissions. QueryReport registers those permissions on a
 * SqlBuilderEntity, reads the begin and end dates from the request parameters, and assembles one
 * batch of T-SQL. The batch stages detail rows in #table, collapses them in #table_allsums, then
 * writes one row per document and style INTO @@temptable. The builder executes the batch with the
 * dates bound as @begdate and @enddate, and the method returns the builder's TableName rather than
 * any rows.
 */
using System.Linq;

using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Stateless; each call makes its own SqlBuilderEntity, so nothing is shared between calls.
    /// </summary>
    public class DAPurchaseRetreatSubReport
    {

        /// <summary>
        /// 查询购销存报表（全部）
        /// </summary>
        public string QueryReport(DbReport db, CloudParamEntity param)
        {
            // All permission setup, SQL text and execution go through this one builder, and it
            // supplies the returned TableName.
            SqlBuilderEntity sbe = new SqlBuilderEntity(db);
            // The batch joins #dpt and #supp to keep only permitted depots and suppliers, so both
            // permission calls come before the SQL is appended and executed.
            sbe.AddPowerDepot(param);//增加经销商权限
            sbe.AddPowerSupplier(param);//供应商权限
            
            //添加参数
            string begdate = param.Get("filter_begdate").Value;
            // These strings reach SQL only as the bound parameters @begdate and @enddate, and
            // BETWEEN includes both ends of the range.
            string enddate = param.Get("filter_enddate").Value;

            #region 表结构定义
            // Both inserts group lines per document, SKU and style. Receipts keep their sign.
            // Returns are negated so that later SUMs net them out: 3 units at s_price 10 become
            // nums -3 and spsums -30. xpsums is total quantity times the style's x_price, so lines
            // of 2 and 3 units at x_price 50 give 250.
            string sql = @"
IF OBJECT_ID('tempdb..#table') <> 0  DROP TABLE #table; 
IF OBJECT_ID('tempdb..#table_allsums') <> 0  DROP TABLE #table_allsums; 

CREATE TABLE #table
(
    id VARCHAR(50) ,
    bill_type VARCHAR(50) ,--单据类型
    depot_name VARCHAR(50) ,--仓库名称
    set_date datetime ,--入库日期
    code VARCHAR(50) ,--单据编号
    supplier_name VARCHAR(50) ,--供应商名
    styleid VARCHAR(50) ,--款式编码
    clothing_id VARCHAR(50),   --sku
    st_xl VARCHAR(50) ,--款式小类
    nums int ,--入库数量
    x_price NUMERIC(18, 6) ,--现价
    s_price NUMERIC(18, 6) ,--结算价
    spsums NUMERIC(18, 6), --结算金额
    xpsums NUMERIC(18, 6) --结算现价金额
);
--入库单
INSERT  INTO #table
    ( 
        id ,
        bill_type ,
        depot_name ,
        set_date ,
        code ,
        supplier_name ,
        styleid ,
        clothing_id,
        st_xl ,
        nums ,
        x_price ,
        s_price ,
        spsums,
        xpsums
    )
select a.id
      ,'入库单' bill_type
      ,d.s_name depot_name
      ,a.set_date
      ,a.code
      ,e.s_name supplier_name
      ,f.styleid
      ,c.id
      ,f.st_xl
      ,SUM(b.nums) nums
      ,MAX(f.x_price) x_price
      ,MAX(b.s_price) s_price
      ,SUM(ISNULL(b.nums, 0) * ISNULL(b.s_price, 0)) AS spsums
      ,SUM(ISNULL(b.nums, 0)) * ISNULL(MAX(f.x_price), 0) AS xpsums
from u_indepot a (NOLOCK)
,u_indepotsub b (NOLOCK)
,b_clothing c (NOLOCK)
,b_depot d (NOLOCK) 
,b_supplier e (NOLOCK) 
,b_style f (NOLOCK)
,#dpt dpt 
,#supp supp
where a.id = b.code
AND a.depot_id = dpt.id
AND a.supplier_id = supp.id
AND a.depot_id = d.id
AND a.supplier_id = e.id
AND b.clothing_id = c.id
AND c.style_id = f.id
AND a.set_date BETWEEN @begdate AND @enddate
GROUP BY a.id,d.s_name,a.set_date,a.code,e.s_name,f.styleid,c.id,f.st_xl

--退厂单
INSERT  INTO #table
    ( 
        id ,
        bill_type ,
        depot_name ,
        set_date ,
        code ,
        supplier_name ,
        styleid ,
        clothing_id ,
        st_xl ,
        nums ,
        x_price ,
        s_price ,
        spsums  ,
        xpsums
    )
select
    a.id
    , '退厂单' bill_type
    , d.s_name depot_name
    , a.set_date
    , a.code
    , e.s_name supplier_name
    , f.styleid
    , c.id
    , f.st_xl
    , -1 * SUM(b.nums) nums
    , MAX(f.x_price) x_price
    , MAX(b.s_price) s_price
    , -1 * SUM(ISNULL(b.nums, 0) * ISNULL(b.s_price, 0)) spsums
    , -1 * SUM(ISNULL(b.nums, 0)) * ISNULL(MAX(f.x_price), 0) xpsums
from u_outdepot a (NOLOCK)
,u_outdepotsub b (NOLOCK)
,b_clothing c (NOLOCK)
,b_depot d (NOLOCK) 
,b_supplier e (NOLOCK) 
,b_style f (NOLOCK)
,#dpt dpt 
,#supp supp
where a.id = b.code and c.id = b.clothing_id and a.depot_id = d.id 
and a.supplier_id = e.id and c.style_id = f.id 
AND a.depot_id = dpt.id AND a.supplier_id = supp.id
AND a.set_date BETWEEN @begdate AND @enddate
GROUP BY a.id,d.s_name,a.set_date,a.code,e.s_name,f.styleid,c.id,f.st_xl;";

            #endregion

            #region  总计
            // The inner query groups by id and every column. The outer query drops id, summing
            // prices and taking the MAX of the amounts. The final SELECT joins b_style on styleid
            // to cost each quantity by h_cost and j_cost, totals nums and amounts per document and
            // style across SKUs, averages prices, and numbers rows by code then bill_type.
            sql += @"
SELECT  i.bill_type ,
        i.depot_name ,
        i.set_date ,
        i.code ,
        i.supplier_name ,
        i.styleid ,
        i.clothing_id ,
        i.st_xl ,
        i.nums nums ,
        CAST(SUM(ISNULL(i.x_price, 0)) AS NUMERIC(18, 6)) x_price,
        CAST(SUM(ISNULL(i.s_price, 0)) AS NUMERIC(18, 6)) s_price ,
		CAST(ISNULL(MAX(i.spsums), 0) AS NUMERIC(18, 6)) spsums ,
        CAST(ISNULL(MAX(i.xpsums), 0) AS NUMERIC(18, 6)) xpsums
INTO #table_allsums
FROM (SELECT a.id ,
             a.bill_type ,
             a.depot_name ,
             a.set_date ,
             a.code ,
             a.supplier_name ,
             a.styleid ,
		     a.clothing_id ,
             a.st_xl ,
             a.nums nums ,
             SUM(a.x_price) x_price ,
             SUM(a.s_price) s_price ,
             SUM(a.spsums) spsums ,
             SUM(a.xpsums) xpsums
     FROM #table a
     GROUP BY a.id,a.nums
             ,a.bill_type
             ,a.depot_name
             ,a.set_date
             ,a.code
             ,a.supplier_name
             ,a.styleid
			  ,a.clothing_id
             ,a.st_xl
        ) i
GROUP BY  i.depot_name
         ,i.bill_type
         ,i.set_date
         ,i.code
         ,i.supplier_name
         ,i.styleid
         ,i.clothing_id
         ,i.st_xl
		 ,i.nums;
       
SELECT ROW_NUMBER() OVER ( ORDER BY a.code, a.bill_type ) AS xuhao ,
       a.bill_type ,
       a.depot_name ,
       a.set_date ,
       a.code ,
       a.supplier_name ,
       a.styleid ,
       a.st_xl ,
       sum(a.nums)as nums,
       avg(a.x_price) as x_price ,
       avg(a.s_price) as s_price ,
       sum(a.spsums) as spsums ,
       sum(a.xpsums) as xpsums,
       sum(a.nums*b.h_cost) as hssums,
       sum(a.nums*b.j_cost) as jssums
       into @@temptable 
FROM #table_allsums a  
inner join dbo.b_style b (NOLOCK) on a.styleid=b.styleid
WHERE 1=1
group by a.bill_type ,a.depot_name ,a.set_date ,a.code ,a.supplier_name ,a.styleid ,a.st_xl 
ORDER BY a.code,a.bill_type;";
            #endregion
            // Appends after the permission setup, so the #dpt and #supp conditions come first in
            // the builder's SQL.
            sbe.Sql.AppendLine(sql);

            //报表执行
            sbe.Execute(new { begdate = begdate, enddate = enddate });

            // Callers read the report from this table name; the method itself returns no data.
            return sbe.TableName;

        }

    }
}
