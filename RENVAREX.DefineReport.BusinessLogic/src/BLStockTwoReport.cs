/*
 * Registers a two-dimensional stock query report and answers its queries. GetReport publishes the
 * report definition, its filters and the name of the data method, Query. Query has the data access
 * layer build a result table from the end date, style code and depot. It then builds the column
 * list: fixed style and colour columns, optional style attribute columns, and one summed column
 * per size name fetched through GetStockSizeType with the same filters. Size columns missing from
 * the table's first row are dropped, and the caller gets a select over the table, the columns as
 * JSON and the key field name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;


namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 库存查询(二维)
    /// </summary>
    [ApiAttr("库存查询(二维)")]
    public class BLStockTwoReport : BaseBusiness
    {
        /// <summary>
        /// 注册报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.stocktwo.get", "注册库存查询(二维)报表")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity data = new CloudDataEntity();
            DefineReportRegister define = new DefineReportRegister();
            define.report_type = EnumDefineReport.Stock;
            define.AddPower(EnumDefinePower.Power4);

            // Filter keys declared here are read back by name in Query, GetStockSizeType and
            // get_report_fields; get_report_fields treats filter_attr as on only when its value is
            // the string "True".
            define.AddFilter(
                new DefineReportParam(EnumDefineParam.Radio, "filter_zdrq", "指定日期", "默认", false),
                new DefineReportParam(EnumDefineParam.Date, "filter_enddate", "指定日期库存", "查询条件", DateTime.Now),
                new DefineReportParam(EnumDefineParam.String, "filter_code", "款式编号", "查询条件", ""),
                new DefineReportParam(EnumDefineParam.Radio, "filter_kcnums", "库存为零不显示", "默认", true),
                new DefineReportParam(EnumDefineParam.Radio, "filter_attr", "显示款式属性", "默认", false),
                new DefineReportParam(EnumDefineParam.Radio, "filter_less", "显示库存小于零的款式明细", "默认", false),
                new DefineReportParam(EnumDefineParam.Radio, "filter_zt", "包含在途", "默认", false)
                );
            // Names the method the report engine calls for data, matching the Query method below.
            define.report_query = "Query";

            data.Data = JsonHelper.ModelToJson(define);
            return data;
        }

        private List<CloudFieldEntity> get_report_fields()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // With attributes shown the list starts with 20 fixed columns, otherwise with 10.
            if (self.Params.Get("filter_attr").Value == "True")
            {
                fields.AddRange(new CloudFieldEntity[]{ 
                    new CloudFieldEntity(100001, "xuhao", "序号", 50),
				    new CloudFieldEntity(100002, "styleid", "款式编号", 100),
                    new CloudFieldEntity(100003, "s_name", "款式名称", 80),
                    new CloudFieldEntity(100004, "st_patern", "款式风格", 80),
                    new CloudFieldEntity(100005, "colorid", "颜色编码", 60),
                    new CloudFieldEntity(100006, "colorname", "颜色名称", 60),
                    new CloudFieldEntity(100007, "nums", "数量", 50, "", "SUM"),
                    new CloudFieldEntity(100008, "j_price", "原价", 50),
                    new CloudFieldEntity(100009, "x_price", "现价", 50),
                    new CloudFieldEntity(100010, "jpsums", "原价金额", 80, "", "SUM"),
                    new CloudFieldEntity(100011, "s_money", "现价金额", 80, "", "SUM"),
                    new CloudFieldEntity(100012, "st_sex", "款式性别", 100),
                    new CloudFieldEntity(100013, "st_pitch", "款式定位", 100),
                    new CloudFieldEntity(100014, "st_patern", "款式风格", 100),
                    new CloudFieldEntity(100015, "suppliername", "款式供应商", 100),
                    new CloudFieldEntity(100016, "st_year", "款式年份", 100),
                    new CloudFieldEntity(100017, "st_month", "款式季节", 100),
                    new CloudFieldEntity(100018, "st_dl", "款式大类", 100), 
                    new CloudFieldEntity(100019, "st_xl", "款式小类", 100),
                    new CloudFieldEntity(100020, "st_type", "款式种类", 100)
                });
            }
            else
            {
                fields.AddRange(new CloudFieldEntity[]{ 
                    new CloudFieldEntity(100001, "xuhao", "序号", 50),
				    new CloudFieldEntity(100002, "styleid", "款式编号", 100),
                    new CloudFieldEntity(100003, "s_name", "款式名称", 80),
                    new CloudFieldEntity(100004, "colorid", "颜色编码", 60),
                    new CloudFieldEntity(100005, "colorname", "颜色名称", 60),
                    new CloudFieldEntity(100006, "nums", "数量", 50, "", "SUM"),
                    new CloudFieldEntity(100007, "j_price", "原价", 50),
                    new CloudFieldEntity(100008, "x_price", "现价", 50),
                    new CloudFieldEntity(100019, "jpsums", "原价金额", 80, "", "SUM"),
                    new CloudFieldEntity(100010, "s_money", "现价金额", 80, "", "SUM")
                });
            }
            // For supplier (GYS) users with system parameter P1002023 on, column 100015 is
            // removed; in the ten-column list it is absent, Find returns null and
            // List.Remove(null) just returns false.
            if (self.Params.UserType == EnumUserType.GYS)
            {
                if (self.SystemParams.GetBoolean("P1002023"))
                {
                    fields.Remove(fields.Find(j => j.FieldId == 100015));
                }
            }
            // Size columns are appended after the fixed ones, one per size name in the order
            // returned.
            DbArray stSizeArr = GetStockSizeType();
            int i = 0;
            foreach(DbObject item in stSizeArr)
            {
                // The counter starts at 1, so ids run 100101, 100102 and so on; Query treats any
                // id from 100100 up as a size column.
                i++;
                fields.AddRange(new CloudFieldEntity[]{ 
                    new CloudFieldEntity(100100+i, item.GetString("sizename"), item.GetString("sizename"), 50, "", "SUM")
                });
            }
            return fields;
        }

        public DbArray get_filter_dtype()
        {
            DbArray array = new DbArray();
            
            return array;
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            CloudDataEntity data = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DAStockTwoReport data_access = new DAStockTwoReport();
                string date = self.Get("filter_enddate").Value;
                string code = self.Get("filter_code").Value;
                string dwid = self.Depot_Id;
                string tableName = data_access.GetStockTwo(db, dwid, date, code, self.Params);
                List<CloudFieldEntity> fields = get_report_fields();
                // Only the first row is read, to learn which columns the generated table really
                // has; when the table is empty the result is null.
                DbObject firstRecord = db.Single("SELECT TOP 1 * FROM " + tableName);
                // Walks backwards so RemoveAt does not shift entries still to visit, and stops
                // before index 0 so xuhao is never checked. Example: 10 fixed columns and sizes
                // 100101 to 100103, with the first row lacking the second size, leaves 12 columns
                // with only 100102 removed.
                for (int i = fields.Count - 1; i > 0; i--)//i > 0屏蔽序号
                {
                    string fieldName = fields[i].FieldName;
                    if (fieldName == null)
                    {
                        fields.RemoveAt(i);
                        continue;
                    }
                    // Fixed columns are kept even when missing from the row; with an empty table
                    // every size column is removed.
                    if (firstRecord == null || !firstRecord.Keys.Contains(fieldName))
                    {
                        if (fields[i].FieldId >= 100100)
                            fields.RemoveAt(i);
                    }
                }
                // Data carries SQL text rather than rows, MessageInfo the column definitions and
                // Value the key column.
                data.Data = "select * from " + tableName;
                data.MessageInfo = JsonHelper.ModelToJson(fields);
                data.Value = "xuhao";

            }
            return data;
        }

        /// <summary>
        /// 显示明细尺码
        /// </summary>
        /// <returns></returns>
        private DbArray GetStockSizeType()
        {
            // Opens its own report connection, separate from the one Query still holds while
            // get_report_fields runs.
            using (DbReport db = self.GetDbReport())
            {
                DAStockTwoReport data_access = new DAStockTwoReport();
                string date = self.Get("filter_enddate").Value;
                string code = self.Get("filter_code").Value;
                string dwid = self.Depot_Id;
                return data_access.GetStockSizeType(db, self.Params,dwid,date,code);
            }
        }
    }
}
