/*
 * Registers and serves a department-level report of each franchisee's current balance, credit,
 * deposit, margin, frozen amounts and last dates. GetReport records the company power, the column
 * list and the query method name, with no filters. Query asks DASettlementCurrentBalanceReport for
 * a table name and returns a select over it together with the same column list. get_report_fields
 * supplies the columns for both, so the registered layout and the returned layout match.
 */
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("结算方目前余额表")]
    public class BLSettlementCurrentBalanceReport : BaseBusiness
    {
        [ApiAttr("report.define.settlementcurrentbalance.get", "注册结算方目前余额报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();            
            DefineReportRegister register = new DefineReportRegister();
            // A department-type report with only the company power and no date or dictionary
            // filters added.
            register.report_type = EnumDefineReport.department;
            register.AddPower(EnumDefinePower.company);
            register.AddFields(get_report_fields());            
            register.report_query = "Query";
            result.Data = JsonHelper.ModelToJson(register);
            return result;
        }

        /// <summary>
        /// Captions containing a bar share a prefix, 客户余额 or 定金余额, across the grouped balance and
        /// deposit columns. st_area holds 合计 and merchantid holds COUNT in the slot where the money
        /// columns hold SUM.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();
            result.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(100001, "xuhao", "序号", 60, "","",true,false,0),
                new CloudFieldEntity(100002, "st_area", "地区", 60, "","合计",true,false,0),
                new CloudFieldEntity(100003, "merchantid", "加盟商编号", 80, "","COUNT",true,false,0),
                new CloudFieldEntity(100004, "s_name", "加盟商名称", 120, "","",true,false,0),
                new CloudFieldEntity(100005, "xj_mqye", "客户余额|目前余额", 90, "","SUM",true,false,0),
                new CloudFieldEntity(100006, "p_xysums", "客户余额|信用额度", 90, "","SUM",true,false,0),
                new CloudFieldEntity(100007, "xj_zysums", "客户余额|已配未发金额", 100, "","SUM",true,false,0),
                new CloudFieldEntity(190001, "quota_ytz_zysums", "客户余额|已配已通知金额", 120, "","SUM",true,false,0),
                new CloudFieldEntity(100008, "quota_tz_zysums", "客户余额|已配未通知金额", 120, "","SUM",true,false,0),
                new CloudFieldEntity(100009, "msell_tz_zysums", "客户余额|跨区已通知未发金额", 120, "","SUM",true,false,0),
                new CloudFieldEntity(100010, "xj_kyye", "客户余额|目前可用余额", 100, "","SUM",true,false,0),
                new CloudFieldEntity(100011, "quota_sums", "客户余额|配货临时信誉额度", 110, "","SUM",true,false,0),
                new CloudFieldEntity(100014, "sell_sums", "客户余额|发货临时信誉额度", 110, "","SUM",true,false,0),
                new CloudFieldEntity(100017, "dj_mqye", "定金余额|目前订金余额", 100, "","SUM",true,false,0),
                new CloudFieldEntity(100018, "dj_zysums", "定金余额|已配未发定金", 100, "","SUM",true,false,0),
                new CloudFieldEntity(100019, "dj_kyye", "定金余额|目前可用定金", 100, "","SUM",true,false,0),
                new CloudFieldEntity(100020, "p_pzsums", "保证金", 90, "","SUM",true,false,0),
                new CloudFieldEntity(100021, "p_djsums", "冻结金额", 100, "","SUM",true,false,0),
                new CloudFieldEntity(100027, "last_fhdate", "最后发货日期", 100, "","",true,false,0),
                new CloudFieldEntity(100028, "last_skdate", "最后收款日期", 100, "","",true,false,0),
                new CloudFieldEntity(100029, "st_phone", "联系电话", 100, "","",true,false,0),
                new CloudFieldEntity(100030, "comment", "备注", 200, "","",true,false,0),
            });
            return result;
        }

        /// <summary>
        /// Returns an empty array; nothing in this class fills or reads it.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            return new DbArray();
        }                
                
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DASettlementCurrentBalanceReport d = new DASettlementCurrentBalanceReport();
                // The data-access call returns a table name that is concatenated straight into the
                // SELECT, so it has to be a bare table reference that can follow "from". Every
                // column of that table is returned.
                result.Data = "select * from " + d.GetSettlementCurrentBalance(db, self.Params);
                // The same field list used at registration goes back with the query, so the
                // headers match the registered ones.
                result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
                // xuhao, the first field, is named as the key column.
                result.Value = "xuhao";
            }
            return result;
        }
    }
}
