/*
 * Builds and runs the queries behind the transfer goods report: a filtered list of sent u_move
 * transfers compared with their transfer plans, and the lines of one transfer. GetMianTable fills
 * the session temp table #move from each sent transfer joined to its depots, plan, warehouse state
 * and print info. It narrows that list by receipt state, date, creator, search text and depot and
 * style permissions, then numbers the rows by the chosen date, newest first. GetSubTable returns
 * the lines of the transfer whose id is passed as p's "id".
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 调拨商品明细表 数据访问类
    /// 功能：负责完成与 调拨商品明细表 相关的一切SQL操作
    /// </summary>
    public class DAallocateThegoods : BaseBusiness
    {
         /// <summary>
        /// 取主表数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray GetMianTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db, p);
            // Only transfers with sure above 0 enter the list, so the receipt-state filter below
            // acts on sent transfers only. plan_nums comes from the u_moveplan row whose id is the
            // transfer's cz_id, and dscynums is plan minus sent with nulls taken as 0. A plan of
            // 100 with 90 sent gives 10, and 90 sent with no plan gives -90. Each OUTER APPLY with
            // TOP 1 adds at most one row per transfer, so print info cannot duplicate a transfer.
            // Without an ORDER BY, the row picked is not fixed.
            s.AppendLine(  @"
if object_id('tempdb..#move')<>0 drop table #move
            create table #move
            (
             id bigint,
             code varchar(50),
			 selltype varchar(50),
			 set_date datetime,
			 setdepotid varchar(50),
			 setdepot_name varchar(50),
			 depotid varchar(50),
			 depot_name varchar(50),
			 znums decimal(16,2),
			 plan_nums decimal(16,2),
			 spsums decimal(16,2),
			 dsnums decimal(16,2),
			 dscynums decimal(16,2),
			 salestype varchar(50),
			 getselltype varchar(50),
			 cr_date varchar(16),
			 cr_name varchar(16),
			 chk_name varchar(50),
			 chk_date varchar(16),
			 sure_name varchar(50),
			 sure_date varchar(25),
			 cz_code varchar(50),
			 bill varchar(50),
			 comment varchar(200),
			 prn_count int, 
			 prn_name varchar(50),
			 prn_date varchar(50),
			 getsure_name varchar(50),
			 getsure_date varchar(50),
			 wms_name varchar(50),
             get_sure int
            )insert into #move (id,code,selltype,set_date,znums,plan_nums,dsnums,dscynums,spsums,salestype,cr_name,cr_date,chk_name,chk_date,sure_name,sure_date,cz_code,bill,comment,setdepotid,setdepot_name,depotid,depot_name,prn_count,prn_name,prn_date,getsure_name,getsure_date,wms_name,get_sure)
      SELECT a.id,a.code,a.selltype, a.set_date,a.znums,
       ISNULL(g.znums,0) AS plan_nums,
       ISNULL(a.znums,0) dsnums,
       ( isnull(g.znums,0) - isnull(a.znums,0) ) AS dscynums,a.spsums,a.salestype,a.cr_name,convert(varchar(16), a.cr_date,120),
	   a.chk_name,convert(varchar(16), a.chk_date,120),a.sure_name,convert(varchar(16), a.sure_date,120),a.cz_code,a.bill,a.comment,
       b.depotid AS setdepotid,
       b.s_name AS setdepot_name,
	   c.depotid AS depotid,  
       c.s_name AS depot_name,
	   prn_count,prn_name,convert(varchar(16),prn_date,120),a.getsure_name,convert(varchar(16), a.getsure_date,120),wms_name,get_sure
                                        FROM dbo.u_move a
                                        INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
                                        INNER JOIN dbo.b_depot c ON a.depot_id=c.id
                                        OUTER APPLY (SELECT TOP 1 * FROM dbo.u_form_refsub WHERE code = a.id) AS ufr
                                        OUTER APPLY (SELECT TOP 1 * FROM dbo.u_form_ref WHERE code = a.id) AS d
                                        LEFT JOIN dbo.view_wms_states f ON f.wms_states = a.wms_states
										LEFT JOIN dbo.u_moveplan g ON g.id = a.cz_id
                                        OUTER APPLY (SELECT TOP 1 * FROM s_print_info WHERE code=a.id) AS e
                                        WHERE 1=1  and a.sure>0" );
            // The receipt filter reads get_sure: "Uncheck" keeps exactly 0 and "check" keeps
            // exactly 1. Rows with any other get_sure value, null included, appear only when
            // neither state is chosen.
            switch ( p.Get("filter_states").Value )
            {
                case "Uncheck":
                    s.AppendLine( " and a.get_sure = 0" );
                    break;
                case "check":
                    s.AppendLine( " and a.get_sure = 1" );
                    break;
            }
            // The ship-date choice filters on sure_date and the receipt-date choice on
            // getsure_date, both inclusive. A transfer not yet received has a null getsure_date
            // and drops out of any receipt-date range.
            if ( p.Get("filter_datetype").Value == "按发货日期查询" )
            {
                s.AppendLine( "AND a.sure_date between @begdate AND @enddate" );
            }
            if ( p.Get("filter_datetype").Value == "按收货日期查询" )
            {
                s.AppendLine( "AND a.getsure_date between @begdate AND @enddate" );
            }
            // Throws on text other than true or false. When the value is true, only transfers
            // created by the current user are kept.
            if ( Convert.ToBoolean( p.Get("filter_cr_user").Value ) )
            {
                s.AppendLine( "AND a.cr_name = @username" );
            }
            // Skipped for empty text. Otherwise the bound text matches anywhere inside code,
            // cz_code, bill or comment.
            if (p.Get("filter_search_text").Value != "")
            {
                s.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.cz_code like '%'+@filter_search_text+'%' or a.bill like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
            }
            
            // These permission conditions are always added. Both depots must be selected and
            // accessible, and at least one style in u_movestyle must match a selected, accessible
            // ##power@sty row.
            s.AppendLine(" and a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 and t1.access=1)");
            s.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            s.AppendLine(" and a.id in(select code from dbo.u_movestyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

            // Every choice other than the ship date orders by getsure_date. With no date filter,
            // unreceived transfers, whose getsure_date is null, are numbered last.
            if (p.Get("filter_datetype").Value == "按发货日期查询")
            {
                s.AppendLine(@"select ROW_NUMBER()OVER (ORDER BY sure_date DESC ) system_xuhao, * from #move");

            }
            else
            {
                s.AppendLine(@"select ROW_NUMBER()OVER (ORDER BY getsure_date DESC ) system_xuhao, * from #move");

            }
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
            // Returns every u_movesub line for the transfer id in p, with each amount computed as
            // quantity times price per line. For example, 4 pieces at s_price 25 give spsums 100.
            // Left joins keep lines whose product lookups fail, and lines sort by style, color,
            // the size's showorder and size id.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AppendLine(
                        @"
SELECT 
                                b.clothingid, --款号
                                c.styleid,--款式编码
                                c.s_name as style_name,--款式名称
                                d.colorid,--颜色编号
                                d.colorname,--颜色名称
                                e.sizeid,--尺码
                                a.nums,--数量
                                a.x_price,--现价
                                a.nums*a.x_price as xpsums,--折扣
                                a.discount,--结算价
                                a.s_price,a.nums*a.s_price as spsums,--结算金额
                                a.j_cost,a.nums*a.j_cost as jcsums,--成本价
                                a.comment--备注
                                FROM dbo.u_movesub a
                                LEFT  JOIN  b_clothing b on a.clothing_id = b.id
                                LEFT  JOIN  b_style c on b.style_id = c.id
                                LEFT  JOIN  b_color d on b.color_id = d.id
                                LEFT  JOIN  b_size e on b.size_id = e.id 
                                WHERE a.code=@id
                                order by c.styleid,d.colorid,e.showorder,e.sizeid  "
                             );
            return s.Query( new
                {
                    id = p.Get("id").Value
                } );
        }
    }
}
