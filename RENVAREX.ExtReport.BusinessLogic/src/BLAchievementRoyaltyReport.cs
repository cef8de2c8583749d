/*
 * These methods serve the API for a guide performance royalty scheme bill, which has one header
 * record and a set of sub rows. Each method opens its own DbBase inside a using block, builds a
 * DAAchievementRoyaltyReport, reads the request from self.GetDbObject or self.Params, and makes
 * one or more data access calls. It then returns the result as JSON in CloudDataEntity.Data. No
 * state is kept between calls. Add writes only the header. Sub rows are written by edit and
 * subedit, and both first give new ids to rows whose id is shorter than 19 characters. EditStates
 * takes a state code and sends the bill to the matching check or posting step.
 */
using System;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ExtReport.DataAccess;
using Cloud.Public.DataAccess.system;
using System.Data;
using Cloud.Public.DataAccess;

namespace RENVAREX.ExtReport.BusinessLogic
{
    /// <summary>
    /// 导购业绩提成方案
    /// </summary>
    [ApiAttr("固定报表-导购业绩提成方案")]
    public class BLAchievementRoyaltyReport : BaseBusiness
    {
        /// <summary>
        /// 获取导购业绩提成方案分页数据
        /// </summary>
        [ApiAttr("report.fix.achievementroyalty.pagelist", "导购业绩提成方案分页数据")]
        public CloudDataEntity GetAchievementRoyaltyPageList()
        {
            using (DbBase db = self.GetDbBase())
            {
                CloudDataEntity entity = new CloudDataEntity();
                DAAchievementRoyaltyReport dalar = new DAAchievementRoyaltyReport();
                DbPageTable pt = new DbPageTable();
                // The page index comes from the JSON text in Params.Data under "pageindex". The
                // same Params object is also passed to the data access call below, which may read
                // its other filters from it.
                pt.PageIndex = JsonHelper.JsonToDbObject(self.Params.Data).GetInt32("pageindex");
                // A page size of 100000 lets one page hold up to 100000 rows, so a single request
                // normally returns the whole list.
                pt.PageSize = 100000;
                // pt is replaced by the object the data access call returns, so PageIndex and
                // PageSize set above reach the query only through the argument.
                pt = dalar.GetAchievementRoyaltyPageList(db, pt, self.Params);
                entity.Data = pt.ToJson();
                // RecordCount is copied from the returned page table, so the caller gets whatever
                // count the data access layer filled in.
                entity.RecordCount = pt.RecordCount;
                return entity;
            }
        }
        /// <summary>
        /// 获取导购业绩提成方案单条数据
        /// </summary>
        [ApiAttr("report.fix.achievementroyalty.infos", "导购业绩提成方案单条数据")]
        public CloudDataEntity GetAchievementRoyaltyAndSub()
        {
            using (DbBase db = self.GetDbBase())
            {
                CloudDataEntity entity = new CloudDataEntity();
                DAAchievementRoyaltyReport dalarg = new DAAchievementRoyaltyReport();
                // The header and the sub list are read from the same Params, so both lookups use
                // the same request values to find the bill.
                var info = dalarg.GetAchievementRoyaltyInfo(db, self.Params);
                var list = dalarg.GetAchievementRoyaltySubList(db, self.Params);

                // The reply nests both results, with the header under "info" and the sub rows
                // under "datalist".
                entity.Data = JsonHelper.ModelToJson(new
                {
                    info = info,
                    datalist = list
                });
                return entity;
            }
        }
        /// <summary>
        /// 增加导购业绩提成方案
        /// </summary>
        [ApiAttr("report.fix.achievementroyalty.add", "导购业绩提成方案增加")]
        public CloudDataEntity AddAchievementRoyalty()
        {
            using (DbBase db = self.GetDbBase())
            {
                CloudDataEntity entity = new CloudDataEntity();
                DAAchievementRoyaltyReport dalarg = new DAAchievementRoyaltyReport();
                DbObject dataobj = this.self.GetDbObject;

                // New header values start with a fresh id, a bill code from
                // DASystemFormBill.GetCode for the given table name and current user, and every
                // state flag at 0.
                var paramsmodel = new
                {
                    id = this.self.NewId,
                    _states = 0,
                    code = new DASystemFormBill().GetCode(db, "c_ata_achievementroyalty", this.self.UserId),
                    merchant_code = this.self.Merchant_Id,
                    _bill = dataobj.GetString("bill"),
                    _date = dataobj.GetString("date"),
                    _comment = dataobj.GetString("comment"),
                    _oper_id = this.self.UserId,
                    _oper_name = this.self.UserName,
                    set_date = this.self.GetDate,
                    _update_states = 0,
                    _datalock = 0
                };

                // res is whatever count or flag AddAchievementRoyalty returns. It is passed back
                // unchanged as _result.
                int res = dalarg.AddAchievementRoyalty(db, paramsmodel);

                // The generated id, code and set date are returned so the client can show the new
                // bill without reading it again.
                entity.Data = JsonHelper.ModelToJson(new
                {
                    _result = res,
                    _id = paramsmodel.id,
                    _code = paramsmodel.code,
                    _set_date = paramsmodel.set_date
                });
                return entity;
            }
        }
        /// <summary>
        /// 编辑导购业绩提成方案
        /// </summary>
        [ApiAttr("report.fix.achievementroyalty.edit", "导购业绩提成方案编辑")]
        public CloudDataEntity EditAchievementRoyalty()
        {
            using (DbBase db = self.GetDbBase())
            {
                CloudDataEntity entity = new CloudDataEntity();
                DAAchievementRoyaltyReport dalarg = new DAAchievementRoyaltyReport();
                DbObject dataobj = this.self.GetDbObject;

                // Only bill, comment, date, operator and set date are updated. The header id is
                // passed on its own as the _id condition in the next call.
                var paramsmodel = new
                {
                    _bill = dataobj.GetString("bill"),
                    _comment = dataobj.GetString("comment"),
                    _date = dataobj.GetString("date"),
                    _oper_id = this.self.UserId,
                    _oper_name = this.self.UserName,
                    _set_date = this.self.GetDate
                };
                int res = dalarg.EditAchievementRoyalty(db, paramsmodel, new { _id = dataobj.GetString("id") });
                // Sub rows are optional. When "datasub" is absent, only the header is changed and
                // the sub table is not touched.
                var datasub = dataobj.GetArray("datasub");
                if (datasub != null)
                {
                    foreach (DbObject item in datasub)
                    {
                        // An id shorter than 19 characters marks the row as new and gets a fresh
                        // id. For example, a row sent with id "" has length 0, which is less than
                        // 19, so NewId replaces it. A row that already carries a full id keeps it.
                        if (item.GetString("id").Length < 19)
                            item.Set("id", this.self.NewId);
                    }
                    // The conversion to a DataTable has to come after the id loop, so the table
                    // holds the new ids.
                    DataTable dt = datasub.AsDataTable();
                    // Sub rows are written under the header id as _pid, which is the same "id"
                    // value used for the header update.
                    dalarg.EditAchievementRoyaltySub(db, dt, new { _pid = dataobj.GetString("id") });
                }
                // _result reports only the header update. The sub table write does not change it.
                entity.Data = JsonHelper.ModelToJson(new
                {
                    _result = res
                });
                return entity;
            }
        }

