/*
 * Builds and runs SQL Server batches for retail sales reports. QueryReportData sums confirmed
 * retail lines per depot and clothing item into a temp table named by the builder, can merge stock
 * and in-transit quantities into it, and returns that table's name. Insertdata_table builds one
 * filter string from form-status, date and depot-parameter settings and reuses it in several
 * staging temp tables. It then copies retail lines, enriched with promotion, activity, employee,
 * VIP and payment data, into a table named by the caller. Both methods join #dpt and #sty to limit
 * rows and bind only filter_begdate and filter_enddate when the batch runs.
 */
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;


namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// Has no fields, so each call is independent: every method takes the DbFactory to use and
    /// creates its own SqlBuilderEntity.
    /// </summary>
    public class DARetailReport
    {

        /// <summary>
        /// Appends all statements to one builder and runs them as a single batch, so the temp table
        /// created first is still there for the MERGE statements. fieldlist only decides whether
        /// the stock columns are filled. Without FieldId 30231 or 30232, k_nums and kt_nums stay
        /// NULL.
        /// </summary>
        public string QueryReportData(DbFactory db, CloudParamEntity p, DbArray fieldlist)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);

            // These calls come before any report SQL is added. The statements below join #dpt and
            // #sty, and this method does not create either table itself.
            s.AddPowerDepot(p);
            s.AddPowerStyle(p);

            #region 收银毛利统计

            // @@temptable is a placeholder inside the builder, and the same name comes back from
            // s.TableName. Columns k_nums and kt_nums are not filled by the insert that follows;
            // only the optional merges write them.
            s.AppendLine(@"create table @@temptable(id bigint,clothing_id bigint,style_id bigint,nums int,x_price numeric(18,6),
j_cost numeric(18,6),j_price numeric(18,6),fcalcprice numeric(18,6),jcsums numeric(18,6),jpsums numeric(18,6),
xpsums numeric(18,6),spsums numeric(18,6),fpsums numeric(18,6),t_dis numeric(18,6),t_price numeric(18,6),
tpsums numeric(18,6),fcalcsums numeric(18,6),st_hcsums numeric(18,6),st_jcsums numeric(18,6),st_jpsums numeric(18,6),
st_xpsums numeric(18,6),k_nums int,kt_nums int
)");

            // Only confirmed bills (sure>0) with a nonzero quantity count. Prices are averaged,
            // while amounts are summed as quantity times price, so an item sold as 2 at 100 and 1
            // at 70 gets x_price 85 but xpsums 270. max(t2.id) only carries the style id, which is
            // the same for every line of one clothing_id.
            s.AppendLine(@"insert into @@temptable(id,clothing_id,style_id,nums,x_price,j_cost,j_price,fcalcprice,jcsums,jpsums,
xpsums,spsums,fpsums,t_dis,t_price,tpsums,fcalcsums)
SELECT a.depot_id,b.clothing_id,max(t2.id),sum(b.nums),avg(b.x_price),avg(b.j_cost),avg(b.j_price),avg(b.fcalcprice),
    sum(b.j_cost*b.nums),sum(b.nums*b.j_price),sum(b.nums*b.x_price),sum(b.nums*b.s_price),sum(b.nums*b.fcalcprice),
    avg(b.t_dis),avg(b.t_price),sum(b.t_sums),sum(b.fcalcsums)
