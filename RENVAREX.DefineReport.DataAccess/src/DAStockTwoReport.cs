/*
 * Builds the SQL for a stock report of styles by color in one depot, with one quantity column per
 * size, and also lists the sizes a set of styles uses. GetStockSizeType returns distinct sizes
 * with their display order, either for styles whose code contains a fragment or for the styles in
 * #sty after AddPowerStyle. GetStockTwo first sets up #sty. It then runs a separate query to learn
 * which sizes carry stock, and uses those sizes as pivot columns in one batch that fills temp
 * tables and numbers the final rows. Depending on filter_zdrq, it reads dated stock movements or
 * the current stock view, and it returns the builder's table name.
 */
using System;
using System.Linq;
using System.Data;

using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;


namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 双头款单品库存明细表
    /// </summary>
    public class DAStockTwoReport
    {
        /// <summary>
        /// 取款号所有尺码
        /// </summary>
        public DbArray GetStockSizeType(DbReport db, CloudParamEntity p,string depot_Id, string filter_date, string filter_code)
        {
            // The #sty table read by the first query must be created earlier in the same SQL text,
            // so AddPowerStyle is called before that query is appended.
            SqlBuilderEntity Sb = new SqlBuilderEntity(db);
            
            // With no code, sizes come from every style in #sty. With a code, they come from any
            // style whose styleid contains it, so "A1" matches "XA12". Because the joins are LEFT
            // JOINs, a style without size rows still gives one row with null showorder and
            // sizename.
            if (string.IsNullOrEmpty(filter_code))
            {
                //权限
                Sb.AddPowerStyle(p);
                Sb.AppendLine(string.Format(@"
SELECT distinct c.showorder,c.sizeid as sizename
FROM b_style a (NOLOCK)
LEFT JOIN b_stylesubs b (NOLOCK) on a.id=b.style_id
LEFT JOIN b_size c (NOLOCK) on b.size_id=c.id
WHERE EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=a.id)
ORDER BY c.showorder,c.sizeid
"));
            }
            else
            {
                 Sb.AppendLine(string.Format(@"
SELECT distinct c.showorder,c.sizeid as sizename
FROM b_style a (NOLOCK)
LEFT JOIN b_stylesubs b (NOLOCK) on a.id=b.style_id
LEFT JOIN b_size c (NOLOCK) on b.size_id=c.id
WHERE a.styleid LIKE '%' + @filter_code + '%'
ORDER BY c.showorder,c.sizeid
"));
            }


            // filter_code is bound as a parameter here; the rest of the SQL text is run exactly as
            // the builder holds it.
            return db.Query(Sb.Sql.ToString(),new
            {
                filter_code = filter_code
            });
        }

        /// <summary>
        /// Runs one batch that fills a table with a row number, fixed style, color and price
        /// columns, one column per size found in stock, and s_order. The builder's table name is
        /// returned so the caller can read the result.
        /// </summary>
        public string GetStockTwo(DbReport db, string depot_Id, string filter_date, string filter_code, CloudParamEntity param)
        {
            SqlBuilderEntity Sb = new SqlBuilderEntity(db);

            // Only the empty string counts as no filter, so a null filter_code also takes this
            // branch.
            if (filter_code != "")
            {
                // #sty gets every style whose styleid contains the code, and both stock branches
                // below restrict to it.
                Sb.AppendLine("select id into #sty from b_style where styleid like '%' + @filter_code + '%'");
            }
            else
            {
                //权限
                Sb.AddPowerStyle(param);
            }

            #region 查询
            
            //查询款动态列
            if (param.Get("filter_zdrq").ToBool())
            {
                // Finds which sizes occur in the depot's stock movements up to the chosen date;
                // their order here is the order of the pivot columns later.
                string sql = @"
SELECT  sz.sizeid
FROM dbo.b_stock_records sk
INNER JOIN dbo.b_clothing clt (NOLOCK) ON sk.clothing_id = clt.id
INNER JOIN dbo.b_style s (NOLOCK) ON clt.style_id = s.id
INNER JOIN dbo.b_size sz (NOLOCK) ON clt.size_id = sz.id
WHERE sk.depot_id = @depot_Id 
       and s.id in(select id from #sty)      
      AND s.styleid = @filter_code
      AND sk.byjxc = 1 
      AND CAST(sk.sure_date AS DATE) <= CAST(@filter_date AS DATE)
GROUP BY sz.sizeid
ORDER BY MAX(sz.showorder)";

                // The placeholder condition is removed when there is no code, or turned into a
                // substring match, so the size list matches the styles the report covers.
                if (string.IsNullOrEmpty(filter_code))
                {
                    sql = sql.Replace("AND s.styleid = @filter_code", "");
                }
                else
                {
                    sql = sql.Replace("AND s.styleid = @filter_code", "AND s.styleid like '%' + @filter_code + '%'");
                }
                // The query is sent on its own call, so the #sty setup text is prepended to make
                // #sty exist there. Sb keeps that text, so the final batch runs the setup again
                // before using #sty.
                sql = Sb.ToSql() + sql;

                // dt has one sizeid per row, ordered by the largest showorder among rows with that
                // sizeid.
                DataTable dt = db.QueryTable(sql,new
                { 
                    depot_Id = depot_Id,
                    filter_code = filter_code,
                    filter_date = filter_date,
                });

                // SELECT INTO fails if the target already exists, so leftover temp tables from
                // earlier runs on the same connection are dropped first.
                Sb.Sql.AppendLine(@"IF OBJECT_ID('tempdb..#Temp_StyleSize') <> 0
                                DROP TABLE #Temp_StyleSize;
    
                            IF OBJECT_ID('tempdb..#Temp_StyleColorSize') <> 0 DROP TABLE #Temp_StyleColorSize;

                            ");

                //不显示无库存的款号
                if (param.Get("filter_less").ToBool())
                {
                    // Only styles whose summed io_type times nums, up to the chosen date, is below
                    // zero are kept in #Temp_sty; other styles drop out of the report.
                    Sb.Sql.AppendLine(@" IF OBJECT_ID('tempdb..#Temp_sty') <> 0 DROP TABLE #Temp_sty;
SELECT clt.style_id 
into #Temp_sty
FROM dbo.b_stock_records sk
inner join dbo.b_clothing clt (NOLOCK) on sk.clothing_id = clt.id
WHERE sk.byjxc = 1 and sk.depot_id = @depot_Id and  cast(sk.sure_date as DATE) <= cast(@filter_date
as DATE) and exists ( select 1 from #sty tempsty where tempsty.id = clt.style_id )
group by 
clt.style_id
having SUM(ISNULL(sk.io_type * sk.nums,0))<0;");
                }

                //查询条件处理
                #region 查询条件处理
                if (param.Get("filter_attr").Value == "True")
                {

                    // Both SELECT heads end with an open comma so the size columns and the closing
                    // s_order can follow; this one also adds the style attributes and supplier
                    // name.
                    Sb.Sql.AppendLine(@"SELECT  s.styleid ,
						                             s.s_name ,
						                             s.st_patern ,
						                             MAX(s.j_price) j_price ,
                                                     MAX(s.x_price) x_price ,
                                                     cl.colorid,
						                             cl.colorname ,
						                             SUM(sk.io_type * sk.nums) nums ,
                                                     SUM(s.j_price * sk.io_type * sk.nums) jpsums,
						                             SUM(s.x_price * sk.io_type * sk.nums) s_money,
                                                        s.st_year,
		                                                s.st_month,
		                                                s.st_sex,
		                                                s.st_pitch,
		                                                s.st_type,
		                                                s.st_dl,
		                                                s.st_xl,
                                                        bs2.s_name suppliername,
		                                                  ");
                }
                else
                {

                    Sb.Sql.AppendLine(@"SELECT  s.styleid ,
						                             s.s_name ,
						                             MAX(s.j_price) j_price ,
                                                     MAX(s.x_price) x_price ,
                                                     cl.colorid,
						                             cl.colorname ,
						                             SUM(sk.io_type * sk.nums) nums ,
                                                     SUM(s.j_price * sk.io_type * sk.nums) jpsums,
						                             SUM(s.x_price * sk.io_type * sk.nums) s_money,
		                                                  ");
                }
              

                // When dt is null or empty, no size columns are added and the list still closes
                // with s_order.
                if (dt != null && dt.Rows.Count != 0)
                {
                    foreach (DataRow item in dt.Rows)
                    {
                        // For sizes S and M this appends SUM(case sz.sizeid when 'S' THEN
                        // sk.io_type * sk.nums ELSE NULL END ) as 'S', followed by the same for
                        // 'M', each ending in a comma. A style and color with no movements in a
                        // size gets NULL there, not 0.
                        Sb.Sql.Append(" SUM(case sz.sizeid when '").Append(item["sizeid"]).Append("' ").Append(" THEN sk.io_type * sk.nums ELSE NULL END ) as  '").Append(item["sizeid"]).Append("',");
                    }
                }
                // The constant column takes the last trailing comma, so the select list is valid
                // whether there are sizes or not.
                Sb.Sql.AppendLine("  1  as s_order ");
                // Only movements with byjxc = 1 in this depot, dated on or before filter_date, are
                // summed; a movement's io_type times nums gives its signed quantity.
                Sb.Sql.AppendLine(@"
into #Temp_StyleColorSize
FROM dbo.b_stock_records sk                                                                                 
inner join dbo.b_clothing clt (NOLOCK) on sk.clothing_id = clt.id
inner join dbo.b_style s (NOLOCK) on clt.style_id = s.id
inner join dbo.b_color cl (NOLOCK) on clt.color_id = cl.id
inner join dbo.b_size sz (NOLOCK) on clt.size_id = sz.id     
LEFT JOIN dbo.b_supplier AS bs2 (NOLOCK) ON bs2.id = s.supplier_id                                         where  sk.byjxc = 1 and sk.depot_id = @depot_Id and  cast(sk.sure_date as DATE) <= cast(@filter_date
as DATE)");
                // Keeps only the styles chosen into #Temp_sty above.
                if (param.Get("filter_less").ToBool())
                {
                    Sb.Sql.AppendLine(" and exists ( select 1 from #Temp_sty t1 where t1.style_id = s.id )");
                }
                // The grouping always lists the attribute columns and supplier name, even when
                // they are not selected, so a style and color splits into several rows if those
                // values differ.
                Sb.Sql.AppendLine(@" and exists ( select 1 FROM #sty tempsty where tempsty.id = s.id ) 
group by s.styleid,s.s_name,s.st_patern,cl.colorid,cl.colorname,s.st_year,s.st_month,s.st_sex,
s.st_pitch,s.st_type,s.st_dl,s.st_xl,bs2.s_name");
                // Drops style and color rows whose summed quantity is zero.
                if (param.Get("filter_kcnums").ToBool())
                {
                    Sb.Sql.AppendLine("HAVING SUM(sk.io_type * sk.nums)!=0;");
                }
                // Rows are numbered in xuhao by styleid, then colorid. The target is written as
                // @@temptable, and the caller gets Sb.TableName once the batch runs.
                Sb.Sql.AppendLine(@"
SELECT ROW_NUMBER() OVER(ORDER BY a.styleid,a.colorid) AS xuhao,* 
INTO @@temptable
FROM (SELECT * FROM #Temp_StyleColorSize) AS a");
                #endregion
                
            }
            else
            {
                // Without a chosen date, sizes come from the stock view for the depot alone;
                // filter_date is bound but this SQL does not use it.
                string sql = @"
SELECT  sz.sizeid
FROM view_b_stock sk
INNER JOIN dbo.b_clothing clt (NOLOCK) ON sk.clothing_id = clt.id
INNER JOIN dbo.b_style s (NOLOCK) ON clt.style_id = s.id
INNER JOIN dbo.b_size sz (NOLOCK) ON clt.size_id = sz.id
WHERE sk.depot_id = @depot_Id 
       and s.id in(select id from #sty)      
      AND s.styleid = @filter_code
GROUP BY sz.sizeid
ORDER BY MAX(sz.showorder)";

                if (string.IsNullOrEmpty(filter_code))
                {
                    sql = sql.Replace("AND s.styleid = @filter_code", "");
                }
                else
                {
                    sql = sql.Replace("AND s.styleid = @filter_code", "AND s.styleid like '%' + @filter_code + '%'");
                }
                // As in the dated branch, the #sty setup is prepended for this separate call and
                // stays in Sb for the final batch.
                sql = Sb.ToSql() + sql;

                DataTable dt = db.QueryTable(sql,new
                { 
                    depot_Id = depot_Id,
                    filter_code = filter_code,
                    filter_date = filter_date
                });

                // Same drops as above, so the SELECT INTO steps below can create their tables
                // again.
                Sb.Sql.AppendLine(@"IF OBJECT_ID('tempdb..#Temp_StyleSize') <> 0
                                DROP TABLE #Temp_StyleSize;
    
                            IF OBJECT_ID('tempdb..#Temp_StyleColorSize') <> 0 DROP TABLE #Temp_StyleColorSize;

                            ");
                //不显示无库存的款号
                if (param.Get("filter_less").ToBool())
                {
                    // Here a style is kept if any of its stock view rows has k_num below zero,
                    // checked row by row, not on a sum.
                    Sb.Sql.AppendLine(@" IF OBJECT_ID('tempdb..#Temp_sty') <> 0 DROP TABLE #Temp_sty;
SELECT clt.style_id 
into #Temp_sty
FROM dbo.view_b_stock sk
inner join dbo.b_clothing clt (NOLOCK) on sk.clothing_id = clt.id
WHERE sk.depot_id = @depot_Id and ISNULL(sk.k_num,0)<0 and exists ( select 1 from #sty tempsty where tempsty.id = clt.style_id )
group by 
clt.style_id;");
                }

                #region 查询条件处理
                // With filter_zt on, quantity and both money sums use k_num plus zt_num; otherwise
                // k_num alone.
                if (param.Get("filter_zt").Value == "True") //在途数量
                {


                    Sb.Sql.AppendLine(@"SELECT  s.styleid ,
						                             s.s_name ,
						                             s.st_patern ,
						                             MAX(s.j_price) j_price ,
                                                     MAX(s.x_price) x_price ,
                                                     cl.colorid,
						                             cl.colorname ,
						                             SUM( sk.k_num + zt_num) nums ,
                                                     SUM(s.j_price * (sk.k_num + zt_num)) jpsums,
						                             SUM(s.x_price * (sk.k_num + zt_num)) s_money,");
                }
                else
                {
                    Sb.Sql.AppendLine(@"SELECT  s.styleid ,
						                             s.s_name ,
						                             s.st_patern ,
						                             MAX(s.j_price) j_price ,
                                                     MAX(s.x_price) x_price ,
                                                     cl.colorid,
						                             cl.colorname ,
						                             SUM( sk.k_num) nums ,
                                                     SUM(s.j_price * sk.k_num) jpsums,
						                             SUM(s.x_price * sk.k_num) s_money,");
                }

                // Attribute columns go after the price columns and before the size columns, each
                // ending in a comma.
                if (param.Get("filter_attr").Value == "True")
                {
                    Sb.Sql.AppendLine(@"               s.st_year,
		                                                s.st_month,
		                                                s.st_sex,
		                                                s.st_pitch,
		                                                s.st_type,
		                                                s.st_dl,
		                                                s.st_xl,
                                                        bs2.s_name suppliername,
		                                                  ");
                }

                if (param.Get("filter_zt").Value == "True") //在途数量
                {
                    // Each size column sums the same quantity as nums, so the size columns of a
                    // row add up to nums apart from NULLs.
                    if (dt != null && dt.Rows.Count != 0)
                    {
                        foreach (DataRow item in dt.Rows)
                        {
                            Sb.Sql.Append(" SUM(case sz.sizeid when '").Append(item["sizeid"]).Append("' ").Append(" THEN  (sk.k_num + zt_num) ELSE NULL END ) as  '").Append(item["sizeid"]).Append("',");
                        }
                    }
                }
                else
                {
                    if (dt != null && dt.Rows.Count != 0)
                    {
                        foreach (DataRow item in dt.Rows)
                        {
                            Sb.Sql.Append(" SUM(case sz.sizeid when '").Append(item["sizeid"]).Append("' ").Append(" THEN  sk.k_num ELSE NULL END ) as  '").Append(item["sizeid"]).Append("',");
                        }
                    }
                }
                Sb.Sql.AppendLine("  1  as s_order ");

                // Unlike the dated branch, there is no date or byjxc condition; every stock view
                // row for the depot is included.
                Sb.Sql.AppendLine(@"into #Temp_StyleColorSize
			                            from  dbo.view_b_stock sk                                                                                 
                                        inner join dbo.b_clothing clt (NOLOCK) on sk.clothing_id = clt.id
                                        inner join dbo.b_style s (NOLOCK) on clt.style_id = s.id
                                        inner join dbo.b_color cl (NOLOCK) on clt.color_id = cl.id
                                        inner join dbo.b_size sz (NOLOCK) on clt.size_id = sz.id     
                                        LEFT JOIN dbo.b_supplier AS bs2 (NOLOCK) ON bs2.id = s.supplier_id                where sk.depot_id = @depot_Id ");

                if (param.Get("filter_less").ToBool())
                {
                    Sb.Sql.AppendLine(" and exists ( select 1 from #Temp_sty t1 where t1.style_id = s.id )");
                }

                // The grouping again always includes the attributes and supplier name, whether or
                // not filter_attr selected them.
                Sb.Sql.AppendLine(@" and exists ( select 1 from #sty tempsty where tempsty.id = s.id ) 
                                        group by 
                                        s.styleid ,  s.s_name , s.st_patern , cl.colorid ,      cl.colorname ,s.st_year,
		                                s.st_month,
		                                s.st_sex,
		                                s.st_pitch,
		                                s.st_type,
		                                s.st_dl,
		                                s.st_xl,
		                                bs2.s_name
                                       ");

                // The zero-quantity filter tests the same quantity that nums uses, so with
                // in-transit stock counted, a row with k_num 0 and zt_num 5 is kept.
                if (param.Get("filter_kcnums").ToBool())
                {
                    if (param.Get("filter_zt").Value == "True") //在途数量
                    {
                        Sb.Sql.AppendLine("HAVING SUM(sk.k_num + zt_num)!=0");
                    }
                    else
                    {
                        Sb.Sql.AppendLine("HAVING SUM(sk.k_num)!=0");
                    }
                }
                Sb.Sql.AppendLine(@"
SELECT ROW_NUMBER() OVER(ORDER BY a.styleid,a.colorid) AS xuhao,* 
INTO @@temptable
FROM (SELECT * FROM #Temp_StyleColorSize) a");
                #endregion
            }
            #endregion

            // The whole batch, with the #sty setup, drops, temp tables and final numbered insert,
            // runs in one call with all three values bound.
            Sb.Execute(new 
            {
                depot_Id = depot_Id,
                filter_date = filter_date,
                filter_code = filter_code
            });
            
            // Only the table name is returned; the rows are read from that table afterwards.
            return Sb.TableName;

        }
    }
}
