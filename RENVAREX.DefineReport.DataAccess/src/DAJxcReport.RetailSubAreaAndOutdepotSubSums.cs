/*
 * Builds detail reports of individual stock records, either retail sales joined to u_retail bills
 * or form type 2 records joined to u_outdepot bills. Every method runs the same steps: it creates
 * a SqlBuilderEntity on the given db, sets up the permission scope that the SQL later reads as
 * #dpt and/or #sty, appends one query, executes it with the where object and returns a FROM clause
 * naming the builder's result table. The query first narrows records in a CTE, using a depot,
 * merchant, province, season or style year and category, plus style, color and size where given.
 * It then joins bill, style, depot, size, color and brand details. The retail variants also add
 * one employee name per bill, and the out-depot variants add supplier code and name.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;


namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcReport
    {
        /// <summary>
        ///  单店销售款色汇总表
        /// </summary>
        public string queryRetailSubDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // A fresh builder is made on each call, so no query text or permission scope carries
            // over from another report method.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // The query's exists filter on #dpt depends on this permission step. It must stay
            // ahead of AppendLine and Execute, and a record at @filter_depot is still dropped if
            // that depot is not in #dpt.
            s.AddPowerDepot(p);//处理权限
          
            // The CTE keeps form type 12 records at one depot for one style and color, in any
            // size, posted between the two dates inclusive. The inner join to u_retail keeps only
            // records whose bill_id is a retail bill, and the inner joins to style, depot, size,
            // color and brand drop rows missing that master data. The view_formtype join is left,
            // so formname may be null. depotid is taken from the bill's depot_id. Amounts are
            // quantity times price, for example nums 3 and s_price 80 give spsums 240.
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 12 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color
    and exists(SELECT 1 FROM #dpt t2 where a.depot_id=t2.id)
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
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
    c.[comment] AS style_comment,
    em.name emp_name
INTO @@temptable
FROM sub a
left join (
select  a.id,max(em.name) as name,max(em.code) as code from u_retail a
inner join u_retailsub sub on a.id=sub.code
inner join b_employe em on sub.emp_id=em.id
and a.sure_date between @filter_begdate and @filter_enddate
group by a.id
) em on em.id=a.bill_id
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
             
            // The where object supplies the @filter_ values. Rows are written by the INTO only
            // when this runs, so the table named in the return below holds data only after
            // Execute.
            s.Execute(where);
            // The caller appends this to its own select list and addresses columns through the
            // alias tb. For example, a TableName of T gives "FROM T as tb".
            return "FROM " + s.TableName + " as tb"; //返回表名用于查询
        }

        /// <summary>
        ///  单店销售款色码汇总表
        /// </summary>
        public string queryRetailSubDepotClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Same flow as the style and color report above, with the size added as a filter.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // As above, #dpt must be in place before the query runs, or the exists check has
            // nothing to match.
            s.AddPowerDepot(p);//处理权限
        
            // The extra b.size_id=@filter_size pins the CTE to one exact style, color and size
            // combination at one depot. The employee subquery groups a bill's lines by bill id, so
            // max gives one name per bill: with lines by employees named A and B, B is chosen.
            // Because that join is left, bills with no employee line keep a null emp_name rather
            // than being dropped.
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 12 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and exists(SELECT 1 FROM #dpt t2 where a.depot_id=t2.id)
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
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
    c.[comment] AS style_comment,
    em.name emp_name
INTO @@temptable
FROM sub a
left join (
select  a.id,max(em.name) as name,max(em.code) as code from u_retail a
inner join u_retailsub sub on a.id=sub.code
inner join b_employe em on sub.emp_id=em.id
and a.sure_date between @filter_begdate and @filter_enddate
group by a.id
) em on em.id=a.bill_id
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Executes with the same parameter names as the depot report, plus @filter_size.
            s.Execute(where);
            // Same FROM clause shape as the other retail reports, so callers can share their
            // select code.
            return "FROM " + s.TableName + " as tb"; //返回表名用于查询
        }

        /// <summary>
        ///  加盟商销售款色码汇总表
        /// </summary>
        public string queryRetailSubMerchantClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Chooses records by the merchant that owns the record's depot, rather than by a
            // single depot.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Merchant depots outside the #dpt set are still excluded, because the CTE also tests
            // #dpt.
            s.AddPowerDepot(p);//处理权限
            
            // Inside the CTE, c is b_depot and supplies merchant_id, while the outer select's c is
            // b_style; the two aliases live in separate scopes. The CTE's LEFT JOINs behave like
            // inner joins here, because the WHERE compares b and c columns to parameters. A record
            // with no clothing or depot row gets nulls, fails those comparisons and is dropped. A
            // merchant with several permitted depots yields rows for each depot, told apart by
            // depotid in the output.
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a
    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id
    LEFT JOIN b_depot c (NOLOCK) ON a.depot_id=c.id
	where a.formtype = 12 AND c.merchant_id=@filter_merchant  AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and exists(SELECT 1 FROM #dpt t2 where a.depot_id=t2.id)
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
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
    c.[comment] AS style_comment,
    em.name emp_name
INTO @@temptable
FROM sub a
left join (
select  a.id,max(em.name) as name,max(em.code) as code from u_retail a
inner join u_retailsub sub on a.id=sub.code
inner join b_employe em on sub.emp_id=em.id
and a.sure_date between @filter_begdate and @filter_enddate
group by a.id
) em on em.id=a.bill_id
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // @filter_merchant takes the place of @filter_depot among the values read from where.
            s.Execute(where);
            // Returns the result table in the same form as the other methods.
            return "FROM " + s.TableName + " as tb"; //返回表名用于查询
        }

        /// <summary>
        ///  省份销售款色码汇总表
        /// </summary>
        public string queryRetailSubProvinceClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Chooses records by the st_province value of the record's depot.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // As in the merchant report, the #dpt scope still limits which depots in the province
            // count.
            s.AddPowerDepot(p);//处理权限
            // Matches the merchant query except that it filters on c.st_province, so every
            // permitted depot with that province value contributes. The dropped-row rule for
            // missing clothing or depot rows applies here as well. A depot whose st_province is
            // null never equals the parameter, so it is left out.
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
	FROM view_stock_records a
    LEFT JOIN b_clothing b (NOLOCK) ON a.clothing_id=b.id
    LEFT JOIN b_depot c (NOLOCK) ON a.depot_id=c.id
    where a.formtype = 12 AND c.st_province=@filter_province  AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and exists(SELECT 1 FROM #dpt t2 where a.depot_id=t2.id)
    and a.sure_date between @filter_begdate and @filter_enddate
) 
SELECT e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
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
    c.[comment] AS style_comment,
    em.name emp_name
INTO @@temptable
FROM sub a
left join (
select  a.id,max(em.name) as name,max(em.code) as code from u_retail a
inner join u_retailsub sub on a.id=sub.code
inner join b_employe em on sub.emp_id=em.id
and a.sure_date between @filter_begdate and @filter_enddate
group by a.id
) em on em.id=a.bill_id
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // @filter_province must be supplied by where along with the style, color, size and
            // date values.
            s.Execute(where);
            // Result table is returned as a FROM clause with alias tb.
            return "FROM " + s.TableName + " as tb"; //返回表名用于查询
        }

        /// <summary>
        /// 单店销售季分析表
        /// </summary>
        public string queryRetailSubDepotSeasonSum(DbReport db, object where, CloudParamEntity p)
        {
            // Season report: the scope here is by style, not by depot.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Only #sty is prepared. The CTE checks styles against #sty and depots only against
            // @filter_depot, with no #dpt test.
            s.AddPowerStyle(p);//处理权限
            // Inside the CTE, d is b_style, and the season is matched as
            // d.st_month=@filter_season; in the outer query d is b_depot. Every style in #sty
            // whose st_month equals the parameter is included across all its colors and sizes, so
            // there is no style, color or size filter here. The outer joins and the employee name
            // lookup work as in the depot reports.
            s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK),b_style(NOLOCK) d
    where a.formtype = 12 and a.clothing_id=b.id and b.style_id=d.id
    and exists(select 1 from #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot and d.st_month=@filter_season
    and a.sure_date between @filter_begdate and @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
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
    c.[comment] AS style_comment,
    em.name emp_name
into @@temptable
from sub a
left join (
select  a.id,max(em.name) as name,max(em.code) as code from u_retail a
inner join u_retailsub sub on a.id=sub.code
inner join b_employe em on sub.emp_id=em.id
and a.sure_date between @filter_begdate and @filter_enddate
group by a.id
) em on em.id=a.bill_id
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Only @filter_depot, @filter_season and the two dates are read from where here.
            s.Execute(where);
            // The lowercase from is equivalent SQL, so callers get the same usable clause as from
            // the other methods.
            return "from " + s.TableName + " as tb";  //返回表名用于查询
        }

        /// <summary>
        /// 销售年份款色表
        /// </summary>
        public string queryRetailSubDepotYearSum(DbReport db, object where, CloudParamEntity p)
        {
            // Year report: filters by style year and category across the permitted depots.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Supplies #sty for the style check inside the CTE; the depot scope is set by the
            // branch below.
            s.AddPowerStyle(p);//处理权限
            // The year summary counts only the depots in #dpt, filled the same way, so the detail
            // keeps to the same depots.
            if (p.UserType == EnumUserType.DepotLogin)
            {
                // For a depot login, #dpt is filled by AddDptUserDepot instead of the general
                // permission call.
                s.AddDptUserDepot(p);
            }
            else
            {
                // Every other user type takes the general depot permission scope.
                s.AddPowerDepot(p);
            }
            // st_year and st_dl are not qualified with an alias, so they resolve to the only table
            // in the CTE that has them. No single depot is chosen, so records from every depot in
            // #dpt in the date range are included.
            s.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK),b_style(NOLOCK) d
    where a.formtype = 12 and a.clothing_id=b.id and b.style_id=d.id
    and exists(select 1 from #sty t1 where b.style_id=t1.id)
    and exists(select 1 from #dpt t2 where a.depot_id=t2.id)
    and st_year=@st_year and st_dl=@st_dl
    and a.sure_date between @filter_begdate and @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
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
    c.[comment] AS style_comment,
    em.name emp_name
into @@temptable
from sub a
left join (
select  a.id,max(em.name) as name,max(em.code) as code from u_retail a
inner join u_retailsub sub on a.id=sub.code
inner join b_employe em on sub.emp_id=em.id
and a.sure_date between @filter_begdate and @filter_enddate
group by a.id
) em on em.id=a.bill_id
inner join u_retail b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Unlike the other methods, the year and category values come from @st_year and @st_dl
            // rather than @filter_ names, so where must carry those names.
            s.Execute(where);
            // Returns the result table in the same form as the season report.
            return "from " + s.TableName + " as tb";  //返回表名用于查询
        }

        /// <summary>
        ///  进货分配款式款色汇总表（按供应商+收货地点）
        /// </summary>
        public string queryOutdepotSubDepotSum(DbReport db, object where, CloudParamEntity p)
        {
            // Out-depot report for one depot, limited by style permission.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Only #sty is prepared; the depot is fixed by @filter_depot, and the query has no
            // #dpt check.
            s.AddPowerStyle(p);//处理权限
           
            // The CTE keeps form type 2 records at the given depot within the dates. The outer
            // query joins u_outdepot instead of u_retail and adds an inner join to b_supplier on
            // the bill, so bills whose supplier_id has no supplier row are dropped. There is no
            // employee lookup, so emp_name is absent from this result, and column lists shared
            // with the retail reports must allow for that.
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 2 and a.clothing_id=b.id
    and exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot
    and a.sure_date between @filter_begdate and @filter_enddate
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
inner join u_outdepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Reads @filter_depot and the two dates from where.
            s.Execute(where);
            // Supplier columns appear alongside the usual ones in the returned table.
            return "FROM " + s.TableName + " as tb"; //返回表名用于查询
        }

        /// <summary>
        ///  进货分配款式款色汇总表（按供应商+加盟商）
        /// </summary>
        public string queryOutdepotSubMerchantSum(DbReport db, object where, CloudParamEntity p)
        {
            // Out-depot report by merchant, limited by both style and depot permission.
            SqlBuilderEntity s = new SqlBuilderEntity(db);
            // Supplies #sty for the style exists check.
            s.AddPowerStyle(p);//处理权限
            // Supplies #dpt, so only permitted depots of the merchant contribute.
            s.AddPowerDepot(p);
          
            // dbo.b_depot is alias c only inside the CTE and provides merchant_id, joined here
            // with an ordinary inner condition. Records must pass both exists checks and belong to
            // a depot of @filter_merchant. The outer joins match the single-depot out-depot
            // report, including the inner supplier join.
            s.AppendLine(@"with sub as 
(
    SELECT a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    FROM view_stock_records a,b_clothing b (NOLOCK),dbo.b_depot c (nolock)
    where a.formtype = 2 and a.clothing_id=b.id AND a.depot_id=c.id
    and exists(SELECT 1 FROM #sty t1 where b.style_id=t1.id)
    and exists(SELECT 1 FROM #dpt t2 where a.depot_id=t2.id)
    and c.merchant_id=@filter_merchant
    and a.sure_date between @filter_begdate and @filter_enddate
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
inner join u_outdepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Reads @filter_merchant and the two dates from where.
            s.Execute(where);
            // Returns the result table as FROM with alias tb, like every other method.
            return "FROM " + s.TableName + " as tb"; //返回表名用于查询
        }
    }
}
