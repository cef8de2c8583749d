/*
 * Produces a stock impairment report over one year window, in two variants. ReportRegister reads
 * filter_datestar and uses GetReport with GetFields, while ReportRegister2 reads filter_dateend
 * and uses GetReport1 with GetFields2. Each variant turns the year into a window, loads that
 * year's coefficient and checks that it is not empty, and fills a first temporary table with the
 * month list. It then builds report rows into a second temporary table whose name is returned in
 * Fields. StockImpExport works separately on DbBase rather than DbReport.
 */
using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("固定报表-库存减值报表")]
    public class BLStockImpJcost : BaseBusiness
    {
        [ApiAttr("report.newcustom.stockimpjcost.report","库存减值报表")]
        public CloudDataEntity2 ReportRegister()
        {
            CloudDataEntity2 ret = new CloudDataEntity2();
            using (DbReport dbreport = this.self.GetDbReport())
            {
                DAStockImpJcost sys = new DAStockImpJcost();
                string years = this.self.Get("filter_datestar").Value;
                // The window runs from February 1 of the given year to January 31 of the next, so
                // year Y covers Y-02-01 00:00:00.000 through (Y+1)-01-31 23:59:59.889. int.Parse
                // throws FormatException if the filter value is not a number.
                string dateb = years + "-02-01 00:00:00.000";
                string datee = (int.Parse(years) + 1) + "-01-31 23:59:59.889";
                string costxs = sys.QueryXs(dbreport, years).GetString("costxs");
                // The coefficient is checked before any temporary table is requested or any month
                // query runs.
                this.self.CheckStringParams("系数为空,请先设置年份系数！", costxs, true, 301);
                var tablename = this.self.GetTempTable;
                // monthRows feeds both the row builder and the column list, so the data and the
                // header share one month set. A second temporary table keeps the report rows apart
                // from the month list.
                DbArray monthRows = sys.GetMonth(dbreport, this.self.Params, dateb, datee, tablename);
                var tablename2 = this.self.GetTempTable;
                ret.Data = JsonHelper.ModelToJson(sys.GetReport(dbreport, this.self.Params, dateb, datee, monthRows, costxs, tablename2));
                ret.MessageInfo = JsonHelper.ModelToJson(this.GetFields(monthRows));
                ret.Fields = tablename2;
                ret.Tag = 88;
            }
            return ret;
        }

        /// <summary>
        /// The layout is a fixed bianhao label column, one money column per month row, and a
        /// moneytotal column; no column has a summary item.
        /// </summary>
        private List<DevGridViewColumns> GetFields(DbArray arr)
        {

            List<DevGridViewColumns> ret = new List<DevGridViewColumns>();
            ret.AddRange(new DevGridViewColumns[]{
            new DevGridViewColumns()  {FieldName ="bianhao",Caption = "上年成衣",Visible = true,Width = 120,SummaryItem = SummaryItem.None}
		});
            // Each month row adds a field named "money"+months. These names must match the columns
            // GetReport builds from the same monthRows.
            foreach (DbObject row in arr)
            {
                ret.AddRange(new DevGridViewColumns[]{
            new DevGridViewColumns()  {FieldName ="money"+row.GetString("months"),Caption = row.GetString("months")+"月",Visible = true,Width = 90,SummaryItem = SummaryItem.None}
		});
            }

            ret.AddRange(new DevGridViewColumns[]{
            new DevGridViewColumns()  {FieldName ="moneytotal",Caption = "合计",Visible = true,Width = 110,SummaryItem = SummaryItem.None}
		});

            return ret;

        }

        [ApiAttr("report.newcustom.stockimpjcost.dyear.report","库存减值报表当年")]
        public CloudDataEntity2 ReportRegister2()
        {
            CloudDataEntity2 ret = new CloudDataEntity2();
            using (DbReport dbreport = this.self.GetDbReport())
            {
                DAStockImpJcost sys = new DAStockImpJcost();
                // Follows the same flow as ReportRegister, but the year comes from filter_dateend
                // and the rows come from GetReport1.
                string years = this.self.Get("filter_dateend").Value;
                string dateb = years + "-02-01 00:00:00.000";
                string datee = (int.Parse(years) + 1) + "-01-31 23:59:59.889";
                string costxs = sys.QueryXs(dbreport, years).GetString("costxs");
                this.self.CheckStringParams("系数为空,请先设置年份系数！", costxs, true, 301);
                var tablename = this.self.GetTempTable;
                DbArray monthRows = sys.GetMonth(dbreport, this.self.Params, dateb, datee, tablename);
                var tablename2 = this.self.GetTempTable;
                ret.Data = JsonHelper.ModelToJson(sys.GetReport1(dbreport, this.self.Params, dateb, datee, monthRows, costxs, tablename2));
                ret.MessageInfo = JsonHelper.ModelToJson(this.GetFields2(monthRows));
                ret.Fields = tablename2;
                ret.Tag = 88;
            }
            return ret;
        }

        /// <summary>
        /// Identical to GetFields except for the caption of the first column.
        /// </summary>
        private List<DevGridViewColumns> GetFields2(DbArray arr)
        {

            List<DevGridViewColumns> ret = new List<DevGridViewColumns>();
            ret.AddRange(new DevGridViewColumns[]{
            new DevGridViewColumns()  {FieldName ="bianhao",Caption = "当年成衣",Visible = true,Width = 120,SummaryItem = SummaryItem.None}
		});
            foreach (DbObject row in arr)
            {
                ret.AddRange(new DevGridViewColumns[]{
            new DevGridViewColumns()  {FieldName ="money"+row.GetString("months"),Caption = row.GetString("months")+"月",Visible = true,Width = 90,SummaryItem = SummaryItem.None}
		});
            }

            ret.AddRange(new DevGridViewColumns[]{
            new DevGridViewColumns()  {FieldName ="moneytotal",Caption = "合计",Visible = true,Width = 110 ,SummaryItem = SummaryItem.None}
		});

            return ret;

        }

        [ApiAttr("report.newcustom.stockimpjcost.add","库存减值报表导出Excel")]
        public CloudDataEntity StockImpExport()
        {
            CloudDataEntity ret = new CloudDataEntity();
            // The export uses the base database handle instead of the report handle and returns
            // the result of StockImpExport serialized to JSON.
            using (DbBase dbbase = this.self.GetDbBase())
            {
                DAStockImpJcost sys = new DAStockImpJcost();
                ret.Data = Cloud.Public.JsonHelper.ModelToJson(sys.StockImpExport(dbbase, this.self.Params));
            }
            return ret;

        }

    }
}
