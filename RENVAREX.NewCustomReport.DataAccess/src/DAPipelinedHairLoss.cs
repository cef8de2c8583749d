/*
 * Builds a label-tracking detail for the current user's depot in one batch. The batch creates the
 * table the caller names and fills it from four kinds of confirmed documents: u_sell,
 * u_outindentset, u_move and u_msell. Each is joined to its label rows and to clothing, style,
 * color and menu names. The batch then selects the table back, sorted by code and ywtype. Each
 * insert keeps only documents confirmed within the date range whose sending or receiving depot is
 * p.Depot_Id. The label code condition is written once per insert as fixed text and rewritten in
 * C# before the batch runs.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;

namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// 管线去发落明细表
    /// </summary>
    public class DAPipelinedHairLoss
    {
        /// <summary>
        /// 获取报表
        /// </summary>
        public DbArray GetReport(DbReport db,CloudParamEntity p,string filter_code,string filter_begdate,string filter_enddate,string temptable)
        {
            StringBuilder sb = new StringBuilder();
            // Label rows are read from a database named after the base one; for example, a base
            // name X gives X_Label.dbo.tm_formlist. The result fills slot {1} in every insert.
            string labelDb = CloudHelper.BaseDB() + "_Label.dbo.tm_formlist";
            // In the format slots, {0} is the depot id written into the SQL text, {1} is the label
            // table and {2} is the result table. Column lsm receives the label id tm.tmid, and
            // ywtype receives the menu name of the form the label belongs to. The inner joins drop
            // any label whose clothing, style, color or menu row is missing.
            sb.AppendLine(string.Format(@"
CREATE TABLE {2}(
	selltype VARCHAR(100),ywtype VARCHAR(100),code VARCHAR(100),set_date datetime,lsm VARCHAR(300)
    ,clothingid VARCHAR(100),styleid VARCHAR(100),style_name VARCHAR(100),colorid VARCHAR(100)
    ,colorname VARCHAR(100),sizeid VARCHAR(100),setdepotid VARCHAR(100),setdepot_name VARCHAR(100)
    ,getdepotid VARCHAR(100),getdepot_name VARCHAR(300)
);
--发货单
INSERT INTO {2}(
selltype,ywtype,code,set_date,lsm,clothingid,styleid,style_name,colorid,colorname,sizeid,setdepotid,setdepot_name
,getdepotid,getdepot_name
)
SELECT a.selltype,menu.menu_name,a.code,a.set_date,tm.tmid,c.clothingid,d.styleid,d.s_name AS style_name,e.colorid,e.colorname,c.sizeid,
setdpt.depotid AS setdepotid,setdpt.s_name AS setdepot_name,getdpt.depotid AS getdepotid,getdpt.s_name AS getdepot_name
FROM dbo.u_sell a
INNER JOIN dbo.b_depot setdpt ON a.setdepot_id=setdpt.id
INNER JOIN dbo.b_depot getdpt ON a.depot_id = getdpt.id
INNER JOIN {1} tm ON a.id = tm.code
INNER JOIN dbo.b_clothing c ON tm.clothing_id=c.id
INNER JOIN dbo.b_style d ON c.style_id=d.id
INNER JOIN dbo.b_color e ON c.color_id=e.id
INNER JOIN view_menu_list AS menu ON tm.menuid = menu.menuid
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate
and (a.depot_id='{0}' OR a.setdepot_id='{0}')
AND tm.tmid = @filter_code;
--退货发货单
INSERT INTO {2}(
selltype,ywtype,code,set_date,lsm,clothingid,styleid,style_name,colorid,colorname,sizeid,setdepotid,setdepot_name
,getdepotid,getdepot_name
)
SELECT a.selltype,menu.menu_name,a.code,a.set_date,tm.tmid,c.clothingid,d.styleid,d.s_name AS style_name,e.colorid,e.colorname,c.sizeid,
setdpt.depotid AS setdepotid,setdpt.s_name AS setdepot_name,getdpt.depotid AS getdepotid,getdpt.s_name AS getdepot_name
FROM dbo.u_outindentset a
INNER JOIN dbo.b_depot setdpt ON a.setdepot_id=setdpt.id
INNER JOIN dbo.b_depot getdpt ON a.depot_id = getdpt.id
INNER JOIN {1} tm ON a.id = tm.code
INNER JOIN dbo.b_clothing c ON tm.clothing_id=c.id
INNER JOIN dbo.b_style d ON c.style_id=d.id
INNER JOIN dbo.b_color e ON c.color_id=e.id
INNER JOIN view_menu_list AS menu ON tm.menuid = menu.menuid
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate
and (a.depot_id='{0}' OR a.setdepot_id='{0}')
AND tm.tmid = @filter_code;
--仓店调拨发货单
INSERT INTO {2}(
selltype,ywtype,code,set_date,lsm,clothingid,styleid,style_name,colorid,colorname,sizeid,setdepotid,setdepot_name
,getdepotid,getdepot_name
)
SELECT a.selltype,menu.menu_name,
a.code,a.set_date,tm.tmid,c.clothingid,d.styleid,d.s_name AS style_name,e.colorid,e.colorname,c.sizeid,
setdpt.depotid AS setdepotid,setdpt.s_name AS setdepot_name,getdpt.depotid AS getdepotid,getdpt.s_name AS getdepot_name
FROM dbo.u_move a
INNER JOIN dbo.b_depot setdpt ON a.setdepot_id=setdpt.id
INNER JOIN dbo.b_depot getdpt ON a.depot_id = getdpt.id
INNER JOIN {1} tm ON a.id = tm.code
INNER JOIN dbo.b_clothing c ON tm.clothing_id=c.id
INNER JOIN dbo.b_style d ON c.style_id=d.id
INNER JOIN dbo.b_color e ON c.color_id=e.id
INNER JOIN view_menu_list AS menu ON tm.menuid = menu.menuid
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate
and (a.depot_id='{0}' OR a.setdepot_id='{0}')
AND tm.tmid = @filter_code;
--跨区调拨发货单
INSERT INTO {2}(
selltype,ywtype,code,set_date,lsm,clothingid,styleid,style_name,colorid,colorname,sizeid,setdepotid,setdepot_name
,getdepotid,getdepot_name
)
SELECT a.selltype,menu.menu_name,
a.code,a.set_date,tm.tmid,c.clothingid,d.styleid,d.s_name AS style_name,e.colorid,e.colorname,c.sizeid,
setdpt.depotid AS setdepotid,setdpt.s_name AS setdepot_name,getdpt.depotid AS getdepotid,getdpt.s_name AS getdepot_name
FROM dbo.u_msell a
INNER JOIN dbo.b_depot setdpt ON a.setdepot_id=setdpt.id
INNER JOIN dbo.b_depot getdpt ON a.depot_id = getdpt.id
INNER JOIN {1} tm ON a.id = tm.code
INNER JOIN dbo.b_clothing c ON tm.clothing_id=c.id
INNER JOIN dbo.b_style d ON c.style_id=d.id
INNER JOIN dbo.b_color e ON c.color_id=e.id
INNER JOIN view_menu_list AS menu ON tm.menuid = menu.menuid
WHERE a.sure_date BETWEEN @filter_begdate AND @filter_enddate
and (a.depot_id='{0}' OR a.setdepot_id='{0}')
AND tm.tmid = @filter_code;", p.Depot_Id, labelDb, temptable));
            // StringBuilder.Replace rewrites all four copies of the condition at once. With no
            // code, the condition is removed, so every label in the range is listed.
            if (string.IsNullOrEmpty(filter_code))
            {
                sb = sb.Replace("AND tm.tmid = @filter_code", "");
            }
            else
            {
                // A given code becomes a substring match; for example, filter_code 123 also
                // matches label A1234-9.
                sb = sb.Replace("AND tm.tmid = @filter_code", "AND tm.tmid like '%'+@filter_code+'%'");
            }
            // This is appended after the replacement, so the rewrite never touches it. It supplies
            // the returned rows, ordered so that all lines of one document sit together.
            sb.AppendLine(string.Format("select * from {0} order by code,ywtype;", temptable));
            // filter_code is bound even when its condition was removed; the SQL then simply does
            // not refer to it.
            return db.Query(sb.ToString(), new
            {
                filter_begdate = filter_begdate,
                filter_enddate = filter_enddate,
                filter_code=filter_code

            });
        }
    }
}
