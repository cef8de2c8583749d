/*
 * Registers a daily receipts, payments and stock report and supplies its data query. GetReport
 * builds the layout as JSON: an open table, a date-range filter, a print permission, a depot
 * restriction for any user who is not head office, and fifteen columns. It names Query as the data
 * source, and Query returns SQL text that selects from whatever the data-access layer builds from
 * the request parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public.Entity;
using Cloud.Public;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("查询店铺收付存日报表")]
    public class BLDepotGetPayStockDayReport : BaseBusiness
    {
        [ApiAttr("report.define.getpaystock.day.get", "查询店铺收付存日报表<按款式现价金额计算>")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity ret = new CloudDataEntity();

            DefineReportRegister model = new DefineReportRegister();
            model.report_type = EnumDefineReport.OpenTable;
            //公司总部可以查询所有店铺
            if (this.self.Params.UserType != EnumUserType.HeadOffice)
                model.AddPower(EnumDefinePower.OnlyLoginDepot);//自定义报表强制的要求用户只能查询登录店铺的报表数据
            model.AddPower(EnumDefinePower.CanPrint);//可打印的自定义报表，支持打印功能
            model.AddFilter(new DefineReportParam[]
            {
                new DefineReportParam(EnumDefineParam.Caption,"filter_date","按日期查询","查询条件",null,null,false),
                new DefineReportParam(EnumDefineParam.Begdate,"filter_begdate","开始日期","查询条件",DateTime.Now.ToString("yyyy-MM-01"),null,true),
                new DefineReportParam(EnumDefineParam.Enddate,"filter_enddate","结束日期","查询条件",DateTime.Now,null,true)
            });
            model.AddFields(get_report_fields());
            // This is the name of the Query method in this class, so renaming either one without
            // the other breaks the link.
            model.report_query = "Query";

            ret.Data = JsonHelper.ModelToJson(model);
            return ret;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity ret = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DADepotGetPayStockDayReport da = new DADepotGetPayStockDayReport();
                // The result is query text, not rows. Because the data-access value is placed
                // after "select * from", it must be a table name or an aliased subquery.
                ret.Data = "select * from " + da.GetDepotRetail(db, self.Params);
                // This names the xuhao column, which is also the first entry in the column list.
                ret.Value = "xuhao";
            }
            return ret;
        }

        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // The column ids run from 100001 to 100015 in display order. The sixth argument is
            // blank except for the total label on the sequence column, so no column here declares
            // a sum or count.
            fields.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001,"xuhao","序号",60,"","合计",true,false,0),
                new CloudFieldEntity(100002,"add_business","增库业务",70,"","",true,false,0),
                new CloudFieldEntity(100003,"setdepot_name","发货店铺",140,"","",true,false,0),
                new CloudFieldEntity(100004,"day_add_nums","本日增数",70,"","",true,false,0),
                new CloudFieldEntity(100005,"day_add_sums","本日增额",70,"","",true,false,0),
                new CloudFieldEntity(100006,"bq_add_nums","本期增数",70,"","",true,false,0),
                new CloudFieldEntity(100007,"bq_add_sums","本期增额",70,"","",true,false,0),
                new CloudFieldEntity(100008,"zt_nums","在途数量",70,"","",true,false,0),
                new CloudFieldEntity(100009,"zt_sums","在途金额",70,"","",true,false,0),
                new CloudFieldEntity(100010,"cut_business","减库业务",70,"","",true,false,0),
                new CloudFieldEntity(100011,"depot_name","收货店铺",140,"","",true,false,0),
                new CloudFieldEntity(100012,"day_cut_nums","本日减数",70,"","",true,false,0),
                new CloudFieldEntity(100013,"day_cut_sums","本日减额",70,"","",true,false,0),
                new CloudFieldEntity(100014,"bq_cut_nums","本期减数",70,"","",true,false,0),
                new CloudFieldEntity(100015,"bq_cut_sums","本期减额",70,"","",true,false,0),
            });
            return fields;
        }

    }
}
