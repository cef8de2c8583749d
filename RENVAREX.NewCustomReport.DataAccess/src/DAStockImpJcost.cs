using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// Stock write-down report: for each style of one garment year, the stock cost left at the end
    /// of every month of the write-down year, times the coefficient set for that year.
    /// </summary>
    public class DAStockImpJcost
    {
        /// <summary>
        /// The write-down coefficient set for a year; costxs reads empty when none is set.
        /// </summary>
        public DbObject QueryXs(DbReport db, string years)
        {
            return db.QueryItem("SELECT TOP 1 costxs FROM dbo.b_stockimp_xs (NOLOCK) WHERE years=@years", new { years = years });
        }

        /// <summary>
        /// One row per calendar month from dateb to datee (begdate, enddate, months), kept in
        /// tablename as well. The last row ends at datee, the others at their month's end.
        /// </summary>
        public DbArray GetMonth(DbReport db, CloudParamEntity param, string dateb, string datee, string tablename)
        {
            DbArray months = new DbArray();
            DateTime beg = Convert.ToDateTime(dateb, CultureInfo.InvariantCulture);
            DateTime end = Convert.ToDateTime(datee, CultureInfo.InvariantCulture);
            for (DateTime d = beg; d <= end; d = new DateTime(d.Year, d.Month, 1).AddMonths(1))
            {
                DateTime monthEnd = new DateTime(d.Year, d.Month, 1).AddMonths(1).AddMilliseconds(-3);
                DbObject row = new DbObject();
                row["begdate"] = d.ToString("yyyy-MM-dd HH:mm:ss.fff");
                row["enddate"] = (monthEnd < end ? monthEnd : end).ToString("yyyy-MM-dd HH:mm:ss.fff");
                row["months"] = d.Month.ToString();
                months.Add(row);
            }

            Dictionary<string, object> values = new Dictionary<string, object>();
            StringBuilder sql = new StringBuilder($@"
IF OBJECT_ID('tempdb..{tablename}') <> 0 DROP TABLE {tablename};
CREATE TABLE {tablename} (id BIGINT IDENTITY, begdate DATETIME, enddate DATETIME, months VARCHAR(20));");
            for (int i = 0; i < months.Count; i++)
            {
                sql.AppendLine($"INSERT INTO {tablename} (begdate, enddate, months) VALUES (@begdate{i}, @enddate{i}, @months{i});");
                values["begdate" + i] = months[i]["begdate"];
                values["enddate" + i] = months[i]["enddate"];
                values["months" + i] = months[i]["months"];
            }
            db.Execute(sql.ToString(), values);
            return months;
        }

        /// <summary>
        /// The last year's garments (style year one before the write-down year).
        /// </summary>
        public DbArray GetReport(DbReport db, CloudParamEntity param, string dateb, string datee, DbArray monthRows, string costxs, string tablename)
        {
            return Report(db, param, dateb, datee, monthRows, costxs, tablename, Convert.ToDateTime(dateb, CultureInfo.InvariantCulture).Year - 1);
        }

        /// <summary>
        /// The garments of the write-down year itself.
        /// </summary>
        public DbArray GetReport1(DbReport db, CloudParamEntity param, string dateb, string datee, DbArray monthRows, string costxs, string tablename)
        {
            return Report(db, param, dateb, datee, monthRows, costxs, tablename, Convert.ToDateTime(dateb, CultureInfo.InvariantCulture).Year);
        }

        /// <summary>
        /// One row per style of st_year (bianhao = styleid): for each month of monthRows the column
        /// money+months holds the stock left at the month's end times j_cost times costxs, and
        /// moneytotal their sum. The rows are kept in tablename for the export.
        /// </summary>
        DbArray Report(DbReport db, CloudParamEntity param, string dateb, string datee, DbArray monthRows, string costxs, string tablename, int st_year)
        {
            SqlBuilderEntity cmd = new SqlBuilderEntity(db);
            cmd.AddPowerDepot(param);
            Dictionary<string, object> values = new Dictionary<string, object>();
            values["datee"] = datee;
            values["costxs"] = costxs;
            values["st_year"] = st_year.ToString();

            StringBuilder columns = new StringBuilder();
            List<string> money = new List<string>();
            for (int i = 0; i < monthRows.Count; i++)
            {
                string column = "money" + monthRows[i].GetString("months");
                columns.AppendLine($@"  , CONVERT(DECIMAL(18,2), SUM(CASE WHEN a.sure_date <= @enddate{i} THEN a.io_type*a.nums ELSE 0 END) * MAX(ISNULL(s.j_cost,0)) * CONVERT(DECIMAL(18,6), @costxs)) AS {column}");
                values["enddate" + i] = monthRows[i].GetString("enddate");
                money.Add("t." + column);
            }

            cmd.Sql.AppendLine($@"
IF OBJECT_ID('tempdb..#impjcost') <> 0 DROP TABLE #impjcost;
SELECT s.styleid AS bianhao
{columns}INTO #impjcost
FROM dbo.b_stock_records a (NOLOCK)
INNER JOIN dbo.b_clothing c (NOLOCK) ON a.clothing_id = c.id
INNER JOIN dbo.b_style s (NOLOCK) ON c.style_id = s.id
WHERE a.sure_date <= @datee AND s.st_year = @st_year
AND EXISTS(SELECT 1 FROM #dpt dpt WHERE dpt.id = a.depot_id)
GROUP BY s.styleid;

IF OBJECT_ID('tempdb..{tablename}') <> 0 DROP TABLE {tablename};
SELECT t.*, {(money.Count == 0 ? "0" : string.Join(" + ", money))} AS moneytotal INTO {tablename} FROM #impjcost t;
SELECT * FROM {tablename} ORDER BY bianhao;");
            return cmd.Query(values);
        }

        /// <summary>
        /// The rows of a report table built above, named by exec_temptable, for the Excel export.
        /// </summary>
        public DbArray StockImpExport(DbBase db, CloudParamEntity param)
        {
            return db.Query(string.Format("SELECT * FROM {0} ORDER BY bianhao", param.Get("exec_temptable").Value));
        }
    }
}
