/*
 * Reads and maintains deposit records in the u_retaildj table through a caller-supplied DbBase.
 * add inserts a record. The list, single-record and print queries read records back, most with the
 * derived balance bal = sums - su_sums - yt_sums. Other methods set ov_sure, add to yt_sums or
 * delete by id. Each query builds its SQL in a fresh SqlBuilderEntity and binds values read from
 * the CloudParamEntity by key. The two list queries call AddPowerDepot and join #dpt, so they
 * return only rows whose depot is in that table; the id-based methods and the payment-method list
 * apply no such limit.
 */
using System;
using Entity = Cloud.Public.Entity;
using Public = Cloud.Public;
namespace RENVAREX.Melvevo.DataAccess
{
   public class DAAddDeposit
    {
       /// <summary>
       ///  添加
       /// </summary>
       /// <param name="db"></param>
       /// <param name="data"></param>
       public void add(Public.DbBase db,  Object data)
       {
           // Writes data into u_retaildj as given, with no checks here; the rows added this way
           // are what the list, print and update methods below read back by filter or by id.
           db.Insert("u_retaildj", data);
       }
       /// <summary>
       ///  列表
       /// </summary>
       /// <param name="db"></param>
       /// <param name="p"></param>
       /// <returns></returns>
       public Public.DbArray GetPoesit(Public.DbBase db, Public.CloudParamEntity p)
       {
           Entity.SqlBuilderEntity sql = new Entity.SqlBuilderEntity(db);
           // The SELECT below inner-joins #dpt, which its own text does not create, so
           // AddPowerDepot runs on the same builder before the text is appended; only deposits
           // whose depot_id is in #dpt come back.
           sql.AddPowerDepot(p);
           // xuhao numbers the rows 1..n in code order, and bal is the remaining amount: sums 500,
           // su_sums 200 and yt_sums 50 give bal 250. The LEFT JOINs keep a deposit whose payment
           // method or depot is missing, with those columns null, and WHERE 1=1 lets every later
           // filter start with AND.
           sql.AppendLine(@"SELECT  ROW_NUMBER()OVER(ORDER BY a.code) AS xuhao,*,(sums-su_sums-yt_sums) bal,b.name skfs,c.depotid,c.s_name AS depotname 
FROM dbo.u_retaildj  a 
LEFT JOIN dbo.view_skfs b ON a.skfs_id = b.id 
LEFT JOIN dbo.b_depot c ON c.id = a.depot_id
INNER JOIN #dpt d on d.id = a.depot_id
WHERE 1=1   
 ");
           // The "ok" value picks the mode. "0" lists only unconfirmed rows and "1" only confirmed
           // ones. "2" ignores ov_sure and applies the optional search filters instead. Any other
           // value adds no condition, so every row the depot limit allows is returned.
           if (p.Get("ok").Value == "0")
           {
               sql.AppendLine("and ov_sure = 0");
           }
           else if (p.Get("ok").Value == "1")
           {
               sql.AppendLine("and ov_sure = 1");
           }
           else if (p.Get("ok").Value == "2")
           {
               // The set_date range applies only when both ends are non-empty; with just one end
               // given, no date filter is added at all.
               if (p.Get("filter_begdate").Value != ""
               && p.Get("filter_enddate").Value != "")
               { sql.AppendLine(@"AND a.set_date BETWEEN @filter_begdate AND  @filter_enddate"); }
               if (p.Get("get_date").Value!="") 
               {
                   sql.AppendLine("and a.get_date =@get_date ");
               }
               if (p.Get("st_name").Value != "") 
               {
                   // Wrapping the value in '%' on both sides makes this a contains match, so "li"
                   // finds any name holding that text; the value is still bound as a parameter and
                   // is not pasted into the SQL.
                   sql.AppendLine("and st_name LIKE '%'+@st_name+'%' ");
               }
               if (p.Get("st_style").Value != "")
               {sql.AppendLine("and st_style LIKE '%'+@st_style+'%' ");}
               if (p.Get("st_phone").Value != "")
               {
                   sql.AppendLine("and st_phone LIKE '%'+@st_phone+'%' ");
               }
           }
           // All seven values are bound whichever branch ran; the SQL text simply does not
           // reference the ones its branch did not add.
           return sql.Query(new {
               ok = p.Get("ok").Value,
               get_date = p.Get("get_date").Value,
               st_name = p.Get("st_name").Value,
               st_style = p.Get("st_style").Value,
               st_phone = p.Get("st_phone").Value,
               filter_begdate = p.Get("filter_begdate").Value,
               filter_enddate = p.Get("filter_enddate").Value     
           });
       } 
       /// <summary>
       /// 根据名称查询
       /// </summary>
       /// <param name="db"></param>
       /// <param name="p"></param>
       /// <returns></returns>
       public Public.DbArray GetPoesitByName(Public.DbBase db, Public.CloudParamEntity p)
       {
           Entity.SqlBuilderEntity sql = new Entity.SqlBuilderEntity(db);
           sql.AddPowerDepot(p);
           // Uses the same columns, joins and depot limit as GetPoesit, but the set_date range is
           // always part of the WHERE clause, so filter_begdate and filter_enddate take part in
           // every call here.
           sql.AppendLine(@" SELECT  ROW_NUMBER()OVER(ORDER BY a.code) AS xuhao,*,(sums-su_sums-yt_sums) bal,b.name skfs,c.depotid,c.s_name AS depotname 
FROM dbo.u_retaildj  a 
LEFT JOIN dbo.view_skfs b ON a.skfs_id = b.id 
LEFT JOIN dbo.b_depot c ON c.id = a.depot_id
INNER JOIN #dpt d on d.id = a.depot_id
WHERE 1=1    
AND  a.set_date between @filter_begdate AND @filter_enddate");
           if (p.Get("st_name").Value != "")
           { sql.AppendLine("and a.st_name like  '%'+@st_name+'%'  "); }
           if (p.Get("st_style").Value != "")
           { sql.AppendLine(" and  a.st_style like '%'+@st_style+'%' "); }
           // Unlike the name and style filters, and unlike GetPoesit, the phone must match exactly
           // here.
           if (p.Get("st_phone").Value != "")
           { sql.AppendLine(" and a.st_phone = @st_phone "); }
               return sql.Query(new {
                   filter_begdate = p.Get("filter_begdate").Value,
                   filter_enddate = p.Get("filter_enddate").Value,
                   st_name = p.Get("st_name").Value,
                   st_style = p.Get("st_style").Value,
                   st_phone = p.Get("st_phone").Value
               });
       }
       /// <summary>
       ///  收款方式列表
       /// </summary>
       /// <param name="db"></param>
       /// <param name="p"></param>
       /// <returns></returns>
       public Public.DbArray ListData(Public.DbBase db, Public.CloudParamEntity p)
       {
           Entity.SqlBuilderEntity sql = new Entity.SqlBuilderEntity(db);
           // Takes nothing from p and returns every row of view_skfs, with name aliased as
           // skfs_name; the list queries join this same view to show the name as skfs.
           sql.AppendLine(@"SELECT [name] skfs_name,id FROM view_skfs");
           return sql.Query(new { });
       }
       /// <summary>
       /// 更新
       /// </summary>
       /// <param name="db"></param>
       /// <param name="p"></param>
       /// <returns></returns>
       public Public.DbArray UpDateov_sure(Public.DbBase db, Public.CloudParamEntity p)
       {
           Entity.SqlBuilderEntity sql = new Entity.SqlBuilderEntity(db);
           // int.Parse throws on an empty or non-numeric "sure" value before any SQL is built.
           int sure = int.Parse(p.Get("sure").Value);
           // Only 1 and 0 append an UPDATE; any other number leaves the builder with no statement
           // when Query runs.
           if (sure == 1)
           {
               sql.AppendLine(@"UPDATE [dbo].[u_retaildj]SET [ov_sure] =1  WHERE  id=@id");
           }
           else if (sure == 0)
           {
               sql.AppendLine(@"UPDATE [dbo].[u_retaildj]SET [ov_sure] =0  WHERE  id=@id");
           }
           return sql.Query(new
           {   id = p.Get("id").Value, });
       }

       /// <summary>
       /// 删除
       /// </summary>
       /// <param name="db"></param>
       /// <param name="p"></param>
       /// <returns></returns>
       public Public.DbArray DelDraft(Public.DbBase db, Public.CloudParamEntity p)
       {
           Entity.SqlBuilderEntity sql = new Entity.SqlBuilderEntity(db);
           // The statement matches on id alone, so the row is removed whatever its ov_sure state.
           sql.AppendLine(@"DELETE FROM [dbo].[u_retaildj]  WHERE id =@id");
           return sql.Query(new { id = p.Get("id").Value });
       }
       /// <summary>
       /// 查询一条
       /// </summary>
       /// <param name="db"></param>
       /// <param name="p"></param>
       /// <returns></returns>
       public Public.DbArray SelectOne(Public.DbBase db, Public.CloudParamEntity p)
       {
           Entity.SqlBuilderEntity sql = new Entity.SqlBuilderEntity(db);
           // Returns the stored columns plus bal for one deposit; there is no depot limit, so any
           // id can be read.
           sql.AppendLine(@"Select *,(sums-su_sums-yt_sums) bal From u_retaildj Where id = @id");
           return sql.Query(new { id = p.Get("id").Value});
       }
       public Public.DbArray UpData_yt_sums(Public.DbBase db, Public.CloudParamEntity p)
       {
           Entity.SqlBuilderEntity sql = new Entity.SqlBuilderEntity(db);
           // += adds to the existing yt_sums and does not replace it, so two calls with 30 raise
           // yt_sums by 60 and lower bal by 60. The amount is read from the parameter key
           // "ty_sums".
           sql.AppendLine(@"UPDATE [dbo].[u_retaildj] SET   [yt_sums] += @yt_sums   WHERE  id = @id");
           return sql.Query(new { yt_sums = p.Get("ty_sums").Value,id = p.Get("id").Value, });
       } 
       /// <summary>
        ///  打印
       /// </summary>
       /// <param name="db"></param>
       /// <param name="p"></param>
       /// <returns></returns>
       public Public.DbArray SelectPrint(Public.DbBase db,Public.CloudParamEntity p)
       {
           Entity.SqlBuilderEntity sql = new Entity.SqlBuilderEntity(db);
           // Print view of one deposit by id. The LEFT JOINs keep the row even when its depot or
           // payment method is missing, with s_name or skfs then null, and no depot limit applies.
           sql.AppendLine(@"SELECT   
 ROW_NUMBER()OVER(ORDER BY a.code) AS xuhao,
                                    a.code,
                                    b.s_name,  
                                    a.st_name, 
                                    a.st_phone, 
                                    a.st_mobile, 
                                    a.st_style, 
                                    c.[name] skfs, 
                                    a.nums, 
                                    a.xpsums, 
                                    a.sums, 
                                    a.set_date, 
                                    a.get_date,  
                                    a.st_address, 
                                    a.comment 
                                    FROM dbo.u_retaildj  a 
                                    LEFT JOIN dbo.b_depot b ON a.depot_id = b.id
                                    LEFT JOIN dbo.view_skfs c ON a.skfs_id = c.id
                                    WHERE a.id =@id  ");
           return sql.Query(new { id = p.Get("id").Value});
       }

    }
}
