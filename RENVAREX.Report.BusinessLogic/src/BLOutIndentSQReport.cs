/*
 * Serves two report API calls for normal return applications. GetFields builds the column
 * catalogue and serializes it to JSON. It adds cost and price columns first, then sets them to a
 * null expression when the caller lacks the matching view right. After those come document, style
 * and amount columns, shared depot and style columns from BLPublicReportFields, and the 999xxx
 * custom columns. GetReportData fills tables named from self.GetTempTable, adds two sort-order
 * columns, and returns only a FROM clause. The column expressions declared here all use the
 * data_table alias that this FROM clause defines, so the two calls must stay in step.
 */
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;

using RENVAREX.Report.DataAccess;
using System.Collections.Generic;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 正常申请退货自定义报表
    /// </summary>
    [ApiAttr("自定义报表正常申请退货")]
    public class BLOutIndentSQReport : BaseBusiness
    {

        /// <summary>
        /// 获取表格字段
        /// </summary>
        [ApiAttr("report.customoutindentsq.fields.get", "获取正常申请退货自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            CloudDataEntity result = new CloudDataEntity();
            CustomReportFieldsArray field_list = new CustomReportFieldsArray();
            BLPublicReportFields part = new BLPublicReportFields();
            // Both permission flags come from the request's parameter object and only decide which
            // money columns are blanked; the columns themselves stay in the list either way.
            DbObject para = self.GetDbObject;
            bool byviewcost = para.GetBoolean("byviewcost");
            bool byviewprice = para.GetBoolean("byviewprice");

            // The six cost and price columns go in first, and the permission blocks below act on
            // exactly these ids. The sum columns use 求和 (sum), discount uses 百分比 (percentage), and
            // the unit prices use 无 (none).
            field_list.AddRange(new CustomReportFields[] {
                new CustomReportFields(3025, 0, "data_table.j_cost",    "成本价",       60.0,   EnumFieldSummany.无, "",  false,  false,  true, "", ""),
                new CustomReportFields(3030, 0, "data_table.jcsums",    "成本金额",     60.0,   EnumFieldSummany.求和, "",  false,  false,  true, "", ""),
                new CustomReportFields(3036, 0, "data_table.st_jcsums", "款式成本金额", 80.0,   EnumFieldSummany.求和, "",  false,  false,  true, "", ""),
                new CustomReportFields(3028, 0, "data_table.s_price",   "结算价",       60.0,   EnumFieldSummany.无, "",  false,  false,  true, "", ""),
                new CustomReportFields(3029, 0, "data_table.discount",  "折扣",         60.0,   EnumFieldSummany.百分比,"",  false,  false,  true, "", ""),
                new CustomReportFields(3033, 0, "data_table.spsums",    "结算金额",     60.0,   EnumFieldSummany.求和, "",  false,  false,  true, "", "")
            });
            // Example: byviewcost false and byviewprice true gives columns 3025, 3030 and 3036 the
            // expression null, while 3028, 3029 and 3033 keep their normal values.
            if (!byviewcost)
            {
                field_list.SetCalcField(3025, "null", "无成本价权限，显示为空");
                field_list.SetCalcField(3030, "null", "无成本价权限，显示为空");
                field_list.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }

            // Works independently of the cost block, so a caller with neither right gets all six
            // columns as null.
            if (!byviewprice)
            {
                field_list.SetCalcField(3028, "null", "无结算价权限，显示为空");
                field_list.SetCalcField(3029, "null", "无结算价权限，显示为空");
                field_list.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }

            // Descriptive columns repeat their own expression as the seventh argument and pass
            // true, true, false. Quantity and amount columns leave it empty and pass false, false,
            // true. The ids skip 3025, 3028 to 3030, 3033 and 3036 because those were added above.
            // Selltype and sizeid use a MAX over an order column instead of the plain value.
            field_list.AddRange(new CustomReportFields[] {
            new CustomReportFields(3001, 0, "data_table.code","单据编号",165.0,EnumFieldSummany.无,"data_table.code",true,true,false, "", ""),
            new CustomReportFields(3002, 0, "data_table.bill","自编单号",165.0,EnumFieldSummany.无,"data_table.bill",true,true,false, "", ""),
            new CustomReportFields(3003, 0, "data_table.cz_code","参照单号",165.0,EnumFieldSummany.无,"data_table.cz_code",true,true,false, "", ""),

            new CustomReportFields(3004, 0, "data_table.selltype","单据类型",80.0,EnumFieldSummany.无,"MAX(data_table.selltype_order),data_table.selltype",true,true,false, "", ""),
            new CustomReportFields(3005, 0, "data_table.setdepotid","退货仓店编号",100.0,EnumFieldSummany.无,"data_table.setdepotid",true,true,false, "", ""),
            new CustomReportFields(3006, 0, "data_table.setdepot_name","仓店名称",80.0,EnumFieldSummany.无,"data_table.setdepot_name",true,true,false, "", ""),
            new CustomReportFields(3007, 0, "data_table.depotid","收货地编号",90.0,EnumFieldSummany.无,"data_table.depotid",true,true,false, "", ""),
            new CustomReportFields(3008, 0, "data_table.depot_name","收货地名称",90.0,EnumFieldSummany.无,"data_table.depot_name",true,true,false, "", ""),
            new CustomReportFields(3009, 0, "data_table.set_date","申请日期",80.0,EnumFieldSummany.无,"data_table.set_date",true,true,false, "", ""),
            new CustomReportFields(3010, 0, "data_table.bill_commment","单据备注",80.0,EnumFieldSummany.无,"data_table.bill_commment",true,true,false, "", ""),
            new CustomReportFields(3011, 0, "data_table.cr_name","制单人",70.0,EnumFieldSummany.无,"data_table.cr_name",true,true,false, "", ""),
            new CustomReportFields(3012, 0, "data_table.cr_date","制单日期",80.0,EnumFieldSummany.无,"data_table.cr_date",true,true,false, "", ""),
            new CustomReportFields(3013, 0, "data_table.chk_name","审核人",70.0,EnumFieldSummany.无,"data_table.chk_name",true,true,false, "", ""),
            new CustomReportFields(3014, 0, "data_table.chk_date","审核日期",80.0,EnumFieldSummany.无,"data_table.chk_date",true,true,false, "", ""),
            new CustomReportFields(3015, 0, "data_table.sure_name","登账人",70.0,EnumFieldSummany.无,"data_table.sure_name",true,true,false, "", ""),
            new CustomReportFields(3016, 0, "data_table.sure_date","登账日期",80.0,EnumFieldSummany.无,"data_table.sure_date",true,true,false, "", ""),
            new CustomReportFields(3017, 0, "data_table.clothingid","款号",80.0,EnumFieldSummany.无,"data_table.clothingid",true,true,false, "", ""),
            new CustomReportFields(3018, 0, "data_table.styleid","款式编码",80.0,EnumFieldSummany.无,"data_table.styleid",true,true,false, "", ""),
            new CustomReportFields(3019, 0, "data_table.style_name","款式名称",80.0,EnumFieldSummany.无,"data_table.style_name",true,true,false, "", ""),
            new CustomReportFields(3020, 0, "data_table.style_help","款式助记码",90.0,EnumFieldSummany.无,"data_table.style_help",true,true,false, "", ""),
            new CustomReportFields(3021, 0, "data_table.colorid","颜色编号",80.0,EnumFieldSummany.无,"data_table.colorid",true,true,false, "", ""),
            new CustomReportFields(3022, 0, "data_table.colorname","颜色名称",80.0,EnumFieldSummany.无,"data_table.colorname",true,true,false, "", ""),
            new CustomReportFields(3023, 0, "data_table.sizeid","款式尺码",80.0,EnumFieldSummany.无,"MAX(data_table.size_showorder)",true,true,false, "", ""),
            new CustomReportFields(3024, 0, "data_table.nums","退货数量",80.0,EnumFieldSummany.求和,"",false,false,true, "", ""),
            new CustomReportFields(3026, 0, "data_table.j_price","原价",60.0,EnumFieldSummany.无,"",false,false,true, "", ""),
            new CustomReportFields(3027, 0, "data_table.x_price","现价",60.0,EnumFieldSummany.无,"",false,false,true, "", ""),

           
            new CustomReportFields(3031, 0, "data_table.jpsums","原价金额",80.0,EnumFieldSummany.求和,"",false,false,true, "", ""),
            new CustomReportFields(3032, 0, "data_table.xpsums","现价金额",80.0,EnumFieldSummany.求和,"",false,false,true, "", ""),

            new CustomReportFields(3034, 0, "data_table.st_xpsums","款式现价金额",100.0,EnumFieldSummany.求和,"",false,false,true, "", ""),
            new CustomReportFields(3035, 0, "data_table.st_jpsums","款式原价金额",100.0,EnumFieldSummany.求和,"",false,false,true, "", "")});



            // The shared depot and style columns come from BLPublicReportFields, so their ids and
            // expressions are defined there, not in this list.
            field_list.AddRange(part.GetDepotFields());//获取店铺相关字段
            // Receives the same cost flag that drives the blanking above.
            field_list.AddRange(part.GetStyleFields(byviewcost));//获取款式相关字段


            field_list.AddRange(part.GetDepotFields2());//获取店铺相关字段
            // This second style set depends on the caller's user type and the system parameters,
            // so the column list can differ between users.
            field_list.AddRange(part.GetStyleFields2(self.UserType, self.SystemParams));//获取款式相关字段

            //自定义字段开始
            field_list.AddRange(new CustomReportFields[] {
                new CustomReportFields(999001,0,"data_table.sqsureyear","正常退货申请年份",120,EnumFieldSummany.无,"data_table.sqsureyear",true,true,false, "", ""),
                new CustomReportFields(999002,0,"data_table.sqsuremonth","正常退货申请月份",120,EnumFieldSummany.无,"data_table.sqsuremonth",true,true,false, "", ""),
                new CustomReportFields(999003,0,"data_table.sqsureday","正常退货申请天",120,EnumFieldSummany.无,"data_table.sqsureday",true,true,false, "", ""),

                new CustomReportFields(999004,0, "data_table.salestype", "销售类型", 120, EnumFieldSummany.无,"MAX(data_table.salestype_order),data_table.salestype", true, true, false,"",""),

                new CustomReportFields(999005,0,"data_table.style_comment","单据款式备注",120,EnumFieldSummany.无,"data_table.style_comment",true,true,false, "", ""),

                new CustomReportFields(999006,0,"data_table.getdepotst_area","收货店铺地区",100,EnumFieldSummany.无,"data_table.getdepotst_area",true,true,false, "", ""),
                new CustomReportFields(999007,0,"data_table.getdepotst_level","收货店铺等级",100,EnumFieldSummany.无,"data_table.getdepotst_level",true,true,false, "", ""),
                new CustomReportFields(999008,0,"data_table.getst_depotclassify","收货店铺分级",100,EnumFieldSummany.无,"data_table.getst_depotclassify",true,true,false, "", ""),
                new CustomReportFields(999009,0,"data_table.getst_depotarea","收货店铺分区",100,EnumFieldSummany.无,"data_table.getst_depotarea",true,true,false, "", ""),
                new CustomReportFields(999010,0,"data_table.getst_commissioner","收货专员分区",100,EnumFieldSummany.无,"data_table.getst_commissioner",true,true,false, "", ""),
                new CustomReportFields(999011,0,"data_table.setdepotst_area","发货店铺地区",100,EnumFieldSummany.无,"data_table.setdepotst_area",true,true,false, "", ""),
                new CustomReportFields(999012,0,"data_table.setdepotst_level","发货店铺等级",100,EnumFieldSummany.无,"data_table.setdepotst_level",true,true,false, "", ""),
                new CustomReportFields(999013,0,"data_table.setst_depotclassify","发货店铺分级",100,EnumFieldSummany.无,"data_table.setst_depotclassify",true,true,false, "", ""),
                new CustomReportFields(999014,0,"data_table.setst_depotarea","发货店铺分区",100,EnumFieldSummany.无,"data_table.setst_depotarea",true,true,false, "", ""),
                new CustomReportFields(999015,0,"data_table.setst_commissioner","发货专员分区",100,EnumFieldSummany.无,"data_table.setst_commissioner",true,true,false, "", ""),

                new CustomReportFields(999016,0,"data_table.getst_mchclassfy","收货结算方分级",100,EnumFieldSummany.无,"data_table.getst_mchclassfy",true,true,false, "", ""),
                new CustomReportFields(999017,0,"data_table.getst_mcharea","收货结算方分区",100,EnumFieldSummany.无,"data_table.getst_mcharea",true,true,false, "", ""),
                new CustomReportFields(999018,0,"data_table.getst_mchcommissioner","收货结算方专员",100,EnumFieldSummany.无,"data_table.getst_mchcommissioner",true,true,false, "", ""),
                new CustomReportFields(999019,0,"data_table.setst_mchclassfy","发货结算方分级",100,EnumFieldSummany.无,"data_table.setst_mchclassfy",true,true,false, "", ""),
                new CustomReportFields(999020,0,"data_table.setst_mcharea","发货结算方分区",100,EnumFieldSummany.无,"data_table.setst_mcharea",true,true,false, "", ""),
                new CustomReportFields(999021,0,"data_table.setst_mchcommissioner","发货结算方专员",100,EnumFieldSummany.无,"data_table.setst_mchcommissioner",true,true,false, "", ""),

                new CustomReportFields(999022,0, "data_table.oldclothing", "旧货号", 120,EnumFieldSummany.无,"data_table.oldclothing",true, true, false, "","")});


            //自定义字段结束
            result.Data = JsonHelper.ModelToJson<CustomReportFieldsArray>(field_list);
            // Data holds only the serialized column list; no rows are read in this call.
            return result;
        }
        /// <summary>
        /// 获取表格数据
        /// </summary>
        [ApiAttr("report.customoutindentsq.data.get", "获取正常申请退货自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity result = new CloudDataEntity();
            // The report connection is disposed when this block ends, after all table work. The
            // returned FROM text is only a string and is used after this point.
            using (DbReport db = self.GetDbReport())
            {
                DAPublicReportFields da = new DAPublicReportFields();
                DAOutIndentSQReport da_f = new DAOutIndentSQReport();
                // All three table names share the GetTempTable prefix and differ only by suffix,
                // so the joins in the FROM clause below must use these same variables.
                string style = self.GetTempTable + "STYLE";
                // Fills the style table that the FROM clause joins as base_style.
                da.Insertbase_style(db, style, self.Params);
                string merc = self.GetTempTable + "MERCO";
                // Fills the table joined as base_merc_one against the return depot id.
                da.Insertbase_merc_one(db, merc, self.Params);
                string table = self.GetTempTable + "DATA";
                // Creates and fills the row table. This must run before the ALTER TABLE statements
                // below, which add columns to it.
                da_f.Insertdata_table(db, table, self.Params);
                //单据类型需要排序
                db.Execute("ALTER TABLE " + table + " ADD selltype_order VARCHAR(50);", new ExecuteOption());
                // Fills selltype_order for column 3004. Its seventh argument,
                // MAX(data_table.selltype_order),data_table.selltype, then orders by this column
                // rather than by the type text.
                da.UpdateMainShowOrder(db, table, "selltype_order", "selltype", 3004, "", "", self.Params);

                //销售类型需要排序
                db.Execute("ALTER TABLE " + table + " ADD salestype_order VARCHAR(50);", new ExecuteOption());
                // Fills salestype_order, the column that field 999004's
                // MAX(data_table.salestype_order) expression relies on. The ALTER just above must
                // run first so the column exists.
                da.UpdateMainShowOrder(db, table, "salestype_order", "salestype", 3010, "", "", self.Params);




                // The inner joins drop any row whose style_id has no match in the style table or
                // whose setdepot_id has no match in base_merc_one. The aliases base_style and
                // base_merc_one are available to column expressions that refer to them.
                result.Data = @"FROM " + table + string.Format(@" AS data_table 
                  inner join {0} AS base_style on data_table.style_id=base_style.id 
                  inner join {1} AS base_merc_one on base_merc_one.id=data_table.setdepot_id", style, merc);
            }
            // Result.Data carries the FROM clause only; the select list is built from the columns
            // GetFields returns.
            return result;
        }
    }
}
