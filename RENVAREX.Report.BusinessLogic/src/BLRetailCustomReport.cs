/*
 * Builds a custom retail sales report. It declares the catalogue of selectable columns, tags each
 * with a form type, and masks cost, price and phone columns according to user permissions.
 * RegisterReport hands that catalogue and the report settings to the caller as JSON. GetReportData
 * takes the fields the user chose and maps each one to its base table through ReturnTableName,
 * which rebuilds the catalogue and looks the form type up in GetTableNanmeByTableType. It then
 * fills the two ID temp tables first, fills only the detail temp tables those fields need, and
 * returns a FROM/JOIN clause whose aliases match the prefixes in the catalogue's field names.
 */
namespace RENVAREX.Report.BusinessLogic
{
    using Cloud.Public;
    using Cloud.Public.DataAccess;
    using Cloud.Public.Entity;
    using RENVAREX.Report.DataAccess;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;

    //此注释不要修改
    [ApiAttr("自定义报表零售单")]
    public class BLRetailCustomReport : BaseBusiness
    {
        /// <summary>
        /// The numeric value of each member is the form type stored on every catalogue entry, and
        /// its string form is the key in GetTableNanmeByTableType. The thousands digit groups the
        /// members: 1xxx are sales documents, 2xxx product archives, 3xxx depot and settlement
        /// party, 4xxx members. formMerchant has no entry in the literal lists of GetFields, but it
        /// still has a table mapping and a join in GetReportData.
        /// </summary>
        enum EnumFormType
        {
            [Description("1001-销售表")]
            formRetail = 1001,
            [Description("1002-销售明细表")]
            formRetailSub = 1002,
            [Description("2001-SKU档案")]
            formClothing = 2001,
            [Description("2002-款式档案")]
            formStyle = 2002,
            [Description("2003-颜色档案")]
            formColor = 2003,
            [Description("2004-尺码档案")]
            formSize = 2004,
            [Description("3001-店铺档案")]
            formDepot = 3001,
            [Description("3002-结算方档案")]
            formMerchant = 3002,
            [Description("4001-会员档案")]
            formVipUser = 4001
        }

        /// <summary>
        ///获得报表注册信息
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.custom.retail.item.register", "获取零售单自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            // Data carries the field catalogue and MessageInfo carries the register settings, both
            // serialized to JSON strings rather than returned as objects.
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            register.bySelStates = false; //默认情况下有效数据
            register.AddPower(EnumDefinePower.SelectData); //设置查询数据的权限
            register.AddPower(EnumDefinePower.SaveReferenceForm); //允许设置可供下级引用的单据            
            // The value matches the name of the GetReportData method in this class.
            register.report_query = "GetReportData"; //设置查询类的全名称

            // The two flags are read from the current user's object. They are passed straight into
            // GetFields, so they decide which cost and price columns come back masked as null.
            DbObject user_parama = self.GetDbObject;
            bool byviewcost = user_parama.GetBoolean("byviewcost");
            bool byviewprice = user_parama.GetBoolean("byviewprice");
            // The catalogue is built with the caller's real permission flags. ReturnTableName
            // builds it with both flags true, so table resolution never depends on these flags.
            result.Data = JsonHelper.ModelToJson(this.GetFields(byviewcost, byviewprice));
            result.MessageInfo = JsonHelper.ModelToJson(register);
            return result;
        }

