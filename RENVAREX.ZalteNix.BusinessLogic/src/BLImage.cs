/*
 * Serves style and style-colour image lookups. Each endpoint opens a base database connection,
 * calls one DAdownloadImage method with the request parameters and returns the resulting table as
 * JSON. The three image endpoints turn stored file names into full links by prefixing the
 * UpdateUrl configuration value and /UploadFiles/styleimage/. StyleImage instead returns the style
 * list plus a flag for the caller's export power.
 */
namespace RENVAREX.ZalteNix.BusinessLogic
{
    using Cloud.Public.BusinessLogic;
    using Cloud.Public.Entity;
    using Cloud.Public;
    using RENVAREX.ZalteNix.DataAccess;
    using System.Data;

    /// <summary>
    /// 款式图片下载
    /// </summary>
    public class BLImage : BaseBusiness
    {
        //下载款色图片
        [ApiAttr("report.define.download.image", "下载款色图片")]
        public CloudDataEntity Image()
        {
            CloudDataEntity cde = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                DAdownloadImage get = new DAdownloadImage();
                var dt = get.GetImageUrl(db, self.Params);
                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    // Overwrites image_url in place, so the table must already have that column.
                    // With UpdateUrl X and a stored a.jpg, the cell becomes
                    // X/UploadFiles/styleimage/a.jpg. A DBNull cell adds nothing, which leaves
                    // only the prefix.
                    dt.Rows[i]["image_url"] = Cloud.Public.ConfigHelper.GetValue("UpdateUrl") + @"/UploadFiles/styleimage/" + dt.Rows[i]["image_url"];
                }

                cde.Data = JsonHelper.ModelToJson(dt);
            }
            return cde;
        }
        [ApiAttr("report.define.download.style", "查找款式")]
        public CloudDataEntity StyleImage()
        {
            CloudDataEntity cde = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                DAdownloadImage get = new DAdownloadImage();
                var dt = get.GetStyle(db, self.Params);
                cde.Data = JsonHelper.ModelToJson(dt);
                // Tag is 1 when the current menu grants export, otherwise 0.
                cde.Tag = self.GetMenuPower.byExport ? 1 : 0;
            }
            return cde;
        }
        [ApiAttr("report.define.download.styleimage", "下载款式图片")]
        public CloudDataEntity StyleImagesub()
        {
            CloudDataEntity cde = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                DAdownloadImage get = new DAdownloadImage();
                var dt = get.GetStyleImageUrl(db, self.Params);
                // Adds a new image_url column filled from the image column. Columns.Add throws if
                // the table already has a column with that name.
                dt.Columns.Add("image_url", typeof(string));
                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    dt.Rows[i]["image_url"] = Cloud.Public.ConfigHelper.GetValue("UpdateUrl") + @"/UploadFiles/styleimage/" + dt.Rows[i]["image"];
                }

                cde.Data = JsonHelper.ModelToJson(dt);
            }
            return cde;
        }
        [ApiAttr("report.define.download.exportimage", "导出款式图片")]
        public CloudDataEntity DcStyleImage()
        {
            CloudDataEntity cde = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                DAdownloadImage get = new DAdownloadImage();
                var dt = get.GetStyleDcImageUrl(db, self.Params);
                // Same link building as StyleImagesub, applied to the rows of the export query.
                dt.Columns.Add("image_url", typeof(string));
                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    dt.Rows[i]["image_url"] = Cloud.Public.ConfigHelper.GetValue("UpdateUrl") + @"/UploadFiles/styleimage/" + dt.Rows[i]["image"];
                }
                cde.Data = JsonHelper.ModelToJson(dt);
            }
            return cde;
        }
    }

}
