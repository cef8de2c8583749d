/*
 * Registers the merchant-profit report definition and then serves its stepwise query. GetReport
 * packs the filters, the permission, the column list, the caption and the query entry name into
 * DefineReportRegister JSON, and sends the seven step labels in MessageInfo. Query is then called
 * once per step, with exec_step set to one of those labels. Step 01 starts from two temp table
 * names, steps 02 to 06 work on the pair passed in as "first@second", and step 07 returns SQL that
 * reads out the finished rows. The labels in GetReport and the string tests in Query must stay
 * identical.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;

using Cloud.Public;
using Cloud.Public.Entity;

using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("查询联营利润分析表")]
    public class BLMerchantProfit : BaseBusiness
    {
        #region  Api
        [ApiAttr("report.define.merchantprofit.query", "查询联营利润分析表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            //：8个报表定义必须设置填充
            DefineReportRegister param = new DefineReportRegister();
            param.report_type = EnumDefineReport.report;
            param.AddPower(EnumDefinePower.联营商结算表);

            // The begin date defaults to the first day of the current month. Each select filter
            // defaults to the first entry of its option list, so those defaults must stay equal to
            // a value returned by get_filter_dtype or get_filter_cost.
            param.AddFilter(new DefineReportParam[] { 
                new DefineReportParam(EnumDefineParam.DateLine,"filter_begdate","查询年月","查询年月",DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.SelectTable,"filter_dtype","结算价金额取值","结算价金额取值","零售单结算价",this.get_filter_dtype()),
                new DefineReportParam(EnumDefineParam.SelectTable,"filter_cost","成本金额取值","成本金额取值","款式计划成本",this.get_filter_cost()) 
                });

            // The same column list is serialized again at step 07. report_query names the Query
            // method of this class.
            param.AddFields(this.get_report_fields());
            //：设置默认ＳＱＬ和说明
            param.report_query = "Query";

            // The caption is display text only; nothing in this class is computed from it.
            param.report_caption =
                "报表说明：\r\n"+
                "================================================\r\n"+
                "查询条件：选择月份、选择联营商\r\n"+
                "其它条件：\r\n"+
                "1、零售结算金额=零售单结算价*零售单数量或者零售单实销价*零售单数量\r\n"+
                "2、成本金额=款式计划成本价*零售单数量或者单据实际成本价*零售单数量\r\n"+
                "\r\n" +
                "字段说明：\r\n" +
                "结算方助记码：选择联营商的助记码编号\r\n"+
                "结算方编号：\t选择联营商的结算方编号\r\n" +
                "结算方名称：\t选择联营商的结算方名称\r\n" +
                "零售现价金额：选择月份的零售金额（现价）排除物料款的销售\r\n" +
                "零售结算金额：选择月份的结算价或者实销金额  排除物料款的销售\r\n" +
                "固定款式提成金额：选择月份固定款式结算价*销售数量\r\n"+
                "新旧款提成金额：当月指定的新款提成*当月指定的新款销售结算金额+当月指定的旧款提成*旧款（排除物料与固定款）销售结算金额\r\n"+
                "折扣范围提成金额：当月指定的范围提成比例*选择月份的结算价金额 排除物料与固定款的销售\r\n"+
                "吊牌价提成金额：SUM(零售结算价*数量-吊牌价*数量*提成比例)  排除物料款与固定款的销售\r\n"+
                "折扣：（折扣范围提成金额+新旧款提成金额+吊牌价提成金额）/ 零售现价金额\r\n"+
                "零售成本金额：选择款式成本计算方式*零售数量，排除物料款的销售\r\n"+
                "物料发货结算金额：取设置物料款式的月发货结算价金额。\r\n"+
                "物料发货成本金额：取设置物料款式的月发货数量*表头部分的成本取值方式。\r\n"+
                "折让金额：取录入1081007结算方收款凭证界面【摘要】为【折让】字段的收款凭证已收金额\r\n"+
                "毛利金额：折扣范围提成金额+固定款式提成金额+新旧款提成金额+吊牌价提成金额-零售成本金额-物料发货成本金额+物料发货结算金额-折让金额\r\n"+
                "毛利率：毛利金额/(折扣范围提成金额+固定款式提成金额+新旧款提成金额+吊牌价提成金额+物料发货结算额)\r\n"+
                "税费：\t【（折扣范围提成金额+固定款式提成金额+新旧款提成金额+吊牌价提成金额+物料发货结算金额-折让金额）/1.17】*税费比例\r\n"+
                "税后毛利：\t毛利金额-税费\r\n"+
                "费用：\t商城付款凭证界面的应收金额。\r\n"+
                "利润：\t税后毛利-费用\r\n"
                ;

            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(param);

            // 设置进度条
            DbArray steps = new DbArray();
            // Each step is written as "NN,label". Query compares the 01 and 07 labels as exact
            // strings. A renamed 07 label would fall into the middle branch, which echoes the
            // table names and never sets Tag.
            steps.Add(new DbObject("step", "01,查询销售数据"));
            steps.Add(new DbObject("step", "02,固定款式提成金额"));
            steps.Add(new DbObject("step", "03,新旧款提成金额"));
            steps.Add(new DbObject("step", "04,折扣范围提成金额"));
            steps.Add(new DbObject("step", "05,吊牌价提成金额"));
            steps.Add(new DbObject("step", "06,折扣&物料&折让"));
            steps.Add(new DbObject("step", "07,毛利和利润"));
            result.MessageInfo = JsonHelper.ModelToJson<DbArray>(steps);

            return result;
        }

        // 设置显示字段
        private List<CloudFieldEntity> get_report_fields()
        {
            // The list holds 23 columns in a fixed order: six identifying columns with ids 100001
            // to 100006, then measure columns with id 1. The sixth argument is SUM for amounts,
            // COUNT for 序号 and AVG for 折扣.
            List<CloudFieldEntity> cols = new List<CloudFieldEntity>();
            cols.AddRange(new CloudFieldEntity[] { 
                new CloudFieldEntity(100001,"xuhao","序号",50,"","COUNT",true,false),
                new CloudFieldEntity(100002,"set_yearmonth","年月",80,"","",true,false),
                new CloudFieldEntity(100003,"gettypename","客户提成方式",150,"","",true,false),
                new CloudFieldEntity(100004,"merchantid","结算方编号",80,"","",true,false),
                new CloudFieldEntity(100005,"merchantname","结算方名称",100,"","",true,false),
                new CloudFieldEntity(100006,"helpid","助记码",80,"","",true,false),
                new CloudFieldEntity(1,"retail_xpsums","零售现价金额",100,"","SUM",true,false),
                new CloudFieldEntity(1,"retail_spsums","零售结算金额",100,"","SUM",true,false),
                new CloudFieldEntity(1,"sty_dissums","固定款式提成金额",110,"","SUM",true,false),
                new CloudFieldEntity(1,"newold_dissums","新旧款提成金额",110,"","SUM",true,false),
                new CloudFieldEntity(1,"discount_dissums","折扣范围提成金额",110,"","SUM",true,false),
                new CloudFieldEntity(1,"xprice_dissums","吊牌价提成金额",110,"","SUM",true,false),
                new CloudFieldEntity(1,"discount","折扣",80,"","AVG",true,false),
                new CloudFieldEntity(1,"costsums","零售成本金额",80,"","SUM",true,false),
                new CloudFieldEntity(1,"wl_spsums","物料发货结算金额",110,"","SUM",true,false),
                new CloudFieldEntity(1,"wl_costsums","物料发货成本金额",110,"","SUM",true,false),
                new CloudFieldEntity(1,"cutsums","折让金额",80,"","SUM",true,false),
                new CloudFieldEntity(1,"mlsums","毛利金额",80,"","SUM",true,false),
                new CloudFieldEntity(1,"mll","毛利率",80,"","SUM",true,false),
                new CloudFieldEntity(1,"taxsums","税费",80,"","SUM",true,false),
                new CloudFieldEntity(1,"after_mlsums","税后毛利",80,"","SUM",true,false),
                new CloudFieldEntity(1,"fysums","费用",80,"","SUM",true,false),
                new CloudFieldEntity(1,"profit","利润",80,"","SUM",true,false),
            });

            return cols;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            // The DbReport is disposed when the using block ends, whichever step branch ran.
            using (DbReport vDbReport = self.GetDbReport())
            {
                DAMerchantProfit bll = new DAMerchantProfit();
                // Only the year and month of filter_begdate are kept, so any day chosen within a
                // month selects that whole month. The same string goes to every GetData1 call.
                string yearmonth = self.Get("filter_begdate").ToDateTime().ToString("yyyy-MM");

                // exec_temptable must contain an '@', since index 1 of the split is read. GetData1
                // runs once more on the pair, and the table name it returns is put into the SQL.
                if (self.Get("exec_step").Value == "07,毛利和利润")
                {
                    string acttemptable = self.Get("exec_temptable").Value; //临时表@零售业态取值表
                    string tempTable1 = acttemptable.Split('@')[0];
                    string tempTable2 = acttemptable.Split('@')[1];
                    string tempTable = bll.GetData1(vDbReport, self.Params, tempTable1, tempTable2, yearmonth);

                    result.Data = tempTable;
                    // The SQL selects TOP @@ROWCOUNT rows ordered by xuhao, then deletes the rows
                    // with those xuhao values. Rows that are handed out are therefore removed from
                    // the temp table.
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
                else if (self.Get("exec_step").Value == "01,查询销售数据")
                {
                    // Step 01 takes two names from GetTempTable and returns whatever GetData1
                    // gives back. The later branches expect exec_temptable in the form
                    // "first@second".
                    string tempTable1 = self.GetTempTable;
                    string tempTable2 = self.GetTempTable;

                    result.Data = bll.GetData1(vDbReport, self.Params, tempTable1, tempTable2, yearmonth);
                }
                else
                {
                    string acttemptable = self.Get("exec_temptable").Value; //临时表@零售业态取值表
                    string tempTable1 = acttemptable.Split('@')[0];
                    string tempTable2 = acttemptable.Split('@')[1];
                    // Steps 02 to 06, and any unmatched label, discard GetData1's return value and
                    // echo acttemptable, so the next step gets the same pair of tables.
                    bll.GetData1(vDbReport, self.Params,  tempTable1, tempTable2, yearmonth);

                    result.Data = acttemptable;
                }
            }
            return result;
        }

        #endregion

        private DbArray get_filter_dtype()
        {
            DbArray result = new DbArray();
            // The first option equals the filter default. The two values match the two ways that
            // caption item 1 gives for the retail settlement amount.
            result.Add(new DbObject("value", "零售单结算价"));
            result.Add(new DbObject("value", "零售单实销价"));
            return result;
        }

        private DbArray get_filter_cost()
        {
            DbArray result = new DbArray();
            // The first option equals the filter default. The two values match the two cost bases
            // in caption item 2.
            result.Add(new DbObject("value", "款式计划成本"));
            result.Add(new DbObject("value", "单据实际成本"));
            return result;
        }
    }
}
