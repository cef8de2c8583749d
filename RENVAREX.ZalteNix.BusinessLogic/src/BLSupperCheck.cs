/*
 * Serves the supplier reconciliation report. GetCheckDate returns a date that DASupperCheck
 * computes from the date parameter, together with the grid's column layout. QuerySupper and
 * QuerySub return the summary and detail tables. InsertRecord writes a confirmation record for the
 * bills posted in the request array, then re-reads the detail with the same parameters.
 * GetReportParams serves drill-through and uses formtype to choose between an arrival-document
 * query and a supplier bill query. Results are serialized with ModelTofastJSON, except the layout,
 * which uses ModelToJson.
 */
namespace RENVAREX.ZalteNix.BusinessLogic
{
    using Cloud.Public.BusinessLogic;
    using Cloud.Public.Entity;
    using System;
    using System.Linq;
    using Cloud.Public;
    using System.Collections.Generic;
    using RENVAREX.ZalteNix.DataAccess;
    using System.Data;

    /// <summary>
    /// 供应商对账单
    /// </summary>
    public class BLSupperCheck : BaseBusiness
    {
        //获取服务器日期
        [ApiAttr("report.evrirex.suppercheck.getweeknoe","获取日期")]
        public CloudDataEntity GetCheckDate()
        {
            CloudDataEntity cde = new CloudDataEntity();
            using (DbBase db=self.GetDbBase())
            {
                DASupperCheck read = new DASupperCheck();
            // When the date parameter is empty, no lookup is made and Data stays unset, but the
            // layout is still returned.
            var date= self.Get("date").Value;
            if (date!="")
             {
              var datetime=   read.GetDatetime(db, date);
              // Only the first cell of the first row is used; an empty result table makes this
              // index throw.
              cde.Data = datetime.Rows[0][0].ToString();
              }
                cde.MessageInfo = JsonHelper.ModelToJson(GetFields());
            }
            return cde;
        }
      
        //查询
        [ApiAttr("report.evrirex.suppercheck.suppercount","查询供应商对账单报表")]
        public CloudDataEntity QuerySupper()
        {
            CloudDataEntity cde = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DASupperCheck read = new DASupperCheck();
                cde.Data = JsonHelper.ModelTofastJSON(read.QueryReport2(db, self.Params));
            }
            return cde;
        }
        
