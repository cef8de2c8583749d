/*
 * Serves move plans to the sell side: a paged, filtered list of confirmed, unclosed plans whose
 * setdepot_id is the caller's depot; plan lines in flat and size-pivoted form; and the sell bill
 * tied to a plan. Get_size supplies the size list that GetMovetwoPlanSub turns into one column per
 * size, so it runs first with the same plan id. Plans and sell bills are linked through
 * u_msell.cz_id.
 */
using System;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
	public class DAMsell : BaseBusiness
	{
		public DbPageTable QueryMovePlan(DbBase db, DbPageTable pt, CloudParamEntity p)
		{
			StringBuilder sb = new StringBuilder();
			// states is 0 when no u_msell row refers to the plan. Otherwise it is 1 while quantity
			// remains and 2 when none does. For example, znums 50 with kqfc_nums 30 leaves cynums
			// 20 and state 1, while kqfc_nums 50 leaves 0 and state 2.
			sb.AppendLine(@"SELECT a.id,case when isnull((select top 1 1 from u_msell where cz_id=a.id),'')!='' then (case when isnull(a.znums,0)-isnull(d.kqfc_nums,0)>0 then 1 else 2 END) else 0 END AS states,
    a.code,a.selltype,a.salestype,a.set_date,c.depotid AS setdepot_id,
    c.s_name AS setdepot_name,b.depotid,b.s_name AS depot_name,
    a.znums,a.spsums,isnull(d.kqfc_nums,0) as refnums,isnull(a.znums,0)-isnull(d.kqfc_nums,0) as cynums,
    a.cr_name,convert(varchar(16), a.cr_date,120)cr_date,a.chk_name,convert(varchar(16), a.chk_date,120)chk_date,a.sure_name,convert(varchar(16), a.sure_date,120)sure_date,
    a.bill,a.comment,f.wms_name
FROM dbo.u_moveplan a
LEFT join b_depot b ON a.depot_id=b.id 
LEFT JOIN dbo.b_depot c ON a.setdepot_id=c.id
LEFT JOIN dbo.u_form_refsub d ON  a.id=d.code
LEFT JOIN dbo.view_wms_states f ON f.wms_states = a.wms_states
WHERE a.sure=1 AND a.d_type=1 AND (a.ov_sure<>1 OR a.ov_sure IS NULL) and a.setdepot_id=@setdepot_id");
			if (p.CheckParameter("filter_states"))
			{
				// SQL Server cannot use a select alias in WHERE, so the states expression is
				// repeated here and must stay in step with the one above.
				sb.AppendLine("AND case when isnull((select top 1 1 from u_msell where cz_id=a.id),'')!='' then (case when isnull(a.znums,0)-isnull(d.kqfc_nums,0)>0 then 1 else 2 END) else 0 END=@filter_states");
			}
			if (Convert.ToBoolean(p.Get("filter_style").Value))
			{
				sb.AppendFormat(@"AND EXISTS(SELECT top 1 1 FROM (SELECT code FROM dbo.u_moveplanstyle a WHERE exists({0})) b WHERE code = a.id)", p.GetStyle(1, "a.style_id"));
			}
			if (p.CheckParameter("filter_date"))
			{
				// 0 filters on creation date, 1 on check date and 2 on confirm date. Any other
				// value adds no date condition.
				if (p.Get("filter_date").Value == "0")
				{
					sb.AppendLine(" and a.cr_date between @filter_begdate and @filter_enddate");
				}
				if (p.Get("filter_date").Value == "1")
				{
					sb.AppendLine(" and a.chk_date between @filter_begdate and @filter_enddate");
				}
				if (p.Get("filter_date").Value == "2")
				{
					sb.AppendLine(" and a.sure_date between @filter_begdate and @filter_enddate");
				}
			}
			// A depot condition is appended either way; only the first argument passed to
			// GetGetdpt differs.
			if (Convert.ToBoolean(p.Get("filter_getdpt").Value))
			{
				sb.AppendFormat(" and exists({0})", p.GetGetdpt(1, "a.depot_id"));
			}
			else
			{
				sb.AppendFormat(" and exists({0})", p.GetGetdpt(0, "a.depot_id"));
			}
			if (p.CheckParameter("filter_search_text"))
			{
				// Blank text adds nothing. Otherwise the text is matched as a substring against
				// code, both depots' ids and names, bill and comment.
				if (!string.IsNullOrWhiteSpace(p.Get("filter_search_text").Value))
				{
					sb.AppendLine(@"
AND (a.code LIKE '%'+@filter_search_text+'%' 
OR c.depotid LIKE '%'+@filter_search_text+'%' 
OR c.s_name LIKE '%'+@filter_search_text+'%' 
OR b.depotid LIKE '%'+@filter_search_text+'%' 
OR b.s_name LIKE '%'+@filter_search_text+'%' 
OR a.bill LIKE '%'+@filter_search_text+'%' 
OR a.comment LIKE '%'+@filter_search_text+'%')");
				}
			}
			// With this system setting on, a plan is kept when one of its style rows has a brand
			// selected for the current user. It is also kept when its states is 0 and it has no
			// style rows at all.
			if (p.SystemParams.GetBoolean("P1002033"))
			{
				sb.AppendLine(@"
AND EXISTS (
    SELECT TOP 1 1
    FROM (
        SELECT k1.code
        FROM dbo.u_moveplanstyle AS k1 (NOLOCK)
        INNER JOIN (
	        SELECT t1.id AS style_id 
            FROM b_style AS t1 (NOLOCK)
            INNER JOIN dbo.plat_user_brand AS t2 ON t1.brand_id = t2.brand_id
            WHERE t2.user_id = @plat_user_id AND t2.selection = 1
        ) AS k2 ON k1.style_id = k2.style_id
        UNION ALL
        SELECT s1.id AS code
	    FROM dbo.u_moveplan AS s1 (NOLOCK)
	    LEFT JOIN u_moveplanstyle AS s2 (NOLOCK) ON s2.code = s1.id
	    WHERE s1.states = 0 AND ISNULL(s2.id,'') = '' 
    ) AS r1
	WHERE r1.code = a.id
)");
			}
			pt.Sql = sb.ToString();
			// PageQuery receives a sort expression here: newest creation date first.
			pt.PrimaryKey = "cr_date desc";
			return db.PageQuery(pt, new 
			{ 
				parent_id = p.Parent_Id, 
				filter_states = p.Get("filter_states").Value, 
				filter_begdate = p.Get("filter_begdate").Value,
				filter_enddate = p.Get("filter_enddate").Value,
				filter_search_text = p.Get("filter_search_text").Value,
				setdepot_id = p.Depot_Id,
				plat_user_id = p.User_Id,
			});
		}
		public DbArray GetMovePlanSub(DbBase db, string id)
		{
			SqlBuilderEntity sb = new SqlBuilderEntity(db);
			// Returns one row per clothing item, numbered by style, colour, size display order and
			// size. cznums and nums both carry the summed quantity, and stock_nums and cy_nums
			// start at 0. The comma joins act as inner joins, so lines missing a clothing, style,
			// colour, size or brand row are dropped.
			sb.Sql.Append(@"SELECT row_number()over(ORDER BY c.styleid,d.colorid,MAX(e.showorder),e.sizeid)xuhao,a.clothing_id,b.clothingid,c.styleid,c.s_name AS style_name,image_url,
	d.colorid,d.colorname ,e.sizeid,
    SUM(a.nums) AS cznums,SUM(a.nums) AS nums,
    MAX(a.j_price) AS j_price,MAX(a.j_cost) AS j_cost,
	MAX(a.x_price) AS x_price,MAX(a.s_price) AS s_price,
	MAX(a.discount) AS discount,0 as stock_nums,0 as cy_nums,
    MAX(a.get_discount) AS get_discount,MAX(a.get_s_price) AS get_s_price,sum(a.nums*a.get_s_price) as getspsums,
    sum(a.nums*a.s_price) as spsums,sum(a.nums*a.j_cost) as jhsums,max(a.comment) as comment,
f.[name] AS brand_name ,c.st_weight,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist],c.rptsizegrp_id,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
FROM dbo.u_moveplansub a,b_clothing b,b_style c,b_color d,b_size  e,b_looksub f
WHERE a.code =@id and a.clothing_id=b.id AND b.style_id=c.id AND b.color_id=d.id
	AND b.size_id = e.id and c.brand_id=f.id
GROUP BY a.clothing_id,b.clothingid,c.styleid,c.s_name,image_url,
	d.colorid,d.colorname,e.sizeid	,f.[name] ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.st_weight,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist],c.rptsizegrp_id,
    c.[st_price] ,
    c.[unit],
    c.[comment]
ORDER BY c.styleid,d.colorid,MAX(e.showorder),e.sizeid; ");
			return sb.Query(new { id = id });
		}
		public DbArray Get_size(DbBase db, CloudParamEntity param, string id)
		{
			SqlBuilderEntity sb = new SqlBuilderEntity(db);
			// Returns each size id of the plan once; this is the list GetMovetwoPlanSub takes as
			// its size argument.
			sb.Sql.Append(@" select distinct sizeid from u_moveplansub a ,b_clothing b where a.code=@id and a.clothing_id=b.id ");
			return sb.Query(new { id = id });
		}
		public DbArray GetMovetwoPlanSub(DbBase db, string id, DbArray size)
		{
			SqlBuilderEntity sb = new SqlBuilderEntity(db);
			
			// Rows are grouped by style and colour rather than by clothing item, so sizes fold
			// into the columns added below.
			sb.Sql.AppendLine(@"SELECT  row_number()over(order by c.styleid,d.colorid)xuhao,c.styleid,c.s_name AS style_name,image_url,
	d.colorid,d.colorname ,
    MAX(a.j_price) AS j_price,MAX(a.j_cost) AS j_cost,
	MAX(a.x_price) AS x_price,MAX(a.s_price) AS s_price,");
			foreach (DbObject o in size)
			{
				// Each size becomes a column a_<sizeid> that sums nums for that size only. With
				// sizes S and M, a row gets a_S and a_M. A size missing from a style-colour stays
				// null because the case has no else. The trailing comma is closed by the columns
				// appended next.
				sb.Sql.AppendLine(@"sum(case when e.sizeid='" + o.GetString("sizeid") + "' then a.nums end) a_" + o.GetString("sizeid") + ",");
			} 
            sb.Sql.AppendLine(@"
	MAX(a.discount) AS discount,0 as stock_nums,0 as cy_nums,
    MAX(a.get_discount) AS get_discount,MAX(a.get_s_price) AS get_s_price,sum(a.nums*a.get_s_price) as getspsums,
    sum(a.nums*a.s_price) as spsums,sum(a.nums*a.j_cost) as jhsums,max(a.comment) as comment,
f.[name] AS brand_name ,c.st_weight,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist],
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
FROM dbo.u_moveplansub a,b_clothing b,b_style c,b_color d,b_size  e,b_looksub f
WHERE a.code =@id and a.clothing_id=b.id AND b.style_id=c.id AND b.color_id=d.id
	AND b.size_id = e.id and c.brand_id=f.id
GROUP BY c.styleid,c.s_name,image_url,
	d.colorid,d.colorname,f.[name] ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.st_weight,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist],
    c.[st_price] ,
    c.[unit],
    c.[comment]
ORDER BY c.styleid,d.colorid; ");
			return sb.Query(new { id = id });
		}
		public DbObject GetMsellBill(DbBase db, string id)
		{
			StringBuilder sb = new StringBuilder();
			// The sell bill refers to its move plan through cz_id, the same link the states column
			// in the plan list checks.
			sb.AppendLine(@"select * from u_msell WHERE cz_id = @id;");
			return db.QueryItem(sb.ToString(), new { id = id });
		}
    }
}
