/*
 * Builds two stock reports as SQL Server batches and hands each one to a SqlBuilderEntity, which
 * runs it and exposes the table it fills. queryZtStockSubDepotClothingSum lists in-transit lines
 * for one depot and one style, color and size, staging rows in per-user temp tables before adding
 * names and prices. GetJXCTZReport totals stock records per day, depot and style, adding color and
 * size according to a level number, into opening stock, movement columns and closing stock. Both
 * methods call the builder's permission methods before adding their SQL, and both return something
 * built from the builder's TableName.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System;
using System.Linq;
using System.Data;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcMoneyReport
    {
        public string queryZtStockSubDepotClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // The batch runs in order. It drops leftover #main and #temp tables with the same
            // suffix and copies the matching transport lines into #main. It then copies into #temp
            // only lines whose formtype is 4, 6, 8 or 10, each joined to its own header table for
            // code, depots, confirmer and comment; lines of any other formtype go no further than
            // #main. The final select uses inner joins, so a row with a missing style, depot,
            // color, size, brand or formtype lookup is left out. Rows with zero or null nums are
            // filtered, and amounts are nums times price, e.g. 3 at 12.5 gives 37.5.
            string sql = @"
IF OBJECT_ID('tempdb.dbo.#main{0}')<>0 DROP TABLE #main{0};
IF OBJECT_ID('tempdb.dbo.#temp{0}')<>0 DROP TABLE #temp{0};
CREATE TABLE #temp{0}
(
  formtype int,
  code VARCHAR(50),
  selltype VARCHAR(50),
  setdepot_id VARCHAR(50),
  depot_id VARCHAR(50),
  style_id VARCHAR(50),
  color_id VARCHAR(50),
  size_id VARCHAR(50),
  nums INT,
  j_price NUMERIC(18,6),
  x_price NUMERIC(18,6),
  discount NUMERIC(18,6),
  s_price NUMERIC(18,6),
  sure_name VARCHAR(50),
  sure_date DATETIME,
  comment VARCHAR(200),
)

SELECT a.formtype,a.bill_id,b.style_id,b.color_id,b.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price
INTO #main{0}
FROM dbo.view_stock_transport a
INNER JOIN dbo.b_clothing b (NOLOCK) ON a.clothing_id= b.id 
WHERE a.sure_date <=@filter_enddate AND (a.get_sure= 0 OR a.getsure_date >@filter_enddate) AND a.depot_id=@filter_depot AND b.style_id=@filter_style AND b.color_id=@filter_color AND b.size_id=@filter_size

INSERT INTO #temp{0}(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main{0} a
INNER JOIN dbo.u_sell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=4

INSERT INTO #temp{0}(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main{0} a
INNER JOIN dbo.u_move b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=6

INSERT INTO #temp{0}(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main{0} a
INNER JOIN dbo.u_msell b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=8

INSERT INTO #temp{0}(formtype,code,selltype,setdepot_id,depot_id,style_id,color_id,size_id,nums,j_price,x_price,discount,s_price,sure_name,sure_date,comment)
SELECT a.formtype,b.code,b.selltype,b.setdepot_id,b.depot_id,a.style_id,a.color_id,a.size_id,a.nums,a.j_price,a.x_price,a.discount,a.s_price,b.sure_name,sure_date,comment
FROM #main{0} a
INNER JOIN dbo.u_outindentset b (NOLOCK) ON a.bill_id=b.id
WHERE a.formtype=10

SELECT 
    h.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型
    d.depotid setdepotid,--发货地编号
    d.s_name as setdepot_name,--发货地名称
    c.depotid,--收货地编号
    c.s_name as depot_name,--收货地名称
    b.styleid,--款式编号
    b.s_name as style_name,--款式名称
    e.colorname as color_name,--颜色
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    a.sure_name,--登帐人
    a.sure_date,--登帐日期
    a.comment,--单据备注
    f.showorder as size_order,
    g.[name] AS brand_name ,
    b.[st_year] ,
    b.[st_month] ,
    b.[st_dl] ,
    b.[st_xl] ,
    b.[st_cloth] ,
    b.[st_xz] ,
    b.[st_type] ,
    b.[st_sex] ,
    b.[st_pitch] ,
    b.[st_patern] ,
    b.[st_bd] ,
    b.[st_selltype] ,
    b.[st_form] ,
    b.[st_stylist] ,
    b.[st_price] ,
    b.[unit],
    b.[comment] AS style_comment
into @@temptable
FROM #temp{0} a
INNER JOIN dbo.b_style b (NOLOCK) ON a.style_id=b.id
INNER JOIN dbo.b_depot c (NOLOCK) ON a.depot_id=c.id
INNER JOIN dbo.b_depot d (NOLOCK) ON a.setdepot_id=d.id
INNER JOIN dbo.b_color e (NOLOCK) ON a.color_id=e.id
INNER JOIN dbo.b_size f (NOLOCK) ON a.size_id=f.id
INNER JOIN dbo.b_looksub g (NOLOCK) ON b.brand_id=g.id
INNER JOIN view_formtype h (NOLOCK) ON h.formtype = a.formtype
where isnull(a.nums,0)!=0";
            // Keeps only the letters and digits of the user id, so the text that string.Format
            // splices into the SQL can hold no quote, space or bracket; for example "ab-1 2"
            // becomes "ab12". A null id yields an empty suffix and plain #main and #temp names.
            string userId = new string((Convert.ToString(p.UserId) ?? "").Where(char.IsLetterOrDigit).ToArray());
            SqlBuilderEntity query = new SqlBuilderEntity(db);
            // Depot permission is applied to the builder first, and the report SQL is appended
            // after it.
            query.AddPowerDepot(p);
            // string.Format replaces every {0} with the suffix; because the whole text passes
            // through Format, any literal brace added to the SQL must be written doubled or Format
            // throws.
            query.AppendLine(string.Format(sql, userId));
            // The SQL reads @filter_enddate, @filter_depot, @filter_style, @filter_color and
            // @filter_size, so the where object passed here is what has to carry those five
            // values.
            query.Execute(where);
            // Returns a FROM fragment with alias tb rather than a bare table name, so the caller
            // puts its own column list in front, as in "select tb.* " followed by this string.
            return "from " + query.TableName + " as tb";
        }

        /// <summary>
        /// type picks the detail level: 1 groups by style only, 2 adds color, and 3 or more adds
        /// size; values below 2 behave like 1. Opening stock sums signed quantities (io_type ×
        /// nums) confirmed before the begin date. Movement columns sum unsigned quantities from the
        /// begin date on, split by formtype, and closing stock is the signed total up to the end
        /// date. Rows are bucketed by the calendar day of cr_date, while the before/after split
        /// uses sure_date.
        /// </summary>
        public string GetJXCTZReport(DbReport db, CloudParamEntity param,string depotid, int type)
        {
            SqlBuilderEntity query = new SqlBuilderEntity(db);
            // The SQL reads #dpt and #sty without creating them, so they must already exist when
            // the batch runs; the style and depot permission calls are made on the builder before
            // the text is appended.
            query.AddPowerStyle(param);
            query.AddPowerDepot(param);
            // Arguments 0–13 come in pairs: each color piece is added when type > 1 and each size
            // piece when type > 2. The pairs go into the select and group list of sub, the outer
            // column list, the FROM list, the join conditions and the ORDER BY tail. For type 2,
            // sub gains b.color_id, the output gains colorid and color_name, b_color d is joined
            // on a.color_id = d.id, and rows sort by color after style. SUM over a CASE without
            // ELSE yields NULL when nothing matches, which ISNULL turns into 0; zt_nums is always
            // NULL, so it always shows 0. Dates are not zero-padded, so month 3 and day 5 print as
            // -3-5.
            query.Append(string.Format(@"
                            WITH
                              sub
                            AS (
                              SELECT
                                b.style_id
                              {0}
                              {1}
                              , DatePart ( YEAR, a.cr_date ) year
                              , DatePart ( MONTH, a.cr_date ) month
                              , DatePart ( DAY, a.cr_date ) day
                              , a.depot_id
                              , SUM ( CASE
                                        WHEN a.sure_date < @filter_js_begdate THEN a.io_type * isnull ( a.nums, 0 )
                                      END
                                ) AS qc_kc
                              , SUM ( CASE
                                        WHEN a.formtype = 1
                                             AND a.sure_date >= @filter_js_begdate THEN isnull ( a.nums, 0 )
                                      END
                                ) AS rk_nums
                              , SUM ( CASE
                                        WHEN a.formtype IN ( 7, 9 )
                                             AND a.sure_date >= @filter_js_begdate THEN isnull ( a.nums, 0 )
                                      END
                                ) AS move_sh_nums
                              , SUM ( CASE
                                        WHEN a.formtype IN ( 5 )
                                             AND a.sure_date >= @filter_js_begdate THEN isnull ( a.nums, 0 )
                                      END
                                ) AS sell_sh_nums
                              , SUM ( CASE
                                        WHEN a.formtype IN ( 11 )
                                             AND a.sure_date >= @filter_js_begdate THEN isnull ( a.nums, 0 )
                                      END
                                ) AS outindent_sh_nums
                              , SUM ( CASE
                                        WHEN a.formtype IN ( 6, 8 )
                                             AND a.sure_date >= @filter_js_begdate THEN isnull ( a.nums, 0 )
                                      END
                                ) AS move_fh_nums
                              , SUM ( CASE
                                        WHEN a.formtype IN ( 4 )
                                             AND a.sure_date >= @filter_js_begdate THEN isnull ( a.nums, 0 )
                                      END
                                ) AS sell_fh_nums
                              , SUM ( CASE
                                        WHEN a.formtype IN ( 10 )
                                             AND a.sure_date >= @filter_js_begdate THEN isnull ( a.nums, 0 )
                                      END
                                ) AS outindent_fh_nums
                              , SUM ( CASE
                                        WHEN a.formtype IN ( 12 )
                                             AND a.sure_date >= @filter_js_begdate THEN isnull ( a.nums, 0 )
                                      END
                                ) AS retail_nums
                              , SUM ( CASE
                                        WHEN a.formtype IN ( 2 )
                                             AND a.sure_date >= @filter_js_begdate THEN isnull ( a.nums, 0 )
                                      END
                                ) AS outdepot_nums
                              , SUM ( CASE
                                        WHEN a.formtype IN ( 13 )
                                             AND a.sure_date >= @filter_js_begdate THEN isnull ( a.nums, 0 )
                                      END
                                ) AS inventory_nums
                              , CAST(NULL AS int) AS zt_nums
                              , SUM ( a.io_type * a.nums ) AS qm_kc
                              FROM
                                dbo.view_stock_records a
                              , dbo.b_clothing b (NOLOCK)
                              WHERE
                                a.byjxc = 1
                                AND a.clothing_id = b.id
                                AND a.sure_date <= @filter_enddate
                                AND EXISTS ( SELECT 1 FROM #dpt t1 WHERE a.depot_id = t1.id )
                                AND EXISTS ( SELECT 1 FROM #sty t2 WHERE b.style_id = t2.id )
                              GROUP BY
                                b.style_id
                              {2}
                              {3}
                              , DatePart ( YEAR, a.cr_date )
                              , DatePart ( MONTH, a.cr_date )
                              , DatePart ( DAY, a.cr_date )
                              , a.depot_id
                            )
                            SELECT
                              ROW_NUMBER () OVER (ORDER BY a.year,a.month,a.day,depot.depotid,c.styleid) AS xuhao
                            , convert ( varchar(4), a.year ) + '-' + convert ( varchar(2), a.month ) + '-' + convert ( varchar(2), a.day ) date
                            , depot.depotid depot_code
                            , depot.s_name depot_name
                            , c.styleid
                            , c.s_name AS style_name
                            {4}
                            {5}
                            {6}
                            {7}
                            , ISNULL ( a.qc_kc, 0 ) qc_kc
                            , ISNULL ( a.rk_nums, 0 ) rk_nums
                            , ISNULL ( a.move_sh_nums, 0 ) move_sh_nums
                            , ISNULL ( a.sell_sh_nums, 0 ) sell_sh_nums
                            , ISNULL ( a.outindent_sh_nums, 0 ) outindent_sh_nums
                            , ISNULL ( a.move_fh_nums, 0 ) move_fh_nums
                            , ISNULL ( a.sell_fh_nums, 0 ) sell_fh_nums
                            , ISNULL ( a.outindent_fh_nums, 0 ) outindent_fh_nums
                            , ISNULL ( a.retail_nums, 0 ) retail_nums
                            , ISNULL ( a.outdepot_nums, 0 ) outdepot_nums
                            , ISNULL ( a.inventory_nums, 0 ) inventory_nums
                            , ISNULL ( a.zt_nums, 0 ) zt_nums
                            , ISNULL ( a.qm_kc, 0 ) qm_kc
                            INTO @@temptable
                            FROM
                              sub a
                            , dbo.b_style c (NOLOCK)
                            , b_depot depot (NOLOCK)
                            {8}
                            {9}
                            WHERE
                              a.style_id = c.id
                              AND depot.id = a.depot_id
                              {10}
                              {11}
                            ORDER BY a.year,a.month,a.day,depot.depotid,c.styleid  
                            {12}
                            {13}
                            ;",
                            type>1?", b.color_id":"",
                            type>2?", b.size_id":"",
                            type>1?", b.color_id":"",
                            type>2?", b.size_id":"",
                            type>1?", d.colorid":"",
                            type>1?", d.colorname AS color_name" : "",
                            type > 2 ? ", e.sizeid" : "",
                            type > 2 ? ", e.sizename" : "",
                            type>1?", b_color d": "",
                            type > 2 ? ", b_size e" : "",
                            type > 1 ? " AND a.color_id = d.id" : "",
                            type > 2 ? " AND a.size_id = e.id" : "",
                            type > 1 ? ", a.color_id" : "",
                            type > 2 ? ", a.size_id" : ""
                            ));
            // Binds two parameters: the end date, and the begin date read from the filter_begdate
            // entry but bound under the name filter_js_begdate that the SQL uses. A record
            // confirmed exactly on the begin date counts as movement, not opening stock.
            query.Execute(new { filter_enddate = param.Get("filter_enddate").Value, filter_js_begdate = param.Get("filter_begdate").Value });
            // Unlike the first method, this returns the bare table name rather than a FROM
            // fragment.
            return query.TableName;
        }
    }
}
