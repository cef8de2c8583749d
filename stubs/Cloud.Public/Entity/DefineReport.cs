// Stand-in for the framework's define-report registration: what a report's first API returns to
// the client, its filters, powers and columns, and in report_query the name of the data method
// that the service calls next with the chosen filters.
using System.Collections.Generic;

namespace Cloud.Public.Entity
{
    public class DefineReportParam
    {
        public EnumDefineParam param_type { get; set; }
        public string name { get; set; }
        public string caption { get; set; }
        public string group { get; set; }
        public object value { get; set; }
        public object data { get; set; }
        public bool required { get; set; }

        public DefineReportParam() { }

        public DefineReportParam(EnumDefineParam param_type, string name, string caption, string group, object value = null, object data = null, bool required = false)
        {
            this.param_type = param_type;
            this.name = name;
            this.caption = caption;
            this.group = group;
            this.value = value;
            this.data = data;
            this.required = required;
        }
    }

    public class DefineReportRegister
    {
        public EnumDefineReport report_type { get; set; }
        public string report_query { get; set; }
        public string report_comment { get; set; }
        public bool bySelStates { get; set; }
        public bool bycross { get; set; }
        public bool byshowsub { get; set; }
        public string showsub_apicode { get; set; }
        public bool ShowStyleImage { get; set; }
        public string StyleFieldName { get; set; }
        public string ColorFieldName { get; set; }
        public List<EnumDefinePower> powers { get; set; } = new List<EnumDefinePower>();
        public List<DefineReportParam> filters { get; set; } = new List<DefineReportParam>();
        public List<CloudFieldEntity> fields { get; set; } = new List<CloudFieldEntity>();
        public List<CustomReportFields> group_fields { get; set; } = new List<CustomReportFields>();
        public List<CustomReportFields> summany_fields { get; set; } = new List<CustomReportFields>();
        public List<CustomReportFields> cross_fields { get; set; } = new List<CustomReportFields>();

        public void AddPower(EnumDefinePower power) { powers.Add(power); }

        public void AddFilter(params DefineReportParam[] filter) { filters.AddRange(filter); }

        public void AddFields(IEnumerable<CloudFieldEntity> field) { fields.AddRange(field); }

        public void AddGroupFields(IEnumerable<CustomReportFields> field) { group_fields.AddRange(field); }

        public void AddSummanyFields(IEnumerable<CustomReportFields> field) { summany_fields.AddRange(field); }

        public void AddCrossFields(IEnumerable<CustomReportFields> field) { cross_fields.AddRange(field); }
    }

    /// <summary>A grid column of the desktop grid layout.</summary>
    public class DevGridViewColumns
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public bool Visible { get; set; }
        public int Width { get; set; }
        public string GroupTitle { get; set; }
        public SummaryItem SummaryItem { get; set; }
    }

    /// <summary>A page of a paged query: the request's page and, after the query, its rows and total.</summary>
    public class DbPageTable
    {
        public int PageIndex { get; set; } = 1;
        public int PageSize { get; set; } = 20;
        public int RecordCount { get; set; }
        public DbArray Data { get; set; } = new DbArray();
    }
}
