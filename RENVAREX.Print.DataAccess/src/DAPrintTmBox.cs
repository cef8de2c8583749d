/*
 * Builds the print data for one u_tmbox document, which is linked to a u_sell document through
 * cz_id. Two layouts are supported, one with seven size columns and one with ten. Each method
 * writes a header table into main_table and then a detail table into sub_table. The header takes
 * its shipping fields from u_logistics when the linked sell document has a logistics row, and from
 * the two depot records otherwise. The detail is pivoted by size from session temp tables. Both
 * targets are created by SELECT INTO, so their names must not exist yet. When byviewpirce is
 * false, price columns are zeroed after the detail is written.
 */
using Cloud.Public;
using System;

namespace RENVAREX.Print.DataAccess
{
    public partial class DAPrintTmBox
    {
        /// <summary>
        /// 获取退货箱入库单打印数据集
        /// 按7个尺码的打印格式获取数据集
        /// </summary>
        /// <param name="db">数据库操作实例</param>
        /// <param name="main_table">主表表名</param>
        /// <param name="sub_table">明细表表名</param>
        /// <param name="id">配货单号ID</param>
        /// <param name="company">公司名称</param>
        public void GetPrintTmBoxSevenSizeTable(DbBase db, string main_table, string sub_table, string id, string company,bool byviewcost,bool byviewpirce)
        {
            #region 主表数据集
            // The company name is placed into the SQL as a string literal, with each single quote
            // doubled so the literal ends only at its closing quote: A'B becomes 'A''B'. The
            // select list ends in a trailing comma, so one of the two branches below must append
            // the shipping columns plus INTO and FROM. sub_znums sums nums over every u_tmboxsub
            // row of the box, including rows with nums 0, which the detail query leaves out.
            string sql = @"SELECT  '" + (company ?? string.Empty).Replace("'", "''") + @"' AS company,a.[id] ,a.[states] ,a.[code] AS tm_code,b.code AS pf_code,a.[bill] ,sellbox,a.[cz_id] 
                          ,a.[znums] ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name]  
                          ,a.[cr_date] ,a.[cr_name] ,a.[update_name] ,a.[update_date] ,c.depotid AS depotid ,c.s_name AS depot_name,c.st_container_type 
                          ,d.depotid AS setdepotid ,d.s_name AS setdepot_name,
	                      e.prn_name,e.prn_date,e.prn_count,b.comment AS sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";
            // The branch is chosen by whether the box, joined through its sell document, reaches
            // at least one u_logistics row. If cz_id matches no u_sell row, the inner joins also
            // yield false. The header query itself uses a LEFT JOIN to u_logistics, so each
            // matching logistics row produces its own header row.
            if (db.ExistsSql(@"SELECT TOP 1 1 
                FROM dbo.u_tmbox a
                INNER JOIN dbo.u_sell b ON a.cz_id=b.id 
                INNER JOIN dbo.u_logistics c ON b.id=c.code 
                WHERE a.id=@id", new { id = id }))
            {
                //从物流表获取物流信息
                sql += @"
                f.set_date AS 寄件日期,
                f.exp_name AS 快递公司,
                f.exp_number AS 快递单号,
                f.comment AS 快递备注,
                f.set_company AS 寄件公司,
                f.set_name AS 寄件人,
                f.set_province AS 寄件省份,
                f.set_phone AS 寄件电话,
                f.set_address AS 寄件地址,
                f.get_company AS 收件公司,
                f.get_name AS 收件人,
                f.get_province AS 收件省份,
                f.get_phone AS 收件电话,
                f.get_address AS 收件地址,
                f.exp_nums AS 件数,
                f.exp_weight AS 计费重量,
                f.exp_cartons AS 箱数,
                f.exp_weight_sure AS 实际重量,
                f.exp_fkfs AS 收款方式,
                f.exp_capacity AS 体积,
                f.exp_extra AS 运费
                INTO {0}
                FROM dbo.u_tmbox a
                INNER JOIN dbo.u_sell b ON a.cz_id=b.id
                INNER JOIN dbo.b_depot c ON b.depot_id = c.id
                INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
                LEFT JOIN dbo.s_print_info e ON a.id = e.code
                LEFT JOIN u_logistics f ON b.id=f.code
                WHERE a.id=@id";
            }
            else
            {
                // This is the fallback when there is no logistics row. The sender comes from the
                // setdepot record d and the receiver from the depot record c. Each company name
                // uses f_name unless it is null or empty, in which case it uses s_name. The
                // express-only fields are filled with empty strings so both branches produce the
                // same Chinese column names, and the print template can bind to either one.
                sql += @"
                '' AS 寄件日期,
                '' AS 快递公司,
                '' AS 快递单号,
                '' AS 快递备注,
                CASE WHEN ISNULL(d.f_name,'')='' THEN d.s_name ELSE d.f_name END AS 寄件公司,
                d.st_lx_name AS 寄件人,
                d.st_province AS 寄件省份,
                d.st_phone AS 寄件电话,
                d.st_add AS 寄件地址,
                CASE WHEN ISNULL(c.f_name,'')='' THEN c.s_name ELSE c.f_name END AS 收件公司,
                c.st_lx_name AS 收件人,
                c.st_province AS 收件省份,
                c.st_phone AS 收件电话,
                c.st_add AS 收件地址,
                '' AS 件数,
                '' AS 计费重量,
                '' AS 箱数,
                '' AS 实际重量,
                '' AS 收款方式,
                '' AS 体积,
                '' AS 运费
                INTO {0}
                FROM dbo.u_tmbox a
                INNER JOIN dbo.u_sell b ON a.cz_id=b.id
                INNER JOIN dbo.b_depot c ON b.depot_id = c.id
                INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
                LEFT JOIN dbo.s_print_info e ON a.id = e.code
                WHERE a.id=@id";
            }
            // string.Format puts main_table into the {0} slot after INTO. SELECT INTO then creates
            // that table, so the statement fails if a table of that name already exists. The box
            // id goes in as the @id parameter and is not spliced into the text.
            db.Execute(string.Format(sql, main_table), new { id = id });

            #endregion

            #region 明细表数据集
            //获取尺码
            sql = @"
                IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
                IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;		
                IF OBJECT_ID('tempdb..#Temp2')<>0 DROP TABLE #Temp2;	    
                DECLARE @BillID VARCHAR(50)
                SELECT @BillID = @id
                SELECT IDENTITY(INT, 1, 1) AS KeyID, sub.sizeid, sub.sizename
                INTO #TempSize
                FROM b_size AS sub
                INNER JOIN
                (
	                SELECT b.size_id
	                FROM dbo.u_tmboxsub AS a
                    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	                WHERE a.code = @BillID
	                GROUP BY b.size_id
                ) AS b ON sub.id =  b.size_id
                ORDER BY sub.showorder

                SELECT  i.supplierid,
		                i.s_name AS supplier_name,
		                e.styleid,
                        e.s_name AS style_name,
                        e.helpid,
                        e.st_weight,
                        f.colorid,
                        f.colorname AS color_name,
                        '[' + f.colorid + '] '+f.colorname AS color,
                        g.sizeid,
                        b.nums,
                        a.comment,c.j_price,c.x_price,c.s_price,b.nums*c.s_price AS spsums,
                        CASE WHEN h.KeyID IS NOT NULL THEN h.KeyID ELSE 11 END AS KeyID
                INTO #Temp1
                FROM dbo.u_tmbox a
	                 INNER JOIN u_tmboxsub b ON a.id=b.code
	                 LEFT JOIN dbo.u_sellsub c ON c.code=a.cz_id AND b.clothing_id=c.clothing_id 
	                 LEFT JOIN dbo.b_clothing d ON d.id=b.clothing_id
	                 LEFT JOIN dbo.b_style e ON e.id=d.style_id	 
	                 LEFT JOIN dbo.b_color f ON f.id=d.color_id
	                 LEFT JOIN dbo.b_size g ON g.id=d.size_id
	                 LEFT JOIN dbo.#TempSize AS h ON h.sizeid = g.sizeid
	                 LEFT JOIN dbo.b_supplier i ON i.id=e.supplier_id
                WHERE a.id=@BillID AND b.nums!=0

                SELECT row_number() over(order by a.styleid,a.colorid) as system_xuhao,a.supplierid AS 款式供应商编号,MAX(a.supplier_name) AS 款式供应商名称,
                a.styleid AS 款式编号,MAX(a.style_name) AS 款式名称,MAX(a.helpid) AS 助记码,MAX(a.st_weight) AS 克重,
                a.colorid AS 颜色编号,MAX(a.color_name) AS 颜色名称,MAX(a.color) AS 颜色,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=1) AS 尺码1,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=2) AS 尺码2,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=3) AS 尺码3,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=4) AS 尺码4,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=5) AS 尺码5,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=6) AS 尺码6,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=7) AS 尺码7,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=1) AS 尺码编号1,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=2) AS 尺码编号2,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=3) AS 尺码编号3,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=4) AS 尺码编号4,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=5) AS 尺码编号5,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=6) AS 尺码编号6,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=7) AS 尺码编号7,
                SUM(CASE WHEN KeyID = 1 THEN a.nums ELSE null END) AS size1,
                SUM(CASE WHEN KeyID = 2 THEN a.nums ELSE null END) AS size2,
                SUM(CASE WHEN KeyID = 3 THEN a.nums ELSE null END) AS size3,
                SUM(CASE WHEN KeyID = 4 THEN a.nums ELSE null END) AS size4,
                SUM(CASE WHEN KeyID = 5 THEN a.nums ELSE null END) AS size5,
                SUM(CASE WHEN KeyID = 6 THEN a.nums ELSE null END) AS size6,
                SUM(A.nums)
                -SUM(CASE WHEN KeyID = 1 THEN a.nums ELSE 0 END)
                -SUM(CASE WHEN KeyID = 2 THEN a.nums ELSE 0 END)
                -SUM(CASE WHEN KeyID = 3 THEN a.nums ELSE 0 END)
                -SUM(CASE WHEN KeyID = 4 THEN a.nums ELSE 0 END)
                -SUM(CASE WHEN KeyID = 5 THEN a.nums ELSE 0 END)
                -SUM(CASE WHEN KeyID = 6 THEN a.nums ELSE 0 END) AS size7,
                SUM(A.nums) AS 小计,MAX(a.j_price) AS j_price,MAX(a.x_price) AS x_price,
                MAX(a.s_price) AS 结算价,SUM(a.spsums) AS 结算价金额
                INTO {0}
                FROM #Temp1 AS a
                GROUP BY a.supplierid,a.styleid,a.colorid
                order by a.styleid,a.colorid

                create clustered index idx_xuhao on {0}(system_xuhao)";
            // First, any leftover temp tables are dropped so a second run in the same session does
            // not collide. #TempSize then numbers the distinct sizes used by this box's items in
            // showorder, starting at KeyID 1. #Temp1 holds one row per detail line with nonzero
            // nums; a size not found in #TempSize gets KeyID 11. The final select groups rows by
            // supplier, style and colour, and pulls the prices from the matching u_sellsub line,
            // which are null when there is none. size1 to size6 are NULL where no quantity exists.
            // size7 is the total minus the first six, so it collects every size from the seventh
            // on. For example, 2 units at KeyID 7 plus 3 at KeyID 8 give size7 = 5, while 尺码7
            // names only the seventh size; with nothing beyond the sixth size, size7 is 0.
            // system_xuhao numbers the rows by style and colour and carries a clustered index.
            db.Execute(string.Format(sql, sub_table), new { id = id });
            // Price visibility is applied only after the detail table exists, by overwriting
            // values that were already stored.
            if (byviewpirce == false)
            {
                // Asks DbBase to set j_price and x_price to 0 in the detail table, with null as
                // the third argument. 结算价 and 结算价金额 are left unchanged.
                db.Update(sub_table, new { j_price = 0, x_price = 0 }, null);
            }
            #endregion
        }
        /// <summary>
        /// 获取退货箱单据打印信息
        /// 按10个尺码的打印格式获取数据集
        /// </summary>
        /// <param name="db">数据库操作实例</param>
        /// <param name="main_table">主表表名</param>
        /// <param name="sub_table">明细表表名</param>
        /// <param name="id">配货单号</param>
        /// <param name="company">公司名称</param>
        public void GetPrintTmBoxTenSizeTable(DbBase db, string main_table, string sub_table, string id, string company,bool byviewcost,bool byviewpirce)
        {
            #region 主表数据集
            // Same header as the seven-size method, plus b.xpsums from the sell document.
            string sql = @"SELECT  '" + (company ?? string.Empty).Replace("'", "''") + @"' AS company,a.[id] ,a.[states] ,a.[code] AS tm_code,b.code AS pf_code,a.[bill] ,sellbox,a.[cz_id] 
                        ,a.[znums] ,b.xpsums ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] 
                        ,a.[cr_date] ,a.[cr_name] ,a.[update_name] ,a.[update_date] ,c.depotid AS depotid ,c.s_name AS depot_name,c.st_container_type
                        ,d.depotid AS setdepotid ,d.s_name AS setdepot_name,
	                    e.prn_name,e.prn_date,e.prn_count,b.comment AS sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";
            // Same logistics check as the seven-size method: true only when the linked sell
            // document has a u_logistics row. Several logistics rows give several header rows.
            if (db.ExistsSql(@"SELECT TOP 1 1 
                FROM dbo.u_tmbox a
                INNER JOIN dbo.u_sell b ON a.cz_id=b.id 
                INNER JOIN dbo.u_logistics c ON b.id=c.code 
                WHERE a.id=@id", new { id = id }))
            {
                //从物流表获取物流信息
                sql += @"
                f.set_date AS 寄件日期,
                f.exp_name AS 快递公司,
                f.exp_number AS 快递单号,
                f.comment AS 快递备注,
                f.set_company AS 寄件公司,
                f.set_name AS 寄件人,
                f.set_province AS 寄件省份,
                f.set_phone AS 寄件电话,
                f.set_address AS 寄件地址,
                f.get_company AS 收件公司,
                f.get_name AS 收件人,
                f.get_province AS 收件省份,
                f.get_phone AS 收件电话,
                f.get_address AS 收件地址,
                f.exp_nums AS 件数,
                f.exp_weight AS 计费重量,
                f.exp_cartons AS 箱数,
                f.exp_weight_sure AS 实际重量,
                f.exp_fkfs AS 收款方式,
                f.exp_capacity AS 体积,
                f.exp_extra AS 运费
                INTO {0}
                FROM dbo.u_tmbox a
                INNER JOIN dbo.u_sell b ON a.cz_id=b.id
                INNER JOIN dbo.b_depot c ON b.depot_id = c.id
                INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
                LEFT JOIN dbo.s_print_info e ON a.id = e.code
                LEFT JOIN dbo.u_logistics f ON b.id=f.code
                WHERE a.id=@id";
            }
            else
            {
                // Fallback shipping columns built from depot contact data. The structure and
                // aliases match the seven-size method so the same column names reach the template.
                sql += @"
                '' AS 寄件日期,
                '' AS 快递公司,
                '' AS 快递单号,
                '' AS 快递备注,
                CASE WHEN ISNULL(d.f_name,'')='' THEN d.s_name ELSE d.f_name END AS 寄件公司,
                d.st_lx_name AS 寄件人,
                d.st_province AS 寄件省份,
                d.st_phone AS 寄件电话,
                d.st_add AS 寄件地址,
                CASE WHEN ISNULL(c.f_name,'')='' THEN c.s_name ELSE c.f_name END AS 收件公司,
                c.st_lx_name AS 收件人,
                c.st_province AS 收件省份,
                c.st_phone AS 收件电话,
                c.st_add AS 收件地址,
                '' AS 件数,
                '' AS 计费重量,
                '' AS 箱数,
                '' AS 实际重量,
                '' AS 收款方式,
                '' AS 体积,
                '' AS 运费
                INTO {0}
                FROM dbo.u_tmbox a
                INNER JOIN dbo.u_sell b ON a.cz_id=b.id
                INNER JOIN dbo.b_depot c ON b.depot_id = c.id
                INNER JOIN dbo.b_depot d ON b.setdepot_id = d.id
                LEFT JOIN dbo.s_print_info e ON a.id = e.code
                WHERE a.id=@id";
            }
            // Creates main_table with SELECT INTO, so the name must be new for this call.
            db.Execute(string.Format(sql, main_table), new { id = id });

            #endregion

            #region 明细表数据集
            //获取尺码
            sql = @"
                IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
                IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;		
                IF OBJECT_ID('tempdb..#Temp2')<>0 DROP TABLE #Temp2;	    
                DECLARE @BillID VARCHAR(50)
                SELECT @BillID = @id
                SELECT IDENTITY(INT, 1, 1) AS KeyID, sub.sizeid, sub.sizename
                INTO #TempSize
                FROM b_size AS sub
                INNER JOIN
                (
	                SELECT b.size_id
	                FROM dbo.u_tmboxsub AS a
                    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	                WHERE a.code = @BillID
	                GROUP BY b.size_id
                ) AS b ON sub.id =  b.size_id
                ORDER BY sub.showorder

                SELECT  i.supplierid,
		                i.s_name AS supplier_name,
		                e.styleid,
                        e.s_name AS style_name,
                        e.helpid,
                        e.st_weight,
                        f.colorid,
                        f.colorname AS color_name,
                        '[' + f.colorid + '] '+f.colorname AS color,
                        g.sizeid,
                        b.nums,
                        a.comment,e.j_price,e.x_price,b.nums*e.x_price AS xpsums,c.s_price,b.nums*c.s_price AS spsums,
                        CASE WHEN h.KeyID IS NOT NULL THEN h.KeyID ELSE 11 END AS KeyID
                        INTO #Temp1
                FROM dbo.u_tmbox a
	                 INNER JOIN u_tmboxsub b ON a.id=b.code
	                 LEFT JOIN dbo.u_sellsub c ON c.code=a.cz_id AND b.clothing_id=c.clothing_id 
	                 LEFT JOIN dbo.b_clothing d ON d.id=b.clothing_id
	                 LEFT JOIN dbo.b_style e ON e.id=d.style_id	 
	                 LEFT JOIN dbo.b_color f ON f.id=d.color_id
	                 LEFT JOIN dbo.b_size g ON g.id=d.size_id
	                 LEFT JOIN dbo.#TempSize AS h ON h.sizeid = g.sizeid
	                 LEFT JOIN dbo.b_supplier i ON i.id=e.supplier_id
                WHERE a.id=@BillID AND b.nums!=0

                SELECT row_number() over(order by a.styleid,a.colorid) as system_xuhao,a.supplierid AS 款式供应商编号,MAX(a.supplier_name) AS 款式供应商名称,
                a.styleid AS 款式编号,MAX(a.style_name) AS 款式名称,MAX(a.helpid) AS 助记码,MAX(a.st_weight) AS 克重,
                a.colorid AS 颜色编号,MAX(a.color_name) AS 颜色名称,MAX(a.color) AS 颜色,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=1) AS 尺码1,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=2) AS 尺码2,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=3) AS 尺码3,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=4) AS 尺码4,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=5) AS 尺码5,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=6) AS 尺码6,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=7) AS 尺码7,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=8) AS 尺码8,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=9) AS 尺码9,
                (SELECT MAX(sizename) FROM #TempSize WHERE KeyID=10) AS 尺码10,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=1) AS 尺码编号1,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=2) AS 尺码编号2,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=3) AS 尺码编号3,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=4) AS 尺码编号4,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=5) AS 尺码编号5,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=6) AS 尺码编号6,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=7) AS 尺码编号7,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=8) AS 尺码编号8,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=9) AS 尺码编号9,
                (SELECT MAX(sizeid) FROM #TempSize WHERE KeyID=10) AS 尺码编号10,
                SUM(CASE WHEN KeyID = 1 THEN a.nums ELSE null END) AS size1,
                SUM(CASE WHEN KeyID = 2 THEN a.nums ELSE null END) AS size2,
                SUM(CASE WHEN KeyID = 3 THEN a.nums ELSE null END) AS size3,
                SUM(CASE WHEN KeyID = 4 THEN a.nums ELSE null END) AS size4,
                SUM(CASE WHEN KeyID = 5 THEN a.nums ELSE null END) AS size5,
                SUM(CASE WHEN KeyID = 6 THEN a.nums ELSE null END) AS size6,
                SUM(CASE WHEN KeyID = 7 THEN a.nums ELSE null END) AS size7,
                SUM(CASE WHEN KeyID = 8 THEN a.nums ELSE null END) AS size8,
                SUM(CASE WHEN KeyID = 9 THEN a.nums ELSE null END) AS size9,
                SUM(A.nums)
                -SUM(CASE WHEN KeyID = 1 THEN a.nums ELSE 0 END)
                -SUM(CASE WHEN KeyID = 2 THEN a.nums ELSE 0 END)
                -SUM(CASE WHEN KeyID = 3 THEN a.nums ELSE 0 END)
                -SUM(CASE WHEN KeyID = 4 THEN a.nums ELSE 0 END)
                -SUM(CASE WHEN KeyID = 5 THEN a.nums ELSE 0 END)
                -SUM(CASE WHEN KeyID = 6 THEN a.nums ELSE 0 END)
                -SUM(CASE WHEN KeyID = 7 THEN a.nums ELSE 0 END)
                -SUM(CASE WHEN KeyID = 8 THEN a.nums ELSE 0 END)
                -SUM(CASE WHEN KeyID = 9 THEN a.nums ELSE 0 END) AS size10,
                SUM(A.nums) AS 小计,MAX(a.j_price) AS j_price,MAX(a.x_price) AS 现价,SUM(a.xpsums) AS 现价金额,
                MAX(a.s_price) AS 结算价,SUM(a.spsums) AS 结算价金额
                INTO {0}
                FROM #Temp1 AS a
                GROUP BY a.supplierid,a.styleid,a.colorid
                order by a.styleid,a.colorid

                create clustered index idx_xuhao on {0}(system_xuhao)";
            // This differs from the seven-size query in two ways. First, j_price and x_price come
            // from the b_style master rather than from the sell line, and xpsums = nums * x_price
            // is summed into 现价金额. Second, there are ten size columns. size1 to size9 are kept per
            // size, and size10 is the remainder: everything at KeyID 10 or above, plus the
            // unmatched KeyID 11 rows. For example, 4 units at KeyID 10 plus 1 at KeyID 11 give
            // size10 = 5. Only 结算价 and 结算价金额 still come from u_sellsub.
            db.Execute(string.Format(sql, sub_table), new { id = id });
            // Prices are blanked only after all sums are stored, so 现价金额 is blanked with them.
            if (byviewpirce == false)
            {
                // The anonymous object's property names must match the aliases the detail query
                // created: j_price kept its name, while the current price columns were aliased 现价
                // and 现价金额. 结算价 and 结算价金额 are not included, so they keep their values.
                db.Update(sub_table, new { j_price = 0, 现价 = 0, 现价金额 = 0 }, null);
            }
            #endregion
        }
    }
}
