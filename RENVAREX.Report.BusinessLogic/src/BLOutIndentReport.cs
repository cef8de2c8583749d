/*
 * Defines a custom report of received returns. RegisterReport packages the field list from
 * GetFields with a report definition that names GetReportData as the data query, carries the
 * explanatory text from get_report_comment and offers the four receipt-state choices from
 * get_filter_dtype as a filter. GetFields builds the column list in batches keyed by id, and
 * blanks the cost or settlement columns when the caller's byviewcost or byviewprice flag is false.
 * GetReportData fills three temporary tables from the request parameters, adds and fills two
 * ordering columns, and returns only a FROM clause that joins the tables under the aliases the
 * field expressions use.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;
using System.Collections.Generic;
using System.Text;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 自定义报表退货收货
    /// </summary>
    [ApiAttr("自定义报表退货收货")]
    public class BLOutIndentReport : BaseBusiness
    {
        /// <summary>
        /// Returns two JSON payloads in one entity: Data holds the serialized field list from
        /// GetFields and MessageInfo holds the serialized report definition. GetFields runs here
        /// under the current caller, so the cost and settlement columns in Data already reflect
        /// that caller's permissions.
        /// </summary>
        [ApiAttr("report.customoutindent.item.register", "注册退货收货自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            CloudDataEntity ret = new CloudDataEntity();
            DefineReportRegister define = new DefineReportRegister();
            // Three permission levels are registered for this report: amounts and quantities,
            // amounts only, and neither cost nor settlement.
            define.AddPower(EnumDefinePower.查看金额和数量);
            define.AddPower(EnumDefinePower.只查看金额);
            define.AddPower(EnumDefinePower.无成本无结算);
            define.bySelStates = false;
            // The query is named by method name, and it matches GetReportData below, whose FROM
            // clause the field expressions are written against.
            define.report_query = "GetReportData";
            define.report_comment = get_report_comment();
            ret.Data = JsonHelper.ModelToJson(GetFields());
            // A single multi-choice filter named filter_states. It passes 已收货, one of the four
            // option values from get_filter_dtype, together with that option list. The report
            // comment spells out the meaning of three of those options.
            define.AddFilter(new DefineReportParam[] { new DefineReportParam(EnumDefineParam.Dbarrays,
                "filter_states", "汇总方式", "查询条件", "已收货", get_filter_dtype(), true) });
            // The definition is serialized only after AddFilter, so the filter is part of the JSON
            // placed in MessageInfo.
            ret.MessageInfo = JsonHelper.ModelToJson(define);
            return ret;
        }

        /// <summary>
        /// Builds the column catalogue for the report. Each entry carries an id, a column
        /// expression on the data_table alias, a caption, a width and a summary kind. Text columns
        /// also carry a grouping expression, while numeric columns are summed, averaged or
        /// summarised as a discount.
        /// </summary>
        [ApiAttr("report.customoutindent.fields.get", "获取退货收货自定义报表字段")]
        public CustomReportFieldsArray GetFields()
        {
            CustomReportFieldsArray ret = new CustomReportFieldsArray();
            BLPublicReportFields Fields = new BLPublicReportFields();
            DbObject p = this.self.GetDbObject;
            // Both flags come from the caller's DbObject. When a flag is false, the matching
            // columns stay in the list but are shown empty.
            bool byviewcost = p.GetBoolean("byviewcost");
            bool byviewprice = p.GetBoolean("byviewprice");
            // The cost columns (3025, 3030, 3036) and the settlement columns (3028, 3029, 3033)
            // are added in their own batch before the permission checks, because SetCalcField
            // below refers to them by these ids.
            ret.AddRange(new CustomReportFields[]{
                new CustomReportFields(3025,0,"data_table.j_cost","成本价",60,
                    EnumFieldSummany.平均值,"",false,
                    false,true,"",""),
                new CustomReportFields(3030,0,"data_table.jcsums","成本金额",60,
                    EnumFieldSummany.总和值,"",false,
                    false,true,"",""),
                new CustomReportFields(3036,0,"data_table.st_jcsums","款式成本金额",80,
                    EnumFieldSummany.总和值,"",false,
                    false,true,"",""),
                new CustomReportFields(3028,0,"data_table.s_price","结算价",60,
                    EnumFieldSummany.平均值,"",false,
                    false,true,"",""),
                new CustomReportFields(3029,0,"data_table.discount","折扣",60,
                    EnumFieldSummany.折扣值,"",false,
                    false,true,"",""),
                new CustomReportFields(3033,0,"data_table.spsums","结算金额",60,
                    EnumFieldSummany.总和值,"",false,
                    false,true,"","")
            });

            // Without cost permission, the three cost columns get the expression null. A caller
            // lacking byviewcost therefore still sees the columns, but as blanks.
            if (!byviewcost)
            {
                ret.SetCalcField(3025, "null", "无成本价权限，显示为空");
                ret.SetCalcField(3030, "null", "无成本价权限，显示为空");
                ret.SetCalcField(3036, "null", "无成本价权限，显示为空");
            }

            // Without settlement permission, the settlement price, the discount (3029) and the
            // settlement amount are blanked in the same way.
            if (!byviewprice)
            {
                ret.SetCalcField(3028, "null", "无结算价权限，显示为空");
                ret.SetCalcField(3029, "null", "无结算价权限，显示为空");
                ret.SetCalcField(3033, "null", "无结算价权限，显示为空");
            }

            // These are the columns that are always visible. For 3004, the grouping expression
            // pairs MAX(data_table.selltype_order) with selltype, and selltype_order exists only
            // because GetReportData adds and fills it. For 3023, the size groups by
            // MAX(data_table.size_showorder).
            ret.AddRange(new CustomReportFields[]{
                new CustomReportFields(3001,0,"data_table.code","单据编号",165,
                    EnumFieldSummany.文本,"data_table.code",true,
                    true,false,"",""),
                new CustomReportFields(3002,0,"data_table.bill","自编单号",165,
                    EnumFieldSummany.文本,"data_table.bill",true,
                    true,false,"",""),
                new CustomReportFields(3003,0,"data_table.cz_code","参照单号",165,
                    EnumFieldSummany.文本,"data_table.cz_code",true,
                    true,false,"",""),
                new CustomReportFields(3004,0,"data_table.selltype","单据类型",70,
                    EnumFieldSummany.文本,"MAX(data_table.selltype_order),data_table.selltype",true,
                    true,false,"",""),
                new CustomReportFields(3005,0,"data_table.setdepotid","发货地编号",77,
                    EnumFieldSummany.文本,"data_table.setdepotid",true,
                    true,false,"",""),
                new CustomReportFields(3006,0,"data_table.setdepot_name","发货地名称",99,
                    EnumFieldSummany.文本,"data_table.setdepot_name",true,
                    true,false,"",""),
                new CustomReportFields(3007,0,"data_table.depotid","收货地编号",77,
                    EnumFieldSummany.文本,"data_table.depotid",true,
                    true,false,"",""),
                new CustomReportFields(3008,0,"data_table.depot_name","收货地名称",99,
                    EnumFieldSummany.文本,"data_table.depot_name",true,
                    true,false,"",""),
                new CustomReportFields(3009,0,"data_table.set_date","收货日期",75,
                    EnumFieldSummany.文本,"data_table.set_date",true,
                    true,false,"",""),
                new CustomReportFields(3010,0,"data_table.bill_commment","单据备注",119,
                    EnumFieldSummany.文本,"data_table.bill_commment",true,
                    true,false,"",""),
                new CustomReportFields(3011,0,"data_table.cr_name","制单人",55,
                    EnumFieldSummany.文本,"data_table.cr_name",true,
                    true,false,"",""),
                new CustomReportFields(3012,0,"data_table.cr_date","制单日期",75,
                    EnumFieldSummany.文本,"data_table.cr_date",true,
                    true,false,"",""),
                new CustomReportFields(3013,0,"data_table.chk_name","审核人",55,
                    EnumFieldSummany.文本,"data_table.chk_name",true,
                    true,false,"",""),
                new CustomReportFields(3014,0,"data_table.chk_date","审核日期",75,
                    EnumFieldSummany.文本,"data_table.chk_date",true,
                    true,false,"",""),
                new CustomReportFields(3015,0,"data_table.sure_name","登账人",55,
                    EnumFieldSummany.文本,"data_table.sure_name",true,
                    true,false,"",""),
                new CustomReportFields(3016,0,"data_table.sure_date","登账日期",75,
                    EnumFieldSummany.文本,"data_table.sure_date",true,
                    true,false,"",""),
                new CustomReportFields(3017,0,"data_table.clothingid","款号",100,
                    EnumFieldSummany.文本,"data_table.clothingid",true,
                    true,false,"",""),
                new CustomReportFields(3018,0,"data_table.styleid","款式编码",80,
                    EnumFieldSummany.文本,"data_table.styleid",true,
                    true,false,"",""),
                new CustomReportFields(3019,0,"data_table.style_name","款式名称",100,
                    EnumFieldSummany.文本,"data_table.style_name",true,
                    true,false,"",""),
                new CustomReportFields(3020,0,"data_table.style_help","款式助记码",70,
                    EnumFieldSummany.文本,"data_table.style_help",true,
                    true,false,"",""),
                new CustomReportFields(3021,0,"data_table.colorid","颜色编号",60,
                    EnumFieldSummany.文本,"data_table.colorid",true,
                    true,false,"",""),
                new CustomReportFields(3022,0,"data_table.colorname","颜色名称",60,
                    EnumFieldSummany.文本,"data_table.colorname",true,
                    true,false,"",""),
                new CustomReportFields(3023,0,"data_table.sizeid","款式尺码",60,
                    EnumFieldSummany.文本,"MAX(data_table.size_showorder)",true,
                    true,false,"",""),
                new CustomReportFields(3024,0,"data_table.nums","退货数量",60,
                    EnumFieldSummany.总和值,"",false,
                    false,true,"",""),
                new CustomReportFields(3026,0,"data_table.j_price","原价",60,
                    EnumFieldSummany.平均值,"",false,
                    false,true,"",""),
                new CustomReportFields(3027,0,"data_table.x_price","现价",60,
                    EnumFieldSummany.平均值,"",false,
                    false,true,"",""),
                new CustomReportFields(3031,0,"data_table.jpsums","原价金额",60,
                    EnumFieldSummany.总和值,"",false,
                    false,true,"",""),
                new CustomReportFields(3032,0,"data_table.xpsums","现价金额",60,
                    EnumFieldSummany.总和值,"",false,
                    false,true,"",""),
                new CustomReportFields(3034,0,"data_table.st_xpsums","款式现价金额",80,
                    EnumFieldSummany.总和值,"",false,
                    false,true,"",""),
                new CustomReportFields(3035,0,"data_table.st_jpsums","款式原价金额",80,
                    EnumFieldSummany.总和值,"",false,
                    false,true,"",""),
                new CustomReportFields(3037,0,"data_table.get_comment","收货备注",150,
                    EnumFieldSummany.文本,"",true,
                    true,false,"",""),
                new CustomReportFields(3038,0,"data_table.smnums","扫描数量",150,
                    EnumFieldSummany.总和值,"",false,
                    false,true,"","")
            });
            // Shared depot and style columns come from BLPublicReportFields. The first style list
            // receives byviewcost, the same flag that blanks this report's own cost columns. The
            // second style list depends on the user type and the system parameters.
            ret.AddRange(Fields.GetDepotFields());
            ret.AddRange(Fields.GetStyleFields(byviewcost));
            ret.AddRange(Fields.GetDepotFields2());
            ret.AddRange(Fields.GetStyleFields2(this.self.UserType, this.self.SystemParams));
            // Report-specific extras with ids from 999001 upward: receipt year, month and day,
            // sales type, and region, level, classification and commissioner breakdowns for both
            // the receiving and the sending side. 999004 groups by
            // MAX(data_table.salestype_order), just as 3004 does with selltype_order.
            ret.AddRange(new CustomReportFields[]{
                new CustomReportFields(999001,0,"data_table.tssureyear","退货收货年份",100,
                    EnumFieldSummany.文本,"data_table.tssureyear",true,
                    true,false,"",""),
                new CustomReportFields(999002,0,"data_table.tssuremonth","退货收货月份",100,
                    EnumFieldSummany.文本,"data_table.tssuremonth",true,
                    true,false,"",""),
                new CustomReportFields(999003,0,"data_table.tssureday","退货收货天",100,
                    EnumFieldSummany.文本,"data_table.tssureday",true,
                    true,false,"",""),
                new CustomReportFields(999004,0,"data_table.salestype","销售类型",120,
                    EnumFieldSummany.文本,"MAX(data_table.salestype_order),data_table.salestype",true,
                    true,false,"",""),
                new CustomReportFields(999005,0,"data_table.style_comment","单据款式备注",120,
                    EnumFieldSummany.文本,"data_table.style_comment",true,
                    true,false,"",""),
                new CustomReportFields(999021,0,"data_table.getdepotst_area","收货店铺地区",100,
                    EnumFieldSummany.文本,"data_table.getdepotst_area",true,
                    true,false,"",""),
                new CustomReportFields(999006,0,"data_table.getdepotst_level","收货店铺等级",100,
                    EnumFieldSummany.文本,"data_table.getdepotst_level",true,
                    true,false,"",""),
                new CustomReportFields(999007,0,"data_table.getst_depotclassify","收货店铺分级",100,
                    EnumFieldSummany.文本,"data_table.getst_depotclassify",true,
                    true,false,"",""),
                new CustomReportFields(999008,0,"data_table.getst_depotarea","收货店铺分区",100,
                    EnumFieldSummany.文本,"data_table.getst_depotarea",true,
                    true,false,"",""),
                new CustomReportFields(999009,0,"data_table.getst_commissioner","收货专员分区",100,
                    EnumFieldSummany.文本,"data_table.getst_commissioner",true,
                    true,false,"",""),
                new CustomReportFields(999010,0,"data_table.setdepotst_area","发货店铺地区",100,
                    EnumFieldSummany.文本,"data_table.setdepotst_area",true,
                    true,false,"",""),
                new CustomReportFields(999011,0,"data_table.setdepotst_level","发货店铺等级",100,
                    EnumFieldSummany.文本,"data_table.setdepotst_level",true,
                    true,false,"",""),
                new CustomReportFields(999012,0,"data_table.setst_depotclassify","发货店铺分级",100,
                    EnumFieldSummany.文本,"data_table.setst_depotclassify",true,
                    true,false,"",""),
                new CustomReportFields(999013,0,"data_table.setst_depotarea","发货店铺分区",100,
                    EnumFieldSummany.文本,"data_table.setst_depotarea",true,
                    true,false,"",""),
                new CustomReportFields(999014,0,"data_table.setst_commissioner","发货专员分区",100,
                    EnumFieldSummany.文本,"data_table.setst_commissioner",true,
                    true,false,"",""),
                new CustomReportFields(999015,0,"data_table.getst_mchclassfy","收货结算方分级",100,
                    EnumFieldSummany.文本,"data_table.getst_mchclassfy",true,
                    true,false,"",""),
                new CustomReportFields(999016,0,"data_table.getst_mcharea","收货结算方分区",100,
                    EnumFieldSummany.文本,"data_table.getst_mcharea",true,
                    true,false,"",""),
                new CustomReportFields(999017,0,"data_table.getst_mchcommissioner","收货结算方专员",100,
                    EnumFieldSummany.文本,"data_table.getst_mchcommissioner",true,
                    true,false,"",""),
                new CustomReportFields(999018,0,"data_table.setst_mchclassfy","发货结算方分级",100,
                    EnumFieldSummany.文本,"data_table.setst_mchclassfy",true,
                    true,false,"",""),
                new CustomReportFields(999019,0,"data_table.setst_mcharea","发货结算方分区",100,
                    EnumFieldSummany.文本,"data_table.setst_mcharea",true,
                    true,false,"",""),
                new CustomReportFields(999020,0,"data_table.setst_mchcommissioner","发货结算方专员",100,
                    EnumFieldSummany.文本,"data_table.setst_mchcommissioner",true,
                    true,false,"",""),
                new CustomReportFields(999023,0,"data_table.oldclothing","旧货号",120,
                    EnumFieldSummany.文本,"data_table.oldclothing",true,
                    true,false,"",""),
                new CustomReportFields(999024,0,"data_table.inboxnums","按箱收货数量",120,
                    EnumFieldSummany.总和值,"data_table.inboxnums",false,
                    false,true,"","")
            });
            return ret;
        }

        /// <summary>
        /// Builds the explanatory text stored as report_comment. Every option assumes the shipment
        /// has been posted. A bill counts as received when its receipt is posted with a date inside
        /// the chosen range. It counts as not received when the receipt is unposted and the
        /// shipment date is inside the range. It counts as historical in-transit when it was
        /// shipped by the end date and is either still unposted or was received after that date.
        /// Example: with a range ending on the 31st, a bill shipped on the 20th and received on the
        /// 3rd of the next month is historical in-transit.
        /// </summary>
        public string get_report_comment()
        {
            StringBuilder ret = new StringBuilder();
            // AppendLine ends each entry with Environment.NewLine, so the text holds one line per
            // rule.
            ret.AppendLine("报表字段说明");
            ret.AppendLine("前提条件：已发货登账");
            ret.AppendLine("已收货：已收货登账 且 收货登账日期在选择日期内。");
            ret.AppendLine("未收货：未收货登账 且 发货登账日期在选择日期内");
            ret.AppendLine("历史在途：（发货登账日期小于等于选择结束日期）"
                + " 且 （未收货登账 或者 收货登账日期大于结束日期）");
            return ret.ToString();
        }

        /// <summary>
        /// Builds the option list for the filter_states filter, with each option a DbObject holding
        /// the single key value. 所有单据 is the one option that the report comment does not describe.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray ret = new DbArray();
            ret.Add(new DbObject("value", "所有单据"));
            ret.Add(new DbObject("value", "已收货"));
            ret.Add(new DbObject("value", "未收货"));
            ret.Add(new DbObject("value", "历史在途"));
            return ret;
        }

        /// <summary>
        /// Prepares the data source for the report and returns it as SQL text in Data, not as rows.
        /// </summary>
        [ApiAttr("report.customoutindent.data.get", "获取退货收货自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity ret = new CloudDataEntity();

            // All three temporary tables are created through this one factory, and the returned
            // clause only names them. The factory is disposed when the block ends, including when
            // a step inside it throws.
            using (DbBase factory = this.self.GetDbBase())
            {
                //公共报表类
                Cloud.Public.DataAccess.DAPublicReportFields report = new Cloud.Public.DataAccess.DAPublicReportFields();
                //退货收货报表类
                DAOutIndentReport da = new DAOutIndentReport();
                //插入款式信息临时表
                string tablename_style = this.self.GetTempTable + "STYLE";
                // The temporary table names share the prefix from GetTempTable and differ only by
                // their STYLE, MERCO and DATA suffixes. The style table and the merc table are
                // filled from the same request parameters as the data table.
                report.Insertbase_style(factory, tablename_style, this.self.Params);
                //插入往来单位临时表
                string tablename_merc = this.self.GetTempTable + "MERCO";
                report.Insertbase_merc_one(factory, tablename_merc, this.self.Params);
                //插入主表数据临时表
                string tablename_data = this.self.GetTempTable + "DATA";
                // Fills the DATA table first, because the two ALTER TABLE statements that follow
                // add selltype_order and salestype_order to it as VARCHAR(50). UpdateMainShowOrder
                // then fills each new column from selltype and salestype. Each column must be
                // added before it is filled, and both must exist before the FROM clause is used
                // with the 3004 and 999004 grouping expressions that take their MAX.
                da.Insertdata_table(factory, tablename_data, this.self.Params);
                //新增单据类型排序字段
                factory.Execute("ALTER TABLE " + tablename_data + " ADD selltype_order VARCHAR(50);", new { });
                //单据类型排序字段赋值
                report.UpdateMainShowOrder(factory, tablename_data, "selltype_order", "selltype", 3004, "", "", this.self.Params);
                //新增销售类型排序字段
                factory.Execute("ALTER TABLE " + tablename_data + " ADD salestype_order VARCHAR(50);", new { });
                //销售类型排序字段赋值
                report.UpdateMainShowOrder(factory, tablename_data, "salestype_order", "salestype",
                    3010, "", "", this.self.Params);
                // Only the FROM clause is returned. data_table is the alias that prefixes every
                // field expression in GetFields. The inner joins match data_table.style_id to the
                // style table and data_table.setdepot_id to the merc table, so a data row with no
                // match in either table is left out of the report.
                ret.Data = string.Format($"FROM {tablename_data} AS data_table \r\n                  " +
                    $"inner join {tablename_style} AS base_style on data_table.style_id=base_style.id \r\n" +
                    $"                  inner join {tablename_merc} AS base_merc_one " +
                    $"on base_merc_one.id=data_table.setdepot_id");
            }
            // Data holds just the clause text. MessageInfo is left unset here, unlike in
            // RegisterReport.
            return ret;
        }
    }
}
