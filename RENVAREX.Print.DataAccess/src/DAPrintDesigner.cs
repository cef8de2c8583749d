/*
 * Reads and writes print layouts in s_formprn and per-user default choices in s_formprnuser, using
 * the DbBase connection each caller passes in. A layout's default is found in one of three ways:
 * through the user table, through the bydefault flag, or by matching a depot's p1019 name. Each of
 * these has its own query.
 */
using System.Text;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Print.DataAccess
{
	public class DAPrintDesigner
	{
		public void add(DbBase db, object data)
		{
			db.Insert("s_formprn", data);
		}
		public void edit(DbBase db, object data, string id)
		{
			db.Update("s_formprn", data, new { id = id });
		}
		public void del(DbBase db, string id)
		{
            db.Delete("s_formprn", new { id = id });
		}

		public void editdefault(DbBase db, int code, string id)
		{
			// Clears the flag on every layout with this code before setting it on the chosen id.
			// Swapping the two updates would clear the new default too when that row shares the
			// code.
			db.Update("s_formprn", new { bydefault = false }, new { code = code });
			db.Update("s_formprn", new { bydefault = true }, new { id = id});
		}
		/// <summary>
		/// 用户默认打印
		/// </summary>
		public DbObject QueryUserDefaultPrint(DbBase db, int code, CloudParamEntity p)
		{
			var sql = @"SELECT a.*
FROM dbo.s_formprn a,dbo.s_formprnuser b
WHERE a.id = b.prn_id AND a.code = @code AND b.user_id=@user_id";
			return db.QueryItem(sql, new { code = code, @user_id = p.User_Id });
		}

		public DataTable query(DbBase db, int code,CloudParamEntity p)
		{
			StringBuilder sql = new StringBuilder();
			// bysystem is 1 for dtype 0 or 9. The "where 1=1" lets each later filter start with
			// "and".
			sql.AppendLine("select *,cast(case when a.dtype in(0,9) then 1 else 0 end as bit) as bysystem from s_formprn a where 1=1");
			// Code 9998 lists dtype 9 layouts of any code, and 9996 filters by the caller's menu
			// id. Any other value filters by the passed code.
			if (code == 9998)
			{
				sql.AppendLine(" and dtype=9");
			}
			else if(code == 9996)
			{
				sql.AppendLine(" and code=@menuid");
			}
			else
			{
				sql.AppendLine(" and code=@code");
			}
			if (p.CheckParameter("filter_states"))
			{
				sql.AppendLine(" and states=@filter_states");
			}
			if (p.CheckParameter("filter_default")) {
				sql.AppendLine(" and bydefault=@filter_default");
			}
			sql.AppendLine("order by code,showorder,prn_code,name;");
            return db.QueryTable(sql.ToString(), new {menuid = p.MenuId, code = code, @filter_states = p.Get("filter_states").ToInt32(),@filter_default = p.Get("filter_default").ToInt32() });
		}
		/// <summary>
		/// 系统默认打印
		/// </summary>
		public DbObject QuerySysDefaultPrint(DbBase db, int code)
		{
			var sql = @"SELECT a.*
FROM dbo.s_formprn a
WHERE a.code = @code AND ISNULL(a.bydefault,0)=1";
			return db.QueryItem(sql, new { code = code });
		}

		/// <summary>
		/// 门店默认
		/// </summary>
		public DbObject queryDptdefaultPrint(DbBase db, int code,CloudParamEntity p)
		{
			StringBuilder sql = new StringBuilder();
			// Here bysystem is 1 only for dtype 0, and top 1 returns at most one row.
			sql.AppendLine("select top 1 *,cast(case a.dtype when 0 then 1 else 0 end as bit) as bysystem from s_formprn a where code=@code");
			if (p.CheckParameter("filter_print_filename"))
			{
				sql.AppendLine("and a.name=@filter_print_filename");
				return db.QueryItem(sql.ToString(), new { code = code,filter_print_filename = p.Get("filter_print_filename").Value });
			}
			else
			{
				// Without a filename filter, a layout qualifies only when its name equals the
				// p1019 value of the depot in filter_depot.
				sql.AppendLine(" and exists(select 1 from b_depot t1 where t1.id=@depot_id \r\nand t1.p1019=a.name)");
				return db.QueryItem(sql.ToString(), new { code = code,depot_id = p.Get("filter_depot").Value });
			}
		}

		public string existsUserDefault(DbBase db, int form_code, string user_id)
		{
			var sql = "select id from s_formprnuser where form_code=@form_code and user_id=@user_id";
			return db.QueryItem(sql, new { form_code = form_code, user_id = user_id }).GetString("id");
		}

		public bool existsPrncode(DbBase db, object p)
		{
			// Skipping the row's own id lets an edited layout keep its prn_code. p must carry
			// code, prn_code and id.
			string sql = "select top 1 1 from s_formprn where code=@code and prn_code=@prn_code and id<>@id";
			return db.ExistsSql(sql, p);
		}

		public void editUserDefault(DbBase db, object p,string id)
		{
			db.Update("s_formprnuser", p, new { id = id });
		}

		public void insertUserDefault(DbBase db, object p)
		{
			db.Insert("s_formprnuser", p);
		}

		public void delUserDefault(DbBase db,object where)
		{
			// Removes every default row for this form and user pair.
			db.Execute(@"delete from s_formprnuser where form_code = @form_code and user_id = @user_id;",where);
		}
	}
}
