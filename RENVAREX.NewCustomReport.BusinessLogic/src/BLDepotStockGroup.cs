/*
 * Builds a current stock report summed by one grouping the user picks, with optional shop columns.
 * GetReport registers a table report with two filters: a choice list filled from get_filter_dtype,
 * whose default is 按年份汇总, and a yes/no filter_attr. It also names Query as the method to run.
 * Query reads those same filter values through self.Get, builds the column layout with
 * get_report_fields, and picks the grouping column it passes to DADepotStockGroup.GetData1 by
 * matching the filter_dtype text. Both methods compare against the exact strings listed in
 * get_filter_dtype, so all three lists must change together.
 */
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("按类别汇总目前库存报表")]
    public class BLDepotStockGroup : BaseBusiness
    {
        /// <summary>
        /// Returns only the report definition, serialised to JSON in Data, and queries no data.
        /// </summary>
        [ApiAttr("report.newcustom.depotstockgroup.get", "按类别汇总目前库存报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity ce = new CloudDataEntity();

            DefineReportRegister register = new DefineReportRegister();
            register.report_type = EnumDefineReport.表格报表;
            register.AddPower(EnumDefinePower.查看全部);

            // The fifth argument of each filter is its default: the first choice-list entry for
            // filter_dtype, and false for filter_attr.
            register.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.选择列表,"filter_dtype","汇总方式","查询条件","按年份汇总" , get_filter_dtype()),
                new DefineReportParam(EnumDefineParam.是否,"filter_attr","显示店铺名称","默认", false)
            });

            // The report host calls this method with the chosen filters, so the string must match
            // the Query method below.
            register.report_query = "Query";

            ce.Data = JsonHelper.ModelToJson(register);

            return ce;
        }

        private CustomReportFieldsArray get_report_fields()
        {
            CustomReportFieldsArray field_arr = new CustomReportFieldsArray();

            // The yes/no filter arrives as text, so only the exact string "True" adds the shop id
            // and shop name columns; any other value, such as "true", leaves them out.
            if (self.Get("filter_attr").Value == "True")
            {
                field_arr.AddRange(new CustomReportFields[] 
                { 
                    new CustomReportFields("depotid", "店铺编号", 80)
                });
                field_arr.AddRange(new CustomReportFields[] 
                { 
                    new CustomReportFields("depotname", "店铺名称", 80)
                });
            }

            // At most one of these branches matches, and each labels the same itemname column with
            // its grouping's name; a filter_dtype value not in get_filter_dtype adds no grouping
            // column.
            if (self.Get("filter_dtype").Value == "按年份汇总")
            {
              
                field_arr.AddRange(new CustomReportFields[] 
                { 
                    new CustomReportFields("itemname", "年份",80)
                });
            }

            if (self.Get("filter_dtype").Value == "按季节汇总")
            {
                field_arr.AddRange(new CustomReportFields[] 
                { 
                    new CustomReportFields("itemname", "季节",80)
                });
            }

            if (self.Get("filter_dtype").Value == "按种类汇总")
            {
                field_arr.AddRange(new CustomReportFields[] 
                { 
                    new CustomReportFields("itemname", "种类",80)
                });
            }

            if (self.Get("filter_dtype").Value == "按大类汇总")
            {
                field_arr.AddRange(new CustomReportFields[] 
                { 
                    new CustomReportFields("itemname", "大类",80)
                });
            }

            if (self.Get("filter_dtype").Value == "按小类汇总")
            {
                field_arr.AddRange(new CustomReportFields[] 
                { 
                    new CustomReportFields("itemname", "小类",80)
                });
            }

            if (self.Get("filter_dtype").Value == "按波段汇总")
            {
                field_arr.AddRange(new CustomReportFields[] 
                { 
                    new CustomReportFields("itemname", "波段",80)
                });
            }

            if (self.Get("filter_dtype").Value == "按品牌汇总")
            {
                field_arr.AddRange(new CustomReportFields[] 
                { 
                    new CustomReportFields("itemname", "品牌",80)
                });
            }

            // The stock quantity column always comes last, whatever filters are set, and uses the
            // EnumFieldSummany.仅小计 summary mode.
            field_arr.AddRange(new CustomReportFields[] 
            { 
                new CustomReportFields("nums", "目前库存",80, EnumFieldSummany.仅小计,"","")

            });

            return field_arr;
        }

        /// <summary>
        /// Entries appear in the drop-down in this order, and the first one is the default that
        /// GetReport sets.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray filter_dtype = new DbArray();

            filter_dtype.Add(new DbObject("value", "按年份汇总"));
            filter_dtype.Add(new DbObject("value", "按季节汇总"));
            filter_dtype.Add(new DbObject("value", "按种类汇总"));
            filter_dtype.Add(new DbObject("value", "按大类汇总"));
            filter_dtype.Add(new DbObject("value", "按小类汇总"));
            filter_dtype.Add(new DbObject("value", "按波段汇总"));
            filter_dtype.Add(new DbObject("value", "按品牌汇总"));

            return filter_dtype;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity ce = new CloudDataEntity();

            using (DbReport db = self.GetDbReport())
            {
                DADepotStockGroup da = new DADepotStockGroup();

                // The column layout goes back in MessageInfo, while Data holds query text rather
                // than rows.
                ce.MessageInfo = JsonHelper.ModelToJson(get_report_fields());

                // Each grouping maps to one column under alias a; for example, 按季节汇总 passes
                // a.st_month. If filter_dtype matches none of these values, Data stays unset.
                if (self.Get("filter_dtype").Value == "按年份汇总")
                {
                    ce.Data = "select * from " + da.GetData1(db, self.Params,"a.st_year");
                }
                if (self.Get("filter_dtype").Value == "按季节汇总")
                {
                    ce.Data = "select * from " + da.GetData1(db, self.Params,"a.st_month");
                }
                if (self.Get("filter_dtype").Value == "按种类汇总")
                {
                    ce.Data = "select * from " + da.GetData1(db, self.Params,"a.st_type");
                }
                if (self.Get("filter_dtype").Value == "按大类汇总")
                {
                    ce.Data = "select * from " + da.GetData1(db, self.Params,"a.st_dl");
                }
                if (self.Get("filter_dtype").Value == "按小类汇总")
                {
                    ce.Data = "select * from " + da.GetData1(db, self.Params,"a.st_xl");
                }
                if (self.Get("filter_dtype").Value == "按波段汇总")
                {
                    ce.Data = "select * from " + da.GetData1(db, self.Params,"a.st_bd");
                }
                if (self.Get("filter_dtype").Value == "按品牌汇总")
                {
                    ce.Data = "select * from " + da.GetData1(db, self.Params,"a.st_brand");
                }

                // This names itemname, the column that every grouping branch in get_report_fields
                // labels.
                ce.Value = "itemname";
            }

            return ce;
        }
    }
}
