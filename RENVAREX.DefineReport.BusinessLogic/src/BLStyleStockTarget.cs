/*
 * Builds a per-store stock report whose size columns depend on the data. Register describes the
 * report. Query first fetches a SQL source fragment and the list of sizes. It then builds a batch
 * that pivots current stock and target stock per size into a temporary table and flags broken-size
 * rows. Headers are built in step with the SQL, so the Nth size gets header columns and data
 * columns named field_kN and field_mN. Query returns the header JSON, a select over the built
 * table and the key columns, not rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 店铺目标库存报表
    /// </summary>
    [ApiAttr("报表管理-店铺目标库存-业务")]
    public class BLStyleStockTarget : BaseBusiness
    {
        /// <summary>
        /// 注册报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.style.stocktarget.get", "查询店铺目标库存")]
        public CloudDataEntity Register()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister register = new DefineReportRegister();
            // The report is registered with advanced query and column-sum powers, and report_query
            // holds "Query", the name of this class's query method.
            register.report_type = EnumDefineReport.按单维度报表;
            register.AddPower(EnumDefinePower.高级查询功能);
            register.AddPower(EnumDefinePower.汇总列求和);
            register.report_query = "Query";

            result.Data = JsonHelper.ModelToJson(register);

            return result;
        }

        /// <summary>
        /// 查询门店目标
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();

            DbArray dt_depot_sc_create = new DbArray();
            string st_create_sql = "";
            // This first connection only produces st_create_sql and the size rows. It is disposed
            // before the second block opens another, so only the string and the DbArray carry
            // over.
            using (DbReport db = self.GetDbReport())
            {
                DAStyleStockTarget da = new DAStyleStockTarget();
                // The fragment is later spliced in after "from" with alias a, so it must yield
                // depot_id, clothing_id, k_num and m_nums.
                st_create_sql = da.GetData(db, self.Params);
                // The order of these rows fixes the column numbering, and both loops below walk
                // them in that same order.
                dt_depot_sc_create = da.getSizeList(db, st_create_sql);
            }

            #region report_fields
            // These are the fixed leading columns. The per-size columns and subtotals are appended
            // later: current stock, its subtotal, target stock, its subtotal.
            List<CloudFieldEntity> report_fields = new List<CloudFieldEntity>();
            report_fields.AddRange(new CloudFieldEntity[]{
                               new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计", true, false, 0),
                               new CloudFieldEntity(100002, "depotid", "店铺编号", 77, "", "COUNT", true, false, 0),
                               new CloudFieldEntity(100003, "depot_name", "店铺名称", 75, "", "", true, false, 0),
                               new CloudFieldEntity(100004, "depot_help", "店铺助记码", 75, "", "", true, false, 0),
                               new CloudFieldEntity(100006, "styleid", "款式编号", 90, "", "", true, false, 0),
                               new CloudFieldEntity(100007, "style_name", "款式名称", 77, "", "", true, false, 0),
                                new CloudFieldEntity(100901, "x_price", "款式现价", 77, "", "", true, false, 0),
                               new CloudFieldEntity(100008, "colorid", "颜色编号", 80, "", "", true, false, 0),
                               new CloudFieldEntity(100009, "color_name", "颜色名称", 77, "", "", true, false, 0),
                                new CloudFieldEntity(100009, "pm_set", "断码", 50, "", "", true, false, 0)
            });
            #endregion

            using (DbReport db = self.GetDbReport())
            {
                SqlBuilderEntity dr_depot_sc_update = new SqlBuilderEntity(db);

                /*sql_create*/
                dr_depot_sc_update.AppendLine(@"select ROW_NUMBER()OVER(ORDER BY b.depotid,s1.styleid,c1.colorid) AS xuhao,
b.depotid,b.s_name AS depot_name,b.helpid as depot_help,s1.styleid,s1.s_name AS style_name,s1.x_price,
b.id as depot_id,s1.id as style_id,c1.id as color_id,
c1.colorid,c1.colorname AS color_name,cast(null as varchar(10)) as pm_set");
                // Starting at 1 makes the first size's header id 100011 and its columns field_k1
                // and field_m1.
                int size_no = 1;
                foreach (DbObject db_obj in dt_depot_sc_create)
                {
                    // Doubling single quotes keeps a size id that contains a quote inside the SQL
                    // literal, and a null size id becomes an empty literal. The header still shows
                    // the raw value.
                    string size_sql = (db_obj.GetString("sizeid") ?? "").Replace("'", "''");
                    report_fields.AddRange(new CloudFieldEntity[] {
                            new CloudFieldEntity(100010+size_no,"field_k" + size_no,db_obj.GetString("sizeid"),60,"目前库存","SUM",true,false,0)
                     });
                    // Both columns for a size share the index size_no, so field_kN and field_mN always
                    // refer to the same size. With sizes S and M this gives field_k1/field_m1 for
                    // S and field_k2/field_m2 for M.
                    dr_depot_sc_update.AppendLine(",sum(case c.sizeid when '" + size_sql + "' then a.k_num end) as field_k" + size_no);
                    dr_depot_sc_update.AppendLine(",sum(case c.sizeid when '" + size_sql + "' then a.m_nums end) as field_m" + size_no);
                    size_no++;
                }
                // These totals sum every row of the group, whether or not its size is in the size
                // list.
                dr_depot_sc_update.AppendLine(",sum(a.k_num) as field_k_all");
                dr_depot_sc_update.AppendLine(",sum(a.m_nums) as field_m_all");
                // depot_id, style_id and color_id are selected so the following update can join on
                // them. pm_set starts as null in every row.
                dr_depot_sc_update.AppendLine(@"into @@temptable 
from " + st_create_sql + @" a,dbo.b_depot b,dbo.b_clothing c,dbo.b_style s1,dbo.b_color c1
WHERE a.depot_id = b.id
	AND a.clothing_id = c.id 
	AND c.style_id = s1.id
	AND c.color_id = c1.id
group by b.depotid,b.s_name,b.helpid,s1.id,s1.styleid,s1.s_name,s1.x_price,
c1.colorid,c1.colorname,b.id,c1.id;");
                // Rows with a matching stock_depot_stylecolor entry whose pm_set is 1 get '是'.
                // isnull maps a null flag to 0, so unmatched or unflagged rows keep null. This
                // must come after the select into, because it updates that table.
                dr_depot_sc_update.AppendLine(@"update a set a.pm_set = '是'
from @@temptable a,@@dbstock.dbo.stock_depot_stylecolor b
where a.depot_id = b.depot_id and a.style_id = b.style_id and a.color_id = b.color_id and isnull(b.pm_set,0)=1;");

                // After the first loop size_no equals the size count plus one. With 3 sizes the size
                // headers get ids 100011 to 100013 and this subtotal gets 100015.
                report_fields.AddRange(new CloudFieldEntity[] {
                            new CloudFieldEntity(100010+size_no+1,"field_k_all","小计",60,"目前库存","SUM",true,false,0)
                     });
                // Resetting size_no lets the target columns reuse the numbering of the current-stock
                // columns. Both loops walk the same collection, so header N matches data column N.
                size_no = 1;
                foreach (DbObject db_obj in dt_depot_sc_create)
                {
                    report_fields.AddRange(new CloudFieldEntity[] {
                            new CloudFieldEntity(100010+size_no,"field_m" + size_no,db_obj.GetString("sizeid"),60,"目标库存","SUM",true,false,0)
                     });
                    size_no++;
                }

                // size_no again equals the size count plus one here, so this subtotal gets the same id
                // as the current-stock subtotal.
                report_fields.AddRange(new CloudFieldEntity[] {
                            new CloudFieldEntity(100010+size_no+1,"field_m_all","小计",60,"目标库存","SUM",true,false,0)
                     });

                // Executing here creates and fills the table before its name is handed back in
                // Data.
                dr_depot_sc_update.Execute(null);

                result.Data = "select * from " + dr_depot_sc_update.TableName;

                // These match the depot, style and color keys of the grouping, so each result row
                // is identified by this triple.
                result.Value = "depotid,styleid,colorid";


            }
            // Headers are serialized last so the list holds every size column. The SQL interleaves
            // field_k and field_m columns while the headers group them, so columns pair with
            // headers by name.
            result.MessageInfo = JsonHelper.ModelToJson(report_fields);

            return result;
        }

        /// <summary>
        /// 表头
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> report_fields = new List<CloudFieldEntity>();
            report_fields.AddRange(new CloudFieldEntity[]{
                               new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "合计", true, false, 0),
                               new CloudFieldEntity(100002, "depotid", "店铺编号", 77, "", "COUNT", true, false, 0),
                               new CloudFieldEntity(100003, "depot_name", "店铺名称", 75, "", "", true, false, 0),
                               new CloudFieldEntity(100006, "styleid", "款式编号", 90, "", "", true, false, 0),
                               new CloudFieldEntity(100007, "style_name", "款式名称", 77, "", "", true, false, 0),
                               new CloudFieldEntity(100901, "x_price", "现价", 77, "", "", true, false, 0)
            });
            return report_fields;
        }
    }
}
