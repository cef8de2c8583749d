/*
 * Builds SQL Server batches for a stock report that pivots quantities into one column per size,
 * for each merchant, depot, style and color. GetGetdpt writes the depots that pass its merchant
 * and depot flag checks into a named table. GetStockTwo copies such a table into #getdpt, builds
 * the style set #sty, and queries the sizes present in the matching stock. It then writes one
 * summed column per size into the caller's temp table and returns that table's name. Quantities
 * come either from stock movement records up to a date or from the current stock view, chosen by
 * the checkBoxdate parameter. GetStockSizeType lists the distinct sizes of the styles being
 * reported.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DAPosStockTwoReport
    {
        /// <summary>
        /// Returns the distinct sizes of the styles being reported, each with its showorder, sorted
        /// by showorder and then by size code.
        /// </summary>
        public DbArray GetStockSizeType(DbReport db,CloudParamEntity p,string depot_Id, string filter_date, string filter_code)
        {
            SqlBuilderEntity sbe = new SqlBuilderEntity(db);
            // With no code, the style set is the #sty table read below, which this SQL does not
            // create itself. With a code, any style whose styleid contains the text matches, e.g.
            // "A1" matches "XA12".
            if (string.IsNullOrEmpty(filter_code))
            {
                sbe.AddPowerStyle(p);
                sbe.Append(string.Format(@"
SELECT distinct c.showorder,c.sizeid as sizename
FROM b_style a (NOLOCK)
LEFT JOIN b_stylesubs b (NOLOCK) on a.id=b.style_id
LEFT JOIN b_size c (NOLOCK) on b.size_id=c.id
WHERE EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=a.id)  AND c.sizeid IS NOT NULL
ORDER BY c.showorder,c.sizeid
"));
            }
            else
                sbe.Append(@"
SELECT distinct c.showorder,c.sizeid as sizename
FROM b_style a (NOLOCK)
LEFT JOIN b_stylesubs b (NOLOCK) on a.id=b.style_id
LEFT JOIN b_size c (NOLOCK) on b.size_id=c.id
WHERE a.styleid LIKE '%'+@filter_code+'%'
ORDER BY c.showorder,c.sizeid
");
            return db.Query(sbe.Sql.ToString(), new { filter_code = filter_code });
        }


        /// <summary>
        /// Fills the table named by temp with the ids of depots that are in #getdpt, are active,
        /// pass the by1 check, and have a parent merchant in #merchant. The filled table is what
        /// callers use, and they already hold its name.
        /// </summary>
        public DbArray GetGetdpt(DbReport db,CloudParamEntity param, string temp)
        {
            SqlBuilderEntity sbe = new SqlBuilderEntity(db);
            // The final statement of the batch reads #getdpt, which the SQL below never creates.
            sbe.AddPowerGetdpt(param);
            // #user collects this user's data-permission rows. #merchant keeps merchants with by3
            // = 1 that are the parent of an active merchant. #get pairs each active depot passing
            // by1 = 1 with its parent merchant id. Each temp table is dropped first if it exists,
            // so a repeated run on the same connection does not fail on SELECT INTO.
            sbe.Sql.AppendLine(string.Format(@"
if OBJECT_ID('tempdb..#user')<>0 drop table #user
SELECT a.d_type,a.data_id,MAX(a.d_type_name) AS d_type_name,MAX(a.code) AS code,MAX(a.name) AS name
into #user FROM view_plat_user_datahty  a,dbo.plat_datahty b
where a.user_id = @user_id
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
select a.id into {0}  from #getdpt a  inner join sub b on  a.id=b.id 
", temp));
            // param.User_Id is bound to @user_id, which only the #user query uses.
            return sbe.Query(new { user_id = param.User_Id });
        }


        /// <summary>
        /// Builds and runs one batch that writes size-pivoted stock rows into the table named
        /// temptable, then returns that same name. getdpt names a table of allowed depot ids, such
        /// as the one GetGetdpt fills, and depot_Id is added to that set.
        /// </summary>
        public string GetStockTwo(DbReport db, string depot_Id, string filter_date, string filter_code, CloudParamEntity param, string temptable,string getdpt)
        {

            var sbe = new SqlBuilderEntity(db);
            // Every later query filters depots through #getdpt, so this copy must come first in
            // the batch.
            sbe.AppendLine(string.Format(@"select id into #getdpt from {0}", getdpt));
            // A non-empty code builds #sty straight from a styleid substring match instead of
            // calling AddPowerStyle. A null code also takes this branch, because it is only
            // compared with the empty string.
            if (filter_code != "")
            {
                sbe.AppendLine(@"select id into #sty from b_style where styleid like '%'+@filter_code+'%'");
            }
            else
            {
                sbe.AddPowerStyle(param);
            }
                


            // Only the exact text "True" selects the dated path over stock movement records. Any
            // other value, including "true", uses the current stock view in the else branch.
            if (param.Get("checkBoxdate").Value == "True")
            {
                #region MyRegion
                // A first, separate query finds which sizes occur in the stock being reported,
                // ordered by showorder, so the main query can be given one column per size. Its
                // depot, style, byjxc and date conditions mirror those of the main query.
                string getsql =
    @"
INSERT #getdpt(id) VALUES (@depot_Id);
SELECT  sz.sizeid
FROM dbo.b_stock_records sk
INNER JOIN dbo.b_clothing clt (NOLOCK) ON sk.clothing_id = clt.id
INNER JOIN dbo.b_style s (NOLOCK) ON clt.style_id = s.id
INNER JOIN dbo.b_size sz (NOLOCK) ON clt.size_id = sz.id
WHERE --sk.depot_id = @depot_Id 
       exists ( select 1 from #getdpt dpt where dpt.id = sk.depot_id )
       and s.id in(select id from #sty)      
      AND s.styleid = @filter_code
      AND sk.byjxc = 1 
      AND CAST(sk.sure_date AS DATE) <= CAST(@filter_date AS DATE)
GROUP BY sz.sizeid
ORDER BY MAX(sz.showorder)";

                // The placeholder line is replaced as plain text. It is removed when there is no
                // code, and otherwise widened to a contains match, matching how #sty was built.
                if (string.IsNullOrEmpty(filter_code))
                {
                    getsql = getsql.Replace("AND s.styleid = @filter_code", "");
                }
                else
                {
                   getsql =  getsql.Replace("AND s.styleid = @filter_code", "AND s.styleid like '%'+@filter_code+'%'");
                }
                // The setup SQL gathered so far (#getdpt and #sty) is put in front, so this
                // standalone query can see those temp tables.
                getsql = sbe.ToSql() + getsql;

                // Each returned sizeid becomes a pivot column below. An empty result gives a
                // report with no size columns.
                System.Data.DataTable getdt = db.QueryTable(getsql, new { depot_Id = depot_Id, filter_code = filter_code, filter_date = filter_date });

                // Leftover temp tables are dropped before the SELECT INTO. depot_Id is added to
                // #getdpt again because this INSERT belongs to the main batch, not to the size
                // query above.
                sbe.Sql.Append(@"IF OBJECT_ID('tempdb..#Temp_StyleSize') <> 0
                                DROP TABLE #Temp_StyleSize;
    
                            IF OBJECT_ID('tempdb..#Temp_StyleColorSize') <> 0 DROP TABLE #Temp_StyleColorSize;
                            INSERT #getdpt(id) VALUES (@depot_Id);
                            ");
                // checkBoxsy adds style attributes and the supplier name to the output. Both heads
                // end with a trailing comma, which the size columns or s_order then follow.
                if (param.Get("checkBoxsy").Value == "True")
                {
                    sbe.Sql.Append(@"SELECT  mer.merchantid,mer.s_name as merchant_name,dpt.depotid,dpt.s_name as depot_name,s.styleid ,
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
                    sbe.Sql.Append(@"SELECT  mer.merchantid,mer.s_name as merchant_name,dpt.depotid,dpt.s_name as depot_name,s.styleid ,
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



                if (getdt != null && getdt.Rows.Count != 0)
                {
                    foreach (System.Data.DataRow getrow in getdt.Rows)
                    {
                        // Single quotes are doubled so the size code can sit inside a SQL string
                        // literal, e.g. 3'4 becomes '3''4'.
                        string sizeid = getrow["sizeid"].ToString().Replace("'", "''");
                        // Each size becomes a SUM over CASE that counts io_type * nums only for
                        // rows of that size, aliased to the size code. Rows of other sizes give
                        // NULL, which SUM ignores. With sizes S and M, the list gains columns S
                        // and M, each ending in a comma.
                        sbe.Sql.Append(@" SUM(case sz.sizeid when '" + sizeid + "' " + //动态生成列名  
                            " THEN sk.io_type * sk.nums ELSE NULL END ) as  '" + sizeid + "',");
                    }
                }

                // This constant column closes the select list and takes up the comma left by the
                // last size column, or by the head when there are no sizes.
                sbe.Sql.Append(@"  1  as s_order ");

                // One row holds a style-color's quantities in one depot. The GROUP BY always
                // includes the extra style attributes and the supplier, so rows split by them even
                // when checkBoxsy leaves them out of the select list. sure_date is cast to DATE,
                // so movements at any time on filter_date are counted.
                sbe.Sql.Append(@"into #Temp_StyleColorSize
			                            from  dbo.b_stock_records sk                                                   inner join dbo.b_depot dpt (NOLOCK) on sk.depot_id = dpt.id                    inner join dbo.b_clothing clt (NOLOCK) on sk.clothing_id = clt.id
                                        inner join dbo.b_style s (NOLOCK) on clt.style_id = s.id
                                        inner join dbo.b_color cl (NOLOCK) on clt.color_id = cl.id
                                        inner join dbo.b_size sz (NOLOCK) on clt.size_id = sz.id
                                        inner join dbo.b_merchant mer (NOLOCK) on dpt.merchant_id = mer.id     
                                        LEFT JOIN dbo.b_supplier AS bs2 (NOLOCK) ON bs2.id = s.supplier_id                                                                   
                                        where  sk.byjxc = 1 and --sk.depot_id = @depot_Id and  
                                               cast(sk.sure_date as DATE) <= cast(@filter_date
                                     as DATE) and exists ( select 1 from #sty tempsty where tempsty.id = s.id ) AND EXISTS(SELECT 1 FROM #getdpt t2 WHERE sk.depot_id=t2.id)
                          group by mer.merchantid,mer.s_name,dpt.depotid,dpt.s_name,
                                        s.styleid ,  s.s_name , s.st_patern , cl.colorid , cl.colorname ,s.st_year,
		                                s.st_month,
		                                s.st_sex,
		                                s.st_pitch,
		                                s.st_type,
		                                s.st_dl,
		                                s.st_xl,
		                                bs2.s_name
                                       ");

                //零库存
                if (param.Get("checkBoxbwl").Value == "True")
                {
                    // HAVING has to follow the GROUP BY appended just before it. It drops groups
                    // whose summed quantity across all sizes is zero.
                    sbe.Sql.AppendLine("HAVING SUM(sk.io_type * sk.nums)!=0;");
                }



                // Rows are numbered by styleid into xuhao and copied, with all size columns, into
                // the caller's table.
                sbe.Sql.Append(string.Format(@"          SELECT  ROW_NUMBER() OVER ( ORDER BY z.styleid ) AS xuhao ,
                                    * 
                            into {0}
                            FROM    ( SELECT    *
                                      FROM #Temp_StyleColorSize ", temptable));
                // s_order is always 1, so this ordering is in effect by styleid alone.
                sbe.Sql.Append(") z \r\n                            ORDER BY z.styleid,z.s_order;");

                // Returns the final rows as a result set; the same rows stay in temptable for
                // later reads by name.
                sbe.Sql.Append(string.Format("select * from {0}", temptable));
                #endregion
            }
            else
            {
                #region //动态产生列
                // Uses the same two-step build as the dated path, but quantities come from
                // view_b_stock's k_num. This branch's SQL has no date or byjxc condition.
                string getsql2 =
@"
INSERT #getdpt(id) VALUES (@depot_Id);
SELECT  sz.sizeid
FROM view_b_stock sk
INNER JOIN dbo.b_clothing clt (NOLOCK) ON sk.clothing_id = clt.id
INNER JOIN dbo.b_style s (NOLOCK) ON clt.style_id = s.id
INNER JOIN dbo.b_size sz (NOLOCK) ON clt.size_id = sz.id
WHERE --sk.depot_id = @depot_Id 
       exists ( select 1 from #getdpt dpt where dpt.id = sk.depot_id )
       and s.id in(select id from #sty)      
      AND s.styleid = @filter_code
GROUP BY sz.sizeid
ORDER BY MAX(sz.showorder)";
                if (string.IsNullOrEmpty(filter_code))
                {
                    getsql2 = getsql2.Replace("AND s.styleid = @filter_code", "");
                }
                else
                {
                    getsql2 = getsql2.Replace("AND s.styleid = @filter_code", "AND s.styleid like '%'+@filter_code+'%'");
                }

                // The same #getdpt and #sty setup goes in front, so the size query sees those
                // tables.
                getsql2 = sbe.ToSql() + getsql2;

                System.Data.DataTable getdt2 = db.QueryTable(getsql2, new { depot_Id = depot_Id, filter_code = filter_code, filter_date = filter_date });

                sbe.Sql.Append(@"IF OBJECT_ID('tempdb..#Temp_StyleSize') <> 0
                                DROP TABLE #Temp_StyleSize;
    
                            IF OBJECT_ID('tempdb..#Temp_StyleColorSize') <> 0 DROP TABLE #Temp_StyleColorSize;
                            INSERT #getdpt(id) VALUES (@depot_Id);
                            ");

                if (param.Get("checkBoxsy").Value == "True")
                {
                    sbe.Sql.Append(@"SELECT  mer.merchantid,mer.s_name as merchant_name,dpt.depotid,dpt.s_name as depot_name,s.styleid ,
						                             s.s_name ,
						                             s.st_patern ,
						                             MAX(s.j_price) j_price ,
                                                     MAX(s.x_price) x_price ,
                                                     cl.colorid,
						                             cl.colorname ,
						                             SUM( sk.k_num) nums ,
                                                     SUM(s.j_price * sk.k_num) jpsums,
						                             SUM(s.x_price * sk.k_num) s_money,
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
                    sbe.Sql.Append(@"SELECT  mer.merchantid,mer.s_name as merchant_name,dpt.depotid,dpt.s_name as depot_name,s.styleid ,
						                             s.s_name ,
						                             MAX(s.j_price) j_price ,
                                                     MAX(s.x_price) x_price ,
                                                     cl.colorid,
						                             cl.colorname ,
						                             SUM(sk.k_num) nums ,
                                                     SUM(s.j_price * sk.k_num) jpsums,
						                             SUM(s.x_price * sk.k_num) s_money,
		                                                  ");
                }



                if (getdt2 != null && getdt2.Rows.Count != 0)
                {
                    foreach (System.Data.DataRow getrow in getdt2.Rows)
                    {
                        string sizeid = getrow["sizeid"].ToString().Replace("'", "''");
                        // Here each pivot column sums k_num for its own size.
                        sbe.Sql.Append(@" SUM(case sz.sizeid when '" + sizeid + "' " + //动态生成列名  
                            " THEN  sk.k_num ELSE NULL END ) as  '" + sizeid + "',");
                    }
                }

                sbe.Sql.Append(@"  1  as s_order ");

                // Grouping and the optional HAVING below follow the dated path. Only the date and
                // byjxc conditions are absent.
                sbe.Sql.Append(@"into #Temp_StyleColorSize
			                            from  dbo.view_b_stock sk                                                      inner join dbo.b_depot dpt (NOLOCK) on sk.depot_id = dpt.id                   inner join dbo.b_clothing clt (NOLOCK) on sk.clothing_id = clt.id
                                        inner join dbo.b_style s (NOLOCK) on clt.style_id = s.id
                                        inner join dbo.b_color cl (NOLOCK) on clt.color_id = cl.id
                                        inner join dbo.b_size sz (NOLOCK) on clt.size_id = sz.id 
                                        inner join dbo.b_merchant mer (NOLOCK) on dpt.merchant_id = mer.id    
                                        LEFT JOIN dbo.b_supplier AS bs2 (NOLOCK) ON bs2.id = s.supplier_id                                                                   
                                        where --sk.depot_id = @depot_Id and
                                        exists ( select 1 from #sty tempsty where tempsty.id = s.id )
                                        AND EXISTS(SELECT 1 FROM #getdpt t2 WHERE sk.depot_id=t2.id)
                                        group by mer.merchantid,mer.s_name,dpt.depotid,dpt.s_name,
                                        s.styleid ,  s.s_name , s.st_patern , cl.colorid , cl.colorname ,s.st_year,
		                                s.st_month,
		                                s.st_sex,
		                                s.st_pitch,
		                                s.st_type,
		                                s.st_dl,
		                                s.st_xl,
		                                bs2.s_name
                                       ");

                //零库存
                if (param.Get("checkBoxbwl").Value == "True")
                {
                    sbe.Sql.AppendLine("HAVING SUM(sk.k_num)!=0;");
                }

                sbe.Sql.Append(string.Format(@"          SELECT  ROW_NUMBER() OVER ( ORDER BY z.styleid ) AS xuhao ,
                                    * 
                            into {0}
                            FROM    ( SELECT    *
                                      FROM #Temp_StyleColorSize ",temptable));
                sbe.Sql.Append(") z \r\n                            ORDER BY z.styleid,z.s_order;");
                sbe.Sql.Append(string.Format("select * from {0};", temptable));
                #endregion
            }


            // Everything appended to sbe, from the #getdpt copy to the final select, runs as one
            // batch, so each statement can see the temp tables made before it.
            sbe.Execute(new { depot_Id = depot_Id, filter_date = filter_date, filter_code = filter_code });

            // Returns the caller-supplied name unchanged; the data lives in that table.
            return temptable;
        }

    }
}
