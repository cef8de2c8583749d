/*
 * Registers a fixed VIP sales comprehensive analysis report and serves its query.
 * GetVIPComprehensiveAnalysis passes a temporary table name, plus an empty DbArray by reference,
 * to DAVIPComprehensiveAnalysisReport.GetDbReport. It selects from the table name that call
 * returns and builds the column layout from whatever the array holds afterwards. The layout
 * therefore has three fixed leading columns, then one SUM column per array entry, then twenty
 * fixed summary columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public.Entity;
using Cloud.Public;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{

    [ApiAttr("固定报表-VIP销售综合分析报表")]
    public class BLVIPComprehensiveAnalysisReport : BaseBusiness
    {
        [ApiAttr("report.define.vipsalecomprehensiveanalysis.register", "VIP销售综合分析报表")]
        public CloudDataEntity VIPComprehensiveAnalysisReport()
        {
            var result = new CloudDataEntity();

            DefineReportRegister p = new DefineReportRegister();
            p.report_type = EnumDefineReport.固定报表;
            // Both permissions are added only for non-member callers; a member caller's
            // registration carries neither.
            if (self.Params.UserType != EnumUserType.会员)
            {
                p.AddPower(EnumDefinePower.店铺用户);
                p.AddPower(EnumDefinePower.报表管理);
            }
            // Begin defaults to the first of the current month as a date-only string, while end is
            // given the current DateTime object rather than formatted text.
            p.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.日期, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null),
                new DefineReportParam(EnumDefineParam.日期, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null)
            });

            p.report_query = "GetVIPComprehensiveAnalysis";

            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(p);

            return result;
        }

        public List<CloudFieldEntity> VIPComprehensiveAnalysisFilter(DbArray filterlist)
        {
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();

            result.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100001001,"oid","序号",30),
                    new CloudFieldEntity(100001002,"depotid","店铺编码",80),
                    new CloudFieldEntity(100001003,"s_name","店铺名称",80)
            });

            // Pre-increment makes the first entry i = 1, so it gets id 100002002 and field s1, and
            // the second gets 100002003 and s2. Each caption comes from the entry's name, and an
            // empty array adds no columns.
            int i = 0;
            foreach (var e in filterlist)
            {
                result.Add(new CloudFieldEntity(100002000 + (++i) + 1, "s" + (i), e.GetString("name"), 80, "", "SUM"));
            }

            result.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100003001,"zsusm","销售总额",90,"","SUM"),
                new CloudFieldEntity(100003002,"zxusm","现价总额",90,"","SUM"),
                new CloudFieldEntity(100003003,"novipordersums","非VIP销售总额",90,"","SUM"),
                new CloudFieldEntity(100003004,"vipordersums","VIP销售总额",90,"","SUM"),
                new CloudFieldEntity(100003005,"vipsalerate","VIP销售占比",100,"","AVG"),
                new CloudFieldEntity(100003006,"ordernums","总单数",80,"","SUM"),
                new CloudFieldEntity(100003007,"novipordernums","非VIP单数",60,"","SUM"),
                new CloudFieldEntity(100003008,"vipordernums","VIP单数",60,"","SUM"),
                new CloudFieldEntity(100003009,"viporderrate","VIP单数占比",90,"","AVG"),
                new CloudFieldEntity(100003010,"kdj","客单价",90,"","AVG"),
                new CloudFieldEntity(100003011,"novipkdj","非VIP客单价",90,"","AVG"),
                new CloudFieldEntity(100003012,"vipkdj","VIP客单价",90,"","AVG"),
                new CloudFieldEntity(100003013,"kdjcontrast","比较",60,"","AVG"),
                new CloudFieldEntity(100003014,"salenums","销售总件数",90,"","SUM"),
                new CloudFieldEntity(100003015,"novipsalenums","非VIP销售件数",90,"","SUM"),
                new CloudFieldEntity(100003016,"vipsalenums","VIP销售件数",90,"","SUM"),
                new CloudFieldEntity(100003017,"vipsalenumsrate","VIP件数占比",90,"","AVG"),
                new CloudFieldEntity(100003018,"disc","平均折扣",60,"","AVG"),
                new CloudFieldEntity(100003019,"vipdisc","VIP平均折扣",90,"","AVG"),
                new CloudFieldEntity(100003020,"novipdisc","非VIP平均折扣",90,"","AVG")
            });

            return result;
        }

        public CloudDataEntity GetVIPComprehensiveAnalysis()
        {
            using (var dbr = self.GetDbReport())
            {
                var r = new DAVIPComprehensiveAnalysisReport();

                var result = new CloudDataEntity();
                var arr = new DbArray();

                var tmptable = self.GetTempTable;
                // arr is passed by ref so the DA call can fill or replace it; the dynamic columns
                // are read from it only after this call.
                var rt_tmptable = r.GetDbReport(dbr,self.Params, tmptable, ref arr);

                // Selects from the table name the DA call returned, which need not equal tmptable.
                result.Data = string.Format("select * from {0}", rt_tmptable);

                result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(VIPComprehensiveAnalysisFilter(arr));
                // oid is the first column of the layout.
                result.Value = "oid";

                return result;

            }
        }
    }
}
