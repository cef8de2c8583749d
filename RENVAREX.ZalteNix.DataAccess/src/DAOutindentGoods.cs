/*
 * Builds and runs the two queries behind the return-receipt report: a filtered header list of
 * u_outindent documents and the line items of one chosen document. GetMainTable fills the session
 * temp table #outindent from each document joined to its send and receive depots, its scanned
 * receipt totals and its print info. It then appends optional filters and the depot and style
 * permission checks, and numbers the rows newest first. GetSubTable fetches the lines of the
 * document whose id arrives as p's "id" value, and the two methods share no state.
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 退货收货数据报表 数据访问类
    /// 功能：负责完成与 退货收货数据报表 相关的一切SQL操作
    /// </summary>
    public class DAOutindentGoods : BaseBusiness
    {
        /// <summary>
        /// 取主表数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray GetMainTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db, p);
            // The temp table is dropped first if the session still holds one from an earlier call,
            // so repeated runs on one connection do not fail on create. Dates are stored as
            // style-120 text (yyyy-mm-dd, or yyyy-mm-dd hh:mi), so text ordering later matches
            // date ordering. fcfs_nums sums d_nums over the u_tmtake rows whose code equals the
            // document id, and is null when a document has no such rows. WHERE 1=1 lets every
            // later filter start with AND.
            s.AppendLine(@"
            if object_id('tempdb..#outindent')<>0 drop table #outindent
            create table #outindent
            (
             code varchar(50),
			 selltype varchar(20),
			 set_date varchar(10),
			 znums decimal(18,2),
			 xpsums decimal(18,2),
			 spsums decimal(18,2),
			 salestype varchar(50),
			 cr_name varchar(50),
			 cr_date varchar(19),
			 chk_name varchar(50),
			 chk_date varchar(19),
			 sure_name varchar(50),
			 sure_date varchar(25),
			 cz_code varchar(50),
			 bill varchar(50),
			 comment varchar(200),
			 get_comment varchar(50),
			 setdepotid varchar(50),
			 setdepot_name varchar(50),
			 depotid varchar(50),
			 depot_name varchar(50),
			 fcfs_nums int,
			 fcfs_date varchar(20),
			 fcfs_name varchar(50),
			 prn_count int, 
			 prn_name varchar(50),
			 prn_date varchar(50),
			 sure int,
			 id bigint,
            )insert into #outindent (code,selltype,set_date,znums,xpsums,spsums,salestype,cr_name,cr_date,chk_name,chk_date,sure_name,sure_date,cz_code,bill,comment,get_comment,setdepotid,setdepot_name,depotid,depot_name,fcfs_nums,fcfs_date,fcfs_name,prn_count,prn_name,prn_date,sure,id)
            SELECT 
            a.code,a.selltype,convert(varchar(10), a.set_date,120),a.znums,a.xpsums,a.spsums,a.salestype,a.cr_name,convert(varchar(16),a.cr_date,120),a.chk_name, convert(varchar(16),a.chk_date,120),sure_name, convert(varchar(16),a.sure_date,120),a.cz_code,a.bill,a.comment,a.get_comment,b.depotid AS setdepotid,b.s_name AS setdepot_name,
	        c.depotid AS depotid,c.s_name AS depot_name ,
            ufr.fcfs_nums fcfs_nums,convert(varchar(16),ufr.update_date,120) AS fcfs_date,ufr.update_name AS fcfs_name,e.prn_count,e.prn_name,convert(varchar(16),e.prn_date,120) ,a.sure,a.id

            FROM dbo.u_outindent a
            INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
            INNER JOIN dbo.b_depot c ON a.depot_id=c.id
            LEFT JOIN (
	        SELECT t1.code,SUM(d_nums) AS fcfs_nums,MAX(t1.update_date) AS update_date,MAX(t1.update_name) AS update_name 
	        FROM u_tmtake t1 
	        GROUP BY code
            ) AS ufr ON ufr.code=a.id                                                                                                                                                                             
            LEFT JOIN s_print_info e on e.code=a.id
            WHERE 1=1 ");
            
            // Only the exact values "Uncheck" and "check" narrow by the sure flag: Uncheck keeps
            // sure below 1 and check keeps sure above 0. Any other value, including empty, adds no
            // condition.
            switch ( p.Get("filter_states").Value )
            {
                case "Uncheck":
                    s.AppendLine( " and sure<1" );
                    break;
                case "check":
                    s.AppendLine( " and sure>0" );
                    break;
            }
            // Both checks read the same value, so at most one date condition is added, and BETWEEN
            // includes both ends. Any other date type leaves dates unfiltered, although begdate
            // and enddate are still passed to Query.
            if ( p.Get("filter_datetype").Value == "按退货日期查询" )
            {
                s.AppendLine("AND a.set_date between @begdate AND @enddate");
            }
            if ( p.Get("filter_datetype").Value == "按收货日期查询" )
            {
                s.AppendLine( "AND a.sure_date between @begdate AND @enddate" );
            }
            // Convert.ToBoolean throws FormatException for text other than true or false, ignoring
            // case. When the value is true, only documents created by the current user are kept.
            if ( Convert.ToBoolean( p.Get("filter_cr_user").Value ) )
            {
                s.AppendLine( "AND a.cr_name = @username" );
            }
            // The search text is bound as a parameter and wrapped in % on the server, so "A1"
            // matches any code, cz_code, bill or comment containing A1. Wildcard characters typed
            // by the user still act as wildcards.
            if (p.Get("filter_search_text").Value != "")
            {
                s.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.cz_code like '%'+@filter_search_text+'%' or a.bill like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
            }
            // These three conditions are always appended. A document needs a send depot and a
            // receive depot that are both selected and accessible in ##power@setdpt and
            // ##power@getdpt. It also needs at least one style in u_outindentstyle that matches a
            // selected, accessible row of ##power@sty.
            s.AppendLine("AND a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 AND t1.access=1)");
            s.AppendLine("AND a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 AND t2.access=1)");
            s.AppendLine(" and a.id in(select code from dbo.u_outindentstyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

            // system_xuhao follows set_date newest first for the return-date choice, and sure_date
            // newest first for every other choice, including no date filter. Rows with a null
            // sure_date are numbered last in this descending order.
            if ( p.Get("filter_datetype").Value == "按退货日期查询" )
            {
                s.AppendLine(@"select ROW_NUMBER()OVER (ORDER BY set_date DESC ) system_xuhao, * from #outindent");

            }
            else
            {
                s.AppendLine(@"select ROW_NUMBER()OVER (ORDER BY sure_date DESC ) system_xuhao, * from #outindent");

            }
            // @username comes from p.UserName, not from a filter value.
            return s.Query( new
                {
                    begdate = p.Get("filter_begdate").Value,
                    enddate = p.Get("filter_enddate").Value,
                    filter_search_text = p.Get("filter_search_text").Value,
                    username = p.UserName
                } );
        }

        /// <summary>
        /// 取子表数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray GetSubTable(DbBase db, CloudParamEntity p)
        {
            // Applies no filters: it returns every u_outindentsub line whose code equals p's "id",
            // with each amount computed per line. For example, 3 pieces at x_price 50 give xpsums
            // 150. Left joins keep lines whose product lookups fail, with null style, color and
            // size fields, and those lines sort first.
            SqlBuilderEntity s = new SqlBuilderEntity( db );
            s.AppendLine(@"
            select a.code,a.id,b.clothingid,c.styleid,c.s_name as style_name,
            d.colorid,d.colorname,e.sizeid,a.nums,a.x_price,a.nums*a.x_price as xpsums,
            a.discount,a.s_price,a.nums*a.s_price as spsums,a.j_cost,a.nums*a.j_cost as jcsums,
            a.comment
            from dbo.u_outindentsub a
            left join b_clothing b on a.clothing_id = b.id
            left join b_style c on b.style_id = c.id
            left join b_color d on b.color_id = d.id
            left join b_size e on b.size_id = e.id
            where a.code = @id
            order by c.styleid,d.colorid,e.showorder,e.sizeid;" );
            return s.Query( new
                {
                    id = p.Get("id").Value
                } );
        }
    }
}
