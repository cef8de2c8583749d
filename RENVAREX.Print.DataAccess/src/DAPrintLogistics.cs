/*
 * Builds logistics print tables. One lists today's confirmed shipment boxes for a list of stock
 * bills; the other copies one logistics record with the code of its sales bill, and the menu id
 * picks which bill table is used. Both splice in the table name with string.Format and bind id as
 * @id.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Print.DataAccess
{
    public class DAPrintLogistics
    {
        /// <summary>
        /// Doubles single quotes so company fits inside a SQL string literal; null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public void GetPrintLogisticsTable(DbBase db, string main_table, string id, string company, CloudParamEntity p)
        {
            // The two AddPower calls run on this builder before the query text is added. The query
            // inner-joins #setdpt and #getdpt, so only bills whose sending and receiving depots
            // appear there are kept.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            sqlBuilder.AddPowerSetdpt(p);
            sqlBuilder.AddPowerGetdpt(p);

            // @id holds a delimited list of bill ids; each a.id and the list are framed with the
            // same delimiter, so CHARINDEX matches whole elements only. Boxes must have tm_type 1,
            // a nonzero quantity and a confirmation date, compared as yyyy-mm-dd, equal to today.
            // A bill with several boxes yields several rows.
            string sql = @"WITH sub as 
(
	select a.*,b.formname as formtype_name,
	    isnull(c.states,0) as exp_states,
        c.set_name as exp_set_name,c.set_date as exp_set_date,
        c.get_name as exp_get_name,c.get_date as exp_get_date
    from view_stock_business_unsure a
    inner join #setdpt sdpt on a.setdepot_id = sdpt.id
    inner join #getdpt gdpt on a.depot_id = gdpt.id
    left join view_formtype b on a.formtype = b.formtype
    left join dbo.u_express c on a.id = c.cz_id
    where CHARINDEX(''',''' + REPLACE(CONVERT(nvarchar(max), a.id), '''', '''''') + ''',''', ''',''' + @id + ''',''') > 0 
),
sub1 AS (
	SELECT t1.cz_id,t3.code,t3.znums,t2.cr_date,t2.st_weight,t2.express_code,t2.express_company
	FROM u_express t1
	INNER JOIN u_expressub t2 ON t1.id=t2.code
	INNER JOIN view_u_tmbox t3 ON t3.cz_id=t1.cz_id AND t2.tm_code=t3.code
	WHERE t2.tm_type=1
)
SELECT row_number() over(order by c.depotid,a.code) as system_xuhao,a.*,b.depotid AS setdepotid,b.s_name AS setdepot_name,
	c.depotid,c.s_name AS depot_name,
    g.express_company as exp_name,
    g.express_code as exp_number,
    g.st_weight as exp_weight,
    f.wms_name,ltrim(rtrim(g.code)) AS tmbox_code,exp_weight_sure,e.comment,g.znums AS box_znums,e.exp_nums AS 物流件数,g.cr_date AS 发货确认时间
into {0}
FROM sub a
LEFT JOIN dbo.b_depot b ON a.setdepot_id = b.id 
LEFT JOIN b_depot c ON a.depot_id = c.id 
LEFT JOIN dbo.u_logistics e ON a.id = e.code
LEFT JOIN dbo.view_wms_states f ON a.wms_states= f.wms_states
LEFT JOIN sub1 g ON g.cz_id=a.id
WHERE g.znums!=0 
AND CONVERT(varchar(10),g.cr_date,126) = CONVERT(varchar(10),GETDATE(),126) --2019-10-19 李华提的 排除不是当天日期的数据
order by c.depotid,a.code;

create clustered index idx_system_xuhao on {0}(system_xuhao)";
            // Both {0} slots receive main_table before the builder executes with id bound.
            sqlBuilder.AppendFormat(sql, main_table);
            sqlBuilder.Execute(new { id });
        }

        /// <summary>
        /// 销售单打印 物流信息表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        /// <param name="p"></param>
        public void GetPrintSellJHLogistics(DbBase db, string main_table, string id, string company, CloudParamEntity p)
        {
            // Only these two menu ids write a table; they differ only in the joined bill table,
            // u_sell or u_selljh, and any other id leaves main_table uncreated.
            if (p.MenuId == 1021003)
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine(@"
SELECT '" + EscapeSql(company) + @"' AS 公司名称,b.code AS 单据编号,a.set_date AS 寄件日期,a.exp_name AS 快递公司,a.exp_number AS 快递单号,a.comment AS 物流备注,
	   --寄件信息
	   a.set_company AS 寄件公司,a.set_name AS 寄件人,a.set_province AS 寄件省份,a.set_phone AS 寄件联系电话,
	   a.set_address AS 寄件地址,
	   --收件信息
	   a.get_company AS 收件公司,a.get_name AS 收件人,a.get_province AS 收件省份,a.get_phone AS 收件联系电话,
	   a.get_address AS 收件地址,
	   --计费信息
	   a.exp_nums AS 件数,a.exp_weight AS 总量,a.exp_cartons AS 箱数,a.exp_weight_sure AS 实际重量,a.exp_fkfs AS 付款方式,a.exp_capacity AS 体积,a.exp_extra AS 运费
INTO {0}
FROM u_logistics AS a
INNER JOIN dbo.u_sell AS b ON a.code = b.id
WHERE a.id = @id");
                db.Execute(string.Format(sb.ToString(), main_table), new { id });
            }
            if (p.MenuId == 1021012)
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine(@"
SELECT '" + EscapeSql(company) + @"' AS 公司名称,b.code AS 单据编号,a.set_date AS 寄件日期,a.exp_name AS 快递公司,a.exp_number AS 快递单号,a.comment AS 物流备注,
	   --寄件信息
	   a.set_company AS 寄件公司,a.set_name AS 寄件人,a.set_province AS 寄件省份,a.set_phone AS 寄件联系电话,
	   a.set_address AS 寄件地址,
	   --收件信息
	   a.get_company AS 收件公司,a.get_name AS 收件人,a.get_province AS 收件省份,a.get_phone AS 收件联系电话,
	   a.get_address AS 收件地址,
	   --计费信息
	   a.exp_nums AS 件数,a.exp_weight AS 总量,a.exp_cartons AS 箱数,a.exp_weight_sure AS 实际重量,a.exp_fkfs AS 付款方式,a.exp_capacity AS 体积,a.exp_extra AS 运费
INTO {0}
FROM u_logistics AS a
INNER JOIN dbo.u_selljh AS b ON a.code = b.id
WHERE a.id = @id");
                db.Execute(string.Format(sb.ToString(), main_table), new { id });
            }
        }
    }
}
