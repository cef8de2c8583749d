/*
 * Builds the response for the seasonal goods report with amounts. ReportRegister opens a report
 * database handle and parses the request's JSON into a DbObject. It asks
 * DASeasonSaleGoodsPriceReport.GetRepot for the rows and serialises them into Data, then
 * serialises the column layout from GetFields into MessageInfo. Most columns come in bands of
 * quantity, cost amount and current-price amount, and each band shares one GroupTitle. All of this
 * happens inside one using block, so any work that reads through the handle must stay inside it.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ExtReport.DataAccess;

namespace RENVAREX.ExtReport.BusinessLogic
{
    /// <summary>
    /// 分季节货品情况一览表(带金额)
    /// </summary>
    [ApiAttr("固定报表-分季节货品情况一览表(带金额)")]
    public class BLSeasonSaleGoodsPriceReport : BaseBusiness
    {
        /// <summary>
        /// 报表注册
        /// </summary>
        [ApiAttr("report.define.seasonsalegoodspricereport.register", "分季节货品情况一览表(带金额)")]
        public CloudDataEntity ReportRegister()
        {
            // The DbReport is disposed when the using block exits, including after the return
            // below, so GetRepot and the serialisation of its result both run while the handle is
            // still open.
            using (DbReport dbReport = self.GetDbReport())
            {
                CloudDataEntity model = new CloudDataEntity();
                DASeasonSaleGoodsPriceReport da = new DASeasonSaleGoodsPriceReport();
                string tempSaleTableName = self.GetTempTable;
                // GetTempTable is read as a property on each line, and the value read here is the
                // one handed to GetRepot below.
                string tempGoodsTableName = self.GetTempTable;
                string tempgoodskctable = self.GetTempTable;

                DbArray tempdata = new DbArray();
                // self.Data is parsed once, so GetRepot and GetFields receive the same DbObject
                // built from the request.
                DbObject data = JsonHelper.JsonToDbObject(self.Data);
                // The report handle, the request parameters, the temp table name and the parsed
                // data go to the data access layer, and whatever it returns is serialised as the
                // row set. The FieldName values in GetFields name columns of these rows, so
                // renaming a column on either side means changing the other as well.
                model.Data = JsonHelper.ModelToJson(da.GetRepot(dbReport, self.Params, tempGoodsTableName, data));
                // The column layout travels in MessageInfo rather than in Data, so a reader of
                // this response takes the rows from Data and the header from MessageInfo.
                model.MessageInfo = JsonHelper.ModelToJson(GetFields(data, tempdata));

                // BLSeasonSaleStockrate sets the same Tag value of 88 on its response.
                model.Tag = 88;

                return model;
            }
        }

        /// <summary>
        /// 获取表头
        /// </summary>
        private List<DevGridViewColumns> GetFields(DbObject data, DbArray tempdata)
        {
            // The list is built fresh on every call, and its order is the display order. The shown
            // code produces the same 43 columns in the same order for any arguments.
            List<DevGridViewColumns> fields = new List<DevGridViewColumns>();

            // Only the id column has SummaryItem.Count, so the footer counts rows. Every other
            // column uses SummaryItem.None and gets no footer total. Columns that share a
            // GroupTitle are listed next to each other so each title forms one band; for example
            // jmdhnums, jmdhjcost and jmdhsums all sit under 加盟订货. Field name suffixes are not
            // uniform across bands: cost uses jcost, cost or jums, and current price uses sums or
            // xums. A changed name must match the row column exactly. Widths follow one pattern:
            // 60 for id, 120 for the date and every cost column, and 80 for the rest.
            DevGridViewColumns[] fieldSaleArray = new DevGridViewColumns[] //销售表字段
            {
                new DevGridViewColumns{FieldName="id",Caption="序号",Visible=true, Width=60,SummaryItem= SummaryItem.Count },
                new DevGridViewColumns{FieldName="st_dh_date",Caption="款式上货日期",Visible=true, Width=120,SummaryItem= SummaryItem.None },
                new DevGridViewColumns{FieldName="jmdhnums",  Caption="数量",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle= "加盟订货" },
                new DevGridViewColumns{FieldName="jmdhjcost",  Caption="成本金额",Visible=true, Width=120,SummaryItem= SummaryItem.None,GroupTitle= "加盟订货" },
                new DevGridViewColumns{FieldName="jmdhsums",  Caption="现价金额",Visible=true, Width=80,SummaryItem= SummaryItem.None,GroupTitle= "加盟订货" },

                new DevGridViewColumns{FieldName="zylynums",  Caption="数量",Visible=true, Width=80,SummaryItem= SummaryItem.None,GroupTitle= "自营及联营上货" },
                new DevGridViewColumns{FieldName="zylyjcost",  Caption="成本金额",Visible=true, Width=120,SummaryItem= SummaryItem.None,GroupTitle= "自营及联营上货" },
                new DevGridViewColumns{FieldName="zylysums",  Caption="现价金额",Visible=true, Width=80,SummaryItem= SummaryItem.None,GroupTitle= "自营及联营上货" },

                new DevGridViewColumns{FieldName="sdnums",  Caption="数量",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="首批落单" },
                new DevGridViewColumns{FieldName="sdjcost",  Caption="成本金额",Visible=true, Width=120,SummaryItem= SummaryItem.None, GroupTitle="首批落单" },
                new DevGridViewColumns{FieldName="sdsums",  Caption="现价金额",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="首批落单" },

                new DevGridViewColumns{FieldName="blnums",  Caption="数量",Visible=true, Width=80,SummaryItem= SummaryItem.None,GroupTitle= "首单备料" },
                new DevGridViewColumns{FieldName="bljcost",  Caption="成本金额",Visible=true, Width=120,SummaryItem= SummaryItem.None,GroupTitle= "首单备料" },
                new DevGridViewColumns{FieldName="blsums",  Caption="现价金额",Visible=true, Width=80,SummaryItem= SummaryItem.None,GroupTitle= "首单备料" },

                //追单
                new DevGridViewColumns{FieldName="jdnums",  Caption="数量",Visible=true, Width=80,SummaryItem= SummaryItem.None,GroupTitle= "追单" },
                new DevGridViewColumns{FieldName="jdjcost",  Caption="成本金额",Visible=true, Width=120,SummaryItem= SummaryItem.None,GroupTitle= "追单"  },
                new DevGridViewColumns{FieldName="jdsums",  Caption="现价金额",Visible=true, Width=80,SummaryItem= SummaryItem.None,GroupTitle= "追单"  },

                //累计
                new DevGridViewColumns{FieldName="ljnums",  Caption="数量",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="累计" },
                new DevGridViewColumns{FieldName="ljcost",  Caption="成本金额",Visible=true, Width=120,SummaryItem= SummaryItem.None, GroupTitle="累计" },
                new DevGridViewColumns{FieldName="ljsums",  Caption="现价金额",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="累计" },

                //实到仓
                new DevGridViewColumns{FieldName="style_count",  Caption="款数",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="实到仓" },
                new DevGridViewColumns{FieldName="kc_nums",  Caption="数量",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="实到仓" },
                new DevGridViewColumns{FieldName="kc_jums",  Caption="成本金额",Visible=true, Width=120,SummaryItem= SummaryItem.None, GroupTitle="实到仓" },
                new DevGridViewColumns{FieldName="kc_xums",  Caption="现价金额",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="实到仓" },

                new DevGridViewColumns{FieldName="cy_style_count",  Caption="款数",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="到仓差异" },
                new DevGridViewColumns{FieldName="cy_nums",  Caption="数量",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="到仓差异" },
                new DevGridViewColumns{FieldName="cy_jums",  Caption="成本金额",Visible=true, Width=120,SummaryItem= SummaryItem.None, GroupTitle="到仓差异" },
                new DevGridViewColumns{FieldName="cy_sums",  Caption="现价金额",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="到仓差异" },

                 new DevGridViewColumns{FieldName="dhch_nums",  Caption="数量",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="加盟订货出货" },
                new DevGridViewColumns{FieldName="dhch_jums",  Caption="成本金额",Visible=true, Width=120,SummaryItem= SummaryItem.None, GroupTitle="加盟订货出货" },
                new DevGridViewColumns{FieldName="dhch_xums",  Caption="现价金额",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="加盟订货出货" },

                 new DevGridViewColumns{FieldName="bhch_nums",  Caption="数量",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="加盟补货出货" },
                new DevGridViewColumns{FieldName="bhch_jums",  Caption="成本金额",Visible=true, Width=120,SummaryItem= SummaryItem.None, GroupTitle="加盟补货出货" },
                new DevGridViewColumns{FieldName="bhch_xums",  Caption="现价金额",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="加盟补货出货" },

                 new DevGridViewColumns{FieldName="phch_nums",  Caption="数量",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="加盟铺货出货" },
                new DevGridViewColumns{FieldName="phch_jums",  Caption="成本金额",Visible=true, Width=120,SummaryItem= SummaryItem.None, GroupTitle="加盟铺货出货" },
                new DevGridViewColumns{FieldName="phch_xums",  Caption="现价金额",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="加盟铺货出货" },

                 new DevGridViewColumns{FieldName="zych_nums",  Caption="数量",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="自营出货" },
                new DevGridViewColumns{FieldName="zych_jums",  Caption="成本金额",Visible=true, Width=120,SummaryItem= SummaryItem.None, GroupTitle="自营出货" },
                new DevGridViewColumns{FieldName="zych_sums",  Caption="现价金额",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="自营出货" },

                 new DevGridViewColumns{FieldName="zch_nums",  Caption="数量",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="总出货" },
                new DevGridViewColumns{FieldName="zch_jums",  Caption="成本金额",Visible=true, Width=120,SummaryItem= SummaryItem.None, GroupTitle="总出货" },
                new DevGridViewColumns{FieldName="zch_sums",  Caption="现价金额",Visible=true, Width=80,SummaryItem= SummaryItem.None, GroupTitle="总出货" },

            };
            
            // AddRange appends the array's elements in order, so the order of the array literal is
            // the on-screen column order.
            fields.AddRange(fieldSaleArray);

            return fields;
        }
    }
}
