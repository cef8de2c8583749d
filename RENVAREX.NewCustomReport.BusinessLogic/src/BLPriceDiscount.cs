/*
 * Registers a lowest-discount report and, when queried, returns SQL text together with its column
 * layout and sort field. GetReport adds only a date-range type, query and export powers, and the
 * name of the results method; it adds no filters or columns. Query takes its row source from
 * DAPriceDiscount.QueryInfo, attaches the fixed columns from get_report_fields, and names
 * system_xuhao as the sort field.
 */
using System.Collections.Generic;
using System.Linq;

using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    /// <summary>
    /// 最低折扣报表
    /// </summary>
    [ApiAttr("最低折扣报表")]
    public class BLPriceDiscount : BaseBusiness
    {
        /// <summary>
        /// 最低折扣报表
        /// </summary>
        [ApiAttr("report.newcustom.pricechangestytj.get", "最低折扣报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            //报表登记单数据集
            DefineReportRegister register = new DefineReportRegister(); //报表登记单
            register.report_type = EnumDefineReport.begdate_enddate;
            // Both powers are added for every account type.
            register.AddPower(EnumDefinePower.查询);
            register.AddPower(EnumDefinePower.导出);
            register.report_query = "Query";        //结果集绑定interface api
            result.Data = JsonHelper.ModelToJson(register);
            return result;
        }

        /// <summary>
        /// 定义字段
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // The sixth argument differs here: "合计" on the number column and "COUNT" on 单号. The
            // price columns 原价, 现价, 折扣 and 结算价 are listed side by side, leaving that argument
            // empty.
            fields.AddRange(
                    new CloudFieldEntity[] {
                    new CloudFieldEntity(100001, "system_xuhao", "序号", 55,"", "合计", true, false, 0),
                    new CloudFieldEntity(100002, "code", "单号", 160,"", "COUNT", true, false, 0),
                    new CloudFieldEntity(100003, "set_text", "说明", 100, "", "", true, false, 0),
                    new CloudFieldEntity(100004, "set_date", "调价时间", 90, "", "", true, false, 0),
                    new CloudFieldEntity(100005, "begdate", "生效时间", 90, "", "", true, false, 0),
                    new CloudFieldEntity(100006, "enddate", "失效时间", 90, "", "", true, false, 0),
                    new CloudFieldEntity(100007, "depotid", "店铺编号", 90, "", "", true, false, 0),
                    new CloudFieldEntity(100008, "depot_name", "店铺名称", 120, "", "", true, false, 0),
                    new CloudFieldEntity(100009, "styleid", "款式编号", 100, "", "", true, false, 0),
                    new CloudFieldEntity(100010, "style_name", "款式名称", 100, "", "", true, false, 0),
                    new CloudFieldEntity(100011, "colorid", "颜色编号", 100, "", "", true, false, 0),
                    new CloudFieldEntity(100012, "colorname", "颜色名称", 100, "", "", true, false, 0),
                    new CloudFieldEntity(100013, "j_price", "原价", 77, "", "", true, false, 0),
                    new CloudFieldEntity(100014, "x_price", "现价" ,77, "","",true, false,0),
                    new CloudFieldEntity(100015, "discount", "折扣", 66, "", "", true, false, 0),
                    new CloudFieldEntity(100016, "s_price", "结算价",77,"", "",true, false,0)
                });
            return fields;
        }

        /// <summary>
        /// 查询报表
        /// </summary>
        /// <returns>返回报表数据集</returns>
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbReport report = self.GetDbReport())
            {
                DAPriceDiscount da = new DAPriceDiscount();
                // No ORDER BY is added here, so row order is left to the sort field below. The
                // QueryInfo text is appended directly after FROM and must be usable as a complete
                // table source.
                result.Data = "select * from " + da.QueryInfo(report, self.Params);
                result.MessageInfo = JsonHelper.ModelToJson(get_report_fields());  //绑定数据列，提供给调用方显示（MessageInfo,apitest工具单独读取此字段）
                // The query returns no xuhao of its own, so the rows QueryInfo produces must
                // include system_xuhao for this sort to apply.
                result.Value = "system_xuhao";      //排序字段
            }
            return result;
        }
    }
}
