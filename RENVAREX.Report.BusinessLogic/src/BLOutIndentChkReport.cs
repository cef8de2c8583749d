/*
 * Provides the two calls behind a custom report on return approvals: one lists the columns a user
 * may pick, the other builds the data and returns the SQL FROM text that those columns are read
 * against. GetFields builds a list of column definitions whose expressions all use the alias
 * data_table. It blanks cost and settlement columns when the caller lacks the matching view flags.
 * GetReportData fills session temp tables, adds two sort-order columns and returns the join
 * clause. The selltype and salestype columns in GetFields group on MAX(selltype_order) and
 * MAX(salestype_order), so they rely on GetReportData having added and filled those columns first.
 */
using System.Collections.Generic;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// The class attribute and the method attributes below each carry a string key and a Chinese
    /// description.
    /// </summary>
    [ApiAttr("自定义报表退货审批")]
    public class BLOutIndentChkReport : BaseBusiness
    {
        /// <summary>
        /// 获取退货审批自定义报表字段
        /// </summary>
        [ApiAttr("report.customoutindentchk.fields.get", "获取退货审批自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            // The result is carried as JSON text in returnObj.Data rather than as a typed object.
            CloudDataEntity returnObj = new CloudDataEntity();
            CustomReportFieldsArray custFieldList = new CustomReportFieldsArray();
            BLPublicReportFields blCommonFields = new BLPublicReportFields();
            //byviewcost
            DbObject paramsObj = this.self.GetDbObject;
            // Both flags come from the caller's parameter object; false means the matching money
            // columns are still listed but show as null.
            bool byviewcost = paramsObj.GetBoolean("byviewcost");
            bool byviewprice = paramsObj.GetBoolean("byviewprice");
            // The cost and settlement columns go in before the permission checks because
            // SetCalcField is called with their ids (3025, 3030, 3036, 3028, 3029, 3033). As a
            // result they lead the list ahead of the lower-numbered columns. They have an empty
            // grouping expression and false for the first two flags, so they are measures: sumred
            // on amounts, avred on unit prices and csaver on discount.
            custFieldList.AddRange(new CustomReportFields[] { 
                new CustomReportFields(3025,0, "data_table.j_cost", "成本价", 60, EnumFieldSummany.avred, "", false,false, true, "", ""),
                new CustomReportFields(3030,0, "data_table.jcsums", "成本金额", 60, EnumFieldSummany.sumred, "", false,false, true, "", ""),
                new CustomReportFields(3036,0, "data_table.st_jcsums", "款式成本金额", 80, EnumFieldSummany.sumred, "", false,false, true, "", ""),
                new CustomReportFields(3028,0, "data_table.s_price", "结算价", 60, EnumFieldSummany.avred, "", false,false, true, "", ""),
                new CustomReportFields(3029,0, "data_table.discount", "折扣", 60, EnumFieldSummany.csaver, "", false,false, true, "", ""),
                new CustomReportFields(3033,0, "data_table.spsums", "结算金额", 60, EnumFieldSummany.sumred, "", false,false,true, "", "")
                });
            // Without cost permission, each cost column's expression becomes the literal null,
            // with a note explaining why it is empty. For example, with byviewcost false, 3025
            // j_cost still appears but yields no value.
            if (byviewcost == false)
            {
                custFieldList.SetCalcField(3025, "null", "无成本价权限，显示为空");
                custFieldList.SetCalcField(3030, "null", "无成本价权限，显示为空");
                custFieldList.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }
            // The same blanking applies to settlement price, discount and settlement amount when
            // byviewprice is false, so discount is hidden along with price.
            if (byviewprice == false)
            {
                custFieldList.SetCalcField(3028, "null", "无结算价权限，显示为空");
                custFieldList.SetCalcField(3029, "null", "无结算价权限，显示为空");
                custFieldList.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }
            // Dimension columns pass their own field as the grouping expression and true, true,
            // false for the flags. The two exceptions are 3004, which groups on
            // MAX(selltype_order) before selltype, and 3023, which groups on MAX(size_showorder)
            // in place of sizeid. The trailing measures such as quantity, original and current
            // price and their amounts are never blanked by the permission flags.
            custFieldList.AddRange(new CustomReportFields[] { 
                new CustomReportFields(3001,0, "data_table.code", "单据编号", 165, EnumFieldSummany.avred, "data_table.code", true,true, false, "", ""),
                new CustomReportFields(3002,0, "data_table.bill", "自编单号", 165, EnumFieldSummany.avred, "data_table.bill", true,true, false, "", ""),
                new CustomReportFields(3003,0, "data_table.cz_code", "参照单号", 165, EnumFieldSummany.avred, "data_table.cz_code", true,true, false, "", ""),
                new CustomReportFields(3004,0, "data_table.selltype", "单据类型", 80, EnumFieldSummany.avred, "MAX(data_table.selltype_order),data_table.selltype", true,true, false, "", ""),
                new CustomReportFields(3005,0, "data_table.setdepotid", "退货仓店编号", 100, EnumFieldSummany.avred, "data_table.setdepotid", true,true, false, "", ""),
                new CustomReportFields(3006,0, "data_table.setdepot_name", "退货仓店名称", 100, EnumFieldSummany.avred, "data_table.setdepot_name", true,true, false, "", ""),
                new CustomReportFields(3007,0, "data_table.depotid", "收货地编号", 90, EnumFieldSummany.avred, "data_table.depotid", true,true, false, "", ""),
                new CustomReportFields(3008,0, "data_table.depot_name", "收货地名称", 120, EnumFieldSummany.avred, "data_table.depot_name", true,true,false, "", ""),
                new CustomReportFields(3009,0, "data_table.set_date", "审批日期", 80, EnumFieldSummany.avred, "data_table.set_date", true,true, false, "", ""),
                new CustomReportFields(3010,0, "data_table.bill_commment", "单据备注", 119, EnumFieldSummany.avred, "data_table.bill_commment", true,true, false, "", ""),
                new CustomReportFields(3011,0, "data_table.cr_name", "制单人", 70, EnumFieldSummany.avred, "data_table.cr_name", true,true, false, "", ""),
                new CustomReportFields(3012,0, "data_table.cr_date", "制单日期", 80, EnumFieldSummany.avred, "data_table.cr_date", true,true, false, "", ""),
                new CustomReportFields(3013,0, "data_table.chk_name", "审核人", 70, EnumFieldSummany.avred, "data_table.chk_name", true,true, false, "", ""),
                new CustomReportFields(3014,0, "data_table.chk_date", "审核日期", 80, EnumFieldSummany.avred, "data_table.chk_date", true,true, false, "", ""),
                new CustomReportFields(3015,0, "data_table.sure_name", "登账人", 70, EnumFieldSummany.avred, "data_table.sure_name", true,true, false, "", ""),
                new CustomReportFields(3016,0, "data_table.sure_date", "登账日期", 80, EnumFieldSummany.avred, "data_table.sure_date", true,true,false, "", ""),
                new CustomReportFields(3017,0, "data_table.clothingid", "款号", 80, EnumFieldSummany.avred, "data_table.clothingid", true,true, false, "", ""),
                new CustomReportFields(3018,0, "data_table.styleid", "款式编码", 80, EnumFieldSummany.avred, "data_table.styleid", true,true, false, "", ""),
                new CustomReportFields(3019,0, "data_table.style_name", "款式名称", 80, EnumFieldSummany.avred, "data_table.style_name",true, true,false, "", ""),
                new CustomReportFields(3020,0, "data_table.style_help", "款式助记码", 90, EnumFieldSummany.avred, "data_table.style_help", true,true,false, "", ""),
                new CustomReportFields(3021,0, "data_table.colorid", "颜色编号", 80, EnumFieldSummany.avred, "data_table.colorid", true,true, false, "", ""),
                new CustomReportFields(3022,0, "data_table.colorname", "颜色名称", 80, EnumFieldSummany.avred, "data_table.colorname",true, true,false, "", ""),
                new CustomReportFields(3023,0, "data_table.sizeid", "款式尺码", 80, EnumFieldSummany.avred, "MAX(data_table.size_showorder)", true,true,false, "", ""),

                new CustomReportFields(3024,0, "data_table.nums", "审批数量", 80, EnumFieldSummany.sumred, "", false,false,true, "", ""),
                new CustomReportFields(3026,0, "data_table.j_price", "原价", 60, EnumFieldSummany.avred, "", false,false,true, "", ""),
                new CustomReportFields(3027,0, "data_table.x_price", "现价", 60, EnumFieldSummany.avred, "", false,false,true, "", ""),
                new CustomReportFields(3031,0, "data_table.jpsums", "原价金额", 80, EnumFieldSummany.sumred, "", false,false, true, "", ""),
                new CustomReportFields(3032,0, "data_table.xpsums", "现价金额", 80, EnumFieldSummany.sumred, "", false,false,true, "", ""),
                new CustomReportFields(3034,0, "data_table.st_xpsums", "款式现价金额", 100, EnumFieldSummany.sumred, "", false,false,true, "", ""),
                new CustomReportFields(3035,0, "data_table.st_jpsums", "款式原价金额", 100, EnumFieldSummany.sumred, "", false,false,true, "", "")
                });
            // Shared depot and style columns come from BLPublicReportFields; only the style set
            // receives byviewcost, so it makes its own cost decision.
            custFieldList.AddRange(blCommonFields.GetDepotFields());
            custFieldList.AddRange(blCommonFields.GetStyleFields(byviewcost));
            custFieldList.AddRange(blCommonFields.GetDepotFields2());
            // The second style set depends on the caller's user type and system parameters, so the
            // column list can differ per session.
            custFieldList.AddRange(blCommonFields.GetStyleFields2(
                this.self.UserType, 
                this.self.SystemParams));

            // Report-specific extras use the 999001–999022 range. They cover the approval year,
            // month and day; sales type; and area, level and classification for the receiving and
            // sending shops and settlement parties. 999004 groups on MAX(salestype_order) first,
            // like 3004 does for selltype.
            custFieldList.AddRange(new CustomReportFields[] { 
                new CustomReportFields(999001,0, "data_table.spsureyear", "退货审批年份", 100, EnumFieldSummany.avred, "data_table.spsureyear", true,true, false, "", ""), 
                new CustomReportFields(999002,0, "data_table.spsuremonth", "退货审批月份", 100, EnumFieldSummany.avred, "data_table.spsuremonth", true,true, false, "", ""), 
                new CustomReportFields(999003,0, "data_table.spsureday", "退货审批天", 100, EnumFieldSummany.avred, "data_table.spsureday", true,true, false, "", ""),
                 new CustomReportFields(999004,0, "data_table.salestype", "销售类型", 120, EnumFieldSummany.avred, "MAX(data_table.salestype_order),data_table.salestype", true,true, false, "", "") ,
                new CustomReportFields(999005,0, "data_table.style_comment", "单据款式备注", 120, EnumFieldSummany.avred, "data_table.style_comment", true,true, false, "", "") ,

				new CustomReportFields(999006, 0, "data_table.getdepotst_area", "收货店铺地区", 100, EnumFieldSummany.avred, "data_table.getdepotst_area", true, true, false, "", "") ,
				new CustomReportFields(999007, 0, "data_table.getdepotst_level", "收货店铺等级", 100, EnumFieldSummany.avred, "data_table.getdepotst_level", true, true, false, "", "") ,
				new CustomReportFields(999008, 0, "data_table.getst_depotclassify", "收货店铺分级", 100, EnumFieldSummany.avred, "data_table.getst_depotclassify", true, true, false, "", "") ,
				new CustomReportFields(999009, 0, "data_table.getst_depotarea", "收货店铺分区", 100, EnumFieldSummany.avred, "data_table.getst_depotarea", true, true, false, "", "") ,
				new CustomReportFields(999010, 0, "data_table.getst_commissioner", "收货专员分区", 100, EnumFieldSummany.avred, "data_table.getst_commissioner", true, true, false, "", "") ,


				new CustomReportFields(999011, 0, "data_table.setdepotst_area", "发货店铺地区", 100, EnumFieldSummany.avred, "data_table.setdepotst_area", true, true, false, "", "") ,
				new CustomReportFields(999012, 0, "data_table.setdepotst_level", "发货店铺等级", 100, EnumFieldSummany.avred, "data_table.setdepotst_level", true, true, false, "", "") ,
				new CustomReportFields(999013, 0, "data_table.setst_depotclassify", "发货店铺分级", 100, EnumFieldSummany.avred, "data_table.setst_depotclassify", true, true, false, "", "") ,
				new CustomReportFields(999014, 0, "data_table.setst_depotarea", "发货店铺分区", 100, EnumFieldSummany.avred, "data_table.setst_depotarea", true, true, false, "", "") ,
				new CustomReportFields(999015, 0, "data_table.setst_commissioner", "发货专员分区", 100, EnumFieldSummany.avred, "data_table.setst_commissioner", true, true, false, "", "") ,

				new CustomReportFields(999016, 0, "data_table.getst_mchclassfy", "收货结算方分级", 100, EnumFieldSummany.avred, "data_table.getst_mchclassfy", true, true, false, "", "") ,
				new CustomReportFields(999017, 0, "data_table.getst_mcharea", "收货结算方分区", 100, EnumFieldSummany.avred, "data_table.getst_mcharea", true, true, false, "", "") ,
				new CustomReportFields(999018, 0, "data_table.getst_mchcommissioner", "收货结算方专员", 100, EnumFieldSummany.avred, "data_table.getst_mchcommissioner", true, true, false, "", "") ,

				new CustomReportFields(999019, 0, "data_table.setst_mchclassfy", "发货结算方分级", 100, EnumFieldSummany.avred, "data_table.setst_mchclassfy", true, true, false, "", "") ,
				new CustomReportFields(999020, 0, "data_table.setst_mcharea", "发货结算方分区", 100, EnumFieldSummany.avred, "data_table.setst_mcharea", true, true, false, "", "") ,
				new CustomReportFields(999021, 0, "data_table.setst_mchcommissioner", "发货结算方专员", 100, EnumFieldSummany.avred, "data_table.setst_mchcommissioner", true, true, false, "", "") ,
                new CustomReportFields(999022, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.avred, "data_table.oldclothing", true, true, false, "", "") 
            });
           
            // The whole list, including any null expressions set above, is serialised into Data.
            returnObj.Data = JsonHelper.ModelToJson(custFieldList);
            return returnObj;
        }

        /// <summary>
        /// Returns only the FROM clause; the SELECT and GROUP BY are assembled elsewhere from the
        /// fields given by GetFields, joined against these aliases.
        /// </summary>
        [ApiAttr("report.customoutindentchk.data.get", "获取退货审批自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity returnObj = new CloudDataEntity();
            // The temp tables are filled through dbReport, and the using block disposes it before
            // returnObj is returned.
            using (DbReport dbReport = this.self.GetDbReport())
            {
                //公共临时表   
                DAPublicReportFields daCommonFun = new DAPublicReportFields();

                DAOutIndentChkReport daReport = new DAOutIndentChkReport();

                // All three temp table names share the session prefix from GetTempTable with a
                // fixed suffix; a prefix X gives XSTYLE, XMERCO and XDATA.
                string base_style = this.self.GetTempTable + "STYLE";
                // The style and merchant tables are built first from the same Params so the
                // returned join has rows to match.
                daCommonFun.Insertbase_style(dbReport, base_style, this.self.Params);
                string base_merc_one = this.self.GetTempTable + "MERCO";
                daCommonFun.Insertbase_merc_one(dbReport, base_merc_one, this.self.Params);

                //创建需要的临时表,步骤2：生成数据列表
                string DataTableName = this.self.GetTempTable + "DATA";
                // The main data table is created and filled from the caller's filter parameters;
                // the ALTER statements below require it to exist.
                daReport.Insertdata_table(dbReport, DataTableName, this.self.Params);

                // The order column is added as VARCHAR(50) after the insert, then
                // UpdateMainShowOrder fills it from selltype using field id 3004, matching the
                // selltype column in GetFields.
                dbReport.Execute("ALTER TABLE " + DataTableName + " ADD selltype_order VARCHAR(50);");
                daCommonFun.UpdateMainShowOrder(dbReport, DataTableName, "selltype_order", "selltype", 3004, "", "", this.self.Params);

                // A second order column is filled from salestype; 999004 in GetFields reads it
                // through MAX(data_table.salestype_order).
                dbReport.Execute("ALTER TABLE " + DataTableName + " ADD salestype_order VARCHAR(50);");
                daCommonFun.UpdateMainShowOrder(dbReport, DataTableName, "salestype_order", "salestype", 3010, "", "", this.self.Params);

                //步骤3：构造查询语句
                returnObj.Data = string.Format(
@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.setdepot_id"

              , DataTableName, base_style, base_merc_one);
            }
            // Data holds the join text built from the three temp table names, not the rows
            // themselves.
            return returnObj;
        }
    }
}
