/*
 * Checks inbound items for repeated unique codes in two steps. GetReport turns the posted items
 * into a filter, optionally deletes matches, and asks for distinct codes. If any come back, it
 * replaces the rows with tag 9996 and an object naming a plugin class, plus the id, the items and
 * the temp table name. GetReportTmid reads the same id, item and data keys and returns every row
 * of the named table.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;
using Cloud.Public.DataAccess;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLindepotCopyTmid : Cloud.Public.Entity.BaseBusiness
    {
        [ApiAttr("report.zaltenix.indepotcopytmid.data.get", "检查是否重复")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity data = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAIndepotCopyTmid da = new DAIndepotCopyTmid();
                string id = self.Get("id").Value;
                string data_qx = self.GetTempTable;
                DbArray ar = JsonHelper.JsonToDbArray(self.Get("data").Value);

                string and_where = da.GetQuerySql(db, self.Params, ar);
                // The delete runs only when filter_refnums is present and converts to true;
                // Convert.ToBoolean throws FormatException on text other than true or false.
                if (self.Params.CheckParameter("filter_refnums"))
                {
                    if (Convert.ToBoolean(self.Get("filter_refnums").Value))
                    {
                        da.DeleteTmid(db, self.Params, id, and_where);
                    }
                }               
                data.Data = JsonHelper.ModelToJson<DbArray>(da.GetdistinctTmid(db, self.Params, id, and_where, data_qx));

                DataTable dt = JsonHelper.JsonToModel<DataTable>(data.Data);
                // With no rows, the serialized empty result is returned as is and no tag is set.
                if (dt.Rows.Count == 0) return data;
                data.Tag = 9996;
                DbObject obj = new DbObject();
                obj.Set("modulename", "plugin.zaltenix.business.dll");
                obj.Set("classname", "plugin.zaltenix.business.BLIndepotParms");
                obj.Set("id", id);
                obj.Set("item", self.Get("data").Value);
                obj.Set("data", data_qx);
                data.Data = JsonHelper.AsJson<DbObject>(obj);


            }
            return data;
        }

        [ApiAttr("report.zaltenix.indepotcopytmid.data.getting", "获取重复唯一码")]
        public CloudDataEntity GetReportTmid()
        {
            CloudDataEntity data = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAIndepotCopyTmid da = new DAIndepotCopyTmid();
                string id = self.Get("id").Value;
                DbArray ar = JsonHelper.JsonToDbArray(self.Get("item").Value);
                string table = self.Get("data").Value;
                // The table name goes straight into SQL text, so only temp-table shapes pass: a #
                // name, optionally bracketed or dotted, or tmp_ plus word characters. For example,
                // #x or tmp_in1 pass, while a plain name such as orders gets empty data.
                if (string.IsNullOrEmpty(table) || !Regex.IsMatch(table, @"^(([\w\[\]]*\.)*\[?#[\w#]*\]?|tmp_\w+)$")) return data;

                string sql = string.Format("select *from {0}", table);

                data.Data = JsonHelper.ModelToJson<DbArray>(db.Query(sql, new ExecuteOption()));


            }
            return data;
        }
        
       
    }
}
