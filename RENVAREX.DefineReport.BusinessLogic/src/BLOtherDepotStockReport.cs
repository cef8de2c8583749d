/*
 * Registers a two-dimensional stock report for other stores and, when it is run, returns the query
 * and a column layout built to match it. The registration method returns the report's filters,
 * powers and the name of its query method, OtherDepotStockQuert, as JSON. That method takes the
 * session's temporary table name and passes it both to the data-access calls that build the result
 * table and to OtherDepotStockFilter. OtherDepotStockFilter reads the size list from that same
 * table, so it turns each size into its own column, followed by a total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using RENVAREX.DefineReport.DataAccess;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("固定报表-其它店铺库存查询")]
    public class BLOtherDepotStockReport : BaseBusiness
    {
        #region 其它店铺库存查询
        /// <summary>
        /// Builds the registration in table mode with store and export powers and serializes it
        /// into entity.Data; it runs no query itself.
        /// </summary>
        [ApiAttr("report.define.otherdepotstock.register", "其它店铺库存查询(二维)")]
        public CloudDataEntity OtherDepotStockReport()
        {
            CloudDataEntity entity = new CloudDataEntity();
            DefineReportRegister obj = new DefineReportRegister();
            obj.report_type = EnumDefineReport.表格模式;
            obj.AddPower(EnumDefinePower.店铺权限);
            obj.AddPower(EnumDefinePower.导出权限);
            // The attribute checkbox defaults to off and the zero-stock checkbox to on; both
            // values are read back later through self.Params.
            obj.AddFilter(
                new DefineReportParam(EnumDefineParam.输入框, "filter_seach", "款式编号/名称/助记码", "", "", null, true),
                 new DefineReportParam(EnumDefineParam.是否选择, "filter_attr", "显示款式属性", "默认", false, null, true),
                 new DefineReportParam(EnumDefineParam.是否选择, "filter_zeronums", "库存为0不显示", "默认", true, null, true)
             );

            // Names the method below that the report runs, so the string must match
            // OtherDepotStockQuert exactly.
            obj.report_query = "OtherDepotStockQuert";

            entity.Data = JsonHelper.ModelToJson(obj);
            return entity;
        }

       /// <summary>
       /// Builds the column layout: fixed columns chosen by filter_attr, then one column per size
       /// read from the temporary table named by getdep, then the total.
       /// </summary>
       public List<CloudFieldEntity> OtherDepotStockFilter(string getdep)
        {
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            
            // Compares against the exact string "True", so any other value, including a different
            // casing, selects the short layout.
            if (self.Params.Get("filter_attr").Value == "True")
            {
                list.AddRange(new CloudFieldEntity[]{
                   new CloudFieldEntity(100001001, "xuhao", "序号", 55),
                   new CloudFieldEntity(100001002, "depot_code", "店铺编号", 80),
                   new CloudFieldEntity(100001003, "depot_name", "店铺名称", 100),
                   new CloudFieldEntity(100001004, "supp_name", "供应商名称", 80),
                   new CloudFieldEntity(100001005, "style_code", "款式编号", 80),
                   new CloudFieldEntity(100001006, "style_name", "款式名称", 100),
                   new CloudFieldEntity(100001026, "helpid", "款式助记码", 80),
                   new CloudFieldEntity(100001007, "style_sex", "款式性别", 60),
                   new CloudFieldEntity(100001008, "style_pitch", "款式定位", 60),
                   new CloudFieldEntity(100001009, "style_patern", "款式风格", 60),
                   new CloudFieldEntity(100001010, "style_year", "款式年份", 60),
                   new CloudFieldEntity(100001011, "style_month", "款式季节", 60),
                   new CloudFieldEntity(100001012, "style_dl", "款式大类", 60),
                   new CloudFieldEntity(100001013, "style_xl", "款式小类", 60),
                   new CloudFieldEntity(100001014, "style_type", "款式类型", 60),
                   new CloudFieldEntity(100001015, "color_code", "颜色编号", 60),
                   new CloudFieldEntity(100001016, "color_name", "颜色名称", 60),
                   new CloudFieldEntity(100001017, "sums", "金额", 60,"","SUM"),
                   new CloudFieldEntity(100001018, "price", "单价", 60,"","AVG"),
               });
            }
            else
            {
                list.AddRange(new CloudFieldEntity[]{
                   new CloudFieldEntity(100001001, "xuhao", "序号", 55),
                   new CloudFieldEntity(100001002, "depot_code", "店铺编号", 80),
                   new CloudFieldEntity(100001003, "depot_name", "店铺名称", 100),
                   new CloudFieldEntity(100001005, "style_code", "款式编号", 80),
                   new CloudFieldEntity(100001006, "style_name", "款式名称", 100),
                   new CloudFieldEntity(100001015, "color_code", "颜色编号", 60),
                   new CloudFieldEntity(100001016, "color_name", "颜色名称", 60),
                   new CloudFieldEntity(100001017, "sums", "金额", 60,"","SUM"),
                   new CloudFieldEntity(100001018, "price", "单价", 60,"","AVG"),
               });
            }

            // For store users with system parameter P1002023 on, the supplier column 100001004 is
            // dropped. Only the long layout has it; in the short layout Find returns null and
            // List.Remove(null) returns false, leaving the list unchanged.
            if (self.UserType == EnumUserType.店铺)
            {
                if (self.SystemParams.GetBoolean("P1002023"))
                {
                    list.Remove(list.Find(j => j.FieldId == 100001004));
                }
            }

            DbArray sizearray;
            using (DbReport report = self.GetDbReport())
            {
                DAOtherDepotStockReport da = new DAOtherDepotStockReport();
                sizearray = da.GetSize(report, self.Params, getdep);
                // Size columns get ids 100000000 + 2000 + i, with size_code as both field name and
                // caption. For example, the third size (i = 2) gets id 100002002.
                for (int i = 0,customid=0; i < sizearray.Count(); i++)
                {
                    customid = 2000 + i;
                    list.Add(new CloudFieldEntity(100000000 + customid, string.Format("{0}", ((List<DbObject>)sizearray)[i].GetString("size_code")), string.Format("{0}", ((List<DbObject>)sizearray)[i].GetString("size_code")), 40, "", "SUM"));
                }

            }
            // The total column is added after all size columns, so it is always the last column.
            list.Add(new CloudFieldEntity(100003001, "nums", "合计", 60, "", "SUM"));
            return list;
        }

        /// <summary>
        /// Runs the report and returns the data table name in Data, the column layout in
        /// MessageInfo, and the key column in Value.
        /// </summary>
        public CloudDataEntity OtherDepotStockQuert()
        {

            using (DbReport report = self.GetDbReport())
            {
                DAOtherDepotStockReport da = new DAOtherDepotStockReport();
                string getdep = self.GetTempTable;
                // Runs against the temporary table before either report table is built, using the
                // same getdep name.
                DbArray dbtable = da.GetGetdpt(report, self.Params, getdep);
                CloudDataEntity entity = new CloudDataEntity();

                if (self.Params.Get("filter_attr").Value == "True")
                {
                    entity.Data = "select * from " + da.GetOtherDepotStockReport1(report, self.Params, getdep);
                }
                else
                {
                    entity.Data = "select * from " + da.GetOtherDepotStockReport2(report, self.Params, getdep);
                }

                // Builds the layout from the same getdep, so the size columns match the sizes in
                // the queried table.
                entity.MessageInfo = JsonHelper.ModelToJson(OtherDepotStockFilter(getdep));
                entity.Value = "xuhao";
                return entity;
            }
        }
        #endregion

    }
}
