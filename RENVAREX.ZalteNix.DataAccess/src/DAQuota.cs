/*
 * Reports quota documents by style, colour and price with per-size quantity columns, filtered by a
 * state list, a date range, the creator and search text. GetQueryField finds the size ids used by
 * matching quotas; its rows, read by sizeid, are the size list GetQuerySql turns into S_ columns.
 * GetQuerySql fills #quota_sub with per-quota detail, then joins it back to the quota headers and
 * depots. ToStatesList turns the comma-separated filter_states value into the list placed inside
 * both queries' IN clause.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    public class DAQuota : BaseBusiness
    {
        /// <summary>
        /// Parses each comma-separated part as a long and writes it back in invariant digits, so
        /// only integers reach the IN list; e.g. " 1, 02,,3" gives "1,2,3". Empty parts are
        /// skipped, null or empty input returns an empty string, and a non-numeric or out-of-range
        /// part throws from long.Parse.
        /// </summary>
        private static string ToStatesList(string states)
        {
            var list = new StringBuilder();
            foreach (var part in (states ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                long value = long.Parse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
                // A comma is added only before the second and later values, so the list has no
                // leading or trailing comma.
                if (list.Length > 0)
                {
                    list.Append(',');
                }
                list.Append(value.ToString(CultureInfo.InvariantCulture));
            }
            return list.ToString();
        }
        /// <summary>
        /// 数据查询
        /// </summary>
        /// <param name="db">数据库操作类实例</param>
        /// <param name="p">查询参数实体</param>
        /// <param name="size">尺码列表</param>
        /// <returns>查询结果</returns>
        public DbArray GetQuerySql(DbBase db, CloudParamEntity p, DbArray size)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // The SQL below inner-joins #setdpt, #getdpt and #sty, so it depends on these calls
            // coming first.
            builder.AddPowerGetdpt(p);
            builder.AddPowerSetdpt(p);
            builder.AddPowerStyle(p);    
            int dateType = p.Get("filter_datetype").AsInt32;
            // For the detail query's date range, 1 selects a.chk_date, 2 selects a.sure_date, and
            // any other value selects a.cr_date.
            string dateField = dateType == 1 ? "a.chk_date" : dateType == 2 ? "a.sure_date" : "a.cr_date";
            builder.AppendLine($@"
if object_id('tempdb..#quota_sub')<>0 drop table #quota_sub;
			select a.id,style.id style_id,max(style.s_name)stylename,max(style.styleid)styleid,max(color.colorid)colorid,max(colorname)colorname,sub.discount,SUM(sub.x_price*sub.nums) xpsums,SUM(sub.s_price*sub.nums) spsums,	
");
            foreach (var item in size)
            {
                // Each size adds one column summing that size's quantity, named S_ plus the size
                // id; every such line ends in a comma, which the s_price column after the loop
                // closes.
                builder.AppendLine($@"SUM(case when clo.sizeid='{item.GetString("sizeid")}' then sub.nums end ) S_{item.GetString("sizeid")},");
            }
            // Grouping by quota, style, colour, s_price and discount gives one row per such
            // combination; xpsums and spsums total x_price and s_price times quantity within it.
            builder.AppendLine($@"
sub.s_price 
into #quota_sub from  dbo.u_quota a
			left join u_quotasub sub on a.id=sub.code 
			left join b_clothing clo on sub.clothing_id=clo.id
	        LEFT join b_style style on clo.style_id=style.id
            Inner join #setdpt sett on a.setdepot_id=sett.id
            Inner join #getdpt gett on a.depot_id=gett.id
            Inner join #sty sty on style.id=sty.id
			left join b_color color on clo.color_id=color.id
			where {dateField} between @begdate and @enddate
			group by  a.id,style.id,color.id,sub.s_price,sub.discount
");
            // Quota headers are numbered newest set_date first, and a header repeats once for each
            // #quota_sub row of that quota.
            builder.AppendLine(@"SELECT ROW_NUMBER()OVER(ORDER BY a.set_date DESC) AS system_xuhao,a.code,b.depotid AS setdepotid ,b.s_name AS setdepot_name ,sub.*
            ,c.depotid AS depotid ,c.s_name AS depot_name,
convert(varchar(10),a.set_date,120)set_date
            FROM dbo.u_quota a
            left join #quota_sub sub ON a.id=sub.id
            Inner join #setdpt sett on a.setdepot_id=sett.id
            Inner join #getdpt gett on a.depot_id=gett.id
            left JOIN dbo.b_depot b ON a.setdepot_id = b.id
            left JOIN dbo.b_depot c ON a.depot_id = c.id
            WHERE 1=1

");
            string s_states = ToStatesList(p.Get("filter_states").Value);
            builder.AppendLine($@" and a.states in({s_states})");
            // The header query applies its own date filter: values 0, 1 and 2 pick cr_date,
            // chk_date or sure_date, and any other value adds no date condition here.
            if (p.Get("filter_datetype").AsInt32 == 0) //日期类型选择
            {
                builder.AppendLine(@" and a.cr_date between @begdate and @enddate");
            }
            if (p.Get("filter_datetype").AsInt32 == 1)
            {
                builder.AppendLine(@" and a.chk_date between @begdate and @enddate");
            }
            if (p.Get("filter_datetype").AsInt32 == 2)
            {
                builder.AppendLine(@" and a.sure_date between @begdate and @enddate");
            }
            // filter_cr_user limits the result to quotas whose cr_name equals the current user's
            // name.
            if (p.CheckParameter("filter_cr_user"))
            {
                builder.AppendLine(@"and a.cr_name = @userName");
            }
            if (p.CheckParameter("filter_search_text"))
            {
                // An empty search text adds no condition; otherwise the text may match anywhere
                // inside code, cz_code, bill or comment.
                if (p.Get("filter_search_text").Value != "")
                {
                    builder.AppendLine(@" and (a.code like '%' + @search + '%' or a.cz_code like '%' + @search + '%' or a.bill like '%' + @search + '%' or a.comment like '%' + @search + '%')");
                }
            }
            var parameters = new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value,
                search = p.Get("filter_search_text").Value,
                userName=p.UserName
            };
            // Both calls receive the same parameter object, which carries every name the SQL may
            // use even when the condition using it was not appended.
            builder.Execute(parameters);
            return builder.Query(parameters);
        }
        /// <summary>
        /// 查询尺码
        /// </summary>
        /// <param name="db">数据库操作类实例</param>
        /// <param name="p">查询参数实体</param>
        /// <returns>尺码列表</returns>
       public DbArray GetQueryField(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AddPowerDepot(p);
            builder.AddPowerStyle(p);
            // DISTINCT over sizeid and showorder returns each size once per display order, and the
            // NOT NULL test drops lines without a size.
            builder.AppendLine(@"
            select distinct d.sizeid,d.showorder from  dbo.u_quota a
			left join u_quotasub sub on a.id=sub.code
			left join b_clothing clo on sub.clothing_id=clo.id
			left join b_size d on clo.size_id=d.id 
            where  d.sizeid  is not null
");
            string s_states = ToStatesList(p.Get("filter_states").Value);
            // The state and date filters repeat GetQuerySql's header filters, so the sizes
            // returned come from the same set of quotas.
            builder.AppendLine($@" and a.states in({s_states})");
            if (p.Get("filter_datetype").AsInt32 == 0) //日期类型选择
            {
                builder.AppendLine(@" and a.cr_date between @begdate and @enddate");
            }
            if (p.Get("filter_datetype").AsInt32 == 1)
            {
                builder.AppendLine(@" and a.chk_date between @begdate and @enddate");
            }
            if (p.Get("filter_datetype").AsInt32 == 2)
            {
                builder.AppendLine(@" and a.sure_date between @begdate and @enddate");
            }
            // Ordering by showorder sets the left-to-right order of the S_ columns that
            // GetQuerySql builds from this list.
            builder.AppendLine(" order by showorder");
            return builder.Query(new
            {
                begdate = p.Get("filter_begdate").Value,
                enddate = p.Get("filter_enddate").Value
            });
        }
    }
}
