/*
 * Reads the interface log table api_logmsg for a report, newest log first. It turns the numeric
 * status into a label and crdate into text. Filters come from the JSON in param.Data, and each
 * non-empty value adds one condition bound to a parameter of the same name.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;
using System.Linq;
using System.Text;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// 接口日志查询
    /// </summary>
    public class DAOsOmsInterfaceLogReport
    {
        public DataTable GetReport(DbLog db, CloudParamEntity param, DbObject data)
        {
            var sqlbuilder = new SqlBuilderEntity(db);

            // All filter values are read from this parsed JSON rather than from the data argument.
            var p = JsonHelper.JsonToDbObject(param.Data);

            // The status label maps 1 and -1 to their own labels. NULL is treated as 0, and 0 or
            // any other value gets the third label. The commented-out column block does not run.
            var sql = @"
--if object_id('tempdb..#tempColumn')<>0 drop table #tempColumn;--表头字段列表

----字段列
--create table #tempColumn  
--(
--  [id] int IDENTITY (1, 1) NOT NULL ,
--  ColumnName varchar(50),        
--  Caption varchar(50),                
--  Width int default 80,              
--  GroupName varchar(100),
--  SummaryType INT
--);

--/*
--SummaryType:
--Sum = 0,
--Min = 1,
--Max = 2,
--Count = 3,
--Average = 4,
--Custom = 5,
--None = 6
--*/

--insert into #tempColumn(ColumnName,Caption,Width) values('rid','序号',70);
--insert into #tempColumn(ColumnName,Caption,Width,SummaryType) values('typename','接口名称',100,3);
--insert into #tempColumn(ColumnName,Caption,Width) values('apicode','业务单号',100);
--insert into #tempColumn(ColumnName,Caption,Width) values('status_desc','状态值说明',100);
--insert into #tempColumn(ColumnName,Caption,Width) values('apiresult','处理结果',100);

--insert into #tempColumn(ColumnName,Caption,Width) values('crdate','同步时间',100);
--insert into #tempColumn(ColumnName,Caption,Width) values('status','状态值',70);
--insert into #tempColumn(ColumnName,Caption,Width) values('apiresult','请求参数明细',300);


--SELECT * FROM #tempColumn;

select
    [logid] ,
    [typename] ,
    [apicode] ,
    (case isnull(a.status,0) when 1 then '成功' when -1 then '失败' else '跳过' end) as status_desc,
    --[apiid] ,
    
    [apiresult] ,
	CONVERT(varchar(23), [crdate], 120) as crdate,
    [status] ,
	convert(varchar(max),[apiparam]) as  apiparam
from
    [dbo].[api_logmsg] a
where
    1 = 1 
";
            // All four values are always bound, even when empty, but only the conditions appended
            // below refer to them.
            var filter = new
                {
                    status = p.GetString("status"),
                    apicode = p.GetString("apicode"),
                    begdate = p.GetString("begdate"),
                    enddate = p.GetString("enddate")
                };

            if (!string.IsNullOrEmpty(p.GetString("status")))
            {
                sql += " and isnull(a.status,0)=@status ";
            }

            if (!string.IsNullOrEmpty(p.GetString("apicode")))
            {
                // This is a substring match, and a NULL apicode is compared as an empty string, so
                // it cannot match a non-empty filter.
                sql += " and isnull(a.apicode,'') like '%' + @apicode + '%' ";
            }

            if (!string.IsNullOrEmpty(p.GetString("begdate")))
            {
                // crdate is compared as text in style-120 form (yyyy-mm-dd hh:mi:ss.mmm). A
                // date-only end value such as 2024-01-31 sorts before any time on that day, so
                // the end bound is compared against a prefix of the same length.
                sql += " and convert(varchar(23), [crdate], 120)>=@begdate ";
            }

            if (!string.IsNullOrEmpty(p.GetString("enddate")))
            {
                // Cutting crdate's text to the length of @enddate makes a 10-character yyyy-mm-dd
                // end value compare against only the date part, so every time on the end day
                // passes.
                sql += " and left(convert(varchar(23), [crdate], 120), len(@enddate))<=@enddate ";
            }
			// Sorting by descending logid puts the newest log first, assuming logid grows with
			// each insert.
			sql+=" order by a.[logid] desc ";
            sqlbuilder.Append(sql);

            return sqlbuilder.QueryTable(filter);
        }
    }
}
