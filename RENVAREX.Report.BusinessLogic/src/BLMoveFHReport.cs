/*
 * Serves a custom report on transfer shipments through two API methods. GetFields returns, as
 * JSON, the catalogue of columns a user may pick. Each column has an id, a SQL expression over
 * data_table, a caption, a width, a summary mode and a grouping/ordering expression. Cost and
 * price columns are still listed when the user lacks the matching permission, but their expression
 * becomes null. GetReportData builds per-request temp tables for styles, merchants and the report
 * rows, adds two sort-order columns to the data table, and returns only a SQL FROM clause. That
 * clause binds the aliases data_table, base_style and base_merc_one, which the field expressions
 * refer to.
 */
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 调拨发货自定义报表
    /// </summary>
    [ApiAttr("自定义报表调拨发货")]
    public class BLMoveFHReport : BaseBusiness
    {
        /// <summary>
        /// Builds the field list in batches and serializes it. The permission-controlled cost and
        /// price fields go in first, so they are already in the array when SetCalcField looks them
        /// up by id.
        /// </summary>
        [ApiAttr("report.custommovefh.fields.get", "获取调拨发货自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            CloudDataEntity result = new CloudDataEntity();

            CustomReportFieldsArray fieldsArray = new CustomReportFieldsArray();
            BLPublicReportFields blFields = new BLPublicReportFields();

            // Both permission flags come from the current database object. byViewCost is also
            // passed to GetStyleFields below, so shared style columns follow the same cost
            // permission.
            DbObject dbObject = self.GetDbObject;
            bool byViewCost = dbObject.GetBoolean("byviewcost");
            bool byViewPrice = dbObject.GetBoolean("byviewprice");

            // Arguments are id, a 0, column expression, caption, width, summary mode and ordering
            // expression, then flags. Unit prices use Group while amounts use Sum, so rows of 100
            // and 50 give 150. Discounts use Average, so 0.8 and 0.6 give 0.7.
            fieldsArray.AddRange(new[] { 

                new CustomReportFields(3025,0,"data_table.j_cost","成本价",70,EnumFieldSummany.Group,"",false,false,true),

                new CustomReportFields(3030,0,"data_table.jcsums","成本金额",60,EnumFieldSummany.Sum,"",false,false,true),
                new CustomReportFields(3037,0,"data_table.st_jcsums","款式实际成本金额",80,EnumFieldSummany.Sum,"",false,false,true),

                new CustomReportFields(3039,0,"data_table.st_h_cost","款式计划成本价",100,EnumFieldSummany.Group,"",false,false,true),
                new CustomReportFields(3040,0,"data_table.st_hcsums","款式计划成本金额",100,EnumFieldSummany.Sum,"",false,false,true),

                new CustomReportFields(3028,0,"data_table.s_price","结算价",60,EnumFieldSummany.Group,"",false,false,true),
                new CustomReportFields(3029,0,"data_table.discount","折扣",60,EnumFieldSummany.Average,"",false,false,true),
                new CustomReportFields(3033,0,"data_table.spsums","结算金额",60,EnumFieldSummany.Sum,"",false,false,true),

                new CustomReportFields(3038,0,"data_table.get_s_price","收货方结算价",100,EnumFieldSummany.Group,"",false,false,true),
                new CustomReportFields(3042,0,"data_table.get_discount","收货方折扣",90,EnumFieldSummany.Average,"",false,false,true),
                new CustomReportFields(3043,0,"data_table.getspsums","收货方结算金额",110,EnumFieldSummany.Sum,"",false,false,true)});

            // Without cost permission, all five cost ids (unit cost, cost amount, style actual
            // cost amount, style planned cost and its amount) get the literal expression null. The
            // column still exists but shows empty, with the attached note.
            if (!byViewCost)
            {
                fieldsArray.SetCalcField(3025, "null", "无成本价权限，显示为空");

                fieldsArray.SetCalcField(3030, "null", "无成本价权限，显示为空");

                fieldsArray.SetCalcField(3037, "null", "无成本价权限，显示为空");

                fieldsArray.SetCalcField(3039, "null", "无成本价权限，显示为空");

                fieldsArray.SetCalcField(3040, "null", "无成本价权限，显示为空");
            }

            // Without price permission, the sender's and receiver's settlement price, discount and
            // settlement amount are nulled the same way. The receiver's current price (3036) and
            // its amount (3041) are added in the next batch and are not part of this set.
            if (!byViewPrice)
            {
                fieldsArray.SetCalcField(3028, "null", "无结算价权限，显示为空");

                fieldsArray.SetCalcField(3029, "null", "无结算价权限，显示为空");

                fieldsArray.SetCalcField(3033, "null", "无结算价权限，显示为空");

                fieldsArray.SetCalcField(3038, "null", "无结算价权限，显示为空");

                fieldsArray.SetCalcField(3042, "null", "无结算价权限，显示为空");

                fieldsArray.SetCalcField(3043, "null", "无结算价权限，显示为空");
            }

            // Header and item columns here use their own column as the ordering expression.
            // Document type instead orders by MAX(selltype_order) and then the type text, and size
            // orders by MAX(size_showorder). Quantity, price and amount fields have an empty
            // ordering expression and are summarized instead.
            fieldsArray.AddRange(new[] {                 

                new CustomReportFields(3001,0,"data_table.code","单据编号",165,EnumFieldSummany.Group,"data_table.code",true,true),
                new CustomReportFields(3002,0,"data_table.bill","自编单号",165,EnumFieldSummany.Group,"data_table.bill",true,true),
                new CustomReportFields(3003,0,"data_table.cz_code","参照单号",165,EnumFieldSummany.Group,"data_table.cz_code",true,true),
                new CustomReportFields(3004,0,"data_table.selltype","单据类型",80,EnumFieldSummany.Group,"MAX(data_table.selltype_order),data_table.selltype",true,true),
                new CustomReportFields(3005,0,"data_table.setdepot_id","发货地编号",90,EnumFieldSummany.Group,"data_table.setdepot_id",true,true),
                new CustomReportFields(3006,0,"data_table.setdepot_name","发货地名称",90,EnumFieldSummany.Group,"data_table.setdepot_name",true,true),
                new CustomReportFields(3007,0,"data_table.depotid","收货地编号",90,EnumFieldSummany.Group,"data_table.depotid",true,true),
                new CustomReportFields(3008,0,"data_table.depot_name","收货地名称",90,EnumFieldSummany.Group,"data_table.depot_name",true,true),
                new CustomReportFields(3009,0,"data_table.set_date","调拨日期",80,EnumFieldSummany.Group,"data_table.set_date",true,true),

                new CustomReportFields(3010,0,"data_table.bill_commment","单据备注",119,EnumFieldSummany.Group,"data_table.bill_commment",true,true),
                new CustomReportFields(3011,0,"data_table.cr_name","制单人",70,EnumFieldSummany.Group,"data_table.cr_name",true,true),
                new CustomReportFields(3012,0,"data_table.cr_date","制单日期",80,EnumFieldSummany.Group,"data_table.cr_date",true,true),
                new CustomReportFields(3013,0,"data_table.chk_name","审核人",70,EnumFieldSummany.Group,"data_table.chk_name",true,true),
                new CustomReportFields(3014,0,"data_table.chk_date","审核日期",80,EnumFieldSummany.Group,"data_table.chk_date",true,true),
                new CustomReportFields(3015,0,"data_table.sure_name","登账人",70,EnumFieldSummany.Group,"data_table.sure_name",true,true),
                new CustomReportFields(3016,0,"data_table.sure_date","登账日期",80,EnumFieldSummany.Group,"data_table.sure_date",true,true),

                new CustomReportFields(3017,0,"data_table.clothingid","款号",80,EnumFieldSummany.Group,"data_table.clothingid",true,true),
                new CustomReportFields(3018,0,"data_table.styleid","款式编码",80,EnumFieldSummany.Group,"data_table.styleid",true,true),
                new CustomReportFields(3019,0,"data_table.style_name","款式名称",80,EnumFieldSummany.Group,"data_table.style_name",true,true),
                new CustomReportFields(3020,0,"data_table.style_help","款式助记码",90,EnumFieldSummany.Group,"data_table.style_help",true,true),

                new CustomReportFields(3021,0,"data_table.colorid","颜色编号",80,EnumFieldSummany.Group,"data_table.colorid",true,true),
                new CustomReportFields(3022,0,"data_table.colorname","颜色名称",80,EnumFieldSummany.Group,"data_table.colorname",true,true),
                new CustomReportFields(3023,0,"data_table.sizeid","款式尺码",80,EnumFieldSummany.Group,"MAX(data_table.size_showorder)",true,true),

                new CustomReportFields(3024,0,"data_table.nums","调拨数量",80,EnumFieldSummany.Sum,"",false,false,true),

                new CustomReportFields(3026,0,"data_table.j_price","原价",60,EnumFieldSummany.Group,"",false,false,true),
                new CustomReportFields(3027,0,"data_table.x_price","现价",60,EnumFieldSummany.Group,"",false,false,true),

                new CustomReportFields(3031,0,"data_table.jpsums","原价金额",80,EnumFieldSummany.Sum,"",false,false,true),
                new CustomReportFields(3032,0,"data_table.xpsums","现价金额",80,EnumFieldSummany.Sum,"",false,false,true),

                new CustomReportFields(3034,0,"data_table.st_xpsums","款式现价金额",100,EnumFieldSummany.Sum,"",false,false,true),
                new CustomReportFields(3035,0,"data_table.st_jpsums","款式原价金额",100,EnumFieldSummany.Sum,"",false,false,true),

                new CustomReportFields(3036,0,"data_table.get_x_price","收货方现价",90,EnumFieldSummany.Group,"",false,false,true),
                
                new CustomReportFields(3041,0,"data_table.getxpsums","收货方现价金额",110,EnumFieldSummany.Sum,"",false,false,true),
                
            });
    
            // Depot and style columns shared with other reports come from BLPublicReportFields.
            // The second pair of calls takes the user type and system parameters instead of the
            // cost flag.
            fieldsArray.AddRange(blFields.GetDepotFields());
            fieldsArray.AddRange(blFields.GetStyleFields(byViewCost));

            fieldsArray.AddRange(blFields.GetDepotFields2());
            fieldsArray.AddRange(blFields.GetStyleFields2(self.UserType, self.SystemParams));

            // Receiving-side document audit columns (maker, checker, poster and their dates) and
            // store attributes, followed by the same store attributes for the sending side under
            // set-prefixed column names.
            fieldsArray.AddRange(new[] {

                new CustomReportFields(9401,0,"data_table.getcr_name","收货制单人",80,EnumFieldSummany.Group,"data_table.getcr_name",true,true),
                new CustomReportFields(9402,0,"data_table.getcr_date","收货制单日期",100,EnumFieldSummany.Group,"data_table.getcr_date",true,true),
                new CustomReportFields(9403,0,"data_table.getchk_name","收货审核人",80,EnumFieldSummany.Group,"data_table.getchk_name",true,true),
                new CustomReportFields(9405,0,"data_table.getchk_date","收货审核日期",100,EnumFieldSummany.Group,"data_table.getchk_date",true,true),
                new CustomReportFields(9406,0,"data_table.getsure_name","收货登账人",80,EnumFieldSummany.Group,"data_table.getsure_name",true,true),
                new CustomReportFields(9407,0,"data_table.getsure_date","收货登账日期",100,EnumFieldSummany.Group,"data_table.getsure_date",true,true),

                new CustomReportFields(9408,0,"data_table.getdepotst_area","收货店铺地区",100,EnumFieldSummany.Group,"data_table.getdepotst_area",true,true),
                new CustomReportFields(9409,0,"data_table.getdepotst_level","收货店铺等级",100,EnumFieldSummany.Group,"data_table.getdepotst_level",true,true),
                new CustomReportFields(9410,0,"data_table.getst_depotclassify","收货店铺分级",100,EnumFieldSummany.Group,"data_table.getst_depotclassify",true,true),
                new CustomReportFields(9411,0,"data_table.getst_depotarea","收货店铺分区",100,EnumFieldSummany.Group,"data_table.getst_depotarea",true,true),
                new CustomReportFields(9412,0,"data_table.getst_commissioner","收货专员分区",100,EnumFieldSummany.Group,"data_table.getst_commissioner",true,true),

                new CustomReportFields(9413,0,"data_table.setdepotst_area","发货店铺地区",100,EnumFieldSummany.Group,"data_table.setdepotst_area",true,true),
                new CustomReportFields(9414,0,"data_table.setdepotst_level","发货店铺等级",100,EnumFieldSummany.Group,"data_table.setdepotst_level",true,true),
                new CustomReportFields(9415,0,"data_table.setst_depotclassify","发货店铺分级",100,EnumFieldSummany.Group,"data_table.setst_depotclassify",true,true),
                new CustomReportFields(9416,0,"data_table.setst_depotarea","发货店铺分区",100,EnumFieldSummany.Group,"data_table.setst_depotarea",true,true),
                new CustomReportFields(9417,0,"data_table.setst_commissioner","发货专员分区",100,EnumFieldSummany.Group,"data_table.setst_commissioner",true,true)});

            // Sales type orders by MAX(salestype_order) before its text, matching the column
            // GetReportData adds to the data table.
            fieldsArray.AddRange(new[]
                       {
                           new CustomReportFields(999001,0,"data_table.getselltype","调入类型",80,EnumFieldSummany.Group,"data_table.getselltype",true,true),
                           new CustomReportFields(999002,0,"data_table.oldclothing","旧货号",120,EnumFieldSummany.Group,"data_table.oldclothing",true,true),
                           new CustomReportFields(999003,0,"data_table.salestype","销售类型",120,EnumFieldSummany.Group,"MAX(data_table.salestype_order),data_table.salestype",true,true),
                           new CustomReportFields(999004,0,"data_table.exp_number","快递单号",120,EnumFieldSummany.Group,"data_table.exp_number",true,true)
                       });

            // The whole array, including the nulled expressions, is returned as a JSON string in
            // Data.
            result.Data = JsonHelper.ModelToJson(fieldsArray);
            return result;
        }

        /// <summary>
        /// Returns no rows itself. Data holds a FROM clause joining the temp tables filled here,
        /// and the selected field expressions are evaluated against it.
        /// </summary>
        [ApiAttr("report.custommovefh.data.get", "获取调拨发货自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity result = new CloudDataEntity();

            // dbReport is disposed when this block ends. Each temp table name is the request's
            // temp prefix plus a fixed suffix, so the three tables of one request stay distinct.
            using (DbReport dbReport = self.GetDbReport())
            {
                DAPublicReportFields daFields = new DAPublicReportFields();
                DAMoveFHReport daReport = new DAMoveFHReport();

                string newStyles = self.GetTempTable + "STYLE";
                // The style and merchant temp tables are filled from the same request parameters
                // as the data table, so the joins below see matching filters.
                daFields.Insertbase_style(dbReport, newStyles, self.Params);

                string newMercs = self.GetTempTable + "MERCO";
                daFields.Insertbase_merc_one(dbReport, newMercs, self.Params);

                string newData = self.GetTempTable + "DATA";
                // The data table must exist before the ALTER TABLE statements below add columns to
                // it.
                daReport.Insertdata_table(dbReport, newData, self.Params);

                // The order column is added empty and then filled by UpdateMainShowOrder from the
                // selltype values. The document type field's ordering expression reads
                // MAX(data_table.selltype_order), so this column must exist before the query runs.
                dbReport.Execute("ALTER TABLE " + newData + " ADD selltype_order VARCHAR(50);");
                daFields.UpdateMainShowOrder(dbReport, newData, "selltype_order", "selltype", 3002, "", "", self.Params);

                // Same pattern for salestype, whose order column backs the sales type field's
                // ordering expression.
                dbReport.Execute("ALTER TABLE " + newData + " ADD salestype_order VARCHAR(50);");
                daFields.UpdateMainShowOrder(dbReport, newData, "salestype_order", "salestype", 3010, "", "", self.Params);

                // Both joins are inner joins. A data row whose style_id has no match in the style
                // table, or whose depot_id has no match in the merchant table, is left out of the
                // report. The alias names here must match the prefixes used in the field
                // expressions.
                result.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id", newData, newStyles, newMercs);
            }

            // When the using block leaves on an exception, this line is not reached and no FROM
            // clause is returned.
            return result;
        }
    }
}
