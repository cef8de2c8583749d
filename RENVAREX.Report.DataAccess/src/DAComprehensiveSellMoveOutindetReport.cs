/*
 * Builds and runs one SQL batch that collects bill lines from four header/line table pairs
 * (u_sell, u_move, u_msell and u_outindentset with their sub tables) into the session temp table
 * #zhs_m_o. It then selects those lines, joined with clothing, style, color, size, depot and
 * merchant details, into the table named by data_table. Insertdata_table first has the builder set
 * up the permission temp tables. It then builds one status-and-date filter that is reused for all
 * four sources and appends the batch. It can add a zero-quantity condition to the final WHERE, and
 * it executes everything once with the begin and end dates as parameters.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DAComprehensiveSellMoveOutindetReport
    {
        /// <summary>
        /// 把查询的数据插入临时表
        /// </summary>
        public void Insertdata_table(DbFactory db, string data_table, CloudParamEntity p)
        {
            // All report SQL goes into this one builder and runs in a single Execute at the end,
            // so #zhs_m_o stays visible to every later statement of the batch.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // The batch joins #setdpt, #getdpt and #sty but never creates them itself; these three
            // calls come first on the same builder, ahead of the SQL that reads those tables.
            builder.AddPowerSetdpt(p);
            builder.AddPowerGetdpt(p);
            builder.AddPowerStyle(p);

            // Filter text that string.Format places into the WHERE of each of the four source
            // queries through {0} to {3}. Every condition names alias b, which is the bill header
            // in all four. It stays empty when status filtering is off and filter_datetype is not
            // 0, 1 or 2; then only the permission joins limit those queries.
            string StrSure = "";
            //是否过滤单据状态
            if (p.Get("filter_all_form").Value != "True")
            {
                //过滤单据           
                if (p.Get("filter_formtype").Value == "1")
                {
                    // Reached only when filter_all_form is not exactly "True" (the compare is
                    // case-sensitive, so "true" still filters). Values "1" to "5" each pick one
                    // combination of chk_sure and sure, and any other value adds no status
                    // condition.
                    StrSure += " AND b.chk_sure > 0";
                }
                else if (p.Get("filter_formtype").Value == "2")
                {
                    StrSure += " AND b.sure > 0";
                }
                else if (p.Get("filter_formtype").Value == "3")
                {
                    StrSure += " AND b.chk_sure > 0 AND b.sure = 0";
                }
                else if (p.Get("filter_formtype").Value == "4")
                {
                    StrSure += " AND b.sure = 0";
                }
                else if (p.Get("filter_formtype").Value == "5")
                {
                    // Value "5" keeps only bills with both chk_sure and sure at zero, which is a
                    // subset of what value "4" keeps.
                    StrSure += " AND b.chk_sure = 0 AND b.sure = 0";
                }
            }

            // The date condition is added whether or not status filtering ran, and it uses the
            // dates bound at Execute. Example: filter_all_form "False", filter_formtype "3" and
            // filter_datetype "1" give " AND b.chk_sure > 0 AND b.sure = 0 AND b.chk_date BETWEEN
            // @filter_begdate AND @filter_enddate". BETWEEN includes both bounds.
            if (p.Get("filter_datetype").Value == "0")
                StrSure += " AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate";
            if (p.Get("filter_datetype").Value == "1")
                StrSure += " AND b.chk_date BETWEEN @filter_begdate AND @filter_enddate";
            if (p.Get("filter_datetype").Value == "2")
                StrSure += " AND b.cr_date BETWEEN @filter_begdate AND @filter_enddate";
            // #zhs_m_o is dropped if present and recreated, so the batch can rerun in one session.
            // The four inserts tag rows formtype 1, 2, 2 and 3 with a lettered Businesstype, and a
            // blank selltype or salestype becomes that label plus _其他. Only the u_msellsub source
            // carries get_discount and get_s_price, so getspsums is null for the other sources.
            // Each sum is a price times nums. Dates become yyyy-mm-dd strings through style 126,
            // and sureyear, suremonth and sureday are characters 1-4, 6-7 and 9-10 of that string.
            // string.Format covers only this first literal, and data_table is concatenated after
            // it.
            builder.AppendLine(string.Format(@"
/*综合发货调货退货汇总报表*/
IF OBJECT_ID('tempdb.dbo.#zhs_m_o') <> 0 DROP TABLE #zhs_m_o;
CREATE TABLE #zhs_m_o
(
	formtype INT,
	Businesstype VARCHAR(100), 
	selltype VARCHAR(100), 
	salestype VARCHAR(300), 
	bill_id BIGINT, 
	code VARCHAR(100), 
	bill VARCHAR(100), 
	sure INT, 
	chk_sure INT, 
	cz_id BIGINT, 
	cz_code VARCHAR(100), 
	setdepot_id BIGINT, 
	depot_id BIGINT, 
	cr_date DATETIME, 
	chk_date DATETIME, 
	sure_date DATETIME, 
	cr_name VARCHAR(100), 
    chk_name VARCHAR(100), 
    sure_name VARCHAR(100), 
    comment VARCHAR(500), 
    clothing_id BIGINT, 
    j_cost NUMERIC(18,6), 
    j_price NUMERIC(18,6), 
    x_price NUMERIC(18,6), 
    discount NUMERIC(18,6), 
    s_price NUMERIC(18,6), 
    nums INT,
    get_discount NUMERIC(18,6), 
    get_s_price NUMERIC(18,6)
)

