/*
 * Registers and serves a VIP recharge report. GetReport describes the report to the client: its
 * permission, two required date filters and the name of the query method. Query then returns a SQL
 * select string, together with the column definitions and the key columns. The rows themselves are
 * not loaded here. The select wraps whatever source DARechargeReport.GetVipRecharge returns from
 * the request parameters.
 */
using Cloud.Public;
using System;
using System.Collections.Generic;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("VIP充值报表")]
    public class BLRechargeReport : BaseBusiness
    {
        [ApiAttr("report.newcustom.viprecharge.get", "查询VIP充值报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();

            // The registration is only a description; nothing is queried in GetReport.
            DefineReportRegister register = new DefineReportRegister();
            register.report_type = EnumDefineReport.时间段过滤;
            // power
            register.AddPower(EnumDefinePower.报表);
            // date fliter
            register.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.日期,"filter_begdate","开始日期","查询条件",DateTime.Now.ToString("yyyy-MM-01"),null,true),
                new DefineReportParam(EnumDefineParam.日期,"filter_enddate","结束日期","查询条件",DateTime.Now,null,true)
            });


            // query
            register.report_query = "Query";

            // report_query names Query, the method below that supplies the report's data.
            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(register);
            return result;
        }

        #region get

        /// <summary>
        /// Builds dropdown options as objects with a single "value" key: summarise by card number
        /// or by daily closing slip.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray dbArr = new DbArray();
            dbArr.Add(new DbObject("value", "按卡号汇总"));
            dbArr.Add(new DbObject("value", "按日结单汇总"));
            return dbArr;
        }

        #endregion

        /// <summary>
        /// Defines the grid columns in display order. xuhao is labelled as the total row, depotid
        /// is counted, and the amount and points columns, from segment_real_sums on, are summed.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            list.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001,"xuhao","序号",50,"","合计",true,false),
                new CloudFieldEntity(100002,"depotid","店铺编号",80,"","COUNT",true,false),
                new CloudFieldEntity(100003,"depot_name","店铺名称",80,"","",true,false),
                new CloudFieldEntity(100004,"vipcode","VIP卡号",80,"","",true,false),
                new CloudFieldEntity(100005,"viptype_name","卡类型名称",80,"","",true,false),
                new CloudFieldEntity(100006,"vipname","顾客姓名",80,"","",true,false),
                new CloudFieldEntity(100007,"mobtel","手机号",80,"","",true,false),
                new CloudFieldEntity(100008,"st_birthday","生日",90,"","",true,false),
                new CloudFieldEntity(100009,"cr_date","开卡日期",140,"","",true,false),
                new CloudFieldEntity(100010,"lastbuydate","最后消费日期",80,"","",true,false),
                new CloudFieldEntity(100011,"zdwxfts","最大未消费天数",80,"","",true,false),
                new CloudFieldEntity(100012,"segment_real_sums","本期消费金额",80,"","SUM",true,false),
                new CloudFieldEntity(100013,"segment_nums","本期消费数量",80,"","SUM",true,false),
                new CloudFieldEntity(100014,"segment_vipcentum","本期积分",80,"","SUM",true,false),
                new CloudFieldEntity(100015,"fcalcsums","本期充值消费额",80,"","SUM",true,false),
                new CloudFieldEntity(100016,"fcalcsums2","本期赠送消费额",80,"","SUM",true,false),
                new CloudFieldEntity(100017,"fcalcsums3","本期充值总消费额",80,"","SUM",true,false),
                new CloudFieldEntity(100018,"balance","本期充值金额",80,"","SUM",true,false),
                new CloudFieldEntity(100019,"waysums","本期充值赠送额",80,"","SUM",true,false),
                new CloudFieldEntity(100020,"zcbalance","本期总充值金额",80,"","SUM",true,false),
                new CloudFieldEntity(100021,"ljbalance","累计充值金额",80,"","SUM",true,false),
                new CloudFieldEntity(100022,"ljwaysums","累计充值赠送额",80,"","SUM",true,false),
                new CloudFieldEntity(100023,"ljzcbalance","累计充值总额",80,"","SUM",true,false),
                new CloudFieldEntity(100024,"realsale_sums","累计消费金额",80,"","SUM",true,false),
                new CloudFieldEntity(100025,"accumulative_integral","累计积分",80,"","SUM",true,false),
                new CloudFieldEntity(100026,"effective_integral","当前有效积分",80,"","SUM",true,false),
                new CloudFieldEntity(100027,"account_amount","当前充值余额",80,"","SUM",true,false),
                new CloudFieldEntity(100028,"account_money","当前充值赠送余额",80,"","SUM",true,false),
                new CloudFieldEntity(100029,"account_ze","当前充值总余额",80,"","SUM",true,false)
            });

            return list;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARechargeReport da = new DARechargeReport();
                // Data holds SQL text, not rows. ROW_NUMBER numbers the rows by depot and then
                // card, so xuhao follows that order.
                result.Data = "select ROW_NUMBER()OVER(ORDER BY depotid,vipcode) AS xuhao,* from " + da.GetVipRecharge(report, this.self.Params);
                result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(this.get_report_fields());
                // Value lists the same two columns that order the row numbers.
                result.Value = "depotid,vipcode";
            }
            return result;
        }
    }
}
