/*
 * Serves the return-application difference report by SKU. ReportRegister turns the request body
 * into a DbObject filter and passes it with the request parameters to
 * DASkuOutindentsqDiffReport.GetReport. The first result table goes back as MessageInfo and the
 * second as Data, both as JSON, with compression switched on.
 */
namespace RENVAREX.ExtReport.BusinessLogic
{
    using Cloud.Public;
    using Cloud.Public.Entity;
    using RENVAREX.ExtReport.DataAccess;
    using System.Data;

    /// <summary>
    /// 报表
    /// </summary>
    [ApiAttr("固定报表-退货申请单按SKU查询差异")]
    public class BLSkuOutindentsqDiffReport : BaseBusiness
    {
        [ApiAttr("report.define.skuoutindentsqdiffreport.register", "退货申请单按SKU查询差异")]
        public CloudDataEntity ReportRegister()
        {
            CloudDataEntity entity;
            using (DbReport report = base.self.GetDbReport())
            {
                CloudDataEntity entity2 = new CloudDataEntity();
                DASkuOutindentsqDiffReport da = new DASkuOutindentsqDiffReport();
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
