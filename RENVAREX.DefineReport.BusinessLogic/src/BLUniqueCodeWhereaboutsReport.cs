/*
 * Registers and serves the unique-code whereabouts report. UniqueCodeWhereaboutsRegister describes
 * the report's permissions, filters and columns as JSON and names GetUniqueCodeWhereaboutsQuery as
 * its data method. That query method turns the ticked business checkboxes into a comma-separated
 * list of business codes and hands the list, with the request parameters, to the data-access
 * class. It returns SELECT text over the table expression that the data-access class builds. Both
 * methods take their columns from get_report_fields, so the registered layout and the layout sent
 * with the data always match.
 */
using Cloud.Public;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 唯一码跟踪报表
    /// </summary>
    public class BLUniqueCodeWhereaboutsReport : BaseBusiness
    {
        #region 唯一码查询产品去向记录报表
        /// <summary>
        /// 注册唯一码查询产品去向记录报表
        /// </summary>
        [ApiAttr("report.fixedtype.uniquecodewhereabouts.get", "唯一码查询产品去向记录")]
        public CloudDataEntity UniqueCodeWhereaboutsRegister()
        {
            // The response carries only the serialized register, in Data.
            CloudDataEntity rh = new CloudDataEntity();
            DefineReportRegister rg = new DefineReportRegister();
            rg.report_type = EnumDefineReport.Fixed;
            rg.AddPower(EnumDefinePower.Store);
            rg.AddPower(EnumDefinePower.Enter);
            rg.AddPower(EnumDefinePower.Depot);
            // Each filter name is the key the query method reads back through self.Get. Each
            // filter_NNNNNNN checkbox name ends in the first business code it appends. The date
            // defaults are today's date as yyyy-MM-dd, taken when this method runs. The query
            // method in this file does not read filter_date, filter_states, filter_seach or
            // filter_code; self.Params is passed whole to the data-access call.
            rg.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_date","按年份查询","查询条件",null,null,false),
                new DefineReportParam(EnumDefineParam.Date,"filter_begdate","开始时间","查询条件",DateTime.Now.ToString("yyyy-MM-dd")),
                new DefineReportParam(EnumDefineParam.Date,"filter_enddate","结束时间","查询条件",DateTime.Now.ToString("yyyy-MM-dd")),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_states","所有单据","业务选择",true),
                new DefineReportParam(EnumDefineParam.Text,"filter_seach","唯一码搜索","唯一码搜索",null),
                new DefineReportParam(EnumDefineParam.Text,"filter_code","单号搜索","单号搜索",null),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_all","全选","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_1020109","商品入库单","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_1020111","商品退厂单","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_1020113","仓店盘点单","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_1021002","发货单","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_1021003","捡货单","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_1021010","发货收货","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_1022003","仓店调拨发货","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_1022004","仓店调拨收货","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_1022005","跨区调拨发货","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_1022006","跨区调拨收货","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_1023001","退货申请单","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_1023004","退货发货单","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_1023005","退货收货单","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_2001001","销售收银","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_2001006","同区调拨发货","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_2001007","同区调拨收货","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_2001008","跨区调拨发货","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_2001009","跨区调拨收货","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_2001013","店铺盘点单","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_2001014","库存调整单","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_2001017","款式库存调整单","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_1021012","合并捡货单","业务选择",false),
                new DefineReportParam(EnumDefineParam.CheckBox,"filter_1020108","到货通知单","业务选择",false)
            });
            //添加列表
            rg.AddFields(get_report_fields());
            // This string equals the name of the query method below, so the two must be renamed
            // together.
            rg.report_query = "GetUniqueCodeWhereaboutsQuery";
            rh.Data = JsonHelper.ModelToJson(rg);
            return rh;
        }

        //获取报表数据
        public CloudDataEntity GetUniqueCodeWhereaboutsQuery()
        {
            // The report connection is disposed when the block ends, after the data-access call
            // has used it to build the table expression.
            using (DbReport sqlHelper = this.self.GetDbReport())
            {
                CloudDataEntity rh = new CloudDataEntity();
                RENVAREX.DefineReport.DataAccess.DAUniqueCodeWhereaboutsReport dao = new RENVAREX.DefineReport.DataAccess.DAUniqueCodeWhereaboutsReport();

                StringBuilder sb = new StringBuilder();

                // Checkbox values are compared with the exact string "True", so any other spelling
                // or case counts as unticked. When filter_all is ticked, every branch below
                // appends its codes whatever its own checkbox says.
                bool isCheckAll = this.self.Get("filter_all").Value == "True";

                // Each ticked box appends one or more codes, each followed by a comma. Some boxes
                // add codes beyond their own; for example, filter_1020113 adds both 1020113 and
                // 3001024.
                if (isCheckAll || self.Get("filter_1020109").Value == "True")
                    sb.Append("1020109,");
                if (isCheckAll || self.Get("filter_1020111").Value == "True")
                    sb.Append("1020111,");
                if (isCheckAll || self.Get("filter_1020113").Value == "True")
                    sb.Append("1020113,3001024,");
                if (isCheckAll || self.Get("filter_1021002").Value == "True")
                    sb.Append("1021002,");
                if (isCheckAll || self.Get("filter_1021003").Value == "True")
                    sb.Append("1021003,3001010,");
                if (isCheckAll || self.Get("filter_1021010").Value == "True")
                    sb.Append("1021010,2001010,3001031,");
                if (isCheckAll || self.Get("filter_1022003").Value == "True")
                    sb.Append("1022003,3001018,");
                if (isCheckAll || self.Get("filter_1022004").Value == "True")
                    sb.Append("1022004,3001019,");
                if (isCheckAll || self.Get("filter_1022005").Value == "True")
                    sb.Append("1022005,3001039,");
                if (isCheckAll || self.Get("filter_1022006").Value == "True")
                    sb.Append("1022006,3001040,");
                // This box adds five codes. With filter_all ticked, the branches together add 39
                // distinct codes.
                if (isCheckAll || self.Get("filter_1023001").Value == "True")
                    sb.Append("1023001,1023002,2001011,3001012,3001013,");
                if (isCheckAll || self.Get("filter_1023004").Value == "True")
                    sb.Append("1023004,2001012,3001004,3001015,");
                if (isCheckAll || self.Get("filter_1023005").Value == "True")
                    sb.Append("1023005,3001016,");
                if (isCheckAll || self.Get("filter_2001001").Value == "True")
                    sb.Append("2001001,");
                if (isCheckAll || self.Get("filter_2001006").Value == "True")
                    sb.Append("2001006,");
                if (isCheckAll || self.Get("filter_2001007").Value == "True")
                    sb.Append("2001007,");
                if (isCheckAll || self.Get("filter_2001008").Value == "True")
                    sb.Append("2001008,");
                if (isCheckAll || self.Get("filter_2001009").Value == "True")
                    sb.Append("2001009,");
                if (isCheckAll || self.Get("filter_2001013").Value == "True")
                    sb.Append("2001013,");
                if (isCheckAll || self.Get("filter_2001014").Value == "True")
                    sb.Append("2001014,");
                if (isCheckAll || self.Get("filter_2001017").Value == "True")
                    sb.Append("2001017,");
                if (isCheckAll || self.Get("filter_1021012").Value == "True")
                    sb.Append("1021012,");
                if (isCheckAll || self.Get("filter_1020108").Value == "True")
                    sb.Append("1020108,");

                // If nothing is ticked and filter_all is off, the builder stays empty and the
                // request fails with code 404 before any SQL is built.
                if (sb.ToString().Length <= 0)
                {
                    throw new ResultException(404, "请选择一个业务!");
                }
                // Drops the trailing comma: ticking only filter_1020109 and filter_1021003 builds
                // "1020109,1021003,3001010," and this trims it to "1020109,1021003,3001010". The
                // data-access result is then used as a table expression, aliased tb, inside the
                // returned SELECT text.
                string menustr = sb.ToString().Substring(0, sb.ToString().Length - 1);

                //读取报表数据
                rh.Data = "SELECT * FROM " + dao.AddMainData(sqlHelper, self.Params, menustr) + " AS tb";
                // The column list travels with the data in MessageInfo. Value carries xuhao, the
                // field code of the sequence column registered first.
                rh.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                rh.Value = "xuhao";
                return rh;
            }
        }

        //获取报表列信息
        private List<CloudFieldEntity> get_report_fields()
        {
            // Ids 10000001 to 10000012 go to the ungrouped columns, with 10001xxx and 10002xxx for
            // the rest; bill date and creator use 10001013 and 10001014 even though they have no
            // group.
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.Add(new CloudFieldEntity(10000001, "xuhao", "序号", 60));

            fields.Add(new CloudFieldEntity(10000002, "tmid", "条码", 160));
            fields.Add(new CloudFieldEntity(10000003, "cr_date", "日期", 130));

            fields.Add(new CloudFieldEntity(10000004, "styleid", "款式编号", 110));
            fields.Add(new CloudFieldEntity(10000005, "style_name", "款式名称", 120));

            fields.Add(new CloudFieldEntity(10000006, "colorid", "颜色编号", 70));
            fields.Add(new CloudFieldEntity(10000007, "color_name", "颜色名称", 70));

            fields.Add(new CloudFieldEntity(10000008, "sizeid", "尺码编号", 70));
            fields.Add(new CloudFieldEntity(10000009, "size_name", "尺码名称", 70));

            fields.Add(new CloudFieldEntity(10000010, "menu_name", "业务类型", 80));

            fields.Add(new CloudFieldEntity(10000011, "code", "单据编号", 160));
            fields.Add(new CloudFieldEntity(10001013, "billcrdate", "制单日期", 130));
            fields.Add(new CloudFieldEntity(10001014, "cr_name", "制单人", 100));

            // The fifth argument places these warehouse, date and operator columns under the 出库
            // (outbound) header.
            fields.Add(new CloudFieldEntity(10001001, "setdepotid", "仓库编号", 100,"出库"));
            fields.Add(new CloudFieldEntity(10001002, "setdepot_name", "仓库名称", 100,"出库"));
            fields.Add(new CloudFieldEntity(10001003, "out_date", "日期", 130, "出库"));
            fields.Add(new CloudFieldEntity(10001004, "out_name", "操作员", 70, "出库"));

            // The inbound set repeats the outbound labels, so only the field codes, ids and the 入库
            // group tell the two sets apart.
            fields.Add(new CloudFieldEntity(10002001, "depotid", "仓库编号", 100, "入库"));
            fields.Add(new CloudFieldEntity(10002002, "depot_name", "仓库名称", 100, "入库"));
            fields.Add(new CloudFieldEntity(10002003, "in_date", "日期", 130, "入库"));
            fields.Add(new CloudFieldEntity(10002004, "in_name", "操作员", 70, "入库"));

            fields.Add(new CloudFieldEntity(10000012, "comment", "单据备注", 160));
            // A new list is built on every call, so a change one caller makes to it never reaches
            // the other method.
            return fields;
        }
        #endregion


    }
}
