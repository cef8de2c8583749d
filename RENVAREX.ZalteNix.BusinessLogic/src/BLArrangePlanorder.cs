/*
 * Exposes API endpoints over the plan-order data-access class: two read endpoints that serialise
 * query results to JSON, and two batch operations that replace or delete a style, colour or size
 * value in the sub rows of the selected orders. Both batch operations follow the same path. The
 * posted ids are copied into a temp table, and a series of checks runs against it. Each check
 * either prunes failing rows from that table or stops with a failure result, depending on the
 * ckbox_screen flag. After the checks, the text values are resolved to ids according to
 * rep_states, and the writes run inside a database transaction. The same temp table name is passed
 * to every data-access call, so the order of those calls matters.
 */
using System;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;
using Cloud.Public;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// The class declares no fields of its own; each endpoint reads its input through the inherited
    /// self member and opens its own database handle in a using block.
    /// </summary>
    public class BLArrangePlanorder : BaseBusiness
    {
        /// <summary>
        ///获取报表数据
        /// </summary>
        [ApiAttr("report.zaltenix.arrangerplan.data.get", "获取商品订单信息")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity res = new CloudDataEntity();
            // The handle is disposed when the block ends, so the query and its serialisation must
            // both finish inside the block.
            using (var dbBase = self.GetDbBase())
            {
                DAArrangePlanorder dAArrangePlanorder = new DAArrangePlanorder();
                // The query result is serialised into Data, while GetDetail puts its result in
                // MessageInfo, so callers read the two endpoints from different fields.
                res.Data = JsonHelper.ModelToJson(dAArrangePlanorder.Getable(dbBase, self.Params));
            }
            return res;
        }

        /// <summary>
        /// 获取商品详细信息
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.zaltenix.arrangerplandetail.data.get", "获取商品详情信息")]
        public CloudDataEntity GetDetail()
        {
            CloudDataEntity res = new CloudDataEntity();
            using (var dbBase = self.GetDbBase())
            {
                DAArrangePlanorder dAArrangePlanorder = new DAArrangePlanorder();
                // Unlike GetReport, the detail result goes into MessageInfo and Data is left
                // unset.
                res.MessageInfo = JsonHelper.ModelToJson(dAArrangePlanorder.DetailGetable(dbBase, self.Params));
            }
            return res;
        }


        #region 整理订单数据替换操作

        /// <summary>
        /// Replaces an old value with a new one in the sub rows of the orders posted in the request
        /// array. It reads txt_old, txt_new, rep_states (which dimension to replace) and
        /// ckbox_screen (prune failing orders rather than abort). On a failed check it returns
        /// Success false, a Tag naming the check, and the offending rows in Data; otherwise it
        /// returns the entity as constructed.
        /// </summary>
        [Cloud.Public.ApiAttr("business.planorder.subplan.replace", "整理订单数据替换操作")]
        public CloudDataEntity ReplacePlanOrderSubData()
        {
            CloudDataEntity cloudResult = new CloudDataEntity();
            DbArray ary = this.self.GetDbArray;
            // The ids of every posted row are joined into one string for the temp-table insert.
            string Idss = ary.GetArrayJoinStr("id");

            string txt_old = this.self.Get("txt_old").Value;  // 原值
            string txt_new = this.self.Get("txt_new").Value; //新值

            string idstr = "";

            using (DbBase db = this.self.GetDbBase())
            {

                var da = new DAArrangePlanorder();
                var tablename = this.self.GetTempTable;
                // Every later check and write works from this temp table, so rows deleted from it
                // during the checks drop out of the whole operation.
                da.InsertTempData(db, self.Params, tablename, Idss);

                //1 检测原值是否存在单据中
                 var missingOld = da.CheckMakeOrderOldValueExists(db, this.self.Params, tablename, txt_old);
                 // The checks run in a fixed order, and each sees the table after any earlier
                 // pruning. Tag codes are 2 when the old value is not found, 3 when the new value
                 // is not found, 1 when the old value's SKU is already on a make order, and 4 when
                 // no style code exists after the replacement.
                 if (missingOld.Count > 0)
                 {
                     // With ckbox_screen set, the failing rows are deleted from the temp table and
                     // processing continues. Otherwise the method returns at once, before any
                     // transaction is opened.
                     if (this.self.Params.Get("ckbox_screen").ToBool()) //筛选勾选，就跳过不存在数据
                     {
                         idstr = missingOld.GetArrayJoinStr("id");
                         da.DeleteTempById(db, tablename, idstr);

                     }
                     else
                     {
                         cloudResult.Data = JsonHelper.ModelToJson(missingOld);
                         cloudResult.Success = false;
                         cloudResult.MessageInfo = "旧值不存在原单据中！";
                         cloudResult.Tag = 2;
                         return cloudResult;

                     }

                 }
                 //2检测新值是否存在单据中
                 var missingNew = da.CheckMakeOrderNewValueExists(db, this.self.Params, tablename, txt_new);
                 if (missingNew.Count > 0)
                 {
                     if (this.self.Params.Get("ckbox_screen").ToBool()) //筛选勾选，就跳过不存在数据
                     {
                         idstr = missingNew.GetArrayJoinStr("id");
                         da.DeleteTempById(db, tablename, idstr);
                     }
                     else
                     {
                         cloudResult.Data = JsonHelper.ModelToJson(missingNew);
                         cloudResult.Success = false;
                         cloudResult.MessageInfo = "新值不存在原单据中！";
                         cloudResult.Tag = 3;
                         return cloudResult;
                     }
                 }

                 //3检测制造单旧值
                 var oldInMakeOrders=da.CheckMakeOrderQuotaExists(db,this.self.Params,txt_old,tablename);
                 // This call takes txt_old before the table name, unlike the other checks, so the
                 // argument order must be kept as written.
                 if(oldInMakeOrders.Count>0)
                 {
                     if (this.self.Params.Get("ckbox_screen").ToBool()) //筛选勾选，就跳过不存在数据
                     {
                         idstr = oldInMakeOrders.GetArrayJoinStr("id");
                         da.DeleteTempById(db, tablename, idstr);

                     }
                     else
                     {
                         cloudResult.Data = JsonHelper.ModelToJson(oldInMakeOrders);
                         cloudResult.Success = false;
                         cloudResult.MessageInfo = "旧值对应的SKU已存在制造单！";
                         cloudResult.Tag = 1;
                         return cloudResult;

                     }
                 }
                 //3检测制造单新值
                 var missingNewSku = da.CheckMakeOrderNewSkuExists(db, this.self.Params, tablename, txt_old, txt_new);
                 // This check receives both values because it tests the outcome of replacing
                 // txt_old with txt_new.
                 if(missingNewSku.Count>0)
                 {
                     if (this.self.Params.Get("ckbox_screen").ToBool()) //筛选勾选，就跳过不存在数据
                     {
                         idstr = missingNewSku.GetArrayJoinStr("id");
                         da.DeleteTempById(db, tablename, idstr);

                     }
                     else
                     {
                         cloudResult.Data = JsonHelper.ModelToJson(missingNewSku);
                         cloudResult.Success = false;
                         cloudResult.MessageInfo = "预替换后不存在款号！";
                         cloudResult.Tag = 4;
                         return cloudResult;

                     }
                 }
               

                 // If nothing valid remains in the temp table, for instance after ckbox_screen
                 // pruned every row, a ResultException stops the call before the transaction
                 // begins.
                 if (!da.ExistsOrderByValid(db, tablename))
                 {
                     throw new ResultException("根据替换值查询不到单据,请检查替换值或操作条件");
                 }

                 // Everything from here to Commit runs in one transaction. The id lookups below
                 // run inside it, and the exceptions thrown for malformed input in cases 3 and 4
                 // occur after it has begun.
                 db.BeginTransaction();
                 //5生成需要替换子表数据
                 var oldValueTempTable = this.self.GetTempTable;
                 DbObject genOldValueObject = new DbObject();
                 DbObject genNewValueObject = new DbObject();
                 // rep_states selects the dimension: 0 is style, 1 colour, 2 size, 3 style and
                 // colour, and 4 style, colour and size. The branches match exact values, so any
                 // other value leaves both objects empty. The keys added, such as old_style_id or
                 // new_color_id, are what the later data-access calls receive as the old and new
                 // values.
                 if (this.self.Get("rep_states").Value == "0")
                 {
                     // Each text value is resolved to a row through a lookup, and only its id
                     // field goes into the parameter objects.
                     string oldvalue = da.GetOrderStyleValue(db, this.self.Params, txt_old).GetString("id");
                     string newvalue = da.GetOrderStyleValue(db, this.self.Params, txt_new).GetString("id");
                     genOldValueObject.Add("old_style_id", oldvalue);
                     genNewValueObject.Add("new_style_id", newvalue);
                 }
                 if (this.self.Get("rep_states").Value == "1")
                 {
                     string oldvalue = da.GetOrderColorValue(db, this.self.Params, txt_old).GetString("id");
                     string newvalue = da.GetOrderColorValue(db, this.self.Params, txt_new).GetString("id");
                     genOldValueObject.Add("old_color_id", oldvalue);
                     genNewValueObject.Add("new_color_id", newvalue);
                 }
                 if (this.self.Get("rep_states").Value == "2")
                 {
                     string oldvalue = da.GetOrderSizeValue(db, this.self.Params, txt_old).GetString("id");
                     string newvalue = da.GetOrderSizeValue(db, this.self.Params, txt_new).GetString("id");
                     genOldValueObject.Add("old_size_id", oldvalue);
                     genNewValueObject.Add("new_size_id", newvalue);
                 }
                 if (this.self.Get("rep_states").Value == "3")
                 {
                     // Combined values are split on the ASCII comma only. For example, txt_old
                     // "A01,RED" gives two parts, resolved to a style id and a colour id. "A01"
                     // alone, or a value using a full-width comma, gives one part and throws.
                     string[] oldParts = txt_old.Split(',');
                     if (oldParts.Length != 2)
                     {
                         throw new ResultException("新值请‘，’分割款式和颜色！");
                     }
                     string oldvalue = da.GetOrderStyleValue(db, this.self.Params, oldParts[0]).GetString("id");
                     string oldvalue2 = da.GetOrderColorValue(db, this.self.Params, oldParts[1]).GetString("id");
                     genOldValueObject.Add("old_style_id", oldvalue);
                     genOldValueObject.Add("old_color_id", oldvalue2);
                     //替换的新值
                     string[] newParts = txt_new.Split(',');
                     if (newParts.Length != 2)
                     {
                         throw new ResultException("新值请‘，’分割款式和颜色！");
                     }
                     string newvalue = da.GetOrderStyleValue(db, this.self.Params, newParts[0]).GetString("id");
                     string newvalue2 = da.GetOrderColorValue(db, this.self.Params, newParts[1]).GetString("id");
                     genNewValueObject.Add("new_style_id", newvalue);
                     genNewValueObject.Add("new_color_id", newvalue2);
                 }
                 if (this.self.Get("rep_states").Value == "4")
                 {
                     // This is the same pattern with three parts, style, colour and size, such as
                     // "A01,RED,M"; any other part count throws.
                     string[] oldParts = txt_old.Split(',');
                     if (oldParts.Length != 3)
                     {
                         throw new ResultException("旧值请‘，’分割款式和颜色！");
                     }
                     string oldvalue = da.GetOrderStyleValue(db, this.self.Params, oldParts[0]).GetString("id");
                     string oldvalue2 = da.GetOrderColorValue(db, this.self.Params, oldParts[1]).GetString("id");
                     string oldvalue3 = da.GetOrderSizeValue(db, this.self.Params, oldParts[2]).GetString("id");
                     genOldValueObject.Add("old_style_id", oldvalue);
                     genOldValueObject.Add("old_color_id", oldvalue2);
                     genOldValueObject.Add("old_size_id", oldvalue3);
                     //替换的新值
                     string[] newParts = txt_new.Split(',');
                     if (newParts.Length != 3)
                     {
                         throw new ResultException("旧值请‘，’分割款式和颜色！");
                     }
                     string style = newParts[0];
                     string color = newParts[1];
                     string size = newParts[2];
                     string newvalue = da.GetOrderStyleValue(db, this.self.Params, newParts[0]).GetString("id");
                     string newvalue2 = da.GetOrderColorValue(db, this.self.Params, newParts[1]).GetString("id");
                     string newvalue3 = da.GetOrderSizeValue(db, this.self.Params, newParts[2]).GetString("id");
                     genNewValueObject.Add("new_style_id", newvalue);
                     genNewValueObject.Add("new_color_id", newvalue2);
                     genNewValueObject.Add("new_size_id", newvalue3);
                 }


                 // This builds oldValueTempTable from the selected orders and the old and new key
                 // objects; every step below reads that table, so this call must come first.
                 da.GetReplaceSub(db, this.self.Params, tablename, oldValueTempTable, genOldValueObject, genNewValueObject);

                 //3临时表数据进行替换操作
                 int updatenum = da.UpdataTemp(db, this.self.Params, oldValueTempTable, genOldValueObject, genNewValueObject);

                 //生成款式生成编码
                 var styletablename = this.self.GetTempTable;
                 // Style codes are built from the table after UpdataTemp has rewritten it, and
                 // AddSub reads styletablename, so this call sits between the two.
                 da.GetOrderStyleCodeTemp(db, oldValueTempTable, styletablename);

                 //增加替换后子表数据
                 int addnum = da.AddSub(db, this.self.Params, oldValueTempTable, styletablename, genOldValueObject, genNewValueObject);
                 //增加替换后款式数据
                 da.AddStyleSub(db, this.self.Params, oldValueTempTable, genOldValueObject, genNewValueObject);

                 //更新汇总
                 da.UpdateSummany(db, tablename);
                 // The sub-row additions, the style additions and the summary update are all
                 // committed together.
                 db.Commit();


            }

            // Reaching here means every check passed, so cloudResult is returned as constructed.
            return cloudResult;
        }

        #endregion

        #region 整理订单数据删除操作

        /// <summary>
        /// Removes a value from the sub rows of the posted orders and deducts the matching
        /// make-order style data. Only two checks apply here: the value must exist in the orders
        /// (Tag 2), and its SKU must not already be on a make order (Tag 1). As in the replace
        /// path, ckbox_screen chooses between pruning the temp table and returning early.
        /// </summary>
        [Cloud.Public.ApiAttr("business.planorder.subplan.del", "整理订单数据删除操作")]
        public CloudDataEntity DeleteMakeOrderSubData()
        {
            CloudDataEntity cloudResult = new CloudDataEntity();
            DbArray ary = this.self.GetDbArray;
            string Idss = ary.GetArrayJoinStr("id");

            string txt_del = this.self.Get("txt_del").Value;  // 删除值

            string idstr = "";


            using (DbBase db = this.self.GetDbBase())
            {
                var da = new DAArrangePlanorder();
                var tablename = this.self.GetTempTable;
                da.InsertTempData(db, self.Params, tablename, Idss);

                //1 检测删除值是否存在单据中
                var missingOld = da.CheckMakeOrderOldValueExists(db, this.self.Params, tablename, txt_del);
                if (missingOld.Count > 0)
                {
                    if (this.self.Params.Get("ckbox_screen").ToBool()) //筛选勾选，就跳过不存在数据
                    {
                        idstr = missingOld.GetArrayJoinStr("id");
                        da.DeleteTempById(db, tablename, idstr);

                    }
                    else
                    {
                        cloudResult.Data = JsonHelper.ModelToJson(missingOld);
                        cloudResult.Success = false;
                        cloudResult.MessageInfo = "旧值不存在原单据中！";
                        cloudResult.Tag = 2;
                        return cloudResult;

                    }

                }
                

                //3检测制造单删除值
                var oldInMakeOrders = da.CheckMakeOrderQuotaExists(db, this.self.Params, txt_del, tablename);
                if (oldInMakeOrders.Count > 0)
                {
                    if (this.self.Params.Get("ckbox_screen").ToBool()) //筛选勾选，就跳过不存在数据
                    {
                        idstr = oldInMakeOrders.GetArrayJoinStr("id");
                        da.DeleteTempById(db, tablename, idstr);

                    }
                    else
                    {
                        cloudResult.Data = JsonHelper.ModelToJson(oldInMakeOrders);
                        cloudResult.Success = false;
                        cloudResult.MessageInfo = "旧值对应的SKU已存在制造单！";
                        cloudResult.Tag = 1;
                        return cloudResult;

                    }
                }
               

                // The checks and the id lookups below all run before BeginTransaction, so a
                // malformed txt_del throws before any transaction is opened.
                if (!da.ExistsOrderByValid(db, tablename))
                {
                    throw new ResultException("根据删除值查询不到单据,请检查删除值或操作条件");
                }

                //删除值
                DbObject genOldValueObject = new DbObject();
               
                // This uses the same rep_states mapping as the replace path, but the keys carry a
                // del_ prefix. Only one object is built because there is no new value.
                if (this.self.Get("rep_states").Value == "0")
                {
                    string oldvalue = da.GetOrderStyleValue(db, this.self.Params, txt_del).GetString("id");
                    genOldValueObject.Add("del_style_id", oldvalue);
                  
                }
                if (this.self.Get("rep_states").Value == "1")
                {
                    string oldvalue = da.GetOrderColorValue(db, this.self.Params, txt_del).GetString("id");
                    genOldValueObject.Add("del_color_id", oldvalue);
                   
                }
                if (this.self.Get("rep_states").Value == "2")
                {
                    string oldvalue = da.GetOrderSizeValue(db, this.self.Params, txt_del).GetString("id");
                    genOldValueObject.Add("del_size_id", oldvalue);
                  
                }
                if (this.self.Get("rep_states").Value == "3")
                {
                    string[] delParts = txt_del.Split(',');
                    if (delParts.Length != 2)
                    {
                        throw new  ResultException("新值请‘，’分割款式和颜色！");
                    }
                    string oldvalue = da.GetOrderStyleValue(db, this.self.Params, delParts[0]).GetString("id");
                    string oldvalue2 = da.GetOrderColorValue(db, this.self.Params, delParts[1]).GetString("id");
                    genOldValueObject.Add("del_style_id", oldvalue);
                    genOldValueObject.Add("del_color_id", oldvalue2);
                  
                }
                if (this.self.Get("rep_states").Value == "4")
                {
                    string[] delParts = txt_del.Split(',');
                    if (delParts.Length != 3)
                    {
                        throw new ResultException("旧值请‘，’分割款式和颜色！");
                    }
                    string oldvalue = da.GetOrderStyleValue(db, this.self.Params, delParts[0]).GetString("id");
                    string oldvalue2 = da.GetOrderColorValue(db, this.self.Params, delParts[1]).GetString("id");
                    string oldvalue3 = da.GetOrderSizeValue(db, this.self.Params, delParts[2]).GetString("id");
                    genOldValueObject.Add("del_style_id", oldvalue);
                    genOldValueObject.Add("del_color_id", oldvalue2);
                    genOldValueObject.Add("del_size_id", oldvalue3);                    
                }

                // The sub-row delete and the style deduction run in one transaction and are
                // committed together.
                db.BeginTransaction();
               
               
                //删除子表数据
                int delnum = da.DeleteOrderSub(db, this.self.Params, tablename, genOldValueObject);
                //扣减制造单款式
                da.EditStyleSub(db, this.self.Params, tablename,genOldValueObject);

                db.Commit();

                //更新汇总
                da.UpdateSummany(db, tablename);

            }

            return cloudResult;
        }

        #endregion

    }
}
