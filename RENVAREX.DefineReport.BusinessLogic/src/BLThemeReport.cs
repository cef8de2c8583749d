/*
 * Registers several fixed reports and answers their queries, one Register and one Query method per
 * report, grouped by region. Each Register method builds a DefineReportRegister with a report
 * type, required powers, filter parameters and usually a column list. It stores that register as
 * JSON in the result's Data, and its report_query string equals the name of the query method in
 * the same region. Each query method has DAThemeReport fill temporary or report tables through one
 * DbReport, then returns SQL text selecting from them in Data, column definitions as JSON in
 * MessageInfo and column names in Value. The column builders read the same filter values the
 * queries use, so a report's columns change with the options the user picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using RENVAREX.DefineReport.DataAccess;
using System.Data;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 报表-销售业务逻辑
    /// </summary>
    [ApiAttr("报表-日销售分析报表")]
    public class BLThemeReport : BaseBusiness
    {
        #region 日销售分析报表
        /// <summary>
        /// 报表-销售业务逻辑
        /// </summary>
        [ApiAttr("report.fixed.daysalesanalysis.report", "日销售分析报表")]
        public CloudDataEntity Register()
        {
            // Builds the daily sales analysis page: a normal report needing both the sales and
            // department powers, a date filter, a begin date defaulting to the first day of the
            // current month (for example "2024-05-01" when today is in May 2024) and an end date
            // defaulting to now.
            CloudDataEntity rt = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            register.report_type = EnumDefineReport.normal;
            register.AddPower(EnumDefinePower.PosWeb_Sales);
            register.AddPower(EnumDefinePower.Pdm_Dept);

            register.AddFilter(new DefineReportParam[] { 
                new DefineReportParam(EnumDefineParam.date, "filter_date", "按日期查询", "查询条件", null),
                new DefineReportParam(EnumDefineParam.datetime, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"),null, true),
                new DefineReportParam(EnumDefineParam.datetime, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null,true),
            });
            // The columns come from GetFilter, which reads no filter values, so this report always
            // shows the same nine columns.
            register.AddFields(GetFilter());
            // This string is the name of the Query method below.
            register.report_query = "Query";
            rt.Data = JsonHelper.ModelToJson(register);
            return rt;
        }

        /// <summary>
        /// Returns a fixed list of nine columns with ids 1001 to 1009 and width 100 except the
        /// share column at 120; only sale_sums and merchant_sums pass the extra arguments "" and
        /// "SUM".
        /// </summary>
        public List<CloudFieldEntity> GetFilter()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(1001,"merchanto_name","一级结算方名称",100),
                new CloudFieldEntity(1002,"style_mbtype","款式目标类别",100),
                new CloudFieldEntity(1003,"sale_sums","销售金额",100,"","SUM"),
                new CloudFieldEntity(1004,"gross_rete","毛利率",100),
                new CloudFieldEntity(1005,"sale_rate","销售金额占比",120),
                new CloudFieldEntity(1006,"0","时间段内销售目标",100),
                new CloudFieldEntity(1007,"merchant_sums","累计销售",100,"","SUM"),
                new CloudFieldEntity(1008,"sale_plan_nums","累计达成率",100),
                new CloudFieldEntity(1009,"kc_turnover_days","库存可周转天数",100),
            });
            return list;
        }

        /// <summary>
        /// Runs the daily sales analysis as a chain of temp-table steps on one DbReport, so every
        /// table stays within the same report scope until the returned SQL is built.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity rt = new CloudDataEntity();
            using (DbReport rep = self.GetDbReport())
            {
                DAThemeReport da = new DAThemeReport();
                string temp1 = self.GetTempTable;//基础数据，当日销售数据，累计销售数据

                // Fills temp1 from the request filters; every later step reads from this table.
                da.GetSaleSums(rep, temp1, this.self.Params);

                string temp2 = self.GetTempTable;//基础数据，分店铺类型聚合的当日销售数据，，汇总销售数据
                // Builds temp2 from temp1 using the same filters; temp2 is the table the final
                // SELECT reads.
                da.GetSaleAnalysisBasicsDase(rep, temp2, temp1, this.self.Params);

                // These three edits run in this fixed order against temp2, the first and last also
                // reading temp1, so each edit sees the rows written by the ones before it.
                da.EditXJSums(rep, temp2, temp1);
                da.EditSaleRate(rep, temp2);
                da.EditZJAndXJ(rep, temp2, temp1);

                // Casts sums, gross_rete and merchant_sums to decimal(18, 2) and returns
                // sale_plan_nums and kc_turnover_days as the constant 0. The sums column is
                // renamed to sale_sums to match the column list, and rows sort by merchanto_name
                // and then style_mbtype, both descending.
                rt.Data = string.Format(@"
SELECT merchanto_name,style_mbtype,CAST(sums AS decimal(18, 2)) sale_sums,CAST(gross_rete AS decimal(18, 2)) gross_rete,
       sale_rate,CAST(merchant_sums AS decimal(18, 2)) merchant_sums,0 sale_plan_nums,0 kc_turnover_days
FROM {0} AS main
ORDER BY merchanto_name DESC,style_mbtype DESC;", temp2);
                // Value lists the two columns that identify a row in this report.
                rt.Value = "merchanto_name,style_mbtype";

            }
            return rt;
        }
        #endregion

        #region 调货前分析
        /// <summary>
        /// 尺码多抬头报表基础数据
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.fixed.moveprocanlysus.report", "调货前分析")]
        public CloudDataEntity MoveProcAnalysisRegister()
        {
            // Registers the pre-transfer analysis as a complex report with only the sales power
            // and one filter, filter_rises_visible, defaulting to false. Unlike the other reports
            // it adds no columns here, because MovePorcAnalysisQuery sends its columns in
            // MessageInfo.
            CloudDataEntity rt = new CloudDataEntity();
            DefineReportRegister item = new DefineReportRegister();
            item.report_type = EnumDefineReport.complex;
            item.AddPower(EnumDefinePower.PosWeb_Sales);
            item.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.date, "filter_rises_visible", "尺码多抬头", "查询条件", false,null,true)
            });
            // Equals the name of MovePorcAnalysisQuery.
            item.report_query = "MovePorcAnalysisQuery";
            rt.Data = JsonHelper.ModelToJson(item);
            return rt;
        }
        /// <summary>
        /// Builds the columns for the single-header layout: 24 fixed product, store and sales
        /// columns, then one column per size from the size group lookup, then a stock subtotal
        /// column.
        /// </summary>
        private CustomReportFieldsArray GetMovePorcAnalysisFilter()
        {
            CustomReportFieldsArray list = new CustomReportFieldsArray();
            DbArray sizeArr = new DbArray();
            using (DbReport rep = this.self.GetDbReport())
            {
                DAThemeReport da = new DAThemeReport();
                // The size list is read inside its own DbReport, which is disposed before the
                // columns are built.
                sizeArr = da.GetSizeGroupOBJ(rep, self.Params).GetArray("list");
            }
            list.AddRange(new CustomReportFields[] {
                    new CustomReportFields("skc", "SKC", 100),
                    new CustomReportFields("style_code", "商品代码", 100),
                    new CustomReportFields("color_code", "颜色代码", 100),
                    new CustomReportFields("color_name", "颜色名称", 100),
                    new CustomReportFields("style_type", "品类", 120),
                    new CustomReportFields("style_sex", "性别", 100),
                    new CustomReportFields("专柜", "专柜", 100),
                    new CustomReportFields("style_dl", "大类", 100),
                    new CustomReportFields("style_xl", "小类", 100),
                    new CustomReportFields("商品系列名称", "商品系列名称", 100),
                    new CustomReportFields("style_name", "商品名称", 100),
                    new CustomReportFields("style_xprice", "吊牌价", 100),
                    new CustomReportFields("brand_name", "品牌", 100),
                    new CustomReportFields("style_month", "货品季节", 100),
                    new CustomReportFields("merchant_name", "渠道名称", 100),
                    new CustomReportFields("depot_name", "店铺名称", 100),
                    new CustomReportFields("in_mindate", "最早到店时间", 100),
                    new CustomReportFields("in_maxdate", "最后到店时间", 100),
                    new CustomReportFields("out_maxdate", "最后离店时间", 100),
                    new CustomReportFields("sale_nums", "总销售数量", 100),
                    new CustomReportFields("twoweek_sellout_rate", "近两周售罄率", 100),
                    new CustomReportFields("twoweek_disc", "近两周平均折扣", 100),
                    new CustomReportFields("dm", "断码", 100),
                    new CustomReportFields("sizes_name", "尺码组", 100),
            });
            // Each size name is used as both the field name and the caption, so the data table
            // must have a column with exactly that name.
            for (int i = 0; i < sizeArr.Count; i++)
            {
                list.Add(new CustomReportFields(sizeArr[i].GetString("size_name"), sizeArr[i].GetString("size_name"), 100));
            }
            string sizeList = string.Empty;
            // Builds an SQL sum expression from the size columns. For sizes S and M the loop gives
            // "ISNULL([S],0)+ISNULL([M],0)+", and each trailing plus is closed by the zt_nums term
            // added next.
            for (int i = 0; i < sizeArr.Count; i++)
            {
                sizeList += string.Format("ISNULL([{0}],0)+", sizeArr[i].GetString("size_name"));
            }
            // The field name of the subtotal is the SQL expression itself, so the SQL that selects
            // it must have a source aliased U with a zt_nums column. With no sizes the expression
            // is only ISNULL(U.zt_nums,0).
            list.Add(new CustomReportFields(sizeList + "ISNULL(U.zt_nums,0)", "库存小计", 100));
            return list;
        }
        /// <summary>
        /// 尺码多报表
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity MovePorcAnalysisQuery()
        {
            // Chooses between two layouts by the filter_rises_visible value. The comparison is an
            // exact, case-sensitive match on "True", so any other text takes the single-header
            // branch.
            CloudDataEntity rt = new CloudDataEntity();
            using (DbReport rep = self.GetDbReport())
            {
                DAThemeReport da = new DAThemeReport();
                if (self.Params.Get("filter_rises_visible").Value == "True")
                {
                    // Multi-header branch: builds the main table and then a size group table from
                    // it. QueryData_SizeNumber returns a count, and only a count above zero lets
                    // the report continue.
                    string temp1 = da.GetMoveProcAnalysisMain(rep, Params);
                    string tmp1 = da.GetMoveSizegroup(rep, Params, temp1);
                    int max = da.QueryData_SizeNumber(rep, tmp1);
                    if(max>0)
                    {
                        // The columns are built by get_report_fields1, which opens a second
                        // DbReport while rep is still open.
                        rt.MessageInfo = JsonHelper.ModelToJson(get_report_fields1(temp1));
                        // Data selects from the pivot table that QueryData_Rises_Pivot builds from
                        // the main table, the size group table and the count.
                        rt.Data = "select * from " + da.QueryData_Rises_Pivot(rep, temp1, tmp1, max, self.Params) + " as tb";
                        rt.Value = "";
                    }
                    else
                    {
                        // A count of zero or less stops the request with a ResultException instead
                        // of returning an empty report.
                        throw new ResultException("没有销售数据或没有库存数据！");
                    }
                }
                else
                {
                    // Single-header branch: the columns come from GetMovePorcAnalysisFilter and
                    // the rows from the table that GetMoveProcAnalysisReport builds.
                    rt.MessageInfo = JsonHelper.ModelToJson(GetMovePorcAnalysisFilter());
                    rt.Data = string.Format("select * from {0}", da.GetMoveProcAnalysisReport(rep, self.Params));
                }
            }
            return rt;
        }

        /// <summary>
        /// Builds the multi-header columns: the same 24 fixed columns as the single-header layout,
        /// then one stock column per size slot. Each stock caption lists, separated by "|", the
        /// size id that every product code has in that slot.
        /// </summary>
        private CustomReportFieldsArray get_report_fields1(string temp1)
        {
            CustomReportFieldsArray rt = new CustomReportFieldsArray();
            rt.AddRange(new CustomReportFields[] {
                    new CustomReportFields("skc", "SKC", 100),
                    new CustomReportFields("style_code", "商品代码", 100),
                    new CustomReportFields("color_code", "颜色代码", 100),
                    new CustomReportFields("color_name", "颜色名称", 100),
                    new CustomReportFields("style_type", "品类", 120),
                    new CustomReportFields("style_sex", "性别", 100),
                    new CustomReportFields("专柜", "专柜", 100),
                    new CustomReportFields("style_dl", "大类", 100),
                    new CustomReportFields("style_xl", "小类", 100),
                    new CustomReportFields("商品系列名称", "商品系列名称", 100),
                    new CustomReportFields("style_name", "商品名称", 100),
                    new CustomReportFields("style_xprice", "吊牌价", 100),
                    new CustomReportFields("brand_name", "品牌", 100),
                    new CustomReportFields("style_month", "货品季节", 100),
                    new CustomReportFields("merchant_name", "渠道名称", 100),
                    new CustomReportFields("depot_name", "店铺名称", 100),
                    new CustomReportFields("in_mindate", "最早到店时间", 100),
                    new CustomReportFields("in_maxdate", "最后到店时间", 100),
                    new CustomReportFields("out_maxdate", "最后离店时间", 100),
                    new CustomReportFields("sale_nums", "总销售数量", 100),
                    new CustomReportFields("twoweek_sellout_rate", "近两周售罄率", 100),
                    new CustomReportFields("twoweek_disc", "近两周平均折扣", 100),
                    new CustomReportFields("dm", "断码", 100),
                    new CustomReportFields("sizes_name", "尺码组", 100),
            });
            DAThemeReport da = new DAThemeReport();
            DbArray arr = null;

            using (DbReport rep = self.GetDbReport())
            {
                // Each returned row has code, name, sizeid and sizegroup; this overload takes the
                // main table name and returns rows, not a table name.
                arr = da.GetMoveSizegroup(rep, temp1, Params);
            }

            // Groups the rows by code and counts the rows for each code.
            var group = (from s in arr group s by s.GetString("code") into g select new { code = g.Max(item => item.GetString("code")), name = g.Max(item => item.GetString("name")), sizecodegroup = g.Max(item => item.GetString("sizegroup")), cn = g.Count() }).ToArray();

            // tnum is the largest row count of any code. Max throws on an empty sequence;
            // MovePorcAnalysisQuery calls this method only after QueryData_SizeNumber returned
            // more than zero.
            int tnum = group.Select(c => c.cn).Max();

            // Pads every code to tnum rows so each slot has one row per code. A code with 3 rows
            // when tnum is 5 gets blank rows with sizegroup size4 and size5, numbered on from its
            // own row count, and an empty sizeid.
            foreach (var item in group)
            {
                int cn = item.cn;
                int dif = tnum - cn;

                for (int i = 0; i < dif; i++)
                {
                    cn++;
                    DbObject blank_row = new DbObject();
                    blank_row.Add("code", item.code);
                    blank_row.Add("name", item.name);
                    blank_row.Add("sizeid", "");
                    blank_row.Add("sizegroup", "size" + cn);
                    arr.Add(blank_row);
                }
            }



            // Collects the distinct sizegroup values. GroupBy keeps the order in which each value
            // first appears, so slots that exist only through padding rows come after the others.
            var list = arr.GroupBy(v => v.GetString("sizegroup")).Select(g => new { sizegroup = g.Key }).ToArray();
            foreach (var obj in list)
            {
                // For one slot, takes the size id of each code in code order, so the caption lists
                // the codes in the same order for every slot.
                var columns = (from prop in arr.Where(v => v.GetString("sizegroup") == obj.sizegroup)
                               select new { code = prop.GetString("code"), sizeid = prop.GetString("sizeid") }).OrderBy(p => p.code).Select(p => new { p.sizeid }).ToArray();
                string cols = "";
                foreach (var item in columns)
                {
                    // A padding row adds "| " so its place in the caption is kept even though it
                    // has no size.
                    if (item.sizeid == "")
                    {
                        cols += "| ";
                    }
                    else
                    {
                        cols += "|" + item.sizeid;
                    }
                }
                // Drops the first four characters of the slot name, so "size3" becomes the field
                // stock3. A slot name shorter than four characters makes Substring throw.
                string field_name = "stock" + obj.sizegroup.Substring(4, obj.sizegroup.Length - 4);
                // For example, slot size1 with size ids 36 and 38 for two codes gives the caption
                // 库存数量|36|38 at width 70.
                rt.AddRange(new CustomReportFields[] { new CustomReportFields(field_name, "库存数量" + cols, 70) });
            }
            return rt;
        }
        #endregion

        #region 客单及同环比分析
        /// <summary>
        /// 客单及同环比分析 页面数据
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.fixed.kdprocanlysis.report", "客单及同环比分析")]
        public CloudDataEntity KDAnalysisRegister()
        {
            // Registers the customer order and comparison analysis. Shop users get only the
            // department power and the three date filters, while other users also get the sales
            // power and the value and summary list filters.
            CloudDataEntity rt = new CloudDataEntity();
            DefineReportRegister item = new DefineReportRegister();
            item.report_type = EnumDefineReport.report;
            if (self.Params.UserType != EnumUserType.shop)
            {
                item.AddPower(EnumDefinePower.PosWeb_Sales);
            }
            item.AddPower(EnumDefinePower.Pdm_Dept);
            item.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.date, "filter_date", "按日期查询", "查询条件",null),
                new DefineReportParam(EnumDefineParam.datetime, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"),null,true),
                new DefineReportParam(EnumDefineParam.datetime, "filter_enddate", "结束日期", "查询条件", DateTime.Now,null,true)
            });
            if (self.Params.UserType != EnumUserType.shop)
            {
                // Both list filters default to the first entry of their option lists; the query
                // for shop users replaces the summary choice, which is why the list is not offered
                // to them.
                item.AddFilter(new DefineReportParam[]{
                    new DefineReportParam(EnumDefineParam.list, "filter_dtype", "取值（店铺汇总生效）", "查询条件", "款式计划成本",get_filter_dtype(),true),
                    new DefineReportParam(EnumDefineParam.list, "filter_sumstype", "汇总方式", "查询条件", "按店铺汇总",get_filter_sumstype(),true)
                });
            }
            // The columns are built now from the current filter values and built again from the
            // request values in KDPorcAnalysisQuery.
            item.AddFields(GetKDPorcAnalysisFilter());
            item.report_query = "KDPorcAnalysisQuery";
            rt.Data = JsonHelper.ModelToJson(item);
            return rt;
        }
        /// <summary>
        /// 客单及同环比分析 报表动态列
        /// </summary>
        /// <returns></returns>
        public List<CloudFieldEntity> GetKDPorcAnalysisFilter()
        {
            // Builds the columns from filter_sumstype and filter_dtype. It adds a row number, an
            // optional date or sales type column, store columns and the current-period measures.
            // Under 按店铺汇总 it also adds cost and gross columns, then the period-over-period and
            // year-over-year blocks. The three measure blocks use ids 100xxx, 101xxx and 102xxx
            // with the same last digits for the same measure.
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.Add(new CloudFieldEntity(99999,"xuhao","序号",100));
            // The date column is added only for 按天+店铺汇总 and the sales type column only for
            // 按销售类型+店铺汇总; the plain store summary adds neither.
            if (self.Get("filter_sumstype").Value == "按天+店铺汇总")
            {
                list.Add(new CloudFieldEntity(100000, "sure_date", "日期", 100));
            }
            if (self.Get("filter_sumstype").Value == "按销售类型+店铺汇总")
            {
                list.Add(new CloudFieldEntity(100000, "selltype", "销售类型", 100));
            }
            list.Add(new CloudFieldEntity(100000, "merchanto_name", "分区", 100));
            list.Add(new CloudFieldEntity(100001, "depot_province", "省份", 100));
            list.Add(new CloudFieldEntity(100002, "depot_supervision", "督导", 100));
            list.Add(new CloudFieldEntity(100003, "depot_code", "店铺编号", 100));
            list.Add(new CloudFieldEntity(100004, "depot_name", "店铺名称", 100));
            list.Add(new CloudFieldEntity(100010, "bq_sale_nums", "销售数量", 100, "本期", "SUM"));
            list.Add(new CloudFieldEntity(100011, "bq_sale_sums", "销售金额", 100, "本期", "SUM"));
            list.Add(new CloudFieldEntity(100012, "bq_receipts", "单数", 100, "本期", "SUM"));
            list.Add(new CloudFieldEntity(100013, "bq_customer_price", "客单价", 100, "本期", "AVG"));
            list.Add(new CloudFieldEntity(100014, "bq_joint_rate", "连带率", 100, "本期", "AVG"));

            // Cost and gross columns exist only under 按店铺汇总, even for the current period; the
            // other summary types get only quantity, amount, order count, customer price and joint
            // rate.
            if (self.Get("filter_sumstype").Value == "按店铺汇总")
            {
                // filter_dtype picks one of three pairs of cost and gross fields with the prefixes
                // styh, styj and retail. A value matching none of the three adds no cost columns.
                if (self.Get("filter_dtype").Value == "款式计划成本")
                {
                    list.Add(new CloudFieldEntity(100015, "bq_styhcost_sums", "款式成本额", 100, "本期", "SUM"));
                    list.Add(new CloudFieldEntity(100016, "bq_styhgross_sums", "毛利额", 100, "本期", "SUM"));
                }
                if (self.Get("filter_dtype").Value == "款式实际成本")
                {
                    list.Add(new CloudFieldEntity(100017, "bq_styjcost_sums", "款式成本额", 100, "本期", "SUM"));
                    list.Add(new CloudFieldEntity(100018, "bq_styjgross_sums", "毛利额", 100, "本期", "SUM"));
                }
                if (self.Get("filter_dtype").Value == "单据实际成本")
                {
                    list.Add(new CloudFieldEntity(100019, "bq_retailjcost_sums", "款式成本额", 100, "本期", "SUM"));
                    list.Add(new CloudFieldEntity(100020, "bq_retailgross_sums", "毛利额", 100, "本期", "SUM"));
                }
                // Columns in this block are captioned 时间段环比 and follow the same five-measure and
                // cost-pair pattern as the current period.
                list.Add(new CloudFieldEntity(101010, "hb_sale_nums", "销售数量", 100, "时间段环比", "SUM"));
                list.Add(new CloudFieldEntity(101011, "hb_sale_sums", "销售金额", 100, "时间段环比", "SUM"));
                list.Add(new CloudFieldEntity(101012, "hb_receipts", "单数", 100, "时间段环比", "SUM"));
                list.Add(new CloudFieldEntity(101013, "hb_customer_price", "客单价", 100, "时间段环比", "AVG"));
                list.Add(new CloudFieldEntity(101014, "hb_joint_rate", "连带率", 100, "时间段环比", "AVG"));
                if (self.Get("filter_dtype").Value == "款式计划成本")
                {
                    list.Add(new CloudFieldEntity(101015, "hb_styhcost_sums", "款式成本额", 100, "时间段环比", "SUM"));
                    list.Add(new CloudFieldEntity(101016, "hb_styhgross_sums", "毛利额", 100, "时间段环比", "SUM"));
                }
                if (self.Get("filter_dtype").Value == "款式实际成本")
                {
                    list.Add(new CloudFieldEntity(101017, "hb_styjcost_sums", "款式成本额", 100, "时间段环比", "SUM"));
                    list.Add(new CloudFieldEntity(101018, "hb_styjgross_sums", "毛利额", 100, "时间段环比", "SUM"));
                }
                if (self.Get("filter_dtype").Value == "单据实际成本")
                {
                    list.Add(new CloudFieldEntity(101019, "hb_retailjcost_sums", "款式成本额", 100, "时间段环比", "SUM"));
                    list.Add(new CloudFieldEntity(101020, "hb_retailgross_sums", "毛利额", 100, "时间段环比", "SUM"));
                }
                // Columns in this block are captioned 同比 and follow the same pattern again.
                list.Add(new CloudFieldEntity(102010, "tb_sale_nums", "销售数量", 100, "同比", "SUM"));
                list.Add(new CloudFieldEntity(102011, "tb_sale_sums", "销售金额", 100, "同比", "SUM"));
                list.Add(new CloudFieldEntity(102012, "tb_receipts", "单数", 100, "同比", "SUM"));
                list.Add(new CloudFieldEntity(102013, "tb_customer_price", "客单价", 100, "同比", "AVG"));
                list.Add(new CloudFieldEntity(102014, "tb_joint_rate", "连带率", 100, "同比", "AVG"));
                if (self.Get("filter_dtype").Value == "款式计划成本")
                {
                    list.Add(new CloudFieldEntity(102015, "tb_styhcost_sums", "款式成本额", 100, "同比", "SUM"));
                    list.Add(new CloudFieldEntity(102016, "tb_styhgross_sums", "毛利额", 100, "同比", "SUM"));
                }
                if (self.Get("filter_dtype").Value == "款式实际成本")
                {
                    list.Add(new CloudFieldEntity(102017, "tb_styjcost_sums", "款式成本额", 100, "同比", "SUM"));
                    list.Add(new CloudFieldEntity(102018, "tb_styjgross_sums", "毛利额", 100, "同比", "SUM"));
                }
                if (self.Get("filter_dtype").Value == "单据实际成本")
                {
                    list.Add(new CloudFieldEntity(102019, "tb_retailjcost_sums", "款式成本额", 100, "同比", "SUM"));
                    list.Add(new CloudFieldEntity(102020, "tb_retailgross_sums", "毛利额", 100, "同比", "SUM"));
                }
            }
            return list;
        }
        /// <summary>
        /// 客单及同环比分析 报表数据
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity KDPorcAnalysisQuery()
        {
            // Fills one temp table step by step. The steps that run follow the same
            // filter_sumstype test as GetKDPorcAnalysisFilter, so every column in the returned
            // list is filled.
            CloudDataEntity rt = new CloudDataEntity();
            using (DbReport rep = self.GetDbReport())
            {
                DAThemeReport da = new DAThemeReport();
                // For shop users the summary type is set before the table is built and before the
                // columns are generated, so both use 按销售类型+店铺汇总.
                if(self.Params.UserType == EnumUserType.shop)
                {
                    self.Params.Set("filter_sumstype", "按销售类型+店铺汇总");
                }
                string temp1 = self.GetTempTable;
                // Creates the table shape first; every following step writes into temp1 and runs
                // in this order.
                da.GetKDAnalysisTable(rep, temp1, self.Params);
                da.AddBasicData(rep, temp1, self.Params);
                // Current-period steps: quantities and amounts, order count, customer price, joint
                // rate, then gross sums.
                da.AddBasicBQData(rep, temp1, self.Params);
                da.AddBasicBQReceipts(rep, temp1, self.Params);
                da.AddBasicBQCustomerPrice(rep, temp1, self.Params);
                da.AddBasicBQJointRate(rep, temp1, self.Params);
                da.AddBasicBQGrossSums(rep, temp1, self.Params);
                if (self.Get("filter_sumstype").Value == "按店铺汇总")
                {
                    // Period-over-period and then year-over-year steps run only for the store
                    // summary, matching the extra column blocks.
                    da.AddBasicHBData(rep, temp1, self.Params);
                    da.AddBasicHBReceipts(rep, temp1, self.Params);
                    da.AddBasicHBCustomerPrice(rep, temp1, self.Params);
                    da.AddBasicHBJointRate(rep, temp1, self.Params);
                    da.AddBasicHBGrossSums(rep, temp1, self.Params);
                    da.AddBasicTBData(rep, temp1, self.Params);
                    da.AddBasicTBReceipts(rep, temp1, self.Params);
                    da.AddBasicTBCustomerPrice(rep, temp1, self.Params);
                    da.AddBasicTBJointRate(rep, temp1, self.Params);
                    da.AddBasicTBGrossSums(rep, temp1, self.Params);
                }
                rt.Data = string.Format("SELECT * FROM {0} AS a", temp1);
                rt.MessageInfo = JsonHelper.ModelToJson(GetKDPorcAnalysisFilter());
                // Value names the row number column.
                rt.Value = "xuhao";
            }
            return rt;
        }
        /// <summary>
        /// Option list for filter_dtype; the three strings must match the ones compared in
        /// GetKDPorcAnalysisFilter character for character.
        /// </summary>
        private DbArray get_filter_dtype()
        {
            DbArray rt = new DbArray();
            rt.Add(new DbObject("value", "款式计划成本"));
            rt.Add(new DbObject("value", "款式实际成本"));
            rt.Add(new DbObject("value", "单据实际成本"));
            return rt;
        }

        /// <summary>
        /// Option list for filter_sumstype; the strings are compared exactly in
        /// GetKDPorcAnalysisFilter and KDPorcAnalysisQuery, and the third is the value forced for
        /// shop users.
        /// </summary>
        private DbArray get_filter_sumstype()
        {
            DbArray rt = new DbArray();
            rt.Add(new DbObject("value", "按店铺汇总"));
            rt.Add(new DbObject("value", "按天+店铺汇总"));
            rt.Add(new DbObject("value", "按销售类型+店铺汇总"));
            return rt;
        }
        #endregion

        #region 品类数量
        /// <summary>
        /// 获取报表页面
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.fixed.depotstyletyperate.report", "各店部类销售占比")]
        public CloudDataEntity DepotStyleTypeRateRegister()
        {
            // Registers the share of sales by category for each store, with both powers and the
            // usual date filters. Its columns come from a database lookup, so building this page
            // needs a DbReport.
            CloudDataEntity rt = new CloudDataEntity();
            DefineReportRegister item = new DefineReportRegister();
            item.report_type = EnumDefineReport.report;
            item.AddPower(EnumDefinePower.Pdm_Dept);
            item.AddPower(EnumDefinePower.PosWeb_Sales);
            item.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.date, "filter_date", "按日期查询", "查询条件",null),
                new DefineReportParam(EnumDefineParam.datetime, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"),null,true),
                new DefineReportParam(EnumDefineParam.datetime, "filter_enddate", "结束日期", "查询条件", DateTime.Now,null,true)
            });
            item.AddFields(GetDepotStyleTypeRateFilter());
            item.report_query = "DepotStyleTypeRateQuery";
            rt.Data = JsonHelper.ModelToJson(item);
            return rt;
        }

        /// <summary>
        /// Builds the columns from the category list returned by GetPivotFilterAndList. It starts
        /// with seven fixed columns and then adds two columns for each category.
        /// </summary>
        public List<CloudFieldEntity> GetDepotStyleTypeRateFilter()
        {
            using (DbReport rep = this.self.GetDbReport())
            {
                DAThemeReport da = new DAThemeReport();
                DbArray list = da.GetPivotFilterAndList(rep,self.Params).GetArray("list");

                List<CloudFieldEntity> fileds = new List<CloudFieldEntity>();
                fileds.AddRange(new CloudFieldEntity[] { 
                new CloudFieldEntity(100001, "xuhao", "序号", 50),
                new CloudFieldEntity(100002,"merchanto_name","一级结算方名称",100),
                new CloudFieldEntity(100003,"depotid","店铺编号",100),
                new CloudFieldEntity(100004,"depot_name","店铺名称",100),
                new CloudFieldEntity(100005,"sale_sums","销售金额",100),
                new CloudFieldEntity(100006,"depot_plan_sale_sums","店铺目标金额",100),
                new CloudFieldEntity(300001,"wcl","目标完成率(%)",90),
            });
                // A null or empty list leaves only the seven fixed columns.
                if (list != null && list.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        // For categories A and B this adds A with id 100007, A销售额 with id 200001,
                        // B with id 100008 and B销售额 with id 200002. The category name is the field
                        // name, so the table must have columns with those exact names.
                        fileds.Add(new CloudFieldEntity(100007 + i, list[i].GetString("st_type"), list[i].GetString("st_type"), 100, "", "Sum"));
                        fileds.Add(new CloudFieldEntity(200001 + i, list[i].GetString("st_type") + "销售额", list[i].GetString("st_type") + "销售额", 100, "", "Sum"));
                    }
                }

                return fileds;
            }
        }

        /// <summary>
        /// Data is the SELECT over the table CreateDepotStyleType builds. The columns are built
        /// again through GetDepotStyleTypeRateFilter, which opens its own DbReport inside this one.
        /// </summary>
        public CloudDataEntity DepotStyleTypeRateQuery()
        {
            CloudDataEntity rt = new CloudDataEntity();
            using (DbReport rep = this.self.GetDbReport())
            {
                DAThemeReport da = new DAThemeReport();
                rt.Data = " SELECT * FROM  " + da.CreateDepotStyleType(rep, self.Params);
                rt.MessageInfo = JsonHelper.ModelToJson(GetDepotStyleTypeRateFilter());
                rt.Value = "xuhao";
            }
            return rt;
        }

        #endregion

        #region 大类存销比
        /// <summary>
        /// 大类存销比:获取页面
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.fixed.largecategoryentry.report", "大类存销比")]
        public CloudDataEntity largecategoryentryRegister()
        {
             // Registers the stock-to-sales ratio by category with a cost type list and a summary
             // type list, each defaulting to its first option.
             CloudDataEntity rt = new CloudDataEntity();
            DefineReportRegister item = new DefineReportRegister();
            item.report_type = EnumDefineReport.report;
            item.AddPower(EnumDefinePower.PosWeb_Sales);
            item.AddPower(EnumDefinePower.Pdm_Dept);

            item.AddFilter(new DefineReportParam[]
            {
                new DefineReportParam(EnumDefineParam.date, "filter_date", "按日期查询", "查询条件",null),
                new DefineReportParam(EnumDefineParam.datetime, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"),null,true),
                new DefineReportParam(EnumDefineParam.datetime, "filter_enddate", "结束日期", "查询条件", DateTime.Now,null,true),
                new DefineReportParam(EnumDefineParam.list, "filter_costtype", "取值方式", "查询条件", "款式计划成本",largecategoryentryPriceType(),true),
                new DefineReportParam(EnumDefineParam.list, "filter_summarytype","汇总方式","查询条件", "按款式种类",largecategoryentrySummaryType(),true)
                
            });
            item.AddFields(GetlargecategoryentryFilter());
            item.report_query = "largecategoryentryQuery";
            rt.Data = JsonHelper.ModelToJson(item);
            return rt;
        }

        /// <summary>
        /// 获取字段
        /// </summary>
        /// <returns></returns>
        public List<CloudFieldEntity> GetlargecategoryentryFilter()
        {
            // Builds the columns from filter_summarytype and filter_costtype: a row number, then
            // dimension columns for the summary type, then ten measures. Four of the measures
            // depend on the cost type.
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.Add(new CloudFieldEntity(100001000, "xuhao", "序号", 80));
            //根据条件生成列
            if(self.Get("filter_summarytype").Value=="按款式种类")
            {
                list.Add(new CloudFieldEntity(100001001, "style_type", "款式种类", 80));
            }
            else if(self.Get("filter_summarytype").Value=="按一级结算方+款式季节")
            {
                list.Add(new CloudFieldEntity(100001001, "merchanto_name", "一级结算方名称", 80));
                list.Add(new CloudFieldEntity(100001002, "style_month", "款式季节", 80));
            }
            else if(self.Get("filter_summarytype").Value=="按款式季节+款式种类")
            {
                list.Add(new CloudFieldEntity(100001001, "style_month", "款式季节", 80));
                list.Add(new CloudFieldEntity(100001002, "style_type", "款式种类", 80));
            }
            else if(self.Get("filter_summarytype").Value == "按款式种类+款式定位")
            {
                list.Add(new CloudFieldEntity(100001001, "style_type", "款式种类", 80));
                list.Add(new CloudFieldEntity(100001002, "style_pitch", "款式定位", 80));
            }
            else if(self.Get("filter_summarytype").Value == "按店汇总查询")
            {
                list.Add(new CloudFieldEntity(100001001, "merchanto_name", "一级结算方名称", 80));
                list.Add(new CloudFieldEntity(100001002, "depot_code", "店铺编号", 80));
                list.Add(new CloudFieldEntity(100001003, "depot_name", "店铺名称", 80));
            }
            
            list.Add(new CloudFieldEntity(100002001, "sale_nums", "销售数量", 80));
            list.Add(new CloudFieldEntity(100002002, "sale_sums", "销售金额", 80));
            //根据不同的成本，取不同的对应字段
            if(self.Get("filter_costtype").Value=="款式计划成本")
            {
                list.Add(new CloudFieldEntity(100002003, "h_sale_cost_sums", "销售成本金额", 80));
            }
            else if(self.Get("filter_costtype").Value == "款式实际成本")
            {
                list.Add(new CloudFieldEntity(100002003, "j_sale_cost_sums", "销售成本金额", 80));
            }
            else if(self.Get("filter_costtype").Value=="单据实际成本")
            {
                list.Add(new CloudFieldEntity(100002003, "b_sale_cost_sums", "销售成本金额", 80));
            }
            
            list.Add(new CloudFieldEntity(100002004, "stock_nums", "库存数量", 80));
            //根据不同的成本，取不同的对应字段
            if (self.Get("filter_costtype").Value == "款式计划成本")
            {
                list.Add(new CloudFieldEntity(100002005, "h_stock_cost_sums", "库存成本金额", 80));
                list.Add(new CloudFieldEntity(100002006, "h_gross_rate", "毛利率", 80));
            }
            else if (self.Get("filter_costtype").Value == "款式实际成本")
            {
                list.Add(new CloudFieldEntity(100002005, "j_stock_cost_sums", "库存成本金额", 80));
                list.Add(new CloudFieldEntity(100002006, "j_gross_rate", "毛利率", 80));
            }
            else if (self.Get("filter_costtype").Value == "单据实际成本")
            {
                list.Add(new CloudFieldEntity(100002005, "b_stock_cost_sums", "库存成本金额", 80));
                list.Add(new CloudFieldEntity(100002006, "b_gross_rate", "毛利率", 80));
            }
            // Columns follow a fixed order: stock_sale_rate, the stock cost share, sale_sums_rate,
            // then the difference between the sales and stock shares.
            list.Add(new CloudFieldEntity(100002007, "stock_sale_rate", "存销比", 80));
            //根据不同的成本，取不同的对应字段
            if (self.Get("filter_costtype").Value == "款式计划成本")
            {
                list.Add(new CloudFieldEntity(100002008, "h_stock_cost_rate", "库存成本金额占比",100));
            }
            else if (self.Get("filter_costtype").Value == "款式实际成本")
            {
                list.Add(new CloudFieldEntity(100002008, "j_stock_cost_rate", "库存成本金额占比", 100));
            }
            else if (self.Get("filter_costtype").Value == "单据实际成本")
            {
                list.Add(new CloudFieldEntity(100002008, "b_stock_cost_rate", "库存成本金额占比", 100));
            }
            list.Add(new CloudFieldEntity(100002009, "sale_sums_rate", "销售金额占比", 80));
            //根据不同的成本，取不同的对应字段
            if (self.Get("filter_costtype").Value == "款式计划成本")
            {
                list.Add(new CloudFieldEntity(100002010, "h_sale_stock_rate_diff", "销售与库存比例差异",120));
            }
            else if (self.Get("filter_costtype").Value == "款式实际成本")
            {
                list.Add(new CloudFieldEntity(100002010, "j_sale_stock_rate_diff", "销售与库存比例差异", 120));
            }
            else if (self.Get("filter_costtype").Value == "单据实际成本")
            {
                list.Add(new CloudFieldEntity(100002010, "b_sale_stock_rate_diff", "销售与库存比例差异", 120));
            }
            return list;
        }
        /// <summary>
        /// 大类存销比:第一个字段为序号，再动态生成其他字段
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity largecategoryentryQuery()
        {
            // Data is the SELECT over the table GetlargecategoryentryReport builds. MessageInfo
            // carries the column list rebuilt from the request filters, and Value is
            // merchanto_name.
            CloudDataEntity rt = new CloudDataEntity();
            using (DbReport rep = this.self.GetDbReport())
            {
                DAThemeReport da = new DAThemeReport();
                rt.Data = string.Format("SELECT * FROM {0}", da.GetlargecategoryentryReport(rep, self.Params));
                rt.MessageInfo = JsonHelper.ModelToJson(GetlargecategoryentryFilter());
                rt.Value = "merchanto_name";
            }
            return rt;
        }


        /// <summary>
        /// 页面数据
        /// </summary>
        /// <returns></returns>
        private DbArray largecategoryentryPriceType()
        {
            // Option list for filter_costtype; the strings must match those compared in
            // GetlargecategoryentryFilter exactly.
            DbArray rt = new DbArray();
            rt.Add(new DbObject("value", "款式计划成本"));
            rt.Add(new DbObject("value", "款式实际成本"));
            rt.Add(new DbObject("value", "单据实际成本"));
            return rt;
        }

        private DbArray largecategoryentrySummaryType()
        {
            // Option list for filter_summarytype, the five values compared in
            // GetlargecategoryentryFilter; the first is the registered default.
            DbArray rt = new DbArray();
            rt.Add(new DbObject("value", "按款式种类"));
            rt.Add(new DbObject("value", "按一级结算方+款式季节"));
            rt.Add(new DbObject("value","按款式季节+款式种类"));
            rt.Add(new DbObject("value","按款式种类+款式定位"));
            rt.Add(new DbObject("value","按店汇总查询"));
            return rt;
        }
        #endregion
    }
}
