/*
 * Builds the delivery-receipt queries for confirmed outbound sale orders: GetMainTable lists
 * orders with ship, receipt and variance figures, and GetSubTable returns the item lines of one
 * order. GetMainTable stages its rows in the temp table #msell with one insert-select. It then
 * appends filters to that select's WHERE clause and closes with a numbered select from #msell, so
 * every filter must be appended before that last statement. GetSubTable takes an order id and does
 * not use the temp table.
 */
using System;
using Cloud.Public;
using Cloud.Public.Entity;


namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 发货报货
    /// </summary>
    public class DADeliverTheGoods : BaseBusiness
    {
        /// <summary>
        /// 返回主表
        /// </summary>
        public DbArray GetMainTable(DbBase db, CloudParamEntity p)
        {
            // Every fragment below goes into this one script, so the order of the AppendLine calls
            // is the order of the SQL.
            var sql = new SqlBuilderEntity(db, p);
            // When get_sure is above zero, shnums is the summed d_nums from u_tmtake if that is
            // non-zero, otherwise znums; sfcynums is znums minus shnums and is shown as null when
            // the difference is zero. For example, znums 100 with fcfs_nums 95 gives 95 and 5;
            // with no u_tmtake rows it gives 100 and null; with get_sure 0 it gives null and 100.
            // The inner joins drop orders that lack either depot or the receiving depot's
            // merchant.
            sql.AppendLine(@"
 if object_id('tempdb..#msell')<>0 drop table #msell
            create table #msell
            (
			 id bigint,
             code varchar(50),
			 selltype varchar(80),
			 set_date datetime,
			 setdepotid varchar(50),
			 setdepot_name varchar(50),
			 depotid varchar(80),
			 depot_name varchar(80),
			 znums decimal(18,2),
			 spsums decimal(18,2),
			 salestype varchar(80),
			 getselltype varchar(80),
			 cr_date varchar(17),
			 cr_name varchar(80),
			 chk_name varchar(80),
			 chk_date varchar(16),
			 sure_name varchar(80),
			 sure_date varchar(25),
			 cz_code varchar(80),
			 bill varchar(80),
			 comment varchar(200),
			 prn_count bigint, 
			 prn_name varchar(80),
			 prn_date varchar(80),
			 getsure_name varchar(80),
			 getsure_date varchar(17),
			 get_sure int,
			 box_nums int,
			 cy_nums int,
			 merchantid varchar(80),
			 merchant_name varchar(80),
			 xpsums decimal(18,2),
			 jpsums decimal(18,2),
			 tz_name varchar(80),
			 tz_date varchar(17),
			 depot_id bigint,
			 sure int,
			 cz_id bigint,
			 box_count int,
			 shnums int,
			 sfcynums int,
			 chk_sure int,
			 crdate varchar(17),
             exp_name varchar(100),
             exp_number varchar(100)
            )insert into #msell (id,code,selltype,set_date,bill,cz_code,setdepotid,setdepot_name,get_sure,getsure_date,getsure_name,depotid,depot_name,merchantid,merchant_name,znums,box_nums,cy_nums,xpsums,jpsums,spsums,tz_name,tz_date,cr_name,cr_date,chk_name,chk_date,sure_date,sure_name,comment,prn_count,crdate,depot_id,chk_sure,sure,cz_id,salestype,prn_name,prn_date,box_count,shnums,sfcynums,exp_name,exp_number)
  SELECT 
            a.id,a.code,a.selltype,a.set_date,a.bill,a.cz_code,b.depotid AS setdepotid,
            b.s_name AS setdepot_name,a.get_sure,convert(varchar(16),a.getsure_date,120),a.getsure_name,
	        c.depotid AS depotid,c.s_name AS depot_name,d.merchantid,d.s_name AS merchant_name,
	        a.znums,e.box_nums,ISNULL(a.znums,0)-ISNULL(e.box_nums,0) AS cy_nums,a.xpsums,a.jpsums,
            a.spsums,e.tz_name,e.tz_date,a.cr_name,convert(varchar(16),a.cr_date,120),a.chk_name,convert(varchar(16),a.chk_date,120)chk_date,convert(varchar(16),a.sure_date,120)sure_date,
            a.sure_name,a.comment,prn_count,e.tz_date as crdate,
            a.depot_id,a.chk_sure,a.sure,a.cz_id,a.salestype,
            e.prn_name,convert(varchar(16),e.prn_date,120)prn_date,e.box_count AS box_count ,
(CASE WHEN ISNULL(get_sure,0) > 0 THEN 
    CASE WHEN ISNULL(f1.fcfs_nums,0) != 0 
          THEN f1.fcfs_nums ELSE a.znums 
    END ELSE NULL
END) as shnums,
case  ISNULL(a.znums,0)-ISNULL((CASE WHEN ISNULL(get_sure,0) > 0 THEN 
    CASE WHEN ISNULL(f1.fcfs_nums,0) != 0 
          THEN f1.fcfs_nums ELSE a.znums 
    END ELSE NULL
END),0)  when 0 then null else  ISNULL(a.znums,0)-ISNULL((CASE WHEN ISNULL(get_sure,0) > 0 THEN 
    CASE WHEN ISNULL(f1.fcfs_nums,0) != 0 
          THEN f1.fcfs_nums ELSE a.znums 
    END ELSE NULL
END),0) end AS sfcynums,log.exp_name,log.exp_number
            FROM dbo.u_sell a
            INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
            INNER JOIN dbo.b_depot c ON a.depot_id=c.id
            INNER JOIN b_merchant d ON c.merchant_id = d.id
            LEFT JOIN u_sellpick e ON a.id=e.code  
            LEFT JOIN u_logistics log ON a.id=log.code
            LEFT JOIN (select t1.code,SUM(d_nums) AS fcfs_nums from u_tmtake t1 GROUP BY code) AS f1 ON a.id = f1.code
           where a.sure>0
");
            // Only these two values narrow by get_sure; any other value keeps both received and
            // unreceived orders.
            switch (p.Get("filter_states").Value)
            {
                case "Uncheck":
                    sql.AppendLine(" and get_sure = 0");
                    break;
                case "check":
                    sql.AppendLine(" and get_sure = 1");
                    break;
            }
            // The first option filters on a.sure_date and the second on a.getsure_date; any other
            // value adds no date range.
            if (p.Get("filter_datetype").Value == "按发货日期查询")
            {
                sql.AppendLine("AND a.sure_date between @begdate AND @enddate");
            }
            if (p.Get("filter_datetype").Value == "按收货日期查询")
            {
                sql.AppendLine("AND a.getsure_date between @begdate AND @enddate");
            }
            // Convert.ToBoolean reads "true"/"false" in any case and treats a null string as
            // false; any other text throws FormatException.
            if (Convert.ToBoolean(p.Get("filter_cr_user").Value))
            {
                sql.AppendLine("AND a.cr_name = @username");
            }
            // The text is bound as a parameter and matched as a substring of code, cz_code, bill
            // or comment.
            if (p.Get("filter_search_text").Value != "")
            {
                sql.AppendLine(" and (a.code like '%'+@filter_search_text+'%' or a.cz_code like '%'+@filter_search_text+'%' or a.bill like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
            }

            // These conditions close the insert-select: the ship depot, the receiving depot and at
            // least one style of the order must be in their ##power tables with selection and
            // access both 1.
            sql.AppendLine(" and a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 and t1.access=1)");
            sql.AppendLine(" and a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 and t2.access=1)");
            sql.AppendLine(" and a.id in(select code from dbo.u_sellstyle t1,##power@sty t2 where t1.style_id=t2.id and t2.selection=1 and t2.access=1)");

            // Rows are numbered newest first by sure_date for the ship-date option; otherwise they
            // are numbered by getsure_date, even when no date option is set.
            if (p.Get("filter_datetype").Value == "按发货日期查询")
            {
                sql.AppendLine(@"select  ROW_NUMBER()OVER(ORDER BY sure_date DESC) AS system_xuhao,* from #msell");
            }
            else
            {
                sql.AppendLine(@"select  ROW_NUMBER()OVER(ORDER BY getsure_date DESC) AS system_xuhao,* from #msell");
            }

            return sql.Query(new
                {
                    begdate = p.Get("filter_begdate").Value,
                    enddate = p.Get("filter_enddate").Value,
                    filter_search_text = p.Get("filter_search_text").Value,
                    username = p.UserName
                });
        }

        /// <summary>
        /// 返回字表
        /// </summary>
        public DbArray GetSubTable(DbBase db, CloudParamEntity p)
        {
            // Unlike GetMainTable, this builder gets no p; line amounts are computed as nums times
            // x_price, s_price and j_cost.
            var sql = new SqlBuilderEntity(db);
            sql.AppendLine(@"
 select a.code,a.id,b.clothingid,c.styleid,c.s_name as style_name,
            d.colorid,d.colorname,e.sizeid,a.nums,a.x_price,a.nums*a.x_price as xpsums,
            a.discount,a.s_price,a.nums*a.s_price as spsums,a.j_cost,a.nums*a.j_cost as jcsums,
            a.comment
            from dbo.u_sellsub a
            left join b_clothing b on a.clothing_id = b.id
            left join b_style c on b.style_id = c.id
            left join b_color d on b.color_id = d.id
            left join b_size e on b.size_id = e.id
            where a.code = @id
            order by c.styleid,d.colorid,e.showorder,e.sizeid; ");

            return sql.Query(new
            {
                id = p.Get("id").Value
            });
        }
    }
}
