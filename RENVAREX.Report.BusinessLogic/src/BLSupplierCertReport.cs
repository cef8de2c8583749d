/*
 * Supplies a supplier voucher custom report through two API entries. GetFields returns the column
 * list as JSON in Data. GetReportData asks DASupplierCertReport for the data table and returns a
 * FROM clause that aliases it as data_table, the prefix every column expression uses.
 */
using System.Collections.Generic;
using Cloud.Public.Entity;
using Cloud.Public;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    [ApiAttr("自定义报表供应商凭证")]
    public class BLSupplierCertReport : BaseBusiness
    {
        /// <summary>
        /// This class has no registration method, unlike BLShopArchivesReport; the field list is
        /// its own API entry and is serialized here instead of being returned as an object.
        /// </summary>
        [ApiAttr("report.suppliercertreport.fields.get", "获取供应商凭证自定义报表字段")]
        public CloudDataEntity GetFields()
        {
            CloudDataEntity result = new CloudDataEntity();
            CustomReportFieldsArray field_array = new CustomReportFieldsArray();
            var methodClass = new BLPublicReportFields();

            // Ids 3007 to 3010 are not used, and subject name and summary use 3023 and 3024.
            // Any code that looks up a column by its id will find one match. The payable and
            // paid columns, 3025 and 3026, are the only summed columns. The
            // document and line remarks, 3006 and 3027, are the only columns that pass false for
            // all three flags.
            field_array.AddRange(new CustomReportFields[]{   
               new CustomReportFields(3001,0,"data_table.code", "单据编号",165, EnumFieldSummany.none, "data_table.code",true, true, false),
               new CustomReportFields(3002,0,"data_table.supplierid", "供应商编号",165, EnumFieldSummany.none, "data_table.supplierid",true, true, false),
               new CustomReportFields(3003,0,"data_table.suppliername", "供应商名称",100, EnumFieldSummany.none, "data_table.suppliername",true, true, false),             
               new CustomReportFields(3004,0,"data_table.set_fktype", "付款方式",80, EnumFieldSummany.none, "data_table.set_fktype",true, true, false),
               new CustomReportFields(3005,0,"data_table.set_date", "付款日期",80, EnumFieldSummany.none, "data_table.set_date",true, true, false),
               new CustomReportFields(3006,0,"data_table.m_comment", "单据备注",80, EnumFieldSummany.none, "data_table.m_comment",false, false, false),               
               new CustomReportFields(3011,0,"data_table.cr_name", "制单人",70, EnumFieldSummany.none, "data_table.cr_name",true, true, false),
               new CustomReportFields(3012,0,"data_table.cr_date", "制单日期",80, EnumFieldSummany.none, "data_table.cr_date",true, true, false),
               new CustomReportFields(3013,0,"data_table.chk_name", "审核人",70, EnumFieldSummany.none, "data_table.chk_name",true, true, false),
               new CustomReportFields(3014,0,"data_table.chk_date", "审核日期",80, EnumFieldSummany.none, "data_table.chk_date",true, true, false),
               new CustomReportFields(3015,0,"data_table.sure_name", "登账人",70, EnumFieldSummany.none, "data_table.sure_name",true, true, false),
               new CustomReportFields(3016,0,"data_table.sure_date", "登账日期",80, EnumFieldSummany.none, "data_table.sure_date",true, true, false),
               new CustomReportFields(3017,0,"data_table.nian", "年",40, EnumFieldSummany.none, "data_table.nian",true, true, false),
               new CustomReportFields(3018,0,"data_table.yue", "月",40, EnumFieldSummany.none, "data_table.yue",true, true, false),
               new CustomReportFields(3019,0,"data_table.ri", "日",40, EnumFieldSummany.none, "data_table.ri",true, true, false),
               new CustomReportFields(3020,0,"data_table.nianyue", "年月",55, EnumFieldSummany.none, "data_table.nianyue",true, true, false),
               new CustomReportFields(3021,0,"data_table.boxid", "序号",80, EnumFieldSummany.none, "data_table.boxid",true, true, false),
               new CustomReportFields(3022,0,"data_table.st_km_code", "科目编号",80, EnumFieldSummany.none, "data_table.st_km_code",true, true, false),
               new CustomReportFields(3023,0,"data_table.st_km_name", "科目名称",80, EnumFieldSummany.none, "data_table.st_km_name",true, true, false),
               new CustomReportFields(3024,0,"data_table.st_zy", "摘要",55, EnumFieldSummany.none, "data_table.st_zy",true, true, false),
               new CustomReportFields(3025,0,"data_table.yfsums", "应付",55, EnumFieldSummany.sum, "data_table.yfsums",false, false, true),
               new CustomReportFields(3026,0,"data_table.yssums", "已付",55, EnumFieldSummany.sum, "data_table.yssums",false, false, true),
            new CustomReportFields(3027,0,"data_table.sub_comment" ,"备注",60, EnumFieldSummany.none, "data_table.sub_comment",false, false, false)
               
            });
            // Only Data is set on the result; MessageInfo keeps whatever a new CloudDataEntity
            // holds.
            result.Data = JsonHelper.ModelToJson<CustomReportFieldsArray>(field_array);
            return result;

        }


        /// <summary>
        /// Returns a FROM clause rather than rows; the alias data_table must stay in step with the
        /// data_table. prefix on every expression in GetFields.
        /// </summary>
        [ApiAttr("report.suppliercertreport.data.get", "获取供应商凭证自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity result = new CloudDataEntity();
            // db is disposed when the block ends, after the table name has been obtained, so the
            // returned text holds only that name.
            using (DbReport db = self.GetDbReport())
            {
                DAPublicReportFields methodClass = new DAPublicReportFields();
                DASupplierCertReport da = new DASupplierCertReport();

                // Unlike BLShopArchivesReport, this method builds no table name: Insertdata_table
                // gets only db and self.Params, and the name it returns is used as given.
                string dataTable = da.Insertdata_table(db,self.Params);
                // The clause ends with one space after the alias and no line break, unlike the
                // shop archives clause. For a returned name of T9, Data is "FROM T9 AS data_table
                // ".
                result.Data =  string.Format("FROM {0} AS data_table ",dataTable);
            }
            return result;
        }

    }
}
