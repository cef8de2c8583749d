/*
 * Builds one T-SQL batch for a delivery-and-return report, runs it, and leaves the result in the
 * table the caller names. Permission setup comes first, then #temp1 is created and a status and
 * date filter is built from the parameters. #cloth then collects clothing rows whose style appears
 * in #sty. Four INSERTs copy grouped document lines into #temp1: from u_sell, from u_msell twice
 * (once as received, once as sent) and from u_outindent, all with the same filter text. A final
 * grouped SELECT adds depot, style, color, size and merchant details, computes cost and profit,
 * and writes INTO the target table.
 */
using Cloud.Public.Entity;
using Cloud.Public;

namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// Holds no fields, so calls share no state; each call builds its own SqlBuilderEntity. In the
    /// inserts, a blank salestype or selltype becomes a label that starts with the same letter, A
    /// to D, as the row's dtype. For received transfers, selltype tries getselltype first, then
    /// selltype, then that label.
    /// </summary>
    public class DAComplexAdvanceAndBackReport
    {
        /// <summary>
        /// 插数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data_table">临时表名</param>
        /// <param name="p"></param>
        public void Insertdata_table(DbFactory db, string data_table, CloudParamEntity p)
        {
            // Every SQL fragment below is appended to entity.Sql, and the whole text is run once
            // by entity.Execute at the end with the two date parameters.
            var entity = new SqlBuilderEntity(db);
            #region 权限
            // The queries below limit rows only by joining #sty, #setdpt and #getdpt, and no
            // statement in this method creates these tables; these calls receive p and run before
            // any SQL is appended. The two inbound inserts test setdepot_id against #setdpt and
            // depot_id against #getdpt. The two outbound inserts swap those roles and also store
            // setdepot_id, not depot_id, as depot_id.
            entity.AddPowerSetdpt(p);
            entity.AddPowerGetdpt(p);
            entity.AddPowerStyle(p);
            #endregion
            // Inbound inserts (delivery, transfer received) fill only fh_* and outbound inserts
            // (return, transfer sent) fill only th_*, so the other side stays NULL. jf_* holds
            // positive amounts for inbound rows and negated amounts for outbound rows. Example: a
            // delivery of 10 pieces at s_price 50 gives jf_nums 10 and jf_spsums 500, and a return
            // of 3 at 50 gives -3 and -150, netting 7 and 350. Dropping any existing #temp1 first
            // keeps CREATE TABLE from failing on a repeated run in the same session.
            entity.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1')<>0 DROP TABLE #temp1;
CREATE TABLE #temp1
(
	code VARCHAR(100) NULL ,
	bill VARCHAR(100) NULL ,
	sure_date CHAR(10) NULL ,
	sure_year INT NULL ,
	sure_month INT NULL ,
	sure_day INT NULL ,
    salestype VARCHAR(100) NULL ,
	selltype VARCHAR(100) NULL ,
    rptsize_id INT NULL ,
	setdepot_id BIGINT NULL ,
	getdepot_id BIGINT NULL ,
	depot_id BIGINT NULL ,
	comment VARCHAR(1000) NULL ,
	oldclothing VARCHAR(50) NULL ,
	clothingid VARCHAR(50) NULL ,
	style_id BIGINT NULL ,
	color_id BIGINT NULL ,
	size_id BIGINT NULL ,
    --发货
	fh_j_price NUMERIC(18,6) NULL ,
	fh_x_price NUMERIC(18,6) NULL ,
	fh_s_price NUMERIC(18,6) NULL ,
	fh_discount NUMERIC(18,6) NULL ,
	fh_nums INT NULL ,
	fh_xpsums NUMERIC(18,6) NULL ,
	fh_jpsums NUMERIC(18,6) NULL ,
	fh_spsums NUMERIC(18,6) NULL ,
	fh_jcost NUMERIC(18,6) NULL ,
	fh_hcost NUMERIC(18,6) NULL ,
    --退货
	th_j_price NUMERIC(18,6) NULL ,
	th_x_price NUMERIC(18,6) NULL ,
	th_s_price NUMERIC(18,6) NULL ,
	th_discount NUMERIC(18,6) NULL ,
	th_nums INT NULL ,
	th_jpsums NUMERIC(18,6) NULL ,
	th_xpsums NUMERIC(18,6) NULL ,
	th_spsums NUMERIC(18,6) NULL ,
	th_jcost NUMERIC(18,6) NULL ,
	th_hcost NUMERIC(18,6) NULL ,
    --净发
	jf_nums INT NULL ,
	jf_xpsums NUMERIC(18,6) NULL ,
	jf_jpsums NUMERIC(18,6) NULL ,
	jf_spsums NUMERIC(18,6) NULL ,
	formtype INT NULL ,
	dtype VARCHAR(50) NULL
);");
            #region 判断

            // This string is placed by string.Format into the WHERE 1 = 1 {0} of all four inserts,
            // and each insert aliases its header table as a. An empty string leaves just WHERE 1 =
            // 1, which keeps every joined line.
            string filter = "";
            //按钮过滤开始
            if (p.Get("filter_all_form").Value != "True")
            {
                // The status filter applies only when filter_all_form is not exactly the string
                // "True". Codes 1 to 5 compare chk_sure and sure with zero, and any other code
                // adds nothing, so all statuses are kept. Example: code 3 keeps headers with
                // chk_sure above 0 whose sure is still 0.
                switch (p.Get("filter_formtype").Value)
                {
                    case "1":
                        filter += @"AND a.chk_sure > 0";
                        break;
                    case "2":
                        filter += @"AND a.sure > 0";
                        break;
                    case "3":
                        filter += @"AND chk_sure > 0 AND sure = 0";
                        break;
                    case "4":
                        filter += @"AND sure = 0";
                        break;
                    // Code 5 also needs chk_sure to be 0, so it returns a subset of the rows code
                    // 4 returns.
                    case "5":
                        filter += @"AND chk_sure = 0 AND sure = 0";
                        break;
                }
            }
            //时间类型
            switch (p.Get("filter_datetype").Value)
            {
                // filter_datetype chooses which header date the range tests: 0 tests sure_date, 1
                // tests chk_date and 2 tests cr_date. Any other value adds no date condition.
                // BETWEEN includes both the begin and the end value.
                case "0":
                    filter += @"AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate";
                    break;
                case "1":
                    filter += @"AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate";
                    break;
                case "2":
                    filter += @"AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate";
                    break;
            }
            //按钮过滤结束

            #endregion

            #region 临时表准备

            entity.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#cloth') <> 0 DROP TABLE #cloth;
SELECT a.id,a.oldclothing,a.clothingid,a.style_id,a.color_id,a.size_id,
       a.rptsize_id,b.j_cost,b.h_cost
INTO #cloth
FROM dbo.b_clothing AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN #sty AS c ON a.style_id = c.id 
                ");

            #endregion

            //发货单
            entity.Sql.AppendLine(string.Format(@"
--发货单(入货)
INSERT INTO #temp1(code,bill,sure_date,sure_year,sure_month,sure_day,salestype,selltype,rptsize_id,setdepot_id,getdepot_id,depot_id,comment,
                   oldclothing,clothingid,style_id,color_id,size_id,fh_j_price,fh_x_price,fh_s_price,fh_discount,fh_nums,fh_xpsums,
                   fh_jpsums,fh_spsums,jf_nums,jf_xpsums,jf_jpsums,jf_spsums,fh_jcost,fh_hcost,formtype,dtype)
SELECT a.code ,
       a.bill ,
       CONVERT(CHAR(10), a.sure_date, 126) AS sure_date ,
       YEAR(a.sure_date) AS sure_year ,
       MONTH(a.sure_date) AS sure_month ,
       DAY(a.sure_date) AS sure_day ,
       CASE WHEN ISNULL(a.salestype,'') = '' THEN 'A发货_其他' ELSE a.salestype END AS salestype ,
       CASE WHEN ISNULL(a.selltype,'') = '' THEN 'A发货_其他' ELSE a.selltype END AS selltype ,
       c.rptsize_id, 
       a.setdepot_id ,
       a.depot_id ,
       a.depot_id ,
       a.comment ,
       c.oldclothing ,
       c.clothingid ,
       MAX(c.style_id) AS style_id ,
       MAX(c.color_id) AS color_id ,
       MAX(c.size_id) AS size_id ,
       AVG(b.j_price) AS fh_j_price ,
       AVG(b.x_price) AS fh_x_price ,
       AVG(b.s_price) AS fh_s_price ,
       AVG(b.discount) AS fh_discount ,
       ISNULL(SUM(b.nums), 0) AS fh_nums ,
       ISNULL(SUM(b.nums * b.x_price), 0) AS fh_xpsums ,
       ISNULL(SUM(b.nums * b.j_price), 0) AS fh_jpsums ,
       ISNULL(SUM(b.nums * b.s_price), 0) AS fh_spsums ,
       ISNULL(SUM(b.nums), 0) AS jf_nums ,
       ISNULL(SUM(b.nums * b.x_price), 0) AS jf_xpsums ,
       ISNULL(SUM(b.nums * b.j_price), 0) AS jf_jpsums ,
       ISNULL(SUM(b.nums * b.s_price), 0) AS jf_spsums ,
       AVG(c.j_cost) AS fh_jcost ,
       AVG(c.h_cost) AS fh_hcost ,
       1 AS formtype ,
       'A发货单' AS dtype
FROM dbo.u_sell AS a
     INNER JOIN dbo.u_sellsub AS b ON a.id = b.code
     INNER JOIN #cloth AS c ON b.clothing_id = c.id
     INNER JOIN #setdpt AS t1 ON a.setdepot_id = t1.id
     INNER JOIN #getdpt AS t2 ON a.depot_id = t2.id
WHERE 1 = 1 {0}
GROUP BY a.code,a.bill,CONVERT(CHAR(10),a.sure_date,126),YEAR(a.sure_date),MONTH(a.sure_date),
         DAY(a.sure_date),a.salestype,a.selltype,rptsize_id,a.setdepot_id,a.depot_id,a.comment,c.oldclothing,c.clothingid;", filter));


            //跨区调货收货单
            entity.Sql.AppendLine(string.Format(@"
--跨区调货收货单(入货)
INSERT INTO #temp1(code,bill,sure_date,sure_year,sure_month,sure_day,a.salestype,selltype,rptsize_id,setdepot_id,getdepot_id,depot_id,comment,
                   oldclothing,clothingid,style_id,color_id,size_id,fh_j_price,fh_x_price,fh_s_price,fh_discount,fh_nums,fh_spsums,jf_nums,fh_xpsums,fh_jpsums,
                   jf_spsums,jf_xpsums,jf_jpsums,fh_jcost,fh_hcost,formtype,dtype)
SELECT a.code ,
       a.bill ,
       CONVERT(CHAR(10), a.sure_date, 126) AS sure_date ,
       YEAR(a.sure_date) AS sure_year ,
       MONTH(a.sure_date) AS sure_month ,
       DAY(a.sure_date) AS sure_day ,
       CASE WHEN ISNULL(a.salestype,'') = '' THEN 'B调收_其他' ELSE a.salestype END AS salestype ,
       CASE WHEN ISNULL(a.getselltype,'') = '' THEN 
            CASE WHEN ISNULL(a.selltype,'') = '' THEN 'B调收_其他' ELSE a.selltype END
                 ELSE a.getselltype END AS selltype ,
       c.rptsize_id, 
       a.setdepot_id ,
       a.depot_id ,
       a.depot_id ,
       a.comment ,
       c.oldclothing ,
       c.clothingid ,
       MAX(c.style_id) AS style_id ,
       MAX(c.color_id) AS color_id ,
       MAX(c.size_id) AS size_id ,
       AVG(b.j_price) AS fh_j_price ,
       AVG(b.get_x_price) AS fh_x_price ,
       AVG(b.get_s_price) AS fh_s_price ,
       AVG(b.get_discount) AS fh_discount ,
       ISNULL(SUM(b.nums), 0) AS fh_nums ,
       ISNULL(SUM(b.nums * b.get_s_price), 0) AS fh_spsums ,
       ISNULL(SUM(b.nums), 0) AS jf_nums ,
       ISNULL(SUM(b.nums * b.get_x_price), 0) AS fh_xpsums ,
       ISNULL(SUM(b.nums * b.j_price), 0) AS fh_jpsums ,
       ISNULL(SUM(b.nums * b.get_s_price), 0) AS jf_spsums ,
       ISNULL(SUM(b.nums * b.get_x_price), 0) AS jf_xpsums ,
       ISNULL(SUM(b.nums * b.j_price), 0) AS jf_jpsums ,
       AVG(c.j_cost) AS fh_jcost ,
       AVG(c.h_cost) AS fh_hcost ,
       2 AS formtype ,
       'B跨区调货收货单' dtype
FROM dbo.u_msell a
     INNER JOIN dbo.u_msellsub b ON a.id = b.code
     INNER JOIN #cloth AS c ON b.clothing_id = c.id
     INNER JOIN #setdpt AS t1 ON a.setdepot_id = t1.id
     INNER JOIN #getdpt AS t2 ON a.depot_id = t2.id
WHERE 1 = 1 {0}
GROUP BY a.code,a.bill,CONVERT(CHAR(10),a.sure_date,126),YEAR(a.sure_date),MONTH(a.sure_date),DAY(a.sure_date),a.selltype,a.salestype,a.getselltype,rptsize_id,a.setdepot_id,a.depot_id,a.comment,c.oldclothing,c.clothingid;", filter));

            //退货收货单
            entity.Sql.AppendLine(string.Format(@"
--退货收货单(出货)
INSERT INTO #temp1(code,bill,sure_date,sure_year,sure_month,sure_day,salestype,selltype,rptsize_id,setdepot_id,getdepot_id,depot_id,comment,oldclothing,clothingid,
                   style_id,color_id,size_id,th_j_price,th_x_price,th_s_price,th_discount,th_nums,th_spsums,jf_nums,jf_spsums,th_xpsums,th_jpsums,
                   jf_xpsums,jf_jpsums,th_jcost,th_hcost,formtype,dtype)
SELECT a.code ,
       a.bill ,
       CONVERT(CHAR(10), a.sure_date, 126) AS sure_date ,
       YEAR(a.sure_date) AS sure_year ,
       MONTH(a.sure_date) AS sure_month ,
       DAY(a.sure_date) AS sure_day ,
       CASE WHEN ISNULL(a.salestype,'') = '' THEN 'C退收_其他' ELSE a.salestype END AS salestype ,
       CASE WHEN ISNULL(a.selltype,'') = '' THEN 'C退收_其他' ELSE a.selltype END AS selltype ,
       c.rptsize_id, 
       a.setdepot_id ,
       a.depot_id ,
       a.setdepot_id ,
       a.comment ,
       c.oldclothing ,
       c.clothingid ,
       MAX(c.style_id) AS style_id ,
       MAX(c.color_id) AS color_id ,
       MAX(c.size_id) AS size_id ,
       AVG(b.j_price) AS th_j_price ,
       AVG(b.x_price) AS th_x_price ,
       AVG(b.s_price) AS th_s_price ,
       AVG(b.discount) AS th_discount ,
       ISNULL(SUM(b.nums), 0) AS th_nums ,
       ISNULL(SUM(b.nums * b.s_price), 0) AS th_spsums ,
       -ISNULL(SUM(b.nums), 0) AS jf_nums ,
       -ISNULL(SUM(b.nums * b.s_price), 0) AS jf_spsums ,
       ISNULL(SUM(b.nums * b.x_price), 0) AS th_xpsums ,
       ISNULL(SUM(b.nums * b.j_price), 0) AS th_jpsums ,
       -ISNULL(SUM(b.nums * b.x_price), 0) AS jf_xpsums ,
       -ISNULL(SUM(b.nums * b.j_price), 0) AS jf_jpsums ,
       AVG(c.j_cost) AS th_jcost ,
       AVG(c.h_cost) AS th_hcost ,
       3 AS formtype ,
       'C退货收货单' AS dtype
FROM dbo.u_outindent a
     INNER JOIN dbo.u_outindentsub b ON a.id = b.code
     INNER JOIN #cloth AS c ON b.clothing_id = c.id
     INNER JOIN #setdpt AS t1 ON a.depot_id = t1.id
     INNER JOIN #getdpt AS t2 ON a.setdepot_id = t2.id
WHERE 1 = 1 {0}
GROUP BY a.code,a.bill,CONVERT(CHAR(10),a.sure_date,126),YEAR(a.sure_date),MONTH(a.sure_date),DAY(a.sure_date),a.salestype,a.selltype,rptsize_id,a.setdepot_id,a.depot_id,a.comment,c.oldclothing,c.clothingid; ", filter));

            //跨区调货发货单
            entity.Sql.AppendLine(string.Format(@"
--跨区调货发货单(出货)
INSERT INTO #temp1(code,bill,sure_date,sure_year,sure_month,sure_day,salestype,selltype,rptsize_id,setdepot_id,getdepot_id,depot_id,comment,
                   oldclothing,clothingid,style_id,color_id,size_id,th_j_price,th_x_price,th_s_price,th_discount,th_nums,th_spsums,
                   jf_nums,jf_spsums,th_xpsums,th_jpsums,jf_xpsums,jf_jpsums,th_jcost,th_hcost,formtype,dtype)
SELECT a.code ,
       a.bill ,
       CONVERT(CHAR(10), a.sure_date, 126) AS sure_date ,
       YEAR(a.sure_date) AS sure_year ,
       MONTH(a.sure_date) AS sure_month ,
       DAY(a.sure_date) AS sure_day ,
       CASE WHEN ISNULL(a.salestype,'') = '' THEN 'D调发_其他' ELSE a.salestype END AS salestype ,
       CASE WHEN ISNULL(a.selltype,'') = '' THEN 'D调发_其他' ELSE a.selltype END AS selltype ,
       c.rptsize_id, 
       a.setdepot_id ,
       a.depot_id ,
       a.setdepot_id ,
       a.comment ,
       c.oldclothing ,
       c.clothingid ,
       MAX(c.style_id) ,
       MAX(c.color_id) AS color_id ,
       MAX(c.size_id) AS size_id ,
       AVG(b.j_price) AS th_j_price ,
       AVG(b.x_price) AS th_x_price ,
       AVG(b.s_price) AS th_s_price ,
       AVG(b.discount) AS th_discount ,
       ISNULL(SUM(b.nums), 0) AS th_nums ,
       ISNULL(SUM(b.nums * b.s_price), 0) AS th_spsums ,
       -ISNULL(SUM(b.nums), 0) AS jf_nums ,
       -ISNULL(SUM(b.nums * b.s_price), 0) AS jf_spsums ,
       ISNULL(SUM(b.nums * b.x_price), 0) AS th_xpsums ,
       ISNULL(SUM(b.nums * b.j_price), 0) AS th_jpsums ,
       -ISNULL(SUM(b.nums * b.x_price), 0) AS jf_xpsums ,
       -ISNULL(SUM(b.nums * b.j_price), 0) AS jf_jpsums ,
       AVG(c.j_cost) AS th_jcost ,
       AVG(c.h_cost) AS th_hcost ,
       2 AS formtype ,
       'D跨区调货发货单' AS dtype
FROM dbo.u_msell a
     INNER JOIN dbo.u_msellsub b ON a.id = b.code
     INNER JOIN #cloth AS c ON b.clothing_id = c.id
     INNER JOIN #setdpt AS t1 ON a.depot_id = t1.id
     INNER JOIN #getdpt AS t2 ON a.setdepot_id = t2.id
WHERE 1 = 1 {0}
GROUP BY a.code,a.bill,CONVERT(CHAR(10),a.sure_date,126),YEAR(a.sure_date),MONTH(a.sure_date),DAY(a.sure_date),a.salestype,a.selltype,rptsize_id,a.setdepot_id,a.depot_id,a.comment,c.oldclothing,c.clothingid;", filter));



            // Regroups #temp1 by depots, style, document, date, sales and sell type, size group,
            // comment and clothing, then writes INTO data_table by concatenating that name into
            // the text. Outbound rows leave fh_jcost NULL, so fh_jcost <> 0 is not true for them
            // and the CASE uses th_jcost; if a group holds only outbound rows, SUM(fh_nums) is
            // NULL, not 0. Profit is jf_spsums minus jf_nums times that cost, for example 350 - 7
            // * 30 = 140. When filter_isdistrict is false, only rows whose two merchants have
            // different parentid values are kept.
            entity.Sql.AppendLine(@"
SELECT a.setdepot_id ,
       a.getdepot_id ,
       a.depot_id ,
       style_id ,
       a.code ,
       a.bill ,
       a.sure_date ,
       a.sure_year ,
       a.sure_month ,
       a.sure_day ,
       a.salestype ,
       a.selltype ,
       MAX(b.depotid) AS depotid,
       MAX(b.s_name) AS depot_name ,
       a.comment ,
       a.rptsize_id, 
       a.oldclothing,
       a.clothingid,
       MAX(c.styleid) AS styleid ,
       MAX(c.s_name) AS style_name ,
       MAX(c.helpid) AS style_help ,
       MAX(d.colorid) AS colorid ,
       MAX(d.colorname) AS color_name ,
       MAX(e.sizeid) AS sizeid ,
       MAX(e.showorder) AS size_showorder ,
       MAX(a.fh_j_price) AS fh_j_price ,
       MAX(a.fh_x_price) AS fh_x_price ,
       MAX(a.fh_s_price) AS fh_s_price ,
       SUM(a.fh_nums) AS fh_nums ,
       MAX(a.fh_discount) AS fh_discount ,
       SUM(a.fh_jpsums) AS fh_jpsums ,
       SUM(a.fh_xpsums) AS fh_xpsums ,
       SUM(a.fh_spsums) AS fh_spsums ,
       MAX(a.th_j_price) AS th_j_price ,
       MAX(a.th_x_price) AS th_x_price ,
       MAX(a.th_s_price) AS th_s_price ,
       SUM(a.th_nums) AS th_nums ,
       MAX(a.th_discount) AS th_discount ,
       SUM(a.th_xpsums) AS th_xpsums ,
       SUM(a.th_jpsums) AS th_jpsums ,
       SUM(a.th_spsums) AS th_spsums ,
       SUM(a.jf_nums) AS jf_nums ,
       SUM(a.jf_xpsums) AS jf_xpsums ,
       SUM(a.jf_jpsums) AS jf_jpsums ,
       SUM(a.jf_spsums) AS jf_spsums ,
       MAX(CASE WHEN a.fh_jcost <> 0 THEN a.fh_jcost ELSE a.th_jcost END) AS j_cost ,
       MAX(CASE WHEN a.fh_jcost <> 0 THEN a.fh_jcost ELSE a.th_jcost END) * SUM(a.jf_nums) AS jf_jcsums ,
       MAX(c.j_cost) AS style_j_cost ,
       MAX(c.h_cost) AS style_h_cost ,
       MAX(c.j_cost) * SUM(a.jf_nums) AS jf_style_jcsums ,
       MAX(c.h_cost) * SUM(a.jf_nums) AS jf_style_hcsums ,
       SUM(a.jf_spsums) - SUM(a.jf_nums) * MAX(CASE WHEN a.fh_jcost <> 0 THEN a.fh_jcost ELSE a.th_jcost END) AS j_profit , --款式结算实际成本毛利额
       SUM(a.jf_spsums) - SUM(a.jf_nums) * MAX(CASE WHEN a.fh_hcost <> 0 THEN a.fh_hcost ELSE a.th_hcost END) AS h_profit , --款式结算计划成本毛利额
       MAX(c.st_selltype) AS st_selltype ,
       '暂无减值成本功能' AS dcost ,
       MAX(a.formtype) AS formtype,
       MAX(a.dtype) AS dtype,
       MAX(setmer.merchantid) AS setmerchantid,
       MAX(setmer.s_name) AS setmerchant_name,
       MAX(setdpt.depotid) AS setdepotid,
       MAX(setdpt.s_name) AS setdepot_name,
       MAX(getmer.merchantid) AS getmerchantid,
       MAX(getmer.s_name) AS getmerchant_name,
       MAX(getdpt.depotid) AS getdepotid,
       MAX(getdpt.s_name) AS getdepot_name
INTO " + data_table + string.Format(@"
FROM #temp1 AS a
INNER JOIN dbo.b_depot AS b ON a.depot_id = b.id
LEFT JOIN dbo.b_style c ON a.style_id = c.id
LEFT JOIN dbo.b_color d ON a.color_id = d.id
LEFT JOIN dbo.b_size e ON a.size_id = e.id
INNER JOIN dbo.b_depot AS setdpt ON a.setdepot_id = setdpt.id
INNER JOIN dbo.b_depot AS getdpt ON a.getdepot_id = getdpt.id
INNER JOIN b_merchant AS setmer ON setdpt.merchant_id = setmer.id
INNER JOIN b_merchant AS getmer ON getdpt.merchant_id = getmer.id
WHERE 1 = 1 {0}
GROUP BY a.setdepot_id,a.getdepot_id,a.depot_id,style_id,a.code,a.bill,a.sure_date,a.sure_year,
         a.sure_month,a.sure_day,a.salestype,a.selltype,rptsize_id,a.comment,a.oldclothing,a.clothingid;", p.Get("filter_isdistrict").ToBool() ? "" : "AND setmer.parentid != getmer.parentid"));

            // The anonymous object binds @filter_begdate and @filter_enddate from the raw
            // parameter values. Both are passed even when filter_datetype added no date condition.
            // The method returns nothing, so the report exists only in data_table once this call
            // completes.
            entity.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
            });
        }
    }
}
