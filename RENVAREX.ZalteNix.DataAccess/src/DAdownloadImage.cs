/*
 * Returns style and image-address lists as DataTables, each limited to the styles in #sty. Every
 * method follows the same order: create a SqlBuilderEntity, call AddPowerStyle, append a query
 * joined to #sty, then run QueryTable with its parameters.
 */
using System.Linq;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
	public class DAdownloadImage : BaseBusiness
	{
		/// <summary>
		/// 获取款色及图片地址
		/// </summary>
        public DataTable GetImageUrl(DbBase db, CloudParamEntity p)
		{
			// AddPowerStyle is expected to create #sty, which the joined query below reads. It
			// must run before the SQL is appended.
			SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerStyle(p);
			
			// The left joins keep styles that have no color rows; for those, image_url is null and
			// states is 0. A style with several color rows gives one output row per color.
			sb.Sql.AppendLine(@"
select row_number()over(order by styleid,d.colorid)xuhao,a.id,styleid,s_name,d.colorid,d.colorname,stylecolor,c.image_url,case when c.image_url is not null then 1 else 0 end states ,c.image_url img_url from b_style a
inner join #sty b on a.id=b.id 
left join b_stylesubc c on b.id=c.style_id
left join b_color d on c.color_id=d.id
");
			return sb.QueryTable(new { });
		}
		/// <summary>
		/// 获取款号
		/// </summary>
		public DataTable GetStyle(DbBase db, CloudParamEntity p)
		{
			SqlBuilderEntity sb = new SqlBuilderEntity(db);
            sb.AddPowerStyle(p);
			
			// Only styles with states above zero are listed; a null states counts as 0 and is left
			// out.
			sb.Sql.AppendLine(@"
select row_number()over(order by styleid)xuhao, styleid,s_name,helpid,cr_date
from b_style a
inner join #sty b on a.id=b.id 
where isnull(states,0)>0
");
			return sb.QueryTable(new { });
		}
		//获取款色图片（明文）
		public DataTable GetStyleImageUrl(DbBase db, CloudParamEntity p)
		{
			SqlBuilderEntity sb = new SqlBuilderEntity(db);
			sb.AddPowerStyle(p);

// UNION removes duplicate addresses found in both the style table and the image table.
sb.Sql.AppendLine(@"
select image_url image from b_style a inner join  #sty b on a.id=b.id where styleid=@styleid
union 
select image_url image from b_styleimage a inner join  #sty b on a.style_id=b.id where style_code=@styleid
");
			// The one styleid value is matched against styleid in b_style and style_code in
			// b_styleimage, so addresses come from both tables.
			return sb.QueryTable(new { styleid = p.Get("styleid").Value });
		}
		//获取款色图片（明文）
		public DataTable GetStyleDcImageUrl(DbBase db, CloudParamEntity p)
		{
			SqlBuilderEntity sb = new SqlBuilderEntity(db);
			sb.AddPowerStyle(p);

			// Null and empty addresses are dropped from both halves. No parameter is bound, so
			// every style in #sty is returned.
			sb.Sql.AppendLine(@"
select styleid,image_url image from b_style a inner join  #sty b on a.id=b.id where ISNULL(image_url,'')<>''
union 
select style_code,image_url image from b_styleimage a inner join  #sty b on a.style_id=b.id where ISNULL(image_url,'')<>''
");
			return sb.QueryTable(new { });
		}

    }
}
