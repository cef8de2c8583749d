/*
 * Registers and serves a custom report on cross-region transfers, covering both the shipping and
 * receiving sides. RegisterReport bundles two things into one CloudDataEntity as JSON: the column
 * list from GetFields, and a registration object. That object holds the allowed roles, a single
 * state filter whose options come from get_filter_dtype, the explanatory text from
 * get_report_comment, and the query name "GetReportData", which matches the method of that name
 * below. GetFields reads the requester's cost and price permission flags and blanks the protected
 * columns. GetReportData fills per-request temporary tables and returns a FROM/JOIN fragment whose
 * alias data_table is the prefix used by every column expression in GetFields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;
using Cloud.Public.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// Report endpoint class: the registration, field list and data query are each built per call
    /// from the current requester in this.self, and no state is kept between calls.
    /// </summary>
    [ApiAttr("自定义报表跨区调拨发货收货")]
    public class BLMSellGetReport : BaseBusiness
    {
        /// <summary>
        /// 注册报表信息
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.custommsellget.data.register", "获取跨区调拨发货收货单自定义报表数据")]
        public CloudDataEntity RegisterReport()
        {
            // Registration is assembled in full before serialization, so every AddPower and
            // AddFilter call must happen before the ModelToJson calls at the end.
            CloudDataEntity cde = new CloudDataEntity();
            DefineReportRegister report_register = new DefineReportRegister();
            // Three EnumDefinePower values are granted access to this report; adding or removing a
            // role here changes who can open it.
            report_register.AddPower(EnumDefinePower.操作员);
            report_register.AddPower(EnumDefinePower.批发客户);
            report_register.AddPower(EnumDefinePower.门店);

            report_register.bySelStates = false;
            report_register.report_comment = get_report_comment();

            // Declares the only filter, keyed "filter_states", with its choices taken from
            // get_filter_dtype; the string "已收货" passed here is spelled exactly like the second
            // option value in that list, so renaming an option means updating this literal too.
            report_register.AddFilter(new DefineReportParam[] { new DefineReportParam(EnumDefineParam.显示两行标题, "filter_states", "汇总方式", "查询条件", "已收货", get_filter_dtype(), true) });
            // The query name is the string "GetReportData", identical to the method name in this
            // class, so renaming that method without changing this string breaks the link between
            // them.
            report_register.report_query = "GetReportData";

            // Data carries the column definitions and MessageInfo carries the registration; both
            // are JSON strings in the same returned entity.
            cde.Data = JsonHelper.ModelToJson(GetFields());
            cde.MessageInfo = JsonHelper.ModelToJson(report_register);
            return cde;
        }

        /// <summary>
        /// Builds the multi-line help text shown with the report; its last three lines define the
        /// rules for the 已收货, 未收货 and 历史在途 options from get_filter_dtype, while the 所有单据 option has
        /// no line of its own, so text and options must be edited together.
        /// </summary>
        public string get_report_comment()
        {
            StringBuilder report_comment = new StringBuilder();
            report_comment.AppendLine("报表字段说明");
            report_comment.AppendLine("前提条件：已发货登账");
            report_comment.AppendLine("已收货：已收货登账 且 收货登账日期在选择日期内。");
            report_comment.AppendLine("未收货：未收货登账 且 发货登账日期在选择日期内");
            // Worked case for the in-transit rule: a document shipped and posted on an earlier
            // day, with the chosen range ending later and a receipt posted after the end date,
            // still counts as in transit for that range.
            report_comment.AppendLine("历史在途：（发货登账日期小于等于选择结束日期） 且 （未收货登账 或者 收货登账日期大于结束日期）");
            return report_comment.ToString();
        }

        /// <summary>
        /// Returns the four filter choices in display order, each as an object with the single key
        /// "value"; the filter registered in RegisterReport uses this list as its option set.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray dtypes = new DbArray();
            dtypes.Add(new DbObject("value", "所有单据"));
            dtypes.Add(new DbObject("value", "已收货"));
            dtypes.Add(new DbObject("value", "未收货"));
            dtypes.Add(new DbObject("value", "历史在途"));
            return dtypes;
        }
        /// <summary>
        /// 报表头
        /// </summary>
        /// <returns></returns>
        public CustomReportFieldsArray GetFields()
        {
            // Columns are appended in batches, and SetCalcField calls below can only target ids
            // already added, so the cost and price batch comes first.
            CustomReportFieldsArray cfa = new CustomReportFieldsArray();
            BLPublicReportFields blreport = new BLPublicReportFields();
            //当前请求者的模块权限
            DbObject dbObject = this.self.GetDbObject;
            // Both flags come from the requester's own object, so two users can get different
            // column expressions for the same report.
            bool byviewcost = dbObject.GetBoolean("byviewcost");
            bool byviewprice = dbObject.GetBoolean("byviewprice");

            // First batch holds the cost and settlement-price measures. Each entry passes id, 0,
            // column expression, caption, width, summary kind, an empty grouping expression, and
            // the flags false,false,true, the pattern used for numeric measures throughout this
            // method.
            cfa.AddRange(new CustomReportFields[] { 
 		        new CustomReportFields(3301, 0, "data_table.j_cost", "实际成本", 80, EnumFieldSummany.平均值,"",false,false,true),
                new CustomReportFields(3302, 0, "data_table.jcsums", "实际成本金额", 90, EnumFieldSummany.小计金额合计与平均值,"",false,false,true),

                new CustomReportFields(3400, 0, "data_table.style_h_cost", "款式计划成本", 100, EnumFieldSummany.小计金额合计与平均值,"",false,false,true),
                new CustomReportFields(3401, 0, "data_table.style_hcsums", "款式计划成本金额", 120, EnumFieldSummany.小计金额合计与平均值,"",false,false,true),


                new CustomReportFields(3402, 0, "data_table.style_j_cost", "款式实际成本", 100, EnumFieldSummany.小计金额合计与平均值,"",false,false,true),
                new CustomReportFields(3403, 0, "data_table.style_jcsums", "款式实际成本金额", 120, EnumFieldSummany.小计金额合计与平均值,"",false,false,true),

                new CustomReportFields(3307, 0, "data_table.get_discount", "收货折扣", 60, EnumFieldSummany.平均,"",false,false,true),
                new CustomReportFields(3308, 0, "data_table.get_s_price", "收货结算价", 80, EnumFieldSummany.平均值,"",false,false,true),
                new CustomReportFields(3309, 0, "data_table.getspsums", "收货结算金额", 90, EnumFieldSummany.小计金额合计与平均值,"",false,false,true),

                new CustomReportFields(99999002, 0, "data_table.set_discount", "发货折扣", 60, EnumFieldSummany.平均,"",false,false,true),
                new CustomReportFields(99999003, 0, "data_table.set_s_price", "发货结算价", 80, EnumFieldSummany.平均值,"",false,false,true),
                new CustomReportFields(99999004, 0, "data_table.set_spsums", "发货结算金额", 90, EnumFieldSummany.小计金额合计与平均值,"",false,false,true),

		    });
            // Without cost permission, the six cost ids 3301, 3302 and 3400 to 3403 get the
            // expression "null" plus a note. For example, when byviewcost is false, 3301
            // (data_table.j_cost) displays as empty instead of the stored value.
            if (!byviewcost)
            {
                cfa.SetCalcField(3301, "null", "无成本价权限，显示为空");
                cfa.SetCalcField(3302, "null", "无成本价权限，显示为空");

                cfa.SetCalcField(3400, "null", "无成本价权限，显示为空");
                cfa.SetCalcField(3401, "null", "无成本价权限，显示为空");

                cfa.SetCalcField(3402, "null", "无成本价权限，显示为空");
                cfa.SetCalcField(3403, "null", "无成本价权限，显示为空");
            }

            // Without price permission, the six settlement ids 3307 to 3309 (receiving side) and
            // 99999002 to 99999004 (shipping side) are blanked. The 原价 and 现价 columns added later
            // are not covered by these calls.
            if (!byviewprice)
            {
                cfa.SetCalcField(3307, "null", "无结算价权限，显示为空");
                cfa.SetCalcField(3308, "null", "无结算价权限，显示为空");
                cfa.SetCalcField(3309, "null", "无结算价权限，显示为空");

                cfa.SetCalcField(99999002, "null", "无结算价权限，显示为空");
                cfa.SetCalcField(99999003, "null", "无结算价权限，显示为空");
                cfa.SetCalcField(99999004, "null", "无结算价权限，显示为空");
            }

            // Second batch is mostly grouping dimensions, which use flags true,true,false and a
            // grouping expression. Field 3004 groups by MAX(data_table.selltype_order) before
            // selltype, which needs the selltype_order column that GetReportData adds. Field 3208
            // groups only by MAX(data_table.size_showorder).
            cfa.AddRange(new CustomReportFields[] { 
                new CustomReportFields(3001, 0, "data_table.code", "单据编号", 165, EnumFieldSummany.计数,"data_table.code",true,true,false),
                new CustomReportFields(3002, 0, "data_table.bill", "自编单号", 165, EnumFieldSummany.计数,"data_table.bill",true,true,false),
                new CustomReportFields(3003, 0, "data_table.cz_code", "参照单号", 165, EnumFieldSummany.计数,"data_table.cz_code",true,true,false),


                new CustomReportFields(3004, 0, "data_table.selltype", "单据类型", 80, EnumFieldSummany.计数,"MAX(data_table.selltype_order),data_table.selltype",true,true,false),
                new CustomReportFields(3005, 0, "data_table.getselltype", "调入类型", 80, EnumFieldSummany.计数,"data_table.getselltype",true,true,false),
               
                new CustomReportFields(3006, 0, "data_table.setdepotid", "发货地编号", 90, EnumFieldSummany.计数,"data_table.setdepotid",true,true,false),
                new CustomReportFields(3007, 0, "data_table.setdepot_name", "发货地名称", 90, EnumFieldSummany.计数,"data_table.setdepot_name",true,true,false),

                new CustomReportFields(3008, 0, "data_table.getdepotid", "收货地编号", 90, EnumFieldSummany.计数,"data_table.getdepotid",true,true,false),
                new CustomReportFields(3009, 0, "data_table.getdepot_name", "收货地名称", 90, EnumFieldSummany.计数,"data_table.getdepot_name",true,true,false),


                new CustomReportFields(3100, 0, "data_table.set_date", "发货日期", 80, EnumFieldSummany.计数,"data_table.set_date",true,true,false),
                new CustomReportFields(3101, 0, "data_table.comment", "单据备注", 119, EnumFieldSummany.计数,"data_table.comment",true,true,false),
                new CustomReportFields(3102, 0, "data_table.cr_name", "制单人", 80, EnumFieldSummany.计数,"data_table.cr_name",true,true,false),
                new CustomReportFields(3103, 0, "data_table.cr_date", "制单日期", 130, EnumFieldSummany.计数,"data_table.cr_date",true,true,false),

                new CustomReportFields(3104, 0, "data_table.chk_name", "发货审核人", 80, EnumFieldSummany.计数,"data_table.chk_name",true,true,false),
                new CustomReportFields(3105, 0, "data_table.chk_date", "发货审核日期", 130, EnumFieldSummany.计数,"data_table.chk_date",true,true,false),

                new CustomReportFields(3106, 0, "data_table.sure_name", "发货登账人", 80, EnumFieldSummany.计数,"data_table.sure_name",true,true,false),
                new CustomReportFields(3107, 0, "data_table.sure_date", "发货登账日期", 130, EnumFieldSummany.计数,"data_table.sure_date",true,true,false),

                new CustomReportFields(3108, 0, "data_table.getchk_name", "收货审核人", 80, EnumFieldSummany.计数,"data_table.getchk_name",true,true,false),
                new CustomReportFields(3109, 0, "data_table.getchk_date", "收货审核日期", 130, EnumFieldSummany.计数,"data_table.getchk_date",true,true,false),

                new CustomReportFields(3200, 0, "data_table.getsure_name", "收货登账人", 80, EnumFieldSummany.计数,"data_table.getsure_name",true,true,false),
                new CustomReportFields(3201, 0, "data_table.getsure_date", "收货登账日期", 130, EnumFieldSummany.计数,"data_table.getsure_date",true,true,false),


                new CustomReportFields(3202, 0, "data_table.clothingid", "款号", 120, EnumFieldSummany.计数,"data_table.clothingid",true,true,false),
                new CustomReportFields(3203, 0, "data_table.styleid", "款式编码", 100, EnumFieldSummany.计数,"data_table.styleid",true,true,false),
                new CustomReportFields(3204, 0, "data_table.style_name", "款式名称", 100, EnumFieldSummany.计数,"data_table.style_name",true,true,false),
                new CustomReportFields(3205, 0, "data_table.style_help", "款式助记码", 90, EnumFieldSummany.计数,"data_table.style_help",true,true,false),

                new CustomReportFields(3206, 0, "data_table.colorid", "颜色编号", 80, EnumFieldSummany.计数,"data_table.colorid",true,true,false),
                new CustomReportFields(3207, 0, "data_table.colorname", "颜色名称", 80, EnumFieldSummany.计数,"data_table.colorname",true,true,false),
                new CustomReportFields(3208, 0, "data_table.sizeid", "款式尺码", 80, EnumFieldSummany.计数,"MAX(data_table.size_showorder)",true,true,false),

                new CustomReportFields(3209, 0, "data_table.nums", "发货数量", 65, EnumFieldSummany.合计,"",false,false,true),
                new CustomReportFields(3300, 0, "data_table.d_nums", "扫描数量", 65, EnumFieldSummany.合计,"",false,false,true),

                new CustomReportFields(3303, 0, "data_table.j_price", "收货原价", 80, EnumFieldSummany.平均值, "", false, false, true),
                new CustomReportFields(3304, 0, "data_table.jpsums", "收货原价金额", 90, EnumFieldSummany.小计金额合计与平均值,"",false,false,true),

                new CustomReportFields(3305, 0, "data_table.get_x_price", "收货现价", 80, EnumFieldSummany.平均值,"",false,false,true),
                new CustomReportFields(3306, 0, "data_table.xpsums", "收货现价金额", 90, EnumFieldSummany.小计金额合计与平均值,"",false,false,true),

                new CustomReportFields(3404, 0, "data_table.style_xpsums", "款式现价金额", 100, EnumFieldSummany.小计金额合计与平均值,"",false,false,true),
                new CustomReportFields(3405, 0, "data_table.style_jpsums", "款式原价金额", 100, EnumFieldSummany.小计金额合计与平均值,"",false,false,true),

                new CustomReportFields(3407, 0, "data_table.sureyear", "发货年份", 120, EnumFieldSummany.计数,"data_table.sureyear",true,true,false),
                new CustomReportFields(3408, 0, "data_table.suremonth", "发货月份", 120, EnumFieldSummany.计数,"data_table.suremonth",true,true,false),
                new CustomReportFields(3409, 0, "data_table.sureday", "发货天", 120, EnumFieldSummany.计数,"data_table.sureday",true,true,false),

                
                new CustomReportFields(3500, 0, "data_table.getdepotst_area", "收货店铺地区", 100, EnumFieldSummany.计数,"data_table.getdepotst_area",true,true,false),
                new CustomReportFields(3501, 0, "data_table.getdepotst_level", "收货店铺等级", 100, EnumFieldSummany.计数,"data_table.getdepotst_level",true,true,false),
                new CustomReportFields(3502, 0, "data_table.getst_depotclassify", "收货店铺分级", 100, EnumFieldSummany.计数,"data_table.getst_depotclassify",true,true,false),
                new CustomReportFields(3503, 0, "data_table.getst_depotarea", "收货店铺分区", 100, EnumFieldSummany.计数,"data_table.getst_depotarea",true,true,false),
                new CustomReportFields(3504, 0, "data_table.getst_commissioner", "收货专员分区", 100, EnumFieldSummany.计数,"data_table.getst_commissioner",true,true,false),
               
                new CustomReportFields(3505, 0, "data_table.setdepotst_area", "发货店铺地区", 100, EnumFieldSummany.计数,"data_table.setdepotst_area",true,true,false),
                new CustomReportFields(3506, 0, "data_table.setdepotst_level", "发货店铺等级", 100, EnumFieldSummany.计数,"data_table.setdepotst_level",true,true,false),
                new CustomReportFields(3507, 0, "data_table.setst_depotclassify", "发货店铺分级", 100, EnumFieldSummany.计数,"data_table.setst_depotclassify",true,true,false),
                new CustomReportFields(3508, 0, "data_table.setst_depotarea", "发货店铺分区", 100, EnumFieldSummany.计数,"data_table.setst_depotarea",true,true,false),
                new CustomReportFields(3509, 0, "data_table.setst_commissioner", "发货专员分区", 100, EnumFieldSummany.计数,"data_table.setst_commissioner",true,true,false),

                new CustomReportFields(3600, 0, "data_table.getst_mchclassfy", "收货结算方分级", 100, EnumFieldSummany.计数,"data_table.getst_mchclassfy",true,true,false),
                new CustomReportFields(3601, 0, "data_table.getst_mcharea", "收货结算方分区", 100, EnumFieldSummany.计数,"data_table.getst_mcharea",true,true,false),
                new CustomReportFields(3602, 0, "data_table.getst_mchcommissioner", "收货结算方专员", 100, EnumFieldSummany.计数,"data_table.getst_mchcommissioner",true,true,false),
               
                new CustomReportFields(3603, 0, "data_table.setst_mchclassfy", "发货结算方分级", 100, EnumFieldSummany.计数,"data_table.setst_mchclassfy",true,true,false),
                new CustomReportFields(3604, 0, "data_table.setst_mcharea", "发货结算方分区", 100, EnumFieldSummany.计数,"data_table.setst_mcharea",true,true,false),
                new CustomReportFields(3605, 0, "data_table.setst_mchcommissioner", "发货结算方专员", 100, EnumFieldSummany.计数,"data_table.setst_mchcommissioner",true,true,false),

                new CustomReportFields(3606, 0, "data_table.style_comment", "单据款式备注", 120, EnumFieldSummany.计数,"data_table.style_comment",true,true,false),
                new CustomReportFields(3607, 0, "data_table.setst_sup_area", "发货店铺督导分区", 120, EnumFieldSummany.计数,"data_table.setst_sup_area",true,true,false),
                new CustomReportFields(3608, 0, "data_table.getst_sup_area", "收货店铺督导分区", 120, EnumFieldSummany.计数,"data_table.getst_sup_area",true,true,false),

		    });

            // Third batch adds the received quantity, the shipping current price and amount, the
            // old style number, and sales type. Sales type groups by
            // MAX(data_table.salestype_order), so it likewise needs the column added in
            // GetReportData.
            cfa.AddRange(new CustomReportFields[] { 
                new CustomReportFields(99999001, 0, "data_table.get_nums", "收货数量", 65, EnumFieldSummany.合计,"",false,false,true),
                new CustomReportFields(99999005, 0, "data_table.set_x_price", "发货现价", 80, EnumFieldSummany.平均值,"",false,false,true),
                new CustomReportFields(99999006, 0, "data_table.set_xpsums", "发货现算金额", 90, EnumFieldSummany.小计金额合计与平均值,"",false,false,true),

                new CustomReportFields(99999007, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.计数,"data_table.oldclothing",true,true,false),
                new CustomReportFields(99999008, 0, "data_table.salestype", "销售类型", 120, EnumFieldSummany.计数,"MAX(data_table.salestype_order),data_table.salestype",true,true,false),
		    });

            // Shared depot and style columns are appended last. GetStyleFields receives the same
            // byviewcost flag, and GetStyleFields2 receives the requester's user type and system
            // parameters, so those columns also vary per requester.
            cfa.AddRange(blreport.GetDepotFields());
            cfa.AddRange(blreport.GetStyleFields(byviewcost));
            cfa.AddRange(blreport.GetDepotFields2());
            cfa.AddRange(blreport.GetStyleFields2(this.self.UserType, this.self.SystemParams));

            // Column order in the returned list is the order of the AddRange calls above.
            return cfa;
        }

        /// <summary>
        /// 执行报表
        /// </summary>
        public CloudDataEntity GetReportData()
        {
            // Only the SQL fragment in Data is returned; rows are read later through that
            // fragment, not materialized here.
            CloudDataEntity cde = new CloudDataEntity();

            // The report connection is disposed when the using block ends, after all temp-table
            // work and before the entity is returned.
            using (DbReport dbreport = this.self.GetDbReport())
            {
                DAPublicReportFields dar = new DAPublicReportFields();
                DAMSellGetReport das = new DAMSellGetReport();
                // Temp table names are the per-request prefix plus a fixed suffix (STYLE, MERCO,
                // DATA); the same names are reused in the joins below, so the suffixes here and in
                // String.Format must stay in step.
                string basestyle = this.self.GetTempTable + "STYLE";
                // Style and depot base tables are filled from the same request parameters as the
                // main data, so the joins below pair rows drawn under the same conditions.
                dar.Insertbase_style(dbreport, basestyle, this.self.Params);
                string basemerco = this.self.GetTempTable + "MERCO";
                dar.Insertbase_merc_one(dbreport, basemerco, this.self.Params);

                string data = this.self.GetTempTable + "DATA";
                // The main table is filled before any ALTER, because the order columns are added
                // to a table that already exists.
                das.Insertdata_table(dbreport, data, this.self.Params);
                //添加排序字段后只需在报表排序里加入具体的状态字段
                dbreport.Execute("ALTER TABLE " + data + " ADD selltype_order VARCHAR(50);", new { });
                // Receives the new selltype_order column and the selltype column, with code 3002;
                // the next call follows the same pattern for salestype with code 3010.
                dar.UpdateMainShowOrder(dbreport, data, "selltype_order", "selltype", 3002, "", "", this.self.Params);
                // Same two-step pattern for sales type: add salestype_order, then fill it, which
                // field 99999008's grouping expression depends on.
                dbreport.Execute("ALTER TABLE " + data + " ADD salestype_order VARCHAR(50);", new { });
                dar.UpdateMainShowOrder(dbreport, data, "salestype_order", "salestype", 3010, "", "", this.self.Params);
                // Builds the row source used with the column expressions from GetFields. With
                // prefix X it reads "FROM XDATA AS data_table inner join XSTYLE AS base_style on
                // data_table.style_id=base_style.id inner join XMERCO AS base_merc_one on
                // base_merc_one.id=data_table.depot_id". Because both joins are inner, a data row
                // with no matching style or depot row is excluded.
                cde.Data = String.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id",
              data, basestyle, basemerco);

            }
            // Returned with Data set only; MessageInfo stays unset on this path.
            return cde;
        }

    }
}
