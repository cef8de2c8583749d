/*
 * Defines a report in two steps that must agree on filter names. GetReportParams builds the report
 * definition: one checkbox per region row from DAFHReport.QueryRegion, plus one more checkbox.
 * Query runs later. It reads those checkboxes back through self and joins the checked region ids.
 * It then passes them with self.Params to DAFHReport.QueryReport and returns a SELECT over the
 * table name that call gives back. get_report_fields derives the column layout from that table's
 * first row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("实体分货 报表")]
    public class BLCurrentlyKFStockReport : BaseBusiness
    {
        [ApiAttr("report.newcustomer.fh.query","实体分货")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity entity = new CloudDataEntity();
            DefineReportRegister report = new DefineReportRegister();
            report.report_type = EnumDefineReport.默认;
            report.AddPower(EnumDefinePower.报表中心);
            
            DAFHReport da = new DAFHReport();
            using (DbReport db = self.GetDbReport())
            {
                var regions= da.QueryRegion(db);
                foreach (DbObject region in regions)
                {
                    // The key is "filter_region_" plus the region id, so id 5 gives
                    // "filter_region_5". Query rebuilds the same key to read the checkbox, so both
                    // places must change together.
                    report.AddFilter(new DefineReportParam(EnumDefineParam.CheckBox, "filter_region_" + region.GetString("id"), region.GetString("name"), "默认", true));
                }

            }
            report.AddFilter(new DefineReportParam(EnumDefineParam.CheckBox, "filter_zero_nums", "数量为0不显示", "默认", true));

           // This string matches the name of the Query method below.
           report.report_query = "Query";

         
            // The whole definition goes back to the caller as JSON in Data.
            entity.Data = JsonHelper.ModelToJson<DefineReportRegister>(report);
            return entity;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DAFHReport fhReport = new DAFHReport();
                List<string> filter_region = new List<string>();
                var regions = fhReport.QueryRegion(db);
                foreach (DbObject region in regions)
                {
                    // A region counts as chosen only when its checkbox parameter converts to true.
                    // The region list is queried again here rather than carried over from
                    // GetReportParams.
                    if (self.Get("filter_region_" + region.GetString("id")).ToBool())
                    {
                        filter_region.Add(region.GetString("id"));
                    }
                }
                if (filter_region.Count == 0)
                {
                    self.ShowRaiseMessage("请选择区域仓！");
                }
                // Ids are joined with plain commas and no quotes, so ids 3 and 7 give "3,7".
                string region_ids = string.Join(",", filter_region);

                // QueryReport returns a table name, not rows. Data therefore carries SQL text,
                // MessageInfo carries the column layout as JSON, and Value names the "xuhao"
                // column.
                string  tbName= fhReport.QueryReport(db, self.Params,region_ids);
          
                

                entity.Data = "select * from " + tbName;
                entity.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_fields(db, tbName));
                entity.Value = "xuhao";
            }
            return entity;
        }

        /// <summary>
        /// Each option is a DbObject with a single "value" key.
        /// </summary>
        private DbArray get_filter_bit_states()
        {
            DbArray array = new DbArray();
            array.Add(new DbObject("value", "已审核"));
            array.Add(new DbObject("value", "已登帐"));
            return array;
        }

        /// <summary>
        /// Fixed descriptive columns come first. Then three passes over the first row's keys add
        /// the "xq_", "yf_" and "qf_" columns, skipping each "_Z1nums" key. Those three total
        /// columns are appended once at the end.
        /// </summary>
        List<Cloud.Public.CloudFieldEntity> get_report_fields(DbFactory db, string tbname)
        {
            List<Cloud.Public.CloudFieldEntity> fields = new List<Cloud.Public.CloudFieldEntity>();
            fields.AddRange(new Cloud.Public.CloudFieldEntity[] {          
				new Cloud.Public.CloudFieldEntity(100001, "xuhao", "序号", 50,"","合计",true), 
               new Cloud.Public.CloudFieldEntity(100002, "depotid", "区域编号", 80,"","COUNT",true),
				new Cloud.Public.CloudFieldEntity(100003, "depotname", "区域名称", 80),
                 new Cloud.Public.CloudFieldEntity(100004, "styleid", "款式编号", 80),
 new Cloud.Public.CloudFieldEntity(100005, "stylename", "款式名称", 80),
 new Cloud.Public.CloudFieldEntity(100006, "colorid", "颜色", 80),
 new Cloud.Public.CloudFieldEntity(100007, "colorname", "颜色名称", 80),
 new Cloud.Public.CloudFieldEntity(100008, "st_bd", "波段", 80),
 new Cloud.Public.CloudFieldEntity(100009, "st_patern", "风格", 80),
 new Cloud.Public.CloudFieldEntity(100010, "st_year", "年份", 80),
 new Cloud.Public.CloudFieldEntity(100011, "st_month", "季节", 80),
 new Cloud.Public.CloudFieldEntity(100011, "x_price", "价格", 80)
            });
            // Only the column names of this row are used, never its values. An empty table yields
            // just the fixed and total columns.
            DbObject top1 = db.QueryItem("select top 1 * from " + tbname , new { });
            // The counter rises for every key in every pass, not only for matching keys. With 10
            // keys, pass one gives ids 100013–100022, pass two 100024–100033, and pass three
            // 100035–100044. The closing columns then get 100046.
            int total_index = 0;
            if (!top1.IsEmpty())
            {
                foreach (string fieldname in top1.Keys)
                {
                    total_index++;
                    // Pass one adds every per-size "xq_" column in result-set order, so all demand columns
                    // come first; the "yf_" and "qf_" passes follow, giving three grouped blocks.
                    if (fieldname.Contains("xq_") && fieldname != "xq_Z1nums")
                    {
                        // The header drops the prefix, so "xq_S" becomes "S", grouped under the
                        // parent caption and summed. Contains matches the prefix anywhere in the
                        // name.
                        fields.AddRange(new Cloud.Public.CloudFieldEntity[] {   new Cloud.Public.CloudFieldEntity(100012+total_index, fieldname, fieldname.Replace("xq_", "").Replace("Z1nums","合计"), 70,"需求数量","SUM",true)});
                    }
                }
                foreach (string fieldname in top1.Keys)
                {
                    total_index++;
                    if (fieldname.Contains("yf_") && fieldname != "yf_Z1nums")
                    {
                        fields.AddRange(new Cloud.Public.CloudFieldEntity[] {    new Cloud.Public.CloudFieldEntity(100013+total_index, fieldname, fieldname.Replace("yf_", "").Replace("Z1nums", "合计"), 70,"已分数量","SUM",true)});
                    }
                }
                foreach (string fieldname in top1.Keys)
                {           
                    total_index++;
                    if (fieldname.Contains("qf_") && fieldname != "qf_Z1nums")
                    {
                        fields.AddRange(new Cloud.Public.CloudFieldEntity[] {new Cloud.Public.CloudFieldEntity(100014 + total_index, fieldname, fieldname.Replace("qf_", "").Replace("Z1nums", "合计"), 70, "欠分数量", "SUM", true) });
                    }
                }
            }
            total_index++;
            // These totals are added whether or not the table returned a row.
            fields.AddRange(new Cloud.Public.CloudFieldEntity[] {    new Cloud.Public.CloudFieldEntity(100015+total_index, "xq_Z1nums", "需求数量", 70,"","SUM",true),
                new Cloud.Public.CloudFieldEntity(100015+total_index, "yf_Z1nums", "已分数量", 70,"","SUM",true),
                new Cloud.Public.CloudFieldEntity(100015+total_index, "qf_Z1nums", "欠分数量", 70,"","SUM",true)});
            return fields;
        }
   
        /// <summary>
        /// Each option is a DbObject with a single "value" key.
        /// </summary>
        private DbArray get_filter_dtype()
        {
            DbArray array = new DbArray();
            array.Add(new DbObject("value", "按店铺+款式汇总"));
            array.Add(new DbObject("value", "按店铺+款色汇总"));
            array.Add(new DbObject("value", "按款式汇总"));
            array.Add(new DbObject("value", "按款色汇总"));
            array.Add(new DbObject("value", "按店铺 + 定价汇总"));
            return array;
        }

    }
    
}
