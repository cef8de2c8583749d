/*
 * Builds a store-by-day sales report whose columns depend on the data. GetReport registers date,
 * amount-type and hide-no-sales filters and names Query as the runner. Query has DADtpMonthRetail
 * build a main table, reads from it a list of rows carrying xuhao and depotname (QueryLt), and
 * stops with an error if that list is empty. Otherwise it returns a pivot query from QueryDatacd
 * and a layout with a quantity column and an amount column for each row. The amount type chosen in
 * filter_dtype decides whether the amount columns belong to the js or the sx family.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("店铺月销售报表")]
    public class BLDtpMonthRetail : BaseBusiness
    {
        /// <summary>
        /// 店铺月销售报表 报表参数
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.newcustom.dtpmonthretail.repot", "店铺月销售报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister reg_entity = new DefineReportRegister();
            // This report is registered as 销售计算报表 and always adds both headquarters powers,
            // whatever the user type.
            reg_entity.report_type = EnumDefineReport.销售计算报表;
            reg_entity.AddPower(EnumDefinePower.联盟总部);
            reg_entity.AddPower(EnumDefinePower.结算方总部);
            reg_entity.AddFilter
                (
                    new DefineReportParam(EnumDefineParam.文本时间, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                    new DefineReportParam(EnumDefineParam.文本时间, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true),
                    new DefineReportParam(EnumDefineParam.下拉单选, "filter_dtype", "金额取值", "金额取值", "结算金额", get_filter_dtype(), true),
                    new DefineReportParam(EnumDefineParam.文本是非, "filter_by1", "不显示无销售的店铺", "默认", true, null, true)
                );
            reg_entity.report_query = "Query";

            result.Data = JsonHelper.ModelToJson(reg_entity);

            return result;
        }
        /// <summary>
        /// 取值方式
        /// </summary>
        /// <returns></returns>
        DbArray get_filter_dtype()
        {
            DbArray arry = new DbArray();
            arry.Add(new DbObject("value", "结算金额"));
            arry.Add(new DbObject("value", "实销金额"));

            return arry;
        }
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbReport db = self.GetDbReport())
            {
                String tb;
                DADtpMonthRetail da = new DADtpMonthRetail();
                // QueryDataMain builds the main table from all parameters, and its name is then
                // passed to both later data calls.
                tb = da.QueryDataMain(db, self.Params);              
                DbArray dbarry = da.QueryLt(db, tb);
                // An empty row list ends the request with a ResultException carrying 没有数据！ instead
                // of returning an empty layout.
                if (dbarry.Count > 0)
                {
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields(dbarry));
                    // The pivot SQL is wrapped as a derived table aliased tb so the caller can
                    // select * from it. It receives the same rows the column layout is built from.
                    result.Data = "select * from " + da.QueryDatacd(db, tb, dbarry, self.Params) + " as tb";
                    result.Value = "xuhao";
                }
                else
                {
                    throw new ResultException("没有数据！");
                }
            }

            return result;
        }
        List<CloudFieldEntity> get_report_fields(DbArray arry)
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            //默认列
            String Type = self.Get("filter_dtype").Value;
            fields.AddRange(new CloudFieldEntity[]
            {
                new CloudFieldEntity(100001,"suredate","日期",80,"","",true,false,0),
                new CloudFieldEntity(100002,"weekdate","星期",80,"","",true,false,0)
            });
            if (Type == "结算金额")
            {
                // Each row adds two columns with its depotname as the fifth argument: d+xuhao for
                // quantity and js+xuhao for settlement amount. For example, a row with xuhao 3
                // gives d3 and js3.
                foreach (DbObject depot in arry)
                {
                    fields.AddRange
                    (
                        new CloudFieldEntity[]
                        {
                            new CloudFieldEntity(1,"d" + depot.GetString("xuhao"),"数量",80, depot.GetString("depotname"),"",true,false,0),
                            new CloudFieldEntity(1,"js" + depot.GetString("xuhao"),"结算金额",80,depot.GetString("depotname"),"",true,false,0)
                        }
                    );
                }
                // Totals follow the per-row columns, so two rows with xuhao 1 and 2 give the order
                // suredate, weekdate, d1, js1, d2, js2, num, jsnums, comment.
                fields.AddRange(new CloudFieldEntity[]
                {
                    new CloudFieldEntity(100014,"num","数量",80,"合计","",true,false,0),
                    new CloudFieldEntity(100015,"jsnums","结算金额",80,"合计","",true,false,0)
                });
            }
            if (Type == "实销金额")
            {
                // This branch builds the same layout as the settlement branch but uses sx-prefixed
                // amount columns and an sxnums total; both branches share num.
                foreach (DbObject depot in arry)
                {
                    fields.AddRange
                   (
                       new CloudFieldEntity[]
                       {
                            new CloudFieldEntity(1,"d" + depot.GetString("xuhao"),"数量",80, depot.GetString("depotname"),"",true,false,0),
                            new CloudFieldEntity(1,"sx" + depot.GetString("xuhao"),"实销金额",80, depot.GetString("depotname"),"",true,false,0)
                       }
                   );
                }
                fields.AddRange(new CloudFieldEntity[]
                {
                    new CloudFieldEntity(100014,"num","数量",80,"合计","",true,false,0),
                    new CloudFieldEntity(100015,"sxnums","实销金额",80,"合计","",true,false,0)
                });
            }
            // The comment column is appended last, whichever branch ran.
            fields.AddRange(new CloudFieldEntity[]
            {
                new CloudFieldEntity(100009,"comment","备注",80,"","",true,false,0)
            });

            return fields;
        }
    }
}
