/*
 * Serves a production follow-up summary report in two steps. GetReport returns a JSON registration
 * holding the date range, a style-attribute toggle and a summary-mode combo, and names Query as
 * its query method. Query reads the chosen mode, then picks the matching column list and
 * data-access call. It returns rows and column definitions together. The mode is matched by exact
 * text, so the options from get_filter_dtype and the checks in Query must stay identical.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
	#region BLProductByStyleColorFollow
	[ApiAttr("按款生产跟进汇总报表")]
	public class BLProductByStyleColorFollow : BaseBusiness
	{
		[ApiAttr("report.define.productbystylereport.get", "按款生产跟进汇总报表")]
		public CloudDataEntity GetReport()
		{
			CloudDataEntity result = new CloudDataEntity();
			var model = new DefineReportRegister();
			model.bycross = false;
			model.report_type = EnumDefineReport.Report;
			// Edit, delete and view powers are granted only to users whose type is not Terminal;
			// terminal users get a register with no powers added.
			if (self.Params.UserType != EnumUserType.Terminal)
			{
				model.AddPower(EnumDefinePower.Edit);
				model.AddPower(EnumDefinePower.Del);
				model.AddPower(EnumDefinePower.View);
			}
			// The begin date defaults to the first day of the current month as a formatted string,
			// and the end date to the current moment, so the defaults cover the month so far. The
			// summary mode defaults to its first option.
			model.AddFilter(new DefineReportParam(EnumDefineParam.Date, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
				new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true),
				new DefineReportParam(EnumDefineParam.Bool, "filter_styleattr_visible", "显示款式属性", "查询条件", true, null, true),
				new DefineReportParam(EnumDefineParam.Combo, "filter_dtype", "汇总方式", "默认", "按款式汇总", get_filter_dtype(), true)
			);

			var dtype = self.Get("filter_dtype").Value;
			// No fields are added here. Columns come back from Query in MessageInfo because they
			// depend on the chosen summary mode.
			model.report_query = "Query";

			result.Data = JsonHelper.ModelToJson<DefineReportRegister>(model);
			return result;
		}

		/// <summary>
		/// Each option value is compared verbatim in Query, so renaming one here alone makes that
		/// mode return an empty result.
		/// </summary>
		private DbArray get_filter_dtype()
		{
			var array = new DbArray();
			array.Add(new DbObject("value", "按款式汇总"));
			array.Add(new DbObject("value", "按款色汇总"));
			array.Add(new DbObject("value", "按货号汇总"));
			return array;
		}
		/// <summary>
		/// Identifiers run consecutively from 100001. Each production stage adds a date column and
		/// a SUM-aggregated quantity column under a shared group header.
		/// </summary>
		private List<CloudFieldEntity> get_style_fields()
		{
			var fields = new List<CloudFieldEntity>();
			fields.AddRange(new[]{
				new CloudFieldEntity(100001, "system_xuhao", "序号", 50),
				new CloudFieldEntity(100002, "styleid", "款式编号"),
				new CloudFieldEntity(100003, "style_name", "款式名称", 150),
				new CloudFieldEntity(100004, "plan_date", "日期", 135,"商品计划"),
				new CloudFieldEntity(100005, "plan_nums", "数量",80,"商品计划","SUM"),
				new CloudFieldEntity(100006, "make_date", "日期", 135,"要求回货"),
				new CloudFieldEntity(100007, "make_nums", "数量",80,"要求回货","SUM"),
				new CloudFieldEntity(100008, "sked_date", "日期", 135,"商品裁床"),
				new CloudFieldEntity(100009, "sked_nums", "数量",80,"商品裁床","SUM"),
				new CloudFieldEntity(100010, "indepotplan_date", "日期", 135,"到货通知"),
				new CloudFieldEntity(100011, "indepotplan_nums", "数量",80,"到货通知","SUM"),
				new CloudFieldEntity(100012, "indepot_date", "日期", 135,"商品入库"),
				new CloudFieldEntity(100013, "indepot_nums", "数量",80,"商品入库","SUM"),
			});
			return fields;
		}
		/// <summary>
		/// Has the same stage columns as the style list, with colour id and name inserted after the
		/// style name; this shifts every later identifier up by two.
		/// </summary>
		private List<CloudFieldEntity> get_stylecolor_fields()
		{
			var fields = new List<CloudFieldEntity>();
			fields.AddRange(new[]{
				new CloudFieldEntity(100001, "system_xuhao", "序号", 50),
				new CloudFieldEntity(100002, "styleid", "款式编号"),
				new CloudFieldEntity(100003, "style_name", "款式名称", 150),
				new CloudFieldEntity(100004, "colorid", "颜色编号", 80),
				new CloudFieldEntity(100005, "color_name", "颜色名称", 80),
				new CloudFieldEntity(100006, "plan_date", "日期", 135,"商品计划"),
				new CloudFieldEntity(100007, "plan_nums", "数量",80,"商品计划","SUM"),
				new CloudFieldEntity(100008, "make_date", "日期", 135,"要求回货"),
				new CloudFieldEntity(100009, "make_nums", "数量",80,"要求回货","SUM"),
				new CloudFieldEntity(100010, "sked_date", "日期", 135,"商品裁床"),
				new CloudFieldEntity(100011, "sked_nums", "数量",80,"商品裁床","SUM"),
				new CloudFieldEntity(100012, "indepotplan_date", "日期", 135,"到货通知"),
				new CloudFieldEntity(100013, "indepotplan_nums", "数量",80,"到货通知","SUM"),
				new CloudFieldEntity(100014, "indepot_date", "日期", 135,"商品入库"),
				new CloudFieldEntity(100015, "indepot_nums", "数量",80,"商品入库","SUM"),
			});
			return fields;
		}
		private List<CloudFieldEntity> get_Clothing_fields()
		{
			var fields = new List<CloudFieldEntity>();
			fields.AddRange(new[]{
				new CloudFieldEntity(100001, "system_xuhao", "序号", 50),
				new CloudFieldEntity(100002, "clothingid", "货号"),
				new CloudFieldEntity(100003, "style_s_name", "款式名称"),
				new CloudFieldEntity(100004, "supplier_s_name", "款式供应商"),
				new CloudFieldEntity(100005, "plannums", "计划数量",80,"","SUM"),
				new CloudFieldEntity(100006, "makenums", "制单数量",80,"","SUM"),
				new CloudFieldEntity(100007, "planskednums", "裁床数量",80,"","SUM"),
				new CloudFieldEntity(100008, "indepotplannums", "到货通知数量",80,"","SUM"),
				new CloudFieldEntity(100009, "indepotnums", "入库数量",80,"","SUM"),
				new CloudFieldEntity(100010, "outdepotplannums", "退厂通知数量",80,"","SUM"),
				new CloudFieldEntity(100011, "outdepotnums", "退厂数量",80,"","SUM"),
				new CloudFieldEntity(100012, "makeovsurenums", "制单结案数量",80,"","SUM"),
				new CloudFieldEntity(100013, "planovsurenums", "计划结案数量",80,"","SUM"),
				new CloudFieldEntity(100014, "plan_indepot_nums", "含结案计划入库差异",80,"","SUM"),
				new CloudFieldEntity(100015, "make_indepot_nums", "含结案制造入库差异",80,"","SUM"),
				new CloudFieldEntity(100016, "newplan_indepot_nums", "不含结案计划入库差异",80,"","SUM"),
				new CloudFieldEntity(100017, "newmake_indepot_nums", "制单入库差异",80,"","SUM"),
			});
			// Cost and current-price columns are appended only when the menu powers allow them.
			// Their identifiers are fixed, so a caller with price rights but no cost rights gets
			// 100019 right after 100017.
			if (this.self.GetMenuPower.byViewcost)
			{
				fields.AddRange(new[]{
				new CloudFieldEntity(100018, "style_cost", "款式成本价",80,"","SUM")});
			}
			if (this.self.GetMenuPower.byViewpirce)
			{
				fields.AddRange(new[]{
				new CloudFieldEntity(100019, "style_xprice", "款式现价",80,"","SUM")});
			}
			return fields;
		}

		/// <summary>
		/// The report connection stays open only for the data-access call. The option values
		/// differ, so at most one branch runs. A mode matching none of them leaves Data,
		/// MessageInfo and Value unset.
		/// </summary>
		public CloudDataEntity Query()
		{
			var result = new CloudDataEntity();
			using (var db = self.GetDbReport())
			{
				//参数控制报表的返回
				var dtype = self.Get("filter_dtype").Value;
				if (dtype == "按款式汇总")
				{
					var da = new DAProductByStyleColorFollow();
					result.MessageInfo = JsonHelper.ModelToJson(get_style_fields());
					result.Data = da.QueryStyleReport(db, self.Params);
					// Value names the sequence column, which heads every column list in this
					// class.
					result.Value = "system_xuhao";
				}
				if (dtype == "按款色汇总")
				{
					var da = new DAProductByStyleColorFollow();
					result.MessageInfo = JsonHelper.ModelToJson(get_stylecolor_fields());
					result.Data = da.QueryStyleColorReport(db, self.Params);
					result.Value = "system_xuhao";
				}
				if (dtype == "按货号汇总")
				{
					var da = new DAProductByStyleColorFollow();
					result.MessageInfo = JsonHelper.ModelToJson(get_Clothing_fields());
					result.Data = da.QueryClothingReport(db, self.Params);
					result.Value = "system_xuhao";
				}
			}
			return result;
		}




	}
	#endregion
}
