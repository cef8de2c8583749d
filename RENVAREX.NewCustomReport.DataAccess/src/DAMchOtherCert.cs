/*
 * Builds a per-merchant balance report of yfsums minus yssums from confirmed u_certmchext
 * documents. For each merchant in #jms it holds the balance before begdate, the period sums and
 * the balance up to enddate, joined with the merchant code and name into @@temptable.
 */
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
	public class DAMchOtherCert
	{
		
		public string GetData(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AddPowerMerchant(p);

            // #tmp starts with every merchant in #jms, so merchants without documents still
            // appear. Their period sums stay NULL, and their balances come out 0 and, like any
            // zero balance, are then set to NULL.
            builder.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#tmp')<>0 DROP TABLE #tmp;
CREATE TABLE #tmp
(
    merchant_id bigint,
    qcsums decimal(18,2),
    bqyfsums decimal(18,2),
    bqyssums decimal(18,2),
    qmsums decimal(18,2),
)

insert into #tmp(merchant_id)
select id from #jms

update a 
set a.qcsums=isnull(b.qcyfsums,0)-isnull(b.qcyssums,0),
 a.bqyfsums=b.bqyfsums,
 a.bqyssums=b.bqyssums,
 a.qmsums=isnull(b.qmyfsums,0)-isnull(b.qmyssums,0)
from #tmp a left join 
(
select 
    a.merchant_id,
    sum(case when a.sure_date<@begdate then b.yfsums else 0 end) as qcyfsums,
    sum(case when a.sure_date<@begdate then b.yssums else 0 end) as qcyssums,
    sum(case when a.sure_date between @begdate and @enddate then b.yfsums else 0 end) as bqyfsums,
    sum(case when a.sure_date between @begdate and @enddate then b.yssums else 0 end) as bqyssums,
    sum(case when a.sure_date<=@enddate then b.yfsums else 0 end) as qmyfsums,
    sum(case when a.sure_date<=@enddate then b.yssums else 0 end) as qmyssums
    from u_certmchext a left join u_certsubext b on a.id=b.code
    where 
    a.sure>0
    and a.sure_date<=@enddate
    group by a.merchant_id
) b on a.merchant_id=b.merchant_id

update a 
set a.qcsums=null
from #tmp a
where a.qcsums=0;

update a 
set a.qmsums=null
from #tmp a
where a.qmsums=0;

select a.*,b.merchantid, b.s_name as merchantname,b.helpid
into @@temptable
from #tmp a left join b_merchant b (nolock) on a.merchant_id=b.id

");

            // Both filters are cut to their first ten characters, so each must be at least that
            // long. The end value gets 23:59:59.888, so BETWEEN and <= take in the whole last day.
            builder.Execute(new { begdate = p.Get("filter_begdate").Value.Substring(0, 10) + " 00:00:00.000", enddate = p.Get("filter_enddate").Value.Substring(0, 10) + " 23:59:59.888" });
            return builder.TableName;
        }
	}
}
