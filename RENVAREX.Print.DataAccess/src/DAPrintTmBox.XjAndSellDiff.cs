/*
 * Builds the print tables for one packing box and for a shipped-versus-packed comparison. Each
 * method runs SELECT ... INTO statements that create a caller-named table, so the table must not
 * already exist. The box header draws its shipping columns from the logistics record when one
 * exists and from the two depots otherwise. The box detail is grouped by unit price. When the
 * caller lacks price permission, price and amount columns are cleared afterwards. GetParams joins
 * the id of each element of a DbArray into one comma-separated string.
 */
using System;
using System.Text;
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// 捡货单据/发货管理
    /// </summary>
    public partial class DAPrintTmBox
    {
        /// <summary>
        /// Fills main_table with one header row for a box and sub_table with quantities and amounts
        /// grouped by unit price. Without byviewpirce, prices and amounts are set to zero;
        /// byviewcost is not read here.
        /// </summary>
        public void GetPrintXjEvlaLiaTable2(DbBase db, string main_table, string sub_table, string id, string company, string depot_id, bool byviewcost, bool byviewpirce)
        {
            // Both branches append to this shared prefix, which ends in a comma, so each branch
            // must start with a column. sub_znums totals the box's detail lines (u_tmboxsub.code =
            // box id), while znums is the total stored on the box itself.
            string strSql = @"SELECT  @company AS company,a.[id] ,a.[states] ,a.[code] as tm_code,b.code as pf_code,a.[bill] ,sellbox,a.[cz_id] ,a.[znums] ,b.xpsums ,a.[comment] ,a.[chk_sure] ,a.[chk_date] ,a.[chk_user] ,a.[chk_name] ,a.[sure] ,a.[sure_date] ,a.[sure_user] ,a.[sure_name] ,a.[cr_date] ,a.[cr_name] ,a.[update_name] ,a.[update_date] ,c.depotid AS depotid ,c.s_name AS depot_name,c.st_container_type,d.depotid AS setdepotid ,d.s_name AS setdepot_name,
e.prn_name,e.prn_date,e.prn_count,b.comment as sell_comment,(SELECT SUM(t1.nums) FROM u_tmboxsub t1 WHERE t1.code=a.id) AS sub_znums,";
            
            // True only when u_logistics has a row whose code is the sell bill linked through the
            // box's cz_id; this picks which column set is appended below.
            if(db.ExistsSql(@"SELECT TOP 1 1 
FROM dbo.u_tmbox a
INNER JOIN dbo.u_sell b ON a.cz_id=b.id 
INNER JOIN dbo.u_logistics c ON b.id=c.code 
WHERE a.id=@id", new { id }))
            {
                    // With a logistics row present, every shipping column is read from u_logistics
                    // f, matched on the sell bill id.
                    strSql += @"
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
                    // Sender comes from the set depot d and receiver from the depot c. When f_name
                    // is non-empty the CASE returns f_name, and otherwise it returns s_name.
                    strSql += @"
'' AS 寄件日期,
'' AS 快递公司,
'' AS 快递单号,
'' AS 快递备注,
CASE WHEN ISNULL(d.f_name,'')!='' THEN d.f_name ELSE d.s_name END AS 寄件公司,
d.st_lx_name AS 寄件人,
d.st_province AS 寄件省份,
d.st_phone AS 寄件电话,
d.st_add AS 寄件地址,
CASE WHEN ISNULL(c.f_name,'')!='' THEN c.f_name ELSE c.s_name END AS 收件公司,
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

            // string.Format puts main_table in place of {0}, so this statement creates that table;
            // a null company is sent as an empty string.
            db.Execute(string.Format(strSql,main_table), new { id, company = company ?? "" });

            // #TempSize numbers the distinct sizes on this box's lines in showorder, starting at
            // 1. Each non-zero line is priced from s_followpricestyc when that depot has a
            // d_type=1 row for the line's style and colour, and from the style's x_price
            // otherwise. The outer query groups by that price. Example: lines of 3 at 50, 2 at 50
            // and 4 at 80 give rows (50, 5, 250) and (80, 4, 320).
            strSql = @"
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

select 
a.x_price,
isnull(sum(a.nums),0) as nums,
(isnull(sum(a.nums),0)*a.x_price) as xpsums
INTO {0}
from(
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
            a.comment,
            --CASE WHEN f.d_type=10 THEN f.x_price else e.x_price END AS x_price,
            --b.nums*CASE WHEN f.d_type=10 THEN f.x_price else e.x_price END AS xpsums,
            CASE WHEN s.color_id IS NOT NULL THEN s.s_price else e.x_price END AS x_price,
            b.nums*CASE WHEN s.color_id IS NOT NULL THEN s.s_price else e.x_price END AS xpsums,
            CASE WHEN h.KeyID IS NOT NULL THEN h.KeyID ELSE 11 END AS KeyID
    FROM dbo.u_tmbox a
	     INNER JOIN u_tmboxsub b ON a.id=b.code
	     LEFT JOIN dbo.b_clothing d ON d.id=b.clothing_id
	     LEFT JOIN dbo.b_style e ON e.id=d.style_id	 
	     LEFT JOIN dbo.b_color f ON f.id=d.color_id
	     LEFT JOIN dbo.b_size g ON g.id=d.size_id
	     LEFT JOIN dbo.#TempSize AS h ON h.sizeid = g.sizeid
	     LEFT JOIN dbo.b_supplier i ON i.id=e.supplier_id
         LEFT JOIN (
            SELECT aa.style_id,aa.color_id,aa.s_price
            FROM s_followpricestyc aa 
            WHERE aa.depot_id=@depot_id and aa.d_type=1
        )s on s.style_id=e.id and s.color_id=f.id
    WHERE a.id=@BillID AND b.nums!=0
) a 
group by a.x_price
";
            // depot_id chooses whose follow prices apply; inside the batch, id is copied into
            // @BillID.
            db.Execute(string.Format(strSql, sub_table), new { id, depot_id });

            if (!byviewpirce)
            {
                // The null condition clears every row; nums is left as is, so quantities still
                // print.
                db.Update(sub_table, new { x_price = 0, xpsums = 0 }, null);
                db.Update(main_table, new { xpsums = 0 }, null);
            }
        }
        /// <summary>
        /// 输出临时表单据头
        /// </summary>
        /// <param name="db"></param>
        /// <param name="main_table"></param>
        /// <param name="id"></param>
        /// <param name="company"></param>
        public void SellTmboxDiffTable(DbBase db, string main_table, string id, string company,bool byviewcost, bool byviewpirce)
        {
            // The result has one row per sell-line SKU, per box code and per seat, and oid numbers
            // the rows in bill, style, colour and size order. tmbox.code is part of the grouping,
            // so a bill packed in several boxes gives one row per box, and zxnums then counts only
            // that box. Example: shipped 10 and packed 4 gives fhnums 10, zxnums 4, cynums 6; with
            // no box, zxnums is NULL and cynums is 10.
            StringBuilder sbSql = new StringBuilder();

            // @id is a list of bill ids joined with ',' (quote, comma, quote), as the caller joins
            // them. Wrapping both sides in that delimiter makes the CHARINDEX match whole ids only,
            // so "12" does not match inside "112". For each SKU,
            // cynums is the shipped quantity minus the packed quantity. The packed sum is NULL
            // when no box holds the SKU.
            sbSql.AppendLine(@"
SELECT  @company AS company,ROW_NUMBER () OVER ( ORDER BY main.code, style.styleid, color.colorid, size.showorder ) oid
        ,main.id
        ,main.code
        ,main.selltype
        ,sdepot.depotid sdepot_code
        ,sdepot.s_name sdepot_name
        ,depot.depotid depot_code
        ,depot.s_name depot_name
        ,tmbox.code tm_code
        ,bs.seatid
        ,main.salestype
        ,main.comment
        ,sku.clothingid
        ,style.styleid style_code
        ,style.s_name style_name
        ,color.colorid color_code
        ,color.colorname color_name
        ,size.sizeid size_code
        ,size.sizename size_name
        ,mainsub.nums fhnums
        ,SUM(tmboxsub.nums) zxnums
        ,mainsub.nums - ISNULL(SUM ( tmboxsub.nums ), 0) cynums
        ,mainsub.x_price
        ,mainsub.discount
        ,mainsub.s_price
        ,mainsub.nums * mainsub.s_price spsums
INTO {0}
FROM u_sell main
INNER JOIN u_sellsub mainsub ON mainsub.code = main.id
LEFT JOIN u_tmbox tmbox ON tmbox.cz_id = main.id
LEFT JOIN u_tmboxsub tmboxsub ON tmboxsub.code = tmbox.id AND tmboxsub.clothing_id = mainsub.clothing_id
INNER JOIN b_depot sdepot ON sdepot.id = main.setdepot_id
INNER JOIN b_depot depot ON depot.id = main.depot_id
INNER JOIN b_clothing sku ON sku.id = mainsub.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
LEFT JOIN view_depot_clothing_seat bss ON bss.clothing_id = mainsub.clothing_id AND bss.depot_id = main.setdepot_id
LEFT JOIN b_seat bs ON bs.id = bss.seat_id
WHERE CHARINDEX(''',''' + CONVERT(NVARCHAR(MAX), main.id) + ''',''', ''',''' + @id + ''',''') > 0
GROUP BY main.id
        ,main.code
        ,main.selltype
        ,sdepot.depotid
        ,sdepot.s_name
        ,depot.depotid
        ,depot.s_name
        ,tmbox.code
        ,bs.seatid
        ,main.salestype
        ,main.comment
        ,sku.clothingid
        ,style.styleid
        ,style.s_name
        ,color.colorid
        ,color.colorname
        ,size.sizeid
        ,size.sizename
        ,mainsub.nums
        ,mainsub.x_price
        ,mainsub.discount
        ,mainsub.s_price
        ,size.showorder
ORDER BY main.code,style.styleid,color.colorid,size.sizeid;");

            // The SQL contains no other braces, so Format only inserts the table name; a null
            // company becomes empty.
            db.Execute(string.Format(sbSql.ToString(), main_table), new { id, company = company ?? "" });

            // Without price permission, all price columns and spsums in the filled table are set to
            // zero. The null condition applies this to every row.
            if (!byviewpirce)
            {
                db.Update(main_table, new { x_price = 0, discount = 0, s_price = 0, spsums = 0 }, null);
            }
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <returns></returns>
        public string GetParams(DbArray dba)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DbObject dbo in dba)
            {
                // Each id is followed by a comma, and the last comma is cut off below. For
                // example, ids 5 and 7 give "5,7".
                sb.Append(string.Format("{0},", dbo.GetString("id")));
            }
            // An empty array leaves the builder empty, so this throws before Substring could be
            // called with a length of -1.
            if (sb.ToString().Length < 1) throw new Exception("请传入正确ID!");
            return sb.ToString().Substring(0, sb.ToString().Length - 1);
        }
    }
}
