/*
 * Collects the document lines of chosen businesses into one report table. The caller passes the
 * same table name to every call: CreateTable makes the table, each AddS call inserts the rows of
 * its fixed business code through AddBusiness, and ClearZero then deletes the rows without a
 * quantity. Every insert is filtered by business_code, by the depots joined through #dpt and by
 * the date range the parameters choose. Nothing is deduplicated, so the caller decides which
 * businesses run and runs each of them once.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    /// <summary>
    /// Builds the all-business report table: CreateTable makes it, each AddS method adds the
    /// document lines of one business (the method's number is the business code the client ticks,
    /// e.g. 1002), and ClearZero drops the lines without a quantity.
    /// </summary>
    public class DABusinessReport
    {
        /// <summary>
        /// data_table is concatenated into the SQL, so it must be a new table name; its columns are
        /// the ones the report's query reads as main.
        /// </summary>
        public void CreateTable(DbReport db, string data_table)
        {
            // The table is created with no check that the name is free, so a second CreateTable
            // with the same name in the same scope fails in SQL Server. The INSERT column list and
            // the SELECT list in AddBusiness follow these columns one for one, in this order; a
            // column added or moved here must be added or moved in both of those lists too. The
            // statement takes no parameters, hence the null.
            db.Execute(@"CREATE TABLE " + data_table + @"(
    id VARCHAR(50),sid VARCHAR(50),supp_id VARCHAR(50),storehouse_id VARCHAR(50),
    bill VARCHAR(50),code VARCHAR(50),ref_code VARCHAR(50),business_type VARCHAR(50),bill_type VARCHAR(50),
    sku_id VARCHAR(50),nums INT,j_cost DECIMAL(18,2),j_price DECIMAL(18,2),x_price DECIMAL(18,2),
    s_price DECIMAL(18,2),discount DECIMAL(18,4),fcalcprice DECIMAL(18,2),out_id VARCHAR(50),in_id VARCHAR(50),
    cr_code VARCHAR(50),cr_name VARCHAR(50),cr_date DATETIME,shk_code VARCHAR(50),shk_name VARCHAR(50),shk_date DATETIME,
    sure_code VARCHAR(50),sure_name VARCHAR(50),sure_date DATETIME)", null);
        }

        /// <summary>
        /// Adds the lines of one business from the business data view, limited to the depots the
        /// user may see and to the chosen date range.
        /// </summary>
        void AddBusiness(DbReport db, string data_table, CloudParamEntity p, string business_code)
        {
            // A new builder for each call keeps one business's SQL and date condition from
            // carrying over into the next business.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            // AddPowerDepot is called before the INSERT is appended, so whatever it adds to the
            // builder comes ahead of the INSERT that joins #dpt; the inner join drops every line
            // whose storehouse_id has no matching id in #dpt.
            sqlBuilder.AddPowerDepot(p);
            // INSERT SELECT adds one row for each matching view row, and the table has no key or
            // unique constraint, so adding the same business twice doubles its lines. A business
            // code with no rows in the view inserts nothing and raises no error.
            sqlBuilder.AppendLine(@"
INSERT INTO " + data_table + @"(id,sid,supp_id,storehouse_id,bill,code,ref_code,business_type,bill_type,sku_id,nums,j_cost,j_price,x_price,s_price,discount,fcalcprice,out_id,in_id,cr_code,cr_name,cr_date,shk_code,shk_name,shk_date,sure_code,sure_name,sure_date)
SELECT a.id,a.sid,a.supp_id,a.storehouse_id,a.bill,a.code,a.ref_code,a.business_type,a.bill_type,a.sku_id,a.nums,a.j_cost,a.j_price,a.x_price,a.s_price,a.discount,a.fcalcprice,a.out_id,a.in_id,a.cr_code,a.cr_name,a.cr_date,a.shk_code,a.shk_name,a.shk_date,a.sure_code,a.sure_name,a.sure_date
FROM dbo.view_report_business AS a (NOLOCK)
INNER JOIN #dpt AS t1 ON t1.id = a.storehouse_id
WHERE a.business_code = @business_code");
            // filter_datetype chooses the date the range applies to: 0 posting, 1 check, 2 making.
            if (p.Get("filter_datetype").Value == "0")
                sqlBuilder.Sql.AppendLine("AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            // Only one of these conditions can match, since each compares the same value with a
            // different constant; any other value, an empty one included, adds no date condition,
            // and the business's lines of every date are inserted.
            if (p.Get("filter_datetype").Value == "1")
                sqlBuilder.Sql.AppendLine("AND a.shk_date BETWEEN @filter_begdate AND @filter_enddate");
            // BETWEEN includes both bounds, so a line dated exactly at filter_begdate or at
            // filter_enddate is kept.
            if (p.Get("filter_datetype").Value == "2")
                sqlBuilder.Sql.AppendLine("AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate");
            // business_code goes in as a parameter, unlike data_table, which is concatenated. The
            // two range values are passed even when no date condition was appended, in which case
            // the SQL simply does not refer to them.
            sqlBuilder.Execute(new
            {
                business_code = business_code,
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }

        /// <summary>
        /// Each AddS method is one fixed business code handed to AddBusiness. For example, AddS1002
        /// with filter_datetype 1 inserts the view's lines with business_code 1002 whose shk_date
        /// lies between filter_begdate and filter_enddate.
        /// </summary>
        public void AddS1002(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1002"); }
        public void AddS1003(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1003"); }
        public void AddS1004(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1004"); }
        public void AddS1005(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1005"); }
        public void AddS1006(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1006"); }
        public void AddS1007(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1007"); }
        public void AddS1008(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1008"); }
        public void AddS1009(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1009"); }
        public void AddS1010(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1010"); }
        public void AddS1011(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1011"); }
        public void AddS1012(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1012"); }
        public void AddS1013(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1013"); }
        public void AddS1014(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1014"); }
        public void AddS1015(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1015"); }
        public void AddS1016(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1016"); }
        public void AddS1017(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1017"); }
        public void AddS1018(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1018"); }
        public void AddS1019(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "1019"); }
        /// <summary>
        /// The 2xxx codes run from 2001 to 2025 with no gaps; each one is a separate INSERT
        /// statement, so adding all of them runs 25 statements against the view.
        /// </summary>
        public void AddS2001(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2001"); }
        public void AddS2002(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2002"); }
        public void AddS2003(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2003"); }
        public void AddS2004(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2004"); }
        public void AddS2005(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2005"); }
        public void AddS2006(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2006"); }
        public void AddS2007(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2007"); }
        public void AddS2008(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2008"); }
        public void AddS2009(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2009"); }
        public void AddS2010(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2010"); }
        public void AddS2011(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2011"); }
        public void AddS2012(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2012"); }
        public void AddS2013(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2013"); }
        public void AddS2014(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2014"); }
        public void AddS2015(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2015"); }
        public void AddS2016(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2016"); }
        public void AddS2017(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2017"); }
        public void AddS2018(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2018"); }
        public void AddS2019(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2019"); }
        public void AddS2020(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2020"); }
        public void AddS2021(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2021"); }
        public void AddS2022(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2022"); }
        public void AddS2023(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2023"); }
        public void AddS2024(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2024"); }
        public void AddS2025(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "2025"); }
        /// <summary>
        /// The filter_datetype in p applies alike to every business added with it, so a single
        /// table holds lines filtered by one kind of date unless p changes between calls.
        /// </summary>
        public void AddS3001(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "3001"); }
        public void AddS3002(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "3002"); }
        public void AddS3003(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "3003"); }
        public void AddS4001(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "4001"); }
        public void AddS4002(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "4002"); }
        public void AddS4003(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "4003"); }
        public void AddS4004(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "4004"); }
        public void AddS5001(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "5001"); }
        public void AddS5002(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "5002"); }
        public void AddS5003(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "5003"); }
        public void AddS5004(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "5004"); }
        public void AddS5005(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "5005"); }
        public void AddS5006(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "5006"); }
        /// <summary>
        /// 6011 is the last code here; since AddBusiness is private, a business code not listed can
        /// only be added through a new public method like these.
        /// </summary>
        public void AddS6001(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "6001"); }
        public void AddS6002(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "6002"); }
        public void AddS6003(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "6003"); }
        public void AddS6004(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "6004"); }
        public void AddS6005(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "6005"); }
        public void AddS6006(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "6006"); }
        public void AddS6007(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "6007"); }
        public void AddS6008(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "6008"); }
        public void AddS6009(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "6009"); }
        public void AddS6010(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "6010"); }
        public void AddS6011(DbReport db, string data_table, CloudParamEntity p) { AddBusiness(db, data_table, p, "6011"); }

        /// <summary>Drops the lines whose quantity is zero or empty.</summary>
        public void ClearZero(DbReport db, string data_table)
        {
            // Only rows already in the table are removed, so this runs after the AddS calls; rows
            // inserted later stay. ISNULL turns a NULL quantity into 0, so rows with NULL and with
            // 0 both go, while negative quantities stay: a line with nums -3 is kept.
            db.Execute("DELETE FROM " + data_table + " WHERE ISNULL(nums,0) = 0", null);
        }
    }
}
