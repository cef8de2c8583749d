/*
 * Registers and runs the member stored-value consumption report. GetReport serializes a fixed
 * report definition with its filters, its columns and the data method name "Query". Query returns
 * SELECT text over the table expression the data-access class builds from the request parameters.
 */
using Cloud.Public;
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.BusinessLogic
{
     [ApiAttr("查询会员储值消费")]
    public class BLVipBalanceConsumeReport : BaseBusiness
    {
         #region 销售储值流水记录报表
         /// <summary>
         /// 销售储值流水记录报表
         /// </summary>
         [ApiAttr("report.define.vipbalance.consume.get", "注册查询会员储值消费报表")]
         public CloudDataEntity GetReport()
         {
             CloudDataEntity rh = new CloudDataEntity();

             //定义表头
             DefineReportRegister rg = new DefineReportRegister();
             rg.report_type = EnumDefineReport.Fixed;
             // SC users get no permission scope here, while every other user type gets Regional.
             if (base.self.Params.UserType != EnumUserType.SC)
             {
                 rg.AddPower(EnumDefinePower.Regional);
             }
             
             //添加查询参数
             rg.AddFilter(new DefineReportParam[]{
            new DefineReportParam(EnumDefineParam.Date,"filter_begdate","开始日期","查询条件",DateTime.Now.ToString("yyyy-MM-01")),
            new DefineReportParam(EnumDefineParam.Date,"filter_enddate","结束日期","查询条件",DateTime.Now),
            new DefineReportParam(EnumDefineParam.Text,"filter_text","卡号","查询条件"),
            new DefineReportParam(EnumDefineParam.CheckBox,"filter_attr5","只查本店会员","默认",true),
            new DefineReportParam(EnumDefineParam.CheckBox,"filter_isbalance","只查存在储值","默认",false)
             });
             //添加列表
             rg.AddFields(get_report_fields());
             //添加查询SQL编码
             rg.report_query = "Query";
             // The definition is serialized after its filters and columns are added. The
             // start-date default is the first day of the current month as a yyyy-MM-01 string,
             // while the end-date default is passed as a DateTime.
             rh.Data = JsonHelper.ModelToJson(rg);
             return rh;
         }

         //获取报表列信息
         private List<CloudFieldEntity> get_report_fields()
        {
            // Each row describes one sale. operate marks the sequence column with 合计, the card
            // type column with COUNT and the quantity and amount columns with SUM, and id 100012
            // is not used.
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            //注册列信息
            fields.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001,"system_xuhao","序号",50,operate:"合计"),
                new CloudFieldEntity(100002,"viptype_name","卡类型",99,operate:"COUNT"),
                new CloudFieldEntity(100003,"vipcode","卡号",99),
                new CloudFieldEntity(100004,"retail_code","销售单号",165),
                new CloudFieldEntity(100005,"depot_name","销售店铺",99),
                new CloudFieldEntity(100006,"sure_date","销售日期",135),
                new CloudFieldEntity(100007,"znums","销售数量",88,operate:"SUM"),
                new CloudFieldEntity(100008,"spsums","结算金额",88,operate:"SUM"),
                new CloudFieldEntity(100009,"fcalcsums","实销金额",88,operate:"SUM"),
                new CloudFieldEntity(100010,"vip_balance","储值支付",88,operate:"SUM"),
                new CloudFieldEntity(100011,"vip_waysums","储值抵扣",88,operate:"SUM"),
                new CloudFieldEntity(100013,"empcode","营业员编号",88),
                new CloudFieldEntity(100014,"empname","营业员名称",88),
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
             // rh is created outside the using block and holds only the SQL string, so it stays
             // usable after the connection is disposed.
             using (DbReport sqlHelper = this.self.GetDbReport())
             {
                 RENVAREX.DefineReport.DataAccess.DAVipBalanceConsumeReport dao = new RENVAREX.DefineReport.DataAccess.DAVipBalanceConsumeReport();
                 // The data-access result follows "select * from" directly, with no alias, unlike
                 // the unique-code report, which adds AS tb.
                 rh.Data = "select * from " + dao.GetVipBalanceConsume(sqlHelper, base.self.Params);
                 // system_xuhao is the field code of the sequence column registered first in
                 // get_report_fields.
                 rh.Value = "system_xuhao";
             }
             return rh;
         }
         #endregion

    }
}
