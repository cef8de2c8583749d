/*
 * Builds one T-SQL batch that recreates the result table named by tablename, fills it with one
 * INSERT…SELECT per business type chosen in businesslist, and then reads it back numbered by
 * typecode and code. GetData decides which blocks to emit. Each block is assembled from GetFilter
 * (the select list), GetTable (the FROM clause with its joins) and GetWhere (the status and date
 * conditions). The @begdate and @enddate variables are declared once before the blocks, and every
 * WHERE clause uses them. The temp tables #dpt, #supp, #getdpt and #setdpt that GetTable joins are
 * not created here, so they must already exist in the batch when the inserts run.
 */
using System.Data;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// 业务单据汇总表
    /// </summary>
    public class DAJXCBillSummaryReport
    {
        /// <summary>
        /// 数据库所有的公共方法见Cloud.Public.DbReport.cs
        /// </summary>
        /// <param name="db">数据库对象 使用参考Cloud.Public.DbLocal.cs</param>
        /// <param name="param">此对象包含登录人权限，和页面填写的过滤条件</param>
        public DataTable GetData(DbReport db, CloudParamEntity param, string tablename, DbObject pdbo)
        {
            // The four AddPower calls are made on the same builder before any report SQL is
            // appended, so whatever they add comes ahead of the inserts.
            var sqlbuilder = new SqlBuilderEntity(db);
            sqlbuilder.AddPowerDepot(param);
            sqlbuilder.AddPowerSupplier(param);
            sqlbuilder.AddPowerSetdpt(param);
            sqlbuilder.AddPowerGetdpt(param);
            DbObject businesslist;
            int billstates;
            int goodsstates;
            // Only the presence of a key in businesslist matters, and the keys are the type codes
            // "0" to "11" as strings. billstates drives the bill-status filter for the sending and
            // posting types, and goodsstates drives the receipt filter for the receiving types.
            businesslist = pdbo.GetObject("businesslist");
            billstates = pdbo.GetInt16("billstates");
            goodsstates = pdbo.GetInt16("goodsstates");
            // The table is dropped and recreated on each call, so a rerun with the same name
            // starts empty. id is an identity column, so each INSERT…SELECT below fills the other
            // 28 columns by position; GetFilter must emit them in exactly this order.
            sqlbuilder.Append(string.Format(@"
IF OBJECT_ID('{0}') <> 0
    DROP TABLE {1}
    ;
CREATE TABLE {2}
(
    id BIGINT IDENTITY(1, 1) PRIMARY KEY
  , typecode INT
  , typename VARCHAR(200)
  , menucode VARCHAR(200)
  , bill_id BIGINT
  , states VARCHAR(200)
  , code VARCHAR(200)
  , cz_code VARCHAR(200)
  , selltype VARCHAR(200)
  , fdepot_code VARCHAR(200)
  , fdepot_name VARCHAR(200)
  , sdepot_code VARCHAR(200)
  , sdepot_name VARCHAR(200)
  , supp_code VARCHAR(200)
  , supp_name VARCHAR(200)
  , depot_code VARCHAR(200)
  , depot_name VARCHAR(200)
  , znums BIGINT
  , spsums NUMERIC(18, 2)
  , cr_name VARCHAR(200)
  , cr_date Date
  , chk_name VARCHAR(200)
  , chk_date Date
  , sure_name VARCHAR(200)
  , sure_date Date
  , comment VARCHAR(200)
  , prn_count INT
  , prn_name VARCHAR(200)
  , prn_date Date
)
;
", tablename, tablename, tablename));
            // @begdater and @enddater are bound at the QueryTable call. Copying them into DATETIME
            // variables here lets every block compare against the same typed values.
            sqlbuilder.Append(@"
DECLARE
    @begdate DATETIME = @begdater
  , @enddate DATETIME = @enddater
;
");
            // Sending types use states 1 (draft, checked and posted labels from chk_sure and
            // sure), address mode 1 with join mode 1, and spsums. Passing -1 as inoutstates
            // matches no GetWhere branch, so only the billstates filter applies.
            if (businesslist.ContainsKey("0")) sqlbuilder.Append(string.Format(@"
INSERT INTO {0}
SELECT
{1}
FROM
{2}
WHERE
{3}
", tablename, GetFilter(0, "商品入库", "1020109", 1, 1, 1), GetTable("u_indepot", 1), GetWhere(billstates, -1, 0)));
            if (businesslist.ContainsKey("1")) sqlbuilder.Append(string.Format(@"
INSERT INTO {0}
SELECT
{1}
FROM
{2}
WHERE
{3}
", tablename, GetFilter(1, "商品退厂", "1020111", 1, 1, 1), GetTable("u_outdepot", 1), GetWhere(billstates, -1, 0)));
            if (businesslist.ContainsKey("2")) sqlbuilder.Append(string.Format(@"
INSERT INTO {0}
SELECT
{1}
FROM
{2}
WHERE
{3}
", tablename, GetFilter(2, "商品发货", "1021002", 1, 2, 1), GetTable("u_sell", 2), GetWhere(billstates, -1, 0)));
            // Receiving types pass -1 as billstates, so only the goodsstates filter applies, and
            // states 2 labels each row by get_sure. For example, goodsstates 1 produces "get_sure
            // < 1" plus a sure_date range.
            if (businesslist.ContainsKey("3")) sqlbuilder.Append(string.Format(@"
INSERT INTO {0}
SELECT
{1}
FROM
{2}
WHERE
{3}
", tablename, GetFilter(3, "发货收货", "1021010", 2, 2, 1), GetTable("u_sell", 2), GetWhere(-1, goodsstates, 0)));
            if (businesslist.ContainsKey("4")) sqlbuilder.Append(string.Format(@"
INSERT INTO {0}
SELECT
{1}
FROM
{2}
WHERE
{3}
", tablename, GetFilter(4, "调拨发货", "1022003", 1, 2, 1), GetTable("u_move", 2), GetWhere(billstates, -1, 0)));
            if (businesslist.ContainsKey("5")) sqlbuilder.Append(string.Format(@"
INSERT INTO {0}
SELECT
{1}
FROM
{2}
WHERE
{3}
", tablename, GetFilter(5, "调拨收货", "1022004", 2, 2, 1), GetTable("u_move", 2), GetWhere(-1, goodsstates, 0)));
            if (businesslist.ContainsKey("6")) sqlbuilder.Append(string.Format(@"
INSERT INTO {0}
SELECT
{1}
FROM
{2}
WHERE
{3}
", tablename, GetFilter(6, "跨区发货", "1022005", 1, 2, 1), GetTable("u_msell", 2), GetWhere(billstates, -1, 0)));
            // This is the only block with sumsstates 2, so its spsums column is filled from
            // main.getspsums.
            if (businesslist.ContainsKey("7")) sqlbuilder.Append(string.Format(@"
INSERT INTO {0}
SELECT
{1}
FROM
{2}
WHERE
{3}
", tablename, GetFilter(7, "跨区收货", "1022006", 2, 2, 2), GetTable("u_msell", 2), GetWhere(-1, goodsstates, 0)));
            if (businesslist.ContainsKey("8")) sqlbuilder.Append(string.Format(@"
INSERT INTO {0}
SELECT
{1}
FROM
{2}
WHERE
{3}
", tablename, GetFilter(8, "退货发货", "1023004", 1, 2, 1), GetTable("u_outindentset", 2), GetWhere(billstates, -1, 0)));
            // Type 9 is split over two tables. This block takes u_outindentset rows that no
            // u_outindent row points back to through cz_id, labels them all with the fixed
            // states-4 label, and filters them with inoutstates 3 (posted, by sure_date). It runs
            // only when goodsstates is 0 or 1.
            if (businesslist.ContainsKey("9") && (goodsstates == 0 || goodsstates == 1)) sqlbuilder.Append(string.Format(@"
INSERT INTO {0}
SELECT
{1}
FROM
{2}
WHERE
{3}
    AND  NOT EXISTS
        (
            SELECT cz_id FROM u_outindent uo WHERE uo.cz_id = main.id
        )
", tablename, GetFilter(9, "退货收货", "1023004", 4, 2, 1), GetTable("u_outindentset", 2), GetWhere(-1, 3, 0)));
            // This block runs for goodsstates 0 or 2 and reads u_outindent, labelled by its own
            // sure flag. For goodsstates 0 it calls GetWhere(0, -1, 0), which filters by cr_date
            // only; for 2 it calls GetWhere(-1, 3, 0), which keeps posted rows by sure_date. Any
            // other goodsstates value emits neither type-9 block.
            if (businesslist.ContainsKey("9") && (goodsstates == 0 || goodsstates == 2)) sqlbuilder.Append(string.Format(@"
INSERT INTO {0}
SELECT
{1}
FROM
{2}
WHERE
{3}
", tablename, GetFilter(9, "退货收货", "1023005", 3, 2, 1), GetTable("u_outindent", 2), GetWhere(goodsstates == 0 ? 0 : -1, goodsstates == 2 ? 3 : -1, 0)));
            if (businesslist.ContainsKey("10")) sqlbuilder.Append(string.Format(@"
INSERT INTO {0}
SELECT
{1}
FROM
{2}
WHERE
{3}
", tablename, GetFilter(10, "店铺销售", "1021008", 1, 3, 1), GetTable("u_retail", 3), GetWhere(billstates, -1, 0)));
            // Only inventory bills with d_type 0 or 1 are included.
            if (businesslist.ContainsKey("11")) sqlbuilder.Append(string.Format(@"
INSERT INTO {0}
SELECT
{1}
FROM
{2}
WHERE
{3}
AND main.d_type in(0,1)
", tablename, GetFilter(11, "盘点差异", "1020113", 1, 3, 1), GetTable("u_inventory", 3), GetWhere(billstates, -1, 0)));
            // oid numbers the rows by typecode, then code. The identity id is left out of the
            // result.
            sqlbuilder.Append(string.Format(@"
SELECT
    ROW_NUMBER() OVER (ORDER BY typecode, code) oid
  , typecode
  , typename
  , menucode
  , bill_id
  , states
  , code
  , cz_code
  , selltype
  , fdepot_code
  , fdepot_name
  , sdepot_code
  , sdepot_name
  , supp_code
  , supp_name
  , depot_code
  , depot_name
  , znums
  , spsums
  , cr_name
  , cr_date
  , chk_name
  , chk_date
  , sure_name
  , sure_date
  , comment
  , prn_count
  , prn_name
  , prn_date
FROM
    {0}
;
", tablename));
            // The property names match @begdater and @enddater. Appending " 23:59:59.997" to the
            // end date makes BETWEEN take in the whole end day, because .997 is the last DATETIME
            // tick before midnight.
            return sqlbuilder.QueryTable(new
            {
                begdater = pdbo.GetString("begdate"),
                enddater = pdbo.GetString("enddate") + " 23:59:59.997"
            });
        }
        /// <summary>
        /// Each mode argument picks one variant of a column group. A value outside the handled ones
        /// adds nothing for that group, so the SELECT would no longer match the table's 28 columns.
        /// </summary>
        private string GetFilter(int typecode, string typename, string menucode, int states, int inoutaddress, int sumsstates)
        {
            var s = new StringBuilder();
            s.Append(string.Format(@"
    {0} typecode
  , '{1}' typename
  , '{2}' menucode
", typecode, typename, menucode));
            s.Append(@"
  , main.id bill_id
");
            // A row that fits none of the WHEN tests, for example chk_sure = 1 with sure above 1,
            // gets NULL states.
            if (states == 1) s.Append(@"
  , CASE WHEN main.chk_sure < 1 THEN '草稿'
         WHEN main.chk_sure = 1
              AND main.sure < 1 THEN '已审核'
         WHEN main.sure = 1 THEN '已登账'
    END states
");
            else if (states == 2) s.Append(@"
  , CASE WHEN main.get_sure < 1 THEN '未收货'
         WHEN main.get_sure > 0 THEN '已收货'
    END states
");
            else if (states == 3) s.Append(@"
  , CASE WHEN main.sure < 1 THEN '未收货'
         WHEN main.sure > 0 THEN '已收货'
    END states
");
            else if (states == 4) s.Append(@"
  , '未收货' states
");
            s.Append(@"
  , main.code
  , main.cz_code
  , main.selltype
");
            // The aliases used here must come from the matching GetTable mode: supplier and depot
            // from mode 1, depot and depot2 from mode 2, and depot only from mode 3. Every call in
            // GetData pairs them 1-1, 2-2 or 3-3. In mode 2, fdepot comes from setdepot_id and
            // sdepot from depot_id.
            if (inoutaddress == 1) s.Append(@"
  , '' fdepot_code
  , '' fdepot_name
  , '' sdepot_code
  , '' sdepot_name
  , supplier.supplierid supp_code
  , supplier.s_name supp_name
  , depot.depotid depot_code
  , depot.s_name depot_name");
            else if (inoutaddress == 2) s.Append(@"
  , depot2.depotid fdepot_code
  , depot2.s_name fdepot_name
  , depot.depotid sdepot_code
  , depot.s_name sdepot_name
  , '' supp_code
  , '' supp_name
  , '' depot_code
  , '' depot_name
");
            else if (inoutaddress == 3) s.Append(@"
  , '' fdepot_code
  , '' fdepot_name
  , '' sdepot_code
  , '' sdepot_name
  , '' supp_code
  , '' supp_name
  , depot.depotid depot_code
  , depot.s_name depot_name
");
            s.Append(@"
  , main.znums
");
            // Mode 2 still fills the spsums column, but from getspsums.
            if (sumsstates == 1) s.Append(@"
  , main.spsums
");
            else if (sumsstates == 2) s.Append(@"
  , main.getspsums
");
            // printinfo comes from a LEFT JOIN, so the three print columns are NULL for bills
            // without a print record.
            s.Append(@"
  , main.cr_name
  , main.cr_date
  , main.chk_name
  , main.chk_date
  , main.sure_name
  , main.sure_date
  , main.comment
  , printinfo.prn_count
  , printinfo.prn_name
  , printinfo.prn_date");
            return s.ToString();
        }
        /// <summary>
        /// searchtype 1 joins depot and supplier permission tables. searchtype 2 joins the
        /// receiving and sending depot permission tables. searchtype 3 joins only the depot
        /// permission table.
        /// </summary>
        private string GetTable(string tablename, int searchtype)
        {
            // The INNER JOINs to the # tables drop any bill whose depot or supplier id is missing
            // from them, which limits rows to the ids listed there. The print LEFT JOIN matches
            // printinfo.code against the bill id and keeps bills without a print record.
            var s = new StringBuilder();
            if (searchtype == 1) s.Append(string.Format(@"
    {0} main
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN #supp supp ON supp.id = main.supplier_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_supplier supplier ON supplier.id = main.supplier_id
LEFT JOIN s_print_info printinfo ON printinfo.code = main.id
", tablename));
            else if (searchtype == 2) s.Append(string.Format(@"
    {0} main
INNER JOIN #getdpt dpt ON dpt.id = main.depot_id
INNER JOIN #setdpt dpt2 ON dpt2.id = main.setdepot_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_depot depot2 ON depot2.id = main.setdepot_id
LEFT JOIN s_print_info printinfo ON printinfo.code = main.id
", tablename));
            else if (searchtype == 3) s.Append(string.Format(@"
    {0} main
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
LEFT JOIN s_print_info printinfo ON printinfo.code = main.id
", tablename));
            return s.ToString();
        }
        private string GetWhere(int billstates, int inoutstates, int businesstype)
        {
            var s = new StringBuilder();
            // Starting with "1 = 1" lets every later condition begin with AND, even when no branch
            // matches.
            s.Append(@" 1 = 1");
            // Each billstates value picks a status and the date column to range on: 0 for all
            // bills by cr_date, 1 for unchecked bills by cr_date, 2 for checked but unposted bills
            // by chk_date, 3 for posted bills by sure_date, and 4 for unposted bills by cr_date,
            // where a NULL sure counts as 0. Any other value, such as -1, adds nothing.
            if (billstates == 0)
            {
                s.Append(@"
    AND main.cr_date BETWEEN @begdate AND @enddate
");
            }
            else if (billstates == 1) s.Append(@"
    AND main.chk_sure < 1
    AND main.cr_date BETWEEN @begdate AND @enddate
");
            else if (billstates == 2) s.Append(@"
    AND main.chk_sure > 0
    AND main.sure < 1
    AND main.chk_date BETWEEN @begdate AND @enddate
");
            else if (billstates == 3) s.Append(@"
    AND main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
");
            else if (billstates == 4) s.Append(@"
    AND ISNULL(main.sure,0) < 1
    AND main.cr_date BETWEEN @begdate AND @enddate
");
            // Modes 0 and 3 produce the same condition. Mode 1 keeps unreceived rows by sure_date
            // and mode 2 keeps received rows by getsure_date. When both billstates and inoutstates
            // match a branch, both conditions are ANDed.
            if (inoutstates == 0)
            {
                s.Append(@"
    AND main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
");
            }
            else if (inoutstates == 1) s.Append(@"
    AND main.get_sure < 1
    AND main.sure_date BETWEEN @begdate AND @enddate
");
            else if (inoutstates == 2) s.Append(@"
    AND main.get_sure > 0
    AND main.getsure_date BETWEEN @begdate AND @enddate
");
            else if (inoutstates == 3) s.Append(@"
    AND main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
");
            return s.ToString();
        }
    }
}
