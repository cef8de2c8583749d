/*
 * Builds and runs one step of a member consumption report, chosen by the exec_step parameter. Step
 * 01 creates #tmp with one row per depot and member, limited by the caller's depot rights, and
 * copies it into @@temptable. Steps 02 to 04 update the table named by exec_temptable and expect
 * the column layout step 01 creates. Step 02 fills all-time totals, step 03 the first order and
 * step 04 the totals within the date filter. Step 05 reads that table back with dates and amounts
 * formatted and rows numbered, optionally filtered by card code. Each call appends at most one
 * step's SQL, runs it and returns sql.TableName.
 */
using System;
using System.Text.RegularExpressions;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DAMemberConsumptionAnalysisReport
    {
        /// <summary>
        /// 查询会员消费明细数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetMemberConsumptionAnalysisfb(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            sql.AddPowerDepot(param);                               //权限部分
            // Chooses the depot filter in step 01: for 门店用户 only the user's own depot, bound as
            // @depot_id, otherwise every depot listed in #dpt.
            bool depotIf = param.UserType == EnumUserType.门店用户;
            string depotid = param.Depot_Id;
            // This value is checked in step 05. If it is null or empty, the vipcard_code filter
            // is not added.
            string vipcardCode = param.Get( "vipcard_code" ).Value;

            //表结构
            if (param.Get( "exec_step" ).Value == "01,查询VIP信息")
            {
                sql.Sql.Append( @"
IF OBJECT_ID('tempdb..#tmp') <> 0 DROP TABLE #tmp;
CREATE TABLE #tmp
(
id bigint IDENTITY(1, 1) PRIMARY KEY
, depot_id bigint
, depot_code varchar(200)
, depot_name varchar(200)
, merchant1_code varchar(200)
, merchant1_name varchar(200)
, merchant2_code varchar(200)
, merchant2_name varchar(200)
, vipuser_id bigint
, vipuser_code varchar(200)
, vipuser_name varchar(200)
, vipcard_id bigint
, vipcard_code varchar(200)
, viptype_name varchar(200)
, vipuser_telephone varchar(200)        --会员电话
, vipuser_crdate datetime
, empname varchar(200)
, first_consumption_date datetime       --首次消费时间
, consumption_sums decimal(18, 6)       --累计消费金额
, realsale_sums decimal(18, 6)          --累计实销金额
, accumulative_integral decimal(18, 6)  --累计积分
, effective_integral decimal(18, 6)     --有效积分
, last_consumption_date datetime        --最后消费时间
, first_order_code varchar(200)         --首单单号
, first_order_sums decimal(18, 6)       --首单金额
, segment_order_nums int                --段内时间购买次数
, segment_sums decimal(18, 6)           --段内时间消费金额
, segment_real_sums decimal(18, 6)      --段内时间实销金额
, segment_vipcentum decimal(18, 6)      --段内时间累计积分
, segment_nums decimal(18, 6)           --段内时间销售产品数量
, vipuser_birthday_year varchar(4)      --生日(年)
, vipuser_birthday_monthday varchar(5)  --生日(月-日)
, vipuser_st_sex varchar(100)            --性别
, vipcard_crdate datetime               --建卡时间
)
" );
                // The LEFT JOINs keep depots that have no members, so such a depot yields one row
                // with null member columns. A missing birthday becomes 1900-01-01, giving year
                // 1900 and month-day 01-01. For 1990-03-07 the year is 1990, and RIGHT('0' + '3',
                // 2) and RIGHT('0' + '7', 2) give 03-07, while a two-digit month such as 12 stays
                // 12.
                sql.Sql.Append( string.Format( @"
INSERT INTO #tmp (
  depot_id
, depot_code
, depot_name
, merchant1_code
, merchant1_name
, merchant2_code
, merchant2_name
, vipuser_id
, vipuser_code
, vipuser_name
, vipcard_id
, vipcard_code
, viptype_name
, vipuser_telephone
, vipuser_crdate
, empname
, vipuser_birthday_year
, vipuser_birthday_monthday
, vipuser_st_sex
, vipcard_crdate
)
SELECT   depot.id
        ,depot.depotid
        ,depot.s_name
        ,merchant1.merchantid
        ,merchant1.s_name
        ,merchant2.merchantid
        ,merchant2.s_name
        ,vipuser.id
        ,vipuser.code
        ,vipuser.name
        ,vipcard.id
        ,vipcard.code
        ,viptype.name
        ,vipuser.mobtel
        ,vipuser.cr_date
        ,emp.name as empname
        ,DATEPART ( YEAR, ISNULL ( vipuser.st_birthday, '1900-01-01' )) vipuser_birthday_year
        ,RIGHT('0' + CAST(DATEPART ( MONTH, ISNULL ( vipuser.st_birthday, '1900-01-01' )) AS varchar(2)), 2) + '-'
        + RIGHT('0' + CAST(DATEPART ( DAY, ISNULL ( vipuser.st_birthday, '1900-01-01' )) AS varchar(2)), 2) vipuser_birthday_monthday
        ,vipuser.st_sex as vipuser_st_sex
        ,vipcard.cr_date
FROM  b_depot depot (NOLOCK)
LEFT JOIN b_merchant merchant1 (NOLOCK) ON merchant1.id = depot.parentid
LEFT JOIN b_merchant merchant2 (NOLOCK) ON merchant2.id = depot.merchant_id
LEFT JOIN vip_user vipuser (NOLOCK) ON vipuser.depot_id = depot.id
LEFT JOIN vip_type viptype (NOLOCK) ON viptype.id = vipuser.viptype_id
LEFT JOIN vip_cardvip vipcard (NOLOCK) ON vipcard.id = vipuser.vipcard_id
LEFT JOIN b_employe emp (NOLOCK) ON emp.id=vipuser.employe_id
WHERE {0};

SELECT * INTO @@temptable FROM #tmp;
",
                    ( depotIf ? " depot.id = @depot_id" : " EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id = depot.id)" )
                ) );
            }

            //明细: 最早消费金额
            if (param.Get( "exec_step" ).Value == "02,最早消费金额")
            {
                // Only receipts with a sure_date count, and only members who also have a
                // vip_account row are updated, so others keep null totals. consumption_sums
                // multiplies nums by x_price and realsale_sums multiplies nums by s_price, so
                // lines of 2 × 50 and 1 × 30 give 130. effective_integral is the account's centum
                // taken as is, which is why centum is part of the grouping.
                sql.Sql.Append( string.Format( @"
--最早消费时间,累计消费金额,累计实销金额,累计积分,有效积分,最后消费时间
UPDATE {0} 
SET first_consumption_date = main.first_consumption_date
    , consumption_sums = main.consumption_sums
    , realsale_sums = main.realsale_sums
    , accumulative_integral = main.accumulative_integral
    , effective_integral = main.effective_integral
    , last_consumption_date = main.last_consumption_date
FROM  (
  SELECT retail.vipuser_id
         ,MIN(ISNULL(retail.sure_date, '1900-01-01')) first_consumption_date
         ,SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.x_price, 0)) consumption_sums
         ,SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.s_price, 0)) realsale_sums
         ,SUM(ISNULL(retailsub.vipcentum, 0)) accumulative_integral
         ,account.centum effective_integral
         ,MAX (ISNULL(retail.sure_date,'1900-01-01')) last_consumption_date
  FROM u_retail retail (NOLOCK)
  INNER JOIN u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN vip_account account (NOLOCK) ON account.vipuser_id = retail.vipuser_id
  WHERE retail.vipuser_id IS NOT NULL AND retail.sure_date IS NOT NULL
  GROUP BY retail.vipuser_id,account.centum
) main
WHERE main.vipuser_id = {1}.vipuser_id;",
                    GetTempTableName( param ),
                    GetTempTableName( param )
                ) );
            }

            //明细: 首单金额
            if (param.Get( "exec_step" ).Value == "03,首单金额")
            {
                // #DATA holds, for members of depots in #dpt, every receipt whose sure_date equals
                // that member's earliest sure_date; the column max_sure_date holds the MIN. If two
                // receipts share that earliest date, both land in #DATA and the update takes code
                // and spsums from one of them. Members with no confirmed receipt keep null
                // first-order columns.
                sql.Sql.Append( string.Format( @"
IF OBJECT_ID('tempdb..#DATA') <> 0 DROP TABLE #DATA;
SELECT * INTO #DATA FROM (
SELECT asd.vipuser_id
            ,asd.code
            ,asd.spsums
      FROM u_retail asd (NOLOCK) INNER JOIN (
            SELECT xx.vipuser_id,MIN(xx.sure_date) AS max_sure_date
            FROM u_retail xx (NOLOCK)
            WHERE xx.vipuser_id IS NOT NULL AND xx.sure_date IS NOT NULL
			AND xx.vipuser_id IN(SELECT AA.ID FROM VIP_USER AA WHERE AA.depot_id IN(SELECT dpt.ID FROM #dpt dpt))
            GROUP BY xx.vipuser_id
      ) vice ON asd.vipuser_id = vice.vipuser_id AND asd.sure_date = vice.max_sure_date
)A

--首单单号,首单金额
UPDATE aa 
SET first_order_code = bb.code,first_order_sums = bb.spsums
FROM {0} aa INNER JOIN #DATA bb on aa.vipuser_id = bb.vipuser_id;
",
                    GetTempTableName( param )
                ) );
            }

            //明细: 段内时间实销金额
            if (param.Get( "exec_step" ).Value == "04,实销金额")
            {
                // Computes the same sums as step 02, but only for receipts with sure_date between
                // @filter_begdate and @filter_enddate, both ends included, and without the
                // vip_account join. COUNT(DISTINCT retail.id) counts receipts, not lines: one
                // receipt with three lines adds three rows to the join but only one to
                // segment_order_nums.
                sql.Sql.Append( string.Format( @"
--单数,金额,实销金额,积分,产品数量
UPDATE {0}
SET segment_order_nums = main.segment_order_nums
    ,segment_sums = main.segment_sums
    ,segment_real_sums = main.segment_real_sums
    ,segment_vipcentum = main.segment_vipcentum
    ,segment_nums = main.segment_nums
FROM (
  SELECT retail.vipuser_id
         ,COUNT(DISTINCT retail.id) segment_order_nums
         ,SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.x_price, 0)) segment_sums
         ,SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.s_price, 0)) segment_real_sums
         ,SUM(ISNULL(retailsub.vipcentum, 0)) segment_vipcentum
         ,SUM(ISNULL(retailsub.nums, 0)) segment_nums
  FROM u_retail retail (NOLOCK)
  INNER JOIN u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  WHERE retail.vipuser_id IS NOT NULL
        AND retail.sure_date IS NOT NULL
        AND retail.sure_date
        BETWEEN @filter_begdate AND @filter_enddate
  GROUP BY retail.vipuser_id
) main
WHERE main.vipuser_id = {1}.vipuser_id;",
                    GetTempTableName( param ),
                    GetTempTableName( param )
                ) );
            }

            //查询汇总数据
            if (param.Get( "exec_step" ).Value == "05,VIP信息汇总")
            {
                // Style 23 renders dates as yyyy-mm-dd, and amounts are cast to two decimals
                // except first_order_sums, which passes through unchanged. xuhao numbers rows by
                // depot_id, and rows within one depot have no set order.
                sql.Sql.Append( string.Format(
        @"SELECT 
  id
, depot_id
, depot_code
, depot_name
, merchant1_code
, merchant1_name
, merchant2_code
, merchant2_name
, vipuser_id
, vipuser_code
, vipuser_name
, vipcard_id
, vipcard_code
, viptype_name
, vipuser_telephone
, CONVERT(varchar(100), vipuser_crdate, 23) vipuser_crdate
, empname
, CONVERT(varchar(100), first_consumption_date, 23) first_consumption_date
, CAST(consumption_sums AS DECIMAL(18, 2)) consumption_sums
, CAST(realsale_sums AS DECIMAL(18, 2)) realsale_sums
, CAST(accumulative_integral AS DECIMAL(18, 2)) accumulative_integral
, CAST(effective_integral AS DECIMAL(18, 2)) effective_integral
, CONVERT(varchar(100), last_consumption_date, 23) last_consumption_date
, first_order_code
, first_order_sums
, segment_order_nums
, CAST(segment_sums AS DECIMAL(18, 2)) segment_sums
, CAST(segment_real_sums AS DECIMAL(18, 2)) segment_real_sums
, CAST(segment_vipcentum AS DECIMAL(18, 2)) segment_vipcentum
, CAST(segment_nums AS DECIMAL(18, 2)) segment_nums
, vipuser_birthday_year
, vipuser_birthday_monthday
, vipuser_st_sex
, CONVERT(varchar(100), vipcard_crdate, 23) vipcard_crdate
,ROW_NUMBER() OVER(ORDER BY depot_id) as xuhao 
INTO @@temptable
FROM {0}",
                    GetTempTableName( param )
                ) );

                // The WHERE clause follows FROM, so it only narrows the step 05 result, and the
                // earlier steps ignore the card code.
                if (!string.IsNullOrEmpty(vipcardCode))
                {
                    sql.Sql.AppendLine( @" where vipcard_code = @vipcard_code" );
                }
            }

            // All four values are bound on every step, even though each step's SQL uses only some
            // of them. If exec_step matches none of the five labels, no statement is appended
            // before this call.
            sql.Execute( new
                {
                    filter_begdate = param.Get( "filter_begdate" ).Value,
                    filter_enddate = param.Get( "filter_enddate" ).Value,
                    vipcard_code = param.Get( "vipcard_code" ).Value,
                    depot_id = depotid
                } );

            return sql.TableName;
        }

        /// <summary>
        /// Returns the exec_temptable value for splicing into the SQL text with string.Format,
        /// because a table name cannot be bound as a parameter. The pattern accepts only word
        /// characters, @, #, $, dots and bracketed segments, so #abc and [dbo].[t x] pass. Null, an
        /// empty string, or a value with a space or semicolon outside brackets throws
        /// ArgumentException.
        /// </summary>
        private static string GetTempTableName(CloudParamEntity param)
        {
            string name = param.Get( "exec_temptable" ).Value;
            if (name == null || !Regex.IsMatch( name, @"^(?:[\w@#$.]|\[[^\]]*\])+$" ))
            {
                throw new ArgumentException( "exec_temptable" );
            }
            return name;
        }
    }
}
