// Stand-in for the framework's shared business logic and data access that the parts call: the
// company name, bill numbers, the shared report columns of styles and depots, the custom order
// of report values, and the grid-query hooks.
using System.Collections.Generic;
using Cloud.Public.Entity;

namespace Cloud.Public.BusinessLogic.system
{
    public class BLSystem
    {
        /// <summary>The company's name, from the master database.</summary>
        public string CompanyName(DbFactory db)
        {
            return db.QueryItem("SELECT TOP 1 s_name FROM dbo.s_company", null).GetString("s_name");
        }
    }
}

namespace Cloud.Public.DataAccess.system
{
    public class DASystemFormBill
    {
        /// <summary>The next bill number of a table: the date and the day's serial.</summary>
        public string GetCode(DbFactory db, string table, string userId)
        {
            DbObject row = db.QueryItem("SELECT COUNT(1)+1 AS serial FROM " + table + " WHERE CONVERT(DATE,cr_date)=CONVERT(DATE,GETDATE())", null);
            return System.DateTime.Now.ToString("yyyyMMdd") + row.GetInt("serial").ToString("0000");
        }

        /// <summary>The next bill number of a form type (its bill table is named for it).</summary>
        public string GetID(DbFactory db, Cloud.Public.Entity.EnumFormType form, string userId, string id)
        {
            return GetCode(db, form == Cloud.Public.Entity.EnumFormType.RetailSales || form == Cloud.Public.Entity.EnumFormType.零售单 ? "u_retail" : "u_bill", userId);
        }
    }
}

namespace Cloud.Public.BusinessLogic.report
{
    /// <summary>The shared style columns of the reports.</summary>
    public class BLReportBaseFieldsAttr
    {
        public CustomReportFieldsArray GetStyleFields(string alias, bool visible)
        {
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            fields.Add(new CustomReportFields(0, 0, alias + ".styleid", "款式编号", 100, default(EnumFieldSummany), alias + ".styleid", visible));
            fields.Add(new CustomReportFields(0, 0, alias + ".style_name", "款式名称", 120, default(EnumFieldSummany), alias + ".style_name", visible));
            return fields;
        }

        /// <summary>The style's attribute columns (自定义属性), under the names the reports' results give them.</summary>
        public CustomReportFieldsArray GetStyleRisesFields()
        {
            string[] names = { "st_year", "st_month", "st_dl", "st_xl", "st_cloth", "st_xz", "st_type", "st_sex", "st_pitch", "st_patern", "st_bd", "st_selltype", "st_form", "st_stylist", "st_price", "unit", "style_comment" };
            string[] texts = { "款式年份", "款式季节", "款式大类", "款式小类", "款式布种", "款式科目", "款式种类", "款式性别", "款式定位", "款式风格", "款式波段", "款式销售类型", "打板师傅", "设计师", "价格带", "计量单位", "款式备注" };
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            for (int i = 0; i < names.Length; i++) fields.Add(new CustomReportFields(names[i], texts[i], 70));
            return fields;
        }

        public CustomReportFieldsArray GetDepotFields()
        {
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            fields.Add(new CustomReportFields(0, 0, "base_depot.depotid", "店铺编号", 100, default(EnumFieldSummany), "base_depot.depotid"));
            fields.Add(new CustomReportFields(0, 0, "base_depot.depot_name", "店铺名称", 120, default(EnumFieldSummany), "base_depot.depot_name"));
            return fields;
        }
    }
}

namespace Cloud.Public.DataAccess
{
    public class DAPublicReportFields
    {
        /// <summary>Copies the report view of one kind of base data, as far as the user may see it,
        /// into a table of the request's own.</summary>
        void InsertBase(DbFactory db, string table, string view, string power)
        {
            db.Execute(string.Format("SELECT a.* INTO {0} FROM dbo.{1} a WHERE EXISTS({2})", table, view, power), null);
        }

        /// <summary>The styles (base_style), for the reports to join on style_id.</summary>
        public void Insertbase_style(DbFactory db, string table, CloudParamEntity p) { InsertBase(db, table, "view_report_base_style", p.GetStyle(1, "a.id")); }

        /// <summary>The depots with their first-level merchant (base_merc_one).</summary>
        public void Insertbase_merc_one(DbFactory db, string table, CloudParamEntity p) { InsertBase(db, table, "view_report_base_depot_one", p.GetDepot(1, "a.id")); }

        /// <summary>The depots (base_depot).</summary>
        public void Insertbase_depot(DbFactory db, string table, CloudParamEntity p) { InsertBase(db, table, "view_report_base_depot", p.GetDepot(1, "a.id")); }

        /// <summary>Builds the style table (base_style) as Insertbase_style does, then brings its
        /// attribute columns up to date from the style archive.</summary>
        public void UpdateBaseStyle(DbFactory db, string table, CloudParamEntity p)
        {
            Insertbase_style(db, table, p);
            db.Execute(string.Format("UPDATE a SET a.styleid = b.styleid, a.style_name = b.s_name FROM {0} a INNER JOIN dbo.b_style b ON b.id = a.id", table), null);
        }

        /// <summary>The rows of a query the report built.</summary>
        public DbArray QueryData(DbFactory db, string sql) { return db.Query(sql, null); }

        /// <summary>Fills a table's order column with the order the user set for the values of
        /// another column in the custom report settings, after the prefix s1, on the rows the
        /// WHERE clause s2 keeps.</summary>
        public void UpdateMainShowOrder(DbFactory db, string table, string order_column, string value_column, int field_id, string s1, string s2, CloudParamEntity p)
        {
            db.Execute(string.Format(@"UPDATE a SET a.{1} = @s1 + CAST(b.showorder AS VARCHAR(50))
FROM {0} AS a
INNER JOIN dbo.s_custom_report_order b ON b.field_id = @field_id AND b.value = a.{2}
{3}", table, order_column, value_column, s2), new { field_id, s1 });
        }
    }
}

namespace Cloud.Public
{
    /// <summary>The session of the grid query that a grid hook builds its tables in.</summary>
    public class DbSession
    {
        public string TableName { get; set; } = "tmp_" + CloudHelper.NewId();
    }

    /// <summary>The ORDER BY of a grid query: the client's sort field mapped to a column.</summary>
    public class SqlOrderByBuilder
    {
        readonly CloudParamEntity p;
        readonly Dictionary<string, string> columns = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        public string Table { get; private set; }

        public SqlOrderByBuilder(CloudParamEntity p) { this.p = p; }

        public void UseTable(string table) { Table = table; }

        public void Add(string field, string column) { columns[field] = column; }

        public override string ToString()
        {
            string column;
            if (!columns.TryGetValue(p.Get("sort").Value, out column)) return "";
            return " ORDER BY " + column + (p.Get("order").Value.ToLower() == "desc" ? " DESC" : " ASC");
        }
    }

    /// <summary>The hooks of a grid query: its order and the tables it builds and clears.</summary>
    public interface IGridInfoEx
    {
        SqlOrderByBuilder OrderBy(CloudParamEntity p);
        void CreateTable(DbBase db, DbSession ss);
        void ClearTable(DbBase db, DbSession ss);
    }
}
