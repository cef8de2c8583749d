// Stand-in for the framework's shared services that the parts call: the system and depot
// parameters, a named lock around a job, and the refresh of a bill's totals after its lines change.
using System;
using System.Collections.Generic;
using System.Threading;
using Cloud.Public.Entity;

namespace Cloud.Public
{
    public static class SystemParamsHelper
    {
        /// <summary>The company's system parameters, as the signed-in request carries them.</summary>
        public static DbObject GetParams() { return CloudContext.Current.SystemParams; }

        /// <summary>A depot's own parameters (P-codes), from its settings row.</summary>
        public static DbObject GetDepotParams(string depot_id)
        {
            using (DbBase db = new DbBase())
            {
                return JsonHelper.JsonToDbObject(db.QueryItem("SELECT paramjson FROM dbo.b_depot_params WHERE depot_id=@depot_id", new { depot_id }).GetString("paramjson"));
            }
        }
    }

    public static class MutexHelper
    {
        static readonly Dictionary<string, object> locks = new Dictionary<string, object>();

        public static string GetMutexKey(string name) { return "mutex_" + name; }

        /// <summary>Runs the job while no other job of the same key runs.</summary>
        public static void MutexExec(string key, Action job)
        {
            object gate;
            lock (locks) { if (!locks.TryGetValue(key, out gate)) locks[key] = gate = new object(); }
            lock (gate) job();
        }
    }
}

namespace Cloud.Public.BusinessLogic.domain
{
    /// <summary>Refreshes a bill's header totals (znums and the spsums, jcsums, xpsums, jpsums
    /// amounts, as the bills' readers name them) from its lines.</summary>
    public class BLRefreshSummary
    {
        void Refresh(DbFactory db, string table, string id)
        {
            db.Execute(string.Format(@"UPDATE a SET a.znums = ISNULL(b.znums,0), a.spsums = ISNULL(b.spsums,0), a.jcsums = ISNULL(b.jcsums,0),
    a.xpsums = ISNULL(b.xpsums,0), a.jpsums = ISNULL(b.jpsums,0)
FROM dbo.{0} a
LEFT JOIN (SELECT code, SUM(nums) AS znums, SUM(nums*s_price) AS spsums, SUM(nums*j_cost) AS jcsums, SUM(nums*x_price) AS xpsums,
    SUM(nums*j_price) AS jpsums FROM dbo.{0}sub WHERE code=@id GROUP BY code) b ON b.code = a.id
WHERE a.id = @id", table), new { id });
        }

        public void RefreshIndent(DbFactory db, string id) { Refresh(db, "u_indent", id); }
        public void RefreshIndepot(DbFactory db, string id) { Refresh(db, "u_indepot", id); }
        public void RefreshIndepotplan(DbFactory db, string id) { Refresh(db, "u_indepotplan", id); }
        public void RefreshInventory(DbFactory db, string id) { Refresh(db, "u_inventory", id); }
        public void RefreshMake(DbFactory db, string id) { Refresh(db, "u_make", id); }
        public void RefreshMove(DbFactory db, string id) { Refresh(db, "u_move", id); }
        public void RefreshMoveplan(DbFactory db, string id) { Refresh(db, "u_moveplan", id); }
        public void RefreshMsell(DbFactory db, string id) { Refresh(db, "u_msell", id); }
        public void RefreshOutdepot(DbFactory db, string id) { Refresh(db, "u_outdepot", id); }
        public void RefreshOutdepotplan(DbFactory db, string id) { Refresh(db, "u_outdepotplan", id); }
        public void RefreshOutindentchk(DbFactory db, string id) { Refresh(db, "u_outindentchk", id); }
        public void RefreshOutindentset(DbFactory db, string id) { Refresh(db, "u_outindentset", id); }
        public void RefreshOutindentsq(DbFactory db, string id) { Refresh(db, "u_outindentsq", id); }
        public void RefreshPlan(DbFactory db, string id) { Refresh(db, "u_plan", id); }
        public void RefreshPlansked(DbFactory db, string id) { Refresh(db, "u_plansked", id); }
        public void RefreshQuota(DbFactory db, string id) { Refresh(db, "u_quota", id); }
        public void RefreshRetail(DbFactory db, string id) { Refresh(db, "u_retail", id); }
        public void RefreshSell(DbFactory db, string id) { Refresh(db, "u_sell", id); }
        public void RefreshOrderFooter(DbFactory db, string id) { Refresh(db, "u_order", id); }
    }
}

namespace Cloud.Public.BusinessLogic.domain
{
    /// <summary>The VIP member service: moves a member's points, with a points ledger row.</summary>
    public class DSVipUser
    {
        readonly CloudParamEntity p;

        public DSVipUser(CloudParamEntity p) { this.p = p; }

        public void SetCentum(DbFactory db, string vipuser_id, decimal centum, string summary, string comment, string id)
        {
            db.Insert("vip_centum", new { id, vipuser_id, centum, summary, comment, depot_id = p.Depot_Id, cr_name = p.UserName, cr_date = DateTime.Now });
            db.Execute("UPDATE dbo.vip_user SET centum = ISNULL(centum,0) + @centum WHERE id = @vipuser_id", new { centum, vipuser_id });
        }
    }

    /// <summary>The retail-bill service: writes a retail bill, its lines and payments, totals and confirms it.</summary>
    public class DSRetail
    {
        readonly CloudParamEntity p;

        public DSRetail(CloudParamEntity p) { this.p = p; }

        public void AddRetail(DbFactory db, object bill) { db.Insert("u_retail", bill); }

        public void AddSub(DbFactory db, string code, string clothing_id, decimal nums, decimal s_price, string comment)
        {
            db.Insert("u_retailsub", new { id = CloudHelper.NewId(), code, clothing_id, nums, s_price, comment });
        }

        public void AddSkfs(DbFactory db, string code, string skfs_name, decimal sums, decimal centum, string comment)
        {
            db.Insert("u_retailskfs", new { id = CloudHelper.NewId(), code, skfs_name, sums, centum, comment });
        }

        public void CalcSums(DbFactory db, string id)
        {
            db.Execute(@"UPDATE a SET a.nums = ISNULL(b.nums,0), a.sums = ISNULL(b.sums,0)
FROM dbo.u_retail a
LEFT JOIN (SELECT code, SUM(nums) AS nums, SUM(nums*s_price) AS sums FROM dbo.u_retailsub WHERE code=@id GROUP BY code) b ON b.code = a.id
WHERE a.id = @id", new { id });
        }

        /// <summary>Checks and confirms the bill on the date given, by the signed-in user.</summary>
        public void ChkAndSure(DbFactory db, string id, DateTime date, string comment)
        {
            db.Execute("UPDATE dbo.u_retail SET chk_sure = 1, chk_date = @date, chk_name = @name, sure = 1, sure_date = @date, sure_name = @name WHERE id = @id",
                new { id, date, name = p.UserName });
        }
    }
}
