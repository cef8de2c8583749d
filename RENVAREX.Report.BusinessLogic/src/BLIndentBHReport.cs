/*
 * Serves the replenishment custom report as two API calls that must agree on names. GetFields
 * returns, as JSON, the list of selectable columns, most of them addressed through the alias
 * data_table. GetReportData fills three temp tables from the request parameters and returns only a
 * SQL FROM clause that joins them under the aliases data_table, base_style and base_merc_one.
 * Several field expressions therefore depend on columns of the temp data table, including
 * selltype_order and salestype_order, which GetReportData adds after filling it. Cost and
 * settlement price columns stay in the list even without permission, but their expression becomes
 * null.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{   
    /// <summary>
    /// 补货自定义报表业务类
    /// </summary>
    [ApiAttr("报表管理-补货自定义报表-业务")]    
    public class BLIndentBHReport : BaseBusiness
    {
        /// <summary>
        /// 获取报表字段
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.customindentbh.fields.get", "获取补货需求自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            CloudDataEntity cloudData = new CloudDataEntity();
            CustomReportFieldsArray customFields = new CustomReportFieldsArray();
            BLPublicReportFields blPublicReportFields = new BLPublicReportFields();

            // Both permission flags are read once from the current user's DbObject, and each one
            // governs three of the six fields added next.
            DbObject dbo = self.GetDbObject;
            bool byViewCost = dbo.GetBoolean("byviewcost");
            bool byViewPrice = dbo.GetBoolean("byviewprice");

            #region 选择权限

            // The six cost and settlement price fields are added first whatever the permissions,
            // so every user gets the same field ids. The checks below only change how these fields
            // are computed. These fields pass six arguments, while the grouped fields further down
            // also pass a second expression and two true flags.
            customFields.AddRange(
                new CustomReportFields[]{
                     new CustomReportFields(3025,0,"data_table.j_cost","成本价",70,EnumFieldSummany.noSumOrder)
                    ,new CustomReportFields(3030,0,"data_table.jcsums","成本金额",60,EnumFieldSummany.sum)
                    ,new CustomReportFields(3036,0,"data_table.st_jcsums","款式成本金额",80,EnumFieldSummany.sum)                      
                     ,new CustomReportFields(3028,0,"data_table.s_price","结算价",60,EnumFieldSummany.noSumOrder)
                    , new CustomReportFields(3029,0,"data_table.discount","折扣",60,EnumFieldSummany.orderByDesc)
                    , new CustomReportFields(3033,0,"data_table.spsums","结算金额",60,EnumFieldSummany.sum)
                });

            if (!byViewCost)
            {
                // SetCalcField is keyed by the field id, so these ids must match the ones added
                // above. The field keeps its place but its expression becomes the literal null,
                // with the given note. For example, a user whose byviewcost is false still gets
                // columns 3025, 3030 and 3036, and they are empty.
                customFields.SetCalcField(3025, "null", "无成本价权限，显示为空");
                customFields.SetCalcField(3030, "null", "无成本价权限，显示为空");
                customFields.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }
            if (!byViewPrice)
            {
                // Settlement price, discount and settlement amount get the same treatment when
                // byviewprice is false. The two flags are checked independently, so a user may
                // lose either group, both or neither.
                customFields.SetCalcField(3028, "null", "无结算价权限，显示为空");
                customFields.SetCalcField(3029, "null", "无结算价权限，显示为空");
                customFields.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }
            #endregion
            // These are the document, warehouse, store, date, operator, style, colour and size
            // fields. For 3004 the seventh argument is
            // MAX(data_table.selltype_order),data_table.selltype, and that column exists only
            // after GetReportData has run its ALTER TABLE. Renaming or dropping the column there
            // breaks this field. Field 3023 likewise uses MAX(data_table.size_showorder) rather
            // than the size id. The quantity, price and amount fields pass no second expression:
            // amounts are summed and unit prices are not.
            customFields.AddRange(
                    new CustomReportFields[]{                        
                        new CustomReportFields(3001,0,"data_table.code","单据编号",165,EnumFieldSummany.noSumOrder,"data_table.code",true,true)
                        ,new CustomReportFields(3002,0,"data_table.bill","自编单号",165,EnumFieldSummany.noSumOrder,"data_table.bill",true,true)
                        ,new CustomReportFields(3003,0,"data_table.cz_code","参照单号",165,EnumFieldSummany.noSumOrder,"data_table.cz_code",true,true)                        
                        ,new CustomReportFields(3004,0,"data_table.selltype","单据类型",70,EnumFieldSummany.noSumOrder,"MAX(data_table.selltype_order),data_table.selltype",true,true)
                        ,new CustomReportFields(3005,0,"data_table.setdepotid","仓库编号",77,EnumFieldSummany.noSumOrder,"data_table.setdepotid",true,true)
                        ,new CustomReportFields(3006,0,"data_table.setdepot_name","仓库名称",99,EnumFieldSummany.noSumOrder,"data_table.setdepot_name",true,true)
                        ,new CustomReportFields(3007,0,"data_table.depotid","补货店铺编号",100,EnumFieldSummany.noSumOrder,"data_table.depotid",true,true)
                        ,new CustomReportFields(3008,0,"data_table.depot_name","补货店铺名称",100,EnumFieldSummany.noSumOrder,"data_table.depot_name",true,true)
                        ,new CustomReportFields(3009,0,"data_table.set_date","补货日期",75,EnumFieldSummany.noSumOrder,"data_table.set_date",true,true)
                        ,new CustomReportFields(3010,0,"data_table.bill_commment","单据备注",119,EnumFieldSummany.noSumOrder,"data_table.bill_commment",true,true)
                        ,new CustomReportFields(3011,0,"data_table.cr_name","制单人",55,EnumFieldSummany.noSumOrder,"data_table.cr_name",true,true)
                        ,new CustomReportFields(3012,0,"data_table.cr_date","制单日期",75,EnumFieldSummany.noSumOrder,"data_table.cr_date",true,true)      
                        ,new CustomReportFields(3013,0,"data_table.chk_name","审核人",55,EnumFieldSummany.noSumOrder,"data_table.chk_name",true,true)
                        ,new CustomReportFields(3014,0,"data_table.chk_date","审核日期",75,EnumFieldSummany.noSumOrder,"data_table.chk_date",true,true)
                        ,new CustomReportFields(3015,0,"data_table.sure_name","登账人",55,EnumFieldSummany.noSumOrder,"data_table.sure_name",true,true)                          
                        ,new CustomReportFields(3016,0,"data_table.sure_date","登账日期",75,EnumFieldSummany.noSumOrder,"data_table.sure_date",true,true)                        
                        ,new CustomReportFields(3017,0,"data_table.clothingid","款号",100,EnumFieldSummany.noSumOrder,"data_table.clothingid",true,true)
                        ,new CustomReportFields(3018,0,"data_table.styleid","款式编码",80,EnumFieldSummany.noSumOrder,"data_table.styleid",true,true)
                        ,new CustomReportFields(3019,0,"data_table.style_name","款式名称",100,EnumFieldSummany.noSumOrder,"data_table.style_name",true,true)
                        ,new CustomReportFields(3020,0,"data_table.style_help","款式助记码",70,EnumFieldSummany.noSumOrder,"data_table.style_help",true,true)                                                
                        ,new CustomReportFields(3021,0,"data_table.colorid","颜色编号",70,EnumFieldSummany.noSumOrder,"data_table.colorid",true,true)
                        ,new CustomReportFields(3022,0,"data_table.colorname","颜色名称",70,EnumFieldSummany.noSumOrder,"data_table.colorname",true,true)
                        ,new CustomReportFields(3023,0,"data_table.sizeid","款式尺码",60,EnumFieldSummany.noSumOrder,"MAX(data_table.size_showorder)",true,true)
                        
                        ,new CustomReportFields(3024,0,"data_table.nums","补货数量",100,EnumFieldSummany.sum)                                                
                        ,new CustomReportFields(3026,0,"data_table.j_price","原价",60,EnumFieldSummany.noSumOrder)
                        ,new CustomReportFields(3027,0,"data_table.x_price","现价",60,EnumFieldSummany.noSumOrder)             
                        ,new CustomReportFields(3031,0,"data_table.jpsums","原价金额",60,EnumFieldSummany.sum)
                        ,new CustomReportFields(3032,0,"data_table.xpsums","现价金额",60,EnumFieldSummany.sum)
                        ,new CustomReportFields(3034,0,"data_table.st_xpsums","款式现价金额",80,EnumFieldSummany.sum)
                        ,new CustomReportFields(3035,0,"data_table.st_jpsums","款式原价金额",80,EnumFieldSummany.sum)
                    }
            );
            // The shared depot and style groups come from BLPublicReportFields. The first style
            // group receives byViewCost, the same flag used above, and the second depends on the
            // user type and system parameters.
            customFields.AddRange(blPublicReportFields.GetDepotFields());
            customFields.AddRange(blPublicReportFields.GetStyleFields(byViewCost));
            customFields.AddRange(blPublicReportFields.GetDepotFields2());
            customFields.AddRange(blPublicReportFields.GetStyleFields2(self.UserType, self.SystemParams));
            // These extended fields, numbered from 999001 up, cover the year, month and day parts,
            // sales type, receiving and sending store groupings, settlement party groupings,
            // closing info and the old item number. Field 999004 uses
            // MAX(data_table.salestype_order), which is the second column GetReportData adds.
            customFields.AddRange(
                    new CustomReportFields[]{
                        new CustomReportFields(999001,0,"data_table.bsureyear","补货年份",120,EnumFieldSummany.noSumOrder,"data_table.bsureyear",true,true)
                        ,new CustomReportFields(999002,0,"data_table.bsuremonth","补货月份",120,EnumFieldSummany.noSumOrder,"data_table.bsuremonth",true,true)
                        ,new CustomReportFields(999003,0,"data_table.bsureday","补货天",120,EnumFieldSummany.noSumOrder,"data_table.bsureday",true,true)
                        ,new CustomReportFields(999004,0,"data_table.salestype","销售类型",120,EnumFieldSummany.noSumOrder,"MAX(data_table.salestype_order),data_table.salestype",true,true)
                        ,new CustomReportFields(999005,0,"data_table.style_comment","单据款式备注",120,EnumFieldSummany.noSumOrder,"data_table.style_comment",true,true)
                        ,new CustomReportFields(999006,0,"data_table.getdepotst_area","收货店铺地区",100,EnumFieldSummany.noSumOrder,"data_table.getdepotst_area",true,true)
                        ,new CustomReportFields(999007,0,"data_table.getdepotst_level","收货店铺等级",100,EnumFieldSummany.noSumOrder,"data_table.getdepotst_level",true,true)
                        ,new CustomReportFields(999008,0,"data_table.getst_depotclassify","收货店铺分级",100,EnumFieldSummany.noSumOrder,"data_table.getst_depotclassify",true,true)
                        ,new CustomReportFields(999009,0,"data_table.getst_depotarea","收货店铺分区",100,EnumFieldSummany.noSumOrder,"data_table.getst_depotarea",true,true)
                        ,new CustomReportFields(999010,0,"data_table.getst_commissioner","收货专员分区",100,EnumFieldSummany.noSumOrder,"data_table.getst_commissioner",true,true)
            
                        ,new CustomReportFields(999011,0,"data_table.setdepotst_area","发货店铺地区",100,EnumFieldSummany.noSumOrder,"data_table.setdepotst_area",true,true)
                        ,new CustomReportFields(999012,0,"data_table.setdepotst_level","发货店铺等级",100,EnumFieldSummany.noSumOrder,"data_table.setdepotst_level",true,true)
                        ,new CustomReportFields(999013,0,"data_table.setst_depotclassify","发货店铺分级",100,EnumFieldSummany.noSumOrder,"data_table.setst_depotclassify",true,true)
                        ,new CustomReportFields(999014,0,"data_table.setst_depotarea","发货店铺分区",100,EnumFieldSummany.noSumOrder,"data_table.setst_depotarea",true,true)
                        ,new CustomReportFields(999015,0,"data_table.setst_commissioner","发货专员分区",100,EnumFieldSummany.noSumOrder,"data_table.setst_commissioner",true,true)
            
                        ,new CustomReportFields(999016,0,"data_table.getst_mchclassfy","收货结算方分级",100,EnumFieldSummany.noSumOrder,"data_table.getst_mchclassfy",true,true)
                        ,new CustomReportFields(999017,0,"data_table.getst_mcharea","收货结算方分区",100,EnumFieldSummany.noSumOrder,"data_table.getst_mcharea",true,true)
                        ,new CustomReportFields(999018,0,"data_table.getst_mchcommissioner","收货结算方专员",100,EnumFieldSummany.noSumOrder,"data_table.getst_mchcommissioner",true,true)
            
                        ,new CustomReportFields(999019,0,"data_table.setst_mchclassfy","发货结算方分级",100,EnumFieldSummany.noSumOrder,"data_table.setst_mchclassfy",true,true)
                        ,new CustomReportFields(999020,0,"data_table.setst_mcharea","发货结算方分区",100,EnumFieldSummany.noSumOrder,"data_table.setst_mcharea",true,true)
                        ,new CustomReportFields(999021,0,"data_table.setst_mchcommissioner","发货结算方专员",100,EnumFieldSummany.noSumOrder,"data_table.setst_mchcommissioner",true,true)
            
                        ,new CustomReportFields(999022,0,"data_table.ov_name","结案人",65,EnumFieldSummany.noSumOrder,"data_table.ov_name",true,true)
                        ,new CustomReportFields(999023,0,"data_table.ov_date","结案时间",130,EnumFieldSummany.noSumOrder,"data_table.ov_date",true,true)
                        ,new CustomReportFields(999024,0,"data_table.oldclothing","旧货号",120,EnumFieldSummany.noSumOrder,"data_table.oldclothing",true,true)
                    }
                );
            // The whole list is serialised into Data in the order built above, and nothing else is
            // set on the result.
            cloudData.Data = JsonHelper.ModelToJson(customFields);
            return cloudData;
        }

        #region 补货自定义报表数据
        /// <summary>
        /// 补货自定义报表数据
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.customindentbh.data.get", "获取补货需求自定义报表数据")]     
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity cloudData = new CloudDataEntity();
            // All temp-table work runs on one DbReport connection that is disposed when the block
            // ends. The table names append STYLE, MERCO and DATA to self.GetTempTable, so all
            // three share one prefix.
            using (DbReport dbFactory = self.GetDbReport())
            {
                DAPublicReportFields daPublicReportFields = new DAPublicReportFields();
                //款式表
                DAIndentBHReport dAIndentBuy = new DAIndentBHReport();
                string style = this.self.GetTempTable + "STYLE";
                // This fills the style temp table from the request parameters. It must exist
                // before the FROM clause below joins it on base_style.id.
                daPublicReportFields.Insertbase_style(dbFactory, style, self.Params);
                //店铺表
                string merc = this.self.GetTempTable + "MERCO";
                daPublicReportFields.Insertbase_merc_one(dbFactory,merc, self.Params);
                //临时表
                string data = this.self.GetTempTable + "DATA";
                // This fills the main data table. The ALTER TABLE steps that follow need the table
                // to exist, so this call must come first.
                dAIndentBuy.Insertdata_table(dbFactory,data, self.Params);
                // selltype_order is added as VARCHAR(50), and UpdateMainShowOrder then fills it
                // from the selltype column. Field 3004 in GetFields refers to MAX of this column.
                // Each update must follow its ALTER, because the update writes into the new
                // column.
                dbFactory.Execute("ALTER TABLE " + data + " ADD selltype_order VARCHAR(50);", new { });
                daPublicReportFields.UpdateMainShowOrder(dbFactory, data, "selltype_order", "selltype", 3000, "", "", self.Params);
                // salestype_order follows the same pattern, and field 999004 in GetFields refers
                // to it.
                dbFactory.Execute("ALTER TABLE " + data + " ADD salestype_order VARCHAR(50);", new { });
                daPublicReportFields.UpdateMainShowOrder(dbFactory, data, "salestype_order", "salestype", 3010, "", "", self.Params);
    
                // Only the FROM clause is returned, not any rows, so the aliases data_table,
                // base_style and base_merc_one must match the prefixes used in the field
                // expressions. Both joins are inner joins, so data rows whose style_id or depot_id
                // has no match in the style or store temp table drop out of the report.
                cloudData.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id",
                  data, style, merc);                
            }
            return cloudData;
        }
        #endregion
    }
}
