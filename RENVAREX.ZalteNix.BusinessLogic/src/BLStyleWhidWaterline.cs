/*
 * Validates the request through DAStyleWhidWaterline. If validation returns rows, it fetches a
 * report DataSet whose first table becomes Data, and the id parameter decides whether a second
 * table is also returned in MessageInfo.
 */
using Cloud.Public.Entity;
using Cloud.Public;
using System.Data;
using RENVAREX.ZalteNix.DataAccess;
namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLStyleWhidWaterline : BaseBusiness
    {
       [ApiAttr("report.define.stylewhidwaterline.query", "查询")]
        public CloudDataEntity Query()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyleWhidWaterline das = new DAStyleWhidWaterline();
                // An empty validation table is serialized into both Data and MessageInfo, and
                // GetSeatStyCol is not called.
                DataTable dt = das.Validate(db, self.Params);
                //数据验证
                if (dt.Rows.Count == 0)
                {
                    entity.Data = JsonHelper.ModelToJson(dt);
                    entity.MessageInfo = JsonHelper.ModelToJson(dt);
                }
                else
                {
                    DataSet dataSet = das.GetSeatStyCol(db, self.Params);//获取报表数据集

                    // The comparison is an exact string match, so only the text "2" selects the
                    // two-table response. Any other id, including "02", returns Tables[0] alone
                    // and leaves MessageInfo unassigned.
                    if (self.Get("id").Value == "2")
                    {
                        entity.Data = JsonHelper.ModelToJson<DataTable>(dataSet.Tables[0]);
                        entity.MessageInfo = JsonHelper.ModelToJson<DataTable>(dataSet.Tables[1]);
                    }
                    else
                    {
                        entity.Data = JsonHelper.ModelToJson<DataTable>(dataSet.Tables[0]);
                    }
                }
            }
            return entity;
        }
    }
}
