/*
 * Defines the product master data lookup in two steps. ReportRegister returns a table-type
 * registration with only the show permission and no filter parameters, and it names Query as its
 * query method. Query asks DAStyleInfosReport.GetRepot for a result table name. It returns a
 * select statement over that table, together with the column list from Filter, so the caller reads
 * rows and layout from one reply.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ExtReport.DataAccess;

namespace RENVAREX.ExtReport.BusinessLogic
{
    /// <summary>
    /// 货品资料查询
    /// </summary>
    [ApiAttr("固定报表-货品资料查询")]
    public class BLStyleInfosReport : BaseBusiness
    {
        /// <summary>
        /// 货品资料查询-自定义报表
        /// </summary>
        [ApiAttr("report.define.styleinfos.register", "货品资料查询")]
        public CloudDataEntity ReportRegister()
        {
            // No filters are added, so Query runs with whatever self.Params already holds.
            CloudDataEntity entity = new CloudDataEntity();
            DefineReportRegister reg = new DefineReportRegister();
            reg.report_type = EnumDefineReport.table;
            reg.AddPower(EnumDefinePower.show);
            // "Query" names the method below, which serves the data for this registration.
            reg.report_query = "Query";
            entity.Data = JsonHelper.ModelToJson(reg);
            return entity;
        }

        public CloudDataEntity Query()
        {
            using (DbReport db = self.GetDbReport())
            {
                CloudDataEntity entity = new CloudDataEntity();
                DAStyleInfosReport da = new DAStyleInfosReport();

                // GetRepot returns the name of a table that already holds the result rows, and
                // Query only selects from it.
                string temptable = da.GetRepot(db, self.Params);

                // Data is SQL text rather than rows. The table name goes in at the {0}
                // placeholder, so the statement selects every column of that table.
                entity.Data = string.Format(
@"
SELECT
    *
FROM
  {0}
;
",
 temptable);
                // Filter is called with 0. Its body builds the same list for any argument value.
                entity.MessageInfo = JsonHelper.ModelToJson(Filter(0));
                // Value is set to "id", the key of the first column defined in Filter.
                entity.Value = "id";
                return entity;
            }
        }

        /// <summary>
        /// 定义报表列显示格式及调用次序[columns]
        /// </summary>
        /// <returns>List<CloudFieldEntity></returns>
        private List<CloudFieldEntity> Filter(int t)
        {
            // The columns are listed in display order: sequence, product codes, style, color,
            // size, helper code, brand and price, then style attributes, order attributes, further
            // attributes, and the style label last.
            List<CloudFieldEntity> list = new List<CloudFieldEntity>();
            // Each key must match a column name in the table returned by GetRepot for the column
            // to show data. Only the sequence column sets the sixth argument, to its total text,
            // and every other column leaves it empty.
            list.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100001, "id", "序号", 60, "", "合计", true, false, 0),
                        new CloudFieldEntity(1000001, "sku_code", "款号", 140, "", "", true, false, 0),
                        new CloudFieldEntity(1000002, "sku_oldcode", "旧款号", 140, "", "", true, false, 0),
                        //款式
                        new CloudFieldEntity(1000002, "style_code", "款式编号", 90, "", "", true, false, 0),
                        new CloudFieldEntity(1000003, "style_name", "款式名称", 90, "", "", true, false, 0),
                        //颜色
                        new CloudFieldEntity(1000004, "color_code", "颜色编号", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000005, "color_name", "颜色名称", 60, "", "", true, false, 0),
                        //尺码
                        new CloudFieldEntity(1000006, "size_code", "尺码编号", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000007, "size_name", "尺码名称", 60, "", "", true, false, 0),
                        
                        new CloudFieldEntity(1000008, "helpid", "款式助记码", 70, "", "", true, false, 0),
                        
                        new CloudFieldEntity(1000009, "brand_code", "品牌编号", 70, "", "", true, false, 0),
                        new CloudFieldEntity(1000010, "brand_name", "品牌名称", 70, "", "", true, false, 0),

                        new CloudFieldEntity(1000011, "x_price", "款式现价", 70, "", "", true, false, 0),
                        new CloudFieldEntity(1000012, "st_year", "年份", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000013, "st_month", "季节", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000014, "st_dl", "大类", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000015, "st_xl", "小类", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000016, "st_cloth", "布种", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000017, "st_xz", "科目", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000018, "st_type", "种类", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000019, "st_sex", "性别", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000020, "st_pitch", "定位", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000021, "st_patern", "风格", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000022, "st_bd", "波段", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000023, "st_selltype", "销售类型", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000024, "st_form", "打板师傅", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000025, "st_stylist", "设计师", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000026, "st_price", "价格带", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000027, "st_material", "面料", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000028, "st_template", "版型", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000029, "st_element", "领型", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000030, "st_colour", "元素", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000031, "st_clothlen", "衣长", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000032, "st_outside", "袖长", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000033, "st_thickness", "厚度", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000034, "st_buyer", "买手", 60, "", "", true, false, 0),
                        
                        new CloudFieldEntity(1000035, "st_dh_month", "订货季节", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000036, "st_dh_type", "订货类型", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000037, "st_dh_date", "上货日期", 80, "", "", true, false, 0),
                        
                        
                        new CloudFieldEntity(1000038, "st_attribute", "款式属性", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000039, "st_color_system", "款式色系", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000040, "st_color_block", "款式色块", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000041, "st_ages", "年龄段", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000042, "st_mbtype", "目标类别", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000043, "st_produces", "产地", 60, "", "", true, false, 0),
                        new CloudFieldEntity(1000044, "st_weight", "克重", 60, "", "", true, false, 0),
                        
                        new CloudFieldEntity(1000045, "style_label", "款式说明", 100, "", "", true, false, 0)
                    });
            return list;
        }
    }
}
