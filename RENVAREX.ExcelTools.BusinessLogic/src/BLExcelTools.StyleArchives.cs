/*
 * Imports an uploaded Excel sheet into a temporary table, then validates the imported rows against
 * business data, choosing the validation by the menu identifier sent with the request. The single
 * API method opens a temp-database handle for the import and a base-database handle for the
 * checks, and both are disposed when the method exits. Every check receives the same stamp value
 * and temp-table name, so the checks and later steps can find this batch's rows. The stamp goes
 * back to the caller as the result data, and for one menu the check results are also returned as
 * JSON.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Web;

using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;
using RENVAREX.ExcelTools.DataAccess;
using System.Data.SqlClient;

using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.Util;
using NPOI.SS.Formula.Functions;
using NPOI.HPSF;
using NPOI.POIFS.FileSystem;
using NPOI.HSSF.Util;
using System.Threading;


namespace RENVAREX.ExcelTools.BusinessLogic
{
	public partial class BLExcelTools : BaseBusiness
	{
		/// <summary>
		/// Request inputs come through this.self: menuid and fileurl always, and, depending on the
		/// menu, also code, flag, field_iscover and filter_type. The menu blocks below test
		/// distinct ids, so at most one of them runs. An id that matches none still imports the
		/// sheet and returns the stamp with no check. An exception from the import or a check
		/// propagates out of the using blocks, so the success result is built only when every step
		/// returns normally.
		/// </summary>
		[ApiAttr("business.exceltools.archives.get", "获取Excel基础档案资料")]
		public CloudDataEntity GetStyleArchives()
		{
			// Only Tag, Data and, for one menu, MessageInfo are set on this entity; the caller
			// reads the stamp from Data.
			CloudDataEntity resultEntity = new CloudDataEntity();

			// The menu id decides which validation branch runs; it is compared as an integer
			// against the fixed ids below.
			int menuId = this.self.Get("menuid").ToInt32();
			// Location of the uploaded workbook; the same value picks the sheet name and is the
			// source the import reads.
			string fileUrl = this.self.Get("fileurl").Value;

			// Two separate database handles: cloudTemp receives the raw imported rows, and
			// cloudDbBase is used for every validation call. The nested using statements dispose
			// both even when a check throws.
			using (DbTemp cloudTemp = this.self.GetDbTemp())
			{
				using (DbBase cloudDbBase = this.self.GetDbBase())
				{
					// Besides the import, this helper runs the depot, style, merchant and supplier
					// power checks used by several menus.
					PublicExcelHandler _importExcelData = new PublicExcelHandler();
					Cloud.Public.Entity.ExcelTool entryExcelTool = new Cloud.Public.Entity.ExcelTool();

					// One DAArchives instance serves every archive check in this method, including
					// the style lookup read and transfer.
					DAArchives daArchives = new DAArchives();
					// Name of the temp database, read from configuration; passed both to the
					// import and to the style attribute transfer, so both write into the same
					// database.
					string FromDbName = ConfigHelper.GetValue("DbTemp");
					// TempdbTable, tempTable and stampid are three separate reads of GetTempTable,
					// with more further down. Whether they return equal or distinct names depends
					// on that property, so keep each variable in the role it has here rather than
					// merging them.
					string TempdbTable = this.self.GetTempTable;
					// The sheet to import is chosen by ExcelTool from the file itself, not from a
					// request parameter.
					string sheetName = entryExcelTool.GetSheetName(fileUrl);
					string tempTable = this.self.GetTempTable;
					//将Excel指定的SheetName数据写入临时表
					_importExcelData.TransferDataArchives(cloudTemp, fileUrl, sheetName, FromDbName, TempdbTable, menuId, tempTable);
					// stampid is the key handed to every check together with TempdbTable, and it
					// is the value returned in Data.
					string stampid = this.self.GetTempTable;
					//如果是供应商档案//
					if (menuId == 1010001)
					{
						// The first three archive types run only their data check with the stamp
						// and temp table; no power check follows.
						daArchives.CheckSupplierArchivesDataValid(cloudDbBase, stampid, TempdbTable);
					}
					//如果是颜色资料//
					if (menuId == 1010002)
					{
						daArchives.CheckColorArchivesDataValid(cloudDbBase, stampid, TempdbTable);
					}
					//如果是尺码资料//
					if (menuId == 1010003)
					{
						daArchives.CheckSizeArchivesDataValid(cloudDbBase, stampid, TempdbTable);
					}
					//如果是款式资料//
					if (menuId == 1010006)
					{
						 // Blocks the request thread for 200 milliseconds before the next
						 // GetTempTable read, so removing it changes the timing of that read.
						 Thread.Sleep(200);

						string stylearchivesStampid = this.self.GetTempTable;

						//判断流水账或者一维表//
						if (this.self.Params.Get("field_iscover").Value == "1")
						{
							// field_iscover "1" selects the cover variant and "2" the
							// one-dimensional variant. Any other value, including an absent or
							// empty one, falls through to the default style check.
							daArchives.CheckStyleArchivesCoverDataValid(cloudDbBase, stylearchivesStampid, TempdbTable);
						}
						else if (this.self.Params.Get("field_iscover").Value == "2")
						{

							// System parameter P1022010 switches both the one-dimensional path and
							// the default path to their ByCustom variants; the cover path ignores
							// it.
							if (SystemParamsHelper.GetParams().GetBoolean("P1022010"))
							{
								daArchives.CheckStyleArchivesOneDimenDataValidByCustom(cloudDbBase, stylearchivesStampid, TempdbTable);
							}
							else
							{
								daArchives.CheckStyleArchivesOneDimenDataValid(cloudDbBase, stylearchivesStampid, TempdbTable);
							}
						}
						else
						{

							// Same parameter test as in the one-dimensional path, so both
							// non-cover paths always agree on the custom or standard variant.
							if (SystemParamsHelper.GetParams().GetBoolean("P1022010"))
							{
								daArchives.CheckStyleArchivesDataValidByCustom(cloudDbBase, stylearchivesStampid, TempdbTable);
							}
							else
							{
								daArchives.CheckStyleArchivesDataValid(cloudDbBase, stylearchivesStampid, TempdbTable);
							}
						}
						// Reads back the style rows for this stamp after validation; every later
						// step in this branch works on this result.
						DbArray styledata = daArchives.GetArchives(cloudDbBase, stylearchivesStampid);

						// Flattens each style row into one lookup entry per non-null attribute
						// column, each with a fixed Chinese label and a four-digit code string.
						// Example: a row with styleid A01, unit PCS, st_year 2021 and all other
						// attributes null yields two entries, (A01, 单位, PCS, 1014) and (A01, 款式年份,
						// 2021, 1001). The Where filters drop only nulls, so empty strings still
						// produce entries. Union removes entries that compare equal under
						// StyleLook's equality, and ToArray runs the whole query once, here.
						StyleLook<string, string, string, string>[] styledatalook = styledata.Where(v => v.GetString("unit") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "单位", v.GetString("unit"), "1014"))
							.Union(styledata.Where(v => v.GetString("st_year") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "款式年份", v.GetString("st_year"), "1001")))
							.Union(styledata.Where(v => v.GetString("st_month") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "款式季节", v.GetString("st_month"), "1002")))
							.Union(styledata.Where(v => v.GetString("st_dl") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "款式大类", v.GetString("st_dl"), "1003")))
							.Union(styledata.Where(v => v.GetString("st_xl") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "款式小类", v.GetString("st_xl"), "1004")))
							.Union(styledata.Where(v => v.GetString("st_cloth") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "款式布种", v.GetString("st_cloth"), "1005")))
							.Union(styledata.Where(v => v.GetString("st_xz") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "款式科目", v.GetString("st_xz"), "1006")))
							.Union(styledata.Where(v => v.GetString("st_type") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "款式种类", v.GetString("st_type"), "1007")))
							.Union(styledata.Where(v => v.GetString("st_sex") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "款式性别", v.GetString("st_sex"), "1008")))
							.Union(styledata.Where(v => v.GetString("st_pitch") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "款式定位", v.GetString("st_pitch"), "1009")))
							.Union(styledata.Where(v => v.GetString("st_patern") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "款式风格", v.GetString("st_patern"), "1010")))
							.Union(styledata.Where(v => v.GetString("st_bd") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "款式波段", v.GetString("st_bd"), "1011")))
							.Union(styledata.Where(v => v.GetString("st_selltype") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "销售类型", v.GetString("st_selltype"), "1013")))
							.Union(styledata.Where(v => v.GetString("st_form") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "打板师傅", v.GetString("st_form"), "1015")))
							.Union(styledata.Where(v => v.GetString("st_stylist") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "设计师", v.GetString("st_stylist"), "1016")))
							.Union(styledata.Where(v => v.GetString("st_price") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "价格带", v.GetString("st_price"), "1017")))
							.Union(styledata.Where(v => v.GetString("st_material") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "面料", v.GetString("st_material"), "1018")))
							.Union(styledata.Where(v => v.GetString("st_template") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "版型", v.GetString("st_template"), "1020")))
							.Union(styledata.Where(v => v.GetString("st_element") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "领型", v.GetString("st_element"), "1021")))
							.Union(styledata.Where(v => v.GetString("st_colour") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "元素", v.GetString("st_colour"), "1022")))
							.Union(styledata.Where(v => v.GetString("st_clothlen") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "衣长", v.GetString("st_clothlen"), "1024")))
							.Union(styledata.Where(v => v.GetString("st_outside") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "袖长", v.GetString("st_outside"), "1025")))
							.Union(styledata.Where(v => v.GetString("st_thickness") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "厚度", v.GetString("st_thickness"), "1026")))
							.Union(styledata.Where(v => v.GetString("st_buyer") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "买手", v.GetString("st_buyer"), "1027")))
							.Union(styledata.Where(v => v.GetString("st_dh_month") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "订货季度", v.GetString("st_dh_month"), "1028")))
							.Union(styledata.Where(v => v.GetString("st_dh_type") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "订货类型", v.GetString("st_dh_type"), "1029")))
							.Union(styledata.Where(v => v.GetString("st_attribute") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "款式属性", v.GetString("st_attribute"), "1031")))
							.Union(styledata.Where(v => v.GetString("st_color_system") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "款式色系", v.GetString("st_color_system"), "1032")))
							.Union(styledata.Where(v => v.GetString("st_color_block") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "款式色块", v.GetString("st_color_block"), "1033")))
							.Union(styledata.Where(v => v.GetString("st_ages") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "年龄段", v.GetString("st_ages"), "1034")))
							.Union(styledata.Where(v => v.GetString("st_mbtype") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "目标类别", v.GetString("st_mbtype"), "1035")))
							.Union(styledata.Where(v => v.GetString("st_produces") != null).Select(v => new StyleLook<string, string, string, string>(v.GetString("styleid"), "产地", v.GetString("st_produces"), "1036"))).ToArray();

						// The four string columns mirror the StyleLook fields in the same order
						// and give the shape TransferDataStyleCommonArchives receives.
						DataTable stylelookdatatable = new DataTable();
						stylelookdatatable.Columns.Add("styleid", typeof(string));
						stylelookdatatable.Columns.Add("look_name", typeof(string));
						stylelookdatatable.Columns.Add("name", typeof(string));
						stylelookdatatable.Columns.Add("code", typeof(string));


						// Each field is trimmed before it is stored, so sheet values with leading
						// or trailing spaces land without them. An empty array gives an empty
						// table, which is still transferred.
						for (int i = 0; i < styledatalook.Length; i++)
						{
							DataRow row = stylelookdatatable.NewRow();
							row["styleid"] = styledatalook[i].billid.ToString().Trim();
							row["look_name"] = styledatalook[i].look_name.ToString().Trim();
							row["name"] = styledatalook[i].name.ToString().Trim();
							row["code"] = styledatalook[i].code.ToString().Trim();
							stylelookdatatable.Rows.Add(row);
						}

						daArchives.TransferDataStyleCommonArchives(cloudTemp, FromDbName, tempTable, stylelookdatatable);

						// Ties the three names together: the style stamp, the attribute table just
						// written, and the batch stamp that is returned to the caller.
						daArchives.CheckStyleCommon(cloudDbBase, stylearchivesStampid, tempTable, stampid);
					}
					//如果是会员信息**
					if (menuId == 1090003)
					{

						//判断流水账或者一维表//
						if (this.self.Params.Get("field_iscover").Value == "1")
						{
							// Cover mode runs only the data check; the depot power check runs only
							// in the non-cover path.
							daArchives.CheckVipUserArchivesCoverDataValid(cloudDbBase, stampid, TempdbTable);
						}
						else
						{
							daArchives.CheckVipUserArchivesDataValid(cloudDbBase, stampid, TempdbTable);

							// The depot power check runs after the data check for the same stampid
							// and receives the full request parameters.
							_importExcelData.CheckPowerByDepot(cloudDbBase, stampid, this.self.Params);
						}
					}
					//如果是导购员档案//
					if (menuId == 1010019)
					{
						daArchives.CheckSeatArchivesDataValid(cloudDbBase, stampid, TempdbTable);

						_importExcelData.CheckPowerByDepot(cloudDbBase, stampid, this.self.Params);
					}
					//导购员款式//
					if (menuId == 1010021)
					{
						// For this menu and the next, field_iscover picks the cover or the normal
						// check, and the depot and style power checks then run in both cases.
						if (this.self.Params.Get("field_iscover").Value == "1")
						{
							daArchives.CheckSeatStyleArchivesCoverDataValid(cloudDbBase, stampid, TempdbTable);
						}
						else
						{
							daArchives.CheckSeatStyleArchivesDataValid(cloudDbBase, stampid, TempdbTable);
						}
						_importExcelData.CheckPowerByDepot(cloudDbBase, stampid, this.self.Params);
						_importExcelData.CheckPowerByStyle(cloudDbBase, stampid, this.self.Params);
					}
					//导购员款色//
					if (menuId == 1010022)
					{
						if (this.self.Params.Get("field_iscover").Value == "1")
						{
							daArchives.CheckSeatStyleColorArchivesCoverDataValid(cloudDbBase, stampid, TempdbTable);
						}
						else
						{
							daArchives.CheckSeatStyleColorArchivesDataValid(cloudDbBase, stampid, TempdbTable);
						}
						_importExcelData.CheckPowerByDepot(cloudDbBase, stampid, this.self.Params);
						_importExcelData.CheckPowerByStyle(cloudDbBase, stampid, this.self.Params);
					}
					//吊牌价单//
					if (menuId == 1081001 || menuId == 3001025)
					{
						// filter_type "1" uses the by-style fixed-price check, and any other value
						// uses the general one. Both paths read code and then run the style power
						// check.
						if (this.self.Params.Get("filter_type").Value == "1")
						{
							string code = this.self.Get("code").Value;

							daArchives.CheckDepotRetailPriceFixByStyleDataValid(cloudDbBase, stampid, TempdbTable, code);

							_importExcelData.CheckPowerByStyle(cloudDbBase, stampid, this.self.Params);
						}
						else
						{
							string code = this.self.Get("code").Value;

							daArchives.CheckDepotRetailPriceFixDataValid(cloudDbBase, stampid, TempdbTable, code);

							_importExcelData.CheckPowerByStyle(cloudDbBase, stampid, this.self.Params);
						}
					}
					//零售价单-调价-代理商//
					if (menuId == 1081002 || menuId == 3001027)
					{
						// code is read through this.self.Get, while field_iscover elsewhere is
						// read through this.self.Params.Get; keep each value on its own accessor.
						string code = this.self.Get("code").Value;
						daArchives.CheckDepotSellPriceFixDataValid(cloudDbBase, stampid, TempdbTable, code);
						_importExcelData.CheckPowerByStyle(cloudDbBase, stampid, this.self.Params);
					}
					//代理商设置零售价单-调价//
					if (menuId == 1081003 || menuId == 3001028)
					{
						// type is the raw field_iscover value. It is passed into the check and
						// also decides whether the depot power check runs.
						string type = this.self.Params.Get("field_iscover").Value;
						string code = this.self.Get("code").Value;
						// Validates code under the label 单据编号, with true and 301 as arguments,
						// before the price check runs.
						this.self.CheckStringParams("单据编号", code, true, 301);
						daArchives.CheckDepotSellPriceTjDataValid(cloudDbBase, stampid, TempdbTable, type, code);
						// The depot power check is skipped when type is "1" or "2" and runs for
						// any other value, including empty. The style power check after it runs in
						// every case. Example: type "3" runs both checks, while type "1" runs only
						// the style check.
						if (type != "1" && type != "2")
						{

							_importExcelData.CheckPowerByDepot(cloudDbBase, stampid, this.self.Params);
						}
						_importExcelData.CheckPowerByStyle(cloudDbBase, stampid, this.self.Params);
					}
					//货号设置吊牌/零售价单-调价//
					if (menuId == 1081024 || menuId == 3001026)
					{
						string type = this.self.Params.Get("field_iscover").Value;
						string code = this.self.Get("code").Value;
						this.self.CheckStringParams("单据编号", code, true, 301);
						// Same pattern as the previous block, except that the request Params are
						// also passed into the data check.
						daArchives.CheckDepotRetailPriceTjDataValid(cloudDbBase, stampid, TempdbTable, type, code, this.self.Params);
						if (type != "1" && type != "2")
						{
							_importExcelData.CheckPowerByDepot(cloudDbBase, stampid, this.self.Params);
						}
						_importExcelData.CheckPowerByStyle(cloudDbBase, stampid, this.self.Params);

					}
					//会员升级降级单//
					if (menuId== 1090008)
					{
						// Only a data check with the request code; no power check follows for this
						// menu.
						string code = this.self.Get("code").Value;
						daArchives.CheckVipCentrumTzDataValid(cloudDbBase, stampid, TempdbTable, code);
					}
					//导购员审核/导购员合格证审核单//
					if (menuId == 1081023 || menuId == 1081007)
					{
						// These two menus use the merchant power check rather than the depot or
						// style checks used elsewhere.
						daArchives.CheckDjCertDataValid(cloudDbBase, stampid, TempdbTable);
						_importExcelData.CheckPowerByMerchant(cloudDbBase, stampid, this.self.Params);
					}
					//经销店指标档案//
					if (menuId == 1010035)
					{
						daArchives.CheckquotadpDataValid(cloudDbBase, stampid, TempdbTable);
					}
					// 销售类/配比类 返货单 (按单品)//
					if (menuId == 1021018 || menuId == 1021020 || menuId == 1021021)
					{
						// code and flag are read once for all three ids, but only CheckFHManager
						// receives flag and a fresh GetTempTable value.
						string code = this.self.Get("code").Value;
						string flag = this.self.Get("flag").Value;
						DARegionFH da = new DARegionFH();
						// The else-if chain picks one DARegionFH check per id, and the enclosing
						// condition guarantees that one of the three matches.
						if (menuId == 1021018)
							da.CheckFHManager(cloudDbBase, stampid, TempdbTable, code, flag, this.self.GetTempTable);
						else if (menuId == 1021020)
							da.CheckFHTZ(cloudDbBase, stampid, TempdbTable, code);
						else if (menuId == 1021021)
							da.CheckFHHS(cloudDbBase, stampid, TempdbTable, code);
					}
					// 总公司 虚拟库返货单 (按指令）//
					if (menuId == 6002402)
					{
						string code = this.self.Get("code").Value;
						string flag = this.self.Get("flag").Value;
						DARegionFH da = new DARegionFH();
						// The extra final argument is this.self.GetTempTable read at call time,
						// not TempdbTable or stampid.
						da.CheckVirtualRegionIndent(cloudDbBase, stampid, TempdbTable, code, flag, this.self.GetTempTable);
					}

					// 总公司 盒扫描//
					if (menuId == 1023016)
					{
						string code = this.self.Get("code").Value;
						string flag = this.self.Get("flag").Value;
						DARegionFH da = new DARegionFH();
						da.CheckBoxScanTHSH(cloudDbBase, stampid, TempdbTable, code, flag, this.self.GetTempTable);
					}

					// 总公司 pos 调货入库//
					if (menuId == 110101501 || menuId == 110101502 || menuId == 110101503 || menuId == 110101504)
					{
						string code = this.self.Get("code").Value;
						string flag = this.self.Get("flag").Value;
						DARegionFH da = new DARegionFH();
						// The first two ids pass empty strings as the last two arguments; the
						// other two fill them from depot parameters of the current depot.
						if (menuId == 110101501)
							da.CheckPOSIndepot(cloudDbBase, stampid, TempdbTable, code, flag, this.self.GetTempTable, "", "");
						else if (menuId == 110101502)
							da.CheckPOSOutdepot(cloudDbBase, stampid, TempdbTable, code, flag, this.self.GetTempTable, "", "");
						else if (menuId == 110101503)
						{
							// Depot parameters for base.self.Depot_Id; P1022 and P1023 become the
							// final two arguments of the outbound check.
							DbObject depotParams = SystemParamsHelper.GetDepotParams(base.self.Depot_Id);
							String P1022 = depotParams.GetString("P1022");
							String P1023 = depotParams.GetString("P1023");
							// Triggers the message when either value is null or empty. If
							// ShowRaiseMessage returns, the check below runs with the values as
							// read.
							if (string.IsNullOrEmpty(P1022) || string.IsNullOrEmpty(P1023))
							{
								base.self.ShowRaiseMessage("系统默认设置店铺参数P1022 P1023未设置!");
							}
							//门店采购出库单(从系统默认设置店铺参数P1022 P1023取值) 
							da.CheckPOSOutdepot(cloudDbBase, stampid, TempdbTable, code, flag, this.self.GetTempTable, P1022, P1023);
						}
						else if (menuId == 110101504)
						{
							DbObject depotParams = SystemParamsHelper.GetDepotParams(base.self.Depot_Id);
							String P1024 = depotParams.GetString("P1024");
							String P1025 = depotParams.GetString("P1025");
							// Same rule as the previous branch, with P1024 and P1025.
							if (string.IsNullOrEmpty(P1024) || string.IsNullOrEmpty(P1025))
							{
								base.self.ShowRaiseMessage("系统默认设置店铺参数P1024 P1025未设置!");
							}
							//门店采购退货出库单(从系统默认设置店铺参数P1024 P1025取值) 
							da.CheckPOSOutdepot(cloudDbBase, stampid, TempdbTable, code, flag, this.self.GetTempTable, P1024, P1025);

						}

					}
					//虚拟仓行政往来、锁货(按款色码2022)、虚拟库期初(按款色收2023)单
					if (menuId == 6002403 || menuId == 6002451
						|| menuId == 6002405 || menuId == 6002452
						|| menuId == 6002406)
					{
						// code and flag are read once for all five ids; only CheckVirtualFHTZ
						// leaves out flag and the extra temp-table value.
						string code = this.self.Get("code").Value;
						string flag = this.self.Get("flag").Value;
						DARegionFH da = new DARegionFH();
						// 6002403 is tested by its own if, outside the else-if chain below;
						// because the ids differ, only one call runs for any menuId.
						if (menuId == 6002403)
						{
							da.CheckVirtualFHManagerItem(cloudDbBase, stampid, TempdbTable, code, flag, this.self.GetTempTable);
						}

						if (menuId == 6002451)
						{
							da.CheckVirtualFHManager(cloudDbBase, stampid, TempdbTable, code, flag, this.self.GetTempTable);
						}
						else if (menuId == 6002405)
						{
							//款色库期初（按款色）
							da.CheckVirtualFHHSItem(cloudDbBase, stampid, TempdbTable, code, flag, this.self.GetTempTable);
						}
						else if (menuId == 6002452)
						{
							da.CheckVirtualFHHS(cloudDbBase, stampid, TempdbTable, code, flag, this.self.GetTempTable);
						}
						else if (menuId == 6002406)
						{
							da.CheckVirtualFHTZ(cloudDbBase, stampid, TempdbTable, code);
						}

					}

					// 门店 销售计划单//
					if (menuId == 1101101)
					{
						// The blocks from here share one shape: read code, create a DARegionFH,
						// call one check. Some also pass a fresh GetTempTable value.
						string code = this.self.Get("code").Value;
						DARegionFH da = new DARegionFH();
						da.CheckSalesPlan(cloudDbBase, stampid, TempdbTable, code);
					}
					// 门店 独家货配比单//
					if (menuId == 1101102)
					{
						string code = this.self.Get("code").Value;
						DARegionFH da = new DARegionFH();
						da.CheckDBHOrder(cloudDbBase, stampid, TempdbTable, code, this.self.GetTempTable);
					}
					// 总会 升降改单//
					if (menuId == 1090024)
					{
						string code = this.self.Get("code").Value;
						DARegionFH da = new DARegionFH();
						da.CheckCentumchangeShop(cloudDbBase, stampid, TempdbTable, code);
					}
					// 门店 销售计划单//
					if (menuId == 1101103)
					{
						string code = this.self.Get("code").Value;
						DARegionFH da = new DARegionFH();
						da.CheckDepotSalesPlan(cloudDbBase, stampid, TempdbTable, code, this.self.GetTempTable);
					}

					// 明细档案表（款色码）//
					if (menuId == 1020121)
					{
						string code = this.self.Get("code").Value;
						DARegionFH da = new DARegionFH();
						da.CheckStyleWhid(cloudDbBase, stampid, TempdbTable, code);
					}

					//商品普通到货//
					if (menuId == 6001700)
					{
						string code = this.self.Get("code").Value;
						DARegionFH da = new DARegionFH();
						// The profit checks and the shortage check pass an empty string for the
						// argument after code and a fresh GetTempTable value last.
						da.CheckProfit1(cloudDbBase, stampid, TempdbTable, code, "", this.self.GetTempTable);
					}
					//商品独家到货//
					if (menuId == 6002010)
					{
						string code = this.self.Get("code").Value;
						DARegionFH da = new DARegionFH();
						da.CheckProfit4(cloudDbBase, stampid, TempdbTable, code, "", this.self.GetTempTable);
					}
					//商品预分//
					if (menuId == 6002200)
					{
						string code = this.self.Get("code").Value;
						DARegionFH da = new DARegionFH();
						da.CheckProfit5(cloudDbBase, stampid, TempdbTable, code, "", this.self.GetTempTable);
					}
					//商品追加//
					if (menuId == 6002203)
					{
						string code = this.self.Get("code").Value;
						DARegionFH da = new DARegionFH();
						da.CheckProfit6(cloudDbBase, stampid, TempdbTable, code, "", this.self.GetTempTable);
					}

					//大区商品缺货//
					if (menuId == 6002503)
					{
						string code = this.self.Get("code").Value;
						DARegionFH da = new DARegionFH();
						da.CheckMchStyOutindentDate(cloudDbBase, stampid, TempdbTable, code, "", this.self.GetTempTable);
					}
					//商品在途//
					if (menuId == 6001701)
					{
						string code = this.self.Get("code").Value;
						DARegionFH da = new DARegionFH();
						da.CheckProfit2(cloudDbBase, stampid, TempdbTable, code, "", this.self.GetTempTable);
					}
					//商品渠道预扫//
					if (menuId == 6001706)
					{
						string code = this.self.Get("code").Value;
						DARegionFH da = new DARegionFH();
						da.CheckProfit3(cloudDbBase, stampid, TempdbTable, code, "", this.self.GetTempTable);
					}

					//总部授权/品牌资质档案//
					if (menuId == 1081033 || menuId == 1081034)
					{
						// Both ids share one check with no extra request input.
						daArchives.CheckCertlistDataValid(cloudDbBase, stampid, TempdbTable);
					}
					//货品调价审批单//
					if (menuId == 1081029)
					{
						daArchives.CheckpricechangeDataValid(cloudDbBase, stampid, TempdbTable);
					}
					//经销商转换单//
					if (menuId == 1010042)
					{
						daArchives.CheckGBchangeDataValid(cloudDbBase, stampid, TempdbTable);
					}
					//全国 二次返货//
					if (menuId == 1021025)
					{
						string code = this.self.Get("code").Value;
						string flag = this.self.Get("flag").Value;

						DARegionFH da = new DARegionFH();
						if (menuId == 1021025)
						{
							da.CheckSecondFHStyle(cloudDbBase, stampid, TempdbTable, code, flag, this.self.GetTempTable);
						}
					}
					//总公司 虚拟库返货单 (按款色）//
					if (menuId == 6002404)
					{
						string code = this.self.Get("code").Value;
						string flag = this.self.Get("flag").Value;
						DARegionFH da = new DARegionFH();
						if (menuId == 6002404)
						{
							da.CheckVirtualSecondFHStyle(cloudDbBase, stampid, TempdbTable, code, flag, this.self.GetTempTable);
						}
					}

					//标签档案信息表//
					if (menuId == 1010045)
					{
						// Label rows are loaded first and handed to the check, so the check
						// validates against the label list read at this point.
						DbArray att = daArchives.Getlabel(cloudDbBase);
						daArchives.CheckLabelDetailFilesDataValid(cloudDbBase, stampid, TempdbTable, att);
					}

					// 导正后零售活动单//
					if (menuId == 1021032)
					{
						daArchives.CheckAdvanceRetailActivityDataValid(cloudDbBase, stampid, TempdbTable);
						_importExcelData.CheckPowerByStyle(cloudDbBase, stampid, this.self.Params);
						// Only this menu returns check results: the rows from GetDataValid for
						// stampid are serialized to JSON in MessageInfo, alongside the stamp in
						// Data.
						resultEntity.MessageInfo = JsonHelper.ModelToJson(daArchives.GetDataValid(cloudDbBase, stampid));
					}
					if (menuId == 1010014)
					{
						// A data check followed by the style power check, in the same order as the
						// other style-restricted menus.
						daArchives.CheckSetStylePriceDataValid(cloudDbBase, stampid, TempdbTable);
						_importExcelData.CheckPowerByStyle(cloudDbBase, stampid, this.self.Params);
					}

					if (menuId == 1010009)
					{
						daArchives.CheckLookSubDataValid(cloudDbBase, stampid, TempdbTable);
					}
					//导购员授权档案//
					if (menuId == 1010048)
					{
						// Uses the same check as the dealer indicator archive menu above.
						daArchives.CheckquotadpDataValid(cloudDbBase, stampid, TempdbTable);
					}

					if (menuId == 1021003)
					{
						daArchives.CheckSellLogisticsDataValid(cloudDbBase, stampid, TempdbTable);
					}
					if (menuId == 1021012)
					{
						daArchives.CheckSellJHLogisticsDataValid(cloudDbBase, stampid, TempdbTable);
					}
					if (menuId == 1090017)
					{
						string code = this.self.Get("code").Value;
						// code is the only extra request input for this check.
						daArchives.CheckVipBalanceDataValid(cloudDbBase, stampid, TempdbTable, code);
					}

					if (menuId == 1081004)
					{
						daArchives.CheckSupplierCertDataValid(cloudDbBase, stampid, TempdbTable);
						// Only this menu uses the supplier power check.
						_importExcelData.CheckPowerBySupplier(cloudDbBase, stampid, this.self.Params);
					}

					if (menuId == 1010050)
					{
						daArchives.CheckOldClothingDataValid(cloudDbBase, stampid, TempdbTable);
						_importExcelData.CheckPowerByStyle(cloudDbBase, stampid, this.self.Params);
					}

					if (menuId == 1081045)
					{
						daArchives.CheckpricechangeDataJg(cloudDbBase, stampid, TempdbTable);
					}

					// Tag 0 and the stamp are set only after the chosen checks return; an
					// exception from any of them skips these lines.
					resultEntity.Tag = 0;
					resultEntity.Data = stampid;
				}
			}
			// Returned after both using blocks have disposed their database handles.
			return resultEntity;
		}
	}
}
