/*
 * Builds a member recharge record report in three layouts, chosen by the filter_summary value.
 * GetReport describes the report to the caller: the store permission, the filters, and the name of
 * the query method, all serialized to JSON. Query then picks a layout from filter_summary and
 * fills the result with three things: a SQL text from DAVipRechargeRecordReport, the matching
 * column layout from get_report_fields, and the name of the sequence column. The three option
 * strings listed in get_filter_dtype are compared verbatim in get_report_fields and Query, so all
 * three places must stay identical.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("查询会员充值记录")]
    public class BLVipRechargeRecordReport : BaseBusiness
    {
        [ApiAttr("report.define.viprecharge.record.get", "注册查询会员充值记录报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();

            // The registration object is filled in steps (permission, filters, query name) and
            // only serialized at the end, so every setting must be made before the JsonHelper
            // call.
            DefineReportRegister open_define_report = new DefineReportRegister();
            open_define_report.report_type = EnumDefineReport.QueryReceivables;

            //总部账号不授权
            if (this.self.Params.UserType != EnumUserType.Headquarters)
            {
                //授权店铺权限
                open_define_report.AddPower(EnumDefinePower.Depot);
            }

            //过滤条件
            open_define_report.AddFilter(new DefineReportParam[]
           
           {//开始日期 
            new DefineReportParam(EnumDefineParam.Date,"filter_begdate","开始日期","查询条件",DateTime.Now.ToString("yyyy-MM-01")),
            //结束日期
            new DefineReportParam(EnumDefineParam.Date,"filter_enddate","结束日期","查询条件",DateTime.Now),
            //卡号/手机号码
            new DefineReportParam(EnumDefineParam.Input,"filter_text","卡号/手机号码","查询条件"),
            //汇总方式
            new DefineReportParam(EnumDefineParam.Combotree,"filter_summary","汇总方式","默认","按卡号汇总",get_filter_dtype()),
            //只查本店会员
            new DefineReportParam(EnumDefineParam.CheckBox,"filter_attr5","只查本店会员","默认", true)
                         
           });

            // Holds the same text as the name of the Query method below; renaming either one means
            // changing the other as well.
            open_define_report.report_query = "Query";
            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(open_define_report);
            return result;
        }

        /// <summary>
        /// Supplies the choices for the filter_summary combotree as DbObjects keyed "value". The
        /// default "按卡号汇总" given in GetReport is the first entry here.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray return_value = new DbArray();

            // Each string here is matched exactly by the if-tests in get_report_fields and Query.
            // If an option matches none of them, the report has no columns and no data.
            return_value.Add(new DbObject("value", "按卡号汇总"));
            return_value.Add(new DbObject("value", "按日结单汇总"));
            return_value.Add(new DbObject("value", "按店铺+日期汇总"));

            return return_value;
        }

        /// <summary>
        /// 报表字段结构(通过BLPublicReportRisesFields定义的自动横拓字段方法，将横纵的字段合并)
        /// </summary> 
        /// <param name="rises_arr">横拓字段数据</param>
        /// <returns></returns>
        CustomReportFieldsArray get_report_fields(DbArray rises_arr)
        {
            // If filter_summary matches none of the three options, the empty array is returned
            // unchanged.
            CustomReportFieldsArray result = new CustomReportFieldsArray();
           
            //汇总方式
            if (this.self.Get("filter_summary").Value == "按卡号汇总")
            { 
                // The sequence column uses EnumFieldSummany.Not and carries "合计" as its label
                // text. Columns marked Sum are the totalled amounts, and columns marked OtherAll
                // are not totalled.
                result.AddRange(new CustomReportFields[]{//序号
                    new CustomReportFields("system_xuhao", "序号", 80,EnumFieldSummany.Not,"合计"),
                    //卡类型
                    new CustomReportFields("viptype_name", "卡类型", 100,EnumFieldSummany.OtherAll),
                    //卡号
                    new CustomReportFields("vipcode", "卡号", 100,EnumFieldSummany.OtherAll),
                    //姓名
                    new CustomReportFields("vipname", "姓名", 100,EnumFieldSummany.OtherAll),
                    //电话
                    new CustomReportFields("mobtel", "电话", 100,EnumFieldSummany.OtherAll),

                    //充值店铺
                    new CustomReportFields("depot_name", "充值店铺", 100,EnumFieldSummany.OtherAll),
                    //充值日期
                    new CustomReportFields("sure_date", "充值日期", 140,EnumFieldSummany.OtherAll ),
                    //充值类型
                    new CustomReportFields("selltype", "充值类型", 100,EnumFieldSummany.OtherAll),
                    //充值金额
                    new CustomReportFields("balance", "充值金额", 100,EnumFieldSummany.Sum ),
                    //赠送金额
                    new CustomReportFields("waysums", "赠送金额", 100,EnumFieldSummany.Sum),
                    //单号
                    new CustomReportFields("code", "单号", 170,EnumFieldSummany.OtherAll )}
                    );

                //横拓收款方式
                BLPublicReportRisesFields br = new BLPublicReportRisesFields();
                // This call sits between the two AddRange calls. Any payment-method columns it
                // adds from rises_arr therefore come after the code column and before emp_name and
                // comment.
                br.SingleRisesFields(result, rises_arr, "col_field", "收款方式", "skfs_name", false, "skfs_total", 75, EnumFieldSummany.Sum);

                result.AddRange(new CustomReportFields[]{//营业员
                    new CustomReportFields("emp_name", "营业员", 130),
                    //备注
                    new CustomReportFields("comment", "备注", 270)}
                    );
            }
            //汇总方式
            if (this.self.Get("filter_summary").Value == "按日结单汇总")
            {
                // This layout has fixed payment columns (cash, card, scan-code) and ignores
                // rises_arr. That is why Query passes null for it.
                result.AddRange(new CustomReportFields[]{//序号
                    new CustomReportFields("system_xuhao", "序号", 50,EnumFieldSummany.Not,"合计"),
                    //店铺编号
                    new CustomReportFields("depotid", "店铺编号", 100,EnumFieldSummany.OtherAll ),
                    //充值店铺
                    new CustomReportFields("depot_name", "充值店铺", 110),
                    //充值日期
                    new CustomReportFields("cr_date", "充值日期", 90),
                    //充值金额-现金
                    new CustomReportFields("st_cz_xj", "充值金额|现金", 88,EnumFieldSummany.Sum),
                    //充值金额-刷卡
                    new CustomReportFields("st_cz_sk", "充值金额|刷卡", 88,EnumFieldSummany.Sum),
                    //充值金额-扫码充值
                    new CustomReportFields("st_cz_wx", "充值金额|扫码充值", 88,EnumFieldSummany.Sum),
                    //小计
                    new CustomReportFields("xiaoji", "小计", 88,EnumFieldSummany.Sum)}
                    );
            }
             //汇总方式
            if (this.self.Get("filter_summary").Value == "按店铺+日期汇总")
            {
                // This layout names its sequence column "xuhao" rather than "system_xuhao". Query
                // sets result.Value to match.
                result.AddRange(new CustomReportFields[]{//序号
                    new CustomReportFields("xuhao", "序号", 80,EnumFieldSummany.Not,"合计"),
                    //充值店铺编号
                    new CustomReportFields("depotid", "店铺编号", 100,EnumFieldSummany.OtherAll ),
                    //充值店铺名称
                    new CustomReportFields("s_name", "店铺名称", 100,EnumFieldSummany.OtherAll),
                    //充值日期
                    new CustomReportFields("sure_date", "日期", 100,EnumFieldSummany.OtherAll ),
                    //充值金额
                    new CustomReportFields("balance", "充值金额", 100,EnumFieldSummany.Sum )}
                    );
            }

            return result;
        }
        /// <summary>
        /// 查询
        /// </summary> 
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();


            // Every DA call below shares this one DbReport, which is disposed when the block ends.
            // The string returned at 161 is passed back into later calls on the same connection.
            using (DbReport c = this.self.GetDbReport())
            {
                DAVipRechargeRecordReport dal = new DAVipRechargeRecordReport();

                //条件--按卡号汇总
                if (this.self.Get("filter_summary").Value == "按卡号汇总")
                {
                    // Feeds QueryColumn and QueryData_Pivot. The column list, the column count and
                    // the pivot query are all derived from this first result.
                    string str_tmp_recharge = dal.GetVipRechargeRecord(c, this.self.Params);
                    string str_col = dal.QueryColumn(c, str_tmp_recharge);
                    int col_number = dal.QueryColumnNumber(c, str_col);

                    // A count of zero throws a ResultException with a message instead of returning
                    // an empty report. With three payment methods, for example, col_number is 3,
                    // and 3 is passed to QueryData_Pivot.
                    if (col_number > 0)
                    {
                        DbArray dt_col = dal.QueryColumnData(c, str_col);
                        // MessageInfo carries the column layout as JSON and Data carries SQL text.
                        // Both must describe the same columns, so the layout is built from the
                        // same str_col that drives the pivot.
                        result.MessageInfo = JsonHelper.ModelToJson<CustomReportFieldsArray>(get_report_fields(dt_col));
                        // The pivot SQL is wrapped as a derived table aliased tb, so Data is
                        // always a complete select statement.
                        result.Data = "select * from " + dal.QueryData_Pivot(c, str_tmp_recharge, str_col, col_number, this.self.Params) + " AS tb";
                        result.Value = "system_xuhao";
                    }
                    else
                    {
                        throw new ResultException("没有销售数据！");
                    }
                }
                //条件--按日结单汇总
                if (this.self.Get("filter_summary").Value == "按日结单汇总")
                {
                    result.Data = "select * from " + dal.GetDepotKontRechargeRecord(c, this.self.Params);
                    // These two layouts take no dynamic columns, so get_report_fields receives
                    // null and only the fixed columns are returned.
                    result.MessageInfo = JsonHelper.ModelToJson<CustomReportFieldsArray>(get_report_fields(null));
                    result.Value = "system_xuhao";
                }
                //条件--按店铺+日期汇总
                if (this.self.Get("filter_summary").Value == "按店铺+日期汇总")
                {
                    result.Data = "select * from " + dal.GetDepotDateRechargeRecord(c,  this.self.Params);
                    result.MessageInfo = JsonHelper.ModelToJson<CustomReportFieldsArray>(get_report_fields(null));
                    result.Value = "xuhao";
                }
            }

            // If filter_summary matched no branch, the result is returned with Data, MessageInfo
            // and Value left unset.
            return result;
        }

    }
}
