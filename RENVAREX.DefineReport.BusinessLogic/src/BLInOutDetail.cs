/*
 * Builds the definition and the query for a detail report of goods sent and returned between
 * organisations. GetReport registers the filters, and the default of the query-mode select comes
 * from get_filter_dtype. Query reads the chosen mode and asks DAInOutDetail for the matching data
 * source. It returns that as SQL text, along with the serialized column list from
 * get_report_fields and a sort order. The same two mode strings appear in get_filter_dtype, the
 * register default and the comparisons in Query, so they must stay identical.
 */
using System;
using System.Collections.Generic;

using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    public class BLInOutDetail : BaseBusiness
    {
        [ApiAttr("report.fixedtype.inoutdetail.get", "进退货明细报表")]
        public CloudDataEntity GetReport()
        {
            var result = new CloudDataEntity();

            // The register gets report type Group4 and the Filter and TimeRange powers before the
            // filters are added.
            var sb = new DefineReportRegister();
            sb.report_type = EnumDefineReport.Group4;
            sb.AddPower(EnumDefinePower.Filter);
            sb.AddPower(EnumDefinePower.TimeRange);
            // The begin date uses the format "yyyy-MM-01", so it always defaults to day 01 of the
            // current month. The end date defaults to the current moment, and the select defaults
            // to the first option of get_filter_dtype.
            sb.AddFilter(
                new DefineReportParam(EnumDefineParam.DateTime, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true)
                , new DefineReportParam(EnumDefineParam.DateTime, "filter_enddate", "结束日期", "查询条件", DateTime.Now , null, true)
                , new DefineReportParam(EnumDefineParam.Select, "filter_dtype", "查询条件", "查询条件", "按分支机构查询", get_filter_dtype(), true)
                );

            // This string matches the name of the Query method below.
            sb.report_query = "Query";

            result.Data = JsonHelper.ModelToJson(sb);
            return result;
        }

        /// <summary>
        /// Builds 17 column definitions with consecutive ids from 100002 to 100018. Query
        /// serializes them into MessageInfo, so keys here must line up with the columns the data
        /// source returns.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            var fields = new List<CloudFieldEntity>();
            fields.AddRange(new[]
                            {
                                new CloudFieldEntity(100002, "type1","性质", 60, "", "", true, false, 0),
                                new CloudFieldEntity(100003,"type2","单据类型", 60, "", "", true, false, 0),
                                new CloudFieldEntity(100004, "setdepotid","发货机构编号", 100, "", "", true, false, 0),
                                new CloudFieldEntity(100005, "setdepotname","发货机构名称", 100, "", "", true, false, 0),
                                new CloudFieldEntity(100006,"getdepotid","收货机构编号", 100, "", "", true, false, 0),
                                new CloudFieldEntity(100007,"getdepotname", "收货机构名称", 100, "", "", true, false, 0),
                                new CloudFieldEntity(100008,"code", "单号", 160, "", "", true, false, 0),
                                new CloudFieldEntity(100009, "type3","发/退货类型", 80, "", "", true, false, 0),
                                new CloudFieldEntity(100010, "sure_date","日期", 100, "", "", true, false, 0),
                                new CloudFieldEntity(100011,"clothingid", "货号", 100, "", "", true, false, 0),
                                new CloudFieldEntity(100012, "nums","数量", 80, "", "", true, false, 0),
                                new CloudFieldEntity(100013,"x_price", "现价", 80, "", "", true, false, 0),
                                new CloudFieldEntity(100014, "xpsums","现价金额", 80, "", "", true, false, 0),
                                new CloudFieldEntity(100015,"s_price", "结算价", 80, "", "", true, false, 0),
                                new CloudFieldEntity(100016, "spsums","结算金额", 80, "", "", true, false, 0),
                                new CloudFieldEntity(100017, "discount","折扣", 80, "", "", true, false, 0),
                                new CloudFieldEntity(100018, "comment","备注", 100, "", "", true, false, 0)
                            });
            return fields;
        }

        /// <summary>
        /// The "value" strings here are the exact texts Query compares against, so renaming one
        /// breaks that branch.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            var array = new DbArray();
            array.Add(new DbObject("value", "按分支机构查询"));
            array.Add(new DbObject("value", "按店铺查询"));
            return array;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            // The report connection is disposed when the using block ends, after both data-access
            // calls have run.
            using (DbReport db = base.self.GetDbReport())
            {
                DAInOutDetail dao = new DAInOutDetail();
                // The column list is set before the mode check, so it is returned even if neither
                // branch below matches.
                result.MessageInfo = Cloud.Public.JsonHelper.ModelToJson(get_report_fields());

                // The two modes differ only in the data-access call: GetData1 for the first option
                // and GetData2 for the second. If the value matches neither, Data and Value keep
                // whatever the new entity held.
                if (base.self.Get("filter_dtype").Value == "按分支机构查询")
                {
                    // The data-access method returns only the source after "from", and this line
                    // makes it a complete select.
                    result.Data = "select * from " + dao.GetData1(db, base.self.Params);
                    result.Value = "type1 asc,type2 asc,code asc";
                }

                if (base.self.Get("filter_dtype").Value == "按店铺查询")
                {
                    result.Data = "select * from " + dao.GetData2(db, base.self.Params);
                    result.Value = "type1 asc,type2 asc,code asc";
                }


                
            }
            return result;

        }

    }
}
