/*
 * Validates rows imported from Excel into a staging table named by temp_excel, then writes them
 * into style, lookup and voucher tables. Each Check method copies the staging rows into #temp and
 * marks each one states 0 with an importable text, or states -1 with a reason. It saves the result
 * into a new table named by invalid_temp. The matching write step then merges or inserts only rows
 * not marked -1. For vouchers, valid lines are grouped into headers with new ids in temp_main,
 * read back one header at a time and inserted. Table names are spliced into the SQL, while ids,
 * codes and user names are passed as parameters.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;

namespace RENVAREX.ExcelTools.DataAccess
{
    public partial class DAArchives
    {
        /// <summary>
        /// Copies style attributes from a checked import table onto existing b_style rows, matched
        /// on styleid. Rows marked -1 are skipped. Import rows with no matching style are ignored,
        /// because the MERGE has no insert branch.
        /// </summary>
        public void UpdateStyleArrt(DbBase db,string invalid_temp)
        {
            // Each column is overwritten only when the import value is non-blank, and it is
            // trimmed first. A blank or null keeps the stored value, so a sheet cannot clear a
            // field. The supplier price and discount compare against 0 instead, so a zero also
            // keeps the old value. update_date is set on every matched row. A styleid may appear
            // only once among the source rows, since MERGE refuses to update the same target row
            // twice.
            db.Execute(@"MERGE INTO dbo.b_style AS aa
USING ( 
    SELECT * FROM "+invalid_temp+@" a WHERE a.states!=-1 
) AS bb
ON aa.styleid = bb.styleid
WHEN MATCHED THEN UPDATE SET 
               aa.helpid = CASE WHEN ISNULL(bb.helpid,'')!='' THEN LTRIM(RTRIM(bb.helpid)) ELSE aa.helpid END ,
               aa.unit = CASE WHEN ISNULL(bb.unit,'')!='' THEN LTRIM(RTRIM(bb.unit)) ELSE aa.unit END ,
               aa.st_year = CASE WHEN ISNULL(bb.st_year,'')!='' THEN LTRIM(RTRIM(bb.st_year)) ELSE aa.st_year END ,
               aa.st_month = CASE WHEN ISNULL(bb.st_month,'')!='' THEN LTRIM(RTRIM(bb.st_month)) ELSE aa.st_month END ,
               aa.st_dl = CASE WHEN ISNULL(bb.st_dl,'')!='' THEN LTRIM(RTRIM(bb.st_dl)) ELSE aa.st_dl END ,
               aa.st_xl = CASE WHEN ISNULL(bb.st_xl,'')!='' THEN LTRIM(RTRIM(bb.st_xl)) ELSE aa.st_xl END ,
               aa.st_cloth = CASE WHEN ISNULL(bb.st_cloth,'')!='' THEN LTRIM(RTRIM(bb.st_cloth)) ELSE aa.st_cloth END ,
               aa.st_xz = CASE WHEN ISNULL(bb.st_xz,'')!='' THEN LTRIM(RTRIM(bb.st_xz)) ELSE aa.st_xz END ,
               aa.st_type = CASE WHEN ISNULL(bb.st_type,'')!='' THEN LTRIM(RTRIM(bb.st_type)) ELSE aa.st_type END ,
               aa.st_sex = CASE WHEN ISNULL(bb.st_sex,'')!='' THEN LTRIM(RTRIM(bb.st_sex)) ELSE aa.st_sex END ,
               aa.st_pitch = CASE WHEN ISNULL(bb.st_pitch,'')!='' THEN LTRIM(RTRIM(bb.st_pitch)) ELSE aa.st_pitch END ,
               aa.st_patern = CASE WHEN ISNULL(bb.st_patern,'')!='' THEN LTRIM(RTRIM(bb.st_patern)) ELSE aa.st_patern END ,
               aa.st_bd = CASE WHEN ISNULL(bb.st_bd,'')!='' THEN LTRIM(RTRIM(bb.st_bd)) ELSE aa.st_bd END ,
               aa.st_selltype = CASE WHEN ISNULL(bb.st_selltype,'')!='' THEN LTRIM(RTRIM(bb.st_selltype)) ELSE aa.st_selltype END ,
               aa.st_form = CASE WHEN ISNULL(bb.st_form,'')!='' THEN LTRIM(RTRIM(bb.st_form)) ELSE aa.st_form END ,
               aa.st_stylist = CASE WHEN ISNULL(bb.st_stylist,'')!='' THEN LTRIM(RTRIM(bb.st_stylist)) ELSE aa.st_stylist END ,
               aa.st_price = CASE WHEN ISNULL(bb.st_price,'')!='' THEN LTRIM(RTRIM(bb.st_price)) ELSE aa.st_price END ,
               aa.st_material = CASE WHEN ISNULL(bb.st_material,'')!='' THEN LTRIM(RTRIM(bb.st_material)) ELSE aa.st_material END ,
               aa.st_style = CASE WHEN ISNULL(bb.st_style,'')!='' THEN LTRIM(RTRIM(bb.st_style)) ELSE aa.st_style END ,
               aa.st_template = CASE WHEN ISNULL(bb.st_template,'')!='' THEN LTRIM(RTRIM(bb.st_template)) ELSE aa.st_template END ,
               aa.st_element = CASE WHEN ISNULL(bb.st_element,'')!='' THEN LTRIM(RTRIM(bb.st_element)) ELSE aa.st_element END ,
               aa.st_colour = CASE WHEN ISNULL(bb.st_colour,'')!='' THEN LTRIM(RTRIM(bb.st_colour)) ELSE aa.st_colour END ,
               aa.st_clothlen = CASE WHEN ISNULL(bb.st_clothlen,'')!='' THEN LTRIM(RTRIM(bb.st_clothlen)) ELSE aa.st_clothlen END ,
               aa.st_outside = CASE WHEN ISNULL(bb.st_outside,'')!='' THEN LTRIM(RTRIM(bb.st_outside)) ELSE aa.st_outside END ,
               aa.st_thickness = CASE WHEN ISNULL(bb.st_thickness,'')!='' THEN LTRIM(RTRIM(bb.st_thickness)) ELSE aa.st_thickness END ,
               aa.st_buyer = CASE WHEN ISNULL(bb.st_buyer,'')!='' THEN LTRIM(RTRIM(bb.st_buyer)) ELSE aa.st_buyer END ,
               aa.st_dh_month = CASE WHEN ISNULL(bb.st_dh_month,'')!='' THEN LTRIM(RTRIM(bb.st_dh_month)) ELSE aa.st_dh_month END ,
               aa.st_dh_type = CASE WHEN ISNULL(bb.st_dh_type,'')!='' THEN LTRIM(RTRIM(bb.st_dh_type)) ELSE aa.st_dh_type END ,
               aa.st_dh_date = CASE WHEN ISNULL(bb.st_dh_date,'')!='' THEN LTRIM(RTRIM(bb.st_dh_date)) ELSE aa.st_dh_date END ,
               aa.st_attribute = CASE WHEN ISNULL(bb.st_attribute,'')!='' THEN LTRIM(RTRIM(bb.st_attribute)) ELSE aa.st_attribute END ,
               aa.st_color_system = CASE WHEN ISNULL(bb.st_color_system,'')!='' THEN LTRIM(RTRIM(bb.st_color_system)) ELSE aa.st_color_system END ,
               aa.st_color_block = CASE WHEN ISNULL(bb.st_color_block,'')!='' THEN LTRIM(RTRIM(bb.st_color_block)) ELSE aa.st_color_block END ,
               aa.st_ages = CASE WHEN ISNULL(bb.st_ages,'')!='' THEN LTRIM(RTRIM(bb.st_ages)) ELSE aa.st_ages END ,
               aa.st_mbtype = CASE WHEN ISNULL(bb.st_mbtype,'')!='' THEN LTRIM(RTRIM(bb.st_mbtype)) ELSE aa.st_mbtype END ,
               aa.style_label = CASE WHEN ISNULL(bb.style_label,'')!='' THEN LTRIM(RTRIM(bb.style_label)) ELSE aa.style_label END ,
               aa.st_sell_label = CASE WHEN ISNULL(bb.st_sell_label,'')!='' THEN LTRIM(RTRIM(bb.st_sell_label)) ELSE aa.st_sell_label END ,
               aa.comment = CASE WHEN ISNULL(bb.comment,'')!='' THEN LTRIM(RTRIM(bb.comment)) ELSE aa.comment END ,
               aa.st_produces = CASE WHEN ISNULL(bb.st_produces,'')!='' THEN LTRIM(RTRIM(bb.st_produces)) ELSE aa.st_produces END,
               aa.st_supplier1 = CASE WHEN ISNULL(bb.st_supplier1,'')!='' THEN LTRIM(RTRIM(bb.st_supplier1)) ELSE aa.st_supplier1 END,
               aa.st_supplier2 = CASE WHEN ISNULL(bb.st_supplier2,'')!='' THEN LTRIM(RTRIM(bb.st_supplier2)) ELSE aa.st_supplier2 END,
               aa.st_supplier3 = CASE WHEN ISNULL(bb.st_supplier3,'')!='' THEN LTRIM(RTRIM(bb.st_supplier3)) ELSE aa.st_supplier3 END,
               aa.st_supplier4 = CASE WHEN ISNULL(bb.st_supplier4,'')!='' THEN LTRIM(RTRIM(bb.st_supplier4)) ELSE aa.st_supplier4 END,
               aa.st_sup_stycode = CASE WHEN ISNULL(bb.st_sup_stycode,'')!='' THEN LTRIM(RTRIM(bb.st_sup_stycode)) ELSE aa.st_sup_stycode END,
               aa.st_sup_styprice = CASE WHEN ISNULL(bb.st_sup_styprice,0)!=0 THEN LTRIM(RTRIM(bb.st_sup_styprice)) ELSE aa.st_sup_styprice END,
               aa.st_sup_stydis = CASE WHEN ISNULL(bb.st_sup_stydis,0)!=0 THEN LTRIM(RTRIM(bb.st_sup_stydis)) ELSE aa.st_sup_stydis END,
               aa.st_sup_stycard = CASE WHEN ISNULL(bb.st_sup_stycard,'')!='' THEN LTRIM(RTRIM(bb.st_sup_stycard)) ELSE aa.st_sup_stycard END, 
               aa.update_date =getdate();
");
        }

        /// <summary>
        /// Builds invalid_temp from a voucher sheet in temp_excel. Each row is joined to its
        /// settlement party and to lookup rows by name within lookup codes '4001' to '4004'. The
        /// row is then marked importable or rejected.
        /// </summary>
        public void CheckDjCertDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            StringBuilder sb = new StringBuilder();
            // Rows with a blank party id are dropped before checking. The CASE branches are tried
            // in order and the first hit sets both state and text. A lookup with no match has a
            // null state, so ISNULL turns it into 0 and it fails the enabled test. The account is
            // checked only when a match was found, so an unknown or blank account still passes.
            // The summary is not checked at all here.
            sb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(50)) AS states_text,
结算方编号 AS merchantid,b.s_name AS merchant_name,收款方式 AS set_fktype,
收款日期 AS set_date,账号名称 AS account_name,账单编号 AS bill,
备注 AS comment,e.lookid AS st_km_code,科目名称 AS st_km_name,
摘要 AS st_zy,应收金额 AS yfsums,已收金额 AS yssums,明细备注 AS sub_comment,
b.states AS merchant_states,c.states AS skfs_states,d.states AS account_states,
e.states AS st_km_states,f.states AS st_zy_states,
b.id AS merchant_id,c.id AS skfs_id,d.id AS account_id,e.id AS st_km_id,f.id AS st_zy_id
INTO #temp
FROM " + temp_excel + @" a
LEFT JOIN dbo.b_merchant b ON a.结算方编号=b.merchantid
LEFT JOIN dbo.b_looksub c ON a.收款方式=c.name AND c.code='4001'
LEFT JOIN dbo.b_looksub d ON a.账号名称=d.name AND d.code='4002'
LEFT JOIN dbo.b_looksub e ON a.科目名称=e.name AND e.code='4004'
LEFT JOIN dbo.b_looksub f ON a.摘要=f.name AND f.code='4003'
WHERE ISNULL(a.结算方编号,'')!='';

UPDATE a
SET a.states = CASE 
            WHEN ISNULL(a.merchant_states,0)!=1 THEN -1
            WHEN ISNULL(a.skfs_states,0)!=1 THEN -1
            WHEN a.account_id IS NOT NULL AND ISNULL(a.account_states,0)!=1 THEN -1
            WHEN ISNULL(a.st_km_states,0)!=1 THEN -1
            --WHEN ISNULL(a.st_zy_states,0)!=1 THEN -1
			WHEN a.merchant_id IS NULL THEN -1 
            WHEN a.skfs_id IS NULL THEN -1 
			--WHEN a.account_id IS NULL THEN -1 
			WHEN a.st_km_id IS NULL THEN -1 
			--WHEN a.st_zy_id IS NULL THEN -1
            ELSE 0 END,
	a.states_text = CASE 
            WHEN ISNULL(a.merchant_states,0)!=1 THEN '结算方未启用'
            WHEN ISNULL(a.skfs_states,0)!=1 THEN '收款方式未启用'
            WHEN a.account_id IS NOT NULL AND ISNULL(a.account_states,0)!=1 THEN '账号名称未启用'
            WHEN ISNULL(a.st_km_states,0)!=1 THEN '科目档案未启用'
            --WHEN ISNULL(a.st_zy_states,0)!=1 THEN '凭证摘要未启用'
			WHEN a.merchant_id IS NULL THEN '结算方不存在'
            WHEN a.skfs_id IS NULL THEN '收款方式不存在'
			--WHEN a.account_id IS NULL THEN '账号名称不存在'
			WHEN a.st_km_id IS NULL THEN '科目档案不存在'
			--WHEN a.st_zy_id IS NULL THEN '凭证摘要不存在'
            ELSE '可导入' END
FROM #temp a

SELECT * 
into " + invalid_temp + @"
FROM #temp");
            // SELECT INTO creates invalid_temp, so a table by that name must not already exist
            // when this runs.
            db.Execute(sb.ToString());
        }
        /// <summary>
        /// Gives every distinct voucher header a new id from func_id. The header is party, bill,
        /// method, date, account and comment. The id is then copied onto each valid detail line of
        /// that header in temp_main. Nulls and empty strings count as equal in the grouping and the
        /// join, so a null and an empty bill fall into the same voucher.
        /// </summary>
        public void GetBatchTempMerchantCertArchives(DbBase db, string invalid_temp, string temp_main)
        {
            StringBuilder sb = new StringBuilder();
            // Only rows with states 0 take part. Example: three valid lines for party M1 with
            // bills B1, B1 and B2 and otherwise equal fields give two ids, and temp_main receives
            // three rows. merchant_id is compared without ISNULL, which suits states 0 rows
            // because they always have a matched party.
            sb.AppendLine(
                #region Sql
                @"IF OBJECT_ID('tempdb..#temp_newid')<>0 DROP TABLE #temp_newid
SELECT dbo.func_id() AS id, a.merchant_id, a.set_fktype, a.set_date, a.account_name, a.bill, a.comment
INTO #temp_newid
FROM(
    SELECT a.merchant_id, ISNULL(a.bill, '') AS bill, ISNULL(a.set_fktype, '') AS set_fktype, ISNULL(a.set_date, '') AS set_date, ISNULL(a.account_name, '') AS account_name, ISNULL(a.comment, '') AS comment
    FROM " + invalid_temp + @" a
	WHERE a.states = 0

    GROUP BY a.merchant_id, ISNULL(a.bill, ''), ISNULL(a.set_fktype, ''), ISNULL(a.set_date, ''), ISNULL(a.account_name, ''), ISNULL(a.comment, '')
) AS a

SELECT b.id,a.*
INTO " + temp_main + @"
FROM " + invalid_temp + @" a
INNER JOIN #temp_newid b ON a.merchant_id=b.merchant_id
AND ISNULL(a.bill, '') = ISNULL(b.bill, '')
AND ISNULL(a.set_fktype, '') = ISNULL(b.set_fktype, '')
AND ISNULL(a.set_date, '') = ISNULL(b.set_date, '')
AND ISNULL(a.account_name, '') = ISNULL(b.account_name, '')
AND ISNULL(a.comment, '') = ISNULL(b.comment, '')
WHERE a.states = 0");
                #endregion

            // temp_main is created by SELECT INTO and must not already exist.
            db.Execute(sb.ToString());
        }
        /// <summary>
        /// Returns one row per voucher id from temp_main. Lines of one id share their header fields
        /// up to null versus empty, and MAX skips nulls, so it returns that shared value.
        /// </summary>
        public DbArray GetMchCertArchives(DbBase db, string temp_main)
        {
            return db.Query(@"SELECT id, merchant_id, MAX(set_fktype) AS set_fktype, MAX(set_date) AS set_date, MAX(account_name) AS account_name, MAX(bill) AS bill, MAX(comment) AS comment 
FROM " + temp_main + @" a
WHERE a.states!=-1
GROUP BY id, merchant_id");
        }
        /// <summary>
        /// Builds invalid_temp from a sheet keyed by dealer. Each row is joined to b_merchant and
        /// to lookups under codes '4001' and '4003' only.
        /// </summary>
        public void CheckCertlistDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            StringBuilder sb = new StringBuilder();
            // Unlike the voucher check, the summary lookup must exist and be enabled here. There
            // are no date, account or subject columns. Rows with a blank dealer are dropped, and
            // the first matching CASE branch sets the state and text.
            sb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(50)) AS states_text,
经销商 AS mch_sup_dpt_id,b.s_name AS merchant_name,收款方式 AS st_sk_type,
备注 AS comment,摘要 AS st_zy,应收 AS yfsums,已收 AS yssums,
b.states AS merchant_states,c.states AS skfs_states,f.states AS st_zy_states,
b.id AS merchant_id,c.id AS skfs_id,f.id AS st_zy_id
INTO #temp
FROM " + temp_excel + @" a
LEFT JOIN dbo.b_merchant b ON a.经销商=b.merchantid
LEFT JOIN dbo.b_looksub c ON a.收款方式=c.name AND c.code='4001'
LEFT JOIN dbo.b_looksub f ON a.摘要=f.name AND f.code='4003'
WHERE ISNULL(a.经销商,'')!='';

UPDATE a
SET a.states = CASE 
            WHEN ISNULL(a.merchant_states,0)!=1 THEN -1
            WHEN ISNULL(a.skfs_states,0)!=1 THEN -1
            WHEN ISNULL(a.st_zy_states,0)!=1 THEN -1
			WHEN a.merchant_id IS NULL THEN -1 
            WHEN a.skfs_id IS NULL THEN -1 
			WHEN a.st_zy_id IS NULL THEN -1
            ELSE 0 END,
	a.states_text = CASE 
            WHEN ISNULL(a.merchant_states,0)!=1 THEN '结算方未启用'
            WHEN ISNULL(a.skfs_states,0)!=1 THEN '收款方式未启用'
            WHEN ISNULL(a.st_zy_states,0)!=1 THEN '凭证摘要未启用'
			WHEN a.merchant_id IS NULL THEN '结算方不存在'
            WHEN a.skfs_id IS NULL THEN '收款方式不存在'
			WHEN a.st_zy_id IS NULL THEN '凭证摘要不存在'
            ELSE '可导入' END
FROM #temp a

SELECT * 
into " + invalid_temp + @"
FROM #temp");
            db.Execute(sb.ToString());
        }

        /// <summary>
        /// Inserts one header row into u_certlist. The column mapping of data is left to db.Insert.
        /// </summary>
        public void AddCertlist(DbBase db, Object data)
        {
            db.Insert("u_certlist", data);
        }

        /// <summary>
        /// Inserts one detail row into u_certlistsub.
        /// </summary>
        public void AddCertlistSub(DbBase db, Object data_sub)
        {
            db.Insert("u_certlistsub", data_sub);
        }
        /// <summary>
        /// Returns every row of invalid_temp, including rows marked -1, with no filtering or
        /// ordering.
        /// </summary>
        public DbArray GetCertlistToMerchantCertSub(DbBase db, string invalid_temp)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"select * from " + invalid_temp + @"");
            return db.Query(sb.ToString());
        }
        /// <summary>
        /// Inserts one voucher header into u_certmch. It is usually fed from a GetMchCertArchives
        /// row.
        /// </summary>
        public void AddDjCert(DbBase db, Object data)
        {
            db.Insert("u_certmch", data);
        }

        /// <summary>
        /// Returns all lines of temp_main that carry the given voucher id, that is, the details of
        /// one header built by GetBatchTempMerchantCertArchives.
        /// </summary>
        public DbArray GetDjCertToMerchantCertSub(DbBase db, string temp_main, string id)
        {
            StringBuilder sb = new StringBuilder();
            // Only the table name is spliced in, while the id is bound to @id.
            sb.AppendLine(@"select * from " + temp_main + " where id=@id");
            return db.Query(sb.ToString(), new object[] {new StringItem(id)});
        }
        /// <summary>
        /// Inserts one voucher detail row into u_certsub.
        /// </summary>
        public void AddDjCertSub(DbBase db, Object data_sub)
        {
            db.Insert("u_certsub", data_sub);
        }

        /// <summary>
        /// Totals the receivable and received amounts of all u_certsub lines with the given code.
        /// </summary>
        public DbObject getSum(DbFactory db,string code)
        {

            // With no matching lines, SUM yields null in both columns rather than 0.
            string sql = @"SELECT SUM(yfsums) AS yfsums,SUM(yssums) AS yssums 
FROM dbo.u_certsub
WHERE code=@code";
            return db.QueryItem(sql, new object[] { new StringItem(code) });


        }
        /// <summary>
        /// Writes the fields in p to the u_certmch row identified by code, through db.Update.
        /// </summary>
        public void updateMchCert(DbFactory db, object p,string code)
        {

            db.Update("u_certmch", p, new StringItem(code));


        }

        /// <summary>
        /// Builds invalid_temp from a price sheet. Each row carries a trimmed styleid and six price
        /// columns that stay as text until checked.
        /// </summary>
        public void CheckSetStylePriceDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            StringBuilder sb = new StringBuilder();
            // The first UPDATE uses an inner join, so rows whose style is missing are left
            // untouched; the final inner join then drops them, and they never reach invalid_temp.
            // Next, every copy of a repeated styleid is rejected: 'S1' twice gives nums 2 and both
            // rows become -1. Each price check may overwrite an earlier reason, so the last
            // failing column names the row. Blank prices pass. Only styles whose brand_id matches
            // a b_looksub row with code '1000' are kept.
            sb.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(50)) AS states_text,
       LTRIM(RTRIM(a.款式编号)) AS styleid,
       LTRIM(RTRIM(a.计划成本)) AS h_cost,
       LTRIM(RTRIM(a.实际成本)) AS j_cost,
       LTRIM(RTRIM(a.零售原价)) AS j_price,
       LTRIM(RTRIM(a.零售现价)) AS x_price,
       LTRIM(RTRIM(a.批发原价)) AS pj_price,
       LTRIM(RTRIM(a.批发现价)) AS px_price
INTO #temp
FROM " + temp_excel + @" a
WHERE ISNULL(rtrim(ltrim(a.款式编号)),'')!='';

UPDATE a
SET a.states = CASE
            WHEN ISNULL(rtrim(ltrim(a.styleid)),'') = '' THEN -1
            WHEN ISNULL(b.id,'') = '' THEN -1
            ELSE 0 END,
	a.states_text = CASE
            WHEN ISNULL(rtrim(ltrim(a.styleid)),'') = '' THEN '款式编号为空'
            WHEN ISNULL(b.id,'') = '' THEN '款式编号不存在'
            ELSE '可导入' END
FROM #temp AS a
INNER JOIN b_style AS b ON a.styleid = b.styleid;

WITH sub AS
(
    SELECT rtrim(ltrim(styleid)) AS styleid,COUNT(1) AS nums 
    FROM #temp
    GROUP BY rtrim(ltrim(styleid))
)
UPDATE #temp SET states = -1,states_text = '款式编号重复'
FROM #temp a
INNER JOIN sub b ON a.styleid = b.styleid
WHERE b.nums >= 2;

UPDATE #temp SET states=-1,states_text='计划成本必须为数值' 
WHERE ISNULL(rtrim(ltrim(h_cost)),'') != '' AND ISNUMERIC(h_cost) = 0

UPDATE #temp SET states=-1,states_text='实际成本必须为数值' 
WHERE ISNULL(rtrim(ltrim(j_cost)),'') != '' AND ISNUMERIC(j_cost) = 0

UPDATE #temp SET states=-1,states_text='零售原价必须为数值' 
WHERE ISNULL(rtrim(ltrim(j_price)),'') != '' AND ISNUMERIC(j_price) = 0

UPDATE #temp SET states=-1,states_text='零售现价必须为数值' 
WHERE ISNULL(rtrim(ltrim(x_price)),'') != '' AND ISNUMERIC(x_price) = 0 

UPDATE #temp SET states=-1,states_text='批发原价必须为数值'
WHERE ISNULL(rtrim(ltrim(pj_price)),'') != '' AND ISNUMERIC(pj_price) = 0

UPDATE #temp SET states=-1,states_text='批发现价必须为数值' 
WHERE ISNULL(rtrim(ltrim(px_price)),'') != '' AND ISNUMERIC(px_price) = 0

SELECT a.states,a.states_text,b.id AS style_id,b.styleid,b.s_name AS style_name,b.helpid,
       c.name AS brand_name,b.st_year,b.st_month,b.st_dl,b.st_xl,
       a.h_cost, a.j_cost ,a.j_price ,a.x_price ,a.pj_price ,a.px_price 
INTO " + invalid_temp + @"
FROM #temp AS a
INNER JOIN b_style AS b ON a.styleid = b.styleid
INNER JOIN b_looksub AS c ON b.brand_id = c.id
WHERE c.code = '1000'");
            // invalid_temp is created here and must not exist beforehand.
            db.Execute(sb.ToString());
        }

        /// <summary>
        /// Writes the six checked prices onto b_style for rows not marked -1. Each styleid is
        /// already unique after the duplicate check, so each style is matched once.
        /// </summary>
        public void SetStylePriceUpdateStylePrice(DbBase db, string invalid_temp)
        {
            // A blank price keeps the stored value. Non-blank values were already trimmed during
            // the check, so they are assigned as they are.
            db.Execute(@"
MERGE INTO dbo.b_style AS aa
USING ( 
    SELECT * 
    FROM " + invalid_temp + @" a
    WHERE a.states != -1
) AS bb ON aa.styleid = bb.styleid
WHEN MATCHED THEN
UPDATE SET 
aa.h_cost = CASE WHEN ISNULL(bb.h_cost,'') = '' THEN aa.h_cost ELSE bb.h_cost END ,
aa.j_cost = CASE WHEN ISNULL(bb.j_cost,'') = '' THEN aa.j_cost ELSE bb.j_cost END ,
aa.j_price = CASE WHEN ISNULL(bb.j_price,'') = '' THEN aa.j_price ELSE bb.j_price END ,
aa.x_price = CASE WHEN ISNULL(bb.x_price,'') = '' THEN aa.x_price ELSE bb.x_price END ,
aa.pj_price = CASE WHEN ISNULL(bb.pj_price,'') = '' THEN aa.pj_price ELSE bb.pj_price END ,
aa.px_price = CASE WHEN ISNULL(bb.px_price,'') = '' THEN aa.px_price ELSE bb.px_price END;");
        }

        /// <summary>
        /// Builds invalid_temp from a lookup sheet holding a type code, name, display order and
        /// description. A row is rejected when the code or name is blank, the pair already exists
        /// in b_looksub, or it repeats within the sheet.
        /// </summary>
        public void CheckLookSubDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            StringBuilder sb = new StringBuilder();
            // No rows are filtered out before checking, so blank rows appear as rejected. The
            // display order must be a whole number: '12' passes, while '3.0' fails because it
            // contains a dot. A blank order passes. The later UPDATEs overwrite the reason set by
            // the first one.
            sb.AppendLine(@"
IF OBJECT_ID('tempdb..#temp') <> 0 DROP TABLE #temp;
SELECT CAST('0' AS int) AS states,
       CAST('可导入' AS VARCHAR(50)) AS states_text,
       LTRIM(RTRIM(a.类型编号)) AS code,
       LTRIM(RTRIM(a.名称)) AS name,
       LTRIM(RTRIM(a.显示次序)) AS showorder,
       LTRIM(RTRIM(a.描述)) AS comment
INTO #temp
FROM " + temp_excel + @" a;

UPDATE a SET 
    a.states = CASE WHEN ISNULL(rtrim(ltrim(a.code)),'') = '' THEN -1
                    WHEN ISNULL(rtrim(ltrim(a.name)),'') = '' THEN -1
                    WHEN ISNULL(rtrim(ltrim(b.id)),'') != '' THEN -1
               ELSE 0 END,
	a.states_text = CASE WHEN ISNULL(rtrim(ltrim(a.code)),'') = '' THEN '类型编号为空'
                         WHEN ISNULL(rtrim(ltrim(a.name)),'') = '' THEN '名称为空'
                         WHEN ISNULL(rtrim(ltrim(b.id)),'') != '' THEN '该资料已存在'
                    ELSE '可导入' END
FROM #temp AS a
LEFT JOIN b_looksub AS b ON a.code = b.code AND a.name = b.name;

WITH sub AS
(
    SELECT rtrim(ltrim(code)) AS code,rtrim(ltrim(name)) AS name,COUNT(1) AS nums 
    FROM #temp
    GROUP BY rtrim(ltrim(code)),rtrim(ltrim(name))
)
UPDATE #temp SET states = -1,states_text = '款式编号重复'
FROM #temp a
INNER JOIN sub b ON a.code = b.code AND a.name = b.name
WHERE b.nums >= 2;

UPDATE #temp SET states=-1,states_text='显示次序必须为整数' 
WHERE ISNULL(rtrim(ltrim(showorder)),'') != '' AND (ISNUMERIC(showorder) = 0 OR CHARINDEX('.',CONVERT(VARCHAR(200),showorder)) != 0)

SELECT *
INTO " + invalid_temp + @"
FROM #temp
ORDER BY states");
            db.Execute(sb.ToString());
        }

        /// <summary>
        /// Inserts rows with states 0 into b_looksub, generating a lookid for each and stamping
        /// cr_name with username.
        /// </summary>
        public void InsertLookSub(DbBase db, string invalid_temp, string username)
        {
            // For each code, the highest existing lookid starting with 'EX' is found and its last
            // four characters read as a number. The row number within the code, ordered by name,
            // is then added. Example: a stored max of EX0012 and new names A and B give EX0013 and
            // EX0014. A code without EX ids starts from EX0000, so its first row gets EX0001. NOT
            // MATCHED skips any code and name pair already present.
            db.Execute(@"
MERGE INTO dbo.b_looksub AS aa
USING
(
    SELECT 'EX' + RIGHT('0000' + RTRIM(CAST(CAST(RIGHT(ISNULL(b.max_id,'EX0000'),4) AS INT)+ROW_NUMBER() OVER(PARTITION BY a.code ORDER BY a.name) AS VARCHAR(4))),4) AS max_id,a.code,a.name,a.showorder,a.comment
    FROM (
        SELECT code,RTRIM(LTRIM(name)) AS name,showorder,comment
        FROM " + invalid_temp + @"
        WHERE states = 0
    ) AS a
    LEFT JOIN (
        SELECT a.code,MAX(a.lookid) AS max_id
        FROM dbo.b_looksub AS a
        WHERE a.lookid LIKE 'EX%'
        GROUP BY a.code
    ) AS b ON a.code = b.code
    WHERE ISNULL(a.name,'') != ''
) AS bb ON aa.code = bb.code AND aa.name = bb.name
WHEN NOT MATCHED THEN 
INSERT(id,states,d_type,code,lookid,name,showorder,comment,cr_date,cr_name)
VALUES(dbo.func_id(),1,0,bb.code,bb.max_id,bb.name,bb.showorder,bb.comment,GETDATE(),@username);", new object[] { new StringItem(username) });
        }

        /// <summary>
        /// Builds invalid_temp from a sheet of style, colour and size ids with a quantity and a
        /// payment ratio. A row is rejected when any id is blank or unknown.
        /// </summary>
        public void CheckAdvanceRetailActivityDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            StringBuilder sb = new StringBuilder();
            // A null quantity or ratio becomes 0 before checking. The quantity fails if it has any
            // character other than a digit, so '-1' and '1.5' fail. The ratio must be numeric with
            // at most two decimals and an integer part of 0. Traced: '0.25' passes, '0.125' has
            // three decimals and fails, and '1' fails on its integer part. clothingid joins the
            // three ids, so 'S1', '01' and 'M' give 'S101M'.
            sb.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(50)) AS states_text,
       LTRIM(RTRIM(a.款式编号)) AS styleid,
       LTRIM(RTRIM(a.颜色编号)) AS colorid,
       LTRIM(RTRIM(a.尺码编号)) AS sizeid,
       LTRIM(RTRIM(ISNULL(a.数量,0))) AS nums,
       LTRIM(RTRIM(ISNULL(a.支付比例,0))) AS pay_scale
INTO #temp
FROM " + temp_excel + @" a
WHERE ISNULL(rtrim(ltrim(a.款式编号)),'')!='';

UPDATE a
SET a.states = CASE 
            WHEN ISNULL(rtrim(ltrim(a.styleid)),'') = '' THEN -1
            WHEN ISNULL(rtrim(ltrim(a.colorid)),'') = '' THEN -1
            WHEN ISNULL(rtrim(ltrim(a.sizeid)),'') = '' THEN -1
            WHEN ISNULL(b.id,'') = '' THEN -1
            WHEN ISNULL(c.id,'') = '' THEN -1
            WHEN ISNULL(d.id,'') = '' THEN -1
            ELSE 0 END,
	a.states_text = CASE 
            WHEN ISNULL(rtrim(ltrim(a.styleid)),'') = '' THEN '款式编号为空'
            WHEN ISNULL(rtrim(ltrim(a.colorid)),'') = '' THEN '颜色编号为空'
            WHEN ISNULL(rtrim(ltrim(a.sizeid)),'') = '' THEN '尺码编号为空'
            WHEN ISNULL(b.id,'') = '' THEN '款式编号不存在'
            WHEN ISNULL(c.id,'') = '' THEN '颜色编号不存在'
            WHEN ISNULL(d.id,'') = '' THEN '尺码编号不存在'
            ELSE '可导入' END
FROM #temp AS a
LEFT JOIN b_style AS b ON a.styleid = b.styleid
LEFT JOIN b_color AS c ON a.colorid = c.colorid
LEFT JOIN b_size AS d ON a.sizeid = d.sizeid 

UPDATE #temp SET states=-1,states_text='数量必须为数值'  WHERE nums LIKE '%[^0-9]%'
UPDATE #temp SET states=-1,states_text='支付比例必须为数值（数值在0~1之间）' WHERE ISNUMERIC(pay_scale) = 0 
OR (LEN(pay_scale) - CHARINDEX('.',CONVERT(VARCHAR(200),pay_scale))) > 2
OR LEFT(pay_scale,(CASE WHEN CHARINDEX('.', pay_scale) = 0 THEN LEN(pay_scale)+1 ELSE CHARINDEX('.', pay_scale) END)-1) <> 0

SELECT styleid + colorid + sizeid AS clothingid,* 
INTO " + invalid_temp + @"
FROM #temp");
            // invalid_temp is created by this statement and must not already exist.
            db.Execute(sb.ToString());
        }

        /// <summary>
        /// Returns rows of invalid_temp with style and colour names. The inner joins drop rows
        /// whose style or colour is unknown, but rows rejected for other reasons are kept.
        /// </summary>
        public DbArray GetDataValid(DbBase db, string invalid_temp)
        {
            return db.Query(@"SELECT a.*,b.s_name AS style_name,c.colorname AS color_name 
FROM " + invalid_temp + @" AS a
INNER JOIN b_style AS b ON a.styleid = b.styleid
INNER JOIN b_color AS c ON a.colorid = c.colorid");
        }
    }
}
