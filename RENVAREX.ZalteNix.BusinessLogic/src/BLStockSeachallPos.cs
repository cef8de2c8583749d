/*
 * Registers a POS stock report whose definition offers one select filter, filter_dtype, to choose
 * how stock is grouped. Query returns SQL text rather than rows, together with a header list.
 * get_report_fields builds that list from the same filter_dtype value, so the option strings in
 * get_filter_dtype and the comparisons in get_report_fields must match exactly.
 */
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using RENVAREX.ZalteNix.DataAccess;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// GetReportParams describes the report, and Query, named by report_query, supplies its SQL and
    /// header.
    /// </summary>
    [ApiAttr("POS-库存查询")]
    public class BLStockSeachallPos :BaseBusiness
    {
        #region 报表的参数定义
        /// <summary>
        /// 报表的参数定义
        /// </summary>
        [ApiAttr("report.define.stock.zaltenix.get", "获取库存数据")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity result = new CloudDataEntity();
            //定义报表
            DefineReportRegister Report = new DefineReportRegister();
            Report.report_type = EnumDefineReport.list;
            Report.AddPower(EnumDefinePower.zaltenix);
            // The select filter defaults to 按年份汇总, which is the first option that get_filter_dtype
            // returns.
            Report.AddFilter(new[]{
            new DefineReportParam(EnumDefineParam.select,"filter_dtype","汇总方式","默认","按年份汇总",get_filter_dtype())
            }
            );
            Report.report_query = "Query";
            result.Data = JsonHelper.ModelToJson(Report);
            return result;
        }
        #endregion 
        /// <summary>
        /// 报表的库存参数说明
        /// </summary>
        DbArray get_filter_dtype()
        {
            // Each value here has a matching branch in get_report_fields; a new option also needs
            // a branch there, or it gets no grouping column.
            DbArray result = new DbArray();
            result.Add(new DbObject("value", "按年份汇总"));
            result.Add(new DbObject("value", "按季节汇总"));
            result.Add(new DbObject("value", "按种类汇总"));
            result.Add(new DbObject("value", "按大类汇总"));
            result.Add(new DbObject("value", "按小类汇总"));
            result.Add(new DbObject("value", "按波段汇总"));
            result.Add(new DbObject("value", "按品牌汇总"));
            result.Add(new DbObject("value", "按销售类型汇总"));
            return result;
        }
        /// <summary>
        /// Data is SQL text, not rows: "select * from " followed by whatever GetStockparms builds
        /// from the request parameters.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            DAStockSeachallPos data_access = new DAStockSeachallPos();            
            using (DbBase db = self.GetDbBase())
            {
                /*****报表数据******/
                result.Data = "select * from "+data_access.GetStockparms(db,self.Params);
                //报表的表头
                result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                // Value names the xuhao field, the first header column.
                result.Value = "xuhao";
            }
            return result;
        }
        /// <summary>
        /// 报表的表头描述
        /// </summary>
        List<CloudFieldEntity> get_report_fields()
        {
            // The header always starts with xuhao and s_name and always ends with k_num and
            // x_price. In between, at most one grouping column with id 100003 is added.
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();
            result.AddRange(new[]{
            new CloudFieldEntity(100001,"xuhao","序号",50,"","合计",true,false,0),
            new CloudFieldEntity(100002,"s_name","店铺编号",90,"","COUNT",true,false,0)
            });
            // The branches test the same value one after another, so only the one matching
            // filter_dtype adds a column. Any value outside the eight options gives a four-column
            // header.
            if (self.Get("filter_dtype").Value == "按年份汇总")
            {
                result.AddRange(new[]{
               new CloudFieldEntity(100003,"st_year","年份",90,"","",true,false,0),
               });
            }
            if (self.Get("filter_dtype").Value == "按季节汇总")
            {
                result.AddRange(new[]{
               new CloudFieldEntity(100003,"st_month","季节",90,"","",true,false,0),
               });
            }
            if (self.Get("filter_dtype").Value == "按种类汇总")
            {
                result.AddRange(new[]{
               new CloudFieldEntity(100003,"st_type","种类",90,"","",true,false,0),
               });
            }
            if (self.Get("filter_dtype").Value == "按大类汇总")
            {
                result.AddRange(new[]{
               new CloudFieldEntity(100003,"st_dl","大类",100,"","",true,false,0),
               });
            }
            if (self.Get("filter_dtype").Value == "按小类汇总")
            {
                result.AddRange(new[]{
               new CloudFieldEntity(100003,"st_xl","小类",100,"","",true,false,0),
               });
            }
            if (self.Get("filter_dtype").Value == "按波段汇总")
            {
                result.AddRange(new[]{
               new CloudFieldEntity(100003,"st_bd","波段",90,"","",true,false,0),
               });
            }
            if (self.Get("filter_dtype").Value == "按品牌汇总")
            {
                result.AddRange(new[]{
               new CloudFieldEntity(100003,"name","品牌",90,"","",true,false,0),
               });
            }
            if (self.Get("filter_dtype").Value == "按销售类型汇总")
            {
                result.AddRange(new[]{
               new CloudFieldEntity(100003,"st_selltype","销售类型",90,"","",true,false,0),
               });
            }
            // Only the two stock totals use SUM, and s_name uses COUNT.
            result.AddRange(new[]{
            new CloudFieldEntity(100004,"k_num","库存数量",110,"","SUM",true,false,0),
            new CloudFieldEntity(100005,"x_price","库存金额",120,"","SUM",true,false,0)
            });
            return result;
        }
    }
}
