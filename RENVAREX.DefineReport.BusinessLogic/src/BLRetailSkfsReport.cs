/*
 * Builds a sales report broken down by payment method. GetReport tells the client which filters to
 * show, and Query later reads the chosen filter values, picks a data-access call and returns both
 * the SQL source text and a serialized column layout. The user type drives every branch: mall-side
 * users (商场端) get three grouping options and no depot columns, while other users get the 门店 power,
 * depot columns and five grouping options. The option strings built by get_filter_dtype are
 * matched by exact text in Query and get_report_fields, so all three must change together.
 */
using RENVAREX.DefineReport.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public.Entity;
using Cloud.Public;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// Each payment-method and brand column is generated from database rows, and each row's "name"
    /// is used as both the field-key suffix and the header text.
    /// </summary>
    [ApiAttr("销售查询-按收款方式")]
    public class BLRetailSkfsReport : BaseBusiness
    {

        #region 实体方法
        /// <summary>
        /// Describes the report rather than returning data: it registers the filters and sets
        /// report_query to "Query", the name of the data method below.
        /// </summary>
        [ApiAttr("report.define.retailskfs.get", "销售查询-按收款方式")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister report = new DefineReportRegister();
            report.report_type = EnumDefineReport.ordinary;
            // The same user-type test is repeated in every method of this class, so a user gets
            // the same branch everywhere.
            bool daySmType = self.Params.UserType == EnumUserType.商场端;
            // Both branches register the same four filters; the only difference is that the
            // non-mall branch first adds the 门店 power.
            if (!daySmType)
            {
                // The depot power is added only for non-mall users; mall users are instead
                // restricted to self.Depot_Id in the queries.
                report.AddPower(EnumDefinePower.门店);  // 门店权限
                // filter_begdate defaults to the text "yyyy-MM-01" of the current month, which is
                // its first day. filter_enddate defaults to the current DateTime object itself.
                // filter_attr takes its choices from get_filter_dtype, so each user type sees a
                // different list.
                report.AddFilter(new DefineReportParam(
                        EnumDefineParam.日期,
                        "filter_date",
                        "按日期查询",
                        "查询条件",
                        null,
                        null,
                        false)
                    );
                //filter_begdate 开始日期
                report.AddFilter(new DefineReportParam(
                        EnumDefineParam.日期,
                        "filter_begdate",
                        "开始日期",
                        "查询条件",
                        DateTime.Now.ToString("yyyy-MM-01"),
                        null,
                        true)
                    );
                //filter_enddate 结束日期
                report.AddFilter(new DefineReportParam(
                        EnumDefineParam.日期,
                        "filter_enddate",
                        "结束日期",
                        "查询条件",
                        DateTime.Now,
                        null,
                        true)
                    );
                //汇总方式
                report.AddFilter(new DefineReportParam(
                        EnumDefineParam.数组,
                        "filter_attr",
                        "汇总方式",
                        "默认",
                        "日期汇总方式",
                        get_filter_dtype(),
                        true)
                    );
            }
            else
            {
                // Mall branch: the filters match the other branch, but get_filter_dtype returns
                // only the three mall grouping options here.
                report.AddFilter(new DefineReportParam(
                        EnumDefineParam.日期,
                        "filter_date",
                        "按日期查询",
                        "查询条件",
                        null,
                        null,
                        false)
                    );
                //filter_begdate 开始日期
                report.AddFilter(new DefineReportParam(
                        EnumDefineParam.日期,
                        "filter_begdate",
                        "开始日期",
                        "查询条件",
                        DateTime.Now.ToString("yyyy-MM-01"),
                        null,
                        true)
                    );
                //filter_enddate 结束日期
                report.AddFilter(new DefineReportParam(
                        EnumDefineParam.日期,
                        "filter_enddate",
                        "结束日期",
                        "查询条件",
                        DateTime.Now,
                        null,
                        true)
                    );
                //汇总方式
                report.AddFilter(new DefineReportParam(
                        EnumDefineParam.数组,
                        "filter_attr",
                        "汇总方式",
                        "默认",
                        "日期汇总方式",
                        get_filter_dtype(),
                        true)
                    );

            }
            // This must stay equal to the name of the method that returns the data.
            report.report_query = "Query";
            // The whole report description, with its filters and power, is serialized to JSON and
            // sent in Data.
            result.Data = JsonHelper.ModelToJson(report);
            return result;
        }
        /// <summary>
        /// Builds the column layout for every grouping mode except the 日结单 modes, which use
        /// GetKontsFilter2. It reads filter_attr and the date filters, so it only makes sense while
        /// a query request is being handled. Column keys must match the names of the columns that
        /// the SQL from Query returns.
        /// </summary>
        CustomReportFieldsArray get_report_fields() //设置字段显示 field解释：code字段名（数据库字段） name是显示名（可以用|分级显示) width宽度  enable是否显示
        {

            CustomReportFieldsArray retArray = new CustomReportFieldsArray();
            // Mall users and other users take different column sets for the same grouping value.
            bool daySmType = self.Params.UserType == EnumUserType.商场端;
            retArray.AddRange(new CustomReportFields[]
            {
                new CustomReportFields("xuhao", "序号", 55, EnumFieldSummany.不合计),
            });
            // A row has no single sale date only when the report is grouped by depot alone, so
            // sure_date is left out in that mode.
            if (Get("filter_attr").Value != "店铺汇总方式")
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("sure_date", "销售日期", 80, EnumFieldSummany.分组),
                });
            }
            // Depot columns appear for non-mall 日期+店铺 grouping or for any 店铺汇总方式 request;
            // get_filter_dtype offers 店铺汇总方式 only to non-mall users.
            if ((!daySmType && Get("filter_attr").Value == "日期+店铺汇总方式") || Get("filter_attr").Value == "店铺汇总方式")
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("depotid", "店铺编号", 80, EnumFieldSummany.不合计),
                    new CustomReportFields("depotname", "店铺名称", 80, EnumFieldSummany.分组),
                });
            }
            else if (!daySmType && Get("filter_attr").Value == "日期+单号汇总方式")
            {
                // Non-mall bill-level mode adds one column per document: creation date, document
                // code, depot, member card and quantity totals.
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("cr_date", "制单日期", 140, EnumFieldSummany.不合计),
                    new CustomReportFields("code", "单据编号", 166, EnumFieldSummany.不合计),
                    new CustomReportFields("depotid", "店铺编号", 88, EnumFieldSummany.不合计),
                    new CustomReportFields("depotname", "店铺名称", 80, EnumFieldSummany.不合计),
                    new CustomReportFields("vipcode", "会员卡号", 100, EnumFieldSummany.不合计),
                    new CustomReportFields("xsnums", "销售数量", 80, EnumFieldSummany.合计),
                    new CustomReportFields("zpnums", "赠送数量", 80, EnumFieldSummany.合计),
                    new CustomReportFields("thnums", "退货数量", 80, EnumFieldSummany.合计),
                    new CustomReportFields("znums", "总数量", 80, EnumFieldSummany.合计),
                });
            }
            else if (daySmType && Get("filter_attr").Value == "日期+单号汇总方式")
            {
                // Mall bill-level mode adds only the document code, because a mall user is tied to
                // one depot.
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("code", "单据编号", 166, EnumFieldSummany.不合计),
                });
            }
            // Loads the payment methods found in the current date range through a separate
            // database call. Each method's name becomes a field key as-is, under the 销售收款方式 header
            // group.
            DbArray array = GetRetailSkfsType();
            foreach (var item in array)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields(item.GetString("name"), "销售收款方式|"+item.GetString("name"), 80, EnumFieldSummany.合计),
                });
            }
            // These fixed totals are added after the per-method columns, so the subtotal sits at
            // the end of that group.
            retArray.AddRange(new CustomReportFields[]
            {
                new CustomReportFields("skfs_xj_money", "销售收款方式|小计", 80, EnumFieldSummany.合计),
                new CustomReportFields("sx_money", "销售信息|实销金额", 80, EnumFieldSummany.合计),
                new CustomReportFields("js_money", "销售信息|结算金额", 80, EnumFieldSummany.合计),
            });
            // In bill mode the only note column is this top-level "comment". In all other modes
            // the same key is added inside the 日结信息 group below; the two conditions exclude each
            // other, so the key appears only once.
            if (Get("filter_attr").Value == "日期+单号汇总方式")
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("comment", "备注", 160, EnumFieldSummany.不合计)
                });
            }
            // Every mode except bill mode adds the day-settlement group. The kont_ prefix keeps
            // these keys apart from the sales columns that use the same method name: with methods
            // A and B the sales keys are A and B, and the settlement keys are kont_A and kont_B.
            if (self.Get("filter_attr").Value != "日期+单号汇总方式")
            {
                foreach (var item in array)
                {
                    retArray.AddRange(new CustomReportFields[]
                    {
                    new CustomReportFields("kont_"+item.GetString("name"), "日结信息|收款方式|"+item.GetString("name"), 80, EnumFieldSummany.合计),
                    });
                }
                retArray.AddRange(new CustomReportFields[]
                            {
                                new CustomReportFields("kont_xj_sums", "日结信息|收款方式|小计", 80, EnumFieldSummany.合计),
                                new CustomReportFields("st_customer_count", "日结信息|试穿记录|客流量", 80, EnumFieldSummany.合计),
                                new CustomReportFields("st_tryon_nums", "日结信息|试穿记录|帮穿人数", 80, EnumFieldSummany.合计),
                                new CustomReportFields("st_tryon_h_nums", "日结信息|试穿记录|帮试穿人数", 80, EnumFieldSummany.合计),
                                new CustomReportFields("comment", "日结信息|试穿记录|备注", 80, EnumFieldSummany.不合计),
                                new CustomReportFields("st_xj_price", "日结信息|现金存行|存现金", 80, EnumFieldSummany.合计),
                                new CustomReportFields("st_market_sums", "日结信息|现金存行|商场系统金额", 80, EnumFieldSummany.合计),
                            new CustomReportFields("xj_comment", "日结信息|现金存行|备注", 80, EnumFieldSummany.不合计),
                        new CustomReportFields("st_cz_xj", "日结信息|充值金额|现金充值", 80, EnumFieldSummany.合计),
                        new CustomReportFields("st_cz_sk", "日结信息|充值金额|刷卡充值", 80, EnumFieldSummany.合计),
                        new CustomReportFields("st_cz_wx", "日结信息|充值金额|扫码充值", 80, EnumFieldSummany.合计),
                        });
            }
            // Example for a non-mall request with 日期汇总方式 and methods A and B: xuhao, sure_date, A,
            // B, skfs_xj_money, sx_money, js_money, kont_A, kont_B, kont_xj_sums, then the fixed
            // settlement columns.
            return retArray;
        }

        /// <summary>
        /// Builds a day-settlement layout with three column blocks per payment method: sales amount
        /// (prefix x), actual amount (prefix c) and difference (prefix xc). Each block is followed
        /// by a total. The totals are always added, even when payway is empty.
        /// </summary>
        public CustomReportFieldsArray GetKontsFilter(DbArray payway) //设置字段显示 field解释：code字段名（数据库字段） name是显示名（可以用|分级显示) width宽度  enable是否显示  Width: 80,
        {
            bool DayStype = self.Params.UserType == EnumUserType.商场端;
            CustomReportFieldsArray retArray = new CustomReportFieldsArray();
            retArray.AddRange(new CustomReportFields[]
            {
                new CustomReportFields("xuhao", "序号", 55, EnumFieldSummany.不合计),
                new CustomReportFields("dateday", "销售日期", 80, EnumFieldSummany.不合计),
            });
            // Settlement party and depot identity columns are shown only to non-mall users.
            if (!DayStype)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("merchant_code", "结算方编码", 80, EnumFieldSummany.不合计),
                    new CustomReportFields("merchant_name", "结算方名称", 80, EnumFieldSummany.不合计),
                    new CustomReportFields("depotid", "店铺编码", 80, EnumFieldSummany.不合计),
                    new CustomReportFields("s_name", "店铺名称", 80, EnumFieldSummany.不合计),
                });
            }

            // Fixed settlement columns come before the dynamic payment blocks in this layout,
            // unlike in GetKontsFilter2, where they come last.
            retArray.AddRange(new CustomReportFields[]
            {
                new CustomReportFields("sure_date", "日结信息|日结日期", 80, EnumFieldSummany.不合计),
                new CustomReportFields("code", "日结信息|单据编号", 180, EnumFieldSummany.不合计),
                new CustomReportFields("st_xj_price", "日结信息|现金存行|存现金", 80, EnumFieldSummany.合计),
                new CustomReportFields("st_market_sums", "日结信息|现金存行|商场系统金额", 80, EnumFieldSummany.合计),

                new CustomReportFields("xj_comment", "日结信息|现金存行|备注", 100, EnumFieldSummany.不合计),
                new CustomReportFields("st_cz_xj", "日结信息|充值金额|现金充值", 80, EnumFieldSummany.合计),
                new CustomReportFields("st_cz_sk", "日结信息|充值金额|刷卡充值", 80, EnumFieldSummany.合计),
                new CustomReportFields("st_cz_wx", "日结信息|充值金额|扫码充值", 80, EnumFieldSummany.合计),
                new CustomReportFields("skfs_comment", "日结信息|收款信息|备注", 100, EnumFieldSummany.不合计),
                
            });
            // With payway names A and B this adds xA and xB under the 销售金额 header.
            for (int t = 0; t < payway.Count; t++)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("x"+payway[t].GetString("name"), "销售金额|"+payway[t].GetString("name"), 80, EnumFieldSummany.合计), 
                });
            }
            // sys_sums closes the sales-amount block.
            retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("sys_sums", "销售金额|合计", 80, EnumFieldSummany.合计),
                });
            // Actual-amount block: keys cA and cB for the same example.
            for (int t = 0; t < payway.Count; t++)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("c"+payway[t].GetString("name"), "实际金额|"+payway[t].GetString("name"), 80, EnumFieldSummany.合计), 
                });
            }
            // sure_sums closes the actual-amount block.
            retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("sure_sums", "实际金额|合计", 80, EnumFieldSummany.合计),
                });
            // Difference block: keys xcA and xcB, with xc_sums appended after.
            for (int t = 0; t < payway.Count; t++)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("xc"+payway[t].GetString("name"), "差额|"+payway[t].GetString("name"), 80, EnumFieldSummany.合计), 
                });
            }
            // Last column in this layout.
            retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("xc_sums", "差额|合计", 80, EnumFieldSummany.合计),
                    
                });
            return retArray;
        }

        /// <summary>
        /// Builds the columns for the 日结单 grouping modes, which Query calls with the same
        /// payment-way and brand arrays it passes to GetDepotDateKonts. Keeping the same arrays
        /// keeps the column keys and the SQL columns in step. Payment and brand groups follow the
        /// same pattern: per-name sales, actual and difference columns, with totals only when the
        /// list is not empty.
        /// </summary>
        public CustomReportFieldsArray GetKontsFilter2(DbArray skfs, DbArray brand) //设置字段显示 field解释：code字段名（数据库字段） name是显示名（可以用|分级显示) width宽度  enable是否显示  Width: 80,
        {
            bool DayStype = self.Params.UserType == EnumUserType.商场端;
            CustomReportFieldsArray retArray = new CustomReportFieldsArray();

            // Non-mall users also see depot master data such as opening date, area, base deduction
            // rate and counter type.
            if (!DayStype)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("merchant_code", "结算方编码", 80, EnumFieldSummany.不合计),
                    new CustomReportFields("merchant_name", "结算方名称", 80, EnumFieldSummany.不合计),
                    new CustomReportFields("depotid", "店铺编码", 80, EnumFieldSummany.不合计),
                    new CustomReportFields("s_name", "店铺名称", 80, EnumFieldSummany.不合计),
                    new CustomReportFields("st_sale_begdate", "开业日期", 80, EnumFieldSummany.不合计),
                    new CustomReportFields("st_proportion", "面积", 80, EnumFieldSummany.不合计),
                    new CustomReportFields("st_shop_scale", "商场基本扣点", 80, EnumFieldSummany.不合计),
                    new CustomReportFields("st_container_type", "货柜类别", 75, EnumFieldSummany.不合计),
                });

            }
            // dateday is placed after the depot columns and before the dynamic groups.
            retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("dateday", "销售日期", 80, EnumFieldSummany.不合计),
                });
            // With skfs names A and B this block yields skfs_xA and skfs_xB. Then come
            // skfs_sys_sums, skfs_cA, skfs_cB, skfs_sure_sums, skfs_xcA, skfs_xcB and
            // skfs_xc_sums.
            for (int t = 0; t < skfs.Count; t++)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("skfs_x"+skfs[t].GetString("name"), "收款方式|销售金额|"+skfs[t].GetString("name"), 80, EnumFieldSummany.合计), 
                });
            }
            // With an empty skfs list no total column is added, so the group holds only the note
            // column added after it.
            if (skfs.Count != 0)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("skfs_sys_sums", "收款方式|销售金额|合计", 80, EnumFieldSummany.合计),
                });
            }
            for (int t = 0; t < skfs.Count; t++)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("skfs_c"+skfs[t].GetString("name"), "收款方式|实际金额|"+skfs[t].GetString("name"), 80, EnumFieldSummany.合计), 
                });
            }
            if (skfs.Count != 0)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("skfs_sure_sums", "收款方式|实际金额|合计", 80, EnumFieldSummany.合计),
                });
            }
            for (int t = 0; t < skfs.Count; t++)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("skfs_xc"+skfs[t].GetString("name"), "收款方式|差额|"+skfs[t].GetString("name"), 80, EnumFieldSummany.合计), 
                });
            }
            if (skfs.Count != 0)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("skfs_xc_sums", "收款方式|差额|合计", 80, EnumFieldSummany.合计),
                });
            }
            // The payment note column is added even when skfs is empty.
            retArray.AddRange(new CustomReportFields[]
            {
                new CustomReportFields("skfs_comment", "收款方式|备注", 100, EnumFieldSummany.不合计),
            });
            // Brand columns repeat the payment pattern with the brand_ prefix, so a brand and a
            // payment method with the same name still get different keys.
            for (int t = 0; t < brand.Count; t++)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("brand_x"+brand[t].GetString("name"), "品牌销售统计|销售金额|"+brand[t].GetString("name"), 80, EnumFieldSummany.合计), 
                });
            }
            // Like the payment totals, brand totals are added only when at least one brand exists.
            if (brand.Count != 0)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("brand_sys_sums", "品牌销售统计|销售金额|合计", 80, EnumFieldSummany.合计),
                });
            }
            for (int t = 0; t < brand.Count; t++)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("brand_c"+brand[t].GetString("name"), "品牌销售统计|实际金额|"+brand[t].GetString("name"), 80, EnumFieldSummany.合计), 
                });
            }
            if (brand.Count != 0)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("brand_sure_sums", "品牌销售统计|实际金额|合计", 80, EnumFieldSummany.合计),
                });
            }
            for (int t = 0; t < brand.Count; t++)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("brand_xc"+brand[t].GetString("name"), "品牌销售统计|差额|"+brand[t].GetString("name"), 80, EnumFieldSummany.合计), 
                });
            }
            if (brand.Count != 0)
            {
                retArray.AddRange(new CustomReportFields[]
                {
                    new CustomReportFields("brand_xc_sums", "品牌销售统计|差额|合计", 80, EnumFieldSummany.合计),
                });
            }
            // The brand note column is always present.
            retArray.AddRange(new CustomReportFields[]
            {
                new CustomReportFields("brand_comment", "品牌销售统计|备注", 100, EnumFieldSummany.不合计),
            });

            // The fixed day-settlement columns close the layout. This set adds received cash,
            // running cash balance, actual total and difference beyond what get_report_fields
            // shows.
            retArray.AddRange(new CustomReportFields[]
            {

                new CustomReportFields("sure_date", "日结信息|日结日期", 80, EnumFieldSummany.不合计),
                new CustomReportFields("code", "日结信息|单据编号", 180, EnumFieldSummany.不合计),
                new CustomReportFields("st_ss_xj", "日结信息|现金存行|实收现金",100, EnumFieldSummany.合计),
                new CustomReportFields("st_xj_price", "日结信息|现金存行|存现金", 80, EnumFieldSummany.合计),
                new CustomReportFields("st_leji_price", "日结信息|现金存行|现金累计余额", 100, EnumFieldSummany.合计),
                new CustomReportFields("st_market_sums", "日结信息|现金存行|商场系统金额", 100, EnumFieldSummany.合计),
                new CustomReportFields("st_sj_sums", "日结信息|现金存行|实际金额合计", 100, EnumFieldSummany.合计),
                new CustomReportFields("st_sj_cysums", "日结信息|现金存行|差额", 100, EnumFieldSummany.合计),
                new CustomReportFields("xj_comment", "日结信息|现金存行|备注", 80, EnumFieldSummany.不合计),
                new CustomReportFields("st_cz_xj", "日结信息|充值金额|现金充值", 80, EnumFieldSummany.合计),
                new CustomReportFields("st_cz_sk", "日结信息|充值金额|刷卡充值", 80, EnumFieldSummany.合计),
                new CustomReportFields("st_cz_wx", "日结信息|充值金额|扫码充值", 80, EnumFieldSummany.合计),

            });


            return retArray;
        }



        /// <summary>
        /// 汇总方式
        /// </summary>
        /// <returns></returns>
        public DbArray get_filter_dtype()
        {//日期汇总方式、店铺汇总方式、日期+店铺汇总方式、日期+单号汇总方式
            // Each option is a DbObject with its text under "value"; the text is the filter value
            // that Query later compares.
            DbArray array = new DbArray();
            bool DayStype = self.Params.UserType == EnumUserType.商场端;
            // Mall users get three options, which include 日期+日结单汇总方式. Other users get five, which
            // include 日期+店铺+日结单汇总方式; both of these route to the settlement layout in Query.
            if (DayStype)
            {
                array.Add(new DbObject("value", "日期汇总方式"));
                array.Add(new DbObject("value", "日期+单号汇总方式"));
                array.Add(new DbObject("value", "日期+日结单汇总方式"));
            }
            else
            {
                array.Add(new DbObject("value", "日期汇总方式"));
                array.Add(new DbObject("value", "店铺汇总方式"));
                array.Add(new DbObject("value", "日期+店铺汇总方式"));
                array.Add(new DbObject("value", "日期+单号汇总方式"));
                array.Add(new DbObject("value", "日期+店铺+日结单汇总方式"));
            }
            return array;
        }
        #endregion

        #region 获取数据
        /// <summary>
        /// Picks a data-access call from the user type and filter_attr. It puts "select * from "
        /// plus the returned text into Data, the serialized column layout into MessageInfo and the
        /// key column "xuhao" into Value.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            // The DbReport is disposed when the block ends. get_report_fields opens a second one
            // through GetRetailSkfsType while this one is still open.
            using (DbReport report = self.GetDbReport())
            {
                #region 常量设置
                DARetailSkfsReport dal = new DARetailSkfsReport();
                // The filter values are passed to the data layer exactly as received, with no
                // parsing here.
                var begDate = self.Get("filter_begdate").Value;
                var endDate = self.Get("filter_enddate").Value;
                bool DayStype = self.Params.UserType == EnumUserType.商场端;
                #endregion
                // The checks are separate ifs on the same value, so at most one matches. If
                // filter_attr matches none of them, result is returned without Data or
                // MessageInfo.
                if (DayStype)
                {
                    if (Get("filter_attr").Value == "日期汇总方式")
                    {
                        // Only this mall call passes self.Depot_Id explicitly; the other calls get
                        // the user context only through Params.
                        result.Data = "select * from " + dal.GetRetailSkfs(report, self.Depot_Id, begDate, endDate, Params);
                        result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                        result.Value = "xuhao";
                    }
                    // Mall and non-mall bill modes call the same GetRetailSkfsByBill; only the
                    // columns from get_report_fields differ.
                    if (Get("filter_attr").Value == "日期+单号汇总方式")
                    {
                        result.Data = "select * from " + dal.GetRetailSkfsByBill(report, begDate, endDate, Params);
                        result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                        result.Value = "xuhao";
                    }
                    if (Get("filter_attr").Value == "日期+日结单汇总方式")
                    {
                        // Payment ways and brands are loaded once and used for both the SQL and
                        // the column layout, so both name the same dynamic columns.
                        DbArray paywayArray = dal.GetPayWay(report, self.Params);
                        DbArray brandArray = dal.GetPayBrand(report, self.Params);
                        // GetDepotDateKonts receives no date arguments here, unlike the other
                        // calls.
                        result.Data = "select * from " + dal.GetDepotDateKonts(report, self.Params, paywayArray, brandArray);
                        result.MessageInfo = JsonHelper.ModelToJson(GetKontsFilter2(paywayArray, brandArray));
                        result.Value = "xuhao";
                    }

                }
                // Non-mall branch: five modes, each with its own data-access method except bill
                // mode, which shares the mall call.
                if (!DayStype)
                {
                    if (Get("filter_attr").Value == "日期汇总方式")
                    {
                        // Grouping by date only, for all permitted depots.
                        result.Data = "select * from " + dal.GetRetailSkfsGeneral(report, begDate, endDate, Params);
                        result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                        result.Value = "xuhao";
                    }
                    if (Get("filter_attr").Value == "日期+店铺汇总方式")
                    {
                        // Grouping by date and depot.
                        result.Data = "select * from " + dal.GetRetailmsGeneral(report, begDate, endDate, Params);
                        result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                        result.Value = "xuhao";
                    }
                    if (Get("filter_attr").Value == "店铺汇总方式")
                    {
                        // Grouping by depot only; get_report_fields leaves out sure_date in this
                        // mode.
                        result.Data = "select * from " + dal.GetRetailDptGeneral(report, begDate, endDate, Params);
                        result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                        result.Value = "xuhao";
                    }
                    if (Get("filter_attr").Value == "日期+单号汇总方式")
                    {
                        result.Data = "select * from " + dal.GetRetailSkfsByBill(report, begDate, endDate, Params);
                        result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                        result.Value = "xuhao";
                    }
                    // Uses the same settlement path as the mall 日期+日结单 mode; only
                    // GetKontsFilter2's depot columns differ by user type.
                    if (Get("filter_attr").Value == "日期+店铺+日结单汇总方式")
                    {
                        DbArray paywayArray = dal.GetPayWay(report, self.Params);
                        DbArray brandArray = dal.GetPayBrand(report, self.Params);
                        result.Data = "select * from " + dal.GetDepotDateKonts(report, self.Params, paywayArray, brandArray);
                        result.MessageInfo = JsonHelper.ModelToJson(GetKontsFilter2(paywayArray, brandArray));
                        result.Value = "xuhao";
                    }
                }

            }
            // Result holds only what the matched mode set.
            return result;
        }

        /// <summary>
        /// Returns the payment methods used in the current date range; get_report_fields turns them
        /// into columns. The filter fragment is built here and passed into the data layer.
        /// </summary>
        DbArray GetRetailSkfsType()
        {
            bool DayStype = self.Params.UserType == EnumUserType.商场端;
            string where = "";
            // The fragment starts with " and ", so it is appended to an existing condition, and it
            // refers to a row alias r. Non-mall users are limited to depots listed in a #dpt
            // table. Mall users are limited to their own depot id, with single quotes doubled so
            // the id stays inside the SQL string literal; a null id becomes an empty string.
            if (!DayStype)
            {
                where = " and EXISTS ( SELECT 1 FROM #dpt dpt WHERE dpt.id = r.depot_id ) ";
            }
            else
            {
                where = " and  r.depot_id= '" + (self.Depot_Id ?? "").Replace("'", "''") + "' ";
            }
            // Opens its own DbReport, which is disposed when the result has been returned.
            using (DbReport report = self.GetDbReport())
            {
                #region 常量设置
                DARetailSkfsReport dal = new DARetailSkfsReport();
                var begDate = self.Get("filter_begdate").Value;
                var endDate = self.Get("filter_enddate").Value;
                #endregion
                // The date filters are read again here rather than passed in, so they come from
                // the same request values that Query uses.
                return dal.GetSkfsType(report, where, begDate, endDate, Params);
            }
        }
        #endregion
    }
}
