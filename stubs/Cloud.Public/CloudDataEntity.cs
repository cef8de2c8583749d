// Stand-in for the framework's API result, returned to the client as JSON.
namespace Cloud.Public
{
    public class CloudDataEntity
    {
        public bool Success { get; set; } = true;
        public string Data { get; set; }
        public string MessageInfo { get; set; }
        public string Value { get; set; }
        public int Tag { get; set; }
        public string Fields { get; set; }
        public int RecordCount { get; set; }
        public bool Compression { get; set; }
    }
}

namespace Cloud.Public
{
    /// <summary>The result of the desktop-grid reports: the same fields as CloudDataEntity.</summary>
    public class CloudDataEntity2 : CloudDataEntity
    {
    }
}
