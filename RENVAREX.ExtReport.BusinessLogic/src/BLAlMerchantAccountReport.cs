/*
 * Serves two merchant account report endpoints that take the same path. Each opens a report
 * database context, parses the request's Data JSON into a DbObject, and passes it with the request
 * Params to DAAlMerchantAccountReport. The result is serialized as JSON onto a compressed
 * CloudDataEntity. ReportRegister returns one table in Data. ReportSubRegister receives a DataSet,
 * puts its first table in MessageInfo and its second in Data. The using block disposes the
 * DbReport before the entity reaches the caller.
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
    [ApiAttr("固定报表-加盟商对账单报表")]
    public class BLAlMerchantAccountReport : BaseBusiness
    {
        #region [报表定义]
        [ApiAttr("report.define.almerchantaccount.register", "加盟商对账单报表")]
        public CloudDataEntity ReportRegister()
        {
            using (DbReport dr = self.GetDbReport())
            {
                CloudDataEntity rest = new CloudDataEntity();
                DAAlMerchantAccountReport dadt = new DAAlMerchantAccountReport();
                DbObject dbo = JsonHelper.JsonToDbObject(self.Data);
                string str_temptable = self.GetTempTable;
                DataTable dt = dadt.GetReport(dr, self.Params, dbo);
                // A null table or one with no rows leaves Data unset, so the caller gets an entity
                // that is empty but still marked compressed.
                if (dt != null && dt.Rows.Count > 0)
                {
                    rest.Data = JsonHelper.ModelToJson(dt);
                }

                rest.Compression = true;
                return rest;
            }
        }
        #endregion

        #region [穿透明细定义]

        [ApiAttr("report.define.almerchantaccountsub.register", "加盟商对账单穿透明细报表")]
        public CloudDataEntity ReportSubRegister()
        {
            using (DbReport dr = self.GetDbReport())
            {
                CloudDataEntity rest = new CloudDataEntity();
                DAAlMerchantAccountReport dadt = new DAAlMerchantAccountReport();
                DbObject dbo = JsonHelper.JsonToDbObject(self.Data);
                string str_temptable = self.GetTempTable;

                DataSet ds = dadt.GetReportSub(dr, self.Params, dbo);
                // A null DataSet or one with no tables leaves both MessageInfo and Data unset.
                if (ds != null && ds.Tables.Count > 0)
                {
                    if(ds.Tables[0] != null)
                    {
                        rest.MessageInfo = JsonHelper.ModelToJson(ds.Tables[0]);
                    }

                    //数据明细
                    if (ds.Tables[1] != null)
                    {
                        rest.Data = JsonHelper.ModelToJson(ds.Tables[1]);
                    }
                }

                rest.Compression = true;
                return rest;
            }
        }
        #endregion


    }
}
