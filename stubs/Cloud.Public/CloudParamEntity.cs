// Stand-in for the framework's request: the parameters the client sent and the signed-in user.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cloud.Public.Entity;

namespace Cloud.Public
{
    /// <summary>One request parameter; a parameter the client did not send reads as "".</summary>
    public class CloudParameter
    {
        public string Name { get; private set; }
        public string Value { get; private set; }

        public CloudParameter(string name, string value)
        {
            Name = name;
            Value = value ?? "";
        }

        public bool ToBool()
        {
            decimal number;
            if (decimal.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out number)) return number != 0;
            return Value.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public int ToInt()
        {
            decimal number;
            return decimal.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out number) ? (int)number : 0;
        }

        public decimal ToDecimal()
        {
            decimal number;
            return decimal.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out number) ? number : 0;
        }

        public DateTime ToDateTime() { return Convert.ToDateTime(Value); }

        public int AsInt { get { return ToInt(); } }
        public int ToInt32() { return ToInt(); }

        public int AsInt32 { get { return ToInt(); } }
        public bool AsBoolean { get { return ToBool(); } }
        public string AsString { get { return Value; } }

        public override string ToString() { return Value; }
    }

    public class CloudParamEntity
    {
        /// <summary>The parameters in the order they were sent or added; a later one of the same
        /// name overrides an earlier one.</summary>
        public List<CloudParameter> Items { get; } = new List<CloudParameter>();

        public CloudParameter Get(string name)
        {
            return Items.LastOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)) ?? new CloudParameter(name, null);
        }

        public CloudParameter this[string name] { get { return Get(name); } }

        public void Set(string name, object value) { Items.Add(new CloudParameter(name, Convert.ToString(value, CultureInfo.InvariantCulture))); }

        /// <summary>Sets a parameter; the type tells the service how the value is to be read.</summary>
        public void Set(string name, object value, CloudDataType type) { Set(name, value); }

        public bool ContainsKey(string name) { return Items.Any(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)); }

        /// <summary>The request body: the JSON the client sent as "data".</summary>
        public string Data { get { return Get("data").Value; } set { Set("data", value); } }

        public string UserId { get; set; }
        public string User_Id { get { return UserId; } }
        public string UserName { get; set; }
        public EnumUserType UserType { get; set; }
        public string Depot_Id { get; set; }
        public string Merchant_Id { get; set; }
        public string Parent_Id { get; set; }
        public int MenuId { get; set; }
        public string PowerDb_name { get; set; }

        /// <summary>The company's system settings, P-codes to values.</summary>
        public DbObject SystemParams { get; set; } = new DbObject();

        /// <summary>The signed-in user's own settings.</summary>
        public DbObject UserParams { get; set; } = new DbObject();

        public DbObject UserInfo { get; set; } = new DbObject();

        /// <summary>Whether the client sent the parameter with a value.</summary>
        public bool CheckParameter(string name) { return !string.IsNullOrWhiteSpace(Get(name).Value); }

        public bool GetBoolean(string name) { return Get(name).ToBool(); }

        /// <summary>The body of an EXISTS that keeps a column to the rows of a power view that
        /// the signed-in user may see (@power_user_id is bound by the database classes); selection
        /// 1 or 0 asks for the rows picked in the filter or for all the user may see, which the
        /// stand-in does not tell apart.</summary>
        static string Power(string view, string key, string column)
        {
            return "SELECT 1 FROM dbo." + view + " pw WHERE pw.user_id = @power_user_id AND pw." + key + " = " + column;
        }

        public string GetDepot(int selection, string column) { return Power("view_user_depot", "depot_id", column); }

        /// <summary>The sending depots the user may see.</summary>
        public string GetSetdpt(int selection, string column) { return Power("view_user_depot", "depot_id", column); }

        /// <summary>The receiving depots the user may see.</summary>
        public string GetGetdpt(int selection, string column) { return Power("view_user_depot", "depot_id", column); }

        public string GetStyle(int selection, string column) { return Power("view_user_style", "style_id", column); }

        public string GetSupplier(int selection, string column) { return Power("view_user_supplier", "supplier_id", column); }

        public string GetMerchant(int selection, string column) { return Power("view_user_merchant", "merchant_id", column); }

        /// <summary>The name of the stock database, for scripts that read its tables.</summary>
        public string StockDb_name { get { return CloudHelper.StockDB(); } }
    }
}
