/*
 * Registers a second form of the replenishment custom report and supplies its column list and
 * query source. RegisterReport bundles the field list from GetFields with a registration record
 * that grants store and supplier access and names QueryReport. QueryReport fills the same three
 * temp tables as BLIndentBHReport and returns a FROM clause joining them. Unlike that report,
 * fields the user lacks permission for are left out instead of shown as null, and the list ends
 * after the shared groups. No sort-order columns are added to the data table here.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 补货报表业务类
    /// </summary>
    [ApiAttr("报表管理-补货自定义报表测试-业务")]    
    public class BLIndentBHReportTest : BaseBusiness
    {
        /// <summary>
        /// 注册报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.customreport.item.register", "注册补货自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            CloudDataEntity cloudData = new CloudDataEntity();
            // In the registration record, the two AddPower calls grant store and supplier access.
            // report_query holds a string equal to the name of QueryReport below, so the string
            // and the method must be renamed together.
            DefineReportRegister drr = new DefineReportRegister();
            drr.AddPower(EnumDefinePower.store);
            drr.AddPower(EnumDefinePower.supplier);
            drr.report_query = "QueryReport";

            // The field list goes into Data and the registration record into MessageInfo, both as
            // JSON, so one response carries the columns and the registration.
            cloudData.Data = JsonHelper.ModelToJson(GetFields());
            cloudData.MessageInfo = JsonHelper.ModelToJson(drr);

            return cloudData;
        }
        #region 获取自定义报表字段
        /// <summary>
        /// 获取自定义报表字段
        /// </summary>
        /// <returns></returns>
        private CustomReportFieldsArray GetFields()
        {
            CustomReportFieldsArray customFields = new CustomReportFieldsArray();
            BLPublicReportFields blPublicReportFields = new BLPublicReportFields();

            // Here the permissions decide whether the fields exist at all. Without byviewcost the
            // three cost fields are absent from the list, rather than nulled as in
            // BLIndentBHReport.
            DbObject dbo = self.GetDbObject;
            bool byViewCost = dbo.GetBoolean("byviewcost");
            bool byViewPrice = dbo.GetBoolean("byviewprice");

            #region 选择权限
            if (byViewCost)
            {
                customFields.AddRange(
                    new CustomReportFields[]{
                     new CustomReportFields(3025,0,"data_table.j_cost","成本价",70,EnumFieldSummany.noSumOrder)
                    ,new CustomReportFields(3030,0,"data_table.jcsums","成本金额",60,EnumFieldSummany.sum)
                    ,new CustomReportFields(3036,0,"data_table.st_jcsums","款式成本金额",80,EnumFieldSummany.sum)  
                    });
            }

            // Settlement price and discount columns are added only with price permission.
            if (byViewPrice)
            {
                // Field 3037, two_discount, appears only in this report, and like 3029 it uses
                // descending order.
                customFields.AddRange(
                new CustomReportFields[]{
                      new CustomReportFields(3029,0,"data_table.discount","折扣",60,EnumFieldSummany.orderByDesc)
                    , new CustomReportFields(3028,0,"data_table.s_price","结算价",60,EnumFieldSummany.noSumOrder)
                    , new CustomReportFields(3033,0,"data_table.spsums","结算金额",60,EnumFieldSummany.sum)
                    , new CustomReportFields(3037,0,"data_table.two_discount","两位折扣",60,EnumFieldSummany.orderByDesc)
                });
            }
            #endregion
            // Field 3004 here uses plain data_table.selltype as its second expression, because
            // QueryReport adds no selltype_order column. The MAX(data_table.selltype_order) form
            // from the main report would point at a column that does not exist in this table.
            // Field 3023 still relies on data_table.size_showorder.
            customFields.AddRange(
                    new CustomReportFields[]{                        
                        new CustomReportFields(3001,0,"data_table.code","单据编号",165,EnumFieldSummany.noSumOrder,"data_table.code",true,true)
                        ,new CustomReportFields(3002,0,"data_table.bill","自编单号",165,EnumFieldSummany.noSumOrder,"data_table.bill",true,true)
                        ,new CustomReportFields(3003,0,"data_table.cz_code","参照单号",165,EnumFieldSummany.noSumOrder,"data_table.cz_code",true,true)                        
                        ,new CustomReportFields(3004,0,"data_table.selltype","单据类型",70,EnumFieldSummany.noSumOrder,"data_table.selltype",true,true)
                        ,new CustomReportFields(3005,0,"data_table.setdepotid","仓库编号",77,EnumFieldSummany.noSumOrder,"data_table.setdepotid",true,true)
                        ,new CustomReportFields(3006,0,"data_table.setdepot_name","仓库名称",99,EnumFieldSummany.noSumOrder,"data_table.setdepot_name",true,true)
                        ,new CustomReportFields(3007,0,"data_table.depotid","补货店铺编号",77,EnumFieldSummany.noSumOrder,"data_table.depotid",true,true)
                        ,new CustomReportFields(3008,0,"data_table.depot_name","补货店铺名称",99,EnumFieldSummany.noSumOrder,"data_table.depot_name",true,true)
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
                        ,new CustomReportFields(3021,0,"data_table.colorid","颜色编号",60,EnumFieldSummany.noSumOrder,"data_table.colorid",true,true)
                        ,new CustomReportFields(3022,0,"data_table.colorname","颜色名称",60,EnumFieldSummany.noSumOrder,"data_table.colorname",true,true)
                        ,new CustomReportFields(3023,0,"data_table.sizeid","款式尺码",60,EnumFieldSummany.noSumOrder,"MAX(data_table.size_showorder)",true,true)
                        
                        ,new CustomReportFields(3024,0,"data_table.nums","补货数量",60,EnumFieldSummany.sum)                                                
                        ,new CustomReportFields(3026,0,"data_table.j_price","原价",60,EnumFieldSummany.noSumOrder)
                        ,new CustomReportFields(3027,0,"data_table.x_price","现价",60,EnumFieldSummany.noSumOrder)             
                        ,new CustomReportFields(3031,0,"data_table.jpsums","原价金额",60,EnumFieldSummany.sum)
                        ,new CustomReportFields(3032,0,"data_table.xpsums","现价金额",60,EnumFieldSummany.sum)
                        ,new CustomReportFields(3034,0,"data_table.st_xpsums","款式现价金额",80,EnumFieldSummany.sum)
                        ,new CustomReportFields(3035,0,"data_table.st_jpsums","款式原价金额",80,EnumFieldSummany.sum)
                    }
            );
            // These are the same shared groups as in the main report. No 999xxx extended fields
            // follow them here.
            customFields.AddRange(blPublicReportFields.GetDepotFields());
            customFields.AddRange(blPublicReportFields.GetStyleFields(byViewCost));
            customFields.AddRange(blPublicReportFields.GetDepotFields2());
            customFields.AddRange(blPublicReportFields.GetStyleFields2(self.UserType, self.SystemParams));

            // The array is returned unserialised, and RegisterReport turns it into JSON.
            return customFields;
        }
        #endregion
        #region 获取报表SQL
        /// <summary>
        /// 获取报表SQL
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity QueryReport()
        {
            CloudDataEntity cloudData = new CloudDataEntity();
            // Uses a DbBase connection from self.GetDbBase instead of the DbReport used by
            // BLIndentBHReport. The temp-table names are built from the same prefix plus STYLE,
            // MERCO and DATA.
            using (DbBase dbFactory = self.GetDbBase())
            {

 
                DAPublicReportFields daPublicReportFields = new DAPublicReportFields(); 
                //款式表
                DAIndentBHReport dAIndentBuy = new DAIndentBHReport(); 
                string style = this.self.GetTempTable + "STYLE";
                daPublicReportFields.Insertbase_style(dbFactory, style, self.Params);
                //店铺表
                string merc = this.self.GetTempTable + "MERCO";
                daPublicReportFields.Insertbase_merc_one(dbFactory,merc, self.Params);
                //临时表
                string data = this.self.GetTempTable + "DATA";
                // The data table is filled by the same DAIndentBHReport call as in the main
                // report, but no columns are added afterwards.
                dAIndentBuy.Insertdata_table(dbFactory,data, self.Params);
                 
                // This is the same FROM clause, with the same inner joins, as the main report, so
                // rows with no matching style or store in the temp tables are excluded.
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
