// Stand-in for the framework's SQL builder: a script is appended line by line, after the power
// tables that limit it to what the signed-in user may see; @@temptable in the script names the
// builder's own result table (TableName), which the service reads after the script has run.
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Cloud.Public.Entity
{
    public class SqlBuilderEntity
    {
        readonly DbFactory db;

        public StringBuilder Sql { get; set; } = new StringBuilder();

        public string TableName { get; set; } = "tmp_" + CloudHelper.NewId();

        public SqlBuilderEntity(DbFactory db) { this.db = db; }

        readonly CloudParamEntity p;

        /// <summary>A builder for the request p: its ##power@dpt, ##power@setdpt, ##power@getdpt and
        /// ##power@sty tables are the depots and styles the signed-in user may see (id, selection, access).</summary>
        public SqlBuilderEntity(DbFactory db, CloudParamEntity p) : this(db) { this.p = p; }

        public SqlBuilderEntity AppendLine(string text) { Sql.AppendLine(text); return this; }

        public SqlBuilderEntity Append(string text) { Sql.Append(text); return this; }

        public SqlBuilderEntity AppendFormat(string format, params object[] args) { Sql.AppendFormat(format, args); return this; }

        /// <summary>A condition appended where the script stands.</summary>
        public SqlBuilderEntity AddWhere(string condition) { Sql.AppendLine(condition); return this; }

        /// <summary>The script as sent: @@temptable is the builder's table, @@dblabel and @@dbstock the
        /// label and stock databases, and a ##power@ table of the request the rows the user may see.</summary>
        public override string ToString()
        {
            string sql = Sql.ToString().Replace("@@temptable", TableName).Replace("@@dblabel", CloudHelper.LabelDB()).Replace("@@dbstock", CloudHelper.StockDB());
            if (p == null) return sql;
            return Regex.Replace(sql, @"##power@(setdpt|getdpt|dpt|sty)\b", m => m.Groups[1].Value == "sty"
                ? "(SELECT a.style_id AS id, 1 AS selection, 1 AS access FROM dbo.view_user_style a WHERE a.user_id = @power_user_id)"
                : "(SELECT a.depot_id AS id, 1 AS selection, 1 AS access FROM dbo.view_user_depot a WHERE a.user_id = @power_user_id)");
        }

        /// <summary>The script built so far, as it is sent.</summary>
        public string ToSql() { return ToString(); }

        public int Execute(object param = null) { return db.Execute(ToString(), param); }

        public DbArray Query(object param = null) { return db.Query(ToString(), param); }

        /// <summary>A grid query: the grid builds its tables in the session, the script is read in
        /// the order the request asks for (sort, order), and the grid clears its tables again.</summary>
        public DbArray Query(IGridInfoEx grid)
        {
            if (grid == null) return Query((object)null);
            DbSession session = new DbSession();
            grid.CreateTable((DbBase)db, session);
            try { return db.Query(ToString() + grid.OrderBy(CloudContext.Current).ToString(), null); }
            finally { grid.ClearTable((DbBase)db, session); }
        }

        public DbObject QueryItem(object param = null) { return db.QueryItem(ToString(), param); }

        public DataTable QueryTable(object param = null) { return db.QueryTable(ToString(), param); }

        /// <summary>The script's result sets, one table for each SELECT that returns rows.</summary>
        public DataSet QueryDataSet(object param = null) { return db.QueryDataSet(ToString(), param); }

        /// <summary>Builds a power table: the ids of a power view that the signed-in user may see.</summary>
        void AddPower(string temp, string view, string key)
        {
            Sql.AppendLine(string.Format(@"IF OBJECT_ID('tempdb..{0}') IS NOT NULL DROP TABLE {0};
SELECT DISTINCT a.{2} AS id INTO {0} FROM dbo.{1} a WHERE a.user_id = @power_user_id;", temp, view, key));
        }

        public void AddPowerDepot(CloudParamEntity p) { AddPower("#dpt", "view_user_depot", "depot_id"); }

        /// <summary>The depots of a shop or warehouse user, into #dpt as AddPowerDepot does.</summary>
        public void AddPowerDepot2(CloudParamEntity p) { AddPower("#dpt", "view_user_depot2", "depot_id"); }

        /// <summary>A department user's depots, into #dpt as AddPowerDepot does.</summary>
        public void AddDptUserDepot(CloudParamEntity p) { AddPower("#dpt", "view_dpt_user_depot", "depot_id"); }

        public void AddPowerSetdpt(CloudParamEntity p) { AddPower("#setdpt", "view_user_depot", "depot_id"); }

        public void AddPowerGetdpt(CloudParamEntity p) { AddPower("#getdpt", "view_user_depot", "depot_id"); }

        public void AddPowerMerchant(CloudParamEntity p) { AddPower("#jms", "view_user_merchant", "merchant_id"); }

        public void AddPowerSupplier(CloudParamEntity p) { AddPower("#supp", "view_user_supplier", "supplier_id"); }

        public void AddPowerStyle(CloudParamEntity p) { AddPower("#sty", "view_user_style", "style_id"); }

        /// <summary>Keeps the rows whose style column the user may see.</summary>
        public void SetPowerStyle(CloudParamEntity p, string column) { Sql.AppendLine(" AND EXISTS(" + p.GetStyle(1, column) + ")"); }

        /// <summary>Keeps the rows whose depot column the user may see.</summary>
        public void SetPowerDepot(CloudParamEntity p, string column) { Sql.AppendLine(" AND EXISTS(" + p.GetDepot(1, column) + ")"); }
    }
}
