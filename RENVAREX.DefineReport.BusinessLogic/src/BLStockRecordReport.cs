/*
 * Registers and serves a fixed-date stock movement report with three levels of grouping. GetReport
 * adds depot and superior powers, a grouping choice whose options come from get_filter_dtype, and
 * begin and end dates that default to self.GetDate. No column list is registered there; Query
 * sends one for the chosen grouping instead. Query matches filter_dtype against the three option
 * texts, calls QueryReport for a table name and returns SQL over that table, with the matching
 * column list in MessageInfo. The option strings appear in get_filter_dtype, as the default in
 * GetReport and in the tests in Query, and all of them must stay identical.
 */
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("库存变动记录表")]
    public class BLStockRecordReport : BaseBusiness
    {       
        [ApiAttr("report.define.stockrecords.get", "注册库存变动记录报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();            
            DefineReportRegister register = new DefineReportRegister();
            register.report_type = EnumDefineReport.fixdate;
            register.AddPower(EnumDefinePower.base_depot);
            register.AddPower(EnumDefinePower.superior);
            // The grouping filter defaults to 按款式汇总, which is one of the values listed by
            // get_filter_dtype.
            register.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.dictionary, "filter_dtype", "汇总方式", "默认", "按款式汇总", get_filter_dtype(),true),
                new DefineReportParam(EnumDefineParam.date, "filter_begdate", "开始日期", "默认", self.GetDate, null,true),
                new DefineReportParam(EnumDefineParam.date, "filter_enddate", "结束日期", "默认", self.GetDate, null,true)
            });
            register.report_query = "Query";            
            result.Data = JsonHelper.ModelToJson(register);
            return result;
        }

        public DbArray get_filter_dtype()
        {
            DbArray result = new DbArray();
            result.Add(new DbObject("value", "按款式汇总"));
            result.Add(new DbObject("value", "按款色汇总"));
            result.Add(new DbObject("value", "按款号汇总"));
            return result;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DAStockRecordReport d = new DAStockRecordReport();
                // These are three separate ifs, but a value can equal at most one text, so
                // QueryReport runs once. Any other value leaves Data and MessageInfo unset.
                if (self.Get("filter_dtype").Value == "按款式汇总")
                {
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_style_fields());
                    // Style grouping sums nums across colors and sizes. For example, two rows for
                    // one style in the same depot, form and date, with colors A (3) and B (2),
                    // become one row with nums 5.
                    result.Data = "select formtype,formname,sure_date,depotid,depot_name,styleid,style_name,sum(nums) as nums \r\n" +
                        "from " + d.QueryReport(db, self.Params) + " group by formtype,formname,sure_date,depotid,depot_name,styleid,style_name" +
                        "\r\norder by depotid,styleid,formtype;";
                }
                if (self.Get("filter_dtype").Value == "按款色汇总")
                {
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_stylecolor_fields());
                    // Adding colorid and color_name to the grouping keeps those two rows apart as
                    // 3 and 2, while each is still summed across sizes.
                    result.Data = "select formtype,formname,sure_date,depotid,depot_name,styleid,style_name,colorid,color_name,sum(nums) as nums \r\n" +
                        "from " + d.QueryReport(db, self.Params) + " group by formtype,formname,sure_date,depotid,depot_name,styleid,style_name,colorid,color_name" +
                        "\r\norder by depotid,styleid,colorid,formtype;";
                }
                if (self.Get("filter_dtype").Value == "按款号汇总")
                {
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_clothing_fields());
                    // At size level every row comes back unaggregated, ordered by size_order
                    // within color. The column list in MessageInfo shows sizeid but not
                    // size_order.
                    result.Data = "select * from " + d.QueryReport(db, self.Params) + " order by depotid,styleid,colorid,size_order,formtype;";
                }
            }
            return result;
        }

        /// <summary>
        /// The three lists give the same column the same id, for example 100011 for nums in all of
        /// them, so a column keeps its id whichever grouping is chosen. Every column carries 明细 as
        /// the fifth argument.
        /// </summary>
        private List<CloudFieldEntity> get_report_clothing_fields()
        {
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();
            result.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001, "formtype", "业务类型", 80, "明细","",true,false,0),
                new CloudFieldEntity(100002, "formname", "业务描述", 80, "明细","",true,false,0),
                new CloudFieldEntity(100003, "sure_date", "业务日期", 80, "明细","",true,false,0),
                new CloudFieldEntity(100004, "depotid", "仓店编号", 80, "明细","",true,false,0),
                new CloudFieldEntity(100005, "depot_name", "仓店名称", 80, "明细","",true,false,0),
                new CloudFieldEntity(100006, "styleid", "款式编号", 80, "明细","",true,false,0),
                new CloudFieldEntity(100007, "style_name", "款式名称", 80, "明细","",true,false,0),
                new CloudFieldEntity(100008, "colorid", "颜色编号", 80, "明细","",true,false,0),
                new CloudFieldEntity(100009, "color_name", "颜色名称", 80, "明细","",true,false,0),
                new CloudFieldEntity(100010, "sizeid", "尺码", 60, "明细","",true,false,0),
                new CloudFieldEntity(100011, "nums", "数量", 60, "明细","",true,false,0)
            });
            return result;
        }

        /// <summary>
        /// The style-level columns leave out color and size, matching the GROUP BY used for 按款式汇总.
        /// </summary>
        private List<CloudFieldEntity> get_report_style_fields()
        {
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();
            result.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001, "formtype", "业务类型", 80, "明细","",true,false,0),
                new CloudFieldEntity(100002, "formname", "业务描述", 80, "明细","",true,false,0),
                new CloudFieldEntity(100003, "sure_date", "业务日期", 80, "明细","",true,false,0),
                new CloudFieldEntity(100004, "depotid", "仓店编号", 80, "明细","",true,false,0),
                new CloudFieldEntity(100005, "depot_name", "仓店名称", 80, "明细","",true,false,0),
                new CloudFieldEntity(100006, "styleid", "款式编号", 80, "明细","",true,false,0),
                new CloudFieldEntity(100007, "style_name", "款式名称", 80, "明细","",true,false,0),
                new CloudFieldEntity(100011, "nums", "数量", 60, "明细","",true,false,0)
            });
            return result;
        }

        /// <summary>
        /// Adds colorid and color_name to the style columns, matching the GROUP BY used for 按款色汇总.
        /// </summary>
        private List<CloudFieldEntity> get_report_stylecolor_fields()
        {
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();
            result.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001, "formtype", "业务类型", 80, "明细","",true,false,0),
                new CloudFieldEntity(100002, "formname", "业务描述", 80, "明细","",true,false,0),
                new CloudFieldEntity(100003, "sure_date", "业务日期", 80, "明细","",true,false,0),
                new CloudFieldEntity(100004, "depotid", "仓店编号", 80, "明细","",true,false,0),
                new CloudFieldEntity(100005, "depot_name", "仓店名称", 80, "明细","",true,false,0),
                new CloudFieldEntity(100006, "styleid", "款式编号", 80, "明细","",true,false,0),
                new CloudFieldEntity(100007, "style_name", "款式名称", 80, "明细","",true,false,0),
                new CloudFieldEntity(100008, "colorid", "颜色编号", 80, "明细","",true,false,0),
                new CloudFieldEntity(100009, "color_name", "颜色名称", 80, "明细","",true,false,0),
                new CloudFieldEntity(100011, "nums", "数量", 60, "明细","",true,false,0),
            });
            return result;
        }
    }
}
