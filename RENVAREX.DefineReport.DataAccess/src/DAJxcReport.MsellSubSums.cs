/*
 * Builds six transfer report queries. Each one merges stock records of form type 6, joined to
 * u_move, with records of form type 8, joined to u_msell. Every method runs the same steps in the
 * same order: create a SqlBuilderEntity on the DbReport, call AddPowerDepot with the parameters,
 * append a two-CTE statement that unions both sources into #table4, then append a SELECT that adds
 * depot, style, colour, size and brand lookups into @@temptable. It then calls Execute with the
 * where object and returns a FROM fragment over s.TableName. The methods differ mainly in how the
 * type-6 branch is narrowed (user scope, @filter_depot, depot merchant or depot province) and in
 * whether colour and size filters apply. In all six, the type-8 branch is scoped by user type.
 */
using System;
using Cloud.Public.Entity;
using Cloud.Public;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcReport
    {
        #region 特殊连接发货单
        /// <summary>
        /// 连锁进销调出明细
        /// </summary>
        public string queryMsellSubClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Detail for one style, colour and size. Unlike the other methods, both the type-6 and
            // the type-8 branch take their depot scope from the user type rather than from a
            // filter parameter.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // AddPowerDepot is called before any query text is appended, so whatever it
            // contributes to the builder comes ahead of the WITH statement; keep that order when
            // editing.
            s.AddPowerDepot(p);

            // Each CTE derives three amounts as nums times a price: for nums 3 and j_price 50,
            // jpsums is 150, and xpsums and spsums follow the same rule with x_price and s_price.
            // The comma joins with equality tests act as inner joins, so a record whose clothing
            // or bill row is missing is dropped. The filters test the record's own depot_id, while
            // the depot_id carried forward is the bill's.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id");
            // Store users are held to their own depot; every other user type is checked against
            // the ids in #dpt.
            if (p.UserType == EnumUserType.Store)
            {
                // Depot_Id is written into the text as a literal with each single quote doubled,
                // so an id such as A'1 becomes 'A''1' and stays one string literal.
                s.AppendLine("and a.depot_id='" + Convert.ToString((object)p.Depot_Id).Replace("'", "''") + "'");
            }
            else
            {
                // EXISTS keeps a record only when its depot_id appears as an id in #dpt; if #dpt
                // has no rows, this branch contributes nothing.
                s.AppendLine(@"and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }

            // BETWEEN includes both ends, so records dated exactly @filter_begdate or
            // @filter_enddate are kept. The second CTE repeats the first's column list in the same
            // order; SELECT * under UNION ALL pairs columns by position, so both lists must change
            // together.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id");
            // The type-8 branch repeats the same user-type scope, so both halves of #table4 cover
            // the same depots in this method.
            if (p.UserType == EnumUserType.Store)
            {
                s.AppendLine("and a.depot_id='" + Convert.ToString((object)p.Depot_Id).Replace("'", "''") + "'");
            }
            else
            {
                s.AppendLine(@"and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }

            // The two halves cannot overlap, one being form type 6 and the other 8, so UNION ALL
            // adds no duplicates. The final SELECT inner joins style, both depots, size, colour
            // and brand, so a row missing any of them disappears, while the left join to
            // view_formtype keeps rows whose formname is null. Rows with null or zero nums are
            // removed last.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
)
SELECT * INTO #table4
FROM 
(
SELECT * FROM sub
UNION ALL
SELECT * FROM sub2
) aa;

SELECT 
	e.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型
a.getselltype,
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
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
    a.sure_name,--登帐人
    a.sure_date,--登帐日期
    a.comment,--单据备注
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
FROM #table4 a
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on a.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on a.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // Execute receives the where object; the @filter_ parameters named in the text get no
            // values in this method.
            s.Execute(where);

            // Only a FROM clause is returned, aliasing the result table as tb, so a select list
            // must be put in front of it before it can run.
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 连锁进销调出统计（款式）
        /// </summary>
        public string queryMsellSubDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // Style-level report: neither branch filters on colour or size, so every colour and
            // size of @filter_style within the dates is returned.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // As in the other methods, the builder is fresh for this call and AddPowerDepot runs
            // before the CTE text is added.
            s.AddPowerDepot(p);

            // This type-6 branch ignores the user type and compares the record's depot_id with
            // @filter_depot; only the style and date filters are shared with the type-8 branch.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style 
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id");
            // In this method only the type-8 branch is scoped by user type and #dpt.
            if (p.UserType == EnumUserType.Store)
            {
                s.AppendLine("and a.depot_id='" + Convert.ToString((object)p.Depot_Id).Replace("'", "''") + "'");
            }
            else
            {
                s.AppendLine(@"and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }

            // The type-8 branch also stops at style and date, matching the type-6 branch's level
            // of detail; the shared column list and the lookup SELECT are the same as in the
            // detail report.
            s.AppendLine(@"and b.style_id=@filter_style 
    and a.sure_date between @filter_begdate and @filter_enddate
)
SELECT * INTO #table4
FROM 
(
SELECT * FROM sub
UNION ALL
SELECT * FROM sub2
) aa;

SELECT 
	e.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型
a.getselltype,
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name, g.colorid , --颜色编号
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
FROM #table4 a
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on a.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on a.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // Execution and the returned FROM fragment work as in the detail report.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 连锁进销调出统计（款+颜色）
        /// </summary>
        public string queryMsellSubDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // Style-plus-colour report: both branches add @filter_color but not @filter_size, so
            // all sizes of the chosen colour come back.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);

            // The type-6 branch is fixed to @filter_depot, style and colour, whatever the user
            // type.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id");
            // The user-type scope applies here to the type-8 records only.
            if (p.UserType == EnumUserType.Store)
            {
                s.AppendLine("and a.depot_id='" + Convert.ToString((object)p.Depot_Id).Replace("'", "''") + "'");
            }
            else
            {
                s.AppendLine(@"and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }

            // The colour test here must stay in step with the type-6 branch above, or the two
            // halves of #table4 would cover different colours.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
    and a.sure_date between @filter_begdate and @filter_enddate
)
SELECT * INTO #table4
FROM 
(
SELECT * FROM sub
UNION ALL
SELECT * FROM sub2
) aa;

SELECT 
	e.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型
a.getselltype,
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,g.colorid , --颜色编号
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
FROM #table4 a
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on a.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on a.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // The size-level columns are still selected, one row per stock record, even though no
            // size filter is applied.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 连锁进销调出统计（款+颜色+尺码）
        /// </summary>
        public string queryMsellSubDepotClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Style, colour and size report: same filters as the detail report, except that the
            // type-6 branch uses @filter_depot instead of the user's depot scope.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);

            // All three item filters plus @filter_depot narrow the type-6 records, so one depot
            // and one exact item are read from u_move bills.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_move c (NOLOCK)
    where a.formtype = 6 and a.clothing_id=b.id and a.bill_id=c.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id");
            // Store users see their own depot's type-8 records; other users see those in #dpt.
            if (p.UserType == EnumUserType.Store)
            {
                s.AppendLine("and a.depot_id='" + Convert.ToString((object)p.Depot_Id).Replace("'", "''") + "'");
            }
            else
            {
                s.AppendLine(@"and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }

            // The same style, colour and size filters are repeated for the type-8 records, so both
            // halves describe the same item.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
)
SELECT * INTO #table4
FROM 
(
SELECT * FROM sub
UNION ALL
SELECT * FROM sub2
) aa;

SELECT 
	e.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型
a.getselltype,
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,g.colorid , --颜色编号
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
FROM #table4 a
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on a.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on a.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // Like the other methods, the where object is passed to Execute unchanged.
            s.Execute(where);
            return "FROM " + s.TableName + " as tb";
        }
        #endregion

        #region 大区连接发货单
        /// <summary>
        /// 大区调出情况明细
        /// </summary>
        public string queryMsellSubMerchantClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Merchant version: type-6 records are chosen by the merchant of the record's depot
            // rather than by a single depot.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);

            // Although written as LEFT JOINs, the WHERE tests on b and d reject records with no
            // matching clothing or depot, since null never equals a parameter. A record without a
            // u_move row survives here with null bill columns, but it is dropped later by the
            // inner joins on depot_id and setdepot_id. The d alias inside this CTE is separate
            // from the d of the final SELECT.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a 
    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id
    LEFT JOIN u_move c (NOLOCK) on a.bill_id=c.id 
    LEFT JOIN b_depot d (NOLOCK) on a.depot_id=d.id
    where a.formtype = 6 AND d.merchant_id=@filter_merchant AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id");
            // The type-8 branch keeps the user-type scope, so merchant filtering affects the
            // type-6 half only.
            if (p.UserType == EnumUserType.Store)
            {
                s.AppendLine("and a.depot_id='" + Convert.ToString((object)p.Depot_Id).Replace("'", "''") + "'");
            }
            else
            {
                s.AppendLine(@"and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }

            // The item filters repeat the type-6 branch's style, colour and size tests.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
)
SELECT * INTO #table4
FROM 
(
SELECT * FROM sub
UNION ALL
SELECT * FROM sub2
) aa;

SELECT 
	e.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型
a.getselltype,
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,g.colorid , --颜色编号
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
FROM #table4 a
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on a.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on a.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // The result holds the same columns as the other reports, so the same FROM fragment
            // shape serves them all.
            s.Execute(where);

            return "FROM " + s.TableName + " as tb";
        }

        /// <summary>
        /// 连锁进销调出明细
        /// </summary>
        public string queryMsellSubProvinceClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Province version: type-6 records are chosen by the st_province of the record's
            // depot, matched to @filter_province.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            s.AddPowerDepot(p);

            // The same left-join rule applies as in the merchant query: the WHERE tests on
            // d.st_province and b make unmatched clothing or depot rows fall out, and records
            // without a bill row are dropped by the final inner joins.
            s.AppendLine(@"WITH sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
       FROM view_stock_records a 
    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id
    LEFT JOIN u_move c (NOLOCK) on a.bill_id=c.id 
    LEFT JOIN b_depot d (NOLOCK) ON a.depot_id=d.id
    where a.formtype = 6 AND d.st_province=@filter_province AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
),
sub2 AS 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums,
		c.setdepot_id,c.depot_id,c.code,c.selltype,c.sure_name,c.sure_date,c.comment,c.getselltype
    FROM view_stock_records a,b_clothing b (NOLOCK),u_msell c (NOLOCK)
    where a.formtype = 8 and a.clothing_id=b.id and a.bill_id=c.id");
            // Type-8 records are still scoped by user type, not by province.
            if (p.UserType == EnumUserType.Store)
            {
                s.AppendLine("and a.depot_id='" + Convert.ToString((object)p.Depot_Id).Replace("'", "''") + "'");
            }
            else
            {
                s.AppendLine(@"and exists(SELECT 1 FROM #dpt t1 where a.depot_id=t1.id)");
            }

            // As in the other methods, editing the type-8 column list here also requires editing
            // the type-6 list in the same order.
            s.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
)
SELECT * INTO #table4
FROM 
(
SELECT * FROM sub
UNION ALL
SELECT * FROM sub2
) aa;

SELECT 
	e.formname,--业务类别
    a.code,--编号
    a.selltype,--单据类型
a.getselltype,
    d1.depotid setdepotid,--发货地编号
    d1.s_name as setdepot_name,--发货地名称
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,g.colorid , --颜色编号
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
FROM #table4 a
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on a.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_depot d1 (NOLOCK) on a.setdepot_id=d1.id 
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");

            // Execution follows the same path as the other five reports.
            s.Execute(where);

            return "FROM " + s.TableName + " as tb";
        }
        #endregion
    }
}
