/*
 * Builds a per-store stock and shipping status report whose columns depend on the data. GetReport
 * registers a bill report with depot and organization permissions and one query date. Query loads
 * the selected styles, rejects more than twenty, and returns SQL text plus a column list. The SQL
 * from DAStockSellStatus.GetDepotStyle and the five columns per style from get_report_fields are
 * both built from that same style array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RENVAREX.NewCustomReport.DataAccess;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using System.Data.SqlClient;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("库存及发货状态查询表")]
    public class BLStockSellStatus:BaseBusiness
    {
        /// <summary>
        /// 库存及发货状态查询表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.newcustom.stocksell.status.report", "库存及发货状态查询表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister r = new DefineReportRegister();
            r.report_type = EnumDefineReport.BillReport;

            // Both permissions are attached whatever the user type.
            r.AddPower(EnumDefinePower.DepotPower);
            r.AddPower(EnumDefinePower.OrganzPower);

            // The single date defaults to today as yyyy-MM-dd text.
            r.AddFilter(new DefineReportParam[]{
                new DefineReportParam(
                    EnumDefineParam.Date, "filter_enddate", "查询日期", "查询条件", DateTime.Now.ToString("yyyy-MM-dd"), null, true)
             });

            r.report_query = "Query";

            result.Data = JsonHelper.ModelToJson(r);

            return result;
        }

        /// <summary>
        /// 获取固定栏目列
        /// </summary>
        /// <returns></returns>
        List<CloudFieldEntity> get_report_fields(DbArray style)
        { 
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();

            fields.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001, "xuhao", "序号", 50,"","",true,false,0),
                new CloudFieldEntity(100002, "depotid", "店铺编号",80),
                new CloudFieldEntity(100003, "depot_name", "店铺名称"),
                new CloudFieldEntity(100004, "st_level", "店铺等级",80)
            });

            // Starts at -3 and is bumped by five before use, so the first style's ids begin at
            // 103 and each following style takes the next five ids, keeping ids unique across
            // styles.
            int coluid=-3;

            // Traced at the 20-style cap, the last style reaches coluid 97 and takes ids 198 to
            // 202, far below the fixed ids from 100001. The list then peaks at 4 + 20 × 5 = 104
            // fields.
            foreach (var o in style)//动态拼凑列
            {
                coluid+=5;
                fields.AddRange(new CloudFieldEntity[]{
                   new CloudFieldEntity(101+coluid, "lt" + o.GetString("style_id"), "近两天销售", 80,"款式["+o.GetString("styleid")+"]","SUM"),
                   new CloudFieldEntity(102+coluid, "qt" + o.GetString("style_id"), "近七天销售", 80,"款式["+o.GetString("styleid")+"]","SUM"),
                   new CloudFieldEntity(103+coluid, "lj" + o.GetString("style_id"), "累销", 80,"款式["+o.GetString("styleid")+"]","SUM"),
                   new CloudFieldEntity(104+coluid, "zt" + o.GetString("style_id"), "在途", 80,"款式["+o.GetString("styleid")+"]","SUM"),
                   new CloudFieldEntity(105+coluid, "dc" + o.GetString("style_id"), "店存", 80,"款式["+o.GetString("styleid")+"]","SUM")
                });
            }

            return fields;
        }

        /// <summary>
        /// 获取类型
        /// </summary>
        /// <returns></returns>
        public DbArray get_filter_dtype()
        {
            DbArray b = new DbArray();

            b.Add(new DbObject("value", "按区域汇总"));
            b.Add(new DbObject("value", "按店铺汇总"));

            return b;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbReport dbReport = self.GetDbReport())
            {
                DAStockSellStatus dasub = new DAStockSellStatus();

                DbArray style = dasub.GetStyle(dbReport, self.Params);

                // A twenty-first style aborts with a ResultException before any SQL text or column
                // list is built, which bounds the dynamic columns.
                if (style.Count > 20)
                {
                    throw new ResultException("每次最多查询20个款式！");
                }

                // The SQL is returned as text, not run here; select * passes through every column
                // of the source that GetDepotStyle returns.
                result.Data = "select * from " + dasub.GetDepotStyle(dbReport, self.Params, style);
                
                result.MessageInfo = JsonHelper.ModelToJson(get_report_fields(style));

                result.Value = "xuhao";
            }

            return result;
        }
    }
}
