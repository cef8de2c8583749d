/*
 * Builds a date-based stock-movement summary report in two calls. Register describes the report to
 * the grid-report framework: permissions, three filters and the name of the query method. Query
 * later reads the chosen grouping filter and returns the SQL text, the column list and the key
 * column for that grouping. The four grouping labels in getFilterValues are the same strings Query
 * compares against, so the two must change together. Each grouping has its own column list; all
 * four share the same leading depot and date columns and the same fifteen quantity columns, and
 * differ only in the style, color and size columns between them.
 */
using System;
using System.Collections.Generic;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLDateJxcReport : BaseBusiness
    {
        /// <summary>
        /// Register is exposed under this API key; it does no database work and only serializes a
        /// DefineReportRegister into result.Data.
        /// </summary>
        [ApiAttr("report.define.datejxc.register", "日期进销存综合汇总报表")]
        public CloudDataEntity Register()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister reg = new DefineReportRegister();
            reg.report_type = EnumDefineReport.XBillGridReport;

            // Users whose type is not Depot get the ByUserToDepots power; depot-type users skip
            // it, so the only depot power they receive is the ByXBillToDepots one added next,
            // which every user type gets.
            if (self.Params.UserType != EnumUserType.Depot) reg.AddPower(EnumDefinePower.ByUserToDepots);

            reg.AddPower(EnumDefinePower.ByXBillToDepots);

            // All three filters pass true as their last argument. The begin date defaults to the
            // first day of the current month because the format string hard-codes the day as 01,
            // while the end date default is the current DateTime itself rather than a formatted
            // string. The grouping filter defaults to 按店铺汇总, which is also the first option from
            // getFilterValues and the first value Query tests.
            reg.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.RangeDate, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.RangeDate, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.SelectObject, "filter_dtype", "汇总方式", "查询条件", "按店铺汇总", getFilterValues(), true),
            });

            // The value is the name of the public Query method below; keep the two in step if
            // either is renamed.
            reg.report_query = "Query";
            // The registration goes back as JSON in Data; no other member of the result is set.
            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(reg);

            return result;

        }

        /// <summary>
        /// Returns the option list for the filter_dtype selector, one DbObject per option with a
        /// single value key, in the order shown. Each string must stay identical to one of the
        /// literals compared in Query, since Query picks its branch by exact string equality and an
        /// option with no matching branch yields a result with no Data, MessageInfo or Value set.
        /// </summary>
        private DbArray getFilterValues()
        {
            DbArray result = new DbArray();
            result.Add(new DbObject("value", "按店铺汇总"));
            result.Add(new DbObject("value", "按店铺+款式汇总"));
            result.Add(new DbObject("value", "按店铺+款色汇总"));
            result.Add(new DbObject("value", "按店铺+款号汇总"));
            return result;
        }

        //报表查询
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();

            // The DbReport and the data-access object live only for this block, and at most one of
            // the four data-access methods below is called with them, chosen by filter_dtype.
            using (DbReport dbreport = self.GetDbReport())
            {
                RENVAREX.ZalteNix.DataAccess.DADateJxcReport da = new RENVAREX.ZalteNix.DataAccess.DADateJxcReport();

                // The four tests are separate ifs rather than an else-if chain, but since the four
                // labels differ, at most one branch runs for a given value. Each branch puts the
                // data-access return value after select * from, so that value has to be something
                // a FROM clause accepts; the SQL goes in Data, the serialized column list in
                // MessageInfo and xuhao in Value. A filter_dtype outside the four labels leaves
                // all three unset.
                if (self.Get("filter_dtype").Value == "按店铺汇总")
                {
                    result.Data = "select * from " + da.getDepotReport(dbreport, self.Params);
                    result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(getDepotReportFields());
                    result.Value = "xuhao";
                }

                // Same shape as the depot branch, with only the data-access method and the column
                // list changed; each pairing is fixed per branch, so a new grouping needs a filter
                // option, a branch and a column list added together.
                if (self.Get("filter_dtype").Value == "按店铺+款式汇总")
                {
                    result.Data = "select * from " + da.getDepotStyleReport(dbreport, self.Params);
                    result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(getDepotstyleReportFields());
                    result.Value = "xuhao";
                }
                // Style-and-color grouping, whose column list adds colorid and colorname after the
                // style columns, for 23 columns in all.
                if (self.Get("filter_dtype").Value == "按店铺+款色汇总")
                {
                    result.Data = "select * from " + da.getDepotStyleColorReport(dbreport, self.Params);
                    result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(getDepotstylecolorReportFields());
                    result.Value = "xuhao";
                }
                // Style, color and size grouping is the finest of the four and the only one whose
                // column list includes sizeid and sizename.
                if (self.Get("filter_dtype").Value == "按店铺+款号汇总")
                {
                    result.Data = "select * from " + da.getDepotSKUReport(dbreport, self.Params);
                    result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(getDepotSkuReportFields());
                    result.Value = "xuhao";
                }
            }

            // By this point the DbReport is disposed; the result holds only strings produced
            // before disposal.
            return result;
        }
        /// <summary>
        /// Column list for the depot grouping, 19 entries: four leading columns (xuhao, depotid,
        /// depot_name, sure_date), then fifteen quantity columns from qc_kc1 to qm_kc. In every
        /// list here the sixth argument is the literal 合计 for xuhao, COUNT for depotid, an empty
        /// string for the text and date columns and SUM for each quantity column. Entries keep the
        /// order in which they are added.
        /// </summary>
        private List<CloudFieldEntity> getDepotReportFields()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] {
               new CloudFieldEntity(100001, "xuhao", "序号", 60, "",                  "合计",  true, false, 0),
               new CloudFieldEntity(100002, "depotid", "店铺编号", 90,  "",  "COUNT",  true, false, 0),
               new CloudFieldEntity(100003, "depot_name", "店铺名称", 120,    "",            "",  true, false, 0),
               new CloudFieldEntity(100004, "sure_date", "日期", 100,   "",       "",  true, false, 0),
               new CloudFieldEntity(100005, "qc_kc1", "期初库存", 80,   "",      "SUM",  true, false, 0),
              
               new CloudFieldEntity(100006, "indepot_nums", "商品入库", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100007, "kq_sh_nums", "跨区收货", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100008, "db_sh_nums", "调拨收货", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100009, "sell_sh_nums", "发货收货", 80,  "",     "SUM",  true, false, 0),             
               new CloudFieldEntity(100010, "outindent_sh_nums", "退货收货", 80,  "",     "SUM",  true, false, 0),

               new CloudFieldEntity(100011, "kq_fh_nums", "跨区发货", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100012, "db_fh_nums", "调拨发货", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100013, "sell_fh_nums", "商品发货", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100014, "outindent_fh_nums", "退货发货", 80,  "",     "SUM",  true, false, 0),               
               new CloudFieldEntity(100015, "retail_nums", "零售", 80,  "",     "SUM",  true, false, 0),

               new CloudFieldEntity(100016, "outdepot_nums", "商品退厂", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100017, "inventory_nums", "盘点差异", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100018, "zt_nums", "在途", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100019, "qm_kc", "期末库存", 80,"",    "SUM",  true, false, 0)
            });
            return list;
        }


        /// <summary>
        /// Depot-and-style list, 21 entries: the depot list with styleid and stylename inserted
        /// after sure_date, and the quantity block and its arguments unchanged.
        /// </summary>
        private List<CloudFieldEntity> getDepotstyleReportFields()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] {
               new CloudFieldEntity(100001, "xuhao", "序号", 60, "",                  "合计",  true, false, 0),
               new CloudFieldEntity(100002, "depotid", "店铺编号", 90,  "",  "COUNT",  true, false, 0),
               new CloudFieldEntity(100003, "depot_name", "店铺名称", 120,    "",            "",  true, false, 0),
               new CloudFieldEntity(100004, "sure_date", "日期", 100,   "",       "",  true, false, 0),
               new CloudFieldEntity(100020, "styleid", "款式编号", 120,"",       "",  true, false, 0),

               new CloudFieldEntity(100020, "stylename", "款式名称", 120,"",       "",  true, false, 0),
               new CloudFieldEntity(100005, "qc_kc1", "期初库存", 80,   "",      "SUM",  true, false, 0),
              
               new CloudFieldEntity(100006, "indepot_nums", "商品入库", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100007, "kq_sh_nums", "跨区收货", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100008, "db_sh_nums", "调拨收货", 80,   "",     "SUM",  true, false, 0),

               new CloudFieldEntity(100009, "sell_sh_nums", "发货收货", 80,  "",     "SUM",  true, false, 0),             
               new CloudFieldEntity(100010, "outindent_sh_nums", "退货收货", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100011, "kq_fh_nums", "跨区发货", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100012, "db_fh_nums", "调拨发货", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100013, "sell_fh_nums", "商品发货", 80,  "",     "SUM",  true, false, 0),
                             
               new CloudFieldEntity(100014, "outindent_fh_nums", "退货发货", 80,  "",     "SUM",  true, false, 0),               
               new CloudFieldEntity(100015, "retail_nums", "零售", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100016, "outdepot_nums", "商品退厂", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100017, "inventory_nums", "盘点差异", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100018, "zt_nums", "在途", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100019, "qm_kc", "期末库存", 80,"",    "SUM",  true, false, 0)
            });
            return list;
        }

        /// <summary>
        /// Depot, style and color list, 23 entries: the style list plus colorid and colorname, each
        /// with a smaller fourth argument (70) than the style columns (120).
        /// </summary>
        private List<CloudFieldEntity> getDepotstylecolorReportFields()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] {
               new CloudFieldEntity(100001, "xuhao", "序号", 60, "",                  "合计",  true, false, 0),
               new CloudFieldEntity(100002, "depotid", "店铺编号", 90,  "",  "COUNT",  true, false, 0),
               new CloudFieldEntity(100003, "depot_name", "店铺名称", 120,    "",            "",  true, false, 0),
               new CloudFieldEntity(100004, "sure_date", "日期", 100,   "",       "",  true, false, 0),
               new CloudFieldEntity(100020, "styleid", "款式编号",120,"",       "",  true, false, 0),
               new CloudFieldEntity(100021, "stylename", "款式名称", 120,"",       "",  true, false, 0),

               new CloudFieldEntity(100020, "colorid", "颜色编号",70 ,"",       "",  true, false, 0),
               new CloudFieldEntity(100021, "colorname", "颜色名称",70 ,"",       "",  true, false, 0),
               new CloudFieldEntity(100005, "qc_kc1", "期初库存", 80,   "",      "SUM",  true, false, 0),

               new CloudFieldEntity(100006, "indepot_nums", "商品入库", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100007, "kq_sh_nums", "跨区收货", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100008, "db_sh_nums", "调拨收货", 80,   "",     "SUM",  true, false, 0),
              
               new CloudFieldEntity(100009, "sell_sh_nums", "发货收货", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100010, "outindent_sh_nums", "退货收货", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100011, "kq_fh_nums", "跨区发货", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100012, "db_fh_nums", "调拨发货", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100013, "sell_fh_nums", "商品发货", 80,  "",     "SUM",  true, false, 0),
                             
               new CloudFieldEntity(100014, "outindent_fh_nums", "退货发货", 80,  "",     "SUM",  true, false, 0),               
               new CloudFieldEntity(100015, "retail_nums", "零售", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100016, "outdepot_nums", "商品退厂", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100017, "inventory_nums", "盘点差异", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100018, "zt_nums", "在途", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100019, "qm_kc", "期末库存", 80,"",    "SUM",  true, false, 0)
            });
            return list;
        }

        /// <summary>
        /// Depot-and-SKU list, 25 entries: the color list plus sizeid and sizename (fourth argument
        /// 60) before the quantity block; it is the only list with size columns.
        /// </summary>
        private List<CloudFieldEntity> getDepotSkuReportFields()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] {
               new CloudFieldEntity(100001, "xuhao", "序号", 60, "",                  "合计",  true, false, 0),
               new CloudFieldEntity(100002, "depotid", "店铺编号", 90,  "",  "COUNT",  true, false, 0),
               new CloudFieldEntity(100003, "depot_name", "店铺名称", 120,    "",            "",  true, false, 0),
               new CloudFieldEntity(100004, "sure_date", "日期", 100,   "",       "",  true, false, 0),
               new CloudFieldEntity(100020, "styleid", "款式编号",120,"",       "",  true, false, 0),
               new CloudFieldEntity(100021, "stylename", "款式名称", 120,"",       "",  true, false, 0),

               new CloudFieldEntity(100020, "colorid", "颜色编号",70 ,"",       "",  true, false, 0),
               new CloudFieldEntity(100021, "colorname", "颜色名称",70 ,"",       "",  true, false, 0),
               new CloudFieldEntity(100022, "sizeid", "尺码编号",60 ,"",       "",  true, false, 0),
               new CloudFieldEntity(100023, "sizename", "尺码名称",60 ,"",       "",  true, false, 0),
               new CloudFieldEntity(100005, "qc_kc1", "期初库存", 80,   "",      "SUM",  true, false, 0),
              
               new CloudFieldEntity(100006, "indepot_nums", "商品入库", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100007, "kq_sh_nums", "跨区收货", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100008, "db_sh_nums", "调拨收货", 80,   "",     "SUM",  true, false, 0),
              
               new CloudFieldEntity(100009, "sell_sh_nums", "发货收货", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100010, "outindent_sh_nums", "退货收货", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100011, "kq_fh_nums", "跨区发货", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100012, "db_fh_nums", "调拨发货", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100013, "sell_fh_nums", "商品发货", 80,  "",     "SUM",  true, false, 0),
                             
               new CloudFieldEntity(100014, "outindent_fh_nums", "退货发货", 80,  "",     "SUM",  true, false, 0),               
               new CloudFieldEntity(100015, "retail_nums", "零售", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100016, "outdepot_nums", "商品退厂", 80,  "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100017, "inventory_nums", "盘点差异", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100018, "zt_nums", "在途", 80,   "",     "SUM",  true, false, 0),
               new CloudFieldEntity(100019, "qm_kc", "期末库存", 80,"",    "SUM",  true, false, 0)
            });
            return list;
        }
    }
}
