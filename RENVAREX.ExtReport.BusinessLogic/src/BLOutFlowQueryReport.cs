/*
 * Serves a return flow report through three calls. ReportRegister returns only the column layout
 * as JSON. Query returns SQL text that selects everything from the source DAOutFlowQueryReport
 * builds from the request parameters. Querysq returns rows already serialized to JSON, looked up
 * by an id value passed alongside those parameters.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ExtReport.DataAccess;
using System;
using System.Collections.Generic;

namespace RENVAREX.ExtReport.BusinessLogic
{
    [ApiAttr("固定报表-退货流水")]
    public class BLOutFlowQueryReport : Cloud.Public.Entity.BaseBusiness
    {
        /// <summary>
        /// Despite its name, this returns a column list rather than a report definition, serialized
        /// into Data.
        /// </summary>
        [ApiAttr("report.define.outflowquery.filter", "退货流水-列头")]
        public CloudDataEntity ReportRegister()
        {
            CloudDataEntity ret = new CloudDataEntity();
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // Users whose type is not 商厂 get four shipping and receiving location columns in
            // front. A non-商厂 user therefore sees 19 columns, against 15 for a 商厂 user.
            if (base.self.Params.UserType != EnumUserType.商厂)
            {//平台商户

                fields.AddRange(new CloudFieldEntity[]{
                                                              new CloudFieldEntity(1001001,"fdepot_code","发货地编码",120,"",""),
                                                              new CloudFieldEntity(1001002,"fdepot_name","发货地名称",120,"",""),
                                                              new CloudFieldEntity(1001001,"sdepot_code","收货地编码",120,"",""),
                                                              new CloudFieldEntity(1001002,"sdepot_name","收货地名称",120,"",""),
                                                           });
            }
            // These common columns follow in every case, after any location columns, so the
            // location columns stay first.
            fields.AddRange(new CloudFieldEntity[]{
                                                       new CloudFieldEntity(1002001,"dtype","业务类型",120,"",""),
                                                           new CloudFieldEntity(1002002,"selltype","单据类型",120,"",""),
                                                          new CloudFieldEntity(1002003,"tmid","流水号",160,"",""),
                                                          new CloudFieldEntity(1002004,"sku_code","款号",160,"",""),
                                                          new CloudFieldEntity(1002005,"style_code","款式编码",160,"",""),
                                                          new CloudFieldEntity(1002006,"style_name","款式名称",100,"",""),
                                                          new CloudFieldEntity(1002007,"color_code","颜色编码",60,"",""),
                                                          new CloudFieldEntity(1002008,"color_name","颜色名称",60,"",""),
                                                          new CloudFieldEntity(1002009,"size_code","尺码编码",60,"",""),
                                                          new CloudFieldEntity(1002010,"size_name","尺码名称",60,"",""),
                                                          new CloudFieldEntity(1002012,"st_year","款式年份",80,"",""),
                                                          new CloudFieldEntity(1002013,"st_month","款式季节",80,"",""),
                                                          new CloudFieldEntity(1002014,"st_bd","款式波段",80,"",""),
                                                          new CloudFieldEntity(1002015,"st_dl","款式大类",80,"",""),
                                                          new CloudFieldEntity(1002016,"st_xl","款式小类",80,"","")
                                                       });



            ret.Data = JsonHelper.ModelToJson<List<CloudFieldEntity>>(fields);
            return ret;
        }

        [ApiAttr("report.define.outflowquery.report", "退货流水-数据")]
        public CloudDataEntity Query()
        {
            // The DbReport is disposed as the method returns from inside the using block. Data
            // holds SQL text, not rows, so whatever GetRepot returns is placed after SELECT * FROM
            // and must work as a FROM source.
            using (DbReport dr = base.self.GetDbReport())
            {
                CloudDataEntity ret = new CloudDataEntity();
                DAOutFlowQueryReport da = new DAOutFlowQueryReport();
                ret.Data = "SELECT * FROM " + da.GetRepot(dr, base.self.Params);
                return ret;
            }
        }   


         [ApiAttr("report.define.outindentsq.report", "退货流水-数据")]
        public CloudDataEntity Querysq()
        {
            using (DbReport dr = base.self.GetDbReport())
            {
                CloudDataEntity ret = new CloudDataEntity();
                // The id is read through base.self.Get rather than from Params, and both are then
                // passed on to GetRepotSq.
                String id = base.self.Get("id").Value;
                DAOutFlowQueryReport da = new DAOutFlowQueryReport();

                // Unlike Query, Data here is the DbArray result turned into JSON, so the rows are
                // fetched and serialized while the DbReport is still open.
                ret.Data = JsonHelper.ModelToJson<DbArray>(da.GetRepotSq(dr, base.self.Params, id));

                return ret;
            }
        }  
    }
}
