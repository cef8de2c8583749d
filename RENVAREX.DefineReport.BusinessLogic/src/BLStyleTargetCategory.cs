/*
 * Registers a fixed-format sales analysis by style target category, with a date range and a
 * summary-type filter. Queries are answered by choosing a header set and a data-access call from
 * that filter's value. Both header sets share column names and ids, but the second uses narrower
 * widths and leaves out grossrate. Query returns a select over the object named by the data layer,
 * the header JSON and the key column xhao.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 按款式目标类别销售分析
    /// </summary>
    [ApiAttr("按款式目标类别销售分析")]
    public class BLStyleTargetCategory : BaseBusiness
    {
        /// <summary>
        /// 注册报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.fixedtype.styletargetcategory.get", "按款式目标类别销售分析")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister register = new DefineReportRegister();
            // The report is registered with column sums and advanced query, and report_query names
            // this class's Query method.
            register.report_type = EnumDefineReport.固定格式;
            register.AddPower(EnumDefinePower.汇总列求和);
            register.AddPower(EnumDefinePower.高级查询功能);

            //添加条件
            register.AddFilter(new DefineReportParam[]{
                               new DefineReportParam(EnumDefineParam.时间,"filter_begdate","开始日期","查询条件",DateTime.Now.ToString("yyyy-MM-01"),null,true),
                               new DefineReportParam(EnumDefineParam.时间,"filter_enddate","结束日期","查询条件",DateTime.Now,null,true),
                               new DefineReportParam(EnumDefineParam.字符型,"filter_dtype","汇总方式","查询条件", "按结算方+款式目标类别", get_filter_dtype(),true),
            });




            register.report_query = "Query";

            result.Data = JsonHelper.ModelToJson(register);

            return result;
        }

        /// <summary>
        /// 表头1
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields()
        {
            // This header set serves the 按结算方+款式目标类别 summary, and its field names must match the
            // columns GetStyleInfo produces.
            List<CloudFieldEntity> report_fields = new List<CloudFieldEntity>();

            report_fields.AddRange(new CloudFieldEntity[]{
                                                                             new CloudFieldEntity(100001, "xhao", "序号", 30,"","",true,false,0),
                                                                             new CloudFieldEntity(100003, "merchantid", "一级结算方编号", 90,"","",true,false,0),
                                                                            new CloudFieldEntity(100004, "s_name", "一级结算方名称", 90,"","",true,false,0),
                                                                            new CloudFieldEntity(100005, "st_mbtype", "款式目标类别", 80,"","",true,false,0),

                                                                           new CloudFieldEntity(100006, "dj_onday_spsums", "当日销售", 80,"","",true,false,0),
                                                 new CloudFieldEntity(100007, "dj_onedayml", "当日毛利率", 80,"","",true,false,0),
                                 new CloudFieldEntity(100008, "retail_zb", "当日销售金额占比", 80,"","",true,false,0),

                                 new CloudFieldEntity(100009, "saleretail_hj", "日期内月款式目标类别计划", 80,"","",true,false,0),
                                new CloudFieldEntity(100010, "dj_ljretail_spsums", "日期内累计销售金额", 80,"","",true,false,0),
                                new CloudFieldEntity(100011, "saleretail_zb", "日期内累计目标达成率", 80,"","",true,false,0),
                                new CloudFieldEntity(100012, "zzday", "日期内可周转天数", 80,"","",true,false,0),
                                                                             new CloudFieldEntity(100013, "grossrate", "日期内毛利率", 80,"","",true,false,0)
            });

            return report_fields;
        }

        /// <summary>
        /// 表头2
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields2()
        {
            // This header set serves the 按店铺+款式目标类别 summary. Names and ids match the first set
            // through zzday, grossrate is left out, and widths are 50 or 60.
            List<CloudFieldEntity> report_fields = new List<CloudFieldEntity>();

            report_fields.AddRange(new CloudFieldEntity[]{
                                                                             new CloudFieldEntity(100001, "xhao", "序号", 30,"","",true,false,0),
                                                                             new CloudFieldEntity(100003, "merchantid", "一级结算方编号", 90,"","",true,false,0),
                                                                            new CloudFieldEntity(100004, "s_name", "一级结算方名称", 90,"","",true,false,0),
                                                                            new CloudFieldEntity(100005, "st_mbtype", "款式目标类别", 50,"","",true,false,0),

                                                                           new CloudFieldEntity(100006, "dj_onday_spsums", "当日销售", 50,"","",true,false,0),
                                                 new CloudFieldEntity(100007, "dj_onedayml", "当日毛利率", 50,"","",true,false,0),
                                 new CloudFieldEntity(100008, "retail_zb", "当日销售金额占比", 60,"","",true,false,0),

                                 new CloudFieldEntity(100009, "saleretail_hj", "日期内月款式目标类别计划", 60,"","",true,false,0),
                                new CloudFieldEntity(100010, "dj_ljretail_spsums", "日期内累计销售金额", 60,"","",true,false,0),
                                new CloudFieldEntity(100011, "saleretail_zb", "日期内累计目标达成率", 60,"","",true,false,0),
                                new CloudFieldEntity(100012, "zzday", "日期内可周转天数", 60,"","",true,false,0)
            });

            return report_fields;
        }

        /// <summary>
        /// Supplies the option list for filter_dtype as rows with a single "value" key, and it
        /// lists one option.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray db_array = new DbArray();

            db_array.Add(new DbObject("value", "按结算方+款式目标类别"));

            return db_array;
        }

        /// <summary>
        /// 查询报表
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            // The connection is disposed after this block, so only the returned names and strings
            // leave it.
            using (DbReport db = self.GetDbReport())
            {
                DAStyleTargetCategory da = new DAStyleTargetCategory();
                // The two checks are independent ifs on distinct strings, so at most one branch
                // runs. Any other value leaves MessageInfo, Data and Value unset, which gives an
                // empty result.
                if (self.Get("filter_dtype").Value == "按结算方+款式目标类别")
                {
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                    // GetStyleInfo returns the name of the object to read from, and it is wrapped
                    // in a select for the caller instead of rows being returned.
                    result.Data = "select * from " + da.GetStyleInfo(db, self.Params);
                    // The sequence-number column xhao is passed as the row key.
                    result.Value = "xhao";
                }
                if (self.Get("filter_dtype").Value == "按店铺+款式目标类别")
                {
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields2());
                    // This has the same shape as the branch above, but the header and the data
                    // both come from the store-level variants.
                    result.Data = "select * from " + da.GetStyleInfo2(db, self.Params);
                    result.Value = "xhao";
                }

            }
            return result;
        }
    }
}
