// Stand-in for the framework's report column: the grid column a define-report or query shows.
namespace Cloud.Public
{
    public class CloudFieldEntity
    {
        public long id { get; set; }
        public string fieldname { get; set; }
        public string caption { get; set; }
        public double width { get; set; }
        public string group { get; set; }
        public string summary { get; set; }
        public bool visible { get; set; }
        public bool frozen { get; set; }
        public int decimals { get; set; }

        public CloudFieldEntity() { }

        public CloudFieldEntity(long id, string fieldname, string caption, double width, string group = "", string summary = "", bool visible = true, bool frozen = false, int decimals = 0)
        {
            this.id = id;
            this.fieldname = fieldname;
            this.caption = caption;
            this.width = width;
            this.group = group;
            this.summary = summary;
            this.visible = visible;
            this.frozen = frozen;
            this.decimals = decimals;
        }
    }
}