--发货单
INSERT INTO #zhs_m_o(formtype,Businesstype,selltype,salestype,bill_id,code,bill,sure,chk_sure,cz_id,cz_code,setdepot_id,depot_id,cr_date,chk_date,sure_date,cr_name,
                     chk_name,sure_name,comment,clothing_id,j_cost,j_price,x_price,discount,s_price,nums,get_discount,get_s_price)
SELECT 1 AS formtype,'A发货收货' AS Businesstype, 
        CASE WHEN ISNULL(b.selltype,'') = '' THEN 'A发货收货_其他' ELSE b.selltype END AS selltype ,
        CASE WHEN ISNULL(b.salestype,'') = '' THEN 'A发货收货_其他' ELSE b.salestype END AS salestype ,
        b.id AS bill_id, b.code, b.bill AS bill, b.sure, b.chk_sure, b.cz_id, b.cz_code,
		b.setdepot_id, b.depot_id, b.cr_date, b.chk_date, b.sure_date, b.cr_name, b.chk_name, b.sure_name, b.comment, a.clothing_id, a.j_cost,
		a.j_price, a.x_price, a.discount, a.s_price, a.nums,null AS get_discount,null AS get_s_price
FROM u_sellsub (NOLOCK) a
INNER JOIN u_sell (NOLOCK) b ON a.code = b.id
INNER JOIN #setdpt setdpt ON b.setdepot_id = setdpt.id
INNER JOIN #getdpt getdpt ON b.depot_id = getdpt.id
INNER JOIN b_clothing (NOLOCK) clo ON a.clothing_id = clo.id
INNER JOIN #sty sty ON clo.style_id = sty.id
WHERE 1 = 1 {0}

--调拨发货（同区调拨+跨区调拨）
INSERT INTO #zhs_m_o(formtype,Businesstype,selltype,salestype,bill_id,code,bill,sure,chk_sure,cz_id,cz_code,setdepot_id,depot_id,cr_date,chk_date,sure_date,cr_name,
                     chk_name,sure_name,comment,clothing_id,j_cost,j_price,x_price,discount,s_price,nums,get_discount,get_s_price)
SELECT 2 AS formtype,'B同区调拨' AS Businesstype,
        CASE WHEN ISNULL(b.selltype,'') = '' THEN 'B同区调拨_其他' ELSE b.selltype END AS selltype ,
        CASE WHEN ISNULL(b.salestype,'') = '' THEN 'B同区调拨_其他' ELSE b.salestype END AS salestype ,
        b.id AS bill_id, b.code, b.bill AS bill, b.sure, b.chk_sure, b.cz_id, b.cz_code,
		b.setdepot_id, b.depot_id, b.cr_date, b.chk_date, b.sure_date, b.cr_name, b.chk_name, b.sure_name, b.comment, a.clothing_id, a.j_cost,
		a.j_price, a.x_price, a.discount, a.s_price, a.nums,null AS get_discount,null AS get_s_price
