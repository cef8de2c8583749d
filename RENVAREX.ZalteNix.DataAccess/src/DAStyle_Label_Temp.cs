/*
 * Reads and writes style hang-tag label data: template lists with their size rows, a per-style row
 * in b_style_tmlabel whose columns are the label fields, and the clothing items of a style. Column
 * names arrive as text and each one passes through QuoteName before it is spliced into SQL. Values
 * are sent as parameters, except in InsertTemp, which quotes contents inline. InsertTemp replaces
 * a style's whole label row, Add inserts a new row with one field, and Edit and Update change one
 * field of the existing row. SeachStyletempsub turns that row back into field/content pairs with
 * UNPIVOT.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    public class DAStyle_Label_Temp :BaseBusiness
    {
        /// <summary>
        /// Wraps a name in square brackets and doubles any ']' so it stays a single identifier:
        /// 'a]b' becomes '[a]]b]', and null becomes '[]'.
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Upsert on c_stylelabel_tempsize keyed by code. If a row with that code exists, the field
        /// named by fieldName is updated; otherwise a new row is inserted, and id is used only in
        /// that case.
        /// </summary>
        public void ExcuteEdit(DbBase db, string id, CloudParamEntity p)
        {
            var sql = new SqlBuilderEntity(db);
            sql.AppendLine(string.Format(@"
if exists(select top 1 1 from c_stylelabel_tempsize where code=@code)   
begin
update c_stylelabel_tempsize set {0}=@value where code=@code
end
else
begin
insert into c_stylelabel_tempsize(id,code,{1}) values(@id,@code,@value)
end
 ", QuoteName(p.Get("fieldName").Value), QuoteName(p.Get("fieldName").Value)));
            sql.Execute(new { code = p.Get("code").Value, value = p.Get("value").Value, id = id });
        }

        /// <summary>
        /// Same upsert on c_stylelabel_tempsizesub, keyed by code plus tempid. Here the id argument
        /// supplies the code, and newid becomes the key of an inserted row.
        /// </summary>
        public void ExcuteEditsub(DbBase db, string newid,string id, CloudParamEntity p)
        {
            var sql = new SqlBuilderEntity(db);
            var msql = new SqlBuilderEntity(db);
            msql.AppendLine(string.Format(@"
if exists(select top 1 1 from c_stylelabel_tempsizesub where code=@code and tempid=@tempid)   
begin
update c_stylelabel_tempsizesub set {0}=@value where code=@code and  tempid=@tempid
end
else
begin
insert into c_stylelabel_tempsizesub(id,code,tempid,{1}) values(@newid,@code,@tempid,@value)
end
 ", QuoteName(p.Get("fieldName").Value), QuoteName(p.Get("fieldName").Value)));
            msql.Execute(new { code = id, tempid = p.Get("tempid").Value, value = p.Get("value").Value, newid = newid });
        }

        public DbArray SeachStyletemp(DbBase db, CloudParamEntity p)
        {
            var sql = new SqlBuilderEntity(db);
            sql.AppendLine(@"
select * from c_stylelabel_temp order by code 
");   
            return sql.Query(new { });
        }

        /// <summary>
        /// Builds the column list and the value list in one pass, so the nth value lands in the nth
        /// column. Each content has its single quotes doubled and is wrapped in quotes. The delete
        /// runs first, so the style ends up with one row that holds only the listed fields.
        /// </summary>
        public void InsertTemp(DbBase db,DbArray data,string style_id,CloudParamEntity p)
        {
            var sql = new SqlBuilderEntity(db);
            string fieldname = "";
            string value = "";
            foreach (var item in data)
            {
                // IndexOf == 0 marks the first item, which gets no leading comma.
                if (data.IndexOf(item) == 0)
                {
                    fieldname += QuoteName(item.GetString("fieldname"));
                    value += "'" + (item.GetString("content") ?? "").Replace("'", "''") + "'";
                }
                else
                {
                    fieldname +=","+ QuoteName(item.GetString("fieldname"));
                    value += ",'" + (item.GetString("content") ?? "").Replace("'", "''") + "'";
                }
            }
            sql.AppendLine(string.Format(@"
delete from b_style_tmlabel where style_id=@style_id

insert into b_style_tmlabel(style_id,{0})
select @style_id,{1}
", fieldname, value));
            sql.Execute(new { style_id = style_id });
        }

        /// <summary>
        /// Finds the templates by code through c_stylelabel_temp, then joins their rows to the
        /// field settings by label name to attach fieldname.
        /// </summary>
        public DbArray findtemp(DbBase db,CloudParamEntity p)
        {
            var sql = new SqlBuilderEntity(db);
            sql.AppendLine(@"
select a.*,b.fieldname from  c_stylelabel_tempsub a left join b_style_tmlabelset b on a.name=b.fieldlabel where a.code in (select id from c_stylelabel_temp where code=@code) order by tempid
");
            return sql.Query(new { code = p.Get("code").Value });
        }

        public DbArray findSizetemp(DbBase db, CloudParamEntity p)
        {
            var sql = new SqlBuilderEntity(db);
            sql.AppendLine(@"
select * from  c_stylelabel_tempsizesub  where  code in (select id from c_stylelabel_tempsize where code= @code )
");
            return sql.Query(new { code = p.Get("code").Value });
            
        }

        /// <summary>
        /// type picks the item set: the first value returns every item whose color and size are
        /// both active for the style, the second returns one color's items, and the third returns
        /// one size's items. sql stays empty for any other type, and nums is repeated on every row.
        /// </summary>
        public DbArray getbatchclothing(DbBase db, string nums, string style_id, string color_id, string sizeid, string type)
        {
            string sql = "";
            if (type == "所有")
            {
                sql = @"
SELECT a.id AS clothing_id,
       a.style_id,
       a.color_id,
       a.size_id,
	   @nums AS nums
FROM b_clothing a 
INNER JOIN b_stylesubc b ON a.style_id=b.style_id AND a.color_id=b.color_id
INNER JOIN b_stylesubs c ON a.style_id=c.style_id AND a.size_id=c.size_id
WHERE a.style_id = @style_id and b.states=1 AND c.states=1";
            }
            if (type == "行")
            {
                sql = @"SELECT id AS clothing_id,
       style_id,
       color_id,
       size_id,
	   @nums AS nums
FROM b_clothing
WHERE style_id = @style_id AND color_id = @color_id";


            }
            if (type == "列")
            {

                sql = @"SELECT id AS clothing_id,
       style_id,
       color_id,
       size_id,
	   @nums AS nums
FROM b_clothing
WHERE style_id = @style_id AND sizeid=@sizeid";


            }
            return db.Query(sql, new
            {
                style_id=style_id,
                color_id=color_id,
                sizeid=sizeid,
                nums=nums
            });
           
        }

        /// <summary>
        /// Pairs up to 30 active sizes, ordered by showorder then sizeid, with every active color
        /// to form a size-by-color grid. The left join leaves clothing_id null for cells that have
        /// no item.
        /// </summary>
        public DbArray findClothingtemp(DbBase db, string id, CloudParamEntity p)
        {
            var sql = new SqlBuilderEntity(db);
            sql.AppendLine(@"

if OBJECT_ID('tempdb..#a')<>0 drop table #a
if OBJECT_ID('tempdb..#b')<>0 drop table #b
SELECT TOP 30 a.style_id ,  a.size_id,b.sizeid,b.sizename,
	ROW_NUMBER()OVER(ORDER BY b.showorder,b.sizeid) AS showorder
into #a FROM dbo.b_stylesubs a,dbo.b_size b
WHERE a.size_id=b.id and style_id=@id  and a.states=1; 


SELECT a.style_id , color_id,b.colorid,b.colorname,
    ROW_NUMBER()OVER(ORDER BY b.colorid) AS showorder
into #b FROM dbo.b_stylesubc a,dbo.b_color b
WHERE a.color_id=b.id and a.style_id=@id and a.states=1

select c.id clothing_id,a.size_id,a.sizeid,a.sizename,b.colorid,b.colorname,b.color_id from #a a inner join #b b on a.style_id=b.style_id
left join b_clothing c on a.size_id=c.size_id and b.color_id=c.color_id
and c.style_id=@id
");
            return sql.Query(new { id = id });
        }
        /// <summary>
        /// 模板查询
        /// </summary>
        public DbArray SeachStyletempsub(DbBase db, DbArray label_items,CloudParamEntity p)
        {
            var sql = new SqlBuilderEntity(db);
            string str = "";
            foreach (var item in label_items)
            {
                if (label_items.IndexOf(item) == 0)
                {
                    str += QuoteName(Convert.ToString(item["fieldname"]));
                }
                else
                {
                    str += "," + QuoteName(Convert.ToString(item["fieldname"]));
                }
            }
            sql.AppendLine(string.Format(@"
SELECT  content,a.fieldname,b.fieldlabel as name
FROM  b_style_tmlabel  unPIVOT(content FOR fieldname IN ({0}))a 
left join b_style_tmlabelset b on a.fieldname=b.fieldname
where style_id=@style_id
",str));
            return sql.Query(new { style_id = p.Get("style_id").Value });
        }

        /// <summary>
        /// Inserts a new label row for the style with one field set, and stamps the creator and the
        /// current local time as text.
        /// </summary>
        public void Add(DbBase db, string fieldname, CloudParamEntity p)
        {
            var sql = new SqlBuilderEntity(db);
            sql.AppendLine(string.Format(@"
insert into b_style_tmlabel (style_id,{0},cr_name,cr_date)
select @style_id,@value,@cr_name,@cr_date
", QuoteName(fieldname)));
            sql.Execute(new { style_id = p.Get("style_id").Value, value = p.Get("value").Value, cr_name = p.UserName, cr_date = DateTime.Now.ToString() });

        }

        /// <summary>
        /// Changes one field on the style's existing row and stamps the editor; no row is touched
        /// if the style has none yet.
        /// </summary>
        public void Edit(DbBase db, string fieldname, CloudParamEntity p)
        {
            var sql = new SqlBuilderEntity(db);
            sql.AppendLine(string.Format(@"update b_style_tmlabel set {0}=@value,update_name=@update_name,update_date=@update_date  where  style_id=@style_id", QuoteName(fieldname)));
            sql.Execute(new { value = p.Get("value").Value, update_name = p.UserName, update_date = DateTime.Now.ToString(), style_id = p.Get("style_id").Value });
        }
        /// <summary>
        /// Sets one field to null for the style and leaves the edit stamps unchanged.
        /// </summary>
        public void Update(DbBase db, string fieldname, string style_id)
        {
            var sql = new SqlBuilderEntity(db);
            sql.AppendLine(string.Format(@"update b_style_tmlabel set {0}=null where  style_id=@style_id", QuoteName(fieldname)));
            sql.Execute(new { style_id = style_id });
        }
        /// <summary>
        /// 查询出所有吊牌信息
        /// </summary>
        public DbArray SeachStyleLabel(DbBase db, CloudParamEntity p)
        {
            var sql = new SqlBuilderEntity(db);
            sql.AddPowerStyle(p);
            sql.AppendLine(@"
select a.id,a.styleid,a.s_name,a.st_year,a.st_month,a.st_dl,a.st_xl,b.*,c.name AS brand_name
from b_style a
LEFT JOIN dbo.b_style_tmlabel b ON a.id = b.style_id
INNER JOIN view_brand c ON a.brand_id= c.id
inner join #sty sty on a.id=sty.id
ORDER BY a.styleid;
");

            return sql.Query(new { });
        }
        
    }
}
