/*
 * Builds member-card reports by filling a temporary table with one row per member and returning
 * that table's name. Each method first sets up depot access on its SqlBuilderEntity and appends a
 * fixed SELECT ... INTO ending in WHERE 1=1. It then appends one AND clause per active filter and
 * calls Execute with an anonymous object whose properties supply the @ parameters. GetVipInfo
 * takes its filters as arguments. GetVipInfoDepot reads them from the parameter entity and also
 * reports each member's latest sale.
 */
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    public class DAVipInfoReport
    {
        public string GetVipInfo(DbReport db, string user_id, string filter_code, string filter_phone, bool filter_alluser, CloudParamEntity param)
        {
            SqlBuilderEntity p = new SqlBuilderEntity(db);

            p.AddPowerDepot2(param);

            // The rbuy subquery totals s_price times nums per retail document, counting a null
            // price or quantity as 0, and is joined through fbuyid to give the first purchase's
            // code and sold amount. The brith column joins the month name with the first two
            // characters of style 103 (dd/mm/yyyy), so a birthday on 5 March gives March-05. Every
            // join is LEFT, so members with no card, account or employee still appear, with nulls
            // in those columns.
            p.Sql.AppendLine(@"
SELECT  ROW_NUMBER() OVER ( ORDER BY v_u.cr_date ) AS xuhao ,
v_u.name , --姓名
v_u.st_sex , --性别
'' marriage_states , --婚姻状态
CONVERT(varchar(100), v_u.st_birthday, 23) st_birthday,--出生日期
cast(Datename(MONTH,v_u.st_birthday) as varchar(10))+'-'+convert(varchar(2),v_u.st_birthday,103) as brith,                                   
'' vip_states , --VIP状态
v_u.vipcode, --VIP卡号
v_t.name card_type , --卡类型
CONVERT(varchar(100), v_c.up_date, 23) up_date,--发卡日期
CONVERT(varchar(100), v_u.lastbuydate, 120)  lastbuydate, --最后消费日期 
CONVERT(varchar(100), v_u.cr_date, 23) cr_date,--开卡日期
d.s_name , --发卡店铺
v_a.centum , --有效积分
v_a.sssums , --上季积分
v_a.balance,
v_a.waysums , --赠送
'' phone , --固定电话
v_u.mobtel , --移动电话
v_u.st_address , --通信地址
v_u_ref.name ref_name , --推荐人
rbuy.code fbuycode ,--首次购买单号
v_u.fbuydate , --首次购买日期
v_u.fbuysums , --首次购买金额
rbuy.sx_money , --实销金额
'' zf_money ,--支付金额
v_u.st_profession ,--职业
v_u.comment , --备注 
'' personality_comment, --个性备注
v_u.baby_name1, --宝宝姓名1
v_u.baby_sex1, --性别1
v_u.baby_birth1, --宝宝生日1
v_u.baby_name2, --宝宝姓名2
v_u.baby_sex2, --性别2
v_u.baby_birth2,  --宝宝生日2
v_u.st_tixing,      --体型
v_u.st_changhe,		--场合
v_u.st_fuse,		--肤色
v_u.st_lianggan,	--量感
v_u.st_wuguanlunkuo,--五官轮廓
v_u.st_lengnuan,	--冷暖
v_u.st_xihuanyanse,	--喜欢颜色
v_u.st_xingquaihao,	--兴趣爱好
v_u.st_xiaihuati,	--喜爱话题
v_u.st_jihuidian,	--忌讳点
v_u.st_dongjing,	--动静
emp.code AS employe_code, --导购编号
emp.name AS employe_name, --专属导购
v_u.st_tzname,	
v_u.st_region,	
v_u.st_likestyle,	
v_u.st_uppersize,	
v_u.st_lowersize,	
v_u.st_pay,	
v_u.st_grab,	
v_u.st_apply,	
v_u.st_minprice,	
v_u.st_maxprice,
v_u.st_recommend
                            into @@temptable
                            FROM    dbo.vip_user v_u (NOLOCK)
                                    LEFT OUTER JOIN dbo.vip_cardvip v_c (NOLOCK) ON v_u.vipcard_id = v_c.id
                                    LEFT OUTER JOIN dbo.vip_type v_t (NOLOCK) ON v_c.viptype_id = v_t.id
                                    LEFT OUTER JOIN dbo.b_depot d (NOLOCK) ON v_u.depot_id = d.id
                                    LEFT OUTER JOIN dbo.vip_account v_a (NOLOCK) ON v_u.id = v_a.vipuser_id
                                    LEFT OUTER JOIN dbo.vip_user v_u_ref (NOLOCK) ON v_u.expvip_id = v_u_ref.id
                                    LEFT OUTER JOIN ( SELECT    r.id ,
                                                                r.code ,
                                                                SUM(ISNULL(rsub.s_price, 0)
                                                                    * ISNULL(rsub.nums, 0)) sx_money
                                                        FROM      dbo.u_retail r (NOLOCK)
                                                                INNER JOIN dbo.u_retailsub rsub (NOLOCK) ON r.id = rsub.code
                                                        GROUP BY  r.id ,
                                                                r.code
                                                    ) rbuy ON v_u.fbuyid = rbuy.id
                                    LEFT OUTER JOIN dbo.b_employe emp (NOLOCK) ON emp.id=v_u.employe_id
                             WHERE 1=1 ");

            // A row is kept only when the member's depot_id equals both the user_id argument and
            // the caller's Depot_Id.
            p.Sql.AppendLine(@"
AND v_u.depot_id = @user_id AND v_u.depot_id = @depot_id");
            // An empty or null filter value adds no clause; otherwise the test is a substring
            // match, so 123 finds card VIP12345.
            if (!string.IsNullOrEmpty(filter_code))
            {
                p.Sql.AppendLine(" AND v_u.vipcode like '%'+@filter_code+'%'");
            }
            if (!string.IsNullOrEmpty(filter_phone))
            {
                p.Sql.AppendLine(" AND v_u.mobtel like '%'+@filter_phone+'%'");
            }
            // When filter_alluser is false, only members whose card was opened between the begin
            // and end dates, both inclusive, are kept.
            if (!filter_alluser) p.Sql.AppendLine(" AND v_u.cr_date between @filter_begdate and @filter_enddate");
            p.Sql.AppendLine(" order by cr_date ");
            // Property names here match the @ names in the SQL text; the dates are passed as the
            // raw strings from the parameter entity.
            p.Execute(new { user_id = user_id, filter_code = filter_code, filter_phone = filter_phone, filter_begdate = param.Get("filter_begdate").Value, filter_enddate = param.Get("filter_enddate").Value, filter_alluser = filter_alluser, depot_id = param.Depot_Id });

            return p.TableName;
        }

        public string GetVipInfoDepot(DbReport db, string filter_code, CloudParamEntity param)
        {
            SqlBuilderEntity p = new SqlBuilderEntity(db);
            // Shop users get AddPowerDepot2 and everyone else gets AddPowerDepot; the SQL below
            // joins #dpt, which it does not create itself.
            if (param.UserType != EnumUserType.U_SHOP)
            {
                p.AddPowerDepot(param);
            }
            else
            {
                p.AddPowerDepot2(param);
            }

            // When exec_step asks only for table creation, the method returns an empty string
            // after the access setup and runs no query.
            if (param.Get("exec_step").Value == "01,创建临时表")
            {
                return "";
            }

            #region 构造SQL
            // The sub CTE ranks each member's retail documents newest first, and the join on xuhao
            // = 1 takes only the latest, which gives lastbuydate and lastbuydepot, or nulls for
            // members who never bought. The inner join to #dpt keeps only members whose own depot
            // is listed there. Placeholder text columns are cast to varchar(100), so the created
            // table holds them at that width. Here brith uses the day number without padding, so 5
            // March gives March-5.
            string sql = @"

WITH sub AS 
(
 SELECT vipuser_id,sure_date,a.depot_id,ROW_NUMBER()OVER(PARTITION BY a.vipuser_id ORDER BY a.sure_date DESC) AS xuhao,s_name
 FROM u_retail(NOLOCK) AS a left join b_depot b on a.depot_id=b.id
 ) 
SELECT   ROW_NUMBER() OVER ( ORDER BY v_u.id ) AS xuhao ,
v_u.name, --姓名
v_u.st_sex , --性别
cast('' as varchar(100)) marriage_states , --婚姻状态

CONVERT(varchar(100), v_u.st_birthday, 23) st_birthday,--出生日期
cast(Datename(MONTH,v_u.st_birthday) as varchar(10))+'-'+cast(Datename(day,v_u.st_birthday)as varchar(10)) as brith , --生日
cast('' as varchar(100)) vip_states , --VIP状态
v_u.vipcode, --VIP卡号
v_t.name card_type , --卡类型
CONVERT(varchar(100), v_c.cr_date, 23) up_date,--发卡日期
CONVERT(varchar(100), sub.sure_date, 120)  lastbuydate, --最后消费日期 
sub.s_name lastbuydepot,  --最后消费店铺
CONVERT(varchar(100), v_u.cr_date, 23) cr_date,--开卡日期
d.s_name , --发卡店铺
v_a.centum , --有效积分
v_a.sssums , --上季积分
v_a.balance,
v_a.spsums account_sums ,--总消费金额
v_a.waysums , --总储值
cast('' as varchar(100)) phone , --固定电话
v_u.mobtel , --移动电话
v_u.st_address , --通信地址
v_u_ref.name ref_name , --拓展人
rbuy.code fbuycode ,--首次购买单号
v_u.fbuydate , --首次购买日期
v_u.fbuysums , --首次购买金额
rbuy.sx_money , --实销金额
cast('' as varchar(100)) zf_money ,--支付金额
v_u.st_profession ,--职业
v_u.comment , --备注
cast('' as varchar(100)) AS personality_comment, --个性备注
emp.code AS employe_code, --导购编号
emp.name AS employe_name, --专属导购
v_u.baby_name1, --宝宝姓名1
v_u.baby_sex1, --性别1
v_u.baby_birth1, --宝宝生日1
v_u.baby_name2, --宝宝姓名2
v_u.baby_sex2, --性别2
v_u.baby_birth2,  --宝宝生日2
v_u.st_tixing,      --体型
v_u.st_changhe,		--场合
v_u.st_fuse,		--肤色
v_u.st_lianggan,	--量感
v_u.st_wuguanlunkuo,--五官轮廓
v_u.st_lengnuan,	--冷暖
v_u.st_xihuanyanse,	--喜欢颜色
v_u.st_xingquaihao,	--兴趣爱好
v_u.st_xiaihuati,	--喜爱话题
v_u.st_jihuidian,	--忌讳点
v_u.st_dongjing,	--动静

v_u.st_tzname,	
v_u.st_region,	
v_u.st_likestyle,	
v_u.st_uppersize,	
v_u.st_lowersize,	
v_u.st_pay,	
v_u.st_grab,	
v_u.st_apply,	
v_u.st_minprice,	
v_u.st_maxprice,
v_u.st_recommend,
CONVERT(varchar(100), v_u.uplevel_date , 23) uplevel_date --升级日期
                            into @@temptable
                            FROM    dbo.vip_user v_u (NOLOCK)
                                    LEFT OUTER JOIN dbo.vip_cardvip v_c (NOLOCK) ON v_u.vipcard_id = v_c.id
                                    LEFT OUTER JOIN dbo.vip_type v_t (NOLOCK) ON v_c.viptype_id = v_t.id
                                    LEFT OUTER JOIN dbo.b_depot d (NOLOCK) ON v_u.depot_id = d.id
                                    LEFT OUTER JOIN dbo.vip_account v_a (NOLOCK) ON v_u.id = v_a.vipuser_id
                                    LEFT OUTER JOIN dbo.vip_user v_u_ref (NOLOCK) ON v_u.expvip_id = v_u_ref.id
                                    LEFT OUTER JOIN ( SELECT    r.id ,
                                                                r.code ,
                                                                SUM(ISNULL(rsub.s_price, 0)
                                                                    * ISNULL(rsub.nums, 0)) sx_money
                                                        FROM      dbo.u_retail r (NOLOCK)
                                                                INNER JOIN dbo.u_retailsub rsub (NOLOCK) ON r.id = rsub.code
                                                        GROUP BY  r.id ,
                                                                r.code
                                                    ) rbuy ON v_u.fbuyid = rbuy.id
                                    LEFT OUTER JOIN dbo.b_employe emp (NOLOCK) ON emp.id=v_u.employe_id
                                    INNER JOIN #dpt dpt on dpt.id=v_u.depot_id
  	                                left join sub on  v_u.id=sub.vipuser_id and sub.xuhao = 1
                             WHERE 1=1  ";
            #endregion

            p.Sql.AppendLine(sql);
            // Shop users are further limited to their own depot, on top of the #dpt join.
            if (param.UserType == EnumUserType.U_SHOP)
            {
                p.Sql.AppendLine(" AND v_u.depot_id=@depot_id");
            }

            // filter_dtype picks at most one of these clauses, because each test is an exact match
            // on a different string; any other value adds no date filter. Casting to DATE drops
            // the time, so a record at 18:30 on the end date still falls inside BETWEEN.
            if (param.Get("filter_dtype").Value == "按生日日期查询")
            {
                p.Sql.AppendLine(" AND CAST(v_u.st_birthday AS DATE) BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (param.Get("filter_dtype").Value == "按开卡日期查询")
            {
                p.Sql.AppendLine(" AND CAST(v_u.cr_date AS DATE) BETWEEN @filter_begdate AND @filter_enddate");
            }
            if (param.Get("filter_dtype").Value == "按最后销售日期查询")
            {
                p.Sql.AppendLine(" AND CAST(v_u.lastbuydate AS DATE) BETWEEN @filter_begdate AND @filter_enddate");
            }

            // left(x, len(x)-1) drops the last character of the month or day filter before it is
            // compared with MONTH or DAY, so a value such as 12x compares as 12.
            if (param.Get("filter_dtype").Value == "按会员生日月+生日日查询")
            {
                p.Sql.AppendLine(" AND MONTH(v_u.st_birthday)=left(@filter_month,len(@filter_month)-1) AND DAY(v_u.st_birthday)=left(@filter_day,len(@filter_day)-1)");
            }
            if (param.Get("filter_dtype").Value == "按会员生日月查询")
            {
                p.Sql.AppendLine(" AND MONTH(v_u.st_birthday)=left(@filter_month,len(@filter_month)-1)");
            }
            if (param.Get("filter_dtype").Value == "按会员生日日查询")
            {
                p.Sql.AppendLine(" AND DAY(v_u.st_birthday)=left(@filter_day,len(@filter_day)-1)");
            }
            // Month and day are passed as the raw filter strings; the trimming of their last
            // character happens in SQL.
            p.Execute(new { depot_id = param.Depot_Id, filter_code = filter_code, filter_begdate = param.Get("filter_begdate").Value, filter_enddate = param.Get("filter_enddate").Value, filter_month = param.Get("filter_month").Value, filter_day = param.Get("filter_day").Value });

            return p.TableName;
        }
    }
}
