/*
 * Defines a custom warehouse stocktake detail report in three steps: registering it, defining its
 * columns, and preparing its data. RegisterReport sends the column list from GetFields along with
 * a registration record that grants distribution and retail access and names GetReportData as its
 * query. GetFields reads the caller's cost and price viewing flags from the shared DB object,
 * builds the column list, and turns restricted money columns into null expressions. GetReportData
 * fills temporary tables for styles, merchandise, depots and report rows, adds sort-order columns
 * for two dictionary fields, and returns a FROM clause that joins them under the aliases the
 * column expressions use.
 */
using System.Collections.Generic;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using Cloud.Public;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    [ApiAttr("报表管理-自定义报表-仓库盘点明细查询")]
    public class BLWarehouseInventoryDetailsReport : BaseBusiness
    {
        /// <remarks>
        ///注册报表<br/>
        /// </remarks>
        [ApiAttr("report.business.warehouseinventorydetails.register", "注册仓库盘点明细查询报表")]
        public CloudDataEntity RegisterReport()
        {
            // The column definitions go in Data and the registration record goes in MessageInfo,
            // each serialized to JSON.
            CloudDataEntity json = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            register.AddPower(EnumDefinePower.distribution);
            register.AddPower(EnumDefinePower.retail);
            // This string matches the name of GetReportData below, so keep the two in step if
            // either is renamed.
            register.report_query = "GetReportData";

            //查字段
            json.Data = JsonHelper.ModelToJson(GetFields());
            //注册
            json.MessageInfo = JsonHelper.ModelToJson(register);
            return json;
        }


        /// <summary>
        /// Builds the report's column list, each entry carrying an ID, SQL expression, caption,
        /// width and summary rule, and hides money columns the caller may not see.
        /// </summary>
        public CustomReportFieldsArray GetFields()
        {
            CustomReportFieldsArray arr = new CustomReportFieldsArray();
            //获取自定义字段
            BLPublicReportFields blPublicReportFields = new BLPublicReportFields();
            // The byviewcost and byviewprice flags read from this object decide which money
            // columns are masked below and which style fields the shared helper returns.
            DbObject json = self.GetDbObject;

            //款式权限
            bool viewcost = json.GetBoolean("byviewcost");
            bool viewprice = json.GetBoolean("byviewprice");

            //报表字段查询
            List<CustomReportFields> listFields = arr;
            // The cost and price columns are added first, in one batch, before the masking blocks
            // below that refer to their IDs; in this method, descriptive columns such as codes,
            // names and dates pass a sort expression with flags true, true, false, while quantity
            // and amount columns mostly pass an empty one with false, false, true.
            listFields.AddRange(new CustomReportFields[]
            {
                //统计型因子始终统计
                new CustomReportFields(2000001,(int)EnumCustomField.FIELD,"data_table.jcsums","款式实际成本金额",120,
                    EnumFieldSummany.SUM,"",false,false,true,"",""),
                new CustomReportFields(2000002,(int)EnumCustomField.FIELD,"data_table.hcsums","款式计划成本金额",120,
                    EnumFieldSummany.SUM,"",false,false,true,"",""),

                new CustomReportFields(99999001,(int)EnumCustomField.FIELD,"data_table.sty_j_cost","差异款式实际成本价",125,
                    EnumFieldSummany.SUM,"",false,false,true,"",""),
                new CustomReportFields(99999002,(int)EnumCustomField.FIELD,"data_table.sty_h_cost","差异款式计划成本价",125,
                    EnumFieldSummany.SUM,"",false,false,true,"",""),
                new CustomReportFields(99999003,(int)EnumCustomField.FIELD,"data_table.sty_cyjcsums","差异款式实际成本金额",144,
                    EnumFieldSummany.SUM,"",false,false,true,"",""),
                new CustomReportFields(99999004,(int)EnumCustomField.FIELD,"data_table.sty_cyhcsums","差异款式计划成本金额",144,
                    EnumFieldSummany.SUM,"",false,false,true,"",""),

                new CustomReportFields(1000013,(int)EnumCustomField.FIELD,"data_table.discount","折扣",60,
                    EnumFieldSummany.AVERAGE,"",false,false,true,"",""),
                new CustomReportFields(1000014,(int)EnumCustomField.FIELD,"data_table.s_price","结算价",60,
                    EnumFieldSummany.AVERAGE,"",false,false,true,"",""),
                new CustomReportFields(1000015,(int)EnumCustomField.FIELD,"data_table.spsums","结算金额",60,
                    EnumFieldSummany.SUM,"",false,false,true,"",""),
                new CustomReportFields(1000016,(int)EnumCustomField.FIELD,"data_table.two_discount","两位折扣",60,
                    EnumFieldSummany.AVERAGE,"",false,false,true,"","")
            });
            //无权限处理--显示为空
            if (!viewcost)
            {
                // SetCalcField swaps the column's expression for the literal null, so the column
                // keeps its caption but its cells stay empty; for example, a user without cost
                // rights still sees the 款式实际成本金额 heading with blank values.
                arr.SetCalcField(2000001, "null", "无成本价权限，显示为空");
                arr.SetCalcField(2000002, "null", "无成本价权限，显示为空");

                // The four style-level difference columns (IDs 99999001 to 99999004) fall under
                // the same cost permission as the two totals above.
                arr.SetCalcField(99999001, "null", "无成本价权限，显示为空");
                arr.SetCalcField(99999002, "null", "无成本价权限，显示为空");
                arr.SetCalcField(99999003, "null", "无成本价权限，显示为空");
                arr.SetCalcField(99999004, "null", "无成本价权限，显示为空");
            }
            // Only the four discount and settlement columns (IDs 1000013 to 1000016) are masked
            // for users without price rights; columns added after this point are not passed
            // through either block.
            if (!viewprice)
            {
                arr.SetCalcField(1000013, "null", "无结算价权限，显示为空");
                arr.SetCalcField(1000014, "null", "无结算价权限，显示为空");
                arr.SetCalcField(1000015, "null", "无结算价权限，显示为空");
                arr.SetCalcField(1000016, "null", "无结算价权限，显示为空");
            }
            
            // Grouping columns sort by their own value through the second expression, and the IDs
            // continue from 1000001 while the masked batch above reuses 1000013 to 1000016.
            listFields.Add(new CustomReportFields(1000001,(int)EnumCustomField.FIELD,"data_table.order_code","单据编号",160,
                    EnumFieldSummany.MAX,"data_table.order_code",true,true,false,"",""));
            listFields.Add(new CustomReportFields(1000002, (int)EnumCustomField.FIELD, "data_table.styleid", "款式编码", 80,
                EnumFieldSummany.MAX, "data_table.styleid", true, true, false, "", ""));
            listFields.Add(new CustomReportFields(1000003, (int)EnumCustomField.FIELD, "data_table.style_name", "款式名称", 80,
                EnumFieldSummany.MAX, "data_table.style_name", true, true, false, "", ""));
            listFields.Add(new CustomReportFields(1000004, (int)EnumCustomField.FIELD, "data_table.colorid", "颜色编码", 80,
                EnumFieldSummany.MAX, "data_table.colorid", true, true, false, "", ""));
            listFields.Add(new CustomReportFields(1000005, (int)EnumCustomField.FIELD, "data_table.color_name", "颜色名称", 80,
                EnumFieldSummany.MAX, "data_table.color_name", true, true, false, "", ""));
            // Sizes sort by MAX(size_order) rather than by the size code text, so they appear in
            // the size sequence order held in the data table.
            listFields.Add(new CustomReportFields(1000006, (int)EnumCustomField.FIELD, "data_table.sizeid", "款式尺码", 80,
                EnumFieldSummany.MAX, "MAX(data_table.size_order)", true, true, false, "", ""));

            listFields.Add(new CustomReportFields(1000007, (int)EnumCustomField.FIELD, "data_table.clothing_code", "款号", 80,
                EnumFieldSummany.MAX, "data_table.clothing_code", true, true, false, "", ""));

            // Stocktake quantity, stock quantity and difference quantity are summed when rows are
            // grouped.
            listFields.Add(new CustomReportFields(1000008, (int)EnumCustomField.FIELD, "data_table.pd_nums", "盘点数量", 100,
                EnumFieldSummany.SUM, "", false, false, true, "", ""));

            listFields.Add(new CustomReportFields(1000009, (int)EnumCustomField.FIELD, "data_table.kc_nums", "库存数量", 100,
                EnumFieldSummany.SUM, "", false, false, true, "", ""));
            listFields.Add(new CustomReportFields(1000010, (int)EnumCustomField.FIELD, "data_table.cynums", "差异数量", 100,
                EnumFieldSummany.SUM, "", false, false, true, "", ""));
            listFields.Add(new CustomReportFields(1000011, (int)EnumCustomField.FIELD, "data_table.cysums", "差异金额", 60,
                EnumFieldSummany.SUM, "", false, false, true, "", ""));
            // Current price is averaged instead of summed, the same as discount and settlement
            // price above.
            listFields.Add(new CustomReportFields(1000012, (int)EnumCustomField.FIELD, "data_table.x_price", "现价", 60,
                EnumFieldSummany.AVERAGE, "", false, false, true, "", ""));

            listFields.Add(new CustomReportFields(1000017, (int)EnumCustomField.FIELD, "data_table.style_help", "款式助记码", 80,
                EnumFieldSummany.MAX, "data_table.style_help", true, true, false, "", ""));
            
            // The base_depot prefix only resolves because GetReportData joins the depot temp table
            // under that alias.
            listFields.Add(new CustomReportFields(1000018, (int)EnumCustomField.FIELD, "base_depot.depot_depotid", "店铺编码", 80,
                EnumFieldSummany.MAX, "base_depot.depot_depotid", true, true, false, "", ""));
            listFields.Add(new CustomReportFields(1000019, (int)EnumCustomField.FIELD, "base_depot.depot_s_name", "店铺名称", 80,
                EnumFieldSummany.MAX, "base_depot.depot_s_name", true, true, false, "", ""));


            // The sort expression reads selltype_order, a column that exists only after
            // GetReportData adds and fills it, then falls back to the type text itself.
            listFields.Add(new CustomReportFields(1000020, (int)EnumCustomField.FIELD, "data_table.selltype", "单据类型", 80,
                EnumFieldSummany.MAX, "MAX(data_table.selltype_order),data_table.selltype", true, true, false, "", ""));
            // The same applies to salestype_order, which GetReportData adds next to
            // selltype_order.
            listFields.Add(new CustomReportFields(1000021, (int)EnumCustomField.FIELD, "data_table.salestype", "销售类型", 80,
                EnumFieldSummany.MAX, "MAX(data_table.salestype_order),data_table.salestype", true, true, false, "", ""));
            
            listFields.Add(new CustomReportFields(1000022, (int)EnumCustomField.FIELD, "data_table.cr_name", "创建人", 80,
                EnumFieldSummany.MAX, "data_table.cr_name", true, true, false, "", ""));
            listFields.Add(new CustomReportFields(1000023, (int)EnumCustomField.FIELD, "data_table.cr_date", "创建日期", 80,
                EnumFieldSummany.MAX, "data_table.cr_date", true, true, false, "", ""));
            listFields.Add(new CustomReportFields(1000024, (int)EnumCustomField.FIELD, "data_table.chk_name", "审核人", 80,
                EnumFieldSummany.MAX, "data_table.chk_name", true, true, false, "", ""));
            listFields.Add(new CustomReportFields(1000025, (int)EnumCustomField.FIELD, "data_table.chk_date", "审核日期", 80,
                EnumFieldSummany.MAX, "data_table.chk_date", true, true, false, "", ""));
            listFields.Add(new CustomReportFields(1000026, (int)EnumCustomField.FIELD, "data_table.sure_name", "登账人", 80,
                EnumFieldSummany.MAX, "data_table.sure_name", true, true, false, "", ""));
            listFields.Add(new CustomReportFields(1000027, (int)EnumCustomField.FIELD, "data_table.sure_date", "登账日期", 80,
                EnumFieldSummany.MAX, "data_table.sure_date", true, true, false, "", ""));

            listFields.Add(new CustomReportFields(1000028, (int)EnumCustomField.FIELD, "data_table.type_name", "盘点类型", 92,
                EnumFieldSummany.MAX, "data_table.type_name", true, true, false, "", ""));

            // Original price is grouped with MAX and the grouping flags, while its amount column
            // below is summed.
            listFields.Add(new CustomReportFields(1000029, (int)EnumCustomField.FIELD, "data_table.j_price", "原价", 92,
                EnumFieldSummany.MAX, "data_table.j_price", true, true, false, "", ""));
            listFields.Add(new CustomReportFields(1000030, (int)EnumCustomField.FIELD, "data_table.jpricesums", "原价金额", 92,
                EnumFieldSummany.SUM, "data_table.jpricesums", false, false, true, "", ""));

            listFields.Add(new CustomReportFields(1000031, (int)EnumCustomField.FIELD, "data_table.styjsums", "款式原价金额", 92,
                EnumFieldSummany.SUM, "data_table.styjsums", false, false, true, "", ""));

            listFields.Add(new CustomReportFields(1000032, (int)EnumCustomField.FIELD, "data_table.comment", "备注", 160,
                EnumFieldSummany.MAX, "data_table.comment", false, false, true, "", ""));

            // The posting time column has its own sort expression, unlike the posting date column
            // above it.
            listFields.Add(new CustomReportFields(1000033, (int)EnumCustomField.FIELD, "data_table.sure_datetime", "登账时间", 140,
                EnumFieldSummany.MAX, "data_table.sure_datetime", true, true, false, "", ""));

            //店铺
            listFields.AddRange(blPublicReportFields.GetDepotFields());
            //款式
            listFields.AddRange(blPublicReportFields.GetStyleFields(viewcost));

            listFields.AddRange(blPublicReportFields.GetDepotFields2());
            // The second style set depends on the user type and system parameters of the current
            // session.
            listFields.AddRange(blPublicReportFields.GetStyleFields2(self.UserType, self.SystemParams));

            // The old-number column is appended last, after all shared helper fields.
            listFields.AddRange(new CustomReportFields[]{
                new CustomReportFields(99999005,(int)EnumCustomField.FIELD,"data_table.oldclothing","旧货号",120,
                    EnumFieldSummany.MAX,"data_table.oldclothing",true,true,false,"","")
            });

            return arr;
        }

        /// <summary>
        /// Builds the temporary tables for one request and returns the FROM clause that the column
        /// expressions from GetFields are evaluated against.
        /// </summary>
        public CloudDataEntity GetReportData()
        {
            // All temp tables share the session prefix from GetTempTable plus a fixed suffix, so
            // the four names below differ only by suffix.
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity json = new CloudDataEntity();
                DAPublicReportFields dareportfields = new DAPublicReportFields();
                DAWarehouseInventoryDetailsReport daPD = new DAWarehouseInventoryDetailsReport();

                //款式资料
                string tableStyle = self.GetTempTable + "STYLE";
                // Each Insert call fills its table from the request parameters in self.Params.
                dareportfields.Insertbase_style(db, tableStyle, self.Params);

                //商品资料
                string tableMerc = self.GetTempTable + "MERCO";
                dareportfields.Insertbase_merc_one(db, tableMerc, self.Params);

                //店铺资料
                string tableDepot = self.GetTempTable + "DEPOT";
                dareportfields.Insertbase_depot(db, tableDepot, self.Params);

                DbArray arr = self.GetDbArray;
                string tableData = self.GetTempTable + "DATA";

                // GetData writes the report rows into tableData; the dictionary steps below alter
                // that table, so they must run after it.
                daPD.GetData(db, tableData, self.Params, arr);

                #region 字典查询
                // Adds the column that the 单据类型 sort expression in GetFields refers to, then fills
                // it through UpdateMainShowOrder from the selltype value.
                db.Execute("ALTER TABLE " + tableData + " ADD selltype_order VARCHAR(50);", new { });
                dareportfields.UpdateMainShowOrder(db, tableData, "selltype_order", "selltype", 3005, "", "", self.Params);

                // Same pattern for the 销售类型 sort column, using a different dictionary ID.
                db.Execute("ALTER TABLE " + tableData + " ADD salestype_order VARCHAR(50);", new { });
                dareportfields.UpdateMainShowOrder(db, tableData, "salestype_order", "salestype", 3010, "", "", self.Params);

                #endregion

                // The aliases data_table, base_style, base_merc_one and base_depot must match the
                // prefixes used in GetFields; because the joins are inner joins, a data row with
                // no matching style or depot row is left out of the report.
                json.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id
                  inner join {3} AS base_depot on base_depot.id=data_table.depot_id",
                    tableData, tableStyle, tableMerc, tableDepot);

                return json;
            }
        }
    }
}