FROM u_movesub (NOLOCK) a
INNER JOIN u_move (NOLOCK) b ON a.code = b.id
INNER JOIN #setdpt setdpt ON b.setdepot_id = setdpt.id
INNER JOIN #getdpt getdpt ON b.depot_id = getdpt.id
INNER JOIN b_clothing (NOLOCK) clo ON a.clothing_id = clo.id
INNER JOIN #sty sty ON clo.style_id = sty.id
WHERE 1 = 1 {1}

--调拨发货（同区调拨+跨区调拨）
INSERT INTO #zhs_m_o(formtype,Businesstype,selltype,salestype,bill_id,code,bill,sure,chk_sure,cz_id,cz_code,setdepot_id,depot_id,cr_date,chk_date,sure_date,cr_name,
                     chk_name,sure_name,comment,clothing_id,j_cost,j_price,x_price,discount,s_price,nums,get_discount,get_s_price)
SELECT 2 AS formtype,'C跨区调拨' AS Businesstype,
        CASE WHEN ISNULL(b.selltype,'') = '' THEN 'C跨区调拨_其他' ELSE b.selltype END AS selltype ,
        CASE WHEN ISNULL(b.salestype,'') = '' THEN 'C跨区调拨_其他' ELSE b.salestype END AS salestype ,
        b.id AS bill_id, b.code, b.bill AS bill, b.sure, b.chk_sure, b.cz_id, b.cz_code,
		b.setdepot_id, b.depot_id, b.cr_date, b.chk_date, b.sure_date, b.cr_name, b.chk_name, b.sure_name, b.comment, a.clothing_id, a.j_cost,
		a.j_price, a.x_price, a.discount, a.s_price, a.nums,a.get_discount,a.get_s_price
FROM u_msellsub (NOLOCK) a
INNER JOIN u_msell (NOLOCK) b ON a.code = b.id
INNER JOIN #setdpt setdpt ON b.setdepot_id = setdpt.id
INNER JOIN #getdpt getdpt ON b.depot_id = getdpt.id
INNER JOIN b_clothing (NOLOCK) clo ON a.clothing_id = clo.id
INNER JOIN #sty sty ON clo.style_id = sty.id
WHERE 1 = 1 {2}

--退货发货
INSERT INTO #zhs_m_o(formtype,Businesstype,selltype,salestype,bill_id,code,bill,sure,chk_sure,cz_id,cz_code,setdepot_id,depot_id,cr_date,chk_date,sure_date,cr_name,
                     chk_name,sure_name,comment,clothing_id,j_cost,j_price,x_price,discount,s_price,nums,get_discount,get_s_price)
SELECT 3 AS formtype,'D退货发货' AS Businesstype,
        CASE WHEN ISNULL(b.selltype,'') = '' THEN 'D退货发货_其他' ELSE b.selltype END AS selltype ,
        CASE WHEN ISNULL(b.salestype,'') = '' THEN 'D退货发货_其他' ELSE b.salestype END AS salestype ,
        b.id AS bill_id, b.code, b.bill AS bill, b.sure, b.chk_sure, b.cz_id, b.cz_code,
		b.setdepot_id, b.depot_id, b.cr_date, b.chk_date, b.sure_date, b.cr_name, b.chk_name, b.sure_name, b.comment, a.clothing_id, a.j_cost,
		a.j_price, a.x_price, a.discount, a.s_price, a.nums,null AS get_discount,null AS get_s_price
FROM u_outindentsetsub (NOLOCK) a
INNER JOIN u_outindentset (NOLOCK) b ON a.code = b.id
INNER JOIN #setdpt setdpt ON b.setdepot_id = setdpt.id
INNER JOIN #getdpt getdpt ON b.depot_id = getdpt.id
INNER JOIN b_clothing (NOLOCK) clo ON a.clothing_id = clo.id
INNER JOIN #sty sty ON clo.style_id = sty.id
WHERE 1 = 1 {3}

