/*
 * Defines a store courier-fee report in two steps. GetReport returns a registration that carries
 * the report type, a warehouse permission, two date filters and a fixed column list, and names
 * Query as the method that supplies the data. Query asks the data layer for a table name built
 * from the request parameters and hands back SQL text that selects from it. The registered columns
 * and the columns of that table are linked only by field name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;
using Cloud.Public;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    /// <summary>
    /// 门店快递费统计
    /// </summary>
    [ApiAttr("门店快递费统计报表")]
    public class BLDepotExpress : BaseBusiness
    {
        /// <summary>
        /// 获取报表
        /// </summary>
        [ApiAttr("report.define.logistics.express.get", "门店快递费统计报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity entity = new CloudDataEntity();
            DefineReportRegister report = new DefineReportRegister();
            // Registers the courier-fee report under logistics, limited by warehouse; dates
            // default to this month up to now.
            report.report_type = EnumDefineReport.物流;
            report.AddPower(EnumDefinePower.仓库);
            #region 查询条件
            // The begin default is a string set to day 01 of the current month, while the end
            // default passes the current DateTime value itself; both filters pass the same
            // trailing true.
            report.AddFilter(new DefineReportParam[] { 
                new DefineReportParam(EnumDefineParam.DATETIME,"filter_begdate","开始日期","查询条件", DateTime.Now.ToString("yyyy-MM-01"), null,true),
                new DefineReportParam(EnumDefineParam.DATETIME,"filter_enddate","结束日期","查询条件", DateTime.Now,null, true)
            });
            #endregion
            // The fixed layout is registered up front, so Query returns only the SQL text.
            report.AddFields(get_report_fields());
            // The string matches the Query method below, so renaming that method would need this
            // value changed as well.
            report.report_query = "Query";
            entity.Data = JsonHelper.ModelToJson<DefineReportRegister>(report);
            return entity;
        }
        /// <summary>
        /// Ids run in order from 100001 to 100016. Six entries carry an empty field name, so they
        /// have a caption but no column name to match. Only the second 单价 entry, 100007, passes
        /// SUM.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> lst = new List<CloudFieldEntity>();
            lst.AddRange(new CloudFieldEntity[] { 
                new CloudFieldEntity(100001 ,"xuhao"        ,"序号"                    ,50,"","",true,false),
                new CloudFieldEntity(100002 ,"sure_date"    ,"日期"                    ,80,"","",true,false),
                new CloudFieldEntity(100003 ,"exp_name"     ,"商品承运方名称"          ,100,"","",true,false),
                new CloudFieldEntity(100004 ,""             ,"首重（公斤/立方）"        ,80,"","",true,false),
                new CloudFieldEntity(100005 ,""             ,"单价"                    ,80,"","",true,false),
                new CloudFieldEntity(100006 ,""             ,"续重（公斤/立方）"        ,80,"","",true,false),
                new CloudFieldEntity(100007 ,""             ,"单价"                    ,80,"","SUM",true,false),
                new CloudFieldEntity(100008 ,"exp_number"   ,"快递单号"                ,100,"","",true,false),
                new CloudFieldEntity(100009 ,""             ,"金额"                    ,80,"","",true,false),
                new CloudFieldEntity(100010 ,"code"         ,"系统单据编号"            ,160,"","",true,false),
                new CloudFieldEntity(100011 ,"depotid"      ,"收货地编号"              ,80,"","",true,false),
                new CloudFieldEntity(100012 ,"depot_name"   ,"收货地名称"              ,80,"","",true,false),
                new CloudFieldEntity(100013 ,"znums"        ,"商品数量"                ,80,"","",true,false),
                new CloudFieldEntity(100014 ,""             ,"重量/体积"               ,80,"","",true,false),
                new CloudFieldEntity(100015 ,"selltype"     ,"发出类型"                ,80,"","",true,false),
                new CloudFieldEntity(100016 ,"comment"      ,"备注"                    ,160,"","",true,false)
            });
            return lst;
        }
        /// <summary>
        /// 获取报表数据
        /// </summary>
        /// <returns></returns>

        public CloudDataEntity Query()
        {
            // The entity is created outside the using block and returned after the connection is
            // disposed, which works because Data holds only text.
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DADepotExpress da = new DADepotExpress();
                // Data is SQL text over the name the data layer returns; Value names the
                // row-number column.
                entity.Data = "select * from "+da.GetSeatStyCol(db, self.Params);
                // This names the xuhao field, which is also the first registered column.
                entity.Value = "xuhao";
            }
            return entity;
        }
    }
}
