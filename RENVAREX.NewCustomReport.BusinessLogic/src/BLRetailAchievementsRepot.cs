/*
 * Registers and serves a sales performance report that compares a sales period with the same
 * period of the previous year. GetReport describes four required dates and an amount-type
 * dropdown. Query checks that the sales range lies within one calendar year and then asks
 * DARetailAchievementsRepot for the months involved. It uses those months to obtain a select
 * source and to build the matching month target columns. The amount type chosen decides whether
 * settlement or actual-sales fields make up the column set.
 */
using System;
using Cloud.Public;
using RENVAREX.NewCustomReport.DataAccess;
using Cloud.Public.Entity;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("销售业绩分析报表")]
    public class BLRetailAchievementsRepot : BaseBusiness
    {
        [ApiAttr("report.newcustom.retail.achievements.get", "销售业绩分析报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister register = new DefineReportRegister();
            // The report type here is the month/day composite table filter, unlike the plain
            // date-range reports.
            register.report_type = EnumDefineReport.月日综合表格过滤;
            // power
            register.AddPower(EnumDefinePower.报表);
            // date fliter
            register.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.日期,"filter_begdate","销售开始日期","查询条件",DateTime.Now.ToString("yyyy-MM-01"),null,true),
                new DefineReportParam(EnumDefineParam.日期,"filter_enddate","销售结束日期","查询条件",DateTime.Now,null,true),
                new DefineReportParam(EnumDefineParam.日期,"filter_begdatetq","同期开始日期","查询条件",DateTime.Now.AddYears(-1).ToString("yyyy-MM-01"),null,true),
                new DefineReportParam(EnumDefineParam.日期,"filter_enddatetq","同期结束日期","查询条件",DateTime.Now.AddYears(-1),null,true),
                new DefineReportParam(EnumDefineParam.下拉选,"filter_type","金额取值","默认","结算金额",get_filter_dtype(),true)
            });


            // query
            register.report_query = "Query";

            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(register);
            return result;
        }

        /// <summary>
        /// Builds columns for one of the two filter_type values. Any other value, including an
        /// empty one, yields an empty list.
        /// </summary>
        private CustomReportFieldsArray get_report_fields(DbArray arr)
        {
            CustomReportFieldsArray list = new CustomReportFieldsArray();
            // Actual-sales mode uses the fcanums amount fields, and its rate fields have no
            // suffix.
            if (this.self.Params.Get("filter_type").Value == "实销金额")
            {
                list.AddRange(new CustomReportFields[]{
                new CustomReportFields("st_take","负责人",80,EnumFieldSummany.None),
                new CustomReportFields("st_commissioner","区域",80,EnumFieldSummany.None),
                new CustomReportFields("depot_count","店数",80,EnumFieldSummany.None),
                new CustomReportFields("rx_fcanums1","日销|线下销售金额|品牌甲",80,EnumFieldSummany.Sum),
                new CustomReportFields("rx_fcanums3","日销|线下销售金额|品牌乙",80,EnumFieldSummany.Sum),
                new CustomReportFields("rx_fcanumshj","日销|小计",80,EnumFieldSummany.Sum),
                new CustomReportFields("lx_fcanums1","累销|线下销售金额|品牌甲",80,EnumFieldSummany.Sum),
                new CustomReportFields("lx_fcanums3","累销|线下销售金额|品牌乙",80,EnumFieldSummany.Sum),
                new CustomReportFields("lx_fcanumshj","累销|小计",80,EnumFieldSummany.Sum),
                new CustomReportFields("monthavgsx","月店均销",80,EnumFieldSummany.None)
              });
                // Adds two target columns for each month row. For example, a months value of 03
                // adds jc03 captioned 03|基础指标 and zq03 captioned 03|争取指标. The field names must
                // match the columns that GetRepot1 produces for the same monthArray.
                foreach (DbObject obj in arr)
                {
                    list.AddRange(new CustomReportFields[]{
                      new CustomReportFields("jc"+obj.GetString("months"),obj.GetString("months")+"|基础指标",80,EnumFieldSummany.None),
                      new CustomReportFields("zq" + obj.GetString("months"), obj.GetString("months") + "|争取指标", 80, EnumFieldSummany.None)
                  });
                }
                list.AddRange(new CustomReportFields[]{
                    new CustomReportFields("basedc","基础指标达成率",70,EnumFieldSummany.None),
                    new CustomReportFields("overdc","争取指标达成率",70,EnumFieldSummany.None),
                    new CustomReportFields("tqzc1","同期增长率|品牌甲",80,EnumFieldSummany.None),
                    new CustomReportFields("tqzc3","同期增长率|品牌乙",80,EnumFieldSummany.None),
                    new CustomReportFields("tqlx_fcanums1","同期累销|线下销售金额|品牌甲",80,EnumFieldSummany.Sum),
                    new CustomReportFields("tqlx_fcanums3","同期累销|线下销售金额|品牌乙",80,EnumFieldSummany.Sum),
                    new CustomReportFields("tqlx_fcanumshj","同期累销|小计",80,EnumFieldSummany.Sum)
                });
            }
            // Settlement mode uses the snums fields, and its rate field names end in sx.
            if (this.self.Params.Get("filter_type").Value == "结算金额")
            {
                list.AddRange(new CustomReportFields[]{
                new CustomReportFields("st_take","负责人",80,EnumFieldSummany.None),
                new CustomReportFields("st_commissioner","区域",80,EnumFieldSummany.None),
                new CustomReportFields("depot_count","店数",80,EnumFieldSummany.None),
                new CustomReportFields("rx_snums1","日销|线下销售金额|品牌甲",80,EnumFieldSummany.Sum),
                new CustomReportFields("rx_snums3","日销|线下销售金额|品牌乙",80,EnumFieldSummany.Sum),
                new CustomReportFields("rx_snumshj","日销|小计",80,EnumFieldSummany.Sum),
                new CustomReportFields("lx_snums1","累销|线下销售金额|品牌甲",80,EnumFieldSummany.Sum),
                new CustomReportFields("lx_snums3","累销|线下销售金额|品牌乙",80,EnumFieldSummany.Sum),
                new CustomReportFields("lx_snumshj","累销|小计",80,EnumFieldSummany.Sum),
                new CustomReportFields("monthavgsx","月店均销",80,EnumFieldSummany.None)
              });
                foreach (DbObject obj in arr)
                {
                    list.AddRange(new CustomReportFields[]{
                      new CustomReportFields("jc"+obj.GetString("months"),obj.GetString("months")+"|基础指标",80,EnumFieldSummany.None),
                      new CustomReportFields("zq" + obj.GetString("months"), obj.GetString("months") + "|争取指标", 80, EnumFieldSummany.None)
                  });
                }
                list.AddRange(new CustomReportFields[]{
                    new CustomReportFields("basedcsx","基础指标达成率",70,EnumFieldSummany.None),
                    new CustomReportFields("overdcsx","争取指标达成率",70,EnumFieldSummany.None),
                    new CustomReportFields("tqzc1sx","同期增长率|品牌甲",80,EnumFieldSummany.None),
                    new CustomReportFields("tqzc3sx","同期增长率|品牌乙",80,EnumFieldSummany.None),
                    new CustomReportFields("tqlx_snums1","同期累销|线下销售金额|品牌甲",80,EnumFieldSummany.Sum),
                    new CustomReportFields("tqlx_snums3","同期累销|线下销售金额|品牌乙",80,EnumFieldSummany.Sum),
                    new CustomReportFields("tqlx_snumshj","同期累销|小计",80,EnumFieldSummany.Sum)
                });
            }
            return list;
        }

        /// <summary>
        /// These option texts are the exact strings that get_report_fields compares filter_type
        /// against.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray dbArr = new DbArray();
            dbArr.Add(new DbObject("value", "结算金额"));
            dbArr.Add(new DbObject("value", "实销金额"));
            return dbArr;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailAchievementsRepot da = new DARetailAchievementsRepot();

                string begdate = this.self.Params.Get("filter_begdate").Value;
                string enddate = this.self.Params.Get("filter_enddate").Value;

                // Takes the first four characters as the year, so both dates must start with a
                // four-digit year.
                string year1 = begdate.Substring(0, 4);
                string year2 = enddate.Substring(0, 4);
                // A range that spans two years is rejected with a ResultException before any table
                // work is done.
                if (year1 != year2)
                {
                    throw new ResultException("查询时间段不能跨年份！");
                }

                string tmpTableName = this.self.GetTempTable;

                // The month rows returned here drive both the SQL built by GetRepot1 and the month
                // columns built by get_report_fields.
                DbArray monthArray = da.GetMonth(report, this.self.Params, tmpTableName);

                // The temp table name is requested again rather than reusing the one passed to
                // GetMonth.
                tmpTableName = this.self.GetTempTable;


                // year1 is passed on as the report year; the check above guarantees it also equals
                // the end date's year.
                result.Data = "select * from " + da.GetRepot1(report,this.self.Params, tmpTableName, monthArray, year1);

                // Value names xuhao as the key column of the returned rows.
                result.MessageInfo = JsonHelper.ModelToJson<CustomReportFieldsArray>(this.get_report_fields(monthArray));
                result.Value = "xuhao";
            }
            return result;
        }
    }
}
