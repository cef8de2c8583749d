/*
 * Serves the weekly sales analysis report. The API entry turns the begin and end filter texts into
 * a full-day DateTime range. It passes that range, the chosen grouping mode and the request
 * parameters to DAWeekRetail.QueryDataMain, then returns the rows in Data. GetFields builds the
 * column layout from the same mode string, putting grouping key columns first and then a fixed
 * block of per-weekday, weekly, previous-week and monthly measures. The mode text must match one
 * of GetFields' labels exactly for any key columns to appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr(remark = "每周销售分析表")]
    public class BLWeekRetail : BaseBusiness
    {
        /// <summary>
        /// Reads three filters, builds the layout and runs the query. Both the query and its
        /// serialization happen inside the using block, so the rows are produced before the
        /// connection is disposed.
        /// </summary>
        [ApiAttr(remark = "每周销售分析表", type = "report.newcustom.weekretail.repot")]
        public CloudDataEntity GetReport()
        {
            using (DbReport report = self.GetDbReport()) {
                CloudDataEntity returnData = new CloudDataEntity();
                DAWeekRetail dbHandle = new DAWeekRetail();
                //查询主体

                DateTime date_begin = Convert.ToDateTime(self.Get("filter_begdate").Value + " 00:00:00.001");
                // Appending times stretches the range over whole days: the begin day starts at
                // 00:00:00.001 and the end day runs to 23:59:59.998, so both end days are
                // included. A text that cannot be parsed makes Convert.ToDateTime throw
                // FormatException, which is not caught here.
                DateTime date_end = Convert.ToDateTime(self.Get("filter_enddate").Value + " 23:59:59.998");
                // The combo box text is used as is, both as the grouping mode for the query and as
                // the key that GetFields compares against its labels.
                string mode = self.Get("comboBox").Value;
                string selectSql = self.GetTempTable;

                List<DevGridViewColumns> _dgvcSystemSet = GetFields(mode);

                // self.Params is forwarded so QueryDataMain can read request parameters beyond the
                // three filters taken above.
                returnData.Data = JsonHelper.ModelToJson(dbHandle.QueryDataMain(report, mode, date_begin, date_end, self.Params));

                returnData.MessageInfo = JsonHelper.ModelToJson(_dgvcSystemSet);
                return returnData;
            }
        }

        /// <summary>
        /// Returns the grid columns for a grouping mode. The five checks are independent but test
        /// distinct labels, so at most one adds key columns. A mode matching none, including null
        /// or a label with different spacing, yields only the common measure columns.
        /// </summary>
        private List<DevGridViewColumns> GetFields(string type)
        {
            List<DevGridViewColumns> _dgvcSystemSet = new List<DevGridViewColumns>();

            // 按店 adds the shop code and name. The code column requests a Count summary and the
            // name requests none.
            if (type == "按店") {
                _dgvcSystemSet.AddRange(new DevGridViewColumns[] {
                     new DevGridViewColumns { FieldName = "depotid", Caption = "店铺编号", Visible = true, Width = 80, SummaryItem=SummaryItem.Count} ,
                     new DevGridViewColumns { FieldName = "depotname", Caption = "店铺名称", Visible = true, Width = 80, SummaryItem=SummaryItem.None},
                });
            }
            if (type == "按地区") {
                _dgvcSystemSet.AddRange(new DevGridViewColumns[] {
                     new DevGridViewColumns { FieldName = "st_area", Caption = "地区", Visible = true, Width = 80, SummaryItem=SummaryItem.Count} ,
                });
            }
            if (type == "按款式汇总") {
                _dgvcSystemSet.AddRange(new DevGridViewColumns[] {
                     new DevGridViewColumns { FieldName = "styleid", Caption = "款式编号", Visible = true, Width = 80, SummaryItem=SummaryItem.Count} ,
                     new DevGridViewColumns { FieldName = "stylename", Caption = "款式名称", Visible = true, Width = 80, SummaryItem=SummaryItem.None},
                });
            }
            // 按店款汇总 combines shop and style keys. Both code columns request a count, while the
            // name columns request none.
            if (type == "按店款汇总") {
                _dgvcSystemSet.AddRange(new DevGridViewColumns[] {
                     new DevGridViewColumns { FieldName = "depotid", Caption = "店铺编号", Visible = true, Width = 80, SummaryItem=SummaryItem.Count} ,
                     new DevGridViewColumns { FieldName = "depotname", Caption = "店铺名称", Visible = true, Width = 80, SummaryItem=SummaryItem.None} ,
                     new DevGridViewColumns { FieldName = "styleid", Caption = "款式编号", Visible = true, Width = 80, SummaryItem=SummaryItem.Count} ,
                     new DevGridViewColumns { FieldName = "stylename", Caption = "款式名称", Visible = true, Width = 80, SummaryItem=SummaryItem.None},
                });
            }
            // The label must equal the combo text exactly, plus sign included, or no key columns
            // are added.
            if (type == "按款式+颜色汇总") {
                _dgvcSystemSet.AddRange(new DevGridViewColumns[] {
                     new DevGridViewColumns { FieldName = "styleid", Caption = "款式编号", Visible = true, Width = 80, SummaryItem=SummaryItem.Count} ,
                     new DevGridViewColumns { FieldName = "stylename", Caption = "款式名称", Visible = true, Width = 80, SummaryItem=SummaryItem.None},
                     new DevGridViewColumns { FieldName = "colorid", Caption = "颜色编号", Visible = true, Width = 80, SummaryItem=SummaryItem.Count} ,
                     new DevGridViewColumns { FieldName = "colorname", Caption = "颜色名称", Visible = true, Width = 80, SummaryItem=SummaryItem.None},
                });
            }

            // Measure columns added for every mode. WRetail1 to WRetail7 and WSRetail1 to
            // WSRetail7 pair a quantity and an amount for 周一 through 周日 in that order, so index 1
            // is Monday and 7 is Sunday. Every quantity and amount column requests a Sum summary.
            // WeekZB, a percentage comparing the two weeks, requests None because adding
            // percentages across rows gives no meaningful total.
            _dgvcSystemSet.AddRange(new DevGridViewColumns[] {
                    new DevGridViewColumns { FieldName = "WRetail1", Caption = "件数", Visible = true, Width = 60, SummaryItem=SummaryItem.Sum,GroupTitle="周一"} ,
                    new DevGridViewColumns { FieldName = "WSRetail1", Caption = "金额", Visible = true, Width = 80, SummaryItem=SummaryItem.Sum,GroupTitle="周一"} ,
                    new DevGridViewColumns { FieldName = "WRetail2", Caption = "件数", Visible = true, Width = 60, SummaryItem=SummaryItem.Sum,GroupTitle="周二"} ,
                    new DevGridViewColumns { FieldName = "WSRetail2", Caption = "金额", Visible = true, Width = 80, SummaryItem=SummaryItem.Sum,GroupTitle="周二"} ,
                    new DevGridViewColumns { FieldName = "WRetail3", Caption = "件数", Visible = true, Width = 60, SummaryItem=SummaryItem.Sum,GroupTitle="周三"} ,
                    new DevGridViewColumns { FieldName = "WSRetail3", Caption = "金额", Visible = true, Width = 80, SummaryItem=SummaryItem.Sum,GroupTitle="周三"} ,
                    new DevGridViewColumns { FieldName = "WRetail4", Caption = "件数", Visible = true, Width = 60, SummaryItem=SummaryItem.Sum,GroupTitle="周四"} ,
                    new DevGridViewColumns { FieldName = "WSRetail4", Caption = "金额", Visible = true, Width = 80, SummaryItem=SummaryItem.Sum,GroupTitle="周四"} ,
                    new DevGridViewColumns { FieldName = "WRetail5", Caption = "件数", Visible = true, Width = 60, SummaryItem=SummaryItem.Sum,GroupTitle="周五"} ,
                    new DevGridViewColumns { FieldName = "WSRetail5", Caption = "金额", Visible = true, Width = 80, SummaryItem=SummaryItem.Sum,GroupTitle="周五"} ,
                    new DevGridViewColumns { FieldName = "WRetail6", Caption = "件数", Visible = true, Width = 60, SummaryItem=SummaryItem.Sum,GroupTitle="周六"} ,
                    new DevGridViewColumns { FieldName = "WSRetail6", Caption = "金额", Visible = true, Width = 80, SummaryItem=SummaryItem.Sum,GroupTitle="周六"} ,
                    new DevGridViewColumns { FieldName = "WRetail7", Caption = "件数", Visible = true, Width = 60, SummaryItem=SummaryItem.Sum,GroupTitle="周日"} ,
                    new DevGridViewColumns { FieldName = "WSRetail7", Caption = "金额", Visible = true, Width = 80, SummaryItem=SummaryItem.Sum,GroupTitle="周日"} ,
                    new DevGridViewColumns { FieldName = "WRetail", Caption = "件数", Visible = true, Width = 60, SummaryItem=SummaryItem.Sum,GroupTitle="本周总销售"} ,
                    new DevGridViewColumns { FieldName = "WSRetail", Caption = "金额", Visible = true, Width = 80, SummaryItem=SummaryItem.Sum,GroupTitle="本周总销售"} ,
                    new DevGridViewColumns { FieldName = "SNums", Caption = "件数", Visible = true, Width = 60, SummaryItem=SummaryItem.Sum,GroupTitle="上周总销售"} ,
                    new DevGridViewColumns { FieldName = "SSums", Caption = "金额", Visible = true, Width = 80, SummaryItem=SummaryItem.Sum,GroupTitle="上周总销售"} ,
                    new DevGridViewColumns { FieldName = "WeekZB", Caption = "两周相比%", Visible = true, Width = 80, SummaryItem=SummaryItem.None,GroupTitle=" "},
                    new DevGridViewColumns { FieldName = "MNums", Caption = "件数", Visible = true, Width = 60, SummaryItem=SummaryItem.Sum,GroupTitle="合计"} ,
                    new DevGridViewColumns { FieldName = "MSums", Caption = "金额", Visible = true, Width = 80, SummaryItem=SummaryItem.Sum,GroupTitle="合计"} ,
                    new DevGridViewColumns { FieldName = "ZNums", Caption = "件数", Visible = true, Width = 60, SummaryItem=SummaryItem.Sum,GroupTitle="本月总销售"} ,
                    new DevGridViewColumns { FieldName = "ZSums", Caption = "金额", Visible = true, Width = 80, SummaryItem=SummaryItem.Sum,GroupTitle="本月总销售"},
               });
            return _dgvcSystemSet;
        }
    }
}
