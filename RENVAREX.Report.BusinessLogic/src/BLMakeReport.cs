/*
 * Builds a custom report over goods manufacture orders. RegisterReport returns the report's column
 * list together with a registration object that carries three permission values and the name of
 * the data query. GetFields defines the columns and blanks the cost and settlement-price columns
 * when the caller's byviewcost or byviewprice flag is false. GetReportData fills temporary tables
 * for style, base_merc_one and the order rows, adds two ordering columns, and returns only a SQL
 * FROM clause that joins those tables. The select list is built elsewhere from the field
 * expressions, all of which use these same aliases.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 自定义报表商品制造单
    /// </summary>
    [ApiAttr("自定义报表商品制造单")]
    public class BLMakeReport : BaseBusiness
    {
        /// <summary>
        /// 插入字段
        /// </summary>
        /// <returns>自定义报表字段数组</returns>
        [ApiAttr("report.custom.make.data.register", "注册商品制造单自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            // The registration object travels in MessageInfo next to the field list, so the
            // permissions and the query name reach the caller in the same response.
            DefineReportRegister defineReportRegister = new DefineReportRegister();

            // Three permission values are attached to the registration, one per AddPower call.
            defineReportRegister.AddPower(EnumDefinePower.PMake);
            defineReportRegister.AddPower(EnumDefinePower.PMercManage);
            defineReportRegister.AddPower(EnumDefinePower.PMakeOrder);
            // This string matches the name of GetReportData in this class; keep the two in step if
            // either one is renamed.
            defineReportRegister.report_query = "GetReportData";
            // Data carries the serialized column array from GetFields, and MessageInfo carries the
            // serialized registration.
            result.Data = JsonHelper.ModelToJson(this.GetFields());
            result.MessageInfo = JsonHelper.ModelToJson(defineReportRegister);
            return result;
        }

        /// <summary>
        /// 获取字段数组
        /// </summary>
        /// <returns>字段数组</returns>
        public CustomReportFieldsArray GetFields()
        {
            CustomReportFieldsArray result = new CustomReportFieldsArray();
            BLPublicReportFields blPublicReportFields = new BLPublicReportFields();
            // Both permission flags come from the current request's DbObject; a missing flag is
            // read by GetBoolean, so its default decides whether the money columns show.
            DbObject qp = self.GetDbObject;
            bool byViewCost = qp.GetBoolean("byviewcost");
            bool byViewPrice = qp.GetBoolean("byviewprice");

            // These six money columns are added before the permission checks because the
            // SetCalcField calls below address them by id. Numeric columns pass "" as the seventh
            // argument and false, false, true as the flags, while text columns pass a grouping
            // expression and true, true.
            result.AddRange(
                new CustomReportFields(3025, 0, "data_table.j_cost", "成本价", 60, EnumFieldSummany.Max, "", false, false, true),
                new CustomReportFields(3030, 0, "data_table.jcsums", "成本金额", 60, EnumFieldSummany.Sum, "", false, false, true),
                new CustomReportFields(3036, 0, "data_table.st_jcsums", "款式成本金额", 80, EnumFieldSummany.Sum, "", false, false, true),

                new CustomReportFields(3028, 0, "data_table.s_price", "结算价", 60, EnumFieldSummany.Max, "", false, false, true),
                new CustomReportFields(3029, 0, "data_table.discount", "折扣", 60, EnumFieldSummany.Avg, "", false, false, true),
                new CustomReportFields(3033, 0, "data_table.spsums", "结算金额", 60, EnumFieldSummany.Sum, "", false, false, true)
            );

            // Without cost permission, columns 3025, 3030 and 3036 stay in the list, but their
            // expression becomes the literal "null". For example, byviewcost false means the cost
            // price column is still offered but always shows empty.
            if (!byViewCost)
            {
                result.SetCalcField(3025, "null", "无成本价权限，显示为空");
                result.SetCalcField(3030, "null", "无成本价权限，显示为空");
                result.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }

            // The settlement-price permission also hides the discount (3029), not only the two
            // settlement values.
            if (!byViewPrice)
            {
                result.SetCalcField(3028, "null", "无结算价权限，显示为空");
                result.SetCalcField(3029, "null", "无结算价权限，显示为空");
                result.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }

            // The seventh argument is the grouping and ordering expression. Column 3004 groups on
            // "MAX(data_table.selltype_order),data_table.selltype", which reads a column that
            // GetReportData adds after the data table is filled. Column 3023 orders sizes by
            // size_showorder instead of the size id.
            result.AddRange(
                new CustomReportFields(3001, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.Max, "data_table.code", true, true),
                new CustomReportFields(3002, 0, "data_table.bill", "自编单号", 165, EnumFieldSummany.Max, "data_table.bill", true, true),
                new CustomReportFields(3003, 0, "data_table.cz_code", "参照单号", 165, EnumFieldSummany.Max, "data_table.cz_code", true, true),

                new CustomReportFields(3004, 0, "data_table.selltype", "单据类型", 80, EnumFieldSummany.Max, "MAX(data_table.selltype_order),data_table.selltype", true, true),
                new CustomReportFields(3005, 0, "data_table.supplierid", "供应商编号", 90, EnumFieldSummany.Max, "data_table.supplierid", true, true),
                new CustomReportFields(3006, 0, "data_table.supplier_name", "供应商名称", 99, EnumFieldSummany.Max, "data_table.supplier_name", true, true),
                new CustomReportFields(3007, 0, "data_table.depotid", "制造仓库编号", 100, EnumFieldSummany.Max, "data_table.depotid", true, true),
                new CustomReportFields(3008, 0, "data_table.depot_name", "制造仓库名称", 100, EnumFieldSummany.Max, "data_table.depot_name", true, true),

                new CustomReportFields(3009, 0, "data_table.set_date", "制造日期", 80, EnumFieldSummany.Max, "data_table.set_date", true, true),
                new CustomReportFields(3010, 0, "data_table.bill_commment", "单据备注", 119, EnumFieldSummany.Max, "data_table.bill_commment", true, true),

                new CustomReportFields(3011, 0, "data_table.cr_name", "制单人", 70, EnumFieldSummany.Max, "data_table.cr_name", true, true),
                new CustomReportFields(3012, 0, "data_table.cr_date", "制单日期", 80, EnumFieldSummany.Max, "data_table.cr_date", true, true),
                new CustomReportFields(3013, 0, "data_table.chk_name", "审核人", 70, EnumFieldSummany.Max, "data_table.chk_name", true, true),
                new CustomReportFields(3014, 0, "data_table.chk_date", "审核日期", 80, EnumFieldSummany.Max, "data_table.chk_date", true, true),
                new CustomReportFields(3015, 0, "data_table.sure_name", "登账人", 70, EnumFieldSummany.Max, "data_table.sure_name", true, true),
                new CustomReportFields(3016, 0, "data_table.sure_date", "登账日期", 80, EnumFieldSummany.Max, "data_table.sure_date", true, true),

                new CustomReportFields(3017, 0, "data_table.clothingid", "款号", 80, EnumFieldSummany.Max, "data_table.clothingid", true, true),
                new CustomReportFields(3018, 0, "data_table.styleid", "款式编码", 80, EnumFieldSummany.Max, "data_table.styleid", true, true),
                new CustomReportFields(3019, 0, "data_table.style_name", "款式名称", 100, EnumFieldSummany.Max, "data_table.style_name", true, true),
                new CustomReportFields(3020, 0, "data_table.style_help", "款式助记码", 90, EnumFieldSummany.Max, "data_table.style_help", true, true),

                new CustomReportFields(3021, 0, "data_table.colorid", "颜色编号", 80, EnumFieldSummany.Max, "data_table.colorid", true, true),
                new CustomReportFields(3022, 0, "data_table.colorname", "颜色名称", 80, EnumFieldSummany.Max, "data_table.colorname", true, true),
                new CustomReportFields(3023, 0, "data_table.sizeid", "款式尺码", 80, EnumFieldSummany.Max, "MAX(data_table.size_showorder)", true, true),
                new CustomReportFields(3024, 0, "data_table.nums", "制造数量", 80, EnumFieldSummany.Sum, "", false, false, true),
                new CustomReportFields(3026, 0, "data_table.j_price", "原价", 60, EnumFieldSummany.Max, "", false, false, true),
                new CustomReportFields(3027, 0, "data_table.x_price", "现价", 60, EnumFieldSummany.Max, "", false, false, true),

                new CustomReportFields(3031, 0, "data_table.jpsums", "原价金额", 80, EnumFieldSummany.Sum, "", false, false, true),
                new CustomReportFields(3032, 0, "data_table.xpsums", "现价金额", 80, EnumFieldSummany.Sum, "", false, false, true),

                new CustomReportFields(3034, 0, "data_table.st_xpsums", "款式现价金额", 100, EnumFieldSummany.Sum, "", false, false, true),
                new CustomReportFields(3035, 0, "data_table.st_jpsums", "款式原价金额", 100, EnumFieldSummany.Sum, "", false, false, true)
            );

            // Shared depot and style columns follow in this order. GetStyleFields receives
            // byViewCost, so the shared style columns can follow the same cost permission.
            result.AddRange(blPublicReportFields.GetDepotFields());
            result.AddRange(blPublicReportFields.GetStyleFields(byViewCost));
            result.AddRange(blPublicReportFields.GetDepotFields2());
            // GetStyleFields2 is given the user type and system parameters.
            result.AddRange(blPublicReportFields.GetStyleFields2(self.UserType, self.SystemParams));
            // The 999xxx ids sit outside the 3001–3036 range of this report. Column 999002 groups
            // on salestype_order, the second column GetReportData adds.
            result.AddRange(
                new CustomReportFields(999001, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.Max, "data_table.oldclothing", true, true),
                new CustomReportFields(999002, 0, "data_table.salestype", "销售类型", 120, EnumFieldSummany.Max, "MAX(data_table.salestype_order),data_table.salestype", true, true)
                );
            return result;
        }

        /// <summary>
        /// 获取报表数据
        /// </summary>
        /// <returns>报表数据</returns>
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity result = new CloudDataEntity();
            // Every temporary table below is filled through this one DbReport, and the using block
            // disposes it before the FROM clause is returned.
            using (DbReport db = self.GetDbReport())
            {
                DAPublicReportFields daPublicReportFields = new DAPublicReportFields();
                DAMakeReport daMakeReport = new DAMakeReport();

                // All three table names share the GetTempTable prefix and differ only by suffix:
                // STYLE, MERCO and DATA.
                string style = self.GetTempTable + "STYLE";
                daPublicReportFields.Insertbase_style(db, style, self.Params);

                string merco = self.GetTempTable + "MERCO";
                daPublicReportFields.Insertbase_merc_one(db, merco, self.Params);

                string data = self.GetTempTable + "DATA";
                // The data table must be filled before the ALTER statements, because they add
                // columns to it.
                daMakeReport.Insertdata_table(db, data, self.Params);

                // The ALTER adds selltype_order as VARCHAR(50). UpdateMainShowOrder then fills it
                // from selltype, with 3001 passed as the id argument. Field 3004's grouping
                // expression reads this column.
                db.Execute("ALTER TABLE " + data + " ADD selltype_order VARCHAR(50);", new { });
                daPublicReportFields.UpdateMainShowOrder(db, data, "selltype_order", "selltype", 3001, "", "", self.Params);
                // The same add-then-fill step runs for salestype_order, with 3010 passed as the id
                // argument. Field 999002 reads this column.
                db.Execute("ALTER TABLE " + data + " ADD salestype_order VARCHAR(50);", new { });
                daPublicReportFields.UpdateMainShowOrder(db, data, "salestype_order", "salestype", 3010, "", "", self.Params);
                // Only the FROM clause is returned. The aliases data_table, base_style and
                // base_merc_one must match the prefixes in the field expressions. Because both
                // joins are inner joins, any data row whose style_id or depot_id has no match in
                // the temporary tables drops out of the report.
                result.Data = string.Format(
@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id",
                    data, style, merco);
            }
            return result;
        }
    }
}
