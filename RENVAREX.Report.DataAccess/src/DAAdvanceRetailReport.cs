/*
 * Builds and runs two SQL Server batches that report on retail order data. QueryReportData groups
 * confirmed order lines by depot and clothing item into a work table. It can then merge in on-hand
 * and in-transit stock, and returns the builder's TableName. Insertdata_table builds one detail
 * row per order line of order type 9, adding promotion, activity, employee, VIP and depot data,
 * and copies the rows into the table named by data_table. Both methods first call AddPowerDepot
 * and AddPowerStyle, then join #dpt and #sty, so only depots and styles present there are
 * reported. Both pass filter_begdate and filter_enddate as parameters when they call Execute.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DAAdvanceRetailReport
    {
        /// <summary>
        /// Each FieldId in fieldlist turns on one optional MERGE step. Without 30231 or 30232, the
        /// work table holds only sales figures.
        /// </summary>
        public string QueryReportData(DbFactory db, CloudParamEntity p, DbArray fieldlist)
        {
            // AppendLine only collects SQL text, and nothing reaches the database until Execute.
            // The order of the AppendLine calls is therefore the order in which the statements
            // run.
            SqlBuilderEntity t = new SqlBuilderEntity(db);

            //动态创建权限表#dpt 和 #sty
            t.AddPowerDepot(p);
            t.AddPowerStyle(p);

            // The id column holds depot_id, and the MERGE statements match on it. The insert below
            // leaves k_nums and kt_nums null, and only the stock merges fill them.
            t.AppendLine("create table @@temptable(id bigint,clothing_id bigint,style_id bigint,nums int,x_price numeric(18,6),");
            t.AppendLine("j_cost numeric(18,6),j_price numeric(18,6),fcalcprice numeric(18,6),jcsums numeric(18,6),jpsums numeric(18,6),");
            t.AppendLine("xpsums numeric(18,6),spsums numeric(18,6),fpsums numeric(18,6),t_dis numeric(18,6),t_price numeric(18,6),");
            t.AppendLine("tpsums numeric(18,6),fcalcsums numeric(18,6),st_hcsums numeric(18,6),st_jcsums numeric(18,6),st_jpsums numeric(18,6),");
            t.AppendLine("st_xpsums numeric(18,6),k_nums int,kt_nums int");
            t.AppendLine(")");
            t.AppendLine("insert into @@temptable(id,clothing_id,style_id,nums,x_price,j_cost,j_price,fcalcprice,jcsums,jpsums,");
            t.AppendLine("xpsums,spsums,fpsums,t_dis,t_price,tpsums,fcalcsums)");
            // Unit prices are plain averages over the lines, while the *sums columns weight by
            // quantity. For example, with lines of 2 at x_price 10 and 1 at 16, x_price is 13 but
            // xpsums is 36. max(t2.id) only carries the style into the grouped row, because each
            // clothing_id joins to one style.
            t.AppendLine("SELECT a.depot_id,b.clothing_id,max(t2.id),sum(b.nums),avg(b.x_price),avg(b.j_cost),avg(b.j_price),avg(b.fcalcprice),");
            t.AppendLine("    sum(b.j_cost*b.nums),sum(b.nums*b.j_price),sum(b.nums*b.x_price),sum(b.nums*b.s_price),sum(b.nums*b.fcalcprice),");
            t.AppendLine("    avg(b.t_dis),avg(b.t_price),sum(b.t_sums),sum(b.fcalcsums)");
            // These comma joins act as inner joins. Only confirmed orders (sure>0) whose depot is
            // in #dpt and whose style is in #sty are counted, and lines with zero or null quantity
            // are skipped.
            t.AppendLine("FROM dbo.view_u_order a,dbo.view_u_ordersub b,dbo.b_clothing c1,#dpt t1,#sty t2");
            t.AppendLine("WHERE a.id = b.code AND a.sure>0 ");
            t.AppendLine("    AND b.clothing_id = c1.id ");
            t.AppendLine("    AND c1.style_id = t2.id");
            t.AppendLine("    and a.depot_id = t1.id");
            t.AppendLine("    AND isnull(b.nums,0)!=0");
            //数据类型
            if (p.Get("filter_datetype").Value == "0")
            {
                // filter_datetype 0 filters on sure_date, 1 on chk_date and 2 on cr_date. Any
                // other value adds no date condition, so every confirmed order is aggregated.
                t.AppendLine("AND a.sure_date between @filter_begdate and @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "1")
            {
                t.AppendLine("AND a.chk_date between @filter_begdate and @filter_enddate");
            }
            if (p.Get("filter_datetype").Value == "2")
            {
                t.AppendLine("AND a.cr_date between @filter_begdate and @filter_enddate");
            }
            // The grouping gives exactly one row per depot and clothing pair, which is the key
            // both MERGE statements match on.
            t.AppendLine("group by a.depot_id,b.clothing_id;");

            //30231现有库存
            if (fieldlist.Exists(j => j.GetInt32("FieldId") == 30231))
            {
                // Matched pairs get their stock in k_nums. A pair with stock but no sales in the
                // range is inserted with only ids and k_nums. For example, depot 5 with 4 units of
                // an unsold item gets a row whose nums is null and k_nums is 4.
                t.AppendLine("MERGE INTO @@temptable AS aa");
                t.AppendLine("using");
                t.AppendLine("(");
                t.AppendLine("    SELECT a.depot_id,a.clothing_id,b.style_id,sum(a.jxc_nums) k_nums");
                t.AppendLine("    FROM dbo.view_stock_records_nums a,b_clothing b,#dpt t1,#sty t2");
                t.AppendLine("    WHERE a.clothing_id = b.id and a.depot_id = t1.id and b.style_id = t2.id ");
                // There is no lower date bound, so the sum is the cumulative balance as of the end
                // date, not the movement within the range.
                t.AppendLine("        and a.sure_date <= @filter_enddate and isnull(a.jxc_nums,0)<>0");

                t.AppendLine("    group by a.depot_id,a.clothing_id,b.style_id");
                t.AppendLine(") as bb on aa.id = bb.depot_id and aa.clothing_id = bb.clothing_id");
                t.AppendLine("WHEN MATCHED THEN UPDATE SET aa.k_nums = bb.k_nums");
                t.AppendLine("WHEN NOT MATCHED THEN INSERT(id,clothing_id,style_id,k_nums)");
                t.AppendLine("values(bb.depot_id,bb.clothing_id,bb.style_id,bb.k_nums);");
            }

            //30232在途库存
            if (fieldlist.Exists(j => j.GetInt32("FieldId") == 30232))
            {
                t.AppendLine("MERGE INTO @@temptable AS aa");
                t.AppendLine("using");
                t.AppendLine("(");
                // Each row's nums is multiplied by io_type before summing, so io_type decides
                // whether the row adds to or subtracts from the in-transit total.
                t.AppendLine("    SELECT a.depot_id,a.clothing_id,b.style_id,sum(a.io_type * a.nums) k_nums");
                t.AppendLine("    FROM dbo.view_stock_transport a,b_clothing b,#dpt t1,#sty t2");
                t.AppendLine("    WHERE a.clothing_id = b.id and a.depot_id = t1.id and b.style_id = t2.id ");
                t.AppendLine("        and isnull(a.nums,0)<>0");
                t.AppendLine("        and ");
                t.AppendLine("\t\t(");
                // A transfer counts as in transit at the end date if it was confirmed by then and
                // either not yet received or received only after the end date.
                t.AppendLine("\t\t\t(a.sure_date<=@filter_enddate AND ISNULL(a.get_sure,0)=0)");
                t.AppendLine("\t\t\tOR");
                t.AppendLine("            (a.sure_date<=@filter_enddate AND a.getsure_date>@filter_enddate AND a.get_sure>0)");
                t.AppendLine("\t\t\t)");
                t.AppendLine("    group by a.depot_id,a.clothing_id,b.style_id");
                t.AppendLine(") as bb on aa.id = bb.depot_id and aa.clothing_id = bb.clothing_id");
                // This merge must run after the on-hand merge, because kt_nums adds to the k_nums
                // already stored. For example, k_nums 4 and 3 in transit give kt_nums 7. If 30231
                // was not requested, k_nums is null and becomes 0, so kt_nums is just the
                // in-transit count. An unmatched pair had no row with stock, so inserting the
                // in-transit count alone gives the same total.
                t.AppendLine("WHEN MATCHED THEN UPDATE SET aa.kt_nums = ISNULL(aa.k_nums,0)+ISNULL(bb.k_nums,0)");
                t.AppendLine("WHEN NOT MATCHED THEN INSERT(id,clothing_id,style_id,kt_nums)");
                t.AppendLine("values(bb.depot_id,bb.clothing_id,bb.style_id,bb.k_nums);");
            }

            //取数
            t.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
            });

            // The batch has already run, and the caller gets only the builder's TableName.
            return t.TableName;
        }


        /// <summary>
        /// data_table is concatenated in as the target of SELECT INTO. SELECT INTO creates that
        /// table, so a table with that name must not already exist when the batch runs.
        /// </summary>
        public void Insertdata_table(DbFactory db, string data_table, CloudParamEntity p)
        {
            SqlBuilderEntity t = new SqlBuilderEntity(db);

            //动态创建权限表#dpt 和 #sty
            t.AddPowerDepot(p);
            t.AddPowerStyle(p);

            //数据范围
            string temp_findx = "";
            // temp_findx collects the order filter and is substituted into every intermediate
            // query, so each helper table covers the same set of orders.
            temp_findx += " AND a.d_type = 9";
            //单据状态
            if (p.Get("filter_states").Value == "所有单据")
            {
                // The three filter_states values pick the order states. 所有单据 takes states 1 or 2
                // with sure 0 or 1, 未取货 takes states 1 with sure 0, and 已取货 takes states 2 with
                // sure 1. The cr_date range is added only inside these branches, so any other
                // value keeps every type-9 order regardless of date.
                temp_findx += " AND ISNULL(a.states,0) IN (1, 2) AND ISNULL(a.chk_sure,0) = 1 AND ISNULL(a.sure,0) IN (0,1) AND a.cr_date between @filter_begdate AND @filter_enddate";
            }
            if (p.Get("filter_states").Value == "未取货")
            {
                temp_findx += @" AND ISNULL(a.states,0) = 1 AND ISNULL(a.chk_sure,0) = 1 AND ISNULL(a.sure,0) = 0 AND a.cr_date between @filter_begdate AND @filter_enddate";
            }
            if (p.Get("filter_states").Value == "已取货")
            {
                temp_findx += " AND ISNULL(a.states,0) = 2 AND ISNULL(a.chk_sure,0) = 1 AND ISNULL(a.sure,0) = 1 AND a.cr_date between @filter_begdate AND @filter_enddate";
            }

            // #tmpsc lists each promotion attached to an order, and #tmpschz collapses it to one
            // row per order. FOR XML PATH('') joins the values as ",A,B", and STUFF removes the
            // first character to give "A,B". The activity tables do the same with labels built
            // from act_id and act_name, such as "12-Spring". DISTINCT removes repeated labels and
            // blank names are dropped. Each helper table is dropped first if it exists, so the
            // batch can run again in the same session.
            t.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb.dbo.#tmpsc') <> 0 DROP TABLE #tmpsc;
SELECT a.id AS order_id,c.code AS sales_code,c.sales_name,c.comment
INTO #tmpsc
FROM u_order (NOLOCK) a
INNER JOIN #dpt (NOLOCK) T1 ON a.depot_id = T1.id
LEFT JOIN u_ordersalespro b ON a.id = b.code
LEFT JOIN u_salespro c ON b.salespro_id = c.id
WHERE  1=1 {0}

IF OBJECT_ID('tempdb.dbo.#tmpschz') <> 0 DROP TABLE #tmpschz;
SELECT a.order_id,STUFF((SELECT ',' + sales_code FROM #tmpsc WHERE order_id = a.order_id FOR XML PATH('')),1,1,'') AS sales_code
    ,STUFF((SELECT ',' + sales_name FROM #tmpsc WHERE order_id = a.order_id FOR XML PATH('')),1,1,'') AS sales_name
    ,STUFF((SELECT ',' + comment FROM #tmpsc WHERE order_id = a.order_id FOR XML PATH('')),1,1,'') AS comment
INTO #tmpschz
FROM #tmpsc a
GROUP BY a.order_id;

--活动名称
IF OBJECT_ID('tempdb.dbo.#tmpact') <> 0 DROP TABLE #tmpact;
SELECT a.id AS order_id,e.act_id,e.act_name
INTO #tmpact
FROM u_order a
INNER JOIN #dpt (NOLOCK) T1 ON a.depot_id = T1.id
LEFT JOIN u_ordersalespro b ON a.id = b.code
LEFT JOIN u_ordersalesact d ON a.id = d.code
LEFT JOIN u_salespro_act e ON d.salesact_id = e.id
WHERE 1 = 1 {1}

IF OBJECT_ID('tempdb.dbo.#tmpactsub') <> 0 DROP TABLE #tmpactsub;
SELECT DISTINCT LTRIM(RTRIM(CONVERT(VARCHAR(20),act_id))) + '-' + LTRIM(RTRIM(act_name)) AS act_name,order_id
INTO #tmpactsub
FROM #tmpact
WHERE ISNULL(act_name,'') != ''
ORDER BY order_id;

IF OBJECT_ID('tempdb.dbo.#tmpactsubhz') <> 0 DROP TABLE #tmpactsubhz;
SELECT a.order_id,STUFF((SELECT ',' + act_name FROM #tmpactsub WHERE order_id = a.order_id FOR XML PATH('')),1,1,'') AS act_name
INTO #tmpactsubhz
FROM #tmpactsub a
GROUP BY a.order_id;"
, temp_findx, temp_findx));


            // #temp_emp holds one row per order and assigned employee. Its inner joins leave out
            // orders that have no entry in u_orderemp. In the next batch, #tmporderemp builds
            // "Li,Wang," per order, and LEFT(name, LEN(name) - 1) cuts the trailing comma.
            t.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp_emp') <> 0 DROP TABLE #temp_emp
SELECT a.id, c.name
INTO #temp_emp
FROM u_order (NOLOCK) a
INNER JOIN #dpt (NOLOCK) t1 ON a.depot_id = t1.ID
INNER JOIN dbo.u_orderemp (NOLOCK) B ON a.id = b.code
INNER JOIN dbo.b_employe (NOLOCK) c ON b.emp_id = c.id
WHERE  1 = 1 {0}", temp_findx));

            // #tmporderhz has one row per order line. Lines and styles are left-joined, but the
            // later inner join to #sty drops any line whose style is not in #sty. la takes each
            // VIP's latest confirmed order, ranked by ROW_NUMBER over sure_date descending.
            // billdisc is ssums/xpsums rounded to two decimals, or 1 when xpsums is zero: 80/100
            // gives 0.80. pay_sums is (s_price - ROUND(s_price*pay_scale,2))*nums, so price 100,
            // scale 0.9 and 2 units give 20.
            t.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb.dbo.#tmporderemp') <> 0 DROP TABLE #tmporderemp;
SELECT b.id AS order_id,LEFT(name, LEN(name) - 1) AS name
INTO #tmporderemp
FROM
(
    SELECT id,(SELECT name + ',' FROM #temp_emp C WHERE C.id = A.id
               FOR XML PATH('')) AS name
    FROM #temp_emp AS a
    GROUP BY id
) AS b
WHERE 1 = 1 

IF OBJECT_ID('tempdb.dbo.#tmporderhz') <> 0 DROP TABLE #tmporderhz;
SELECT c.style_id 
    ,g.id as depot_id
    ,a.vipuser_id
    ,a.code 
    ,a.bill 
    ,a.selltype 
    ,g.depotid 
    ,g.s_name AS depot_name 
    ,g.st_area as depotst_area
    ,g.st_level as depotst_level
    ,g.st_depotclassify
    ,g.st_depotarea
    ,g.st_commissioner
    ,g.st_sup_area
    ,CONVERT(VARCHAR(10), a.set_date, 126) AS set_date
    ,b.j_cost 
    ,b.j_price 
    ,b.x_price 
    ,b.fcalcprice
    ,b.discount 
    ,CAST(b.discount AS decimal(18,2)) two_discount
    ,b.s_price 
    ,b.nums 
    ,b.nums * b.j_cost AS jcsums 
    ,b.nums * b.j_price AS jpsums 
    ,b.nums * b.x_price AS xpsums 
    ,b.nums * b.s_price AS spsums
    ,b.nums*b.fcalcprice as fpsums
    ,b.t_dis
    ,b.t_price
    ,b.t_sums as tpsums
    ,b.fcalcsums
    ,c.clothingid 
    ,d.styleid 
    ,d.s_name AS style_name 
    ,d.helpid AS style_help 
    ,b.nums * d.h_cost AS st_hcsums 
    ,b.nums * d.j_cost AS st_jcsums 
    ,b.nums * d.j_price AS st_jpsums 
    ,b.nums * d.x_price AS st_xpsums 
    ,CONVERT(VARCHAR(10), a.crdate, 126) AS crdate
    ,a.comment AS bill_commment
    ,e.colorid
    ,e.colorname
    ,f.sizeid
    ,f.sizename AS size_name
    ,f.showorder 
    ,a.cr_name 
    ,CONVERT(VARCHAR(10), a.cr_date, 126) AS cr_date 
    ,a.chk_name 
    ,CONVERT(VARCHAR(10), a.chk_date, 126) AS chk_date 
    ,a.sure_name 
    ,CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date 
    ,a.sure_date AS sure_date_hmx
    ,DATEPART(hh,a.sure_date) AS sure_date_hh
    ,DATEPART(mi,a.sure_date) AS sure_date_mi
    ,DATEPART(ss,a.sure_date) AS sure_date_ss
    ,g.st_floor	 AS dep_st_floor 					    --楼层
    ,g.st_proportion AS dep_st_proportion				--面积
    ,g.st_floor_manager	AS dep_st_floor_manager			--楼层经理
    ,g.st_container_type AS dep_st_container_type		--货柜类别
    ,g.st_buss_circle AS dep_st_buss_circle		        --所属商圈
    ,g.st_shop_scale AS dep_st_shop_scale			    --商场基本扣点
    ,g.st_shop_bdsums AS dep_st_shop_bdsums			    --商场保底金额
    ,g.st_entry_date AS dep_st_entry_date			    --进柜日期
    ,g.st_take_date AS dep_st_take_date			        --撤柜日期
    ,g.st_bank_name AS dep_st_bank_name			    	--开户行
    ,g.st_bank_account AS dep_st_bank_account			--账号
    ,g.st_buss_empcount	AS dep_st_buss_empcount			--营业员人数
    ,g.st_contract_bgdate AS dep_st_contract_bgdate	    --合同开始日期
    ,g.st_contract_eddate AS dep_st_contract_eddate	    --合同结束日期
    ,g.st_store_code AS dep_st_store_code			    --商场专柜代码
    ,g.st_finan_code AS dep_st_finan_code			    --财务系统代码
    ,g.st_longitude AS dep_st_longitude				    --经度
    ,g.st_latitude AS dep_st_latitude				    --维度
    ,g.st_sale_begdate AS dep_st_sale_begdate			--开业时间
    ,g.st_sale_enddate AS dep_st_sale_enddate			--停业时间
    ,g.st_sale_name AS dep_st_sale_name				    --商场名称
-------------2019-12-30 new----------------
    ,g.st_lx_name AS dep_st_lx_name                     --门店联系人
	,g.st_mail AS dep_st_mail							--门店邮箱
	,g.st_phone AS dep_st_phone							--联系电话
	,emp.st_dut AS emp_st_dut							--职务
	,g.st_add AS dep_st_add								--门店地址
----------------2019-12-30 new end---------------
    ,f.showorder AS size_showorder
    ,h.vipcode
    ,h.name AS vipname
    ,viptype.name AS viptype_name
    ,h.mobtel AS vipmobtel
    ,h.st_birthday AS vipst_birthday
    ,h.st_address AS vipst_address
    ,la.last_date       --最后消费时间
    ,la.last_code       --最后消费单号
    ,acc.centum         --有效积分
    ,b.vipcentum        --本单积分
    ,c.rptsize_id
    ,b.nums * b.s_price -b.nums*d.h_cost AS hmlsums
    ,b.nums * b.s_price -b.nums*d.j_cost AS jmlsums
    ,b.nums * b.fcalcprice -b.nums*d.h_cost AS fcal_hmlsums
    ,b.nums * b.fcalcprice -b.nums*d.j_cost AS fcal_jmlsums
    ,b.sc_discount      --商场开票折扣
    ,b.sc_price         --商场开票单价
    ,b.sc_price*nums AS sc_sums         --商场开票金额
    ,ordersc.sales_code AS cx_sales_code
    ,ordersc.sales_name AS cx_sales_name
    ,ordersc.comment AS cx_comment
    ,orderscsub.act_name AS cx_act_name
    ,emp.code empcode
    ,emp.name empname
    ,orderemp.name AS orderempname
    ,datepart(YEAR,sure_date) AS sale_year
    ,datepart(MONTH,sure_date) AS sale_month
    ,datepart(WEEK,sure_date) AS sale_week
    ,datepart(DAY,sure_date) AS sale_day
    ,(CASE WHEN b.comment = '退货' THEN '退货' WHEN b.comment = '赠品' THEN '赠送' ELSE '销售' END) AS sale_status
    ,a.scyh_sums
    ,a.xssums
    ,g.st_level
    ,d.comment AS stylecomment
    ,b.comment AS subcomment
    , CAST(CASE WHEN ISNULL(a.xpsums, 0) = 0 THEN 1 ELSE a.ssums / a.xpsums END AS NUMERIC(18, 2)) AS billdisc
    ,cast(case when isnull(b.nums * b.j_price, 0) = 0 then 1 else b.fcalcsums / (b.nums * b.j_price) end AS numeric(18, 2)) AS fcalcdisc
    ,a.single_code
    ,b.acc_price 
    ,b.acc_sums 
    ,balance
    ,b.pay_scale
    ,(ISNULL(b.s_price,0) - CAST(ROUND(ISNULL(b.s_price,0) * ISNULL(b.pay_scale,1),2) AS NUMERIC(18,2))) * b.nums  AS pay_sums
    ,CASE WHEN ISNULL(a.states,0) = 1 AND ISNULL(a.chk_sure,0) = 1 AND ISNULL(a.sure,0) = 0 THEN '未取货'
          WHEN ISNULL(a.states,0) = 2 AND ISNULL(a.chk_sure,0) = 1 AND ISNULL(a.sure,0) = 1 THEN '已取货' END AS form_type
INTO #tmporderhz
FROM dbo.u_order ( NOLOCK ) a
     LEFT JOIN dbo.u_ordersub ( NOLOCK ) b ON b.code = a.id
     INNER JOIN #dpt ( NOLOCK ) T1 ON A.DEPOT_ID = T1.ID
     LEFT JOIN dbo.b_clothing ( NOLOCK ) c ON c.id = b.clothing_id
     LEFT JOIN dbo.b_style ( NOLOCK ) d ON d.id = c.style_id
     INNER JOIN #sty ( NOLOCK ) t2 on d.id = t2.id
     LEFT JOIN dbo.b_color ( NOLOCK ) e ON e.id = c.color_id
     LEFT JOIN dbo.b_size ( NOLOCK ) f ON f.id = c.size_id
     LEFT JOIN dbo.b_depot ( NOLOCK ) g ON g.id = a.depot_id
     LEFT JOIN dbo.vip_user ( NOLOCK ) h ON h.id = a.vipuser_id
     LEFT JOIN dbo.b_employe ( NOLOCK ) emp ON emp.id = b.emp_id
     LEFT JOIN dbo.vip_account ( NOLOCK ) acc ON h.id = acc.vipuser_id
     LEFT JOIN #tmporderemp orderemp  on a.id = orderemp.order_id
     LEFT JOIN #tmpschz ordersc on a.id = ordersc.order_id
     LEFT JOIN #tmpactsubhz orderscsub on a.id = orderscsub.order_id
     LEFT JOIN dbo.vip_type (NOLOCK) viptype ON viptype.id = h.viptype_id
     LEFT JOIN (
	    SELECT a.vipuser_id,a.last_code,a.last_date FROM (
	    	SELECT ROW_NUMBER() OVER(PARTITION BY t1.vipuser_id ORDER BY t1.sure_date DESC) AS inx,
	    		   t1.vipuser_id,t1.sure_date AS last_date,t1.code AS last_code
	    	FROM dbo.u_order t1 
	    	WHERE t1.vipuser_id IS NOT NULL AND t1.sure > 0 
	    ) AS a
	    WHERE inx = 1
	 ) AS la ON la.vipuser_id = h.id
WHERE 1=1 {0}

SELECT * 
INTO ", temp_findx) + data_table + @"  
FROM #tmporderhz a
WHERE 1=1");
            //是否过滤为零
            if (p.Get("filter_zero_nums").Value == "True")
            {
                // The final SELECT INTO ends with WHERE 1=1 so that conditions can follow. With
                // filter_zero_nums set to "True", lines with zero or null quantity stay in
                // #tmporderhz but are left out of data_table.
                t.Sql.AppendLine("AND isnull(a.nums,0)!=0");
            }
            // All temp tables and the final copy run as one batch. Because the date conditions
            // inside temp_findx name @filter_begdate and @filter_enddate, each substituted copy
            // uses these two parameters. The method returns nothing, and its output is the table
            // named by data_table.
            t.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
            });
        }

    }
}
