// Stand-in for the framework's SQL builder: a script is appended line by line, after the power
// tables that limit it to what the signed-in user may see; @@temptable in the script names the
// builder's own result table (TableName), which the service reads after the script has run.
using System.Collections.Generic;
using System.Text;

namespace Cloud.Public.Entity
{
    public class SqlBuilderEntity
    {
        readonly DbFactory db;
        readonly Dictionary<string, object> powerParams = new Dictionary<string, object>();

        public StringBuilder Sql { get; } = new StringBuilder();

        public string TableName { get; set; } = "tmp_" + CloudHelper.NewId();

        public SqlBuilderEntity(DbFactory db) { this.db = db; }

        public SqlBuilderEntity AppendLine(string text) { Sql.AppendLine(text); return this; }

        public SqlBuilderEntity Append(string text) { Sql.Append(text); return this; }

        public override string ToString() { return Sql.ToString().Replace("@@temptable", TableName); }

        Dictionary<string, object> Parameters(object param)
        {
            var values = DbFactory.ToParameters(param);
            foreach (var kv in powerParams) if (!values.ContainsKey(kv.Key)) values[kv.Key] = kv.Value;
            return values;
        }

        public int Execute(object param = null) { return db.Execute(ToString(), Parameters(param)); }

        public DbArray Query(object param = null) { return db.Query(ToString(), Parameters(param)); }

        /// <summary>Builds a power table: the ids of table that the user may see, all of them
        /// unless the user is bound to one depot (or merchant, supplier), then that one.</summary>
        void AddPower(string temp, string table, string key, string value)
        {
            powerParams["power_" + key] = value ?? "";
            Sql.AppendLine(string.Format(@"IF OBJECT_ID('tempdb..{0}') IS NOT NULL DROP TABLE {0};
SELECT a.id INTO {0} FROM {1} a WHERE @power_{2} = '' OR a.id = @power_{2};", temp, table, key));
        }

        public void AddPowerDepot(CloudParamEntity p) { AddPower("#dpt", "dbo.b_depot", "depot_id", p.Depot_Id); }

        public void AddPowerSetdpt(CloudParamEntity p) { AddPower("#setdpt", "dbo.b_depot", "depot_id", p.Depot_Id); }

        public void AddPowerGetdpt(CloudParamEntity p) { AddPower("#getdpt", "dbo.b_depot", "depot_id", p.Depot_Id); }

        public void AddPowerMerchant(CloudParamEntity p) { AddPower("#jms", "dbo.b_merchant", "merchant_id", p.Merchant_Id); }

        public void AddPowerSupplier(CloudParamEntity p) { AddPower("#supp", "dbo.b_supplier", "supplier_id", ""); }

        public void AddPowerStyle(CloudParamEntity p) { AddPower("#sty", "dbo.b_style", "style_id", ""); }
    }
}
