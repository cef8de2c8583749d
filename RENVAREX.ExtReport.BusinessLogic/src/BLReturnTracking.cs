/*
 * Defines a return tracking report for 商厂 users. GetReport returns the report definition, with a
 * date range and a query-mode filter, and names Query as its query entry. Query returns SQL text
 * plus the column layout. The layout follows a return through four stages: request, approval,
 * shipment and receipt. Each stage has a document number, posting time and user, and a summed
 * quantity. The filter_dtype choice does not change the layout here; it is left to
 * DAReturnTracking, which receives the request parameters.
 */
using Cloud.Public;
using RENVAREX.ExtReport.DataAccess;
using System;
using System.Collections.Generic;

namespace RENVAREX.ExtReport.BusinessLogic
{
  public  class BLReturnTracking:Cloud.Public.Entity.BaseBusiness
    { 
        /// <summary>
        /// 退货跟踪报表
        /// </summary>
        /// <returns></returns>
             [ApiAttr("report.fixedtype.returntracking.get", "查询退货跟踪报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity ret = new CloudDataEntity();
            Cloud.Public.Entity.DefineReportRegister entity = new Cloud.Public.Entity.DefineReportRegister();
            // report_type is set to 退货跟踪报表, and the 商厂 power is added with no check of the
            // caller's user type.
            entity.report_type = Cloud.Public.Entity.EnumDefineReport.退货跟踪报表;
            entity.AddPower(Cloud.Public.Entity.EnumDefinePower.商厂);
            // filter_begdate defaults to day 01 of the current month as a formatted string, and
            // filter_enddate to the current DateTime. filter_dtype defaults to 按单查询, the first
            // value get_filter_dtype lists, so changing either side needs the other changed too.
            entity.AddFilter(new Cloud.Public.Entity.DefineReportParam[]{
                   new Cloud.Public.Entity.DefineReportParam(Cloud.Public.Entity.EnumDefineParam.日期,"filter_begdate","开始日期","查询条件",DateTime.Now.ToString("yyyy-MM-01"),null,true) ,
                     new Cloud.Public.Entity.DefineReportParam(Cloud.Public.Entity.EnumDefineParam.日期,"filter_enddate","结束日期","查询条件",DateTime.Now,null,true) ,
               new Cloud.Public.Entity.DefineReportParam(Cloud.Public.Entity.EnumDefineParam.登账下拉框,"filter_dtype","汇总方式","查询条件","按单查询",get_filter_dtype(),true)});
            // Names this class's Query method as a plain string, so renaming that method needs
            // this value changed as well.
            entity.report_query = "Query";
            ret.Data = Cloud.Public.JsonHelper.ModelToJson<Cloud.Public.Entity.DefineReportRegister>(entity);
            return ret;
        }

        /// <summary>
        /// Builds the fixed column layout for Query in order. It starts with xhao as the serial
        /// column, then the request codes with the sales and document types, then the shipping and
        /// receiving depots, then the four stages. Only the four stage quantities, sqznums,
        /// chkznums, setznums and getznums, carry SUM. The rest, including posting times and
        /// closing flags, are plain columns.
        /// </summary>
        private List<Cloud.Public.CloudFieldEntity> get_report_fields()
        {
            List<Cloud.Public.CloudFieldEntity> fields = new List<Cloud.Public.CloudFieldEntity>();
            fields.AddRange(new Cloud.Public.CloudFieldEntity[]{
                new Cloud.Public.CloudFieldEntity(100001,"xhao","序号",30,""),
                  new Cloud.Public.CloudFieldEntity(100002,"sqcode","退货申请单号",180,""),
                    new Cloud.Public.CloudFieldEntity(100003,"sqbill","退货申请自编号",180,""),
                    new Cloud.Public.CloudFieldEntity(100003,"salestype","销售类型(品类)",100,""),
                  new Cloud.Public.CloudFieldEntity(100025,"selltype","单据类型",120,""),
                 
               new Cloud.Public.CloudFieldEntity(100004,"setdep_depotid","发货仓店编号",100,""),
               new Cloud.Public.CloudFieldEntity(100005,"setdep_s_name","发货仓店名称",100,""),
               new Cloud.Public.CloudFieldEntity(100006,"dep_depotid","收货仓店编号",100,""),
               new Cloud.Public.CloudFieldEntity(100007,"dep_s_name","收货仓店名称",100,""),
                    //退货申请
               new Cloud.Public.CloudFieldEntity(100008,"sqcr_date","退货申请建立时间",120,""),
               new Cloud.Public.CloudFieldEntity(100009,"sqcr_name","退货申请建立人",100,""),
               new Cloud.Public.CloudFieldEntity(100010,"sqsure_date","退货申请登账时间",120,""),
               new Cloud.Public.CloudFieldEntity(100011,"sqsure_name","退货申请登账人",100,""),
               new Cloud.Public.CloudFieldEntity(100012,"sqznums","退货申请数量",80,"","SUM"),
               new Cloud.Public.CloudFieldEntity(100101,"sqovsure","退货申请结案标识",100,""),
               
                //退货审批
               new Cloud.Public.CloudFieldEntity(100013,"chkcode","退货审批单号",180,""),
               new Cloud.Public.CloudFieldEntity(100014,"chk_sure_date","退货审批登账时间",120,""),
               new Cloud.Public.CloudFieldEntity(100015,"chk_sure_name","退货审批登账人",100,""),
               new Cloud.Public.CloudFieldEntity(100016,"chkznums","退货审批数量",100,"","SUM"),
               new Cloud.Public.CloudFieldEntity(100102,"chkovsure","退货审批结案标识",100,""),
               
               
               
                //退货发货
               new Cloud.Public.CloudFieldEntity(100017,"setcode","退货发货单号",180,""),
               new Cloud.Public.CloudFieldEntity(100018,"set_sure_date","退货发货登账时间",120,""),
               new Cloud.Public.CloudFieldEntity(100019,"set_sure_name","退货发货登账人",120,""),

               new Cloud.Public.CloudFieldEntity(100020,"setznums","退货发货数量",80,"","SUM"),
               
                //退货收货
               new Cloud.Public.CloudFieldEntity(100021,"getcode","退货收货单号",180,""),
               new Cloud.Public.CloudFieldEntity(100022,"get_sure_date","退货收货登账时间",120,""),
               new Cloud.Public.CloudFieldEntity(100023,"get_sure_name","退货收货登账人",80,""),

               new Cloud.Public.CloudFieldEntity(100024,"getznums","退货收货数量",80,"","SUM")

            });
            return fields;
        }

        private List<Cloud.Public.CloudFieldEntity> get_report_fields2()
        {
            List<Cloud.Public.CloudFieldEntity> fields = new List<Cloud.Public.CloudFieldEntity>();
            fields.AddRange(new Cloud.Public.CloudFieldEntity[]{
                new Cloud.Public.CloudFieldEntity(100001,"xhao","序号",30,""),
              
                new Cloud.Public.CloudFieldEntity(100003,"merchantid","一级结算方编号",90,""),
                new Cloud.Public.CloudFieldEntity(100004,"merchant_s_name","一级结算方名称",90,""),
                new Cloud.Public.CloudFieldEntity(100005,"depotid","仓店编号",80,""),
                new Cloud.Public.CloudFieldEntity(100006,"depot_s_name","仓店名称",80,""),
                new Cloud.Public.CloudFieldEntity(100007,"styleid","款式编码",80,""),
                new Cloud.Public.CloudFieldEntity(100008,"colorid","颜色编码",80,""),
                new Cloud.Public.CloudFieldEntity(100009,"colorname","颜色名称",80,""),
                new Cloud.Public.CloudFieldEntity(100010,"sizeid","尺码编号",80,""),
                new Cloud.Public.CloudFieldEntity(100011,"style_s_name","款式名称",80,""),
               
                    //款式自定义字段 st_year,st_month,st_type,st_pitch,st_sex,st_xl,st_patern,st_selltype,st_xz,st_dl
                new Cloud.Public.CloudFieldEntity(100012,"st_year","款式年份",80,""),
                new Cloud.Public.CloudFieldEntity(100013,"st_month","款式季节",80,""),
                new Cloud.Public.CloudFieldEntity(100014,"st_type","款式种类",80,""),
                new Cloud.Public.CloudFieldEntity(100015,"st_pitch","款式定位",80,""),
                new Cloud.Public.CloudFieldEntity(100016,"st_sex","款式性别",80,""),
                new Cloud.Public.CloudFieldEntity(100017,"st_xl","款式小类",80,""),
                new Cloud.Public.CloudFieldEntity(100018,"st_patern","款式风格",80,""),
                new Cloud.Public.CloudFieldEntity(100019,"st_selltype","款式销售类型",80,""),
                new Cloud.Public.CloudFieldEntity(100020,"st_xz","款式科目",80,""),
                new Cloud.Public.CloudFieldEntity(100021,"st_dl","款式大类",80,""),

                new Cloud.Public.CloudFieldEntity(100022,"supplier_s_name","款式供应商",80,""),
                new Cloud.Public.CloudFieldEntity(100023,"x_price","款式现价",80,""),
                new Cloud.Public.CloudFieldEntity(100024, "j_cost", "款式实际成本", 80, ""),
                 new Cloud.Public.CloudFieldEntity(100025, "h_cost", "款式计划成本", 80, ""),
                //销售
                new Cloud.Public.CloudFieldEntity(100026,"retail_nums","销售数量",80,"","SUM"),
                new Cloud.Public.CloudFieldEntity(100027,"retail_xpnums","销售单据现价金额",80,"","SUM"),
                new Cloud.Public.CloudFieldEntity(100028,"retail_spnums","销售单据结算价金额",80,"","SUM"),
                 
                 new Cloud.Public.CloudFieldEntity(100029,"retail_jcnums","销售款式实际成本金额",80,"","SUM"),
                new Cloud.Public.CloudFieldEntity(100030,"retail_hcnums","销售款式计划成本金额",80,"","SUM"),

                //库存
                new Cloud.Public.CloudFieldEntity(100031,"kc_nums","库存(含在途)数量",80,"","SUM"),
                new Cloud.Public.CloudFieldEntity(100032,"kc_xpnums","库存款式现价金额",80,"","SUM"),
                 new Cloud.Public.CloudFieldEntity(100033,"kc_jcnums","库存款式实际成本金额",80,"","SUM"),
                new Cloud.Public.CloudFieldEntity(100034,"kc_hcnums","库存款式计划成本金额",80,"","SUM")
        
            });
            return fields;
        }

      /// <summary>
      /// Lists the two filter_dtype options as DbObjects under the key value, in the order added.
      /// The default set in GetReport is the first of these, so the two literals must stay in step.
      /// </summary>
      public Cloud.Public.DbArray get_filter_dtype()
      {
          Cloud.Public.DbArray arr = new Cloud.Public.DbArray();
          arr.Add(new Cloud.Public.DbObject("value", "按单查询"));
          arr.Add(new Cloud.Public.DbObject("value", "按退货发货时间查询"));
          return arr;
      }

        public Cloud.Public.CloudDataEntity Query()
        {
            CloudDataEntity ret = new CloudDataEntity();
            // The DbReport is opened for this call and disposed at the end of the using block,
            // after the layout and SQL text are built.
            using (Cloud.Public.DbReport dr = base.self.GetDbReport())
            {
                DAReturnTracking da = new DAReturnTracking();
                // The layout is the same for both filter_dtype modes, since get_report_fields
                // takes no input and reads no parameters.
                ret.MessageInfo = Cloud.Public.JsonHelper.ModelToJson<List<Cloud.Public.CloudFieldEntity>>(get_report_fields());
                // Data holds SQL text, not rows. Whatever GetStyleInfo builds from the full
                // request parameters is placed after select * from, so it must work as a FROM
                // source.
                ret.Data = "select * from " + da.GetStyleInfo(dr,base.self.Params);
                // Value names xhao, the first column of the layout, so renaming that column key
                // needs this string changed as well.
                ret.Value = "xhao";
            }
            return ret;
        }
    }
}
