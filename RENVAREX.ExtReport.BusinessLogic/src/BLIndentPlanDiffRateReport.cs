/*
 * Builds the plan-versus-stock-in difference rate report. ReportRegister opens a report database
 * handle, parses the request body from self.Data, and passes it with self.Params and a temporary
 * table name to the data-access class. That class returns the report rows and also fills a header
 * array through its ref argument. The header array then drives GetFields, which turns it into grid
 * column definitions. Rows go out in Data and the column list in MessageInfo, both as JSON.
 * GetFields has to run after GetRepot, because the columns come from the header rows that GetRepot
 * fills in.
 */
using Cloud.Public;
using Cloud.Public.Entity;
//声明命名空间
using System.Collections.Generic;
using System.Text;
using System.Data;
namespace RENVAREX.ExtReport.BusinessLogic
{
    /// <summary>
    /// 固定报表-生成入库数和计划数差异率分析表
    /// </summary>
    [ApiAttr("固定报表-生成入库数和计划数差异率分析表")]
    public class BLIndentPlanDiffRateReport: BaseBusiness
    {
        /// <summary>
        /// 报表注册
        /// </summary>
        [ApiAttr("report.define.indentplandiffratereport.register", "生成入库数和计划数差异率分析表")]
        public CloudDataEntity ReportRegister()
        {
            // The using block disposes the report handle when the method returns, after the query
            // that needs it has run and the response has been built.
            using (DbReport df = self.GetDbReport())
            {
                CloudDataEntity datas = new CloudDataEntity();
                RENVAREX.ExtReport.DataAccess.DAIndentPlanDiffRateReport da = new DataAccess.DAIndentPlanDiffRateReport();
                DbArray tempname = new DbArray();
                // resulttemp is the temporary table name the data-access query works against; each
                // read of GetTempTable supplies a name.
                string resulttemp = self.GetTempTable;
                string maketemp = self.GetTempTable;
                string temp_wx = self.GetTempTable;
                string temp_indentdetail = self.GetTempTable;
                string temp_makeorderdetail = self.GetTempTable;
                string temp_makeadditems = self.GetTempTable;
                string temp_rs = self.GetTempTable;
                string temp_ts = self.GetTempTable;
                // Request filter values arrive as JSON in self.Data, and the same parsed object
                // goes to both the query and GetFields.
                DbObject data = JsonHelper.JsonToDbObject(self.Data);
                // Starts empty and is filled by GetRepot through the ref argument; GetFields later
                // reads dtype and sizeid from each of its rows.
                DbArray tempdata = new DbArray();
                // The query result is serialized to JSON before it is stored, so the caller
                // receives text, not objects.
                datas.Data = JsonHelper.ModelToJson(da.GetRepot(df, self.Params, resulttemp, data, ref tempdata));

                // The column layout travels in MessageInfo beside the rows in Data, so one
                // response carries both the data and the columns to show it.
                datas.MessageInfo = JsonHelper.ModelToJson(this.GetFields(data, tempdata));
                datas.Tag = 88;
                return datas;
            }
        }

