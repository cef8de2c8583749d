/*
 * Lists the retail sales of one depot within a creation-date range, with one row per
 * payment-method line. Each sale's header totals are copied next to the payment method's name and
 * amount into the builder's result table, and the caller gets a SELECT over that table.
 */
using System.Linq;
using Cloud.Public.Entity;
using Cloud.Public;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
	public class DADepotRetailSkfsNewReport
	{
		/// <summary>
		/// The depot comes from the argument, while both dates are read from param by name, so
		/// param must carry filter_begdate and filter_enddate.
		/// </summary>
		public string QueryReport(DbReport db, CloudParamEntity param, string depot_id)
		{
			var sqa = new SqlBuilderEntity(db);
            string filter_begdate= param.Get("filter_begdate").Value;
            string filter_enddate = param.Get("filter_enddate").Value;
            // The inner joins drop sales with no u_retailskfs row. A sale paid two ways yields two
            // rows with the same znums and amounts, so summing the header columns over this table
            // counts such a sale twice. BETWEEN includes both ends and filters on the full
            // cr_date, while the output shows cr_date cut to a date.
            sqa.Sql.AppendLine(@"SELECT  CAST(rt.cr_date AS DATE) cr_date ,
                                                        rt.code ,
                                                        rt.selltype ,
                                                        rt.depot_id ,
                                                        dpt.depotid,
                                                        dpt.s_name depotname,
                                                        rt.znums ,
                                                        rt.fcalcsums ,--实销金额
                                                        rt.spsums ,--结算金额
                                                        rt.xpsums ,--现价金额
                                                        rt.ssums ,--实收金额
                                                        rt.zlsums ,--找零金额
                                                        lksub.name ,
                                                        rtskfs.sums
                                                        INTO @@temptable
                                                FROM    dbo.u_retail AS rt (NOLOCK),
                                                        dbo.u_retailskfs AS rtskfs (NOLOCK),
                                                        dbo.b_looksub AS lksub (NOLOCK),
                                                        dbo.b_depot AS dpt (NOLOCK)
                                                WHERE   rt.id = rtskfs.code
                                                        AND rtskfs.skfs_id = lksub.id
                                                        AND rt.depot_id = dpt.id 
                                                        AND rt.depot_id = @depot_id
                                                        AND rt.cr_date BETWEEN @filter_begdate AND @filter_enddate;");

            sqa.Execute(new { depot_id = depot_id, filter_begdate = filter_begdate, filter_enddate = filter_enddate });

            // Returns a ready query instead of the bare table name, with the columns reachable
            // through the alias tb.
            return "select * from " + sqa.TableName + " as tb";
        }
    }
}
