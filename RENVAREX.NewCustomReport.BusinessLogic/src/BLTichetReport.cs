/*
 * Describes a cash-coupon usage detail report and builds its SQL. GetReport registers a standard
 * report with date, coupon-number and coupon-type filters and the column list, and returns the
 * register as JSON. Query places the DATichetReport table source after FROM and numbers its rows.
 * It returns the SQL text in Data and the ordering columns in Value.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr(("现金券使用明细报表"))]
    public class BLTichetReport : BaseBusiness
    {
        [ApiAttr("report.newcustom.ticket.sub.get", "现金券使用明细报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity cloudDataEntity = new CloudDataEntity();

            DefineReportRegister reportRegister = new DefineReportRegister();
            // The filters below default the start to day 01 of this month and the end to now.
            // filter_dtype is a drop-down that defaults to "现金券", and get_filter_dtype supplies
            // its choices.
            reportRegister.report_type = EnumDefineReport.标准报表;

            //参数
            reportRegister.AddFilter(
             new DefineReportParam(EnumDefineParam.datetime, "filter_begdate", "开始日期", "查询条件",DateTime.Now.ToString("yyyy-MM-01")),
             new DefineReportParam(EnumDefineParam.datetime, "filter_enddate", "结束日期", "查询条件",DateTime.Now),
             new DefineReportParam(EnumDefineParam.text,"filter_text","券号","查询条件"),
             new DefineReportParam(EnumDefineParam.smalltype, "filter_dtype", "券类别", "查询条件", "现金券",this.get_filter_dtype())
            );

            reportRegister.AddFields(this.get_report_fields());
            reportRegister.report_query = "Query";
            cloudDataEntity.Data = JsonHelper.ModelToJson<DefineReportRegister>(reportRegister);
            return cloudDataEntity;

        }
        /// <summary>
        ///  参数--券类别
        /// </summary>
        /// <returns></returns>
        public DbArray get_filter_dtype()
        {
            // The array has one entry, so the drop-down offers only its default value.
            DbArray array = new DbArray();
            array.Add(new DbObject("value", "现金券"));
            return array;
        }

        /// <summary>
        /// xuhao is produced by Query rather than the data source. num is the only column summed
        /// with SUM.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001, "xuhao", "序号", 50),
                new CloudFieldEntity(100002, "code", "券号", 160),
                new CloudFieldEntity(100003, "value", "现价券面值"),
                new CloudFieldEntity(100004, "begdate", "发出日期"),
                new CloudFieldEntity(100005, "enddate", "有效期"),
                new CloudFieldEntity(100006, "ticket_name", "发出方向"),
                new CloudFieldEntity(100007, "num", "发出张数", 80, "", "SUM"),
                new CloudFieldEntity(100008, "use_date", "使用日期", 140),
                new CloudFieldEntity(100009, "depotid", "门店编号"),
                new CloudFieldEntity(100009, "depot_name", "使用门店"),
                new CloudFieldEntity(100010, "vipuser_name", "使用人"),
                new CloudFieldEntity(100011, "vipuser_code", "使用卡号"),
                new CloudFieldEntity(100012, "comment", "备注", 160)
             });
            return list;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity cloudDataEntity = new CloudDataEntity();
            using (var reportHelper = self.GetDbReport())
            {
                DATichetReport da = new DATichetReport();
                
                // Rows are numbered by begdate, then ticket_name, then code. Two rows with the
                // same begdate and ticket_name are ordered by code to decide which one gets the
                // lower xuhao.
                cloudDataEntity.Data = @"SELECT ROW_NUMBER() OVER(ORDER BY begdate,ticket_name,code) AS xuhao,* FROM " + da.GetSeatStyCol(reportHelper, self.Params);
                // Value holds the same three columns as the ORDER BY above, so both list them in
                // the same order.
                cloudDataEntity.Value = "begdate,ticket_name,code";
            }
            return cloudDataEntity;
        }
    }
}