FROM dbo.view_u_retail a,dbo.view_u_retailsub b,dbo.b_clothing c1,#dpt t1,#sty t2
WHERE a.id = b.code AND a.sure>0 
    AND b.clothing_id = c1.id 
    AND c1.style_id = t2.id
    and a.depot_id = t1.id
    AND isnull(b.nums,0)!=0");

            // The three checks are independent. Any value other than 0, 1 or 2 adds no date
            // condition, so every confirmed bill in the permitted depots and styles is summed.
            if (p.Get("filter_datetype").Value == "0")
                s.AppendLine(@"AND a.sure_date between @filter_begdate and @filter_enddate");
            if (p.Get("filter_datetype").Value == "1")
                s.AppendLine(@"AND a.chk_date between @filter_begdate and @filter_enddate");
            if (p.Get("filter_datetype").Value == "2")
                s.AppendLine(@"AND a.cr_date between @filter_begdate and @filter_enddate");

            // The trailing semicolon ends the INSERT, so a MERGE that follows starts as its own
            // statement, as SQL Server requires.
            s.AppendLine(@"group by a.depot_id,b.clothing_id;");


            // Stock on hand as of filter_enddate is loaded only when field 30231 is requested.
            // Pairs that have stock but no sales are inserted as new rows with NULL sales columns.
            if (fieldlist.Exists(j => j.GetInt32("FieldId") == 30231))
            {
                s.AppendLine(@"MERGE INTO @@temptable AS aa
using
(
    SELECT a.depot_id,a.clothing_id,b.style_id,sum(a.jxc_nums) k_nums
    FROM dbo.view_stock_records_nums a,b_clothing b,#dpt t1,#sty t2
    WHERE a.clothing_id = b.id and a.depot_id = t1.id and b.style_id = t2.id 
        and a.sure_date <= @filter_enddate and isnull(a.jxc_nums,0)<>0
    group by a.depot_id,a.clothing_id,b.style_id
) as bb on aa.id = bb.depot_id and aa.clothing_id = bb.clothing_id
WHEN MATCHED THEN UPDATE SET aa.k_nums = bb.k_nums
WHEN NOT MATCHED THEN INSERT(id,clothing_id,style_id,k_nums)
values(bb.depot_id,bb.clothing_id,bb.style_id,bb.k_nums);");
            }

            // This merge must stay after the 30231 merge because kt_nums is built from the k_nums
            // that merge wrote. If only 30232 is requested, ISNULL treats k_nums as 0 and kt_nums
            // holds just the transport quantity.
            if (fieldlist.Exists(j => j.GetInt32("FieldId") == 30232))
            {
                // A transport row counts when it was confirmed by filter_enddate and either was
                // not yet received or was received after filter_enddate. io_type signs the
                // quantity, so shipping 5 with io_type -1 and receiving 3 with io_type 1 nets to
                // -2.
                s.AppendLine(@"MERGE INTO @@temptable AS aa
using
(
    SELECT a.depot_id,a.clothing_id,b.style_id,sum(a.io_type * a.nums) k_nums
    FROM dbo.view_stock_transport a,b_clothing b,#dpt t1,#sty t2
    WHERE a.clothing_id = b.id and a.depot_id = t1.id and b.style_id = t2.id 
        and isnull(a.nums,0)<>0
        and 
		(
			(a.sure_date<=@filter_enddate AND ISNULL(a.get_sure,0)=0)
			OR
            (a.sure_date<=@filter_enddate AND a.getsure_date>@filter_enddate AND a.get_sure>0)
			)
    group by a.depot_id,a.clothing_id,b.style_id
) as bb on aa.id = bb.depot_id and aa.clothing_id = bb.clothing_id
WHEN MATCHED THEN UPDATE SET aa.kt_nums = ISNULL(aa.k_nums,0)+ISNULL(bb.k_nums,0)
WHEN NOT MATCHED THEN INSERT(id,clothing_id,style_id,kt_nums)
values(bb.depot_id,bb.clothing_id,bb.style_id,bb.k_nums);");
            }

            // Only the two dates are bound. The date type and field choices were already decided
            // in C# while the SQL text was built.
            s.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });

            // Returns the name substituted for @@temptable, which callers need in order to read
            // the results.
            return s.TableName;

            #endregion
        }


        /// <summary>
        /// Returns the paramjson column of the depot whose id matches, as a single DbObject;
        /// Insertdata_table parses that JSON text into settings.
        /// </summary>
        public DbObject Getparms(DbFactory db, string id)
        {
            string sql = "SELECT paramjson FROM dbo.b_depot where id=@id";
            return db.QueryItem(sql, new
            {
                id = id
            });
        }

        public void Insertdata_table(DbFactory db, string data_table,CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            s.AddPowerStyle(p);
            // strwhere is inserted after "WHERE 1=1" in four statements (#tmpsc, #tmpact,
            // #temp_emp and #tmpretailhz), so bill-level filtering is the same in every one. Its
            // clauses refer to alias a, and each of those statements aliases u_retail as a.
            string strwhere = "";
            // The settings come from p.Depot_Id's own depot record, not from each depot in #dpt.
            // Only P1021 is read from them below.
            DbObject dbparms=JsonHelper.JsonToDbObject(Getparms(db,p.Depot_Id).GetString("paramjson"));
            // Unless all forms are requested, at most one status clause is added. Value 3, for
            // example, keeps bills with chk_sure > 0 whose sure is still 0. Any other value adds
            // nothing.
            if (p.Get("filter_all_form").Value != "True")
            {
                if (p.Get("filter_formtype").Value == "1")
                    strwhere += "AND a.chk_sure > 0";


                else if (p.Get("filter_formtype").Value == "2")
                    strwhere += "AND a.sure > 0";


                else if (p.Get("filter_formtype").Value == "3")
                    strwhere += "AND a.chk_sure > 0 AND a.sure = 0";

                else if (p.Get("filter_formtype").Value == "4")
                    strwhere += "AND a.sure = 0";

                else if (p.Get("filter_formtype").Value == "5")
                    strwhere += "AND a.chk_sure = 0 AND a.sure = 0";
            }

            // For a store user whose depot has P1021 > 0, the window ends at filter_enddate and
            // goes back P1021+1 days, ignoring filter_begdate. With P1021 = 6 the clause becomes
            // DATEADD(DAY,-7,@filter_enddate) through @filter_enddate. Every other case uses the
            // requested begin and end dates.
            if (dbparms.GetInt32("P1021")>0 && p.UserType==EnumUserType.门店用户) {
                if (p.Get("filter_datetype").Value == "0")
                    strwhere += " AND a.sure_date between  DATEADD(DAY,-"+(dbparms.GetInt32("P1021")+1)+",@filter_enddate) and @filter_enddate";
                if (p.Get("filter_datetype").Value == "1")
                    strwhere += " AND a.chk_date between DATEADD(DAY,-"+(dbparms.GetInt32("P1021")+1)+",@filter_enddate) and @filter_enddate";
                if (p.Get("filter_datetype").Value == "2")
                    strwhere += " AND a.cr_date between DATEADD(DAY,-" + (dbparms.GetInt32("P1021")+1) + ",@filter_enddate) and @filter_enddate";
            }
            else
            {
                if (p.Get("filter_datetype").Value == "0")
                    strwhere += " AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate";
                if (p.Get("filter_datetype").Value == "1")
                    strwhere += " AND a.chk_date BETWEEN @filter_begdate AND @filter_enddate";
                if (p.Get("filter_datetype").Value == "2")
                    strwhere += " AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate";
            }

            // DATEFIRST 1 makes Monday the first day, which is what sale_week's DATEPART(WEEK)
            // uses. Each staging table is dropped if it exists, so a repeat run in one session
            // does not fail. The FOR XML PATH lists start with a comma that stuff removes, turning
            // ",A,B" into "A,B". The employee list instead ends with a comma, which LEFT(name,
            // LEN(name)-1) cuts off. #tmpe_last has no strwhere: it takes each VIP's latest
            // confirmed bill in any depot by ROW_NUMBER ordered by sure_date descending. VIP,
            // balance and payment columns start as NULL or '' placeholders that the later UPDATEs
            // fill, one u_retailskfs code per payment column. billdisc and fcalcdisc fall back to
            // 1 when the divisor is zero or NULL, so ssums 80 over xpsums 100 gives 0.80.
            s.AppendLine($@"
SET DATEFIRST 1 --设置周期几位第一天

--促销管理
IF OBJECT_ID('tempdb.dbo.#tmpsc') <> 0 DROP TABLE #tmpsc;
SELECT a.id as retail_id,c.code as sales_code,c.sales_name,c.comment
INTO #tmpsc
FROM u_retail ( NOLOCK ) a 
INNER JOIN #dpt ( NOLOCK ) T1 ON A.DEPOT_ID = T1.ID
LEFT JOIN u_ordersalespro b on a.order_id=b.code 
LEFT JOIN u_salespro c on b.salespro_id=c.id
WHERE 1=1 {strwhere}

IF OBJECT_ID('tempdb.dbo.#tmpschz') <> 0 DROP TABLE #tmpschz;
SELECT a.retail_id,sales_code =stuff((select ','+sales_code FROM #tmpsc WHERE retail_id = a.retail_id for xml path('')),1,1,''),
    sales_name =stuff((select ','+sales_name FROM #tmpsc WHERE retail_id = a.retail_id for xml path('')),1,1,''),
    comment =stuff((select ','+comment FROM #tmpsc WHERE retail_id = a.retail_id for xml path('')),1,1,'')
INTO #tmpschz
FROM #tmpsc a 
GROUP BY a.retail_id;

--活动名称
IF OBJECT_ID('tempdb.dbo.#tmpact') <> 0 DROP TABLE #tmpact;
SELECT a.id as retail_id,e.act_id,e.act_name
INTO #tmpact
FROM u_retail a  (NOLOCK)
INNER JOIN #dpt ( NOLOCK ) T1 ON A.DEPOT_ID = T1.ID
LEFT JOIN u_ordersalespro  b ON a.order_id=b.code 
LEFT JOIN u_ordersalesact d ON a.order_id=d.code
LEFT JOIN u_salespro_act e ON d.salesact_id=e.id
WHERE  1=1 {strwhere}

IF OBJECT_ID('tempdb.dbo.#tmpactsub') <> 0 DROP TABLE #tmpactsub;
SELECT DISTINCT ltrim(rtrim(convert(varchar(200),act_id)))+'-'+ ltrim(rtrim(act_name)) as act_name,retail_id 
INTO #tmpactsub 
FROM #tmpact 
WHERE isnull(act_name,'')!=''
ORDER BY retail_id

IF OBJECT_ID('tempdb.dbo.#tmpactsubhz') <> 0 DROP TABLE #tmpactsubhz;
SELECT a.retail_id,act_name =stuff((select ','+act_name FROM #tmpactsub WHERE retail_id = a.retail_id for xml path('')),1,1,'')
INTO #tmpactsubhz
FROM #tmpactsub a 
GROUP BY a.retail_id;

IF OBJECT_ID('tempdb.dbo.#temp_emp') <> 0 DROP TABLE #temp_emp;
SELECT a.id,c.name
INTO #temp_emp
FROM u_retail (NOLOCK) a
INNER JOIN #dpt (NOLOCK) t1 ON a.depot_id = t1.id
INNER JOIN dbo.u_retailemp (NOLOCK) b ON a.id = b.code
INNER JOIN dbo.b_employe (NOLOCK) c ON b.emp_id = c.id
WHERE  1 = 1 {strwhere}

IF OBJECT_ID('tempdb.dbo.#tmpretailemp') <> 0 DROP TABLE #tmpretailemp;
SELECT B.id as retail_id,LEFT(name, LEN(name) - 1) AS name
INTO #tmpretailemp
FROM
(
    SELECT id,(SELECT name + ',' FROM #temp_emp AS C WHERE C.id = A.id
              FOR XML PATH('')) AS name
    FROM #temp_emp A
    GROUP BY id
) B
WHERE 1 = 1

IF OBJECT_ID('tempdb.dbo.#tmpe_last') <> 0 DROP TABLE #tmpe_last;
SELECT a.vipuser_id,b.depotid AS last_depotid,b.s_name AS last_depotname,a.last_code,a.last_date
INTO #tmpe_last
FROM (
	SELECT ROW_NUMBER() OVER(PARTITION BY t1.vipuser_id ORDER BY t1.sure_date DESC) AS inx,
		    t1.depot_id,t1.vipuser_id,t1.sure_date AS last_date,t1.code AS last_code
	FROM dbo.u_retail t1 (NOLOCK)
	WHERE ISNULL(t1.vipuser_id,0)!=0 AND t1.sure > 0 
) AS a
INNER JOIN b_depot AS b (NOLOCK) ON a.depot_id = b.id
WHERE inx = 1

SELECT  c.style_id, g.id AS depot_id, a.id AS main_id, a.vipuser_id, a.code, a.bill, 
        CASE WHEN ISNULL(a.selltype, '') = '' THEN 'Z其他' ELSE a.selltype END AS selltype, 
        CASE WHEN ISNULL(a.salestype, '') = '' THEN 'Z其他' ELSE a.salestype END AS salestype, 
        g.depotid, g.s_name AS depot_name,
        g.st_area AS depotst_area, g.st_level AS depotst_level, g.st_depotclassify, g.st_depotarea, g.st_commissioner, g.st_sup_area,
        CONVERT(VARCHAR(10), a.set_date, 126) AS set_date, b.j_cost, b.j_price, b.x_price, b.fcalcprice, b.discount,
        CAST(b.discount AS DECIMAL(18, 2)) two_discount, b.s_price, 
        CASE WHEN b.nums > 0 THEN '销售' ELSE '退货' END saletype, 
        b.nums, b.nums * b.j_cost AS jcsums, b.nums * b.j_price AS jpsums,
        b.nums * b.x_price AS xpsums, b.nums * b.s_price AS spsums, b.nums * b.fcalcprice AS fpsums, b.t_dis, b.t_price, b.t_sums AS tpsums, b.fcalcsums,
        c.oldclothing, c.clothingid, d.styleid, d.s_name AS style_name, d.helpid AS style_help, b.nums * d.h_cost AS st_hcsums, b.nums * d.j_cost AS st_jcsums,
        b.nums * d.j_price AS st_jpsums, b.nums * d.x_price AS st_xpsums,d.unit, CONVERT(VARCHAR(10), a.crdate, 126) AS crdate, a.comment AS bill_commment, e.colorid,
        e.colorname, f.sizeid, f.sizename AS size_name, f.showorder, a.cr_name, CONVERT(VARCHAR(10), a.cr_date, 126) AS cr_date, a.chk_name,
        CONVERT(VARCHAR(10), a.chk_date, 126) AS chk_date, a.sure_name, CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date, a.sure_date AS sure_date_hmx,
        DATEPART(hh, a.sure_date) AS sure_date_hh, DATEPART(mi, a.sure_date) AS sure_date_mi, DATEPART(ss, a.sure_date) AS sure_date_ss,
        b.g_price,  --核算单价
        b.nums * b.g_price AS gpsums,--核算金额
        b.g_cost,  --减值成本
        b.nums * b.g_cost AS gcsums,--减值成本金额
        g.st_floor AS dep_st_floor, 					    --楼层
        g.st_proportion AS dep_st_proportion,				--面积
        g.st_floor_manager AS dep_st_floor_manager,			--楼层经理
        g.st_container_type AS dep_st_container_type,		--货柜类别
        g.st_buss_circle AS dep_st_buss_circle,		        --所属商圈
        g.st_shop_scale AS dep_st_shop_scale,			    --商场基本扣点
        g.st_shop_bdsums AS dep_st_shop_bdsums,		    --商场保底金额
        g.st_entry_date AS dep_st_entry_date,			    --进柜日期
        g.st_take_date AS dep_st_take_date,		        --撤柜日期
        g.st_bank_name AS dep_st_bank_name,		    	--开户行
        g.st_bank_account AS dep_st_bank_account,			--账号
        g.st_buss_empcount AS dep_st_buss_empcount,			--营业员人数
        g.st_contract_bgdate AS dep_st_contract_bgdate,	    --合同开始日期
        g.st_contract_eddate AS dep_st_contract_eddate,    --合同结束日期
        g.st_store_code AS dep_st_store_code,		    --商场专柜代码
        g.st_finan_code AS dep_st_finan_code,			    --财务系统代码
        g.st_longitude AS dep_st_longitude,			    --经度
        g.st_latitude AS dep_st_latitude,			    --维度
        g.st_sale_begdate AS dep_st_sale_begdate,			--开业时间
        g.st_sale_enddate AS dep_st_sale_enddate,		--停业时间
        g.st_sale_name AS dep_st_sale_name,			    --商场名称
        ------------2019-12-30 new----------------
        g.st_lx_name AS dep_st_lx_name,                    --门店联系人
        g.st_mail AS dep_st_mail,						--门店邮箱
        g.st_phone AS dep_st_phone,						--联系电话
        emp.st_dut AS emp_st_dut,							--职务
        g.st_add AS dep_st_add,						--门店地址
        ---------------2019-12-30 new end---------------
        f.showorder AS size_showorder, b.vipcentum,       --本单积分
        c.rptsize_id, b.nums * b.s_price - b.nums * d.h_cost AS hmlsums, b.nums * b.s_price - b.nums * d.j_cost AS jmlsums,
        b.nums * b.fcalcprice - b.nums * d.h_cost AS fcal_hmlsums, b.nums * b.fcalcprice - b.nums * d.j_cost AS fcal_jmlsums, b.sc_discount,     --商场开票折扣
        b.sc_price,         --商场开票单价
        b.sc_price * nums AS sc_sums,        --商场开票金额
        retailsc.sales_code AS cx_sales_code, retailsc.sales_name AS cx_sales_name, retailsc.comment AS cx_comment, retailscsub.act_name AS cx_act_name,
        emp.code empcode, emp.name empname, retailemp.name AS retailempname, CONVERT(VARCHAR(4),sure_date, 126) AS sale_year, RIGHT(CONVERT(VARCHAR(7),sure_date, 126),2) as sale_month,
        DATEPART(WEEK, sure_date) AS sale_week, RIGHT(CONVERT(VARCHAR(10),sure_date, 126),2) AS sale_day, 
        (CASE WHEN b.comment = '退货' THEN '退货' WHEN b.comment = '赠品' THEN '赠送' ELSE '销售' END) AS sale_status, 
        a.scyh_sums, a.xssums, g.st_shop_scale,
        g.st_container_type, g.st_level, d.comment AS stylecomment, b.comment AS subcomment, 
        CAST(CASE WHEN ISNULL(a.xpsums, 0) = 0 THEN 1 ELSE a.ssums / a.xpsums END AS NUMERIC(18, 2)) AS billdisc,
        CAST(CASE WHEN ISNULL(b.nums * b.x_price, 0) = 0 THEN 1 ELSE b.fcalcsums / ( b.nums * b.x_price) END AS NUMERIC(18, 2)) AS fcalcdisc, 
        a.single_code, b.acc_price, b.acc_sums, CAST(NULL AS DECIMAL(18, 6)) AS use_balance,  --充值使用余额
        CAST('' AS VARCHAR(50)) AS viptype_id, CAST('' AS VARCHAR(500)) AS viptype_name, CAST(0 AS DECIMAL(18, 6)) AS balance,     --有效储值
        CAST(0 AS DECIMAL(18, 6)) AS centum,      --有效积分
        CAST('' AS VARCHAR(500)) AS vipcode,   --会员卡号
        CAST('' AS VARCHAR(500)) AS vipname,   --会员姓名
        CAST('' AS VARCHAR(500)) AS vipmobtel,    --会员电话
        CAST('' AS VARCHAR(500)) AS vipst_birthday,  --会员生日
        CAST('' AS VARCHAR(500)) AS vipst_address,   --会员地址
        CAST('' AS VARCHAR(500)) AS vip_depotid,    --开卡店铺编号
        CAST('' AS VARCHAR(500)) AS vip_depotname,  --开卡店铺名称
        CAST('' AS DATETIME) AS vip_cr_date,     --开卡日期
        CAST('' AS DATETIME) AS last_date,         --最后消费时间
        CAST('' AS VARCHAR(500)) AS last_code,        --最后消费单号
        CAST('' AS VARCHAR(500)) AS last_depotid,     --最后消费店铺编号
        CAST('' AS VARCHAR(500)) AS last_depotname,   --最后消费店铺名称
        CAST('' AS VARCHAR(500)) AS vip_year,          --会员生日年
        CAST('' AS VARCHAR(500)) AS vip_month,        --会员生日月
        a.ec_order_code,                         --NEXT订单号 
        a.ec_sell_code,                            --NEXT全渠道发货单号
        a.dk_centum,                              --抵扣积分
        CAST('' AS VARCHAR(500)) AS vipemp_name, --专属导购
        CAST('' AS VARCHAR(500)) AS vip_tzname,  --拓展人 
        CAST('' AS VARCHAR(500)) AS st_recommend,  --推荐人2
        CAST(NULL AS DECIMAL(18, 6)) AS cxsums,    --促销优惠金额
        CAST(NULL AS DECIMAL(18, 6)) AS dk_sums,    --抵扣金额
        CAST(NULL AS DECIMAL(18, 6)) AS czzf_sums,    --储值支付
        CAST(NULL AS DECIMAL(18, 6)) AS czdk_sums    --储值抵扣
        , g.st_hydropower_sums   --水电费
        , g.st_rent_sums         --固定租金
        , g.st_rent_mode         --租金递减方式
        , g.st_bond_sums         --保证金
        , g.st_exp_comment       --拓展备注
INTO #tmpretailhz
FROM dbo.u_retail (NOLOCK) a
LEFT JOIN dbo.u_retailsub (NOLOCK) b ON b.code = a.id
INNER JOIN #dpt (NOLOCK) T1 ON a.depot_id = T1.id
LEFT JOIN dbo.b_clothing (NOLOCK) c ON c.id = b.clothing_id
LEFT JOIN dbo.b_style (NOLOCK) d ON d.id = c.style_id
INNER JOIN #sty (NOLOCK) t2 ON d.id = t2.id
LEFT JOIN dbo.b_color (NOLOCK) e ON e.id = c.color_id
LEFT JOIN dbo.b_size (NOLOCK) f ON f.id = c.size_id
LEFT JOIN dbo.b_depot (NOLOCK) g ON g.id = a.depot_id
LEFT JOIN dbo.b_employe (NOLOCK) emp ON emp.id = b.emp_id
LEFT JOIN #tmpretailemp retailemp ON a.id = retailemp.retail_id
LEFT JOIN #tmpschz retailsc ON a.id = retailsc.retail_id
LEFT JOIN #tmpactsubhz retailscsub ON a.id = retailscsub.retail_id
WHERE 1 = 1  {strwhere}

--更新会员资料
UPDATE a SET a.viptype_id = b.viptype_id,
             a.vipcode = b.vipcode,
             a.vipname = b.name,
             a.vipmobtel = b.mobtel,
             a.vipst_birthday = b.st_birthday,
             a.vipst_address = b.st_address,
             a.vip_depotid = c.depotid,
             a.vip_depotname = c.s_name,
             a.vip_cr_date = b.cr_date,
             a.vip_year = YEAR(b.st_birthday),
             a.vip_month = MONTH(b.st_birthday),
             a.vipemp_name = e.name,
             a.vip_tzname = b.st_tzname,
             a.st_recommend=b.st_recommend
FROM #tmpretailhz AS a
INNER JOIN dbo.vip_user AS b (NOLOCK) ON a.vipuser_id = b.id
INNER JOIN b_depot AS c (NOLOCK) ON b.depot_id = c.id
LEFT JOIN dbo.b_employe e (nolock) ON b.employe_id=e.id

--更新卡类型
UPDATE a SET a.viptype_name = b.name
FROM #tmpretailhz AS a
INNER JOIN dbo.vip_type AS b (NOLOCK) ON a.viptype_id = b.id

--更新会员积分
UPDATE a SET a.centum = b.centum, a.balance = b.balance
FROM #tmpretailhz AS a
INNER JOIN dbo.vip_account AS b (NOLOCK) ON a.vipuser_id = b.vipuser_id

--更新销售储值使用
UPDATE a SET a.use_balance = b.balance
FROM #tmpretailhz AS a
INNER JOIN dbo.vip_account_records AS b ON a.main_id = b.bill_id
WHERE ISNULL(b.balance,0)!=0

--更新-促销优惠
UPDATE a SET a.cxsums = b.sums
FROM #tmpretailhz AS a
INNER JOIN u_retailskfs AS b ON a.main_id = b.code AND b.skfs_id = '2008'

--更新-储值支付
UPDATE a SET a.czzf_sums = b.sums
FROM #tmpretailhz AS a
INNER JOIN u_retailskfs AS b ON a.main_id = b.code AND b.skfs_id = '2005'

--更新-储值抵扣
UPDATE a SET a.czdk_sums = b.sums
FROM #tmpretailhz AS a
INNER JOIN u_retailskfs AS b ON a.main_id = b.code AND b.skfs_id = '2006'

--更新-积分抵扣
UPDATE a SET a.dk_sums = b.sums
FROM #tmpretailhz AS a
INNER JOIN u_retailskfs AS b ON a.main_id = b.code AND b.skfs_id = '2010'

--更新会员最后消费信息
UPDATE a SET a.last_date = b.last_date,
             a.last_code = b.last_code,
             a.last_depotid = b.last_depotid,
             a.last_depotname = b.last_depotname
FROM #tmpretailhz AS a
INNER JOIN #tmpe_last AS b ON a.vipuser_id = b.vipuser_id

SELECT * 
INTO {data_table}  
FROM #tmpretailhz a
WHERE 1=1");

            // Bills are LEFT JOINed to their lines, so this filter also drops rows whose nums is
            // NULL, not only zero quantities.
            if (p.Get("filter_zero_nums").Value == "True")
            {
                // Writes to s.Sql directly and continues the final "WHERE 1=1" of the batch, so it
                // applies only to the copy into data_table, not to the staging tables.
                s.Sql.AppendLine(@"AND isnull(a.nums,0)!=0");
            }

            // filter_begdate is bound even when the P1021 window replaced it, because the other
            // strwhere branches and the builder's SQL may still refer to it.
            s.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }
    }
}