        /// <summary>
        /// 删除导购业绩提成方案
        /// </summary>
        [ApiAttr("report.fix.achievementroyalty.del", "导购业绩提成方案删除")]
        public CloudDataEntity DelAchievementRoyalty()
        {
            using (DbBase db = self.GetDbBase())
            {
                CloudDataEntity entity = new CloudDataEntity();
                DAAchievementRoyaltyReport dalarg = new DAAchievementRoyaltyReport();
                DbObject dataobj = this.self.GetDbObject;

                var paramsmodel = new
                {
                    _id = dataobj.GetString("id")

                };
                // The header row is deleted by its id alone. Whether sub rows go with it depends
                // on DelAchievementRoyalty, and the separate subdel endpoint removes them by
                // parent id.
                int res = dalarg.DelAchievementRoyalty(db, paramsmodel);
                entity.Data = JsonHelper.ModelToJson(new
                {
                    _result = res
                });
                return entity;
            }
        }
        /// <summary>
        /// 导购业绩提成方案子表编辑
        /// </summary>
        [ApiAttr("report.fix.achievementroyalty.subedit", "导购业绩提成方案子表数据编辑")]
        public CloudDataEntity EditAchievementRoyaltySub()
        {
            using (DbBase db = self.GetDbBase())
            {
                CloudDataEntity entity = new CloudDataEntity();
                DAAchievementRoyaltyReport dalarg = new DAAchievementRoyaltyReport();
                DbObject dataobj = this.self.GetDbObject;

                var paramsmodel = new
                {
                    _pid = dataobj.GetString("id")
                };
                var datasub = dataobj.GetArray("datasub");
                if (datasub != null)
                {
                    foreach (DbObject item in datasub)
                    {
                        // Ids shorter than 19 characters are replaced as in
                        // EditAchievementRoyalty. Rows without a full id are treated as new.
                        if (item.GetString("id").Length < 19)
                            item.Set("id", this.self.NewId);
                    }
                    DataTable dt = datasub.AsDataTable();
                    // Only the sub table is written here, under the parent id taken from the
                    // request "id". The header is not changed.
                    dalarg.EditAchievementRoyaltySub(db, dt, new { _pid = dataobj.GetString("id") });
                }
                // _result is the constant 1 whenever the method completes, whether or not
                // "datasub" was present.
                entity.Data = JsonHelper.ModelToJson(new
                {
                    _result = 1
                });
                return entity;
            }
        }
        /// <summary>
        /// 删除导购业绩提成方案子表
        /// </summary>
        [ApiAttr("report.fix.achievementroyalty.subdel", "导购业绩提成方案子表数据编辑")]
        public CloudDataEntity DelAchievementRoyaltySub()
        {
            using (DbBase db = self.GetDbBase())
            {
                CloudDataEntity entity = new CloudDataEntity();
                DAAchievementRoyaltyReport dalarg = new DAAchievementRoyaltyReport();
                DbObject dataobj = this.self.GetDbObject;

                var paramsmodel = new
                {
                    _pid = dataobj.GetString("id")
                };
                // The request "id" is used as the parent id _pid, so this removes the sub rows of
                // that header and leaves the header row in place.
                int res = dalarg.DelAchievementRoyaltySub(db, paramsmodel);
                entity.Data = JsonHelper.ModelToJson(new
                {
                    _result = res
                });
                return entity;
            }
        }

