/*
 * Builds the replenishment and sales report, whose column set depends on data. The size list is
 * fetched first, and the column list is built from it. All field names are then lowercased, and
 * the same size object is passed to the row query, so both columns and rows derive from one list.
 * Columns are serialized into MessageInfo and rows into Data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.BusinessLogic
{
    /// <summary>
    ///  补货销售情况报表
    /// </summary>
    [Cloud.Public.ApiAttr("固定报表-补货销售情况报表")]
    public class BLReplenishRetailReport : BaseBusiness
    {
        /// <summary>
        /// 补货销售情况报表
        /// </summary>
        /// <returns></returns>
        [Cloud.Public.ApiAttr("report.define.replenishretailreport.register", "补货销售情况报表")]
        public CloudDataEntity ReportRegister()
        {
            using (Cloud.Public.DbReport db = self.GetDbReport())
            {
                CloudDataEntity result = new CloudDataEntity();
                DataAccess.DAReplenishRetailReport da = new DataAccess.DAReplenishRetailReport();
                var table = self.GetTempTable;
                // The sizes must be fetched before both GetFields and GetRepot. Reusing this one
                // object keeps the generated column names matched to the list the row query
                // receives.
                Cloud.Public.DbObject sizes = da.Sizes(db, self.Params);
                // Size-based names keep the case of the size id, so the loop below turns a name
                // like z_XL into z_xl. The fixed names are already lowercase.
                List<DevGridViewColumns> ls = GetFields(sizes);
                //所有列定义 转小写
                foreach (var field in ls) { field.FieldName = field.FieldName.ToLower(); }  

                result.MessageInfo = Cloud.Public.JsonHelper.ModelToJson(ls);
                result.Data = Cloud.Public.JsonHelper.ModelToJson(da.GetRepot(db, self.Params, table, sizes));
                result.Tag = 88;
                return result;
            }
        }

        /// <summary>
        /// 获取 补货销售列定义
        /// </summary>
        /// <param name="sizes"></param>
        /// <returns></returns>
        private List<DevGridViewColumns> GetFields(Cloud.Public.DbObject sizes)
        {
            // Seven fixed columns come first, and only the row-number column has a summary, a
            // count.
            List<DevGridViewColumns> columns = new List<DevGridViewColumns>();
            columns.AddRange(new DevGridViewColumns[]{ new DevGridViewColumns()
                                                    { FieldName = "id" , Caption = "序号" , Visible = true, Width = 60, SummaryItem = SummaryItem.Count },
                                                    new DevGridViewColumns(){ FieldName = "depot_code" , Caption = "店铺编码" , Visible = true, Width = 80, SummaryItem = SummaryItem.None},
                                                    new DevGridViewColumns(){FieldName = "depot_name" , Caption = "店铺名称" , Visible = true ,Width = 100 , SummaryItem = SummaryItem.None},
                                                    new DevGridViewColumns(){FieldName = "style_code" , Caption = "款式编码" , Visible = true ,Width = 100 , SummaryItem = SummaryItem.None},
                                                    new DevGridViewColumns(){FieldName = "style_name" , Caption = "款式名称" , Visible = true ,Width = 80 , SummaryItem = SummaryItem.None},
                                                    new DevGridViewColumns(){FieldName = "color_code" , Caption = "颜色编码" , Visible = true , Width = 80, SummaryItem = SummaryItem.None },
                                                    new DevGridViewColumns(){FieldName = "color_name" , Caption = "颜色名称" , Visible = true , Width = 80 , SummaryItem = SummaryItem.None}});
            //列生成
            var sizelist = sizes.GetArray("list");
            // One summed column is added per size under the sales group heading. The caption is
            // the bare size id, so the group title tells the two sets apart. An empty list leaves
            // only the seven fixed columns.
            foreach (Cloud.Public.DbObject size in sizelist)
            {
                columns.Add(new DevGridViewColumns()
                {
                    FieldName = string.Format("z_{0}", size.GetString("sizeid")),
                    Caption = string.Format("{0}", size.GetString("sizeid")),
                    Visible = true,
                    Width = 80,
                    GroupTitle = "销售",
                    SummaryItem = SummaryItem.Sum
                });
            }
            // A second pass over the same list keeps all x_ columns together under the
            // replenishment heading, after every z_ column. For example, sizes S and M give z_S,
            // z_M, x_S, x_M, for 11 columns in all.
            foreach (Cloud.Public.DbObject size in sizelist)
            {
                columns.Add(new DevGridViewColumns()
                {
                    FieldName = string.Format("x_{0}", size.GetString("sizeid")),
                    Caption = string.Format("{0}", size.GetString("sizeid")),
                    Visible = true,
                    Width = 80,
                    GroupTitle = "补货",
                    SummaryItem = SummaryItem.Sum
                });
            }
            // Field names are returned in their original case here, and the caller lowercases
            // them.
            return columns;

        }
    }
}
