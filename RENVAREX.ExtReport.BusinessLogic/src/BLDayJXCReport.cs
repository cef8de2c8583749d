/*
 * Defines the daily stock in/out/sales report in two steps. ReportRegister returns a registration
 * with the report type, permissions, filter parameters and the name of its query method. Query
 * builds the result table through DADayJXCReport.GetRepot1, returns a select statement over it,
 * and returns column definitions from Filter. The summary mode chosen in the filters decides how
 * many grouping columns Filter adds. SummaryMode supplies the three mode values that Query
 * compares against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ExtReport.DataAccess;

namespace RENVAREX.ExtReport.BusinessLogic
{
    /// <summary>
    /// 日进销存报表
    /// </summary>
    [ApiAttr("固定报表-日进销存报表")]
    public class BLDayJXCReport : BaseBusiness
    {
        /// <summary>
        /// 日进销存报表
        /// </summary>
        [ApiAttr("report.define.dayjxcreport.register", "日进销存报表")]
        public CloudDataEntity ReportRegister()
        {
            CloudDataEntity entity = new CloudDataEntity();
            DefineReportRegister reg = new DefineReportRegister();
            reg.report_type = EnumDefineReport.table;
            // The node permission is added only for users who are not platform users. The show
            // permission below is added for everyone.
            if (this.self.Params.UserType != EnumUserType.platform)
            {
                reg.AddPower(EnumDefinePower.node);
            }
            reg.AddPower(EnumDefinePower.show);
            // Filters are grouped under a caption. The begin date format fixes the day to 01, so
            // it defaults to the first of the current month. The end date defaults to now. The
            // summary mode defaults to the first SummaryMode option.
            reg.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.radiobox, "filter_date", "按日期查询", "查询条件", null, null, false),
                new DefineReportParam(EnumDefineParam.date, "filter_begdate", "开始日期", "查询条件", System.DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.date, "filter_enddate", "结束日期", "查询条件", System.DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.combobox, "filter_summarymode", "汇总方式", "查询条件", "按款式汇总", SummaryMode(), true),
                new DefineReportParam(EnumDefineParam.radiobox, "filter_code", "过滤单号", "默认", false, null, true)
            });
            // "Query" names the method below, which serves the data for this registration.
            reg.report_query = "Query";
            entity.Data = JsonHelper.ModelToJson(reg);
            return entity;
        }


        public CloudDataEntity Query()
        {
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity entity = new CloudDataEntity();
                DADayJXCReport dar = new DADayJXCReport();

                // All three branches call GetRepot1 with the same parameters and differ only in
                // the column level passed to Filter. If the mode matches none of the three
                // strings, Data and MessageInfo stay unset.
                if (self.Params.Get("filter_summarymode").Value == "按款式汇总")
                {
                    // Data holds SQL text, not rows. GetRepot1 returns a table name that is
                    // appended after "select * from ".
                    entity.Data = "select * from " + dar.GetRepot1(db, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(
                        this.Filter(1)
                        );
                }
                else if (self.Params.Get("filter_summarymode").Value == "按款色汇总")
                {
                    entity.Data = "select * from " + dar.GetRepot1(db, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(
                        this.Filter(2)
                        );
                }
                else if (self.Params.Get("filter_summarymode").Value == "按款号汇总")
                {
                    entity.Data = "select * from " + dar.GetRepot1(db, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(
                        this.Filter(3)
                        );
                }

                // Value is set to "xuhao", the key of the first column defined in Filter.
                entity.Value = "xuhao";
                return entity;
            }
        }

        /// <summary>
        /// 定义报表列显示格式及调用次序[columns]
        /// </summary>
        /// <param name="t">1按款式 2按款色 3按款号</param>
        /// <returns>List<CloudFieldEntity></returns>
        private List<CloudFieldEntity> Filter(int t)
        {
            // Column order in the list is display order. The grouping columns come first, then the
            // document and quantity columns.
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100001, "xuhao", "序号", 35, "", "合计", true, false, 0),
                        new CloudFieldEntity(100101, "depotid", "店铺编号", 80, "", "", true, false, 0),
                        new CloudFieldEntity(100102, "depotname", "店铺名称", 120, "", "", true, false, 0),
                        new CloudFieldEntity(100201, "styleid", "款式编号", 70, "", "", true, false, 0),
                        new CloudFieldEntity(100202, "stylename", "款式名称", 100, "", "", true, false, 0)
                    });
            // Levels add columns cumulatively. Level 1 gives 5 base and 21 trailing columns, 26 in
            // total. Level 2 adds color code and name for 28. Level 3 also adds size code, size
            // name and item number for 31.
            if (t > 1)
                list.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100301, "colorid", "颜色编号", 35, "", "", true, false, 0),
                        new CloudFieldEntity(100302, "colorname", "颜色名称", 60, "", "", true, false, 0)
                    });
            if (t > 2)
            {
                list.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100401, "sizeid", "尺码编号", 35, "", "", true, false, 0),
                        new CloudFieldEntity(100402, "sizename", "尺码名称", 60, "", "", true, false, 0),
                        new CloudFieldEntity(100402, "clothingid", "货号", 100, "", "", true, false, 0)
                    });
            }
            // Movement quantity columns carry "SUM" in the sixth argument. Opening and closing
            // stock leave it empty, as the sequence column does with its own text.
            list.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100501, "sure_date", "日期", 130, "", "", true, false, 0),
                        new CloudFieldEntity(100502, "code", "单号", 160, "", "", true, false, 0),
                        new CloudFieldEntity(100503, "bill", "自编号", 160, "", "", true, false, 0),
                        new CloudFieldEntity(100506, "stdepotid", "发/退货店铺编号", 110, "", "", true, false, 0),
                        new CloudFieldEntity(100507, "stdepotname", "发/退货店铺名称", 130, "", "", true, false, 0),
                        new CloudFieldEntity(100508, "businesstype", "业务类型", 70, "", "", true, false, 0),
                        new CloudFieldEntity(100509, "qc_nums", "期初库存", 35, "", "", true, false, 0),
                        new CloudFieldEntity(100510, "rk_nums", "商品入库", 35, "", "SUM", true, false, 0),
                        new CloudFieldEntity(100511, "kqs_nums", "跨区收货", 35, "", "SUM", true, false, 0),
                        new CloudFieldEntity(100511, "ds_nums", "调拨收货", 35, "", "SUM", true, false, 0),
                        new CloudFieldEntity(100512, "fs_nums", "发货收货", 35, "", "SUM", true, false, 0),
                        new CloudFieldEntity(100513, "ts_nums", "退货收货", 35, "", "SUM", true, false, 0),
                        new CloudFieldEntity(100514, "kqf_nums", "跨区发货", 35, "", "SUM", true, false, 0),
                        new CloudFieldEntity(100514, "df_nums", "调拨发货", 35, "", "SUM", true, false, 0),
                        new CloudFieldEntity(100515, "fh_nums", "商品发货", 35, "", "SUM", true, false, 0),
                        new CloudFieldEntity(100516, "th_nums", "退货发货", 35, "", "SUM", true, false, 0),
                        new CloudFieldEntity(100517, "retail_nums", "零售", 35, "", "SUM", true, false, 0),
                        new CloudFieldEntity(100517, "tc_nums", "商品退厂", 35, "", "SUM", true, false, 0),
                        new CloudFieldEntity(100517, "pc_nums", "盘点差异", 35, "", "SUM", true, false, 0),
                        new CloudFieldEntity(100517, "zt_nums", "在途", 35, "", "SUM", true, false, 0),
                        new CloudFieldEntity(100517, "qm_nums", "期末库存", 35, "", "", true, false, 0)
                    });

            // For platform users with system parameter P1002023 turned on, any columns with field
            // ids 100504 and 100505 are removed from the list.
            if (this.self.Params.UserType == EnumUserType.platform)
            {
                if (this.self.SystemParams.GetBoolean("P1002023"))
                {
                    list.Remove(list.Find(delegate(CloudFieldEntity field) { return field.FieldId == 100504; }));
                    list.Remove(list.Find(delegate(CloudFieldEntity field) { return field.FieldId == 100505; }));
                }
            }
            return list;
        }

        /// <summary>
        /// Query compares against these exact three strings, so renaming an option needs the
        /// matching comparison changed too.
        /// </summary>
        private DbArray SummaryMode()
        {
            return new DbArray(new DbObject[] {
                new DbObject("value", "按款式汇总"),
                new DbObject("value", "按款色汇总"),
                new DbObject("value", "按款号汇总")
                });
        }
    }
}
