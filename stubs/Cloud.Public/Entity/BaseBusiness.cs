// Stand-in for the framework's business-logic base class and the request context it hands each
// API method as "self": the request, the signed-in user, and the services (databases, ids, dates,
// temp tables, messages).
using System;
using System.Threading;

namespace Cloud.Public.Entity
{
    /// <summary>A message the code raises to the client; the request ends with it.</summary>
    public class ResultException : Exception
    {
        public int Code { get; private set; }
        public ResultException(string message) : base(message) { }
        public ResultException(string message, int code) : base(message) { Code = code; }
        public ResultException(int code, string message) : base(message) { Code = code; }
    }

    /// <summary>What the signed-in user may see in the menu the request came from.</summary>
    public class MenuPower
    {
        public bool byViewcost { get; set; }
        public bool byViewpirce { get; set; }
        public bool byExport { get; set; }
    }

    public class CloudContext : CloudParamEntity
    {
        static readonly AsyncLocal<CloudContext> current = new AsyncLocal<CloudContext>();

        /// <summary>The request being served on this thread.</summary>
        public static CloudContext Current { get { return current.Value; } set { current.Value = value; } }

        public CloudParamEntity Params { get { return this; } }

        public CloudContext self { get { return this; } }

        public MenuPower GetMenuPower { get; set; } = new MenuPower();

        public CloudContext FP { get { return this; } }

        /// <summary>The request body as one object; without one, the request's parameters.</summary>
        public DbObject GetDbObject
        {
            get
            {
                string data = Data.Trim();
                if (data.StartsWith("{")) return JsonHelper.JsonToDbObject(data);
                DbObject values = new DbObject();
                foreach (CloudParameter item in Items) values[item.Name] = item.Value;
                return values;
            }
        }

        /// <summary>The request body as a list of objects.</summary>
        public DbArray GetDbArray { get { return JsonHelper.JsonToDbArray(Data); } }

        public string NewId { get { return CloudHelper.NewId(); } }

        public int OrderId { get { return Math.Abs(Guid.NewGuid().GetHashCode()); } }

        public DateTime GetDate { get { return DateTime.Now; } }

        /// <summary>A new temp-table name each time it is read: the tables a job builds in one
        /// request stay apart.</summary>
        public string GetTempTable { get { return "tmp_" + CloudHelper.NewId(); } }

        public DbBase GetDbBase() { return new DbBase(); }
        public DbReport GetDbReport() { return new DbReport(); }
        public DbReportStock GetDbReportStock() { return new DbReportStock(); }
        public DbMaster GetDbMaster() { return new DbMaster(); }
        public DbTemp GetDbTemp() { return new DbTemp(); }
        public DbLog GetDbLog() { return new DbLog(); }
        public DbLabel GetDbLabel() { return new DbLabel(); }

        public void ShowRaiseMessage(string message) { throw new ResultException(message); }

        public void CheckStringParams(string caption, string value, bool required, int code)
        {
            if (required && string.IsNullOrWhiteSpace(value)) throw new ResultException(caption + "不能为空！", code);
        }

        public void CheckIntParams(string caption, object value, bool required, int code)
        {
            int number;
            if (required && (value == null || !int.TryParse(Convert.ToString(value), out number)))
                throw new ResultException(caption + "不能为空！", code);
        }

        public int TableInsert(DbFactory db, string table, object data) { return db.Insert(table, data); }
    }

    public class BaseBusiness
    {
        CloudContext context;

        /// <summary>The request this object serves: the one the service set, else the current one.</summary>
        public CloudContext self { get { return context ?? CloudContext.Current; } set { context = value; } }

        public CloudContext Self { get { return self; } }

        public CloudParamEntity Params { get { return self; } }

        public CloudParameter Get(string name) { return self.Get(name); }

        public string Depot_Id { get { return self.Depot_Id; } }

        public int MenuId { get { return self.MenuId; } }

        public DbReport GetDbReport() { return self.GetDbReport(); }
    }
}
