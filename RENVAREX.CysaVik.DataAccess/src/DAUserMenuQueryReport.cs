/*
 * Lists the menu items granted through each user's enabled roles, with their permission flags, by
 * department and user. Rows are numbered by department code, user, role code and item id. They go
 * into the builder's result table, whose name is returned.
 */
using System.Data.SqlClient;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.CysaVik.DataAccess
{
    public class DAUserMenuQueryReport : BaseBusiness
    {
        /// <summary>
        /// 得到款式的信息
        /// </summary>
        public string GetStyleInfo(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);        
            // Only role, role-menu and menu rows with states=1 take part in the joins. The INNER
            // JOINs on plat_menusub and plat_userdpt drop users who have no enabled grant or no
            // matching department, despite the LEFT JOINs before them. A user who holds an item
            // through two roles gets one row per role.
            sb.Sql.AppendLine(@"
                            select         
                            ROW_NUMBER()OVER(ORDER BY f.code ,a.userid,c.code ,e.itemid) AS xhao,               
                            f.code as dept_id,f.name as dept_name,
                            a.userid ,a.username ,
                            c.code as  role_id ,c.name as role_name, 
                            e.grouplabel ,
                            e.itemid ,e.itemname ,
                            (case when d.states=1 then '启用'
                                  when d.states=-1 then '停用'
                              end 
                              )as states,
                            d.byadd, d.byedit , d.bydel ,
                             d.bychksure , d.bysure , d.byunchk , d.byunsure , d.byprint , d.byexport ,
                            d.byviewcost ,d.byviewprice,d.byeditprice 
                             INTO @@temptable
                            from plat_user a left join plat_userrole b on a.id=b.code
                            left join plat_role c on b.role_id=c.id and c.states=1
                            left join plat_rolemenu d on c.id=d.role_id and d.states=1
                            inner join plat_menusub e on d.menusub_id=e.id and e.states=1
                            inner join plat_userdpt f on a.depart_id=f.id
                            --where f.code='1003'
                            order by f.code ,a.userid,c.code ,e.itemid
                                        ");
            sb.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
            return sb.TableName;
        }
    }
}
