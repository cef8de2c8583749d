/*
 * Serves a purchase receipt and return detail report. GetReport returns a JSON registration with
 * delete and edit powers, an optional single-date filter, a required date range and the full fixed
 * column list, and points at Query. Query returns the data-access query text prefixed with a
 * select clause, along with the same column list.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
	#region BLPurchaseRetreatSubReport
	[ApiAttr("查看采购进退货明细报表")]
	public class BLPurchaseRetreatSubReport : BaseBusiness
	{
		[ApiAttr("report.define.purchaseretreatsub.get", "查看采购进退货明细报表")]
		public CloudDataEntity GetReport()
		{
			CloudDataEntity result = new CloudDataEntity();
			var model = new DefineReportRegister();
			model.report_type = EnumDefineReport.Report;
			// These powers are granted regardless of user type, and view is not among them.
			model.AddPower(EnumDefinePower.Del);
			model.AddPower(EnumDefinePower.Edit);
			// The single-date filter is optional with no default. The required range defaults to
			// the first day of the current month up to now.
			model.AddFilter(new DefineReportParam(EnumDefineParam.Date, "filter_date", "按日期查询", "查询条件", null, null, false),
				new DefineReportParam(EnumDefineParam.Date, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
				new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true)
			);
			model.AddFields(get_report_allfields());
			model.report_query = "Query";
			result.Data = JsonHelper.ModelToJson<DefineReportRegister>(model);
			return result;
		}
		private List<CloudFieldEntity> get_report_allfields()
		{
			var fields = new List<CloudFieldEntity>();
			fields.AddRange(new[]{
				new CloudFieldEntity(100001, "xuhao", "序号", 50,"","合计"),
				new CloudFieldEntity(100002, "bill_type", "单据类型",90),
				new CloudFieldEntity(100003, "depot_name", "仓库名称",100),
				new CloudFieldEntity(100004, "set_date", "入库日期"),
				new CloudFieldEntity(100005, "code", "单据编号", 200),
				new CloudFieldEntity(100006, "supplier_name", "供应商名称",100),
				new CloudFieldEntity(100007, "styleid", "款式编码",100),
				new CloudFieldEntity(100008, "st_xl", "款式小类",80),
				new CloudFieldEntity(100009, "nums", "入库数量",100,"","SUM"),
				new CloudFieldEntity(100010, "x_price", "现价",100,"","SUM"),
				new CloudFieldEntity(100011, "s_price", "结算价",100,"","SUM"),
				new CloudFieldEntity(100012, "spsums", "结算金额",100,"","SUM"),
				new CloudFieldEntity(100013, "xpsums", "结算现价金额",100,"","SUM"),
				new CloudFieldEntity(100014, "hssums", "计划成本金额",100,"","SUM"),
				new CloudFieldEntity(100015, "jssums", "实际成本金额",100,"","SUM"),
			});
			return fields;
		}

		public CloudDataEntity Query()
		{
			var result = new CloudDataEntity();
			using (var db = self.GetDbReport())
			{
				var da = new DAPurchaseRetreatSubReport();
				// Data is SQL text rather than rows: whatever QueryReport returns is placed after
				// FROM, so it has to form a valid FROM target.
				result.Data = "select * from " + da.QueryReport(db, self.Params);
				result.MessageInfo = JsonHelper.ModelToJson(get_report_allfields());
				// Value names the sequence column, the first entry of get_report_allfields.
				result.Value = "xuhao";
			}
			return result;
		}




	}
	#endregion
}
