/*
 * Registers and serves a dynamic report of warehouse stock by style and color, including default
 * and actual storage locations. GetReport declares a single checkbox filter and points the
 * framework at Query. Query returns SQL that numbers rows, a composite key, and the column layout
 * from get_report_fields.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
using System.Collections.Generic;
using System.Linq;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("仓库货位款色报表")]
    public class BLSeatStyColReport:BaseBusiness
    {
        /// <summary>
        /// 获取报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.seat.stycol.get", "注册仓库货位款色报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity ce = new CloudDataEntity();
            DefineReportRegister reg = new DefineReportRegister();
            reg.report_type = EnumDefineReport.动态报表;
            reg.AddPower(EnumDefinePower.条数设置权限);
            reg.AddPower(EnumDefinePower.报表查询权限);
            // The only filter is a checkbox defaulting to false. It is not read here; it reaches
            // the data-access layer through self.Params.
            reg.AddFilter(new DefineReportParam[]
            {
                new DefineReportParam(EnumDefineParam.是否单选, "filter_seatname", "仓位为空显示", "查询条件", false, null, true),
            });
            reg.report_query = "Query";
            ce.Data = JsonHelper.ModelToJson(reg);
            return ce;
        }
        /// <summary>
        /// 动态字段
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields()
        {
            // The field ids run from 100001 to 100012 in display order. The first column,
            // "sys_row_number", is produced by the row_number() expression in Query. Only the
            // three quantity columns carry "SUM" for totals.
            List<CloudFieldEntity> results = new List<CloudFieldEntity>();
            results.AddRange(new CloudFieldEntity[]
            {
                new CloudFieldEntity(100001, "sys_row_number", "序号", 50, "", "", true, false),
                new CloudFieldEntity(100002, "depotid", "仓库编号", 80, "", "", true, false),
                new CloudFieldEntity(100003, "depot_name", "仓库名称", 80, "", "", true, false),
                new CloudFieldEntity(100004, "styleid", "款式编号", 80, "", "", true, false),
                new CloudFieldEntity(100005, "style_name", "款式名称", 130, "", "", true, false),
                new CloudFieldEntity(100006, "colorid", "颜色编号", 80, "", "", true, false),
                new CloudFieldEntity(100007, "color_name", "颜色名称", 80, "", "", true, false),
                new CloudFieldEntity(100008, "k_num", "目前库存数量", 80, "", "SUM", true, false),
                new CloudFieldEntity(100009, "defseat_name", "默认仓位", 80, "", "", true, false),
                new CloudFieldEntity(100010, "defseatnums", "默认仓位数量", 80, "", "SUM", true, false),
                new CloudFieldEntity(100011, "seat_name", "仓位", 80, "", "", true, false),
                new CloudFieldEntity(100012, "seatnums", "存放数量", 80, "", "SUM", true, false),
            });
            return results;
        }
        /// <summary>
        /// 动态数据源
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            CloudDataEntity ce = new CloudDataEntity();
            using (DbReport dbReport = self.GetDbReport())
            {
                DASeatStyColReport da = new DASeatStyColReport();
                // The row numbering orders by depotid, styleid, colorid, the same three columns
                // declared as the key below. This keeps the serial numbers in the same grouping
                // order as the key.
                ce.Data = "select row_number() over(order by depotid,styleid,colorid) as sys_row_number,* from " + da.GetSeatStyColSub(dbReport, self.Params);
                //这个字段确定是哪一个字段，不让框架自动判断
                ce.Value = "depotid,styleid,colorid";
                //动态字段
                ce.MessageInfo = JsonHelper.ModelToJson(get_report_fields());
            }
            return ce;
        }
    }
}
