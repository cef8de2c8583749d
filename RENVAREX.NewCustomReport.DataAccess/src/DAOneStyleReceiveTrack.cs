/*
 * Builds and runs SQL Server queries that report how goods of one style moved through one depot.
 * getList puts every qualifying bill in a date range that touches the depot and style into a temp
 * table. It returns one row per bill, and the row's tbname column names that bill's detail table.
 * GetStockTwo takes such a tbname and a bill code and turns that bill's quantities for the style
 * into one row per color, with one column per size. GetStockSizeType lists the sizes linked to the
 * style.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;


namespace RENVAREX.NewCustomReport.DataAccess
{
    /// <summary>
    /// Holds no state. Each method creates its own SqlBuilderEntity and runs it against the
    /// database object passed in.
    /// </summary>
    public class DAOneStyleReceiveTrack
    {
        /// <summary>
        /// Returns one row per bill whose set_date lies between begdt and enddt, both ends
        /// included, and that moves the style into or out of depotid. Each row carries the summed
        /// nums, the sums of nums × x_price and nums × j_price, and the largest j_price on the
        /// bill.
        /// </summary>
        public DbArray getList(DbBase db, CloudParamEntity p, string begdt, string enddt, string depotid, string styleid)
        {
            // In the temp table, sort groups the sources for the final ORDER BY. It is 1 for
            // u_indent, 2 for u_retail and 3 for u_inventory. It is 4 for the four receiving
            // sources and 5 for the four sending sources.
            SqlBuilderEntity ssql = new SqlBuilderEntity(db);
            // The script runs as one batch: it drops any leftover #tmpjxc, fills it with one
            // INSERT per source, then reads it. Each INSERT groups detail lines by bill header, so
            // a bill with three lines of the style gives one row. u_sell, u_move and u_msell are
            // each read twice. They count as receipts when depot_id matches and get_sure > 0,
            // dated by getSure_Date. They count as shipments when setdepot_id matches and sure >
            // 0, dated by Sure_Date. Inventory rows sum dnums and skip zero dnums. Retail and
            // inventory rows store 0 as the sending depot, so the LEFT JOIN returns null code and
            // name for it.
            ssql.Sql.AppendLine(
                               @"IF OBJECT_ID('tempdb..#tmpjxc')<>0 drop table #tmpjxc
  /*单据类型，单据编号，发货地编号，发货地名称，收货地编号，数量，金额*/
  CREATE TABLE #tmpjxc 
  ([billname] [varchar] (20) ,  
   [billid] [bigint] ,  
   [code] varchar(50) , 
   [setdepotid] [bigint] ,
   [getdepotid] [bigint] ,
   [nums]  [int] default (0) ,  
   [sums] [numeric](18,6) default (0),
   [j_price] [numeric](18,6) default (0),
   [jsums] [numeric](18,6) default (0),
   [setdate] [datetime]  NULL,
   [sort] int null,
   [tbname] varchar(20) not null )

  /*订补*/
  insert into #tmpjxc
    (billname,billid,code,setdate,setdepotid,getdepotid,nums,sums,j_price,jsums,sort,tbname)
  SELECT '订补',a.id ,a.code,sure_date,a.depot_id,a.setdepot_id,sum(b.nums) AS nums,sum(b.nums*b.x_price) as sums,MAX(b.j_price) AS j_price,sum(b.nums*b.j_price) AS jsums,1,'u_indentsub'
  from u_indentsub b,u_indent a,dbo.b_clothing c
  where a.id=b.code
  and a.d_type in (0,1) 
  and b.clothing_id = c.id
  and a.depot_id=@depotid
  and c.styleid=@styleid
  and a.sure> 0
  and a.set_date>=@begdt
  and a.set_date<=@enddt  
  GROUP BY a.id,a.code,a.sure_date,a.depot_id,a.setdepot_id;


  /*零售单*/
  insert into #tmpjxc
    (billname,billid,code,setdate,setdepotid,getdepotid,nums,sums,j_price,jsums,sort,tbname)
  SELECT '零售',a.id ,a.code,a.Sure_Date,0,a.depot_id,sum(b.nums),sum(b.nums*b.x_price),MAX(b.j_price),sum(b.nums*b.j_price),2,'u_retailsub'
  FROM  u_retailsub b (NOLOCK),u_retail a (NOLOCK) ,dbo.b_clothing c
  where b.code = a.id  
  and b.clothing_id = c.id
  and a.depot_id=@depotid 
  and c.styleid=@styleid  
  and a.sure > 0
  and a.set_date>=@begdt
  and a.set_date<=@enddt    
  GROUP BY a.id,a.code,a.Sure_Date,a.depot_id;

  /*盘点单*/
  insert into #tmpjxc
    (billname,billid,code,setdate,setdepotid,getdepotid,nums,sums,j_price,jsums,sort,tbname)
  SELECT billname='盘点',a.id,a.code,Sure_Date,0,a.depot_id,sum(b.dnums),sum(b.dnums*b.x_price),MAX(b.j_price),sum(b.dnums*b.j_price),3,'u_inventorysub'  
  FROM  u_inventory a,u_inventorysub b,dbo.b_clothing c 
  where  b.code = a.id  
  and b.clothing_id = c.id
  and a.depot_id=@depotid
  and c.styleid=@styleid  
  and a.sure>0 
  and isnull(b.dnums,0)<>0 
  and a.set_date>=@begdt
  and a.set_date<=@enddt
  GROUP BY a.id,a.code,Sure_Date,a.depot_id;

  /*收货单*/ 
  insert into #tmpjxc
    (billname,billid,code,setdate,setdepotid,getdepotid,nums,sums,j_price,jsums,sort,tbname)
  SELECT '收货',a.id,a.code,a.getSure_Date,a.setdepot_id,a.depot_id,sum(b.nums),sum(b.nums*b.x_price),MAX(b.j_price),sum(b.nums*b.j_price),4,'u_sellsub'
  FROM  dbo.u_sell a,u_sellsub b,dbo.b_clothing c  
  where a.id = b.code  
  and b.clothing_id = c.id
  and a.depot_id=@depotid 
  and c.styleid=@styleid  
  and a.get_sure>0
  and a.set_date>=@begdt
  and a.set_date<=@enddt    
  GROUP BY a.id,a.code,a.getSure_Date,a.setdepot_id,a.depot_id;

  /*调拨收货*/
  insert into #tmpjxc
    (billname,billid,code,setdate,setdepotid,getdepotid,nums,sums,j_price,jsums,sort,tbname)
  SELECT '收货',a.id,a.code,a.getSure_Date,a.setdepot_id,a.depot_id,sum(b.nums),sum(b.nums*b.x_price),MAX(b.j_price),sum(b.nums*b.j_price),4,'u_movesub'
  FROM  dbo.u_movesub b,u_move a,dbo.b_clothing c  
  where a.id = b.code  
  and b.clothing_id = c.id
  and a.depot_id=@depotid 
  and c.styleid=@styleid
  and a.get_sure >0
  and a.set_date>=@begdt
  and a.set_date<=@enddt  
  GROUP BY a.id,a.code,a.getSure_Date,a.setdepot_id,a.depot_id;

  /*跨区调拨收货*/
  insert into #tmpjxc
    (billname,billid,code,setdate,setdepotid,getdepotid,nums,sums,j_price,jsums,sort,tbname)
  SELECT '收货',a.id,a.code,a.getSure_Date,a.setdepot_id,a.depot_id,sum(b.nums),sum(b.nums*b.x_price),MAX(b.j_price),sum(b.nums*b.j_price),4,'u_msellsub'
  FROM  dbo.u_msell a,u_msellsub b,dbo.b_clothing c  
  where a.id = b.code  
  and b.clothing_id = c.id
  and a.depot_id=@depotid 
  and c.styleid=@styleid 
  and a.get_sure >0
  and a.set_date>=@begdt
  and a.set_date<=@enddt  
  GROUP BY a.id,a.code,a.getSure_Date,a.setdepot_id,a.depot_id;

  /*退货收货*/
  insert into #tmpjxc
    (billname,billid,code,setdate,setdepotid,getdepotid,nums,sums,j_price,jsums,sort,tbname)
  SELECT '收货',a.id,a.code,a.Sure_Date,a.setdepot_id,a.depot_id,sum(b.nums),sum(b.nums*b.x_price),MAX(b.j_price),sum(b.nums*b.j_price),4,'u_outindentsub'
  FROM u_outindentsub b,u_outindent a ,dbo.b_clothing c  
  where b.code = a.id  
  and b.clothing_id = c.id
  and a.depot_id=@depotid 
  and c.styleid=@styleid  
  and a.sure> 0
  and a.set_date>=@begdt
  and a.set_date<=@enddt  
  GROUP BY a.id,a.code,a.Sure_Date,a.setdepot_id,a.depot_id;

  
  /*发货*/
  INSERT INTO #tmpjxc
    (billname,billid,code,setdate,setdepotid,getdepotid,nums,sums,j_price,jsums,sort,tbname)
  SELECT '发货',a.id,a.code,a.Sure_Date,a.setdepot_id,a.depot_id,SUM(b.nums),SUM(b.nums*b.x_price),MAX(b.j_price),SUM(b.nums*b.j_price),5,'u_sellsub'
  FROM  dbo.u_sell a,u_sellsub b,dbo.b_clothing c   
  WHERE a.id = b.code  
  and b.clothing_id = c.id
  AND a.setdepot_id=@depotid 
  AND c.styleid=@styleid  
  AND a.sure >0
  AND a.set_date>=@begdt
  AND a.set_date<=@enddt    
  GROUP BY a.id,a.code,a.sure_date,a.setdepot_id,a.depot_id;

  /*调拨发货*/
  INSERT INTO #tmpjxc
    (billname,billid,code,setdate,setdepotid,getdepotid,nums,sums,j_price,jsums,sort,tbname)
  SELECT '发货',a.id,a.code,a.Sure_Date,a.setdepot_id,a.depot_id,SUM(b.nums),SUM(b.nums*b.x_price),MAX(b.j_price),SUM(b.nums*b.j_price),5 ,'u_movesub' 
  FROM  dbo.u_movesub b,u_move a,dbo.b_clothing c  
  WHERE a.id = b.code  
  AND b.clothing_id = c.id
  AND a.setdepot_id=@depotid
  AND c.styleid=@styleid
  AND a.sure >0 
  AND a.set_date>=@begdt
  AND a.set_date<=@enddt 
  GROUP BY a.id,a.code,a.Sure_Date,a.setdepot_id,a.depot_id;


  /*跨区调拨发货*/
  INSERT INTO #tmpjxc
    (billname,billid,code,setdate,setdepotid,getdepotid,nums,sums,j_price,jsums,sort,tbname)
  SELECT '发货',a.id AS msellid,a.code,a.Sure_Date,a.setdepot_id,a.depot_id,SUM(b.nums),SUM(b.nums*b.x_price),MAX(b.j_price),SUM(b.nums*b.j_price),5,'u_msellsub'    
  FROM  dbo.u_msell a,u_msellsub b,dbo.b_clothing c   
  WHERE a.id = b.code  
  AND b.clothing_id = c.id
  AND a.setdepot_id=@depotid
  AND c.styleid=@styleid  
  AND a.sure >0 
  AND a.set_date>=@begdt
  AND a.set_date<=@enddt
  GROUP BY a.id,a.code,a.Sure_Date,a.setdepot_id,a.depot_id;

  /*退货发货*/
  INSERT INTO #tmpjxc
    (billname,billid,code,setdate,setdepotid,getdepotid,nums,sums,j_price,jsums,sort,tbname)
  SELECT '发货',a.id,a.code,a.Sure_Date,a.setdepot_id,a.depot_id,SUM(b.nums),SUM(b.nums*b.x_price),MAX(b.j_price),SUM(b.nums*b.j_price),5,'u_outindentsetsub'  
  FROM u_outindentsetsub b,u_outindentset a,dbo.b_clothing c   
  WHERE b.code = a.id  
  AND b.clothing_id = c.id
  AND a.setdepot_id=@depotid 
  AND c.styleid=@styleid  
  AND a.sure> 0
  AND a.set_date>=@begdt
  AND a.set_date<=@enddt  
  GROUP BY a.id,a.code,a.Sure_Date,a.setdepot_id,a.depot_id;

  SELECT billname,billid,code,a.setdepotid AS setdepot_id,b.depotid AS setdepotid,b.s_name AS setdepotname,a.getdepotid AS getdepot_id,c.depotid AS getdepotid,c.s_name AS getdepotname,a.nums,a.sums,a.j_price,a.jsums,tbname
  FROM #tmpjxc a
  LEFT JOIN b_depot b ON a.setdepotid=b.id
  LEFT JOIN b_depot c ON a.getdepotid=c.id
  ORDER BY sort,setdate;");

            // The anonymous object's property names match @begdt, @enddt, @depotid and @styleid,
            // so all four are bound as parameters. Rows are filtered on set_date but ordered by
            // sort and then setdate, which holds sure_date or getSure_Date. A bill inside the
            // range can therefore sort by a date outside it.
            return db.Query(ssql.Sql.ToString(), new { begdt, enddt, depotid, styleid });

        }

        /// <summary>
        /// Lists the distinct sizes linked to the style through b_stylesubs, ordered by showorder
        /// and then sizeid. Because the joins are LEFT, a style with no size rows still returns one
        /// row with null showorder and sizename. An unknown styleid returns no rows.
        /// </summary>
        public DbArray GetStockSizeType(DbReport db, CloudParamEntity p, string styleid) {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.Append(@"
SELECT distinct c.showorder,c.sizeid as sizename
FROM b_style a (NOLOCK)
LEFT JOIN b_stylesubs b (NOLOCK) on a.id=b.style_id
LEFT JOIN b_size c (NOLOCK) on b.size_id=c.id
WHERE a.styleid=@styleid
ORDER BY c.showorder,c.sizeid
");

            return db.Query(sql.Sql.ToString(), new { styleid });
        }

        /// <summary>
        /// Writes one bill's quantities of the style into temptable as a color-by-size grid and
        /// returns temptable unchanged. tbname is expected to be a detail table name like those in
        /// getList's tbname column, and code is the bill code.
        /// </summary>
        public string GetStockTwo(DbReport db, string tbname, string code, string styleid, CloudParamEntity param, string temptable)
        {
            // tbname and temptable are written into the SQL text rather than bound, so both must
            // match an identifier pattern. temptable may start with up to two '#'. A null for
            // either fails the check and throws.
            if (!Regex.IsMatch(tbname ?? "", @"^[A-Za-z0-9_]+$") || !Regex.IsMatch(temptable ?? "", @"^#{0,2}[A-Za-z0-9_]+$"))
                throw new ArgumentException("Invalid table name.");
            // Strips the last three characters of the detail table name to get its header table,
            // so tbname must end in "sub": "u_sellsub" gives "u_sell". The tbname values produced
            // by getList all follow this.
            string table = tbname.Substring(0, tbname.Length - 3);
            SqlBuilderEntity ssql = new SqlBuilderEntity(db);
            // This first query finds which size ids of the style appear on the bill, one row per
            // size, ordered by showorder. Those sizes decide the columns built below.
            string sql = $@"
SELECT  sz.sizeid
FROM {table} a (NOLOCK)
INNER JOIN {tbname} sub (NOLOCK) ON a.id=sub.code
INNER JOIN dbo.b_clothing clt (NOLOCK) ON sub.clothing_id = clt.id
INNER JOIN dbo.b_style s (NOLOCK) ON clt.style_id = s.id
INNER JOIN dbo.b_size sz (NOLOCK) ON clt.size_id = sz.id
WHERE a.code = @code AND s.styleid=@styleid
GROUP BY sz.sizeid
ORDER BY MAX(sz.showorder)";
            sql = ssql.ToSql() + sql;
            DataTable sizeTable = db.QueryTable(sql, new { code = code, styleid = styleid });

            // Drops leftover temp tables so that the SELECT ... INTO below can create
            // #Temp_StyleColorSize again in the same session.
            ssql.Sql.Append(@"IF OBJECT_ID('tempdb..#Temp_StyleSize') <> 0
                                DROP TABLE #Temp_StyleSize;
    
                            IF OBJECT_ID('tempdb..#Temp_StyleColorSize') <> 0 DROP TABLE #Temp_StyleColorSize;
                            ");

            // These are the fixed columns for each style and color: the largest s_price, x_price
            // and discount on the bill, plus the total quantity and the two amounts. Each one ends
            // with a comma because the size columns and s_order follow.
            ssql.Sql.Append(@"SELECT s.styleid ,
						                s.s_name ,
						                MAX(sub.s_price) s_price ,
                                        MAX(sub.x_price) x_price ,
                                        MAX(sub.discount) discount ,
                                        cl.colorid,
						                cl.colorname ,
						                SUM(sub.nums) nums ,
                                        SUM(sub.s_price * sub.nums) spsums,
						                SUM(sub.x_price * sub.nums) xpsums,");

            // If no sizes are found, no size columns are added and the grid holds only the fixed
            // columns and s_order.
            if (sizeTable != null && sizeTable.Rows.Count != 0)
            {
                foreach (DataRow rowsz in sizeTable.Rows)
                {
                    // Each size id becomes both a string literal and a column alias, so single
                    // quotes are doubled. For sizes S and M the loop appends SUM(case sz.sizeid
                    // when 'S' THEN sub.nums ELSE NULL END ) as 'S', then the same for 'M'. A
                    // color with no lines in a size gets NULL there, not 0.
                    string sizeid = Convert.ToString(rowsz["sizeid"]).Replace("'", "''");
                    ssql.Sql.Append(" SUM(case sz.sizeid when '")
                      .Append(sizeid)
                      .Append("' ")
                      .Append(" THEN  sub.nums ELSE NULL END ) as  '")
                      .Append(sizeid)
                      .Append("',");
                }
            }

            // This constant is the last column, so it takes the comma left by the column before
            // it. Every row gets s_order 1.
            ssql.Sql.Append("  1  as s_order ");

            // Grouping by style and color puts each color of the bill in one row of
            // #Temp_StyleColorSize.
            ssql.Sql.Append($@"into #Temp_StyleColorSize
			                            from  {table} sk
                                        inner join {tbname} sub (NOLOCK) on sk.id = sub.code
                                        inner join dbo.b_clothing clt (NOLOCK) on sub.clothing_id = clt.id
                                        inner join dbo.b_style s (NOLOCK) on clt.style_id = s.id
                                        inner join dbo.b_color cl (NOLOCK) on clt.color_id = cl.id
                                        inner join dbo.b_size sz (NOLOCK) on clt.size_id = sz.id 
                                        where
                                        sk.code = @code AND s.styleid=@styleid
                                        group by 
                                        s.styleid ,
                                        s.s_name , 
                                        cl.colorid ,          
                                        cl.colorname 
                                       ");

            // Drops colors whose lines net to zero, for example two lines of +2 and -2.
            ssql.Sql.AppendLine("HAVING SUM(sub.nums)!=0;");

            // Copies the grid into the caller-named table and adds a row number, xuhao, ordered by
            // styleid.
            ssql.Sql.Append($@"          SELECT  ROW_NUMBER() OVER ( ORDER BY z.styleid ) AS xuhao ,
                                    * 
                            into {temptable}
                            FROM    ( SELECT    *
                                      FROM #Temp_StyleColorSize ");
            ssql.Sql.Append(
                            @") z 
                            ORDER BY z.styleid,z.s_order;");
            // The script ends by reading the named table back.
            ssql.Sql.Append($@"select * from {temptable};");

            // Runs the drops, the grid build and the numbering as one batch, with code and styleid
            // bound as parameters. The method returns only the table name, not the rows.
            ssql.Execute(new { code = code, styleid = styleid });
            return temptable;
        }
    }
}
