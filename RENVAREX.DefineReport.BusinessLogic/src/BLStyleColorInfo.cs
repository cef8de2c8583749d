/*
 * Registers a fixed style-and-color information report and answers its query. Registration
 * requires only the report-management permission and declares no filter parameters, so Query works
 * from whatever self.Params carries. Query obtains a temporary table name and passes it with the
 * parameters to DAStyleColorInfo.Query. It then returns a select over that same table together
 * with the column layout built by Filter. Filter's layout depends on the caller's cost-viewing
 * menu permission, so two users can receive different columns for the same report.
 */
using System.Collections.Generic;
using System.Linq;
using Cloud.Public.Entity;
using Cloud.Public;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("固定报表-款式颜色信息查询")]
    public class BLStyleColorInfo : BaseBusiness
    {
        [ApiAttr("report.define.stylecolorinfo.register", "款式颜色信息查询")]
        public CloudDataEntity RegisterReport()
        {
            var result = new CloudDataEntity();

            // Unlike the sales reports, there is no user-type check here and no AddFilter call.
            DefineReportRegister p = new DefineReportRegister();
            p.report_type = EnumDefineReport.固定报表;
            p.AddPower(EnumDefinePower.报表管理);
            // Matches the name of the Query method below.
            p.report_query = "Query";

            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(p);

            return result;
        }

        public List<CloudFieldEntity> Filter()
        {
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();

            // Columns are built in three blocks so the optional cost pair can sit between the
            // retail price and the unit column. xuhao comes first and is also the value Query puts
            // in result.Value.
            result.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100001000,"xuhao","序号",40),
                    new CloudFieldEntity(100001001, "style_code","款式编码", 80),
                    new CloudFieldEntity(100001002, "style_name", "款式名称", 80),
                    new CloudFieldEntity(100001003, "brand_name", "品牌名称", 80),
                    new CloudFieldEntity(100001004, "style_st_year", "款式年份", 80),
                    new CloudFieldEntity(100001005, "style_st_month", "款式季节", 80),
                    new CloudFieldEntity(100001006, "style_st_dl", "款式大类", 80),
                    new CloudFieldEntity(100001007, "style_st_xl", "款式小类", 80),
                    new CloudFieldEntity(100001008, "style_st_cloth", "款式布种", 80),
                    new CloudFieldEntity(100001009, "style_st_xz", "款式科目", 80),
                    new CloudFieldEntity(100001010, "style_st_style", "款式种类", 80),
                    new CloudFieldEntity(100001011, "style_st_sex", "款式性别", 80),
                    new CloudFieldEntity(100001012, "style_st_pitch", "款式定位", 80),
                    new CloudFieldEntity(100001013, "style_st_patern", "款式风格", 80),
                    new CloudFieldEntity(100001014, "style_st_bd", "款式波段", 80),
                    new CloudFieldEntity(100001015, "style_st_selltype", "销售类型", 80),
                    new CloudFieldEntity(100001016, "style_st_from", "打板师傅", 80),
                    new CloudFieldEntity(100001017, "style_st_stylist", "设计师", 80),
                    new CloudFieldEntity(100001018, "style_st_price", "价格带", 80),
                    new CloudFieldEntity(100001019, "style_x_price", "零售价", 80),
            });
            // Plan and actual cost columns appear only when the menu permission allows viewing
            // cost. Without it, ids 100001020 and 100001021 are absent and every later column
            // moves two places earlier, so anything that relies on column position rather than
            // field name must allow for both layouts.
            if(self.GetMenuPower.byViewcost)
            {
                result.AddRange(new CloudFieldEntity[] {
                        new CloudFieldEntity(100001020, "style_h_cost", "计划成本", 80),
                        new CloudFieldEntity(100001021, "style_j_cost", "实际成本", 80)
                });
            }
            // Color and size columns follow the style attributes; color_nums and size_nums are the
            // only columns in the whole layout with a SUM tag.
            result.AddRange(new CloudFieldEntity[] {

                new CloudFieldEntity(100001022, "style_unit", "款式单位", 80),
                new CloudFieldEntity(100001023, "style_comment", "款式描述", 80),
                new CloudFieldEntity(100001024, "style_st_material", "面料", 80),
                new CloudFieldEntity(100001025, "style_st_template", "版型", 80),
                new CloudFieldEntity(100001026, "style_st_element", "领型", 80),
                new CloudFieldEntity(100001027, "style_st_colour", "元素", 80),
                new CloudFieldEntity(100001028, "style_st_clothlen", "衣长", 80),
                new CloudFieldEntity(100001029, "style_st_outside", "袖长", 80),
                new CloudFieldEntity(100001030, "style_st_thickness", "厚度", 80),
                new CloudFieldEntity(100001031, "style_st_buyer", "买手", 80),
                new CloudFieldEntity(100001032, "style_st_dh_month", "订货季度", 80),
                new CloudFieldEntity(100001033, "style_st_dh_type", "订货类型", 80),
                new CloudFieldEntity(100001034, "style_st_dh_date", "上货日期", 80),
                new CloudFieldEntity(100001035, "style_st_attribute", "款式属性", 80),
                new CloudFieldEntity(100001036, "style_st_color_system", "款式色系", 80),
                new CloudFieldEntity(100001037, "style_st_color_block", "款式色块", 80),
                new CloudFieldEntity(100001038, "supp_name", "供应商名称", 80),
                new CloudFieldEntity(100001039, "style_st_ages", "年龄段", 80),
                new CloudFieldEntity(100001040, "style_st_mbtype", "目标类别", 80),

                new CloudFieldEntity(100001041, "colorstates", "款色状态", 80),
                new CloudFieldEntity(100001042, "color_code", "颜色编码", 80),
                new CloudFieldEntity(100001043, "color_name", "颜色名称", 80),
                new CloudFieldEntity(100001044, "size_list","尺码编码", 180),
                new CloudFieldEntity(100001045, "color_nums","颜色数量", 80,"","SUM"),
                new CloudFieldEntity(100001046, "size_nums","尺码数量", 80,"","SUM"),
                new CloudFieldEntity(100001047, "size_group_code","尺码组编号", 80),
                new CloudFieldEntity(100001048, "size_group_name","尺码组名称", 80),
                new CloudFieldEntity(100001049, "size_group","尺码组", 80),
                new CloudFieldEntity(100001050, "is_size","是否包含尺码", 80),
                new CloudFieldEntity(100001051, "is_pic","是否包含图片", 80),
                new CloudFieldEntity(100001052, "style_crname","创建人", 80),
                new CloudFieldEntity(100001053, "style_crdate","创建时间", 80),
                new CloudFieldEntity(100001054, "last_upname","最后修改人", 80),
                new CloudFieldEntity(100001055, "last_update","最后修改时间", 80),
                new CloudFieldEntity(100001056, "style_lable","款式说明", 80),
                new CloudFieldEntity(100001057, "style_st_produces","产地", 80),
                new CloudFieldEntity(100001058, "style_helpcode","款式助记码", 80)
            });
            return result;
        }

        public CloudDataEntity Query()
        {
            // The report connection lives only for the DA call; the returned select is text for
            // later use and is not run here.
            using (var dbr = self.GetDbReport())
            {
                var r = new DAStyleColorInfo();

                var result = new CloudDataEntity();

                // Read once into a local so the DA call and the returned select refer to the same
                // table name.
                var tmptable = self.GetTempTable;
                r.Query(dbr,self.Params, tmptable);

                // Filter runs on every query, so the cost permission is checked again for each
                // request.
                result.MessageInfo = JsonHelper.ModelToJson<List<CloudFieldEntity>>(Filter());

                result.Data = string.Format("select * from {0}", tmptable);
                result.Value = "xuhao";
                return result;

            }
        }
    }

}
