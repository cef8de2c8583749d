/*
 * Builds one SQL Server batch that gathers shipment and retail sales lines into a shared temp
 * table, then writes them into a table named by the caller, joined with depot, style, color, size
 * and supplier data. The parameter set p drives the whole batch. Its flags choose which shipment
 * sources are included, which filter fragments go into each WHERE clause, and which pair of date
 * parameters bounds them. Every step appends text to one SqlBuilderEntity, so temp tables created
 * early (#cloth, #temp_main, #temp_retail) are visible to the statements that follow. Nothing
 * reaches the database until the closing Execute call sends the whole batch with the dates bound
 * as parameters.
 */
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// Holds no fields; each call to Insertdata_table builds and runs its own batch, so calls share
    /// no state on this object.
    /// </summary>
    public class DAComplexSellRetailReport
    {
        /// <summary>
        /// Fills the table named by data_table, which is placed verbatim into a SELECT ... INTO;
        /// SQL Server creates that table, and the statement fails if it already exists. Each source
        /// produces one row per bill id and clothing id, with formtype 1 for shipment documents and
        /// 2 for retail documents.
        /// </summary>
        public void Insertdata_table(Cloud.Public.DbReport db, string data_table, CloudParamEntity p)
        {
            // All SQL below collects in sqlSell.Sql in the order it is appended, and that order
            // matters because later statements read temp tables filled by earlier ones.
            SqlBuilderEntity sqlSell = new SqlBuilderEntity(db);
            // The batch joins the temp tables #dpt and #sty, which nothing in this method creates;
            // these permission calls run on the same builder before any report SQL is appended, so
            // keep them first.
            sqlSell.AddPowerDepot(p);
            sqlSell.AddPowerStyle(p);//加入款式权限   

            //组合发货SQL---销售日期、审核日期、开单日期
            StringBuilder strsqldepotsell = new StringBuilder();
            // Three filter fragments are built, each line starting with AND so it can follow the
            // WHERE 1 = 1 in the templates. When filter_date is false, only strsqldepotsell is
            // filled and every source uses it with @filter_begdate/@filter_enddate. When it is
            // true, the shipment sources use strsqlretaildepot and retail uses
            // strsqlallsellretaildepot, each with its own date pair, and strsqldepotsell stays
            // empty.
            StringBuilder strsqlretaildepot = new StringBuilder();
            StringBuilder strsqlallsellretaildepot = new StringBuilder();//全部零售发货
            // This ToBool test decides which fragments get filled, and the same test is repeated
            // in each string.Format below to pick the fragment, so both places must agree.
            if (!p.Get("filter_date").ToBool())
            {
                //单据类别(单据凭证)
                if (p.Get("filter_all_form").Value != "True")
                {
                    // The voucher-state filter is skipped only when filter_all_form is exactly the
                    // string "True". Otherwise filter_formtype "1" to "5" each adds one condition
                    // on chk_sure and sure, and any other value, including an empty one, adds
                    // none.
                    if (p.Get("filter_formtype").Value == "1")
                    {
                        strsqldepotsell.AppendLine("AND a.chk_sure > 0");
                    }
                    else if (p.Get("filter_formtype").Value == "2")
                    {
                        strsqldepotsell.AppendLine("AND a.sure > 0");
                    }
                    else if (p.Get("filter_formtype").Value == "3")
                    {
                        strsqldepotsell.AppendLine("AND chk_sure > 0 AND sure = 0");
                    }
                    else if (p.Get("filter_formtype").Value == "4")
                    {
                        strsqldepotsell.AppendLine("AND sure = 0");
                    }
                    else if (p.Get("filter_formtype").Value == "5")
                    {
                        strsqldepotsell.AppendLine("AND chk_sure = 0 AND sure = 0");
                    }
                }
                //日期类别
                if (p.Get("filter_datetype").Value == "0")
                {
                    // filter_datetype picks the date column: "0" for sure_date, "1" for chk_date,
                    // "2" for cr_date. The checks are separate ifs, but the values exclude each
                    // other, so at most one range is appended; any other value leaves rows
                    // unbounded by date.
                    strsqldepotsell.AppendLine("AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
                }
                if (p.Get("filter_datetype").Value == "1")
                {
                    strsqldepotsell.AppendLine("AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate");
                }
                if (p.Get("filter_datetype").Value == "2")
                {
                    strsqldepotsell.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
                }
            }
            else
            {
                //单据类别(单据凭证)
                if (p.Get("filter_all_form").Value != "True")
                {
                    // Both fragments receive the identical state condition; only their date ranges
                    // differ below.
                    if (p.Get("filter_formtype").Value == "1")
                    {
                        strsqlretaildepot.AppendLine("AND a.chk_sure > 0");
                        strsqlallsellretaildepot.AppendLine("AND a.chk_sure > 0");
                    }
                    else if (p.Get("filter_formtype").Value == "2")
                    {
                        strsqlretaildepot.AppendLine("AND a.sure > 0");
                        strsqlallsellretaildepot.AppendLine("AND a.sure > 0");
                    }
                    else if (p.Get("filter_formtype").Value == "3")
                    {
                        strsqlretaildepot.AppendLine("AND chk_sure > 0 AND sure = 0");
                        strsqlallsellretaildepot.AppendLine("AND chk_sure > 0 AND sure = 0");
                    }
                    else if (p.Get("filter_formtype").Value == "4")
                    {
                        strsqlretaildepot.AppendLine("AND sure = 0");
                        strsqlallsellretaildepot.AppendLine("AND sure = 0");
                    }
                    else if (p.Get("filter_formtype").Value == "5")
                    {
                        strsqlretaildepot.AppendLine("AND chk_sure = 0 AND sure = 0");
                        strsqlallsellretaildepot.AppendLine("AND chk_sure = 0 AND sure = 0");
                    }
                }
                //日期类别
                if (p.Get("filter_datetype").Value == "0")
                {
                    // The shipment fragment is bounded by the @filter_sell_* pair, which Execute
                    // binds from p.
                    strsqlretaildepot.AppendLine("AND a.sure_date BETWEEN @filter_sell_begdate AND @filter_sell_enddate");
                }
                if (p.Get("filter_datetype").Value == "1")
                {
                    strsqlretaildepot.AppendLine("AND a.chk_date BETWEEN @filter_sell_begdate AND @filter_sell_enddate");
                }
                if (p.Get("filter_datetype").Value == "2")
                {
                    strsqlretaildepot.AppendLine("AND a.cr_date BETWEEN @filter_sell_begdate AND @filter_sell_enddate");
                }

                if (p.Get("filter_datetype").Value == "0")
                {
                    // The retail fragment uses the @filter_retail_* pair, so shipments and retail
                    // can cover different periods. For example, with datetype "1", shipments are
                    // limited by chk_date between the sell dates and retail bills by chk_date
                    // between the retail dates.
                    strsqlallsellretaildepot.AppendLine("AND a.sure_date BETWEEN @filter_retail_begdate AND @filter_retail_enddate");
                }
                if (p.Get("filter_datetype").Value == "1")
                {
                    strsqlallsellretaildepot.AppendLine("AND a.chk_date BETWEEN @filter_retail_begdate AND @filter_retail_enddate");
                }
                if (p.Get("filter_datetype").Value == "2")
                {
                    strsqlallsellretaildepot.AppendLine("AND a.cr_date BETWEEN @filter_retail_begdate AND @filter_retail_enddate");
                }
            }

            // #cloth keeps only clothing rows whose style is in #sty, so every later join to it
            // also applies the style filter. #temp_main is the target for all sources; its fh_*
            // columns are filled only by shipment rows and its ls_* columns only by retail rows,
            // with the other side NULL. fcalcprice and fcalcsums stay NULL for shipment rows. The
            // IF OBJECT_ID drops let the batch run again on a connection where the tables still
            // exist. The warehouse insert that follows reads u_sell joined to #dpt on depot_id and
            // aggregates as described at the cross-store insert.
            sqlSell.Sql.AppendLine(@"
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
	x_price NUMERIC(18,6) NULL,
	s_price NUMERIC(18,6) NULL,
	j_cost NUMERIC(18,6) NULL,
	j_price NUMERIC(18,6) NULL,
	xpsums NUMERIC(18,6) NULL,
	spsums NUMERIC(18,6) NULL,
	jcsums NUMERIC(18,6) NULL,
	jpsums NUMERIC(18,6) NULL,
	fcalcprice NUMERIC(18,6) NULL,
	fcalcsums NUMERIC(18,6) NULL,

    discount NUMERIC(18,6) NULL,
    fh_disc NUMERIC(18,6) NULL,
    ls_disc NUMERIC(18,6) NULL,
    ls_fcalcdisc NUMERIC(18,6) NULL,
    fh_s_price NUMERIC(18,6) NULL,
    ls_s_price NUMERIC(18,6) NULL,
    fh_spsums NUMERIC(18,6) NULL,
    ls_spsums NUMERIC(18,6) NULL
)");

            //仓库销售
            sqlSell.Sql.AppendLine(string.Format(@"
INSERT INTO #temp_main(rptsize_id,id,formtype,bill_type,code,bill,bill_comment,sub_comment,selltype,salestype,setdepot_id,depot_id,sure_date,
                       clothing_id,oldclothing,clothingid,style_id,color_id,size_id,nums,x_price,s_price,j_cost,j_price,xpsums,spsums,jcsums,jpsums,
                       discount,fh_disc,ls_disc,ls_fcalcdisc,fh_s_price,ls_s_price,fh_spsums,ls_spsums)
SELECT MAX(t2.rptsize_id) AS rptsize_id,
       a.id,1 AS formtype,'A仓库发货' AS bill_type,MAX(a.code) AS code,MAX(a.bill) AS bill,MAX(a.comment) AS bill_comment,MAX(b.comment) AS sub_comment,
       MAX(CASE WHEN ISNULL(a.selltype,'') = '' THEN 'A仓库发货_其他' ELSE a.selltype END) AS selltype ,
       MAX(CASE WHEN ISNULL(a.salestype,'') = '' THEN 'A仓库发货_其他' ELSE a.salestype END) AS salestype ,
       MAX(a.setdepot_id) AS setdepot_id,MAX(a.depot_id) AS depot_id,MAX(a.sure_date) AS sure_date,
       b.clothing_id,MAX(t2.oldclothing) AS oldclothing,MAX(t2.clothingid) AS clothingid,
       MAX(t2.style_id) AS style_id,MAX(t2.color_id) AS color_id,MAX(t2.size_id) AS size_id,
       SUM(b.nums) AS nums,MAX(b.x_price) AS x_price,MAX(b.s_price) AS s_price,MAX(b.j_cost) AS j_cost,
       MAX(b.j_price) AS j_price,SUM(b.x_price * b.nums) AS xpsums,SUM(b.s_price * b.nums) AS spsums,
       SUM(b.j_cost * b.nums) AS jcsums,SUM(b.j_price * b.nums) AS jpsums,
       AVG(b.discount) AS discount,AVG(b.discount) AS fh_disc,NULL AS ls_disc,
       NULL AS ls_fcalcdisc,AVG(b.s_price) AS fh_s_price,
       NULL AS ls_s_price,SUM(b.s_price * b.nums) AS fh_spsums,NULL AS ls_spsums
FROM dbo.u_sell AS a
INNER JOIN dbo.u_sellsub AS b ON a.id = b.code
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
INNER JOIN #cloth AS t2 ON t2.clothing_id = b.clothing_id
WHERE 1 = 1 AND ISNULL(b.nums, 0) <> 0 
{0}
{1}
GROUP BY a.id,b.clothing_id;", p.Get("filter_date").ToBool() ? strsqlretaildepot.ToString() : strsqldepotsell.ToString(), p.Get("filter_isgeneral").ToBool() ? "AND a.setdepot_id IN (SELECT id FROM dbo.b_depot AS k1 WHERE k1.d_type < 79)" : ""));


            //跨店销售
            if (p.Get("filter_ismsell").ToBool())
            {
                // Runs only when filter_ismsell is true. Like the warehouse insert above, it
                // groups by bill id and clothing_id: header fields take MAX, nums is summed, each
                // *sums column sums price times quantity per line, and discount and fh_disc are
                // plain averages over lines. For example, two lines of one item with nums 3 and 1
                // and discounts 0.8 and 0.6 give nums 4 and discount 0.7, not a quantity-weighted
                // value. Lines with zero or NULL nums are dropped. This outgoing side matches #dpt
                // on setdepot_id, and an empty selltype or salestype becomes the label ending in
                // _其他.
                sqlSell.Sql.AppendLine(string.Format(@"
INSERT INTO #temp_main(rptsize_id,id,formtype,bill_type,code,bill,bill_comment,sub_comment,selltype,salestype,setdepot_id,depot_id,sure_date,
                       clothing_id,oldclothing,clothingid,style_id,color_id,size_id,nums,x_price,s_price,j_cost,j_price,xpsums,spsums,jcsums,jpsums,
                       discount,fh_disc,ls_disc,ls_fcalcdisc,fh_s_price,ls_s_price,fh_spsums,ls_spsums)
SELECT MAX(t2.rptsize_id)AS rptsize_id,
       a.id, 1 AS formtype, 'A跨区发货' AS bill_type, MAX(a.code) AS code, MAX(a.bill) AS bill, 
       MAX(a.comment) AS bill_comment, MAX(b.comment) AS sub_comment,
       MAX(CASE WHEN ISNULL(a.selltype, '') = '' THEN 'A跨区发货_其他' ELSE a.selltype END) AS selltype,
       MAX(CASE WHEN ISNULL(a.salestype, '') = '' THEN 'A跨区发货_其他' ELSE a.salestype END) AS salestype,
       MAX(a.setdepot_id) AS setdepot_id, MAX(a.depot_id) AS depot_id, MAX(a.sure_date) AS sure_date,
       b.clothing_id, MAX(t2.oldclothing) AS oldclothing, MAX(t2.clothingid) AS clothingid,
       MAX(t2.style_id) AS style_id, MAX(t2.color_id) AS color_id, MAX(t2.size_id) AS size_id,
       SUM(b.nums) AS nums, MAX(b.x_price) AS x_price, MAX(b.s_price) AS s_price, MAX(b.j_cost) AS j_cost,
       MAX(b.j_price) AS j_price, SUM(b.x_price * b.nums) AS xpsums, SUM(b.s_price * b.nums) AS spsums,
       SUM(b.j_cost * b.nums) AS jcsums, SUM(b.j_price * b.nums) AS jpsums,
       AVG(b.discount) AS discount, AVG(b.discount) AS fh_disc, NULL AS ls_disc,
       NULL AS ls_fcalcdisc, AVG(b.s_price) AS fh_s_price,
       NULL AS ls_s_price, SUM(b.s_price * b.nums) AS fh_spsums, NULL AS ls_spsums
FROM dbo.u_msell AS a
INNER JOIN dbo.u_msellsub AS b ON a.id = b.code
INNER JOIN #dpt AS t1 ON t1.id = a.setdepot_id
INNER JOIN #cloth AS t2 ON t2.clothing_id = b.clothing_id
WHERE 1 = 1 AND ISNULL(b.nums, 0) <> 0 
{0}
{1}
GROUP BY a.id,b.clothing_id; ", p.Get("filter_date").ToBool() ? strsqlretaildepot.ToString() : strsqldepotsell.ToString(), p.Get("filter_isgeneral").ToBool() ? "AND a.setdepot_id IN (SELECT id FROM dbo.b_depot AS k1 WHERE k1.d_type < 79)" : ""));


                // The receiving side of the same u_msell bills joins #dpt on depot_id and reports
                // getsure_date as sure_date, while the inserted date fragment still tests its own
                // column. A bill whose two depots are both in #dpt therefore appears twice, once
                // under each bill_type.
                sqlSell.Sql.AppendLine(string.Format(@"
INSERT INTO #temp_main(rptsize_id,id,formtype,bill_type,code,bill,bill_comment,sub_comment,selltype,salestype,setdepot_id,depot_id,sure_date,
                       clothing_id,oldclothing,clothingid,style_id,color_id,size_id,nums,x_price,s_price,j_cost,j_price,xpsums,spsums,jcsums,jpsums,
                       discount,fh_disc,ls_disc,ls_fcalcdisc,fh_s_price,ls_s_price,fh_spsums,ls_spsums)
SELECT MAX(t2.rptsize_id)AS rptsize_id,
       a.id, 1 AS formtype, 'A跨区收货' AS bill_type, MAX(a.code) AS code, MAX(a.bill) AS bill,
       MAX(a.comment) AS bill_comment, MAX(b.comment) AS sub_comment,
       MAX(CASE WHEN ISNULL(a.selltype, '') = '' THEN 'A跨区收货_其他' ELSE a.selltype END) AS selltype,
       MAX(CASE WHEN ISNULL(a.salestype, '') = '' THEN 'A跨区收货_其他' ELSE a.salestype END) AS salestype,
       MAX(a.setdepot_id) AS setdepot_id, MAX(a.depot_id) AS depot_id, MAX(a.getsure_date) AS sure_date,
       b.clothing_id, MAX(t2.oldclothing) AS oldclothing, MAX(t2.clothingid) AS clothingid,
       MAX(t2.style_id) AS style_id, MAX(t2.color_id) AS color_id, MAX(t2.size_id) AS size_id,
       SUM(b.nums) AS nums, MAX(b.x_price) AS x_price, MAX(b.s_price) AS s_price, MAX(b.j_cost) AS j_cost,
       MAX(b.j_price) AS j_price, SUM(b.x_price * b.nums) AS xpsums, SUM(b.s_price * b.nums) AS spsums,
       SUM(b.j_cost * b.nums) AS jcsums, SUM(b.j_price * b.nums) AS jpsums,
       AVG(b.discount) AS discount, AVG(b.discount) AS fh_disc, NULL AS ls_disc,
       NULL AS ls_fcalcdisc, AVG(b.s_price) AS fh_s_price,
       NULL AS ls_s_price, SUM(b.s_price * b.nums) AS fh_spsums, NULL AS ls_spsums
FROM dbo.u_msell AS a
INNER JOIN dbo.u_msellsub AS b ON a.id = b.code
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
INNER JOIN #cloth AS t2 ON t2.clothing_id = b.clothing_id
WHERE 1 = 1 AND ISNULL(b.nums, 0) <> 0 
{0}
{1}
GROUP BY a.id,b.clothing_id; ", p.Get("filter_date").ToBool() ? strsqlretaildepot.ToString() : strsqldepotsell.ToString(), p.Get("filter_isgeneral").ToBool() ? "AND a.setdepot_id IN (SELECT id FROM dbo.b_depot AS k1 WHERE k1.d_type < 79)" : ""));
            }

            //跨店退货
            if (p.Get("filter_isoutindent").ToBool())
            {
                // Runs only when filter_isoutindent is true. Here #dpt is matched on setdepot_id,
                // while the filter_isgeneral condition tests depot_id rather than the setdepot_id
                // used by the other shipment inserts.
                sqlSell.Sql.AppendLine(string.Format(@"
INSERT INTO #temp_main(rptsize_id,id,formtype,bill_type,code,bill,bill_comment,sub_comment,selltype,salestype,setdepot_id,depot_id,sure_date,
                       clothing_id,oldclothing,clothingid,style_id,color_id,size_id,nums,x_price,s_price,j_cost,j_price,xpsums,spsums,jcsums,jpsums,
                       discount,fh_disc,ls_disc,ls_fcalcdisc,fh_s_price,ls_s_price,fh_spsums,ls_spsums)
SELECT MAX(t2.rptsize_id)AS rptsize_id,
       a.id, 1 AS formtype, 'A退货发货' AS bill_type, MAX(a.code) AS code, MAX(a.bill) AS bill, 
       MAX(a.comment) AS bill_comment, MAX(b.comment) AS sub_comment,
       MAX(CASE WHEN ISNULL(a.selltype, '') = '' THEN 'A退货发货_其他' ELSE a.selltype END) AS selltype,
       MAX(CASE WHEN ISNULL(a.salestype, '') = '' THEN 'A退货发货_其他' ELSE a.salestype END) AS salestype,
       MAX(a.setdepot_id) AS setdepot_id, MAX(a.depot_id) AS depot_id, MAX(a.sure_date) AS sure_date,
       b.clothing_id, MAX(t2.oldclothing) AS oldclothing, MAX(t2.clothingid) AS clothingid,
       MAX(t2.style_id) AS style_id, MAX(t2.color_id) AS color_id, MAX(t2.size_id) AS size_id,
       SUM(b.nums) AS nums, MAX(b.x_price) AS x_price, MAX(b.s_price) AS s_price, MAX(b.j_cost) AS j_cost,
       MAX(b.j_price) AS j_price, SUM(b.x_price * b.nums) AS xpsums, SUM(b.s_price * b.nums) AS spsums,
       SUM(b.j_cost * b.nums) AS jcsums, SUM(b.j_price * b.nums) AS jpsums,
       AVG(b.discount) AS discount, AVG(b.discount) AS fh_disc, NULL AS ls_disc,
       NULL AS ls_fcalcdisc, AVG(b.s_price) AS fh_s_price,
       NULL AS ls_s_price, SUM(b.s_price * b.nums) AS fh_spsums, NULL AS ls_spsums
FROM dbo.u_outindentset AS a
INNER JOIN dbo.u_outindentsetsub AS b ON a.id = b.code
INNER JOIN #dpt AS t1 ON t1.id = a.setdepot_id
INNER JOIN #cloth AS t2 ON t2.clothing_id = b.clothing_id
WHERE 1 = 1 AND ISNULL(b.nums, 0) <> 0 
{0}
{1}
GROUP BY a.id,b.clothing_id; ", p.Get("filter_date").ToBool() ? strsqlretaildepot.ToString() : strsqldepotsell.ToString(), p.Get("filter_isgeneral").ToBool() ? "AND a.depot_id IN (SELECT id FROM dbo.b_depot AS k1 WHERE k1.d_type < 79)" : ""));
            }


            // Retail lines are staged once in #temp_retail with the chosen fragment applied, then
            // split three ways. Lines with nums > 0 and sub_states 0 or NULL are normal sales,
            // lines with nums > 0 and sub_states -1 are gifts, and lines with nums < 0 are returns
            // whatever their state. Zero-quantity lines, and positive lines in any other state,
            // get no bill type. ls_fcalcdisc averages each line's fcalcsums / (nums * x_price),
            // cast to two decimals, using 1 when that product is 0 or NULL. A line with nums 2,
            // x_price 100 and fcalcsums 160 contributes 0.80. Normal sales average fcalcprice,
            // while gifts and returns take its MAX.
            sqlSell.Sql.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp_retail')<>0 DROP TABLE #temp_retail
SELECT a.id,a.code,a.bill,
       CASE WHEN ISNULL(a.salestype,'') = '' THEN 'B销售_其他' ELSE a.salestype END AS salestype ,
       CASE WHEN ISNULL(a.selltype,'') = '' THEN 'B销售_其他' ELSE a.selltype END AS selltype ,
       a.setdepot_id,a.depot_id,a.sure_date,a.comment AS bill_comment,
       t2.clothing_id,t2.oldclothing,t2.clothingid,t2.style_id,t2.color_id,t2.size_id,
       b.nums,b.x_price,b.discount,b.s_price,b.j_cost,b.j_price,
       b.fcalcprice,b.fcalcsums,b.comment AS sub_comment,t2.rptsize_id,b.states AS sub_states
INTO #temp_retail
FROM dbo.u_retail AS a
INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
INNER JOIN #dpt AS t1 ON t1.id = a.depot_id
INNER JOIN #cloth AS t2 ON t2.clothing_id = b.clothing_id
WHERE 1 = 1 
{0}

--正常零售
INSERT INTO #temp_main(rptsize_id,id,formtype,bill_type,code,bill,bill_comment,sub_comment,selltype,salestype,setdepot_id,depot_id,sure_date,
                       clothing_id,oldclothing,clothingid,style_id,color_id,size_id,nums,x_price,s_price,j_cost,j_price,xpsums,spsums,jcsums,
                       jpsums,fcalcprice,fcalcsums,discount,fh_disc,ls_disc,ls_fcalcdisc,fh_s_price,ls_s_price,fh_spsums,ls_spsums)
SELECT MAX(a.rptsize_id) AS rptsize_id,
       a.id,2 AS formtype,'B正常销售' AS bill_type,MAX(a.code) AS code,MAX(a.bill) AS bill,
       MAX(a.bill_comment) AS bill_comment,MAX(a.sub_comment) AS sub_comment,
       MAX(a.selltype) AS selltype,MAX(a.salestype) AS salestype,
       MAX(a.setdepot_id) AS setdepot_id,MAX(a.depot_id) AS depot_id,MAX(a.sure_date) AS sure_date,
       a.clothing_id,MAX(a.oldclothing) AS oldclothing,MAX(a.clothingid) AS clothingid,MAX(a.style_id) AS style_id,MAX(a.color_id) AS color_id,MAX(a.size_id) AS size_id,
       SUM(a.nums) AS nums,MAX(a.x_price) AS x_price,MAX(a.s_price) AS s_price,MAX(a.j_cost) AS j_cost,
       MAX(a.j_price) AS j_price,SUM(a.x_price * a.nums) AS xpsums,SUM(a.s_price * a.nums) AS spsums,
       SUM(a.j_cost * a.nums) AS jcsums,SUM(a.j_price * a.nums) AS jpsums,AVG(a.fcalcprice) AS fcalcprice,SUM(a.fcalcsums) AS fcalcsums,
       AVG(a.discount) AS discount,NULL AS fh_disc,AVG(a.discount) AS ls_disc,
       AVG(CAST(CASE WHEN ISNULL(a.nums * a.x_price, 0) = 0 THEN 1 ELSE a.fcalcsums / (a.nums * a.x_price) END AS NUMERIC(18, 2))) AS ls_fcalcdisc,
       NULL AS fh_s_price,AVG(a.s_price) AS ls_s_price,NULL AS fh_spsums,SUM(a.s_price * a.nums) AS ls_spsums
FROM #temp_retail AS a
WHERE a.nums > 0 AND ISNULL(a.sub_states,0) = 0
GROUP BY a.id,a.clothing_id;

--销售赠送
INSERT INTO #temp_main(rptsize_id,id,formtype,bill_type,code,bill,bill_comment,sub_comment,selltype,salestype,setdepot_id,depot_id,sure_date,
                       clothing_id,oldclothing,clothingid,style_id,color_id,size_id,nums,x_price,s_price,j_cost,j_price,xpsums,spsums,jcsums,
                       jpsums,fcalcprice,fcalcsums,discount,fh_disc,ls_disc,ls_fcalcdisc,fh_s_price,ls_s_price,fh_spsums,ls_spsums)
SELECT MAX(a.rptsize_id) AS rptsize_id,
       a.id,2 AS formtype,'C销售赠送' AS bill_type,MAX(a.code) AS code,MAX(a.bill) AS bill,
       MAX(a.bill_comment) AS bill_comment,MAX(a.sub_comment) AS sub_comment,
       MAX(a.selltype) AS selltype,MAX(a.salestype) AS salestype,
       MAX(a.setdepot_id) AS setdepot_id,MAX(a.depot_id) AS depot_id,MAX(a.sure_date) AS sure_date,
       a.clothing_id,MAX(a.oldclothing) AS oldclothing,MAX(a.clothingid) AS clothingid,MAX(a.style_id) AS style_id,MAX(a.color_id) AS color_id,MAX(a.size_id) AS size_id,
       SUM(a.nums) AS nums,MAX(a.x_price) AS x_price,MAX(a.s_price) AS s_price,MAX(a.j_cost) AS j_cost,
       MAX(a.j_price) AS j_price,SUM(a.x_price * a.nums) AS xpsums,SUM(a.s_price * a.nums) AS spsums,
       SUM(a.j_cost * a.nums) AS jcsums,SUM(a.j_price * a.nums) AS jpsums,MAX(a.fcalcprice) AS fcalcprice,SUM(a.fcalcsums) AS fcalcsums,
       AVG(a.discount) AS discount,NULL AS fh_disc,AVG(a.discount) AS ls_disc,
       AVG(CAST(CASE WHEN ISNULL(a.nums * a.x_price, 0) = 0 THEN 1 ELSE a.fcalcsums / (a.nums * a.x_price) END AS NUMERIC(18, 2))) AS ls_fcalcdisc,
       NULL AS fh_s_price,AVG(a.s_price) AS ls_s_price,NULL AS fh_spsums,SUM(a.s_price * a.nums) AS ls_spsums
FROM #temp_retail AS a
WHERE a.nums > 0 AND ISNULL(a.sub_states,0) = -1
GROUP BY a.id,a.clothing_id;

--销售退货
INSERT INTO #temp_main(rptsize_id,id,formtype,bill_type,code,bill,bill_comment,sub_comment,selltype,salestype,setdepot_id,depot_id,sure_date,
                       clothing_id,oldclothing,clothingid,style_id,color_id,size_id,nums,x_price,s_price,j_cost,j_price,xpsums,spsums,jcsums,
                       jpsums,fcalcprice,fcalcsums,discount,fh_disc,ls_disc,ls_fcalcdisc,fh_s_price,ls_s_price,fh_spsums,ls_spsums)
SELECT MAX(a.rptsize_id) AS rptsize_id,
       a.id,2 AS formtype,'D销售退货' AS bill_type,MAX(a.code) AS code,MAX(a.bill) AS bill,
       MAX(a.bill_comment) AS bill_comment,MAX(a.sub_comment) AS sub_comment,
       MAX(a.selltype) AS selltype,MAX(a.salestype) AS salestype,
       MAX(a.setdepot_id) AS setdepot_id,MAX(a.depot_id) AS depot_id,MAX(a.sure_date) AS sure_date,
       a.clothing_id,MAX(a.oldclothing) AS oldclothing,MAX(a.clothingid) AS clothingid,MAX(a.style_id) AS style_id,MAX(a.color_id) AS color_id,MAX(a.size_id) AS size_id,
       SUM(a.nums) AS nums,MAX(a.x_price) AS x_price,MAX(a.s_price) AS s_price,MAX(a.j_cost) AS j_cost,
       MAX(a.j_price) AS j_price,SUM(a.x_price * a.nums) AS xpsums,SUM(a.s_price * a.nums) AS spsums,
       SUM(a.j_cost * a.nums) AS jcsums,SUM(a.j_price * a.nums) AS jpsums,MAX(a.fcalcprice) AS fcalcprice,SUM(a.fcalcsums) AS fcalcsums,
       AVG(a.discount) AS discount,NULL AS fh_disc,AVG(a.discount) AS ls_disc,
       AVG(CAST(CASE WHEN ISNULL(a.nums * a.x_price, 0) = 0 THEN 1 ELSE a.fcalcsums / (a.nums * a.x_price) END AS NUMERIC(18, 2))) AS ls_fcalcdisc,
       NULL AS fh_s_price,AVG(a.s_price) AS ls_s_price,NULL AS fh_spsums,SUM(a.s_price * a.nums) AS ls_spsums
FROM #temp_retail AS a
WHERE a.nums < 0
GROUP BY a.id,a.clothing_id;", p.Get("filter_date").ToBool() ? strsqlallsellretaildepot.ToString() : strsqldepotsell.ToString()));


            // Joins #temp_main to the depot, style, color and size tables with inner joins, so a
            // row whose depot_id, style_id, color_id or size_id has no matching row is left out; a
            // missing supplier only yields NULL supplier fields. The sty_* columns reprice
            // quantities at the style table's x_price, j_price and j_cost. For instance, nums 4 at
            // a style x_price of 50 gives sty_xpsums 200, beside xpsums from the document prices.
            // Execute then sends the whole batch once, binding all six date parameters from p
            // whether or not the chosen fragments reference them.
            sqlSell.Sql.AppendLine(@"
SELECT a.depot_id,a.style_id,a.rptsize_id,a.formtype,a.bill_type,a.code,a.bill,
       ISNULL(a.selltype, '') AS selltype,
       ISNULL(a.salestype, '') AS salestype,
       a.sure_date,sub_comment,bill_comment,
       b.depotid,b.s_name AS depot_name,
       a.oldclothing,a.clothingid,
       c.styleid,c.s_name AS style_name,c.helpid AS style_help,
       d.colorid,d.colorname AS color_name,    
       e.sizeid,e.sizename,e.showorder AS size_showorder,
	   f.s_name AS supplier_name,f.f_name AS supplier_shutname,f.st_tel AS supplier_tel,
       a.nums,a.x_price,a.s_price,a.j_cost,a.j_price,a.xpsums,a.spsums,a.jcsums,a.jpsums,a.fcalcprice,a.fcalcsums,
       c.x_price * a.nums AS sty_xpsums,c.j_price * a.nums AS sty_jpsums,c.j_cost * a.nums AS sty_jcsums,
       a.discount,a.fh_disc,a.ls_disc,a.ls_fcalcdisc,a.fh_s_price,a.ls_s_price,a.fh_spsums,a.ls_spsums
INTO " + data_table + @" 
FROM #temp_main AS a
INNER JOIN dbo.b_depot AS b ON a.depot_id = b.id
INNER JOIN dbo.b_style AS c ON a.style_id = c.id
INNER JOIN dbo.b_color AS d ON a.color_id = d.id
INNER JOIN dbo.b_size AS e ON a.size_id = e.id
LEFT JOIN dbo.b_supplier AS f ON c.supplier_id = f.id");


            // 执行
            sqlSell.Execute(new
            {
                //仓库发货
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,

                //销售订单
                filter_sell_begdate = p.Get("filter_sell_begdate").Value,
                filter_sell_enddate = p.Get("filter_sell_enddate").Value,

                //全部零售
                filter_retail_begdate = p.Get("filter_retail_begdate").Value,
                filter_retail_enddate = p.Get("filter_retail_enddate").Value
            });
        }
    }
}
