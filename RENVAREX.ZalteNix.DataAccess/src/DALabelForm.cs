/*
 * Builds and runs SQL Server statements for a label and bill printing screen: paged bill lists,
 * batch updates of a per-user label table, and size-pivoted bill and stock count reports.
 * queryData picks one of six private list builders from filter_type. Each builder adds optional
 * WHERE clauses to a StringBuilder, stores the text and a sort key in the DbPageTable, and hands
 * it to DbFactory.PageQuery with named parameters. The update methods fill rows of a table in the
 * companion "_Label" database from the product tables, then give each row a serial barcode from a
 * per-clothing counter table. GetSize, GetSkSize and GetCySize return the sizes on one bill, and
 * QuerytwoReport and QueryPDReport turn them into one column per size, so both calls must use the
 * same bill id and type.
 */
using System.Data;
using System.Data.OleDb;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ZalteNix.DataAccess
{
    ///<summary>
    ///数据访问类:打印签单
    ///</summary>
    public class DALabelForm
    {
        /// <summary>
        /// Chooses the list query by filter_type: 1 reads u_plan, 2 u_make, 3 u_indepot, 4 u_sell,
        /// 5 u_outindentset and 6 u_inventory. Any other value, including a missing one that
        /// converts to 0, returns pg unchanged and runs no query. The page settings already in pg
        /// pass through to the chosen builder, which returns the filled page.
        /// </summary>
        public Cloud.Public.Entity.DbPageTable queryData(Cloud.Public.DbFactory db,
           DbPageTable pg,
           CloudParamEntity p)
        {
            // Each check reads the same parameter again, so at most one branch runs even though
            // the ifs are not chained with else.
            if (p.Get("filter_type").AsInt32 == 1)
            {
                pg = querySkedplan(db, pg, p);
            }
            if (p.Get("filter_type").AsInt32 == 2)
            {
                pg = queryMake(db, pg, p);
            }
            if (p.Get("filter_type").AsInt32 == 3)
            {
                pg = queryIndepot(db, pg, p);
            }
            if (p.Get("filter_type").AsInt32 == 4)
            {
                pg = querySell(db, pg, p);
            }
            if (p.Get("filter_type").AsInt32 == 5)
            {
                pg = queryOutindentset(db, pg, p);
            }
            if (p.Get("filter_type").AsInt32 == 6)
            {
                pg = queryInventory(db, pg, p);
            }
            return pg;
        }
        private DbPageTable queryInventory(DbFactory db, DbPageTable pg, CloudParamEntity p)
        {
            var sb = new System.Text.StringBuilder();
            // The INNER JOIN to b_depot drops bills whose depot_id matches no depot. The LEFT JOIN
            // to view_wms_states keeps bills with no matching state and leaves wms_name NULL.
            sb.AppendLine(@"SELECT a.*,
	c.depotid,c.s_name AS depot_name,d.wms_name
FROM dbo.u_inventory a
INNER JOIN dbo.b_depot c ON a.depot_id=c.id
LEFT JOIN dbo.view_wms_states d ON d.wms_states = a.wms_states
WHERE a.d_type in(0,1)
--and a.sure > 0  --张三提交修改 2019-10-29
");
            // Added with no check, so the query always needs both @filter_begdate and
            // @filter_enddate. BETWEEN includes both ends of the range.
            sb.AppendLine(" and a.cr_date between @filter_begdate and @filter_enddate");
            // Added only when CheckParameter reports a search text. The text is wrapped in % on
            // both sides, so "A12" matches any code, depot code, depot name or comment that
            // contains A12 anywhere.
            if (p.CheckParameter("filter_search_text"))
            {
                sb.AppendLine(@" and (a.code like '%'+@filter_search_text+'%'
or c.depotid like '%'+@filter_search_text+'%' or c.s_name like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
            }
            if (p.CheckParameter("filter_supplier"))
            {
                // GetSupplier builds a subquery tied to a.supplier_id, and the exists() wrapper
                // keeps only bills whose supplier passes the supplier filter chosen on the screen.
                sb.AppendFormat(" and exists({0})", p.GetSupplier(1, "a.supplier_id"));
            }
            if (p.CheckParameter("filter_getdpt"))
            {
                // This builder limits depots with GetDepot. The other list builders use GetGetdpt
                // on the same column.
                sb.AppendFormat(" and exists({0})", p.GetDepot(1, "a.depot_id"));
            }
            // The SQL has no ORDER BY of its own. Ordering comes from PrimaryKey, which the paging
            // call receives together with the SQL on pg.
            pg.Sql = sb.ToString();
            pg.PrimaryKey = "cr_date desc,code";
            // The property names of the anonymous object must match the @ names in the SQL.
            // filter_search_text is passed even when its clause was not appended.
            return db.PageQuery(pg,
                new
                {
                    filter_d_type = p.Get("filter_d_type").ToInt32(),
                    filter_states = p.Get("filter_states").ToInt32(),
                    filter_begdate = p.Get("filter_begdate").Value,
                    filter_enddate = p.Get("filter_enddate").Value,
                    filter_search_text = p.Get("filter_search_text").Value
                });
        }
        /// <summary>
        /// 调拨单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pg"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        private DbPageTable queryOutindentset(DbFactory db, DbPageTable pg, CloudParamEntity p)
        {
            // Lists transfer bills. b_depot is joined twice: alias b for setdepot_id, returned as
            // setdepotid and setdepot_name, and alias c for depot_id. Both joins are INNER, so a
            // bill missing either depot is left out.
            var sb = new System.Text.StringBuilder();
            // WHERE 1=1 lets every later clause start with "and" whether or not earlier optional
            // clauses were added.
            sb.AppendLine(@"SELECT a.*,b.depotid as setdepotid,b.s_name AS setdepot_name ,
	c.depotid,c.s_name AS depot_name,d.wms_name
FROM dbo.u_outindentset a
INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
INNER JOIN dbo.b_depot c ON a.depot_id=c.id
LEFT JOIN dbo.view_wms_states d ON d.wms_states = a.wms_states
WHERE 1=1
-- a.sure > 0 --张三提交修改 2019-10-29 
");

            sb.AppendLine(" and a.cr_date between @filter_begdate and @filter_enddate");
            if (p.CheckParameter("filter_search_text"))
            {
                // The search looks at both depots, so a text that matches only the sending depot's
                // name still selects the bill.
                sb.AppendLine(@" and (b.depotid like '%'+@filter_search_text+'%' or b.s_name like '%'+@filter_search_text+'%' or a.code like '%'+@filter_search_text+'%'
or c.depotid like '%'+@filter_search_text+'%' or c.s_name like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
            }
            if (p.CheckParameter("filter_supplier"))
            {
                sb.AppendFormat(" and exists({0})", p.GetSupplier(1, "a.supplier_id"));
            }
            if (p.CheckParameter("filter_getdpt"))
            {
                // Transfers limit depot_id with GetGetdpt. No filter is offered here for the other
                // depot.
                sb.AppendFormat(" and exists({0})", p.GetGetdpt(1, "a.depot_id"));
            }

            #region 按用户款式品牌过滤
            // The system parameter P1002033 switches on a filter that limits bills by the brands
            // selected for the current user. When it is false, @user_id appears nowhere in the
            // SQL.
            if (p.SystemParams.GetBoolean("P1002033"))
            {
                // The derived table r1 collects two kinds of bill ids. The first part takes bills
                // that have a style line whose style's brand has a plat_user_brand row for
                // @user_id with selection = 1. The second part takes bills with states = 0 that
                // have no style lines at all. For example, a bill with lines of brands X and Y
                // passes if the user selected X, fails if the user selected neither, and a bill
                // with no lines passes only while its states is 0.
                sb.AppendLine(@"
AND EXISTS (
    SELECT TOP 1 1
    FROM (
        SELECT k1.code
        FROM dbo.u_outindentsetstyle AS k1 (NOLOCK)
        INNER JOIN (
	        SELECT t1.id AS style_id 
            FROM b_style AS t1 (NOLOCK)
            INNER JOIN dbo.plat_user_brand AS t2 ON t1.brand_id = t2.brand_id
            WHERE t2.user_id = @user_id AND t2.selection = 1
        ) AS k2 ON k1.style_id = k2.style_id
        UNION ALL
        SELECT s1.id AS code
	    FROM dbo.u_outindentset AS s1 (NOLOCK)
	    LEFT JOIN u_outindentsetstyle AS s2 (NOLOCK) ON s2.code = s1.id
	    WHERE s1.states = 0 AND ISNULL(s2.id,'') = '' 
    ) AS r1
	WHERE r1.code = a.id
)"); 
            }
            #endregion

            // The sort key combines a descending column and a tiebreaker. Every list builder uses
            // the same key, so pages of different bill types are ordered alike.
            pg.Sql = sb.ToString();
            pg.PrimaryKey = "cr_date desc,code";
            // user_id supplies @user_id for the brand filter. It is sent every time, whether or
            // not the filter was added.
            return db.PageQuery(pg,
                new
                {
                    filter_d_type = p.Get("filter_d_type").ToInt32(),
                    filter_states = p.Get("filter_states").ToInt32(),
                    filter_begdate = p.Get("filter_begdate").Value,
                    filter_enddate = p.Get("filter_enddate").Value,
                    filter_search_text = p.Get("filter_search_text").Value,
                    user_id = p.User_Id
                });
        }

        /// <summary>
        /// 销售单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pg"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        private DbPageTable querySell(DbFactory db, DbPageTable pg, CloudParamEntity p)
        {
            var sb = new System.Text.StringBuilder();
            // Lists sales bills with the same depot pair and column aliases as the transfer list.
            // Because the columns share names, one result layout serves both bill types.
            sb.AppendLine(@"SELECT a.*,b.depotid as setdepotid,b.s_name AS setdepot_name ,
	c.depotid,c.s_name AS depot_name,d.wms_name
FROM dbo.u_sell a
INNER JOIN dbo.b_depot b ON a.setdepot_id=b.id
INNER JOIN dbo.b_depot c ON a.depot_id=c.id
LEFT JOIN dbo.view_wms_states d ON d.wms_states = a.wms_states
WHERE 1=1
-- a.sure > 0 --张三提交修改 2019-10-29 
");

            sb.AppendLine(" and a.cr_date between @filter_begdate and @filter_enddate");
            if (p.CheckParameter("filter_search_text"))
            {
                // As in the transfer list, the search text is tried against the code and name of
                // both depots, the bill code and the comment.
                sb.AppendLine(@" and (b.depotid like '%'+@filter_search_text+'%' or b.s_name like '%'+@filter_search_text+'%' or a.code like '%'+@filter_search_text+'%'
or c.depotid like '%'+@filter_search_text+'%' or c.s_name like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
            }
            if (p.CheckParameter("filter_supplier"))
            {
                sb.AppendFormat(" and exists({0})", p.GetSupplier(1, "a.supplier_id"));
            }
            if (p.CheckParameter("filter_getdpt"))
            {
                sb.AppendFormat(" and exists({0})", p.GetGetdpt(1, "a.depot_id"));
            }
            // Only the sales list offers filter_fhddpt. GetSetdpt builds a subquery on
            // setdepot_id, and it stacks with the depot_id filter just above.
            if (p.CheckParameter("filter_fhddpt"))
            {
                sb.AppendFormat(" and exists({0})", p.GetSetdpt(1, "a.setdepot_id"));
            }

            #region 按用户款式品牌过滤
            // Same brand filter as the transfer list, reading u_sellstyle and u_sell. The second
            // part still admits bills with states = 0 that have no style lines.
            if (p.SystemParams.GetBoolean("P1002033"))
            {
                sb.AppendLine(@"
AND EXISTS (
    SELECT TOP 1 1
    FROM (
        SELECT k1.code
        FROM dbo.u_sellstyle AS k1 (NOLOCK)
        INNER JOIN (
	        SELECT t1.id AS style_id 
            FROM b_style AS t1 (NOLOCK)
            INNER JOIN dbo.plat_user_brand AS t2 ON t1.brand_id = t2.brand_id
            WHERE t2.user_id = @user_id AND t2.selection = 1
        ) AS k2 ON k1.style_id = k2.style_id
        UNION ALL
        SELECT s1.id AS code
	    FROM dbo.u_sell AS s1 (NOLOCK)
	    LEFT JOIN u_sellstyle AS s2 (NOLOCK) ON s2.code = s1.id
	    WHERE s1.states = 0 AND ISNULL(s2.id,'') = '' 
    ) AS r1
	WHERE r1.code = a.id
)");
            }
            #endregion

            // The sales SQL and sort key go into pg, and the shared parameter set is then bound by
            // PageQuery.
            pg.Sql = sb.ToString();
            pg.PrimaryKey = "cr_date desc,code";
            return db.PageQuery(pg,
                new
                {
                    filter_d_type = p.Get("filter_d_type").ToInt32(),
                    filter_states = p.Get("filter_states").ToInt32(),
                    filter_begdate = p.Get("filter_begdate").Value,
                    filter_enddate = p.Get("filter_enddate").Value,
                    filter_search_text = p.Get("filter_search_text").Value,
                    user_id = p.User_Id
                });
        }

        /// <summary>
        /// Fills the working rows of the user's label table, then gives each row a barcode.
        /// tm_label_filter is inserted straight after the table name in the FROM of the
        /// label-column update, so the caller must supply a source aliased b that has label_1 to
        /// label_50, together with its join condition. Three update statements run in one Execute,
        /// followed by a second Execute for the serial numbers.
        /// </summary>
        public void updateLabel(DbBase db, string usertable, string tm_label_filter, CloudParamEntity p)
        {
            // The table sits in a separate database whose name is the base database name with
            // "_Label" added, under the dbo schema. For example, with base "Shop" and usertable
            // "u7" the name is Shop_Label.dbo.u7.
            string dbname = CloudHelper.BaseDB() + "_Label.dbo." + usertable;
            // The first batch copies clothing, style, color, size and brand attributes into each
            // row by clothing_id, using inner-join semantics, so rows with no matching clothing,
            // style, brand, color or size keep their old values. It then copies the 50 label
            // fields from the caller's source and sets th_code from b_clothing_th for rows that
            // have an entry there.
            string sql;
            //条码库
            sql = string.Format(
                    @"--更新条码库
UPDATE A
SET a.clothingid = b.clothingid,a.styleid = b.styleid,a.colorid = b.colorid,a.sizeid = b.sizeid,
	a.style_name = c.s_name,a.st_year = c.st_year,a.st_month = c.st_month,
	a.st_dl=c.st_dl,a.st_xl =c.st_xl,a.st_cloth=c.st_xz,a.st_type=c.st_type,
	a.st_sex = c.st_sex,a.st_pitch = c.st_pitch,a.st_patern = c.st_patern,
	a.st_bd = c.st_bd,a.st_selltype = c.st_selltype,a.st_form=c.st_form,a.st_stylist = c.st_stylist,
	a.st_price = c.st_price,a.brand_name = d.name,
	a.color_name=c1.colorname,a.size_name=s1.sizename,
	a.x_price = c.x_price,a.j_price = c.j_price,
	a.style_id = c.id,a.oldclothing = b.oldclothing,
    a.st_material=c.st_material,
    a.st_ages = c.st_ages,a.style_helpid = c.helpid,a.style_label=c.style_label
FROM {0} a,dbo.b_clothing b,b_style c,dbo.view_brand d,
	b_color c1,b_size s1
WHERE a.clothing_id = b.id AND b.style_id = c.id AND c.brand_id = d.id
	AND b.color_id = c1.id AND b.size_id = s1.id;


--更新条码标签
UPDATE a
SET	a.label_1 = b.label_1,
	a.label_2 = b.label_2,
	a.label_3 = b.label_3,
	a.label_4 = b.label_4,
	a.label_5 = b.label_5,
	a.label_6 = b.label_6,
	a.label_7 = b.label_7,
	a.label_8 = b.label_8,
	a.label_9 = b.label_9,
	a.label_10 = b.label_10,
	a.label_11 = b.label_11,
	a.label_12 = b.label_12,
	a.label_13 = b.label_13,
	a.label_14 = b.label_14,
	a.label_15 = b.label_15,
	a.label_16 = b.label_16,
	a.label_17 = b.label_17,
	a.label_18 = b.label_18,
	a.label_19 = b.label_19,
	a.label_20 = b.label_20,
	a.label_21 = b.label_21,
	a.label_22 = b.label_22,
	a.label_23 = b.label_23,
	a.label_24 = b.label_24,
	a.label_25 = b.label_25,
	a.label_26 = b.label_26,
	a.label_27 = b.label_27,
	a.label_28 = b.label_28,
	a.label_29 = b.label_29,
	a.label_30 = b.label_30,
	a.label_31 = b.label_31,
	a.label_32 = b.label_32,
	a.label_33 = b.label_33,
	a.label_34 = b.label_34,
	a.label_35 = b.label_35,
	a.label_36 = b.label_36,
	a.label_37 = b.label_37,
	a.label_38 = b.label_38,
	a.label_39 = b.label_39,
	a.label_40 = b.label_40,
	a.label_41 = b.label_41,
	a.label_42 = b.label_42,
	a.label_43 = b.label_43,
	a.label_44 = b.label_44,
	a.label_45 = b.label_45,
	a.label_46 = b.label_46,
	a.label_47 = b.label_47,
	a.label_48 = b.label_48,
	a.label_49 = b.label_49,
	a.label_50 = b.label_50
FROM {1} a,{2}

--更新国标码
UPDATE a
SET	a.th_code = cloth.th_code
FROM {3} a,b_clothing_th cloth
WHERE a.clothing_id=cloth.clothing_id;", dbname, dbname, tm_label_filter, dbname);
            // Placeholders {0} and {3} are both the label table and {1} repeats it, so the one
            // table is updated three times in sequence within this single call.
            db.Execute(sql);


            //流水号
            int logolen = 4;
            // The serial number width comes from system parameter P1001044, so the 4 assigned
            // above is overwritten at once. It is kept only when the two range checks below put it
            // back.
            logolen = p.SystemParams.GetInt32("P1001044");
            // Any width above 8 falls back to 4.
            if (logolen > 8)
            {
                logolen = 4;
            }
            // Any width below 3, including 0, also falls back to 4, so the width used is always
            // between 3 and 8.
            if (logolen < 3)
            {
                logolen = 4;
            }
            // For each clothing_id, rows are numbered by boxid starting after the stored
            // max_number, or after 0 when there is no counter row. The number is padded on the
            // left from ten zeros and cut to logolen digits. Example: max_number 12, rows with
            // boxid 5 and 7, width 4, giving clothingid+"0013" and clothingid+"0014". A number
            // longer than the width keeps only its last digits. The MERGE then stores each
            // clothing's highest number, 14 here, or inserts a new counter row.
            sql = string.Format(@"WITH sub AS
(
	SELECT a.boxid,ROW_NUMBER()OVER(PARTITION BY a.clothing_id ORDER BY a.boxid) + ISNULL(b.max_number,0) AS r_num
	FROM {0} a
	LEFT JOIN " + CloudHelper.BaseDB() + @"_Label.[dbo].[tm_clothing_list] b ON a.clothing_id = b.clothing_id
	)
UPDATE a
--取4位置流水号（默认）
SET a.tmid = a.clothingid + RIGHT('0000000000'+LTRIM(b.r_num),{1})
FROM {0} a,sub b 
WHERE a.boxid = b.boxid;

WITH sub AS
(
	SELECT a.clothing_id,ROW_NUMBER()OVER(PARTITION BY a.clothing_id ORDER BY a.boxid) + ISNULL(b.max_number,0) AS r_num
	FROM {0} a
	LEFT JOIN " + CloudHelper.BaseDB() + @"_Label.[dbo].[tm_clothing_list] b ON a.clothing_id = b.clothing_id
	)
MERGE INTO " + CloudHelper.BaseDB() + @"_Label.dbo.[tm_clothing_list] AS a
USING
(
	SELECT clothing_id,MAX(r_num) AS max_number
	FROM sub
	GROUP BY sub.clothing_id
	) b ON a.clothing_id = b.clothing_id
WHEN MATCHED THEN UPDATE SET a.max_number=b.max_number
WHEN NOT MATCHED THEN INSERT(clothing_id,max_number)
VALUES(b.clothing_id,b.max_number);", dbname, logolen);
            // The tmid update must run before the MERGE. Both CTEs read the stored max_number, and
            // if the counter were raised first the new rows would skip a block of numbers.
            db.Execute(sql);
        }

        /// <summary>
        /// 电讯商品打印记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="usertable"></param>
        public void updateLabelrecords(DbBase db, string usertable)
        {
            // Fills a label table for printed-record rows. It first copies xuhao into boxid, so
            // serial numbers follow xuhao order. Label fields come straight from b_style_tmlabel
            // by style_id instead of a caller-supplied source, and th_code is not touched. The
            // serial width is fixed at 4.
            string dbname = CloudHelper.BaseDB() + "_Label.dbo." + usertable;
            // The first batch sets boxid and the product attributes in one UPDATE. The serial CTE
            // orders by boxid, so it sees the values copied from xuhao.
            string sql;

            //条码库
            sql = string.Format(
                    @"--更新条码库
UPDATE A
SET a.boxid = a.xuhao,a.clothingid = b.clothingid,a.styleid = b.styleid,a.colorid = b.colorid,a.sizeid = b.sizeid,
	a.style_name = c.s_name,a.st_year = c.st_year,a.st_month = c.st_month,
	a.st_dl=c.st_dl,a.st_xl =c.st_xl,a.st_cloth=c.st_xz,a.st_type=c.st_type,
	a.st_sex = c.st_sex,a.st_pitch = c.st_pitch,a.st_patern = c.st_patern,
	a.st_bd = c.st_bd,a.st_selltype = c.st_selltype,a.st_form=c.st_form,a.st_stylist = c.st_stylist,
	a.st_price = c.st_price,a.brand_name = d.name,
	a.color_name=c1.colorname,a.size_name=s1.sizename,
	a.x_price = c.x_price,a.j_price = c.j_price,
	a.style_id = c.id,a.oldclothing = b.oldclothing,
    a.st_material=c.st_material,
    a.st_ages = c.st_ages,a.style_helpid = c.helpid
FROM {0} a,dbo.b_clothing b,b_style c,dbo.view_brand d,
	b_color c1,b_size s1
WHERE a.clothing_id = b.id AND b.style_id = c.id AND c.brand_id = d.id
	AND b.color_id = c1.id AND b.size_id = s1.id;

--更新条码标签
UPDATE a
SET	a.label_1 = b.label_1,
	a.label_2 = b.label_2,
	a.label_3 = b.label_3,
	a.label_4 = b.label_4,
	a.label_5 = b.label_5,
	a.label_6 = b.label_6,
	a.label_7 = b.label_7,
	a.label_8 = b.label_8,
	a.label_9 = b.label_9,
	a.label_10 = b.label_10,
	a.label_11 = b.label_11,
	a.label_12 = b.label_12,
	a.label_13 = b.label_13,
	a.label_14 = b.label_14,
	a.label_15 = b.label_15,
	a.label_16 = b.label_16,
	a.label_17 = b.label_17,
	a.label_18 = b.label_18,
	a.label_19 = b.label_19,
	a.label_20 = b.label_20,
	a.label_21 = b.label_21,
	a.label_22 = b.label_22,
	a.label_23 = b.label_23,
	a.label_24 = b.label_24,
	a.label_25 = b.label_25,
	a.label_26 = b.label_26,
	a.label_27 = b.label_27,
	a.label_28 = b.label_28,
	a.label_29 = b.label_29,
	a.label_30 = b.label_30,
	a.label_31 = b.label_31,
	a.label_32 = b.label_32,
	a.label_33 = b.label_33,
	a.label_34 = b.label_34,
	a.label_35 = b.label_35,
	a.label_36 = b.label_36,
	a.label_37 = b.label_37,
	a.label_38 = b.label_38,
	a.label_39 = b.label_39,
	a.label_40 = b.label_40,
	a.label_41 = b.label_41,
	a.label_42 = b.label_42,
	a.label_43 = b.label_43,
	a.label_44 = b.label_44,
	a.label_45 = b.label_45,
	a.label_46 = b.label_46,
	a.label_47 = b.label_47,
	a.label_48 = b.label_48,
	a.label_49 = b.label_49,
	a.label_50 = b.label_50
FROM {0} a,dbo.b_style_tmlabel b
WHERE a.style_id = b.style_id;", dbname);
            // Rows whose style has no b_style_tmlabel entry keep their old label values, because
            // the join drops them from the update.
            db.Execute(sql, new { });

            //流水号
            sql = string.Format(@"WITH sub AS
(
	SELECT a.boxid,ROW_NUMBER()OVER(PARTITION BY a.clothing_id ORDER BY a.boxid) + ISNULL(b.max_number,0) AS r_num
	FROM {0} a
	LEFT JOIN " + CloudHelper.BaseDB() + @"_Label.[dbo].[tm_clothing_list] b ON a.clothing_id = b.clothing_id
	)
UPDATE a
--取4位置流水号（默认）
SET a.tmid = a.clothingid + RIGHT('00000'+LTRIM(b.r_num),4)
FROM {0} a,sub b 
WHERE a.boxid = b.boxid;

WITH sub AS
(
	SELECT a.clothing_id,ROW_NUMBER()OVER(PARTITION BY a.clothing_id ORDER BY a.boxid) + ISNULL(b.max_number,0) AS r_num
	FROM {0} a
	LEFT JOIN " + CloudHelper.BaseDB() + @"_Label.[dbo].[tm_clothing_list] b ON a.clothing_id = b.clothing_id
	)
MERGE INTO " + CloudHelper.BaseDB() + @"_Label.dbo.[tm_clothing_list] AS a
USING
(
	SELECT clothing_id,MAX(r_num) AS max_number
	FROM sub
	GROUP BY sub.clothing_id
	) b ON a.clothing_id = b.clothing_id
WHEN MATCHED THEN UPDATE SET a.max_number=b.max_number
WHEN NOT MATCHED THEN INSERT(clothing_id,max_number)
VALUES(b.clothing_id,b.max_number);", dbname);
            // Numbering works as in updateLabel but is cut to 4 digits from five zeros. A counter
            // of 9999 followed by one more row yields "0000", since RIGHT keeps only the last four
            // digits of 10000.
            db.Execute(sql);
        }

        /// <summary>
        /// 新
        /// </summary>
        /// <param name="db"></param>
        /// <param name="usertable"></param>
        public void updateLabelNew(DbBase db, string usertable)
        {
            // Copies only the product attributes into the label table and then assigns serial
            // barcodes. It sets no label fields, no th_code, no st_material and no style_label.
            string dbname = CloudHelper.BaseDB() + "_Label.dbo." + usertable;
            // The attribute update uses the same join as the other two methods, so rows with an
            // unknown clothing_id are left as they are.
            string sql;
            //条码库
            sql = string.Format(
                    @"--更新条码库
UPDATE A
SET a.clothingid = b.clothingid,a.styleid = b.styleid,a.colorid = b.colorid,a.sizeid = b.sizeid,
	a.style_name = c.s_name,a.st_year = c.st_year,a.st_month = c.st_month,
	a.st_dl=c.st_dl,a.st_xl =c.st_xl,a.st_cloth=c.st_xz,a.st_type=c.st_type,
	a.st_sex = c.st_sex,a.st_pitch = c.st_pitch,a.st_patern = c.st_patern,
	a.st_bd = c.st_bd,a.st_selltype = c.st_selltype,a.st_form=c.st_form,a.st_stylist = c.st_stylist,
	a.st_price = c.st_price,a.brand_name = d.name,
	a.color_name=c1.colorname,a.size_name=s1.sizename,
	a.x_price = c.x_price,a.j_price = c.j_price,
	a.style_id = c.id,a.oldclothing = b.oldclothing,
    a.st_ages = c.st_ages,a.style_helpid = c.helpid
FROM {0} a,dbo.b_clothing b,b_style c,dbo.view_brand d,
	b_color c1,b_size s1
WHERE a.clothing_id = b.id AND b.style_id = c.id AND c.brand_id = d.id
	AND b.color_id = c1.id AND b.size_id = s1.id;", dbname);
            // The attribute update must finish before numbering, because the barcode is built from
            // the clothingid written here.
            db.Execute(sql);


            //流水号
            sql = string.Format(@"WITH sub AS
(
	SELECT a.boxid,ROW_NUMBER()OVER(PARTITION BY a.clothing_id ORDER BY a.boxid) + ISNULL(b.max_number,0) AS r_num
	FROM {0} a
	LEFT JOIN " + CloudHelper.BaseDB() + @"_Label.[dbo].[tm_clothing_list] b ON a.clothing_id = b.clothing_id
	)
UPDATE a
--取4位置流水号（默认）
SET a.tmid = a.clothingid + RIGHT('00000'+LTRIM(b.r_num),4)
FROM {0} a,sub b 
WHERE a.boxid = b.boxid;

WITH sub AS
(
	SELECT a.clothing_id,ROW_NUMBER()OVER(PARTITION BY a.clothing_id ORDER BY a.boxid) + ISNULL(b.max_number,0) AS r_num
	FROM {0} a
	LEFT JOIN " + CloudHelper.BaseDB() + @"_Label.[dbo].[tm_clothing_list] b ON a.clothing_id = b.clothing_id
	)
MERGE INTO " + CloudHelper.BaseDB() + @"_Label.dbo.[tm_clothing_list] AS a
USING
(
	SELECT clothing_id,MAX(r_num) AS max_number
	FROM sub
	GROUP BY sub.clothing_id
	) b ON a.clothing_id = b.clothing_id
WHEN MATCHED THEN UPDATE SET a.max_number=b.max_number
WHEN NOT MATCHED THEN INSERT(clothing_id,max_number)
VALUES(b.clothing_id,b.max_number);", dbname);
            // Uses the same fixed 4-digit numbering and counter MERGE as updateLabelrecords, in
            // one Execute, so the counter changes only after the barcodes are set.
            db.Execute(sql);
        }

        /// <summary>
        /// 生产单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pg"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        private DbPageTable queryMake(DbFactory db, DbPageTable pg, CloudParamEntity p)
        {
            // Lists production bills. The supplier is joined in place of a second depot but is
            // returned as setdepotid and setdepot_name, so the result has the same column names as
            // the depot-pair lists.
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(@"SELECT a.*,b.supplierid as setdepotid,b.s_name AS setdepot_name ,
	c.depotid,c.s_name AS depot_name,d.wms_name
FROM dbo.u_make a
INNER JOIN dbo.b_supplier b ON a.supplier_id=b.id
INNER JOIN dbo.b_depot c ON a.depot_id=c.id
LEFT JOIN dbo.view_wms_states d ON d.wms_states = a.wms_states
WHERE 1=1
-- a.sure > 0 --张三提交修改 2019-10-29 
");

            // The date range is required, as in the other list builders.
            sb.AppendLine(" and a.cr_date between @filter_begdate and @filter_enddate");
            if (p.CheckParameter("filter_search_text"))
            {
                // The search covers the supplier code and name in place of the second depot.
                sb.AppendLine(@" and (b.supplierid like '%'+@filter_search_text+'%' or b.s_name like '%'+@filter_search_text+'%' or a.code like '%'+@filter_search_text+'%'
or c.depotid like '%'+@filter_search_text+'%' or c.s_name like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
            }
            if (p.CheckParameter("filter_supplier"))
            {
                sb.AppendFormat(" and exists({0})", p.GetSupplier(1, "a.supplier_id"));
            }
            if (p.CheckParameter("filter_getdpt"))
            {
                sb.AppendFormat(" and exists({0})", p.GetGetdpt(1, "a.depot_id"));
            }

            #region 按用户款式品牌过滤
            // The brand filter reads u_makestyle and u_make, with the same rule that bills with no
            // style lines pass only when states = 0.
            if (p.SystemParams.GetBoolean("P1002033"))
            {
                sb.AppendLine(@"
AND EXISTS (
    SELECT TOP 1 1
    FROM (
        SELECT k1.code
        FROM dbo.u_makestyle AS k1 (NOLOCK)
        INNER JOIN (
	        SELECT t1.id AS style_id 
            FROM b_style AS t1 (NOLOCK)
            INNER JOIN dbo.plat_user_brand AS t2 ON t1.brand_id = t2.brand_id
            WHERE t2.user_id = @user_id AND t2.selection = 1
        ) AS k2 ON k1.style_id = k2.style_id
        UNION ALL
        SELECT s1.id AS code
	    FROM dbo.u_make AS s1 (NOLOCK)
	    LEFT JOIN u_makestyle AS s2 (NOLOCK) ON s2.code = s1.id
	    WHERE s1.states = 0 AND ISNULL(s2.id,'') = '' 
    ) AS r1
	WHERE r1.code = a.id
)");
            }
            #endregion


            // Sets the production SQL and the shared sort key, then runs the paged query.
            pg.Sql = sb.ToString();
            pg.PrimaryKey = "cr_date desc,code";
            return db.PageQuery(pg,
                new
                {
                    filter_d_type = p.Get("filter_d_type").ToInt32(),
                    filter_states = p.Get("filter_states").ToInt32(),
                    filter_begdate = p.Get("filter_begdate").Value,
                    filter_enddate = p.Get("filter_enddate").Value,
                    filter_search_text = p.Get("filter_search_text").Value,
                    user_id = p.User_Id
                });
        }

        /// <summary>
        /// 订货计划
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pg"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        private DbPageTable querySkedplan(DbFactory db, DbPageTable pg, CloudParamEntity p)
        {
            // Lists order plan bills from u_plan, with the supplier again returned under the
            // setdepot column names.
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(@"SELECT a.*,b.supplierid as setdepotid,b.s_name AS setdepot_name ,
	c.depotid,c.s_name AS depot_name,d.wms_name
FROM dbo.u_plan a
INNER JOIN dbo.b_supplier b ON a.supplier_id=b.id
INNER JOIN dbo.b_depot c ON a.depot_id=c.id
LEFT JOIN dbo.view_wms_states d ON d.wms_states = a.wms_states
WHERE 1=1
-- a.sure > 0 --张三提交修改 2019-10-29 
");
            // Supplier, depot and search clauses follow the same rules as the production list.
            sb.AppendLine(" and a.cr_date between @filter_begdate and @filter_enddate");
            if (p.CheckParameter("filter_search_text"))
            {
                sb.AppendLine(@" and (b.supplierid like '%'+@filter_search_text+'%' or b.s_name like '%'+@filter_search_text+'%' or a.code like '%'+@filter_search_text+'%'
or c.depotid like '%'+@filter_search_text+'%' or c.s_name like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
            }
            if (p.CheckParameter("filter_supplier"))
            {
                sb.AppendFormat(" and exists({0})", p.GetSupplier(1, "a.supplier_id"));
            }
            if (p.CheckParameter("filter_getdpt"))
            {
                sb.AppendFormat(" and exists({0})", p.GetGetdpt(1, "a.depot_id"));
            }

            #region 按用户款式品牌过滤
            // The brand filter reads u_planstyle and u_plan.
            if (p.SystemParams.GetBoolean("P1002033"))
            {
                sb.AppendLine(@"
AND EXISTS (
    SELECT TOP 1 1
    FROM (
        SELECT k1.code
        FROM dbo.u_planstyle AS k1 (NOLOCK)
        INNER JOIN (
	        SELECT t1.id AS style_id 
            FROM b_style AS t1 (NOLOCK)
            INNER JOIN dbo.plat_user_brand AS t2 ON t1.brand_id = t2.brand_id
            WHERE t2.user_id = @user_id AND t2.selection = 1
        ) AS k2 ON k1.style_id = k2.style_id
        UNION ALL
        SELECT s1.id AS code
	    FROM dbo.u_plan AS s1 (NOLOCK)
	    LEFT JOIN u_planstyle AS s2 (NOLOCK) ON s2.code = s1.id
	    WHERE s1.states = 0 AND ISNULL(s2.id,'') = '' 
    ) AS r1
	WHERE r1.code = a.id
)");
            }
            #endregion


            // The plan SQL and sort key go into pg, and PageQuery binds the shared parameter set
            // to it.
            pg.Sql = sb.ToString();
            pg.PrimaryKey = "cr_date desc,code";
            return db.PageQuery(pg,
                new
                {
                    filter_d_type = p.Get("filter_d_type").ToInt32(),
                    filter_states = p.Get("filter_states").ToInt32(),
                    filter_begdate = p.Get("filter_begdate").Value,
                    filter_enddate = p.Get("filter_enddate").Value,
                    filter_search_text = p.Get("filter_search_text").Value,
                    user_id = p.User_Id
                });
        }

        /// <summary>
        /// 采购单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pg"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        private DbPageTable queryIndepot(DbFactory db, DbPageTable pg, CloudParamEntity p)
        {
            // Lists purchase receipt bills from u_indepot with supplier and depot, using the same
            // columns as the production list.
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(@"SELECT a.*,b.supplierid as setdepotid,b.s_name AS setdepot_name ,
	c.depotid,c.s_name AS depot_name,d.wms_name
FROM dbo.u_indepot a
INNER JOIN dbo.b_supplier b ON a.supplier_id=b.id
INNER JOIN dbo.b_depot c ON a.depot_id=c.id
LEFT JOIN dbo.view_wms_states d ON d.wms_states = a.wms_states
WHERE 1=1
-- a.sure > 0 --张三提交修改 2019-10-29 
");

            // The date range clause, search, supplier and depot clauses match the production and
            // plan lists.
            sb.AppendLine(" and a.cr_date between @filter_begdate and @filter_enddate");
            if (p.CheckParameter("filter_search_text"))
            {
                sb.AppendLine(@" and (b.supplierid like '%'+@filter_search_text+'%' or b.s_name like '%'+@filter_search_text+'%' or a.code like '%'+@filter_search_text+'%'
or c.depotid like '%'+@filter_search_text+'%' or c.s_name like '%'+@filter_search_text+'%' or a.comment like '%'+@filter_search_text+'%')");
            }
            if (p.CheckParameter("filter_supplier"))
            {
                sb.AppendFormat(" and exists({0})", p.GetSupplier(1, "a.supplier_id"));
            }
            if (p.CheckParameter("filter_getdpt"))
            {
                sb.AppendFormat(" and exists({0})", p.GetGetdpt(1, "a.depot_id"));
            }

            #region 按用户款式品牌过滤
            // The brand filter reads u_indepotstyle and u_indepot.
            if (p.SystemParams.GetBoolean("P1002033"))
            {
                sb.AppendLine(@"
AND EXISTS (
    SELECT TOP 1 1
    FROM (
        SELECT k1.code
        FROM dbo.u_indepotstyle AS k1 (NOLOCK)
        INNER JOIN (
	        SELECT t1.id AS style_id 
            FROM b_style AS t1 (NOLOCK)
            INNER JOIN dbo.plat_user_brand AS t2 ON t1.brand_id = t2.brand_id
            WHERE t2.user_id = @user_id AND t2.selection = 1
        ) AS k2 ON k1.style_id = k2.style_id
        UNION ALL
        SELECT s1.id AS code
	    FROM dbo.u_indepot AS s1 (NOLOCK)
	    LEFT JOIN u_indepotstyle AS s2 (NOLOCK) ON s2.code = s1.id
	    WHERE s1.states = 0 AND ISNULL(s2.id,'') = '' 
    ) AS r1
	WHERE r1.code = a.id
)");
            }
            #endregion

            // The receipt SQL and sort key go into pg before the paged query runs.
            pg.Sql = sb.ToString();
            pg.PrimaryKey = "cr_date desc,code";
            return db.PageQuery(pg,
                new
                {
                    filter_d_type = p.Get("filter_d_type").ToInt32(),
                    filter_states = p.Get("filter_states").ToInt32(),
                    filter_begdate = p.Get("filter_begdate").Value,
                    filter_enddate = p.Get("filter_enddate").Value,
                    filter_search_text = p.Get("filter_search_text").Value,
                    user_id = p.User_Id
                });
        }

        /// <summary>
        /// 查询订货计划规格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray GetSize(Cloud.Public.DbReport db, CloudParamEntity p, int states)
        {
            // Returns the distinct sizes used on one bill, sorted by b_size.showorder, choosing
            // the line table by states in the same 1–6 order as queryData. Any other value appends
            // no SQL.
            var sqlBuilder = new SqlBuilderEntity(db);
            // Each branch groups on size code, showorder and id, so a size used by many clothing
            // lines appears once.
            if (states == 1)
            {
                sqlBuilder.Sql.AppendLine(@"
   SELECT  c.sizeid,c.showorder,c.id
	FROM u_plansub a,dbo.b_clothing b,dbo.b_size c 
	WHERE a.code=@id and a.clothing_id=b.id and b.size_id=c.id
	group by c.sizeid,c.showorder,c.id
	order by c.showorder
");
            }
            else if (states == 2)
            {
                sqlBuilder.Sql.AppendLine(@"
   SELECT  c.sizeid,c.showorder,c.id
	FROM u_makesub a,dbo.b_clothing b,dbo.b_size c 
	WHERE a.code=@id and a.clothing_id=b.id and b.size_id=c.id
	group by c.sizeid,c.showorder,c.id
	order by c.showorder
");
            }
            else if (states == 3)
            {
                sqlBuilder.Sql.AppendLine(@"
   SELECT  c.sizeid,c.showorder,c.id
	FROM u_indepotsub a,dbo.b_clothing b,dbo.b_size c 
	WHERE a.code=@id and a.clothing_id=b.id and b.size_id=c.id
	group by c.sizeid,c.showorder,c.id
	order by c.showorder
");
            }
            else if (states == 4)
            {
                sqlBuilder.Sql.AppendLine(@"
   SELECT  c.sizeid,c.showorder,c.id
	FROM u_sellsub a,dbo.b_clothing b,dbo.b_size c 
	WHERE a.code=@id and a.clothing_id=b.id and b.size_id=c.id
	group by c.sizeid,c.showorder,c.id
	order by c.showorder
");
            }
            else if (states == 5)
            {
                sqlBuilder.Sql.AppendLine(@"
   SELECT  c.sizeid,c.showorder,c.id
	FROM u_outindentsetsub a,dbo.b_clothing b,dbo.b_size c 
	WHERE a.code=@id and a.clothing_id=b.id and b.size_id=c.id
	group by c.sizeid,c.showorder,c.id
	order by c.showorder
");
            }
            else if (states == 6)
            {
                // For inventory bills only sizes with a non-zero counted quantity are returned,
                // and showorder is left out of the columns but still used to sort.
                sqlBuilder.Sql.AppendLine(@"
    SELECT c.sizeid,c.id 
	FROM u_inventorysub a,dbo.b_clothing b,dbo.b_size c 
	WHERE  a.clothing_id=b.id and a.code=@id and b.size_id=c.id AND  a.nums<>0
	group by c.sizeid,c.showorder,c.id
	order by c.showorder
");
            }
            // The bill id comes from parameter "id" and binds to @id.
            return sqlBuilder.Query(new { id = p.Get("id").Value });
        }

        /// <summary>
        /// Lists the sizes of an inventory bill that have a non-zero stock quantity (k_num), with
        /// the id returned as size_id. The states argument does not affect the SQL.
        /// </summary>
        public DbArray GetSkSize(Cloud.Public.DbReport db, CloudParamEntity p, int states)
        {
            var sqlBuilder = new SqlBuilderEntity(db);
            // Each size appears once, sorted by showorder, so the stock columns of QueryPDReport
            // come out in display order.
            sqlBuilder.Sql.AppendLine(@"
  SELECT c.sizeid sizeid,c.id size_id
	FROM u_inventorysub a,dbo.b_clothing b,dbo.b_size c 
	WHERE  a.clothing_id=b.id and a.code=@id and b.size_id=c.id AND  a.k_num<>0
	group by c.sizeid,c.showorder,c.id
	order by c.showorder");
            return sqlBuilder.Query(new { id = p.Get("id").Value });
        }
        /// <summary>
        /// Lists the sizes of an inventory bill that have a non-zero difference quantity (dnums),
        /// sorted by showorder. These supply the difference columns of QueryPDReport.
        /// </summary>
        public DbArray GetCySize(Cloud.Public.DbReport db, CloudParamEntity p, int states)
        {
            var sqlBuilder = new SqlBuilderEntity(db);
            // Each size appears once, with its sizeid and id as in GetSize, because of the
            // grouping.
            sqlBuilder.Sql.AppendLine(@"
  SELECT c.sizeid ,c.id 
	FROM u_inventorysub a,dbo.b_clothing b,dbo.b_size c 
	WHERE  a.clothing_id=b.id and a.code=@id and b.size_id=c.id AND  a.dnums<>0
	group by c.sizeid,c.showorder,c.id
	order by c.showorder");
            return sqlBuilder.Query(new { id = p.Get("id").Value });
        }

        /// <summary>
        /// 订货计划两横报表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray QuerytwoReport(Cloud.Public.DbReport db, CloudParamEntity p, DbArray size)
        {
            // Builds a report with one row per style and color of a bill, with quantity totals,
            // prices, style attributes and one column per size from the size list. states picks
            // the bill type, with 1–5 as in GetSize. Any other value appends no SQL.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            string table = "";
            string id = p.Get("id").Value;
            // The line table name is used only by the states 1 and 2 branch. The other branches
            // name their tables in their own SQL.
            switch (p.Get("states").Value)
            {
                case "1": table = "u_plansub"; break;
                case "2": table = "u_makesub"; break;
                case "3": table = "u_indepotsub"; break;
                case "4": table = "u_sellsub"; break;
                case "5": table = "u_outindentsetsub"; break;
            }
            // Plans and production orders share one statement, with the line table filled in
            // through {0}.
            if (p.Get("states").Value == "1" || p.Get("states").Value == "2")
            {
                // The CTE gathers the bill's lines with their style, color and size ids. Totals
                // and style attributes are then aggregated per styleid and colorid, and xuhao
                // numbers the groups in that same order.
                sqlBuilder.AppendLine(string.Format(
            @"
WITH sub AS 
(
	SELECT a.clothing_id,a.nums,a.j_price,a.x_price,a.s_price,a.discount, a.j_cost,
		b.style_id,b.color_id,b.size_id,b.rptsize_id,a.comment
	FROM {0} a,dbo.b_clothing b
	WHERE a.code=@id and a.clothing_id=b.id
	) 
SELECT row_number()over(order by b.styleid,c.colorid)xuhao, b.styleid,max(b.s_name) AS style_name,max(b.helpid) AS style_help,
	c.colorid,max(c.colorname) AS color_name,
    max(a.rptsize_id)rptsize_id,sum(a.nums)nums,
	sum(a.j_price)j_price,max(a.x_price)x_price,sum(a.s_price)s_price,max(a.discount)discount,
	sum(a.nums*a.x_price) AS xpsums,sum(a.nums*a.s_price) AS spsums, max(a.j_cost)j_cost,sum(a.nums*a.j_cost) AS jhsums,
	max(e.[name]) AS brand_name ,
    max(b.[st_year])st_year ,
    max(b.[st_month])st_month ,
    max(b.[st_dl] )st_dl,
    max(b.[st_xl] )st_xl,
    max(b.[st_cloth])st_cloth ,
    max(b.[st_xz] )st_xz,
    max(b.[st_type])st_type ,
    max(b.[st_sex] )st_sex,
    max(b.[st_pitch] )st_pitch,
    max(b.[st_patern])st_patern ,
    max(b.[st_bd] )st_bd,
    max(b.[st_selltype])st_selltype ,
    max(b.[st_form]) st_form,
    max(b.[st_stylist])st_stylist ,
    max(b.[st_price] )st_price,
    max(b.[unit])unit,
    max(b.[comment]) AS style_comment,
    max(b.x_price) AS style_xprice
", table));

                // Appends one column per size. Each column sums nums for lines whose size_id
                // equals that size's id and is named k plus the size code. For example, a size
                // with id 7 and sizeid M gives SUM(case when a.size_id=7 then a.nums end)kM. A
                // size absent from a group yields NULL.
                foreach (DbObject o in size)
                {
                    sqlBuilder.AppendLine(string.Format(@",SUM(case when a.size_id={0} then a.nums end)k{1}", o.GetString("id"), o.GetString("sizeid")));
                }
                // The inner joins to style, color, size and brand drop lines whose clothing has no
                // match in any of them.
                sqlBuilder.AppendLine(@" ,max(a.comment) AS bill_style_comment
FROM sub a,dbo.b_style b,dbo.b_color c,dbo.b_size d,b_looksub e
WHERE a.style_id=b.id AND a.color_id=c.id AND a.size_id=d.id and b.brand_id=e.id
group by  b.styleid,c.colorid
");
            }
            else if (p.Get("states").Value == "3")
            {
                // Purchase receipts start from the bill header and left join the lines. They add
                // the box number from the style line and a seat code: the highest seatid among
                // seat records for the bill's depot and that clothing.
                sqlBuilder.AppendLine(
            @"
WITH sub AS 
(
	SELECT t1.boxid AS show_boxid,a.clothing_id,a.nums,a.j_price,a.x_price,a.s_price,a.discount,a.j_cost,
		b.style_id,b.color_id,b.size_id,b.rptsize_id,c.depot_id,a.comment,
		    (
        SELECT MAX(bs.seatid)
        FROM view_depot_clothing_seat vdcs
        INNER JOIN b_seat bs ON bs.id = vdcs.seat_id
        WHERE vdcs.depot_id = c.depot_id AND vdcs.clothing_id = a.clothing_id
    ) AS seatid
	FROM u_indepot c
	LEFT JOIN u_indepotsub a ON a.code = c.id
	LEFT JOIN dbo.b_clothing b ON a.clothing_id=b.id
	LEFT JOIN dbo.u_indepotstyle t1 ON c.id = t1.code AND a.style_code=t1.id
	WHERE c.id = @id
	) 
SELECT  row_number()over(order by b.styleid,c.colorid)xuhao,max(a.show_boxid)show_boxid,b.styleid,max(b.s_name) AS style_name,max(b.helpid) AS style_help,
	c.colorid,max(c.colorname) AS color_name,
    max(a.rptsize_id)rptsize_id,max(seatid)seatid,sum(a.nums)nums,
	sum(a.j_price)j_price,max(a.x_price)x_price,sum(a.s_price)s_price,max(a.discount)discount,
	sum(a.nums*a.x_price) AS xpsums,sum(a.nums*a.s_price) AS spsums, max(a.j_cost)j_cost,sum(a.nums*a.j_cost) AS jhsums,
	max(e.[name]) AS brand_name ,
    max(b.[st_year])st_year ,
    max(b.[st_month])st_month ,
    max(b.[st_dl] )st_dl,
    max(b.[st_xl] )st_xl,
    max(b.[st_cloth])st_cloth ,
    max(b.[st_xz] )st_xz,
    max(b.[st_type])st_type ,
    max(b.[st_sex] )st_sex,
    max(b.[st_pitch] )st_pitch,
    max(b.[st_patern])st_patern ,
    max(b.[st_bd] )st_bd,
    max(b.[st_selltype])st_selltype ,
    max(b.[st_form]) st_form,
    max(b.[st_stylist])st_stylist ,
    max(b.[st_price] )st_price,
    max(b.[unit])unit,
    max(b.[comment]) AS style_comment,
    max(b.x_price) AS style_xprice
");

                // Receipt size columns are built the same way, so they must come from the same
                // bill's GetSize result with states 3.
                foreach (DbObject o in size)
                {
                    sqlBuilder.AppendLine(string.Format(@",SUM(case when a.size_id={0} then a.nums end)k{1}", o.GetString("id"), o.GetString("sizeid")));
                }
                sqlBuilder.AppendLine(@",max(a.comment) AS bill_style_comment
FROM sub a,dbo.b_style b,dbo.b_color c,dbo.b_size d,b_looksub e
WHERE a.style_id=b.id AND a.color_id=c.id AND a.size_id=d.id and b.brand_id=e.id
group by  b.styleid,c.colorid
");
            }
            else if (p.Get("states").Value == "4")
            {
                // Sales add the box number of the matching sales style line and, further down, the
                // supplier name. They left join style, color, size, brand and supplier, so lines
                // with a missing reference stay in the report.
                sqlBuilder.AppendLine(
            @"
WITH sub AS 
(
	SELECT c.boxid as show_boxid,a.clothing_id,a.nums,a.j_price,a.x_price,a.s_price,a.discount,a.j_cost,
		b.style_id,b.color_id,b.size_id,b.rptsize_id,a.comment
	FROM u_sellsub a
    left join dbo.b_clothing b on a.clothing_id=b.id
    left join u_sellstyle c on c.code = @id and a.style_code = c.id
	WHERE a.code=@id and a.clothing_id=b.id
	) 
SELECT  row_number()over(order by b.styleid,c.colorid)xuhao,max(a.show_boxid)show_boxid,b.styleid,max(b.s_name) AS style_name,max(b.helpid) AS style_help,
	c.colorid,max(c.colorname) AS color_name,
    max(a.rptsize_id)rptsize_id,
	sum(a.j_price)j_price,max(a.x_price)x_price,sum(a.s_price)s_price,max(a.discount)discount,sum(a.nums)nums,
	sum(a.nums*a.x_price) AS xpsums,sum(a.nums*a.s_price) AS spsums, max(a.j_cost)j_cost,sum(a.nums*a.j_cost) AS jhsums,
	max(e.[name]) AS brand_name ,
    max(b.[st_year])st_year ,
    max(b.[st_month])st_month ,
    max(b.[st_dl] )st_dl,
    max(b.[st_xl] )st_xl,
    max(b.[st_cloth])st_cloth ,
    max(b.[st_xz] )st_xz,
    max(b.[st_type])st_type ,
    max(b.[st_sex] )st_sex,
    max(b.[st_pitch] )st_pitch,
    max(b.[st_patern])st_patern ,
    max(b.[st_bd] )st_bd,
    max(b.[st_selltype])st_selltype ,
    max(b.[st_form]) st_form,
    max(b.[st_stylist])st_stylist ,
    max(b.[st_price] )st_price,
    max(b.[unit])unit,
    max(b.[comment]) AS style_comment,
    max(b.x_price) AS style_xprice,
    max(f.s_name) supplier_name
");

                // The size columns for sales are built as in the other branches.
                foreach (DbObject o in size)
                {
                    sqlBuilder.AppendLine(string.Format(@",SUM(case when a.size_id={0} then a.nums end)k{1}", o.GetString("id"), o.GetString("sizeid")));
                }
                // With left joins, lines whose style or color is missing fall into a group with a
                // NULL styleid or colorid instead of being dropped.
                sqlBuilder.AppendLine(@",max(a.comment) AS bill_style_comment
FROM sub a 
left join dbo.b_style b on a.style_id=b.id
left join dbo.b_color c on a.color_id=c.id 
left join dbo.b_size d on a.size_id=d.id
LEFT join b_looksub e on  b.brand_id=e.id
left join b_supplier f on  b.supplier_id=f.id
group by  b.styleid,c.colorid
");
            }
            else if (p.Get("states").Value == "5")
            {
                // Transfers look up the seat code through the bill header's depot_id, as receipts
                // do.
                sqlBuilder.AppendLine(
            @"
WITH sub AS 
            (
            	SELECT a.clothing_id,a.nums,a.j_price,a.x_price,a.s_price,a.discount,a.j_cost, 
    (
        SELECT MAX(bs.seatid)
        FROM view_depot_clothing_seat vdcs
        INNER JOIN b_seat bs ON bs.id = vdcs.seat_id
        WHERE vdcs.depot_id = c.depot_id AND vdcs.clothing_id = a.clothing_id
    ) AS seatid,
            		b.style_id,b.color_id,b.size_id,b.rptsize_id,c.depot_id,a.comment
            	FROM u_outindentsetsub a,dbo.b_clothing b,u_outindentset c
            	WHERE a.code=@id and a.clothing_id=b.id and a.code=c.id
	) 
SELECT  row_number()over(order by b.styleid,c.colorid)xuhao,b.styleid,max(b.s_name) AS style_name,max(b.helpid) AS style_help,
	c.colorid,max(c.colorname) AS color_name,
    max(a.rptsize_id)rptsize_id,max(seatid)seatid,sum(a.nums)nums,
	sum(a.j_price)j_price,max(a.x_price)x_price,sum(a.s_price)s_price,max(a.discount)discount,
	sum(a.nums*a.x_price) AS xpsums,sum(a.nums*a.s_price) AS spsums, max(a.j_cost)j_cost,sum(a.nums*a.j_cost) AS jhsums,
	max(e.[name]) AS brand_name ,max(seatid)seatid,
    max(b.[st_year])st_year ,
    max(b.[st_month])st_month ,
    max(b.[st_dl] )st_dl,
    max(b.[st_xl] )st_xl,
    max(b.[st_cloth])st_cloth ,
    max(b.[st_xz] )st_xz,
    max(b.[st_type])st_type ,
    max(b.[st_sex] )st_sex,
    max(b.[st_pitch] )st_pitch,
    max(b.[st_patern])st_patern ,
    max(b.[st_bd] )st_bd,
    max(b.[st_selltype])st_selltype ,
    max(b.[st_form]) st_form,
    max(b.[st_stylist])st_stylist ,
    max(b.[st_price] )st_price,
    max(b.[unit])unit,
    max(b.[comment]) AS style_comment,
    max(b.x_price) AS style_xprice
");

                // The size columns for transfers are built as in the other branches.
                foreach (DbObject o in size)
                {
                    sqlBuilder.AppendLine(string.Format(@",SUM(case when a.size_id={0} then a.nums end)k{1}", o.GetString("id"), o.GetString("sizeid")));
                }
                sqlBuilder.AppendLine(@",max(a.comment) AS bill_style_comment
FROM sub a,dbo.b_style b,dbo.b_color c,dbo.b_size d,b_looksub e
WHERE a.style_id=b.id AND a.color_id=c.id AND a.size_id=d.id and b.brand_id=e.id
group by  b.styleid,c.colorid
");
            }
            // Every branch uses @id, the bill id read from the "id" parameter at the start.
            return sqlBuilder.Query(new { id = id });
        }

        /// <summary>
        /// 订货计划一横报表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray QueryoneReport(Cloud.Public.DbReport db, CloudParamEntity p, DbArray size)
        {
            // Builds a report with one row per clothing item on a bill, with no size pivot. Rows
            // are numbered by style, color, size showorder and size code. states picks the bill
            // type as in QuerytwoReport.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            string table = "";
            string id = p.Get("id").Value;
            // As in QuerytwoReport, the table name is used only by the states 1 and 2 branch.
            switch (p.Get("states").Value)
            {
                case "1": table = "u_plansub"; break;
                case "2": table = "u_makesub"; break;
                case "3": table = "u_indepotsub"; break;
                case "4": table = "u_sellsub"; break;
                case "5": table = "u_outindentsetsub"; break;
            }

            // cznums and nums are both SUM(nums). stock_nums and cy_nums are always 0, so every
            // bill type returns the same columns.
            if (p.Get("states").Value == "1" || p.Get("states").Value == "2")
            {
                // The inner-join form leaves out lines whose clothing, style, color, size or brand
                // is missing.
                sqlBuilder.AppendLine(string.Format(
                    @"
SELECT row_number()over(order by c.styleid,d.colorid,MAX(e.showorder),e.sizeid)xuhao,a.clothing_id,b.clothingid,c.styleid,c.s_name AS style_name,image_url,
	d.colorid,d.colorname color_name ,e.sizeid,
    SUM(a.nums) AS cznums,SUM(a.nums) AS nums,
    MAX(a.j_price) AS j_price,MAX(a.j_cost) AS j_cost,
	MAX(a.x_price) AS x_price,MAX(a.s_price) AS s_price,
	MAX(a.discount) AS discount,0 as stock_nums,0 as cy_nums,
    sum(a.nums*a.s_price) as spsums,sum(a.nums*a.j_cost) as jhsums,max(a.comment) as comment,
    f.[name] AS brand_name ,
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
    c.[st_stylist],c.rptsizegrp_id,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment

FROM {0} a,b_clothing b,b_style c,b_color d,b_size  e,b_looksub f
WHERE a.code = @id and a.clothing_id=b.id AND b.style_id=c.id AND b.color_id=d.id
	AND b.size_id = e.id and c.brand_id=f.id
GROUP BY a.clothing_id,b.clothingid,c.styleid,c.s_name,image_url,
	d.colorid,d.colorname,e.sizeid	,f.[name] ,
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
    c.[st_stylist],c.rptsizegrp_id,
    c.[st_price] ,
    c.[unit],
    c.[comment]
", table));
            }
            else if (p.Get("states").Value == "3")
            {
                // Receipts add show_boxid from the line's style row and group by it. The same
                // clothing packed in two boxes therefore gives two rows.
                sqlBuilder.AppendLine(
                    @"
SELECT row_number()over(order by c.styleid,d.colorid,MAX(e.showorder),e.sizeid)xuhao,t2.boxid as show_boxid,a.clothing_id,b.clothingid,c.styleid,c.s_name AS style_name,image_url,
	d.colorid,d.colorname color_name ,e.sizeid,
    SUM(a.nums) AS cznums,SUM(a.nums) AS nums,
    MAX(a.j_price) AS j_price,MAX(a.j_cost) AS j_cost,
	MAX(a.x_price) AS x_price,MAX(a.s_price) AS s_price,
	MAX(a.discount) AS discount,0 as stock_nums,0 as cy_nums,
    sum(a.nums*a.s_price) as spsums,sum(a.nums*a.j_cost) as jhsums,max(a.comment) as comment,
f.[name] AS brand_name ,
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
    c.[st_stylist],c.rptsizegrp_id,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
FROM dbo.u_indepotsub a
LEFT JOIN b_clothing b(NOLOCK) ON a.clothing_id=b.id
LEFT JOIN b_style c(NOLOCK) ON b.style_id=c.id
LEFT JOIN b_color d(NOLOCK) ON b.color_id=d.id
LEFT JOIN b_size  e(NOLOCK) ON  b.size_id = e.id
LEFT JOIN b_looksub f(NOLOCK) ON c.brand_id=f.id
LEFT JOIN dbo.u_indepotstyle t2 ON t2.id = a.style_code
WHERE a.code=@id
GROUP BY t2.boxid,a.clothing_id,b.clothingid,c.styleid,c.s_name,image_url,
	d.colorid,d.colorname,e.sizeid	,f.[name] ,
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
    c.[st_stylist],c.rptsizegrp_id,
    c.[st_price] ,
    c.[unit],
    c.[comment]
");
            }
            else if (p.Get("states").Value == "4")
            {
                // Sales use left joins and add the supplier name. The supplier is grouped too, so
                // each clothing item still gives a single row.
                sqlBuilder.AppendLine(
                    @"
SELECT row_number()over(order by c.styleid,d.colorid,MAX(e.showorder),e.sizeid)xuhao,a.clothing_id,b.clothingid,c.styleid,c.s_name AS style_name,image_url,
	d.colorid,d.colorname color_name ,e.sizeid,
    SUM(a.nums) AS cznums,SUM(a.nums) AS nums,
    MAX(a.j_price) AS j_price,MAX(a.j_cost) AS j_cost,
	MAX(a.x_price) AS x_price,MAX(a.s_price) AS s_price,
	MAX(a.discount) AS discount,0 as stock_nums,0 as cy_nums,
    sum(a.nums*a.s_price) as spsums,sum(a.nums*a.j_cost) as jhsums,max(a.comment) as comment,
f.[name] AS brand_name ,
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
    c.[st_stylist],c.rptsizegrp_id,
    c.[st_price] ,
    c.[unit],g.s_name supplier_name,
    c.[comment] AS style_comment
FROM dbo.u_sellsub a left join  b_clothing b on a.clothing_id=b.id
LEFT join b_style c on b.style_id=c.id 
LEFT join b_color d on b.color_id=d.id
left join b_size  e on b.size_id = e.id 
left join b_looksub f on  c.brand_id=f.id
left join b_supplier g on g.id=c.supplier_id
WHERE a.code =@id 
GROUP BY a.clothing_id,b.clothingid,c.styleid,c.s_name,image_url,
	d.colorid,d.colorname,e.sizeid	,f.[name] ,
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
    c.[st_stylist],c.rptsizegrp_id,
    c.[st_price] ,
    c.[unit],
    c.[comment],
    g.s_name 
");
            }
            else if (p.Get("states").Value == "5")
            {
                // Transfers use the same inner-join form as plans and production orders.
                sqlBuilder.AppendLine(
                    @"
SELECT row_number()over(order by c.styleid,d.colorid,MAX(e.showorder),e.sizeid)xuhao,a.clothing_id,b.clothingid,c.styleid,c.s_name AS style_name,image_url,
	d.colorid,d.colorname color_name ,e.sizeid,
    SUM(a.nums) AS cznums,SUM(a.nums) AS nums,
    MAX(a.j_price) AS j_price,MAX(a.j_cost) AS j_cost,
	MAX(a.x_price) AS x_price,MAX(a.s_price) AS s_price,
	MAX(a.discount) AS discount,0 as stock_nums,0 as cy_nums,
    sum(a.nums*a.s_price) as spsums,sum(a.nums*a.j_cost) as jhsums,max(a.comment) as comment,
f.[name] AS brand_name ,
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
    c.[st_stylist],c.rptsizegrp_id,
    c.[st_price] ,
    c.[unit],
    c.[comment] AS style_comment
FROM dbo.u_outindentsetsub a,b_clothing b,b_style c,b_color d,b_size  e,b_looksub f
WHERE a.code =@id and a.clothing_id=b.id AND b.style_id=c.id AND b.color_id=d.id
	AND b.size_id = e.id and c.brand_id=f.id
GROUP BY a.clothing_id,b.clothingid,c.styleid,c.s_name,image_url,
	d.colorid,d.colorname,e.sizeid	,f.[name] ,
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
    c.[st_stylist],c.rptsizegrp_id,
    c.[st_price] ,
    c.[unit],
    c.[comment]

");
            }
            // Any states outside 1–5 reaches this call with no SQL appended.
            return sqlBuilder.Query(new { id = id });
        }

        /// <summary>
        /// 盘点报表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray QueryPDReport(Cloud.Public.DbReport db, CloudParamEntity p, DbArray pd_size, DbArray kc_size, DbArray cy_size)
        {
            // Builds the inventory count report per style and color, with size columns for
            // counted, stock and difference quantities. The three size arrays are expected from
            // GetSize with states 6, GetSkSize and GetCySize for the same bill.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            string id = p.Get("id").Value;
            // When filter_inventory_cyview is true, only rows with a difference quantity are kept.
            bool FilterCyview = p.Get("filter_inventory_cyview").AsBoolean;

            // Builds #billsub with up to three rows per bill line, each tagged with a d_type text
            // label and type_sort: 1 for the counted quantity in pd_nums, 2 for the stock quantity
            // k_num in kc_nums, and 3 for the difference in cy_nums. The drop first lets the batch
            // run again on the same connection without failing at CREATE.
            sqlBuilder.AppendLine(
            @"
IF OBJECT_ID('tempdb..#billsub') <> 0
DROP TABLE #billsub;
CREATE TABLE #billsub
 (
   clothing_id VARCHAR(50) ,
   d_type VARCHAR(50) ,
   nums NUMERIC(18,6) ,
   j_cost NUMERIC(18,6),
   j_price NUMERIC(18,6), 
   x_price NUMERIC(18,6),
   s_price NUMERIC(18,6),
   discount NUMERIC(18,6),
	style_id VARCHAR(50),
	color_id VARCHAR(50),
	size_id VARCHAR(50),
    type_sort int,
pd_nums NUMERIC(18,6) ,
kc_nums NUMERIC(18,6) ,
cy_nums NUMERIC(18,6) ,
    rptsize_id int,
    style_xprice NUMERIC(18,6)
 );

insert into #billsub (clothing_id,d_type,nums,j_price,x_price,s_price,discount,
		style_id,color_id,size_id,type_sort,pd_nums,rptsize_id,style_xprice)
 SELECT a.clothing_id,'盘点数量',a.nums,a.j_price,a.x_price,a.s_price,a.discount,
		b.style_id,b.color_id,b.size_id,1 as type_sort,a.nums as pd_nums,b.rptsize_id,
        a.x_price
	FROM u_inventorysub a,dbo.b_clothing b
	WHERE  a.clothing_id=b.id and a.code=@id

insert into #billsub (clothing_id,d_type,nums,j_price,x_price,s_price,discount,
		style_id,color_id,size_id,type_sort,kc_nums,rptsize_id,style_xprice)
 SELECT a.clothing_id,'库存数量',a.k_num as nums,a.j_price,a.x_price,a.s_price,a.discount,
		b.style_id,b.color_id,b.size_id,2 as type_sort,a.k_num as kc_nums,b.rptsize_id,a.x_price
	FROM u_inventorysub a,dbo.b_clothing b
	WHERE  a.clothing_id=b.id and a.code=@id
   ");
            // This check runs at once while the SQL is being built, before the report batch. For
            // bills with d_type 3 to 5 no difference rows are added.
            if (!db.ExistsSql("SELECT top 1 1 FROM u_inventory WHERE id=@id AND d_type between 3 and 5;", new { id = id }))//如果是出入库单查询只出盘点数量及库存数量
            {
                // Difference rows are added only when the bill has cyref = 1.
                if (db.ExistsSql("SELECT top 1 1 FROM u_inventory WHERE id=@id AND cyref=1", new { id = id }))//是否带出差异数量
                {
                    // Difference rows leave style_xprice NULL, and every row type leaves j_cost in
                    // #billsub empty.
                    sqlBuilder.AppendLine(
                        @"insert into #billsub (clothing_id,d_type,nums,j_price,x_price,s_price,discount,
		style_id,color_id,size_id,type_sort,cy_nums,rptsize_id)
 SELECT a.clothing_id,'差异数量',a.dnums as nums,a.j_price,a.x_price,a.s_price,a.discount,
		b.style_id,b.color_id,b.size_id,3 as type_sort,a.dnums as cy_nums,b.rptsize_id
	FROM u_inventorysub a,dbo.b_clothing b
	WHERE a.clothing_id=b.id and a.code=@id");
                }
            }
            // Joins #billsub to style, color, size and brand into #count. xpsums and spsums are
            // filled only for counted rows, and damount is cy_nums times j_price, which is
            // non-NULL only for difference rows. Rows where all three quantities are zero or NULL
            // are then deleted, so a line counted 0 with stock 0 disappears.
            sqlBuilder.AppendLine(@"
if object_id('tempdb..#count')<>0 drop table #count;
SELECT b.styleid,b.s_name AS style_name,case isnull(b.st_wl,0) when 0 then '否' else '是' end as st_wl,b.helpid AS style_help,
	c.colorid,c.colorname AS color_name,d.sizeid,d.showorder AS size_order,
	a.nums,a.j_price,a.x_price,a.s_price,a.discount,
CONVERT(money,a.nums*(case when a.d_type='盘点数量' then a.x_price end)) as xpsums,
CONVERT(money,a.nums*(case when a.d_type='盘点数量' then a.s_price end)) as spsums,
a.d_type,a.type_sort,b.j_cost,a.nums*b.j_cost AS jhsums,
a.pd_nums,
a.kc_nums,
a.cy_nums,
	e.[name] AS brand_name ,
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
    b.[comment] AS style_comment,
    (a.cy_nums * a.j_price) damount,
    a.rptsize_id,a.style_xprice
INTO #count
FROM #billsub a,dbo.b_style b,dbo.b_color c,dbo.b_size d,b_looksub e
WHERE a.style_id=b.id AND a.color_id=c.id AND a.size_id=d.id and b.brand_id=e.id;

delete a from #count a where isnull(a.pd_nums,0) = 0 and isnull(a.kc_nums,0) = 0 and isnull(a.cy_nums,0) = 0;
");
            // If no difference rows were inserted, this delete leaves #count empty and the report
            // has no rows.
            if (FilterCyview)
            {
                sqlBuilder.AppendLine(@" delete from #count where isnull(cy_nums,0) = 0; ");
            }
            // Groups #count per styleid and colorid. Quantities are summed per type, and xuhao
            // numbers the groups by style and color.
            sqlBuilder.AppendLine(
        @"
select row_number()over(order by styleid,colorid)xuhao,styleid,max(style_name)style_name,max(st_wl)st_wl,max(style_help)style_help,colorid,max(color_name)color_name,
sum(nums)nums,max(j_price)j_price,max(x_price)x_price,max(s_price)s_price,sum(kc_nums)kc_nums,MAX(j_cost)j_cost,SUM(jhsums)jhsums,
max(discount)discount,sum(xpsums)xpsums,sum(spsums)spsums,sum(pd_nums)pd_nums,sum(cy_nums)cy_nums
     ");


            // The counted columns are named pd_ plus the size code and match on sizeid text, not
            // on size id. For example, counted 3 and stock 5 in size M give pd_M = 3 and kc_M = 5.
            foreach (DbObject o in pd_size)
            {
                sqlBuilder.AppendLine(string.Format(@",SUM(case when d_type='盘点数量' and sizeid='{0}' then pd_nums end )pd_{1}", o.GetString("sizeid"), o.GetString("sizeid")));
            }
            // Stock columns are named kc_ plus the size code and use kc_nums.
            foreach (DbObject o in kc_size)
            {
                sqlBuilder.AppendLine(string.Format(@",SUM(case when d_type='库存数量' and sizeid='{0}' then kc_nums end) kc_{1}", o.GetString("sizeid"), o.GetString("sizeid")));
            }
            // Difference columns are named cy_ plus the size code. Since cy_size comes from
            // GetCySize, sizes with no difference get no column.
            foreach (DbObject o in cy_size)
            {
                sqlBuilder.AppendLine(string.Format(@",SUM(case when d_type='差异数量' and sizeid='{0}' then cy_nums end )cy_{1}", o.GetString("sizeid"), o.GetString("sizeid")));
            }

            // Style attributes are taken with max, as they are equal for all rows of one style.
            // damount adds up the difference amounts of the group.
            sqlBuilder.AppendLine(
        @"
     ,max(brand_name)brand_name ,
     max([st_year])st_year,
     max([st_month])st_month,
     max([st_dl])st_dl,
     max([st_xl])st_xl,
     max([st_cloth])st_cloth,
     max([st_xz])st_xz,
     max([st_type])st_type,
     max([st_sex])st_sex,
     max([st_pitch])st_pitch,
     max([st_patern])st_patern,
     max([st_bd])st_bd,
     max([st_selltype])st_selltype,
     max([st_form])st_form,
     max([st_stylist])st_stylist,
     max([st_price])st_price,
     max([unit])unit,
     max(style_comment)style_comment,
     sum(damount)damount,
    max(rptsize_id)rptsize_id,max(style_xprice)style_xprice
from #count 
group by styleid,colorid
");
            // The batch runs as one query, binding @id for the inserts and existence checks inside
            // it.
            return sqlBuilder.Query(new { id = id });
        }

        /// <summary>
        /// 盘点单据盘点报表单横
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbArray QueryPDOneReport(Cloud.Public.DbReport db, CloudParamEntity p)
        {
            // Builds the same #count rows as QueryPDReport but returns them without grouping or
            // size columns. Each clothing item gives one row per quantity type, numbered by style
            // and color.
            SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
            string id = p.Get("id").Value;
            // The difference-only filter works as in QueryPDReport.
            bool FilterCyview = p.Get("filter_inventory_cyview").AsBoolean;

            // This #billsub build is the same as in QueryPDReport, so any change to one should be
            // made in both.
            sqlBuilder.AppendLine(
            @"
IF OBJECT_ID('tempdb..#billsub') <> 0
DROP TABLE #billsub;
CREATE TABLE #billsub
 (
   clothing_id VARCHAR(50) ,
   d_type VARCHAR(50) ,
   nums NUMERIC(18,6) ,
   j_cost NUMERIC(18,6),
   j_price NUMERIC(18,6), 
   x_price NUMERIC(18,6),
   s_price NUMERIC(18,6),
   discount NUMERIC(18,6),
	style_id VARCHAR(50),
	color_id VARCHAR(50),
	size_id VARCHAR(50),
    type_sort int,
pd_nums NUMERIC(18,6) ,
kc_nums NUMERIC(18,6) ,
cy_nums NUMERIC(18,6) ,
    rptsize_id int,
    style_xprice NUMERIC(18,6)
 );

insert into #billsub (clothing_id,d_type,nums,j_price,x_price,s_price,discount,
		style_id,color_id,size_id,type_sort,pd_nums,rptsize_id,style_xprice)
 SELECT a.clothing_id,'盘点数量',a.nums,a.j_price,a.x_price,a.s_price,a.discount,
		b.style_id,b.color_id,b.size_id,1 as type_sort,a.nums as pd_nums,b.rptsize_id,
        a.x_price
	FROM u_inventorysub a,dbo.b_clothing b
	WHERE  a.clothing_id=b.id and a.code=@id

insert into #billsub (clothing_id,d_type,nums,j_price,x_price,s_price,discount,
		style_id,color_id,size_id,type_sort,kc_nums,rptsize_id,style_xprice)
 SELECT a.clothing_id,'库存数量',a.k_num as nums,a.j_price,a.x_price,a.s_price,a.discount,
		b.style_id,b.color_id,b.size_id,2 as type_sort,a.k_num as kc_nums,b.rptsize_id,a.x_price
	FROM u_inventorysub a,dbo.b_clothing b
	WHERE  a.clothing_id=b.id and a.code=@id
   ");
            // Bills with d_type 3 to 5 again get no difference rows. This is checked before the
            // batch is sent.
            if (!db.ExistsSql("SELECT top 1 1 FROM u_inventory WHERE id=@id AND d_type between 3 and 5;", new { id = id }))//如果是出入库单查询只出盘点数量及库存数量
            {
                if (db.ExistsSql("SELECT top 1 1 FROM u_inventory WHERE id=@id AND cyref=1", new { id = id }))//是否带出差异数量
                {
                    sqlBuilder.AppendLine(
                        @"insert into #billsub (clothing_id,d_type,nums,j_price,x_price,s_price,discount,
		style_id,color_id,size_id,type_sort,cy_nums,rptsize_id)
 SELECT a.clothing_id,'差异数量',a.dnums as nums,a.j_price,a.x_price,a.s_price,a.discount,
		b.style_id,b.color_id,b.size_id,3 as type_sort,a.dnums as cy_nums,b.rptsize_id
	FROM u_inventorysub a,dbo.b_clothing b
	WHERE a.clothing_id=b.id and a.code=@id");
                }
            }
            // Rows with all three quantities zero or NULL are deleted here, as in QueryPDReport.
            sqlBuilder.AppendLine(@"
if object_id('tempdb..#count')<>0 drop table #count;
SELECT b.styleid,b.s_name AS style_name,case isnull(b.st_wl,0) when 0 then '否' else '是' end as st_wl,b.helpid AS style_help,
	c.colorid,c.colorname AS color_name,d.sizeid,d.showorder AS size_order,
	a.nums,a.j_price,a.x_price,a.s_price,a.discount,
CONVERT(money,a.nums*(case when a.d_type='盘点数量' then a.x_price end)) as xpsums,
CONVERT(money,a.nums*(case when a.d_type='盘点数量' then a.s_price end)) as spsums,
a.d_type,a.type_sort,b.j_cost,a.nums*b.j_cost AS jhsums,
a.pd_nums,
a.kc_nums,
a.cy_nums,
	e.[name] AS brand_name ,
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
    b.[comment] AS style_comment,
    (a.cy_nums * a.j_price) damount,
    a.rptsize_id,a.style_xprice
INTO #count
FROM #billsub a,dbo.b_style b,dbo.b_color c,dbo.b_size d,b_looksub e
WHERE a.style_id=b.id AND a.color_id=c.id AND a.size_id=d.id and b.brand_id=e.id;

delete a from #count a where isnull(a.pd_nums,0) = 0 and isnull(a.kc_nums,0) = 0 and isnull(a.cy_nums,0) = 0;
");
            // Keeping only difference rows also removes every counted and stock row from this flat
            // list.
            if (FilterCyview)
            {
                sqlBuilder.AppendLine(@" delete from #count where isnull(cy_nums,0) = 0; ");
            }
            // Rows that share a style and color get consecutive xuhao values, but their order
            // within that pair is not fixed.
            sqlBuilder.AppendLine(
        @" select row_number()over(order by styleid,colorid)xuhao,*  from #count ");
            // Returns all columns of #count, including d_type and type_sort, so the caller can
            // tell the row types apart.
            return sqlBuilder.Query(new { id = id });
        }
    }
}
