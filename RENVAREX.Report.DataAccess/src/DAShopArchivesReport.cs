/*
 * Fills the table named by the caller with settlement-party, shop and employee archive rows in one
 * SELECT ... INTO. b_merchant is left-joined to its depots, each depot's employees, its account
 * totals, per-brand discount rates and per-depot retail gross profit. As a result a depot appears
 * once per employee and once per discount row that passes. The EXISTS test on ##power@dpt reads
 * b.id, so merchants without a depot are dropped despite the left join, and only depots marked
 * selection = 1 and access = 1 there are kept.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Report.DataAccess
{
    public class DAShopArchivesReport
    {
        //插入参照表
        public void Insertdata_table(DbFactory db, string data_table, CloudParamEntity p)
        {
            // Here the builder also receives p, and the batch is this one statement, with no
            // AddPower call.
            SqlBuilderEntity b = new SqlBuilderEntity(db, p);

            // string.Format places data_table at {0}, so any literal brace added to this SQL must
            // be doubled or Format throws. jsf_dobalance is yssums - yfsums + p_xysums - (tzsums -
            // fcsums), with NULLs read as 0: 500 - 200 + 1000 - (100 - 40) = 1240, while
            // jsf_balance is yfsums - yssums = -300. gross is retail sales minus nums times the
            // style's j_cost. gross_rate divides gross by sales and gives 0 when sales are 0, so
            // sales of 1000 with cost 600 give 400 and 0.40.
            b.AppendLine(string.Format(@"
SELECT
a.id
,a.m_type--机构类别	
, a.st_area as jsf_area--地区名称
, a.merchantid as jsf_code--结算方编号	
, a.s_name as jsf_name--结算方简称	
, a.f_name as jsf_names--结算方全称	
, a.st_lx_name as jsf_lx_name--结算方联系人	
, a.st_phone as jsf_phone--结算方电话	
, a.st_tel as jsf_tel--结算方手机	
, a.st_fax as jsf_fax--结算方传真	
, a.st_add as jsf_add--结算方地址	
, a.st_mail as jsf_mail--结算方邮箱
, a.st_number as jsf_number--结算方邮编	
, a.comment as jsf_comment--结算方描述			
, a.p_xysums as jsf_xysums--结算方信誉额度	
, a.p_djsums as jsf_djsums--结算方冻结金额	
, a.p_pzsums as jsf_pzsums--结算方保证金	
--, a.p_dh_backrate as jsf_dh_backrate--结算方订货折扣
--, a.p_bh_backrate as jsf_bh_backrate--结算方补货折扣
, dis.p_dh_dis as jsf_dh_backrate--结算方订货折扣
, dis.p_bh_dis as jsf_bh_backrate--结算方补货折扣
, dis.p_ph_dis as jsf_ph_backrate--结算方铺货折扣
, dis.p_dx_dis as jsf_dx_backrate--结算方代销折扣
, dis.p_md_dis as jsf_md_backrate--结算方买断折扣
, dis.brand_code--品牌编号
, dis.brand_name--品牌名称
, a.p_htbegdate as jsf_htbegdate--结算方合同生效日期	
, a.p_htenddate as jsf_htenddate--结算方合同失效日期	
, a.p_wt_th as jsf_wt_th--结算方无条件退货
,a.st_province as jsf_province--结算方省份
--结算方等级	
--结算方订金扣减比例	
--结算方退货率	
--结算方退货偏移量	
--结算方上季剩余退货额	
--结算方退货余额年份	
--结算方退货余额季度	
--结算方本季开始日期	
, isnull(d.yssums, 0) - isnull(d.yfsums, 0) + isnull(a.p_xysums, 0)- ( isnull(d.tzsums, 0) - isnull(d.fcsums, 0) ) as jsf_dobalance--结算方目前可用余额	
, (isnull(d.yfsums, 0) - isnull(d.yssums, 0)) as jsf_balance--结算方目前余额	
--结算方订金余额	
--上级编号	
--上级名称	
, e.gross --毛利
, e.gross_rate --毛利率
, b.depotid as shop_depotid--店铺编号	
, b.s_name as shop_name--店铺名称
, b.f_name as shop_names--店铺全称	
, b.d_type as shop_type--店铺类别	
, b.helpid as shop_helpid--店铺助记码	
, b.st_lx_name as shop_lx_name--店铺联系人	
, b.st_phone as shop_phone--店铺电话	
, b.st_tel as shop_tel--店铺手机	
, b.st_add as shop_add--店铺地址	
, b.st_contract_bgdate--店铺合同生效日期	
, b.st_contract_eddate--店铺合同失效日期	
, b.st_entry_date--首次驻店日期	
--店铺平均销售额	
--店铺结算日期	
, b.st_bank_name--店铺开户行	
, b.st_bank_account--店铺帐号	
--店铺货架数量	
, b.st_buss_empcount--店铺营业人数	
, b.st_shop_bdsums--店铺保底金额	
, b.st_floor--店铺所属楼层	
, b.st_take --負責人
, b.st_shop_scale--店铺商场扣点	
, b.st_proportion--店铺面积大小	
--店铺商场类型	
, b.st_floor_manager--店铺楼层经理	
, b.st_container_type--店铺货柜类别	
, b.st_buss_circle--店铺所属商圈	
, b.st_disp_num--店铺陈列数量
,b.st_province--店铺省份
--店铺性质	
--店铺大区	
--店铺督导	
, b.st_area--店铺地区	
, b.st_depotarea --店铺分区
, b.st_level --店铺等级
, b.st_district --店铺区域
, b.st_city --店铺城市
, b.st_depotclassify --店铺分级
, b.st_commissioner --专员分区
, b.st_fax --店铺传真
--, b.st_number --店铺邮箱
, b.st_number --店铺邮编
, b.st_sale_begdate --店铺开业时间
, b.st_sale_enddate --店铺结业时间
, b.st_sale_name --店铺商场名称
--店铺类型
, b.comment--店铺备注	
, c.code--营业员编号	
, c.name--营业员姓名	
, c.st_sex--营业员性别
, c.st_dut--营业员职务	
--班组	
, c.st_sacle--营业员提成比例	
, c.st_birthday--营业员生日	
, c.st_entry--营业员入职日期	
, c.st_phone--营业员联系电话	
, c.st_leave--营业员离职	
--机构备注		
, b.st_take_date--撤柜日期	
, a.p_djsums--冻结	

, b.st_hydropower_sums--水电费
, b.st_rent_sums--固定租金
, b.st_rent_mode--租金递减方式
, b.st_bond_sums--保证金
, b.st_exp_comment--拓展备注

--客户性质		
--最大库存数量	
--最大库存金额	
--最大款色数量	
--目前库存数量	
--目前库存金额	
--目前款色库存数量	
--剩余可发数量	
--剩余可发金额	
--剩余可发款色数量
INTO {0}
FROM b_merchant ( NOLOCK ) a
left JOIN b_depot ( NOLOCK ) b on a.id = b.merchant_id
LEFT JOIN b_employe ( NOLOCK ) c on b.id = c.depot_id
LEFT JOIN s_merchant_account ( NOLOCK ) d on a.id = d.merchant_id 
LEFT JOIN (
	SELECT b.code AS merchant_id,a.lookid AS brand_code,a.name AS brand_name,
	   b.p_dh_dis,b.p_bh_dis,b.p_ph_dis,b.p_dx_dis,b.p_md_dis
    FROM dbo.b_looksub a
    LEFT JOIN b_merchantdis b ON a.id=b.brand_id 
    WHERE a.code='1000' AND a.states = 1 AND (ISNULL(b.p_dh_dis,0)<>0 OR ISNULL(b.p_bh_dis,0)<>0 OR ISNULL(b.p_ph_dis,0)<>0 OR ISNULL(b.p_dx_dis,0)<>0 OR ISNULL(b.p_md_dis,0)<>0)
) dis ON dis.merchant_id=a.id
LEFT JOIN (
	SELECT a.depot_id,SUM(b.nums*b.s_price)-SUM(b.nums*d.j_cost) AS gross,
	CONVERT(NUMERIC(8,2),CASE SUM(b.nums*b.s_price) WHEN 0 THEN 0 ELSE (SUM(b.nums*b.s_price)-SUM(b.nums*d.j_cost))/SUM(b.nums*b.s_price) END) AS gross_rate
	FROM dbo.u_retail ( NOLOCK ) a
	INNER JOIN dbo.u_retailsub ( NOLOCK ) b ON a.id=b.code
	INNER JOIN dbo.b_clothing ( NOLOCK ) c ON c.id=b.clothing_id
	INNER JOIN dbo.b_style ( NOLOCK ) d ON d.id=c.style_id
	GROUP BY a.depot_id
) e ON e.depot_id=b.id
WHERE 1=1 and exists(select top 1 1 from ##power@dpt t1 where b.id = t1.id and t1.selection=1 and t1.access = 1)",data_table));

            // Runs with no parameter object; no filter dates are read, so every merchant row that
            // passes the EXISTS test is listed.
            b.Execute();
        }
    }
}
