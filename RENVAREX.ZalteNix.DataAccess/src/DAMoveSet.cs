/*
 * Queries transfer-out plans for the current user's depot as a paged list, and loads the
 * transfer-out bill made from a plan. QueryMovePlan builds SQL text in a StringBuilder and adds
 * WHERE conditions by filter and system setting. It then hands the text to db.PageQuery together
 * with every parameter the conditions may use. GetMoveBill returns the u_move row whose cz_id is
 * the given plan id.
 */
using System;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 调出设置
    /// </summary>
    public class DAMoveSet : BaseBusiness
    {
        /// <summary>
        /// 调出计划
        /// </summary>
        public DbPageTable QueryMovePlan(DbBase db, DbPageTable pt, CloudParamEntity p)
        {
            StringBuilder str = new StringBuilder();
            // states is 0 when no u_move row refers to the plan. It is 1 when znums minus the
            // referenced quantity is above zero and 2 otherwise; e.g. 50 with 30 referenced gives
            // 1, and with 50 gives 2.
            str.AppendLine(@"SELECT a.id,case when isnull((select top 1 1 from u_move where cz_id=a.id),'')!='' then (case when isnull(a.znums,0)-isnull(d.kqfc_nums,0)>0 then 1 else 2 END) else 0 END AS states,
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
WHERE a.sure=1 AND a.d_type=0 AND (a.ov_sure<>1 OR a.ov_sure IS NULL) and a.setdepot_id=@setdepot_id");
            if (p.CheckParameter("filter_states"))
            {
                // WHERE cannot use the states alias, so the expression is repeated and must match
                // the select list.
                str.AppendLine("AND case when isnull((select top 1 1 from u_move where cz_id=a.id),'')!='' then (case when isnull(a.znums,0)-isnull(d.kqfc_nums,0)>0 then 1 else 2 END) else 0 END=@filter_states");
            }
            if (Convert.ToBoolean(p.Get("filter_style").Value))
            {
                // AppendFormat adds no line break, so each later fragment must begin with a space
                // or a new line, as they do.
                str.AppendFormat("AND EXISTS(SELECT top 1 1 FROM (SELECT code FROM dbo.u_moveplanstyle a WHERE exists({0})) b WHERE code = a.id)",
                                p.GetStyle(1, "a.style_id"));
            }
            if (p.CheckParameter("filter_date"))
            {
                // Any value other than these three adds no date condition.
                if (p.Get("filter_date").Value == "0")//创建日期
                {
                    str.AppendLine(" and a.cr_date between @filter_begdate and @filter_enddate");
                }
                if (p.Get("filter_date").Value == "1")//审核日期
                {
                    str.AppendLine(" and a.chk_date between @filter_begdate and @filter_enddate");
                }
                if (p.Get("filter_date").Value == "2") //确认日期
                {
                    str.AppendLine(" and a.sure_date between @filter_begdate and @filter_enddate");
                }
            }
            // The flag only picks GetGetdpt's first argument; a receiving-depot condition is added
            // either way.
            if (Convert.ToBoolean(p.Get("filter_getdpt").Value))
            {
                str.AppendFormat(" and exists({0})", p.GetGetdpt(1, "a.depot_id"));
            }
            else
            {
                str.AppendFormat(" and exists({0})", p.GetGetdpt(0, "a.depot_id"));
            }
            if (p.CheckParameter("filter_search_text"))
            {
                if (!string.IsNullOrWhiteSpace(p.Get("filter_search_text").Value))
                {
                    str.AppendLine(@"
AND (a.code LIKE '%'+@filter_search_text+'%' 
OR c.depotid LIKE '%'+@filter_search_text+'%' 
OR c.s_name LIKE '%'+@filter_search_text+'%' 
OR b.depotid LIKE '%'+@filter_search_text+'%' 
OR b.s_name LIKE '%'+@filter_search_text+'%' 
OR a.bill LIKE '%'+@filter_search_text+'%' 
OR a.comment LIKE '%'+@filter_search_text+'%')");
                }
            }
            //权限控制：款式
            if (p.SystemParams.GetBoolean("P1002033"))
            {
                // With this setting on, a plan is kept if one of its styles has a brand selected
                // for @user_id, or if it has states 0 and no style rows.
                str.AppendLine(@"
AND EXISTS (
    SELECT TOP 1 1
    FROM (
        SELECT k1.code
        FROM dbo.u_moveplanstyle AS k1 (NOLOCK)
        INNER JOIN (
	        SELECT t1.id AS style_id 
            FROM b_style AS t1 (NOLOCK)
            INNER JOIN dbo.plat_user_brand AS t2 ON t1.brand_id = t2.brand_id
            WHERE t2.user_id = @user_id AND t2.selection = 1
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
            pt.Sql = str.ToString();
            // PrimaryKey is given a sort expression rather than a column name.
            pt.PrimaryKey = "cr_date desc";
            // All filter values are bound, even those whose conditions were not appended.
            return db.PageQuery(pt, new { Parent_Id = p.Parent_Id, filter_states = p.Get("filter_states").Value, filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value, filter_search_text = p.Get("filter_search_text").Value, setdepot_id = p.Depot_Id, user_id = p.User_Id });
        }


        #region 返回出库单头表
        /// <summary>
        /// 返回出库单头表
        /// </summary>
        public DbObject GetMoveBill(DbBase db, string id)
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine("select * from u_move WHERE cz_id = @id;");
            return db.QueryItem(str.ToString(), new { id = id });
        }
        #endregion
    }
}
