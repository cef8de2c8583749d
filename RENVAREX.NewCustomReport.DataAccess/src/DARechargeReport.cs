/*
 * Builds a recharge and spending summary per VIP member in one batch. #tmp first receives one row
 * per VIP user whose own depot (vip_user.depot_id) appears in the permission list #dpt. Seven
 * UPDATE ... FROM steps then fill in the period figures (retail totals, payments under two payment
 * codes, recharges) and the lifetime figures (all recharges, account balances, all retail and
 * points). Every update matches on both vipuser_id and depot_id, so only activity recorded at the
 * member's own depot is counted. A member with no matching activity keeps NULL rather than 0.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DARechargeReport
    {
        /// <summary>
        /// filter_begdate and filter_enddate limit only the period columns; the lifetime columns
        /// ignore them.
        /// </summary>
        public string GetVipRecharge(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            string filter_begdate = p.Get("filter_begdate").Value;
            string filter_enddate = p.Get("filter_enddate").Value;
            string filter_text = p.Get("filter_text").Value;

            // This is called before #tmp is created, so its SQL comes first in the batch. The
            // insert below reads the allowed depots from #dpt.
            sql.AddPowerDepot(p);
            // id is an identity key, so rows are numbered 1, 2, 3 in insert order. All amount
            // columns start as NULL and are set only by the updates that find a match.
            sql.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#tmp') <> 0 DROP TABLE #tmp;
CREATE TABLE #tmp
(
id bigint IDENTITY(1, 1) PRIMARY KEY
, depot_id bigint
, depotid varchar(200)                  --店铺编号
, depot_name varchar(200)               --名称
, vipuser_id bigint                     
, vipcode varchar(200)                  --VIP卡号
, viptype_name varchar(200)             --卡类型名称
, vipname varchar(200)                  --顾客姓名
, mobtel varchar(200)                   --手机号
, st_birthday date                      --生日
, cr_date datetime                      --开卡日期
, lastbuydate datetime                  --最后消费日期
, zdwxfts int                           --最大未消费天数

, segment_real_sums decimal(18, 6)      --本期消费金额
, segment_nums decimal(18, 6)           --本期消费数量
, segment_vipcentum decimal(18, 6)      --本期积分

, fcalcsums decimal(18, 6)              --本期充值消费额
, fcalcsums2 decimal(18, 6)             --本期赠送消费额
, fcalcsums3 decimal(18, 6)             --本期充值总消费额

, balance decimal(18, 6)                --本期充值金额
, waysums decimal(18, 6)                --本期充值赠送额
, zcbalance decimal(18, 6)              --本期总充值金额

, ljbalance decimal(18, 6)               --累计充值金额
, ljwaysums decimal(18, 6)               --累计充值赠送额
, ljzcbalance decimal(18, 6)             --累计充值总额
, account_amount decimal(18, 6)          --当前充值余额
, account_money decimal(18, 6)           --当前充值赠送余额
, account_ze decimal(18, 6)              --当前充值总余额

, realsale_sums decimal(18, 6)           --累计消费金额
, accumulative_integral decimal(18, 6)   --累计积分
, effective_integral decimal(18, 6)      --当前有效积分
)");

            // zdwxfts counts the days from lastbuydate to now; a last purchase ten days ago gives
            // 10, and a member who never bought gets NULL. The inner joins drop members that lack
            // a vip_type or depot row.
            sql.Sql.AppendLine(@"
INSERT INTO #tmp (
  depot_id
, depotid                --店铺编号
, depot_name             --店铺名称
, vipuser_id                     
, vipcode                --VIP卡号
, viptype_name           --卡类型名称
, vipname                --顾客姓名
, mobtel                 --手机号
, st_birthday            --生日
, cr_date                --开卡日期
, lastbuydate            --最后消费日期
, zdwxfts                --最大未消费天数
)
--会员信息
SELECT f.id,f.depotid,f.s_name AS depot_name,a.id,a.vipcode,d.code+' '+d.name AS viptype_name,
a.name AS vipname,a.mobtel,a.st_birthday,a.cr_date,a.lastbuydate,
DATEDIFF(DAY,a.lastbuydate,GETDATE()) AS zdwxfts
FROM dbo.vip_user a (NOLOCK) 
INNER JOIN dbo.vip_type (nolock) d ON a.viptype_id = d.id
INNER JOIN dbo.b_depot f (NOLOCK) ON f.id=a.depot_id
where  EXISTS(SELECT 1 FROM #dpt t1 WHERE f.id=t1.id);
");
            // The period amount is the sum of quantity times price over the lines; for example,
            // lines of 2 x 50 and 1 x 30 give 130. NULL quantities or prices count as 0. Only
            // retail that has a VIP and a confirmation date within the range is counted.
            sql.Sql.AppendLine(@"
UPDATE #tmp 
SET   segment_real_sums = main.segment_real_sums
    , segment_vipcentum = main.segment_vipcentum
    , segment_nums = main.segment_nums
FROM  (
  --本期消费金额,本期消费数量,本期积分
SELECT retail.vipuser_id,retail.depot_id
         ,SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.s_price, 0)) segment_real_sums --本期消费金额
         ,SUM(ISNULL(retailsub.vipcentum, 0)) segment_vipcentum  --本期积分
         ,SUM(ISNULL(retailsub.nums, 0)) segment_nums  --本期消费数量
  FROM u_retail retail (NOLOCK)
  INNER JOIN u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  WHERE retail.vipuser_id IS NOT NULL
        AND retail.sure_date IS NOT NULL
        AND retail.sure_date BETWEEN @filter_begdate AND @filter_enddate
  GROUP BY retail.vipuser_id,retail.depot_id
) main
WHERE main.vipuser_id = #tmp.vipuser_id and #tmp.depot_id=main.depot_id ;");
            // Only payment rows with code 2005 and a non-zero amount are summed, per member and
            // retail depot, for confirmed retail in the period.
            sql.Sql.AppendLine(@"
UPDATE #tmp 
SET   fcalcsums = main.fcalcsums
FROM  (
    --本期充值消费额
    SELECT a.vipuser_id,a.depot_id,
    SUM(ISNULL(d.sums,0)) as fcalcsums 
    FROM dbo.u_retail a (NOLOCK)
    INNER JOIN u_retailskfs d (NOLOCK) ON a.id=d.code
    WHERE sure>0 AND d.skfs_id='2005' AND ISNULL(d.sums,0)<>0
    AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
    AND a.vipuser_id IS NOT NULL
    GROUP BY a.vipuser_id,a.depot_id
) main
WHERE main.vipuser_id = #tmp.vipuser_id and #tmp.depot_id=main.depot_id ;");
            // This repeats the step above for payment code 2006.
            sql.Sql.AppendLine(@"
UPDATE #tmp 
SET   fcalcsums2 = main.fcalcsums2
FROM  (
    --本期赠送消费额
    SELECT a.vipuser_id,a.depot_id,
    SUM(ISNULL(d.sums,0)) as fcalcsums2 
    FROM dbo.u_retail a (NOLOCK)
    INNER JOIN u_retailskfs d (NOLOCK) ON a.id=d.code
    WHERE sure>0 AND d.skfs_id='2006' AND ISNULL(d.sums,0)<>0
    AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
    AND a.vipuser_id IS NOT NULL
    GROUP BY a.vipuser_id,a.depot_id
) main
WHERE main.vipuser_id = #tmp.vipuser_id and #tmp.depot_id=main.depot_id ;");
            // Both codes are summed together, so fcalcsums3 equals fcalcsums plus fcalcsums2 with
            // NULL read as 0; for example, 80 and NULL give 80.
            sql.Sql.AppendLine(@"
UPDATE #tmp 
SET   fcalcsums3 = main.fcalcsums3
FROM  (
    --本期充值总消费额
    SELECT a.vipuser_id,a.depot_id,
    sum(ISNULL(d.sums,0)) as fcalcsums3 
    FROM dbo.u_retail a (NOLOCK)
    INNER JOIN u_retailskfs d (NOLOCK) ON a.id=d.code
    WHERE sure>0 AND d.skfs_id IN('2005','2006') AND ISNULL(d.sums,0)<>0
    AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
    AND a.vipuser_id IS NOT NULL
    GROUP BY a.vipuser_id,a.depot_id
) main
WHERE main.vipuser_id = #tmp.vipuser_id and #tmp.depot_id=main.depot_id ;");
            // Recharges are grouped by the depot of the vip_balance document and by the member on
            // each sub-row. zcbalance adds the two sums; for example, 500 recharged and 50 given
            // gives 550.
            sql.Sql.AppendLine(@"
UPDATE #tmp 
SET   balance = main.balance
    , waysums = main.waysums
    , zcbalance = main.zcbalance
FROM  (
    --本期充值金额,本期充值赠送额,本期总充值金额
    SELECT b.vipuser_id,a.depot_id,
    SUM(ISNULL(b.balance,0)) AS balance,
    SUM(ISNULL(b.waysums,0)) AS waysums,
    SUM(ISNULL(b.balance,0)) + SUM(ISNULL(b.waysums,0)) AS zcbalance
    FROM dbo.vip_balance a (NOLOCK)
    INNER JOIN dbo.vip_balancesub b (NOLOCK) ON a.id=b.code
    WHERE b.vipuser_id IS NOT NULL 
    AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
    GROUP BY b.vipuser_id,a.depot_id
) main
WHERE main.vipuser_id = #tmp.vipuser_id and #tmp.depot_id=main.depot_id ;");
            // This step has no date filter, so its sums cover all recharges. The inner join to
            // vip_account drops members without an account row, and the account balances are
            // included in the grouping so they can be selected next to the sums. account_ze adds
            // balance and waysums directly, so it is NULL if either one is NULL.
            sql.Sql.AppendLine(@"
UPDATE #tmp 
SET   ljbalance = main.ljbalance
    , ljwaysums = main.ljwaysums
    , ljzcbalance = main.ljzcbalance
    , account_amount = main.account_amount
    , account_money = main.account_money
    , account_ze = main.account_ze
FROM  (
    --累计充值金额,累计充值赠送额,累计充值总额,当前充值余额,当前充值赠送余额,当前充值总余额
    SELECT b.vipuser_id,a.depot_id,
    SUM(ISNULL(b.balance,0)) AS ljbalance,
    SUM(ISNULL(b.waysums,0)) AS ljwaysums,
    SUM(ISNULL(b.balance,0)) + SUM(ISNULL(b.waysums,0)) AS ljzcbalance,
    e.balance AS account_amount,
    e.waysums AS account_money,
    e.balance + e.waysums AS account_ze
    FROM dbo.vip_balance a (NOLOCK)
    INNER JOIN dbo.vip_balancesub b (NOLOCK) ON a.id=b.code
    INNER JOIN dbo.vip_account e ON e.vipuser_id=b.vipuser_id
    WHERE b.vipuser_id IS NOT NULL
    GROUP BY b.vipuser_id,e.balance,e.waysums,a.depot_id
) main
WHERE main.vipuser_id = #tmp.vipuser_id and #tmp.depot_id=main.depot_id ;");
            // Lifetime retail requires only a VIP and a non-null confirmation date, with no range.
            // effective_integral is the account's centum value, repeated for each member and depot
            // group.
            sql.Sql.AppendLine(@"
UPDATE #tmp 
SET   realsale_sums = main.realsale_sums
    , accumulative_integral = main.accumulative_integral
    , effective_integral = main.effective_integral
FROM  (
    --累计消费金额,累计积分,有效积分,最后消费时间
    SELECT retail.vipuser_id,retail.depot_id
             ,SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.s_price, 0)) realsale_sums
             ,SUM(ISNULL(retailsub.vipcentum, 0)) accumulative_integral
             ,account.centum effective_integral
      FROM u_retail retail (NOLOCK)
      INNER JOIN u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
      INNER JOIN vip_account account (NOLOCK) ON account.vipuser_id = retail.vipuser_id
      WHERE retail.vipuser_id IS NOT NULL AND retail.sure_date IS NOT NULL
      GROUP BY retail.vipuser_id,account.centum,retail.depot_id
) main
WHERE main.vipuser_id = #tmp.vipuser_id and #tmp.depot_id=main.depot_id ;");
            // SELECT INTO creates the target with exactly the columns of #tmp, including id and
            // depot_id.
            sql.Sql.AppendLine(@"select * INTO @@temptable from #tmp;");
            // Only the two dates are bound. Their names match the @filter_begdate and
            // @filter_enddate markers in the period steps.
            sql.Execute(new
            {
                filter_begdate = filter_begdate,
                filter_enddate = filter_enddate,
            });

            return sql.TableName;
        }
        

    }
}
