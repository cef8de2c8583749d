/*
 * Serves the packing-difference report for factory return documents through three endpoints, each
 * opening a DbBase for the call and letting a DAOutdepot do the querying. Getoutdepot and
 * Getoutdepotwo both first call QueryReport with the request id and Params, and pass the string it
 * returns on to the later data-access calls. Getoutdepotwo also builds the grid column layout from
 * the same size list it uses for the data. GetTmboxid needs only the id.
 */
using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;
using System.Data;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    [ApiAttr("商品退厂单装箱差异")]
    public class BLOutdepot : BaseBusiness
    {

        [ApiAttr("report.evrirex.outdepotboxcy.outdepot", "一维数据")]
        public CloudDataEntity Getoutdepot()
        {
            CloudDataEntity ret = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAOutdepot op = new DAOutdepot();
                string id = self.Get("id").Value;
                // The returned string is handed to GetTable below rather than used here, so
                // QueryReport must run first inside the same db scope.
                string strReport = op.QueryReport(db, id, self.Params);
                DataSet ds = op.GetTable(db, strReport, id, self.Params);
                // Table 0 becomes the data and table 1 goes out in MessageInfo, so GetTable must
                // return at least two tables or the index throws.
                ret.Data = JsonHelper.ModelToJson<DataTable>(ds.Tables[0]);
                ret.MessageInfo = JsonHelper.ModelToJson<DataTable>(ds.Tables[1]);
            }
            return ret;
        }

        [ApiAttr("report.evrirex.outdepotboxcy.Tmboxid",
             "获取装箱单")]
        public CloudDataEntity GetTmboxid()
        {
            CloudDataEntity ret = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAOutdepot op = new DAOutdepot();
                string id = self.Get("id").Value;
                
                ret.Data = JsonHelper.ModelToJson<DbArray>(op.QueryReportBoxid(db, id));
            }
            return ret;
        }

        [ApiAttr("report.evrirex.outdepotboxcy.twooutdepot", "二维数据")]
        public CloudDataEntity Getoutdepotwo()
        {
            CloudDataEntity ret = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAOutdepot op = new DAOutdepot();
                string id = self.Get("id").Value;
                string strReport = op.QueryReport(db, id, self.Params);
                // The size list is read once and passed both to GetOutdepotTwo and to GetFields,
                // so the positional tc_, zx_ and cy_ column names follow the same size order the
                // data query receives.
                DbArray sizelist = op.getTempTableSizeList(db, strReport);
                ret.Data = JsonHelper.ModelToJson<DbArray>(op.GetOutdepotTwo(db, sizelist, self.Params, strReport));
                ret.MessageInfo = JsonHelper.ModelToJson<List<DevGridViewColumns>>(GetFields(sizelist));
            }
            return ret;
        }

        /// <summary>
        /// 报表字段显示
        /// </summary>
        private List<DevGridViewColumns> GetFields(DbArray sizelist)
        {
            List<DevGridViewColumns> list = new List<DevGridViewColumns>();

            list.AddRange(new DevGridViewColumns[]{ 
                new DevGridViewColumns() { FieldName = "styleid", Caption = "款式编码", Visible = true,Width =120,GroupTitle= "",SummaryItem =SummaryItem.Custom},
                new DevGridViewColumns() { FieldName = "style_name", Caption = "款式名称", Visible = true,Width =120,GroupTitle= "",SummaryItem =SummaryItem.None},
                new DevGridViewColumns() { FieldName = "colorid", Caption = "颜色", Visible = true,Width =75,GroupTitle= "",SummaryItem =SummaryItem.None},
                new DevGridViewColumns() { FieldName = "color_name", Caption = "颜色名称", Visible = true,Width =75,GroupTitle= "",SummaryItem =SummaryItem.None},

            });
            // Each group has its own counter starting at 0, so every group numbers its sizes from
            // 0 in sizelist order; the field names are positions, not the size ids themselves.
            int i = 0;
            int j = 0;
            int k = 0;
            // Group order is fixed: returned quantities (tc_), then packed (zx_), then difference
            // (cy_), each followed by its total column. With sizes S, M and L the list is the 4
            // fixed columns, tc_0 to tc_2, tcnums, zx_0 to zx_2, zxnums, cy_0 to cy_2 and cynums,
            // 16 in all; an empty size list leaves 7.
            foreach (DbObject size in sizelist)
            {
                list.AddRange(new DevGridViewColumns[]{ 
                    new DevGridViewColumns() { FieldName ="tc_"+i, Caption = size.GetString("sizeid"), Visible = true,Width =50,GroupTitle= "退厂数量",SummaryItem =SummaryItem.Sum},
                });
                i++;
            }
            list.AddRange(new DevGridViewColumns[]{ 
                   new DevGridViewColumns() { FieldName = "tcnums", Caption = "合计", Visible = true,Width =80,GroupTitle= "退厂数量",SummaryItem =SummaryItem.Sum},
            });

            foreach (DbObject size in sizelist)
            {
                list.AddRange(new DevGridViewColumns[]{ 
                    new DevGridViewColumns() { FieldName ="zx_"+j, Caption = size.GetString("sizeid"), Visible = true,Width =50,GroupTitle= "装箱数量",SummaryItem =SummaryItem.Sum},
                });
                j++;
            }
            list.AddRange(new DevGridViewColumns[]{    new DevGridViewColumns() { FieldName = "zxnums", Caption = "合计", Visible = true,Width =80,GroupTitle= "装箱数量",SummaryItem =SummaryItem.Sum},
            });
            foreach (DbObject size in sizelist)
            {
                list.AddRange(new DevGridViewColumns[]{ 
                    new DevGridViewColumns() { FieldName ="cy_"+k, Caption = size.GetString("sizeid"), Visible = true,Width =50,GroupTitle= "差异数量",SummaryItem =SummaryItem.Sum},
                });
                k++;
            }
            list.AddRange(new DevGridViewColumns[]{    new DevGridViewColumns() { FieldName = "cynums", Caption = "合计", Visible = true,Width =80,GroupTitle= "差异数量",SummaryItem =SummaryItem.Sum}
            });
            return list;
        }
    }
}
