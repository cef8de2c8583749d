/*
 * Builds detail row sets for drill-down reports over view_stock_records. Seven methods read
 * formtype 2 records and join them to u_outdepot bills with supplier data, and two read formtype
 * 13 records joined to u_inventory bills. Each method creates its own SqlBuilderEntity, applies a
 * permission step, and appends a T-SQL batch. That batch's CTE narrows stock records by depot,
 * style, color, size and confirm date, then selects bill, depot, style, color, size and brand
 * columns into @@temptable. Execute(where) runs the batch, and the method returns a from-clause
 * over sql.TableName aliased tb. The methods share no state.
 */
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcMoneyReport
    {
        //配货出库汇总
        public string queryOutdepotSubDepotSum(DbReport db, object where, CloudParamEntity p)
        {
            // A new builder is made on every call and bound to db, so no SQL text carries over
            // from one report request to the next.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);

            //权限处理
            sql.AddPowerStyle(p);
            //数据采集处理
            sql.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 2 and a.clothing_id=b.id
    and exists(select 1 from #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot
    and a.sure_date between @filter_begdate and @filter_enddate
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
into @@temptable
from sub a
inner join u_outdepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // The batch needs @filter_depot, @filter_begdate and @filter_enddate resolvable from
            // where, and it reads #sty, so that temp table must exist when this runs. Between
            // keeps both ends, so a record stamped exactly at @filter_enddate is included. The
            // depot filter uses the stock record's depot_id, but the receiving-location columns
            // come from the bill's depot_id. Rows with null or zero nums are dropped:
            // isnull(null,0) gives 0, which fails != 0.
            sql.Execute(where);

            // Only a from-clause over the result table, aliased tb, goes back to the caller, which
            // adds its own select list.
            return "from " + sql.TableName + " as tb"; ;
        }

        //配货出库按款汇总
        public string queryOutdepotSubStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // Depot-based permissions are applied here, whereas queryOutdepotSubDepotSum uses
            // AddPowerStyle; the SQL below reads #dpt for non-store users.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //权限处理
            sql.AddPowerDepot(p);
            //数据采集处理
            sql.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 2 and a.clothing_id=b.id");
            // The depot scope depends on user type. A user of type 门店 is limited to the single
            // depot in p.Depot_Id. Any other user gets every depot listed in #dpt.
            if (p.UserType == EnumUserType.门店)
            {
                // p.Depot_Id is written into the SQL as a quoted literal, so this branch does not
                // read #dpt at all.
                sql.AppendLine("and a.depot_id='" + p.Depot_Id + "'");
            }
            else
            {
                // Non-store users see any depot present in the #dpt temp table; if #dpt is empty,
                // the CTE yields no rows and the result table stays empty.
                sql.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // This line closes the CTE's where clause, so it must follow the depot branch. It has
            // no @filter_depot: the report spans all permitted depots for one style. Amounts are
            // nums times price, for example nums 3 at j_price 120 gives jpsums 360. A row with
            // nums -2 is kept and gives a negative sum.
            sql.AppendLine(@"and b.style_id=@filter_style 
    and a.sure_date between @filter_begdate and @filter_enddate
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
into @@temptable
from sub a
inner join u_outdepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Execute runs the assembled batch. Inner joins drop any record whose style, depot,
            // supplier, size, color or brand row is missing, while the left join on view_formtype
            // only leaves formname null.
            sql.Execute(where);

            // The caller selects from the table named by sql.TableName, aliased tb.
            return "from " + sql.TableName + " as tb"; ;
        }

        //配货出库按款色汇总
        public string queryOutdepotSubStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // Same flow as the style drill-down, but the CTE is narrowed by color as well as
            // style.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //权限处理
            sql.AddPowerDepot(p);
            //数据采集处理
            sql.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 2 and a.clothing_id=b.id");
            // A 门店 user is pinned to p.Depot_Id. Other user types fall back to the #dpt permission
            // list.
            if (p.UserType == EnumUserType.门店)
            {
                // This emits a literal depot_id condition, which must be followed by the style and
                // color clause below.
                sql.AppendLine("and a.depot_id='" + p.Depot_Id + "'");
            }
            else
            {
                // This keeps records whose depot appears in #dpt, which the AddPowerDepot step
                // above is expected to populate.
                sql.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Both @filter_style and @filter_color must match, so a record of the right style in
            // another color is excluded. The date range includes both ends.
            sql.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color
    and a.sure_date between @filter_begdate and @filter_enddate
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
into @@temptable
from sub a
inner join u_outdepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Runs the batch. Rows with zero or null quantity never reach the result table.
            sql.Execute(where);

            // The from-clause returned here is the only output; the rows themselves stay in the
            // table named by sql.TableName.
            return "from " + sql.TableName + " as tb"; ;
        }

        //配货出库按单品汇总
        public string queryOutdepotSubClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // This is the narrowest of the permitted-depot variants: style, color and size must
            // all match the filters.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //权限处理
            sql.AddPowerDepot(p);
            //数据采集处理
            sql.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 2 and a.clothing_id=b.id");
            // Store users see only their own depot; everyone else sees the depots in #dpt.
            if (p.UserType == EnumUserType.门店)
            {
                // The store user's depot id is written straight into the SQL text instead of a
                // filter parameter.
                sql.AppendLine("and a.depot_id='" + p.Depot_Id + "'");
            }
            else
            {
                // The exists test keeps duplicate ids in #dpt from multiplying rows.
                sql.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // Three equality filters on b_clothing pin one style, color and size. The CTE then
            // holds only that item's records within the permitted depots and date range.
            sql.AppendLine(@"and b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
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
into @@temptable
from sub a
inner join u_outdepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Execute runs the batch with where, which must supply the style, color, size and date
            // filters used above.
            sql.Execute(where);

            // The returned string begins with "from", so the caller can put its select list in
            // front of it.
            return "from " + sql.TableName + " as tb"; ;
        }

        //配货出库收货地与款式
        public string queryOutdepotSubDepotStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // AddPowerDepot is still called, but the CTE filters on the single @filter_depot and
            // never reads #dpt, so depot scope here comes from the filter value.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //权限处理
            sql.AddPowerDepot(p);
            //数据采集处理
            sql.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 2 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style 
    and a.sure_date between @filter_begdate and @filter_enddate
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
into @@temptable
from sub a
inner join u_outdepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // The CTE keeps records for one depot and one style in the date range. A record at
            // another depot is excluded even if the style matches.
            sql.Execute(where);

            // Returns the from-clause over the result table, as every method here does.
            return "from " + sql.TableName + " as tb"; ;
        }

        //配货出库收货地与款式色
        public string queryOutdepotSubDepotStyleColorSum(DbReport db, object where, CloudParamEntity p)
        {
            // This differs from the depot-and-style drill-down only by an extra color condition in
            // the CTE.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //权限处理
            sql.AddPowerDepot(p);
            //数据采集处理
            sql.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 2 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color
    and a.sure_date between @filter_begdate and @filter_enddate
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
into @@temptable
from sub a
inner join u_outdepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Runs the batch. Depot, style and color must all match the filters, and the date
            // range includes both ends.
            sql.Execute(where);

            // The caller receives only the from-clause over the result table.
            return "from " + sql.TableName + " as tb"; ;
        }

        //配货出库收货地与款式色号
        public string queryOutdepotSubDepotClothingSum(DbReport db, object where, CloudParamEntity p)
        {
            // Depot, style, color and size all come from filter parameters, and the depot branch
            // is not used.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //权限处理
            sql.AddPowerDepot(p);
            //数据采集处理
            sql.AppendLine(@"WITH sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 2 and a.clothing_id=b.id AND a.depot_id=@filter_depot AND b.style_id=@filter_style and b.color_id=@filter_color and b.size_id=@filter_size
    and a.sure_date between @filter_begdate and @filter_enddate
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
into @@temptable
from sub a
inner join u_outdepot b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_supplier t1 (NOLOCK) on b.supplier_id=t1.id
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // With every key fixed, the result holds each posted record of one item at one depot
            // in the range, one row per record. A record with nums 5 and s_price 80 gives spsums
            // 400.
            sql.Execute(where);

            // Returns the from-clause over the result table, aliased tb.
            return "from " + sql.TableName + " as tb"; ;
        }


        //盘点汇总
        public string queryInventorySubDepotSum(DbReport db, object where, CloudParamEntity p)
        {
            // This uses formtype 13 records joined to u_inventory. Scope comes from AddPowerStyle
            // and #sty, as in queryOutdepotSubDepotSum.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //权限处理
            sql.AddPowerStyle(p);
            //数据采集处理
            sql.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 13 and a.clothing_id=b.id
    and exists(select 1 from #sty t1 where b.style_id=t1.id)
    and a.depot_id=@filter_depot
    and a.sure_date between @filter_begdate and @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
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
into @@temptable
from sub a
inner join u_inventory b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e (NOLOCK) on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // There is no supplier join here, so unlike the u_outdepot reports, rows are not
            // dropped for a missing supplier. A missing style, depot, size, color or brand still
            // removes the row, and records with null or zero nums are excluded.
            sql.Execute(where);

            // Returns the from-clause over the result table for the caller to query.
            return "from " + sql.TableName + " as tb"; ;
        }

        //盘点按款汇总
        public string queryInventorySubStyleSum(DbReport db, object where, CloudParamEntity p)
        {
            // The formtype 13 counterpart of queryOutdepotSubStyleSum uses depot permissions and
            // the style filter.
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            //权限处理
            sql.AddPowerDepot(p);
            //数据采集处理
            sql.AppendLine(@"with sub as 
(
    select a.formtype,a.bill_id,a.clothing_id,b.style_id,b.color_id,b.size_id,a.nums,
        a.j_price,a.nums*a.j_price as jpsums,a.x_price,a.nums*a.x_price as xpsums,
        a.discount,a.s_price,a.nums*a.s_price as spsums
    from view_stock_records a,b_clothing b (NOLOCK)
    where a.formtype = 13 and a.clothing_id=b.id");
            // The same split applies: a 门店 user is restricted to p.Depot_Id, and all other users
            // to #dpt.
            if (p.UserType == EnumUserType.门店)
            {
                // This branch compares depot_id with a quoted literal taken from p.Depot_Id.
                sql.AppendLine("and a.depot_id='" + p.Depot_Id + "'");
            }
            else
            {
                // Records at depots missing from #dpt are filtered out before the joins.
                sql.AppendLine("and exists(select 1 from #dpt t1 where a.depot_id=t1.id)");
            }
            // This closes the CTE with the style and date filters. The result is the u_inventory
            // rows for that style across every permitted depot.
            sql.AppendLine(@"and b.style_id=@filter_style 
    and a.sure_date between @filter_begdate and @filter_enddate
) 
select e.formname,--业务类别
    b.code,--编号
    b.selltype,--单据类型
    d.depotid,--收货地编号
    d.s_name as depot_name,--收货地名称
    c.styleid,--款式编号
    c.s_name as style_name,--款式名称
    g.colorname as color_name,--颜色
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
into @@temptable
from sub a
inner join u_inventory b (NOLOCK) on a.bill_id=b.id
inner join b_style c (NOLOCK) on a.style_id=c.id
inner join b_depot d (NOLOCK) on b.depot_id=d.id
left join view_formtype e on a.formtype=e.formtype
inner join b_size f (NOLOCK) on a.size_id=f.id
inner join b_color g (NOLOCK) on a.color_id=g.id
inner join b_looksub h (NOLOCK) on c.brand_id=h.id
where isnull(nums,0)!=0");
            // Runs the batch with where. Rows are dropped when a style, depot, size, color or
            // brand match is missing, or when nums is zero or null.
            sql.Execute(where);

            // The from-clause returned here is all the caller gets back.
            return "from " + sql.TableName + " as tb"; ;
        }

    }
}
