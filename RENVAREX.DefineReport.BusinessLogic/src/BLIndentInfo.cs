/*
 * Serves a multi-step report of order, replenishment, distribution and transfer quantities against
 * shipped, outstanding and central-warehouse stock, grouped five ways. GetReport returns the
 * filter registration plus a six-item step list, and Query reads exec_step, expected to name one
 * of those steps. Every Query call obtains a temp table name from DAIndentInfo.GetData1. The first
 * step returns that name, middle steps echo exec_temptable, and the last step returns SQL that
 * pages through the temp table, with the column layout trimmed to the columns the table really
 * holds. get_report_fields and Query both branch on the same filter_dtype strings listed by
 * get_filter_dtype.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// Holds no state of its own: every method reads request parameters through self, and each
    /// GetSizeFields call opens its own report connection.
    /// </summary>
    public class BLIndentInfo : BaseBusiness
    {
        [ApiAttr("report.fixedtype.indentinfo.get", "订补铺调发货情况查询表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity result = new CloudDataEntity();
            var defineReport = new DefineReportRegister();
            defineReport.report_type = EnumDefineReport.FixedType;
            defineReport.AddPower(EnumDefinePower.clothing);
            defineReport.AddPower(EnumDefinePower.depot);
            defineReport.AddPower(EnumDefinePower.dept);
            // The dates default to the first of the current month and to now. The grouping select
            // defaults to style+color+size, and all five boolean flags default to on;
            // get_report_fields later compares the flags' text against False.
            defineReport.AddFilter(
               new DefineReportParam(EnumDefineParam.Date,"filter_begdate","开始日期","查询条件",DateTime.Now.ToString("yyyy-MM-01")),
               new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "结束日期", "查询条件", DateTime.Now),
               new DefineReportParam(EnumDefineParam.Select, "filter_dtype", "汇总方式", "查询条件","按款式+颜色+尺码",get_filter_dtype()),
               new DefineReportParam(EnumDefineParam.Boolean, "filter_attr1", "查询订货", "默认",true),
               new DefineReportParam(EnumDefineParam.Boolean, "filter_attr2", "查询补货", "默认", true),
               new DefineReportParam(EnumDefineParam.Boolean, "filter_attr3", "查询铺货", "默认", true),
               new DefineReportParam(EnumDefineParam.Boolean, "filter_attr4", "查询跨区调货", "默认", true),
               new DefineReportParam(EnumDefineParam.Boolean, "filter_attr5", "库存", "默认", true)
               );
            defineReport.report_query = "Query";
            // Each step entry is text of the form number,label. Query compares exec_step against
            // the full texts of steps 1 and 6, so those two entries must stay in line with Query.
            // Steps 2 to 5 all fall to the same branch there.
            DbArray view_report_step = new DbArray();
            view_report_step.Add(new DbObject("step", "1,创建临时表"));
            view_report_step.Add(new DbObject("step", "2,1订补铺调货"));
            view_report_step.Add(new DbObject("step", "3,2发货"));
            view_report_step.Add(new DbObject("step", "4,3未货"));
            view_report_step.Add(new DbObject("step", "5,4总仓"));
            view_report_step.Add(new DbObject("step", "6,组织数据"));
            result.MessageInfo = JsonHelper.ModelToJson(view_report_step);
            result.Data = JsonHelper.ModelToJson(defineReport);
            return result;
        }

        /// <summary>
        /// Builds the output columns for the grouping named in filter_dtype; a value matching none
        /// of the five options yields an empty list. Grouping columns come first. For the
        /// size-level groupings, per-size quantity columns follow, named with a block prefix 1_ to
        /// 4_ plus the size id, and each block is closed by its z1nums and z2sums totals.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();
            //按款式+颜色+尺码
            if (self.Get("filter_dtype").Value == "按款式+颜色+尺码")
            {
                result.AddRange(new CloudFieldEntity[] {
                   new CloudFieldEntity(10101001, "st_pitch", "款式定位", 80,"","COUNT"),
                   new CloudFieldEntity(10101001, "st_cloth", "款式布种", 80),
                   new CloudFieldEntity(10101001, "styleid", "款式编号",100),
                   new CloudFieldEntity(1, "j_price", "款式原价", 80,"","SUM"),
                   new CloudFieldEntity(10101001, "colorid", "颜色编号",80),
                   new CloudFieldEntity(10101001, "colorname", "颜色名称", 80)
                   });
                // Size ids come from DAIndentInfo.GetSize. With sizes S and M, the first block
                // gets 1_S, 1_M, 1_z1nums and 1_z2sums.
                DbArray sections = GetSizeFields();
                //订补铺调
                if (self.Get("filter_attr1").Value != "False" || self.Get("filter_attr2").Value != "False" || self.Get("filter_attr3").Value != "False" || self.Get("filter_attr4").Value != "False")
                {
                    // The order, shipped and outstanding blocks are emitted together when any of
                    // the first four flags holds anything other than the exact text False.
                    // Switching off only some of those flags therefore still keeps all three
                    // blocks.
                    foreach (var p in sections)
                    {
                        result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "1_"+p.GetString("sizeid"), p.GetString("sizeid"),70,"1订补铺调货","SUM")
                       });
                    }
                    result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "1_z1nums", "Z1数量", 70,"1订补铺调货","SUM")
                       });
                    result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "1_z2sums", "Z2金额", 70,"1订补铺调货","SUM")
                       });
                    //发货情况
                    foreach (var hz in sections)
                    {
                        result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "2_"+hz.GetString("sizeid"), hz.GetString("sizeid"),70,"2发货","SUM")
                       });
                    }
                    result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "2_z1nums", "Z1数量", 70,"2发货","SUM")
                       });
                    result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "2_z2sums", "Z2金额", 70,"2发货","SUM")
                       });
                    //未货情况
                    foreach (var hz in sections)
                    {
                        result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "3_"+hz.GetString("sizeid"), hz.GetString("sizeid"),70,"3未货","SUM")
                       });
                    }
                    result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "3_z1nums", "Z1数量", 70,"3未货","SUM")
                       });
                    result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "3_z2sums", "Z2金额", 70,"3未货","SUM")
                       });
                }
                //总仓
                if (self.Get("filter_attr5").Value != "False")
                {
                    // The central-warehouse block depends only on the fifth flag, independently of
                    // the other four.
                    foreach (var hz in sections)
                    {
                        result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "4_"+hz.GetString("sizeid"), hz.GetString("sizeid"),70,"4总仓","SUM")
                       });
                    }
                    result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "4_z1nums", "Z1数量",70,"4总仓","SUM")
                       });
                    result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "4_z2sums", "Z2金额",70,"4总仓","SUM")
                       });
                }
            }
            //按款式+颜色
            if (self.Get("filter_dtype").Value == "按款式+颜色")
            {
                // The style+color and style-only groupings ignore the flags and add no size
                // columns. Each block contributes only its z1nums total, under the same column
                // names the size-level groupings use.
                result.AddRange(new CloudFieldEntity[] {
                   new CloudFieldEntity(10101001, "st_pitch", "款式定位", 80,"","COUNT"),
                   new CloudFieldEntity(10101001, "st_cloth", "款式布种", 80),
                   new CloudFieldEntity(10101001, "styleid", "款式编号",100),
                   new CloudFieldEntity(1, "j_price", "款式原价", 80,"","SUM"),
                   new CloudFieldEntity(10101001, "colorid", "颜色编号",80),
                   new CloudFieldEntity(10101001, "colorname", "颜色名称", 80),
                   new CloudFieldEntity(1, "1_z1nums", "1订补铺调货",100,"","SUM"),
                   new CloudFieldEntity(1, "2_z1nums", "2发货",80,"","SUM"),
                   new CloudFieldEntity(1, "3_z1nums", "3未货",80,"","SUM"),
                   new CloudFieldEntity(1, "4_z1nums", "4总仓",80,"","SUM")
                   });
            }
            //按款式
            if (self.Get("filter_dtype").Value == "按款式")
            {
                // Same as the style+color grouping, minus the two color columns.
                result.AddRange(new CloudFieldEntity[] {
                   new CloudFieldEntity(10101001, "st_pitch", "款式定位", 80,"","COUNT"),
                   new CloudFieldEntity(10101001, "st_cloth", "款式布种", 80),
                   new CloudFieldEntity(10101001, "styleid", "款式编号",100),
                   new CloudFieldEntity(1, "j_price", "款式原价", 80,"","SUM"),
                   new CloudFieldEntity(1, "1_z1nums", "1订补铺调货",100,"","SUM"),
                   new CloudFieldEntity(1, "2_z1nums", "2发货",80,"","SUM"),
                   new CloudFieldEntity(1, "3_z1nums", "3未货",80,"","SUM"),
                   new CloudFieldEntity(1, "4_z1nums", "4总仓",80,"","SUM")
                   });
            }
            //按结算方+款号+颜色+尺码 or 按店铺+款号+颜色+尺码
            if (self.Get("filter_dtype").Value == "按结算方+款+色+码" || self.Get("filter_dtype").Value == "按店铺+款+色+码")
            {
                // Here the leading settlement-party or store id column carries the COUNT summary,
                // so the style-position column, which carries it in the other groupings, is added
                // without one.
                if (self.Get("filter_dtype").Value == "按结算方+款+色+码")
                {
                    result.AddRange(new CloudFieldEntity[] {
                      new CloudFieldEntity(10101001, "merchantid", "结算方编号",80,"","COUNT"),
                      new CloudFieldEntity(10101001, "merchantname", "结算方名称", 80),
                    });
                }
                else if (self.Get("filter_dtype").Value == "按店铺+款+色+码")
                {
                    result.AddRange(new CloudFieldEntity[] {
                      new CloudFieldEntity(10101001, "depotid", "店铺编号",80,"","COUNT"),
                      new CloudFieldEntity(10101001, "depotname", "店铺名称", 80),
                    });
                }
                result.AddRange(new CloudFieldEntity[] {
                   new CloudFieldEntity(10101001, "st_pitch", "款式定位", 80),
                   new CloudFieldEntity(10101001, "st_cloth", "款式布种", 80),
                   new CloudFieldEntity(10101001, "styleid", "款式编号",100),
                   new CloudFieldEntity(1, "j_price", "款式原价", 80,"","SUM"),
                   new CloudFieldEntity(10101001, "colorid", "颜色编号",80),
                   new CloudFieldEntity(10101001, "colorname", "颜色名称", 80),
                   });
                // From here on, the per-size blocks repeat the style+color+size branch unchanged,
                // so a change to one copy needs the same change in the other.
                DbArray sections = GetSizeFields();
                //订补铺调
                if (self.Get("filter_attr1").Value != "False" || self.Get("filter_attr2").Value != "False" || self.Get("filter_attr3").Value != "False" || self.Get("filter_attr4").Value != "False")
                {
                    foreach (var p in sections)
                    {
                        result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "1_"+p.GetString("sizeid"), p.GetString("sizeid"),70,"1订补铺调货","SUM")
                       });
                    }
                    result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "1_z1nums", "Z1数量", 70,"1订补铺调货","SUM")
                       });
                    result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "1_z2sums", "Z2金额", 70,"1订补铺调货","SUM")
                       });
                    //发货情况
                    foreach (var hz in sections)
                    {
                        result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "2_"+hz.GetString("sizeid"), hz.GetString("sizeid"),70,"2发货","SUM")
                       });
                    }
                    result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "2_z1nums", "Z1数量", 70,"2发货","SUM")
                       });
                    result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "2_z2sums", "Z2金额", 70,"2发货","SUM")
                       });
                    //未货情况
                    foreach (var hz in sections)
                    {
                        result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "3_"+hz.GetString("sizeid"), hz.GetString("sizeid"),70,"3未货","SUM")
                       });
                    }
                    result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "3_z1nums", "Z1数量", 70,"3未货","SUM")
                       });
                    result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "3_z2sums", "Z2金额", 70,"3未货","SUM")
                       });
                }
                //总仓
                if (self.Get("filter_attr5").Value != "False")
                {
                    foreach (var hz in sections)
                    {
                        result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "4_"+hz.GetString("sizeid"), hz.GetString("sizeid"),70,"4总仓","SUM")
                       });
                    }
                    result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "4_z1nums", "Z1数量",70,"4总仓","SUM")
                       });
                    result.AddRange(new CloudFieldEntity[] {
                       new CloudFieldEntity(1, "4_z2sums", "Z2金额",70,"4总仓","SUM")
                       });
                }
            }
            return result;
        }

        /// <summary>
        /// The five option strings are matched verbatim by get_report_fields and Query; a new
        /// option needs a branch in both.
        /// </summary>
        public DbArray get_filter_dtype()
        {
            DbArray result = new DbArray();
            result.Add(new DbObject("value", "按款式+颜色+尺码"));
            result.Add(new DbObject("value", "按款式+颜色"));
            result.Add(new DbObject("value", "按款式"));
            result.Add(new DbObject("value", "按结算方+款+色+码"));
            result.Add(new DbObject("value", "按店铺+款+色+码"));
            return result;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (var db = self.GetDbReport())
            {
                var da = new DAIndentInfo();
                string tempTable = "";
                // dtype stays 1 when filter_dtype matches no option. Query then builds data for
                // the style+color+size grouping, while get_report_fields returns no columns for
                // that same value.
                int dtype = 1;
                //按款式+颜色+尺码
                if (self.Get("filter_dtype").Value == "按款式+颜色+尺码")
                {
                    dtype = 1;
                }
                //按款式+颜色
                else if (self.Get("filter_dtype").Value == "按款式+颜色")
                {
                    dtype = 2;
                }
                //按款式
                else if (self.Get("filter_dtype").Value == "按款式")
                {
                    dtype = 3;
                }
                //按结算方+款+色+码
                else if (self.Get("filter_dtype").Value == "按结算方+款+色+码")
                {
                    dtype = 4;
                }
                //按店铺+款+色+码
                else if (self.Get("filter_dtype").Value == "按店铺+款+色+码")
                {
                    dtype = 5;
                }
                // GetData1 runs on every step, whichever one exec_step names. The string it
                // returns is used as the temp table name in the step-6 SQL and is returned as-is
                // on step 1.
                tempTable = da.GetData1(db, self.Params, dtype);
                //组织数据
                if (self.Get("exec_step").Value == "6,组织数据")
                {
                    // The statement selects the first TOP @@ROWCOUNT rows ordered by xuhao, then
                    // deletes rows with those same xuhao values. Each execution therefore removes
                    // the rows it returned, and the next one starts after them; {0} is the temp
                    // table name in all three places.
                    result.Data = string.Format("\r\nSELECT TOP @@ROWCOUNT a.*\r\nFROM {0} a \r\nORDER BY a.xuhao\r\n\r\nDELETE FROM {0} WHERE xuhao IN(SELECT TOP @@ROWCOUNT a.xuhao FROM {0} a ORDER BY a.xuhao) \r\n", tempTable);
                    var reportField = get_report_fields();
                    // One sample row supplies the column names present in the temp table. On an
                    // empty table it is null, and every prefixed column is dropped below.
                    var checkFields = db.Single("SELECT TOP 1 * FROM "+tempTable);
                    // Walking backwards keeps RemoveAt from shifting indices still to be visited.
                    // Index 0 is not tested; in every branch it holds the first grouping column.
                    for (var i = reportField.Count - 1; i > 0; i--) {
                        var fieldName = reportField[i].FieldName;
                        // This is a substring test, not a prefix test. For example, with sizes S,
                        // M and L and a temp table holding only 1_S and 1_M, column 1_L is
                        // removed, while 1_S, 1_M and unprefixed columns like styleid stay.
                        if ((fieldName.Contains("1_") || fieldName.Contains("2_") || fieldName.Contains("3_") || fieldName.Contains("4_")))
                        {
                            if (checkFields==null || !(checkFields.Keys.Contains(fieldName)))
                            {
                                reportField.RemoveAt(i);
                            }
                        }
                    }
                    // The step-6 reply carries the temp table name and the trimmed column layout
                    // as JSON in MessageInfo, and Tag is set to 1 only on this step.
                    DbObject execOption = new DbObject();
                    execOption.Set("temptable", tempTable);
                    execOption.Set("cols", JsonHelper.ModelToJson(reportField));
                    result.MessageInfo = JsonHelper.ModelToJson(execOption);
                    result.Tag = 1;
                }
                //创建临时表
                else if (self.Get("exec_step").Value == "1,创建临时表")
                {
                    result.Data = tempTable;
                }
                //订补铺调 or 发货 or 未货 or 总仓
                else
                {
                    // Steps 2 to 5, and any other exec_step text, return the exec_temptable
                    // parameter unchanged rather than the name just obtained from GetData1.
                    result.Data = self.Get("exec_temptable").Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Opens a separate report connection for the size lookup and disposes of it before the
        /// caller uses the returned array.
        /// </summary>
        private DbArray GetSizeFields()
        {
            using (var db = self.GetDbReport())
            {
                var da = new DAIndentInfo();
                return da.GetSize(db,self.Params);
            }
        }
    }
}
