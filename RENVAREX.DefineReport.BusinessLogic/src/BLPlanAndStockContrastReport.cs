/*
 * Registers and serves a per-size report that compares production quantities with current stock,
 * with columns built at run time from a size list. GetReportParams describes the filter form and
 * names Query as the query method. Query reads the summary-mode filter and calls one of four
 * column-layout builders. It returns the serialized column list together with SQL text from the
 * data-access class. Each builder calls GetPlanSizeGroup once, then adds one column per size for
 * every enabled block, numbering columns from running counters. The class keeps no fields; every
 * input comes from self.Get and self.Params.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// This is the per-style production follow-up report. It lines up planned, made, cut, arrived,
    /// stocked-in and returned quantities for each size against current stock, and adds the gaps
    /// between them.
    /// </summary>
    [ApiAttr("按款生产跟进报表")]
    class BLPlanAndStockContrastReport : BaseBusiness
    {
        #region .获取报表参数

        /// <summary>
        /// Builds the registration that the report framework reads before it shows the filter form.
        /// It holds the report kind, three permission kinds, twelve filters and the name of the
        /// query method, all serialized into Data. No request parameter is read here, so only the
        /// two date defaults change between calls, and they come from the clock at call time. The
        /// begin-date default is text whose day part is the literal 01, so it names the first day
        /// of the current month. The end-date default is passed as a DateTime value, not as text.
        /// All seven block switches default to on, so by default every block is built.
        /// </summary>
        [ApiAttr("report.define.planandstockcontrastreport.get", "按款生产跟进报表")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister report = new DefineReportRegister();
            report.report_type = EnumDefineReport.Single;
            report.AddPower(EnumDefinePower.报表);
            report.AddPower(EnumDefinePower.权限);
            report.AddPower(EnumDefinePower.作废);
            // These filter keys are read back by name through self.Get in Query and in the field
            // builders, so renaming one here means renaming every read too.
            report.AddFilter(new DefineReportParam[]{
                 new DefineReportParam(EnumDefineParam.Time, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"))
                ,new DefineReportParam(EnumDefineParam.Time, "filter_enddate", "结束日期", "查询条件", DateTime.Now)
                ,new DefineReportParam(EnumDefineParam.Select, "filter_dtype", "汇总方式", "默认", "按款式汇总", get_filter_dtype())
                ,new DefineReportParam(EnumDefineParam.Chk, "filter_subtotal", "要分组小计", "", false)
                ,new DefineReportParam(EnumDefineParam.Chk, "filter_total", "要合计", "", true)
                ,new DefineReportParam(EnumDefineParam.Chk, "filter_plan", "计划单", "", true)
                ,new DefineReportParam(EnumDefineParam.Chk, "filter_make", "制造单", "", true)
                ,new DefineReportParam(EnumDefineParam.Chk, "filter_plansked", "裁床单", "", true)
                ,new DefineReportParam(EnumDefineParam.Chk, "filter_dptplan", "到货单", "", true)
                ,new DefineReportParam(EnumDefineParam.Chk, "filter_indepot", "入库单", "", true)
                ,new DefineReportParam(EnumDefineParam.Chk, "filter_outdepot", "退厂单", "", true)
                ,new DefineReportParam(EnumDefineParam.Chk, "filter_isstock", "显示库存", "", true)
            });
            // report_query is plain text that has to match a method name of this class. Renaming
            // Query without changing this string leaves the registration naming a method that is
            // no longer there.
            report.report_query = "Query";
            // Only Data is filled here. MessageInfo and Value stay unset, unlike the result of
            // Query, because this response carries the form description and no grid.
            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(report);
            return result;
        }

        #endregion

        #region .查询数据

        /// <summary>
        /// The grid layout comes from filter_dtype, which must equal one of the four strings
        /// offered by get_filter_dtype exactly. If it matches none, MessageInfo is left unset and
        /// only the data part is filled.
        /// </summary>
        public CloudDataEntity Query()
        {
            // The result carries three parts. MessageInfo holds the column list as JSON, Data
            // holds the SQL text, and Value holds the name of the key column.
            CloudDataEntity result = new CloudDataEntity();
            // The four mode checks below are separate ifs, not else-ifs. The four strings are all
            // different, so at most one branch can match, and the order of the checks does not
            // change the result.
            string report_type = self.Get("filter_dtype").Value;
            if (report_type == "按款式汇总")
            {
                // Per-style mode has eight fixed style and colour columns, and every per-size
                // block ends with a subtotal column marked SUM.
                result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_fields_style());
            }
            if (report_type == "按大类汇总")
            {
                // Main-category mode uses the short layout without subtotal columns. With the same
                // switches and sizes, every block after the first starts at a lower id than in
                // per-style mode, because no subtotal ids come before it.
                result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_fields_dl());
            }
            if (report_type == "按小类汇总")
            {
                // Sub-category mode builds the same dynamic columns as main-category mode, with
                // the same ids. Only the second fixed column differs.
                result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_fields_xl());
            }
            if (report_type == "按供应商+款+色汇总")
            {
                // Supplier mode gives the same dynamic ids as per-style mode for the same switches
                // and sizes, because its dynamic numbering also starts from 100008.
                result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(get_report_fields_supplier());
            }

            // This connection is opened after the field list is built. GetPlanSizeGroup has
            // already opened and disposed its own connection by then.
            using (DbReport db = self.GetDbReport())
            {
                // A new data-access object is made for each request. It gets this connection and
                // the full parameter set, so any filter the SQL needs is read from self.Params and
                // not from the field list built above.
                DAPlanAndStockContrastReport da = new DAPlanAndStockContrastReport();
                // QueryReport returns the source that follows "select * from", so the client gets
                // a SELECT statement rather than rows. Its column names must match the field names
                // built by the get_report_fields_* methods, such as mk, zz, cc, dh, skin, tc, dif,
                // jhzz, zzcc, ccrk, dhrk, zzrk and sk, each followed by a size name.
                result.Data = "select * from " + da.QueryReport(db, self.Params);
                // This names xuhao, the sequence column that every layout places first.
                result.Value = "xuhao";
            }
            // The result is returned after the using block has disposed the connection. Data holds
            // only text, so nothing in the response refers to the closed connection.
            return result;
        }

        #endregion

        #region .动态生成报表列

        /// <summary>
        /// This builds the per-style column layout: fixed style and colour columns, then one block
        /// of per-size columns for each enabled quantity or gap. Every block uses the same size
        /// list from GetPlanSizeGroup, so every block has the same number of columns in the same
        /// order.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields_style()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // These eight fixed columns take ids 100001 to 100008. That is why every dynamic id
            // below is 100008 plus a running sum of block widths.
            fields.AddRange(new CloudFieldEntity[]{
                   new CloudFieldEntity(100001,"xuhao","序号",50)
                  ,new CloudFieldEntity(100002,"styleid","款式编号",110)
                  ,new CloudFieldEntity(100003,"s_name","款式名称",110)
                  ,new CloudFieldEntity(100004,"cr_date","上货日期",75)
                  ,new CloudFieldEntity(100005,"sure_date","最早入库日期",90)
                  ,new CloudFieldEntity(100006,"colorid","颜色",77)
                  ,new CloudFieldEntity(100007,"colorname","颜色名称",77)
                  ,new CloudFieldEntity(100008,"x_price","吊牌价",77)
            });
            //动态尺码列
            DbArray list = GetPlanSizeGroup();

            // Each counter counts the columns added by one block. Ids are 100008 plus the sum of
            // the counters of all earlier blocks, so each block's ids start after the ones before
            // it. Moving, adding or removing a block changes the ids of every block after it. For
            // example, with 3 sizes and the plan block on, the plan size columns get ids 100009 to
            // 100011 and the plan subtotal gets 100012.
            int planc = 0, makec = 0, scheduledc = 0, deliveryc = 0, inc = 0, outc = 0, differencec = 0
                , jhzz = 0, zzcc = 0, ccrk = 0, dhrk = 0, zzrk = 0, skc = 0;
            // When the plan filter is off, planc stays 0 and the make block starts right after the
            // fixed columns at 100009.
            if (Convert.ToBoolean(self.Get("filter_plan").Value))
            {
                // If Value is null, Convert.ToBoolean reads it as false, so a missing switch drops
                // the block instead of throwing. If Value holds text, it must read True or False
                // in any letter case, or the call throws a FormatException. The same applies to
                // every Convert.ToBoolean switch below.
                foreach (DbObject item in list)
                {
                    // planc is raised before it is used, so the first size gets 100008 + 1, and
                    // after the loop the counter equals the number of sizes. The subtotal line
                    // just after relies on that final value.
                    planc++;
                    // The field name is the prefix plus the raw size name, so size names must be
                    // unique and must match the columns the data query produces. The "[1]" in the
                    // group caption keeps the groups in this order, and "SUM" lets the group be
                    // totalled.
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc,"mk"+item.GetString("sizename"),item.GetString("sizename"),50,"[1]计划数","SUM")
                    });
                }
                // The subtotal id uses the counter plus one, one past the last size column of this
                // block.
                fields.Add(new CloudFieldEntity(100008 + planc + 1, "mknums", "计划小计", 50, "[1]计划数", "SUM"));
            }

            // filter_make is read again for the plan-make, make-cut and make-stock-in gap blocks.
            // Turning it off removes four blocks in all: this one and those three.
            if (Convert.ToBoolean(self.Get("filter_make").Value))
            {
                foreach (DbObject item in list)
                {
                    // Each block walks the same list in the same order. Column k of one block and
                    // column k of any other block therefore refer to the same size, which lines up
                    // the gaps with their sources.
                    makec++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec,"zz"+item.GetString("sizename"),item.GetString("sizename"),50,"[2]制造数","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + 1, "zznums", "制造数小计", 50, "[2]制造数", "SUM"));
            }
            // filter_plansked also gates the make-cut and cut-stock-in gap blocks, so switching it
            // off removes three blocks in all.
            if (Convert.ToBoolean(self.Get("filter_plansked").Value))
            {
                foreach (DbObject item in list)
                {
                    scheduledc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc,"cc"+item.GetString("sizename"),item.GetString("sizename"),50,"[3]裁床数","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + 1, "ccnums", "裁床数小计", 50, "[3]裁床数", "SUM"));
            }
            // filter_dptplan also gates the arrival-stock-in gap block. Turning it off removes two
            // blocks.
            if (Convert.ToBoolean(self.Get("filter_dptplan").Value))
            {
                foreach (DbObject item in list)
                {
                    deliveryc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc,"dh"+item.GetString("sizename"),item.GetString("sizename"),50,"[4]到货数","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + 1, "dhnums", "到货数小计", 50, "[4]到货数", "SUM"));
            }
            // filter_indepot is part of three gap conditions: cut-stock-in, arrival-stock-in and
            // make-stock-in. Like filter_make, it controls four blocks in all.
            if (Convert.ToBoolean(self.Get("filter_indepot").Value))
            {
                foreach (DbObject item in list)
                {
                    inc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc,"skin"+item.GetString("sizename"),item.GetString("sizename"),50,"[5]入库数","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + 1, "skinnums", "入库数小计", 50, "[5]入库数", "SUM"));
            }
            // filter_outdepot gates only the return block. No gap block reads it, so it never
            // affects the columns after this one except by shifting their ids.
            if (Convert.ToBoolean(self.Get("filter_outdepot").Value))
            {
                foreach (DbObject item in list)
                {
                    outc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc,"tc"+item.GetString("sizename"),item.GetString("sizename"),50,"[6]退厂数","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + outc + 1, "tcnums", "退厂数小计", 50, "[6]退厂数", "SUM"));
            }
            // The difference block depends only on the plan filter, not on any second quantity.
            if (Convert.ToBoolean(self.Get("filter_plan").Value))
            {
                foreach (DbObject item in list)
                {
                    // differencec starts at zero and counts only this block. The offset in front
                    // of it adds the widths of the six quantity blocks, and a block that is
                    // switched off adds 0 to that sum.
                    differencec++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec,"dif"+item.GetString("sizename"),item.GetString("sizename"),50,"[7]差额","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + outc + differencec + 1, "difnums", "差额小计", 50, "[7]差额", "SUM"));
            }
            // Each gap block from here on needs both of its source quantities to be enabled,
            // because a gap has no meaning unless both sides are shown.
            if (Convert.ToBoolean(self.Get("filter_make").Value) && Convert.ToBoolean(self.Get("filter_plan").Value))
            {
                // From here on, the counters jhzz, zzcc, ccrk, dhrk and zzrk have the same names
                // as their field prefixes. Each string is used once as a counter and once, with a
                // size name added, as a column name.
                foreach (DbObject item in list)
                {
                    jhzz++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz,"jhzz"+item.GetString("sizename"),item.GetString("sizename"),50,"[8]计划制造差异","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + outc + differencec + jhzz + 1, "jhzznums", "计划制造差异小计", 50, "[8]计划制造差异", "SUM"));
            }
            // The make-cut gap needs both filter_make and filter_plansked. When either is off,
            // zzcc stays 0, and the later blocks start as if this block were absent.
            if (Convert.ToBoolean(self.Get("filter_make").Value) && Convert.ToBoolean(self.Get("filter_plansked").Value))
            {
                foreach (DbObject item in list)
                {
                    zzcc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc,"zzcc"+item.GetString("sizename"),item.GetString("sizename"),50,"[9]制造裁床差异","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + outc + differencec + jhzz + zzcc + 1, "zzccnums", "制造裁床差异小计", 50, "[9]制造裁床差异", "SUM"));
            }
            // The cut-stock-in gap reads filter_plansked and filter_indepot. The order of the two
            // checks inside the condition does not affect the result.
            if (Convert.ToBoolean(self.Get("filter_plansked").Value) && Convert.ToBoolean(self.Get("filter_indepot").Value))
            {
                foreach (DbObject item in list)
                {
                    ccrk++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc+ccrk,"ccrk"+item.GetString("sizename"),item.GetString("sizename"),50,"[10]裁床入库差异","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + outc + differencec + jhzz + zzcc + ccrk + 1, "ccrknums", "裁床入库差异小计", 50, "[10]裁床入库差异", "SUM"));
            }
            // The arrival-stock-in gap needs both filter_dptplan and filter_indepot. Its size
            // columns use the running sum that includes ccrk, like the other gap blocks.
            if (Convert.ToBoolean(self.Get("filter_dptplan").Value) && Convert.ToBoolean(self.Get("filter_indepot").Value))
            {
                foreach (DbObject item in list)
                {
                    dhrk++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc+ccrk+dhrk,"dhrk"+item.GetString("sizename"),item.GetString("sizename"),50,"[11]到货入库差异","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + outc + differencec + jhzz + zzcc + 1 + dhrk + 1, "dhrknums", "到货入库差异小计", 50, "[11]到货入库差异", "SUM"));
            }
            // The make-stock-in gap is the last gap block. Its size-column offset adds the eleven
            // earlier counters plus its own.
            if (Convert.ToBoolean(self.Get("filter_indepot").Value) && Convert.ToBoolean(self.Get("filter_make").Value))
            {
                foreach (DbObject item in list)
                {
                    zzrk++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc+ccrk+dhrk+zzrk,"zzrk"+item.GetString("sizename"),item.GetString("sizename"),50,"[12]制造入库差异","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + outc + differencec + jhzz + zzcc + ccrk + dhrk + zzrk + 1, "zzrknums", "制造入库差异小计", 50, "[12]制造入库差异", "SUM"));
            }
            // The stock block is read through ToBool, while the other switches go through
            // Convert.ToBoolean on Value.
            if (self.Get("filter_isstock").ToBool())
            {
                // Stock columns form the last block, so they take the highest ids in the layout.
                // When this switch is on and every other block is off, the stock size columns
                // start right after the fixed columns at 100009.
                foreach (DbObject item in list)
                {
                    skc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc+ccrk+dhrk+zzrk+skc,"sk"+item.GetString("sizename"),item.GetString("sizename"),50,"[13]目前库存","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + outc + differencec + jhzz + zzcc + ccrk + dhrk + zzrk + skc, "sknums", "目前库存小计", 50, "[13]目前库存", "SUM"));
            }

            // The returned list holds the fixed columns first, then the enabled blocks in the
            // fixed order [1] to [13]. A block whose switches are off is left out of the list, not
            // added and hidden.
            return fields;
        }




        /// <summary>
        /// This matches the per-style layout but adds supplier and the earliest and latest arrival
        /// dates from manufacturing orders to the fixed columns. The per-size blocks, their gating
        /// and their id arithmetic are the same, so a change to one of these two methods usually
        /// belongs in the other as well.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields_supplier()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // The fixed part has eleven columns here, yet dynamic ids still count from 100008. The
            // dynamic part therefore gets the same ids as the per-style layout, though the fixed
            // part is longer.
            fields.AddRange(new CloudFieldEntity[]{
                   new CloudFieldEntity(100001,"xuhao","序号",50)
                  ,new CloudFieldEntity(100002,"suppliername","供应商名称",90)
                  ,new CloudFieldEntity(100002,"styleid","款式编号",110)
                  ,new CloudFieldEntity(100003,"s_name","款式名称",110)
                  ,new CloudFieldEntity(100004,"cr_date","上货日期",75)
                  ,new CloudFieldEntity(100005,"sure_date","最早入库日期",90)
                  ,new CloudFieldEntity(100005,"min_makedate","制造单最早到货日期",90)
                   ,new CloudFieldEntity(100005,"max_makedate","制造单最晚到货日期",90)
                  ,new CloudFieldEntity(100006,"colorid","颜色",77)
                  ,new CloudFieldEntity(100007,"colorname","颜色名称",77)
                  ,new CloudFieldEntity(100008,"x_price","吊牌价",77)
            });
            //动态尺码列
            DbArray list = GetPlanSizeGroup();

            int planc = 0, makec = 0, scheduledc = 0, deliveryc = 0, inc = 0, outc = 0, differencec = 0
                , jhzz = 0, zzcc = 0, ccrk = 0, dhrk = 0, zzrk = 0, skc = 0;
            // Block order and id numbering follow get_report_fields_style, so the same data query
            // can serve both layouts.
            if (Convert.ToBoolean(self.Get("filter_plan").Value))
            {
                foreach (DbObject item in list)
                {
                    // The counting works as in the per-style method. With 3 sizes and only the
                    // plan switch on, the plan size columns get 100009 to 100011 and the subtotal
                    // gets 100012.
                    planc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc,"mk"+item.GetString("sizename"),item.GetString("sizename"),50,"[1]计划数","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + 1, "mknums", "计划小计", 50, "[1]计划数", "SUM"));
            }

            // The make block here is gated and numbered exactly as in the per-style method. A
            // change to the id sums in one method needs the same change in the other.
            if (Convert.ToBoolean(self.Get("filter_make").Value))
            {
                foreach (DbObject item in list)
                {
                    makec++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec,"zz"+item.GetString("sizename"),item.GetString("sizename"),50,"[2]制造数","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + 1, "zznums", "制造数小计", 50, "[2]制造数", "SUM"));
            }
            if (Convert.ToBoolean(self.Get("filter_plansked").Value))
            {
                foreach (DbObject item in list)
                {
                    scheduledc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc,"cc"+item.GetString("sizename"),item.GetString("sizename"),50,"[3]裁床数","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + 1, "ccnums", "裁床数小计", 50, "[3]裁床数", "SUM"));
            }
            if (Convert.ToBoolean(self.Get("filter_dptplan").Value))
            {
                foreach (DbObject item in list)
                {
                    deliveryc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc,"dh"+item.GetString("sizename"),item.GetString("sizename"),50,"[4]到货数","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + 1, "dhnums", "到货数小计", 50, "[4]到货数", "SUM"));
            }
            if (Convert.ToBoolean(self.Get("filter_indepot").Value))
            {
                foreach (DbObject item in list)
                {
                    inc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc,"skin"+item.GetString("sizename"),item.GetString("sizename"),50,"[5]入库数","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + 1, "skinnums", "入库数小计", 50, "[5]入库数", "SUM"));
            }
            if (Convert.ToBoolean(self.Get("filter_outdepot").Value))
            {
                foreach (DbObject item in list)
                {
                    outc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc,"tc"+item.GetString("sizename"),item.GetString("sizename"),50,"[6]退厂数","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + outc + 1, "tcnums", "退厂数小计", 50, "[6]退厂数", "SUM"));
            }
            // As in the per-style layout, the difference block depends only on filter_plan. It is
            // built even when every other quantity switch is off.
            if (Convert.ToBoolean(self.Get("filter_plan").Value))
            {
                foreach (DbObject item in list)
                {
                    differencec++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec,"dif"+item.GetString("sizename"),item.GetString("sizename"),50,"[7]差额","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + outc + differencec + 1, "difnums", "差额小计", 50, "[7]差额", "SUM"));
            }
            if (Convert.ToBoolean(self.Get("filter_make").Value) && Convert.ToBoolean(self.Get("filter_plan").Value))
            {
                foreach (DbObject item in list)
                {
                    jhzz++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz,"jhzz"+item.GetString("sizename"),item.GetString("sizename"),50,"[8]计划制造差异","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + outc + differencec + jhzz + 1, "jhzznums", "计划制造差异小计", 50, "[8]计划制造差异", "SUM"));
            }
            if (Convert.ToBoolean(self.Get("filter_make").Value) && Convert.ToBoolean(self.Get("filter_plansked").Value))
            {
                foreach (DbObject item in list)
                {
                    zzcc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc,"zzcc"+item.GetString("sizename"),item.GetString("sizename"),50,"[9]制造裁床差异","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + outc + differencec + jhzz + zzcc + 1, "zzccnums", "制造裁床差异小计", 50, "[9]制造裁床差异", "SUM"));
            }
            if (Convert.ToBoolean(self.Get("filter_plansked").Value) && Convert.ToBoolean(self.Get("filter_indepot").Value))
            {
                foreach (DbObject item in list)
                {
                    ccrk++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc+ccrk,"ccrk"+item.GetString("sizename"),item.GetString("sizename"),50,"[10]裁床入库差异","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + outc + differencec + jhzz + zzcc + ccrk + 1, "ccrknums", "裁床入库差异小计", 50, "[10]裁床入库差异", "SUM"));
            }
            if (Convert.ToBoolean(self.Get("filter_dptplan").Value) && Convert.ToBoolean(self.Get("filter_indepot").Value))
            {
                foreach (DbObject item in list)
                {
                    dhrk++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc+ccrk+dhrk,"dhrk"+item.GetString("sizename"),item.GetString("sizename"),50,"[11]到货入库差异","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + outc + differencec + jhzz + zzcc + 1 + dhrk + 1, "dhrknums", "到货入库差异小计", 50, "[11]到货入库差异", "SUM"));
            }
            if (Convert.ToBoolean(self.Get("filter_indepot").Value) && Convert.ToBoolean(self.Get("filter_make").Value))
            {
                foreach (DbObject item in list)
                {
                    zzrk++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc+ccrk+dhrk+zzrk,"zzrk"+item.GetString("sizename"),item.GetString("sizename"),50,"[12]制造入库差异","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + outc + differencec + jhzz + zzcc + ccrk + dhrk + zzrk + 1, "zzrknums", "制造入库差异小计", 50, "[12]制造入库差异", "SUM"));
            }
            // The stock switch is read through ToBool here as well, so the values it accepts are
            // set by that method rather than by Convert.ToBoolean.
            if (self.Get("filter_isstock").ToBool())
            {
                foreach (DbObject item in list)
                {
                    skc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc+ccrk+dhrk+zzrk+skc,"sk"+item.GetString("sizename"),item.GetString("sizename"),50,"[13]目前库存","SUM")
                    });
                }
                fields.Add(new CloudFieldEntity(100008 + planc + makec + scheduledc + deliveryc + inc + outc + differencec + jhzz + zzcc + ccrk + dhrk + zzrk + skc, "sknums", "目前库存小计", 50, "[13]目前库存", "SUM"));
            }

            // Returns the eleven fixed columns followed by the enabled blocks, each block ending
            // with its subtotal column.
            return fields;
        }



        /// <summary>
        /// This is the layout grouped by main category. It has only the sequence and category
        /// columns, then the same per-size blocks, but without subtotal columns and without the
        /// "SUM" aggregate argument.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields_dl()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // Only two fixed columns are added, with ids 100001 and 100002. The dynamic ids still
            // start at 100009, so no column in this layout uses ids 100003 to 100008.
            fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001,"xuhao","序号",50)
                  ,new CloudFieldEntity(100002,"st_dl","大类",50)
            });

            //动态尺码列
            DbArray list = GetPlanSizeGroup();

            int planc = 0, makec = 0, scheduledc = 0, deliveryc = 0, inc = 0, outc = 0, differencec = 0
                , jhzz = 0, zzcc = 0, ccrk = 0, dhrk = 0, zzrk = 0, skc = 0;
            // With no subtotal column, each block adds exactly as many columns as there are sizes.
            // For example, with 4 sizes, the plan block takes ids 100009 to 100012 and the make
            // block starts at 100013.
            if (Convert.ToBoolean(self.Get("filter_plan").Value))
            {
                foreach (DbObject item in list)
                {
                    // Here each counter is the full width of its block, because no subtotal
                    // follows the loop. With 2 sizes and only the plan, make and stock switches
                    // on, plan gets 100009–100010, make 100011–100012 and difference
                    // 100013–100014. The plan-make gap then gets 100015–100016 and stock gets
                    // 100017–100018.
                    planc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc,"mk"+item.GetString("sizename"),item.GetString("sizename"),50,"[1]计划数")
                    });
                }
            }

            if (Convert.ToBoolean(self.Get("filter_make").Value))
            {
                foreach (DbObject item in list)
                {
                    makec++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec,"zz"+item.GetString("sizename"),item.GetString("sizename"),50,"[2]制造数")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_plansked").Value))
            {
                foreach (DbObject item in list)
                {
                    scheduledc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc,"cc"+item.GetString("sizename"),item.GetString("sizename"),50,"[3]裁床数")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_dptplan").Value))
            {
                foreach (DbObject item in list)
                {
                    deliveryc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc,"dh"+item.GetString("sizename"),item.GetString("sizename"),50,"[4]到货数")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_indepot").Value))
            {
                foreach (DbObject item in list)
                {
                    inc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc,"skin"+item.GetString("sizename"),item.GetString("sizename"),50,"[5]入库数")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_outdepot").Value))
            {
                foreach (DbObject item in list)
                {
                    outc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc,"tc"+item.GetString("sizename"),item.GetString("sizename"),50,"[6]退厂数")
                    });
                }
            }
            // The difference block is built whenever filter_plan is on, the same as in the two
            // layouts with subtotals.
            if (Convert.ToBoolean(self.Get("filter_plan").Value))
            {
                foreach (DbObject item in list)
                {
                    differencec++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec,"dif"+item.GetString("sizename"),item.GetString("sizename"),50,"[7]差额")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_make").Value) && Convert.ToBoolean(self.Get("filter_plan").Value))
            {
                foreach (DbObject item in list)
                {
                    jhzz++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz,"jhzz"+item.GetString("sizename"),item.GetString("sizename"),50,"[8]计划制造差异")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_make").Value) && Convert.ToBoolean(self.Get("filter_plansked").Value))
            {
                foreach (DbObject item in list)
                {
                    zzcc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc,"zzcc"+item.GetString("sizename"),item.GetString("sizename"),50,"[9]制造裁床差异")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_plansked").Value) && Convert.ToBoolean(self.Get("filter_indepot").Value))
            {
                foreach (DbObject item in list)
                {
                    ccrk++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc+ccrk,"ccrk"+item.GetString("sizename"),item.GetString("sizename"),50,"[10]裁床入库差异")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_dptplan").Value) && Convert.ToBoolean(self.Get("filter_indepot").Value))
            {
                foreach (DbObject item in list)
                {
                    dhrk++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc+ccrk+dhrk,"dhrk"+item.GetString("sizename"),item.GetString("sizename"),50,"[11]到货入库差异")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_indepot").Value) && Convert.ToBoolean(self.Get("filter_make").Value))
            {
                foreach (DbObject item in list)
                {
                    zzrk++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc+ccrk+dhrk+zzrk,"zzrk"+item.GetString("sizename"),item.GetString("sizename"),50,"[12]制造入库差异")
                    });
                }
            }
            // The stock block ends this layout with no subtotal column after it, so its last size
            // column has the highest id in the list.
            if (self.Get("filter_isstock").ToBool())
            {
                foreach (DbObject item in list)
                {
                    skc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc+ccrk+dhrk+zzrk+skc,"sk"+item.GetString("sizename"),item.GetString("sizename"),50,"[13]目前库存")
                    });
                }
            }

            // Returns the two fixed columns and the enabled per-size blocks, none of which carries
            // the SUM argument.
            return fields;
        }

        /// <summary>
        /// This is the layout grouped by sub-category. It is built like get_report_fields_dl, with
        /// st_xl in place of st_dl.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields_xl()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // The second fixed column is st_xl. Every column after it matches get_report_fields_dl
            // name for name and id for id.
            fields.AddRange(new CloudFieldEntity[]{
                    new CloudFieldEntity(100001,"xuhao","序号",50)
                  ,new CloudFieldEntity(100002,"st_xl","小类",50)
            });

            //动态尺码列
            DbArray list = GetPlanSizeGroup();

            int planc = 0, makec = 0, scheduledc = 0, deliveryc = 0, inc = 0, outc = 0, differencec = 0
                , jhzz = 0, zzcc = 0, ccrk = 0, dhrk = 0, zzrk = 0, skc = 0;
            // The gating rules match the other layouts: the difference block needs only the plan
            // filter, and each gap block needs both of its source filters.
            if (Convert.ToBoolean(self.Get("filter_plan").Value))
            {
                foreach (DbObject item in list)
                {
                    planc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc,"mk"+item.GetString("sizename"),item.GetString("sizename"),50,"[1]计划数")
                    });
                }
            }

            if (Convert.ToBoolean(self.Get("filter_make").Value))
            {
                foreach (DbObject item in list)
                {
                    makec++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec,"zz"+item.GetString("sizename"),item.GetString("sizename"),50,"[2]制造数")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_plansked").Value))
            {
                foreach (DbObject item in list)
                {
                    scheduledc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc,"cc"+item.GetString("sizename"),item.GetString("sizename"),50,"[3]裁床数")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_dptplan").Value))
            {
                foreach (DbObject item in list)
                {
                    deliveryc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc,"dh"+item.GetString("sizename"),item.GetString("sizename"),50,"[4]到货数")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_indepot").Value))
            {
                foreach (DbObject item in list)
                {
                    inc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc,"skin"+item.GetString("sizename"),item.GetString("sizename"),50,"[5]入库数")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_outdepot").Value))
            {
                foreach (DbObject item in list)
                {
                    outc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc,"tc"+item.GetString("sizename"),item.GetString("sizename"),50,"[6]退厂数")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_plan").Value))
            {
                foreach (DbObject item in list)
                {
                    differencec++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec,"dif"+item.GetString("sizename"),item.GetString("sizename"),50,"[7]差额")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_make").Value) && Convert.ToBoolean(self.Get("filter_plan").Value))
            {
                foreach (DbObject item in list)
                {
                    jhzz++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz,"jhzz"+item.GetString("sizename"),item.GetString("sizename"),50,"[8]计划制造差异")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_make").Value) && Convert.ToBoolean(self.Get("filter_plansked").Value))
            {
                foreach (DbObject item in list)
                {
                    zzcc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc,"zzcc"+item.GetString("sizename"),item.GetString("sizename"),50,"[9]制造裁床差异")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_plansked").Value) && Convert.ToBoolean(self.Get("filter_indepot").Value))
            {
                foreach (DbObject item in list)
                {
                    ccrk++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc+ccrk,"ccrk"+item.GetString("sizename"),item.GetString("sizename"),50,"[10]裁床入库差异")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_dptplan").Value) && Convert.ToBoolean(self.Get("filter_indepot").Value))
            {
                foreach (DbObject item in list)
                {
                    dhrk++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc+ccrk+dhrk,"dhrk"+item.GetString("sizename"),item.GetString("sizename"),50,"[11]到货入库差异")
                    });
                }
            }
            if (Convert.ToBoolean(self.Get("filter_indepot").Value) && Convert.ToBoolean(self.Get("filter_make").Value))
            {
                foreach (DbObject item in list)
                {
                    zzrk++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc+ccrk+dhrk+zzrk,"zzrk"+item.GetString("sizename"),item.GetString("sizename"),50,"[12]制造入库差异")
                    });
                }
            }
            // Stock is read through ToBool here too, and is the final block of this layout.
            if (self.Get("filter_isstock").ToBool())
            {
                foreach (DbObject item in list)
                {
                    skc++;
                    fields.AddRange(new CloudFieldEntity[]{
                        new CloudFieldEntity(100008+planc+makec+scheduledc+deliveryc+inc+outc+differencec+jhzz+zzcc+ccrk+dhrk+zzrk+skc,"sk"+item.GetString("sizename"),item.GetString("sizename"),50,"[13]目前库存")
                    });
                }
            }

            // Returns the sub-category layout. For the same switches and sizes it has exactly as
            // many columns as the main-category layout.
            return fields;
        }
        #endregion

        #region .参数的下拉内容

        /// <summary>
        /// These strings are the options of the summary-mode drop-down. Query compares against them
        /// literally, so changing the text here means changing it there too.
        /// </summary>
        private DbArray get_filter_dtype()
        {
            DbArray list = new DbArray();
            // Each option is a DbObject with one value entry. That text is what comes back as
            // filter_dtype and is compared in Query.
            list.Add(new DbObject("value", "按款式汇总"));
            list.Add(new DbObject("value", "按大类汇总"));
            list.Add(new DbObject("value", "按小类汇总"));
            list.Add(new DbObject("value", "按供应商+款+色汇总"));
            // Four options are returned. The first, per-style summary, is also the default given
            // to the filter in GetReportParams.
            return list;
        }

        /// <summary>
        /// This fetches the size list that drives every dynamic column, using the current filter
        /// parameters. It opens and disposes its own report connection on each call. Each layout
        /// method calls it once and walks the result once per enabled block.
        /// </summary>
        private DbArray GetPlanSizeGroup()
        {
            // Each layout method calls this once per query, so a Query call opens this connection
            // and then, separately, the one in Query.
            using (DbReport db = self.GetDbReport())
            {
                // The layout methods walk the returned array many times after this connection has
                // been disposed. Each size entry is read only through its sizename key.
                DAPlanAndStockContrastReport da = new DAPlanAndStockContrastReport();
                // If this returns no sizes, every block adds no per-size columns. In the style and
                // supplier layouts only the subtotal columns remain.
                return da.GetPlanSizeGroup(db, self.Params);
            }
        }
        #endregion

    }
}
