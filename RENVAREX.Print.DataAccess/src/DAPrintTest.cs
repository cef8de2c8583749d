namespace RENVAREX.Print.DataAccess {
    using Cloud.Public;
    
    /// <summary>
    ///入库计划单打印
    ///生成时间: 星期二, 五月 03 2016 15:50:57
    ///</summary>  
    public class DAPrintTest {
        ///<summary>
        ///主表 打印 TABLE
        ///</summary>
        ///<param name="db">数据库链接</param>
        ///<param name="main_table">主表表名</param>
        ///<param name="sub_table">子表表名</param>
        ///<param name="id">主表id</param>
        public void GetIndepotPrintTable(DbBase db, string main_table, string sub_table, string id, string company) {
            // SELECT INTO creates main_table and sub_table, so both names must be unused; company
            // is accepted but not used in these queries.
            string sql = @"select * into {0} from u_indepotplan where id=@id";
            ((DbFactory)db).Execute(string.Format(sql, main_table), new { id });

            sql = @"select * into {0} from u_indepotplansub where code=@id";
            ((DbFactory)db).Execute(string.Format(sql, sub_table), new { id });
        }
    }
}
