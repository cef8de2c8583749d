/*
 * Registers a custom staff-sales commission report and serves its data query.
 * GetataEmployeeDataReport builds a DefineReportRegister with date, price and summary-mode filters
 * plus view powers, serializes it to JSON and names Query as the data method. Query opens a
 * database connection, gets a table name from DAEmployeSaleGetdata using the request parameters,
 * and returns a select statement over it as text.
 */
using System;
using System.Linq;
using Cloud.Public.Entity;
using Cloud.Public;
using RENVAREX.ExtReport.DataAccess;
namespace RENVAREX.ExtReport.BusinessLogic
{
    [ApiAttr("扩展报表-导购业绩类-业绩提成")]
    public class BLEmployeSaleGetdata:BaseBusiness
    {
       [ApiAttr("business.extreport.employesale.ata.get","订制导购业绩提成")]
       public CloudDataEntity  GetataEmployeeDataReport()
       {
           CloudDataEntity cloud = new CloudDataEntity();
           DefineReportRegister register = new DefineReportRegister();
           register.AddFilter(new DefineReportParam(EnumDefineParam.文本框, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01")),
              new DefineReportParam(EnumDefineParam.文本框, "filter_enddate", "结束日期", "查询条件", DateTime.Now),
              new DefineReportParam(EnumDefineParam.是否, "filter_price", "取销售业绩单价", "查询条件", true),
              new DefineReportParam(EnumDefineParam.下拉框, "filter_type", "汇总方式", "查询条件", "按店铺+营业员汇总", getHzType())
              );
           // Store-level viewing is granted only to users who are not mall users, while
           // store-manager viewing is always added.
           if (this.self.Params.UserType != EnumUserType.商城用户)
               register.AddPower(EnumDefinePower.店铺可查看);
           register.AddPower(EnumDefinePower.店铺经理可查看);
           register.report_query = "Query";
           cloud.Data = JsonHelper.ModelToJson(register);
           return cloud;
       }

       public CloudDataEntity Query()
       {
           CloudDataEntity obj = new CloudDataEntity();
           using (DbBase db = this.self.GetDbBase())
           {
               DAEmployeSaleGetdata da = new DAEmployeSaleGetdata();
               // Data carries SQL text, not rows; the connection is disposed when the using block
               // ends.
               obj.Data = "select * from " + da.getQueryDataTable(db,this.self.Params);
           }
           return obj;
       }

       DbArray getHzType()
       {
           DbArray array = new DbArray();
           array.Add(new DbObject("value", "按店铺+营业员汇总"));
           array.Add(new DbObject("value", "按店铺+日期+营业员汇总"));
           return array;
       }

    }
}
