/*
 * Builds sales-movement reports per merchant from the sell view for a date range, using three
 * methods that each append one T-SQL batch to a fresh SqlBuilderEntity. Every method first adds
 * the merchant and style permission filters. The SQL joins #jms and #sty, which the appended text
 * never creates itself, so those calls must stay ahead of AppendLine. The begin and end dates come
 * from the filter_begdate and filter_enddate parameters. Sent movements are counted as negative
 * quantities and received movements as positive.
 */
using System.Data;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    public class DASearchAllMerchant : BaseBusiness
    {
        /// <summary>
        /// Returns one row per merchant, document, style, colour and size. The sent side and the
        /// received side each insert into #Main before the full merchant name is filled in.
        /// </summary>
        public DbArray getReportData(DbBase db, CloudParamEntity p)
        {
            // A new builder is created on each call, so the temp tables and parameters from one
            // report never carry into another.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            //数据权限
            builder.AddPowerMerchant(p);
            builder.AddPowerStyle(p);
            // Sent rows match on setparent_id and sure_date, and their SUMs are multiplied by -1:
            // five units at s_price 20 become nums -5 and spsums -100. Received rows match on
            // getparent_id, need get_sure > 0 and are dated by getsure_date. For form_type 1004
            // they take the get_* prices. The final ROW_NUMBER supplies system_xuhao in
            // merchantid, form_type, code, styleid order.
            builder.AppendLine(@"
CREATE TABLE #Main(
	merchantid VARCHAR(100),merchant_name VARCHAR(300),merchant_f_name varchar(300),form_type INT,
	form_type_name VARCHAR(100),sure_date datetime,selltype VARCHAR(100),code VARCHAR(100),
	styleid VARCHAR(100),style_name VARCHAR(300),st_year VARCHAR(100),st_month VARCHAR(100),colorid VARCHAR(50),colorname VARCHAR(100),sizeid VARCHAR(100),comment VARCHAR(300),
	x_price NUMERIC(18,6),discount NUMERIC(18,6),s_price NUMERIC(18,6),nums INT,spsums NUMERIC(18,6),
    cr_name varchar(100)
);

--计算我发出的
INSERT INTO #Main(merchantid,merchant_name,form_type,form_type_name,sure_date,selltype,code,styleid,style_name,st_year,
	st_month,colorid,colorname,sizeid,comment,x_price,discount,s_price,nums,spsums,cr_name)
SELECT c.merchantid,c.s_name,a.form_type,CASE a.form_type WHEN 1001 THEN '发货业务-发货'
		WHEN 1002 THEN '退货业务-退收' WHEN 1003 THEN '退货业务-退收' WHEN 1004 THEN '跨区业务-发货' 
		END form_type_name,
	a.sure_date,a.selltype,a.code,s2.styleid,s2.s_name,s2.st_year,s2.st_month,s3.colorid,s3.colorname,s1.sizeid,a.comment,
	MAX(a.x_price),MAX(a.discount),MAX(a.s_price),-1*SUM(a.nums),-1*SUM(a.s_price*a.nums),
    max(a.sure_name)
FROM [view_report_parent_selloutindentmsell] a,#jms b,dbo.view_b_merchant c,dbo.view_b_clothing s1,dbo.view_b_style s2,dbo.view_b_color s3,#sty p1
WHERE a.setparent_id = b.id AND b.id = c.id AND a.sure_date BETWEEN @begdate AND @enddate
	AND a.clothing_id = s1.id AND s1.style_id=s2.id AND s2.id = p1.id AND s3.id=s1.color_id
GROUP BY c.merchantid,c.s_name,a.form_type,a.form_type_name,a.sure_date,a.selltype,a.code,s2.styleid,s2.s_name,s2.st_year,s2.st_month,s3.colorid,s3.colorname,s1.sizeid,a.comment;

--计算我收到的
INSERT INTO #Main(merchantid,merchant_name,form_type,form_type_name,sure_date,selltype,code,styleid,style_name,st_year,
	st_month,colorid,colorname,sizeid,comment,x_price,discount,s_price,nums,spsums,cr_name)
