/*
 * Defines a custom gross-margin report in two calls. GetReport registers the report: a begdate
 * power, text filters for start and end date that default to the first of the current month and to
 * today, a grouping choice built by get_filter_group, and the name "Query". Query then opens a
 * report connection and passes the column list from GetColumns and the month list from
 * DAMaolilv.GetMonth into GetMaolv. It returns SQL text that selects from GetMaolv's result. The
 * column layout in MessageInfo comes from get_report_fields and depends on the grouping choice,
 * whose share variant adds a ratio column after most amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;

//毛利率报表

namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLMaolilv: BaseBusiness
    {
        /// <summary>
        /// Returns only the report definition and no data; the definition is serialized to JSON in
        /// Data.
        /// </summary>
        [ApiAttr("report.zaltenix.seachmaolv.get", "查询毛利率报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity data = new CloudDataEntity();
            DefineReportRegister reg = new DefineReportRegister();
            reg.AddPower(EnumDefinePower.begdate);
            // Both dates are Char filters, so they travel as text: for a run on the 17th of a
            // month, the start defaults to that month's 1st and the end to the 17th, each as
            // yyyy-MM-dd. The combobox default 不含占总比 matches the first option from
            // get_filter_group.
            reg.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.Char,"filter_begdate","开始时间","开始时间",DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.Char,"filter_enddate","结束时间","结束时间",DateTime.Now.ToString("yyyy-MM-dd")),
                new DefineReportParam(EnumDefineParam.Combobox,"filter_group","汇总方式","默认","不含占总比",get_filter_group())});
            reg.report_type = EnumDefineReport.customreport;
            // report_query holds "Query", the same name as the public Query method of this class,
            // which produces the data.
            reg.report_query = "Query";

            // The register object is serialized as a whole, power, filters and report type
            // included, into Data.
            data.Data = JsonHelper.ModelToJson<DefineReportRegister>(reg);
            return data;
        }
        /// <summary>
        /// Builds the two grouping options, each a DbObject with a single value key;
        /// get_report_fields compares the chosen value against the second one.
        /// </summary>
        private DbArray get_filter_group()
        {
            DbArray ar = new DbArray();
            // The option text doubles as the compared value, so changing it here changes which
            // layout get_report_fields returns.
            ar.Add(new DbObject("value", "不含占总比"));
            ar.Add(new DbObject("value", "含占总比"));
            return ar;
        }

        #region 基础数据
        /// <summary>
        /// Runs within a DbReport connection and returns SQL text rather than rows, together with a
        /// key column name and a field layout.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity data = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DAMaolilv da = new DAMaolilv();
                // The column list is built before the months are fetched; both go into GetMaolv
                // together with the request parameters.
                DbArray ar = GetColumns();
                // GetTempTable supplies the temp table name that GetMonth receives along with the
                // request parameters.
                string data_qx = self.GetTempTable;
                DbArray month_ar = da.GetMonth(db, self.Params, data_qx);
                // Data holds SQL, not rows: whatever GetMaolv returns is appended after "select *
                // from ", so it has to be something that can follow FROM; for example, a returned
                // #t gives "select * from #t".
                data.Data = "select * from " + da.GetMaolv(db, ar, month_ar, self.Params);
                // Value names xuhao, the column that also heads the field layout as 序号.
                data.Value = "xuhao";
                // The layout is chosen at call time from filter_group and serialized separately
                // into MessageInfo.
                data.MessageInfo = JsonHelper.ModelToJson<CustomReportFieldsArray>(get_report_fields());
            }
            return data;
        }
        /// <summary>
        /// Turns 23 code-to-caption pairs into objects with fieldname and colums keys. The codes
        /// are the summed amount fields of the layout; totals such as zspums, zsfums, zzcums,
        /// othersums and cysums, and the lv share columns, are not in the list. Dictionary.Add
        /// throws ArgumentException on a repeated key, so each code may appear only once.
        /// </summary>
        public DbArray GetColumns()
        {
            DbArray ar = new DbArray();
            Dictionary<string, string> dictionary = new Dictionary<string, string>(); 
            dictionary.Add("spsums","结算收入");
            dictionary.Add("elsesums","其他业务收入");
            dictionary.Add("zzs", "增值税");
            dictionary.Add("jss", "城市维护建设税");
            dictionary.Add("jyf", "教育费附加");
            dictionary.Add("dfjyf", "地方教育费附加");
            dictionary.Add("sds", "企业所得税");
            dictionary.Add("yhs", "印花税");
            dictionary.Add("ppdk", "品牌货款");
            dictionary.Add("djf", "道具费");
            dictionary.Add("zxf", "装修费");
            dictionary.Add("clf", "差旅费");
            dictionary.Add("yf", "运费");
            dictionary.Add("scfy", "商场费用");
            dictionary.Add("hdf", "活动费");
            dictionary.Add("dptysum", "店铺人员工资");
            dictionary.Add("dptysb", "店铺人员社保");
            dictionary.Add("dptwl", "店铺物料");
            dictionary.Add("dptzf", "店铺杂费");
            dictionary.Add("scbzj", "商场保证金");
            dictionary.Add("ppbzj", "品牌保证金");
            dictionary.Add("hpyj", "货品押金");
            dictionary.Add("htbzj", "合同保证金");
            foreach (KeyValuePair<string,string> kv in dictionary)
            {
                DbObject ob = new DbObject();
                ob.Set("fieldname",kv.Key);
                ob.Set("colums",kv.Value);
                ar.Add(ob);
            }
            return ar;
        }

        /// <summary>
        /// Picks between two layouts that share the same leading, other-items and totals blocks;
        /// they differ only in the share columns.
        /// </summary>
        private CustomReportFieldsArray get_report_fields()
        {
            // Exact string comparison: only 含占总比 selects the share layout, and any other value,
            // including the default 不含占总比, falls through to the plain one.
            if (self.Get("filter_group").Value == "含占总比")
            {
                CustomReportFieldsArray ar = new CustomReportFieldsArray();
                // The three leading fields use EnumFieldSummany.none, so no total is requested for
                // the number, store or month.
                ar.AddRange(new CustomReportFields[]{
                                    new CustomReportFields("xuhao", "序号", 55,EnumFieldSummany.none),
                                    new CustomReportFields("depotname", "店铺名称", 140,EnumFieldSummany.none),
                                    new CustomReportFields("st_year", "所属月份", 60,EnumFieldSummany.none)
                                });
                // Captions are written as group|column, so every field in this block starts with
                // 收入项目. Amount fields request a sum, and each lv share field requests none.
                ar.AddRange(new CustomReportFields[]{
                                    new CustomReportFields("spsums", "收入项目|结算收入", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("spsumslv", "收入项目|结算收入占总比", 100,EnumFieldSummany.none),
                                    new CustomReportFields("elsesums", "收入项目|其他业务收入", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("elsesumslv", "收入项目|其他业务收入占总比", 120,EnumFieldSummany.none),
                                    new CustomReportFields("zspums", "收入项目|总收入", 80,EnumFieldSummany.sum)
                                });
                // In this variant the six taxes have no share columns of their own. A single
                // zsfumslv follows the tax total zsfums, while every other expense from ppdk to
                // dptzf is followed by its own lv column.
                ar.AddRange(new CustomReportFields[]{
                                    new CustomReportFields("zzs", "支出项目|增值税", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("jss", "支出项目|城市维护建设税", 100,EnumFieldSummany.sum),
                                    new CustomReportFields("jyf", "支出项目|教育费附加", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("dfjyf", "支出项目|地方教育费附加", 100,EnumFieldSummany.sum),
                                    new CustomReportFields("sds", "支出项目|企业所得税", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("yhs", "支出项目|印花税", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("zsfums", "支出项目|税费合计", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("zsfumslv", "支出项目|税费占总比", 100,EnumFieldSummany.none),
                                    new CustomReportFields("ppdk", "支出项目|品牌货款", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("ppdklv", "支出项目|品牌货款占总比", 100,EnumFieldSummany.none),
                                    new CustomReportFields("djf", "支出项目|道具费", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("djflv", "支出项目|道具费占总比", 100,EnumFieldSummany.none),
                                    new CustomReportFields("zxf", "支出项目|装修费", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("zxflv", "支出项目|装修费占总比", 100,EnumFieldSummany.none),
                                    new CustomReportFields("clf", "支出项目|差旅费", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("clflv", "支出项目|差旅费占总比", 100,EnumFieldSummany.none),
                                    new CustomReportFields("yf", "支出项目|运费", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("yflv", "支出项目|运费占总比", 100,EnumFieldSummany.none),
                                    new CustomReportFields("scfy", "支出项目|商场费用", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("scfylv", "支出项目|商场费用占总比", 100,EnumFieldSummany.none),
                                    new CustomReportFields("hdf", "支出项目|活动费", 100,EnumFieldSummany.sum),
                                    new CustomReportFields("hdflv", "支出项目|活动费占总比", 100,EnumFieldSummany.none),
                                    new CustomReportFields("dptysum", "支出项目|店铺人员工资", 100,EnumFieldSummany.sum),
                                    new CustomReportFields("dptysumlv", "支出项目|店铺人员工资占总比", 120,EnumFieldSummany.none),
                                    new CustomReportFields("dptysb", "支出项目|店铺人员社保", 100,EnumFieldSummany.sum),
                                    new CustomReportFields("dptysblv", "支出项目|店铺人员社保占总比", 120,EnumFieldSummany.none),
                                    new CustomReportFields("dptwl", "支出项目|店铺物料", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("dptwllv", "支出项目|店铺物料占总比", 100,EnumFieldSummany.none),
                                    new CustomReportFields("dptzf", "支出项目|店铺杂费", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("dptzflv", "支出项目|店铺杂费占总比", 100,EnumFieldSummany.none),
                                    new CustomReportFields("zzcums", "支出项目|支出合计(含税费)", 120,EnumFieldSummany.sum)
                                });
                // The trailing comma after the last element is allowed in a C# array initializer
                // and adds no entry.
                ar.AddRange(new CustomReportFields[]{
                                    new CustomReportFields("scbzj", "其他项目|商场保证金", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("ppbzj", "其他项目|品牌保证金", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("hpyj", "其他项目|货品押金", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("htbzj", "其他项目|合同保证金", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("othersums", "其他项目|其他合计", 100,EnumFieldSummany.sum),

                                });
                // zspums and zzcums are already in the income and expense blocks, so each of those
                // field names appears twice in the returned array, once per caption group.
                ar.AddRange(new CustomReportFields[]{
                                    new CustomReportFields("zspums", "总合计|收入总额", 100,EnumFieldSummany.sum),
                                    new CustomReportFields("zzcums", "总合计|支出总额", 100,EnumFieldSummany.sum),
                                    new CustomReportFields("cysums", "总合计|毛利金额", 100,EnumFieldSummany.sum),
                                    new CustomReportFields("cymlv", "总合计|毛利率", 100,EnumFieldSummany.none)
                                });

                return ar;
            }
            else
            {
                // Same blocks and order as the share layout with every lv column left out; cymlv
                // stays because it belongs to the totals block.
                CustomReportFieldsArray ar = new CustomReportFieldsArray();
                ar.AddRange(new CustomReportFields[]{
                                    new CustomReportFields("xuhao", "序号", 55,EnumFieldSummany.none),
                                    new CustomReportFields("depotname", "店铺名称", 140,EnumFieldSummany.none),
                                    new CustomReportFields("st_year", "所属月份", 60,EnumFieldSummany.none)
                                });
                ar.AddRange(new CustomReportFields[]{
                                    new CustomReportFields("spsums", "收入项目|结算收入", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("elsesums", "收入项目|其他业务收入", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("zspums", "收入项目|总收入", 80,EnumFieldSummany.sum)
                                });
                ar.AddRange(new CustomReportFields[]{
                                    new CustomReportFields("zzs", "支出项目|增值税", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("jss", "支出项目|城市维护建设税", 100,EnumFieldSummany.sum),
                                    new CustomReportFields("jyf", "支出项目|教育费附加", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("dfjyf", "支出项目|地方教育费附加", 100,EnumFieldSummany.sum),
                                    new CustomReportFields("sds", "支出项目|企业所得税", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("yhs", "支出项目|印花税", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("zsfums", "支出项目|税费合计", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("ppdk", "支出项目|品牌货款", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("djf", "支出项目|道具费", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("zxf", "支出项目|装修费", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("clf", "支出项目|差旅费", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("yf", "支出项目|运费", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("scfy", "支出项目|商场费用", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("hdf", "支出项目|活动费", 100,EnumFieldSummany.sum),
                                    new CustomReportFields("dptysum", "支出项目|店铺人员工资", 100,EnumFieldSummany.sum),
                                    new CustomReportFields("dptysb", "支出项目|店铺人员社保", 100,EnumFieldSummany.sum),
                                    new CustomReportFields("dptwl", "支出项目|店铺物料", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("dptzf", "支出项目|店铺杂费", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("zzcums", "支出项目|支出合计(含税费)", 120,EnumFieldSummany.sum)
                                });
                ar.AddRange(new CustomReportFields[]{
                                    new CustomReportFields("scbzj", "其他项目|商场保证金", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("ppbzj", "其他项目|品牌保证金", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("hpyj", "其他项目|货品押金", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("htbzj", "其他项目|合同保证金", 80,EnumFieldSummany.sum),
                                    new CustomReportFields("othersums", "其他项目|其他合计", 100,EnumFieldSummany.sum),

                                });
                // Totals block identical to the share layout; cymlv keeps EnumFieldSummany.none
                // like the share columns.
                ar.AddRange(new CustomReportFields[]{
                                    new CustomReportFields("zspums", "总合计|收入总额", 100,EnumFieldSummany.sum),
                                    new CustomReportFields("zzcums", "总合计|支出总额", 100,EnumFieldSummany.sum),
                                    new CustomReportFields("cysums", "总合计|毛利金额", 100,EnumFieldSummany.sum),
                                    new CustomReportFields("cymlv", "总合计|毛利率", 100,EnumFieldSummany.none)
                                });
                return ar;
            }
        }
        #endregion
    }
}
