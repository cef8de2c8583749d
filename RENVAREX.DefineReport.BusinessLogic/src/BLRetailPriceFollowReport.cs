/*
 * Defines a shop retail price-setting report and returns the SQL that fills it. GetReport
 * registers a k3 report that requires the RetailQuery and ReportQuery permissions. It adds no
 * filters and names "Query" as the method that produces data. The column list runs from id 100001
 * to 100014 in display order. Query obtains source text from DARetailPriceFollowReport.QueryInfo
 * and returns it after "select * from". It also returns the same column list as JSON and
 * system_xuhao as the key column.
 */
using System.Collections.Generic;

using System.Linq;

using Cloud.Public.Entity;

using Cloud.Public;

using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 店铺零售定价
    /// </summary>
    [ApiAttr("店铺零售定价报表")]
    public class BLRetailPriceFollowReport : BaseBusiness
    {
        #region 获取报表字段
        /// <summary>
        /// 获取报表字段
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.retail.follow.get" , "店铺零售定价报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister model = new DefineReportRegister();
            model.report_type = EnumDefineReport.k3;

            model.AddPower( EnumDefinePower.RetailQuery );
            model.AddPower( EnumDefinePower.ReportQuery );


            model.AddFields( get_report_fields() );

            model.report_query = "Query";
            result.Data = JsonHelper.ModelToJson( model );

            return result;
        }
        #endregion

        #region  获取报表定义字段

        private List<CloudFieldEntity> get_report_fields()
        {
            var list = new List<CloudFieldEntity>();
            // The serial column carries the 合计 label and the order code carries COUNT as their
            // sixth arguments. The remaining columns keep the plain four-argument form.
            list.AddRange( new CloudFieldEntity[]{
                new CloudFieldEntity(100001,"system_xuhao","序号",55,"","合计"),
                new CloudFieldEntity(100002,"code","定价单号",160,"","COUNT"),
                new CloudFieldEntity(100003,"set_text","定价说明",100),
                new CloudFieldEntity(100004,"set_date","定价时间",90),

                new CloudFieldEntity(100005,"depotid","店铺编号",90),
                new CloudFieldEntity(100006,"depot_name","店铺名称",120),

                new CloudFieldEntity(100007,"styleid","款式编号",100),
                new CloudFieldEntity(100008,"style_name","款式名称",100),

                new CloudFieldEntity(100009,"colorid","颜色编号",66),
                new CloudFieldEntity(100010,"color_name","颜色名称",66),

                new CloudFieldEntity(100011,"j_price","原价",77),
                new CloudFieldEntity(100012,"x_price","现价",77),
                new CloudFieldEntity(100013,"discount","折扣",66),
                new CloudFieldEntity(100014,"s_price","结算价",77)
            } );

            return list;
        }
        #endregion

        #region  获取报表查询
        public CloudDataEntity Query()
        {
            var result = new CloudDataEntity();

            using ( var db = self.GetDbReport() )
            {
                var da = new DARetailPriceFollowReport();

                // Only SQL text is produced here; the query runs wherever the caller executes
                // Data. The QueryInfo result must fit directly after "from".
                result.Data = "select * from " + da.QueryInfo( db , self.Params );
                result.MessageInfo = JsonHelper.ModelToJson( get_report_fields() );
                // The key column name must match the key of the first field in get_report_fields.
                result.Value = "system_xuhao";
            }
            return result;
        }
        #endregion
    }
}
