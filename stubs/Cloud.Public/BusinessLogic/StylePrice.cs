// Stand-in for the framework's price refresh of a bill: after an import writes a bill's lines,
// their cost and prices are taken again from the style archive.
using System.Collections.Generic;

namespace Cloud.Public.BusinessLogic.system
{
    public class BLStylePriceRefreshPublic
    {
        static readonly Dictionary<int, string> bills = new Dictionary<int, string>
        {
            { 1021008, "u_retail" }, { 1021009, "u_retail" }, { 3001020, "u_retail" }, { 3001021, "u_retail" },
        };

        readonly CloudParamEntity p;

        public BLStylePriceRefreshPublic(CloudParamEntity p) { this.p = p; }

        /// <summary>The lines of the menu's bill take the style's cost, wholesale and list prices; a
        /// sale price the line has already stays. A menu without a bill here changes nothing.</summary>
        public void RefreshPricePublic(DbFactory db, string id, int menuid)
        {
            string table;
            if (!bills.TryGetValue(menuid, out table)) return;
            db.Execute(@"UPDATE a SET a.j_cost = s.j_cost, a.j_price = s.j_price, a.x_price = s.x_price,
    a.s_price = CASE WHEN ISNULL(a.s_price,0) = 0 THEN s.s_price ELSE a.s_price END
FROM dbo." + table + @"sub a
INNER JOIN dbo.b_clothing c ON c.id = a.clothing_id
INNER JOIN dbo.b_style s ON s.id = c.style_id
WHERE a.code = @id", new { id });
        }
    }
}
