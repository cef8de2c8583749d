/*
 * Defines one custom report whose rows come from a temporary data table joined to a style table
 * and a depot table. RegisterReport returns the column definitions built by GetFields, together
 * with a register object that lists four pricing powers and names GetReportData as the query
 * method. GetReportData fills three temporary tables from the request parameters and returns only
 * the FROM clause with its joins. The two halves are tied by aliases: each column expression
 * written here starts with data_table., and that must match the alias used in the FROM clause.
 */
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
        [ApiAttr("自定义报表装箱单")]
    public class BLTmboxReport : BaseBusiness
    {
        /// <summary>
        /// Registration entry point. The response packs two JSON payloads into one entity: Data
        /// holds the full column list from GetFields, and MessageInfo holds the register settings.
        /// A caller that reads only one of them gets half the definition.
        /// </summary>
        [ApiAttr("report.custom.tmbox.data.register", "注册装箱单自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            CloudDataEntity CloudData = new CloudDataEntity();
            DefineReportRegister Register = new DefineReportRegister();
            // The four pricing power values are added one at a time and are serialized with the
            // register into MessageInfo.
            Register.AddPower(EnumDefinePower.NoPriced);
            Register.AddPower(EnumDefinePower.BalancePriced);
            Register.AddPower(EnumDefinePower.SaleCostPriced);
            Register.AddPower(EnumDefinePower.ReceivePriced);
            // report_query holds the name of the method in this class that builds the query text.
            // If GetReportData is renamed without changing this string, the register names a
            // method that no longer exists here.
            Register.report_query = "GetReportData";
            // GetFields runs during registration, so the field list follows the byviewcost flag of
            // the current request.
            CloudData.Data = JsonHelper.ModelToJson(GetFields());
            CloudData.MessageInfo = JsonHelper.ModelToJson(Register);
            return CloudData;
        }

        /// <summary>
        /// Builds the ordered column list: fixed columns with ids 3001 to 3028, then the shared
        /// depot and style fields, then two groups of area and level columns starting at 999005 and
        /// at 99999001. Ids must stay distinct because several labels repeat; for example, the
        /// store area label appears on both getdepotst_area and setdepotst_area, and only the id
        /// and the column tell them apart.
        /// </summary>
        public CustomReportFieldsArray GetFields()
        {
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            BLPublicReportFields publicBL = new BLPublicReportFields();//实例化公共方法
            // Reads the request's parameter object. GetBoolean looks up each flag by key, and
            // byviewcost is later passed to GetStyleFields to shape the shared style columns.
            DbObject getParams = this.self.GetDbObject;
            bool byviewcost = getParams.GetBoolean("byviewcost");//是否能看成本
            bool byviewprice = getParams.GetBoolean("byviewprice");//是否能看吊牌价
            // Most columns use Last summary, repeat their own expression as the second expression,
            // and pass two true flags. The size column differs: its second expression is
            // MAX(data_table.size_showorder). The three quantity and amount columns also differ:
            // they use Sum, an empty second expression, and the flags false, false, true.
            fields.AddRange(new CustomReportFields[] {
            new CustomReportFields(3001, 0, "data_table.code", " 装箱单号", 165, EnumFieldSummany.Last, "data_table.code", true, true),
            new CustomReportFields(3002, 0, "data_table.bill", "装箱流水号", 165, EnumFieldSummany.Last, "data_table.bill", true, true),
            new CustomReportFields(3004, 0, "data_table.sellbox", "箱号", 55, EnumFieldSummany.Last, "data_table.sellbox", true, true),
            new CustomReportFields(3007, 0, "data_table.bill_commment", "单据备注", 119, EnumFieldSummany.Last, "data_table.bill_commment", true, true),
            new CustomReportFields(3008, 0, "data_table.cr_name", "制单人", 70, EnumFieldSummany.Last, "data_table.cr_name", true, true),
            new CustomReportFields(3009, 0, "data_table.cr_date", "制单日期", 80, EnumFieldSummany.Last, "data_table.cr_date", true, true),
            new CustomReportFields(3010, 0, "data_table.chk_name", "审核人", 70, EnumFieldSummany.Last, "data_table.chk_name", true, true),
            new CustomReportFields(3011, 0, "data_table.chk_date", "审核日期", 80, EnumFieldSummany.Last, "data_table.chk_date", true, true),
            new CustomReportFields(3012, 0, "data_table.sure_name", "登账人", 70, EnumFieldSummany.Last, "data_table.sure_name", true, true),
            new CustomReportFields(3013, 0, "data_table.sure_date", "登账日期", 80, EnumFieldSummany.Last, "data_table.sure_date", true, true),
            new CustomReportFields(3014, 0, "data_table.clothingid", "款号", 80, EnumFieldSummany.Last, "data_table.clothingid", true, true),
            new CustomReportFields(3015, 0, "data_table.styleid", "款式编码", 80, EnumFieldSummany.Last, "data_table.styleid", true, true),
            new CustomReportFields(3016, 0, "data_table.style_name", "款式名称", 80, EnumFieldSummany.Last, "data_table.style_name", true, true),
            new CustomReportFields(3017, 0, "data_table.style_help", "款式助记码", 90, EnumFieldSummany.Last, "data_table.style_help", true, true),
            new CustomReportFields(3018, 0, "data_table.colorid", "颜色编号", 80, EnumFieldSummany.Last, "data_table.colorid", true, true),
            new CustomReportFields(3019, 0, "data_table.colorname", "颜色名称", 80, EnumFieldSummany.Last, "data_table.colorname", true, true),
            new CustomReportFields(3020, 0, "data_table.sizeid", "款式尺码", 80, EnumFieldSummany.Last, "MAX(data_table.size_showorder)", true, true),
            new CustomReportFields(3021, 0, "data_table.nums", "数量", 80, EnumFieldSummany.Sum, "", false, false, true),
            new CustomReportFields(3027, 0, "data_table.st_xpsums", "款式现价金额", 100, EnumFieldSummany.Sum, "", false, false, true),
            new CustomReportFields(3028, 0, "data_table.st_jpsums", "款式原价金额", 100, EnumFieldSummany.Sum, "", false, false, true) });
            // The shared fields are appended in a fixed order: depot, style (depending on
            // byviewcost), a second depot group, and a second style group driven by the user type
            // and system parameters.
            fields.AddRange(publicBL.GetDepotFields());
            fields.AddRange(publicBL.GetStyleFields(byviewcost));//款式公共自定义字段
            fields.AddRange(publicBL.GetDepotFields2());
            fields.AddRange(publicBL.GetStyleFields2(self.UserType, self.SystemParams));
            // The eight single-element arrays from 999005 to 999017 each add one area, level or
            // commissioner column that reads a getdepotst_ or getst_ prefixed column of
            // data_table. Ids 999010 to 999014 are not used in this list.
            fields.AddRange(new CustomReportFields[] { new CustomReportFields(999005, 0, "data_table.getdepotst_area", "店铺地区", 100, EnumFieldSummany.Last, "data_table.getdepotst_area", true, true) });
            fields.AddRange(new CustomReportFields[] { new CustomReportFields(999006, 0, "data_table.getdepotst_level", "店铺等级", 100, EnumFieldSummany.Last, "data_table.getdepotst_level", true, true) });
            fields.AddRange(new CustomReportFields[] { new CustomReportFields(999007, 0, "data_table.getst_depotclassify", "店铺分级", 100, EnumFieldSummany.Last, "data_table.getst_depotclassify", true, true) });
            fields.AddRange(new CustomReportFields[] { new CustomReportFields(999008, 0, "data_table.getst_depotarea", "店铺分区", 100, EnumFieldSummany.Last, "data_table.getst_depotarea", true, true) });
            fields.AddRange(new CustomReportFields[] { new CustomReportFields(999009, 0, "data_table.getst_commissioner", "专员分区", 100, EnumFieldSummany.Last, "data_table.getst_commissioner", true, true) });
            fields.AddRange(new CustomReportFields[] { new CustomReportFields(999015, 0, "data_table.getst_mchclassfy", "结算方分级", 100, EnumFieldSummany.Last, "data_table.getst_mchclassfy", true, true) });
            fields.AddRange(new CustomReportFields[] { new CustomReportFields(999016, 0, "data_table.getst_mcharea", "结算方分区", 100, EnumFieldSummany.Last, "data_table.getst_mcharea", true, true) });
            fields.AddRange(new CustomReportFields[] { new CustomReportFields(999017, 0, "data_table.getst_mchcommissioner", "结算方专员", 100, EnumFieldSummany.Last, "data_table.getst_mchcommissioner", true, true) });
            // This last group adds the setdepotst_ and setst_ counterparts of the columns above.
            // It also adds business type, document references, ship-from and receive-to depots and
            // the packer, under ids 99999001 to 99999023.
            fields.AddRange(new CustomReportFields[] {
            new CustomReportFields(99999001, 0, "data_table.style_comment", "单据款式备注", 120, EnumFieldSummany.Last, "data_table.style_comment", true, true),
            new CustomReportFields(99999002, 0, "data_table.getst_sup_area", "店铺督导分区", 120, EnumFieldSummany.Last, "data_table.getst_sup_area", true, true),
            new CustomReportFields(99999003, 0, "data_table.setdepotst_area", "店铺地区", 100, EnumFieldSummany.Last, "data_table.setdepotst_area", true, true),
            new CustomReportFields(99999004, 0, "data_table.setdepotst_level", "店铺等级", 100, EnumFieldSummany.Last, "data_table.setdepotst_level", true, true),
            new CustomReportFields(99999005, 0, "data_table.setst_depotclassify", "店铺分级", 100, EnumFieldSummany.Last, "data_table.setst_depotclassify", true, true),
            new CustomReportFields(99999006, 0, "data_table.setst_depotarea", "店铺分区", 100, EnumFieldSummany.Last, "data_table.setst_depotarea", true, true),
            new CustomReportFields(99999007, 0, "data_table.setst_commissioner", "专员分区", 100, EnumFieldSummany.Last, "data_table.setst_commissioner", true, true),
            new CustomReportFields(99999008, 0, "data_table.setst_mchclassfy", "结算方分级", 100, EnumFieldSummany.Last, "data_table.setst_mchclassfy", true, true),
            new CustomReportFields(99999009, 0, "data_table.setst_mcharea", "结算方分区", 100, EnumFieldSummany.Last, "data_table.setst_mcharea", true, true),
            new CustomReportFields(99999010, 0, "data_table.setst_mchcommissioner", "结算方专员", 100, EnumFieldSummany.Last, "data_table.setst_mchcommissioner", true, true),
            new CustomReportFields(99999011, 0, "data_table.setst_sup_area", "店铺督导分区", 120, EnumFieldSummany.Last, "data_table.setst_sup_area", true, true),
            new CustomReportFields(99999012, 0, "data_table.m_type", "业务类型", 90, EnumFieldSummany.Last, "data_table.m_type", true, true),
            new CustomReportFields(99999013, 0, "data_table.type_code", "业务单据编号", 165, EnumFieldSummany.Last, "data_table.type_code", true, true),
            new CustomReportFields(99999014, 0, "data_table.type_bill", "业务流水单号", 165, EnumFieldSummany.Last, "data_table.type_bill", true, true),
            new CustomReportFields(99999015, 0, "data_table.setdepotid", "发货地编号", 88, EnumFieldSummany.Last, "data_table.setdepotid", true, true),
            new CustomReportFields(99999016, 0, "data_table.setdepot_name", "发货地名称", 88, EnumFieldSummany.Last, "data_table.setdepot_name", true, true),
            new CustomReportFields(99999017, 0, "data_table.depotid", "收货地编号", 88, EnumFieldSummany.Last, "data_table.depotid", true, true),
            new CustomReportFields(99999018, 0, "data_table.depot_name", "收货地名称", 88, EnumFieldSummany.Last, "data_table.depot_name", true, true),
            new CustomReportFields(99999019, 0, "data_table.type_comment", "业务备注", 88, EnumFieldSummany.Last, "data_table.type_comment", true, true),
            new CustomReportFields(99999020, 0, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.Last, "data_table.oldclothing", true, true),
            new CustomReportFields(99999021, 0, "data_table.exp_set_date", "物流发货确认时间", 88, EnumFieldSummany.Last, "data_table.exp_set_date", true, true),
            new CustomReportFields(99999022, 0, "data_table.exp_set_name", "物流发货确认人", 120, EnumFieldSummany.Last, "data_table.exp_set_name", true, true),
            new CustomReportFields(99999023, 0, "data_table.tm_cr_name", "装箱人", 70, EnumFieldSummany.Last, "data_table.tm_cr_name", true, true)
            });
            return fields;
        }


        /// <summary>
        /// Fills the temporary tables for the report and returns the FROM clause as text in Data;
        /// no column list is built in this method.
        /// </summary>
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity CloudData = new CloudDataEntity();
            // The DbReport is opened for the three inserts and disposed before the FROM text is
            // returned. Only the temporary table names carry over into the returned string.
            using (DbReport dbReport = self.GetDbReport())
            {
                DAPublicReportFields publicDA = new DAPublicReportFields();//实例化临时表
                DATmboxReport TmboxDA = new DATmboxReport();
                //装箱单
                string style_info = self.GetTempTable + "STYLE";
                // All three tables are filled from the same self.Params, on the same DbReport.
                publicDA.Insertbase_style(dbReport, style_info, self.Params);
                string merc_one = self.GetTempTable + "MERCO";
                publicDA.Insertbase_merc_one(dbReport, merc_one, self.Params);
                string tmbox_table = self.GetTempTable + "DATA";
                // The main row table is filled last, by the report-specific data access class
                // rather than the shared one.
                TmboxDA.Insertdata_table1(dbReport, tmbox_table, self.Params);
                #region 查询语句
                // The inner joins drop any data_table row whose style_id has no match in the style
                // table, or whose depot_id has no match in the depot table. The aliases
                // data_table, base_style and base_merc_one must stay as written, because the
                // column expressions registered in GetFields are written against the data_table
                // alias.
                CloudData.Data = string.Format(@"FROM {0} AS data_table 
                  inner join {1} AS base_style on data_table.style_id=base_style.id 
                  inner join {2} AS base_merc_one on base_merc_one.id=data_table.depot_id", tmbox_table, style_info, merc_one);
                #endregion
            }
            // Only Data is set on the returned entity, unlike RegisterReport, which sets both Data
            // and MessageInfo.
            return CloudData;
        }
    }
}
