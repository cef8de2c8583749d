/*
 * Builds the parts of a returned-goods report as temporary tables on the server and returns each
 * table's name for the next step. GetSeatStyCol collects negative-quantity retail lines within the
 * sure_date range. These come from documents whose d_type is 7, 8, 13 or 14, or which hold a line
 * with states -2. GetSeatStyColxs collects the remaining retail lines for styles already present
 * in the first table, and GetALL merges the two tables by name. The calls therefore run in that
 * order: the first name is passed as temp1 to the second method, and both names go to GetALL.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DAReturnedGoods
    {
        public string GetSeatStyCol(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            // The depot-power setup is added only for users whose type is not Db, which matches
            // the #dpt join below. Db users are limited to @depot_id instead.
            if (param.UserType != EnumUserType.Db) { sqlBuilder.AddPowerDepot(param); }

            string filter_begdate = param.Get("filter_begdate").Value;
            string filter_enddate = param.Get("filter_enddate").Value;

            // Each emp list is built with FOR XML PATH, and STUFF removes the leading comma, so
            // codes A1 and B2 give "A1,B2". Style 23 formats set_date as yyyy-mm-dd. cz_id becomes
            // '' when a.cz_id finds no retail record.
            sqlBuilder.Sql.AppendLine(string.Format(@"
SELECT CONVERT(varchar(100),a.set_date,23) as set_date,a.code,isnull(cz.code,'') as cz_id,a.sure_name,
d.st_type,d.styleid,e.colorid,e.colorname,c.sizeid,b.nums,a.depot_id,
STUFF((select ','+b.code from u_retailemp t1 left join b_employe b on t1.emp_id=b.id where a.id=t1.code for xml path('')),1,1,'') as emp_code,STUFF((select ','+b.name from u_retailemp t1 left join b_employe b on t1.emp_id=b.id where a.id=t1.code for xml path('')),1,1,'') as emp_name,
b.x_price,b.fcalcsums,a.comment
INTO @@temptable
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style d ON c.style_id=d.id
INNER JOIN dbo.b_color e ON c.color_id=e.id
left join dbo.u_retail cz (NOLOCK) on a.cz_id=cz.id 
"));

            if (param.UserType != EnumUserType.Db)
            {
                sqlBuilder.Sql.AppendLine(@" INNER JOIN #dpt dpt ON a.depot_id=dpt.id");
                // b.nums < 0 keeps only negative-quantity lines, and BETWEEN includes both bounds.
                sqlBuilder.Sql.AppendLine(" WHERE (a.d_type in (7,8,13,14) OR EXISTS (SELECT sub.code FROM dbo.u_retailsub sub WHERE a.id = sub.code AND ISNULL(states,0) = -2)) AND b.nums < 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            else
            {
                sqlBuilder.Sql.AppendLine(@" where a.depot_id=@depot_id and (a.d_type in (7,8,13,14) OR EXISTS (SELECT sub.code FROM dbo.u_retailsub sub WHERE a.id = sub.code AND ISNULL(states,0) = -2)) AND b.nums < 0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            }

            // depot_id is always supplied, although only the Db branch uses it.
            sqlBuilder.Execute(new
            {
                filter_begdate = filter_begdate,
                filter_enddate = filter_enddate,
                depot_id = param.Depot_Id
            });
            // The column order of this table matches GetSeatStyColxs, so GetALL can combine them
            // with SELECT *.
            return sqlBuilder.TableName;
        }

        public string GetSeatStyColxs(DbReport db, CloudParamEntity param, string temp1)
        {
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            if (param.UserType != EnumUserType.Db) { sqlBuilder.AddPowerDepot(param); }

            // These xs dates are bound under the names filter_begdate and filter_enddate at the
            // Execute call, which is what the SQL expects.
            string xsfilter_begdate = param.Get("xsfilter_begdate").Value;
            string xsfilter_enddate = param.Get("xsfilter_enddate").Value;

            // The constant '' for cz_id keeps the column count and order aligned with the first
            // table. Unlike the first query, this one has no restriction on the sign of nums.
            sqlBuilder.Sql.AppendLine(string.Format(@"

SELECT CONVERT(varchar(100),a.set_date,23) as set_date,a.code,'' as cz_id,a.sure_name,
d.st_type,d.styleid,e.colorid,e.colorname,c.sizeid,b.nums,a.depot_id,
STUFF((select ','+b.code from u_retailemp t1 left join b_employe b on t1.emp_id=b.id where a.id=t1.code for xml path('')),1,1,'') as emp_code,STUFF((select ','+b.name from u_retailemp t1 left join b_employe b on t1.emp_id=b.id where a.id=t1.code for xml path('')),1,1,'') as emp_name,
b.x_price,b.fcalcsums,a.comment
INTO @@temptable
FROM dbo.u_retail a (NOLOCK)
INNER JOIN dbo.u_retailsub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.b_clothing c ON b.clothing_id=c.id
INNER JOIN dbo.b_style d ON c.style_id=d.id
INNER JOIN dbo.b_color e ON c.color_id=e.id
"));


            if (param.UserType != EnumUserType.Db)
            {
                sqlBuilder.Sql.AppendLine(@" INNER JOIN #dpt dpt ON a.depot_id=dpt.id");
                // This is the complement of the first query's document test. A header with a NULL
                // d_type fails NOT IN and is dropped. A line is kept only if temp1 holds the same
                // styleid for the same depot.
                sqlBuilder.Sql.AppendLine(" WHERE (a.d_type not in (7,8,13,14) AND not EXISTS (SELECT sub.code FROM dbo.u_retailsub sub WHERE a.id = sub.code AND ISNULL(states,0) = -2)) and EXISTS(SELECT * FROM " + temp1 + " t WHERE d.styleid=t.styleid and a.depot_id=t.depot_id) and a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            }
            else
            {
                // Here the depot is already fixed by @depot_id, so only styleid is matched against
                // temp1.
                sqlBuilder.Sql.AppendLine(@" where (a.d_type not in (7,8,13,14) AND not EXISTS (SELECT sub.code FROM dbo.u_retailsub sub WHERE a.id = sub.code AND ISNULL(states,0) = -2)) and EXISTS(SELECT * FROM " + temp1 + " t WHERE d.styleid=t.styleid) and a.depot_id=@depot_id AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            }

            sqlBuilder.Execute(new
            {
                filter_begdate = xsfilter_begdate,
                filter_enddate = xsfilter_enddate,
                depot_id = param.Depot_Id
            });

            return sqlBuilder.TableName;
        }

        public string GetALL(DbReport db, CloudParamEntity param, string temp1, string temp2)
        {
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            // SELECT * with UNION needs both tables to have the same column count and compatible
            // types in the same order. UNION also drops rows that are identical in every column.
            sqlBuilder.Sql.AppendLine(string.Format(@"
SELECT  * 
INTO @@temptable
FROM (
SELECT *
FROM " + temp1 + @" 
UNION 
SELECT *
FROM " + temp2 + @" 
) t
"));

            sqlBuilder.Execute(new
            {
            });
            return sqlBuilder.TableName;
        }
    }
}
