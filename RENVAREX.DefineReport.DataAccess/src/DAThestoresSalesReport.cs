/*
 * Builds and runs SQL Server sales queries over confirmed retail documents (u_retail with sure
 * above zero) joined to depots, line items and style, colour and size tables. Each report method
 * aggregates a quantity and two amount totals at its own level: per SKU, per style and colour with
 * one column per size, per depot, per depot and style, or per retail code. Every report method
 * first reads the paramjson of param.Depot_Id through Getparms; when its P1021 value is above zero
 * and the user is forshop, the begin date is replaced by a window counted back from the end date.
 * The report methods run a SELECT INTO and hand back only a text query over p.TableName for the
 * caller to run. Get_size supplies the size list that GetTentwostoremxSales turns into columns,
 * and GetGetdpt fills a named table of depot ids built from user, merchant and depot flags.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Has no fields. Each call creates its own SqlBuilderEntity, so nothing carries over between
    /// calls on one instance.
    /// </summary>
    public class DAThestoresSalesReport
    {
        /// <summary>
        /// 底部款式的销售明细
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="param">查询条件</param>
        /// <param name="getdpt">仓特</param>
        /// <returns></returns>
        public string GetTenstoremxSales(DbReport db, CloudParamEntity param,string getdpt)
        {
            // A new SqlBuilderEntity over db collects the SQL. Both AddPower calls are made before
            // the report SELECT is appended to p.Sql.
            SqlBuilderEntity p = new SqlBuilderEntity(db);
            // The SELECT below filters with EXISTS against #sty. That temp table therefore has to
            // exist in the session when p.Execute runs.
            p.AddPowerStyle(param);
            p.AddPowerGetdpt( param);
            // Loads the paramjson of the depot in param.Depot_Id through Getparms and parses it.
            // Only its P1021 integer is read here, and that value picks the date rule below.
            var jsonobj = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));
            // Both filter dates go through EscapeSql, which doubles single quotes before the value
            // is placed inside a '...' literal. A null value is formatted by string.Format as an
            // empty string, giving ''.
            string begdate = EscapeSql(param.Get("filter_begdate").Value);
            string enddate = EscapeSql(param.Get("filter_enddate").Value);
            
            // With P1021 above zero and a forshop user, begdate is ignored and the window runs
            // from P1021 + 1 days before enddate up to enddate. For example, P1021 = 6 formats {0}
            // as 7, so sure_date must lie between DATEADD(DAY,-7,enddate) and enddate, both bounds
            // included by BETWEEN. Any other user type, or a P1021 of zero or less, uses begdate
            // to enddate as given.
            if (jsonobj.GetInt32("P1021") > 0 && param.UserType == EnumUserType.forshop)
            {
                // Produces one row per depot and SKU (clothingid with its style, colour and size).
                // sale_nums sums quantities, sale_x_price sums nums × s_price and sale_s_price
                // sums nums × fcalcprice, with NULLs counted as 0. For example, lines of 3 at 100
                // and 2 at 50 give sale_nums 5 and sale_x_price 400. getdpt is placed unquoted
                // after FROM as {3}, so it must name a table or table expression with an id column
                // matched against depot.id. sysXuhao numbers rows by depotid descending,
                // separately from the final ORDER BY.
                p.Sql.Append(string.Format(@"
                        SELECT  ROW_NUMBER() OVER( ORDER BY depotid DESC ) sysXuhao,depot.depotid ,
                                depot.s_name depotname,
                                sku.clothingid ,
                                style.styleid ,
                                style.s_name as styname,
                                color.colorid ,
                                color.colorname ,
                                size.sizeid ,
                                size.sizename ,
                                SUM(ISNULL(retailsub.nums, 0)) sale_nums ,
                                SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.s_price, 0)) sale_x_price ,
                                SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.fcalcprice, 0)) sale_s_price
                        into @@temptable
                        FROM    dbo.b_depot depot (NOLOCK)
                                INNER JOIN u_retail retail (NOLOCK) ON retail.depot_id = depot.id
                                INNER JOIN u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
                                INNER JOIN dbo.b_clothing AS sku (NOLOCK) ON sku.id = retailsub.clothing_id
                                INNER JOIN dbo.b_style AS style (NOLOCK) ON style.id = sku.style_id
                                INNER JOIN dbo.b_color AS color (NOLOCK) ON color.id = sku.color_id
                                INNER JOIN dbo.b_size AS size (NOLOCK) ON size.id = sku.size_id
                        WHERE    retail.sure_date BETWEEN DATEADD(DAY,-{0},'{1}') AND '{2}' AND  ISNULL(retail.sure,0)>0 AND
                                     EXISTS ( SELECT 1 FROM  {3} dpt WHERE  dpt.id = depot.id ) 
                                      AND 
                                      EXISTS(SELECT 1 FROM #sty t2 WHERE t2.id=style.id)
                        GROUP BY depot.depotid ,
                                depot.s_name ,
                                sku.clothingid ,
                                style.styleid ,
                                style.s_name ,
                                color.colorid ,
                                color.colorname ,
                                size.sizeid ,
                                size.sizename		
                        ORDER BY depot.depotid ,
                                depot.s_name ,
                                sku.clothingid ,
                                style.styleid ,
                                style.s_name ,
                                color.colorid ,
                                color.colorname ,
                                size.sizeid ,
                                size.sizename", jsonobj.GetInt32("P1021") + 1, enddate, enddate,getdpt));
                // Execute runs the SELECT INTO. The rows are not returned here; the caller reads
                // them through the text returned at the end.
                p.Execute();
            }
            else
            {
                // Same statement as the branch above, except that the WHERE clause compares
                // sure_date with begdate and enddate directly. The placeholders therefore shift to
                // {0} begdate, {1} enddate and {2} getdpt.
                p.Sql.Append(string.Format(@"
                        SELECT  ROW_NUMBER() OVER( ORDER BY depotid DESC ) sysXuhao,depot.depotid ,
                                depot.s_name depotname,
                                sku.clothingid ,
                                style.styleid ,
                                style.s_name as styname,
                                color.colorid ,
                                color.colorname ,
                                size.sizeid ,
                                size.sizename ,
                                SUM(ISNULL(retailsub.nums, 0)) sale_nums ,
                                SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.s_price, 0)) sale_x_price ,
                                SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.fcalcprice, 0)) sale_s_price
                        into @@temptable
                        FROM    dbo.b_depot depot (NOLOCK)
                                INNER JOIN u_retail retail (NOLOCK) ON retail.depot_id = depot.id
                                INNER JOIN u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
                                INNER JOIN dbo.b_clothing AS sku (NOLOCK) ON sku.id = retailsub.clothing_id
                                INNER JOIN dbo.b_style AS style (NOLOCK) ON style.id = sku.style_id
                                INNER JOIN dbo.b_color AS color (NOLOCK) ON color.id = sku.color_id
                                INNER JOIN dbo.b_size AS size (NOLOCK) ON size.id = sku.size_id
                        WHERE    retail.sure_date BETWEEN '{0}' AND '{1}' AND  ISNULL(retail.sure,0)>0 AND
                                     EXISTS ( SELECT 1 FROM  {2} dpt WHERE  dpt.id = depot.id ) 
                                      AND 
                                      EXISTS(SELECT 1 FROM #sty t2 WHERE t2.id=style.id)
                        GROUP BY depot.depotid ,
                                depot.s_name ,
                                sku.clothingid ,
                                style.styleid ,
                                style.s_name ,
                                color.colorid ,
                                color.colorname ,
                                size.sizeid ,
                                size.sizename		
                        ORDER BY depot.depotid ,
                                depot.s_name ,
                                sku.clothingid ,
                                style.styleid ,
                                style.s_name ,
                                color.colorid ,
                                color.colorname ,
                                size.sizeid ,
                                size.sizename", begdate, enddate,getdpt));
                // Runs the SELECT INTO for the begdate-to-enddate case. From here on, both
                // branches share the same return.
                p.Execute();
            }
            // The caller runs this SELECT over p.TableName, aliased tb, to read the rows written
            // by the Execute above.
            return @" SELECT  * FROM  " + p.TableName + " as tb";
        }


        /// <summary>
        /// 底部--销售明细表（款）--款式--行转列尺码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="getdpt"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public string GetTentwostoremxSales(DbReport db, CloudParamEntity param, string getdpt,DbArray size) {
            // Setup is the same as in GetTenstoremxSales. The size array is read for its sizeid
            // values, as returned by Get_size. A size missing from the array gets no column, but
            // its lines still count in the two price totals, because rows are not grouped by size.
            SqlBuilderEntity p = new SqlBuilderEntity(db);
            p.AddPowerStyle(param);
            p.AddPowerGetdpt(param);
            var jsonobj = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));
            string begdate = EscapeSql(param.Get("filter_begdate").Value);
            string enddate = EscapeSql(param.Get("filter_enddate").Value);

            //动态拼接行转列           
            if (jsonobj.GetInt32("P1021") > 0 && param.UserType == EnumUserType.forshop)
            {
                // These are the fixed leading columns. clothingid is commented out here and in
                // GROUP BY and ORDER BY, so rows are per depot, style and colour, and sizes become
                // columns instead of rows.
                p.Sql.Append(@"
                        SELECT  ROW_NUMBER() OVER( ORDER BY depotid DESC ) sysXuhao,depot.depotid ,
                                depot.s_name depotname,
                             --   sku.clothingid ,
                                style.styleid ,
                                style.s_name as styname,
                                color.colorid ,
                                color.colorname 
                              ");
                //head的统计
                foreach (DbObject item in size)
                {
                    // Adds one pivot column per array item: SUM(case when size.sizeid = '<id>'
                    // then nums end), named [a_<id>]. The sizeid is quote-escaped for the literal
                    // and bracket-quoted for the alias. Because there is no ELSE, a size with no
                    // lines in a group yields NULL, not 0. For example, sizes S and M give columns
                    // [a_S] and [a_M].
                    p.Sql.Append(",SUM(case when size.sizeid='" + EscapeSql(item.GetString("sizeid")) + "' then retailsub.nums end) " + QuoteSqlName("a_" + item.GetString("sizeid")));
                }
                // The tail starts with a comma, so it follows either the last size column or, for
                // an empty size array, color.colorname directly. An empty array still gives a
                // valid SELECT with only the two price totals. No sale_nums column is selected in
                // this layout.
                p.Sql.Append(string.Format(@"
                                ,SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.s_price, 0)) sale_x_price ,
                                 SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.fcalcprice, 0)) sale_s_price
                        into @@temptable
                        FROM    dbo.b_depot depot (NOLOCK)
                                INNER JOIN u_retail retail (NOLOCK) ON retail.depot_id = depot.id
                                INNER JOIN u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
                                INNER JOIN dbo.b_clothing AS sku (NOLOCK) ON sku.id = retailsub.clothing_id
                                INNER JOIN dbo.b_style AS style (NOLOCK) ON style.id = sku.style_id
                                INNER JOIN dbo.b_color AS color (NOLOCK) ON color.id = sku.color_id
                                INNER JOIN dbo.b_size AS size (NOLOCK) ON size.id = sku.size_id
                        WHERE    retail.sure_date BETWEEN DATEADD(DAY,-{0},'{1}') AND '{2}' AND  ISNULL(retail.sure,0)>0 AND
                                     EXISTS ( SELECT 1 FROM  {3} dpt WHERE  dpt.id = depot.id ) 
                                      AND 
                                      EXISTS(SELECT 1 FROM #sty t2 WHERE t2.id=style.id)
                        GROUP BY depot.depotid ,
                                depot.s_name ,
                             --   sku.clothingid ,
                                style.styleid ,
                                style.s_name ,
                                color.colorid ,
                                color.colorname 
                        ORDER BY depot.depotid ,
                                depot.s_name ,
                                -- sku.clothingid ,
                                style.styleid ,
                                style.s_name ,
                                color.colorid ,
                                color.colorname ", jsonobj.GetInt32("P1021") + 1, enddate, enddate, getdpt)) ;
                // Runs the pivot SELECT INTO for the counted-back window. The caller reads it
                // through the returned text.
                p.Execute();
            }
            else
            {
                // Same pivot as the branch above, with begdate and enddate in place of the
                // counted-back window.
                p.Sql.Append(@"
                        SELECT  ROW_NUMBER() OVER( ORDER BY depotid DESC ) sysXuhao,depot.depotid ,
                                depot.s_name depotname,
                             --   sku.clothingid ,
                                style.styleid ,
                                style.s_name as styname,
                                color.colorid ,
                                color.colorname 
                              ");
                //head的统计
                foreach (DbObject item in size)
                {
                    // Same size-column loop as in the other branch, so the column names do not
                    // depend on which date rule applies.
                    p.Sql.Append(",SUM(case when size.sizeid='" + EscapeSql(item.GetString("sizeid")) + "' then retailsub.nums end) " + QuoteSqlName("a_" + item.GetString("sizeid")));
                }
                // The placeholders here are {0} begdate, {1} enddate and {2} getdpt. The comma-led
                // tail works as described for the other branch.
                p.Sql.Append(string.Format(@"
                                ,SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.s_price, 0)) sale_x_price ,
                                 SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.fcalcprice, 0)) sale_s_price
                        into @@temptable
                        FROM    dbo.b_depot depot (NOLOCK)
                                INNER JOIN u_retail retail (NOLOCK) ON retail.depot_id = depot.id
                                INNER JOIN u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
                                INNER JOIN dbo.b_clothing AS sku (NOLOCK) ON sku.id = retailsub.clothing_id
                                INNER JOIN dbo.b_style AS style (NOLOCK) ON style.id = sku.style_id
                                INNER JOIN dbo.b_color AS color (NOLOCK) ON color.id = sku.color_id
                                INNER JOIN dbo.b_size AS size (NOLOCK) ON size.id = sku.size_id
                        WHERE    retail.sure_date BETWEEN '{0}' AND '{1}' AND  ISNULL(retail.sure,0)>0 AND
                                     EXISTS ( SELECT 1 FROM  {2} dpt WHERE  dpt.id = depot.id ) 
                                      AND 
                                      EXISTS(SELECT 1 FROM #sty t2 WHERE t2.id=style.id)
                        GROUP BY depot.depotid ,
                                depot.s_name ,
                             --   sku.clothingid ,
                                style.styleid ,
                                style.s_name ,
                                color.colorid ,
                                color.colorname 
                        ORDER BY depot.depotid ,
                                depot.s_name ,
                                -- sku.clothingid ,
                                style.styleid ,
                                style.s_name ,
                                color.colorid ,
                                color.colorname ", begdate, enddate, getdpt));
                p.Execute();
            }
            // Same returned text as the other report methods. The a_<sizeid> column names in the
            // table vary with the size array passed in.
            return @" SELECT  * FROM  " + p.TableName + " as tb";
            
        }

        /// <summary>
        /// 获得size
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="getdpt"></param>
        /// <returns></returns>
        public DbArray Get_size(DbReport db, CloudParamEntity param, string getdpt)
        {
            // Builds the size list with the same joins, date rule and #sty and getdpt filters as
            // the pivot report. The sizes returned are therefore those with confirmed sales in the
            // report range.
            SqlBuilderEntity p = new SqlBuilderEntity(db);
            p.AddPowerStyle(param);
            p.AddPowerGetdpt(param);
            // The same P1021 lookup as the report methods, so the size list follows the same date
            // window as the pivot it feeds.
            var jsonobj = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));
            string begdate = EscapeSql(param.Get("filter_begdate").Value);
            string enddate = EscapeSql(param.Get("filter_enddate").Value);

            //动态拼接SIZE
            if (jsonobj.GetInt32("P1021") > 0 && param.UserType == EnumUserType.forshop)
            {
                // Selects DISTINCT sizeid with no ORDER BY, so the order of sizes, and with it the
                // order of the pivot columns, is whatever the server returns. This SQL is not
                // executed into a table; Query at the end returns its rows.
                p.Sql.Append(string.Format(@"
                        SELECT  
                               distinct size.sizeid                  
                        FROM    dbo.b_depot depot (NOLOCK)
                                INNER JOIN u_retail retail (NOLOCK) ON retail.depot_id = depot.id
                                INNER JOIN u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
                                INNER JOIN dbo.b_clothing AS sku (NOLOCK) ON sku.id = retailsub.clothing_id
                                INNER JOIN dbo.b_style AS style (NOLOCK) ON style.id = sku.style_id
                                INNER JOIN dbo.b_color AS color (NOLOCK) ON color.id = sku.color_id
                                INNER JOIN dbo.b_size AS size (NOLOCK) ON size.id = sku.size_id
                        WHERE    retail.sure_date BETWEEN DATEADD(DAY,-{0},'{1}') AND '{2}' AND  ISNULL(retail.sure,0)>0 AND
                                     EXISTS ( SELECT 1 FROM  {3} dpt WHERE  dpt.id = depot.id ) 
                                      AND 
                                      EXISTS(SELECT 1 FROM #sty t2 WHERE t2.id=style.id)
           ", jsonobj.GetInt32("P1021") + 1, enddate, enddate, getdpt));
            }
            else
            {
                // Same DISTINCT size statement, bounded by begdate and enddate.
                p.Sql.Append(string.Format(@"
                        SELECT  
                               distinct size.sizeid                  
                        FROM    dbo.b_depot depot (NOLOCK)
                                INNER JOIN u_retail retail (NOLOCK) ON retail.depot_id = depot.id
                                INNER JOIN u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id
                                INNER JOIN dbo.b_clothing AS sku (NOLOCK) ON sku.id = retailsub.clothing_id
                                INNER JOIN dbo.b_style AS style (NOLOCK) ON style.id = sku.style_id
                                INNER JOIN dbo.b_color AS color (NOLOCK) ON color.id = sku.color_id
                                INNER JOIN dbo.b_size AS size (NOLOCK) ON size.id = sku.size_id
                        WHERE    retail.sure_date BETWEEN '{0}' AND '{1}' AND  ISNULL(retail.sure,0)>0 AND
                                     EXISTS ( SELECT 1 FROM  {2} dpt WHERE  dpt.id = depot.id ) 
                                      AND 
                                      EXISTS(SELECT 1 FROM #sty t2 WHERE t2.id=style.id)
           ", begdate, enddate, getdpt));
            }            
            // Query returns the rows as a DbArray. Each item carries sizeid, which the pivot
            // method reads with GetString("sizeid").
            return p.Query();
        }

        /// <summary>
        /// 获得门店参数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DbObject Getparms(DbFactory db, string id)
        {
            // Reads paramjson for one depot id. The id is escaped with EscapeSql and placed inside
            // a quoted literal.
            String sql = string.Format("SELECT paramjson FROM dbo.b_depot where id='{0}'", EscapeSql(id));
            // QueryItem returns a single DbObject. Each report method calls GetString("paramjson")
            // on it and parses the result as JSON to read P1021.
            return db.QueryItem(sql, new ExecuteOption());
        }



        /// <summary>
        /// 中部门店的销售明细
        /// </summary>
        /// <param name="db">firstDB</param>
        /// <param name="param">公共属性</param>
        /// <param name="getdpt">仓特</param>
        /// <returns></returns>
        public string GetTenstoredpSales(DbReport db, CloudParamEntity param,string getdpt)
        {
            // Depot-level summary. Unlike the SKU query, it reaches line items through
            // u_retailstyle, joining retailsub on both the document id and style_code =
            // retailsty.id.
            SqlBuilderEntity p = new SqlBuilderEntity(db);
            p.AddPowerGetdpt(param);
            p.AddPowerStyle(param);
            // Same P1021 lookup and escaped dates as the other report methods.
            var jsonobj = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));
            string begdate = EscapeSql(param.Get("filter_begdate").Value);
            string enddate = EscapeSql(param.Get("filter_enddate").Value);
           
            // Same forshop and P1021 date rule as the other report methods.
            if (jsonobj.GetInt32("P1021") > 0 && param.UserType == EnumUserType.forshop)
            {
                // Produces one row per depot with the three sums. Since b_style is not joined
                // here, the #sty check uses retailsty.style_id. The commented-out znums test plays
                // no part in the filter.
                p.Sql.Append(string.Format(@"
                        SELECT  ROW_NUMBER() OVER( ORDER BY depotid DESC ) sysXuhao,depot.depotid ,
                                depot.s_name depotname,
                                SUM(ISNULL(retailsub.nums, 0)) sale_nums ,
                                SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.s_price, 0)) sale_x_price ,
                                SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.fcalcprice, 0)) sale_s_price
                        into @@temptable
                        FROM    dbo.b_depot depot (NOLOCK)
                                INNER JOIN u_retail retail (NOLOCK) ON retail.depot_id = depot.id
                                inner join u_retailstyle retailsty (nolock) on retailsty.code = retail.id
                                INNER JOIN u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id AND retailsub.style_code=retailsty.id
                        WHERE    retail.sure_date BETWEEN DATEADD(DAY,-{0},'{1}') AND '{2}' AND  ISNULL(retail.sure,0)>0 
                                     --AND ISNULL(retail.znums, 0) > 0   
                                     AND
                                     EXISTS ( SELECT 1 FROM  {3} dpt WHERE  dpt.id = depot.id )
                                     and 
                                     exists(select 1 from #sty t2 where t2.id=retailsty.style_id) 
                        GROUP BY depot.depotid ,
                                depot.s_name 		
                        ORDER BY depot.depotid ,
                                depot.s_name", jsonobj.GetInt32("P1021") + 1, enddate, enddate, getdpt));
                // Runs the depot summary SELECT INTO for the counted-back window.
                p.Execute();
            }
            else
            {
                // Same depot summary, bounded by begdate and enddate.
                p.Sql.Append(string.Format(@"
                        SELECT  ROW_NUMBER() OVER( ORDER BY depotid DESC ) sysXuhao,depot.depotid ,
                                depot.s_name depotname,
                                SUM(ISNULL(retailsub.nums, 0)) sale_nums ,
                                SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.s_price, 0)) sale_x_price ,
                                SUM(ISNULL(retailsub.nums, 0) * ISNULL(retailsub.fcalcprice, 0)) sale_s_price
                        into @@temptable
                        FROM    dbo.b_depot depot (NOLOCK)
                                INNER JOIN u_retail retail (NOLOCK) ON retail.depot_id = depot.id
                                inner join u_retailstyle retailsty (nolock) on retailsty.code = retail.id
                                INNER JOIN u_retailsub retailsub (NOLOCK) ON retailsub.code = retail.id AND retailsub.style_code=retailsty.id
                        WHERE    retail.sure_date BETWEEN '{0}' AND '{1}' AND  ISNULL(retail.sure,0)>0 
                                     --AND ISNULL(retail.znums, 0) > 0   
                                     AND
                                     EXISTS ( SELECT 1 FROM  {2} dpt WHERE  dpt.id = depot.id )
                                     and 
                                     exists(select 1 from #sty t2 where t2.id=retailsty.style_id) 
                        GROUP BY depot.depotid ,
                                depot.s_name 		
                        ORDER BY depot.depotid ,
                                depot.s_name", begdate, enddate, getdpt));
                // Runs the begdate-to-enddate version. Both branches fill the table the returned
                // text reads.
                p.Execute();
            }           
            // The caller reads one row per depot from p.TableName through this text.
            return @" SELECT  * FROM  " + p.TableName + " as tb";

        }


        /// <summary>
        /// 底部款式的销售明细
        /// </summary>
        /// <param name="param">条件</param>
        /// <param name="db">数据库链接</param>
        /// <returns>底部--款式的销售明细</returns>
        public string GetTenstoreksSales(DbReport db, CloudParamEntity param, string getdpt)
        {
            // Per depot and style. The style comes from retailsty.style_id joined to b_style, and
            // each line item must match both the document and its style row.
            SqlBuilderEntity p = new SqlBuilderEntity(db);
            p.AddPowerStyle(param);
            p.AddPowerGetdpt(param);
            var jsonobj = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));
            string begdate = EscapeSql(param.Get("filter_begdate").Value);
            string enddate = EscapeSql(param.Get("filter_enddate").Value);
            
            // Same forshop and P1021 date rule as the other report methods.
            if (jsonobj.GetInt32("P1021") > 0 && param.UserType == EnumUserType.forshop)
            {
                // Produces one row per depot and style, with sale_nums and the two amount sums
                // computed as in the SKU query. sysXuhao again numbers rows by depotid descending,
                // independent of the ORDER BY.
                p.Sql.Append(string.Format(@"
                        select  ROW_NUMBER() OVER( ORDER BY depotid DESC ) sysXuhao,
                                depot.depotid ,
                                depot.s_name depotname,
                                style.styleid ,
                                style.s_name as styname,
                                sum(isnull(retailsub.nums, 0)) sale_nums ,
                                sum(isnull(retailsub.nums, 0) * isnull(retailsub.s_price, 0)) sale_x_price ,
                                sum(isnull(retailsub.nums, 0) * isnull(retailsub.fcalcprice, 0)) sale_s_price
                        into @@temptable
                        from    dbo.b_depot depot (nolock)
                                inner join u_retail retail (nolock) on retail.depot_id = depot.id
								inner join u_retailstyle retailsty (nolock) on retailsty.code = retail.id
                                inner join u_retailsub retailsub (nolock) on retailsub.code = retail.id AND retailsub.style_code=retailsty.id
                                inner join dbo.b_style as style (nolock) on style.id = retailsty.style_id
                        where    retail.sure_date BETWEEN DATEADD(DAY,-{0},'{1}') AND '{2}' and  isnull(retail.sure,0)>0 
								  AND
                                      EXISTS ( select 1 from  {3} dpt where  dpt.id = depot.id ) 
                                      and 
                                      exists(select 1 from #sty t2 where t2.id=style.id)
                        group BY depot.depotid ,
                                depot.s_name ,
                                style.styleid ,
                                style.s_name
                        ORDER BY depot.depotid ,
                                depot.s_name ,
                                style.styleid ,
                                style.s_name", jsonobj.GetInt32("P1021") + 1, enddate, enddate, getdpt));
                // Runs the style summary SELECT INTO for the counted-back window.
                p.Execute();
            }
            else
            {
                // Same style summary, bounded by begdate and enddate.
                p.Sql.Append(string.Format(@"
                        select  ROW_NUMBER() OVER( ORDER BY depotid DESC ) sysXuhao,
                                depot.depotid ,
                                depot.s_name depotname,
                                style.styleid ,
                                style.s_name as styname,
                                sum(isnull(retailsub.nums, 0)) sale_nums ,
                                sum(isnull(retailsub.nums, 0) * isnull(retailsub.s_price, 0)) sale_x_price ,
                                sum(isnull(retailsub.nums, 0) * isnull(retailsub.fcalcprice, 0)) sale_s_price
                        into @@temptable
                        from    dbo.b_depot depot (nolock)
                                inner join u_retail retail (nolock) on retail.depot_id = depot.id
								inner join u_retailstyle retailsty (nolock) on retailsty.code = retail.id
                                inner join u_retailsub retailsub (nolock) on retailsub.code = retail.id AND retailsub.style_code=retailsty.id
                                inner join dbo.b_style as style (nolock) on style.id = retailsty.style_id
                        where    retail.sure_date BETWEEN '{0}' AND '{1}' and  isnull(retail.sure,0)>0 
								  AND
                                      EXISTS ( select 1 from  {2} dpt where  dpt.id = depot.id ) 
                                      and 
                                      exists(select 1 from #sty t2 where t2.id=style.id)
                        group BY depot.depotid ,
                                depot.s_name ,
                                style.styleid ,
                                style.s_name
                        ORDER BY depot.depotid ,
                                depot.s_name ,
                                style.styleid ,
                                style.s_name", begdate, enddate, getdpt));
                // Runs the begdate-to-enddate style summary.
                p.Execute();
            }
            // The caller reads the per-depot, per-style rows through this text.
            return @" SELECT  * FROM  " + p.TableName + " as tb";
        }


        /// <summary>
        /// 底部门店的销售明细
        /// </summary>
        /// <param name="db">firstDB</param>
        /// <param name="param">公共属性</param>
        /// <param name="getdpt">仓特</param>
        /// <returns></returns>
        public string GetTenstoredhSales(DbReport db, CloudParamEntity param, string getdpt)
        {
            // Per retail document code within each depot. Grouping by retail.code, depotid and
            // s_name gives one row per code and depot, with the same three sums.
            SqlBuilderEntity p = new SqlBuilderEntity(db);
            p.AddPowerGetdpt(param);
            p.AddPowerStyle(param);
            var jsonobj = JsonHelper.JsonToDbObject(Getparms(db, param.Depot_Id).GetString("paramjson"));
            string begdate = EscapeSql(param.Get("filter_begdate").Value);
            string enddate = EscapeSql(param.Get("filter_enddate").Value);

            // Same forshop and P1021 date rule as the other report methods.
            if (jsonobj.GetInt32("P1021") > 0 && param.UserType == EnumUserType.forshop)
            {
                // retail.code leads both GROUP BY and ORDER BY, so rows come out sorted by code
                // first. The #sty check goes through retailsty.style_id, as in the depot summary.
                p.Sql.Append(string.Format(@"
                        select  ROW_NUMBER() OVER( ORDER BY depotid DESC ) sysXuhao,retail.code,
								depot.depotid ,
                                depot.s_name depotname,
                                sum(isnull(retailsub.nums, 0)) sale_nums ,
                                sum(isnull(retailsub.nums, 0) * isnull(retailsub.s_price, 0)) sale_x_price ,
                                sum(isnull(retailsub.nums, 0) * isnull(retailsub.fcalcprice, 0)) sale_s_price
                        into @@temptable
                        from    dbo.b_depot depot (nolock)
                                inner join u_retail retail (nolock) on retail.depot_id = depot.id
                                inner join u_retailstyle retailsty (nolock) on retailsty.code = retail.id
                                inner join u_retailsub retailsub (nolock) on retailsub.code = retail.id AND retailsub.style_code=retailsty.id
                        where    retail.sure_date BETWEEN DATEADD(DAY,-{0},'{1}') AND '{2}' and  isnull(retail.sure,0)>0 
                                      --AND ISNULL(retail.znums, 0) > 0
								  AND
                                      EXISTS ( select 1 from  {3} dpt where  dpt.id = depot.id )
                                      and 
                                      exists(select 1 from #sty t2 where t2.id=retailsty.style_id)
                        group BY retail.code,
								depot.depotid ,
                                depot.s_name 		
                        ORDER BY retail.code,
                                depot.depotid ,
                                depot.s_name", jsonobj.GetInt32("P1021") + 1, enddate, enddate, getdpt));
                // Runs the per-code SELECT INTO for the counted-back window.
                p.Execute();
            }
            else
            {
                // Same per-code statement, bounded by begdate and enddate.
                p.Sql.Append(string.Format(@"
                        select  ROW_NUMBER() OVER( ORDER BY depotid DESC ) sysXuhao,retail.code,
								depot.depotid ,
                                depot.s_name depotname,
                                sum(isnull(retailsub.nums, 0)) sale_nums ,
                                sum(isnull(retailsub.nums, 0) * isnull(retailsub.s_price, 0)) sale_x_price ,
                                sum(isnull(retailsub.nums, 0) * isnull(retailsub.fcalcprice, 0)) sale_s_price
                        into @@temptable
                        from    dbo.b_depot depot (nolock)
                                inner join u_retail retail (nolock) on retail.depot_id = depot.id
                                inner join u_retailstyle retailsty (nolock) on retailsty.code = retail.id
                                inner join u_retailsub retailsub (nolock) on retailsub.code = retail.id AND retailsub.style_code=retailsty.id
                        where    retail.sure_date BETWEEN '{0}' AND '{1}' and  isnull(retail.sure,0)>0 
                                      --AND ISNULL(retail.znums, 0) > 0
								  AND
                                      EXISTS ( select 1 from  {2} dpt where  dpt.id = depot.id )
                                      and 
                                      exists(select 1 from #sty t2 where t2.id=retailsty.style_id)
                        group BY retail.code,
								depot.depotid ,
                                depot.s_name 		
                        ORDER BY retail.code,
                                depot.depotid ,
                                depot.s_name", begdate, enddate, getdpt));
                // Runs the begdate-to-enddate per-code summary.
                p.Execute();
            }
            // The caller reads the per-code rows through this text.
            return @" SELECT * FROM  " + p.TableName + " as tb";

        }
        /// <summary>
        /// 用于获取仓特+状态参数
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public DbArray GetGetdpt(DbReport db, CloudParamEntity param, string temp)
        {
            // Fills the table named by temp with depot ids. Only the Getdpt power filter is added,
            // and this SQL never reads #sty.
            SqlBuilderEntity p = new SqlBuilderEntity(db);
            // The final statement reads #getdpt, so that temp table has to exist in the session
            // when the batch runs.
            p.AddPowerGetdpt(param);
            // Each temp table is dropped first when OBJECT_ID finds it, because SELECT INTO fails
            // if the table already exists. #user holds one row per d_type and data_id for
            // param.User_Id; its ORDER BY maps a showorder of 0 or NULL to 99999 so unset entries
            // sort last. #merchant keeps parent merchant ids with by3 = 1 of active merchants, and
            // #get keeps active depots with by1 = 1 plus their parent merchant. The CTE keeps
            // depots whose parent is in #merchant, and SELECT INTO {1} keeps those also present in
            // #getdpt.
            p.Sql.AppendLine(string.Format(@"
if OBJECT_ID('tempdb..#user')<>0 drop table #user
SELECT a.d_type,a.data_id,MAX(a.d_type_name) AS d_type_name,MAX(a.code) AS code,MAX(a.name) AS name
into #user FROM view_plat_user_datahty  a,dbo.plat_datahty b
where a.user_id = {0}
  and a.data_id = b.id
GROUP BY a.d_type,a.data_id
ORDER BY a.d_type,MAX(CASE ISNULL(b.showorder,0) WHEN 0 THEN 99999 ELSE b.showorder END),
MAX(a.code),MAX(a.name)

if OBJECT_ID('tempdb..#merchant')<>0 drop table #merchant
SELECT distinct ISNULL(s1.by3,0) AS bynum,
   s1.id
into #merchant FROM dbo.b_merchant a
LEFT JOIN s_datahtysub b ON a.id=b.data_id AND b.code in (select data_id from #user ) AND b.d_type=2
LEFT JOIN dbo.b_merchant s1 ON a.parentid = s1.id
where isnull(a.states,0) <> 0  and s1.by3=1

if OBJECT_ID('tempdb..#get')<>0 drop table #get
SELECT distinct ISNULL(by1,0) AS bynum,
       s1.id,a.id depot_id
into #get FROM dbo.b_depot a
LEFT JOIN s_datahtysub b ON a.id=b.data_id AND b.code in (select data_id from #user )AND b.d_type=4
LEFT JOIN dbo.b_merchant s1 ON a.parentid = s1.id
where a.states <> 0 and by1=1;


with sub as (
select  a.depot_id id from #get a 
inner join #merchant b on a.id=b.id)
select a.id into {1}  from #getdpt a  inner join sub b on  a.id=b.id 
",param.User_Id,temp));
            // Query runs the whole batch with a new ExecuteOption and returns its result as a
            // DbArray. The depot ids themselves land in the table named by temp.
            return p.Query(new ExecuteOption());
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a T-SQL '...' literal. For
        /// example, a'b becomes a''b, and null is returned as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Wraps a name in square brackets and doubles any ]. For example, a_x]y becomes [a_x]]y].
        /// Callers here always pass "a_" + sizeid, so name is not null even when sizeid is.
        /// </summary>
        private static string QuoteSqlName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
