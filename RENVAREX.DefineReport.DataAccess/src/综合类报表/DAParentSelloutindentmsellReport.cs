/*
 * Builds a goods-movement report, limited to the merchants and styles the caller may see, in a
 * temporary table created with fixed columns. One insert takes documents sent by a listed
 * merchant, matched on setparent_id and sure_date, with quantity and amount negated. A second
 * insert takes documents received, matched on getparent_id, a positive get_sure and getsure_date,
 * with positive figures. A final update fills in each row's merchant full name from b_merchant by
 * merchantid.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess.综合类报表
{
    /// <summary>                                                                   
    /// 原厂家销售报表                                         
    /// </summary>                                                                  
    public class DAParentSelloutindentmsellReport
    {
        /// <summary>
        /// 取报表中数据
        /// </summary>
        public string getReportData(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The SQL joins #jms and #sty, which it does not create itself, to limit merchants and
            // styles.
            sql.AddPowerMerchant(p);
            sql.AddPowerStyle(p);

            // Sent rows carry -1 times the totals, so 5 units at 20 give nums -5 and spsums -100.
            // For form type 1004 the received side uses the get_ prices, and form types other than
            // 1001 to 1004 get a null form_type_name. Rows are grouped per document, style,
            // colour, size and date, taking the largest price in each group.
            sql.AppendLine(@"
CREATE TABLE @@temptable(
	merchantid VARCHAR(100),merchant_name VARCHAR(300),merchant_f_name varchar(300),form_type INT,
	form_type_name VARCHAR(100),sure_date datetime,selltype VARCHAR(100),code VARCHAR(100),
	styleid VARCHAR(100),style_name VARCHAR(300),st_year VARCHAR(100),st_month VARCHAR(100),colorid VARCHAR(50),colorname VARCHAR(100),sizeid VARCHAR(100),comment VARCHAR(300),
	x_price NUMERIC(18,6),discount NUMERIC(18,6),s_price NUMERIC(18,6),nums INT,spsums NUMERIC(18,6),
    cr_name varchar(100)
);

--计算我发出的
INSERT INTO @@temptable(merchantid,merchant_name,form_type,form_type_name,sure_date,selltype,code,styleid,style_name,st_year,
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
INSERT INTO @@temptable(merchantid,merchant_name,form_type,form_type_name,sure_date,selltype,code,styleid,style_name,st_year,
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
FROM @@temptable a,b_merchant b where a.merchantid = b.merchantid;
");
            // The begin and end dates apply to sure_date on the sent side and to getsure_date on
            // the received side.
            sql.Execute(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value
            });
            return sql.TableName;
        }

    }
}
