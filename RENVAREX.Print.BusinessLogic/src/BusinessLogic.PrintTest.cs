/*
 * Serves a test print by reading the id parameter and handing it, with two temp table names and
 * the company, to DAPrintTest. Only those names are returned, as JSON under main_table and
 * sub_table.
 */
using Cloud.Public;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// 描 述 : 打印测试  
    /// </summary>
    [ApiAttr("打印测试")]
    public class BLPrintTest : PrintPublic
    {
        #region 获得单据打印测试

        /// <summary>
        /// 获得单据打印测试
        /// </summary>
        [ApiAttr("business.print.test.get", "单据打印测试")]
        public CloudDataEntity GetIndepotPrintTable()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbBase dbBase = self.GetDbBase())
            {
                string id = self.Get("id").Value;
                // Both names come from GetTempTable without a suffix, unlike the other print
                // endpoints, which append M and S.
                string tempMainTable = self.GetTempTable;
                string tempSubTable = self.GetTempTable;

                DAPrintTest daPrintIndepot = new DAPrintTest();

                // Unlike the other print endpoints, this call passes no viewcost or viewpirce
                // flags.
                daPrintIndepot.GetIndepotPrintTable(dbBase, tempMainTable, tempSubTable, id, GetCompany());
                DbObject jsonDbObject = new DbObject();
                jsonDbObject.Add("main_table", tempMainTable);
                jsonDbObject.Add("sub_table", tempSubTable);

                result.Data = JsonHelper.ModelToJson(jsonDbObject);
            }

            return result;
        }

        #endregion
    }
}
