/*
 * Exposes two report API operations for goods shipment documents that a caller uses together: one
 * returns the list of selectable report columns as JSON, the other builds temporary tables and
 * returns the SQL FROM clause those columns are read from. GetFields reads the caller's cost and
 * price viewing rights from the request and replaces the protected columns with null expressions
 * when a right is missing. GetReportData fills style, organisation and shipment-data temp tables
 * through the data-access classes, adds two ordering columns for document type and sales type, and
 * joins the three tables under fixed aliases. Column expressions from GetFields are qualified with
 * Token.data_table and Token.base_merc_one, so they only bind if those tokens match the aliases in
 * the returned FROM text.
 */
using System.Collections.Generic;
using Cloud.Public;
using RENVAREX.Report.DataAccess;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    [ApiAttr("自定义报表商品发货单")]
    public class BLSellReport : BaseBusiness
    {
        /// <summary>
        /// Builds the column catalogue in a fixed order: cost and price columns first, then
        /// document, style, quantity and amount columns, then the shared depot and style columns
        /// from BLPublicReportFields, then the 999xxx and 99999xxx columns. The caller receives
        /// them as JSON in this same order.
        /// </summary>
        [ApiAttr("report.customsell.fields.get", "获取商品发货单自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            CloudDataEntity result = new CloudDataEntity();
            CustomReportFieldsArray infoList = new CustomReportFieldsArray();
            BLPublicReportFields blPublic = new BLPublicReportFields();

            DbObject argsObj = this.self.GetDbObject;
            // The two flags decide which columns are blanked below; byviewcost is also passed on
            // to GetStyleFields further down.
            bool byviewcost = argsObj.GetBoolean("byviewcost");//是否授权成本价
            bool byviewPrice = argsObj.GetBoolean("byviewprice");//是否授权售价

            // Only the permission-sensitive money columns go in this first batch, so the masking
            // just below can target them right after they are added. Summed amount columns carry
            // an empty seventh argument and flags false,false,true, while discount 3029 is
            // averaged and uses the true,true,false flags of the text columns.
            infoList.AddRange(new CustomReportFields[] { 
                new CustomReportFields(3025,0,Token.data_table + "." + Token.j_cost,"成本价",60,EnumFieldSummany.文本,"",false,false,true),
                new CustomReportFields(3030,0,Token.data_table + "." + Token.jcsums,"成本金额",60,EnumFieldSummany.求和,"",false,false,true),
                new CustomReportFields(3036,0,Token.data_table + "." + Token.st_jcsums,"款式实际成本金额",80,EnumFieldSummany.求和,"",false,false,true),
                new CustomReportFields(3037,0,Token.data_table + "." + Token.style_h_cost,"款式计划成本单价",120,EnumFieldSummany.求和,"",false,false,true),
                new CustomReportFields(3038,0,Token.data_table + "." + Token.st_hcsums,"款式计划成本金额",120,EnumFieldSummany.求和,"",false,false,true),
                new CustomReportFields(3028,0,Token.data_table + "." + Token.s_price,"结算价",60,EnumFieldSummany.文本,"",false,false,true),
                new CustomReportFields(3029,0,Token.data_table + "." + Token.discount,"折扣",60,EnumFieldSummany.平均,"",true,true,false),
                new CustomReportFields(3033,0,Token.data_table + "." + Token.spsums,"结算金额",60,EnumFieldSummany.求和,"",false,false,true)
                
            });
            //成本价与售价
            if (!byviewcost)//如果没有授权成本价
            {
                // SetCalcField is called by numeric id, and these calls come after the first
                // AddRange so the ids are already in the list. Each masked column keeps its place
                // but its expression becomes the SQL literal null with a note. For example,
                // without cost rights column 3030 still appears, but every row yields null, so its
                // sum is null as well.
                infoList.SetCalcField(3025, "null", "无成本价权限，显示为空");
                infoList.SetCalcField(3030, "null", "无成本价权限，显示为空");
                infoList.SetCalcField(3036, "null", "无成本价权限，显示为空");//款式实际成本金额
                infoList.SetCalcField(3037, "null", "无成本价权限，显示为空");//款式计划成本单价
                infoList.SetCalcField(3038, "null", "无成本价权限，显示为空");//款式计划成本金额
            }
            if (!byviewPrice)//如果没有授权售价
            {
                // Settlement price, discount and settlement amount get the same masking. The two
                // checks are independent, so a user lacking both rights gets all eight columns of
                // the first batch nulled.
                infoList.SetCalcField(3028, "null", "无结算价权限，显示为空");
                infoList.SetCalcField(3029, "null", "无结算价权限，显示为空");
                infoList.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }

            // Text columns repeat their own expression as the seventh argument. Column 3004
            // instead pairs MAX of selltype_order with selltype, and 3023 uses MAX of
            // size_showorder, so both depend on those ordering columns existing in the data table.
            // Ids 3024 to 3035 are quantities, unit prices and amounts with the empty seventh
            // argument, like the first batch.
            infoList.AddRange(new CustomReportFields[] { 
                new CustomReportFields(3001,0,Token.data_table + "." + Token.code,"单据编号",165,EnumFieldSummany.文本,Token.data_table + "." + Token.code,true,true,false),
                new CustomReportFields(3002,0,Token.data_table + "." + Token.bill,"自编单号",165,EnumFieldSummany.文本,Token.data_table + "." + Token.bill,true,true,false),
                new CustomReportFields(3003,0,Token.data_table + "." + Token.cz_code,"参照单号",165,EnumFieldSummany.文本,Token.data_table + "." + Token.cz_code,true,true,false),
                new CustomReportFields(3004,0,Token.data_table + "." + Token.selltype,"单据类型",80,EnumFieldSummany.文本,"MAX(" + Token.data_table + "." + Token.selltype_order + ")," + Token.data_table + "." + Token.selltype,true,true,false),
                new CustomReportFields(3005,0,Token.data_table + "." + Token.setdepotid,"发货地编号",90,EnumFieldSummany.文本,Token.data_table + "." + Token.setdepotid,true,true,false),
                new CustomReportFields(3006,0,Token.data_table + "." + Token.setdepot_name,"发货地名称",90,EnumFieldSummany.文本,Token.data_table + "." + Token.setdepot_name,true,true,false),
                new CustomReportFields(3007,0,Token.data_table + "." + Token.depotid,"收货地编号",90,EnumFieldSummany.文本,Token.data_table + "." + Token.depotid,true,true,false),
                new CustomReportFields(3008,0,Token.data_table + "." + Token.depot_name,"收货地名称",90,EnumFieldSummany.文本,Token.data_table + "." + Token.depot_name,true,true,false),
                new CustomReportFields(3009,0,Token.data_table + "." + Token.set_date,"发货日期",80,EnumFieldSummany.文本,Token.data_table + "." + Token.set_date,true,true,false),
                new CustomReportFields(3010,0,Token.data_table + "." + Token.bill_commment,"单据备注",119,EnumFieldSummany.文本,Token.data_table + "." + Token.bill_commment,true,true,false),
                new CustomReportFields(3011,0,Token.data_table + "." + Token.cr_name,"制单人",70,EnumFieldSummany.文本,Token.data_table + "." + Token.cr_name,true,true,false),
                new CustomReportFields(3012,0,Token.data_table + "." + Token.cr_date,"制单日期",80,EnumFieldSummany.文本,Token.data_table + "." + Token.cr_date,true,true,false),
                new CustomReportFields(3013,0,Token.data_table + "." + Token.chk_name,"审核人",70,EnumFieldSummany.文本,Token.data_table + "." + Token.chk_name,true,true,false),
                new CustomReportFields(3014,0,Token.data_table + "." + Token.chk_date,"审核日期",80,EnumFieldSummany.文本,Token.data_table + "." + Token.chk_date,true,true,false),
                new CustomReportFields(3015,0,Token.data_table + "." + Token.sure_name,"登账人",70,EnumFieldSummany.文本,Token.data_table + "." + Token.sure_name,true,true,false),
                new CustomReportFields(3016,0,Token.data_table + "." + Token.sure_date,"登账日期",80,EnumFieldSummany.文本,Token.data_table + "." + Token.sure_date,true,true,false),
                new CustomReportFields(3017,0,Token.data_table + "." + Token.clothingid,"款号",80,EnumFieldSummany.文本,Token.data_table + "." + Token.clothingid,true,true,false),
                new CustomReportFields(3018,0,Token.data_table + "." + Token.styleid,"款式编码",80,EnumFieldSummany.文本,Token.data_table + "." + Token.styleid,true,true,false),
                new CustomReportFields(3019,0,Token.data_table + "." + Token.style_name,"款式名称",80,EnumFieldSummany.文本,Token.data_table + "." + Token.style_name,true,true,false),
                new CustomReportFields(3020,0,Token.data_table + "." + Token.style_help,"款式助记码",90,EnumFieldSummany.文本,Token.data_table + "." + Token.style_help,true,true,false),
                new CustomReportFields(3021,0,Token.data_table + "." + Token.colorid,"颜色编号",80,EnumFieldSummany.文本,Token.data_table + "." + Token.colorid,true,true,false),
                new CustomReportFields(3022,0,Token.data_table + "." + Token.colorname,"颜色名称",80,EnumFieldSummany.文本,Token.data_table + "." + Token.colorname,true,true,false),
                new CustomReportFields(3023,0,Token.data_table + "." + Token.sizeid,"款式尺码",80,EnumFieldSummany.文本,"MAX(" + Token.data_table + "." + Token.size_showorder + ")",true,true,false),
                new CustomReportFields(3024,0,Token.data_table + "." + Token.nums,"发货数量",80,EnumFieldSummany.求和,"",false,false,true),
                new CustomReportFields(3026,0,Token.data_table + "." + Token.j_price,"原价",60,EnumFieldSummany.文本,"",false,false,true),
                new CustomReportFields(3027,0,Token.data_table + "." + Token.x_price,"现价",60,EnumFieldSummany.文本,"",false,false,true),
                new CustomReportFields(3031,0,Token.data_table + "." + Token.jpsums,"原价金额",80,EnumFieldSummany.求和,"",false,false,true),
                new CustomReportFields(3032,0,Token.data_table + "." + Token.xpsums,"现价金额",80,EnumFieldSummany.求和,"",false,false,true),
                new CustomReportFields(3034,0,Token.data_table + "." + Token.st_xpsums,"款式现价金额",100,EnumFieldSummany.求和,"",false,false,true),
                new CustomReportFields(3035,0,Token.data_table + "." + Token.st_jpsums,"款式原价金额",100,EnumFieldSummany.求和,"",false,false,true),
            });
            // The shared column sets are appended after the local ones. GetStyleFields receives
            // the cost right, and GetStyleFields2 receives the user type and system parameters of
            // the current session.
            infoList.AddRange(blPublic.GetDepotFields());//仓库数据
            infoList.AddRange(blPublic.GetStyleFields(byviewcost));//款式数据
            infoList.AddRange(blPublic.GetDepotFields2());//机构2数据
            infoList.AddRange(blPublic.GetStyleFields2(this.self.UserType,this.self.SystemParams));//款式2数据  
            #region 添加的字段
            // Ids 999001 to 999020 cover the shipment year, month and day, the receiving posting
            // date, and the area, level, classification and commissioner attributes of the
            // receiving and sending shops and settlement parties. All are text columns that repeat
            // their own expression.
            infoList.AddRange(new CustomReportFields[] {  
                 new CustomReportFields(999001,0,Token.data_table +"."+ Token.sureyear,"发货年份",120,EnumFieldSummany.文本,Token.data_table +"."+ Token.sureyear,true,true,false),
                 new CustomReportFields(999002, 0,Token.data_table +"."+Token.suremonth,"发货月份",120,EnumFieldSummany.文本,Token.data_table +"."+Token.suremonth,true,true,false),
                 new CustomReportFields(999003, 0,Token.data_table +"."+Token.sureday,"发货天",120,EnumFieldSummany.文本,Token.data_table +"."+Token.sureday,true,true,false),
                 new CustomReportFields(999004, 0,Token.data_table +"."+Token.getsure_date,"收货登账日期",120,EnumFieldSummany.文本,Token.data_table +"."+Token.getsure_date,true,true,false),
                 new CustomReportFields(999005, 0,Token.data_table +"."+Token.getdepotst_area,"收货店铺地区",100,EnumFieldSummany.文本,Token.data_table +"."+Token.getdepotst_area,true,true,false),
                 new CustomReportFields(999006, 0,Token.data_table +"."+Token.getdepotst_level,"收货店铺等级",100,EnumFieldSummany.文本,Token.data_table +"."+Token.getdepotst_level,true,true,false),
                 new CustomReportFields(999007, 0,Token.data_table +"."+Token.getst_depotclassify,"收货店铺分级",100,EnumFieldSummany.文本,Token.data_table +"."+Token.getst_depotclassify,true,true,false),
                 new CustomReportFields(999008, 0,Token.data_table +"."+Token.getst_depotarea,"收货店铺分区",100,EnumFieldSummany.文本,Token.data_table +"."+Token.getst_depotarea,true,true,false),
                 new CustomReportFields(999009, 0,Token.data_table +"."+Token.getst_commissioner,"收货专员分区",100,EnumFieldSummany.文本,Token.data_table +"."+Token.getst_commissioner,true,true,false),
                 new CustomReportFields(999010, 0,Token.data_table +"."+Token.setdepotst_area,"发货店铺地区",100,EnumFieldSummany.文本,Token.data_table +"."+Token.setdepotst_area,true,true,false),
                 new CustomReportFields(999011, 0,Token.data_table +"."+Token.setdepotst_level,"发货店铺等级",100,EnumFieldSummany.文本,Token.data_table +"."+Token.setdepotst_level,true,true,false),
                 new CustomReportFields(999012, 0,Token.data_table +"."+Token.setst_depotclassify,"发货店铺分级",100,EnumFieldSummany.文本,Token.data_table +"."+Token.setst_depotclassify,true,true,false),
                 new CustomReportFields(999013, 0,Token.data_table +"."+Token.setst_depotarea,"发货店铺分区",100,EnumFieldSummany.文本,Token.data_table +"."+Token.setst_depotarea,true,true,false),
                 new CustomReportFields(999014, 0,Token.data_table +"."+Token.setst_commissioner,"发货专员分区",100,EnumFieldSummany.文本,Token.data_table +"."+Token.setst_commissioner,true,true,false),
                 new CustomReportFields(999015, 0,Token.data_table +"."+Token.getst_mchclassfy,"收货结算方分级",100,EnumFieldSummany.文本,Token.data_table +"."+Token.getst_mchclassfy,true,true,false),
                 new CustomReportFields(999016, 0,Token.data_table +"."+Token.getst_mcharea,"收货结算方分区",100,EnumFieldSummany.文本,Token.data_table +"."+Token.getst_mcharea,true,true,false),
                 new CustomReportFields(999017, 0,Token.data_table +"."+Token.getst_mchcommissioner,"收货结算方专员",100,EnumFieldSummany.文本,Token.data_table +"."+Token.getst_mchcommissioner,true,true,false),
                 new CustomReportFields(999018, 0,Token.data_table +"."+Token.setst_mchclassfy,"发货结算方分级",100,EnumFieldSummany.文本,Token.data_table +"."+Token.setst_mchclassfy,true,true,false),
                 new CustomReportFields(999019, 0,Token.data_table +"."+Token.setst_mcharea,"发货结算方分区",100,EnumFieldSummany.文本,Token.data_table +"."+Token.setst_mcharea,true,true,false),
                 new CustomReportFields(999020, 0,Token.data_table +"."+Token.setst_mchcommissioner,"发货结算方专员",100,EnumFieldSummany.文本,Token.data_table +"."+Token.setst_mchcommissioner,true,true,false)
            });
            // Column 99999005 is the only one here read from base_merc_one rather than data_table,
            // so it relies on the organisation join in the FROM clause from GetReportData. Column
            // 99999004 uses MAX of size_showorder like 3023. Column 99999013 pairs MAX of
            // salestype_order with salestype, and GetReportData adds and fills that column.
            infoList.AddRange(new CustomReportFields[] {  
                 new CustomReportFields(99999001, 0,Token.data_table +"."+Token.style_comment,"单据款式备注",120,EnumFieldSummany.文本,Token.data_table +"."+Token.style_comment,true,true,false),
                 new CustomReportFields(99999002, 0,Token.data_table +"."+Token.setst_sup_area ,"发货店铺督导分区",120,EnumFieldSummany.文本,Token.data_table +"."+Token.setst_sup_area ,true,true,false),
                 new CustomReportFields(99999003, 0,Token.data_table +"."+Token.getst_sup_area ,"收货店铺督导分区",120,EnumFieldSummany.文本,Token.data_table +"."+Token.getst_sup_area ,true,true,false),
                 new CustomReportFields(99999004, 0,Token.data_table +"."+Token.size_name ,"尺码名称",80,EnumFieldSummany.文本,"MAX("+Token.data_table +"."+Token.size_showorder +")",true,true,false),
                 new CustomReportFields(99999005, 0, Token.base_merc_one + "." + Token.m_type, "机构类别", 100, EnumFieldSummany.文本, Token.base_merc_one + "." + Token.m_type, true, true, false),
                 new CustomReportFields(99999006, 0, Token.data_table + "." + Token.oldclothing, "旧货号", 120, EnumFieldSummany.文本, Token.data_table + "." + Token.oldclothing, true, true, false),
                 new CustomReportFields(99999007, 0, Token.data_table + "." + Token.backrate, "退换货率", 100, EnumFieldSummany.文本, Token.data_table + "." + Token.backrate, true, true, false),
                 new CustomReportFields(99999008, 0, Token.data_table + "." + Token.backdate, "退货日期", 88, EnumFieldSummany.文本, Token.data_table + "." + Token.backdate, true, true, false),
                 new CustomReportFields(99999009, 0, Token.data_table + "." + Token.indent_code, "需求单号", 170, EnumFieldSummany.文本, Token.data_table + "." + Token.indent_code, true, true, false), 
                 new CustomReportFields(99999010, 0, Token.data_table + "." + Token.get_name, "收货人", 88, EnumFieldSummany.文本, Token.data_table + "." + Token.get_name, true, true, false), 
                 new CustomReportFields(99999011, 0, Token.data_table + "." + Token.get_phone, "收货电话", 100, EnumFieldSummany.文本, Token.data_table + "." + Token.get_phone, true, true, false),
                 new CustomReportFields(99999012, 0, Token.data_table + "." + Token.get_address, "收货地址", 170, EnumFieldSummany.文本, Token.data_table + "." + Token.get_address, true, true, false), 
                 new CustomReportFields(99999013, 0, Token.data_table + "." + Token.salestype, "销售类型", 120, EnumFieldSummany.文本, "MAX(" + Token.data_table + "." + Token.salestype_order + ")," + Token.data_table + "." + Token.salestype, true, true, false),
                 new CustomReportFields(99999014, 0, Token.data_table + "." + Token.wms_name, "PDA状态", 120, EnumFieldSummany.文本, Token.data_table + "." + Token.wms_name, true, true, false),
                 new CustomReportFields(99999015, 0, Token.data_table + "." + Token.sell_date, "发货天数", 120, EnumFieldSummany.文本, Token.data_table + "." + Token.sell_date, true, true, false),
                 new CustomReportFields(99999016, 0, Token.data_table + "." + Token.exp_number, "快递单号", 120, EnumFieldSummany.文本, Token.data_table + "." + Token.exp_number, true, true, false)
            });
            #endregion
            // The whole list is serialised into Data in insertion order; this method runs no
            // database query of its own.
            result.Data = JsonHelper.ModelToJson(infoList);
            return result;
        }

        /// <summary>
        /// Returns SQL text rather than rows: Data holds a FROM clause over three temp tables and
        /// MessageInfo holds a drop statement for the data table.
        /// </summary>
        [ApiAttr("report.customsell.data.get", "获取商品发货单自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            var result = new CloudDataEntity();
            // The report connection is disposed when this block ends, so every temp-table step
            // below runs inside it.
            using (DbReport dbReport = this.self.GetDbReport())//开启外部数据库连接
            {
                DAPublicReportFields dao = new DAPublicReportFields();
                DASellReport daReport = new DASellReport();
                //获取款式数据
                string strStyleName = this.self.GetTempTable + "STYLE";
                // The style and organisation tables are filled first from the same request
                // parameters. The data table built next is joined to them by style_id and
                // depot_id.
                dao.Insertbase_style(dbReport, strStyleName, this.self.Params);
                //获取机构数据
                string strMerchanName =this.self.GetTempTable + "MERCO";
                dao.Insertbase_merc_one(dbReport, strMerchanName, this.self.Params);
                //获取数据
                string strDataName = this.self.GetTempTable + "DATA";
                // The data table must exist at this point, because the ALTER TABLE statements
                // below add columns to it.
                daReport.Insertdata_table(dbReport, strDataName, this.self.Params);
                //单据类型
                dbReport.Execute("ALTER TABLE " + strDataName + " ADD "+Token.selltype_order+" VARCHAR(50);", new ExecuteOption());
                // The ordering column is first added as VARCHAR(50) and then filled by
                // UpdateMainShowOrder from the selltype values. Column 3004 in GetFields reads MAX
                // of this column, so dropping either step leaves that expression pointing at a
                // missing or empty column.
                dao.UpdateMainShowOrder(dbReport, strDataName, Token.selltype_order, Token.selltype, 3000, "", "", this.self.Params);
                //销售类型
                dbReport.Execute("ALTER TABLE " + strDataName + " ADD " + Token.salestype_order + " VARCHAR(50);", new ExecuteOption());
                // Sales type gets the same two steps for column 99999013, with 3010 passed where
                // the document-type call passed 3000.
                dao.UpdateMainShowOrder(dbReport, strDataName, Token.salestype_order, Token.salestype, 3010, "", "", this.self.Params);
                
                //返回
                result.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id"
                    , strDataName, strStyleName, strMerchanName);
                // The inner joins drop any data row whose style_id or depot_id has no match in the
                // style or organisation table. The drop statement is built from the same generated
                // data-table name used in the FROM clause.
                result.MessageInfo = string.Format(@"drop table {0};", strDataName);
            }
            return result;
        }
    }
}
