// Stand-in for the framework's define-report registration: what a report's first API returns to
// the client, its filters, powers and columns, and in report_query the name of the data method
// that the service calls next with the chosen filters.
using System.Collections.Generic;

namespace Cloud.Public.Entity
{
    public class DefineReportParam
    {
        public EnumDefineParam ParamType { get; set; }
        public string FieldName { get; set; }
        public string Label { get; set; }
        /// <summary>The group of the filter form the filter stands in.</summary>
        public string Description { get; set; }
        /// <summary>The filter's initial value.</summary>
        public object Values { get; set; }
        /// <summary>The values the filter offers to choose from.</summary>
        public object ValueArr { get; set; }
        public bool Required { get; set; }

        public DefineReportParam() { }

        public DefineReportParam(EnumDefineParam type, string name, string label, string remark = null, object input_value = null, object value_arr = null, bool required = false)
        {
            ParamType = type;
            FieldName = name;
            Label = label;
            Description = remark;
            Values = input_value;
            ValueArr = value_arr;
            Required = required;
        }
    }

    public class DefineReportRegister
    {
        public EnumDefineReport report_type { get; set; }
        public string report_query { get; set; }
        public string report_caption { get; set; }
        public string report_comment { get; set; }
        public bool report_col_summary { get; set; } = true;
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

        public DefineReportRegister AddPower(EnumDefinePower power) { powers.Add(power); return this; }

        public DefineReportRegister AddFilter(params DefineReportParam[] filter) { filters.AddRange(filter); return this; }

        public DefineReportRegister AddFilter(IEnumerable<DefineReportParam> filter) { filters.AddRange(filter); return this; }

        public DefineReportRegister AddFields(IEnumerable<CloudFieldEntity> field) { fields.AddRange(field); return this; }

        public DefineReportRegister AddGroupFields(IEnumerable<CustomReportFields> field) { group_fields.AddRange(field); return this; }

        public DefineReportRegister AddSummanyFields(params CustomReportFields[] field) { summany_fields.AddRange(field); return this; }

        public DefineReportRegister AddCrossFields(params CustomReportFields[] field) { cross_fields.AddRange(field); return this; }
    }

    /// <summary>A group of define-reports shown together (levels of one analysis), with the
    /// filters they share.</summary>
    public class DefineReportGroupRegister
    {
        public int Tag { get; set; }
        public List<DefineReportParam> filters { get; set; } = new List<DefineReportParam>();
        public List<DefineReportRegister> reports { get; set; } = new List<DefineReportRegister>();

        public DefineReportGroupRegister AddFilter(params DefineReportParam[] filter) { filters.AddRange(filter); return this; }

        public DefineReportGroupRegister AddReport(DefineReportRegister report) { reports.Add(report); return this; }
    }

    /// <summary>A grid column of the desktop grid layout.</summary>
    public class DevGridViewColumns
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public bool Visible { get; set; } = true;
        public int Width { get; set; }
        public string GroupTitle { get; set; }
        public SummaryItem SummaryItem { get; set; }
    }

    /// <summary>A page of a paged query: its SQL and order, the request's page and, after the
    /// query, its rows and total.</summary>
    public class DbPageTable
    {
        public string Sql { get; set; }
        public string PrimaryKey { get; set; }
        public int PageIndex { get; set; } = 1;
        public int PageSize { get; set; } = 20;
        public int RecordCount { get; set; }
        public DbArray Data { get; set; } = new DbArray();

        public string ToJson() { return JsonHelper.ModelToJson(new { total = RecordCount, rows = Data }); }
    }
}
