/*
 * Backs two report endpoints that take a detail id from the request. For that id, the data layer
 * fills a table and returns its name. Rows whose cy_nums is zero or more are then removed from
 * that table. The rows left, which are the ones with a negative cy_nums, come back as JSON in
 * Data, and one summary value comes back in MessageInfo. GetOutDetail and GetPlanDetail follow the
 * same order: build the table, count the negative rows, prune, query the table, then read the
 * summary.
 */
using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;
using RENVAREX.ZalteNix.DataAccess;


namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// 入库单调货超出明细查询
    /// </summary>
    public class BLFormCheckIndepot : BaseBusiness
    {
        [ApiAttr("report.evrirex.checkindepot.Detail", "入库单查询超出明细")]
        public CloudDataEntity GetOutDetail()
        {
            CloudDataEntity entity = new CloudDataEntity();

            // The table name returned by the data layer is pasted into the SQL text with
            // string.Format rather than passed as a parameter.
            using (DbBase db = self.GetDbBase())
            {
                //明细id值
                var id = self.Get("id").Value;
                
                DAFormCheckIndepot dafun = new DAFormCheckIndepot();          
               //明细明细入库表                   
                string indepotStr = dafun.InsertIndepotRefSub(db, id);
                
                //执行计算差异
                var obj=db.QueryItem(string.Format("select count(*) as n from {0} where isnull(cy_nums,0) < 0",indepotStr));
              
                // When no row has a negative cy_nums, nothing is pruned or queried, and the entity
                // comes back with neither Data nor MessageInfo set.
                if (obj.GetInt32("n")>0)
	            {
                    // isnull maps a null cy_nums to 0, so null rows are deleted too. The delete
                    // must run before GetQuerySql so that the query returns only the negative
                    // rows.
                    db.Execute(string.Format("delete from {0} where isnull(cy_nums,0) >= 0", indepotStr));
                    entity.Data = JsonHelper.ModelToJson(dafun.GetQuerySql(db,indepotStr));
                    var money=dafun.GetCheckDetail(db,id);
                    // Only row 0, column 0 of the check result is used, so that query must return
                    // at least one row.
                    entity.MessageInfo = money.Rows[0][0].ToString();
	            }
                                           
                
            }
            return entity;
        }

        [ApiAttr("report.evrirex.checkindepotplan.Detail", "通知单查询超出明细")] 
        public CloudDataEntity GetPlanDetail()
        {
            CloudDataEntity entity = new CloudDataEntity();

            using (DbBase db = self.GetDbBase())
            {
                //明细id值
                var id = self.Get("id").Value;

                DAFormCheckIndepot dafun = new DAFormCheckIndepot();

                //明细明细入库表                   
                string PlanIndepotStr = dafun.InsertIndepotPlanRefSub(db, id);

                //执行计算差异
                var obj = db.QueryItem(string.Format("select count(*) as n from {0} where isnull(cy_nums,0) < 0", PlanIndepotStr));

                // Same flow as GetOutDetail, but the table comes from InsertIndepotPlanRefSub and
                // the summary comes from GetCheckPlanDetail.
                if (obj.GetInt32("n") > 0)
                {
                    db.Execute(string.Format("delete from {0} where isnull(cy_nums,0) >= 0", PlanIndepotStr));
                    entity.Data = JsonHelper.ModelToJson(dafun.GetQuerySql(db, PlanIndepotStr));
                    
                        //入库通知明细实时统计
                        var money=dafun.GetCheckPlanDetail(db, id);
                        // Reads row 0, column 0, so GetCheckPlanDetail must return at least one
                        // row.
                        entity.MessageInfo = money.Rows[0][0].ToString();
                }


            }
            return entity;
        }
    
    }
}
