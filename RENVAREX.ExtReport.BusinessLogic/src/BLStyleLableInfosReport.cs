/*
 * Two report endpoints each open a report database connection, pass the request parameters to
 * DAStyleLableInfosReport for rows, and pair those rows with a list of grid column definitions.
 * ReportRegister serializes the columns into MessageInfo and the rows into Data, each to JSON
 * separately, and sets Tag. StyleLabelReport wraps its columns and rows together in one DbObject
 * and serializes that into Data alone. Each request builds its column list fresh. The main list
 * may drop the supplier column for external users, depending on a system parameter. The class
 * keeps no fields of its own; all per-request context comes from the inherited self object.
 */
using System.Collections.Generic;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ExtReport.DataAccess;

namespace RENVAREX.ExtReport.BusinessLogic
{
    /// <summary>
    /// Class-level ApiAttr registration; each public method below carries its own ApiAttr with the
    /// route key a caller uses to reach it.
    /// </summary>
    [ApiAttr("固定报表-查询款式和款式标签")]
    public class BLStyleLableInfosReport : BaseBusiness
    {
        #region 根据报表类型查询
        /// <summary>
        /// 此方法是直接查询
        /// 查询款式和款式标签
        /// </summary>
        [ApiAttr("report.define.stylelableinfos.register", "查询款式和款式标签")]
        public CloudDataEntity ReportRegister()
        {
            // The using block disposes the DbReport when the block exits, including on the return
            // inside it and when the query or serialization throws, so the connection never
            // outlives the request.
            using (DbReport db = self.GetDbReport())
            {
                // A new result object is made per call, so nothing set here leaks between
                // requests.
                CloudDataEntity result = new CloudDataEntity();
                // The data-access object is created per call and is handed the open db rather than
                // opening its own, so the query runs on the connection this using block owns.
                DAStyleLableInfosReport da = new DAStyleLableInfosReport();
                // The column list is built and serialized before the query runs and does not
                // depend on its result; it goes into MessageInfo while the rows go into Data, so a
                // client reads columns and rows from two separate properties. Nothing here checks
                // that each FieldName actually appears in the returned rows.
                result.MessageInfo = JsonHelper.ModelToJson(GetFields());
                // self.Params is passed through unchanged, so any filtering or validation of the
                // request happens inside GetRepotDT, not in this method; whatever it returns is
                // serialized as is, with no row or column trimming here.
                result.Data = JsonHelper.ModelToJson(da.GetRepotDT(db, self.Params));
                // Tag is set to the fixed value 88 on every call; StyleLabelReport leaves Tag at
                // its default, so the two endpoints can be told apart by this property.
                result.Tag = 88;
                // Returning from inside the using block still disposes db before control leaves
                // the method, and the result holds only JSON strings, not live database objects.
                return result;
            }

        }

