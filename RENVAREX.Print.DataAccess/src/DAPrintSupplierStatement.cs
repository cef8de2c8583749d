/*
 * Builds a supplier statement print in two parts. The first is a summary table with the opening
 * balance, period movements and closing balance. The second is a detail table of confirmed
 * documents in the date range. Three SQL sources from BLBusinessDataGet are formatted into a T-SQL
 * batch that splits their rows at the begin date. Each of the two batches stages its work in
 * session temp tables and ends by selecting INTO the table name the caller passes.
 */
namespace RENVAREX.Print.DataAccess {
    using Cloud.Public;
    using Cloud.Public.BusinessLogic;
    using Cloud.Public.Entity;
    
    
    /// <summary>
    ///供应商对帐单打印
    ///生成时间: 星期二, 五月 03 2016 15:50:57
    ///</summary>  
    public class DAPrintSupplierStatement {

        ///<summary>
        ///主表 打印 TABLE
        ///</summary>
        ///<param name="db">数据库链接</param>
        ///<param name="main_table">主表表名</param>
        ///<param name="sub_table">子表表名</param>
        ///<param name="filter_supplier">供应商</param>
        ///<param name="filter_begdate">开始日期</param>
        ///<param name="filter_enddate">结束日期</param>
        ///<param name="company">公司名称</param>
        ///<param name="p">参数</param>
        public void GetPrintSupplierStatementTable(DbBase db, string main_table, string sub_table, string filter_supplier, string filter_begdate, string filter_enddate, string company, CloudParamEntity p) {
            BLBusinessDataGet busdata = new BLBusinessDataGet();
            CloudParamEntity parameter = p;
            // The source queries get a begin date of 1900-01-01 instead of filter_begdate. The
            // caller's filter_begdate is applied only inside the SQL below, where it separates
            // opening amounts from period amounts.
            parameter.Items.Add(new CloudParameter("filter_date", "true"));
            parameter.Items.Add(new CloudParameter("filter_begdate", "1900-01-01"));
            parameter.Items.Add(new CloudParameter("filter_enddate", filter_enddate));
            // The three returned strings become {0}, {1} and {2} in the batch. Sources {0} and {2}
            // must expose code, supplier_id, sure_date, s_price and nums. Source {1} must expose
            // supplier_id, sure_date, yfsums and yssums.
            string tableInDepot = busdata.GetIndepot(db, parameter);
            string tableCertSupplier = busdata.GetCertSupplier(db, parameter);
            string tableOutDepot = busdata.GetOutdepot(db, parameter);
            // The batch drops its temp tables before creating them, so running it again on a
            // session that still holds them does not fail at CREATE TABLE.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity((DbFactory)db);
            // Each amount kind is inserted as its own row, with the other columns left NULL, so
            // ISNULL is needed when the rows are collapsed per supplier. Rows dated before
            // @filter_begdate form qcsums: received 500 plus yfsums 20, minus returns 50, minus
            // yssums 300, gives 170. #zhgroup stacks the opening and period rows, so a supplier
            // that has only one of the two still appears. The closing balance qmsums is then, for
            // example, 170 + 200 + 0 - 0 - 100 = 270.
            sqlBuilder.Sql.AppendFormat(@"IF OBJECT_ID('tempdb..#qcgroup')<>0 DROP TABLE #qcgroup;
IF OBJECT_ID('tempdb..#bqgroup')<>0 DROP TABLE #bqgroup;
IF OBJECT_ID('tempdb..#zhgroup')<>0 DROP TABLE #zhgroup;
IF OBJECT_ID('tempdb..#qcsums')<>0 DROP TABLE #qcsums;
IF OBJECT_ID('tempdb..#bqsums')<>0 DROP TABLE #bqsums;
IF OBJECT_ID('tempdb..#zhsums')<>0 DROP TABLE #zhsums;
CREATE TABLE #qcgroup(
   supplier_id VARCHAR(50),
   shsums NUMERIC(18,6),
   yfsums NUMERIC(18,6),
   tcsums NUMERIC(18,6),
   yssums NUMERIC(18,6)
)
CREATE TABLE #bqgroup(
   supplier_id VARCHAR(50),
   shsums NUMERIC(18,6),
   yfsums NUMERIC(18,6),
   tcsums NUMERIC(18,6),
   yssums NUMERIC(18,6)
)
create table #zhgroup(
   supplier_id varchar(50),
   qcsums NUMERIC(18,6),
   shsums NUMERIC(18,6),
   yfsums NUMERIC(18,6),
   tcsums NUMERIC(18,6),
   yssums NUMERIC(18,6)
)
INSERT INTO #qcgroup(supplier_id,shsums)
SELECT supplier_id,SUM(shsums) AS shsums FROM
(
SELECT a.code,a.supplier_id,CONVERT(NUMERIC(18,2),SUM(a.s_price * a.nums)) AS shsums
from {0} a
where a.sure_date<@filter_begdate
GROUP BY a.code,a.supplier_id
) a
GROUP BY supplier_id

INSERT INTO #qcgroup(supplier_id,yfsums)
select a.supplier_id,CONVERT(NUMERIC(18,2),SUM(a.yfsums)) AS yfsums --应付，应收
from {1} a
where a.sure_date<@filter_begdate
group by a.supplier_id

INSERT INTO #qcgroup(supplier_id,tcsums)
SELECT supplier_id,SUM(tcsums) AS tcsums FROM
(
SELECT a.code,a.supplier_id,CONVERT(NUMERIC(18,2),SUM(a.s_price * nums)) as tcsums
from {2} a
where a.sure_date<@filter_begdate
group by a.code,a.supplier_id
) a
GROUP BY supplier_id

INSERT INTO #qcgroup(supplier_id,yssums)
select a.supplier_id,sum(a.yssums) as yssums --已付，已收
from {1} a
where a.sure_date<@filter_begdate
group by a.supplier_id

--期初金额
SELECT supplier_id,SUM(ISNULL(shsums,0))+SUM(ISNULL(yfsums,0))-SUM(ISNULL(tcsums,0))-SUM(ISNULL(yssums,0)) AS qcsums
into #qcsums
FROM #qcgroup
GROUP BY supplier_id

INSERT INTO #bqgroup(supplier_id,shsums)
SELECT supplier_id,SUM(shsums) AS shsums FROM
(
SELECT a.code,a.supplier_id,CONVERT(NUMERIC(18,2),SUM(a.s_price * a.nums)) AS shsums
from {0} a
where a.sure_date>=@filter_begdate
GROUP BY a.code,a.supplier_id
) a
GROUP BY supplier_id

INSERT INTO #bqgroup(supplier_id,yfsums)
select a.supplier_id,CONVERT(NUMERIC(18,2),SUM(a.yfsums)) AS yfsums --应付，应收
from {1} a
where a.sure_date>=@filter_begdate
group by a.supplier_id

INSERT INTO #bqgroup(supplier_id,tcsums)
SELECT supplier_id,SUM(tcsums) AS tcsums FROM
(
SELECT a.code,a.supplier_id,CONVERT(NUMERIC(18,2),SUM(a.s_price * nums)) as tcsums
from {2} a
where a.sure_date>=@filter_begdate
group by a.code,a.supplier_id
) a
GROUP BY supplier_id

INSERT INTO #bqgroup(supplier_id,yssums)
select a.supplier_id,CONVERT(NUMERIC(18,2),SUM(a.yssums)) as yssums --已付，已收
from {1} a
where a.sure_date>=@filter_begdate
group by a.supplier_id

--本期金额
SELECT supplier_id,SUM(ISNULL(shsums,0)) as shsums,SUM(ISNULL(yfsums,0)) as yfsums,SUM(ISNULL(tcsums,0)) as tcsums,SUM(ISNULL(yssums,0)) AS yssums
into #bqsums
FROM #bqgroup
GROUP BY supplier_id

INSERT INTO #zhgroup(supplier_id,qcsums)
SELECT supplier_id,qcsums FROM #qcsums

INSERT INTO #zhgroup(supplier_id,shsums,yfsums,tcsums,yssums)
SELECT supplier_id,shsums,yfsums,tcsums,yssums FROM #bqsums

select supplier_id,sum(qcsums) as qcsums,sum(shsums) as shsums,sum(yfsums) as yfsums,sum(tcsums) as tcsums,sum(yssums) as yssums
into #zhsums
from #zhgroup a
group by supplier_id

IF OBJECT_ID('tempdb..#table')<>0 DROP TABLE #table;
select a.supplier_id,b.supplierid,b.s_name,b.helpid,ISNULL(a.qcsums,0) as qcsums,ISNULL(a.shsums,0) as shsums,ISNULL(a.yfsums,0) as yfsums,ISNULL(a.tcsums,0) as tcsums,ISNULL(a.yssums,0) as yssums,ISNULL(a.qcsums,0)+ISNULL(a.shsums,0)+ISNULL(a.yfsums,0)-ISNULL(a.tcsums,0)-ISNULL(a.yssums,0) AS qmsums 
into #table
from #zhsums a
INNER JOIN b_supplier b ON a.supplier_id=b.id
WHERE supplier_id=@filter_supplier
ORDER BY b.supplierid
", tableInDepot, tableCertSupplier, tableOutDepot);
            // At this point #table holds only the row for @filter_supplier, joined to b_supplier
            // for its code, name and helpid. The appended statement sets the shape of the output.
            p.Set("filter_point", "true");
            if (p.CheckParameter("filter_point")) {
                // This branch rounds every amount to two decimals and adds both dates as
                // 10-character strings, next to the company label and the row number.
                sqlBuilder.AppendLine(@" 
 SELECT @company AS company, row_number() over(order by supplierid) as xuhao,CONVERT(VARCHAR(10),@filter_begdate) as filter_begdate,CONVERT(VARCHAR(10), @filter_enddate) as filter_enddate,supplier_id,supplierid,s_name,helpid,CONVERT(NUMERIC(18, 2), qcsums) as qcsums,CONVERT(NUMERIC(18, 2), shsums) as shsums,CONVERT(NUMERIC(18, 2), yfsums) as yfsums,CONVERT(NUMERIC(18, 2), tcsums) as tcsums,CONVERT(NUMERIC(18, 2), yssums) as yssums,CONVERT(NUMERIC(18, 2), qmsums) as qmsums 
INTO {0}
FROM #table");
            } else {
                // Copies #table unrounded, adding only the company label and the row number.
                sqlBuilder.AppendLine("select @company AS company, row_number() over(order by supplierid) as xuhao,* \r\nINTO {0}\r\nfrom #table");
            }

            ((DbFactory)db).Execute(string.Format(sqlBuilder.Sql.ToString(), main_table), new { filter_supplier, filter_begdate, filter_enddate, company });

            // A fresh builder starts the detail batch. Its parameter object has no company,
            // because this SQL never reads @company.
            sqlBuilder = new SqlBuilderEntity((DbFactory)db);
            // #sub gathers confirmed (sure > 0) documents for this supplier whose sure_date falls
            // between the begin and end dates, inclusive. Stock-in bills contribute their line
            // total as yfsums. Returns contribute yfsums 0 and their line total as yssums.
            // Confirmation detail lines keep their own amounts. formtype is '1' for the two depot
            // kinds and '0' for confirmations.
            sqlBuilder.Sql.Append(@"DECLARE @begtime DATETIME,@endtime DATETIME
SELECT @begtime=@filter_begdate;
SELECT @endtime=@filter_enddate;

IF OBJECT_ID('tempdb..#sub')<>0 DROP TABLE #sub

CREATE TABLE #sub(
   sure_date Datetime,
   d_type VARCHAR(50),
   code VARCHAR(50),
   st_zy VARCHAR(50),
   znums INT,
   yfsums NUMERIC(18,6),
   yssums NUMERIC(18,6),
   cr_name VARCHAR(100),
   cr_date Datetime,
   sure_name VARCHAR(100),
   comment VARCHAR(100),
   bill_id varchar(50),
   formtype VARCHAR(50)
)

INSERT INTO #sub(sure_date,d_type,code,st_zy,znums,yfsums,yssums,cr_name,cr_date,sure_name,comment,bill_id,formtype)
SELECT a.sure_date,'入库业务' AS d_type,a.code,'应付'+a.code+'生产入库单货款' AS st_zy,a.znums,SUM(b.s_price*b.nums) as yfsums,0 AS yssums,a.cr_name,a.cr_date,a.sure_name,a.comment,a.id as bill_id , '1' as formtype
FROM u_indepot a
inner join u_indepotsub b on a.id=b.code
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND a.supplier_id=@filter_supplier
GROUP BY a.sure_date,a.code,a.znums,a.cr_name,a.cr_date,a.sure_name,a.comment,a.id

INSERT INTO #sub(sure_date,d_type,code,st_zy,znums,yfsums,yssums,cr_name,cr_date,sure_name,comment,bill_id,formtype)
SELECT a.sure_date,'退厂业务' AS d_type,a.code,'应付'+a.code+'次品退货单货款' AS st_zy,a.znums,0 AS yfsums,SUM(b.s_price*b.nums) as yfsums,a.cr_name,a.cr_date,a.sure_name,a.comment,a.id as bill_id, '1' as formtype
FROM dbo.u_outdepot a
INNER JOIN dbo.u_outdepotsub b ON a.id=b.code
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND a.supplier_id=@filter_supplier
GROUP BY a.sure_date,a.code,a.znums,a.cr_name,a.cr_date,a.sure_name,a.comment,a.id

INSERT INTO #sub(sure_date,d_type,code,st_zy,znums,yfsums,yssums,cr_name,cr_date,sure_name,comment,bill_id,formtype)
SELECT a.sure_date,'收款凭证' AS d_type,a.code,b.st_zy,0 AS znums,b.yfsums,b.yssums,a.cr_name,a.cr_date,a.sure_name,a.comment,a.id as bill_id, '0' as formtype
FROM dbo.u_certsup a
INNER JOIN dbo.u_certsub b ON a.id=b.code
WHERE a.sure > 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND a.supplier_id=@filter_supplier");
            p.Set("filter_point", "true");
            if (p.CheckParameter("filter_point")) {
                // Rounds both amounts to two decimals and numbers the rows by sure_date. Rows with
                // the same sure_date have no fixed relative order.
                sqlBuilder.AppendLine(@"
            select row_number() over(order by sure_date) as xuhao,sure_date,d_type,code,st_zy,znums,CONVERT(NUMERIC(18, 2), yfsums) as yfsums,CONVERT(NUMERIC(18, 2), yssums) as yssums,cr_name,cr_date,sure_name,comment,bill_id,formtype 
            INTO {0}
            from #sub");
            } else {
                // Copies every #sub column as stored, at six decimals, plus the row number.
                sqlBuilder.AppendLine("SELECT ROW_NUMBER() OVER(ORDER BY sure_date) AS xuhao,*  INTO {0} FROM #sub");
            }

            ((DbFactory)db).Execute(string.Format(sqlBuilder.Sql.ToString(), sub_table), new { filter_supplier, filter_begdate, filter_enddate });
        }
    }
}
