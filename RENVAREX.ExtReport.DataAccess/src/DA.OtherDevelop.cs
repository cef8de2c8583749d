/*
 * Traces the other documents that share tmid values with an outgoing request, through tm_formlist
 * in the database named by @@dblabel. GetRepot starts from a u_outindentchk id and writes the rows
 * INTO @@temptable, returning the builder's TableName. GetRepotSq starts from a u_outindentsq id
 * and returns the rows directly. Both apply one of the depot-permission calls chosen by user type,
 * then UNION ALL three branches for u_sell, u_outindentset and u_msell documents.
 */
using System.Linq;
using System.Data.SqlClient;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExtReport.DataAccess
{
    /// <summary>
    /// Holds no state, and each method builds its own SqlBuilderEntity.
    /// </summary>
    public class DAOutFlowQueryReport
    {
        /// <summary>
        /// Reads the u_outindentchk id from param's "id" entry. Its cz_id leads to the
        /// u_outindentsq row that the tracing starts from.
        /// </summary>
        public string GetRepot(DbReport db, CloudParamEntity param)
        {
            SqlBuilderEntity s_sql = new SqlBuilderEntity(db);
            #region 是否有权限看非公司店
            // A user of type 货源方 gets AddPowerDepot2, and every other user type gets
            // AddPowerDepot. The choice is made before the query text is appended.
            if (param.UserType == EnumUserType.货源方)
            {
                s_sql.AddPowerDepot2(param);
            }
            else
            {
                s_sql.AddPowerDepot(param);
            }
            #endregion
            // The self-join on tm_formlist finds each tmid recorded against the request, then
            // every other row with that tmid under a different code. That code is matched to a
            // document in the branch's table, and the dtype literal labels which branch a row came
            // from. UNION ALL keeps repeated rows, and only documents with sure > 0 are kept.
            s_sql.Append(@"
SELECT
    *
INTO
    @@temptable
FROM
(
SELECT
    '发货' dtype
  , vice.code
  , vice.selltype
  , sdepot.depotid fdepot_code
  , sdepot.s_name fdepot_name
  , depot.depotid sdepot_code
  , depot.s_name sdepot_name
  , tm.tmid
  , sku.clothingid sku_code
  , style.styleid style_code
  , style.s_name style_name
  , color.colorid color_code
  , color.colorname color_name
  , size.sizeid size_code
  , size.sizename size_name
  , style.st_year
  , style.st_month
  , style.st_bd
  , style.st_dl
  , style.st_xl
FROM
    u_outindentchk main
INNER JOIN u_outindentsq sq ON sq.id = main.cz_id
INNER JOIN @@dblabel.dbo.tm_formlist tm ON tm.code = sq.id
INNER JOIN @@dblabel.dbo.tm_formlist tms ON tms.tmid = tm.tmid
                                                   AND tms.code <> sq.id
INNER JOIN u_sell vice ON vice.id = tms.code
INNER JOIN b_depot sdepot ON sdepot.id = vice.setdepot_id
INNER JOIN b_depot depot ON depot.id = vice.depot_id
INNER JOIN b_clothing sku ON sku.id = tms.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE
    main.id = @id
    AND vice.sure > 0
UNION ALL
SELECT
    '退货' dtype
  , vice.code
  , vice.selltype
  , sdepot.depotid fdepot_code
  , sdepot.s_name fdepot_name
  , depot.depotid sdepot_code
  , depot.s_name sdepot_name
  , tm.tmid
  , sku.clothingid sku_code
  , style.styleid style_code
  , style.s_name style_name
  , color.colorid color_code
  , color.colorname color_name
  , size.sizeid size_code
  , size.sizename size_name
  , style.st_year
  , style.st_month
  , style.st_bd
  , style.st_dl
  , style.st_xl
FROM
    u_outindentchk main
INNER JOIN u_outindentsq sq ON sq.id = main.cz_id
INNER JOIN @@dblabel.dbo.tm_formlist tm ON tm.code = sq.id
INNER JOIN @@dblabel.dbo.tm_formlist tms ON tms.tmid = tm.tmid
                                                   AND tms.code <> sq.id
INNER JOIN u_outindentset vice ON vice.id = tms.code
INNER JOIN b_depot sdepot ON sdepot.id = vice.setdepot_id
INNER JOIN b_depot depot ON depot.id = vice.depot_id
INNER JOIN b_clothing sku ON sku.id = tms.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE
    main.id = @id
    AND vice.sure > 0
UNION ALL
SELECT
    '跨区' dtype
  , vice.code
  , vice.selltype
  , sdepot.depotid fdepot_code
  , sdepot.s_name fdepot_name
  , depot.depotid sdepot_code
  , depot.s_name sdepot_name
  , tm.tmid
  , sku.clothingid sku_code
  , style.styleid style_code
  , style.s_name style_name
  , color.colorid color_code
  , color.colorname color_name
  , size.sizeid size_code
  , size.sizename size_name
  , style.st_year
  , style.st_month
  , style.st_bd
  , style.st_dl
  , style.st_xl
FROM
    u_outindentchk main
INNER JOIN u_outindentsq sq ON sq.id = main.cz_id
INNER JOIN @@dblabel.dbo.tm_formlist tm ON tm.code = sq.id
INNER JOIN @@dblabel.dbo.tm_formlist tms ON tms.tmid = tm.tmid
                                                   AND tms.code <> sq.id
INNER JOIN u_msell vice ON vice.id = tms.code
INNER JOIN b_depot sdepot ON sdepot.id = vice.setdepot_id
INNER JOIN b_depot depot ON depot.id = vice.depot_id
INNER JOIN b_clothing sku ON sku.id = tms.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE
    main.id = @id
    AND vice.sure > 0
) mian
;
");
            // This binds @id and runs the batch that fills the result table.
            s_sql.Execute(new
            {
                id = param.Get("id").Value
            });
            // Returns a table name, not rows; the rows stay in the table the SELECT wrote INTO.
            return s_sql.TableName;
                    }
        /// <summary>
        /// Takes the u_outindentsq id as an explicit argument rather than from param, and skips the
        /// u_outindentchk step. Param is still used for the user type and the permission call.
        /// </summary>
        public DbArray GetRepotSq(DbReport db, CloudParamEntity param, string id)
        {
            SqlBuilderEntity s_sql = new SqlBuilderEntity(db);
            #region 是否有权限看非公司店
            if (param.UserType == EnumUserType.货源方)
            {
                s_sql.AddPowerDepot2(param);
            }
            else
            {
                s_sql.AddPowerDepot(param);
            }
            #endregion
            // The three branches match GetRepot's, but each starts FROM u_outindentsq filtered on
            // sq.id. Because the INTO line is commented out, the SELECT returns its rows to the
            // caller.
            s_sql.Append(@"
SELECT
    *
--INTO @@temptable
FROM
(
SELECT
    '发货' dtype
  , vice.code
  , vice.selltype
  , sdepot.depotid fdepot_code
  , sdepot.s_name fdepot_name
  , depot.depotid sdepot_code
  , depot.s_name sdepot_name
  , tm.tmid
  , sku.clothingid sku_code
  , style.styleid style_code
  , style.s_name style_name
  , color.colorid color_code
  , color.colorname color_name
  , size.sizeid size_code
  , size.sizename size_name
  , style.st_year
  , style.st_month
  , style.st_bd
  , style.st_dl
  , style.st_xl
FROM u_outindentsq sq 
INNER JOIN @@dblabel.dbo.tm_formlist tm ON tm.code = sq.id
INNER JOIN @@dblabel.dbo.tm_formlist tms ON tms.tmid = tm.tmid
                                                   AND tms.code <> sq.id
INNER JOIN u_sell vice ON vice.id = tms.code
INNER JOIN b_depot sdepot ON sdepot.id = vice.setdepot_id
INNER JOIN b_depot depot ON depot.id = vice.depot_id
INNER JOIN b_clothing sku ON sku.id = tms.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE
    sq.id = @id
    AND vice.sure > 0
UNION ALL
SELECT
    '退货' dtype
  , vice.code
  , vice.selltype
  , sdepot.depotid fdepot_code
  , sdepot.s_name fdepot_name
  , depot.depotid sdepot_code
  , depot.s_name sdepot_name
  , tm.tmid
  , sku.clothingid sku_code
  , style.styleid style_code
  , style.s_name style_name
  , color.colorid color_code
  , color.colorname color_name
  , size.sizeid size_code
  , size.sizename size_name
  , style.st_year
  , style.st_month
  , style.st_bd
  , style.st_dl
  , style.st_xl
FROM u_outindentsq sq 
INNER JOIN @@dblabel.dbo.tm_formlist tm ON tm.code = sq.id
INNER JOIN @@dblabel.dbo.tm_formlist tms ON tms.tmid = tm.tmid
                                                   AND tms.code <> sq.id
INNER JOIN u_outindentset vice ON vice.id = tms.code
INNER JOIN b_depot sdepot ON sdepot.id = vice.setdepot_id
INNER JOIN b_depot depot ON depot.id = vice.depot_id
INNER JOIN b_clothing sku ON sku.id = tms.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE
    sq.id = @id
    AND vice.sure > 0
UNION ALL
SELECT
    '跨区' dtype
  , vice.code
  , vice.selltype
  , sdepot.depotid fdepot_code
  , sdepot.s_name fdepot_name
  , depot.depotid sdepot_code
  , depot.s_name sdepot_name
  , tm.tmid
  , sku.clothingid sku_code
  , style.styleid style_code
  , style.s_name style_name
  , color.colorid color_code
  , color.colorname color_name
  , size.sizeid size_code
  , size.sizename size_name
  , style.st_year
  , style.st_month
  , style.st_bd
  , style.st_dl
  , style.st_xl
FROM u_outindentsq sq
INNER JOIN @@dblabel.dbo.tm_formlist tm ON tm.code = sq.id
INNER JOIN @@dblabel.dbo.tm_formlist tms ON tms.tmid = tm.tmid
                                                   AND tms.code <> sq.id
INNER JOIN u_msell vice ON vice.id = tms.code
INNER JOIN b_depot sdepot ON sdepot.id = vice.setdepot_id
INNER JOIN b_depot depot ON depot.id = vice.depot_id
INNER JOIN b_clothing sku ON sku.id = tms.clothing_id
INNER JOIN b_style style ON style.id = sku.style_id
INNER JOIN b_color color ON color.id = sku.color_id
INNER JOIN b_size size ON size.id = sku.size_id
WHERE
    sq.id = @id
    AND vice.sure > 0
) mian
;
");
            // Query returns the rows directly as a DbArray and binds @id from the id argument.
            return s_sql.Query(new
            {
                id = id
            });
        }
    }
}
