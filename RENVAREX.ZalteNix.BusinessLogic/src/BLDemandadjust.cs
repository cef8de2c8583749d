/*
 * Backs the demand-adjustment screens: header and detail queries, adjustment counts, automatic
 * difference filling, and saving adjusted quantities. Each endpoint opens a DbBase, builds a
 * DADemandadjust and passes it the request parameters. UpdSubQuery, inside one transaction, loads
 * the submitted edits into a temp table, reads back the changed rows, and for each row inserts or
 * updates a record keyed by codeid and clothing_id. It then calls updatesummany before committing.
 * InertSubQuery applies the same insert-or-update rule to a single row without a transaction.
 */
using System;
using Cloud.Public.BusinessLogic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;
using System.Data;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLDemandadjust:BaseBusiness
    {
        /// <summary>
        /// Instance field; InertSubQuery writes it before copying it into the response.
        /// </summary>
        private string messageInfo="";
        /// <summary>
        /// 需求调整表头数据查询
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.Demanadjust.query", "查询")]
        public CloudDataEntity Query()
        {

            CloudDataEntity back = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DADemandadjust  DA = new DADemandadjust();
                back.Data = JsonHelper.ModelToJson(DA.GetSeatStyCol(db, self.Params));
               
                return back;
            }
        }

        /// <summary>
        /// 需求调整数
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.Demanadjust.tznum", "调整数")]
        public CloudDataEntity tzQuery()
        {
            CloudDataEntity back = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DADemandadjust DA = new DADemandadjust();
                string table=self.Get("table").Value;
                string code = self.Get("code").Value;
               // The same temp table name goes to GetSeattznum and is returned in MessageInfo.
               string Temp =self.GetTempTable;
                back.Data = JsonHelper.ModelToJson(DA.GetSeattznum(db, self.Params, table, code, Temp));
                back.MessageInfo = Temp;
                return back;
            }
        }
        /// <summary>
        /// 查询明细
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.DeMdijust.query", "明细查询")]
        public CloudDataEntity SubQuery()
        {

            CloudDataEntity back = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DADemandadjust da = new DADemandadjust();
                back.Data = JsonHelper.ModelToJson(da.GetSubQuery(db, self.Params));
                // MessageInfo carries JSON from GetCodeid here, not a text message.
                back.MessageInfo= JsonHelper.ModelToJson(da.GetCodeid(db, self.Params));
                return back;
            }
        }
        /// <summary>
        /// 自动填充差异数
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.DeMdijust.subtznums", "自动填充差异数")]
        public CloudDataEntity tzSub()
        {
            CloudDataEntity back = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DADemandadjust da = new DADemandadjust();

                back.Data = JsonHelper.ModelToJson(da.GetTzSubQuery(db, self.Params));
             
                return back;
            }
        }

       /// <summary>
        /// 批量修改的明细查询
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.DeMdijust.update", "批量修改")]
        public CloudDataEntity UpdSubQuery()
        {
            CloudDataEntity back = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DADemandadjust da = new DADemandadjust();
                DateTime datetime = self.GetDate;
                string username = self.UserName;
               // The obj parameter is a JSON array of edited rows, converted to a DbArray for
               // GetSelectTrue.
               string modifys= self.Get("obj").Value;
               DbArray modify = JsonHelper.JsonToDbArray(modifys);
               string Temp = self.GetTempTable;
               string codeid = self.Get("codeid").Value;
                // The temp-table load, every insert or update, and the summary refresh run in this
                // transaction and become permanent together at Commit.
                db.BeginTransaction();
                da.GetSelectTrue(db, modify, Temp, codeid, self.Params); //判断是否修改
                // Depends on the temp table filled by GetSelectTrue just before, so the two calls
                // must stay in this order.
                DataSet ds=da.GetisExistChange(db,self.Params, Temp); 
                //回去是否有更改
                DataTable dt = ds.Tables[1];
                // Only the second result set is used; it lists the changed rows with codeid,
                // clothing_id, tznums and comment.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string id = self.NewId;
                   DataTable dtable = da.GetSelectDistinct(db, dt.Rows[i]["codeid"].ToString(), dt.Rows[i]["clothing_id"].ToString());//判断数据是否存在
                   // True only when the first cell holds an Int32 zero, meaning no record exists
                   // yet for this codeid and clothing_id.
                   if (dtable.Rows[0][0].Equals(0))//判断是否存在
                   {                        //insert              
                       // tznums is converted to int per row; a value that cannot be converted
                       // throws before Commit.
                       da.GetInertSubQuery(db, id, username, dt.Rows[i]["codeid"].ToString(), datetime, dt.Rows[i]["clothing_id"].ToString(),Convert.ToInt32(dt.Rows[i]["tznums"]), dt.Rows[i]["comment"].ToString());
                   }
                   else
                   {
                       //update              

                       da.GetUpdSubQuerynum(db, dt.Rows[i]["codeid"].ToString(), dt.Rows[i]["clothing_id"].ToString(), Convert.ToInt32(dt.Rows[i]["tznums"]), dt.Rows[i]["comment"].ToString());
                   }
                }

                // Runs after all detail rows are written, so the summary reflects the complete
                // batch.
                da.updatesummany(db, codeid);
                db.Commit();
            }
            
            return back;
        }


        /// <summary>
        /// 添加修改记录
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.DeMdijust.insert", "添加修改记录")]
        public CloudDataEntity InertSubQuery()
        {
            CloudDataEntity back = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DADemandadjust da = new DADemandadjust();
                string id = self.NewId;
                string username = self.UserName;
               DateTime datetime= self.GetDate;
                string code= self.Get("code").Value;
                string codeid= self.Get("codeid").Value;
               string clothing_id = self.Get("clothing_id").Value;
               // A non-numeric tznums throws FormatException here, before any database write.
               int tznums = Convert.ToInt32(self.Get("tznums").Value);
               string comment= self.Get("comment").Value;

               // Existence is keyed on codeid and clothing_id only, matching the batch path in
               // UpdSubQuery.
               DataTable dt = da.GetSelectDistinct(db,codeid,clothing_id);

               // A new record is inserted, an existing one updated; both report the same message.
               if (dt.Rows[0][0].Equals(0))
               {
                   da.GetInertSubQuery(db, id, username, codeid, datetime, clothing_id, tznums, comment);
                   messageInfo = "添加修改记录成功";
                   back.MessageInfo = messageInfo;

               }
               else
               {
                   //update
                   
                   da.GetUpdSubQuerynum(db, codeid, clothing_id, tznums, comment);
                   messageInfo = "添加修改记录成功";
                   back.MessageInfo = messageInfo;
               }
           
                return back;
            }
        }









    }
}
