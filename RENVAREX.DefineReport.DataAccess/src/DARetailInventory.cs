/*
 * Builds retail-versus-stock analysis reports on SQL Server in two stages. A GetStyleInfo variant
 * first appends a T-SQL script to a SqlBuilderEntity. The script totals closing stock, optional
 * in-transit stock and period sales per depot and item, adds master data and writes the rows
 * through the @@temptable placeholder, and the builder's TableName is returned. The GetDataSource
 * methods, QuerySKU and QueryByCube take such a table name and a day count. They group its rows
 * WITH ROLLUP or WITH CUBE into #temp and return sales share, stock-cost share, margin, discount,
 * sell-through and turnover days through DbReport.Query. Each grouping query tags its rows with a
 * flag summed from GROUPING() bits, and that flag drives the subtotal labels, the percentage
 * denominators and the final sort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 零售分析表-库存联动销售
    /// GetStyleInfo3 返回零售分析表（在款色上实现的逻辑）
    /// GetStyleInfo2 返回零售分析表（在商品上实现的逻辑）
    /// GetStyleInfo  返回零售分析表（在款色上实现的逻辑）
    /// GetStyleInfo5 返回零售分析表（改为在SKU实现） + 进调货数
    /// </summary>
    public class DARetailInventory
    {

        /// <summary>
        /// Style-color variant with zero-filled columns: every INSERT writes explicit zeros for the
        /// measures it does not own, so the later SUMs never come out NULL and the plain =0 tests
        /// in its DELETE statements see every row. In-transit stock is always included here, while
        /// GetStyleInfo3, GetStyleInfo2 and GetStyleInfo5 add it only when filter_zt is set.
        /// </summary>
        public string GetStyleInfo(DbReport db,CloudParamEntity p)
        {
            // One builder holds the permission fragments and the main script in its Sql buffer.
            // Later statements read temp tables created by earlier ones, so the pieces must be
            // appended in this order and run together by the single Execute call at the end.
            var sb = new SqlBuilderEntity(db);

            // Every source table in the script is filtered through EXISTS on #sty and #dpt, and
            // the script reads these tables without creating them. The style and depot permission
            // calls must therefore be appended before the main script.
            sb.AddPowerStyle(p);//款式权限

            // Department users get their depot scope from AddDptUserDepot and every other user
            // type goes through AddPowerDepot. Either branch has to leave a #dpt table behind for
            // the script's depot filters.
            if (p.UserType == Cloud.Public.EnumUserType.DptUser)
            {
                sb.AddDptUserDepot(p);
            }
            else
            {
                sb.AddPowerDepot(p);//机构权限
            }
            

            // Stages run in a fixed order. Net stock of confirmed records (byjxc=1) up to the end
            // date is loaded first, and zero balances are deleted. In-transit rows are added next,
            // and those whose transfers also sum to zero are removed. Sales in the period are
            // added last, so a sold item keeps its row even with no stock. Stock is
            // sum(io_type*nums), so records of 10 and 4 with io_type 1 and -1 give qm_kc 6. Item
            // rows are then summed per depot and SKU, then per depot, style and color, with
            // kc_nums = qm_kc + qm_zt.
            sb.Sql.AppendLine(@"
--declare @filter_begdate datetime ,@filter_enddate datetime ,@userid varchar(4)
--set @filter_begdate='2018-10-01 00:00:00.000'
--set @filter_enddate='2018-10-30 23:59:59.998'
--set @userid='0001'

--if object_id('tempdb.dbo.#dpt')<>0 drop table #dpt;
--CREATE TABLE #dpt
--(
--       id bigint
--)
--INSERT INTO #dpt( id )
--EXEC TC_PROC_GetPower @Userid, 'DPT'


--if object_id('tempdb.dbo.#sty')<>0 drop table #sty;
--CREATE TABLE #sty
--(
--       id bigint
--)
--INSERT INTO #sty( id )
--EXEC TC_PROC_GetPower @Userid, 'sty'


IF OBJECT_ID('tempdb..#tmphz_nums') <> 0
   DROP TABLE #tmphz_nums;
create table #tmphz_nums
(
depot_id  bigint,
clothing_id bigint,
qm_kc int,
qm_zt int,
retail_nums int ,
retail_xpnums numeric(18,6),
retail_spnums numeric(18,6)
)

--取库存
INSERT  INTO #tmphz_nums
        ( depot_id ,
          clothing_id ,
          qm_kc,
          qm_zt,
          retail_nums,
          retail_xpnums,
          retail_spnums
        )     
select a.depot_id,a.clothing_id,sum(a.io_type*a.nums) as qm_kc,0 as qm_zt,
0 as retail_nums,0.00 as retail_xpnums,0.00 as retail_spnums
from dbo.view_stock_records a inner join dbo.b_clothing b on a.clothing_id=b.id 
where a.byjxc=1  
		and a.sure_date<=@filter_enddate
		and exists(select 1 from #dpt t1 where a.depot_id=t1.id)
		and exists(select 1 from #sty t2 where b.style_id=t2.id)
group by a.depot_id,a.clothing_id

delete from #tmphz_nums where qm_kc=0

--取在途
INSERT  INTO #tmphz_nums
        ( depot_id ,
          clothing_id ,
          qm_kc,
          qm_zt,
          retail_nums,
          retail_xpnums,
          retail_spnums
        )  
        SELECT  depot_id ,
                clothing_id ,
                0 as qm_kc,
                SUM(a.nums) AS zt_nums,0 as retail_nums,0.00 as retail_xpnums,0.00 as retail_spnums
        FROM    dbo.view_stock_transport a ,
                dbo.b_clothing b
        WHERE   a.clothing_id = b.id
                AND EXISTS ( SELECT 1
                             FROM   #dpt t1
                             WHERE  a.depot_id = t1.id )
                AND EXISTS ( SELECT 1
                             FROM   #sty t2
                             WHERE  b.style_id = t2.id )
                AND a.sure_date <= @filter_enddate
                AND ( a.get_sure = 0
                      OR a.getsure_date > @filter_enddate
                    )
        GROUP BY a.depot_id ,
                a.clothing_id	
                
delete from #tmphz_nums where qm_kc=0 and qm_zt=0
--取销售 
INSERT  INTO #tmphz_nums
        ( depot_id ,
          clothing_id ,
          qm_kc,
          qm_zt,
          retail_nums,
          retail_xpnums,
          retail_spnums
        )    
select 
		b.depot_id,a.clothing_id,
		0 as qm_kc,0 as qm_zt,
		sum(a.nums) as retail_nums,
		sum(a.x_price*a.nums) as retail_xpnums,sum(a.s_price *a.nums) as retail_spnums
from dbo.u_retailsub  a with(nolock)  
inner join dbo.b_clothing c with(nolock)  on a.clothing_id=c.id 
inner join dbo.u_retail b with(nolock)
on a.code=b.id 
where b.sure>=1 and b.sure_date between  @filter_begdate and @filter_enddate
                      AND EXISTS ( SELECT 1
                             FROM   #dpt t1
                             WHERE  b.depot_id = t1.id )
                AND EXISTS ( SELECT 1
                             FROM   #sty t2
                             WHERE  c.style_id = t2.id )
group by  b.depot_id,a.clothing_id                       

--按SKU汇总数据
IF OBJECT_ID('tempdb..#tmphz_numssub') <> 0
   DROP TABLE #tmphz_numssub;
select
 depot_id,clothing_id,SUM(qm_kc) as qm_kc,SUM(qm_zt) as qm_zt,
 SUM(retail_nums) as retail_nums,SUM(retail_xpnums) as retail_xpnums,SUM(retail_spnums) as retail_spnums
 into #tmphz_numssub
from #tmphz_nums
group by depot_id,clothing_id

--按款色汇总数据
IF OBJECT_ID('tempdb..#tmphz_nums_skc') <> 0
   DROP TABLE #tmphz_nums_skc;
select a.depot_id,b.style_id,b.color_id,SUM(qm_kc) as qm_kc,SUM(qm_zt) as qm_zt,
SUM(qm_kc)+SUM(qm_zt) as kc_nums,
 SUM(retail_nums) as retail_nums,SUM(retail_xpnums) as retail_xpnums,SUM(retail_spnums) as retail_spnums
 into  #tmphz_nums_skc
from #tmphz_numssub a 
inner join dbo.b_clothing b on a.clothing_id=b.id
group by a.depot_id,b.style_id,b.color_id

delete from #tmphz_nums_skc where qm_kc=0 and qm_zt=0 and retail_nums=0 and retail_spnums=0 and retail_spnums=0

--汇总呈现数据
select 
ROW_NUMBER()OVER(ORDER BY e.merchantid,d.depotid,b.styleid,c.colorid) AS xhao, 
e.merchantid,e.s_name as merchant_s_name,d.depotid,d.s_name as depot_s_name,
b.styleid,c.colorid,c.colorname,b.s_name as style_s_name,
b.st_year,b.st_month,b.st_type, b.st_pitch,b.st_sex,
b.st_xl,b.st_patern,b.st_selltype,b.st_xz,b.st_dl,
supp.s_name as supplier_s_name,b.x_price,b.j_cost,b.h_cost,
a.retail_nums,a.retail_xpnums,a.retail_spnums,b.j_cost*a.retail_nums as retail_jcnums,
b.h_cost*a.retail_nums as retail_hcnums,
a.kc_nums,a.kc_nums*b.x_price as kc_xpnums,a.kc_nums*b.j_cost as kc_jcnums,a.kc_nums*b.h_cost as kc_hcnums
INTO @@temptable
from #tmphz_nums_skc a 
inner join dbo.b_style b on a.style_id=b.id
inner join dbo.b_color c on a.color_id=c.id
inner join dbo.b_depot d on a.depot_id=d.id
inner join dbo.b_merchant e on d.parentid=e.id
left join dbo.b_supplier supp on b.supplier_id=supp.id
order by e.merchantid,e.s_name,d.depotid");

            // Both dates are read as strings and bound to @filter_begdate and @filter_enddate.
            // Stock and transit use only the end date, with no lower bound, so they are balances
            // as of that moment. Sales use BETWEEN, which includes both ends of the range.
            string filter_begdate = p.Get("filter_begdate").Value;
            string filter_enddate = p.Get("filter_enddate").Value;

            // The anonymous object's property names match the @filter_begdate and @filter_enddate
            // names used throughout the script.
            sb.Execute(new { filter_begdate = filter_begdate, filter_enddate = filter_enddate });

            // This name stands for the table filled through @@temptable. GetDataSource and the
            // rollup methods take such a name as tablename and read columns like retail_spnums,
            // retail_jcnums, kc_nums and kc_jcnums from it.
            return sb.TableName;
        }

        /// <summary>
        /// Style-color variant with NULL-filled columns: each INSERT lists only the columns it
        /// fills, so the other measures stay NULL. The later sums, kc_nums and the all-zero DELETE
        /// therefore wrap values in ISNULL. The output also carries the depot's st_district.
        /// </summary>
        public string GetStyleInfo3(DbReport db, CloudParamEntity p)
        {
            var sb = new SqlBuilderEntity(db);

            // Depot scope is appended before style scope here, the reverse of GetStyleInfo. The
            // script reads both #dpt and #sty, so both calls must come before it.
            if (p.UserType == Cloud.Public.EnumUserType.DptUser)
            {
                sb.AddDptUserDepot(p);
            }
            else
            {
                sb.AddPowerDepot(p);//机构权限
            }
            // Style permission feeds the #sty filter that every source query in the script applies
            // through b_clothing.style_id.
            sb.AddPowerStyle(p);//款式权限

             

            // Sales are inserted before stock. The DELETE on qm_kc=0 then removes only stock rows
            // that net to zero: sales rows hold NULL in qm_kc, and NULL=0 is not true, so they
            // survive. For example, a depot-SKU pair with net stock 0 and 3 units sold keeps its
            // sales row and loses its stock row.
            sb.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#tmphz_nums') <> 0 DROP TABLE #tmphz_nums;
CREATE TABLE #tmphz_nums
(
    depot_id bigint,
    clothing_id bigint,
    qm_kc int,
    qm_zt int,
    retail_nums int ,
    retail_xpnums numeric(18,6),
    retail_spnums numeric(18,6)
)

--取销售 
INSERT INTO #tmphz_nums(depot_id,clothing_id,retail_nums,retail_xpnums,retail_spnums)    
SELECT b.depot_id,a.clothing_id,sum(a.nums) AS retail_nums,sum(a.x_price*a.nums) AS retail_xpnums,sum(a.s_price * a.nums) AS retail_spnums
FROM dbo.u_retailsub  a with(nolock)  
INNER JOIN dbo.b_clothing c with(nolock) ON a.clothing_id=c.id 
INNER JOIN dbo.u_retail b with(nolock) ON a.code=b.id 
WHERE b.sure>=1 and b.sure_date between @filter_begdate and @filter_enddate
AND EXISTS (SELECT 1 FROM #dpt t1 WHERE b.depot_id = t1.id)
AND EXISTS (SELECT 1 FROM #sty t2 WHERE c.style_id = t2.id)
GROUP BY b.depot_id,a.clothing_id     

--取库存
INSERT INTO #tmphz_nums(depot_id,clothing_id,qm_kc)     
SELECT a.depot_id,a.clothing_id,sum(a.io_type*a.nums) AS qm_kc
FROM dbo.view_stock_records a 
INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id 
WHERE a.byjxc=1  
	  and a.sure_date<=@filter_enddate
	  and exists(select 1 FROM #dpt t1 where a.depot_id=t1.id)
	  and exists(select 1 FROM #sty t2 where b.style_id=t2.id)
GROUP BY a.depot_id,a.clothing_id

DELETE FROM #tmphz_nums WHERE qm_kc=0");

            #region 在途
            // In-transit stock is optional. When filter_zt is false this block is never appended,
            // qm_zt stays NULL on every row, and kc_nums falls back to stock alone through ISNULL.
            if (p.Get("filter_zt").ToBool()) {
                // A transfer counts as in transit when it is confirmed by the end date and is
                // either not yet received (get_sure=0) or received only after that date. The
                // trailing DELETE on qm_zt=0 can only hit the transit rows just added, because
                // stock and sales rows carry NULL there.
                sb.Sql.AppendLine(@"--取在途
INSERT INTO #tmphz_nums(depot_id,clothing_id,qm_zt)  
SELECT depot_id,clothing_id,SUM(a.nums) AS zt_nums
FROM dbo.view_stock_transport a,dbo.b_clothing b
WHERE a.clothing_id = b.id
AND EXISTS (SELECT 1 FROM #dpt t1 WHERE a.depot_id = t1.id) 
AND EXISTS (SELECT 1 FROM #sty t2 WHERE b.style_id = t2.id )
AND a.sure_date <= @filter_enddate
AND (a.get_sure = 0 OR a.getsure_date > @filter_enddate)
GROUP BY a.depot_id,a.clothing_id	
                
DELETE FROM #tmphz_nums WHERE qm_zt = 0");
            }
            #endregion

            // Two-step grouping. The separate stock, transit and sales rows are first collapsed
            // into one row per depot and SKU, then joined to b_clothing and regrouped by depot,
            // style and color. qm_kc 6 with qm_zt NULL gives kc_nums 6. The final SELECT prices
            // quantities at the style's x_price, j_cost and h_cost, so kc_nums 6 with j_cost 50
            // gives kc_jcnums 300. Rows are numbered by merchant, depot, style and color into
            // xhao.
            sb.Sql.AppendLine(@"
--按SKU汇总数据
IF OBJECT_ID('tempdb..#tmphz_numssub')<> 0 DROP TABLE #tmphz_numssub;
SELECT depot_id,clothing_id,SUM(qm_kc) AS qm_kc,SUM(qm_zt) AS qm_zt,SUM(retail_nums) AS retail_nums,SUM(retail_xpnums) AS retail_xpnums,SUM(retail_spnums) AS retail_spnums
INTO #tmphz_numssub
FROM #tmphz_nums
GROUP BY depot_id,clothing_id

--按款色汇总数据
IF OBJECT_ID('tempdb..#tmphz_nums_skc') <> 0 DROP TABLE #tmphz_nums_skc;
SELECT a.depot_id,b.style_id,b.color_id,SUM(qm_kc) AS qm_kc,SUM(qm_zt) AS qm_zt,ISNULL(SUM(qm_kc),0) + ISNULL(SUM(qm_zt),0) AS kc_nums,SUM(retail_nums) AS retail_nums,SUM(retail_xpnums) AS retail_xpnums,SUM(retail_spnums) AS retail_spnums
INTO #tmphz_nums_skc
FROM #tmphz_numssub a 
INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
GROUP BY a.depot_id,b.style_id,b.color_id

DELETE FROM #tmphz_nums_skc WHERE ISNULL(qm_kc,0) = 0 AND ISNULL(qm_zt,0) = 0 AND ISNULL(retail_nums,0) = 0 AND ISNULL(retail_xpnums,0) = 0 AND ISNULL(retail_spnums,0) = 0

--汇总呈现数据
SELECT ROW_NUMBER()OVER(ORDER BY e.merchantid,d.depotid,b.styleid,c.colorid) AS xhao,
       e.merchantid,e.s_name AS merchant_s_name,d.depotid,d.s_name AS depot_s_name,
       d.st_district,b.styleid,c.colorid,c.colorname,b.s_name AS style_s_name,
       b.st_year,b.st_month,b.st_type, b.st_pitch,b.st_sex,
       b.st_xl,b.st_patern,b.st_selltype,b.st_xz,b.st_dl,
       supp.s_name AS supplier_s_name,b.x_price,b.j_cost,b.h_cost,
       a.retail_nums,a.retail_xpnums,a.retail_spnums,b.j_cost*a.retail_nums AS retail_jcnums,
       b.h_cost*a.retail_nums AS retail_hcnums,
       a.kc_nums,a.kc_nums*b.x_price AS kc_xpnums,a.kc_nums*b.j_cost AS kc_jcnums,a.kc_nums*b.h_cost AS kc_hcnums
INTO @@temptable
FROM #tmphz_nums_skc a 
     INNER JOIN dbo.b_style b ON a.style_id=b.id
     INNER JOIN dbo.b_color c ON a.color_id=c.id
     INNER JOIN dbo.b_depot d ON a.depot_id=d.id
     INNER JOIN dbo.b_merchant e ON d.parentid=e.id
     LEFT JOIN dbo.b_supplier supp ON b.supplier_id=supp.id
ORDER BY e.merchantid,e.s_name,d.depotid");

            // Same parameters as in GetStyleInfo: the end date bounds stock and transit, and both
            // dates bound sales.
            string filter_begdate = p.Get("filter_begdate").Value;
            string filter_enddate = p.Get("filter_enddate").Value;

            // Values are bound by name to @filter_begdate and @filter_enddate in the appended
            // script, including the transit block when it was added.
            sb.Execute(new { filter_begdate = filter_begdate, filter_enddate = filter_enddate });

            // The returned table name is what the GetDataSource family reads back.
            return sb.TableName;
        }

        /// <summary>
        /// Size-level variant. The stock, optional transit and sales steps match GetStyleInfo3, but
        /// the last grouping keeps clothingid and size_id, and the output joins b_size, d.st_level
        /// and b.st_price. Depot scope always comes from AddPowerDepot, with no separate path for
        /// department users.
        /// </summary>
        public string GetStyleInfo2(DbReport db, CloudParamEntity p)
        {
            var sb = new SqlBuilderEntity(db);

            // Both permission fragments precede the script, whose stock, transit and sales queries
            // all filter through #sty and #dpt.
            sb.AddPowerStyle(p);//款式权限
            sb.AddPowerDepot(p);//机构权限
             

            //按尺码统计数量
            sb.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#tmphz_nums') <> 0 DROP TABLE #tmphz_nums;
CREATE TABLE #tmphz_nums
(
    depot_id  bigint,
    clothing_id bigint,
    qm_kc int,
    qm_zt int,
    retail_nums int ,
    retail_xpnums numeric(18,6),
    retail_spnums numeric(18,6)
)

--取库存
INSERT INTO #tmphz_nums(depot_id,clothing_id,qm_kc)     
SELECT a.depot_id,a.clothing_id,sum(a.io_type * a.nums) AS qm_kc
FROM dbo.view_stock_records a 
INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id 
where a.byjxc=1  
		and a.sure_date<=@filter_enddate
		and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)
		and exists(SELECT 1 FROM #sty t2 where b.style_id=t2.id)
GROUP BY a.depot_id,a.clothing_id

DELETE FROM #tmphz_nums where qm_kc=0");




            #region 在途
            // Transit is appended between the stock and sales blocks, and only when filter_zt
            // converts to true. Without it, qm_zt stays NULL and kc_nums equals stock.
            if (p.Get("filter_zt").ToBool())
            {
                // The DELETE on qm_zt=0 runs before sales are inserted and skips stock rows, whose
                // qm_zt is NULL. It only drops depot-SKU pairs whose open transfers sum to zero.
                sb.Sql.AppendLine(@"--取在途
INSERT INTO #tmphz_nums(depot_id,clothing_id,qm_zt)  
SELECT depot_id,clothing_id,SUM(a.nums) AS zt_nums
FROM dbo.view_stock_transport a,dbo.b_clothing b
WHERE a.clothing_id = b.id 
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id = t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE  b.style_id = t2.id)
AND a.sure_date <= @filter_enddate
AND (a.get_sure = 0 OR a.getsure_date > @filter_enddate)
GROUP BY a.depot_id,a.clothing_id;

DELETE FROM #tmphz_nums where qm_zt=0");
            }
            #endregion

            // Sales are inserted after stock and transit, and rows are then summed per depot and
            // SKU. The second grouping is by depot and the SKU's clothingid, style, color and
            // size, so despite the #tmphz_nums_skc name the result stays at size level. ISNULL in
            // kc_nums and in the all-zero DELETE covers groups that only ever had stock rows or
            // only sales rows. The xhao numbering adds size showorder and sizeid after color.
            sb.Sql.AppendLine(@"
--取销售 
INSERT INTO #tmphz_nums(depot_id,clothing_id,retail_nums,retail_xpnums,retail_spnums)    
SELECT b.depot_id,a.clothing_id,sum(a.nums) AS retail_nums,sum(a.x_price*a.nums) AS retail_xpnums,sum(a.s_price *a.nums) AS retail_spnums
FROM dbo.u_retailsub a with(nolock)  
INNER JOIN dbo.b_clothing c with(nolock) ON a.clothing_id=c.id 
INNER JOIN dbo.u_retail b with(nolock) ON a.code=b.id 
WHERE b.sure>=1 and b.sure_date between @filter_begdate and @filter_enddate
AND EXISTS (SELECT 1 FROM #dpt t1 WHERE b.depot_id = t1.id)
AND EXISTS (SELECT 1 FROM #sty t2 WHERE c.style_id = t2.id)
GROUP BY b.depot_id,a.clothing_id                       

--按SKU汇总数据
IF OBJECT_ID('tempdb..#tmphz_numssub') <> 0 DROP TABLE #tmphz_numssub;
SELECT depot_id,clothing_id,SUM(qm_kc) AS qm_kc,SUM(qm_zt) AS qm_zt,SUM(retail_nums) AS retail_nums,SUM(retail_xpnums) AS retail_xpnums,SUM(retail_spnums) AS retail_spnums
into #tmphz_numssub
FROM #tmphz_nums
GROUP BY depot_id,clothing_id

--按款色汇总数据
IF OBJECT_ID('tempdb..#tmphz_nums_skc') <> 0 DROP TABLE #tmphz_nums_skc;
SELECT a.depot_id,b.clothingid,b.style_id,b.color_id,b.size_id,SUM(qm_kc) as qm_kc,SUM(qm_zt) AS qm_zt,ISNULL(SUM(qm_kc),0) + ISNULL(SUM(qm_zt),0) AS kc_nums,SUM(retail_nums) as retail_nums,SUM(retail_xpnums) as retail_xpnums,SUM(retail_spnums) AS retail_spnums
INTO #tmphz_nums_skc
FROM #tmphz_numssub a 
INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
GROUP BY a.depot_id,b.clothingid,b.style_id,b.color_id,b.size_id

DELETE FROM #tmphz_nums_skc WHERE ISNULL(qm_kc,0) = 0 AND ISNULL(qm_zt,0) = 0 AND ISNULL(retail_nums,0) = 0 AND ISNULL(retail_xpnums,0) = 0 AND ISNULL(retail_spnums,0) = 0

--汇总呈现数据
SELECT ROW_NUMBER()OVER(ORDER BY e.merchantid,d.depotid,b.styleid,c.colorid,size.showorder,size.sizeid) AS xhao, 
       e.merchantid,e.s_name AS merchant_s_name,d.depotid,d.s_name AS depot_s_name,d.st_level,a.clothingid,
       b.styleid,c.colorid,c.colorname,size.sizeid ,
       b.s_name AS style_s_name,b.st_price,
       b.st_year,b.st_month,b.st_type, b.st_pitch,b.st_sex,
       b.st_xl,b.st_patern,b.st_selltype,b.st_xz,b.st_dl,
       supp.s_name AS supplier_s_name,b.x_price,b.j_cost,b.h_cost,
       a.retail_nums,a.retail_xpnums,a.retail_spnums,b.j_cost*a.retail_nums AS retail_jcnums,
       b.h_cost*a.retail_nums AS retail_hcnums,
       a.kc_nums,a.kc_nums*b.x_price AS kc_xpnums,a.kc_nums*b.j_cost AS kc_jcnums,a.kc_nums*b.h_cost AS kc_hcnums
INTO @@temptable
FROM #tmphz_nums_skc a 
INNER JOIN dbo.b_style b ON a.style_id=b.id
INNER JOIN dbo.b_color c ON a.color_id=c.id
INNER JOIN dbo.b_size size ON a.size_id=size.id
INNER JOIN dbo.b_depot d ON a.depot_id=d.id
INNER JOIN dbo.b_merchant e ON d.parentid=e.id
LEFT JOIN dbo.b_supplier supp ON b.supplier_id=supp.id
ORDER BY e.merchantid,e.s_name,d.depotid
            ");

            // The end date limits the stock and transit balances, while the begin and end dates
            // together bound confirmed sales (sure>=1).
            string filter_begdate = p.Get("filter_begdate").Value;
            string filter_enddate = p.Get("filter_enddate").Value;

            // Binds the two dates by the same names the appended SQL uses.
            sb.Execute(new { filter_begdate = filter_begdate, filter_enddate = filter_enddate });

            // Callers read the filled table back through this name.
            return sb.TableName;
        }


        /// <summary>
        /// SKU-level variant that extends GetStyleInfo2. Besides stock, optional transit and sales
        /// it reports receipts (jh_nums), returns (th_nums), a quantity-weighted settlement price
        /// (fcalcprice), its amount (sxnums) and an average discount, all held as extra NULL-filled
        /// columns of #tmphz_nums.
        /// </summary>
        public string GetStyleInfo5(DbReport db, CloudParamEntity p)
        {
            var sb = new SqlBuilderEntity(db);

            // Style and depot permissions are appended first because every later block, including
            // the receipt and return blocks, filters through #sty and #dpt.
            sb.AddPowerStyle(p);//款式权限
            sb.AddPowerDepot(p);//机构权限
             

            //按尺码统计数量
            sb.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#tmphz_nums') <> 0 DROP TABLE #tmphz_nums;
CREATE TABLE #tmphz_nums
(
    depot_id  bigint,
    clothing_id bigint,
    qm_kc int,
    qm_zt int,
    jh_nums int,
    th_nums int,
    retail_nums int ,
    fcalcprice numeric(18,6),
    sxnums numeric(18,6),
    discount numeric(18,6),
    retail_xpnums numeric(18,6),
    retail_spnums numeric(18,6)
)

--取库存
INSERT INTO #tmphz_nums(depot_id,clothing_id,qm_kc)     
SELECT a.depot_id,a.clothing_id,sum(a.io_type * a.nums) AS qm_kc
FROM dbo.view_stock_records a 
INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id 
where a.byjxc=1  
		and a.sure_date<=@filter_enddate
		and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)
		and exists(SELECT 1 FROM #sty t2 where b.style_id=t2.id)
GROUP BY a.depot_id,a.clothing_id

DELETE FROM #tmphz_nums where qm_kc=0");


            // Receipts sum nums for stock records with formtype in (5,7,9), and returns sum those
            // with formtype in (10,6,8), both up to @filter_enddate. Each sums plain nums without
            // the io_type sign used for qm_kc. Each DELETE follows its own INSERT and only affects
            // those rows, since the column is NULL everywhere else.
            sb.Sql.AppendLine(@"
--取进货数量(进货数量=发货收货+调拨收货+跨区调拨收货（不按时间控制，统计所有）正数显示)
INSERT INTO #tmphz_nums(depot_id,clothing_id,jh_nums)     
SELECT a.depot_id,a.clothing_id,sum(a.nums) AS jh_nums
FROM dbo.view_stock_records a 
INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id 
where a.byjxc=1 and a.formtype IN(5,7,9)  
		and a.sure_date<=@filter_enddate
		and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)
		and exists(SELECT 1 FROM #sty t2 where b.style_id=t2.id)
GROUP BY a.depot_id,a.clothing_id

DELETE FROM #tmphz_nums where jh_nums=0

--取退货数量(退货数量=退货发货+调拨发货+跨区调拨发货（不按时间控制，统计所有） 正数显示)
INSERT INTO #tmphz_nums(depot_id,clothing_id,th_nums)     
SELECT a.depot_id,a.clothing_id,sum(a.nums) AS th_nums
FROM dbo.view_stock_records a 
INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id 
where a.byjxc=1 and a.formtype IN(10,6,8) 
		and a.sure_date<=@filter_enddate
		and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)
		and exists(SELECT 1 FROM #sty t2 where b.style_id=t2.id)
GROUP BY a.depot_id,a.clothing_id

DELETE FROM #tmphz_nums where th_nums=0
");




            #region 在途
            // Optional transit block. Leaving it out leaves qm_zt NULL, and kc_nums is then stock
            // alone.
            if (p.Get("filter_zt").ToBool())
            {
                // Adds unreceived transfers as of the end date. Its DELETE on qm_zt=0 touches only
                // these new rows.
                sb.Sql.AppendLine(@"--取在途
INSERT INTO #tmphz_nums(depot_id,clothing_id,qm_zt)  
SELECT depot_id,clothing_id,SUM(a.nums) AS zt_nums
FROM dbo.view_stock_transport a,dbo.b_clothing b
WHERE a.clothing_id = b.id 
AND EXISTS(SELECT 1 FROM #dpt t1 WHERE a.depot_id = t1.id)
AND EXISTS(SELECT 1 FROM #sty t2 WHERE  b.style_id = t2.id)
AND a.sure_date <= @filter_enddate
AND (a.get_sure = 0 OR a.getsure_date > @filter_enddate)
GROUP BY a.depot_id,a.clothing_id;

DELETE FROM #tmphz_nums where qm_zt=0");
            }
            #endregion

            // fcalcprice is the quantity-weighted price per depot and SKU: 2 units at 100 and 1 at
            // 70 give (200+70)/3 = 90. The CASE returns 0 when the quantities sum to 0 instead of
            // dividing. discount is a plain AVG over sale lines, not weighted by quantity. The
            // later groupings take AVG of fcalcprice and discount, which skips the NULLs on stock,
            // transit, receipt and return rows. The all-zero DELETE tests stock, transit and sales
            // only, not jh_nums or th_nums.
            sb.Sql.AppendLine(@"
--取销售 
INSERT INTO #tmphz_nums(depot_id,clothing_id,retail_nums,fcalcprice,sxnums,discount,retail_xpnums,retail_spnums)    
SELECT b.depot_id,a.clothing_id,sum(a.nums) AS retail_nums,
(CASE WHEN ISNULL(SUM(a.nums),0)=0 THEN 0 ELSE SUM(a.fcalcprice*a.nums)/SUM(a.nums) END) AS fcalcprice,
sum(a.fcalcprice*a.nums) AS sxnums,AVG(a.discount) AS discount,sum(a.x_price*a.nums) AS retail_xpnums,sum(a.s_price *a.nums) AS retail_spnums
FROM dbo.u_retailsub a with(nolock)  
INNER JOIN dbo.b_clothing c with(nolock) ON a.clothing_id=c.id 
INNER JOIN dbo.u_retail b with(nolock) ON a.code=b.id 
WHERE b.sure>=1 and b.sure_date between @filter_begdate and @filter_enddate
AND EXISTS (SELECT 1 FROM #dpt t1 WHERE b.depot_id = t1.id)
AND EXISTS (SELECT 1 FROM #sty t2 WHERE c.style_id = t2.id)
GROUP BY b.depot_id,a.clothing_id                       

--按SKU汇总数据
IF OBJECT_ID('tempdb..#tmphz_numssub') <> 0 DROP TABLE #tmphz_numssub;
SELECT depot_id,clothing_id,SUM(qm_kc) AS qm_kc,SUM(qm_zt) AS qm_zt,SUM(retail_nums) AS retail_nums,AVG(fcalcprice) AS fcalcprice,SUM(sxnums) AS sxnums,AVG(discount) AS discount,SUM(retail_xpnums) AS retail_xpnums,SUM(retail_spnums) AS retail_spnums,SUM(jh_nums) AS jh_nums,SUM(th_nums) AS th_nums
into #tmphz_numssub
FROM #tmphz_nums
GROUP BY depot_id,clothing_id

--按款色汇总数据
IF OBJECT_ID('tempdb..#tmphz_nums_skc') <> 0 DROP TABLE #tmphz_nums_skc;
SELECT a.depot_id,b.clothingid,b.style_id,b.color_id,b.size_id,SUM(qm_kc) as qm_kc,SUM(qm_zt) AS qm_zt,ISNULL(SUM(qm_kc),0) + ISNULL(SUM(qm_zt),0) AS kc_nums,SUM(retail_nums) as retail_nums,AVG(fcalcprice) AS fcalcprice,SUM(sxnums) AS sxnums,AVG(discount) AS discount,SUM(retail_xpnums) as retail_xpnums,SUM(retail_spnums) AS retail_spnums,SUM(jh_nums) AS jh_nums,SUM(th_nums) AS th_nums
INTO #tmphz_nums_skc
FROM #tmphz_numssub a 
INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
GROUP BY a.depot_id,b.clothingid,b.style_id,b.color_id,b.size_id

DELETE FROM #tmphz_nums_skc WHERE ISNULL(qm_kc,0) = 0 AND ISNULL(qm_zt,0) = 0 AND ISNULL(retail_nums,0) = 0 AND ISNULL(retail_xpnums,0) = 0 AND ISNULL(retail_spnums,0) = 0

--汇总呈现数据
SELECT ROW_NUMBER()OVER(ORDER BY e.merchantid,d.depotid,b.styleid,c.colorid,size.showorder,size.sizeid) AS xhao, 
       e.merchantid,e.s_name AS merchant_s_name,d.depotid,d.s_name AS depot_s_name,d.st_level,a.clothingid,
       b.styleid,c.colorid,c.colorname,size.sizeid ,
       b.s_name AS style_s_name,b.st_price,
       b.st_year,b.st_month,b.st_type, b.st_pitch,b.st_sex,
       b.st_xl,b.st_patern,b.st_selltype,b.st_xz,b.st_dl,
       supp.s_name AS supplier_s_name,b.x_price,b.j_cost,b.h_cost,
       a.retail_nums,a.fcalcprice,a.sxnums,a.discount,a.retail_xpnums,a.retail_spnums,b.j_cost*a.retail_nums AS retail_jcnums,
       b.h_cost*a.retail_nums AS retail_hcnums,
       a.kc_nums,a.kc_nums*b.x_price AS kc_xpnums,a.kc_nums*b.j_cost AS kc_jcnums,a.kc_nums*b.h_cost AS kc_hcnums,a.jh_nums,a.th_nums
INTO @@temptable
FROM #tmphz_nums_skc a 
INNER JOIN dbo.b_style b ON a.style_id=b.id
INNER JOIN dbo.b_color c ON a.color_id=c.id
INNER JOIN dbo.b_size size ON a.size_id=size.id
INNER JOIN dbo.b_depot d ON a.depot_id=d.id
INNER JOIN dbo.b_merchant e ON d.parentid=e.id
LEFT JOIN dbo.b_supplier supp ON b.supplier_id=supp.id
ORDER BY e.merchantid,e.s_name,d.depotid
            ");

            // Dates come from the filter parameters as strings, as in the other variants.
            string filter_begdate = p.Get("filter_begdate").Value;
            string filter_enddate = p.Get("filter_enddate").Value;

            // Binds the dates used by the stock, receipt, return, transit and sales blocks.
            sb.Execute(new { filter_begdate = filter_begdate, filter_enddate = filter_enddate });

            // The output table also carries fcalcprice, sxnums, discount, jh_nums and th_nums for
            // the caller.
            return sb.TableName;
        }


        /// <summary>
        /// 查询临时表中的全部数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public DbArray GetDataSource(DbReport db, string tablename)
        {
            // Returns every row of the named table. tablename goes into the statement text exactly
            // as given, because a table name cannot be sent as a query parameter, and the empty
            // anonymous object supplies no parameters.
            return db.Query("select * from " + tablename, new { });
        }





        //总计
        public DbArray GetDataSource1(DbReport db, string tablename, int days)
        {
            // Rolls up by merchant_s_name only. GROUPING gives flag 0 on each merchant row and 1
            // on the single grand-total row, which is labeled '总计' and sorted last by ORDER BY
            // flag. Both percentages divide by that grand-total row, so a merchant with sales of
            // 250 out of 1000 gets retail_amt_percentage 25.00. NULLIF turns a zero denominator
            // into NULL, so the column becomes NULL instead of raising a divide-by-zero error.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;
select 
a.merchant_s_name,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
GROUPING(a.merchant_s_name) AS flag,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by a.merchant_s_name with rollup
CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN #temp.flag=1 THEN '总计'
ELSE #temp.merchant_s_name END AS merchant_s_name,
#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额
cast(#temp.sum_retail_spsums/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=1),0)*100 AS DECIMAL(18,2)) AS retail_amt_percentage, --销售额占比
#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本
cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=1),0)*100 AS DECIMAL(18,2)) AS kc_cost_percentage, --库存成本占比
#temp.sum_kc_xpsums,--库存吊牌金额
cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数
FROM #temp 
) a
ORDER BY a.flag;
", tablename, days);

            // The ratio columns follow one pattern. mll is (sales minus cost of sales) over sales:
            // 1000 and 600 give 40.00. discount is sales at s_price over sales at x_price:
            // 800/1000 gives 80.00. xhl is sold over sold plus stock: 30/(30+70) gives 30.00. dxl
            // is sold over stock: 30/70 gives 42.86. CONVERT(REAL, ...) forces floating-point
            // division before the cast rounds to two places.
            return db.Query(strsql, new { });
        }


        //销售分析
        public DbArray GetDataSource2(DbReport db, string tablename, int days)
        {
            // Rolls up by st_type. showorder comes from b_looksub rows with code 1007 matched on
            // the type name. Unmatched types and the total row, whose st_type is NULL, get
            // 88888888 and sort after matched types, and flag breaks the tie so the total comes
            // last. The total row is recognised by its NULL st_type and labeled '总计'.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;
select 
a.st_type,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
GROUPING(a.st_type) AS flag,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by a.st_type with rollup
CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
ISNULL(b.showorder,88888888) AS showorder,
case when #temp.st_type is null then '总计' else #temp.st_type end as st_type,
#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额
cast(#temp.sum_retail_spsums/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=1),0)*100 AS DECIMAL(18,2)) AS retail_amt_percentage, --销售额占比
#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本
cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=1),0)*100 AS DECIMAL(18,2)) AS kc_cost_percentage, --库存成本占比
#temp.sum_kc_xpsums,--库存吊牌金额
cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数
FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
) a
ORDER BY a.showorder,a.flag;

", tablename, days);

            // Turnover days put days into {1}: stock over sales, times days. 70 units on hand
            // after 30 sold over a 30-day period give kc_nums_zzts 70. retail_stylecolor_nums and
            // stock_stylecolor_nums count distinct styleid+colorid keys among rows with nonzero
            // sales or nonzero stock; the CASE yields NULL otherwise, and COUNT(DISTINCT) skips
            // NULLs.
            return db.Query(strsql, new { });
        }

        //销售分析（按店铺）
        public DbArray GetDataSource2ext(DbReport db, string tablename, int days)
        {
            // Rolls up by depot, then type. flag1 and flag2 are the GROUPING bits and flag is
            // their sum: detail rows are 0/0, depot subtotals 0/1 (labeled name+'-汇总'), and the
            // grand total 1/1 ('总计'). Detail rows take their share of their own depot's subtotal,
            // matched on depot_s_name; subtotals and the total are measured against the grand
            // total. Type sales of 200 in a depot totalling 500 give 40.00, and that 500 against
            // 2000 overall gives 25.00.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;
select 
GROUPING(a.depot_s_name)+GROUPING(a.st_type) AS flag,
GROUPING(a.depot_s_name) AS flag1,
GROUPING(a.st_type) AS flag2,
MAX(a.depotid) AS depotid,
MAX(a.depot_s_name) AS depot_s_name,
a.st_type,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by a.depot_s_name,a.st_type with rollup
CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
ISNULL(b.showorder,88888888) AS showorder,

#temp.depotid,

CASE WHEN (#temp.flag1=1 AND #temp.flag2=1) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag2=1) THEN #temp.depot_s_name+'-汇总'
ELSE #temp.depot_s_name END AS depot_s_name,--店铺名称

#temp.st_type,--种类
#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,

--销售额占比
CASE 
WHEN (#temp.flag1=0 AND #temp.flag2=0)THEN cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.depot_s_name=#temp.depot_s_name and aa.flag1=0 AND aa.flag2=1),0)*100 AS DECIMAL(18,2))
ELSE cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag1=1 AND aa.flag2=1),0)*100 AS DECIMAL(18,2)) 
END AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
CASE 
WHEN (#temp.flag1=0 AND #temp.flag2=0) THEN cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.depot_s_name=#temp.depot_s_name and aa.flag1=0 AND aa.flag2=1),0)*100 AS DECIMAL(18,2))
ELSE cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag1=1 AND aa.flag2=1),0)*100 AS DECIMAL(18,2)) 
END AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
) a
ORDER BY a.depotid,a.showorder,a.flag;

", tablename, days);

            // Sorted by depotid, type showorder, then flag. MAX(depotid) gives each depot subtotal
            // its depot's id, and its NULL st_type maps to showorder 88888888, so it follows that
            // depot's type rows. The grand total takes the largest depotid in the table and lands
            // at the end of the last depot's block, after its subtotal by flag.
            return db.Query(strsql, new { });
        }

        //杯型
        public DbArray GetDataSource3(DbReport db, string tablename, int days)
        {
            // Two-level rollup by st_type, then st_pitch: flag 0 is detail, 1 a type subtotal
            // (labeled st_type+'-汇总'), 2 the grand total ('总计'). Both percentages divide by the
            // single flag=2 row. Type order comes from b_looksub code 1007 and pitch order from
            // code 1009.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;
select 
GROUPING(a.st_type)+GROUPING(a.st_pitch) AS flag,
GROUPING(a.st_type) AS flag1,
GROUPING(a.st_pitch) AS flag2,
a.st_type,
a.st_pitch,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by a.st_type,a.st_pitch with rollup
CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(c.showorder,88888888) AS showorder2,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag1=1 AND #temp.flag2=1) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag2=1) THEN #temp.st_type+'-汇总'
ELSE #temp.st_type END AS st_type,

#temp.st_pitch,
#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=2),0)*100 AS DECIMAL(18,2)) 
AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=2),0)*100 AS DECIMAL(18,2)) 
AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_pitch=c.name AND c.code=1009) 
) a
ORDER BY a.showorder1,a.showorder2,a.flag;


", tablename, days);

            // Sorted by type order, pitch order, then flag. A type subtotal has NULL st_pitch, so
            // its showorder2 is 88888888 and it follows the type's detail rows. The grand total
            // has both orders at 88888888 and flag 2, so it ends the list.
            return db.Query(strsql, new { });
        }


        //杯型（按店铺）
        public DbArray GetDataSource3ext(DbReport db, string tablename, int days)
        {
            // Three-level rollup by depot, type and pitch, so flag runs from 0 to 3, and 3 appears
            // only on the grand total. Depot subtotals (flags 0,1,1) get '-汇总', and type subtotals
            // inside a depot (flag2 0, flag3 1) get '-小计'. Detail rows take their sales share of
            // their depot's subtotal, other rows of the grand total. Under ROLLUP a rolled-up
            // column forces every later one to be rolled up, so the flag1=1 AND flag2=1 filter in
            // the stock-cost share matches only the grand total.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;
select 
GROUPING(a.depot_s_name)+GROUPING(a.st_type)+GROUPING(a.st_pitch) AS flag,
GROUPING(a.depot_s_name) AS flag1,
GROUPING(a.st_type) AS flag2,
GROUPING(a.st_pitch) AS flag3,
MAX(a.depotid) AS depotid,
a.depot_s_name,
a.st_type,
a.st_pitch,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by a.depot_s_name,a.st_type,a.st_pitch with rollup
CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.flag3,
#temp.depotid,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(c.showorder,88888888) AS showorder2,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag=3) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag2=1 AND #temp.flag3=1) THEN (#temp.depot_s_name+'-汇总')
ELSE #temp.depot_s_name END AS depot_s_name,

CASE WHEN (#temp.flag2=0 AND #temp.flag3=1) THEN #temp.st_type+'-小计'
ELSE #temp.st_type END AS st_type,

#temp.st_pitch,

#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
CASE 
WHEN (#temp.flag2=0 AND #temp.flag3=0)THEN cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.depot_s_name=#temp.depot_s_name and aa.flag1=0 and aa.flag2=1 AND aa.flag3=1),0)*100 AS DECIMAL(18,2))
ELSE cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=3),0)*100 AS DECIMAL(18,2)) 
END AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
CASE 
WHEN (#temp.flag2=0 AND #temp.flag3=0) THEN cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.depot_s_name=#temp.depot_s_name and aa.flag1=0 and aa.flag2=1 AND aa.flag3=1),0)*100 AS DECIMAL(18,2))
ELSE cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag1=1 AND aa.flag2=1),0)*100 AS DECIMAL(18,2)) 
END AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_pitch=c.name AND c.code=1009) 
) a
ORDER BY a.depotid, a.showorder1,a.showorder2,a.flag;


", tablename, days);

            // Sorted by depotid first, then type and pitch order, then flag, so each depot's
            // detail, type subtotals and depot subtotal stay together.
            return db.Query(strsql, new { });
        }


        //杯型（按月份）
        public DbArray GetDataSource3ext_1(DbReport db, string tablename, int days)
        {
            // Three-level rollup by type, month and pitch, with month order from b_looksub code
            // 1002. Type subtotals (flags 0,1,1) are labeled '-汇总' and month subtotals within a
            // type (flag2 0, flag3 1) '-小计'. Detail rows take their share of their own type's
            // subtotal, matched on st_type; all other rows divide by the grand total, the flag=3
            // row.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;
select 
GROUPING(a.st_type)+GROUPING(a.st_month)+GROUPING(a.st_pitch) AS flag,
GROUPING(a.st_type) AS flag1,
GROUPING(a.st_month) AS flag2,
GROUPING(a.st_pitch) AS flag3,
a.st_type,
a.st_month,
a.st_pitch,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by a.st_type,a.st_month,a.st_pitch with rollup
CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.flag3,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(b1.showorder,88888888) AS showorder1_1,
ISNULL(c.showorder,88888888) AS showorder2,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag=3) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag2=1 AND #temp.flag3=1) THEN (#temp.st_type+'-汇总')
ELSE #temp.st_type END AS st_type,

CASE WHEN (#temp.flag2=0 AND #temp.flag3=1) THEN #temp.st_month+'-小计'
ELSE #temp.st_month END AS st_month,

#temp.st_pitch,

#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
CASE 
WHEN (#temp.flag2=0 AND #temp.flag3=0)THEN cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.st_type=#temp.st_type and aa.flag1=0 and aa.flag2=1 AND aa.flag3=1),0)*100 AS DECIMAL(18,2))
ELSE cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=3),0)*100 AS DECIMAL(18,2)) 
END AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
CASE 
WHEN (#temp.flag2=0 AND #temp.flag3=0) THEN cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.st_type=#temp.st_type and aa.flag1=0 and aa.flag2=1 AND aa.flag3=1),0)*100 AS DECIMAL(18,2))
ELSE cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag1=1 AND aa.flag2=1),0)*100 AS DECIMAL(18,2)) 
END AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp 
LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
LEFT JOIN F100.dbo.b_looksub b1 ON (#temp.st_month=b1.name AND b1.code=1002) 
LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_pitch=c.name AND c.code=1009) 
) a
ORDER BY a.showorder1,a.showorder1_1,a.showorder2,a.flag;


", tablename, days);

            // Sorted by type, month and pitch order, then flag. Because rolled-up columns are NULL
            // and map to 88888888, each subtotal follows the detail rows it sums.
            return db.Query(strsql, new { });
        }


        //类型章处理价
        public DbArray GetDataSource3ext_2(DbReport db, string tablename, int days)
        {
            // Two-level rollup by st_type, then st_xl, with st_xl order from b_looksub code 1004.
            // flag 1 rows are type subtotals labeled '-汇总' and the flag 2 row is the grand total.
            // Every percentage divides by that grand-total row, so a type's share is always of the
            // whole table.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;
select 
GROUPING(a.st_type)+GROUPING(a.st_xl) AS flag,
GROUPING(a.st_type) AS flag1,
GROUPING(a.st_xl) AS flag2,
a.st_type,
a.st_xl,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by a.st_type,a.st_xl with rollup
CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(c.showorder,88888888) AS showorder2,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag1=1 AND #temp.flag2=1) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag2=1) THEN #temp.st_type+'-汇总'
ELSE #temp.st_type END AS st_type,

#temp.st_xl,
#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=2),0)*100 AS DECIMAL(18,2)) 
AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=2),0)*100 AS DECIMAL(18,2)) 
AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_xl=c.name AND c.code=1004) 
) a
ORDER BY a.showorder1,a.showorder2,a.flag;


", tablename, days);

            // Sorted by type order, st_xl order, then flag. A type subtotal has NULL st_xl, takes
            // 88888888 and follows its detail rows.
            return db.Query(strsql, new { });
        }



        //类型章处理价（按性别）
        public DbArray GetDataSource3ext_3(DbReport db, string tablename, int days)
        {
            // Three-level rollup by type, sex and st_xl, with sex order from b_looksub code 1008.
            // Type subtotals are labeled '-汇总' and sex subtotals within a type '-小计'. Detail rows
            // take their share of their own type's subtotal; other rows use the grand total. The
            // cost-share filter flag1=1 AND flag2=1 matches only the grand total under ROLLUP.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;
select 
GROUPING(a.st_type)+GROUPING(a.st_sex)+GROUPING(a.st_xl) AS flag,
GROUPING(a.st_type) AS flag1,
GROUPING(a.st_sex) AS flag2,
GROUPING(a.st_xl) AS flag3,
a.st_type,
a.st_sex,
a.st_xl,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by a.st_type,a.st_sex,a.st_xl with rollup
CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.flag3,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(b1.showorder,88888888) AS showorder1_1,
ISNULL(c.showorder,88888888) AS showorder2,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag=3) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag2=1 AND #temp.flag3=1) THEN (#temp.st_type+'-汇总')
ELSE #temp.st_type END AS st_type,

CASE WHEN (#temp.flag2=0 AND #temp.flag3=1) THEN #temp.st_sex+'-小计'
ELSE #temp.st_sex END AS st_sex,

#temp.st_xl,

#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
CASE 
WHEN (#temp.flag2=0 AND #temp.flag3=0)THEN cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.st_type=#temp.st_type and aa.flag1=0 and aa.flag2=1 AND aa.flag3=1),0)*100 AS DECIMAL(18,2))
ELSE cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=3),0)*100 AS DECIMAL(18,2)) 
END AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
CASE 
WHEN (#temp.flag2=0 AND #temp.flag3=0) THEN cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.st_type=#temp.st_type and aa.flag1=0 and aa.flag2=1 AND aa.flag3=1),0)*100 AS DECIMAL(18,2))
ELSE cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag1=1 AND aa.flag2=1),0)*100 AS DECIMAL(18,2)) 
END AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp 
LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
LEFT JOIN F100.dbo.b_looksub b1 ON (#temp.st_sex=b1.name AND b1.code=1008) 
LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_xl=c.name AND c.code=1004) 
) a
ORDER BY a.showorder1,a.showorder1_1,a.showorder2,a.flag;


", tablename, days);

            // Sorted by type order, sex order, st_xl order, then flag.
            return db.Query(strsql, new { });
        }



        //类型月份（按店铺）
        public DbArray GetDataSource3ext_4(DbReport db, string tablename, int days)
        {
            // Three-level rollup by depot, type and month. flag 3 marks the grand total, depot
            // subtotals get '-汇总' and type subtotals within a depot '-小计'. Detail rows are
            // measured against their depot's subtotal, found by depot_s_name with flags 0,1,1;
            // everything else against the grand total.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;
select 
GROUPING(a.depot_s_name)+GROUPING(a.st_type)+GROUPING(a.st_month) AS flag,
GROUPING(a.depot_s_name) AS flag1,
GROUPING(a.st_type) AS flag2,
GROUPING(a.st_month) AS flag3,
MAX(a.depotid) AS depotid,
a.depot_s_name,
a.st_type,
a.st_month,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by a.depot_s_name,a.st_type,a.st_month with rollup
CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.flag3,
#temp.depotid,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(c.showorder,88888888) AS showorder2,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag=3) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag2=1 AND #temp.flag3=1) THEN (#temp.depot_s_name+'-汇总')
ELSE #temp.depot_s_name END AS depot_s_name,

CASE WHEN (#temp.flag2=0 AND #temp.flag3=1) THEN #temp.st_type+'-小计'
ELSE #temp.st_type END AS st_type,

#temp.st_month,

#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
CASE 
WHEN (#temp.flag2=0 AND #temp.flag3=0)THEN cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.depot_s_name=#temp.depot_s_name and aa.flag1=0 and aa.flag2=1 AND aa.flag3=1),0)*100 AS DECIMAL(18,2))
ELSE cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=3),0)*100 AS DECIMAL(18,2)) 
END AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
CASE 
WHEN (#temp.flag2=0 AND #temp.flag3=0) THEN cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.depot_s_name=#temp.depot_s_name and aa.flag1=0 and aa.flag2=1 AND aa.flag3=1),0)*100 AS DECIMAL(18,2))
ELSE cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag1=1 AND aa.flag2=1),0)*100 AS DECIMAL(18,2)) 
END AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_month=c.name AND c.code=1002) 
) a
ORDER BY a.depotid, a.showorder1,a.showorder2,a.flag;


", tablename, days);

            // Sorted by depotid, type order, month order, then flag. MAX(depotid) keeps each
            // depot's subtotals inside its own block.
            return db.Query(strsql, new { });
        }

        //年份
        public DbArray GetDataSource4(DbReport db, string tablename, int days)
        {
            // Three-level rollup by type, year and merchant, with year order from b_looksub code
            // 1001. Type subtotals (flags 0,1,1) and year subtotals within a type (flags 0,0,1)
            // both get '-汇总'. Each percentage divides by the flag=3 grand total, so a type with
            // sales of 300 out of 1200 shows 25.00.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;
select 
GROUPING(a.st_type)+GROUPING(a.st_year)+GROUPING(a.merchant_s_name) AS flag,
GROUPING(a.st_type) AS flag1,
GROUPING(a.st_year) AS flag2,
GROUPING(a.merchant_s_name) AS flag3,
a.st_type,
a.st_year,
a.merchant_s_name,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by a.st_type,a.st_year,a.merchant_s_name with rollup
CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.flag3,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(c.showorder,88888888) AS showorder2,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag=3) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag2=1 AND #temp.flag3=1) THEN #temp.st_type+'-汇总'
ELSE #temp.st_type END AS st_type,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=1) THEN #temp.st_year+'-汇总'
ELSE #temp.st_year END AS st_year,

#temp.merchant_s_name,
#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=3),0)*100 AS DECIMAL(18,2)) 
AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=3),0)*100 AS DECIMAL(18,2)) 
AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
 LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_year=c.name AND c.code=1001) 
) a
ORDER BY a.showorder1,a.showorder2,a.flag;


", tablename, days);

            // Sorted by type order, year order, then flag. Merchant rows inside one year share
            // both orders and flag 0, so the ORDER BY leaves their relative order open.
            return db.Query(strsql, new { });
        }

        //年份(增加按店铺)
        public DbArray GetDataSource4ext(DbReport db, string tablename, int days)
        {
            // Four-level rollup by type, year, merchant and depot, with flag 4 only on the grand
            // total. The type-subtotal label tests flag2=1 and flag3=1, which under ROLLUP already
            // implies flag4=1. Year subtotals (flag2 0, flag3 1, flag4 1) and merchant subtotals
            // (flag3 0, flag4 1) get '-小计'. Both percentages divide by the flag=4 row.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;
select 
GROUPING(a.st_type)+GROUPING(a.st_year)+GROUPING(a.merchant_s_name)+GROUPING(a.depot_s_name) AS flag,
GROUPING(a.st_type) AS flag1,
GROUPING(a.st_year) AS flag2,
GROUPING(a.merchant_s_name) AS flag3,
GROUPING(a.depot_s_name) AS flag4,
a.st_type,
a.st_year,
a.merchant_s_name,
MAX(a.depotid) AS depotid,
a.depot_s_name,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by a.st_type,a.st_year, a.merchant_s_name,a.depot_s_name with rollup

CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.flag3,
#temp.flag4,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(c.showorder,88888888) AS showorder2,
#temp.depotid,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag=4) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag2=1 AND #temp.flag3=1 AND #temp.flag3=1) THEN (#temp.st_type+'-汇总')
ELSE #temp.st_type END AS st_type,

CASE WHEN (#temp.flag2=0 AND #temp.flag3=1 AND #temp.flag4=1) THEN #temp.st_year+'-小计'
ELSE #temp.st_year END AS st_year,

CASE WHEN (#temp.flag2=0 AND #temp.flag3=0 AND #temp.flag4=1) THEN #temp.merchant_s_name+'-小计'
ELSE #temp.merchant_s_name END AS merchant_s_name,

#temp.depot_s_name,

#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=4),0)*100 AS DECIMAL(18,2)) 
AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=4),0)*100 AS DECIMAL(18,2)) 
AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
 LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_year=c.name AND c.code=1001) 
) a
ORDER BY  a.showorder1,a.showorder2,a.depotid,a.flag;

", tablename, days);

            // Sorted by type order, year order, depotid, then flag. MAX(depotid) places each
            // merchant subtotal beside that merchant's highest depot id.
            return db.Query(strsql, new { });
        }


        //月份
        public DbArray GetDataSource5(DbReport db, string tablename, int days)
        {
            // Three-level rollup by type, merchant and month. MAX(merchantid) gives every row,
            // including subtotals, a merchant id to sort by. Type subtotals and merchant subtotals
            // within a type both get '-汇总', and percentages use the flag=3 grand total.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;
select 
GROUPING(a.st_type)+GROUPING(a.merchant_s_name)+GROUPING(a.st_month) AS flag,
GROUPING(a.st_type) AS flag1,
GROUPING(a.merchant_s_name) AS flag2,
GROUPING(a.st_month) AS flag3,
MAX(a.merchantid) AS merchantid,
a.st_type,
a.merchant_s_name,
a.st_month,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by a.st_type,a.merchant_s_name,a.st_month with rollup
CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.flag3,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(c.showorder,88888888) AS showorder2,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
#temp.merchantid,

CASE WHEN (#temp.flag=3) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag2=1 AND #temp.flag3=1) THEN #temp.st_type+'-汇总'
ELSE #temp.st_type END AS st_type,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=1) THEN #temp.merchant_s_name+'-汇总'
ELSE #temp.merchant_s_name END AS merchant_s_name,
#temp.st_month,

#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=3),0)*100 AS DECIMAL(18,2)) 
AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=3),0)*100 AS DECIMAL(18,2)) 
AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
 LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_month=c.name AND c.code=1002) 
) a
ORDER BY  a.showorder1,a.merchantid, a.showorder2,a.flag;


", tablename, days);

            // Sorted by type order, merchantid, month order, then flag. A merchant subtotal has
            // NULL month, takes 88888888 and follows that merchant's months.
            return db.Query(strsql, new { });
        }

        //月份（增加按店铺）
        public DbArray GetDataSource5ext(DbReport db, string tablename, int days)
        {
            // Four-level rollup by merchant, depot, type and month. Merchant subtotals are labeled
            // '-汇总', and depot subtotals and type subtotals '-小计'. Sales share for rows that still
            // carry a type (flag3=0) uses the row of the same depot_s_name with flag2=0 and
            // flag3=1, which is that depot's subtotal; other rows use the flag=4 grand total.
            // Stock-cost share uses the depot denominator only when both flag2 and flag3 are 0.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;

select 
GROUPING(a.merchant_s_name)+GROUPING(a.depot_s_name)+GROUPING(a.st_type)+GROUPING(a.st_month) AS flag,

GROUPING(a.merchant_s_name) AS flag1,
GROUPING(a.depot_s_name) AS flag2,
GROUPING(a.st_type) AS flag3,
GROUPING(a.st_month) AS flag4,

MAX(a.merchantid) AS merchantid,
a.merchant_s_name,
MAX(a.depotid) AS depotid,
a.depot_s_name,
a.st_type,
a.st_month,

sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by  a.merchant_s_name,a.depot_s_name,a.st_type,a.st_month with rollup

CREATE INDEX IX_INDEX1 ON #temp(flag);
--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.flag3,
#temp.flag4,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(c.showorder,88888888) AS showorder2,
#temp.merchantid,
#temp.depotid,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag=4) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag2=1 AND #temp.flag3=1 AND #temp.flag4=1) THEN (#temp.merchant_s_name+'-汇总')
ELSE #temp.merchant_s_name END AS merchant_s_name,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=1 AND #temp.flag4=1) THEN #temp.depot_s_name+'-小计'
ELSE #temp.depot_s_name END AS depot_s_name,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=0 AND #temp.flag4=1) THEN #temp.st_type+'-小计'
ELSE #temp.st_type END AS st_type,

#temp.st_month,

#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
CASE WHEN (#temp.flag3=0) THEN cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE #temp.depot_s_name=aa.depot_s_name and aa.flag2=0 AND aa.flag3=1),0)*100 AS DECIMAL(18,2))
ELSE CAST(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=4),0)*100 AS DECIMAL(18,2)) 
END AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
CASE WHEN (#temp.flag2=0 AND #temp.flag3=0) THEN cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE #temp.depot_s_name=aa.depot_s_name and aa.flag2=0 AND aa.flag3=1),0)*100 AS DECIMAL(18,2)) 
ELSE CAST(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=4),0)*100 AS DECIMAL(18,2)) 
END AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
 LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_month=c.name AND c.code=1002) 
) a
ORDER BY  a.merchantid,a.depotid,a.showorder1,a.showorder2,a.flag;


", tablename, days);

            // Sorted by merchantid, depotid, type order, month order, then flag. MAX on both ids
            // keeps each subtotal inside the block it sums.
            return db.Query(strsql, new { });
        }

        //吊牌价
        public DbArray GetDataSource6(DbReport db, string tablename, int days)
        {
            // Four-level rollup by type, month, st_xz and st_xl, ordered through b_looksub codes
            // 1007, 1002, 1006 and 1004. Each of the first three levels gets a '-汇总' label when it
            // is the last column still grouped, for example flags 0,0,1,1 for a month subtotal.
            // Both percentages divide by the flag=4 grand total.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;

select 
GROUPING(a.st_type)+GROUPING(a.st_month)+GROUPING(a.st_xz)+GROUPING(a.st_xl) AS flag,
GROUPING(a.st_type) AS flag1,
GROUPING(a.st_month) AS flag2,
GROUPING(a.st_xz) AS flag3,
GROUPING(a.st_xl) AS flag4,
a.st_type,
a.st_month,
a.st_xz,
a.st_xl,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by a.st_type,a.st_month,a.st_xz,a.st_xl with rollup

CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.flag3,
#temp.flag4,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(c.showorder,88888888) AS showorder2,
ISNULL(d.showorder,88888888) AS showorder3,
ISNULL(e.showorder,88888888) AS showorder4,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag=4) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag2=1 AND #temp.flag3=1 AND #temp.flag4=1) THEN #temp.st_type+'-汇总'
ELSE #temp.st_type END AS st_type,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=1 AND #temp.flag4=1) THEN #temp.st_month+'-汇总'
ELSE #temp.st_month END AS st_month,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=0 AND #temp.flag4=1) THEN #temp.st_xz+'-汇总'
ELSE #temp.st_xz END AS st_xz,

#temp.st_xl,
#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=4),0)*100 AS DECIMAL(18,2)) 
AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=4),0)*100 AS DECIMAL(18,2)) 
AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_month=c.name AND c.code=1002) 
LEFT JOIN F100.dbo.b_looksub d ON (#temp.st_xz=d.name AND d.code=1006)
LEFT JOIN F100.dbo.b_looksub e ON (#temp.st_xl=e.name AND e.code=1004)
) a
ORDER BY a.showorder1,a.showorder2,a.showorder3,a.showorder4,a.flag;
", tablename, days);

            // Sorted by the four lookup orders, then flag. Rolled-up columns map to 88888888, so
            // each subtotal comes after the rows it covers.
            return db.Query(strsql, new { });
        }


        //吊牌价（按店铺）
        public DbArray GetDataSource6ext(DbReport db, string tablename, int days)
        {
            // Five-level rollup with depot in front of type, month, st_xz and st_xl, so flag 5 is
            // the grand total. The labels use the flag sum: flag1=0 with flag=4 means only the
            // depot is still grouped, giving the depot subtotal, and flag1=0, flag2=0 with flag=3
            // marks a type subtotal. Rows that still carry both depot and type are measured
            // against their depot subtotal; others against the grand total.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;

select 
GROUPING(a.depot_s_name)+GROUPING(a.st_type)+GROUPING(a.st_month)+GROUPING(a.st_xz)+GROUPING(a.st_xl) AS flag,
GROUPING(a.depot_s_name) AS flag1,
GROUPING(a.st_type) AS flag2,
GROUPING(a.st_month) AS flag3,
GROUPING(a.st_xz) AS flag4,
GROUPING(a.st_xl) AS flag5,
MAX(a.depotid) AS depotid,
a.depot_s_name,
a.st_type,
a.st_month,
a.st_xz,
a.st_xl,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums


INTO #temp
from {0} as a
group by a.depot_s_name,a.st_type,a.st_month,a.st_xz,a.st_xl with rollup

CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.flag3,
#temp.flag4,
#temp.flag5,
#temp.depotid,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(c.showorder,88888888) AS showorder2,
ISNULL(d.showorder,88888888) AS showorder3,
ISNULL(e.showorder,88888888) AS showorder4,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag=5) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag=4) THEN #temp.depot_s_name+'-汇总'
ELSE #temp.depot_s_name END AS depot_s_name,

CASE WHEN(#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag=3) THEN #temp.st_type+'-汇总'
ELSE #temp.st_type END AS st_type,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=0 AND #temp.flag4=1 AND #temp.flag5=1) THEN #temp.st_month+'-汇总'
ELSE #temp.st_month END AS st_month,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=0 AND #temp.flag4=0 AND #temp.flag5=1) THEN #temp.st_xz+'-汇总'
ELSE #temp.st_xz END AS st_xz,

#temp.st_xl,
#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
CASE WHEN (#temp.flag1=0 AND #temp.flag2=0) THEN cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.depot_s_name=#temp.depot_s_name and aa.flag=4 AND aa.flag1=0),0)*100 AS DECIMAL(18,2)) 
ELSE CAST(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=5),0)*100 AS DECIMAL(18,2)) 
END AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
CASE WHEN (#temp.flag1=0 AND #temp.flag2=0) THEN cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.depot_s_name=#temp.depot_s_name and aa.flag=4 AND aa.flag1=0),0)*100 AS DECIMAL(18,2)) 
ELSE cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=5),0)*100 AS DECIMAL(18,2)) 
END AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_month=c.name AND c.code=1002) 
LEFT JOIN F100.dbo.b_looksub d ON (#temp.st_xz=d.name AND d.code=1006)
LEFT JOIN F100.dbo.b_looksub e ON (#temp.st_xl=e.name AND e.code=1004)
) a
ORDER BY a.depotid,a.showorder1,a.showorder2,a.showorder3,a.showorder4,a.flag;
", tablename, days);

            // Sorted by depotid, the four lookup orders, then flag. MAX(depotid) keeps depot
            // subtotals in their depot's block.
            return db.Query(strsql, new { });
        }

        //单价
        public DbArray GetDataSource7(DbReport db, string tablename, int days)
        {
            // Four-level rollup by type, month, st_xl and x_price. x_price has no lookup order, so
            // price rows under one st_xl share showorder3 and flag and keep no fixed order among
            // themselves. Type, month and st_xl subtotals each get '-汇总', and percentages use the
            // flag=4 row.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;

select 
GROUPING(a.st_type)+GROUPING(a.st_month)+GROUPING(a.st_xl)+GROUPING(a.x_price) AS flag,
GROUPING(a.st_type) AS flag1,
GROUPING(a.st_month) AS flag2,
GROUPING(a.st_xl) AS flag3,
GROUPING(a.x_price) AS flag4,
a.st_type,
a.st_month,
a.st_xl,
a.x_price,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by a.st_type,a.st_month,a.st_xl,a.x_price with rollup

CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.flag3,
#temp.flag4,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(c.showorder,88888888) AS showorder2,
ISNULL(d.showorder,88888888) AS showorder3,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag=4) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag2=1 AND #temp.flag3=1 AND #temp.flag4=1) THEN #temp.st_type+'-汇总'
ELSE #temp.st_type END AS st_type,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=1 AND #temp.flag4=1) THEN #temp.st_month+'-汇总'
ELSE #temp.st_month END AS st_month,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=0 AND #temp.flag4=1) THEN #temp.st_xl+'-汇总'
ELSE #temp.st_xl END AS st_xl,

#temp.x_price,
#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=4),0)*100 AS DECIMAL(18,2)) 
AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=4),0)*100 AS DECIMAL(18,2)) 
AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_month=c.name AND c.code=1002) 
LEFT JOIN F100.dbo.b_looksub d ON (#temp.st_xl=d.name AND d.code=1004)
) a
ORDER BY a.showorder1,a.showorder2,a.showorder3,a.flag;

", tablename, days);

            // Sorted by type, month and st_xl order, then flag. The last rollup level is not in
            // the ORDER BY, so subtotals fall after their detail rows through flag alone.
            return db.Query(strsql, new { });
        }


        //单价（增加店铺）
        public DbArray GetDataSource7ext(DbReport db, string tablename, int days)
        {
            // Adds depot in front of the GetDataSource7 grouping, so flag 5 is the grand total.
            // The depot subtotal has flag1=0 with flag=4, and a type subtotal has flag1=0, flag2=0
            // with flag=3. Rows that still carry depot and type take their share of the depot
            // subtotal, matched on depot_s_name; the rest take it of the grand total.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;

select 
GROUPING(a.depot_s_name)+GROUPING(a.st_type)+GROUPING(a.st_month)+GROUPING(a.st_xl)+GROUPING(a.x_price) AS flag,
GROUPING(a.depot_s_name) AS flag1,
GROUPING(a.st_type) AS flag2,
GROUPING(a.st_month) AS flag3,
GROUPING(a.st_xl) AS flag4,
GROUPING(a.x_price) AS flag5,
MAX(a.depotid) AS depotid,
a.depot_s_name,
a.st_type,
a.st_month,
a.st_xl,
a.x_price,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums

INTO #temp
from {0} as a
group by a.depot_s_name,a.st_type,a.st_month,a.st_xl,a.x_price with rollup

CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.flag3,
#temp.flag4,
#temp.flag5,
#temp.depotid,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(c.showorder,88888888) AS showorder2,
ISNULL(d.showorder,88888888) AS showorder3,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag=5) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag=4) THEN #temp.depot_s_name+'-汇总'
ELSE #temp.depot_s_name END AS depot_s_name,

CASE WHEN(#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag=3) THEN #temp.st_type+'-汇总'
ELSE #temp.st_type END AS st_type,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=0 AND #temp.flag4=1 AND #temp.flag5=1) THEN #temp.st_month+'-汇总'
ELSE #temp.st_month END AS st_month,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=0 AND #temp.flag4=0 AND #temp.flag5=1) THEN #temp.st_xl+'-汇总'
ELSE #temp.st_xl END AS st_xl,

#temp.x_price,
#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
CASE WHEN (#temp.flag1=0 AND #temp.flag2=0) THEN cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.depot_s_name=#temp.depot_s_name and aa.flag=4 AND aa.flag1=0),0)*100 AS DECIMAL(18,2)) 
ELSE CAST(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=5),0)*100 AS DECIMAL(18,2)) 
END AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
CASE WHEN (#temp.flag1=0 AND #temp.flag2=0) THEN cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.depot_s_name=#temp.depot_s_name and aa.flag=4 AND aa.flag1=0),0)*100 AS DECIMAL(18,2)) 
ELSE cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=5),0)*100 AS DECIMAL(18,2)) 
END AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_month=c.name AND c.code=1002) 
LEFT JOIN F100.dbo.b_looksub d ON (#temp.st_xl=d.name AND d.code=1004)
) a
ORDER BY a.depotid,a.showorder1,a.showorder2,a.showorder3,a.flag;

", tablename, days);

            // Sorted by depotid, the three lookup orders, then flag.
            return db.Query(strsql, new { });
        }


        //机构
        public DbArray GetDataSource8(DbReport db, string tablename, int days)
        {
            // Two-level rollup by merchant, then depot, with no lookup join. flag 1 rows are
            // merchant subtotals labeled '-汇总' and the flag 2 row is the grand total. Both
            // percentages divide by that row, so a depot with stock cost 150 out of 600 shows
            // 25.00.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;

select 
GROUPING(a.merchant_s_name)+GROUPING(a.depot_s_name) AS flag,
GROUPING(a.merchant_s_name) AS flag1,
GROUPING(a.depot_s_name) AS flag2,

MAX(a.merchantid) AS merchantid,
a.merchant_s_name,
MAX(a.depotid) AS depotid,
a.depot_s_name,

sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by  a.merchant_s_name,a.depot_s_name with rollup

CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.merchantid,
#temp.depotid,

CASE WHEN (#temp.flag=2) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag2=1) THEN (#temp.merchant_s_name+'-汇总')
ELSE #temp.merchant_s_name END AS merchant_s_name,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
#temp.depot_s_name,

#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
CAST(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=2),0)*100 AS DECIMAL(18,2)) 
AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
CAST(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=2),0)*100 AS DECIMAL(18,2)) 
AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp
) a
ORDER BY  a.merchantid,a.depotid,a.flag;


", tablename, days);

            // Sorted by merchantid, depotid, then flag. A merchant subtotal takes the highest
            // depot id of that merchant through MAX, so it lands right after that depot's row,
            // with flag 1 after flag 0.
            return db.Query(strsql, new { });
        }


        //颜色
        public DbArray GetDataSource9(DbReport db, string tablename, int days)
        {
            // Groups by type and sku, where the derived table defines sku as styleid+colorid. Each
            // detail row therefore has one key, and its two distinct counts are 0 or 1.
            // style_s_name comes through MAX and is blanked on rows whose sku is NULL. Type
            // subtotals (flag1 0, flag 1) are labeled '-汇总', and percentages use the flag=2 grand
            // total.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;

select 
GROUPING(a.st_type)+GROUPING(a.sku) AS flag,
GROUPING(a.st_type) AS flag1,
GROUPING(a.sku) AS flag2,
a.st_type,
a.sku,
MAX(a.style_s_name) AS style_s_name,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums

INTO #temp
from (SELECT *,(styleid+colorid) AS sku FROM {0}) a
group by a.st_type,a.sku with rollup

CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
ISNULL(b.showorder,88888888) AS showorder,
CASE WHEN (#temp.flag=2) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag=1) THEN #temp.st_type+'-汇总'
ELSE #temp.st_type END AS st_type,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
#temp.sku,
CASE WHEN #temp.sku IS NULL THEN NULL ELSE #temp.style_s_name END AS style_s_name,

#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
CAST(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=2),0)*100 AS DECIMAL(18,2)) 
AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=2),0)*100 AS DECIMAL(18,2)) 
AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
) a
ORDER BY a.showorder,a.flag;

", tablename, days);

            // Sorted by type order, then flag. Sku rows within a type share showorder and flag, so
            // their relative order is left open.
            return db.Query(strsql, new { });
        }

        //颜色
        public DbArray GetDataSource9ext(DbReport db, string tablename, int days)
        {
            // Builds the same statement as GetDataSource9: a type-and-sku rollup with the same
            // labels, ratios and ordering.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;

select 
GROUPING(a.st_type)+GROUPING(a.sku) AS flag,
GROUPING(a.st_type) AS flag1,
GROUPING(a.sku) AS flag2,
a.st_type,
a.sku,
MAX(a.style_s_name) AS style_s_name,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums



INTO #temp
from (SELECT *,(styleid+colorid) AS sku FROM {0}) a
group by a.st_type,a.sku with rollup

CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
ISNULL(b.showorder,88888888) AS showorder,
CASE WHEN (#temp.flag=2) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag=1) THEN #temp.st_type+'-汇总'
ELSE #temp.st_type END AS st_type,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
#temp.sku,
CASE WHEN #temp.sku IS NULL THEN NULL ELSE #temp.style_s_name END AS style_s_name,

#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
CAST(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=2),0)*100 AS DECIMAL(18,2)) 
AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=2),0)*100 AS DECIMAL(18,2)) 
AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
) a
ORDER BY a.showorder,a.flag;

", tablename, days);

            // Returns the same row shape as GetDataSource9 for the given table and day count.
            return db.Query(strsql, new { });
        }

        //供应商
        public DbArray GetDataSource10(DbReport db, string tablename, int days)
        {
            // Three-level rollup by type, supplier and st_xl. supplier_s_name is both grouped and
            // returned through MAX, so rows where it is rolled up still carry a name, the largest
            // within the group, instead of NULL. Type subtotals (flag1 0, flag 2) and supplier
            // subtotals (flag1 0, flag2 0, flag 1) get '-汇总', and percentages use the flag=3 row.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;

select 
GROUPING(a.st_type)+GROUPING(a.supplier_s_name)+GROUPING(a.st_xl) AS flag,
GROUPING(a.st_type) AS flag1,
GROUPING(a.supplier_s_name) AS flag2,
GROUPING(a.st_xl) AS flag3,
a.st_type,
MAX(a.supplier_s_name) AS supplier_s_name,
a.st_xl,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums


INTO #temp
from {0} a
group by a.st_type,a.supplier_s_name,a.st_xl with rollup

CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.flag3,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(c.showorder,88888888) AS showorder2,
CASE WHEN (#temp.flag=3) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag=2) THEN #temp.st_type+'-汇总'
ELSE #temp.st_type END AS st_type,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag=1) THEN #temp.supplier_s_name+'-汇总'
ELSE #temp.supplier_s_name END AS supplier_s_name,

#temp.st_xl,

#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
CAST(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=3),0)*100 AS DECIMAL(18,2)) 
AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=3),0)*100 AS DECIMAL(18,2)) 
AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
 LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_xl=c.name AND c.code=1004) 
) a
ORDER BY a.showorder1,a.supplier_s_name,a.showorder2,a.flag;
", tablename, days);

            // Sorted by type order, supplier name, st_xl order, then flag.
            return db.Query(strsql, new { });
        }

        //供应商
        public DbArray GetDataSource10ext(DbReport db, string tablename, int days)
        {
            // Builds the same statement as GetDataSource10: a type, supplier and st_xl rollup with
            // the same labels and ordering.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;

select 
GROUPING(a.st_type)+GROUPING(a.supplier_s_name)+GROUPING(a.st_xl) AS flag,
GROUPING(a.st_type) AS flag1,
GROUPING(a.supplier_s_name) AS flag2,
GROUPING(a.st_xl) AS flag3,
a.st_type,
MAX(a.supplier_s_name) AS supplier_s_name,
a.st_xl,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums

INTO #temp
from {0} a
group by a.st_type,a.supplier_s_name,a.st_xl with rollup

CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.flag3,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(c.showorder,88888888) AS showorder2,
CASE WHEN (#temp.flag=3) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag=2) THEN #temp.st_type+'-汇总'
ELSE #temp.st_type END AS st_type,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag=1) THEN #temp.supplier_s_name+'-汇总'
ELSE #temp.supplier_s_name END AS supplier_s_name,

#temp.st_xl,

#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
CAST(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=3),0)*100 AS DECIMAL(18,2)) 
AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=3),0)*100 AS DECIMAL(18,2)) 
AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
 LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_xl=c.name AND c.code=1004) 
) a
ORDER BY a.showorder1,a.supplier_s_name,a.showorder2,a.flag;
", tablename, days);

            // Returns the same row shape as GetDataSource10.
            return db.Query(strsql, new { });
        }


        //商品类型
        public DbArray GetDataSource11(DbReport db, string tablename, int days)
        {
            // Five-level rollup by type, month, st_xz, st_xl and pitch, ordered through lookup
            // codes 1007, 1002, 1006, 1004 and 1009. The first four levels get '-汇总' when they are
            // the deepest grouped column, for example flags 0,0,0,0,1 for an st_xl subtotal. Both
            // percentages divide by the flag=5 grand total.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;

select 
GROUPING(a.st_type)+GROUPING(a.st_month)+GROUPING(a.st_xz)+GROUPING(a.st_xl)+GROUPING(a.st_pitch) AS flag,
GROUPING(a.st_type) AS flag1,
GROUPING(a.st_month) AS flag2,
GROUPING(a.st_xz) AS flag3,
GROUPING(a.st_xl) AS flag4,
GROUPING(a.st_pitch) AS flag5,
a.st_type,
a.st_month,
a.st_xz,
a.st_xl,
a.st_pitch,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {0} as a
group by a.st_type,a.st_month,a.st_xz,a.st_xl,a.st_pitch with rollup

CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.flag3,
#temp.flag4,
#temp.flag5,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(c.showorder,88888888) AS showorder2,
ISNULL(d.showorder,88888888) AS showorder3,
ISNULL(e.showorder,88888888) AS showorder4,
ISNULL(f.showorder,88888888) AS showorder5,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag=5) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag2=1 AND #temp.flag3=1 AND #temp.flag4=1 AND #temp.flag5=1) THEN #temp.st_type+'-汇总'
ELSE #temp.st_type END AS st_type,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=1 AND #temp.flag4=1 AND #temp.flag5=1) THEN #temp.st_month+'-汇总'
ELSE #temp.st_month END AS st_month,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=0 AND #temp.flag4=1 AND #temp.flag5=1) THEN #temp.st_xz+'-汇总'
ELSE #temp.st_xz END AS st_xz,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=0 AND #temp.flag4=0 AND #temp.flag5=1) THEN #temp.st_xl+'-汇总'
ELSE #temp.st_xl END AS st_xl,

#temp.st_pitch,
#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=5),0)*100 AS DECIMAL(18,2)) 
AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=5),0)*100 AS DECIMAL(18,2)) 
AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_month=c.name AND c.code=1002) 
LEFT JOIN F100.dbo.b_looksub d ON (#temp.st_xz=d.name AND d.code=1006)
LEFT JOIN F100.dbo.b_looksub e ON (#temp.st_xl=e.name AND e.code=1004)
LEFT JOIN F100.dbo.b_looksub f ON (#temp.st_pitch=f.name AND f.code=1009)
) a
ORDER BY a.showorder1,a.showorder2,a.showorder3,a.showorder4,a.showorder5,a.flag;
", tablename, days);

            // Sorted by the five lookup orders, then flag. NULL rollup columns map to 88888888, so
            // subtotals follow their detail rows.
            return db.Query(strsql, new { });
        }


        //商品类型（增加按店铺）
        public DbArray GetDataSource11ext(DbReport db, string tablename, int days)
        {
            // Six-level rollup with depot in front of the GetDataSource11 columns, so flag 6 is
            // the grand total. flag1=0 with flag=5 marks a depot subtotal, and flag1=0, flag2=0
            // with flag=4 a type subtotal. Rows that still carry depot and type are measured
            // against their depot subtotal, found by depot_s_name with flag 5; all others against
            // the grand total.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;

select 
GROUPING(a.depot_s_name)+GROUPING(a.st_type)+GROUPING(a.st_month)+GROUPING(a.st_xz)+GROUPING(a.st_xl)+GROUPING(a.st_pitch) AS flag,
GROUPING(a.depot_s_name) AS flag1,
GROUPING(a.st_type) AS flag2,
GROUPING(a.st_month) AS flag3,
GROUPING(a.st_xz) AS flag4,
GROUPING(a.st_xl) AS flag5,
GROUPING(a.st_pitch) AS flag6,
MAX(a.depotid) AS depotid,
a.depot_s_name,
a.st_type,
a.st_month,
a.st_xz,
a.st_xl,
a.st_pitch,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums


INTO #temp
from {0} as a
group by a.depot_s_name,a.st_type,a.st_month,a.st_xz,a.st_xl,a.st_pitch with rollup

CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
#temp.flag3,
#temp.flag4,
#temp.flag5,
#temp.flag6,
#temp.depotid,
ISNULL(b.showorder,88888888) AS showorder1,
ISNULL(c.showorder,88888888) AS showorder2,
ISNULL(d.showorder,88888888) AS showorder3,
ISNULL(e.showorder,88888888) AS showorder4,
ISNULL(f.showorder,88888888) AS showorder5,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
CASE WHEN (#temp.flag=6) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag=5) THEN #temp.depot_s_name+'-汇总'
ELSE #temp.depot_s_name END AS depot_s_name,

CASE WHEN(#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag=4) THEN #temp.st_type+'-汇总'
ELSE #temp.st_type END AS st_type,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=0 AND #temp.flag4=1 AND #temp.flag5=1 AND #temp.flag6=1) THEN #temp.st_month+'-汇总'
ELSE #temp.st_month END AS st_month,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=0 AND #temp.flag4=0 AND #temp.flag5=1 AND #temp.flag6=1) THEN #temp.st_xz+'-汇总'
ELSE #temp.st_xz END AS st_xz,

CASE WHEN (#temp.flag1=0 AND #temp.flag2=0 AND #temp.flag3=0 AND #temp.flag4=0 AND #temp.flag5=0 AND #temp.flag6=1) THEN #temp.st_xl+'-汇总'
ELSE #temp.st_xl END AS st_xl,

#temp.st_pitch,
#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
CASE WHEN (#temp.flag1=0 AND #temp.flag2=0) THEN cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.depot_s_name=#temp.depot_s_name and aa.flag=5 AND aa.flag1=0),0)*100 AS DECIMAL(18,2)) 
ELSE CAST(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=6),0)*100 AS DECIMAL(18,2)) 
END AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
CASE WHEN (#temp.flag1=0 AND #temp.flag2=0) THEN cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.depot_s_name=#temp.depot_s_name and aa.flag=5 AND aa.flag1=0),0)*100 AS DECIMAL(18,2)) 
ELSE cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=6),0)*100 AS DECIMAL(18,2)) 
END AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) AS mll, --毛利率
cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2)) AS discount, --折扣
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) AS xhl, --消化率
cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS DECIMAL(18,2)) AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
LEFT JOIN F100.dbo.b_looksub c ON (#temp.st_month=c.name AND c.code=1002) 
LEFT JOIN F100.dbo.b_looksub d ON (#temp.st_xz=d.name AND d.code=1006)
LEFT JOIN F100.dbo.b_looksub e ON (#temp.st_xl=e.name AND e.code=1004)
LEFT JOIN F100.dbo.b_looksub f ON (#temp.st_pitch=f.name AND f.code=1009)
) a
ORDER BY a.depotid,a.showorder1,a.showorder2,a.showorder3,a.showorder4,a.showorder5,a.flag;
", tablename, days);

            // Sorted by depotid, the five lookup orders, then flag.
            return db.Query(strsql, new { });
        }
        

        /// <summary>
        /// Same type-and-sku rollup as GetDataSource9, but margin, discount, sell-through and dxl
        /// come back as text ending in '%'. dxl is the count of style-colors with sales over the
        /// count with stock, not the sold-over-stock quantity ratio.
        /// </summary>
        public DbArray QuerySKU(DbReport db, string tablename, int days)
        {
            // 12 style-colors sold out of 40 stocked give dxl '30.00%'. NULLIF leaves the ratio
            // NULL when nothing is stocked, and the concatenation with '%' then yields NULL as
            // well, not a string.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;

select 
GROUPING(a.st_type)+GROUPING(a.sku) AS flag,
GROUPING(a.st_type) AS flag1,
GROUPING(a.sku) AS flag2,
a.st_type,
a.sku,
MAX(a.style_s_name) AS style_s_name,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums



INTO #temp
from (SELECT *,(styleid+colorid) AS sku FROM {0}) a
group by a.st_type,a.sku with rollup

CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,
#temp.flag1,
#temp.flag2,
ISNULL(b.showorder,88888888) AS showorder,
CASE WHEN (#temp.flag=2) THEN '总计'
WHEN (#temp.flag1=0 AND #temp.flag=1) THEN #temp.st_type+'-汇总'
ELSE #temp.st_type END AS st_type,
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
#temp.sku,
CASE WHEN #temp.sku IS NULL THEN NULL ELSE #temp.style_s_name END AS style_s_name,

#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
CAST(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag=2),0)*100 AS DECIMAL(18,2)) 
AS retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag=2),0)*100 AS DECIMAL(18,2)) 
AS kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额

cast(cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS DECIMAL(18,2)) as varchar(33))+'%' AS mll, --毛利率
cast(cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS DECIMAL(18,2))  as varchar(33))+'%' AS discount, --折扣
cast(cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS DECIMAL(18,2)) as varchar(33))+'%' AS xhl, --消化率
cast(cast(CONVERT(REAL,#temp.retail_stylecolor_nums)/NULLIF(#temp.stock_stylecolor_nums,0)*100 AS DECIMAL(18,2)) as varchar(33))+'%' AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{1} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{1} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp LEFT JOIN F100.dbo.b_looksub b ON (#temp.st_type=b.name AND b.code=1007) 
) a
ORDER BY a.showorder,a.flag;

", tablename, days);

            // The percentage strings are for display, so callers that need numbers use the
            // GetDataSource methods instead.
            return db.Query(strsql, new { });
        }


        /// <summary>
        /// Groups the table WITH CUBE over caller-chosen columns, so every combination of them gets
        /// a subtotal row, not just the leading prefixes that ROLLUP gives. flag counts the
        /// rolled-up columns, so only the grand total has flag equal to groupbyFields.Count, and
        /// that count is passed in as the percentage denominator key.
        /// </summary>
        public DbArray QueryByCube(DbReport db, string tablename,int days, List<string> groupbyFields)
        {
            // Four fragments are built in one pass over the fields: the GROUP BY list, the labeled
            // display columns, the GROUPING sum for flag, and the outer select list. Each piece is
            // appended with a trailing separator.
            string strgroupby = "";
            string strgrouping = "";
            string strflag = "";
            string strflagselect = "";
            for (int i = 0; i < groupbyFields.Count; i++)
            {
                // Every field is bracket-quoted before use. The x_price test below compares the
                // raw name, so the field must be passed exactly as "x_price" to get the numeric
                // handling.
                string field = QuoteName(groupbyFields[i]);
                strgroupby += string.Format("a.{0},", field);
                // x_price is cast to varchar(100), with NULL shown as 0, so it can share a column
                // with the '汇总' text on rolled-up rows.
                if (groupbyFields[i].Equals("x_price"))//转成字符
                {
                    strgrouping += string.Format("CASE WHEN (GROUPING({0})=1) THEN '汇总' ELSE cast(ISNULL(x_price,0) as varchar(100)) END AS {0},", field);
                }
                else
                {
                    // Other columns keep NULL data values apart from rolled-up rows: a NULL value
                    // shows as 'UNKNOWN', while a subtotal for the column shows '汇总'.
                    strgrouping += string.Format("CASE WHEN (GROUPING({0})=1) THEN '汇总' ELSE ISNULL({0}, 'UNKNOWN') END AS {0},", field);
                }
                // Summed GROUPING bits: for fields st_type and st_month this becomes
                // GROUPING(a.[st_type])+GROUPING(a.[st_month]), giving 0, 1 or 2.
                strflag += string.Format("GROUPING(a.{0})+", field);
                // The outer query reads the labeled columns back from #temp under the same
                // bracketed names.
                strflagselect += string.Format("#temp.{0},", field);
            }
            // Drops the trailing comma or plus from each fragment. An empty groupbyFields leaves
            // these strings empty, and Substring(0, -1) then throws ArgumentOutOfRangeException.
            strgroupby = strgroupby.Substring(0, strgroupby.Length - 1);
            strgrouping = strgrouping.Substring(0, strgrouping.Length - 1);
            strflag = strflag.Substring(0, strflag.Length - 1);
            strflagselect = strflagselect.Substring(0, strflagselect.Length - 1);
            
            // Placeholders: {0} is the a.-prefixed group list, also reused in the final ORDER BY;
            // {1} the labeled columns; {2} the flag sum; {3} the table; {4} the field count, used
            // to find the grand total; {5} days; {6} the outer select list. Sorting by flag first
            // puts full-detail rows (flag 0) ahead of subtotals, and the single grand total last.
            string strsql = string.Format(@"

--组织分组数据
if object_id('tempdb..#temp') is not NULL DROP TABLE #temp;
select 
{1},{2} as flag,
sum(isnull(a.retail_nums,0)) as sum_retail_nums,
sum(isnull(a.retail_spnums,0)) as sum_retail_spsums,
sum(isnull(a.retail_xpnums,0)) as sum_retail_xpsums,
sum(isnull(a.retail_jcnums,0)) as sum_retail_jcsums,
sum(isnull(a.kc_nums,0)) as sum_kc_nums,
sum(isnull(a.kc_xpnums,0)) as sum_kc_xpsums,
sum(isnull(a.kc_jcnums,0)) as sum_kc_jcsums,
count(distinct CASE WHEN ISNULL(A.retail_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as retail_stylecolor_nums,
count(distinct CASE WHEN ISNULL(A.kc_nums,0)!=0 THEN (a.styleid+a.colorid) ELSE NULL END) as stock_stylecolor_nums
INTO #temp
from {3} as a
group by {0} with cube

--建立索引
CREATE INDEX IX_INDEX1 ON #temp(flag);

--查询结果
SELECT * FROM(
select 
#temp.flag,{6},
#temp.retail_stylecolor_nums,
#temp.stock_stylecolor_nums,
#temp.sum_retail_nums,--销量
#temp.sum_retail_spsums,--销售金额

--销售额占比
cast(cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF((SELECT aa.sum_retail_spsums FROM #temp aa WHERE aa.flag={4}),0)*100 AS decimal(18,2)) as varchar(33))+'%'
as retail_amt_percentage,

#temp.sum_kc_nums,--库存数
#temp.sum_kc_jcsums,--库存成本

--库存成本占比
cast(cast(#temp.sum_kc_jcsums/NULLIF((SELECT aa.sum_kc_jcsums FROM #temp aa WHERE aa.flag={4}),0)*100 AS decimal(18,2)) as varchar(33))+'%'
as kc_cost_percentage,

#temp.sum_kc_xpsums,--库存吊牌金额
cast(cast((ISNULL(#temp.sum_retail_spsums,0)-ISNULL(#temp.sum_retail_jcsums,0))/NULLIF(#temp.sum_retail_spsums,0)*100 AS decimal(18,2)) AS varchar(33))+'%' AS mll, --毛利率
cast(cast(CONVERT(REAL,#temp.sum_retail_spsums)/NULLIF(#temp.sum_retail_xpsums,0)*100 AS decimal(18,2)) AS varchar(33))+'%' AS discount, --折扣
cast(cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(ISNULL(#temp.sum_retail_nums,0)+ISNULL(#temp.sum_kc_nums,0),0)*100 AS decimal(18,2)) AS varchar(33))+'%' AS xhl, --消化率
--cast(CONVERT(REAL,#temp.sum_retail_nums)/NULLIF(#temp.sum_kc_nums,0)*100 AS varchar(33))+'%' AS dxl, --动销率
cast(cast((#temp.retail_stylecolor_nums*1.00/NULLIF(#temp.stock_stylecolor_nums,0))*100 AS decimal(18,2)) as varchar(33))+'%' AS dxl, --动销率
cast(CONVERT(REAL,#temp.sum_kc_nums)/NULLIF(#temp.sum_retail_nums,0)*{5} AS DECIMAL(18,0)) AS kc_nums_zzts, --库存数量周转天数
cast(CONVERT(REAL,#temp.sum_kc_jcsums)/NULLIF(#temp.sum_retail_jcsums,0)*{5} AS DECIMAL(18,0)) AS kc_jcnums_zzts --库存成本周转天数

FROM #temp

) a
ORDER BY a.flag,{0};

", strgroupby, strgrouping, strflag, tablename, groupbyFields.Count, days, strflagselect);

            // Rate columns come back as text with '%'. dxl here divides the style-color counts, so
            // 12 of 40 gives '30.00%'.
            return db.Query(strsql, new { });
        }

        /// <summary>
        /// Wraps a column name in brackets and doubles any ']' inside it, so the name stays a
        /// single identifier: "a]b" becomes "[a]]b]". A null or empty name throws ArgumentException
        /// before any SQL is built.
        /// </summary>
        private static string QuoteName(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Invalid column name.", "name");
            return "[" + name.Replace("]", "]]") + "]";
        }

    }

}
