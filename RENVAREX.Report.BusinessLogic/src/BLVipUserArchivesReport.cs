/*
 * Builds and serves a customizable member retail report. RegisterReport packages the permission
 * set, help text, the name of the data method and the column list from GetFields into one entity
 * as JSON. GetFields adapts the column list to the current user, turning cost or price columns
 * into null calculated fields when the matching view flag is off. GetReportData fills three
 * temporary tables on one DbReport and adds two ordering columns to the data table. It then
 * returns a FROM clause joining those tables, so every column expression declared in GetFields has
 * to resolve against the aliases in that clause.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;
using Cloud.Public.DataAccess;


namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// The same title text is repeated as the second argument of the RegisterReport attribute, so
    /// changing the title means editing both places.
    /// </summary>
    [ApiAttr("会员销售综合自定义报表")]
    public class BLVipUserArchivesReport : BaseBusiness
    {
        /// <summary>
        /// The first attribute argument is the key attached to this entry point. The returned
        /// entity carries two JSON payloads: the column list in Data and the registration settings
        /// in MessageInfo.
        /// </summary>
        [ApiAttr("report.archives.vipuser.retail.data.register", "会员销售综合自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            CloudDataEntity Result = new CloudDataEntity();
            DefineReportRegister reg = new DefineReportRegister();
            // Only view, export and print rights are registered for this report; no other
            // EnumDefinePower value is added.
            reg.AddPower(EnumDefinePower.View);
            reg.AddPower(EnumDefinePower.Export);
            reg.AddPower(EnumDefinePower.Print);
            reg.bySelStates = false;
            // The help text comes from get_report_comment, so the text shown for the report is
            // edited there rather than here.
            reg.report_comment = get_report_comment();
            // This string matches the name of GetReportData in this class, so the two have to be
            // renamed together.
            reg.report_query = "GetReportData";
            // GetFields runs here with the current user's permission flags, so the serialized
            // column list already has cost and price columns blanked for a user without those
            // rights.
            Result.Data = JsonHelper.ModelToJson(GetFields());
            // Registration settings go in MessageInfo rather than Data, so a reader of this entity
            // finds the two JSON payloads in different properties.
            Result.MessageInfo = JsonHelper.ModelToJson(reg);
            return Result;
        }

        /// <summary>
        /// Builds the text placed in report_comment. Each AppendLine adds a newline, so the result
        /// is a heading line followed by a single numbered line, each ending in a line break.
        /// </summary>
        public string get_report_comment()
        {
            StringBuilder Result = new StringBuilder();
            Result.AppendLine("报表字段说明");
            Result.AppendLine("1. 查询条件选择");
            return Result.ToString();
        }

        /// <summary>
        /// Builds the column list in stages. First come eight amount columns that depend on
        /// permissions, blanked where needed. Next comes a long batch of sale, style and member
        /// detail columns with IDs 3001 to 3100, plus two member birthday columns with IDs 99999001
        /// and 99999002, outside that range. Last come the shared depot and style groups from
        /// BLPublicReportFields. In the detail batch, descriptive columns pass their own expression
        /// and true,true,false, while quantity and price columns pass an empty expression and
        /// false,false,true. The sell type, sales type and size columns use MAX over the *_order or
        /// size_showorder columns, so the data table must contain those columns.
        /// </summary>
        public CustomReportFieldsArray GetFields()
        {
            // Columns appear in the result in the order of the AddRange calls below.
            CustomReportFieldsArray Result = new CustomReportFieldsArray();

            //款式
            BLPublicReportFields bl = new BLPublicReportFields();

            //最小的行ID号从3001开始吧
            //byViewCost,byViewPrice
            DbObject pFieldPower = self.GetDbObject;
            // Both flags are read from the current user's record held by self. A false byviewcost
            // blanks the cost columns, and a false byviewprice blanks the settlement and
            // actual-sale price columns.
            bool visible_jcost = pFieldPower.GetBoolean("byviewcost");
            // This flag is used only for the local price columns below. Unlike byviewcost, it is
            // not passed on to the shared style fields.
            bool visible_buy_set_amt = pFieldPower.GetBoolean("byviewprice");


            // These eight columns are added before the SetCalcField calls because those calls
            // target columns by ID, so the columns must already be in Result. None of these IDs
            // reappears in the later batch. Unit prices use Avg and amounts use Sum. Discount 3030
            // instead uses Div and carries true,true,false like the descriptive columns.
            Result.AddRange(new CustomReportFields[] {
            new CustomReportFields(3025, 0, "data_table.j_cost", "成本价", 77, EnumFieldSummany.Avg, "", false, false, true),
            new CustomReportFields(3035, 0, "data_table.jcsums", "成本金额", 88, EnumFieldSummany.Sum, "", false, false, true),
            new CustomReportFields(3037, 0, "data_table.st_jcsums", "款式成本金额", 88, EnumFieldSummany.Sum, "", false, false, true),
            new CustomReportFields(3028, 0, "data_table.s_price", "结算价", 77, EnumFieldSummany.Avg, "", false, false, true),
            new CustomReportFields(3029, 0, "data_table.fcalcprice", "实销价", 77, EnumFieldSummany.Avg, "", false, false, true),
            new CustomReportFields(3030, 0, "data_table.discount", "折扣", 77, EnumFieldSummany.Div, "", true, true, false),
            new CustomReportFields(3033, 0, "data_table.spsums", "结算金额", 88, EnumFieldSummany.Sum, "", false, false, true),
            new CustomReportFields(3034, 0, "data_table.fcalcsums", "实销金额", 88, EnumFieldSummany.Sum, "", false, false, true)
            });

            //占位,展示格式要分情况2013-08-15,要处理的栏位，帮助内容
            if (!visible_jcost)
            {
                // Without the cost flag, unit cost 3025 and the two cost totals 3035 and 3037 get
                // the expression null plus a note. The columns stay in the list but show empty.
                Result.SetCalcField(3025, "null", "无成本价权限，显示为空");
                Result.SetCalcField(3035, "null", "无成本价权限，显示为空");
                Result.SetCalcField(3037, "null", "无成本价权限，显示为空");
            }
            // The two checks are independent. A user lacking both flags gets all eight of these
            // columns set to null, and a user with both flags gets none changed.
            if (!visible_buy_set_amt)
            {
                // Without the price flag, five columns are blanked the same way: settlement price
                // 3028, actual-sale price 3029, discount 3030, settlement amount 3033 and
                // actual-sale amount 3034.
                Result.SetCalcField(3028, "null", "无结算价权限，显示为空");
                Result.SetCalcField(3029, "null", "无结算价权限，显示为空");
                Result.SetCalcField(3030, "null", "无结算价权限，显示为空");
                Result.SetCalcField(3033, "null", "无结算价权限，显示为空");
                // Original price 3026, current price 3027 and their amount columns in the next
                // batch are never blanked, whatever either flag says.
                Result.SetCalcField(3034, "null", "无结算价权限，显示为空");
            }

            //t_SaleRetail
            Result.AddRange(new CustomReportFields[]{
            new CustomReportFields(3001, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.Avg, "data_table.code",true,true,false ),
            new CustomReportFields(3002, 0, "data_table.bill", "自编单号", 110, EnumFieldSummany.Avg, "data_table.bill",true,true,false ),
            new CustomReportFields(3003, 0, "data_table.selltype", "单据类型", 95, EnumFieldSummany.Avg, "MAX(data_table.selltype_order),data_table.selltype",true,true,false ),
            new CustomReportFields(3004, 0, "data_table.salestype", "销售类型", 95, EnumFieldSummany.Avg, "MAX(data_table.salestype_order),data_table.salestype",true,true,false ),
            new CustomReportFields(3005, 0, "data_table.depotid", "店铺编号", 110, EnumFieldSummany.Avg, "data_table.depotid",true,true,false ),
            new CustomReportFields(3006, 0, "data_table.depot_name", "店铺名称", 120, EnumFieldSummany.Avg, "data_table.depot_name",true,true,false ),
            new CustomReportFields(3007, 0, "data_table.set_date", "销售日期", 80, EnumFieldSummany.Avg, "data_table.set_date",true,true,false),
            new CustomReportFields(3008, 0, "data_table.comment", "单据备注", 300, EnumFieldSummany.Avg, "data_table.comment",true,true,false ),
            new CustomReportFields(3009, 0, "data_table.cr_name", "制单人", 70, EnumFieldSummany.Avg, "data_table.cr_name",true,true,false ),
            new CustomReportFields(3010, 0, "data_table.cr_date", "制单日期", 80, EnumFieldSummany.Avg, "data_table.cr_date",true,true,false ),            
            new CustomReportFields(3011, 0, "data_table.chk_name", "审核人", 70, EnumFieldSummany.Avg, "data_table.chk_name",true,true,false ),
            new CustomReportFields(3012, 0, "data_table.chk_date", "审核日期", 80, EnumFieldSummany.Avg, "data_table.chk_date",true,true,false ),
            new CustomReportFields(3013, 0, "data_table.sure_name", "登账人", 70, EnumFieldSummany.Avg, "data_table.sure_name",true,true,false ),
            new CustomReportFields(3014, 0, "data_table.sure_date", "登账日期", 80, EnumFieldSummany.Avg, "data_table.sure_date",true,true,false ),
            new CustomReportFields(3015, 0, "data_table.dk_centum", "抵扣积分", 75, EnumFieldSummany.Avg, "data_table.dk_centum",true,true,false ),
            new CustomReportFields(3016, 0, "data_table.sale_status", "销售状态", 75, EnumFieldSummany.Avg, "data_table.sale_status",true,true,false ),
            new CustomReportFields(3017, 0, "data_table.clothingid", "款号", 120, EnumFieldSummany.Avg, "data_table.clothingid",true,true,false ),
            new CustomReportFields(3018, 0, "data_table.styleid", "款式编号", 90, EnumFieldSummany.Avg, "data_table.styleid",true,true,false ),
            new CustomReportFields(3019, 0, "data_table.style_name", "款式名称", 160, EnumFieldSummany.Avg, "data_table.style_name",true,true,false ),
            new CustomReportFields(3020, 0, "data_table.style_help", "款式备注", 88, EnumFieldSummany.Avg, "data_table.style_help",true,true,false ),
            new CustomReportFields(3021, 0, "data_table.colorid", "颜色编号", 75, EnumFieldSummany.Avg, "data_table.colorid",true,true,false ),
            new CustomReportFields(3022, 0, "data_table.color_name", "颜色名称", 75, EnumFieldSummany.Avg, "data_table.color_name",true,true,false ),
            new CustomReportFields(3023, 0, "data_table.sizeid", "款式尺码", 75, EnumFieldSummany.Avg, "MAX(data_table.size_showorder)",true,true,false ),
            new CustomReportFields(3024, 0, "data_table.nums", "数量", 88, EnumFieldSummany.Sum, "",false,false,true ),
            new CustomReportFields(3026, 0, "data_table.j_price", "原价", 77, EnumFieldSummany.Avg, "",false,false,true ),
            new CustomReportFields(3027, 0, "data_table.x_price", "现价", 77, EnumFieldSummany.Avg, "",false,false,true ),
            new CustomReportFields(3031, 0, "data_table.jpsums", "原价金额", 88, EnumFieldSummany.Sum, "",false,false,true ),
            new CustomReportFields(3032, 0, "data_table.xpsums", "现价金额", 88, EnumFieldSummany.Sum,"",false,false,true ),
            new CustomReportFields(3036, 0, "data_table.st_xpsums", "款式现价金额", 88, EnumFieldSummany.Sum,"",false,false,true ),
            new CustomReportFields(3038, 0, "data_table.st_jpsums", "款式原价金额", 88, EnumFieldSummany.Sum,"",false,false,true ),
            
            new CustomReportFields(3039, 0, "data_table.vipcode", "会员卡号", 90, EnumFieldSummany.Avg, "data_table.vipcode" ,true,true,false),
            new CustomReportFields(3040, 0, "data_table.vip_name", "会员名称", 90, EnumFieldSummany.Avg, "data_table.vip_name" ,true,true,false),
            new CustomReportFields(3041, 0, "data_table.st_sex", "会员性别", 80, EnumFieldSummany.Avg, "data_table.st_sex" ,true,true,false),
            new CustomReportFields(3042, 0, "data_table.st_birthday", "出生日期", 80, EnumFieldSummany.Avg, "data_table.st_birthday" ,true,true,false),
            new CustomReportFields(3043, 0, "data_table.brith", "生日", 70, EnumFieldSummany.Avg, "data_table.brith" ,true,true,false),
            new CustomReportFields(3044, 0, "data_table.card_type", "卡类型", 80, EnumFieldSummany.Avg, "data_table.card_type" ,true,true,false),
            new CustomReportFields(3045, 0, "data_table.vip_up_date", "发卡日期", 80, EnumFieldSummany.Avg, "data_table.vip_up_date" ,true,true,false),
            new CustomReportFields(3046, 0, "data_table.vip_cr_date", "开卡日期", 80, EnumFieldSummany.Avg, "data_table.vip_cr_date" ,true,true,false),
            new CustomReportFields(3047, 0, "data_table.vip_depotname", "开卡店铺", 90, EnumFieldSummany.Avg, "data_table.vip_depotname" ,true,true,false),
            new CustomReportFields(3048, 0, "data_table.vip_mobtel", "移动电话", 90, EnumFieldSummany.Avg, "data_table.vip_mobtel" ,true,true,false),
            new CustomReportFields(3049, 0, "data_table.st_address", "通信地址", 200, EnumFieldSummany.Avg, "data_table.st_address" ,true,true,false),
            new CustomReportFields(3050, 0, "data_table.fbuy_code", "首次购买单号", 165, EnumFieldSummany.Avg, "data_table.fbuy_code" ,true,true,false),
            new CustomReportFields(3051, 0, "data_table.fbuy_depotid", "首次购买店铺编号", 110, EnumFieldSummany.Avg, "data_table.fbuy_depotid" ,true,true,false),
            new CustomReportFields(3052, 0, "data_table.fbuy_depotname", "首次购买店铺名称", 120, EnumFieldSummany.Avg, "data_table.fbuy_depotname" ,true,true,false),
            new CustomReportFields(3053, 0, "data_table.fbuy_date", "首次购买日期", 130, EnumFieldSummany.Avg, "data_table.fbuy_date" ,true,true,false),
            new CustomReportFields(3054, 0, "data_table.fbuy_spsums", "首次购买金额", 110, EnumFieldSummany.Avg, "data_table.fbuy_spsums" ,true,true,false),
            new CustomReportFields(3055, 0, "data_table.fbuy_fcalcsums", "首次实销金额", 110, EnumFieldSummany.Avg, "data_table.fbuy_fcalcsums" ,true,true,false),
            new CustomReportFields(3056, 0, "data_table.ebuy_code", "最后购买单号", 165, EnumFieldSummany.Avg, "data_table.ebuy_code" ,true,true,false),
            new CustomReportFields(3057, 0, "data_table.ebuy_depotid", "首次购买店铺编号", 110, EnumFieldSummany.Avg, "data_table.ebuy_depotid" ,true,true,false),
            new CustomReportFields(3058, 0, "data_table.ebuy_depotname", "最后购买店铺名称", 120, EnumFieldSummany.Avg, "data_table.ebuy_depotname" ,true,true,false),
            new CustomReportFields(3059, 0, "data_table.ebuy_date", "最后购买日期", 130, EnumFieldSummany.Avg, "data_table.ebuy_date" ,true,true,false),
            new CustomReportFields(3060, 0, "data_table.ebuy_spsums", "最后购买金额", 110, EnumFieldSummany.Avg, "data_table.ebuy_spsums" ,true,true,false),
            new CustomReportFields(3061, 0, "data_table.ebuy_fcalcsums", "最后实销金额", 110, EnumFieldSummany.Avg, "data_table.ebuy_fcalcsums" ,true,true,false),
            new CustomReportFields(3062, 0, "data_table.expvip_code", "推荐人卡号", 90, EnumFieldSummany.Avg, "data_table.expvip_code" ,true,true,false),
            new CustomReportFields(3063, 0, "data_table.expvip_name", "推荐人姓名", 90, EnumFieldSummany.Avg, "data_table.expvip_name" ,true,true,false),
            new CustomReportFields(3064, 0, "data_table.st_profession", "职业", 75, EnumFieldSummany.Avg, "data_table.st_profession" ,true,true,false),


            new CustomReportFields(3065, 0, "data_table.vip_comment", "会员备注", 180, EnumFieldSummany.Avg, "data_table.vip_comment" ,true,true,false),
            new CustomReportFields(3066, 0, "data_table.employe_code", "专属导购编号", 100, EnumFieldSummany.Avg, "data_table.employe_code" ,true,true,false),
            new CustomReportFields(3067, 0, "data_table.employe_name", "专属导购姓名", 100, EnumFieldSummany.Avg, "data_table.employe_name" ,true,true,false),
            new CustomReportFields(3068, 0, "data_table.baby_name1", "宝宝姓名1", 100, EnumFieldSummany.Avg, "data_table.baby_name1" ,true,true,false),
            new CustomReportFields(3069, 0, "data_table.baby_sex1", "性别1", 100, EnumFieldSummany.Avg, "data_table.baby_sex1" ,true,true,false),
            new CustomReportFields(3070, 0, "data_table.baby_birth1", "宝宝生日1", 100, EnumFieldSummany.Avg, "data_table.baby_birth1" ,true,true,false),
            new CustomReportFields(3071, 0, "data_table.baby_name2", "宝宝姓名2", 100, EnumFieldSummany.Avg, "data_table.baby_name2" ,true,true,false),
            new CustomReportFields(3072, 0, "data_table.baby_sex2", "性别2", 100, EnumFieldSummany.Avg, "data_table.baby_sex2" ,true,true,false),
            new CustomReportFields(3073, 0, "data_table.baby_birth2", "宝宝生日2", 100, EnumFieldSummany.Avg, "data_table.baby_birth2" ,true,true,false),
            new CustomReportFields(3074, 0, "data_table.st_tixing", "体型", 90, EnumFieldSummany.Avg, "data_table.st_tixing" ,true,true,false),
            new CustomReportFields(3075, 0, "data_table.st_changhe", "场合", 90, EnumFieldSummany.Avg, "data_table.st_changhe" ,true,true,false),
            new CustomReportFields(3076, 0, "data_table.st_fuse", "肤色", 90, EnumFieldSummany.Avg, "data_table.st_fuse" ,true,true,false),
            new CustomReportFields(3077, 0, "data_table.st_lianggan", "量感", 90, EnumFieldSummany.Avg, "data_table.st_lianggan" ,true,true,false),
            new CustomReportFields(3078, 0, "data_table.st_wuguanlunkuo", "五官轮廓", 90, EnumFieldSummany.Avg, "data_table.st_wuguanlunkuo" ,true,true,false),

            new CustomReportFields(3079, 0, "data_table.st_lengnuan", "冷暖", 90, EnumFieldSummany.Avg, "data_table.st_lengnuan" ,true,true,false),
            new CustomReportFields(3080, 0, "data_table.st_xihuanyanse", "喜欢颜色", 90, EnumFieldSummany.Avg, "data_table.st_xihuanyanse" ,true,true,false),
            new CustomReportFields(3081, 0, "data_table.st_xingquaihao", "兴趣爱好", 90, EnumFieldSummany.Avg, "data_table.st_xingquaihao" ,true,true,false),
            new CustomReportFields(3082, 0, "data_table.st_xiaihuati", "喜爱话题", 90, EnumFieldSummany.Avg, "data_table.st_xiaihuati" ,true,true,false),
            new CustomReportFields(3083, 0, "data_table.st_jihuidian", "忌讳点", 90, EnumFieldSummany.Avg, "data_table.st_jihuidian" ,true,true,false),
            new CustomReportFields(3084, 0, "data_table.st_dongjing", "动静", 90, EnumFieldSummany.Avg, "data_table.st_dongjing" ,true,true,false),
            new CustomReportFields(3085, 0, "data_table.st_tzname", "推展人", 90, EnumFieldSummany.Avg, "data_table.st_tzname" ,true,true,false),
            new CustomReportFields(3086, 0, "data_table.st_region", "地区", 90, EnumFieldSummany.Avg, "data_table.st_region" ,true,true,false),
            new CustomReportFields(3087, 0, "data_table.st_likestyle", "喜欢款式", 90, EnumFieldSummany.Avg, "data_table.st_likestyle" ,true,true,false),
            new CustomReportFields(3088, 0, "data_table.st_uppersize", "上装尺码", 90, EnumFieldSummany.Avg, "data_table.st_uppersize" ,true,true,false),
            new CustomReportFields(3089, 0, "data_table.st_lowersize", "下装尺码", 90, EnumFieldSummany.Avg, "data_table.st_lowersize" ,true,true,false),
            new CustomReportFields(3090, 0, "data_table.st_pay", "收入", 90, EnumFieldSummany.Avg, "data_table.st_pay" ,true,true,false),
            new CustomReportFields(3091, 0, "data_table.st_grab", "着装风格", 90, EnumFieldSummany.Avg, "data_table.st_grab" ,true,true,false),
            new CustomReportFields(3092, 0, "data_table.st_apply", "申办方式", 90, EnumFieldSummany.Avg, "data_table.st_apply" ,true,true,false),
            new CustomReportFields(3093, 0, "data_table.st_minprice", "接受价位>", 90, EnumFieldSummany.Avg, "data_table.st_minprice" ,true,true,false),
            new CustomReportFields(3094, 0, "data_table.st_maxprice", "接受价位<", 90, EnumFieldSummany.Avg, "data_table.st_maxprice" ,true,true,false),
            new CustomReportFields(3095, 0, "data_table.st_recommend", "推荐人2", 90, EnumFieldSummany.Avg, "data_table.st_recommend" ,true,true,false),
            new CustomReportFields(3096, 0, "data_table.centum", "有效积分", 90, EnumFieldSummany.Avg, "data_table.centum" ,true,true,false),
            new CustomReportFields(3097, 0, "data_table.account_sums", "总消费金额", 110, EnumFieldSummany.Avg, "data_table.account_sums" ,true,true,false),
            new CustomReportFields(3098, 0, "data_table.balance", "储值金额", 110, EnumFieldSummany.Avg, "data_table.balance" ,true,true,false),
            new CustomReportFields(3099, 0, "data_table.waysums", "赠送金额", 110, EnumFieldSummany.Avg, "data_table.waysums" ,true,true,false),
            new CustomReportFields(3100, 0, "data_table.xfcs", "消费次数", 90, EnumFieldSummany.Avg, "data_table.xfcs" ,true,true,false),
            new CustomReportFields(99999001, 0, "data_table.st_birthday_year", "会员生日年份", 90, EnumFieldSummany.Avg, "data_table.st_birthday_year" ,true,true,false),
            new CustomReportFields(99999002, 0, "data_table.st_birthday_month", "会员生日月份", 90, EnumFieldSummany.Avg, "data_table.st_birthday_month" ,true,true,false)
            });

            //店铺字段摘出来了吧
            Result.AddRange(bl.GetDepotFields());
            // The shared style fields receive the same cost flag as the local cost columns.
            // GetStyleFields2 takes the user type and system parameters instead. Depot and style
            // groups are added alternately, in this fixed order.
            Result.AddRange(bl.GetStyleFields(visible_jcost));
            Result.AddRange(bl.GetDepotFields2());
            Result.AddRange(bl.GetStyleFields2(self.UserType, self.SystemParams));

            // Result now holds the permission-sensitive columns, then the detail batch, then the
            // four shared groups, in the order they were added.
            return Result;
        }

        /// <summary>
        /// Prepares one run of the report. All work happens in temporary tables on a single
        /// DbReport, and the caller gets back a FROM clause and the text styleid rather than rows.
        /// </summary>
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity Result = new CloudDataEntity();
            // The using block disposes the report object when the table setup ends. The returned
            // entity holds only strings built inside the block.
            using (DbReport pReport = self.GetDbReport())
            {
                //1.创建基础表
                //2.加栏位排序如果有
                DAPublicReportFields pPubDA = new DAPublicReportFields();
                // pPubDA fills the shared style and merc tables and the ordering columns, while
                // pDA fills only the report-specific data table.
                DAVipUserArchivesReport pDA = new DAVipUserArchivesReport();

                // All three table names start with the same GetTempTable prefix and differ only in
                // the suffixes STYLE, MERCO and DATA.
                string pBaseStyle = self.GetTempTable + "STYLE";
                // The style table receives the same self.Params as the other two tables, so all
                // three are built from one set of request parameters.
                pPubDA.Insertbase_style(pReport, pBaseStyle, self.Params);

                string pBaseMercOne = self.GetTempTable + "MERCO";
                // The depot_id join in the FROM clause below is matched against the id column of
                // this table.
                pPubDA.Insertbase_merc_one(pReport, pBaseMercOne, self.Params);

                // The data table has to be filled before the ALTER TABLE statements below, because
                // they add columns to it.
                string pDataTable = self.GetTempTable + "DATA";
                //t_SaleRetailDetail
                pDA.Insertdata_table(pReport, pDataTable, self.Params);

                //3003,3004销售类型
                pReport.Execute("ALTER TABLE " + pDataTable + " ADD selltype_order VARCHAR(50);", new { });
                // The column is added before UpdateMainShowOrder fills it, so the update has a
                // target column. This column is what field 3003's expression,
                // MAX(data_table.selltype_order),data_table.selltype, reads in GetFields. Without
                // this step, that expression would name a column that does not exist.
                pPubDA.UpdateMainShowOrder(pReport, pDataTable, "selltype_order", "selltype", 3003, "", "", self.Params);
                //销售类型
                pReport.Execute("ALTER TABLE " + pDataTable + " ADD salestype_order VARCHAR(50);", new { });
                // Same add-then-fill sequence for salestype_order, which field 3004's expression,
                // MAX(data_table.salestype_order),data_table.salestype, reads.
                pPubDA.UpdateMainShowOrder(pReport, pDataTable, "salestype_order", "salestype", 3010, "", "", self.Params);

                // The aliases data_table, base_style and base_merc_one are the names the field
                // expressions resolve against, and every local field in GetFields uses the
                // data_table prefix. Because both joins are inner joins, a data row stays only if
                // its style_id matches a row in the style table and its depot_id matches a row in
                // the merc table.
                Result.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id", pDataTable, pBaseStyle, pBaseMercOne);
                // Value carries the text styleid, which also ends field 3018's expression
                // data_table.styleid.
                Result.Value = "styleid";
            }            
            return Result;
        }
    }
}
