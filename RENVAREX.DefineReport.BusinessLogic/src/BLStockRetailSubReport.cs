/*
 * Registers and runs a stock and sales distribution detail report. GetReport returns the
 * registration: permissions, the filters with their defaults, and the name of the query method.
 * Query reads the chosen filters from base.self and takes one of several paths. Each path asks
 * DAStockRetailSubReport for size lists and SQL text, then pairs that SQL with a column layout
 * from one of the private field builders. Every builder reads the same filter values and emits
 * columns in a fixed order, with field names built from prefixes plus size ids. The result carries
 * the layout as JSON in MessageInfo, a wrapping SELECT in Data, and the key column name in Value.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Collections.Generic;

using RENVAREX.DefineReport.DataAccess;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic.report;

namespace RENVAREX.DefineReport.BusinessLogic
{
    // 库存销售分布明细表
    [ApiAttr("库存销售分布明细表")]
    public class BLStockRetailSubReport : BaseBusiness
    {
        /// <summary>
        /// Registration entry point. It builds a descriptor that marks this as a plain report with
        /// query and print rights, lists the filters and their defaults, and names the method that
        /// produces the data. The descriptor is serialised to JSON in Data. Nothing from the
        /// request is read here, so the defaults are the same for every caller apart from the
        /// current time.
        /// </summary>
        [ApiAttr("report.define.stockretailsub.get", "库存销售分布明细表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            // The report type and the two permissions are attached before the filters. Only query
            // and print rights are granted, so no other action on this report is registered.
            register.report_type = Cloud.Public.Entity.EnumDefineReport.Report;
            register.AddPower(EnumDefinePower.Query);
            register.AddPower(EnumDefinePower.Print);
            // The filters are registered in this array's order. The begin date default keeps the
            // current year and month but fixes the day to 01, so the default range runs from the
            // first of this month up to now. Both date defaults are computed when GetReport runs,
            // not when Query runs. The check boxes show style attributes and unsold rows, with
            // rises and in-transit off. The builders compare both combobox values as exact
            // strings, so a default only takes effect while it equals an entry in get_filter_kc or
            // get_filter_dtype.
            register.AddFilter(new DefineReportParam[] 
            { 
                new DefineReportParam(EnumDefineParam.Param,"filter_date","按日期查询","查询条件", null, null,false),
                new DefineReportParam(EnumDefineParam.Param,"filter_begdate","开始日期","查询条件", DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.Param,"filter_enddate","结束日期","查询条件", DateTime.Now),
                new DefineReportParam(EnumDefineParam.Check,"filter_styleattr_visible","显示款式属性","查询条件", true),
                new DefineReportParam(EnumDefineParam.Check,"filter_noretail_visible","显示未销售","查询条件", true),
                new DefineReportParam(EnumDefineParam.Check,"filter_rises_visible","尺码多抬头","查询条件",false),
                new DefineReportParam(EnumDefineParam.Check, "filter_zt_visible", "包含在途", "查询条件",false),
                new DefineReportParam(EnumDefineParam.Combobox, "filter_kc", "库存数量计算方式", "默认", "目前库存",get_filter_kc()),
                new DefineReportParam(EnumDefineParam.Combobox, "filter_dtype", "汇总方式", "默认", "按店铺+款式汇总", get_filter_dtype())
            });
            // This string matches the name of the public Query method below, so renaming that
            // method means changing this value too.
            register.report_query = "Query";

            // The whole registration is returned as JSON in Data. GetReport produces no column
            // layout and no SQL.
            result.Data = JsonHelper.ModelToJson(register);
            return result;
        }

        /// <summary>
        /// Choice list for the aggregation combobox: 13 entries, each stored under the key "value".
        /// Query and the builders test filter_dtype against these exact strings, so an edited label
        /// falls through to the default paths unless every comparison is edited too. Two customised
        /// store+style+colour entries and the sales-cycle entry get their own branches in Query.
        /// The other ten reach get_report_one_fields. In rises mode, the sales-cycle entry joins
        /// the ten and reaches get_report_fields1.
        /// </summary>
        private DbArray get_filter_dtype()
        {
            DbArray arr = new DbArray();
            arr.Add(new DbObject("value", "按结算方汇总"));
            arr.Add(new DbObject("value", "按结算方+款式汇总"));
            arr.Add(new DbObject("value", "按结算方+款式+颜色汇总"));
            arr.Add(new DbObject("value", "按店铺汇总"));
            arr.Add(new DbObject("value", "按店铺+款式汇总"));
            arr.Add(new DbObject("value", "按店铺+款式+颜色汇总"));
            arr.Add(new DbObject("value", "按款式+地区汇总"));
            arr.Add(new DbObject("value", "按款式+颜色+地区汇总"));
            arr.Add(new DbObject("value", "按款式+颜色汇总"));
            arr.Add(new DbObject("value", "按款式+颜色+店铺汇总"));
            arr.Add(new DbObject("value", "按款式+颜色+店铺汇总(红人定制)"));
            arr.Add(new DbObject("value", "按店铺+款式+颜色汇总(销售周期)"));
            arr.Add(new DbObject("value", "按款式+颜色+店铺汇总(纤依定制)"));
            return arr;
        }

        /// <summary>
        /// Choice list for the stock quantity basis: current stock ("目前库存") or allocatable stock
        /// ("可配库存"). Builders name the per-size stock columns k plus the size id for current stock
        /// and p plus the size id for allocatable stock. In rises mode, the helper's stock group
        /// label follows the choice instead.
        /// </summary>
        private DbArray get_filter_kc()
        {
            DbArray arr = new DbArray();
            arr.Add(new DbObject("value", "目前库存"));
            arr.Add(new DbObject("value", "可配库存"));
            return arr;
        }

        /// <summary>
        /// Non-rises layout for the first customised store+style+colour option. Both arrays come
        /// from QueryData_HrSize, mode 0 for arr_retail and mode 1 for arr_stock, and each element
        /// supplies a sizeid. Columns run: the fixed identity and sales-date head, a stock group
        /// with stock_total, a sales group with retail_total, then dates and style classification.
        /// Example with sizes S, M, L and current stock: kS, kM, kL, stock_total, rS, rM, rL,
        /// retail_total.
        /// </summary>
        private CustomReportFieldsArray get_hrreport_fields(DbArray arr_retail, DbArray arr_stock)
        {
            CustomReportFieldsArray result = new CustomReportFieldsArray();
            result.AddRange(new CustomReportFields[]
            {
                new CustomReportFields("xuhao", "序号", 40, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("styleid", "款式编号", 80, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("colorid", "颜色编号", 35, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("style_xprice","款式现价", 35, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("st_selltype", "销售类型", 35, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("depotid", "店铺编号", 80, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("depot_name", "店铺名称", 115, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("maxday", "最后到店日期", 73, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("maxsetday", "最后销售日期", 73, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("ljretail_nums", "累计销售", 30, EnumFieldSummany.Double, "",""),
                new CustomReportFields("ljretail_two_nums", "前15天销售", 35, EnumFieldSummany.Double, "",""),
                new CustomReportFields("ljretail_seven_nums", "前7天销售", 35, EnumFieldSummany.Double, "","")
            });
            // The value is compared as an exact string. Any value other than current stock,
            // including an empty one, takes the allocatable branch below.
            if (base.self.Get("filter_kc").Value == "目前库存")
            {
                // One column per element of arr_stock. The field is "k" plus the size id, and the
                // header pairs the current-stock label with that size id, separated by '|'.
                foreach (DbObject dr in arr_stock)
                {
                    result.AddRange(new CustomReportFields[]
                    { 
                        new CustomReportFields("k" + dr.GetString("sizeid"), "目前库存|" + dr.GetString("sizeid"), 30, EnumFieldSummany.Double,"","")
                    });
                    // The total is appended right after the element found at the last index, so it
                    // follows the final size. If arr_stock is empty the loop body never runs and
                    // no stock_total column is added. IndexOf scans the array on every pass, so
                    // the work grows with the square of the size count.
                    if (arr_stock.IndexOf(dr) == (arr_stock.Count - 1))
                    {
                        result.AddRange(new CustomReportFields[]{
					        new CustomReportFields("stock_total", "目前库存|合计", 40, EnumFieldSummany.Double,"","")
				        });
                    }
                }
            }
            else
            {
                // The allocatable branch iterates arr_retail, not arr_stock. Its p columns
                // therefore follow the same size list as the sales group below.
                foreach (DbObject dr in arr_retail)
                {
                    result.AddRange(new CustomReportFields[] 
                    { 
                        new CustomReportFields("p" + dr.GetString("sizeid"), "可配库存|" + dr.GetString("sizeid"), 30, EnumFieldSummany.Double,"","")
                    });
                    if (arr_retail.IndexOf(dr) == (arr_retail.Count - 1))
                    {
                        result.AddRange(new CustomReportFields[]{
					        new CustomReportFields("stock_total", "可配库存|合计", 40, EnumFieldSummany.Double,"","")
				        });
                    }
                }
            }
            // The sales group is always added after the stock group, whatever filter_kc holds. It
            // uses prefix "r" and the same last-element rule for retail_total. An empty arr_retail
            // adds neither sizes nor total.
            foreach (DbObject dr in arr_retail)
            {
                result.AddRange(new CustomReportFields[] 
                { 
                    new CustomReportFields("r" + dr.GetString("sizeid"), "销售|" + dr.GetString("sizeid"), 30, EnumFieldSummany.Double,"","")
                });
                if (arr_retail.IndexOf(dr) == (arr_retail.Count - 1))
                {
                    result.AddRange(new CustomReportFields[]{
					    new CustomReportFields("retail_total", "销售|合计", 40, EnumFieldSummany.Double,"","")
				    });
                }
            }
            // The trailing descriptive columns use EnumFieldSummany.Nothing, while the quantity
            // columns above use Double. Only the quantity columns are set up for a numeric
            // summary.
            result.AddRange(new CustomReportFields[]{
                new CustomReportFields("minday", "最早到店日期", 73, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("thmaxday", "最后离店日期", 73, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_bd", "波段", 40, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_year", "年份", 40, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_month", "季节", 40, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_dl", "款式大类", 55, EnumFieldSummany.Nothing,"",""),
            });
            return result;
        }

        /// <summary>
        /// Non-rises layout for the second customised store+style+colour option. Compared with
        /// get_hrreport_fields, it adds brand and colour-name columns. It also drives both the
        /// stock and sales groups from the single list arr_size. The outer loop makes two passes
        /// over arr_size, stock first and then sales, so in this layout stock always precedes
        /// sales.
        /// </summary>
        private CustomReportFieldsArray get_qyreport_fields(DbArray arr_size)
        {
            CustomReportFieldsArray result = new CustomReportFieldsArray();
            result.AddRange(new CustomReportFields[]
            {
                new CustomReportFields("xuhao", "序号", 40, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("brand_name", "款式品牌", 80, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("styleid", "款式编号", 80, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("colorid", "颜色编号", 35, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("color_name", "颜色名称", 66, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("style_xprice","款式现价", 35, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("st_selltype", "销售类型", 35, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("depotid", "店铺编号", 80, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("depot_name", "店铺名称", 115, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("maxday", "最后到店日期", 73, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("maxsetday", "最后销售日期", 73, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("ljretail_nums", "累计销售", 30, EnumFieldSummany.Double, "",""),
                new CustomReportFields("ljretail_two_nums", "前15天销售", 35, EnumFieldSummany.Double, "",""),
                new CustomReportFields("ljretail_seven_nums", "前7天销售", 35, EnumFieldSummany.Double, "","")           
            });
            // Pass j = 0 writes the stock group and pass j = 1 writes the sales group. Swapping
            // the pass conditions would swap the order of the two column groups.
            for (int j = 0; j < 2; j++)
            {
                foreach (DbObject d in arr_size)
                {
                    // Sales pass: one column named r plus the size id for each element, and
                    // retail_total after the last one.
                    if (j == 1)
                    {
                        result.AddRange(new CustomReportFields[] 
                        { 
                            new CustomReportFields("r" + d.GetString("sizeid"), "销售|" + d.GetString("sizeid"), 30, EnumFieldSummany.Double,"","")
                        });
                        if (arr_size.IndexOf(d) == (arr_size.Count - 1))
                        {
                            result.AddRange(new CustomReportFields[]{
					            new CustomReportFields("retail_total", "销售|合计", 40, EnumFieldSummany.Double,"","")
				            });
                        }
                    }
                    else if (j == 0)
                    {
                        // The stock pass tests each filter_kc string separately. A value matching
                        // neither adds nothing in this pass, so the layout then has no stock group
                        // and no stock_total.
                        if (base.self.Get("filter_kc").Value == "目前库存")
                        {
                            result.AddRange(new CustomReportFields[] 
                            { 
                                new CustomReportFields("k" + d.GetString("sizeid"), "目前库存|" + d.GetString("sizeid"), 30, EnumFieldSummany.Double,"","")
                            });
                            if (arr_size.IndexOf(d) == (arr_size.Count - 1))
                            {
                                result.AddRange(new CustomReportFields[]{
					                new CustomReportFields("stock_total", "目前库存|合计", 40, EnumFieldSummany.Double,"","")
				                });
                            }
                        }
                        // Allocatable stock: one column named p plus the size id per element,
                        // closed by stock_total with the allocatable header.
                        if (base.self.Get("filter_kc").Value == "可配库存")
                        {
                            result.AddRange(new CustomReportFields[] 
                            { 
                                new CustomReportFields("p" + d.GetString("sizeid"), "可配库存|" + d.GetString("sizeid"), 30, EnumFieldSummany.Double,"","")
                            });
                            if (arr_size.IndexOf(d) == (arr_size.Count - 1))
                            {
                                result.AddRange(new CustomReportFields[]{
					                new CustomReportFields("stock_total", "可配库存|合计", 40, EnumFieldSummany.Double,"","")
				                });
                            }
                        }
                    }
                }
            }

            // The same closing block as get_hrreport_fields: first arrival, last departure, and
            // style band, year, season and category, none of them summed.
            result.AddRange(new CustomReportFields[]{
                new CustomReportFields("minday", "最早到店日期", 73, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("thmaxday", "最后离店日期", 73, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_bd", "波段", 40, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_year", "年份", 40, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_month", "季节", 40, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_dl", "款式大类", 55, EnumFieldSummany.Nothing,"",""),
            });
            return result;
        }

        /// <summary>
        /// Rises-mode layout for the first customised option. The fixed head matches
        /// get_hrreport_fields except for a narrower serial column. The size columns are handed to
        /// BLPublicReportRisesFields together with rises_arr from QuerySizeGroup. The calls run in
        /// this order: a stock group under prefix "stock" when filter_kc is one of the two known
        /// values, then CompleteColumnFields(rises_arr), then a sales group under prefix "retail".
        /// The total field names stock_total and retail_total and the width 40 are passed with the
        /// groups.
        /// </summary>
        private CustomReportFieldsArray get_hrreport_fields1(DbArray rises_arr)
        {
            CustomReportFieldsArray result = new CustomReportFieldsArray();
            result.AddRange(new CustomReportFields[]
            {
                new CustomReportFields("xuhao", "序号", 30, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("styleid", "款式编号", 80, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("colorid", "颜色编号", 35, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("style_xprice","款式现价", 35, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("st_selltype", "销售类型", 35, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("depotid", "店铺编号", 80, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("depot_name", "店铺名称", 115, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("maxday", "最后到店日期", 73, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("maxsetday", "最后销售日期", 73, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("ljretail_nums", "累计销售", 30, EnumFieldSummany.Double, "",""),
                new CustomReportFields("ljretail_two_nums", "前15天销售", 35, EnumFieldSummany.Double, "",""),
                new CustomReportFields("ljretail_seven_nums", "前7天销售", 35, EnumFieldSummany.Double, "",""),
            });
            // A single helper instance serves all the group calls in this method, including
            // CompleteColumnFields between them.
            BLPublicReportRisesFields risefields = new BLPublicReportRisesFields();
            // At most one of these two blocks runs, because they test distinct exact strings. For
            // any other value no stock group is added.
            if (base.self.Get("filter_kc").Value == "目前库存")
            {
                risefields.MuchRisesFields(result, rises_arr, "stock", "目前库存数量", true, "stock_total", 40, EnumFieldSummany.Double, EnumFieldSummany.Double);
            }
            if (base.self.Get("filter_kc").Value == "可配库存")
            {
                risefields.MuchRisesFields(result, rises_arr, "stock", "可配库存数量", true, "stock_total", 40, EnumFieldSummany.Double, EnumFieldSummany.Double);
            }
            // Here CompleteColumnFields runs after the stock group and before the sales group. In
            // get_report_fields1 it runs before both groups.
            risefields.CompleteColumnFields(rises_arr);
            // The sales group always follows the stock group in this layout, with retail_total as
            // its total field.
            risefields.MuchRisesFields(result, rises_arr, "retail", "销售数量", true, "retail_total", 40, EnumFieldSummany.Double, EnumFieldSummany.Double);
            result.AddRange(new CustomReportFields[]{
                new CustomReportFields("minday", "最早到店日期", 73, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("thmaxday", "最后离店日期", 73, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_bd", "波段", 40, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_year", "年份", 40, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_month", "季节", 40, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_dl", "款式大类", 55, EnumFieldSummany.Nothing,"",""),
            });
            return result;
        }

        /// <summary>
        /// Rises-mode layout for the second customised option. It follows the same call sequence as
        /// get_hrreport_fields1 and differs only by the brand and colour-name columns in the head.
        /// The colour-name column is 70 wide here, against 66 in the non-rises version.
        /// </summary>
        private CustomReportFieldsArray get_qyreport_fields1(DbArray rises_arr)
        {
            CustomReportFieldsArray result = new CustomReportFieldsArray();
            result.AddRange(new CustomReportFields[]
            {
                new CustomReportFields("xuhao", "序号", 30, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("brand_name", "款式品牌", 80, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("styleid", "款式编号", 80, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("colorid", "颜色编号", 35, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("color_name", "颜色名称", 70, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("style_xprice","款式现价", 35, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("st_selltype", "销售类型", 35, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("depotid", "店铺编号", 80, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("depot_name", "店铺名称", 115, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("maxday", "最后到店日期", 73, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("maxsetday", "最后销售日期", 73, EnumFieldSummany.Nothing, "",""),
                new CustomReportFields("ljretail_nums", "累计销售", 30, EnumFieldSummany.Double, "",""),
                new CustomReportFields("ljretail_two_nums", "前15天销售", 35, EnumFieldSummany.Double, "",""),
                new CustomReportFields("ljretail_seven_nums", "前7天销售", 35, EnumFieldSummany.Double, "",""),
            });
            BLPublicReportRisesFields risefields = new BLPublicReportRisesFields();
            // As in get_hrreport_fields1, only the exact current or allocatable value adds a stock
            // group. Its header label follows the choice, while the prefix and total field are the
            // same for both.
            if (base.self.Get("filter_kc").Value == "目前库存")
            {
                risefields.MuchRisesFields(result, rises_arr, "stock", "目前库存数量", true, "stock_total", 40, EnumFieldSummany.Double, EnumFieldSummany.Double);
            }
            if (base.self.Get("filter_kc").Value == "可配库存")
            {
                risefields.MuchRisesFields(result, rises_arr, "stock", "可配库存数量", true, "stock_total", 40, EnumFieldSummany.Double, EnumFieldSummany.Double);
            }
            // CompleteColumnFields sits between the stock and sales groups, matching the order in
            // get_hrreport_fields1.
            risefields.CompleteColumnFields(rises_arr);
            risefields.MuchRisesFields(result, rises_arr, "retail", "销售数量", true, "retail_total", 40, EnumFieldSummany.Double, EnumFieldSummany.Double);
            result.AddRange(new CustomReportFields[]{
                new CustomReportFields("minday", "最早到店日期", 73, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("thmaxday", "最后离店日期", 73, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_bd", "波段", 40, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_year", "年份", 40, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_month", "季节", 40, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_dl", "款式大类", 55, EnumFieldSummany.Nothing,"",""),
            });
            return result;
        }

        /// <summary>
        /// Non-rises layout keyed by size group. Sales columns are named retail_ plus each
        /// element's sizegroup, while their headers show its sizeid. One retail_total follows, then
        /// stock columns named stock_ plus sizegroup, then one stock_total. The identity columns
        /// depend on filter_dtype through several overlapping tests rather than one block per
        /// option, so one option can collect columns from more than one test.
        /// </summary>
        private CustomReportFieldsArray get_report_fields(DbArray arr_size)
        {
            CustomReportFieldsArray result = new CustomReportFieldsArray();
            // Three options get only the serial column here. Every other value also gets the
            // first-level settlement party id and name straight after the serial column.
            if (base.self.Get("filter_dtype").Value == "按店铺+款式汇总" || base.self.Get("filter_dtype").Value == "按款式+颜色汇总" || base.self.Get("filter_dtype").Value == "按款式+颜色+店铺汇总")
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("xuhao", "序号", 55, EnumFieldSummany.Nothing, "",""),
                });
            }
            else
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("xuhao", "序号", 55, EnumFieldSummany.Nothing, "",""),
                    new CustomReportFields("merchantid", "一级结算方编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("merchantname", "一级结算方名称", 100, EnumFieldSummany.Nothing,"","")                
                });
            }
            // Store columns come before style only for the two store-first options.
            if ((base.self.Get("filter_dtype").Value == "按店铺+款式汇总" || base.self.Get("filter_dtype").Value == "按店铺+款式+颜色汇总"))
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("depotid", "店铺编号", 90, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("depot_name", "店铺名称", 100, EnumFieldSummany.Nothing,"","")                 
                });
            }
            // The region column sits before the style columns for the two region options.
            if ((base.self.Get("filter_dtype").Value == "按款式+地区汇总" || base.self.Get("filter_dtype").Value == "按款式+颜色+地区汇总"))
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("st_area", "地区", 90, EnumFieldSummany.Nothing,"","")                
                });
            }
            // Style id and name are added for every option, including the settlement-only and
            // store-only ones.
            result.AddRange(new CustomReportFields[]{
                new CustomReportFields("styleid", "款式编号", 100, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("style_name", "款式名称", 120, EnumFieldSummany.Nothing,"","")                
            });
            // Colour columns for the five options whose label includes colour.
            if (base.self.Get("filter_dtype").Value == "按款式+颜色+店铺汇总" || base.self.Get("filter_dtype").Value == "按店铺+款式+颜色汇总" || base.self.Get("filter_dtype").Value == "按款式+颜色+地区汇总" || base.self.Get("filter_dtype").Value == "按款式+颜色汇总" || base.self.Get("filter_dtype").Value == "按结算方+款式+颜色汇总")
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("colorid", "颜色编号", 66, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("color_name", "颜色名称", 66, EnumFieldSummany.Nothing,"","")                
                });
            }
            // Only the style+colour+store option gets settlement party and store here, after
            // colour. Its layout is serial, style, colour, settlement party, store, whereas the
            // store-first options put the store before the style.
            if (base.self.Get("filter_dtype").Value == "按款式+颜色+店铺汇总")
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("merchantid", "一级结算方编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("merchantname", "一级结算方名称", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("depotid", "店铺编号", 90, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("depot_name", "店铺名称", 100, EnumFieldSummany.Nothing,"","")                
                });
            }
            // Fixed date and sales-period columns. This path also includes this week's sales
            // (ljretail_week_nums), which the customised layouts lack.
            result.AddRange(new CustomReportFields[]{
                new CustomReportFields("minday", "最早到店日期", 100, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("maxday", "最后到店日期", 100, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("thmaxday", "最后离店日期", 100, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("maxsetday", "最后销售日期", 100, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("ljretail_nums", "累计销售", 80, EnumFieldSummany.Double,"",""),
                new CustomReportFields("ljretail_two_nums", "前15天销售", 80, EnumFieldSummany.Double,"",""),
                new CustomReportFields("ljretail_seven_nums", "前7天销售", 80, EnumFieldSummany.Double,"",""),
                new CustomReportFields("ljretail_week_nums", "本周销售", 80, EnumFieldSummany.Double,"","")
            });
            // Example: an element with sizegroup 3 and sizeid "M" yields field retail_3 with the
            // header pairing the sales label with M. The field and the header therefore come from
            // different element keys.
            foreach (DbObject d in arr_size)
            {
                result.AddRange(new CustomReportFields[] 
                { 
                    new CustomReportFields("retail_" + d.GetString("sizegroup"), "销售数量|" + d.GetString("sizeid"), 55, EnumFieldSummany.Double,"","")
                });
            }
            // retail_total is added unconditionally, even when arr_size is empty. The builders
            // that attach the total to the last element behave differently on empty input.
            result.AddRange(new CustomReportFields[]{
					new CustomReportFields("retail_total", "合计", 55, EnumFieldSummany.Double,"","")
				});
            // Stock columns reuse the stock_ prefix for both bases. Only the header text tells
            // current stock from allocatable stock.
            if (base.self.Get("filter_kc").Value == "目前库存")
            {
                foreach (DbObject d in arr_size)
                {
                    result.AddRange(new CustomReportFields[] 
                    { 
                        new CustomReportFields("stock_" + d.GetString("sizegroup"), "目前库存数量|" + d.GetString("sizeid"), 55, EnumFieldSummany.Double,"","")
                    });
                }
            }
            if (base.self.Get("filter_kc").Value == "可配库存")
            {
                foreach (DbObject d in arr_size)
                {
                    result.AddRange(new CustomReportFields[] 
                    { 
                        new CustomReportFields("stock_" + d.GetString("sizegroup"), "可配库存数量|" + d.GetString("sizeid"), 55, EnumFieldSummany.Double,"","")
                    });
                }
            }
            // stock_total is added even when filter_kc matches neither string and no per-size
            // stock columns were written.
            result.AddRange(new CustomReportFields[]{
				new CustomReportFields("stock_total", "合计", 55, EnumFieldSummany.Double,"","")
			});
            // The check box is read through self.Params and must equal the text "True" exactly.
            // Any other text leaves the style attribute columns out.
            if (base.self.Params.Get("filter_styleattr_visible").Value == "True")
            {
                // The style attribute columns come from BLReportBaseFieldsAttr and are always
                // appended as the last columns of the layout.
                BLReportBaseFieldsAttr blattr = new BLReportBaseFieldsAttr();
                result.AddRange(blattr.GetStyleRisesFields());
            }
            return result;
        }

        /// <summary>
        /// Rises-mode layout used by Query for every option except the two customised ones. The
        /// head is built by the same overlapping filter_dtype tests as get_report_fields. The size
        /// section is then delegated to BLPublicReportRisesFields with width 75: sales first, then
        /// stock. Style attributes follow when the check box is "True".
        /// </summary>
        private CustomReportFieldsArray get_report_fields1(DbArray rises_arr)
        {
            CustomReportFieldsArray result = new CustomReportFieldsArray();
            // Same rule as in get_report_fields: three options get the serial column alone, and
            // all others get the settlement party id and name right after it.
            if (base.self.Get("filter_dtype").Value == "按店铺+款式汇总" || base.self.Get("filter_dtype").Value == "按款式+颜色汇总" || base.self.Get("filter_dtype").Value == "按款式+颜色+店铺汇总")
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("xuhao", "序号", 55, EnumFieldSummany.Nothing, "",""),
                });
            }
            else
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("xuhao", "序号", 55, EnumFieldSummany.Nothing, "",""),
                    new CustomReportFields("merchantid", "一级结算方编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("merchantname", "一级结算方名称", 100, EnumFieldSummany.Nothing,"","")                
                });
            }
            if ((base.self.Get("filter_dtype").Value == "按店铺+款式汇总" || base.self.Get("filter_dtype").Value == "按店铺+款式+颜色汇总"))
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("depotid", "店铺编号", 90, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("depot_name", "店铺名称", 100, EnumFieldSummany.Nothing,"","")                
                });
            }
            if ((base.self.Get("filter_dtype").Value == "按款式+地区汇总" || base.self.Get("filter_dtype").Value == "按款式+颜色+地区汇总"))
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("st_area", "地区", 90, EnumFieldSummany.Nothing,"","")                
                });
            }
            result.AddRange(new CustomReportFields[]{
                new CustomReportFields("styleid", "款式编号", 100, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("style_name", "款式名称", 120, EnumFieldSummany.Nothing,"","")                
            });
            if (base.self.Get("filter_dtype").Value == "按款式+颜色+店铺汇总" || base.self.Get("filter_dtype").Value == "按店铺+款式+颜色汇总" || base.self.Get("filter_dtype").Value == "按款式+颜色+地区汇总" || base.self.Get("filter_dtype").Value == "按款式+颜色汇总" || base.self.Get("filter_dtype").Value == "按结算方+款式+颜色汇总")
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("colorid", "颜色编号", 66, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("color_name", "颜色名称", 66, EnumFieldSummany.Nothing,"","")                
                });
            }
            // As in get_report_fields, the style+colour+store option puts the settlement party and
            // store after colour.
            if (base.self.Get("filter_dtype").Value == "按款式+颜色+店铺汇总")
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("merchantid", "一级结算方编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("merchantname", "一级结算方名称", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("depotid", "店铺编号", 90, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("depot_name", "店铺名称", 100, EnumFieldSummany.Nothing,"","")                
                });
            }
            result.AddRange(new CustomReportFields[]{
                new CustomReportFields("minday", "最早到店日期", 100, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("maxday", "最后到店日期", 100, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("thmaxday", "最后离店日期", 100, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("maxsetday", "最后销售日期", 100, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("ljretail_nums", "累计销售", 80, EnumFieldSummany.Double,"",""),
                new CustomReportFields("ljretail_two_nums", "前15天销售", 80, EnumFieldSummany.Double,"",""),
                new CustomReportFields("ljretail_seven_nums", "前7天销售", 80, EnumFieldSummany.Double,"",""),
                new CustomReportFields("ljretail_week_nums", "本周销售", 80, EnumFieldSummany.Double,"","")
            });
            BLPublicReportRisesFields risefields = new BLPublicReportRisesFields();
            // In this layout CompleteColumnFields runs before either group. The sales group is
            // added before the stock group, the reverse of the two customised rises layouts.
            risefields.CompleteColumnFields(rises_arr);
            risefields.MuchRisesFields(result, rises_arr, "retail", "销售数量", true, "retail_total", 75, EnumFieldSummany.Double, EnumFieldSummany.Double);
            // A filter_kc value matching neither string leaves the layout with sales columns only.
            if (base.self.Get("filter_kc").Value == "目前库存")
            {
                risefields.MuchRisesFields(result, rises_arr, "stock", "目前库存数量", true, "stock_total", 75, EnumFieldSummany.Double, EnumFieldSummany.Double);
            }
            if (base.self.Get("filter_kc").Value == "可配库存")
            {
                risefields.MuchRisesFields(result, rises_arr, "stock", "可配库存数量", true, "stock_total", 75, EnumFieldSummany.Double, EnumFieldSummany.Double);
            }
            // The style attribute columns are appended for every option here, including the
            // settlement-only and store-only ones. get_report_one_fields excludes those two.
            if (base.self.Params.Get("filter_styleattr_visible").Value == "True")
            {
                BLReportBaseFieldsAttr blattr = new BLReportBaseFieldsAttr();
                result.AddRange(blattr.GetStyleRisesFields());
            }
            return result;
        }

        /// <summary>
        /// Default non-rises layout for the ten standard aggregation options. Each option has its
        /// own block of identity columns after the serial column. The tests use distinct strings,
        /// so at most one block runs. The size section makes two passes over arr_size: sales first,
        /// then stock. Style attribute columns come last, except for the store-only and
        /// settlement-only options.
        /// </summary>
        private CustomReportFieldsArray get_report_one_fields(DbArray arr_size)
        {
            CustomReportFieldsArray result = new CustomReportFieldsArray();
            // The serial column is always first. Any filter_dtype value without a block below gets
            // the serial column followed directly by the date columns.
            result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("xuhao", "序号", 55, EnumFieldSummany.Nothing, "","")
                });         
            if (base.self.Get("filter_dtype").Value == "按结算方汇总")
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("merchantid", "一级结算方编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("merchantname", "一级结算方名称", 100, EnumFieldSummany.Nothing,"","")                
                });
            }
            if (base.self.Get("filter_dtype").Value == "按结算方+款式汇总")
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("merchantid", "一级结算方编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("merchantname", "一级结算方名称", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("styleid", "款式编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("style_name", "款式名称", 120, EnumFieldSummany.Nothing,"","")
                });
            }
            if (base.self.Get("filter_dtype").Value == "按结算方+款式+颜色汇总")
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("merchantid", "一级结算方编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("merchantname", "一级结算方名称", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("styleid", "款式编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("style_name", "款式名称", 120, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("colorid", "颜色编号", 66, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("color_name", "颜色名称", 66, EnumFieldSummany.Nothing,"","")
                });
            }
            // The store-only option also carries style id and name, the same identity columns as
            // the store+style option below.
            if (base.self.Get("filter_dtype").Value == "按店铺汇总")
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("merchantid", "一级结算方编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("merchantname", "一级结算方名称", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("depotid", "店铺编号", 90, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("depot_name", "店铺名称", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("styleid", "款式编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("style_name", "款式名称", 120, EnumFieldSummany.Nothing,"","")
                });
            }
            if (base.self.Get("filter_dtype").Value == "按店铺+款式汇总")
            {
                  result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("merchantid", "一级结算方编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("merchantname", "一级结算方名称", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("depotid", "店铺编号", 90, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("depot_name", "店铺名称", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("styleid", "款式编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("style_name", "款式名称", 120, EnumFieldSummany.Nothing,"","")
                });
            }
            if (base.self.Get("filter_dtype").Value == "按店铺+款式+颜色汇总")
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("merchantid", "一级结算方编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("merchantname", "一级结算方名称", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("depotid", "店铺编号", 90, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("depot_name", "店铺名称", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("styleid", "款式编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("style_name", "款式名称", 120, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("colorid", "颜色编号", 66, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("color_name", "颜色名称", 66, EnumFieldSummany.Nothing,"","")
                });
            }

            // In the region options the region column leads the identity columns, ahead of style.
            if (base.self.Get("filter_dtype").Value == "按款式+地区汇总")
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("st_area", "地区", 90, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("styleid", "款式编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("style_name", "款式名称", 120, EnumFieldSummany.Nothing,"","")
                });
            }
            if (base.self.Get("filter_dtype").Value == "按款式+颜色+地区汇总")
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("st_area", "地区", 90, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("styleid", "款式编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("style_name", "款式名称", 120, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("colorid", "颜色编号", 66, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("color_name", "颜色名称", 66, EnumFieldSummany.Nothing,"","")
                });
            }

            if (base.self.Get("filter_dtype").Value == "按款式+颜色汇总")
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("styleid", "款式编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("style_name", "款式名称", 120, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("colorid", "颜色编号", 66, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("color_name", "颜色名称", 66, EnumFieldSummany.Nothing,"","")
                });
            }
            // Here style and colour lead and the settlement party and store follow, the reverse of
            // the store-first options above.
            if (base.self.Get("filter_dtype").Value == "按款式+颜色+店铺汇总")
            {
                result.AddRange(new CustomReportFields[]{
                    new CustomReportFields("styleid", "款式编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("style_name", "款式名称", 120, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("colorid", "颜色编号", 66, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("color_name", "颜色名称", 66, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("merchantid", "一级结算方编号", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("merchantname", "一级结算方名称", 100, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("depotid", "店铺编号", 90, EnumFieldSummany.Nothing,"",""),
                    new CustomReportFields("depot_name", "店铺名称", 100, EnumFieldSummany.Nothing,"",""),
                });
            }
            // Fixed date and sales-period columns. maxsetday is 130 wide on this path versus 100
            // in get_report_fields.
            result.AddRange(new CustomReportFields[]{
					new CustomReportFields("minday", "最早到店日期", 100, EnumFieldSummany.Nothing,"",""),
					new CustomReportFields("maxday", "最后到店日期", 100, EnumFieldSummany.Nothing,"",""),
					new CustomReportFields("thmaxday", "最后离店日期", 100, EnumFieldSummany.Nothing,"",""),
					new CustomReportFields("maxsetday", "最后销售日期", 130, EnumFieldSummany.Nothing,"",""),
					new CustomReportFields("ljretail_nums", "累计销售", 80, EnumFieldSummany.Double,"",""),
					new CustomReportFields("ljretail_two_nums", "前15天销售", 80, EnumFieldSummany.Double,"",""),
					new CustomReportFields("ljretail_seven_nums", "前7天销售", 80, EnumFieldSummany.Double,"",""),
					new CustomReportFields("ljretail_week_nums", "本周销售", 80, EnumFieldSummany.Double,"","")
				});
            // Pass 0 writes sales and pass 1 writes stock, the reverse of get_qyreport_fields.
            // Example with sizes S and M and allocatable stock: rS, rM, retail_total, pS, pM,
            // stock_total.
            for (int j = 0; j < 2; j++)
            {
                foreach (DbObject d in arr_size)
                {
                    if (j == 0)
                    {
                        result.AddRange(new CustomReportFields[] 
                        { 
                            new CustomReportFields("r" + d.GetString("sizeid"), "销售|" + d.GetString("sizeid"), 66, EnumFieldSummany.Double,"","")
                        });
                        // retail_total follows the element at the last index. An empty arr_size
                        // gives neither sales nor stock columns, nor their totals.
                        if (arr_size.IndexOf(d) == (arr_size.Count - 1))
                        {
                            result.AddRange(new CustomReportFields[]{
					            new CustomReportFields("retail_total", "销售|合计", 66, EnumFieldSummany.Double,"","")
				            });
                        }
                    }
                    else if (j == 1)
                    {
                        // Both stock bases are tested separately inside the stock pass. A value
                        // matching neither leaves only the sales group.
                        if (base.self.Get("filter_kc").Value == "目前库存")
                        {
                            result.AddRange(new CustomReportFields[] 
                            { 
                                new CustomReportFields("k" + d.GetString("sizeid"), "目前库存|" + d.GetString("sizeid"), 66, EnumFieldSummany.Double,"","")
                            });
                            if (arr_size.IndexOf(d) == (arr_size.Count - 1))
                            {
                                result.AddRange(new CustomReportFields[]{
					                new CustomReportFields("stock_total", "目前库存|合计", 66, EnumFieldSummany.Double,"","")
				                });
                            }
                        }
                        if (base.self.Get("filter_kc").Value == "可配库存")
                        {
                            result.AddRange(new CustomReportFields[] 
                            { 
                                new CustomReportFields("p" + d.GetString("sizeid"), "可配库存|" + d.GetString("sizeid"), 66, EnumFieldSummany.Double,"","")
                            });
                            if (arr_size.IndexOf(d) == (arr_size.Count - 1))
                            {
                                result.AddRange(new CustomReportFields[]{
					                new CustomReportFields("stock_total", "可配库存|合计", 66, EnumFieldSummany.Double,"","")
				                });
                            }
                        }
                    }
                }
            }
            // The store-only and settlement-only options never get style attribute columns, even
            // when the check box is on.
            if (base.self.Get("filter_dtype").Value != "按店铺汇总" && base.self.Get("filter_dtype").Value != "按结算方汇总")
            {
                if (base.self.Params.Get("filter_styleattr_visible").Value == "True")
                {
                    BLReportBaseFieldsAttr blattr = new BLReportBaseFieldsAttr();
                    result.AddRange(blattr.GetStyleRisesFields());
                }
            }
            return result;
        }

        /// <summary>
        /// Layout for the sales-cycle option. sale_week supplies the week labels, so its first row
        /// must hold four_week, three_week, two_week and one_week; an empty table makes Rows[0]
        /// throw. Each week block has its own size list and its own total (four_number down to
        /// one_number), added even when that list is empty. Example: four_week holding 12 with
        /// sizes S and M gives fields fourS, fourM and four_number, headed week 12 S, M and total.
        /// </summary>
        private CustomReportFieldsArray get_report_saleWeek_fields(DataTable sale_week, DbArray arr_size, DbArray four, DbArray three, DbArray two, DbArray one)
        {
            CustomReportFieldsArray result = new CustomReportFieldsArray();
            result.AddRange(new CustomReportFields[]{
                new CustomReportFields("xuhao", "序号", 55, EnumFieldSummany.Nothing, "","")
            });
            // The fixed head covers settlement party, store with its area, style and colour
            // together, because this option always aggregates by store, style and colour.
            result.AddRange(new CustomReportFields[]{
                new CustomReportFields("merchantid", "一级结算方编号", 100, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("merchantname", "一级结算方名称", 100, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("depotid", "店铺编号", 90, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("st_area", "店铺地区", 90, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("depot_name", "店铺名称", 100, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("styleid", "款式编号", 100, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("style_name", "款式名称", 120, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("colorid", "颜色编号", 66, EnumFieldSummany.Nothing,"",""),
                new CustomReportFields("color_name", "颜色名称", 66, EnumFieldSummany.Nothing,"",""),
            });
            result.AddRange(new CustomReportFields[]{
				new CustomReportFields("minday", "最早到店日期", 100, EnumFieldSummany.Nothing,"",""),
				new CustomReportFields("maxday", "最后到店日期", 100, EnumFieldSummany.Nothing,"",""),
				new CustomReportFields("thmaxday", "最后离店日期", 100, EnumFieldSummany.Nothing,"",""),
				new CustomReportFields("maxsetday", "最后销售日期", 130, EnumFieldSummany.Nothing,"",""),
				});
            // 按周
            foreach (DbObject d in four)
            {
                // The week number is joined into the header by string concatenation. A DBNull cell
                // becomes an empty string, so the header then shows no week number.
                result.AddRange(new CustomReportFields[]{
					new CustomReportFields("four" + d.GetString("sizeid"), "第" + sale_week.Rows[0]["four_week"] + "周销售|" + d.GetString("sizeid"), 66, EnumFieldSummany.Double,"","")				
                });
            }
            // Each week block's total is added after its loop, not tied to the last element, so it
            // exists even for a week with no sizes.
            result.AddRange(new CustomReportFields[]{
					new CustomReportFields("four_number", "第" + sale_week.Rows[0]["four_week"] + "周销售|合计", 66, EnumFieldSummany.Double,"","")				
                });
            // The blocks run from four down to one, in the order of the four lists Query passes
            // in.
            foreach (DbObject d in three)
            {
                result.AddRange(new CustomReportFields[]{
				        new CustomReportFields("three" + d.GetString("sizeid"), "第" + sale_week.Rows[0]["three_week"] + "周销售|" + d.GetString("sizeid"), 66, EnumFieldSummany.Double,"","")
                });
            }
            result.AddRange(new CustomReportFields[]{
					new CustomReportFields("three_number", "第" + sale_week.Rows[0]["three_week"] + "周销售|合计", 66, EnumFieldSummany.Double,"","")				
                });
            foreach (DbObject d in two)
            {
                result.AddRange(new CustomReportFields[]{
				        new CustomReportFields("two" + d.GetString("sizeid"), "第" + sale_week.Rows[0]["two_week"] + "周销售|" + d.GetString("sizeid"), 66, EnumFieldSummany.Double,"","")
                });
            }
            result.AddRange(new CustomReportFields[]{
					new CustomReportFields("two_number", "第" + sale_week.Rows[0]["two_week"] + "周销售|合计", 66, EnumFieldSummany.Double,"","")				
                });
            foreach (DbObject d in one)
            {
                result.AddRange(new CustomReportFields[]{
				        new CustomReportFields("one" + d.GetString("sizeid"), "第" + sale_week.Rows[0]["one_week"] + "周销售|" + d.GetString("sizeid"), 66, EnumFieldSummany.Double,"","")
                });
            }
            result.AddRange(new CustomReportFields[]{
					new CustomReportFields("one_number", "第" + sale_week.Rows[0]["one_week"] + "周销售|合计", 66, EnumFieldSummany.Double,"","")				
                });
            // The month total and cumulative sales sit between the week blocks and the stock
            // group.
            result.AddRange(new CustomReportFields[]{
					new CustomReportFields("month_number", "月销数量汇总", 80, EnumFieldSummany.Double,"","")				
                });
            result.AddRange(new CustomReportFields[]{
				new CustomReportFields("ljretail_nums", "累计销售", 80, EnumFieldSummany.Double,"","")
			});

            // 增加库存
            foreach (DbObject d in arr_size)
            {
                // filter_kc is tested for every size inside the loop. Stock columns and
                // stock_total appear only when the value matches one of the two strings, and the
                // total follows the last size of arr_size.
                if (base.self.Get("filter_kc").Value == "目前库存")
                {
                    result.AddRange(new CustomReportFields[] 
                    { 
                        new CustomReportFields("k" + d.GetString("sizeid"), "目前库存|" + d.GetString("sizeid"), 66, EnumFieldSummany.Double,"","")
                    });
                    if (arr_size.IndexOf(d) == (arr_size.Count - 1))
                    {
                        result.AddRange(new CustomReportFields[]{
					        new CustomReportFields("stock_total", "目前库存|合计", 66, EnumFieldSummany.Double,"","")
				        });
                    }
                }
                if (base.self.Get("filter_kc").Value == "可配库存")
                {
                    result.AddRange(new CustomReportFields[] 
                    { 
                        new CustomReportFields("p" + d.GetString("sizeid"), "可配库存|" + d.GetString("sizeid"), 66, EnumFieldSummany.Double,"","")
                    });
                    if (arr_size.IndexOf(d) == (arr_size.Count - 1))
                    {
                        result.AddRange(new CustomReportFields[]{
					        new CustomReportFields("stock_total", "可配库存|合计", 66, EnumFieldSummany.Double,"","")
				        });
                    }
                }
            }
            // Query calls this builder only for the sales-cycle option, so on that path this
            // exclusion always passes and only the style-attribute check box decides.
            if (base.self.Get("filter_dtype").Value != "按店铺汇总" && base.self.Get("filter_dtype").Value != "按结算方汇总")
            {
                if (base.self.Params.Get("filter_styleattr_visible").Value == "True")
                {
                    BLReportBaseFieldsAttr blattr = new BLReportBaseFieldsAttr();
                    result.AddRange(blattr.GetStyleRisesFields());
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the report for the current filters and returns a description rather than rows.
        /// MessageInfo holds the column layout JSON, Data holds SQL text that wraps the data-access
        /// query as a derived table named tb, and Value names xuhao as the key column. The DbReport
        /// from base.self lives in a using block, so it is disposed once the SQL text has been
        /// built.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbReport report = base.self.GetDbReport())
            {
                // 数据中心中的报表所需要的自定义报表数据访问层
                DAStockRetailSubReport da = new DAStockRetailSubReport();
                // Rises mode is tested before filter_dtype. In this mode only the two customised
                // options are special, and the sales-cycle option falls to get_report_fields1.
                if (base.self.Params.Get("filter_rises_visible").Value == "True")
                {
                    // sql_main is SQL text, not a result. It is passed to the size-group query,
                    // the size list and the pivot builder, so it must be built first.
                    string sql_main = da.QueryData_Rises_Main(report, base.self.Params);
                    string sql_sizegroup = da.QueryData_Rises_SizeGroup(report, sql_main, base.self.Params);
                    // The count returned for the size-group SQL decides whether any columns can be
                    // built. It is also passed to the pivot builder.
                    int i = da.QueryData_SizeNumber(report, sql_sizegroup);
                    // A count of zero or below skips every layout and stops the request with the
                    // message that there is no sales or no stock data.
                    if (i > 0)
                    {
                        DbArray rises_arr = da.QuerySizeGroup(report, sql_main, base.self.Params);
                        // This dispatch reads filter_dtype through self.Params, while the builders
                        // read it through self.Get. Both compare against the same exact strings.
                        if (base.self.Params.Get("filter_dtype").Value == "按款式+颜色+店铺汇总(红人定制)")
                        {
                            result.MessageInfo = JsonHelper.ModelToJson(get_hrreport_fields1(rises_arr));
                        }
                        else if (base.self.Params.Get("filter_dtype").Value == "按款式+颜色+店铺汇总(纤依定制)")
                        {
                            result.MessageInfo = JsonHelper.ModelToJson(get_qyreport_fields1(rises_arr));
                        }
                        else
                        {
                            result.MessageInfo = JsonHelper.ModelToJson(get_report_fields1(rises_arr));
                        }
                        // The pivot SQL is placed in FROM position with alias tb. This query and
                        // the layout both depend on the sql_main and sql_sizegroup computed above.
                        result.Data = "select * from " + da.QueryData_Rises_Pivot1(report, sql_main, sql_sizegroup, i, base.self.Params) + " as tb";
                        result.Value = "xuhao";
                    }
                    else
                    {
                        throw new ResultException("没有销售数据或没有库存数据！");
                    }
                }
                else
                {
                    // arr is assigned in every branch below before it is used.
                    DbArray arr = null;
                    if (base.self.Params.Get("filter_dtype").Value == "按店铺+款式+颜色汇总(销售周期)")
                    {
                        //查询周数据
                        DataTable sale_week = da.QuerySale_Week(report, base.self.Params);
                        // arr here is the stock size list used for the stock group. The four week
                        // size lists are queried separately and passed both to the layout and to
                        // Query_WeekData1, so the layout and the SQL come from the same lists.
                        arr = da.QueryStock_Size(report, base.self.Params);
                        DbArray four = da.Query_FourWeekSize(report, base.self.Params);
                        DbArray three = da.Query_ThreeWeekSize(report, base.self.Params);
                        DbArray two = da.Query_TwoWeekSize(report, base.self.Params);
                        DbArray one = da.Query_OneWeekSize(report, base.self.Params);
                        // sale_week is used only for the week labels in the layout; it is not
                        // passed to Query_WeekData1.
                        result.MessageInfo = JsonHelper.ModelToJson(get_report_saleWeek_fields(sale_week, arr, four, three, two, one));
                        result.Data = "SELECT * FROM " + da.Query_WeekData1(report, arr, four, three, two, one, base.self.Params) + " AS tb";
                    }
                    else if (base.self.Params.Get("filter_dtype").Value == "按款式+颜色+店铺汇总(红人定制)")
                    {
                        DbArray arr_retail = null;
                        DbArray arr_stock = null;
                        // The third argument picks the size list. In get_hrreport_fields, mode 0
                        // feeds the sales and allocatable groups and mode 1 feeds the
                        // current-stock group.
                        arr_retail = da.QueryData_HrSize(report, base.self.Params, 0);
                        arr_stock = da.QueryData_HrSize(report, base.self.Params, 1);
                        // The SQL is built from the general size list arr, not from arr_retail or
                        // arr_stock.
                        arr = da.QueryData_Size(report, base.self.Params);
                        result.MessageInfo = JsonHelper.ModelToJson(get_hrreport_fields(arr_retail, arr_stock));
                        result.Data = "SELECT * FROM " + da.QueryData1(report, arr, base.self.Params) + " AS tb";
                    }
                    else if (base.self.Params.Get("filter_dtype").Value == "按款式+颜色+店铺汇总(纤依定制)")
                    {
                        // One size list feeds both the layout and QueryData1, so their size
                        // columns come from the same elements.
                        arr = da.QueryData_Size(report, base.self.Params);
                        result.MessageInfo = JsonHelper.ModelToJson(get_qyreport_fields(arr));
                        result.Data = "SELECT * FROM " + da.QueryData1(report, arr, base.self.Params) + " AS tb";
                    }
                    else
                    {
                        // The default path for the ten standard options. The layout and QueryData1
                        // share the size list from QueryData_Size.
                        arr = da.QueryData_Size(report, base.self.Params);
                        result.MessageInfo = JsonHelper.ModelToJson(get_report_one_fields(arr));
                        result.Data = "SELECT * FROM " + da.QueryData1(report, arr, base.self.Params) + " AS tb";
                    }
                    // Set once for every non-rises branch. The rises branch sets the same key
                    // column itself.
                    result.Value = "xuhao";
                }
            }
            // When Query throws, no result is returned and the DbReport is still disposed by the
            // using block.
            return result;
        }
    }
}
