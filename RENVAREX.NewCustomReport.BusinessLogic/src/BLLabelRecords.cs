/*
 * Builds a report of barcode label print quantities over a date range. GetReport registers a
 * business-document report for administrators with start and end date filters. Query asks
 * DALabelRecords for the data source, wraps it in a select and returns it with a fixed column list
 * from get_report_fields. Unlike the CustomReportFields lists used elsewhere, the columns here are
 * CloudFieldEntity objects that each carry their own numeric id.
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
    /// 打印数量报表
    /// </summary>
    [ApiAttr("条码打印数量报表")]
    public class BLLabelRecords : BaseBusiness
    {
        #region   01条码打印数量报表  report.define.tmstylelabel.records.get
        /// <summary>
        /// 01条码打印数量报表   report.define.tmstylelabel.records.get
        /// </summary>
        /// <param name="") filter_begdate">开始日期</param>
        /// <param name="") filter_begdate">结束日期</param>
        /// <returns></returns>
        [ApiAttr("report.define.tmstylelabel.records.get", "条码打印数量报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity default_entity = new CloudDataEntity();
            var reg = new DefineReportRegister()
            {
                report_type = EnumDefineReport._业务单据,
            };
            reg.AddPower(EnumDefinePower._系统管理员);
            // The start date defaults to day 01 of the current month, given as text. The end date
            // defaults to the current moment.
            reg.AddFilter(
                new DefineReportParam(EnumDefineParam._时间, "filter_begdate", "开始日期", "查询条件",  DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam._时间, "filter_enddate", "结束日期", "查询条件", DateTime.Now , null, true)
                ); 
            reg.report_query = "Query";
            default_entity.Data = JsonHelper.ModelToJson(reg);
            return default_entity;
        }
        #endregion
     


        #region   01条码打印数量报表   report.define.tmstylelabel.records.get
        /// <summary>
        /// 01条码打印数量报表    report.define.tmstylelabel.records.get
        /// </summary>
        /// <param name="") code">单据编号</param>
        /// <param name="") datatype">客户类型</param>
        /// <param name="delflag">有效状态</param>
        /// <param name="sure">登账</param>
        /// <param name="filter_begdate">下单开始日期</param>
        /// <param name="filter_enddate">下单结束日期</param>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // Each entry gives a numeric id, a column name, a caption and a width. nums is the
            // only entry with SUM in the sixth argument; all the others pass an empty string
            // there.
            fields.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100010,"supname","供应商名称",80,"","",true,false,0),
                new CloudFieldEntity(100002,"styleid","款式编号",80,"","",true,false,0),
                 new CloudFieldEntity(100002,"styleid","款式编号",80,"","",true,false,0),
                 new CloudFieldEntity(100003,"style_name","款式名称",80,"","",true,false,0),
                 new CloudFieldEntity(100004,"colorid","颜色编号",80,"","",true,false,0),
                 new CloudFieldEntity(100005,"color_name","颜色名称",80,"","",true,false,0),
                 new CloudFieldEntity(100006,"size_name","尺码",80,"","",true,false,0),
                new CloudFieldEntity(100007,"nums","数量",80,"","SUM",true,false,0),
            new CloudFieldEntity(100008,"cr_name","创建人",80,"","",true,false,0),
            new CloudFieldEntity(100009,"cr_date","创建时间",140,"","",true,false,0)
            });
            // No filter affects this list, so every query returns the same columns.
            return fields;
        }
        #endregion

        #region   01条码打印数量报表     report.define.tmstylelabel.records.get
        /// <summary>
        /// 01条码打印数量报表      report.define.tmstylelabel.records.get
        /// </summary>
        /// <param name="") code">单据编号</param>
        /// <param name="") datatype">客户类型</param>
        /// <param name="delflag">有效状态</param>
        /// <param name="sure">登账</param>
        /// <param name="filter_begdate">下单开始日期</param>
        /// <param name="filter_enddate">下单结束日期</param>
        /// <returns></returns>
        public CloudDataEntity Query()
        {

            CloudDataEntity default_entity = new CloudDataEntity();
            // The data source has to be produced while db is open. Only its text is kept after the
            // block ends.
            using (DbReport db = self.GetDbReport())
            {
                DALabelRecords da = new DALabelRecords();
                // GetSeatStyCol1 receives all request parameters, including the two dates. Its
                // result is placed directly after select * from.
                default_entity.Data = "select * from " + da.GetSeatStyCol1(db, self.Params);
                default_entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                // Value is set to xuhao, the name of the first column in the list.
                default_entity.Value = "xuhao";

            }
            return default_entity;

        }
        #endregion
    }
}
