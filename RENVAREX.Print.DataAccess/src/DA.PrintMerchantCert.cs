/*
 * Fills caller-named print tables for one voucher through DbBase.Execute, using SQL Server SELECT
 * INTO, so each target table is created by the statement and must not already exist. Every method
 * writes a header table from u_certmch or u_certdpt, joined to the merchant or depot master, and
 * then a line table from the u_certsub rows whose code equals the same id. The two statements
 * share nothing but that id.
 */
using Cloud.Public;


namespace RENVAREX.Print.DataAccess
{
    public class DAPrintMerchantCert
    {
        public void GetPrintMerchantCertTable(DbBase db, string main_table, string sub_table, string id, string company)
        {
            // 期初余额 sums yfsums minus yssums over the merchant's account rows dated before this
            // voucher's sure_date, and 期末余额 sums all of them. A merchant with no such rows leaves
            // sub empty, and so leaves the header table empty. Whichever of wssums and wfsums is
            // set, 本期余额 comes to 期初余额 + yfsums - yssums: yssums 100 and yfsums 40 give wssums -60
            // and 期初余额 minus 60.
            string sql = @"WITH sub AS
(
	SELECT a.id,ISNULL(SUM(CASE WHEN d.sure_date<a.sure_date THEN ISNULL(d.yfsums,0) - ISNULL(d.yssums,0) END),0) AS 期初余额
		   ,ISNULL(SUM(ISNULL(d.yfsums,0) - ISNULL(d.yssums,0)),0) AS 期末余额 
	FROM u_certmch a
	INNER JOIN view_merchant_account_data d ON d.merchant_id=a.merchant_id
	WHERE a.id=@id
	GROUP BY a.id
)
SELECT  @company AS company,row_number() over(order by b.merchantid) as xuhao
, a.*
,b.merchantid,b.s_name AS merchant_name,b.st_fax
,wssums = CASE WHEN isnull(ABS(a.yssums), 0)>= ISNULL(ABS(a.yfsums), 0) THEN ISNULL(a.yfsums, 0)-ISNULL(a.yssums, 0) END
,wfsums = CASE WHEN ISNULL(ABS(a.yssums), 0)< ISNULL(ABS(a.yfsums), 0) THEN ISNULL(a.yssums, 0)-ISNULL(a.yfsums, 0) END
,期初余额,期初余额 + ISNULL(CASE WHEN isnull(ABS(a.yssums), 0) >= ISNULL(ABS(a.yfsums), 0) THEN ISNULL(a.yfsums, 0) - ISNULL(a.yssums, 0) END, 0) - ISNULL(ISNULL(CASE WHEN ISNULL(ABS(a.yssums), 0) < ISNULL(ABS(a.yfsums), 0) THEN ISNULL(a.yssums, 0) - ISNULL(a.yfsums, 0) END, 0), 0) AS 本期余额, 期末余额
into {0}
FROM u_certmch a
INNER JOIN dbo.b_merchant b ON a.merchant_id = b.id
INNER JOIN sub c ON c.id = a.id
WHERE a.id =@id AND a.d_type = 0";
            // A null company is bound as an empty string. main_table goes into the SQL text, while
            // id and company go in as parameters.
            db.Execute(string.Format(sql, main_table), new { id, company = company ?? string.Empty });
            // Lines use the opposite test to the header. yfsums 100 and yssums 30 give wssums 70,
            // the reverse gives wfsums 70, and equal amounts leave both null.
            string sql1 = @"SELECT id,code,boxid,st_km_code,st_km_name,st_zy,yfsums,yssums
,CASE WHEN ISNULL(yfsums,0)>ISNULL(yssums,0) THEN ISNULL(yfsums,0)-ISNULL(yssums,0) END AS wssums
,CASE WHEN ISNULL(yssums,0)>ISNULL(yfsums,0) THEN ISNULL(yssums,0)-ISNULL(yfsums,0) END  AS wfsums,comment,cr_name,cr_date
INTO {0}
FROM dbo.u_certsub
WHERE code = @id
ORDER BY boxid";
            db.Execute(string.Format(sql1, sub_table), new { id });
        }

