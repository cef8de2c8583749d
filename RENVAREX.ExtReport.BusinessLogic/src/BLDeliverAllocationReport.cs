/*
 * Builds the cross-region allocation report and the grid column layout that goes with it.
 * ReportRegister parses the request filters from self.Data. It has DADeliverAllocationReport fill
 * temporary tables and return the name of the finished report table, then reads both the size list
 * and the rows from that table. The same size list and filters feed GetFields, so the per-size
 * field names in the layout come from the same sizes as the data. Rows go back in Data and column
 * definitions in MessageInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.BusinessLogic
{
    [ApiAttr("固定报表-订补铺代销买断跨区调拨报表")]
    public class BLDeliverAllocationReport : BaseBusiness
    {
        [ApiAttr("report.define.deliverallocationReport.register", "订补铺代销买断跨区调拨报表")]
        public CloudDataEntity ReportRegister()
        {
            // The report connection is disposed when the block exits, including when a data-access
            // call throws, and every data-access call below shares it.
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity ret = new CloudDataEntity();
                RENVAREX.ExtReport.DataAccess.DADeliverAllocationReport da = new RENVAREX.ExtReport.DataAccess.DADeliverAllocationReport();
                string tempTable = self.GetTempTable;

                // Three names are taken here and handed to GetRepot as its report, CKXS and
                // size-summary working tables.
                string tttable_Report = self.GetTempTable;
                string tttable_CKXS = self.GetTempTable;
                string tttable_sizeSummary = self.GetTempTable;
                DbObject queryParams = JsonHelper.JsonToDbObject(self.Data);
                // GetRepot must run first because it returns the name of the table that both
                // Getsizelist and GetReport read; moving it later leaves them without a source
                // table.
                string reportTable=da.GetRepot(db, self.Params, tttable_Report, tttable_CKXS, tttable_sizeSummary, queryParams);

                // The size list is fetched once and shared by the row query and GetFields, so row
                // columns and layout columns come from one set of sizes.
                DbArray sizelist = da.Getsizelist(db,reportTable);

                ret.Data = JsonHelper.ModelToJson(da.GetReport(db, sizelist, reportTable, queryParams));


                // Column definitions travel in MessageInfo beside the rows in Data, so the caller
                // gets layout and content in one response.
                ret.MessageInfo = JsonHelper.ModelToJson(GetFields(queryParams, sizelist));
                ret.Tag = 88;
                return ret;
            }
        }


        /// <summary>
        /// Builds the column list from the summary filter. Five fixed style columns always come
        /// first. Summary 2 adds color columns, 4 adds store columns and 5 adds settlement-party
        /// columns, while any other value adds no identity columns.
        /// </summary>
        private List<DevGridViewColumns> GetFields(DbObject data, DbArray sizelist)
        {
            List<DevGridViewColumns> items = new List<DevGridViewColumns>();

            short groupFields = data.GetInt16("summary");

            items.AddRange(new DevGridViewColumns[] {
                new DevGridViewColumns{FieldName="id",Caption="序号",Visible =true,Width=60,SummaryItem=SummaryItem.None }
                ,new DevGridViewColumns{FieldName="st_pitch",Caption="款式定位",Visible =true,Width=100,SummaryItem=SummaryItem.None }
                ,new DevGridViewColumns{FieldName="st_cloth",Caption="款式布种",Visible =true,Width=100,SummaryItem=SummaryItem.None }
                ,new DevGridViewColumns{FieldName="style_code",Caption="款式编码",Visible =true,Width=100,SummaryItem=SummaryItem.None }
                ,new DevGridViewColumns{FieldName="x_price",Caption="款式原价",Visible =true,Width=100,SummaryItem=SummaryItem.None }

            });

            if (groupFields == 2)
            {
                items.AddRange(new DevGridViewColumns[] {
                    new DevGridViewColumns{FieldName="colorid",Caption="颜色编码",Visible =true,Width=100,SummaryItem=SummaryItem.None }
                     , new DevGridViewColumns{FieldName="colorname",Caption="颜色名称",Visible =true,Width=80,SummaryItem=SummaryItem.None }
                });
            }
            if (groupFields == 4)
            {
                items.AddRange(new DevGridViewColumns[] {
                    new DevGridViewColumns{FieldName="depot_code",Caption="店铺编码",Visible =true,Width=100,SummaryItem=SummaryItem.None }
                     , new DevGridViewColumns{FieldName="depot_name",Caption="店铺名称",Visible =true,Width=80,SummaryItem=SummaryItem.None }
                });
            }
            if (groupFields == 5)
            {
                items.AddRange(new DevGridViewColumns[] {
                    new DevGridViewColumns{FieldName="merchant_code",Caption="结算方编码",Visible =true,Width=100,SummaryItem=SummaryItem.None }
                     , new DevGridViewColumns{FieldName="merchant_name",Caption="结算方名称",Visible =true,Width=80,SummaryItem=SummaryItem.None }
                });
            }

            //分组
            if (groupFields > 2)
            {
                // Above 2 (3, 4, 5 and higher) quantities are split by size. Each size gets four
                // Sum columns, one under each group title, named by prefix plus sizeid. For sizes
                // S and M the order is jhS, yfS, wfS, zcS, jhM, yfM, wfM, zcM. With an empty size
                // list no quantity columns are added at all.
                foreach (DbObject sizeItem in (List<DbObject>)sizelist)
                {
                    // The caption is the bare sizeid; only the GroupTitle tells the four columns
                    // of one size apart.
                    string fld = String.Format("jh{0}", sizeItem.GetString("sizeid"));
                    items.AddRange(new DevGridViewColumns[] {
                        new DevGridViewColumns{FieldName=fld,
                            Caption=String.Format("{0}",sizeItem.GetString("sizeid")),Visible =true,Width=80,SummaryItem=SummaryItem.Sum
                        ,GroupTitle="计划数量"}
                    });
                    fld = String.Format("yf{0}", sizeItem.GetString("sizeid"));
                    items.AddRange(new DevGridViewColumns[] {
                        new DevGridViewColumns{FieldName=fld,
                            Caption=String.Format("{0}",sizeItem.GetString("sizeid")),Visible =true,Width=80,SummaryItem=SummaryItem.Sum
                        ,GroupTitle="发货数量"}
                    });

                    fld = String.Format("wf{0}", sizeItem.GetString("sizeid"));
                    items.AddRange(new DevGridViewColumns[] {
                        new DevGridViewColumns{FieldName=fld,
                            Caption=String.Format("{0}",sizeItem.GetString("sizeid")),Visible =true,Width=80,SummaryItem=SummaryItem.Sum
                        ,GroupTitle="未发数量"}
                    });
                    fld = String.Format("zc{0}", sizeItem.GetString("sizeid"));
                    items.AddRange(new DevGridViewColumns[] {
                        new DevGridViewColumns{FieldName=fld,
                            Caption=String.Format("{0}",sizeItem.GetString("sizeid")),Visible =true,Width=80,SummaryItem=SummaryItem.Sum
                        ,GroupTitle="总仓库存"}
                    });


                }

            }
            else
            {
                // At summary 2 or below quantities are not split by size: four total columns nums,
                // fnums, wfnums and zcnums are used, and sizelist is not read.
                items.AddRange(new DevGridViewColumns[] {
                    new DevGridViewColumns{FieldName="nums",Caption="计划数量",Visible =true,Width=80,SummaryItem=SummaryItem.Sum}
                    ,new DevGridViewColumns{FieldName="fnums",Caption="发货数量",Visible =true,Width=80,SummaryItem=SummaryItem.Sum}
                    ,new DevGridViewColumns{FieldName="wfnums",Caption="未发数量",Visible =true,Width=80,SummaryItem=SummaryItem.Sum}
                    ,new DevGridViewColumns{FieldName="zcnums",Caption="总仓库存",Visible =true,Width=80,SummaryItem=SummaryItem.Sum}

                });
            }

            return items;
        }
    }
}
