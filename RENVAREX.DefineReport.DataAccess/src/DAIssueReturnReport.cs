/*
 * Produces shipment and return summary reports over a range of confirmation dates, limited to the
 * stores and styles the caller may see. Every method works in the same order. It loads the store
 * and style permission sets, appends the per-bill inserts, appends one of two reduction paths
 * chosen by filter_billtype, then runs the batch with the two date parameters and returns the
 * result table name. The inserts cover sales shipments, returns and both halves of cross-region
 * transfers, plus same-region transfers when filter_move is set. QueryInfo, QueryInfo_StyleAll and
 * QueryMoneyInfo carry quantity, the s_price amount, discount and x_price, and take their grouping
 * from filter_summary. QuerymoneyInfo and QuerymoneyInfo_StyleAll carry amounts at three prices
 * and group by settlement party, and the _StyleAll variants add brand and style detail to each
 * row.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Builds the shipment/return summary reports. Each method writes one T-SQL batch: it collects
    /// confirmed bills into #table_num, nets them into #table_allsums, then writes the grouped
    /// result into the table whose name it returns.
    /// </summary>
    public class DAIssueReturnReport
    {

        /// <summary>
        /// 发货/退货汇总（数量）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryInfo(DbReport db, CloudParamEntity param)
        {
            // The queries below join #dpt and #sty, so the permitted stores and styles must be
            // present before the batch runs. The two AddPower calls come before any SQL is
            // appended.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Stores outside the caller's permission never enter #table_num, because every insert
            // inner-joins #dpt on the store that the row is attributed to.
            sql.AddPowerDepot(param); // 过滤店铺权限
            // Loads the permitted styles into #sty. Each insert reaches #sty through
            // b_clothing.style_id. A line whose clothing belongs to a style outside the caller's
            // set therefore adds nothing to any shipped, returned or net column, even when its
            // store is permitted.
            sql.AddPowerStyle(param);

            // When true, the result keeps bill code and bill type as grouping columns. When false,
            // every bill is netted per clothing item and store, and only the chosen summary
            // columns remain.
            bool byBillType = param.Get("filter_billtype").ToBool(); //类型

            #region 过滤语句
            // The DROP statements let the batch run again in a session where an earlier run left
            // these temp tables behind. NUMERIC with no precision is NUMERIC(18,0), so quantities
            // are stored as whole numbers.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#table_num') <> 0 DROP TABLE #table_num; 
IF OBJECT_ID('tempdb..#table_allsums') <> 0 DROP TABLE #table_allsums; 

CREATE TABLE #table_num
(
    id VARCHAR(50),
    code VARCHAR(50),
    bill_type VARCHAR(50),
    clothing_id VARCHAR(50),
    setdepot_id VARCHAR(50),
    depot_id VARCHAR(50),
    fh_nums NUMERIC,
    fh_money NUMERIC(18, 6),
    th_nums NUMERIC,
    th_money NUMERIC(18, 6),
    jf_nums NUMERIC,
    jf_money NUMERIC(18, 6),
    d_type INT,
    fh_x_price NUMERIC(18, 6),
    th_x_price NUMERIC(18, 6),
    fh_discount NUMERIC(18, 6),
    th_discount NUMERIC(18, 6)
);");
            //发货单（按收货方  发 收）
            sql.AppendLine(@"
--发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,fh_nums,fh_money,jf_nums,jf_money,d_type,fh_discount,fh_x_price)
SELECT s.id ,
       s.code ,
       '发货单' bill_type ,
       ssub.clothing_id ,
       s.depot_id ,
       SUM(ssub.nums) fh_nums ,
       SUM(ssub.nums * ssub.s_price) fh_money ,
       SUM(ISNULL(ssub.nums, 0)) jf_nums ,
       SUM(ISNULL(ssub.nums, 0) * ISNULL(ssub.s_price, 0)) jf_money ,
       1 AS d_type,
       AVG(ssub.discount) fh_discount,
       AVG(ssub.x_price) AS fh_x_price
FROM dbo.u_sell AS s (NOLOCK),
     dbo.u_sellsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY s.id,s.code,ssub.clothing_id,s.depot_id;");

            // In a return, the store is ois.setdepot_id, and it is written to depot_id, not
            // setdepot_id. Each row fills only one of the two store columns, and later steps merge
            // them with ISNULL. jf_nums and jf_money are negated here, so the net columns subtract
            // returns. For example, ship 10 at 50 and return 3 at 50: jf_nums 10 - 3 = 7 and
            // jf_money 500 - 150 = 350.
            sql.AppendLine(@"
--退货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,th_nums,th_money,jf_nums,jf_money,d_type,th_discount,th_x_price)
SELECT  ois.id ,
        ois.code ,
        '退货单' bill_type ,
        oissub.clothing_id ,
        ois.setdepot_id ,
        SUM(ISNULL(oissub.nums, 0)) th_nums ,
        SUM(ISNULL(oissub.nums, 0) * oissub.s_price) th_money ,
        SUM(-1 * ISNULL(oissub.nums, 0)) jf_nums ,
        SUM(-1 * ISNULL(oissub.nums, 0) * ISNULL(oissub.s_price, 0)) jf_money ,
        2 AS d_type,
        AVG(oissub.discount) th_discount,
        AVG(oissub.x_price) AS fh_x_price
FROM    dbo.u_outindent AS ois (NOLOCK),
        dbo.u_outindentsub AS oissub (NOLOCK),
        dbo.b_clothing AS clt (NOLOCK),
        #dpt AS dpt ,
        #sty AS sty
WHERE   ois.id = oissub.code
        AND oissub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND ois.setdepot_id = dpt.id
        AND ois.sure > 0
        AND ois.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY ois.id,ois.code,oissub.clothing_id,ois.setdepot_id;");

            // The same u_msell bill is read twice: here as a shipment to ms.depot_id, and in the
            // next insert as a return from ms.setdepot_id. A cross-region transfer therefore adds
            // stock to one store and takes it from the other. This side prices the goods with the
            // get_ fields, while the return side uses s_price, discount and x_price.
            sql.AppendLine(@"
--跨区调拨发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,fh_nums,fh_money,jf_nums,jf_money,d_type,fh_discount,fh_x_price)
SELECT  ms.id ,
        ms.code ,
        '跨区调拨发货单(发)' bill_type ,
        mssub.clothing_id ,
        ms.depot_id ,
        SUM(mssub.nums) fh_nums ,
        SUM(mssub.nums * mssub.get_s_price) fh_money ,
        SUM(ISNULL(mssub.nums, 0)) jf_nums ,
        SUM(ISNULL(mssub.nums, 0) * ISNULL(mssub.get_s_price, 0)) jf_money ,
        1 AS d_type,
        AVG(mssub.get_discount) fh_discount,
        AVG(mssub.get_x_price) AS fh_x_price
FROM    dbo.u_msell AS ms (NOLOCK),
        dbo.u_msellsub AS mssub (NOLOCK),
        dbo.b_clothing AS clt (NOLOCK),
        #dpt AS dpt ,
        #sty AS sty
WHERE   ms.id = mssub.code
        AND mssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND ms.depot_id = dpt.id
        AND ms.sure > 0
        AND ms.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY ms.id,ms.code,mssub.clothing_id,ms.depot_id;");
            // This is the return half of the cross-region transfer above. The store comes from
            // setdepot_id and the net columns are negated, so the two halves cancel when both
            // stores fall in the same group.
            sql.AppendLine(@"
--跨区调拨发货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,th_nums,th_money,jf_nums,jf_money,d_type,th_discount,th_x_price)
SELECT  ms.id ,
        ms.code ,
        '跨区调拨发货单(退)' bill_type ,
        mssub.clothing_id ,
        ms.setdepot_id ,
        SUM(ISNULL(mssub.nums, 0)) th_nums ,
        SUM(ISNULL(mssub.nums, 0) * mssub.s_price) th_money ,
        SUM(-1 * ISNULL(mssub.nums, 0)) jf_nums ,
        SUM(-1 * ISNULL(mssub.nums, 0) * ISNULL(mssub.s_price, 0)) jf_money ,
        2 AS d_type,
        AVG(mssub.discount) th_discount,
        AVG(mssub.x_price) AS fh_x_price
FROM    dbo.u_msell AS ms (NOLOCK),
        dbo.u_msellsub AS mssub (NOLOCK),
        dbo.b_clothing AS clt (NOLOCK),
        #dpt AS dpt ,
        #sty AS sty
WHERE   ms.id = mssub.code
        AND mssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND ms.setdepot_id = dpt.id
        AND ms.sure > 0
        AND ms.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY ms.id,ms.code,mssub.clothing_id,ms.setdepot_id;");

            // Same-region transfers are counted only when filter_move is set. Both the ship half
            // and the return half depend on this flag, so they are always added or left out
            // together.
            if (param.Get("filter_move").ToBool()) //同区调拨发货单
            {
                // This is the ship half of a same-region move. u_move.depot_id goes into
                // setdepot_id, and the net columns take the quantity with a plus sign, the same
                // shape as a sales shipment. For example, 4 pieces at an s_price of 30 add fh_nums
                // 4, fh_money 120, jf_nums 4 and jf_money 120 to that store.
                sql.AppendLine(@"
--同区调拨发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,fh_nums,fh_money,jf_nums,jf_money,d_type,fh_discount,fh_x_price)
SELECT m.id ,
       m.code ,
       '同区调拨发货单(发)' AS bill_type ,
       sub.clothing_id ,
       m.depot_id ,
       SUM(sub.nums) AS fh_nums ,
       SUM(sub.nums * sub.s_price) AS fh_money ,
       SUM(ISNULL(sub.nums, 0)) AS jf_nums ,
       SUM(ISNULL(sub.nums, 0) * ISNULL(sub.s_price, 0)) AS jf_money ,
       1 AS d_type,
       AVG(sub.discount) AS fh_discount,
       AVG(sub.x_price) AS fh_x_price
FROM dbo.u_move AS m (NOLOCK),
     dbo.u_movesub AS sub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt AS dpt ,
     #sty AS sty
WHERE m.id = sub.code
      AND sub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND m.depot_id = dpt.id
      AND m.sure > 0
      AND m.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY m.id,m.code,sub.clothing_id,m.depot_id;");
            }
            if (param.Get("filter_move").ToBool()) //同区调拨发货单
            {
                // This is the return half of the same u_move bill. It is keyed by m.setdepot_id,
                // written to depot_id, and its net columns are negated. For example, a move of 4
                // pieces with depot_id A and setdepot_id B gives A jf_nums +4 and B jf_nums -4.
                // The last column is aliased fh_x_price, but INSERT ... SELECT maps columns by
                // position, so the average lands in th_x_price.
                sql.AppendLine(@"
--同区调拨发货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,th_nums,th_money,jf_nums,jf_money,d_type,th_discount,th_x_price)
SELECT m.id ,
       m.code ,
       '同区调拨发货单(退)' AS bill_type ,
       sub.clothing_id ,
       m.setdepot_id ,
       SUM(ISNULL(sub.nums, 0)) AS th_nums ,
       SUM(ISNULL(sub.nums, 0) * sub.s_price) AS th_money ,
       SUM(-1 * ISNULL(sub.nums, 0)) AS jf_nums ,
       SUM(-1 * ISNULL(sub.nums, 0) * ISNULL(sub.s_price, 0)) AS jf_money ,
       2 AS d_type,
       AVG(sub.discount) AS th_discount,
       AVG(sub.x_price) AS fh_x_price
FROM dbo.u_move AS m (NOLOCK),
     dbo.u_movesub AS sub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt AS dpt ,
     #sty AS sty
WHERE m.id = sub.code
      AND sub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND m.setdepot_id = dpt.id
      AND m.sure > 0
      AND m.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY m.id,m.code,sub.clothing_id,m.setdepot_id;");
            }

            // Bill-type branch. The inner query groups by id, and the outer one groups by code, so
            // bills that share a code are added together. MAX over the per-bill AVG gives one
            // representative discount or price, not a weighted value. For example, bills averaging
            // 0.8 and 0.9 report 0.9.
            if (byBillType)
            {
                // ISNULL(setdepot_id, depot_id) turns the shipment store and the return store into
                // one store column. The joins to b_depot and b_merchant depend on this column.
                sql.AppendLine(@"
SELECT  f.code ,
        f.bill_type ,
        f.clothing_id ,
        ISNULL(f.setdepot_id, f.depot_id) setdepot_id ,
        SUM(f.fh_nums) fh_nums ,
        CAST(SUM(f.fh_money) AS NUMERIC(18, 6)) fh_money ,
        SUM(f.th_nums) th_nums ,
        CAST(SUM(f.th_money) AS NUMERIC(18, 6)) th_money ,
        SUM(ISNULL(f.jf_nums, 0)) jf_nums ,
        CAST(SUM(ISNULL(f.jf_money, 0)) AS NUMERIC(18, 6)) jf_money,
        CAST(MAX(ISNULL(f.fh_discount, 0)) AS NUMERIC(18, 6)) fh_discount ,
		CAST(MAX(ISNULL(f.th_discount, 0)) AS NUMERIC(18, 6)) th_discount ,
        CAST(MAX(ISNULL(f.fh_x_price, 0)) AS NUMERIC(18, 6)) fh_x_price ,
		CAST(MAX(ISNULL(f.th_x_price, 0)) AS NUMERIC(18, 6)) th_x_price 
INTO    #table_allsums
FROM    (SELECT a.id ,
                a.code ,
                a.bill_type ,
                a.clothing_id ,
                a.setdepot_id ,
                a.depot_id ,
                SUM(a.fh_nums) fh_nums ,
                SUM(a.fh_money) fh_money ,
                SUM(a.th_nums) th_nums ,
                SUM(a.th_money) th_money ,
                SUM(a.jf_nums) jf_nums ,
                SUM(a.jf_money) jf_money,
                MAX(a.fh_discount) fh_discount ,
                MAX(a.th_discount) th_discount ,
                MAX(a.fh_x_price) AS fh_x_price ,
                MAX(a.th_x_price) AS th_x_price 
           FROM #table_num a
           GROUP BY a.id,a.code,a.bill_type,a.clothing_id,a.setdepot_id,a.depot_id
        ) f
GROUP BY f.code,f.bill_type,f.clothing_id,f.setdepot_id,f.depot_id; 
       
SELECT
    ROW_NUMBER() OVER (ORDER BY a.code,a.bill_type");
                // filter_summary selects exactly one fragment in each of the four lists: the
                // ROW_NUMBER order, the select list, GROUP BY and ORDER BY. When a summary option
                // is added or changed, all four lists must change together. Otherwise the selected
                // columns will not match the grouped ones.
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // For the store option, the window orders by merchant id and then store id
                    // after bill code and type. Within one bill code and type, the numbering walks
                    // the merchants and, inside each merchant, its stores.
                    sql.AppendLine(",mc.merchantid,dp.depotid");
                }
                // Each option test reads filter_summary again and compares its text exactly. A
                // value with extra spaces or different wording matches none of the seven options
                // and appends nothing to this list.
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // For store plus style, style id is added after store id, so each style in a
                    // store takes its own number inside the bill code and type.
                    sql.AppendLine(",mc.merchantid,dp.depotid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // For store plus style colour, colour id follows style id, so each colour of a
                    // style is numbered separately within its store.
                    sql.AppendLine(",mc.merchantid,dp.depotid,s.styleid,cl.colorid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // For store plus size, sz.showorder is the last sort key, so the sizes of one
                    // colour are numbered in show order rather than by size id. For this reason
                    // showorder is also grouped for this option.
                    sql.AppendLine(",mc.merchantid,dp.depotid,s.styleid,cl.colorid,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // For the settlement party option, only merchant id follows bill code and
                    // type, so all stores of one merchant within a bill share one number.
                    sql.AppendLine(",mc.merchantid");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // For settlement party plus style, style id follows merchant id. This gives
                    // one number per style for each merchant inside a bill code and type.
                    sql.AppendLine(",mc.merchantid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // The style option has no merchant or store key. All permitted stores' rows
                    // for one style within a bill code and type collapse into a single numbered
                    // row.
                    sql.AppendLine(",s.styleid");
                }
                // The ROW_NUMBER ordering matches the final ORDER BY, so xuhao follows the output
                // order of the rows.
                sql.AppendLine(") AS xuhao,a.code,a.bill_type");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Selects both the id and the display name of the merchant and the store. The
                    // names are grouped as well, so they add no extra split as long as each id has
                    // one name.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,dp.depotid,dp.s_name depotname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // s.x_price here is the style's own price from b_style and is a grouping
                    // column. The aggregates fh_x_price and th_x_price later in the list come from
                    // bill lines and are separate values.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,dp.depotid,dp.s_name depotname,s.styleid,s.s_name stylename,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Colour id and name come from b_color. The FROM clause joins b_color for
                    // every option, but only this option and the size option put colour columns in
                    // the output.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,dp.depotid,dp.s_name depotname,s.styleid,s.s_name stylename,s.x_price,cl.colorid,cl.colorname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // The size option selects sz.sizeid and sz.sizename but sorts and numbers by
                    // sz.showorder. showorder is grouped but not selected, and T-SQL allows
                    // sorting on a grouped column that is not in the select list.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,dp.depotid,dp.s_name depotname,s.styleid,s.s_name AS stylename,s.x_price,cl.colorid,cl.colorname,sz.sizeid,sz.sizename");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // The settlement party option selects only merchant id and name, so the
                    // stores, styles, colours and sizes under each merchant are all summed
                    // together.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style adds style id, name and x_price, giving one row per
                    // merchant and style inside each bill code and type.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,s.styleid,s.s_name AS stylename,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // The style option selects no merchant or store columns. b_depot and
                    // b_merchant are still joined, so a row whose store or merchant record is
                    // missing is still dropped.
                    sql.AppendLine(",s.styleid,s.s_name AS stylename,s.x_price");
                }
                // The joins are implicit inner joins. A row whose clothing, style, colour, size,
                // store or merchant record is missing is left out of the report. A row is also
                // dropped only when shipped, returned and net quantities are all zero. An item
                // shipped 5 and returned 5 still shows, because fh_nums is 5.
                sql.AppendLine(@",SUM(a.fh_nums) AS fh_nums,SUM(a.fh_money) AS fh_money,SUM(a.th_nums) th_nums,SUM(a.th_money) th_money,SUM(a.jf_nums) jf_nums,SUM(a.jf_money) jf_money,MAX(a.fh_discount) fh_discount,MAX(a.th_discount) th_discount,MAX(a.fh_x_price) AS fh_x_price,MAX(a.th_x_price) AS th_x_price
INTO @@temptable
FROM #table_allsums a
   , dbo.b_clothing clt (NOLOCK)
   , dbo.b_style s (NOLOCK)
   , dbo.b_color cl (NOLOCK)
   , dbo.b_size sz (NOLOCK)
   , dbo.b_depot dp (NOLOCK)
   , dbo.b_merchant mc (NOLOCK)
WHERE a.clothing_id = clt.id
      AND clt.style_id = s.id
      AND clt.color_id = cl.id
      AND clt.size_id = sz.id
      AND a.setdepot_id = dp.id
      AND dp.merchant_id = mc.id
      AND (
          a.fh_nums != 0
          OR a.th_nums != 0
          OR a.jf_nums != 0
      )
GROUP BY a.code,a.bill_type");

                // The grouping list must contain every non-aggregated column in the select list
                // for the matching summary option.
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Store grouping. A column repeated in GROUP BY adds no grouping level, so
                    // after bill code and type the key is merchant id and name plus store id and
                    // name.
                    sql.AppendLine(",mc.merchantid,mc.s_name,dp.depotid,dp.s_name,dp.depotid,dp.s_name");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style grouping. The merchant and store columns appear twice, and
                    // the effective key adds style id, name and x_price to them.
                    sql.AppendLine(",mc.merchantid,mc.s_name,dp.depotid,dp.s_name,mc.merchantid,mc.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour grouping. The key is merchant, store, then style id, name
                    // and x_price, then colour id and name.
                    sql.AppendLine(",mc.merchantid,mc.s_name,dp.depotid,dp.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price,cl.colorid,cl.colorname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size grouping ends with sz.showorder so that ROW_NUMBER and ORDER
                    // BY may sort on it. sizeid and sizename are grouped because they are
                    // selected.
                    sql.AppendLine(",mc.merchantid,mc.s_name,dp.depotid,dp.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price,cl.colorid,cl.colorname,sz.sizeid,sz.sizename,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant grouping uses merchant id and name only, matching the two columns
                    // selected for this option.
                    sql.AppendLine(",mc.merchantid,mc.s_name");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style grouping uses merchant id and name with style id, name
                    // and x_price.
                    sql.AppendLine(",mc.merchantid,mc.s_name,s.styleid,s.s_name,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style grouping uses style id, name and x_price only. Every non-aggregated
                    // output column for this option appears in this list.
                    sql.AppendLine(",s.styleid,s.s_name,s.x_price");
                }
                // In the bill-type branch, ORDER BY begins with the summary columns only. a.code
                // and a.bill_type still lead in the ROW_NUMBER ordering.
                sql.AppendLine(@"ORDER BY");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Store order sorts rows by merchant id and then store id. Bill code is not a
                    // sort key here, so rows of different bills for one store sit next to each
                    // other.
                    sql.AppendLine("mc.merchantid,dp.depotid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style order sorts by merchant id, store id, then style id. Style
                    // name and x_price are grouped but play no part in the sort.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour order appends colour id, so the colours of one style
                    // within a store sort by their ids.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid,cl.colorid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size order places the size rows of one colour by sz.showorder.
                    // For example, sizes with show orders 1, 2 and 3 list in that order, whatever
                    // their ids.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid,cl.colorid,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant order sorts by merchant id alone. Rows of one merchant with
                    // different bill codes or types tie on this key and keep no defined order
                    // among themselves.
                    sql.AppendLine("mc.merchantid");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style order sorts by merchant id, then style id.
                    sql.AppendLine("mc.merchantid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style order sorts by style id only. Rows of one style from several bill
                    // codes tie on this key.
                    sql.AppendLine("s.styleid");
                }
            }
            else
            {
                // Netting branch. Shipments (d_type 1) are grouped by clothing and receiving
                // store. Returns (d_type 2) are grouped by clothing and returning store. The FULL
                // JOIN on clothing plus store keeps stores that have only returns or only
                // shipments, and ISNULL takes whichever side exists. Shipped totals come only from
                // f, and returned totals come only from s.
                sql.AppendLine(@"
SELECT  ISNULL(f.clothing_id, s.clothing_id) clothing_id ,
        ISNULL(f.setdepot_id, s.depot_id) setdepot_id ,
        s.depot_id ,
        SUM(f.fh_nums) fh_nums ,
        CAST(SUM(f.fh_money) AS NUMERIC(18, 6)) fh_money ,
        SUM(s.th_nums) th_nums ,
        CAST(SUM(s.th_money) AS NUMERIC(18, 6)) th_money ,
        SUM(ISNULL(f.jf_nums, 0) + ISNULL(s.jf_nums, 0)) jf_nums ,
        CAST(SUM(ISNULL(f.jf_money, 0) + ISNULL(s.jf_money, 0)) AS NUMERIC(18,6)) jf_money,
        CAST(MAX(ISNULL(f.fh_discount, 0)) AS NUMERIC(18, 6)) fh_discount ,
		CAST(MAX(ISNULL(s.th_discount, 0)) AS NUMERIC(18, 6)) th_discount ,
        CAST(MAX(ISNULL(f.fh_x_price, 0)) AS NUMERIC(18, 6)) fh_x_price ,
		CAST(MAX(ISNULL(s.th_x_price, 0)) AS NUMERIC(18, 6)) th_x_price
INTO    #table_allsums
FROM    (SELECT a.clothing_id ,
                a.setdepot_id ,
                SUM(a.fh_nums) fh_nums ,
                SUM(a.fh_money) fh_money ,
                SUM(a.th_nums) th_nums ,
                SUM(a.th_money) th_money ,
                SUM(a.jf_nums) jf_nums ,
                SUM(a.jf_money) jf_money ,
                MAX(a.fh_discount) fh_discount ,
                MAX(a.th_discount) th_discount ,
                MAX(a.fh_x_price) fh_x_price ,
                MAX(a.th_x_price) th_x_price
            FROM #table_num a
            WHERE a.d_type = 1
            GROUP BY a.clothing_id,a.setdepot_id
        ) f
        FULL JOIN ( SELECT a.clothing_id ,
                            a.depot_id ,
                            SUM(a.fh_nums) fh_nums ,
                            SUM(a.fh_money) fh_money ,
                            SUM(a.th_nums) th_nums ,
                            SUM(a.th_money) th_money ,
                            SUM(a.jf_nums) jf_nums ,
                            SUM(a.jf_money) jf_money,
                            MAX(a.fh_discount) fh_discount ,
                            MAX(a.th_discount) th_discount ,
                            MAX(a.fh_x_price) fh_x_price ,
                            MAX(a.th_x_price) th_x_price
                    FROM #table_num a
                    WHERE a.d_type = 2
                    GROUP BY a.clothing_id,a.depot_id
                    ) s ON f.clothing_id = s.clothing_id AND f.setdepot_id = s.depot_id
GROUP BY f.clothing_id,s.clothing_id,f.setdepot_id,s.depot_id;

SELECT ROW_NUMBER() OVER (ORDER BY ");
                // When filter_summary matches none of the options, the ROW_NUMBER order, GROUP BY
                // and ORDER BY are left empty here, and the batch will not parse.
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // In the netting branch, the store option numbers rows by merchant id and then
                    // store id. This is the same list the final ORDER BY gets for this option, so
                    // xuhao counts 1, 2, 3 down the merchants and their stores.
                    sql.AppendLine("mc.merchantid,dp.depotid");
                }
                // Store plus style numbering uses merchant id, store id and style id, the same
                // keys as the ORDER BY below.
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid");
                }
                // Store plus colour numbering appends colour id to the store plus style keys.
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid,cl.colorid");
                }
                // Store plus size numbering sorts last on sz.showorder, which the GROUP BY for
                // this option also lists.
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid,cl.colorid,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant numbering gives one number per merchant id, because merchant is the
                    // whole group key for this option.
                    sql.AppendLine("mc.merchantid");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style numbering sorts by merchant id, then style id.
                    sql.AppendLine("mc.merchantid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style numbering uses style id only. In this branch the first fragment takes
                    // no leading comma, because nothing comes before it inside OVER (ORDER BY
                    // ...).
                    sql.AppendLine("s.styleid");
                }
                // Closes the window. No code or bill_type follows, because the netting
                // #table_allsums holds only clothing and store columns.
                sql.AppendLine(") AS xuhao");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // In the netting branch, the store option gives one output row per merchant
                    // and store, with both ids and names.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,dp.depotid,dp.s_name depotname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style adds style id, name and b_style.x_price to the merchant and
                    // store columns.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,dp.depotid,dp.s_name depotname,s.styleid,s.s_name stylename,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour adds colour id and name to the store plus style columns.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,dp.depotid,dp.s_name depotname,s.styleid,s.s_name stylename,s.x_price,cl.colorid,cl.colorname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size adds sizeid and sizename. showorder is sorted on and grouped
                    // but not returned.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,dp.depotid,dp.s_name depotname,s.styleid,s.s_name AS stylename,s.x_price,cl.colorid,cl.colorname,sz.sizeid,sz.sizename");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // With merchant only, all stores, styles, colours and sizes of a merchant
                    // collapse into one row.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style gives one row per merchant and style.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,s.styleid,s.s_name AS stylename,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style only gives one row per style across all permitted stores and
                    // merchants.
                    sql.AppendLine(",s.styleid,s.s_name AS stylename,s.x_price");
                }
                // Reads #table_allsums built by the FULL JOIN, whose setdepot_id already holds
                // whichever store side exists. A return-only row has fh_nums NULL and a nonzero
                // th_nums, so the nonzero filter keeps it. Its fh_discount is 0 from the ISNULL
                // step, so MAX still reports the largest discount among the other rows of the
                // group.
                sql.AppendLine(@",SUM(a.fh_nums) fh_nums
  ,SUM(a.fh_money) fh_money
  ,SUM(a.th_nums) th_nums
  ,SUM(a.th_money) th_money
  ,SUM(a.jf_nums) jf_nums
  ,SUM(a.jf_money) jf_money
  ,MAX(a.fh_discount) fh_discount
  ,MAX(a.th_discount) th_discount  
  ,MAX(a.fh_x_price) fh_x_price
  ,MAX(a.th_x_price) th_x_price
INTO @@temptable
FROM #table_allsums a
   , dbo.b_clothing clt (NOLOCK)
   , dbo.b_style s (NOLOCK)
   , dbo.b_color cl (NOLOCK)
   , dbo.b_size sz (NOLOCK)
   , dbo.b_depot dp (NOLOCK)
   , dbo.b_merchant mc (NOLOCK)
WHERE a.clothing_id = clt.id
      AND clt.style_id = s.id
      AND clt.color_id = cl.id
      AND clt.size_id = sz.id
      AND a.setdepot_id = dp.id
      AND dp.merchant_id = mc.id
      AND (
          a.fh_nums != 0
          OR a.th_nums != 0
          OR a.jf_nums != 0
      )
GROUP BY");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Netting GROUP BY for the store option. It takes no leading comma because it
                    // follows the bare keyword, and the repeated store columns add no grouping
                    // level.
                    sql.AppendLine("mc.merchantid,mc.s_name,dp.depotid,dp.s_name,dp.depotid,dp.s_name");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style grouping uses the merchant and store columns together with
                    // style id, name and x_price.
                    sql.AppendLine("mc.merchantid,mc.s_name,dp.depotid,dp.s_name,mc.merchantid,mc.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour grouping adds colour id and name to the store plus style
                    // key.
                    sql.AppendLine("mc.merchantid,mc.s_name,dp.depotid,dp.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price,cl.colorid,cl.colorname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size grouping ends with sizeid, sizename and showorder. This
                    // covers both the selected size columns and the sort key.
                    sql.AppendLine("mc.merchantid,mc.s_name,dp.depotid,dp.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price,cl.colorid,cl.colorname,sz.sizeid,sz.sizename,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant grouping uses merchant id and name.
                    sql.AppendLine("mc.merchantid,mc.s_name");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style grouping uses merchant id and name with style id, name
                    // and x_price.
                    sql.AppendLine("mc.merchantid,mc.s_name,s.styleid,s.s_name,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style grouping uses style id, name and x_price.
                    sql.AppendLine("s.styleid,s.s_name,s.x_price");
                }
                // GROUP BY above and ORDER BY here are bare keywords. Each option fragment
                // supplies its whole list without a leading comma, unlike the bill-type branch,
                // where the fragments follow a.code,a.bill_type and start with a comma.
                sql.AppendLine(@"ORDER BY");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Store order sorts by merchant id, then store id, matching this option's
                    // xuhao window.
                    sql.AppendLine("mc.merchantid,dp.depotid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style order sorts by merchant id, store id, then style id.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour order adds colour id after style id.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid,cl.colorid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size order ends with sz.showorder, so sizes appear in show order
                    // within each colour.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid,cl.colorid,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant order sorts by merchant id. With only merchant in the key, each
                    // merchant is one row, so there are no ties.
                    sql.AppendLine("mc.merchantid");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style order sorts by merchant id, then style id.
                    sql.AppendLine("mc.merchantid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Rows read back from a table have no guaranteed order unless the reading
                    // query has its own ORDER BY. The numbered xuhao column is what carries this
                    // order to the caller.
                    sql.AppendLine("s.styleid");
                }
            }
            #endregion
            
            // Both dates are passed as parameters. BETWEEN includes both ends, so bills confirmed
            // on the begin date and on the end date are counted.
            sql.Execute(new
            {
                filter_begdate = param.Get("filter_begdate").Value, 
                filter_enddate = param.Get("filter_enddate").Value
            });
            // The caller reads the report rows from the table with this name.
            return sql.TableName;
        }


        /// <summary>
        /// 发货/退货汇总（金额）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QuerymoneyInfo(DbReport db, CloudParamEntity param)
        {
            // This produces the same report as QueryInfo, but it gives amounts at three price
            // fields: j_price, x_price and s_price. Each amount is nums times the price of that
            // line.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            // Loads #dpt. Every insert in this method also joins the store column it writes to
            // #dpt, so shipments are filtered on the depot_id store and returns on the setdepot_id
            // store.
            sql.AddPowerDepot(param); // 过滤店铺权限
            // Loads #sty, against which each insert checks the style of the line's clothing.
            sql.AddPowerStyle(param);

            // Decides whether bill code and bill type stay in the output key. When the flag is
            // off, each merchant's shipments and returns are netted into one row.
            bool byBillType = param.Get("filter_billtype").ToBool(); //类型

            #region 过滤语句


            // Each price column holds a sum of amounts, not a unit price. For example, 3 pieces at
            // a j_price of 40 store 120 in fh_j_price.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#table_num') <> 0 DROP TABLE #table_num; 
IF OBJECT_ID('tempdb..#table_allsums') <> 0 DROP TABLE #table_allsums; 

CREATE TABLE #table_num
(
    id VARCHAR(50),
    code VARCHAR(50),
    bill_type VARCHAR(50),
    clothing_id VARCHAR(50),
    setdepot_id VARCHAR(50),
    depot_id VARCHAR(50),
    fh_nums NUMERIC,
    fh_j_price NUMERIC(18, 6),
    fh_x_price NUMERIC(18, 6),
    fh_s_price NUMERIC(18, 6),
    th_nums NUMERIC,
    th_j_price NUMERIC(18, 6),
    th_x_price NUMERIC(18, 6),
    th_s_price NUMERIC(18, 6),
    jf_nums NUMERIC,
    jf_j_price NUMERIC(18, 6),
    jf_x_price NUMERIC(18, 6),
    jf_s_price NUMERIC(18, 6),
    d_type INT
);");
            //发货单（按收货方  发 收）
            sql.AppendLine(@"
--发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,fh_nums,fh_j_price,fh_x_price,fh_s_price,jf_nums,jf_j_price,jf_x_price,jf_s_price,d_type)
SELECT s.id ,
       s.code ,
       '发货单' bill_type ,
       ssub.clothing_id ,
       s.depot_id ,
       SUM(ssub.nums) fh_nums ,
       SUM(ssub.nums * ssub.j_price) fh_j_price ,
       SUM(ssub.nums * ssub.x_price) fh_x_price ,
       SUM(ssub.nums * ssub.s_price) fh_s_price ,
       SUM(ISNULL(ssub.nums, 0)) jf_nums ,
       SUM(ISNULL(ssub.nums, 0) * ISNULL(ssub.j_price, 0)) jf_j_price ,
       SUM(ISNULL(ssub.nums, 0) * ISNULL(ssub.x_price, 0)) jf_x_price ,
       SUM(ISNULL(ssub.nums, 0) * ISNULL(ssub.s_price, 0)) jf_s_price ,
       1
FROM dbo.u_sell AS s (NOLOCK),
     dbo.u_sellsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY s.id,s.code,ssub.clothing_id,s.depot_id;");

            // Returns are negated only in the jf_ columns. The th_ columns stay positive, so
            // returned totals read as plain quantities and amounts.
            sql.AppendLine(@"
--退货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,th_nums,th_j_price,th_x_price,th_s_price,jf_nums,jf_j_price,jf_x_price,jf_s_price,d_type)
SELECT  ois.id ,
        ois.code ,
        '退货单' bill_type ,
        oissub.clothing_id ,
        ois.setdepot_id ,
        SUM(ISNULL(oissub.nums, 0)) th_nums ,
        SUM(ISNULL(oissub.nums, 0) * oissub.j_price) th_j_price ,
        SUM(ISNULL(oissub.nums, 0) * oissub.x_price) th_x_price ,
        SUM(ISNULL(oissub.nums, 0) * oissub.s_price) th_s_price ,
        SUM(-1 * ISNULL(oissub.nums, 0)) jf_nums ,
        SUM(-1 * ISNULL(oissub.nums, 0) * ISNULL(oissub.j_price, 0)) jf_j_price ,
        SUM(-1 * ISNULL(oissub.nums, 0) * ISNULL(oissub.x_price, 0)) jf_x_price ,
        SUM(-1 * ISNULL(oissub.nums, 0) * ISNULL(oissub.s_price, 0)) jf_s_price ,
        2 d_type
FROM    dbo.u_outindent AS ois (NOLOCK),
        dbo.u_outindentsub AS oissub (NOLOCK),
        dbo.b_clothing AS clt (NOLOCK),
        #dpt AS dpt ,
        #sty AS sty
WHERE   ois.id = oissub.code
        AND oissub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND ois.setdepot_id = dpt.id
        AND ois.sure > 0
        AND ois.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY ois.id,ois.code,oissub.clothing_id,ois.setdepot_id;");

            // On the ship side, x and s amounts use the get_ prices, while j_price is read
            // directly. The return side reads all three prices directly.
            sql.AppendLine(@"
--跨区调拨发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,fh_nums,fh_j_price,fh_x_price,fh_s_price,jf_nums,jf_j_price,jf_x_price,jf_s_price,d_type)
SELECT  ms.id ,
        ms.code ,
        '跨区调拨发货单(发)' bill_type ,
        mssub.clothing_id ,
        ms.depot_id ,
        SUM(mssub.nums) fh_nums ,
        SUM(mssub.nums * mssub.j_price) fh_j_price ,
        SUM(mssub.nums * mssub.get_x_price) fh_x_price ,
        SUM(mssub.nums * mssub.get_s_price) fh_s_price ,
        SUM(ISNULL(mssub.nums, 0)) jf_nums ,
        SUM(ISNULL(mssub.nums, 0) * ISNULL(mssub.j_price, 0)) jf_j_price ,
        SUM(ISNULL(mssub.nums, 0) * ISNULL(mssub.get_x_price, 0)) jf_x_price ,
        SUM(ISNULL(mssub.nums, 0) * ISNULL(mssub.get_s_price, 0)) jf_s_price ,
        1 d_type
FROM    dbo.u_msell AS ms (NOLOCK),
        dbo.u_msellsub AS mssub (NOLOCK),
        dbo.b_clothing AS clt (NOLOCK),
        #dpt AS dpt ,
        #sty AS sty
WHERE   ms.id = mssub.code
        AND mssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND ms.depot_id = dpt.id
        AND ms.sure > 0
        AND ms.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY ms.id,ms.code,mssub.clothing_id,ms.depot_id;");
            // This is the return half of the transfer. All three prices come from the plain
            // fields, so the two halves of one bill can carry different amounts. For example, 2
            // pieces with a get_s_price of 90 and an s_price of 100 add +180 to jf_s_price at the
            // depot_id store and -200 at the setdepot_id store.
            sql.AppendLine(@"
--跨区调拨发货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,th_nums,th_j_price,th_x_price,th_s_price,jf_nums,jf_j_price,jf_x_price,jf_s_price,d_type)
SELECT  ms.id ,
        ms.code ,
        '跨区调拨发货单(退)' bill_type ,
        mssub.clothing_id ,
        ms.setdepot_id ,
        SUM(ISNULL(mssub.nums, 0)) th_nums ,
        SUM(ISNULL(mssub.nums, 0) * mssub.j_price) th_j_price ,
        SUM(ISNULL(mssub.nums, 0) * mssub.x_price) th_x_price ,
        SUM(ISNULL(mssub.nums, 0) * mssub.s_price) th_s_price ,
        SUM(-1 * ISNULL(mssub.nums, 0)) jf_nums ,
        SUM(-1 * ISNULL(mssub.nums, 0) * ISNULL(mssub.j_price, 0)) jf_j_price ,
        SUM(-1 * ISNULL(mssub.nums, 0) * ISNULL(mssub.x_price, 0)) jf_x_price ,
        SUM(-1 * ISNULL(mssub.nums, 0) * ISNULL(mssub.s_price, 0)) jf_s_price ,
        2 d_type
FROM    dbo.u_msell AS ms (NOLOCK),
        dbo.u_msellsub AS mssub (NOLOCK),
        dbo.b_clothing AS clt (NOLOCK),
        #dpt AS dpt ,
        #sty AS sty
WHERE   ms.id = mssub.code
        AND mssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND ms.setdepot_id = dpt.id
        AND ms.sure > 0
        AND ms.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY ms.id,ms.code,mssub.clothing_id,ms.setdepot_id;");

            if (param.Get("filter_move").ToBool()) //同区调拨发货单
            {
                // The ship half of a same-region move prices all three amounts from the plain
                // j_price, x_price and s_price of u_movesub, unlike the cross-region ship half.
                // For example, 2 pieces at a j_price of 40, an x_price of 100 and an s_price of 80
                // add 80, 200 and 160.
                sql.AppendLine(@"
--同区调拨发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,fh_nums,fh_j_price,fh_x_price,fh_s_price,jf_nums,jf_j_price,jf_x_price,jf_s_price,d_type)
SELECT m.id ,
       m.code ,
       '同区调拨发货单(发)' AS bill_type ,
       sub.clothing_id ,
       m.depot_id ,
       SUM(sub.nums) AS fh_nums ,
       SUM(sub.nums * sub.j_price) AS fh_j_price ,
       SUM(sub.nums * sub.x_price) AS fh_x_price ,
       SUM(sub.nums * sub.s_price) AS fh_s_price ,
       SUM(ISNULL(sub.nums, 0)) AS jf_nums ,
       SUM(ISNULL(sub.nums, 0) * ISNULL(sub.j_price, 0)) AS jf_j_price ,
       SUM(ISNULL(sub.nums, 0) * ISNULL(sub.x_price, 0)) AS jf_x_price ,
       SUM(ISNULL(sub.nums, 0) * ISNULL(sub.s_price, 0)) AS jf_s_price ,
       1 d_type
FROM dbo.u_move AS m (NOLOCK),
     dbo.u_movesub AS sub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt AS dpt ,
     #sty AS sty
WHERE m.id = sub.code
      AND sub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND m.depot_id = dpt.id
      AND m.sure > 0
      AND m.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY m.id,m.code,sub.clothing_id,m.depot_id;");
            }
            if (param.Get("filter_move").ToBool()) //同区调拨发货单
            {
                // The return half of the same move uses the same three prices, written positively
                // to th_ columns and negated in jf_ columns. When both stores fall under one
                // merchant, the jf_ totals cancel, for example +80 and -80 in jf_j_price.
                sql.AppendLine(@"
--同区调拨发货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,th_nums,th_j_price,th_x_price,th_s_price,jf_nums,jf_j_price,jf_x_price,jf_s_price,d_type)
SELECT m.id ,
       m.code ,
       '同区调拨发货单(退)' AS bill_type ,
       sub.clothing_id ,
       m.setdepot_id ,
       SUM(ISNULL(sub.nums, 0)) AS th_nums ,
       SUM(ISNULL(sub.nums, 0) * sub.j_price) AS th_j_price ,
       SUM(ISNULL(sub.nums, 0) * sub.x_price) AS th_x_price ,
       SUM(ISNULL(sub.nums, 0) * sub.s_price) AS th_s_price ,
       SUM(-1 * ISNULL(sub.nums, 0)) AS jf_nums ,
       SUM(-1 * ISNULL(sub.nums, 0) * ISNULL(sub.j_price, 0)) AS jf_j_price ,
       SUM(-1 * ISNULL(sub.nums, 0) * ISNULL(sub.x_price, 0)) AS jf_x_price ,
       SUM(-1 * ISNULL(sub.nums, 0) * ISNULL(sub.s_price, 0)) AS jf_s_price ,
       2 AS d_type
FROM dbo.u_move AS m (NOLOCK),
     dbo.u_movesub AS sub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt AS dpt ,
     #sty AS sty
WHERE m.id = sub.code
      AND sub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND m.setdepot_id = dpt.id
      AND m.sure > 0
      AND m.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY m.id,m.code,sub.clothing_id,m.setdepot_id;");
            }

            // In this method the bill-type output always groups by bill, bill type and settlement
            // party, and filter_summary is not used.
            if (byBillType)
            {
                // The statement that fills #table_allsums has no closing semicolon. The SELECT
                // that follows still starts a new statement.
                sql.AppendLine(@"
SELECT  f.code ,
        f.bill_type ,
        f.clothing_id ,
        ISNULL(f.setdepot_id, f.depot_id) setdepot_id ,
        SUM(f.fh_nums) fh_nums ,
        CAST(SUM(f.fh_j_price) AS NUMERIC(18, 6)) fh_j_price ,
        CAST(SUM(f.fh_x_price) AS NUMERIC(18, 6)) fh_x_price ,
        CAST(SUM(f.fh_s_price) AS NUMERIC(18, 6)) fh_s_price ,
        SUM(f.th_nums) th_nums ,
        CAST(SUM(f.th_j_price) AS NUMERIC(18, 6)) th_j_price ,
        CAST(SUM(f.th_x_price) AS NUMERIC(18, 6)) th_x_price ,
        CAST(SUM(f.th_s_price) AS NUMERIC(18, 6)) th_s_price ,
        SUM(ISNULL(f.jf_nums, 0)) jf_nums ,
        CAST(SUM(ISNULL(f.jf_j_price, 0)) AS NUMERIC(18, 6)) jf_j_price,
        CAST(SUM(ISNULL(f.jf_x_price, 0)) AS NUMERIC(18, 6)) jf_x_price,
        CAST(SUM(ISNULL(f.jf_s_price, 0)) AS NUMERIC(18, 6)) jf_s_price
INTO    #table_allsums
FROM    (SELECT a.id ,
                a.code ,
                a.bill_type ,
                a.clothing_id ,
                a.setdepot_id ,
                a.depot_id ,
                SUM(a.fh_nums) fh_nums ,
                SUM(a.fh_j_price) fh_j_price ,
                SUM(a.fh_x_price) fh_x_price ,
                SUM(a.fh_s_price) fh_s_price ,
                SUM(a.th_nums) th_nums ,
                SUM(a.th_j_price) th_j_price ,
                SUM(a.th_x_price) th_x_price ,
                SUM(a.th_s_price) th_s_price ,
                SUM(a.jf_nums) jf_nums ,
                SUM(a.jf_j_price) jf_j_price,
                SUM(a.jf_x_price) jf_x_price,
                SUM(a.jf_s_price) jf_s_price
           FROM #table_num a
           GROUP BY a.id,a.code,a.bill_type,a.clothing_id,a.setdepot_id,a.depot_id
        ) f
GROUP BY f.code,f.bill_type,f.clothing_id,f.setdepot_id,f.depot_id; 
       
SELECT
    ROW_NUMBER() OVER (ORDER BY a.code,a.bill_type,mc.merchantid) AS xuhao,a.code,a.bill_type,mc.merchantid,mc.s_name AS merchantname");
                // Joins only b_depot and b_merchant, so clothing, style, colour and size records
                // are not needed here. Each #table_allsums row is per code, type, clothing and
                // store, and this step adds together all items and stores of one merchant within a
                // bill. For example, two items at one store give one row whose fh_nums is their
                // sum.
                sql.AppendLine(@"
,SUM(a.fh_nums) AS fh_nums
,SUM(a.fh_j_price) AS fh_j_price
,SUM(a.fh_x_price) AS fh_x_price
,SUM(a.fh_s_price) AS fh_s_price
,SUM(a.th_nums) th_nums
,SUM(a.th_j_price) th_j_price
,SUM(a.th_x_price) th_x_price
,SUM(a.th_s_price) th_s_price
,SUM(a.jf_nums) jf_nums
,SUM(a.jf_j_price) jf_j_price
,SUM(a.jf_x_price) jf_x_price
,SUM(a.jf_s_price) jf_s_price
INTO @@temptable
FROM #table_allsums a
   , dbo.b_depot dp (NOLOCK)
   , dbo.b_merchant mc (NOLOCK)
WHERE a.setdepot_id = dp.id
      AND dp.merchant_id = mc.id
      AND (
          a.fh_nums != 0
          OR a.th_nums != 0
          OR a.jf_nums != 0
      )
GROUP BY a.code,a.bill_type,mc.merchantid,mc.s_name
ORDER BY a.code,a.bill_type,mc.merchantid");
            }
            else
            {
                // This FULL JOIN netting works as in QueryInfo: ship rows are keyed by setdepot_id
                // and return rows by depot_id, then merged into one store column.
                sql.AppendLine(@"
SELECT  ISNULL(f.clothing_id, s.clothing_id) clothing_id ,
        ISNULL(f.setdepot_id, s.depot_id) setdepot_id ,
        s.depot_id ,
        SUM(f.fh_nums) fh_nums ,
        CAST(SUM(f.fh_j_price) AS NUMERIC(18, 6)) fh_j_price ,
        CAST(SUM(f.fh_x_price) AS NUMERIC(18, 6)) fh_x_price ,
        CAST(SUM(f.fh_s_price) AS NUMERIC(18, 6)) fh_s_price ,
        SUM(s.th_nums) th_nums ,
        CAST(SUM(s.th_j_price) AS NUMERIC(18, 6)) th_j_price ,
        CAST(SUM(s.th_x_price) AS NUMERIC(18, 6)) th_x_price ,
        CAST(SUM(s.th_s_price) AS NUMERIC(18, 6)) th_s_price ,
        SUM(ISNULL(f.jf_nums, 0) + ISNULL(s.jf_nums, 0)) jf_nums ,
        CAST(SUM(ISNULL(f.jf_j_price, 0) + ISNULL(s.jf_j_price, 0)) AS NUMERIC(18,6)) jf_j_price,
        CAST(SUM(ISNULL(f.jf_x_price, 0) + ISNULL(s.jf_x_price, 0)) AS NUMERIC(18,6)) jf_x_price,
        CAST(SUM(ISNULL(f.jf_s_price, 0) + ISNULL(s.jf_s_price, 0)) AS NUMERIC(18,6)) jf_s_price
INTO    #table_allsums
FROM    (SELECT a.clothing_id ,
                a.setdepot_id ,
                SUM(a.fh_nums) fh_nums ,
                SUM(a.fh_j_price) fh_j_price ,
                SUM(a.fh_x_price) fh_x_price ,
                SUM(a.fh_s_price) fh_s_price ,
                SUM(a.th_nums) th_nums ,
                SUM(a.th_j_price) th_j_price ,
                SUM(a.th_x_price) th_x_price ,
                SUM(a.th_s_price) th_s_price ,
                SUM(a.jf_nums) jf_nums ,
                SUM(a.jf_j_price) jf_j_price ,
                SUM(a.jf_x_price) jf_x_price ,
                SUM(a.jf_s_price) jf_s_price 
            FROM #table_num a
            WHERE a.d_type = 1
            GROUP BY a.clothing_id,a.setdepot_id
        ) f
        FULL JOIN ( SELECT a.clothing_id ,
                            a.depot_id ,
                            SUM(a.fh_nums) fh_nums ,
                            SUM(a.fh_j_price) fh_j_price ,
                            SUM(a.fh_x_price) fh_x_price ,
                            SUM(a.fh_s_price) fh_s_price ,
                            SUM(a.th_nums) th_nums ,
                            SUM(a.th_j_price) th_j_price ,
                            SUM(a.th_x_price) th_x_price ,
                            SUM(a.th_s_price) th_s_price ,
                            SUM(a.jf_nums) jf_nums ,
                            SUM(a.jf_j_price) jf_j_price ,
                            SUM(a.jf_x_price) jf_x_price ,
                            SUM(a.jf_s_price) jf_s_price 
                    FROM #table_num a
                    WHERE a.d_type = 2
                    GROUP BY a.clothing_id,a.depot_id
                    ) s ON f.clothing_id = s.clothing_id AND f.setdepot_id = s.depot_id
GROUP BY f.clothing_id,s.clothing_id,f.setdepot_id,s.depot_id;

SELECT ROW_NUMBER() OVER (ORDER BY ");
                // Without bill type, this method always summarises by settlement party only.
                sql.AppendLine("mc.merchantid) AS xuhao");
                // Every item and store of one merchant is added into a single row, so the jf_
                // columns show the merchant's net after returns. For example, a shipped s_price
                // amount of 500 and a returned amount of 150 give jf_s_price 350, while fh_s_price
                // 500 and th_s_price 150 stay visible.
                sql.AppendLine(@",mc.merchantid,mc.s_name AS merchantname
  ,SUM(a.fh_nums) fh_nums
  ,SUM(a.fh_j_price) fh_j_price
  ,SUM(a.fh_x_price) fh_x_price
  ,SUM(a.fh_s_price) fh_s_price
  ,SUM(a.th_nums) th_nums
  ,SUM(a.th_j_price) th_j_price
  ,SUM(a.th_x_price) th_x_price
  ,SUM(a.th_s_price) th_s_price
  ,SUM(a.jf_nums) jf_nums
  ,SUM(a.jf_j_price) jf_j_price
  ,SUM(a.jf_x_price) jf_x_price
  ,SUM(a.jf_s_price) jf_s_price
INTO @@temptable
FROM #table_allsums a
   , dbo.b_depot dp (NOLOCK)
   , dbo.b_merchant mc (NOLOCK)
WHERE a.setdepot_id = dp.id
      AND dp.merchant_id = mc.id
      AND (
          a.fh_nums != 0
          OR a.th_nums != 0
          OR a.jf_nums != 0
      )
GROUP BY mc.merchantid,mc.s_name
ORDER BY mc.merchantid");
            }
            #endregion

            // Only the two date values are bound as parameters. The flags took effect through the
            // fragments that were appended, and store and style limits took effect through #dpt
            // and #sty.
            sql.Execute(new
            {
                filter_begdate = param.Get("filter_begdate").Value,
                filter_enddate = param.Get("filter_enddate").Value
            });
            // The name is read after Execute has been called with the whole batch.
            return sql.TableName;
        }

        /// <summary>
        /// 发货/退货汇总（数量）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryInfo_StyleAll(DbReport db, CloudParamEntity param)
        {
            // This is QueryInfo with brand and style detail columns added. The extra join to
            // b_looksub on brand_id leaves out any style that has no matching brand row.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            sql.AddPowerDepot(param); // 过滤店铺权限
            sql.AddPowerStyle(param);

            // When set, output rows stay split by bill code and bill type and carry the brand and
            // style detail. When not set, they are netted on the filter_summary key plus the
            // detail columns.
            bool byBillType = param.Get("filter_billtype").ToBool(); //类型

            #region 过滤语句


            // Same columns as QueryInfo's #table_num. Every insert below names its target columns
            // explicitly, so the column order in this CREATE TABLE does not affect them.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#table_num') <> 0 DROP TABLE #table_num; 
IF OBJECT_ID('tempdb..#table_allsums') <> 0 DROP TABLE #table_allsums; 

CREATE TABLE #table_num
(
    id VARCHAR(50) ,
    code VARCHAR(50) ,
    bill_type VARCHAR(50) ,
    clothing_id VARCHAR(50) ,
    setdepot_id VARCHAR(50) ,
    depot_id VARCHAR(50) ,
    fh_nums NUMERIC ,
    fh_money NUMERIC(18, 6) ,
    th_nums NUMERIC ,
    th_money NUMERIC(18, 6) ,
    jf_nums NUMERIC ,
    jf_money NUMERIC(18, 6) ,
    d_type INT,
    fh_discount NUMERIC(18, 6) ,
    th_discount NUMERIC(18, 6) ,
    fh_x_price NUMERIC(18, 6) ,
    th_x_price NUMERIC(18, 6)
);");
            //发货单（按收货方  发 收）
            sql.AppendLine(@"
--发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,fh_nums,fh_money,jf_nums,jf_money,d_type,fh_discount,fh_x_price)
SELECT  s.id ,
        s.code ,
        '发货单' bill_type ,
        ssub.clothing_id ,
        s.depot_id ,
        SUM(ssub.nums) fh_nums ,
        SUM(ssub.nums * ssub.s_price) fh_money ,
        SUM(ISNULL(ssub.nums, 0)) jf_nums ,
        SUM(ISNULL(ssub.nums, 0) * ISNULL(ssub.s_price, 0)) jf_money ,
        1,
        AVG(ssub.discount) fh_discount,
        AVG(ssub.x_price) fh_x_price
FROM    dbo.u_sell s (NOLOCK),
        dbo.u_sellsub ssub (NOLOCK),
        dbo.b_clothing clt (NOLOCK),
        #dpt dpt ,
        #sty sty
WHERE   s.id = ssub.code
        AND ssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND s.depot_id = dpt.id
        AND s.sure > 0
        AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY s.id ,s.code ,ssub.clothing_id ,s.depot_id;");

            // th_money multiplies by s_price without ISNULL, while jf_money wraps both factors. A
            // line with a null s_price adds nothing to either sum. If every line in the group has
            // a null s_price, th_money is NULL and jf_money is 0.
            sql.AppendLine(@"
--退货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,th_nums,th_money,jf_nums,jf_money,d_type,th_discount,th_x_price)
SELECT ois.id ,
       ois.code ,
       '退货单' bill_type ,
       oissub.clothing_id ,
       ois.setdepot_id ,
       SUM(ISNULL(oissub.nums, 0)) th_nums ,
       SUM(ISNULL(oissub.nums, 0) * oissub.s_price) th_money ,
       SUM(-1 * ISNULL(oissub.nums, 0)) jf_nums ,
       SUM(-1 * ISNULL(oissub.nums, 0) * ISNULL(oissub.s_price, 0)) jf_money ,
       2 d_type,
       AVG(oissub.discount) th_discount ,
       AVG(oissub.x_price) th_x_price 
FROM dbo.u_outindent ois (NOLOCK),
     dbo.u_outindentsub oissub (NOLOCK),
     dbo.b_clothing clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE ois.id = oissub.code
      AND oissub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND ois.setdepot_id = dpt.id
      AND ois.sure > 0
      AND ois.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY ois.id,ois.code,oissub.clothing_id,ois.setdepot_id;");

            // b_clothing is joined here only to reach the style for the #sty check. A line whose
            // clothing id has no b_clothing row never reaches #table_num.
            sql.AppendLine(@"
--跨区调拨发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,fh_nums,fh_money,jf_nums,jf_money,d_type,fh_discount,fh_x_price)
SELECT  ms.id ,
        ms.code ,
        '跨区调拨发货单(发)' bill_type ,
        mssub.clothing_id ,
        ms.depot_id ,
        SUM(mssub.nums) fh_nums ,
        SUM(mssub.nums * mssub.get_s_price) fh_money ,
        SUM(ISNULL(mssub.nums, 0)) jf_nums ,
        SUM(ISNULL(mssub.nums, 0) * ISNULL(mssub.get_s_price, 0)) jf_money ,
        1 d_type,
        AVG(mssub.get_discount) fh_discount,
        AVG(mssub.get_x_price) fh_x_price
FROM    dbo.u_msell ms (NOLOCK),
        dbo.u_msellsub mssub (NOLOCK),
        dbo.b_clothing clt (NOLOCK),
        #dpt dpt ,
        #sty sty
WHERE   ms.id = mssub.code
        AND mssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND ms.depot_id = dpt.id
        AND ms.sure > 0
        AND ms.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY ms.id,
        ms.code,
        mssub.clothing_id ,
        ms.depot_id;");
            // AVG over a bill's lines is unweighted by quantity. For example, lines of 1 and 9
            // pieces at discounts 0.5 and 0.9 give 0.7, not the quantity-weighted 0.86.
            sql.AppendLine(@"
--跨区调拨发货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,th_nums,th_money,jf_nums,jf_money,d_type,th_discount,th_x_price)
SELECT  ms.id ,
        ms.code ,
        '跨区调拨发货单(退)' bill_type ,
        mssub.clothing_id ,
        ms.setdepot_id ,
        SUM(ISNULL(mssub.nums, 0)) th_nums ,
        SUM(ISNULL(mssub.nums, 0) * mssub.s_price) th_money ,
        SUM(-1 * ISNULL(mssub.nums, 0)) jf_nums ,
        SUM(-1 * ISNULL(mssub.nums, 0) * ISNULL(mssub.s_price, 0)) jf_money ,
        2 d_type,
        AVG(mssub.discount) th_discount ,
        AVG(mssub.x_price) th_x_price
FROM    dbo.u_msell ms (NOLOCK),
        dbo.u_msellsub mssub (NOLOCK),
        dbo.b_clothing clt (NOLOCK),
        #dpt dpt ,
        #sty sty
WHERE   ms.id = mssub.code
        AND mssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND ms.setdepot_id = dpt.id
        AND ms.sure > 0
        AND ms.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY ms.id,ms.code,mssub.clothing_id,ms.setdepot_id;");

            if (param.Get("filter_move").ToBool()) //同区调拨发货单
            {
                // In this method, the ship half of a same-region move takes discount and x_price
                // from the plain fields of u_movesub. QueryMoneyInfo reads the get_ fields on this
                // side instead.
                sql.AppendLine(@"
--同区调拨发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,fh_nums,fh_money,jf_nums,jf_money,d_type,fh_discount,fh_x_price)
SELECT m.id ,
       m.code ,
       '同区调拨发货单(发)' AS bill_type ,
       sub.clothing_id ,
       m.depot_id ,
       SUM(sub.nums) AS fh_nums ,
       SUM(sub.nums * sub.s_price) AS fh_money ,
       SUM(ISNULL(sub.nums, 0)) AS jf_nums ,
       SUM(ISNULL(sub.nums, 0) * ISNULL(sub.s_price, 0)) AS jf_money ,
       1 AS d_type,
       AVG(sub.discount) AS fh_discount,
       AVG(sub.x_price) AS fh_x_price
FROM dbo.u_move AS m (NOLOCK),
     dbo.u_movesub AS sub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE m.id = sub.code
      AND sub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND m.depot_id = dpt.id
      AND m.sure > 0
      AND m.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY m.id,m.code,sub.clothing_id,m.depot_id;");
            }
            if (param.Get("filter_move").ToBool()) //同区调拨发货单
            {
                // Return half of the move. Its alias th_x_price matches the target column,
                // although the insert maps by position either way.
                sql.AppendLine(@"
--同区调拨发货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,th_nums,th_money,jf_nums,jf_money,d_type,th_discount,th_x_price)
SELECT m.id ,
       m.code ,
       '同区调拨发货单(退)' AS bill_type ,
       sub.clothing_id ,
       m.setdepot_id ,
       SUM(ISNULL(sub.nums, 0)) AS th_nums ,
       SUM(ISNULL(sub.nums, 0) * sub.s_price) AS th_money ,
       SUM(-1 * ISNULL(sub.nums, 0)) AS jf_nums ,
       SUM(-1 * ISNULL(sub.nums, 0) * ISNULL(sub.s_price, 0)) AS jf_money ,
       2 AS d_type,
       AVG(sub.discount) AS th_discount ,
       AVG(sub.x_price) AS th_x_price
FROM dbo.u_move AS m (NOLOCK),
     dbo.u_movesub AS sub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE m.id = sub.code
      AND sub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND m.setdepot_id = dpt.id
      AND m.sure > 0
      AND m.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY m.id,m.code,sub.clothing_id,m.setdepot_id;");
            }

            // As in QuerymoneyInfo, the statement that fills #table_allsums ends without a
            // semicolon before the output SELECT.
            if (byBillType)
            {
                // In this copy the per-bill discount is summed inside the inner query, not taken
                // with MAX. The outer MAX then picks the largest such sum.
                sql.AppendLine(@"SELECT  f.code ,
                                    f.bill_type ,
                                    f.clothing_id ,
                                    ISNULL(f.setdepot_id, f.depot_id) setdepot_id ,
                                    SUM(f.fh_nums) fh_nums ,
                                    CAST(SUM(f.fh_money) AS NUMERIC(18, 6)) fh_money ,
                                    SUM(f.th_nums) th_nums ,
                                    CAST(SUM(f.th_money) AS NUMERIC(18, 6)) th_money ,
                                    SUM(ISNULL(f.jf_nums, 0)) jf_nums ,
                                    CAST(SUM(ISNULL(f.jf_money, 0)) AS NUMERIC(18, 6)) jf_money,
                                    CAST(MAX(ISNULL(f.fh_discount, 0)) AS NUMERIC(18, 6)) fh_discount ,
									CAST(MAX(ISNULL(f.th_discount, 0)) AS NUMERIC(18, 6)) th_discount ,
                                    CAST(MAX(ISNULL(f.fh_x_price, 0)) AS NUMERIC(18, 6)) fh_x_price ,
									CAST(MAX(ISNULL(f.th_x_price, 0)) AS NUMERIC(18, 6)) th_x_price 
                            INTO    #table_allsums
                            FROM    ( SELECT    a.id ,
                                                a.code ,
                                                a.bill_type ,
                                                a.clothing_id ,
                                                a.setdepot_id ,
                                                a.depot_id ,
                                                SUM(a.fh_nums) fh_nums ,
                                                SUM(a.fh_money) fh_money ,
                                                SUM(a.th_nums) th_nums ,
                                                SUM(a.th_money) th_money ,
                                                SUM(a.jf_nums) jf_nums ,
                                                SUM(a.jf_money) jf_money,
                                                SUM(a.fh_discount) fh_discount ,
                                                SUM(a.th_discount) th_discount ,
                                                MAX(a.fh_x_price) fh_x_price ,
                                                MAX(a.th_x_price) th_x_price
                                      FROM      #table_num a
                                      GROUP BY  a.id ,
                                                a.code ,
                                                a.bill_type ,
                                                a.clothing_id ,
                                                a.setdepot_id ,
                                                a.depot_id
                                    ) f
                            GROUP BY f.code ,
                                    f.bill_type ,
                                    f.clothing_id ,
                                    f.setdepot_id ,
                                    f.depot_id
       
SELECT
    ROW_NUMBER() OVER (ORDER BY a.code,a.bill_type");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Store option: the numbering follows bill code and type, then merchant id and
                    // store id.
                    sql.AppendLine(",mc.merchantid,dp.depotid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style numbering adds style id after the store keys.
                    sql.AppendLine(",mc.merchantid,dp.depotid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour numbering adds colour id after style id.
                    sql.AppendLine(",mc.merchantid,dp.depotid,s.styleid,cl.colorid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size numbering ends with sz.showorder, which the GROUP BY for
                    // this option also lists.
                    sql.AppendLine(",mc.merchantid,dp.depotid,s.styleid,cl.colorid,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant numbering adds only merchant id after bill code and type.
                    sql.AppendLine(",mc.merchantid");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style numbering adds merchant id, then style id.
                    sql.AppendLine(",mc.merchantid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style numbering adds style id only.
                    sql.AppendLine(",s.styleid");
                }
                // Bill code and type follow xuhao as output columns. They are grouped by the GROUP
                // BY line that opens with a.code,a.bill_type.
                sql.AppendLine(") AS xuhao,a.code,a.bill_type");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Same store columns as in QueryInfo, with the aliases written without AS.
                    // T-SQL treats both forms the same.
                    sql.AppendLine(",mc.merchantid,mc.s_name merchantname,dp.depotid,dp.s_name depotname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style adds style id, name and x_price. These are also the leading
                    // style columns of the group key.
                    sql.AppendLine(",mc.merchantid,mc.s_name merchantname,dp.depotid,dp.s_name depotname,s.styleid,s.s_name stylename,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour adds colour id and name.
                    sql.AppendLine(",mc.merchantid,mc.s_name merchantname,dp.depotid,dp.s_name depotname,s.styleid,s.s_name stylename,s.x_price,cl.colorid,cl.colorname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size adds sizeid and sizename, and sorts by showorder.
                    sql.AppendLine(",mc.merchantid,mc.s_name merchantname,dp.depotid,dp.s_name depotname,s.styleid,s.s_name stylename,s.x_price,cl.colorid,cl.colorname,sz.sizeid,sz.sizename");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant only: stores are summed within each merchant, though the brand and
                    // style detail columns still split the rows.
                    sql.AppendLine(",mc.merchantid,mc.s_name merchantname");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style adds style id, name and x_price to the merchant columns.
                    sql.AppendLine(",mc.merchantid,mc.s_name merchantname,s.styleid,s.s_name stylename,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style only: s.styleid is a key here, so the style detail columns add no
                    // further split.
                    sql.AppendLine(",s.styleid,s.s_name stylename,s.x_price");
                }
                // Each style detail column in this list must also appear in the GROUP BY that
                // follows. These columns come from the style, so they do not split a group that is
                // already keyed by style. When the grouping has no style key, each distinct style
                // becomes its own row.
                sql.AppendLine(@",SUM(a.fh_nums) fh_nums
                ,SUM(a.fh_money) fh_money
  ,SUM(a.th_nums) th_nums
  ,SUM(a.th_money) th_money
  ,SUM(a.jf_nums) jf_nums
  ,SUM(a.jf_money) jf_money
  ,MAX(a.fh_discount) fh_discount
  ,MAX(a.th_discount) th_discount
  ,MAX(a.fh_x_price) fh_x_price
  ,MAX(a.th_x_price) th_x_price
  ,lksub.code brand_code
  ,lksub.name brand_name
  ,s.helpid
  ,s.j_price
  ,s.j_cost
  ,s.h_cost
  ,s.unit
  ,s.comment
  ,s.st_year
  ,s.st_month
  ,s.st_dl
  ,s.st_xl
  ,s.st_cloth
  ,s.st_xz
  ,s.st_type
  ,s.st_sex
  ,s.st_pitch
  ,s.st_patern
  ,s.st_bd
  ,s.st_selltype
  ,s.st_form
  ,s.st_stylist
  ,s.st_price
INTO @@temptable
FROM #table_allsums a
   , dbo.b_clothing clt (NOLOCK)
   , dbo.b_style s(NOLOCK)
   , dbo.b_color cl(NOLOCK)
   , dbo.b_size sz(NOLOCK)
   , dbo.b_depot dp(NOLOCK)
   , dbo.b_looksub lksub(NOLOCK)
   , dbo.b_merchant mc(NOLOCK)
WHERE a.clothing_id = clt.id
      AND clt.style_id = s.id
      AND clt.color_id = cl.id
      AND clt.size_id = sz.id
      AND a.setdepot_id = dp.id
      AND dp.merchant_id = mc.id
      AND s.brand_id = lksub.id
      AND(
          a.fh_nums != 0
          OR a.th_nums != 0
          OR a.jf_nums != 0
      )
GROUP BY a.code,a.bill_type");
                // Unlike QueryInfo, the store fragments here list each column once. The grouping
                // is still the same.
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Store grouping lists merchant id and name and store id and name, each once.
                    sql.AppendLine(",mc.merchantid,mc.s_name,dp.depotid,dp.s_name");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style grouping adds style id, name and x_price.
                    sql.AppendLine(",mc.merchantid,mc.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour grouping adds colour id and name to the store plus style
                    // key.
                    sql.AppendLine(",mc.merchantid,mc.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price,cl.colorid,cl.colorname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size grouping ends with sizeid, sizename and showorder.
                    sql.AppendLine(",mc.merchantid,mc.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price,cl.colorid,cl.colorname,sz.sizeid,sz.sizename,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant grouping uses merchant id and name. The detail columns appended
                    // next can still split a merchant into one row per distinct style detail.
                    sql.AppendLine(",mc.merchantid,mc.s_name");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style grouping uses merchant id and name with style id, name
                    // and x_price.
                    sql.AppendLine(",mc.merchantid,mc.s_name,s.styleid,s.s_name,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style grouping uses style id, name and x_price.
                    sql.AppendLine(",s.styleid,s.s_name,s.x_price");
                }
                // The style and brand columns are appended after the summary columns, so they must
                // follow whichever summary fragment was chosen above.
                sql.AppendLine(@",lksub.code,lksub.name,s.helpid,s.j_price,s.j_cost,s.h_cost,s.unit,s.comment,s.st_year
       ,s.st_month,s.st_dl,s.st_xl,s.st_cloth,s.st_xz,s.st_type,s.st_sex,s.st_pitch,s.st_patern,s.st_bd,s.st_selltype
       ,s.st_form,s.st_stylist,s.st_price
ORDER BY a.code,a.bill_type");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Here ORDER BY starts with a.code and a.bill_type, just as the ROW_NUMBER
                    // window does. xuhao therefore rises down the output, except among rows that
                    // tie on every sort key.
                    sql.AppendLine(",mc.merchantid,dp.depotid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style order sorts by code, type, merchant id, store id and style
                    // id.
                    sql.AppendLine(",mc.merchantid,dp.depotid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour order adds colour id after style id.
                    sql.AppendLine(",mc.merchantid,dp.depotid,s.styleid,cl.colorid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size order ends with sz.showorder.
                    sql.AppendLine(",mc.merchantid,dp.depotid,s.styleid,cl.colorid,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant order sorts by code, type and merchant id. Rows that differ only in
                    // style detail tie on these keys.
                    sql.AppendLine(",mc.merchantid");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style order sorts by code, type, merchant id and style id.
                    sql.AppendLine(",mc.merchantid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style order sorts by code, type and style id.
                    sql.AppendLine(",s.styleid");
                }
            }
            else
            {
                // Netting branch with brand detail. The FULL JOIN merge is the same as in
                // QueryInfo.
                sql.AppendLine(@"SELECT ISNULL(f.clothing_id, s.clothing_id) clothing_id ,
                                    ISNULL(f.setdepot_id, s.depot_id) setdepot_id ,
                                    s.depot_id ,
                                    SUM(f.fh_nums) fh_nums ,
                                    CAST(SUM(f.fh_money) AS NUMERIC(18, 6)) fh_money ,
                                    SUM(s.th_nums) th_nums ,
                                    CAST(SUM(s.th_money) AS NUMERIC(18, 6)) th_money ,
                                    SUM(ISNULL(f.jf_nums, 0) + ISNULL(s.jf_nums, 0)) jf_nums ,
                                    CAST(SUM(ISNULL(f.jf_money, 0) + ISNULL(s.jf_money, 0)) AS NUMERIC(18, 6)) jf_money,
                                    CAST(MAX(ISNULL(f.fh_discount, 0)) AS NUMERIC(18, 6)) fh_discount ,
									CAST(MAX(ISNULL(s.th_discount, 0)) AS NUMERIC(18, 6)) th_discount ,
                                    CAST(MAX(ISNULL(f.fh_x_price, 0)) AS NUMERIC(18, 6)) fh_x_price ,
									CAST(MAX(ISNULL(s.th_x_price, 0)) AS NUMERIC(18, 6)) th_x_price 
                            INTO    #table_allsums
                            FROM    ( SELECT    a.clothing_id ,
                                                a.setdepot_id ,
                                                SUM(a.fh_nums) fh_nums ,
                                                SUM(a.fh_money) fh_money ,
                                                SUM(a.th_nums) th_nums ,
                                                SUM(a.th_money) th_money ,
                                                SUM(a.jf_nums) jf_nums ,
                                                SUM(a.jf_money) jf_money,
                                                MAX(a.fh_discount) fh_discount ,
                                                MAX(a.th_discount) th_discount,
                                                MAX(a.fh_x_price) fh_x_price ,
                                                MAX(a.th_x_price) th_x_price
                                        FROM      #table_num a
                                        WHERE     a.d_type = 1
                                        GROUP BY  a.clothing_id ,
                                                a.setdepot_id
                                    ) f
                                    FULL JOIN ( SELECT  a.clothing_id ,
                                                        a.depot_id ,
                                                        SUM(a.fh_nums) fh_nums ,
                                                        SUM(a.fh_money) fh_money ,
                                                        SUM(a.th_nums) th_nums ,
                                                        SUM(a.th_money) th_money ,
                                                        SUM(a.jf_nums) jf_nums ,
                                                        SUM(a.jf_money) jf_money,
                                                        MAX(a.fh_discount) fh_discount ,
                                                        MAX(a.th_discount) th_discount ,
                                                        MAX(a.fh_x_price) fh_x_price ,
                                                        MAX(a.th_x_price) th_x_price
                                                FROM    #table_num a
                                                WHERE   a.d_type = 2
                                                GROUP BY a.clothing_id ,
                                                        a.depot_id
                                                ) s ON f.clothing_id = s.clothing_id
                                                        AND f.setdepot_id = s.depot_id
                            GROUP BY f.clothing_id ,
                                    s.clothing_id ,
                                    f.setdepot_id ,
                                    s.depot_id;
       
SELECT ROW_NUMBER() OVER (ORDER BY ");
                // In this branch, ORDER BY has no leading columns. If filter_summary matches none
                // of the options, the batch will not parse.
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Netting numbering for the store option sorts by merchant id and store id,
                    // with no leading comma.
                    sql.AppendLine("mc.merchantid,dp.depotid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style numbering sorts by merchant, store and style id.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour numbering adds colour id.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid,cl.colorid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size numbering ends with sz.showorder.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid,cl.colorid,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant numbering sorts by merchant id only. Rows that differ in style
                    // detail share this key, so their relative numbers are not fixed.
                    sql.AppendLine("mc.merchantid");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style numbering sorts by merchant id, then style id.
                    sql.AppendLine("mc.merchantid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style numbering sorts by style id only.
                    sql.AppendLine("s.styleid");
                }
                // Closes the window. The netting #table_allsums has no bill columns to add here.
                sql.AppendLine(") AS xuhao");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Store option selects merchant and store ids and names. The depot name uses
                    // AS here, which changes nothing.
                    sql.AppendLine(",mc.merchantid,mc.s_name merchantname,dp.depotid,dp.s_name AS depotname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style adds style id, name and x_price.
                    sql.AppendLine(",mc.merchantid,mc.s_name merchantname,dp.depotid,dp.s_name AS depotname,s.styleid,s.s_name stylename,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour adds colour id and name.
                    sql.AppendLine(",mc.merchantid,mc.s_name merchantname,dp.depotid,dp.s_name AS depotname,s.styleid,s.s_name stylename,s.x_price,cl.colorid,cl.colorname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size adds sizeid and sizename.
                    sql.AppendLine(",mc.merchantid,mc.s_name merchantname,dp.depotid,dp.s_name AS depotname,s.styleid,s.s_name stylename,s.x_price,cl.colorid,cl.colorname,sz.sizeid,sz.sizename");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant only: all stores are summed into the merchant, split only by the
                    // brand and style detail columns.
                    sql.AppendLine(",mc.merchantid,mc.s_name merchantname");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style adds style id, name and x_price.
                    sql.AppendLine(",mc.merchantid,mc.s_name merchantname,s.styleid,s.s_name stylename,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style only selects style id, name and x_price.
                    sql.AppendLine(",s.styleid,s.s_name stylename,s.x_price");
                }
                // The brand and style columns follow the aggregates in the select list, and the
                // same columns follow the summary fragment in GROUP BY. A new detail column must
                // be added in both places. b_looksub is joined through s.brand_id for every
                // option.
                sql.AppendLine(@",SUM(a.fh_nums) AS fh_nums,SUM(a.fh_money) AS fh_money,SUM(a.th_nums) AS th_nums,SUM(a.th_money) AS th_money,SUM(a.jf_nums) AS jf_nums,SUM(a.jf_money) AS jf_money,MAX(a.fh_discount) AS fh_discount,MAX(a.th_discount) AS th_discount,MAX(a.fh_x_price) AS fh_x_price,MAX(a.th_x_price) AS th_x_price,lksub.code AS brand_code,lksub.name AS brand_name,s.helpid  ,s.j_price,s.j_cost,s.h_cost,s.unit,s.comment,s.st_year,s.st_month,s.st_dl,s.st_xl,s.st_cloth,s.st_xz,s.st_type,s.st_sex,s.st_pitch,s.st_patern,s.st_bd,s.st_selltype,s.st_form,s.st_stylist,s.st_price
INTO @@temptable
FROM #table_allsums a
   , dbo.b_clothing clt (NOLOCK)
   , dbo.b_style s(NOLOCK)
   , dbo.b_color cl(NOLOCK)
   , dbo.b_size sz(NOLOCK)
   , dbo.b_depot dp(NOLOCK)
   , dbo.b_looksub lksub(NOLOCK)
   , dbo.b_merchant mc(NOLOCK)
WHERE a.clothing_id = clt.id
      AND clt.style_id = s.id
      AND clt.color_id = cl.id
      AND clt.size_id = sz.id
      AND a.setdepot_id = dp.id
      AND dp.merchant_id = mc.id
      AND s.brand_id = lksub.id
      AND(
          a.fh_nums != 0
          OR a.th_nums != 0
          OR a.jf_nums != 0
      )
GROUP BY");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Store grouping uses merchant and store ids and names, with no leading comma
                    // after the bare keyword.
                    sql.AppendLine("mc.merchantid,mc.s_name,dp.depotid,dp.s_name");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style grouping adds style id, name and x_price.
                    sql.AppendLine("mc.merchantid,mc.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour grouping adds colour id and name.
                    sql.AppendLine("mc.merchantid,mc.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price,cl.colorid,cl.colorname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size grouping ends with sizeid, sizename and showorder.
                    sql.AppendLine("mc.merchantid,mc.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price,cl.colorid,cl.colorname,sz.sizeid,sz.sizename,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant grouping uses merchant id and name.
                    sql.AppendLine("mc.merchantid,mc.s_name");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style grouping adds style id, name and x_price.
                    sql.AppendLine("mc.merchantid,mc.s_name,s.styleid,s.s_name,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style grouping uses style id, name and x_price.
                    sql.AppendLine("s.styleid,s.s_name,s.x_price");
                }
                // This list must match the style and brand columns that are selected above.
                sql.AppendLine(@",lksub.code,lksub.name,s.helpid,s.j_price,s.j_cost,s.h_cost,s.unit,s.comment,s.st_year,s.st_month,s.st_dl,s.st_xl,s.st_cloth,s.st_xz,s.st_type,s.st_sex,s.st_pitch,s.st_patern,s.st_bd,s.st_selltype,s.st_form,s.st_stylist,s.st_price
ORDER BY");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Store order sorts by merchant id and store id, the same keys as this
                    // option's xuhao window.
                    sql.AppendLine("mc.merchantid,dp.depotid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style order sorts by merchant, store and style id.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour order adds colour id.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid,cl.colorid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size order ends with sz.showorder.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid,cl.colorid,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant order sorts by merchant id only.
                    sql.AppendLine("mc.merchantid");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style order sorts by merchant id, then style id.
                    sql.AppendLine("mc.merchantid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style order sorts by style id only.
                    sql.AppendLine("s.styleid");
                }
            }
            #endregion

            // Both dates are bound for every insert that was appended. The same two parameter
            // names appear in each WHERE clause.
            sql.Execute(new
            {
                filter_begdate = param.Get("filter_begdate").Value,
                filter_enddate = param.Get("filter_enddate").Value
            });
            // Returns the name of the table that the batch wrote its output rows into.
            return sql.TableName;
        }


        /// <summary>
        /// 发货/退货汇总（金额）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QuerymoneyInfo_StyleAll(DbReport db, CloudParamEntity param)
        {
            // This is QuerymoneyInfo with brand and style detail columns added. It joins only
            // clothing, style, store, brand and merchant, so colour and size records are not
            // required.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            sql.AddPowerDepot(param); // 过滤店铺权限
            sql.AddPowerStyle(param);

            // When set, rows stay split by bill code, bill type and merchant. When not set, they
            // are netted per merchant. The brand and style detail columns are added in both cases.
            bool byBillType = param.Get("filter_billtype").ToBool(); //类型

            #region 过滤语句


            // Same amount layout as QuerymoneyInfo: three price amounts for each of the ship,
            // return and net sides, plus d_type. There are no discount columns.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#table_num') <> 0 DROP TABLE #table_num; 
IF OBJECT_ID('tempdb..#table_allsums') <> 0 DROP TABLE #table_allsums; 

CREATE TABLE #table_num
(
    id VARCHAR(50),
    code VARCHAR(50),
    bill_type VARCHAR(50),
    clothing_id VARCHAR(50),
    setdepot_id VARCHAR(50),
    depot_id VARCHAR(50),
    fh_nums NUMERIC,
    fh_j_price NUMERIC(18, 6),
    fh_x_price NUMERIC(18, 6),
    fh_s_price NUMERIC(18, 6),
    th_nums NUMERIC,
    th_j_price NUMERIC(18, 6),
    th_x_price NUMERIC(18, 6),
    th_s_price NUMERIC(18, 6),
    jf_nums NUMERIC,
    jf_j_price NUMERIC(18, 6),
    jf_x_price NUMERIC(18, 6),
    jf_s_price NUMERIC(18, 6),
    d_type INT
);");
            //发货单（按收货方  发 收）
            sql.AppendLine(@"
--发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,fh_nums,fh_j_price,fh_x_price,fh_s_price,jf_nums,jf_j_price,jf_x_price,jf_s_price,d_type)
SELECT s.id ,
       s.code ,
       '发货单' bill_type ,
       ssub.clothing_id ,
       s.depot_id ,
       SUM(ssub.nums) fh_nums ,
       SUM(ssub.nums * ssub.j_price) fh_j_price ,
       SUM(ssub.nums * ssub.x_price) fh_x_price ,
       SUM(ssub.nums * ssub.s_price) fh_s_price ,
       SUM(ISNULL(ssub.nums, 0)) jf_nums ,
       SUM(ISNULL(ssub.nums, 0) * ISNULL(ssub.j_price, 0)) jf_j_price ,
       SUM(ISNULL(ssub.nums, 0) * ISNULL(ssub.x_price, 0)) jf_x_price ,
       SUM(ISNULL(ssub.nums, 0) * ISNULL(ssub.s_price, 0)) jf_s_price ,
       1
FROM dbo.u_sell AS s (NOLOCK),
     dbo.u_sellsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY s.id,s.code,ssub.clothing_id,s.depot_id;");

            // Return insert. All three price amounts are written positively to th_ and negatively
            // to jf_. For example, 3 pieces at a j_price of 40 store th_j_price 120 and jf_j_price
            // -120.
            sql.AppendLine(@"
--退货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,th_nums,th_j_price,th_x_price,th_s_price,jf_nums,jf_j_price,jf_x_price,jf_s_price,d_type)
SELECT  ois.id ,
        ois.code ,
        '退货单' bill_type ,
        oissub.clothing_id ,
        ois.setdepot_id ,
        SUM(ISNULL(oissub.nums, 0)) th_nums ,
        SUM(ISNULL(oissub.nums, 0) * oissub.j_price) th_j_price ,
        SUM(ISNULL(oissub.nums, 0) * oissub.x_price) th_x_price ,
        SUM(ISNULL(oissub.nums, 0) * oissub.s_price) th_s_price ,
        SUM(-1 * ISNULL(oissub.nums, 0)) jf_nums ,
        SUM(-1 * ISNULL(oissub.nums, 0) * ISNULL(oissub.j_price, 0)) jf_j_price ,
        SUM(-1 * ISNULL(oissub.nums, 0) * ISNULL(oissub.x_price, 0)) jf_x_price ,
        SUM(-1 * ISNULL(oissub.nums, 0) * ISNULL(oissub.s_price, 0)) jf_s_price ,
        2 d_type
FROM    dbo.u_outindent AS ois (NOLOCK),
        dbo.u_outindentsub AS oissub (NOLOCK),
        dbo.b_clothing AS clt (NOLOCK),
        #dpt AS dpt ,
        #sty AS sty
WHERE   ois.id = oissub.code
        AND oissub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND ois.setdepot_id = dpt.id
        AND ois.sure > 0
        AND ois.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY ois.id,ois.code,oissub.clothing_id,ois.setdepot_id;");

            // The cross-region ship half reads j_price directly but get_x_price and get_s_price
            // for the other two amounts, as in QuerymoneyInfo.
            sql.AppendLine(@"
--跨区调拨发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,fh_nums,fh_j_price,fh_x_price,fh_s_price,jf_nums,jf_j_price,jf_x_price,jf_s_price,d_type)
SELECT  ms.id ,
        ms.code ,
        '跨区调拨发货单(发)' bill_type ,
        mssub.clothing_id ,
        ms.depot_id ,
        SUM(mssub.nums) fh_nums ,
        SUM(mssub.nums * mssub.j_price) fh_j_price ,
        SUM(mssub.nums * mssub.get_x_price) fh_x_price ,
        SUM(mssub.nums * mssub.get_s_price) fh_s_price ,
        SUM(ISNULL(mssub.nums, 0)) jf_nums ,
        SUM(ISNULL(mssub.nums, 0) * ISNULL(mssub.j_price, 0)) jf_j_price ,
        SUM(ISNULL(mssub.nums, 0) * ISNULL(mssub.get_x_price, 0)) jf_x_price ,
        SUM(ISNULL(mssub.nums, 0) * ISNULL(mssub.get_s_price, 0)) jf_s_price ,
        1 d_type
FROM    dbo.u_msell AS ms (NOLOCK),
        dbo.u_msellsub AS mssub (NOLOCK),
        dbo.b_clothing AS clt (NOLOCK),
        #dpt AS dpt ,
        #sty AS sty
WHERE   ms.id = mssub.code
        AND mssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND ms.depot_id = dpt.id
        AND ms.sure > 0
        AND ms.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY ms.id,ms.code,mssub.clothing_id,ms.depot_id;");
            // The cross-region return half reads all three prices directly from u_msellsub.
            sql.AppendLine(@"
--跨区调拨发货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,th_nums,th_j_price,th_x_price,th_s_price,jf_nums,jf_j_price,jf_x_price,jf_s_price,d_type)
SELECT  ms.id ,
        ms.code ,
        '跨区调拨发货单(退)' bill_type ,
        mssub.clothing_id ,
        ms.setdepot_id ,
        SUM(ISNULL(mssub.nums, 0)) th_nums ,
        SUM(ISNULL(mssub.nums, 0) * mssub.j_price) th_j_price ,
        SUM(ISNULL(mssub.nums, 0) * mssub.x_price) th_x_price ,
        SUM(ISNULL(mssub.nums, 0) * mssub.s_price) th_s_price ,
        SUM(-1 * ISNULL(mssub.nums, 0)) jf_nums ,
        SUM(-1 * ISNULL(mssub.nums, 0) * ISNULL(mssub.j_price, 0)) jf_j_price ,
        SUM(-1 * ISNULL(mssub.nums, 0) * ISNULL(mssub.x_price, 0)) jf_x_price ,
        SUM(-1 * ISNULL(mssub.nums, 0) * ISNULL(mssub.s_price, 0)) jf_s_price ,
        2 d_type
FROM    dbo.u_msell AS ms (NOLOCK),
        dbo.u_msellsub AS mssub (NOLOCK),
        dbo.b_clothing AS clt (NOLOCK),
        #dpt AS dpt ,
        #sty AS sty
WHERE   ms.id = mssub.code
        AND mssub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND ms.setdepot_id = dpt.id
        AND ms.sure > 0
        AND ms.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY ms.id,ms.code,mssub.clothing_id,ms.setdepot_id;");

            if (param.Get("filter_move").ToBool()) //同区调拨发货单
            {
                // Ship half of a same-region move, priced from u_movesub's plain j_price, x_price
                // and s_price.
                sql.AppendLine(@"
--同区调拨发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,fh_nums,fh_j_price,fh_x_price,fh_s_price,jf_nums,jf_j_price,jf_x_price,jf_s_price,d_type)
SELECT m.id ,
       m.code ,
       '同区调拨发货单(发)' AS bill_type ,
       sub.clothing_id ,
       m.depot_id ,
       SUM(sub.nums) AS fh_nums ,
       SUM(sub.nums * sub.j_price) AS fh_j_price ,
       SUM(sub.nums * sub.x_price) AS fh_x_price ,
       SUM(sub.nums * sub.s_price) AS fh_s_price ,
       SUM(ISNULL(sub.nums, 0)) AS jf_nums ,
       SUM(ISNULL(sub.nums, 0) * ISNULL(sub.j_price, 0)) AS jf_j_price ,
       SUM(ISNULL(sub.nums, 0) * ISNULL(sub.x_price, 0)) AS jf_x_price ,
       SUM(ISNULL(sub.nums, 0) * ISNULL(sub.s_price, 0)) AS jf_s_price ,
       1 AS d_type
FROM dbo.u_move AS m (NOLOCK),
     dbo.u_movesub AS sub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt AS dpt ,
     #sty AS sty
WHERE m.id = sub.code
      AND sub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND m.depot_id = dpt.id
      AND m.sure > 0
      AND m.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY m.id,m.code,sub.clothing_id,m.depot_id;");
            }
            if (param.Get("filter_move").ToBool()) //同区调拨发货单
            {
                // Return half of the same move. Its jf_ amounts cancel the ship half's when both
                // stores fall in one output group.
                sql.AppendLine(@"
--同区调拨发货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,th_nums,th_j_price,th_x_price,th_s_price,jf_nums,jf_j_price,jf_x_price,jf_s_price,d_type)
SELECT m.id ,
       m.code ,
       '同区调拨发货单(退)' AS bill_type ,
       sub.clothing_id ,
       m.setdepot_id ,
       SUM(ISNULL(sub.nums, 0)) AS th_nums ,
       SUM(ISNULL(sub.nums, 0) * sub.j_price) AS th_j_price ,
       SUM(ISNULL(sub.nums, 0) * sub.x_price) AS th_x_price ,
       SUM(ISNULL(sub.nums, 0) * sub.s_price) AS th_s_price ,
       SUM(-1 * ISNULL(sub.nums, 0)) AS jf_nums ,
       SUM(-1 * ISNULL(sub.nums, 0) * ISNULL(sub.j_price, 0)) AS jf_j_price ,
       SUM(-1 * ISNULL(sub.nums, 0) * ISNULL(sub.x_price, 0)) AS jf_x_price ,
       SUM(-1 * ISNULL(sub.nums, 0) * ISNULL(sub.s_price, 0)) AS jf_s_price ,
       2 AS d_type
FROM dbo.u_move AS m (NOLOCK),
     dbo.u_movesub AS sub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt AS dpt ,
     #sty AS sty
WHERE m.id = sub.code
      AND sub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND m.setdepot_id = dpt.id
      AND m.sure > 0
      AND m.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY m.id,m.code,sub.clothing_id,m.setdepot_id;");
            }

            // Bill-type branch. The #table_allsums step is the same as in QuerymoneyInfo, and it
            // too ends without a semicolon before the output SELECT.
            if (byBillType)
            {
                // Bill-type branch. The rows are grouped per bill, bill type and settlement party,
                // with the style detail columns added.
                sql.AppendLine(@"SELECT  f.code ,
                                    f.bill_type ,
                                    f.clothing_id ,
                                    ISNULL(f.setdepot_id, f.depot_id) setdepot_id ,
                                    SUM(f.fh_nums) fh_nums ,
                                    CAST(SUM(f.fh_j_price) AS NUMERIC(18, 6)) fh_j_price ,
                                    CAST(SUM(f.fh_x_price) AS NUMERIC(18, 6)) fh_x_price ,
                                    CAST(SUM(f.fh_s_price) AS NUMERIC(18, 6)) fh_s_price ,
                                    SUM(f.th_nums) th_nums ,
                                    CAST(SUM(f.th_j_price) AS NUMERIC(18, 6)) th_j_price ,
                                    CAST(SUM(f.th_x_price) AS NUMERIC(18, 6)) th_x_price ,
                                    CAST(SUM(f.th_s_price) AS NUMERIC(18, 6)) th_s_price ,
                                    SUM(ISNULL(f.jf_nums, 0)) jf_nums ,
                                    CAST(SUM(ISNULL(f.jf_j_price, 0)) AS NUMERIC(18, 6)) jf_j_price,
                                    CAST(SUM(ISNULL(f.jf_x_price, 0)) AS NUMERIC(18, 6)) jf_x_price,
                                    CAST(SUM(ISNULL(f.jf_s_price, 0)) AS NUMERIC(18, 6)) jf_s_price
                            INTO    #table_allsums
                            FROM    ( SELECT    a.id ,
                                                a.code ,
                                                a.bill_type ,
                                                a.clothing_id ,
                                                a.setdepot_id ,
                                                a.depot_id ,
                                                SUM(a.fh_nums) fh_nums ,
                                                SUM(a.fh_j_price) fh_j_price ,
                                                SUM(a.fh_x_price) fh_x_price ,
                                                SUM(a.fh_s_price) fh_s_price ,
                                                SUM(a.th_nums) th_nums ,
                                                SUM(a.th_j_price) th_j_price ,
                                                SUM(a.th_x_price) th_x_price ,
                                                SUM(a.th_s_price) th_s_price ,
                                                SUM(a.jf_nums) jf_nums ,
                                                SUM(a.jf_j_price) jf_j_price,
                                                SUM(a.jf_x_price) jf_x_price,
                                                SUM(a.jf_s_price) jf_s_price
                                      FROM      #table_num a
                                      GROUP BY  a.id ,
                                                a.code ,
                                                a.bill_type ,
                                                a.clothing_id ,
                                                a.setdepot_id ,
                                                a.depot_id
                                    ) f
                            GROUP BY f.code ,
                                    f.bill_type ,
                                    f.clothing_id ,
                                    f.setdepot_id ,
                                    f.depot_id
       
SELECT
    ROW_NUMBER() OVER (ORDER BY a.code,a.bill_type,mc.merchantid) AS xuhao,a.code,a.bill_type,mc.merchantid,mc.s_name merchantname");
                // The style columns join the grouping, so a settlement party with several styles
                // produces one row per style.
                sql.AppendLine(@"
,SUM(a.fh_nums) AS fh_nums
,SUM(a.fh_j_price) AS fh_j_price
,SUM(a.fh_x_price) AS fh_x_price
,SUM(a.fh_s_price) AS fh_s_price
,SUM(a.th_nums) th_nums
,SUM(a.th_j_price) th_j_price
,SUM(a.th_x_price) th_x_price
,SUM(a.th_s_price) th_s_price
,SUM(a.jf_nums) jf_nums
,SUM(a.jf_j_price) jf_j_price
,SUM(a.jf_x_price) jf_x_price
,SUM(a.jf_s_price) jf_s_price
  ,lksub.code brand_code
  ,lksub.name brand_name
  ,s.helpid
  ,s.j_price
  ,s.j_cost
  ,s.h_cost
  ,s.unit
  ,s.comment
  ,s.st_year
  ,s.st_month
  ,s.st_dl
  ,s.st_xl
  ,s.st_cloth
  ,s.st_xz
  ,s.st_type
  ,s.st_sex
  ,s.st_pitch
  ,s.st_patern
  ,s.st_bd
  ,s.st_selltype
  ,s.st_form
  ,s.st_stylist
  ,s.st_price
INTO @@temptable
FROM #table_allsums a
   , dbo.b_clothing clt (NOLOCK)
   , dbo.b_style s(NOLOCK)
   , dbo.b_depot dp(NOLOCK)
   , dbo.b_looksub lksub(NOLOCK)
   , dbo.b_merchant mc(NOLOCK)
WHERE a.clothing_id = clt.id
      AND clt.style_id = s.id
      AND a.setdepot_id = dp.id
      AND dp.merchant_id = mc.id
      AND s.brand_id = lksub.id
      AND(
          a.fh_nums != 0
          OR a.th_nums != 0
          OR a.jf_nums != 0
      )
GROUP BY a.code,a.bill_type,mc.merchantid,mc.s_name");
                // The brand and style columns extend the fixed key of bill code, bill type and
                // merchant. s.styleid itself is not in this list, so two styles with equal values
                // in every listed column share one row.
                sql.AppendLine(@",lksub.code,lksub.name,s.helpid,s.j_price,s.j_cost,s.h_cost,s.unit,s.comment,s.st_year
       ,s.st_month,s.st_dl,s.st_xl,s.st_cloth,s.st_xz,s.st_type,s.st_sex,s.st_pitch,s.st_patern,s.st_bd,s.st_selltype
       ,s.st_form,s.st_stylist,s.st_price
ORDER BY a.code,a.bill_type,mc.merchantid");
            }
            else
            {
                // Netting branch. The output has one row per settlement party and style detail
                // combination.
                sql.AppendLine(@"
SELECT  ISNULL(f.clothing_id, s.clothing_id) clothing_id ,
        ISNULL(f.setdepot_id, s.depot_id) setdepot_id ,
        s.depot_id ,
        SUM(f.fh_nums) fh_nums ,
        CAST(SUM(f.fh_j_price) AS NUMERIC(18, 6)) fh_j_price ,
        CAST(SUM(f.fh_x_price) AS NUMERIC(18, 6)) fh_x_price ,
        CAST(SUM(f.fh_s_price) AS NUMERIC(18, 6)) fh_s_price ,
        SUM(s.th_nums) th_nums ,
        CAST(SUM(s.th_j_price) AS NUMERIC(18, 6)) th_j_price ,
        CAST(SUM(s.th_x_price) AS NUMERIC(18, 6)) th_x_price ,
        CAST(SUM(s.th_s_price) AS NUMERIC(18, 6)) th_s_price ,
        SUM(ISNULL(f.jf_nums, 0) + ISNULL(s.jf_nums, 0)) jf_nums ,
        CAST(SUM(ISNULL(f.jf_j_price, 0) + ISNULL(s.jf_j_price, 0)) AS NUMERIC(18,6)) jf_j_price,
        CAST(SUM(ISNULL(f.jf_x_price, 0) + ISNULL(s.jf_x_price, 0)) AS NUMERIC(18,6)) jf_x_price,
        CAST(SUM(ISNULL(f.jf_s_price, 0) + ISNULL(s.jf_s_price, 0)) AS NUMERIC(18,6)) jf_s_price
INTO    #table_allsums
FROM    (SELECT a.clothing_id ,
                a.setdepot_id ,
                SUM(a.fh_nums) fh_nums ,
                SUM(a.fh_j_price) fh_j_price ,
                SUM(a.fh_x_price) fh_x_price ,
                SUM(a.fh_s_price) fh_s_price ,
                SUM(a.th_nums) th_nums ,
                SUM(a.th_j_price) th_j_price ,
                SUM(a.th_x_price) th_x_price ,
                SUM(a.th_s_price) th_s_price ,
                SUM(a.jf_nums) jf_nums ,
                SUM(a.jf_j_price) jf_j_price ,
                SUM(a.jf_x_price) jf_x_price ,
                SUM(a.jf_s_price) jf_s_price 
            FROM #table_num a
            WHERE a.d_type = 1
            GROUP BY a.clothing_id,a.setdepot_id
        ) f
        FULL JOIN ( SELECT a.clothing_id ,
                            a.depot_id ,
                            SUM(a.fh_nums) fh_nums ,
                            SUM(a.fh_j_price) fh_j_price ,
                            SUM(a.fh_x_price) fh_x_price ,
                            SUM(a.fh_s_price) fh_s_price ,
                            SUM(a.th_nums) th_nums ,
                            SUM(a.th_j_price) th_j_price ,
                            SUM(a.th_x_price) th_x_price ,
                            SUM(a.th_s_price) th_s_price ,
                            SUM(a.jf_nums) jf_nums ,
                            SUM(a.jf_j_price) jf_j_price ,
                            SUM(a.jf_x_price) jf_x_price ,
                            SUM(a.jf_s_price) jf_s_price 
                    FROM #table_num a
                    WHERE a.d_type = 2
                    GROUP BY a.clothing_id,a.depot_id
                    ) s ON f.clothing_id = s.clothing_id AND f.setdepot_id = s.depot_id
GROUP BY f.clothing_id,s.clothing_id,f.setdepot_id,s.depot_id;
       
SELECT ROW_NUMBER() OVER (ORDER BY mc.merchantid) AS xuhao,mc.merchantid,mc.s_name merchantname");
                // The style detail columns here must match the GROUP BY list that is appended
                // next.
                sql.AppendLine(@"
  ,SUM(a.fh_nums) fh_nums
  ,SUM(a.fh_j_price) fh_j_price
  ,SUM(a.fh_x_price) fh_x_price
  ,SUM(a.fh_s_price) fh_s_price
  ,SUM(a.th_nums) th_nums
  ,SUM(a.th_j_price) th_j_price
  ,SUM(a.th_x_price) th_x_price
  ,SUM(a.th_s_price) th_s_price
  ,SUM(a.jf_nums) jf_nums
  ,SUM(a.jf_j_price) jf_j_price
  ,SUM(a.jf_x_price) jf_x_price
  ,SUM(a.jf_s_price) jf_s_price
,lksub.code AS brand_code,lksub.name AS brand_name,s.helpid,s.j_price,s.j_cost,s.h_cost,s.unit,s.comment,s.st_year,s.st_month,s.st_dl,s.st_xl,s.st_cloth,s.st_xz,s.st_type,s.st_sex,s.st_pitch,s.st_patern,s.st_bd,s.st_selltype,s.st_form,s.st_stylist,s.st_price
INTO @@temptable
FROM #table_allsums a
   , dbo.b_clothing clt (NOLOCK)
   , dbo.b_style s(NOLOCK)
   , dbo.b_depot dp(NOLOCK)
   , dbo.b_looksub lksub(NOLOCK)
   , dbo.b_merchant mc(NOLOCK)
WHERE a.clothing_id = clt.id
      AND clt.style_id = s.id
      AND a.setdepot_id = dp.id
      AND dp.merchant_id = mc.id
      AND s.brand_id = lksub.id
      AND(
          a.fh_nums != 0
          OR a.th_nums != 0
          OR a.jf_nums != 0
      )
GROUP BY mc.merchantid,mc.s_name");
                // In the netting branch the key is merchant id and name plus the brand and style
                // detail. As above, styles that agree on every listed column are added into the
                // same row.
                sql.AppendLine(@",lksub.code,lksub.name,s.helpid,s.j_price,s.j_cost,s.h_cost,s.unit,s.comment,s.st_year,s.st_month,s.st_dl,s.st_xl,s.st_cloth,s.st_xz,s.st_type,s.st_sex,s.st_pitch,s.st_patern,s.st_bd,s.st_selltype,s.st_form,s.st_stylist,s.st_price
ORDER BY mc.merchantid");
            }
            #endregion

            // Binds the begin and end dates used by every BETWEEN in the batch.
            sql.Execute(new
            {
                filter_begdate = param.Get("filter_begdate").Value,
                filter_enddate = param.Get("filter_enddate").Value
            });
            // Returns the output table name once Execute has been called.
            return sql.TableName;
        }


        /// <summary>
        /// 发货/退货汇总（金额）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string QueryMoneyInfo(DbReport db, CloudParamEntity param)
        {
            // This amount report uses the same netting and grouping as QueryInfo. It keeps both
            // fh_money and th_money, along with discount and x_price.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            sql.AddPowerDepot(param); // 过滤店铺权限
            sql.AddPowerStyle(param);

            // Chooses between the per-bill output, split by bill code and type, and the netted
            // output. Both use filter_summary for the rest of the key.
            bool byBillType = param.Get("filter_billtype").ToBool(); //类型

            #region 过滤语句


            // The shape of #table_num decides which columns the inserts below can fill. Any insert
            // column list must name columns that exist in this table.
            sql.AppendLine(@"
IF OBJECT_ID('tempdb..#table_num') <> 0 DROP TABLE #table_num; 
IF OBJECT_ID('tempdb..#table_allsums') <> 0 DROP TABLE #table_allsums; 

CREATE TABLE #table_num
(
    id VARCHAR(50),
    code VARCHAR(50),
    bill_type VARCHAR(50),
    clothing_id VARCHAR(50),
    setdepot_id VARCHAR(50),
    depot_id VARCHAR(50),
    fh_nums NUMERIC,
    fh_j_price_money NUMERIC(18, 6),
    fh_x_price_money NUMERIC(18, 6),
    fh_s_price_money NUMERIC(18, 6),
    fh_money NUMERIC(18, 6),
    th_nums NUMERIC,
    th_money NUMERIC(18, 6),
    jf_nums NUMERIC,
    jf_money NUMERIC(18, 6),
    d_type INT,
    fh_x_price NUMERIC(18, 6),
    th_x_price NUMERIC(18, 6),
    fh_discount NUMERIC(18, 6),
    th_discount NUMERIC(18, 6)
);");
            //发货单（按收货方  发 收）
            sql.AppendLine(@"
--发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,fh_nums,fh_money,jf_nums,jf_money,d_type,fh_discount,fh_x_price)
SELECT s.id ,
       s.code ,
       '发货单' bill_type ,
       ssub.clothing_id ,
       s.depot_id ,
       SUM(ssub.nums) fh_nums ,
       SUM(ssub.nums * ssub.s_price) fh_money ,
       SUM(ISNULL(ssub.nums, 0)) jf_nums ,
       SUM(ISNULL(ssub.nums, 0) * ISNULL(ssub.s_price, 0)) jf_money ,
       1,
       AVG(ssub.discount) fh_discount,
       AVG(ssub.x_price) AS fh_x_price
FROM dbo.u_sell AS s (NOLOCK),
     dbo.u_sellsub AS ssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt dpt ,
     #sty sty
WHERE s.id = ssub.code
      AND ssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND s.depot_id = dpt.id
      AND s.sure > 0
      AND s.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY s.id,s.code,ssub.clothing_id,s.depot_id;");

            // As in QueryInfo, th_money comes from s_price and only the jf_ columns are negated.
            // The final alias fh_x_price is positional, so the value fills th_x_price.
            sql.AppendLine(@"
--退货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,th_nums,th_money,jf_nums,jf_money,d_type,th_discount,th_x_price)
SELECT  ois.id ,
        ois.code ,
        '退货单' bill_type ,
        oissub.clothing_id ,
        ois.setdepot_id ,
        SUM(ISNULL(oissub.nums, 0)) th_nums ,
        SUM(ISNULL(oissub.nums, 0) * oissub.s_price) th_money ,
        SUM(-1 * ISNULL(oissub.nums, 0)) jf_nums ,
        SUM(-1 * ISNULL(oissub.nums, 0) * ISNULL(oissub.s_price, 0)) jf_money ,
        2 d_type,
        AVG(oissub.discount) th_discount,
        AVG(oissub.x_price) AS fh_x_price
FROM    dbo.u_outindent AS ois (NOLOCK),
        dbo.u_outindentsub AS oissub (NOLOCK),
        dbo.b_clothing AS clt (NOLOCK),
        #dpt AS dpt ,
        #sty AS sty
WHERE   ois.id = oissub.code
        AND oissub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND ois.setdepot_id = dpt.id
        AND ois.sure > 0
        AND ois.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY ois.id,ois.code,oissub.clothing_id,ois.setdepot_id;");

            // The ship half of a cross-region transfer prices fh_money with get_s_price. For
            // example, 5 pieces with a get_s_price of 60 add fh_money 300 and jf_money 300 to the
            // depot_id store.
            sql.AppendLine(@"
--跨区调拨发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,fh_nums,fh_money,jf_nums,jf_money,d_type,fh_discount,fh_x_price)
SELECT ms.id ,
       ms.code ,
       '跨区调拨发货单(发)' AS bill_type,
       mssub.clothing_id ,
       ms.depot_id ,
       SUM(mssub.nums) AS fh_nums ,
       SUM(mssub.nums * mssub.get_s_price) AS fh_money ,
       SUM(ISNULL(mssub.nums, 0)) AS jf_nums ,
       SUM(ISNULL(mssub.nums, 0) * ISNULL(mssub.get_s_price, 0)) AS jf_money ,
       1 AS d_type,
       AVG(mssub.get_discount) AS fh_discount,
       AVG(mssub.get_x_price) AS fh_x_price
FROM dbo.u_msell AS ms (NOLOCK),
     dbo.u_msellsub AS mssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt AS dpt ,
     #sty AS sty
WHERE ms.id = mssub.code
      AND mssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND ms.depot_id = dpt.id
      AND ms.sure > 0
      AND ms.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY ms.id,ms.code,mssub.clothing_id,ms.depot_id;");
            // The return half prices th_money with the plain s_price. Its last column fills
            // th_x_price by position.
            sql.AppendLine(@"
--跨区调拨发货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,th_nums,th_money,jf_nums,jf_money,d_type,th_discount,th_x_price)
SELECT ms.id ,
       ms.code ,
       '跨区调拨发货单(退)' AS bill_type ,
       mssub.clothing_id ,
       ms.setdepot_id ,
       SUM(ISNULL(mssub.nums, 0)) AS th_nums ,
       SUM(ISNULL(mssub.nums, 0) * mssub.s_price) AS th_money ,
       SUM(-1 * ISNULL(mssub.nums, 0)) AS jf_nums ,
       SUM(-1 * ISNULL(mssub.nums, 0) * ISNULL(mssub.s_price, 0)) AS jf_money ,
       2 AS d_type,
       AVG(mssub.discount) AS th_discount,
       AVG(mssub.x_price) AS fh_x_price
FROM dbo.u_msell AS ms (NOLOCK),
     dbo.u_msellsub AS mssub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt AS dpt ,
     #sty AS sty
WHERE ms.id = mssub.code
      AND mssub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND ms.setdepot_id = dpt.id
      AND ms.sure > 0
      AND ms.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY ms.id,ms.code,mssub.clothing_id,ms.setdepot_id;");

            if (param.Get("filter_move").ToBool()) //同区调拨发货单
            {
                // On the ship side of a same-region transfer, discount and x_price here come from
                // the get_ fields of u_movesub.
                sql.AppendLine(@"
--同区调拨发货单(按收货方 发)
INSERT INTO #table_num(id,code,bill_type,clothing_id,setdepot_id,fh_nums,fh_money,jf_nums,jf_money,d_type,fh_discount,fh_x_price)
SELECT m.id ,
       m.code ,
       '同区调拨发货单(发)' AS bill_type ,
       sub.clothing_id ,
       m.depot_id ,
       SUM(sub.nums) AS fh_nums ,
       SUM(sub.nums * sub.s_price) AS fh_money ,
       SUM(ISNULL(sub.nums, 0)) AS jf_nums ,
       SUM(ISNULL(sub.nums, 0) * ISNULL(sub.s_price, 0)) AS jf_money ,
       1 AS d_type,
       AVG(sub.get_discount) AS fh_discount,
       AVG(sub.get_x_price) AS fh_x_price
FROM dbo.u_move AS m (NOLOCK),
     dbo.u_movesub AS sub (NOLOCK),
     dbo.b_clothing AS clt (NOLOCK),
     #dpt AS dpt ,
     #sty AS sty
WHERE m.id = sub.code
      AND sub.clothing_id = clt.id
      AND clt.style_id = sty.id
      AND m.depot_id = dpt.id
      AND m.sure > 0
      AND m.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY m.id,m.code,sub.clothing_id,m.depot_id;");
            }
            if (param.Get("filter_move").ToBool()) //同区调拨发货单
            {
                // Return half of the same-region move. It keeps the plain discount and x_price
                // fields, while the ship half above reads the get_ fields.
                sql.AppendLine(@"
--同区调拨发货单(按发货方 退)
INSERT INTO #table_num(id,code,bill_type,clothing_id,depot_id,th_nums,th_money,jf_nums,jf_money,d_type,th_discount,th_x_price)
SELECT  m.id ,
        m.code ,
        '同区调拨发货单(退)' AS bill_type ,
        sub.clothing_id ,
        m.setdepot_id ,
        SUM(ISNULL(sub.nums, 0)) AS th_nums ,
        SUM(ISNULL(sub.nums, 0) * sub.s_price) AS th_money ,
        SUM(-1 * ISNULL(sub.nums, 0)) AS jf_nums ,
        SUM(-1 * ISNULL(sub.nums, 0) * ISNULL(sub.s_price, 0)) AS jf_money ,
        2 AS d_type,
        AVG(sub.discount) AS th_discount,
        AVG(sub.x_price) AS fh_x_price
FROM    dbo.u_move AS m (NOLOCK),
        dbo.u_movesub AS sub (NOLOCK),
        dbo.b_clothing AS clt (NOLOCK),
        #dpt AS dpt ,
        #sty AS sty
WHERE   m.id = sub.code
        AND sub.clothing_id = clt.id
        AND clt.style_id = sty.id
        AND m.setdepot_id = dpt.id
        AND m.sure > 0
        AND m.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY m.id,m.code,sub.clothing_id,m.setdepot_id;");
            }

            // The bill-type branch here matches QueryInfo, including the mapping of filter_summary
            // to columns.
            if (byBillType)
            {
                // The #table_allsums step for the bill-type branch. Each output row keeps bill
                // code, bill type, clothing item and the merged store before the filter_summary
                // grouping is applied.
                sql.AppendLine(@"
SELECT  f.code ,
        f.bill_type ,
        f.clothing_id ,
        ISNULL(f.setdepot_id, f.depot_id) setdepot_id ,
        SUM(f.fh_nums) fh_nums ,
        CAST(SUM(f.fh_money) AS NUMERIC(18, 6)) fh_money ,
        SUM(f.th_nums) th_nums ,
        CAST(SUM(f.th_money) AS NUMERIC(18, 6)) th_money ,
        SUM(ISNULL(f.jf_nums, 0)) jf_nums ,
        CAST(SUM(ISNULL(f.jf_money, 0)) AS NUMERIC(18, 6)) jf_money,
        CAST(MAX(ISNULL(f.fh_discount, 0)) AS NUMERIC(18, 6)) fh_discount ,
		CAST(MAX(ISNULL(f.th_discount, 0)) AS NUMERIC(18, 6)) th_discount ,
        CAST(MAX(ISNULL(f.fh_x_price, 0)) AS NUMERIC(18, 6)) fh_x_price ,
		CAST(MAX(ISNULL(f.th_x_price, 0)) AS NUMERIC(18, 6)) th_x_price 
INTO    #table_allsums
FROM    (SELECT a.id ,
                a.code ,
                a.bill_type ,
                a.clothing_id ,
                a.setdepot_id ,
                a.depot_id ,
                SUM(a.fh_nums) fh_nums ,
                SUM(a.fh_money) fh_money ,
                SUM(a.th_nums) th_nums ,
                SUM(a.th_money) th_money ,
                SUM(a.jf_nums) jf_nums ,
                SUM(a.jf_money) jf_money,
                MAX(a.fh_discount) fh_discount ,
                MAX(a.th_discount) th_discount ,
                MAX(a.fh_x_price) AS fh_x_price ,
                MAX(a.th_x_price) AS th_x_price 
           FROM #table_num a
           GROUP BY a.id,a.code,a.bill_type,a.clothing_id,a.setdepot_id,a.depot_id
        ) f
GROUP BY f.code,f.bill_type,f.clothing_id,f.setdepot_id,f.depot_id; 
       
SELECT
    ROW_NUMBER() OVER (ORDER BY a.code,a.bill_type");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Store option: the numbering follows bill code and type, then merchant and
                    // store id.
                    sql.AppendLine(",mc.merchantid,dp.depotid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style numbering adds style id.
                    sql.AppendLine(",mc.merchantid,dp.depotid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour numbering adds colour id.
                    sql.AppendLine(",mc.merchantid,dp.depotid,s.styleid,cl.colorid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size numbering ends with sz.showorder.
                    sql.AppendLine(",mc.merchantid,dp.depotid,s.styleid,cl.colorid,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant numbering adds merchant id only.
                    sql.AppendLine(",mc.merchantid");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style numbering adds merchant id, then style id.
                    sql.AppendLine(",mc.merchantid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style numbering adds style id only.
                    sql.AppendLine(",s.styleid");
                }
                // Bill code and type are output right after xuhao, and GROUP BY starts with them.
                sql.AppendLine(") AS xuhao,a.code,a.bill_type");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Store option selects merchant and store ids and names.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,dp.depotid,dp.s_name depotname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style adds style id, name and x_price.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,dp.depotid,dp.s_name depotname,s.styleid,s.s_name stylename,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour adds colour id and name.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,dp.depotid,dp.s_name depotname,s.styleid,s.s_name stylename,s.x_price,cl.colorid,cl.colorname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size adds sizeid and sizename, and sorts by showorder.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,dp.depotid,dp.s_name depotname,s.styleid,s.s_name AS stylename,s.x_price,cl.colorid,cl.colorname,sz.sizeid,sz.sizename");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant only selects merchant id and name.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style adds style id, name and x_price.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,s.styleid,s.s_name AS stylename,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style only selects style id, name and x_price.
                    sql.AppendLine(",s.styleid,s.s_name AS stylename,s.x_price");
                }
                // fh_money and th_money are summed per group, and discount and x_price take the
                // largest per-bill value. For example, bills with fh_money 300 and 200 and
                // discounts 0.8 and 0.9 give fh_money 500 and fh_discount 0.9.
                sql.AppendLine(@",SUM(a.fh_nums) AS fh_nums,SUM(a.fh_money) AS fh_money,SUM(a.th_nums) th_nums,SUM(a.th_money) th_money,SUM(a.jf_nums) jf_nums,SUM(a.jf_money) jf_money,MAX(a.fh_discount) fh_discount,MAX(a.th_discount) th_discount,MAX(a.fh_x_price) AS fh_x_price,MAX(a.th_x_price) AS th_x_price
INTO @@temptable
FROM #table_allsums a
   , dbo.b_clothing clt (NOLOCK)
   , dbo.b_style s (NOLOCK)
   , dbo.b_color cl (NOLOCK)
   , dbo.b_size sz (NOLOCK)
   , dbo.b_depot dp (NOLOCK)
   , dbo.b_merchant mc (NOLOCK)
WHERE a.clothing_id = clt.id
      AND clt.style_id = s.id
      AND clt.color_id = cl.id
      AND clt.size_id = sz.id
      AND a.setdepot_id = dp.id
      AND dp.merchant_id = mc.id
      AND (
          a.fh_nums != 0
          OR a.th_nums != 0
          OR a.jf_nums != 0
      )
GROUP BY a.code,a.bill_type");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Store grouping. The repeated store columns add no grouping level.
                    sql.AppendLine(",mc.merchantid,mc.s_name,dp.depotid,dp.s_name,dp.depotid,dp.s_name");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style grouping. The merchant and store columns appear twice, and
                    // the style id, name and x_price follow.
                    sql.AppendLine(",mc.merchantid,mc.s_name,dp.depotid,dp.s_name,mc.merchantid,mc.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour grouping adds colour id and name.
                    sql.AppendLine(",mc.merchantid,mc.s_name,dp.depotid,dp.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price,cl.colorid,cl.colorname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size grouping ends with sizeid, sizename and showorder.
                    sql.AppendLine(",mc.merchantid,mc.s_name,dp.depotid,dp.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price,cl.colorid,cl.colorname,sz.sizeid,sz.sizename,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant grouping uses merchant id and name.
                    sql.AppendLine(",mc.merchantid,mc.s_name");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style grouping adds style id, name and x_price.
                    sql.AppendLine(",mc.merchantid,mc.s_name,s.styleid,s.s_name,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style grouping uses style id, name and x_price.
                    sql.AppendLine(",s.styleid,s.s_name,s.x_price");
                }
                // In this branch the ORDER BY fragments carry no leading comma, while the GROUP BY
                // fragments above do.
                sql.AppendLine(@"ORDER BY");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Store order sorts by merchant id and store id. Bill code is not a sort key
                    // here.
                    sql.AppendLine("mc.merchantid,dp.depotid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style order sorts by merchant, store and style id.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour order adds colour id.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid,cl.colorid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size order ends with sz.showorder.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid,cl.colorid,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant order sorts by merchant id only.
                    sql.AppendLine("mc.merchantid");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style order sorts by merchant id, then style id.
                    sql.AppendLine("mc.merchantid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style order sorts by style id only.
                    sql.AppendLine("s.styleid");
                }
            }
            else
            {
                // The netting branch here matches QueryInfo. Shipment rows and return rows are
                // merged per clothing item and store before the final grouping.
                sql.AppendLine(@"
SELECT  ISNULL(f.clothing_id, s.clothing_id) clothing_id ,
        ISNULL(f.setdepot_id, s.depot_id) setdepot_id ,
        s.depot_id ,
        SUM(f.fh_nums) fh_nums ,
        CAST(SUM(f.fh_money) AS NUMERIC(18, 6)) fh_money ,
        SUM(s.th_nums) th_nums ,
        CAST(SUM(s.th_money) AS NUMERIC(18, 6)) th_money ,
        SUM(ISNULL(f.jf_nums, 0) + ISNULL(s.jf_nums, 0)) jf_nums ,
        CAST(SUM(ISNULL(f.jf_money, 0) + ISNULL(s.jf_money, 0)) AS NUMERIC(18, 6)) jf_money,
        CAST(MAX(ISNULL(f.fh_discount, 0)) AS NUMERIC(18, 6)) fh_discount ,
		CAST(MAX(ISNULL(s.th_discount, 0)) AS NUMERIC(18, 6)) th_discount ,
        CAST(MAX(ISNULL(f.fh_x_price, 0)) AS NUMERIC(18, 6)) fh_x_price ,
		CAST(MAX(ISNULL(s.th_x_price, 0)) AS NUMERIC(18, 6)) th_x_price 
INTO    #table_allsums
FROM    (SELECT a.clothing_id ,
                a.setdepot_id ,
                SUM(a.fh_nums) fh_nums ,
                SUM(a.fh_money) fh_money ,
                SUM(a.th_nums) th_nums ,
                SUM(a.th_money) th_money ,
                SUM(a.jf_nums) jf_nums ,
                SUM(a.jf_money) jf_money ,
                MAX(a.fh_discount) fh_discount ,
                MAX(a.th_discount) th_discount ,
                MAX(a.fh_x_price) fh_x_price ,
                MAX(a.th_x_price) th_x_price
            FROM #table_num a
            WHERE a.d_type = 1
            GROUP BY a.clothing_id,a.setdepot_id
        ) f
        FULL JOIN ( SELECT a.clothing_id ,
                            a.depot_id ,
                            SUM(a.fh_nums) fh_nums ,
                            SUM(a.fh_money) fh_money ,
                            SUM(a.th_nums) th_nums ,
                            SUM(a.th_money) th_money ,
                            SUM(a.jf_nums) jf_nums ,
                            SUM(a.jf_money) jf_money,
                            MAX(a.fh_discount) fh_discount ,
                            MAX(a.th_discount) th_discount ,
                            MAX(a.fh_x_price) fh_x_price ,
                            MAX(a.th_x_price) th_x_price
                    FROM #table_num a
                    WHERE a.d_type = 2
                    GROUP BY a.clothing_id,a.depot_id
                    ) s ON f.clothing_id = s.clothing_id AND f.setdepot_id = s.depot_id
GROUP BY f.clothing_id,s.clothing_id,f.setdepot_id,s.depot_id;

SELECT ROW_NUMBER() OVER (ORDER BY ");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Netting numbering for the store option uses merchant and store id, the same
                    // keys as the final ORDER BY.
                    sql.AppendLine("mc.merchantid,dp.depotid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style numbering sorts by merchant, store and style id.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour numbering adds colour id.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid,cl.colorid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size numbering ends with sz.showorder.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid,cl.colorid,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant numbering gives one number per merchant.
                    sql.AppendLine("mc.merchantid");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style numbering sorts by merchant id, then style id.
                    sql.AppendLine("mc.merchantid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style numbering sorts by style id only.
                    sql.AppendLine("s.styleid");
                }
                // Closes the window. The netted rows carry no bill columns.
                sql.AppendLine(") AS xuhao");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Store option gives one row per merchant and store.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,dp.depotid,dp.s_name depotname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style gives one row per merchant, store and style.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,dp.depotid,dp.s_name depotname,s.styleid,s.s_name stylename,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour adds colour id and name.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,dp.depotid,dp.s_name depotname,s.styleid,s.s_name stylename,s.x_price,cl.colorid,cl.colorname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size adds sizeid and sizename.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,dp.depotid,dp.s_name depotname,s.styleid,s.s_name AS stylename,s.x_price,cl.colorid,cl.colorname,sz.sizeid,sz.sizename");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant only: all stores and items of a merchant are summed into one row.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style gives one row per merchant and style.
                    sql.AppendLine(",mc.merchantid,mc.s_name AS merchantname,s.styleid,s.s_name AS stylename,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style only gives one row per style across all stores.
                    sql.AppendLine(",s.styleid,s.s_name AS stylename,s.x_price");
                }
                // Shipped totals come only from ship rows and returned totals only from return
                // rows, while the jf_ columns net both. For example, 10 shipped and 3 returned at
                // one store give fh_nums 10, th_nums 3 and jf_nums 7.
                sql.AppendLine(@",SUM(a.fh_nums) fh_nums
  ,SUM(a.fh_money) fh_money
  ,SUM(a.th_nums) th_nums
  ,SUM(a.th_money) th_money
  ,SUM(a.jf_nums) jf_nums
  ,SUM(a.jf_money) jf_money
  ,MAX(a.fh_discount) fh_discount
  ,MAX(a.th_discount) th_discount  
  ,MAX(a.fh_x_price) fh_x_price
  ,MAX(a.th_x_price) th_x_price
INTO @@temptable
FROM #table_allsums a
   , dbo.b_clothing clt (NOLOCK)
   , dbo.b_style s (NOLOCK)
   , dbo.b_color cl (NOLOCK)
   , dbo.b_size sz (NOLOCK)
   , dbo.b_depot dp (NOLOCK)
   , dbo.b_merchant mc (NOLOCK)
WHERE a.clothing_id = clt.id
      AND clt.style_id = s.id
      AND clt.color_id = cl.id
      AND clt.size_id = sz.id
      AND a.setdepot_id = dp.id
      AND dp.merchant_id = mc.id
      AND (
          a.fh_nums != 0
          OR a.th_nums != 0
          OR a.jf_nums != 0
      )
GROUP BY");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Store grouping with no leading comma. The repeated store columns add no
                    // grouping level.
                    sql.AppendLine("mc.merchantid,mc.s_name,dp.depotid,dp.s_name,dp.depotid,dp.s_name");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style grouping adds style id, name and x_price.
                    sql.AppendLine("mc.merchantid,mc.s_name,dp.depotid,dp.s_name,mc.merchantid,mc.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour grouping adds colour id and name.
                    sql.AppendLine("mc.merchantid,mc.s_name,dp.depotid,dp.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price,cl.colorid,cl.colorname");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size grouping ends with sizeid, sizename and showorder.
                    sql.AppendLine("mc.merchantid,mc.s_name,dp.depotid,dp.s_name,dp.depotid,dp.s_name,s.styleid,s.s_name,s.x_price,cl.colorid,cl.colorname,sz.sizeid,sz.sizename,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant grouping uses merchant id and name.
                    sql.AppendLine("mc.merchantid,mc.s_name");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style grouping adds style id, name and x_price.
                    sql.AppendLine("mc.merchantid,mc.s_name,s.styleid,s.s_name,s.x_price");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style grouping uses style id, name and x_price.
                    sql.AppendLine("s.styleid,s.s_name,s.x_price");
                }
                // The ORDER BY fragments below match this branch's ROW_NUMBER list for each
                // option.
                sql.AppendLine(@"ORDER BY");
                if (param.Get("filter_summary").Value == "按店铺汇总")
                {
                    // Store order sorts by merchant id and store id.
                    sql.AppendLine("mc.merchantid,dp.depotid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款式汇总")
                {
                    // Store plus style order sorts by merchant, store and style id.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款色汇总")
                {
                    // Store plus colour order adds colour id.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid,cl.colorid");
                }
                if (param.Get("filter_summary").Value == "按店铺+款号汇总")
                {
                    // Store plus size order ends with sz.showorder.
                    sql.AppendLine("mc.merchantid,dp.depotid,s.styleid,cl.colorid,sz.showorder");
                }
                if (param.Get("filter_summary").Value == "按结算方汇总")
                {
                    // Merchant order sorts by merchant id only.
                    sql.AppendLine("mc.merchantid");
                }
                if (param.Get("filter_summary").Value == "按结算方+款式汇总")
                {
                    // Merchant plus style order sorts by merchant id, then style id.
                    sql.AppendLine("mc.merchantid,s.styleid");
                }
                if (param.Get("filter_summary").Value == "按款式汇总")
                {
                    // Style order sorts by style id only.
                    sql.AppendLine("s.styleid");
                }
            }
            #endregion

            // As in the other methods, both date bounds are inclusive.
            sql.Execute(new
            {
                filter_begdate = param.Get("filter_begdate").Value,
                filter_enddate = param.Get("filter_enddate").Value
            });
            // Returns the name of the table that holds the numbered report rows.
            return sql.TableName;
        }

    }
}
