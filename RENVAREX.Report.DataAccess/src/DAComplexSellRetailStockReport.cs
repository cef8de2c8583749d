/*
 * Builds and runs one SQL Server batch that copies u_sell, u_outindent, u_retail and b_stock rows
 * for a filtered set of depots and styles into a new table named by the caller. The C# part only
 * assembles WHERE fragments from the parameter set p: a form-status filter and a date-range
 * filter. Those filters are either shared by all three bill kinds or split into a sell range and a
 * retail range. The fragments are spliced into the batch text with string.Format, the date bounds
 * travel as named parameters, and sqlb runs everything in one Execute call. Stock rows get neither
 * filter.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Text;

namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// Holds no state; each call to Insertdata_table builds its own SqlBuilderEntity, so calls do
    /// not share SQL text.
    /// </summary>
    public class DAComplexSellRetailStockReport
    {
        /// <summary>
        /// Fills data_table with one row per bill and clothing item for formtypes 1 to 3 (u_sell,
        /// u_outindent, u_retail). It adds one row per b_stock row for formtypes 4 and 5: k_num
        /// goes into nums, and p_num goes into p_nums, the latter only for depots whose
        /// b_depot.d_type is 0. It then joins depot, style, color, size and supplier data onto
        /// every row. data_table goes into the SQL text as-is rather than as a parameter, and
        /// SELECT INTO creates it. So it must be a valid table name that does not already exist, or
        /// SQL Server rejects the statement.
        /// </summary>
        public void Insertdata_table(DbReport db, string data_table, CloudParamEntity p)
        {
            // These calls run before any report SQL is appended to sqlb.Sql. The batch below joins
            // #sty and #dpt, which none of its own text creates, so these steps must stay ahead of
            // the AppendLine further down.
            SqlBuilderEntity sqlb = new SqlBuilderEntity(db);
            sqlb.AddPowerDepot(p);
            sqlb.AddPowerStyle(p);

            // sqlDate feeds all three bill inserts when filter_date is false. When it is true,
            // sqlSellDate feeds the u_sell and u_outindent inserts and sqlRetailDate feeds
            // u_retail. A builder left empty, because no option matched, leaves its inserts
            // limited only by the nonzero nums check.
            StringBuilder sqlDate = new StringBuilder();
            StringBuilder sqlSellDate = new StringBuilder();
            StringBuilder sqlRetailDate = new StringBuilder();

            // With filter_date false, one range, @filter_begdate to @filter_enddate, applies to
            // every bill kind. With it true, sell and outindent bills use the @filter_sell_* pair
            // and retail bills the @filter_retail_* pair.
            if (!p.Get("filter_date").ToBool())
            {

                // Form-status filtering is skipped only when filter_all_form is exactly "True".
                // This is a case-sensitive string compare, unlike the ToBool read of filter_date,
                // so a value such as "true" still applies the status clause.
                if (p.Get("filter_all_form").Value != "True")
                {
                    // Values "1" to "5" each pick one clause over the bill's chk_sure and sure
                    // columns; any other value, including an empty one, adds nothing. For example,
                    // "3" keeps bills with chk_sure above zero and sure equal to zero.
                    if (p.Get("filter_formtype").Value == "1")
                    {
                        sqlDate.AppendLine("AND a.chk_sure > 0");
                    }
                    else if (p.Get("filter_formtype").Value == "2")
                    {
                        sqlDate.AppendLine("AND a.sure > 0");
                    }
                    else if (p.Get("filter_formtype").Value == "3")
                    {
                        sqlDate.AppendLine("AND chk_sure > 0 AND sure = 0");
                    }
                    else if (p.Get("filter_formtype").Value == "4")
                    {
                        sqlDate.AppendLine("AND sure = 0");
                    }
                    else if (p.Get("filter_formtype").Value == "5")
                    {
                        sqlDate.AppendLine("AND chk_sure = 0 AND sure = 0");
                    }
                }

                // These are separate ifs, but the three values differ, so at most one matches: 0
                // filters on sure_date, 1 on chk_date, 2 on cr_date, all on the bill header a. A
                // datetype outside 0 to 2 leaves the bills with no date limit at all.
                if (p.Get("filter_datetype").Value == "0")
                {
                    sqlDate.AppendLine("AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
                }
                if (p.Get("filter_datetype").Value == "1")
                {
                    sqlDate.AppendLine("AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate");
                }
                if (p.Get("filter_datetype").Value == "2")
                {
                    sqlDate.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
                }
            }
            else
            {
                // The same status clauses as the shared branch are written into both builders, so
                // sell and retail bills are filtered alike by status; only their date ranges
                // differ.
                if (p.Get("filter_all_form").Value != "True")
                {
                    if (p.Get("filter_formtype").Value == "1")
                    {
                        sqlSellDate.AppendLine("AND a.chk_sure > 0");
                        sqlRetailDate.AppendLine("AND a.chk_sure > 0");
                    }
                    else if (p.Get("filter_formtype").Value == "2")
                    {
                        sqlSellDate.AppendLine("AND a.sure > 0");
                        sqlRetailDate.AppendLine("AND a.sure > 0");
                    }
                    else if (p.Get("filter_formtype").Value == "3")
                    {
                        sqlSellDate.AppendLine("AND chk_sure > 0 AND sure = 0");
                        sqlRetailDate.AppendLine("AND chk_sure > 0 AND sure = 0");
                    }
                    else if (p.Get("filter_formtype").Value == "4")
                    {
                        sqlSellDate.AppendLine("AND sure = 0");
                        sqlRetailDate.AppendLine("AND sure = 0");
                    }
                    else if (p.Get("filter_formtype").Value == "5")
                    {
                        sqlSellDate.AppendLine("AND chk_sure = 0 AND sure = 0");
                        sqlRetailDate.AppendLine("AND chk_sure = 0 AND sure = 0");
                    }
                }
                // This sell range also limits u_outindent bills, since {0} and {1} both receive
                // sqlSellDate. Those bills are matched to #dpt by setdepot_id. Their select list
                // places a.depot_id before a.setdepot_id, and INSERT…SELECT fills columns by
                // position, not by alias. So a.setdepot_id lands in the depot_id column that the
                // final join and output use. Their jf_znums is SUM(-1 * nums), the negative of the
                // sell rows' SUM(nums).
                if (p.Get("filter_datetype").Value == "0")
                {
                    sqlSellDate.AppendLine("AND a.sure_date BETWEEN @filter_sell_begdate AND @filter_sell_enddate");
                }
                if (p.Get("filter_datetype").Value == "1")
                {
                    sqlSellDate.AppendLine("AND a.chk_date BETWEEN @filter_sell_begdate AND @filter_sell_enddate");
                }
                if (p.Get("filter_datetype").Value == "2")
                {
                    sqlSellDate.AppendLine("AND a.cr_date BETWEEN @filter_sell_begdate AND @filter_sell_enddate");
                }

                // For a given datetype the retail range uses the same header column as the sell
                // range. Retail rows also get ls_fcalcdisc: each line's fcalcsums / (nums *
                // x_price) is cast to two decimals, or set to 1 where that product is zero or
                // null, then averaged. For example, fcalcsums 160 on 2 units at x_price 100 gives
                // 0.80. Their fh_* columns and jf_znums stay null, the reverse of the sell and
                // outindent rows.
                if (p.Get("filter_datetype").Value == "0")
                {
                    sqlRetailDate.AppendLine("AND a.sure_date BETWEEN @filter_retail_begdate AND @filter_retail_enddate");
                }
                if (p.Get("filter_datetype").Value == "1")
                {
                    sqlRetailDate.AppendLine("AND a.chk_date BETWEEN @filter_retail_begdate AND @filter_retail_enddate");
                }
                if (p.Get("filter_datetype").Value == "2")
                {
                    sqlRetailDate.AppendLine("AND a.cr_date BETWEEN @filter_retail_begdate AND @filter_retail_enddate");
                }
            }
            // string.Format covers the template only up to INTO. Its {0}, {1} and {2} slots take
            // the WHERE fragments for u_sell, u_outindent and u_retail in that order. data_table
            // is concatenated after the call, so its characters are never read as format items,
            // but any literal brace added to the template must be doubled. The DROP guards let the
            // batch rerun on a session that still holds #cloth or #temp_main. Each bill insert
            // groups by bill id and clothing_id: two lines of one item with nums 3 and 2 at
            // s_price 50 give nums 5 and spsums 250.
            sqlb.Sql.AppendLine(string.Format(
                @"
IF OBJECT_ID('tempdb..#cloth')<>0 DROP TABLE #cloth
SELECT a.id AS clothing_id,a.style_id,a.color_id,a.size_id,a.oldclothing,a.clothingid,a.rptsize_id
INTO #cloth
FROM b_clothing AS a (NOLOCK)
INNER JOIN #sty AS t1 (NOLOCK) ON a.style_id = t1.id

IF OBJECT_ID('tempdb..#temp_main')<>0 DROP TABLE #temp_main
CREATE TABLE #temp_main
(
    rptsize_id INT,
    id BIGINT,
	formtype INT NULL ,
	bill_type VARCHAR(100),
	code VARCHAR(100),
    bill VARCHAR(100),
    bill_comment VARCHAR(300),
    sub_comment VARCHAR(300),
	selltype VARCHAR(100),
	salestype VARCHAR(300),
	setdepot_id BIGINT,
	depot_id BIGINT,
	sure_date DATETIME,
	clothing_id BIGINT,
    oldclothing VARCHAR(100),
	clothingid VARCHAR(100),
	style_id BIGINT,
	color_id BIGINT,
	size_id BIGINT,
	nums INT,
    p_nums int,
	x_price NUMERIC(18,6) NULL,
	s_price NUMERIC(18,6) NULL,
	j_cost NUMERIC(18,6) NULL,
	j_price NUMERIC(18,6) NULL,
	xpsums NUMERIC(18,6) NULL,
	spsums NUMERIC(18,6) NULL,
	jcsums NUMERIC(18,6) NULL,
	jpsums NUMERIC(18,6) NULL,
	fcalcsums NUMERIC(18,6) NULL,

    discount NUMERIC(18,6) NULL,
    fh_disc NUMERIC(18,6) NULL,
    ls_disc NUMERIC(18,6) NULL,
    ls_fcalcdisc NUMERIC(18,6) NULL,
    fh_s_price NUMERIC(18,6) NULL,
    ls_s_price NUMERIC(18,6) NULL,
    fh_spsums NUMERIC(18,6) NULL,
    ls_spsums NUMERIC(18,6) NULL,
    fcalcprice NUMERIC(18,6) NULL,
    jf_znums INT,
    retail_selltype VARCHAR(100),
)

INSERT INTO #temp_main(rptsize_id,id,formtype,bill_type,code,bill,bill_comment,sub_comment,selltype,salestype,setdepot_id,depot_id,sure_date,
                       clothing_id,oldclothing,clothingid,style_id,color_id,size_id,nums,x_price,s_price,j_cost,j_price,xpsums,spsums,jcsums,
                       jpsums,fcalcsums,discount,fh_disc,ls_disc,ls_fcalcdisc,fh_s_price,ls_s_price,fh_spsums,ls_spsums,fcalcprice,jf_znums)
SELECT MAX(t2.rptsize_id) AS rptsize_id,
       a.id,1 AS formtype,'A发货' AS bill_type,MAX(a.code) AS code,MAX(a.bill) AS bill,MAX(a.comment) AS bill_comment,MAX(b.comment) AS sub_comment,
       MAX(CASE WHEN ISNULL(a.selltype,'') = '' THEN 'A发货_其他' ELSE a.selltype END) AS selltype ,
       MAX(CASE WHEN ISNULL(a.salestype,'') = '' THEN 'A发货_其他' ELSE a.salestype END) AS salestype ,
       MAX(a.setdepot_id) AS setdepot_id,MAX(a.depot_id) AS depot_id,MAX(a.sure_date) AS sure_date,
       b.clothing_id,MAX(t2.oldclothing) AS oldclothing,MAX(t2.clothingid) AS clothingid,
       MAX(t2.style_id) AS style_id,MAX(t2.color_id) AS color_id,MAX(t2.size_id) AS size_id,
       SUM(b.nums) AS nums,MAX(b.x_price) AS x_price,MAX(b.s_price) AS s_price,MAX(b.j_cost) AS j_cost,
       MAX(b.j_price) AS j_price,SUM(b.x_price * b.nums) AS xpsums,SUM(b.s_price * b.nums) AS spsums,
       SUM(b.j_cost * b.nums) AS jcsums,SUM(b.j_price * b.nums) AS jpsums,NULL AS fcalcsums,
       AVG(b.discount) AS discount,AVG(b.discount) AS fh_disc,NULL AS ls_disc,
       NULL AS ls_fcalcdisc,AVG(b.s_price) AS fh_s_price,NULL AS ls_s_price,
       SUM(b.s_price * b.nums) AS fh_spsums,NULL AS ls_spsums,NULL AS fcalcprice,SUM(b.nums) AS jf_znums
FROM dbo.u_sell AS a
INNER JOIN dbo.u_sellsub AS b ON a.id = b.code
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
INNER JOIN #cloth AS t2 ON t2.clothing_id = b.clothing_id
WHERE 1 = 1 AND ISNULL(b.nums, 0) <> 0 {0}
GROUP BY a.id,b.clothing_id;

INSERT INTO #temp_main(rptsize_id,id,formtype,bill_type,code,bill,bill_comment,sub_comment,selltype,salestype,setdepot_id,depot_id,sure_date,
                       clothing_id,oldclothing,clothingid,style_id,color_id,size_id,nums,x_price,s_price,j_cost,j_price,xpsums,spsums,jcsums,                       jpsums,fcalcsums,discount,fh_disc,ls_disc,ls_fcalcdisc,fh_s_price,ls_s_price,fh_spsums,ls_spsums,fcalcprice,jf_znums)
SELECT MAX(t2.rptsize_id) AS rptsize_id,
       a.id,2 AS formtype,'B退发' AS bill_type,MAX(a.code) AS code,MAX(a.bill) AS bill,MAX(a.comment) AS bill_comment,MAX(b.comment) AS sub_comment,
       MAX(CASE WHEN ISNULL(a.selltype,'') = '' THEN 'B退发_其他' ELSE a.selltype END) AS selltype ,
       MAX(CASE WHEN ISNULL(a.salestype,'') = '' THEN 'B退发_其他' ELSE a.salestype END) AS salestype ,
       MAX(a.depot_id) AS depot_id,MAX(a.setdepot_id) AS setdepot_id,MAX(a.sure_date) AS sure_date,
       b.clothing_id,MAX(t2.oldclothing) AS oldclothing,MAX(t2.clothingid) AS clothingid,
       MAX(t2.style_id) AS style_id,MAX(t2.color_id) AS color_id,MAX(t2.size_id) AS size_id,
       SUM(b.nums) AS nums,MAX(b.x_price) AS x_price,MAX(b.s_price) AS s_price,MAX(b.j_cost) AS j_cost,
       MAX(b.j_price) AS j_price,SUM(b.x_price * b.nums) AS xpsums,SUM(b.s_price * b.nums) AS spsums,
       SUM(b.j_cost * b.nums) AS jcsums,SUM(b.j_price * b.nums) AS jpsums,NULL AS fcalcsums,
       AVG(b.discount) AS discount,AVG(b.discount) AS fh_disc,NULL AS ls_disc,
       NULL AS ls_fcalcdisc,AVG(b.s_price) AS fh_s_price,NULL AS ls_s_price,
       SUM(b.s_price * b.nums) AS fh_spsums,NULL AS ls_spsums,NULL AS fcalcprice,SUM(-1 * b.nums) AS jf_znums
FROM dbo.u_outindent AS a
INNER JOIN dbo.u_outindentsub AS b ON a.id = b.code
INNER JOIN #dpt AS t1 ON t1.id = a.setdepot_id
INNER JOIN #cloth AS t2 ON t2.clothing_id = b.clothing_id
WHERE 1 = 1 AND ISNULL(b.nums, 0) <> 0 {1}
GROUP BY a.id,b.clothing_id;

INSERT INTO #temp_main(rptsize_id,id,formtype,bill_type,code,bill,bill_comment,sub_comment,selltype,salestype,setdepot_id,depot_id,sure_date,
                       clothing_id,oldclothing,clothingid,style_id,color_id,size_id,nums,x_price,s_price,j_cost,j_price,xpsums,spsums,jcsums,
                       jpsums,fcalcsums,discount,fh_disc,ls_disc,ls_fcalcdisc,fh_s_price,ls_s_price,fh_spsums,ls_spsums,fcalcprice,retail_selltype)
SELECT MAX(t2.rptsize_id) AS rptsize_id,
       a.id,3 AS formtype,'C零售' AS bill_type,MAX(a.code) AS code,MAX(a.bill) AS bill,MAX(a.comment) AS bill_comment,MAX(b.comment) AS sub_comment,
       MAX(CASE WHEN ISNULL(a.selltype,'') = '' THEN 'C零售_其他' ELSE a.selltype END) AS selltype ,
       MAX(CASE WHEN ISNULL(a.salestype,'') = '' THEN 'C零售_其他' ELSE a.salestype END) AS salestype ,
       MAX(a.setdepot_id) AS setdepot_id,MAX(a.depot_id) AS depot_id,MAX(a.sure_date) AS sure_date,
       b.clothing_id,MAX(t2.oldclothing) AS oldclothing,MAX(t2.clothingid) AS clothingid,MAX(t2.style_id) AS style_id,MAX(t2.color_id) AS color_id,MAX(t2.size_id) AS size_id,
       SUM(b.nums) AS nums,MAX(b.x_price) AS x_price,MAX(b.s_price) AS s_price,MAX(b.j_cost) AS j_cost,
       MAX(b.j_price) AS j_price,SUM(b.x_price * b.nums) AS xpsums,SUM(b.s_price * b.nums) AS spsums,
       SUM(b.j_cost * b.nums) AS jcsums,SUM(b.j_price * b.nums) AS jpsums,SUM(b.fcalcsums) AS fcalcsums,
       AVG(b.discount) AS discount,NULL AS fh_disc,AVG(b.discount) AS ls_disc,
       AVG(CAST(CASE WHEN ISNULL(b.nums * b.x_price, 0) = 0 THEN 1 ELSE b.fcalcsums / ( b.nums * b.x_price) END AS NUMERIC(18, 2))) AS ls_fcalcdisc,
       NULL AS fh_s_price,AVG(b.s_price) AS ls_s_price,NULL AS fh_spsums,SUM(b.s_price * b.nums) AS ls_spsums,AVG(b.fcalcprice) AS fcalcprice,
       MAX(CASE WHEN ISNULL(a.selltype,'') = '' THEN 'C零售_其他' ELSE a.selltype END) AS retail_selltype    
FROM dbo.u_retail AS a
INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
INNER JOIN #cloth AS t2 ON t2.clothing_id = b.clothing_id
WHERE 1 = 1 AND ISNULL(b.nums, 0) <> 0 {2}
GROUP BY a.id,b.clothing_id;

INSERT INTO #temp_main(rptsize_id,id,formtype,bill_type,code,bill,bill_comment,sub_comment,selltype,salestype,setdepot_id,depot_id,sure_date,
                       clothing_id,oldclothing,clothingid,style_id,color_id,size_id,nums,x_price,s_price,j_cost,j_price,xpsums,spsums,jcsums,
                       jpsums,fcalcsums)
SELECT MAX(t2.rptsize_id) AS rptsize_id,
       a.id,4 AS formtype,'D库存' AS bill_type,NULL AS code,NULL AS bill,NULL AS bill_comment,NULL AS sub_comment,
       'D库存' AS selltype,'D库存' AS salestype,MAX(a.depot_id) AS depot_id,
       MAX(a.depot_id) AS depot_id,NULL AS sure_date,a.clothing_id,MAX(t2.oldclothing) AS oldclothing,
       MAX(t2.clothingid) AS clothingid,MAX(t2.style_id) AS style_id,
       MAX(t2.color_id) AS color_id,MAX(t2.size_id) AS size_id,SUM(a.k_num) AS k_num,NULL AS x_price,
       NULL AS s_price,NULL AS j_cost,NULL AS j_price,NULL AS xpsums,NULL AS spsums,NULL AS jcsums,
       NULL AS jpsums,NULL AS fcalcsums
FROM dbo.b_stock AS a
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
INNER JOIN #cloth AS t2 ON t2.clothing_id = a.clothing_id
WHERE ISNULL(a.k_num, 0) <> 0
GROUP BY a.id,a.clothing_id;

INSERT INTO #temp_main(rptsize_id,id,formtype,bill_type,code,bill,bill_comment,sub_comment,selltype,salestype,setdepot_id,depot_id,sure_date,
                       clothing_id,oldclothing,clothingid,style_id,color_id,size_id,p_nums,x_price,s_price,j_cost,j_price,xpsums,spsums,jcsums,
                       jpsums,fcalcsums)
SELECT MAX(t2.rptsize_id) AS rptsize_id,
       a.id,5 AS formtype,'D库存' AS bill_type,NULL AS code,NULL AS bill,NULL AS bill_comment,NULL AS sub_comment,
       'D库存' AS selltype,'D库存' AS salestype,MAX(a.depot_id) AS depot_id,
       MAX(a.depot_id) AS depot_id,NULL AS sure_date,a.clothing_id,MAX(t2.oldclothing) AS oldclothing,
       MAX(t2.clothingid) AS clothingid,MAX(t2.style_id) AS style_id,
       MAX(t2.color_id) AS color_id,MAX(t2.size_id) AS size_id,SUM(a.p_num) AS p_num,NULL AS x_price,
       NULL AS s_price,NULL AS j_cost,NULL AS j_price,NULL AS xpsums,NULL AS spsums,NULL AS jcsums,
       NULL AS jpsums,NULL AS fcalcsums
FROM dbo.b_stock AS a
left join b_depot b on a.depot_id=b.id
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
INNER JOIN #cloth AS t2 ON t2.clothing_id = a.clothing_id
WHERE ISNULL(a.p_num, 0) <> 0 and b.d_type=0
GROUP BY a.id,a.clothing_id;

SELECT a.depot_id,a.style_id,a.rptsize_id,a.formtype,a.bill_type,a.code,a.bill,a.selltype,a.salestype,
       a.sure_date,sub_comment,bill_comment,b.depotid,b.s_name AS depot_name,a.oldclothing,a.clothingid,
       c.styleid,c.s_name AS style_name,c.helpid AS style_help,d.colorid,d.colorname AS color_name,    
       e.sizeid,e.sizename,e.showorder AS size_showorder,a.p_nums,
	   f.s_name AS supplier_name,f.f_name AS supplier_shutname,f.st_tel AS supplier_tel,
       a.nums,a.x_price,a.s_price,a.j_cost,a.j_price,a.xpsums,a.spsums,a.jcsums,a.jpsums,a.fcalcsums,
       c.x_price * a.nums AS sty_xpsums,c.j_price * a.nums AS sty_jpsums,c.j_cost * a.nums AS sty_jcsums,
       c.j_cost * a.nums AS sty_jcsums_new,
       c.h_cost * a.nums AS sty_hcsums_new,
       discount,fh_disc,ls_disc,ls_fcalcdisc,fh_s_price,ls_s_price,fh_spsums,ls_spsums,fcalcprice,jf_znums,
       c.unit,c.st_supplier1,c.st_supplier2,c.st_supplier3,c.st_supplier4,
       c.st_sup_stycode,c.st_sup_styprice,c.st_sup_stydis,c.st_sup_stycard,a.retail_selltype
INTO ", p.Get("filter_date").ToBool() ? sqlSellDate.ToString() : sqlDate.ToString(),
     p.Get("filter_date").ToBool() ? sqlSellDate.ToString() : sqlDate.ToString(), p.Get("filter_date").ToBool() ? sqlRetailDate.ToString() : sqlDate.ToString()) + data_table + @" 
FROM #temp_main AS a
INNER JOIN dbo.b_depot AS b ON a.depot_id = b.id
INNER JOIN dbo.b_style AS c ON a.style_id = c.id
INNER JOIN dbo.b_color AS d ON a.color_id = d.id
INNER JOIN dbo.b_size AS e ON a.size_id = e.id
LEFT JOIN dbo.b_supplier AS f ON c.supplier_id = f.id");
            // Runs the whole batch in one call. All six date values are passed as the raw .Value
            // strings of p, whichever branch built the fragments. The closing SELECT INTO
            // inner-joins b_depot, b_style, b_color and b_size, so any row whose id finds no match
            // there is left out of data_table, while a missing supplier only nulls the supplier
            // columns. The sty_* sums multiply the style's prices by nums, which the formtype 5
            // rows leave null, so those sums are null for them.
            sqlb.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
                filter_sell_begdate = p.Get("filter_sell_begdate").Value,
                filter_sell_enddate = p.Get("filter_sell_enddate").Value,
                filter_retail_begdate = p.Get("filter_retail_begdate").Value,
                filter_retail_enddate = p.Get("filter_retail_enddate").Value
            });
        }
    }
}
