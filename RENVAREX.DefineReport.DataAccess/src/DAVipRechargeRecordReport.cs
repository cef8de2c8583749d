/*
 * Produces member stored-value recharge reports as temporary tables. The per-payment-method view
 * is built in a chain of steps. GetVipRechargeRecord writes one row per recharge and payment
 * method, QueryColumn numbers the distinct methods as column1 to columnN, and QueryColumnNumber
 * reads N. QueryData_Pivot then takes both table names and N and turns the methods into columns,
 * while QueryColumnData returns the numbered methods. The two depot methods stand alone and sum
 * recharges per depot and day.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 会员储值统计报表--DAY
    /// </summary>
    public class DAVipRechargeRecordReport
    {
        /// <summary>
        /// 会员储值统计报表--DAY
        /// </summary>
        public string GetVipRechargeRecord(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Shop users get AddPowerDepot2 and others get AddPowerDepot; the query below filters
            // depots through #dpt.
            if (p.UserType == EnumUserType.U_SHOP)
            {
                s.AddPowerDepot2(p);
            }
            else
            {
                s.AddPowerDepot(p);
            }

            string filter_begdate = p.Get("filter_begdate").Value;
            string filter_enddate = p.Get("filter_enddate").Value;
            // #emp lists employee names per recharge code, and #count joins them per vip_balance
            // id within the date range using FOR XML PATH, with STUFF dropping the leading comma,
            // so names A and B become A,B. Payment rows whose method name is null or blank get id
            // and showorder 99999999 and the name 其他, which sorts them after the named methods.
            // skfs_sums and skfs_total carry the same amount: the first is spread into columns
            // later and the second is kept as the row total.
            s.Sql.AppendLine(@"

if OBJECT_ID('tempdb.dbo.#emp')<>0 DROP TABLE #emp;
select a.code,b.name into #emp from 
vip_balance_emp a left join b_employe  b on a.emp_id=b.id

if OBJECT_ID('tempdb.dbo.#count')<>0 DROP TABLE #count;
select a.id,stuff((select ','+t1.name from #emp t1 where t1.code=a.id for xml path('')),1,1,'')name  into #count from 
vip_balance a   where  a.sure_date BETWEEN @filter_begdate AND @filter_enddate
group by a.id


SELECT a.code,e.code AS viptype_code,e.name AS viptype_name,c.vipcode,c.name AS vipname,c.mobtel,a.selltype,
	    f.depotid,f.s_name AS depot_name,a.sure_date,sub.balance,sub.waysums,a.comment,emp.name  AS emp_name,
		CASE WHEN ISNULL(g.name,'') != '' THEN g.id ELSE '99999999' END AS skfs_id,
		CASE WHEN ISNULL(g.name,'') != '' THEN g.name ELSE '其他' END AS skfs_name,
		CASE WHEN ISNULL(g.name,'') != '' THEN g.showorder ELSE '99999999'  END AS showorder,
		skfs.sums as skfs_sums, 
		skfs.sums as skfs_total
INTO @@temptable
FROM dbo.vip_balance AS a (NOLOCK)
INNER JOIN dbo.vip_balancesub AS sub (NOLOCK) ON a.id = sub.code
LEFT JOIN dbo.vip_balanceskfs AS skfs (NOLOCK) ON a.id = skfs.code
left join #count emp (NOLOCK) ON emp.id=a.id 
LEFT JOIN dbo.vip_user AS c (NOLOCK) ON sub.vipuser_id = c.id
LEFT JOIN dbo.vip_cardvip AS d (NOLOCK) ON c.vipcard_id = d.id
LEFT JOIN dbo.vip_type AS e (NOLOCK) ON d.viptype_id = e.id
LEFT JOIN dbo.b_depot AS f (NOLOCK) ON f.id = a.depot_id
LEFT JOIN dbo.b_looksub AS g (NOLOCK) ON skfs.skfs_id = g.id
WHERE EXISTS(SELECT 1 FROM #dpt AS t1 WHERE f.id = t1.id) AND a.sure > 0");
            // The flag arrives as text, and only the exact value True adds the check on the
            // member's own depot.
            if (p.Get("filter_attr5").Value == "True")
            {
                s.Sql.AppendLine(" AND EXISTS(SELECT 1 FROM #dpt t1 WHERE c.depot_id = t1.id)");
            }
            s.Sql.AppendLine(" AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            // A non-empty filter_text matches as a substring of either the card number or the
            // mobile number.
            string filter_text = p.Get("filter_text").Value;
            if (!string.IsNullOrEmpty(filter_text))
            {
                s.Sql.AppendLine(" AND (c.vipcode like '%'+@filter_text+'%' or c.mobtel like '%'+@filter_text+'%')");
            }

            s.Execute(new { filter_begdate = filter_begdate, filter_enddate = filter_enddate, filter_text = filter_text });
            return s.TableName;
        }

        /// <summary>
        /// 获取有一个新的表
        /// </summary>
        public string QueryColumn(DbReport db, string temp1)
        {
            // Each distinct method gets a column name from its rank by showorder, so methods with
            // showorder 1, 2 and 99999999 become column1, column2 and column3. temp1 is pasted
            // into the SQL text, so it is the table name that GetVipRechargeRecord returned.
            SqlBuilderEntity p = new SqlBuilderEntity(db);
            p.AppendLine(@"SELECT skfs_id,a.skfs_name,'column'+CONVERT(VARCHAR(10),ROW_NUMBER() OVER(ORDER BY a.showorder)) AS col_field 
INTO @@temptable
FROM " + temp1 + @" a
GROUP BY skfs_id,a.skfs_name,a.showorder
ORDER BY a.showorder");
            p.Execute(new { });
            return p.TableName;
        }

        /// <summary>
        /// 获取t4交易方式的列数
        /// </summary>
        public int QueryColumnNumber(DbReport db, String temp2)
        {
            // RIGHT with LEN minus 6 strips the six-letter column prefix, so column12 reads as 12.
            // Ordering by the number rather than the text puts column10 above column9, and TOP 1
            // yields the highest.
            string sql = "SELECT TOP 1 CAST(RIGHT(col_field,LEN(col_field)-6) AS INT) AS number\r\nFROM " + temp2 + "" + @" 
ORDER BY CAST(RIGHT(col_field,len(col_field)-6) AS INT) DESC";
            return db.QueryItem(sql, new { }).GetInt32("number");
        }

        /// <summary>
        /// 查询前端斜线的数据, 选择查询出来的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="temp2"></param>
        /// <returns></returns>
        public DbArray QueryColumnData(DbReport db, String temp2)
        {
            // Returns every row of the numbered-method table as it stands.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("select * from " + temp2);
            return db.Query(sb.ToString(), new { });
        }

        /// <summary>
        /// 查询一个大的基础数据表
        /// </summary>
        public string QueryData_Pivot(DbReport db, String temp1, string temp2, int number, CloudParamEntity p)
        {
            string filter_begdate = p.Get("filter_begdate").Value;
            string filter_enddate = p.Get("filter_enddate").Value;

            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // col lists column1 up to columnN for the pivot, so number 3 gives
            // column1,column2,column3; the loops start at 2, so any number below 2 yields only
            // column1.
            String col = "column1";
            for (int i = 2; i <= number; i++)
            {
                col += ",column" + i;
            }
            // sumCol holds one SUM for each of the same columns and is used to merge rows in the
            // second statement.
            string sumCol = "SUM(ISNULL(column1,null)) as column1";
            for (int i = 2; i <= number; i++)
            {
                sumCol += ",SUM(ISNULL(column" + i + ",null)) as column" + i;
            }
            // Joining temp1 to temp2 attaches each row's column name, and PIVOT moves skfs_sums
            // into that column. PIVOT groups by every other selected column, including skfs_id and
            // skfs_total, so a recharge paid two ways still yields two rows at this stage.
            s.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_pivot1') <> 0 DROP TABLE #temp_pivot1;
WITH sub AS
(
    SELECT a.code,a.viptype_code,a.viptype_name,a.vipcode,a.vipname,a.mobtel,a.selltype,
            a.depotid,a.depot_name,a.sure_date,a.balance,a.waysums,a.comment,
            a.emp_name,a.skfs_id,a.skfs_name,a.showorder,a.skfs_sums,a.skfs_total,b.col_field
    FROM " + temp1 + @" a
    INNER JOIN " + temp2 + @" b ON b.skfs_id = a.skfs_id
)
SELECT code,viptype_code,viptype_name,vipcode,vipname,mobtel,selltype,
        depotid,depot_name,sure_date,balance,waysums,comment,
        emp_name,skfs_id,skfs_name,showorder,skfs_total," + col + @"
INTO #temp_pivot1
FROM sub a
PIVOT(SUM(skfs_sums) FOR col_field IN(" + col + ")) AS t1;");
            // This second step groups by the recharge fields and sums each method column and
            // skfs_total, collapsing those rows into one per recharge, numbered by card number and
            // then newest date.
            s.AppendLine(@"
WITH sub AS
(
    SELECT a.code,a.viptype_code,a.viptype_name,a.vipcode,a.vipname,a.mobtel,a.selltype,
        a.depotid,a.depot_name,a.sure_date,a.balance,a.waysums,a.comment,
        a.emp_name," + sumCol + @",SUM(a.skfs_total) AS skfs_total
    FROM #temp_pivot1 a
    GROUP BY a.code,a.viptype_code,a.viptype_name,a.vipcode,a.vipname,a.mobtel,a.selltype,
        a.depotid,a.depot_name,a.sure_date,a.balance,a.waysums,a.comment,
        a.emp_name
)
SELECT ROW_NUMBER() OVER(ORDER BY a.vipcode,a.sure_date desc) AS system_xuhao,a.code,
        a.viptype_code,a.viptype_name,a.vipcode,a.vipname,a.mobtel,a.selltype,
        a.depotid,a.depot_name,a.sure_date,a.balance,a.waysums,a.comment,
         convert(nvarchar,a.emp_name)emp_name ," + col + @",a.skfs_total
INTO @@temptable
FROM sub a
ORDER BY a.vipcode,a.sure_date desc");
            s.Execute(new { filter_begdate = filter_begdate, filter_enddate = filter_enddate });
            return s.TableName;
        }

        /// <summary>
        /// 会员储值统计报表(按店铺日结)--DAY
        /// </summary>
        public string GetDepotKontRechargeRecord(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            if (p.UserType == EnumUserType.U_SHOP)
            {
                s.AddPowerDepot2(p);
            }
            else
            {
                s.AddPowerDepot(p);
            }
            // xiaoji adds the three st_cz amounts with null read as 0, so 100, null and 50 give
            // 150.
            s.Sql.AppendLine(@"SELECT row_number() OVER(ORDER BY b.depotid,a.cr_date desc) AS system_xuhao,b.depotid,b.s_name AS depot_name,CAST(a.cr_date AS DATE) as cr_date,a.st_cz_xj,a.st_cz_sk,a.st_cz_wx,isnull(a.st_cz_xj,0)+isnull(a.st_cz_sk,0)+isnull(a.st_cz_wx,0) as xiaoji
INTO @@temptable
FROM dbo.u_depotknot a (NOLOCK)
INNER JOIN dbo.b_depot b (NOLOCK) ON a.depot_id=b.id
WHERE EXISTS(SELECT 1 FROM #dpt t1 WHERE b.id=t1.id) AND sure>0");
            // Days whose three amounts are all zero or null are left out.
            s.Sql.AppendLine("AND (isnull(a.st_cz_xj,0)!=0 OR isnull(a.st_cz_sk,0)!=0 OR isnull(a.st_cz_wx,0)!=0)");
            string filter_begdate = p.Get("filter_begdate").Value;
            string filter_enddate = p.Get("filter_enddate").Value;
            s.Sql.AppendLine(" AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            s.Sql.AppendLine("ORDER BY b.depotid,a.cr_date desc");
            s.Execute(new { filter_begdate = filter_begdate, filter_enddate = filter_enddate });
            return s.TableName;
        }

        /// <summary>
        /// 会员储值统计报表--DEPOT
        /// </summary>
        public string GetDepotDateRechargeRecord(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            string filter_begdate = p.Get("filter_begdate").Value;
            string filter_enddate = p.Get("filter_enddate").Value;
            if (p.UserType == EnumUserType.U_SHOP)
            {
                s.AddPowerDepot2(p);
            }
            else
            {
                s.AddPowerDepot(p);
            }
            // Sums balance per depot and calendar day; casting away the time of sure_date puts all
            // records of one day in one group. A null sure is treated as 0, so that row is
            // excluded.
            s.Sql.AppendLine(@"
select  row_number()over(order by a.depot_id,CAST(a.sure_date AS date) )xuhao,c.depotid, a.depot_id,c.s_name,CAST(a.sure_date AS date)sure_date,SUM(b.balance)balance
into @@temptable from vip_balance a
inner join vip_balancesub b on a.id=b.code
left join b_depot c on a.depot_id=c.id
inner join #dpt dpt on a.depot_id=dpt.id
where ISNULL(sure,0)>0
 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate
group by a.depot_id,c.depotid,c.s_name,CAST(a.sure_date AS date) ");
            s.Execute(new { filter_begdate = filter_begdate, filter_enddate = filter_enddate });
            return s.TableName;
        }
    }
}
