/*
 * Builds the definition and the query text for a report of stock held in other shops. GetReport
 * registers a k3 report with two permission flags, a single select filter, the column list from
 * get_report_fields, and "Query" as the name of the query method. get_report_fields returns seven
 * fixed columns plus one column for each size row that GetStockSizeType reads through its own
 * report connection. Query does not return rows: it returns SQL text built from the data-access
 * layer, the same column list as JSON, and the key column name.
 */
using System.Collections.Generic;

using System.Linq;

using Cloud.Public.Entity;

using Cloud.Public;

using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 销售查询-其它店铺库存
    /// </summary>
    [ApiAttr("销售查询-其它店铺库存")]
    public class BLRetailOtherStockReport : BaseBusiness
    {
        #region 获取报表字段
        /// <summary>
        /// 获取报表字段
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.retailotherstockreport.get", "销售查询-其它店铺库存报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister model = new DefineReportRegister();
            model.report_type = EnumDefineReport.k3;
            model.AddPower( EnumDefinePower.ReportQuery );
            model.AddPower( EnumDefinePower.StockQuery );
            // The filter is declared by key only; get_filter_dtype returns a new empty DbArray
            // each time it is called.
            model.AddFilter( new DefineReportParam[]{
                 new DefineReportParam(EnumDefineParam.Select ,"filter_dtype","按款式查询","查询条件" )
            } );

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
            list.AddRange( new CloudFieldEntity[]{
                new CloudFieldEntity(100001,"xuhao","序号",50),
                new CloudFieldEntity(100002,"depotid","店铺编号",70),
                new CloudFieldEntity(100003,"s_name","店铺名称",70),
                new CloudFieldEntity(100004,"styleid","款式编号",90),
                new CloudFieldEntity(100005,"stylename","款式名称",90),
                new CloudFieldEntity(100006,"colorid","颜色编号",70),
                new CloudFieldEntity(100007,"colorname","颜色名称",70)
            } );

            // Each call opens a separate report connection through GetStockSizeType. When Query
            // calls this method, Query's own connection is still open at the same time.
            var arr_sizegroup = GetStockSizeType();
            var i = 0;
            foreach ( var obj in (List<DbObject>)arr_sizegroup )
            {
                // Size column ids continue after the last fixed id 100007. The first size gets
                // 100008, the second 100009, and so on. Each size name is used as both key and
                // caption, with width 50.
                i++;
                list.AddRange( new CloudFieldEntity[]{
                    new CloudFieldEntity( 100007 + i ,obj.GetString("sizename"),obj.GetString("sizename"),50)
                } );
            }

            return list;
        }

        #endregion

        #region  获取筛选字段
        public DbArray get_filter_dtype()
        {
            return new DbArray();
        }
        #endregion

        #region  获取报表查询
        public CloudDataEntity Query()
        {
            var result = new CloudDataEntity();
            using ( var db = self.GetDbReport() )
            {
                var da = new DARetailOtherStockReport();

                // Data holds SQL text, not rows. The string from GetQuery is placed right after
                // "from", so it must be valid in a FROM clause.
                result.Data = "select * from " + da.GetQuery( db , self.Params );
                // MessageInfo is rebuilt here by calling get_report_fields. The size lookup
                // therefore runs again, with the current Params.
                result.MessageInfo = JsonHelper.ModelToJson( get_report_fields() );
                // Value names xuhao, the first fixed column, as the key column of the result.
                result.Value = "xuhao";
            }
            return result;
        }


        private DbArray GetStockSizeType()
        {
            using ( var db = self.GetDbReport() )
            {
                var da = new DARetailOtherStockReport();
                return da.GetSizeGroup( db , self.Params );
            }
        }

        #endregion

        #region  销售排行条件

        private DbArray business_condition()
        {
            var arr = new DbArray();
            // Each entry is a DbObject whose only key is "value", holding one of two captions in
            // fixed order.
            arr.Add( new DbObject( "value" , "模糊查询" ) );
            arr.Add( new DbObject( "value" , "按数量显示" ) );
            return arr;
        }



        #endregion
    }
}
