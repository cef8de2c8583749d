// Stand-in for the framework's custom-report columns: each column is a field with its caption,
// width, how it is summed, and the SQL expression it is read from.
using System.Collections.Generic;
using System.Linq;

namespace Cloud.Public.Entity
{
    public class CustomReportFields
    {
        public int id { get; set; }
        public int parent_id { get; set; }
        public string field { get; set; }
        public string caption { get; set; }
        public int width { get; set; }
        public EnumFieldSummany summany { get; set; }
        public string expression { get; set; }
        public bool visible { get; set; } = true;
        public bool groupable { get; set; } = true;
        public bool calc { get; set; }
        public string group_expression { get; set; }
        public string order_expression { get; set; }

        public CustomReportFields() { }

        public CustomReportFields(string field, string caption, int width, EnumFieldSummany summany = default(EnumFieldSummany), string expression = "", string group_expression = "")
        {
            this.field = field;
            this.caption = caption;
            this.width = width;
            this.summany = summany;
            this.expression = expression;
            this.group_expression = group_expression;
        }

        public CustomReportFields(int id, int parent_id, string field, string caption, int width, EnumFieldSummany summany, string expression, bool visible = true, bool groupable = true, bool calc = false, string group_expression = "", string order_expression = "")
            : this(field, caption, width, summany, expression, group_expression)
        {
            this.id = id;
            this.parent_id = parent_id;
            this.visible = visible;
            this.groupable = groupable;
            this.calc = calc;
            this.order_expression = order_expression;
        }
    }

    public class CustomReportFieldsArray : List<CustomReportFields>
    {
    }
}
