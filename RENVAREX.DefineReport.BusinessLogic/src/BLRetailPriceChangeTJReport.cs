/*
 * Describes a report of shop retail price-change orders and hands back the SQL that fills it.
 * GetReport registers a k3 report that requires the RetailQuery and ReportQuery permissions, has
 * no filters, uses the fixed column list, and names "Query" as its query method. Query opens a
 * report connection and asks DARetailPriceChangeTJReport.QueryInfo for the source text. It returns
 * that text after "select * from", together with the same column list serialized as JSON.
 */
using System.Collections.Generic;

using System.Linq;

using Cloud.Public.Entity;

using Cloud.Public;

using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 店铺零售调价
    /// </summary>
    [ApiAttr("店铺零售调价报表")]
    public class BLRetailPriceChangeTJReport : BaseBusiness
    {
        #region 获取报表字段
        /// <summary>
        /// 获取报表字段
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.retail.changetj.get" , "店铺零售调价报表")]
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
            // Only the first two columns use the six-argument constructor, with an empty fifth
            // argument and a sixth of 合计 or COUNT. All the others pass just id, key, caption and
            // width. Several ids here appear more than once, so an id does not identify a single
            // column in this list.
            list.AddRange( new CloudFieldEntity[]{
                new CloudFieldEntity(100001,"system_xuhao","序号",55,"","合计"),
                new CloudFieldEntity(100002,"code","调价单号",160,"","COUNT"),
                new CloudFieldEntity(100003,"set_text","调价说明",100),
                new CloudFieldEntity(100004,"set_date","调价时间",90),
                new CloudFieldEntity(100005,"begdate","生效时间",90),
                new CloudFieldEntity(100006,"enddate","失效时间",90),

                new CloudFieldEntity(100007,"depotid","店铺编号",90),
                new CloudFieldEntity(100008,"depot_name","店铺名称",120),

                new CloudFieldEntity(100009,"styleid","款式编号",100),
                new CloudFieldEntity(100009,"style_name","款式名称",100),

                new CloudFieldEntity(100013,"colorid","颜色编号",100),
                new CloudFieldEntity(100013,"color_name","颜色名称",100),

                new CloudFieldEntity(100010,"j_price","原价",77),
                new CloudFieldEntity(100011,"x_price","现价",77),
                new CloudFieldEntity(100012,"discount","折扣",66),
                new CloudFieldEntity(100013,"s_price","结算价",77)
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
                var da = new DARetailPriceChangeTJReport();

                // The text from QueryInfo goes straight after "from", so it must be a table name
                // or an aliased subquery. Params carries the caller's query parameters into it.
                result.Data = "select * from " + da.QueryInfo( db , self.Params );
                result.MessageInfo = JsonHelper.ModelToJson( get_report_fields() );
                // system_xuhao, the first column in the list, is returned as the key column name.
                result.Value = "system_xuhao";
            }
            return result;
        }
        #endregion
    }
}
