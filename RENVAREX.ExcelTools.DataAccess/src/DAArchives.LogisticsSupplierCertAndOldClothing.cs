/*
 * Builds and runs T-SQL batches that check spreadsheet rows staged in a table and then write the
 * accepted rows into business tables: presale details, shipping data for u_sell and u_selljh
 * orders, member top-ups, supplier payable headers and details, old article numbers, and style,
 * colour and size codes. Each check method copies the staged rows into a session #temp table. It
 * marks every row with states 0 (importable) or -1 plus a states_text, and then creates a
 * caller-named result table with SELECT INTO. The merge, insert and summary methods read that
 * result table and act only on rows with states 0, so a check must run before the step that
 * consumes its table. Table names are joined into the SQL text, while values such as dates, names,
 * codes and ids are sent as named parameters.
 */
using System;
using System.Text;
using Cloud.Public;

namespace RENVAREX.ExcelTools.DataAccess
{
    public partial class DAArchives
    {

        /// <summary>
        ///     预售方案：获取临时表基础信息
        /// </summary>
        public DbArray GetArchivesAdvRetailAct(DbBase db, string temp)
        {
            // The inner join keeps only staged rows whose clothingid exists in b_clothing and
            // returns b_clothing.id as clothing_id. A row whose states is NULL also drops out,
            // because NULL != -1 is not true.
            var StrSql = @"
SELECT b.id AS clothing_id,a.nums,a.pay_scale
FROM " + temp + @" AS a
INNER JOIN b_clothing AS b ON a.clothingid = b.clothingid
WHERE a.states!=-1";
            return db.Query(StrSql);
        }

        /// <summary>
        ///     删除预售方案明细
        /// </summary>
        public void DeleteArchivesAdvRetailAct(DbBase db, string id) {
            // id is passed in an anonymous object, so the property name id is what Delete matches
            // rows of u_presellsub against.
            db.Delete("dbo.u_presellsub",
                new
                {
                    id
                });
        }

        /// <summary>
        ///     添加预售方案明细
        /// </summary>
        public void AddArchivesAdvRetailAct(DbBase db, object data) {
            db.Insert("dbo.u_presellsub",
                data);
        }

        /// <summary>
        ///     校验快递信息正确性
        /// </summary>
        /// <param name="db"></param>
        /// <param name="invalid_temp"></param>
        /// <param name="temp_excel"></param>
        public void CheckSellLogisticsDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            // The whole batch runs in one Execute call, so #temp stays visible to every later
            // UPDATE and to the final SELECT INTO. The leading DROP removes a #temp left earlier
            // on the same connection.
            var strSql = new StringBuilder();
            // Rows with a blank 单号 never reach #temp. Each later UPDATE that sets -1 overwrites
            // states_text, so a row that fails several rules shows the last one in this order:
            // unknown code, duplicate code, freight not numeric, piece count not whole. For
            // example, a duplicated code whose 件数 is '1.5' ends with '件数必须为整数数值'. The LIKE
            // '%[^0-9]%' test rejects any non-digit, so '12' passes while '-3' and '1.5' fail. 运费
            // passes whenever ISNUMERIC accepts it.
            strSql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(50)) AS states_text,
       LTRIM(RTRIM(a.单号)) AS code,
       LTRIM(RTRIM(a.快递单号)) AS exp_number,
       LTRIM(RTRIM(a.快递公司)) AS exp_name,
       LTRIM(RTRIM(a.寄件时间)) AS set_date,
       LTRIM(RTRIM(a.收件公司)) AS get_company,
       LTRIM(RTRIM(a.收件人)) AS get_name,
       LTRIM(RTRIM(a.联系电话)) AS get_phone,
       LTRIM(RTRIM(a.收件地址)) AS get_address,
       LTRIM(RTRIM(a.箱数)) AS exp_cartons,
       LTRIM(RTRIM(a.付款方式)) AS exp_fkfs,
       LTRIM(RTRIM(a.备注信息)) AS comment,
       LTRIM(RTRIM(a.运费)) AS exp_extra,
       LTRIM(RTRIM(a.件数)) AS exp_nums
INTO #temp
FROM " + temp_excel + @" a
WHERE ISNULL(rtrim(ltrim(a.单号)),'')!='';

UPDATE a
SET a.states = CASE
            WHEN ISNULL(rtrim(ltrim(a.code)),'') = '' THEN -1
            WHEN ISNULL(b.id,'') = '' THEN -1
            --WHEN ISNULL(rtrim(ltrim(a.exp_name)),'') = '' THEN -1
         
            ELSE 0 END,
	a.states_text = CASE
            WHEN ISNULL(rtrim(ltrim(a.code)),'') = '' THEN '发货单号为空'
            WHEN ISNULL(b.id,'') = '' THEN '发货单号不存在'
            --WHEN ISNULL(rtrim(ltrim(a.exp_name)),'') = '' THEN '快递公司为空'
       
