/*
 * Serves print-format settings. It looks up the format to use for a document code and lists
 * formats. It also adds, edits and deletes format records, sets their state and default flag, and
 * stores each user's own default choice. Every method reads its input from this.self, opens a
 * DbBase in a using block, and passes the SQL work to a new DAPrintDesigner. QueryItem and Query
 * apply the same remapping of the code by 1045 check, menu id and filter_formtype before calling
 * the DA, and wrap the result as JSON in CloudDataEntity.Data. The write methods call the
 * CheckStringParams or CheckIntParams helpers before any DA write.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.Print.DataAccess;
using System.Text;
using System.Data;

namespace RENVAREX.Print.BusinessLogic
{
    [ApiAttr("打印管理-打印设置-业务管理")]
    public class BLPrintDesigner : BaseBusiness
    {
        #region 单项查询
        /// <summary>
        /// Resolves one print format for a document code through a fallback chain: the 1045 branch,
        /// then the user's own default, then the system default. Example: code 1045 with an empty
        /// department result falls through and uses 1045 for the later lookups, unless a menu remap
        /// below changes it.
        /// </summary>
        [ApiAttr("business.printdesigner.item.get", "按界面获取默认打印格式")]
        public CloudDataEntity QueryItem()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = this.self.GetDbBase())
            {
                DAPrintDesigner da = new DAPrintDesigner();
                int intCode = this.self.Get("code").ToInt32();
                this.self.CheckIntParams("业务单据", intCode, true, 301);

                // This check sees the code as sent, before any menu remap below. A result with
                // Count other than 0 returns at once; a Count of 0 falls through.
                if (intCode == 1045)
                {
                    //制作备货单
                    DbObject dbo = da.queryDptdefaultPrint(db, intCode, this.self.Params);
                    if (dbo.Count != 0)
                    {
                        result.Data = JsonHelper.ModelToJson(dbo);
                        return result;
                    }
                }

                // For these two menus the code comes from filter_formtype: "0" gives 1013, "1"
                // gives 1060, and any other value keeps the requested code. Example: menu 2001026,
                // code 1030, filter_formtype "1" makes both lookups below use 1060.
                if (this.self.MenuId == 1021030 || this.self.MenuId == 2001026)
                {
                    if (this.self.Get("filter_formtype").Value == "0")
                    {
                        intCode = 1013;
                    }

                    if (this.self.Get("filter_formtype").Value == "1")
                    {
                        intCode = 1060;
                    }
                }

                // These overrides replace whatever code was sent, with no other condition. The
                // menu ids compared here and above are all distinct, so at most one remap fires
                // per request.
                if (this.self.MenuId == 1022006) { intCode = 1050; }
                if (this.self.MenuId == 1023005) { intCode = 1021; }

                //经营分析
                if (this.self.MenuId == 3001019) { intCode = 1049; }

                // The user default takes priority, and the system default lookup only runs when
                // this object is empty.
                DbObject obj = da.QueryUserDefaultPrint(db, intCode, this.self.Params);
                if (!obj.IsEmpty())
                {
                    result.Data = JsonHelper.ModelToJson(obj);
                    return result;
                }

                // This is the last fallback. Its result is serialised as it stands, so an empty
                // object can reach the caller.
                DbObject answer = da.QuerySysDefaultPrint(db, intCode);
                result.Data = JsonHelper.ModelToJson(answer);
            }
            return result;
        }

        #endregion 单项查询    


        #region 多项查询    
        /// <summary>
        /// Lists formats for a code using the same 1045 early return and filter_formtype remap as
        /// QueryItem. Only menu 3001019 adds a fixed remap here, so menus 1022006 and 1023005 list
        /// under the code as sent.
        /// </summary>
        [ApiAttr("business.printdesigner.list.get", "按类别查询打印格式")]
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = this.self.GetDbBase())
            {
                DAPrintDesigner da = new DAPrintDesigner();
                int intCode = this.self.Get("code").ToInt32();
                this.self.CheckIntParams("业务单据", intCode, true, 301);

                if (intCode == 1045)
                {
                    //制作备货单
                    DbObject dbo = da.queryDptdefaultPrint(db, intCode, this.self.Params);
                    if (dbo.Count != 0)
                    {
                        result.Data = JsonHelper.ModelToJson(dbo);
                        return result;
                    }
                }

                if (this.self.MenuId == 1021030 || this.self.MenuId == 2001026)
                {
                    if (this.self.Get("filter_formtype").Value == "0")
                    {
                        intCode = 1013;
                    }

                    if (this.self.Get("filter_formtype").Value == "1")
                    {
                        intCode = 1060;
                    }
                }

                //经营分析
                if (this.self.MenuId == 3001019) { intCode = 1049; }

                // Returns the whole DataTable from the DA, with no user or system default
                // fallback.
                DataTable dt = da.query(db, intCode, this.self.Params);
                result.Data = JsonHelper.ModelToJson(dt);
            }
            return result;
        }
        #endregion 多项查询 

        #region 单项增加
        /// <summary>
        /// Creates a format record from the posted object. The audit fields cr_date and cr_name
        /// come from the session, not from the client.
        /// </summary>
        [ApiAttr("business.printdesigner.item.add", "增加打印格式")]
        public void Add()
        {
            using (DbBase db = this.self.GetDbBase())
            {
                DbObject dbo = this.self.GetDbObject;
                var param = new
                {
                    id = dbo.GetString("id"),
                    states = dbo.GetValue("states"),
                    code = dbo.GetValue("code"),
                    prn_code = dbo.GetValue("prn_code"),
                    name = dbo.GetString("name"),
                    dtype = dbo.GetValue("dtype"),
                    bydefault = dbo.GetValue("bydefault"),
                    showorder = dbo.GetValue("showorder"),
                    apicode = dbo.GetValue("apicode"),
                    comment = dbo.GetValue("comment"),
                    printfile = dbo.GetString("printfile"),
                    file_name = dbo.GetValue("file_name"),
                    cr_date = this.self.GetDate,
                    cr_name = this.self.UserName,
                };

                // Only id and name go through CheckStringParams; code and prn_code reach the
                // duplicate check as received.
                this.self.CheckStringParams("id", param.id, true, 301);
                this.self.CheckStringParams("名称", param.name, true, 301);

                DAPrintDesigner da = new DAPrintDesigner();

                //检查格式编号是否重复
                if (da.existsPrncode(db, new { code = param.code, prn_code = param.prn_code, id = param.id }))
                {
                    // The throw comes before da.add, so no row is written when the DA reports the
                    // code, prn_code and id combination as existing.
                    throw new ResultException("打印格式编号重复，不允许此操作！");
                }

                da.add(db, param);
            }
        }

        #endregion 单项增加

        #region 单项编辑
        /// <summary>
        /// Updates the record whose id is posted. The id is kept out of the update object and
        /// passed separately as the key. The code is read only for the duplicate check, so it is
        /// not part of the update object.
        /// </summary>
        [ApiAttr("business.printdesigner.item.edit", "编辑打印格式")]
        public void Edit()
        {
            using (DbBase db = this.self.GetDbBase())
            {
                DbObject dbo = this.self.GetDbObject;

                string id = dbo.GetString("id");

                var param = new
                {
                    states = dbo.GetValue("states"),             
                    prn_code = dbo.GetString("prn_code"),
                    name = dbo.GetString("name"),
                    dtype = dbo.GetValue("dtype"),
                    bydefault = dbo.GetValue("bydefault"),
                    showorder = dbo.GetValue("showorder"),
                    apicode = dbo.GetValue("apicode"),
                    comment = dbo.GetValue("comment"),
                    printfile = dbo.GetValue("printfile"),
                    file_name = dbo.GetValue("file_name"),
                    mod_user = this.self.UserName,
                    mod_date = this.self.GetDate,
                };

                //id
                this.self.CheckStringParams("id", id, true, 301);
                this.self.CheckStringParams("名称", param.name, true, 301);

                DAPrintDesigner da = new DAPrintDesigner();

                //检查格式编号是否重复
                if (da.existsPrncode(db, new { code = dbo.GetString("code"), prn_code = param.prn_code, id = id }))
                {
                    // Same duplicate rule as Add, with code read from the posted object and id
                    // taken from above.
                    throw new ResultException("打印格式编号重复，不允许此操作！");
                }

                da.edit(db, param, id);
            }
        }
        #endregion 单项编辑

        #region 单项删除
        /// <summary>
        /// Deletes by the id query parameter, with no duplicate or existence check in this method.
        /// </summary>
        [ApiAttr("business.printdesigner.item.del", "删除打印格式")]
        public void Del()
        {
            using (DbBase db = this.self.GetDbBase())
            {

                string id = this.self.Get("id").Value;
                this.self.CheckStringParams("id", id,true,301);

                DAPrintDesigner da = new DAPrintDesigner();
                da.del(db, id);
            }
        }
        #endregion 单项删除

        #region 单项修改状态
        /// <summary>
        /// Reuses da.edit with a one-field object that carries only states. The states value is
        /// parsed with ToInt32 and not checked further here.
        /// </summary>
        [ApiAttr("business.printdesigner.states.edit", "编辑打印格式状态")]
        public void EditStates()
        {
            using (DbBase db = this.self.GetDbBase())
            {

                string id = this.self.Get("id").Value;
                int states = this.self.Get("states").ToInt32();
                this.self.CheckStringParams("id", id, true, 301);

                DAPrintDesigner da = new DAPrintDesigner();
                da.edit(db, new {states=states}, id);
            }
        }
        #endregion 单项修改状态

        #region 单项修改默认状态
        [ApiAttr("business.printdesigner.default.edit", "设置默认打印格式")]
        public void EditDefault()
        {
            using (DbBase db = this.self.GetDbBase())
            {
                string id = this.self.Get("id").Value;
                int code = this.self.Get("code").ToInt32();

                this.self.CheckStringParams("id", id, true, 301);
                this.self.CheckIntParams("业务单据", code, true, 301);

                DAPrintDesigner da = new DAPrintDesigner();
                // editdefault runs inside an explicit transaction, and Commit is reached only if
                // editdefault returns without throwing.
                db.BeginTransaction();
                da.editdefault(db, code, id);
                db.Commit();
            }

        }
        #endregion

        #region 设置用户打印格式
        /// <summary>
        /// Stores, replaces or clears the current user's chosen format for form_code. The user id
        /// comes from the session UserInfo, not from the request, and form_code is not checked.
        /// </summary>
        [ApiAttr("business.printset.user.default.set", "设置用户默认打印格式")]
        public void SetUserDefault()
        {
            int intFormCode = this.self.Get("form_code").ToInt32();
            string strUserId = this.self.UserInfo.GetString("id");
            string strPrintId = this.self.Get("prn_id").Value;

            // Both checks run before the connection opens, so prn_id is required even on a clear
            // request.
            this.self.CheckStringParams("用户编号", strUserId, true, 301);
            this.self.CheckStringParams("格式文件", strPrintId, true, 301);

            using (DbBase db = this.self.GetDbBase())
            {
                DAPrintDesigner da = new DAPrintDesigner();
                // Looked up before the clear branch; its value only decides between update and
                // insert below.
                string strId = da.existsUserDefault(db, intFormCode, strUserId);

                // When user_clear_prn is present, the user's row for this form_code is deleted and
                // the method returns, whether or not strId found a row.
                if (this.self.Params.CheckParameter("user_clear_prn"))
                {
                    //清除用户打印格式
                    da.delUserDefault(db, new
                    {
                        form_code = intFormCode,
                        user_id = strUserId,
                    });
                    return;
                }

                // A non-blank id means a row already exists for this user and form_code, so only
                // prn_id and the audit fields are changed. Otherwise a new row is inserted under
                // this.self.NewId.
                if (!string.IsNullOrWhiteSpace(strId))
                {
                    //已存在，修改模板ID
                    da.editUserDefault(db, new
                    {
                        prn_id = strPrintId,
                        mod_user = this.self.UserName,
                        mod_date = this.self.GetDate,
                    }, strId);

                }
                else
                {
                    //不存在，增加
                    da.insertUserDefault(db, new
                    {
                        id = this.self.NewId,
                        form_code = intFormCode,
                        user_id = strUserId,
                        prn_id = strPrintId,
                        mod_user = this.self.UserName,
                        mod_date = this.self.GetDate,
                    });
                }
            }
        }

        #endregion 设置用户打印格式
    }
}
