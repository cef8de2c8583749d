/*
 * Builds and runs SQL batches that list the individual stock-in lines behind one cell of an
 * incoming-goods summary. Each method narrows those lines to a different mix of style, colour,
 * size, store, merchant, province, season or year. Every method takes the same steps: create a
 * SqlBuilderEntity on the report database, add access setup (AddPowerDepot, AddPowerStyle or
 * both), append a CTE over formtype 1 records joined to b_clothing, then append a select that
 * joins bill, style, depot, supplier, size and colour data INTO the builder's table. Execute runs
 * the batch with the caller's where object. The method then returns a FROM clause over
 * sql.TableName aliased tb, so the caller can query the stored rows.
 */
using System;
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 进出明细表 查询数据库层
    /// </summary>
    public partial class DAJxcReport
    {
        /// <summary>
        /// 款式配色汇总
        /// </summary>
        public string queryIndepotSubStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // The builder is bound to the report database passed in and collects the setup call
            // and the SQL text appended below until Execute is called.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Called before any text so that the #dpt table read by the non-franchised branch
            // exists when the batch runs; for a franchised user the batch filters on one depot id
            // and does not read #dpt.
            sql.AddPowerDepot(p);
            // The CTE keeps only formtype 1 records and pairs each with its b_clothing row to get
            // style, colour and size ids. The comma join with a.clothing_id=b.id acts as an inner
            // join, so a record whose clothing row is missing is dropped. Amounts are quantity
            // times price: 3 pieces at j_price 99.5 give jpsums 298.5.
            sql.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 1 AND a.clothing_id=b.id");

            //如果是专卖店，则过滤店铺
            if (p.UserType == EnumUserType.Franchised)
            {
                // Depot_Id + "" turns a null id into an empty string, and Replace doubles each
                // single quote so the value stays inside the SQL literal; an id ab'c becomes
                // 'ab''c'. A franchised user thus sees only records from their own depot.
                sql.AppendLine("and a.depot_id='" + (p.Depot_Id + "").Replace("'", "''") + "'");
            }
            else
            { 
                // Other user types see records from any depot listed in #dpt; if #dpt holds no
                // rows, the exists test fails for every record and the result is empty.
                sql.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)"); 
            }
            // Rows must match the requested style and colour and fall in the date range. Between
            // includes both ends, so a record dated exactly @filter_enddate counts; but if that
            // value is a midnight datetime and sure_date carries a time, later entries that day
            // fall outside. The outer select needs a match in every inner-joined table, brand
            // included, while a missing view_formtype row only leaves formname null. The last
            // where drops lines whose quantity is zero or null.
            sql.AppendLine(@"AND b.style_id=@filter_style AND b.color_id=@filter_color
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // No @ parameter receives a value in this method. Execute is the only call given the
            // caller's where object, so the values the text expects must reach the batch through
            // it or the builder.
            sql.Execute(where);
            // The rows themselves are not returned. The caller gets a FROM clause over the
            // builder's table aliased tb and must put its own select list in front, e.g. "select
            // tb.nums " + result.
            return "FROM " + sql.TableName +" as tb";
        }

        /// <summary>
        /// 货号配色汇总
        /// </summary>
        public string queryIndepotSubClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Built the same way as the style-colour detail above; only the size condition in the
            // CTE differs.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Depot access is set up before the text because the non-franchised branch reads #dpt.
            sql.AddPowerDepot(p);
            // Same CTE head as the style-colour detail: formtype 1 records paired with their
            // clothing row, with per-line amounts precomputed.
            sql.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 1 AND a.clothing_id=b.id");

            //如果是专卖店，则过滤店铺
            if (p.UserType == EnumUserType.Franchised)
            {
                // Same quoting as the style-colour detail: a null Depot_Id becomes '' and quotes
                // are doubled, so a franchised user is held to one depot.
                sql.AppendLine("and a.depot_id='" + (p.Depot_Id + "").Replace("'", "''") + "'");
            }
            else
            { 
                // Non-franchised users are limited to the depots present in #dpt.
                sql.AppendLine("and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)"); 
            }
            // Adds b.size_id=@filter_size to the style and colour match, so the rows narrow to one
            // SKU. A null @filter_size matches nothing, since an equality with null is never true.
            sql.AppendLine(@"AND b.style_id=@filter_style AND b.color_id=@filter_color AND b.size_id=@filter_size
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Runs the batch so the detail rows land in the builder's table before the FROM clause
            // is handed back.
            sql.Execute(where);
            // The returned clause names the filled table; callers select from it with alias tb.
            return "FROM " + sql.TableName +" as tb";
        }

        /// <summary>
        /// (专卖店)款式汇总
        /// </summary>
        public string queryIndepotSubDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            // There is no user-type branch here. The store comes from @filter_depot inside the
            // CTE, and only style and dates narrow the rest, so every colour and size of the style
            // received at that depot is listed.
            sql.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 1 AND a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style AND a.sure_date between @filter_begdate AND @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Parameter values, including @filter_depot, must reach the batch through the where
            // object or the builder, as nothing here binds them.
            sql.Execute(where);
            // The same FROM clause form as the other variants, so one caller can query any of
            // them.
            return "FROM " + sql.TableName +" as tb";
        }

        /// <summary>
        /// (专卖店)款式配色汇总
        /// </summary>
        public string queryIndepotSubDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            // Same as the depot style detail plus b.color_id=@filter_color; sizes stay open, so
            // each size of that colour shows up as its own rows.
            sql.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 1 AND a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style AND b.color_id=@filter_color
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Runs the depot-style-colour batch with the caller's where.
            sql.Execute(where);
            // Callers query the stored rows through alias tb.
            return "FROM " + sql.TableName +" as tb";
        }

        /// <summary>
        /// (专卖店)SKU汇总
        /// </summary>
        public string queryIndepotSubDepotClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            // Depot, style, colour and size are all fixed, so the rows are the stock-in lines of a
            // single SKU at one depot within the dates.
            sql.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 1 AND a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style AND b.color_id=@filter_color AND b.size_id=@filter_size
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Executes the single-SKU batch; the four filter parameters and both dates must all
            // carry values for any row to match.
            sql.Execute(where);
            // Returns the FROM clause over the filled table.
            return "FROM " + sql.TableName +" as tb";
        }

        /// <summary>
        /// (加盟商)SKU汇总
        /// </summary>
        public string queryIndepotSubMerchantClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            // Stores are chosen by merchant: the CTE joins b_depot as c and keeps records whose
            // depot has merchant_id=@filter_merchant. Inside the CTE c is the depot table,
            // unrelated to the outer c, which is b_style. The LEFT JOINs act as inner joins,
            // because the where compares columns of b and c, and a missing row gives null, which
            // never equals a parameter.
            sql.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a 
    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id
    LEFT JOIN b_depot c (NOLOCK) on a.depot_id=c.id
    where a.formtype = 1 AND c.merchant_id=@filter_merchant 
    AND b.style_id=@filter_style AND b.color_id=@filter_color AND b.size_id=@filter_size
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Runs the merchant batch; records of all of that merchant's depots within the dates
            // go into the table.
            sql.Execute(where);
            // Returns the FROM clause over the filled table.
            return "FROM " + sql.TableName +" as tb";
        }

        /// <summary>
        /// (省代分)SKU汇总
        /// </summary>
        public string queryIndepotSubProvinceClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AddPowerDepot(p);
            // Stores are chosen by province: a record passes when its depot's st_province equals
            // @filter_province. As in the merchant variant, c is b_depot only inside the CTE, and
            // the where turns the left joins into inner ones.
            sql.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a 
    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id
    LEFT JOIN b_depot c (NOLOCK) ON a.depot_id=c.id
    where a.formtype = 1 AND c.st_province=@filter_province
    AND b.style_id=@filter_style AND b.color_id=@filter_color AND b.size_id=@filter_size
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order,
    h.[name] AS brand_name ,
    c.[st_year] ,
    c.[st_month] ,
    c.[st_dl] ,
    c.[st_xl] ,
    c.[st_cloth] ,
    c.[st_xz] ,
    c.[st_type] ,
    c.[st_sex] ,
    c.[st_pitch] ,
    c.[st_patern] ,
    c.[st_bd] ,
    c.[st_selltype] ,
    c.[st_form] ,
    c.[st_stylist] ,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