            ELSE '可导入' END
FROM #temp AS a
LEFT JOIN u_sell AS b (NOLOCK) ON a.code = b.code;

WITH sub AS
(
    SELECT rtrim(ltrim(code)) AS code,COUNT(1) AS nums 
    FROM #temp
    GROUP BY rtrim(ltrim(code))
)
UPDATE #temp SET states = -1,states_text = '发货单号重复'
FROM #temp a
INNER JOIN sub b ON a.code = b.code
WHERE b.nums >= 2;

UPDATE #temp SET states=-1,states_text='运费必须为数值' 
WHERE ISNULL(rtrim(ltrim(exp_extra)),'')!='' AND ISNUMERIC(exp_extra) = 0

UPDATE #temp SET states=-1,states_text='件数必须为整数数值'
WHERE ISNULL(rtrim(ltrim(exp_nums)),'')!='' AND rtrim(ltrim(exp_nums)) LIKE '%[^0-9]%' 

SELECT a.states,a.states_text,b.id AS code,a.code AS bill,a.exp_number,a.exp_name,a.set_date,a.get_company,
       a.get_name,a.get_phone,a.get_address,a.exp_cartons,a.exp_fkfs,a.comment,a.exp_extra,a.exp_nums
INTO " + invalid_temp + @"
FROM #temp AS a
LEFT JOIN u_sell AS b (NOLOCK) ON a.code = b.code;");
            // In the result table, code holds u_sell.id and bill holds the spreadsheet number.
            // AddMergeSellLogisticsData merges on that code column. SELECT INTO creates
            // invalid_temp, so the table must not exist before this call.
            db.Execute(strSql.ToString());
        }

        /// <summary>
        ///     合并销售快递信息数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="invalid_temp"></param>
        /// <param name="cr_date"></param>
        /// <param name="cr_name"></param>
        public void AddMergeSellLogisticsData(DbBase db, string invalid_temp,
            DateTime cr_date, string cr_name)
        {
            // Only states 0 rows reach the MERGE. The duplicate check has already marked every
            // repeated code -1, so no u_logistics row can be matched by more than one source row.
            var strSql = new StringBuilder();
            // On a match, each field takes the trimmed incoming value only when it is non-empty
            // and keeps the stored value otherwise. For example, an empty 快递公司 cell leaves
            // exp_name unchanged while a new 快递单号 replaces exp_number. update_date and update_name
            // are set on every match. An unmatched code inserts a new row with an id from
            // dbo.func_newid(). AppendFormat places invalid_temp at {0}, so the SQL text must
            // contain no other braces.
            strSql.AppendFormat(@"
MERGE dbo.u_logistics AS aa
USING
(
	SELECT code,exp_number,exp_name,set_date,get_company,get_name,get_phone,get_address,exp_cartons,exp_fkfs,comment,exp_extra,exp_nums
	FROM {0} AS a 
	WHERE a.states = 0
) bb ON aa.code = bb.code
WHEN MATCHED THEN 
UPDATE SET aa.exp_number = CASE WHEN ISNULL(bb.exp_number,'')!='' THEN LTRIM(RTRIM(bb.exp_number)) ELSE aa.exp_number END ,
           aa.exp_name = CASE WHEN ISNULL(bb.exp_name,'')!='' THEN LTRIM(RTRIM(bb.exp_name)) ELSE aa.exp_name END ,
           aa.set_date = CASE WHEN ISNULL(bb.set_date,'')!='' THEN LTRIM(RTRIM(bb.set_date)) ELSE aa.set_date END ,
           aa.get_company = CASE WHEN ISNULL(bb.get_company,'')!='' THEN LTRIM(RTRIM(bb.get_company)) ELSE aa.get_company END ,
           aa.get_name = CASE WHEN ISNULL(bb.get_name,'')!='' THEN LTRIM(RTRIM(bb.get_name)) ELSE aa.get_name END ,
           aa.get_phone = CASE WHEN ISNULL(bb.get_phone,'')!='' THEN LTRIM(RTRIM(bb.get_phone)) ELSE aa.get_phone END ,
           aa.get_address = CASE WHEN ISNULL(bb.get_address,'')!='' THEN LTRIM(RTRIM(bb.get_address)) ELSE aa.get_address END ,
           aa.exp_cartons = CASE WHEN ISNULL(bb.exp_cartons,'')!='' THEN LTRIM(RTRIM(bb.exp_cartons)) ELSE aa.exp_cartons END ,
           aa.exp_fkfs = CASE WHEN ISNULL(bb.exp_fkfs,'')!='' THEN LTRIM(RTRIM(bb.exp_fkfs)) ELSE aa.exp_fkfs END ,
           aa.comment = CASE WHEN ISNULL(bb.comment,'')!='' THEN LTRIM(RTRIM(bb.comment)) ELSE aa.comment END ,
           aa.exp_extra = CASE WHEN ISNULL(bb.exp_extra,'')!='' THEN LTRIM(RTRIM(bb.exp_extra)) ELSE aa.exp_extra END ,
           aa.exp_nums = CASE WHEN ISNULL(bb.exp_nums,'')!='' THEN LTRIM(RTRIM(bb.exp_nums)) ELSE aa.exp_nums END ,
		   aa.update_date = @cr_date,
		   aa.update_name = @cr_name
WHEN NOT MATCHED THEN INSERT(id,code,exp_number,exp_name,set_date,get_company,get_name,
							 get_phone,get_address,exp_cartons,exp_fkfs,comment,exp_extra,exp_nums,cr_date,cr_name)
VALUES(dbo.func_newid(),bb.code,bb.exp_number,bb.exp_name,bb.set_date,bb.get_company,bb.get_name,
	  bb.get_phone,bb.get_address,bb.exp_cartons,bb.exp_fkfs,bb.comment,bb.exp_extra,bb.exp_nums,@cr_date,@cr_name);", invalid_temp);
            // cr_date and cr_name are bound to @cr_date and @cr_name. They fill update_date and
            // update_name on matched rows and cr_date and cr_name on inserted ones.
            db.Execute(strSql.ToString(),
                new
                {
                    cr_date,
                    cr_name
                });
        }

        /// <summary>
        ///     校验快递信息正确性
        /// </summary>
        /// <param name="db"></param>
        /// <param name="invalid_temp"></param>
        /// <param name="temp_excel"></param>
        public void CheckSellJHLogisticsDataValid(DbBase db, string invalid_temp, string temp_excel) {
            // Runs the same steps as CheckSellLogisticsDataValid, but looks up the order code in
            // u_selljh. The code column of the result therefore holds u_selljh.id, and the
            // messages name the merged order number.
            var strSql = new StringBuilder();
            // As in the u_sell check, the last failing rule sets states_text: unknown code, then
            // duplicate, then freight, then piece count. bill keeps the number typed in the
            // spreadsheet.
            strSql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(50)) AS states_text,
       LTRIM(RTRIM(a.单号)) AS code,
       LTRIM(RTRIM(a.快递单号)) AS exp_number,
       LTRIM(RTRIM(a.快递公司)) AS exp_name,
       LTRIM(RTRIM(a.寄件时间)) AS set_date,
       LTRIM(RTRIM(a.收件公司)) AS get_company,
       LTRIM(RTRIM(a.收件人)) AS get_name,
       LTRIM(RTRIM(a.联系电话)) AS get_phone,
       LTRIM(RTRIM(a.收件地址)) AS get_address,
       LTRIM(RTRIM(a.箱数)) AS exp_cartons,
       LTRIM(RTRIM(a.付款方式)) AS exp_fkfs,
       LTRIM(RTRIM(a.备注信息)) AS comment,
       LTRIM(RTRIM(a.运费)) AS exp_extra,
       LTRIM(RTRIM(a.件数)) AS exp_nums
INTO #temp
FROM " + temp_excel + @" a
WHERE ISNULL(rtrim(ltrim(a.单号)),'')!='';

UPDATE a
SET a.states = CASE
            WHEN ISNULL(rtrim(ltrim(a.code)),'') = '' THEN -1
            WHEN ISNULL(b.id,'') = '' THEN -1
            --WHEN ISNULL(rtrim(ltrim(a.exp_name)),'') = '' THEN -1
            ELSE 0 END,
	a.states_text = CASE
            WHEN ISNULL(rtrim(ltrim(a.code)),'') = '' THEN '合单单号为空'
            WHEN ISNULL(b.id,'') = '' THEN '合单单号不存在'
            --WHEN ISNULL(rtrim(ltrim(a.exp_name)),'') = '' THEN '快递公司为空'
            ELSE '可导入' END
FROM #temp AS a
LEFT JOIN u_selljh AS b (NOLOCK) ON a.code = b.code;

WITH sub AS
(
    SELECT rtrim(ltrim(code)) AS code,COUNT(1) AS nums 
    FROM #temp
    GROUP BY rtrim(ltrim(code))
)
UPDATE #temp SET states = -1,states_text = '合单单号重复'
FROM #temp a
INNER JOIN sub b ON a.code = b.code
WHERE b.nums >= 2;

UPDATE #temp SET states=-1,states_text='运费必须为数值' 
WHERE ISNULL(rtrim(ltrim(exp_extra)),'')!='' AND ISNUMERIC(exp_extra) = 0

UPDATE #temp SET states=-1,states_text='件数必须为整数数值'
WHERE ISNULL(rtrim(ltrim(exp_nums)),'')!='' AND rtrim(ltrim(exp_nums)) LIKE '%[^0-9]%' 

SELECT a.states,a.states_text,b.id AS code,a.code AS bill,a.exp_number,a.exp_name,a.set_date,a.get_company,
       a.get_name,a.get_phone,a.get_address,a.exp_cartons,a.exp_fkfs,a.comment,a.exp_extra,a.exp_nums
INTO " + invalid_temp + @"
FROM #temp AS a
LEFT JOIN u_selljh AS b (NOLOCK) ON a.code = b.code;");
            db.Execute(strSql.ToString());
        }

        /// <summary>
        ///     合并销售合单快递信息数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="invalid_temp"></param>
        /// <param name="cr_date"></param>
        /// <param name="cr_name"></param>
        public void AddMergeSellJHLogisticsData(DbBase db, string invalid_temp, DateTime cr_date, string cr_name) {
            // Writes into the same u_logistics table as AddMergeSellLogisticsData and matches on
            // code, which here holds a u_selljh id taken from the result of
            // CheckSellJHLogisticsDataValid.
            var strSql = new StringBuilder();
            strSql.AppendFormat(@"
MERGE dbo.u_logistics AS aa
USING
(
	SELECT code,exp_number,exp_name,set_date,get_company,get_name,get_phone,get_address,exp_cartons,exp_fkfs,comment,exp_extra,exp_nums
	FROM {0} AS a 
	WHERE a.states = 0
) bb ON aa.code = bb.code
WHEN MATCHED THEN 
UPDATE SET aa.exp_number = CASE WHEN ISNULL(bb.exp_number,'')!='' THEN LTRIM(RTRIM(bb.exp_number)) ELSE aa.exp_number END ,
           aa.exp_name = CASE WHEN ISNULL(bb.exp_name,'')!='' THEN LTRIM(RTRIM(bb.exp_name)) ELSE aa.exp_name END ,
           aa.set_date = CASE WHEN ISNULL(bb.set_date,'')!='' THEN LTRIM(RTRIM(bb.set_date)) ELSE aa.set_date END ,
           aa.get_company = CASE WHEN ISNULL(bb.get_company,'')!='' THEN LTRIM(RTRIM(bb.get_company)) ELSE aa.get_company END ,
           aa.get_name = CASE WHEN ISNULL(bb.get_name,'')!='' THEN LTRIM(RTRIM(bb.get_name)) ELSE aa.get_name END ,
           aa.get_phone = CASE WHEN ISNULL(bb.get_phone,'')!='' THEN LTRIM(RTRIM(bb.get_phone)) ELSE aa.get_phone END ,
           aa.get_address = CASE WHEN ISNULL(bb.get_address,'')!='' THEN LTRIM(RTRIM(bb.get_address)) ELSE aa.get_address END ,
           aa.exp_cartons = CASE WHEN ISNULL(bb.exp_cartons,'')!='' THEN LTRIM(RTRIM(bb.exp_cartons)) ELSE aa.exp_cartons END ,
           aa.exp_fkfs = CASE WHEN ISNULL(bb.exp_fkfs,'')!='' THEN LTRIM(RTRIM(bb.exp_fkfs)) ELSE aa.exp_fkfs END ,
           aa.comment = CASE WHEN ISNULL(bb.comment,'')!='' THEN LTRIM(RTRIM(bb.comment)) ELSE aa.comment END ,
           aa.exp_extra = CASE WHEN ISNULL(bb.exp_extra,'')!='' THEN LTRIM(RTRIM(bb.exp_extra)) ELSE aa.exp_extra END ,
           aa.exp_nums = CASE WHEN ISNULL(bb.exp_nums,'')!='' THEN LTRIM(RTRIM(bb.exp_nums)) ELSE aa.exp_nums END ,
		   aa.update_date = @cr_date,
		   aa.update_name = @cr_name
WHEN NOT MATCHED THEN INSERT(id,code,exp_number,exp_name,set_date,get_company,get_name,
							 get_phone,get_address,exp_cartons,exp_fkfs,comment,exp_extra,exp_nums,cr_date,cr_name)
VALUES(dbo.func_newid(),bb.code,bb.exp_number,bb.exp_name,bb.set_date,bb.get_company,bb.get_name,
	  bb.get_phone,bb.get_address,bb.exp_cartons,bb.exp_fkfs,bb.comment,bb.exp_extra,bb.exp_nums,@cr_date,@cr_name);", invalid_temp);
            db.Execute(strSql.ToString(),
                new
                {
                    cr_date,
                    cr_name
                });
        }

        /// <summary>
        ///     会员账号充值数据关联性校验
        /// </summary>
        public void CheckVipBalanceDataValid(DbBase db, string invalid_temp, string temp_excel,string code) {
            // code is the balance document the top-ups belong to. It is used only to find members
            // who already have a vip_balancesub line under that document.
            var strSql = new StringBuilder();
            // Card numbers are matched raw, without trimming. issub is non-null when the member
            // already has a detail line under @code. The checks run in this order, and each
            // overwrites the previous text: duplicate card, blank card, unknown member, negative
            // top-up, negative bonus, existing detail. A card made only of CR, LF, tab and spaces
            // counts as blank. An empty amount counts as 0 through ISNULL, so it passes the sign
            // checks. The result table keeps isvipcode, issub and vipuser_id next to the
            // spreadsheet columns.
            strSql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(20)) AS states_text,会员卡号 AS vipcode,充值金额 AS balance,赠送金额 AS waysums,备注 AS comment 
    FROM " + temp_excel + @" a
) 
SELECT b.vipcode AS isvipcode,c.id AS issub,b.id as vipuser_id,a.*
INTO #temp
FROM sub AS a
LEFT JOIN dbo.vip_user AS b ON a.vipcode = b.vipcode
LEFT JOIN dbo.vip_balancesub AS c ON c.vipuser_id = b.id AND c.code = @code;

