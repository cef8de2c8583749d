/*
 * Builds a warehouse courier summary, listing each courier entry of u_logistics that is linked to
 * a confirmed transfer (u_move) or sale (u_msell) in the given date range. The depot permission
 * step is added first, and rows are kept only for depots present in #getdpt. The result goes into
 * a new table, and its name is returned for the caller to read.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data.SqlClient;

namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// 仓库快递汇总统计表
    /// </summary>
    public class DADepotExpress
    {
        /// <summary>
        /// 仓库快递汇总统计表
        /// </summary>
        /// <returns></returns>
        public string GetSeatStyCol(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity cmd = new SqlBuilderEntity(db);
            cmd.AddPowerGetdpt(param);
            string filter_begdate = param.Get("filter_begdate").Value;
            string filter_enddate = param.Get("filter_enddate").Value;
            // Both branches select the same columns in the same order, which UNION ALL needs. The
            // identity column xuhao numbers rows as they are inserted, sorted by date and then
            // depot. BETWEEN includes both end dates.
            cmd.Sql.AppendLine($@"
CREATE TABLE @@temptable(
    xuhao int identity(1,1),
	sure_date DATE,exp_name VARCHAR(300),exp_number VARCHAR(300),code VARCHAR(300),depotid VARCHAR(300)
	,depot_name VARCHAR(300),znums NUMERIC(18,2),selltype VARCHAR(300),comment VARCHAR(300)
);

INSERT INTO @@temptable(sure_date,exp_name,exp_number,code,depotid,depot_name,znums,selltype,comment)
select *
from 
(
    SELECT b.sure_date,a.exp_name,a.exp_number,b.code,c.depotid,c.s_name AS depot_name,b.znums,b.selltype,b.comment
    FROM u_logistics a,u_move b,dbo.b_depot c,#getdpt t1
    WHERE a.code=b.id AND b.depot_id=c.id  AND b.depot_id=t1.id
    AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate
    union all
    SELECT b.sure_date,a.exp_name,a.exp_number,b.code,c.depotid,c.s_name AS depot_name,b.znums,b.selltype,b.comment
    FROM u_logistics a,u_msell b,dbo.b_depot c,#getdpt t1
    WHERE a.code=b.id AND b.depot_id=c.id  AND b.depot_id=t1.id
    AND b.sure_date BETWEEN @filter_begdate AND @filter_enddate
) tb 
order by sure_date,tb.depotid;
");
            cmd.Execute(new
            {
                filter_begdate = filter_begdate,
                filter_enddate = filter_enddate
            });
            // The returned name is the command's table name, not one the caller supplies.
            return cmd.TableName;
        }
    }
}