INTO @@temptable
FROM sub a
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Runs the province batch with the caller's where.
            sql.Execute(where);
            // Returns the FROM clause over the filled table.
            return "FROM " + sql.TableName +" as tb";
        }

        /// <summary>
        /// (专卖店)季度汇总
        /// </summary>
        public string queryIndepotSubDepotSeasonSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Only style access is set up here; the depot is fixed by @filter_depot, and the #sty
            // table read by the CTE must exist before Execute.
            sql.AddPowerStyle(p);
            // The CTE joins b_style as c so the season filter can use the style's st_month, and a
            // record passes only if its style is in #sty. This variant selects no brand or style
            // attributes, yet the inner join to b_looksub stays, so styles without a matching
            // brand row are still dropped.
            sql.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK),b_style c(NOLOCK)
    where a.formtype = 1 AND a.clothing_id=b.id and c.id=b.style_id
    AND exists(select 1 from #sty t1 where b.style_id=t1.id)
    AND a.depot_id=@filter_depot and st_month=@filter_season
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order
into @@temptable
from sub a
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Runs the season batch; @filter_depot, @filter_season and both dates must carry
            // values through the where object or the builder.
            sql.Execute(where);
            // The lowercase from makes no difference to SQL Server; callers use the string as with
            // the other variants.
            return "from " + sql.TableName +" as tb";
        }

        /// <summary>
        /// (专卖店)年份汇总
        /// </summary>
        public string queryIndepotSubDepotYearSum(DbReport db, object where, CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // Style access comes first, then depot access; the CTE reads both #sty and #dpt, so
            // both setup calls must precede Execute.
            sql.AddPowerStyle(p);
            // The year summary counts only the depots in #dpt, filled the same way, so the detail
            // keeps to the same depots.
            if (p.UserType == EnumUserType.DepotLogin)
            {
                // Only depot-login users take this path; every other user type, franchised
                // included, goes through AddPowerDepot.
                sql.AddDptUserDepot(p);
            }
            else
            {
                // For all remaining user types #dpt comes from the same depot-access setup the
                // other variants use.
                sql.AddPowerDepot(p);
            }
            // The filters use @st_dl and @st_year, not the @filter_ names used elsewhere. The
            // caller has to supply parameters with exactly these names. This version has no store
            // filter, so stores are limited only by the depots in #dpt, the style access in #sty
            // and the caller's where.
            sql.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK),b_style c(NOLOCK)
    where a.formtype = 1 AND a.clothing_id=b.id and c.id=b.style_id
    AND exists(select 1 from #sty t1 where b.style_id=t1.id)
    AND exists(select 1 from #dpt t2 where a.depot_id=t2.id)
    AND c.st_dl=@st_dl and c.st_year=@st_year
    AND a.sure_date between @filter_begdate AND @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    t1.supplierid,--供应商编号
    t1.s_name as supplier_name,--供应商名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
    g.colorid , --颜色编号
    f.sizeid,--款式尺码
    a.nums,--数量
    a.j_price,--原价
    a.nums*a.j_price as jpsums,--原价金额
    a.x_price,--现价
    a.nums*a.x_price as xpsums,--现价金额
    a.discount,--折扣
    a.s_price,--结算价
    a.nums*a.s_price as spsums,--结算金额
    b.sure_name,--登帐人
    b.sure_date,--登帐日期
    b.comment,--单据备注
    f.showorder as size_order
into @@temptable
from sub a
inner join u_indepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Runs the year batch; @st_dl, @st_year and both dates must carry values, or no row
            // passes the CTE.
            sql.Execute(where);
            // Returns the FROM clause over the filled table, in the same form as the season
            // variant.
            return "from " + sql.TableName +" as tb";
        }
    }
}
