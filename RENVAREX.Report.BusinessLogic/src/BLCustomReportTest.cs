/*
 * Test endpoints for the custom report mechanism. GetFields records a row with the posted "xuhao"
 * index and the current time while holding a named mutex. GetReportData builds a style temp table
 * and a data temp table while holding a process-wide lock, returns a FROM clause that joins them
 * on styleid, and then keeps the lock for five more seconds.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    [ApiAttr("自定义报表测试")]
    public class BLCustomReportTest : BaseBusiness
    {
        /// <summary>
        /// Because it is static, every instance in the process shares one lock, so GetReportData
        /// calls run one at a time.
        /// </summary>
        static object lockobj = new object();
        [ApiAttr("customreport.test.fields.get", "获取测试自定义报表字段")]
        public void GetFields()
        {
            // The mutex key is derived from a fixed string, so every call contends for the same
            // mutex while it inserts into temp_table_2.
            var key = MutexHelper.GetMutexKey("18A4EA8D-4A78-45B7-8A28-0FF4116D66D7");
            MutexHelper.MutexExec(key, (() =>
            {
                using (var db = base.self.GetDbTemp())
                {
                    base.self.TableInsert(db, "temp_table_2", new
                    {
                        index_id = self.Get("xuhao").AsInt32,
                        time = DateTime.Now
                    });
                }

            }
            ));
        }
        [ApiAttr("customreport.test.data.get", "获取测试自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity cdo = new CloudDataEntity();
            var dbObject = self.GetDbObject;
            //按成本价字段权限
            var byviewcost = dbObject.GetBoolean("1001");
            if (byviewcost)
            {

            }
            using (var db = this.self.GetDbBase())
            {
                var dao = new DACustomReportTest();
                lock (lockobj)
                {
                    var tmp_style_table = this.self.GetTempTable + "STYLE";
                    dao.Insertbase_style(db, tmp_style_table, this.self.Params);
                    var tmp_table = self.GetTempTable + "DATA";
                    dao.Insertdata_table(db, tmp_table, this.self.Params);
                    // The comma join with the WHERE condition behaves as an inner join on styleid.
                    cdo.Data = string.Format(
         @"from {0} as base_style,{1} as data where base_style.styleid=data.styleid", tmp_style_table, tmp_table);
                    // The sleep happens inside the lock, so each waiting caller is delayed by at
                    // least five seconds per call ahead of it.
                    Thread.Sleep(5000);
                }
                
            }
            return cdo;
        }
    }
}
