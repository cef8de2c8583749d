/*
 * Reads label print records from tm_style_label_records, in a database named after
 * CloudHelper.BaseDB() with a _Label suffix. Records are limited to permitted styles through #sty
 * and to a creation-date range. Both methods count records per style, colour, size, clothing,
 * creator and creation time into a result table and return its name. GetSeatStyCol1 also reports
 * each style's supplier.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DALabelRecords
    {
        public string GetSeatStyCol(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            // The query joins #sty, so this call must come first.
            sql.AddPowerStyle(param);//商品查询条件
            //时间范围
            string filter_begdate = param.Get("filter_begdate").Value;  //开始时间
            string filter_enddate = param.Get("filter_enddate").Value;  //结束时间
            //打印台账数据主表外部数据库链接
            string labelTable = CloudHelper.BaseDB() + "_Label.dbo.tm_style_label_records";

            // The comma joins act as inner joins, so a record counts only if its clothing, style,
            // brand, colour, size and #sty rows all exist. Because cr_date is in GROUP BY, nums
            // counts only the records that share an identical creation time.
            sql.Sql.AppendLine($@"
SELECT row_number()over(order by a.styleid,a.colorid,a.sizeid) as xuhao,COUNT(a.styleid) AS nums,a.styleid,a.style_name,a.colorid,a.color_name,a.sizeid,a.size_name,a.clothing_id,a.cr_name,a.cr_date
INTO @@temptable 
FROM {labelTable} a,dbo.b_clothing b,b_style c,dbo.view_brand d,
	b_color c1,b_size s1,#sty t1
WHERE a.clothing_id = b.id AND b.style_id = c.id AND c.brand_id = d.id
	AND b.color_id = c1.id AND b.size_id = s1.id AND c.id = t1.id
    AND a.cr_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY a.styleid,a.style_name,a.colorid,a.color_name,a.sizeid,a.size_name,a.clothing_id,a.cr_name,a.cr_date;
");
            //结果表
            sql.Execute(new
            {
                filter_begdate,
                filter_enddate
            });
            return sql.TableName;
        }


        public string GetSeatStyCol1(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            sql.AddPowerStyle(param);//商品查询条件
            //时间范围
            string filter_begdate = param.Get("filter_begdate").Value;  //开始时间
            string filter_enddate = param.Get("filter_enddate").Value;  //结束时间
            //打印台账数据主表外部数据库链接
            string labelTable = CloudHelper.BaseDB() + "_Label.dbo.tm_style_label_records";

            // This version matches the style through the record's own style_id. Any style without
            // a matching supplier row drops its records from the count.
            sql.Sql.AppendLine($@"
SELECT ROW_NUMBER() OVER (ORDER BY a.styleid, a.colorid, a.sizeid) AS xuhao,
       COUNT(a.styleid) AS nums,
       a.styleid,
       a.style_name,
       a.colorid,
       a.color_name,
       a.sizeid,
       a.size_name,
       a.clothing_id,
       a.cr_name,
       a.cr_date,
	   s.supplierid,
	   s.s_name AS supname
INTO @@temptable 
FROM {labelTable} a,
     b_clothing b,
     b_style c,
	 b_supplier s,
     #sty t1
WHERE a.clothing_id = b.id
      AND a.style_id = c.id
	  AND c.supplier_id=s.id
      AND c.id = t1.id
      AND a.cr_date
      BETWEEN @filter_begdate AND @filter_enddate
GROUP BY a.styleid,
         a.style_name,
         a.colorid,
         a.color_name,
         a.sizeid,
         a.size_name,
         a.clothing_id,
         a.cr_name,
         a.cr_date,
         s.supplierid,
	     s.s_name;
");
            //结果表
            sql.Execute(new
            {
                filter_begdate,
                filter_enddate
            });
            return sql.TableName;
        }
    }
}
