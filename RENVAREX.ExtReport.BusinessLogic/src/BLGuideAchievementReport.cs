/*
 * Serves three guide sales performance report endpoints over a DbReport connection. Each one
 * parses self.Data into a view object and takes a temp table name from self. It then calls one
 * DAGuideAchievementReport method and serializes the result. That JSON string is nested under
 * "data" in a DbObject, which is serialized again, so clients decode twice. The custom report
 * first loads the royalty settings through GetDisc and returns them under "filter" beside the
 * data.
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ExtReport.DataAccess;

namespace RENVAREX.ExtReport.BusinessLogic
{
     /// <summary>
    /// 报表
    /// </summary>
    [ApiAttr("导购销售业绩")]
    public class BLGuideAchievementReport : BaseBusiness
    {
        /// <summary>
        /// 导购销售业绩-自定义报表
        /// </summary>
        [ApiAttr("report.custom.guideachievement.get", "导购销售业绩-自定义报表")]
        public CloudDataEntity ReportRegister()
        {
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity entity = new CloudDataEntity();
                DAGuideAchievementReport dar = new DAGuideAchievementReport();

                DbObject getview = JsonHelper.JsonToDbObject(self.Data);
                string temptable = self.GetTempTable;

                DbArray filter = dar.GetDisc(db, self.Params);
                // With no settings returned, Data holds a plain message string instead of JSON and
                // the report query is skipped.
                if (filter.Count<1)
                {
                    entity.Data = "无有效导购提成设置!";
                    return entity;
                }
                // The settings loaded above are passed into GetRepot, so the report is built
                // against the same filter that is returned to the client.
                string data = JsonHelper.ModelToJson(dar.GetRepot(db, self.Params, filter, temptable, getview));
                entity.Data = JsonHelper.ModelToJson(new DbObject
                {
                    { "filter", filter },
                    { "data", data }
                });

                return entity;
            }
        }

        /// <summary>
        /// 导购销售业绩-固定报表
        /// </summary>
        [ApiAttr("report.custom.guideachievement.fixget", "导购销售业绩-固定报表")]
        public CloudDataEntity FixReportRegister()
        {
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity entity = new CloudDataEntity();
                DAGuideAchievementReport dar = new DAGuideAchievementReport();

                DbObject getview = JsonHelper.JsonToDbObject(self.Data);
                string temptable = self.GetTempTable;
                // This fixed variant takes no royalty settings and returns only the "data" key.
                string data = JsonHelper.ModelToJson(dar.FixGetRepot(db, self.Params, temptable, getview));
                entity.Data = JsonHelper.ModelToJson(new DbObject
                {
                    { "data", data }
                });
                return entity;
            }
        }
        /// <summary>
        /// 导购销售业绩-固定报表(新)
        /// </summary>
        [ApiAttr("report.custom.guideachievement.newfixget", "导购销售业绩-固定报表(新)")]
        public CloudDataEntity NewFixReportRegister()
        {
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity entity = new CloudDataEntity();
                DAGuideAchievementReport dar = new DAGuideAchievementReport();

                DbObject getview = JsonHelper.JsonToDbObject(self.Data);
                string temptable = self.GetTempTable;
                // This differs from FixReportRegister only in calling NewFixGetRepot. The reply
                // has the same double-encoded shape.
                string data = JsonHelper.ModelToJson(dar.NewFixGetRepot(db, self.Params, temptable, getview));
                entity.Data = JsonHelper.ModelToJson(new DbObject
                {
                    { "data", data }
                });
                return entity;
            }
        }

    }
}
