/*
 * Builds the custom report on buyout demand in two calls. GetFields describes the columns a user
 * may pick, as JSON. GetReportData loads the data into temporary tables and returns the FROM
 * clause that those column expressions are run against. Every field expression uses the data_table
 * alias, which is the alias the returned FROM clause gives the main temp table, so the two methods
 * must stay in step. When the current user lacks the matching permission, cost and
 * settlement-price columns stay in the list but are set to null.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// Each public method is exposed as an API call through ApiAttr, and the first string on a
    /// method's attribute is its call name.
    /// </summary>
    [ApiAttr("自定义报表买断需求")]
    public class BLIndentMDReport : BaseBusiness
    {
        /// <summary>
        /// 获取买断需求自定义报表字段
        /// </summary>
        [ApiAttr("report.customindentmd.fields.get", "获取买断需求自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            // The result goes back in entity.Data, which here is the field array serialized to
            // JSON.
            CloudDataEntity entity = new CloudDataEntity();
            CustomReportFieldsArray array = new CustomReportFieldsArray();
            // bl supplies the shared depot and style field groups that are appended after this
            // report's own fields.
            BLPublicReportFields bl = new BLPublicReportFields();

            // ----------------------------------------------------
            DbObject obj = self.GetDbObject;
            // Both permission flags come from the current DbObject. byviewcost is used twice: it
            // hides the three cost fields below, and it is passed to GetStyleFields.
            bool byviewcost = obj.GetBoolean("byviewcost");
            bool byviewprice = obj.GetBoolean("byviewprice");

            // ----------------------------------------------------
            array.AddRange(new CustomReportFields[] {
                new CustomReportFields(3025, 0, "data_table.j_cost" ,"成本价" ,70,EnumFieldSummany.none ,"",false ,false ,true),
                new CustomReportFields(3030, 0, "data_table.jcsums" ,"成本金额" ,60,EnumFieldSummany.sums ,"",false ,false ,true),
                new CustomReportFields(3036, 0, "data_table.st_jcsums" ,"款式成本金额" ,80,EnumFieldSummany.sums ,"",false ,false ,true),
                new CustomReportFields(3028, 0, "data_table.s_price" ,"结算价" ,60,EnumFieldSummany.none ,"",false ,false ,true),
                new CustomReportFields(3029, 0, "data_table.discount" ,"折扣" ,60,EnumFieldSummany.avg ,"",false ,false ,true),
                new CustomReportFields(3033, 0, "data_table.spsums" ,"结算金额" ,60,EnumFieldSummany.sums ,"",false ,false ,true),
            });

            // The permission checks run after the AddRange that creates ids 3025, 3030, 3036,
            // 3028, 3029 and 3033, so every id named by SetCalcField is already in the array.
            if (!byviewcost)
            {
                // Without cost permission, cost price (3025), cost amount (3030) and style cost
                // amount (3036) keep their place in the list, but their expression becomes the
                // literal null, so the column shows empty.
                array.SetCalcField(3025 ,"null", "无成本价权限，显示为空");
                array.SetCalcField(3030 ,"null", "无成本价权限，显示为空");
                array.SetCalcField(3036 ,"null", "无成本价权限，显示为空");
            }

            // Settlement permission covers three fields: settlement price (3028), settlement
            // amount (3033) and the discount (3029), which averages rather than sums.
            if (!byviewprice)
            {
                // The same nulling is applied to the price-sensitive fields: each keeps its id,
                // caption and width, but its expression becomes null.
                array.SetCalcField(3028, "null", "无结算价权限，显示为空");
                array.SetCalcField(3029, "null", "无结算价权限，显示为空");
                array.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }

            // ----------------------------------------------------
            array.AddRange(new CustomReportFields[] {
                new CustomReportFields(3001, 0, "data_table.code" ,"单据编号" ,165,EnumFieldSummany.none ,"data_table.code",true ,true ,false),
                new CustomReportFields(3002, 0, "data_table.bill" ,"自编单号" ,165,EnumFieldSummany.none ,"data_table.bill",true ,true ,false),
                new CustomReportFields(3003, 0, "data_table.cz_code" ,"参照单号" ,165,EnumFieldSummany.none ,"data_table.cz_code",true ,true ,false),
                new CustomReportFields(3004, 0, "data_table.selltype" ,"单据类型" ,80,EnumFieldSummany.none ,"MAX(data_table.selltype_order),data_table.selltype",true ,true ,false),
                new CustomReportFields(3005, 0, "data_table.setdepotid" ,"仓库编号" ,80,EnumFieldSummany.none ,"data_table.setdepotid",true ,true ,false),
                new CustomReportFields(3006, 0, "data_table.setdepot_name" ,"仓库名称" ,99,EnumFieldSummany.none ,"data_table.setdepot_name",true ,true ,false),
                new CustomReportFields(3007, 0, "data_table.depotid" ,"买断店铺编号" ,100,EnumFieldSummany.none ,"data_table.depotid",true ,true ,false),
                new CustomReportFields(3008, 0, "data_table.depot_name" ,"买断店铺名称" ,100,EnumFieldSummany.none ,"data_table.depot_name",true ,true ,false),
                new CustomReportFields(3009, 0, "data_table.set_date" ,"买断日期" ,80,EnumFieldSummany.none ,"data_table.set_date",true ,true ,false),
                new CustomReportFields(3010, 0, "data_table.bill_commment" ,"单据备注" ,119,EnumFieldSummany.none ,"data_table.bill_commment",true ,true ,false),
                new CustomReportFields(3011, 0, "data_table.cr_name" ,"制单人" ,70,EnumFieldSummany.none ,"data_table.cr_name",true ,true ,false),
                new CustomReportFields(3012, 0, "data_table.cr_date" ,"制单日期" ,80,EnumFieldSummany.none ,"data_table.cr_date",true ,true ,false),
                new CustomReportFields(3013, 0, "data_table.chk_name" ,"审核人" ,70,EnumFieldSummany.none ,"data_table.chk_name",true ,true ,false),
                new CustomReportFields(3014, 0, "data_table.chk_date" ,"审核日期" ,80,EnumFieldSummany.none ,"data_table.chk_date",true ,true ,false),
                new CustomReportFields(3015, 0, "data_table.sure_name" ,"登账人" ,70,EnumFieldSummany.none ,"data_table.sure_name",true ,true ,false),
                new CustomReportFields(3016, 0, "data_table.sure_date" ,"登账日期" ,80,EnumFieldSummany.none ,"data_table.sure_date",true ,true ,false),
                new CustomReportFields(3017, 0, "data_table.clothingid" ,"款号" ,100,EnumFieldSummany.none ,"data_table.clothingid",true ,true ,false),
                new CustomReportFields(3018, 0, "data_table.styleid" ,"款式编码" ,80,EnumFieldSummany.none ,"data_table.styleid",true ,true ,false),
                new CustomReportFields(3019, 0, "data_table.style_name" ,"款式名称" ,80,EnumFieldSummany.none ,"data_table.style_name",true ,true ,false),
                new CustomReportFields(3020, 0, "data_table.style_help" ,"款式助记码" ,100,EnumFieldSummany.none ,"data_table.style_help",true ,true ,false),
                new CustomReportFields(3021, 0, "data_table.colorid" ,"颜色编号" ,80,EnumFieldSummany.none ,"data_table.colorid",true ,true ,false),
                new CustomReportFields(3022, 0, "data_table.colorname" ,"颜色名称" ,80,EnumFieldSummany.none ,"data_table.colorname",true ,true ,false),
                new CustomReportFields(3023, 0, "data_table.sizeid" ,"款式尺码" ,80,EnumFieldSummany.none ,"MAX(data_table.size_showorder)",true ,true ,false),
                new CustomReportFields(3024, 0, "data_table.nums" ,"买断数量" ,80,EnumFieldSummany.sums ,"",false ,false ,true),
                new CustomReportFields(3026, 0, "data_table.j_price" ,"原价" ,60,EnumFieldSummany.none ,"",false ,false ,true),
                new CustomReportFields(3027, 0, "data_table.x_price" ,"现价" ,60,EnumFieldSummany.none ,"",false ,false ,true),
                new CustomReportFields(3031, 0, "data_table.jpsums" ,"原价金额" ,80,EnumFieldSummany.sums ,"",false ,false ,true),
                new CustomReportFields(3032, 0, "data_table.xpsums" ,"现价金额" ,80,EnumFieldSummany.sums ,"",false ,false ,true),
                new CustomReportFields(3034, 0, "data_table.st_xpsums" ,"款式现价金额" ,100,EnumFieldSummany.sums ,"",false ,false ,true),
                new CustomReportFields(3035, 0, "data_table.st_jpsums" ,"款式原价金额" ,100,EnumFieldSummany.sums ,"",false ,false ,true),
            });

            // ----------------------------------------------------
            array.AddRange(bl.GetDepotFields());
            // In the entries above, descriptive fields repeat their column as the seventh argument
            // and end with true, true, false. Quantity, price and amount fields leave that
            // argument empty and end with false, false, true. Two fields differ: 3004 gives MAX
            // over selltype_order plus selltype, and 3023 gives MAX over size_showorder.
            array.AddRange(bl.GetStyleFields(byviewcost));
            // The second depot group is appended after the style group, so the JSON lists the
            // groups in this order: depot, style, depot 2, style 2.
            array.AddRange(bl.GetDepotFields2());
            // The second style group depends on the caller's user type and system parameters, so
            // its contents can vary by session.
            array.AddRange(bl.GetStyleFields2(self.UserType, self.SystemParams));

            // ----------------------------------------------------
            array.AddRange(new CustomReportFields[] {
                new CustomReportFields(999001, 0, "data_table.bsureyear" ,"买断年份" ,120,EnumFieldSummany.none ,"data_table.bsureyear", true ,true ,false),
                new CustomReportFields(999002, 0, "data_table.bsuremonth" ,"买断月份" ,120,EnumFieldSummany.none ,"data_table.bsuremonth", true ,true ,false),
                new CustomReportFields(999003, 0, "data_table.bsureday" ,"买断天" ,120,EnumFieldSummany.none ,"data_table.bsureday", true ,true ,false),
                new CustomReportFields(999004, 0, "data_table.salestype" ,"销售类型" ,120,EnumFieldSummany.none ,"MAX(data_table.salestype_order),data_table.salestype", true ,true ,false),
                new CustomReportFields(999005, 0, "data_table.style_comment" , "单据款式备注" ,120,EnumFieldSummany.none ,"data_table.style_comment", true ,true ,false),
                new CustomReportFields(999006, 0, "data_table.getdepotst_area", "收货店铺地区", 100, EnumFieldSummany.none , "data_table.getdepotst_area", true,true ,false),
                new CustomReportFields(999007, 0, "data_table.getdepotst_level", "收货店铺等级", 100, EnumFieldSummany.none , "data_table.getdepotst_level", true,true ,false),
                new CustomReportFields(999008, 0, "data_table.getst_depotclassify", "收货店铺分级", 100, EnumFieldSummany.none , "data_table.getst_depotclassify", true,true ,false),
                new CustomReportFields(999009, 0, "data_table.getst_depotarea", "收货店铺分区", 100, EnumFieldSummany.none , "data_table.getst_depotarea", true,true ,false),
                new CustomReportFields(999010, 0, "data_table.getst_commissioner", "收货专员分区", 100, EnumFieldSummany.none , "data_table.getst_commissioner", true,true ,false),
                new CustomReportFields(999011, 0, "data_table.setdepotst_area", "发货店铺地区", 100, EnumFieldSummany.none , "data_table.setdepotst_area", true,true ,false),
                new CustomReportFields(999012, 0, "data_table.setdepotst_level", "发货店铺等级", 100, EnumFieldSummany.none , "data_table.setdepotst_level", true,true ,false),
                new CustomReportFields(999013, 0, "data_table.setst_depotclassify", "发货店铺分级", 100, EnumFieldSummany.none , "data_table.setst_depotclassify", true,true ,false),
                new CustomReportFields(999014, 0, "data_table.setst_depotarea", "发货店铺分区", 100, EnumFieldSummany.none , "data_table.setst_depotarea", true,true ,false),
                new CustomReportFields(999015, 0, "data_table.setst_commissioner", "发货专员分区", 100, EnumFieldSummany.none , "data_table.setst_commissioner", true,true ,false),
                new CustomReportFields(999016, 0, "data_table.getst_mchclassfy", "收货结算方分级", 100, EnumFieldSummany.none , "data_table.getst_mchclassfy", true,true ,false),
                new CustomReportFields(999017, 0, "data_table.getst_mcharea", "收货结算方分区", 100, EnumFieldSummany.none , "data_table.getst_mcharea", true,true ,false),
                new CustomReportFields(999018, 0, "data_table.getst_mchcommissioner", "收货结算方专员", 100, EnumFieldSummany.none , "data_table.getst_mchcommissioner", true,true ,false),
                new CustomReportFields(999019, 0, "data_table.setst_mchclassfy", "发货结算方分级", 100, EnumFieldSummany.none , "data_table.setst_mchclassfy", true,true ,false),
                new CustomReportFields(999020, 0, "data_table.setst_mcharea", "发货结算方分区", 100, EnumFieldSummany.none , "data_table.setst_mcharea", true,true ,false),
                new CustomReportFields(999021, 0, "data_table.setst_mchcommissioner", "发货结算方专员", 100, EnumFieldSummany.none , "data_table.setst_mchcommissioner", true,true ,false),
                new CustomReportFields(999022, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.none , "data_table.oldclothing", true ,true ,false),
            });

            // 返回结果
            entity.Data = JsonHelper.ModelToJson(array);
            // The array is serialized in the order it was filled: the price-sensitive 3025–3036
            // fields, the remaining 3001–3035 fields, the four shared groups, and last the
            // 999001–999022 fields. Ids 3001 to 3036 each appear once, split across the two
            // blocks.
            return entity;
        }

        /// <summary>
        /// 获取买断需求自定义报表数据
        /// </summary>
        [ApiAttr("report.customindentmd.data.get", "获取买断需求自定义报表数据")]
        public CloudDataEntity GetReportData() 
        {
            // Unlike GetFields, Data here carries a SQL FROM fragment, not rows.
            CloudDataEntity entity = new CloudDataEntity();

            // --------------------------------------------------
            using (DbReport db = self.GetDbReport())
            {
                // dal fills the shared style and store tables and sets the sort keys. daReport fills
                // only this report's data table.
                DAPublicReportFields dal = new DAPublicReportFields();
                DAIndentMDReport daReport = new DAIndentMDReport();

                // 插入款式临时表
                string STYLE = self.GetTempTable + "STYLE";
                // Each temp table name is the session's temp-table prefix plus a fixed suffix,
                // giving three distinct tables that the returned join refers to. STYLE is filled
                // from the same request parameters as the data table.
                dal.Insertbase_style(db, STYLE, self.Params);

                // 插入商品临时表
                string MERCO = self.GetTempTable + "MERCO";
                // MERCO is the depot-side table; the returned join matches its id against
                // data_table.depot_id.
                dal.Insertbase_merc_one(db, MERCO, self.Params);

                // 插入临时表
                string DATA = self.GetTempTable + "DATA";
                // The data table must be created here, before the ALTER TABLE statements below,
                // which add columns to it.
                daReport.Insertdata_table(db, DATA, self.Params);

                // 添加字段
                db.Execute("ALTER TABLE " + DATA + " ADD selltype_order VARCHAR(50);", new { });
                // selltype_order is added and then filled from selltype, with 3000 as the starting
                // value. Field 3004 groups by MAX(data_table.selltype_order) plus selltype, so
                // this column has to exist before the report query runs.
                dal.UpdateMainShowOrder(db, DATA, "selltype_order", "selltype", 3000, "", "", self.Params);

                // 添加字段
                db.Execute("ALTER TABLE " + DATA + " ADD salestype_order VARCHAR(50);", new { });
                // salestype_order is filled the same way from salestype, with 3010, and backs the
                // MAX expression of field 999004. The returned FROM uses inner joins, so a data
                // row whose style_id or depot_id has no match in STYLE or MERCO is dropped from
                // the report.
                dal.UpdateMainShowOrder(db, DATA, "salestype_order", "salestype", 3010, "", "", self.Params);

                // 返回连接SQL语句
                entity.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id",
                DATA, STYLE, MERCO);
            }

            // --------------------------------------------------
            return entity;
        }
    }
}
