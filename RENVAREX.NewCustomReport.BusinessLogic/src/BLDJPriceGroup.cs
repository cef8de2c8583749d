/*
 * Registers a stock report summarised by price and, when queried, returns SQL text plus a column
 * layout for the caller to run and display. GetReport describes the report: a date-range type,
 * query power only for main-merchant and system accounts, and a single-choice 汇总方式 filter whose
 * options come from get_filter_dtype. Query gets the row source from DADJPriceGroup.GetSeatStyCol
 * and wraps it in a SELECT ordered by xuhao. It also attaches the columns from get_report_fields,
 * which depend on the filter_dtype value submitted. The columns are not registered up front and
 * travel with each query result, so they can follow that choice.
 */
using System;
using System.Collections.Generic;

using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    /// <summary>
    /// 按定价汇总库存
    /// </summary>
    [ApiAttr("按定价汇总库存")]
    public class BLDJPriceGroup : BaseBusiness
    {
        /// <summary>
        /// 按定价汇总库存报表
        /// </summary>
        [ApiAttr("report.newcustom.djprice.group.get", "按定价汇总库存")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            //报表登记单数据集
            DefineReportRegister register = new DefineReportRegister(); //报表登记单
            register.report_type = EnumDefineReport.begdate_enddate;
            // Other account types get a registration with no query power added.
            if (self.UserType == EnumUserType.MerchantsMain || self.UserType == EnumUserType.SysUser)
                register.AddPower(EnumDefinePower.查询);
            //筛选项
            register.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.single,"filter_dtype","汇总方式","查询条件","分公司+店铺+价位",get_filter_dtype(),true)
            });
            // The caller looks up the results method by this name, so renaming Query means
            // changing this string too.
            register.report_query = "Query";        //结果集绑定interface api
            result.Data = JsonHelper.ModelToJson(register);
            return result;
        }

        /// <summary>
        /// 定义筛选项（汇总方式）
        /// </summary>
        /// <returns></returns>
        public DbArray get_filter_dtype()
        {
            // The option strings built here must match the literals get_report_fields compares
            // against, or the query returns an empty column list.
            DbArray array = new DbArray();
            //必须是总公司或分公司的账号主才能看到分公司+店铺+价位、分公司+价位
            if (self.UserType == EnumUserType.MerchantsMain || self.UserType ==EnumUserType.SysUser)
            {
                // Main-merchant and system accounts can summarise per store or per branch only.
                array.Add(new DbObject("value", "分公司+店铺+价位"));
                array.Add(new DbObject("value", "分公司+价位"));
            }
            else
            {
                // Other accounts get only the store-level option, which is also the filter's
                // default, so the default is valid for every account type.
                array.Add(new DbObject("value", "分公司+店铺+价位"));
            }
            return array;
        }

        /// <summary>
        /// 定义字段
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // The text is compared exactly. Any value other than the two options skips both
            // branches and returns an empty list. The branch-only layout drops the two store
            // columns and renumbers ids 100001 to 100005.
            if (self.Get("filter_dtype").Value.Equals("分公司+店铺+价位"))
            {
                fields.AddRange(
                    new CloudFieldEntity[] {
                    new CloudFieldEntity(100001, "xuhao", "序号", 50,"", "", true, false, 0),  
                    //分公司编号
                    new CloudFieldEntity(100002, "merchantid", "分公司编号", 130,"", "", true, false, 0),  
                    //分公司名称
                    new CloudFieldEntity(100003, "merchantname", "分公司名称", 130,"", "", true, false, 0),
                    //店铺编号
                    new CloudFieldEntity(100004, "depotid", "店铺编号", 130,"", "", true, false, 0),  
                    //店铺名称
                    new CloudFieldEntity(100005, "depotname", "店铺名称", 130,"", "", true, false, 0),  
                    //价位
                    new CloudFieldEntity(100006, "x_price", "价位", 100,"", "", true, false, 0),  
                    //数量
                    new CloudFieldEntity(100007, "nums", "数量", 100,"", "", true, false, 0),  
                });
            }
            else if (self.Get("filter_dtype").Value.Equals("分公司+价位"))
            {
                fields.AddRange(
                    new CloudFieldEntity[] {
                    new CloudFieldEntity(100001, "xuhao", "序号", 50,"", "",true, false, 0),  
                    //分公司编号
                    new CloudFieldEntity(100002, "merchantid", "分公司编号", 130,"", "", true, false, 0),  
                    //分公司名称
                    new CloudFieldEntity(100003, "merchantname", "分公司", 130,"", "", true, false, 0),
                    //价位
                    new CloudFieldEntity(100004, "x_price", "价位", 100,"", "", true, false, 0),
                    //数量
                    new CloudFieldEntity(100005, "nums", "数量", 100,"", "", true, false, 0),
                });
            }
            
            return fields;
        }

        /// <summary>
        /// 查询报表
        /// </summary>
        /// <returns>返回报表数据集</returns>
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbReport report = self.GetDbReport())
            {
                DADJPriceGroup da = new DADJPriceGroup();
                // Data holds SQL text, not rows. Whatever GetSeatStyCol returns sits directly
                // after FROM, so it must be usable as a table source and must expose xuhao,
                // because both ORDER BY here and the first column in both layouts use it.
                result.Data = "SELECT * FROM " + da.GetSeatStyCol(report, self.Params) + " ORDER BY xuhao ASC;";
                result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());  //绑定数据列，提供给调用方显示（MessageInfo,apitest工具单独读取此字段）
                // Names the same column as the ORDER BY above.
                result.Value = "xuhao";      //排序字段
            }
            return result;
        }

    }
}
