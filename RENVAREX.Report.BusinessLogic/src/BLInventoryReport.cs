/*
 * Serves the inventory-count custom report. RegisterReport packages the field catalogue together
 * with the report's permissions and query method name. GetFields builds that catalogue, blanking
 * cost columns when byviewcost is false and settlement-price columns when byviewprice is false,
 * and adds counted and difference quantities alongside the document and style columns.
 * GetReportData fills temporary tables and returns the FROM clause that the catalogue's
 * expressions run against. Unlike the warehousing report, no ordering columns are added to the
 * data table, and field 3004 uses data_table.selltype directly.
 */
using System.Data;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 盘点单报表
    /// </summary>
    [ApiAttr("自定义报表盘点单")]
    public class BLInventoryReport : BaseBusiness
    {
        #region  RegisterReport
        /// <summary>
        /// 返回自定义报表要求注册的信息
        /// </summary>
        /// <returns></returns>

        [ApiAttr("report.customoutinventory.item.register", "注册退货收货自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            // Registration calls GetFields, so it reads the same permission flags and returns the
            // same catalogue.
            CloudDataEntity CloudDataEntity = new CloudDataEntity();
            DefineReportRegister drr = new DefineReportRegister();
            drr.AddPower(EnumDefinePower.可增加);
            drr.AddPower(EnumDefinePower.可删除);
            drr.AddPower(EnumDefinePower.只读模式);
            // report_query names GetReportData as the method that supplies this report's data
            // source.
            drr.report_query = "GetReportData";

            // Data holds the serialized CloudDataEntity from GetFields, whose own Data is already
            // JSON, so the field list is JSON nested inside JSON. MessageInfo carries the
            // registration settings.
            CloudDataEntity.Data = JsonHelper.ModelToJson<CloudDataEntity>(this.GetFields());
            CloudDataEntity.MessageInfo = JsonHelper.ModelToJson<DefineReportRegister>(drr);

            return CloudDataEntity;
        }
        #endregion

        #region  GetFields
        /// <summary>
        /// 返回自定义报表字段
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.custominventoryfields.get", "获取盘点单自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            CloudDataEntity jsonEntity = new CloudDataEntity();
            CustomReportFieldsArray listReportFields = new CustomReportFieldsArray();
            BLPublicReportFields blPublicReportFields = new BLPublicReportFields();

            DbObject dbObject = this.self.GetDbObject;

            // Both flags come from the session's DbObject. bycost blanks the three cost columns
            // below and is also passed to GetStyleFields.
            bool bycost = dbObject.GetBoolean("byviewcost");
            bool bystprice = dbObject.GetBoolean("byviewprice");

            // The cost and settlement columns come first so that the permission checks can address
            // them by id. Here the style cost amount is id 3037, and 3036 is used later for the
            // style original-price amount.
            listReportFields.AddRange(
                new CustomReportFields(3025, 0, "data_table.j_cost", "成本价", 60, EnumFieldSummany.完整),
                new CustomReportFields(3030, 0, "data_table.jcsums", "成本金额", 60, EnumFieldSummany.求和),
                new CustomReportFields(3037, 0, "data_table.st_jcsums", "款式成本金额", 80, EnumFieldSummany.求和),
                new CustomReportFields(3028, 0, "data_table.s_price", "结算价", 60, EnumFieldSummany.完整),
                new CustomReportFields(3029, 0, "data_table.discount", "折扣", 60, EnumFieldSummany.平均),
                new CustomReportFields(3033, 0, "data_table.spsums", "结算金额", 60, EnumFieldSummany.求和)                
                );
            //根据权限设置字段是否可计算
            if (!bycost)
            {
                // Without cost permission, 3025, 3030 and 3037 get the SQL text null with a note
                // that they show empty. For example, bycost false and bystprice false blanks six
                // columns, leaving original and current prices as the only visible price figures.
                listReportFields.SetCalcField(3025, "null", "无成本价权限，显示为空");
                listReportFields.SetCalcField(3030, "null", "无成本价权限，显示为空");
                listReportFields.SetCalcField(3037, "null", "无成本价权限，显示为空");
            }
            if (!bystprice)
            {
                // The settlement price, discount and settlement amount group follows the price
                // flag on its own.
                listReportFields.SetCalcField(3028, "null", "无结算价权限，显示为空");
                listReportFields.SetCalcField(3029, "null", "无结算价权限，显示为空");
                listReportFields.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }
            // These are the document, shop, style and quantity columns. 3024 sums the counted
            // quantity, 3038 sums the difference quantity and 3034 sums the difference amount at
            // current price. Field 3004 groups on plain data_table.selltype because this report
            // adds no ordering column, while 3023 uses MAX(data_table.size_showorder).
            listReportFields.AddRange(
                new CustomReportFields(3001, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.完整, "data_table.code", true, true, false),
                new CustomReportFields(3002, 0, "data_table.bill", "自编单号", 165, EnumFieldSummany.完整, "data_table.bill", true, true, false),
                new CustomReportFields(3003, 0, "data_table.cz_code", "参照单号", 165, EnumFieldSummany.完整, "data_table.cz_code", true, true, false),
                new CustomReportFields(3004, 0, "data_table.selltype", "单据类型", 70, EnumFieldSummany.完整, "data_table.selltype", true, true, false),
                new CustomReportFields(3007, 0, "data_table.depotid", "盘点店铺编号", 100, EnumFieldSummany.完整, "data_table.depotid", true, true, false),
                new CustomReportFields(3008, 0, "data_table.depot_name", "盘点店铺名称", 100, EnumFieldSummany.完整, "data_table.depot_name", true, true, false),
                new CustomReportFields(3009, 0, "data_table.set_date", "盘点日期", 75, EnumFieldSummany.完整, "data_table.set_date", true, true, false),
                new CustomReportFields(3010, 0, "data_table.bill_commment", "单据备注", 119, EnumFieldSummany.完整, "data_table.bill_commment", true, true, false),
                new CustomReportFields(3011, 0, "data_table.cr_name", "制单人", 60, EnumFieldSummany.完整, "data_table.cr_name", true, true, false),
                new CustomReportFields(3012, 0, "data_table.cr_date", "制单日期", 75, EnumFieldSummany.完整, "data_table.cr_date", true, true, false),
                new CustomReportFields(3013, 0, "data_table.chk_name", "审核人", 60, EnumFieldSummany.完整, "data_table.chk_name", true, true, false),
                new CustomReportFields(3014, 0, "data_table.chk_date", "审核日期", 75, EnumFieldSummany.完整, "data_table.chk_date", true, true, false),
                new CustomReportFields(3015, 0, "data_table.sure_name", "登账人", 60, EnumFieldSummany.完整, "data_table.sure_name", true, true, false),
                new CustomReportFields(3016, 0, "data_table.sure_date", "登账日期", 75, EnumFieldSummany.完整, "data_table.sure_date", true, true, false),
                new CustomReportFields(3017, 0, "data_table.clothingid", "款号", 100, EnumFieldSummany.完整, "data_table.clothingid", true, true, false),
                new CustomReportFields(3018, 0, "data_table.styleid", "款式编码", 80, EnumFieldSummany.完整, "data_table.styleid", true, true, false),
                new CustomReportFields(3019, 0, "data_table.style_name", "款式名称", 90, EnumFieldSummany.完整, "data_table.style_name", true, true, false),
                new CustomReportFields(3020, 0, "data_table.style_help", "款式助记码", 90, EnumFieldSummany.完整, "data_table.style_help", true, true, false),
                new CustomReportFields(3021, 0, "data_table.colorid", "颜色编号", 60, EnumFieldSummany.完整, "data_table.colorid", true, true, false),
                new CustomReportFields(3022, 0, "data_table.colorname", "颜色名称", 60, EnumFieldSummany.完整, "data_table.colorname", true, true, false),
                new CustomReportFields(3023, 0, "data_table.sizeid", "款式尺码", 40, EnumFieldSummany.完整, "MAX(data_table.size_showorder)", true, true, false),
                new CustomReportFields(3024, 0, "data_table.nums", "盘点数量", 60, EnumFieldSummany.求和),
                new CustomReportFields(3038, 0, "data_table.dnums", "差异数量", 60, EnumFieldSummany.求和),
                new CustomReportFields(3026, 0, "data_table.j_price", "原价", 60, EnumFieldSummany.完整),
                new CustomReportFields(3027, 0, "data_table.x_price", "现价", 60, EnumFieldSummany.完整),
                new CustomReportFields(3031, 0, "data_table.jpsums", "原价金额", 60, EnumFieldSummany.求和),
                new CustomReportFields(3032, 0, "data_table.xpsums", "现价金额", 60, EnumFieldSummany.求和),
                new CustomReportFields(3034, 0, "data_table.cyxpsums", "差异现价金额", 100, EnumFieldSummany.求和),
                new CustomReportFields(3035, 0, "data_table.st_xpsums", "款式现价金额", 100, EnumFieldSummany.求和),
                new CustomReportFields(3036, 0, "data_table.st_jpsums", "款式原价金额", 100, EnumFieldSummany.求和)
                );
            // Shared depot and style columns follow. The first style set is built with the cost
            // flag, and the second with the session's user type and system parameters.
            listReportFields.AddRange(blPublicReportFields.GetDepotFields());
            listReportFields.AddRange(blPublicReportFields.GetStyleFields(bycost));
            listReportFields.AddRange(blPublicReportFields.GetDepotFields2());
            listReportFields.AddRange(blPublicReportFields.GetStyleFields2(this.self.UserType, this.self.SystemParams));

            // One extra column, 999001, the old article number, which the warehousing report also
            // defines under the same id.
            listReportFields.AddRange(
                new CustomReportFields(999001, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.完整, "data_table.oldclothing", true, true, false)
                );

            // The catalogue, including any blanked fields, is returned as a JSON string in Data.
            jsonEntity.Data = JsonHelper.ModelToJson<CustomReportFieldsArray>(listReportFields);
            return jsonEntity;
        }

        #endregion

        #region GetReportData
        /// <summary>
        /// 返回自定义报表数据
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.custominventory.data.get", "获取盘点单自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity jsonEntity = new CloudDataEntity();
            // The connection is disposed once the tables are filled and the clause is built. Only
            // the SQL text leaves this method.
            using (DbReport db = this.self.GetDbReport())
            {
                DAPublicReportFields daPublicReportFields = new DAPublicReportFields();
                DAInventoryReport thisClass = new DAInventoryReport();

                // Table names combine the session's GetTempTable value with fixed suffixes, so the
                // clause below can refer to them by name.
                string base_style_table = this.self.GetTempTable + "STYLE";
                daPublicReportFields.Insertbase_style(db, base_style_table, this.self.Params);

                string base_merc_one_table = this.self.GetTempTable + "MERCO";
                daPublicReportFields.Insertbase_merc_one(db, base_merc_one_table, this.self.Params);

                string data_table = this.self.GetTempTable + "DATA";
                // DAInventoryReport fills the data table from the request Params, and the clause
                // is built straight after with no extra columns added.
                thisClass.Insertdata_table(db, data_table, this.self.Params);
                // The inner joins drop data rows whose style_id or depot_id has no match in the
                // style or depot table. The aliases must match the data_table, base_style and
                // base_merc_one prefixes in the field expressions.
                jsonEntity.Data = string.Format(
                    @"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id"
                    , data_table, base_style_table, base_merc_one_table);
            }

            return jsonEntity;
        }
        #endregion
    }
}
