/*
 * Registers the head-warehouse combined purchase, sales and stock summary report, and returns the
 * query text that reads it. GetParams builds the registration model with a begin/end date filter
 * and the NetUser and DepotJXC permissions, then returns it as JSON. Query, the method that
 * report_query names, has DAJxcReport build the source from the request parameters and returns a
 * select statement over it, not rows.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    #region 进销存汇总(总仓)
    [ApiAttr("自定义报表-总仓进销综合汇总报表")]
    public class BLJxcReportATA : BaseBusiness
    {
        /// <summary>
        /// 自定义报表(查询列表页面)
        /// </summary>
        [ApiAttr("report.define.jxcreport.zc.register", "注册报表")]
        public CloudDataEntity GetParams()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister model = new DefineReportRegister();
            //报表参数
            model.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.String, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.String, "filter_enddate", "结束日期", "查询条件", DateTime.Now)
            });
            //报表权限
            model.AddPower(EnumDefinePower.NetUser);
            model.AddPower(EnumDefinePower.DepotJXC);
            // report_query names the data method, "Query", which runs this report; renaming
            // Query breaks the registration.
            model.report_query = "Query";
            result.Data = JsonHelper.ModelToJson(model);
            return result;
        }
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAJxcReport dao = new DAJxcReport();
                // The DAO's returned string is appended as the FROM target, so Data holds SQL
                // text. The base connection is disposed when the block ends, so this method only
                // builds the text.
                result.Data = "select * from " + dao.QueryzbJxc(db, self.Params);
            }
            return result;
        }

    }
    #endregion

}
