/*
 * Builds one SQL batch that reports, for each merchant in the #jms temp table, its account
 * balance, credit limit, amounts tied up in allocated goods, deposit balance and temporary credit.
 * AddPowerMerchant is called before anything references #jms, which the batch then narrows for
 * KhManage users. Temp tables for deposits and temporary quotas are built first and left-joined
 * into a final SELECT INTO, and the builder's table name is returned.
 */
using System.Linq;
using System.Data.SqlClient;
using Cloud.Public.BusinessLogic;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DASettlementCurrentBalanceReport
    {
        public string GetSettlementCurrentBalance(DbReport db,CloudParamEntity p)
        {
            var sqlbuilder = new SqlBuilderEntity(db);
            sqlbuilder.AddPowerMerchant(p);

            if (p.UserType == EnumUserType.KhManage)
            {
               // For KhManage users, keeps only merchants whose parentid equals @parentid, bound
               // from p.Parent_Id at Execute. The t1.id<>t1.parentid test also drops merchants
               // that are their own parent.
               sqlbuilder.AppendLine(@"delete a from #jms a where not exists(select 1 from b_merchant t1 where a.id = t1.id and t1.parentid = @parentid and t1.id<>t1.parentid);");
            }

            // AppendFormat treats braces as format items, so any literal brace added to this SQL
            // must be doubled. djye is yfsums minus yssums over confirmed d_type 1 records, and
            // dj_kyye negates it: djye -500 with djkj_sums1 200 gives 500 - 200 = 300. For
            // xj_kyye, yssums 1000, yfsums 1500, credit 2000, phwf_sums2 600, djkj_sums1 100 and
            // tzwf_sums2 50 give 1000 - 1500 + 2000 - (600 - 100 + 50) = 950. Temporary quotas
            // count p_pfsums or p_fhsums only while their date is today or later, plus unexpired
            // approved u_quota_sp rows.
            sqlbuilder.Sql.AppendFormat(@"
--计算订金
IF OBJECT_ID('tempdb..#merch_dj')<>0 DROP TABLE #merch_dj;
SELECT a.merchant_id,SUM(ISNULL(b.yfsums,0)-ISNULL(b.yssums,0)) AS djye
INTO #merch_dj
FROM dbo.u_certmch a (NOLOCK),dbo.u_certsub b (NOLOCK)
WHERE a.id=b.code AND a.d_type=1 AND a.sure>0 AND EXISTS(SELECT 1 FROM #jms t1 WHERE t1.id = a.merchant_id)    
    and a.sure > 0
GROUP BY a.merchant_id;

--计算临时信誉额度
IF OBJECT_ID('tempdb..#merch_sums1')<>0 DROP TABLE #merch_sums1;
SELECT a.merchant_id,SUM(CASE a.by_sell WHEN 1 THEN a.sqsums END) AS sell_sums,
	SUM(CASE a.d_type WHEN 0 THEN a.sqsums END ) AS quota_sums
INTO #merch_sums1
FROM dbo.u_quota_sp a,#jms t1
WHERE a.merchant_id = t1.id
	AND a.chk_sure > 0
	AND a.end_date >= CAST(GETDATE() AS DATE)
GROUP BY a.merchant_id;

--计算占用
WITH sub AS 
(
	SELECT a.merchant_id,
		SUM(a.phwf_sums) AS phwf_sums,
		SUM(a.phfc_sums) AS phfc_sums,
		SUM(CASE WHEN ISNULL(a.form_type,1) != 3 THEN a.djkj_sums END) AS djkj_sums1,
		SUM(CASE WHEN ISNULL(a.form_type,1) = 3 THEN a.djkj_sums END) AS djkj_sums2,
		SUM(CASE a.form_type WHEN 1 THEN a.phwf_sums END) AS phwf_sums2,
		SUM(CASE a.form_type WHEN 3 THEN a.phwf_sums END) AS phwtz_sums2,
		SUM(CASE a.form_type WHEN 2 THEN a.phwf_sums END) AS tzwf_sums2
	FROM dbo.view_merchant_account_records_ovsure a
	WHERE a.merchant_id IN(SELECT id FROM #jms)
	GROUP BY a.merchant_id
)
SELECT row_number()over(order by mc.merchantid) as xuhao,
    mc.st_area ,--地区
	mc.merchantid ,--编号
	mc.s_name ,--加盟商名称		

    --目前余额 = 应收 - 已收
	CAST(isnull(m2.yfsums, 0) - isnull(m2.yssums, 0) AS NUMERIC(18,2)) xj_mqye ,
	CAST(mc.p_xysums AS NUMERIC(18,2)) as p_xysums,--信誉额度

	--已配未发金额,减去定金占用
	CAST(ISNULL(s1.phwf_sums2,0) - ISNULL(s1.djkj_sums1,0) AS NUMERIC(18,2)) AS xj_zysums,

    --已配已通知金额
    (CAST(ISNULL(s1.phwf_sums2,0) - ISNULL(s1.djkj_sums1,0) AS NUMERIC(18,2))) - (CAST(ISNULL(s1.phwtz_sums2,0) - ISNULL(s1.djkj_sums2,0) AS NUMERIC(18,2))) AS quota_ytz_zysums,

	--已配未通知金额，计算占用
	CAST(ISNULL(s1.phwtz_sums2,0) - ISNULL(s1.djkj_sums2,0) AS NUMERIC(18,2)) AS quota_tz_zysums,

	--已跨区通知未发，计算占用
	CAST(s1.tzwf_sums2 AS NUMERIC(18,2)) AS msell_tz_zysums,

	--现金可用余额=已收-应收+信誉额度-已配未发金额-定金占用
	CAST(isnull(m2.yssums, 0) - isnull(m2.yfsums, 0) + isnull(mc.p_xysums, 0) - (ISNULL(s1.phwf_sums2,0) - isnull(s1.djkj_sums1, 0) + isnull(s1.tzwf_sums2,0)) AS NUMERIC(18,2)) as  xj_kyye ,

    --定金余额
	CAST(d2.djye AS NUMERIC(18,2)) AS dj_mqye,

	--定金可用占用
	CAST(s1.djkj_sums1 AS NUMERIC(18,2)) AS dj_zysums,

	--目前可用定金=-1*定金可用余额减定金占用
    CAST(-1*ISNULL(d2.djye,0) - ISNULL(s1.djkj_sums1,0) AS NUMERIC(18,2)) AS dj_kyye,	

	--其它字段	
	CAST(mc.p_djsums AS NUMERIC(18,2)) as p_djsums,--冻结金额
	CAST(mc.p_pzsums AS NUMERIC(18,2)) as p_pzsums,--保证金

    --配货临时信誉额
	isnull(case when mc.p_pfdate>=cast(getdate() as date) then mc.p_pfsums end,0) + isnull(d3.quota_sums,0) as quota_sums,
    
	mc.p_pfdate ,--配货临时信誉额到期时间

    --发货临时信誉额
	isnull(case when mc.p_fhdate>=cast(getdate() as date) then mc.p_fhsums end,0) + isnull(d3.sell_sums,0) as sell_sums,
    	
	mc.p_fhdate ,--发货临时信誉额到期时间
	null last_fhdate ,--最后发货日期
	NULL last_skdate ,--最后收款日期
	mc.st_phone ,--联系电话
	mc.comment 
INTO @@temptable
FROM b_merchant AS mc
LEFT JOIN s_merchant_account(nolock) m2 ON mc.id = m2.merchant_id
LEFT JOIN sub s1 ON mc.id = s1.merchant_id
LEFT JOIN #merch_dj d2 on mc.id = d2.merchant_id
left join #merch_sums1 d3 on mc.id = d3.merchant_id
WHERE mc.id IN(SELECT t1.id FROM #jms t1);

 ",p.GetMerchant(1, "a.merchant_id"));
            sqlbuilder.Execute(new { parentid=p.Parent_Id });
            return sqlbuilder.TableName;

    }
    }
}
