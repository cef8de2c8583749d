/*
 * Defines the style-tracking report and serves its ten-step query. GetReport registers two
 * permissions, a date range, a grouping-mode filter, the column list and the caption, and returns
 * the step labels in MessageInfo. Query runs DAStyleBusiness.GetData1 on the table named in
 * exec_temptable at every step. Step 10 also returns SQL that reads and removes the finished rows,
 * and it ends the progress bar. The column list is rebuilt from the current filter_dtype value
 * each time it is requested, so the columns shown depend on the grouping chosen.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;

using Cloud.Public;
using Cloud.Public.Entity;

using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("款式跟踪报表")]
    public class BLStyleBusiness : BaseBusiness
    {
        #region  Api
        [ApiAttr("report.define.stybusiness.query","款式跟踪报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            //：8个报表定义必须设置填充
            DefineReportRegister param = new DefineReportRegister();
            param.report_type = EnumDefineReport.report;
            param.AddPower(EnumDefinePower.仓店进销存报表);
            param.AddPower(EnumDefinePower.单仓店报表);
            
            // The begin date defaults to the first of the current month and the end date to today.
            // The grouping filter defaults to "按款式汇总", one of the nine values in get_filter_dtype
            // and a string that get_report_fields tests.
            param.AddFilter(new DefineReportParam[] { 
                new DefineReportParam(EnumDefineParam.DateLine,"filter_begdate","开始时间","开始时间",DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.DateLine,"filter_enddate","结束时间","结束时间",DateTime.Now.ToString("yyyy-MM-dd")), 
                new DefineReportParam(EnumDefineParam.SelectTable,"filter_dtype","汇总方式","汇总方式","按款式汇总",this.get_filter_dtype()) 
                });

            // get_report_fields reads filter_dtype from the current request. If that value matches
            // none of the tested strings, only 序号 and the quantity-only columns from the else
            // branches are registered.
            param.AddFields(this.get_report_fields());
            //：设置默认ＳＱＬ和说明
            param.report_query = "Query";

            // The caption is display text only. It records, for each document type, whether the
            // chosen store is matched against the receiving or the shipping location, and which
            // amounts the 按店铺+结算金额汇总 mode shows.
            param.report_caption =
                "报表说明：\r\n" +
                "================================================\r\n" +
                "选择条件：选择仓店、款式、开始日期、结束日期\r\n" +
                "生产计划单：按选择仓店关联单据收货地查询；\r\n" +
                "入库单：按选择仓店关联单据收货地查询；\r\n" +
                "订货单：按选择仓店关联单据收货地查询；\r\n" +
                "订货发货：按选择仓店关联单据收货地查询；\r\n" +
                "补货发货：按选择仓店关联单据收货地查询；\r\n" +
                "铺货发货：按选择仓店关联单据收货地查询；\r\n" +
                "买断发货：按选择仓店关联单据收货地查询；\r\n" +
                "退货发货：按选择仓店关联单据发货地查询；\r\n" +
                "跨区调拨收货：按选择仓店关联单据收货地查询；\r\n" +
                "零售：按选择仓店关联单据仓店查询；\r\n" +
                "店铺库存：按选择仓店中的店铺类别关联查询（结束时间的仓店目前库存）；\r\n" +
                "总仓库存：按选择仓店中的总仓类别（0）关联查询（当前可配库存）；\r\n" +
                "\r\n汇总方式\r\n按店铺+结算金额汇总\r\n除了零售单是取实销金额，店铺库存、仓库库存取原价金额，其余都取结算价金额\r\n\r\n"
                ;

            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(param);

            // 设置进度条
            DbArray steps = new DbArray();
            // Query tests only "01,生产计划" and "10,汇总数据" as exact strings; steps 02 to 09 all take
            // its middle branch. Those two labels must stay identical in both methods.
            steps.Add(new DbObject("step", "01,生产计划"));
            steps.Add(new DbObject("step", "02,入库"));
            steps.Add(new DbObject("step", "03,订货"));
            steps.Add(new DbObject("step", "04,订补铺买断发货"));
            steps.Add(new DbObject("step", "05,退货发货"));
            steps.Add(new DbObject("step", "06,跨区调拨发货"));
            steps.Add(new DbObject("step", "07,跨区调拨收货"));
            steps.Add(new DbObject("step", "08,零售"));
            steps.Add(new DbObject("step", "09,库存"));
            steps.Add(new DbObject("step", "10,汇总数据"));
            result.MessageInfo = JsonHelper.ModelToJson<DbArray>(steps);

            return result;
        }

        // 设置显示字段
        private List<CloudFieldEntity> get_report_fields()
        {
            // Columns are appended in blocks, each guarded by the grouping mode. The final column
            // order is the order of the blocks below.
            List<CloudFieldEntity> cols = new List<CloudFieldEntity>();
            cols.AddRange(new CloudFieldEntity[] { 
                new CloudFieldEntity(100001,"xuhao","序号",50,"","COUNT",true,false),
            });

            // For example, "按店铺+款式汇总" yields 序号, the store id and name, the five style columns,
            // the three plan, inbound and order quantities, and the ten shipment, retail and stock
            // quantities. That is 21 columns, with no 补货/铺货/买断 block, since that block needs a
            // 一级结算方 mode.
            string dtype = this.self.Get("filter_dtype").Value;

            if (dtype == "按店铺分区+波段汇总")
            {
                cols.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(100001,"depotarea","店铺分区",100,"","",true,false),
                    new CloudFieldEntity(100002,"st_bd","款式波段",100,"","",true,false),
                });
            }

            // Four store modes add the store columns. "按店铺分区+波段汇总" is not among them and gets its
            // own area block above.
            if (dtype == "按店铺汇总" || dtype == "按店铺+款式汇总" || dtype == "按店铺+结算金额汇总" || dtype=="按店铺+款色汇总")
            {
                cols.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(100001,"depotid","店铺编号",80,"","",true,false),
                    new CloudFieldEntity(100001,"depotname","店铺名称",80,"","",true,false),
                });
            }

            if (dtype == "按一级结算方汇总" || dtype == "按一级结算方+款式汇总")
            {
                cols.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(100001,"merchantid","结算方编号",80,"","",true,false),
                    new CloudFieldEntity(100001,"merchantname","结算方名称",80,"","",true,false),
                });
            }

            
            // The style-colour block and the style block below test disjoint sets of modes, so at
            // most one of them is added. 款式波段 therefore appears at most once per mode, including
            // "按店铺分区+波段汇总", which adds it in its own block.
            if(dtype=="按款色汇总"||dtype=="按店铺+款色汇总")
            {
                cols.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(100002,"st_bd","款式波段",80,"","",true,false),
                    new CloudFieldEntity(100003,"helpid","款式助记码",100,"","",true,false),
                    new CloudFieldEntity(100004,"first_fhdate","首次发货日期",100,"","",true,false),
                    new CloudFieldEntity(100005,"styleid","款式编号",100,"","",true,false),
                    new CloudFieldEntity(100006,"stylename","款式名称",100,"","",true,false),
                      new CloudFieldEntity(100005,"colorid","颜色编号",100,"","",true,false),
                    new CloudFieldEntity(100006,"colorname","颜色名称",100,"","",true,false),
                });
            }

            if (dtype == "按款式汇总" || dtype == "按店铺+款式汇总" || dtype == "按一级结算方+款式汇总")
            {
                cols.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(100002,"st_bd","款式波段",80,"","",true,false),
                    new CloudFieldEntity(100003,"helpid","款式助记码",100,"","",true,false),
                    new CloudFieldEntity(100004,"first_fhdate","首次发货日期",100,"","",true,false),
                    new CloudFieldEntity(100005,"styleid","款式编号",100,"","",true,false),
                    new CloudFieldEntity(100006,"stylename","款式名称",100,"","",true,false),
                });
            }

            // Only "按店铺+结算金额汇总" gets paired quantity and amount columns. The fifth argument
            // repeats the source name for both columns of a pair, while their captions read 数量 and
            // 结算价金额.
            if (dtype == "按店铺+结算金额汇总")
            {
                cols.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(1,"scjh_nums","数量",100,"生产计划","SUM",true,false),
                    new CloudFieldEntity(1,"scjh_sums","结算价金额",130,"生产计划","SUM",true,false),
                    new CloudFieldEntity(1,"rk_nums","数量",100,"入库","SUM",true,false),
                    new CloudFieldEntity(1,"rk_sums","结算价金额",130,"入库","SUM",true,false),
                    new CloudFieldEntity(1,"dh_nums","数量",100,"订货","SUM",true,false),
                    new CloudFieldEntity(1,"dh_sums","结算价金额",130,"订货","SUM",true,false),
                });
            }
            else
            {
                // Every other mode, including an unrecognised filter value, gets these three
                // quantity columns with the source name as the caption.
                cols.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(1,"scjh_nums","生产计划",100,"","SUM",true,false),
                    new CloudFieldEntity(1,"rk_nums","入库",100,"","SUM",true,false),
                    new CloudFieldEntity(1,"dh_nums","订货",100,"","SUM",true,false),
                });
            }

            // Only the two 一级结算方 modes add separate 补货, 铺货 and 买断 columns. They sit between the
            // order quantities and the shipment block.
            if (dtype == "按一级结算方汇总" || dtype == "按一级结算方+款式汇总")
            {
                cols.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(1,"bh_nums","补货",100,"","SUM",true,false),
                    new CloudFieldEntity(1,"ph_nums","铺货",100,"","SUM",true,false),
                    new CloudFieldEntity(1,"md_nums","买断",100,"","SUM",true,false),
                });
            }

            // In this mode retail is shown as 实销价金额, and both stock sources as 原价金额. This matches
            // the caption's note that only these columns differ from settlement-price amounts.
            if (dtype == "按店铺+结算金额汇总")
            {
                cols.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(1,"dhfh_nums","数量",100,"订货发货","SUM",true,false),
                    new CloudFieldEntity(1,"dhfh_sums","结算价金额",100,"订货发货","SUM",true,false),
                    new CloudFieldEntity(1,"bhfh_nums","数量",100,"补货发货","SUM",true,false),
                    new CloudFieldEntity(1,"bhfh_sums","结算价金额",100,"补货发货","SUM",true,false),
                    new CloudFieldEntity(1,"phfh_nums","数量",100,"铺货发货","SUM",true,false),
                    new CloudFieldEntity(1,"phfh_sums","结算价金额",100,"铺货发货","SUM",true,false),
                    new CloudFieldEntity(1,"mdfh_nums","数量",100,"买断发货","SUM",true,false),
                    new CloudFieldEntity(1,"mdfh_sums","结算价金额",100,"买断发货","SUM",true,false),
                    new CloudFieldEntity(1,"thfh_nums","数量",100,"退货发货","SUM",true,false),
                    new CloudFieldEntity(1,"thfh_sums","结算价金额",100,"退货发货","SUM",true,false),
                    new CloudFieldEntity(1,"kqdbfh_nums","数量",100,"跨区调拨发货","SUM",true,false),
                    new CloudFieldEntity(1,"kqdbfh_sums","结算价金额",100,"跨区调拨发货","SUM",true,false),
                    new CloudFieldEntity(1,"kqdbsh_nums","数量",100,"跨区调拨收货","SUM",true,false),
                    new CloudFieldEntity(1,"kqdbsh_sums","结算价金额",100,"跨区调拨收货","SUM",true,false),
                    new CloudFieldEntity(1,"retail_nums","数量",100,"零售","SUM",true,false),
                    new CloudFieldEntity(1,"fcalcsums","实销价金额",100,"零售","SUM",true,false),
                    new CloudFieldEntity(1,"k_num","数量",100,"店铺库存","SUM",true,false),
                    new CloudFieldEntity(1,"k_jpsums","原价金额",100,"店铺库存","SUM",true,false),
                    new CloudFieldEntity(1,"p_num","数量",100,"仓库可配","SUM",true,false),
                    new CloudFieldEntity(1,"p_jpsums","原价金额",100,"仓库可配","SUM",true,false),
                });
            }
            else
            {
                // All other modes get quantity-only shipment, retail and stock columns, captioned
                // with the source name.
                cols.AddRange(new CloudFieldEntity[] { 
                    new CloudFieldEntity(1,"dhfh_nums","订货发货",100,"","SUM",true,false),
                    new CloudFieldEntity(1,"bhfh_nums","补货发货",100,"","SUM",true,false),
                    new CloudFieldEntity(1,"phfh_nums","铺货发货",100,"","SUM",true,false),
                    new CloudFieldEntity(1,"mdfh_nums","买断发货",100,"","SUM",true,false),
                    new CloudFieldEntity(1,"thfh_nums","退货发货",100,"","SUM",true,false),
                    new CloudFieldEntity(1,"kqdbfh_nums","跨区调拨发货",100,"","SUM",true,false),
                    new CloudFieldEntity(1,"kqdbsh_nums","跨区调拨收货",100,"","SUM",true,false),
                    new CloudFieldEntity(1,"retail_nums","零售",100,"","SUM",true,false),
                    new CloudFieldEntity(1,"k_num","店铺库存",100,"","SUM",true,false),
                    new CloudFieldEntity(1,"p_num","仓库可配库存",100,"","SUM",true,false),
                });
            }

            return cols;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            // The DbReport is disposed when the using block ends, whichever branch runs.
            using (DbReport vDbReport = self.GetDbReport())
            {
                DAStyleBusiness bll = new DAStyleBusiness();
                // Every step, including 01, takes the table name from exec_temptable; no temp
                // table is created in this method.
                string acttemptable = self.Get("exec_temptable").Value;

                // At the final step, GetData1 returns the table name used in the SQL below. The
                // column list sent with it is rebuilt from this request's filter_dtype.
                if (self.Get("exec_step").Value == "10,汇总数据")
                {
                    string tempTable = bll.GetData1(vDbReport, self.Params, acttemptable);
                    result.Data = tempTable;
                    // The SQL returns TOP @@ROWCOUNT rows ordered by xuhao, then deletes the rows
                    // with those xuhao values from the same table.
                    result.Data = string.Format(@"
SELECT TOP @@ROWCOUNT a.*
FROM {0} a 
ORDER BY a.xuhao

DELETE FROM {0} WHERE xuhao IN(SELECT TOP @@ROWCOUNT a.xuhao FROM {0} a ORDER BY a.xuhao) 
", tempTable);
                    DbObject act = new DbObject();
                    act.Set("temptable", tempTable);
                    act.Set("cols", JsonHelper.ModelToJson<List<CloudFieldEntity>>(this.get_report_fields()));
                    result.MessageInfo = JsonHelper.ModelToJson<DbObject>(act);

                    result.Tag = 1; // 结束进度条
                }
                else if (self.Get("exec_step").Value == "01,生产计划")
                {
                    // At step 01, GetData1's return value becomes Data, unlike the middle steps,
                    // which echo the incoming name.
                    result.Data = bll.GetData1(vDbReport, self.Params, acttemptable);
                }
                else
                {
                    // Steps 02 to 09, and any unmatched label, discard GetData1's return value and
                    // echo the incoming table name, so the next step targets the same table.
                    bll.GetData1(vDbReport, self.Params, acttemptable);
                    result.Data = acttemptable;
                }
            }
            return result;
        }

        #endregion

        private DbArray get_filter_dtype()
        {
            DbArray result = new DbArray();
            // These nine strings must match the literals compared in get_report_fields exactly. A
            // value added here without a branch there gets only 序号 and the default quantity
            // columns.
            result.Add(new DbObject("value", "按款色汇总"));
            result.Add(new DbObject("value", "按款式汇总"));
            result.Add(new DbObject("value", "按店铺分区+波段汇总"));
            result.Add(new DbObject("value", "按店铺+款式汇总"));
            result.Add(new DbObject("value", "按店铺+款色汇总"));
            result.Add(new DbObject("value", "按店铺汇总"));
            result.Add(new DbObject("value", "按店铺+结算金额汇总"));
            result.Add(new DbObject("value", "按一级结算方+款式汇总"));
            result.Add(new DbObject("value", "按一级结算方汇总"));
            return result;
        }

    }
}
