/*
 * Defines a stock report in two steps: GetReportParams describes the report's filters and names
 * its query method, and Query turns the chosen filters into SQL text plus a column layout. Query
 * reads the summary mode from self, loads the size list once through
 * DACurrentlyKFStockReport.GetSize, and picks both the SQL source and the matching column builder
 * for that mode. The four size-based column builders share one pattern: fixed leading columns,
 * three columns per size ("k", "p" and "kf" joined to the sizeid), totals, and cost columns only
 * when the menu power byViewcost is set. Those builders reload the sizes through GetSizeFields on
 * a separate DbReport. The option strings in get_filter_dtype must match, character for character,
 * the literals Query compares against.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// Exposes the report's endpoints. Every method reads the current request's parameters and
    /// filters through the inherited self.
    /// </summary>
    [ApiAttr("目前库存报表查询")]
    public class BLCurrentlyKFStockReport : BaseBusiness
    {
        /// <summary>
        /// Builds a DefineReportRegister and returns it serialized as JSON in Data. The combobox
        /// defaults to "按店铺+款式汇总" and takes its options from get_filter_dtype. Both bit filters
        /// default to true.
        /// </summary>
        [ApiAttr("report.define.stockkf.currently.get", "获取目前库存查询条件")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity ret = new CloudDataEntity();

            DefineReportRegister obj = new DefineReportRegister();
            obj.report_type = EnumDefineReport.Report;
            // Both the custom-report and the system-report powers are added, so either one is
            // listed for this report.
            obj.AddPower(EnumDefinePower.自定义报表);
            obj.AddPower(EnumDefinePower.系统报表);
            obj.AddFilter(
                new DefineReportParam(EnumDefineParam.Combox, "filter_dtype", "汇总方式", "默认", "按店铺+款式汇总", get_filter_dtype())
                , new DefineReportParam(EnumDefineParam.Bit, "filter_zero_nums", "数量为0不显示", "默认", true)
                , new DefineReportParam(EnumDefineParam.Bit, "filter_show_type", "按尺码分组显示", "默认", true)
            );
            // Holds the name of the Query method below as a plain string, so the compiler does not
            // catch a rename of Query here.
            obj.report_query = "Query";

            ret.Data = JsonHelper.ModelToJson(obj);
            return ret;
        }

        /// <summary>
        /// Returns SQL text in Data, not rows. It also puts the column layout JSON in MessageInfo
        /// and the name of the sequence column in Value. The modes are plain if statements compared
        /// against filter_dtype. If the value matches none of the five literals, for example when
        /// it is empty, ret comes back with Data, MessageInfo and Value unset.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity ret = new CloudDataEntity();
            // The DbReport is disposed when the block ends. All data-access calls that need it
            // happen inside the block.
            using (DbReport cDBReport = this.self.GetDbReport())
            {

                DACurrentlyKFStockReport da = new DACurrentlyKFStockReport();
                // Sizes are loaded before the mode is known, so the price mode also loads them
                // even though it does not use the size columns.
                DbArray sizes = da.GetSize(cDBReport, this.self.Params);


                // The four size-based modes call QueryReport with identical arguments. Here they
                // differ only in which column builder fills MessageInfo.
                if (this.self.Get("filter_dtype").Value == "按店铺+款式汇总")
                {
                    // The returned fragment is appended directly after "select * from ". It must
                    // therefore be valid as a FROM source, such as a table name or an aliased
                    // subquery.
                    ret.Data = "select * from " + da.QueryReport(cDBReport, sizes, this.self.Params);
                    // This list is built but not used; the next line calls get_report_fields a
                    // second time. Each call reloads the sizes from the database.
                    List<CloudFieldEntity> lstFields = this.get_report_fields();
                    ret.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                    // "xuhao" is the name of the first column in every layout below.
                    ret.Value = "xuhao";
                }

                // Store plus colour mode: same SQL source, but the layout adds the colour columns.
                if (this.self.Get("filter_dtype").Value == "按店铺+款色汇总")
                {
                    ret.Data = "select * from " + da.QueryReport(cDBReport, sizes, this.self.Params);
                    ret.MessageInfo = JsonHelper.ModelToJson(get_report_fields2());
                    ret.Value = "xuhao";
                }

                // Style-only mode: the layout drops the store columns.
                if (this.self.Get("filter_dtype").Value == "按款式汇总")
                {
                    ret.Data = "select * from " + da.QueryReport(cDBReport, sizes, this.self.Params);
                    ret.Value = "xuhao";
                    ret.MessageInfo = JsonHelper.ModelToJson(get_report_fields3());
                }                
                // Style plus colour mode without store columns.
                if (this.self.Get("filter_dtype").Value == "按款色汇总")
                {
                    ret.Data = "select * from " + da.QueryReport(cDBReport, sizes, this.self.Params);
                    ret.MessageInfo = JsonHelper.ModelToJson(get_report_fields4());
                    ret.Value = "xuhao";
                }                
                // This literal has spaces around "+", unlike the other four. It matches the fifth
                // entry of get_filter_dtype exactly, and both must stay identical.
                if (this.self.Get("filter_dtype").Value == "按店铺 + 定价汇总")
                {
                    // Uses QueryReportPriceGroup instead of QueryReport, paired with the fixed
                    // layout from get_report_fields5.
                    ret.Data = "select * from " + da.QueryReportPriceGroup(cDBReport, sizes, this.self.Params);
                    ret.MessageInfo = JsonHelper.ModelToJson(get_report_fields5());
                    ret.Value = "xuhao";
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds a two-option list ("已审核", "已登帐"). It uses the same value-object shape that
        /// get_filter_dtype uses for combobox options.
        /// </summary>
        private DbArray get_filter_bit_states()
        {
            DbArray arrs = new DbArray();
            arrs.Add(new DbObject("value", "已审核"));
            arrs.Add(new DbObject("value", "已登帐"));
            return arrs;
        }

        /// <summary>
        /// Opens its own DbReport, runs GetSize with the same Params as Query, and returns the
        /// array after the connection is disposed. A size-based Query therefore runs the size
        /// lookup at least twice: once in Query and once per column-builder call.
        /// </summary>
        private DbArray GetSizeFields()
        {
            DbArray sizeLst;
            using (DbReport cDBReport = this.self.GetDbReport())
            {

                DACurrentlyKFStockReport da = new DACurrentlyKFStockReport();

                sizeLst = da.GetSize(cDBReport, this.self.Params);


            }

            return sizeLst;
        }

        /// <summary>
        /// Store plus style layout. Worked example with sizes S and M: when filter_show_type is
        /// true, the seven fixed columns are followed by kS, pS, kfS, kM, pM, kfM. When it is
        /// false, they are followed by kS, kM, pS, pM, kfS, kfM. The totals come last in both
        /// cases.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> lst = new List<CloudFieldEntity>();
            
            lst.AddRange(new CloudFieldEntity[] { 
                
                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"), 
                new CloudFieldEntity(100002, "depotid", "店铺编号", 77, "", "COUNT"), 
                new CloudFieldEntity(100003, "depot_name", "店铺名称", 75), 
                new CloudFieldEntity(100004, "depot_helpid", "店铺助记码", 75), 
                new CloudFieldEntity(100006, "styleid", "款式编号", 90), 
                new CloudFieldEntity(100007, "style_name", "款式名称", 77),
                new CloudFieldEntity(100901, "x_price", "款式现价", 77)
            });

            DbArray sizes = GetSizeFields();

            int i = 0;
            // Size-first ordering: each size adds its three measures side by side. The measure
            // name is the title and the sizeid is passed as the fifth argument.
            if (this.self.Get("filter_show_type").ToBool() == true)
            {
                foreach (DbObject r in sizes)
                {
                    i++;
                    lst.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100010 + i, "k" + r.GetString("sizeid"), "目前库存", 70, r.GetString("sizeid"), "SUM")
                        , new CloudFieldEntity(100011 + i, "p" + r.GetString("sizeid"), "可配库存", 70, r.GetString("sizeid"), "SUM")
                        , new CloudFieldEntity(100012 + i, "kf" + r.GetString("sizeid"), "一级可分", 70, r.GetString("sizeid"), "SUM")
                    });
                }
            }
            else
            {
                // Measure-first ordering: three passes over sizes, one per measure. The sizeid
                // becomes the title and the measure name the fifth argument. i keeps counting
                // across passes, running from 1 to 3 × sizes.Count.
                for (int a = 0; a < 3; a++)
                {
                    foreach (DbObject r in sizes)
                    {
                        i++;
                        if (a == 0)
                        {
                            // Field names are the same in both orderings ("k", "p", "kf" plus
                            // sizeid). Only column order and labels change, so the query's columns
                            // line up either way.
                            lst.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100010 + i, "k" + r.GetString("sizeid"), r.GetString("sizeid"), 70, "目前库存", "SUM")
                    });
                        }

                        if (a == 1)
                        {
                            lst.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100011 + i, "p" + r.GetString("sizeid"), r.GetString("sizeid"), 70, "可配库存", "SUM")
                    });
                        }

                        if (a == 2)
                        {
                            lst.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100012 + i, "kf" + r.GetString("sizeid"), r.GetString("sizeid"), 70, "一级可分", "SUM")
                    });
                        }

                    }
                }
            }

            // With byViewcost, the four totals are followed by unit costs h_cost and j_cost and by
            // the cost amounts hcsums and jcsums. Without it, only p_num, k_num, kf_num and xpsums
            // are added.
            if (this.self.GetMenuPower.byViewcost)
            {
                lst.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(100012 + sizes.Count, "p_num", "可配数量", 70, "", "SUM")
                    , new CloudFieldEntity(100013 + sizes.Count, "k_num", "库存数量", 70, "", "SUM")
                    , new CloudFieldEntity(100013 + sizes.Count, "kf_num", "一级可分", 70, "", "SUM")
                    , new CloudFieldEntity(100014 + sizes.Count, "xpsums", "库存金额", 88, "", "SUM")
                    , new CloudFieldEntity(100014 + sizes.Count, "h_cost", "计划成本", 70)
                    , new CloudFieldEntity(100014 + sizes.Count, "j_cost", "实际成本", 70)
                    , new CloudFieldEntity(100014 + sizes.Count, "hcsums", "计划成本金额", 88, "", "SUM")
                    , new CloudFieldEntity(100014 + sizes.Count, "jcsums", "实际成本金额", 88, "", "SUM")
                });
            }
            else
            {
                lst.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(100012 + sizes.Count, "p_num", "可配数量", 70, "", "SUM")
                    , new CloudFieldEntity(100013 + sizes.Count, "k_num", "库存数量", 70, "", "SUM")
                    , new CloudFieldEntity(100013 + sizes.Count, "kf_num", "一级可分", 70, "", "SUM")
                    , new CloudFieldEntity(100014 + sizes.Count, "xpsums", "库存金额", 88, "", "SUM")
                });
            }

            return lst;
        }

        /// <summary>
        /// Store plus colour layout. It is the same as get_report_fields, with colorid and
        /// color_name inserted after x_price.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields2()
        {
            List<CloudFieldEntity> lst = new List<CloudFieldEntity>();

            lst.AddRange(new CloudFieldEntity[] { 
                
                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"), 
                new CloudFieldEntity(100002, "depotid", "店铺编号", 77, "", "COUNT"), 
                new CloudFieldEntity(100003, "depot_name", "店铺名称", 75), 
                new CloudFieldEntity(100004, "depot_helpid", "店铺助记码", 75), 
                new CloudFieldEntity(100006, "styleid", "款式编号", 90), 
                new CloudFieldEntity(100007, "style_name", "款式名称", 77),
                new CloudFieldEntity(100901, "x_price", "款式现价", 77),
                new CloudFieldEntity(100008, "colorid", "颜色编号", 80),
                new CloudFieldEntity(100009, "color_name", "颜色名称", 77)
            
            
            });

            // Runs a separate size lookup; it is not the sizes array held by Query.
            DbArray sizes = GetSizeFields();

            int i = 0;
            // Same size-first/measure-first choice as in get_report_fields.
            if (this.self.Get("filter_show_type").ToBool() == true)
            {
                foreach (DbObject r in sizes)
                {
                    i++;
                    lst.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100010 + i, "k" + r.GetString("sizeid"), "目前库存", 70, r.GetString("sizeid"), "SUM")
                        , new CloudFieldEntity(100011 + i, "p" + r.GetString("sizeid"), "可配库存", 70, r.GetString("sizeid"), "SUM")
                        , new CloudFieldEntity(100012 + i, "kf" + r.GetString("sizeid"), "一级可分", 70, r.GetString("sizeid"), "SUM")
                    });
                }
            }
            else
            {
                for (int a = 0; a < 3; a++)
                {
                    foreach (DbObject r in sizes)
                    {
                        i++;


                        if (a == 0)
                        {
                            lst.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100010 + i, "k" + r.GetString("sizeid"), r.GetString("sizeid"), 70, "目前库存", "SUM")
                    });
                        }

                        if (a == 1)
                        {
                            lst.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100011 + i, "p" + r.GetString("sizeid"), r.GetString("sizeid"), 70, "可配库存", "SUM")
                    });
                        }

                        if (a == 2)
                        {
                            lst.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100012 + i, "kf" + r.GetString("sizeid"), r.GetString("sizeid"), 70, "一级可分", "SUM")
                    });
                        }

                    }
                }
            }

            // Same cost gating. In the branch without cost columns, kf_num here uses offset
            // 100015.
            if (this.self.GetMenuPower.byViewcost)
            {
                lst.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(100012 + sizes.Count, "p_num", "可配数量", 70, "", "SUM")
                    , new CloudFieldEntity(100013 + sizes.Count, "k_num", "库存数量", 70, "", "SUM")
                    , new CloudFieldEntity(100013 + sizes.Count, "kf_num", "一级可分", 70, "", "SUM")
                    , new CloudFieldEntity(100014 + sizes.Count, "xpsums", "库存金额", 88, "", "SUM")
                    , new CloudFieldEntity(100014 + sizes.Count, "h_cost", "计划成本", 70)
                    , new CloudFieldEntity(100014 + sizes.Count, "j_cost", "实际成本", 70)
                    , new CloudFieldEntity(100014 + sizes.Count, "hcsums", "计划成本金额", 88, "", "SUM")
                    , new CloudFieldEntity(100014 + sizes.Count, "jcsums", "实际成本金额", 88, "", "SUM")
                });
            }
            else
            {
                lst.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(100012 + sizes.Count, "p_num", "可配数量", 70, "", "SUM")
                    , new CloudFieldEntity(100013 + sizes.Count, "k_num", "库存数量", 70, "", "SUM")
                    , new CloudFieldEntity(100015 + sizes.Count, "kf_num", "一级可分", 70, "", "SUM")
                    , new CloudFieldEntity(100014 + sizes.Count, "xpsums", "库存金额", 88, "", "SUM")
                });
            }

            return lst;
        }

        /// <summary>
        /// Style-only layout: no store columns, and COUNT moves to styleid as the first key column.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields3()
        {
            List<CloudFieldEntity> lst = new List<CloudFieldEntity>();

            lst.AddRange(new CloudFieldEntity[] { 

                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"), 
                new CloudFieldEntity(100006, "styleid", "款式编号", 90, "", "COUNT"), 
                new CloudFieldEntity(100007, "style_name", "款式名称", 77),
                new CloudFieldEntity(100901, "x_price", "款式现价", 77)
            });

            // Size columns follow the four fixed columns, built the same way as in
            // get_report_fields.
            DbArray sizes = GetSizeFields();

            int i = 0;
            if (this.self.Get("filter_show_type").ToBool() == true)
            {
                foreach (DbObject r in sizes)
                {
                    i++;
                    lst.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100010 + i, "k" + r.GetString("sizeid"), "目前库存", 70, r.GetString("sizeid"), "SUM")
                        , new CloudFieldEntity(100011 + i, "p" + r.GetString("sizeid"), "可配库存", 70, r.GetString("sizeid"), "SUM")
                        , new CloudFieldEntity(100012 + i, "kf" + r.GetString("sizeid"), "一级可分", 70, r.GetString("sizeid"), "SUM")
                    });
                }
            }
            else
            {
                for (int a = 0; a < 3; a++)
                {
                    foreach (DbObject r in sizes)
                    {
                        i++;
                        if (a == 0)
                        {
                            lst.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100010 + i, "k" + r.GetString("sizeid"), r.GetString("sizeid"), 70, "目前库存", "SUM")
                    });
                        }

                        if (a == 1)
                        {
                            lst.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100011 + i, "p" + r.GetString("sizeid"), r.GetString("sizeid"), 70, "可配库存", "SUM")
                    });
                        }

                        if (a == 2)
                        {
                            lst.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100012 + i, "kf" + r.GetString("sizeid"), r.GetString("sizeid"), 70, "一级可分", "SUM")
                    });
                        }

                    }
                }
            }

            // Same cost-column gating as the store layouts.
            if (this.self.GetMenuPower.byViewcost)
            {
                lst.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(100012 + sizes.Count, "p_num", "可配数量", 70, "", "SUM")
                    , new CloudFieldEntity(100013 + sizes.Count, "k_num", "库存数量", 70, "", "SUM")
                    , new CloudFieldEntity(100013 + sizes.Count, "kf_num", "一级可分", 70, "", "SUM")
                    , new CloudFieldEntity(100014 + sizes.Count, "xpsums", "库存金额", 88, "", "SUM")
                    , new CloudFieldEntity(100014 + sizes.Count, "h_cost", "计划成本", 70)
                    , new CloudFieldEntity(100014 + sizes.Count, "j_cost", "实际成本", 70)
                    , new CloudFieldEntity(100014 + sizes.Count, "hcsums", "计划成本金额", 88, "", "SUM")
                    , new CloudFieldEntity(100014 + sizes.Count, "jcsums", "实际成本金额", 88, "", "SUM")
                });
            }
            else
            {
                lst.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(100012 + sizes.Count, "p_num", "可配数量", 70, "", "SUM")
                    , new CloudFieldEntity(100013 + sizes.Count, "k_num", "库存数量", 70, "", "SUM")
                    , new CloudFieldEntity(100013 + sizes.Count, "kf_num", "一级可分", 70, "", "SUM")
                    , new CloudFieldEntity(100014 + sizes.Count, "xpsums", "库存金额", 88, "", "SUM")
                });
            }

            return lst;
        }

        /// <summary>
        /// Style plus colour layout without store columns. COUNT is on styleid and the colour
        /// columns follow x_price.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields4()
        {
            List<CloudFieldEntity> lst = new List<CloudFieldEntity>();

            lst.AddRange(new CloudFieldEntity[] { 

                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"), 
                new CloudFieldEntity(100006, "styleid", "款式编号", 90, "", "COUNT"), 
                new CloudFieldEntity(100007, "style_name", "款式名称", 77),
                new CloudFieldEntity(100901, "x_price", "款式现价", 77),
                new CloudFieldEntity(100008, "colorid", "颜色编号", 80),
                new CloudFieldEntity(100009, "color_name", "颜色名称", 77)
            
            
            });

            // Size columns start after the six fixed columns.
            DbArray sizes = GetSizeFields();

            int i = 0;
            // The two orderings are built exactly as in the other size-based builders.
            if (this.self.Get("filter_show_type").ToBool() == true)
            {
                foreach (DbObject r in sizes)
                {
                    i++;
                    lst.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100010 + i, "k" + r.GetString("sizeid"), "目前库存", 70, r.GetString("sizeid"), "SUM")
                        , new CloudFieldEntity(100011 + i, "p" + r.GetString("sizeid"), "可配库存", 70, r.GetString("sizeid"), "SUM")
                        , new CloudFieldEntity(100012 + i, "kf" + r.GetString("sizeid"), "一级可分", 70, r.GetString("sizeid"), "SUM")
                    });
                }
            }
            else
            {
                for (int a = 0; a < 3; a++)
                {
                    foreach (DbObject r in sizes)
                    {
                        i++;
                        if (a == 0)
                        {
                            lst.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100010 + i, "k" + r.GetString("sizeid"), r.GetString("sizeid"), 70, "目前库存", "SUM")
                    });
                        }

                        if (a == 1)
                        {
                            lst.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100011 + i, "p" + r.GetString("sizeid"), r.GetString("sizeid"), 70, "可配库存", "SUM")
                    });
                        }

                        if (a == 2)
                        {
                            lst.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100012 + i, "kf" + r.GetString("sizeid"), r.GetString("sizeid"), 70, "一级可分", "SUM")
                    });
                        }

                    }
                }
            }

            // Same cost-column gating; the totals follow the size columns.
            if (this.self.GetMenuPower.byViewcost)
            {
                lst.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(100012 + sizes.Count, "p_num", "可配数量", 70, "", "SUM")
                    , new CloudFieldEntity(100013 + sizes.Count, "k_num", "库存数量", 70, "", "SUM")
                    , new CloudFieldEntity(100013 + sizes.Count, "kf_num", "一级可分", 70, "", "SUM")
                    , new CloudFieldEntity(100014 + sizes.Count, "xpsums", "库存金额", 88, "", "SUM")
                    , new CloudFieldEntity(100014 + sizes.Count, "h_cost", "计划成本", 70)
                    , new CloudFieldEntity(100014 + sizes.Count, "j_cost", "实际成本", 70)
                    , new CloudFieldEntity(100014 + sizes.Count, "hcsums", "计划成本金额", 88, "", "SUM")
                    , new CloudFieldEntity(100014 + sizes.Count, "jcsums", "实际成本金额", 88, "", "SUM")
                });
            }
            else
            {
                lst.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(100012 + sizes.Count, "p_num", "可配数量", 70, "", "SUM")
                    , new CloudFieldEntity(100013 + sizes.Count, "k_num", "库存数量", 70, "", "SUM")
                    , new CloudFieldEntity(100013 + sizes.Count, "kf_num", "一级可分", 70, "", "SUM")
                    , new CloudFieldEntity(100014 + sizes.Count, "xpsums", "库存金额", 88, "", "SUM")
                });
            }

            return lst;
        }

        /// <summary>
        /// Price-group layout with five fixed columns. COUNT is on dj_price and SUM on k_num. It
        /// has no size columns and no cost gating, so it never calls GetSizeFields.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields5()
        {
            List<CloudFieldEntity> lst = new List<CloudFieldEntity>();

            lst.AddRange(new CloudFieldEntity[] { 

                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"), 
                new CloudFieldEntity(100002, "depotid", "店铺编号", 90), 
                new CloudFieldEntity(100003, "depot_name", "店铺名称", 90), 
                new CloudFieldEntity(100004, "dj_price", "价位", 77, "", "COUNT"),
                new CloudFieldEntity(100005, "k_num", "数量", 80, "", "SUM")
            });

            return lst;
        }

        /// <summary>
        /// Supplies the summary-mode options in display order. The first entry is also the combobox
        /// default set in GetReportParams.
        /// </summary>
        private DbArray get_filter_dtype()
        {
            DbArray arrs = new DbArray();
            arrs.Add(new DbObject("value", "按店铺+款式汇总"));
            arrs.Add(new DbObject("value", "按店铺+款色汇总"));
            arrs.Add(new DbObject("value", "按款式汇总"));
            arrs.Add(new DbObject("value", "按款色汇总"));
            // The spaces around "+" are part of the value that Query compares against.
            arrs.Add(new DbObject("value", "按店铺 + 定价汇总"));

            return arrs;
        }
    }
}
