/*
 * Defines two VIP customer reports and the queries behind them. GetReport and GetReportByDepot
 * each build a DefineReportRegister from filters and the shared column list from
 * get_report_fields, serialise it to JSON and name the query method, Query or QueryDepot. Query
 * returns a single SELECT over the table source that DAVipInfoReport builds for the current depot
 * and the card, phone and all-users filters. QueryDepot works in steps chosen by the exec_step
 * parameter, whose two values GetReportByDepot lists in MessageInfo. Step 01 returns the temp
 * table name, and step 02 returns a batch that reads a leading block of that table and then
 * deletes it.
 */
namespace RENVAREX.DefineReport.BusinessLogic
{
    using Cloud.Public;
    using Cloud.Public.Entity;
    using RENVAREX.DefineReport.DataAccess;
    using System;
    using System.Collections.Generic;

    [ApiAttr("VIP顾客资料查询")]
    public class BLVipInfoReport : BaseBusiness
    {
        // Methods
        [ApiAttr("report.define.vipinfo.get", "注册顾客资料查询报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity entity = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            register.report_type = EnumDefineReport.查询;
            // There are five filters: the register date range, card number, phone and an all-VIP
            // switch that defaults to true. The start date format yyyy-MM-01 keeps the current
            // year and month and fixes the day to 01, so the range defaults to the start of this
            // month through today.
            register.AddFilter(new DefineReportParam[] { new DefineReportParam(EnumDefineParam.日期, "filter_begdate", "注册时间", "", DateTime.Now.ToString("yyyy-MM-01"), null, true), new DefineReportParam(EnumDefineParam.日期, "filter_enddate", "截至时间", "", DateTime.Now.ToString("yyyy-MM-dd"), null, true), new DefineReportParam(EnumDefineParam.文本, "filter_code", "VIP卡号", "查询条件", "", null, true), new DefineReportParam(EnumDefineParam.文本, "filter_phone", "VIP电话", "查询条件", "", null, true), new DefineReportParam(EnumDefineParam.开关, "filter_alluser", "所有VIP", "", true, null, true) });
            register.AddFields(this.get_report_fields());
            // Query is the name of the method below that serves this report.
            register.report_query = "Query";
            entity.Data = JsonHelper.ModelToJson<DefineReportRegister>(register);
            return entity;
        }

        /// <summary>
        /// Builds the column list shared by both registers and also sent in the MessageInfo of
        /// Query and of QueryDepot step 02, so a change here affects all four. The sixth argument
        /// is 合计 for xuhao, COUNT for name, SUM for centum, balance and waysums, and empty for
        /// every other column. Most columns use a hex first argument, but vipcode, employe_code,
        /// phone and mobtel pass 3, lastbuydate passes 2, and centum, balance, waysums, sx_money,
        /// zf_money and account_sums pass 1.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] { 
                new CloudFieldEntity(0x186a1, "xuhao", "序号", 50, "", "合计", true, false, 0), new CloudFieldEntity(0x186a2, "name", "姓名", 70, "", "COUNT", true, false, 0), new CloudFieldEntity(0x186a3, "st_sex", "性别", 50, "", "", true, false, 0), new CloudFieldEntity(0x186a4, "marriage_states", "婚姻状态", 80, "", "", true, false, 0), new CloudFieldEntity(0x186a5, "st_birthday", "出生日期", 80, "", "", true, false, 0), new CloudFieldEntity(0x186a6, "brith", "生日", 50, "", "", true, false, 0), new CloudFieldEntity(0x186a7, "baby_name1", "宝宝姓名1", 70, "", "", true, false, 0), new CloudFieldEntity(0x186a8, "baby_sex1", "性别1", 50, "", "", true, false, 0), new CloudFieldEntity(0x186a9, "baby_birth1", "宝宝生日1", 80, "", "", true, false, 0), new CloudFieldEntity(0x186aa, "baby_name2", "宝宝姓名2", 70, "", "", true, false, 0), 
                new CloudFieldEntity(0x186ab, "baby_sex2", "性别2", 50, "", "", true, false, 0), new CloudFieldEntity(0x186ac, "baby_birth2", "宝宝生日2", 80, "", "", true, false, 0), new CloudFieldEntity(0x186ad, "vip_states", "VIP状态", 60, "", "", true, false, 0), new CloudFieldEntity(3, "vipcode", "VIP卡号", 100, "", "", true, false, 0), new CloudFieldEntity(0x186af, "card_type", "卡类型", 60, "", "", true, false, 0), new CloudFieldEntity(0x186b0, "up_date", "发卡日期", 80, "", "", true, false, 0), new CloudFieldEntity(0x186b1, "uplevel_date", "升级日期", 80, "", "", true, false, 0), new CloudFieldEntity(2, "lastbuydate", "最后消费日期", 100, "", "", true, false, 0), new CloudFieldEntity(0x186db, "lastbuydepot", "最后消费店铺", 100, "", "", true, false, 0), new CloudFieldEntity(0x186b2, "cr_date", "开卡日期", 80, "", "", true, false, 0), 
                new CloudFieldEntity(0x186b3, "s_name", "发卡店铺", 80, "", "", true, false, 0), new CloudFieldEntity(3, "employe_code", "导购编号", 80, "", "", true, false, 0), new CloudFieldEntity(0x186b5, "employe_name", "专属导购", 80, "", "", true, false, 0), new CloudFieldEntity(1, "centum", "有效积分", 80, "", "SUM", true, false, 0), new CloudFieldEntity(1, "balance", "储值余额", 60, "", "SUM", true, false, 0), new CloudFieldEntity(1, "waysums", "赠送余额", 60, "", "SUM", true, false, 0), new CloudFieldEntity(3, "phone", "固定电话", 80, "", "", true, false, 0), new CloudFieldEntity(3, "mobtel", "移动电话", 90, "", "", true, false, 0), new CloudFieldEntity(0x186bb, "st_address", "通信地址", 120, "", "", true, false, 0), new CloudFieldEntity(0x186bc, "ref_name", "推荐人", 110, "", "", true, false, 0), 
                new CloudFieldEntity(0x186bd, "fbuycode", "首次购买单号", 150, "", "", true, false, 0), new CloudFieldEntity(0x186be, "fbuydate", "首次购买日期", 100, "", "", true, false, 0), new CloudFieldEntity(0x186bf, "fbuysums", "首次购买金额", 100, "", "", true, false, 0), new CloudFieldEntity(1, "sx_money", "实销金额", 80, "", "", true, false, 0), new CloudFieldEntity(1, "zf_money", "支付金额", 80, "", "", true, false, 0), new CloudFieldEntity(1, "account_sums", "总消费金额", 80, "", "", true, false, 0), new CloudFieldEntity(0x186c2, "st_profession", "职业", 50, "", "", true, false, 0), new CloudFieldEntity(0x186c3, "st_tixing", "体型", 60, "", "", true, false, 0), new CloudFieldEntity(0x186c4, "st_changhe", "场合", 60, "", "", true, false, 0), new CloudFieldEntity(0x186c5, "st_fuse", "肤色", 60, "", "", true, false, 0), 
                new CloudFieldEntity(0x186c6, "st_lianggan", "量感", 60, "", "", true, false, 0), new CloudFieldEntity(0x186c7, "st_wuguanlunkuo", "五官轮廓", 60, "", "", true, false, 0), new CloudFieldEntity(0x186c8, "st_lengnuan", "冷暖", 60, "", "", true, false, 0), new CloudFieldEntity(0x186c9, "st_xihuanyanse", "喜欢颜色", 60, "", "", true, false, 0), new CloudFieldEntity(0x186ca, "st_xingquaihao", "兴趣爱好", 60, "", "", true, false, 0), new CloudFieldEntity(0x186cb, "st_xiaihuati", "喜爱话题", 60, "", "", true, false, 0), new CloudFieldEntity(0x186cc, "st_jihuidian", "忌讳点", 60, "", "", true, false, 0), new CloudFieldEntity(0x186cd, "st_dongjing", "动静", 60, "", "", true, false, 0), new CloudFieldEntity(0x186ce, "st_tzname", "拓展人", 100, "", "", true, false, 0), new CloudFieldEntity(0x186cf, "st_recommend", "推荐人2", 100, "", "", true, false, 0), 
                new CloudFieldEntity(0x186d0, "st_region", "地区", 100, "", "", true, false, 0), new CloudFieldEntity(0x186d1, "st_likestyle", "喜欢款式", 80, "", "", true, false, 0), new CloudFieldEntity(0x186d2, "st_uppersize", "上装尺码", 80, "", "", true, false, 0), new CloudFieldEntity(0x186d3, "st_lowersize", "下装尺码", 80, "", "", true, false, 0), new CloudFieldEntity(0x186d4, "st_pay", "收入", 80, "", "", true, false, 0), new CloudFieldEntity(0x186d5, "st_grab", "着装风格", 100, "", "", true, false, 0), new CloudFieldEntity(0x186d6, "st_apply", "申办方式", 100, "", "", true, false, 0), new CloudFieldEntity(0x186d7, "st_minprice", "接收价位>", 80, "", "", true, false, 0), new CloudFieldEntity(0x186d8, "st_maxprice", "接受价位<", 80, "", "", true, false, 0), new CloudFieldEntity(0x186d9, "comment", "备注", 150, "", "", true, false, 0), 
                new CloudFieldEntity(0x186da, "personality_comment", "个性备注", 150, "", "", true, false, 0)
             });
            return list;
        }

        /// <summary>
        /// Serves the report registered by GetReport and returns SQL text, not rows; the connection
        /// is open only while DAVipInfoReport builds the table source.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = base.self.GetDbReport())
            {
                DAVipInfoReport da = new DAVipInfoReport();
                string vip_code = base.self.Get("filter_code").Value;
                string vip_phone = base.self.Get("filter_phone").Value;
                // Convert.ToBoolean returns false for a null string, parses True or False in any
                // letter case and throws FormatException for any other text, so the switch value
                // must arrive in one of those forms.
                bool is_alluser = Convert.ToBoolean(base.self.Get("filter_alluser").Value);
                // The depot comes from the caller's session rather than from a filter, and it is
                // passed to the data access together with the raw Params.
                string depot_id = base.self.Depot_Id;
                // The returned string is appended directly after FROM, so it must be usable as a
                // table source; for a returned name #v the text is select * from #v.
                entity.Data = "select * from " + da.GetVipInfo(report, depot_id, vip_code, vip_phone, is_alluser, base.self.Params);
                entity.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(this.get_report_fields());
                // Value names xuhao, the first column of the field list.
                entity.Value = "xuhao";
            }
            return entity;
        }

        [ApiAttr("report.define.depot.vipinfo.get", "注册顾客资料查询报表-按店铺查询")]
        public CloudDataEntity GetReportByDepot()
        {
            CloudDataEntity entity = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            register.report_type = EnumDefineReport.查询;
            // Only users whose type differs from 普通用户 get the 店铺级 permission flag.
            if (base.self.Params.UserType != EnumUserType.普通用户)
            {
                register.AddPower(EnumDefinePower.店铺级);
            }
            // Each single-choice default, 按生日日期查询, 1月 and 1号, is the first entry of its option
            // list and matches it by exact text. The end date default is DateTime.Now passed as an
            // object, while the start date is a yyyy-MM-01 string.
            register.AddFilter(new DefineReportParam[] { new DefineReportParam(EnumDefineParam.单选, "filter_dtype", "汇总方式", "查询条件", "按生日日期查询", this.get_filter_dtype(), true), new DefineReportParam(EnumDefineParam.日期, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true), new DefineReportParam(EnumDefineParam.日期, "filter_enddate", "结束日期", "查询条件", DateTime.Now as object, null, true), new DefineReportParam(EnumDefineParam.单选, "filter_month", "生日月", "查询条件", "1月", this.get_filter_month(), true), new DefineReportParam(EnumDefineParam.单选, "filter_day", "生日日", "查询条件", "1号", this.get_filter_day(), true) });
            register.AddFields(this.get_report_fields());
            register.report_query = "QueryDepot";
            entity.Data = JsonHelper.ModelToJson<DefineReportRegister>(register);
            // These two step labels are compared against exec_step in QueryDepot, so the text on
            // both sides must stay identical, comma included.
            DbArray array = new DbArray();
            array.Add(new DbObject("step", "01,创建临时表"));
            array.Add(new DbObject("step", "02,查询数据"));
            entity.MessageInfo = JsonHelper.ModelToJson<DbArray>(array);
            return entity;
        }

        /// <summary>
        /// Every call first asks DAVipInfoReport for a temp table name, whatever the step, and then
        /// chooses what to return by exact comparison of exec_step.
        /// </summary>
        public CloudDataEntity QueryDepot()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = base.self.GetDbReport())
            {
                DAVipInfoReport da = new DAVipInfoReport();
                string vip_code = base.self.Get("filter_code").Value;
                string temptable = da.GetVipInfoDepot(report, vip_code, base.self.Params);
                if (base.self.Get("exec_step").Value == "02,查询数据")
                {
                    // The batch reads rows from the temp table in xuhao order under TOP
                    // @@ROWCOUNT. It then deletes the rows picked by the same TOP and ORDER BY, so
                    // the DELETE targets the block just read and a later step-02 call starts with
                    // the rows after it. All three {0} placeholders take the same table name.
                    entity.Data = string.Format("\r\nSELECT TOP @@ROWCOUNT a.*\r\nFROM {0} a \r\nORDER BY a.xuhao\r\n\r\nDELETE FROM {0} WHERE xuhao IN(SELECT TOP @@ROWCOUNT a.xuhao FROM {0} a ORDER BY a.xuhao) \r\n", temptable);
                    DbObject data = new DbObject();
                    data.Set("temptable", temptable);
                    // MessageInfo bundles the temp table name and the column list into one JSON
                    // object.
                    data.Set("cols", JsonHelper.ModelToJson<List<CloudFieldEntity>>(this.get_report_fields()));
                    entity.MessageInfo = JsonHelper.ModelToJson<DbObject>(data);
                    entity.Value = "xuhao";
                    // Tag is set to 1 only on this step.
                    entity.Tag = 1;
                }
                else if (base.self.Get("exec_step").Value == "01,创建临时表")
                {
                    // Step 01 returns only the temp table name as Data.
                    entity.Data = temptable;
                }
                else
                {
                    // Any other step value returns the exec_temptable parameter unchanged, instead
                    // of the name just obtained.
                    entity.Data = base.self.Get("exec_temptable").Value;
                }
                entity.Value = "xuhao";
            }
            return entity;
        }

        /// <summary>
        /// Returns the 31 day options, 1号 to 31号, in order; the default 1号 set in GetReportByDepot
        /// must match one of these texts.
        /// </summary>
        private DbArray get_filter_day()
        {
            DbArray array = new DbArray();
            array.Add(new DbObject("value", "1号"));
            array.Add(new DbObject("value", "2号"));
            array.Add(new DbObject("value", "3号"));
            array.Add(new DbObject("value", "4号"));
            array.Add(new DbObject("value", "5号"));
            array.Add(new DbObject("value", "6号"));
            array.Add(new DbObject("value", "7号"));
            array.Add(new DbObject("value", "8号"));
            array.Add(new DbObject("value", "9号"));
            array.Add(new DbObject("value", "10号"));
            array.Add(new DbObject("value", "11号"));
            array.Add(new DbObject("value", "12号"));
            array.Add(new DbObject("value", "13号"));
            array.Add(new DbObject("value", "14号"));
            array.Add(new DbObject("value", "15号"));
            array.Add(new DbObject("value", "16号"));
            array.Add(new DbObject("value", "17号"));
            array.Add(new DbObject("value", "18号"));
            array.Add(new DbObject("value", "19号"));
            array.Add(new DbObject("value", "20号"));
            array.Add(new DbObject("value", "21号"));
            array.Add(new DbObject("value", "22号"));
            array.Add(new DbObject("value", "23号"));
            array.Add(new DbObject("value", "24号"));
            array.Add(new DbObject("value", "25号"));
            array.Add(new DbObject("value", "26号"));
            array.Add(new DbObject("value", "27号"));
            array.Add(new DbObject("value", "28号"));
            array.Add(new DbObject("value", "29号"));
            array.Add(new DbObject("value", "30号"));
            array.Add(new DbObject("value", "31号"));
            return array;
        }

        /// <summary>
        /// Six query-mode options; the default passed in GetReportByDepot is the first one,
        /// 按生日日期查询, matched by exact text.
        /// </summary>
        private DbArray get_filter_dtype()
        {
            DbArray array = new DbArray();
            array.Add(new DbObject("value", "按生日日期查询"));
            array.Add(new DbObject("value", "按开卡日期查询"));
            array.Add(new DbObject("value", "按最后销售日期查询"));
            array.Add(new DbObject("value", "按会员生日月+生日日查询"));
            array.Add(new DbObject("value", "按会员生日月查询"));
            array.Add(new DbObject("value", "按会员生日日查询"));
            return array;
        }

        /// <summary>
        /// Twelve month options, 1月 to 12月, in order; 1月 is the default set in GetReportByDepot.
        /// </summary>
        private DbArray get_filter_month()
        {
            DbArray array = new DbArray();
            array.Add(new DbObject("value", "1月"));
            array.Add(new DbObject("value", "2月"));
            array.Add(new DbObject("value", "3月"));
            array.Add(new DbObject("value", "4月"));
            array.Add(new DbObject("value", "5月"));
            array.Add(new DbObject("value", "6月"));
            array.Add(new DbObject("value", "7月"));
            array.Add(new DbObject("value", "8月"));
            array.Add(new DbObject("value", "9月"));
            array.Add(new DbObject("value", "10月"));
            array.Add(new DbObject("value", "11月"));
            array.Add(new DbObject("value", "12月"));
            return array;
        }
    }
}
