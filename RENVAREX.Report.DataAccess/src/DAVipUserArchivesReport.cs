/*
 * Builds a per-line sales table of member purchases for a date range, limited to the stores and
 * styles the caller may see. The only method creates a SQL builder, registers the store and style
 * permission filters, and appends one long script of temporary tables. It then runs that script
 * with the two filter dates from the parameter entity. The script first selects member bills in
 * range, then gathers each member's profile, first and last purchase, account values and bill
 * count. It joins these onto every sales line and writes the rows into a new table named by the
 * caller.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// Holds no fields, so each call works only from its arguments and the builder it creates. The
    /// table name is pasted straight into a SELECT INTO. It must therefore name a table that does
    /// not exist yet, or the final statement fails.
    /// </summary>
    public class DAVipUserArchivesReport
    {
        #region 建立查询关联表 发卡首尾交易 中间交易

        /// <summary>
        /// Builds data_table for the chosen date range and the user's permitted stores and styles.
        /// It holds one row per sales line of each member bill, with profile, first and last
        /// purchase, account values and the number of bills.
        /// </summary>
        public void Insertdata_table(DbReport db, string data_table, CloudParamEntity p)
        {
            // A new builder is made on each call against the given database. Member rows come only
            // from confirmed bills with a member id whose sure_date is in range at a permitted
            // store. First and last purchase are then chosen from the member's bills in u_retail
            // with no date or store filter, so they can fall outside the reported range. Each of
            // those bills is grouped to one row, with spsums as the sum of s_price times nums.
            // Account values use a LEFT JOIN, so a member with no vip_account row ends up with
            // NULL centum, account_sums, balance and waysums.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // These must run before the script is appended, because its first query joins #dpt.
            sql.AddPowerDepot(p);
            // #sty limits lines through #cloth, so a bill line whose clothing is not in a
            // permitted style is dropped, even when its bill passed the store filter. An empty
            // selltype or salestype is replaced by a fixed label. A line with states = -1 is
            // tagged as a gift before the negative-quantity test, so a returned gift line still
            // shows as a gift. xfcs counts the member's confirmed bills in the range at any store,
            // not only those in #dpt. In the final select, amounts are price times nums, so a line
            // with nums 2 and s_price 80 gives spsums 160, and a return with nums -1 gives a
            // negative sum.
            sql.AddPowerStyle(p);
            // The script joins #dpt and #sty, so both AddPower calls must stay ahead of this text.
            // The result has one row per bill line. Profile, first and last purchase, account and
            // xfcs values repeat on every line of the same member, so summing them across rows
            // counts them more than once.
            sql.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_retail_id') <> 0 DROP TABLE #temp_retail_id;
SELECT a.id, a.vipuser_id
INTO #temp_retail_id
FROM dbo.u_retail AS a
INNER JOIN #dpt AS b ON a.depot_id = b.id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND ISNULL(a.sure, 0) > 0
AND ISNULL(a.vipuser_id, '') != '';

IF OBJECT_ID('tempdb..#cloth') <> 0 DROP TABLE #cloth;
SELECT a.id AS clothing_id,a.oldclothing,a.clothingid,a.style_id,a.color_id,a.size_id,a.rptsize_id,b.j_cost,b.h_cost
INTO #cloth
FROM dbo.b_clothing AS a
INNER JOIN dbo.b_style AS b ON a.style_id = b.id
INNER JOIN #sty AS c ON a.style_id = c.id 

IF OBJECT_ID('tempdb.dbo.#temp_vip') <> 0 DROP TABLE #temp_vip;
SELECT a.id AS vipuser_id,
	   a.expvip_id,
       a.name AS vip_name, --姓名
       a.st_sex, --性别
       CAST(a.st_birthday AS DATE) st_birthday, --出生日期
       CAST(DATENAME(MONTH, a.st_birthday) AS VARCHAR(10)) + '-' + CAST(DATENAME(DAY, a.st_birthday) AS VARCHAR(10)) AS brith, --生日
       a.vipcode, --VIP卡号
       c.name AS card_type, --卡类型
       CONVERT(VARCHAR(100), b.up_date, 23) vip_up_date,--发卡日期
       CONVERT(VARCHAR(100), a.cr_date, 23) vip_cr_date,--开卡日期
       d.s_name AS vip_depotname, --发卡店铺
       a.mobtel AS vip_mobtel, --移动电话
       a.st_address, --通信地址
       CAST('' AS VARCHAR(50)) AS fbuy_code ,--首次购买单号
       CAST('' AS VARCHAR(50)) AS fbuy_depotid ,--首次购买店铺编号
       CAST('' AS VARCHAR(50)) AS fbuy_depotname ,--首次购买店铺名称
	   CAST(0 AS DATETIME) AS fbuy_date , --首次购买日期
	   CAST(0 AS NUMERIC(18,6)) AS fbuy_spsums , --首次购买金额
	   CAST(0 AS NUMERIC(18,6)) AS fbuy_fcalcsums , --首次实销金额
	   CAST('' AS VARCHAR(50)) AS ebuy_code ,--最后购买单号
       CAST('' AS VARCHAR(50)) AS ebuy_depotid ,--首次购买店铺编号
       CAST('' AS VARCHAR(50)) AS ebuy_depotname ,--最后购买店铺名称
	   CAST(0 AS DATETIME) AS ebuy_date , --最后购买日期
	   CAST(0 AS NUMERIC(18,6)) AS ebuy_spsums , --最后购买金额
	   CAST(0 AS NUMERIC(18,6)) AS ebuy_fcalcsums , --最后实销金额
	   CAST('' AS VARCHAR(50)) AS expvip_code,
	   CAST('' AS VARCHAR(50)) AS expvip_name,
       a.st_profession,--职业
       a.comment AS vip_comment, --备注
       emp.code AS employe_code,	--导购编号
       emp.name AS employe_name,	--专属导购
       a.baby_name1,		--宝宝姓名1
       a.baby_sex1,			--性别1
       a.baby_birth1,		--宝宝生日1
       a.baby_name2,		--宝宝姓名2
       a.baby_sex2,			--性别2
       a.baby_birth2,		--宝宝生日2
       a.st_tixing,			--体型
       a.st_changhe,		--场合
       a.st_fuse,			--肤色
       a.st_lianggan,		--量感
       a.st_wuguanlunkuo,	--五官轮廓
       a.st_lengnuan,		--冷暖
       a.st_xihuanyanse,	--喜欢颜色
       a.st_xingquaihao,	--兴趣爱好
       a.st_xiaihuati,		--喜爱话题
       a.st_jihuidian,		--忌讳点
       a.st_dongjing,		--动静
       a.st_tzname,			--推展人
       a.st_region,			--地区
       a.st_likestyle,		--喜欢款式 
       a.st_uppersize,		--上装尺码
       a.st_lowersize,		--下装尺码
       a.st_pay,			--收入
       a.st_grab,			--着装风格
       a.st_apply,			--申办方式
       a.st_minprice,		--最小接受价位
       a.st_maxprice,		--最大接受价位
       a.st_recommend,		--推荐人2
       CAST(0 AS NUMERIC(18,6)) AS centum,	    --有效积分
	   CAST(0 AS NUMERIC(18,6)) AS account_sums,	--总消费金额
	   CAST(0 AS NUMERIC(18,6)) AS balance,		--储值金额
	   CAST(0 AS NUMERIC(18,6)) AS waysums,		--赠送金额
       YEAR(a.st_birthday) AS st_birthday_year,
       MONTH(a.st_birthday) AS st_birthday_month
INTO #temp_vip
FROM dbo.vip_user AS a (NOLOCK)
INNER JOIN (SELECT vipuser_id FROM #temp_retail_id GROUP BY vipuser_id) AS t1 ON a.id = t1.vipuser_id
LEFT JOIN dbo.vip_cardvip AS b (NOLOCK) ON a.vipcard_id = b.id
LEFT JOIN dbo.vip_type AS c (NOLOCK) ON b.viptype_id = c.id
LEFT JOIN dbo.b_depot AS d (NOLOCK) ON a.depot_id = d.id
LEFT JOIN dbo.b_employe AS emp (NOLOCK) ON emp.id = a.employe_id
WHERE 1 = 1;

--首次购买
UPDATE s1 SET s1.fbuy_code = s2.code,s1.fbuy_date = s2.sure_date,s1.fbuy_depotid = s2.depotid,s1.fbuy_depotname = s2.depot_name,s1.fbuy_spsums = s2.spsums,s1.fbuy_fcalcsums = s2.fcalcsums
FROM #temp_vip AS s1
INNER JOIN (
	SELECT vipuser_id,k1.code,k1.sure_date,k1.depotid,k1.depot_name,k1.spsums,k1.fcalcsums
	FROM (
		SELECT ROW_NUMBER() OVER(PARTITION BY MAX(a.vipuser_id) ORDER BY MAX(a.sure_date)) AS xuhao,
			   MAX(a.vipuser_id) AS vipuser_id,
			   MAX(a.code) AS code,
			   MAX(c.depotid) AS depotid,
			   MAX(c.s_name) AS depot_name,
			   MAX(a.sure_date) AS sure_date,
			   SUM(b.s_price*b.nums) spsums,
			   SUM(b.fcalcsums) fcalcsums
		FROM u_retail AS a (NOLOCK)
		INNER JOIN u_retailsub AS b (NOLOCK) ON a.id = b.code
		INNER JOIN b_depot AS c (NOLOCK) ON a.depot_id = c.id
		WHERE ISNULL(a.vipuser_id, '') != ''
		AND ISNULL(a.sure, 0) > 0
		GROUP BY a.id
	) AS k1
	WHERE k1.xuhao = 1
) AS s2 ON s1.vipuser_id = s2.vipuser_id

--最后购买
UPDATE s1 SET s1.ebuy_code = s2.code,s1.ebuy_date = s2.sure_date,s1.ebuy_depotid = s2.depotid,s1.ebuy_depotname = s2.depot_name,s1.ebuy_spsums = s2.spsums,s1.ebuy_fcalcsums = s2.fcalcsums
FROM #temp_vip AS s1
INNER JOIN (
	SELECT vipuser_id,k1.code,k1.sure_date,k1.depotid,k1.depot_name,k1.spsums,k1.fcalcsums
	FROM (
		SELECT ROW_NUMBER() OVER(PARTITION BY MAX(a.vipuser_id) ORDER BY MAX(a.sure_date) DESC) AS xuhao,
			   MAX(a.vipuser_id) AS vipuser_id,
			   MAX(a.code) AS code,
			   MAX(c.depotid) AS depotid,
			   MAX(c.s_name) AS depot_name,
			   MAX(a.sure_date) AS sure_date,
			   SUM(b.s_price*b.nums) spsums,
			   SUM(b.fcalcsums) fcalcsums
		FROM u_retail AS a (NOLOCK)
		INNER JOIN u_retailsub AS b (NOLOCK) ON a.id = b.code
		INNER JOIN b_depot AS c (NOLOCK) ON a.depot_id = c.id
		WHERE ISNULL(a.vipuser_id, '') != ''
		GROUP BY a.id
	) AS k1
	WHERE k1.xuhao = 1
) AS s2 ON s1.vipuser_id = s2.vipuser_id
	   
--最后购买
UPDATE s1 SET s1.expvip_code = s2.code,s1.expvip_name = s2.name
FROM #temp_vip AS s1
INNER JOIN dbo.vip_user AS s2 ON s1.expvip_id = s2.id

--有效积分、总消费金额、储值金额、赠送金额
UPDATE s1 SET s1.centum = s2.centum,s1.account_sums = s2.spsums,s1.balance = s2.balance,s1.waysums = s2.waysums
FROM #temp_vip AS s1
LEFT JOIN dbo.vip_account s2 (NOLOCK) ON s1.vipuser_id = s2.vipuser_id

IF OBJECT_ID('tempdb.dbo.#temp_retail')<>0 DROP TABLE #temp_retail;
SELECT a.id,a.vipuser_id,a.code,a.bill,
       CASE WHEN ISNULL(a.selltype,'') = '' THEN 'Z其他' ELSE a.selltype END AS selltype ,
       CASE WHEN ISNULL(a.salestype,'') = '' THEN 'Z其他' ELSE a.salestype END AS salestype ,
       a.dk_centum,
       a.depot_id,t1.clothing_id,t1.clothingid,t1.rptsize_id,t1.style_id,t1.color_id,t1.size_id,
       a.sure,a.chk_sure,a.set_date,a.chk_name,a.chk_date,a.sure_date,a.sure_name,a.comment,a.cr_date,a.cr_name,
       b.nums,b.j_cost,b.j_price,b.x_price,b.discount,b.s_price,b.fcalcprice,b.fcalcsums,
       CASE WHEN b.states = -1 THEN '赠送' WHEN b.nums < 0 THEN '退货' ELSE '销售' END AS sale_status,
       c.vip_name,c.st_sex,c.st_birthday,c.st_birthday_year,c.st_birthday_month,c.brith,c.vipcode,c.card_type,
       c.vip_up_date,c.vip_cr_date,c.vip_depotname,c.vip_mobtel,
       c.st_address,c.fbuy_code,c.fbuy_depotid,c.fbuy_depotname,c.fbuy_date,c.fbuy_spsums,c.fbuy_fcalcsums,
       c.ebuy_code,c.ebuy_depotid,c.ebuy_depotname,c.ebuy_date,c.ebuy_spsums,c.ebuy_fcalcsums,c.expvip_code,
       c.expvip_name,c.st_profession,c.vip_comment,c.employe_code,c.employe_name,c.baby_name1,c.baby_sex1,
       c.baby_birth1,c.baby_name2,c.baby_sex2,c.baby_birth2,c.st_tixing,c.st_changhe,c.st_fuse,c.st_lianggan,
       c.st_wuguanlunkuo,c.st_lengnuan,c.st_xihuanyanse,c.st_xingquaihao,c.st_xiaihuati,c.st_jihuidian,
       c.st_dongjing,c.st_tzname,c.st_region,c.st_likestyle,c.st_uppersize,c.st_lowersize,c.st_pay,c.st_grab,
       c.st_apply,c.st_minprice,c.st_maxprice,c.st_recommend,c.centum,c.account_sums,c.balance,c.waysums
INTO #temp_retail
FROM dbo.u_retail AS a
INNER JOIN #temp_retail_id AS ctb ON a.id = ctb.id
INNER JOIN dbo.u_retailsub AS b ON a.id = b.code
INNER JOIN #cloth AS t1 ON b.clothing_id = t1.clothing_id
INNER JOIN #temp_vip AS c ON a.vipuser_id = c.vipuser_id

ALTER TABLE #temp_retail ADD xfcs INT

IF OBJECT_ID('tempdb..#temp1') <> 0 DROP TABLE #temp1;
SELECT a.vipuser_id,COUNT(1) AS xfcs
INTO #temp1
FROM dbo.u_retail AS a
INNER JOIN (SELECT vipuser_id FROM #temp_retail_id GROUP BY vipuser_id) AS t1 ON a.vipuser_id = t1.vipuser_id
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND ISNULL(a.sure, 0) > 0
GROUP BY a.vipuser_id;

UPDATE a SET a.xfcs = b.xfcs
FROM #temp_retail AS a
INNER JOIN #temp1 AS b ON a.vipuser_id = b.vipuser_id; 

SELECT a.depot_id,a.style_id,a.rptsize_id,
	   b.depotid,b.s_name AS depot_name,
       a.clothingid,
	   c.styleid,c.s_name AS style_name,c.helpid AS style_help,
	   d.colorid,d.colorname AS color_name,
	   e.sizeid,e.sizename AS size_name,e.showorder AS size_showorder,
	   a.code,a.bill,a.selltype,a.salestype,a.dk_centum,
       a.cr_name,a.chk_name,a.sure_name,a.comment,
       CONVERT(VARCHAR(10), a.set_date, 126) AS set_date,
       CONVERT(VARCHAR(10), a.cr_date, 126) AS cr_date,
       CONVERT(VARCHAR(10), a.chk_date, 126) AS chk_date,
       CONVERT(VARCHAR(10), a.sure_date, 126) AS sure_date,
       a.nums,a.j_cost,a.j_price,a.x_price,
       a.discount,a.s_price,a.fcalcprice,a.fcalcsums,a.sale_status,
	   a.vip_name,a.st_sex,a.st_birthday,a.st_birthday_year,a.st_birthday_month,a.brith,a.vipcode,
       a.card_type,a.vip_up_date,a.vip_cr_date,a.vip_depotname,a.vip_mobtel,a.st_address,a.fbuy_code,a.fbuy_depotid,
       a.fbuy_depotname,a.fbuy_date,a.fbuy_spsums,a.fbuy_fcalcsums,a.ebuy_code,a.ebuy_depotid,
       a.ebuy_depotname,a.ebuy_date,a.ebuy_spsums,a.ebuy_fcalcsums,a.expvip_code,a.expvip_name,
       a.st_profession,a.vip_comment,a.employe_code,a.employe_name,a.baby_name1,a.baby_sex1,a.baby_birth1,
       a.baby_name2,a.baby_sex2,a.baby_birth2,a.st_tixing,a.st_changhe,a.st_fuse,a.st_lianggan,a.st_wuguanlunkuo,
       a.st_lengnuan,a.st_xihuanyanse,a.st_xingquaihao,a.st_xiaihuati,a.st_jihuidian,a.st_dongjing,a.st_tzname,
       a.st_region,a.st_likestyle,a.st_uppersize,a.st_lowersize,a.st_pay,a.st_grab,a.st_apply,a.st_minprice,
       a.st_maxprice,a.st_recommend,a.centum,a.account_sums,a.balance,a.waysums,a.xfcs,
       a.j_price * a.nums AS jpsums,
       a.x_price * a.nums AS xpsums,
       a.s_price * a.nums AS spsums,
       a.j_cost * a.nums AS jcsums,
       c.x_price * a.nums AS st_xpsums,
       c.j_cost * a.nums AS st_jcsums,
       c.j_price * a.nums AS st_jpsums
INTO " + data_table + @"
FROM #temp_retail AS a
INNER JOIN dbo.b_depot AS b ON a.depot_id = b.id
INNER JOIN dbo.b_style AS c ON a.style_id = c.id
INNER JOIN dbo.b_color AS d ON a.color_id = d.id
INNER JOIN dbo.b_size AS e ON a.size_id = e.id");
            // The property names must match @filter_begdate and @filter_enddate in the script.
            // BETWEEN includes both ends of the range.
            sql.Execute(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }
        #endregion



    }
}