        /// <summary>
        /// 查询的字段
        /// </summary>
        private List<DevGridViewColumns> GetFields()
        {
            // Entries are added in one fixed order and the list keeps that order; the only later
            // change is the optional removal of supplier_name, so inserting a column here shifts
            // the position of every column after it.
            List<DevGridViewColumns> Fields = new List<DevGridViewColumns>();
            // The array holds 62 column definitions, supplier_name being the 40th; after the
            // conditional removal below a caller receives either 62 or 61 entries.
            Fields.AddRange(new DevGridViewColumns[] { 
                new DevGridViewColumns()
                {
                    // Only id and num use SummaryItem.Rows; every other column uses
                    // SummaryItem.None. The id column is still sent, with Visible false, so it
                    // stays in the definition list without being shown.
                    FieldName = "id",
                    Caption = "id",
                    Visible = false, 
                    Width = 40,
                    SummaryItem = SummaryItem.Rows
                }, 
                new DevGridViewColumns()
                {
                    FieldName = "num",
                    Caption = "序号",
                    Visible = true,
                    Width = 40,
                    SummaryItem = SummaryItem.Rows
                }, 
                new DevGridViewColumns()
                {
                    FieldName = "styleid",
                    Caption = "款式编号",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                },  
                new DevGridViewColumns()
                {
                    FieldName = "s_name",
                    Caption = "款式名称",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                }, 
                new DevGridViewColumns()
                {
                    FieldName = "brand_name",
                    Caption = "品牌名称",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.None
                }, 
                new DevGridViewColumns()
                {
                    FieldName = "st_year",
                    Caption = "款式年份",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_month",
                    Caption = "款式季节",
                    Visible = true,
                    Width = 60,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_dl",
                    Caption = "款式大类",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_xl",
                    Caption = "款式小类",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_cloth",
                    Caption = "款式布种",
                    Visible = true,
                    Width = 60,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_xz",
                    Caption = "款式科目",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_type",
                    Caption = "款式种类",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_sex",
                    Caption = "款式性别",
                    Visible = true,
                    Width = 60,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_pitch",
                    Caption = "款式定位",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_patern",
                    Caption = "款式风格",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_bd",
                    Caption = "款式波段",
                    Visible = true,
                    Width = 60,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_selltype",
                    Caption = "销售类型",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_form",
                    Caption = "打板师傅",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_stylist",
                    Caption = "设计师",
                    Visible = true,
                    Width = 60,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_price",
                    Caption = "价格带",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "x_price",
                    Caption = "零售价",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "j_cost",
                    Caption = "实际成本",
                    Visible = true,
                    Width = 60,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "h_cost",
                    Caption = "计划成本",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "unit",
                    Caption = "计量单位",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "comment",
                    Caption = "描述",
                    Visible = true,
                    Width = 60,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_material",
                    Caption = "面料",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_template",
                    Caption = "版型",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_element",
                    Caption = "领型",
                    Visible = true,
                    Width = 60,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_colour",
                    Caption = "元素",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_clothlen",
                    Caption = "衣长",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_outside",
                    Caption = "袖长",
                    Visible = true,
                    Width = 60,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_thickness",
                    Caption = "厚度",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_buyer",
                    Caption = "买手",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_dh_month",
                    Caption = "订货季度",
                    Visible = true,
                    Width = 60,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_dh_type",
                    Caption = "订货类型",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_dh_date",
                    Caption = "上货日期",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_attribute",
                    Caption = "款式属性",
                    Visible = true,
                    Width = 60,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_color_system",
                    Caption = "款式色系",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_color_block",
                    Caption = "款式色块",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "supplier_name",
                    Caption = "款式供应商",
                    Visible = true,
                    Width = 60,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_ages",
                    Caption = "年龄段",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_mbtype",
                    Caption = "目标类别",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_sell_label",
                    Caption = "卖点说明",
                    Visible = true,
                    Width = 100,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "colorid",
                    Caption = "颜色编码",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "colorname",
                    Caption = "颜色名称",
                    Visible = true,
                    Width = 100,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "sizeid",
                    Caption = "尺码编码",
                    Visible = true,
                    Width = 100,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "count_color",
                    Caption = "颜色数量",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "count_size",
                    Caption = "尺码数量",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "sizegroup_code",
                    Caption = "尺码组编号",
                    Visible = true,
                    Width = 80,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "sizegroup_name",
                    Caption = "尺码组名称",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "sizegroup",
                    Caption = "尺码组",
                    Visible = true,
                    Width = 120,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "size_contain",
                    Caption = "是否包含尺码",
                    Visible = true,
                    Width = 80,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "image_contain",
                    Caption = "图片是否存在",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "cr_name",
                    Caption = "创建人",
                    Visible = true,
                    Width = 60,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "cr_date",
                    Caption = "创建时间",
                    Visible = true,
                    Width = 80,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "update_name",
                    Caption = "最后修改人",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "update_date",
                    Caption = "最后修改时间",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "style_label",
                    Caption = "款式说明",
                    Visible = true,
                    Width = 100,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_produces",
                    Caption = "产地",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "helpid",
                    Caption = "款式助记码",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_weight",
                    Caption = "克重",
                    Visible = true,
                    Width = 80,
                     SummaryItem = SummaryItem.None
                },
                new DevGridViewColumns()
                {
                    FieldName = "st_wl",
                    Caption = "是否为物料",
                    Visible = true,
                    Width = 80,
                    SummaryItem = SummaryItem.None
                }

             });
            // Both conditions must hold for the supplier column to be dropped: the caller must be
            // an ExternalUser and the parameter below must read true. Any other user type always
            // receives the full 62 columns, and an external user with the parameter false also
            // keeps supplier_name.
            if (base.self.UserType == EnumUserType.ExternalUser)//系統供应商
            {
                // The parameter is read as a boolean from SystemParams under its key, and because
                // of the nesting it is only read for external users.
                if (self.SystemParams.GetBoolean("P1002023"))
                {
                    // Find returns the first entry whose FieldName is exactly supplier_name, or
                    // null if none matches, in which case Remove simply returns false. Renaming
                    // that column above without updating this string would therefore make the
                    // removal silently stop. Only the column definition is removed; the rows from
                    // GetRepotDT are not touched, so any supplier_name value they carry is still
                    // serialized into Data.
                    Fields.Remove(Fields.Find(j=>j.FieldName=="supplier_name"));
                }
            }
            
            // The list is created anew on each call, so removing supplier_name for one external
            // user never affects the columns another request receives.
            return Fields;
        }
        #endregion

