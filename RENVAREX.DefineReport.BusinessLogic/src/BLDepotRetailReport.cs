/*
 * Registers a store sales report with a summary and detail layout and serves its data query.
 * GetReport returns a JSON definition with a required date range, a print permission and six
 * columns, and it points to Query for the data. Query reads the two dates back by their filter
 * names, gets a source to select from, and also returns the column list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public.Entity;
using Cloud.Public;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("店铺销售查询")]
    public class BLDepotRetailReport : BaseBusiness
    {
		[ApiAttr("report.define.depot.retail.get","注册店铺销售查询报表")]
		public CloudDataEntity GetReport()
		{
            CloudDataEntity ret = new CloudDataEntity();
            DefineReportRegister model = new DefineReportRegister();
            model.report_type = EnumDefineReport.SummationDetail;
            model.AddPower(EnumDefinePower.CanPrint);//可打印的自定义报表，支持打印功能
            model.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.Begdate,"filter_begdate","开始日期","查询条件",DateTime.Now.ToString("yyyy-MM-01"),null,true),
                new DefineReportParam(EnumDefineParam.Enddate,"filter_enddate","结束日期","查询条件",DateTime.Now,null,true)
            });
            model.AddFields(get_report_fields());
            model.report_query = "Query";

            ret.Data = JsonHelper.ModelToJson(model);

			return ret;

		}
		#region 返回字段
        /// <summary>
        /// The sixth argument sets each column's footer: a total label under depotid, a count of
        /// depot names, and sums for quantity, sales amount and net sales amount.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"depotid","店铺编号",80,"","合计",true,false,0),
                new CloudFieldEntity(100003,"depot_name","店铺名称",170,"","COUNT",true,false,0),
                new CloudFieldEntity(100004,"znums","销售数量",80,"","SUM",true,false,0),
                new CloudFieldEntity(100005,"spsums","销售金额",130,"","SUM",true,false,0),
                new CloudFieldEntity(100006,"fcalcsums","实销金额",130,"","SUM",true,false,0)
            });
            return fields;
        }
        #endregion
		/// <summary>
		/// 统计查询店铺销售
		/// </summary>
		public CloudDataEntity Query()
		{
			CloudDataEntity ret = new CloudDataEntity();
            using (DbReport db = this.self.GetDbReport())
            {
                DADepotRetailReport da = new DADepotRetailReport();
                // These keys must match the filter names registered in GetReport. Renaming only
                // one side leaves the dates unread.
                string begdate = self.Get("filter_begdate").Value;
                string enddate = self.Get("filter_enddate").Value;

                ret.Data = "select * from " + da.GetDepotRetail(db, begdate, enddate, self.Params);
                // The field list is rebuilt on every call, so this copy always matches the one in
                // the registered definition.
                ret.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                ret.Value = "xuhao";
            }
			return ret;

        }

    }
}
