/*
 * Registers the member consumption-frequency report as a five-step run and answers each step with
 * either a temporary table name or SQL. The registration method returns the filters and, in
 * MessageInfo, the ordered step labels. GetMemberConsumptionAnalysisQuery reads exec_step and
 * branches on its exact text, which must equal those labels. Every call first has
 * DAMemberConsumptionAnalysisReport produce a table name. Step 01 returns that name, other steps
 * echo the exec_temptable parameter, and step 05 returns a batch read-and-delete script together
 * with the column list.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 会员消费频率
    /// </summary>
    public class BLMemberConsumptionAnalysisReport : BaseBusiness
    {
        /// <summary>
        ///会员消费频率
        /// </summary>
        [ApiAttr("report.fixedtype.memberconsumptionanalysis.get", "会员消费频率报表")]
        public CloudDataEntity MemberConsumptionAnalysisRegister()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister model = new DefineReportRegister();
            model.report_type = EnumDefineReport.Current;
            // Channel-inside users are registered without the NetUser permission; every other user
            // type gets it, and no other permission is ever added.
            if (self.Params.UserType != EnumUserType.ChannelInside)
            {
                model.AddPower(EnumDefinePower.NetUser);
            }
            model.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.String, "filter_begdate", "开始时间", "查询条件", DateTime.Now.ToString("yyyy-MM-dd")),
                new DefineReportParam(EnumDefineParam.String, "filter_enddate", "结束时间", "查询条件", DateTime.Now.ToString("yyyy-MM-dd")),
                new DefineReportParam(EnumDefineParam.VipCard, "vipcard_code", "Vip卡号", "查询条件")
            });
            // No AddFields call is made here; the column list is delivered only inside the step-05
            // answer.
            model.report_query = "GetMemberConsumptionAnalysisQuery";
            result.Data = JsonHelper.ModelToJson(model);
            // Each entry is "NN,label". The query method compares exec_step with the full strings
            // for 01 and 05, so editing a label here without changing the matching literal there
            // sends that step into the fallback branch.
            DbArray inits = new DbArray();
            inits.Add(new DbObject("step", "01,查询VIP信息"));
            inits.Add(new DbObject("step", "02,最早消费金额"));
            inits.Add(new DbObject("step", "03,首单金额"));
            inits.Add(new DbObject("step", "04,实销金额"));
            inits.Add(new DbObject("step", "05,VIP信息汇总"));
            result.MessageInfo = JsonHelper.ModelToJson(inits);
            return result;
        }
        /// <summary>
        /// 会员消费频率报表
        /// </summary>
        private List<CloudFieldEntity> GetMemberConsumptionAnalysisFilter()
        {
            // Ids repeat (1 on several columns, 10000011 twice), while every field name is
            // distinct.
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            #region [归集字段]
            fields.Add(new CloudFieldEntity(10000001, "depot_code", "店铺编号", 100, "", "COUNT"));
            fields.Add(new CloudFieldEntity(10000002, "depot_name", "店铺名称", 100, "", ""));
            fields.Add(new CloudFieldEntity(10000003, "merchant1_code", "一级结算方编号", 100, "", ""));
            fields.Add(new CloudFieldEntity(10000004, "merchant1_name", "一级结算方名称", 100, "", ""));
            fields.Add(new CloudFieldEntity(10000005, "merchant2_code", "二级结算方编号", 100, "", ""));
            fields.Add(new CloudFieldEntity(10000006, "merchant2_name", "二级结算方名称", 100, "", ""));
            fields.Add(new CloudFieldEntity(10000007, "vipuser_name", "会员名称", 100, "", ""));
            fields.Add(new CloudFieldEntity(10000008, "vipcard_code", "VIP卡号", 100, "", ""));
            fields.Add(new CloudFieldEntity(10000009, "viptype_name", "卡类型", 100, "", ""));
            fields.Add(new CloudFieldEntity(10000010, "vipuser_telephone", "手机号", 100, "", ""));
            fields.Add(new CloudFieldEntity(10000011, "vipuser_crdate", "发卡日期", 100, "", ""));
            fields.Add(new CloudFieldEntity(10000011, "empname", "专属导购", 100, "", ""));
            fields.Add(new CloudFieldEntity(10000012, "first_consumption_date", "最早销费时间", 100, "", ""));
            fields.Add(new CloudFieldEntity(1, "consumption_sums", "累计消费金额", 100, "", ""));
            fields.Add(new CloudFieldEntity(1, "realsale_sums", "累计实销金额", 100, "", ""));
            fields.Add(new CloudFieldEntity(1, "accumulative_integral", "累计积分", 100, "", ""));
            fields.Add(new CloudFieldEntity(1, "effective_integral", "有效积分", 100, "", ""));
            fields.Add(new CloudFieldEntity(10000017, "last_consumption_date", "最后消费时间", 100, "", "", true, false));
            fields.Add(new CloudFieldEntity(10000018, "first_order_code", "首单单号", 100, "", "", true, false));
            fields.Add(new CloudFieldEntity(1, "first_order_sums", "首单金额", 100, "", ""));
            // The first three 时间段内消费 (consumption within the period) columns pass that text as
            // their fifth argument.
            fields.Add(new CloudFieldEntity(1, "segment_order_nums", "单数", 100, "时间段内消费", ""));
            fields.Add(new CloudFieldEntity(1, "segment_sums", "消费金额", 100, "时间段内消费", ""));
            fields.Add(new CloudFieldEntity(1, "segment_real_sums", "实销金额", 100, "时间段内消费", ""));
            fields.Add(new CloudFieldEntity(1, "segment_vipcentum", "积分", 100, "", "时间段内消费", true, false));
            fields.Add(new CloudFieldEntity(1, "segment_nums", "数量", 100, "", "时间段内消费", true, false));
            fields.Add(new CloudFieldEntity(10000025, "vipuser_birthday_year", "生日(年)", 100, "", "", true, false));
            fields.Add(new CloudFieldEntity(10000026, "vipuser_birthday_monthday", "生日(月,日)", 100, "", "", true, false));
            fields.Add(new CloudFieldEntity(10000028, "vipuser_st_sex", "性别", 100, "", "", true, false));
            fields.Add(new CloudFieldEntity(10000027, "vipcard_crdate", "建卡时间", 100, "", "", true, false));
            #endregion
            return fields;
        }

        /// <summary>
        /// 自定义报表(数据查询)
        /// </summary>
        public CloudDataEntity GetMemberConsumptionAnalysisQuery()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DAMemberConsumptionAnalysisReport dao = new DAMemberConsumptionAnalysisReport();
                // This DAO call runs before the branch on every step, including the steps whose
                // answer does not use its result.
                string temptable = dao.GetMemberConsumptionAnalysisfb(db, self.Params);
                if (self.Get("exec_step").Value == "05,VIP信息汇总")
                {
                    // The delete picks its keys with the same TOP @@ROWCOUNT and ORDER BY xuhao as
                    // the read. So, when xuhao values are distinct, each run removes exactly the
                    // rows it returned, and the next run starts at the following batch until the
                    // table is empty.
                    result.Data = $@"
SELECT TOP @@ROWCOUNT a.*
FROM {temptable} a 
ORDER BY a.xuhao

DELETE FROM {temptable} WHERE xuhao IN(SELECT TOP @@ROWCOUNT a.xuhao FROM {temptable} a ORDER BY a.xuhao) 
";
                    DbObject data = new DbObject();
                    data.Set("temptable", temptable);
                    // The field list is serialized to a string first and then serialized again
                    // inside the object, next to the table name.
                    data.Set("cols", JsonHelper.ModelToJson(GetMemberConsumptionAnalysisFilter()));
                    result.MessageInfo = JsonHelper.ModelToJson(data);
                    // Tag is set to 1 only in this branch; the other branches leave it unset.
                    result.Tag = 1;
                }
                else if (self.Get("exec_step").Value == "01,查询VIP信息")
                {
                    result.Data = temptable;
                }
                else
                {
                    // Any exec_step other than the 01 and 05 strings falls through to here. That
                    // includes 02 to 04, or a label spelled differently, and it returns the
                    // caller's exec_temptable value instead of the DAO's table name.
                    result.Data = self.Get("exec_temptable").Value;
                }
            }
            return result;
        }

    }
}
