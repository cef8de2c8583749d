/*
 * Supplies the header and detail data for receiving u_msell documents. GetMianTable copies each
 * document with sure > 0 into #msell, together with its depots, planned and sent quantities and
 * stage info. It narrows that insert by receipt state, date, creator and permissions, then returns
 * #msell numbered by date. GetSubTable returns the lines of one document with their prices and
 * amounts.
 */
using System;
using System.Linq;

using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 自营收货执行 表头数据交互
    /// </summary>
    public class DATakeOverGoods : BaseBusiness
    {
        /// <summary>
        /// 获取表头数据源
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public DbArray GetMianTable(DbBase db, CloudParamEntity p)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db, p);

            // dscynums is the quantity of the linked u_moveplan minus a.znums, with each null
            // counted as 0: 100 and 80 give 20, and no plan with 80 gives -80. Dates are stored as
            // style-120 text cut to yyyy-mm-dd hh:mi, which still sorts chronologically.
            builder.AppendLine(@"
   if object_id('tempdb..#msell')<>0 drop table #msell
            create table #msell
            (
             id bigint,
             code varchar(50),
			 selltype varchar(20),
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
			 salestype varchar(20),
			 getselltype varchar(20),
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
            )insert into #msell (id,code,selltype,set_date,znums,plan_nums,dsnums,dscynums,spsums,salestype,cr_name,cr_date,chk_name,chk_date,sure_name,sure_date,cz_code,bill,comment,setdepotid,setdepot_name,depotid,depot_name,prn_count,prn_name,prn_date,getsure_name,getsure_date,wms_name,get_sure)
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
FROM dbo.u_msell a
INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id  
INNER JOIN dbo.b_depot c ON a.depot_id=c.id
LEFT JOIN (SELECT DISTINCT code FROM dbo.u_form_refsub) AS ufr ON ufr.code = a.id 
LEFT JOIN (SELECT DISTINCT code FROM dbo.u_form_ref) AS d ON a.id = d.code 
LEFT JOIN dbo.view_wms_states f ON f.wms_states = a.wms_states
LEFT JOIN dbo.u_moveplan g ON g.id = a.cz_id
OUTER APPLY (SELECT TOP 1 * FROM s_print_info WHERE code=a.id) AS e
WHERE a.sure > 0
");
            // This and the following filters extend the WHERE clause of the INSERT ... SELECT, so
            // they must be appended before the final select. The match is case-sensitive: Uncheck
            // keeps get_sure = 0, check keeps get_sure = 1, and any other value keeps both.
            switch (p.Get("filter_states").Value)
            {
                case "Uncheck":
                    builder.AppendLine(" and get_sure = 0");
                    break;
                case "check":                  
                     builder.AppendLine(" and get_sure = 1");
                    break;
            }
            // The labels mean "query by shipping date" and "query by receiving date" and select
            // sure_date or getsure_date. Any other label applies no date filter.
            if (p.Get("filter_datetype").Value == "按发货日期查询")
            {
                builder.AppendLine("AND a.sure_date between @begdate AND @enddate");
            }
            if (p.Get("filter_datetype").Value == "按收货日期查询")
            {
                builder.AppendLine("AND a.getsure_date between @begdate AND @enddate");
            }
            // Convert.ToBoolean returns false for null and throws FormatException for text other
            // than true or false. When true, only documents created by the current user remain.
            if (Convert.ToBoolean(p.Get("filter_cr_user").Value))
            {
                 builder.AppendLine("AND a.cr_name = @username");
            }
            // The sending depot, the receiving depot and at least one style of the document
            // (through u_msellstyle) must each be selected and accessible in their permission
            // tables.
            builder.AppendLine("AND a.setdepot_id in(select id from ##power@setdpt t1 where t1.selection=1 AND t1.access=1)");
            builder.AppendLine("AND a.depot_id in(select id from ##power@getdpt t2 where t2.selection=1 AND t2.access=1)");
            builder.AppendLine("AND a.id in(select code from dbo.u_msellstyle t1,##power@sty t2 where t1.style_id=t2.id AND t2.selection=1 AND t2.access=1)");
            // The shipping-date label numbers rows by sure_date descending. Every other case,
            // including no date filter, numbers by getsure_date.
            if (p.Get("filter_datetype").Value == "按发货日期查询")
            {
                builder.AppendLine("select ROW_NUMBER()OVER (ORDER BY sure_date DESC ) system_xuhao, * from #msell");
            }
            else
            {
                builder.AppendLine("select ROW_NUMBER()OVER (ORDER BY getsure_date DESC ) system_xuhao, * from #msell");
            }
         
            // username is always bound, but it is used only when the creator filter is on.
            return builder.Query(new { begdate = p.Get("filter_begdate").Value, enddate = p.Get("filter_enddate").Value, username = p.UserName });
        }
        /// <summary>
        /// 获取表身数据源
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray GetSubTable(DbBase db, CloudParamEntity p)
        {
            // Returns the lines of the document whose id comes from p, with clothing, style, color
            // and size codes. It computes nums times current price, settlement price and cost, and
            // orders rows by style, color and size display order.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AppendLine(@"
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
                                a.get_discount,--结算价
                                a.s_price,a.nums*a.s_price as spsums,--结算金额
                                a.j_cost,a.nums*a.j_cost as jcsums,--成本价
                                a.comment--备注
                                FROM dbo.u_msellsub a
                                LEFT  JOIN  b_clothing b on a.clothing_id = b.id
                                LEFT  JOIN  b_style c on b.style_id = c.id
                                LEFT  JOIN  b_color d on b.color_id = d.id
                                LEFT  JOIN  b_size e on b.size_id = e.id 
                                WHERE a.code=@id
                                order by c.styleid,d.colorid,e.showorder,e.sizeid ");
            return builder.Query(new { id = p.Get("id").Value });
        }
    }
}