SELECT c.merchantid,c.s_name,a.form_type,CASE a.form_type WHEN 1001 THEN '发货业务-发货'
		WHEN 1002 THEN '退货业务-退收'WHEN 1003 THEN '退货业务-退收' WHEN 1004 THEN '跨区业务-收货' 
		END form_type_name,
    a.sure_date,a.selltype,a.code,s2.styleid,s2.s_name,s2.st_year,s2.st_month,s3.colorid,s3.colorname,s1.sizeid,a.comment,
	MAX(CASE a.form_type WHEN 1004 THEN a.get_x_price ELSE a.x_price END),
	MAX(CASE a.form_type WHEN 1004 THEN a.get_discount ELSE a.discount END),
	MAX(CASE a.form_type WHEN 1004 THEN a.get_s_price ELSE a.s_price END),SUM(a.nums),
	SUM(CASE a.form_type WHEN 1004 THEN a.get_s_price*a.nums ELSE a.s_price*a.nums END),
    max(sure_name)
FROM [view_report_parent_selloutindentmsell] a,#jms b,dbo.view_b_merchant c,dbo.view_b_clothing s1,dbo.view_b_style s2,dbo.view_b_color s3,#sty p1
WHERE a.getparent_id = b.id AND b.id = c.id AND a.get_sure >0 AND a.getsure_date BETWEEN @begdate AND @enddate
	AND a.clothing_id = s1.id AND s1.style_id=s2.id AND s2.id = p1.id AND s3.id=s1.color_id
GROUP BY c.merchantid,c.s_name,a.form_type,a.form_type_name,a.sure_date,a.selltype,a.code,s2.styleid,s2.s_name,s2.st_year,s2.st_month,s3.colorid,s3.colorname,s1.sizeid,a.comment;

UPDATE A set a.merchant_f_name = b.f_name 
FROM #Main a,b_merchant b where a.merchantid = b.merchantid;

