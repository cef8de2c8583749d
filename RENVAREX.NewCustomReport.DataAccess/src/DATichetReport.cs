/*
 * Builds and runs a two-step SQL batch that lists individual coupons with their value, validity
 * dates and use details. The first statement copies coupon rows into the temp table #data,
 * optionally narrowed by coupon type. The second joins member, retail and depot details onto #data
 * and writes the result into @@temptable, filtered by date window and code. The builder's
 * TableName is then returned.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// Coupon report over a validity window; filter_dtype selects cash coupons and filter_text
    /// filters the code.
    /// </summary>
    public class DATichetReport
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

            builder.Sql.AppendLine($@"
                IF OBJECT_ID('tempdb..#data')<>0 DROP TABLE #data;
                SELECT a.ticket_box AS code,a.value,CAST(a.begdate AS DATE) AS begdate,CAST(a.enddate AS DATE) AS enddate,
	                b.name AS ticket_name,'1' AS num,a.use_date,a.use_depot_id,a.vipuser_id,a.use_retail_id
                INTO #data
                FROM dbo.view_vip_ticketsub a,dbo.view_vip_ticket b,dbo.view_vip_ticktype c
                WHERE a.code = b.id AND b.ticktype_id = c.id");
            // The type "现金券" restricts to coupon type dtype 1.
            if (filter_dtype == "现金券")
            {
                dtype = 1;
                // This AND is appended straight after the first statement's WHERE, so it must come
                // before the second statement is added.
                builder.Sql.AppendLine(string.Format(" AND c.dtype ='{0}'", dtype));
            }

            //查询分页数据
            builder.Sql.AppendLine(@"
                SELECT a.*,
	                b.vipcode AS vipuser_code,b.name AS vipuser_name,
	                c.comment,d.s_name AS depot_name,d.depotid
                INTO @@temptable
                FROM #data a
                LEFT JOIN view_vip_user b ON a.vipuser_id = b.id
                LEFT JOIN dbo.view_u_retail c ON a.use_retail_id = c.id
                LEFT JOIN dbo.view_b_depot d ON a.use_depot_id = d.id
                WHERE a.begdate >= @filter_begdate AND a.enddate <= @filter_enddate
                ");

            if (!string.IsNullOrEmpty(filter_text))
            {
                // Appended after the second statement's WHERE, so it narrows the joined result
                // rather than #data.
                builder.Sql.AppendLine(" AND a.code like '%'+@filter_text+'%'");
            }

            // All three values are passed even when filter_text is empty and unused by the SQL.
            builder.Execute(new { filter_begdate, filter_enddate, filter_text });

            return builder.TableName;
        }


    }
}
