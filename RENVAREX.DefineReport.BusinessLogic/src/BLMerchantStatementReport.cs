/*
 * Registers a merchant statement report, its detail report and its drill-down view, and answers
 * the queries each one names. Each register method fills a DefineReportRegister with filters and
 * column definitions, serializes it to JSON, and puts the name of the query method to call next
 * into report_query. Each query method opens a DbReport, passes the request's Params to
 * DAMerchantStatementReport, and returns that result. The drill-down register first looks up the
 * form type of the selected record by its "id" parameter, then picks either the bill layout or the
 * voucher layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 注册报表：结算方对账单
    /// </summary>
    [ApiAttr("固定报表-结算方对账单-业务")]
    public class BLMerchantStatementReport : BaseBusiness
    {
       /// <summary>
       /// 注册结算方对账单报表
       /// </summary>
       /// <returns></returns>
        [ApiAttr("report.define.merchantbill.get", "注册结算方对账单报表")]
        public CloudDataEntity GetReport()
        {
            // Data carries the serialized register definition, not report rows; rows come later
            // from the method named in report_query.
            CloudDataEntity data = new CloudDataEntity();
            DefineReportRegister drr = new DefineReportRegister();
            drr.report_type = EnumDefineReport.MainReport;
            // Only the main statement grants the View power; the detail register in GetSubReport
            // adds no power.
            drr.AddPower(EnumDefinePower.View);
            // filter_date is a radio box defaulting to true, and both date filters default to the
            // value of self.GetDate. The query side reads them back from self.Params by these
            // exact names.
            drr.AddFilter(new[]{
            new DefineReportParam(EnumDefineParam.RadioBox, "filter_date", "按日期查询", "默认", true) ,
            new DefineReportParam(EnumDefineParam.TextDate, "filter_begdate", "开始日期", "默认", self.GetDate),
            new DefineReportParam(EnumDefineParam.TextDate, "filter_enddate", "结束日期", "默认", self.GetDate),
            });
            // The column names from get_report_fields must match the columns the Query result
            // produces, or the grid shows empty columns.
            drr.AddFields(get_report_fields());
            // report_query holds a method name as plain text, so renaming Query breaks this link
            // without any compile error.
            drr.report_query = "Query";
            data.Data = JsonHelper.ModelToJson(drr);
            return data;
        }

        /// <summary>
        /// Runs the main statement query. The data-access call receives the DbReport and all
        /// request Params, including the filter values registered in GetReport. Its returned text
        /// is appended after "select * from ", so it must be something a FROM clause accepts, and
        /// Data ends up holding SQL text rather than rows.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity data = new CloudDataEntity();
            // The using block disposes the DbReport before the method returns, so the data-access
            // call must finish all its database work inside the block.
            using (DbReport rpt = self.GetDbReport())
            {
                DAMerchantStatementReport dapager = new DAMerchantStatementReport();
                data.Data = "select * from " + dapager.QueryReport(rpt, self.Params);
            }
            return data;
        }

        /// <summary>
        /// 设置报表格式
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields()
        {
            // Columns are listed in display order: numeric id, column name, caption, width, header
            // group and summary. Columns sharing fifth-argument text fall under one header: fhsums
            // and yfsums under 本期应收发生额, and thsums, yssums and djzf_sums under 本期已收发货额. Every
            // amount column is marked SUM, and the xuhao column carries 合计 instead.
            List<CloudFieldEntity> fds = new List<CloudFieldEntity>();
            fds.AddRange(new CloudFieldEntity[]{
            new CloudFieldEntity(100001,"xuhao","序号",55,"","合计") ,
            new CloudFieldEntity(100002,"merchantid","结算方编号",80,"",""),
            new CloudFieldEntity(100003,"s_name","结算方名称",120,"",""),
            new CloudFieldEntity(100004,"helpid","助记码",80,"",""),
            new CloudFieldEntity(100005,"qcsums","期初余额",85,"","SUM"),
            new CloudFieldEntity(100007,"fhsums","销售金额",85,"本期应收发生额","SUM"),
            new CloudFieldEntity(100008,"yfsums","收款凭证",85,"本期应收发生额","SUM"),
            new CloudFieldEntity(100010,"thsums","退货金额",85,"本期已收发货额","SUM") ,
            new CloudFieldEntity(100011,"yssums","收款凭证",85,"本期已收发货额","SUM"),
            new CloudFieldEntity(100012,"djzf_sums","订金支付",85,"本期已收发货额","SUM"),
            new CloudFieldEntity(100013,"qmsums","期末余额",85,"","SUM"),
            new CloudFieldEntity(100014,"qmdj","定金余额",85,"","SUM"),
            new CloudFieldEntity(100015,"p_bz_sums","保证金",85,"","SUM"),
            new CloudFieldEntity(100016,"p_dj_sums","冻结金额",85,"","SUM"),
            new CloudFieldEntity(100017,"p_xy_sums","信誉额度",85,"","SUM"),
            new CloudFieldEntity(100018,"p_sphksums","首批金额",85,"","SUM"),
            });
            return fds;
        }



         /// <summary>
         /// 注册结算方对账单报表（明细）
         /// </summary>
         /// <returns></returns>
        [ApiAttr("report.define.merchantsubbill.get", "注册结算方对账单明细报表")]
        public CloudDataEntity GetSubReport()
        {
            CloudDataEntity data = new CloudDataEntity();
            DefineReportRegister drr = new DefineReportRegister();
            // The detail register is also registered as MainReport. Unlike GetReport, it adds no
            // View power and no filter_date radio, only the two dates.
            drr.report_type = EnumDefineReport.MainReport;
            drr.AddFilter(new[]{
                 new DefineReportParam(EnumDefineParam.TextDate, "filter_begdate", "开始日期", "默认", self.GetDate),
                 new DefineReportParam(EnumDefineParam.TextDate, "filter_enddate", "结束日期", "默认", self.GetDate),
                 });
            drr.AddFields(get_reportsub_fields());  //获取字段
            // This string must stay equal to the QuerySub method name below.
            drr.report_query = "QuerySub";        //下一次调用
            data.Data = JsonHelper.ModelToJson(drr);
            return data;
        }

        /// <summary>
        /// 查询报表（明细）
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity QuerySub()
        {
            CloudDataEntity data = new CloudDataEntity();
            using (DbReport rpt = self.GetDbReport())
            {
                DAMerchantStatementReport dapager = new DAMerchantStatementReport();
                // Same pattern as Query, but the text comes from QuerySubReport. It is again
                // prefixed with "select * from", so it must also be a FROM-clause expression.
                data.Data = "select * from " + dapager.QuerySubReport(rpt, self.Params);
            }
            return data;
        }

        private List<CloudFieldEntity> get_reportsub_fields()
        {
            List<CloudFieldEntity> fds = new List<CloudFieldEntity>();
            // In the detail layout, nums, xpsums, yfsums and yssums are summed. discount is an
            // average, so it has no summary. The text columns also have none.
            fds.AddRange(new CloudFieldEntity[]{
            new CloudFieldEntity(100001,"xuhao","序号",55,"","合计") ,
            new CloudFieldEntity(100002,"sure_date","日期",80,"",""),
            new CloudFieldEntity(100003,"st_zy","摘要",280,"",""),
            new CloudFieldEntity(100004,"setdepotid","发货地",80,"",""),
            new CloudFieldEntity(100005,"setdepot_name","发货地名称",90,"",""),
            new CloudFieldEntity(100006,"depotid","收货地",80,"",""),
            new CloudFieldEntity(100007,"depot_name","收货地名称",90,"",""),
            new CloudFieldEntity(100008,"nums","数量",77,"","SUM"),
            new CloudFieldEntity(100009,"xpsums","现价金额",77,"","SUM"),
            new CloudFieldEntity(100010,"discount","平均折扣",77,"",""),
            new CloudFieldEntity(100011,"yfsums","应收金额",85,"","SUM"),
            new CloudFieldEntity(100012,"yssums","已收金额",85,"","SUM"),           
            new CloudFieldEntity(100013,"set_fktype","付款方式",77,"",""),
            new CloudFieldEntity(100014,"sure_datetime","登账时间",150,"",""),
            new CloudFieldEntity(100015,"code","编号",177,"",""),
            new CloudFieldEntity(100016,"sure_name","登账人",80,"",""),
            new CloudFieldEntity(100017,"selltype","类型",77,"",""),
            new CloudFieldEntity(100018,"comment","备注",180,"",""),            
            });
            return fds;
        }

        #region  结算方对账单穿透

        /// <summary>
        /// 获取结算方对账单穿透参数
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.merchantbill.sub.get", "结算方对账单穿透")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity data = new CloudDataEntity();
            DefineReportRegister drr = new DefineReportRegister();
            // bycross set to true, together with the SubReport type, registers this as the
            // drill-down layout. The fields and query method are chosen below.
            drr.bycross = true;
            drr.report_type = EnumDefineReport.SubReport;
            // Example: a lookup result of 9 selects the voucher layout, whose query is
            // QueryCertSub. Any other value, including the 0 returned when no row is found,
            // selects the bill layout, whose query is QueryBillSub.
            int formType = QueryEnumMerchantAccoutFormType();
            if (formType == 9)
            {
                // Both helpers add to the register passed in and return that same object, so the
                // reassignment keeps bycross and report_type.
                drr = get_cert_fields(drr);
            }
            else
            {
                drr = get_bill_fields(drr);
            }
            data.Data = JsonHelper.ModelToJson(drr);
            return data;
        }

        /// <summary>
        /// 根据当前单据查询单据类型
        /// </summary>
        /// <returns></returns>
        private int QueryEnumMerchantAccoutFormType()
        {
            // Stays 0 when the data-access lookup returns no row, so an unknown id falls through
            // to the bill layout.
            int formType = 0;
            using (DbReport dbr = self.GetDbReport())
            {
                // The id of the record being drilled into comes from the request as text and is
                // passed unchanged to the lookup.
                String id = self.Get("id").Value;
                DAMerchantStatementReport dareport = new DAMerchantStatementReport();
                DbObject result = dareport.QueryEnumMerchantAccoutFormType(dbr, id);
                if (result.Count > 0) {
                    // int.Parse throws if the formtype column is not integer text. The caller has
                    // no handling for that, so the whole request fails.
                    formType = int.Parse(result["formtype"].ToString());
                }
            }
            return formType;

        }

        /// <summary>
        /// Serves the bill drill-down named in get_bill_fields. Unlike Query, it assigns the
        /// data-access result directly, with no "select * from" prefix.
        /// </summary>
        public CloudDataEntity QueryBillSub()
        {
            CloudDataEntity data = new CloudDataEntity();
            using (DbReport dbr = self.GetDbReport())
            {
                string code = self.Get("id").Value;
                DAMerchantStatementReport dareport = new DAMerchantStatementReport();
                data.Data = dareport.QueryBillSub(dbr, self.Params);
            }
            return data;
        }

        /// <summary>
        /// Serves the voucher drill-down named in get_cert_fields. Like QueryBillSub, it passes all
        /// Params and returns the data-access result unprefixed.
        /// </summary>
        public CloudDataEntity QueryCertSub()
        {
            CloudDataEntity data = new CloudDataEntity();
            using (DbReport dbr = self.GetDbReport())
            {
                string code = self.Get("id").Value;
                DAMerchantStatementReport dareport = new DAMerchantStatementReport();
                data.Data = dareport.QueryCertSub(dbr, self.Params);
            }
            return data;
        }

        /// <summary>
        /// 设置单据穿透字段名
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private DefineReportRegister get_bill_fields(DefineReportRegister dr)
        {
            // The arguments are: numeric id, a placeholder 0, the tb-qualified column, caption,
            // width, role (Group or Summany), an optional expression, and flags. The ids are not
            // just labels. GetCrossItem and GetSummanyItem look fields up by id below, so 1011
            // must stay on tb.sizeid and 1012 on tb.nums.
            CustomReportFieldsArray al = new CustomReportFieldsArray();
            al.AddRange(new[] {
                 new CustomReportFields(1001, 0, "tb.code", "单据编号", 180, EnumFieldSummany.Group, "", false, true, false, true),
                 new CustomReportFields(1002, 0, "tb.d_type", "业务类型", 80, EnumFieldSummany.Group, "", true, true, false),                 
                 new CustomReportFields(1003, 0, "tb.setdepotid", "发货地编号", 80, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1004, 0, "tb.setdepotname", "发货地名称", 80, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1005, 0, "tb.depotid", "收货地编号", 80, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1006, 0, "tb.depotname", "收货地名称", 80, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1030, 0, "tb.salestype", "销售类型", 80, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1007, 0, "tb.styleid", "款式编号", 120, EnumFieldSummany.Group, "tb.styleid", false, true, false, true),
                 new CustomReportFields(1008, 0, "tb.stylename", "款式名称", 60, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1009, 0, "tb.colorid", "颜色编号", 60, EnumFieldSummany.Group, "tb.colorid", false, true, false, true),
                 new CustomReportFields(1010, 0, "tb.colorname", "颜色名称", 60, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1011, 0, "tb.sizeid", "尺码编号", 60, EnumFieldSummany.Group, "max(tb.showorder)", true, true, false),
                 new CustomReportFields(1012, 0, "tb.nums", "数量", 60, EnumFieldSummany.Summany, "", false, false, true),
                 new CustomReportFields(1013, 0, "tb.j_price", "原价", 60, EnumFieldSummany.Group, "", false, false, true),
                 new CustomReportFields(1014, 0, "tb.j_amts", "原价金额", 60, EnumFieldSummany.Summany, "", false, false, true),
                 new CustomReportFields(1015, 0, "tb.x_price", "现价", 60, EnumFieldSummany.Group, "", false, false, true),
                 new CustomReportFields(1016, 0, "tb.x_amts", "现价金额", 60, EnumFieldSummany.Summany, "", false, false, true),
                 new CustomReportFields(1017, 0, "tb.discount", "折扣", 60, EnumFieldSummany.Group, "", false, false, true),
                 new CustomReportFields(1018, 0, "tb.s_price", "结算价", 60, EnumFieldSummany.Group, "", false, false, true),
                 new CustomReportFields(1019, 0, "tb.s_amts", "结算金额", 60, EnumFieldSummany.Summany, "", false, false, true),
                 new CustomReportFields(1020, 0, "tb.sure_name", "登账人", 60, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1021, 0, "tb.sure_date", "登账日期", 80, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1022, 0, "tb.comment", "单据备注", 80, EnumFieldSummany.Group, "", true, true, false),
            });
            // All fields, including the Summany ones, are registered as group fields first. Cross
            // and summary selections are then picked from the same array.
            dr.AddGroupFields(al);
            // Size is the cross field. The entry registered for tb.sizeid carries
            // max(tb.showorder) as its expression.
            dr.AddCrossFields(new[] { al.GetCrossItem(1011) });
            // Quantity is the only summed field sent with the cross layout, even though the amount
            // columns are also marked Summany.
            dr.AddSummanyFields(new[] { al.GetSummanyItem(1012) });
            // Must match the QueryBillSub method name, since the framework calls it by this text.
            dr.report_query = "QueryBillSub";
            return dr;
        }




        /// <summary>
        /// 设置凭证穿透字段名
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private DefineReportRegister get_cert_fields(DefineReportRegister dr)
        {
            // The voucher layout uses the same constructor shape but registers every column,
            // including the yfsums and yssums amounts, as Group. code and set_date carry their own
            // column as the extra expression.
            CustomReportFieldsArray al = new CustomReportFieldsArray();
            al.AddRange(new[] {
                 new CustomReportFields(1001, 0, "tb.code", "单据编号", 180, EnumFieldSummany.Group, "tb.code", true, true, false, true),
                 new CustomReportFields(1002, 0, "tb.merchantid", "结算方编号", 80, EnumFieldSummany.Group, "", true, true, false),                 
                 new CustomReportFields(1003, 0, "tb.merchantname", "结算方名称", 80, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1004, 0, "tb.set_fktype", "付款方式", 80, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1005, 0, "tb.set_date", "日期", 80, EnumFieldSummany.Group, "tb.set_date", true, true, false),
                 new CustomReportFields(1006, 0, "tb.st_km_code", "科目编号", 60, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1006, 0, "tb.st_km_name", "科目名称", 60, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1006, 0, "tb.st_zy", "摘要", 60, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1006, 0, "tb.yfsums", "应收金额", 60, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1006, 0, "tb.yssums", "已收金额", 60, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1006, 0, "tb.sure_name", "登账人", 60, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1006, 0, "tb.sure_date", "登账日期", 80, EnumFieldSummany.Group, "", true, true, false),                 
                 new CustomReportFields(1006, 0, "tb.comment", "单据备注", 80, EnumFieldSummany.Group, "", true, true, false),
                 new CustomReportFields(1006, 0, "tb.sub_comment", "明细备注", 80, EnumFieldSummany.Group, "", true, true, false),
            });
            // Only group fields are registered here: no cross field and no summary field. Unlike
            // the bill layout, the voucher view is a flat list.
            dr.AddGroupFields(al);
            // Must match the QueryCertSub method name; GetReportParams reaches this only when the
            // form type lookup returns 9.
            dr.report_query = "QueryCertSub";
            return dr;
        }

        #endregion
    }
}
