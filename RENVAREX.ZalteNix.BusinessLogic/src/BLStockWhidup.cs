/*
 * Registers a stock upper-limit report that has no filters and a fixed set of columns. Query
 * returns SQL text that selects from the expression DAStockWhidUp.GetStockparms builds from the
 * request parameters. It also returns the header list from get_report_fields as JSON and names
 * xuhao in Value. The report definition links back to Query through report_query.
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
    /// 上限库存查询
    /// </summary>
    /// 
    [ApiAttr("库存上限查询报表")]
    public class BLStockWhidup : BaseBusiness
    {
        #region 报表的参数定义
        /// <summary>
        /// 报表的参数定义
        /// </summary>
        [ApiAttr("report.define.stock.whidupreport.get", "获取库存数据")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity result = new CloudDataEntity();
            //定义报表
            DefineReportRegister Report = new DefineReportRegister();
            Report.report_type = EnumDefineReport.list;
            // This report uses the less power only, with no zaltenix power as in the other stock
            // reports here.
            Report.AddPower(EnumDefinePower.less);
            // The string "Query" must match the name of the Query method below.
            Report.report_query = "Query";
            result.Data = JsonHelper.ModelToJson(Report);
            return result;
        }
        #endregion
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            DAStockWhidUp data_access = new DAStockWhidUp();
            using (DbBase db = self.GetDbBase())
            {
                /*****报表数据******/
                result.Data = "select * from "+data_access.GetStockparms(db,self.Params);
                //报表的表头
                result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                result.Value = "xuhao";
            }
            return result;
        }
        /// <summary>
        /// 报表的表头描述
        /// </summary>
        List<CloudFieldEntity> get_report_fields()
        {
            // No filter affects this header, so every call returns the same eleven columns. xuhao
            // carries the 合计 label, depotid is counted, and every stock amount and quantity column
            // is summed.
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();
            result.AddRange(new[]{
            new CloudFieldEntity(100001,"xuhao","序号",50,"","合计",true,false,0),
            new CloudFieldEntity(100002,"depotid","店铺编号",90,"","COUNT",true,false,0),
            new CloudFieldEntity(100003,"s_name","店铺名称",120,"","",true,false,0),
            new CloudFieldEntity(100004,"p_max_kc_sum","最大库存金额",100,"","SUM",true,false,0),
            new CloudFieldEntity(100005,"p_max_kc_num","最大库存数量",100,"","SUM",true,false,0),
            new CloudFieldEntity(100006,"fwlsums","非物料库存金额",100,"","SUM",true,false,0),
            new CloudFieldEntity(100007,"fwlknum","非物料库存数量",100,"","SUM",true,false,0),
            new CloudFieldEntity(100008,"wlsums","物料库存金额",100,"","SUM",true,false,0),
            new CloudFieldEntity(100009,"wlk_num","物料库存数量",100,"","SUM",true,false,0),
            new CloudFieldEntity(1000010,"sysums","剩余可发金额",100,"","SUM",true,false,0),
            new CloudFieldEntity(1000011,"synums","剩余可发数量",100,"","SUM",true,false,0)

            });
            return result;
        }
    }
}
