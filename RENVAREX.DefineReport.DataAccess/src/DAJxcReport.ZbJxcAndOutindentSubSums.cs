/*
 * Builds SQL Server scripts for stock reports and runs them through SqlBuilderEntity; each method
 * writes rows into the builder's result table and returns either that table's name or a "FROM
 * <table> as tb" fragment for the caller to select from. QueryzbJxc produces one row per depot
 * with opening stock before the start date, closing stock, in-period totals per form type and
 * shipments split by merchant type, filling the table with one insert and then two updates. The
 * queryOutindentSub* methods list detail lines of form type 11 and differ only in how the depot
 * and the item are narrowed. Where a script joins #dpt or #sty, the matching AddPower call on the
 * same builder comes before the script text.
 */
using System;

using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess {
    public partial class DAJxcReport {
        /// <summary>
        /// 生成报表：进销存
        /// </summary>
        public String QueryzbJxc(DbBase db, CloudParamEntity p) {
            // The statements appended below depend on each other in order: #datatable feeds #bqdpt
            // and the first update, #qcnums and #bqdpt feed the insert, and the insert must come
            // before both updates because they only change rows it created.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // The script joins #dpt and #sty but never creates them, so these two calls come
            // before any script text; they take their limits from p.
            s.AddPowerDepot(p);
            s.AddPowerStyle(p);

            // The filter values arrive as parameters and are cast to DATE once here; every date
            // test below compares against these two variables.
            s.AppendLine("DECLARE @begdate DATE,@enddate DATE;");
            s.AppendLine("set @begdate = cast(@filter_begdate as date);");
            s.AppendLine("set @enddate = cast(@filter_enddate as date);");
            s.AppendLine("");
            // Dropping any existing #datatable lets SELECT INTO run again in the same session
            // without failing on an existing table; the same guard comes before #bqdpt and
            // #qcnums.
            s.AppendLine("IF OBJECT_ID('tempdb..#datatable')<>0 DROP TABLE #datatable;");
            s.AppendLine("--计算本期数据");
            // #datatable holds the in-period stock rows for permitted depots and styles, so the
            // closing-stock step and the form-type totals both read it instead of querying the
            // view again. Both bounds of BETWEEN are inclusive.
            s.AppendLine("SELECT a.* INTO #datatable ");
            s.AppendLine("FROM dbo.view_stock_records a,dbo.b_clothing b,#dpt t1 ,#sty t2");
            s.AppendLine("WHERE a.clothing_id = b.id");
            s.AppendLine("	AND a.depot_id = t1.id ");
            s.AppendLine("	AND b.style_id = t2.id");
            s.AppendLine("	AND a.sure_date2 BETWEEN @begdate AND @enddate;");
            s.AppendLine("");
            s.AppendLine("DECLARE @n INT,@s NUMERIC(18,2);");
            s.AppendLine("");
            s.AppendLine("--创建结果表");
            // @@temptable is not a usable T-SQL table name as written; it is a token for the
            // builder's result table, whose name s.TableName returns. xuhao is an identity column,
            // so rows are numbered 1, 2, 3 in insert order.
            s.AppendLine("CREATE TABLE @@temptable(xuhao INT IDENTITY(1,1),depotid VARCHAR(100),depot_name VARCHAR(300),depot_id BIGINT,");
            s.AppendLine("	qc_nums INT,qc_sums NUMERIC(18,2),qm_nums INT,qm_sums NUMERIC(18,2),rk_nums INT,rk_sums NUMERIC(18,2),");
		    s.AppendLine("	ms_nums INT,ms_sums NUMERIC(18,2),mf_nums INT,mf_sums NUMERIC(18,2),pc_nums INT,pc_sums NUMERIC(18,2),");
		    s.AppendLine("	zyfc_nums INT,zyfc_sums NUMERIC(18,2),jmfc_nums INT,jmfc_sums NUMERIC(18,2)");
		    s.AppendLine("	);");
            s.AppendLine("");
            s.AppendLine("IF OBJECT_ID('tempdb..#bqdpt')<>0 DROP TABLE #bqdpt;");
            // Net in-period movement per depot: each row adds nums times io_type, so the sign of
            // io_type decides whether a row raises or lowers the total. The value figure uses
            // j_price.
            s.AppendLine("SELECT b.depotid,b.s_name,b.id,SUM(a.nums*a.io_type) AS qm_nums,");
            s.AppendLine("	SUM(a.nums*a.io_type*a.j_price) AS qm_sums");
            s.AppendLine("INTO #bqdpt");
            s.AppendLine("FROM #datatable a,dbo.b_depot b");
            s.AppendLine("WHERE a.depot_id = b.id");
            s.AppendLine("GROUP BY b.id,b.depotid,b.s_name");
            s.AppendLine("ORDER BY b.depotid;");
            s.AppendLine("");
            s.AppendLine("--计算期初");
            // The opening balance sums the same signed quantities from b_stock_records_sums for
            // dates strictly before @begdate, so a row dated on the start day counts in the period
            // and not in the opening. The previous statement ends with a semicolon, which T-SQL
            // requires before WITH.
            s.AppendLine("IF OBJECT_ID('tempdb..#qcnums')<>0 DROP TABLE #qcnums;");
            s.AppendLine("WITH sub AS");
            s.AppendLine("(");
            s.AppendLine("	SELECT a.depot_id,SUM(a.io_type * a.nums) AS nums,SUM(a.io_type * a.nums*a.j_price) AS sums");
            s.AppendLine("	FROM dbo.b_stock_records_sums a,dbo.b_clothing b,#dpt t1,#sty t2");
            s.AppendLine("	WHERE a.clothing_id = b.id AND a.depot_id = t1.id AND b.style_id = t2.id");
            s.AppendLine("		AND a.sure_date < @begdate");
            s.AppendLine("	GROUP BY a.depot_id");
            s.AppendLine(")");
            s.AppendLine("SELECT a.depot_id,b.depotid,b.s_name AS depot_name,a.nums AS qcnums,a.sums");
            s.AppendLine("INTO #qcnums ");
            s.AppendLine("FROM sub a,dbo.b_depot b");
            s.AppendLine("WHERE a.depot_id = b.id;");
            s.AppendLine("");
            s.AppendLine("--关联店铺");
            s.AppendLine("WITH sub AS");
            s.AppendLine("(");
            // The union gives each depot up to two rows. One carries the opening balance, both as
            // opening stock and as the base of closing stock. The other carries the period
            // movement with a NULL opening. Grouping adds them: an opening of 10 and a net
            // movement of 5 give qc_nums 10 and qm_nums 15.
            s.AppendLine("	SELECT depot_id,depotid,depot_name,qcnums,sums,qcnums AS qm_nums,sums AS qm_sums ");
            s.AppendLine("	FROM #qcnums");
            s.AppendLine("	UNION ALL ");
            s.AppendLine("	SELECT id,depotid,s_name,NULL,NULL,qm_nums,qm_sums FROM #bqdpt");
            s.AppendLine("	)");
            // A depot present only in #bqdpt gets NULL qc_nums and qc_sums, because SUM over only
            // NULLs is NULL. A depot with an opening balance and no movement keeps qm equal to qc.
            // With INSERT ... SELECT ... ORDER BY, SQL Server assigns identity values in that
            // order, so xuhao follows depotid.
            s.AppendLine("INSERT INTO @@temptable(depotid,depot_name,depot_id,qc_nums,qc_sums,qm_nums,qm_sums)");
            s.AppendLine("SELECT sub.depotid,depot_name,sub.depot_id,SUM(sub.qcnums) AS qc_nums,SUM(sub.sums),");
            s.AppendLine("	SUM(sub.qm_nums),SUM(sub.qm_sums)");
            s.AppendLine("FROM sub");
            s.AppendLine("GROUP BY sub.depot_id,sub.depotid,depot_name");
            s.AppendLine("ORDER BY sub.depotid;");
            s.AppendLine("");
            s.AppendLine("WITH sub AS (");
            s.AppendLine("SELECT depot_id,");
            s.AppendLine("	--计算本期入库");
            // CASE without ELSE yields NULL for other form types and SUM skips those rows, so a
            // depot with no rows of a given type gets NULL, not 0, in that column. Quantities here
            // are raw nums and are not multiplied by io_type.
            s.AppendLine("	SUM(CASE formtype WHEN 1 THEN nums END) AS nums1,SUM(CASE formtype WHEN 1 THEN nums*j_price end) AS sums1,");
            s.AppendLine("	--计算本期调入");
            s.AppendLine("	SUM(CASE WHEN formtype IN(7,9) THEN nums END) AS nums2,SUM(CASE WHEN formtype IN(7,9) THEN nums*j_price END) AS sums2");
            s.AppendLine("	--计算本期调出");
            s.AppendLine("	,SUM(CASE WHEN formtype IN(6,8) THEN nums END) AS nums3,SUM(CASE WHEN formtype IN(6,8) THEN nums*j_price END) AS sums3,");
            s.AppendLine("	--计算盘点");
            s.AppendLine("	SUM(CASE WHEN formtype IN(13) THEN nums END) AS nums4,SUM(CASE WHEN formtype IN(13) THEN nums*j_price END) AS sums4");
            s.AppendLine("FROM #datatable ");
            s.AppendLine("GROUP BY depot_id");
            s.AppendLine(") ");
		    // The update joins on depot_id, so it only fills rows the insert created. Each depot
		    // has one sub row because sub groups by depot_id.
		    s.AppendLine("UPDATE a");
		    s.AppendLine("SET a.rk_nums = b.nums1,a.rk_sums = b.sums1,");
		    s.AppendLine("	a.ms_nums = b.nums2,a.ms_sums = b.sums2,");
		    s.AppendLine("	a.mf_nums = b.nums3,a.mf_sums = b.sums3,");
		    s.AppendLine("	a.pc_nums = b.nums4,a.pc_sums = b.sums4");
		    s.AppendLine("FROM @@temptable a,sub b ");
            s.AppendLine("WHERE a.depot_id = b.depot_id;");
            s.AppendLine("");
            s.AppendLine("--计算总仓发出到直营\\加盟");
            s.AppendLine("WITH sub AS ");
            s.AppendLine("(");
            // Shipments come from u_sell bills with sure above zero whose sending depot
            // (setdepot_id) is permitted, and they are split by the merchant's m_type into two
            // groups. Rows with any other m_type fall into neither sum.
            s.AppendLine("SELECT t1.id AS depot_id,");
            s.AppendLine("	SUM(CASE WHEN t3.m_type IN(10,20) THEN b.nums END) AS zy_nums,");
            s.AppendLine("	SUM(CASE WHEN t3.m_type IN(10,20) THEN b.nums*b.j_price END) AS zy_jpsums,");
            s.AppendLine("	SUM(CASE WHEN t3.m_type IN(30,50) THEN b.nums END) AS jm_nums,");
            s.AppendLine("	SUM(CASE WHEN t3.m_type IN(30,50) THEN b.nums*b.j_price END) AS jm_jpsums");
            s.AppendLine("FROM dbo.u_sell a,u_sellsub b,dbo.b_clothing c,#dpt t1,#sty t2,dbo.b_merchant t3");
            s.AppendLine("WHERE a.id = b.code AND a.sure > 0 ");
            s.AppendLine("	AND b.clothing_id = c.id AND a.setdepot_id = t1.id AND c.style_id = t2.id");
            s.AppendLine("	AND a.merchant_id = t3.id");
            // Casting sure_date to DATE makes every time of day on @enddate count.
            s.AppendLine("	AND cast(a.sure_date as date) BETWEEN @begdate AND @enddate");
            s.AppendLine("GROUP BY t1.id");
            s.AppendLine(")");
            // A sending depot that has shipments but no stock rows in the period or before it has
            // no row in the result table, so its shipment figures are not written anywhere.
            s.AppendLine("UPDATE aa");
            s.AppendLine("SET aa.zyfc_nums=bb.zy_nums,");
            s.AppendLine("	aa.zyfc_sums=bb.zy_jpsums,");
            s.AppendLine("	aa.jmfc_nums=bb.jm_nums,");
            s.AppendLine("	aa.jmfc_sums=bb.jm_jpsums");
            s.AppendLine("FROM @@temptable aa,sub bb");
            s.AppendLine("WHERE aa.depot_id=bb.depot_id");

            // The property names of this object must match the @filter_begdate and @filter_enddate
            // names used in the script text.
            s.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });

            // Callers receive the name of the filled table, not the rows.
            return s.TableName;
        }



        public string queryOutindentSubClothingSum(DbReport db, object where, CloudParamEntity p) {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            // sub selects the stock rows and precomputes line amounts; the outer query adds bill,
            // depot, style, size, colour and brand columns.
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 11 and a.clothing_id=b.id");
            // For users of type S only their own depot counts: Depot_Id is written into the SQL
            // text as a quoted literal, with each single quote doubled so the value stays one
            // string. Other users are limited to depots in #dpt.
            if (p.UserType == EnumUserType.S) {
                s.AppendLine(String.Format("and a.depot_id='{0}'", Convert.ToString((object)p.Depot_Id).Replace("'", "''")));
            } else {
                s.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }
            // The inner joins drop lines whose bill, style, either depot, size, colour or brand
            // row is missing. The left join to view_formtype keeps lines whose form type has no
            // name, leaving formname NULL. The final condition drops lines whose quantity is zero
            // or NULL.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_outindent b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // where is handed to Execute as the source of the @filter_ values; this script uses
            // filter_style, filter_color, filter_size, filter_begdate and filter_enddate.
            s.Execute(where);
            // The fragment lets the caller prepend its own column list, with the result table
            // aliased as tb.
            return "FROM " + s.TableName + " as tb";
        }


        public string queryOutindentSubDepotStyleSum(DbReport db, object where, CloudParamEntity p) {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 11 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style 
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_outindent b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // where must carry filter_depot, filter_style, filter_begdate and filter_enddate.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }


        /// <summary>
        /// Narrows the lines to one depot, one style and one colour. No access table is built, and
        /// the script reads none.
        /// </summary>
        public string queryOutindentSubDepotStyleColorSum(DbReport db, object where, CloudParamEntity p) {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 11 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_outindent b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // Here where also needs filter_color, in addition to depot, style and both dates.
            s.Execute(where);

            return "FROM " + s.TableName + " as tb";
        }



        /// <summary>
        /// Narrows the lines to one depot and one complete item: style, colour and size.
        /// </summary>
        public string queryOutindentSubDepotClothingSum(DbReport db, object where, CloudParamEntity p) {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 11 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_outindent b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // where supplies six values: depot, style, colour, size and both dates.
            s.Execute(where);

            return "FROM " + s.TableName + " as tb";
        }

        public string queryOutindentSubMerchantClothingSum(DbReport db, object where, CloudParamEntity p) {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            // Inside sub, alias c is b_depot. The outer query reuses c for b_style, and the two
            // scopes do not clash.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a
    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id
    LEFT JOIN b_depot c (NOLOCK) ON a.depot_id=c.id
    where a.formtype = 11 AND c.merchant_id=@filter_merchant AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_outindent b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // where must carry filter_merchant where the depot variants take filter_depot.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// Works like the merchant variant, but depots are matched on their st_province column.
        /// </summary>
        public string queryOutindentSubProvinceClothingSum(DbReport db, object where, CloudParamEntity p) {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);
            // Here too, c in sub is b_depot, so c.st_province is the depot's value and not the
            // style's.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
	FROM view_stock_records a
    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id
    LEFT JOIN b_depot c (NOLOCK) ON a.depot_id=c.id
    where a.formtype = 11 AND c.st_province=@filter_province  AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_outindent b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on b.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // where must carry filter_province along with the item and date filters.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }
    }
}
