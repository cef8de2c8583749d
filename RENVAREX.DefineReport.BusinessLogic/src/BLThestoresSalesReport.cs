/*
 * Registers a fixed report that can be browsed and printed. Its filters are a date picker, begin
 * and end dates, and a summary-mode combo box, and it names Query as its query method. Query reads
 * the chosen summary mode and opens a report database. It calls the matching
 * DAThestoresSalesReport method and pairs the returned table with a column layout from one of the
 * private field builders. In the two-dimensional detail mode the size list is fetched first and
 * shared by both the data call and the layout, so the size columns line up.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    ///<summary>
    /// 其它店铺销售查询报表
    ///</summary>
    [ApiAttr("其它店铺销售查询报表")]
    public class BLThestoresSalesReport : BaseBusiness
    {

        #region 报表注册


        /// <summary>
        /// Builds the registration descriptor in order: report type, permissions, filters, then the
        /// query method name. The result is returned as JSON in Data.
        /// </summary>
        [ApiAttr("report.fixed.ThestoresSales.report", "查看其它店铺销售查询报表")]
        public CloudDataEntity Register()
        {
            CloudDataEntity messageBack = new CloudDataEntity();
            DefineReportRegister alrController = new DefineReportRegister();
            alrController.report_type = EnumDefineReport.fixedReport;
            alrController.AddPower(EnumDefinePower.browse);
            alrController.AddPower(EnumDefinePower.print);
            // The begin date defaults to the first day of the current month, formatted as text.
            // For example, on any day in March it becomes day 01 of March. The end date defaults
            // to the current moment, and the summary mode defaults to the store option.
            alrController.AddFilter(new DefineReportParam[]
            {
                 new DefineReportParam(EnumDefineParam.dateTimePicker, "filter_date", "按日期查询", "查询条件", null, null, false)
                ,new DefineReportParam(EnumDefineParam.dateTimePicker, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true)//--开始日期
                ,new DefineReportParam(EnumDefineParam.dateTimePicker, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true)//--结束日期
                ,new DefineReportParam(EnumDefineParam.comboBox, "filter_dtype", "汇总方式", "默认", "按店铺", get_filter_dtype(), true)
            });
            // Must stay equal to the name of the Query method in this class.
            alrController.report_query = "Query";
            messageBack.Data = JsonHelper.ModelToJson<DefineReportRegister>(alrController);
            return messageBack;
        }
        /// <summary>
        /// Query compares each of these five strings verbatim. If an option's text is changed here
        /// but not in Query, choosing it returns a response with neither Data nor MessageInfo set.
        /// </summary>
        private DbArray get_filter_dtype()
        {
            DbArray result = new DbArray();
            result.Add(new DbObject("value", "按店铺"));
            result.Add(new DbObject("value", "按款式"));
            result.Add(new DbObject("value", "按明细"));
            result.Add(new DbObject("value", "按明细(二维)"));
            result.Add(new DbObject("value", "按单号"));
            return result;
        }

        /// <summary>
        /// Every data-access call gets the request parameters and the same temp table name, not the
        /// individual dates read above. Only filter_dtype is used directly here, to choose the
        /// branch.
        /// </summary>
        public CloudDataEntity Query()
        {
            //--参数
            var filter_begdate = self.Get("filter_begdate").Value;
            var filter_enddate = self.Get("filter_enddate").Value;
            var filter_dtype = self.Get("filter_dtype").Value;
            CloudDataEntity messageBack = new CloudDataEntity();
            // The using block disposes the database connection when the return inside it runs.
            using (DbReport db = this.GetDbReport())
            {
                DAThestoresSalesReport da = new DAThestoresSalesReport();
                // Read once and passed to every data-access call, so all queries in a request
                // share the same temp table.
                string self_temptable = self.GetTempTable;
                DbArray arr_dp = da.GetGetdpt(db, self.Params, self_temptable);
                //--按店铺
                if (filter_dtype == "按店铺")
                {
                    DAThestoresSalesReport cla = new DAThestoresSalesReport();
                    // Returns the per-store totals. Its columns must match get_reportdp_fields,
                    // because MessageInfo carries that layout to describe Data.
                    var response_table = cla.GetTenstoredpSales(db, Params, self_temptable);
                    messageBack.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(this.get_reportdp_fields());
                    messageBack.Data = response_table;
                }
                //--按款式
                if (filter_dtype == "按款式")
                {
                    DAThestoresSalesReport cla = new DAThestoresSalesReport();
                    // The per-style table is paired with get_reportks_fields, which adds the style
                    // number and name to the store columns.
                    var response_table = cla.GetTenstoreksSales(db, Params, self_temptable);
                    messageBack.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(this.get_reportks_fields());
                    messageBack.Data = response_table;
                }
                //--明细
                if (filter_dtype == "按明细")
                {
                    DAThestoresSalesReport cla = new DAThestoresSalesReport();
                    // The per-item table is paired with get_reportmx_fields, whose columns go down
                    // to colour and size.
                    var response_table = cla.GetTenstoremxSales(db, Params, self_temptable);
                    messageBack.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(this.get_reportmx_fields());
                    messageBack.Data = response_table;
                }
                //--明细(二维)
                if (filter_dtype == "按明细(二维)")
                {
                    DAThestoresSalesReport cla = new DAThestoresSalesReport();
                    //--拿尺码
                    DbArray arr_size = cla.Get_size(db, Params, self_temptable);
                    var response_table = cla.GetTentwostoremxSales(db, Params, self_temptable, arr_size);
                    // Unlike the other modes, this layout is serialized as CustomReportFieldsArray
                    // rather than a list of CloudFieldEntity.
                    messageBack.MessageInfo = JsonHelper.ModelToJson<CustomReportFieldsArray>(this.get_tworeportmx_fields(arr_size));
                    messageBack.Data = response_table;
                }
                //--按单号
                if (filter_dtype == "按单号")
                {
                    DAThestoresSalesReport cla = new DAThestoresSalesReport();
                    // The per-document table is paired with get_reportdh_fields, which puts the
                    // document number ahead of the store columns.
                    var response_table = cla.GetTenstoredhSales(db, Params, self_temptable);
                    messageBack.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(this.get_reportdh_fields());
                    messageBack.Data = response_table;
                }
                // Set in every mode, including when no branch matched. Each layout begins with the
                // sysXuhao column this names.
                messageBack.Value = "sysXuhao";
                return messageBack;
            }
        }

        /// <summary>
        /// Item-level layout with twelve columns. Field ids run from 1001 in display order, and
        /// "SUM" marks the quantity and the two amount columns for totalling.
        /// </summary>
        private List<CloudFieldEntity> get_reportmx_fields()
        {
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();
            result.AddRange(new CloudFieldEntity[]
            {
                 new CloudFieldEntity(1001, "sysXuhao", "序号", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1002, "depotid", "店铺编号", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1003, "depotname", "店铺名称", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1004, "clothingid", "货号", 150, "", "", true, false, 0)
                ,new CloudFieldEntity(1005, "styleid", "款式编号", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1006, "styname", "款式名称", 180, "", "", true, false, 0)
                ,new CloudFieldEntity(1007, "colorid", "颜色编号", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1008, "colorname", "颜色名称", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1009, "sizeid", "尺码编号", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1010, "sale_nums", "销售数量", 80, "", "SUM", true, false, 0)
                ,new CloudFieldEntity(1011, "sale_x_price", "结算金额", 80, "", "SUM", true, false, 0)
                ,new CloudFieldEntity(1012, "sale_s_price", "实销金额", 80, "", "SUM", true, false, 0)
            });
            return result;
        }
        /// <summary>
        /// Builds the two-dimensional layout. It has seven fixed columns, one column per size, then
        /// the two amount columns. For sizes S, M and L it adds a_S, a_M and a_L, headed S, M and
        /// L, each 55 wide and summed, for 7 + 3 + 2 = 12 columns. There is no sale_nums column,
        /// because quantities are spread across the size columns.
        /// </summary>
        private CustomReportFieldsArray get_tworeportmx_fields(DbArray arr_size)
        {
            CustomReportFieldsArray result = new CustomReportFieldsArray();
            result.AddRange(new CustomReportFields[]
            {
                 new CustomReportFields("sysXuhao", "序号", 80,EnumFieldSummany.none,"","")
                ,new CustomReportFields("depotid", "店铺编号", 80,EnumFieldSummany.none,"","")
                ,new CustomReportFields("depotname", "店铺名称", 80,EnumFieldSummany.none,"","")
                ,new CustomReportFields("styleid", "款式编号", 80,EnumFieldSummany.none,"","")
                ,new CustomReportFields("styname", "款式名称", 180,EnumFieldSummany.none,"","")
                ,new CustomReportFields("colorid", "颜色编号", 80,EnumFieldSummany.none,"","")
                ,new CustomReportFields("colorname", "颜色名称", 80,EnumFieldSummany.none,"","")
            });

            // Size columns appear in the order Get_size returned them. The "a_" prefix must match
            // the column names produced by GetTentwostoremxSales.
            foreach (DbObject o in arr_size)
            {
                result.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("a_"+o.GetString("sizeid"), o.GetString("sizeid"), 55,EnumFieldSummany.sum,"","")
                });
            }
            // The amount columns are appended after the size columns so they stay at the right
            // edge.
            result.AddRange(new CustomReportFields[]
            {
                 new CustomReportFields("sale_x_price", "结算金额", 80,EnumFieldSummany.sum,"","")
                ,new CustomReportFields("sale_s_price", "实销金额", 80,EnumFieldSummany.sum,"","")
            });
            return result;
        }
        /// <summary>
        /// Store-level layout with six columns: index, store number and name, then the three summed
        /// totals.
        /// </summary>
        private List<CloudFieldEntity> get_reportdp_fields()
        {
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();
            result.AddRange(new CloudFieldEntity[]
            {
                 new CloudFieldEntity(1001, "sysXuhao", "序号", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1002, "depotid", "店铺编号", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1003, "depotname", "店铺名称", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1004, "sale_nums", "销售数量", 80, "", "SUM", true, false, 0)
                ,new CloudFieldEntity(1005, "sale_x_price", "结算金额", 80, "", "SUM", true, false, 0)
                ,new CloudFieldEntity(1006, "sale_s_price", "实销金额", 80, "", "SUM", true, false, 0)
            });
            return result;
        }
        /// <summary>
        /// Style-level layout: the store columns plus style number and name, followed by the three
        /// summed totals.
        /// </summary>
        private List<CloudFieldEntity> get_reportks_fields()
        {
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();
            result.AddRange(new CloudFieldEntity[]
            {
                 new CloudFieldEntity(1001, "sysXuhao", "序号", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1002, "depotid", "店铺编号", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1003, "depotname", "店铺名称", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1004, "styleid", "款式编号", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1005, "styname", "款式名称", 180, "", "", true, false, 0)
                ,new CloudFieldEntity(1006, "sale_nums", "销售数量", 80, "", "SUM", true, false, 0)
                ,new CloudFieldEntity(1007, "sale_x_price", "结算金额", 80, "", "SUM", true, false, 0)
                ,new CloudFieldEntity(1008, "sale_s_price", "实销金额", 80, "", "SUM", true, false, 0)
            });
            return result;
        }
        /// <summary>
        /// Document-level layout, with the 180-wide document number placed right after the index
        /// column and before the store columns.
        /// </summary>
        private List<CloudFieldEntity> get_reportdh_fields()
        {
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();
            result.AddRange(new CloudFieldEntity[]
            {
                 new CloudFieldEntity(1001, "sysXuhao", "序号", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1002, "code", "单据编号", 180, "", "", true, false, 0)
                ,new CloudFieldEntity(1003, "depotid", "店铺编号", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1004, "depotname", "店铺名称", 80, "", "", true, false, 0)
                ,new CloudFieldEntity(1005, "sale_nums", "销售数量", 80, "", "SUM", true, false, 0)
                ,new CloudFieldEntity(1006, "sale_x_price", "结算金额", 80, "", "SUM", true, false, 0)
                ,new CloudFieldEntity(1007, "sale_s_price", "实销金额", 80, "", "SUM", true, false, 0)
            });
            return result;
        }
        #endregion


    }
}
