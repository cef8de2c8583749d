/*
 * Serves the current-stock report through two steps: GetReportParams returns the report
 * definition, and Query builds the response for the grouping the user chose. The definition is an
 * Sql-type register with print and export rights, three filters and the name of the query method.
 * Query reads the store's sizes and asks DACurrentlyStockReport for a table source. It prefixes
 * that source with "select * from" and attaches a serialized column layout picked by comparing the
 * filter_dtype text. The four style-based layouts read the sizes again through GetSizeFields,
 * expand one or two columns per size, and add cost columns only when the menu power allows viewing
 * cost. The option texts in get_filter_dtype and the string comparisons in Query must stay in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
using System.Data;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// The class-level ApiAttr carries only a description; of the two public methods, only
    /// GetReportParams has an ApiAttr route of its own.
    /// </summary>
    [Cloud.Public.ApiAttr("目前库存报表查询")]
    public class BLCurrentlyStockReport : BaseBusiness
    {
        /// <summary>
        /// 获取预定义报表参数
        /// </summary>
        /// <returns>Data=DefineReportRegister</returns>
        [ApiAttr("report.define.stock.currently.get", "获取目前库存查询条件")]
        public CloudDataEntity GetReportParams()
        {
            // Returns only the parameter definition. The report data itself comes from Query,
            // which is named in report_query below.
            CloudDataEntity rt = new CloudDataEntity();

            // The register is filled step by step and serialized once at the end. Every type,
            // power, filter and query setting must be applied before ModelToJson runs, or it will
            // be missing from the JSON sent back.
            DefineReportRegister rs = new DefineReportRegister();

            // Registered as the Sql type, which fits Query returning the text of a select
            // statement in Data rather than rows.
            rs.report_type = EnumDefineReport.Sql;
            // Only print and export rights are added here; the stocktake report adds a
            // depot-management right instead of print.
            rs.AddPower(EnumDefinePower.Print);
            rs.AddPower(EnumDefinePower.Export);

            // Each filter's default must be a valid value for that filter. "按店铺+款式汇总" must appear
            // in get_filter_dtype, and both Boolean filters default to true, which hides zero
            // quantities and allocatable stock.
            rs.AddFilter(new DefineReportParam[] 
            {
                new DefineReportParam(EnumDefineParam.ArrChk, "filter_dtype", "汇总方式", "默认", "按店铺+款式汇总", this.get_filter_dtype(), true),
                new DefineReportParam(EnumDefineParam.Boolean, "filter_zero_nums", "数量为0不显示", "默认", true, null, true),
                new DefineReportParam(EnumDefineParam.Boolean, "filter_kp_nums", "可配库存不显示", "默认", true, null, true),
            });
           

            //根据需要调整查询语句
            rs.report_query = "Query";
            // The framework resolves report_query by name, so renaming Query requires updating the
            // string "Query" as well.
            rt.Data = JsonHelper.ModelToJson(rs);
            // Data carries the serialized register; this call sets neither MessageInfo nor Value.
            return rt;
        }

        /// <summary>
        /// Produces three pieces for the chosen grouping: Data holds a select statement over the
        /// table source from the data-access layer, MessageInfo holds the JSON column layout, and
        /// Value holds the key column name. The six checks are separate if statements that each
        /// read filter_dtype again, so they rely on distinct option texts to run at most one
        /// branch.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity en = new CloudDataEntity();

            // The connection stays open for the size read and for whichever data-access call the
            // matching branch makes. It is disposed only after the SQL text has been built.
            using (DbReport r = self.GetDbReport())
            {
                
                // One data-access instance serves every branch. Each call receives the open
                // connection and the full parameter set, including filter_dtype and both Boolean
                // filters.
                DACurrentlyStockReport crdt = new DACurrentlyStockReport();

                // Sizes are read once here to shape the query. The field builders read them again
                // through GetSizeFields, so both reads must yield the same sizes in the same
                // order, or the size columns will not line up with the query's columns.
                DbArray sizes_Array = crdt.GetSize(r, self.Params);

                // Each branch compares against the exact option text from get_filter_dtype, so an
                // option edited in only one place silently matches no branch. If no branch
                // matches, the returned entity carries no Data and no MessageInfo.
                if (self.Get("filter_dtype").Value == "按店铺+款式汇总")
                {
                    // The data-access call returns a table source (a table name or subquery), and
                    // the framework selects every column from it. Column names in that result must
                    // match the field names built by get_report_fields, such as "k" + sizeid and
                    // "p" + sizeid.
                    en.Data = "select * from " + crdt.QueryReport(r, sizes_Array, self.Params);
                    List<CloudFieldEntity> reports_Fields = get_report_fields();
                    // The layout is serialized to JSON, so MessageInfo travels as text alongside
                    // the SQL text in Data.
                    en.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                    // "xuhao" is the sequence-number column that every layout in this class
                    // defines first. All six branches set it.
                    en.Value = "xuhao";
                }

                // Store + style-color grouping makes the same QueryReport call with the same
                // arguments as the store + style branch. Only the attached layout differs, adding
                // the color id and name columns.
                if (self.Get("filter_dtype").Value == "按店铺+款色汇总")
                {
                    en.Data = "select * from " + crdt.QueryReport(r, sizes_Array, self.Params);
                    en.MessageInfo = JsonHelper.ModelToJson(get_report_fields2());
                    en.Value = "xuhao";
                }

                // Style-only grouping still calls QueryReport with the same arguments. Its layout
                // drops every store column and puts COUNT on styleid.
                if (self.Get("filter_dtype").Value == "按款式汇总")
                {
                    en.Data = "select * from " + crdt.QueryReport(r, sizes_Array, self.Params);

                    en.Value = "xuhao";
                    en.MessageInfo = JsonHelper.ModelToJson(get_report_fields3());
                }

                if (self.Get("filter_dtype").Value == "按款色汇总")
                {
                    //款色汇总
                    en.Data = "select * from " + crdt.QueryReport(r, sizes_Array, self.Params);
                    // Layout 4 is the style-only layout plus the color columns, mirroring how
                    // layout 2 extends layout 1.
                    en.MessageInfo = JsonHelper.ModelToJson(get_report_fields4());
                    en.Value = "xuhao";
                }
                // The spaces around "+" in this option are part of the string and must stay
                // identical to the entry in get_filter_dtype.
                if (self.Get("filter_dtype").Value == "按店铺 + 定价汇总")
                {
               
                    // Price grouping and store grouping use dedicated queries. Their layouts
                    // (get_report_fields5 and get_report_fields6) have no per-size or cost
                    // columns, so sizes_Array is passed along only to keep the call shape.
                    en.Data = "select * from " + crdt.QueryReportPriceGroup(r, sizes_Array, self.Params);
                    // The price layout puts COUNT on dj_price rather than on depotid, so the
                    // footer counts price rows, and k_num is its only summed column.
                    en.MessageInfo = JsonHelper.ModelToJson(get_report_fields5());
                    en.Value = "xuhao";
                }

                if (self.Get("filter_dtype").Value == "按店铺汇总")
                {
                    //按店铺汇总
                     en.Data = "select * from " + crdt.QueryReportDepotGroup(r, sizes_Array, self.Params);

                     // The store layout has no COUNT column at all; its footer shows the 合计 label
                     // and the summed k_num only.
                     en.MessageInfo = JsonHelper.ModelToJson(get_report_fields6());
                     en.Value = "xuhao";
                }

            }
            return en;
        }

        /// <summary>
        /// 筛选条件
        /// </summary>
        /// <returns></returns>
        private DbArray get_filter_bit_states()
        {
            // Builds a list of two state options, each a DbObject with a single value key. This is
            // the same shape get_filter_dtype uses for the choices it supplies to a filter.
            DbArray arr = new DbArray();

            arr.Add(new DbObject("value", "已审核"));
            arr.Add(new DbObject("value", "已登帐"));
           
            return arr;
        }

        //根据查询到的尺码,动态生成字段
        private DbArray GetSizeFields()
        {
            // This opens a separate report connection just to read the sizes. It disposes that
            // connection before the array is used, so the returned DbArray must not depend on an
            // open reader.
            using (DbReport r = self.GetDbReport())
            {
                DACurrentlyStockReport crdt = new DACurrentlyStockReport();
                // The sizes come from the same call and parameters Query uses, so the column set
                // follows whatever the current parameters select.
                return crdt.GetSize(r, self.Params);
            }
        }

        /// <summary>
        /// Layout for store + style grouping. Fixed store and style columns come first, then
        /// per-size columns, then totals. "COUNT" on depotid gives a row count in the footer, and
        /// "合计" labels the footer row in the xuhao column.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            // The list order is the column order: fixed columns first, then the size columns, then
            // the totals.
            List<CloudFieldEntity> en = new List<CloudFieldEntity>();

            // Every column in this class follows one argument pattern: id, field name, caption,
            // width, the size text (empty for fixed columns), the footer entry ("合计", "COUNT",
            // "SUM" or empty), then true, false and 0.
            en.AddRange(new CloudFieldEntity[] { 

                new CloudFieldEntity(100001, "xuhao", "序号", 50 , "", "合计", true, false,0),  //是否显示
                new CloudFieldEntity(100002, "depotid", "店铺编号", 77 , "", "COUNT", true, false, 0),
                new CloudFieldEntity(100003, "depot_name", "店铺名称", 75 , "", "", true, false, 0),
                new CloudFieldEntity(100004, "depot_helpid", "店铺助记码", 75 , "", "", true, false,0),
 
                new CloudFieldEntity(100006, "styleid", "款式编号", 90 , "", "", true, false, 0),
                new CloudFieldEntity(100007, "style_name", "款式名称", 77 , "", "", true, false, 0),
                 new CloudFieldEntity(100901, "x_price", "款式现价", 77 , "", "", true, false, 0)}
            );

            //动态计算获取当前机构下的尺码
            DbArray size = GetSizeFields();
            // size_no counts sizes from 1, so the first size column gets id 100011. With three sizes
            // and only stock shown, the ids are 100011, 100012 and 100013.
            int size_no = 0;

            //是否显示配码
            bool hide_kp_nums = Convert.ToBoolean(self.Get("filter_kp_nums").Value);
            // With hide_kp_nums true, which is the filter's default, each size adds only a stock
            // column. With false, each size adds both a stock column and an allocatable column.
            if (hide_kp_nums)
            {
                //库存
                foreach (DbObject d in size)
                {
                    size_no++;
                    // The field name "k" + sizeid must match the stock column alias the query
                    // produces for that size. The size id is also passed as the column's header
                    // text.
                    en.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100010 + size_no, "k" + d.GetString("sizeid"), "目前库存", 70 , d.GetString("sizeid"), "SUM", true, false, 0)});
                }
            }
            else
            {
                //库存 配码

                foreach (DbObject d in size)
                {
                    // Each pass appends a pair, so with n sizes this branch adds 2n columns,
                    // against n in the stock-only branch. With no sizes, neither loop adds
                    // anything.
                    size_no++;
                    // When allocatable stock is shown, each size contributes a stock column
                    // followed by an allocatable column ("p" + sizeid), so the columns alternate
                    // per size rather than being grouped.
                    en.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100010 + size_no, "k" + d.GetString("sizeid"), "目前库存", 70, d.GetString("sizeid"), "SUM", true, false, 0),
                                                     new CloudFieldEntity(100011 + size_no, "p" + d.GetString("sizeid"), "可配库存", 70 , d.GetString("sizeid"), "SUM", true, false, 0)});
                }
            }

            //取权限是否显示数量及金额
            if (self.GetMenuPower.byViewcost)
            {
                //查看成本
                if (hide_kp_nums)
                {
                    // The totals ids are offset by size.Count so they come after the dynamic size
                    // columns. With no sizes at all, only the fixed leading columns and these
                    // totals remain.
                    en.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100013 + size.Count, "k_num", "库存数量", 70 , "", "SUM", true, false, 0),
                                                     new CloudFieldEntity((100014 + size.Count), "xpsums", "库存金额", 88 , "", "SUM", true, false, 0),

                                                     new CloudFieldEntity(100014 + size.Count, "h_cost", "计划成本", 70 , "", "", true, false, 0),
                                                 
                                                     new CloudFieldEntity((100014 + size.Count), "j_cost", "实际成本", 70 , "", "", true, false, 0),

                                                      new CloudFieldEntity((100014 + size.Count), "hcsums", "计划成本金额", 88 , "", "SUM", true, false, 0),

                                                       new CloudFieldEntity((100014 + size.Count), "jcsums", "实际成本金额", 88 , "", "SUM", true, false, 0)

                });
                }
                else
                {//配码
                    // p_num appears only in layouts that also show the per-size allocatable
                    // columns, keeping the totals consistent with the size columns above.
                    en.AddRange(new CloudFieldEntity[] {new CloudFieldEntity(100012 + size.Count, "p_num", "可配数量", 70 , "", "SUM", true, false, 0),
                                                        new CloudFieldEntity(100013 + size.Count, "k_num", "库存数量", 70 , "", "SUM", true, false, 0),
                                                        new CloudFieldEntity((100014 + size.Count), "xpsums", "库存金额", 88 , "", "SUM", true, false, 0),

                                                        new CloudFieldEntity(100014 + size.Count, "h_cost", "计划成本", 70 , "", "", true, false, 0),
                                                 
                                                        new CloudFieldEntity((100014 + size.Count), "j_cost", "实际成本", 70 , "", "", true, false, 0),

                                                        new CloudFieldEntity((100014 + size.Count), "hcsums", "计划成本金额", 88 , "", "SUM", true, false, 0),

                                                        new CloudFieldEntity((100014 + size.Count), "jcsums", "实际成本金额", 88 , "", "SUM", true, false, 0)
                });
                }
            }
            else
            {
                //不查询成本
                if (hide_kp_nums)
                {
                    // Without the cost power, the stock-only layout ends with k_num and xpsums.
                    // The planned and actual cost columns and their sums are added only in the
                    // byViewcost branch above.
                    en.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100013 + size.Count, "k_num", "库存数量", 70 , "", "SUM", true, false, 0),
                                                     new CloudFieldEntity((100014 + size.Count), "xpsums", "库存金额", 88 , "", "SUM", true, false, 0)});
                }
                else
                {
                     // Here p_num comes before k_num, the same order the cost branch uses when
                     // allocatable columns are shown.
                     en.AddRange(new CloudFieldEntity[] {new CloudFieldEntity(100012 + size.Count, "p_num", "可配数量", 70 , "", "SUM", true, false, 0),
                                                      new CloudFieldEntity(100013 + size.Count, "k_num", "库存数量", 70 , "", "SUM", true, false, 0),
                                                     new CloudFieldEntity((100014 + size.Count), "xpsums", "库存金额", 88 , "", "SUM", true, false, 0)});
                }

                
            }



            // Query consumes this list only by passing it to JsonHelper.ModelToJson. Building it
            // touches the database only through the size read.
            return en;
        }


        /// <summary>
        /// 按店铺款色
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields2()
        {
            // Store + style-color layout, built the same way as get_report_fields but with colorid
            // and color_name placed after x_price. The color columns therefore sit between the
            // style columns and the size columns.
            List<CloudFieldEntity> en = new List<CloudFieldEntity>();

            // The leading block has nine columns here, against seven in the store + style layout;
            // the ids of the size and total columns do not shift with it.
            en.AddRange(new CloudFieldEntity[] { 

                new CloudFieldEntity(100001, "xuhao", "序号", 50 , "", "合计", true, false,0),  //是否显示
                new CloudFieldEntity(100002, "depotid", "店铺编号", 77 , "", "COUNT", true, false, 0),
                new CloudFieldEntity(100003, "depot_name", "店铺名称", 75 , "", "", true, false, 0),
                new CloudFieldEntity(100004, "depot_helpid", "店铺助记码", 75 , "", "", true, false,0),
 
                new CloudFieldEntity(100006, "styleid", "款式编号", 90 , "", "", true, false, 0),
                new CloudFieldEntity(100007, "style_name", "款式名称", 77 , "", "", true, false, 0),
                new CloudFieldEntity(100901, "x_price", "款式现价", 77 , "", "", true, false, 0),   
                 new CloudFieldEntity(100008, "colorid", "颜色编号", 80 , "", "", true, false, 0),
                new CloudFieldEntity(100009, "color_name", "颜色名称", 77 , "", "", true, false, 0)
            }
            );

            //动态计算获取当前机构下的尺码
            DbArray size = GetSizeFields();
            // Size column ids start from the same base as in the store + style layout, so a given
            // size position gets the same id in both layouts.
            int size_no = 0;

            //是否显示配码
            bool hide_kp_nums = Convert.ToBoolean(self.Get("filter_kp_nums").Value);
            // The allocatable switch is read from the same filter and has the same effect as in
            // get_report_fields.
            if (hide_kp_nums)
            {
                //库存
                foreach (DbObject d in size)
                {
                    size_no++;
                    // Same stock column shape as in get_report_fields: the field is "k" plus the
                    // size id, the size id is the size text, and the footer is SUM.
                    en.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100010 + size_no, "k" + d.GetString("sizeid"), "目前库存", 70 , d.GetString("sizeid"), "SUM", true, false, 0)});
                }
            }
            else
            {
                //库存 配码

                foreach (DbObject d in size)
                {
                    size_no++;
                    // The stock and allocatable columns for one size are added as a single pair,
                    // which keeps them adjacent.
                    en.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100010 + size_no, "k" + d.GetString("sizeid"), "目前库存", 70, d.GetString("sizeid"), "SUM", true, false, 0),
                                                     new CloudFieldEntity(100011 + size_no, "p" + d.GetString("sizeid"), "可配库存", 70 , d.GetString("sizeid"), "SUM", true, false, 0)});
                }
            }

            //取权限是否显示数量及金额
            if (self.GetMenuPower.byViewcost)
            {
                //查看成本
                if (hide_kp_nums)
                {
                    // With the cost power and allocatable columns hidden, the totals run k_num and
                    // xpsums, then the two unit costs with no footer entry, then the two cost
                    // sums.
                    en.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100013 + size.Count, "k_num", "库存数量", 70 , "", "SUM", true, false, 0),
                                                     new CloudFieldEntity((100014 + size.Count), "xpsums", "库存金额", 88 , "", "SUM", true, false, 0),

                                                     new CloudFieldEntity(100014 + size.Count, "h_cost", "计划成本", 70 , "", "", true, false, 0),
                                                 
                                                     new CloudFieldEntity((100014 + size.Count), "j_cost", "实际成本", 70 , "", "", true, false, 0),

                                                      new CloudFieldEntity((100014 + size.Count), "hcsums", "计划成本金额", 88 , "", "SUM", true, false, 0),

                                                       new CloudFieldEntity((100014 + size.Count), "jcsums", "实际成本金额", 88 , "", "SUM", true, false, 0)

                });
                }
                else
                {//配码
                    // With the cost power and allocatable columns shown, p_num leads the totals,
                    // followed by the same six columns as the branch above.
                    en.AddRange(new CloudFieldEntity[] {new CloudFieldEntity(100012 + size.Count, "p_num", "可配数量", 70 , "", "SUM", true, false, 0),
                                                        new CloudFieldEntity(100013 + size.Count, "k_num", "库存数量", 70 , "", "SUM", true, false, 0),
                                                        new CloudFieldEntity((100014 + size.Count), "xpsums", "库存金额", 88 , "", "SUM", true, false, 0),

                                                        new CloudFieldEntity(100014 + size.Count, "h_cost", "计划成本", 70 , "", "", true, false, 0),
                                                 
                                                        new CloudFieldEntity((100014 + size.Count), "j_cost", "实际成本", 70 , "", "", true, false, 0),

                                                        new CloudFieldEntity((100014 + size.Count), "hcsums", "计划成本金额", 88 , "", "SUM", true, false, 0),

                                                        new CloudFieldEntity((100014 + size.Count), "jcsums", "实际成本金额", 88 , "", "SUM", true, false, 0)
                });
                }
            }
            else
            {
                //不查询成本
                if (hide_kp_nums)
                {
                    // Without the cost power, only the quantity and the stock value are totalled.
                    en.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100013 + size.Count, "k_num", "库存数量", 70 , "", "SUM", true, false, 0),
                                                     new CloudFieldEntity((100014 + size.Count), "xpsums", "库存金额", 88 , "", "SUM", true, false, 0)});
                }
                else
                {
                    // p_num again precedes k_num when allocatable columns are shown, matching the
                    // cost branch.
                    en.AddRange(new CloudFieldEntity[] {new CloudFieldEntity(100012 + size.Count, "p_num", "可配数量", 70 , "", "SUM", true, false, 0),
                                                      new CloudFieldEntity(100013 + size.Count, "k_num", "库存数量", 70 , "", "SUM", true, false, 0),
                                                     new CloudFieldEntity((100014 + size.Count), "xpsums", "库存金额", 88 , "", "SUM", true, false, 0)});
                }


            }

            return en;
        }

        /// <summary>
        /// 按款式汇总
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields3()
        {
            // Style-only layout: with no store columns, each row stands for a style, and COUNT
            // sits on styleid.
            List<CloudFieldEntity> en = new List<CloudFieldEntity>();

            // Only four fixed columns lead this layout; the size and total sections below follow
            // the same rules as in get_report_fields.
            en.AddRange(new CloudFieldEntity[] { 

                new CloudFieldEntity(100001, "xuhao", "序号", 50 , "", "合计", true, false,0),  //是否显示
                new CloudFieldEntity(100006, "styleid", "款式编号", 90 , "", "COUNT", true, false, 0),
                new CloudFieldEntity(100007, "style_name", "款式名称", 77 , "", "", true, false, 0),
                   new CloudFieldEntity(100901, "x_price", "款式现价", 77 , "", "", true, false, 0)}
            );

            //动态计算获取当前机构下的尺码
            DbArray size = GetSizeFields();
            // size_no restarts at zero in each builder, so every style-based layout numbers its
            // size columns from 100011.
            int size_no = 0;

            //是否显示配码
            bool hide_kp_nums = Convert.ToBoolean(self.Get("filter_kp_nums").Value);
            // The switch behaves as in the other builders: true gives one column per size, false
            // gives two.
            if (hide_kp_nums)
            {
                //库存
                foreach (DbObject d in size)
                {
                    size_no++;
                    en.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100010 + size_no, "k" + d.GetString("sizeid"), "目前库存", 70 , d.GetString("sizeid"), "SUM", true, false, 0)});
                }
            }
            else
            {
                //库存 配码

                foreach (DbObject d in size)
                {
                    size_no++;
                    en.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100010 + size_no, "k" + d.GetString("sizeid"), "目前库存", 70, d.GetString("sizeid"), "SUM", true, false, 0),
                                                     new CloudFieldEntity(100011 + size_no, "p" + d.GetString("sizeid"), "可配库存", 70 , d.GetString("sizeid"), "SUM", true, false, 0)});
                }
            }

            //取权限是否显示数量及金额
            if (self.GetMenuPower.byViewcost)
            {
                //查看成本
                if (hide_kp_nums)
                {
                    // These cost totals are identical across all four style-based layouts, so a
                    // change to one set of cost columns has to be repeated in each.
                    en.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100013 + size.Count, "k_num", "库存数量", 70 , "", "SUM", true, false, 0),
                                                     new CloudFieldEntity((100014 + size.Count), "xpsums", "库存金额", 88 , "", "SUM", true, false, 0),

                                                     new CloudFieldEntity(100014 + size.Count, "h_cost", "计划成本", 70 , "", "", true, false, 0),
                                                 
                                                     new CloudFieldEntity((100014 + size.Count), "j_cost", "实际成本", 70 , "", "", true, false, 0),

                                                      new CloudFieldEntity((100014 + size.Count), "hcsums", "计划成本金额", 88 , "", "SUM", true, false, 0),

                                                       new CloudFieldEntity((100014 + size.Count), "jcsums", "实际成本金额", 88 , "", "SUM", true, false, 0)

                });
                }
                else
                {//配码
                    en.AddRange(new CloudFieldEntity[] {new CloudFieldEntity(100012 + size.Count, "p_num", "可配数量", 70 , "", "SUM", true, false, 0),
                                                        new CloudFieldEntity(100013 + size.Count, "k_num", "库存数量", 70 , "", "SUM", true, false, 0),
                                                        new CloudFieldEntity((100014 + size.Count), "xpsums", "库存金额", 88 , "", "SUM", true, false, 0),

                                                        new CloudFieldEntity(100014 + size.Count, "h_cost", "计划成本", 70 , "", "", true, false, 0),
                                                 
                                                        new CloudFieldEntity((100014 + size.Count), "j_cost", "实际成本", 70 , "", "", true, false, 0),

                                                        new CloudFieldEntity((100014 + size.Count), "hcsums", "计划成本金额", 88 , "", "SUM", true, false, 0),

                                                        new CloudFieldEntity((100014 + size.Count), "jcsums", "实际成本金额", 88 , "", "SUM", true, false, 0)
                });
                }
            }
            else
            {
                //不查询成本
                if (hide_kp_nums)
                {
                    // Without the cost power, only k_num and xpsums are totalled, as in the other
                    // style-based layouts.
                    en.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100013 + size.Count, "k_num", "库存数量", 70 , "", "SUM", true, false, 0),
                                                     new CloudFieldEntity((100014 + size.Count), "xpsums", "库存金额", 88 , "", "SUM", true, false, 0)});
                }
                else
                {
                    en.AddRange(new CloudFieldEntity[] {new CloudFieldEntity(100012 + size.Count, "p_num", "可配数量", 70 , "", "SUM", true, false, 0),
                                                      new CloudFieldEntity(100013 + size.Count, "k_num", "库存数量", 70 , "", "SUM", true, false, 0),
                                                     new CloudFieldEntity((100014 + size.Count), "xpsums", "库存金额", 88 , "", "SUM", true, false, 0)});
                }


            }

            return en;
        }

        /// <summary>
        /// 按款色汇总
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields4()
        {
            // Style-color layout: the style-only leading columns plus colorid and color_name, with
            // the same size and total sections as the other style-based layouts.
            List<CloudFieldEntity> en = new List<CloudFieldEntity>();

            en.AddRange(new CloudFieldEntity[] { 

                new CloudFieldEntity(100001, "xuhao", "序号", 50 , "", "合计", true, false,0),  //是否显示
                new CloudFieldEntity(100006, "styleid", "款式编号", 90 , "", "COUNT", true, false, 0),
                new CloudFieldEntity(100007, "style_name", "款式名称", 77 , "", "", true, false, 0),
                 new CloudFieldEntity(100901, "x_price", "款式现价", 77 , "", "", true, false, 0),
                 new CloudFieldEntity(100008, "colorid", "颜色编号", 80 , "", "", true, false, 0),
                new CloudFieldEntity(100009, "color_name", "颜色名称", 77 , "", "", true, false, 0)
            }
            );

            //动态计算获取当前机构下的尺码
            DbArray size = GetSizeFields();
            int size_no = 0;

            //是否显示配码
            bool hide_kp_nums = Convert.ToBoolean(self.Get("filter_kp_nums").Value);
            // This branch choice is the same as in the other three style-based builders.
            if (hide_kp_nums)
            {
                //库存
                foreach (DbObject d in size)
                {
                    size_no++;
                    en.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100010 + size_no, "k" + d.GetString("sizeid"), "目前库存", 70 , d.GetString("sizeid"), "SUM", true, false, 0)});
                }
            }
            else
            {
                //库存 配码

                foreach (DbObject d in size)
                {
                    size_no++;
                    en.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100010 + size_no, "k" + d.GetString("sizeid"), "目前库存", 70, d.GetString("sizeid"), "SUM", true, false, 0),
                                                     new CloudFieldEntity(100011 + size_no, "p" + d.GetString("sizeid"), "可配库存", 70 , d.GetString("sizeid"), "SUM", true, false, 0)});
                }
            }

            //取权限是否显示数量及金额
            if (self.GetMenuPower.byViewcost)
            {
                //查看成本
                if (hide_kp_nums)
                {
                    // Identical cost totals to get_report_fields3, so style-only and style-color
                    // results show the same summary columns.
                    en.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100013 + size.Count, "k_num", "库存数量", 70 , "", "SUM", true, false, 0),
                                                     new CloudFieldEntity((100014 + size.Count), "xpsums", "库存金额", 88 , "", "SUM", true, false, 0),

                                                     new CloudFieldEntity(100014 + size.Count, "h_cost", "计划成本", 70 , "", "", true, false, 0),
                                                 
                                                     new CloudFieldEntity((100014 + size.Count), "j_cost", "实际成本", 70 , "", "", true, false, 0),

                                                      new CloudFieldEntity((100014 + size.Count), "hcsums", "计划成本金额", 88 , "", "SUM", true, false, 0),

                                                       new CloudFieldEntity((100014 + size.Count), "jcsums", "实际成本金额", 88 , "", "SUM", true, false, 0)

                });
                }
                else
                {//配码
                    en.AddRange(new CloudFieldEntity[] {new CloudFieldEntity(100012 + size.Count, "p_num", "可配数量", 70 , "", "SUM", true, false, 0),
                                                        new CloudFieldEntity(100013 + size.Count, "k_num", "库存数量", 70 , "", "SUM", true, false, 0),
                                                        new CloudFieldEntity((100014 + size.Count), "xpsums", "库存金额", 88 , "", "SUM", true, false, 0),

                                                        new CloudFieldEntity(100014 + size.Count, "h_cost", "计划成本", 70 , "", "", true, false, 0),
                                                 
                                                        new CloudFieldEntity((100014 + size.Count), "j_cost", "实际成本", 70 , "", "", true, false, 0),

                                                        new CloudFieldEntity((100014 + size.Count), "hcsums", "计划成本金额", 88 , "", "SUM", true, false, 0),

                                                        new CloudFieldEntity((100014 + size.Count), "jcsums", "实际成本金额", 88 , "", "SUM", true, false, 0)
                });
                }
            }
            else
            {
                //不查询成本
                if (hide_kp_nums)
                {
                    // With neither the cost power nor allocatable columns, the layout ends with
                    // two summed columns after the sizes.
                    en.AddRange(new CloudFieldEntity[] { new CloudFieldEntity(100013 + size.Count, "k_num", "库存数量", 70 , "", "SUM", true, false, 0),
                                                     new CloudFieldEntity((100014 + size.Count), "xpsums", "库存金额", 88 , "", "SUM", true, false, 0)});
                }
                else
                {
                    en.AddRange(new CloudFieldEntity[] {new CloudFieldEntity(100012 + size.Count, "p_num", "可配数量", 70 , "", "SUM", true, false, 0),
                                                      new CloudFieldEntity(100013 + size.Count, "k_num", "库存数量", 70 , "", "SUM", true, false, 0),
                                                     new CloudFieldEntity((100014 + size.Count), "xpsums", "库存金额", 88 , "", "SUM", true, false, 0)});
                }


            }

            return en;
        }

        /// <summary>
        /// 按店铺价位
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields5()
        {
            // Store + price layout: only fixed columns, with no size read, no allocatable switch
            // and no cost check, so the layout is the same for every user and filter setting.
            List<CloudFieldEntity> en = new List<CloudFieldEntity>();
            // The store columns are 90 wide here, wider than the 77 and 75 used in the style-based
            // layouts.
            en.AddRange(new CloudFieldEntity[] { 
                new CloudFieldEntity(100001, "xuhao", "序号", 50 , "", "合计", true, false,0),  //是否显示
                new CloudFieldEntity(100002, "depotid", "店铺编号", 90 , "", "", true, false, 0),
                new CloudFieldEntity(100003, "depot_name", "店铺名称", 90 , "", "", true, false, 0),
                new CloudFieldEntity(100004, "dj_price", "价位", 77 , "", "COUNT", true, false, 0),
                new CloudFieldEntity(100005, "k_num", "数量", 80 , "", "SUM", true, false, 0)
            }
            );
            return en;
        }

        /// <summary>
        /// 按店铺
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields6()
        {
            // Store layout: the price layout without dj_price. Besides the 合计 label, k_num is the
            // only column with a footer entry.
            List<CloudFieldEntity> en = new List<CloudFieldEntity>();
            en.AddRange(new CloudFieldEntity[] { 
                new CloudFieldEntity(100001, "xuhao", "序号", 50 , "", "合计", true, false,0),  //是否显示
                new CloudFieldEntity(100002, "depotid", "店铺编号", 90 , "", "", true, false, 0),
                new CloudFieldEntity(100003, "depot_name", "店铺名称", 90 , "", "", true, false, 0),
                new CloudFieldEntity(100005, "k_num", "数量", 80 , "", "SUM", true, false, 0)
            }
            );
            return en;
        }


        /// <summary>
        /// 汇总类型
        /// </summary>
        /// <returns></returns>
        private DbArray get_filter_dtype()
        {
            // Builds the six grouping options in display order; the first one matches the default
            // passed in GetReportParams.
            DbArray arr = new DbArray();

            // Query compares each option text verbatim, so the text also serves as the key that
            // selects the layout and the data-access call.
            arr.Add(new DbObject("value", "按店铺+款式汇总"));
            arr.Add(new DbObject("value", "按店铺+款色汇总"));
            arr.Add(new DbObject("value", "按款式汇总"));
            arr.Add(new DbObject("value", "按款色汇总"));
            // The only option routed to QueryReportPriceGroup.
            arr.Add(new DbObject("value", "按店铺 + 定价汇总"));
            // The only option routed to QueryReportDepotGroup; the first four options all use
            // QueryReport.
            arr.Add(new DbObject("value", "按店铺汇总"));

            return arr;
        }
    }
}