        public void GetPrintDepotCertTable(DbBase db, string main_table, string sub_table, string id, string company)
        {
            // wssums is yssums minus yfsums when yssums is larger; otherwise wfsums is yfsums
            // minus yssums, so equal amounts give wfsums 0.
            string sql = @"SELECT @company AS company,row_number() over(order by b.depotid) as xuhao
,a.*,b.depotid,b.s_name AS depot_name,
	wssums = CASE WHEN isnull(a.yssums,0)>ISNULL(a.yfsums,0) THEN ISNULL(a.yssums,0)-ISNULL(a.yfsums,0) END,
	wfsums = CASE WHEN ISNULL(a.yssums,0)<=ISNULL(a.yfsums,0) THEN ISNULL(a.yfsums,0)-ISNULL(a.yssums,0) END	
into {0}
FROM u_certdpt a
INNER JOIN dbo.b_depot b ON a.depot_id=b.id 
WHERE a.id=@id";
            db.Execute(string.Format(sql, main_table), new { id, company = company ?? string.Empty });
            string sql1 = @"SELECT id,code,boxid,st_km_code,st_km_name,st_zy,yfsums,yssums
,CASE WHEN ISNULL(yfsums,0)>ISNULL(yssums,0) THEN ISNULL(yfsums,0)-ISNULL(yssums,0) END AS wssums
,CASE WHEN ISNULL(yssums,0)>ISNULL(yfsums,0) THEN ISNULL(yssums,0)-ISNULL(yfsums,0) END  AS wfsums,comment,cr_name,cr_date
INTO {0}
FROM dbo.u_certsub
WHERE code = @id
ORDER BY boxid";
            db.Execute(string.Format(sql1, sub_table), new { id });
        }

        /// <summary>
        /// Runs the same statements as GetPrintMerchantCertTable except that the header keeps
        /// d_type 1. An id of d_type 0 therefore gives an empty header table while its lines are
        /// still copied.
        /// </summary>
        public void GetPrintDJCertTable(DbBase db, string main_table, string sub_table, string id, string company)
        {
            string sql = @"WITH sub AS
(
	SELECT a.id,ISNULL(SUM(CASE WHEN d.sure_date<a.sure_date THEN ISNULL(d.yfsums,0) - ISNULL(d.yssums,0) END),0) AS 期初余额
		   ,ISNULL(SUM(ISNULL(d.yfsums,0) - ISNULL(d.yssums,0)),0) AS 期末余额 
	FROM u_certmch a
	INNER JOIN view_merchant_account_data d ON d.merchant_id=a.merchant_id
	WHERE a.id=@id
	GROUP BY a.id
)
SELECT  @company AS company,row_number() over(order by b.merchantid) as xuhao
, a.*
,b.merchantid,b.s_name AS merchant_name,b.st_fax
,wssums = CASE WHEN isnull(ABS(a.yssums), 0)>= ISNULL(ABS(a.yfsums), 0) THEN ISNULL(a.yfsums, 0)-ISNULL(a.yssums, 0) END
,wfsums = CASE WHEN ISNULL(ABS(a.yssums), 0)< ISNULL(ABS(a.yfsums), 0) THEN ISNULL(a.yssums, 0)-ISNULL(a.yfsums, 0) END
,期初余额,期初余额 + ISNULL(CASE WHEN isnull(ABS(a.yssums), 0) >= ISNULL(ABS(a.yfsums), 0) THEN ISNULL(a.yfsums, 0) - ISNULL(a.yssums, 0) END, 0) - ISNULL(ISNULL(CASE WHEN ISNULL(ABS(a.yssums), 0) < ISNULL(ABS(a.yfsums), 0) THEN ISNULL(a.yssums, 0) - ISNULL(a.yfsums, 0) END, 0), 0) AS 本期余额, 期末余额
into {0}
FROM u_certmch a
INNER JOIN dbo.b_merchant b ON a.merchant_id = b.id
INNER JOIN sub c ON c.id = a.id
WHERE a.id =@id AND a.d_type = 1";
            db.Execute(string.Format(sql, main_table), new { id, company = company ?? string.Empty });
            string sql1 = @"SELECT id,code,boxid,st_km_code,st_km_name,st_zy,yfsums,yssums
,CASE WHEN ISNULL(yfsums,0)>ISNULL(yssums,0) THEN ISNULL(yfsums,0)-ISNULL(yssums,0) END AS wssums
,CASE WHEN ISNULL(yssums,0)>ISNULL(yfsums,0) THEN ISNULL(yssums,0)-ISNULL(yfsums,0) END  AS wfsums,comment,cr_name,cr_date
INTO {0}
FROM dbo.u_certsub
WHERE code = @id
ORDER BY boxid";
            db.Execute(string.Format(sql1, sub_table), new { id });
        }
    }
}
