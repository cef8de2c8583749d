/*
 * Reads and updates demand-adjustment quantities for order documents (u_indent header, u_indentsub
 * lines) and plan documents (u_plan, u_plansub), mostly by sending T-SQL batches through
 * SqlBuilderEntity or DbBase. The batches build a per-item breakdown in session temp tables
 * (#main, #sub, #a, #count): ordered quantity (x_nums), allocated quantity (phnums), remaining
 * quantity cy_nums = x_nums - phnums, and the adjustment tznums. Several methods take
 * caller-supplied table names that one batch creates with select into and another batch reads, so
 * the same name links those calls. Single-item writes go to u_indentsub_tz, where
 * GetSelectDistinct counts the rows already stored for an item. updatesummany rewrites the header
 * totals from the line sums.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
namespace RENVAREX.ZalteNix.DataAccess {
    /// <summary>
    /// 需求调整单（DBase、DMore）数据访问逻辑类
    /// </summary>
    public class DADemandadjust : BaseBusiness {
        #region 需求调整单新增的方法
        /// <summary>
        /// 查询明细汇总数量和金额
        /// </summary>
        public DataTable GetSummany(DbBase db, string code) {
            // sum returns null when the document has no lines, so every total comes back as null
            // instead of 0.
            string sqlStr = "select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,\r\n"
                            + "sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_indentsub where code=@code";
            // The property name of the anonymous object binds @code; each price total is
            // multiplied per line before summing, e.g. lines of 2 at s_price 10 and 3 at s_price
            // 20 give spsums 2*10 + 3*20 = 80.
            return db.QueryTable(sqlStr, new {
                    code
            });
        }
        /// <summary>
        /// 更新汇总字段
        /// </summary>
        public void updatesummany(DbBase db, string code) {
            // An aggregate without group by always returns exactly one row, so Rows[0] exists even
            // for an empty document.
            DataTable dttable = GetSummany(db, code);
            // Property names here become the u_indent columns written, so the line sum znums is
            // stored in nums while the four price totals keep their names; the values are taken
            // from the row without any conversion.
            var totals = new {
                    nums = dttable.Rows[0]["znums"],
                    spsums = dttable.Rows[0]["spsums"],
                    jcsums = dttable.Rows[0]["jcsums"],
                    xpsums = dttable.Rows[0]["xpsums"],
                    jpsums = dttable.Rows[0]["jpsums"]
            };
            // The totals row is matched on id, while the lines are read by code, so this expects
            // code to hold the header's id value.
            db.Update("u_indent", totals, new {
                    id = code
            });
        }
        #endregion
        #region 裁床调整首页新增的方法
        /// ＜summary＞
        /// 查询数据表主表
        /// ＜/summary＞
        public DbArray GetSeattznum(DbBase db, CloudParamEntity p, string temp, string code, string dbhtemp) {
            // #main holds one row per clothing_id of the document, and "b.code is not null" drops
            // a header with no lines, so such a document returns no rows. phnums sums lines of
            // confirmed (sure > 0) u_quota rows whose cz_id is the header id, and cy_nums = x_nums
            // - phnums, e.g. 100 ordered and 30 allocated gives 70. tznums is copied from the
            // first table's nums where its id matches the item, and stays 0 for items missing
            // there. Because the copy into the second table is a left join, every #sub row is
            // written to it.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // The first format argument names a table keyed by clothing id that supplies the
            // adjustment quantities; the second names a table created here with select into, which
            // must not exist yet.
            builder.AppendLine(string.Format(@"

if object_id('tempdb..#main')<>0 drop table #main
select max(b.code) codeid,max(c.clothingid)clothingid,b.clothing_id,max(y_nums)y_nums,max(b.nums) nums,
CAST(0 AS int)phnums,CAST(0 AS int)cy_nums, CAST(0 AS int)tznums,max(b.comment) comment,max(style.style_id)style_id
into #main from u_indent a
left join u_indentsub b on a.id=b.code 
left join u_indentstyle style on a.id=style.code 
left join b_clothing c on b.clothing_id=c.id
where a.code=@code  and b.code is not null 
group by b.clothing_id

if object_id('tempdb..#sub')<>0 drop table #sub
create table #sub
(
  codeid bigint,
  clothingid varchar(30),
  clothing_id  varchar(30),
  styleid varchar(30),
  stylename varchar(30),
  colorid varchar(30),
  colorname varchar(30),
  sizeid varchar(30),
  y_nums bigint,
  x_nums bigint,
  phnums bigint,
  cy_nums bigint,
  tznums bigint,
  comment varchar(180),
  showorder varchar(80)
)
insert into #sub(codeid,clothingid,clothing_id,styleid,stylename,colorid,colorname,sizeid,y_nums,x_nums,phnums,cy_nums,tznums,comment,showorder)
select a.codeid,c.clothingid,a.clothing_id,e.styleid,e.s_name as stylename,
d.colorid,d.colorname,f.sizeid,a.y_nums,a.nums as x_nums,a.phnums,a.cy_nums,a.tznums,a.comment,f.showorder
from #main a 
left join b_clothing c on a.clothing_id=c.id
left join b_color d on c.color_id=d.id
left join b_style e on c.style_id=e.id
left join b_size f on c.size_id=f.id

declare @cz_id varchar(30)
select @cz_id=id from u_indent where code=@code;

with sub AS
(
SELECT b.clothing_id,SUM(b.nums) AS phnums 
FROM dbo.u_quota a,dbo.u_quotasub b
WHERE cz_id = @cz_id
	AND a.id = b.code
	AND a.sure  > 0
GROUP BY b.clothing_id
)
UPDATE aa
SET aa.phnums=bb.phnums
FROM #sub aa,sub bb WHERE aa.clothing_id = bb.clothing_id

if OBJECT_ID('tempdb..#a')<>0 drop table #a 
select clothing_id, max((x_nums-phnums))cy_nums into  #a from #sub group by clothing_id

update  aa  set aa.cy_nums=bb.cy_nums  from #sub aa,#a bb WHERE aa.clothing_id = bb.clothing_id


update #sub set tznums=a.nums  from {0} a ,#sub b where a.id=b.clothing_id;

Select  a.* into {1} from  #sub a  left join {0} b on a.clothing_id=b.id

select * from #sub  order by styleid,colorid,showorder
 ",temp,dbhtemp));//为了返回数据集的辅助临时表
            // Only @code is bound; everything else in the batch comes from the two formatted table
            // names.
            return builder.Query(new {
                    code = p.Get("code").Value, 
            });
        }
        /// <summary>
        /// 查询款式和颜色
        /// </summary>
        public DbArray GetSeatStyCol(DbBase db, CloudParamEntity p) {
            //新d_type	0订货单、1补货单、2 铺场单、3 代销单、4买断单、5商品计划单
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // These calls fill #setdpt, #getdpt and #sty, which the inner joins in the insert
            // blocks filter on, so they have to be added before those blocks.
            builder.AddPowerSetdpt(p);
            // The depot tables are built from the same parameter object p, so their contents
            // depend on the user and filters it carries.
            builder.AddPowerGetdpt(p);
            // #sty is matched through b_clothing reached from the lines, so an order is dropped
            // when none of its lines' styles is in #sty, and an order without lines is dropped
            // too, because a null style id matches no #sty row.
            builder.AddPowerStyle(p);
            // Each flag adds one insert block for its document type; with no flag set, #order
            // stays empty and the query returns no rows.
            bool flag0 = false, flag1 = false, flag2 = false, flag3 = false, flag4 = false, flag5 = false;
            // The filter_dtype0 to filter_dtype5 parameters map in order to typeindex 1 to 6 in
            // the insert blocks below, e.g. filter_dtype2 selects d_type 2 rows stored with
            // typeindex 3.
            if (p.Get("filter_dtype0").ToBool()) {
                flag0 = true;////订货
            }
            // Any combination of flags may be set; every selected block inserts into the same
            // #order table.
            if (p.Get("filter_dtype1").ToBool()) {
                flag1 = true;////补货
            }
            // Each flag is only read later, when the SQL blocks are appended in a fixed order.
            if (p.Get("filter_dtype2").ToBool()) {
                flag2 = true;////铺场
            }
            // This flag selects the u_indent rows with d_type 3.
            if (p.Get("filter_dtype3").ToBool()) {
                flag3 = true;////调拨（代销）
            }
            // This flag selects the u_indent rows with d_type 4.
            if (p.Get("filter_dtype4").ToBool()) {
                flag4 = true;////买断（要货）
            }
            // Unlike the other flags, this one reads u_plan rather than u_indent.
            if (p.Get("filter_dtype5").ToBool()) {
                flag5 = true;////商品计划单
            }
            // sure_date is stored as text from convert style 126 cut to 10 characters, i.e.
            // yyyy-mm-dd, so the "sure_date desc" ordering later sorts that text, which gives the
            // same order as the dates.
            builder.AppendLine(@"

if object_id('tempdb..#order')<>0 drop table #order
create table #order
(
  code varchar(150),
  bill varchar(150),
  plantc varchar(150),
  setdepotid varchar(150),
  setdepot_name varchar(150),
  depotid varchar(150),
  depot_name varchar(150),
  selltype varchar(80),
  sure_date varchar(10),
  sure_name varchar(80),
  nums bigint,
  spsums numeric(18, 2),
  refnums bigint,
  cynums bigint,
  fhnums bigint,
  get_date datetime,
  cr_name varchar(500),
  comment varchar(500),
  chk_name varchar(500),
  chk_date datetime,
  y_nums bigint,
  typeindex int 
)
");
            //订货单
            if (flag0) {
                // Joining the lines repeats each header once per line, which is why header and
                // subquery values use max while line quantities use sum, giving one row per code
                // and sure_date. cynums is ordered minus referenced, e.g. nums 120 and refnums 45
                // give 75; fhnums sums u_form_ref refnums of reftype 1013 for quotas whose cz_id
                // is this order. Only confirmed rows (sure > 0) with sure_date between @begdate
                // and @enddate, both ends inclusive, are taken.
                builder.AppendLine(@"
insert into #order (code,bill,plantc,setdepotid,setdepot_name,depotid,depot_name,selltype,sure_date,sure_name,nums,spsums,refnums,cynums,fhnums,get_date,cr_name,comment,chk_name,chk_date,y_nums,typeindex)
select a.code,max(a.bill)bill,'订货单' as plantc, max(b.depotid) AS setdepotid ,max(b.s_name) AS setdepot_name ,max(c.depotid) AS depotid ,max(c.s_name) AS depot_name,
max(a.selltype)selltype,convert(varchar(10),a.sure_date,126) sure_date,max(a.sure_name)sure_name,isnull(sum(f.nums),0)nums,isnull(max(a.spsums),0)spsums,isnull(max(d.refnums),0)refnums, isnull(sum(f.nums),0)-isnull(max(d.refnums),0) cynums,isnull(max(e.fhnums),0)fhnums,
max(a.get_date)get_date,max(a.cr_name)cr_name,max(a.comment)comment,max(a.chk_name)chk_name,max(a.chk_date)chk_date,isnull(sum(f.y_nums),0) y_nums,1
from u_indent a  
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN 
(
SELECT  indent_id as id, SUM(k1.quota_nums) AS refnums
 FROM dbo.view_quotaref_ovnums AS k1
  group by indent_id
)d on a.id=d.id
left join u_indentsub f  on a.id=f.code
left join b_clothing ( nolock ) h on h.id = f.clothing_id 
INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
INNER JOIN #sty sty on sty.id=h.style_id
LEFT JOIN ( 
SELECT
a.cz_id, SUM(b.refnums) AS fhnums
FROM u_quota a
INNER JOIN u_form_ref b ON b.code = a.id AND b.reftype IN('1013')
GROUP BY a.cz_id
) e ON e.cz_id = a.id
where a.d_type=0 and a.sure>0 and a.sure_date between @begdate and @enddate ");
                // With this system parameter on, an order is kept only if one of its styles
                // belongs to a brand the user has selected, or it is an order of the same type
                // with states 0 and no style rows.
                if (p.SystemParams.GetBoolean("P1002033")) {
                    // The text begins with AND, so it extends the where clause just appended and
                    // must come before the group by; @user_id is bound in the final Query call.
                    builder.AppendLine(@"
AND EXISTS (
    SELECT TOP 1 1
    FROM (
        SELECT k1.code
        FROM dbo.u_indentstyle AS k1 (NOLOCK)
        INNER JOIN (
	        SELECT t1.id AS style_id 
            FROM b_style AS t1 (NOLOCK)
            INNER JOIN dbo.plat_user_brand AS t2 ON t1.brand_id = t2.brand_id
            WHERE t2.user_id = @user_id AND t2.selection = 1
        ) AS k2 ON k1.style_id = k2.style_id
        UNION ALL
        SELECT s1.id AS code
	    FROM dbo.u_indent AS s1 (NOLOCK)
	    LEFT JOIN u_indentstyle AS s2 (NOLOCK) ON s2.code = s1.id
	    WHERE s1.d_type = 0 AND s1.states = 0 AND ISNULL(s2.id,'') = '' 
    ) AS r1
	WHERE r1.code = a.id
)   ");
                }
                // The order by only fixes the insert order; the rows that come back are ordered by
                // the row_number over clause at the end.
                builder.AppendLine(@"group by a.code ,a.sure_date
order by a.sure_date
");
            }
            //补货单
            if (flag1) {
                // Same statement as the order block except for plantc, d_type 1 and typeindex 2.
                builder.AppendLine(@"
insert into #order (code,bill, plantc,setdepotid,setdepot_name,depotid,depot_name,selltype,sure_date,sure_name,nums,spsums,refnums,cynums,fhnums,get_date,cr_name,comment,chk_name,chk_date,y_nums,typeindex)
select a.code,max(a.bill)bill,'补货单' as plantc, max(b.depotid) AS setdepotid ,max(b.s_name) AS setdepot_name ,max(c.depotid) AS depotid ,max(c.s_name) AS depot_name,
max(a.selltype)selltype,convert(varchar(10),a.sure_date,126) sure_date,max(a.sure_name)sure_name,isnull(sum(f.nums),0)nums,isnull(max(a.spsums),0)spsums,isnull(max(d.refnums),0)refnums, isnull(sum(f.nums),0)-isnull(max(d.refnums),0) cynums,isnull(max(e.fhnums),0)fhnums,
max(a.get_date)get_date,max(a.cr_name)cr_name,max(a.comment)comment,max(a.chk_name)chk_name,max(a.chk_date)chk_date,isnull(sum(f.y_nums),0) y_nums,2
from u_indent a  
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN 
(
SELECT  indent_id as id, SUM(k1.quota_nums) AS refnums
 FROM dbo.view_quotaref_ovnums AS k1
  group by indent_id
)d on a.id=d.id
left join u_indentsub f  on a.id=f.code
left join b_clothing ( nolock ) h on h.id = f.clothing_id 
INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
INNER JOIN #sty sty on sty.id=h.style_id
LEFT JOIN ( 
SELECT
a.cz_id, SUM(b.refnums) AS fhnums
FROM u_quota a
INNER JOIN u_form_ref b ON b.code = a.id AND b.reftype IN('1013')
GROUP BY a.cz_id
) e ON e.cz_id = a.id
where a.d_type=1 and a.sure>0 and a.sure_date between @begdate and @enddate ");
                // The same brand filter as in the order block, here with d_type 1 in the second
                // part of the union.
                if (p.SystemParams.GetBoolean("P1002033")) {
                    builder.AppendLine(@"
AND EXISTS (
    SELECT TOP 1 1
    FROM (
        SELECT k1.code
        FROM dbo.u_indentstyle AS k1 (NOLOCK)
        INNER JOIN (
	        SELECT t1.id AS style_id 
            FROM b_style AS t1 (NOLOCK)
            INNER JOIN dbo.plat_user_brand AS t2 ON t1.brand_id = t2.brand_id
            WHERE t2.user_id = @user_id AND t2.selection = 1
        ) AS k2 ON k1.style_id = k2.style_id
        UNION ALL
        SELECT s1.id AS code
	    FROM dbo.u_indent AS s1 (NOLOCK)
	    LEFT JOIN u_indentstyle AS s2 (NOLOCK) ON s2.code = s1.id
	    WHERE s1.d_type = 1 AND s1.states = 0 AND ISNULL(s2.id,'') = '' 
    ) AS r1
	WHERE r1.code = a.id
) ");
                }
                // Closes this insert; without the group by the max and sum aggregates above would
                // fail.
                builder.AppendLine(@"group by a.code ,a.sure_date
order by a.sure_date
");
            }
            //铺场单
            if (flag2) {
                // Same statement as the order block except for plantc, d_type 2 and typeindex 3.
                builder.AppendLine(@"
insert into #order (code,bill,plantc,setdepotid,setdepot_name,depotid,depot_name,selltype,sure_date,sure_name,nums,spsums,refnums,cynums,fhnums,get_date,cr_name,comment,chk_name,chk_date,y_nums,typeindex)
select a.code,max(a.bill)bill,'铺场单' as plantc, max(b.depotid) AS setdepotid ,max(b.s_name) AS setdepot_name ,max(c.depotid) AS depotid ,max(c.s_name) AS depot_name,
max(a.selltype)selltype,convert(varchar(10),a.sure_date,126) sure_date,max(a.sure_name)sure_name,isnull(sum(f.nums),0)nums,isnull(max(a.spsums),0)spsums,isnull(max(d.refnums),0)refnums, isnull(sum(f.nums),0)-isnull(max(d.refnums),0) cynums,isnull(max(e.fhnums),0)fhnums,
max(a.get_date)get_date,max(a.cr_name)cr_name,max(a.comment)comment,max(a.chk_name)chk_name,max(a.chk_date)chk_date,isnull(sum(f.y_nums),0) y_nums,3
from u_indent a  
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN 
(
SELECT  indent_id as id, SUM(k1.quota_nums) AS refnums
 FROM dbo.view_quotaref_ovnums AS k1
  group by indent_id
)d on a.id=d.id
left join u_indentsub f  on a.id=f.code
left join b_clothing ( nolock ) h on h.id = f.clothing_id 
INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
INNER JOIN #sty sty on sty.id=h.style_id
LEFT JOIN ( 
SELECT
a.cz_id, SUM(b.refnums) AS fhnums
FROM u_quota a
INNER JOIN u_form_ref b ON b.code = a.id AND b.reftype IN('1013')
GROUP BY a.cz_id
) e ON e.cz_id = a.id
where a.d_type=2 and a.sure>0 and a.sure_date between @begdate and @enddate ");
                // The brand filter for d_type 2.
                if (p.SystemParams.GetBoolean("P1002033")) {
                    builder.AppendLine(@"
AND EXISTS (
    SELECT TOP 1 1
    FROM (
        SELECT k1.code
        FROM dbo.u_indentstyle AS k1 (NOLOCK)
        INNER JOIN (
	        SELECT t1.id AS style_id 
            FROM b_style AS t1 (NOLOCK)
            INNER JOIN dbo.plat_user_brand AS t2 ON t1.brand_id = t2.brand_id
            WHERE t2.user_id = @user_id AND t2.selection = 1
        ) AS k2 ON k1.style_id = k2.style_id
        UNION ALL
        SELECT s1.id AS code
	    FROM dbo.u_indent AS s1 (NOLOCK)
	    LEFT JOIN u_indentstyle AS s2 (NOLOCK) ON s2.code = s1.id
	    WHERE s1.d_type = 2 AND s1.states = 0 AND ISNULL(s2.id,'') = '' 
    ) AS r1
	WHERE r1.code = a.id
)
");
                }
                // Closes the insert for d_type 2.
                builder.AppendLine(@"group by a.code ,a.sure_date
order by a.sure_date
");
            }
            //调拨（代销）
            if (flag3) {
                // Same statement as the order block except for plantc, d_type 3 and typeindex 4.
                builder.AppendLine(@"
insert into #order (code,bill,plantc,setdepotid,setdepot_name,depotid,depot_name,selltype,sure_date,sure_name,nums,spsums,refnums,cynums,fhnums,get_date,cr_name,comment,chk_name,chk_date,y_nums,typeindex)
select a.code,max(a.bill)bill,'代销单' as plantc, max(b.depotid) AS setdepotid ,max(b.s_name) AS setdepot_name ,max(c.depotid) AS depotid ,max(c.s_name) AS depot_name,
max(a.selltype)selltype,convert(varchar(10),a.sure_date,126) sure_date,max(a.sure_name)sure_name,isnull(sum(f.nums),0)nums,isnull(max(a.spsums),0)spsums,isnull(max(d.refnums),0)refnums, isnull(sum(f.nums),0)-isnull(max(d.refnums),0) cynums,isnull(max(e.fhnums),0)fhnums,
max(a.get_date)get_date,max(a.cr_name)cr_name,max(a.comment)comment,max(a.chk_name)chk_name,max(a.chk_date)chk_date,isnull(sum(f.y_nums),0) y_nums,4
from u_indent a  
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN 
(
SELECT  indent_id as id, SUM(k1.quota_nums) AS refnums
 FROM dbo.view_quotaref_ovnums AS k1
  group by indent_id
)d on a.id=d.id
left join u_indentsub f  on a.id=f.code
left join b_clothing ( nolock ) h on h.id = f.clothing_id 
INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
INNER JOIN #sty sty on sty.id=h.style_id
LEFT JOIN ( 
SELECT
a.cz_id, SUM(b.refnums) AS fhnums
FROM u_quota a
INNER JOIN u_form_ref b ON b.code = a.id AND b.reftype IN('1013')
GROUP BY a.cz_id
) e ON e.cz_id = a.id
where a.d_type=3 and a.sure>0 and a.sure_date between @begdate and @enddate ");
                // The brand filter for d_type 3.
                if (p.SystemParams.GetBoolean("P1002033")) {
                    builder.AppendLine(@"
AND EXISTS (
    SELECT TOP 1 1
    FROM (
        SELECT k1.code
        FROM dbo.u_indentstyle AS k1 (NOLOCK)
        INNER JOIN (
	        SELECT t1.id AS style_id 
            FROM b_style AS t1 (NOLOCK)
            INNER JOIN dbo.plat_user_brand AS t2 ON t1.brand_id = t2.brand_id
            WHERE t2.user_id = @user_id AND t2.selection = 1
        ) AS k2 ON k1.style_id = k2.style_id
        UNION ALL
        SELECT s1.id AS code
	    FROM dbo.u_indent AS s1 (NOLOCK)
	    LEFT JOIN u_indentstyle AS s2 (NOLOCK) ON s2.code = s1.id
	    WHERE s1.d_type = 3 AND s1.states = 0 AND ISNULL(s2.id,'') = '' 
    ) AS r1
	WHERE r1.code = a.id
)
");
                }
                // Closes the insert for d_type 3.
                builder.AppendLine(@"group by a.code ,a.sure_date
order by a.sure_date
");
            }
            //买断（要货）
            if (flag4) {
                // Same statement as the order block except for plantc, d_type 4 and typeindex 5.
                builder.AppendLine(@"
insert into #order (code,bill,plantc,setdepotid,setdepot_name,depotid,depot_name,selltype,sure_date,sure_name,nums,spsums,refnums,cynums,fhnums,get_date,cr_name,comment,chk_name,chk_date,y_nums,typeindex)
select a.code,max(a.bill)bill,'买断单' as plantc, max(b.depotid) AS setdepotid ,max(b.s_name) AS setdepot_name ,max(c.depotid) AS depotid ,max(c.s_name) AS depot_name,
max(a.selltype)selltype,convert(varchar(10),a.sure_date,126) sure_date,max(a.sure_name)sure_name,isnull(sum(f.nums),0)nums,isnull(max(a.spsums),0)spsums,isnull(max(d.refnums),0)refnums, isnull(sum(f.nums),0)-isnull(max(d.refnums),0) cynums,isnull(max(e.fhnums),0)fhnums,
max(a.get_date)get_date,max(a.cr_name)cr_name,max(a.comment)comment,max(a.chk_name)chk_name,max(a.chk_date)chk_date,isnull(sum(f.y_nums),0) y_nums,5
from u_indent a  
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
LEFT JOIN 
(
SELECT  indent_id as id, SUM(k1.quota_nums) AS refnums
 FROM dbo.view_quotaref_ovnums AS k1
  group by indent_id
)d on a.id=d.id
left join u_indentsub f  on a.id=f.code
left join b_clothing ( nolock ) h on h.id = f.clothing_id 
INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
INNER JOIN #sty sty on sty.id=h.style_id
LEFT JOIN ( 
SELECT
a.cz_id, SUM(b.refnums) AS fhnums
FROM u_quota a
INNER JOIN u_form_ref b ON b.code = a.id AND b.reftype IN('1013')
GROUP BY a.cz_id
) e ON e.cz_id = a.id
where a.d_type=4 and a.sure>0 and a.sure_date between @begdate and @enddate ");
                // The brand filter for d_type 4.
                if (p.SystemParams.GetBoolean("P1002033")) {
                    builder.AppendLine(@"
AND EXISTS (
    SELECT TOP 1 1
    FROM (
        SELECT k1.code
        FROM dbo.u_indentstyle AS k1 (NOLOCK)
        INNER JOIN (
	        SELECT t1.id AS style_id 
            FROM b_style AS t1 (NOLOCK)
            INNER JOIN dbo.plat_user_brand AS t2 ON t1.brand_id = t2.brand_id
            WHERE t2.user_id = @user_id AND t2.selection = 1
        ) AS k2 ON k1.style_id = k2.style_id
        UNION ALL
        SELECT s1.id AS code
	    FROM dbo.u_indent AS s1 (NOLOCK)
	    LEFT JOIN u_indentstyle AS s2 (NOLOCK) ON s2.code = s1.id
	    WHERE s1.d_type = 4 AND s1.states = 0 AND ISNULL(s2.id,'') = '' 
    ) AS r1
	WHERE r1.code = a.id
)
");
                }
                // Closes the insert for d_type 4.
                builder.AppendLine(@"group by a.code ,a.sure_date
order by a.sure_date
");
            }
            //商品计划单
            if (flag5) {
                // Plan rows come from u_plan with the merchant in the setdepot columns and use
                // typeindex 6. refnums and fhnums are the literal '0', converted to bigint on
                // insert, so cynums equals nums. These rows are not joined to #getdpt, #setdpt or
                // #sty and have no d_type condition, and the brand filter is never added to this
                // block.
                builder.AppendLine(@"
insert into #order (code,bill,plantc,setdepotid,setdepot_name,depotid,depot_name,selltype,sure_date,sure_name,nums,spsums,refnums,cynums,fhnums,get_date,cr_name,comment,chk_name,chk_date,y_nums,typeindex)
select a.code,max(a.bill)bill,'商品计划单' as plantc, max(b.merchantid) AS setdepotid ,max(b.s_name) AS setdepot_name ,max(c.depotid) AS depotid ,max(c.s_name) AS depot_name,
max(a.selltype)selltype,convert(varchar(10),a.sure_date,126) sure_date,max(a.sure_name)sure_name,isnull(sum(f.nums),0)nums,isnull(max(a.spsums),0)spsums,'0' refnums,isnull(sum(f.nums)-0,0) cynums,'0' fhnums,
max(a.get_date)get_date,max(a.cr_name)cr_name,max(a.comment)comment,max(a.chk_name)chk_name,max(a.chk_date)chk_date,
isnull(sum(f.y_nums),0) y_nums,6
from u_plan a  
INNER JOIN dbo.b_merchant b ON a.merchant_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_plansub f  on a.id=f.code
left join b_clothing ( nolock ) h on h.id = f.clothing_id 
where a.sure>0 and a.sure_date between @begdate and @enddate 
group by a.code ,a.sure_date
order by a.sure_date

");
            }
            // xuhao numbers all rows across types; ice restarts at 1 within each typeindex, which
            // runs 1 to 6 in the order the blocks are written.
            builder.AppendLine(@"select  row_number()over(order by typeindex,setdepotid,setdepot_name,sure_date desc)xuhao, ROW_NUMBER()over(partition by typeindex order by setdepotid,setdepot_name, sure_date desc)ice,*  from #order;");
            // begdate and enddate are passed as the raw parameter values and compared with between
            // in every block, while user_id is referenced only by the brand filter text.
            return builder.Query(new {
                    begdate = p.Get("filter_begdate").Value, enddate = p.Get("filter_enddate").Value, user_id = p.User_Id
            });
        }
        #endregion
        #region 裁床调整流水表（明细）新增的方法
        /// <summary>
        /// Returns no rows when no header has the code, otherwise the id of each matching header.
        /// </summary>
        public DbArray GetCodeid(DbBase db, CloudParamEntity p) {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // Turns the document code the user sees into the internal id that the line and
            // adjustment tables use.
            builder.AppendLine("Select id from u_indent where code=@code");
            // The single @code parameter is the user-facing document code.
            return builder.Query(new {
                    code = p.Get("code").Value, 
            });
        }
        /// <summary>
        /// Builds the per-item breakdown for one document, choosing the plan tables or the order
        /// tables by the plantc parameter and applying the permission temp tables.
        /// </summary>
        public DbArray GetSubQuery(DbBase db, CloudParamEntity p) {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // Both branches inner join #sty, so an item whose style is outside it is left out of
            // the result.
            builder.AddPowerStyle(p);
            builder.AddPowerSetdpt(p);
            // Only the order branch joins #getdpt and #setdpt; the plan branch joins b_depot and
            // b_merchant directly.
            builder.AddPowerGetdpt(p);
            //订货（0）、补货（1）、铺场（2）、代销（3）、买断【要货】（4）、商品计划（5）
            if (p.Get("plantc").Value == "商品计划单") {
                // For a plan, phnums sums u_makesub nums of u_make rows whose cz_code equals the
                // plan code (the code, not the id), and cy_nums = x_nums - phnums; items without
                // u_make lines keep phnums 0, so cy_nums equals x_nums. tznums stays 0 in this
                // branch.
                builder.AppendLine(@"if object_id('tempdb..#main')<>0 drop table #main
select max(b.code) codeid,max(c.clothingid)clothingid,b.clothing_id,max(y_nums)y_nums,max(b.nums) nums,
CAST(0 AS int)phnums,CAST(0 AS int)cy_nums, CAST(0 AS int)tznums,max(b.comment) comment,max(style.style_id)style_id
into #main from u_plan a
left join u_plansub b on a.id=b.code 
left join u_planstyle style on a.id=style.code 
left join b_clothing c on b.clothing_id=c.id
INNER JOIN b_depot gdpt ON gdpt.id = a.depot_id
INNER JOIN b_merchant sdpt ON sdpt.id = a.merchant_id
where a.code=@code  and b.code is not null 
group by b.clothing_id

if object_id('tempdb..#sub')<>0 drop table #sub
create table #sub
(
  codeid bigint,
  clothingid varchar(50),
  clothing_id  varchar(50),
  styleid varchar(50),
  stylename varchar(50),
  colorid varchar(50),
  colorname varchar(50),
  sizeid varchar(50),
  y_nums bigint,
  x_nums bigint,
  phnums bigint,
  cy_nums bigint,
  tznums bigint,
  comment varchar(300),
  showorder varchar(80)
)
insert into #sub(codeid,clothingid,clothing_id,styleid,stylename,colorid,colorname,sizeid,y_nums,x_nums,phnums,cy_nums,tznums,comment,showorder)
select 
a.codeid,c.clothingid,a.clothing_id,
e.styleid,e.s_name as stylename,
d.colorid,d.colorname,
f.sizeid,a.y_nums,a.nums as x_nums,a.phnums,a.cy_nums,a.tznums,a.comment,f.showorder
from #main a 
left join b_clothing c on a.clothing_id=c.id
left join b_color d on c.color_id=d.id
left join b_style e on c.style_id=e.id
left join b_size f on c.size_id=f.id
inner join #sty  h on c.style_id=h.id;

with sub AS
(
SELECT c.id as clothing_id,SUM(b.nums) AS nums FROM u_make a
INNER JOIN u_makesub b on a.id=b.code
INNER JOIN b_clothing c on b.clothing_id=c.id
WHERE a.cz_code=@code
GROUP BY c.id
)
UPDATE aa
SET aa.phnums=bb.nums
FROM #sub aa,sub bb WHERE bb.clothing_id = aa.clothing_id

if OBJECT_ID('tempdb..#a')<>0 drop table #a 
select clothing_id, max((x_nums-phnums))cy_nums into  #a from #sub group by clothing_id

update  aa  set aa.cy_nums=bb.cy_nums  from #sub aa,#a bb WHERE aa.clothing_id = bb.clothing_id

select * from #sub where 1=1");
            } else {
                // For an order, phnums sums quota_nums from view_quotaref_ovnums for the header
                // id, a different source from the confirmed u_quotasub sums used by GetSeattznum
                // and GetTzSubQuery. #main keeps the order only when its depots are in #getdpt and
                // #setdpt, so a document outside the user's depots gives no rows.
                builder.AppendLine(@"

if object_id('tempdb..#main')<>0 drop table #main
select max(b.code) codeid,max(c.clothingid)clothingid,b.clothing_id,max(y_nums)y_nums,max(b.nums) nums,
CAST(0 AS int)phnums,CAST(0 AS int)cy_nums, CAST(0 AS int)tznums,max(b.comment) comment,max(style.style_id)style_id
into #main from u_indent a
left join u_indentsub b on a.id=b.code 
left join u_indentstyle style on a.id=style.code 
left join b_clothing c on b.clothing_id=c.id
INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.code=@code  and b.code is not null 
group by b.clothing_id

if object_id('tempdb..#sub')<>0 drop table #sub
create table #sub
(
  codeid bigint,
  clothingid varchar(50),
  clothing_id  varchar(50),
  styleid varchar(50),
  stylename varchar(50),
  colorid varchar(50),
  colorname varchar(50),
  sizeid varchar(50),
  y_nums bigint,
  x_nums bigint,
  phnums bigint,
  cy_nums bigint,
  tznums bigint,
  comment varchar(300),
  showorder varchar(80)
)
insert into #sub(codeid,clothingid,clothing_id,styleid,stylename,colorid,colorname,sizeid,y_nums,x_nums,phnums,cy_nums,tznums,comment,showorder)
select a.codeid,c.clothingid,a.clothing_id,e.styleid,e.s_name as stylename,
d.colorid,d.colorname,f.sizeid,a.y_nums,a.nums as x_nums,a.phnums,a.cy_nums,a.tznums,a.comment,f.showorder
from #main a 
left join b_clothing c on a.clothing_id=c.id
left join b_color d on c.color_id=d.id
left join b_style e on c.style_id=e.id
left join b_size f on c.size_id=f.id
inner join #sty  h on c.style_id=h.id
declare @cz_id varchar(30)
select @cz_id=id from u_indent where code=@code;

with sub AS
(
SELECT  clothing_id ,SUM(k1.quota_nums) AS phnums
 FROM dbo.view_quotaref_ovnums AS k1
    WHERE indent_id=@cz_id
 GROUP BY clothing_id
)
UPDATE aa
SET aa.phnums=bb.phnums
FROM #sub aa,sub bb WHERE aa.clothing_id = bb.clothing_id

if OBJECT_ID('tempdb..#a')<>0 drop table #a 
select clothing_id, max((x_nums-phnums))cy_nums into  #a from #sub group by clothing_id

update  aa  set aa.cy_nums=bb.cy_nums  from #sub aa,#a bb WHERE aa.clothing_id = bb.clothing_id

select * from #sub where 1=1
");
            }
            // The appended text continues the open "where 1=1", so it must be the last SQL added;
            // filtering matches any part of clothingid.
            if (p.Get("clothing_id").Value != "") {
                // The filter matches clothingid anywhere in the text, e.g. "12" matches "A123";
                // this branch orders sizes by sizeid instead of showorder.
                builder.AppendLine(" and clothingid like '%' + @clothingid + '%' order by styleid,colorid,sizeid");
            } else {
                // Without a filter, sizes are ordered by the showorder of b_size.
                builder.AppendLine(" order by styleid,colorid,showorder");
            }
            // clothingid is bound even when empty; the SQL refers to it only in the filtered
            // branch.
            return builder.Query(new {
                    code = p.Get("code").Value, clothingid = p.Get("clothing_id").Value
            });
        }
        /// <summary>
        /// Same breakdown as GetSubQuery without the depot permission filters; the proposed
        /// adjustment starts at the full remaining quantity, e.g. 100 ordered and 30 allocated
        /// gives tznums 70.
        /// </summary>
        public DbArray GetTzSubQuery(DbBase db, CloudParamEntity p) {
            // The batch below runs against u_indent only and does not depend on plantc.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            builder.AddPowerStyle(p);
            // Each item's cy_nums is copied into tznums, so the proposal equals the remaining
            // quantity and can be negative when more is allocated than ordered, e.g. 50 ordered
            // and 60 allocated gives -10. Only confirmed quotas (sure > 0) count toward phnums.
            builder.AppendLine(@"

if object_id('tempdb..#main')<>0 drop table #main
select max(b.code) codeid,max(c.clothingid)clothingid,b.clothing_id,max(y_nums)y_nums,max(b.nums) nums,
CAST(0 AS int)phnums,CAST(0 AS int)cy_nums, CAST(0 AS int)tznums,max(b.comment) comment,max(style.style_id)style_id
into #main from u_indent a
left join u_indentsub b on a.id=b.code 
left join u_indentstyle style on a.id=style.code 
left join b_clothing c on b.clothing_id=c.id
where a.code=@code  and b.code is not null 
group by b.clothing_id

if object_id('tempdb..#sub')<>0 drop table #sub
create table #sub
(
  codeid bigint,
  clothingid varchar(30),
  clothing_id  varchar(30),
  styleid varchar(30),
  stylename varchar(30),
  colorid varchar(30),
  colorname varchar(30),
  sizeid varchar(30),
  y_nums bigint,
  x_nums bigint,
  phnums bigint,
  cy_nums bigint,
  tznums bigint,
  comment varchar(180),
  showorder varchar(80)
)
insert into #sub(codeid,clothingid,clothing_id,styleid,stylename,colorid,colorname,sizeid,y_nums,x_nums,phnums,cy_nums,tznums,comment,showorder)
select a.codeid,c.clothingid,a.clothing_id,e.styleid,e.s_name as stylename,
d.colorid,d.colorname,f.sizeid,a.y_nums,a.nums as x_nums,a.phnums,a.cy_nums,a.tznums,a.comment,f.showorder
from #main a 
left join b_clothing c on a.clothing_id=c.id
left join b_color d on c.color_id=d.id
left join b_style e on c.style_id=e.id
left join b_size f on c.size_id=f.id


declare @cz_id varchar(30)
select @cz_id=id from u_indent where code=@code;

with sub AS
(
SELECT b.clothing_id,SUM(b.nums) AS phnums 
FROM dbo.u_quota a,dbo.u_quotasub b
WHERE cz_id = @cz_id
	AND a.id = b.code
	AND a.sure  > 0
GROUP BY b.clothing_id
)
UPDATE aa
SET aa.phnums=bb.phnums
FROM #sub aa,sub bb WHERE aa.clothing_id = bb.clothing_id

if OBJECT_ID('tempdb..#a')<>0 drop table #a 
select clothing_id, max((x_nums-phnums))cy_nums into  #a from #sub group by clothing_id

update  aa  set aa.cy_nums=bb.cy_nums  from #sub aa,#a bb WHERE aa.clothing_id = bb.clothing_id
update  aa  set aa.tznums=bb.cy_nums  from #sub aa,#a bb WHERE aa.clothing_id = bb.clothing_id
select * from #sub where 1=1
");
            // The same trailing filter as in GetSubQuery; it closes the open "where 1=1".
            if (p.Get("clothing_id").Value != "") {
                // A partial clothingid match; results are ordered by sizeid in this case.
                builder.AppendLine(" and clothingid like '%' + @clothingid + '%' order by styleid,colorid,sizeid");
            } else {
                // The unfiltered result is ordered by style, color and size showorder.
                builder.AppendLine(" order by styleid,colorid,showorder");
            }
            // The code parameter selects the header by its code, not its id.
            return builder.Query(new {
                    code = p.Get("code").Value, clothingid = p.Get("clothing_id").Value
            });
        }
        /// <summary>
        /// Computes the quantity left after adjustment and allocation, e.g. x_nums 100, tznums 20
        /// and 50 allocated gives 100 - 20 - 50 = 30. Rows where this is negative are left out of
        /// the second table. That table's x_nums is then reduced by tznums, and the order lines are
        /// set to it through the ice CTE, so the line in the example becomes 80. Allocation here
        /// sums every u_quota of the order with no sure condition. The rows returned are those with
        /// a nonzero tznums or a comment.
        /// </summary>
        public DataSet GetUpdSubQuery(DbBase db, CloudParamEntity p, string temp, string table) {
            // The batch changes u_indentsub through an updatable CTE, so the update and the select
            // that follows it run in one call.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // The first argument names the table read from, the second the table created with
            // select into; the second must not exist yet, or the batch fails.
            builder.AppendLine(string.Format(@"
  if object_id('tempdb..#sub')<>0 drop table #sub
select b.id,sub.clothing_id,sum(sub.nums) nums 
into #sub from u_quota a left join u_indent b on a.cz_id=b.id 
left join u_quotasub sub on a.id=sub.code where b.code=@code group by b.id,sub.clothing_id;

  if object_id('tempdb..#count')<>0 drop table #count;
with sub as(
select a.x_nums-isnull(a.tznums,0)nums,a.clothing_id,a.comment,a.tznums,codeid ,a.x_nums  from {0} a 
)select a.nums-isnull(b.nums,0)nums ,a.clothing_id,a.comment,a.tznums,codeid,a.x_nums  into #count from sub a left join #sub b 
on (a.clothing_id=b.clothing_id and a.codeid=b.id) 

select * into {1} from #count  where nums>=0

update {1} set x_nums=x_nums-tznums ;

        with ice as 
        (
        select b.clothing_id,nums from u_indent a
        left join u_indentsub b on a.id=b.code
        where a.code=@code
        )
      
update b set b.nums=a.x_nums from {1} a ,ice b where a.clothing_id=b.clothing_id

select *from {1} where (tznums<>0 or comment is not null)
", temp, table));
            // The updates and select into statements return no rows, so the dataset's only table
            // is the final select.
            return builder.QueryDataSet(new {
                    code = p.Get("code").Value, 
            });
        }
        /// <summary>
        /// An empty comment stores null both in the new adjustment row and on the order line; the
        /// insert lists no columns, so its value order must follow the table's column order.
        /// </summary>
        public void GetInertSubQuery(DbBase db, string id, string username, string code, DateTime date, string clothing_id, int tznums, string comment) {
            // Both branches send two statements in one batch: the insert into u_indentsub_tz and
            // the comment update on the order line.
            string sqlStr = "";
            // Only an exact empty string takes this branch and writes null.
            if (comment == "") {
                // The line comment is matched by code and clothing_id, so code must hold the
                // header id that u_indentsub.code stores.
                sqlStr = "insert into u_indentsub_tz values(@id,@code,@clothing_id,@tznums,@username,@date,null) update u_indentsub set comment = null where code =@code and clothing_id = @clothing_id";
            } else {
                // The same comment text is stored both in the adjustment row and on the order
                // line.
                sqlStr = "insert into u_indentsub_tz values(@id,@code,@clothing_id,@tznums,@username,@date,@comment) update u_indentsub set comment=@comment where code=@code and clothing_id=@clothing_id";
            }
            // A null username is bound as an empty string; date is bound as a DateTime.
            db.Execute(sqlStr, new {
                    id, code, clothing_id, tznums, username = username ?? "", date, comment = comment ?? ""
            });
        }
        /// <summary>
        /// Returns a one-cell count, which the caller can use to decide between inserting a new
        /// adjustment row and adding to an existing one.
        /// </summary>
        public DataTable GetSelectDistinct(DbBase db, string codeid, string clothing_id) {
            // count(*) without group by always returns one row, holding 0 when the item has no
            // stored adjustment.
            string sqlStr = "select count(*) from u_indentsub_tz where code=@code and clothing_id=@clothing_id";
            // codeid is bound to @code, so u_indentsub_tz.code is compared with the header id
            // here.
            return db.QueryTable(sqlStr, new {
                    code = codeid, clothing_id
            });
        }
        /// <summary>
        /// Builds one raw batch from the adjusted items and writes the items that stay non-negative
        /// after adjustment and allocation into the table named by temp; nothing is returned, so
        /// the result is read from that table afterwards.
        /// </summary>
        public void GetSelectTrue(DbBase db, DbArray table, string temp, string codeid, CloudParamEntity p) {
            StringBuilder strb = new StringBuilder();
            // #a holds one row per adjusted item, with the order id repeated on each row.
            strb.AppendLine(@"
if object_id('tempdb..#a') <> 0 drop table #a;
create table #a
(
clothing_id bigint,
tznums int,
codeid bigint,
)");
            // The order id and each clothing_id and tznums are converted to numbers before being
            // formatted into the SQL text, so only numeric values reach the insert statements; a
            // value that cannot be converted throws before any SQL runs.
            long codeidValue = Convert.ToInt64(codeid, CultureInfo.InvariantCulture);
            // One insert statement is generated per row of the table, so the batch grows with the
            // number of adjusted items; an empty table leaves #a empty and the result table is
            // created with no rows.
            foreach (DbObject item in table) {
                // Invariant culture formats the numbers without group separators, e.g. clothing_id
                // 1001, tznums 5 and codeid 77 give "values(1001,5,77)"; a negative tznums is
                // written as -5.
                strb.AppendLine(string.Format(CultureInfo.InvariantCulture, @"
insert into #a (clothing_id, tznums,codeid) values({0},{1},{2});
", Convert.ToInt64(item.GetValue("clothing_id"), CultureInfo.InvariantCulture), Convert.ToInt32(item.GetValue("tznums"), CultureInfo.InvariantCulture), codeidValue));
            }
            // string.Format with no arguments returns the text unchanged; the ice CTE opened here
            // is closed by the block appended after the branch.
            strb.AppendLine(string.Format(@"  

        if object_id('tempdb..#main')<>0 drop table #main;
        with ice as 
        ("));
            // Only the source of ice changes with the document type; the allocation sum that
            // follows always reads u_quota joined to u_indent.
            if (p.Get("plantc").Value == "商品计划单") {
                // Plan lines supply the current nums and comment for each adjusted item.
                strb.AppendLine(string.Format(@"
        select b.clothing_id,nums,b.comment from u_plan a
        left join u_plansub b on a.id=b.code
        where a.code=@code"));
            } else {
                // Order lines supply the current nums and comment for each adjusted item.
                strb.AppendLine(string.Format(@"
        select b.clothing_id,nums,b.comment from u_indent a
        left join u_indentsub b on a.id=b.code
        where a.code=@code"));
            }
            // #main takes nums and comment from the document lines rather than from the passed
            // table. The stored nums is line nums - tznums - allocated, e.g. 100 - 20 - 50 = 30,
            // and rows below zero are not copied, so an adjustment that would drop below the
            // allocated quantity is left out. An item with no matching line gets a null nums and
            // fails the nums>=0 test.
            strb.AppendLine(string.Format(@"
           )
         select a.*,b.comment,b.nums into #main from #a a left join ice b on a.clothing_id=b.clothing_id
  if object_id('tempdb..#sub')<>0 drop table #sub
select b.id,sub.clothing_id,sum(sub.nums) nums 
into #sub from u_quota a left join u_indent b on a.cz_id=b.id 
left join u_quotasub sub on a.id=sub.code where b.code=@code group by b.id,sub.clothing_id;

  if object_id('tempdb..#count')<>0 drop table #count;
with sub as(
select a.nums-isnull(a.tznums,0)nums,a.clothing_id,a.comment,a.tznums,codeid ,a.nums y_num from #main a 
)select a.nums-isnull(b.nums,0)nums ,a.clothing_id,a.comment,a.tznums,codeid  into #count from sub a left join #sub b 
on (a.clothing_id=b.clothing_id and a.codeid=b.id) 

select * into {0} from #count  where nums>=0
", temp));
            // Only @code is bound; the table name and the numeric values are already part of the
            // text.
            db.Execute(strb.ToString(), new {
                    code = p.Get("code").Value
            });
        }
        /// <summary>
        /// Adds tznums to the adjustment already stored instead of replacing it, e.g. 5 stored plus
        /// 3 gives 8.
        /// </summary>
        public void GetUpdSubQuerynum(DbBase db, string code, string clothing_id, int tznums, string comment) {
            // Both branches send several statements in one batch, matched on code and clothing_id.
            string sqlStr = "";
            // An empty comment clears the comment on the adjustment row and on the order line.
            if (comment == "") {
                // If no adjustment row exists for the item, this update changes nothing;
                // GetSelectDistinct is the way to check first.
                sqlStr = "update sub set sub.tz_nums+=@tznums ,comment=null from u_indentsub_tz sub where code=@code and clothing_id=@clothing_id update u_indentsub set comment=null where code=@code and clothing_id=@clothing_id";
            } else {
                // The quantity is added first, then the comment is replaced on the adjustment row
                // and on the order line.
                sqlStr = "update sub set sub.tz_nums+=@tznums from u_indentsub_tz sub where code=@code and clothing_id=@clothing_id update sub set sub.comment=@comment from u_indentsub_tz sub where code=@code and clothing_id=@clothing_id update u_indentsub set comment=@comment where code=@code and clothing_id=@clothing_id";
            }
            // tznums is added as given, so a negative value reduces the stored adjustment.
            db.Execute(sqlStr, new {
                    code, clothing_id, tznums, comment = comment ?? ""
            });
        }
        /// <summary>
        /// Returns two row sets from the adjusted table, then lowers each document line by its
        /// tznums, e.g. nums 80 with tznums 5 becomes 75, and then sets each style row to the sum
        /// of its lines' nums, e.g. lines of 30 and 45 under one style_code give 75. Each call
        /// subtracts again, so running it twice with the same table lowers the lines twice.
        /// </summary>
        public DataSet GetisExistChange(DbBase db, CloudParamEntity p, string temp) {
            // A row with tznums 0 and a comment appears in both returned sets.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            // The plan branch and the order branch run the same steps against
            // u_plan/u_plansub/u_planstyle instead of u_indent/u_indentsub/u_indentstyle; any
            // change to one branch needs the same change in the other.
            if (p.Get("plantc").Value == "商品计划单") {
                // Plan branch: lines in u_plansub and style totals in u_planstyle, matched on
                // style_code to the style row id and limited to this plan through the join on
                // c.code.
                builder.AppendLine(string.Format(@"
select *from {0} where tznums=0

select *from {0} where (tznums<>0 or comment is not null);

        with ice as 
        (
        select b.clothing_id,nums from u_plan a
        left join u_plansub b on a.id=b.code
        where a.code=@code
        )
      
update b set b.nums=b.nums-a.tznums from {0} a ,ice b where a.clothing_id=b.clothing_id;

        with a as 
        (
        select b.style_code,sum(nums) nums from u_plan a
        left join u_plansub b on a.id=b.code
        where a.code=@code group by b.style_code
        )
update b set b.nums=a.nums from  a  inner join u_planstyle  b on a.style_code=b.id 
inner join   u_plan c   on  b.code=c.id and  c.code=@code 

", temp));
            } else {
                // Order branch: the same steps against u_indentsub and u_indentstyle, with the
                // style rows limited to this order through the join to u_indent.
                builder.AppendLine(string.Format(@"
select *from {0} where tznums=0

select *from {0} where (tznums<>0 or comment is not null);

        with ice as 
        (
        select b.clothing_id,nums from u_indent a
        left join u_indentsub b on a.id=b.code
        where a.code=@code
        )
      
update b set b.nums=b.nums-a.tznums from {0} a ,ice b where a.clothing_id=b.clothing_id;

        with a as 
        (
        select b.style_code,sum(nums) nums from u_indent a
        left join u_indentsub b on a.id=b.code
        where a.code=@code group by b.style_code
        )
update b set b.nums=a.nums from  a  inner join u_indentstyle  b on a.style_code=b.id 
inner join   u_indent c   on  b.code=c.id and  c.code=@code 

", temp));
            }
            // The dataset holds the unadjusted rows first and the adjusted or commented rows
            // second; callers depend on that order.
            return builder.QueryDataSet(new {
                    code = p.Get("code").Value
            });
        }
        #endregion
    }
}
