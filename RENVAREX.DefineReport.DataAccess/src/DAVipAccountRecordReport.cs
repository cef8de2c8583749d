/*
 * Builds and runs the SQL for the member account change report and its pick lists. query puts
 * recharge, reverse-recharge and stored-value use rows for one member into a temp table, then
 * reads them back newest first. The other methods each run one grouped SELECT for a lookup list,
 * except vipbalancequery, which first stages one store's recharge bills and their staff names in
 * temp tables. Most methods match the member by vipcode, mobile number or member code equal to
 * filter_code; values are bound as named parameters on an anonymous object, and no state is kept
 * between calls.
 */
using System.Text;
using System.Data;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 会员账户变动表
    /// </summary>
    public class DAVipAccountRecordReport
    {
        /// <summary>
        /// Returns the account movement rows for the member given by filter_code. The script has
        /// three parts, run as one batch through QueryTable: temp table setup, one to three INSERT
        /// blocks chosen by filter_states, then a final SELECT with an optional date range.
        /// </summary>
        public DataTable query(DbBase db,CloudParamEntity p)
        {
            StringBuilder s = new StringBuilder();
            // Each INSERT fills all twelve columns. Recharge and reverse-recharge rows put their
            // amounts in balance and waysums and set the use_ pair to 0, while use rows do the
            // opposite. The table is dropped first, so a second run on the same connection does
            // not fail on CREATE.
            s.AppendLine(@"DECLARE @filter_text varchar(100);
SET @filter_text=@filter_code

IF OBJECT_ID('tempdb..#VipAccountRecord')<>0 DROP TABLE #VipAccountRecord
CREATE TABLE #VipAccountRecord
(
states int,
form_type INT,
id char(36),
code varchar(100),
selltype varchar(100),
sure_date DATETIME,
depotid VARCHAR(100),
depot_name varchar(100),
balance DECIMAL(18,2),
waysums DECIMAL(18,2),
use_balance DECIMAL(18,2),
use_waysums DECIMAL(18,2)
)");

            // With filter_states present, only one block is added: 0 gives recharges (states 1), 1
            // gives reverse recharges (states 2), 2 gives stored-value use (states 3). Any other
            // value adds no INSERT, so the final SELECT returns no rows.
            if (p.CheckParameter("filter_states"))
            {
                // Recharges are vip_balance bills with d_type 0, 2, 3, 4 or 9 and sure above 0,
                // one row per vip_balancesub line of the member.
                if (p.Get("filter_states").Value == "0")
                {
                    s.AppendLine(@"--充值金额
INSERT INTO #VipAccountRecord(states,form_type,id,code,selltype,sure_date,depotid,depot_name,balance,waysums,use_balance,use_waysums)
SELECT 1 as states, 1 AS form_type,a.id,a.code,a.selltype,a.sure_date,c.depotid,c.s_name AS depot_name,isnull(b.balance,0) as balance,
       isnull(b.waysums,0) as waysums,0 AS use_balance,0 AS use_waysums
FROM dbo.vip_balance a (NOLOCK)
INNER JOIN dbo.vip_balancesub b (NOLOCK) ON b.code = a.id
INNER JOIN dbo.b_depot c (NOLOCK) ON c.id = a.depot_id
INNER JOIN dbo.vip_user d (NOLOCK) ON d.id = b.vipuser_id
WHERE a.d_type IN (0,2,3,4,9) 
AND (d.vipcode = @filter_text OR d.mobtel = @filter_text OR d.code = @filter_text) AND a.sure> 0");
                }

                // Reverse recharges read the same tables but only d_type 1.
                if (p.Get("filter_states").Value == "1")
                {
                    s.AppendLine(@"--反充值金额
INSERT INTO #VipAccountRecord(states,form_type,id,code,selltype,sure_date,depotid,depot_name,balance,waysums,use_balance,use_waysums)
SELECT 2 as states, 2 AS form_type, a.id, a.code, a.selltype, a.sure_date, c.depotid, c.s_name AS depot_name, isnull(b.balance,0) AS balance,
       isnull(b.waysums,0) AS waysums, 0 AS use_balance, 0 AS use_waysums
FROM dbo.vip_balance a (NOLOCK)
INNER JOIN dbo.vip_balancesub b (NOLOCK) ON b.code=a.id
INNER JOIN dbo.b_depot c (NOLOCK) ON c.id=a.depot_id
INNER JOIN dbo.vip_user d (NOLOCK) ON d.id=b.vipuser_id
WHERE a.d_type = 1 
AND (d.vipcode = @filter_text OR d.mobtel = @filter_text OR d.code = @filter_text) AND a.sure>0");
                }

                // Use rows come from vip_account_records with formtype 0 or 12, and take their
                // code, sell type and date from the linked u_retail bill.
                if (p.Get("filter_states").Value == "2")
                {
                    s.AppendLine(@"--使用储值
INSERT INTO #VipAccountRecord(states,form_type,id,code,selltype,sure_date,depotid,depot_name,balance,waysums,use_balance,use_waysums)
SELECT 3 as states, 3 AS form_type,a.id,b.code,b.selltype,b.sure_date,c.depotid,c.s_name AS depot_name,0 as balance,
       0 as waysums,ISNULL(a.balance,0) AS use_balance,ISNULL(a.waysums,0) AS use_waysums 
FROM dbo.vip_account_records a (NOLOCK)
INNER JOIN dbo.u_retail b (NOLOCK) ON a.bill_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON b.depot_id=c.id
INNER JOIN dbo.vip_user d (NOLOCK) ON d.id=a.vipuser_id
WHERE a.formtype in (0,12) 
AND (d.vipcode = @filter_text OR d.mobtel = @filter_text OR d.code = @filter_text)");
                }
            }
            else
            {
                // Without filter_states all three blocks run, so recharges, reverse recharges and
                // use rows are listed together.
                s.AppendLine(@"--充值金额
INSERT INTO #VipAccountRecord(states,form_type,id,code,selltype,sure_date,depotid,depot_name,balance,waysums,use_balance,use_waysums)
SELECT 1 as states, 1 AS form_type,a.id,a.code,a.selltype,a.sure_date,c.depotid,c.s_name AS depot_name,isnull(b.balance,0) as balance,
       isnull(b.waysums,0) as waysums,0 AS use_balance,0 AS use_waysums
FROM dbo.vip_balance a (NOLOCK)
INNER JOIN dbo.vip_balancesub b (NOLOCK) ON b.code = a.id
INNER JOIN dbo.b_depot c (NOLOCK) ON c.id = a.depot_id
INNER JOIN dbo.vip_user d (NOLOCK) ON d.id = b.vipuser_id
WHERE a.d_type IN (0,2,3,4,9) AND(d.vipcode = @filter_text OR d.mobtel = @filter_text OR d.code = @filter_text) AND a.sure>0

--反充值金额
INSERT INTO #VipAccountRecord(states,form_type,id,code,selltype,sure_date,depotid,depot_name,balance,waysums,use_balance,use_waysums)
SELECT 2 as states, 2 AS form_type, a.id, a.code, a.selltype, a.sure_date, c.depotid, c.s_name AS depot_name,
       isnull(b.balance,0) AS balance, isnull(b.waysums,0) AS waysums, 0 AS use_balance, 0 AS use_waysums
FROM dbo.vip_balance a (NOLOCK)
INNER JOIN dbo.vip_balancesub b (NOLOCK) ON b.code=a.id
INNER JOIN dbo.b_depot c (NOLOCK) ON c.id=a.depot_id
INNER JOIN dbo.vip_user d (NOLOCK) ON d.id=b.vipuser_id
WHERE a.d_type=1 AND (d.vipcode = @filter_text OR d.mobtel=@filter_text OR d.code=@filter_text) AND a.sure>0

--使用储值
INSERT INTO #VipAccountRecord(states,form_type,id,code,selltype,sure_date,depotid,depot_name,balance,waysums,use_balance,use_waysums)
SELECT 3 as states, 3 AS form_type,a.id,b.code,b.selltype,b.sure_date,c.depotid,c.s_name AS depot_name,0 as balance,0 as waysums,
       ISNULL(a.balance,0) AS use_balance,ISNULL(a.waysums,0) AS use_waysums 
FROM dbo.vip_account_records a (NOLOCK)
INNER JOIN dbo.u_retail b (NOLOCK) ON a.bill_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON b.depot_id=c.id
INNER JOIN dbo.vip_user d (NOLOCK) ON d.id=a.vipuser_id
WHERE a.formtype in (0,12) 
AND (d.vipcode = @filter_text OR d.mobtel=@filter_text OR d.code=@filter_text)");
            }

            // Drops rows whose four amounts are all zero or null. xuhao numbers the remaining rows
            // from 1, newest sure_date first, the same order as the ORDER BY appended below.
            s.AppendLine(@"SELECT ROW_NUMBER() OVER(ORDER BY a.sure_date desc) AS xuhao,* 
FROM #VipAccountRecord a 
WHERE 1=1
AND (ISNULL(a.balance,0) != 0 OR ISNULL(a.waysums,0) != 0 OR ISNULL(a.use_balance,0) != 0 OR ISNULL(a.use_waysums,0) != 0)");

            // Only the presence of filter_date is checked; the range comes from filter_begdate and
            // filter_enddate, and BETWEEN includes both ends.
            if (p.CheckParameter("filter_date"))
            {
                s.AppendLine(" and a.sure_date between @filter_begdate and @filter_enddate");
            }

            s.AppendLine("ORDER BY a.sure_date desc");

            // @filter_code feeds @filter_text at the top of the script, and every INSERT compares
            // the member against @filter_text.
            return db.QueryTable(s.ToString(),new
            {
                filter_code = p.Get("filter_code").Value,
                filter_states=p.Get("filter_states").ToInt32(),
                filter_date=p.Get("filter_date").Value,
                filter_begdate=p.Get("filter_begdate").Value,
                filter_enddate=p.Get("filter_enddate").Value
            });
        }
        /// <summary>
        /// 获取会员零售单号
        /// </summary>
        public DbArray retailquery(DbBase db, CloudParamEntity p)
        {
            StringBuilder s = new StringBuilder();
            // Gives one row per retail bill on which the member has account records. spsums is
            // summed over that bill's records, while znums and fcalcsums are the bill's own values
            // repeated on each joined row, so MAX returns that value once. boxid numbers bills by
            // code.
            s.AppendLine(@"SELECT ROW_NUMBER() OVER(ORDER BY b.code) AS boxid,b.code,b.set_date,c.depotid,c.s_name AS depot_name,MAX(b.znums) AS znums,SUM(a.spsums) AS spsums,MAX(b.fcalcsums) AS fcalcsums
FROM dbo.vip_account_records a (NOLOCK)
INNER JOIN dbo.u_retail b (NOLOCK) ON a.bill_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON b.depot_id=c.id
INNER JOIN dbo.vip_user d (NOLOCK) ON d.id=a.vipuser_id
WHERE (d.vipcode = @filter_code OR d.mobtel=@filter_code OR d.code=@filter_code)
GROUP BY b.code,b.set_date,c.depotid,c.s_name");

            return db.Query(s.ToString(), new { filter_code = p.Get("filter_code").Value });

        }

        /// <summary>
        /// 获取积分调整单号
        /// </summary>
        public DbArray jfchangequery(DbBase db, CloudParamEntity p)
        {
            StringBuilder s = new StringBuilder();
            // Lists the member's point change bills of one selltype. jfchangehgquery and
            // jfchangedkquery run the same SQL with only that literal changed. Because c.centum is
            // grouped, a bill whose lines carry two different centum values yields two rows.
            s.AppendLine(@"SELECT ROW_NUMBER() OVER(ORDER BY b.code) AS boxid,b.code,b.set_date,b.set_text,c.centum
FROM dbo.vip_account_records a (NOLOCK)
INNER JOIN dbo.vip_jfchange b (NOLOCK) ON a.bill_id=b.id
INNER JOIN dbo.vip_jfchangesub c (NOLOCK) ON b.id=c.code
INNER JOIN dbo.vip_user d (NOLOCK) ON d.id=a.vipuser_id
WHERE b.selltype='积分调整' and (d.vipcode = @filter_code OR d.mobtel=@filter_code OR d.code=@filter_code)
GROUP BY b.code,b.set_date,b.set_text,c.centum;");
            return db.Query(s.ToString(), new { filter_code = p.Get("filter_code").Value });
        }
        /// <summary>
        /// 获取积分换购单号
        /// </summary>
        public DbArray jfchangehgquery(DbBase db, CloudParamEntity p)
        {
            StringBuilder s = new StringBuilder();
            s.AppendLine(@"SELECT ROW_NUMBER() OVER(ORDER BY b.code) AS boxid,b.code,b.set_date,b.set_text,c.centum
FROM dbo.vip_account_records a (NOLOCK)
INNER JOIN dbo.vip_jfchange b (NOLOCK) ON a.bill_id=b.id
INNER JOIN dbo.vip_jfchangesub c (NOLOCK) ON b.id=c.code
INNER JOIN dbo.vip_user d (NOLOCK) ON d.id=a.vipuser_id
WHERE b.selltype='积分换购' and (d.vipcode = @filter_code OR d.mobtel=@filter_code OR d.code=@filter_code)
GROUP BY b.code,b.set_date,b.set_text,c.centum;");
            return db.Query(s.ToString(), new { filter_code = p.Get("filter_code").Value });
        }
        /// <summary>
        /// 获取积分抵扣单号
        /// </summary>
        public DbArray jfchangedkquery(DbBase db, CloudParamEntity p)
        {
            StringBuilder s = new StringBuilder();
            s.AppendLine(@"SELECT ROW_NUMBER() OVER(ORDER BY b.code) AS boxid,b.code,b.set_date,b.set_text,c.centum
FROM dbo.vip_account_records a (NOLOCK)
INNER JOIN dbo.vip_jfchange b (NOLOCK) ON a.bill_id=b.id
INNER JOIN dbo.vip_jfchangesub c (NOLOCK) ON b.id=c.code
INNER JOIN dbo.vip_user d (NOLOCK) ON d.id=a.vipuser_id
WHERE b.selltype='积分抵扣' and (d.vipcode = @filter_code OR d.mobtel=@filter_code OR d.code=@filter_code)
GROUP BY b.code,b.set_date,b.set_text,c.centum;");
            return db.Query(s.ToString(), new { filter_code = p.Get("filter_code").Value });
        }

        /// <summary>
        /// 获取会员使用的卡劵编号
        /// </summary>
        public DbArray getvipticket(DbBase db, CloudParamEntity p)
        {
            StringBuilder s = new StringBuilder();
            // The WHERE test on d2.depotid drops tickets whose use_depot_id matches no store, so
            // this LEFT JOIN filters like an inner join. GROUP BY merges repeated ticket and store
            // pairs.
            s.AppendLine(@"SELECT ROW_NUMBER() OVER(ORDER BY a.code) AS boxid,a.code,a.name,a.znums,c.name AS jleix,d2.depotid,d2.s_name
FROM dbo.vip_ticket a (NOLOCK)
INNER JOIN vip_ticketsub b (NOLOCK) ON a.id=b.code
INNER JOIN vip_ticktype c (NOLOCK) ON a.ticktype_id=c.id
INNER JOIN dbo.vip_user d (NOLOCK) ON d.id=b.vipuser_id
LEFT JOIN dbo.b_depot d2 ON b.use_depot_id = d2.id
WHERE d2.depotid IS NOT NULL AND (d.vipcode = @filter_code OR d.mobtel=@filter_code OR d.code=@filter_code)
GROUP BY a.code,a.name,a.znums,c.name,d2.depotid,d2.s_name;");
            return db.Query(s.ToString(), new { filter_code = p.Get("filter_code").Value });
        }

        /// <summary>
        /// Returns recharge bills of the current store (p.Depot_Id) confirmed between the two date
        /// strings, which come as arguments rather than from p. Bill ids are staged in #balance,
        /// expanded to staff names in #emp and folded into one list per bill in #balance_emp, then
        /// joined back for the final rows.
        /// </summary>
        public DbArray vipbalancequery(DbBase db, CloudParamEntity p,string filter_begdate,string filter_enddate)
        {
            StringBuilder s = new StringBuilder();
            // FOR XML PATH('') chains ',name' for each staff row and STUFF removes the first
            // comma: names A and B give ',A,B', then 'A,B'. account_amount and account_money are
            // the member's vip_account totals, not the bill's, and lines with zero or null balance
            // and waysums are left out.
            s.AppendLine(@"
if object_id('tempdb..#balance')<>0 drop table #balance
select a.id,a.depot_id into #balance from  vip_balance a where a.depot_id=@depot_id
AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate;

if OBJECT_ID('tempdb.dbo.#emp')<>0 DROP TABLE #emp;
select c.id,b.name into #emp from #balance c inner join 
vip_balance_emp a on c.id=a.code left join b_employe  b on a.emp_id=b.id

 if OBJECT_ID('tempdb.dbo.#balance_emp')<>0 DROP TABLE #balance_emp;
select c.id,stuff((select ','+t1.name from #emp t1 where t1.id=c.id  for xml path('')),1,1,'')emp_name into #balance_emp from 
#balance c

SELECT ROW_NUMBER() OVER(ORDER BY a.code) AS xuhao, a.code,d.vipcode,a.set_date,a.set_text,
a.cr_date,a.cr_name,a.sure_date,a.sure_name,a.sure_comment,a.comment,c.depotid,
c.s_name AS depot_name,b.balance,b.waysums,e.balance AS account_amount,e.waysums AS account_money,a.id,emp.emp_name
FROM #balance an
inner join dbo.vip_balance a on an.id=a.id
INNER JOIN dbo.vip_balancesub b ON an.id=b.code 
INNER JOIN dbo.b_depot c ON c.id=an.depot_id
INNER JOIN dbo.vip_user d ON d.id=b.vipuser_id
left join #balance_emp emp on an.id=emp.id
LEFT JOIN dbo.vip_account e ON e.vipuser_id=b.vipuser_id
WHERE (isnull(b.balance,0)!=0 or isnull(b.waysums,0)!=0) 

");
            return db.Query(s.ToString(),new { filter_begdate = filter_begdate, filter_enddate = filter_enddate, depot_id = p.Depot_Id });
        }
    }
}
