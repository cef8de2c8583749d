/*
 * Registers and runs the member stored-value balance report. GetReport serializes a fixed
 * definition with the Regional permission, a date range and a card-number filter, and names
 * "Query" as its data method. Query returns SELECT text over the table expression the data-access
 * class builds from the request parameters. Balance columns fall into opening, current-period and
 * closing groups.
 */
using Cloud.Public;
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.BusinessLogic
{
     [ApiAttr("查询会员储值余额")]
    public class BLVipBalanceReport : BaseBusiness
    {
        #region 创建与查询会员储值余额报表

        /// <summary>
        /// 创建与查询会员储值余额报表
        /// </summary>
         [ApiAttr("report.define.vipbalance.get", "注册查询会员储值余额报表")]
         public CloudDataEntity GetReport()
         {
             CloudDataEntity rh = new CloudDataEntity();

             //定义表头
             DefineReportRegister rg = new DefineReportRegister();
             rg.report_type = EnumDefineReport.Fixed;
             // Regional is attached for every user type, unlike the consumption report, which
             // skips it for SC users.
             rg.AddPower(EnumDefinePower.Regional);
             
             
             //添加查询参数
             rg.AddFilter(new DefineReportParam[]{
                    new DefineReportParam(EnumDefineParam.Date,"filter_begdate","开始日期","查询条件",DateTime.Now.ToString("yyyy-MM-01")),
                    new DefineReportParam(EnumDefineParam.Date,"filter_enddate","结束日期","查询条件",DateTime.Now),
                    new DefineReportParam(EnumDefineParam.Text,"filter_text","卡号","查询条件")
             });
             //添加列表
             rg.AddFields(get_report_fields());
             //添加查询SQL编码
             rg.report_query = "Query";
             // The start-date default is the first day of the current month as a yyyy-MM-01
             // string, while the end-date default is passed as a DateTime.
             rh.Data = JsonHelper.ModelToJson(rg);
             return rh;
         }

         //获取报表列信息
         private List<CloudFieldEntity> get_report_fields()
        {
            // Arguments follow the order in the comment below. The fifth one places the qc_, bq_
            // and qm_ columns under the 期初 (opening), 本期 (this period) and 期末 (closing) headers.
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            //注册列信息
            fields.AddRange(new CloudFieldEntity[]{
                    //主键 编号 名称 列宽 分组 列计算 是否显示(默认true) 锁定(默认false) 显示顺序
            new CloudFieldEntity(100001,"system_xuhao","序号",50,operate:"合计"),
            new CloudFieldEntity(100002,"viptype_name","卡类型",99,operate:"COUNT"),
            new CloudFieldEntity(100003,"vipcode","卡号",99),
            new CloudFieldEntity(100004,"vipname","姓名",99),
            new CloudFieldEntity(100005,"mobtel","电话",99),
            new CloudFieldEntity(100006,"depot_name","开卡店铺",99),
            new CloudFieldEntity(100007,"qc_balance","储值余额",135,"期初",operate:"SUM"),
            new CloudFieldEntity(100008,"qc_waysums","赠送余额",88,"期初",operate:"SUM"),
            new CloudFieldEntity(100009,"bq_balance","充值",88,"本期",operate:"SUM"),
            new CloudFieldEntity(100010,"bq_waysums","充值赠送",88,"本期",operate:"SUM"),
            new CloudFieldEntity(100011,"bq_use_balance","储值支付",88,"本期",operate:"SUM"),
            new CloudFieldEntity(100012,"bq_use_waysums","储值抵扣",88,"本期",operate:"SUM"),
            new CloudFieldEntity(100013,"qm_balance","储值余额",88,"期末",operate:"SUM"),
            new CloudFieldEntity(100014,"qm_waysums","赠送余额",88,"期末",operate:"SUM"),
            new CloudFieldEntity(100015,"comment","备注",270)
            });
             return fields;
         }

         /// <summary>
         /// 报表查询方法
         /// </summary>
         public CloudDataEntity Query()
         {
             CloudDataEntity rh = new CloudDataEntity();
             // The connection lives only for the data-access call, and the string stored in rh
             // outlives it.
             using (DbReport sqlHelper = this.self.GetDbReport())
             {
                 RENVAREX.DefineReport.DataAccess.DAVipBalanceReport dao = new RENVAREX.DefineReport.DataAccess.DAVipBalanceReport();
                 // The table expression from the data-access class follows "select * from" with no
                 // alias.
                 rh.Data = "select * from " + dao.GetVipBalance(sqlHelper, base.self.Params);
                 // Value carries system_xuhao, the field code of the first registered column.
                 rh.Value = "system_xuhao";
             }
             return rh;
         }
         #endregion
    }     
}
