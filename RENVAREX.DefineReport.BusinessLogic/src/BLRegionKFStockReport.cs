/*
 * Builds a virtual-region divisible-stock report whose size columns come from the database at
 * request time. GetReportParams lists the current user's regions as ticked checkboxes and offers
 * four summary modes and a zero-quantity switch, naming Query as the data step. Query reads which
 * region boxes are ticked and passes their ids as a comma-separated string to QueryReport. It
 * returns a SELECT over the resulting table, with a column layout chosen by the summary mode. Each
 * layout method fetches the size list again through GetSizeFields and appends two columns per
 * size, followed by two total columns.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 虚拟区域可分
    /// </summary>
    [ApiAttr("虚拟区域可分")]
    public class BLRegionKFStockReport : BaseBusiness
    {
        /// <summary>
        /// 报表参数
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.stockkf.region.get", "虚拟区域可分")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister report = new DefineReportRegister();
            //表列报表, 提供常用布局
            report.report_type = EnumDefineReport.tDataTable;
            report.AddPower(EnumDefinePower.tUserReading);

            
            DARegionKFStockReport da = new DARegionKFStockReport();
            using (DbReport db = self.GetDbReport())
            {
                // Regions come from QueryRegion for the logged-in user; each gets a checkbox keyed
                // filter_region_ plus its id, captioned with its name and ticked by default. Query
                // rebuilds the same keys to read them back, so the prefix must stay the same in
                // both places.
                DbArray rows = da.QueryRegion(db,this.self.User_Id);
                foreach (DbObject dr in rows)
                {
                    report.AddFilter(new DefineReportParam(EnumDefineParam.tCheck, "filter_region_"+dr.GetString("id"),dr.GetString("name"), "默认", true));
                }
            }
            // The default must be one of the strings from get_filter_dtype, and those strings must
            // equal the ones Query compares against.
            report.AddFilter(new DefineReportParam(EnumDefineParam.tCombobox, "filter_dtype", "汇总方式", "默认", "按店铺+款式汇总", get_filter_dtype()));
            report.AddFilter(new DefineReportParam(EnumDefineParam.tCheck, "filter_zero_nums", "数量为0不显示", "默认", true));
            // This string equals the name of Query in this class.
            report.report_query = "Query";
            result.Data = report.ModelToJson();
            return result;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity dataResult = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DARegionKFStockReport da = new DARegionKFStockReport();
                //可分尺码
                DbArray dbsize = da.GetSize(db, self.Params);
                List<string> listreg = new List<string>();
                // Regions are queried again so each filter_region_ key can be rebuilt and read;
                // only ids whose box is ticked are kept.
                DbArray dbregion = da.QueryRegion(db, this.self.User_Id);
                foreach (DbObject dr in dbregion)
                {
                    if(self.Get("filter_region_"+dr.GetString("id")).ToBool())
                    { 
                        listreg.Add(dr.GetString("id"));
                    }
                }
                // With no region ticked a message is raised; without it, the join below would
                // produce an empty string.
                if (listreg.Count == 0)
                {
                    self.ShowRaiseMessage("请选择区域！");
                }
                // E.g. ticked region ids 01 and 03 give the string 01,03.
                string region = string.Join(",", listreg);
                // All four modes call QueryReport with the same arguments, and only the column
                // layout differs. The ifs are separate, but the mode holds a single value, so at
                // most one branch runs; a value outside the four leaves Data and MessageInfo
                // unset.
                if (self.Get("filter_dtype").Value == "按店铺+款式汇总")
                {
                    // Data is SQL text selecting from the table name that QueryReport returns.
                    dataResult.Data = "select * from " + da.QueryReport(db, dbsize, self.Params, region);
                    List<CloudFieldEntity> DetailFields = this.get_report_fields();
                    dataResult.MessageInfo =get_report_fields().ModelToJson();
                    // xuhao is the first column in every layout.
                    dataResult.Value = "xuhao";
                }
                if (self.Get("filter_dtype").Value == "按店铺+款色汇总")
                {                  
                    dataResult.Data = "select * from " + da.QueryReport(db, dbsize, self.Params, region);
                    dataResult.MessageInfo = get_report_fields2().ModelToJson();
                    dataResult.Value = "xuhao";
                }
                if (self.Get("filter_dtype").Value == "按款式汇总")
                {
                    dataResult.Data = "select * from " + da.QueryReport(db, dbsize, self.Params, region);
                    dataResult.Value = "xuhao";
                    dataResult.MessageInfo = get_report_fields3().ModelToJson();
                }
                if (self.Get("filter_dtype").Value == "按款色汇总")
                {
                    dataResult.Data = "select * from " + da.QueryReport(db, dbsize, self.Params, region);
                    dataResult.MessageInfo = get_report_fields4().ModelToJson();
                    dataResult.Value = "xuhao";
                }
            }
            return dataResult;
        }

        private DbArray get_filter_bit_states()
        {
            DbArray states = new DbArray();
            states.Add(new DbObject("value", "已审核"));
            states.Add(new DbObject("value", "已登帐"));
            return states;
        }

        private DbArray GetSizeFields()
        {
            // Opens a fresh connection on each call, so each layout method adds one more size
            // query.
            using (DbReport db = self.GetDbReport())
            {
                DARegionKFStockReport da = new DARegionKFStockReport();
                return da.GetSize(db, self.Params);
            }
        }

        /// <summary>
        /// Layout for 按店铺+款式汇总: region and style key columns, then per-size columns and totals.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // The last argument holds 合计 for xuhao and COUNT for depotid, where the size and total
            // columns use SUM.
            fields.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                new CloudFieldEntity(100002, "depotid", "区域编号", 77,"","COUNT"),
                new CloudFieldEntity(100003, "depot_name", "区域名称",75),
                new CloudFieldEntity(100004, "depot_helpid", "区域助记码",75),
                new CloudFieldEntity(100006, "styleid", "款式编号",90),
                new CloudFieldEntity(100007, "style_name", "款式名称",77)
            });
            DbArray dbsize = GetSizeFields();
            // i keeps counting across both loops so ids stay unique; with 3 sizes, the kf columns
            // get 100013 to 100015 and the sjkf columns 100016 to 100018.
            int i = 0;
            foreach (DbObject row in dbsize)
            {
                i++;
                // The key is kf plus the size id; the caption is the bare size id, told apart from
                // the sjkf column of the same size by the fifth argument.
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100012 + i, "kf"+row.GetString("sizeid"), row.GetString("sizeid"), 70,"二级可分","SUM")
                });
            }
            foreach (DbObject row in dbsize)
            {
                i++;
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100012 + i, "sjkf" + row.GetString("sizeid"), row.GetString("sizeid"), 70, "实际可分", "SUM")
                });
            }
            // Totals continue after the last size id: with 3 sizes, 100013 + 6 gives 100019 for
            // kf_num and 100020 for sjkf_num. With no sizes they take 100013 and 100014.
            fields.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100013 + dbsize.Count * 2, "kf_num", "二级可分", 70,"","SUM"),
                new CloudFieldEntity(100013 + dbsize.Count * 2 + 1, "sjkf_num", "实际可分", 70,"","SUM")
            });
            return fields;
        }


        /// <summary>
        /// Same as get_report_fields with colorid and color_name added, for the 按店铺+款色汇总 mode.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields2()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                new CloudFieldEntity(100002, "depotid", "区域编号", 77, "", "COUNT"),
                new CloudFieldEntity(100003, "depot_name", "区域名称", 75),
                new CloudFieldEntity(100004, "depot_helpid", "区域助记码", 75),
                new CloudFieldEntity(100006, "styleid", "款式编号", 90),
                new CloudFieldEntity(100007, "style_name", "款式名称", 77),
                new CloudFieldEntity(100008, "colorid", "颜色编号", 80),
                new CloudFieldEntity(100009, "color_name", "颜色名称", 77)
            });
            // Size columns and totals are numbered exactly as in get_report_fields, since the
            // fixed columns do not use ids from 100013 up.
            DbArray dbsize = GetSizeFields();
            int i = 0;
            foreach (DbObject row in dbsize)
            {
                i++;
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100012 + i, "kf" + row.GetString("sizeid"), row.GetString("sizeid"), 70, "二级可分", "SUM")
                });
            }
            foreach (DbObject row in dbsize)
            {
                i++;
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100012 + i, "sjkf" + row.GetString("sizeid"), row.GetString("sizeid"), 70, "实际可分", "SUM")
                });
            }
            fields.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100013 + dbsize.Count * 2, "kf_num", "二级可分", 70,"","SUM"),
                new CloudFieldEntity(100013 + dbsize.Count * 2 + 1, "sjkf_num", "实际可分", 70,"","SUM")
            });
            return fields;
        }

        /// <summary>
        /// Layout for 按款式汇总: no region columns, so the COUNT moves to styleid.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields3()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                new CloudFieldEntity(100006, "styleid", "款式编号", 90,"","COUNT"),
                new CloudFieldEntity(100007, "style_name", "款式名称", 77)
            });
            DbArray dbsize = GetSizeFields();
            int i = 0;
            foreach (DbObject row in dbsize)
            {
                i++;
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100012 + i, "kf" + row.GetString("sizeid"), row.GetString("sizeid"), 70, "二级可分", "SUM")
                });
            }
            foreach (DbObject row in dbsize)
            {
                i++;
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100012 + i, "sjkf" + row.GetString("sizeid"), row.GetString("sizeid"), 70, "实际可分", "SUM")
                });
            }
            fields.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100013 + dbsize.Count * 2, "kf_num", "二级可分", 70,"","SUM"),
                new CloudFieldEntity(100013 + dbsize.Count * 2 + 1, "sjkf_num", "实际可分", 70,"","SUM")
            });
            return fields;
        }

        /// <summary>
        /// Layout for 按款色汇总: style and color columns without region columns; size columns and
        /// totals are numbered as in get_report_fields.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields4()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                new CloudFieldEntity(100006, "styleid", "款式编号", 90,"","COUNT"),
                new CloudFieldEntity(100007, "style_name", "款式名称", 77),
                new CloudFieldEntity(100008, "colorid", "颜色编号", 80),
                new CloudFieldEntity(100009, "color_name", "颜色名称", 77)
            });
            DbArray dbsize = GetSizeFields();
            int i = 0;
            foreach (DbObject row in dbsize)
            {
                i++;
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100012 + i, "kf" + row.GetString("sizeid"), row.GetString("sizeid"), 70, "二级可分", "SUM")
                });
            }
            foreach (DbObject row in dbsize)
            {
                i++;
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100012 + i, "sjkf" + row.GetString("sizeid"), row.GetString("sizeid"), 70, "实际可分", "SUM")
                });
            }
            fields.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100013 + dbsize.Count * 2, "kf_num", "二级可分", 70,"","SUM"),
                new CloudFieldEntity(100013 + dbsize.Count * 2 + 1, "sjkf_num", "实际可分", 70,"","SUM")
            });
            return fields;
        }


        private List<CloudFieldEntity> get_report_fields5()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                new CloudFieldEntity(100002, "depotid", "区域编号", 90),
                new CloudFieldEntity(100003, "depot_name", "区域名称",90),
                new CloudFieldEntity(100004, "dj_price", "价位", 77,"","COUNT"),
                new CloudFieldEntity(100005, "k_num", "数量", 80,"","SUM")
            });

            return fields;
        }

        /// <summary>
        /// The four summary modes shown in the combobox; Query compares the chosen value against
        /// these exact strings, so changing one here needs the same change there.
        /// </summary>
        private DbArray get_filter_dtype()
        {
            DbArray states = new DbArray();
            states.Add(new DbObject("value", "按店铺+款式汇总"));
            states.Add(new DbObject("value", "按店铺+款色汇总"));
            states.Add(new DbObject("value", "按款式汇总"));
            states.Add(new DbObject("value", "按款色汇总"));
            return states;
        }

    }
}