        //查询明细
        [ApiAttr("report.evrirex.suppercheck.supperdetail", "查询供应商对账单明细报表")]
        public CloudDataEntity QuerySub()
        {
            CloudDataEntity cde = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DASupperCheck read = new DASupperCheck();
                cde.Data = JsonHelper.ModelTofastJSON(read.QuerySubReport2(db, self.Params));
            }
            return cde;
        }

        //实现确认对账逻辑
        [ApiAttr("report.evrirex.suppercheck.suredzcheck", "确认对账")]
        public CloudDataEntity InsertRecord()
        {
            CloudDataEntity cde = new CloudDataEntity();
            //加入对账记录
            using (DbReport db = self.GetDbReport())
            {
                DASupperCheck w = new DASupperCheck();
                // Turns the posted bill_id values into a comma-separated list of quoted literals.
                // Embedded quotes are doubled and a missing id becomes ''. For ids A1 and O'B the
                // text is 'A1','O''B'; an empty array gives an empty string.
                string strcsbill = string.Join(",", self.GetDbArray.Select(j => "'" + (j.GetString("bill_id") ?? "").Replace("'", "''") + "'"));
                // The record is written with the current user name and the request parameters.
                w.InsertRecond(db, strcsbill, self.UserName,self.Params);

                // MessageInfo becomes "1" only if InsertRecond returns without throwing.
                cde.MessageInfo = "1";
                // The detail is re-queried on the same connection after the insert, so the
                // response reflects the new record.
                cde.Data = JsonHelper.ModelTofastJSON(w.QuerySubReport2(db, self.Params));
            }
            return cde;
        }

        [ApiAttr("report.define.supplierbill.sub.getparms", "供应商对账单穿透")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity cde = new CloudDataEntity();
            DASupperCheck r = new DASupperCheck();

            // id is passed to both drill-through queries; filter_supplier_id and formtype are used
            // only by the bill branch.
            var csids = self.Get("id").Value;
            var formtype = self.Get("formtype").Value;
          
            var select_supper_id = self.Get("filter_supplier_id").Value;
            using (DbReport db = self.GetDbReport())
            {
                //到货单
            if (formtype == "0")
            {
                // formtype "0" selects the arrival-document detail, returned as a single table.
                cde.Data = JsonHelper.ModelTofastJSON(r.QueryCertSub(db, self.Params, csids));
            }
            else
            {
              
                //供应商进货单              
                var data = r.QueryBillSub(db, self.Params, csids, select_supper_id, formtype);
                // Any other formtype goes to QueryBillSub, which must return a DataSet with at
                // least two tables. The first becomes Data and the second becomes MessageInfo.
                cde.Data = JsonHelper.ModelTofastJSON(data.Tables[0]);
                cde.MessageInfo = JsonHelper.ModelTofastJSON(data.Tables[1]);
            }
            }
            return cde ;
        }
        /// <summary>
        /// Builds the layout in four blocks: identifying columns with an empty group title, the
        /// 本期应付 pair, the 本期已付 pair, then the closing columns. supplier_id has Visible false, so it
        /// stays in the layout but is not shown. xuhao is counted, qcsums has no summary, and every
        /// column after qcsums is summed.
        /// </summary>
        private List<DevGridViewColumns> GetFields()
        {
            List<DevGridViewColumns> columns = new List<DevGridViewColumns>();
            // DEVGRIDVIEW 表头

            columns.AddRange(new DevGridViewColumns[]{

             new DevGridViewColumns
             {
                 FieldName = "xuhao",
                 Caption = "序号",
                 Visible = true,
                 Width = 70,
                 GroupTitle = "",
                 SummaryItem = SummaryItem.COUNT,
             },
             new DevGridViewColumns
             {
                 FieldName = "states",
                 Caption = "状态",
                 Visible = true,
                 Width = 70,
                 GroupTitle = "",
                 SummaryItem = SummaryItem.NONE,
             },
              new DevGridViewColumns
             {
                 FieldName = "supplierid",
                 Caption = "供应商编号",
                 Visible = true,
                 Width = 100,
                 GroupTitle = "",
                 SummaryItem = SummaryItem.NONE,
             },
             
             new DevGridViewColumns
             {
                 FieldName = "supplier_id",
                 Caption = "供应商",
                 Visible = false,
                 Width = 100,
                 GroupTitle = "",
                 SummaryItem = SummaryItem.NONE,
             },
              new DevGridViewColumns
             {
                 FieldName = "s_name",
                 Caption = "供应商名称",
                 Visible = true,
                 Width = 120,
                 GroupTitle = "",
                 SummaryItem = SummaryItem.NONE,
             },
              new DevGridViewColumns
             {
                 FieldName = "helpid",
                 Caption = "助记码",
                 Visible = true,
                 Width = 100,
                 GroupTitle = "",
                 SummaryItem = SummaryItem.NONE,
             },

              new DevGridViewColumns
             {
                 FieldName = "qcsums",
                 Caption = "期初金额",
                 Visible = true,
                 Width = 100,
                 GroupTitle = "",
                 SummaryItem = SummaryItem.NONE,
             }

             
            });
            // DEVGRIDVIEW 表身 
            columns.AddRange(new DevGridViewColumns[]{
              new DevGridViewColumns
              {
                  // Purchase amount and payable vouchers share the 本期应付 group title.
                  FieldName = "shsums",
                  Caption = "进货金额",
                  Visible = true,
                  Width = 100,
                  GroupTitle = "本期应付",
                  SummaryItem = SummaryItem.SUM,
              },
              new DevGridViewColumns
              {
                  FieldName = "yfsums",
                  Caption = "应付凭证",
                  Visible = true,
                  Width = 100,
                  GroupTitle = "本期应付",
                  SummaryItem = SummaryItem.SUM,
              }
              });


            columns.AddRange(new DevGridViewColumns[] {
             new DevGridViewColumns
              {
                  // Returns amount is grouped with paid vouchers under 本期已付.
                  FieldName = "thsums",
                  Caption = "退货金额",
                  Visible = true,
                  Width = 100,
                  GroupTitle = "本期已付",
                  SummaryItem = SummaryItem.SUM,
              },
              new DevGridViewColumns
              {
                  FieldName = "yssums",
                  Caption = "已付凭证",
                  Visible = true,
                  Width = 100,
                  GroupTitle = "本期已付",
                  SummaryItem = SummaryItem.SUM,
              }
              });
            columns.AddRange(new DevGridViewColumns[] {
             new DevGridViewColumns
              {
                  // This block's group title is a single space, not the empty string used by the
                  // first block.
                  FieldName = "qmsums",
                  Caption = "期末金额",
                  Visible = true,
                  Width = 100,
                  GroupTitle = " ",
                  SummaryItem = SummaryItem.SUM,
              },
                 new DevGridViewColumns
              {
                  FieldName = "up_month_balance",
                  Caption = "上月对帐余额",
                  Visible = true,
                  Width = 100,
                  GroupTitle = " ",
                  SummaryItem = SummaryItem.SUM,
              }
              });
            // Returns the columns in the order they were added, and that order is the display
            // order.
            return columns;
        
        }
      
    }

}
