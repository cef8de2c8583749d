/*
 * Registers test report definitions and serves the data calls they point to. Each registration
 * method fills a DefineReportRegister, serializes it as JSON into Data, and sets report_query to
 * the name of a data method in this class: "Query", "Query3" or "Query2". The data methods return
 * SQL text or data-access output in Data. Query and Query3 also return serialized column
 * definitions in MessageInfo. Query and Query2 open a report database handle from self inside a
 * using block, so it is disposed before they return.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;

using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("标准报表框架测试")]
    public class BLReportTest : BaseBusiness
    {
        /// <summary>
        /// 报表参数注册-测试2
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.test.rpt2.set", "报表参数注册接口-测试2")]
        public CloudDataEntity getPeportParams2()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister register = new DefineReportRegister();

            // Seven filters in three groups. Two date filters default to now. Three boolean
            // filters under "需求类型" default with only filter_indent_dh set to true. Under "其它条件"
            // there is a number filter defaulting to 100 and an array filter whose default "已审核"
            // is the first option built by get_filter_bit_states.
            register.AddFilter(new DefineReportParam[] {
                new DefineReportParam(EnumDefineParam.日期类型, "filter_begdate", "开始日期", "默认",DateTime.Now),
                new DefineReportParam(EnumDefineParam.日期类型, "filter_enddate", "结束日期", "默认",DateTime.Now),

                new DefineReportParam(EnumDefineParam.布尔类型, "filter_indent_dh", "查询订货单", "需求类型",true),
                new DefineReportParam(EnumDefineParam.布尔类型, "filter_indent_bh", "查询补货单", "需求类型",false),
                new DefineReportParam(EnumDefineParam.布尔类型, "filter_indent_ph", "查询铺货单", "需求类型",false),

                new DefineReportParam(EnumDefineParam.数字类型, "filter_nums", "最大显示记录数", "其它条件",100),
                new DefineReportParam(EnumDefineParam.数组类型, "filter_bit_states", "查询状态", "其它条件","已审核",this.get_filter_bit_states())
            });

            register.AddPower(EnumDefinePower.权限查询和报表打印);

            // Equals the name of the Query method below, so the string and the method have to be
            // renamed together.
            register.report_query = "Query";

            // Only the register is serialized and returned; nothing is read from the database
            // here.
            result.Data = JsonHelper.ModelToJson(register);

            return result;
        }

        /// <summary>
        /// 报表参数注册
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.testparams.get", "报表测试接口")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister register = new DefineReportRegister();

            register.ShowStyleImage = true;

            register.report_type = EnumDefineReport.汇总报表;

            register.AddPower(EnumDefinePower.权限查询和报表打印);

            CustomReportFieldsArray list = new CustomReportFieldsArray();

            // Twelve group fields with ids 1001 to 1012. In 1001 to 1005 the seventh argument
            // repeats the field name, but 1006 uses max(tb.size_order) instead of tb.sizeid.
            // Entries 1007 to 1012 pass an empty seventh argument with the booleans false, false,
            // true. Only 1001 and 1004 pass a fourth boolean, set to true.
            list.AddRange(new CustomReportFields[] { 
                        new CustomReportFields(1001, 0, "tb.styleid", "款式编号", 100, EnumFieldSummany.字符串组合, "tb.styleid", true, true, false,true),
                        new CustomReportFields(1002, 0, "tb.style_name", "款式名称", 110, EnumFieldSummany.字符串组合, "tb.style_name", true, true),
                        new CustomReportFields(1003, 0, "tb.style_help", "助记码", 100, EnumFieldSummany.字符串组合, "tb.style_help", true, true),
                        new CustomReportFields(1004, 0, "tb.colorid", "颜色编号", 80, EnumFieldSummany.字符串组合, "tb.colorid", true, true, false,true),
                        new CustomReportFields(1005, 0, "tb.color_name", "颜色名称", 80, EnumFieldSummany.字符串组合, "tb.color_name", true, true),
                        new CustomReportFields(1006, 0, "tb.sizeid", "款式尺码", 60, EnumFieldSummany.字符串组合, "max(tb.size_order)", true, true),
                        new CustomReportFields(1007, 0, "tb.nums", "数量", 60, EnumFieldSummany.数量, "",false,false,true),
                        new CustomReportFields(1008, 0, "tb.x_price", "现价", 60, EnumFieldSummany.字符串组合, "",false,false,true),
                        new CustomReportFields(1009, 0, "tb.s_price", "结算价", 60, EnumFieldSummany.字符串组合, "",false,false,true),
                        new CustomReportFields(1010, 0, "tb.discount", "折扣", 60, EnumFieldSummany.字符串组合, "",false,false,true),
                        new CustomReportFields(1011, 0, "tb.xpsums", "现价金额", 80, EnumFieldSummany.数量, "", false, false, true),
                        new CustomReportFields(1012, 0, "tb.spsums", "结算金额", 80, EnumFieldSummany.数量, "", false, false, true)
                        });

            register.AddGroupFields(list);

            // Points at Query3. No filters are registered in this method, and Query3 reads none.
            register.report_query = "Query3";

            result.Data = JsonHelper.ModelToJson(register);

            return result;
        }

        /// <summary>
        /// Returns a constant statement, so request parameters have no effect on the rows. Only the
        /// column layout in MessageInfo varies with get_report_fields3.
        /// </summary>
        public CloudDataEntity Query3()
        {
            CloudDataEntity result = new CloudDataEntity();

            result.Data = @"select * from b_style";

            result.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields3());

            return result;
        }

        /// <summary>
        /// Every caption is pipe-delimited and begins with the segment 目前库存. Segment counts differ:
        /// "目前库存|1001|1002|1003|1004|1005" splits into six segments and "目前库存|合计" into two.
        /// Single-space segments such as in "目前库存| |110|120|500" hold the earlier positions so
        /// later segments stay at the same index.
        /// </summary>
        private CustomReportFieldsArray get_report_fields3()
        {
            CustomReportFieldsArray list = new CustomReportFieldsArray();

            list.AddRange(new CustomReportFields[] { 
                        new CustomReportFields("styleid","标题1",100),
                        new CustomReportFields("s_name","目前库存|1001|1002|1003|1004|1005",60),
                        new CustomReportFields("s_name","目前库存|S|110|200|400",60),
                        new CustomReportFields("st_year","目前库存| |110|120|500",60),
                        new CustomReportFields("st_month","目前库存| | |130|600",60),
                        new CustomReportFields("st_dl","目前库存| | |140",60),
                        new CustomReportFields("st_dl","目前库存|合计",60)
                        });

            return list;
        }

        /// <summary>
        /// 报表数据
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();

            // The handle comes from self and is disposed when the block ends, before the column
            // layout is picked.
            using (var dbrpt = this.self.GetDbReport())
            {
                var da = new DAReportTest();
                // QueryReport's return value is appended after "select * from ", so it has to be
                // text valid as a FROM target. The combined statement is what goes back in Data.
                result.Data = "select * from " + da.QueryReport(dbrpt, this.self.Params);
            }

            // Exact string comparison. "按款式汇总" and every value other than "按款色汇总" get the four
            // columns of get_report_fields. Only "按款色汇总" gets the six columns of
            // get_report_fields2.
            if (this.self.Get("filter_dtype").Value == "按款式汇总")
            {
                result.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields());
            }
            else if (this.self.Get("filter_dtype").Value == "按款色汇总")
            {
                result.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields2());
            }
            else
            {
                result.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields());
            }

            //表示取完数据后是否需要重新计算报表
            result.Tag = 0;

            return result;
        }

        /// <summary>
        /// Unlike Query, Data holds insertCrossSubdata's result without a "select * from " prefix,
        /// and MessageInfo is left unset.
        /// </summary>
        public CloudDataEntity Query2()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (var dbrpt = this.self.GetDbReport())
            {
                var da = new DAReportTest();
                result.Data = da.insertCrossSubdata(dbrpt);
            }

            return result;
        }

        /// <summary>
        /// 配货单二维明细查询
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.crossrepot.quotasub.get", "获取配货单二维明细查询")]
        public CloudDataEntity GetSubCrossFields()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister register = new DefineReportRegister();

            register.bycross = true;

            register.report_type = EnumDefineReport.交叉报表;

            CustomReportFieldsArray list = new CustomReportFieldsArray();

            // Same twelve definitions as in GetReportParams. The 1006 and 1007 passed below are
            // the first constructor arguments of the tb.sizeid and tb.nums entries.
            list.AddRange(new CustomReportFields[] { 
                        new CustomReportFields(1001, 0, "tb.styleid", "款式编号", 100, EnumFieldSummany.字符串组合, "tb.styleid", true, true, false,true),
                        new CustomReportFields(1002, 0, "tb.style_name", "款式名称", 110, EnumFieldSummany.字符串组合, "tb.style_name", true, true),
                        new CustomReportFields(1003, 0, "tb.style_help", "助记码", 100, EnumFieldSummany.字符串组合, "tb.style_help", true, true),
                        new CustomReportFields(1004, 0, "tb.colorid", "颜色编号", 80, EnumFieldSummany.字符串组合, "tb.colorid", true, true, false,true),
                        new CustomReportFields(1005, 0, "tb.color_name", "颜色名称", 80, EnumFieldSummany.字符串组合, "tb.color_name", true, true),
                        new CustomReportFields(1006, 0, "tb.sizeid", "款式尺码", 60, EnumFieldSummany.字符串组合, "max(tb.size_order)", true, true),
                        new CustomReportFields(1007, 0, "tb.nums", "数量", 60, EnumFieldSummany.数量, "",false,false,true),
                        new CustomReportFields(1008, 0, "tb.x_price", "现价", 60, EnumFieldSummany.字符串组合, "",false,false,true),
                        new CustomReportFields(1009, 0, "tb.s_price", "结算价", 60, EnumFieldSummany.字符串组合, "",false,false,true),
                        new CustomReportFields(1010, 0, "tb.discount", "折扣", 60, EnumFieldSummany.字符串组合, "",false,false,true),
                        new CustomReportFields(1011, 0, "tb.xpsums", "现价金额", 80, EnumFieldSummany.数量, "", false, false, true),
                        new CustomReportFields(1012, 0, "tb.spsums", "结算金额", 80, EnumFieldSummany.数量, "", false, false, true)
                        });

            register.AddGroupFields(list);

            // The list must be filled before this call, because the single cross field is taken
            // from it by 1006 (tb.sizeid).
            register.AddCrossFields(new CustomReportFields[] { list.GetCrossItem(1006) });

            // tb.nums (1007), declared with EnumFieldSummany.数量, becomes the only summary field.
            register.AddSummanyFields(new CustomReportFields[] { list.GetSummanyItem(1007) });

            register.report_query = "Query2";

            result.Data = JsonHelper.ModelToJson(register);

            return result;
        }

        /// <summary>
        /// Each option is a DbObject under the key "value". The filter_bit_states default in
        /// getPeportParams2 must match one of these strings, and it matches the first.
        /// </summary>
        private DbArray get_filter_bit_states()
        {
            DbArray array = new DbArray();
            array.Add(new DbObject( "value","已审核" ));
            array.Add(new DbObject("value", "已登帐"));
            return array;
        }

        /// <summary>
        /// Four columns with ids 100001, 100002, 100003 and 100006. The fifth argument is "A" for
        /// the first two and "B" for the last two.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] { 
                        new CloudFieldEntity(100001,"depot_id","店铺编号",165,"A","",true,false,0),
                        new CloudFieldEntity(100002,"clothing_id","店铺名称",165,"A","",true,false,0),
                        new CloudFieldEntity(100003,"set_date","款式编号",80,"B","",true,false,0),
                        new CloudFieldEntity(100006,"depotid","款式名称",77,"B","",true,false,0)
                        });

            return list;
        }

        /// <summary>
        /// Six columns, all with fifth argument "明细". The last three share id 100006 and field
        /// depotid and differ only in caption.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields2()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[] { 
                        new CloudFieldEntity(100001,"code","店铺编号",165,"明细","",true,false,0),
                        new CloudFieldEntity(100002,"selltype","店铺名称",75,"明细","",true,false,0),
                        new CloudFieldEntity(100003,"set_date","款式编号",80,"明细","",true,false,0),
                        new CloudFieldEntity(100006,"depotid","款式名称",77,"明细","",true,false,0),
                        new CloudFieldEntity(100006,"depotid","颜色编号",77,"明细","",true,false,0),
                        new CloudFieldEntity(100006,"depotid","颜色名称",77,"明细","",true,false,0)
                        });

            return list;
        }

        /// <summary>
        /// 报表提供下拉选
        /// </summary>
        /// <returns></returns>
        private DbArray get_filter_dtype()
        {
            // The first two strings are the exact values Query compares against filter_dtype.
            // "按款号汇总" matches neither comparison and takes Query's final else branch.
            DbArray arr = new DbArray();
            arr.Add(new DbObject("value", "按款式汇总"));
            arr.Add(new DbObject("value", "按款色汇总"));
            arr.Add(new DbObject("value", "按款号汇总"));

            return arr;
        }
    }
}
