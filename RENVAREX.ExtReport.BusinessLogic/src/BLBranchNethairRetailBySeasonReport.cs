/*
 * Builds a seasonal branch report whose grid layout depends on the data. ReportRegister opens a
 * report connection and lets the data-access class fill both the rows and a list of period
 * entries. It then serializes the rows into Data, and a column definition built from those entries
 * into MessageInfo. Each entry adds one group of eight columns, so the number of columns grows
 * with what the query returns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data;

using Cloud;
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;

using RENVAREX.ExtReport.DataAccess;

namespace RENVAREX.ExtReport.BusinessLogic
{
    [ApiAttr("固定报表-分支净发货零售（按季节）")]
    public class BLBranchNethairRetailBySeasonReport : BaseBusiness
    {
        [ApiAttr("report.define.branchnethairretailbyseasonreport.register", "分支净发货零售（按季节）")]
        public CloudDataEntity ReportRegister()
        {
            using (DbReport dbreport = this.self.GetDbReport())
            {
                CloudDataEntity entity;
                entity = new CloudDataEntity();

                DABranchNethairRetailBySeasonReport dao = new DABranchNethairRetailBySeasonReport();

                string temptable = this.self.GetTempTable;

                // The request body is parsed as JSON into the filter object handed to the query.
                DbObject job_filter = JsonHelper.JsonToDbObject(this.self.Data);
                // Starts empty and is passed by ref, so GetFilter below sees whatever GetData
                // leaves in it; that is why the column list is built only after the data call.
                DbArray months = new DbArray();
                entity.Data = JsonHelper.ModelToJson(dao.GetData(dbreport, this.self.Params, temptable, job_filter, ref months));
                entity.MessageInfo = JsonHelper.ModelToJson(GetFilter(months));
                entity.Tag = CloudTag.Standard;

                return entity;
            }
        }

        private List<DevGridViewColumns> GetFilter(DbArray monthlist)
        {
            List<DevGridViewColumns> list;

            list = new List<DevGridViewColumns>();

            // These three columns come first whatever the periods are; id carries a row count
            // summary, while the store code and name have none.
            list.AddRange(new DevGridViewColumns[] {
                new DevGridViewColumns(){ FieldName = "id", Caption = "序号", Width = 60, SummaryItem = SummaryItem.Count },
                new DevGridViewColumns(){ FieldName = "depot_code", Caption = "店铺编码", Width = 120, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "depot_name", Caption = "店铺名称", Width = 120, SummaryItem = SummaryItem.None },
                });

            // Each entry's jj value is appended to eight field-name prefixes and also used as the
            // group caption; for an entry whose jj is S1 the fields run shnumsS1, shsumsS1 through
            // jshsumsS1, all under group S1. An empty list leaves only the three leading columns,
            // and two entries with the same jj produce repeated field names.
            foreach (DbObject month in monthlist)
            {
                list.AddRange(new DevGridViewColumns[] {
                    new DevGridViewColumns(){ FieldName = string.Format("shnums{0}", month.GetString("jj")), Caption = "进货件数", Width = 80, SummaryItem = SummaryItem.Sum, GroupTitle = month.GetString("jj") },
                    new DevGridViewColumns(){ FieldName = string.Format("shsums{0}", month.GetString("jj")), Caption = "进货金额", Width = 80, SummaryItem = SummaryItem.Sum, GroupTitle = month.GetString("jj") },
                    new DevGridViewColumns(){ FieldName = string.Format("xsnums{0}", month.GetString("jj")), Caption = "销售件数", Width = 80, SummaryItem = SummaryItem.Sum, GroupTitle = month.GetString("jj") },
                    new DevGridViewColumns(){ FieldName = string.Format("xssums{0}", month.GetString("jj")), Caption = "销售金额", Width = 80, SummaryItem = SummaryItem.Sum, GroupTitle = month.GetString("jj") },
                    new DevGridViewColumns(){ FieldName = string.Format("fhnums{0}", month.GetString("jj")), Caption = "退货件数", Width = 80, SummaryItem = SummaryItem.Sum, GroupTitle = month.GetString("jj") },
                    new DevGridViewColumns(){ FieldName = string.Format("fhsums{0}", month.GetString("jj")), Caption = "退货金额", Width = 80, SummaryItem = SummaryItem.Sum, GroupTitle = month.GetString("jj") },
                    new DevGridViewColumns(){ FieldName = string.Format("jshnums{0}", month.GetString("jj")), Caption = "净进货件数", Width = 80, SummaryItem = SummaryItem.Sum, GroupTitle = month.GetString("jj") },
                    new DevGridViewColumns(){ FieldName = string.Format("jshsums{0}", month.GetString("jj")), Caption = "净进货金额", Width = 80, SummaryItem = SummaryItem.Sum, GroupTitle = month.GetString("jj") },
                    });
            }

            return list;
        }
    }
}
