/*
 * Lists shipping documents with their logistics details over a date range. GetReport registers a
 * business-document report under the everyone and business-document powers. Its filters are a
 * start date, an end date and a check box for unconfirmed documents. Query asks DALogisticsMessage
 * for the source, numbers its rows in the outer select and returns it with a fixed column list.
 * The row numbering order is also what Query puts in Value, so the two must be changed together.
 */
using RENVAREX.NewCustomReport.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;


namespace RENVAREX.NewCustomReport.BusinessLogic
{
    /// <summary>
    /// 物流信息
    /// </summary>
    [ApiAttr("物流信息")]
    public class BLLogisticsMessage : BaseBusiness
    {
        #region 查看物流信息   report.newcustom.logistics.message.get
        /// <summary>
        /// 查看物流信息  report.newcustom.logistics.message.get
        /// </summary>
        /// <param name="filter_filter_begdate">下单开始日期</param>
        /// <param name="filter_filter_enddate">下单结束日期</param>
        /// <param name="filter_filter_Unsure">显示未确认单据</param>
        /// <returns></returns>
        [ApiAttr("report.newcustom.logistics.message.get", "查看物流信息")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity default_entity = new CloudDataEntity();
            var reg = new DefineReportRegister()
            {
                report_type = EnumDefineReport._业务单据
            };
            reg.AddPower(EnumDefinePower._所有人);
            reg.AddPower(EnumDefinePower._业务单据);
            // Here the start date defaults to today as yyyy-MM-dd, not to the first of the month
            // as in the other date reports. filter_Unsure starts unchecked.
            reg.AddFilter(new DefineReportParam(EnumDefineParam._时间, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-dd"), null, true),
                                new DefineReportParam(EnumDefineParam._时间, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true),
                                new DefineReportParam(EnumDefineParam._复选框, "filter_Unsure", "显示未确认单据", "查询条件", false, null, true)
                );
            reg.report_query = "Query";
            default_entity.Data = JsonHelper.ModelToJson(reg);
            return default_entity;
        }
        #endregion

        #region   01查看物流信息    report.newcustom.logistics.message.get
        /// <summary>
        /// 01查看物流信息     report.newcustom.logistics.message.get
        /// </summary>
        /// <param name="filter_filter_begdate">下单开始日期</param>
        /// <param name="filter_filter_enddate">下单结束日期</param>
        /// <param name="filter_filter_Unsure">显示未确认单据</param>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // The columns run from the document and its parties, through quantities, posting and
            // remarks, to the logistics fields. Only box_count and znums carry SUM. The ids are
            // assigned by hand, and columns are added in list order rather than id order.
            fields.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "", true, false,0), 
                new CloudFieldEntity(100002, "code", "单据编号", 160, "", "", true, false,0),
                new CloudFieldEntity(100003, "selltype", "单据类型", 100, "", "", true, false,0),

                new CloudFieldEntity(100004, "setdepotid", "发货地", 80, "", "", true, false,0),
                new CloudFieldEntity(100005, "setdepot_name", "发货地名称", 80, "", "", true, false,0),

                new CloudFieldEntity(100006, "merchantid", "结算方", 80, "", "", true, false,0),
                new CloudFieldEntity(100007, "merchant_name", "结算方名称", 80, "", "", true, false,0),

                new CloudFieldEntity(100008, "depotid", "收货地", 80, "", "", true, false,0),
                new CloudFieldEntity(100009, "depot_name", "收货地名称", 80, "", "", true, false,0),
               new CloudFieldEntity(100010, "box_count", "箱数", 80, "", "SUM", true, false,0),
                new CloudFieldEntity(100011, "znums", "发货数量", 80, "", "SUM", true, false,0),
                 
                
          

                new CloudFieldEntity(100012, "sure_name", "登账人", 80, "", "", true, false,0),
                new CloudFieldEntity(100013, "sure_date", "登账时间", 160, "", "", true, false,0),
                new CloudFieldEntity(100014, "comment", "单据备注", 160, "", "", true, false,0),
            
                
                new CloudFieldEntity(100018, "exp_set_name", "物流发货确认", 80, "", "", true, false,0),
                new CloudFieldEntity(100019, "exp_set_date", "物流发货日期", 140, "", "", true, false,0),
                  new CloudFieldEntity(100015, "get_name", "收件人", 80, "", "", true, false,0),
                 new CloudFieldEntity(100016, "get_phone", "收件电话", 80, "", "", true, false,0),
                  new CloudFieldEntity(100017, "get_address", "收货地址", 80, "", "", true, false,0),
                   new CloudFieldEntity(100018, "exp_name", "物流公司", 100, "", "", true, false,0),
                    new CloudFieldEntity(100019, "set_date", "寄件日期", 160, "", "", true, false,0),
                     new CloudFieldEntity(100020, "exp_number", "物流单号", 80, "", "", true, false,0),
                     new CloudFieldEntity(100021, "exp_comment", "物流备注", 100, "", "", true, false,0),
                       new CloudFieldEntity(100022, "exp_nums", "件数", 80, "", "", true, false,0),
                   new CloudFieldEntity(100023, "exp_weight", "计费重量", 80, "", "", true, false,0),
                   new CloudFieldEntity(100024, "exp_cartons", "箱数", 80, "", "", true, false,0),
                   new CloudFieldEntity(100025, "exp_weight_sure", "实际重量", 80, "", "", true, false,0),
                    new CloudFieldEntity(100026, "exp_fkfs", "付款方式", 80, "", "", true, false,0),
                    new CloudFieldEntity(100027, "exp_capacity", "体积", 80, "", "", true, false,0),
                    new CloudFieldEntity(100028, "exp_extra", "运费", 80, "", "", true, false,0)
            });
            // The column list is fixed; checking filter_Unsure does not change it.
            return fields;
        }
        #endregion

        #region   01查看物流信息   report.newcustom.logistics.message.get
        /// <summary>
        /// 01查看物流信息  report.newcustom.logistics.message.get
        /// </summary>
        /// <param name="filter_filter_begdate">下单开始日期</param>
        /// <param name="filter_filter_enddate">下单结束日期</param>
        /// <param name="filter_filter_Unsure">显示未确认单据</param>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            CloudDataEntity default_entity = new CloudDataEntity();
            // db is open only inside this block, so GetSeatStyCol has to finish its work here.
            using (DbReport db = self.GetDbReport())
            {
                DALogisticsMessage da = new DALogisticsMessage();
                // ROW_NUMBER numbers rows from 1 by sure_date, then code, then depotid, and puts
                // the result as xuhao ahead of every source column. Example: two rows with the
                // same sure_date and the codes A and B get xuhao 1 and 2, in that order.
                default_entity.Data = "select ROW_NUMBER()OVER(ORDER BY sure_date,code,depotid) AS xuhao,* from " + da.GetSeatStyCol(db, self.Params);
                default_entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                // Value lists the same three columns as the ORDER BY above rather than xuhao. A
                // change to one of them needs the same change to the other.
                default_entity.Value = "sure_date,code,depotid";
            }
            return default_entity;
        }
        #endregion
    }
}
