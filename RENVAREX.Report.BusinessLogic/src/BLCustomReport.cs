/*
 * Manages saved custom report layouts and the per-menu field catalogue. Add, Edit and Del check
 * the report id (and the name where one is posted) with CheckStringParams, using code 301, and
 * then delegate to DACustomReport. SaveReportFields writes field definitions directly into
 * s_custom_reports in one transaction. GetList loads the layouts for a key; outside menu 1051031
 * it replaces each cross-field entry with the caption stored in s_custom_reports for that key.
 */
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    [ApiAttr("自定义报表业务管理")]
    public class BLCustomReport : BaseBusiness
    {
        /// <summary>
        /// The posted values are handed to dao.add as given. stype is always 0 here, and the
        /// creator id, name and date come from the session, not the request.
        /// </summary>
        [ApiAttr("report.custom.item.add", "保存自定义报表格式")]
        public void Add()
        {
            using (var db = this.self.GetDbBase())
            {
                var cdo = this.self.GetDbObject;
                var dao = new DACustomReport();
                this.self.CheckStringParams("报表id", cdo.GetString("id"), true, 301);
                this.self.CheckStringParams("报表名称", cdo.GetString("name"), true, 301);
                dao.add(db, new
                {
                    id = cdo.GetValue("id"),
                    code = cdo.GetValue("code"),
                    stype = 0,
                    name = cdo.GetValue("name"),
                    datafields = cdo.GetValue("datafields"),
                    crossfields = cdo.GetValue("crossfields"),
                    comment = cdo.GetValue("comment"),
                    cr_user = this.self.UserId,
                    cr_name = this.self.UserName,
                    cr_date = this.self.GetDate,
                    paramsjson = cdo.GetValue("paramsjson")
                });
            }

        }
        /// <summary>
        /// Registers the posted field definitions under the current MenuId. Any FieldName already
        /// stored for that menu is skipped rather than updated, so repeating a save does not
        /// duplicate rows.
        /// </summary>
        [ApiAttr("report.custom.report.fields.add", "保存自定义报表字段列表")]
        public void SaveReportFields()
        {
            var listobject = this.self.GetDbArray;
            using (var db = this.self.GetDbBase())
            {
                // Every insert runs in one transaction, and Commit is reached only after the whole
                // array has been processed.
                db.BeginTransaction();
                foreach (var item in listobject)
                {
                    if (!db.ExistsSql(@"select id from s_custom_reports where code = @menuid and FieldName=@name",
                        new { menuid = this.self.MenuId, name = item.GetString("FieldName") }
                        ))
                    {
                        // The row's code is the MenuId. GetList later matches code against its
                        // keyid when it looks up captions, so both must refer to the same key.
                        db.Insert("s_custom_reports", new { id = this.self.NewId, code = this.self.MenuId,
                            fieldid = item.GetValue("FieldId"), fieldtype = item.GetValue("FieldType"), fieldname = item.GetValue("FieldName"), fieldlabel = item.GetValue("FieldLabel"),
                            fieldwidth = item.GetValue("FieldWidth"), fieldsummany = item.GetValue("FieldSummany"), caption = item.GetValue("Caption"),
                            orderfield = item.GetValue("OrderField"), bycross = item.GetValue("ByCross"), bygroup = item.GetValue("ByGroup"),
                            bycalc = item.GetValue("ByCalc"), selection = item.GetValue("Selection"), displayformat = item.GetValue("DisplayFormat"),
                            comment = item.GetValue("Comment") 
                        });
                    }
                }
                db.Commit();
            }

        }
        /// <summary>
        /// Updates the row chosen by id. Unlike Add, stype is taken from the request. Only modifier
        /// fields are written, so the creator fields are left as they are.
        /// </summary>
        [ApiAttr("report.custom.item.edit", "编辑自定义报表格式")]
        public void Edit()
        {
            using (var db = this.self.GetDbBase())
            {
                var cdo = this.self.GetDbObject;
                this.self.CheckStringParams("报表id", cdo.GetString("id"), true, 301);
                this.self.CheckStringParams("报表名称", cdo.GetString("name"), true, 301);
                var dao = new DACustomReport();
                var id = cdo.GetString("id");
                dao.edit(db, new
                {
                    stype = cdo.GetValue("stype"),
                    name = cdo.GetValue("name"),
                    datafields = cdo.GetValue("datafields"),
                    crossfields = cdo.GetValue("crossfields"),
                    comment = cdo.GetValue("comment"),
                    modifier = this.self.UserName,
                    modifydate = this.self.GetDate,
                    paramsjson = cdo.GetValue("paramsjson")
                }, id);
            }
        }
        /// <summary>
        /// The id is read as a single request value rather than from the posted object, and the
        /// current user id is passed along to dao.del.
        /// </summary>
        [ApiAttr("report.custom.item.del", "删除自定义报表格式")]
        public void Del()
        {
            using (var db = this.self.GetDbBase())
            {
                var id = base.self.Get("id").Value;
                this.self.CheckStringParams("报表id", id, true, 301);
                var dao = new DACustomReport();
                dao.del(db, id, base.self.UserId);
            }

        }
        /// <summary>
        /// Menu 1051031 returns the stored layouts unchanged. Every other menu rewrites the
        /// crossfields of each layout before returning it.
        /// </summary>
        [ApiAttr("report.custom.list.get", "查询自定义报表格式")]
        public CloudDataEntity GetList()
        {
            var cdo = new CloudDataEntity();
            using (var db = this.self.GetDbBase())
            {
                var dao = new DACustomReport();
                var key_id = this.self.Get("keyid").Value;
                this.self.CheckStringParams("id", key_id, true, 301);
                if (this.self.MenuId == 1051031)
                {                    
                    cdo.Data = JsonHelper.ModelToJson(
                      dao.getlist(db, key_id, base.self.UserId));
                }
                else
                {
                    var list = dao.getlist(db, key_id, base.self.UserId);
                    //因为列字段的保存为比较更准确Display，下载时取出Caption
                    foreach (var item in list)
                    {                       
                        // crossfields holds a JSON array. Each entry's "field" drops its first
                        // four characters to give the FieldLabel; for example, "abcdColor" becomes
                        // "Color". A field shorter than four characters makes Substring throw.
                        var cross = JsonHelper.JsonToDbArray(item.GetString("crossfields"));
                        foreach (var pitem in cross)
                        {
                            // The lookup uses top 1, so if several rows share a label, only one
                            // caption is used.
                            var obj = db.QueryItem( @"SELECT top 1 caption FROM s_custom_reports WHERE code = @key_id AND FieldLabel=@fieldlabel",
                          new
                          {
                             key_id = key_id,
                              fieldlabel = pitem.GetString("field").Substring(4, pitem.GetString("field").Length - 4),
                          });
                            pitem.Set("field", obj.GetString("caption"));
                        }
                        // The rewritten array is serialized back into the layout, so the caller
                        // receives captions where the stored field values were.
                        item.Set("crossfields", JsonHelper.AsJson(cross));
                    }
                    cdo.Data = JsonHelper.AsJson(list);
                }
                              
            }
            return cdo;

        }
    }
}
