/*
 * Defines a report that lists, for a whole order, which boxes hold each style, colour and size.
 * GetReport returns the report registration: a query-type report with read permission and eight
 * columns, naming Query as the method that supplies the data. Query returns the same column list
 * from get_report_fields together with SQL text built from a data-access call, so both endpoints
 * share one column definition.
 */
using RENVAREX.ZalteNix.DataAccess;
using Cloud.Public;
using Public = Cloud.Public;
using Cloud.Public.Entity;
using System.Collections.Generic;
using System.Linq;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// 整单查询款式所在箱
    /// </summary>
    public class BLStyleSearCh:BaseBusiness
    {
        /// <summary>
        ///获取报表数据
        /// </summary>
        [ApiAttr("report.zaltenix.StyleSeachAll.data.get", "获取款式所在箱信息")]
        public CloudDataEntity GetReport()
        {
            var result = new CloudDataEntity();

            var register = new DefineReportRegister();

            register.report_type = EnumDefineReport.query;

            register.AddPower(Cloud.Public.Entity.EnumDefinePower.read);

            register.AddFields(this.get_report_fields());

            // This string must match the name of the Query method below.
            register.report_query = "Query";

            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(register);

            return result;
        }
        /// <summary>
        /// Builds the column list: ids 100000 to 100007 in display order, each with a key, caption
        /// and width. Only nums uses SUM; the rest use COUNT. The keys must match the columns
        /// produced by the query text in Query.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();

            list.AddRange(new[] 
            {
                new CloudFieldEntity(100000, "xuhao", "序号", 40, "", Public.Entity.EnumFieldsStat.COUNT,true,false,ColumnAlign.left)
            });
            list.AddRange(new[]
            {
                new CloudFieldEntity(100001, "boxid", "箱号", 150, "", Public.Entity.EnumFieldsStat.COUNT,true,false,ColumnAlign.left)
            });
            list.AddRange(new[] 
            {
                new CloudFieldEntity(100002, "styleid", "款式编码", 100, "", Public.Entity.EnumFieldsStat.COUNT,true,false,ColumnAlign.left)
            });
            list.AddRange(new[] 
            {
                new CloudFieldEntity(100003, "s_name", "款式名称", 100, "", Public.Entity.EnumFieldsStat.COUNT,true,false,ColumnAlign.left)
            });
            list.AddRange(new[]
            {
                new CloudFieldEntity(100004, "colorid", "颜色编码", 70, "", Public.Entity.EnumFieldsStat.COUNT,true,false,ColumnAlign.left)
            });
            list.AddRange(new[] 
            {
                new CloudFieldEntity(100005, "colorname", "颜色名称", 70, "", Public.Entity.EnumFieldsStat.COUNT,true,false,ColumnAlign.left)
            });
            list.AddRange(new[] 
            {
                new CloudFieldEntity(100006, "sizeid", "尺码", 70, "", Public.Entity.EnumFieldsStat.COUNT,true,false,ColumnAlign.left)
            });
            list.AddRange(new[] 
            {
                new CloudFieldEntity(100007, "nums", "数量", 40, "", Public.Entity.EnumFieldsStat.SUM,true,false,ColumnAlign.left)
            });
            return list;
        }
        /// <summary>
        /// 获取报表的数据返回列表
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            CloudDataEntity cloudResult = new CloudDataEntity();
             using (DbReport report = this.self.GetDbReport())
             {
                 DAStyleSarCh da = new DAStyleSarCh();
                 // MessageInfo carries the column definitions, serialised from the same list used
                 // at registration.
                 cloudResult.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields());
             }

          
            using (DbReport report = this.self.GetDbReport())
            {
                DAStyleSarCh da = new DAStyleSarCh();
                // Data holds SQL text, not rows: the string returned by GetSeatStyCol is appended
                // after "select * from", so it must be a valid FROM source.
                cloudResult.Data = "select * from "+da.GetSeatStyCol(report,this.self.Params);
                // Value names xuhao, the first column in the field list.
                cloudResult.Value = "xuhao";
            }

           
              return cloudResult;
        }



    }
}
