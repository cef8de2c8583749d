/*
 * Registers and serves a report of VIP card growth per store or per store type over a date range.
 * GetReport returns the filter definition, taking card-type options from get_filter_dtype and
 * grouping options from get_filter_groupby, and stores the name of the Query method in
 * report_query. Query asks DADepotVIPExpand for a day list or a month list, builds the data table
 * from that list, and passes the same list to get_report_fields1 or get_report_fields. As a
 * result, the column layout follows the generated table. In both layouts, the filter_gtype value
 * read through self decides which grouping columns appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("固定报表-各店铺VIP拓展情况")]
    public class BLDepotVIPExpand : BaseBusiness
    {
        [ApiAttr("report.newcustom.depotvip.expand.get","各店铺VIP拓展情况")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity ret = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            register.report_type = EnumDefineReport.报表_综合查询;
            register.AddPower(EnumDefinePower.POWER_SALE);
            // The begin date defaults to the first of the current month through the yyyy-MM-01
            // format, and the end date defaults to now. The card-type default is the same literal
            // that get_filter_dtype puts first, so it is always among the options. The group-by
            // default matches the first option of get_filter_groupby.
            register.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.Date, "filter_begdate", "开始日期", "查询条件", System.DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "结束日期", "查询条件", System.DateTime.Now),
                new DefineReportParam(EnumDefineParam.Select, "filter_dtype", "选择卡类型", "查询条件", "不限", this.get_filter_dtype()),
                new DefineReportParam(EnumDefineParam.CheckBox, "filter_day", "按天查询", "默认", false),
                new DefineReportParam(EnumDefineParam.Select, "filter_gtype", "汇总方式", "默认", "按店铺汇总", this.get_filter_groupby())});
            register.report_query = "Query";
            ret.Data = JsonHelper.ModelToJson(register);
            return ret;
        }

        /// <summary>
        /// Builds the card-type options with the fixed unrestricted entry first, then one entry per
        /// code row from GetVIPtype, in that order. If GetVIPtype returns no rows, the list holds
        /// only the fixed entry. The method opens its own DbReport, which the using block disposes
        /// before returning.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray table = new DbArray();
            using (DbReport dbreport = this.self.GetDbReport())
            {
                DADepotVIPExpand expand = new DADepotVIPExpand();
                table.Add(new DbObject("value", "不限"));
                DbArray CustomerTable = expand.GetVIPtype(dbreport, this.self.Params);
                foreach (var item in CustomerTable)
                {
                    table.Add(new DbObject("value", item.GetString("code")));
                }
            }
            return table;

        }

        private DbArray get_filter_groupby()
        {
            DbArray table = new DbArray();
            table.Add(new DbObject("value", "按店铺汇总"));
            table.Add(new DbObject("value", "按店铺类型汇总"));
            return table;
        }

        /// <summary>
        /// Builds the monthly column layout: a serial column, then grouping columns chosen by
        /// filter_gtype, then a growth and consumption pair for each row of arr, then five total
        /// columns and the overall card count. If filter_gtype matches neither option, no grouping
        /// column is added.
        /// </summary>
        private CustomReportFieldsArray get_report_fields(DbArray arr)
        {
            CustomReportFieldsArray fields = new CustomReportFieldsArray();


            fields.AddRange(new CustomReportFields[]{
            		new CustomReportFields("xuhao","序号",55,EnumFieldSummany.SUMMANY_SUM,"","")
		});

            if (this.self.Get("filter_gtype").Value == "按店铺汇总")
            {
                fields.AddRange(new CustomReportFields[]{
            		new CustomReportFields("depotid","店铺编号",80,EnumFieldSummany.SUMMANY_SUM,"",""),
		    new CustomReportFields("depotname","店铺名称",90,EnumFieldSummany.SUMMANY_SUM,"","")});

            }

            if (this.self.Get("filter_gtype").Value == "按店铺类型汇总")
            {
                fields.AddRange(new CustomReportFields[]{
		    new CustomReportFields("typename","店铺类型",80,EnumFieldSummany.SUMMANY_SUM,"","")});
            }

            // A row whose months value is M adds fields fzM and xfM with captions starting M|. The
            // field names therefore follow the columns that GetRepot builds from the same month
            // rows.
            foreach (DbObject row in arr)
            {
                fields.AddRange(new CustomReportFields[]{
		    new CustomReportFields("fz"+row.GetString("months"),row.GetString("months")+"|发展数量",80,EnumFieldSummany.SUMMANY_SUBTOTAL,"",""),
		    new CustomReportFields("xf"+row.GetString("months"),row.GetString("months")+"|消费数量",80,EnumFieldSummany.SUMMANY_SUBTOTAL,"","")});
            }

            fields.AddRange(new CustomReportFields[]{
		    new CustomReportFields("fznums","合计|1发展数量",88,EnumFieldSummany.SUMMANY_SUBTOTAL,"",""),
		    new CustomReportFields("xfnums","合计|2消费数量",88,EnumFieldSummany.SUMMANY_SUBTOTAL,"",""),
		    new CustomReportFields("sxnums","合计|3失效数量",88,EnumFieldSummany.SUMMANY_SUBTOTAL,"",""),
		    new CustomReportFields("xcnums","合计|4现存数量",88,EnumFieldSummany.SUMMANY_SUBTOTAL,"",""),
		    new CustomReportFields("lwnums","合计|5两年未消费数量",95,EnumFieldSummany.SUMMANY_SUBTOTAL,"","")});


            fields.AddRange(new CustomReportFields[]{
		    new CustomReportFields("znums","总VIP卡数",80,EnumFieldSummany.SUMMANY_SUBTOTAL,"","")});


            return fields;

        }

        /// <summary>
        /// Produces the same layout as get_report_fields for the daily path, but keys each pair on
        /// the row's day column, so a row with day D yields fields fzD and xfD.
        /// </summary>
        private CustomReportFieldsArray get_report_fields1(DbArray arr)
        {
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            fields.AddRange(new CustomReportFields[]{
            		new CustomReportFields("xuhao","序号",55,EnumFieldSummany.SUMMANY_SUM,"","")
		});

            if (this.self.Get("filter_gtype").Value == "按店铺汇总")
            {
                fields.AddRange(new CustomReportFields[]{
            		new CustomReportFields("depotid","店铺编号",80,EnumFieldSummany.SUMMANY_SUM,"",""),
		    new CustomReportFields("depotname","店铺名称",90,EnumFieldSummany.SUMMANY_SUM,"","")});
            }
            if (this.self.Get("filter_gtype").Value == "按店铺类型汇总")
            {
                fields.AddRange(new CustomReportFields[]{
		    new CustomReportFields("typename","店铺类型",80,EnumFieldSummany.SUMMANY_SUM,"","")});
            }
            foreach (DbObject row in arr)
            {
                fields.AddRange(new CustomReportFields[]{
		    new CustomReportFields("fz"+row.GetString("day"),row.GetString("day")+"|发展数量",80,EnumFieldSummany.SUMMANY_SUBTOTAL,"",""),
		    new CustomReportFields("xf"+row.GetString("day"),row.GetString("day")+"|消费数量",80,EnumFieldSummany.SUMMANY_SUBTOTAL,"","")});
            }

            fields.AddRange(new CustomReportFields[]{
		    new CustomReportFields("fznums","合计|1发展数量",88,EnumFieldSummany.SUMMANY_SUBTOTAL,"",""),
		    new CustomReportFields("xfnums","合计|2消费数量",88,EnumFieldSummany.SUMMANY_SUBTOTAL,"",""),
		    new CustomReportFields("sxnums","合计|3失效数量",88,EnumFieldSummany.SUMMANY_SUBTOTAL,"",""),
		    new CustomReportFields("xcnums","合计|4现存数量",88,EnumFieldSummany.SUMMANY_SUBTOTAL,"",""),
		    new CustomReportFields("lwnums","合计|5两年未消费数量",95,EnumFieldSummany.SUMMANY_SUBTOTAL,"","")});
            fields.AddRange(new CustomReportFields[]{
		    new CustomReportFields("znums","总VIP卡数",80,EnumFieldSummany.SUMMANY_SUBTOTAL,"","")});

            return fields;
        }

        /// <summary>
        /// Takes the daily path only when the filter_day value is exactly the string True; any
        /// other value takes the monthly path. Both paths first fill a temporary table named by
        /// GetTempTable with the period list. They then pass those rows to the matching GetRepot
        /// call and field builder, so the SQL columns and the header come from one list.
        /// </summary>
        public CloudDataEntity Query()
        {
            CloudDataEntity ret = new CloudDataEntity();

            using (DbReport dbreport = this.self.GetDbReport())
            {
                DADepotVIPExpand sys = new DADepotVIPExpand();
                var tablename = this.self.GetTempTable;

                if (base.self.Get("filter_day").Value == "True")
                {
                    var vipdate1 = sys.GetDay(dbreport, this.self.Params,tablename);

                    // Data carries SQL text selecting from the table name that GetRepot1 returns,
                    // not rows. Value names the xuhao serial column, and MessageInfo carries the
                    // serialized header.
                    ret.Data = "select * from " + sys.GetRepot1(dbreport, this.self.Params, vipdate1) + "";
                    ret.Value = "xuhao";
                    ret.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields1(vipdate1));

                }
                else
                {

                    var vipdate = sys.GetMonth(dbreport, this.self.Params, tablename);

                    ret.Data = "select * from " + sys.GetRepot(dbreport, this.self.Params, vipdate) + "";
                    ret.Value = "xuhao";
                    ret.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields(vipdate));
                }



            }

            return ret;

        }
    }
}
