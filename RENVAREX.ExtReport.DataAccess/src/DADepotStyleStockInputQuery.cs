/*
 * Fills a temp table with stock quantities (k_num, zt_num, p_num) per depot and SKU for styles
 * matching a search text, then returns a SELECT over that table in system_xuhao order. For 挂靠用户
 * users the depot set #dpt holds only their own depot; for other users AddPowerDepot is added
 * instead. A row matches when its style's code, name or helpid contains filter_style, or when its
 * SKU has a b_clothingsub row whose tmid equals filter_style.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess {
	public class DADepotStyleStockInputQuery {

	  public string getQueryDepotStyleStockInput(DbBase db, CloudParamEntity p, string filter_style) {
		SqlBuilderEntity builder = new SqlBuilderEntity(db);

		///dpt表
		if (p.UserType == EnumUserType.挂靠用户) {
		  builder.AppendLine("select id into #dpt from b_depot where id = @filter_depot");
		}
		else {
		  builder.AddPowerDepot(p);
		}

		builder.AppendLine("select code as id into #cloth from b_clothingsub where tmid = @filter_style;");
		builder.AppendLine(@"select id into #sty from b_style 
where styleid like '%'+@filter_style+'%' or 
s_name like '%'+@filter_style+'%' or 
helpid like '%'+@filter_style+'%'
");

		builder.AppendLine(@"SELECT top 100000 b.depotid,b.s_name AS depot_name,
	c.clothingid,d.styleid,d.s_name AS style_name,
	d.helpid,c1.colorid,c1.colorname AS color_name,
	s1.sizeid,p1.s_name AS supplier_name,
	a.k_num,a.zt_num,a.p_num,
    ROW_NUMBER()OVER(ORDER BY b.depotid,d.styleid,c1.colorid,s1.showorder) AS system_xuhao
INTO @@temptable
FROM dbo.view_b_stock a
LEFT JOIN dbo.b_depot b ON a.depot_id = b.id 
LEFT JOIN dbo.b_clothing c ON a.clothing_id = c.id 
LEFT JOIN dbo.b_style d ON c.style_id = d.id 
LEFT JOIN dbo.b_color c1 ON c.color_id = c1.id
LEFT JOIN dbo.b_size s1 ON c.size_id = s1.id
LEFT JOIN dbo.b_supplier p1 ON d.supplier_id = p1.id
WHERE a.depot_id IN(SELECT id FROM #dpt)
	AND (d.id IN(SELECT id FROM #sty) or c.id in(select id from #cloth))
	AND EXISTS(" + p.GetStyle(1, "c.style_id") + ")");

		// With filter_by1 set, rows whose three quantities are all zero or null are left out.
		if (p.CheckParameter("filter_by1")) {
		  builder.AppendLine(" and (isnull(a.k_num,0)<>0 or isnull(a.zt_num,0)<>0 or isnull(a.p_num,0)<>0)");
		}

		// The batch runs here, so the returned text only reads rows that already exist in the
		// builder's table.
		builder.Execute(new { filter_style = filter_style, filter_depot = p.Depot_Id });

		return "select * from "+builder.TableName+" order by system_xuhao";
	  }

	}

}