        /// <summary>
        /// Builds the column list in display order. It starts with eleven fixed descriptive
        /// columns, then adds four groups of per-size quantity columns, each closed by a subtotal,
        /// and ends with unit price and total difference amount.
        /// </summary>
        private List<DevGridViewColumns> GetFields(DbObject data, DbArray tempdata)
        {
            List<DevGridViewColumns> fields = new List<DevGridViewColumns>();
            fields.AddRange(new[]
            {
                new DevGridViewColumns()
                {
                    // The serial-number column is the only one in this fixed block that is
                    // summarised with a count; the other ten carry no summary.
                    FieldName=@"xh",
                    Caption=@"序号",
                    Visible=true,
                    Width=60,
                    SummaryItem=SummaryItem.Count
                },
                new DevGridViewColumns()
                {
                    FieldName=@"code",
                    Caption=@"单号",
                    Visible=true,
                    Width=160,
                    SummaryItem=SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName=@"sure_date",
                    Caption=@"入库日期",
                    Visible=true,
                    Width=80,
                    SummaryItem=SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName=@"st_dh_date",
                    Caption=@"款式定位(货期)",
                    Visible=true,
                    Width=80,
                    SummaryItem=SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName=@"supplierid",
                    Caption=@"供应商编号",
                    Visible=true,
                    Width=80,
                    SummaryItem=SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName=@"supp_name",
                    Caption=@"供应商名称",
                    Visible=true,
                    Width=80,
                    SummaryItem=SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName=@"st_cloth",
                    Caption=@"款式布种",
                    Visible=true,
                    Width=80,
                    SummaryItem=SummaryItem.None
                },
                  new DevGridViewColumns()
                {
                    FieldName=@"styleid",
                    Caption=@"款式编号",
                    Visible=true,
                    Width=80,
                    SummaryItem=SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName=@"s_name",
                    Caption=@"款式名称",
                    Visible=true,
                    Width=80,
                    SummaryItem=SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName=@"colorid",
                    Caption=@"颜色编号",
                    Visible=true,
                    Width=80,
                    SummaryItem=SummaryItem.None
                },
                  new DevGridViewColumns()
                {
                    FieldName=@"colorname",
                    Caption=@"颜色名称",
                    Visible=true,
                    Width=80,
                    SummaryItem=SummaryItem.None
                }
            });
            // m numbers the per-size columns across all four groups and is never reset, so the
            // names run s1, s2, and so on without a break. Example: with two sizes for each dtype,
            // the plan columns are s1 and s2, cutting s3 and s4, stock-in s5 and s6, and
            // difference rate s7 and s8.
            int m = 0;
            //计划数
            foreach(var headitem in  tempdata)
                {
                // Only rows whose dtype is 1jh belong to the plan group. tempdata is scanned once
                // per group, so a row whose dtype matches none of the four codes produces no
                // column. Within a group, columns follow the order of the rows in tempdata.
                if (headitem.GetString("dtype") == "1jh")
                {
                    m++;
                    fields.AddRange(new[]
                     {
                        new DevGridViewColumns()
                          {
                                // The caption comes from the row's sizeid, but the field name
                                // comes only from the position counter. A size's field name
                                // therefore depends on how many matching rows come before it in
                                // all the groups, not on the size itself.
                                FieldName=string.Format(@"s{0}",m),
                                Caption=headitem.GetString("sizeid"),
                                Width=80,
                                SummaryItem=SummaryItem.Custom ,
                                 GroupTitle="计划数"
                            }
                    });
                }
                }
            // The subtotal is appended after the loop, so it always follows the last size column
            // of its group, and it is still added when the group has no sizes.
            fields.AddRange(new[]
            {
                new DevGridViewColumns()
                {
                    FieldName=@"jhnums",
                    Caption=@"小计",
                    Visible=true,
                    Width=80,
                    SummaryItem=SummaryItem.Custom ,
                    GroupTitle="计划数"
                }
            });
            //裁床数
            foreach(var headitem in  tempdata)
            {
                // Cutting-quantity sizes carry on numbering from where the plan group stopped,
                // because m is shared.
                if (headitem.GetString("dtype") == "2cc")
                {
                    m++;
                    fields.AddRange(new[]
                     {
                        new DevGridViewColumns()
                          {
                                FieldName=string.Format(@"s{0}",m),
                                Caption=headitem.GetString("sizeid"),
                                Width=80,
                                SummaryItem=SummaryItem.Custom ,
                                 GroupTitle="裁床数"
                            }
                    });
                }
            }
            fields.AddRange(new[]
            {
                new DevGridViewColumns()
                {
                    FieldName=@"ccnums",
                    Caption=@"小计",
                    Visible=true,
                    Width=80,
                    SummaryItem=SummaryItem.Custom ,
                    GroupTitle="裁床数"
                }
            });
            //入库数
            foreach(var headitem in  tempdata)
                {
                // Stock-in sizes come third. With no 3rk rows, m is left unchanged and this group
                // holds only its subtotal.
                if (headitem.GetString("dtype") == "3rk")
                {
                    m++;
                    fields.AddRange(new[]
                     {
                        new DevGridViewColumns()
                          {
                                FieldName=string.Format(@"s{0}",m),
                                Caption=headitem.GetString("sizeid"),
                                Width=80,
                                SummaryItem=SummaryItem.Custom ,
                                 GroupTitle="入库数"
                            }
                    });
                }
                }
            fields.AddRange(new[]
            {
                new DevGridViewColumns()
                {
                    FieldName=@"rknums",
                    Caption=@"小计",
                    Visible=true,
                    Width=80,
                    SummaryItem=SummaryItem.Custom ,
                    GroupTitle="入库数"
                }
            });
            //差异率
            foreach(var headitem in  tempdata)
            {
                // Difference-rate sizes come last, so their field names take the highest s
                // numbers.
                if (headitem.GetString("dtype") == "4cyl")
                {
                    m++;
                    fields.AddRange(new[]
                     {
                        new DevGridViewColumns()
                          {
                                FieldName=string.Format(@"s{0}",m),
                                Caption=headitem.GetString("sizeid"),
                                Width=80,
                                SummaryItem=SummaryItem.Custom ,
                                 GroupTitle="差异率"
                            }
                    });
                }
            }
            fields.AddRange(new[]
            {
                new DevGridViewColumns()
                {
                    FieldName=@"cyls",
                    Caption=@"小计",
                    Visible=true,
                    Width=80,
                    SummaryItem=SummaryItem.Custom ,
                    GroupTitle="差异率"
                }
            });

            // Unit price and total difference amount sit outside any group and close the list.
            fields.AddRange(new[]
            {
                new DevGridViewColumns()
                {
                    FieldName=@"jprice",
                    Caption=@"零售单价",
                    Visible=true,
                    Width=80,
                    SummaryItem=SummaryItem.Custom
                },
                new DevGridViewColumns()
                {
                    FieldName=@"cysums",
                    Caption=@"总差异额",
                    Visible=true,
                    Width=80,
                    SummaryItem=SummaryItem.Custom
                }
            });
            return fields;
        }


    }
}
