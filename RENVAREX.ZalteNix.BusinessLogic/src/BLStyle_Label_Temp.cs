/*
 * Exposes API endpoints for style label print templates, size templates, per-style label settings
 * and a scratch table of label counts grouped by a code. Each endpoint opens its own DbBase in a
 * using block and reads request values through self.Get or self.Params. It then either runs SQL
 * directly or hands the work to DAStyle_Label_Temp. Results come back in a CloudDataEntity, with
 * JSON in Data and often a second JSON payload in MessageInfo. BatchSaveSub and the add path of
 * Gettempsub begin their own transactions; the other writes here run as separate statements.
 * Lookups that read Rows[0] throw when nothing matches.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;
using Cloud.Public;
using System.Data;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// Every endpoint uses the inherited self for request parameters, the database handle, the user
    /// and new ids.
    /// </summary>
    public class BLStyle_Label_Temp :BaseBusiness
    {
        /// <summary>
        /// 获取模板
        /// </summary>
        /// <returns></returns>
        [ApiAttrAttribute("report.zaltenix.gettemp.data.get", "获取模板")]
        public CloudDataEntity GetReportTmid()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                // Data holds the templates SeachStyletemp finds for the request parameters.
                // MessageInfo holds the label field settings with states=1, ordered by boxid, so
                // the client gets the fields in box order.
                returnTableData.Data = JsonHelper.ModelToJson(dabill.SeachStyletemp(db, self.Params));
                returnTableData.MessageInfo = JsonHelper.ModelToJson(db.Query("select * from  b_style_tmlabelset where states=1 order by boxid", new { }));
            }
            return returnTableData;
        }


        [ApiAttrAttribute("business.clongthid.data.find", "查找款号")]
        public CloudDataEntity SaveSub()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                string style_id = self.Get("style_id").Value;
                string color_id = self.Get("color_id").Value;
                string sizeid = self.Get("sizeid").Value;
                // Resolves one clothing id from the exact combination of style, color and size.
                DataTable clothing = db.QueryTable("SELECT id AS clothing_id\r\nFROM b_clothing\r\nWHERE style_id = @style_id AND color_id = @color_id AND sizeid=@sizeid", new { style_id = style_id, color_id = color_id, sizeid = sizeid });
                // If no row matches, Rows[0] throws instead of returning an empty result; if
                // several match, only the first is returned.
                returnTableData.Data = clothing.Rows[0][0].ToString();

                return returnTableData;
            }
        }

        //批量临时数
        [ApiAttrAttribute("business.prnstylelab.sub.linshi.save", "标签数量临时记录")]
        public void BatchSaveSub()
        {
            using (DbBase db = self.GetDbBase())
            {

                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                string styleid = self.Get("style_id").Value;
                string colorid = self.Get("color_id").Value;
                string sizeid = self.Get("sizeid").Value;
                string nums = self.Get("nums").Value;
                string code = self.Get("code").Value;
                string type = self.Get("type").Value;
                // getbatchclothing supplies the replacement rows, each with clothing_id and nums.
                // It runs before the transaction begins, so this read is not part of it.
                DbArray dt = dabill.getbatchclothing(db, nums, styleid, colorid, sizeid, type);
                self.CheckStringParams("id", code, true, 301);


                db.BeginTransaction();


                StringBuilder strSql = new StringBuilder();
                // type sets how wide the delete is, always limited to the given code. 所有 clears
                // every clothing item of the style, 行 only those in color_id, and 列 only those in
                // sizeid. For example, type 行 with style S and color C removes the code's rows for
                // all sizes of S in color C and leaves other colors alone.
                if (type == "所有")
                {
                    strSql.AppendLine(@"delete from u_prnstylelabsub where code = @code and clothing_id in (
SELECT id FROM dbo.b_clothing WHERE style_id=@style_id)");
                }
                if (type == "行")
                {
                    strSql.AppendLine(@"delete from u_prnstylelabsub where code = @code and clothing_id in (
SELECT id FROM dbo.b_clothing WHERE style_id=@style_id AND color_id=@color_id)");
                }
                if (type == "列")
                {
                    strSql.AppendLine(@"delete from u_prnstylelabsub where code = @code and clothing_id in (
SELECT id FROM dbo.b_clothing WHERE style_id=@style_id AND sizeid=@sizeid)");
                }
                // Any other type leaves strSql empty, so nothing is deleted and the inserts go on
                // top of the rows already stored for the code.
                if (strSql.Length > 0)
                {
                    db.Execute(strSql.ToString(), new { code = code, style_id = styleid, color_id = colorid, sizeid = sizeid });
                }
                // One row is inserted per entry from getbatchclothing, each with a fresh id from
                // self.NewId; the delete and the inserts commit together.
                foreach (DbObject p in dt)
                {
                    db.Execute("insert into u_prnstylelabsub(id,code,clothing_id,nums)values(@id,@code,@clothing_id,@nums);", new { id = self.NewId.ToString(), code = code, clothing_id = p.GetString("clothing_id"), nums = p.GetString("nums") });
                }


                db.Commit();
            }
        }
        /// <summary>
        /// 获取尺码模板
        /// </summary>
        /// <returns></returns>
        [ApiAttrAttribute("report.zaltenix.gettempsize.data.get", "获取尺码模板")]
        public CloudDataEntity GetSizeTmid()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                // Returns every size template row with no filter; the request parameters are not
                // used here.
                returnTableData.Data = JsonHelper.ModelToJson(db.Query("select * from  c_stylelabel_tempsize", new { })); ;
            }
            return returnTableData;
        }

        /// <summary>
        /// 删除临时表内容
        /// </summary>
        /// <returns></returns>
        [ApiAttrAttribute("report.zaltenix.delstylelabsub.data.del", "删除临时数据")]
        public CloudDataEntity Deltempdb()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                // Clears all scratch label counts that BatchSaveSub saved under this code; the
                // returned entity carries no data.
                int rs = db.Execute("delete from  u_prnstylelabsub where code=@code", new { code = self.Get("code").Value });
                JsonHelper.ModelToJson(rs);
            }
            return returnTableData;
        }

        /// <summary>
        /// 获取 标签 资料表
        /// </summary>
        /// <returns></returns>
        [ApiAttrAttribute("report.zaltenix.getlabel.data.get", "获取标签款式方案")]
        public CloudDataEntity GetStylePlan()
        {

            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                returnTableData.Data = JsonHelper.ModelToJson(dabill.SeachStyleLabel(db, self.Params));
                // MessageInfo carries the caller's user id alongside the label plans.
                returnTableData.MessageInfo = JsonHelper.ModelToJson(self.UserId);
            }
            return returnTableData;
        }
        /// <summary>
        /// 获取模板明细
        /// </summary>
        /// <returns></returns>
        [ApiAttrAttribute("report.zaltenix.gettempsub.data.get", "获取模板明细")]
        public CloudDataEntity Gettempsub()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DbArray pda = new DbArray();
                string id = self.Get("id").Value;
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                // An empty style_id looks up templates through findtemp; otherwise the style's
                // label detail is built. Only the first path fills pda, so the add branch below
                // can insert only when style_id is empty.
                if (self.Get("style_id").Value == "")
                {
                    pda = dabill.findtemp(db, self.Params);
                    returnTableData.MessageInfo = JsonHelper.ModelToJson(pda);
                }
                else
                {
                   // The field names, in boxid order, tell SeachStyletempsub which label columns
                   // to produce.
                   DbArray _DBTable = db.Query("select fieldname from  b_style_tmlabelset order by boxid");
                   returnTableData.Data = JsonHelper.ModelToJson(dabill.SeachStyletempsub(db, _DBTable, self.Params));
                   // MessageInfo lists the size templates linked to this style through
                   // b_style_tmlabel.sizegroup_id.
                   returnTableData.MessageInfo = JsonHelper.ModelToJson(db.QueryTable("select id,t_name from c_stylelabel_tempsize where id in(select sizegroup_id  from  b_style_tmlabel where style_id=@style_id)", new { style_id = self.Get("style_id").Value }));
                }
                // When add is non-empty and findtemp returned rows, InsertTemp writes them under
                // the id parameter inside a transaction.
                if (self.Get("add").Value != "")
                {
                    if (pda.Count > 0)
                    {
                        db.BeginTransaction();
                        dabill.InsertTemp(db, pda, id, Self.Params);
                        db.Commit();
                    }
                }
            }
            return returnTableData;
        }
        /// <summary>
        /// 获取 标签尺码 资料表
        /// </summary>
        /// <returns></returns>
        [ApiAttrAttribute("report.zaltenix.getlabelsize.data.get", "获取尺码明细")]
        public CloudDataEntity GetlabelSizesub()
        {

            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DbArray pda = new DbArray();
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                // Data holds whatever findSizetemp returns for the request parameters.
                pda = dabill.findSizetemp(db, self.Params);
                returnTableData.Data = JsonHelper.ModelToJson(pda);
            }
            return returnTableData;
        }

        /// <summary>
        /// 添加修改尺码方案
        /// </summary>
        /// <returns></returns>
        [ApiAttrAttribute("report.zaltenix.labelsize.data.edit", "添加修改尺码方案")]
        public CloudDataEntity Addlabelsub()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                DataTable dt = db.QueryTable("select id from c_stylelabel_tempsize where code=@code", new { code = self.Get("code").Value });
                    // ExcuteEdit receives a fresh id from self.NewId together with all request
                    // parameters.
                    dabill.ExcuteEdit(db, self.NewId, Self.Params);
            }
            return returnTableData;
        }
        /// <summary>
        /// 添加修改尺码明细
        /// </summary>
        /// <returns></returns>
        [ApiAttrAttribute("report.zaltenix.labelsize.datasub.edit", "添加修改尺码明细")]
        public CloudDataEntity Editlabelsub()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                // Maps the size template code to its id, which ExcuteEditsub takes as the parent
                // of the detail. An unknown code makes Rows[0] throw before anything is written.
                DataTable dt = db.QueryTable("select id from c_stylelabel_tempsize where code=@code", new { code = self.Get("code").Value });
                dabill.ExcuteEditsub(db, self.NewId, dt.Rows[0][0].ToString(), Self.Params);
            }
            return returnTableData;
        }


        /// <summary>
        /// 添加标签模板
        /// </summary>
        /// <returns></returns>
        [ApiAttrAttribute("report.zaltenix.gettemp.data.add", "添加模板")]
        public CloudDataEntity AddlabelTemp()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                // Any type other than sub edits a template header through c_proc_stylabeltemp and
                // records the user name; sub edits one detail, chosen by tempid, through
                // c_proc_stylabeltempsub.
                if (self.Get("type").Value != "sub")
                {
                    // code, and tempid in the sub branch, pass through Convert.ToInt32, so an
                    // empty or non-numeric value throws FormatException before the procedure runs.
                    db.Execute("[c_proc_stylabeltemp] @code,@fieldName,@value,@cr_name", new { code = System.Convert.ToInt32(self.Get("code").Value), fieldName = self.Get("fieldName").Value, value = self.Get("value").Value, cr_name = self.UserName });
                }
                else
                {
                    db.Execute("[c_proc_stylabeltempsub] @code,@tempid,@fieldName,@value", new { code = System.Convert.ToInt32(self.Get("code").Value), tempid = System.Convert.ToInt32(self.Get("tempid").Value), fieldName = self.Get("fieldName").Value, value = self.Get("value").Value });
                }
            }
            return returnTableData;
        }
        /// <summary>
        /// 修改标签方案
        /// </summary>
        /// <returns></returns>
        [ApiAttrAttribute("report.zaltenix.gettempsub.data.edit", "修改标签方案")]
        public CloudDataEntity EditlabelTemp()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                string styleid = self.Get("style_id").Value;
                // The request's fieldName holds the display label, which is translated to the
                // stored field name. A label with no match makes Rows[0] throw.
                DataTable dt = db.QueryTable("select fieldname from b_style_tmlabelset where fieldlabel=@fieldlabel", new { fieldlabel = self.Get("fieldName").Value });
                DataTable ischecked = db.QueryTable("select * from b_style_tmlabel where style_id=@style_id ", new { style_id = styleid });
                // If the style has no b_style_tmlabel row yet, Add creates it; otherwise Edit
                // changes the existing one.
                if (ischecked.Rows.Count == 0)
                {
                    dabill.Add(db, dt.Rows[0][0].ToString(), Self.Params);
                }
                else
                {
                dabill.Edit(db,dt.Rows[0][0].ToString(), Self.Params);
                }
                    
                
            }
            return returnTableData;
        }
        /// <summary>
        /// 修改标签方案
        /// </summary>
        /// <returns></returns>
        [ApiAttrAttribute("report.zaltenix.gettempsub.data.upd", "修改标签方案")]
        public CloudDataEntity UpdlabelTemp()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                string styleid = self.Get("style_id").Value;
                // Uses the same label-to-field-name translation as EditlabelTemp, but Update is
                // keyed only by the style id and runs without first checking whether the style row
                // exists.
                DataTable dt = db.QueryTable("select fieldname from b_style_tmlabelset where fieldlabel=@fieldlabel", new { fieldlabel = self.Get("fieldName").Value });
                dabill.Update(db, dt.Rows[0][0].ToString(), styleid);
            }
            return returnTableData;
        }
        /// <summary>
        /// 记录标签尺码
        /// </summary>
        /// <returns></returns>
        [ApiAttrAttribute("report.zaltenix.tempsizesub.data.edit", "记录标签尺码")]
        public CloudDataEntity EditlabelTempsize()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                string styleid = self.Get("style_id").Value;
                string sizeid = self.Get("sizegroup_id").Value;
                // Keeps one size group per style: the row is updated if the style already has a
                // b_style_tmlabel row and inserted otherwise.
                DataTable dt = db.QueryTable("select * from b_style_tmlabel where style_id=@style_id", new { style_id = styleid });
                if (dt.Rows.Count > 0)
                {
                    db.Execute("update b_style_tmlabel set sizegroup_id=@sizegroup_id where style_id=@style_id", new { style_id = styleid, sizegroup_id = sizeid });
                }
                else
                {
                    db.Execute(@"insert into b_style_tmlabel(style_id,sizegroup_id) 
                                 select @style_id,@sizegroup_id  ", new { style_id = styleid, sizegroup_id = sizeid });
                }
            }
            return returnTableData;
        }
        /// <summary>
        /// 删除标签模板
        /// </summary>
        /// <returns></returns>
        [ApiAttrAttribute("report.zaltenix.gettemp.data.del", "删除模板")]
        public CloudDataEntity DellabelTemp()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                // Delete details through DellabelTempsub before this call. Its subquery finds
                // c_stylelabel_tempsub rows only through this header, so once the header is gone
                // those details can no longer be reached by code.
                db.Execute("delete from c_stylelabel_temp where code=@code", new { code = self.Get("code").Value });
            }
            return returnTableData;
        }
        /// <summary>
        /// 删除尺码模板
        /// </summary>
        /// <returns></returns>
        [ApiAttrAttribute("report.zaltenix.gettempsize.data.del", "删除模板")]
        public CloudDataEntity DellabelSizeTemp()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                // The same order applies to size templates: run DellabelSizeTempsub first, because
                // its subquery reaches c_stylelabel_tempsizesub rows only through this header.
                db.Execute("delete from c_stylelabel_tempsize where code=@code", new { code = self.Get("code").Value });
            }
            return returnTableData;
        }
        /// <summary>
        /// 删除标签
        /// </summary>
        /// <returns></returns>
        [ApiAttrAttribute("report.zaltenix.gettempsub.data.del", "删除标签")]
        public CloudDataEntity DellabelTempsub()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                // Detail rows store the header's id in their code column, so the request code is
                // first mapped to header ids. states all removes every detail of that template;
                // any other value removes only the matching tempid. For example, code 5 with
                // tempid 2 deletes the tempid 2 rows under the header whose code is 5.
                if (self.Get("states").Value != "all")
                {
                    db.Execute("delete from c_stylelabel_tempsub where code in(select id from c_stylelabel_temp where code=@code) and tempid=@tempid", new { code = self.Get("code").Value, tempid = self.Get("tempid").Value });
                }
                else
                {
                    db.Execute("delete from c_stylelabel_tempsub where code in(select id from c_stylelabel_temp where code=@code)", new { code = self.Get("code").Value });
                }
            }
            return returnTableData;
        }
        /// <summary>
        /// 删除尺码标签
        /// </summary>
        /// <returns></returns>
        [ApiAttrAttribute("report.zaltenix.getlabelsizesub.data.del", "删除尺码标签")]
        public CloudDataEntity DellabelSizeTempsub()
        {
            CloudDataEntity returnTableData = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAStyle_Label_Temp dabill = new DAStyle_Label_Temp();
                // Mirrors DellabelTempsub for size template details, mapping the size template
                // code to its ids first.
                if (self.Get("states").Value != "all")
                {
                    db.Execute("delete from c_stylelabel_tempsizesub where code in(select id from c_stylelabel_tempsize where code=@code) and tempid=@tempid", new { code = self.Get("code").Value, tempid = self.Get("tempid").Value });
                }
                else
                {
                    db.Execute("delete from c_stylelabel_tempsizesub where code in(select id from c_stylelabel_tempsize where code=@code)", new { code = self.Get("code").Value });
                }
            }
            return returnTableData;
        }
    }
}
