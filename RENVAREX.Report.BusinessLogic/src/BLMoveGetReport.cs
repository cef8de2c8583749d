/*
 * Defines and feeds a custom report on warehouse and store transfer documents, covering dispatch
 * and receipt. RegisterReport builds the registration: it sets the permissions, the explanatory
 * text from get_report_comment, one status filter whose choices come from get_filter_dtype, the
 * field catalogue from GetFields, and the name of the query method, GetReportData. GetFields
 * returns a different catalogue for each user, because it blanks cost and settlement columns when
 * the user's flags deny them. GetReportData fills three temporary tables in the report database
 * and adds sort-order columns to the data table. It returns a SQL FROM clause that joins these
 * tables, not rows, so the "data_table." prefix in every field expression must match the alias
 * used in that clause.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// The class is exposed through ApiAttr, and its members draw user parameters, request
    /// parameters, temp-table naming and database access from the inherited `self` member.
    /// </summary>
    [ApiAttr("自定义报表仓店调拨发货收货")]
    public class BLMoveGetReport : BaseBusiness
    {
        /// <summary>
        /// Returns one entity with two JSON payloads: Data holds the field catalogue and
        /// MessageInfo holds the registration settings. Both are rebuilt on every call, so changes
        /// to the user's permission flags take effect on the next registration.
        /// </summary>
        [ApiAttr("report.custommoveget.data.register", "获取仓店调拨发货收货单自定义报表数据")]
        public CloudDataEntity RegisterReport()
        {
            var cloudobj = new CloudDataEntity();
            var ret = new DefineReportRegister();
            // Three report permissions from EnumDefinePower are switched on here; any that is not
            // added is simply absent from the serialized registration.
            ret.AddPower(EnumDefinePower.权限_行资料);
            ret.AddPower(EnumDefinePower.权限_列资料);
            ret.AddPower(EnumDefinePower.权限_钻取);
            //不打开仓库选择
            ret.bySelStates = false;
            //报表计算方式
            ret.report_comment = this.get_report_comment();
            // Registers a single filter keyed "filter_states" whose choices are the four strings
            // from get_filter_dtype. Its default, "已收货", is one of those four strings, so if the
            // option texts are renamed, this default must be renamed with them.
            ret.AddFilter(new[] { new DefineReportParam(EnumDefineParam.基础_开单日期_开始日期,
              "filter_states", "汇总方式", "查询条件", "已收货", get_filter_dtype(), true) });
            //初始控制
            ret.report_query = "GetReportData";

            // GetFields runs here, so the permission checks on cost and settlement price are
            // applied at registration time, not at query time.
            cloudobj.Data = JsonHelper.ModelToJson(GetFields());
            cloudobj.MessageInfo = JsonHelper.ModelToJson(ret);
            return cloudobj;
        }
        /// <summary>
        /// Builds the user-facing explanation of the report, one line per mode, and AppendLine ends
        /// each line with a newline. The mode names on these lines are the same strings offered by
        /// get_filter_dtype, so wording changes should be made in both places.
        /// </summary>
        public string get_report_comment()
        {
            StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("报表字段说明");
            sb.AppendLine("前提条件：已发货登账");
            sb.AppendLine("已收货：已收货登账 且 收货登账日期在选择日期内。");
            sb.AppendLine("未收货：未收货登账 且 发货登账日期在选择日期内");
            sb.AppendLine("历史在途：（发货登账日期小于等于选择结束日期） 且 （未收货登账 或者 收货登账日期大于结束日期）");
            sb.AppendLine("所有单据：发货登账日期在选择日期内");
            return sb.ToString();
        }
        /// <summary>
        /// Builds the option list for "filter_states". Each entry is an object with a single
        /// "value" key, and the entries are added in this order: all documents, received, not
        /// received, historical in transit.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            var arr = new DbArray();
            arr.Add(new DbObject("value", "所有单据"));
            arr.Add(new DbObject("value", "已收货"));
            arr.Add(new DbObject("value", "未收货"));
            arr.Add(new DbObject("value", "历史在途"));
            return arr;
        }

        /// <summary>
        /// Every column carries a numeric ID (3001–3608 and 99999001–99999003). SetCalcField
        /// targets columns by ID, so IDs must stay unique and in step with those calls. Dimension
        /// columns pass a grouping or sort expression with flags true,true,false; measure columns
        /// pass "" with false,false,true.
        /// </summary>
        public CustomReportFieldsArray GetFields()
        {
            var arr = new CustomReportFieldsArray();
            var publicfields = new BLPublicReportFields();

            // Both permission flags are read from the current user's parameter object. byviewcost
            // is used again further down, where it is passed to GetStyleFields.
            var userParam = self.GetDbObject;
            var byviewcost = userParam.GetBoolean("byviewcost");
            var byviewprice = userParam.GetBoolean("byviewprice");


            #region  成本价和结算价字段处理
            // The cost and settlement columns are added first so the SetCalcField overrides below
            // can find them by ID. Unit prices use Seed, amounts use Summary, and discount uses
            // Average when rows are summarized.
            arr.AddRange(new[]{ 
              new CustomReportFields(3301, 0, "data_table.j_cost"  ,"实际成本"  ,80  , EnumFieldSummany.Seed   , "" ,false,false,true),//汇总Max
              new CustomReportFields(3302, 0, "data_table.jcsums"  ,"实际成本金额" ,90  , EnumFieldSummany.Summary, "" ,false,false,true),//汇总Sum
                
              new CustomReportFields(3400, 0, "data_table.style_h_cost"  ,"款式计划成本"  ,100  , EnumFieldSummany.Summary, "" ,false,false,true),//汇总Sum
              new CustomReportFields(3401, 0, "data_table.style_hcsums"  ,"款式计划成本金额" ,120  , EnumFieldSummany.Summary, "" ,false,false,true),//汇总Sum
              new CustomReportFields(3402, 0, "data_table.style_j_cost"   ,"款式实际成本"  ,100  , EnumFieldSummany.Summary, "" ,false,false,true),//汇总Sum
              new CustomReportFields(3403, 0, "data_table.style_jcsums"   ,"款式实际成本金额" ,120  , EnumFieldSummany.Summary, "" ,false,false,true),//汇总Sum
                  


              new CustomReportFields(3307, 0, "data_table.discount", "折扣", 60, EnumFieldSummany.Average,"", false,false,true),//汇总平均
              new CustomReportFields(3308, 0, "data_table.s_price", "结算价", 80, EnumFieldSummany.Seed, "", false,false,true),//汇总无
              new CustomReportFields(3309, 0, "data_table.spsums", "结算金额", 90, EnumFieldSummany.Summary,"", false,false,true),//汇总Sum
                 
            });


            // Without cost permission, the expressions of the six cost columns (3301, 3302,
            // 3400–3403) are replaced by the SQL literal null. The columns stay in the catalogue
            // but always come back empty.
            if (!byviewcost)
            {
                arr.SetCalcField(3301, "null", "无成本价权限，显示为空");
                arr.SetCalcField(3302, "null", "无成本价权限，显示为空");
                arr.SetCalcField(3400, "null", "无成本价权限，显示为空");
                arr.SetCalcField(3401, "null", "无成本价权限，显示为空");
                arr.SetCalcField(3402, "null", "无成本价权限，显示为空");
                arr.SetCalcField(3403, "null", "无成本价权限，显示为空");
            }
            // Without price permission, discount (3307), settlement price (3308) and settlement
            // amount (3309) are nulled the same way. The other price columns, such as original
            // price and current price, are left as they are.
            if (!byviewprice)
            {
                arr.SetCalcField(3307, "null", "无结算价权限，显示为空");
                arr.SetCalcField(3308, "null", "无结算价权限，显示为空");
                arr.SetCalcField(3309, "null", "无结算价权限，显示为空");
            }
            #endregion



            // Adds the document, goods, date and depot-attribute columns. Field 3004 sorts by
            // MAX(data_table.selltype_order) and field 99999003 by
            // MAX(data_table.salestype_order). Neither column exists until GetReportData adds it,
            // so those sort expressions only work against the table that method prepares. Field
            // 3208 orders sizes by MAX(size_showorder), not by the size ID itself.
            arr.AddRange(new[] { 
              //单据信息 --------------------------       
              new CustomReportFields(3001, 0, "data_table.code", "单据编号", 165,  EnumFieldSummany.Seed, "data_table.code",true,true,false),//汇总=空
              new CustomReportFields(3002, 0, "data_table.bill", "自编单号", 165,  EnumFieldSummany.Seed, "data_table.bill",true,true,false),//汇总=空
              new CustomReportFields(3003, 0, "data_table.cz_code", "参照单号", 165, EnumFieldSummany.Seed,"data_table.cz_code",true,true,false),//汇总=空            
              new CustomReportFields(3004, 0, "data_table.selltype", "单据类型", 80, EnumFieldSummany.Seed,"MAX(data_table.selltype_order),data_table.selltype",true,true,false),//汇总=空
              new CustomReportFields(3005, 0, "data_table.getselltype", "调入类型", 80,  EnumFieldSummany.Seed, "data_table.getselltype",true,true,false),//汇总=空 
              new CustomReportFields(3006, 0, "data_table.setdepotid", "发货地编号", 90,  EnumFieldSummany.Seed, "data_table.setdepotid",true,true,false),//汇总=空
              new CustomReportFields(3007, 0, "data_table.setdepot_name", "发货地名称", 90, EnumFieldSummany.Seed,"data_table.setdepot_name",true,true,false),//汇总=空
              new CustomReportFields(3008, 0, "data_table.getdepotid", "收货地编号", 90,  EnumFieldSummany.Seed, "data_table.getdepotid",true,true,false),//汇总=空            
              new CustomReportFields(3009, 0, "data_table.getdepot_name", "收货地名称", 90,  EnumFieldSummany.Seed, "data_table.getdepot_name",true,true,false),//汇总=空 



              new CustomReportFields(3100, 0, "data_table.set_date", "发货日期", 80, EnumFieldSummany.Seed,"data_table.set_date",true,true,false),//汇总=空
              new CustomReportFields(3101, 0, "data_table.comment", "单据备注", 119,  EnumFieldSummany.Seed, "data_table.comment",true,true,false),//汇总=空
              new CustomReportFields(3102, 0, "data_table.cr_name", "制单人", 80,  EnumFieldSummany.Seed, "data_table.cr_name",true,true,false),//汇总=空
              new CustomReportFields(3103, 0, "data_table.cr_date", "制单日期", 130,  EnumFieldSummany.Seed, "data_table.cr_date",true,true,false),//汇总=空            
              new CustomReportFields(3104, 0, "data_table.chk_name", "发货审核人", 80,  EnumFieldSummany.Seed, "data_table.chk_name",true,true,false),//汇总=空
              new CustomReportFields(3105, 0, "data_table.chk_date", "发货审核日期", 130,  EnumFieldSummany.Seed, "data_table.chk_date",true,true,false),//汇总=空
              new CustomReportFields(3106, 0, "data_table.sure_name", "发货登账人", 80,  EnumFieldSummany.Seed, "data_table.sure_name",true,true,false),//汇总=空
              new CustomReportFields(3107, 0, "data_table.sure_date", "发货登账日期", 130,  EnumFieldSummany.Seed, "data_table.sure_date",true,true,false),//汇总=空
              new CustomReportFields(3108, 0, "data_table.getchk_name", "收货审核人", 80,  EnumFieldSummany.Seed, "data_table.getchk_name",true,true,false),//汇总=空
              new CustomReportFields(3109, 0, "data_table.getchk_date", "收货审核日期", 130,  EnumFieldSummany.Seed, "data_table.getchk_date",true,true,false),//汇总=空

              new CustomReportFields(3200, 0, "data_table.getsure_name", "收货登账人", 80,  EnumFieldSummany.Seed, "data_table.getsure_name",true,true,false),//汇总=空
              new CustomReportFields(3201, 0, "data_table.getsure_date", "收货登账日期", 130,  EnumFieldSummany.Seed, "data_table.getsure_date",true,true,false),//汇总=空            

              //商品信息 --------------------------  
              new CustomReportFields(3202, 0, "data_table.clothingid", "款号",120, EnumFieldSummany.Seed,"data_table.clothingid",true,true,false),//汇总=空
              new CustomReportFields(3203, 0, "data_table.styleid", "款式编码", 100, EnumFieldSummany.Seed,"data_table.styleid",true,true,false),//汇总=空
              new CustomReportFields(3204, 0, "data_table.style_name", "款式名称",100, EnumFieldSummany.Seed,"data_table.style_name",true,true,false),//汇总=空             
              new CustomReportFields(3205, 0, "data_table.style_help", "款式助记码",90, EnumFieldSummany.Seed,"data_table.style_help",true,true,false),//汇总=空
              new CustomReportFields(3206, 0, "data_table.colorid", "颜色编号",80, EnumFieldSummany.Seed,"data_table.colorid",true,true,false),//汇总=空
              new CustomReportFields(3207, 0, "data_table.colorname", "颜色名称",80, EnumFieldSummany.Seed,"data_table.colorname",true,true,false),//汇总=空             
              new CustomReportFields(3208, 0, "data_table.sizeid", "款式尺码",80, EnumFieldSummany.Seed,"MAX(data_table.size_showorder)",true,true,false),//汇总=空
              new CustomReportFields(3209, 0, "data_table.nums", "发货数量",65, EnumFieldSummany.Summary, "", false,false,true),//汇总Sum


              new CustomReportFields(3300, 0, "data_table.d_nums", "扫描数量",65, EnumFieldSummany.Summary, "", false,false,true),//汇总Sum

              new CustomReportFields(3303, 0, "data_table.j_price", "原价", 80,  EnumFieldSummany.Seed, "", false,false,true),//汇总=空
              new CustomReportFields(3304, 0, "data_table.jpsums", "原价金额", 90,  EnumFieldSummany.Summary, "", false,false,true),//汇总Sum
              new CustomReportFields(3305, 0, "data_table.x_price", "现价", 80,  EnumFieldSummany.Seed, "", false,false,true),//汇总=空
              new CustomReportFields(3306, 0, "data_table.xpsums", "现价金额", 90,  EnumFieldSummany.Summary, "", false,false,true),//汇总Sum


              new CustomReportFields(3404, 0, "data_table.style_xpsums"   ,"款式现价金额",100, EnumFieldSummany.Summary,  "" ,false,false,true),//汇总Sum
              new CustomReportFields(3405, 0, "data_table.style_jpsums"   ,"款式原价金额",100, EnumFieldSummany.Summary,  "" ,false,false,true),//汇总Sum
                  


              new CustomReportFields(3407, 0, "data_table.sureyear", "发货年份", 120,    EnumFieldSummany.Seed, "data_table.sureyear",true,true,false),//汇总=空
              new CustomReportFields(3408, 0, "data_table.suremonth", "发货月份", 120,   EnumFieldSummany.Seed, "data_table.suremonth",true,true,false),//汇总=空
              new CustomReportFields(3409, 0, "data_table.sureday", "发货天", 120,   EnumFieldSummany.Seed, "data_table.sureday",true,true,false),//汇总=空

                  //联合查询仓库的日期店铺属性等 非审核相关
              new CustomReportFields(3500, 0, "data_table.getdepotst_area", "收货店铺地区", 100, EnumFieldSummany.Seed, "data_table.getdepotst_area",true,true,false),//汇总=空
              new CustomReportFields(3501, 0, "data_table.getdepotst_level", "收货店铺等级", 100, EnumFieldSummany.Seed, "data_table.getdepotst_level",true,true,false),//汇总=空  
              new CustomReportFields(3502, 0, "data_table.getst_depotclassify", "收货店铺分级", 100, EnumFieldSummany.Seed, "data_table.getst_depotclassify",true,true,false),//汇总=空               
              new CustomReportFields(3503, 0, "data_table.getst_depotarea", "收货店铺分区", 100, EnumFieldSummany.Seed, "data_table.getst_depotarea",true,true,false),//汇总=空
              new CustomReportFields(3504, 0, "data_table.getst_commissioner", "收货专员分区", 100, EnumFieldSummany.Seed, "data_table.getst_commissioner",true,true,false),//汇总=空
              new CustomReportFields(3505, 0, "data_table.setdepotst_area", "发货店铺地区", 100, EnumFieldSummany.Seed, "data_table.setdepotst_area",true,true,false),//汇总=空
              new CustomReportFields(3506, 0, "data_table.setdepotst_level", "发货店铺等级", 100, EnumFieldSummany.Seed, "data_table.setdepotst_level",true,true,false),//汇总=空
              new CustomReportFields(3507, 0, "data_table.setst_depotclassify", "发货店铺分级", 100, EnumFieldSummany.Seed, "data_table.setst_depotclassify",true,true,false),//汇总=空     
              new CustomReportFields(3508, 0, "data_table.setst_depotarea", "发货店铺分区", 100, EnumFieldSummany.Seed, "data_table.setst_depotarea",true,true,false),//汇总=空
              new CustomReportFields(3509, 0, "data_table.setst_commissioner", "发货专员分区", 100, EnumFieldSummany.Seed, "data_table.setst_commissioner",true,true,false),//汇总=空

                  //联合查询收货的结算方等属性
              new CustomReportFields(3600, 0, "data_table.getst_mchclassfy", "收货结算方分级", 100, EnumFieldSummany.Seed, "data_table.getst_mchclassfy",true,true,false),//汇总=空
              new CustomReportFields(3601, 0, "data_table.getst_mcharea", "收货结算方分区", 100, EnumFieldSummany.Seed, "data_table.getst_mcharea",true,true,false),//汇总=空
              new CustomReportFields(3602, 0, "data_table.getst_mchcommissioner", "收货结算方专员", 100, EnumFieldSummany.Seed, "data_table.getst_mchcommissioner",true,true,false),//汇总=空
              new CustomReportFields(3603, 0, "data_table.setst_mchclassfy", "发货结算方分级", 100, EnumFieldSummany.Seed, "data_table.setst_mchclassfy",true,true,false),//汇总=空
              new CustomReportFields(3604, 0, "data_table.setst_mcharea", "发货结算方分区", 100, EnumFieldSummany.Seed, "data_table.setst_mcharea",true,true,false),//汇总=空
              new CustomReportFields(3605, 0, "data_table.setst_mchcommissioner", "发货结算方专员", 100, EnumFieldSummany.Seed, "data_table.setst_mchcommissioner",true,true,false),//汇总=空

                  new CustomReportFields(3606, 0, "data_table.style_comment", "单据款式备注", 120, EnumFieldSummany.Seed, "data_table.style_comment",true,true,false),//汇总=空       


              new CustomReportFields(3607, 0, "data_table.setst_sup_area", "发货店铺督导分区", 120,  EnumFieldSummany.Seed, "data_table.setst_sup_area",true,true,false),//汇总=空
              new CustomReportFields(3608, 0, "data_table.getst_sup_area", "收货店铺督导分区", 120,  EnumFieldSummany.Seed, "data_table.getst_sup_area",true,true,false),//汇总=空

                    //这里开始是为了兼容非自定义报表而准备的
              new CustomReportFields(99999001, 0,  "data_table.get_num", "收货数量",65, EnumFieldSummany.Summary,  "" ,false,false,true),//汇总Sum
              new CustomReportFields(99999002, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.Seed, "data_table.oldclothing",true,true,false),
              new CustomReportFields(99999003, 0, "data_table.salestype", "销售类型", 120, EnumFieldSummany.Seed, "MAX(data_table.salestype_order),data_table.salestype",true,true,false),
            });
            //仓库 ---- ---------------- 
            arr.AddRange(publicfields.GetDepotFields());
            //商品 -------------
            arr.AddRange(publicfields.GetStyleFields(byviewcost));
            // These shared depot fields are added alongside the custom ones so that report layouts
            // built without the custom field IDs still resolve.
            arr.AddRange(publicfields.GetDepotFields2());//兼容非自定义
            // Unlike GetStyleFields above, this call receives the user type and the system
            // parameters instead of the cost flag.
            arr.AddRange(publicfields.GetStyleFields2(self.UserType, self.SystemParams));//兼容非自定义
            return arr;
        }

        /// <summary>
        /// Prepares the report's data inside the report database and hands back only the FROM
        /// clause. The caller is expected to put the SELECT, GROUP BY and ORDER BY parts together
        /// from the field expressions registered in GetFields.
        /// </summary>
        public CloudDataEntity GetReportData()
        {
            var cloudobj = new CloudDataEntity();
            // The report connection is disposed when this block ends, after all inserts and ALTER
            // statements have run on it.
            using (var fact = self.GetDbReport())
            {
                // d fills the shared style and depot tables and the sort-order columns, while
                // dOrder fills the transfer-specific data table.
                var d = new DAPublicReportFields();
                var dOrder = new DAMoveGetReport();

                //商品表 
                var styleTableName = self.GetTempTable + "STYLE";
                // The style table name is the per-request temp prefix plus "STYLE", and its rows
                // are chosen from self.Params. The returned clause joins on base_style.id, so rows
                // inserted here decide which styles survive the join.
                d.Insertbase_style(fact, styleTableName, self.Params);
                //仓库表
                var mercoTableName = self.GetTempTable + "MERCO";
                // The depot table uses the same prefix plus "MERCO". The returned clause joins it
                // on base_merc_one.id = data_table.depot_id.
                d.Insertbase_merc_one(fact, mercoTableName, self.Params);
                //数据表
                string data_table = self.GetTempTable + "DATA";

                // The data table has to be populated before the ALTER statements below, because
                // they change its schema and then fill the new columns from selltype and
                // salestype.
                dOrder.Insertdata_table(fact, data_table, self.Params);

                // The table name is concatenated into the SQL, and the empty anonymous object
                // passes no parameters. This column backs the sort expression of field 3004.
                fact.Execute("ALTER TABLE " + data_table + " ADD selltype_order VARCHAR(50);", new { });
                // Fills selltype_order from selltype, passing 3002 and the request parameters
                // through to UpdateMainShowOrder. The column must already exist, which is why this
                // call follows the ALTER above.
                d.UpdateMainShowOrder(fact, data_table, "selltype_order", "selltype", 3002, "", "", self.Params);


                // Adds a second VARCHAR(50) column for the sort expression of field 99999003,
                // again before the call that fills it.
                fact.Execute("ALTER TABLE " + data_table + " ADD salestype_order VARCHAR(50);", new { });
                // Same step as for selltype, here filling salestype_order from salestype with the
                // value 3010.
                d.UpdateMainShowOrder(fact, data_table, "salestype_order", "salestype", 3010, "", "", self.Params);

                //获取自定义报表数据
                cloudobj.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id"
                   , data_table, styleTableName, mercoTableName);
            }
            // Data now holds a FROM fragment with two inner joins. A data row is dropped if its
            // style_id has no match in the style table or its depot_id has no match in the depot
            // table, so an empty style or depot selection yields no rows at all.
            return cloudobj;
        }

    }
}