WITH sub AS
(
    SELECT vipcode,COUNT(1) AS nums 
    FROM #temp
    GROUP BY vipcode
)
UPDATE #temp SET states = -1,states_text = '会员卡号重复'
FROM #temp AS a
INNER JOIN sub AS b ON a.vipcode = b.vipcode
WHERE b.nums >= 2;

--校验会员卡号不能为空
UPDATE #temp SET states = -1,states_text = '会员卡号不能为空'
FROM #temp AS a
WHERE ISNULL(a.vipcode,'') = '' OR REPLACE(REPLACE(REPLACE(REPLACE(a.vipcode,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','') = '';

--校验会员卡号不存在是否存在
UPDATE #temp SET states=-1,states_text='会员卡号不存在' WHERE ISNULL(vipuser_id,'') = ''

--校验会员卡号不存在是否存在
UPDATE #temp SET states=-1,states_text='充值金额不能小于零' WHERE CONVERT(NUMERIC(18,6),ISNULL(balance,0)) < 0

--校验会员卡号不存在是否存在
UPDATE #temp SET states=-1,states_text='赠送金额不能小于零' WHERE CONVERT(NUMERIC(18,6),ISNULL(waysums,0)) < 0

--校验明细是否存在
UPDATE #temp SET states=-1,states_text='充值明细已存在' WHERE ISNULL(issub,'') != ''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
ORDER BY states");
            // code is sent as @code and decides which balance document the existing-detail check
            // looks in.
            db.Execute(strSql.ToString(),
                new
                {
                    code
                });
        }

        /// <summary>
        ///     校验供应商账目数据关联性
        /// </summary>
        public void CheckSupplierCertDataValid(DbBase db, string invalid_temp, string temp_excel) {
            // Each lookup column is matched by name against b_looksub rows that carry a different
            // code value, so the same name under another code does not match.
            var strSql = new StringBuilder();
            // Rows without 供应商编号 are dropped. In the CASE, the enabled-state tests come before the
            // existence tests, and the first true branch wins. When a join finds no row, its
            // states column is NULL, ISNULL turns it into 0, and the row gets the not-enabled
            // text. For example, an unknown supplier number is labelled '供应商未启用'. supplier_id and
            // merchant_id both hold b_supplier.id, and st_km_code holds the lookid of the subject
            // row.
            strSql.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
SELECT CAST('0' AS int) AS states,
       CAST('可导入' AS VARCHAR(50)) AS states_text,
       b.id AS supplier_id,
       供应商编号 AS supplierid,
       b.s_name AS supplier_name,
       付款方式 AS set_fktype,
       付款日期 AS set_date,
       账单编号 AS bill,
       账户名称 AS account_name,
       备注 AS comment,
       e.lookid AS st_km_code,
       科目名称 AS st_km_name,
       摘要 AS st_zy,
       应付金额 AS yfsums,
       已付金额 AS yssums,
       明细备注 AS sub_comment,
       b.states AS merchant_states,
       c.states AS skfs_states,
       d.states AS account_states,
       e.states AS st_km_states,
       f.states AS st_zy_states,
       b.id AS merchant_id,
       c.id AS skfs_id,
       d.id AS account_id,
       e.id AS st_km_id,
       f.id AS st_zy_id
INTO #temp
FROM " + temp_excel + @" a
LEFT JOIN dbo.b_supplier b ON a.供应商编号 = b.supplierid
LEFT JOIN dbo.b_looksub c ON a.付款方式 = c.name AND c.code = '4001'
LEFT JOIN dbo.b_looksub d ON a.账户名称 = d.name AND d.code = '4002'
LEFT JOIN dbo.b_looksub e ON a.科目名称 = e.name AND e.code = '4004'
LEFT JOIN dbo.b_looksub f ON a.摘要 = f.name AND f.code = '4003'
WHERE ISNULL(a.供应商编号,'') != '';

UPDATE a SET a.states = CASE 
            WHEN ISNULL(a.merchant_states,0) != 1 THEN -1
            WHEN ISNULL(a.skfs_states,0) != 1 THEN -1
            WHEN ISNULL(a.account_states,0) != 1 THEN -1
            WHEN ISNULL(a.st_km_states,0) != 1 THEN -1
            WHEN ISNULL(a.st_zy_states,0) != 1 THEN -1
			WHEN a.merchant_id IS NULL THEN -1 
            WHEN a.skfs_id IS NULL THEN -1 
			WHEN a.account_id IS NULL THEN -1 
			WHEN a.st_km_id IS NULL THEN -1 
			WHEN a.st_zy_id IS NULL THEN -1
            ELSE 0 END,
	a.states_text = CASE 
            WHEN ISNULL(a.merchant_states,0) != 1 THEN '供应商未启用'
            WHEN ISNULL(a.skfs_states,0) != 1 THEN '付款方式未启用'
            WHEN ISNULL(a.account_states,0) != 1 THEN '账户名称未启用'
            WHEN ISNULL(a.st_km_states,0) != 1 THEN '科目档案未启用'
            WHEN ISNULL(a.st_zy_states,0) != 1 THEN '凭证摘要未启用'
			WHEN a.merchant_id IS NULL THEN '结算方不存在'
            WHEN a.skfs_id IS NULL THEN '收款方式不存在'
			WHEN a.account_id IS NULL THEN '账户名称不存在'
			WHEN a.st_km_id IS NULL THEN '科目档案不存在'
			WHEN a.st_zy_id IS NULL THEN '凭证摘要不存在'
            ELSE '可导入' END
FROM #temp a

SELECT * 
INTO " + invalid_temp + @"
FROM #temp");
            // invalid_temp keeps every row, importable or not, together with the ids the joins
            // found. GetBatchTempSupplierCertArchives groups its states 0 rows next.
            db.Execute(strSql.ToString());
        }

        /// <summary>
        ///     汇总供应商数据主表临时表
        /// </summary>
        public void GetBatchTempSupplierCertArchives(DbBase db, string invalid_temp, string temp_main) {
            var strSql = new StringBuilder();
            // Importable rows are grouped by supplier, bill, payment method, date, account and
            // comment, a NULL counting as an empty value, and each group gets one new header id
            // from func_id. Detail rows are joined back with ISNULL(...,'') on each key so that
            // NULLs still match. For example, three rows that differ only in 明细备注 share one
            // header id and become three detail lines.
            strSql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp_newid')<>0 DROP TABLE #temp_newid
SELECT dbo.func_id() AS id,a.supplier_id,a.set_fktype,a.set_date,a.account_name,a.bill,a.comment
INTO #temp_newid
FROM(
    SELECT a.supplier_id,ISNULL(a.bill,'') AS bill,ISNULL(a.set_fktype,'') AS set_fktype,ISNULL(a.set_date,'') AS set_date,ISNULL(a.account_name,'') AS account_name,ISNULL(a.comment,'') AS comment
    FROM " + invalid_temp + @" a
	WHERE a.states = 0
    GROUP BY a.supplier_id,ISNULL(a.bill,''),ISNULL(a.set_fktype,''),ISNULL(a.set_date,''),ISNULL(a.account_name,''),ISNULL(a.comment,'')
) AS a

SELECT b.id,a.*
INTO " + temp_main + @"
FROM " + invalid_temp + @" AS a
INNER JOIN #temp_newid AS b ON a.supplier_id = b.supplier_id
AND ISNULL(a.bill, '') = ISNULL(b.bill, '')
AND ISNULL(a.set_fktype, '') = ISNULL(b.set_fktype, '')
AND ISNULL(a.set_date, '') = ISNULL(b.set_date, '')
AND ISNULL(a.account_name, '') = ISNULL(b.account_name, '')
AND ISNULL(a.comment, '') = ISNULL(b.comment, '')
WHERE a.states = 0");
            // temp_main ends up with one row per importable detail, and its id column holds the
            // shared header id. GetSupCertArchives and GetSupplierCertSub both read this table.
            db.Execute(strSql.ToString());
        }

        /// <summary>
        ///     获取合并后的应付账目数据主体
        /// </summary>
        /// <param name="db"></param>
        /// <param name="temp_main"></param>
        /// <returns></returns>
        public DbArray GetSupCertArchives(DbBase db, string temp_main) {
            // Collapses temp_main back to one row per header id. Rows of one id share their
            // grouped values once NULL is read as '', so MAX only picks that value and skips
            // NULLs. For example, bill NULL on one row and '' on another under the same id gives
            // ''.
            return db.Query(@"
SELECT id,supplier_id,MAX(set_fktype) AS set_fktype,MAX(set_date) AS set_date,MAX(account_name) AS account_name,MAX(bill) AS bill,MAX(comment) AS comment 
FROM " + temp_main + @" a
WHERE a.states!=-1
GROUP BY id,supplier_id");
        }

        /// <summary>
        ///     新增供应商账目主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        public void AddSupCert(DbBase db, object data) {
            db.Insert("dbo.u_certsup",
                data);
        }

        /// <summary>
        ///     根据合并方案获取供应商应付账目详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="temp_main"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DbArray GetSupplierCertSub(DbBase db, string temp_main,string id) {
            // Returns every detail row of one header id from the table that
            // GetBatchTempSupplierCertArchives filled. The id is bound as @id, and only the table
            // name is placed in the text.
            var StrSql = new StringBuilder();
            StrSql.AppendLine("select * from " + temp_main + " where id=@id");
            return db.Query(StrSql.ToString(),
                new
                {
                    id
                });
        }

        /// <summary>
        ///     新增供应商款项明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data_sub"></param>
        public void AddSupCertSub(DbBase db, object data_sub) {
            db.Insert("dbo.u_certsub",
                data_sub);
        }

        /// <summary>
        ///     明细表汇总金额读取
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public DbObject GetSupCertSubSum(DbFactory db,string code) {
            // If no u_certsub row has this code, SUM returns NULL for both totals, not 0. Two
            // detail rows with yfsums 100 and 50 give yfsums 150.
            const string StrSql = @"
SELECT SUM(yfsums) AS yfsums,SUM(yssums) AS yssums 
FROM dbo.u_certsub
WHERE code = @code";
            return db.QueryItem(StrSql,
                new
                {
                    code
                });
        }

        /// <summary>
        ///     根据编码修改供应商账目数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="p"></param>
        /// <param name="code"></param>
        public void UpdateSupCert(DbFactory db, object p,string code) {
            // p carries the new column values and the anonymous object carries code as the match
            // value. The method takes a DbFactory, as GetSupCertSubSum does.
            db.Update("dbo.u_certsup",
                p,
                new
                {
                    code
                });
        }

        /// <summary>
        ///     校验旧货号档案关联正确性
        /// </summary>
        /// <param name="db"></param>
        /// <param name="invalid_temp"></param>
        /// <param name="temp_excel"></param>
        public void CheckOldClothingDataValid(DbBase db, string invalid_temp, string temp_excel) {
            // Later UPDATEs overwrite earlier texts. The order is: unknown 货号, repeated 货号,
            // repeated 旧货号, then old number already on another record, which is tested only on
            // rows that are still importable.
            var strSql = new StringBuilder();
            // The old-number duplicate check joins on equality, so several rows with a NULL 旧货号
            // are not marked, while several rows with an empty 旧货号 are marked '旧条码数据重复'. The final
            // rule flags an old number only when a b_clothing row with a different id already
            // carries it. Re-importing the value a record already has therefore passes.
            strSql.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
SELECT CAST('0' AS int) AS states,
       CAST('可导入' AS VARCHAR(50)) AS states_text,
       b.id AS clothing_id,
       RTRIM(LTRIM(a.货号)) AS clothingid,
       c.styleid,
       c.s_name AS style_name,
       d.colorid,
       d.colorname AS color_name,
       e.sizeid,
       e.sizename AS size_name,
       RTRIM(LTRIM(a.旧货号)) AS oldclothingid
INTO #temp
FROM " + temp_excel + @" AS a
LEFT JOIN dbo.b_clothing AS b ON a.货号 = b.clothingid
LEFT JOIN dbo.b_style AS c ON b.styleid = c.styleid
LEFT JOIN dbo.b_color AS d ON b.colorid = d.colorid
LEFT JOIN dbo.b_size AS e ON b.sizeid = e.sizeid
WHERE ISNULL(RTRIM(LTRIM(a.货号)),'') != '';

UPDATE a SET a.states = CASE WHEN ISNULL(a.clothing_id,'')='' THEN -1 ELSE 0 END,
             a.states_text = CASE WHEN ISNULL(a.clothing_id,'')='' THEN '货号不存在' ELSE '可导入' END
FROM #temp a;

WITH sub AS
(
    SELECT clothingid,COUNT(1) AS nums 
    FROM #temp
    GROUP BY clothingid
)
UPDATE a SET states = -1, states_text = '条码数据重复'
FROM #temp AS a
INNER JOIN sub AS b ON a.clothingid = b.clothingid 
WHERE b.nums >= 2;

WITH sub AS
(
    SELECT oldclothingid,COUNT(1) AS nums 
    FROM #temp
    GROUP BY oldclothingid
)
UPDATE a SET states = -1, states_text = '旧条码数据重复'
FROM #temp AS a
INNER JOIN sub AS b ON a.oldclothingid = b.oldclothingid 
WHERE b.nums >= 2;

UPDATE a SET a.states = -1,a.states_text = '旧条码已存在'
FROM #temp AS a
WHERE a.states = 0 
AND EXISTS(SELECT 1 FROM dbo.b_clothing AS b WHERE a.clothing_id != b.id AND a.oldclothingid = b.oldclothing);

SELECT * 
INTO " + invalid_temp + @"
FROM #temp");
            // invalid_temp keeps every row with its states. CheckExistsOldClothing and
            // MergeOldClothing read it.
            db.Execute(strSql.ToString());
        }

        /// <summary>
        ///     校验旧货号是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="invalid_temp"></param>
        public bool CheckExistsOldClothing(DbBase db, string invalid_temp) {
            // Repeats the last rule of CheckOldClothingDataValid against the current b_clothing
            // data. It returns true when any importable row's old number already sits on a
            // different clothing record.
            var strSql = new StringBuilder();
            // TOP 1 1 stops at the first conflict found, and ExistsSql reports whether any row
            // came back. The empty anonymous object passed with it supplies no parameters.
            strSql.AppendLine(@"
SELECT TOP 1 1
FROM " + invalid_temp + @" AS a
WHERE a.states = 0
AND EXISTS(SELECT 1 FROM dbo.b_clothing AS b WHERE a.clothing_id != b.id AND a.oldclothingid = b.oldclothing);");
            return db.ExistsSql(strSql.ToString(),
                new
                {
                });
        }

        /// <summary>
        ///     合并旧货号数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="invalid_temp"></param>
        public void MergeOldClothing(DbBase db, string invalid_temp) {
            // Copies oldclothingid into b_clothing.oldclothing for each states 0 row, matched on
            // clothing_id. Repeated 货号 rows were already marked -1, so no record receives two
            // values in one run.
            var strSql = new StringBuilder();
            strSql.AppendLine(@"
UPDATE a SET a.oldclothing = b.oldclothingid
FROM dbo.b_clothing AS a
INNER JOIN " + invalid_temp + @" AS b ON a.id = b.clothing_id
WHERE b.states = 0");
            db.Execute(strSql.ToString(),
                new
                {
                });
        }

        /// <summary>
        ///     修改款式档案款号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="invalid_temp"></param>
        public void UpdateStyleArchivesByStyleid(DbBase db, string invalid_temp) {
            // Applies to every row of invalid_temp, whatever its states, whose brand_id points at
            // a b_looksub row with value_bit 1. With lookid 'AB', styleid '1001' becomes
            // 'AB-1001'. A second call prefixes again, giving 'AB-AB-1001'.
            db.Execute(@"
UPDATE a SET a.styleid = b.lookid + '-' + a.styleid
FROM " + invalid_temp + @" AS a
INNER JOIN dbo.b_looksub AS b ON a.brand_id = b.id AND ISNULL(b.value_bit,0) = 1");
        }

        /// <summary>
        ///     解析款式档案颜色
        /// </summary>
        /// <param name="db"></param>
        public void GetStyleArchivesByColorInfo(DbBase db, string invalid_temp, string temp_color) {
            // Splits the comma-separated colorid of each states 0 row into one row per colour. It
            // wraps the list as '<v>RED</v><v>BLUE</v>' and reads each v node, so style S1 with
            // 'RED,BLUE' gives (S1,RED) and (S1,BLUE). DISTINCT drops repeats across rows of the
            // same brand and style. OUTER APPLY keeps a style whose colorid is NULL, returning a
            // NULL colour. A value containing characters that are not valid in XML text, such as a
            // bare '&', makes the CAST raise an error.
            db.Execute(@"
IF OBJECT_ID('tempdb..#temp_color')<>0 DROP TABLE #temp_color;
WITH sub AS
(
    SELECT DISTINCT brand_id,a.styleid, b.colorid
    FROM (SELECT brand_id,styleid,colorid = CAST('<v>' + REPLACE(colorid, ',', '</v><v>') + '</v>' AS XML)
    FROM " + invalid_temp + @"
    WHERE states = '0'
) AS a OUTER APPLY(SELECT colorid = T.C.value('.', 'varchar(50)') FROM a.colorid.nodes('/v') AS T(C)) b)
SELECT a.brand_id,a.styleid,a.colorid
INTO " + temp_color + @"
FROM sub a;", new{});
        }

        /// <summary>
        ///     解析款式档案尺码
        /// </summary>
        /// <param name="db"></param>
        public void GetStyleArchivesBySizeInfo(DbBase db, string invalid_temp,
            string temp_size) {
            // Splits sizeid the same way as the colour split: 'S,M' on style S1 gives (S1,S) and
            // (S1,M), with DISTINCT removing repeats and OUTER APPLY keeping a style whose sizeid
            // is NULL.
            db.Execute(@"
IF OBJECT_ID('tempdb..#temp_size')<>0 DROP TABLE #temp_size;
WITH sub AS
(
    SELECT DISTINCT brand_id,a.styleid,b.sizeid
    FROM (SELECT brand_id,styleid,sizeid = CAST('<v>' + REPLACE(sizeid, ',', '</v><v>') + '</v>' AS XML)
    FROM " + invalid_temp + @"
    WHERE states = '0'
) AS a OUTER APPLY(SELECT sizeid = T.C.value('.', 'varchar(50)') FROM a.sizeid.nodes('/v') AS T(C)) b)
SELECT a.brand_id,a.styleid,a.sizeid
INTO " + temp_size + @"
FROM sub a;", new{});
        }

        /// <summary>
        ///     根据配置方案修改编码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="temp_color"></param>
        public void UpdateStyleArchivesByColorid(DbBase db,  string temp_color) {
            // Runs on the split colour table, so each colour row gets its own prefix. With lookid
            // 'AB', (S1,RED) becomes (S1,AB-RED). Only brands whose b_looksub row has value_bit 1
            // change, and a repeated call prefixes again.
            db.Execute(@"
UPDATE a SET a.colorid = b.lookid + '-' + a.colorid
FROM " + temp_color + @" AS a
INNER JOIN dbo.b_looksub AS b ON a.brand_id = b.id AND ISNULL(b.value_bit,0) = 1",new {});
        }
    }
}
