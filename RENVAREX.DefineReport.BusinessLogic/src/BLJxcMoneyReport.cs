/*
 * Builds a stepped inventory money summary report and its cross-tab drill-downs for the
 * custom-report framework. Register describes the filters, powers and query method, and it lists
 * 35 ordered step names. Query runs once per step and passes the temporary table name along. On
 * the last step it returns paging SQL plus the columns built by getReportFields. GetJxcSub
 * registers a drill-down for a clicked cell, picking one of eleven query methods by fieldid and
 * one of three field sets. Each of those methods reads the clicked row and the grouping option,
 * then calls one data-access method.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// The attribute caption exposes the class as the entry point for the combined inventory money
    /// summary. Every public method takes no arguments. Each one reads its whole input through
    /// self, which is not declared in this class and so comes from BaseBusiness. The request
    /// parameters must therefore be in place before any method runs.
    /// </summary>
    [ApiAttr("自定义报表-进销存综合汇总金额报表")]
    public class BLJxcMoneyReport : Cloud.Public.Entity.BaseBusiness
	{
        /// <summary>
        /// The route in this attribute is the registration endpoint. Register reads no report data.
        /// It returns two JSON texts: the report description in Data and the ordered step list in
        /// MessageInfo.
        /// </summary>
        [ApiAttr("report.define.jxcprice.register", "进销存综合汇总金额报表")]
        public CloudDataEntity Register()
        {
            CloudDataEntity ret = new CloudDataEntity();
            // register collects the whole description and is serialised once, after every power
            // and filter has been added. ModelToJson produces a string, so anything added to
            // register after that call would not reach the caller.
            DefineReportRegister register = new DefineReportRegister();
            // ByBlank is the type for the main summary. The drill-down registration in GetJxcSub
            // uses ByOempay instead.
            register.report_type = EnumDefineReport.ByBlank;
            // Members never get the ByOem power. Every other user type gets it, and all users get
            // ByProxy.
            if (self.Params.UserType != EnumUserType.Member)
            {
                register.AddPower(EnumDefinePower.ByOem);
            }
            register.AddPower(EnumDefinePower.ByProxy);
            // Four filters are declared. The start date defaults to a yyyy-MM-01 string, which is
            // day 01 of the current month. The end date defaults to DateTime.Now itself, not to a
            // string. For example, a request made on the 17th gets a default range from the 1st of
            // that month to the current moment. The two select filters take their option lists
            // from get_filter_dtype and get_money_dtype. Their defaults, 按店铺汇总 and 单据现价金额, are
            // both always present in those lists. money_dtype is the only filter grouped under the
            // 金额取值 caption rather than 查询条件.
            register.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.ByDate, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.ByDate, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.BySelect, "filter_dtype", "汇总方式", "查询条件", "按店铺汇总", get_filter_dtype(), true),
                new DefineReportParam(EnumDefineParam.BySelect, "money_dtype", "金额取值", "金额取值", "单据现价金额", get_money_dtype(), true)
            });
            // This is the method name the framework calls. It must match the Query method in this
            // class.
            register.report_query = "Query";
            // Data carries only the register. The step list travels separately in MessageInfo, so
            // a caller that looks for steps inside Data finds none.
            ret.Data = JsonHelper.ModelToJson(register);
            // The steps run in the listed order. The two-digit prefix keeps them sorted, and the
            // full string is what Query compares against for the first and last step. Steps 01 to
            // 12 are the opening (期初) parts, 13 to 22 are the current period (本期), and 23 to 35
            // are the closing (期末) parts.
            DbArray steps = new DbArray();
            // Query treats this exact text as the start of a run. It returns the freshly built
            // temporary table name only for this step.
            steps.Add("step", "01,期初商品入库");
            steps.Add("step", "02,期初商品退厂");
            steps.Add("step", "03,期初商品发货");
            steps.Add("step", "04,期初发货收货");
            steps.Add("step", "05,期初调拨发货");
            steps.Add("step", "06,期初调拨收货");
            steps.Add("step", "07,期初跨区发货");
            steps.Add("step", "08,期初跨区收货");
            steps.Add("step", "09,期初退货发货");
            steps.Add("step", "10,期初退货收货");
            steps.Add("step", "11,期初店铺销售");
            steps.Add("step", "12,期初盘点差异");
            // Steps 13 to 22 have no 跨区 entries. They follow exactly the order of the ten movement
            // column groups in getReportFields: 入库, 调拨收货, 发货收货, 退货收货, 调拨发货, 发货, 退货发货, 零售, 退厂,
            // 盘点差异.
            steps.Add("step", "13,本期商品入库");
            steps.Add("step", "14,本期调拨收货");
            steps.Add("step", "15,本期发货收货");
            steps.Add("step", "16,本期退货收货");
            steps.Add("step", "17,本期调拨发货");
            steps.Add("step", "18,本期商品发货");
            steps.Add("step", "19,本期退货发货");
            steps.Add("step", "20,本期店铺销售");
            steps.Add("step", "21,本期商品退厂");
            steps.Add("step", "22,本期盘点差异");
            // Step 23 is the only closing step with no matching opening step. Its 在途 wording
            // matches the caption of the qmzt_* columns that the final SQL adds into qmyc_*.
            steps.Add("step", "23,期末在途库存");
            // Steps 24 to 35 repeat the twelve movement kinds of steps 01 to 12 in the same order,
            // with 期末 in place of 期初. For example, 24 pairs with 01 as 商品入库 and 35 pairs with 12
            // as 盘点差异.
            steps.Add("step", "24,期末商品入库");
            steps.Add("step", "25,期末商品退厂");
            steps.Add("step", "26,期末商品发货");
            steps.Add("step", "27,期末发货收货");
            steps.Add("step", "28,期末调拨发货");
            steps.Add("step", "29,期末调拨收货");
            steps.Add("step", "30,期末跨区发货");
            steps.Add("step", "31,期末跨区收货");
            steps.Add("step", "32,期末退货发货");
            steps.Add("step", "33,期末退货收货");
            steps.Add("step", "34,期末店铺销售");
            // Query treats this exact text as the end of a run. It returns the paging SQL and the
            // column layout only for this step, so it must stay last.
            steps.Add("step", "35,期末盘点差异");
            // Query tests only the texts of steps 01 and 35. A middle step can therefore be
            // renamed or reworded without any change in Query, but the first and last strings must
            // stay identical in both places.
            ret.MessageInfo = JsonHelper.ModelToJson(steps);
            return ret;
        }
        /// <summary>
        /// This is the step handler named by report_query in Register. The caller invokes it once
        /// per registered step, and exec_step selects what is returned. Data carries either the
        /// table name or the final SQL. MessageInfo carries the column layout only on the last
        /// step.
        /// </summary>
        public CloudDataEntity Query()
        {
            // ret starts empty. Which of Data, MessageInfo and Tag get filled depends on the
            // branch taken below. The refusal branch fills only Success and MessageInfo.
            CloudDataEntity ret = new CloudDataEntity();
            #region 权限(看不到成本价)
            // This check repeats the permission filtering done in get_money_dtype. money_dtype
            // arrives as a request parameter, so the option list alone does not stop a cost-based
            // value from being sent. Any option whose text contains 成本 is refused when the user
            // has no cost-viewing power. A new cost-based option therefore has to keep 成本 in its
            // text to stay covered.
            if (!self.GetMenuPower.byViewcost)
            {
                // The test is a substring match. It blocks the standalone cost options and every
                // combined "成本+..." option alike.
                if (self.Params.Get("money_dtype").Value.Contains("成本"))
                {
                    // The refusal returns before a report connection is opened or GetData1 runs,
                    // so a refused request builds no temporary table. For example, a user without
                    // cost power who sends 款式计划成本+款式原价金额 stops here, while the same user sending
                    // 款式现价 passes.
                    ret.Success = false;
                    ret.MessageInfo = "权限不足";
                    return ret;
                }
            }
            #endregion
            // Disposing the report connection at the end of the block matters: each step opens its
            // own connection, and the table name is the only state carried between steps.
            using (DbReport db = self.GetDbReport())
            {
                // A fresh data-access object is created on each call. GetData1 receives db
                // together with self.Params, the same parameter set that supplies exec_step,
                // filter_dtype and money_dtype to this class.
                DAJxcMoneyReport dao = new DAJxcMoneyReport();
                // GetData1 runs on every step, including the first and the last. Its return value
                // is used only in the step 01 and step 35 branches. Middle steps report
                // exec_temptable instead.
                var tempTable = dao.GetData1(db, self.Params);
                //最后一步是名细 需要做一些额外的处理
                if (self.Get("exec_step").Value == "35,期末盘点差异")
                {
                    // This is the final step. The SQL reads rows from the temporary table in xuhao
                    // order and then deletes the same leading rows, so the table shrinks by
                    // exactly the rows just returned and running the text again yields the next
                    // block. TOP @@ROWCOUNT takes its count from the statement the caller runs
                    // just before this text, so the SELECT and the DELETE must stay together and
                    // keep the same ORDER BY.
                    ret.Data = string.Format(
@"
SELECT TOP @@ROWCOUNT a.*,
ISNULL(a.qmzt_info_nums,0)+ISNULL(a.qmsc_info_nums,0) as qmyc_info_nums,
ISNULL(a.qmzt_info_cost,0)+ISNULL(a.qmsc_info_cost,0) as qmyc_info_cost,
ISNULL(a.qmzt_info_sums,0)+ISNULL(a.qmsc_info_sums,0) as qmyc_info_sums
FROM {0} a 
ORDER BY a.xuhao

DELETE FROM {0} WHERE xuhao IN(SELECT TOP @@ROWCOUNT a.xuhao FROM {0} a ORDER BY a.xuhao) 
", tempTable);
                    // The caller receives the table name and the column layout together, so it can
                    // keep reading the same table and render the grid. Tag = 1 is set only on this
                    // last-step branch.
                    var model = new DbObject();
                    // model carries two entries. temptable is the same name that was formatted
                    // into the SQL in Data. cols is the column list already serialised to a JSON
                    // string. Because model is serialised again, cols reaches the caller as JSON
                    // text nested inside the MessageInfo JSON and has to be parsed a second time.
                    model.Set("temptable", tempTable);
                    model.Set("cols", JsonHelper.ModelToJson(getReportFields()));
                    ret.MessageInfo = JsonHelper.ModelToJson(model);
                    ret.Tag = 1;
                }
                else if (self.Get("exec_step").Value == "01,期初商品入库")
                {
                    // Step 01 is the only step whose Data comes straight from GetData1 on this
                    // path. The caller has to keep that value and send it back as exec_temptable
                    // on steps 02 to 34, because those steps return exec_temptable unchanged.
                    ret.Data = tempTable;
                }
                else
                {
                    // Steps 02 to 34 come here, and so does any exec_step text that matches
                    // neither the first nor the last step exactly. Data simply echoes
                    // exec_temptable. If the caller sends an empty value, the next step receives
                    // it empty as well.
                    ret.Data = self.Get("exec_temptable").Value;
                }
            }
            return ret;
        }
        //--------------------动态字段计算------------------
        #region Query2字段
        private List<CloudFieldEntity> getReportFields()
        {
            // Columns are appended in display order. The key columns use ids from 10101001 upward,
            // while every value column further down passes 1 as its id. xuhao is the only column
            // passing COUNT. Key columns pass empty strings in that position, and value columns
            // pass SUM.
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(10101001, "xuhao", "序号", 60, "", "COUNT", true, false, 0),
            });
            // Each grouping branch reuses the ids 10101002 onwards for its own key columns. Any
            // filter_dtype value that matches no branch leaves only xuhao ahead of the value
            // columns.
            if (self.Get("filter_dtype").Value == "按店铺汇总")
            {
                // 按店铺汇总 adds two key columns. For example, filter_dtype 按店铺汇总 with money_dtype
                // 单据现价金额 gives 1 + 2 + 29 = 32 columns. The 29 value columns come from the else
                // branch of the money section.
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(10101002, "depotid", "仓店编号", 90, "", "", true, false, 0),
                    new CloudFieldEntity(10101003, "depotname", "仓店名称", 120, "", "", true, false, 0),
                });
            }
            else if (self.Get("filter_dtype").Value == "按款式汇总")
            {
                // The style grouping reuses ids 10101002 and 10101003 for style keys. The same id
                // holds a store column in the branch above, so an id does not identify one field
                // across groupings.
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(10101002, "styleid", "款式编号", 90, "", "", true, false, 0),
                    new CloudFieldEntity(10101003, "stylename","款式名称", 120, "", "", true, false, 0),
                });
            }
            else if (self.Get("filter_dtype").Value == "按款色汇总")
            {
                // 款色 adds colour after style, giving four key columns with ids 10101002 to
                // 10101005.
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(10101002, "styleid", "款式编号", 90, "", "", true, false, 0),
                    new CloudFieldEntity(10101003, "stylename","款式名称", 120, "", "", true, false, 0),
                    new CloudFieldEntity(10101004, "colorid", "颜色编号", 90, "", "", true, false, 0),
                    new CloudFieldEntity(10101005, "colorname","颜色名称", 120, "", "", true, false, 0),
                });
            }
            else if (self.Get("filter_dtype").Value == "按款号汇总")
            {
                // The 款号 grouping has three key columns, ending in clothingid at width 100. The
                // store-plus-款号 branch below gives clothingid width 90.
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(10101002, "styleid", "款式编号", 90, "", "", true, false, 0),
                    new CloudFieldEntity(10101003, "stylename","款式名称", 120, "", "", true, false, 0),
                    new CloudFieldEntity(10101004, "clothingid","款号", 100, "", "", true, false, 0),
                });
            }
            else if (self.Get("filter_dtype").Value == "按店铺+款式汇总")
            {
                // In the combined store groupings, the store keys always come first in column
                // order, ahead of the style keys.
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(10101002, "depotid", "仓店编号", 90, "", "", true, false, 0),
                    new CloudFieldEntity(10101003, "depotname","仓店名称", 120, "", "", true, false, 0),
                    new CloudFieldEntity(10101004, "styleid", "款式编号", 90, "", "", true, false, 0),
                    new CloudFieldEntity(10101005, "stylename","款式名称", 120, "", "", true, false, 0),
                });
            }
            else if (self.Get("filter_dtype").Value == "按店铺+款色汇总")
            {
                // This is the widest key set: six columns with ids 10101002 to 10101007. With a
                // combined money option the grid then has 1 + 6 + 43 = 50 columns.
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(10101002, "depotid", "仓店编号", 90, "", "", true, false, 0),
                    new CloudFieldEntity(10101003, "depotname","仓店名称", 120, "", "", true, false, 0),
                    new CloudFieldEntity(10101004, "styleid", "款式编号", 90, "", "", true, false, 0),
                    new CloudFieldEntity(10101005, "stylename","款式名称", 120, "", "", true, false, 0),
                    new CloudFieldEntity(10101006, "colorid", "颜色编号", 90, "", "", true, false, 0),
                    new CloudFieldEntity(10101007, "colorname","颜色名称", 120, "", "", true, false, 0),
                });
            }
            else if (self.Get("filter_dtype").Value == "按店铺+款号汇总")
            {
                // Store plus 款号 yields five key columns: store number and name, style number and
                // name, then clothingid.
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(10101002, "depotid", "仓店编号", 90, "", "", true, false, 0),
                    new CloudFieldEntity(10101003, "depotname", "仓店名称", 120, "", "", true, false, 0),
                    new CloudFieldEntity(10101004, "styleid", "款式编号", 90, "", "", true, false, 0),
                    new CloudFieldEntity(10101005, "stylename", "款式名称", 120, "", "", true, false, 0),
                    new CloudFieldEntity(10101006, "clothingid", "款号", 90, "", "", true, false, 0),
                });
            }
            else if (self.Get("filter_dtype").Value == "按年份+季节汇总")
            {
                // In this grouping, the column keyed st_month carries the 季节 caption.
                list.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(10101002, "st_year", "年份", 90, "", "", true, false, 0),
                    new CloudFieldEntity(10101003, "st_month", "季节", 90, "", "", true, false, 0),
                });
            }

            // The six combined money options each show three columns per movement: quantity
            // (_nums), cost (_cost) and amount (_sums). Only the captions differ between the
            // branches: 实际/计划/单据 cost paired with 现价/原价 amount. The keys are identical, so the
            // temporary table must supply _cost columns for every combined option.
            if (self.Get("money_dtype").Value == "款式实际成本+款式现价金额")
            {
                // Each combined branch adds 43 value columns. There are three for opening stock
                // and three for each of the ten movements. retail_spsums adds one, and the closing
                // block adds nine. The text argument such as 期初 or 生产入库 is shared by the three
                // columns of one movement.
                list.Add(new CloudFieldEntity(1, "qc_info_nums", "库存", 80, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qc_info_cost", "款式实际成本", 120, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qc_info_sums", "款式现价金额", 120, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_nums", "数量", 80, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_cost", "款式实际成本", 120, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_sums", "款式现价金额", 120, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_nums", "数量", 80, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_cost", "款式实际成本", 120, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_sums", "款式现价金额", 120, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_nums", "数量", 80, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_cost", "款式实际成本", 120, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_sums", "款式现价金额", 120, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_nums", "数量", 80, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_cost", "款式实际成本", 120, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_sums", "款式现价金额", 120, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_nums", "数量", 80, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_cost", "款式实际成本", 120, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_sums", "款式现价金额", 120, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_nums", "数量", 80, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_cost", "款式实际成本", 120, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_sums", "款式现价金额", 120, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_nums", "数量", 80, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_cost", "款式实际成本", 120, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_sums", "款式现价金额", 120, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_nums", "数量", 80, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_cost", "款式实际成本", 120, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_sums", "款式现价金额", 120, "零售", "SUM", true, false, 0));
                // retail_spsums is a single column that appears only under 零售. It has no _nums or
                // _cost partner.
                list.Add(new CloudFieldEntity(1, "retail_spsums", "零售结算金额", 120, "零售", "SUM", true, false, 0));
                // 商品退厂 (key 2) follows retail here. This matches step 21 following step 20 in
                // Register's step list.
                list.Add(new CloudFieldEntity(1, "2_info_nums", "数量", 80, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_cost", "款式实际成本", 120, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_sums", "款式现价金额", 120, "商品退厂", "SUM", true, false, 0));
                // For the stock-take movement the quantity caption is 差异, not 数量. The opening
                // stock quantity likewise uses 库存.
                list.Add(new CloudFieldEntity(1, "13_info_nums", "差异", 80, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_cost", "款式实际成本", 120, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_sums", "款式现价金额", 120, "盘点差异", "SUM", true, false, 0));
                // The closing block has three triples: 在途 (qmzt), 实存 (qmsc) and 应存 (qmyc). Their
                // cost and amount captions gain the matching prefix, and their width is 150
                // instead of the movement columns' 120.
                list.Add(new CloudFieldEntity(1, "qmzt_info_nums", "在途", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_cost", "在途款式实际成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_sums", "在途款式现价金额", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_nums", "实存", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_cost", "实存款式实际成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_sums", "实存款式现价金额", 150, "期末", "SUM", true, false, 0));
                // The qmyc_* keys come from the aliases computed in the final-step SQL, not from
                // the temporary table itself.
                list.Add(new CloudFieldEntity(1, "qmyc_info_nums", "应存", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_cost", "应存款式实际成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_sums", "应存款式现价金额", 150, "期末", "SUM", true, false, 0));
            }
            else if (self.Get("money_dtype").Value == "款式实际成本+款式原价金额")
            {
                // This branch has the same keys and widths as the first combined branch. Only the
                // amount captions change, from 款式现价金额 to 款式原价金额.
                list.Add(new CloudFieldEntity(1, "qc_info_nums", "库存", 80, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qc_info_cost", "款式实际成本", 120, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qc_info_sums", "款式原价金额", 120, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_nums", "数量", 80, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_cost", "款式实际成本", 120, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_sums", "款式原价金额", 120, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_nums", "数量", 80, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_cost", "款式实际成本", 120, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_sums", "款式原价金额", 120, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_nums", "数量", 80, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_cost", "款式实际成本", 120, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_sums", "款式原价金额", 120, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_nums", "数量", 80, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_cost", "款式实际成本", 120, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_sums", "款式原价金额", 120, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_nums", "数量", 80, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_cost", "款式实际成本", 120, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_sums", "款式原价金额", 120, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_nums", "数量", 80, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_cost", "款式实际成本", 120, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_sums", "款式原价金额", 120, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_nums", "数量", 80, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_cost", "款式实际成本", 120, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_sums", "款式原价金额", 120, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_nums", "数量", 80, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_cost", "款式实际成本", 120, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_sums", "款式原价金额", 120, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "retail_spsums", "零售结算金额", 120, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_nums", "数量", 80, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_cost", "款式实际成本", 120, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_sums", "款式原价金额", 120, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_nums", "差异", 80, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_cost", "款式实际成本", 120, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_sums", "款式原价金额", 120, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_nums", "在途", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_cost", "在途款式实际成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_sums", "在途款式原价金额", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_nums", "实存", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_cost", "实存款式实际成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_sums", "实存款式原价金额", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_nums", "应存", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_cost", "应存款式实际成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_sums", "应存款式原价金额", 150, "期末", "SUM", true, false, 0));
            }
            else if (self.Get("money_dtype").Value == "款式计划成本+款式现价金额")
            {
                // The two 计划成本 branches use width 100 for the movement cost and amount columns
                // instead of 120. The closing triples stay at 150, and retail_spsums stays at 120
                // in this branch.
                list.Add(new CloudFieldEntity(1, "qc_info_nums", "库存", 80, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qc_info_cost", "款式计划成本", 100, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qc_info_sums", "款式现价金额", 100, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_nums", "数量", 80, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_cost", "款式计划成本", 100, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_sums", "款式现价金额", 100, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_nums", "数量", 80, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_cost", "款式计划成本", 100, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_sums", "款式现价金额", 100, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_nums", "数量", 80, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_cost", "款式计划成本", 100, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_sums", "款式现价金额", 100, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_nums", "数量", 80, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_cost", "款式计划成本", 100, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_sums", "款式现价金额", 100, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_nums", "数量", 80, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_cost", "款式计划成本", 100, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_sums", "款式现价金额", 100, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_nums", "数量", 80, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_cost", "款式计划成本", 100, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_sums", "款式现价金额", 100, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_nums", "数量", 80, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_cost", "款式计划成本", 100, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_sums", "款式现价金额", 100, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_nums", "数量", 80, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_cost", "款式计划成本", 100, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_sums", "款式现价金额", 100, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "retail_spsums", "零售结算金额", 120, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_nums", "数量", 80, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_cost", "款式计划成本", 100, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_sums", "款式现价金额", 100, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_nums", "差异", 80, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_cost", "款式计划成本", 100, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_sums", "款式现价金额", 100, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_nums", "在途", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_cost", "在途款式计划成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_sums", "在途款式现价金额", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_nums", "实存", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_cost", "实存款式计划成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_sums", "实存款式现价金额", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_nums", "应存", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_cost", "应存款式计划成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_sums", "应存款式现价金额", 150, "期末", "SUM", true, false, 0));
            }
            else if (self.Get("money_dtype").Value == "款式计划成本+款式原价金额")
            {
                // This is the same layout as the previous branch with 原价 amount captions. Here
                // retail_spsums is 100 wide rather than 120.
                list.Add(new CloudFieldEntity(1, "qc_info_nums", "库存", 80, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qc_info_cost", "款式计划成本", 100, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qc_info_sums", "款式原价金额", 100, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_nums", "数量", 80, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_cost", "款式计划成本", 100, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_sums", "款式原价金额", 100, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_nums", "数量", 80, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_cost", "款式计划成本", 100, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_sums", "款式原价金额", 100, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_nums", "数量", 80, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_cost", "款式计划成本", 100, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_sums", "款式原价金额", 100, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_nums", "数量", 80, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_cost", "款式计划成本", 100, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_sums", "款式原价金额", 100, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_nums", "数量", 80, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_cost", "款式计划成本", 100, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_sums", "款式原价金额", 100, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_nums", "数量", 80, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_cost", "款式计划成本", 100, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_sums", "款式原价金额", 100, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_nums", "数量", 80, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_cost", "款式计划成本", 100, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_sums", "款式原价金额", 100, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_nums", "数量", 80, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_cost", "款式计划成本", 100, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_sums", "款式原价金额", 100, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "retail_spsums", "零售结算金额", 100, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_nums", "数量", 80, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_cost", "款式计划成本", 100, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_sums", "款式原价金额", 100, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_nums", "差异", 80, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_cost", "款式计划成本", 100, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_sums", "款式原价金额", 100, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_nums", "在途", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_cost", "在途款式计划成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_sums", "在途款式原价金额", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_nums", "实存", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_cost", "实存款式计划成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_sums", "实存款式原价金额", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_nums", "应存", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_cost", "应存款式计划成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_sums", "应存款式原价金额", 150, "期末", "SUM", true, false, 0));
            }
            else if (self.Get("money_dtype").Value == "单据实际成本+款式现价金额")
            {
                // The 单据实际成本 branches label the cost as document-level but keep style-level amount
                // captions (款式现价 or 款式原价). Their widths follow the 计划成本 branches, including
                // retail_spsums at 100.
                list.Add(new CloudFieldEntity(1, "qc_info_nums", "库存", 80, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qc_info_cost", "单据实际成本", 100, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qc_info_sums", "款式现价金额", 100, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_nums", "数量", 80, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_cost", "单据实际成本", 100, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_sums", "款式现价金额", 100, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_nums", "数量", 80, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_cost", "单据实际成本", 100, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_sums", "款式现价金额", 100, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_nums", "数量", 80, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_cost", "单据实际成本", 100, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_sums", "款式现价金额", 100, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_nums", "数量", 80, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_cost", "单据实际成本", 100, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_sums", "款式现价金额", 100, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_nums", "数量", 80, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_cost", "单据实际成本", 100, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_sums", "款式现价金额", 100, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_nums", "数量", 80, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_cost", "单据实际成本", 100, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_sums", "款式现价金额", 100, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_nums", "数量", 80, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_cost", "单据实际成本", 100, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_sums", "款式现价金额", 100, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_nums", "数量", 80, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_cost", "单据实际成本", 100, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_sums", "款式现价金额", 100, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "retail_spsums", "零售结算金额", 100, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_nums", "数量", 80, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_cost", "单据实际成本", 100, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_sums", "款式现价金额", 100, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_nums", "差异", 80, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_cost", "单据实际成本", 100, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_sums", "款式现价金额", 100, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_nums", "在途", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_cost", "在途单据实际成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_sums", "在途款式现价金额", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_nums", "实存", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_cost", "实存单据实际成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_sums", "实存款式现价金额", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_nums", "应存", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_cost", "应存单据实际成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_sums", "应存款式现价金额", 150, "期末", "SUM", true, false, 0));
            }
            else if (self.Get("money_dtype").Value == "单据实际成本+款式原价金额")
            {
                // This is the last combined option. Any other money_dtype falls through to the
                // else branch, including all six plain options that get_money_dtype can offer:
                // 单据现价金额, 单据结算价金额, both 成本金额 options, 款式现价 and 款式原价.
                list.Add(new CloudFieldEntity(1, "qc_info_nums", "库存", 80, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qc_info_cost", "单据实际成本", 100, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qc_info_sums", "款式原价金额", 100, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_nums", "数量", 80, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_cost", "单据实际成本", 100, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_sums", "款式原价金额", 100, "生产入库", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_nums", "数量", 80, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_cost", "单据实际成本", 100, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_sums", "款式原价金额", 100, "调拨收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_nums", "数量", 80, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_cost", "单据实际成本", 100, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_sums", "款式原价金额", 100, "发货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_nums", "数量", 80, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_cost", "单据实际成本", 100, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_sums", "款式原价金额", 100, "退货收货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_nums", "数量", 80, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_cost", "单据实际成本", 100, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_sums", "款式原价金额", 100, "调拨发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_nums", "数量", 80, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_cost", "单据实际成本", 100, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_sums", "款式原价金额", 100, "发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_nums", "数量", 80, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_cost", "单据实际成本", 100, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_sums", "款式原价金额", 100, "退货发货", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_nums", "数量", 80, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_cost", "单据实际成本", 100, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_sums", "款式原价金额", 100, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "retail_spsums", "零售结算金额", 100, "零售", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_nums", "数量", 80, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_cost", "单据实际成本", 100, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_sums", "款式原价金额", 100, "商品退厂", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_nums", "差异", 80, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_cost", "单据实际成本", 100, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_sums", "款式原价金额", 100, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_nums", "在途", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_cost", "在途单据实际成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_sums", "在途款式原价金额", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_nums", "实存", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_cost", "实存单据实际成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_sums", "实存款式原价金额", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_nums", "应存", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_cost", "应存单据实际成本", 150, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_sums", "应存款式原价金额", 150, "期末", "SUM", true, false, 0));
            }
            else
            {
                // The movement codes in the keys are the same in every branch: 1, 7, 5 and 11 are
                // grouped as income, and 6, 4, 10, 12 and 2 as expense. 13 is the stock-take
                // difference.
                list.Add(new CloudFieldEntity(1, "qc_info_nums", "库存", 80, "期初", "SUM", true, false, 0));
                // The plain layout gives each movement only _nums and _sums, with no _cost column.
                // That makes 29 value columns: two for opening stock, two for each of the ten
                // movements, retail_spsums, and six closing columns.
                list.Add(new CloudFieldEntity(1, "qc_info_sums", "库存金额", 80, "期初", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_nums", "生产入库", 80, "本期收入", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "1_info_sums", "入库金额", 80, "本期收入", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_nums", "调拨收货", 80, "本期收入", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "7_info_sums", "调收金额", 80, "本期收入", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_nums", "发货收货", 80, "本期收入", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "5_info_sums", "收货金额", 80, "本期收入", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_nums", "退货收货", 80, "本期收入", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "11_info_sums", "退收金额", 80, "本期收入", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_nums", "调拨发货", 80, "本期支出", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "6_info_sums", "调发金额", 80, "本期支出", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_nums", "发货", 80, "本期支出", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "4_info_sums", "发货金额", 80, "本期支出", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_nums", "退货发货", 80, "本期支出", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "10_info_sums", "退货金额", 80, "本期支出", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_nums", "零售", 80, "本期支出", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "12_info_sums", "零售金额", 80, "本期支出", "SUM", true, false, 0));
                // retail_spsums sits under 本期支出 here, next to the retail pair. The combined
                // layouts put it under 零售.
                list.Add(new CloudFieldEntity(1, "retail_spsums", "零售结算金额", 120, "本期支出", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_nums", "商品退厂", 80, "本期支出", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "2_info_sums", "退厂金额", 80, "本期支出", "SUM", true, false, 0));
                // The stock-take pair keeps its own 盘点差异 caption instead of joining income or
                // expense.
                list.Add(new CloudFieldEntity(1, "13_info_nums", "差异", 80, "盘点差异", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "13_info_sums", "差异金额", 80, "盘点差异", "SUM", true, false, 0));
                // The closing captions here, such as 在途金额, do not name which amount money_dtype
                // selected. All six plain options show the same text.
                list.Add(new CloudFieldEntity(1, "qmzt_info_nums", "在途", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmzt_info_sums", "在途金额", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_nums", "实存", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmsc_info_sums", "实存金额", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_nums", "应存", 80, "期末", "SUM", true, false, 0));
                list.Add(new CloudFieldEntity(1, "qmyc_info_sums", "应存金额", 80, "期末", "SUM", true, false, 0));
            }

            // The list order is the column order shown in the grid.
            return list;
        }
        #endregion

        /// <summary>
        /// These strings are the grouping options offered to the user. Each value is compared
        /// literally in getReportFields and in every Query*Sub method, so any change must be made
        /// everywhere at once. 按年份+季节汇总 has a column layout in getReportFields but no drill-down
        /// branch in the Query*Sub methods.
        /// </summary>
        private DbArray get_filter_dtype()
        {
            // Eight options are listed in display order. The first one, 按店铺汇总, is the default that
            // Register sets for filter_dtype.
            DbArray array = new DbArray();
            array.Add(new DbObject("value", "按店铺汇总"));
            array.Add(new DbObject("value", "按款式汇总"));
            array.Add(new DbObject("value", "按款色汇总"));
            array.Add(new DbObject("value", "按款号汇总"));
            array.Add(new DbObject("value", "按店铺+款式汇总"));
            array.Add(new DbObject("value", "按店铺+款色汇总"));
            array.Add(new DbObject("value", "按店铺+款号汇总"));
            array.Add(new DbObject("value", "按年份+季节汇总"));
            return array;
        }
        /// <summary>
        /// This builds the money options allowed for the current user. 单据结算价金额 is added only with
        /// price-viewing power. Every option containing 成本 is added only with cost-viewing power,
        /// which keeps it consistent with the substring check in Query.
        /// </summary>
        private DbArray get_money_dtype()
        {
            // Both power flags are read once and then only gate which options are added. The
            // resulting list depends on nothing but the current user's menu powers.
            DbArray array = new DbArray();
            bool hasCost = self.GetMenuPower.byViewcost;
            bool hasPrice = self.GetMenuPower.byViewpirce;
            // This option is added unconditionally, which is why Register can use it as the
            // default.
            array.Add(new DbObject("value", "单据现价金额"));
            // 单据结算价金额 depends on the price flag alone, never on the cost flag.
            if (hasPrice) array.Add(new DbObject("value", "单据结算价金额"));
            if (hasCost)
            {
                // For example, a user with price power but no cost power gets four options:
                // 单据现价金额, 单据结算价金额, 款式现价 and 款式原价. A user with neither power gets three. A user
                // with both powers gets all twelve.
                array.Add(new DbObject("value", "款式实际成本金额"));
                array.Add(new DbObject("value", "款式计划成本金额"));
            }
            // 款式现价 and 款式原价 are offered without any power check, and neither contains 成本, so Query
            // lets them through.
            array.Add(new DbObject("value", "款式现价"));
            array.Add(new DbObject("value", "款式原价"));
            if (hasCost)
            {
                // These six strings are exactly the ones that getReportFields lays out with three
                // columns per movement. Every option added outside this block lands in its
                // two-column else branch.
                array.Add(new DbObject("value", "款式实际成本+款式现价金额"));
                array.Add(new DbObject("value", "款式实际成本+款式原价金额"));
                array.Add(new DbObject("value", "款式计划成本+款式现价金额"));
                array.Add(new DbObject("value", "款式计划成本+款式原价金额"));
                array.Add(new DbObject("value", "单据实际成本+款式现价金额"));
                array.Add(new DbObject("value", "单据实际成本+款式原价金额"));
            }
            return array;
        }
        #region 进销存明细统计报表的穿透
        [ApiAttr("report.define.jxcprice.sub.register", "进销存明细穿透")]
        public CloudDataEntity GetJxcSub()
        {
            // fieldid chooses the drill-down. ToInt32 turns the parameter into the number compared
            // below. A value that matches none of the eleven ids 100006 to 100016 leaves
            // report_query unset and adds no fields, yet the register is still returned with
            // bycross and the report type set.
            int fieldId = self.Get("fieldid").ToInt32();
            CloudDataEntity ret = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            // Cross mode turns one field into column headers. Here that field is the size, and the
            // cell values are the summed quantity.
            register.bycross = true;//开启穿透实现
            // ByOempay differs from the ByBlank type that Register gives the main summary.
            register.report_type = EnumDefineReport.ByOempay;
            // The query method named here is invoked by name, so it must match a public method of
            // this class.
            if (fieldId == 100006)
            {
                register.report_query = "QueryIndepotSub";
                // Member users may lose the supplier columns inside this helper, depending on the
                // system parameter P1002023. Cross item 1011 and summary item 1012 keep their ids
                // either way.
                CustomReportFieldsArray fields = GetJxcSubFieldsSuppAndGetdpt();
                register.AddGroupFields(fields);
                // The style attribute columns are appended only when the request carries
                // filter_styleattr_visible. They use the "tb" alias like the base fields.
                if (self.Params.CheckParameter("filter_styleattr_visible"))//是否显示款式属性字段
                {
                    Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr blField = new Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr();
                    fields.AddRange(blField.GetStyleFields("tb", true));
                }
                // In the supplier and ship-from field sets, 1011 is tb.sizeid and 1012 is tb.nums.
                register.AddCrossFields(new CustomReportFields[] { fields.GetCrossItem(1011) });
                register.AddSummanyFields(new CustomReportFields[] { fields.GetSummanyItem(1012) });
            }
            // 100007 is the first of six ids, 100007 to 100012, that all use the ship-from and
            // receiving field set. The six blocks differ only in the query method they name.
            if (fieldId == 100007)
            {
                register.report_query = "QueryMoveSub";
                CustomReportFieldsArray fields = GetJxcSubFieldsSetdptAndGetdpt();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))//是否显示款式属性字段
                {
                    Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr blField = new Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr();
                    fields.AddRange(blField.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { fields.GetCrossItem(1011) });
                register.AddSummanyFields(new CustomReportFields[] { fields.GetSummanyItem(1012) });
            }
            // Each block is a separate if rather than an else-if. fieldId holds a single value, so
            // at most one block runs.
            if (fieldId == 100008)
            {
                register.report_query = "QuerySellSub";
                CustomReportFieldsArray fields = GetJxcSubFieldsSetdptAndGetdpt();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))//是否显示款式属性字段
                {
                    Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr blField = new Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr();
                    fields.AddRange(blField.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { fields.GetCrossItem(1011) });
                register.AddSummanyFields(new CustomReportFields[] { fields.GetSummanyItem(1012) });
            }
            // 100009 routes to QueryOutindentSub, while 100012 routes to QueryOutindent. The two
            // names differ only by the Sub suffix, and each calls its own data-access methods.
            if (fieldId == 100009)
            {
                register.report_query = "QueryOutindentSub";
                CustomReportFieldsArray fields = GetJxcSubFieldsSetdptAndGetdpt();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))//是否显示款式属性字段
                {
                    Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr blField = new Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr();
                    fields.AddRange(blField.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { fields.GetCrossItem(1011) });
                register.AddSummanyFields(new CustomReportFields[] { fields.GetSummanyItem(1012) });
            }
            if (fieldId == 100010)
            {
                register.report_query = "QueryMsellSub";
                CustomReportFieldsArray fields = GetJxcSubFieldsSetdptAndGetdpt();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))//是否显示款式属性字段
                {
                    Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr blField = new Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr();
                    fields.AddRange(blField.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { fields.GetCrossItem(1011) });
                register.AddSummanyFields(new CustomReportFields[] { fields.GetSummanyItem(1012) });
            }
            // 100011 names QuerySell, which has no Sub suffix, unlike QuerySellSub for 100008. The
            // string must equal the public method name exactly, or the framework cannot resolve
            // it.
            if (fieldId == 100011)
            {
                register.report_query = "QuerySell";
                CustomReportFieldsArray fields = GetJxcSubFieldsSetdptAndGetdpt();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))//是否显示款式属性字段
                {
                    Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr blField = new Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr();
                    fields.AddRange(blField.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { fields.GetCrossItem(1011) });
                register.AddSummanyFields(new CustomReportFields[] { fields.GetSummanyItem(1012) });
            }
            // 100012 is the last id that uses the ship-from set.
            if (fieldId == 100012)
            {
                register.report_query = "QueryOutindent";
                CustomReportFieldsArray fields = GetJxcSubFieldsSetdptAndGetdpt();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))//是否显示款式属性字段
                {
                    Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr blField = new Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr();
                    fields.AddRange(blField.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { fields.GetCrossItem(1011) });
                register.AddSummanyFields(new CustomReportFields[] { fields.GetSummanyItem(1012) });
            }
            if (fieldId == 100013)
            {
                register.report_query = "QueryRetailSub";
                // The depot-only field set has two fewer location columns, so its ids are shifted
                // down by two.
                CustomReportFieldsArray fields = GetJxcSubFieldsDepot();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))//是否显示款式属性字段
                {
                    Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr blField = new Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr();
                    fields.AddRange(blField.GetStyleFields("tb", true));
                }
                // In the depot-only field set, 1009 is tb.sizeid and 1010 is tb.nums, which
                // matches 1011 and 1012 in the other two sets.
                register.AddCrossFields(new CustomReportFields[] { fields.GetCrossItem(1009) });
                register.AddSummanyFields(new CustomReportFields[] { fields.GetSummanyItem(1010) });
            }
            // 100014 uses the same supplier field set as 100006, so its cross and summary items
            // are again looked up as 1011 and 1012.
            if (fieldId == 100014)
            {
                register.report_query = "QueryOutdepotSub";
                CustomReportFieldsArray fields = GetJxcSubFieldsSuppAndGetdpt();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))//是否显示款式属性字段
                {
                    Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr blField = new Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr();
                    fields.AddRange(blField.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { fields.GetCrossItem(1011) });
                register.AddSummanyFields(new CustomReportFields[] { fields.GetSummanyItem(1012) });
            }
            // 100015 and 100016 pair the depot-only set with cross id 1009 and summary id 1010,
            // the same as 100013.
            if (fieldId == 100015)
            {
                register.report_query = "QueryInventorySub";
                CustomReportFieldsArray fields = GetJxcSubFieldsDepot();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))//是否显示款式属性字段
                {
                    Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr blField = new Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr();
                    fields.AddRange(blField.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { fields.GetCrossItem(1009) });
                register.AddSummanyFields(new CustomReportFields[] { fields.GetSummanyItem(1010) });
            }
            if (fieldId == 100016)
            {
                register.report_query = "QueryZtStockSub";
                CustomReportFieldsArray fields = GetJxcSubFieldsDepot();
                register.AddGroupFields(fields);
                if (self.Params.CheckParameter("filter_styleattr_visible"))//是否显示款式属性字段
                {
                    Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr blField = new Cloud.Public.BusinessLogic.report.BLReportBaseFieldsAttr();
                    fields.AddRange(blField.GetStyleFields("tb", true));
                }
                register.AddCrossFields(new CustomReportFields[] { fields.GetCrossItem(1009) });
                register.AddSummanyFields(new CustomReportFields[] { fields.GetSummanyItem(1010) });
            }
            // Only the register is returned. The matching Query*Sub method reads the clicked row
            // later from the "data" parameter.
            ret.Data = JsonHelper.ModelToJson(register);
            return ret;
        }
        /// <summary>
        /// This builds the detail columns for documents that move goods between a supplier and a
        /// receiving location. Ids 1001 to 1022 are fixed because GetJxcSub looks up 1011 and 1012
        /// by id.
        /// </summary>
        private CustomReportFieldsArray GetJxcSubFieldsSuppAndGetdpt()
        {
            // Ids run from 1001 to 1022 in display order. Four fields use EnumFieldSummany.Format:
            // the quantity 1012 and the amounts 1014, 1016 and 1019. Prices, discount and the
            // descriptive columns use Hide. 1011 is the only entry whose second expression,
            // max(tb.size_order), differs from its own column.
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            fields.AddRange(new CustomReportFields[]{
                new CustomReportFields(1001, 0, "tb.formname", "业务类别", 100, EnumFieldSummany.Hide,"tb.formname"),
                new CustomReportFields(1002, 0, "tb.code", "单据编号", 200, EnumFieldSummany.Hide, "tb.code", false, true, false, true, "", ""),
                new CustomReportFields(1003, 0, "tb.selltype", "单据类型", 100, EnumFieldSummany.Hide, "tb.selltype"),
                new CustomReportFields(1004, 0, "tb.supplierid", "供应商编号", 80, EnumFieldSummany.Hide, "tb.supplierid"),
                new CustomReportFields(1005, 0, "tb.supplier_name", "供应商名称", 80, EnumFieldSummany.Hide, "tb.supplier_name"),
                new CustomReportFields(1006, 0, "tb.depotid", "收货地编号", 80, EnumFieldSummany.Hide, "tb.depotid"),
                new CustomReportFields(1007, 0, "tb.depot_name", "收货地名称", 80, EnumFieldSummany.Hide, "tb.depot_name"),
                new CustomReportFields(1008, 0, "tb.styleid", "款式编号", 80, EnumFieldSummany.Hide, "tb.styleid", false, true, false, true, "", ""),
                new CustomReportFields(1009, 0, "tb.style_name", "款式名称", 80, EnumFieldSummany.Hide, "tb.style_name"),
                new CustomReportFields(1010, 0, "tb.color_name", "颜色", 80, EnumFieldSummany.Hide, "tb.color_name", false, true, false, true, "", ""),
                new CustomReportFields(1011, 0, "tb.sizeid", "款式尺码", 60, EnumFieldSummany.Hide, "max(tb.size_order)",true),
                new CustomReportFields(1012, 0, "tb.nums", "数量", 60, EnumFieldSummany.Format, "", false, false, true),
                new CustomReportFields(1013, 0, "tb.j_price", "原价", 60, EnumFieldSummany.Hide),
                new CustomReportFields(1014, 0, "tb.jpsums", "原价金额", 60, EnumFieldSummany.Format, "", false, false, true),
                new CustomReportFields(1015, 0, "tb.x_price", "现价", 60, EnumFieldSummany.Hide),
                new CustomReportFields(1016, 0, "tb.xpsums", "单据现价金额", 60, EnumFieldSummany.Format, "", false, false, true),
                new CustomReportFields(1017, 0, "tb.discount", "折扣", 60, EnumFieldSummany.Hide),
                new CustomReportFields(1018, 0, "tb.s_price", "结算价", 60, EnumFieldSummany.Hide),
                new CustomReportFields(1019, 0, "tb.spsums", "结算金额", 60, EnumFieldSummany.Format, "", false, false, true),
                new CustomReportFields(1020, 0, "tb.sure_date", "登帐日期", 150, EnumFieldSummany.Hide, "tb.sure_date"),
                new CustomReportFields(1021, 0, "tb.sure_name", "登帐人", 80, EnumFieldSummany.Hide, "tb.sure_name"),
                new CustomReportFields(1022, 0, "tb.comment", "单据备注", 80, EnumFieldSummany.Hide, "tb.comment")
            });
            // The supplier number and name (1004 and 1005) are removed only when the user is a
            // Member and the system parameter P1002023 is true. For all other users both columns
            // stay.
            if (self.Params.UserType == EnumUserType.Member)
            {
                // Removing 1004 and 1005 leaves every other id unchanged. GetJxcSub therefore
                // still finds 1011 and 1012 after the removal, and the grid simply has 20 columns
                // instead of 22.
                if (self.SystemParams.GetBoolean("P1002023"))
                {
                    fields.Remove(fields.Find((field) => { return field.FieldId == 1004; }));
                    fields.Remove(fields.Find((field) => { return field.FieldId == 1005; }));
                }
            }
            return fields;
        }
        /// <summary>
        /// This uses the same layout as the supplier version, but 1004 and 1005 are the ship-from
        /// location instead of the supplier, and nothing is ever removed. GetJxcSub uses it for the
        /// transfer, shipment, return and wholesale style drill-downs.
        /// </summary>
        private CustomReportFieldsArray GetJxcSubFieldsSetdptAndGetdpt()
        {
            // The array is rebuilt on every call. Style columns that GetJxcSub appends to one
            // result therefore do not carry over into a later call.
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            fields.AddRange(new CustomReportFields[]{
                new CustomReportFields(1001, 0, "tb.formname", "业务类别", 100, EnumFieldSummany.Hide,"tb.formname"),
                new CustomReportFields(1002, 0, "tb.code", "单据编号", 200, EnumFieldSummany.Hide, "tb.code", false, true, false, true, "", ""),
                new CustomReportFields(1003, 0, "tb.selltype", "单据类型", 100, EnumFieldSummany.Hide, "tb.selltype"),
                new CustomReportFields(1004, 0, "tb.setdepotid", "发货地编号", 80, EnumFieldSummany.Hide, "tb.setdepotid"),
                new CustomReportFields(1005, 0, "tb.setdepot_name", "发货地名称", 80, EnumFieldSummany.Hide, "tb.setdepot_name"),
                new CustomReportFields(1006, 0, "tb.depotid", "收货地编号", 80, EnumFieldSummany.Hide, "tb.depotid"),
                new CustomReportFields(1007, 0, "tb.depot_name", "收货地名称", 80, EnumFieldSummany.Hide, "tb.depot_name"),
                new CustomReportFields(1008, 0, "tb.styleid", "款式编号", 80, EnumFieldSummany.Hide, "tb.styleid", false, true, false, true, "", ""),
                new CustomReportFields(1009, 0, "tb.style_name", "款式名称", 80, EnumFieldSummany.Hide, "tb.style_name"),
                new CustomReportFields(1010, 0, "tb.color_name", "颜色", 80, EnumFieldSummany.Hide, "tb.color_name", false, true, false, true, "", ""),
                new CustomReportFields(1011, 0, "tb.sizeid", "款式尺码", 60, EnumFieldSummany.Hide, "max(tb.size_order)",true),
                new CustomReportFields(1012, 0, "tb.nums", "数量", 60, EnumFieldSummany.Format, "", false, false, true),
                new CustomReportFields(1013, 0, "tb.j_price", "原价", 60, EnumFieldSummany.Hide),
                new CustomReportFields(1014, 0, "tb.jpsums", "原价金额", 60, EnumFieldSummany.Format, "", false, false, true),
                new CustomReportFields(1015, 0, "tb.x_price", "现价", 60, EnumFieldSummany.Hide),
                new CustomReportFields(1016, 0, "tb.xpsums", "单据现价金额", 60, EnumFieldSummany.Format, "", false, false, true),
                new CustomReportFields(1017, 0, "tb.discount", "折扣", 60, EnumFieldSummany.Hide),
                new CustomReportFields(1018, 0, "tb.s_price", "结算价", 60, EnumFieldSummany.Hide),
                new CustomReportFields(1019, 0, "tb.spsums", "结算金额", 60, EnumFieldSummany.Format, "", false, false, true),
                new CustomReportFields(1020, 0, "tb.sure_date", "登帐日期", 150, EnumFieldSummany.Hide, "tb.sure_date"),
                new CustomReportFields(1021, 0, "tb.sure_name", "登帐人", 80, EnumFieldSummany.Hide, "tb.sure_name"),
                new CustomReportFields(1022, 0, "tb.comment", "单据备注", 80, EnumFieldSummany.Hide, "tb.comment")
            });
            return fields;
        }
        /// <summary>
        /// This is the single-location layout, used for retail, stock-take and in-transit
        /// drill-downs. It has no source or destination pair, so there are only 20 fields. The size
        /// and quantity ids are 1009 and 1010, not 1011 and 1012.
        /// </summary>
        private CustomReportFieldsArray GetJxcSubFieldsDepot()
        {
            // Compared with the other two sets, 1004 and 1005 hold the single location here, so
            // every later id is two lower. For example, styleid is 1006 instead of 1008, and 单据备注
            // is 1020 instead of 1022.
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            fields.AddRange(new CustomReportFields[]{
                new CustomReportFields(1001, 0, "tb.formname", "业务类别", 100, EnumFieldSummany.Hide,"tb.formname"),
                new CustomReportFields(1002, 0, "tb.code", "单据编号", 200, EnumFieldSummany.Hide, "tb.code", false, true, false, true, "", ""),
                new CustomReportFields(1003, 0, "tb.selltype", "单据类型", 100, EnumFieldSummany.Hide, "tb.selltype"),
                new CustomReportFields(1004, 0, "tb.depotid", "仓店编号", 80, EnumFieldSummany.Hide, "tb.depotid"),
                new CustomReportFields(1005, 0, "tb.depot_name", "仓店名称", 80, EnumFieldSummany.Hide, "tb.depot_name"),
                new CustomReportFields(1006, 0, "tb.styleid", "款式编号", 80, EnumFieldSummany.Hide, "tb.styleid", false, true, false, true, "", ""),
                new CustomReportFields(1007, 0, "tb.style_name", "款式名称", 80, EnumFieldSummany.Hide, "tb.style_name"),
                new CustomReportFields(1008, 0, "tb.color_name", "颜色", 80, EnumFieldSummany.Hide, "tb.color_name", false, true, false, true, "", ""),
                new CustomReportFields(1009, 0, "tb.sizeid", "款式尺码", 60, EnumFieldSummany.Hide, "max(tb.size_order)",true),
                new CustomReportFields(1010, 0, "tb.nums", "数量", 60, EnumFieldSummany.Format, "", false, false, true),
                new CustomReportFields(1011, 0, "tb.j_price", "原价", 60, EnumFieldSummany.Hide),
                new CustomReportFields(1012, 0, "tb.jpsums", "原价金额", 60, EnumFieldSummany.Format, "", false, false, true),
                new CustomReportFields(1013, 0, "tb.x_price", "现价", 60, EnumFieldSummany.Hide),
                new CustomReportFields(1014, 0, "tb.xpsums", "单据现价金额", 60, EnumFieldSummany.Format, "", false, false, true),
                new CustomReportFields(1015, 0, "tb.discount", "折扣", 60, EnumFieldSummany.Hide),
                new CustomReportFields(1016, 0, "tb.s_price", "结算价", 60, EnumFieldSummany.Hide),
                new CustomReportFields(1017, 0, "tb.spsums", "结算金额", 60, EnumFieldSummany.Format, "", false, false, true),
                new CustomReportFields(1018, 0, "tb.sure_date", "登帐日期", 150, EnumFieldSummany.Hide, "tb.sure_date"),
                new CustomReportFields(1019, 0, "tb.sure_name", "登帐人", 80, EnumFieldSummany.Hide, "tb.sure_name"),
                new CustomReportFields(1020, 0, "tb.comment", "单据备注", 80, EnumFieldSummany.Hide, "tb.comment")
            });
            return fields;
        }
        /// <summary>
        /// This pattern is shared by every Query*Sub method. The "data" parameter holds the JSON of
        /// the clicked summary row. filter_dtype decides which keys are read from it and which
        /// data-access method runs. The grouping values are tested with independent ifs, so at most
        /// one matches. 按年份+季节汇总 and any unknown value match none and leave Data unset.
        /// </summary>
        public CloudDataEntity QueryIndepotSub()
        {
            // ret stays empty when no branch matches. The caller then receives a result with no
            // Data.
            CloudDataEntity ret = new CloudDataEntity();
            // The dates are passed on as the raw filter strings, without parsing, so the
            // data-access query receives the same text the summary used.
            string stime = self.Get("filter_begdate").Value;
            string etime = self.Get("filter_enddate").Value;
            // ftype has to equal one of the grouping strings exactly. No trimming or case folding
            // is done, so a value with an extra space matches no branch.
            string ftype = self.Get("filter_dtype").Value;
            // A key missing from the row JSON is read through GetString and passed on unchanged. A
            // branch only reads the keys of its own grouping, so the row has to come from a
            // summary with the same filter_dtype.
            DbObject model = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);

            // The report connection is opened before the branch tests. It is opened even when
            // ftype matches nothing, and it is disposed at the end of the block in every case.
            using (DbReport db = self.GetDbReport())
            {
                // The store grouping reads only depot_id from the row. The style, colour and size
                // filters are left out of the anonymous object entirely rather than passed empty.
                if (ftype == "按店铺汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    DAJxcReport dao = new DAJxcReport();
                    // The filters go as an anonymous object whose property names reuse the
                    // report's filter names. self.Params, which holds the original filter_begdate
                    // and filter_enddate as well, is passed alongside.
                    ret.Data = dao.queryIndepotSubDepotSum(db
                        , new { filter_depot = depot_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                // The style grouping passes filter_style alone, with no depot filter.
                if (ftype == "按款式汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryIndepotSubStyleSum(db
                        , new { filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                // 款色 adds filter_color beside filter_style. A row without color_id still reaches
                // the data-access call with whatever GetString returns for the missing key.
                if (ftype == "按款色汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryIndepotSubStyleColorSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // This is the 款号 grouping. It drills down by style, colour and size ids read from
                // the row, not by the clothingid column shown in the summary.
                if (ftype == "按款号汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryIndepotSubClothingSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // The store-plus groupings always pass filter_depot first and then the same style
                // keys as their single-dimension counterparts.
                if (ftype == "按店铺+款式汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryIndepotSubDepotStyleSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款色汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryIndepotSubDepotStyleColorSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // This is the fullest filter set, with depot, style, colour and size plus the two
                // dates: six properties in all.
                if (ftype == "按店铺+款号汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryIndepotSubDepotClothingSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
            }
            return ret;
        }
        /// <summary>
        /// This is the drill-down for transfers, registered for fieldid 100007. It uses the same
        /// key selection per grouping as QueryIndepotSub.
        /// </summary>
        public CloudDataEntity QueryMoveSub()
        {
            // The shape is the same as QueryIndepotSub. Only the data-access method names change,
            // from queryIndepotSub... to queryMoveSub....
            CloudDataEntity ret = new CloudDataEntity();
            string stime = self.Get("filter_begdate").Value;
            string etime = self.Get("filter_enddate").Value;
            string ftype = self.Get("filter_dtype").Value;
            // The row is parsed again on each call. Nothing from an earlier drill-down is kept on
            // the class.
            DbObject model = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);

            using (DbReport db = self.GetDbReport())
            {
                if (ftype == "按店铺汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    // The drill-downs use DAJxcReport, a different data-access class from the
                    // DAJxcMoneyReport that Query uses for the stepped summary.
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryMoveSubDepotSum(db
                        , new { filter_depot = depot_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款式汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryMoveSubStyleSum(db
                        , new { filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款色汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryMoveSubStyleColorSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // The 款号 drill-down for transfers sends style, colour and size. It matches the key
                // set used in QueryIndepotSub for the same grouping.
                if (ftype == "按款号汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryMoveSubClothingSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款式汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryMoveSubDepotStyleSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款色汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryMoveSubDepotStyleColorSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // Only the depot-qualified 款号 branch passes four row keys. It calls
                // queryMoveSubDepotClothingSum.
                if (ftype == "按店铺+款号汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryMoveSubDepotClothingSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
            }
            return ret;
        }
        /// <summary>
        /// This is the drill-down registered for fieldid 100008. It uses the same key selection per
        /// grouping as QueryIndepotSub.
        /// </summary>
        public CloudDataEntity QuerySellSub()
        {
            // This method is registered for fieldid 100008 and calls the querySellSub... family.
            CloudDataEntity ret = new CloudDataEntity();
            string stime = self.Get("filter_begdate").Value;
            string etime = self.Get("filter_enddate").Value;
            string ftype = self.Get("filter_dtype").Value;
            DbObject model = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);

            using (DbReport db = self.GetDbReport())
            {
                if (ftype == "按店铺汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    DAJxcReport dao = new DAJxcReport();
                    // In every branch, ret.Data takes the data-access return value as it is. This
                    // method adds no paging SQL or column list of its own, because GetJxcSub
                    // already registered the columns.
                    ret.Data = dao.querySellSubDepotSum(db
                        , new { filter_depot = depot_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款式汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.querySellSubStyleSum(db
                        , new { filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款色汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.querySellSubStyleColorSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // The 款号 branch here calls querySellSubClothingSum, following the ...ClothingSum
                // naming that most drill-downs use.
                if (ftype == "按款号汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.querySellSubClothingSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款式汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.querySellSubDepotStyleSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款色汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.querySellSubDepotStyleColorSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // With store plus 款号, a row carrying depot_id, style_id, color_id and size_id
                // produces filter_depot, filter_style, filter_color and filter_size with the same
                // four values.
                if (ftype == "按店铺+款号汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.querySellSubDepotClothingSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
            }
            return ret;
        }
        /// <summary>
        /// This is the drill-down registered for fieldid 100009. It uses the same key selection per
        /// grouping as QueryIndepotSub.
        /// </summary>
        public CloudDataEntity QueryOutindentSub()
        {
            // This method is registered for fieldid 100009 and uses the ship-from field set. Its
            // data-access methods carry the queryOutindentSub... prefix.
            CloudDataEntity ret = new CloudDataEntity();
            string stime = self.Get("filter_begdate").Value;
            string etime = self.Get("filter_enddate").Value;
            string ftype = self.Get("filter_dtype").Value;
            DbObject model = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);

            using (DbReport db = self.GetDbReport())
            {
                if (ftype == "按店铺汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutindentSubDepotSum(db
                        , new { filter_depot = depot_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款式汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutindentSubStyleSum(db
                        , new { filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                // 款色 here, as in every drill-down, ignores depot_id even if the row contains it,
                // because only style_id and color_id are read.
                if (ftype == "按款色汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutindentSubStyleColorSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按款号汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutindentSubClothingSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款式汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutindentSubDepotStyleSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款色汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutindentSubDepotStyleColorSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // The last branch is tested only after the six before it have failed. Each test is
                // a string comparison on ftype, which is read once at the top.
                if (ftype == "按店铺+款号汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutindentSubDepotClothingSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
            }
            return ret;
        }
        /// <summary>
        /// This is the drill-down registered for fieldid 100010. It uses the same key selection per
        /// grouping as QueryIndepotSub.
        /// </summary>
        public CloudDataEntity QueryMsellSub()
        {
            // This method is registered for fieldid 100010 and calls the queryMsellSub... family
            // with the same key selection.
            CloudDataEntity ret = new CloudDataEntity();
            string stime = self.Get("filter_begdate").Value;
            string etime = self.Get("filter_enddate").Value;
            string ftype = self.Get("filter_dtype").Value;
            DbObject model = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);

            using (DbReport db = self.GetDbReport())
            {
                if (ftype == "按店铺汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryMsellSubDepotSum(db
                        , new { filter_depot = depot_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                // The style branch sends filter_style with the two dates and nothing else.
                if (ftype == "按款式汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryMsellSubStyleSum(db
                        , new { filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款色汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryMsellSubStyleColorSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按款号汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryMsellSubClothingSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款式汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryMsellSubDepotStyleSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款色汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryMsellSubDepotStyleColorSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // The depot-qualified 款号 branch calls queryMsellSubDepotClothingSum with six
                // properties.
                if (ftype == "按店铺+款号汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryMsellSubDepotClothingSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
            }
            return ret;
        }
        /// <summary>
        /// This is the drill-down registered for fieldid 100011. The branches are tested in a
        /// different order from the other methods, but only one grouping value can match, so the
        /// order has no effect.
        /// </summary>
        public CloudDataEntity QuerySell()
        {
            // This method is registered for fieldid 100011. Its data-access calls use the
            // querySell... prefix without Sub, for example querySellDepotSum.
            CloudDataEntity ret = new CloudDataEntity();
            string stime = self.Get("filter_begdate").Value;
            string etime = self.Get("filter_enddate").Value;
            string ftype = self.Get("filter_dtype").Value;
            DbObject model = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);

            using (DbReport db = self.GetDbReport())
            {
                if (ftype == "按店铺汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.querySellDepotSum(db
                        , new { filter_depot = depot_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                // 款色 is tested before 款式 in this method only. The result is the same because ftype
                // can equal only one string.
                if (ftype == "按款色汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.querySellStyleColorSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款式汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.querySellStyleSum(db
                        , new { filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                // The 款号 branch calls querySellClothingSum with style, colour and size.
                if (ftype == "按款号汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.querySellClothingSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款式汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.querySellDepotStyleSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款色汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.querySellDepotStyleColorSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款号汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.querySellDepotClothingSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
            }
            return ret;
        }
        /// <summary>
        /// This is the drill-down registered for fieldid 100012. Its 款号 branch calls
        /// queryOutindentStyleNumSum, not a ...ClothingSum method.
        /// </summary>
        public CloudDataEntity QueryOutindent()
        {
            // This method is registered for fieldid 100012. Its data-access calls use the
            // queryOutindent... prefix without Sub, unlike QueryOutindentSub.
            CloudDataEntity ret = new CloudDataEntity();
            string stime = self.Get("filter_begdate").Value;
            string etime = self.Get("filter_enddate").Value;
            string ftype = self.Get("filter_dtype").Value;
            DbObject model = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);

            using (DbReport db = self.GetDbReport())
            {
                if (ftype == "按店铺汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutindentDepotSum(db
                        , new { filter_depot = depot_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款式汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutindentStyleSum(db
                        , new { filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款色汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutindentStyleColorSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // Only this 款号 branch and the two in QueryInventorySub call a ...StyleNumSum
                // method. The parameters are the same style, colour and size keys as elsewhere.
                if (ftype == "按款号汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutindentStyleNumSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款式汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutindentDepotStyleSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款色汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutindentDepotStyleColorSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // The depot-qualified 款号 branch here uses queryOutindentDepotClothingSum, so only
                // the branch without a depot uses the StyleNum name.
                if (ftype == "按店铺+款号汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutindentDepotClothingSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
            }
            return ret;
        }
        /// <summary>
        /// This is the retail drill-down for fieldid 100013. It is paired with the depot-only field
        /// set in GetJxcSub.
        /// </summary>
        public CloudDataEntity QueryRetailSub()
        {
            // This method is registered for fieldid 100013. GetJxcSub reads its size and quantity
            // through ids 1009 and 1010 of the depot-only set.
            CloudDataEntity ret = new CloudDataEntity();
            string stime = self.Get("filter_begdate").Value;
            string etime = self.Get("filter_enddate").Value;
            string ftype = self.Get("filter_dtype").Value;
            DbObject model = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);

            using (DbReport db = self.GetDbReport())
            {
                // Retail rows are filtered by depot_id alone in the store grouping, with the two
                // raw date strings.
                if (ftype == "按店铺汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryRetailSubDepotSum(db
                        , new { filter_depot = depot_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款式汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryRetailSubStyleSum(db
                        , new { filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款色汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryRetailSubStyleColorSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // The 款号 branch calls queryRetailSubClothingSum with the style, colour and size
                // keys.
                if (ftype == "按款号汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryRetailSubClothingSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款式汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryRetailSubDepotStyleSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款色汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryRetailSubDepotStyleColorSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // The store-plus-款号 retail branch sends all four row keys.
                if (ftype == "按店铺+款号汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryRetailSubDepotClothingSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
            }
            return ret;
        }
        /// <summary>
        /// This is the drill-down registered for fieldid 100014. It uses the supplier field set, so
        /// Member users may not see the supplier columns.
        /// </summary>
        public CloudDataEntity QueryOutdepotSub()
        {
            // This method is registered for fieldid 100014 and calls the queryOutdepotSub...
            // family. It shares its field set with QueryIndepotSub.
            CloudDataEntity ret = new CloudDataEntity();
            string stime = self.Get("filter_begdate").Value;
            string etime = self.Get("filter_enddate").Value;
            string ftype = self.Get("filter_dtype").Value;
            DbObject model = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);

            using (DbReport db = self.GetDbReport())
            {
                if (ftype == "按店铺汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutdepotSubDepotSum(db
                        , new { filter_depot = depot_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款式汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutdepotSubStyleSum(db
                        , new { filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款色汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutdepotSubStyleColorSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // The 款号 branch calls queryOutdepotSubClothingSum.
                if (ftype == "按款号汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutdepotSubClothingSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款式汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutdepotSubDepotStyleSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款色汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutdepotSubDepotStyleColorSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // The depot-qualified 款号 branch calls queryOutdepotSubDepotClothingSum with six
                // properties.
                if (ftype == "按店铺+款号汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryOutdepotSubDepotClothingSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
            }
            return ret;
        }
        /// <summary>
        /// This is the stock-take drill-down for fieldid 100015. Its 款号 branches call
        /// ...StyleNumSum methods, not ...ClothingSum ones.
        /// </summary>
        public CloudDataEntity QueryInventorySub()
        {
            // This method is registered for fieldid 100015 and uses the depot-only field set, like
            // the retail drill-down.
            CloudDataEntity ret = new CloudDataEntity();
            string stime = self.Get("filter_begdate").Value;
            string etime = self.Get("filter_enddate").Value;
            string ftype = self.Get("filter_dtype").Value;
            DbObject model = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);

            using (DbReport db = self.GetDbReport())
            {
                if (ftype == "按店铺汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryInventorySubDepotSum(db
                        , new { filter_depot = depot_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款式汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryInventorySubStyleSum(db
                        , new { filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款色汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryInventorySubStyleColorSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // The 款号 branch calls queryInventorySubStyleNumSum. The parameters are unchanged
                // from the other 款号 branches.
                if (ftype == "按款号汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryInventorySubStyleNumSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款式汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryInventorySubDepotStyleSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款色汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryInventorySubDepotStyleColorSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // The depot-qualified 款号 branch calls queryInventorySubDepotStyleNumSum, the only
                // depot-level StyleNum call.
                if (ftype == "按店铺+款号汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryInventorySubDepotStyleNumSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
            }
            return ret;
        }
        /// <summary>
        /// This is the in-transit stock drill-down for fieldid 100016. It is paired with the
        /// depot-only field set in GetJxcSub.
        /// </summary>
        public CloudDataEntity QueryZtStockSub()
        {
            // This method is registered for fieldid 100016, with cross id 1009 and summary id 1010
            // from the depot-only set.
            CloudDataEntity ret = new CloudDataEntity();
            string stime = self.Get("filter_begdate").Value;
            string etime = self.Get("filter_enddate").Value;
            string ftype = self.Get("filter_dtype").Value;
            DbObject model = JsonHelper.JsonToModel<DbObject>(self.Get("data").Value);

            using (DbReport db = self.GetDbReport())
            {
                // The in-transit store grouping passes filter_depot with the two raw date strings,
                // the same shape as every other store branch.
                if (ftype == "按店铺汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryZtStockSubDepotSum(db
                        , new { filter_depot = depot_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款式汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryZtStockSubStyleSum(db
                        , new { filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
                if (ftype == "按款色汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryZtStockSubStyleColorSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // The 款号 branch calls queryZtStockSubClothingSum with the style, colour and size
                // keys.
                if (ftype == "按款号汇总")
                {
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryZtStockSubClothingSum(db
                        , new { filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款式汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryZtStockSubDepotStyleSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                if (ftype == "按店铺+款色汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryZtStockSubDepotStyleColorSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }

                // The last branch of the last drill-down passes depot, style, colour and size, and
                // calls queryZtStockSubDepotClothingSum.
                if (ftype == "按店铺+款号汇总")
                {
                    string depot_id = model.GetString("depot_id");//店铺id
                    string style_id = model.GetString("style_id");//款式id
                    string color_id = model.GetString("color_id");
                    string size_id = model.GetString("size_id");
                    DAJxcReport dao = new DAJxcReport();
                    ret.Data = dao.queryZtStockSubDepotClothingSum(db
                        , new { filter_depot = depot_id, filter_style = style_id, filter_color = color_id, filter_size = size_id, filter_begdate = stime, filter_enddate = etime }
                        , self.Params);
                }
            }
            // ret is returned after the connection has been disposed. It holds only what the one
            // matching branch assigned, or nothing when no grouping matched.
            return ret;
        }
        #endregion
    }
}
