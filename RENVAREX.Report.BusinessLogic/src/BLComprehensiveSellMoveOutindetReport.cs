/*
 * Builds a summary report over shipment, transfer and return documents. RegisterReport pairs the
 * column list from GetFields with registration settings whose report_query names GetReportData.
 * GetFields writes each column as a SQL expression over the alias data_table, and puts null in
 * place of cost and price columns when the caller lacks the matching flag. GetReportData fills
 * three temp tables, then adds and fills two ordering columns on the data table. It returns the
 * FROM clause that joins those tables under the aliases the field expressions use, and the
 * document-type and sales-type columns rely on the ordering columns added there.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

//**************************************
//
//      综合发货调货退货汇总报表
//
//**************************************
namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 综合发货调货退货汇总报表(货号)
    /// </summary>
    [ApiAttr("综合发货调货退货汇总报表")]
    public class BLComprehensiveSellMoveOutindetReport : BaseBusiness
    {
        /// <summary>
        /// 注册报表基本信息
        /// </summary>
        /// <returns>注册报表基本信息，自定义字段</returns>
        [ApiAttr("report.business.BLComprehensiveSellMoveOutindetReport.register", "综合发货调货退货汇总报表")]
        public CloudDataEntity RegisterReport()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister report = new DefineReportRegister();
            // The three powers registered here concern cost, price and price-column viewing;
            // GetFields separately reads the byviewcost and byviewprice flags to decide which
            // columns it blanks.
            report.AddPower(EnumDefinePower.powerViewCost);
            report.AddPower(EnumDefinePower.powerViewPrice);
            report.AddPower(EnumDefinePower.powerViewPriceCol);
            // The value is the name of this class's GetReportData method, so the two must be kept
            // in step.
            report.report_query = "GetReportData";

            // Data carries the serialized column list and MessageInfo the serialized registration
            // settings, both as JSON text from the same helper.
            result.Data = JsonHelper.ModelToJson(GetFields());
            result.MessageInfo = JsonHelper.ModelToJson(report);
            return result;
        }
        /// <summary>
        /// 获取自定义字段
        /// </summary>
        /// <returns></returns>
        public CustomReportFieldsArray GetFields()
        {
            CustomReportFieldsArray list = new CustomReportFieldsArray();
            BLPublicReportFields bl = new BLPublicReportFields();

            // byviewcost and byviewprice are read once from the current context's DbObject and
            // decide below whether cost and price columns keep their real SQL or become null.
            DbObject para = this.self.GetDbObject;
            bool byViewCost = para.GetBoolean("byviewcost");
            bool byViewPrice = para.GetBoolean("byviewprice");

            // The cost and price columns are added first, so the SetCalcField calls that follow
            // refer to ids already in the list.
            list.AddRange(new CustomReportFields[] {
                new CustomReportFields(3033,0,"data_table.j_cost","成本价",60,EnumFieldSummany.SummanyMerge,"",true,true,false,"",""),
                new CustomReportFields(3034,0,"data_table.djcsums","成本金额",60,EnumFieldSummany.SummanySum,"",false,false,true,"",""),
                new CustomReportFields(3035,0,"data_table.jcsums","款式成本金额",80,EnumFieldSummany.SummanySum,"",false,false,true,"",""),
                new CustomReportFields(3028,0,"data_table.discount","折扣",60,EnumFieldSummany.SummanyDiscount,"",true,true,false,"",""),
                new CustomReportFields(3036,0,"data_table.s_price","结算价",60,EnumFieldSummany.SummanyMerge,"",true,true,false,"",""),
                new CustomReportFields(3037,0,"data_table.dspsums","结算金额",60,EnumFieldSummany.SummanySum,"",false,false,true,"",""),

                new CustomReportFields(9412,0,"data_table.get_discount","收货折扣",66,EnumFieldSummany.SummanyDiscount,"",true,true,false,"",""),
                new CustomReportFields(9413,0,"data_table.get_s_price","收货结算价",66,EnumFieldSummany.SummanyMerge,"",true,true,false,"",""),
                new CustomReportFields(9414,0,"data_table.getspsums","收货结算金额",88,EnumFieldSummany.SummanySum,"",true,true,false,"",""),
                new CustomReportFields(9415,0,"data_table.js_discount","计算折扣",60,EnumFieldSummany.SummanyDiscount,"",true,true,false,"",""),
                new CustomReportFields(9416,0,"data_table.js_get_discount","计算收货折扣",88,EnumFieldSummany.SummanyDiscount,"",true,true,false,"","")});
            // The discount is computed over the grouped rows, not per row: with sums of dspsums 80
            // and dxpsums 100 it gives 80/100 = 0.80. When the dxpsums sum is 0 or null the CASE
            // yields 0, which avoids a division by zero, and the result is cast to numeric(18,2).
            list.SetCalcField(9415, "CAST(case isnull(sum(data_table.dxpsums),0) when 0 then 0 else sum(data_table.dspsums) / sum(data_table.dxpsums) end as numeric(18,2))", "取值：SUM(结算金额)/SUM(现价金额)，保留2位小数");
            // Same guard and rounding as 9415, but the numerator is the sum of getspsums:
            // getspsums 45 over dxpsums 50 gives 0.90, and a zero or null dxpsums sum gives 0.
            list.SetCalcField(9416, "CAST(case isnull(sum(data_table.dxpsums),0) when 0 then 0 else sum(data_table.getspsums) / sum(data_table.dxpsums) end as numeric(18,2))", "取值：SUM(实销金额)/SUM(现价金额)，保留2位小数");

            // Replacing the expression with the literal null keeps the column present while
            // leaving its value empty.
            if (!byViewCost)
            {
                list.SetCalcField(3033, "null", "无成本价权限，显示为空");
                list.SetCalcField(3034, "null", "无成本价权限，显示为空");
                list.SetCalcField(3035, "null", "无成本价权限，显示为空");
            }
            if (!byViewPrice)
            {
                list.SetCalcField(3028, "null", "无结算价权限，显示为空");
                list.SetCalcField(3036, "null", "无结算价权限，显示为空");
                list.SetCalcField(3037, "null", "无结算价权限，显示为空");
                list.SetCalcField(9412, "null", "无结算价权限，显示为空");
                list.SetCalcField(9413, "null", "无结算价权限，显示为空");
                list.SetCalcField(9414, "null", "无结算价权限，显示为空");
                // 9415 and 9416 are nulled as well. These calls come after the formulas set above,
                // so when price permission is missing, the null expression is the last one
                // assigned to those ids.
                list.SetCalcField(9415, "null", "无结算价权限，显示为空");
                list.SetCalcField(9416, "null", "无结算价权限，显示为空");
            }

            // These columns, including the original and current prices, are not gated by either
            // flag here. For the document-type and sales-type columns, the seventh argument uses
            // selltype_order and salestype_order. Those columns exist only after GetReportData
            // adds them to the data table. The size column's seventh argument uses size_showorder.
            list.AddRange(new CustomReportFields[] {
                //添加主单据信息
                new CustomReportFields(3001,0,"data_table.code","单据编号",165,EnumFieldSummany.SummanyMerge,"data_table.code",true,true,false,"",""),
                new CustomReportFields(3002,0,"data_table.bill","自编单号",165,EnumFieldSummany.SummanyMerge,"data_table.bill",true,true,false,"",""),
                new CustomReportFields(3003,0,"data_table.cz_code","参照单号",165,EnumFieldSummany.SummanyMerge,"data_table.cz_code",true,true,false,"",""),
                new CustomReportFields(3004,0,"data_table.Businesstype","业务类型",80,EnumFieldSummany.SummanyMerge,"data_table.Businesstype",true,true,false,"",""),
                new CustomReportFields(3005,0,"data_table.selltype","单据类型",80,EnumFieldSummany.SummanyMerge,"MAX(data_table.selltype_order),data_table.selltype",true,true,false,"",""),
                new CustomReportFields(3006,0,"data_table.salestype","销售类型",80,EnumFieldSummany.SummanyMerge,"MAX(data_table.salestype_order),data_table.salestype",true,true,false,"",""),
                new CustomReportFields(3007,0,"data_table.set_depotid","发货地编号",90,EnumFieldSummany.SummanyMerge,"data_table.set_depotid",true,true,false,"",""),
                new CustomReportFields(3008,0,"data_table.setdep_name","发货地名称",99,EnumFieldSummany.SummanyMerge,"data_table.setdep_name",true,true,false,"",""),
                new CustomReportFields(3009,0,"data_table.get_depotid","收货地编号",100,EnumFieldSummany.SummanyMerge,"data_table.get_depotid",true,true,false,"",""),
                new CustomReportFields(3010,0,"data_table.getdep_name","收货地名称",100,EnumFieldSummany.SummanyMerge,"data_table.getdep_name",true,true,false,"",""),
                new CustomReportFields(3011,0,"data_table.bill_commment","单据备注",119,EnumFieldSummany.SummanyMerge,"data_table.bill_commment",true,true,false,"",""),
                new CustomReportFields(3012,0,"data_table.cr_name","制单人",70,EnumFieldSummany.SummanyMerge,"data_table.cr_name",true,true,false,"",""),
                new CustomReportFields(3013,0,"data_table.cr_date","制单日期",80,EnumFieldSummany.SummanyMerge,"data_table.cr_date",true,true,false,"",""),
                new CustomReportFields(3014,0,"data_table.chk_name","审核人",70,EnumFieldSummany.SummanyMerge,"data_table.chk_name",true,true,false,"",""),
                new CustomReportFields(3015,0,"data_table.chk_date","审核日期",80,EnumFieldSummany.SummanyMerge,"data_table.chk_date",true,true,false,"",""),
                new CustomReportFields(3016,0,"data_table.sure_name","登账人",70,EnumFieldSummany.SummanyMerge,"data_table.sure_name",true,true,false,"",""),
                new CustomReportFields(3017,0,"data_table.sure_date","登账日期",80,EnumFieldSummany.SummanyMerge,"data_table.sure_date",true,true,false,"",""),
                new CustomReportFields(3018,0,"data_table.clothingid","款号",80,EnumFieldSummany.SummanyMerge,"data_table.clothingid",true,true,false,"",""),
                new CustomReportFields(3019,0,"data_table.styleid","款式编码",80,EnumFieldSummany.SummanyMerge,"data_table.styleid",true,true,false,"",""),
                new CustomReportFields(3020,0,"data_table.style_name","款式名称",100,EnumFieldSummany.SummanyMerge,"data_table.style_name",true,true,false,"",""),
                new CustomReportFields(3021,0,"data_table.style_help","款式助记码",90,EnumFieldSummany.SummanyMerge,"data_table.style_help",true,true,false,"",""),
                new CustomReportFields(3022,0,"data_table.colorid","颜色编号",80,EnumFieldSummany.SummanyMerge,"data_table.colorid",true,true,false,"",""),
                new CustomReportFields(3023,0,"data_table.colorname","颜色名称",80,EnumFieldSummany.SummanyMerge,"data_table.colorname",true,true,false,"",""),
                new CustomReportFields(3024,0,"data_table.sizeid","款式尺码",80,EnumFieldSummany.SummanyMerge,"MAX(data_table.size_showorder)",true,true,false,"",""),
                new CustomReportFields(3025,0,"data_table.nums","单据数量",100,EnumFieldSummany.SummanySum,"",false,false,true,"",""),
                new CustomReportFields(3026,0,"data_table.djj_price","原价",60,EnumFieldSummany.SummanyMerge,"",true,true,false,"",""),
                new CustomReportFields(3027,0,"data_table.djx_price","现价",60,EnumFieldSummany.SummanyMerge,"",true,true,false,"",""),
                new CustomReportFields(3029,0,"data_table.djpsums","原价金额",80,EnumFieldSummany.SummanySum,"",false,false,true,"",""),
                new CustomReportFields(3030,0,"data_table.dxpsums","现价金额",80,EnumFieldSummany.SummanySum,"",false,false,true,"",""),
                new CustomReportFields(3031,0,"data_table.jpsums","款式现价金额",100,EnumFieldSummany.SummanySum,"",false,false,true,"",""),
                new CustomReportFields(3032,0,"data_table.xpsums","款式原价金额",100,EnumFieldSummany.SummanySum,"",false,false,true,"","")});
            // Shared depot and style columns come from BLPublicReportFields and are appended in
            // call order. GetStyleFields receives the cost flag, and GetStyleFields2 receives the
            // user type and system parameters.
            list.AddRange(bl.GetDepotFields());
            list.AddRange(bl.GetStyleFields(byViewCost));
            list.AddRange(bl.GetDepotFields2());
            list.AddRange(bl.GetStyleFields2(self.UserType,self.SystemParams));
            // Area, level, classification, partition and commissioner columns for the sending and
            // receiving locations, plus an old item-number column, each read straight from the
            // data_table column of the same name.
            list.AddRange(new CustomReportFields[] {
                new CustomReportFields(9401,0,"data_table.setst_area","发货地地区",100,EnumFieldSummany.SummanyMerge,"data_table.setst_area",true,true,false,"",""),
                new CustomReportFields(9402,0,"data_table.setst_level","发货地店铺等级",100,EnumFieldSummany.SummanyMerge,"data_table.setst_level",true,true,false,"",""),
                new CustomReportFields(9403,0,"data_table.setst_depotclassify","发货地店铺分级",100,EnumFieldSummany.SummanyMerge,"data_table.setst_depotclassify",true,true,false,"",""),
                new CustomReportFields(9404,0,"data_table.setst_depotarea","发货地店铺分区",100,EnumFieldSummany.SummanyMerge,"data_table.setst_depotarea",true,true,false,"",""),
                new CustomReportFields(9405,0,"data_table.setst_commissioner","发货地专员分区",100,EnumFieldSummany.SummanyMerge,"data_table.setst_commissioner",true,true,false,"",""),
                new CustomReportFields(9406,0,"data_table.getst_area","收货地地区",100,EnumFieldSummany.SummanyMerge,"data_table.getst_area",true,true,false,"",""),
                new CustomReportFields(9407,0,"data_table.getst_level","收货地店铺等级",100,EnumFieldSummany.SummanyMerge,"data_table.getst_level",true,true,false,"",""),
                new CustomReportFields(9408,0,"data_table.getst_depotclassify","收货地店铺分级",100,EnumFieldSummany.SummanyMerge,"data_table.getst_depotclassify",true,true,false,"",""),
                new CustomReportFields(9409,0,"data_table.getst_depotarea","收货地店铺分区",100,EnumFieldSummany.SummanyMerge,"data_table.getst_depotarea",true,true,false,"",""),
                new CustomReportFields(9410,0,"data_table.getst_commissioner","收货地专员分区",100,EnumFieldSummany.SummanyMerge,"data_table.getst_commissioner",true,true,false,"",""),
                new CustomReportFields(9411,0,"data_table.oldclothing","旧货号",120,EnumFieldSummany.SummanyMerge,"data_table.oldclothing",true,true,false,"","")});

            return list;
        }
        /// <summary>
        /// 获取报表数据
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity result = new CloudDataEntity();
            // The temp tables below are all created and altered through this one DbReport, which
            // is disposed when the block ends.
            using (DbReport db = self.GetDbReport())
            {
                DAPublicReportFields dalevel = new DAPublicReportFields();
                DAComprehensiveSellMoveOutindetReport danal = new DAComprehensiveSellMoveOutindetReport();

                // Each temp table name is the session temp prefix plus a fixed suffix (STYLE,
                // MERCO, DATA). The three names are later placed into the FROM clause as {1}, {2}
                // and {0}.
                string tempStyle = self.GetTempTable + "STYLE";
                dalevel.Insertbase_style(db, tempStyle, self.Params);
                string tempMerc = self.GetTempTable + "MERCO";
                dalevel.Insertbase_merc_one(db, tempMerc, self.Params);
                string tempData = self.GetTempTable + "DATA";
                // The data table must be filled before the steps that follow. The ALTER adds
                // selltype_order, and only then can UpdateMainShowOrder write into that column.
                danal.Insertdata_table(db, tempData, self.Params);
                //从销调发退 合并
                db.Execute("ALTER TABLE " + tempData + " ADD selltype_order VARCHAR(50);");
                //更新单据类型的序号
                dalevel.UpdateMainShowOrder(db, tempData, "selltype_order", "selltype", 3000, "A", "WHERE formtype = 1", self.Params);
                // Document-type ordering is filled by three calls, one per formtype value 1, 2 and
                // 3. Each has its own numeric argument and a WHERE filter, so rows with any other
                // formtype match none of the three filters. The sales-type ordering that follows
                // uses a single call with empty filter arguments.
                dalevel.UpdateMainShowOrder(db, tempData, "selltype_order", "selltype", 3002, "A", "WHERE formtype = 2", self.Params);
                dalevel.UpdateMainShowOrder(db, tempData, "selltype_order", "selltype", 3004, "A", "WHERE formtype = 3", self.Params);
                //发货
                db.Execute("ALTER TABLE " + tempData + " ADD salestype_order VARCHAR(50);");
                //更新销售类型的序号 
                dalevel.UpdateMainShowOrder(db, tempData, "salestype_order", "salestype", 3010, "", "", self.Params);
                //从销调发退 合并 结束

                result.Data = string.Format(
@"FROM {0} AS data_table 
inner join {1} AS base_style on data_table.style_id=base_style.id 
inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id",tempData, tempStyle, tempMerc);
            }
            // result.Data holds only a FROM clause. Its aliases data_table, base_style and
            // base_merc_one are the prefixes used by GetFields' expressions. The joins are inner,
            // so a data row whose style_id or depot_id has no match in the style or location temp
            // table does not appear.
            return result;
        }
    }
}
