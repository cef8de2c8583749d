/*
 * Registers and runs a retail stock-detail report whose columns include one per size name read
 * from the database. GetReport declares the filters and, because the report type is Custom, also
 * embeds the field list up front. Query picks the data query for the chosen display mode and
 * returns it as SQL text along with a freshly built field list. get_report_fields calls
 * GetStockSizeType, which opens its own report connection, so building fields always costs a
 * database query.
 */
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("查询总部库存明细数量")]
    //库存报表
    public class BLRetailOtherStockByMerchantReport : BaseBusiness
    {
        [ApiAttr("report.define.retailotherstockbymerchantreport.get", "查询总部库存明细数量")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister entity = new DefineReportRegister();
            // Custom type with the Filter and States powers. The filters match the other stock
            // report: a style checkbox and a display-mode select defaulting to the first
            // business_condition option.
            entity.report_type = EnumDefineReport.Custom;
            entity.AddPower(EnumDefinePower.Filter);
            entity.AddPower(EnumDefinePower.States);
            entity.AddFilter(
                new DefineReportParam(EnumDefineParam.Checkbox, "filter_dtype", "按款式查询", "查询条件", null, null, true)
               , new DefineReportParam(EnumDefineParam.Select, "business_condition", "显示方式选择", "查询条件", "模糊查询", business_condition(), true)
            );
            // The fields are computed when the report is registered, so the size columns reflect
            // the size groups present at that time.
            entity.AddFields(get_report_fields());

            entity.report_query = "Query";
            result.Data = JsonHelper.ModelToJson(entity);
            return result;
        }

        private List<CloudFieldEntity> get_report_fields()
        {
            var fields = new List<CloudFieldEntity>();

            fields.AddRange(new[]
                            {
                                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "", true, false, 0),
                                new CloudFieldEntity(100002, "depotid", "店铺编号", 70, "", "", true, false, 0),
                                new CloudFieldEntity(100003, "s_name", "店铺名称", 70, "", "", true, false, 0),
                                new CloudFieldEntity(100004, "styleid", "款式编号", 90, "", "", true, false, 0),
                                new CloudFieldEntity(100005, "stylename", "款式名称", 90, "", "", true, false, 0),
                                new CloudFieldEntity(100006, "colorid", "颜色编号", 70, "", "", true, false, 0),
                                new CloudFieldEntity(100007, "colorname", "颜色名称", 70, "", "", true, false, 0)
                            });

            // One column per size-group row follows the fixed seven, with sizename used as both
            // key and caption.
            DbArray array = GetStockSizeType();
            int j = 0;

            foreach (DbObject v in array)
            {
                // j is incremented before use, so ids continue from 100008. For example, two size
                // rows get ids 100008 and 100009.
                j++;
                fields.AddRange(new[]
                                {
                                    new CloudFieldEntity(100007 + j, v.GetString("sizename"),
                                                         v.GetString("sizename"), 50, "", "", true, false, 0)
                                });
            }

            return fields;
        }

        public DbArray get_filter_dtype()
        {
            return new DbArray();
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbReport db = base.self.GetDbReport())
            {
                DARetailOtherStockReport dap = new DARetailOtherStockReport();
                // This default stays in place if business_condition matches neither option below.
                result.Data = "select * from " + dap.GetQuery(db, base.self.Params);

                if (base.self.Params.Get("business_condition").Value == "模糊查询")
                    result.Data = "select * from " + dap.GetQuery(db, base.self.Params);

                // Only the second mode switches to GetQueryByNum; the first mode keeps GetQuery.
                if (base.self.Params.Get("business_condition").Value == "按数量显示")
                    result.Data = "select * from " + dap.GetQueryByNum(db, base.self.Params);

                // get_report_fields opens a second report connection through GetStockSizeType
                // while db is still open, and it re-reads the size groups.
                result.MessageInfo = Cloud.Public.JsonHelper.ModelToJson(get_report_fields());
            }
            return result;
        }

        private DbArray GetStockSizeType()
        {
            // The connection is disposed as soon as the size groups have been returned.
            using (DbReport db = base.self.GetDbReport())
            {
                DARetailOtherStockReport dap = new DARetailOtherStockReport();
                return dap.GetSizeGroup(db, base.self.Params);
            }
        }

        private DbArray business_condition()
        {
            var array = new DbArray();

            array.Add(new DbObject("value", "模糊查询"));
            array.Add(new DbObject("value", "按数量显示"));

            return array;
        }
    }
}