SELECT a.formtype, a.Businesstype,a.selltype,a.salestype, 
       a.bill_id, a.code, a.bill, a.cz_id, a.cz_code, a.setdepot_id, a.depot_id, a.cr_date AS tcr_date,
       a.chk_date AS tchk_date, a.sure_date tsure_date, a.cr_name, a.chk_name, a.sure_name, a.comment AS bill_commment, a.clothing_id, a.j_cost AS djj_cost,
       a.j_price AS djj_price, a.x_price AS djx_price, a.discount, a.s_price, a.nums, a.j_cost * a.nums AS djcsums, a.j_price * a.nums AS djpsums,
       a.x_price * a.nums AS dxpsums, a.s_price * a.nums AS dspsums,a.get_discount,a.get_s_price,a.nums * a.get_s_price AS getspsums, 
       clob.oldclothing, clob.clothingid, c.id AS style_id, c.styleid, c.s_name AS style_name,
       c.helpid AS style_help, c.j_cost, c.h_cost, c.j_price, c.x_price, c.j_cost * a.nums AS jcsums, c.h_cost * a.nums AS hcsums, c.j_price * a.nums AS jpsums,
       c.pj_price * a.nums AS pjsums, c.x_price * a.nums AS xpsums, c.px_price * a.nums AS pxsums, col.colorid, col.colorname, size.sizeid, size.sizename,
       size.showorder AS size_showorder, setdep.depotid AS set_depotid, setdep.s_name AS setdep_name, setmer.merchantid AS setmerchantid,
       setmer.s_name AS setmerchantname, setdep.st_area AS setst_area, --地区档案
       setdep.st_level AS setst_level, --店铺等级
       setdep.st_depotclassify AS setst_depotclassify, --店铺分级
       setdep.st_depotarea AS setst_depotarea, --店铺分区
       setdep.st_commissioner AS setst_commissioner,     --专员分区
       setdep.st_floor AS setst_floor,     --楼层
       setdep.st_proportion AS setst_proportion,	  --面积
       setdep.st_floor_manager AS setst_floor_manager, --楼层经理
       setdep.st_container_type AS setst_container_type,	  --货柜类别
       setdep.st_buss_circle AS setst_buss_circle, --所属商圈
       setdep.st_shop_scale AS setst_shop_scale,     --商场基本扣点
       setdep.st_shop_bdsums AS setst_shop_bdsums, --商场保底金额
       setdep.st_entry_date AS setst_entry_date,     --进柜日期
       setdep.st_take_date AS setst_take_date, --撤柜日期
       setdep.st_bank_name AS setst_bank_name, --开户行
       setdep.st_bank_account AS setst_bank_account,	  --账号
       setdep.st_buss_empcount AS setst_buss_empcount, --营业员人数
       setdep.st_contract_bgdate AS setst_contract_bgdate,    --合同开始日期
       setdep.st_contract_eddate AS setst_contract_eddate,    --合同结束日期
       setdep.st_store_code AS setst_store_code,     --商场专柜代码
       setdep.st_finan_code AS setst_finan_code,     --财务系统代码
       setdep.st_longitude AS setst_longitude, --经度
       setdep.st_latitude AS setst_latitude,     --维度
       setdep.st_sale_begdate AS setst_sale_begdate,     --开业时间
       setdep.st_sale_enddate AS setst_sale_enddate,     --停业时间
       setdep.st_sale_name AS setst_sale_name, --商场名称
       getdep.depotid AS get_depotid, 
       getdep.s_name AS getdep_name, 
       getmer.merchantid AS getmerchantid, 
       getmer.s_name AS getmerchantname,
       getdep.st_area AS getst_area,   --地区档案
       getdep.st_level AS getst_level,  --店铺等级
       getdep.st_depotclassify AS getst_depotclassify,  --店铺分级
       getdep.st_depotarea AS getst_depotarea,  --店铺分区
       getdep.st_commissioner AS getst_commissioner,  --专员分区
       getdep.st_floor AS getst_floor,    --楼层
       getdep.st_proportion AS getst_proportion,	--面积
       getdep.st_floor_manager AS getst_floor_manager,	--楼层经理
       getdep.st_container_type AS getst_container_type,	--货柜类别
       getdep.st_buss_circle AS getst_buss_circle,--所属商圈
       getdep.st_shop_scale AS getst_shop_scale,    --商场基本扣点
       getdep.st_shop_bdsums AS getst_shop_bdsums,--商场保底金额
       getdep.st_entry_date AS getst_entry_date,    --进柜日期
       getdep.st_take_date AS getst_take_date,--撤柜日期
       getdep.st_bank_name AS getst_bank_name,--开户行
       getdep.st_bank_account AS getst_bank_account,	--账号
       getdep.st_buss_empcount AS getst_buss_empcount,	--营业员人数
       getdep.st_contract_bgdate AS getst_contract_bgdate,--合同开始日期
       getdep.st_contract_eddate AS getst_contract_eddate,--合同结束日期
       getdep.st_store_code AS getst_store_code,    --商场专柜代码
       getdep.st_finan_code AS getst_finan_code,    --财务系统代码
       getdep.st_longitude AS getst_longitude,--经度
       getdep.st_latitude AS getst_latitude,    --维度
       getdep.st_sale_begdate AS getst_sale_begdate,	--开业时间
       getdep.st_sale_enddate AS getst_sale_enddate,	--停业时间
       getdep.st_sale_name AS getst_sale_name,--商场名称
       CONVERT(CHAR(10), a.sure_date, 126) AS sure_date, CONVERT(CHAR(10), a.chk_date, 126) AS chk_date, CONVERT(CHAR(10), a.cr_date, 126) AS cr_date,
       SUBSTRING(CONVERT(CHAR(10), a.sure_date, 126), 1, 4) AS sureyear, SUBSTRING(CONVERT(CHAR(10), a.sure_date, 126), 6, 2) AS suremonth,
       SUBSTRING(CONVERT(CHAR(10), a.sure_date, 126), 9, 2) AS sureday, DATEPART(WEEK, a.sure_date) sale_week
