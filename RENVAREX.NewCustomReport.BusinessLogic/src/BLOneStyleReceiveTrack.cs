/*
 * Serves two endpoints of a report that tracks one style going into and out of a shop: Query
 * returns the summary rows, and QuerySub returns detail rows plus the grid column layout to show
 * with them. Both read their filters from the request object and pass the work to
 * DAOneStyleReceiveTrack. QuerySub first builds a full column list through GetFields, which opens
 * its own report connection to fetch the style's sizes. It then drops the columns that a sample
 * row of the detail table does not carry.
 */
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("固定报表-店铺单款收发追踪")]
    public class BLOneStyleReceiveTrack : BaseBusiness
    {
        [ApiAttr("report.newcustom.stybytrack.pos.get", "查询店铺单款收发追踪报表")]
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = this.self.GetDbBase())
            {
                DAOneStyleReceiveTrack daoStyleReceiveTrack = new DAOneStyleReceiveTrack();
                DbObject obj = this.self.GetDbObject;
                // The request dates carry no time, so a time of day is appended to stretch the
                // range from the start of the begin day to the end of the end day.
                string begdt = obj.GetString("begdt") + " 00:00:00.001";
                string enddt = obj.GetString("enddt") + " 23:59:59.997";
                // The depot is taken from this.self rather than from the request object, so the
                // summary is always for the session's depot.
                string depotid = this.self.Depot_Id;
                string styleid = obj.GetString("styleid");

                result.Data = JsonHelper.ModelToJson<DbArray>(daoStyleReceiveTrack.getList(db, this.self.Params, begdt, enddt, depotid, styleid));
            }
            return result;
        }

        [ApiAttr("report.newcustom.stybytracksub.pos.get", "查询店铺单款收发追踪明细")]
        public CloudDataEntity QuerySub()
        {
            using (DbReport report = this.self.GetDbReport())
            {
                CloudDataEntity result = new CloudDataEntity();
                DAOneStyleReceiveTrack daoStyleReceiveTrack = new DAOneStyleReceiveTrack();
                DbObject obj = this.self.GetDbObject;
                string tbname = obj.GetString("tbname");
                string shopid = obj.GetString("code");
                string styleid = obj.GetString("styleid");
                string tmpTableName = this.self.GetTempTable;
                // GetStockTwo is given the temp table name and returns a different table name. The
                // pruning below samples that returned table, while the rows sent back are read
                // from tmpTableName.
                string parentTable = daoStyleReceiveTrack.GetStockTwo(report,tbname,shopid,styleid, this.self.Params, tmpTableName);
                List<DevGridViewColumns> gridColumns = GetFields();
                DbObject tmpObj = report.Single(string.Format("SELECT TOP 1 * FROM {0}", parentTable));
                // Walking backwards keeps RemoveAt from shifting entries that are still to be
                // visited. The loop stops at index 1, so the first column, xuhao, is never checked
                // and always stays.
                for (int i = (gridColumns.Count - 1); i > 0; i--)
                {
                    string fieldName = gridColumns[i].FieldName;
                    if (fieldName == null)
                    {
                        gridColumns.RemoveAt(i);
                        continue;
                    }
                    // A column stays only when a sample row exists and either holds the field as a
                    // key or GetString returns non-null for it. If the parent table is empty,
                    // every checked column is removed.
                    if (tmpObj == null || !tmpObj.Keys.Contains(fieldName))
                        if(tmpObj == null || tmpObj.GetString(fieldName) == null)
                            gridColumns.RemoveAt(i);
                }
                result.Data = JsonHelper.ModelToJson<DataTable>(report.QueryTable(string.Format("select * from {0}", tmpTableName)));
                result.MessageInfo = JsonHelper.ModelToJson<List<DevGridViewColumns>>(gridColumns);
                return result;
            }
        }

        /// <summary>
        /// Column order is fixed: the leading descriptive and price columns, then one column per
        /// size of the style, then the total quantity and two amount columns.
        /// </summary>
        private List<DevGridViewColumns> GetFields()
        {
            List<DevGridViewColumns> gridColumns = new List<DevGridViewColumns>();
            gridColumns.AddRange(new DevGridViewColumns[]{
                new DevGridViewColumns(){ FieldName="xuhao",Caption="序号",Visible=true,Width=60,SummaryItem=SummaryItem.Count},
                new DevGridViewColumns(){ FieldName="styleid",Caption="款式编号",Visible=true,Width=80,SummaryItem=SummaryItem.None},
                new DevGridViewColumns(){ FieldName="s_name",Caption="款式名称",Visible=true,Width=80,SummaryItem=SummaryItem.None},
                new DevGridViewColumns(){ FieldName="colorid",Caption="颜色编码",Visible=true,Width=80,SummaryItem=SummaryItem.None},
                new DevGridViewColumns(){ FieldName="colorname",Caption="颜色名称",Visible=true,Width=80,SummaryItem=SummaryItem.None},
                new DevGridViewColumns(){ FieldName="x_price",Caption="现价",Visible=true,Width=80,SummaryItem=SummaryItem.Sum},
                new DevGridViewColumns(){ FieldName="discount",Caption="折扣",Visible=true,Width=80,SummaryItem=SummaryItem.Sum},
                new DevGridViewColumns(){ FieldName="s_price",Caption="结算价",Visible=true,Width=80,SummaryItem=SummaryItem.Sum}
            });
            DbArray dbArray = GetStockSizeType();
            foreach (DbObject obj in dbArray)
            {
                // The field name is the lowercased size name, and that is what QuerySub compares
                // with the sample row's keys. For example, a sizename of XL gives field xl with
                // caption XL.
                gridColumns.AddRange(new DevGridViewColumns[]{
                    new DevGridViewColumns(){ FieldName=string.Format("{0}",obj.GetString("sizename").ToLower()),Caption=string.Format("{0}",obj.GetString("sizename")),Visible=true,Width=80,SummaryItem=SummaryItem.Sum}
                });
            }
            gridColumns.AddRange(new DevGridViewColumns[]{
                new DevGridViewColumns(){ FieldName="nums",Caption="合计",Visible=true,Width=80,SummaryItem=SummaryItem.Sum},
                new DevGridViewColumns(){ FieldName="xpsums",Caption="现价金额",Visible=true,Width=80,SummaryItem=SummaryItem.Sum},
                new DevGridViewColumns(){ FieldName="spsums",Caption="结算价金额",Visible=true,Width=80,SummaryItem=SummaryItem.Sum}
            });
            return gridColumns;
        }

        /// <summary>
        /// Opens a report connection of its own, so when QuerySub calls it, two connections are
        /// open at once. The size list depends only on the styleid in the request.
        /// </summary>
        private DbArray GetStockSizeType()
        {
            using (DbReport report = this.self.GetDbReport())
            {
                DAOneStyleReceiveTrack daoStyleReceiveTrack = new DAOneStyleReceiveTrack();
                DbObject obj = this.self.GetDbObject;
                string styleid = obj.GetString("styleid");
                return daoStyleReceiveTrack.GetStockSizeType(report,this.self.Params,styleid);
            }
        }
    }
}
