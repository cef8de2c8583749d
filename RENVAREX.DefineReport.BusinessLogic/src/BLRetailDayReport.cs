/*
 * Defines a daily retail sales report. GetReport registers a date range, a summary-mode choice and
 * a boolean filter, and points report_query at Query. Query reads the mode from filter_attr and
 * calls the matching DARetailDayReport method. It pairs that with the matching column list and
 * returns SQL text in Data, serialized columns in MessageInfo and "xuhao" in Value. The six option
 * strings in get_filter_dtype must stay identical to the six comparisons in Query.
 */
using System;
using System.Collections.Generic;

using Cloud.Public;
using Cloud.Public.Entity;

using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("销售查询-日报表")]
    public class BLRetailDayReport : BaseBusiness
    {
        //定义报表参数
        [ApiAttr("report.define.retailday.get", "销售查询-日报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            register.report_type = EnumDefineReport.明细报表或流水账报表;

            // filter_begdate defaults to a string with the current year and month and day 01, so
            // it starts at the first of this month. filter_enddate defaults to the current
            // DateTime itself. filter_attr defaults to "按日期查询", which is both the first option and
            // Query's first branch. filter_attr1 defaults to true.
            register.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.日期类型, "filter_begdate", "开始日期", "查询条件",DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.日期类型, "filter_enddate", "结束日期", "查询条件",DateTime.Now),
                new DefineReportParam(EnumDefineParam.数组类型, "filter_attr", "汇总方式", "默认","按日期查询",this.get_filter_dtype()),
                new DefineReportParam(EnumDefineParam.布尔类型, "filter_attr1", "排除营运物料", "默认",true)
            });

            // Equals the name of the Query method below, so the two have to be renamed together.
            register.report_query = "Query";

            result.Data = JsonHelper.ModelToJson(register);

            return result;
        }

        //注册报表查询字段
        private List<CloudFieldEntity> get_report_fields_day()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();

            list.AddRange(new CloudFieldEntity[] { 
                new CloudFieldEntity(100001,"xuhao","序号",50,"","合计",true,false,0),
                new CloudFieldEntity(100002,"setdate","销售日期",80,"","COUNT",true,false,0),
                new CloudFieldEntity(100003,"x_nums","净销售数量",90,"","SUM",true,false,0),
                new CloudFieldEntity(100004,"x_money","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100005,"fcalcsums","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100006,"z_nums","赠送数量",80,"","SUM",true,false,0),
                new CloudFieldEntity(100007,"t_nums","退货数量",80,"","SUM",true,false,0),
                new CloudFieldEntity(100008,"t_money","退货金额",80,"","SUM",true,false,0)
            });

            return list;
        }

        /// <summary>
        /// Day list plus st_type at id 100003. The numeric columns therefore run from 100004 to
        /// 100009.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields_daysttype()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();

            list.AddRange(new CloudFieldEntity[] { 
                new CloudFieldEntity(100001,"xuhao","序号",50,"","合计",true,false,0),
                new CloudFieldEntity(100002,"setdate","销售日期",80,"","COUNT",true,false,0),
                new CloudFieldEntity(100003,"st_type","款式种类",80,"","",true,false,0),
                new CloudFieldEntity(100004,"x_nums","净销售数量",90,"","SUM",true,false,0),
                new CloudFieldEntity(100005,"x_money","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100006,"fcalcsums","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100007,"z_nums","赠送数量",80,"","SUM",true,false,0),
                new CloudFieldEntity(100008,"t_nums","退货数量",80,"","SUM",true,false,0),
                new CloudFieldEntity(100009,"t_money","退货金额",80,"","SUM",true,false,0)
            });

            return list;
        }

        /// <summary>
        /// Same layout as get_report_fields_daysttype, with st_brand as the inserted third column.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields_daybrand()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();

            list.AddRange(new CloudFieldEntity[] { 
                new CloudFieldEntity(100001,"xuhao","序号",50,"","合计",true,false,0),
                new CloudFieldEntity(100002,"setdate","销售日期",80,"","COUNT",true,false,0),
                new CloudFieldEntity(100003,"st_brand","品牌",80,"","",true,false,0),
                new CloudFieldEntity(100004,"x_nums","净销售数量",90,"","SUM",true,false,0),
                new CloudFieldEntity(100005,"x_money","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100006,"fcalcsums","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100007,"z_nums","赠送数量",80,"","SUM",true,false,0),
                new CloudFieldEntity(100008,"t_nums","退货数量",80,"","SUM",true,false,0),
                new CloudFieldEntity(100009,"t_money","退货金额",80,"","SUM",true,false,0)
            });

            return list;
        }

        /// <summary>
        /// Same layout as get_report_fields_daysttype, with selltype as the inserted third column.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields_dayselltype()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();

            list.AddRange(new CloudFieldEntity[] { 
                new CloudFieldEntity(100001,"xuhao","序号",50,"","合计",true,false,0),
                new CloudFieldEntity(100002,"setdate","销售日期",80,"","COUNT",true,false,0),
                new CloudFieldEntity(100003,"selltype","单据类型",80,"","",true,false,0),
                new CloudFieldEntity(100004,"x_nums","净销售数量",90,"","SUM",true,false,0),
                new CloudFieldEntity(100005,"x_money","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100006,"fcalcsums","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100007,"z_nums","赠送数量",80,"","SUM",true,false,0),
                new CloudFieldEntity(100008,"t_nums","退货数量",80,"","SUM",true,false,0),
                new CloudFieldEntity(100009,"t_money","退货金额",80,"","SUM",true,false,0)
            });

            return list;
        }

        /// <summary>
        /// Has no setdate column, so selltype carries the "COUNT" string and id 100002 is skipped.
        /// Ids run 100001, then 100003 to 100009.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields_selltype()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();

            list.AddRange(new CloudFieldEntity[] { 
                new CloudFieldEntity(100001,"xuhao","序号",50,"","合计",true,false,0),
                new CloudFieldEntity(100003,"selltype","单据类型",80,"","COUNT",true,false,0),
                new CloudFieldEntity(100004,"x_nums","净销售数量",90,"","SUM",true,false,0),
                new CloudFieldEntity(100005,"x_money","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100006,"fcalcsums","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100007,"z_nums","赠送数量",80,"","SUM",true,false,0),
                new CloudFieldEntity(100008,"t_nums","退货数量",80,"","SUM",true,false,0),
                new CloudFieldEntity(100009,"t_money","退货金额",80,"","SUM",true,false,0)
            });

            return list;
        }

        /// <summary>
        /// Same layout as get_report_fields_daysttype, with st_xl as the inserted third column.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields_daystxl()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();

            list.AddRange(new CloudFieldEntity[] { 
                new CloudFieldEntity(100001,"xuhao","序号",50,"","合计",true,false,0),
                new CloudFieldEntity(100002,"setdate","销售日期",80,"","COUNT",true,false,0),
                new CloudFieldEntity(100003,"st_xl","款式小类",80,"","",true,false,0),
                new CloudFieldEntity(100004,"x_nums","净销售数量",90,"","SUM",true,false,0),
                new CloudFieldEntity(100005,"x_money","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100006,"fcalcsums","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100007,"z_nums","赠送数量",80,"","SUM",true,false,0),
                new CloudFieldEntity(100008,"t_nums","退货数量",80,"","SUM",true,false,0),
                new CloudFieldEntity(100009,"t_money","退货金额",80,"","SUM",true,false,0)
            });

            return list;
        }

        //注册下拉参数
        public DbArray get_filter_dtype()
        {
            // Query compares each of these strings verbatim, so a change here needs the same
            // change to the matching branch there.
            DbArray arr = new DbArray();
            arr.Add(new DbObject("value", "按日期查询"));
            arr.Add(new DbObject("value", "按日期+款式种类"));
            arr.Add(new DbObject("value", "按日期+品牌"));
            arr.Add(new DbObject("value", "按日期+单据类型"));
            arr.Add(new DbObject("value", "按单据类型"));
            arr.Add(new DbObject("value", "按日期+款式小类"));
            return arr;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            // The handle from self is disposed when this block ends, after whichever branch ran.
            using (var dbrpt = this.self.GetDbReport())
            {
                var da = new DARetailDayReport();
                // A value matching none of the six branches returns the entity with Data,
                // MessageInfo and Value never assigned.
                string type = this.self.Get("filter_attr").Value;
                if (type == "按日期查询")
                {
                    // Each branch passes the handle, self.Params and self.Depot_Id, then prefixes
                    // the returned text with "select * from ".
                    result.Data = "select * from " + da.QueryInfo_day(dbrpt, this.self.Params, this.self.Depot_Id);
                    result.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields_day());
                    // Every column list begins with xuhao, so this Value names a column that
                    // exists in each branch's layout.
                    result.Value = "xuhao";
                }
                else if (type == "按日期+款式种类")
                {
                    result.Data = "select * from " + da.QueryInfo_daysttype(dbrpt, this.self.Params, this.self.Depot_Id);
                    result.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields_daysttype());
                    result.Value = "xuhao";
                }
                else if (type == "按日期+品牌")
                {
                    result.Data = "select * from " + da.QueryInfo_daybrand(dbrpt, this.self.Params, this.self.Depot_Id);
                    result.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields_daybrand());
                    result.Value = "xuhao";
                }
                else if (type == "按日期+单据类型")
                {
                    result.Data = "select * from " + da.QueryInfo_dayselltype(dbrpt, this.self.Params, this.self.Depot_Id);
                    result.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields_dayselltype());
                    result.Value = "xuhao";
                }
                else if (type == "按单据类型")
                {
                    // This is the only mode without a date column, matching
                    // get_report_fields_selltype, which has no setdate.
                    result.Data = "select * from " + da.QueryInfo_selltype(dbrpt, this.self.Params, this.self.Depot_Id);
                    result.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields_selltype());
                    result.Value = "xuhao";
                }
                else if (type == "按日期+款式小类")
                {
                    result.Data = "select * from " + da.QueryInfo_daystxl(dbrpt, this.self.Params, this.self.Depot_Id);
                    result.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields_daystxl());
                    result.Value = "xuhao";
                }
            }
            return result;
        }
    }
}
