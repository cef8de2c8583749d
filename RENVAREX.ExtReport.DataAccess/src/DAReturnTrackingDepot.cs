/*
 * Two head-office queries follow a chain of four return tables, u_outindentsq, u_outindentchk,
 * u_outindentset and u_outindent, where each later table's cz_id holds the id of the row before
 * it. GetStyleInfo lists header rows with the code, date, user and quantity of each later stage.
 * GetStyleInfosub lists the item lines for one header code with the quantity at each stage.
 * Neither method returns rows. Each writes its result INTO @@temptable through Execute and returns
 * sqlbuiler.TableName, so callers read the result from that table afterwards.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// 退货跟踪
    /// </summary>
    public class DAReturnTrackingDepot : BaseBusiness
    {
        #region  总部操作
        /// <summary>
        /// Only confirmed headers (sure &gt;= 1) whose setdepot_id equals the caller's Depot_Id are
        /// kept. The sure_date is cut to its yyyy-mm-dd text by style 126 and compared as a string,
        /// so the filter dates must be in that form, and the end date takes in its whole day.
        /// </summary>
        public string GetStyleInfo(DbReport db, CloudParamEntity p)
        {
            var sqlbuiler = new SqlBuilderEntity(db);

            string depot_id = p.Depot_Id;
            // The LEFT JOINs keep a header even when a later stage has no row yet, with that
            // stage's columns NULL. A header with several rows at one stage repeats once per
            // combination. The INNER JOINs to b_depot drop headers whose depot ids have no b_depot
            // row.
            sqlbuiler.Sql.AppendLine(@"
                        select 
                        ROW_NUMBER()OVER(ORDER BY setdep.depotid,a.code) AS xhao, 
                        a.code as sqcode,a.bill as sqbill,
                        setdep.depotid as setdep_depotid,
                        setdep.s_name as setdep_s_name,
                        dep.depotid  as dep_depotid,
                        dep.s_name as dep_s_name,
                        a.cr_date as sqcr_date,
                        a.cr_name as  sqcr_name,
                        a.sure_date as sqsure_date,
                        a.sure_name as sqsure_name,
		            	case  b.ov_sure when 1 then '已结案' else '未结案'end chksure,
						case  a.ov_sure when 1 then '已结案' else '未结案'end sqsure,
                        a.znums as sqznums,
                        b.code as chkcode,
                        b.sure_date as chk_sure_date,
                        b.sure_name as chk_sure_name,
                        b.znums as chkznums,
                        c.code as setcode,
                        c.sure_date as set_sure_date,
                        c.sure_name as set_sure_name,
                        c.znums as setznums,
                        d.code as getcode,
                        d.sure_date as get_sure_date,
                        d.sure_name as get_sure_name,
                        d.znums as getznums
                        INTO @@temptable
                        from u_outindentsq a left join u_outindentchk b
                        on a.id =b.cz_id
                        left join u_outindentset c on b.id=c.cz_id
                        left join u_outindent d on c.id=d.cz_id 
                        inner join b_depot setdep on a.setdepot_id=setdep.id                         
                        inner join b_depot dep on a.depot_id=dep.id
                        where a.sure>=1 and  a.setdepot_id=@depot_id and CONVERT(varchar(10),a.sure_date,126) between @filter_begdate and @filter_enddate
                        order by setdep.depotid,a.code
");
            // Execute is used instead of a query because the SELECT writes into the INTO table.
            sqlbuiler.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value, depot_id = depot_id });

            return sqlbuiler.TableName;
        }

        /// <summary>
        /// sqcode is matched against u_outindentsq.code, the value GetStyleInfo returns in its
        /// sqcode column.
        /// </summary>
        public string GetStyleInfosub(DbReport db, CloudParamEntity p,string sqcode)
        {
            var sqlbuiler = new SqlBuilderEntity(db);
            // Each derived table joins one stage's header to its lines so that a line can be
            // matched both by cz_id to the previous stage and by clothing_id to the same item. The
            // stage quantities are NULL where a later stage lacks that item, and an item that
            // appears on several lines of one stage produces extra rows.
            sqlbuiler.Sql.AppendLine(@"
                            select 
                            ROW_NUMBER()OVER(ORDER BY b.code) AS xhao, 
                            b.code as sq_code,
                            clo.clothingid,sty.styleid,sty.s_name as style_s_name,clo.colorid,col.colorname ,
                            clo.sizeid,
                            a.nums,
                            chk.chknums,
                            outset.outsetnums,
                            outsh.shsnums
                            into @@temptable
                            from u_outindentsqsub a inner join u_outindentsq b
                            on a.code=b.id 
                            left join 
                            (select  
                            chk.id as chk_id,chk.code as chk_code,chk.cz_id,chksub.clothing_id,chksub.nums as chknums
                            from u_outindentchksub chksub inner join u_outindentchk chk
                            on chksub.code=chk.id)
                            chk
                             on b.id=chk.cz_id and a.clothing_id=chk.clothing_id
                             left join 
                             (
                             select outset.id as outset_id,outset.cz_id ,outset.code,setsub.clothing_id,setsub.nums as outsetnums 
                             from u_outindentsetsub setsub inner join u_outindentset outset 
                             on setsub.code=outset.id
                             ) outset 
                            on outset.cz_id=chk.chk_id and a.clothing_id=outset.clothing_id
                            left join 
                            (
                            select sh.cz_id,sh.code as shcode,shsub.clothing_id,shsub.nums as shsnums 
                            from u_outindentsub shsub inner join  u_outindent sh on  shsub.code=sh.id
                            )outsh 
                            on outsh.cz_id=outset.outset_id and a.clothing_id=outsh.clothing_id
                            inner join b_clothing clo on a.clothing_id=clo.id
                            inner join b_style sty on clo.style_id=sty.id
                            inner join b_color col on clo.color_id=col.id
                            where b.code=@sqcode
");
            sqlbuiler.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value, sqcode=sqcode });

            return sqlbuiler.TableName;
        }

        #endregion
    }
}
