/*
 * Serves member-account report endpoints: the stored-value ledger, retail history, points
 * adjustments, points redemptions, points deductions, member coupons and top-up records. Every
 * endpoint follows the same path. It opens a DbBase from the request context and creates a new
 * DAVipAccountRecordReport. It passes that object the connection and the request parameters, turns
 * the returned model into JSON in the Data field of a new CloudDataEntity, and returns it. No
 * state is shared between calls, and each call owns its connection for the length of a using
 * block. Only the top-up endpoint builds extra arguments before the data call, and only the retail
 * endpoint also fills MessageInfo.
 */
using System;


using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("VIP管理-会员充值-业务")]
    public class BLVipAccountRecordReport : BaseBusiness
    {
        #region 会员储值流水记录
        /// <summary>
        /// 将会员储值账户流水记录转化为行列模式返回
        /// @filter_code：卡号、姓名、手机、编号
        /// @filter_type：0.全部 1.储值 2.赠送
        /// @filter_order：1.本店订单 2.客户订单 3.本店非订单
        /// @filter_all:   0 非全部订单 1.全部订单
        /// </summary>
        [ApiAttr("report.define.vipbalance.record.get", "获取会员储值流水记录")]
        public CloudDataEntity Query()
        {
            // Looks up the member's stored-value account records and returns them serialized as
            // JSON rows.
            CloudDataEntity rh = new CloudDataEntity();
            // The using block disposes the DbBase only after both the data call and the JSON
            // conversion finish, or when either one throws, so the JSON is built before the
            // connection is released.
            using (DbBase sqlHelper = this.self.GetDbBase())
            {
                // A new data-access object is made for each call, and it receives the connection
                // opened just above.
                RENVAREX.DefineReport.DataAccess.DAVipAccountRecordReport dao = new RENVAREX.DefineReport.DataAccess.DAVipAccountRecordReport();
                // All filtering uses the raw request parameters, so the filter keys listed above
                // are read in the data layer.
                rh.Data = JsonHelper.ModelToJson(dao.query(sqlHelper, self.Params));
            }
            // Data is the only field of rh set in this method.
            return rh;
        }
        #endregion

        #region 销售流水记录
        /// <summary>
        /// 销售流水记录,销售调出store视图
        /// @filter_code：卡号、姓名、手机、编号
        /// 用储值会员交易流水帐代替
        /// </summary>
        [ApiAttr("report.define.vipretail.record.get", "获取销售流水记录")]
        public CloudDataEntity RetailQuery()
        {
            CloudDataEntity rh = new CloudDataEntity();
            using (DbBase sqlHelper = this.self.GetDbBase())
            {
                RENVAREX.DefineReport.DataAccess.DAVipAccountRecordReport dao = new RENVAREX.DefineReport.DataAccess.DAVipAccountRecordReport();
                // The member's retail bills come from the stored-value ledger, as the summary
                // says; MessageInfo still carries the store-view statement, which binds
                // @filter_code the same way.
                rh.Data = JsonHelper.ModelToJson(dao.retailquery(sqlHelper, self.Params));
                // This statement is only stored as text in the response and is not run here. It
                // first resolves a single vip_user id whose vipcode, mobtel or code equals the
                // filter. If several rows match, the variable keeps the value from the last row
                // assigned. If none match, it stays NULL and is compared as '-1', so bills with no
                // member (read as 0) are not returned. Confirmed bills (sure > 0) are then
                // totalled per bill, depot and item, and boxid numbers the rows newest first.
                rh.MessageInfo = "DECLARE @vipuser_id VARCHAR(100);\r\n"
                    + "SELECT @vipuser_id = id FROM vip_user \r\n"
                    + "WHERE vipcode = @filter_code OR mobtel=@filter_code OR code=@filter_code;\r\n"
                    + "SELECT ROW_NUMBER() OVER(ORDER BY MAX(a.set_date) DESC,c.clothingid,s2.styleid,d1.colorid,s1.showorder) AS boxid,\r\n"
                    + "	a.code,MAX(CAST(a.set_date AS DATE)) AS set_date,\r\n"
                    + "	d2.depotid,d2.s_name AS depot_name,\r\n"
                    + "	SUM(b.nums) AS znums,SUM(b.nums*s_price) AS spsums,SUM(b.fcalcsums) AS fcalcsums,SUM(b.vipcentum) AS zcentum,\r\n"
                    + "	c.clothingid,s2.styleid,d1.colorid,d1.colorname AS color_name,s1.sizeid,\r\n"
                    + "    avg(b.s_price) as s_price,avg(b.fcalcprice) as fcalcprice,\r\n"
                    + "    avg(b.x_price) as x_price,avg(b.j_price) as j_price,\r\n"
                    + "    sum(b.x_price*b.nums) as xpsums,sum(b.j_price*b.nums) as jpsums,\r\n"
                    + "    avg(b.discount) as discount,\r\n"
                    + "    MAX(CASE ISNULL(vip_dis_type,0) WHEN 1 THEN '是' ELSE '无' END)  AS vip_distype_name\r\n"
                    + "FROM dbo.view_u_retail a\r\n"
                    + "LEFT JOIN dbo.view_u_retailsub b ON a.id = b.code\r\n"
                    + "LEFT JOIN dbo.b_clothing c ON b.clothing_id = c.id\r\n"
                    + "LEFT JOIN dbo.b_color d1 ON c.color_id = d1.id\r\n"
                    + "LEFT JOIN dbo.b_size s1 ON c.size_id = s1.id\r\n"
                    + "LEFT JOIN dbo.b_style s2 ON c.style_id = s2.id \r\n"
                    + "LEFT JOIN dbo.b_depot d2 ON a.depot_id = d2.id\r\n"
                    + "WHERE a.sure > 0 AND ISNULL(a.vipuser_id,0)=ISNULL(@vipuser_id,'-1')\r\n"
                    + "GROUP BY a.code,c.clothingid,s2.styleid,d1.colorid,s1.showorder,\r\n"
                    + "	d2.depotid,d2.s_name,d1.colorname,s1.sizeid;";
            }
            // Data carries the rows from the ledger query, while MessageInfo carries only the
            // statement text.
            return rh;
            
        }

        #endregion       

        #region 积分调整记录
        [ApiAttr("report.define.jfchange.record.get", "获取积分调整记录")]
        public CloudDataEntity JFChangeQuery()
        {
            CloudDataEntity rh = new CloudDataEntity();
            using (DbBase sqlHelper = this.self.GetDbBase())
            {
                RENVAREX.DefineReport.DataAccess.DAVipAccountRecordReport dao = new RENVAREX.DefineReport.DataAccess.DAVipAccountRecordReport();
                // No parameter is checked or changed here. Whatever keys the request carries reach
                // jfchangequery as they are, and its result is turned into JSON as returned.
                rh.Data = JsonHelper.ModelToJson(dao.jfchangequery(sqlHelper, self.Params));
            }
            return rh;
        }
        #endregion

        #region 积分换购记录
        [ApiAttr("report.define.jfchangehg.record.get", "获取积分换购记录")]
        public CloudDataEntity JFChangehgQuery()
        {
            CloudDataEntity rh = new CloudDataEntity();
            using (DbBase sqlHelper = this.self.GetDbBase())
            {
                RENVAREX.DefineReport.DataAccess.DAVipAccountRecordReport dao = new RENVAREX.DefineReport.DataAccess.DAVipAccountRecordReport();
                // Redemption records use the same flow as the adjustment endpoint; only the
                // data-access method called differs.
                rh.Data = JsonHelper.ModelToJson(dao.jfchangehgquery(sqlHelper, self.Params));
            }
            return rh;
        }
        #endregion

        #region 积分抵扣记录
        [ApiAttr("report.define.jfchangedk.record.get", "获取积分抵扣记录")]
        public CloudDataEntity JFChangedkQuery()
        {
            CloudDataEntity rh = new CloudDataEntity();
            using (DbBase sqlHelper = this.self.GetDbBase())
            {
                RENVAREX.DefineReport.DataAccess.DAVipAccountRecordReport dao = new RENVAREX.DefineReport.DataAccess.DAVipAccountRecordReport();
                // Deduction records also pass the whole request parameter set straight to
                // jfchangedkquery.
                rh.Data = JsonHelper.ModelToJson(dao.jfchangedkquery(sqlHelper, self.Params));
            }
            return rh;
        }
        #endregion

        #region 获取会员卷
        [ApiAttr("report.define.vipticket.record.get", "获取会员卷")]
        public CloudDataEntity Getvipticket()
        {
            CloudDataEntity rh = new CloudDataEntity();
            using (DbBase sqlHelper = this.self.GetDbBase())
            {
                RENVAREX.DefineReport.DataAccess.DAVipAccountRecordReport dao = new RENVAREX.DefineReport.DataAccess.DAVipAccountRecordReport();
                // Member coupons are fetched the same way, with self.Params handed to getvipticket
                // without any filtering in this layer.
                rh.Data = JsonHelper.ModelToJson(dao.getvipticket(sqlHelper, self.Params));
            }
            return rh;
        }
        #endregion

        #region 获取会员充值记录
        [ApiAttr("report.define.vipbalance.recharge.get", "获取会员充值记录")]
        public CloudDataEntity Getvipbalance()
        {
            CloudDataEntity rh = new CloudDataEntity();
            using (DbBase sqlHelper = this.self.GetDbBase())
            {
                // Widens the chosen days to whole days; 23:59:59.997 is the last value SQL Server
                // datetime can hold before midnight, e.g. "2024-01-31" becomes "2024-01-31
                // 23:59:59.997".
                String begdate = self.Get("filter_begdate").Value + " 00:00:00.000";
                string enddate = self.Get("filter_enddate").Value + " 23:59:59.997";
                RENVAREX.DefineReport.DataAccess.DAVipAccountRecordReport dao = new RENVAREX.DefineReport.DataAccess.DAVipAccountRecordReport();
                // The widened bounds go to vipbalancequery as separate string arguments next to
                // self.Params, which is passed unchanged.
                rh.Data = JsonHelper.ModelToJson(dao.vipbalancequery(sqlHelper, self.Params, begdate,enddate));
            }
            // As in the other endpoints, only Data is set on the returned entity.
            return rh;
        }
        #endregion
    }
}