SELECT ROW_NUMBER() OVER(ORDER BY merchantid,form_type,code,styleid) AS system_xuhao,* FROM #Main
");
            // The two dates bind to @begdate and @enddate. BETWEEN includes both ends of the
            // range.
            return builder.Query(
                new
                {
                    begdate = p.Get("filter_begdate").Value,
                    enddate = p.Get("filter_enddate").Value,
                });
        }

        /// <summary>
        /// Builds the same sent and received rows as getReportData, but grouped without sizeid, and
        /// adds one column per size holding quantities. #main and #shou are combined with UNION,
        /// which drops rows that are identical in every column. The size quantities in #size come
        /// only from the sent side. They are summed per style, colour and size and are not negated.
        /// </summary>
        public DataSet GetReportsize(DbBase db, CloudParamEntity p)
        {
            // A fresh builder keeps this batch's temp tables and parameters separate from the
            // other reports.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            //数据权限
            builder.AddPowerMerchant(p);
            // #jms and #sty from these calls filter every query in the batch, including the #size
            // aggregation.
            builder.AddPowerStyle(p);
            // Each temp table is dropped first if it exists, so the batch can run again on the
            // same connection. The size columns come from a dynamic PIVOT. @size lists the
            // bracket-quoted sizeids, such as [M],[L], and @cols adds an int type to each. #sub
            // starts as an empty copy of styleid and colorid, gains those columns, and is then
            // filled from the pivot. If #size is empty, @size stays null and #sub keeps only its
            // two key columns. For example, style S1 colour 01 with M:3 and L:2 gives one #sub row
            // with [M]=3 and [L]=2, and #nums gives 5. That total shows as znums. The left joins
            // keep detail rows that have no size data, leaving their size columns and znums null.
            builder.AppendLine(@"

if object_id('tempdb..#main')<>0 drop table #main
SELECT c.merchantid,c.s_name as merchantname,a.form_type,CASE a.form_type WHEN 1001 THEN '发货业务-发货'
		WHEN 1002 THEN '退货业务-退收' WHEN 1003 THEN '退货业务-退收' WHEN 1004 THEN '跨区业务-发货' 
		END form_type_name,
	a.sure_date,a.selltype,a.code,s2.styleid,s2.s_name as style_name,s2.st_year,s2.st_month,s3.colorid,s3.colorname,a.comment,
	MAX(a.x_price)x_price,MAX(a.discount)discount,MAX(a.s_price)s_price,-1*SUM(a.nums)nums,-1*SUM(a.s_price*a.nums)spsums ,
    max(a.sure_name)cr_name,cast(0 AS varchar(300)) merchant_f_name  into #main
FROM [view_report_parent_selloutindentmsell] a,#jms b,dbo.view_b_merchant c,dbo.view_b_clothing s1,dbo.view_b_style s2,dbo.view_b_color s3,#sty p1
WHERE a.setparent_id = b.id AND b.id = c.id AND a.sure_date BETWEEN @begdate AND @enddate
	AND a.clothing_id = s1.id AND s1.style_id=s2.id AND s2.id = p1.id AND s3.id=s1.color_id
GROUP BY c.merchantid,c.s_name,a.form_type,a.form_type_name,a.sure_date,a.selltype,a.code,s2.styleid,s2.s_name,s2.st_year,s2.st_month,s3.colorid,s3.colorname,a.comment;

--计算我收到的
if object_id('tempdb..#shou')<>0 drop table #shou
SELECT c.merchantid,c.s_name as merchantname,a.form_type ,CASE a.form_type WHEN 1001 THEN '发货业务-发货'
		WHEN 1002 THEN '退货业务-退收'WHEN 1003 THEN '退货业务-退收' WHEN 1004 THEN '跨区业务-收货' 
		END form_type_name,
    a.sure_date,a.selltype,a.code,s2.styleid,s2.s_name as style_name,s2.st_year,s2.st_month,s3.colorid,s3.colorname,a.comment,
	MAX(CASE a.form_type WHEN 1004 THEN a.get_x_price ELSE a.x_price END)x_price,
	MAX(CASE a.form_type WHEN 1004 THEN a.get_discount ELSE a.discount END)discount,
	MAX(CASE a.form_type WHEN 1004 THEN a.get_s_price ELSE a.s_price END)s_price,SUM(a.nums)nums,
	SUM(CASE a.form_type WHEN 1004 THEN a.get_s_price*a.nums ELSE a.s_price*a.nums END)spsums,
    max(sure_name)cr_name ,cast(0 AS varchar) merchant_f_name  into #shou
FROM [view_report_parent_selloutindentmsell] a,#jms b,dbo.view_b_merchant c,dbo.view_b_clothing s1,dbo.view_b_style s2,dbo.view_b_color s3,#sty p1
WHERE a.getparent_id = b.id AND b.id = c.id AND a.get_sure >0  AND a.getsure_date BETWEEN @begdate AND @enddate
	AND a.clothing_id = s1.id AND s1.style_id=s2.id AND s2.id = p1.id AND s3.id=s1.color_id
GROUP BY c.merchantid,c.s_name,a.form_type,a.form_type_name,a.sure_date,a.selltype,a.code,s2.styleid,s2.s_name,s2.st_year,s2.st_month,s3.colorid,s3.colorname,a.comment;

if  object_id('tempdb..#aaa')<>0 drop table #aaa
select * into #aaa from #main union select * from  #shou

UPDATE A set a.merchant_f_name = b.f_name 
FROM #aaa a,b_merchant b where a.merchantid = b.merchantid;


if object_id('tempdb..#size')<>0 drop table #size
select s2.styleid,s3.colorid,size.sizeid,size.showorder, sum(a.nums) nums into #size from  
 [view_report_parent_selloutindentmsell] a,#jms b,dbo.view_b_merchant c,dbo.view_b_clothing s1,dbo.view_b_style s2,dbo.view_b_color s3,#sty p1,b_size size
WHERE a.setparent_id = b.id AND b.id = c.id  and s1.size_id=size.id  AND a.sure_date BETWEEN @begdate AND @enddate
	AND a.clothing_id = s1.id AND s1.style_id=s2.id AND s2.id = p1.id AND s3.id=s1.color_id
	group by s2.styleid,s3.colorid,size.sizeid,size.showorder

if object_id('tempdb..#sub')<>0 drop table #sub
select top 0 styleid,colorid into #sub from #size
declare @sql varchar(8000)
declare @size varchar(8000)
declare @cols varchar(8000)
select @size=ISNULL(@size+',','')+QUOTENAME(sizeid) from #size  GROUP BY sizeid
select @cols=ISNULL(@cols+',','')+QUOTENAME(sizeid)+' int' from #size  GROUP BY sizeid
set @sql='select * from (select styleid,colorid,sizeid,nums from #size)a PIVOT(SUM(nums) FOR sizeid in('+@size+')) AS pvt'
if @size is not null
begin
EXEC ('alter table #sub add '+@cols)
EXEC ('insert into #sub(styleid,colorid,'+@size+') select styleid,colorid,'+@size+' from ('+@sql+')t ')
end

if object_id('tempdb..#nums')<>0 drop table #nums
	select styleid,colorid,sum(nums) nums into #nums from #size group by styleid ,colorid
   

if object_id('tempdb..#ccc')<>0 drop table #ccc

SELECT ROW_NUMBER() OVER(ORDER BY merchantid,form_type,code,a.styleid) AS system_xuhao,a.code,a.colorname,a.comment,a.discount,a.form_type,a.form_type_name,a.merchant_f_name,a.merchantid,a.merchantname,a.nums,
a.style_name,a.s_price,a.selltype,a.spsums,a.st_month,a.st_year,a.sure_date,a.x_price,a.cr_name,c.nums as znums, b.* into #ccc  from #aaa a left join #sub b  on a.styleid=b.styleid and a.colorid=b.colorid left join #nums c on c.styleid=b.styleid and c.colorid=b.colorid

select * from #ccc

select DISTINCT showorder,sizeid from #size order by showorder
");
            // The DataSet holds two result tables. The first is the detail from #ccc with the size
            // columns and znums. The second is each distinct showorder and sizeid pair, sorted by
            // showorder, which matches the pivoted columns.
            return builder.QueryDataSet(
                new
                {
                    begdate = p.Get("filter_begdate").Value,
                    enddate = p.Get("filter_enddate").Value,
                });
        }

        /// <summary>
        /// Runs only the #size aggregation from GetReportsize, with the same permission filters and
        /// date range. It returns the sent quantity per style, colour and size, with its showorder,
        /// without pivoting.
        /// </summary>
        public DataTable Validate(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            //数据权限
            builder.AddPowerMerchant(p);
            // Without these calls the references to #jms and #sty in the batch would have no table
            // to resolve to.
            builder.AddPowerStyle(p);
            // The drop-if-exists guard lets this batch run on a connection where an earlier report
            // already left #size behind.
            builder.AppendLine(@"
if object_id('tempdb..#size')<>0 drop table #size
select s2.styleid,s3.colorid,size.sizeid,size.showorder, sum(a.nums) nums into #size from  
 [view_report_parent_selloutindentmsell] a,#jms b,dbo.view_b_merchant c,dbo.view_b_clothing s1,dbo.view_b_style s2,dbo.view_b_color s3,#sty p1,b_size size
WHERE a.setparent_id = b.id AND b.id = c.id  and s1.size_id=size.id  AND a.sure_date BETWEEN @begdate AND @enddate
	AND a.clothing_id = s1.id AND s1.style_id=s2.id AND s2.id = p1.id AND s3.id=s1.color_id
	group by s2.styleid,s3.colorid,size.sizeid,size.showorder

select * from #size
");
            // QueryTable returns the single SELECT from #size. The dates bind exactly as in the
            // other two methods.
            return builder.QueryTable(
                new
                {
                    begdate = p.Get("filter_begdate").Value,
                    enddate = p.Get("filter_enddate").Value
                });
        }
    }
}
