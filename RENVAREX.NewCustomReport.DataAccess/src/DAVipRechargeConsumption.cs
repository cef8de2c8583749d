/*
 * Merges member balance recharges and member-balance consumption into #temp_czxf, then numbers the
 * rows by depot and bill code into the result table. Recharges come from vip_balance details with
 * a non-zero balance, one row per bill after their payment methods are joined into one text.
 * Consumption comes from confirmed retail bills with payment lines whose skfs_id is 2005 or 2006,
 * totalled per bill. Both queries get the same date range, depot restriction and member-code
 * filter, appended separately, and one Execute runs the batch.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Linq;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DAVipRechargeConsumption
    {
        /// <summary>
        /// 获取数据集
        /// </summary>
        public string GetVipRechargeRecord(DbReport db, CloudParamEntity p)
        {
            //参数获取
            SqlBuilderEntity builder = new SqlBuilderEntity(db);
            string filter_begdate = p.Get("filter_begdate").Value;// 日期
            string filter_enddate = p.Get("filter_enddate").Value;// 日期
            string filter_text = p.Get("filter_text").Value;// 关键字查询

            //授权分店、仓库
            if (p.UserType != EnumUserType.DptUser)
            {
                builder.AddPowerDepot(p);
            }

            builder.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_czxf')<>0 drop table #temp_czxf
CREATE TABLE #temp_czxf(
	sure_date datetime,     --操作时间
	depotid VARCHAR(300),
	depot_name VARCHAR(300),
	cz_name VARCHAR(300),   --操作人
	selltype VARCHAR(300),  --类型
	zhifu VARCHAR(300),     --支付方式
	balance NUMERIC(18,2),  --充值金额
	waysums NUMERIC(18,2),  --赠送金额
	xiaofjin NUMERIC(18,2), --消费金额
	xiaoftjin NUMERIC(18,2),--消费退款金额
	vipname VARCHAR(50),    --会员名
	states VARCHAR(10),     --状态
	mobtel VARCHAR(50),     --电话
	code VARCHAR(100),      --单号
	comment VARCHAR(300)
);");
            // #temp_sub can hold several rows per bill because the payment-method join is
            // one-to-many. fcalcsums and tfcalcsums are NULL so the rows line up with the
            // consumption columns.
            builder.Sql.AppendLine(@"
--充值记录
IF OBJECT_ID('tempdb..#temp_sub')<>0 drop table #temp_sub;
SELECT a.sure_date,f.depotid,f.s_name AS depot_name,emp.name AS emp_name,a.selltype,
skfs.name AS vipzf--+ cast(d.sums as VARCHAR(20)) AS vipzf
,b.balance,b.waysums,NULL AS fcalcsums,NULL AS tfcalcsums,c.name AS vipname,'已完成' AS states,c.mobtel,a.code,a.comment
INTO #temp_sub
FROM dbo.vip_balance a (NOLOCK)
INNER JOIN dbo.vip_balancesub b (NOLOCK) ON a.id=b.code
INNER JOIN dbo.vip_user c (NOLOCK) ON b.vipuser_id=c.id
INNER JOIN dbo.b_depot f (NOLOCK) ON f.id=a.depot_id
LEFT JOIN dbo.b_employe emp (NOLOCK) ON a.emp_id=emp.id
LEFT JOIN vip_balanceskfs d ON a.id=d.code
LEFT JOIN view_skfs2 skfs ON d.skfs_id=skfs.id
WHERE a.sure>0 AND ISNULL(b.balance,0)<>0 AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            if (!(p.UserType == EnumUserType.DptUser))
            {
                builder.Sql.AppendLine(" AND EXISTS(SELECT 1 FROM #dpt t1 WHERE f.id=t1.id)");
            }
            if (p.UserType == EnumUserType.DptUser && p.Get("filter_attr5").Value == "True")
            {
                builder.Sql.AppendLine(" AND f.id=@depot_id");
            }
            if (!string.IsNullOrEmpty(filter_text))
            {
                builder.Sql.AppendLine(" AND c.vipcode like '%'+@filter_text+'%'");
            }
            // STUFF with FOR XML PATH joins every vipzf of the same code with commas and strips
            // the leading one, and the GROUP BY collapses the duplicate rows: payment methods A
            // and B give ',A,B' and then 'A,B'.
            builder.Sql.AppendLine(@"
--充值记录
INSERT INTO #temp_czxf(
sure_date,depotid,depot_name,cz_name,selltype,zhifu,balance,waysums,xiaofjin,xiaoftjin,vipname,states,mobtel,code,comment
)
SELECT a.sure_date,a.depotid,a.depot_name,a.emp_name,a.selltype,
vipzf=stuff((
SELECT ','+ vipzf from #temp_sub 
WHERE (code=a.code)
 for xml path('')),1,1,''),
a.balance,a.waysums,a.fcalcsums,a.tfcalcsums,a.vipname,a.states,a.mobtel,a.code,a.comment
 FROM #temp_sub a
 GROUP BY a.code,a.sure_date,a.depotid,a.depot_name,a.emp_name,a.selltype,a.balance,a.waysums,
a.fcalcsums,a.tfcalcsums,a.vipname,a.states,a.mobtel,a.code,a.comment");
            builder.Sql.AppendLine(";");
            // The sign of the summed payment decides the column. A bill totalling 150 puts 150 in
            // xiaofjin, while -120 puts 120 in xiaoftjin. A sum of exactly 0, such as +50 and -50,
            // lands in xiaofjin.
            builder.Sql.AppendLine(@"
--消费记录
INSERT INTO #temp_czxf(
sure_date,depotid,depot_name,cz_name,selltype,zhifu,balance,waysums,xiaofjin,xiaoftjin,vipname,states,mobtel,code,comment
)
SELECT a.sure_date,d2.depotid,d2.s_name as depot_name,a.sure_name,
--(CASE WHEN ISNULL(a.selltype,'')!='' THEN a.selltype ELSE '消费' END) AS selltype
'消费'
,null,null,null,
(case when isnull(sum(d.sums),0) < 0 then null else sum(d.sums) end) as fcalcsums,
(case when isnull(sum(d.sums),0) >= 0 then null else -sum(d.sums) end) as tfcalcsums,
c.name as vipname,'已完成',c.mobtel,a.code,a.comment
FROM dbo.view_u_retail a
--LEFT JOIN dbo.view_u_retailsub b ON a.id = b.code
LEFT JOIN dbo.b_depot d2 ON a.depot_id = d2.id
INNER JOIN dbo.vip_user c (NOLOCK) ON a.vipuser_id=c.id
INNER JOIN u_retailskfs d ON a.id=d.code
--LEFT JOIN view_skfs2 skfs ON d.skfs_id=skfs.id
WHERE sure>0 AND d.skfs_id IN('2005','2006') AND ISNULL(d.sums,0)<>0
AND a.sure_date BETWEEN @filter_begdate AND @filter_enddate");
            if (!(p.UserType == EnumUserType.DptUser))
            {
                builder.Sql.AppendLine(" AND EXISTS(SELECT 1 FROM #dpt t1 WHERE d2.id=t1.id)");
            }
            if (p.UserType == EnumUserType.DptUser && p.Get("filter_attr5").Value == "True")
            {
                builder.Sql.AppendLine(" AND d2.id=@depot_id");
            }
            if (!string.IsNullOrEmpty(filter_text))
            {
                builder.Sql.AppendLine(" AND c.vipcode like '%'+@filter_text+'%'");
            }
            builder.Sql.AppendLine("GROUP BY a.sure_date,d2.depotid,d2.s_name,a.sure_name,a.selltype,c.name,c.mobtel,a.code,a.comment;");
            // xuhao numbers the rows of both sources together, ordered by depotid then code.
            builder.Sql.AppendLine("select ROW_NUMBER()OVER(ORDER BY depotid,code) AS xuhao,* INTO @@temptable from #temp_czxf;");
            // depot_id is passed from p.Depot_Id every time, though only the DptUser clause reads
            // it.
            builder.Execute(new { filter_begdate, filter_enddate, filter_text, depot_id = p.Depot_Id });

            return builder.TableName;
        }
    }
}
