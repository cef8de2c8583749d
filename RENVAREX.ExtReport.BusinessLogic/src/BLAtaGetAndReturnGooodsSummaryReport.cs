/*
 * Serves the purchase and return summary report. It opens a report database context, parses the
 * request's Data JSON into a DbObject and passes it with Params to
 * DAAtaGetAndReturnGooodsSummaryReport.GetReport. The returned DataSet is serialized table by
 * table: the first table into MessageInfo, the second into Data.
 */
using System.Transactions;
using System.Windows.Forms;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.ExtReport.DataAccess;

namespace RENVAREX.ExtReport.BusinessLogic
{
    [ApiAttr("固定报表-进货退货综合报表(按金额汇总)")]
    public class BLAtaGetAndReturnGooodsSummaryReport : BaseBusiness
    {
        #region [报表定义]
        [ApiAttr("report.define.atagetandreturngooodssummaryreport.register", "进货退货综合报表(按金额汇总)")]
        public CloudDataEntity ReportRegister()
        {
            using (DbReport dr = self.GetDbReport())
            {
                CloudDataEntity rest = new CloudDataEntity();
                DAAtaGetAndReturnGooodsSummaryReport dadt = new DAAtaGetAndReturnGooodsSummaryReport();
                DbObject dbo = JsonHelper.JsonToDbObject(self.Data);
                string str_temptable = self.GetTempTable;

                DataSet ds = dadt.GetReport(dr, self.Params, dbo);
                // A null DataSet or one with no tables leaves both fields unset, but the entity is
                // still returned with Compression switched on.
                if (ds != null && ds.Tables.Count > 0)
                {
                    if (ds.Tables[0] != null)
                    {
                        rest.MessageInfo = JsonHelper.ModelToJson(ds.Tables[0]);
                    }

                    //数据明细
                    if (ds.Tables[1] != null)
                    {
                        rest.Data = JsonHelper.ModelToJson(ds.Tables[1]);
                    }
                }

                // Compression is set on every path, including when nothing came back from the
                // query.
                rest.Compression = true;
                return rest;
            }
        }

        #endregion


    }
}
