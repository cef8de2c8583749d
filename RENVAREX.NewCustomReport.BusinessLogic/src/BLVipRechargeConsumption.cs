/*
 * Describes a member recharge and consumption report and supplies its SQL. GetReport registers a
 * custom report type, with date, card-number and "own store only" filters. It adds a store power
 * only for users whose type is not AD. The register carries no columns. Instead, Query sends the
 * field list as JSON in MessageInfo, together with SQL that selects everything from the
 * DAVipRechargeConsumption table source, and sets Value to "xuhao".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr(("查询会员充值消费记录"))]
    public class BLVipRechargeConsumption : BaseBusiness
    {
        [ApiAttr("report.newcustom.viprecharge.consumption.get", "查询会员充值消费记录")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity cloudDataEntity = new CloudDataEntity();

            DefineReportRegister reportRegister = new DefineReportRegister();
            reportRegister.report_type = EnumDefineReport.自定义报表;
            // AD users get no store power entry. Every other user type gets exactly one.
            if (self.Params.UserType != EnumUserType.AD)
            {
                reportRegister.AddPower(EnumDefinePower.门店);
            }
            //参数
            reportRegister.AddFilter(
             new DefineReportParam(EnumDefineParam.datetime, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-dd")),
             new DefineReportParam(EnumDefineParam.datetime, "filter_enddate", "结束日期", "查询条件", DateTime.Now),
             new DefineReportParam(EnumDefineParam.text, "filter_text", "卡号", "查询条件"),
             new DefineReportParam(EnumDefineParam.check, "filter_attr5", "只查本店会员", "默认", true)
            );

            // The filters above start at today's date, because "yyyy-MM-dd" keeps the day, unlike
            // the ticket reports' day 01. filter_attr5 is a checkbox that defaults to true.
            reportRegister.report_query = "Query";
            cloudDataEntity.Data = JsonHelper.ModelToJson<DefineReportRegister>(reportRegister);
            return cloudDataEntity;

        }
        /// <summary>
        ///  参数--汇总方式
        /// </summary>
        /// <returns></returns>
        public DbArray get_filter_dtype()
        {
            // Two choices are offered, in this order: summarise by card number or by daily closing
            // document.
            DbArray array = new DbArray();
            array.Add(new DbObject("value", "按卡号汇总"));
            array.Add(new DbObject("value", "按日结单汇总"));
            return array;
        }

        /// <summary>
        /// The four money columns take SUM, and depotid takes COUNT. xuhao carries "合计" in that
        /// same argument position. sure_date and code are given wider widths for their longer
        /// values.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计"),
                new CloudFieldEntity(100002, "depotid", "店铺编号", 80, "", "COUNT"),
                new CloudFieldEntity(100003, "depot_name", "店铺名称"),
                new CloudFieldEntity(100004, "cz_name", "操作人"),
                new CloudFieldEntity(100005, "selltype", "类型"),
                new CloudFieldEntity(100006, "zhifu", "支付方式", 160),
                new CloudFieldEntity(100007, "balance", "充值金额", 80, "", "SUM"),
                new CloudFieldEntity(100008, "waysums", "赠送金额", 80, "", "SUM"),
                new CloudFieldEntity(100009, "xiaofjin", "消费金额", 80, "", "SUM"),
                new CloudFieldEntity(100010, "xiaoftjin", "消费退款金额", 80, "", "SUM"),
                new CloudFieldEntity(100011, "vipname", "会员名"),
                new CloudFieldEntity(100012, "states", "状态"),
                new CloudFieldEntity(100013, "mobtel", "电话"),
                new CloudFieldEntity(100014, "code", "单号", 160),
                new CloudFieldEntity(100015, "sure_date", "日期", 140),
                 new CloudFieldEntity(100016, "comment", "备注", 270)
             });
            return list;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity cloudDataEntity = new CloudDataEntity();
            using (var reportHelper = self.GetDbReport())
            {
                DAVipRechargeConsumption da = new DAVipRechargeConsumption();
                // No ROW_NUMBER is added here, so the xuhao column named in Value has to come from
                // the text GetVipRechargeRecord returns.
                cloudDataEntity.Data = "select * from " + da.GetVipRechargeRecord(reportHelper, self.Params);
                cloudDataEntity.Value = "xuhao"; 
                // The column list travels with each query result, because GetReport never calls
                // AddFields.
                cloudDataEntity.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields());
            }
            return cloudDataEntity;
        }
    }
}
