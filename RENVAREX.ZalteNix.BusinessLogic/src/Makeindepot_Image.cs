/*
 * Returns the unreturned-goods follow-up rows from DAMakeindepot_Image, each with a full image
 * link.
 */
namespace RENVAREX.ZalteNix.BusinessLogic
{
    using Cloud.Public.BusinessLogic;
    using Cloud.Public.Entity;
    using Cloud.Public;
    using RENVAREX.ZalteNix.DataAccess;
    using System.Data;

    /// <summary>
    /// 路线未回货跟进表（图片）
    /// </summary>
    public class Makeindepot_Image : BaseBusiness
    {
        //下载款色图片
        [ApiAttr("report.define.makeindepot.image", "未回货商品跟进表(图片)")]
        public CloudDataEntity Image()
        {
            CloudDataEntity cde = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                DAMakeindepot_Image get = new DAMakeindepot_Image();
                var dt = get.GetImageUrl(db, self.Params);
                // The query must not already return an image_url column, or Columns.Add throws.
                // The new column is filled from img_url: with UpdateUrl X and a stored a.jpg, it
                // becomes X/UploadFiles/styleimage/a.jpg.
                dt.Columns.Add("image_url", typeof(string));
                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    dt.Rows[i]["image_url"] = Cloud.Public.ConfigHelper.GetValue("UpdateUrl") + @"/UploadFiles/styleimage/" + dt.Rows[i]["img_url"];
                }

                cde.Data = JsonHelper.ModelToJson(dt);
            }
            return cde;
        }
    }

}
