/*
 * Reads and writes achievement royalty headers in c_ata_achievementroyalty and their tier rows in
 * c_ata_achievementroyaltysub, where a tier's code holds its header's id. The paged list turns
 * JSON filters in p.Data into SQL text and flags one header as effective: the posted header with
 * the latest sure_date. The header moves through states 0, 1 and 2 by OnCheck, OnSure, UnSure and
 * UnCheck. Each of these takes the current row as a DbObject and throws a ResultException when the
 * chk_sure and sure flags do not allow the step.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// 成品业绩提成
    /// </summary>
    public class DAAchievementRoyaltyReport
    {
        /// <summary>
        /// Builds the list SQL in parts: the status filter, then an optional date range, then an
        /// optional owner filter. Each part after the first starts with AND, so the WHERE clause
        /// must always be written first.
        /// </summary>
        public DbPageTable GetAchievementRoyaltyPageList(DbBase db, DbPageTable pt, CloudParamEntity p)
        {
            StringBuilder build = new StringBuilder();

            DbObject jsonObj = JsonHelper.JsonToDbObject(p.Data);
            
            //当前生效单据
            DbObject dbinfo = db.QueryItem(@"
  SELECT  TOP 1
          id
        , max ( sure_date ) m
  FROM
          c_ata_achievementroyalty
  WHERE
          sure > 0
  GROUP BY
          id
  ORDER BY
          m DESC;
");


            // A states value of "1" gives checked but unposted rows still at state 1. "2" gives
            // any checked, unposted row. "3" gives posted rows. Any other value falls to 1 = 1 so
            // the appended AND clauses stay valid. iseffective has no ELSE, so rows other than the
            // effective one get NULL there rather than '否'.
            build.AppendLine($@"
SELECT
  id
, states
, code
, bill
, merchant_id
, set_date
, comment
, cr_user
, cr_name
, CAST(cr_date AS DATE) cr_date
, update_user
, update_name
, update_date
, chk_sure
, case when chk_sure > 0 then '是' else '否' end ischk_sure
, chk_user
, chk_name
, CAST(chk_date AS DATE) chk_date
, CASE WHEN id = @effectiveid THEN '是' END iseffective
, sure
, case when sure >0 then '是' else '否' end issure
, sure_user
, sure_name
, CAST(sure_date AS DATE) sure_date
, updatetime
FROM
  c_ata_achievementroyalty
WHERE
  {(JsonHelper.JsonToModel<DbObject>(p.Data).GetString("states") == "1" ? @" states = 1 AND chk_sure = 1 AND sure = 0" : JsonHelper.JsonToModel<DbObject>(p.Data).GetString("states") == "2" ? @" chk_sure = 1 AND sure = 0" : JsonHelper.JsonToModel<DbObject>(p.Data).GetString("states") == "3" ? @" sure = 1" : @" 1 = 1")}
");

            // A datetype of 1, 2 or 3 filters on cr_date, chk_date or sure_date. begdate and
            // enddate are bound as strings, and BETWEEN includes both ends.
            if (jsonObj.GetInt16("datetype") > 0)
            {
                //时间
                build.AppendLine($@"
    AND {(JsonHelper.JsonToModel<DbObject>(p.Data).GetString("datetype") == "1" ? @"cr_date" : JsonHelper.JsonToModel<DbObject>(p.Data).GetString("datetype") == "2" ? @"chk_date" : JsonHelper.JsonToModel<DbObject>(p.Data).GetString("datetype") == "3" ? @"sure_date" : @"")} BETWEEN @begdate AND @enddate
");
            }

            //数据权限
            if (jsonObj.GetBoolean("own"))
            {
                // When own is true, the list shows only headers created by the calling user.
                build.AppendLine($@"
    AND cr_user = @userid
");
            }

            pt.Sql = build.ToString();
            // PrimaryKey holds a sort expression, newest creation date first, rather than a key
            // column.
            pt.PrimaryKey = "cr_date desc";

            // effectiveid falls back to "" when no header has sure > 0, so no row is flagged
            // effective.
            return db.PageQuery(pt, new
            {
                begdate = JsonHelper.JsonToModel<DbObject>(p.Data).GetString("begdate"),               
                enddate = JsonHelper.JsonToModel<DbObject>(p.Data).GetString("enddate"),
                userid = p.UserId,
                effectiveid = dbinfo.ContainsKey("id") ? dbinfo.GetString("id") : "",
            });

        }

        /// <summary>
        /// Returns one header by the id in p.Data, with the full date values. The list casts them
        /// to DATE.
        /// </summary>
        public DbObject GetAchievementRoyaltyInfo(DbBase db, CloudParamEntity p)
        {
            StringBuilder build = new StringBuilder();

            build.Append(@" 
SELECT
  id
, states
, code
, bill
, merchant_id
, set_date
, comment
, cr_user
, cr_name
, cr_date
, update_user
, update_name
, update_date
, chk_sure
, chk_user
, chk_name
, chk_date
, sure
, sure_user
, sure_name
, sure_date 
FROM
  c_ata_achievementroyalty
  WHERE
  id = @id
;");


            return db.QueryItem(build.ToString(), new
            {
                id = JsonHelper.JsonToDbObject(p.Data).GetString("id"),
            });

        }

        /// <summary>
        /// Tiers link to a header through code = the header id, so the id key in p.Data is used as
        /// code. Each tier has a begin_disc to end_disc band with a royalty_rate, ordered by sort.
        /// </summary>
        public DbArray GetAchievementRoyaltySubList(DbBase db, CloudParamEntity p)
        {
            StringBuilder build = new StringBuilder();

            build.Append(@" 
SELECT
  id
, code
, s_name
, begin_disc
, end_disc
, royalty_rate
, sort
FROM
  dbo.c_ata_achievementroyaltysub
  WHERE
    code = @code
  ORDER BY
    sort ASC
;");
            return db.Query(build.ToString(), new
            {
                code = JsonHelper.JsonToDbObject(p.Data).GetString("id"),
            });
        }

        public int AddAchievementRoyalty(DbBase db, object data)
        {
            return db.Insert("c_ata_achievementroyalty", data);
        }


        public int EditAchievementRoyalty(DbBase db, object data, object where)
        {
            return db.Update("c_ata_achievementroyalty", data, where);
        }

        public int DelAchievementRoyalty(DbBase db, object where)
        {
            return db.Delete("c_ata_achievementroyalty", where);
        }

        public int AddAchievementRoyaltySub(DbBase db, object data)
        {
            return db.Insert("c_ata_achievementroyaltysub", data);
        }

        /// <summary>
        /// Removes every tier matching where before the batch write. Tiers left out of data are
        /// therefore gone afterwards, and the table ends up holding only the rows in data for that
        /// header.
        /// </summary>
        public void EditAchievementRoyaltySub(DbBase db, DataTable data, object where)
        {
            db.Delete("c_ata_achievementroyaltysub", where);
            db.UpdateBatch("c_ata_achievementroyaltysub", data);

        }

        public int DelAchievementRoyaltySub(DbBase db, object where)
        {
            return db.Delete("c_ata_achievementroyaltysub", where);
        }

        /// <summary>
        /// Loads every column of one header. The workflow methods below read chk_sure and sure from
        /// a row of this shape.
        /// </summary>
        public DbObject ExaminationAchievementroyalty(DbBase db,string id)
        {
            string sql = "select * from c_ata_achievementroyalty where id = @id";
            return db.QueryItem(sql, new
            {
                id = id
            });
        }

        /// <summary>
        /// This overload takes no filter and batch-writes into the header table, not the tier
        /// table.
        /// </summary>
        public void EditAchievementRoyaltySub(DbBase db, DataTable data)
        {
            db.UpdateBatch("c_ata_achievementroyalty", data);
        }



        #region 审核、登账、反审核、反登账

        /// <summary>
        /// Checking needs an existing row that is neither checked nor posted. The comment column is
        /// overwritten with the new comment.
        /// </summary>
        public int OnCheck(DbBase db, string id, DateTime date, string comment, CloudParamEntity param, DbObject data)
        {
            if (data.IsEmpty())
            {
                throw new ResultException("单据不存在，不允许此操作！");
            }
            else if (data.GetInt32("chk_sure") > 0)
            {
                throw new ResultException("单据已审核，不允许此操作！");
            }
            else if (data.GetInt32("sure") > 0)
            {
                throw new ResultException("单据已登帐，不允许此操作！");
            }
            return db.Update("c_ata_achievementroyalty", new
            {
                states = 1,
                chk_sure = 1,
                comment = comment,
                chk_user = param.UserId,
                chk_name = param.UserName,
                chk_date = date
            }, new
            {
                id = id
            });
        }

        /// <summary>
        /// Posting needs a checked row that is not yet posted. It sets states 2, and its sure_date
        /// makes this header a candidate for the list's effective flag.
        /// </summary>
        public int OnSure(DbBase db, string id, DateTime date, string comment, CloudParamEntity param, DbObject data)
        {
            if (data.IsEmpty())
            {
                throw new ResultException("单据不存在，不允许此操作！");
            }
            else if (data.GetInt32("chk_sure") < 1)
            {
                throw new ResultException("单据未审核，不允许此操作！");
            }
            else if (data.GetInt32("sure") > 0)
            {
                throw new ResultException("单据已登帐，不允许此操作！");
            }
            return db.Update("c_ata_achievementroyalty", new
            {
                states = 2,
                sure = 1,
                comment = comment,
                sure_user = param.UserId,
                sure_name = param.UserName,
                sure_date = date
            }, new
            {
                id = id
            });
        }

        /// <summary>
        /// Unchecking is refused once the row is posted, so UnSure must come first. It resets to
        /// state 0 and records the reversing user in the chk_ columns, replacing the original
        /// checker. The comment is left unchanged.
        /// </summary>
        public int UnCheck(DbBase db, string id, DateTime date, CloudParamEntity param, DbObject data)
        {
            if (data.IsEmpty())
            {
                throw new ResultException("单据不存在，不允许此操作！");
            }
            else if (data.GetInt32("chk_sure") < 1)
            {
                throw new ResultException("单据未审核，不允许此操作！");
            }
            else if (data.GetInt32("sure") > 0)
            {
                throw new ResultException("单据已登帐，不允许此操作！");
            }
            return db.Update("c_ata_achievementroyalty", new
            {
                states = 0,
                chk_sure = 0,
                chk_user = param.UserId,
                chk_name = param.UserName,
                chk_date = date
            }, new
            {
                id = id
            });
        }

        /// <summary>
        /// Unposting returns the row to state 1. With sure back to 0, the header is no longer a
        /// candidate for effective in the list. The sure_ columns now name the reversing user.
        /// </summary>
        public int UnSure(DbBase db, string id, DateTime date, CloudParamEntity param, DbObject data)
        {
            if (data.IsEmpty())
            {
                throw new ResultException("单据不存在，不允许此操作！");
            }
            else if (data.GetInt32("chk_sure") < 1)
            {
                throw new ResultException("单据未审核，不允许此操作！");
            }
            else if (data.GetInt32("sure") < 1)
            {
                throw new ResultException("单据未登帐，不允许此操作！");
            }
            return db.Update("c_ata_achievementroyalty", new
            {
                states = 1,
                sure = 0,
                sure_user = param.UserId,
                sure_name = param.UserName,
                sure_date = date
            }, new
            {
                id = id
            });
        }

        #endregion

    }
}
