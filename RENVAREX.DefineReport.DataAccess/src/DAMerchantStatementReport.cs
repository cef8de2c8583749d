/*
 * Builds and runs SQL Server batches for a merchant account statement: a per-merchant summary of
 * opening balance, period movements, deposits and closing balance, the dated detail lines for one
 * merchant, the item lines of one bill, the lines of one payment voucher, and the form type of one
 * bill. Each query method wraps the given DbReport in a SqlBuilderEntity, appends T-SQL that
 * stages rows in session temp tables such as #jms, #merch_dj, #table, #sub and #billsub, and
 * writes its final rows INTO the @@temptable placeholder before calling Execute with an anonymous
 * parameter object. These methods return a table name or a "from ... as tb" clause built from
 * builder.TableName, not the rows themselves. Dates and ids from CloudParamEntity are bound as SQL
 * parameters rather than joined into the text. QueryEnumMerchantAccoutFormType instead runs one
 * query directly on the DbReport.
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Holds no fields; each method creates its own SqlBuilderEntity from the DbReport it is given,
    /// so no C# state is carried from one call to the next.
    /// </summary>
    public class DAMerchantStatementReport
    {
        #region 获取供应商往来对账单GetfirstreportData数据
        /// <summary>
        /// Produces the per-merchant summary for the range filter_begdate to filter_enddate:
        /// opening balance, period shipments, receipts, returns and deposit movements, and closing
        /// balance, with the merchant rows limited by the caller's user type.
        /// </summary>
        public String QueryReport (DbReport db, CloudParamEntity p)
        {
            // The builder collects the whole batch as text and runs it once in Execute, so every
            // AppendLine below must happen before that call and in the order the SQL statements
            // depend on each other.
            SqlBuilderEntity builder = new SqlBuilderEntity((DbFactory)db);
 

            BLBusinessDataGet bl = new BLBusinessDataGet();
            // Called before any report SQL is appended. The batch below reads a #jms table of
            // merchant ids that this method never creates itself, so #jms has to exist in the
            // session when the batch runs or the EXISTS checks fail.
            builder.AddPowerMerchant(p);

            //客商权限小逻辑  身份为商家才能调用
            if (p.UserType == EnumUserType.Storekeeper)
            {
                // For a Storekeeper, #jms is emptied and then refilled with only @filter_merchant;
                // the delete must come first so the deposit totals in #merch_dj cover just that
                // one merchant. The same merchant is also pinned by the b.id condition appended
                // further down.
                builder.AppendLine("delete from #jms;" + "\r\n" + "insert into #jms values(@filter_merchant);");
            }

            // Stage one fills #merch_dj from deposit vouchers (d_type 1, sure above 0) of
            // merchants in #jms up to the end date: qcdj is the net before the start date, djyf
            // and djys the period sums, qmdj the net to the end date. Stage two groups each
            // b_merchant row with its account rows of form types 0,1,2,4,8 into #table; merchants
            // without activity survive the left join with NULL sums but qmsums 0. Example: earlier
            // yfsums 500 and yssums 200 give qcsums 300; a period deposit-payment row with yfsums
            // 50 shows as djzf_sums -50, not in yfsums.
            builder.AppendLine("--计算订金\r\nIF OBJECT_ID('tempdb..#merch_dj')<>0 DROP TABLE #merch_dj;\r\nSELECT a.merchant_id,SUM(CASE WHEN a.sure_date<@filter_begdate THEN ISNULL(b.yfsums,0)-ISNULL(b.yssums,0) END) AS qcdj,\r\n	SUM(CASE WHEN a.sure_date BETWEEN @filter_begdate AND @filter_enddate THEN ISNULL(b.yfsums,0) END) AS djyf,\r\n	SUM(CASE WHEN a.sure_date BETWEEN @filter_begdate AND @filter_enddate THEN ISNULL(b.yssums,0) END) AS djys,\r\n	SUM(ISNULL(b.yfsums,0)-ISNULL(b.yssums,0)) AS qmdj\r\nINTO #merch_dj\r\nFROM dbo.u_certmch a (NOLOCK),dbo.u_certsub b (NOLOCK)\r\nWHERE a.id=b.code AND a.d_type=1 AND a.sure>0 AND EXISTS(SELECT 1 FROM #jms t1 WHERE t1.id = a.merchant_id)\r\n    and a.sure_date <= @filter_enddate\r\nGROUP BY a.merchant_id;\r\n\r\nIF OBJECT_ID('tempdb..#table')<>0 DROP TABLE #table;\r\nSELECT b.id as merchant_id,b.merchantid,b.s_name,MAX(b.helpid) AS helpid,\r\n	SUM(CASE WHEN a.sure_date<@filter_begdate THEN ISNULL(a.yfsums,0) - ISNULL(a.yssums,0) END) AS qcsums,\r\n	MAX(c.qcdj) AS qcdj,\r\n	--本期应收\r\n	SUM(CASE WHEN a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND a.formtype IN(0,8) THEN a.yfsums END ) AS fhsums,\r\n    --订金支付放到已收\r\n	SUM(CASE WHEN a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND a.formtype IN(4) and isnull(a.cr_name,'')<>'定金支付' THEN ISNULL(a.yfsums,0) END ) AS yfsums,\r\n	MAX(c.djyf) AS djyf,\r\n	--本期已收\r\n	SUM(CASE WHEN a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND a.formtype IN(1,2) THEN ISNULL(a.yssums,0)+-1*isnull(a.yfsums,0) END ) AS thsums,\r\n	SUM(CASE WHEN a.sure_date BETWEEN @filter_begdate AND @filter_enddate AND a.formtype IN(4) THEN ISNULL(a.yssums,0) END ) AS yssums,\r\n	MAX(c.djys) AS djys,\r\n    --对帐单增加订金支付（与22一致）\r\n    -1*sum(case when a.sure_date BETWEEN @filter_begdate AND @filter_enddate and a.cr_name='定金支付' then a.yfsums else null end) as djzf_sums,\r\n	--期末\r\n	SUM(ISNULL(a.yfsums,0) - ISNULL(a.yssums,0)) AS qmsums,\r\n	MAX(c.qmdj) AS qmdj,\r\n	MAX(b.p_pzsums) AS p_bz_sums,\r\n	MAX(b.p_djsums) AS p_dj_sums,\r\n	MAX(b.p_xysums) AS p_xy_sums,\r\n    MAX(p_sphksums) AS p_sphksums\r\n--INTO @@temptable\r\nINTO #table\r\nFROM dbo.b_merchant b (NOLOCK)\r\nLEFT JOIN [view_merchant_account_data] a ON a.merchant_id=b.id AND a.formtype in(0,1,2,4,8) and a.sure_date <= @filter_enddate \r\nLEFT JOIN #merch_dj c ON b.id=c.merchant_id\r\nwhere 1 = 1");
            // The appended text continues the "where 1 = 1" clause, so each branch only adds an "
            // AND ..." condition. MerchantUser keeps merchants listed in #jms. UserType holds one
            // value, so at most one of these three branches runs; any other user type adds no
            // merchant condition and lists every b_merchant row.
            if (p.UserType == EnumUserType.MerchantUser)
            {
                builder.AppendLine(" AND exists(select 1 from #jms t1 where b.id=t1.id)");
            }
            // Storekeeper: only the merchant whose id equals @filter_merchant.
            if (p.UserType == EnumUserType.Storekeeper)
            {
                builder.AppendLine(" AND b.id=@filter_merchant");
            }
            // SupperMerchantUser: the merchant itself plus every merchant whose parentid points at
            // it, so a merchant with two child merchants yields three rows.
            if (p.UserType == EnumUserType.SupperMerchantUser)
            {
                builder.AppendLine(" and (b.id=@filter_merchant or b.parentid=@filter_merchant)");
            }
            // Closes the #table statement; it must follow the user-type conditions because the
            // text is appended in order. Every selected column other than b.id, merchantid and
            // s_name is wrapped in SUM or MAX so it fits this grouping.
            builder.AppendLine("GROUP BY b.id,b.merchantid,b.s_name;");


            // Sets filter_point to "true" just before CheckParameter tests it, which steers the
            // code toward the rounded output below.
            p.Set("filter_point", "true");
            // Number of decimal places for the amounts, read from system parameter P1010009; when
            // that key is missing, 2 is used. It is an int formatted into the SQL as {0}, so only
            // a number enters the text.
            int sslx = p.SystemParams.ContainsKey("P1010009") ? p.SystemParams.GetInt32("P1010009") : 2;
            // Rounded branch; the else branch copies #table unchanged.
            if (p.CheckParameter("filter_point"))
            {
                // Each amount passes through ROUND(value, sslx, 1), whose nonzero third argument
                // truncates instead of rounding, then is cast to decimal(18, sslx). With sslx = 2,
                // 12.349 becomes 12.34 and -12.349 becomes -12.34; NULL sums stay NULL. xuhao
                // numbers the rows 1, 2, 3 in merchantid order, and the result goes INTO
                // @@temptable.
                builder.AppendLine(string.Format(@"SELECT ROW_NUMBER()OVER(ORDER BY merchantid) AS xuhao,merchant_id,merchantid,s_name,helpid,
Convert(decimal(18,{0}),ROUND(qcsums,{0},1)) as qcsums,
Convert(decimal(18,{0}),ROUND(qcdj,{0},1)) as qcdj,
Convert(decimal(18,{0}),ROUND(fhsums,{0},1)) as fhsums,
Convert(decimal(18,{0}),ROUND(yfsums,{0},1)) as yfsums,
Convert(decimal(18,{0}),ROUND(djyf,{0},1)) as djyf,
Convert(decimal(18,{0}),ROUND(thsums,{0},1)) as thsums,
Convert(decimal(18,{0}),ROUND(yssums,{0},1)) as yssums,
Convert(decimal(18,{0}),ROUND(djys,{0},1)) as djys,
Convert(decimal(18,{0}),ROUND(qmsums,{0},1)) as qmsums,
Convert(decimal(18,{0}),ROUND(qmdj,{0},1)) as qmdj,
Convert(decimal(18,{0}),ROUND(p_bz_sums,{0},1)) as p_bz_sums,
Convert(decimal(18,{0}),ROUND(p_dj_sums,{0},1)) as p_dj_sums,
Convert(decimal(18,{0}),ROUND(p_xy_sums,{0},1)) as p_xy_sums,
Convert(decimal(18,{0}),ROUND(p_sphksums,{0},1)) as p_sphksums,
Convert(decimal(18,{0}),ROUND(djzf_sums,{0},1)) as djzf_sums

--CONVERT(NUMERIC(18, 2),qcsums) as qcsums,
--CONVERT(NUMERIC(18, 2),qcdj) as qcdj,
--CONVERT(NUMERIC(18, 2),fhsums) as fhsums,
--CONVERT(NUMERIC(18, 2),yfsums) as yfsums,
--CONVERT(NUMERIC(18, 2),djyf) as djyf,
--CONVERT(NUMERIC(18, 2),thsums) as thsums,
--CONVERT(NUMERIC(18, 2),yssums) as yssums,
--CONVERT(NUMERIC(18, 2),djys) as djys ,
--CONVERT(NUMERIC(18, 2),qmsums) as qmsums,
--CONVERT(NUMERIC(18, 2),qmdj) as qmdj,
--CONVERT(NUMERIC(18, 2),p_bz_sums) as p_bz_sums,
--CONVERT(NUMERIC(18, 2),p_dj_sums) as p_dj_sums,
--CONVERT(NUMERIC(18, 2),p_xy_sums) as p_xy_sums,
--CONVERT(NUMERIC(18, 2),p_sphksums) as p_sphksums,
--CONVERT(NUMERIC(18, 2),djzf_sums) as djzf_sums
INTO @@temptable FROM #table", sslx));
            }
            else
            {
                // Unrounded variant: every #table column as computed, with the same
                // merchantid-ordered xuhao in front.
                builder.AppendLine("SELECT ROW_NUMBER()OVER(ORDER BY merchantid) AS xuhao,* INTO @@temptable FROM #table");
            }
            // Binds the SQL parameters by name. filter_merchant comes from p.Merchant_Id, the
            // caller's own merchant, and drives the #jms insert and the Storekeeper and
            // SupperMerchantUser filters. The dates are used with < for the opening balance and
            // with BETWEEN and <= elsewhere, so the start date opens the period and the end date
            // is included.
            builder.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value,
                filter_merchant = p.Merchant_Id
            });
            // Returns builder.TableName rather than data; nothing in this method reads the rows
            // back.
            return builder.TableName;
        }
        #endregion

        #region 对账单详细数据
        //供应商往来对账单查询信息
        public String QuerySubReport (DbReport db, CloudParamEntity p)
        {
            // Builds the dated detail lines behind one merchant's statement for the same date
            // range. The merchant comes from the merchant_id request value, while QueryReport uses
            // p.Merchant_Id. #sub first copies that merchant's account rows of form types
            // 0,1,2,4,8 dated within the range, both ends included, and every later insert reads
            // from #sub.
            SqlBuilderEntity builder = new SqlBuilderEntity((DbFactory)db);
            // Each insert into #table takes one form type from #sub and tags it with a fixed
            // formtype number. Shipments (0) stay positive; returns (1) negate nums and xpsums and
            // show -yssums as yfsums; cross-region receiving (8) uses the get_ prices, sending (2)
            // negates nums and xpsums. Receipts (4) read voucher lines with d_type 0 and sure
            // above 0; a deposit-to-payment voucher shows NULL yfsums and -yfsums as yssums, so
            // 300 paid becomes -300 received. discount is spsums/xpsums, NULL when xpsums is 0: 2
            // x 100 list against 2 x 80 sale gives 160/200 = 0.8.
            builder.AppendLine("if object_id('tempdb.dbo.#sub')<>0 drop table #sub;\r\nselect a.* into #sub\r\nfrom dbo.view_merchant_account_data a\r\nwhere a.merchant_id=@filter_merchant\r\n	and a.sure_date between @filter_begdate and @filter_enddate\r\n	and a.formtype in(0,1,2,4,8);\r\n\r\n--创建临时表\r\nif object_id('tempdb..#table')<>0 drop table #table;\r\ncreate table #table(   \r\n    sure_date date,    \r\n    bill_id varchar(50),st_zy varchar(300),\r\n    setdepotid varchar(100),setdepot_name varchar(300),\r\n    depotid varchar(100),depot_name varchar(300),\r\n    nums int,xpsums numeric(18,2),discount numeric(18,6),\r\n    yfsums numeric(18,6),yssums numeric(18,6),\r\n    code varchar(100),sure_name varchar(100),\r\n    comment varchar(500),selltype varchar(100),set_fktype varchar(100),\r\n    form_sure_date datetime,sure_datetime datetime,\r\n    formtype int\r\n)\r\n\r\n--发货--明细应收正数\r\ninsert into #table\r\nselect max(a.sure_date),a.bill_id,'应收'+b.code+'发货款' as st_zy,\r\n	c.depotid as setdepotid,c.s_name as setdepot_name,\r\n	d.depotid,d.s_name as depot_name,max(b.znums) as nums\r\n    ,max(sub.xpsums),max(cast(case when isnull(sub.xpsums,0)<>0 then sub.spsums / sub.xpsums end as numeric(18,6))) as discount,\r\n	max(a.yfsums),max(a.yssums),b.code,b.sure_name,b.comment,b.selltype,null as set_fktype,\r\n    max(a.sure_date),max(a.sure_date),\r\n    1021002\r\nfrom #sub a\r\ninner join u_sell b (NOLOCK) on a.bill_id=b.id\r\ninner join (\r\n    SELECT t2.code,SUM(t2.x_price*t2.nums) AS xpsums,SUM(t2.s_price*t2.nums) AS spsums \r\n    FROM #sub t1\r\n    INNER JOIN u_sellsub t2 ON t1.bill_id=t2.code\r\n    GROUP BY t2.code\r\n) AS sub ON b.id=sub.code\r\nleft join dbo.b_depot c (NOLOCK) on b.setdepot_id=c.id \r\nleft join dbo.b_depot d (NOLOCK) on b.depot_id=d.id\r\nwhere a.formtype = 0\r\ngroup by a.bill_id,c.depotid,c.s_name,d.depotid,d.s_name,b.code,b.sure_name,b.comment,b.selltype;\r\n\r\n--收款凭证\r\ninsert into #table\r\nselect b.sure_date,b.id as bill_id,c.st_zy as st_zy,null as setdepotid,null as setdepot_name,\r\n	null depotid,null as depot_name,null as nums,null xpsums,\r\n	null as discount,\r\n	case when isnull(b.set_fktype,'')='定金转货款' then null else c.yfsums end as yfsums,\r\n    case when isnull(b.set_fktype,'')='定金转货款' then -1*c.yfsums else c.yssums end as yssums,\r\n    b.code,b.sure_name,b.comment,'收款凭证' as selltype,b.set_fktype,\r\n    b.sure_date,b.sure_date,\r\n    1081007\r\nfrom dbo.u_certmch b (NOLOCK),u_certsub c (NOLOCK)\r\nwhere b.id=c.code and exists(select 1 from #sub t1 where t1.formtype=4 and t1.bill_id=b.id and b.merchant_id=t1.merchant_id) and b.d_type=0 AND b.sure>0;\r\n\r\n--订金凭证\r\n/*\r\ninsert into #table\r\nselect b.sure_date,b.id as bill_id,c.st_zy as st_zy,null as setdepotid,null as setdepot_name,\r\n	null depotid,null as depot_name,null as nums,null xpsums,\r\n	null as discount,\r\n	c.yfsums,c.yssums,b.code,b.sure_name,b.comment,'订金凭证' as selltype,b.set_fktype,\r\n    b.sure_date,b.sure_date\r\nfrom dbo.u_certmch b (NOLOCK),u_certsub c (NOLOCK)\r\nwhere b.id=c.code and b.merchant_id=@filter_merchant\r\n	and b.sure_date between @filter_begdate and @filter_enddate\r\n	and b.d_type=1 AND b.sure>0;\r\n*/\r\n\r\n--退货-明细应收负数\r\ninsert into #table\r\nselect a.sure_date,a.bill_id,'应付'+b.code+'退货单货款' as st_zy,c.depotid as setdepotid,c.s_name as setdepot_name,\r\n	d.depotid,d.s_name as depot_name,-1*b.znums as nums,-1*sub.xpsums,\r\n	cast(case when isnull(sub.xpsums,0)<>0 then sub.spsums / sub.xpsums end as numeric(18,6)) as discount,\r\n	-1*a.yssums as yfsums,null as yssums,b.code,b.sure_name,b.comment,b.selltype,null as set_fktype,\r\n    a.sure_date,a.sure_date,\r\n    1023005\r\nfrom #sub a\r\ninner join dbo.u_outindent b (NOLOCK) on a.bill_id=b.id\r\ninner join (\r\n    SELECT t2.code,SUM(t2.x_price*t2.nums) AS xpsums,SUM(t2.s_price*t2.nums) AS spsums \r\n    FROM #sub t1\r\n    INNER JOIN u_outindentsub t2 ON t1.bill_id=t2.code\r\n    GROUP BY t2.code\r\n) AS sub ON b.id=sub.code\r\nleft join dbo.b_depot c (NOLOCK) on b.setdepot_id=c.id\r\nleft join dbo.b_depot d (NOLOCK) on b.depot_id=d.id\r\nwhere a.formtype = 1;\r\n\r\n--跨区-收货方-明细应收正数\r\ninsert into #table\r\nselect a.sure_date,a.bill_id,'应付'+b.code+'跨区调货单货款' as st_zy,c.depotid as setdepotid,c.s_name as setdepot_name,\r\n	d.depotid,d.s_name as depot_name,b.znums as nums,sub.getxpsums,\r\n	cast(case when isnull(sub.getxpsums,0)<>0 then sub.getspsums / sub.getxpsums end as numeric(18,6)) as discount,\r\n	a.yfsums as yfsums,null as yssums,b.code,b.sure_name,b.comment,b.getselltype,null as set_fktype,\r\n    a.sure_date,a.sure_date,\r\n    1022006\r\nfrom #sub a\r\nleft join dbo.u_msell b (NOLOCK) on a.bill_id=b.id \r\ninner join (\r\n    SELECT t2.code,SUM(t2.get_x_price * t2.nums) AS getxpsums,SUM(t2.get_s_price * t2.nums) AS getspsums \r\n    FROM #sub t1\r\n    INNER JOIN u_msellsub t2 ON t1.bill_id=t2.code\r\n    GROUP BY t2.code\r\n) AS sub ON b.id=sub.code\r\nleft join dbo.b_depot c (NOLOCK) on b.setdepot_id=c.id \r\nleft join dbo.b_depot d (NOLOCK) on b.depot_id=d.id\r\nwhere a.formtype = 8\r\n\r\n--跨区-发货方-明细应收负数\r\ninsert into #table\r\nselect a.sure_date,a.bill_id,'应付'+b.code+'跨区调货单货款' as st_zy,c.depotid as setdepotid,c.s_name as setdepot_name,\r\n	d.depotid,d.s_name as depot_name,-1*b.znums as nums,-1*sub.xpsums,\r\n	cast(case when isnull(sub.xpsums,0)<>0 then sub.spsums / sub.xpsums end as numeric(18,6)) as discount,\r\n	a.yfsums as yfsums,null as yssums,b.code,b.sure_name,b.comment,b.selltype,null as set_fktype,\r\n    a.sure_date,a.sure_date,\r\n    1022005\r\nfrom #sub a\r\nleft join dbo.u_msell b (NOLOCK) on a.bill_id = b.id\r\ninner join (\r\n    SELECT t2.code,SUM(t2.x_price*t2.nums) AS xpsums,SUM(t2.s_price*t2.nums) AS spsums \r\n    FROM #sub t1\r\n    INNER JOIN u_msellsub t2 ON t1.bill_id=t2.code\r\n    GROUP BY t2.code\r\n) AS sub ON b.id=sub.code\r\nleft join dbo.b_depot c (NOLOCK) on b.setdepot_id=c.id\r\nleft join dbo.b_depot d (NOLOCK) on b.depot_id=d.id\r\nwhere a.formtype = 2");

            // As in QueryReport, filter_point is set to "true" just before the check, which leads
            // to the formatted branch.
            p.Set("filter_point", "true");

            if (p.CheckParameter("filter_point"))
            {
                // Formatted output: discount is converted to NUMERIC(18,3) and yfsums and yssums
                // to NUMERIC(18,2), so a discount of 0.833333 shows as 0.833. xuhao orders rows by
                // sure_date, then form_sure_date, then bill code, so entries on the same day keep
                // a fixed order; form_sure_date is used for ordering but is not itself selected.
                builder.AppendLine(string.Format(@"
SELECT row_number()over(order by sure_date,form_sure_date,code) as xuhao, sure_date, bill_id, st_zy, setdepotid, setdepot_name, depotid, depot_name, nums, xpsums, 
    CONVERT(NUMERIC(18, 3), discount) as discount, CONVERT(NUMERIC(18, 2), yfsums) as yfsums, CONVERT(NUMERIC(18, 2), yssums) as yssums, code, sure_name, comment, selltype, set_fktype,sure_datetime,
    formtype
INTO @@temptable
FROM #table;"));
            }
            else
            {
                // Unformatted variant: all #table columns, form_sure_date and formtype included,
                // with the same xuhao order.
                builder.AppendLine(string.Format(@"SELECT ROW_NUMBER()OVER(ORDER BY sure_date,form_sure_date,code) AS xuhao,* INTO @@temptable FROM #table;"));
            }

            // Binds @filter_merchant, @filter_begdate and @filter_enddate. #sub is filtered only
            // by these, and the receipt insert also requires the voucher's merchant to match the
            // #sub row, so every detail line belongs to this merchant and range.
            builder.Execute(new
            {
                filter_merchant = p.Get("merchant_id").Value,
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
            // Returns the builder's table name, in the same form as QueryReport.
            return builder.TableName;
        }

        //发货单明细SQL
        public String QueryBillSub (DbReport db, CloudParamEntity param)
        {

            // Lists the item lines of one bill, looked up by the same id in five bill tables
            // (sell, return, cross-region sell, quota and move plan), with depot, style, color and
            // size details attached. Each table gets its own insert filtered on @id, so whichever
            // table holds that id supplies the lines; if several did, their lines would appear
            // together.
            SqlBuilderEntity builder = new SqlBuilderEntity((DbFactory)db);
            // Bill id matched against u_sell, u_outindent, u_msell, u_quota and u_moveplan.
            String id = param.Get("id").Value;
            // Merchant id, used in the SQL only to choose the price set on cross-region lines.
            String merchant_id = param.Get("merchant_id").Value;

            // #billsub stores raw lines with amounts computed per line as nums times price, e.g. 3
            // at x_price 100 gives x_amts 300. For u_msell lines the sending depot's prices apply
            // when its parentid equals @merchant_id, otherwise the receiving depot's get_ prices
            // when that one matches, else the sending prices. Move-plan lines carry the same
            // d_type label as quota lines. The final select inner-joins depots, clothing, style,
            // color and size, so a line whose lookup misses is left out, and salestype is taken
            // from the style's st_selltype.
            builder.Sql.AppendLine(@"IF OBJECT_ID('tempdb..#billsub') <> 0
                                                    DROP TABLE #billsub;
    
                                                CREATE TABLE #billsub
                                                    (
                                                      code VARCHAR(50) ,
                                                      d_type VARCHAR(50) ,
                                                      salestype VARCHAR(50) ,
                                                      setdepot_id VARCHAR(50) ,
                                                      depot_id VARCHAR(50) ,
                                                      clothing_id VARCHAR(50) ,
                                                      nums INT ,
                                                      j_price NUMERIC(18,6) ,
                                                      j_amts NUMERIC(18,6) ,
                                                      x_price NUMERIC(18,6) ,
                                                      x_amts NUMERIC(18,6) ,
                                                      discount NUMERIC(18,6) ,
                                                      s_price NUMERIC(18,6) ,
                                                      s_amts NUMERIC(18,6) ,
                                                      sure_date DATE ,
                                                      sure_name VARCHAR(50) ,
                                                      comment VARCHAR(500)
                                                    );
    
                                                --发货业务
                                                INSERT  INTO #billsub
                                                        ( code ,
                                                          d_type ,
                                                          salestype ,
                                                          setdepot_id ,
                                                          depot_id ,
                                                          clothing_id ,
                                                          nums ,
                                                          j_price ,
                                                          j_amts ,
                                                          x_price ,
                                                          x_amts ,
                                                          discount ,
                                                          s_price ,
                                                          s_amts ,
                                                          sure_date ,
                                                          sure_name ,
                                                          comment
                                                        )
                                                        SELECT  s.code ,
                                                                '发货业务' d_type ,
                                                                s.salestype ,
                                                                s.setdepot_id ,
                                                                s.depot_id ,
                                                                ssub.clothing_id ,
                                                                ssub.nums ,
                                                                ssub.j_price ,
                                                                ssub.nums * ssub.j_price j_amts ,
                                                                ssub.x_price ,
                                                                ssub.nums * ssub.x_price x_amts ,
                                                                ssub.discount ,
                                                                ssub.s_price ,
                                                                ssub.s_price * ssub.nums s_amts ,
                                                                CAST(s.sure_date AS DATE) sure_date ,
                                                                s.sure_name ,
                                                                s.comment
                                                        FROM    dbo.u_sell s (NOLOCK),
                                                                dbo.u_sellsub ssub (NOLOCK)
                                                        WHERE   s.id = ssub.code
                                                                AND s.id = @id;

                                                --退货业务
                                                INSERT  INTO #billsub
                                                        ( code ,
                                                          d_type ,
                                                          salestype ,
                                                          setdepot_id ,
                                                          depot_id ,
                                                          clothing_id ,
                                                          nums ,
                                                          j_price ,
                                                          j_amts ,
                                                          x_price ,
                                                          x_amts ,
                                                          discount ,
                                                          s_price ,
                                                          s_amts ,
                                                          sure_date ,
                                                          sure_name ,
                                                          comment
                                                        )
                                                        SELECT  oi.code ,
                                                                '退货业务' d_type ,
                                                                oi.salestype ,
                                                                oi.setdepot_id ,
                                                                oi.depot_id ,
                                                                oisub.clothing_id ,
                                                                oisub.nums ,
                                                                oisub.j_price ,
                                                                oisub.nums * oisub.j_price j_amts ,
                                                                oisub.x_price ,
                                                                oisub.nums * oisub.x_price x_amts ,
                                                                oisub.discount ,
                                                                oisub.s_price ,
                                                                oisub.s_price * oisub.nums s_amts ,
                                                                CAST(oi.sure_date AS DATE) sure_date ,
                                                                oi.sure_name ,
                                                                oi.comment
                                                        FROM    dbo.u_outindent oi (NOLOCK) ,
                                                                dbo.u_outindentsub oisub (NOLOCK)
                                                        WHERE   oi.id = oisub.code
                                                                AND oi.id = @id;
                                                
                                                --跨区业务
                                                INSERT  INTO #billsub
                                                        ( code ,
                                                          d_type ,
                                                          salestype ,
                                                          setdepot_id ,
                                                          depot_id ,
                                                          clothing_id ,
                                                          nums ,
                                                          j_price ,
                                                          j_amts ,
                                                          x_price ,
                                                          x_amts ,
                                                          discount ,
                                                          s_price ,
                                                          s_amts ,
                                                          sure_date ,
                                                          sure_name ,
                                                          comment
                                                        )
                                                        SELECT  ms.code ,
                                                                '跨区业务' d_type ,
                                                                ms.salestype ,
                                                                ms.setdepot_id ,
                                                                ms.depot_id ,
                                                                mssub.clothing_id ,
                                                                mssub.nums ,
                                                                mssub.j_price ,
                                                                mssub.nums * mssub.j_price j_amts ,
                                                                ( CASE WHEN set_dpt.parentid = @merchant_id THEN mssub.x_price
                                                                       WHEN dpt.parentid = @merchant_id THEN mssub.get_x_price
                                                                       ELSE mssub.x_price
                                                                  END ) x_price ,
                                                                ( CASE WHEN set_dpt.parentid = @merchant_id
                                                                       THEN mssub.nums * mssub.x_price
                                                                       WHEN dpt.parentid = @merchant_id
                                                                       THEN mssub.nums * mssub.get_x_price
                                                                       ELSE mssub.nums * mssub.x_price
                                                                  END ) x_amts ,
                                                                ( CASE WHEN set_dpt.parentid = @merchant_id THEN mssub.discount
                                                                       WHEN dpt.parentid = @merchant_id THEN mssub.get_discount
                                                                       ELSE mssub.discount
                                                                  END ) discount ,
                                                                ( CASE WHEN set_dpt.parentid = @merchant_id THEN mssub.s_price
                                                                       WHEN dpt.parentid = @merchant_id THEN mssub.get_s_price
                                                                       ELSE mssub.s_price
                                                                  END ) s_price ,
                                                                ( CASE WHEN set_dpt.parentid = @merchant_id
                                                                       THEN mssub.s_price * mssub.nums
                                                                       WHEN dpt.parentid = @merchant_id
                                                                       THEN mssub.get_s_price * mssub.nums
                                                                       ELSE mssub.s_price * mssub.nums
                                                                  END ) s_amts ,
                                                                CAST(ms.sure_date AS DATE) sure_date ,
                                                                ms.sure_name ,
                                                                ms.comment
                                                        FROM    dbo.u_msell ms (NOLOCK) ,
                                                                dbo.u_msellsub mssub (NOLOCK) ,
                                                                dbo.b_depot set_dpt (NOLOCK) ,
                                                                dbo.b_depot dpt (NOLOCK)
                                                        WHERE   ms.id = mssub.code
                                                                AND ms.setdepot_id = set_dpt.id
                                                                AND ms.depot_id = dpt.id
                                                                AND ms.id = @id;
                
                                                --配发业务
                                                INSERT  INTO #billsub
                                                        ( code ,
                                                          d_type ,
                                                          salestype ,
                                                          setdepot_id ,
                                                          depot_id ,
                                                          clothing_id ,
                                                          nums ,
                                                          j_price ,
                                                          j_amts ,
                                                          x_price ,
                                                          x_amts ,
                                                          discount ,
                                                          s_price ,
                                                          s_amts ,
                                                          sure_date ,
                                                          sure_name ,
                                                          comment
                                                        )
                                                        SELECT  q.code ,
                                                                '配发业务' d_type ,
                                                                q.salestype ,
                                                                q.setdepot_id ,
                                                                q.depot_id ,
                                                                qsub.clothing_id ,
                                                                qsub.nums ,
                                                                qsub.j_price ,
                                                                qsub.nums * qsub.j_price j_amts ,
                                                                qsub.x_price ,
                                                                qsub.nums * qsub.x_price x_amts ,
                                                                qsub.discount ,
                                                                qsub.s_price ,
                                                                qsub.s_price * qsub.nums s_amts ,
                                                                CAST(q.sure_date AS DATE) sure_date ,
                                                                q.sure_name ,
                                                                q.comment
                                                        FROM    dbo.u_quota q (NOLOCK) ,
                                                                dbo.u_quotasub qsub (NOLOCK)
                                                        WHERE   q.id = qsub.code
                                                                AND q.id = @id;
                                                --跨区通知
                                                INSERT  INTO #billsub
                                                        ( code ,
                                                          d_type ,
                                                          salestype ,
                                                          setdepot_id ,
                                                          depot_id ,
                                                          clothing_id ,
                                                          nums ,
                                                          j_price ,
                                                          j_amts ,
                                                          x_price ,
                                                          x_amts ,
                                                          discount ,
                                                          s_price ,
                                                          s_amts ,
                                                          sure_date ,
                                                          sure_name ,
                                                          comment
                                                        )
                                                        SELECT  mp.code ,
                                                                '配发业务' d_type ,
                                                                mp.salestype ,
                                                                mp.setdepot_id ,
                                                                mp.depot_id ,
                                                                mpsub.clothing_id ,
                                                                mpsub.nums ,
                                                                mpsub.j_price ,
                                                                mpsub.nums * mpsub.j_price j_amts ,
                                                                mpsub.x_price ,
                                                                mpsub.nums * mpsub.x_price x_amts ,
                                                                mpsub.discount ,
                                                                mpsub.s_price ,
                                                                mpsub.s_price * mpsub.nums s_amts ,
                                                                CAST(mp.sure_date AS DATE) sure_date ,
                                                                mp.sure_name ,
                                                                mp.comment
                                                        FROM    dbo.u_moveplan mp (NOLOCK) ,
                                                                dbo.u_moveplansub mpsub (NOLOCK)
                                                        WHERE   mp.id = mpsub.code
                                                                AND mp.id = @id;

                                                --返回数据
                                                SELECT  bs.code ,
                                                        bs.d_type ,
                                                        s.st_selltype as salestype ,
                                                        setdpt.depotid setdepotid ,
                                                        setdpt.s_name setdepotname ,
                                                        dpt.depotid ,
                                                        dpt.s_name depotname ,
                                                        s.styleid ,
                                                        s.s_name stylename ,
                                                        cl.colorid ,
                                                        cl.colorname ,
                                                        sz.sizeid ,
                                                        sz.showorder ,
                                                        bs.nums ,
                                                        bs.j_price ,
                                                        bs.j_amts ,
                                                        bs.x_price ,
                                                        bs.x_amts ,
                                                        bs.discount ,
                                                        bs.s_price ,
                                                        bs.s_amts ,
                                                        bs.sure_date ,
                                                        bs.sure_name ,
                                                        bs.comment
                                                        INTO @@temptable
                                                FROM    #billsub bs ,
                                                        dbo.b_depot setdpt (NOLOCK) ,
                                                        dbo.b_depot dpt (NOLOCK) ,
                                                        dbo.b_clothing clt (NOLOCK) ,
                                                        dbo.b_style s (NOLOCK) ,
                                                        dbo.b_color cl (NOLOCK) ,
                                                        dbo.b_size sz (NOLOCK)
                                                WHERE   bs.setdepot_id = setdpt.id
                                                        AND bs.depot_id = dpt.id
                                                        AND bs.clothing_id = clt.id
                                                        AND clt.style_id = s.id
                                                        AND clt.color_id = cl.id
                                                        AND clt.size_id = sz.id;");


            // Binds @id and @merchant_id; for a bill that is not a cross-region sell, merchant_id
            // has no effect on the result.
            builder.Execute(new
            {
                id = id,
                merchant_id = merchant_id
            });
            // Returns a clause, "from <table> as tb", instead of the bare table name that
            // QueryReport and QuerySubReport return.
            return "from " + builder.TableName + " as tb";
        }

        //查汇款信息
        public String QueryCertSub (DbReport db, CloudParamEntity param)
        {
            // Lists the lines of one payment voucher from u_certmch and u_certsub, together with
            // the code and name of the voucher's merchant.
            SqlBuilderEntity builder = new SqlBuilderEntity((DbFactory)db);
            // Voucher id, matched against u_certmch.id.
            String id = param.Get("id").Value;
            // The inner joins drop a voucher whose merchant_id has no b_merchant row. As in the
            // statement detail, a voucher whose set_fktype is '定金转货款' (deposit to payment) shows
            // yfsums as NULL and yssums as the negated yfsums, so yfsums 200 appears as yssums
            // -200; other vouchers keep both amounts. set_date and sure_date are cut down to
            // dates.
            builder.Sql.AppendLine(@"SELECT  t_m.code ,
    t_mc.merchantid ,
    t_mc.s_name merchantname ,
    t_m.set_fktype ,
    CAST(t_m.set_date AS DATE) set_date ,
    t_sub.boxid ,
    t_sub.st_km_code ,
    t_sub.st_km_name ,
    t_sub.st_zy ,
    case when isnull(set_fktype,'')='定金转货款' then null else t_sub.yfsums end as yfsums,
    --t_sub.yfsums ,
    case when isnull(set_fktype,'')='定金转货款' then -1*t_sub.yfsums else t_sub.yssums end as yssums,
    --t_sub.yssums ,
    CAST(t_m.sure_date AS DATE) sure_date ,
    t_m.sure_name ,
    t_m.comment ,
    t_sub.comment sub_comment
    into @@temptable
FROM    dbo.u_certmch t_m (NOLOCK) ,
    dbo.u_certsub t_sub (NOLOCK) ,
    dbo.b_merchant t_mc (NOLOCK)
WHERE   t_m.id = t_sub.code
    AND t_m.merchant_id = t_mc.id
    AND t_m.id = @id;");

            // Binds only @id.
            builder.Execute(new
            {
                id = id
            });
            // Returns the same "from <table> as tb" form as QueryBillSub.
            return "from " + builder.TableName + " as tb";
        }
        #endregion
           #region QueryEnumMerchantAccoutFormType   获取客户往来业务类型枚举
        /// <summary>
        /// Reads the form type recorded for one bill id and returns it as a single DbObject; it
        /// runs directly on db, with no SqlBuilderEntity or temp table.
        /// </summary>
        public DbObject QueryEnumMerchantAccoutFormType (DbReport db, String id)
        {
            // Queries view_merchant_account_records, not the view_merchant_account_data view the
            // statement methods read. The SQL has no ORDER BY or TOP, so several rows can match
            // one bill id, and what comes back then depends on db.Single.
            String sql = "SELECT formtype FROM dbo.view_merchant_account_records WHERE bill_id = @id";
            // id is bound as @id, so the value goes to the database as a parameter rather than as
            // part of the SQL text.
            return db.Single(sql, new
            {
                id = id
            });

        }
        #endregion
    }
}
