/*
 * Builds and runs SQL Server batches for a retail sales report with one row per depot and
 * employee, plus one per sale day when summary is 2, split into discount bands. Each public report
 * method follows the same order. It restricts depots by user type, then restricts styles, creates
 * the caller-named table and inserts the total sales per group. It then fills each band's sum
 * column with an UPDATE joined to a grouped subquery and selects the whole table. GetRepot takes
 * its bands and royalty rates from GetDisc rows and sizes the table with GetReportStr. FixGetRepot
 * and NewFixGetRepot use fixed discount cut points. The data object supplies summary, summary2 and
 * the two filter dates, which are bound as query parameters.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;
using System.Text;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// 门店业绩返点报表数据访问
    /// </summary>
    public class DAGuideAchievementReport
    {
        /// <summary>
        /// Band-driven report. The same discdba array both defines the disc/sums/royalty columns
        /// and drives the UPDATE loop, so band i fills columns suffixed _i. With an empty array the
        /// table has no band columns and royalty_sums is 0. The caller supplies tablename, and it
        /// is written directly into every statement.
        /// </summary>
        public DbArray GetRepot(DbReport db, CloudParamEntity param, DbArray discdba, string tablename, DbObject data)
        {
            // The builder collects the whole batch as text. Nothing reaches the database until
            // builder.Query at the end, so the statements run in the order they are appended.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // Depot-type users get a depot restriction through a different call than other users.
            // The statements below join #dpt to keep only the allowed depots, so this step is
            // appended ahead of them.
            if (param.UserType == EnumUserType.Depot)
            {
                builder.AddDptUserDepot(param);

            }
            else
            {
                builder.AddPowerDepot(param);
            }


            // Adds the style restriction before the report SQL. The statements below join #sty
            // through b_clothing.style_id, so only lines whose SKU style is listed there are
            // counted.
            builder.AddPowerStyle(param);

            // Creates the report table. GetReportStr adds four decimal columns per band, so two
            // bands add disc_0_1, disc_0_2, sums_0, royalty_0, disc_1_1, disc_1_2, sums_1 and
            // royalty_1. sale_date is declared in every case but is filled only when summary is 2.
            builder.Append(
            $@"
--IF Object_ID ( 'tempdb..{tablename}' ) <> 0
--  DROP TABLE {tablename}
--  ;

CREATE TABLE {tablename} (
  id bigint IDENTITY
, depot_code varchar(200)
, depot_name varchar(200)
, sale_date date
, use_id varchar(200)
, use_name varchar(200)
--, disc_1_1 decimal
--, disc_1_2 decimal
--, sums_1 decimal
--, royalty_1 decimal
{GetReportStr(discdba)}
, sums decimal(18, 6)
, royalty_sums decimal(18, 6)
)
");

            // Seeds one row per group with the total over all discounts. Lines are priced as nums
            // * s_price when summary2 is below 2, otherwise as nums * x_price. The employee is
            // LEFT JOINed, so lines without one are grouped under a NULL code and name. In SQL
            // Server the ORDER BY of an INSERT ... SELECT sets the order in which IDENTITY ids are
            // given out.
            builder.AppendLine(
                $@"
INSERT INTO
  {tablename} ( depot_code, depot_name{(data.GetInt16("summary") == 2 ? ", sale_date" : "")}, use_id, use_name, sums )
  SELECT
              depot.depotid depot_code
            , depot.s_name depot_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date) sale_date" : "")}
            , emp.code use_id
            , emp.name use_name
            , SUM ( retailsub.nums * {(data.GetInt16("summary2") < 2 ? "retailsub.s_price" : "retailsub.x_price")} ) sums
  FROM
              u_retail retail (NOLOCK)
  INNER JOIN  u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN  b_depot depot ON depot.id = retail.depot_id
  LEFT JOIN   b_employe emp ON emp.id = retailsub.emp_id
  INNER JOIN  #dpt dpt ON dpt.id = retail.depot_id
  INNER JOIN  b_clothing sku ON sku.id = retailsub.clothing_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              retail.sure_date
  BETWEEN     @filter_begdate AND @filter_enddate
  GROUP BY
              depot.depotid
            , depot.s_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date)" : "")}
            , emp.code
            , emp.name
  ORDER BY
              depot.depotid ASC
            {(data.GetInt16("summary") == 2 ? ", sale_date DESC" : "")}
            , emp.code
            , emp.name ASC
;"
            );

            // One UPDATE per band, in the order GetDisc returned them, which is by sort ascending.
            for (int i = 0; i < discdba.Count; i++)
            {
                // Fills band i for each matching row. begin_disc, end_disc and royalty_rate are
                // written into the SQL as literal text. BETWEEN includes both ends, so with bands
                // 0.8–0.9 and 0.9–1.0 a line at 0.9 is counted in both. royalty is the band sum
                // times the rate: 10000 at 0.02 gives 200. Rows are matched on depot code and
                // use_id, plus sale_date when summary is 2. A NULL use_id never equals anything,
                // so those rows keep NULL band values. The same holds for groups with no sales in
                // the band.
                builder.AppendLine(
                    $@"
UPDATE
      {tablename}
SET
      disc_{i}_1 = {discdba[i]["begin_disc"]}
    , disc_{i}_2 = {discdba[i]["end_disc"]}
    , sums_{i} = TT.sums
    , royalty_{i} = TT.royalty
FROM  (
  SELECT
              depot.depotid depot_code
            , depot.s_name depot_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date) sale_date" : "")}
            , emp.code use_id
            , emp.name use_name
            , SUM ( retailsub.nums * {(data.GetInt16("summary2") < 2 ? "retailsub.s_price" : "retailsub.x_price")} ) sums
            , SUM ( retailsub.nums * {(data.GetInt16("summary2") < 2 ? "retailsub.s_price" : "retailsub.x_price")} ) * {discdba[i]["royalty_rate"]} royalty
  FROM
              u_retail retail (NOLOCK)
  INNER JOIN  u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN  b_depot depot ON depot.id = retail.depot_id
  LEFT JOIN   b_employe emp ON emp.id = retailsub.emp_id
  INNER JOIN  #dpt dpt ON dpt.id = retail.depot_id
  INNER JOIN  b_clothing sku ON sku.id = retailsub.clothing_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              retail.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
              AND retailsub.discount
              BETWEEN {discdba[i]["begin_disc"]} AND {discdba[i]["end_disc"]}
  GROUP BY
              depot.depotid
            , depot.s_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date)" : "")}
            , emp.code
            , emp.name
) AS TT
WHERE
      TT.depot_code = {tablename}.depot_code
      {(data.GetInt16("summary") == 2 ? "AND TT.sale_date = " + tablename + ".sale_date" : "")}
      AND TT.use_id = {tablename}.use_id
;
;");
            }

            // Totals the royalty across bands per row. The subquery reads the table by id after
            // all band updates have run. GetReportRoyaltyStr wraps each band column in ISNULL, so
            // a band with no sales adds 0 rather than making the total NULL.
            builder.AppendLine(
                $@"
UPDATE
      {tablename}
SET
      royalty_sums = TT.royalty_sums
FROM  ( SELECT  id, {GetReportRoyaltyStr(discdba)} AS royalty_sums FROM {tablename} ) AS TT
WHERE
      TT.id = {tablename}.id
;"
                );

            // Returns every column, including id and the per-band columns. Because the column set
            // varies with the band count, callers read it by name.
            builder.AppendLine($@"SELECT  * FROM {tablename}");

            // Runs the whole batch with the two dates bound as parameters. They are passed as
            // strings taken from data, and SQL Server converts them when comparing with sure_date.
            return builder.Query(
                new
                {
                    filter_begdate = data.GetString("filter_begdate"),
                    filter_enddate = data.GetString("filter_enddate"),
                }
            );
        }

        /// <summary>
        /// Same column list as the overload below, but it loads the bands itself through GetDisc
        /// instead of taking them from the caller.
        /// </summary>
        private string GetReportStr(DbReport db, CloudParamEntity param)
        {
            DbArray discdba = GetDisc(db, param);

            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < discdba.Count; i++)
            {
                builder.AppendLine(
                    $@"
, disc_{i}_1 decimal(18, 6)
, disc_{i}_2 decimal(18, 6)
, sums_{i} decimal(18, 6)
, royalty_{i} decimal(18, 6)
");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Produces the band column definitions, four decimal(18, 6) columns per band. Each entry
        /// starts with a comma, so the text slots in after use_name in CREATE TABLE. An empty array
        /// yields an empty string and no band columns.
        /// </summary>
        private string GetReportStr(DbArray dba)
        {
            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < dba.Count; i++)
            {
                builder.AppendLine(
                    $@"
, disc_{i}_1 decimal(18, 6)
, disc_{i}_2 decimal(18, 6)
, sums_{i} decimal(18, 6)
, royalty_{i} decimal(18, 6)
");
            }
            return builder.ToString();
        }
        /// <summary>
        /// Builds the royalty-total expression. For three bands it yields " ISNULL(royalty_0,0) +
        /// ISNULL(royalty_1,0) + ISNULL(royalty_2,0) ".
        /// </summary>
        private string GetReportRoyaltyStr(DbArray dba)
        {
            StringBuilder builder = new StringBuilder();
            // Each term ends in " +". The trailing operator is cut below.
            for (int i = 0; i < dba.Count; i++)
            {
                builder.Append($" ISNULL(royalty_{i},0) +");
            }
            // With no bands there is nothing to add, so the expression is the literal 0 and
            // royalty_sums becomes 0.
            if (builder.Length == 0)
            {
                return "0";
            }
            // Drops only the last character, the final "+", and leaves a trailing space that SQL
            // ignores.
            return builder.ToString().Substring(0, builder.ToString().Length - 1);
        }
        /// <summary>
        /// Loads the discount bands used by GetRepot. It reads the rows of the header or headers
        /// whose sure_date equals the latest sure_date among headers with sure &gt; 0. If no header
        /// has sure &gt; 0, MAX yields NULL, nothing matches, and the result is empty.
        /// </summary>
        public DbArray GetDisc(DbReport db, CloudParamEntity param)
        {
            StringBuilder sb = new StringBuilder();
            // The order by sort fixes each band's index, so the first row by sort becomes disc_0 /
            // sums_0 / royalty_0 in GetRepot. TOP 1 over a single MAX value returns that one
            // value.
            sb.Append(@"
SELECT
            caarsub.id
          , caarsub.code
          , caarsub.s_name
          , caarsub.begin_disc
          , caarsub.end_disc
          , caarsub.royalty_rate
          , caarsub.sort
FROM
            c_ata_achievementroyalty caar
INNER JOIN  c_ata_achievementroyaltysub caarsub ON caarsub.code = caar.id
WHERE
            sure_date = ( SELECT  TOP 1 MAX ( sure_date ) FROM c_ata_achievementroyalty WHERE sure > 0 )
ORDER BY
            caarsub.sort ASC
;
");
            // Runs the query directly on db with no parameters and without the depot or style
            // restriction.
            return db.Query(sb.ToString(), new { });
        }

        /// <summary>
        /// Fixed four-band report with no royalty. Its steps match GetRepot: a restriction call, a
        /// base insert, per-band updates, then select. The band edges are hard-coded here instead
        /// of read from GetDisc.
        /// </summary>
        public DbArray FixGetRepot(DbReport db, CloudParamEntity param,string tablename,DbObject data)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // Depot-type users take a different restriction path. The #dpt join in every statement
            // below depends on this step coming first.
            if (param.UserType == EnumUserType.Depot)
            {
                builder.AddDptUserDepot(param);

            }
            else
            {
                builder.AddPowerDepot(param);
            }

     
            // Must also precede the SQL, since each statement joins #sty.
            builder.AddPowerStyle(param);

        
     
            // The four band columns are fixed, so the table shape does not depend on any data.
            // sale_date is filled only when summary is 2.
            builder.Append(
            $@"
CREATE TABLE {tablename} (
  id bigint IDENTITY
, depot_code varchar(200)
, depot_name varchar(200)
, sale_date date
, use_id varchar(200)
, use_name varchar(200)
, sums_100u decimal(18, 6)
, sums_95u decimal(18, 6)
, sums_90u decimal(18, 6)
, sums_90d decimal(18, 6)
, sums decimal(18, 6)
)
");

            // Seeds the total per group over all discounts, priced by s_price or x_price depending
            // on summary2. Band columns stay NULL until the updates below set them.
            builder.AppendLine(
                $@"
INSERT INTO
  {tablename} ( depot_code, depot_name{(data.GetInt16("summary") == 2 ? ", sale_date" : "")}, use_id, use_name, sums )
  SELECT
              depot.depotid depot_code
            , depot.s_name depot_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date) sale_date" : "")}
            , emp.code use_id
            , emp.name use_name
            , SUM ( retailsub.nums * {(data.GetInt16("summary2") < 2 ? "retailsub.s_price" : "retailsub.x_price")} ) sums
  FROM
              u_retail retail (NOLOCK)
  INNER JOIN  u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN  b_depot depot ON depot.id = retail.depot_id
  LEFT JOIN   b_employe emp ON emp.id = retailsub.emp_id
  INNER JOIN  #dpt dpt ON dpt.id = retail.depot_id
  INNER JOIN  b_clothing sku ON sku.id = retailsub.clothing_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              retail.sure_date
  BETWEEN     @filter_begdate AND @filter_enddate
  GROUP BY
              depot.depotid
            , depot.s_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date)" : "")}
            , emp.code
            , emp.name
  ORDER BY
              depot.depotid ASC
            {(data.GetInt16("summary") == 2 ? ", sale_date DESC" : "")}
            , emp.code
            , emp.name ASC
;"
            );

            // Full-price band. A NULL discount counts as 1 here, so undiscounted lines land in
            // sums_100u. A NULL discount fails the comparisons in the other bands.
            builder.AppendLine(
                $@"
UPDATE
      {tablename}
SET
      sums_100u = TT.sums
FROM  (
  SELECT
              depot.depotid depot_code
            , depot.s_name depot_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date) sale_date" : "")}
            , emp.code use_id
            , emp.name use_name
            , SUM ( retailsub.nums * {(data.GetInt16("summary2") < 2 ? "retailsub.s_price" : "retailsub.x_price")} ) sums
  FROM
              u_retail retail (NOLOCK)
  INNER JOIN  u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN  b_depot depot ON depot.id = retail.depot_id
  LEFT JOIN   b_employe emp ON emp.id = retailsub.emp_id
  INNER JOIN  #dpt dpt ON dpt.id = retail.depot_id
  INNER JOIN  b_clothing sku ON sku.id = retailsub.clothing_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              retail.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
              AND ISNULL(retailsub.discount,1) >= 1
  GROUP BY
              depot.depotid
            , depot.s_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date)" : "")}
            , emp.code
            , emp.name
) AS TT
WHERE
      TT.depot_code = {tablename}.depot_code
      {(data.GetInt16("summary") == 2 ? "AND TT.sale_date = " + tablename + ".sale_date" : "")}
      AND TT.use_id = {tablename}.use_id
;
;");

            // Band from 0.95 up to just below 1. A line at discount 0.97 is summed into sums_95u.
            builder.AppendLine(
                $@"
UPDATE
      {tablename}
SET
      sums_95u = TT.sums
FROM  (
  SELECT
              depot.depotid depot_code
            , depot.s_name depot_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date) sale_date" : "")}
            , emp.code use_id
            , emp.name use_name
            , SUM ( retailsub.nums * {(data.GetInt16("summary2") < 2 ? "retailsub.s_price" : "retailsub.x_price")} ) sums
  FROM
              u_retail retail (NOLOCK)
  INNER JOIN  u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN  b_depot depot ON depot.id = retail.depot_id
  LEFT JOIN   b_employe emp ON emp.id = retailsub.emp_id
  INNER JOIN  #dpt dpt ON dpt.id = retail.depot_id
  INNER JOIN  b_clothing sku ON sku.id = retailsub.clothing_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              retail.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
              AND retailsub.discount
              BETWEEN 0.95 AND 0.9999999999
  GROUP BY
              depot.depotid
            , depot.s_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date)" : "")}
            , emp.code
            , emp.name
) AS TT
WHERE
      TT.depot_code = {tablename}.depot_code
      {(data.GetInt16("summary") == 2 ? "AND TT.sale_date = " + tablename + ".sale_date" : "")}
      AND TT.use_id = {tablename}.use_id
;
;");

            // Band from 0.9 up to just below 0.95. A line at 0.92 goes to sums_90u, and one at
            // exactly 0.95 goes to sums_95u instead.
            builder.AppendLine(
                $@"
UPDATE
      {tablename}
SET
      sums_90u = TT.sums
FROM  (
  SELECT
              depot.depotid depot_code
            , depot.s_name depot_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date) sale_date" : "")}
            , emp.code use_id
            , emp.name use_name
            , SUM ( retailsub.nums * {(data.GetInt16("summary2") < 2 ? "retailsub.s_price" : "retailsub.x_price")} ) sums
  FROM
              u_retail retail (NOLOCK)
  INNER JOIN  u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN  b_depot depot ON depot.id = retail.depot_id
  LEFT JOIN   b_employe emp ON emp.id = retailsub.emp_id
  INNER JOIN  #dpt dpt ON dpt.id = retail.depot_id
  INNER JOIN  b_clothing sku ON sku.id = retailsub.clothing_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              retail.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
              AND retailsub.discount
              BETWEEN 0.9 AND 0.9499999999
  GROUP BY
              depot.depotid
            , depot.s_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date)" : "")}
            , emp.code
            , emp.name
) AS TT
WHERE
      TT.depot_code = {tablename}.depot_code
      {(data.GetInt16("summary") == 2 ? "AND TT.sale_date = " + tablename + ".sale_date" : "")}
      AND TT.use_id = {tablename}.use_id
;");

            // Everything under 0.9, for example 0.7, goes to sums_90d. Groups with no such lines
            // find no match and keep NULL.
            builder.AppendLine(
                $@"
UPDATE
      {tablename}
SET
      sums_90d = TT.sums
FROM  (
  SELECT
              depot.depotid depot_code
            , depot.s_name depot_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date) sale_date" : "")}
            , emp.code use_id
            , emp.name use_name
            , SUM ( retailsub.nums * {(data.GetInt16("summary2") < 2 ? "retailsub.s_price" : "retailsub.x_price")} ) sums
  FROM
              u_retail retail (NOLOCK)
  INNER JOIN  u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN  b_depot depot ON depot.id = retail.depot_id
  LEFT JOIN   b_employe emp ON emp.id = retailsub.emp_id
  INNER JOIN  #dpt dpt ON dpt.id = retail.depot_id
  INNER JOIN  b_clothing sku ON sku.id = retailsub.clothing_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              retail.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
              AND retailsub.discount < 0.9
  GROUP BY
              depot.depotid
            , depot.s_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date)" : "")}
            , emp.code
            , emp.name
) AS TT
WHERE
      TT.depot_code = {tablename}.depot_code
      {(data.GetInt16("summary") == 2 ? "AND TT.sale_date = " + tablename + ".sale_date" : "")}
      AND TT.use_id = {tablename}.use_id
;");

            // Returns all columns. sums is the group total, and the four band columns each hold a
            // part of it.
            builder.AppendLine($@"SELECT  * FROM {tablename}");

            // Executes the batch, binding the two filter dates from data as string parameters.
            return builder.Query(
                new
                {
                    filter_begdate = data.GetString("filter_begdate"),
                    filter_enddate = data.GetString("filter_enddate"),
                }
            );
        }
        /// <summary>
        /// Fixed seven-band variant of FixGetRepot with finer steps below full price. Its statement
        /// order and matching rules are the same, and only the band edges and column names differ.
        /// </summary>
        public DbArray NewFixGetRepot(DbReport db, CloudParamEntity param,string tablename, DbObject data)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // Picks the depot restriction by user type, ahead of the SQL that joins #dpt.
            if (param.UserType == EnumUserType.Depot)
            {
                builder.AddDptUserDepot(param);

            }
            else
            {
                builder.AddPowerDepot(param);
            }


            // Adds the style restriction, ahead of the SQL that joins #sty.
            builder.AddPowerStyle(param);

            // Seven fixed band columns plus the total. sale_date is used only when summary is 2.
            builder.Append(
            $@"
CREATE TABLE {tablename} (
  id bigint IDENTITY
, depot_code varchar(200)
, depot_name varchar(200)
, sale_date date
, use_id varchar(200)
, use_name varchar(200)
, sums_100u decimal(18, 6)
, sums_80u decimal(18, 6)
, sums_60u decimal(18, 6)
, sums_50u decimal(18, 6)
, sums_40u decimal(18, 6)
, sums_30u decimal(18, 6)
, sums_30d decimal(18, 6)
, sums decimal(18, 6)
)
");

            // Seeds the per-group totals that the band updates below split by discount, using the
            // same grouping and price choice.
            builder.AppendLine(
                $@"
INSERT INTO
  {tablename} ( depot_code, depot_name{(data.GetInt16("summary") == 2 ? ", sale_date" : "")}, use_id, use_name, sums )
  SELECT
              depot.depotid depot_code
            , depot.s_name depot_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date) sale_date" : "")}
            , emp.code use_id
            , emp.name use_name
            , SUM ( retailsub.nums * {(data.GetInt16("summary2") < 2 ? "retailsub.s_price" : "retailsub.x_price")} ) sums
  FROM
              u_retail retail (NOLOCK)
  INNER JOIN  u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN  b_depot depot ON depot.id = retail.depot_id
  LEFT JOIN   b_employe emp ON emp.id = retailsub.emp_id
  INNER JOIN  #dpt dpt ON dpt.id = retail.depot_id
  INNER JOIN  b_clothing sku ON sku.id = retailsub.clothing_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              retail.sure_date
  BETWEEN     @filter_begdate AND @filter_enddate
  GROUP BY
              depot.depotid
            , depot.s_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date)" : "")}
            , emp.code
            , emp.name
  ORDER BY
              depot.depotid ASC
            {(data.GetInt16("summary") == 2 ? ", sale_date DESC" : "")}
            , emp.code
            , emp.name ASC
;"
            );

            // Full price, with a NULL discount treated as 1. Lines at discount 1.0 and lines with
            // no discount both land in sums_100u.
            builder.AppendLine(
                $@"
UPDATE
      {tablename}
SET
      sums_100u = TT.sums
FROM  (
  SELECT
              depot.depotid depot_code
            , depot.s_name depot_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date) sale_date" : "")}
            , emp.code use_id
            , emp.name use_name
            , SUM ( retailsub.nums * {(data.GetInt16("summary2") < 2 ? "retailsub.s_price" : "retailsub.x_price")} ) sums
  FROM
              u_retail retail (NOLOCK)
  INNER JOIN  u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN  b_depot depot ON depot.id = retail.depot_id
  LEFT JOIN   b_employe emp ON emp.id = retailsub.emp_id
  INNER JOIN  #dpt dpt ON dpt.id = retail.depot_id
  INNER JOIN  b_clothing sku ON sku.id = retailsub.clothing_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              retail.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
              AND ISNULL(retailsub.discount,1) >= 1
  GROUP BY
              depot.depotid
            , depot.s_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date)" : "")}
            , emp.code
            , emp.name
) AS TT
WHERE
      TT.depot_code = {tablename}.depot_code
      {(data.GetInt16("summary") == 2 ? "AND TT.sale_date = " + tablename + ".sale_date" : "")}
      AND TT.use_id = {tablename}.use_id
;");

            // Band from 0.8 up to just below 1. A line at 0.85 goes to sums_80u.
            builder.AppendLine(
                $@"
UPDATE
      {tablename}
SET
      sums_80u = TT.sums
FROM  (
  SELECT
              depot.depotid depot_code
            , depot.s_name depot_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date) sale_date" : "")}
            , emp.code use_id
            , emp.name use_name
            , SUM ( retailsub.nums * {(data.GetInt16("summary2") < 2 ? "retailsub.s_price" : "retailsub.x_price")} ) sums
  FROM
              u_retail retail (NOLOCK)
  INNER JOIN  u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN  b_depot depot ON depot.id = retail.depot_id
  LEFT JOIN   b_employe emp ON emp.id = retailsub.emp_id
  INNER JOIN  #dpt dpt ON dpt.id = retail.depot_id
  INNER JOIN  b_clothing sku ON sku.id = retailsub.clothing_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              retail.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
              AND retailsub.discount
              BETWEEN 0.8 AND 0.9999999999
  GROUP BY
              depot.depotid
            , depot.s_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date)" : "")}
            , emp.code
            , emp.name
) AS TT
WHERE
      TT.depot_code = {tablename}.depot_code
      {(data.GetInt16("summary") == 2 ? "AND TT.sale_date = " + tablename + ".sale_date" : "")}
      AND TT.use_id = {tablename}.use_id
;
;");

            // Band from 0.6 up to just below 0.8. A line at 0.65 goes to sums_60u, and one at
            // exactly 0.8 goes to sums_80u.
            builder.AppendLine(
                $@"
UPDATE
      {tablename}
SET
      sums_60u = TT.sums
FROM  (
  SELECT
              depot.depotid depot_code
            , depot.s_name depot_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date) sale_date" : "")}
            , emp.code use_id
            , emp.name use_name
            , SUM ( retailsub.nums * {(data.GetInt16("summary2") < 2 ? "retailsub.s_price" : "retailsub.x_price")} ) sums
  FROM
              u_retail retail (NOLOCK)
  INNER JOIN  u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN  b_depot depot ON depot.id = retail.depot_id
  LEFT JOIN   b_employe emp ON emp.id = retailsub.emp_id
  INNER JOIN  #dpt dpt ON dpt.id = retail.depot_id
  INNER JOIN  b_clothing sku ON sku.id = retailsub.clothing_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              retail.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
              AND retailsub.discount
              BETWEEN 0.6 AND 0.7999999999
  GROUP BY
              depot.depotid
            , depot.s_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date)" : "")}
            , emp.code
            , emp.name
) AS TT
WHERE
      TT.depot_code = {tablename}.depot_code
      {(data.GetInt16("summary") == 2 ? "AND TT.sale_date = " + tablename + ".sale_date" : "")}
      AND TT.use_id = {tablename}.use_id
;
;");

            // Band from 0.5 up to just below 0.6.
            builder.AppendLine(
                $@"
UPDATE
      {tablename}
SET
      sums_50u = TT.sums
FROM  (
  SELECT
              depot.depotid depot_code
            , depot.s_name depot_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date) sale_date" : "")}
            , emp.code use_id
            , emp.name use_name
            , SUM ( retailsub.nums * {(data.GetInt16("summary2") < 2 ? "retailsub.s_price" : "retailsub.x_price")} ) sums
  FROM
              u_retail retail (NOLOCK)
  INNER JOIN  u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN  b_depot depot ON depot.id = retail.depot_id
  LEFT JOIN   b_employe emp ON emp.id = retailsub.emp_id
  INNER JOIN  #dpt dpt ON dpt.id = retail.depot_id
  INNER JOIN  b_clothing sku ON sku.id = retailsub.clothing_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              retail.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
              AND retailsub.discount
              BETWEEN 0.5 AND 0.5999999999
  GROUP BY
              depot.depotid
            , depot.s_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date)" : "")}
            , emp.code
            , emp.name
) AS TT
WHERE
      TT.depot_code = {tablename}.depot_code
      {(data.GetInt16("summary") == 2 ? "AND TT.sale_date = " + tablename + ".sale_date" : "")}
      AND TT.use_id = {tablename}.use_id
;
;");

            // Band from 0.4 up to just below 0.5. A line at 0.45 goes to sums_40u.
            builder.AppendLine(
                $@"
UPDATE
      {tablename}
SET
      sums_40u = TT.sums
FROM  (
  SELECT
              depot.depotid depot_code
            , depot.s_name depot_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date) sale_date" : "")}
            , emp.code use_id
            , emp.name use_name
            , SUM ( retailsub.nums * {(data.GetInt16("summary2") < 2 ? "retailsub.s_price" : "retailsub.x_price")} ) sums
  FROM
              u_retail retail (NOLOCK)
  INNER JOIN  u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN  b_depot depot ON depot.id = retail.depot_id
  LEFT JOIN   b_employe emp ON emp.id = retailsub.emp_id
  INNER JOIN  #dpt dpt ON dpt.id = retail.depot_id
  INNER JOIN  b_clothing sku ON sku.id = retailsub.clothing_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              retail.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
              AND retailsub.discount
              BETWEEN 0.4 AND 0.4999999999
  GROUP BY
              depot.depotid
            , depot.s_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date)" : "")}
            , emp.code
            , emp.name
) AS TT
WHERE
      TT.depot_code = {tablename}.depot_code
      {(data.GetInt16("summary") == 2 ? "AND TT.sale_date = " + tablename + ".sale_date" : "")}
      AND TT.use_id = {tablename}.use_id
;
;");

            // Band from 0.3 up to just below 0.4.
            builder.AppendLine(
                $@"
UPDATE
      {tablename}
SET
      sums_30u = TT.sums
FROM  (
  SELECT
              depot.depotid depot_code
            , depot.s_name depot_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date) sale_date" : "")}
            , emp.code use_id
            , emp.name use_name
            , SUM ( retailsub.nums * {(data.GetInt16("summary2") < 2 ? "retailsub.s_price" : "retailsub.x_price")} ) sums
  FROM
              u_retail retail (NOLOCK)
  INNER JOIN  u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN  b_depot depot ON depot.id = retail.depot_id
  LEFT JOIN   b_employe emp ON emp.id = retailsub.emp_id
  INNER JOIN  #dpt dpt ON dpt.id = retail.depot_id
  INNER JOIN  b_clothing sku ON sku.id = retailsub.clothing_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              retail.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
              AND retailsub.discount
              BETWEEN 0.3 AND 0.3999999999
  GROUP BY
              depot.depotid
            , depot.s_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date)" : "")}
            , emp.code
            , emp.name
) AS TT
WHERE
      TT.depot_code = {tablename}.depot_code
      {(data.GetInt16("summary") == 2 ? "AND TT.sale_date = " + tablename + ".sale_date" : "")}
      AND TT.use_id = {tablename}.use_id
;
;");

            // Everything under 0.3, for example 0.25, goes to sums_30d. NULL discounts are not
            // counted here.
            builder.AppendLine(
                $@"
UPDATE
      {tablename}
SET
      sums_30d = TT.sums
FROM  (
  SELECT
              depot.depotid depot_code
            , depot.s_name depot_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date) sale_date" : "")}
            , emp.code use_id
            , emp.name use_name
            , SUM ( retailsub.nums * {(data.GetInt16("summary2") < 2 ? "retailsub.s_price" : "retailsub.x_price")} ) sums
  FROM
              u_retail retail (NOLOCK)
  INNER JOIN  u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
  INNER JOIN  b_depot depot ON depot.id = retail.depot_id
  LEFT JOIN   b_employe emp ON emp.id = retailsub.emp_id
  INNER JOIN  #dpt dpt ON dpt.id = retail.depot_id
  INNER JOIN  b_clothing sku ON sku.id = retailsub.clothing_id
  INNER JOIN  #sty sty ON sty.id = sku.style_id
  WHERE
              retail.sure_date
              BETWEEN @filter_begdate AND @filter_enddate
              AND retailsub.discount < 0.3
  GROUP BY
              depot.depotid
            , depot.s_name
            {(data.GetInt16("summary") == 2 ? ", CAST(retail.sure_date AS date)" : "")}
            , emp.code
            , emp.name
) AS TT
WHERE
      TT.depot_code = {tablename}.depot_code
      {(data.GetInt16("summary") == 2 ? "AND TT.sale_date = " + tablename + ".sale_date" : "")}
      AND TT.use_id = {tablename}.use_id
;");

            // Returns the table with all seven band columns alongside the total.
            builder.AppendLine($@"SELECT  * FROM {tablename}");

            // Runs the whole batch, with both filter dates bound as parameters from data.
            return builder.Query(
                new
                {
                    filter_begdate = data.GetString("filter_begdate"),
                    filter_enddate = data.GetString("filter_enddate"),
                }
            );
        }
    }
}
