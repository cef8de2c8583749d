/*
 * Maintains member promotion statistics forms: getVipcardtypeItem loads a u_vipcentumtj header by
 * id, edit updates it, and SyncData copies the form's settings into s_followcentum. SyncData reads
 * the header fields from the table, so it must run after edit to copy the new values.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 会员促销统计表
    /// </summary>
    public class DAVipCentumTj : BaseBusiness
    {
        /// <summary>
        /// 根据id查询详细数据
        /// </summary>
        public DbObject getVipcardtypeItem(Cloud.Public.DbBase db, string id)
        {
            return db.QueryItem("select * from u_vipcentumtj where id = @id",
                new { id = id });
        }

        /// <summary>
        /// 修改明细
        /// </summary>
        public void edit(Cloud.Public.DbBase db, object data, string id)
        {
            db.Update("u_vipcentumtj", data, new { id = id });

        }

        /// <summary>
        /// 修改后同步会员促销类适用表
        /// </summary>
        public void SyncData(Cloud.Public.DbBase db, string id)
        {
            // The source is every combination of the form's member types, depots and styles; e.g.
            // 2 types, 3 depots and 4 styles give 24 rows. Matched rows are overwritten, missing
            // ones inserted and others left alone. End dates use 23:59:59.997, the last datetime
            // value of that day.
            string sql = @"MERGE INTO s_followcentum AS aa
USING
(
	SELECT b.viptype_id,c.depot_id,d.style_id,a.begdate,a.enddate,d.scales,
		a.id AS cz_id,a.code,a.by_nostydis_set
	FROM u_vipcentumtj a,dbo.u_vipcentumtj_type b,dbo.u_vipcentumtj_depot c,dbo.u_vipcentumtj_style d
	WHERE a.id = b.code AND a.id = c.code AND a.id = d.code
		AND a.id = @id
	) bb ON aa.viptype_id= bb.viptype_id AND aa.depot_id = bb.depot_id AND aa.style_id = bb.style_id
WHEN MATCHED THEN UPDATE SET aa.scales = bb.scales,aa.cz_id = bb.cz_id,
	aa.begdate = cast(bb.begdate as varchar(10))+' 00:00:00.000',
    aa.enddate = cast(bb.enddate as varchar(10))+' 23:59:59.997',
    aa.by_nostydis_set = bb.by_nostydis_set
WHEN NOT MATCHED THEN INSERT(viptype_id,depot_id,style_id,begdate,enddate,scales,cz_id,by_nostydis_set)
VALUES(bb.viptype_id,bb.depot_id,bb.style_id,cast(bb.begdate as varchar(10))+' 00:00:00.000',cast(bb.enddate as varchar(10))+' 23:59:59.997',bb.scales,bb.cz_id,bb.by_nostydis_set);";
            db.Execute(sql, new { id = id });
        }
    }
}
