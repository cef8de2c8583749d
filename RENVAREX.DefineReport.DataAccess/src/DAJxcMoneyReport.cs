/*
 * Produces a stock-and-money movement summary over several calls to GetData1, one per exec_step,
 * and all the calls share one work table. Each call sets up store and style permissions and picks
 * the SQL price expressions for the amount and cost columns from money_dtype. It then adds one
 * step's grouped totals to the work table, tagged by an itemname. Step 01 creates the work table
 * and the other steps write into the table named by exec_temptable, so step 01 has to run first
 * and the pivoting step last. The last step turns each itemname into its own quantity, amount and
 * cost columns and groups them by the chosen filter_dtype; except for the year+season grouping, it
 * then deletes rows with no store or style code. QuoteTableName brackets the work table's name
 * before it goes into the SQL text.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using System.Linq;
using System.Data.Common;
using System.Data.SqlClient;

namespace RENVAREX.DefineReport.DataAccess
{
    public partial class DAJxcMoneyReport
    {
        /// <summary>
        /// This is called once per exec_step. Step 01 creates the work table, steps 02–35 append to
        /// the table named in exec_temptable, and step 35 also pivots the result and returns it.
        /// Steps 01–12 add opening stock: records before the start date, signed by io_type. Steps
        /// 13–22 add in-period totals without the io_type sign, and each is tagged by its form-type
        /// code. Step 23 adds goods in transit at the end date. Steps 24–35 add closing stock:
        /// records before the end date, signed by io_type.
        /// </summary>
        public string GetData1(DbFactory db,CloudParamEntity p)
        {
            //实例化build
            SqlBuilderEntity build = new SqlBuilderEntity(db);
            //2.加上权限条件
            //      这边需要加上权限条件
            if (p.UserType == EnumUserType.部门)
            {
                // Department users get their store list built by a different rule from other
                // users. The queries later filter on #dpt for stores and #sty for styles, so these
                // calls must run before any step's SQL is appended.
                build.AddDptUserDepot(p);
            }
            else
            {
                // Every user type except department users takes this branch. It is the same
                // store-permission call that queryZtStockSubDepotClothingSum and GetJXCTZReport
                // make, so these users get the same store rule in all three methods. A new builder
                // is made on each call, so this setup runs again for every step and is not carried
                // over from step 01.
                build.AddPowerDepot(p);
            }
            // The style permission applies to every user type. Each step keeps only styles listed
            // in #sty.
            build.AddPowerStyle(p);

            //3.加上其他的判断条件
            string sumsPrice = "";
            // Both expressions start empty and go into every step's SQL text unchanged, so each
            // branch below sets both of them. A money_dtype value that matches none of the twelve
            // branches leaves them empty. The fragments are fixed literals that use the aliases a
            // (the stock record) and sty (b_style), which every step's FROM clause defines.
            string costPrice = "";
            // The sumsPrice expression prices the amount column (sums), and costPrice prices the cost column.
            // In every basis except the last four, the cost comes from sty.j_cost. In the combined
            // bases, the part before '+' picks costPrice and the part after it picks sumsPrice.
            if (p.Get("money_dtype").Value == "单据现价金额")
            {
                // The record's own current price is used, so the amount can differ from record to
                // record. A record of 3 units at a.x_price 100 adds 300 to sums in an in-period
                // step. In an opening or closing step it adds io_type*300, which is -300 when
                // io_type is -1.
                sumsPrice = "a.x_price";
                // Cost in this basis comes from the style's j_cost, a single value per style. Two
                // records of the same item at different a.x_price therefore share one unit cost,
                // and with j_cost 40 a 3-unit record adds 120 to cost.
                costPrice = "sty.j_cost";
            }
            else if (p.Get("money_dtype").Value == "单据结算价金额")
            {
                // a.s_price is the settlement price on the record. Step 20 also fills
                // retail_spsums from a.nums*a.s_price, so in this basis the sales rows hold the
                // same value in sums and in retail_spsums.
                sumsPrice = "a.s_price";
                // Cost again uses sty.j_cost, so this basis differs from the current-price basis
                // above only in the amount column.
                costPrice = "sty.j_cost";
            }
            else if (p.Get("money_dtype").Value == "款式实际成本金额")
            {
                // The amount is priced at the style's actual cost, so sumsPrice and costPrice are
                // the same expression and each step's sums and cost values come out equal.
                sumsPrice = "sty.j_cost";
                // The pivoted _sums and _cost columns of this basis carry the same numbers: 5
                // units of a style with j_cost 40 give 200 in both.
                costPrice = "sty.j_cost";
            }
            else if (p.Get("money_dtype").Value == "款式计划成本金额")
            {
                // The amount uses the style's planned cost h_cost and the cost column keeps the
                // actual cost j_cost, so the two columns differ only by the gap between those two
                // style fields. For example, 5 units with h_cost 45 and j_cost 40 give sums 225
                // and cost 200.
                sumsPrice = "sty.h_cost";
                // sums and cost are stored as decimal(18,2), so each inserted group total is
                // rounded to two places before the final pivot adds rows together. A single unit
                // at a price of 12.345 is stored as 12.35.
                costPrice = "sty.j_cost";
            }
            else if (p.Get("money_dtype").Value == "款式现价")
            {
                // This pair is the same as the one chosen for '款式实际成本+款式现价金额' below, so the two
                // options give the same figures. Prices are read from b_style, so every colour and
                // size of a style is valued at one price.
                sumsPrice = "sty.x_price";
                // Cost stays at the style's actual cost here. The '款式计划成本' combined options
                // further down switch cost to h_cost.
                costPrice = "sty.j_cost";
            }
            else if (p.Get("money_dtype").Value == "款式原价")
            {
                // The amount uses the style's original price j_price and cost uses j_cost, the
                // same pair as the '款式实际成本+款式原价金额' option. For example, 5 units at j_price 120
                // give sums 600 in an in-period step.
                sumsPrice = "sty.j_price";
                // A style-based price is the same for every record of the style, so sums equals
                // the net quantity times that one price. A net opening quantity of 6 at j_price
                // 120 gives 720, because SUM(io_type*nums*120) is 120 times SUM(io_type*nums).
                costPrice = "sty.j_cost";
            }
            else if (p.Get("money_dtype").Value == "款式实际成本+款式现价金额")
            {
                // These are the same two fragments as the '款式现价' option, and nothing in the
                // generated SQL tells the two labels apart.
                sumsPrice = "sty.x_price";
                costPrice = "sty.j_cost";
            }
            else if (p.Get("money_dtype").Value == "款式实际成本+款式原价金额")
            {
                // These are the same two fragments as the '款式原价' option above.
                sumsPrice = "sty.j_price";
                costPrice = "sty.j_cost";
            }
            else if (p.Get("money_dtype").Value == "款式计划成本+款式现价金额")
            {
                // The amount uses the style's current price and the cost moves to the planned cost
                // h_cost. Both columns are then style values, so they are the same for every
                // record of that style.
                sumsPrice = "sty.x_price";
                // This option and the next are the only ones that put sty.h_cost into the cost
                // column. For example, 5 units with h_cost 45 give cost 225 in an in-period step,
                // and io_type*225 in an opening or closing step.
                costPrice = "sty.h_cost";
            }
            else if (p.Get("money_dtype").Value == "款式计划成本+款式原价金额")
            {
                // Only sumsPrice differs from the option above, so the _cost columns match between
                // the two while the _sums columns differ.
                sumsPrice = "sty.j_price";
                // h_cost is a per-style value, so a style's cost total scales directly with its
                // net quantity, as j_cost does in the earlier options.
                costPrice = "sty.h_cost";
            }
            else if (p.Get("money_dtype").Value == "单据实际成本+款式现价金额")
            {
                // For the "单据实际成本" bases, cost is read from each record's own a.j_cost rather than
                // from the style, so cost can differ record by record within one item.
                sumsPrice = "sty.x_price";
                // In step 23 the alias a is b_stock_transport, so there a.j_cost, like a.x_price
                // and a.s_price in the other bases, is read from that table's columns and not from
                // view_stock_records.
                costPrice = "a.j_cost";
            }
            else if (p.Get("money_dtype").Value == "单据实际成本+款式原价金额")
            {
                // The amount uses the style's original price while cost comes from each record, so
                // within one item the unit cost can vary but the unit amount cannot.
                sumsPrice = "sty.j_price";
                // a.j_cost is a per-record value, so an opening or closing row's cost is the
                // io_type-signed sum of each record's own cost. For example, 2 units in at j_cost
                // 40 with io_type 1 and 1 unit out at j_cost 50 with io_type -1 give 2*40 - 1*50 =
                // 30.
                costPrice = "a.j_cost";
            }

            //分步骤
            if (p.Get("exec_step").Value == "01,期初商品入库")
            {
                //创建临时表结构
                build.Sql.Append(@"
IF OBJECT_ID('tempdb..#tmp') <> 0 DROP TABLE #tmp;
CREATE TABLE #tmp
(
    itemname VARCHAR(33),--类型 
    depot_id bigint,
    clothing_id bigint,
    style_id bigint,
    color_id bigint,
    size_id bigint,
    nums int,
    sums decimal(18,2),
    retail_spsums decimal(18,2),
    cost decimal(18,2)
)
");
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO #tmp(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO #tmp(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{1})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_begdate
AND a.formtype=1
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id;

SELECT * INTO @@temptable FROM #tmp;
", sumsPrice, costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "02,期初商品退厂")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_begdate
AND a.formtype=2
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "03,期初商品发货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_begdate
AND a.formtype=4
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "04,期初发货收货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_begdate
AND a.formtype=5
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "05,期初调拨发货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_begdate
AND a.formtype=6
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "06,期初调拨收货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_begdate
AND a.formtype=7
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "07,期初跨区发货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_begdate
AND a.formtype=8
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "08,期初跨区收货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_begdate
AND a.formtype=9
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "09,期初退货发货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_begdate
AND a.formtype=10
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "10,期初退货收货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_begdate
AND a.formtype=11
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "11,期初店铺销售")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_begdate
AND a.formtype=12
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "12,期初盘点差异")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_begdate
AND a.formtype=13
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "13,本期商品入库")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT '1_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'1_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(a.nums),
SUM(a.nums*{0}),
SUM(a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE 
a.formtype=1
AND a.sure_date between @filter_begdate and @filter_enddate
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "14,本期调拨收货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT '7_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'7_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(a.nums),
SUM(a.nums*{0}),
SUM(a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE 
a.formtype in(7,9)
AND a.sure_date between @filter_begdate and @filter_enddate
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "15,本期发货收货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT '5_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'5_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(a.nums),
SUM(a.nums*{0}),
SUM(a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE 
a.formtype=5
AND a.sure_date between @filter_begdate and @filter_enddate
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "16,本期退货收货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT '11_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'11_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(a.nums),
SUM(a.nums*{0}),
SUM(a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE 
a.formtype=11
AND a.sure_date between @filter_begdate and @filter_enddate
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "17,本期调拨发货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT '6_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'6_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(a.nums),
SUM(a.nums*{0}),
SUM(a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE 
a.formtype in(6,8)
AND a.sure_date between @filter_begdate and @filter_enddate
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "18,本期商品发货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT '4_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'4_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(a.nums),
SUM(a.nums*{0}),
SUM(a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE 
a.formtype=4
AND a.sure_date between @filter_begdate and @filter_enddate
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "19,本期退货发货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT '10_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'10_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(a.nums),
SUM(a.nums*{0}),
SUM(a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE 
a.formtype=10
AND a.sure_date between @filter_begdate and @filter_enddate
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "20,本期店铺销售")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT '12_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums,cost)
SELECT 
'12_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(a.nums),
SUM(a.nums*{0}),
SUM(a.nums*a.s_price),
SUM(a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE 
a.formtype=12
AND a.sure_date between @filter_begdate and @filter_enddate
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "21,本期商品退厂")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT '2_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'2_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(a.nums),
SUM(a.nums*{0}),
SUM(a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE 
a.formtype=2
AND a.sure_date between @filter_begdate and @filter_enddate
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "22,本期盘点差异")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT '13_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'13_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(a.nums),
SUM(a.nums*{0}),
SUM(a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE 
a.formtype=13
AND a.sure_date between @filter_begdate and @filter_enddate
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "23,期末在途库存")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qmzt_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qmzt_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM b_stock_transport a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE 
1=1
AND a.sure_date <= @filter_enddate
AND (a.get_sure=0 OR a.getsure_date >@filter_enddate)
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "24,期末商品入库")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qmsc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qmsc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_enddate
AND a.formtype=1
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "25,期末商品退厂")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qmsc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qmsc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_enddate
AND a.formtype=2
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "26,期末商品发货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qmsc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qmsc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_enddate
AND a.formtype=4
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "27,期末发货收货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qmsc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qmsc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_enddate
AND a.formtype=5
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "28,期末调拨发货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qmsc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qmsc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_enddate
AND a.formtype=6
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "29,期末调拨收货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qmsc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qmsc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})

FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_enddate
AND a.formtype=7
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "30,期末跨区发货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qmsc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qmsc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_enddate
AND a.formtype=8
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "31,期末跨区收货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qmsc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qmsc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_enddate
AND a.formtype=9
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "32,期末退货发货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qmsc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qmsc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_enddate
AND a.formtype=10
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "33,期末退货收货")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qmsc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qmsc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_enddate
AND a.formtype=11
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "34,期末店铺销售")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qmsc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qmsc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_enddate
AND a.formtype=12
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
            }
            //分步骤
            if (p.Get("exec_step").Value == "35,期末盘点差异")
            {
                //插入数据
                build.Sql.Append(string.Format(@"
--插入预先占字段数据
INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,retail_spsums)
SELECT 'qmsc_info',1,1,1,1,1,NULL,NULL,NULL;

INSERT INTO {1}(itemname,depot_id,clothing_id,style_id,color_id,size_id,nums,sums,cost)
SELECT 
'qmsc_info',
a.depot_id,
b.id,b.style_id,b.color_id,b.size_id,
SUM(io_type*a.nums),
SUM(io_type*a.nums*{0}),
SUM(io_type*a.nums*{2})
FROM view_stock_records a
INNER JOIN b_clothing b on a.clothing_id=b.id
INNER JOIN b_style sty on b.style_id=sty.id
WHERE a.sure_date <@filter_enddate
AND a.formtype=13
AND EXISTS(SELECT 1 FROM #dpt aa WHERE aa.id=a.depot_id)
AND EXISTS(SELECT 1 FROM #sty aa WHERE aa.id=b.style_id)
GROUP BY a.depot_id,b.id,b.style_id,b.color_id,b.size_id
", sumsPrice, QuoteTableName(p.Get("exec_temptable").Value), costPrice));
                // This runs only in the last step, once every earlier step has filled the work
                // table. It builds one set of three SUM(CASE…) columns for each distinct itemname.
                // For example, '12_info' yields [12_info_nums], [12_info_sums] and [12_info_cost].
                // The placeholder row each step inserts means its itemname is always present, so
                // its columns exist even when that step found no records.
                build.Sql.Append(string.Format(@"
declare @sql varchar(max)
select @sql = isnull(@sql + ',' + CHAR(13), '') +
'sum(case when a.[itemname]=''' + LTRIM(a.[itemname])+
''' then [nums] else NULL end) as ' + QUOTENAME(a.[itemname]+'_nums') 
+
',sum(case when a.[itemname]=''' + LTRIM(a.[itemname])+
''' then [sums] else NULL end) as ' + QUOTENAME(a.[itemname]+'_sums') 
+
',sum(case when a.[itemname]=''' + LTRIM(a.[itemname])+
''' then [cost] else NULL end) as ' + QUOTENAME(a.[itemname]+'_cost') 
FROM {0} a GROUP BY a.[itemname] ", QuoteTableName(p.Get("exec_temptable").Value)));

                // Once all 35 steps have run, the work table holds 13 distinct itemnames: qc_info,
                // the ten in-period tags, qmzt_info and qmsc_info. @sql therefore holds 39
                // columns. All twelve opening steps share qc_info, so [qc_info_nums] is the
                // io_type-signed net across those form types, and the twelve closing steps are
                // merged the same way under qmsc_info. Each branch puts these columns after the
                // retail total in a grouped query, joins the groups to master tables, and numbers
                // the rows as xuhao.
                if (p.Get("filter_dtype").Value == "按店铺汇总")
                {
                    // The work table's name is placed inside a quoted dynamic SQL string, so its
                    // single quotes are doubled. Retail amount is taken only from '12_info' rows,
                    // because only the in-period sales step fills retail_spsums from a.s_price.
                    build.Sql.AppendLine(string.Format(@"
SELECT @sql = '
SELECT a.*,b.depotid,b.s_name as depotname,ROW_NUMBER() OVER(ORDER BY b.depotid)as xuhao
INTO @@temptable 
FROM(
    select [depot_id],SUM(CASE WHEN [itemname]=''12_info'' THEN RETAIL_SPSUMS ELSE NULL END) AS [retail_spsums],' + @sql + ' 
    from {0} a
    group by [depot_id]
) a INNER JOIN b_depot b on a.depot_id=b.id
'", QuoteTableName(p.Get("exec_temptable").Value).Replace("'", "''")));
                }
                else if (p.Get("filter_dtype").Value == "按款式汇总")
                {
                    // This groups by style only, so quantities for all stores, colours and sizes
                    // of a style are added together.
                    build.Sql.AppendLine(string.Format(@"
SELECT @sql = '
SELECT a.*,b.styleid,b.s_name as stylename,ROW_NUMBER() OVER(ORDER BY b.styleid)as xuhao
INTO @@temptable 
FROM(
    select [style_id],SUM(CASE WHEN [itemname]=''12_info'' THEN RETAIL_SPSUMS ELSE NULL END) AS [retail_spsums],' + @sql + ' 
    from {0} a
    group by [style_id]
) a INNER JOIN b_style b on a.style_id=b.id
'", QuoteTableName(p.Get("exec_temptable").Value).Replace("'", "''")));
                }
                else if (p.Get("filter_dtype").Value == "按款色汇总")
                {
                    // This groups by style and colour, so quantities from every store and size of
                    // one colour are added together, and xuhao follows styleid and then colorid. A
                    // group appears only if both its style and its colour have records in b_style
                    // and b_color.
                    build.Sql.AppendLine(string.Format(@"
SELECT @sql = '
SELECT a.*,b.styleid,b.s_name as stylename,c.colorid,c.colorname,ROW_NUMBER() OVER(ORDER BY b.styleid,c.colorid)as xuhao
INTO @@temptable 
FROM(
    select [style_id],[color_id],SUM(CASE WHEN [itemname]=''12_info'' THEN RETAIL_SPSUMS ELSE NULL END) AS [retail_spsums],' + @sql + ' 
    from {0} a
    group by [style_id],[color_id]
) a INNER JOIN b_style b on a.style_id=b.id
INNER JOIN b_color c on a.color_id=c.id
'", QuoteTableName(p.Get("exec_temptable").Value).Replace("'", "''")));
                }
                else if (p.Get("filter_dtype").Value == "按款号汇总")
                {
                    // This groups by item only, across all stores. Colour and size names are
                    // looked up through the item's own style, colour and size ids.
                    build.Sql.AppendLine(string.Format(@"
SELECT @sql = '
SELECT a.*,b.styleid,b.s_name as stylename,d.colorid,d.colorname,e.sizeid,e.sizename,c.clothingid,ROW_NUMBER() OVER(ORDER BY c.clothingid)as xuhao
INTO @@temptable 
FROM(
    select [clothing_id],SUM(CASE WHEN [itemname]=''12_info'' THEN RETAIL_SPSUMS ELSE NULL END) AS [retail_spsums],' + @sql + '
    from {0} a
    group by [clothing_id]
) a 
INNER JOIN b_clothing c on a.clothing_id=c.id
INNER JOIN b_style b on b.id=c.style_id
INNER JOIN b_color d on c.color_id=d.id
INNER JOIN b_size e on e.id=c.size_id
'", QuoteTableName(p.Get("exec_temptable").Value).Replace("'", "''")));
                }
                else if (p.Get("filter_dtype").Value == "按店铺+款式汇总")
                {
                    // This groups by store and style, adding up every colour and size of a style
                    // within one store. The clean-up after Execute checks this result on styleid,
                    // not depotid, because only the by-store grouping is checked on depotid.
                    build.Sql.AppendLine(string.Format(@"
SELECT @sql = '
SELECT a.*,b.styleid,b.s_name as stylename,c.depotid,c.s_name as depotname,ROW_NUMBER() OVER(ORDER BY c.depotid,b.styleid)as xuhao
INTO @@temptable 
FROM(
    select [depot_id],[style_id],SUM(CASE WHEN [itemname]=''12_info'' THEN RETAIL_SPSUMS ELSE NULL END) AS [retail_spsums],' + @sql + '  
    from {0} a
    group by [depot_id],[style_id]
) a INNER JOIN b_style b on a.style_id=b.id
INNER JOIN b_depot c on a.depot_id=c.id
'", QuoteTableName(p.Get("exec_temptable").Value).Replace("'", "''")));
                }
                else if (p.Get("filter_dtype").Value == "按店铺+款色汇总")
                {
                    // Colour is added to the store+style grouping, so only the sizes are summed
                    // together. xuhao follows store code, style code and then colour code, and all
                    // three inner joins must match for a group to appear.
                    build.Sql.AppendLine(string.Format(@"
SELECT @sql = '
SELECT a.*,b.styleid,b.s_name as stylename,
c.depotid,c.s_name as depotname,
d.colorid,d.colorname,ROW_NUMBER() OVER(ORDER BY c.depotid,b.styleid,d.colorid)as xuhao
INTO @@temptable 
FROM(
    select [depot_id],[style_id],[color_id],SUM(CASE WHEN [itemname]=''12_info'' THEN RETAIL_SPSUMS ELSE NULL END) AS [retail_spsums],' + @sql + ' 
    from {0} a
    group by [depot_id],[style_id],[color_id]
) a INNER JOIN b_style b on a.style_id=b.id
INNER JOIN b_depot c on a.depot_id=c.id
INNER JOIN b_color d on a.color_id=d.id
'", QuoteTableName(p.Get("exec_temptable").Value).Replace("'", "''")));
                }
                else if (p.Get("filter_dtype").Value == "按店铺+款号汇总")
                {
                    // This groups by store and item, the finest grain offered, so nothing is
                    // merged across colours or sizes. Style, colour and size are reached through
                    // the item's b_clothing row and not through the work table's own style_id,
                    // color_id and size_id columns. The placeholder rows, all with id 1, form
                    // their own group here, with NULL amounts.
                    build.Sql.AppendLine(string.Format(@"
SELECT @sql = '
SELECT a.*,b.styleid,b.s_name as stylename,
c.depotid,c.s_name as depotname,
e.colorid,e.colorname,
f.sizeid,f.sizename,
d.clothingid,ROW_NUMBER() OVER(ORDER BY c.depotid,d.clothingid)as xuhao
INTO @@temptable 
FROM(
    select [depot_id],[clothing_id],SUM(CASE WHEN [itemname]=''12_info'' THEN RETAIL_SPSUMS ELSE NULL END) AS [retail_spsums],' + @sql + ' 
    from {0} a
    group by [depot_id],[clothing_id]
) a 
INNER JOIN b_depot c on a.depot_id=c.id
INNER JOIN b_clothing d on a.clothing_id=d.id
INNER JOIN b_style b on b.id=d.style_id
INNER JOIN b_color e on d.color_id=e.id
INNER JOIN b_size f on f.id=d.size_id
'", QuoteTableName(p.Get("exec_temptable").Value).Replace("'", "''")));
                }
                else if (p.Get("filter_dtype").Value == "按年份+季节汇总")
                {
                    // A LEFT JOIN is used, but the WHERE clause drops styles with an empty or NULL
                    // year or season. Rows for such styles, and for the placeholder item ids,
                    // therefore leave the totals when they have no match.
                    build.Sql.AppendLine(string.Format(@"
SELECT @sql = '
SELECT a.*,ROW_NUMBER() OVER(ORDER BY a.st_year,a.st_month)as xuhao
INTO @@temptable 
FROM(
    select b.st_year,b.st_month,SUM(CASE WHEN [itemname]=''12_info'' THEN RETAIL_SPSUMS ELSE NULL END) AS [retail_spsums],' + @sql + ' 
    from {0} a left join b_style b on a.style_id=b.id where (b.st_year!='''' and b.st_year is not null) and (b.st_month!='''' and b.st_month is not null)
    group by b.st_year,b.st_month   
) a 
'", QuoteTableName(p.Get("exec_temptable").Value).Replace("'", "''")));
                }
                // This runs the statement just built for the chosen grouping. If filter_dtype
                // matches no branch, @sql still holds only the column list.
                build.Sql.AppendLine("EXEC(@sql)");
            }
            // Only the first 10 characters of each filter date are used, so both values must hold
            // at least that many or Substring throws. The start is pinned to midnight and the end
            // to 23:59:59.996. A SQL Server datetime rounds to steps of 1/300 s, so .999 would
            // round up into the next day, while .996 stays on the same day.
            build.Execute(new { filter_begdate = p.Get("filter_begdate").Value.Substring(0, 10) + " 00:00:00.000", filter_enddate = p.Get("filter_enddate").Value.Substring(0, 10) + " 23:59:59.996" });
            //删除
            if (p.Get("exec_step").Value == "35,期末盘点差异")
            {
                // This clean-up runs only after the final step has produced the pivoted table.
                // Rows whose store code came back NULL are removed from the by-store result.
                if (p.Get("filter_dtype").Value == "按店铺汇总")
                {
                    // The DELETE is sent through db as a separate command after the builder's
                    // batch has run, against the table name the builder reports. The statement has
                    // no parameters, so an empty object is passed. In this by-store result,
                    // depotid is the store code column that the dynamic SELECT took from b_depot.
                    db.Execute(string.Format(@"
DELETE FROM {0} 
WHERE depotid IS NULL
", build.TableName), new { });
                }
                else if (p.Get("filter_dtype").Value != "按年份+季节汇总")
                {
                    // Every other grouping except year+season carries a styleid column, so rows
                    // without one are dropped. The year+season result has no styleid column and is
                    // left alone.
                    db.Execute(string.Format(@"
DELETE FROM {0} 
WHERE styleid IS NULL
", build.TableName), new { });
                }
            }
            // Only step 01 and step 35 write into this builder's table through @@temptable, while
            // steps 02–34 insert into the exec_temptable table. The name returned by step 01 is
            // therefore the work table that later steps need in exec_temptable, and the name
            // returned by step 35 is the pivoted result.
            return build.TableName;
        }

        /// <summary>
        /// Quotes each dot-separated part of a table name with brackets, escaping ']' as ']]'. A
        /// part that is already bracketed is unwrapped first, so quoting it again does not double
        /// the brackets. For example, "tempdb..#t" becomes "[tempdb]..[#t]", and the empty middle
        /// part stays empty. A null or empty name is returned unchanged.
        /// </summary>
        private static string QuoteTableName(string name)
        {
            // Returning early means name.Split is never called on null, which would throw. An
            // empty name is returned as the empty string.
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            // Every '.' splits the name, so a name with n dots gives n+1 parts and each part is
            // bracketed on its own: 'dbo.t' becomes '[dbo].[t]'.
            string[] parts = name.Split('.');
            // The parts are rewritten in place in the same array that string.Join puts back
            // together.
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                // Only a part that both starts with '[' and ends with ']' counts as already
                // quoted. Its inner ']]' is turned back into ']' so that the next step escapes it
                // exactly once.
                if (part.Length >= 2 && part.StartsWith("[") && part.EndsWith("]"))
                {
                    // For example, '[a]]b]' is unwrapped to 'a]]b', turned into 'a]b', and escaped
                    // below back to '[a]]b]'. A part that is already quoted therefore comes out
                    // unchanged.
                    part = part.Substring(1, part.Length - 2).Replace("]]", "]");
                }
                // Empty parts, such as the middle of "db..table", are kept empty so that the
                // default-schema syntax survives.
                if (part.Length > 0)
                {
                    // Each ']' inside a part is doubled so that it cannot close the bracket early:
                    // 'x]y' becomes '[x]]y]'. A '[' inside the part is left as it is.
                    parts[i] = "[" + part.Replace("]", "]]") + "]";
                }
            }
            // Joining with '.' puts back exactly the separators that Split removed, so
            // 'tempdb..#t' keeps its two dots side by side.
            return string.Join(".", parts);
        }

    }
}
