/*
 * Builds a shop archives custom report whose columns cover settlement parties, shops, salespeople
 * and brands. RegisterReport bundles the column list from GetFields with a registration record
 * that adds two power entries and names GetReportData as the data query. GetReportData has the
 * data access layer work with a table named from self.GetTempTable plus "DATA". It then returns a
 * FROM clause that aliases that table as data_table. Every column expression in GetFields starts
 * with "data_table.", so that alias is what ties the column list to the table.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;
using Cloud.Public.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// Only RegisterReport carries an API key in this class; GetFields and GetReportData have no
    /// ApiAttr, unlike the matching methods of BLSupplierCertReport.
    /// </summary>
    [ApiAttr("自定义报表店铺档案")]
    public class BLShopArchivesReport:BaseBusiness
    {
        /// <summary>
        /// Returns two JSON strings in one entity: Data holds the serialized column list and
        /// MessageInfo holds the registration record, so a caller has to read both properties to
        /// get the whole registration.
        /// </summary>
        [ApiAttr("report.shoparchives.item.register", "注册店铺档案自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister registerEntity = new DefineReportRegister();
            // Each AddPower call adds one entry, here 品牌网 and then 供应商网; the power list is built
            // fresh for every call of RegisterReport.
            registerEntity.AddPower(EnumDefinePower.品牌网);
            registerEntity.AddPower(EnumDefinePower.供应商网);
            // The query is named by a plain string, so it must stay equal to the name of
            // GetReportData below; renaming that method alone would leave the registration naming
            // a method this class no longer has.
            registerEntity.report_query = "GetReportData";
            // GetFields builds a new array on every call, so each registration serializes the
            // table literal exactly as it stands in that method.
            result.Data = JsonHelper.ModelToJson<CustomReportFieldsArray>(GetFields());
            result.MessageInfo = JsonHelper.ModelToJson<DefineReportRegister>(registerEntity);
            return result;
        }

        /// <summary>
        /// Returns the column definitions as a plain object; RegisterReport is the caller here that
        /// turns it into JSON.
        /// </summary>
        public CustomReportFieldsArray GetFields()
        {
            // Each entry's first argument is an id from 3001 to 3084, and 3065 is not used. Every
            // id appears once, and every second argument is 0. Each third argument has the form
            // data_table.<column>, so a column added here must also exist in the table behind that
            // alias. It also needs an unused id.
            CustomReportFieldsArray field_array = new CustomReportFieldsArray();
            // Most entries repeat their expression as the seventh argument and pass true, true,
            // false. Entries 3012 to 3016, 3020, 3021, 3037, 3044 and 3074 to 3076 pass an empty
            // seventh argument and false, false, true. Some other money columns, such as 3080 to
            // 3083, follow the first pattern. Entries 3077 to 3079 pass an empty seventh argument
            // with true, true, false. Only 3020 and 3021, the settlement party's available and
            // current balances, use EnumFieldSummany.sum; every other entry uses none.
            field_array.AddRange(new CustomReportFields[]{   
   new CustomReportFields(3001,0,"data_table.m_type", "机构类别",80, EnumFieldSummany.none, "data_table.m_type",true, true, false),
   new CustomReportFields(3002,0,"data_table.jsf_area", "地区名称",80, EnumFieldSummany.none, "data_table.jsf_area",true, true, false),
   
   new CustomReportFields(3003,0,"data_table.jsf_code", "结算方编号",90, EnumFieldSummany.none, "data_table.jsf_code",true, true, false),
   new CustomReportFields(3004,0,"data_table.jsf_name", "结算方简称",90, EnumFieldSummany.none, "data_table.jsf_name",true, true, false),
   new CustomReportFields(3005,0,"data_table.jsf_names", "结算方全称",90, EnumFieldSummany.none, "data_table.jsf_names",true, true, false),
   new CustomReportFields(3006,0,"data_table.jsf_lx_name", "结算方联系人",90, EnumFieldSummany.none, "data_table.jsf_lx_name",true, true, false),
   new CustomReportFields(3007,0,"data_table.jsf_phone", "结算方电话",90, EnumFieldSummany.none, "data_table.jsf_phone",true, true, false),
   new CustomReportFields(3008,0,"data_table.jsf_tel", "结算方手机",90, EnumFieldSummany.none, "data_table.jsf_tel",true, true, false),
   new CustomReportFields(3009,0,"data_table.jsf_fax", "结算方传真",90, EnumFieldSummany.none, "data_table.jsf_fax",true, true, false),
   new CustomReportFields(3010,0,"data_table.jsf_add", "结算方地址",90, EnumFieldSummany.none, "data_table.jsf_add",true, true, false),
   new CustomReportFields(3011,0,"data_table.jsf_mail", "结算方邮箱",90, EnumFieldSummany.none, "data_table.jsf_mail",true, true, false),  
   new CustomReportFields(3012,0,"data_table.jsf_xysums", "结算方信誉额度",100, EnumFieldSummany.none, "",false, false, true),
   new CustomReportFields(3013,0,"data_table.jsf_djsums", "结算方冻结额度",100, EnumFieldSummany.none, "",false, false, true),
   new CustomReportFields(3014,0,"data_table.jsf_pzsums", "结算方保证金",100, EnumFieldSummany.none, "",false, false, true),
   new CustomReportFields(3015,0,"data_table.jsf_dh_backrate", "品牌订货折扣",100, EnumFieldSummany.none, "",false, false, true),
   new CustomReportFields(3016,0,"data_table.jsf_bh_backrate", "品牌补货折扣",100, EnumFieldSummany.none, "",false, false, true),
   new CustomReportFields(3017,0,"data_table.jsf_htbegdate", "结算方合同生效日期",110, EnumFieldSummany.none, "data_table.jsf_htbegdate",true, true, false),
   new CustomReportFields(3018,0,"data_table.jsf_htenddate", "结算方合同失效日期",110, EnumFieldSummany.none, "data_table.jsf_htenddate",true, true, false),
   new CustomReportFields(3019,0,"data_table.jsf_wt_th", "结算方无条件退货",110, EnumFieldSummany.none, "data_table.jsf_wt_th",true, true, false),
   new CustomReportFields(3020,0,"data_table.jsf_dobalance", "结算方目前可用余额",110, EnumFieldSummany.sum, "",false, false, true),
   new CustomReportFields(3021,0,"data_table.jsf_balance", "结算方目前余额",100, EnumFieldSummany.sum, "",false, false, true),
   
   
   new CustomReportFields(3022,0,"data_table.shop_depotid" ,"店铺编号",80, EnumFieldSummany.none, "data_table.shop_depotid",true, true, false),
   new CustomReportFields(3023,0,"data_table.shop_name", "店铺简称",80, EnumFieldSummany.none, "data_table.shop_name",true, true, false),
   new CustomReportFields(3024,0,"data_table.shop_names" ,"店铺全称",80, EnumFieldSummany.none, "data_table.shop_names",true, true, false),
   new CustomReportFields(3025,0,"data_table.shop_type" ,"店铺类别",80, EnumFieldSummany.none, "data_table.shop_type",true, true, false),
   
   new CustomReportFields(3026,0,"data_table.shop_helpid" ,"店铺助记码",80, EnumFieldSummany.none,"data_table.shop_helpid",true, true, false),
  new CustomReportFields(3027,0,"data_table.shop_lx_name",   "店铺联系人",80, EnumFieldSummany.none,"data_table.shop_lx_name",true, true, false),
  new CustomReportFields(3028,0,"data_table.shop_phone"  ,"店铺电话",80, EnumFieldSummany.none,"data_table.shop_phone",true, true, false),
  new CustomReportFields(3029,0,"data_table.shop_tel"  , "店铺手机",80, EnumFieldSummany.none, "data_table.shop_tel",true, true, false),
  
  new CustomReportFields(3030,0,"data_table.shop_add"  , "店铺地址",80, EnumFieldSummany.none, "data_table.shop_add",true, true, false),
  new CustomReportFields(3031,0,"data_table.st_contract_bgdate"  , "店铺合同生效日期",110, EnumFieldSummany.none, "data_table.st_contract_bgdate",true, true, false),
  new CustomReportFields(3032,0,"data_table.st_contract_eddate" ,"店铺合同失效日期",110, EnumFieldSummany.none, "data_table.st_contract_eddate",true, true, false),
  new CustomReportFields(3033,0,"data_table.st_entry_date" ,"首次驻店日期",100, EnumFieldSummany.none, "data_table.st_entry_date",true, true, false),
  new CustomReportFields(3034,0,"data_table.st_bank_name" ,"店铺开户行",100, EnumFieldSummany.none,  "data_table.st_bank_name",true, true, false),
   
  new CustomReportFields(3035,0,"data_table.st_bank_account" ,"店铺账号",100, EnumFieldSummany.none,  "data_table.st_bank_account",true, true, false),
  new CustomReportFields(3036,0,"data_table.st_buss_empcount" ,"店铺营业人数",100, EnumFieldSummany.none, "data_table.st_buss_empcount",true, true, false),
  new CustomReportFields(3037,0,"data_table.st_shop_bdsums" ,"店铺保底金额",100, EnumFieldSummany.none, "",false, false, true),
  new CustomReportFields(3038,0,"data_table.st_floor" ,"店铺所属楼层",100, EnumFieldSummany.none, "data_table.st_floor",true, true, false),
  new CustomReportFields(3039,0,"data_table.st_shop_scale" ,"店铺商场扣点",100, EnumFieldSummany.none, "data_table.st_shop_scale",true, true, false),
  
  new CustomReportFields(3040,0,"data_table.st_proportion" ,"店铺面积大小",100, EnumFieldSummany.none, "data_table.st_proportion",true, true, false),
  new CustomReportFields(3041,0,"data_table.st_floor_manager" ,"店铺楼层经理",100, EnumFieldSummany.none, "data_table.st_floor_manager",true, true, false),
  new CustomReportFields(3042,0,"data_table.st_container_type" ,"店铺货柜类别",100, EnumFieldSummany.none, "data_table.st_container_type",true, true, false),
  new CustomReportFields(3043,0,"data_table.st_buss_circle" ,"店铺所属商圈",100, EnumFieldSummany.none, "data_table.st_buss_circle",true, true, false),
  new CustomReportFields(3044,0,"data_table.st_disp_num" ,"店铺陈列数量",100, EnumFieldSummany.none, "",false, false, true),
  
  
   new CustomReportFields(3045,0,"data_table.st_area", "店铺地区",80, EnumFieldSummany.none, "data_table.st_area",true, true, false),
   new CustomReportFields(3046,0,"data_table.comment", "店铺备注",80, EnumFieldSummany.none, "data_table.comment",true, true, false),
   new CustomReportFields(3047,0,"data_table.code", "营业员编号",80, EnumFieldSummany.none, "data_table.code",true, true, false),
   
   new CustomReportFields(3048,0,"data_table.name" ,"营业员姓名",80, EnumFieldSummany.none,"data_table.name",true, true, false),
   new CustomReportFields(3049,0,"data_table.st_sex" ,"营业员性别",80, EnumFieldSummany.none, "data_table.st_sex",true, true, false),
   new CustomReportFields(3050,0,"data_table.st_dut" ,"营业员职务",80, EnumFieldSummany.none, "data_table.st_dut",true, true, false),
   new CustomReportFields(3051,0,"data_table.st_sacle" ,"营业员提成比例",100, EnumFieldSummany.none, "data_table.st_sacle",true, true, false),
   new CustomReportFields(3052,0,"data_table.st_birthday" ,"营业员生日",80, EnumFieldSummany.none, "data_table.st_birthday",true, true, false),
   
   new CustomReportFields(3053,0,"data_table.st_entry" ,"营业员入职日期",100, EnumFieldSummany.none, "data_table.st_entry",true, true, false),
   new CustomReportFields(3054,0,"data_table.st_phone" ,"营业员联系电话",100, EnumFieldSummany.none, "data_table.st_phone",true, true, false),
   new CustomReportFields(3055,0,"data_table.st_leave" ,"营业员离职",80, EnumFieldSummany.none, "data_table.st_leave",true, true, false),   
   new CustomReportFields(3056,0,"data_table.st_take_date" ,"撤柜日期",80, EnumFieldSummany.none, "data_table.st_take_date",true, true, false),
   
   new CustomReportFields(3057,0,"data_table.p_djsums" ,"冻结",80, EnumFieldSummany.none, "data_table.p_djsums",true, true, false),
   new CustomReportFields(3058,0,"data_table.st_depotarea" ,"店铺分区",80, EnumFieldSummany.none, "data_table.st_depotarea",true, true, false),
   new CustomReportFields(3059,0,"data_table.st_level" ,"店铺等级",80, EnumFieldSummany.none, "data_table.st_level",true, true, false),
   new CustomReportFields(3060,0,"data_table.st_district" ,"店铺区域",80, EnumFieldSummany.none, "data_table.st_district",true, true, false),
   new CustomReportFields(3061,0,"data_table.st_city" ,"店铺城市",80, EnumFieldSummany.none, "data_table.st_city",true, true, false),
   new CustomReportFields(3062,0,"data_table.st_depotclassify" ,"店铺分级",80, EnumFieldSummany.none, "data_table.st_depotclassify",true, true, false),
   new CustomReportFields(3063,0,"data_table.st_commissioner" ,"专员分区",80, EnumFieldSummany.none, "data_table.st_commissioner",true, true, false),
  
   new CustomReportFields(3064,0,"data_table.st_fax" ,"店铺传真",80, EnumFieldSummany.none, "data_table.st_fax",true, true, false),
   new CustomReportFields(3066,0,"data_table.jsf_number" ,"结算方邮编",80, EnumFieldSummany.none, "data_table.jsf_number",true, true, false),
   new CustomReportFields(3067,0,"data_table.st_number" ,"店铺邮编",80, EnumFieldSummany.none, "data_table.st_number",true, true, false),
   new CustomReportFields(3068,0,"data_table.jsf_comment", "结算方描述",80, EnumFieldSummany.none, "data_table.jsf_comment",true, true, false),
   new CustomReportFields(3069,0,"data_table.st_sale_begdate" ,"店铺开业时间",80, EnumFieldSummany.none, "data_table.st_sale_begdate",true, true, false),
   new CustomReportFields(3070,0,"data_table.st_sale_enddate" ,"店铺结业时间",80, EnumFieldSummany.none, "data_table.st_sale_enddate",true, true, false),
   
   new CustomReportFields(3071,0,"data_table.st_sale_name" ,"店铺商场名称",80, EnumFieldSummany.none, "data_table.st_sale_name",true, true, false),
   new CustomReportFields(3072,0,"data_table.jsf_province" ,"结算方省份",80, EnumFieldSummany.none, "data_table.jsf_province",true, true, false),
   new CustomReportFields(3073,0,"data_table.st_province" ,"店铺省份",80, EnumFieldSummany.none, "data_table.st_province",true, true, false),
   new CustomReportFields(3074,0,"data_table.jsf_ph_backrate" ,"品牌铺货折扣",100, EnumFieldSummany.none, "",false, false, true),
   new CustomReportFields(3075,0,"data_table.jsf_dx_backrate" ,"品牌代销折扣",100, EnumFieldSummany.none, "",false, false, true),
   
   new CustomReportFields(3076,0,"data_table.jsf_md_backrate" ,"品牌买断折扣",100, EnumFieldSummany.none, "",false, false, true),
   new CustomReportFields(3077,0,"data_table.brand_code" ,"品牌编号",80, EnumFieldSummany.none, "",true, true, false),
   new CustomReportFields(3078,0,"data_table.brand_name" ,"品牌名称",80, EnumFieldSummany.none, "",true, true, false),
   
   new CustomReportFields(3079,0,"data_table.st_take" ,"负责人",80, EnumFieldSummany.none, "",true, true, false),
   new CustomReportFields(3080,0,"data_table.st_hydropower_sums" ,"水电费",80, EnumFieldSummany.none, "data_table.st_hydropower_sums",true, true, false),
   new CustomReportFields(3081,0,"data_table.st_rent_sums" ,"固定租金",80, EnumFieldSummany.none, "data_table.st_rent_sums",true, true, false),
   new CustomReportFields(3082,0,"data_table.st_rent_mode" ,"租金递减方式",80, EnumFieldSummany.none, "data_table.st_rent_mode",true, true, false),
   new CustomReportFields(3083,0,"data_table.st_bond_sums" ,"保证金",80, EnumFieldSummany.none, "data_table.st_bond_sums",true, true, false),
   new CustomReportFields(3084,0,"data_table.st_exp_comment" ,"拓展备注",80, EnumFieldSummany.none, "data_table.st_exp_comment",true, true, false),
    
                    });
            // The list holds 83 entries, one per id from 3001 to 3084 except 3065.
            return field_array;
        }

        /// <summary>
        /// Returns the text of a FROM clause in Data rather than rows. The column expressions from
        /// GetFields all use the data_table alias that this clause declares, so the two methods
        /// must agree on that alias.
        /// </summary>
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity result = new CloudDataEntity();
            // The DbReport is disposed when the block ends, after Insertdata_table has run and
            // before the clause is returned; the returned text only names the table and carries no
            // handle to db.
            using (DbReport db = self.GetDbReport())
            {
                DAPublicReportFields methodClass = new DAPublicReportFields();
                DAShopArchivesReport da = new DAShopArchivesReport();
                // The name is the value of self.GetTempTable with DATA appended; for example, a
                // value of T7 gives T7DATA. The same string goes to Insertdata_table and into the
                // clause, so both steps refer to one table.
                string tempTable = (self.GetTempTable + "DATA");

                    // self.Params is passed through unchanged; this method reads none of the
                    // parameters itself.
                    da.Insertdata_table(db, tempTable, self.Params);
                    // After the alias the clause ends with a CRLF and a run of spaces, so any text
                    // placed after it begins on a new line.
                    result.Data = string.Format("FROM {0} AS data_table \r\n                  ", tempTable);

            }
            // If Insertdata_table throws, the exception leaves this method, the using block still
            // disposes db, and no entity is returned.
            return result;



        }

    }

}
