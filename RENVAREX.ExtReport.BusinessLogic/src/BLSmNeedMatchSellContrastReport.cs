/*
 * Serves a customised report comparing need, allocation and shipment quantities. ReportRegister
 * turns the request body into a DbObject filter and passes it with the request parameters to
 * DASmNeedMatchSellContrastReport.GetReport. The first result table goes back as MessageInfo and
 * the second as Data, both as JSON, with compression switched on.
 */
namespace RENVAREX.ExtReport.BusinessLogic
{
    using Cloud.Public;
    using Cloud.Public.Entity;
    using RENVAREX.ExtReport.DataAccess;
    using System.Data;

    /// <summary>
    /// 三淼定制报表
    /// </summary>
    [ApiAttr("三淼定制-固定报表-需配发差报表")]
    public class BLSmNeedMatchSellContrastReport : BaseBusiness
    {
        [ApiAttr("report.define.blsmneedmatchsellcontrastreport.register", "三淼定制-需配发差报表")]
        public CloudDataEntity ReportRegister()
        {
            CloudDataEntity entity;
            using (DbReport report = base.self.GetDbReport())
            {
                CloudDataEntity entity2 = new CloudDataEntity();
                DASmNeedMatchSellContrastReport da = new DASmNeedMatchSellContrastReport();
                // The request's Data JSON becomes the filter object that GetReport receives next
                // to the session parameters.
                DbObject dbObj = JsonHelper.JsonToDbObject(base.self.Data);
                string tableName = base.self.GetTempTable;
                DataSet dataSetObj = da.GetReport(report, base.self.Params, dbObj);
                // When the DataSet is null or has no tables, MessageInfo and Data stay unset, but
                // the entity is still returned with Compression set.
                if ((dataSetObj != null) && (dataSetObj.Tables.Count > 0))
                {
                    if (dataSetObj.Tables[0] != null)
                    {
                        entity2.MessageInfo = JsonHelper.ModelToJson<DataTable>(dataSetObj.Tables[0]);
                    }
                    if (dataSetObj.Tables[1] != null)
                    {
                        entity2.Data = JsonHelper.ModelToJson<DataTable>(dataSetObj.Tables[1]);
                    }
                }
                entity2.Compression = true;
                entity = entity2;
            }
            return entity;
        }
    }
}
