/*
 * Serves the two sides of a custom allocation-bill report. GetFields builds the list of selectable
 * columns and returns it as JSON. Cost and settlement columns are blanked for users who lack the
 * permission to view them. GetReportData fills three temp tables, adds two ordering columns to the
 * data table, and returns the FROM clause the report query runs against. The two methods are
 * linked by their table aliases: every field expression names data_table, base_style or
 * base_merc_one, and GetReportData defines exactly those aliases.
 */
using System.Collections.Generic;
using Cloud.Public.Entity;
using Cloud.Public;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    [ApiAttr("自定义报表商品配货单")]   
    public class BLQuotaReport : BaseBusiness
    {
        [ApiAttr("report.customquota.fields.get", "获取商品配货单自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            // The result carries no rows, only the serialized field definitions in Data.
            CloudDataEntity entity = new CloudDataEntity();
            // Fields are collected in order: price columns first, then bill and item columns, then
            // shared depot and style columns, then the extra 999xxx columns.
            CustomReportFieldsArray arr = new CustomReportFieldsArray();


            BLPublicReportFields publiclogic = new BLPublicReportFields();
            // Both permission flags are read from the current user's DbObject and decide which
            // price columns are blanked below.
            DbObject obj = self.GetDbObject;
            bool byviewcost = obj.GetBoolean("byviewcost");
            bool byviewprice = obj.GetBoolean("byviewprice");

            // The six cost and settlement fields are added before the permission checks, so the
            // SetCalcField calls below can find them by id in arr.
            arr.AddRange(new CustomReportFields[]{
                new CustomReportFields(3025,0,"data_table.j_cost","成本价",60,EnumFieldSummany.平均值,"",false,false,true,"",""),
                new CustomReportFields(3030,0,"data_table.jcsums","成本金额",60,EnumFieldSummany.求和,"",false,false,true,"",""),
                new CustomReportFields(3036,0,"data_table.st_jcsums","款式成本金额",80,EnumFieldSummany.求和,"",false,false,true,"",""),

                new CustomReportFields(3028,0,"data_table.s_price","结算价",60,EnumFieldSummany.平均值,"",false,false,true,"",""),
                new CustomReportFields(3029,0,"data_table.discount","折扣",60,EnumFieldSummany.加权折扣,"",false,false,true,"",""),
                new CustomReportFields(3033,0,"data_table.spsums","结算金额",60,EnumFieldSummany.求和,"",false,false,true,"",""),
            });

            // Without cost-price permission, cost price, cost amount and style cost amount (3025,
            // 3030, 3036) get the literal expression null. Their note says the column shows empty.
            // The fields stay in the list.
            if (byviewcost == false)
            {
                arr.SetCalcField(3025, "null", "无成本价权限，显示为空");
                arr.SetCalcField(3030, "null", "无成本价权限，显示为空");
                arr.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }
            // The same masking applies to settlement price, discount and settlement amount (3028,
            // 3029, 3033) when settlement-price permission is missing. Discount is among them, so
            // its weighted summary also goes empty.
            if (byviewprice == false)
            {
                arr.SetCalcField(3028, "null", "无结算价权限，显示为空");
                arr.SetCalcField(3029, "null", "无结算价权限，显示为空");
                arr.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }

            // Bill header and item columns are always offered. Selltype's expression pairs
            // MAX(data_table.selltype_order) with the column itself, and sizeid's uses
            // MAX(data_table.size_showorder). selltype_order is a column that GetReportData adds
            // to the data table after filling it.
            arr.AddRange(new CustomReportFields[]{
            /*********************配货单信息************************/
            new CustomReportFields(3001,0,"data_table.code","单据编号",165,EnumFieldSummany.平均值,"data_table.code",true,true,false,"",""),
            new CustomReportFields(3002,0,"data_table.bill","自编单号",165,EnumFieldSummany.平均值,"data_table.bill",true,true,false,"",""),
            new CustomReportFields(3003,0,"data_table.cz_code","参照单号",165,EnumFieldSummany.平均值,"data_table.cz_code",true,true,false,"",""),
            new CustomReportFields(3004,0,"data_table.selltype","单据类型",80,EnumFieldSummany.平均值,"MAX(data_table.selltype_order),data_table.selltype",true,true,false,"",""),
            new CustomReportFields(3005,0,"data_table.setdepotid","发货地编号",90,EnumFieldSummany.平均值,"data_table.setdepotid",true,true,false,"",""),
            new CustomReportFields(3006,0,"data_table.setdepot_name","发货地名称",90,EnumFieldSummany.平均值,"data_table.setdepot_name",true,true,false,"",""),
            new CustomReportFields(3007,0,"data_table.depotid","收货地编号",90,EnumFieldSummany.平均值,"data_table.depotid",true,true,false,"",""),
            new CustomReportFields(3008,0,"data_table.depot_name","收货地名称",90,EnumFieldSummany.平均值,"data_table.depot_name",true,true,false,"",""),
            new CustomReportFields(3009,0,"data_table.set_date","配货日期",80,EnumFieldSummany.平均值,"data_table.set_date",true,true,false,"",""),
            new CustomReportFields(3010,0,"data_table.bill_commment","单据备注",119,EnumFieldSummany.平均值,"data_table.bill_commment",true,true,false,"",""),
            new CustomReportFields(3011,0,"data_table.cr_name","制单人",70,EnumFieldSummany.平均值,"data_table.cr_name",true,true,false,"",""),
            new CustomReportFields(3012,0,"data_table.cr_date","制单日期",80,EnumFieldSummany.平均值,"data_table.cr_date",true,true,false,"",""),
            new CustomReportFields(3013,0,"data_table.chk_name","审核人",70,EnumFieldSummany.平均值,"data_table.chk_name",true,true,false,"",""),
            new CustomReportFields(3014,0,"data_table.chk_date","审核日期",80,EnumFieldSummany.平均值,"data_table.chk_date",true,true,false,"",""),
            new CustomReportFields(3015,0,"data_table.sure_name","登账人",70,EnumFieldSummany.平均值,"data_table.sure_name",true,true,false,"",""),
            new CustomReportFields(3016,0,"data_table.sure_date","登账日期",80,EnumFieldSummany.平均值,"data_table.sure_date",true,true,false,"",""),
            /**********************************************************/
            new CustomReportFields(3017,0,"data_table.clothingid","款号",80,EnumFieldSummany.平均值,"data_table.clothingid",true,true,false,"",""),
            new CustomReportFields(3018,0,"data_table.styleid","款式编码",80,EnumFieldSummany.平均值,"data_table.styleid",true,true,false,"",""),
            new CustomReportFields(3019,0,"data_table.style_name","款式名称",80,EnumFieldSummany.平均值,"data_table.style_name",true,true,false,"",""),
            new CustomReportFields(3020,0,"data_table.style_help","款式助记码",90,EnumFieldSummany.平均值,"data_table.style_help",true,true,false,"",""),
            new CustomReportFields(3021,0,"data_table.colorid","颜色编号",80,EnumFieldSummany.平均值,"data_table.colorid",true,true,false,"",""),
            new CustomReportFields(3022,0,"data_table.colorname","颜色名称",80,EnumFieldSummany.平均值,"data_table.colorname",true,true,false,"",""),
            new CustomReportFields(3023,0,"data_table.sizeid","款式尺码",80,EnumFieldSummany.平均值,"MAX(data_table.size_showorder)",true,true,false,"",""),
            new CustomReportFields(3024,0,"data_table.nums","配货数量",80,EnumFieldSummany.求和,"",false,false,true,"",""),
            new CustomReportFields(3026,0,"data_table.j_price","原价",60,EnumFieldSummany.平均值,"",false,false,true,"",""),
            new CustomReportFields(3027,0,"data_table.x_price","现价",60,EnumFieldSummany.平均值,"",false,false,true,"",""),
                      
            
            new CustomReportFields(3031,0,"data_table.jpsums","原价金额",80,EnumFieldSummany.求和,"",false,false,true,"",""),
            new CustomReportFields(3032,0,"data_table.xpsums","现价金额",80,EnumFieldSummany.求和,"",false,false,true,"",""),
            new CustomReportFields(3034,0,"data_table.st_xpsums","款式现价金额",100,EnumFieldSummany.求和,"",false,false,true,"",""),
            new CustomReportFields(3035,0,"data_table.st_jpsums","款式原价金额",100,EnumFieldSummany.求和,"",false,false,true,"",""),
            });

            //收发地客户业绩分析详细
            arr.AddRange(publiclogic.GetDepotFields());

            //款式详细
            arr.AddRange(publiclogic.GetStyleFields(byviewcost));

            //收发地客户业绩分析汇总
            arr.AddRange(publiclogic.GetDepotFields2());

            // The second style field set depends on the user type and system parameters, while
            // GetStyleFields above receives only the cost permission flag.
            arr.AddRange(publiclogic.GetStyleFields2(self.UserType, self.SystemParams));
            // Ids from 999001 up are appended last. salestype (999004) pairs
            // MAX(data_table.salestype_order) with the column, and salestype_order is the second
            // column GetReportData adds. Field 999022 reads from base_merc_one instead of
            // data_table, so it depends on that join.
            arr.AddRange(new CustomReportFields[]{
                new CustomReportFields(999001,0,"data_table.bsureyear","配货年份",120,EnumFieldSummany.平均值,"data_table.bsureyear",true,true,false,"",""),
                new CustomReportFields(999002,0,"data_table.bsuremonth","配货月份",120,EnumFieldSummany.平均值,"data_table.bsuremonth",true,true,false,"",""),
                new CustomReportFields(999003,0,"data_table.bsureday","配货天",120,EnumFieldSummany.平均值,"data_table.bsureday",true,true,false,"",""),
                new CustomReportFields(999004,0,"data_table.salestype","销售类型",120,EnumFieldSummany.平均值,"MAX(data_table.salestype_order),data_table.salestype",true,true,false,"",""),
                new CustomReportFields(999005,0,"data_table.style_comment","单据款式备注",120,EnumFieldSummany.平均值,"data_table.style_comment",true,true,false,"",""),
                 new CustomReportFields(999006,0,"data_table.getdepotst_area","收货店铺地区",100,EnumFieldSummany.平均值,"data_table.getdepotst_area",true,true,false,"",""),
                new CustomReportFields(999007,0,"data_table.getdepotst_level","收货店铺等级",100,EnumFieldSummany.平均值,"data_table.getdepotst_level",true,true,false,"",""),
                new CustomReportFields(999008,0,"data_table.getst_depotclassify","收货店铺分级",100,EnumFieldSummany.平均值,"data_table.getst_depotclassify",true,true,false,"",""),
                new CustomReportFields(999009,0,"data_table.getst_depotarea","收货店铺分区",100,EnumFieldSummany.平均值,"data_table.getst_depotarea",true,true,false,"",""),
                new CustomReportFields(999010,0,"data_table.getst_commissioner","收货专员分区",100,EnumFieldSummany.平均值,"data_table.getst_commissioner",true,true,false,"",""),
                new CustomReportFields(999011,0,"data_table.setdepotst_area","发货店铺地区",100,EnumFieldSummany.平均值,"data_table.setdepotst_area",true,true,false,"",""),
                new CustomReportFields(999012,0,"data_table.setdepotst_level","发货店铺等级",100,EnumFieldSummany.平均值,"data_table.setdepotst_level",true,true,false,"",""),
                new CustomReportFields(999013,0,"data_table.setst_depotclassify","发货店铺分级",100,EnumFieldSummany.平均值,"data_table.setst_depotclassify",true,true,false,"",""),
                new CustomReportFields(999014,0,"data_table.setst_depotarea","发货店铺分区",100,EnumFieldSummany.平均值,"data_table.setst_depotarea",true,true,false,"",""),
                new CustomReportFields(999015,0,"data_table.setst_commissioner","发货专员分区",100,EnumFieldSummany.平均值,"data_table.setst_commissioner",true,true,false,"",""),
                new CustomReportFields(999016,0,"data_table.getst_mchclassfy","收货结算方分级",100,EnumFieldSummany.平均值,"data_table.getst_mchclassfy",true,true,false,"",""),
                new CustomReportFields(999017,0,"data_table.getst_mcharea","收货结算方分区",100,EnumFieldSummany.平均值,"data_table.getst_mcharea",true,true,false,"",""),
                new CustomReportFields(999018,0,"data_table.getst_mchcommissioner","收货结算方专员",100,EnumFieldSummany.平均值,"data_table.getst_mchcommissioner",true,true,false,"",""),
                new CustomReportFields(999019,0,"data_table.setst_mchclassfy","发货结算方分级",100,EnumFieldSummany.平均值,"data_table.setst_mchclassfy",true,true,false,"",""),
                new CustomReportFields(999020,0,"data_table.setst_mcharea","发货结算方分区",100,EnumFieldSummany.平均值,"data_table.setst_mcharea",true,true,false,"",""),
                new CustomReportFields(999021,0,"data_table.setst_mchcommissioner","发货结算方专员",100,EnumFieldSummany.平均值,"data_table.setst_mchcommissioner",true,true,false,"",""),
                new CustomReportFields(999022,0,"base_merc_one.m_type","机构类别",100,EnumFieldSummany.平均值,"base_merc_one.m_type",true,true,false,"",""),
                new CustomReportFields(999023,0,"data_table.oldclothing","旧货号",120,EnumFieldSummany.平均值,"data_table.oldclothing",true,true,false,"","")
            });
            // The whole array, including any null-masked expressions, is serialized to JSON and
            // handed back as Data.
            entity.Data = JsonHelper.ModelToJson<CustomReportFieldsArray>(arr);
            return entity;
        }




        /// <summary>
        /// Returns no rows. It prepares temp tables in the report database and returns the FROM
        /// clause for the caller's query.
        /// </summary>
        [ApiAttr("report.customquota.data.get", "获取商品配货单自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity entity = new CloudDataEntity();
            // The DbReport is disposed when the block ends, so all table work, including the
            // ALTERs, happens on this one connection.
            using (DbReport factory = self.GetDbReport())
            {
                DAPublicReportFields daFields = new DAPublicReportFields();
                DAQuotaReport da = new DAQuotaReport();

                // Each temp table name is the session's GetTempTable prefix plus a fixed suffix
                // (STYLE, MERCO, DATA), giving three distinct tables per call.
                string style = self.GetTempTable + "STYLE";
                // Fills the style table from the request parameters. The final query inner-joins
                // it as base_style on data_table.style_id.
                daFields.Insertbase_style(factory, style, self.Params);

                string mercO = self.GetTempTable + "MERCO";
                // Fills the organisation table that is joined as base_merc_one on
                // data_table.depot_id and supplies field 999022.
                daFields.Insertbase_merc_one(factory, mercO, self.Params);

                string dataTable = self.GetTempTable + "DATA";
                // Fills the main data table. It must exist before the ALTER TABLE statements below
                // can add columns to it.
                da.Insertdata_table(factory, dataTable, self.Params);

                //增加单据类型排序列
                factory.Execute("ALTER TABLE " + dataTable + " ADD selltype_order VARCHAR(50);", new { });
                // After the column is added, UpdateMainShowOrder fills selltype_order from
                // selltype, using 3000 and the request parameters. Field 3004 reads this column
                // with MAX, so it must be filled before the query runs.
                daFields.UpdateMainShowOrder(factory, dataTable, "selltype_order", "selltype", 3000, "", "", self.Params);

                //增加销售类型排序列
                factory.Execute("ALTER TABLE " + dataTable + " ADD salestype_order VARCHAR(50);", new { });
                // Same two-step pattern for salestype_order, which field 999004 uses. This one
                // passes 3010 where the sell-type call passes 3000.
                daFields.UpdateMainShowOrder(factory, dataTable, "salestype_order", "salestype", 3010, "", "", self.Params);

                // The aliases must match the prefixes used in GetFields. Both joins are inner
                // joins, so a data row with no matching style id or depot id drops out of the
                // report.
                entity.Data = "FROM " + dataTable + @" AS data_table 
                  inner join " + style + @" AS base_style on data_table.style_id=base_style.id 
                  inner join " + mercO + @" AS base_merc_one on base_merc_one.id=data_table.depot_id";
            }
            // The entity is returned after the using block has disposed the DbReport. Data holds
            // only the FROM text with the generated table names.
            return entity;
        }
    }
}
