/*
 * Builds the field catalogue and the SQL data source for the custom sales-bill report, exposed as
 * two API endpoints. GetFields assembles a CustomReportFieldsArray from fixed field batches and
 * shared helper batches. It replaces price, cost and member-phone columns with SQL null when the
 * caller lacks the matching permission, then returns the list as JSON. GetReportData fills a
 * session temp table with the sales rows, adds and fills sort-order columns, builds a style temp
 * table, and returns a FROM clause joining them. The field expressions in GetFields name columns
 * through the aliases that this FROM clause defines.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 销售单自定义报表支持类
    /// </summary>
    [ApiAttr("自定义报表销售单")]
    public class BLRetailReport : BaseBusiness
    {
        #region API接口
        #region 获取字段
        /// <summary>
        /// 获取自定义报表字段列表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.customretail.fields.get", "获取销售单自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            // The response envelope; only its Data property is set below, holding the serialized
            // field list.
            CloudDataEntity result = new CloudDataEntity();
            // One list collects every batch in order; later SetCalcField calls address entries in
            // it by their numeric field id.
            CustomReportFieldsArray fieldlist = new CustomReportFieldsArray();
            //复杂字段处理
            BLPublicReportFields blpRF = new BLPublicReportFields();

            #region 权限控制
            // Permission flags come from the current user's DbObject. Both are read once here and
            // reused by every masking block below and by GetStyleFields, so one check governs all
            // cost-related columns.
            DbObject dbObject = this.self.GetDbObject;
            // True means the user may see cost. When false, the cost ids in the first batch and
            // ids 99999949/99999950 further down are given a null expression instead of their
            // column.
            bool p_cost = dbObject.GetBoolean("byviewcost");
            //判别是否10010032--有查看成本权限
            bool p_price = dbObject.GetBoolean("byviewprice");
            //判别是否10010047--有查看折扣权限
            #endregion
            //客户化配置字段

            #region 按要求权限控制相应字段--程序内部计算相应字段公式
            #region 成本价
            fieldlist.AddRange(new CustomReportFields[] { 
                new CustomReportFields (3034,0,"data_table.j_cost","成本价",60,EnumFieldSummany.First,"",true,true,false,"",""),
                new CustomReportFields (3035,0,"data_table.jcsums","成本金额",60,EnumFieldSummany.Sum,"",false,false,true,"",""),
                new CustomReportFields (3036,0,"data_table.st_hcsums","款式计划成本金额",110,EnumFieldSummany.Sum,"",false,false,true,"",""),
                new CustomReportFields (3041,0,"data_table.hmlsums","款式计划成本毛利额",120,EnumFieldSummany.Sum,"",false,false,true,"",""),
                new CustomReportFields (3042,0,"data_table.jmlsums","款式实际成本毛利额",120,EnumFieldSummany.Sum,"",false,false,true,"",""),
                new CustomReportFields (3045,0,"data_table.st_jcsums","款式实际成本金额",110,EnumFieldSummany.Sum,"",false,false,true,"",""),
                new CustomReportFields (99999908,0,"data_table.fcal_hmlsums","实销-款式计划成本毛利额",150,EnumFieldSummany.Sum,"",false,false,true,"",""),
                new CustomReportFields (99999909,0,"data_table.fcal_jmlsums","实销-款式实际成本毛利额",150,EnumFieldSummany.Sum,"",false,false,true,"",""),
                
            });
            #endregion
            #region 结算价
            // Settlement-price and discount batch. Ids 99999907 and 99999936 are computed fields:
            // right after this batch they get aggregate SQL formulas instead of plain columns.
            // Every id here is masked below when the user lacks the price permission.
            fieldlist.AddRange(new CustomReportFields[] { 
                new CustomReportFields (3037,0,"data_table.s_price","结算价",60,EnumFieldSummany.First,"",true,true,false,"",""),
                new CustomReportFields (3026,0,"data_table.discount","折扣",60,EnumFieldSummany.Max,"",true,true,false,"",""),
                new CustomReportFields (3038,0,"data_table.fcalcprice","实销价",60,EnumFieldSummany.Max,"",true,true,false,"",""),
                new CustomReportFields (3039,0,"data_table.spsums","结算金额",80,EnumFieldSummany.Sum,"",false,false,true,"",""),
                new CustomReportFields (3040,0,"data_table.fcalcsums","实销金额",80,EnumFieldSummany.Sum,"",false,false,true,"",""),
                new CustomReportFields (3057,0,"data_table.billdisc","单据折扣",80,EnumFieldSummany.Max,"data_table.billdisc",true,true,false,"",""),
                new CustomReportFields (99999901,0,"data_table.fcalcdisc","实销折扣",60,EnumFieldSummany.Max,"",true,true,false,"",""),
                new CustomReportFields (99999907,0,"data_table.data_js_dis","计算折扣",80,EnumFieldSummany.Max,"data_table.data_js_dis",true,true,false,"",""),
                new CustomReportFields (99999936,0,"data_table.js_fcalcdisc","计算实销折扣",100,EnumFieldSummany.Max,"data_table.js_fcalcdisc",true,true,false,"",""),
            });
            //计算折扣
            fieldlist.SetCalcField(99999907, "cast(case isnull(sum(data_table.xpsums),0) when 0 then 0 else sum(data_table.spsums) / sum(data_table.xpsums) end as numeric(18,2))", "取值：SUM(结算金额)/SUM(现价金额)，保留2位小数");
            //计算实销折扣
            fieldlist.SetCalcField(99999936, "cast(case isnull(sum(data_table.xpsums),0) when 0 then 0 else sum(data_table.fcalcsums) / sum(data_table.xpsums) end as numeric(18,2))", "取值：SUM(实销金额)/SUM(现价金额)，保留2位小数");

            //成本价权限控制
            if (!p_cost)
            {
                // Runs only after the cost batch above has been added, so each id passed here
                // already exists in the list. The expression "null" makes the column come back
                // empty while it stays selectable in the report.
                fieldlist.SetCalcField(3034, "null", "无成本价权限，显示为空");
                fieldlist.SetCalcField(3035, "null", "无成本价权限，显示为空");
                fieldlist.SetCalcField(3036, "null", "无成本价权限，显示为空");
                fieldlist.SetCalcField(3041, "null", "无成本价权限，显示为空");
                fieldlist.SetCalcField(3042, "null", "无成本价权限，显示为空");
                fieldlist.SetCalcField(3045, "null", "无成本价权限，显示为空");
                fieldlist.SetCalcField(99999908, "null", "无成本价权限，显示为空");
                fieldlist.SetCalcField(99999909, "null", "无成本价权限，显示为空");
            }
            //结算价价权限控制
            if (!p_price)
            {
                // Mirrors the cost block for the settlement-price permission. It covers every id
                // added in the settlement-price batch.
                fieldlist.SetCalcField(3037, "null", "无结算价权限，显示为空");
                fieldlist.SetCalcField(3026, "null", "无结算价权限，显示为空");
                fieldlist.SetCalcField(3038, "null", "无结算价权限，显示为空");
                fieldlist.SetCalcField(3039, "null", "无结算价权限，显示为空");
                fieldlist.SetCalcField(3040, "null", "无结算价权限，显示为空");
                fieldlist.SetCalcField(3057, "null", "无结算价权限，显示为空");
                fieldlist.SetCalcField(99999901, "null", "无结算价权限，显示为空");
                // Id 99999907 already received its ratio formula above. This second SetCalcField
                // call comes later and passes "null", so without price permission the formula is
                // not what the call supplies last. The same applies to 99999936 on the next line.
                fieldlist.SetCalcField(99999907, "null", "无结算价权限，显示为空");
                fieldlist.SetCalcField(99999936, "null", "无结算价权限，显示为空");
            }
            #endregion
            #endregion

            #region 注意OutSum字段中必须有MAX(data_table.size_showorder)--因为作为尺码排序
            // Main bill, style, salesperson, mall and remark fields. In this batch, each field
            // summarised with Sum has an empty sort expression. Descriptive fields sort by their
            // own column. Bill type (3003) sorts by MAX(data_table.selltype_order) first, and that
            // column is created and filled by GetReportData.
            fieldlist.AddRange(new CustomReportFields[] { 
               //主表字段
                new CustomReportFields (3001,0,"data_table.code","单据编号",165,EnumFieldSummany.First,"data_table.code",true,true,false,"",""),
                new CustomReportFields (3002,0,"data_table.bill","自编单号",165,EnumFieldSummany.First,"data_table.bill",true,true,false,"",""),
                new CustomReportFields (3003,0,"data_table.selltype","单据类型",80,EnumFieldSummany.First,
                "MAX(data_table.selltype_order),data_table.selltype",true,true,false,"",""),
                new CustomReportFields (3004,0,"data_table.depotid","店铺编号",80,EnumFieldSummany.First,"data_table.depotid",true,true,false,"",""),
                new CustomReportFields (3005,0,"data_table.depot_name","店铺名称",150,EnumFieldSummany.First,"data_table.depot_name",true,true,false,"",""),
                new CustomReportFields (3006,0,"data_table.set_date","销售日期",80,EnumFieldSummany.First,"data_table.set_date",true,true,false,"",""),
                new CustomReportFields (3007,0,"data_table.bill_commment","单据备注",119,EnumFieldSummany.First,"data_table.bill_commment",true,true,false,"",""),
                new CustomReportFields (3008,0,"data_table.cr_name","制单人",70,EnumFieldSummany.First,"data_table.cr_name",true,true,false,"",""),
                new CustomReportFields (3009,0,"data_table.cr_date","制单日期",80,EnumFieldSummany.First,"data_table.cr_date",true,true,false,"",""),
                new CustomReportFields (3010,0,"data_table.chk_name","审核人",70,EnumFieldSummany.First,"data_table.chk_name",true,true,false,"",""),
                new CustomReportFields (3011,0,"data_table.chk_date","审核日期",80,EnumFieldSummany.First,"data_table.chk_date",true,true,false,"",""),
                new CustomReportFields (3012,0,"data_table.sure_name","登账人",70,EnumFieldSummany.First,"data_table.sure_name",true,true,false,"",""),
                new CustomReportFields (3013,0,"data_table.sure_date","登账日期",80,EnumFieldSummany.First,"data_table.sure_date",true,true,false,"",""),
                new CustomReportFields (3014,0,"data_table.vipcode","会员卡号",90,EnumFieldSummany.First,"data_table.vipcode",true,true,false,"",""),
                new CustomReportFields (3015,0,"data_table.vipname","会员姓名",100,EnumFieldSummany.First,"data_table.vipname",true,true,false,"",""),
                
                //款式字段
                new CustomReportFields (3016,0,"data_table.clothingid","款号",150,EnumFieldSummany.First,"data_table.clothingid",true,true,false,"",""),
                new CustomReportFields (3017,0,"data_table.styleid","款式编码",120,EnumFieldSummany.First,"data_table.styleid",true,true,false,"",""),
                new CustomReportFields (3018,0,"data_table.style_name","款式名称",200,EnumFieldSummany.First,"data_table.style_name",true,true,false,"",""),
                new CustomReportFields (3019,0,"data_table.style_help","款式助记码",90,EnumFieldSummany.First,"data_table.style_help",true,true,false,"",""),
                new CustomReportFields (3020,0,"data_table.colorid","颜色编号",80,EnumFieldSummany.First,"data_table.colorid",true,true,false,"",""),
                new CustomReportFields (3021,0,"data_table.colorname","颜色名称",80,EnumFieldSummany.First,"data_table.colorname",true,true,false,"",""),
                new CustomReportFields (3022,0,"data_table.sizeid","款式尺码",80,EnumFieldSummany.First,"MAX(data_table.size_showorder)",true,true,false,"",""),

                new CustomReportFields(3023,0,"data_table.nums","销售数量",70,EnumFieldSummany.Sum,"",false,false,true,"",""),
                new CustomReportFields(3024,0,"data_table.j_price","原价",60,EnumFieldSummany.First,"",true,true,false,"",""),
                new CustomReportFields(3025,0,"data_table.x_price","现价",60,EnumFieldSummany.First,"",true,true,false,"",""),

                new CustomReportFields(3027,0,"data_table.jpsums","原价金额",80,EnumFieldSummany.Sum,"",false,false,true,"",""),
                new CustomReportFields(3028,0,"data_table.xpsums","现价金额",80,EnumFieldSummany.Sum,"",false,false,true,"",""),
                new CustomReportFields(3029,0,"data_table.st_xpsums","款式现价金额",100,EnumFieldSummany.Sum,"",false,false,true,"",""),
                new CustomReportFields(3030,0,"data_table.st_jpsums","款式原价金额",100,EnumFieldSummany.Sum,"",false,false,true,"",""),
                new CustomReportFields(3031,0,"data_table.t_dis","商场倍率",100,EnumFieldSummany.First,"",false,false,true,"",""),
                new CustomReportFields(3032,0,"data_table.t_price","商场结算价",100,EnumFieldSummany.First,"",false,false,true,"",""),
                new CustomReportFields(3033,0,"data_table.tpsums","商场结算价金额",100,EnumFieldSummany.Sum,"",false,false,true,"",""),

                //销售数据来源
                new CustomReportFields(3047,0,"data_table.empcode","营业员编码",100,EnumFieldSummany.First,"data_table.empcode",true,true,false,"",""),
                new CustomReportFields(3048,0,"data_table.empname","营业员姓名",100,EnumFieldSummany.First,"data_table.empname",true,true,false,"",""),
                new CustomReportFields(3049,0,"data_table.sale_year","销售年份",100,EnumFieldSummany.First,"data_table.sale_year",true,true,false,"",""),
                new CustomReportFields(3050,0,"data_table.sale_month","销售月份",100,EnumFieldSummany.First,"data_table.sale_month",true,true,false,"",""),
                new CustomReportFields(3051,0,"data_table.sale_week","销售周",100,EnumFieldSummany.First,"data_table.sale_week",true,true,false,"",""),
                new CustomReportFields(3052,0,"data_table.sale_day","销售天",100,EnumFieldSummany.First,"data_table.sale_day",true,true,false,"",""),

                //商场优惠金额
                new CustomReportFields(3053,0,"data_table.scyh_sums","商场优惠金额",80,EnumFieldSummany.First,"max(data_table.scyh_sums)",false,true,false,"",""),
                new CustomReportFields(3054,0,"data_table.xssums","虚销金额",80,EnumFieldSummany.First,"max(data_table.xssums)",false,true,false,"",""),

                //店铺等级，销售状态
                new CustomReportFields(3055,0,"data_table.st_level","店铺等级",80,EnumFieldSummany.First,"data_table.st_level",true,true,false,"",""),
                new CustomReportFields(3056,0,"data_table.sale_status","销售状态",80,EnumFieldSummany.First,"data_table.sale_status",true,true,false,"",""),
                
                //备注字段
                new CustomReportFields(3058,0,"data_table.stylecomment","款式备注",80,EnumFieldSummany.First,"data_table.stylecomment",true,true,false,"",""),
                new CustomReportFields(3059,0,"data_table.subcomment","明细备注",80,EnumFieldSummany.First,"data_table.subcomment",true,true,false,"",""),

                new CustomReportFields(3060,0,"data_table.unit","计量单位",60,EnumFieldSummany.First,"data_table.unit",true,true,false,"",""),
            });
            #endregion

            #region 复杂字段
            //公共店铺字段
            fieldlist.AddRange(blpRF.GetDepotFields());
            //款式实际价格字段
            fieldlist.AddRange(blpRF.GetStyleFields(p_cost));
            //供应商导航款式特殊字段控制
            fieldlist.AddRange(blpRF.GetStyleFields2(this.self.UserType, this.self.SystemParams));
            #endregion

            #region--以下增加未应用上的复杂字段--20180510

            //店铺扩展
            fieldlist.AddRange(new CustomReportFields[] {	
                new CustomReportFields( 9401,0,"data_table.depotst_area","店铺属性-地区档案",120, EnumFieldSummany.First , "data_table.depotst_area" ,true,true,false,"",""),
				new CustomReportFields( 9402,0,"data_table.depotst_level","店铺属性-店铺等级",120, EnumFieldSummany.First , "data_table.depotst_level" ,true,true,false,"",""),
                new CustomReportFields( 9403,0,"data_table.st_depotclassify","店铺属性-店铺分级",120, EnumFieldSummany.First , "data_table.st_depotclassify" ,true,true,false,"",""),
                new CustomReportFields(9405,0,"data_table.st_depotarea","店铺属性-店铺分区",120, EnumFieldSummany.First , "data_table.st_depotarea" ,true,true,false,"",""),
                new CustomReportFields(9406,0,"data_table.st_commissioner","店铺属性-专员分区",120, EnumFieldSummany.First , "data_table.st_commissioner" ,true,true,false,"",""),
                new CustomReportFields(9407,0,"data_table.retailempname","按单登账后营业员逗号隔开",160, EnumFieldSummany.First , "data_table.retailempname" ,true,true,false,"",""),
                new CustomReportFields(9408,0,"data_table.sure_date_hmx","登账时间",160, EnumFieldSummany.First , "data_table.sure_date_hmx" ,true,true,false,"",""),
                new CustomReportFields(9409,0,"data_table.sure_date_hh","登账小时",60, EnumFieldSummany.First , "data_table.sure_date_hh" ,true,true,false,"",""),
                new CustomReportFields(9410,0,"data_table.sure_date_mi","登账分钟",60, EnumFieldSummany.First , "data_table.sure_date_mi" ,true,true,false,"",""),
                new CustomReportFields(9411,0,"data_table.sure_date_ss","登账秒",60, EnumFieldSummany.First , "data_table.sure_date_ss" ,true,true,false,"",""),
                new CustomReportFields(9412,0,"data_table.dep_st_floor","楼层",60, EnumFieldSummany.First , "data_table.dep_st_floor" ,true,true,false,"",""),
                new CustomReportFields(9413,0,"data_table.dep_st_proportion","面积",60, EnumFieldSummany.First , "data_table.dep_st_proportion" ,true,true,false,"",""),
                new CustomReportFields(9414,0,"data_table.dep_st_floor_manager","楼层经理",80, EnumFieldSummany.First , "data_table.dep_st_floor_manager" ,true,true,false,"",""),
                new CustomReportFields(9415,0,"data_table.dep_st_container_type","货柜类别",60, EnumFieldSummany.First , "data_table.dep_st_container_type" ,true,true,false,"",""),
                new CustomReportFields(9416,0,"data_table.dep_st_buss_circle","所属商圈",60, EnumFieldSummany.First , "data_table.dep_st_buss_circle" ,true,true,false,"",""),
                new CustomReportFields(9417,0,"data_table.dep_st_shop_scale","商场基本扣点",120, EnumFieldSummany.First , "data_table.dep_st_shop_scale" ,true,true,false,"",""),
                new CustomReportFields(9418,0,"data_table.dep_st_shop_bdsums","商场保底金额",120, EnumFieldSummany.First , "data_table.dep_st_shop_bdsums" ,true,true,false,"",""),
                new CustomReportFields(9419,0,"data_table.dep_st_entry_date","进柜日期",120, EnumFieldSummany.First , "data_table.dep_st_entry_date" ,true,true,false,"",""),
                new CustomReportFields(9420,0,"data_table.dep_st_take_date","撤柜日期",120, EnumFieldSummany.First , "data_table.dep_st_take_date" ,true,true,false,"",""),
                new CustomReportFields(9421,0,"data_table.dep_st_bank_name","开户行",120, EnumFieldSummany.First , "data_table.dep_st_bank_name" ,true,true,false,"",""),
                new CustomReportFields(9422,0,"data_table.dep_st_bank_account","账号",120, EnumFieldSummany.First , "data_table.dep_st_bank_account" ,true,true,false,"",""),
                new CustomReportFields(9423,0,"data_table.dep_st_buss_empcount","营业员人数",80, EnumFieldSummany.First , "data_table.dep_st_buss_empcount" ,true,true,false,"",""),
                new CustomReportFields(9424,0,"data_table.dep_st_contract_bgdate","合同开始日期",120, EnumFieldSummany.First , "data_table.dep_st_contract_bgdate" ,true,true,false,"",""),
                new CustomReportFields(9425,0,"data_table.dep_st_contract_eddate","合同结束日期",120, EnumFieldSummany.First , "data_table.dep_st_contract_eddate" ,true,true,false,"",""),
				new CustomReportFields(9426,0,"data_table.dep_st_store_code","商场专柜代码",120, EnumFieldSummany.First , "data_table.dep_st_store_code" ,true,true,false,"",""),
				new CustomReportFields(9427,0,"data_table.dep_st_finan_code","财务系统代码",120, EnumFieldSummany.First , "data_table.dep_st_finan_code" ,true,true,false,"",""),
				new CustomReportFields(9428,0,"data_table.dep_st_longitude","经度",100, EnumFieldSummany.First , "data_table.dep_st_longitude" ,true,true,false,"",""),
				new CustomReportFields(9429,0,"data_table.dep_st_latitude","维度",100, EnumFieldSummany.First , "data_table.dep_st_latitude" ,true,true,false,"","")});

            #region -----------------20181205新增_启用发票权限后,在自定义数据来源分类.表字段显示开票折扣、开票单价、开票金额--连接发票数据来源表
            // Extra store attribute fields, the invoice columns (discount, unit price, amount) and
            // promotion columns. Among them, only the invoice amount 9436 is summed; the rest take
            // the first value in each group.
            fieldlist.AddRange(new CustomReportFields[] {
                new CustomReportFields(9430,0,"data_table.dep_st_sale_begdate","开业时间",120, EnumFieldSummany.First , "data_table.dep_st_sale_begdate" ,true,true,false,"",""),
				new CustomReportFields(9431,0,"data_table.dep_st_sale_enddate","停业时间",120, EnumFieldSummany.First , "data_table.dep_st_sale_enddate" ,true,true,false,"",""),
                new CustomReportFields(9432,0,"data_table.dep_st_sale_name","商场名称",120, EnumFieldSummany.First , "data_table.dep_st_sale_name" ,true,true,false,"",""),
                new CustomReportFields(9433,0,"data_table.sc_discount","开票折扣",120, EnumFieldSummany.First , "data_table.sc_discount" ,true,true,false,"",""),
                new CustomReportFields(9435,0,"data_table.sc_price","开票单价",120, EnumFieldSummany.First , "data_table.sc_price" ,true,true,false,"",""),
                new CustomReportFields(9436,0,"data_table.sc_sums","开票金额",120, EnumFieldSummany.Sum , "data_table.sc_sums" ,false,false,true,"",""),
                new CustomReportFields(9437,0,"data_table.cx_sales_code","促销单号",165, EnumFieldSummany.First , "data_table.cx_sales_code" ,true,true,false,"",""),
                new CustomReportFields(9438,0,"data_table.cx_sales_name","促销方案名称",100, EnumFieldSummany.First , "data_table.cx_sales_name" ,true,true,false,"",""),
                new CustomReportFields(9439,0,"data_table.cx_comment","促销单备注",100, EnumFieldSummany.First , "data_table.cx_comment" ,true,true,false,"",""),
                new CustomReportFields(9441,0,"data_table.cx_act_name","活动编号名称",200, EnumFieldSummany.First , "data_table.cx_act_name" ,true,true,false,"","")
            });
            #endregion

            #region 20181219新增，积分、会员、上层导航字段
            // Points and member fields. 9443 (points on this bill) is summed, while 9442 (valid
            // points) takes the first value. 9444 is the member phone, which the P100025 check at
            // the end can blank.
            fieldlist.AddRange(new CustomReportFields[] {
                new CustomReportFields(9442,0,"data_table.centum","有效积分",80, EnumFieldSummany.First , "data_table.centum" ,true,true,false,"",""),
                new CustomReportFields(9443,0,"data_table.vipcentum","本单积分",80, EnumFieldSummany.Sum , "data_table.vipcentum" ,false,false,true,"",""),
                new CustomReportFields(9444,0,"data_table.vipmobtel","会员电话",90, EnumFieldSummany.First , "data_table.vipmobtel" ,true,true,false,"",""),
                new CustomReportFields(9446,0,"data_table.vipst_birthday","会员生日",80, EnumFieldSummany.First , "data_table.vipst_birthday" ,true,true,false,"",""),
                new CustomReportFields(9447,0,"data_table.vipst_address","会员地址",80, EnumFieldSummany.First , "data_table.vipst_address" ,true,true,false,"",""),
            });
            #endregion

            #region 20180830新增、20181219扩展
            // Chain-bill, member-card type, last-sale and store contact fields. Ids 99999911 to
            // 99999914 use EnumFieldSummany.No rather than First. 99999919 (size name) sorts by
            // MAX(data_table.size_showorder), like the size id field 3022.
            fieldlist.AddRange(new CustomReportFields[] {
                new CustomReportFields(99999902,0,"data_table.single_code","连单编号",165, EnumFieldSummany.First , "data_table.single_code" ,true,true,false,"",""),
                new CustomReportFields(99999903,0,"data_table.viptype_name","会员卡类型",88, EnumFieldSummany.First , "data_table.viptype_name" ,true,true,false,"",""),
				new CustomReportFields(99999904,0,"data_table.st_sup_area","店铺属性-督导分区",88, EnumFieldSummany.First , "data_table.st_sup_area" ,true,true,false,"",""),
				new CustomReportFields(99999905,0,"data_table.last_date","最后销售时间",130, EnumFieldSummany.First , "data_table.last_date" ,true,true,false,"",""),
				new CustomReportFields(99999906,0,"data_table.last_code","最后销售单号",158, EnumFieldSummany.First , "data_table.last_code" ,true,true,false,"",""),
				new CustomReportFields(99999911,0,"data_table.dep_st_lx_name","门店联系人",80 ,EnumFieldSummany.No , "data_table.dep_st_lx_name"  ,true,true,false,"",""),
				new CustomReportFields(99999912,0,"data_table.dep_st_mail","门店邮箱",150 ,EnumFieldSummany.No , "data_table.dep_st_mail"  ,true,true,false,"",""),
				new CustomReportFields(99999913,0,"data_table.dep_st_phone","联系电话",150 ,EnumFieldSummany.No , "data_table.dep_st_phone"  ,true,true,false,"",""),
				new CustomReportFields(99999914,0,"data_table.emp_st_dut","职务",60 ,EnumFieldSummany.No , "data_table.emp_st_dut"  ,true,true,false,"",""),
				new CustomReportFields(99999915,0,"data_table.dep_st_add","门店地址",200, EnumFieldSummany.First , "data_table.dep_st_add" ,true,true,false,"",""),
				new CustomReportFields(99999916,0,"data_table.acc_price","销售业绩单价",100 , EnumFieldSummany.First , ""  ,true,true,false,"",""),
                new CustomReportFields(99999917,0,"data_table.acc_sums","销售业绩金额",125 ,EnumFieldSummany.Sum , ""  ,false,false,true,"",""),
                new CustomReportFields(99999918,0,"data_table.use_balance","充值使用金额",80, EnumFieldSummany.First , "data_table.use_balance" ,true,true,false,"",""),
                new CustomReportFields(99999919,0,"data_table.size_name","尺码名称",80 ,EnumFieldSummany.First , "MAX(data_table.size_showorder)"  ,true,true,false,"",""),
                });
            #endregion

            #region 20181220新增/扩展
            // Last-sale store, member store, member birthday, e-commerce order and referrer
            // fields. 99999934 is the only field here read from base_merc_one instead of
            // data_table. It depends on the LEFT JOIN to view_report_basemercone that
            // GetReportData puts in the FROM clause.
            fieldlist.AddRange(new CustomReportFields[] {
                new CustomReportFields(99999920,0,"data_table.last_depotid","最后销售店铺编号",120 , EnumFieldSummany.First , "data_table.last_depotid"  ,true,true,false,"",""),
                new CustomReportFields(99999921,0,"data_table.last_depotname","最后消费店铺名称",120 , EnumFieldSummany.First , "data_table.last_depotname"  ,true,true,false,"",""),
                new CustomReportFields(99999922,0,"data_table.vip_depotid","会员店铺编号",80 , EnumFieldSummany.First , "data_table.vip_depotid"  ,true,true,false,"",""),
                new CustomReportFields(99999923,0,"data_table.vip_depotname","会员店铺名称",80 , EnumFieldSummany.First , "data_table.vip_depotname"  ,true,true,false,"",""),
                new CustomReportFields(99999924,0,"data_table.vip_cr_date","会员开卡日期",130 , EnumFieldSummany.First , "data_table.vip_cr_date"  ,true,true,false,"",""),
                new CustomReportFields(99999925,0,"data_table.vip_year","会员生日年份",80 , EnumFieldSummany.First , "data_table.vip_year"  ,true,true,false,"",""),
                new CustomReportFields(99999926,0,"data_table.vip_month","会员生日月份",80 , EnumFieldSummany.First , "data_table.vip_month"  ,true,true,false,"",""),
                new CustomReportFields(99999927,0,"data_table.ec_order_code","NEXT订单号",165, EnumFieldSummany.First , "data_table.ec_order_code" ,true,true,false,"",""),
                new CustomReportFields(99999928,0,"data_table.ec_sell_code","NEXT全渠道发货单号",165, EnumFieldSummany.First , "data_table.ec_sell_code" ,true,true,false,"",""),
                new CustomReportFields(99999929,0,"data_table.saletype","销售类型",65, EnumFieldSummany.First , "data_table.saletype" ,true,true,false,"",""),
                new CustomReportFields(99999930,0,"data_table.vipemp_name","专属导购",70 , EnumFieldSummany.First , "data_table.vipemp_name"  ,true,true,false,"",""),
                new CustomReportFields(99999931,0,"data_table.vip_tzname","拓展人",70 , EnumFieldSummany.First , "data_table.vip_tzname"  ,true,true,false,"",""),
                new CustomReportFields(99999932,0,"data_table.st_recommend","推荐人2",70 , EnumFieldSummany.First , "data_table.st_recommend"  ,true,true,false,"",""),
                new CustomReportFields(99999933,0,"data_table.dk_centum","积分抵扣",80, EnumFieldSummany.First , "data_table.dk_centum" ,true,true,false,"",""),
                new CustomReportFields(99999934,0,"base_merc_one.m_type","机构类别",70 , EnumFieldSummany.First , "base_merc_one.m_type"  ,true,true,false,"",""),
            });
            #endregion

            #region 20181221新增--销售单汇总
            // Sales-summary fields. 99999937 sorts by MAX(data_table.salestype_order) before its
            // own value, and GetReportData adds and fills that column. The accounting and
            // impairment-cost fields 99999947 to 99999950 use Sum. Only 99999948 and 99999950
            // carry the false,false,true flag pattern of the other amount fields.
            fieldlist.AddRange(new CustomReportFields[] {
                new CustomReportFields(99999935,0,"data_table.oldclothing","旧货号",120 , EnumFieldSummany.First , "data_table.oldclothing"  ,true,true,false,"",""),
                new CustomReportFields(99999937,0,"data_table.salestype","销售类型",120 , EnumFieldSummany.First , "MAX(data_table.salestype_order),data_table.salestype" ,true,true,false,"",""),
                new CustomReportFields(99999938,0,"data_table.cxsums","促销优惠",100 , EnumFieldSummany.First , "data_table.cxsums"  ,true,true,false,"",""),
                new CustomReportFields(99999939,0,"data_table.dk_sums","积分抵扣金额",100 , EnumFieldSummany.First , "data_table.dk_sums"  ,true,true,false,"",""),
                new CustomReportFields(99999940,0,"data_table.czzf_sums","储值支付",100 , EnumFieldSummany.First , "data_table.czzf_sums"  ,true,true,false,"",""),
                new CustomReportFields(99999941,0,"data_table.czdk_sums","储值抵扣",100 , EnumFieldSummany.First , "data_table.czdk_sums"  ,true,true,false,"",""),
                new CustomReportFields(99999942,0,"data_table.st_hydropower_sums","水电费",88, EnumFieldSummany.First , "data_table.st_hydropower_sums" ,true,true,false,"",""),
                new CustomReportFields(99999943,0,"data_table.st_rent_sums","固定租金",88, EnumFieldSummany.First , "data_table.st_rent_sums" ,true,true,false,"",""),
                new CustomReportFields(99999944,0,"data_table.st_rent_mode","租金递减方式",88, EnumFieldSummany.First , "data_table.st_rent_mode" ,true,true,false,"",""),
                new CustomReportFields(99999945,0,"data_table.st_bond_sums","保证金",88, EnumFieldSummany.First , "data_table.st_bond_sums" ,true,true,false,"",""),
                new CustomReportFields(99999946,0,"data_table.st_exp_comment","拓展备注",88, EnumFieldSummany.First , "data_table.st_exp_comment" ,true,true,false,"",""),
                new CustomReportFields(99999947,0,"data_table.g_price","核算单价",88, EnumFieldSummany.Sum , "data_table.g_price" ,true,true,false,"",""),
                new CustomReportFields(99999948,0,"data_table.gpsums","核算金额",88, EnumFieldSummany.Sum , "data_table.gpsums" ,false,false,true,"",""),
                new CustomReportFields(99999949,0,"data_table.g_cost","减值成本",88, EnumFieldSummany.Sum , "data_table.g_cost" ,true,true,false,"",""),
                new CustomReportFields(99999950,0,"data_table.gcsums","减值成本金额",88, EnumFieldSummany.Sum , "data_table.gcsums" ,false,false,true,"","")
            });
            // Second cost check, placed after the batch that adds the impairment-cost ids. This
            // keeps the ordering used throughout: every SetCalcField call follows the AddRange
            // that adds its id. It uses the same p_cost flag read at the top.
            if (!p_cost)
            {
                // Impairment cost per unit becomes null without cost permission.
                fieldlist.SetCalcField(99999949, "null", "无成本价权限，显示为空");
                // Impairment cost amount becomes null for the same reason.
                fieldlist.SetCalcField(99999950, "null", "无成本价权限，显示为空");
            }
            #endregion

            #region 会员手机号码权限判断
            // The polarity here is the reverse of the cost and price flags. A true value for
            // P100025 in the user's parameters hides the member phone (9444), whereas
            // byviewcost/byviewprice being true shows data. The flag is read from UserParams, not
            // from the DbObject used above.
            if (base.self.UserParams.GetBoolean("P100025"))
            {
                //用户权限【P100025】该用户无会员手机号码显示权限
                fieldlist.SetCalcField(9444, "null", "用户权限【P100025】该用户无会员手机号码显示权限，显示为空");
            }
            #endregion
            #endregion

            // Serializes the whole list, masked fields included, so a user without permission
            // still sees those columns in the catalogue but gets null values for them.
            result.Data = JsonHelper.ModelToJson(fieldlist);

            // The caller receives the field definitions as a JSON string in Data.
            return result;
        }
        #endregion

        #region 获取销售单自定义报表数据
        /// <summary>
        /// 获取自定义报表数据
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.customretail.data.get", "获取销售单自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            // As in GetFields, only Data is filled. Here it carries a SQL FROM clause, not row
            // data.
            CloudDataEntity result = new CloudDataEntity();
            // The report connection is disposed by the using block once the temp tables are built
            // and the clause is formatted.
            using (DbReport db = this.self.GetDbReport())
            {
                // Shared report helper. It fills sort-order columns and builds the style temp
                // table used by the join.
                DAPublicReportFields drf = new DAPublicReportFields();
                // Sales-report data access. It loads the sales rows for the request parameters
                // into the data temp table.
                RENVAREX.Report.DataAccess.DARetailReport dr = new RENVAREX.Report.DataAccess.DARetailReport();

                #region 获取基础数据
                // The session temp-table prefix plus a suffix gives each table its own name, so
                // the DATA and STY tables built in one request do not collide.
                string p_data = this.self.GetTempTable + "DATA";
                // Must run before the ALTER TABLE statements below, because they modify this table
                // and need it to exist. The filter values come from the request Params.
                dr.Insertdata_table(db, p_data, this.self.Params);

                //单据类型
                db.Execute("ALTER TABLE " + p_data + " ADD selltype_order VARCHAR(50);", new ExecuteOption());
                // Fills selltype_order from selltype for field 3003. GetFields sorts that field by
                // MAX(data_table.selltype_order), so bill types follow this order rather than
                // alphabetical text order.
                drf.UpdateMainShowOrder(db, p_data, "selltype_order", "selltype", 3003, "", "", this.self.Params);
                //销售类型名称
                db.Execute("ALTER TABLE " + p_data + " ADD salestype_order VARCHAR(50);", new ExecuteOption());
                // Same pattern for salestype_order. Field 99999937 in GetFields sorts by
                // MAX(data_table.salestype_order). The call passes 3010 as the field id.
                drf.UpdateMainShowOrder(db, p_data, "salestype_order", "salestype", 3010, "", "", this.self.Params);

                #region 获取款式数据
                // Second temp table name, built from the same prefix as the data table.
                string p_sty = this.self.GetTempTable + "STY";
                // Builds the style temp table from the request Params. It is joined on
                // data_table.style_id = base_style.id in the clause below.
                drf.UpdateBaseStyle(db, p_sty, this.self.Params);
                // Returns only the FROM part, with the aliases data_table, base_style and
                // base_merc_one. Every expression in GetFields, including the calculated formulas
                // and the sort expressions, refers to these aliases. Renaming one breaks those
                // fields. The INNER JOIN drops sales rows whose style_id has no row in the style
                // table; the LEFT JOIN keeps rows with no match in view_report_basemercone,
                // leaving base_merc_one.m_type null.
                result.Data = string.Format(string.Concat(
                "FROM {0} AS data_table \r\n",
                "INNER JOIN {1} AS base_style ON data_table.style_id = base_style.id \r\n",
                "LEFT JOIN view_report_basemercone AS base_merc_one ON base_merc_one.id = data_table.depot_id"), //20181211修改--解决销售单日期区间防止会籍重复。应用可售库存
                    p_data, p_sty);
                #endregion
                #endregion
            }
            // Data now holds the formatted FROM clause built from the two temp table names.
            return result;
        }
        #endregion
        #endregion
    }
}
