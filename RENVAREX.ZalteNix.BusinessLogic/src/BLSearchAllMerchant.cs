/*
 * Runs a two-step report: GetReport returns a JSON registration that gives the report type, who
 * may call it, which filters to show and the name of the query method. Query then checks the
 * parameters through DASearchAllMerchant and returns either a flat table or a pair of tables,
 * depending on the hidden filter_size flag.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;
using RENVAREX.ZalteNix.DataAccess;


namespace RENVAREX.ZalteNix.BusinessLogic
{
    public class BLSearchAllMerchant : BaseBusiness
    {
        [ApiAttr("report.zaltenix.parentselloutindentmsell.get", "查询一级结算方发退货表(二维)")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity entity = new CloudDataEntity();

            //报表注册说明
            DefineReportRegister register = new DefineReportRegister();
            //设置报表查询类型
            register.report_type = EnumDefineReport.CloudList;
            //报表权限：客户端查询接口调用
            register.AddPower(EnumDefinePower.Client);
            //API接口调用
            register.AddPower(EnumDefinePower.API);
            //添加查询参数：开始时间、结束时间、二维查询
            register.AddFilter(new DefineReportParam[]{
                 new DefineReportParam(EnumDefineParam.Html, "filter_begdate","开始时间","开始时间", DateTime.Now.ToString("yyyy-MM-01")),
                 new DefineReportParam(EnumDefineParam.Html, "filter_enddate","结束时间","结束时间", DateTime.Now.ToString("yyyy-MM-dd")),
                new DefineReportParam(EnumDefineParam.Hidden, "filter_size", "二维查询", "查询条件", true)
            });
            // report_query holds the name of the Query method below, which runs with these filter
            // values.
            register.report_query = "Query";
            entity.Data = JsonHelper.ModelToJson(register);
            return entity;
        }


        [ApiAttr("report.zaltenix.parentselloutindentmsell.query", "查询一级结算方发退货表(二维)")]
        public CloudDataEntity Query()
        {

            CloudDataEntity entity = new CloudDataEntity();



            // A single connection serves both validation and the report fetch, and it is disposed
            // when the block ends.
            using (DbBase db = self.GetDbBase())
            {
                DASearchAllMerchant dasm = new DASearchAllMerchant();
                // When validation returns no rows, that empty table is serialized into both Data
                // and MessageInfo, and no report query runs.
                DataTable dt = dasm.Validate(db, self.Params);
                //数据验证
                if (dt.Rows.Count == 0)
                {

                    entity.Data = JsonHelper.ModelToJson(dt);
                    entity.MessageInfo = JsonHelper.ModelToJson(dt);

                }
                else
                {
                    // Convert.ToBoolean parses "True" or "False" in any case and throws
                    // FormatException on other text. False returns the flat report only. True
                    // returns Tables[0] in Data and Tables[1] in MessageInfo.
                    if (!Convert.ToBoolean(self.Get("filter_size").Value))
                    {
                        entity.Data = JsonHelper.ModelToJson(dasm.getReportData(db, self.Params));
                    }
                    else
                    {
                        DataSet DS = new DataSet();
                        DS = dasm.GetReportsize(db, self.Params);
                        entity.MessageInfo = JsonHelper.ModelToJson(DS.Tables[1]);
                        entity.Data = JsonHelper.ModelToJson(DS.Tables[0]);
                    }


                }
            }




            return entity;

        }

    }





}
