/*
 * Lists member tickets created in a date range. #data holds one row per ticket detail with its
 * value, validity dates and usage links. The final query adds the member, the retail record's
 * comment, the depot where the ticket was used and the retail bill code found by order id.
 * Optional ticket-code and member-number filters are appended before a single Execute.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DATichetInfoReport
    {
        /// <summary>
        /// 获取数据集
        /// </summary>
        public string GetSeatStyCol(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity builder = new SqlBuilderEntity(db);

            int dtype = 0;

            string filter_text = param.Get("filter_text").Value;// 券号
            string filter_dtype = param.Get("filter_dtype").Value;// 条件
            string filter_begdate = param.Get("filter_begdate").Value;// 开始日期
            string filter_enddate = param.Get("filter_enddate").Value;// 结束日期
            string filter_number = param.Get("filter_number").Value;//卡号

            // No date filter is applied here; the cr_date range is enforced in the next statement,
            // so #data covers every ticket detail.
            builder.Sql.AppendLine($@"
                IF OBJECT_ID('tempdb..#data')<>0 DROP TABLE #data;
                SELECT a.ticket_code AS code,a.value,CAST(a.begdate AS DATE) AS begdate,CAST(a.enddate AS DATE) AS enddate,
	                b.name AS ticket_name,'1' AS num,a.cr_date,a.use_date,a.use_depot_id,a.vipuser_id,a.use_retail_id,a.order_id
                INTO #data
                FROM dbo.vip_ticketsub a (NOLOCK),dbo.view_vip_ticket b,dbo.view_vip_ticktype c
                WHERE a.code = b.id AND b.ticktype_id = c.id");

            //查询分页数据
            builder.Sql.AppendLine(@"
                SELECT a.*,
	                b.vipcode AS vipusercode,
                    case isnull(a.use_date,0) when 0 then null else b.name end AS vipuser_name,
                    case isnull(a.use_date,0) when 0 then null else b.vipcode end AS vipuser_code,
                    b.mobtel,b.name,
	                c.comment,d.s_name AS depot_name,e.code as retail_code
                INTO @@temptable
                FROM #data a
                LEFT JOIN view_vip_user b ON a.vipuser_id = b.id
                LEFT JOIN dbo.view_u_retail c ON a.use_retail_id = c.id
                LEFT JOIN dbo.view_b_depot d ON a.use_depot_id = d.id
                LEFT JOIN (
                    SELECT aa.order_id,aa.code
                    FROM U_RETAIL aa (NOLOCK)
                ) e ON a.order_id=e.order_id
                WHERE a.cr_date between @filter_begdate AND @filter_enddate
                ");

            // vipuser_name and vipuser_code come back NULL for tickets without a use_date, whereas
            // vipusercode, mobtel and name come from the member row regardless. Each filter is
            // added only when non-empty: the ticket code matches anywhere in code, and
            // filter_number matches anywhere in the member's phone or code.
            if (!string.IsNullOrEmpty(filter_text))
            {
                builder.Sql.AppendLine(" AND a.code like '%'+@filter_text+'%'");
            }
            if (!string.IsNullOrEmpty(filter_number))
            {
                builder.Sql.AppendLine(" AND (b.mobtel like '%'+@filter_number+'%' or b.vipcode like '%'+@filter_number+'%')");
            }

            builder.Execute(new { filter_begdate, filter_enddate, filter_text, filter_number });

            return builder.TableName;
        }


    }
}
