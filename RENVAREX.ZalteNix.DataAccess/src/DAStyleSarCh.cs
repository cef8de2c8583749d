/*
 * Produces a style-box breakdown by style, color and size for the report, limited by style
 * permissions. Both methods fill #boxstyle from u_stylebox and its lines, copy it into the
 * builder's @@temptable and return the builder's TableName. getTable does this only on its loading
 * step; on any other step it reads back the table whose name it is given.
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;


namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    ///款式性别色彩分析报表
    /// </summary>
    public class DAStyleSarCh
    {
        public string GetSeatStyCol(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity SB = new SqlBuilderEntity(db as DbFactory);
            // The query inner-joins #sty, so style permissions are applied on the builder before
            // the SQL is appended.
            SB.AddPowerStyle(p);
			// Each row is one clothing item in one box, numbered by style, color and size display
			// order. Because of isnull, a missing color, size or style shows as '0'.
			SB.AppendLine(@"
if object_id('tempdb..#boxstyle')<>0 drop table #boxstyle
create table #boxstyle
(
xuhao int,
boxid varchar(100),
styleid varchar(50),
s_name varchar(50),
colorid varchar(30),
colorname varchar(30),
sizeid varchar(30),
nums int
)

insert into #boxstyle(xuhao,boxid,styleid,s_name,colorid,colorname,sizeid,nums)
select 
      row_number()over(order by max(f.styleid),max(d.colorid),e.showorder) xuhao, a.boxid,isnull(max(f.styleid),0)styleid,isnull(max(f.s_name),0)s_name,
        isnull(max(d.colorid),0)colorid,isnull(max(d.colorname),0)colorname,
        isnull(max(e.sizeid),0)sizeid,isnull(sum(b.nums),0) nums
from u_stylebox a inner join u_styleboxsub b on a.id=b.code 
left join b_clothing c on b.clothing_id=c.id
left join b_color d on d.id=c.color_id
left join b_size e on c.size_id=e.id
left join b_style f on c.style_id=f.id
inner join #sty sty on c.style_id=sty.id 
group by a.boxid,c.clothingid,e.showorder
order by max(f.styleid),max(d.colorid),e.showorder

select * into @@temptable FROM #boxstyle");
            SB.Execute(new { });
            // Returns the name the builder gave to the table the rows were copied into.
            return SB.TableName;
        }
		public string getTable(DbFactory db, CloudParamEntity p, string temptable)
		{
			try
			{
				SqlBuilderEntity SB = new SqlBuilderEntity(db);
				SB.AddPowerDepot(p);
				SB.AddPowerStyle(p);
				string type_id = p.Get("filter_dtype").Value;
				#region 加载默认数据
				// Only this exact step text rebuilds the data; any other value falls through to
				// reading temptable.
				if (p.Get("exec_step").Value == "01,加载信息")
				{
					SB.AppendLine(string.Format(@"
if object_id('tempdb..#boxstyle')<>0 drop table #boxstyle
create table #boxstyle
(
boxid varchar(100),
styleid varchar(50),
s_name varchar(50),
colorid varchar(30),
colorname varchar(30),
sizeid varchar(30),
nums int
)

insert into #boxstyle(boxid,styleid,s_name,colorid,colorname,sizeid,nums)
select  
        a.boxid,isnull(max(f.styleid),0)styleid,isnull(max(f.s_name),0)s_name,
        isnull(max(d.colorid),0)colorid,isnull(max(d.colorname),0)colorname,
        isnull(max(e.sizeid),0)sizeid,isnull(sum(b.nums),0) nums
from u_stylebox a inner join u_styleboxsub b on a.id=b.code 
left join b_clothing c on b.clothing_id=c.id
left join b_color d on d.id=c.color_id
left join b_size e on c.size_id=e.id
left join b_style f on c.style_id=f.id
inner join #sty sty on c.style_id=sty.id 
group by a.boxid,c.clothingid,e.showorder
order by max(f.styleid),max(d.colorid),e.showorder

select * into @@temptable FROM #boxstyle
"));
					SB.Execute(new { @begdate = p.Get("filter_begdate").Value, @enddate = p.Get("filter_enddate").Value });
					return SB.TableName;
				}
				#endregion
				SB.AppendLine(string.Format(@"
select * from {0}
", temptable));
				// Runs the select against temptable and returns that same name unchanged.
				SB.Execute(new { @begdate = p.Get("filter_begdate").Value, @enddate = p.Get("filter_enddate").Value });
				return temptable;
			}
			catch (Exception ex)
			{
				// Any failure becomes a new Exception whose message is the prefix followed by the
				// original message.
				throw new Exception("查询出错" + ex.Message);
			}
		}

    }
}
