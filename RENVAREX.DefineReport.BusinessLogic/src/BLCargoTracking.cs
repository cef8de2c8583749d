/*
 * Defines a transfer-tracking report whose columns and SQL depend on a chosen summary mode.
 * GetReport returns a serialized DefineReportRegister with the Export and Report powers, a start
 * and end date, and a Choose filter whose options come from get_filter_dtype; it names Query as
 * the data method. Query compares the chosen filter_dtype text with the four option strings. On a
 * match, it pairs one of the four field lists with one of four DACargoTracking builders. The
 * option strings are the only link between the filter and the branches, so they have to stay
 * identical in both places.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cloud.Public;
using Cloud.Public.Entity;

using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("调拨跟踪报表")]
    public class BLCargoTracking : BaseBusiness
    {
        [ApiAttr("report.fixedtype.CargoTracking.get", "调拨跟踪报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister register = new DefineReportRegister();
            register.report_type = EnumDefineReport.BaseTag;
            register.AddPower(EnumDefinePower.Export);
            register.AddPower(EnumDefinePower.Report);
            // The start date defaults to the first day of the current month by fixing the day part
            // to 01. The end date is given the current DateTime value itself rather than a
            // formatted string. The Choose filter defaults to the first option of
            // get_filter_dtype, so a request left at the default takes the first branch in Query.
            register.AddFilter(new DefineReportParam[] {
            new DefineReportParam(EnumDefineParam.DateTime, "filter_begdate", "开始日期", @"查询条件", System.DateTime.Now.ToString("yyyy-MM-01")),
            new DefineReportParam(EnumDefineParam.DateTime, "filter_enddate","结束日期", @"查询条件", System.DateTime.Now),
            new DefineReportParam(EnumDefineParam.Choose, "filter_dtype","汇总方式", @"查询条件", "按收货地通知单查询", get_filter_dtype())

            });
            // Matches the name of the Query method of this class.
            register.report_query = "Query";
            result.Data = JsonHelper.ModelToJson(register);

            return result; ;
        }

        /// <summary>
        /// Columns for the receiving-side mode. After the notice header columns, the receiving
        /// settlement party and location come before the sending ones, followed by the notice and
        /// transfer quantities, the transfer document number, the posting dates and a comment. The
        /// four quantity columns carry "SUM" as their sixth argument, which every other column
        /// leaves empty.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new CloudFieldEntity[] {
            new CloudFieldEntity(100001, "xhao","序号",30,"","",true),
            new CloudFieldEntity(100002, "d_type","通知类型",90,"","",true),
            new CloudFieldEntity(100003, "salestype","销售类型",90,"","",true),
            new CloudFieldEntity(100004, "ov_sure","结案类型",80,"","",true),
            new CloudFieldEntity(1000024, "selltype","单据类型",80,"","",true),
            new CloudFieldEntity(100005, "plan_id","通知单号",160,"","",true),
            new CloudFieldEntity(100006, "get_merchantid","收货地结算方编号",100,"","",true),
            new CloudFieldEntity(100007, "get_mercants_name","收货地结算方名称",100,"","",true),
            new CloudFieldEntity(100008, "get_depot_id","收货地编号",100,"","",true),
            new CloudFieldEntity(100009, "get_depots_name","收货地名称",100,"","",true),
            new CloudFieldEntity(100010, "set_merchantid","发货地结算方编号",100,"","",true),
            new CloudFieldEntity(100011, "set_mercants_name","发货地结算方名称",100,"","",true),
            new CloudFieldEntity(100012, "set_depot_id","发货地编号",80,"","",true),
            new CloudFieldEntity(100013, "set_depots_name","发货地名称",80,"","",true),
            new CloudFieldEntity(100014, "plan_sure_date","通知单登账时间",100,"","",true),
            new CloudFieldEntity(100015, "plan_sure_name","通知单登入人",80,"","",true),
            new CloudFieldEntity(100016, "plan_znums","通知数量",80,"","SUM",true),
            new CloudFieldEntity(100017, "setznums","调拨发货单数量",100,"","SUM",true),
            new CloudFieldEntity(100018, "cyznums","通知发货差异",100,"","SUM",true),
            new CloudFieldEntity(100019, "getznums","调拨收货单数量",100,"","SUM",true),
            new CloudFieldEntity(100020, "move_id","调拨发货单号",160,"","",true),
            new CloudFieldEntity(100021, "setsure_date","调拨发货登账日期",100,"","",true),
            new CloudFieldEntity(100022, "getsure_date","调拨收货登账日期",100,"","",true),
            new CloudFieldEntity(100023, "comment","备注",200,"","",true)
            });
            return fields;
        }

        /// <summary>
        /// Same columns and widths as get_report_fields, except that the sending-side settlement
        /// party and location columns come before the receiving-side ones. The ids are renumbered
        /// to follow that new order, so set_merchantid now takes 100006.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields2()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new CloudFieldEntity[] {
            new CloudFieldEntity(100001, "xhao","序号",30,"","",true),
            new CloudFieldEntity(100002, "d_type","通知类型",90,"","",true),
            new CloudFieldEntity(100003, "salestype","销售类型",90,"","",true),
            new CloudFieldEntity(100004, "ov_sure","结案类型",80,"","",true),
            new CloudFieldEntity(1000024, "selltype","单据类型",80,"","",true),
            new CloudFieldEntity(100005, "plan_id","通知单号",160,"","",true),
            new CloudFieldEntity(100006, "set_merchantid","发货地结算方编号",100,"","",true),
            new CloudFieldEntity(100007, "set_mercants_name","发货地结算方名称",100,"","",true),
            new CloudFieldEntity(100008, "set_depot_id","发货地编号",80,"","",true),
            new CloudFieldEntity(100009, "set_depots_name","发货地名称",80,"","",true),
            new CloudFieldEntity(100010, "get_merchantid","收货地结算方编号",100,"","",true),
            new CloudFieldEntity(100011, "get_mercants_name","收货地结算方名称",100,"","",true),
            new CloudFieldEntity(100012, "get_depot_id","收货地编号",100,"","",true),
            new CloudFieldEntity(100013, "get_depots_name","收货地名称",100,"","",true),
            new CloudFieldEntity(100014, "plan_sure_date","通知单登账时间",100,"","",true),
            new CloudFieldEntity(100015, "plan_sure_name","通知单登入人",80,"","",true),
            new CloudFieldEntity(100016, "plan_znums","通知数量",80,"","SUM",true),
            new CloudFieldEntity(100017, "setznums","调拨发货单数量",100,"","SUM",true),
            new CloudFieldEntity(100018, "cyznums","通知发货差异",100,"","SUM",true),
            new CloudFieldEntity(100019, "getznums","调拨收货单数量",100,"","SUM",true),
            new CloudFieldEntity(100020, "move_id","调拨发货单号",160,"","",true),
            new CloudFieldEntity(100021, "setsure_date","调拨发货登账日期",100,"","",true),
            new CloudFieldEntity(100022, "getsure_date","调拨收货登账日期",100,"","",true),
            new CloudFieldEntity(100023, "comment","备注",200,"","",true)
            });
            return fields;
        }

        /// <summary>
        /// Extends the receiving-first layout of get_report_fields with style code and name, color
        /// code and name, and size, placed between the notice header and the quantities. It ends
        /// with three price columns: retail, wholesale and key-account. Here the quantity,
        /// document, date and comment columns take ids 100216 to 100223.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields3()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new CloudFieldEntity[] {
            new CloudFieldEntity(100001, "xhao","序号",30,"","",true),
            new CloudFieldEntity(100002, "d_type","通知类型",90,"","",true),
            new CloudFieldEntity(100003, "salestype","销售类型",90,"","",true),
            new CloudFieldEntity(100004, "ov_sure","结案类型",80,"","",true),
            new CloudFieldEntity(1000024, "selltype","单据类型",80,"","",true),
            new CloudFieldEntity(100005, "plan_id","通知单号",160,"","",true),
            new CloudFieldEntity(100006, "get_merchantid","收货地结算方编号",100,"","",true),
            new CloudFieldEntity(100007, "get_mercants_name","收货地结算方名称",100,"","",true),
            new CloudFieldEntity(100008, "get_depot_id","收货地编号",100,"","",true),
            new CloudFieldEntity(100009, "get_depots_name","收货地名称",100,"","",true),
            new CloudFieldEntity(100010, "set_merchantid","发货地结算方编号",100,"","",true),
            new CloudFieldEntity(100011, "set_mercants_name","发货地结算方名称",100,"","",true),
            new CloudFieldEntity(100012, "set_depot_id","发货地编号",80,"","",true),
            new CloudFieldEntity(100013, "set_depots_name","发货地名称",80,"","",true),
            new CloudFieldEntity(100014, "plan_sure_date","通知单登账时间",100,"","",true),
            new CloudFieldEntity(100015, "plan_sure_name","通知单登入人",80,"","",true),

            new CloudFieldEntity(100111, "style_code","款式编码",80,"","",true),
            new CloudFieldEntity(100112, "style_name","款式名称",80,"","",true),

            new CloudFieldEntity(100113, "color_code","颜色编码",80,"","",true),
            new CloudFieldEntity(100114, "color_name","颜色名称",80,"","",true),
            new CloudFieldEntity(100115, "size_code","尺码",80,"","",true),

            new CloudFieldEntity(100216, "plan_znums","通知数量",80,"","SUM",true),
            new CloudFieldEntity(100217, "setznums","调拨发货单数量",100,"","SUM",true),
            new CloudFieldEntity(100218, "cyznums","通知发货差异",100,"","SUM",true),
            new CloudFieldEntity(100219, "getznums","调拨收货单数量",100,"","SUM",true),
            new CloudFieldEntity(100220, "move_id","调拨发货单号",160,"","",true),
            new CloudFieldEntity(100221, "setsure_date","调拨发货登账日期",100,"","",true),
            new CloudFieldEntity(100222, "getsure_date","调拨收货登账日期",100,"","",true),
            new CloudFieldEntity(100223, "comment","备注",200,"","",true),

            new CloudFieldEntity(100115, "style_x_price","零售价",80,"","",true),
            new CloudFieldEntity(100115, "style_px_price","批发价",80,"","",true),
            new CloudFieldEntity(100115, "style_k_price","大客价",80,"","",true)
            });
            return fields;
        }

        /// <summary>
        /// The sending-first counterpart of get_report_fields3. It has the same style, color, size,
        /// quantity and price columns, with the sending settlement party and location ahead of the
        /// receiving ones as in get_report_fields2.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields4()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new CloudFieldEntity[] {
            new CloudFieldEntity(100001, "xhao","序号",30,"","",true),
            new CloudFieldEntity(100002, "d_type","通知类型",90,"","",true),
            new CloudFieldEntity(100003, "salestype","销售类型",90,"","",true),
            new CloudFieldEntity(100004, "ov_sure","结案类型",80,"","",true),
            new CloudFieldEntity(1000024, "selltype","单据类型",80,"","",true),
            new CloudFieldEntity(100005, "plan_id","通知单号",160,"","",true),
            new CloudFieldEntity(100006, "set_merchantid","发货地结算方编号",100,"","",true),
            new CloudFieldEntity(100007, "set_mercants_name","发货地结算方名称",100,"","",true),
            new CloudFieldEntity(100008, "set_depot_id","发货地编号",80,"","",true),
            new CloudFieldEntity(100009, "set_depots_name","发货地名称",80,"","",true),
            new CloudFieldEntity(100010, "get_merchantid","收货地结算方编号",100,"","",true),
            new CloudFieldEntity(100011, "get_mercants_name","收货地结算方名称",100,"","",true),
            new CloudFieldEntity(100012, "get_depot_id","收货地编号",100,"","",true),
            new CloudFieldEntity(100013, "get_depots_name","收货地名称",100,"","",true),
            new CloudFieldEntity(100014, "plan_sure_date","通知单登账时间",100,"","",true),
            new CloudFieldEntity(100015, "plan_sure_name","通知单登入人",80,"","",true),

            new CloudFieldEntity(100111, "style_code","款式编码",80,"","",true),
            new CloudFieldEntity(100112, "style_name","款式名称",80,"","",true),

            new CloudFieldEntity(100113, "color_code","颜色编码",80,"","",true),
            new CloudFieldEntity(100114, "color_name","颜色名称",80,"","",true),
            new CloudFieldEntity(100115, "size_code","尺码",80,"","",true),

            new CloudFieldEntity(100216, "plan_znums","通知数量",80,"","SUM",true),
            new CloudFieldEntity(100217, "setznums","调拨发货单数量",100,"","SUM",true),
            new CloudFieldEntity(100218, "cyznums","通知发货差异",100,"","SUM",true),
            new CloudFieldEntity(100219, "getznums","调拨收货单数量",100,"","SUM",true),
            new CloudFieldEntity(100220, "move_id","调拨发货单号",160,"","",true),
            new CloudFieldEntity(100221, "setsure_date","调拨发货登账日期",100,"","",true),
            new CloudFieldEntity(100222, "getsure_date","调拨收货登账日期",100,"","",true),
            new CloudFieldEntity(100223, "comment","备注",200,"","",true),

            new CloudFieldEntity(100115, "style_x_price","零售价",80,"","",true),
            new CloudFieldEntity(100115, "style_px_price","批发价",80,"","",true),
            new CloudFieldEntity(100115, "style_k_price","大客价",80,"","",true)
            });
            return fields;
        }

        /// <summary>
        /// Options for the filter_dtype Choose filter, each a DbObject holding its text under
        /// "value". The first two are the receiving-side and sending-side notice modes, and the
        /// last two are the same modes with style number added. Query compares against these exact
        /// strings, so editing one here without editing it there leaves that option with no
        /// matching branch.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray options = new DbArray();
            options.Add(new DbObject("value", "按收货地通知单查询"));
            options.Add(new DbObject("value", "按发货地通知单查询"));
            options.Add(new DbObject("value", "按收货地通知单+款号查询"));
            options.Add(new DbObject("value", "按发货地通知单+款号查询"));
            return options;
        }


        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            // The connection comes from GetDbReport. It is used only while a DACargoTracking
            // builder forms the SQL text, and it is disposed before the result is returned.
            using (DbReport db = self.GetDbReport())
            {
                DACargoTracking dataAccess = new DACargoTracking();
                // Each branch sets MessageInfo to a column list as JSON and Data to "select * from
                // " followed by what the paired builder returns. get_report_fields goes with
                // GetStyleInfo, and each numbered list goes with the builder of the same number.
                // If filter_dtype matches none of the four strings, no branch runs, and
                // MessageInfo and Data keep whatever new CloudDataEntity() gives them.
                if (self.Get("filter_dtype").Value == "按收货地通知单查询")
                {
                    result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_fields());
                    result.Data = "select * from " + dataAccess.GetStyleInfo(db, self.Params);
                }
                else if (self.Get("filter_dtype").Value == "按发货地通知单查询")
                {
                    result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_fields2());
                    result.Data = "select * from " + dataAccess.GetStyleInfo2(db, self.Params);
                }
                else if (self.Get("filter_dtype").Value == "按收货地通知单+款号查询")
                {
                    result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_fields3());
                    result.Data = "select * from " + dataAccess.GetStyleInfo3(db, self.Params);
                }
                else if (self.Get("filter_dtype").Value == "按发货地通知单+款号查询")
                {
                    result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_fields4());
                    result.Data = "select * from " + dataAccess.GetStyleInfo4(db, self.Params);
                }
            }
            // Set after the using block, so every path returns "xhao", even one where no branch
            // matched; "xhao" is the first column of all four field lists.
            result.Value = "xhao";
            return result;
        }
    }
}
