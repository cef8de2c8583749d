/*
 * Writes confirmed depot receipt and payment voucher lines within the begin–end date range into a
 * temp table and returns that table's name from sqlBuilder.TableName. Vouchers are limited to
 * depots in #dpt, and the permission step is added before the query.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DADepotCertReport
    {
        public string Insertdata_table(DbFactory db,CloudParamEntity p)
        {
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            ////权限
            sqlBuilder.AddPowerDepot(p);

            ////进销存
            sqlBuilder.AppendLine(@"
SELECT  t_d.code ,
        t_dpt.depotid ,
        t_dpt.s_name depotname ,
        t_dpt.f_name,
        t_dpt.st_province,
        t_dpt.st_sup_area,
        t_dpt.st_floor_manager,
        ( CASE WHEN t_d.d_type = 0 THEN '收款'
                ELSE '付款'
            END ) d_type ,
        t_d.set_fktype ,
        CAST(t_d.set_date AS DATE) set_date ,
        t_d.comment m_comment ,
        t_d.cr_name ,
        CAST(t_d.cr_date AS DATE) cr_date ,
        t_d.chk_name ,
        CAST(t_d.chk_date AS DATE) chk_date ,
        t_d.sure_name ,
        CAST(t_d.sure_date AS DATE) sure_date ,
        YEAR(t_d.sure_date) nian ,
        MONTH(t_d.sure_date) yue ,
        DAY(t_d.sure_date) ri ,
        CAST(CAST(t_d.sure_date AS DATE) AS VARCHAR(7)) nianyue ,
        t_sub.boxid ,
        t_sub.st_km_code ,
        t_sub.st_km_name ,
        t_sub.st_zy ,
        t_sub.yfsums ,
       ( CASE WHEN t_d.d_type = 0 THEN -1*t_sub.yssums
                ELSE t_sub.yssums 
            END )  yssums ,
        t_sub.comment sub_comment ,
        t_sub.u_name,
        t_mer.merchantid,
        t_mer.s_name merchantname
INTO @@temptable
FROM    dbo.u_certdpt ( NOLOCK ) t_d ,
        dbo.u_certsub ( NOLOCK ) t_sub ,
        #dpt dpt ,
        dbo.b_depot ( NOLOCK ) t_dpt,
        dbo.b_merchant( NOLOCK ) t_mer
WHERE   t_d.id = t_sub.code
        AND t_d.depot_id = t_dpt.id
        AND t_d.depot_id = dpt.id 
        AND t_dpt.merchant_id=t_mer.id
        AND t_d.sure > 0
        AND t_d.sure_date BETWEEN @filter_begdate
                            AND     @filter_enddate");

            // Binds both dates from p; whatever time part they carry bounds sure_date as given.
            sqlBuilder.Execute(
                new
                {
                    filter_begdate = p.Get("filter_begdate").Value,
                    filter_enddate = p.Get("filter_enddate").Value
                }
                );
            return sqlBuilder.TableName;
        }

    }
}
