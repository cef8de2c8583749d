using System;
using System.Linq;
using System.Text;
using Cloud.Public;

namespace RENVAREX.Print.DataAccess
{
    /// <summary>
    /// 打印公共数据库
    /// </summary>
    public class DAPrintPublic
    {
        /// <summary>
        /// 根据code及prn_code参数判断是否存在
        /// </summary>
        /// <param name="code"></param>
        /// <param name="prn_code"></param>
        public bool existsPrintInfo(Cloud.Public.DbFactory db, int code, string prn_code)
        {
            // Matches on both template type and template number; either alone can match several
            // templates.
            var sql = "select * from s_formprn where code=@code and prn_code=@prn_code";
            return db.ExistsSql(sql, new { code, prn_code });
        }
        /// <summary>
        /// 添加
        /// 添加一行
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        public void add(DbBase db, Object data)
        {
            db.Insert("s_formprn", data);
        }
        /// <summary>
        /// 读取当前模版已经维护的数据
        /// </summary>
        /// <parampara name="formtype">模版类型</parampara>
        /// <parampara name="casenumber">模版编号</parampara>
        /// <returns></returns>
        public string getPrintItem(DbBase db, object @where)
        {
            // The where object must carry formtype and casenumber, the parameter names used in the
            // query, not code and prn_code.
            return Cloud.Public.JsonHelper.ModelToJson(db.QueryItem(@"select * from s_formprn where code = @formtype and prn_code = @casenumber",@where));
        }

        /// <summary>
        /// 获取款的imageURL
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sub_table">打印用的临时表</param>
        /// <returns></returns>
        public DbArray GetTempInfo(DbBase db, string sub_table)
        {
            // Returns one row per distinct style and picture pair in the print table, then adds
            // the image_url column that UpdateImage fills.
            StringBuilder sql = new StringBuilder();
            // The table name is joined into the text, so it must be a table name the caller built,
            // not user input. Calling this twice fails on the second ALTER because the column
            // already exists.
            sql.AppendLine(@"
SELECT a.style_id,a.图片
FROM " + sub_table + @" AS a
GROUP BY a.style_id,a.图片

ALTER TABLE " + sub_table + @" ADD image_url IMAGE");
            return db.Query(sql.ToString(), new { });
        }

        /// <summary>
        /// 更新款Image
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sub_table"></param>
        /// <param name="imgBytesIn"></param>
        /// <param name="style_id"></param>
        public void UpdateImage(DbBase db, string sub_table, byte[] imgBytesIn, string style_id)
        {
            // Every line of the same style gets the same picture bytes; needs the image_url column
            // added by GetTempInfo first.
            db.Execute(@"
UPDATE a SET a.image_url = CONVERT(IMAGE,@imgBytesIn)
FROM " + sub_table + @" AS a
WHERE a.style_id = @style_id", new { imgBytesIn, style_id });
        }
    }
}