        /// <summary>
        /// Returns the full list of columns a user can pick. The first list of fields has ids
        /// 3001–3034 and the second 990001–990062, and SetCalcField later addresses entries by
        /// these ids. In the literal entries, group-by fields end with true,true,false and summed
        /// fields pass an empty seventh argument and end with false,false,true. Where a last string
        /// is given, it holds an explanatory note.
        /// </summary>
        public CustomReportFieldsArray GetFields(bool byviewcost, bool byviewprice)
        {
            // The text before the dot in each FieldName is the SQL alias GetReportData gives the
            // matching temp table (retail, retailsub, data_table, base_depot, vip_user). The text
            // after the dot is the column that GetReportData extracts. A prefix with no matching
            // join in GetReportData would leave the alias unresolved in the final SQL.
            var result = new CustomReportFieldsArray();

            // Supplies the shared style and depot field definitions appended after the first
            // literal list.
            var fieldBusiness = new BLPublicReportFields();
            // Most group-by entries repeat their own FieldName as the seventh argument. The size
            // entry 3018 passes MAX(data_table.showorder) instead, so a size column carries that
            // aggregate in that position rather than its bare column. Entry 3034 is listed among
            // the product fields even though its id follows 3033. The sale-detail prices are
            // grouped, quantities and amounts are summed, and the discount 3022 is averaged per
            // group.
            result.AddRange(new CustomReportFields[]{
                //销售表各种编号
                //ps：这五个是零售、批发、配送都需要的
                new CustomReportFields(3001,Convert.ToInt32(EnumFormType.formRetail),"retail.code","单据编号",165,EnumFieldSummany.groupby,"retail.code",true,true,false,"",""),
                new CustomReportFields(3002,Convert.ToInt32(EnumFormType.formRetail),"retail.bill","自编单号",165,EnumFieldSummany.groupby,"retail.bill",true,true,false,"",""),
                new CustomReportFields(3003,Convert.ToInt32(EnumFormType.formRetail),"retail.selltype","单据类型",80,EnumFieldSummany.groupby,"retail.selltype",true,true,false,"",""),
                new CustomReportFields(3004,Convert.ToInt32(EnumFormType.formRetail),"retail.set_date","销售日期",80,EnumFieldSummany.groupby,"retail.set_date",true,true,false,"",""),
                new CustomReportFields(3005,Convert.ToInt32(EnumFormType.formRetail),"retail.comment" ,"单据备注",119,EnumFieldSummany.groupby,"retail.comment",true,true,false,"",""),

                new CustomReportFields(3006,Convert.ToInt32(EnumFormType.formRetail),"retail.cr_name","制单人",70,EnumFieldSummany.groupby,"retail.cr_name",true,true,false,"",""),
                new CustomReportFields(3007,Convert.ToInt32(EnumFormType.formRetail),"retail.cr_date","制单日期",80,EnumFieldSummany.groupby,"retail.cr_date",true,true,false,"",""),
                new CustomReportFields(3008,Convert.ToInt32(EnumFormType.formRetail),"retail.chk_name","审核人",70,EnumFieldSummany.groupby,"retail.chk_name",true,true,false,"",""),
                new CustomReportFields(3009,Convert.ToInt32(EnumFormType.formRetail),"retail.chk_date","审核日期",80,EnumFieldSummany.groupby,"retail.chk_date",true,true,false,"",""),
                new CustomReportFields(3010,Convert.ToInt32(EnumFormType.formRetail),"retail.sure_name","登账人",70,EnumFieldSummany.groupby,"retail.sure_name",true,true,false,"",""),
                new CustomReportFields(3011,Convert.ToInt32(EnumFormType.formRetail),"retail.sure_date","登账日期",80,EnumFieldSummany.groupby,"retail.sure_date",true,true,false,"",""),

                //SKU档案id不止一个，需要有单据类型+SKU档案+以固定增加的顺序排序
                new CustomReportFields(3012,Convert.ToInt32(EnumFormType.formClothing),"data_table.clothingid","款号",150,EnumFieldSummany.groupby,"data_table.clothingid",true,true,false,"",""),
                new CustomReportFields(3013,Convert.ToInt32(EnumFormType.formStyle),"data_table.styleid","款式编码",120,EnumFieldSummany.groupby,"data_table.styleid",true,true,false,"",""),
                new CustomReportFields(3014,Convert.ToInt32(EnumFormType.formStyle),"data_table.s_name","款式名称",200,EnumFieldSummany.groupby,"data_table.s_name",true,true,false,"",""),
                new CustomReportFields(3015,Convert.ToInt32(EnumFormType.formStyle),"data_table.helpid","款式助记码",90,EnumFieldSummany.groupby,"data_table.helpid",true,true,false,"",""),
                new CustomReportFields(3016,Convert.ToInt32(EnumFormType.formColor),"data_table.colorid","颜色编号",80,EnumFieldSummany.groupby,"data_table.colorid",true,true,false,"",""),
                new CustomReportFields(3017,Convert.ToInt32(EnumFormType.formColor),"data_table.colorname","颜色名称",80,EnumFieldSummany.groupby,"data_table.colorname",true,true,false,"",""),
                new CustomReportFields(3018,Convert.ToInt32(EnumFormType.formSize),"data_table.sizeid","款式尺码",80,EnumFieldSummany.groupby,
                "MAX(data_table.showorder)"
                ,true,true,false,"",""),
                new CustomReportFields(3034,Convert.ToInt32(EnumFormType.formStyle),"data_table.st_sup_stycode","供应商款式编号",150,EnumFieldSummany.groupby,"data_table.st_sup_stycode",true,true,false,"",""),

                //销售明细表
                new CustomReportFields(3019,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.nums","销售数量",77,EnumFieldSummany.sum,"",false,false,true,"",""),
                new CustomReportFields(3020,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.j_price","原价",77,EnumFieldSummany.groupby,"",true,true,false,"",""),
                new CustomReportFields(3021,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.x_price","现价",77,EnumFieldSummany.groupby,"",true,true,false,"",""),
                new CustomReportFields(3022,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.discount","折扣",77,EnumFieldSummany.avg,"",true,true,false,"",""),//折扣取avg
                new CustomReportFields(3023,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.s_price","结算价",77,EnumFieldSummany.groupby,"",true,true,false,"",""),
                new CustomReportFields(3024,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.fcalcprice","实销价",77,EnumFieldSummany.groupby,"",true,true,false,"",""),

                new CustomReportFields(3025,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.jpsums","原价金额",115,EnumFieldSummany.sum,"",false,false,true,"",""),
                new CustomReportFields(3026,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.xpsums","现价金额",115,EnumFieldSummany.sum,"",false,false,true,"",""),
                new CustomReportFields(3027,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.spsums","结算金额",115,EnumFieldSummany.sum,"",false,false,true,"",""),
                new CustomReportFields(3028,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.fcalcsums","实销金额",115,EnumFieldSummany.sum,"",false,false,true,"",""),

                //店铺档案
                new CustomReportFields(3029,Convert.ToInt32(EnumFormType.formDepot),"base_depot.depotid","店铺编号",80,EnumFieldSummany.groupby,"base_depot.depotid",true,true,false,"",""),
                new CustomReportFields(3030,Convert.ToInt32(EnumFormType.formDepot),"base_depot.s_name","店铺名称",150,EnumFieldSummany.groupby,"base_depot.s_name",true,true,false,"",""),
                new CustomReportFields(3031,Convert.ToInt32(EnumFormType.formDepot),"base_depot.helpid","店铺助记码",99,EnumFieldSummany.groupby,"base_depot.helpid",true,true,false,"",""),

                //会员档案
                new CustomReportFields(3032,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.vipcode","会员卡号",90,EnumFieldSummany.groupby,"vip_user.vipcode",true,true,false,"",""),
                new CustomReportFields(3033,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.name","会员姓名",77,EnumFieldSummany.groupby,"vip_user.name",true,true,false,"","")
            });

            // Appends the shared style fields, passing the cost flag, the user type and the system
            // parameters. Their ids and form types come from BLPublicReportFields and are not
            // checked here against the local ids.
            result.AddRange(fieldBusiness.GetNewStyleFields(byviewcost, self.UserType, this.self.SystemParams));
            // Appends the shared depot fields after the style fields. The order of AddRange calls
            // is the order of the catalogue.
            result.AddRange(fieldBusiness.GetNewDepotFields());

            // Table resolution goes by form type, not by the alias prefix. For example, 990043
            // "data_table.js_dis" carries formRetailSub, so ReturnTableName maps it to u_retailsub
            // and GetReportData builds the sale-detail temp table for it. Entries 990036 and
            // 990061 both name base_depot.st_commissioner with different labels. Find in
            // ReturnTableName returns the first match, 990036.
            result.AddRange(new CustomReportFields[] {
                new CustomReportFields(990001,Convert.ToInt32(EnumFormType.formSize),"data_table.sizename","尺码名称",80,EnumFieldSummany.groupby,"data_table.sizename",true,true,false,"",""),
                new CustomReportFields(990002,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.mobtel","会员电话",90,EnumFieldSummany.groupby,"vip_user.mobtel",true,true,false,"",""),
                new CustomReportFields(990003,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.st_birthday","会员生日",80,EnumFieldSummany.groupby,"vip_user.st_birthday",true,true,false,"",""),
                new CustomReportFields(990004,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.st_address","会员地址",80,EnumFieldSummany.groupby,"vip_user.st_address",true,true,false,"",""),
                new CustomReportFields(990005,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.viptype_name","会员卡类型",80,EnumFieldSummany.groupby,"vip_user.viptype_name",true,true,false,"",""),
                new CustomReportFields(990006,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.vip_depotid","会员店铺编号",80,EnumFieldSummany.groupby,"vip_user.vip_depotid",true,true,false,"",""),
                new CustomReportFields(990007,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.vip_depotname","会员店铺名称",80,EnumFieldSummany.groupby,"vip_user.vip_depotname",true,true,false,"",""),
                new CustomReportFields(990008,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.cr_date","会员开卡日期",135,EnumFieldSummany.groupby,"vip_user.cr_date",true,true,false,"",""),
                new CustomReportFields(990009,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.st_tzname","拓展人",80,EnumFieldSummany.groupby,"vip_user.st_tzname",true,true,false,"",""),
                new CustomReportFields(990010,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.st_recommend","推荐人2",80,EnumFieldSummany.groupby,"vip_user.st_recommend",true,true,false,"",""),
                new CustomReportFields(990011,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.vip_year","会员生日年份",90,EnumFieldSummany.groupby,"vip_user.vip_year",true,true,false,"",""),
                new CustomReportFields(990012,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.vip_month","会员生日月份",90,EnumFieldSummany.groupby,"vip_user.vip_month",true,true,false,"",""),
                new CustomReportFields(990013,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.vip_empid","专属导购编号",90,EnumFieldSummany.groupby,"vip_user.vip_empid",true,true,false,"",""),
                new CustomReportFields(990014,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.vip_empname","专属导购名称",90,EnumFieldSummany.groupby,"vip_user.vip_empname",true,true,false,"",""),
                new CustomReportFields(990015,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.vip_last_date","最后销售时间",135,EnumFieldSummany.groupby,"vip_user.vip_last_date",true,true,false,"",""),
                new CustomReportFields(990016,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.vip_last_code","最后销售单号",165,EnumFieldSummany.groupby,"vip_user.vip_last_code",true,true,false,"",""),
                new CustomReportFields(990017,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.vip_last_depotid","最后销售店铺编号",115,EnumFieldSummany.groupby,"vip_user.vip_last_depotid",true,true,false,"",""),
                new CustomReportFields(990018,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.vip_last_depotname","最后消费店铺名称",115,EnumFieldSummany.groupby,"vip_user.vip_last_depotname",true,true,false,"",""),

                new CustomReportFields(990019,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.spsums","会员消费总金额",105,EnumFieldSummany.sum,"",false,false,true,"","取值：当前会员的消费结算金额"),
                new CustomReportFields(990020,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.centum","有效积分",95,EnumFieldSummany.sum,"",false,false,true,"","取值：当前会员的总积分"),
                new CustomReportFields(990021,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.balance","有效储值金额",95,EnumFieldSummany.sum,"",false,false,true,"",""),
                new CustomReportFields(990022,Convert.ToInt32(EnumFormType.formVipUser),"vip_user.waysums","有效赠送金额",95,EnumFieldSummany.sum,"",false,false,true,"",""),

                new CustomReportFields(990023,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.vipcentum","本单积分",80,EnumFieldSummany.sum,"",false,false,true,"",""),
                new CustomReportFields(990024,Convert.ToInt32(EnumFormType.formRetail),"retail.cxsums","促销优惠",80,EnumFieldSummany.sum,"",false,false,true,"",""),
                new CustomReportFields(990025,Convert.ToInt32(EnumFormType.formRetail),"retail.czzf_sums","储值支付",80,EnumFieldSummany.sum,"",false,false,true,"",""),
                new CustomReportFields(990026,Convert.ToInt32(EnumFormType.formRetail),"retail.czdk_sums","储值抵扣",80,EnumFieldSummany.sum,"",false,false,true,"",""),
                new CustomReportFields(990027,Convert.ToInt32(EnumFormType.formRetail),"retail.dk_centum","积分抵扣【积分】",110,EnumFieldSummany.sum,"",false,false,true,"",""),
                new CustomReportFields(990028,Convert.ToInt32(EnumFormType.formRetail),"retail.dk_sums","积分抵扣【金额】",110,EnumFieldSummany.sum,"",false,false,true,"",""),

                new CustomReportFields(990029,Convert.ToInt32(EnumFormType.formRetail),"retail.sale_year","销售年",100,EnumFieldSummany.groupby,"retail.sale_year",true,true,false,"","取值：登账日期年月日的年"),
                new CustomReportFields(990030,Convert.ToInt32(EnumFormType.formRetail),"retail.sale_month","销售月",100,EnumFieldSummany.groupby,"retail.sale_month",true,true,false,"","取值：登账日期年月日的月"),
                new CustomReportFields(990031,Convert.ToInt32(EnumFormType.formRetail),"retail.sale_week","销售周",100,EnumFieldSummany.groupby,"retail.sale_week",true,true,false,"","取值：登账日期自然周"),
                new CustomReportFields(990032,Convert.ToInt32(EnumFormType.formRetail),"retail.sale_day","销售天",100,EnumFieldSummany.groupby,"retail.sale_day",true,true,false,"","取值：登账日期年月日的日"),
                new CustomReportFields(990033,Convert.ToInt32(EnumFormType.formDepot),"base_depot.st_depotclassify","店铺分级",80,EnumFieldSummany.groupby,"base_depot.st_depotclassify",true,true,false,"","取值：店铺分级"),
                new CustomReportFields(990034,Convert.ToInt32(EnumFormType.formDepot),"base_depot.st_level","店铺等级",80,EnumFieldSummany.groupby,"base_depot.st_level",true,true,false,"","取值：店铺等级"),
                new CustomReportFields(990035,Convert.ToInt32(EnumFormType.formDepot),"base_depot.st_depotarea","店铺分区",80,EnumFieldSummany.groupby,"base_depot.st_depotarea",true,true,false,"","取值：店铺分区"),
                new CustomReportFields(990036,Convert.ToInt32(EnumFormType.formDepot),"base_depot.st_commissioner","专员分区",80,EnumFieldSummany.groupby,"base_depot.st_commissioner",true,true,false,"","取值：专员分区"),
                new CustomReportFields(990037,Convert.ToInt32(EnumFormType.formDepot),"base_depot.st_sup_area","督导分区",80,EnumFieldSummany.groupby,"base_depot.st_sup_area",true,true,false,"","取值：督导分区"),
                new CustomReportFields(990038,Convert.ToInt32(EnumFormType.formDepot),"base_depot.st_take","负责人",80,EnumFieldSummany.groupby,"base_depot.st_take",true,true,false,"","取值：店铺档案"),
                new CustomReportFields(990039,Convert.ToInt32(EnumFormType.formRetail),"retail.emp_name","按单营业员逗号拼接",150,EnumFieldSummany.groupby,"retail.emp_name",true,true,false,"","取值：按单汇总营业员，然后通过逗号拼接。"),
                new CustomReportFields(990040,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.j_cost","成本价",60,EnumFieldSummany.groupby,"",true,true,false,"",""),
                new CustomReportFields(990041,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.jcsums","成本金额",60,EnumFieldSummany.sum,"",false,false,true,"",""),
                new CustomReportFields(990042,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.fcalcdisc","实销折扣",60,EnumFieldSummany.avg,"",true,true,false,"","取值：实销折扣 = 结算金额 / 现价金额"),//计算折扣
                new CustomReportFields(990043,Convert.ToInt32(EnumFormType.formRetailSub),"data_table.js_dis","计算折扣",80,EnumFieldSummany.avg,"",true,true,false,"",""),
                new CustomReportFields(990044,Convert.ToInt32(EnumFormType.formRetailSub),"data_table.js_fcalcdisc","计算实销折扣",100,EnumFieldSummany.avg,"",true,true,false,"",""),
                new CustomReportFields(990045,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.st_hcsums","款式计划成本金额",110,EnumFieldSummany.sum,"",false,false,true,"","取值：款式计划成本金额 = 数量 * 款式档案的计划成本"),
                new CustomReportFields(990046,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.st_jcsums","款式实际成本金额",110,EnumFieldSummany.sum,"",false,false,true,"","取值：款式实际成本金额 = 数量 * 款式档案的实际成本"),
                new CustomReportFields(990047,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.hmlsums","款式计划成本毛利额",120,EnumFieldSummany.sum,"",false,false,true,"","取值：款式计划成本毛利额 = 结算金额 - (数量 * 款式档案的计划成本)"),
                new CustomReportFields(990048,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.jmlsums","款式实际成本毛利额",120,EnumFieldSummany.sum,"",false,false,true,"","取值：款式实际成本毛利额 = 结算金额 - (数量 * 款式档案的实际成本)"),
                new CustomReportFields(990049,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.fcal_hmlsums","实销-款式计划成本毛利额",150,EnumFieldSummany.sum,"",false,false,true,"","取值：实销-款式计划成本毛利额 = 实销金额 - (数量 * 款式档案的计划成本)"),
                new CustomReportFields(990050,Convert.ToInt32(EnumFormType.formRetailSub),"retailsub.fcal_jmlsums","实销-款式实际成本毛利额",150,EnumFieldSummany.sum,"",false,false,true,"","取值：实销-款式实际成本毛利额 = 实销金额 - (数量 * 款式档案的实际成本)"),
                new CustomReportFields(990051,Convert.ToInt32(EnumFormType.formRetail),"retail.sure_date_hmx","登账时间",80,EnumFieldSummany.groupby,"retail.sure_date_hmx",true,true,false,"",""),
                new CustomReportFields(990052,Convert.ToInt32(EnumFormType.formRetail),"retail.sure_date_hh","登账小时",80,EnumFieldSummany.groupby,"retail.sure_date_hh",true,true,false,"",""),
                new CustomReportFields(990053,Convert.ToInt32(EnumFormType.formRetail),"retail.sure_date_mi","登账分钟",80,EnumFieldSummany.groupby,"retail.sure_date_mi",true,true,false,"",""),
                new CustomReportFields(990054,Convert.ToInt32(EnumFormType.formRetail),"retail.sure_date_ss","登账秒",80,EnumFieldSummany.groupby,"retail.sure_date_ss",true,true,false,"",""),
                new CustomReportFields(990055,Convert.ToInt32(EnumFormType.formRetail),"retail.cx_sales_code","促销单号",100,EnumFieldSummany.groupby,"retail.cx_sales_code",true,true,false,"",""),
                new CustomReportFields(990056,Convert.ToInt32(EnumFormType.formRetail),"retail.cx_sales_name","促销方案名称",100,EnumFieldSummany.groupby,"retail.cx_sales_name",true,true,false,"",""),
                new CustomReportFields(990057,Convert.ToInt32(EnumFormType.formRetail),"retail.cx_comment","促销单备注",150,EnumFieldSummany.groupby,"retail.cx_comment",true,true,false,"",""),
                new CustomReportFields(990058,Convert.ToInt32(EnumFormType.formDepot),"base_depot.st_floor_manager","楼层经理",80,EnumFieldSummany.groupby,"base_depot.st_floor_manager",true,true,false,"","取值：店铺 楼层经理"),
                new CustomReportFields(990059,Convert.ToInt32(EnumFormType.formDepot),"base_depot.st_sale_begdate","开业时间",80,EnumFieldSummany.groupby,"base_depot.st_sale_begdate",true,true,false,"","取值：店铺 开业时间"),
                new CustomReportFields(990060,Convert.ToInt32(EnumFormType.formDepot),"base_depot.st_sale_name","商场名称",80,EnumFieldSummany.groupby,"base_depot.st_sale_name",true,true,false,"","取值：店铺 商场名称"),
                new CustomReportFields(990061,Convert.ToInt32(EnumFormType.formDepot),"base_depot.st_commissioner","货柜类别",80,EnumFieldSummany.groupby,"base_depot.st_commissioner",true,true,false,"","取值：店铺 货柜类别"),
                new CustomReportFields(990062,Convert.ToInt32(EnumFormType.formDepot),"base_depot.st_proportion","面积",80,EnumFieldSummany.groupby,"base_depot.st_proportion",true,true,false,"","取值：店铺 面积"),
            });

            // Overrides the computed discount with a ratio of group sums, unlike 3022, which
            // averages per-row discounts. ISNULL turns a null sum into 0 and the CASE then yields
            // 0 instead of dividing by zero. Example: a group with SUM(spsums) = 800 and
            // SUM(xpsums) = 1000 gives 0.80 after the cast to NUMERIC(18,2).
            result.SetCalcField(990043, "CAST(CASE ISNULL(SUM(retailsub.xpsums),0) WHEN 0 THEN 0 ELSE SUM(retailsub.spsums) / SUM(retailsub.xpsums) END AS NUMERIC(18,2))", "取值：计算折扣 = SUM(结算金额) / SUM(现价金额)，保留2位小数");
            // Same guard and cast as above, using the actual-sale amount. For example,
            // SUM(fcalcsums) = 750 over SUM(xpsums) = 1000 gives 0.75, and a group whose xpsums
            // sum is 0 or null gives 0.
            result.SetCalcField(990044, "CAST(CASE ISNULL(SUM(retailsub.xpsums),0) WHEN 0 THEN 0 ELSE SUM(retailsub.fcalcsums) / SUM(retailsub.xpsums) END AS NUMERIC(18,2))", "取值：计算实销折扣 = SUM(实销金额) / SUM(现价金额)，保留2位小数");

            #region 判断成本字段权限
            // Without cost permission, nine entries keep their place in the catalogue but have
            // their expression replaced with SQL null. These are the cost price and cost amount,
            // the actual-sale discount 990042, and the planned and actual cost amounts and margins
            // 990045–990050. A user can still select them and will see empty values.
            if (!byviewcost)
            {
                result.SetCalcField(990040, "null", "无成本价权限，显示为空");
                result.SetCalcField(990041, "null", "无成本价权限，显示为空");
                result.SetCalcField(990042, "null", "无成本价权限，显示为空");
                result.SetCalcField(990045, "null", "无成本价权限，显示为空");
                result.SetCalcField(990046, "null", "无成本价权限，显示为空");
                result.SetCalcField(990047, "null", "无成本价权限，显示为空");
                result.SetCalcField(990048, "null", "无成本价权限，显示为空");
                result.SetCalcField(990049, "null", "无成本价权限，显示为空");
                result.SetCalcField(990050, "null", "无成本价权限，显示为空");
            }
            #endregion

            #region 判断金额字段权限
            // Without price permission, the discount, settlement price, actual-sale price,
            // settlement and actual-sale amounts, and both computed discounts are set to null.
            // Original price, current price and their amounts (3020, 3021, 3025, 3026) stay
            // visible. This block runs after the formulas set for 990043 and 990044, so the null
            // setting is applied last for those two.
            if (!byviewprice)
            {
                result.SetCalcField(3022, "null", "无结算价权限，显示为空");
                result.SetCalcField(3023, "null", "无结算价权限，显示为空");
                result.SetCalcField(3024, "null", "无结算价权限，显示为空");
                result.SetCalcField(3027, "null", "无结算价权限，显示为空");
                result.SetCalcField(3028, "null", "无结算价权限，显示为空");
                result.SetCalcField(990043, "null", "无结算价权限，显示为空");
                result.SetCalcField(990044, "null", "无结算价权限，显示为空");
            }
            #endregion

            #region 权限显示会员手机号
            // The test reads self.UserParams directly rather than a parameter, so it also applies
            // when ReturnTableName builds the catalogue with both flags true. When P100025 reads
            // true, the member phone column 990002 is set to null.
            if (self.UserParams.GetBoolean("P100025"))
            {
                result.SetCalcField(990002, "null", "该用户无会员手机号码显示权限，显示为空");
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Maps the string form of each form type to its physical table. For example, formRetail
        /// becomes the key "1001" with the value "u_retail". These keys match FieldType.ToString()
        /// in ReturnTableName, and the values are the names GetReportData compares against to
        /// decide which temp tables to build.
        /// </summary>
        private DbObject GetTableNanmeByTableType()
        {
            var result = new DbObject();
            result.Add(Convert.ToString((int)EnumFormType.formRetail), "u_retail");                //销售表
            result.Add(Convert.ToString((int)EnumFormType.formRetailSub), "u_retailsub");          //销售明细表
            result.Add(Convert.ToString((int)EnumFormType.formClothing), "b_clothing");            //SKU档案
            result.Add(Convert.ToString((int)EnumFormType.formStyle), "b_style");                  //款式档案
            result.Add(Convert.ToString((int)EnumFormType.formColor), "b_color");                  //颜色档案
            result.Add(Convert.ToString((int)EnumFormType.formSize), "b_size");                    //尺码档案
            result.Add(Convert.ToString((int)EnumFormType.formDepot), "b_depot");                  //店铺档案
            result.Add(Convert.ToString((int)EnumFormType.formMerchant), "b_merchant");            //结算方档案
            result.Add(Convert.ToString((int)EnumFormType.formVipUser), "vip_user");               //会员档案

            return result;
        }
        /// <summary>
        /// 通过传入的FieldNmae去获得其FormType+基本表table+数组下标
        /// </summary>
        /// <param name="FieldName"></param>
        /// <returns></returns>
        private string ReturnTableName(string FieldName)
        {
            // The whole catalogue, including the shared style and depot fields, is rebuilt on
            // every call, and this method runs once per selected field. Passing true for both
            // flags keeps the lookup independent of the caller's permissions.
            CustomReportFieldsArray GetFieldGather = GetFields(true, true);
            var TableNameArray = GetTableNanmeByTableType();
            // Matches the full FieldName exactly and takes the first hit. For example,
            // "retail.code" finds entry 3001, whose form type 1001 resolves to "u_retail".
            var field = GetFieldGather.Find(p => p.FieldName == FieldName);
            string FieldType = "";
            if (field != null)
            {
                // The form type given at construction, turned to text, is what keys the table map,
                // for example "2002" for the style fields.
                FieldType = field.FieldType.ToString();
            }
            else
            {
                throw new ResultException("未找到选中的字段！");
            }
            // Returns the physical table name. GetReportData stores it as "table" next to the
            // extracted column.
            return TableNameArray.GetString(FieldType);
        }

        /// <summary>
        /// 获得定义报表的数据
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity GetReportData()
        {
            // Data ends up holding the SQL FROM/JOIN text built below, not report rows.
            CloudDataEntity Result = new CloudDataEntity();

            // Every temp table below is filled through this db_report instance, which is disposed
            // when the block ends.
            using (DbReport db_report = self.GetDbReport())
            {
                DAPublicReportFields dapuf = new DAPublicReportFields();
                DARetailCustomReport dardcr = new DARetailCustomReport();
                // Each selected entry's FieldName must hold a dot. The part after the first dot
                // becomes column, and the owning table is resolved through ReturnTableName. A
                // name with no dot makes the [1] index throw IndexOutOfRange. An unknown name
                // throws ResultException, so one bad field aborts the whole query before any temp
                // table is filled.
                DbArray Filed = JsonHelper.JsonToDbArray(JsonHelper.ModelToJson(JsonHelper.JsonToModel<DbArray>(self.Params.Data).Select(v => new { column = v.GetString("FieldName").Split('.')[1], table = ReturnTableName(v.GetString("FieldName")) })));
                // 主键临时表
                string temp_main_id = self.GetTempTable + "main_id";
                // Both ID tables share the GetTempTable prefix and differ only by suffix, like the
                // detail tables built further down. The ID tables are always built, whatever
                // fields were chosen.
                string temp_sub_id = self.GetTempTable + "sub_id";
                // An empty name means the matching detail table was not built. The join builder
                // below tests for "" to decide whether to add its JOIN.
                string temp_main = "";
                string temp_sub = "";
                string temp_sty = "";
                string temp_dpt = "";
                string temp_mer = "";
                string temp_vipuser = "";
                // The main ID table must be filled first, because the sub ID table is filled from
                // temp_main_id. The depot, merchant and member tables also read from temp_main_id.
                dardcr.InsertMainIdTemp(db_report, self.Params, Filed, temp_main_id);
                // The sale-detail and product temp tables are filled from temp_sub_id, so this
                // call must precede them.
                dardcr.InsertSubIdTemp(db_report, temp_main_id, self.Params, Filed, temp_sub_id);

                // Each test scans the resolved table names, so a detail table is built only when
                // at least one chosen field maps to it. For example, picking only retail.code and
                // base_depot.s_name yields "u_retail" and "b_depot", so only the main and depot
                // tables are filled.
                if (Filed.Exists(t => t.GetString("table") == "u_retail"))
                {
                    temp_main = self.GetTempTable + "main";
                    dardcr.InsertMainTemp(db_report, temp_main_id, self.Params, Filed, temp_main);
                }
                // Keyed by temp_sub_id, one row per sale-detail line, joined below under the alias
                // retailsub.
                if (Filed.Exists(t => t.GetString("table") == "u_retailsub"))
                {
                    temp_sub = self.GetTempTable + "sub";
                    dardcr.InsertMainSubTemp(db_report, temp_sub_id, self.Params, Filed, temp_sub);
                }
                // The SKU, style, colour and size archives share one temp table, joined under the
                // single alias data_table. This is why all product fields in GetFields use the
                // data_table prefix.
                if (Filed.Exists(t => t.GetString("table") == "b_clothing" || t.GetString("table") == "b_style" || t.GetString("table") == "b_color" || t.GetString("table") == "b_size"))
                {
                    temp_sty = self.GetTempTable + "sty";
                    dardcr.InsertMainClothingTemp(db_report, temp_sub_id, self.Params, Filed, temp_sty);
                }
                // The depot table is keyed by the main ID table, so depot data attaches per sales
                // document rather than per line.
                if (Filed.Exists(t => (t.GetString("table") == "b_depot")))
                {
                    temp_dpt = self.GetTempTable + "dpt";
                    dardcr.InsertMainDepotTemp(db_report, temp_main_id, self.Params, Filed, temp_dpt);
                }
                // The merchant table is also keyed per document. It is joined under the alias
                // base_mer_one.
                if (Filed.Exists(t => ( t.GetString("table") == "b_merchant")))
                {
                    temp_mer = self.GetTempTable + "mer";
                    dardcr.InsertMainMerchantTemp(db_report, temp_main_id, self.Params, Filed, temp_mer);
                }
                // Member data is keyed per document through temp_main_id, matching the vip_user
                // prefix used in the catalogue.
                if (Filed.Exists(t => (t.GetString("table") == "vip_user")))
                {
                    temp_vipuser = self.GetTempTable + "vipuser";
                    dardcr.InsertMainVipTemp(db_report, temp_main_id, self.Params, Filed, temp_vipuser);
                }

                // Only the FROM clause and its joins are assembled here. Each alias must equal a
                // FieldName prefix from GetFields for the selected columns to resolve.
                StringBuilder MainSql = new StringBuilder();
                //表连接顺序很重要，不要乱改
                MainSql.AppendLine($@"FROM {temp_main_id} AS main_id
                                               INNER JOIN {temp_sub_id} AS sub_id ON main_id.id = sub_id.code");
                // Sub-ID rows link to documents through sub_id.code = main_id.id. Sales and
                // product tables use INNER JOIN, so a row missing from any built table drops out
                // of the result.
                if (temp_main != "")
                {
                    MainSql.AppendLine($@"INNER JOIN {temp_main} AS retail ON main_id.id = retail.id");
                }
                if (temp_sub != "")
                {
                    MainSql.AppendLine($@"INNER JOIN {temp_sub} AS retailsub ON sub_id.id = retailsub.id");
                }
                if (temp_sty != "")
                {
                    MainSql.AppendLine($@"INNER JOIN {temp_sty} AS data_table ON sub_id.id = data_table.id");
                }
                // Depot, merchant and member tables use LEFT JOIN, so a document with no matching
                // depot or member keeps its rows, with null in those columns.
                if (temp_dpt != "")
                {
                    MainSql.AppendLine($@"LEFT JOIN {temp_dpt} AS base_depot ON main_id.id = base_depot.id");
                }
                if (temp_mer != "")
                {
                    MainSql.AppendLine($@"LEFT JOIN {temp_mer} AS base_mer_one ON main_id.id = base_mer_one.id");
                }
                if (temp_vipuser != "")
                {
                    MainSql.AppendLine($@"LEFT JOIN {temp_vipuser} AS vip_user ON main_id.id = vip_user.id");
                }
                // The returned text holds only the FROM and JOIN clauses. No SELECT list or WHERE
                // clause is added in this method.
                Result.Data = MainSql.ToString();
            }
            return Result;
        }
    }
}