        /// <summary>
        /// 审核();取消(反审核);登账();取消(反登账)
        /// </summary>
        [ApiAttr("report.fix.achievementroyalty.editstates", "导购业绩提成方案审核,登帐,反审,反登")]
        public CloudDataEntity EditStates()
        {
            using (DbBase db = self.GetDbBase())
            {
                DbObject para = self.GetDbObject;
                // The bill id, target date, comment and target state all come from the request
                // object. The date is read with GetDateTime, not as a string.
                string id = para.GetString("id");
                DateTime setdate = para.GetDateTime("date");
                string comment = para.GetString("comment");
                int states = para.GetInt32("states");

                //参数检验
                self.CheckIntParams("状态", states, true, 301);
                self.CheckStringParams("单据编号", id, true, 301);

                CloudDataEntity entity = new CloudDataEntity();
                DAAchievementRoyaltyReport dar = new DAAchievementRoyaltyReport();
                // The header is loaded once and the same main_data is handed to whichever
                // transition runs below.
                var main_data = dar.ExaminationAchievementroyalty(db, id);
                // States 1 to 4 map to OnCheck, OnSure, UnCheck and UnSure. Any other value,
                // including 0, leaves entity.Data unset and returns the empty entity.
                switch (states)
                {
                    case 0: //保存(没有前后台调用过程)
                        break;
                    case 1: //审核
                        // Check and post receive the comment. The two reverse steps do not.
                        entity.Data = JsonHelper.ModelToJson(new
                        {
                            _result = dar.OnCheck(db, id, setdate, comment, this.self.Params, main_data)
                        });
                        break;
                    case 2: //登账
                        entity.Data = JsonHelper.ModelToJson(new
                        {
                            _result = dar.OnSure(db, id, setdate, comment, this.self.Params, main_data)
                        });
                        break;
                    case 3: //反审
                        entity.Data = JsonHelper.ModelToJson(new
                        {
                            _result = dar.UnCheck(db, id, setdate, this.self.Params, main_data)
                        });
                        break;
                    case 4: //反登
                        entity.Data = JsonHelper.ModelToJson(new
                        {
                            _result = dar.UnSure(db, id, setdate, this.self.Params, main_data)
                        });
                        break;
                }
                return entity;
            }
        }
    }
}
