// Stand-in for the framework's custom-report columns: each column is a field with its caption,
// width, how it is summed, and the SQL expressions it is read, grouped and ordered by.
using System.Collections.Generic;
using System.Linq;

namespace Cloud.Public.Entity
{
    public class CustomReportFields
    {
        public int FieldId { get; set; }
        /// <summary>The kind of field (a form type or EnumCustomField code).</summary>
        public int FieldType { get; set; }
        public string FieldName { get; set; }
        public string FieldText { get; set; }
        public double Width { get; set; }
        public EnumFieldSummany Summany { get; set; }
        /// <summary>The SQL expression the column is read from.</summary>
        public string Expression { get; set; }
        public bool ByGroup { get; set; } = true;
        public bool ByShow { get; set; } = true;
        /// <summary>A calculated column, whose expression SetCalcField may replace.</summary>
        public bool ByCalc { get; set; }
        public bool ByOrder { get; set; }
        public string GroupExpression { get; set; }
        public string OrderExpression { get; set; }
        /// <summary>Why SetCalcField replaced the expression.</summary>
        public string CalcComment { get; set; }

        public CustomReportFields() { }

        public CustomReportFields(string name, string text, double width, EnumFieldSummany summany = EnumFieldSummany.Nothing, string group_expression = "", string order_expression = "")
        {
            FieldName = name;
            FieldText = text;
            Width = width;
            Summany = summany;
            GroupExpression = group_expression;
            OrderExpression = order_expression;
        }

        public CustomReportFields(int id, int type, string name, string text, double width, EnumFieldSummany summany, string expression = "", bool bygroup = true, bool byshow = true, bool bycalc = false, string group_expression = "", string order_expression = "")
            : this(name, text, width, summany, group_expression, order_expression)
        {
            FieldId = id;
            FieldType = type;
            Expression = expression;
            ByGroup = bygroup;
            ByShow = byshow;
            ByCalc = bycalc;
        }

        public CustomReportFields(int id, int type, string name, string text, double width, EnumFieldSummany summany, string expression, bool bygroup, bool byshow, bool bycalc, bool byorder, string group_expression = "", string order_expression = "")
            : this(id, type, name, text, width, summany, expression, bygroup, byshow, bycalc, group_expression, order_expression)
        {
            ByOrder = byorder;
        }
    }

    public class CustomReportFieldsArray : List<CustomReportFields>
    {
        public void AddRange(params CustomReportFields[] fields) { base.AddRange(fields); }

        /// <summary>Replaces the expression of the field with that id, e.g. by "null" where the
        /// user may not see a price.</summary>
        public void SetCalcField(int id, string expression, string comment)
        {
            foreach (CustomReportFields field in this.Where(f => f.FieldId == id))
            {
                field.Expression = expression;
                field.CalcComment = comment;
            }
        }

        /// <summary>The field with that id, for the register's summary columns.</summary>
        public CustomReportFields GetSummanyItem(int id) { return this.FirstOrDefault(f => f.FieldId == id); }

        /// <summary>The field with that id, for the register's cross columns.</summary>
        public CustomReportFields GetCrossItem(int id) { return this.FirstOrDefault(f => f.FieldId == id); }
    }
}
