/*
 * Copies one supplier confirmation and its detail rows into two caller-named tables, adding a
 * company label, row numbers and a one-sided balance.
 */
namespace RENVAREX.Print.DataAccess {
    using Cloud.Public;
    
    
    /// <summary>
    ///供应商确认函打印
    ///生成时间: 星期三, 五月 04 2016 15:18:45
    ///</summary>  
    public class DAPrintSupplierCert {

        public void GetPrintSupplierCertTable(DbBase db, string main_table, string sub_table, string id, string company) {

            // Only one of wssums and wfsums gets a value. With yssums 100 and yfsums 30, wssums is
            // 70 and wfsums is NULL; when the two are equal, wfsums is 0.
            string strMain = @"SELECT  @company AS company,row_number() over(order by b.supplierid) as xuhao,a.*,b.supplierid,b.s_name AS supplier_name,
wssums = CASE WHEN isnull(a.yssums, 0)> ISNULL(a.yfsums, 0) THEN ISNULL(a.yssums, 0)-ISNULL(a.yfsums, 0) END,
wfsums = CASE WHEN ISNULL(a.yssums, 0)<= ISNULL(a.yfsums, 0) THEN ISNULL(a.yfsums, 0)-ISNULL(a.yssums, 0) END
INTO {0}
FROM u_certsup a
INNER JOIN dbo.b_supplier b ON a.supplier_id = b.id
WHERE a.id=@id";
            ((DbFactory)db).Execute(string.Format(strMain, main_table), new { id, company });

            string strSub = @"SELECT * 
INTO {0}
FROM dbo.u_certsub
WHERE code = @id
ORDER BY boxid";
            ((DbFactory)db).Execute(string.Format(strSub, sub_table), new { id });
        }
    }
}
