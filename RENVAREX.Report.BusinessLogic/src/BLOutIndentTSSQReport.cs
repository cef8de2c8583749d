/*
 * Two report endpoints for special-application returns work as a pair: GetFields lists the columns
 * a user may pick, and GetReportData fills the temporary tables and returns the FROM clause those
 * columns are read from. Every field expression written in this class refers to the alias
 * data_table, which GetReportData binds to its data temp table. Two of those expressions read the
 * selltype_order and salestype_order columns, which GetReportData adds only after filling that
 * table. Both methods return their result as the Data string of a CloudDataEntity.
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
    /// Both public methods share the API name prefix report.customoutindenttssq, one for the field
    /// list and one for the data source.
    /// </summary>
    [ApiAttr("自定义报表特殊申请退货")]
    public class BLOutIndentTSSQReport : BaseBusiness
    {
        /// <summary>
        /// Appends the fields in a fixed order: the cost and price fields that depend on
        /// permissions, then the other bill and line fields, then the shared depot and style groups
        /// from BLPublicReportFields, then the extra 999xxx fields.
        /// </summary>
        [ApiAttr("report.customoutindenttssq.fields.get", "获取特殊申请退货自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            CloudDataEntity cdataEntity = new CloudDataEntity();
            CustomReportFieldsArray cfArray = new CustomReportFieldsArray();
            BLPublicReportFields bl = new BLPublicReportFields();
            // Permission flags come from the current user's DbObject; ViewCost is also passed to
            // GetStyleFields below, so the shared style fields can depend on it too.
            DbObject obj = self.GetDbObject;
            bool ViewCost = obj.GetBoolean("byviewcost");
            bool ViewPrice = obj.GetBoolean("byviewprice");

            // The cost fields (3025, 3030, 3036) and the settlement-price fields (3028, 3029,
            // 3033) are added as their own batch, so the permission masks below can target them by
            // id before the other fields are appended.
            cfArray.AddRange(new CustomReportFields[]{
                new CustomReportFields(3025,0,"data_table.j_cost","成本价",60,EnumFieldSummany.avg,"",false,false,true,"",""),
                new CustomReportFields(3030,0,"data_table.jcsums","成本金额",60,EnumFieldSummany.sum,"",false,false,true,"",""),
                new CustomReportFields(3036,0,"data_table.st_jcsums","款式成本金额",80,EnumFieldSummany.sum,"",false,false,true,"",""),

                new CustomReportFields(3028,0,"data_table.s_price","结算价",60,EnumFieldSummany.avg,"",false,false,true,"",""),
                new CustomReportFields(3029,0,"data_table.discount","折扣",60,EnumFieldSummany.weight_avg,"",false,false,true,"",""),
                new CustomReportFields(3033,0,"data_table.spsums","结算金额",60,EnumFieldSummany.sum,"",false,false,true,"","")
            });

            // Without cost permission the three cost fields keep their place and caption in the
            // list, but their expression becomes the literal null, so the column can still be
            // chosen yet shows empty.
            if (!ViewCost)
            {
                cfArray.SetCalcField(3025, "null", "无成本价权限，显示为空");             
                cfArray.SetCalcField(3030, "null", "无成本价权限，显示为空");
                cfArray.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }
            // The settlement-price permission also covers the discount and settlement-amount
            // fields, so all three are set to null together.
            if (!ViewPrice)
            {
                cfArray.SetCalcField(3028, "null", "无结算价权限，显示为空");
                cfArray.SetCalcField(3029, "null", "无结算价权限，显示为空");
                cfArray.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }

            // Dimension fields use nullSummany and carry an expression on data_table as the
            // seventh argument. Measures use sum or avg with an empty seventh argument. Field 3004
            // puts MAX(data_table.selltype_order) ahead of selltype, so it relies on the column
            // that GetReportData adds. Field 3023 uses MAX(data_table.size_showorder) in place of
            // the sizeid text.
            cfArray.AddRange(new CustomReportFields[]{
                new CustomReportFields(3001,0,"data_table.code","单据编号",165,EnumFieldSummany.nullSummany,"data_table.code",true,true,false,"",""),
                new CustomReportFields(3002,0,"data_table.bill","自编单号",165,EnumFieldSummany.nullSummany,"data_table.bill",true,true,false,"",""),
                new CustomReportFields(3003,0,"data_table.cz_code","参照单号",165,EnumFieldSummany.nullSummany,"data_table.cz_code",true,true,false,"",""),
                new CustomReportFields(3004,0,"data_table.selltype","单据类型",80,EnumFieldSummany.nullSummany,"MAX(data_table.selltype_order),data_table.selltype",true,true,false,"",""),
                new CustomReportFields(3005,0,"data_table.setdepotid","退货仓店编号",100,EnumFieldSummany.nullSummany,"data_table.setdepotid",true,true,false,"",""),
                new CustomReportFields(3006,0,"data_table.setdepot_name","退货仓店名称",100,EnumFieldSummany.nullSummany,"data_table.setdepot_name",true,true,false,"",""),
                new CustomReportFields(3007,0,"data_table.depotid","收货地编号",90,EnumFieldSummany.nullSummany,"data_table.depotid",true,true,false,"",""),
                new CustomReportFields(3008,0,"data_table.depot_name","收货地名称",90,EnumFieldSummany.nullSummany,"data_table.depot_name",true,true,false,"",""),
                new CustomReportFields(3009,0,"data_table.set_date","申请日期",80,EnumFieldSummany.nullSummany,"data_table.set_date",true,true,false,"",""),
                new CustomReportFields(3010,0,"data_table.bill_commment","单据备注",119,EnumFieldSummany.nullSummany,"data_table.bill_commment",true,true,false,"",""),
                new CustomReportFields(3011,0,"data_table.cr_name","制单人",70,EnumFieldSummany.nullSummany,"data_table.cr_name",true,true,false,"",""),
                new CustomReportFields(3012,0,"data_table.cr_date","制单日期",80,EnumFieldSummany.nullSummany,"data_table.cr_date",true,true,false,"",""),
                new CustomReportFields(3013,0,"data_table.chk_name","审核人",70,EnumFieldSummany.nullSummany,"data_table.chk_name",true,true,false,"",""),
                new CustomReportFields(3014,0,"data_table.chk_date","审核日期",80,EnumFieldSummany.nullSummany,"data_table.chk_date",true,true,false,"",""),
                new CustomReportFields(3015,0,"data_table.sure_name","登账人",70,EnumFieldSummany.nullSummany,"data_table.sure_name",true,true,false,"",""),
                new CustomReportFields(3016,0,"data_table.sure_date","登账日期",80,EnumFieldSummany.nullSummany,"data_table.sure_date",true,true,false,"",""),
                new CustomReportFields(3017,0,"data_table.clothingid","款号",80,EnumFieldSummany.nullSummany,"data_table.clothingid",true,true,false,"",""),
                new CustomReportFields(3018,0,"data_table.styleid","款式编码",80,EnumFieldSummany.nullSummany,"data_table.styleid",true,true,false,"",""),
                new CustomReportFields(3019,0,"data_table.style_name","款式名称",80,EnumFieldSummany.nullSummany,"data_table.style_name",true,true,false,"",""),
                new CustomReportFields(3020,0,"data_table.style_help","款式助记码",90,EnumFieldSummany.nullSummany,"data_table.style_help",true,true,false,"",""),
                new CustomReportFields(3021,0,"data_table.colorid","颜色编号",80,EnumFieldSummany.nullSummany,"data_table.colorid",true,true,false,"",""),
                new CustomReportFields(3022,0,"data_table.colorname","颜色名称",80,EnumFieldSummany.nullSummany,"data_table.colorname",true,true,false,"",""),
                new CustomReportFields(3023,0,"data_table.sizeid","款式尺码",80,EnumFieldSummany.nullSummany,"MAX(data_table.size_showorder)",true,true,false,"",""),
                new CustomReportFields(3024,0,"data_table.nums","退货数量",80,EnumFieldSummany.sum,"",false,false,true,"",""),                

                new CustomReportFields(3026,0,"data_table.j_price","原价",60,EnumFieldSummany.avg,"",false,false,true,"",""),
                new CustomReportFields(3027,0,"data_table.x_price","现价",60,EnumFieldSummany.avg,"",false,false,true,"",""),
                new CustomReportFields(3031,0,"data_table.jpsums","原价金额",80,EnumFieldSummany.sum,"",false,false,true,"",""),
                new CustomReportFields(3032,0,"data_table.xpsums","现价金额",80,EnumFieldSummany.sum,"",false,false,true,"",""),
                new CustomReportFields(3034,0,"data_table.st_xpsums","款式现价金额",100,EnumFieldSummany.sum,"",false,false,true,"",""),
                new CustomReportFields(3035,0,"data_table.st_jpsums","款式原价金额",100,EnumFieldSummany.sum,"",false,false,true,"",""),


            });

            //机构字段
            cfArray.AddRange(bl.GetDepotFields());

            //款式字段
            cfArray.AddRange(bl.GetStyleFields(ViewCost));

            //结算方机构
            cfArray.AddRange(bl.GetDepotFields2());

            //结算店铺款式
            cfArray.AddRange(bl.GetStyleFields2(self.UserType, self.SystemParams));

            // Extra fields use ids from 999001 upward, apart from the 30xx range above. Field
            // 999004 uses the salestype_order column from GetReportData, in the same way field
            // 3004 uses selltype_order.
            cfArray.AddRange(new CustomReportFields[]
            {
                new CustomReportFields(999001,0,"data_table.sq1sureyear","特殊退货申请年份",120,EnumFieldSummany.nullSummany,"data_table.sq1sureyear",true,true,false,"",""),
                new CustomReportFields(999002,0,"data_table.sq1suremonth","特殊退货申请月份",120,EnumFieldSummany.nullSummany,"data_table.sq1suremonth",true,true,false,"",""),
                new CustomReportFields(999003,0,"data_table.sq1sureday","特殊退货申请天",120,EnumFieldSummany.nullSummany,"data_table.sq1sureday",true,true,false,"",""),
                new CustomReportFields(999004,0,"data_table.salestype","销售类型",120,EnumFieldSummany.nullSummany,
                    "MAX(data_table.salestype_order),data_table.salestype",true,true,false,"",""),
                new CustomReportFields(999005,0,"data_table.style_comment","单据款式备注",120,EnumFieldSummany.nullSummany,"data_table.style_comment",true,true,false,"",""),
                
                new CustomReportFields(999006,0,"data_table.getdepotst_area","收货店铺地区",100,EnumFieldSummany.nullSummany,"data_table.getdepotst_area",true,true,false,"",""),
                new CustomReportFields(999007,0,"data_table.getdepotst_level","收货店铺等级",100,EnumFieldSummany.nullSummany,"data_table.getdepotst_level",true,true,false,"",""),
                new CustomReportFields(999008,0,"data_table.getst_depotclassify","收货店铺分级",100,EnumFieldSummany.nullSummany,"data_table.getst_depotclassify",true,true,false,"",""),
                new CustomReportFields(999009,0,"data_table.getst_depotarea","收货店铺分区",100,EnumFieldSummany.nullSummany,"data_table.getst_depotarea",true,true,false,"",""),
                new CustomReportFields(999010,0,"data_table.getst_commissioner","收货专员分区",100,EnumFieldSummany.nullSummany,"data_table.getst_commissioner",true,true,false,"",""),
                new CustomReportFields(999011,0,"data_table.setdepotst_area","发货店铺地区",100,EnumFieldSummany.nullSummany,"data_table.setdepotst_area",true,true,false,"",""),
                new CustomReportFields(999012,0,"data_table.setdepotst_level","发货店铺等级",100,EnumFieldSummany.nullSummany,"data_table.setdepotst_level",true,true,false,"",""),
                new CustomReportFields(999013,0,"data_table.setst_depotclassify","发货店铺分级",100,EnumFieldSummany.nullSummany,"data_table.setst_depotclassify",true,true,false,"",""),
                new CustomReportFields(999014,0,"data_table.setst_depotarea","发货店铺分区",100,EnumFieldSummany.nullSummany,"data_table.setst_depotarea",true,true,false,"",""),
                new CustomReportFields(999015,0,"data_table.setst_commissioner","发货专员分区",100,EnumFieldSummany.nullSummany,"data_table.setst_commissioner",true,true,false,"",""),
                new CustomReportFields(999016,0,"data_table.getst_mchclassfy","收货结算方分级",100,EnumFieldSummany.nullSummany,"data_table.getst_mchclassfy",true,true,false,"",""),
                new CustomReportFields(999017,0,"data_table.getst_mcharea","收货结算方分区",100,EnumFieldSummany.nullSummany,"data_table.getst_mcharea",true,true,false,"",""),
                new CustomReportFields(999018,0,"data_table.getst_mchcommissioner","收货结算方专员",100,EnumFieldSummany.nullSummany,"data_table.getst_mchcommissioner",true,true,false,"",""),
                new CustomReportFields(999019,0,"data_table.setst_mchclassfy","发货结算方分级",100,EnumFieldSummany.nullSummany,"data_table.setst_mchclassfy",true,true,false,"",""),
                new CustomReportFields(999020,0,"data_table.setst_mcharea","发货结算方分区",100,EnumFieldSummany.nullSummany,"data_table.setst_mcharea",true,true,false,"",""),
                new CustomReportFields(999021,0,"data_table.setst_mchcommissioner","发货结算方专员",100,EnumFieldSummany.nullSummany,"data_table.setst_mchcommissioner",true,true,false,"",""),

                new CustomReportFields(999022,0,"data_table.oldclothing","旧货号",120,EnumFieldSummany.nullSummany,"data_table.oldclothing",true,true,false,"",""),
            });

            // The whole array is serialized to JSON, so the client gets the fields in the order
            // they were appended, including the null-masked ones.
            cdataEntity.Data = JsonHelper.ModelToJson(cfArray);
            return cdataEntity;
        }

        /// <summary>
        /// Returns no rows. It builds three temp tables scoped to the caller's parameters and hands
        /// back only the FROM clause that joins them under the aliases used by the field
        /// expressions.
        /// </summary>
        [ApiAttr("report.customoutindenttssq.data.get", "获取特殊申请退货自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity cdataEntity = new CloudDataEntity();

            // The report connection is disposed when the using block ends, after the clause string
            // has been built.
            using (DbReport dbf = self.GetDbReport())
            {
                // DAPublicReportFields fills the shared style and depot tables and the show-order
                // columns. DAOutIndentTSSQReport fills the report's own data table.
                DAPublicReportFields da = new DAPublicReportFields();
                DAOutIndentTSSQReport daOutIndentTSSQ = new DAOutIndentTSSQReport();

                //款式表
                string TempStyleTable = self.GetTempTable + "STYLE";
                // Each temp table name is the session's GetTempTable value plus a distinct suffix
                // (STYLE, MERCO, DATA), so the three tables never collide. Each one is filled
                // using the same self.Params.
                da.Insertbase_style(dbf, TempStyleTable, self.Params);

                //机构表
                string TempMercoTable = self.GetTempTable + "MERCO";
                da.Insertbase_merc_one(dbf, TempMercoTable, self.Params);

                //data临时表
                string TempDataTable = self.GetTempTable + "DATA";
                // The data table has to exist before the ALTER TABLE statements below can add
                // columns to it.
                daOutIndentTSSQ.Insertdata_table(dbf, TempDataTable, self.Params);

                // Adds an empty VARCHAR(50) column, which UpdateMainShowOrder then fills from
                // selltype. The anonymous empty object binds no parameters. If this step is
                // skipped or reordered after the query runs, the MAX(data_table.selltype_order)
                // expression in field 3004 refers to a column that does not exist.
                dbf.Execute("ALTER TABLE " + TempDataTable + " ADD selltype_order VARCHAR(50);", new object[] { new { } });
                da.UpdateMainShowOrder(dbf, TempDataTable, "selltype_order", "selltype", 3004, "", "", self.Params);

                // Adds and fills salestype_order from salestype in the same way; field 999004
                // reads this column.
                dbf.Execute("ALTER TABLE " + TempDataTable + " ADD salestype_order VARCHAR(50);", new object[] { new { } });
                da.UpdateMainShowOrder(dbf, TempDataTable, "salestype_order", "salestype", 3010, "", "", self.Params);

                // Both joins are inner joins, so a data row shows up only if its style_id matches
                // a row in the STYLE table and its setdepot_id matches a row in the MERCO table.
                // For example, a return line whose style was not inserted into the STYLE table is
                // dropped from the report. The alias names must stay in step with the field
                // expressions.
                cdataEntity.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.setdepot_id"
                    , TempDataTable, TempStyleTable, TempMercoTable);
            }
            // Data holds only the FROM text. The temp table names inside it carry the session
            // prefix from GetTempTable.
            return cdataEntity;
        }
    }
}
