/*
 * Builds a report in SQL Server temporary tables that compares planned, cut and received
 * quantities, and returns the name of the table each stage creates. QueryMainReport produces a
 * long table of rows per plan, supplier, style, colour and size, with subtotal, total and
 * difference-rate rows added. QueryColumn gives each (row kind, size) pair a name from column1 to
 * columnN, and QueryColumnNumber reads N back. QueryData_Pivot combines the main table, that
 * column map and N to turn sizes into columns. Each later method reads columns the earlier ones
 * create, so they run in that order.
 */
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DAIndepotAndPlanDiffRateAnalysisReport
    {
        /// <summary>
        /// 主报表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string QueryMainReport(DbReport db, CloudParamEntity p)
        {
            // Builds one T-SQL batch and runs it. #temp1 collects rows keyed by the plan id cz_id:
            // plan quantities (a1), cut quantities traced back through u_make to the plan (b1),
            // received quantities traced through u_indepotplan and u_make to the plan (c1), and a
            // per-item rate (d1). #temp_main adds codes and names. It then adds subtotals over
            // sizes (a2–d2, sizeid '小计'), per-plan rows across styles and colours (a3–d3, text
            // columns 'zz小计') and grand totals (g1, '总计').
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // The script joins #sty and #supp but never creates them, so these calls come before
            // the script in the builder.
            sb.AddPowerSupplier(p);
            sb.AddPowerStyle(p);
            string begdate=p.Get("filter_begdate").Value;
            string enddate= p.Get("filter_enddate").Value;
            // The d1 rate is received total / planned quantity - 1, rounded to 4 places and then
            // cast to numeric(12,2), which keeps 2 decimals. Planned 97 and received 95 give
            // 0.979381, then 0.9794, then 0.98, then -0.02. A zero plan yields 0 instead of a
            // division error. BETWEEN includes both end dates. The d2, d3 and '总计' rates are not
            // averages of d1. They are recomputed from summed received (rknums) and planned
            // (jhnums) quantities held in #temp3, #temp4 and #temp6.
            sb.AppendLine(@"
if object_id('tempdb..#temp1') <> 0 drop table #temp1;
create table #temp1
(
    no_order varchar(10),
	d_type varchar(50),
	id varchar(50),
	cz_id varchar(50),
	supplier_id varchar(50),
	clothing_id varchar(50),
	style_id varchar(50),
	color_id varchar(50),
	size_id varchar(50),
	nums numeric(12,2)
)

insert into #temp1
select 'a1' as no_order,convert(varchar(50),'计划数') as d_type,a.id,a.id as cz_id,a.supplier_id,clothing_id,c.style_id,c.color_id,c.size_id,b.nums as nums  	
from u_plan a  
inner join u_plansub b on a.id=b.code
inner join b_clothing c on c.id=b.clothing_id
inner join #sty t1 on t1.id=c.style_id
inner join #supp t2 on t2.id=a.supplier_id
where a.sure>0 and a.sure_date between @filter_begdate and @filter_enddate

insert into #temp1
select 'b1' as no_order,'实裁数' as d_type,a.id,k2.id as cz_id,a.supplier_id,clothing_id,c.style_id,c.color_id,c.size_id,b.nums as nums 
from u_plansked a
inner join u_planskedsub b on a.id=b.code
inner join b_clothing c on c.id=b.clothing_id
inner join #sty t1 on t1.id=c.style_id
inner join #supp t2 on t2.id=a.supplier_id
inner join u_make k1 on a.cz_id=k1.id
inner join u_plan k2 on k1.cz_id=k2.id
where a.sure>0 and a.sure_date between @filter_begdate and @filter_enddate

insert into #temp1
select 'c1' as no_order,'入库数' as d_type,a.id,k3.id as cz_id,a.supplier_id,clothing_id,c.style_id,c.color_id,c.size_id,b.nums as nums
from u_indepot a
inner join u_indepotsub b on a.id=b.code
inner join b_clothing c on c.id=b.clothing_id
inner join #sty t1 on t1.id=c.style_id
inner join #supp t2 on t2.id=a.supplier_id
inner join u_indepotplan k1 on a.cz_id=k1.id
inner join u_make k2 on k1.cz_id=k2.id
inner join u_plan k3 on k2.cz_id=k3.id
where a.sure>0 and a.sure_date between @filter_begdate and @filter_enddate

insert into #temp1
select 'd1' as no_order,'差异率%' as d_type,a.id,b.cz_id,a.supplier_id,a.clothing_id,a.style_id,a.color_id,a.size_id,case when a.nums=0 then 0 else cast(round(b.nums*1.0/a.nums,4) as numeric(12,2))-1 end as nums  
from #temp1 a
inner join 
(
	select max(id) as id,supplier_id,cz_id,clothing_id,style_id,color_id,size_id,sum(nums) as nums 
	from #temp1
	where d_type='入库数'  
	group by supplier_id,cz_id,clothing_id,style_id,color_id,size_id
) b on a.id = b.cz_id
where a.d_type='计划数' and a.clothing_id=b.clothing_id

if object_id('tempdb..#temp_main') <> 0 drop table #temp_main;
create table #temp_main
(    
	no_order varchar(10),
	d_type varchar(50),
	cz_id varchar(50),
	shq varchar(50),
	st_cloth varchar(50),
	supplier_id varchar(50),
	supplierid varchar(50),
	supplier_name varchar(100),
	style_id varchar(50),
	styleid varchar(50),
	style_name varchar(100),
	color_id varchar(50),
	colorid varchar(50),
	color_name varchar(100),
	sizeid varchar(50),
	nums numeric(12,2),
	j_price numeric(18,2),
)

insert into #temp_main
select a.no_order,a.d_type,a.cz_id,convert(char(10),b.st_dh_date,126) as shq,b.st_cloth,a.supplier_id,e.supplierid,e.s_name as supplier_name,a.style_id,b.styleid,b.s_name as style_name,a.color_id,c.colorid,c.colorname as color_name,d.sizeid,a.nums,b.j_price
from #temp1 a
inner join b_style b on a.style_id=b.id
inner join b_color c on a.color_id=c.id
inner join b_size d on a.size_id=d.id
inner join b_supplier e on a.supplier_id=e.id

insert into #temp_main
select 'a2' as no_order,a.d_type,a.cz_id,a.shq,a.st_cloth,a.supplier_id,a.supplierid,supplier_name,a.style_id,a.styleid,a.style_name,a.color_id,a.colorid,a.color_name,'小计',sum(nums) as nums,avg(j_price) as j_price
from #temp_main a
where a.d_type='计划数'  
group by a.d_type,a.cz_id,a.shq,a.st_cloth,a.supplier_id,a.supplierid,a.supplier_name,a.style_id,a.styleid,a.style_name,a.color_id,a.colorid,a.color_name

insert into #temp_main
select 'b2' as no_order,a.d_type,a.cz_id,a.shq,a.st_cloth,a.supplier_id,a.supplierid,supplier_name,a.style_id,a.styleid,a.style_name,a.color_id,a.colorid,a.color_name,'小计',sum(nums) as nums,avg(j_price) as j_price
from #temp_main a
where a.d_type='实裁数'  
group by a.d_type,a.cz_id,a.shq,a.st_cloth,a.supplier_id,a.supplierid,a.supplier_name,a.style_id,a.styleid,a.style_name,a.color_id,a.colorid,a.color_name

insert into #temp_main
select 'c2' as no_order,a.d_type,a.cz_id,a.shq,a.st_cloth,a.supplier_id,a.supplierid,supplier_name,a.style_id,a.styleid,a.style_name,a.color_id,a.colorid,a.color_name,'小计',sum(nums) as nums,avg(j_price) as j_price
from #temp_main a
where a.d_type='入库数'  
group by a.d_type,a.cz_id,a.shq,a.st_cloth,a.supplier_id,a.supplierid,a.supplier_name,a.style_id,a.styleid,a.style_name,a.color_id,a.colorid,a.color_name

if object_id('tempdb..#temp3') <> 0 drop table #temp3;
select '差异率%' as d_type,a.cz_id,a.shq,a.st_cloth,a.supplier_id,a.supplierid,supplier_name,a.style_id,a.styleid,style_name,color_id,colorid,color_name,sizeid,sum(nums) as rknums,0 as jhnums,avg(j_price) as j_price
into #temp3
from #temp_main a
where d_type='入库数'  
group by d_type,cz_id,shq,st_cloth,a.supplier_id,a.supplierid,supplier_name,style_id,a.styleid,style_name,a.color_id,colorid,color_name,sizeid

insert into #temp3
select '差异率%' as d_type,a.cz_id,a.shq,a.st_cloth,a.supplier_id,a.supplierid,a.supplier_name,a.style_id,a.styleid,a.style_name,a.color_id,a.colorid,a.color_name,sizeid,0 as rknums,sum(nums) as jhnums,avg(j_price) as j_price
from #temp_main a
where d_type='计划数'  
group by d_type,cz_id,shq,st_cloth,a.supplier_id,a.supplierid,a.style_id,styleid,style_name,color_id,colorid,sizeid,supplier_name,color_name

if object_id('tempdb..#temp4') <> 0 drop table #temp4;
select d_type,cz_id,shq,st_cloth,supplier_id,supplierid,supplier_name,a.style_id,styleid,style_name,color_id,colorid,color_name,'小计' as sizeid,sum(rknums) as rknums,sum(jhnums) as jhnums,avg(j_price) as j_price  
into #temp4 
from #temp3 a
group by d_type,cz_id,shq,st_cloth,supplier_id,supplierid,supplier_name,a.style_id,styleid,style_name,color_id,colorid,color_name 

insert into #temp_main
select 'd2' as no_order,d_type,cz_id,shq,st_cloth,supplier_id,supplierid,supplier_name,a.style_id,styleid,style_name,color_id,colorid,color_name  ,'小计',case when sum(jhnums)=0 then 0  else cast(round(sum(rknums)*1.0/sum(jhnums),4) as numeric(12,2))-1 end as nums,avg(j_price) as j_price
from #temp4 a
group by d_type,cz_id,shq,st_cloth,supplier_id,supplierid,supplier_name,a.style_id,styleid,style_name,color_id,colorid,color_name 

insert into #temp_main 
select 'a3' as no_order,d_type,cz_id,'zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计',sizeid,sum(nums) as nums,avg(j_price) as j_price 
from #temp_main
where d_type='计划数'  
group by d_type,cz_id,sizeid 

insert into #temp_main 
select 'b3' as no_order,d_type,cz_id,'zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计',sizeid,sum(nums) as nums,avg(j_price) as j_price  
from #temp_main
where d_type='实裁数'  
group by d_type,cz_id,sizeid 

insert into #temp_main 
select 'c3' as no_order,d_type,cz_id,'zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计',sizeid,sum(nums) as nums,avg(j_price) as j_price
from #temp_main
where d_type='入库数'  
group by d_type,cz_id,sizeid 

insert into #temp_main
select 'd3' as no_order,d_type,cz_id,'zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计','zz小计',sizeid,case when sum(jhnums)=0 then 0 else cast(round(sum(rknums)*1.0/sum(jhnums),4) as numeric(12,2))-1 end as nums, avg(j_price) as j_price
from #temp4 
group by d_type,cz_id,sizeid 

if object_id('tempdb..#temp6') <> 0 drop table #temp6;
select sizeid,sum(rknums) as rknums,sum(jhnums) as jhnums,avg(j_price) as j_price  
into #temp6 
from #temp3 
group by sizeid 

if object_id('tempdb..#temp7') <> 0 drop table #temp7;
select d_type,'总计' as cz_id,'总计' as shq,'总计' as st_cloth,'总计' as supplier_id,'总计' as supplierid,'总计' as supplier_name,'总计' as style_id,'总计' as styleid,'总计' as s_name,'总计' as color_id,'总计' as colorid,'总计' as c_name,sizeid,sum(nums) as nums,avg(j_price) as j_price
into #temp7 
from #temp_main
where d_type<>'差异率%'  and st_cloth<>'zz小计' group by d_type,sizeid 

insert into #temp7 
select '差异率%','总计','总计','总计','总计','总计','总计','总计','总计','总计','总计','总计','总计',sizeid,  case when sum(jhnums)=0 then 0 else cast(round(sum(rknums)*1.0/sum(jhnums),4) as numeric(12,2))-1 end as nums,  avg(j_price) as j_price
from #temp6 
group by sizeid 

insert into #temp_main
select 'g1' as no_order,d_type,cz_id,shq,st_cloth,supplier_id,supplierid,supplier_name,style_id,styleid,s_name,color_id,colorid,c_name,sizeid,sum(nums) as nums,avg(j_price) as j_price
from #temp7 
group by d_type,cz_id,shq,st_cloth,supplier_id,supplierid,supplier_name,style_id,styleid,s_name,color_id,colorid,c_name,sizeid

if object_id('tempdb..#temp8') <> 0 drop table #temp8;
select a.cz_id,a.supplier_id,a.style_id,color_id,sum(nums) as rknums,0 as jhnums
into #temp8
from #temp_main a
where d_type='入库数' and sizeid!='小计'  --排除小计列
group by a.cz_id,a.supplier_id,a.style_id,color_id

insert into #temp8
select a.cz_id,a.supplier_id,a.style_id,color_id,0 as rknums,sum(nums) as jhnums
from #temp_main a
where d_type='计划数' and sizeid!='小计'  --排除小计列  
group by a.cz_id,a.supplier_id,a.style_id,color_id

if object_id('tempdb..#temp9') <> 0 drop table #temp9;
select a.*,b.cynums
into #temp9
from #temp_main a
inner join (
	select cz_id,supplier_id,style_id,color_id,sum(rknums-jhnums) as cynums 
	from #temp8
	group by cz_id,supplier_id,style_id,color_id
) b on a.cz_id=b.cz_id and a.supplier_id=b.supplier_id and a.style_id=b.style_id and a.color_id=b.color_id

--当前计划单所参照的入库单的计划日期
--IF OBJECT_ID('tempdb..#temp10')<>0 DROP TABLE #temp10
--SELECT a.cz_id,convert(CHAR(10),MIN(d.sure_date),126) AS first_rkrq,CONVERT(CHAR(10),MAX(d.sure_date),126) AS last_rkrq  
--INTO #temp10
--FROM #temp9 a 
--INNER JOIN dbo.u_make b ON a.cz_id=CONVERT(VARCHAR(50),b.cz_id)
--INNER JOIN dbo.u_indepotplan c ON b.id=c.cz_id
--INNER JOIN dbo.u_indepot d ON c.id=d.cz_id
--GROUP BY a.cz_id

    --当前供应商、款式的首次入库日期
	IF OBJECT_ID('tempdb..#temp10') <> 0 DROP TABLE #temp10;
	select a.supplier_id,c.style_id,convert(char(10),min(a.sure_date),126) as rkrq  
	into #temp10 
	from u_indepot a
	inner join u_indepotsub b on a.id=b.code
	inner join b_clothing c on c.id=b.clothing_id
	inner join #sty t1 on t1.id=c.style_id
	where a.sure>0  
	group by a.supplier_id,c.style_id

select a.*,b.rkrq
INTO @@temptable
from #temp9 a
left join #temp10 b on a.supplier_id=CONVERT(VARCHAR(50),b.supplier_id) and a.style_id=CONVERT(VARCHAR(50),b.style_id)
order by no_order");
            // Binds the filter values to @filter_begdate and @filter_enddate. Each result row also
            // gets cynums, which is received minus planned over the non-'小计' sizes of its plan,
            // supplier, style and colour. The inner join drops rows whose key has no such sum.
            // Each row also gets rkrq, the first confirmed receipt date for its supplier and
            // style, taken without the date filter and null when there is none.
            sb.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value});
            // The name of the table filled through @@temptable; QueryColumn and QueryData_Pivot
            // take it as temp1.
            return sb.TableName;
        }  



        /// <summary>
        /// 动态列报表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="temp1"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public string QueryColumn(DbReport db, string temp1, CloudParamEntity p)
        {
            // Maps each displayed (no_order, d_type, sizeid) group of the main table to a column
            // name. row_number orders by no_order, d_type, the size's showorder and sizeid, so the
            // column numbers follow that order.
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // Rows whose no_order ends in '3' and 'g1' rows get no column of their own. '小计' has
            // no b_size match, so its showorder is null. Example: a1 with sizes S (showorder 1)
            // and M (2), followed by a2 '小计', gives column1, column2 and column3.
            sb.AppendLine(@"SELECT a.d_type,a.sizeid,'column'+convert(varchar(10),row_number() over(order by a.no_order,a.d_type,b.showorder,a.sizeid)) as col_field 
INTO @@temptable
FROM " + temp1 + @" a
LEFT JOIN b_size b on a.sizeid=b.sizeid 
WHERE no_order NOT LIKE '%3' AND no_order!='g1'   --排除行小计和行总计
GROUP BY a.no_order,a.d_type,b.showorder,a.sizeid
ORDER BY a.no_order,a.d_type,b.showorder,a.sizeid");
            // No parameters are bound. temp1 is concatenated into the text, so it must be a table
            // name.
            sb.Execute(new { });
            return sb.TableName;
        }

        /// <summary>
        /// 查询列数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="temp2"></param>
        /// <returns></returns>
        public int QueryColumnNumber(DbReport db, string temp2)
        {
            // RIGHT(col_field, len-6) strips the six-letter 'column' prefix: 'column12' has length
            // 8, which leaves '12'. Sorting the integers in descending order and taking TOP 1
            // gives the highest number. A text sort would put 'column9' above 'column12'.
            string Sql = @"SELECT TOP 1 CAST(RIGHT(col_field,len(col_field)-6) AS INT) as number
FROM " + temp2 + @"
ORDER BY CAST(RIGHT(col_field,len(col_field)-6) AS INT) DESC";
            var dr = db.QueryItem(Sql, new { });
            // This N is how many pivot columns QueryData_Pivot lists.
            return dr.GetInt32("number");
        }

        /// <summary>
        /// Returns every row of the column map, which pairs each d_type and sizeid with its
        /// col_field.
        /// </summary>
        public DbArray QueryColumnData(DbReport db, string temp2)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("select * from " + temp2);
            return db.Query(sb.ToString(), new { });
        }

        /// <summary>
        /// Turns the main table (temp1) into rows per plan code, style and colour, with sizes as
        /// columns. It uses the column map (temp2) and its highest column number (number).
        /// </summary>
        public string QueryData_Pivot(DbReport db, string temp1,string temp2, int number, CloudParamEntity p)
        {
            

            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            // The join to the column map matches on d_type and sizeid only. Per-plan and total
            // rows therefore land in the same columns as detail rows of the same kind and size. A
            // cz_id with no u_plan match, such as '总计', gets the code '总计'. PIVOT sums nums under
            // each col_field, and every other column of sub forms the row key.
            sb.AppendLine(@"IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
    SELECT no_order,CASE WHEN ISNULL(c.code,'')='' THEN '总计' ELSE c.code END AS code,
		   a.rkrq,shq,st_cloth,supplierid,supplier_name,a.styleid,a.style_name,a.colorid,
           a.color_name,a.j_price,a.sizeid,a.nums,a.cynums,b.col_field
    FROM " + temp1 + @" a
    inner join " + temp2 + @" b on b.sizeid=a.sizeid AND a.d_type=b.d_type
	left join u_plan c on a.cz_id=convert(varchar(50),c.id)
)
SELECT *
INTO #temp_pivot1
FROM sub a
PIVOT(SUM(nums) FOR col_field IN (column1");
// Appends column2 through columnN after column1; when number is 1, the list is column1 alone.
// PIVOT ignores values it does not list, so the list has to reach the highest column number.
int i=2;
while(i<=number)
{
    sb.AppendLine(","+"column"+i);
    i++;
}
sb.AppendLine(")) AS t1;");
// Merges pivot rows that still differ by no_order, sizeid and cynums into one row per code, style,
// colour and their texts. Subquery b gives the average price of 'g1' rows per cz_id ('总计'), and
// rows whose code equals that value take it. Other rows fall back to their own average price.
// jpsums is the largest cynums × price: cynums -5 at price 20 gives -100.
sb.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_temp1') <> 0 DROP TABLE #temp_temp1;
select max(no_order) as no_order,case when styleid='总计' then '总计' else a.code end as code,
                                    rkrq,shq,st_cloth,supplierid,supplier_name,styleid,style_name,colorid,
                                    case when isnull(max(b.j_price1),0)=0 then avg(a.j_price) else max(b.j_price1) end as j_price,max(a.cynums*j_price) as jpsums,color_name");
int j=1;
while(j <= number){
    // Sums each size column separately across the merged rows.
    sb.AppendLine(",SUM(column"+j+") AS column"+j);
    j++;
}
sb.AppendLine(@"
INTO #temp_temp1
FROM #temp_pivot1 a
left join (
    select cz_id as code1,avg(j_price) as j_price1
    FROM " + temp1 + @" a
    where no_order='g1'
    group by cz_id
) b on a.code=b.code1
group by code,rkrq,shq,st_cloth,supplierid,supplier_name,styleid,style_name,colorid,color_name



select * INTO @@temptable from #temp_temp1");
            // No parameters are bound; temp1 and temp2 are concatenated into the text, and the
            // name of the result table is returned.
            sb.Execute(new { });
            return sb.TableName;
        }
    }
}