INTO ", new object[]{StrSure,StrSure,StrSure,StrSure}) + data_table + @"
FROM #zhs_m_o a
INNER JOIN b_clothing (NOLOCK) clob ON a.clothing_id = clob.id
INNER JOIN b_style (NOLOCK) c ON clob.style_id = c.id
INNER JOIN b_color (NOLOCK) col ON clob.color_id = col.id
INNER JOIN b_size (NOLOCK) size ON clob.size_id = size.id
INNER JOIN b_depot (NOLOCK) setdep ON a.setdepot_id = setdep.id
INNER JOIN b_merchant (NOLOCK) setmer ON setdep.merchant_id = setmer.id
INNER JOIN b_depot (NOLOCK) getdep ON a.depot_id = getdep.id
INNER JOIN b_merchant (NOLOCK) getmer ON getdep.merchant_id = getmer.id
WHERE 1 = 1");
            // The final SELECT ends in WHERE 1 = 1, so this later append becomes its last
            // condition. The condition tests alias a, the #zhs_m_o rows, so only the table named
            // by data_table loses lines whose nums is zero or null. That SELECT inner-joins the
            // clothing, style, color, size, depot and merchant tables, so rows with no match in
            // any of them are also left out.
            if(p.Get("filter_zero_nums").Value == "True")
            {
                // Example: a line with nums 0 passes all four inserts but is not copied into
                // data_table while filter_zero_nums is "True". With any other value it is kept,
                // and its sums such as djcsums come out as 0 unless the price is null.
                builder.Sql.AppendLine(@"AND isnull(a.nums,0)!=0");
            }
            // Both dates are bound on every call, even when filter_datetype added no BETWEEN that
            // uses them. The property names must match @filter_begdate and @filter_enddate in the
            // SQL. sale_week comes from DATEPART(WEEK), which follows the server's DATEFIRST
            // setting.
            builder.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }
    }
}