        #region 报表二：款式标签
        /// <summary>
        /// 款式标签
        /// </summary>
        [ApiAttr("report.define.stylelablesinfos.register", "查询款式和款式标签")]
        public CloudDataEntity StyleLabelReport()
        {
            // As in ReportRegister, the using block guarantees the DbReport is disposed on every
            // exit path, including exceptions from the query or from serialization.
            using (DbReport db = self.GetDbReport())
            {
                // Only Data is filled on this result; MessageInfo and Tag keep their defaults,
                // unlike ReportRegister, which puts the columns in MessageInfo and sets Tag.
                CloudDataEntity result = new CloudDataEntity();
                // The DbObject bundles columns and rows under the keys fields and data so that
                // both travel in one JSON value; a client of this endpoint reads both from Data
                // rather than from two properties.
                DbObject jo = new DbObject();
                // A separate data-access instance is created here too, and it works only on the db
                // opened by this using block.
                DAStyleLableInfosReport da = new DAStyleLableInfosReport();
                // The column list is added first and built before the query runs; the key name
                // fields is what a consumer of the serialized object looks up.
                jo.Add("fields", GetStyleLabelFields());
                // GetStyleLabelRepot receives self.Params unchanged, so all request filtering
                // lives in the data-access layer; its result is stored under the key data as
                // returned.
                jo.Add("data", da.GetStyleLabelRepot(db, self.Params));
                // The whole DbObject is serialized in one call, so the fields and data entries end
                // up side by side in a single JSON value in Data.
                result.Data = JsonHelper.ModelToJson(jo);
                // Returning inside the using block still disposes db before the method exits.
                return result;
            }

        }

        /// <summary>
        /// 查询的字段
        /// </summary>
        private List<DevGridViewColumns> GetStyleLabelFields()
        {
            // This list has exactly two columns, fieldlabel and content, each visible, 90 wide,
            // captioned with its own field name and with no summary; unlike GetFields, it has no
            // user-type or parameter check, so every caller gets the same two columns.
            List<DevGridViewColumns> Fields = new List<DevGridViewColumns>();
            // Entry order here fixes the order of the two columns in the fields entry, fieldlabel
            // before content.
            Fields.AddRange(new DevGridViewColumns[] { 
                new DevGridViewColumns()
                {
                    // The caption repeats the field name verbatim, so whatever displays this grid
                    // shows fieldlabel as the header text.
                    FieldName = "fieldlabel",
                    Caption = "fieldlabel",
                    Visible = true, 
                    Width = 90,
                    SummaryItem = SummaryItem.None
                }, 
                new DevGridViewColumns()
                {
                    FieldName = "content",
                    Caption = "content",
                    Visible = true,
                    Width = 90,
                    SummaryItem = SummaryItem.None
                }
            });
            // As with GetFields, a fresh list is returned per call, so nothing a caller does to it
            // reaches other requests.
            return Fields;
        }
        #endregion

    }


}
