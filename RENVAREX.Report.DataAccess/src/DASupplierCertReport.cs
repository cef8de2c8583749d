/*
 * Collects confirmed supplier certificate lines whose sure_date falls between the two filter dates
 * and returns the builder's table name to the caller. The comma-separated FROM list with equality
 * tests acts as inner joins. A certificate therefore appears only if it has at least one u_certsub
 * line, a b_supplier row and a row in #supp, the supplier-permission table joined after
 * AddPowerSupplier. Unlike the other report methods, the status and date conditions here are fixed
 * rather than chosen from p.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DASupplierCertReport
    {
        //插入参照表
        public string Insertdata_table(DbFactory db, CloudParamEntity p)
        {
            #region 权限SQL

            // No table name is passed in, so the caller learns the target from the returned
            // TableName.
            SqlBuilderEntity b = new SqlBuilderEntity(db);

            //供应商权限
            b.AddPowerSupplier(p);

            #endregion

            //插入表数据
            b.AppendLine(@"SELECT  t_s.code ,
                                    t_sup.supplierid ,
                                    t_sup.s_name suppliername ,
                                    t_s.set_fktype ,
                                    CAST(t_s.set_date AS DATE) set_date ,
                                    t_s.comment m_comment ,
                                    t_s.cr_name ,
                                    CAST(t_s.cr_date AS DATE) cr_date ,
                                    t_s.chk_name ,
                                    CAST(t_s.chk_date AS DATE) chk_date ,
                                    t_s.sure_name ,
                                    CAST(t_s.sure_date AS DATE) sure_date ,
                                    YEAR(t_s.sure_date) nian ,
                                    MONTH(t_s.sure_date) yue ,
                                    DAY(t_s.sure_date) ri ,
                                    CAST(CAST(t_s.sure_date AS DATE) AS VARCHAR(7)) nianyue ,
                                    t_sub.boxid ,
                                    t_sub.st_km_code ,
                                    t_sub.st_km_name ,
                                    t_sub.st_zy ,
                                    t_sub.yfsums ,
                                    t_sub.yssums ,
                                    t_sub.comment sub_comment
                                    into @@temptable
                            FROM    dbo.u_certsup ( NOLOCK ) t_s ,
                                    dbo.u_certsub ( NOLOCK ) t_sub ,
                                    #supp ( NOLOCK ) sup ,
                                    dbo.b_supplier ( NOLOCK ) t_sup
                            WHERE   t_s.id = t_sub.code
                                    AND t_s.supplier_id = t_sup.id
                                    AND t_s.supplier_id = sup.id
                                    AND t_s.sure > 0
                                    AND t_s.sure_date BETWEEN @filter_begdate
                                                      AND     @filter_enddate");

            // sure > 0 and the date range always apply, and BETWEEN includes both ends. nian, yue
            // and ri come from YEAR, MONTH and DAY of the same sure_date.
            b.Execute(new { filter_begdate = p.Get("filter_begdate").Value, filter_enddate = p.Get("filter_enddate").Value });
            // Callers read the report rows from the table this name identifies.
            return b.TableName;
        }
    }
}
