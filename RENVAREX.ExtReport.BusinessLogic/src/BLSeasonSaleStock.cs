/*
 * Builds the sales-and-stock report by season, with extra columns for each week range.
 * ReportRegister takes three temporary table names and parses the request's Data JSON into
 * options. It first calls GetWeek to get the week ranges. The same week array and options then go
 * to GetRepot, which returns the rows, and to GetFields, which builds the matching columns.
 * GetWeek has to run first because both later calls use its result.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ExtReport.DataAccess;
using System;
using System.Collections.Generic;
using System.Data;

namespace RENVAREX.ExtReport.BusinessLogic
{
    [ApiAttr("固定报表-分季节销存表")]
    public class BLSeasonSaleStock : BaseBusiness
    {
        /// <summary>
        /// 注册 分季节销存表
        /// </summary>
        [ApiAttr("report.define.seasonsalestock.register", "分季节销存表")]
        public CloudDataEntity ReportRegister()
        {
            using (DbReport o = self.GetDbReport())
            {
                CloudDataEntity ret = new CloudDataEntity();
                DASeasonSaleStock _da = new DASeasonSaleStock();
                // Each of the three stages gets its own table name from GetTempTable: weeks, main
                // data and final result.
                string weekTable = self.GetTempTable;
                string mainTable = self.GetTempTable;
                string resultTable = self.GetTempTable;
                // The request options are parsed once and passed to both the query and GetFields,
                // so both read the same "summary" value.
                DbObject data = JsonHelper.JsonToDbObject(self.Data);
                DbArray arr = _da.GetWeek(o, self.Params, weekTable);
                ret.Data = JsonHelper.ModelToJson<DataTable>(_da.GetRepot(o, self.Params, mainTable, resultTable, arr, data));
                ret.MessageInfo = JsonHelper.ModelToJson(GetFields(data, arr));
                ret.Tag = 88;
                return ret;
            }
        }

        /// <summary>
        /// 获取显示的字段情况
        /// </summary>
        private List<DevGridViewColumns> GetFields(DbObject data, DbArray arr)
        {
            List<DevGridViewColumns> fields = new List<DevGridViewColumns>();
            fields.AddRange(new DevGridViewColumns[] 
            {
              new DevGridViewColumns(){FieldName="id",Caption="序号",Visible=true,Width=60,SummaryItem=SummaryItem.None}
            });
            // The "summary" option picks the grouping columns. A value of 1 adds depot code and
            // name, and 2 adds area. Any other value adds neither, so rows carry only "id" before
            // the measure columns.
            if (data.GetInt16("summary") == 1)
            {
                fields.AddRange(new DevGridViewColumns[]
            { 
             new DevGridViewColumns(){FieldName="depot_code",Caption="店铺编码",Visible=true,Width=100,SummaryItem=SummaryItem.None},
             new DevGridViewColumns(){FieldName="depot_name",Caption="店铺名称",Visible=true,Width=100,SummaryItem=SummaryItem.None}
            });
            }
            if (data.GetInt16("summary") == 2)
            {
                fields.AddRange(new DevGridViewColumns[]
            { 
             new DevGridViewColumns(){FieldName="depot_area",Caption="地区",Visible=true,Width=100,SummaryItem=SummaryItem.None}
            });
            }
           
            // These four measure columns come after any grouping columns and before the per-week
            // columns, in that order on the grid.
            fields.AddRange(new DevGridViewColumns[]
            {
             new DevGridViewColumns(){FieldName="kc_nums",Caption="库存数量",Visible=true,Width=100,SummaryItem=SummaryItem.None},
             new DevGridViewColumns(){FieldName="nums",Caption="销售数量",Visible=true,Width=100,SummaryItem=SummaryItem.None},
             new DevGridViewColumns(){FieldName="disc",Caption="平均折扣%",Visible=true,Width=80,SummaryItem=SummaryItem.None},
             new DevGridViewColumns(){FieldName="cxrate",Caption="存销比%",Visible=true,Width=80,SummaryItem=SummaryItem.None}
            });
            // Each week row adds two columns named after its begin date in yyyy-MM-dd form. A week
            // starting on date D and ending on E gives fields "nums"+D and "disc"+D under the
            // group header "D～E". Begin dates must be unique, or two columns share a FieldName.
            // With an empty week array, no per-week columns are added.
            foreach (DbObject o in arr)
            {
                fields.AddRange(new DevGridViewColumns[]
                 { 
                    new DevGridViewColumns(){FieldName=String.Format("nums{0}",o.GetDateTime("begdate").ToString("yyyy-MM-dd")),Caption="件数",GroupTitle=String.Format("{0}～{1}",o.GetDateTime("begdate").ToString("yyyy-MM-dd"), o.GetDateTime("enddate").ToString("yyyy-MM-dd")),Visible=true,Width=100,SummaryItem=SummaryItem.None},
                    new DevGridViewColumns(){FieldName=String.Format("disc{0}",o.GetDateTime("begdate").ToString("yyyy-MM-dd")),Caption="平均折扣%",GroupTitle=String.Format("{0}～{1}",o.GetDateTime("begdate").ToString("yyyy-MM-dd"), o.GetDateTime("enddate").ToString("yyyy-MM-dd")),Visible=true,Width=80,SummaryItem=SummaryItem.None}
                 });
            }
            return fields;
        }
    }
}
