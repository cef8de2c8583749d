namespace RENVAREX.ExcelTools.BusinessLogic
{
    /// <summary>
    /// One style attribute entry of the style archive import: the style, the lookup caption, the
    /// value and the lookup code. Entries equal in all four are one (Union drops the repeat).
    /// </summary>
    public record StyleLook<T1, T2, T3, T4>(T1 billid, T2 look_name, T3 name, T4 code);
}

namespace System.Runtime.CompilerServices
{
    /// <summary>Lets net48 compile init-only members (the record above).</summary>
    internal static class IsExternalInit { }
}
