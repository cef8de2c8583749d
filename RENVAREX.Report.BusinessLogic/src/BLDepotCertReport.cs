/*
 * Serves the custom store receipt and payment voucher report. GetFields returns a fixed column
 * catalogue as JSON. GetReportData has DADepotCertReport build a single data temp table and
 * returns a FROM clause that aliases it as data_table. There are no joins, so every catalogue
 * expression must name a column of that one table, and no permission flag changes the catalogue.
 */
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;
using System.Collections.Generic;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// Unlike the current-stock report, this class adds no shared depot or style fields, and all of
    /// its columns are defined inline below.
    /// </summary>
    [ApiAttr("自定义报表店铺收/付款凭证")]
    public class BLDepotCertReport : BaseBusiness
    {
        /// <summary>
        /// The list order does not follow id order (3007 comes before 3004, and 3008 before 3005).
        /// Keep ids unique when adding columns, because ids rather than positions identify a
        /// column.
        /// </summary>
        [ApiAttr("report.depotcertreport.fields.get", "获取店铺收/付款凭证自定义报表字段")]
        public CloudDataEntity GetFields()
        {

            CloudDataEntity cdo = new CloudDataEntity();
            var list = new CustomReportFieldsArray();
            var plist = new BLPublicReportFields();
            // Voucher header, date-part, account line, amount and store-attribute columns are
            // defined together. nian, yue, ri and nianyue are separate GROUP columns, so grouping
            // by period needs no date expression here. The two SUM columns, yfsums and yssums,
            // name themselves in the seventh argument, unlike the empty one used for sums in the
            // stock report. m_comment and sub_comment carry different trailing flags from the
            // other GROUP columns.
            list.AddRange(new CustomReportFields[]
            {
               new CustomReportFields(3001, 0, "data_table.code", "单据编号",165,  EnumFieldSummany.GROUP,  "data_table.code",true,true),
               new CustomReportFields(3002, 0, "data_table.depotid", "店铺编号", 165, EnumFieldSummany.GROUP, "data_table.depotid",true,true),
               new CustomReportFields(3003, 0, "data_table.depotname", "店铺名称",100,  EnumFieldSummany.GROUP, "data_table.depotname",true,true),
               new CustomReportFields(3007, 0, "data_table.f_name", "店铺全称",155, EnumFieldSummany.GROUP,  "data_table.f_name",true,true),
               new CustomReportFields(3004, 0, "data_table.d_type", "凭证类型",100, EnumFieldSummany.GROUP, "data_table.d_type",true,true),
               new CustomReportFields(3008, 0, "data_table.set_fktype", "付款方式",80, EnumFieldSummany.GROUP, "data_table.set_fktype",true, true),
               new CustomReportFields(3005, 0, "data_table.set_date", "付款日期",80,  EnumFieldSummany.GROUP, "data_table.set_date",true, true),
               new CustomReportFields(3006, 0, "data_table.m_comment", "单据备注",80,  EnumFieldSummany.GROUP, "data_table.m_comment",true, false),
               new CustomReportFields(3011, 0, "data_table.cr_name", "制单人",65,  EnumFieldSummany.GROUP, "data_table.cr_name",true,true),
               new CustomReportFields(3012, 0, "data_table.cr_date", "制单日期",80, EnumFieldSummany.GROUP, "data_table.cr_date",true, true),
               new CustomReportFields(3013, 0, "data_table.chk_name", "审核人",65,EnumFieldSummany.GROUP,  "data_table.chk_name",true, true),
               new CustomReportFields(3014, 0, "data_table.chk_date", "审核日期",80,EnumFieldSummany.GROUP,  "data_table.chk_date",true,true),
               new CustomReportFields(3015, 0, "data_table.sure_name", "登账人",65, EnumFieldSummany.GROUP, "data_table.sure_name",true, true),
               new CustomReportFields(3016, 0, "data_table.sure_date", "登账日期",80,EnumFieldSummany.GROUP,  "data_table.sure_date",true,true),
               new CustomReportFields(3017, 0, "data_table.nian", "年",40,EnumFieldSummany.GROUP,  "data_table.nian",true,true),
               new CustomReportFields(3018, 0, "data_table.yue", "月",40 ,EnumFieldSummany.GROUP, "data_table.yue",true,true),
               new CustomReportFields(3019, 0, "data_table.ri", "日",40,  EnumFieldSummany.GROUP, "data_table.ri",true ,true),
               new CustomReportFields(3020, 0, "data_table.nianyue", "年月",55, EnumFieldSummany.GROUP, "data_table.nianyue",true ,true),
               new CustomReportFields(3021, 0, "data_table.boxid", "序号",80,  EnumFieldSummany.GROUP, "data_table.boxid",true ,true),
               new CustomReportFields(3022, 0, "data_table.st_km_code", "科目编号",80, EnumFieldSummany.GROUP, "data_table.st_km_code",true ,true),
               new CustomReportFields(3023, 0, "data_table.st_km_name", "科目名称",80, EnumFieldSummany.GROUP, "data_table.st_km_name",true ,true),
               new CustomReportFields(3024, 0, "data_table.st_zy", "摘要",55, EnumFieldSummany.GROUP, "data_table.st_zy",true ,true),
               new CustomReportFields(3025, 0, "data_table.yfsums", "应收/付",55, EnumFieldSummany.SUM, "data_table.yfsums",false,false, true),
               new CustomReportFields(3026, 0, "data_table.yssums", "已收/付",55,EnumFieldSummany.SUM,  "data_table.yssums" , false,false, true),
               new CustomReportFields(3027, 0, "data_table.sub_comment", "备注",60,EnumFieldSummany.GROUP,  "data_table.sub_comment" ,false,false),
               new CustomReportFields(3028, 0, "data_table.st_province", "门店省份",60,EnumFieldSummany.GROUP,  "data_table.st_province" , true ,true),
               new CustomReportFields(3029, 0, "data_table.u_name", "报销人",60,EnumFieldSummany.GROUP,  "data_table.u_name" , true ,true),
               new CustomReportFields(3030, 0, "data_table.merchantid", "结算方编号",100,EnumFieldSummany.GROUP,  "data_table.merchantid" , true ,true),
               new CustomReportFields(3031, 0, "data_table.merchantname", "结算方名称",100,EnumFieldSummany.GROUP,  "data_table.merchantname" , true ,true),
               new CustomReportFields(3032, 0, "data_table.st_sup_area", "督导分区",100,EnumFieldSummany.GROUP,  "data_table.st_sup_area" , true ,true),
               new CustomReportFields(3033, 0, "data_table.st_floor_manager", "楼层经理",100,EnumFieldSummany.GROUP,  "data_table.st_floor_manager" , true ,true)
            });
            // The list is serialized as defined, in declaration order.
            cdo.Data = JsonHelper.ModelToJson(list);
            return cdo;
        }

        /// <summary>
        /// The data-access call creates and fills the temp table itself and returns its name. The
        /// name therefore does not come from GetTempTable in this method, and only that returned
        /// name reaches the FROM clause.
        /// </summary>
        [ApiAttr("report.depotcertreport.data.get", "获取店铺收/付款凭证自定义报表数据")]
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity cdo = new CloudDataEntity();
            using (var db = this.self.GetDbReport())
            {
                var dao_report = new DAPublicReportFields();
                var dao = new DADepotCertReport();
                string tmp_datatable = dao.Insertdata_table(db, self.Params);
                // The clause aliases the table as data_table, matching every expression in
                // GetFields. A trailing space is left so the caller can append further SQL.
                cdo.Data = string.Format(
          @"FROM {0} AS data_table ",
             tmp_datatable);
            }
            return cdo;
        }
    }
}
