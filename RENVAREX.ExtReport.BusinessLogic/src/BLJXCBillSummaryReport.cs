/*
 * Serves a bill summary report in one call. ReportRegister opens a report connection and has the
 * data-access class run the query against the request filter and a temp table name. It returns the
 * rows as JSON in Data, with a fixed column layout in MessageInfo. Unlike the seasonal report, the
 * columns do not depend on the query result, so GetFilter takes no input and returns the same list
 * every time.
 */
using System.Collections.Generic;
using System.Data;

using Cloud;
using Cloud.Public;
using Cloud.Public.DataAccess;
using Cloud.Public.Entity;

using RENVAREX.ExtReport.DataAccess;

namespace RENVAREX.ExtReport.BusinessLogic
{
    [ApiAttr("亚涛定制-进销存单据汇总报表")]
    public class BLJXCBillSummaryReport : BaseBusiness
    {
        [ApiAttr("report.define.jxcbillsummaryreport.register", "进销存单据汇总报表")]
        public CloudDataEntity ReportRegister()
        {
            // The connection is disposed when the using block ends, after the rows have been
            // fetched and serialized to JSON, so the returned entity holds only strings.
            using (DbReport dbreport = this.self.GetDbReport())
            {
                CloudDataEntity entity;
                entity = new CloudDataEntity();

                DAJXCBillSummaryReport dao = new DAJXCBillSummaryReport();
                string temptable = this.self.GetTempTable;

                // The request body is read as JSON, and its fields become the filter passed
                // straight to GetData together with the request parameters.
                DbObject job_filter = JsonHelper.JsonToDbObject(this.self.Data);
                entity.Data = JsonHelper.ModelToJson(dao.GetData(dbreport, this.self.Params, temptable, job_filter));
                entity.MessageInfo = JsonHelper.ModelToJson(GetFilter());
                // Marks the entity with the standard tag, the same value the seasonal report
                // registration sets.
                entity.Tag = CloudTag.Standard;

                return entity;
            }
        }

        private List<DevGridViewColumns> GetFilter()
        {
            List<DevGridViewColumns> list;

            list = new List<DevGridViewColumns>();
            // Column order in this array is the grid order. typecode, menucode and bill_id are
            // sent with zero width and Visible false, so they remain part of the layout without
            // being shown. oid gets a row count, and only the quantity znums and amount spsums
            // columns are summed, so the footer shows one count and two totals.
            list.AddRange(new DevGridViewColumns[] {
                new DevGridViewColumns(){ FieldName = "oid", Caption = "序号", Width = 60, SummaryItem = SummaryItem.Count },
                new DevGridViewColumns(){ FieldName = "typecode", Caption = "业务类型", Width = 0, SummaryItem = SummaryItem.None, Visible = false },
                new DevGridViewColumns(){ FieldName = "typename", Caption = "业务名称", Width = 60, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "menucode", Caption = "菜单编码", Width = 0, SummaryItem = SummaryItem.None, Visible = false },
                new DevGridViewColumns(){ FieldName = "bill_id", Caption = "单据ID", Width = 0, SummaryItem = SummaryItem.None, Visible = false },
                new DevGridViewColumns(){ FieldName = "states", Caption = "单据状态", Width = 60, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "code", Caption = "单据编码", Width = 160, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "cz_code", Caption = "参照单编码", Width = 160, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "selltype", Caption = "单据类型", Width = 100, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "fdepot_code", Caption = "发货地编码", Width = 160, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "fdepot_name", Caption = "发货地名称", Width = 160, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "sdepot_code", Caption = "收货地编码", Width = 160, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "sdepot_name", Caption = "收货地名称", Width = 160, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "supp_code", Caption = "供应商编码", Width = 160, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "supp_name", Caption = "供应商名称", Width = 160, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "depot_code", Caption = "店铺编码", Width = 160, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "depot_name", Caption = "店铺名称", Width = 160, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "znums", Caption = "数量", Width = 80, SummaryItem = SummaryItem.Sum },
                new DevGridViewColumns(){ FieldName = "spsums", Caption = "金额", Width = 80, SummaryItem = SummaryItem.Sum },
                new DevGridViewColumns(){ FieldName = "cr_name", Caption = "制单人", Width = 120, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "cr_date", Caption = "制单日期", Width = 100, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "chk_name", Caption = "审核人", Width = 120, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "chk_date", Caption = "审核日期", Width = 100, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "sure_name", Caption = "登账人", Width = 120, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "sure_date", Caption = "登账日期", Width = 100, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "comment", Caption = "备注", Width = 60, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "prn_count", Caption = "打印次数", Width = 120, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "prn_name", Caption = "最后打印人", Width = 120, SummaryItem = SummaryItem.None },
                new DevGridViewColumns(){ FieldName = "prn_date", Caption = "最后打印日期", Width = 100, SummaryItem = SummaryItem.None },
            });

            // The caller serializes this list into MessageInfo, so it is rebuilt on every request.
            return list;
        }
    }

}
