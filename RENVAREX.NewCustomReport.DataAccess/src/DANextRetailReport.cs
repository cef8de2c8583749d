/*
 * Reports confirmed D_TYPE 11 retail bills in a date range, limited to the depots and styles the
 * user is authorised for. It totals quantity, price and calculated price per bill. Member points
 * from VIP_JFCHANGE entries with selltype 'next接口' are then attached: sales entries are matched on
 * the order id, return entries on the bill. The final query adds member code, name and phone,
 * applies the optional filters, and one Execute runs the batch.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DANextRetailReport
    {
        /// <summary>
        /// 获取数据集
        /// </summary>
        public string GetSeatStyCol(DbReport db, CloudParamEntity param)
        {
            // AddPowerDepot and AddPowerStyle must run before the SQL below, which filters on #dpt
            // and #sty without creating them.
            SqlBuilderEntity builder = new SqlBuilderEntity(db);

            //授权分店、仓库
            builder.AddPowerDepot(param);

            //授权款式
            builder.AddPowerStyle(param);

            int dtype = 0;

            string filter_text = param.Get("filter_text").Value;// 会员搜索
            string filter_text1 = param.Get("filter_text1").Value;// 订单号
            string filter_text2 = param.Get("filter_text2").Value;// os订单号
            string filter_text3 = param.Get("filter_text3").Value;// 采购订单号
            string filter_dtype = param.Get("filter_dtype").Value;// 条件
            string filter_begdate = param.Get("filter_begdate").Value;// 开始日期
            string filter_enddate = param.Get("filter_enddate").Value;// 结束日期




            // jf starts at 0 and the UPDATEs use inner joins, so unmatched rows keep 0. Sales
            // points go only to rows with nums > 0 and return points only to rows with nums < 0.
            // For example, a 2-unit bill whose order id has sales entries of 30 and 10 gets jf 40,
            // while a row netting 0 units keeps 0.
            builder.Sql.AppendLine($@"
IF OBJECT_ID('tempdb..#data')<>0 DROP TABLE #data;
SELECT aa.ec_sell_code as os_code,aa.ec_order_code as orderid,AA.bill,
aa.code,cc.depotid,cc.s_name as depotname,aa.sure_date,aa.vipuser_id,
CAST(0 AS DECIMAL(18,2)) AS jf,
SUM(bb.nums) AS nums,
SUM(bb.nums*bb.s_price) AS spsums,
SUM(bb.nums*bb.fcalcprice) AS fcalcsums
INTO #data
FROM U_RETAIL aa(NOLOCK) 
INNER JOIN u_retailstyle sty(NOLOCK) on aa.id=sty.code
INNER JOIN U_RETAILSUB bb(NOLOCK) ON aa.id=bb.code and sty.id=bb.style_code
INNER JOIN b_depot cc(NOLOCK) ON aa.depot_id=cc.id
WHERE aa.sure>0
AND AA.D_TYPE=11
AND aa.sure_date BETWEEN @filter_begdate AND @filter_enddate
AND EXISTS(SELECT 1 FROM #sty a WHERE a.id=sty.style_id)
AND EXISTS(SELECT 1 FROM #dpt a WHERE a.id=aa.depot_id)
GROUP BY aa.ec_sell_code,aa.ec_order_code,aa.bill,
aa.code,cc.depotid,cc.s_name,aa.sure_date,AA.VIPUSER_ID

--销售积分
IF OBJECT_ID('tempdb..#JF_001')<>0 DROP TABLE #JF_001;
SELECT A.set_text AS orderid,SUM(B.CENTUM) AS JF
INTO #JF_001
FROM VIP_JFCHANGE a (NOLOCK) INNER JOIN vip_JFCHANGESUB b(NOLOCK) ON a.id=b.code
WHERE a.selltype='next接口' AND A.comment='销售'
AND EXISTS(SELECT 1 FROM #data AA WHERE AA.vipuser_id=B.vipuser_id)
GROUP BY A.set_text

--更新销售积分
UPDATE A SET A.jf=ISNULL(B.JF,0) FROM #data A INNER JOIN #JF_001 B ON A.orderid=B.orderid WHERE A.nums>0;

--退货积分
IF OBJECT_ID('tempdb..#JF_002')<>0 DROP TABLE #JF_002;
SELECT A.set_text AS orderid,SUM(B.CENTUM) AS JF
INTO #JF_002
FROM VIP_JFCHANGE a (NOLOCK) INNER JOIN vip_JFCHANGESUB b(NOLOCK) ON a.id=b.code
WHERE a.selltype='next接口' AND A.comment='退货'
AND EXISTS(SELECT 1 FROM #data AA WHERE AA.vipuser_id=B.vipuser_id)
GROUP BY A.set_text

--更新退货积分
UPDATE A SET A.jf=ISNULL(B.JF,0) FROM #data A INNER JOIN #JF_002 B ON A.BILL=B.orderid WHERE A.nums<0;

");

            //查询分页数据
            builder.Sql.AppendLine(@"
                SELECT a.*,
	                b.vipcode,b.name AS vipname,b.mobtel
                INTO @@temptable
                FROM #data a
                LEFT JOIN view_vip_user b ON a.vipuser_id = b.id
                WHERE 1=1
                ");

            // Each filter is appended only when non-empty, and WHERE 1=1 lets each one start with
            // AND. The keyword matches anywhere in the member code, name or phone.
            if (!string.IsNullOrEmpty(filter_text))
            {
                builder.Sql.AppendLine(" AND (b.vipcode like '%'+@filter_text+'%' or b.name like '%'+@filter_text+'%' or b.mobtel like '%'+@filter_text+'%')");
            }
            if (!string.IsNullOrEmpty(filter_text1))
            {
                builder.Sql.AppendLine(" AND (a.orderid= @filter_text1)");
            }
            if (!string.IsNullOrEmpty(filter_text2))
            {
                builder.Sql.AppendLine(" AND (a.os_code=@filter_text2)");
            }
            if (!string.IsNullOrEmpty(filter_text3))
            {
                builder.Sql.AppendLine(" AND (a.code= @filter_text3)");
            }
            // Property names match the @ parameters in the batch, including those whose clause was
            // not appended.
            builder.Execute(new { filter_begdate, filter_enddate, filter_text, filter_text1, filter_text2, filter_text3 });

            return builder.TableName;
        }


    }
}
