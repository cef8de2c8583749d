/*
 * Serves the two calls of a custom report on transfer notices between warehouses and stores.
 * GetFields returns, as JSON, the list of columns a user may pick, with cost and settlement
 * columns blanked when the caller lacks the matching permission. GetReportData fills three
 * temporary tables and returns only the FROM clause that those columns are read through. The two
 * methods depend on each other by name. Every field expression uses the alias data_table, which
 * GetReportData gives to the DATA table, and the sort expressions of the selltype and salestype
 * fields read selltype_order and salestype_order, columns that exist only because GetReportData
 * adds them.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 自定义报表仓店调拨通知
    /// </summary>
    [ApiAttr("自定义报表仓店调拨通知")]
    public class BLMovePlanReport : BaseBusiness
    {
        #region ApiProduct.report.custommoveplan.fields.get获取仓店调拨通知自定义报表字段
        /// <summary>
        /// 获取仓店调拨通知自定义报表字段
        /// </summary>      
        [ApiAttr("report.custommoveplan.fields.get", "获取仓店调拨通知自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            // Only Data is set on the result, and it is set at the end to the serialized field
            // list.
            CloudDataEntity result = new CloudDataEntity();

            // Fields are appended in blocks. The permission-sensitive block goes in first, so the
            // checks below can rewrite those entries before the rest of the list is added.
            var fieldsList = new CustomReportFieldsArray();
            BLPublicReportFields reportFields = new BLPublicReportFields();

            // The two permission flags come from the current context's database object. byViewCost
            // is also passed to GetStyleFields further down, so the shared style columns follow
            // the same cost rule.
            var para = self.GetDbObject;
            bool byViewCost = para.GetBoolean("byviewcost");
            bool byViewPrice = para.GetBoolean("byviewprice");

            // Every field in this block has an empty grouping expression and flags
            // false,false,true, the same pattern used for the quantity and amount fields below.
            // Unit prices are summarized with Avg and amounts with Sum.
            fieldsList.AddRange(new CustomReportFields[] {
                 
                 new CustomReportFields(3025, 0, "data_table.j_cost","成本价",60, EnumFieldSummany.Avg, "", false,false, true,"",""),//隐藏项
                 new CustomReportFields(3030, 0, "data_table.jcsums","成本金额",60, EnumFieldSummany.Sum, "", false,false, true,"",""),//隐藏项
                 new CustomReportFields(3036, 0, "data_table.st_jcsums","款式成本金额",80, EnumFieldSummany.Sum, "", false,false, true,"",""),//隐藏项
                 new CustomReportFields(3028, 0, "data_table.s_price","结算价",60, EnumFieldSummany.Avg, "", false,false, true,"",""),//隐藏项
                 new CustomReportFields(3033, 0, "data_table.spsums","结算金额",60, EnumFieldSummany.Sum, "", false,false, true,"","")//隐藏项
            });
            // Without cost permission, ids 3025, 3030 and 3036 each get the calculated value
            // "null" and a note. The columns stay in the list but carry no cost figures.
            if (!byViewCost) //显示商品档案参考成本（采购价,成本价）
            {
                fieldsList.SetCalcField(3025, "null", "无成本价权限，显示为空");
                fieldsList.SetCalcField(3030, "null", "无成本价权限，显示为空");
                fieldsList.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }
            // Without price permission, only the settlement price 3028 and settlement amount 3033
            // are blanked. Discount 3029 and the original and current price fields are left
            // untouched.
            if (!byViewPrice) //显示商品档案参考价格（吊牌价，现价，专柜价）
            {
                fieldsList.SetCalcField(3028, "null", "无结算价权限，显示为空");
                fieldsList.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }

            // Descriptive fields carry a grouping expression and flags true,true,false. Most group
            // on their own column. 3004 groups on MAX(data_table.selltype_order) followed by
            // selltype, which only works once GetReportData has added that column. 3023 uses
            // MAX(data_table.size_showorder), so the DATA table must supply size_showorder.
            // Discount 3029 is summarized with Wgt rather than Avg.
            fieldsList.AddRange(new CustomReportFields[] {
                //主表
                new CustomReportFields(3001,0,"data_table.code","单据编号",165,EnumFieldSummany.Avg,"data_table.code",true,true,false,"",""),
                new CustomReportFields(3002,0,"data_table.bill","自编单号",165,EnumFieldSummany.Avg,"data_table.bill",true,true,false,"",""),
                new CustomReportFields(3003,0,"data_table.cz_code","参照单号",165,EnumFieldSummany.Avg,"data_table.cz_code",true,true,false,"",""),
                new CustomReportFields(3004,0,"data_table.selltype","单据类型",80,EnumFieldSummany.Avg,"MAX(data_table.selltype_order),data_table.selltype",true,true,false,"",""),
                new CustomReportFields(3005,0,"data_table.setdepotid","发货地编号",90,EnumFieldSummany.Avg,"data_table.setdepotid",true,true,false,"",""),
                new CustomReportFields(3006,0,"data_table.setdepot_name","发货地名称",90,EnumFieldSummany.Avg,"data_table.setdepot_name",true,true,false,"",""),
                new CustomReportFields(3007,0,"data_table.depotid","收货地编号",90,EnumFieldSummany.Avg,"data_table.depotid",true,true,false,"",""),
                new CustomReportFields(3008,0,"data_table.depot_name","收货地名称",90,EnumFieldSummany.Avg,"data_table.depot_name",true,true,false,"",""),
                new CustomReportFields(3009,0,"data_table.set_date","通知日期",80,EnumFieldSummany.Avg,"data_table.set_date",true,true,false,"",""),
                new CustomReportFields(3010,0,"data_table.bill_commment","单据备注",119,EnumFieldSummany.Avg,"data_table.bill_commment",true,true,false,"",""),
                new CustomReportFields(3011,0,"data_table.cr_name","制单人",70,EnumFieldSummany.Avg,"data_table.cr_name",true,true,false,"",""),
                new CustomReportFields(3012,0,"data_table.cr_date","制单日期",80,EnumFieldSummany.Avg,"data_table.cr_date",true,true,false,"",""),
                new CustomReportFields(3013,0,"data_table.chk_name","审核人",70,EnumFieldSummany.Avg,"data_table.chk_name",true,true,false,"",""),
                new CustomReportFields(3014,0,"data_table.chk_date","审核日期",80,EnumFieldSummany.Avg,"data_table.chk_date",true,true,false,"",""),
                new CustomReportFields(3015,0,"data_table.sure_name","登账人",70,EnumFieldSummany.Avg,"data_table.sure_name",true,true,false,"",""),
                new CustomReportFields(3016,0,"data_table.sure_date","登账日期",80,EnumFieldSummany.Avg,"data_table.sure_date",true,true,false,"",""),
                //副表
                new CustomReportFields(3017,0,"data_table.clothingid","款号",80,EnumFieldSummany.Avg,"data_table.clothingid",true,true,false,"",""),
                new CustomReportFields(3018,0,"data_table.styleid","款式编码",80,EnumFieldSummany.Avg,"data_table.styleid",true,true,false,"",""),
                new CustomReportFields(3019,0,"data_table.style_name","款式名称",80,EnumFieldSummany.Avg,"data_table.style_name",true,true,false,"",""),
                new CustomReportFields(3020,0,"data_table.style_help","款式助记码",90,EnumFieldSummany.Avg,"data_table.style_help",true,true,false,"",""),
                new CustomReportFields(3021,0,"data_table.colorid","颜色编号",80,EnumFieldSummany.Avg,"data_table.colorid",true,true,false,"",""),
                new CustomReportFields(3022,0,"data_table.colorname","颜色名称",80,EnumFieldSummany.Avg,"data_table.colorname",true,true,false,"",""),
                new CustomReportFields(3023,0,"data_table.sizeid","款式尺码",80,EnumFieldSummany.Avg,"MAX(data_table.size_showorder)",true,true,false,"",""),
                new CustomReportFields(3024,0,"data_table.nums","通知数量",80, EnumFieldSummany.Sum, "", false,false, true,"",""),
                new CustomReportFields(3026,0,"data_table.j_price","原价",60, EnumFieldSummany.Avg, "", false,false, true,"",""),
                new CustomReportFields(3027,0,"data_table.x_price","现价",60, EnumFieldSummany.Avg, "", false,false, true,"",""),
                new CustomReportFields(3029,0,"data_table.discount","折扣",60, EnumFieldSummany.Wgt, "", false,false, true,"",""),
                new CustomReportFields(3031,0,"data_table.jpsums","原价金额",80, EnumFieldSummany.Sum, "", false,false, true,"",""),
                new CustomReportFields(3032,0,"data_table.xpsums","现价金额",80, EnumFieldSummany.Sum, "", false,false, true,"",""),
                new CustomReportFields(3034,0,"data_table.st_xpsums","款式现价金额",100, EnumFieldSummany.Sum, "", false,false, true,"",""),
                new CustomReportFields(3035,0,"data_table.st_jpsums","款式原价金额",100, EnumFieldSummany.Sum, "", false,false, true,"","")
                
            });
            // The shared depot and style field sets follow the report-specific fields.
            // GetStyleFields receives byViewCost, and GetStyleFields2 receives the user type and
            // system parameters.
            fieldsList.AddRange(reportFields.GetDepotFields());
            fieldsList.AddRange(reportFields.GetStyleFields(byViewCost));
            fieldsList.AddRange(reportFields.GetDepotFields2());
            fieldsList.AddRange(reportFields.GetStyleFields2(self.UserType, self.SystemParams));
            // The ids 9406–9415 cover the receiving and sending stores' area, level,
            // classification, zone and commissioner, ending with the shipped quantity, old item
            // number and sales type. The sales type sort expression reads salestype_order, which
            // GetReportData adds.
            fieldsList.AddRange(new CustomReportFields[] {
                new CustomReportFields(9406,0,"data_table.getdepotst_area","收货店铺地区",100,EnumFieldSummany.Avg,"data_table.getdepotst_area",true,true,false,"",""),
                new CustomReportFields(9407,0,"data_table.getdepotst_level","收货店铺等级",100,EnumFieldSummany.Avg,"data_table.getdepotst_level",true,true,false,"",""),
                new CustomReportFields(9408,0,"data_table.getst_depotclassify","收货店铺分级",100,EnumFieldSummany.Avg,"data_table.getst_depotclassify",true,true,false,"",""),
                new CustomReportFields(9409,0,"data_table.getst_depotarea","收货店铺分区",100,EnumFieldSummany.Avg,"data_table.getst_depotarea",true,true,false,"",""),
                new CustomReportFields(9410,0,"data_table.getst_commissioner","收货专员分区",100,EnumFieldSummany.Avg,"data_table.getst_commissioner",true,true,false,"",""),
                new CustomReportFields(9411,0,"data_table.setdepotst_area","发货店铺地区",100,EnumFieldSummany.Avg,"data_table.setdepotst_area",true,true,false,"",""),
                new CustomReportFields(9412,0,"data_table.setdepotst_level","发货店铺等级",100,EnumFieldSummany.Avg,"data_table.setdepotst_level",true,true,false,"",""),
                new CustomReportFields(9413,0,"data_table.setst_depotclassify","发货店铺分级",100,EnumFieldSummany.Avg,"data_table.setst_depotclassify",true,true,false,"",""),
                new CustomReportFields(9414,0,"data_table.setst_depotarea","发货店铺分区",100,EnumFieldSummany.Avg,"data_table.setst_depotarea",true,true,false,"",""),
                new CustomReportFields(9415,0,"data_table.setst_commissioner","发货专员分区",100,EnumFieldSummany.Avg,"data_table.setst_commissioner",true,true,false,"",""),
                new CustomReportFields(9416,0,"data_table.fh_nums","发货数量",80, EnumFieldSummany.Sum, "", false,false, true,"",""),
                new CustomReportFields(9417,0,"data_table.oldclothing","旧货号",120,EnumFieldSummany.Avg,"data_table.oldclothing",true,true,false,"",""),
                new CustomReportFields(9418,0,"data_table.salestype","销售类型",120,EnumFieldSummany.Avg,"MAX(data_table.salestype_order),data_table.salestype",true,true,false,"","")
            });

            // The whole list, in the order it was built, is serialized into Data.
            result.Data = JsonHelper.ModelToJson<CustomReportFieldsArray>(fieldsList);
            return result;
        }
        #endregion

        #region ApiProduct.report.custommoveplan.data.get获取仓店调拨通知自定义报表数据
        /// <summary>
        /// 获取仓店调拨通知自定义报表数据
        /// </summary>
        [ApiAttr("report.custommoveplan.data.get", "获取仓店调拨通知自定义报表数据")]
        public CloudDataEntity GetReportData() //守护该查询性能
        {
            CloudDataEntity result = new CloudDataEntity();
            // The report connection stays open until the FROM clause has been built.
            using (DbReport dbReport = self.GetDbReport())
            {
                // All three table names share the request's temp-table prefix and differ only by
                // suffix. They must match the names used in the FROM clause below.
                string STYLE = self.GetTempTable + @"STYLE";
                string MERCO = self.GetTempTable + @"MERCO";
                string DATA = self.GetTempTable + @"DATA";

                DAPublicReportFields dalPublicReportFields = new DAPublicReportFields();
                // The style and depot tables are both filled from the same request parameters.
                // They are the two sides joined to DATA below.
                dalPublicReportFields.Insertbase_style(dbReport, STYLE, self.Params);
                dalPublicReportFields.Insertbase_merc_one(dbReport, MERCO, self.Params);
                
                DAMovePlanReport dalMovePlanReport = new DAMovePlanReport();
                // DATA holds the report rows. Its style_id and depot_id are the join keys used
                // below.
                dalMovePlanReport.Insertdata_table(dbReport, DATA, self.Params);
                // The column has to exist before UpdateMainShowOrder writes to it, and the same
                // applies to salestype_order two lines on.
                dbReport.Execute("ALTER TABLE " + DATA + " ADD selltype_order VARCHAR(50);", new { });
                // Fills selltype_order from selltype, passing 3002. Field 3004 sorts by MAX of
                // this column.
                dalPublicReportFields.UpdateMainShowOrder(dbReport, DATA, "selltype_order", "selltype", 3002, "", "", self.Params);
                dbReport.Execute("ALTER TABLE " + DATA + " ADD salestype_order VARCHAR(50);", new { });
                dalPublicReportFields.UpdateMainShowOrder(dbReport, DATA, "salestype_order", "salestype", 3010, "", "", self.Params);

                // Only a FROM clause with joins is returned, so the caller must supply the select
                // list. Because the joins are inner, a data row with no matching style id or depot
                // id is left out of the report.
                result.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id"
                    , DATA, STYLE, MERCO);
            }
            return result;
        }
        #endregion
    }
}
