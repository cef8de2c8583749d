/*
 * Defines a configurable sales-detail report in two variants, a general one and a per-salesperson
 * one. GetReport and GetReportSubEmp each return a serialized DefineReportRegister. It lists the
 * filter parameters and, in report_query, the name of the method in this class that runs the
 * query. Query and SubEmpQuery read those same filter field names back through self.Get and have
 * DARetailSubReport build a result table. Each returns "select * from " plus that table name in
 * Data, the column definitions as JSON in MessageInfo, and "xuhao" in Value. Choosing the date
 * type "按销售时间点汇总" in Query switches to an hourly summary with its own column set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENVAREX.DefineReport.DataAccess;
using Cloud.Public.Entity;
using Cloud.Public;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("销售查询-明细")]
    public class BLRetailSubReport : BaseBusiness
    {

        #region 初始化报表
        /// <summary>
        /// Builds the registration for the general variant. The begin date defaults to day 01 of
        /// the current month as a formatted string, while the end date defaults to the current
        /// DateTime object. The style filters default to empty strings but are still marked
        /// Required.
        /// </summary>
        [ApiAttr("report.define.retailsub.get", "注册销售查询-明细报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity cde = new CloudDataEntity();
            DefineReportRegister drr = new DefineReportRegister();
            drr.report_type = EnumDefineReport.业务综合;
            // These FieldName values are the keys Query reads with self.Get, so renaming one here
            // without changing Query leaves that filter unread.
            drr.AddFilter(new[]{
                new DefineReportParam() { ParamType = EnumDefineParam.日期, FieldName = "filter_begdate", Label = "开始日期", Description = "查询条件", Values = DateTime.Now.ToString("yyyy-MM-01"),Required=true }, 
                new DefineReportParam() { ParamType = EnumDefineParam.日期, FieldName = "filter_enddate", Label = "结束日期", Description = "查询条件", Values = DateTime.Now,Required=true },
                new DefineReportParam() { ParamType = EnumDefineParam.选择, FieldName = "filter_dtype", Label = "日期类型", Description = "默认", Values = "按销售日期",ValueArr=get_filter_dtype(),Required=true },
                new DefineReportParam() { ParamType = EnumDefineParam.输入, FieldName = "filter_styleid", Label = "按款式编号查询", Description = "查询条件", Values = "",Required=true },
                new DefineReportParam() { ParamType = EnumDefineParam.输入, FieldName = "filter_style_name", Label = "按款式名称查询", Description = "查询条件", Values = "",Required=true }
            });
            // This string matches the Query method name in this class; changing either one breaks
            // the link between registration and execution.
            drr.report_query = "Query";
            cde.Data = JsonHelper.ModelToJson(drr);
            return cde;
        }
        #endregion

        #region 销售查询（营业员按明细）
        /// <summary>
        /// Same registration as GetReport minus the date-type filter, because SubEmpQuery never
        /// reads filter_dtype and always uses the detail column set.
        /// </summary>
        [ApiAttr("report.define.retailsub.subemp.get", "查询销售明细报表（营业员按明细）")]
        public CloudDataEntity GetReportSubEmp()
        {
            CloudDataEntity cde = new CloudDataEntity();
            DefineReportRegister drr = new DefineReportRegister();
            drr.report_type = EnumDefineReport.业务综合;
            drr.AddFilter(new[]{
                new DefineReportParam() { ParamType = EnumDefineParam.日期, FieldName = "filter_begdate", Label = "开始日期", Description = "查询条件", Values = DateTime.Now.ToString("yyyy-MM-01"),Required=true }, 
                new DefineReportParam() { ParamType = EnumDefineParam.日期, FieldName = "filter_enddate", Label = "结束日期", Description = "查询条件", Values = DateTime.Now,Required=true },
                new DefineReportParam() { ParamType = EnumDefineParam.输入, FieldName = "filter_styleid", Label = "按款式编号查询", Description = "查询条件", Values = "",Required=true },
                new DefineReportParam() { ParamType = EnumDefineParam.输入, FieldName = "filter_style_name", Label = "按款式名称查询", Description = "查询条件", Values = "",Required=true }
            });
            // This string matches SubEmpQuery by name.
            drr.report_query = "SubEmpQuery";
            cde.Data = JsonHelper.ModelToJson(drr);
            return cde;
        }
        #endregion

        #region 表头定义
        /// <summary>
        /// Column definitions for the detail result, with display width and an optional UsStats
        /// aggregation label (COUNT, SUM, AVG) per column. Several columns share FieldId 100027, so
        /// only unique IDs are reliable lookup keys, as the removal below depends on.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new[]{
                    new CloudFieldEntity() { FieldId = 100001, FieldName = "xuhao", FieldText = "序号", UiWidth=50,UsStats=""},
                    new CloudFieldEntity() { FieldId = 100002, FieldName = "depotid", FieldText = "店铺编号", UiWidth=80,UsStats="合计"},
                    new CloudFieldEntity() { FieldId = 100003, FieldName = "code", FieldText = "单号", UiWidth=160,UsStats="COUNT"},
                    new CloudFieldEntity() { FieldId = 100004, FieldName = "set_date", FieldText = "销售日期", UiWidth=80,UsStats="COUNT"},
                    new CloudFieldEntity() { FieldId = 100005, FieldName = "sure_date", FieldText = "登账时间", UiWidth=130},
                    new CloudFieldEntity() { FieldId = 100015, FieldName = "clothingid", FieldText = "货号", UiWidth=120,UsStats="COUNT"},
                    new CloudFieldEntity() { FieldId = 100016, FieldName = "styleid", FieldText = "款式编号", UiWidth=100},
                    new CloudFieldEntity() { FieldId = 100017, FieldName = "s_name", FieldText = "款式名称", UiWidth=100},
                    new CloudFieldEntity() { FieldId = 100018, FieldName = "colorid", FieldText = "颜色编号", UiWidth=60},
                    new CloudFieldEntity() { FieldId = 100019, FieldName = "colorname", FieldText = "颜色名称", UiWidth=60},
                    new CloudFieldEntity() { FieldId = 100020, FieldName = "sizeid", FieldText = "尺码编号", UiWidth=60},
                    new CloudFieldEntity() { FieldId = 100021, FieldName = "discount", FieldText = "折扣", UiWidth=50},
                    new CloudFieldEntity() { FieldId = 100022, FieldName = "nums", FieldText = "销售数量", UiWidth=60,UsStats="SUM"},
                    new CloudFieldEntity() { FieldId = 100023, FieldName = "x_price", FieldText = "款式单价", UiWidth=60},
                    new CloudFieldEntity() { FieldId = 100024, FieldName = "s_price", FieldText = "销售单价", UiWidth=60},
                    new CloudFieldEntity() { FieldId = 100025, FieldName = "s_money", FieldText = "销售金额", UiWidth=80,UsStats="SUM"},
                    new CloudFieldEntity() { FieldId = 100027, FieldName = "fcalcprice", FieldText = "实销单价", UiWidth=60,UsStats="AVG"},
                    new CloudFieldEntity() { FieldId = 100027, FieldName = "fcalcsums", FieldText = "实销金额", UiWidth=80,UsStats="SUM"},
                    new CloudFieldEntity() { FieldId = 100027, FieldName = "sc_price", FieldText = "开票单价", UiWidth=60,UsStats="AVG"},
                    new CloudFieldEntity() { FieldId = 100027, FieldName = "sc_sums", FieldText = "开票金额", UiWidth=80,UsStats="SUM"},
                    new CloudFieldEntity() { FieldId = 100027, FieldName = "salespro_code", FieldText = "促销编号", UiWidth=160},
                    new CloudFieldEntity() { FieldId = 100027, FieldName = "salespro_name", FieldText = "促销名称", UiWidth=100},
                    new CloudFieldEntity() { FieldId = 100027, FieldName = "salespro_desc", FieldText = "促销方案描述", UiWidth=120},
                    new CloudFieldEntity() { FieldId = 100028, FieldName = "djzb", FieldText = "占总销售百分比", UiWidth=60},
                    new CloudFieldEntity() { FieldId = 100029, FieldName = "zk_money", FieldText = "折扣金额", UiWidth=80,UsStats="SUM"},
                    new CloudFieldEntity() { FieldId = 100030, FieldName = "back", FieldText = "赠送金额", UiWidth=80,UsStats="SUM"},
                    new CloudFieldEntity() { FieldId = 100031, FieldName = "empcode", FieldText = "营业员编号", UiWidth=70},
                    new CloudFieldEntity() { FieldId = 100032, FieldName = "empname", FieldText = "营业员姓名", UiWidth=70},
                    new CloudFieldEntity() { FieldId = 100006, FieldName = "st_year", FieldText = "款式年份", UiWidth=70},
                    new CloudFieldEntity() { FieldId = 100007, FieldName = "st_month", FieldText = "款式季节", UiWidth=70},
                    new CloudFieldEntity() { FieldId = 100008, FieldName = "st_type", FieldText = "款式种类", UiWidth=70},
                    new CloudFieldEntity() { FieldId = 100009, FieldName = "st_sex", FieldText = "款式性别", UiWidth=70},
                    new CloudFieldEntity() { FieldId = 100010, FieldName = "st_pitch", FieldText = "款式定位", UiWidth=70},
                    new CloudFieldEntity() { FieldId = 100011, FieldName = "st_dl", FieldText = "款式大类", UiWidth=70},
                    new CloudFieldEntity() { FieldId = 100012, FieldName = "st_xl", FieldText = "款式小类", UiWidth=70},
                    new CloudFieldEntity() { FieldId = 100013, FieldName = "st_patern", FieldText = "款式风格", UiWidth=70},
                    new CloudFieldEntity() { FieldId = 100014, FieldName = "supplier_s_name", FieldText = "款式供应商", UiWidth=70}
                });
            // For store users, when the system parameter P1002023 is true, the supplier column is
            // hidden from the column list.
            if (self.UserType == EnumUserType.门店用户)
            {
                if (self.SystemParams.GetBoolean("P1002023"))
                {
                    // Find returns the first field with FieldId 100014, which is supplier_s_name.
                    // If no field matched, Remove would get null and return false without
                    // throwing.
                    fields.Remove(fields.Find(j => j.FieldId == 100014));
                }
            }
            return fields;
        }

        /// <summary>
        /// Column set for the hourly summary. Sales and returns sit side by side, each with a
        /// quantity and two prices.
        /// </summary>
        private List<CloudFieldEntity> get_reportsub_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new[]{
                    new CloudFieldEntity() { FieldId = 100001, FieldName = "xuhao", FieldText = "序号", UiWidth=50,UsStats="COUNT"},
                    new CloudFieldEntity() { FieldId = 100002, FieldName = "set_date", FieldText = "销售日期", UiWidth=80},
                    new CloudFieldEntity() { FieldId = 100003, FieldName = "begdate", FieldText = "销售起始时间点", UiWidth=130},
                    new CloudFieldEntity() { FieldId = 100004, FieldName = "enddate", FieldText = "销售结束时间点", UiWidth=130},
                    new CloudFieldEntity() { FieldId = 100005, FieldName = "nums", FieldText = "销售数量", UiWidth=60},
                    new CloudFieldEntity() { FieldId = 100015, FieldName = "x_price", FieldText = "销售结算价", UiWidth=80},
                    new CloudFieldEntity() { FieldId = 100016, FieldName = "fcalcprice", FieldText = "销售实销价", UiWidth=80},
                    new CloudFieldEntity() { FieldId = 100017, FieldName = "thnums", FieldText = "退货数量", UiWidth=60},
                    new CloudFieldEntity() { FieldId = 100018, FieldName = "thx_price", FieldText = "退货结算价", UiWidth=80},
                    new CloudFieldEntity() { FieldId = 100019, FieldName = "thfcalcprice", FieldText = "退货实销价", UiWidth=80}
            });
            return fields;
        }
        #endregion

        /// <summary>
        /// Options for the filter_dtype dropdown. Query compares the chosen value by exact string,
        /// so these texts must stay identical to the literal checked there. Only the last option is
        /// handled in this class; the others pass straight to the data layer as dtype.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray arr = new DbArray();
            arr.Add(new DbObject("value", "按销售日期"));
            arr.Add(new DbObject("value", "按制单日期"));
            arr.Add(new DbObject("value", "按登账日期"));
            arr.Add(new DbObject("value", "按销售时间点汇总"));
            return arr;
        }

        #region 报表查询
        /// <summary>
        /// Runs the general variant against the report database and returns SQL text that names a
        /// result table, not the rows themselves.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity cde = new CloudDataEntity();
            // The connection is disposed when the using block ends, so all table building must
            // finish inside it before the SQL text is returned.
            using (var db = self.GetDbReport())
            {
                var daRvr = new DARetailSubReport();
                // Each key matches a FieldName registered in GetReport. Value carries whatever the
                // user submitted, and the style filters may be empty strings.
                var begdate = self.Get("filter_begdate").Value;
                var enddate = self.Get("filter_enddate").Value;
                var dtype = self.Get("filter_dtype").Value;
                var styleid = self.Get("filter_styleid").Value;
                var stylename = self.Get("filter_style_name").Value;
                // The depot comes from the current session, not from a filter, so the data layer
                // receives the caller's own store.
                var depotid = self.Depot_Id;
                // Checks the exact text of the fourth dropdown option. Any other value, including
                // an unexpected one, falls to the detail branch and is passed on as dtype.
                if (self.Get("filter_dtype").Value == "按销售时间点汇总")
                {
                    // The hourly path takes two steps in fixed order. GetHours first produces the
                    // hour buckets using one temp-table name, then GetRetailHours consumes those
                    // buckets with a second temp-table name. Reversing the steps would leave the
                    // summary without its hours.
                    string templine = self.GetTempTable;
                    DbArray hours = daRvr.GetHours(db, self.Params, templine);
                    string temptable = self.GetTempTable;
                    // The hourly branch must pair with the hourly column set; sending the detail
                    // columns would describe fields the hourly table does not carry.
                    cde.MessageInfo = JsonHelper.ModelToJson(get_reportsub_fields());
                    // The data layer returns a table name, and the caller receives a ready select
                    // statement over that table.
                    cde.Data = "select * from " + daRvr.GetRetailHours(db, self.Params, temptable, hours);
                }
                else
                {
                    // The detail branch uses the detail column set, which may already lack the
                    // supplier column for store users.
                    cde.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                    // Unlike the hourly branch, the filter values are passed individually along
                    // with the full parameter set, including dtype so the data layer can pick
                    // which date to filter on.
                    cde.Data = "select * from " + daRvr.GetRetailSub(db, depotid, begdate, enddate, dtype, styleid, stylename, self.Params);
                }
                // Names the xuhao column, which is the first field in both column sets, so this
                // value is valid whichever branch ran.
                cde.Value = "xuhao";
                return cde;
            }
        }
        #endregion

        #region 报表查询（营业员按明细）
        /// <summary>
        /// Runs the per-salesperson variant. It has no date-type switch, always returns the detail
        /// column set, and builds its table through GetRetailSuByEmp.
        /// </summary>
        public CloudDataEntity SubEmpQuery()
        {
            CloudDataEntity cde = new CloudDataEntity();
            // As in Query, the table must be built before the connection is disposed at the end of
            // this block.
            using (var db = self.GetDbReport())
            {
                var daRvr = new DARetailSubReport();
                var begdate = self.Get("filter_begdate").Value;
                var enddate = self.Get("filter_enddate").Value;
                var styleid = self.Get("filter_styleid").Value;
                var stylename = self.Get("filter_style_name").Value;
                var depotid = self.Depot_Id;

                // Reuses the detail column set, including the empcode and empname columns, so the
                // store-user supplier rule applies here too.
                cde.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                // Receives the same depot, date and style arguments as the detail branch of Query,
                // minus dtype.
                cde.Data = "select * from " + daRvr.GetRetailSuByEmp(db, depotid, begdate, enddate, styleid, stylename, self.Params);
                cde.Value = "xuhao";
                return cde;
            }
        }
        #endregion
    }
}
