/*
 * Defines and runs the store member tracking report. GetReport describes a PivotGrid report with
 * two filters and names Query as the method to run. The filters are a ComboBox filter_dtype, whose
 * options come from get_filter_dtype, and a TextBox filter_code. Query reads the chosen
 * filter_dtype and picks one of four DADepotVipTracking methods by exact text match. It returns
 * SQL text to run rather than rows, together with the field list from get_report_fields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Windows.Forms;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.ExtReport.DataAccess;

namespace RENVAREX.ExtReport.BusinessLogic
{
    public class BLDepotVipTracking : BaseBusiness
    {
        #region [报表定义]
        [ApiAttr("report.fixedtype.DepotVipTracking.get", "店铺会员信息跟踪报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity rest = new CloudDataEntity();
            // Only the report definition is built and serialized into Data; no database context is
            // opened here.
            DefineReportRegister dr = new DefineReportRegister();
            dr.report_type = EnumDefineReport.PivotGrid;
            string str_depotid = self.Depot_Id;
            // The ComboBox default text equals the first option from get_filter_dtype, which Query
            // matches in its first branch.
            dr.AddFilter(new DefineReportParam[]{
                   new DefineReportParam(EnumDefineParam.ComboBox, "filter_dtype", "汇总方式", "查询条件", "大于多少积分会员", this.get_filter_dtype(), true)
                    ,new DefineReportParam(EnumDefineParam.TextBox, "filter_code", "输入查询值", "", "", null, true) 
            });
            // report_query holds the name Query as a plain string, which renaming the method would
            // not update.
            dr.report_query = "Query";
            rest.Data = JsonHelper.ModelToJson(dr);
            return rest;
        }
        #endregion

        #region [系统调用函数]
        //字段
        private List<CloudFieldEntity> get_report_fields() {
            // Ids run from 100001 to 100014. Only sssums, centum, balance and waysums carry SUM;
            // every other field has an empty aggregate and a width between 30 and 180.
            List<CloudFieldEntity> rest = new List<CloudFieldEntity>();
            rest.AddRange(new CloudFieldEntity[]{
                //序号
                new CloudFieldEntity(100001, "xhao", "序号", 30, "", "", true, false, 0)
                //手机号码
                , new CloudFieldEntity(100002, "mobtel", "手机号码", 120, "", "", true, false, 0)
                //会员编号
                ,new CloudFieldEntity(100003, "vipid", "会员编号", 180, "", "", true, false, 0)
                //卡号
               , new CloudFieldEntity(100004, "vipcode", "会员卡号", 100, "", "", true, false, 0)
                //类型名称
               , new CloudFieldEntity(100005, "viptypename", "会员卡类型", 100, "", "", true, false, 0)
                //真实姓名
               , new CloudFieldEntity(100006, "vipuser_name", "会员姓名", 100, "", "", true, false, 0)
                //性别
               , new CloudFieldEntity(100007, "st_sex", "性别", 50, "", "", true, false, 0)
                //总消费 合计
               , new CloudFieldEntity(100008, "sssums", "总消费金额", 100, "", "SUM", true, false, 0)
                //有效积分 合计
               , new CloudFieldEntity(100009, "centum", "有效积分", 120, "", "SUM", true, false, 0)
                //储值余额 
               , new CloudFieldEntity(100010, "balance", "储值余额", 100, "", "SUM", true, false, 0)
               , new CloudFieldEntity(100011, "waysums", "赠送余额", 80, "", "SUM", true, false, 0)
               , new CloudFieldEntity(100012, "st_birthday", "生日", 120, "", "", true, false, 0)
               , new CloudFieldEntity(100013, "st_profession", "职业", 120, "", "", true, false, 0)  
               , new CloudFieldEntity(100014, "lastbuydate", "最后消费日期", 130, "", "", true, false, 0)
            });
            return rest;
        }
        /// <summary>
        /// 查询下拉
        /// </summary>
        public DbArray get_filter_dtype()
        {
            // Each option is a DbObject with the key value. Query compares filter_dtype against
            // these exact strings, so changing a text here means changing the matching comparison
            // in Query too.
            DbArray rest = new DbArray();
            rest.Add(new DbObject("value", "大于多少积分会员"));
            rest.Add(new DbObject("value", "临近过多少天生日的"));
            rest.Add(new DbObject("value", "多少天内未消费的"));
            rest.Add(new DbObject("value", "多少天内消费过的"));
            return rest;
        }

        /// <summary>
        /// 查询函数
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            CloudDataEntity rest = new CloudDataEntity();
            using (DbReport dr = self.GetDbReport())
            {
                DADepotVipTracking da = new DADepotVipTracking();
                // The four checks are separate ifs on exact text. If the value matches none of
                // them, MessageInfo and Data stay unset but Value is still set.
                if (self.Get("filter_dtype").Value == "大于多少积分会员")
                {
                    rest.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields());
                    // Data is SQL text: the DA method's return value is appended after select *
                    // from, so it must be something that can follow FROM.
                    rest.Data = "select * from "+da.GetStyleInfo(dr, self.Params);
                }
                if (self.Get("filter_dtype").Value == "临近过多少天生日的")
                {
                    rest.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields());
                    rest.Data = "select * from " + da.GetStyleInfo2(dr, self.Params);
                }
                if (self.Get("filter_dtype").Value == "多少天内未消费的")
                {
                    rest.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields());
                    rest.Data = "select * from " + da.GetStyleInfo3(dr, self.Params);
                }
                if (self.Get("filter_dtype").Value == "多少天内消费过的")
                {
                    rest.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields());
                    rest.Data = "select * from " + da.GetStyleInfo4(dr, self.Params);
                }
                // Value names xhao, the sequence field listed first in get_report_fields, and is
                // set whichever branch ran.
                rest.Value = "xhao";
            }
            return rest;
        }
        #endregion
    }
}
