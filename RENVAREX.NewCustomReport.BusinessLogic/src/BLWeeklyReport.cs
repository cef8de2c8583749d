/*
 * Describes a multi-header weekly sales, stock and purchase report, and chooses its SQL and
 * columns by grouping. GetReport registers store and vendor powers and a date range. It also
 * registers a filter_type drop-down whose choices come from get_filter_dtype. Query reads
 * filter_type and picks a pair that has to stay matched. By region, it uses GetWeeklyReport with
 * get_report_fields. By store, it uses GetWeeklyReport1 with get_report_fields1. Each path returns
 * SQL text in Data, the field list as JSON in MessageInfo, and "xuhao" in Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr(("周报表"))]
    public class BLWeeklyReport : BaseBusiness
    {
        [ApiAttr("report.newcustom.weekly.report", "周报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity cloudDataEntity = new CloudDataEntity();

            DefineReportRegister reportRegister = new DefineReportRegister();
            // Both powers are added for every user. The recharge report, by contrast, adds its
            // power only for non-AD users.
            reportRegister.report_type = EnumDefineReport.多表头报表;
            reportRegister.AddPower(EnumDefinePower.门店);
            reportRegister.AddPower(EnumDefinePower.厂商);

            //参数
            reportRegister.AddFilter(
             new DefineReportParam(EnumDefineParam.datetime, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01")),
             new DefineReportParam(EnumDefineParam.datetime, "filter_enddate", "结束日期", "查询条件", DateTime.Now),
              new DefineReportParam(EnumDefineParam.smalltype, "filter_type", "汇总方式", "汇总方式", "按区域汇总", this.get_filter_dtype())
            );

            // filter_type defaults to "按区域汇总". Query compares the submitted value against the
            // exact strings that get_filter_dtype offers.
            reportRegister.report_query = "Query";
            cloudDataEntity.Data = JsonHelper.ModelToJson<DefineReportRegister>(reportRegister);
            return cloudDataEntity;

        }
        /// <summary>
        /// The first 11 entries (100001–100011) are region, period, store and style descriptors.
        /// They are followed by 32 SUM columns (100012–100043). Consecutive columns share one group
        /// label in the fourth argument. Each of the five sales periods has four columns: quantity,
        /// cost, sales amount and tag amount. Each of the four stock and purchase groups has three
        /// columns. So 5×4 + 4×3 = 32.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "xuhao", "序号", 50),
                new CloudFieldEntity(100002, "st_area", "区域"),
                new CloudFieldEntity(100003, "timeq", "时期"),
                new CloudFieldEntity(100004, "depot_fname", "店铺"),
                new CloudFieldEntity(100005, "st_type", "款式大类"),
                new CloudFieldEntity(100006, "st_dl", "款式中类"),
                new CloudFieldEntity(100007, "st_xl", "款式小类"),
                new CloudFieldEntity(100008, "st_year", "款式年份"),
                new CloudFieldEntity(100009, "st_month", "款式季节"),
                new CloudFieldEntity(100010, "depot_sname", "店铺简称"),
                new CloudFieldEntity(100011, "newold", "新旧货"),

                new CloudFieldEntity(100012, "bxnums", "本销数量", 80, "本期销", "SUM"),
                 new CloudFieldEntity(100013, "bxj_cost", "本销成本金额", 80, "本期销", "SUM"),
                 new CloudFieldEntity(100014, "bxfcalcsums", "本销销售金额", 80, "本期销", "SUM"),
                new CloudFieldEntity(100015, "bxx_price", "本销吊牌金额", 80, "本期销", "SUM"),

                new CloudFieldEntity(100016, "sxnums", "上销数量", 80, "上期销", "SUM"),
                new CloudFieldEntity(100017, "sxj_cost", "上销成本金额", 80, "上期销", "SUM"),
                new CloudFieldEntity(100018, "sxfcalcsums", "上销销售金额", 80, "上期销", "SUM"),
                new CloudFieldEntity(100019, "sxx_price", "上销吊牌金额", 80, "上期销", "SUM"),
                 
                new CloudFieldEntity(100020, "txnums", "同销数量", 80, "同期销", "SUM"),
                 new CloudFieldEntity(100021, "txj_cost", "同销成本金额", 80, "同期销", "SUM"),
                 new CloudFieldEntity(100022, "txfcalcsums", "同销销售金额", 80, "同期销", "SUM"),
                new CloudFieldEntity(100023, "txx_price", "同销吊牌金额", 80, "同期销", "SUM"),

                new CloudFieldEntity(100024, "txxnums", "同下销数量", 80, "同下期销", "SUM"),
                new CloudFieldEntity(100025, "txxj_cost", "同下销成本金额", 90, "同下期销", "SUM"),
                new CloudFieldEntity(100026, "txxfcalcsums", "同下销销售金额",90, "同下期销", "SUM"),
                new CloudFieldEntity(100027, "txxx_price", "同下销吊牌金额", 90, "同下期销", "SUM"),

                new CloudFieldEntity(100028, "txxxnums", "同下下销数量", 90, "同下下期销", "SUM"),
                new CloudFieldEntity(100029, "txxxj_cost", "同下下销成本金额", 100, "同下下期销", "SUM"),
                new CloudFieldEntity(100030, "txxxfcalcsums", "同下下销销售金额", 100, "同下下期销", "SUM"),
                new CloudFieldEntity(100031, "txxxx_price", "同下下销吊牌金额", 100, "同下下期销", "SUM"),

                new CloudFieldEntity(100032, "bknums", "本库数量", 80, "本期库存", "SUM"),
                new CloudFieldEntity(100033, "bkx_price", "本库吊牌", 80, "本期库存", "SUM"),
                new CloudFieldEntity(100034, "bkj_cost", "本库成本", 80, "本期库存", "SUM"),

                new CloudFieldEntity(100035, "lnums", "累数量", 80, "累计进货", "SUM"),
                 new CloudFieldEntity(100036, "lj_cost", "累成本金额", 80, "累计进货", "SUM"),
                new CloudFieldEntity(100037, "lx_price", "累金额", 80, "累计进货", "SUM"),

                new CloudFieldEntity(100038, "bjnums", "本进数量", 80, "本期进货", "SUM"),
                new CloudFieldEntity(100039, "bjj_cost", "本进成本金额", 80, "本期进货", "SUM"),
                new CloudFieldEntity(100040, "bjx_price", "本进金额", 80, "本期进货", "SUM"),

                new CloudFieldEntity(100041, "tknums", "同库数量", 80, "同期库存", "SUM"),
                new CloudFieldEntity(100042, "tkx_price", "同库吊牌", 80, "同期库存", "SUM"),
                new CloudFieldEntity(100043, "tkj_cost", "同库成本", 80, "同期库存", "SUM")
             });
            return list;
        }
        /// <summary>
        /// This list keeps the same 32 measure entries, with the same ids, names, widths and
        /// labels, as get_report_fields. It swaps the descriptor columns for depotid, depot_name
        /// and helpid, which reuse ids 100004, 100010 and 100011. A change to a measure column has
        /// to be made in both lists to keep the two groupings consistent.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields1()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "xuhao", "序号", 50),
                new CloudFieldEntity(100004, "depotid", "店铺编号"),
                new CloudFieldEntity(100010, "depot_name", "店铺名称"),
                new CloudFieldEntity(100011, "helpid", "助记码"),

                new CloudFieldEntity(100012, "bxnums", "本销数量", 80, "本期销", "SUM"),
                 new CloudFieldEntity(100013, "bxj_cost", "本销成本金额", 80, "本期销", "SUM"),
                 new CloudFieldEntity(100014, "bxfcalcsums", "本销销售金额", 80, "本期销", "SUM"),
                new CloudFieldEntity(100015, "bxx_price", "本销吊牌金额", 80, "本期销", "SUM"),

                new CloudFieldEntity(100016, "sxnums", "上销数量", 80, "上期销", "SUM"),
                new CloudFieldEntity(100017, "sxj_cost", "上销成本金额", 80, "上期销", "SUM"),
                new CloudFieldEntity(100018, "sxfcalcsums", "上销销售金额", 80, "上期销", "SUM"),
                new CloudFieldEntity(100019, "sxx_price", "上销吊牌金额", 80, "上期销", "SUM"),

                new CloudFieldEntity(100020, "txnums", "同销数量", 80, "同期销", "SUM"),
                 new CloudFieldEntity(100021, "txj_cost", "同销成本金额", 80, "同期销", "SUM"),
                 new CloudFieldEntity(100022, "txfcalcsums", "同销销售金额", 80, "同期销", "SUM"),
                new CloudFieldEntity(100023, "txx_price", "同销吊牌金额", 80, "同期销", "SUM"),

                new CloudFieldEntity(100024, "txxnums", "同下销数量", 80, "同下期销", "SUM"),
                new CloudFieldEntity(100025, "txxj_cost", "同下销成本金额", 90, "同下期销", "SUM"),
                new CloudFieldEntity(100026, "txxfcalcsums", "同下销销售金额", 90, "同下期销", "SUM"),
                new CloudFieldEntity(100027, "txxx_price", "同下销吊牌金额", 90, "同下期销", "SUM"),

                new CloudFieldEntity(100028, "txxxnums", "同下下销数量", 90, "同下下期销", "SUM"),
                new CloudFieldEntity(100029, "txxxj_cost", "同下下销成本金额", 100, "同下下期销", "SUM"),
                new CloudFieldEntity(100030, "txxxfcalcsums", "同下下销销售金额", 100, "同下下期销", "SUM"),
                new CloudFieldEntity(100031, "txxxx_price", "同下下销吊牌金额", 100, "同下下期销", "SUM"),

                new CloudFieldEntity(100032, "bknums", "本库数量", 80, "本期库存", "SUM"),
                new CloudFieldEntity(100033, "bkx_price", "本库吊牌", 80, "本期库存", "SUM"),
                new CloudFieldEntity(100034, "bkj_cost", "本库成本", 80, "本期库存", "SUM"),

                new CloudFieldEntity(100035, "lnums", "累数量", 80, "累计进货", "SUM"),
                 new CloudFieldEntity(100036, "lj_cost", "累成本金额", 80, "累计进货", "SUM"),
                new CloudFieldEntity(100037, "lx_price", "累金额", 80, "累计进货", "SUM"),

                new CloudFieldEntity(100038, "bjnums", "本进数量", 80, "本期进货", "SUM"),
                new CloudFieldEntity(100039, "bjj_cost", "本进成本金额", 80, "本期进货", "SUM"),
                new CloudFieldEntity(100040, "bjx_price", "本进金额", 80, "本期进货", "SUM"),

                new CloudFieldEntity(100041, "tknums", "同库数量", 80, "同期库存", "SUM"),
                new CloudFieldEntity(100042, "tkx_price", "同库吊牌", 80, "同期库存", "SUM"),
                new CloudFieldEntity(100043, "tkj_cost", "同库成本", 80, "同期库存", "SUM")
             });
            return list;
        }
        /// <summary>
        /// 参数--汇总方式
        /// </summary>
        /// <returns></returns>
        public DbArray get_filter_dtype()
        {
            // These two strings are the only values Query branches on. Renaming one here without
            // changing Query leaves that choice with no branch.
            DbArray array = new DbArray();
            array.Add(new DbObject("value", "按区域汇总"));
            array.Add(new DbObject("value", "按店铺汇总"));
            return array;
        }
        public CloudDataEntity Query()
        {
            CloudDataEntity cloudDataEntity = new CloudDataEntity();
            // The helper is disposed at the end of the block, so each DA call below runs while it
            // is open.
            using (var reportHelper = self.GetDbReport())
            { 
                DAWeeklyReport da = new DAWeeklyReport();
                // The comparison is exact and case-sensitive. If filter_type holds neither string,
                // for example an empty value, Data, MessageInfo and Value are left unset, and the
                // new entity is returned as it is.
                if (self.Get("filter_type").Value == "按区域汇总")
                {
                    // Region path. The outer SELECT adds no row number, so xuhao has to come from
                    // the GetWeeklyReport text.
                    cloudDataEntity.Data = "select * from " + da.GetWeeklyReport(reportHelper, self.Params);
                    cloudDataEntity.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields());
                    cloudDataEntity.Value = "xuhao";
                }
                else if (self.Get("filter_type").Value == "按店铺汇总")
                {
                    // Store path. It pairs GetWeeklyReport1 with the store field list, so the
                    // columns it returns should be the descriptors in get_report_fields1 plus the
                    // shared measures.
                    cloudDataEntity.Data = "select * from " + da.GetWeeklyReport1(reportHelper, self.Params);
                    cloudDataEntity.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields1());
                    cloudDataEntity.Value = "xuhao";
                }
            }
            return cloudDataEntity;
            
        }

        
    }
}
