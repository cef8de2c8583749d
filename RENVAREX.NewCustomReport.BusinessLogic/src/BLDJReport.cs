/*
 * Registers and runs a tabular price report. GetReportParams returns a JSON register that declares
 * the filters and names Query as the method that runs the report. Query checks the comma-separated
 * price list when that mode is on, has DADJReport build a result table, and returns a select over
 * that table plus a column layout. The two methods share only the request parameters on
 * self.Params, so the filter keys declared here (filter_dtype, prices, begprice, endprice) are
 * what Query and the data layer read. The column layout is a fixed list and does not come from the
 * built table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("查询定价 报表")]
    public class BLDJReport : BaseBusiness
    {
        /// <summary>
        /// 获取报表查询参数
        /// 根据接口编码获取这个接口所能查询的报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.newcustomer.dj.query", "查询定价")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister reg_entity = new DefineReportRegister();
            reg_entity.report_type = EnumDefineReport.表格型报表;
            // Only account-type users get the 联盟区域 power; other user types register the report
            // with no power entry.
            if (self.Params.UserType == EnumUserType.账户)
            {
                reg_entity.AddPower(EnumDefinePower.联盟区域);
            }
            // filter_dtype defaults to true, so unless the user unticks it, Query validates the
            // prices text (default "100,200"). begprice and endprice default to 100 and 200.
            reg_entity.AddFilter
                (
                    new DefineReportParam(EnumDefineParam.文本是非, "filter_dtype", "按定价逗号分隔查询", "默认,不勾选则按定价区间查询", true, null, true),
                    new DefineReportParam(EnumDefineParam.文本整数, "prices", "定价(逗号分隔)","查询条件", "100,200", null, true),
                    new DefineReportParam(EnumDefineParam.文本整数, "begprice", "定价开始","查询条件", 100, null, true),
                    new DefineReportParam(EnumDefineParam.文本整数, "endprice", "定价结束","查询条件", 200, null, true)
                );
            // Points the caller at the public Query method below as the one that runs the report.
            reg_entity.report_query = "Query";

            result.Data = JsonHelper.ModelToJson(reg_entity);

            return result;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbReport db = self.GetDbReport())
            {
                String tb;
                DADJReport da = new DADJReport();

                // Validation runs only in price-list mode; in range mode the parameters go to the
                // data layer unchecked.
                if (self.Params.Get("filter_dtype").ToBool())
                {
                    // RemoveEmptyEntries drops blanks, so "100,,200," gives two entries, while
                    // empty text or only commas gives none and raises the first message.
                    String[] prices = self.self.Params.Get("prices").Value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    if (prices.Count() == 0)
                    {
                        self.ShowRaiseMessage("定价价格以英文逗号,分隔");
                    }
                    foreach (String p in prices)
                    {
                        decimal price;
                        // Each entry must parse as a decimal, so "100,12.5" passes and "100,abc"
                        // raises the second message for "abc". Under the default number styles,
                        // surrounding spaces such as " 200" still parse.
                        if (!decimal.TryParse(p, out price))
                        {
                            self.ShowRaiseMessage("定价价格必须是整数或者小数,且以英文逗号,分隔");
                        }
                    }
                }

                // The data layer gets the full parameter set and returns the name of the table
                // that holds the report rows.
                tb = da.QueryReport(db, self.Params);

                // Data is a SQL select over that table rather than the rows themselves, and Value
                // names xuhao as the row key column.
                result.Data = "select * from " + tb;
                                
                // MessageInfo carries the column definitions as JSON; the list built for it is
                // fixed.
                result.MessageInfo = JsonHelper.ModelToJson(get_report_fields(db, tb));
                result.Value = "xuhao";
            }

            return result;
        }

        /// <summary>
        /// 获取单据状态
        /// </summary>
        /// <returns></returns>
        DbArray get_filter_bit_states()
        {
            DbArray arry = new DbArray();
            arry.Add(new DbObject("value", "已审核"));
            arry.Add(new DbObject("value", "已登帐"));
            return arry;
        }
        /// <summary>
        /// 获取报表-字段参数
        /// </summary>
        /// <param name="tbname"></param>
        /// <returns></returns>
        List<CloudFieldEntity> get_report_fields(DbFactory db, String tbname)
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // Only xuhao (合计) and merchantid and depotid (COUNT) carry a value in the sixth
            // argument; every other column leaves it empty.
            fields.AddRange(new CloudFieldEntity[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","合计",true,false,0),
                new CloudFieldEntity(100002,"merchantid","结算方",80,"","COUNT",true,false,0),
                new CloudFieldEntity(100003,"merchantname","结算方名称",100,"","",true,false,0),

                new CloudFieldEntity(100003,"depotid","店铺编号",80,"","COUNT",true,false,0),
                new CloudFieldEntity(100003,"depotname","店铺名称",100,"","",true,false,0),

                new CloudFieldEntity(100003,"styleid","款式编号",80,"","",true,false,0),
                new CloudFieldEntity(100005,"stylename","款式名称",80,"","",true,false,0),
                
                new CloudFieldEntity(100006,"colorid","颜色",80,"","",true,false,0),
                new CloudFieldEntity(100007,"colorname","颜色名称",80,"","",true,false,0),

                new CloudFieldEntity(100008,"dj_price","定价",80,"","",true,false,0),
                new CloudFieldEntity(100009,"cr_date","创建时间",150,"","",true,false,0)
            });
            return fields;
        }
        
        /// <summary>
        /// 获取定义参数取值方式
        /// </summary>
        /// <returns></returns>
        DbArray get_filter_dtype()
        {
            // Builds dropdown options in the value-keyed DbObject shape that 下拉单选 filters take.
            DbArray arry = new DbArray();
            arry.Add(new DbObject("value", "按店铺+款式汇总"));
            arry.Add(new DbObject("value", "按店铺+款色汇总"));
            arry.Add(new DbObject("value", "按款式汇总"));
            arry.Add(new DbObject("value", "按款色汇总"));
            arry.Add(new DbObject("value", "按店铺 + 定价汇总"));
            return arry;
        }
    }
}
