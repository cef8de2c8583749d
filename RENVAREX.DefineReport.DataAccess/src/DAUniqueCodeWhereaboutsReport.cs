/*
 * Builds and runs one T-SQL batch that lists, for each tmid recorded in tm_formlist within a date
 * range, the bills it appears on, with out and in times, operators and locations. AddMainData
 * stages the matching records in #temp_base. It then appends one block per enabled document type;
 * each block joins those records to that type's bill table and the permission tables and pools its
 * rows into #temp_main. Product, supplier and depot names are then resolved into #temp_data, and
 * numbered rows are written into the builder's result table, whose name is returned. Of the other
 * three methods, two only build text or fragment objects, while GetSuppDepotScreen runs three
 * small permission queries to decide which EXISTS filters to return.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// 唯一码去向报表
    /// </summary>
    public class DAUniqueCodeWhereaboutsReport
    {
        /// <summary>
        /// 插入唯一码去向明细数据
        /// </summary>
        public string AddMainData(DbReport db, CloudParamEntity param, string menuids)
        {
            // Every statement is appended to one SqlBuilderEntity, and nothing reaches the
            // database until Execute near the end, so the order of the AppendLine calls is the
            // order of the batch. Each optional AND clause is appended right after the statement
            // it narrows. That is why those statements end in a WHERE clause, even a dummy WHERE 1
            // = 1, before the condition is added.
            var sqlBuilder = new SqlBuilderEntity(db);
            //权限控制
            sqlBuilder.AddPowerSetdpt(param);
            // These permission calls come first because the document blocks below join to #setdpt,
            // #getdpt and #supp. A bill whose depot or supplier id is missing from the table its
            // block joins is dropped by the inner join.
            sqlBuilder.AddPowerGetdpt(param);
            sqlBuilder.AddPowerSupplier(param);
            //选择操作类型
            var mark_all = param.Get("filter_all").ToBool();
            // Each filter_<id> flag enables one document block below. The id in the flag name is
            // the menu id used in that block's WHERE, sometimes together with further ids. A false
            // flag leaves its block out of the batch entirely.
            var menu_1020109 = param.Get("filter_1020109").ToBool();
            var menu_1020111 = param.Get("filter_1020111").ToBool();
            var menu_1020113 = param.Get("filter_1020113").ToBool();
            var menu_1021002 = param.Get("filter_1021002").ToBool();
            var menu_1021003 = param.Get("filter_1021003").ToBool();
            var menu_1021010 = param.Get("filter_1021010").ToBool();
            var menu_1022003 = param.Get("filter_1022003").ToBool();
            var menu_1022004 = param.Get("filter_1022004").ToBool();
            var menu_1022005 = param.Get("filter_1022005").ToBool();
            var menu_1022006 = param.Get("filter_1022006").ToBool();
            var menu_1023001 = param.Get("filter_1023001").ToBool();
            var menu_1023004 = param.Get("filter_1023004").ToBool();
            var menu_1023005 = param.Get("filter_1023005").ToBool();
            var menu_2001001 = param.Get("filter_2001001").ToBool();
            var menu_2001006 = param.Get("filter_2001006").ToBool();
            var menu_2001007 = param.Get("filter_2001007").ToBool();
            var menu_2001008 = param.Get("filter_2001008").ToBool();
            var menu_2001009 = param.Get("filter_2001009").ToBool();
            var menu_2001013 = param.Get("filter_2001013").ToBool();
            var menu_2001014 = param.Get("filter_2001014").ToBool();
            var menu_2001017 = param.Get("filter_2001017").ToBool();
            var menu_1021012 = param.Get("filter_1021012").ToBool();
            var menu_1020108 = param.Get("filter_1020108").ToBool();
            // filter_all switches on all 23 flags and never switches any off, so ticking it alone
            // behaves like ticking every type. Rows still only appear for menu ids that are also
            // in the caller's menuids list, because #temp_base is filtered by that list first.
            if (mark_all)
            {
                menu_1020109 = true;
                menu_1020111 = true;
                menu_1020113 = true;
                menu_1021002 = true;
                menu_1021003 = true;
                menu_1021010 = true;
                menu_1022003 = true;
                menu_1022004 = true;
                menu_1022005 = true;
                menu_1022006 = true;
                menu_1023001 = true;
                menu_1023004 = true;
                menu_1023005 = true;
                menu_2001001 = true;
                menu_2001006 = true;
                menu_2001007 = true;
                menu_2001008 = true;
                menu_2001009 = true;
                menu_2001013 = true;
                menu_2001014 = true;
                menu_2001017 = true;
                menu_1021012 = true;
                menu_1020108 = true;
            }
            // #temp_base holds the records in the date range whose menu is in menuids, with
            // tm_formlist.code renamed to id so each block can join its bill table on b.id = a.id.
            // BETWEEN includes both ends. menuids is spliced in as text, so it must be a
            // comma-separated list of numeric ids such as 1020109,1021002; an empty string yields
            // IN () and the batch fails to parse. The OBJECT_ID check drops any leftover copy so
            // the batch can run again in the same session.
            sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_base') <> 0 DROP TABLE #temp_base;
SELECT a.code AS id,a.clothing_id,a.tmid,a.cr_date,b.menuid,b.menu_name 
INTO #temp_base
FROM @@dblabel.dbo.tm_formlist AS a
INNER JOIN view_menu_list AS b ON a.menuid = b.menuid
WHERE a.cr_date BETWEEN @filter_begdate AND @filter_enddate 
AND a.menuid IN (" + menuids + ")");


            // The search condition is appended only when filter_seach holds non-blank text, and it
            // attaches to the #temp_base SELECT above. The text goes in as the @filter_seach
            // parameter and matches any tmid containing it: A12 matches XA123. Blank text keeps
            // every tmid in the range.
            if (param.Get("filter_seach").Value.Trim().Length > 0)
            {
                sqlBuilder.AppendLine("AND a.tmid LIKE '%' + @filter_seach + '%'");
            }

            // #temp_main is the common shape every document block writes into. cr_date and
            // billcrdate stay DATETIME, while out_date and in_date are strings in style 120 form
            // (yyyy-mm-dd hh:mi:ss), so a block can put an empty string where a side does not
            // apply. setdepot_id and depot_id are BIGINT, so an empty string inserted into them is
            // stored as 0.
            sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_main') <> 0 DROP TABLE #temp_main;
CREATE TABLE #temp_main
(
    menu_name VARCHAR(100),
    tmid VARCHAR(300),
    cr_date DATETIME,
    billcrdate DATETIME,
    cr_name VARCHAR(50),
    comment VARCHAR(300),
    code VARCHAR(100),
    setdepot_id BIGINT,
    depot_id BIGINT,
    clothing_id BIGINT,
    out_date VARCHAR(50),
    out_name VARCHAR(100),
    in_date VARCHAR(50),
    in_name VARCHAR(100),
)");
            // code carries the menu id list for whichever block is being built and is overwritten
            // at the start of each one. A single id is quoted for an = comparison, while a list is
            // placed unquoted inside IN (...), so the form of the WHERE must match the value
            // assigned.
            var code = "";
            // Block for menu 1020109, joined to u_indepot. The bill's supplier_id becomes
            // setdepot_id and its depot_id stays depot_id, checked against #supp and #getdpt, and
            // the bill's sure_date and sure_name fill in_date and in_name. out_date and out_name
            // start empty and are filled by the UPDATE below. That UPDATE is why the rows are
            // staged in #temp1020109 instead of going straight into #temp_main.
            if (menu_1020109)
            {
                code = "1020109";
                // The CONVERT calls give the empty placeholder columns an explicit VARCHAR(50) or
                // VARCHAR(100) type in the table that SELECT INTO creates, so a later UPDATE can
                // store a full date string or name there. Style 120 has no effect on an empty
                // string.
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1020109') <> 0 DROP TABLE #temp1020109
--入库
SELECT b.cz_id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment,b.code,b.supplier_id AS setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),'',120) AS out_date,CONVERT(VARCHAR(100),'') AS out_name,
       CONVERT(VARCHAR(50),b.sure_date,120) AS in_date,b.sure_name AS in_name
INTO #temp1020109
FROM #temp_base AS a
INNER JOIN dbo.u_indepot AS b (NOLOCK) ON b.id = a.id
INNER JOIN #supp AS t1 ON b.supplier_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid = '" + code + "'");

                // Unless filter_states is true, only bills with sure > 0 are kept; with
                // filter_states true, bills with any sure value appear. The same test is read
                // again before each optional clause, so every block applies it to both its SELECT
                // and its UPDATE.
                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }

                // Fills the out side from u_indepotplan, matched through the bill's cz_id rather
                // than its own id. A row with no matching plan, or whose plan fails the sure > 0
                // test, keeps an empty out_date and out_name instead of being removed, because
                // this is an UPDATE and not a join in the SELECT.
                sqlBuilder.AppendLine(@"
--出库
UPDATE a SET a.out_date = CONVERT(VARCHAR(50),b.sure_date,120),a.out_name = b.sure_name
FROM #temp1020109 AS a 
INNER JOIN u_indepotplan AS b ON a.cz_id = b.id
WHERE 1 = 1" );

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }

                // Copies the staged rows into #temp_main using an explicit column list. cz_id is
                // left behind because #temp_main has no column for it.
                sqlBuilder.AppendLine(@"
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp1020109");

            }
            // Menu 1020111 reads u_outdepot with the roles reversed relative to 1020109: the
            // bill's depot_id becomes setdepot_id, checked against #setdpt, and its supplier_id
            // becomes depot_id, checked against #supp. Its sure_date still fills in_date, and the
            // out side comes from u_outdepotplan through cz_id.
            if (menu_1020111)
            {
                code = "1020111";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1020111') <> 0 DROP TABLE #temp1020111
--入库
SELECT b.cz_id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,cr_name,comment,b.code,b.depot_id AS setdepot_id,b.supplier_id AS depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),'',120) AS out_date,CONVERT(VARCHAR(100),'') AS out_name,
       CONVERT(VARCHAR(50),b.sure_date,120) AS in_date,b.sure_name AS in_name
INTO #temp1020111
FROM #temp_base AS a
INNER JOIN dbo.u_outdepot AS b (NOLOCK) ON b.id = a.id
INNER JOIN #supp AS t1 ON b.supplier_id = t1.id
INNER JOIN #setdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid = '" + code + "'");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }

                sqlBuilder.AppendLine(@"
--出库
UPDATE a SET a.out_date = CONVERT(VARCHAR(50),b.sure_date,120),a.out_name = b.sure_name
FROM #temp1020111 AS a 
INNER JOIN u_outdepotplan AS b ON a.cz_id = b.id
WHERE 1 = 1");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }

                sqlBuilder.AppendLine(@"
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp1020111");

            }
            // Menus 1020113 and 3001024 have only one side, so their rows are inserted straight
            // into #temp_main with no staging table or UPDATE. setdepot_id is given '' and
            // out_date and out_name are empty, so the sending location stays blank in the output
            // unless a supplier or depot has id 0. Only #getdpt limits these u_inventory rows.
            if (menu_1020113)
            {
                code = "1020113,3001024";
                sqlBuilder.AppendLine(@"
--入库
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT a.menu_name,a.tmid,a.cr_date,b.cr_date,b.cr_name,b.comment,b.code,'' AS setdepot_id,b.depot_id,a.clothing_id,
       '' AS out_date,'' AS out_name,
       CONVERT(VARCHAR(50),b.sure_date,120) AS in_date,b.sure_name AS in_name
FROM #temp_base AS a
INNER JOIN dbo.u_inventory AS b (NOLOCK) ON b.id = a.id
INNER JOIN #getdpt AS t1 ON b.depot_id = t1.id
WHERE a.menuid IN (" + code + ")");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }

            }
            // Menu 1021002 reads u_sell and requires both setdepot_id in #setdpt and depot_id in
            // #getdpt. The SELECT fills the out side from sure_date and sure_name. The UPDATE then
            // re-reads the same u_sell row by id to take getsure_date and getsure_name as the in
            // side.
            if (menu_1021002)
            {
                code = "1021002";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1021002') <> 0 DROP TABLE #temp1021002
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment,b.code,b.setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       CONVERT(VARCHAR(50),'',120) AS in_date,CONVERT(VARCHAR(100),'') AS in_name
INTO #temp1021002
FROM #temp_base AS a
INNER JOIN dbo.u_sell AS b (NOLOCK) ON b.id = a.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid = '" + code + "'");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }

                sqlBuilder.AppendLine(@"
--入库
UPDATE a SET a.in_date = CONVERT(VARCHAR(50),b.getsure_date,120),a.in_name = b.getsure_name
FROM #temp1021002 AS a 
INNER JOIN u_sell AS b ON a.id = b.id
WHERE 1 = 1");

                // The in side is gated by its own flag. With filter_states false, in_date and
                // in_name are filled only when get_sure > 0, so a bill that passed sure > 0 but
                // not get_sure > 0 still appears, with an empty in side.
                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.get_sure > 0 ");
                }

                sqlBuilder.AppendLine(@"
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp1021002" );

            }
            // Menu 1021012 repeats the 1021002 pattern against u_selljh. The out side comes from
            // sure_date in the SELECT and the in side from getsure_date on the same row, each
            // gated by its own column.
            if(menu_1021012)
            {
                code = "1021012";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1021012') <> 0 DROP TABLE #temp1021012
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment,b.code,b.setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       CONVERT(VARCHAR(50),'',120) AS in_date,CONVERT(VARCHAR(100),'') AS in_name
INTO #temp1021012
FROM #temp_base AS a
INNER JOIN dbo.u_selljh AS b (NOLOCK) ON b.id = a.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid = '" + code + "'");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }

                sqlBuilder.AppendLine(@"
--入库
UPDATE a SET a.in_date = CONVERT(VARCHAR(50),b.getsure_date,120),a.in_name = b.getsure_name
FROM #temp1021012 AS a 
INNER JOIN u_selljh AS b ON a.id = b.id
WHERE 1 = 1");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.get_sure > 0 ");
                }

                sqlBuilder.AppendLine(@"
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp1021012");

            }
            // Menu 1020108 reads u_indepotplan directly and records only the out side. in_date and
            // in_name stay empty because no UPDATE follows. Supplier permission comes from #supp
            // and depot permission from #getdpt.
            if (menu_1020108)
            {
                code = "1020108";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1020108') <> 0 DROP TABLE #temp1020108
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment,b.code,b.supplier_id AS setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       CONVERT(VARCHAR(50),'',120) AS in_date,CONVERT(VARCHAR(100),'') AS in_name
INTO #temp1020108
FROM #temp_base AS a
INNER JOIN dbo.u_indepotplan AS b (NOLOCK) ON b.id = a.id
INNER JOIN #supp AS t1 ON b.supplier_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid = '" + code + "'");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }

                sqlBuilder.AppendLine(@"
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp1020108");

            }
            // Worked example: with this flag on, code is 1021003,3001010 and the WHERE becomes
            // a.menuid in(1021003,3001010), so bills from both menus pass through one staging
            // table. The remaining steps match those for 1021002.
            if (menu_1021003)
            {
                code = "1021003,3001010";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1021003') <> 0 DROP TABLE #temp1021003
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment,b.code,b.setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       CONVERT(VARCHAR(50),'',120) AS in_date,CONVERT(VARCHAR(100),'') AS in_name
INTO #temp1021003
FROM #temp_base AS a
INNER JOIN dbo.u_sell AS b (NOLOCK) ON b.id = a.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid in(" + code + ")");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }
                sqlBuilder.AppendLine(@"

--入库
UPDATE a SET a.in_date = CONVERT(VARCHAR(50),b.getsure_date,120),a.in_name = b.getsure_name
FROM #temp1021003 AS a 
INNER JOIN u_sell AS b ON a.id = b.id
WHERE 1 = 1");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.get_sure > 0");
                }

                sqlBuilder.AppendLine(@"

INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp1021003");
            }
            // Three menu ids share this u_sell block. If a menu id were listed in two enabled
            // blocks that read the same bill table, its rows would be inserted twice. The id lists
            // assigned to code in this method do not overlap.
            if (menu_1021010)
            {
                code = "1021010,2001010,3001031";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1021010') <> 0 DROP TABLE #temp1021010
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment, b.code,b.setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       CONVERT(VARCHAR(50),'',120) AS in_date,CONVERT(VARCHAR(100),'') AS in_name
INTO #temp1021010
FROM #temp_base AS a
INNER JOIN dbo.u_sell AS b (NOLOCK) ON b.id = a.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid in(" + code + ")");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }
                sqlBuilder.AppendLine(@"

--入库
UPDATE a SET a.in_date = CONVERT(VARCHAR(50),b.getsure_date,120),a.in_name = b.getsure_name
FROM #temp1021010 AS a 
INNER JOIN u_sell AS b ON a.id = b.id
WHERE 1 = 1 ");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.get_sure > 0");
                }
                sqlBuilder.AppendLine(@"

INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp1021010");
            }
            // Menus 1022003 and 1022004 read u_move with the same shape as the u_sell blocks:
            // sure_date gives the out side in the SELECT and getsure_date the in side in the
            // UPDATE. Each also takes a second menu id.
            if (menu_1022003)
            {
                code = "1022003,3001018";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1022003') <> 0 DROP TABLE #temp1022003
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment, b.code,b.setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       CONVERT(VARCHAR(50),'',120) AS in_date,CONVERT(VARCHAR(100),'') AS in_name
INTO #temp1022003
FROM #temp_base AS a
INNER JOIN dbo.u_move AS b (NOLOCK) ON b.id = a.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid in(" + code + ")");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }
                sqlBuilder.AppendLine(@"

--入库
UPDATE a SET a.in_date = CONVERT(VARCHAR(50),b.getsure_date,120),a.in_name = b.getsure_name
FROM #temp1022003 AS a 
INNER JOIN u_move AS b ON a.id = b.id
WHERE 1 = 1");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.get_sure > 0");
                }

                sqlBuilder.AppendLine(@"

INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp1022003");
            }
            if (menu_1022004)
            {
                code = "1022004,3001019";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1022004') <> 0 DROP TABLE #temp1022004
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment, b.code,b.setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       CONVERT(VARCHAR(50),'',120) AS in_date,CONVERT(VARCHAR(100),'') AS in_name
INTO #temp1022004
FROM #temp_base AS a
INNER JOIN dbo.u_move AS b (NOLOCK) ON b.id = a.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid in(" + code + ")");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }
                sqlBuilder.AppendLine(@"

--入库
UPDATE a SET a.in_date = CONVERT(VARCHAR(50),b.getsure_date,120),a.in_name = b.getsure_name
FROM #temp1022004 AS a 
INNER JOIN u_move AS b ON a.id = b.id
WHERE 1 = 1");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.get_sure > 0");
                }

                sqlBuilder.AppendLine(@"

INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp1022004");
            }
            // Menus 1022005 and 1022006 follow the same two-sided pattern against u_msell, each
            // with its own pair of menu ids.
            if (menu_1022005)
            {
                code = "1022005,3001039";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1022005') <> 0 DROP TABLE #temp1022005
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment, b.code,b.setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       CONVERT(VARCHAR(50),'',120) AS in_date,CONVERT(VARCHAR(100),'') AS in_name
INTO #temp1022005
FROM #temp_base AS a
INNER JOIN dbo.u_msell AS b (NOLOCK) ON b.id = a.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid in(" + code + ")");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }
                sqlBuilder.AppendLine(@"
--入库
UPDATE a SET a.in_date = CONVERT(VARCHAR(50),b.getsure_date,120),a.in_name = b.getsure_name
FROM #temp1022005 AS a 
INNER JOIN u_msell AS b ON a.id = b.id
WHERE 1 = 1");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.get_sure > 0");
                }


                sqlBuilder.AppendLine(@"
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp1022005");
            }
            if (menu_1022006)
            {
                code = "1022006,3001040";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1022006') <> 0 DROP TABLE #temp1022006
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment, b.code,b.setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       CONVERT(VARCHAR(50),'',120) AS in_date,CONVERT(VARCHAR(100),'') AS in_name
INTO #temp1022006
FROM #temp_base AS a
INNER JOIN dbo.u_msell AS b (NOLOCK) ON b.id = a.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid in(" + code + ")");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }
                sqlBuilder.AppendLine(@"

--入库
UPDATE a SET a.in_date = CONVERT(VARCHAR(50),b.getsure_date,120),a.in_name = b.getsure_name
FROM #temp1022006 AS a 
INNER JOIN u_msell AS b ON a.id = b.id
WHERE 1 = 1");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.get_sure > 0");
                }

                sqlBuilder.AppendLine(@"

INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp1022006");
            }
            // Menu 1023001 takes five menu ids and reads u_outindentsq for the out side only.
            // in_date and in_name are plain '' here because no UPDATE writes to them later.
            if (menu_1023001)
            {
                code = "1023001,1023002,2001011,3001012,3001013";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1023001') <> 0 DROP TABLE #temp1023001
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment, b.code,b.setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       '' AS in_date,'' AS in_name
INTO #temp1023001
FROM #temp_base AS a
INNER JOIN dbo.u_outindentsq AS b (NOLOCK) ON b.id = a.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid in(" + code + ")");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }
                sqlBuilder.AppendLine(@"
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp1023001");
            }
            // Same one-sided shape as 1023001, against u_outindentset with four menu ids.
            if (menu_1023004)
            {
                code = "1023004,2001012,3001004,3001015";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1023004') <> 0 DROP TABLE #temp1023004
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment,b.code,b.setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       '' AS in_date,'' AS in_name
INTO #temp1023004
FROM #temp_base AS a
INNER JOIN dbo.u_outindentset AS b (NOLOCK) ON b.id = a.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid in(" + code + ")");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }
                sqlBuilder.AppendLine(@"
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp1023004");
            }
            // In 1023005 both sides come from the same u_outindent columns. out_date and in_date
            // are both the bill's sure_date, and both names are sure_name, so the two sides always
            // show equal values.
            if (menu_1023005)
            {
                code = "1023005,3001016";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp1023005') <> 0 DROP TABLE #temp1023005
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment,b.code,b.setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       CONVERT(VARCHAR(50),b.sure_date,120) AS in_date,b.sure_name AS in_name
INTO #temp1023005
FROM #temp_base AS a
INNER JOIN dbo.u_outindent AS b (NOLOCK) ON b.id = a.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid in(" + code + ")");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }
                sqlBuilder.AppendLine(@"
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp1023005");
            }
            // Menu 2001001 reads u_retail. The bill's depot becomes setdepot_id, checked against
            // #setdpt, and depot_id is '', stored as 0 in #temp_main, so the receiving columns
            // stay blank unless a supplier or depot has id 0. Only the out side is filled.
            if (menu_2001001)
            {
                code = "2001001";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp2001001') <> 0 DROP TABLE #temp2001001
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment,b.code,b.depot_id AS setdepot_id,'' AS depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       '' AS in_date,'' AS in_name
INTO #temp2001001
FROM #temp_base AS a
INNER JOIN dbo.u_retail AS b (NOLOCK) ON b.id = a.id
INNER JOIN #setdpt AS t1 ON b.depot_id = t1.id
WHERE a.menuid = '" + code + "'");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }
                sqlBuilder.AppendLine(@"
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp2001001");
            }
            // Menus 2001006 and 2001007 use the two-sided u_move pattern with a single quoted menu
            // id each. Menus 2001008 and 2001009 do the same against u_msell.
            if (menu_2001006)
            {
                code = "2001006";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp2001006') <> 0 DROP TABLE #temp2001006
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment,b.code,b.setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       CONVERT(VARCHAR(50),'',120) AS in_date,CONVERT(VARCHAR(100),'') AS in_name
INTO #temp2001006
FROM #temp_base AS a
INNER JOIN dbo.u_move AS b (NOLOCK) ON b.id = a.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid = '" + code + "'");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }
                sqlBuilder.AppendLine(@"
--入库
UPDATE a SET a.in_date = CONVERT(VARCHAR(50),b.getsure_date,120),a.in_name = b.getsure_name
FROM #temp2001006 AS a 
INNER JOIN u_move AS b ON a.id = b.id
WHERE 1 = 1");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.get_sure > 0");
                }
                sqlBuilder.AppendLine(@"
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp2001006");
            }
            if (menu_2001007)
            {
                code = "2001007";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp2001007') <> 0 DROP TABLE #temp2001007
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment,b.code,b.setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       CONVERT(VARCHAR(50),'',120) AS in_date,CONVERT(VARCHAR(100),'') AS in_name
INTO #temp2001007
FROM #temp_base AS a
INNER JOIN dbo.u_move AS b (NOLOCK) ON b.id = a.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid = '" + code + "'");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }

                sqlBuilder.AppendLine(@"

--入库
UPDATE a SET a.in_date = CONVERT(VARCHAR(50),b.getsure_date,120),a.in_name = b.getsure_name
FROM #temp2001007 AS a 
INNER JOIN u_move AS b ON a.id = b.id
WHERE 1 = 1");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.get_sure > 0");
                }

                sqlBuilder.AppendLine(@"

INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp2001007");
            }
            if (menu_2001008)
            {
                code = "2001008";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp2001008') <> 0 DROP TABLE #temp2001008
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment,b.code,b.setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       CONVERT(VARCHAR(50),'',120) AS in_date,CONVERT(VARCHAR(100),'') AS in_name
INTO #temp2001008
FROM #temp_base AS a
INNER JOIN dbo.u_msell AS b (NOLOCK) ON b.id = a.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid = '" + code + "'");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }
                sqlBuilder.AppendLine(@"
--入库
UPDATE a SET a.in_date = CONVERT(VARCHAR(50),b.getsure_date,120),a.in_name = b.getsure_name
FROM #temp2001008 AS a 
INNER JOIN u_msell AS b ON a.id = b.id
WHERE 1 = 1");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.get_sure > 0");
                }
                sqlBuilder.AppendLine(@"
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp2001008");
            }
            if (menu_2001009)
            {
                code = "2001009";
                sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp2001009') <> 0 DROP TABLE #temp2001009
--出库
SELECT a.id,a.menu_name,a.tmid,a.cr_date,b.cr_date as billcrdate,b.cr_name,b.comment,b.code,b.setdepot_id,b.depot_id,a.clothing_id,
       CONVERT(VARCHAR(50),b.sure_date,120) AS out_date,b.sure_name AS out_name,
       CONVERT(VARCHAR(50),'',120) AS in_date,CONVERT(VARCHAR(100),'') AS in_name
INTO #temp2001009
FROM #temp_base AS a
INNER JOIN dbo.u_msell AS b (NOLOCK) ON b.id = a.id
INNER JOIN #setdpt AS t1 ON b.setdepot_id = t1.id
INNER JOIN #getdpt AS t2 ON b.depot_id = t2.id
WHERE a.menuid = '" + code + "'");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }

                sqlBuilder.AppendLine(@"

--入库
UPDATE a SET a.in_date = CONVERT(VARCHAR(50),b.getsure_date,120),a.in_name = b.getsure_name
FROM #temp2001009 AS a 
INNER JOIN u_msell AS b ON a.id = b.id
WHERE 1 = 1");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.get_sure > 0");
                }
                sqlBuilder.AppendLine(@"
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name 
FROM #temp2001009");
            }
            // Menus 2001013, 2001014 and 2001017 insert u_inventory rows straight into #temp_main
            // with only the in side, like 1020113. They differ only in the menu ids matched.
            if (menu_2001013)
            {
                code = "2001013";
                sqlBuilder.AppendLine(@"
--入库
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT a.menu_name,a.tmid,a.cr_date,b.cr_date,b.cr_name,b.comment,b.code,'' AS setdepot_id,b.depot_id,a.clothing_id,
       '' AS out_date,'' AS out_name,
       CONVERT(VARCHAR(50),b.sure_date,120) AS in_date,b.sure_name AS in_name
FROM #temp_base AS a
INNER JOIN dbo.u_inventory AS b (NOLOCK) ON b.id = a.id
INNER JOIN #getdpt AS t1 ON b.depot_id = t1.id
WHERE a.menuid = '" + code + "'");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }
            }
            if (menu_2001014)
            {
                code = "2001014,3001022";
                sqlBuilder.AppendLine(@"
--入库
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT a.menu_name,a.tmid,a.cr_date,b.cr_date,b.cr_name,b.comment,b.code,'' AS setdepot_id,b.depot_id,a.clothing_id,
       '' AS out_date,'' AS out_name,
       CONVERT(VARCHAR(50),b.sure_date,120) AS in_date,b.sure_name AS in_name
FROM #temp_base AS a
INNER JOIN dbo.u_inventory AS b (NOLOCK) ON b.id = a.id
INNER JOIN #getdpt AS t1 ON b.depot_id = t1.id
WHERE a.menuid IN (" + code + ")");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }
            }
            if (menu_2001017)
            {
                code = "2001017,3001023";
                sqlBuilder.AppendLine(@"
--入库
INSERT INTO #temp_main(menu_name,tmid,cr_date,billcrdate,cr_name,comment,code,setdepot_id,depot_id,clothing_id,out_date,out_name,in_date,in_name)
SELECT a.menu_name,a.tmid,a.cr_date,b.cr_date,b.cr_name,b.comment,b.code,'' AS setdepot_id,b.depot_id,a.clothing_id,
       '' AS out_date,'' AS out_name,
       CONVERT(VARCHAR(50),b.sure_date,120) AS in_date,b.sure_name AS in_name
FROM #temp_base AS a
INNER JOIN dbo.u_inventory AS b (NOLOCK) ON b.id = a.id
INNER JOIN #getdpt AS t1 ON b.depot_id = t1.id
WHERE a.menuid IN (" + code + ")");

                if (!param.Get("filter_states").ToBool())
                {
                    sqlBuilder.AppendLine("AND b.sure > 0");
                }
            }
            // Joins each pooled row to b_clothing and its style, color and size; a row with a
            // missing link is dropped. The four UPDATEs fill the code and name columns, trying
            // b_supplier before b_depot, and a depot lookup runs only where the supplier lookup
            // left the code empty. Example: setdepot_id 15 that matches supplier 15 shows that
            // supplier even if depot 15 exists. A row with no match in either table keeps empty
            // codes and names.
            sqlBuilder.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_data') <> 0 DROP TABLE #temp_data;
SELECT a.tmid,a.cr_date,a.billcrdate,a.cr_name,a.comment,c.styleid,c.s_name AS style_name,
       d.colorid,d.colorname AS color_name,e.sizeid,e.sizename AS size_name,e.showorder,a.menu_name,
       a.code,a.setdepot_id,a.depot_id,CONVERT(VARCHAR(100),'') AS setdepotid,CONVERT(VARCHAR(100),'') AS setdepot_name,
       CONVERT(VARCHAR(100),'') AS depotid,CONVERT(VARCHAR(100),'') AS depot_name,out_date,out_name,in_date,in_name
INTO #temp_data
FROM #temp_main AS a
INNER JOIN b_clothing AS b ON a.clothing_id = b.id
INNER JOIN b_style AS c ON b.style_id = c.id
INNER JOIN b_color AS d ON b.color_id = d.id
INNER JOIN b_size AS e ON b.size_id = e.id

UPDATE a SET setdepotid = b.supplierid ,setdepot_name = b.s_name 
FROM #temp_data AS a
INNER JOIN b_supplier AS b ON a.setdepot_id = b.id

UPDATE a SET setdepotid = b.depotid ,setdepot_name = b.s_name 
FROM #temp_data AS a
INNER JOIN b_depot AS b ON a.setdepot_id = b.id
WHERE ISNULL(a.setdepotid,'') = '' 

UPDATE a SET depotid = b.supplierid ,depot_name = b.s_name 
FROM #temp_data AS a
INNER JOIN b_supplier AS b ON a.depot_id = b.id

UPDATE a SET depotid = b.depotid ,depot_name = b.s_name 
FROM #temp_data AS a
INNER JOIN b_depot AS b ON a.depot_id = b.id
WHERE ISNULL(a.depotid,'') = '' 

SELECT ROW_NUMBER() OVER(ORDER BY cr_date,tmid,styleid,colorid,showorder,sizeid,setdepotid,depotid) AS xuhao,
       tmid,cr_date,billcrdate,cr_name,comment,styleid,style_name,colorid,color_name,sizeid,size_name,menu_name,
       code,setdepotid,setdepot_name,depotid,depot_name,out_date,out_name,in_date,in_name
INTO @@temptable
FROM #temp_data AS a");

            // A non-blank filter_code appends a WHERE to the final SELECT, so it narrows only
            // which rows are numbered and written, not the earlier steps. The value goes in as
            // @filter_code and must equal the bill code exactly. ROW_NUMBER is computed after this
            // WHERE, so xuhao runs 1, 2, 3 without gaps, ordered by cr_date, tmid, style, color,
            // size order and then the two location codes.
            if (param.Get("filter_code").Value.Trim().Length > 0)
            {
                sqlBuilder.AppendLine(" where a.code = @filter_code");
            }

            // Execute sends the whole batch with four named parameters. filter_seach and
            // filter_code are supplied even when no clause refers to them, while filter_begdate
            // and filter_enddate are always used by the #temp_base filter.
            sqlBuilder.Execute(new
            {
                filter_begdate = param.Get("filter_begdate").Value,
                filter_enddate = param.Get("filter_enddate").Value,
                filter_seach = param.Get("filter_seach").Value,
                filter_code = param.Get("filter_code").Value
            });

            // Returns the builder's TableName after Execute has run; the report rows themselves
            // are not returned by this method.
            return sqlBuilder.TableName;
        }

        /// <summary>
        /// 获取销售计划和实际完成情况分析SQL拼接
        /// </summary>
        public DbObject GetSalePlanFinishAnalysisSqlSplicing(CloudParamEntity param, string tablename, params string[] temptablename)
        {
            // Builds a DbObject of SQL fragments, keyed insert, filter, mainfilter, groupby,
            // orderby, where and joinwhere, for a caller to splice into its own statements. Only
            // summary_condition and tablename affect the result. The fragments assume the caller's
            // SQL uses the alias merchanto or depot for the grouping source, main for the main
            // result and spfca for the joined table.
            DbObject sqlobj = new DbObject();
            // Only an exact match on the option text compared here selects the merchanto columns.
            // Any other value, including an empty one, falls through to the depot columns.
            if (param.Get("summary_condition").Value == "按一级结算方汇总")
            {
                sqlobj.Add("insert", "merchanto_code , merchanto_name");
                sqlobj.Add("filter", "merchanto.merchantid merchanto_code , merchanto.s_name merchanto_name");
                sqlobj.Add("mainfilter", "main.merchanto_code , main.merchanto_name");
                sqlobj.Add("groupby", "merchanto.merchantid , merchanto.s_name");
                sqlobj.Add("orderby", "merchanto.merchantid , merchanto.s_name");
                // tablename is substituted for both {0} and {1}, so with tablename #plan this
                // yields main.merchanto_code = #plan.merchanto_code AND main.merchanto_name =
                // #plan.merchanto_name. joinwhere does not depend on tablename and always names
                // spfca.
                sqlobj.Add("where", String.Format("main.merchanto_code = {0}.merchanto_code AND main.merchanto_name = {1}.merchanto_name", tablename, tablename));
                sqlobj.Add("joinwhere", "main.merchanto_code = spfca.merchanto_code AND main.merchanto_name = spfca.merchanto_name");
            }
            else
            {
                sqlobj.Add("insert", "depot_code , depot_name");
                sqlobj.Add("filter", "depot.depotid depot_code , depot.s_name depot_name");
                sqlobj.Add("mainfilter", "main.depot_code , main.depot_name");
                sqlobj.Add("groupby", "depot.depotid , depot.s_name");
                sqlobj.Add("orderby", "depot.depotid , depot.s_name");
                sqlobj.Add("where", String.Format("main.depot_code = {0}.depot_code AND main.depot_name = {1}.depot_name", tablename, tablename));
                sqlobj.Add("joinwhere", "main.depot_code = spfca.depot_code AND main.depot_name = spfca.depot_name");
            }
            return sqlobj;
        }

        /// <summary>
        /// 获取批发仓库筛选条件
        /// </summary>
        private string GetSuppDepotScreen(DbReport db, CloudParamEntity param, DbObject condition)
        {
            // Runs three separate one-statement queries, each after its own permission setup, to
            // learn whether #setdpt, #getdpt and #supp hold any rows for these parameters. It then
            // returns AND EXISTS clauses for the tables that are not empty. condition maps the
            // keys setdpt, getdpt and supp to the SQL column expression to test. The returned text
            // names those temp tables, so the statement it joins must run in a batch that also
            // creates them.
            var presetSetdpt = new SqlBuilderEntity(db);
            presetSetdpt.AddPowerSetdpt(param);
            presetSetdpt.Append("select 1 from #setdpt");
            var setdptObject = presetSetdpt.Query();

            var presetGetdpt = new SqlBuilderEntity(db);
            presetGetdpt.AddPowerGetdpt(param);
            presetGetdpt.Append("select 1 from #getdpt");
            var getdptObject = presetGetdpt.Query();

            var presetSupp = new SqlBuilderEntity(db);
            presetSupp.AddPowerSupplier(param);
            presetSupp.Append("select 1 from #supp");
            var suppObject = presetSupp.Query();
            var screenScript = new StringBuilder();
            // A clause is added only when its table has rows and condition has the key, so an
            // empty permission table adds no restriction rather than excluding everything.
            // Example: with setdpt mapped to a.depot_id and #setdpt holding rows, the output gains
            // a line AND EXISTS (SELECT 1 FROM #setdpt sdpt WHERE sdpt.id = a.depot_id).
            if (setdptObject.Count > 0 && condition.ContainsKey("setdpt"))
            {
                screenScript.AppendLine(String.Format(" AND EXISTS (SELECT 1 FROM #setdpt sdpt WHERE sdpt.id = {0})", condition.GetString("setdpt")));
            }
            if (getdptObject.Count > 0 && condition.ContainsKey("getdpt"))
            {
                screenScript.AppendLine(String.Format(" AND EXISTS (SELECT 1 FROM #getdpt gdpt WHERE gdpt.id = {0})", condition.GetString("getdpt")));
            }
            if (suppObject.Count > 0 && condition.ContainsKey("supp"))
            {
                screenScript.AppendLine(String.Format(" AND EXISTS (SELECT 1 FROM #supp supp WHERE supp.id = {0})", condition.GetString("supp")));
            }
            // Returns an empty string when no clause applies, so a caller can append the result
            // without checking it.
            return screenScript.ToString();
        }

        /// <summary>
        /// 公共语句修改拼接
        /// </summary>
        private string GetCommUpdateSplicing(string tablename, string sqlselect)
        {
            // Wraps sqlselect in an INSERT INTO tablename with a fixed list of 18 columns, from
            // barcode to in_operator. sqlselect must produce exactly those columns in that order.
            // The s_price line is a SQL comment and adds no column.
            return String.Format(@"
INSERT INTO
{0}
(
  barcode
, bill_date
, style_code
, style_name
, color_code
, color_name
, size_code
, size_name
, menu_name
, bill_code
, out_suppdpt_code
, out_suppdpt_name
, out_date
, out_operator
, in_suppdpt_code
, in_suppdpt_name
, in_date
, in_operator
--, s_price
)
{1}
", tablename, sqlselect);
        }
    }
}
