/*
 * Builds a per-store comparison of VIP and non-VIP retail sales for a date range, with one extra
 * sales column for each VIP type. A first query, filtered through the store and style permission
 * tables, lists the VIP types that had confirmed sales in the range and hands them back through
 * list. Their ids become pivot columns s1 to sN. The builder is then reset and the permission
 * filters are added again. A two-step batch aggregates into tablename and then copies rounded
 * values into @@temptable.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// VIP会员综合销售分析表数据访问层
    /// </summary>
    public class DAVIPComprehensiveAnalysisReport
    {
        #region public string GetDbReport(DbReport db, CloudParamEntity param, string tablename, ref DbArray list)
        /// <summary>
        /// 根据条件获取会员管理查询列表
        /// </summary>
        /// <param name="param">查询参数</param>
        /// <param name="list"></param>
        /// <returns></returns>
        public string GetDbReport(DbReport db, CloudParamEntity param, string tablename, ref DbArray list)
        {
            var auto = new SqlBuilderEntity(db);
            // The first query joins #dpt and #sty, so both filters must be added before it is
            // appended.
            auto.AddPowerDepot(param);
            auto.AddPowerStyle(param);

            // A VIP type appears only if it has at least one confirmed sale line in a permitted
            // store and style between the dates. GROUP BY gives one row per type, ordered by code,
            // and a type with no sales in the range gets no column.
            auto.Append(@"
SELECT
    vice.id
  , vice.code
  , vice.name
FROM
    u_retail main (NOLOCK)
INNER JOIN vip_type vice ON vice.id = main.viptype_id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN dbo.u_retailsub retailsub (NOLOCK) ON retailsub.code = main.id
INNER JOIN dbo.b_clothing clothing ON clothing.id = retailsub.clothing_id
INNER JOIN #sty sty ON sty.id = clothing.style_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @begdate AND @enddate
GROUP BY
    vice.id
  , vice.code
  , vice.name
ORDER BY
    vice.code
;
");
            var sqlResult = new StringBuilder();
            var sqlResult2 = new StringBuilder();
            // The rows come back to the caller through the ref parameter, in the same order as the
            // s columns built from them. This query binds @begdate and @enddate, while the main
            // batch later binds @filter_begdate and @filter_enddate from the same two inputs.
            list = auto.Query(new
            {
                begdate = param.Get("filter_begdate").Value,
                enddate = param.Get("filter_enddate").Value
            });
            // i starts at 0 and is raised before use, so the first VIP type becomes s1. An empty
            // list adds no columns, and the report keeps only the fixed ones.
            int i = 0;
            foreach (DbObject obj in list)
            {
                i++;
                // Each VIP type adds a conditional SUM. Lines of other types give NULL, which SUM
                // skips, so a store with no sales for that type shows NULL in its column. The id
                // is embedded as a quoted literal with each single quote doubled, as T-SQL string
                // literals require.
                sqlResult.Append(@"
  , CAST(SUM(   CASE WHEN main.viptype_id = '" + (obj.GetString("id") ?? string.Empty).Replace("'", "''") + "' THEN mainsub.nums * mainsub.s_price\r\n           END\r\n       ) AS NUMERIC(18, 2)) s" + i + "\r\n");
                // The second list repeats each sN name for the final SELECT, which rounds it to
                // NUMERIC(18, 2) like the fixed columns.
                sqlResult2.Append(@"
  ,  CAST(s" + i + " AS NUMERIC(18, 2)) s" + i + "\r\n");
            }

            // Replacing Sql drops the VIP type query together with the permission setup built for
            // it. That is why AddPowerDepot and AddPowerStyle are called again before the main
            // batch.
            auto.Sql = new StringBuilder();
            auto.AddPowerDepot(param);
            auto.AddPowerStyle(param);
            // Orders with vipuser_id above 0 count as VIP; all others, including NULL, count as
            // non-VIP. The ratios guard against zero totals. For a store that sold 1000, of which
            // 600 was VIP, vipsalerate is 0.6. kdjcontrast is the non-VIP average order minus the
            // VIP one, so 300 over 3 orders against 600 over 4 gives 100 - 150 = -50. The discount
            // rates fall back to 1 when list value is 0. viporderrate casts the count to NUMERIC
            // so the division is not done on integers.
            auto.Append(@"
SELECT
    ROW_NUMBER() OVER(ORDER BY depot.depotid) oid
  , depot.id
  , depot.depotid
  , depot.s_name
  , SUM(mainsub.nums * mainsub.s_price) zsusm --销售总额
  , SUM(mainsub.nums * mainsub.x_price) zxusm
  , SUM(   CASE WHEN main.vipuser_id > 0 THEN mainsub.nums * mainsub.s_price
           END
       ) vipordersums
  , SUM(   CASE WHEN ISNULL(main.vipuser_id, 0) < 1 THEN mainsub.nums * mainsub.s_price
           END
       ) novipordersums
  , CASE WHEN SUM(mainsub.nums * mainsub.s_price) = 0 THEN 0
         ELSE SUM(   CASE WHEN main.vipuser_id > 0 THEN mainsub.nums * mainsub.s_price
                     END
                 ) / SUM(mainsub.nums * mainsub.s_price)
    END vipsalerate
  , COUNT(DISTINCT main.id) ordernums         --订单数
  , COUNT(DISTINCT CASE WHEN main.vipuser_id > 0 THEN main.id
                   END
         ) vipordernums
  , COUNT(DISTINCT CASE WHEN ISNULL(main.vipuser_id, 0) < 1 THEN main.id
                   END
         ) novipordernums
  , CASE WHEN COUNT(DISTINCT main.id) = 0 THEN 0
         ELSE COUNT(DISTINCT CASE WHEN main.vipuser_id > 0 THEN main.id
                             END
                   ) / CAST(COUNT(DISTINCT main.id) AS NUMERIC(18, 2))
    END viporderrate
  , CASE WHEN COUNT(DISTINCT main.id) = 0 THEN 0
         ELSE SUM(mainsub.nums * mainsub.s_price) / COUNT(DISTINCT main.id)
    END kdj                                   --客单价
  , CASE WHEN COUNT(DISTINCT CASE WHEN main.vipuser_id > 0 THEN main.id
                             END
                   ) = 0 THEN 0
         ELSE SUM(   CASE WHEN main.vipuser_id > 0 THEN mainsub.nums * mainsub.s_price
                     END
                 ) / COUNT(DISTINCT CASE WHEN main.vipuser_id > 0 THEN main.id
                                    END
                          )
    END vipkdj
  , CASE WHEN COUNT(DISTINCT CASE WHEN ISNULL(main.vipuser_id, 0) < 1 THEN main.id
                             END
                   ) = 0 THEN 0
         ELSE SUM(   CASE WHEN ISNULL(main.vipuser_id, 0) < 1 THEN mainsub.nums * mainsub.s_price
                     END
                 ) / COUNT(DISTINCT CASE WHEN ISNULL(main.vipuser_id, 0) < 1 THEN main.id
                                    END
                          )
    END novipkdj
  , CASE WHEN COUNT(DISTINCT CASE WHEN ISNULL(main.vipuser_id, 0) < 1 THEN main.id
                             END
                   ) = 0 THEN 0
         ELSE SUM(   CASE WHEN ISNULL(main.vipuser_id, 0) < 1 THEN mainsub.nums * mainsub.s_price
                     END
                 ) / COUNT(DISTINCT CASE WHEN ISNULL(main.vipuser_id, 0) < 1 THEN main.id
                                    END
                          )
    END - CASE WHEN COUNT(DISTINCT CASE WHEN main.vipuser_id > 0 THEN main.id
                                   END
                         ) = 0 THEN 0
               ELSE SUM(   CASE WHEN main.vipuser_id > 0 THEN mainsub.nums * mainsub.s_price
                           END
                       ) / COUNT(DISTINCT CASE WHEN main.vipuser_id > 0 THEN main.id
                                          END
                                )
          END kdjcontrast
  , SUM(mainsub.nums) salenums
  , SUM(   CASE WHEN main.vipuser_id > 0 THEN mainsub.nums
           END
       ) vipsalenums
  , SUM(   CASE WHEN ISNULL(main.vipuser_id, 0) < 1 THEN mainsub.nums
           END
       ) novipsalenums
  , CASE WHEN SUM(mainsub.nums) = 0 THEN 0
         ELSE SUM(   CASE WHEN main.vipuser_id > 0 THEN mainsub.nums
                     END
                 ) / CAST(SUM(mainsub.nums) AS NUMERIC(18, 2))
    END vipsalenumsrate
  , CASE WHEN SUM(mainsub.nums * mainsub.x_price) = 0 THEN 1
         ELSE SUM(mainsub.nums * mainsub.s_price) / SUM(mainsub.nums * mainsub.x_price)
    END disc
  , CASE WHEN ISNULL(SUM(   CASE WHEN main.vipuser_id > 0 THEN mainsub.nums * mainsub.x_price
                            END
                        ), 0
                    ) = 0 THEN 1
         ELSE SUM(   CASE WHEN main.vipuser_id > 0 THEN mainsub.nums * mainsub.s_price
                     END
                 ) / SUM(   CASE WHEN main.vipuser_id > 0 THEN mainsub.nums * mainsub.x_price
                            END
                 )
    END vipdisc
  , CASE WHEN ISNULL(SUM(   CASE WHEN ISNULL(main.vipuser_id, 0) < 1 THEN mainsub.nums * mainsub.x_price
                            END
                        ), 0
                    ) = 0 THEN 1
         ELSE SUM(   CASE WHEN ISNULL(main.vipuser_id, 0) < 1 THEN ISNULL(mainsub.nums * mainsub.s_price, 0)
                          ELSE 0
                     END
                 ) / SUM(   CASE WHEN ISNULL(main.vipuser_id, 0) < 1 THEN mainsub.nums * mainsub.x_price
                            END
                 )
    END novipdisc
  " + sqlResult + @"
INTO
    " + tablename + @"
FROM
    u_retail main (NOLOCK)
INNER JOIN u_retailsub mainsub (NOLOCK) ON mainsub.code = main.id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN #dpt dpt ON dpt.id = main.depot_id
INNER JOIN dbo.b_clothing clothing ON clothing.id = mainsub.clothing_id
INNER JOIN #sty sty ON sty.id = clothing.style_id
WHERE
    main.sure > 0
    AND main.sure_date BETWEEN @filter_begdate AND @filter_enddate
GROUP BY
    depot.id
  , depot.depotid
  , depot.s_name
ORDER BY
    depot.depotid
;

SELECT
    oid
  , id
  , depotid
  , s_name
  , CAST(zsusm AS NUMERIC(18, 2)) zsusm
  , CAST(zxusm AS NUMERIC(18, 2)) zxusm
  , CAST(vipordersums AS NUMERIC(18, 2)) vipordersums
  , CAST(novipordersums AS NUMERIC(18, 2)) novipordersums
  , CAST(vipsalerate AS NUMERIC(18, 2)) vipsalerate
  , CAST(ordernums AS NUMERIC(18, 2)) ordernums
  , CAST(vipordernums AS NUMERIC(18, 2)) vipordernums
  , CAST(novipordernums AS NUMERIC(18, 2)) novipordernums
  , CAST(viporderrate AS NUMERIC(18, 2)) viporderrate
  , CAST(kdj AS NUMERIC(18, 2)) kdj
  , CAST(vipkdj AS NUMERIC(18, 2)) vipkdj
  , CAST(novipkdj AS NUMERIC(18, 2)) novipkdj
  , CAST(kdjcontrast AS NUMERIC(18, 2)) kdjcontrast
  , CAST(salenums AS NUMERIC(18, 2)) salenums
  , CAST(vipsalenums AS NUMERIC(18, 2)) vipsalenums
  , CAST(novipsalenums AS NUMERIC(18, 2)) novipsalenums
  , CAST(vipsalenumsrate AS NUMERIC(18, 2)) vipsalenumsrate
  , CAST(disc AS NUMERIC(18, 2)) disc
  , CAST(vipdisc AS NUMERIC(18, 2)) vipdisc
  , CAST(novipdisc AS NUMERIC(18, 2)) novipdisc
  " + sqlResult2 + @"
INTO @@temptable
FROM
    " + tablename + @"
ORDER BY oid
;
");

            // Both statements run in this single Execute, and BETWEEN includes both dates. SELECT
            // INTO creates tablename, so that table must not already exist when the batch runs.
            auto.Execute(new
            {
                filter_begdate = param.Get("filter_begdate").Value,
                filter_enddate = param.Get("filter_enddate").Value
            });
            return auto.TableName;
        }
        #endregion
    }
}
