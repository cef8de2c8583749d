/*
 * Exposes a fixed-type retail sales and inventory report through ApiAttr methods, each reading
 * request values from this.self and returning a CloudDataEntity. GetReport describes the report:
 * its powers, its filters with their defaults, and the name of the method that runs it, Query.
 * Query uses the filter_dtype value to choose a column list and a data-access table, and returns
 * both the column metadata and a SQL select text. QueryData and the numbered QueryData methods,
 * plus QueryDataCube, take a table name and a day count and pass them to DARetailInventory. Every
 * query method opens its own DbReport in a using block, and serializes results before that block
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 仓店销售和库存查询
    /// </summary>
    public class BLRetailInventory : BaseBusiness
    {

        /// <summary>
        /// 报表查询
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.fixedtype.retailinventory.get", "查询仓店销售和库存")]
        public CloudDataEntity GetReport()
        {
            // Data carries the serialized registration, not report rows, so this call needs no
            // DbReport.
            CloudDataEntity entity = new CloudDataEntity();
            DefineReportRegister reg = new DefineReportRegister();
            reg.report_type = EnumDefineReport.FixedType;//固定模式
            // Only the query and export powers are added to this registration.
            reg.AddPower(EnumDefinePower.Query);
            reg.AddPower(EnumDefinePower.Export);
            // Filter defaults are computed at call time. The begin date formats the current time
            // with the literal day "01", so any day in a month yields the first day of that same
            // month. The end date is the current time, filter_dtype defaults to the style-color
            // option, and filter_zt (include in transit) defaults to true. The filter_dtype
            // default must equal one of the get_filter_dtype values and the strings Query compares
            // against, or neither branch in Query runs.
            reg.AddFilter(new[] {
                new DefineReportParam(EnumDefineParam.Text, "filter_begdate", "开始日期", "查询条件", System.DateTime.Now.ToString("yyyy-MM-01")),
                new DefineReportParam(EnumDefineParam.Text, "filter_enddate", "结束日期", "查询条件", System.DateTime.Now),
                new DefineReportParam(EnumDefineParam.SComb, "filter_dtype", "汇总方式", "查询条件", "按款色数据源", this.get_filter_dtype()),
                new DefineReportParam(EnumDefineParam.Bool, "filter_zt", "包括在途", "查询条件", true)
            });
            // The string equals the name of the Query method below, so the two must stay the same
            // if either is renamed.
            reg.report_query = "Query";
            // Only Data is filled here; MessageInfo, Value and Tag keep their defaults.
            entity.Data = JsonHelper.ModelToJson(reg);
            return entity;
        }

        /// <summary>
        /// Column list for the style-color mode, which Query sends in MessageInfo when filter_dtype
        /// is the style-color option. The first entry, xhao, is the row-number column whose name
        /// Query also places in entity.Value. Descriptive channel, depot and style columns come
        /// first, then the sales and stock measures that carry "SUM". Field ids are not contiguous:
        /// 100002, 100023, 100028 and 100032 do not appear.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields3()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // Array order is the column order. Only xhao passes the extra constructor arguments;
            // every other field uses the shorter overloads.
            fields.AddRange(new[] {
                new CloudFieldEntity(100001, "xhao", "序号", 30, "", "", true, false, 0),
                new CloudFieldEntity(100003, "merchant_s_name", "渠道名称", 90),
                new CloudFieldEntity(100004, "st_district", "仓店区域", 90),
                new CloudFieldEntity(100005, "depotid", "仓店编号", 80),
                new CloudFieldEntity(100006, "depot_s_name", "仓店名称", 80),
                new CloudFieldEntity(100007, "styleid", "款式编码", 80),
                new CloudFieldEntity(100008, "colorid", "颜色编号", 80),
                new CloudFieldEntity(100009, "colorname", "颜色名称", 80),
                new CloudFieldEntity(100010, "style_s_name", "款式名称", 80),
                new CloudFieldEntity(100011, "st_year", "款式年份", 80),
                new CloudFieldEntity(100012, "st_month", "款式季节", 80),
                new CloudFieldEntity(100013, "st_type", "款式种类", 80),

                new CloudFieldEntity(100014, "st_pitch", "款式定位", 80),
                new CloudFieldEntity(100015, "st_sex", "款式性别", 80),
                new CloudFieldEntity(100016, "st_xl", "款式小类", 80),
                new CloudFieldEntity(100017, "st_patern", "款式风格", 80),
                new CloudFieldEntity(100018, "st_selltype", "款式销售类型", 80),
                new CloudFieldEntity(100019, "st_xz", "款式科目", 80),
                new CloudFieldEntity(100020, "st_dl", "款式大类", 80),
                new CloudFieldEntity(100021, "supplier_s_name", "款式供应商名称", 90),
                new CloudFieldEntity(100022, "x_price", "吊牌价", 80),
                new CloudFieldEntity(100024, "h_cost", "进货价", 80),
                new CloudFieldEntity(100025, "retail_nums", "销售数量", 80, "", "SUM"),
                new CloudFieldEntity(100026, "retail_xpnums", "销售吊牌额", 80, "", "SUM"),
                new CloudFieldEntity(100027, "retail_spnums", "销售额", 80, "", "SUM"),
                new CloudFieldEntity(100029, "retail_hcnums", "销售成本", 80, "", "SUM"),

                new CloudFieldEntity(100030, "kc_nums", "库存数", 80, "", "SUM"),
                new CloudFieldEntity(100031, "kc_xpnums", "库存吊牌额", 80, "", "SUM"),
                new CloudFieldEntity(100033, "kc_hcnums", "库存成本额", 80, "", "SUM"),

            });
            return fields;
        }
        /// <summary>
        /// Column list for the SKU mode, which Query sends when filter_dtype is the SKU option.
        /// Compared with the style-color list, it adds merchant id, store level, item number, size,
        /// price band, purchase and return counts, and actual-selling price, amount and discount.
        /// It also splits cost into actual (j_cost, jc) and planned (h_cost, hc) amounts. The added
        /// fields take ids 100051 to 100058, so ids do not follow display order. Some ids shared
        /// with the style-color list name different fields here; for example, 100003 is merchantid
        /// here but merchant_s_name there.
        /// </summary>
        private List<CloudFieldEntity> get_report_fields2()
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // xhao keeps the same name and arguments as in the style-color list, because Query
            // sets entity.Value to "xhao" in either mode.
            fields.AddRange(new[] {
                new CloudFieldEntity(100001, "xhao", "序号", 30, "", "", true, false, 0),
                new CloudFieldEntity(100003, "merchantid", "一级结算方编号", 90),
                new CloudFieldEntity(100004, "merchant_s_name", "一级结算方名称", 90),
                new CloudFieldEntity(100005, "depotid", "仓店编号", 80),
                new CloudFieldEntity(100006, "depot_s_name", "仓店名称", 80),
                new CloudFieldEntity(100051, "st_level", "店铺等级", 80),
                new CloudFieldEntity(100052, "clothingid", "货号", 80),
                new CloudFieldEntity(100007, "styleid", "款式编码", 80),
                new CloudFieldEntity(100008, "colorid", "颜色编码", 80),
                new CloudFieldEntity(100009, "colorname", "颜色名称", 80),
                new CloudFieldEntity(100010, "sizeid", "尺码编号", 80),
                new CloudFieldEntity(100011, "style_s_name", "款式名称", 80),
                new CloudFieldEntity(100012, "st_year", "款式年份", 80),
                new CloudFieldEntity(100013, "st_month", "款式季节", 80),
                new CloudFieldEntity(100014, "st_type", "款式种类", 80),

                new CloudFieldEntity(100015, "st_pitch", "款式定位", 80),
                new CloudFieldEntity(100016, "st_sex", "款式性别", 80),
                new CloudFieldEntity(100017, "st_xl", "款式小类", 80),
                new CloudFieldEntity(100053, "st_price", "价格带", 80),
                new CloudFieldEntity(100018, "st_patern", "款式风格", 80),
                new CloudFieldEntity(100019, "st_selltype", "款式销售类型", 80),
                new CloudFieldEntity(100020, "st_xz", "款式科目", 80),
                new CloudFieldEntity(100021, "st_dl", "款式大类", 80),
                new CloudFieldEntity(100022, "supplier_s_name", "款式供应商", 80),
                new CloudFieldEntity(100023, "x_price", "款式现价", 80),
                new CloudFieldEntity(100024, "j_cost", "款式实际成本", 80),
                new CloudFieldEntity(100025, "h_cost", "款式计划成本", 80),
                new CloudFieldEntity(100054, "jh_nums", "进货数量", 80, "", "SUM"),
                new CloudFieldEntity(100055, "th_nums", "退货数量", 80, "", "SUM"),
                new CloudFieldEntity(100026, "retail_nums", "销售数量", 80, "", "SUM"),
                new CloudFieldEntity(100056, "fcalcprice", "实销价", 80, "", "SUM"),
                new CloudFieldEntity(100057, "sxnums", "实销金额", 80, "", "SUM"),
                new CloudFieldEntity(100058, "discount", "平均折扣", 80, "", "SUM"),
                new CloudFieldEntity(100027, "retail_xpnums", "销售单据现价金额", 80, "", "SUM"),
                new CloudFieldEntity(100028, "retail_spnums", "销售单据结算价金额", 80, "", "SUM"),
                new CloudFieldEntity(100029, "retail_jcnums", "销售款式实际成本金额", 80, "", "SUM"),
                new CloudFieldEntity(100030, "retail_hcnums", "销售款式计划成本金额", 80, "", "SUM"),

                new CloudFieldEntity(100031, "kc_nums", "库存数量", 80, "", "SUM"),
                new CloudFieldEntity(100032, "kc_xpnums", "库存款式现价金额", 80, "", "SUM"),
                new CloudFieldEntity(100033, "kc_jcnums", "库存款式实际成本金额", 80, "", "SUM"),
                new CloudFieldEntity(100034, "kc_hcnums", "库存款式计划成本金额", 80, "", "SUM"),

            });
            return fields;
        }



        /// <summary>
        /// 获取汇总方式
        /// </summary>
        /// <returns></returns>
        public DbArray get_filter_dtype()
        {
            // The two option strings are compared verbatim in Query and QueryData. Any edit here
            // must be repeated there and in the GetReport default.
            DbArray array = new DbArray();
            array.Add(new DbObject("value", "按款色数据源"));
            array.Add(new DbObject("value", "按SKU查询销售和库存"));
            return array;
        }

        /// <summary>
        /// 报表查询
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            // Returns column metadata in MessageInfo and a SQL select text in Data; no rows are
            // read in this method.
            CloudDataEntity entity = new CloudDataEntity();

            // The DbReport is passed to the data-access calls and disposed when the block ends,
            // after Data has been built.
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                // The mode comes from the filter params. This check and the next one are separate
                // ifs, but the two strings differ, so at most one runs. If the value matches
                // neither option, MessageInfo and Data stay unset and only Value is filled.
                if (this.self.Get("filter_dtype").Value == "按款色数据源")
                {
                    entity.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields3());
                    // GetStyleInfo3 receives the report and all filter params. Its returned text
                    // is appended after "select * from ", so it stands as the source of that
                    // select.
                    entity.Data = "select * from " + da_report.GetStyleInfo3(report, this.self.Params);
                }
                if (this.self.Get("filter_dtype").Value == "按SKU查询销售和库存")
                {
                    entity.MessageInfo = JsonHelper.ModelToJson(this.get_report_fields2());
                    // Same shape as the style-color branch, but with the SKU column list and the
                    // text from GetStyleInfo5.
                    entity.Data = "select * from " + da_report.GetStyleInfo5(report, this.self.Params);
                }
                // Set whichever branch ran, and names the row-number column present in both field
                // lists.
                entity.Value = "xhao";
            }

            return entity;
        }

        /// <summary>
        /// 基础查询数据源
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.ds.get", "查询仓店销售和库存数据源和表名")]
        public CloudDataEntity QueryData()
        {
            // Unlike Query, this method handles only the style-color mode. With the SKU option,
            // the entity comes back with its defaults, and Success is not set.
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                if (this.self.Get("filter_dtype").Value == "按款色数据源")
                {
                    // Success is set only here among the query methods in this class; the others
                    // leave it at its default.
                    entity.Success = true;
                    // Every query method in this class sets Tag to this same value.
                    entity.Tag = 88;
                    // MessageInfo holds the text from GetStyleInfo, and the next line passes that
                    // same text to GetDataSource. The order matters: building Data first would
                    // pass MessageInfo before it is set.
                    entity.MessageInfo = da_report.GetStyleInfo(report, this.self.Params);
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource(report, entity.MessageInfo));
                }
            }
            return entity;
        }


        #region 查询数据
        /// <summary>
        /// 查询分公司数据汇总
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.ds1.get", "查询仓店销售和库存-分公司")]
        public CloudDataEntity QueryData1()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                // Unlike Query, the table name and day count come from the request object, not
                // from the filter params. Both are passed through unchanged to the data-access
                // call.
                string tablename = this.self.GetDbObject.GetString("tablename");
                int days = this.self.GetDbObject.GetInt32("days");
                entity.Tag = 88;
                // This branch-free call always uses GetDataSource1; no asdepot value is read here.
                entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource1(report, tablename, days));
            }
            return entity;
        }

        /// <summary>
        /// 查询品类汇总数据
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.ds2.get", "查询仓店销售和库存-品类")]
        public CloudDataEntity QueryData2()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {


                DARetailInventory da_report = new DARetailInventory();
                string tablename = this.self.GetDbObject.GetString("tablename");
                int days = this.self.GetDbObject.GetInt32("days");
                // An asdepot of 1 selects the ext variant. Any other value, such as 0 or 2,
                // selects GetDataSource2.
                int asdepot = this.self.GetDbObject.GetInt32("asdepot");

                entity.Tag = 88;
                if (asdepot == 1)//仓库
                {
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource2ext(report, tablename, days));
                }
                else
                {
                    // Both branches take the same three arguments and differ only in the
                    // data-access method called.
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource2(report, tablename, days));
                }
            }
            return entity;
        }


        /// <summary>
        /// 查询专柜数据汇总
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.ds3.get", "查询仓店销售和库存-专柜")]
        public CloudDataEntity QueryData3()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                string tablename = this.self.GetDbObject.GetString("tablename");
                int days = this.self.GetDbObject.GetInt32("days");
                // Follows the QueryData2 split: asdepot 1 calls GetDataSource3ext, and any other
                // value calls GetDataSource3.
                int asdepot = this.self.GetDbObject.GetInt32("asdepot");

                entity.Tag = 88;
                if (asdepot == 1)//仓库
                {
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource3ext(report, tablename, days));
                }
                else
                {
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource3(report, tablename, days));
                }
            }
            return entity;
        }

        /// <summary>
        /// 拖放报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.dscube.get", "查询仓店销售和库存")]
        public CloudDataEntity QueryDataCube()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                string tablename = this.self.GetDbObject.GetString("tablename");
                int days = this.self.GetDbObject.GetInt32("days");
                int asdepot = this.self.GetDbObject.GetInt32("asdepot");
                // type chooses the grouping keys below. tablename and days are passed to
                // QueryByCube unchanged.
                int type = this.self.GetDbObject.GetInt32("type");
                entity.Tag = 88;

                //类型
                //1、品类
                //2、专柜
                //3、种类+定位
                //4、种类+季节+定位
                //5、种类+小类
                //6、种类+性别+小类
                //7、专柜+品类+季节
                //8、专柜+种类+定位
                //9、种类+年份+渠道
                //10、种类+年份+渠道+专柜
                //11、种类+季节+渠道
                //12、专柜+种类+季节+渠道
                //13、种类+季节+定位+小类
                //14、专柜+种类+季节+定位+小类
                //15、种类+季节+小类+吊牌价
                //16、专柜+种类+季节+小类+吊牌价
                //17、专柜+种类+季节+性别+小类
                //18、渠道
                //19、专柜+渠道
                //20、种类+款+颜色
                //21、种类+供应商+小类

                List<string> keys = new List<string>();
                // Each type maps to an ordered list of column names for QueryByCube. For example,
                // type 7 gives depot_s_name, st_type and st_month, in that order. The lists in
                // code decide the grouping where they differ from the numbered comment above: type
                // 2 also groups by st_type, and type 11 puts merchant_s_name before st_month. A
                // type outside 1 to 21, including 0, leaves keys as the empty list created above.
                if (type == 1)
                {
                    keys = new List<string>() { "st_type" };
                }
                else if (type == 2)
                {
                    // The depot name comes before the category here, the same order used by types
                    // 7, 8, 14, 16 and 17.
                    keys = new List<string>() { "depot_s_name", "st_type" };
                }
                else if (type == 3)
                {
                    keys = new List<string>() { "st_type", "st_pitch" };
                }
                else if (type == 4)
                {
                    keys = new List<string>() { "st_type", "st_month", "st_pitch" };
                }
                else if (type == 5)
                {
                    keys = new List<string>() { "st_type", "st_xl" };
                }
                else if (type == 6)
                {
                    keys = new List<string>() { "st_type", "st_sex", "st_xl" };
                }
                else if (type == 7)
                {
                    keys = new List<string>() { "depot_s_name", "st_type", "st_month" };
                }
                else if (type == 8)
                {
                    keys = new List<string>() { "depot_s_name", "st_type", "st_pitch" };
                }
                else if (type == 9)
                {
                    // Types 9 and 10 share their first three keys; type 10 only appends
                    // depot_s_name.
                    keys = new List<string>() { "st_type", "st_year", "merchant_s_name" };
                }
                else if (type == 10)
                {
                    keys = new List<string>() { "st_type", "st_year", "merchant_s_name", "depot_s_name" };
                }
                else if (type == 11)
                {
                    keys = new List<string>() { "st_type", "merchant_s_name", "st_month" };
                }
                else if (type == 12)
                {
                    // Type 12 is the only list that starts with the channel name followed by the
                    // depot name and two more keys.
                    keys = new List<string>() { "merchant_s_name", "depot_s_name", "st_type", "st_month" };
                }
                else if (type == 13)
                {
                    keys = new List<string>() { "st_type", "st_month", "st_pitch", "st_xl" };
                }
                else if (type == 14)
                {
                    keys = new List<string>() { "depot_s_name", "st_type", "st_month", "st_pitch", "st_xl" };
                }
                else if (type == 15)
                {
                    // Types 15 and 16 group by the tag price x_price, so each distinct price
                    // becomes its own group.
                    keys = new List<string>() { "st_type", "st_month", "st_xl", "x_price" };
                }
                else if (type == 16)
                {
                    keys = new List<string>() { "depot_s_name", "st_type", "st_month", "st_xl", "x_price" };
                }
                else if (type == 17)
                {
                    keys = new List<string>() { "depot_s_name", "st_type", "st_month", "st_sex", "st_xl" };
                }
                else if (type == 18)
                {
                    keys = new List<string>() { "merchant_s_name" };
                }
                else if (type == 19)
                {
                    keys = new List<string>() { "merchant_s_name", "depot_s_name" };
                }
                else if (type == 20)
                {
                    // Type 20 passes "a.sku" with its alias prefix, while every other key is a
                    // bare column name.
                    keys = new List<string>() { "st_type", "a.sku" };
                }
                else if (type == 21)
                {
                    keys = new List<string>() { "st_type", "supplier_s_name", "st_xl" };
                }

                // keys, tablename and days go to QueryByCube in one call. Serialization happens
                // inside the using block, while the DbReport is still open.
                entity.Data = JsonHelper.ModelToJson(da_report.QueryByCube(report, tablename, days, keys));
            }
            return entity;
        }

        /// <summary>
        /// 查询种类季节定位
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.ds3_1.get", "查询仓店销售和库存-种类季节定位")]
        public CloudDataEntity QueryData3_1()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                string tablename = this.self.GetDbObject.GetString("tablename");
                int days = this.self.GetDbObject.GetInt32("days");
                int asdepot = this.self.GetDbObject.GetInt32("asdepot");

                entity.Tag = 88;
                // This call goes to GetDataSource3ext_1 with no asdepot branch, unlike QueryData3.
                entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource3ext_1(report, tablename, days));

            }
            return entity;
        }

        /// <summary>
        /// 查询种类小类
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.ds3_2.get", "查询仓店销售和库存-种类小类")]
        public CloudDataEntity QueryData3_2()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                string tablename = this.self.GetDbObject.GetString("tablename");
                int days = this.self.GetDbObject.GetInt32("days");
                int asdepot = this.self.GetDbObject.GetInt32("asdepot");

                entity.Tag = 88;
                // As in QueryData3_1, the ext_2 variant is called whatever asdepot holds.
                entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource3ext_2(report, tablename, days));
            }
            return entity;
        }


        /// <summary>
        /// 查询种类性别小类
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.ds3_3.get", "查询仓店销售和库存-种类性别小类")]
        public CloudDataEntity QueryData3_3()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                string tablename = this.self.GetDbObject.GetString("tablename");
                int days = this.self.GetDbObject.GetInt32("days");
                int asdepot = this.self.GetDbObject.GetInt32("asdepot");

                entity.Tag = 88;
                // The ext_3 variant is called for every request, with the same three arguments as
                // its siblings.
                entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource3ext_3(report, tablename, days));
            }
            return entity;
        }


        /// <summary>
        /// 查询店铺种类季节
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.ds3_4.get", "查询仓店销售和库存-店铺种类季节")]
        public CloudDataEntity QueryData3_4()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                string tablename = this.self.GetDbObject.GetString("tablename");
                int days = this.self.GetDbObject.GetInt32("days");
                int asdepot = this.self.GetDbObject.GetInt32("asdepot");

                entity.Tag = 88;
                // The ext_4 variant is called for every request; asdepot does not change the path.
                entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource3ext_4(report, tablename, days));
            }
            return entity;
        }

        /// <summary>
        /// 查询年份数据汇总
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.ds4.get", "查询仓店销售和库存-年份")]
        public CloudDataEntity QueryData4()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                string tablename = this.self.GetDbObject.GetString("tablename");
                int days = this.self.GetDbObject.GetInt32("days");
                int asdepot = this.self.GetDbObject.GetInt32("asdepot");

                entity.Tag = 88;
                // An asdepot of 1 calls GetDataSource4ext; 0 or any other value calls
                // GetDataSource4.
                if (asdepot == 1)//仓库
                {
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource4ext(report, tablename, days));
                }
                else
                {
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource4(report, tablename, days));
                }
            }
            return entity;
        }

        /// <summary>
        /// 查询季节数据汇总
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.ds5.get", "查询仓店销售和库存-季节")]
        public CloudDataEntity QueryData5()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                string tablename = this.self.GetDbObject.GetString("tablename");
                int days = this.self.GetDbObject.GetInt32("days");
                int asdepot = this.self.GetDbObject.GetInt32("asdepot");

                entity.Tag = 88;
                // Uses the same warehouse test as the other numbered methods, choosing between
                // GetDataSource5ext and GetDataSource5.
                if (asdepot == 1)//仓库
                {
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource5ext(report, tablename, days));
                }
                else
                {
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource5(report, tablename, days));
                }
            }
            return entity;
        }

        /// <summary>
        /// 查询小类数据汇总
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.ds6.get", "查询仓店销售和库存-小类")]
        public CloudDataEntity QueryData6()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                string tablename = this.self.GetDbObject.GetString("tablename");
                int days = this.self.GetDbObject.GetInt32("days");
                int asdepot = this.self.GetDbObject.GetInt32("asdepot");

                entity.Tag = 88;
                // With asdepot 1, rows come from GetDataSource6ext; otherwise they come from
                // GetDataSource6.
                if (asdepot == 1)//仓库
                {
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource6ext(report, tablename, days));
                }
                else
                {
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource6(report, tablename, days));
                }
            }
            return entity;
        }

        /// <summary>
        /// 查询价格
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.ds7.get", "查询仓店销售和库存-价格")]
        public CloudDataEntity QueryData7()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                string tablename = this.self.GetDbObject.GetString("tablename");
                int days = this.self.GetDbObject.GetInt32("days");
                int asdepot = this.self.GetDbObject.GetInt32("asdepot");

                entity.Tag = 88;
                // With asdepot 1, rows come from GetDataSource7ext; otherwise they come from
                // GetDataSource7.
                if (asdepot == 1)//仓库
                {
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource7ext(report, tablename, days));
                }
                else
                {
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource7(report, tablename, days));
                }
            }
            return entity;
        }

        /// <summary>
        /// 查询店铺
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.ds8.get", "查询仓店销售和库存-店铺")]
        public CloudDataEntity QueryData8()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                string tablename = this.self.GetDbObject.GetString("tablename");
                int days = this.self.GetDbObject.GetInt32("days");

                // No asdepot value is read here, so every call goes to GetDataSource8.
                entity.Tag = 88;
                entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource8(report, tablename, days));
            }
            return entity;
        }

        /// <summary>
        /// 查询单款
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.ds9.get", "查询仓店销售和库存-单款")]
        public CloudDataEntity QueryData9()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                string tablename = this.self.GetDbObject.GetString("tablename");
                int days = this.self.GetDbObject.GetInt32("days");
                int asdepot = this.self.GetDbObject.GetInt32("asdepot");

                entity.Tag = 88;
                // Three paths exist here. ContainsKey is checked first, and && short-circuits, so
                // the type value is read only when the key exists. SKU rows come back only for
                // asdepot 1 with type 20. For example, asdepot 1 with no type key calls
                // GetDataSource9ext, and asdepot 0 with type 20 still calls GetDataSource9.
                if (asdepot == 1)//仓库
                {
                    //查询SKU
                    if (this.self.GetDbObject.ContainsKey("type") && this.self.GetDbObject.GetInt32("type") == 20)
                    {
                        entity.Data = JsonHelper.ModelToJson(da_report.QuerySKU(report, tablename, days));
                    }
                    else
                    {
                        entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource9ext(report, tablename, days));
                    }
                }
                else
                {
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource9(report, tablename, days));
                }
            }
            return entity;
        }

        /// <summary>
        /// 查询供应商
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.ds10.get", "查询仓店销售和库存-供应商")]
        public CloudDataEntity QueryData10()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                string tablename = this.self.GetDbObject.GetString("tablename");
                int days = this.self.GetDbObject.GetInt32("days");
                int asdepot = this.self.GetDbObject.GetInt32("asdepot");

                entity.Tag = 88;
                // An asdepot of 1 selects GetDataSource10ext, and any other value selects
                // GetDataSource10. Both take the same table name and day count.
                if (asdepot == 1)//仓库
                {
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource10ext(report, tablename, days));
                }
                else
                {
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource10(report, tablename, days));
                }
            }
            return entity;
        }

        /// <summary>
        /// 查询种类小类定位
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.retailinventory.ds11.get", "查询仓店销售和库存-小类+定位")]
        public CloudDataEntity QueryData11()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport report = this.self.GetDbReport())
            {
                DARetailInventory da_report = new DARetailInventory();
                string tablename = this.self.GetDbObject.GetString("tablename");
                int days = this.self.GetDbObject.GetInt32("days");
                int asdepot = this.self.GetDbObject.GetInt32("asdepot");

                entity.Tag = 88;
                // The last of the warehouse splits: asdepot 1 calls GetDataSource11ext, and any
                // other value calls GetDataSource11. The result is serialized before the DbReport
                // is disposed.
                if (asdepot == 1)//仓库
                {
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource11ext(report, tablename, days));
                }
                else
                {
                    entity.Data = JsonHelper.ModelToJson(da_report.GetDataSource11(report, tablename, days));
                }
            }
            return entity;
        }
        #endregion
    }
}
