/*
 * Produces member lists for a single store, each one a filtered copy of the same member columns
 * (contact, card type, account totals, birthday, last purchase). Every method appends a SELECT …
 * INTO @@temptable to a fresh SqlBuilderEntity, executes it with the store from p.Depot_Id and the
 * caller's filter_code, and returns sqlbe.TableName as the only handle to the rows. The four
 * methods differ only in the WHERE clause.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// 单位：门店
    /// 菜单名称：--门店会员跟踪
    /// </summary>
    public class DADepotVipTracking : BaseBusiness
    {
        #region 接口实现
        /// <summary>
        /// Keeps members whose b.centum is at least filter_code. The inner joins drop any member
        /// lacking an account, a card or a card type row.
        /// </summary>
        public string GetStyleInfo(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sqlbe = new SqlBuilderEntity(db);
            // Every query filters on this store id, so members of other depots never appear.
            string depot_id = p.Depot_Id;

            // xhao numbers the rows by member code. The SELECT … INTO writes the rows to a table
            // and does not return them, so the caller reads them through the name returned below.
            sqlbe.Sql.AppendLine(@"
                        select 
                        ROW_NUMBER()OVER(ORDER BY a.code) AS xhao, 
                        a.mobtel,a.code as vipid,a.vipcode,d.name as viptypename,
                        a.name as vipuser_name ,a.st_sex ,
                        b.spsums,b.sssums,b.centum,b.balance,b.waysums ,
                        a.st_birthday,a.st_profession,a.lastbuydate
                        INTO @@temptable
                        from vip_user a inner join vip_account b
                        on a.id=b.vipuser_id
                        inner join vip_cardvip c on a.vipcard_id=c.id
                        inner join vip_type d on c.viptype_id=d.id
                        where b.centum>=@filter_code and a.depot_id=@depot_id
                ");


            // filter_code is passed as the raw parameter value, with no conversion in C#; the SQL
            // compares it as a number or as a number of days.
            sqlbe.Execute(new { depot_id = depot_id, filter_code = p.Get("filter_code").Value });

            return sqlbe.TableName;
        }
        /// <summary>
        /// Same columns as GetStyleInfo, but keeps members whose next birthday falls within
        /// filter_code days from today. A null birthday makes DATEDIFF null, so that member is
        /// left out.
        /// </summary>
        public string GetStyleInfo2(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sqlbe = new SqlBuilderEntity(db);
            string depot_id = p.Depot_Id;

            // Worked example with filter_code 7: a birthday 5 days ahead this year gives 5 in the
            // first test. One that passed 10 days ago gives −10 in the first test and about 355 in
            // the second, so it is excluded. When today is two days before New Year and the
            // birthday is two days after it, the first test is negative and the second gives 3, so
            // it is kept.
            sqlbe.Sql.AppendLine(@"
                        select 
                        ROW_NUMBER()OVER(ORDER BY a.code) AS xhao, 
                        a.mobtel,a.code as vipid,a.vipcode,d.name as viptypename,
                        a.name as vipuser_name ,a.st_sex ,
                        b.spsums,b.sssums,b.centum,b.balance,b.waysums ,
                        a.st_birthday,a.st_profession,a.lastbuydate
                        INTO @@temptable
                        from vip_user a inner join vip_account b
                        on a.id=b.vipuser_id
                        inner join vip_cardvip c on a.vipcard_id=c.id
                        inner join vip_type d on c.viptype_id=d.id
                        where (DATEDIFF(DAY, GETDATE(), DATEADD(YEAR, DATEDIFF(YEAR, a.st_birthday, GETDATE()), a.st_birthday)) between 0 and @filter_code
                                or DATEDIFF(DAY, GETDATE(), DATEADD(YEAR, DATEDIFF(YEAR, a.st_birthday, GETDATE()) + 1, a.st_birthday)) between 0 and @filter_code)
                                and a.depot_id=@depot_id
                ");


            sqlbe.Execute(new { depot_id = depot_id, filter_code = p.Get("filter_code").Value });

            return sqlbe.TableName;
        }
        /// <summary>
        /// Keeps members whose last purchase was at least filter_code days ago. A NULL lastbuydate
        /// makes DATEDIFF NULL, so those members are left out.
        /// </summary>
        public string GetStyleInfo3(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sqlbe = new SqlBuilderEntity(db);
            string depot_id = p.Depot_Id;

            sqlbe.Sql.AppendLine(@"
                        select 
                        ROW_NUMBER()OVER(ORDER BY a.code) AS xhao, 
                        a.mobtel,a.code as vipid,a.vipcode,d.name as viptypename,
                        a.name as vipuser_name ,a.st_sex ,
                        b.spsums,b.sssums,b.centum,b.balance,b.waysums ,
                        a.st_birthday,a.st_profession,a.lastbuydate
                        INTO @@temptable
                        from vip_user a inner join vip_account b
                        on a.id=b.vipuser_id
                        inner join vip_cardvip c on a.vipcard_id=c.id
                        inner join vip_type d on c.viptype_id=d.id
                        where DATEDIFF(DAY, a.lastbuydate, GETDATE())>=@filter_code
                         and a.depot_id=@depot_id
                ");


            sqlbe.Execute(new { depot_id = depot_id, filter_code = p.Get("filter_code").Value });

            return sqlbe.TableName;
        }
        /// <summary>
        /// Mirror of GetStyleInfo3: keeps members who bought within the last filter_code days. A
        /// NULL lastbuydate is excluded here too.
        /// </summary>
        public string GetStyleInfo4(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sqlbe = new SqlBuilderEntity(db);
            string depot_id = p.Depot_Id;

            sqlbe.Sql.AppendLine(@"
                        select 
                        ROW_NUMBER()OVER(ORDER BY a.code) AS xhao, 
                        a.mobtel,a.code as vipid,a.vipcode,d.name as viptypename,
                        a.name as vipuser_name ,a.st_sex ,
                        b.spsums,b.sssums,b.centum,b.balance,b.waysums ,
                        a.st_birthday,a.st_profession,a.lastbuydate
                        INTO @@temptable
                        from vip_user a inner join vip_account b
                        on a.id=b.vipuser_id
                        inner join vip_cardvip c on a.vipcard_id=c.id
                        inner join vip_type d on c.viptype_id=d.id
                        where DATEDIFF(DAY, a.lastbuydate, GETDATE())<=@filter_code
                         and a.depot_id=@depot_id
                ");


            sqlbe.Execute(new { depot_id = depot_id, filter_code = p.Get("filter_code").Value });

            // As in the other methods, the caller gets only the table name and must read the rows
            // from it.
            return sqlbe.TableName;
        }


        #endregion



    }
}
