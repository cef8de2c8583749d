/*
 * Registers and runs a VIP member alert report. GetReportParams declares a query-type dropdown
 * with three fixed options and an integer threshold, and names Query as the runner. Query passes
 * the chosen type and threshold to DAVIPTipsReport, which builds a table of member rows, and
 * returns a numbered select over it together with a fixed column layout. The data layer decides
 * which members land in the table from the type string, so the option texts here are the exact
 * values it receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("VIP信息提示 报表")]
    public class BLVIPTipsReport : BaseBusiness
    {
        /// <summary>
        /// 获取报表查询参数
        /// 根据接口编码获取这个接口所能查询的报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.newcustomer.viptips.query", "VIP信息提示")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister reg_entity = new DefineReportRegister();
            reg_entity.report_type = EnumDefineReport.表格型报表;
            // Only account users get a power entry, and here it is 联盟总部 rather than the 联盟区域 that
            // the price and return-rate reports add.
            if (self.Params.UserType == EnumUserType.账户)
            {
                reg_entity.AddPower(EnumDefinePower.联盟总部);
            }
            reg_entity.AddFilter
                (
                    new DefineReportParam(EnumDefineParam.下拉单选, "filter_dtype", "查询类型", "查询类型", "", get_filter_dtype(), true),
                    new DefineReportParam(EnumDefineParam.文本整数, "filter_value", "查询阈值", "查询阈值", 1000, null, true)
                );
            reg_entity.report_query = "Query";

            result.Data = JsonHelper.ModelToJson(reg_entity);

            return result;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbReport db = self.GetDbReport())
            {
                String tb;
                DAVIPTipsReport da = new DAVIPTipsReport();
                // The type is passed as raw text and the threshold through ToInt32, alongside the
                // full parameter set.
                tb = da.QueryReport(db, self.Params, self.Get("filter_dtype").Value, self.Get("filter_value").ToInt32());

                // The caller receives a select over the built table rather than data, and "xuhao"
                // (numbered here, not in the data-access SQL) is given as the row key.
                result.Data = "select ROW_NUMBER()OVER(ORDER BY vipcode) AS xuhao,* from " + tb;
                // The layout is fixed, and its xuhao entry matches the column numbered in the
                // select above.
                result.MessageInfo = JsonHelper.ModelToJson(get_report_fields(db, tb));
                result.Value = "xuhao";
            }

            return result;
        }

        /// <summary>
        /// 获取报表-字段参数
        /// </summary>
        /// <param name="tbname"></param>
        /// <returns></returns>
        List<CloudFieldEntity> get_report_fields(DbFactory db, String tbname)
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // Only xuhao (合计) and lastbuydate and mobtel (COUNT) carry a value in the sixth
            // argument; the other columns leave it empty.
            fields.AddRange(new CloudFieldEntity[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","合计",true,false,0),
                new CloudFieldEntity(100002,"lastbuydate","最后消费日期",100,"","COUNT",true,false,0),
                new CloudFieldEntity(100002,"mobtel","手机号",100,"","COUNT",true,false,0),
                new CloudFieldEntity(100003,"vipcode","会员编号",100,"","",true,false,0),
                new CloudFieldEntity(100003,"cardcode","卡号",100,"","",true,false,0),
                new CloudFieldEntity(100003,"cardtype","卡类型",100,"","",true,false,0),
                new CloudFieldEntity(100003,"name","姓名",100,"","",true,false,0),
                new CloudFieldEntity(100003,"st_sex","性别",80,"","",true,false,0),
                new CloudFieldEntity(100003,"centum","积分",80,"","",true,false,0),
                new CloudFieldEntity(100003,"balance","储值",80,"","",true,false,0),
                new CloudFieldEntity(100003,"st_birthday","生日",100,"","",true,false,0)
            });
            return fields;
        }

        /// <summary>
        /// 获取查询类型
        /// </summary>
        /// <returns></returns>
        DbArray get_filter_dtype()
        {
            // The option texts reach the data layer unchanged as the query type, so renaming one
            // changes what Query passes on.
            DbArray arry = new DbArray();
            arry.Add(new DbObject("value", "超积分顾客"));
            arry.Add(new DbObject("value", "临近生日顾客"));
            arry.Add(new DbObject("value", "未消费顾客"));
            return arry;
        }
    }
}
