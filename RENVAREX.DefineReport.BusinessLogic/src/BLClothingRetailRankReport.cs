/*
 * Defines a clothing sales-ranking report and returns its data in one of two ways. In the direct
 * path, GetReport registers the filters and names Query, which chains data-access calls and
 * returns SQL text that reads a pivot table, together with column definitions. In the plugin path,
 * GetReportPlugin registers nearly the same filters plus eight named steps. The caller then
 * invokes QueryPlugin once per step, passing the JSON it got back from the previous step in
 * exec_temptable. Both paths build their column lists from the chosen filter_summary value and a
 * per-area array, adding one sales column and one stock column per area.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 报表功能：销售排行
    /// </summary>
    [ApiAttr("查询货品销售排行报表")]
    public class BLClothingRetailRankReport : BaseBusiness
    {

        #region 查询面板

        /// <summary>
        /// 获取货品销售排行报表定义
        /// </summary>
        [ApiAttr("report.define.clothing.retail.rank.get", "查询货品销售排行报表")]
        public CloudDataEntity GetReport()
        {
            // Data receives the serialized register below; no other property of this entity is set
            // here.
            CloudDataEntity data = new CloudDataEntity();

            DefineReportRegister reg = new DefineReportRegister();
            reg.report_type = EnumDefineReport.OrderSummary;
            // The three AddPower calls list every access entry this report is registered for.
            reg.AddPower(EnumDefinePower.门店店员PDA);
            reg.AddPower(EnumDefinePower.门店后台);
            reg.AddPower(EnumDefinePower.仓库WMS);

            // Only filter_date passes false as the last argument and has no default. The begin
            // date defaults to text for the first day of the current month, while the end date
            // default is the current DateTime value itself. The Select defaults must equal one of
            // the option strings, since the column builders compare those exact strings.
            reg.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.Date, "filter_date", "按日期查询", "查询条件", null, null, false),
                new DefineReportParam(EnumDefineParam.Date, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true),

                new DefineReportParam(EnumDefineParam.Select, "filter_summary", "汇总方式", "默认", "按明细查", get_filter_summary(), true),
                new DefineReportParam(EnumDefineParam.Select, "filter_show", "显示方式", "默认", "按区", get_filter_show(), true),
                new DefineReportParam(EnumDefineParam.Bool, "filter_no_retail", "排除没有销售的行", "查询条件", false, null, true), 
                new DefineReportParam(EnumDefineParam.Bool, "filter_show_allsize", "按明细显示所有尺码", "查询条件", true, null, true),  
                new DefineReportParam(EnumDefineParam.Bool, "filter_zt", "包括在途", "查询条件", true, null, true)  ,
                new DefineReportParam(EnumDefineParam.Bool, "filter_enddate_kc", "截至日期库存", "查询条件", false, null, true) 
                 });

            // This string matches the name of the Query method in this class.
            reg.report_query = "Query";

            data.Data = JsonHelper.ModelToJson(reg);

            return data;
        }

        /// <summary>
        /// Lists the sixteen summary modes. Each literal is compared character for character in
        /// get_report_fields and Plugin_Fields, so editing text here without editing those
        /// comparisons leaves a mode without grouping columns.
        /// </summary>
        private DbArray get_filter_summary()
        {
            DbArray arr = new DbArray();
            arr.Add(new DbObject("value", "按款式查"));
            arr.Add(new DbObject("value", "按款式+颜色查"));
            arr.Add(new DbObject("value", "按明细查"));
            arr.Add(new DbObject("value", "按大类查"));
            arr.Add(new DbObject("value", "按小类查"));
            arr.Add(new DbObject("value", "按品牌查"));
            arr.Add(new DbObject("value", "按年份查"));
            arr.Add(new DbObject("value", "按季节查"));
            arr.Add(new DbObject("value", "按类型查"));
            arr.Add(new DbObject("value", "按布种查"));
            arr.Add(new DbObject("value", "按性别查"));
            arr.Add(new DbObject("value", "按系列查"));
            arr.Add(new DbObject("value", "按款号查"));
            arr.Add(new DbObject("value", "按波段查"));
            arr.Add(new DbObject("value", "按销售类型查"));
            arr.Add(new DbObject("value", "按小类+现价查"));
            return arr;
        }
        /// <summary>
        /// Lists the three display modes; this class only passes the chosen one through self.Params
        /// and never reads it directly.
        /// </summary>
        private DbArray get_filter_show()
        {
            DbArray arr = new DbArray();
            arr.Add(new DbObject("value", "按区"));
            arr.Add(new DbObject("value", "按店"));
            arr.Add(new DbObject("value", "按结算方"));
            return arr;
        }

        #endregion

        /// <summary>
        /// 查询货品销售排行数据
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity data = new CloudDataEntity();

            // The using block disposes the report connection after the chained calls, including
            // when the exception below is thrown.
            using (DbReport db = self.GetDbReport())
            {
                DAClothingRetailRankReport dq = new DAClothingRetailRankReport();
                // Each call's returned string is fed into the next: temp1 goes to the column
                // query, and temp2 goes to the count and the size-group lookup. Both temp1 and
                // temp2 are then passed to the pivot call.
                string temp1 = dq.QueryData_Rises_Main(db, self.Params);
                string temp2 = dq.QueryData_Column(db, self.Params, temp1);
                int num = dq.QueryData_ColumnNumber(db, temp2);
                // A count of zero means there is nothing to pivot, so the request fails with a
                // message about missing sales or stock data instead of returning an empty report.
                if (num > 0)
                {
                    DbArray rises_arr = dq.QuerySizeGroup(db, temp2, self.Params);
                    // MessageInfo carries the column definitions, and Data carries SQL text rather
                    // than rows. The "select * from … as tb" wrapper treats whatever the pivot
                    // call returns as a table source.
                    data.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields(rises_arr));
                    data.Data = "select * from " + dq.QueryData_Rises_Pivot1(db, temp1, temp2, num,self.Params) + " as tb";
                    // Value names xuhao as the key column; it is also the first column defined in
                    // get_report_fields.
                    data.Value = "xuhao";
                }
                else
                    throw new ResultException("没有销售数据或没有库存数据！");
            }

            return data;
        }

        /// <summary>
        /// Builds the columns in a fixed order: the sequence column, the grouping columns for the
        /// chosen mode, the date and price columns, one sales and one stock column per rises_arr
        /// entry, and three totals. For example, "按明细查" matches the style block (7 columns), the
        /// colour block (2) and the size column (1), giving 10 grouping columns after xuhao.
        /// </summary>
        private CustomReportFieldsArray get_report_fields(DbArray rises_arr)
        {
            CustomReportFieldsArray arr = new CustomReportFieldsArray();
            arr.Add(new CustomReportFields("xuhao", "序号", 55, EnumFieldSummany.no, "", ""));
            // filter_summary is re-read for every test. A value that matches none of the options
            // adds no grouping columns, and only the fixed ones follow.
            if (self.Get("filter_summary").Value == "按款式查" ||
                 self.Get("filter_summary").Value == "按款式+颜色查" ||
                 self.Get("filter_summary").Value == "按明细查")
            {
                arr.Add(new CustomReportFields("styleid", "款式编号", 100, EnumFieldSummany.no, "", ""));
                arr.Add(new CustomReportFields("style_name", "款式名称", 120, EnumFieldSummany.no, "", ""));
                arr.Add(new CustomReportFields("st_bd", "款式波段", 110, EnumFieldSummany.no, "", ""));
                arr.Add(new CustomReportFields("st_dl", "款式大类", 110, EnumFieldSummany.no, "", ""));
                arr.Add(new CustomReportFields("st_xl", "款式小类", 110, EnumFieldSummany.no, "", ""));
                arr.Add(new CustomReportFields("st_type", "款式种类", 110, EnumFieldSummany.no, "", ""));
                arr.Add(new CustomReportFields("st_sex", "款式性别", 70, EnumFieldSummany.no, "", ""));
            }
            if (self.Get("filter_summary").Value == "按大类查")
            {
                arr.Add(new CustomReportFields("st_dl", "款式大类", 110, EnumFieldSummany.no, "", ""));
            }
            if (self.Get("filter_summary").Value == "按小类查")
            {
                arr.Add(new CustomReportFields("st_xl", "款式小类", 110, EnumFieldSummany.no, "", ""));
            }
            if (self.Get("filter_summary").Value == "按品牌查")
            {
                arr.Add(new CustomReportFields("brand_name", "品牌", 110, EnumFieldSummany.no, "", ""));
            }
            if (self.Get("filter_summary").Value == "按年份查")
            {
                arr.Add(new CustomReportFields("st_year", "款式年份", 110, EnumFieldSummany.no, "", ""));
            }
            if (self.Get("filter_summary").Value == "按季节查")
            {
                arr.Add(new CustomReportFields("st_month", "款式季节", 110, EnumFieldSummany.no, "", ""));
            }
            if (self.Get("filter_summary").Value == "按类型查")
            {
                arr.Add(new CustomReportFields("st_xz", "类型", 110, EnumFieldSummany.no, "", ""));
            }
            if (self.Get("filter_summary").Value == "按布种查")
            {
                arr.Add(new CustomReportFields("st_cloth", "布种", 110, EnumFieldSummany.no, "", ""));
            }
            if (self.Get("filter_summary").Value == "按性别查")
            {
                arr.Add(new CustomReportFields("st_sex", "性别", 110, EnumFieldSummany.no, "", ""));
            }
            if (self.Get("filter_summary").Value == "按系列查")
            {
                arr.Add(new CustomReportFields("st_type", "系列", 110, EnumFieldSummany.no, "", ""));
            }
            if (self.Get("filter_summary").Value == "按款号查")
            {
                arr.Add(new CustomReportFields("clothingid", "款号", 110, EnumFieldSummany.no, "", ""));
            }
            if (self.Get("filter_summary").Value == "按波段查")
            {
                arr.Add(new CustomReportFields("st_bd", "波段", 110, EnumFieldSummany.no, "", ""));
            }
            if (self.Get("filter_summary").Value == "按销售类型查")
            {
                arr.Add(new CustomReportFields("st_selltype", "销售类型", 110, EnumFieldSummany.no, "", ""));
            }
            if (self.Get("filter_summary").Value == "按小类+现价查")
            {
                arr.Add(new CustomReportFields("st_xl", "小类", 110, EnumFieldSummany.no, "", ""));
                arr.Add(new CustomReportFields("x_price", "现价", 70, EnumFieldSummany.no, "", ""));
            }
            // This test comes after the single-mode blocks, so colour columns always follow the
            // style columns in the two modes that include them.
            if (self.Get("filter_summary").Value == "按款式+颜色查" ||
                self.Get("filter_summary").Value == "按明细查")
            {
                arr.Add(new CustomReportFields("colorid", "颜色编号", 66, EnumFieldSummany.no, "", ""));
                arr.Add(new CustomReportFields("color_name", "颜色名称", 66, EnumFieldSummany.no, "", ""));
            }
            if (self.Get("filter_summary").Value == "按明细查")
            {
                arr.Add(new CustomReportFields("sizeid", "尺码", 66, EnumFieldSummany.no, "", ""));
            }


            // The four date columns and the original price appear in every mode.
            arr.Add(new CustomReportFields("st_dh_date", "上货日期", 130, EnumFieldSummany.no, "", ""));
            arr.Add(new CustomReportFields("last_sell_date", "最后发货日期", 130, EnumFieldSummany.no, "", ""));
            arr.Add(new CustomReportFields("last_retail_date", "最后销售日期", 130, EnumFieldSummany.no, "", ""));
            arr.Add(new CustomReportFields("last_move_date", "最后调出日期", 130, EnumFieldSummany.no, "", ""));
            
            arr.Add(new CustomReportFields("j_price", "原价", 70, EnumFieldSummany.no, "", ""));
            // In "按小类+现价查", x_price was already added with the grouping columns, so it is skipped
            // here and the field name appears only once. The st_selltype test below works the same
            // way for "按销售类型查".
            if (self.Get("filter_summary").Value != "按小类+现价查")
            {
                arr.Add(new CustomReportFields("x_price", "现价", 70, EnumFieldSummany.no, "", ""));
            }
            if (self.Get("filter_summary").Value != "按销售类型查")
            {
                arr.Add(new CustomReportFields("st_selltype", "款式销售类型", 80, EnumFieldSummany.no, "", ""));
            }
            // CompleteColumnFields runs on rises_arr before the loop reads st_area from each
            // entry.
            BLPublicReportRisesFields brr = new BLPublicReportRisesFields();
            brr.CompleteColumnFields(rises_arr);
            foreach (DbObject vo in rises_arr)
            {
                // The suffix is the entry's one-based position. With three entries the fields are
                // retail1/stock1 through retail3/stock3. Each header is the entry's st_area text,
                // then "|", then the label.
                int num = rises_arr.IndexOf(vo) + 1;
                arr.Add(new CustomReportFields("retail" + num, vo.GetString("st_area") + "|销售数量",55, EnumFieldSummany.sum, "", ""));
                arr.Add(new CustomReportFields("stock" + num, vo.GetString("st_area") + "|库存数量", 55, EnumFieldSummany.sum, "", ""));
            }
            // The totals and the central-warehouse stock use sum summaries like the per-area
            // columns, and always come last.
            arr.Add(new CustomReportFields("retail_total", "总销售", 55, EnumFieldSummany.sum, "", ""));
            arr.Add(new CustomReportFields("stock_total", "总库存", 55, EnumFieldSummany.sum, "", ""));
            arr.Add(new CustomReportFields("zc_knums", "总仓库存", 55, EnumFieldSummany.sum, "", ""));
            return arr;
        }

        #region 查询面板


        /// <summary>
        /// 获取货品销售排行报表定义(插件)
        /// </summary>
        [ApiAttr("report.define.clothing.retail.rank.plugin.get", "查询货品销售排行报表(插件)")]
        public CloudDataEntity GetReportPlugin()
        {
            // Differs from GetReport only in dropping filter_date, naming QueryPlugin as the
            // query, and returning the step list in MessageInfo.
            CloudDataEntity data = new CloudDataEntity();

            DefineReportRegister reg = new DefineReportRegister();
            reg.report_type = EnumDefineReport.OrderSummary;
            reg.AddPower(EnumDefinePower.门店店员PDA);
            reg.AddPower(EnumDefinePower.门店后台);
            reg.AddPower(EnumDefinePower.仓库WMS);

            reg.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.Date, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true),

                new DefineReportParam(EnumDefineParam.Select, "filter_summary", "汇总方式", "默认", "按明细查", get_filter_summary(), true),
                new DefineReportParam(EnumDefineParam.Select, "filter_show", "显示方式", "默认", "按区", get_filter_show(), true),
                new DefineReportParam(EnumDefineParam.Bool, "filter_no_retail", "排除没有销售的行", "查询条件", false, null, true), 
                new DefineReportParam(EnumDefineParam.Bool, "filter_show_allsize", "按明细显示所有尺码", "查询条件", true, null, true),  
                new DefineReportParam(EnumDefineParam.Bool, "filter_zt", "包括在途", "查询条件", true, null, true)  ,
                new DefineReportParam(EnumDefineParam.Bool, "filter_enddate_kc", "截至日期库存", "查询条件", false, null, true) 
                 });

            reg.report_query = "QueryPlugin";

            data.Data = JsonHelper.ModelToJson(reg);

            // Each step is "NN,label". QueryPlugin compares these exact strings: steps 01, 04, 05,
            // 06 and 08 have their own handling, while 02, 03 and 07 fall to its else branch and
            // return the carried state unchanged.
            DbArray mi = new DbArray();
            mi.Add(new DbObject("step", "01,创建临时表"));
            mi.Add(new DbObject("step", "02,获取销售数据"));
            mi.Add(new DbObject("step", "03,获取库存数据"));
            mi.Add(new DbObject("step", "04,按条件汇总数据"));
            mi.Add(new DbObject("step", "05,获取交叉字段"));
            mi.Add(new DbObject("step", "06,获取交叉字段数量"));
            mi.Add(new DbObject("step", "07,获取交叉字段汇总"));
            mi.Add(new DbObject("step", "08,交叉数据"));
            data.MessageInfo = JsonHelper.ModelToJson(mi);


            return data;
        }

        /// <summary>
        /// 查询货品销售排行数据(插件)
        /// </summary>
        public CloudDataEntity QueryPlugin()
        {
            // Handles one step per call. State that must survive between steps travels in the
            // exec_temptable JSON, which the caller sends back each time.
            CloudDataEntity data = new CloudDataEntity();

            using (DbReport db = self.GetDbReport())
            {
                DAClothingRetailRankReport dq = new DAClothingRetailRankReport();
                string jsons = self.Get("exec_temptable").Value;
                // tempdata is whatever the previous step returned, so the "number" key written at
                // step 06 is what step 08 reads.
                DbObject tempdata = JsonHelper.JsonToDbObject(jsons);

                // All three data-access calls run on every step, before exec_step is examined. The
                // branch taken only decides which of their results are returned.
                string temp1 = dq.Plugin_InsertTemp(db, self.Params);
                string temp2 = dq.Plugin_QueryData_Rises_Main(db, self.Params);
                string temp3 = dq.Plugin_QueryData_Column(db, self.Params);

                if (self.Get("exec_step").Value == "08,交叉数据")
                {
                    int num = 0;
                    // If tempdata is missing or has no "number" key, num stays 0 and step 08
                    // returns no Data and leaves Tag unset.
                    if (tempdata != null)
                    {
                        if (tempdata.ContainsKey("number"))
                        {
                            num = tempdata.GetInt32("number");
                        }
                    }
                    if (num > 0)
                    {
                        string pivot_table = dq.Plugin_QueryData_Rises_Pivot1(db, num,self.Params); 
                        // The batch selects the first @@ROWCOUNT rows by xuhao, then deletes the
                        // rows with those same xuhao values. In SQL Server, @@ROWCOUNT is the row
                        // count of the statement executed just before it, so the SELECT's batch
                        // size depends on what the caller ran first. The DELETE's subquery then
                        // sees the SELECT's count, which makes repeated executions consume the
                        // pivot table from the front.
                        data.Data = string.Format(@"
SELECT TOP @@ROWCOUNT a.*
FROM {0} a 
ORDER BY a.xuhao

DELETE FROM {0} WHERE xuhao IN(SELECT TOP @@ROWCOUNT a.xuhao FROM {0} a ORDER BY a.xuhao) 
", pivot_table);
                          // Unlike the direct path, the size groups come from the parameters
                          // alone, with no temp-table name passed in.
                          DbArray rises_arr = dq.Plugin_QuerySizeGroup(db ,self.Params);
                        DbObject dbobj = new DbObject();
                        // MessageInfo bundles the pivot table name and the serialized column list.
                        // Tag is set to 1 only on this branch, once the pivot has been produced.
                        dbobj.Set("temptable", pivot_table);
                        dbobj.Set("cols", JsonHelper.ModelToJson(this.Plugin_Fields(rises_arr)));
                        data.MessageInfo = JsonHelper.ModelToJson(dbobj);
                        data.Tag = 1;
                    }
                }
                else if (self.Get("exec_step").Value == "01,创建临时表")
                {
                    // Step 01 starts a fresh state object holding only temp1 and ignores any
                    // incoming exec_temptable.
                    DbObject mi = new DbObject();
                    mi.Add("temp1", temp1);
                    data.Data = JsonHelper.ModelToJson(mi);
                }
                else
                {
                    // The three tests below are independent, and each adds to the carried state.
                    // Step 06 stores the column count that step 08 later needs.
                    if (self.Get("exec_step").Value == "06,获取交叉字段数量")
                    {
                        tempdata.Set("number", dq.Plugin_QueryData_ColumnNumber(db, self.Params));
                    }
                    if (self.Get("exec_step").Value == "04,按条件汇总数据")
                    {
                        // Step 04 overwrites the temp1 key with the result of the main query, so
                        // later steps see that value under temp1.
                        tempdata.Set("temp1", temp2);
                    }
                    if (self.Get("exec_step").Value == "05,获取交叉字段")
                    {
                        // Step 05 uses Add rather than Set to store the column query's result
                        // under temp2.
                        tempdata.Add("temp2", temp3);
                    }
                    
                    // The possibly updated state is serialized back for the caller to return at
                    // the next step.
                    data.Data = JsonHelper.ModelToJson(tempdata);
                }

                // Every step, including step 01, reports xuhao as the key column.
                data.Value = "xuhao";
            }

            return data;
        }

        /// <summary>
        /// Mirrors get_report_fields but produces CloudFieldEntity items with numeric ids starting
        /// at 1001. It also passes the area as a separate argument instead of embedding it in the
        /// header text. Ids 1012 and 1021 appear in two places each, but in branches whose modes
        /// exclude one another, so within one mode each appears once.
        /// </summary>
        public List<CloudFieldEntity> Plugin_Fields(DbArray rises_arr)
        {
            List<CloudFieldEntity> arr = new List<CloudFieldEntity>();
            arr.Add(new CloudFieldEntity(1001, "xuhao", "序号", 60));
            // The mode tests and their order match get_report_fields, so both paths list the same
            // field names in the same order.
            if (self.Get("filter_summary").Value == "按款式查" ||
                 self.Get("filter_summary").Value == "按款式+颜色查" ||
                 self.Get("filter_summary").Value == "按明细查")
            {
                arr.Add(new CloudFieldEntity(1002, "styleid", "款式编号", 100));
                arr.Add(new CloudFieldEntity(1003, "style_name", "款式名称", 120));
                arr.Add(new CloudFieldEntity(1004, "st_bd", "款式波段", 110));
                arr.Add(new CloudFieldEntity(1005, "st_dl", "款式大类", 110));
                arr.Add(new CloudFieldEntity(1006, "st_xl", "款式小类", 110));
                arr.Add(new CloudFieldEntity(1007, "st_type", "款式种类", 110));
                arr.Add(new CloudFieldEntity(1008, "st_sex", "款式性别", 70));
            }
            if (self.Get("filter_summary").Value == "按大类查")
            {
                arr.Add(new CloudFieldEntity(1009, "st_dl", "款式大类", 110));
            }
            if (self.Get("filter_summary").Value == "按小类查")
            {
                arr.Add(new CloudFieldEntity(1010, "st_xl", "款式小类", 110));
            }
            if (self.Get("filter_summary").Value == "按品牌查")
            {
                arr.Add(new CloudFieldEntity(1011, "brand_name", "品牌", 110));
            }
            if (self.Get("filter_summary").Value == "按年份查")
            {
                arr.Add(new CloudFieldEntity(1012, "st_year", "款式年份", 110));
            }
            if (self.Get("filter_summary").Value == "按季节查")
            {
                arr.Add(new CloudFieldEntity(1012, "st_month", "款式季节", 110));
            }
            if (self.Get("filter_summary").Value == "按类型查")
            {
                arr.Add(new CloudFieldEntity(1013, "st_xz", "类型", 110));
            }
            if (self.Get("filter_summary").Value == "按布种查")
            {
                arr.Add(new CloudFieldEntity(1014, "st_cloth", "布种", 110));
            }
            if (self.Get("filter_summary").Value == "按性别查")
            {
                arr.Add(new CloudFieldEntity(1015, "st_sex", "性别", 110));
            }
            if (self.Get("filter_summary").Value == "按系列查")
            {
                arr.Add(new CloudFieldEntity(1016, "st_type", "系列", 110));
            }
            if (self.Get("filter_summary").Value == "按款号查")
            {
                arr.Add(new CloudFieldEntity(1017, "clothingid", "款号", 110));
            }
            if (self.Get("filter_summary").Value == "按波段查")
            {
                arr.Add(new CloudFieldEntity(1018, "st_bd", "波段", 110));
            }
            if (self.Get("filter_summary").Value == "按销售类型查")
            {
                arr.Add(new CloudFieldEntity(1019, "st_selltype", "销售类型", 110));
            }
            if (self.Get("filter_summary").Value == "按小类+现价查")
            {
                arr.Add(new CloudFieldEntity(1020, "st_xl", "小类", 110));
                arr.Add(new CloudFieldEntity(1021, "x_price", "现价", 110));
            }
            if (self.Get("filter_summary").Value == "按款式+颜色查" ||
                       self.Get("filter_summary").Value == "按明细查")
            {
                arr.Add(new CloudFieldEntity(1021, "colorid", "颜色编号", 70));
                arr.Add(new CloudFieldEntity(1022, "color_name", "颜色名称", 70));
            }
            if (self.Get("filter_summary").Value == "按明细查")
            {
                arr.Add(new CloudFieldEntity(1023, "sizeid", "尺码", 70));
            }
            arr.Add(new CloudFieldEntity(1024, "st_dh_date", "上货日期", 130));
            arr.Add(new CloudFieldEntity(1025, "last_sell_date", "最后发货日期", 130));
            arr.Add(new CloudFieldEntity(1026, "last_retail_date", "最后销售日期", 130));
            arr.Add(new CloudFieldEntity(1027, "last_move_date", "最后调出日期", 130));
            arr.Add(new CloudFieldEntity(1028, "j_price", "原价", 70));
            if (self.Get("filter_summary").Value != "按小类+现价查")
            {
                arr.Add(new CloudFieldEntity(1029, "x_price", "现价", 70));
            }
            if (self.Get("filter_summary").Value != "按销售类型查")
            {
                arr.Add(new CloudFieldEntity(1030, "st_selltype", "款式销售类型", 80));
            }

            BLPublicReportRisesFields brr = new BLPublicReportRisesFields();
            brr.CompleteColumnFields(rises_arr);
            // Both columns of an area share the id 1030 plus the area's one-based position, and
            // the area's st_area value goes in the group argument. The st_selltype column already
            // holds 1030, and the first area starts at 1031.
            foreach (DbObject vo in rises_arr)
            {
                int num = rises_arr.IndexOf(vo) + 1;
                arr.Add(new CloudFieldEntity(1030 + num, "retail" + num, "销售数量", 80, vo.GetString("st_area"), "SUM"));
                arr.Add(new CloudFieldEntity(1030 + num, "stock" + num, "库存数量", 80, vo.GetString("st_area"), "SUM"));
            }
            // The totals continue after the last area. With three areas the pairs use 1031 to
            // 1033, and the three totals get 1034, 1035 and 1036.
            arr.Add(new CloudFieldEntity(1030 + rises_arr.Count + 1, "retail_total", "总销售", 60, "", "SUM"));
            arr.Add(new CloudFieldEntity(1030 + rises_arr.Count + 2, "stock_total", "总库存", 60, "", "SUM"));
            arr.Add(new CloudFieldEntity(1030 + rises_arr.Count + 3, "zc_knums", "总仓库存", 60, "", "SUM"));
            return arr;
        }
        #endregion
    }
}
