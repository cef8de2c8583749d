/*
 * Reads and copies pricing-transfer statistics forms: headers in u_pricechangestytj, depot rows in
 * u_pricechangestytjdpt and style price rows in u_pricechangestytjsub. GetSeatStyCol lists
 * confirmed type-1 headers by set_date, and getItem loads one header by id. procCopytjForm copies
 * a source form's depot and style rows into a target form.
 */
using Cloud.Public;
using Cloud.Public.Entity;


namespace RENVAREX.ZalteNix.DataAccess
{
    /// <summary>
    /// 定价调拨统计
    /// </summary>
    public class DADepotSetTj : BaseBusiness
    {
        #region 格式主列表

        /// <summary>
        /// 格式主列表
        /// </summary>
        public DbArray GetSeatStyCol(DbBase  db,CloudParamEntity p)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            sql.AppendLine(@"
SELECT *
FROM u_pricechangestytj WHERE d_type = 1
	AND sure > 0 and set_date BETWEEN @filter_begdate AND @filter_enddate " + "\r\n");
            return sql.Query(new
            {
                filter_begdate = p.Get("filter_begdate").Value,
                filter_enddate = p.Get("filter_enddate").Value
            });
        }
        #endregion

        #region 查询单笔调拨统计明细
        //查询单笔调拨统计明细表头
        public DbObject getItem(DbBase db, string code)
        {
            return db.QueryItem("select * from u_pricechangestytj where id = @code",
           new { code = code });
        }
      
        #endregion

        #region 复制明细
        /// <summary>
        /// 复制明细
        /// </summary>
        public void procCopytjForm(DbBase db, string code, string source_id)
        {
            SqlBuilderEntity sql = new SqlBuilderEntity(db);
            // The first MERGE adds source depots the target lacks and leaves existing ones
            // unchanged. The second matches on depot and style, overwriting the four prices or
            // inserting the row. Target rows absent from the source stay as they are, and copying
            // the same source again gives the same result. New ids come from dbo.func_id().
            sql.AppendLine(@"MERGE INTO u_pricechangestytjdpt  AS aa
USING
(
	SELECT id,depot_id 
	FROM u_pricechangestytjdpt 
	WHERE code = @source_id
	) AS bb ON aa.code = @code AND aa.depot_id= bb.depot_id
WHEN NOT MATCHED THEN INSERT(id,code,depot_id)
VALUES(dbo.func_id(),@code,bb.depot_id);

MERGE INTO u_pricechangestytjsub  AS aa
USING
(
	SELECT depot_id,style_id,j_price,x_price,discount,s_price
	FROM u_pricechangestytjsub 
	WHERE code = @source_id
	) AS bb ON aa.code = @code AND aa.depot_id= bb.depot_id 
		AND aa.style_id=bb.style_id 
WHEN NOT MATCHED THEN INSERT(id,code,depot_id,style_id,j_price,x_price,discount,s_price)
VALUES(dbo.func_id(),@code,bb.depot_id,bb.style_id,bb.j_price,bb.x_price,bb.discount,bb.s_price)
WHEN MATCHED THEN UPDATE SET aa.j_price = bb.j_price,aa.x_price=bb.x_price,aa.discount=bb.discount,aa.s_price=bb.s_price;");
            sql.Execute(new
            {
                code = code,
                source_id = source_id
            });
        }
        #endregion
    }
}
