/*
 * Each of the three print APIs opens a database connection, reads the request's "id" parameter and
 * has DAPrintTmBoxLabel fill a temporary table named from self.GetTempTable plus a suffix. Only
 * that table's name goes back to the caller, as JSON under "main_table" or "sub_table". The style
 * merge method also updates each selected record's print fields after the table is filled.
 */
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// 打印装箱单标签
    /// </summary>
    [ApiAttr("打印装箱单标签")]
    public class BLPrintTmBoxLabel : PrintPublic
    {
        /// <summary>
        ///商品装箱标签打印
        /// </summary>
        [ApiAttr("business.print.pick.label.get", "商品装箱标签打印")]
        public CloudDataEntity GetPrintTmBoxLabelTable()
        {
            var result = new CloudDataEntity();

            // The connection is disposed when the block ends, so the temp table is built and named
            // inside its lifetime.
            using (var db = self.GetDbBase())
            {
                var da = new DAPrintTmBoxLabel();
                var tableName = self.GetTempTable + "M";
                // "id" arrives as a JSON array whose elements each carry an "id" field.
                var data = self.Get("id").Value.JsonToDbArray();

                // The ids are joined with "','" as the separator, so ids a and b become a','b.
                var ids = data.GetArrayJoinStr("id", "','");
                da.GetPrintTmBoxLabelTable(db, tableName, ids, GetCompany());

                var table = new DbObject();
                table.Add("main_table", tableName);
                result.Data = table.ModelToJson();
            }

            return result;
        }

        /// <summary>
        /// 发货装箱单单号标签打印
        /// </summary>
        [ApiAttr("business.print.sellpick.label.get", "发货装箱单单号标签打印")]
        public CloudDataEntity GetPrintSellTmBoxCodeTable()
        {
            var result = new CloudDataEntity();

            using (var db = self.GetDbBase())
            {
                var da = new DAPrintTmBoxLabel();
                var tableName = self.GetTempTable + "M";
                var menuId = self.Get("system_menu_id").ToInt32();
                // Unlike the other two methods, "id" is passed on as its raw value rather than
                // parsed as an array, together with the menu id.
                var id = self.Get("id").Value;

                da.GetPrintSellTmBoxCodeTable(db, tableName, id, GetCompany(),menuId);

                var table = new DbObject();
                table.Add("main_table", tableName);
                result.Data = table.ModelToJson();
            }

            return result;
        }

        /// <summary>
        /// 款式装箱档案增加合并打印格式
        /// </summary>
        [ApiAttr("business.print.style.tmbox.merge.get", "款式装箱档案增加合并打印格式")]
        public CloudDataEntity GetPrintStyleTmBoxMergeTable()
        {
            var result = new CloudDataEntity();

            using (var db = self.GetDbBase())
            {
                var da = new DAPrintTmBoxLabel();
                // The "S" suffix pairs with the "sub_table" key returned below.
                var tableName = self.GetTempTable + "S";
                var data = self.Get("id").Value.JsonToDbArray();

                var ids = data.GetArrayJoinStr("id", "','");
                da.GetPrintMergePickMergeEvlaLiaTable(db, tableName, ids, GetCompany());

                foreach (var o in data)
                {
                    // This runs once per selected id after the table is filled. Each edit sets
                    // print_number and print_count to 1 and stamps the modifying user and date.
                    da.edit(db, new {print_number = 1, print_count = 1, modify_date = self.GetDate, modify_user = self.UserName},
                        new {id = o.GetString("id")});
                }


                var table = new DbObject();
                table.Add("sub_table", tableName);
                result.Data = table.ModelToJson();
            }

            return result;
        }



    }
}
