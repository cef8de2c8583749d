/*
 * Builds SQL Server batches over confirmed receipts (sure > 0) of one shop and runs each through a
 * SqlBuilderEntity. GetRetailSub and GetRetailSuByEmp first total the filtered lines into
 * @all_money, then select those lines with derived money columns INTO @@temptable and return
 * builder.TableName. GetHours creates a named table of one-hour slots and returns its rows.
 * GetRetailHours takes slot rows carrying begdate and enddate and totals sales and returns per
 * slot. When the shop's paramjson, read by Getparms, has P1021 above zero and the user type is
 * b0069, the other three methods may move the window start to P1021 + 1 days before its end.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Linq;
using System.Text;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Builds the temporary tables behind the retail sales reports: detailed sales lines per shop,
    /// hourly time slots, and hourly sales and returns totals. Each table-building method returns
    /// the name of the table its builder produced.
    /// </summary>
    public class DARetailSubReport
    {
        /// <summary>
        /// 获取账套参数
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public DbObject Getparms(DbFactory db, string id)
        {
            // Reads the raw paramjson text for one depot id. Each caller parses it with
            // JsonHelper.JsonToDbObject and reads only the integer setting P1021 from the result.
            string sqlstr = @"SELECT paramjson FROM dbo.b_depot where id=@id";
            return db.QueryItem(sqlstr, new { id = id });
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlLiteral(string value)
        {
            // Doubles every single quote so the value cannot end the quoted literal it is placed
            // in. Null becomes an empty string.
            return (value ?? string.Empty).Replace("'", "''");
        }


        /// <summary>
        /// 临时零售表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="filter_begdate"></param>
        /// <param name="filter_enddate"></param>
        /// <param name="filter_dtype"></param>
        /// <param name="filter_styleid"></param>
        /// <returns></returns>
        public string GetRetailSub(DbReport db, string user_id,
            string filter_begdate, string filter_enddate, string filter_dtype,
            string filter_styleid, string filter_style_name,CloudParamEntity param)
        {
            // All statements below are collected in this one builder and run by the single Execute
            // call near the end. The detail SELECT relies on @all_money, @filter_begdate,
            // @filter_enddate and @user_id, which are declared at the top of that same text.
            var builder = new SqlBuilderEntity(db);

            // The shop's settings decide the date window. P1021 is read as an integer, and the
            // caller's user_id is used as the depot id.
            DbObject parms = JsonHelper.JsonToDbObject(Getparms(db, user_id).GetString("paramjson"));

            //加班时间配置
            if (parms.GetInt32("P1021") > 0 && param.UserType == EnumUserType.b0069)
            {
                // This first batch sums the money of the lines that pass the same filters as the
                // detail query. That sum is the base for the djzb percentage, so every filter
                // added to the detail query must also be added here.
                string sql = string.Format(@"        DECLARE @filter_begdate DATETIME;
                                        SET @filter_begdate =case when DATEDIFF(day, @begdate ,DATEADD(DAY,-{0},@enddate))<0 then @begdate else  DATEADD(DAY,-{1},@enddate) end
                                        DECLARE @filter_enddate DATETIME;
                                        SET @filter_enddate = @enddate
                                        DECLARE @user_id VARCHAR(50);
                                        SET @user_id = @depot_id

                                        DECLARE @all_money DECIMAL; 
                                        
                                        SELECT  @all_money = SUM(ISNULL(rsub.s_price, 0) * ISNULL(rsub.nums, 0)
                                                                    * ISNULL(rsub.discount, 0))
                                        FROM    dbo.u_retail r (NOLOCK)
                                                INNER JOIN dbo.u_retailsub rsub (NOLOCK) ON r.id = rsub.code
                                                INNER JOIN dbo.b_clothing clt (NOLOCK) ON rsub.clothing_id = clt.id
                                                INNER JOIN dbo.b_style s (NOLOCK) ON clt.style_id = s.id
                                        WHERE   r.sure > 0
                                                AND r.depot_id = @user_id ", parms.GetInt32("P1021") + 1, parms.GetInt32("P1021") + 1);

                // Only these three labels add a date range. Any other filter_dtype value gives no
                // date filter on either query, and the detail query gets no ORDER BY.
                if (filter_dtype == "按销售日期")
                {
                    // Worked window: with P1021 = 6 the offset is 7 days. If enddate is 20 days
                    // after begdate, DATEDIFF from begdate to enddate minus 7 is 13, which is not
                    // negative, so the start moves to enddate minus 7 days. If enddate is only 3
                    // days after begdate, the difference is -4 and begdate is kept. The sale date
                    // must then fall between those bounds.
                    sql += @" AND r.set_date >= @filter_begdate
                             AND r.set_date <= @filter_enddate ";
                }
                else if (filter_dtype == "按制单日期")
                {
                    // Creation-date variant. The same possibly shortened bounds apply to
                    // r.cr_date, so lines are picked by when the receipt was created rather than
                    // when it was sold or posted.
                    sql += @" AND r.cr_date >= @filter_begdate
                             AND r.cr_date <= @filter_enddate ";
                }
                else if (filter_dtype == "按登账日期")
                {
                    // Posting-date variant on r.sure_date. If filter_enddate arrives without a
                    // time part, it converts to midnight, and the <= bound then leaves out
                    // postings later on that day.
                    sql += @" AND r.sure_date >= @filter_begdate
                             AND r.sure_date <= @filter_enddate ";
                }

                

                // The style filters are repeated here so that @all_money covers the same lines as
                // the rows it is divided into.
                if (!string.IsNullOrEmpty(filter_styleid))
                {
                    // Substring match: the bound @styleid is wrapped in % on both sides, so any
                    // styleid containing it qualifies. A % or _ inside the value still acts as a
                    // LIKE wildcard.
                    sql += " AND s.styleid like '%' + @styleid + '%'  ";
                }

                // The two style filters are independent. When both are given they combine with
                // AND, so a line must match both the code and the name.
                if (!string.IsNullOrEmpty(filter_style_name))
                {
                    // Same substring match, on the style name, through the bound @s_name.
                    sql += " AND s.s_name like '%' + @s_name + '%'  ";
                }

                // #temp lists the staff for every receipt of this shop, with no date limit. The
                // detail query only picks up the receipts it already returns.
                sql += @"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT b.code,c.code AS empcode,c.name AS empname 
INTO #temp
FROM u_retail a (NOLOCK) 
INNER JOIN u_retailemp b (NOLOCK) ON a.id = b.code
LEFT JOIN b_employe c (NOLOCK) ON c.id = b.emp_id
WHERE a.depot_id = @user_id  ";

                // The detail rows go into the builder's result table. xuhao numbers the rows by
                // shop, posting time, style, colour and size display order, independent of the
                // final ORDER BY.
                sql += @"
SELECT  ROW_NUMBER() OVER (ORDER BY d.depotid,r.sure_date,s.styleid,c.colorid,sz.showorder,sz.sizeid) AS xuhao,
        d.depotid ,--店铺编号
        r.code ,--单号
        CAST(r.set_date AS DATE) set_date ,--销售日期
        r.sure_date ,--登账时间
        s.st_year,  --款式年份
        s.st_month,--款式季节
        s.st_type,--款式种类
        s.st_sex,--款式性别
        s.st_pitch,--款式定位
        s.st_xl,--款式小类
        s.st_dl,--款式大类
        s.st_patern ,--款式风格
        sup.s_name as supplier_s_name, --款式供应商
        clo.clothingid ,--货号
        s.styleid ,--款式编号
        s.s_name ,--款式名称
        c.colorid ,--颜色编号
        c.colorname ,--颜色名称
        sz.sizeid ,--尺码编号
        rsub.discount ,--折扣
        rsub.nums ,--销售数量
        rsub.x_price ,--款式单价
        rsub.s_price ,--销售单价
        ISNULL(rsub.s_price, 0) * ISNULL(rsub.nums, 0) s_money ,--销售金额
        ( CASE WHEN rsub.s_price = 0 THEN 0 ELSE 
        CAST(( ISNULL(rsub.fcalcprice, 0) / ISNULL(rsub.s_price, 1) ) AS NUMERIC(18,6)) END) sxzk ,--实销折扣
        rsub.fcalcprice ,--实销单价
        rsub.fcalcsums ,--实销金额
        rsub.sc_price,--开票单价
        rsub.sc_sums,--开票金额
        sp.code as salespro_code,--促销编号
        sp.sales_name as salespro_name,--促销名称
        sp.comment as salespro_desc,--促销方案描述
        ( CASE WHEN @all_money = 0 THEN 0
                ELSE CAST(ISNULL(rsub.s_price, 0) * ISNULL(rsub.nums, 0)
                    / @all_money * 100 AS NUMERIC(18, 2))
            END ) djzb ,--占总销售百分比
        ( ISNULL(rsub.x_price, 0) - ISNULL(rsub.s_price, 0) )
        * ISNULL(rsub.nums, 0) zk_money ,--折扣金额
        0 back
		,emp.empcode
        ,emp.empname
into @@temptable
FROM    dbo.u_retail r (NOLOCK)
        INNER JOIN dbo.u_retailsub rsub (NOLOCK) ON r.id = rsub.code
        LEFT JOIN u_retailsalespro rp on r.id=rp.code
        LEFT JOIN u_salespro sp on rp.salespro_id=sp.id
        LEFT JOIN (
            select a.code,
            STUFF((select ','+empcode from #temp t1 WHERE t1.code=a.code for xml path('')),1,1,'') as empcode,
            STUFF((select ','+empname from #temp t2 WHERE t2.code=a.code for xml path('')),1,1,'') as empname
            FROM #temp as a 
            GROUP BY a.code
        ) emp on emp.code = r.id
        LEFT OUTER JOIN dbo.b_depot d (NOLOCK) ON r.depot_id = d.id
        LEFT OUTER JOIN dbo.b_clothing clo (NOLOCK) ON rsub.clothing_id = clo.id
        LEFT OUTER JOIN dbo.b_style s (NOLOCK) ON clo.style_id = s.id
        LEFT OUTER JOIN dbo.b_color c (NOLOCK) ON clo.color_id = c.id
        LEFT OUTER JOIN dbo.b_size sz (NOLOCK) ON clo.size_id = sz.id
        left OUTER JOIN dbo.b_supplier sup (NOLOCK) ON s.supplier_id = sup.id
WHERE   r.sure > 0 AND r.depot_id = @user_id";

                // Style conditions for the detail rows. They repeat the @all_money filters word
                // for word, which keeps the total and the rows on the same style selection.
                if (!string.IsNullOrEmpty(filter_styleid))
                {
                    // Uses the same bound @styleid as the earlier condition, so one parameter
                    // value serves both statements of the batch.
                    sql += " AND s.styleid like '%' + @styleid + '%' ";
                }

                // Name filter for the detail rows, paired with the one on the total above.
                if (!string.IsNullOrEmpty(filter_style_name))
                {
                    sql += " AND s.s_name like '%' + @s_name + '%' ";
                }

                // ORDER BY is attached inside each date branch because it has to come after the
                // last WHERE condition.
                if (filter_dtype == "按销售日期")
                {
                    // Sale-date bounds for the detail rows, followed by ORDER BY r.code, which
                    // ends the SELECT ... INTO statement.
                    sql += @" AND r.set_date >= @filter_begdate
                             AND r.set_date <= @filter_enddate
                            ORDER BY r.code";
                }
                else if (filter_dtype == "按制单日期")
                {
                    // Creation-date bounds plus ORDER BY, matching the cr_date condition used for
                    // @all_money.
                    sql += @" AND r.cr_date >= @filter_begdate
                             AND r.cr_date <= @filter_enddate
                            ORDER BY r.code";
                }
                else if (filter_dtype == "按登账日期")
                {
                    // Posting-date bounds plus ORDER BY, matching the sure_date condition used for
                    // @all_money.
                    sql += @" AND r.sure_date >= @filter_begdate
                             AND r.sure_date <= @filter_enddate
                            ORDER BY r.code";
                }
               // Adds the assembled text as one entry of builder.Sql. Nothing reaches the database
               // until Execute runs below.
               builder.Sql.AppendLine(sql);
            }
            else
            {
               // This is the same batch without the settings rule: the window runs exactly from
               // begdate to enddate. Keep both branches in step when columns or joins change.
               string sql = @"DECLARE @filter_begdate DATETIME;
                                        SET @filter_begdate = @begdate    
                                        DECLARE @filter_enddate DATETIME;
                                        SET @filter_enddate = @enddate
                                        DECLARE @user_id VARCHAR(50);
                                        SET @user_id = @depot_id

                                        DECLARE @all_money DECIMAL; 
                                        
                                        SELECT  @all_money = SUM(ISNULL(rsub.s_price, 0) * ISNULL(rsub.nums, 0)
                                                                    * ISNULL(rsub.discount, 0))
                                        FROM    dbo.u_retail r (NOLOCK)
                                                INNER JOIN dbo.u_retailsub rsub (NOLOCK) ON r.id = rsub.code
                                                INNER JOIN dbo.b_clothing clt (NOLOCK) ON rsub.clothing_id = clt.id
                                                INNER JOIN dbo.b_style s (NOLOCK) ON clt.style_id = s.id
                                        WHERE   r.sure > 0
                                                AND r.depot_id = @user_id ";

               // This batch repeats the same label tests on the @all_money query. With an
               // unmatched label the total spans every confirmed line of the shop, in line with
               // the undated detail rows.
               if (filter_dtype == "按销售日期")
               {
                   // Here @filter_begdate is simply @begdate, so the sale date must lie inside the
                   // caller's own range, both ends included.
                   sql += @" AND r.set_date >= @filter_begdate
                             AND r.set_date <= @filter_enddate ";
               }
               else if (filter_dtype == "按制单日期")
               {
                   // Creation-date bounds on the total, using the unshortened range.
                   sql += @" AND r.cr_date >= @filter_begdate
                             AND r.cr_date <= @filter_enddate ";
               }
               else if (filter_dtype == "按登账日期")
               {
                   // Posting-date bounds on the total, using the unshortened range.
                   sql += @" AND r.sure_date >= @filter_begdate
                             AND r.sure_date <= @filter_enddate ";
               }



               // Style filters on the total, identical to those in the first branch.
               if (!string.IsNullOrEmpty(filter_styleid))
               {
                   sql += " AND s.styleid like '%' + @styleid + '%'  ";
               }

               // Name filter on the total. It is paired with the same condition on the detail rows
               // further down.
               if (!string.IsNullOrEmpty(filter_style_name))
               {
                   sql += " AND s.s_name like '%' + @s_name + '%'  ";
               }

               // Dropping #temp first lets the batch run again on a connection where #temp still
               // exists. Without the drop, SELECT INTO would fail because the table is already
               // there.
               sql += @"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT b.code,c.code AS empcode,c.name AS empname 
INTO #temp
FROM u_retail a (NOLOCK) 
INNER JOIN u_retailemp b (NOLOCK) ON a.id = b.code
LEFT JOIN b_employe c (NOLOCK) ON c.id = b.emp_id
WHERE a.depot_id = @user_id  ";

               // Receipts with several staff get them as one comma-joined string. FOR XML PATH('')
               // concatenates ','+value for the receipt's rows, and STUFF removes the leading
               // comma, so staff A and B give 'A,B'. Grouping by code leaves one row per receipt,
               // so this join does not repeat sale lines.
               sql += @"
SELECT  ROW_NUMBER() OVER (ORDER BY d.depotid,r.sure_date,s.styleid,c.colorid,sz.showorder,sz.sizeid) AS xuhao,
        d.depotid ,--店铺编号
        r.code ,--单号
        CAST(r.set_date AS DATE) set_date ,--销售日期
        r.sure_date ,--登账时间
        s.st_year,  --款式年份
        s.st_month,--款式季节
        s.st_type,--款式种类
        s.st_sex,--款式性别
        s.st_pitch,--款式定位
        s.st_xl,--款式小类
        s.st_dl,--款式大类
        s.st_patern ,--款式风格
        sup.s_name as supplier_s_name, --款式供应商
        clo.clothingid ,--货号
        s.styleid ,--款式编号
        s.s_name ,--款式名称
        c.colorid ,--颜色编号
        c.colorname ,--颜色名称
        sz.sizeid ,--尺码编号
        rsub.discount ,--折扣
        rsub.nums ,--销售数量
        rsub.x_price ,--款式单价
        rsub.s_price ,--销售单价
        ISNULL(rsub.s_price, 0) * ISNULL(rsub.nums, 0) s_money ,--销售金额
        ( CASE WHEN rsub.s_price = 0 THEN 0 ELSE 
        CAST(( ISNULL(rsub.fcalcprice, 0) / ISNULL(rsub.s_price, 1) ) AS NUMERIC(18,6)) END) sxzk ,--实销折扣
        rsub.fcalcprice ,--实销单价
        rsub.fcalcsums ,--实销金额
        rsub.sc_price,--开票单价
        rsub.sc_sums,--开票金额
        sp.code as salespro_code,--促销编号
        sp.sales_name as salespro_name,--促销名称
        sp.comment as salespro_desc,--促销方案描述
        ( CASE WHEN @all_money = 0 THEN 0
                ELSE CAST(ISNULL(rsub.s_price, 0) * ISNULL(rsub.nums, 0)
                    / @all_money * 100 AS NUMERIC(18, 2))
            END ) djzb ,--占总销售百分比
        ( ISNULL(rsub.x_price, 0) - ISNULL(rsub.s_price, 0) )
        * ISNULL(rsub.nums, 0) zk_money ,--折扣金额
        0 back
		,emp.empcode
        ,emp.empname
into @@temptable
FROM    dbo.u_retail r (NOLOCK)
        INNER JOIN dbo.u_retailsub rsub (NOLOCK) ON r.id = rsub.code
        LEFT JOIN u_retailsalespro rp on r.id=rp.code
        LEFT JOIN u_salespro sp on rp.salespro_id=sp.id
        LEFT JOIN (
            select a.code,
            STUFF((select ','+empcode from #temp t1 WHERE t1.code=a.code for xml path('')),1,1,'') as empcode,
            STUFF((select ','+empname from #temp t2 WHERE t2.code=a.code for xml path('')),1,1,'') as empname
            FROM #temp as a 
            GROUP BY a.code
        ) emp on emp.code = r.id
        LEFT OUTER JOIN dbo.b_depot d (NOLOCK) ON r.depot_id = d.id
        LEFT OUTER JOIN dbo.b_clothing clo (NOLOCK) ON rsub.clothing_id = clo.id
        LEFT OUTER JOIN dbo.b_style s (NOLOCK) ON clo.style_id = s.id
        LEFT OUTER JOIN dbo.b_color c (NOLOCK) ON clo.color_id = c.id
        LEFT OUTER JOIN dbo.b_size sz (NOLOCK) ON clo.size_id = sz.id
        left OUTER JOIN dbo.b_supplier sup (NOLOCK) ON s.supplier_id = sup.id
WHERE   r.sure > 0 AND r.depot_id = @user_id";

               // Style filters on the detail rows, placed before the date branch that ends the
               // statement.
               if (!string.IsNullOrEmpty(filter_styleid))
               {
                   sql += " AND s.styleid like '%' + @styleid + '%' ";
               }

               if (!string.IsNullOrEmpty(filter_style_name))
               {
                   sql += " AND s.s_name like '%' + @s_name + '%' ";
               }

               // Only a matched label adds ORDER BY. With an unmatched one, the statement ends
               // after the shop and style conditions.
               if (filter_dtype == "按销售日期")
               {
                   sql += @" AND r.set_date >= @filter_begdate
                             AND r.set_date <= @filter_enddate
                            ORDER BY r.code";
               }
               else if (filter_dtype == "按制单日期")
               {
                   sql += @" AND r.cr_date >= @filter_begdate
                             AND r.cr_date <= @filter_enddate
                            ORDER BY r.code";
               }
               else if (filter_dtype == "按登账日期")
               {
                   sql += @" AND r.sure_date >= @filter_begdate
                             AND r.sure_date <= @filter_enddate
                            ORDER BY r.code";
               }

                // Only one of the two batches reaches the builder. Both use the same bound names,
                // so the single Execute below serves either branch.
                builder.Sql.AppendLine(sql);
            }
            // These parameters are bound by name in the SQL: @begdate, @enddate, @depot_id,
            // @styleid and @s_name. The style parameters are passed even when empty, but they are
            // referenced only when their filter was appended.
            builder.Execute(new { begdate = filter_begdate, enddate = filter_enddate, depot_id = user_id, styleid = filter_styleid, s_name = filter_style_name });
            // Returns the name of the table that received the detail rows through INTO
            // @@temptable.
            return builder.TableName;
        }

        /// <summary>
        /// 根据传入的表名生成按小时划分的时段。
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public DbArray GetHours(DbReport db, CloudParamEntity p, string tablename)
        {
            // Both branches create the table with an identity id and add one row per hour. Each
            // pass of the loop inserts the span from begin plus @t hours to begin plus @t+1 hours
            // minus 3 ms. @datenums counts down to zero while @t counts up, so ids follow time
            // order.
            var builder = new SqlBuilderEntity(db);

            // The depot id comes from p.Depot_Id here, not from a user_id argument. The same P1021
            // > 0 and b0069 test chooses the shortened window.
            DbObject parms = JsonHelper.JsonToDbObject(Getparms(db, p.Depot_Id).GetString("paramjson"));

                //加班时间配置
            if (parms.GetInt32("P1021") > 0 && p.UserType == EnumUserType.b0069)
            {

                // The table name is placed into the SQL text, and the dates are bound as @begdater
                // and @enddater.
                builder.Append(string.Format(@"
declare @begin datetime
declare @end datetime 
declare @datenums int
declare @t int ;

set @begin=case when DATEDIFF(day, @begdater ,DATEADD(DAY,-{0},@enddater))<0 then @begdater else  DATEADD(DAY,-{1},@enddater) end
set @end= @enddater
set @t=0;

set @datenums=DATEDIFF(HOUR,@begin,@end)+1 
; 
IF OBJECT_ID('tempdb..{2}') <> 0 drop table {3};
 create table {4}
 ( id BIGINT IDENTITY,
   begdate datetime,
   enddate datetime
 )

while(@datenums>0)
begin
begin
insert into {5} values(DATEADD(HOUR,@t,@begin),DATEADD(ms,-3,DATEADD(mm,0,DATEADD(HOUR,@t+1,@begin))))
set @datenums-=1;
end
        SET @t = @t + 1
end

select *from {6} order by id
", parms.GetInt32("P1021") + 1, parms.GetInt32("P1021") + 1, tablename, tablename, tablename, tablename, tablename));
            }
            else
            {
                // Example: with @begdater 08:00 and @enddater 10:30, DATEDIFF in hours is 2, so 3
                // slots are made: 08:00 to 08:59:59.997, 09:00 to 09:59:59.997 and 10:00 to
                // 10:59:59.997. The minus 3 ms keeps each end just under the next start at
                // DATETIME precision, so neighbouring slots never share an instant.
                // DATEADD(mm,0,...) leaves the value unchanged.
                builder.Append(string.Format(@"
declare @begin datetime
declare @end datetime 
declare @datenums int
declare @t int ;

set @begin=@begdater
set @end= @enddater
set @t=0;

set @datenums=DATEDIFF(HOUR,@begin,@end)+1 
; 
IF OBJECT_ID('tempdb..{0}') <> 0 drop table {1};
 create table {2}
 ( id BIGINT IDENTITY,
   begdate datetime,
   enddate datetime
 )

while(@datenums>0)
begin
begin
insert into {3} values(DATEADD(HOUR,@t,@begin),DATEADD(ms,-3,DATEADD(mm,0,DATEADD(HOUR,@t+1,@begin))))
set @datenums-=1;
end
        SET @t = @t + 1
end

select *from {4} order by id
", tablename, tablename, tablename, tablename, tablename));
            }
           // Both bounds are read from the filter_begdate and filter_enddate entries of the
           // parameter object.
           return builder.Query(new { begdater = p.Get("filter_begdate").Value, enddater = p.Get("filter_enddate").Value });
        }

        /// <summary>
        /// 根据传入的表名获取销售情况
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="tablename"></param>
        /// <param name="months"></param>
        /// <returns></returns>
        public string GetRetailHours(DbReport db, CloudParamEntity param, string tablename, DbArray months)
        {
            // This method reads no settings. The window is whatever slots the months array holds,
            // and each item must have begdate and enddate values, as the rows GetHours returns do.
            var builder = new SqlBuilderEntity(db);

            // #fh collects sale totals and #th collects return totals, one row per slot each.
            // Dropping them first lets the batch run again on a connection where they still exist.
            builder.AppendLine(@"
if object_id('tempdb..#fh') <> 0 drop table #fh;
create table #fh
(
nums int,
fcalcprice decimal(18,2),
begdate datetime,
enddate datetime,
set_date varchar(10),
j_cost decimal(18, 2),
x_price decimal(18, 2)
)



if object_id('tempdb..#th')<>0 drop table #th;
create table #th
(
thnums int,
thfcalcprice decimal(18,2),
begdate datetime,
enddate datetime,
set_date varchar(10),
thj_cost decimal(18,2),
thx_price decimal(18,2)
)
");
            // One pair of inserts is added per slot, so the batch grows with the number of hours.
            // The slot times are written into the SQL as text using DateTime's default string
            // form, and SQL Server has to be able to parse that form.
            foreach (DbObject item in months)
            {
                // An aggregate without GROUP BY always returns one row. Hours with no sales
                // therefore still get a row, with NULL sums.
                builder.AppendLine(string.Format(
@"
insert into #fh (nums,fcalcprice,begdate,enddate,set_date,j_cost,x_price)
select  sum(nums)nums,sum(fcalcprice)fcalcprice ,('{0}'),('{1}'), min(CONVERT(varchar(10),r.set_date,120))set_date,sum(j_cost)j_cost,sum(x_price)x_price 
FROM dbo.u_retail r (NOLOCK)
INNER JOIN dbo.u_retailsub rsub (NOLOCK) ON r.id = rsub.code 
where r.set_date between ('{2}') and ('{3}') and sure>0 and rsub.nums>0 and r.depot_id = @depot_id

insert into #th (thnums,thfcalcprice,begdate,enddate,set_date,thj_cost,thx_price)
 select  sum(nums)thnums ,sum(fcalcprice)thfcalcprice ,('{4}')begdate,('{5}') enddate, min(CONVERT(varchar(10),r.set_date,120))set_date,sum(j_cost)thj_cost,sum(x_price)thx_price 
FROM dbo.u_retail r (NOLOCK)
INNER JOIN dbo.u_retailsub rsub (NOLOCK) ON r.id = rsub.code 
where r.set_date between ('{6}') and ('{7}') and sure>0 and rsub.nums<0 and r.depot_id = @depot_id
", item.GetDateTime("begdate"), item.GetDateTime("enddate"), item.GetDateTime("begdate"), item.GetDateTime("enddate"), item.GetDateTime("begdate"), item.GetDateTime("enddate"), item.GetDateTime("begdate"), item.GetDateTime("enddate")
                                ));
            }
            // The full outer join keeps hours that have only returns, and set_date falls back to
            // the return side in that case. The WHERE clause drops hours where both sides are NULL
            // or zero.
            builder.AppendLine("select ROW_NUMBER()over(order by a.set_date ) xuhao,a.nums,a.fcalcprice,a.begdate,a.enddate,case when a.set_date is null then b.set_date else a.set_date end set_date ,b.thnums,b.thfcalcprice,b.thj_cost,b.thx_price INTO @@temptable FROM #fh a full outer join #th b on a.begdate=b.begdate where (nums<>0 or thnums<>0)");
            // Only @depot_id is bound, since the slot times are already text in the SQL. Example:
            // an hour with sale lines of 1 and 3 pieces and one return of -1 gives nums 4 in #fh
            // and thnums -1 in #th, and the row is kept. An hour with neither gives NULL on both
            // sides and is dropped.
            builder.Execute(new { depot_id = param.Depot_Id });
            // Returns the name of the per-hour table. Its rows hold xuhao, the sale totals, the
            // slot bounds, set_date and the return totals.
            return builder.TableName;
        }

        /// <summary>
        /// 临时零售表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="filter_begdate"></param>
        /// <param name="filter_enddate"></param>
        /// <param name="filter_styleid"></param>
        /// <returns></returns>
        public string GetRetailSuByEmp(DbReport db, string user_id, string filter_begdate,
            string filter_enddate, string filter_styleid, string filter_style_name, CloudParamEntity param)
        {
            // The same user_id string is used as the depot id for the settings lookup and, through
            // @user_id, as the shop filter.
            var builder = new SqlBuilderEntity(db);

            // In this method P1021 can shorten only the posting-date window, since both branches
            // filter on r.sure_date.
            DbObject parms = JsonHelper.JsonToDbObject(Getparms(db, user_id).GetString("paramjson"));

            //加班时间配置
            if (parms.GetInt32("P1021") > 0 && param.UserType == EnumUserType.b0069)
            {
                // In this branch, the dates and user id are written into the SQL as quoted
                // literals through SqlLiteral, with the same later-of-two start rule as
                // GetRetailSub.
                builder.Sql.AppendLine(string.Format(@"DECLARE @filter_begdate DATETIME;
                                        SET @filter_begdate = case when DATEDIFF(day, '{0}' ,DATEADD(DAY,-{1},'{2}'))<0 then '{3}' else  DATEADD(DAY,-{4},'{5}') end
                                        DECLARE @filter_enddate DATETIME;
                                        SET @filter_enddate = '{6}'
                                        DECLARE @user_id VARCHAR(50);
                                        SET @user_id = '{7}'

                                        DECLARE @all_money DECIMAL; 
                                        
                                        SELECT  @all_money = SUM(ISNULL(rsub.s_price, 0) * ISNULL(rsub.nums, 0)
                                                                    * ISNULL(rsub.discount, 0))
                                        FROM    dbo.u_retail r (NOLOCK)
                                                INNER JOIN dbo.u_retailsub rsub (NOLOCK) ON r.id = rsub.code
                                                INNER JOIN dbo.b_clothing clt (NOLOCK) ON rsub.clothing_id = clt.id
                                                INNER JOIN dbo.b_style s (NOLOCK) ON clt.style_id = s.id
                                        WHERE   r.sure > 0
                                                AND r.depot_id = @user_id AND r.sure_date >= @filter_begdate
                             AND r.sure_date <= @filter_enddate ", SqlLiteral(filter_begdate), (parms.GetInt32("P1021") + 1), SqlLiteral(filter_enddate),
                             SqlLiteral(filter_begdate), (parms.GetInt32("P1021") + 1), SqlLiteral(filter_enddate), SqlLiteral(filter_enddate), SqlLiteral(user_id)));


                // These lines are appended right after the @all_money query, so they narrow that
                // sum to the chosen styles.
                if (!string.IsNullOrEmpty(filter_styleid))
                {
                    // AppendLine puts each condition on its own line. No statement ends between
                    // them, so they still extend the @all_money WHERE clause.
                    builder.Sql.AppendLine(" AND s.styleid like '%' + @styleid + '%' ");
                }

                // Name filter on the total; it must stay paired with the matching condition on the
                // detail rows.
                if (!string.IsNullOrEmpty(filter_style_name))
                {
                    builder.Sql.AppendLine(" AND s.s_name like '%' + @s_name + '%' ");
                }
// #temp is rebuilt here with the shop's receipt staff, the same as in GetRetailSub.
builder.Sql.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT b.code,c.code AS empcode,c.name AS empname 
INTO #temp
FROM u_retail a (NOLOCK) 
INNER JOIN u_retailemp b (NOLOCK) ON a.id = b.code
LEFT JOIN b_employe c (NOLOCK) ON c.id = b.emp_id
WHERE a.depot_id = @user_id");
// empcode and empname come from the single employee on each line, so each line gives one row and
// one name.
builder.Sql.AppendLine(@"
SELECT  ROW_NUMBER() OVER (ORDER BY d.depotid,r.sure_date,s.styleid,c.colorid,sz.showorder,sz.sizeid) AS xuhao,
        d.depotid ,--店铺编号
        r.code ,--单号
        CAST(r.set_date AS DATE) set_date ,--销售日期
        r.sure_date ,--登账时间
        s.st_year,  --款式年份
        s.st_month,--款式季节
        s.st_type,--款式种类
        s.st_sex,--款式性别
        s.st_pitch,--款式定位
        s.st_xl,--款式小类
        s.st_dl,--款式大类
        s.st_patern ,--款式风格
        sup.s_name as supplier_s_name, --款式供应商
        clo.clothingid ,--货号
        s.styleid ,--款式编号
        s.s_name ,--款式名称
        c.colorid ,--颜色编号
        c.colorname ,--颜色名称
        sz.sizeid ,--尺码编号
        rsub.discount ,--折扣
        rsub.nums ,--销售数量
        rsub.x_price ,--款式单价
        rsub.s_price ,--销售单价
        ISNULL(rsub.s_price, 0) * ISNULL(rsub.nums, 0) s_money ,--销售金额
        ( CASE WHEN rsub.s_price = 0 THEN 0 ELSE 
        CAST(( ISNULL(rsub.fcalcprice, 0) / ISNULL(rsub.s_price, 1) ) AS NUMERIC(18,6)) END) sxzk ,--实销折扣
        rsub.fcalcprice ,--实销单价
        rsub.fcalcsums ,--实销金额
        rsub.sc_price,--开票单价
        rsub.sc_sums,--开票金额
        sp.code as salespro_code,--促销编号
        sp.sales_name as salespro_name,--促销名称
        sp.comment as salespro_desc,--促销方案描述
        ( CASE WHEN @all_money = 0 THEN 0
                ELSE CAST(ISNULL(rsub.s_price, 0) * ISNULL(rsub.nums, 0)
                    / @all_money * 100 AS NUMERIC(18, 2))
            END ) djzb ,--占总销售百分比
        ( ISNULL(rsub.x_price, 0) - ISNULL(rsub.s_price, 0) )
        * ISNULL(rsub.nums, 0) zk_money ,--折扣金额
        0 back,
		emp.code AS empcode,
        emp.name AS empname
INTO @@temptable
FROM    dbo.u_retail r (NOLOCK)
        INNER JOIN dbo.u_retailsub rsub (NOLOCK) ON r.id = rsub.code
        LEFT JOIN u_retailsalespro rp on r.id=rp.code
        LEFT JOIN u_salespro sp on rp.salespro_id=sp.id
        LEFT JOIN b_employe emp on emp.id = rsub.emp_id
        LEFT OUTER JOIN dbo.b_depot d (NOLOCK) ON r.depot_id = d.id
        LEFT OUTER JOIN dbo.b_clothing clo (NOLOCK) ON rsub.clothing_id = clo.id
        LEFT OUTER JOIN dbo.b_style s (NOLOCK) ON clo.style_id = s.id
        LEFT OUTER JOIN dbo.b_color c (NOLOCK) ON clo.color_id = c.id
        LEFT OUTER JOIN dbo.b_size sz (NOLOCK) ON clo.size_id = sz.id
        left OUTER JOIN dbo.b_supplier sup (NOLOCK) ON s.supplier_id = sup.id
WHERE   r.sure > 0 
AND r.sure_date >= @filter_begdate
AND r.sure_date <= @filter_enddate
AND r.depot_id = @user_id");
                // Style filters for the detail rows. They repeat those on the total, so djzb
                // divides by the same selection.
                if (!string.IsNullOrEmpty(filter_styleid))
                {
                    builder.Sql.AppendLine(" AND s.styleid like '%' + @styleid + '%' ");
                }

                if (!string.IsNullOrEmpty(filter_style_name))
                {
                    builder.Sql.AppendLine(" AND s.s_name like '%' + @s_name + '%' ");
                }
                // ORDER BY goes last, after any style condition, and closes the SELECT INTO.
                builder.Sql.AppendLine("ORDER BY r.code ");
            }
            else
            {
                // In this branch, @filter_begdate, @filter_enddate and @user_id come from the
                // parameters bound at execution, not from declared variables.
                builder.Sql.AppendLine(@"
DECLARE @all_money DECIMAL; 
                                        
SELECT  @all_money = SUM(ISNULL(rsub.s_price, 0) * ISNULL(rsub.nums, 0)
                            * ISNULL(rsub.discount, 0))
FROM    dbo.u_retail r (NOLOCK)
        INNER JOIN dbo.u_retailsub rsub (NOLOCK) ON r.id = rsub.code
        INNER JOIN dbo.b_clothing clt (NOLOCK) ON rsub.clothing_id = clt.id
        INNER JOIN dbo.b_style s (NOLOCK) ON clt.style_id = s.id
WHERE   r.sure > 0
        AND r.depot_id = @user_id 
AND r.sure_date >= @filter_begdate
AND r.sure_date <= @filter_enddate");

                // Style filters on the total in this branch, again matching the detail filters
                // below.
                if (!string.IsNullOrEmpty(filter_styleid))
                {
                    builder.Sql.AppendLine(" AND s.styleid like '%' + @styleid + '%' ");
                }

                if (!string.IsNullOrEmpty(filter_style_name))
                {
                    builder.Sql.AppendLine(" AND s.s_name like '%' + @s_name + '%' ");
                }
                // Builds the same #temp staff list from u_retailemp for the shop in @user_id, with
                // the same drop-if-exists guard as GetRetailSub.
                builder.Sql.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT b.code,c.code AS empcode,c.name AS empname 
INTO #temp
FROM u_retail a (NOLOCK) 
INNER JOIN u_retailemp b (NOLOCK) ON a.id = b.code
LEFT JOIN b_employe c (NOLOCK) ON c.id = b.emp_id
WHERE a.depot_id = @user_id  ");
// Worked line with x_price 120, s_price 100, fcalcprice 80 and nums 2: s_money = 200, sxzk =
// 80/100 = 0.800000, and zk_money = (120-100)*2 = 40. With @all_money = 800, djzb = 200/800*100 =
// 25.00. A zero s_price gives sxzk 0 instead of a division error, and a zero @all_money gives djzb
// 0.
builder.Sql.AppendLine(@"
SELECT  ROW_NUMBER() OVER (ORDER BY d.depotid,r.sure_date,s.styleid,c.colorid,sz.showorder,sz.sizeid) AS xuhao,
        d.depotid ,--店铺编号
        r.code ,--单号
        CAST(r.set_date AS DATE) set_date ,--销售日期
        r.sure_date ,--登账时间
        s.st_year,  --款式年份
        s.st_month,--款式季节
        s.st_type,--款式种类
        s.st_sex,--款式性别
        s.st_pitch,--款式定位
        s.st_xl,--款式小类
        s.st_dl,--款式大类
        s.st_patern ,--款式风格
        sup.s_name as supplier_s_name, --款式供应商
        clo.clothingid ,--货号
        s.styleid ,--款式编号
        s.s_name ,--款式名称
        c.colorid ,--颜色编号
        c.colorname ,--颜色名称
        sz.sizeid ,--尺码编号
        rsub.discount ,--折扣
        rsub.nums ,--销售数量
        rsub.x_price ,--款式单价
        rsub.s_price ,--销售单价
        ISNULL(rsub.s_price, 0) * ISNULL(rsub.nums, 0) s_money ,--销售金额
        ( CASE WHEN rsub.s_price = 0 THEN 0 ELSE 
        CAST(( ISNULL(rsub.fcalcprice, 0) / ISNULL(rsub.s_price, 1) ) AS NUMERIC(18,6)) END) sxzk ,--实销折扣
        rsub.fcalcprice ,--实销单价
        rsub.fcalcsums ,--实销金额
        rsub.sc_price,--开票单价
        rsub.sc_sums,--开票金额
        sp.code as salespro_code,--促销编号
        sp.sales_name as salespro_name,--促销名称
        sp.comment as salespro_desc,--促销方案描述
        ( CASE WHEN @all_money = 0 THEN 0
                ELSE CAST(ISNULL(rsub.s_price, 0) * ISNULL(rsub.nums, 0)
                    / @all_money * 100 AS NUMERIC(18, 2))
            END ) djzb ,--占总销售百分比
        ( ISNULL(rsub.x_price, 0) - ISNULL(rsub.s_price, 0) )
        * ISNULL(rsub.nums, 0) zk_money ,--折扣金额
        0 back,
		emp.code AS empcode,
        emp.name AS empname
INTO @@temptable
FROM    dbo.u_retail r (NOLOCK)
        INNER JOIN dbo.u_retailsub rsub (NOLOCK) ON r.id = rsub.code
        LEFT JOIN u_retailsalespro rp on r.id=rp.code
        LEFT JOIN u_salespro sp on rp.salespro_id=sp.id
        LEFT JOIN b_employe emp on emp.id = rsub.emp_id
        LEFT OUTER JOIN dbo.b_depot d (NOLOCK) ON r.depot_id = d.id
        LEFT OUTER JOIN dbo.b_clothing clo (NOLOCK) ON rsub.clothing_id = clo.id
        LEFT OUTER JOIN dbo.b_style s (NOLOCK) ON clo.style_id = s.id
        LEFT OUTER JOIN dbo.b_color c (NOLOCK) ON clo.color_id = c.id
        LEFT OUTER JOIN dbo.b_size sz (NOLOCK) ON clo.size_id = sz.id
        left OUTER JOIN dbo.b_supplier sup (NOLOCK) ON s.supplier_id = sup.id
WHERE r.sure > 0 
AND r.sure_date >= @filter_begdate
AND r.sure_date <= @filter_enddate AND r.depot_id = @user_id");
                // Style filters on the detail rows of this branch. They reuse the @styleid and
                // @s_name parameters bound below.
                if (!string.IsNullOrEmpty(filter_styleid))
                {
                    builder.Sql.AppendLine(" AND s.styleid like '%' + @styleid + '%' ");
                }

                if (!string.IsNullOrEmpty(filter_style_name))
                {
                    builder.Sql.AppendLine(" AND s.s_name like '%' + @s_name + '%' ");
                }
                // Appended in every case, because in this method the date bounds are fixed text in
                // the query and no label branch exists to add it.
                builder.Sql.AppendLine("ORDER BY r.code ");
            }
            // The parameter names here must match the variables used in the SQL text:
            // @filter_begdate, @filter_enddate, @user_id, @styleid and @s_name.
            builder.Execute(new { filter_begdate = filter_begdate, filter_enddate = filter_enddate, user_id = user_id ,styleid=filter_styleid,s_name=filter_style_name});
            // Returns the builder's table name, which the SELECT INTO @@temptable above filled.
            return builder.TableName;
        }
    }
}
