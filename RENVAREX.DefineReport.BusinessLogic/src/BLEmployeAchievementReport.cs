/*
 * Builds several salesperson performance reports, each from a pair of methods. A public
 * registration method describes the date filters, the selectable summary modes and the result
 * columns, and serialises a DefineReportRegister to JSON in result.Data. Its report_query string
 * names the query method in this class that serves the report: Query, QueryDpt,
 * GetSalespersonPerformanceQuery, QueryTheStore or QueryTotal. Each query method reads the chosen
 * mode from self.Params and asks DAEmployeAchievementReport for a SQL fragment. It prefixes that
 * fragment with "select * from " and returns it with the JSON column list in MessageInfo and a
 * column string in Value. The column builders read the same parameter at call time, and the first
 * report reads its mode from "zbsummary" while every other report reads "summary".
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 查看营业员业绩报表
    /// </summary>
    [ApiAttr("查看营业员业绩报表")]
    public class BLEmployeAchievementReport : BaseBusiness
    {
        //-----------------------------------------------------------------------
        //商户--------------------------------------------------------------------

        /// <summary>
        /// 商户查询营业员业绩报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.employeachievement.get", "查看营业员业绩报表")]
        public CloudDataEntity GetReportParams()
        {
            // Only Data is filled on this entity, with the report definition JSON built below.
            CloudDataEntity result = new CloudDataEntity();

            // The register object collects report type, power, filters, columns and the query
            // method name. It is serialised as a whole at the end, so every Add call must come
            // before the JsonHelper call.
            DefineReportRegister drr = new DefineReportRegister();
            drr.report_type = EnumDefineReport.查询表;
            // Restricts this definition to the HQ power. The store-level registration further down
            // is the only registration in this class that leaves this call out.
            drr.AddPower(EnumDefinePower.HQ);
            
            // Four filters. The optional date switch has no default and a false final flag. The
            // begin date defaults to the first of the current month as a formatted string: a call
            // on the 17th of a month gives that month's "-01" date. The end date defaults to the
            // current DateTime. The mode is stored under "zbsummary", the key Query and
            // get_report_fields compare against.
            drr.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.系统变量, "filter_date", "按日期查询", "查询条件",
                    null, null, false),
                new DefineReportParam(EnumDefineParam.系统变量, "filter_begdate", "开始日期", "查询条件",
                    DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.系统变量, "filter_enddate", "结束日期", "查询条件",
                    DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.参照变量, "zbsummary", "汇总方式", "查询条件",
                    "按营业员汇总", get_filter_dtype_general(), true)
            });
            
            // get_report_fields reads "zbsummary" from the current request's parameters, not from
            // the default given above. If that value matches none of the four modes, the
            // definition is registered with no columns.
            drr.AddFields(get_report_fields());
            // Names the method of this class that serves this report, so this string and the
            // method name Query have to be kept in step.
            drr.report_query = "Query";
            // The whole register, with filters and columns, is turned into JSON text and returned
            // as the entity's data.
            result.Data = JsonHelper.ModelToJson(drr);

            return result;

        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            // If the mode matches none of the four branches, Data, MessageInfo and Value stay
            // unset and this empty entity is returned.
            CloudDataEntity result = new CloudDataEntity();
            // The report database handle is only handed to the data-access call. It is disposed
            // when the block ends, before the result leaves this method.
            using (DbReport db = self.GetDbReport())
            {
                DAEmployeAchievementReport dq = new DAEmployeAchievementReport();

                //按营业员
                if (self.Params.Get("zbsummary").Value == "按营业员汇总")
                {
                    // The data layer returns the FROM target, which is appended directly after
                    // "from ". It therefore has to be a table name or an aliased subquery for the
                    // final statement to parse.
                    result.Data = "select * from "+dq.QueryReportByEmp(db, self.Params);
                    // MessageInfo carries the column list rebuilt for the current mode. The client
                    // therefore gets the same columns that registration would produce for this
                    // mode.
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                    // Value names result columns for this mode: merchant, store, entry date and
                    // sales days. Each of the other modes sets its own list.
                    result.Value = "merchantid,depotid,st_entry,re_days";
                }
                //按天+店铺+营业员
                else if (self.Params.Get("zbsummary").Value == "按天+营业员汇总")
                {
                    // The day-level mode keys on date, merchant, store and employe_id. Its column
                    // list uses employe_id and employe_name where the per-salesperson list uses
                    // emp_code and emp_name. The SQL, Value and column names must agree for each
                    // mode.
                    string sql = dq.QueryReportByDayEmp(db, self.Params);
                    result.Data = string.Format("select * from {0}", sql);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                    result.Value = "sure_date,merchantid,depotid,employe_id";
                }
                //按单据类型
                else if (self.Params.Get("zbsummary").Value == "按单据类型汇总")
                {
                    // The document-type mode has no employee columns, so Value keys only on
                    // selltype, merchant and store.
                    string sql = dq.QueryReportBySellType(db, self.Params);
                    result.Data = string.Format("select * from {0}", sql);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                    result.Value = "selltype,merchantid,depotid";
                }
                //按单据类型+营业员
                else if (self.Params.Get("zbsummary").Value == "按单据类型+营业员汇总")
                {
                    // Document type plus salesperson uses the previous branch's keys with
                    // employe_id appended.
                    string sql = dq.QueryReportBySellTypeEmp(db, self.Params);
                    result.Data = string.Format("select * from {0}", sql);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                    result.Value = "selltype,merchantid,depotid,employe_id";
                }
            }
            // The entity is returned even when no branch set any of its properties.
            return result;
        }

        /// <summary>
        /// 结果集字段列表
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields()
        {
            // Each mode appends its own block. The four checks are separate ifs, but the literals
            // differ, so at most one block is added. An unmatched value leaves the list empty.
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();

            //按营业员
            if (self.Params.Get("zbsummary").Value == "按营业员汇总")
            { 
               // Per-salesperson columns. The first argument is an id numbered from 1001, the
               // second the result column name the SQL must supply, the third the display label.
               // The sixth argument is SUM for quantities, amounts and counts, AVG for rates and
               // unit prices, and empty for descriptive columns and for re_days.
               fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(1001, "xuhao", "序号", 50, "", "", true),
                    new CloudFieldEntity(1002, "merchantid", "结算方编号", 88, "", "", true),
                    new CloudFieldEntity(1003, "merchant_name", "结算方名称", 88, "", "", true),
                    new CloudFieldEntity(1004, "st_floor_manager", "楼层经理", 88, "", "", true),
                    new CloudFieldEntity(1005, "st_sup_area", "督导", 88, "", "", true),
                    new CloudFieldEntity(1006, "depotid", "店铺编号", 88, "", "", true),
                    new CloudFieldEntity(1007, "depot_name", "店铺名称", 88, "", "", true),
                    new CloudFieldEntity(1008, "emp_code", "营业员编号", 88, "", "", true),
                    new CloudFieldEntity(1009, "emp_name", "营业员名称", 88, "", "", true),
                    new CloudFieldEntity(1010, "st_dut", "职务", 88, "", "", true),
                    new CloudFieldEntity(1011, "st_work", "工作", 88, "", "", true),
                    new CloudFieldEntity(1012, "st_area", "区域", 88, "", "", true),
                   
                    new CloudFieldEntity(1013, "m_sums", "目标金额", 88, "", "SUM", true),
                    new CloudFieldEntity(1014, "re_days", "销售天数", 88, "", "",true),
                    new CloudFieldEntity(1015, "re_nums", "销售数量", 88, "", "SUM", true),
                    new CloudFieldEntity(1016, "re_sums", "销售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(1017, "re_fums", "实销金额", 88, "", "SUM", true),
                    new CloudFieldEntity(1018, "retail_price", "零售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(1019, "reach_rate", "目标达成率", 77, "", "AVG", true),
                    new CloudFieldEntity(1020, "stroke_number", "销售笔数", 77, "", "SUM", true),
                    new CloudFieldEntity(1021, "discount_rate", "折扣率", 88, "", "AVG", true),
                    new CloudFieldEntity(1022, "join_rate", "连带率", 88, "", "AVG", true),
                    new CloudFieldEntity(1023, "k_price", "客单价", 88, "", "AVG", true),
                    new CloudFieldEntity(1024, "j_price", "件单价", 88, "", "AVG", true)
                  
                });
            }
            //按天+店铺+营业员
            if (self.Params.Get("zbsummary").Value == "按天+营业员汇总")
            {
                // Day-level columns renumber from 1001 with the sale date second. They use a
                // different naming set for the same measures (salesums, nums, spnums, sxsums,
                // salelv, zklv, ldlv, kdprice, onedprice). They end with employee profile columns
                // that carry no aggregate.
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(1001, "xuhao", "序号", 50, "", "", true),
                    new CloudFieldEntity(1002, "sure_date", "销售日期", 88, "", "", true),
                    new CloudFieldEntity(1003, "merchantid", "结算方编号", 88, "", "", true),
                    new CloudFieldEntity(1004, "merchant_name", "结算方名称", 88, "", "", true),
                    new CloudFieldEntity(1005, "st_floor_manager", "楼层经理", 88, "", "", true),
                    new CloudFieldEntity(1006, "st_sup_area", "督导", 88, "", "", true),
                    new CloudFieldEntity(1007, "depotid", "店铺编号", 88, "", "", true),
                    new CloudFieldEntity(1008, "depot_s_name", "店铺名称", 120, "", "", true),
                    new CloudFieldEntity(1009, "employe_id", "营业员编号", 88, "", "", true),
                    new CloudFieldEntity(1010, "employe_name", "营业员名称", 88, "", "", true),
                    new CloudFieldEntity(1011, "st_area", "区域", 88, "", "", true),
                    new CloudFieldEntity(1012, "salesums", "目标金额", 88, "", "SUM", true), 
                    new CloudFieldEntity(1013, "nums", "销售数量", 88, "", "SUM", true),
                    new CloudFieldEntity(1014, "spnums", "销售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(1015, "sxsums", "实销金额", 88, "", "SUM", true),
                    new CloudFieldEntity(1016, "retail_price", "零售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(1017, "salelv", "目标达成率", 77, "", "AVG", true),
                    new CloudFieldEntity(1018, "retail_id_nums", "销售笔数", 77, "", "SUM", true),
                    new CloudFieldEntity(1019, "zklv", "折扣率", 88, "", "AVG", true),
                    new CloudFieldEntity(1020, "ldlv", "连带率", 88, "", "AVG", true),
                    new CloudFieldEntity(1021, "kdprice", "客单价", 88, "", "AVG", true),
                    new CloudFieldEntity(1022, "onedprice", "件单价", 88, "", "AVG", true),
                    new CloudFieldEntity(1023, "st_sex", "性别", 88, "", "", true),
                    new CloudFieldEntity(1024, "st_dut", "职务", 88, "", "", true),
                    new CloudFieldEntity(1025, "st_num", "身份证号", 100, "", "", true),
                    new CloudFieldEntity(1026, "st_phone", "手机", 88, "", "", true),
                    new CloudFieldEntity(1027, "st_sacle", "提成比例", 88, "", "", true),
                    new CloudFieldEntity(1028, "st_birthday", "生日", 88, "", "", true),
                    new CloudFieldEntity(1029, "st_entry", "入职日期", 88, "", "",true),
                    new CloudFieldEntity(1030, "st_leave", "离职日期", 88, "", "", true),
                    new CloudFieldEntity(1031, "st_address", "地址", 88, "", "", true),
                    new CloudFieldEntity(1032, "st_work", "工作内容", 88, "", "", true),
                    new CloudFieldEntity(1033, "comment", "档案备注", 88, "", "", true),
                });
            }
            //按单据类型
            if (self.Params.Get("zbsummary").Value == "按单据类型汇总")
            {
                // Document-type columns drop the employee fields. They keep the day-level ids for
                // the shared names, which is why the ids jump from 1008 to 1013 and skip 1017.
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(1001, "xuhao", "序号", 50, "", "", true),
                    new CloudFieldEntity(1002, "selltype", "单据类型", 88, "", "", true),
                    new CloudFieldEntity(1003, "merchantid", "结算方编号", 88, "", "", true),
                    new CloudFieldEntity(1004, "merchant_name", "结算方名称", 88, "", "", true),
                    new CloudFieldEntity(1005, "st_floor_manager", "楼层经理", 88, "", "", true),
                    new CloudFieldEntity(1006, "st_sup_area", "督导", 88, "", "", true),
                    new CloudFieldEntity(1007, "depotid", "店铺编号", 88, "", "", true),
                    new CloudFieldEntity(1008, "depot_s_name", "店铺名称", 120, "", "", true),
                    new CloudFieldEntity(1013, "nums", "销售数量", 88, "", "SUM", true),
                    new CloudFieldEntity(1014, "spnums", "销售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(1015, "sxsums", "实销金额", 88, "", "SUM", true),
                    new CloudFieldEntity(1016, "retail_price", "零售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(1018, "retail_id_nums", "销售笔数", 77, "", "SUM", true),
                    new CloudFieldEntity(1019, "zklv", "折扣率", 88, "", "AVG", true),
                    new CloudFieldEntity(1020, "ldlv", "连带率", 88, "", "AVG", true),
                    new CloudFieldEntity(1021, "kdprice", "客单价", 88, "", "AVG", true),
                    new CloudFieldEntity(1022, "onedprice", "件单价", 88, "", "AVG", true),
                });
            }
            //按单据类型+营业员汇总
            if (self.Params.Get("zbsummary").Value == "按单据类型+营业员汇总")
            {
                // Document type plus salesperson reuses the day-level ids and names. It puts
                // selltype where the sale date was, leaves out the target columns salesums and
                // salelv, and ends with the same profile block.
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(1001, "xuhao", "序号", 50, "", "", true),
                    new CloudFieldEntity(1002, "selltype", "单据类型", 88, "", "", true),
                    new CloudFieldEntity(1003, "merchantid", "结算方编号", 88, "", "", true),
                    new CloudFieldEntity(1004, "merchant_name", "结算方名称", 88, "", "", true),
                    new CloudFieldEntity(1005, "st_floor_manager", "楼层经理", 88, "", "", true),
                    new CloudFieldEntity(1006, "st_sup_area", "督导", 88, "", "", true),
                    new CloudFieldEntity(1007, "depotid", "店铺编号", 88, "", "", true),
                    new CloudFieldEntity(1008, "depot_s_name", "店铺名称", 120, "", "", true),
                    new CloudFieldEntity(1009, "employe_id", "营业员编号", 88, "", "", true),
                    new CloudFieldEntity(1010, "employe_name", "营业员名称", 88, "", "", true),
                    new CloudFieldEntity(1011, "st_area", "区域", 88, "", "", true),
                    new CloudFieldEntity(1013, "nums", "销售数量", 88, "", "SUM", true),
                    new CloudFieldEntity(1014, "spnums", "销售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(1015, "sxsums", "实销金额", 88, "", "SUM", true),
                    new CloudFieldEntity(1016, "retail_price", "零售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(1018, "retail_id_nums", "销售笔数", 77, "", "SUM", true),
                    new CloudFieldEntity(1019, "zklv", "折扣率", 88, "", "AVG", true),
                    new CloudFieldEntity(1020, "ldlv", "连带率", 88, "", "AVG", true),
                    new CloudFieldEntity(1021, "kdprice", "客单价", 88, "", "AVG", true),
                    new CloudFieldEntity(1022, "onedprice", "件单价", 88, "", "AVG", true),               
                    new CloudFieldEntity(1023, "st_sex", "性别", 88, "", "", true),
                    new CloudFieldEntity(1024, "st_dut", "职务", 88, "", "", true),
                    new CloudFieldEntity(1025, "st_num", "身份证号", 100, "", "", true),
                    new CloudFieldEntity(1026, "st_phone", "手机", 88, "", "", true),
                    new CloudFieldEntity(1027, "st_sacle", "提成比例", 88, "", "", true),
                    new CloudFieldEntity(1028, "st_birthday", "生日", 88, "", "", true),
                    new CloudFieldEntity(1029, "st_entry", "入职日期", 88, "", "",true),
                    new CloudFieldEntity(1030, "st_leave", "离职日期", 88, "", "", true),
                    new CloudFieldEntity(1031, "st_address", "地址", 88, "", "", true),
                    new CloudFieldEntity(1032, "st_work", "工作内容", 88, "", "", true),
                    new CloudFieldEntity(1033, "comment", "档案备注", 88, "", "", true),
                });
            }
            return fields;
        }


       
        /// <summary>
        /// 参照类型 汇总方式
        /// </summary>
        /// <returns></returns>
        private DbArray get_filter_dtype_general()
        {
            // Options for the "zbsummary" reference filter, each a DbObject keyed "value". The
            // strings must match the literals in Query and get_report_fields character for
            // character, including the "+", or a chosen mode reaches no branch.
            DbArray result = new DbArray();
            result.Add(new DbObject("value","按营业员汇总"));
            result.Add(new DbObject("value", "按天+营业员汇总"));
            result.Add(new DbObject("value", "按单据类型汇总"));
            result.Add(new DbObject("value", "按单据类型+营业员汇总"));
            return result;
        }

        //-----------------------------------------------------------------------

        //店铺-------------------------------------------------------------------

        /// <summary>
        /// 店铺查询
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.msDepot.employeachievement.get", "店铺查看营业员业绩报表")]
        public CloudDataEntity GetReportDptParams()
        {
            // Store-level registration, returned in the same JSON envelope as the head-office one.
            CloudDataEntity result = new CloudDataEntity();

            // No AddPower call follows, unlike every other registration in this class.
            DefineReportRegister drr = new DefineReportRegister();
            drr.report_type = EnumDefineReport.查询表;
            // Same date filters as the head-office report, but the mode is stored under "summary",
            // the key QueryDpt and get_report_dpt_fields read. Its options are the same four
            // strings as the head-office list.
            drr.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.系统变量, "filter_date", "按日期查询", "查询条件",
                    null, null, false),
                new DefineReportParam(EnumDefineParam.系统变量, "filter_begdate", "开始日期", "查询条件",
                    DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.系统变量, "filter_enddate", "结束日期", "查询条件",
                    DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.参照变量, "summary", "汇总方式", "查询条件", "按营业员汇总", get_filter_dtype_dpt(), true)
            });

            // As in the head-office registration, these columns follow the "summary" value in the
            // current request, not the registered default.
            drr.AddFields(get_report_dpt_fields());
            // Links this definition to QueryDpt in this class.
            drr.report_query = "QueryDpt";
            result.Data = JsonHelper.ModelToJson(drr);

            return result;

        }

        /// <summary>
        /// 获得列表
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_dpt_fields()
        {
            // Store-level lists have no merchant or store columns. The matching query method
            // passes base.Depot_Id to every data-layer call. Measures here use m_sums, re_nums,
            // re_sums and re_fums names.
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            //按营业员
            if (self.Params.Get("summary").Value == "按营业员汇总")
            {
                // Per-salesperson store columns are keyed by emp_code, matching the single column
                // QueryDpt puts in Value for this mode.
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100201, "emp_code", "营业员编号", 88, "", "", true),
                    new CloudFieldEntity(100202, "emp_name", "营业员名称", 88, "", "", true),
                    new CloudFieldEntity(100201, "st_dut", "职务", 88, "", "", true),
                    new CloudFieldEntity(100202, "st_work", "工作", 88, "", "", true),
                    new CloudFieldEntity(100213, "st_area", "区域", 88, "", "", true),                   
                    new CloudFieldEntity(100203, "m_sums", "目标金额", 88, "", "SUM", true),                   
                    new CloudFieldEntity(100204, "re_nums", "销售数量", 88, "", "SUM", true),
                    new CloudFieldEntity(100205, "re_sums", "销售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100206, "re_fums", "实销金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100207, "reach_rate", "目标达成率", 77, "", "AVG", true),
                    new CloudFieldEntity(100208, "stroke_number", "销售笔数", 77, "", "SUM", true),
                    new CloudFieldEntity(100209, "discount_rate", "折扣率", 88, "", "AVG", true), 
                    new CloudFieldEntity(100210, "join_rate", "连带率", 88, "", "AVG", true),
                    new CloudFieldEntity(100211, "k_price", "客单价", 88, "", "AVG", true),
                    new CloudFieldEntity(100212, "j_price", "件单价", 88, "", "AVG", true)

                });

            }

            //按天+店铺+营业员
            if (self.Params.Get("summary").Value == "按天+营业员汇总")
            {
                // Day-level store columns are the per-salesperson set with sale_date in front.
                // QueryDpt keys this mode on sale_date and emp_code.
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100101, "sale_date", "日期", 88, "", "", true),
                    new CloudFieldEntity(100201, "emp_code", "营业员编号", 88, "", "", true),
                    new CloudFieldEntity(100202, "emp_name", "营业员名称", 88, "", "", true),
                    new CloudFieldEntity(100201, "st_dut", "职务", 88, "", "", true),
                    new CloudFieldEntity(100202, "st_work", "工作", 88, "", "", true),
                    new CloudFieldEntity(100213, "st_area", "区域", 88, "", "", true),                   
                    new CloudFieldEntity(100203, "m_sums", "目标金额", 88, "", "SUM", true),                   
                    new CloudFieldEntity(100204, "re_nums", "销售数量", 88, "", "SUM", true),
                    new CloudFieldEntity(100205, "re_sums", "销售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100206, "re_fums", "实销金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100207, "reach_rate", "目标达成率", 77, "", "AVG", true),
                    new CloudFieldEntity(100208, "stroke_number", "销售笔数", 77, "", "SUM", true),
                    new CloudFieldEntity(100209, "discount_rate", "折扣率", 88, "", "AVG", true), 
                    new CloudFieldEntity(100210, "join_rate", "连带率", 88, "", "AVG", true),
                    new CloudFieldEntity(100211, "k_price", "客单价", 88, "", "AVG", true),
                    new CloudFieldEntity(100212, "j_price", "件单价", 88, "", "AVG", true)

                });

            }
          
            //按单据类型
            if (self.Params.Get("summary").Value == "按单据类型汇总")
            {
                // Document-type store columns keep only selltype and the sales measures. Target
                // amount and reach rate are not in this list.
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100101, "selltype", "单据类型", 88, "", "", true),                  
                    new CloudFieldEntity(100204, "re_nums", "销售数量", 88, "", "SUM", true),
                    new CloudFieldEntity(100205, "re_sums", "销售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100206, "re_fums", "实销金额", 88, "", "SUM", true), 
                    new CloudFieldEntity(100208, "stroke_number", "销售笔数", 77, "", "SUM", true),
                    new CloudFieldEntity(100209, "discount_rate", "折扣率", 88, "", "AVG", true), 
                    new CloudFieldEntity(100210, "join_rate", "连带率", 88, "", "AVG", true),
                    new CloudFieldEntity(100211, "k_price", "客单价", 88, "", "AVG", true),
                    new CloudFieldEntity(100212, "j_price", "件单价", 88, "", "AVG", true)

                });

            }
            //按单据类型+营业员
            if (self.Params.Get("summary").Value == "按单据类型+营业员汇总")
            {
                // Document type plus salesperson is the per-salesperson set with selltype in
                // front, matching the "selltype,emp_code" Value.
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100101, "selltype", "单据类型", 88, "", "", true),
                    new CloudFieldEntity(100201, "emp_code", "营业员编号", 88, "", "", true),
                    new CloudFieldEntity(100202, "emp_name", "营业员名称", 88, "", "", true),
                    new CloudFieldEntity(100201, "st_dut", "职务", 88, "", "", true),
                    new CloudFieldEntity(100202, "st_work", "工作", 88, "", "", true),
                    new CloudFieldEntity(100213, "st_area", "区域", 88, "", "", true),                   
                    new CloudFieldEntity(100203, "m_sums", "目标金额", 88, "", "SUM", true),                   
                    new CloudFieldEntity(100204, "re_nums", "销售数量", 88, "", "SUM", true),
                    new CloudFieldEntity(100205, "re_sums", "销售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100206, "re_fums", "实销金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100207, "reach_rate", "目标达成率", 77, "", "AVG", true),
                    new CloudFieldEntity(100208, "stroke_number", "销售笔数", 77, "", "SUM", true),
                    new CloudFieldEntity(100209, "discount_rate", "折扣率", 88, "", "AVG", true), 
                    new CloudFieldEntity(100210, "join_rate", "连带率", 88, "", "AVG", true),
                    new CloudFieldEntity(100211, "k_price", "客单价", 88, "", "AVG", true),
                    new CloudFieldEntity(100212, "j_price", "件单价", 88, "", "AVG", true)

                });

            }

           
           
            return fields;
        }

       

        /// <summary>
        /// 参照类型 店铺汇总方式
        /// </summary>
        /// <returns></returns>
        private DbArray get_filter_dtype_dpt()
        {
            // Same four strings as get_filter_dtype_general, here feeding the "summary" filter of
            // the store report.
            DbArray result = new DbArray();
            result.Add(new DbObject("value", "按营业员汇总"));
            result.Add(new DbObject("value", "按天+营业员汇总"));
            result.Add(new DbObject("value", "按单据类型汇总"));
            result.Add(new DbObject("value", "按单据类型+营业员汇总"));
            return result;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity QueryDpt()
        {
            // The mode checks below are separate ifs, not an else-if chain. The literals are
            // distinct, so at most one branch runs, and each branch rebuilds the columns for its
            // own mode.
            CloudDataEntity result = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DAEmployeAchievementReport dq = new DAEmployeAchievementReport();

                //按营业员
                if (self.Params.Get("summary").Value == "按营业员汇总")
                {
                    // Store-scoped: base.Depot_Id goes to this and the other three data-layer
                    // calls in this method.
                    string sql = dq.QueryReportDptEmp(db, self.Params, base.Depot_Id);
                    result.Data =  "select * from "+sql;                  
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_dpt_fields());
                    result.Value = "emp_code";

                }
                //按天+店铺+营业员
                if (self.Params.Get("summary").Value == "按天+营业员汇总")
                {
                    // The day mode keys Value on sale_date and emp_code, the first two columns of
                    // its store list.
                    string sql = dq.QueryReportDptDayEmp(db, self.Params, base.Depot_Id);
                    result.Data = string.Format("select * from {0}", sql);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_dpt_fields());
                    result.Value = "sale_date,emp_code";

                }
                // The document-type mode keys only on selltype, since its store list has no
                // employee columns.
                if (self.Params.Get("summary").Value == "按单据类型汇总")
                {
                    string sql = dq.QueryReportDptSellType(db, self.Params, base.Depot_Id);
                    result.Data = string.Format("select * from {0}", sql);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_dpt_fields());
                    result.Value = "selltype";
                }
                // Document type plus salesperson keys on selltype and emp_code.
                if (self.Params.Get("summary").Value == "按单据类型+营业员汇总")
                {
                    string sql = dq.QueryReportDptSellTypeEmp(db, self.Params, base.Depot_Id);
                    result.Data = string.Format("select * from {0}", sql);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_dpt_fields());
                    result.Value = "selltype,emp_code";
                }
            }
            // Returns with Data unset when "summary" matches none of the four strings.
            return result;
        }

        //-----------------------------------------------------------------------

        /// <summary>
        /// 查看营业员业绩报表--取营业员业绩表(先到的后到)
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.salespersonperformance.get", "查看营业员业绩报表(取营业员业绩表)")]
        public CloudDataEntity GetSalespersonPerformanceReport()
        {
            // Registers the report that reads the performance table, with its own mode list and
            // column builder.
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister drr = new DefineReportRegister();
            drr.report_type = EnumDefineReport.查询表;
            // Restricted to the HQ power like the head-office registration.
            drr.AddPower(EnumDefinePower.HQ);
            // Modes come from get_filter_data_depot and default to "按日期汇总". No other report in
            // this class offers that option.
            drr.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.系统变量, "filter_date", "按日期查询", "查询条件",
                    null, null, false),
                new DefineReportParam(EnumDefineParam.系统变量, "filter_begdate", "开始日期", "查询条件",
                    DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.系统变量, "filter_enddate", "结束日期", "查询条件",
                    DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.参照变量, "summary", "汇总方式", "查询条件",
                    "按日期汇总", get_filter_data_depot(), true)
            });

            // With the default mode the per-date columns are registered. The store mode gives the
            // same list without employee code and name.
            drr.AddFields(get_report_fields_data_dpt());
            // Links to GetSalespersonPerformanceQuery in this class, which has the same name as
            // the data-layer method it calls in the date mode.
            drr.report_query = "GetSalespersonPerformanceQuery";
            result.Data = JsonHelper.ModelToJson(drr);

            return result;

        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity GetSalespersonPerformanceQuery()
        {
            // Handles only two modes; any other "summary" value returns the entity with Data
            // unset. Neither branch passes base.Depot_Id.
            CloudDataEntity result = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DAEmployeAchievementReport dq = new DAEmployeAchievementReport();

                //按日期
                if (self.Params.Get("summary").Value == "按日期汇总")
                {
                    string sql = dq.GetSalespersonPerformanceQuery(db, self.Params);
                    result.Data = string.Format("select * from {0}", sql);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields_data_dpt());
                    // Both modes put "id" in Value, the first column of both lists built by
                    // get_report_fields_data_dpt.
                    result.Value = "id";
                }
                else if (self.Params.Get("summary").Value == "按店铺汇总")
                {
                    // The store mode calls GetSalespersonDepotQuery, but keeps the same Value and
                    // the same column builder.
                    string sql = dq.GetSalespersonDepotQuery(db, self.Params);
                    result.Data = string.Format("select * from {0}", sql);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields_data_dpt());
                    result.Value = "id";
                }
            }
            return result;
        }


        /// <summary>
        /// 结果集字段列表
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_data_dpt()
        {
            // Both lists use nine-digit ids starting at 100001001, and the same id always goes
            // with the same column name. The store list only leaves out 100001004 and 100001005.
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();

            //按天(按日期汇总)
            if (self.Params.Get("summary").Value == "按日期汇总")
            {
                // Per-date columns carry store and employee. Amounts, quantities and counts use
                // SUM, and the rate and price columns use AVG.
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001001, "id", "序号", 80, "", "SUM", true),
                    new CloudFieldEntity(100001002, "depot_code", "店铺编号", 80, "", "", true),
                    new CloudFieldEntity(100001003, "depot_name", "店铺名称", 80, "", "", true),
                    new CloudFieldEntity(100001004, "employe_code", "营业员编号", 80, "", "", true),
                    new CloudFieldEntity(100001005, "employe_name", "营业员名称", 80, "", "", true),
                    new CloudFieldEntity(100001006, "sale_plan_sums", "目标金额", 80, "", "SUM", true),
                    new CloudFieldEntity(100001007, "sale_nums", "销售数量", 80, "", "SUM", true),
                    new CloudFieldEntity(100001008, "sale_sums", "销售金额", 80, "", "SUM", true),
                    new CloudFieldEntity(100001009, "sale_plan_rate", "目标达成率", 80, "", "AVG", true),
                    new CloudFieldEntity(100001010, "sale_singular", "销售笔数", 80, "", "SUM", true),
                    new CloudFieldEntity(100001011, "disc_rate", "折扣率", 80, "", "AVG", true),
                    new CloudFieldEntity(100001012, "joint_rate", "连带率", 80, "", "AVG", true),
                    new CloudFieldEntity(100001013, "customer_price", "客单价", 80, "", "AVG", true),
                    new CloudFieldEntity(100001014, "unit_price", "件单价", 80, "", "AVG", true)
                });
            }
            //按店铺汇总
            if (self.Params.Get("summary").Value == "按店铺汇总")
            {
                // Store summary is the per-date list minus the employee code and name, so rows are
                // per store.
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001001, "id", "序号", 80, "", "SUM", true),
                    new CloudFieldEntity(100001002, "depot_code", "店铺编号", 80, "", "", true),
                    new CloudFieldEntity(100001003, "depot_name", "店铺名称", 80, "", "", true),
                    new CloudFieldEntity(100001006, "sale_plan_sums", "目标金额", 80, "", "SUM", true),
                    new CloudFieldEntity(100001007, "sale_nums", "销售数量", 80, "", "SUM", true),
                    new CloudFieldEntity(100001008, "sale_sums", "销售金额", 80, "", "SUM", true),
                    new CloudFieldEntity(100001009, "sale_plan_rate", "目标达成率", 80, "", "AVG", true),
                    new CloudFieldEntity(100001010, "sale_singular", "销售笔数", 80, "", "SUM", true),
                    new CloudFieldEntity(100001011, "disc_rate", "折扣率", 80, "", "AVG", true),
                    new CloudFieldEntity(100001012, "joint_rate", "连带率", 80, "", "AVG", true),
                    new CloudFieldEntity(100001013, "customer_price", "客单价", 80, "", "AVG", true),
                    new CloudFieldEntity(100001014, "unit_price", "件单价", 80, "", "AVG", true)
                });
            }
            return fields;
        }


        /// <summary>
        /// 参照类型 按日期和 按店铺汇总
        /// </summary>
        /// <returns></returns>
        private DbArray get_filter_data_depot()
        {
            // Only two options; the default given at registration is the first of them.
            DbArray result = new DbArray();
            result.Add(new DbObject("value", "按日期汇总"));
            result.Add(new DbObject("value", "按店铺汇总"));
            return result;
        }
        //-----------------------------------------------------------------------
        //店铺查询营业员业绩表按单
        /// <summary>
        /// 店铺查询营业员业绩表按单
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.thestore.employeachievement.get", "店铺查询营业员业绩表按单")]
        public CloudDataEntity GetReportTheStoreParams()
        {
            // Registers the per-bill store report, whose query method QueryTheStore offers five
            // modes.
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister drr = new DefineReportRegister();
            drr.report_type = EnumDefineReport.查询表;
            // Adds the HQ power, as the head-office registrations do.
            drr.AddPower(EnumDefinePower.HQ);

            // Default mode is "按营业员汇总", chosen from the five options returned by
            // get_filter_dtype_dpt_bill.
            drr.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.系统变量, "filter_date", "按日期查询", "查询条件",
                    null, null, false),
                new DefineReportParam(EnumDefineParam.系统变量, "filter_begdate", "开始日期", "查询条件",
                    DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.系统变量, "filter_enddate", "结束日期", "查询条件",
                    DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.参照变量, "summary", "汇总方式", "查询条件",
                    "按营业员汇总", get_filter_dtype_dpt_bill(), true)
            });

            // Columns for the mode in the current request come from get_report_fields_dpt_bill.
            drr.AddFields(get_report_fields_dpt_bill());
            // Links to QueryTheStore in this class.
            drr.report_query = "QueryTheStore";
            result.Data = JsonHelper.ModelToJson(drr);

            return result;

        }

        /// <summary>
        /// 店铺按单查询
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity QueryTheStore()
        {
            // Five modes in an else-if chain. Four of them call QueryTheStore* methods with
            // base.Depot_Id. The sales-detail mode calls QueryRetail with parameters only, the
            // same call QueryTotal makes.
            CloudDataEntity result = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DAEmployeAchievementReport dq = new DAEmployeAchievementReport();

                //按营业员
                if (self.Params.Get("summary").Value == "按营业员汇总")
                {
                    // Per-salesperson mode, keyed on emp_code alone.
                    string sql = dq.QueryTheStoreDpt(db, self.Params, base.Depot_Id);
                    result.Data = string.Format("select * from {0}", sql);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields_dpt_bill());
                    result.Value = "emp_code";
                }
                else if (self.Params.Get("summary").Value == "按天+营业员汇总")
                {
                    // The day mode keys Value on sure_date and emp_code, the first two columns of
                    // its list.
                    string sql = dq.QueryTheStoreToDayDpt(db, self.Params, base.Depot_Id);
                    result.Data = string.Format("select * from {0}", sql);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields_dpt_bill());
                    result.Value = "sure_date,emp_code";
                }
                else if (self.Params.Get("summary").Value == "按销售明细分摊汇总")
                {
                    // QueryRetail receives no depot id here; any store restriction has to come
                    // from self.Params.
                    string sql = dq.QueryRetail(db, self.Params);
                    result.Data = string.Format("select * from {0}", sql);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields_dpt_bill());
                    // Value holds "code desc" with a direction word, followed by depotid. Both are
                    // columns of the sales-detail list.
                    result.Value = "code desc,depotid";
                }
                else if (self.Params.Get("summary").Value == "按天+店铺+营业员汇总")
                {
                    // Day plus store mode has its own data-layer method but the same Value as the
                    // day mode. Its column list adds depotname.
                    string sql = dq.QueryTheStoreToDayDptName(db, self.Params, base.Depot_Id);
                    result.Data = string.Format("select * from {0}", sql);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields_dpt_bill());
                    result.Value = "sure_date,emp_code";
                }
                else if (self.Params.Get("summary").Value == "按单据类型+营业员汇总")
                {
                    // Document type plus salesperson, keyed on selltype and emp_code.
                    string sql = dq.QueryTheStoreToSellType(db, self.Params, base.Depot_Id);
                    result.Data = string.Format("select * from {0}", sql);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields_dpt_bill());
                    result.Value = "selltype,emp_code";
                }
            }
            return result;
        }

        /// <summary>
        /// 结果集字段列表
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_dpt_bill()
        {
            // Per-bill store lists name the sales amount re_msums. The first two modes also carry
            // a VIP order count, vipordernums.
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();

            //按营业员
            if (self.Params.Get("summary").Value == "按营业员汇总")
            {
                // Per-salesperson columns use six-digit ids from 100003. Counts and amounts use
                // SUM and the reach rate uses AVG.
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100003, "emp_code", "营业员编号", 88, "", "", true),
                    new CloudFieldEntity(100004, "emp_name", "营业员名称", 88, "", "", true),
                    new CloudFieldEntity(100005, "st_dut", "营业员职务", 88, "", "", true),
                    new CloudFieldEntity(100006, "st_work", "营业员工作", 88, "", "", true),                   
                    new CloudFieldEntity(100007, "m_sums", "目标金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100008, "re_msums", "销售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100009, "reach_rate", "目标达成率", 77, "", "AVG", true),
                    new CloudFieldEntity(100010, "stroke_number", "销售笔数", 77, "", "SUM", true),
                    new CloudFieldEntity(100011, "vipordernums", "VIP销售笔数", 77, "", "SUM", true),
                   
                });
            }
            //按天+店铺+营业员
            if (self.Params.Get("summary").Value == "按天+营业员汇总")
            {
                // Day list is the per-salesperson list with sure_date, id 100001, in front.
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001, "sure_date", "销售日期", 88, "", "", true),
                    new CloudFieldEntity(100003, "emp_code", "营业员编号", 88, "", "", true),
                    new CloudFieldEntity(100004, "emp_name", "营业员名称", 88, "", "", true),
                    new CloudFieldEntity(100005, "st_dut", "营业员职务", 88, "", "", true),
                    new CloudFieldEntity(100006, "st_work", "营业员工作", 88, "", "", true),                   
                    new CloudFieldEntity(100007, "m_sums", "目标金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100008, "re_msums", "销售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100009, "reach_rate", "目标达成率", 77, "", "AVG", true),
                    new CloudFieldEntity(100010, "stroke_number", "销售笔数", 77, "", "SUM", true),
                    new CloudFieldEntity(100011, "vipordernums", "VIP销售笔数", 77, "", "SUM", true),
                });
            }
            // Day plus store list repeats the day list with depotname inserted after the date and
            // has no VIP count.
            if (self.Params.Get("summary").Value == "按天+店铺+营业员汇总")
            {
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001, "sure_date", "销售日期", 88, "", "", true),
                    new CloudFieldEntity(100002, "depotname", "销售店铺", 88, "", "", true),
                    new CloudFieldEntity(100003, "emp_code", "营业员编号", 88, "", "", true),
                    new CloudFieldEntity(100004, "emp_name", "营业员名称", 88, "", "", true),
                    new CloudFieldEntity(100005, "st_dut", "营业员职务", 88, "", "", true),
                    new CloudFieldEntity(100006, "st_work", "营业员工作", 88, "", "", true), 
                    new CloudFieldEntity(100007, "m_sums", "目标金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100008, "re_msums", "销售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100009, "reach_rate", "目标达成率", 77, "", "AVG", true),
                    new CloudFieldEntity(100010, "stroke_number", "销售笔数", 77, "", "SUM", true),
                });
            }
            //按单据类型
            if (self.Params.Get("summary").Value == "按单据类型+营业员汇总")
            {
                // selltype takes id 100001101; the other columns keep the same ids as the
                // per-salesperson list.
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001101, "selltype", "单据类型", 88, "", "", true),                  
                    new CloudFieldEntity(100003, "emp_code", "营业员编号", 88, "", "", true),
                    new CloudFieldEntity(100004, "emp_name", "营业员名称", 88, "", "", true),
                    new CloudFieldEntity(100005, "st_dut", "营业员职务", 88, "", "", true),
                    new CloudFieldEntity(100006, "st_work", "营业员工作", 88, "", "", true),                   
                    new CloudFieldEntity(100007, "m_sums", "目标金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100008, "re_msums", "销售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100009, "reach_rate", "目标达成率", 77, "", "AVG", true),
                    new CloudFieldEntity(100010, "stroke_number", "销售笔数", 77, "", "SUM", true)
                });
            }
            // Sales-detail columns describe single bills. They show store, time, bill code,
            // original actual sales, performance share, shared amount, salesperson and bill note,
            // none with an aggregate.
            if (self.Params.Get("summary").Value == "按销售明细分摊汇总")
            {
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001, "depotid", "店铺编号", 88, "", "", true),
                    new CloudFieldEntity(100002, "depotname", "店铺名称", 88, "", "", true), 
                    new CloudFieldEntity(100003, "set_date", "销售时间", 140, "", "",true), 
                    new CloudFieldEntity(100004, "code", "销售单号", 160, "", "",true),
                    new CloudFieldEntity(100011, "fcalcsums", "原实销", 80, "", "",true),
                    new CloudFieldEntity(100012, "yjzb", "业绩占比", 60, "", "",true),
                    new CloudFieldEntity(100013, "yjnums", "占比实销", 80, "", "",true),
                    new CloudFieldEntity(100014, "empname", "营业员", 88, "", "",true),
                    new CloudFieldEntity(100015, "comment", "单据备注", 160, "", "",true)
                });            
            }
            return fields;
        }


        /// <summary>
        /// 参照类型 店铺按单汇总方式
        /// </summary>
        /// <returns></returns>
        private DbArray get_filter_dtype_dpt_bill()
        {
            // Five options, in the order they are added; each string must match the literals in
            // QueryTheStore and get_report_fields_dpt_bill.
            DbArray result = new DbArray();
            result.Add(new DbObject("value", "按营业员汇总"));
            result.Add(new DbObject("value", "按天+营业员汇总"));
            result.Add(new DbObject("value", "按销售明细分摊汇总"));
            result.Add(new DbObject("value", "按天+店铺+营业员汇总"));
            result.Add(new DbObject("value", "按单据类型+营业员汇总"));
            return result;
        }

        //-----------------------------------总部查询------------------------------------
        //总部查询营业员业绩表按单------------------------------------
        /// <summary>
        /// 总部查询营业员业绩表按单
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.totalquery.employeachievement.get", "总部查询营业员业绩表按单")]
        public CloudDataEntity GetReportHeadquartersParams()
        {
            // Registers the head-office per-bill report, served by QueryTotal.
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister drr = new DefineReportRegister();
            drr.report_type = EnumDefineReport.查询表;
            drr.AddPower(EnumDefinePower.HQ);
         
            // Adds a fifth filter, "saletype", defaulting to "线下销售". This class never reads it;
            // the data-layer calls receive it inside self.Params.
            drr.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.系统变量, "filter_date", "按日期查询", "查询条件",
                    null, null, false),
                new DefineReportParam(EnumDefineParam.系统变量, "filter_begdate", "开始日期", "查询条件",
                    DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.系统变量, "filter_enddate", "结束日期", "查询条件",
                    DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.参照变量, "summary", "汇总方式", "查询条件",
                    "按营业员汇总", get_filter_dtype_general_bill(), true),
                new DefineReportParam(EnumDefineParam.参照变量, "saletype", "销售类型", "查询条件",
                    "线下销售", get_filter_selltype_general_bill(), true)
            });
          
            // The general-bill builder handles three modes; any other value gives an empty column
            // list.
            drr.AddFields(get_report_fields_general_bill());
            // Links to QueryTotal, which the branch registration also names.
            drr.report_query = "QueryTotal";
            result.Data = JsonHelper.ModelToJson(drr);

            return result;

        }

        /// <summary>
        /// 结果集字段列表
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_general_bill()
        {
            // Head-office per-bill lists share ids and names with the store per-bill lists. They
            // add depotid, depotname and the item counts strokejs_numbers and vipstrokejs_numbers.
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();

            //按营业员
            if (self.Params.Get("summary").Value == "按营业员汇总")
            {
                // Per-salesperson list adds store code and name in front, since QueryTotalDpt gets
                // no depot id.
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001, "depotid", "店铺编号", 88, "", "", true),
                    new CloudFieldEntity(100002, "depotname", "店铺名称", 88, "", "", true),
                   new CloudFieldEntity(100003, "emp_code", "营业员编号", 88, "", "", true),
                    new CloudFieldEntity(100004, "emp_name", "营业员名称", 88, "", "", true),
                    new CloudFieldEntity(100005, "st_dut", "营业员职务", 88, "", "", true),
                    new CloudFieldEntity(100006, "st_work", "营业员工作", 88, "", "", true), 
                   
                    new CloudFieldEntity(100007, "m_sums", "目标金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100008, "re_msums", "销售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100009, "reach_rate", "目标达成率", 77, "", "AVG", true),
                    new CloudFieldEntity(100010, "stroke_number", "销售笔数", 77, "", "SUM", true),
                    new CloudFieldEntity(100011, "vipordernums", "VIP销售笔数", 77, "", "SUM", true),

                    new CloudFieldEntity(100012, "strokejs_numbers", "销售件数", 77, "", "SUM", true),
                    new CloudFieldEntity(100013, "vipstrokejs_numbers", "VIP销售件数", 77, "", "SUM", true)
                   
                });
            }
            //按天+店铺+营业员
            if (self.Params.Get("summary").Value == "按天+营业员汇总")
            {
                // Day list puts sure_date first with id 100001101, then the per-salesperson
                // columns.
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001101, "sure_date", "销售日期", 88, "", "", true),
                    new CloudFieldEntity(100001, "depotid", "店铺编号", 88, "", "", true),
                    new CloudFieldEntity(100002, "depotname", "店铺名称", 88, "", "", true),
                    new CloudFieldEntity(100003, "emp_code", "营业员编号", 88, "", "", true),
                    new CloudFieldEntity(100004, "emp_name", "营业员名称", 88, "", "", true),
                    new CloudFieldEntity(100005, "st_dut", "营业员职务", 88, "", "", true),
                    new CloudFieldEntity(100006, "st_work", "营业员工作", 88, "", "", true),

                    new CloudFieldEntity(100007, "m_sums", "目标金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100008, "re_msums", "销售金额", 88, "", "SUM", true),
                    new CloudFieldEntity(100009, "reach_rate", "目标达成率", 77, "", "AVG", true),
                    new CloudFieldEntity(100010, "stroke_number", "销售笔数", 77, "", "SUM", true),
                    new CloudFieldEntity(100011, "vipordernums", "VIP销售笔数", 77, "", "SUM", true),
                    new CloudFieldEntity(100012, "strokejs_numbers", "销售件数", 77, "", "SUM", true),
                    new CloudFieldEntity(100013, "vipstrokejs_numbers", "VIP销售件数", 77, "", "SUM", true)
                                       
                });
            }
            // This sales-detail list matches the one in get_report_fields_dpt_bill; both reports
            // fill it from QueryRetail.
            if (self.Params.Get("summary").Value == "按销售明细分摊汇总")
            {
                fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001, "depotid", "店铺编号", 88, "", "", true),
                    new CloudFieldEntity(100002, "depotname", "店铺名称", 88, "", "", true), 
                    new CloudFieldEntity(100003, "set_date", "销售时间", 140, "", "",true), 
                    new CloudFieldEntity(100004, "code", "销售单号", 160, "", "",true),
                    new CloudFieldEntity(100011, "fcalcsums", "原实销", 80, "", "",true),
                    new CloudFieldEntity(100012, "yjzb", "业绩占比", 60, "", "",true),
                    new CloudFieldEntity(100013, "yjnums", "占比实销", 80, "", "",true),
                    new CloudFieldEntity(100014, "empname", "营业员", 88, "", "",true),
                    new CloudFieldEntity(100015, "comment", "单据备注", 160, "", "",true)
                });            
            }
            return fields;
        }


        /// <summary>
        /// 参照类型 总部汇总方式
        /// </summary>
        /// <returns></returns>
        private DbArray get_filter_dtype_general_bill()
        {
            // Three head-office options, checked by the else-if chain in QueryTotal.
            DbArray result = new DbArray();
            result.Add(new DbObject("value", "按营业员汇总"));
            result.Add(new DbObject("value", "按天+营业员汇总"));
            result.Add(new DbObject("value", "按销售明细分摊汇总"));
            return result;
        }

        /// <summary>
        /// Serves both the head-office and the branch registrations. None of its three data-layer
        /// calls receives base.Depot_Id.
        /// </summary>
        public CloudDataEntity QueryTotal()
        {
            // Left without Data, MessageInfo or Value when the mode is not one of the three
            // handled below.
            CloudDataEntity result = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DAEmployeAchievementReport dq = new DAEmployeAchievementReport();

                //按营业员
                if (self.Params.Get("summary").Value == "按营业员汇总")
                {
                    // Per-salesperson mode, keyed on emp_code.
                    string sql = dq.QueryTotalDpt(db, self.Params);
                    result.Data = string.Format("select * from {0}", sql);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields_general_bill());
                    result.Value = "emp_code";
                }
                else  if (self.Params.Get("summary").Value == "按天+营业员汇总") 
                {
                    // Day mode, keyed on sure_date and emp_code, the first and fourth columns of
                    // its list.
                    string sql = dq.QueryTotalToDayDpt(db, self.Params);
                    result.Data = string.Format("select * from {0}", sql);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields_general_bill());
                    result.Value = "sure_date,emp_code";
                }
                else if (self.Params.Get("summary").Value == "按销售明细分摊汇总")
                {
                    // The same QueryRetail call and the same "code desc,depotid" Value as the
                    // sales-detail mode of QueryTheStore.
                    string sql = dq.QueryRetail(db, self.Params);
                    result.Data = string.Format("select * from {0}", sql);
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields_general_bill());
                    result.Value = "code desc,depotid";
                }
                    
            }
            return result;
        }

        /// <summary>
        /// 参照类型 销售类型
        /// </summary>
        /// <returns></returns>
        private DbArray get_filter_selltype_general_bill()
        {
            // Sales-type options: offline, online and all. The registered default is the first.
            DbArray result = new DbArray();
            result.Add(new DbObject("value", "线下销售"));
            result.Add(new DbObject("value", "线上销售"));
            result.Add(new DbObject("value", "全部"));
            return result;
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// 分支机构查询营业员业绩
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.branch.employeachievement.get", "分支机构查询营业员业绩")]
        public CloudDataEntity GetReportBranchParams()
        {
            // Registers the branch report with its own mode list but the head-office columns and
            // query method.
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister drr = new DefineReportRegister();
            drr.report_type = EnumDefineReport.查询表;
            // Restricted to the HQ power like the other head-office registrations.
            drr.AddPower(EnumDefinePower.HQ);
            // Modes come from get_filter_dtype_mch. The default is the same "按营业员汇总", and no
            // "saletype" filter is registered here.
            drr.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.系统变量, "filter_date", "按日期查询", "查询条件",
                    null, null, false),
                new DefineReportParam(EnumDefineParam.系统变量, "filter_begdate", "开始日期", "查询条件",
                    DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.系统变量, "filter_enddate", "结束日期", "查询条件",
                    DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.参照变量, "summary", "汇总方式", "查询条件",
                    "按营业员汇总", get_filter_dtype_mch(), true)
            });

            // Reuses get_report_fields_general_bill, so the registered columns follow its three
            // modes.
            drr.AddFields(get_report_fields_general_bill());
            // Points at QueryTotal, the same query method as the head-office per-bill report.
            drr.report_query = "QueryTotal";
            result.Data = JsonHelper.ModelToJson(drr);

            return result;

        }

        /// <summary>
        /// 参照 分支机构查询汇总类型
        /// </summary>
        /// <returns></returns>
        private DbArray get_filter_dtype_mch()
        {
            // The first two strings are the same literals QueryTotal compares, so those two modes
            // reach its branches.
            DbArray result = new DbArray();
            result.Add(new DbObject("value", "按营业员汇总"));
            result.Add(new DbObject("value", "按天+营业员汇总"));
            result.Add(new DbObject("value", "按单据类型+营业员汇总"));
            
            return result;
        }
    }
}
