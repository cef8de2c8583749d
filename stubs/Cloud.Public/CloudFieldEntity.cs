// Stand-in for the framework's report column: the grid column a define-report or query shows.
namespace Cloud.Public
{
    public class CloudFieldEntity
    {
        public long FieldId { get; set; }
        public string FieldName { get; set; }
        public string FieldText { get; set; }
        public double UiWidth { get; set; }
        /// <summary>The header the column is grouped under.</summary>
        public string GroupText { get; set; }
        /// <summary>How the column is summed in the footer (SUM, COUNT, 合计 …).</summary>
        public string UsStats { get; set; }
        public bool Visible { get; set; } = true;
        public bool Frozen { get; set; }
        /// <summary>The column's format or alignment.</summary>
        public string Format { get; set; }

        public CloudFieldEntity() { }

        /// <summary>The summary is given as operate, or by name as aggregate or countType.</summary>
        public CloudFieldEntity(long id, string name, string text, double width = 0, string group = "", object operate = null, bool visible = true, bool frozen = false, object format = null, string aggregate = null, string countType = null)
        {
            operate = operate ?? aggregate ?? countType;
            FieldId = id;
            FieldName = name;
            FieldText = text;
            UiWidth = width;
            GroupText = group;
            UsStats = operate == null ? "" : operate is Entity.SummaryTypeItem ? ((Entity.SummaryTypeItem)operate)._text_ : operate.ToString();
            Visible = visible;
            Frozen = frozen;
            Format = format == null ? "" : format.ToString();
        }

        /// <summary>A column with its summary named after the width and no group.</summary>
        public CloudFieldEntity(long id, string name, string text, double width, string operate, bool visible, bool frozen, int format)
            : this(id, name, text, width, "", operate, visible, frozen, format) { }
    }
}
