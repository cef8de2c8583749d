/*
 * Serves the cutting-bill custom report with the same two-call layout. GetFields returns JSON
 * column definitions and masks the cost and settlement columns by permission. GetReportData builds
 * style, store and bill temp tables, adds two ordering columns to the bill table and returns a
 * FROM clause joining them. This report uses cutting labels for the date and quantity columns and
 * its own data-access class to fill the bill table. It ends with a shorter set of extra columns
 * that has no style comment or quantity-adjustment columns. The field expressions depend on the
 * aliases and the order columns that GetReportData produces.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 商品计划单裁床单自定义报表
    /// </summary>
    [ApiAttr("自定义报表商品裁床单")]
    public class BLPlanSkedReport : BaseBusiness
    {
        /// <summary>
        /// 获取商品裁床单自定义报表字段信息
        /// </summary>
        [ApiAttr("report.customplansked.fields.get", "获取商品裁床单自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            var result = new CloudDataEntity();
            var fieldsArray = new CustomReportFieldsArray();
            var blPubilcFields = new BLPublicReportFields();

            //成本价与结算价权限
            var reqParams = self.GetDbObject;
            // Each permission flag is read from the request object. A false value blanks only its
            // own three amount columns and leaves the other group unchanged.
            var addCost = reqParams.GetBoolean("byviewcost");
            var addPrice = reqParams.GetBoolean("byviewprice");

            //添加金额类汇总字段
            fieldsArray.AddRange(new[]
            {
                new CustomReportFields(3025, 0, "data_table.j_cost", "成本价", 60, EnumFieldSummany.不汇总, "", false, false, true, "", ""),
                new CustomReportFields(3030, 0, "data_table.jcsums", "成本金额", 60, EnumFieldSummany.求和, "", false, false, true, "", ""),
                new CustomReportFields(3036, 0, "data_table.st_jcsums", "款式成本金额", 80, EnumFieldSummany.求和,"", false, false, true, "", ""),

                new CustomReportFields(3028, 0, "data_table.s_price", "结算价", 60, EnumFieldSummany.不汇总, "", false, false, true, "", ""),
                new CustomReportFields(3029, 0, "data_table.discount", "折扣", 60, EnumFieldSummany.平均值, "", false, false, true, "", ""),
                new CustomReportFields(3033, 0, "data_table.spsums", "结算金额", 60, EnumFieldSummany.求和, "", false, false, true, "", "")
            });

            // Without cost permission, the cost price, cost amount and style cost amount columns
            // stay listed, but their value expression becomes null. Consumers still see the same
            // column ids. The masking must come after the AddRange above because it targets those
            // ids.
            if (!addCost)
            {
                fieldsArray.SetCalcField(3025, "null", "无成本价权限，显示为空");
                fieldsArray.SetCalcField(3030, "null", "无成本价权限，显示为空");
                fieldsArray.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }
            // The settlement price, discount and settlement amount columns are masked the same way
            // when settlement-price permission is missing.
            if (!addPrice)
            {
                fieldsArray.SetCalcField(3028, "null", "无结算价权限，显示为空");
                fieldsArray.SetCalcField(3029, "null", "无结算价权限，显示为空");
                fieldsArray.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }

            // The ids here skip the six amount columns added earlier. Descriptive columns use
            // their own column, or a MAX over an order column, as the seventh argument. The
            // bill-type column 3004 depends on the selltype_order column that GetReportData adds,
            // and the size column reads MAX(data_table.size_showorder).
            fieldsArray.AddRange(new[]
            {
                //添加单据属性字段
                new CustomReportFields(3001,0,"data_table.code","单据编号",165,EnumFieldSummany.不汇总, "data_table.code", true, true, false, "", ""),
                new CustomReportFields(3002,0,"data_table.bill","自编单号",165,EnumFieldSummany.不汇总, "data_table.bill", true, true, false, "", ""),
                new CustomReportFields(3003,0,"data_table.cz_code","参照单号",165,EnumFieldSummany.不汇总, "data_table.cz_code", true, true, false, "", ""),

                new CustomReportFields(3004,0,"data_table.selltype","单据类型",80,EnumFieldSummany.不汇总, "MAX(data_table.selltype_order),data_table.selltype", true, true, false, "", ""),
                new CustomReportFields(3005,0,"data_table.supplierid","供应商编号",90,EnumFieldSummany.不汇总, "data_table.supplierid", true, true, false, "", ""),
                new CustomReportFields(3006,0,"data_table.supplier_name","供应商名称",90,EnumFieldSummany.不汇总, "data_table.supplier_name", true, true, false, "", ""),
                                        
                new CustomReportFields(3007,0,"data_table.depotid","仓库编号",80,EnumFieldSummany.不汇总, "data_table.depotid", true, true, false, "", ""),
                new CustomReportFields(3008,0,"data_table.depot_name","仓库名称",80,EnumFieldSummany.不汇总, "data_table.depot_name", true, true, false, "", ""),

                new CustomReportFields(3009,0,"data_table.set_date","裁床日期",80,EnumFieldSummany.不汇总, "data_table.set_date", true, true, false, "", ""),
                new CustomReportFields(3010,0,"data_table.bill_commment","单据备注",119,EnumFieldSummany.不汇总, "data_table.bill_commment", true, true, false, "", ""),

                new CustomReportFields(3011,0,"data_table.cr_name","制单人",70,EnumFieldSummany.不汇总, "data_table.cr_name", true, true, false, "", ""),
                new CustomReportFields(3012,0,"data_table.cr_date","制单日期",80,EnumFieldSummany.不汇总, "data_table.cr_date", true, true, false, "", ""),
                new CustomReportFields(3013,0,"data_table.chk_name","审核人",70,EnumFieldSummany.不汇总, "data_table.chk_name", true, true, false, "", ""),
                new CustomReportFields(3014,0,"data_table.chk_date","审核日期",80,EnumFieldSummany.不汇总, "data_table.chk_date", true, true, false, "", ""),
                new CustomReportFields(3015,0,"data_table.sure_name","登账人",70,EnumFieldSummany.不汇总, "data_table.sure_name", true, true, false, "", ""),
                new CustomReportFields(3016,0,"data_table.sure_date","登账日期",80,EnumFieldSummany.不汇总, "data_table.sure_date", true, true, false, "", ""),

                //款式颜色尺码相关字段
                new CustomReportFields(3017,0,"data_table.clothingid","款号",80,EnumFieldSummany.不汇总, "data_table.clothingid", true, true, false, "", ""),
                new CustomReportFields(3018,0,"data_table.styleid","款式编码",80,EnumFieldSummany.不汇总, "data_table.styleid", true, true, false, "", ""),
                new CustomReportFields(3019,0,"data_table.style_name","款式名称",80,EnumFieldSummany.不汇总, "data_table.style_name", true, true, false, "", ""),
                new CustomReportFields(3020,0,"data_table.style_help","款式助记码",90,EnumFieldSummany.不汇总, "data_table.style_help", true, true, false, "", ""),
                new CustomReportFields(3021,0,"data_table.colorid","颜色编号",80,EnumFieldSummany.不汇总, "data_table.colorid", true, true, false, "", ""),
                new CustomReportFields(3022,0,"data_table.colorname","颜色名称",80,EnumFieldSummany.不汇总, "data_table.colorname", true, true, false, "", ""),
                new CustomReportFields(3023,0,"data_table.sizeid","款式尺码",80,EnumFieldSummany.不汇总, "MAX(data_table.size_showorder)", true, true, false, "", ""),

                //数量/单价/金额字段
                new CustomReportFields(3024,0,"data_table.nums","裁床数量",80,EnumFieldSummany.求和, "", false, false, true, "", ""),

                new CustomReportFields(3026,0,"data_table.j_price","原价",60,EnumFieldSummany.不汇总, "", false, false, true, "", ""),
                new CustomReportFields(3027,0,"data_table.x_price","现价",60,EnumFieldSummany.不汇总, "", false, false, true, "", ""),
                new CustomReportFields(3031,0,"data_table.jpsums","原价金额",80,EnumFieldSummany.求和, "", false, false, true, "", ""),
                new CustomReportFields(3032,0,"data_table.xpsums","现价金额",80,EnumFieldSummany.求和, "", false, false, true, "", ""),
                new CustomReportFields(3034,0,"data_table.st_xpsums","款式现价金额",100,EnumFieldSummany.求和, "", false, false, true, "", ""),
                new CustomReportFields(3035,0,"data_table.st_jpsums","款式原价金额",100,EnumFieldSummany.求和, "", false, false, true, "", ""),
            });

            //添加部门对应的动态自定义字段
            fieldsArray.AddRange(blPubilcFields.GetDepotFields());

            //添加款式对应的动态自定义字段
            fieldsArray.AddRange(blPubilcFields.GetStyleFields(addCost));
            // The second depot and style field sets come after the first ones. This style set is
            // driven by the user type and system parameters rather than the cost flag.
            fieldsArray.AddRange(blPubilcFields.GetDepotFields2());
            fieldsArray.AddRange(blPubilcFields.GetStyleFields2(self.UserType, self.SystemParams));

            //添加其它一些字段
            fieldsArray.AddRange(new[]
            {
                new CustomReportFields(999001, 0, "data_table.oldclothing", "旧货号",120,EnumFieldSummany.不汇总, "data_table.oldclothing", true, true, false, "", ""),

                new CustomReportFields(999002,0,"data_table.salestype","销售类型",120,EnumFieldSummany.不汇总, "MAX(data_table.salestype_order),data_table.salestype", true, true, false, "", "")
            });

            // The complete array is serialized into result.Data, including masked and dynamically
            // added columns.
            result.Data = JsonHelper.ModelToJson<CustomReportFieldsArray>(fieldsArray);
            return result;
        }
        /// <summary>
        /// 获取自定义报表数据
        /// </summary>
        [ApiAttr("report.customplansked.data.get", "获取商品裁床单自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            var result = new CloudDataEntity();
            // Every temp table is built through this single report connection, which is disposed
            // once the FROM clause has been formatted.
            using (DbReport dbReport = self.GetDbReport())
            {
                var daPublicReportFields = new DAPublicReportFields();
                var daPlanSkedReport = new RENVAREX.Report.DataAccess.DAPlanSkedReport();

                //创建款式临时表
                var tempTable_Style = self.GetTempTable + "STYLE";
                // The style table name is the request's temp-table prefix plus STYLE, and the
                // store and bill tables below use the same prefix.
                daPublicReportFields.Insertbase_style(dbReport, tempTable_Style, self.Params);
                //创建门店维度1临时表
                var tempTable_MercO = self.GetTempTable + "MERCO";
                daPublicReportFields.Insertbase_merc_one(dbReport, tempTable_MercO, self.Params);

                //创建单据临时表
                var tempTable_Data = self.GetTempTable + "DATA";
                // The bill rows are loaded by the cutting-bill data-access class using the request
                // parameters. This table must exist before the ALTER statements that follow.
                daPlanSkedReport.Insertdata_table(dbReport, tempTable_Data, self.Params);

                //添加[单据类型Order]字段
                dbReport.Execute(@"ALTER TABLE " + tempTable_Data + " ADD selltype_order VARCHAR(50);", new { });
                // The column has to be added before UpdateMainShowOrder writes into it. Without
                // it, the 3004 expression that reads selltype_order would have nothing to read.
                daPublicReportFields.UpdateMainShowOrder(dbReport, tempTable_Data, "selltype_order", "selltype", 3001, "", "", self.Params);

                //添加[销售类型Order]字段
                dbReport.Execute(@"ALTER TABLE " + tempTable_Data + " ADD salestype_order VARCHAR(50);", new { });
                // The same add-then-fill pattern is used for salestype_order, which column 999002
                // reads. The code passes 3010 here and 3001 in the previous call.
                daPublicReportFields.UpdateMainShowOrder(dbReport, tempTable_Data, "salestype_order", "salestype", 3010, "", "", self.Params);

                // Only the FROM clause is returned, and its aliases match the data_table prefix
                // used by every field definition. Because both joins are inner, bill rows without
                // a matching style or store row are excluded.
                result.Data = string.Format(
                    @"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id",
                    tempTable_Data, tempTable_Style, tempTable_MercO);
            }
            return result;
        }
    }
}
