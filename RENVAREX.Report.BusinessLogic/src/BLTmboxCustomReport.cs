/*
 * Registers a custom packing-list report and builds the table part of its data query.
 * RegisterReport returns the report's field definitions from GetFields, together with the
 * permissions it declares and the name of the query method. GetReportData turns each requested
 * field into a column and source-table pair, using ReturnTableName, which looks the field up in
 * GetFields and maps its form type through GetTableNanmeByTableType. DATmboxCustomReport then
 * fills temporary tables: the two id tables first, because every later fill takes one or both of
 * their names, and then one table per source the request needs. The method returns FROM and JOIN
 * text over those temporary tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;
using RENVAREX.Report.DataAccess;

namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 自定义报表-装箱单
    /// </summary>
    [ApiAttr("自定义报表装箱单2.0")]
    public class BLTmboxCustomReport : BaseBusiness
    {
        /// <summary>
        /// The numeric value is each field's form type in GetFields. Converted to a decimal string,
        /// it is the key that GetTableNanmeByTableType uses to find the source table, so a new form
        /// type needs an entry there as well.
        /// </summary>
        private enum EnumFormType
        {
            /// <summary>
            /// 装箱表
            /// </summary>
            [System.ComponentModel.Description("1001-装箱表")]
            formTmbox = 1001,
            /// <summary>
            /// 装箱明细表
            /// </summary>
            [System.ComponentModel.Description("1002-装箱明细表")]
            formTmboxSub = 1002,
            /// <summary>
            /// 业务表
            /// </summary>
            [System.ComponentModel.Description("1003-业务表")]
            formBusiness = 1003,
            /// <summary>
            /// SKU档案
            /// </summary>
            [System.ComponentModel.Description("2001-SKU档案")]
            formClothing = 2001,
            /// <summary>
            /// 款式档案
            /// </summary>
            [System.ComponentModel.Description("2002-款式档案")]
            formStyle = 2002,
            /// <summary>
            /// 颜色档案
            /// </summary>
            [System.ComponentModel.Description("2003-颜色档案")]
            formColor = 2003,
            /// <summary>
            /// 尺码档案
            /// </summary>
            [System.ComponentModel.Description("2004-尺码档案")]
            formSize = 2004,
            /// <summary>
            /// 店铺档案
            /// </summary>
            [System.ComponentModel.Description("3001-店铺档案")]
            formDepot = 3001,
            /// <summary>
            /// 结算方档案
            /// </summary>
            [System.ComponentModel.Description("3002-结算方档案")]
            formMerchant = 3002,
            /// <summary>
            /// 发货地档案
            /// </summary>
            [System.ComponentModel.Description("3003-发货地档案")]
            formSetDepot = 3003,
            /// <summary>
            /// 收货地档案
            /// </summary>
            [System.ComponentModel.Description("3004-收货地档案")]
            formGetDepot = 3004,
            /// <summary>
            /// 发货结算方档案
            /// </summary>
            [System.ComponentModel.Description("3005-发货结算方档案")]
            formSetMerchant = 3005,
            /// <summary>
            /// 收货结算方档案
            /// </summary>
            [System.ComponentModel.Description("3006-收货结算方档案")]
            formGetMerchant = 3006,
            /// <summary>
            /// 会员档案
            /// </summary>
            [System.ComponentModel.Description("4001-会员档案")]
            formVipUser = 4001
        }

        /// <summary>
        /// 注册报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.custom.tmbox2.data.register", "注册装箱单自定义报表2.0")]
        public CloudDataEntity RegisterReport()
        {
            CloudDataEntity cloudData = new CloudDataEntity();
            DefineReportRegister drreg = new DefineReportRegister();
            // These are the permissions this report declares when it registers.
            drreg.AddPower(EnumDefinePower.查看成本);
            drreg.AddPower(EnumDefinePower.查看数量);
            drreg.AddPower(EnumDefinePower.查看金额);
            drreg.AddPower(EnumDefinePower.查看打印);
            // Names GetReportData, the method in this class that builds the report's data query.
            drreg.report_query = "GetReportData";
            // Both flags come from the request object and are passed into GetFields; the cost flag
            // is forwarded to the shared style-field builder.
            bool byviewcost = self.GetDbObject.GetBoolean("byviewcost");
            bool byviewprice = self.GetDbObject.GetBoolean("byviewprice");
            // Data carries the field list as JSON, and MessageInfo carries the registration
            // settings as JSON.
            cloudData.Data = JsonHelper.ModelToJson(GetFields(byviewcost, byviewprice));
            cloudData.MessageInfo = JsonHelper.ModelToJson(drreg);
            return cloudData;
        }

        /// <summary>
        /// 获取注册字段信息
        /// </summary>
        /// <param name="byviewcost">是否查看成本金额</param>
        /// <param name="byviewprice">是否查看价格金额</param>
        /// <returns></returns>
        public CustomReportFieldsArray GetFields(bool byviewcost, bool byviewprice)
        {
            // Each field's name has the form alias.column. The alias before the dot matches an
            // alias that GetReportData gives a joined temporary table (tmbox, tmboxsub, business
            // or data_table). GetReportData selects the column after the dot, and the field's form
            // type decides which temporary table gets filled.
            CustomReportFieldsArray cr_filedArray = new CustomReportFieldsArray();
            BLPublicReportFields publicReportProduct = new BLPublicReportFields();
            // The ids run from 3001 to 3032. Text fields repeat their own name as the expression
            // argument, except size, which uses MAX(data_table.showorder). The quantity and amount
            // fields (3013 to 3015) have an empty expression and reverse the three booleans. For
            // example, "business.cr_name" has type 1003, so it resolves to table "business" and
            // column "cr_name".
            cr_filedArray.AddRange(
                new CustomReportFields[] {
                    new CustomReportFields(3001, (int)EnumFormType.formTmbox, "tmbox.cr_name", "装箱人", 70, EnumFieldSummany.文本, "tmbox.cr_name", true, true, false),
                    new CustomReportFields(3002, (int)EnumFormType.formTmbox, "tmbox.code", "装箱单号", 165, EnumFieldSummany.文本, "tmbox.code", true, true, false),
                    new CustomReportFields(3003, (int)EnumFormType.formTmbox, "tmbox.bill", "装箱流水号", 165, EnumFieldSummany.文本, "tmbox.bill", true, true, false),
                    new CustomReportFields(3004, (int)EnumFormType.formTmbox, "tmbox.sellbox", "箱号", 55, EnumFieldSummany.文本, "tmbox.sellbox", true, true, false),
                    new CustomReportFields(3005, (int)EnumFormType.formClothing, "data_table.oldclothing", "旧货号", 120, EnumFieldSummany.文本, "data_table.oldclothing", true, true, false),
                    new CustomReportFields(3006, (int)EnumFormType.formClothing, "data_table.clothingid", "款号", 80, EnumFieldSummany.文本, "data_table.clothingid", true, true, false),
                    new CustomReportFields(3007, (int)EnumFormType.formStyle, "data_table.styleid", "款式编码", 80, EnumFieldSummany.文本, "data_table.styleid", true, true, false),
                    new CustomReportFields(3008, (int)EnumFormType.formStyle, "data_table.s_name", "款式名称", 80, EnumFieldSummany.文本, "data_table.s_name", true, true, false),
                    new CustomReportFields(3009, (int)EnumFormType.formStyle, "data_table.helpid", "款式助记码", 90, EnumFieldSummany.文本, "data_table.helpid", true, true, false),
                    new CustomReportFields(3010, (int)EnumFormType.formColor, "data_table.colorid", "颜色编号", 80, EnumFieldSummany.文本, "data_table.colorid", true, true, false),
                    new CustomReportFields(3011, (int)EnumFormType.formColor, "data_table.colorname", "颜色名称", 80, EnumFieldSummany.文本, "data_table.colorname", true, true, false),
                    new CustomReportFields(3012, (int)EnumFormType.formSize, "data_table.sizeid", "款式尺码", 80, EnumFieldSummany.文本, "MAX(data_table.showorder)",true,true,false),
                    new CustomReportFields(3013, (int)EnumFormType.formTmboxSub, "tmboxsub.nums", "数量", 80, EnumFieldSummany.数量,"",false,false,true),
                    new CustomReportFields(3014, (int)EnumFormType.formTmboxSub, "tmboxsub.st_xpsums", "款式现价金额", 100, EnumFieldSummany.数量,"",false,false,true),
                    new CustomReportFields(3015, (int)EnumFormType.formTmboxSub, "tmboxsub.st_jpsums", "款式原价金额", 100, EnumFieldSummany.数量,"",false,false,true),
                    new CustomReportFields(3016, (int)EnumFormType.formBusiness, "business.m_type", "业务类型", 90, EnumFieldSummany.文本, "business.m_type", true, true, false),
                    new CustomReportFields(3017, (int)EnumFormType.formBusiness, "business.type_code", "业务单据编号", 165, EnumFieldSummany.文本, "business.type_code", true, true, false),
                    new CustomReportFields(3018, (int)EnumFormType.formBusiness, "business.type_bill", "业务流水单号", 165, EnumFieldSummany.文本, "business.type_bill", true, true, false),
                    new CustomReportFields(3019, (int)EnumFormType.formBusiness, "business.setdepotid", "发货地编号", 88, EnumFieldSummany.文本, "business.setdepotid", true, true, false),
                    new CustomReportFields(3020, (int)EnumFormType.formBusiness, "business.setdepot_name", "发货地名称", 88, EnumFieldSummany.文本, "business.setdepot_name", true, true, false),
                    new CustomReportFields(3021, (int)EnumFormType.formBusiness, "business.depotid", "收货地编号", 88, EnumFieldSummany.文本, "business.depotid", true, true, false),
                    new CustomReportFields(3022, (int)EnumFormType.formBusiness, "business.depot_name", "收货地名称", 88, EnumFieldSummany.文本, "business.depot_name", true, true, false),
                    new CustomReportFields(3023, (int)EnumFormType.formBusiness, "business.cr_name", "制单人", 70, EnumFieldSummany.文本, "business.cr_name", true, true, false),
                    new CustomReportFields(3024, (int)EnumFormType.formBusiness, "business.cr_date", "制单日期", 80, EnumFieldSummany.文本, "business.cr_date", true, true, false),
                    new CustomReportFields(3025, (int)EnumFormType.formBusiness, "business.chk_name", "审核人", 70, EnumFieldSummany.文本, "business.chk_name", true, true, false),
                    new CustomReportFields(3026, (int)EnumFormType.formBusiness, "business.chk_date", "审核日期", 80, EnumFieldSummany.文本, "business.chk_date", true, true, false),
                    new CustomReportFields(3027, (int)EnumFormType.formBusiness, "business.sure_name", "登账人", 70, EnumFieldSummany.文本, "business.sure_name", true, true, false),
                    new CustomReportFields(3028, (int)EnumFormType.formBusiness, "business.sure_date", "登账日期", 80, EnumFieldSummany.文本, "business.sure_date", true, true, false),
                    new CustomReportFields(3029, (int)EnumFormType.formBusiness, "business.style_comment", "单据款式备注", 120, EnumFieldSummany.文本, "business.style_comment", true, true, false),
                    new CustomReportFields(3030, (int)EnumFormType.formBusiness, "business.type_comment", "业务备注", 88, EnumFieldSummany.文本, "business.type_comment", true, true, false),
                    new CustomReportFields(3031, (int)EnumFormType.formBusiness, "business.exp_set_name", "物流发货确认人", 120, EnumFieldSummany.文本, "business.exp_set_name", true, true, false),
                    new CustomReportFields(3032, (int)EnumFormType.formBusiness, "business.exp_set_date", "物流发货确认时间", 130, EnumFieldSummany.文本, "business.exp_set_date", true, true, false)
                }
            );
            // Shared style, ship-from and ship-to fields are appended after this report's own
            // fields. Their names also go through ReturnTableName, so their form types need keys
            // in GetTableNanmeByTableType to map to a table.
            cr_filedArray.AddRange(publicReportProduct.GetNewStyleFields(byviewcost, self.UserType, self.SystemParams));
            cr_filedArray.AddRange(publicReportProduct.GetNewSetDepotFields());
            cr_filedArray.AddRange(publicReportProduct.GetNewGetDepotFields());
            return cr_filedArray;
        }

        /// <summary>
        /// 获取查询表名称
        /// </summary>
        /// <returns></returns>
        private DbObject GetTableNanmeByTableType()
        {
            // The keys are enum values written as decimal strings, for example "1001" maps to
            // "u_tmbox" and "2003" to "b_color". The depot and merchant values map to the short
            // names that GetReportData tests for (setdpt, getdpt, setmer, getmer).
            DbObject dbObject = new DbObject();
            dbObject.Add(Convert.ToString((int)EnumFormType.formTmbox), "u_tmbox");
            dbObject.Add(Convert.ToString((int)EnumFormType.formTmboxSub), "u_tmboxsub");
            dbObject.Add(Convert.ToString((int)EnumFormType.formBusiness), "business");
            dbObject.Add(Convert.ToString((int)EnumFormType.formClothing), "b_clothing");
            dbObject.Add(Convert.ToString((int)EnumFormType.formStyle), "b_style");
            dbObject.Add(Convert.ToString((int)EnumFormType.formColor), "b_color");
            dbObject.Add(Convert.ToString((int)EnumFormType.formSize), "b_size");
            dbObject.Add(Convert.ToString((int)EnumFormType.formDepot), "b_depot");
            dbObject.Add(Convert.ToString((int)EnumFormType.formMerchant), "b_merchant");
            dbObject.Add(Convert.ToString((int)EnumFormType.formSetDepot), "setdpt");
            dbObject.Add(Convert.ToString((int)EnumFormType.formSetMerchant), "setmer");
            dbObject.Add(Convert.ToString((int)EnumFormType.formGetDepot), "getdpt");
            dbObject.Add(Convert.ToString((int)EnumFormType.formGetMerchant), "getmer");
            dbObject.Add(Convert.ToString((int)EnumFormType.formVipUser), "vip_user");
            return dbObject;
        }

        /// <summary>
        /// 返回相对表名
        /// </summary>
        /// <param name="FieldName"></param>
        /// <returns></returns>
        private string ReturnTableName(string FieldName)
        {
            // The list is built with both flags true, so a field that is hidden from registration
            // when a flag is off can still be resolved here. It is rebuilt on every call, and
            // GetReportData calls this method once for each selected field.
            CustomReportFieldsArray cr_filedArray = GetFields(true, true);
            DbObject dbObject = GetTableNanmeByTableType();
            // The match must be exact, and the first match in list order wins if two fields share
            // a name.
            var field = cr_filedArray.Find(p => p.FieldName == FieldName);
            string FieldType = "";
            if (null != field)
            {
                // Converts the form type to its string form so it matches the decimal-string keys,
                // for example 1002 becomes "1002", which resolves to "u_tmboxsub".
                FieldType = field.FieldType.ToString();
            }
            else
            {
                // A name that is not in the field list stops the whole report request.
                throw new ResultException("未找到选中的字段！");
            }
            // Returns the source table name stored for this form type.
            return dbObject.GetString(FieldType);
        }

        /// <summary>
        /// 获取报表数据
        /// </summary>
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity cloudData = new CloudDataEntity();
            // The report connection is disposed when the block ends, after all the temporary-table
            // fills and the text building.
            using (DbReport db = self.GetDbReport())
            {
                DAPublicReportFields daPublicReportProduct = new DAPublicReportFields();
                DATmboxCustomReport daTmboxCustomReport = new DATmboxCustomReport();
                // Each selected field becomes {column, table}. column is the part after the
                // first dot, and table is the source table from ReturnTableName. A FieldName
                // without a dot makes Split(...)[1] throw, and ReturnTableName throws for an
                // unregistered name.
                DbArray ObjArray = JsonHelper.JsonToDbArray(JsonHelper.ModelToJson(JsonHelper.JsonToModel<DbArray>(self.Params.Data).Select(v => new
                {
                    column = v.GetString("FieldName").Split('.')[1],
                    table = ReturnTableName(v.GetString("FieldName"))
                })));
                // Every temporary table name is the shared GetTempTable prefix plus a fixed
                // suffix. The main-id and sub-id tables are always built, whichever fields were
                // chosen.
                var temp_id = self.GetTempTable + "main_id";
                var temp_id_sub = self.GetTempTable + "sub_id";
                // An empty name means no selected field needs that source. The JOIN section below
                // tests for the empty string, so a table is only joined if it was filled here.
                var tmbox_temp = "";
                var tmboxsub_temp = "";
                var business_temp = "";
                var data_table_temp = "";
                var setdepot_temp = "";
                var getdepot_temp = "";
                var setmerchant_temp = "";
                var getmerchant_temp = "";
                // The main-id table is filled first because the sub-id fill takes its name, and so
                // do the fills for the main table, business, depot and merchant data.
                daTmboxCustomReport.InsertMainIdTemp(db, self.Params, ObjArray, temp_id);
                daTmboxCustomReport.InsertSubIdTemp(db, temp_id, self.Params, ObjArray, temp_id_sub);
                // Fills the packing-list header table only when at least one selected field
                // resolves to u_tmbox.
                if (ObjArray.Exists(t => t.GetString("table") == "u_tmbox"))
                {
                    tmbox_temp = self.GetTempTable + "main";
                    daTmboxCustomReport.InsertMainTemp(db, temp_id, self.Params, ObjArray, tmbox_temp);
                }
                // The detail fill reads from the sub-id table, not the main-id table.
                if (ObjArray.Exists(t => t.GetString("table") == "u_tmboxsub"))
                {
                    tmboxsub_temp = self.GetTempTable + "sub";
                    daTmboxCustomReport.InsertMainSubTemp(db, temp_id_sub, self.Params, ObjArray, tmboxsub_temp);
                }
                // The business fill is the only one that is given both the main-id and the sub-id
                // tables.
                if (ObjArray.Exists(t => t.GetString("table") == "business"))
                {
                    business_temp = self.GetTempTable + "bus";
                    daTmboxCustomReport.InsertBusinessTemp(db, temp_id, temp_id_sub, self.Params, ObjArray, business_temp);
                }
                // SKU, style, color and size fields all share one temporary table. It is joined
                // under the alias data_table, which is the prefix that those fields use in
                // GetFields.
                if (ObjArray.Exists(t => t.GetString("table") == "b_clothing" || t.GetString("table") == "b_style" || t.GetString("table") == "b_color" || t.GetString("table") == "b_size"))
                {
                    data_table_temp = self.GetTempTable + "sty";
                    daTmboxCustomReport.InsertMainClothingTemp(db, temp_id_sub, self.Params, ObjArray, data_table_temp);
                }
                // The ship-from, ship-to and the two merchant fills each take only the main-id
                // table, and each runs only when a selected field resolves to its short name.
                if (ObjArray.Exists(t => t.GetString("table") == "setdpt"))
                {
                    setdepot_temp = self.GetTempTable + "setdpt";
                    daTmboxCustomReport.InsertMainSetDepotTemp(db, temp_id, self.Params, ObjArray, setdepot_temp);
                }
                if (ObjArray.Exists(t => t.GetString("table") == "getdpt"))
                {
                    getdepot_temp = self.GetTempTable + "getdpt";
                    daTmboxCustomReport.InsertMainGetDepotTemp(db, temp_id, self.Params, ObjArray, getdepot_temp);
                }
                if (ObjArray.Exists(t => t.GetString("table") == "setmer"))
                {
                    setmerchant_temp = self.GetTempTable + "setmer";
                    daTmboxCustomReport.InsertMainSetMerchantTemp(db, temp_id, self.Params, ObjArray, setmerchant_temp);
                }
                if (ObjArray.Exists(t => t.GetString("table") == "getmer"))
                {
                    getmerchant_temp = self.GetTempTable + "getmer";
                    daTmboxCustomReport.InsertMainGetMerchantTemp(db, temp_id, self.Params, ObjArray, getmerchant_temp);
                }
                StringBuilder sbSql = new StringBuilder();
                // The result begins at the main-id table, and each sub-id row joins its main row
                // through sub_id.code equal to main_id.id.
                sbSql.AppendLine(string.Format("FROM {0} AS main_id", temp_id));
                sbSql.AppendLine(string.Format("INNER JOIN {0} AS sub_id ON main_id.id = sub_id.code", temp_id_sub));
                // Header, detail, business and product tables are inner-joined, so a row that is
                // missing from any joined table drops out of the report.
                if (tmbox_temp != "")
                    sbSql.AppendLine(string.Format("INNER JOIN {0} AS tmbox ON main_id.id = tmbox.id", tmbox_temp));
                if (tmboxsub_temp != "")
                    sbSql.AppendLine(string.Format("INNER JOIN {0} AS tmboxsub ON sub_id.id = tmboxsub.id", tmboxsub_temp));
                if (business_temp != "")
                    sbSql.AppendLine(string.Format("INNER JOIN {0} AS business ON main_id.id = business.id", business_temp));
                if (data_table_temp != "")
                    sbSql.AppendLine(string.Format("INNER JOIN {0} AS data_table ON sub_id.id = data_table.id", data_table_temp));
                // Depot and merchant tables are left-joined, so main rows without a match stay in
                // the result with empty values. Their aliases carry a base_ prefix and differ from
                // the short table names tested above.
                if (setdepot_temp != "")
                    sbSql.AppendLine(string.Format("LEFT JOIN {0} AS base_setdpt ON main_id.id = base_setdpt.id", setdepot_temp));
                if (getdepot_temp != "")
                    sbSql.AppendLine(string.Format("LEFT JOIN {0} AS base_getdpt ON main_id.id = base_getdpt.id", getdepot_temp));
                if (setmerchant_temp != "")
                    sbSql.AppendLine(string.Format("LEFT JOIN {0} AS base_setmer_one ON main_id.id = base_setmer_one.id", setmerchant_temp));
                if (getmerchant_temp != "")
                    sbSql.AppendLine(string.Format("LEFT JOIN {0} AS base_getmer_one ON main_id.id = base_getmer_one.id", getmerchant_temp));
                // Data holds only the FROM and JOIN lines, with no SELECT list. For example, if
                // only "tmboxsub.nums" is selected, the text is the main-id table joined to the
                // sub-id table, inner-joined to the detail table under the alias tmboxsub.
                cloudData.Data = sbSql.ToString();
            }
            return cloudData;
        }
    }
}
