/*
 * Collects stock documents from up to four header tables (u_sell, u_move, u_msell, u_outindentset)
 * and their detail lines into one report table, filtered by depot permission tables and a date
 * range on sure_date. Each public method builds one T-SQL batch in a SqlBuilderEntity in a fixed
 * order. It calls AddPowerSetdpt and AddPowerGetdpt, recreates the session table #anyGet, and
 * appends one INSERT for each document type the caller switched on. It then numbers the rows into
 * @@temptable, runs the batch with begdate and enddate, and returns the builder's TableName. The
 * four methods share this flow and differ only in row grain: per document, per style, per style
 * and colour, and per clothing id with a size.
 */
using System.Linq;
using System.Data.Common;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
     /// <summary>
     /// Declares no fields. Each method builds its own SqlBuilderEntity from the DbReport it is
     /// given, so calls share no state through this class.
     /// </summary>
     public  class DAArDepotCopy:BaseBusiness
    {
         /// <summary>
         /// Produces one row per document, setting depot and day. The four filter_* switches in p
         /// choose the document types, and filter_begdate and filter_enddate bound sure_date.
         /// </summary>
         public  string  GetSeatStyCol(DbReport db, CloudParamEntity p)
         {

             // Statements run in the order they are appended, so the table creation must come
             // before the inserts that fill it, and the final numbering select must come after
             // them.
             SqlBuilderEntity builder = new SqlBuilderEntity(db);

             // Both permission calls are made before any SQL is appended. Every insert below inner
             // joins #setdpt on a.setdepot_id and #getdpt on a.depot_id, so a document survives
             // only when both its depots appear there. An empty table on either side yields no
             // rows for any type.
             builder.AddPowerSetdpt(p);
             builder.AddPowerGetdpt(p);       
             // The switches start false and become true only when the matching parameter reads
             // true through ToBool. With all four false, #anyGet is created but stays empty, and
             // the final select produces no rows.
             bool filter_usell = false;
             bool filter_umove = false;
             bool filter_umsell = false;
             bool filter_uoutindent = false;
             if (p.Get("filter_usell").ToBool())
             {
                 //发货单确认
                 filter_usell = true;
            
             }
             if (p.Get("filter_umove").ToBool())
             {
                 //调拨单确认
                 filter_umove = true;
                
             }
             if (p.Get("filter_umsell").ToBool())
             {
                 //跨区调拨单确认
                 filter_umsell = true;
                
             }
             if (p.Get("filter_uoutindent").ToBool())
             {
                 //退货单确认
                 filter_uoutindent = true;
             
             }
             // #anyGet is a session temporary table. The object_id guard drops a copy left by an
             // earlier call on the same connection, so CREATE does not fail. Here px_price,
             // k_price, xpsums and spsums are decimal(18,2), so sums are rounded to two decimals
             // on insert, while sure_date is stored as text.
             builder.AppendLine(@"

if object_id('tempdb..#anyGet')<>0 drop table #anyGet
create table #anyGet
(
  code varchar(100),
  plantc varchar(200),
  selltype varchar(200),
  getselltype varchar(200),
  sure_date varchar(200),
  sdepotid varchar(200),
  ss_name varchar(200),
  gdepotid varchar(200),
  gs_name varchar(200),
  nums float,
  xpsums decimal(18,2),
  spsums decimal(18,2),
  px_price decimal(18,2),
  k_price decimal(18,2),
  salestype varchar(30),
  cr_name varchar(30),
  cr_date datetime,
  sure_name varchar(30),
  getsure_date datetime,
  comment varchar(200),
  ordery int
)
");

             // Adds u_sell documents with ordery 1. A header qualifies when sure > 0, get_sure =
             // 0, and its sure_date lies between @begdate and @enddate. The date is converted with
             // style 126 and cut to ten characters, and the comparison is between strings, so it
             // follows calendar order only when both parameters are zero-padded year-month-day
             // text.
             if (filter_usell)
             {
                 // string.Format gets no arguments, so the text passes through unchanged, but any
                 // brace added to this SQL would be parsed as a format item and must be doubled.
                 // Rows group by code, setting depot and day. Receiving depot c, header amounts
                 // and audit columns use max because they are not grouped but hold one value per
                 // header. px_price is a line total: lines of 3 and 2 units of a style priced 10
                 // give 3*10 + 2*10 = 50.
                 builder.AppendLine(string.Format(@"
insert into #anyGet(code,plantc,px_price,k_price,selltype,getselltype,sure_date,sdepotid,ss_name,gdepotid,gs_name,nums,xpsums,spsums,salestype,cr_name,cr_date,sure_name,getsure_date,comment,ordery)
select a.code,'发货收货' as plantc,sum(sty.px_price*d.nums)px_price,sum(sty.k_price*d.nums)k_price,max(a.selltype)selltype ,max(a.getselltype)getselltype,convert(varchar(10),a.sure_date,126)sure_date,b.depotid,b.s_name, max(c.depotid)depotid,max(c.s_name)s_name,isnull(sum(d.nums),0) nums,max(isnull((a.xpsums),0))xpsums,max(isnull((a.spsums),0))spsums,max(a.salestype)salestype,max(a.cr_name)cr_name,max(a.cr_date)cr_date,max(a.sure_name)sure_name,max(a.sure_date)getsure_date,max(a.comment)comment,1 as ordery
FROM dbo.u_sell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_sellsub d on a.id=d.code
left join b_clothing clo on d.clothing_id=clo.id
left join b_style sty on clo.style_id=sty.id
 INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
 INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.get_sure=0 and  a.sure>0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate 
group by a.code,b.depotid,b.s_name,convert(varchar(10),a.sure_date,126)
order by convert(varchar(10),a.sure_date,126) desc

"));

             }
             // Adds u_move documents with ordery 2. Unlike the u_sell block, both selltype and
             // getselltype are filled from a.getselltype.
             if (filter_umove)
             {

                 // Detail lines are left joined, so a header with no u_movesub rows still yields a
                 // row. Its nums becomes 0 through isnull, while px_price and k_price come out
                 // NULL because SUM over no non-null values returns NULL.
                 builder.AppendLine(@"
insert into #anyGet(code,plantc,px_price,k_price,selltype,getselltype,sure_date,sdepotid,ss_name,gdepotid,gs_name,nums,xpsums,spsums,salestype,cr_name,cr_date,sure_name,getsure_date,comment,ordery)
select a.code,'调拨收货' as plantc,sum(sty.px_price*d.nums)px_price,sum(sty.k_price*d.nums)k_price,max(a.getselltype)selltype ,max(a.getselltype)getselltype,convert(varchar(10),a.sure_date,126)sure_date,b.depotid,b.s_name, max(c.depotid)depotid,max(c.s_name)s_name,isnull(sum(d.nums),0) nums,max(isnull((a.xpsums),0))xpsums,max(isnull((a.spsums),0))spsums,max(a.salestype)salestype,max(a.cr_name)cr_name,max(a.cr_date)cr_date,max(a.sure_name)sure_name,max(a.sure_date)getsure_date,max(a.comment)comment,2 as ordery
FROM dbo.u_move a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_movesub d on a.id=d.code
left join b_clothing clo on d.clothing_id=clo.id
left join b_style sty on clo.style_id=sty.id
 INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
 INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.get_sure=0  and a.sure>0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate
group by a.code,b.depotid,b.s_name,convert(varchar(10),a.sure_date,126)
order by convert(varchar(10),a.sure_date,126) desc
");

             }
             // Adds u_msell documents with ordery 3. As in the u_move block, selltype is taken
             // from a.getselltype.
             if (filter_umsell)
             {
            
                 // Two amounts are built differently from the other blocks. xpsums is
                 // max(a.xpsums) without isnull, so a NULL header value stays NULL. spsums is the
                 // sum of d.get_s_price over detail lines rather than the header's spsums, so
                 // lines with get_s_price 40 and 60 give 100, and no lines give 0.
                 builder.AppendLine(@"
insert into #anyGet(code,plantc,px_price,k_price,selltype,getselltype,sure_date,sdepotid,ss_name,gdepotid,gs_name,nums,xpsums,spsums,salestype,cr_name,cr_date,sure_name,getsure_date,comment,ordery)
select a.code,'跨区调拨收货' as plantc,sum(sty.px_price*d.nums)px_price,sum(sty.k_price*d.nums)k_price,max(a.getselltype)selltype ,max(a.getselltype)getselltype,convert(varchar(10),a.sure_date,126)sure_date,b.depotid,b.s_name, max(c.depotid)depotid,max(c.s_name)s_name,isnull(sum(d.nums),0) nums,max(a.xpsums)xpsums,isnull(sum(d.get_s_price),0)spsums,max(a.salestype)salestype,max(a.cr_name)cr_name,max(a.cr_date)cr_date,max(a.sure_name)sure_name,max(a.sure_date)getsure_date,max(a.comment)comment,3 as ordery
FROM dbo.u_msell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_msellsub d on a.id=d.code
left join b_clothing clo on d.clothing_id=clo.id
left join b_style sty on clo.style_id=sty.id
 INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
 INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.get_sure=0 and a.sure>0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate
group by a.code,b.depotid,b.s_name,convert(varchar(10),a.sure_date,126)
order by convert(varchar(10),a.sure_date,126) desc
");

             }
             // Adds u_outindentset documents with ordery 4. This block does not test a.get_sure.
             // It keeps a header with sure > 0 when no u_outindent row has cz_id equal to its id
             // (e.cz_id is null after the left join), or when the matching row has sure = 0.
             if (filter_uoutindent)
             {
        
                 // The (NOLOCK) hint reads u_outindent without taking shared locks, so e.sure can
                 // reflect changes that other transactions have not yet committed. selltype comes
                 // from a.selltype here, as in the u_sell block.
                 builder.AppendLine(@"
insert into #anyGet(code,plantc,px_price,k_price,selltype,getselltype,sure_date,sdepotid,ss_name,gdepotid,gs_name,nums,xpsums,spsums,salestype,cr_name,cr_date,sure_name,getsure_date,comment,ordery)
select a.code,'退货发货' as plantc,sum(sty.px_price*d.nums)px_price,sum(sty.k_price*d.nums)k_price,max(a.selltype)selltype ,max(a.getselltype)getselltype,convert(varchar(10),a.sure_date,126)sure_date,b.depotid,b.s_name, max(c.depotid)depotid,max(c.s_name)s_name,isnull(sum(d.nums),0) nums,max(isnull((a.xpsums),0))xpsums,max(isnull((a.spsums),0))spsums,max(a.salestype)salestype,max(a.cr_name)cr_name,max(a.cr_date)cr_date,max(a.sure_name)sure_name,max(a.sure_date)getsure_date,max(a.comment)comment,4 as ordery
FROM dbo.u_outindentset a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_outindentsetsub d on a.id=d.code
LEFT JOIN   dbo.u_outindent ( NOLOCK ) e ON a.id = e.cz_id
left join b_clothing clo on d.clothing_id=clo.id
left join b_style sty on clo.style_id=sty.id
 INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
 INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.sure>0 and (e.sure=0  or e.cz_id is  null) and convert(varchar(10),a.sure_date,126)  between @begdate  and @enddate
group by a.code,b.depotid,b.s_name,convert(varchar(10),a.sure_date,126)
order by convert(varchar(10),a.sure_date,126) desc
");

             }

             // xuhao numbers all rows over ordery, so types run u_sell, u_move, u_msell,
             // u_outindentset, but rows with the same ordery get xuhao in no fixed order. ice
             // restarts at 1 for each plantc label and counts from the latest sure_date. For
             // example, one u_move row on a later day and two on an earlier day get ice 1, then 2
             // and 3 in either order. SELECT INTO creates its target from #anyGet's columns plus
             // these two.
             builder.AppendLine("select ROW_NUMBER() over(order by ordery)xuhao,*,ROW_number()over(partition by plantc order by sure_date desc) ice into @@temptable from #anyGet order by ordery;");
             //查找数据表
             builder.Execute(new { begdate = p.Get("filter_begdate").Value, enddate = p.Get("filter_enddate").Value });


             // Execute binds begdate and enddate from the Value of filter_begdate and
             // filter_enddate, with no conversion in this method. The method returns
             // builder.TableName rather than any rows.
             return builder.TableName;
         }

         /// <summary>
         /// Same flow as GetSeatStyCol, but each document splits by style, because the GROUP BY
         /// adds sty.styleid and every copied b_style column. A document with lines of two styles
         /// gives two rows. Header values such as xpsums, cr_name, comment, and spsums for all
         /// types but u_msell repeat on each style row, so summing them across rows counts a
         /// document once per style.
         /// </summary>
         public string GetSeatStyCol2(DbReport db, CloudParamEntity p)
         {

             SqlBuilderEntity builder = new SqlBuilderEntity(db);

             // As in GetSeatStyCol, both permission calls come before any SQL, ahead of the
             // inserts that join #setdpt and #getdpt.
             builder.AddPowerSetdpt(p);
             builder.AddPowerGetdpt(p);
             // Same four switches. Only parameters that ToBool reads as true enable their insert
             // block.
             bool filter_usell = false;
             bool filter_umove = false;
             bool filter_umsell = false;
             bool filter_uoutindent = false;
             if (p.Get("filter_usell").ToBool())
             {
                 //发货单确认
                 filter_usell = true;

             }
             if (p.Get("filter_umove").ToBool())
             {
                 //调拨单确认
                 filter_umove = true;

             }
             if (p.Get("filter_umsell").ToBool())
             {
                 //跨区调拨单确认
                 filter_umsell = true;

             }
             if (p.Get("filter_uoutindent").ToBool())
             {
                 //退货单确认
                 filter_uoutindent = true;

             }
             // This #anyGet also holds style attributes. j_price, j_cost, h_cost and st_price are
             // varchar(100), so numeric style values inserted into them are stored as text. xpsums
             // and spsums are float, so unlike GetSeatStyCol they are not rounded to two decimals
             // on insert.
             builder.AppendLine(@"


if object_id('tempdb..#anyGet')<>0 drop table #anyGet
create table #anyGet
(
  styleid varchar(100),
  style_name varchar(100),
  helpid varchar(100),
  j_price varchar(100),
  j_cost varchar(100),
  h_cost varchar(100),
  unit varchar(100),
  st_comment varchar(100),
  st_year varchar(100),
  st_month varchar(100),
  st_dl varchar(100),
  st_xl varchar(100),
  st_cloth varchar(100),
  st_xz varchar(100),
  st_type varchar(100),
  st_sex varchar(100),
  st_pitch varchar(100),
  st_patern varchar(100),
  st_bd varchar(100),
  st_selltype varchar(100),
  st_form varchar(100),
  st_stylist varchar(100),
  st_price varchar(100),
  px_price decimal(18,2),
  k_price decimal(18,2),
  code varchar(100),
  plantc varchar(200),
  selltype varchar(200),
  getselltype varchar(200),
  sure_date varchar(200),
  sdepotid varchar(200),
  ss_name varchar(200),
  gdepotid varchar(200),
  gs_name varchar(200),
  nums float,
  xpsums float,
  spsums float,
  salestype varchar(30),
  cr_name varchar(30),
  cr_date datetime,
  sure_name varchar(30),
  getsure_date datetime,
  comment varchar(200),
  ordery int
)
");

             // u_sell block, ordery 1. The insert column list and the select list match by
             // position, which is how sty.comment lands in st_comment, so both lists must change
             // together when a column is added.
             if (filter_usell)
             {
                 // A line whose clothing or style finds no match leaves every sty column NULL.
                 // Those lines collect into one NULL-style group per document, and a header with
                 // no detail lines also falls into that group.
                 builder.AppendLine(string.Format(@"
insert into #anyGet(code,plantc,px_price,k_price,selltype,getselltype,sure_date,sdepotid,ss_name,styleid,style_name,gdepotid,gs_name,nums,xpsums,spsums,salestype,cr_name,cr_date,sure_name,getsure_date,comment,ordery,helpid,j_price,j_cost ,h_cost ,unit ,st_comment ,st_year ,st_month ,st_dl ,st_xl ,st_cloth ,st_xz ,st_type ,st_sex ,st_pitch ,st_patern ,st_bd ,
st_selltype ,st_form ,st_stylist ,st_price)
select a.code,'发货收货' as plantc,sum(sty.px_price*d.nums)px_price,sum(sty.k_price*d.nums)k_price,max(a.selltype)selltype ,max(a.getselltype)getselltype,convert(varchar(10),a.sure_date,126)sure_date,b.depotid,b.s_name,sty.styleid,sty.s_name AS style_name, max(c.depotid)depotid,max(c.s_name)s_name,isnull(sum(d.nums),0) nums,max(isnull((a.xpsums),0))xpsums,max(isnull((a.spsums),0))spsums,max(a.salestype)salestype,max(a.cr_name)cr_name,max(a.cr_date)cr_date,max(a.sure_name)sure_name,max(a.sure_date)getsure_date,max(a.comment)comment,1 as ordery,sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
FROM dbo.u_sell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_sellsub d on a.id=d.code
LEFT JOIN dbo.b_clothing clo ON d.clothing_id=clo.id
LEFT JOIN dbo.b_style sty ON clo.style_id=sty.id
INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.get_sure=0 and  a.sure>0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate 
group by a.code,b.depotid,b.s_name,sty.styleid,sty.s_name,convert(varchar(10),a.sure_date,126),sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
order by convert(varchar(10),a.sure_date,126) desc

"));

             }
             // u_move block, ordery 2, with selltype from a.getselltype. px_price totals only the
             // lines of that style, so 4 units priced 25 put 100 on that style's row.
             if (filter_umove)
             {

                 builder.AppendLine(@"
insert into #anyGet(code,plantc,px_price,k_price,selltype,getselltype,sure_date,sdepotid,ss_name,styleid,style_name,gdepotid,gs_name,nums,xpsums,spsums,salestype,cr_name,cr_date,sure_name,getsure_date,comment,ordery,helpid,j_price,j_cost ,h_cost ,unit ,st_comment ,st_year ,st_month ,st_dl ,st_xl ,st_cloth ,st_xz ,st_type ,st_sex ,st_pitch ,st_patern ,st_bd ,
st_selltype ,st_form ,st_stylist ,st_price)
select a.code,'调拨收货' as plantc,sum(sty.px_price*d.nums)px_price,sum(sty.k_price*d.nums)k_price,max(a.getselltype)selltype ,max(a.getselltype)getselltype,convert(varchar(10),a.sure_date,126)sure_date,b.depotid,b.s_name,sty.styleid,sty.s_name AS style_name, max(c.depotid)depotid,max(c.s_name)s_name,isnull(sum(d.nums),0) nums,max(isnull((a.xpsums),0))xpsums,max(isnull((a.spsums),0))spsums,max(a.salestype)salestype,max(a.cr_name)cr_name,max(a.cr_date)cr_date,max(a.sure_name)sure_name,max(a.sure_date)getsure_date,max(a.comment)comment,2 as ordery,sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
FROM dbo.u_move a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_movesub d on a.id=d.code
LEFT JOIN dbo.b_clothing clo ON d.clothing_id=clo.id
LEFT JOIN dbo.b_style sty ON clo.style_id=sty.id
 INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
 INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.get_sure=0  and a.sure>0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate
group by a.code,b.depotid,b.s_name,sty.styleid,sty.s_name,convert(varchar(10),a.sure_date,126),sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
order by convert(varchar(10),a.sure_date,126) desc
");

             }
             // u_msell block, ordery 3. spsums sums get_s_price within each style group, so it
             // splits the document's detail total across style rows, and adding a document's rows
             // gives the whole sum back. xpsums repeats the header value on each row.
             if (filter_umsell)
             {

                 builder.AppendLine(@"
insert into #anyGet(code,plantc,px_price,k_price,selltype,getselltype,sure_date,sdepotid,ss_name,styleid,style_name,gdepotid,gs_name,nums,xpsums,spsums,salestype,cr_name,cr_date,sure_name,getsure_date,comment,ordery,helpid,j_price,j_cost ,h_cost ,unit ,st_comment ,st_year ,st_month ,st_dl ,st_xl ,st_cloth ,st_xz ,st_type ,st_sex ,st_pitch ,st_patern ,st_bd ,
st_selltype ,st_form ,st_stylist ,st_price)
select a.code,'跨区调拨收货' as plantc,sum(sty.px_price*d.nums)px_price,sum(sty.k_price*d.nums)k_price,max(a.getselltype)selltype ,max(a.getselltype)getselltype,convert(varchar(10),a.sure_date,126)sure_date,b.depotid,b.s_name,sty.styleid,sty.s_name AS style_name, max(c.depotid)depotid,max(c.s_name)s_name,isnull(sum(d.nums),0) nums,max(a.xpsums)xpsums,isnull(sum(d.get_s_price),0)spsums,max(a.salestype)salestype,max(a.cr_name)cr_name,max(a.cr_date)cr_date,max(a.sure_name)sure_name,max(a.sure_date)getsure_date,max(a.comment)comment,3 as ordery,sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
FROM dbo.u_msell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_msellsub d on a.id=d.code
LEFT JOIN dbo.b_clothing clo ON d.clothing_id=clo.id
LEFT JOIN dbo.b_style sty ON clo.style_id=sty.id
 INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
 INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.get_sure=0 and a.sure>0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate
group by a.code,b.depotid,b.s_name,sty.styleid,sty.s_name,convert(varchar(10),a.sure_date,126),sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
order by convert(varchar(10),a.sure_date,126) desc
");

             }
             // u_outindentset block, ordery 4. It is kept when no u_outindent row points to it
             // through cz_id, or when the one that does has sure = 0. The u_outindent join sits
             // after the style joins but still matches only on a.id.
             if (filter_uoutindent)
             {

                 builder.AppendLine(@"
insert into #anyGet(code,plantc,px_price,k_price,selltype,getselltype,sure_date,sdepotid,ss_name,styleid,style_name,gdepotid,gs_name,nums,xpsums,spsums,salestype,cr_name,cr_date,sure_name,getsure_date,comment,ordery,helpid,j_price,j_cost ,h_cost ,unit ,st_comment ,st_year ,st_month ,st_dl ,st_xl ,st_cloth ,st_xz ,st_type ,st_sex ,st_pitch ,st_patern ,st_bd ,
st_selltype ,st_form ,st_stylist ,st_price)
select a.code,'退货发货' as plantc,sum(sty.px_price*d.nums)px_price,sum(sty.k_price*d.nums)k_price,max(a.selltype)selltype ,max(a.getselltype)getselltype,convert(varchar(10),a.sure_date,126)sure_date,b.depotid,b.s_name,sty.styleid,sty.s_name AS style_name, max(c.depotid)depotid,max(c.s_name)s_name,isnull(sum(d.nums),0) nums,max(isnull((a.xpsums),0))xpsums,max(isnull((a.spsums),0))spsums,max(a.salestype)salestype,max(a.cr_name)cr_name,max(a.cr_date)cr_date,max(a.sure_name)sure_name,max(a.sure_date)getsure_date,max(a.comment)comment,4 as ordery,sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
FROM dbo.u_outindentset a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_outindentsetsub d on a.id=d.code
LEFT JOIN dbo.b_clothing clo ON d.clothing_id=clo.id
LEFT JOIN dbo.b_style sty ON clo.style_id=sty.id
LEFT JOIN   dbo.u_outindent ( NOLOCK ) e ON a.id = e.cz_id
 INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
 INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.sure>0 and (e.sure=0  or e.cz_id is  null) and convert(varchar(10),a.sure_date,126)  between @begdate  and @enddate
group by a.code,b.depotid,b.s_name,sty.styleid,sty.s_name,convert(varchar(10),a.sure_date,126),sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
order by convert(varchar(10),a.sure_date,126) desc
");

             }

             // Same numbering as GetSeatStyCol. Rows of one document share plantc and sure_date,
             // so their ice values among themselves are in no fixed order.
             builder.AppendLine("select ROW_NUMBER() over(order by ordery)xuhao,*,ROW_number()over(partition by plantc order by sure_date desc) ice into @@temptable from #anyGet order by ordery;");
             //查找数据表
             builder.Execute(new { begdate = p.Get("filter_begdate").Value, enddate = p.Get("filter_enddate").Value });


             // Returns the builder's table name after Execute has run with the same two date
             // parameters.
             return builder.TableName;
         }


         /// <summary>
         /// Adds colour to the grain. b_color is left joined on clo.color_id, and cor.colorid and
         /// cor.colorname join the GROUP BY, so one style shipped in two colours within a document
         /// gives two rows. Header values repeat on each colour row just as on style rows in
         /// GetSeatStyCol2.
         /// </summary>
         public string GetSeatStyCol3(DbReport db, CloudParamEntity p)
         {

             SqlBuilderEntity builder = new SqlBuilderEntity(db);

             builder.AddPowerSetdpt(p);
             builder.AddPowerGetdpt(p);
             bool filter_usell = false;
             bool filter_umove = false;
             bool filter_umsell = false;
             bool filter_uoutindent = false;
             if (p.Get("filter_usell").ToBool())
             {
                 //发货单确认
                 filter_usell = true;

             }
             if (p.Get("filter_umove").ToBool())
             {
                 //调拨单确认
                 filter_umove = true;

             }
             if (p.Get("filter_umsell").ToBool())
             {
                 //跨区调拨单确认
                 filter_umsell = true;

             }
             if (p.Get("filter_uoutindent").ToBool())
             {
                 //退货单确认
                 filter_uoutindent = true;

             }
             // Same layout as GetSeatStyCol2 plus colorid and colorname. st_comment widens to
             // varchar(200), the width of the comment column.
             builder.AppendLine(@"


if object_id('tempdb..#anyGet')<>0 drop table #anyGet
create table #anyGet
(
  styleid varchar(100),
  style_name varchar(100),
  colorid varchar(100),
  colorname varchar(100),
  helpid varchar(100),
  j_price varchar(100),
  j_cost varchar(100),
  h_cost varchar(100),
  unit varchar(100),
  st_comment varchar(200),
  st_year varchar(100),
  st_month varchar(100),
  st_dl varchar(100),
  st_xl varchar(100),
  st_cloth varchar(100),
  st_xz varchar(100),
  st_type varchar(100),
  st_sex varchar(100),
  st_pitch varchar(100),
  st_patern varchar(100),
  st_bd varchar(100),
  st_selltype varchar(100),
  st_form varchar(100),
  st_stylist varchar(100),
  st_price varchar(100),
  px_price decimal(18,2),
  k_price decimal(18,2),
  code varchar(100),
  plantc varchar(200),
  selltype varchar(200),
  getselltype varchar(200),
  sure_date varchar(200),
  sdepotid varchar(200),
  ss_name varchar(200),
  gdepotid varchar(200),
  gs_name varchar(200),
  nums float,
  xpsums float,
  spsums float,
  salestype varchar(30),
  cr_name varchar(30),
  cr_date datetime,
  sure_name varchar(30),
  getsure_date datetime,
  comment varchar(200),
  ordery int
)
");

             // u_sell block, ordery 1. A clothing row whose color_id finds no b_color match keeps
             // its style but gets NULL colour, and it forms its own row per style apart from lines
             // with a known colour.
             if (filter_usell)
             {
                 builder.AppendLine(string.Format(@"
insert into #anyGet(code,plantc,px_price,k_price,selltype,getselltype,sure_date,sdepotid,ss_name,styleid,style_name,colorid,colorname,gdepotid,gs_name,nums,xpsums,spsums,salestype,cr_name,cr_date,sure_name,getsure_date,comment,ordery,helpid,j_price,j_cost ,h_cost ,unit ,st_comment ,st_year ,st_month ,st_dl ,st_xl ,st_cloth ,st_xz ,st_type ,st_sex ,st_pitch ,st_patern ,st_bd ,
st_selltype ,st_form ,st_stylist ,st_price)
select a.code,'发货收货' as plantc,sum(sty.px_price*d.nums)px_price,sum(sty.k_price*d.nums)k_price,max(a.selltype)selltype ,max(a.getselltype)getselltype,convert(varchar(10),a.sure_date,126)sure_date,b.depotid,b.s_name,sty.styleid,sty.s_name AS style_name,cor.colorid,cor.colorname, max(c.depotid)depotid,max(c.s_name)s_name,isnull(sum(d.nums),0) nums,max(isnull((a.xpsums),0))xpsums,max(isnull((a.spsums),0))spsums,max(a.salestype)salestype,max(a.cr_name)cr_name,max(a.cr_date)cr_date,max(a.sure_name)sure_name,max(a.sure_date)getsure_date,max(a.comment)comment,1 as ordery,sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
FROM dbo.u_sell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_sellsub d on a.id=d.code
LEFT JOIN dbo.b_clothing clo ON d.clothing_id=clo.id
LEFT JOIN dbo.b_style sty ON clo.style_id=sty.id
LEFT JOIN dbo.b_color cor ON clo.color_id=cor.id
 INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
 INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.get_sure=0 and  a.sure>0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate 
group by a.code,b.depotid,b.s_name,sty.styleid,sty.s_name,cor.colorid,cor.colorname,convert(varchar(10),a.sure_date,126),sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
order by convert(varchar(10),a.sure_date,126) desc

"));

             }
             // u_move block, ordery 2. It uses the same colour grouping, and selltype again comes
             // from a.getselltype.
             if (filter_umove)
             {

                 builder.AppendLine(@"
insert into #anyGet(code,plantc,px_price,k_price,selltype,getselltype,sure_date,sdepotid,ss_name,styleid,style_name,colorid,colorname,gdepotid,gs_name,nums,xpsums,spsums,salestype,cr_name,cr_date,sure_name,getsure_date,comment,ordery,helpid,j_price,j_cost ,h_cost ,unit ,st_comment ,st_year ,st_month ,st_dl ,st_xl ,st_cloth ,st_xz ,st_type ,st_sex ,st_pitch ,st_patern ,st_bd ,
st_selltype ,st_form ,st_stylist ,st_price)
select a.code,'调拨收货' as plantc,sum(sty.px_price*d.nums)px_price,sum(sty.k_price*d.nums)k_price,max(a.getselltype)selltype ,max(a.getselltype)getselltype,convert(varchar(10),a.sure_date,126)sure_date,b.depotid,b.s_name,sty.styleid,sty.s_name AS style_name,cor.colorid,cor.colorname, max(c.depotid)depotid,max(c.s_name)s_name,isnull(sum(d.nums),0) nums,max(isnull((a.xpsums),0))xpsums,max(isnull((a.spsums),0))spsums,max(a.salestype)salestype,max(a.cr_name)cr_name,max(a.cr_date)cr_date,max(a.sure_name)sure_name,max(a.sure_date)getsure_date,max(a.comment)comment,2 as ordery,sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
FROM dbo.u_move a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_movesub d on a.id=d.code
LEFT JOIN dbo.b_clothing clo ON d.clothing_id=clo.id
LEFT JOIN dbo.b_style sty ON clo.style_id=sty.id
LEFT JOIN dbo.b_color cor ON clo.color_id=cor.id
 INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
 INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.get_sure=0  and a.sure>0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate
group by a.code,b.depotid,b.s_name,sty.styleid,sty.s_name,cor.colorid,cor.colorname,convert(varchar(10),a.sure_date,126),sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
order by convert(varchar(10),a.sure_date,126) desc
");

             }
             // u_msell block, ordery 3. spsums sums get_s_price per style and colour group, while
             // xpsums stays the header value taken without isnull.
             if (filter_umsell)
             {

                 builder.AppendLine(@"
insert into #anyGet(code,plantc,px_price,k_price,selltype,getselltype,sure_date,sdepotid,ss_name,styleid,style_name,colorid,colorname,gdepotid,gs_name,nums,xpsums,spsums,salestype,cr_name,cr_date,sure_name,getsure_date,comment,ordery,helpid,j_price,j_cost ,h_cost ,unit ,st_comment ,st_year ,st_month ,st_dl ,st_xl ,st_cloth ,st_xz ,st_type ,st_sex ,st_pitch ,st_patern ,st_bd ,
st_selltype ,st_form ,st_stylist ,st_price)
select a.code,'跨区调拨收货' as plantc,sum(sty.px_price*d.nums)px_price,sum(sty.k_price*d.nums)k_price,max(a.getselltype)selltype ,max(a.getselltype)getselltype,convert(varchar(10),a.sure_date,126)sure_date,b.depotid,b.s_name,sty.styleid,sty.s_name AS style_name,cor.colorid,cor.colorname, max(c.depotid)depotid,max(c.s_name)s_name,isnull(sum(d.nums),0) nums,max(a.xpsums)xpsums,isnull(sum(d.get_s_price),0)spsums,max(a.salestype)salestype,max(a.cr_name)cr_name,max(a.cr_date)cr_date,max(a.sure_name)sure_name,max(a.sure_date)getsure_date,max(a.comment)comment,3 as ordery,sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
FROM dbo.u_msell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_msellsub d on a.id=d.code
LEFT JOIN dbo.b_clothing clo ON d.clothing_id=clo.id
LEFT JOIN dbo.b_style sty ON clo.style_id=sty.id
LEFT JOIN dbo.b_color cor ON clo.color_id=cor.id
 INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
 INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.get_sure=0 and a.sure>0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate
group by a.code,b.depotid,b.s_name,sty.styleid,sty.s_name,cor.colorid,cor.colorname,convert(varchar(10),a.sure_date,126),sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
order by convert(varchar(10),a.sure_date,126) desc
");

             }
             // u_outindentset block, ordery 4. The u_outindent test through cz_id replaces the
             // get_sure check, as in the other methods.
             if (filter_uoutindent)
             {

                 builder.AppendLine(@"
insert into #anyGet(code,plantc,px_price,k_price,selltype,getselltype,sure_date,sdepotid,ss_name,styleid,style_name,colorid,colorname,gdepotid,gs_name,nums,xpsums,spsums,salestype,cr_name,cr_date,sure_name,getsure_date,comment,ordery,helpid,j_price,j_cost ,h_cost ,unit ,st_comment ,st_year ,st_month ,st_dl ,st_xl ,st_cloth ,st_xz ,st_type ,st_sex ,st_pitch ,st_patern ,st_bd ,
st_selltype ,st_form ,st_stylist ,st_price)
select a.code,'退货发货' as plantc,sum(sty.px_price*d.nums)px_price,sum(sty.k_price*d.nums)k_price,max(a.selltype)selltype ,max(a.getselltype)getselltype,convert(varchar(10),a.sure_date,126)sure_date,b.depotid,b.s_name,sty.styleid,sty.s_name AS style_name,cor.colorid,cor.colorname, max(c.depotid)depotid,max(c.s_name)s_name,isnull(sum(d.nums),0) nums,max(isnull((a.xpsums),0))xpsums,max(isnull((a.spsums),0))spsums,max(a.salestype)salestype,max(a.cr_name)cr_name,max(a.cr_date)cr_date,max(a.sure_name)sure_name,max(a.sure_date)getsure_date,max(a.comment)comment,4 as ordery,sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
FROM dbo.u_outindentset a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_outindentsetsub d on a.id=d.code
LEFT JOIN dbo.b_clothing clo ON d.clothing_id=clo.id
LEFT JOIN dbo.b_style sty ON clo.style_id=sty.id
LEFT JOIN dbo.b_color cor ON clo.color_id=cor.id
LEFT JOIN   dbo.u_outindent ( NOLOCK ) e ON a.id = e.cz_id
 INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
 INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.sure>0 and (e.sure=0  or e.cz_id is  null) and convert(varchar(10),a.sure_date,126)  between @begdate  and @enddate
group by a.code,b.depotid,b.s_name,sty.styleid,sty.s_name,cor.colorid,cor.colorname,convert(varchar(10),a.sure_date,126),sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
order by convert(varchar(10),a.sure_date,126) desc
");

             }

             // The numbering and copy step is the same as in the other methods. xuhao follows
             // ordery, and ice restarts per plantc from the latest day.
             builder.AppendLine("select ROW_NUMBER() over(order by ordery)xuhao,*,ROW_number()over(partition by plantc order by sure_date desc) ice into @@temptable from #anyGet order by ordery;");
             //查找数据表
             builder.Execute(new { begdate = p.Get("filter_begdate").Value, enddate = p.Get("filter_enddate").Value });


             return builder.TableName;
         }




         /// <summary>
         /// Finest grain: the GROUP BY also adds clo.clothingid, so each clothing id within a
         /// document gets its own row, and sizeid comes from b_size joined on clo.size_id. sizeid
         /// is not grouped but taken with max on text, so a group holding sizeid '10' and '9' shows
         /// '9'. NULL appears only when no line in the group matched a size.
         /// </summary>
         public string GetSeatStyCol4(DbReport db, CloudParamEntity p)
         {

             // The builder is created fresh, as in the other methods. A #anyGet left on the same
             // connection by an earlier call is removed by the drop at the start of the batch.
             SqlBuilderEntity builder = new SqlBuilderEntity(db);

             builder.AddPowerSetdpt(p);
             builder.AddPowerGetdpt(p);
             bool filter_usell = false;
             bool filter_umove = false;
             bool filter_umsell = false;
             bool filter_uoutindent = false;
             if (p.Get("filter_usell").ToBool())
             {
                 //发货单确认
                 filter_usell = true;

             }
             if (p.Get("filter_umove").ToBool())
             {
                 //调拨单确认
                 filter_umove = true;

             }
             if (p.Get("filter_umsell").ToBool())
             {
                 //跨区调拨单确认
                 filter_umsell = true;

             }
             if (p.Get("filter_uoutindent").ToBool())
             {
                 //退货单确认
                 filter_uoutindent = true;

             }
             // Adds clothingid and sizeid (varchar(20)) to the GetSeatStyCol3 layout. Every insert
             // names its columns, so the CREATE column order need not match the insert lists.
             builder.AppendLine(@"


if object_id('tempdb..#anyGet')<>0 drop table #anyGet
create table #anyGet
(
  styleid varchar(100),
  style_name varchar(100),
  colorid varchar(100),
  colorname varchar(100),
  clothingid varchar(100),
  helpid varchar(100),
  j_price varchar(100),
  j_cost varchar(100),
  h_cost varchar(100),
  unit varchar(100),
  st_comment varchar(200),
  st_year varchar(100),
  st_month varchar(100),
  st_dl varchar(100),
  st_xl varchar(100),
  st_cloth varchar(100),
  st_xz varchar(100),
  st_type varchar(100),
  st_sex varchar(100),
  st_pitch varchar(100),
  st_patern varchar(100),
  st_bd varchar(100),
  px_price decimal(18,2),
  k_price decimal(18,2),
  st_selltype varchar(100),
  st_form varchar(100),
  st_stylist varchar(100),
  st_price varchar(100),
  sizeid varchar(20),
  code varchar(100),
  plantc varchar(200),
  selltype varchar(200),
  getselltype varchar(200),
  sure_date varchar(200),
  sdepotid varchar(200),
  ss_name varchar(200),
  gdepotid varchar(200),
  gs_name varchar(200),
  nums float,
  xpsums float,
  spsums float,
  salestype varchar(30),
  cr_name varchar(30),
  cr_date datetime,
  sure_name varchar(30),
  getsure_date datetime,
  comment varchar(200),
  ordery int
)
");

             // u_sell block, ordery 1. sty.s_name is selected without an alias, but the insert
             // list maps it by position to style_name.
             if (filter_usell)
             {
                 builder.AppendLine(string.Format(@"
insert into #anyGet(code,plantc,px_price,k_price,selltype,getselltype,sure_date,sdepotid,ss_name,styleid,style_name,colorid,colorname,clothingid,gdepotid,gs_name,nums,xpsums,spsums,salestype,cr_name,cr_date,sure_name,getsure_date,comment,ordery,helpid,j_price,j_cost ,h_cost ,unit ,st_comment ,st_year ,st_month ,st_dl ,st_xl ,st_cloth ,st_xz ,st_type ,st_sex ,st_pitch ,st_patern ,st_bd ,
st_selltype ,st_form ,st_stylist ,st_price,sizeid)
select a.code,'发货收货' as plantc,sum(sty.px_price*d.nums)px_price,sum(sty.k_price*d.nums)k_price,max(a.selltype)selltype ,max(a.getselltype)getselltype,convert(varchar(10),a.sure_date,126)sure_date,b.depotid,b.s_name,sty.styleid,sty.s_name,cor.colorid,cor.colorname,clo.clothingid, max(c.depotid)depotid,max(c.s_name)s_name,isnull(sum(d.nums),0) nums,max(isnull((a.xpsums),0))xpsums,max(isnull((a.spsums),0))spsums,max(a.salestype)salestype,max(a.cr_name)cr_name,max(a.cr_date)cr_date,max(a.sure_name)sure_name,max(a.sure_date)getsure_date,max(a.comment)comment,1 as ordery,sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price,max(size.sizeid)sizeid
FROM dbo.u_sell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_sellsub d on a.id=d.code
LEFT JOIN dbo.b_clothing clo ON d.clothing_id=clo.id
LEFT JOIN dbo.b_style sty ON clo.style_id=sty.id
LEFT JOIN dbo.b_color cor ON clo.color_id=cor.id
LEFT join dbo.b_size size on clo.size_id=size.id
 INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
 INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.get_sure=0 and  a.sure>0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate 
group by a.code,b.depotid,b.s_name,sty.styleid,sty.s_name,cor.colorid,cor.colorname,clo.clothingid,convert(varchar(10),a.sure_date,126),sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
order by convert(varchar(10),a.sure_date,126) desc

"));

             }
             // u_move block, ordery 2, with selltype from a.getselltype. It uses the same
             // clothing-level grouping and max sizeid.
             if (filter_umove)
             {

                 builder.AppendLine(@"
insert into #anyGet(code,plantc,px_price,k_price,selltype,getselltype,sure_date,sdepotid,ss_name,styleid,style_name,colorid,colorname,clothingid,gdepotid,gs_name,nums,xpsums,spsums,salestype,cr_name,cr_date,sure_name,getsure_date,comment,ordery,helpid,j_price,j_cost ,h_cost ,unit ,st_comment ,st_year ,st_month ,st_dl ,st_xl ,st_cloth ,st_xz ,st_type ,st_sex ,st_pitch ,st_patern ,st_bd ,
st_selltype ,st_form ,st_stylist ,st_price,sizeid)
select a.code,'调拨收货' as plantc,sum(sty.px_price*d.nums)px_price,sum(sty.k_price*d.nums)k_price,max(a.getselltype)selltype ,max(a.getselltype)getselltype,convert(varchar(10),a.sure_date,126)sure_date,b.depotid,b.s_name,sty.styleid,sty.s_name,cor.colorid,cor.colorname,clo.clothingid, max(c.depotid)depotid,max(c.s_name)s_name,isnull(sum(d.nums),0) nums,max(isnull((a.xpsums),0))xpsums,max(isnull((a.spsums),0))spsums,max(a.salestype)salestype,max(a.cr_name)cr_name,max(a.cr_date)cr_date,max(a.sure_name)sure_name,max(a.sure_date)getsure_date,max(a.comment)comment,2 as ordery,sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price,max(size.sizeid)sizeid
FROM dbo.u_move a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_movesub d on a.id=d.code
LEFT JOIN dbo.b_clothing clo ON d.clothing_id=clo.id
LEFT JOIN dbo.b_style sty ON clo.style_id=sty.id
LEFT JOIN dbo.b_color cor ON clo.color_id=cor.id
LEFT join dbo.b_size size on clo.size_id=size.id
 INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
 INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.get_sure=0  and a.sure>0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate
group by a.code,b.depotid,b.s_name,sty.styleid,sty.s_name,cor.colorid,cor.colorname,clo.clothingid,convert(varchar(10),a.sure_date,126),sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
order by convert(varchar(10),a.sure_date,126) desc
");

             }
             // u_msell block, ordery 3. spsums now splits the get_s_price total across clothing
             // ids, and xpsums repeats the header value on each.
             if (filter_umsell)
             {

                 builder.AppendLine(@"
insert into #anyGet(code,plantc,px_price,k_price,selltype,getselltype,sure_date,sdepotid,ss_name,styleid,style_name,colorid,colorname,clothingid,gdepotid,gs_name,nums,xpsums,spsums,salestype,cr_name,cr_date,sure_name,getsure_date,comment,ordery,helpid,j_price,j_cost ,h_cost ,unit ,st_comment ,st_year ,st_month ,st_dl ,st_xl ,st_cloth ,st_xz ,st_type ,st_sex ,st_pitch ,st_patern ,st_bd ,
st_selltype ,st_form ,st_stylist ,st_price,sizeid)
select a.code,'跨区调拨收货' as plantc,sum(sty.px_price*d.nums)px_price,sum(sty.k_price*d.nums)k_price,max(a.getselltype)selltype ,max(a.getselltype)getselltype,convert(varchar(10),a.sure_date,126)sure_date,b.depotid,b.s_name,sty.styleid,sty.s_name,cor.colorid,cor.colorname,clo.clothingid, max(c.depotid)depotid,max(c.s_name)s_name,isnull(sum(d.nums),0) nums,max(a.xpsums)xpsums,isnull(sum(d.get_s_price),0)spsums,max(a.salestype)salestype,max(a.cr_name)cr_name,max(a.cr_date)cr_date,max(a.sure_name)sure_name,max(a.sure_date)getsure_date,max(a.comment)comment,3 as ordery,sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price,max(size.sizeid)sizeid
FROM dbo.u_msell a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_msellsub d on a.id=d.code
LEFT JOIN dbo.b_clothing clo ON d.clothing_id=clo.id
LEFT JOIN dbo.b_style sty ON clo.style_id=sty.id
LEFT JOIN dbo.b_color cor ON clo.color_id=cor.id
LEFT join dbo.b_size size on clo.size_id=size.id
 INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
 INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.get_sure=0 and a.sure>0 and convert(varchar(10),a.sure_date,126) between @begdate and @enddate
group by a.code,b.depotid,b.s_name,sty.styleid,sty.s_name,cor.colorid,cor.colorname,clo.clothingid,convert(varchar(10),a.sure_date,126),sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
order by convert(varchar(10),a.sure_date,126) desc
");

             }
             // u_outindentset block, ordery 4, with the (NOLOCK) u_outindent check as elsewhere.
             // b_size is joined before it, which does not change the match on a.id.
             if (filter_uoutindent)
             {

                 builder.AppendLine(@"
insert into #anyGet(code,plantc,px_price,k_price,selltype,getselltype,sure_date,sdepotid,ss_name,styleid,style_name,colorid,colorname,clothingid,gdepotid,gs_name,nums,xpsums,spsums,salestype,cr_name,cr_date,sure_name,getsure_date,comment,ordery,helpid,j_price,j_cost ,h_cost ,unit ,st_comment ,st_year ,st_month ,st_dl ,st_xl ,st_cloth ,st_xz ,st_type ,st_sex ,st_pitch ,st_patern ,st_bd ,
st_selltype ,st_form ,st_stylist ,st_price,sizeid)
select a.code,'退货发货' as plantc,sum(sty.px_price*d.nums)px_price,sum(sty.k_price*d.nums)k_price,max(a.selltype)selltype ,max(a.getselltype)getselltype,convert(varchar(10),a.sure_date,126)sure_date,b.depotid,b.s_name,sty.styleid,sty.s_name,cor.colorid,cor.colorname,clo.clothingid, max(c.depotid)depotid,max(c.s_name)s_name,isnull(sum(d.nums),0) nums,max(isnull((a.xpsums),0))xpsums,max(isnull((a.spsums),0))spsums,max(a.salestype)salestype,max(a.cr_name)cr_name,max(a.cr_date)cr_date,max(a.sure_name)sure_name,max(a.sure_date)getsure_date,max(a.comment)comment,4 as ordery,sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price,max(size.sizeid)sizeid
FROM dbo.u_outindentset a
INNER JOIN dbo.b_depot b ON a.setdepot_id = b.id
INNER JOIN dbo.b_depot c ON a.depot_id = c.id
left join u_outindentsetsub d on a.id=d.code
LEFT JOIN dbo.b_clothing clo ON d.clothing_id=clo.id
LEFT JOIN dbo.b_style sty ON clo.style_id=sty.id
LEFT JOIN dbo.b_color cor ON clo.color_id=cor.id
LEFT join dbo.b_size size on clo.size_id=size.id
LEFT JOIN   dbo.u_outindent ( NOLOCK ) e ON a.id = e.cz_id
 INNER JOIN #getdpt gdpt ON gdpt.id = a.depot_id
 INNER JOIN #setdpt sdpt ON sdpt.id = a.setdepot_id
where a.sure>0 and (e.sure=0  or e.cz_id is  null) and convert(varchar(10),a.sure_date,126)  between @begdate  and @enddate
group by a.code,b.depotid,b.s_name,sty.styleid,sty.s_name,cor.colorid,cor.colorname,clo.clothingid,convert(varchar(10),a.sure_date,126),sty.helpid,sty.j_price,sty.j_cost ,sty.h_cost ,sty.unit ,sty.comment ,sty.st_year ,sty.st_month ,sty.st_dl ,sty.st_xl ,sty.st_cloth ,sty.st_xz ,sty.st_type ,sty.st_sex ,
sty.st_pitch ,sty.st_patern ,sty.st_bd ,sty.st_selltype ,sty.st_form ,sty.st_stylist ,sty.st_price
order by convert(varchar(10),a.sure_date,126) desc
");

             }

             // Same numbering into @@temptable as the other methods, over the clothing-level rows.
             builder.AppendLine("select ROW_NUMBER() over(order by ordery)xuhao,*,ROW_number()over(partition by plantc order by sure_date desc) ice into @@temptable from #anyGet order by ordery;");
             //查找数据表
             builder.Execute(new { begdate = p.Get("filter_begdate").Value, enddate = p.Get("filter_enddate").Value });


             // Returns builder.TableName once Execute has run with filter_begdate and
             // filter_enddate.
             return builder.TableName;
         }




    }
}
