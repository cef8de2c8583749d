/*
 * Registers the report on NEXT online retail orders and, when queried, returns SQL text that
 * numbers and orders the rows. GetReport sets export and query powers and adds date and text
 * filters. It also registers the fixed column list from get_report_fields, so Query returns only
 * the SQL and no column layout or sort field. The row source comes from
 * DANextRetailReport.GetSeatStyCol, which is given the request parameters holding the filter
 * values.
 */
using System;
using System.Collections.Generic;

using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;
namespace RENVAREX.NewCustomReport.BusinessLogic
{
    /// <summary>
    /// 查询NEXT线上零售单
    /// </summary>
    [ApiAttr("查询NEXT线上零售单")]
    public class BLNextRetailReport : BaseBusiness
    {
        /// <summary>
        /// 查询NEXT线上零售单
        /// </summary>
        [ApiAttr("report.newcustom.next.retail.get", "查询NEXT线上零售单")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            //报表登记单数据集
            DefineReportRegister register = new DefineReportRegister(); //报表登记单
            // In the filters below, the begin date defaults to the 1st of the current month,
            // passed as a yyyy-MM-01 string, and the end date to the current moment, passed as a
            // DateTime. The four text filters start empty.
            register.report_type = EnumDefineReport.singles;
            // Export and query are granted to every account type, with no user-type check.
            register.AddPower(EnumDefinePower.导出);
            register.AddPower(EnumDefinePower.查询);
            //筛选项
            register.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.date,"filter_begdate","开始日期","查询条件",DateTime.Now.ToString("yyyy-MM-01"),null,true),
                new DefineReportParam(EnumDefineParam.date,"filter_enddate","结束日期","查询条件",DateTime.Now,null,true),
                new DefineReportParam(EnumDefineParam.text,"filter_text","会员名称/手机/卡号","查询条件",null,null,true),
                new DefineReportParam(EnumDefineParam.text,"filter_text1","NEXT订单号","查询条件",null,null,true),
                new DefineReportParam(EnumDefineParam.text,"filter_text2","NEXT发货单号","查询条件",null,null,true),
                new DefineReportParam(EnumDefineParam.text,"filter_text3","F100销售单号","查询条件",null,null,true)
            });
            // The columns never vary, so they are registered once here rather than sent with each
            // query result.
            register.AddFields(get_report_fields());
            register.report_query = "Query";        //结果集绑定interface api
            result.Data = JsonHelper.ModelToJson(register);
            return result;
        }


        /// <summary>
        /// 定义字段
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // Only 本单积分 and 销售数量 carry "SUM" in the sixth argument, while 结算金额 and 实销金额 leave it
            // empty.
            fields.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "", true, false, 0),  
                    //NEXT发货单号
                    new CloudFieldEntity(100002, "os_code", "NEXT发货单", 160,"", "", true, false, 0), 
                    //NEXT订单号
                    new CloudFieldEntity(100003, "orderid", "NEXT订单", 160,"", "", true, false, 0),  
                    //F100销售单
                    new CloudFieldEntity(100004, "code", "F100销售单", 160, "", "", true, false, 0),  
                    //F100门店编号
                    new CloudFieldEntity(100005, "depotid", "F100销售门店编号", 130,"", "", true, false, 0),  
                    //F100门店名称
                    new CloudFieldEntity(100005, "depotname", "F100销售门店名称", 130, "", "", true, false, 0),
                    //登账日期
                    new CloudFieldEntity(100006, "sure_date", "登账日期", 130,"", "", true, false, 0),  
                    //本单积分
                    new CloudFieldEntity(100007, "jf", "本单积分", 100,"", "SUM", true, false, 0),  
                    //销售数量
                    new CloudFieldEntity(100008, "nums", "销售数量", 80,"", "SUM", true, false, 0),  
                    //结算金额
                    new CloudFieldEntity(100009, "spsums", "结算金额", 100, "", "", true, false, 0), 
                    //实销金额
                    new CloudFieldEntity(100010, "fcalcsums", "实销金额", 100,"", "", true, false, 0),  
                    //会员名称
                    new CloudFieldEntity(100011, "vipname", "会员名称", 130,"", "", true, false, 0),  
                    //会员手机号
                    new CloudFieldEntity(100012, "mobtel", "会员手机号", 130,"", "", true, false, 0),  
                    //会员卡号
                    new CloudFieldEntity(100013, "vipcode", "会员卡号", 130,"", "", true, false, 0)  
                });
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
                DANextRetailReport da = new DANextRetailReport();
                // xuhao counts from the newest sure_date, but the outer sort is descending on
                // xuhao, so the oldest rows come first. For example, with rows dated the 1st, 2nd
                // and 3rd, ROW_NUMBER gives 3, 2 and 1, and the output order is 1st (xuhao 3),
                // 2nd, then 3rd (xuhao 1). The table source from GetSeatStyCol must expose a
                // SURE_date column.
                result.Data = "SELECT ROW_NUMBER() OVER(ORDER BY SURE_date DESC) AS xuhao,* FROM " + da.GetSeatStyCol(report, self.Params) + " ORDER BY xuhao DESC;";
            }
            return result;
        }
    }
}
