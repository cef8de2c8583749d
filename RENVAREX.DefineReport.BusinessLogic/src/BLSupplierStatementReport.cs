/*
 * Registers and serves a supplier statement report family: a per-supplier summary list, a
 * per-document detail list, and drill-down reports for a single bill or voucher. Each registration
 * method builds a DefineReportRegister with a report type, a permission, optional date filters and
 * a column list. It sets report_query to a string equal to one of the query method names in this
 * class, then returns the register serialized as JSON. The two list query methods return SQL text
 * built around the data-access result. The drill-down query methods return the data-access result
 * as is. GetReportParams picks the drill-down column set from the request's formtype value.
 */
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.DefineReport.BusinessLogic;
using RENVAREX.DefineReport.DataAccess;
using System.Data.Common;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// Report group for supplier statements; each ApiAttr key below exposes one registration entry
    /// point.
    /// </summary>
    [ApiAttr("供应商对账单")]
    public class BLSupplierStatementReport : BaseBusiness
    {
        #region 注册供应商对账表
        /// <summary>
        /// 供应商对账表
        /// </summary>
        [ApiAttr("report.define.supplierbill.get", "注册供应商对账单报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity dataEntity = new CloudDataEntity();
            DefineReportRegister dr = new DefineReportRegister();
            // A plain list report, as opposed to the drill-down type registered in
            // GetReportParams.
            dr.report_type = EnumDefineReport.列表报表;
            // Registers the report under the 流水 permission; the detail report uses the same
            // permission.
            dr.AddPower(EnumDefinePower.流水);
            // Three filters: a date-range switch (filter_date, default true) plus begin and end
            // dates that both default to self.GetDate. The detail report omits the switch.
            dr.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.日期区间, "filter_date", "按日期查询", "默认", true, null, true), 
                new DefineReportParam(EnumDefineParam.日期, "filter_begdate", "开始日期", "默认", self.GetDate, null, true),
                new DefineReportParam(EnumDefineParam.日期, "filter_enddate", "结束日期", "默认", self.GetDate, null, true)
            });
            dr.AddFields(get_report_fields());
            // This string equals the name of the Query method below, so renaming either one means
            // changing both.
            dr.report_query = "Query";
            // The register is returned as JSON text in Data, not as an object.
            dataEntity.Data = JsonHelper.ModelToJson<DefineReportRegister>(dr);
            return dataEntity;
        }

        /// <summary>
        /// 供应商对账表
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity dataEntity = new CloudDataEntity();
            // The DbReport is disposed when the block ends, so the data-access call that uses it
            // must run inside the block.
            using (DbReport dbreport = self.GetDbReport())
            {
                DASupplierStatementReport da = new DASupplierStatementReport();
                // The data-access result is placed after "from", so QueryReport2 must return
                // something usable as a table source. Data ends up holding SQL text, not rows, and
                // the rows are ordered by the xuhao column, which is also the first column.
                dataEntity.Data = "select * from " + da.QueryReport2(dbreport, self.Params) + " order by xuhao;";
            }
            return dataEntity;
        }

        /// <summary>
        /// Summary columns with ids 100001 to 100010, in display order. The sixth argument is SUM
        /// for every amount column and 合计 on xuhao. The fifth argument pairs shsums with yfsums
        /// under 本期应付, and thsums with yssums under 本期已付.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[]
            {
                new CloudFieldEntity(100001, "xuhao", "序号", 70, "", "合计"),
                new CloudFieldEntity(100002, "supplierid", "供应商编号", 100, "", ""),
                new CloudFieldEntity(100003, "s_name", "供应商名称", 120, "", ""),
                new CloudFieldEntity(100004, "helpid", "助记码", 100, "", ""),
                new CloudFieldEntity(100005, "qcsums", "期初余额", 100, "", "SUM"),
                new CloudFieldEntity(100006, "shsums", "进货金额", 100, "本期应付", "SUM"),
                new CloudFieldEntity(100007, "yfsums", "应付凭证", 100, "本期应付", "SUM"),
                new CloudFieldEntity(100008, "thsums", "退货金额", 100, "本期已付", "SUM"),
                new CloudFieldEntity(100009, "yssums", "已付凭证", 100, "本期已付", "SUM"),
                new CloudFieldEntity(100010, "qmsums", "期末余额", 100, "", "SUM")
            });
            return list;
        }
        #endregion

        #region 供应商对账单明细
        /// <summary>
        /// 供应商对账表
        /// </summary>
        [ApiAttr("report.define.suppliersubbill.get", "注册供应商对账单明细报表")]
        public CloudDataEntity GetSubReport()
        {
            CloudDataEntity dataEntity = new CloudDataEntity();
            // Same registration pattern as GetReport, but for the detail list.
            DefineReportRegister dr = new DefineReportRegister();
            dr.report_type = EnumDefineReport.列表报表;
            dr.AddPower(EnumDefinePower.流水);
            // Only begin and end dates are offered, each defaulting to self.GetDate. The
            // filter_date switch used by the summary report is absent here.
            dr.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.日期, "filter_begdate", "开始日期", "默认", self.GetDate, null, true),
                new DefineReportParam(EnumDefineParam.日期, "filter_enddate", "结束日期", "默认", self.GetDate, null, true)
            });
            dr.AddFields(get_reportsub_fields());
            // Equals the name of the QuerySub method below.
            dr.report_query = "QuerySub";
            dataEntity.Data = JsonHelper.ModelToJson<DefineReportRegister>(dr);
            return dataEntity;
        }

        /// <summary>
        /// 供应商对账表
        /// </summary>
        public CloudDataEntity QuerySub()
        {
            CloudDataEntity dataEntity = new CloudDataEntity();
            using (DbReport dbreport = self.GetDbReport())
            {
                DASupplierStatementReport da = new DASupplierStatementReport();
                // Same wrapping as Query: QuerySubReport2's result becomes the table source of a
                // select ordered by xuhao.
                dataEntity.Data = "select * from " + da.QuerySubReport2(dbreport, self.Params) + " order by xuhao;";
            }
            return dataEntity;
        }

        /// <summary>
        /// Detail columns. Only znums, yfsums and yssums carry SUM. Some constructor calls pass
        /// four arguments instead of six.
        /// </summary>
        private List<CloudFieldEntity> get_reportsub_fields()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            // Ids repeat in this list: 100004 appears for code and cz_code, and 100010 for
            // cr_date, sure_name and comment.
            list.AddRange(new CloudFieldEntity[]
            {
                new CloudFieldEntity(100001, "xuhao", "序号", 70, "", "合计"),
                new CloudFieldEntity(100002, "sure_date", "日期", 130),
                new CloudFieldEntity(100003, "d_type", "业务类型", 90),
                new CloudFieldEntity(100004, "code", "单据编号", 177),
                new CloudFieldEntity(100005, "st_zy", "摘要", 280),
                new CloudFieldEntity(100006, "znums", "数量", 80, "", "SUM"),
                new CloudFieldEntity(100007, "yfsums", "应付金额", 80, "", "SUM"),
                new CloudFieldEntity(100008, "yssums", "已付金额", 80, "", "SUM"),
                new CloudFieldEntity(100009, "cr_name", "制单人", 80),
                new CloudFieldEntity(100010, "cr_date", "制单时间", 130),
                new CloudFieldEntity(100010, "sure_name", "登账人", 80),
                new CloudFieldEntity(100004, "cz_code", "参照单号", 177),
                new CloudFieldEntity(100010, "comment", "备注", 250)
            });
            return list;
        }
        #endregion

        #region 穿透
        /// <summary>
        /// 供应商对账报表穿透
        /// </summary>
        [ApiAttr("report.define.supplierbill.sub.get", "供应商对账单穿透")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity dataEntity = new CloudDataEntity();
            DefineReportRegister dr = new DefineReportRegister();
            // Marks the register as a cross report, which fits the cross field that
            // get_bill_fields adds.
            dr.bycross = true;
            dr.report_type = EnumDefineReport.穿透报表;
            // formtype comes from the request. For example, "0" yields the payment voucher layout,
            // while "1" or any other string yields the bill layout.
            string formtype = self.Get("formtype").Value;
            if (formtype == "0")
            {
                // get_cert_fields fills the passed register and sets its query to QueryCertSub.
                dr = get_cert_fields(dr);
            }
            else
            {
                // get_bill_fields fills the passed register and sets its query to QueryBillSub.
                dr = get_bill_fields(dr);
            }
            dataEntity.Data = JsonHelper.ModelToJson<DefineReportRegister>(dr);
            return dataEntity;
        }

        /// <summary>
        /// 查询供应商结算单明细
        /// </summary>
        public CloudDataEntity QueryBillSub()
        {
            CloudDataEntity dataEntity = new CloudDataEntity();
            using (DbReport dbreport = self.GetDbReport())
            {
                string id = self.Get("id").Value;
                DASupplierStatementReport da = new DASupplierStatementReport();
                // The data-access result goes straight into Data, without the select wrapping used
                // by Query and QuerySub.
                dataEntity.Data = da.QueryBillSub(dbreport, self.Params);
            }
            return dataEntity;
        }

        /// <summary>
        /// 查询供应商付款单明细
        /// </summary>
        public CloudDataEntity QueryCertSub()
        {
            CloudDataEntity dataEntity = new CloudDataEntity();
            using (DbReport dbreport = self.GetDbReport())
            {
                string id = self.Get("id").Value;
                DASupplierStatementReport da = new DASupplierStatementReport();
                // Same pattern as QueryBillSub, using the voucher detail query of the data-access
                // class.
                dataEntity.Data = da.QueryCertSub(dbreport, self.Params);
            }
            return dataEntity;
        }
        #endregion

        #region 对象穿透
        /// <summary>
        /// Builds the bill drill-down layout on the given register and returns that same register.
        /// It registers 24 columns as group fields, one cross field and one summary field, then
        /// points report_query at QueryBillSub.
        /// </summary>
        private DefineReportRegister get_bill_fields(DefineReportRegister dr)
        {
            #region 穿透字段列表
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            // The seventh argument holds an expression for some columns, such as tb.styleid and
            // max(tb.showorder). Id 1008 is shared by stylename, helpid and st_sup_stycode.
            fields.AddRange(new CustomReportFields[]{
                new CustomReportFields(1001, 0, "tb.code", "单据编号", 180, EnumFieldSummany.none, "", false, true, false, true),
                new CustomReportFields(1002, 0, "tb.d_type", "业务类型", 80, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1003, 0, "tb.setdepotid", "发货地编号", 80, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1004, 0, "tb.setdepotname", "发货地名称", 80, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1005, 0, "tb.depotid", "收货地编号", 80, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1006, 0, "tb.depotname", "收货地名称", 80, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1007, 0, "tb.styleid", "款式编号", 60, EnumFieldSummany.none, "tb.styleid", false, true, false, true),
                new CustomReportFields(1008, 0, "tb.stylename", "款式名称", 60, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1008, 0, "tb.helpid", "款式助记码", 80, EnumFieldSummany.none, "tb.helpid", true, true, false),
                new CustomReportFields(1008, 0, "tb.st_sup_stycode", "供应商款式编号", 90, EnumFieldSummany.none, "tb.st_sup_stycode", true, true, false),
                new CustomReportFields(1009, 0, "tb.colorid", "颜色编号", 60, EnumFieldSummany.none, "tb.colorid", false, true, false, true),
                new CustomReportFields(1010, 0, "tb.colorname", "颜色名称", 60, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1011, 0, "tb.sizename", "尺码名称", 60, EnumFieldSummany.none, "max(tb.showorder)", true, true, false),
                new CustomReportFields(1012, 0, "tb.nums", "数量", 60, EnumFieldSummany.sum, "", false, false, true),
                new CustomReportFields(1013, 0, "tb.j_price", "原价", 60, EnumFieldSummany.none, "", false, false, true),
                new CustomReportFields(1014, 0, "tb.j_amts", "原价金额", 60, EnumFieldSummany.sum, "", false, false, true),
                new CustomReportFields(1015, 0, "tb.x_price", "现价", 60, EnumFieldSummany.none, "", false, false, true),
                new CustomReportFields(1016, 0, "tb.x_amts", "现价金额", 60, EnumFieldSummany.sum, "", false, false, true),
                new CustomReportFields(1017, 0, "tb.discount", "折扣", 60, EnumFieldSummany.none, "", false, false, true),
                new CustomReportFields(1018, 0, "tb.s_price", "结算价", 60, EnumFieldSummany.none, "", false, false, true),
                new CustomReportFields(1019, 0, "tb.s_amts", "结算金额", 60, EnumFieldSummany.sum, "", false, false, true),
                new CustomReportFields(1020, 0, "tb.sure_name", "登账人", 60, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1021, 0, "tb.sure_date", "登账日期", 80, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1022, 0, "tb.comment", "单据备注", 80, EnumFieldSummany.none, "", true, true, false)
            });
            // All 24 columns go in as group fields first. The cross and summary entries below are
            // looked up by id in this same array.
            dr.AddGroupFields(fields);

            // 穿透交叉字段列表
            dr.AddCrossFields(new CustomReportFields[]{
                fields.GetCrossItem(1011),
            });

            // 穿透总计字段
            dr.AddSummanyFields(new CustomReportFields[]{
                    fields.GetSummanyItem(1012),//数量
                });
            #endregion
            // Equals the name of QueryBillSub above.
            dr.report_query = "QueryBillSub";
            return dr;
        }

        /// <summary>
        /// Builds the voucher drill-down layout on the given register. It registers group fields
        /// only, with no cross or summary fields, and points report_query at QueryCertSub.
        /// </summary>
        private DefineReportRegister get_cert_fields(DefineReportRegister dr)
        {
            #region 穿透字段列表
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            // Every column here uses EnumFieldSummany.none, including yfsums and yssums. Id 1006
            // is shared by the nine columns from st_km_code onward.
            fields.AddRange(new CustomReportFields[]{
                new CustomReportFields(1001, 0, "tb.code", "单据编号", 180, EnumFieldSummany.none, "tb.code", true, true, false, true),
                new CustomReportFields(1002, 0, "tb.supplierid", "供应商编号", 80, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1003, 0, "tb.merchantname", "供应商名称", 80, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1004, 0, "tb.set_fktype", "付款方式", 80, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1005, 0, "tb.set_date", "日期", 80, EnumFieldSummany.none, "tb.set_date", true, true, false),
                new CustomReportFields(1006, 0, "tb.st_km_code", "科目编号", 60, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1006, 0, "tb.st_km_name", "科目名称", 60, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1006, 0, "tb.st_zy", "摘要", 60, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1006, 0, "tb.yfsums", "应付金额", 60, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1006, 0, "tb.yssums", "已付金额", 60, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1006, 0, "tb.sure_name", "登账人", 60, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1006, 0, "tb.sure_date", "登账日期", 80, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1006, 0, "tb.comment", "单据备注", 80, EnumFieldSummany.none, "", true, true, false),
                new CustomReportFields(1006, 0, "tb.sub_comment", "明细备注", 80, EnumFieldSummany.none, "", true, true, false)
            });
            dr.AddGroupFields(fields);
            #endregion
            // Equals the name of QueryCertSub above.
            dr.report_query = "QueryCertSub";
            return dr;
        }
        #endregion
    }
}
