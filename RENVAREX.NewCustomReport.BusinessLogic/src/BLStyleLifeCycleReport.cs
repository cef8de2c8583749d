/*
 * Defines a style lifecycle report through two calls. GetReport returns a JSON registration with a
 * date range, query and export rights, a summary-mode filter and six checkbox filters, and it
 * names Query as the result call. Query asks the data layer for a data source built from the
 * report object and self.Params, then prefixes it with "select * from". Query also attaches column
 * definitions from get_report_fields, which reads the same filter values through self.Get. The
 * summary-mode strings in get_filter_dtype must match, character for character, the strings
 * compared in get_report_fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    /// <summary>
    /// 款式生命周期表
    /// </summary>
    [ApiAttr("款式生命周期表")]
    public class BLStyleLifeCycleReport : BaseBusiness
    {
        /// <summary>
        /// 款式生命周期报表
        /// </summary>
        [ApiAttr("report.newcustom.style.lifecycle.get", "款式生命周期报表")]
        public CloudDataEntity GetReport()
        {
            // Only Data is filled here; Query also sets MessageInfo and Value.
            CloudDataEntity result = new CloudDataEntity();
            //报表登记单数据集
            DefineReportRegister register = new DefineReportRegister(); //报表登记单
            // The begin-date default is built as text for the first day of the current month,
            // while the end-date default is the current DateTime itself, so both defaults are
            // computed anew on each call.
            register.report_type = EnumDefineReport.begdate_enddate;
            // The registration grants only the query and export rights.
            register.AddPower(EnumDefinePower.查询);
            register.AddPower(EnumDefinePower.导出);
            //筛选项
            register.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.date,"filter_begdate","开始日期","查询条件",DateTime.Now.ToString("yyyy-MM-01"),null,true),
                new DefineReportParam(EnumDefineParam.date,"filter_enddate","结束日期","查询条件",DateTime.Now,null,true),
                new DefineReportParam(EnumDefineParam.single, "filter_dtype", "汇总方式", "查询条件", "按款式",get_filter_dtype(),true),      
                new DefineReportParam(EnumDefineParam.boole,"filter_name","名称","默认",false,null,true),
                new DefineReportParam(EnumDefineParam.boole,"filter_year","年份","默认",false,null,true),
                new DefineReportParam(EnumDefineParam.boole,"filter_month","季节","默认",false,null,true),
                new DefineReportParam(EnumDefineParam.boole,"filter_dl","大类","默认",false,null,true),
                new DefineReportParam(EnumDefineParam.boole,"filter_xl","小类","默认",false,null,true),
                new DefineReportParam(EnumDefineParam.boole,"filter_bd","波段","默认",false,null,true)
            });
            // This text must match the Query method's name, since the registration binds the
            // result call by this string.
            register.report_query = "Query";        //结果集绑定interface api
            // GetReport reads no filter values, so its output changes only through the date
            // defaults.
            result.Data = JsonHelper.ModelToJson(register);
            return result;
        }

        /// <summary>
        /// 定义字段
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields()
        {
            // The list is rebuilt on each call from the current filter values. The xuhao column
            // comes first in every mode. If filter_dtype matches none of the twelve compared
            // strings, no grouping column is added, and the list holds only xuhao and the common
            // columns.
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100001, "xuhao", "序号", 50,"", "", true, false, 0)
                });
            //按款式
            if (self.Get("filter_dtype").Value == "按款式" || self.Get("filter_dtype").Value == "按款式+颜色" || self.Get("filter_dtype").Value=="按明细")
            {
                //款式编号
                fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100002, "styleid", "款式编号", 80,"", "", true, false, 0)
                });
                //名称
                if (self.Get("filter_name").ToBool())
                {
                    // Each optional column is appended only when its checkbox filter is true, so
                    // the column order follows the order of these checks.
                    fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100003, "style_name", "款式名称", 80,"", "", true, false, 0)
                });
                }
                //年份
                if (self.Get("filter_year").ToBool())
                {
                    // The checkbox filters are read only inside the style-based block, so they
                    // have no effect in the single-dimension modes. For example, with 按款式+颜色 and
                    // only filter_year and filter_dl true, the columns run xuhao, styleid,
                    // st_year, st_dl, colorid, colorname, and then the common columns.
                    fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100004, "st_year", "款式年份", 80,"", "", true, false, 0)
                });
                }
                //季节
                if (self.Get("filter_month").ToBool())
                {
                    // The season checkbox adds the st_month field under the label 款式季节.
                    fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100005, "st_month", "款式季节", 80,"", "", true, false, 0)
                });
                }
                //大类
                if (self.Get("filter_dl").ToBool())
                {
                    fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100006, "st_dl", "款式大类", 80,"", "", true, false, 0)
                });
                }
                //小类
                if (self.Get("filter_xl").ToBool())
                {
                    fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100007, "st_xl", "款式小类", 80 ,"", "", true, false, 0)
                });
                }
                //波段
                if (self.Get("filter_bd").ToBool()) 
                {
                    // The band checkbox is the last optional column, so when it is set it sits
                    // just before any colour or size columns.
                    fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100008, "st_bd", "款式波段", 80 ,"", "", true, false, 0)
                }); 
                }
                //按款式+颜色
                if (self.Get("filter_dtype").Value == "按款式+颜色")
                {
                    // Colour ids 200001 and 200002 are reused in the 按明细 block, and that is
                    // consistent because the two modes exclude each other.
                    fields.AddRange(new CloudFieldEntity[] { 
                        //颜色
                    new CloudFieldEntity(200001, "colorid", "颜色", 80 ,"", "", true, false, 0),
                        //颜色名称
                    new CloudFieldEntity(200002, "colorname", "颜色名称", 80 ,"", "", true, false, 0)  
                });
                }
                //按明细
                if (self.Get("filter_dtype").Value == "按明细")
                {
                    // The detail mode adds size after colour, so a row there is one style, colour
                    // and size.
                    fields.AddRange(new CloudFieldEntity[] { 
                        //颜色
                    new CloudFieldEntity(200001, "colorid", "颜色", 80 ,"", "", true, false, 0),
                        //颜色名称
                    new CloudFieldEntity(200002, "colorname", "颜色名称", 80 ,"", "", true, false, 0),
                        //尺码
                    new CloudFieldEntity(200003, "sizeid", "尺码", 80 ,"", "", true, false, 0) 
                });
                }
            }
            //按大类
            if (self.Get("filter_dtype").Value == "按大类") 
            {
                // Each single-dimension mode reuses id 100002 for its one grouping column, and at
                // most one of these branches runs.
                fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100002, "st_dl", "大类", 80 ,"", "", true, false, 0)  
                });
            }
            //按小类
            if (self.Get("filter_dtype").Value == "按小类") 
            {
                // Each single-dimension branch compares filter_dtype with an exact string, so any
                // spacing or character change in get_filter_dtype leaves that mode with no
                // grouping column.
                fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100002,"st_xl","小类",80 ,"", "",true, false,0)
                });
            }
            //按品牌
            if (self.Get("filter_dtype").Value == "按品牌") 
            {
                // The brand mode groups by band_name.
                fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100002,"band_name","品牌",80 ,"", "",true, false,0)
                });
            }
            //按年份
            if (self.Get("filter_dtype").Value == "按年份") 
            {
                fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100002,"st_year","年份",80 ,"", "",true, false,0)
                });
            }
            //按季节
            if (self.Get("filter_dtype").Value == "按季节") 
            {
                fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100002,"st_month","季节",80 ,"", "",true, false,0)
                });
            }
            //按类型
            if (self.Get("filter_dtype").Value == "按类型") 
            {
                fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100002,"st_xz","类型",80 ,"", "",true, false,0)
                });
            }
            //按布种
            if (self.Get("filter_dtype").Value == "按布种") 
            {
                fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100002,"st_cloth","布种",80 ,"", "",true, false,0)
                });
            }
            //按性别
            if (self.Get("filter_dtype").Value == "按性别") 
            {
                fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100002,"st_sex","性别",80 ,"", "",true, false,0)
                });
            }
            //按系列（种类）
            if (self.Get("filter_dtype").Value == "按系列（种类）") 
            {
                // This comparison uses full-width parentheses, and it matches the option in
                // get_filter_dtype only because that option uses the same characters.
                fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100002,"st_type","系列（种类）",80 ,"", "",true, false,0)
                });
            }

            // These columns are appended for every mode, after the grouping columns, so the total
            // column order depends on the chosen summary mode.
            fields.AddRange(new CloudFieldEntity[]{
                    //单价
                    new CloudFieldEntity(100009, "j_price", "单价", 80 ,"", "", true, false, 0),  
                    //上货期
                    new CloudFieldEntity(100010, "shdata", "上货期", 80 ,"", "",true, false, 0), 
                        /***** 入库部分 *****/
                    //到货通知数
                    new CloudFieldEntity(100102, "dhtznums", "到货通知", 80 ,"", "SUM",true,false,0), 
                    new CloudFieldEntity(100103, "rknums", "入库数", 80 ,"", "SUM",true,false,0), 
                    new CloudFieldEntity(100011, "wrknums", "未入库", 80 ,"", "SUM",true,false,0), 
                        /***** 售出部分 *****/
                    new CloudFieldEntity(100012, "dtpch", "店铺出货", 80 ,"", "",true,false,0), 
                    new CloudFieldEntity(100013, "ljch", "累计出货", 80 ,"", "SUM",true,false,0), 
                    new CloudFieldEntity(100014, "dtpth", "店铺退货", 80 ,"", "",true,false,0), 
                    new CloudFieldEntity(100015, "ljth", "累计退货", 80 ,"", "SUM",true,false,0), 
                    new CloudFieldEntity(100016, "bdxs", "本段销售", 80 ,"", "SUM",true,false,0),
                    new CloudFieldEntity(100017, "sdxs", "上段销售", 80 ,"", "SUM",true,false,0),
                    new CloudFieldEntity(100018, "ssdxs", "上上段销售", 80 ,"", "SUM",true,false,0),
                    new CloudFieldEntity(100019, "ljxs", "累计销售", 80 ,"", "SUM",true,false,0),
                        /***** 库存部分 *****/
                    new CloudFieldEntity(100020, "dtpkc", "店铺库存", 80 ,"", "SUM",true,false,0),
                    new CloudFieldEntity(100021, "zckc", "总仓库存", 80 ,"", "SUM",true,false,0),
                    new CloudFieldEntity(100022, "dtpzkc", "仓+店库存", 80 ,"", "SUM",true,false,0),
                        /***** 销售分析预计部分 *****/
                    new CloudFieldEntity(100023, "avgxs", "平均每天销售", 80 ,"", "SUM",true,false,0),
                    new CloudFieldEntity(100024, "kxt", "可售天", 80 ,"", "SUM",true,false,0),
                    new CloudFieldEntity(100025, "cxb", "存销比%", 80 ,"", "SUM",true,false,0),
                    new CloudFieldEntity(100026, "rxb", "入销比%", 80 ,"", "SUM",true,false,0)
                });
            // The counts follow from the branches. With 按明细 and all six checkboxes true, the list
            // holds 1 + 1 + 6 + 3 grouping columns plus 20 common columns, which makes 31. Any
            // single-dimension mode gives 1 + 1 + 20 = 22.
            return fields;
        }

        /// <summary>
        /// 筛选项（汇总方式）
        /// </summary>
        /// <returns></returns>
        public DbArray get_filter_dtype()
        {
            // The strings here are the contract for filter_dtype; each has its branch in
            // get_report_fields.
            DbArray array = new DbArray();
            // The default 按款式 that GetReport gives the summary filter is this first value, so the
            // default always selects the style-based branch.
            array.Add(new DbObject("value", "按款式"));
            array.Add(new DbObject("value", "按款式+颜色"));
            // 按明细 is the only mode that adds a size column.
            array.Add(new DbObject("value", "按明细"));
            array.Add(new DbObject("value", "按大类"));
            array.Add(new DbObject("value", "按小类"));
            array.Add(new DbObject("value", "按品牌"));
            array.Add(new DbObject("value", "按年份"));
            array.Add(new DbObject("value", "按季节"));
            array.Add(new DbObject("value", "按类型"));
            array.Add(new DbObject("value", "按布种"));
            array.Add(new DbObject("value", "按性别"));
            // Twelve options are offered, and get_report_fields has a branch for each one. A new
            // option added here without a matching branch would produce only xuhao and the common
            // columns.
            array.Add(new DbObject("value", "按系列（种类）"));
            return array;
        }

        /// <summary>
        /// 查询报表
        /// </summary>
        /// <returns>返回报表数据集</returns>
        public CloudDataEntity Query()
        {
            // The result carries three things: the query text in Data, the column JSON in
            // MessageInfo and the sort field name in Value.
            CloudDataEntity result = new CloudDataEntity();

            // The report object is disposed at the end of this block. All three values placed in
            // result are strings built inside the block, so the returned result does not depend on
            // the report after disposal.
            using (DbReport report = self.GetDbReport())
            {
                // A new data-access object is made on each call. GetStyleLifeCycle receives both
                // the report and the same self.Params that get_report_fields reads. Whatever text
                // it returns is appended directly after the prefix, with no alias or condition
                // added here, so that text must be a complete source expression on its own.
                DAStyleLifeCycleReport da = new DAStyleLifeCycleReport();
                // The data layer must return a FROM-able source whose column names match those
                // defined in get_report_fields for the chosen mode.
                result.Data = "select * from " + da.GetStyleLifeCycle(report, self.Params);
                // The columns are built here from the same filter values passed to the data layer,
                // which keeps the column definitions and the returned columns in the same summary
                // mode.
                result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());  //绑定数据列，提供给调用方显示（MessageInfo,apitest工具单独读取此字段）
                // The sort field is xuhao, the first column added in every mode.
                result.Value = "xuhao";      //排序字段
            }
            // The result is returned after the using block ends.
            return result;
        }
    }
}
