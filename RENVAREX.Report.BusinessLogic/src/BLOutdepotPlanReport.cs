/*
 * Serves the two calls of a custom report on notices for returning goods to suppliers. GetFields
 * returns, as JSON, the columns a user may pick: supplier and returning warehouse, item, quantity
 * and price data, plus shared depot and style sets. Cost, settlement and discount columns are
 * blanked when the caller lacks permission. GetReportData fills three temporary tables and returns
 * the FROM clause that joins them. Field expressions depend on the alias data_table and on the
 * selltype_order and salestype_order columns that GetReportData adds.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 自定义报表商品退厂通知单
    /// </summary>
    [ApiAttr("自定义报表商品退厂通知单")]
    public class BLOutdepotPlanReport : BaseBusiness
    {
        #region ApiProduct.report.customoutdepotplan.fields.get获取商品退厂通知单自定义报表字段
        /// <summary>
        /// 获取商品退厂通知单自定义报表字段
        /// </summary>      
        [ApiAttr("report.customoutdepotplan.fields.get", "获取商品退厂通知单自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            CloudDataEntity result = new CloudDataEntity();

            // The permission-sensitive fields are added first, so the checks below act on entries
            // already in the list.
            var fieldsList = new CustomReportFieldsArray();
            BLPublicReportFields reportFields = new BLPublicReportFields();

            // The same cost flag later decides the cost fields in the shared style set.
            var para = self.GetDbObject;
            bool byViewCost = para.GetBoolean("byviewcost");
            bool byViewPrice = para.GetBoolean("byviewprice");

            // Discount 3029 is part of this restricted block here, so it is blanked together with
            // the settlement fields.
            fieldsList.AddRange(new CustomReportFields[] {
                 
                 new CustomReportFields(3025, 0, "data_table.j_cost","成本价",60, EnumFieldSummany.Avg, "", false,false, true,"",""),//隐藏项
                 new CustomReportFields(3030, 0, "data_table.jcsums","成本金额",60, EnumFieldSummany.Sum, "", false,false, true,"",""),//隐藏项
                 new CustomReportFields(3036, 0, "data_table.st_jcsums","款式成本金额",80, EnumFieldSummany.Sum, "", false,false, true,"",""),//隐藏项
                 new CustomReportFields(3028, 0, "data_table.s_price","结算价",60, EnumFieldSummany.Avg, "", false,false, true,"",""),//隐藏项
                 new CustomReportFields(3029, 0, "data_table.discount","折扣",60, EnumFieldSummany.Wgt, "", false,false, true,"",""),//隐藏项
                 new CustomReportFields(3033, 0, "data_table.spsums","结算金额",60, EnumFieldSummany.Sum, "", false,false, true,"","")//隐藏项
            });
            // Without cost permission, 3025, 3030 and 3036 get the value "null" and a note, so
            // they stay listed but empty.
            if (!byViewCost) //显示商品档案参考成本（采购价,成本价）
            {
                fieldsList.SetCalcField(3025, "null", "无成本价权限，显示为空");
                fieldsList.SetCalcField(3030, "null", "无成本价权限，显示为空");
                fieldsList.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }
            // Without price permission, settlement price 3028, discount 3029 and settlement amount
            // 3033 are all blanked.
            if (!byViewPrice) //显示商品档案参考价格（吊牌价，现价，专柜价）
            {
                fieldsList.SetCalcField(3028, "null", "无结算价权限，显示为空");
                fieldsList.SetCalcField(3029, "null", "无结算价权限，显示为空");
                fieldsList.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }

            // 3005 and 3006 describe the supplier, and 3007 and 3008 the returning warehouse. 3004
            // sorts on MAX(data_table.selltype_order), and 3023 on MAX(data_table.size_showorder).
            fieldsList.AddRange(new CustomReportFields[] {
                //主表
                new CustomReportFields(3001,0,"data_table.code","单据编号",165,EnumFieldSummany.Avg,"data_table.code",true,true,false,"",""),
                new CustomReportFields(3002,0,"data_table.bill","自编单号",165,EnumFieldSummany.Avg,"data_table.bill",true,true,false,"",""),
                new CustomReportFields(3003,0,"data_table.cz_code","参照单号",165,EnumFieldSummany.Avg,"data_table.cz_code",true,true,false,"",""),
                new CustomReportFields(3004,0,"data_table.selltype","单据类型",80,EnumFieldSummany.Avg,"MAX(data_table.selltype_order),data_table.selltype",true,true,false,"",""),
                new CustomReportFields(3005,0,"data_table.supplierid","供应商编号",90,EnumFieldSummany.Avg,"data_table.supplierid",true,true,false,"",""),
                new CustomReportFields(3006,0,"data_table.supplier_name","供应商名称",90,EnumFieldSummany.Avg,"data_table.supplier_name",true,true,false,"",""),
                new CustomReportFields(3007,0,"data_table.depotid","退厂仓库编号",100,EnumFieldSummany.Avg,"data_table.depotid",true,true,false,"",""),
                new CustomReportFields(3008,0,"data_table.depot_name","退厂仓库名称",100,EnumFieldSummany.Avg,"data_table.depot_name",true,true,false,"",""),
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
                new CustomReportFields(3031,0,"data_table.jpsums","原价金额",80, EnumFieldSummany.Sum, "", false,false, true,"",""),
                new CustomReportFields(3032,0,"data_table.xpsums","现价金额",80, EnumFieldSummany.Sum, "", false,false, true,"",""),
                new CustomReportFields(3034,0,"data_table.st_xpsums","款式现价金额",100, EnumFieldSummany.Sum, "", false,false, true,"",""),
                new CustomReportFields(3035,0,"data_table.st_jpsums","款式原价金额",100, EnumFieldSummany.Sum, "", false,false, true,"","")
            });
            // The shared depot and style sets follow. GetStyleFields receives byViewCost, so its
            // cost columns obey the same permission.
            fieldsList.AddRange(reportFields.GetDepotFields());
            fieldsList.AddRange(reportFields.GetStyleFields(byViewCost));
            fieldsList.AddRange(reportFields.GetDepotFields2());
            fieldsList.AddRange(reportFields.GetStyleFields2(self.UserType, self.SystemParams));
            // These two fields use ids 99999001 and 99999002 rather than the 30xx range. The sales
            // type sort depends on salestype_order.
            fieldsList.AddRange(new CustomReportFields[] {
                new CustomReportFields(99999001,0,"data_table.oldclothing","旧货号",120,EnumFieldSummany.Avg,"data_table.oldclothing",true,true,false,"",""),
                new CustomReportFields(99999002,0,"data_table.salestype","销售类型",120,EnumFieldSummany.Avg,"MAX(data_table.salestype_order),data_table.salestype",true,true,false,"","")
            });

            // The full list is serialized into Data, which is the only value returned.
            result.Data = JsonHelper.ModelToJson<CustomReportFieldsArray>(fieldsList);
            return result;
        }
        #endregion

        #region ApiProduct.report.customoutdepotplan.data.get获取商品退厂通知单自定义报表数据
        /// <summary>
        /// 获取商品退厂通知单自定义报表数据
        /// </summary>
        [ApiAttr("report.customoutdepotplan.data.get", "获取商品退厂通知单自定义报表数据")]
        public CloudDataEntity GetReportData() //守护该查询性能
        {
            CloudDataEntity result = new CloudDataEntity();
            // Everything below runs on one report connection, which is disposed after the FROM
            // clause is built.
            using (DbReport dbReport = self.GetDbReport())
            {
                // The names carry the request's temp-table prefix. The joins below must use these
                // exact names.
                string STYLE = self.GetTempTable + @"STYLE";
                string MERCO = self.GetTempTable + @"MERCO";
                string DATA = self.GetTempTable + @"DATA";

                DAPublicReportFields dalPublicReportFields = new DAPublicReportFields();
                // The style and depot tables are filled from the same request parameters and are
                // the join targets for DATA.
                dalPublicReportFields.Insertbase_style(dbReport, STYLE, self.Params);
                dalPublicReportFields.Insertbase_merc_one(dbReport, MERCO, self.Params);
                
                DAOutdepotPlanReport dalOutdepotPlanReport = new DAOutdepotPlanReport();
                // DATA is filled by the supplier-return data access class. Its style_id and
                // depot_id are the join keys.
                dalOutdepotPlanReport.Insertdata_table(dbReport, DATA, self.Params);
                // The column has to be added before UpdateMainShowOrder fills it.
                dbReport.Execute("ALTER TABLE " + DATA + " ADD selltype_order VARCHAR(50);", new { });
                // selltype_order is filled from selltype with 3001, a different value from the one
                // the transfer-notice report passes.
                dalPublicReportFields.UpdateMainShowOrder(dbReport, DATA, "selltype_order", "selltype", 3001, "", "", self.Params);
                dbReport.Execute("ALTER TABLE " + DATA + " ADD salestype_order VARCHAR(50);", new { });
                // salestype_order gets the same treatment as in the transfer-notice report, with
                // 3010.
                dalPublicReportFields.UpdateMainShowOrder(dbReport, DATA, "salestype_order", "salestype", 3010, "", "", self.Params);

                // The returned clause uses inner joins, so a data row without a matching style id
                // or depot id is dropped from the result.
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
