/*
 * Builds a configurable sales statistics report. GetReport describes the report: price visibility,
 * a Buss power for non-depot users, a date range and a grouping choice whose options come from
 * get_filter_dtype, and it names Query as the method to run. Query reads the chosen grouping and
 * builds a depot restriction. For the matching option it prefixes the SQL source returned by
 * DASaleStatisticsReport with "select * from " and serializes the matching column layout into
 * MessageInfo. Two layouts add one column per size fetched through QuerySizeGroup, so their later
 * column ids shift with the number of sizes.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
using System;
using System.Collections.Generic;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>销售统计报表</summary>
    [ApiAttr("销售统计报表")]
    public class BLSaleStatisticsReport : BaseBusiness
    {
        #region 方法

        #region  方法  BLApi_GetReport 获取报表
        /// <summary>获取报表</summary>
        /// <returns></returns>
        [ApiAttr("report.define.salestatisticsreport.get", "销售统计报表")]
        public CloudDataEntity GetReport()
        {
            // The entity returned here carries only the report definition, as JSON text in Data;
            // no sales data is queried by this method.
            var entity = new CloudDataEntity();
            // The register collects the report type, permissions, filters and query method name,
            // and is serialized once at the end. Every AddPower and AddFilter call therefore has
            // to happen before the ModelToJson step.
            var model = new DefineReportRegister();

            // Marks the definition as a statistics report; the register type has a report_type
            // field for the kind of report it describes.
            model.report_type = EnumDefineReport.Statistics;

            // ShowPrice is added for every caller, unlike the Buss power below, which depends on
            // the user type.
            model.AddPower(EnumDefinePower.ShowPrice);

            //非门店才能看到仓库筛选
            var fitler_bl = self.Params.UserType != EnumUserType.Depot;

            // Depot users skip this branch, so their definition never gets the Buss power; every
            // other user type gets it. Query restricts rows on its own, reading self.UserType, so
            // changing this rule does not change which rows Query returns.
            if (fitler_bl)
                model.AddPower(EnumDefinePower.Buss);

            // Three filters are registered, all with the trailing true argument. The start date
            // defaults to the first day of the current month as a yyyy-MM-01 string (a run in
            // month 07 gives yyyy-07-01). The end date default is the current DateTime object
            // itself, not a formatted string. The grouping filter filter_attr offers the list from
            // get_filter_dtype and defaults to 按款式汇总, which has to stay equal to one entry of that
            // list and to one of the literals Query compares against.
            model.AddFilter(new[]
                {
                    new DefineReportParam(EnumDefineParam.StringBetween, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                    new DefineReportParam(EnumDefineParam.StringBetween, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true),
                    new DefineReportParam(EnumDefineParam.StringEqual, "filter_attr", "汇总方式", "默认", "按款式汇总", get_filter_dtype(), true)
                });

            // The value "Query" matches the name of this class's public Query method, which builds
            // the SQL and the column layout for the selected grouping.
            model.report_query = "Query";

            // Serialization happens after all permissions and filters are set; anything added to
            // model after this line would not appear in Data.
            entity.Data = JsonHelper.ModelToJson(model);

            return entity;
        }
        #endregion


        #region  方法 Report_field

        #region 方法 根据SKU统计字段

        /// <summary>根据SKU统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_bysku()
        {
            // Layout for 按SKU汇总. It has fixed style and colour columns, then one column per size,
            // then the fourteen price, quantity, amount and ratio columns that the other groupings
            // also use.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"styleid","款式编号",100,"","",true,false,0),
                new CloudFieldEntity(100003,"stylename","款式名称",80,"","",true,false,0),
                new CloudFieldEntity(100005,"colorid","颜色编号",80,"","",true,false,0),
                new CloudFieldEntity(100006,"colorname","颜色名称",80,"","",true,false,0)
            });

            ///尺码列
            var _size_group = QuerySizeGroup();
            //新建个列
            int _index = 0;
            // Each size row adds one column. _index counts the sizes so that the statistics block
            // can continue numbering after them. Example: with three sizes the size columns get
            // ids 100007, 100008 and 100009, _index ends at 3, j_price gets 100006 + 3 + 1 =
            // 100010 and dis_amts gets 100023. With no sizes _index stays 0 and j_price takes
            // 100007.
            foreach (DbObject _obj in _size_group)
            {
                // Incremented before the column is built, so the first size is numbered 100006 + 1
                // = 100007, directly after colorname.
                _index += 1;
                // The size name is used as both the field name and the caption. SUM is set on
                // every size column, the same as on the quantity and amount columns below, while
                // the price, discount and ratio columns leave that argument empty.
                entitys.AddRange(new[]
                {
                    new CloudFieldEntity((100006 + _index),_obj.GetString("sizename"),_obj.GetString("sizename"),50,"","SUM",true,false,0)
                });
            }

            ///统计列
            entitys.AddRange(new[]
            {
                new CloudFieldEntity((100006 + _index + 1),"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity((100006 + _index + 2),"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity((100006 + _index + 3),"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity((100006 + _index + 4),"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity((100006 + _index + 5),"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity((100006 + _index + 6),"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity((100006 + _index + 7),"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity((100006 + _index + 8),"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity((100006 + _index + 9),"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity((100006 + _index + 10),"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity((100006 + _index + 11),"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity((100006 + _index + 12),"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity((100006 + _index + 13),"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity((100006 + _index + 14),"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });

            // The list keeps insertion order: base columns, then sizes, then statistics, with ids
            // rising in the same order.
            return entitys;
        }
        #endregion

        #region 方法 根据款式统计字段

        /// <summary>根据款式统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_bystyle()
        {
            // Layout for 按款式汇总. Unlike the SKU layout it has no size columns, so all ids are fixed
            // literals. After the style key and the statistics block at 100004–100017 it appends
            // the style attribute columns sex, pitch, patern, year, month, dl, xl and type.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"styleid","款式编号",100,"","",true,false,0),
                new CloudFieldEntity(100003,"stylename","款式名称",80,"","",true,false,0),
                new CloudFieldEntity(100004,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100005,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100006,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100007,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100008,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100009,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100011,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100014,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100015,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100016,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100017,"dis_amts","折扣金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100018,"st_sex","款式性别",100,"","",true,false,0),
                new CloudFieldEntity(100019,"st_pitch","款式定位",100,"","",true,false,0),
                new CloudFieldEntity(100020,"st_patern","款式风格",100,"","",true,false,0),
                new CloudFieldEntity(100022,"st_year","款式年份",100,"","",true,false,0),
                new CloudFieldEntity(100023,"st_month","款式季节",100,"","",true,false,0),
                new CloudFieldEntity(100024,"st_dl","款式大类",100,"","",true,false,0),
                new CloudFieldEntity(100025,"st_xl","款式小类",100,"","",true,false,0),
                new CloudFieldEntity(100026,"st_type","款式种类",100,"","",true,false,0)
            });

            #region 供应商权限管控
            // Only depot users are subject to this block; other user types always receive the list
            // exactly as built above.
            if (self.Params.UserType == EnumUserType.Depot)
            {
                // P1002023 is read as a boolean system parameter. When it is false, the list is
                // returned as built even for a depot user.
                if (self.SystemParams.GetBoolean("P1002023")) ///启用供应商权限(电商)
                {
                    entitys.Remove(entitys.Find(x => x.FieldId == 100021));
                }
            }
            #endregion


            // A new list is built on every call, so Query's serialization works on a fresh copy
            // and never sees a list changed by an earlier call.
            return entitys;
        }
        #endregion

        #region 方法 根据款式品牌统计字段

        /// <summary>根据款式品牌统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_bybrand()
        {
            // Layout for 按款式品牌汇总: the brand pair lookid/lookname forms the key, followed by the
            // fourteen statistics columns.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"lookid","品牌编号",80,"","",true,false,0),
                new CloudFieldEntity(100003,"lookname","品牌名称",80,"","",true,false,0),
                new CloudFieldEntity(100004,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100005,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100006,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100007,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100008,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100009,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100011,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100014,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100015,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100016,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100017,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Seventeen columns in total: 序号, two brand columns and the statistics columns with
            // ids 100004–100017.
            return entitys;
        }
        #endregion

        #region 方法 根据款式年份统计字段

        /// <summary>根据款式年份统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_byyear()
        {
            // Layout for 按款式年份汇总: a single key column st_year at 100002, then the statistics block
            // starting at 100004, so id 100003 does not occur in this layout.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"st_year","款式年份",80,"","",true,false,0),
                new CloudFieldEntity(100004,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100005,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100006,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100007,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100008,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100009,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100011,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100014,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100015,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100016,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100017,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Query serializes this list into MessageInfo next to the SQL from QueryByYear.
            return entitys;
        }
        #endregion

        #region 方法 根据款式季节统计字段

        /// <summary>根据款式季节统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_bymonth()
        {
            // Layout for 按款式季节汇总: the key is st_month, and the ids follow the same pattern as the
            // year layout, with 100003 unused.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"st_month","款式季节",80,"","",true,false,0),
                new CloudFieldEntity(100004,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100005,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100006,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100007,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100008,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100009,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100011,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100014,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100015,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100016,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100017,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Paired in Query with the SQL from QueryByMonth.
            return entitys;
        }
        #endregion

        #region 方法 根据款式年份+季节统计字段

        /// <summary>根据款式年份+季节统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_byyearmonth()
        {
            // Layout for 按款式年份+季节汇总: two key columns, st_year at 100002 and st_month at 100003,
            // followed by the same statistics block. It is the only year/season layout that fills
            // id 100003.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"st_year","款式年份",80,"","",true,false,0),
                new CloudFieldEntity(100003,"st_month","款式季节",80,"","",true,false,0),
                new CloudFieldEntity(100004,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100005,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100006,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100007,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100008,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100009,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100011,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100014,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100015,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100016,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100017,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Paired in Query with the SQL from QueryByYearMonth.
            return entitys;
        }
        #endregion

        #region 方法 根据款式大类统计字段

        /// <summary>根据款式大类统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_bydl()
        {
            // Layout for 按款式大类汇总, keyed by st_dl; the statistics block keeps ids 100004–100017.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"st_dl","款式大类",80,"","",true,false,0),
                new CloudFieldEntity(100004,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100005,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100006,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100007,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100008,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100009,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100011,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100014,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100015,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100016,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100017,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Paired in Query with the SQL from QueryByDL.
            return entitys;
        }
        #endregion

        #region 方法 根据款式小类统计字段

        /// <summary>根据款式小类统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_byxl()
        {
            // Layout for 按款式小类汇总, keyed by st_xl, with the same statistics ids as the other
            // single-key layouts.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"st_xl","款式小类",80,"","",true,false,0),
                new CloudFieldEntity(100004,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100005,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100006,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100007,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100008,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100009,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100011,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100014,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100015,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100016,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100017,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Paired in Query with the SQL from QueryByXL.
            return entitys;
        }
        #endregion

        #region 方法 根据款式布种统计字段

        /// <summary>根据款式布种统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_bycloth()
        {
            // Layout for 按款式布种汇总, keyed by st_cloth; this key column does not occur in the 按款式汇总
            // layout.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"st_cloth","款式布种",80,"","",true,false,0),
                new CloudFieldEntity(100004,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100005,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100006,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100007,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100008,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100009,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100011,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100014,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100015,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100016,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100017,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Paired in Query with the SQL from QueryByCloth.
            return entitys;
        }
        #endregion

        #region 方法 根据款式销售类型统计字段

        /// <summary>根据款式销售类型统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_byselltype()
        {
            // Layout for 按款式销售类型汇总, keyed by st_selltype; Query selects it together with
            // QueryByStyleSaleType.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"st_selltype","销售类型",80,"","",true,false,0),
                new CloudFieldEntity(100004,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100005,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100006,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100007,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100008,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100009,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100011,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100014,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100015,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100016,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100017,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Returned as a new list; Query converts it to JSON right away.
            return entitys;
        }
        #endregion

        #region 方法 根据款式科目统计字段

        /// <summary>根据款式科目统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_byxz()
        {
            // Layout for 按款式科目汇总, keyed by st_xz, followed by the shared statistics block.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"st_xz","款式科目",80,"","",true,false,0),
                new CloudFieldEntity(100004,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100005,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100006,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100007,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100008,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100009,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100011,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100014,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100015,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100016,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100017,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Paired in Query with the SQL from QueryByXZ.
            return entitys;
        }
        #endregion

        #region 方法 根据款式种类统计字段

        /// <summary>根据款式种类统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_bytype()
        {
            // Layout for 按款式种类汇总, keyed by st_type, the same field that 按款式汇总 shows as an
            // attribute column.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"st_type","款式种类",80,"","",true,false,0),
                new CloudFieldEntity(100004,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100005,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100006,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100007,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100008,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100009,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100011,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100014,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100015,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100016,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100017,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Paired in Query with the SQL from QueryByType.
            return entitys;
        }
        #endregion

        #region 方法 根据款式性别统计字段

        /// <summary>根据款式性别统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_bysex()
        {
            // Layout for 按款式性别汇总, keyed by st_sex, with the statistics ids 100004–100017.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"st_sex","款式性别",80,"","",true,false,0),
                new CloudFieldEntity(100004,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100005,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100006,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100007,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100008,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100009,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100011,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100014,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100015,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100016,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100017,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Paired in Query with the SQL from QueryBySex.
            return entitys;
        }
        #endregion

        #region 方法 根据款式定位统计字段

        /// <summary>根据款式定位统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_bypitch()
        {
            // Layout for 按款式定位汇总, keyed by st_pitch.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"st_pitch","款式定位",80,"","",true,false,0),
                new CloudFieldEntity(100004,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100005,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100006,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100007,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100008,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100009,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100011,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100014,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100015,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100016,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100017,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Paired in Query with the SQL from QueryByPitch.
            return entitys;
        }
        #endregion

        #region 方法 根据款式风格统计字段

        /// <summary>根据款式风格统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_bypatern()
        {
            // Layout for 按款式风格汇总, keyed by st_patern; the field name is used as it stands in every
            // layout that shows it.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"st_patern","款式风格",80,"","",true,false,0),
                new CloudFieldEntity(100004,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100005,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100006,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100007,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100008,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100009,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100011,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100014,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100015,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100016,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100017,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Paired in Query with the SQL from QueryByPatern.
            return entitys;
        }
        #endregion

        #region 方法 根据款式波段统计字段

        /// <summary>根据款式波段统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_bybd()
        {
            // Layout for 按款式波段汇总, keyed by st_bd.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"st_bd","款式波段",80,"","",true,false,0),
                new CloudFieldEntity(100004,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100005,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100006,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100007,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100008,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100009,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100011,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100014,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100015,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100016,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100017,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Paired in Query with the SQL from QueryByBD.
            return entitys;
        }
        #endregion

        #region 方法 根据销售单号+SKU统计字段

        /// <summary>根据销售单号+SKU统计字段
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_bycodeskuemp()
        {
            // Layout for 按销售单号+SKU营业员汇总, with one set of columns per sale line. It shows sale
            // code, member, salesperson, item code, style, colour and a single sizeid column
            // instead of per-size columns, then prices, quantity, four amount columns and style
            // attributes, ending with supplier_s_name at 100031. Its amount fields are named
            // jsums, xsums, ssums and fcalcpricesums, not the j_amts, x_amts, amts and fcalcamts
            // names used by the grouped layouts.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "",true, false,0),
                new CloudFieldEntity(100002,"code","销售单号",168,"","",true,false,0),
                new CloudFieldEntity(100003,"vipcode","会员卡号",80,"","",true,false,0),
                new CloudFieldEntity(100004,"vip_name","会员姓名",80,"","",true,false,0),
                new CloudFieldEntity(100005,"emp_code","营业员编号",80,"","",true,false,0),
                new CloudFieldEntity(100006,"emp_name","营业员姓名",80,"","",true,false,0),
                new CloudFieldEntity(100007,"clothingid","货号",150,"","",true,false,0),
                new CloudFieldEntity(100008,"styleid","款式编码",100,"","",true,false,0),
                new CloudFieldEntity(100009,"style_s_name","款式名称",180,"","",true,false,0),
                new CloudFieldEntity(100010,"colorid","颜色编号",80,"","",true,false,0),
                new CloudFieldEntity(100011,"colorname","颜色名称",80,"","",true,false,0),
                new CloudFieldEntity(100012,"sizeid","尺码",50,"","",true,false,0),
                new CloudFieldEntity(100013,"j_price","原价",80,"","",true,false,0),
                new CloudFieldEntity(100014,"x_price","现价",80,"","",true,false,0),
                new CloudFieldEntity(100015,"discount","折扣",80,"","",true,false,0),
                new CloudFieldEntity(100016,"s_price","结算价",80,"","",true,false,0),
                new CloudFieldEntity(100017,"fcalcprice","实销价",80,"","",true,false,0),
                new CloudFieldEntity(100018,"nums","销售数量",90,"","SUM",true,false,0),
                new CloudFieldEntity(100019,"jsums","原价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100020,"xsums","现价金额",110,"","SUM",true,false,0),
                new CloudFieldEntity(100021,"ssums","结算价金额",110,"","SUM",true,false,0),
                new CloudFieldEntity(100022,"fcalcpricesums","实销价金额",110,"","SUM",true,false,0),
                new CloudFieldEntity(100023,"st_year","款式年份",80,"","",true,false,0),
                new CloudFieldEntity(100024,"st_month","款式季节",80,"","",true,false,0),
                new CloudFieldEntity(100025,"st_type","款式种类",80,"","",true,false,0),
                new CloudFieldEntity(100026,"st_sex","款式性别",80,"","",true,false,0),
                new CloudFieldEntity(100027,"st_pitch","款式定位",80,"","",true,false,0),
                new CloudFieldEntity(100028,"st_xl","款式小类",80,"","",true,false,0),
                new CloudFieldEntity(100029,"st_dl","款式大类",80,"","",true,false,0),
                new CloudFieldEntity(100030,"st_patern","款式风格",80,"","",true,false,0),
                new CloudFieldEntity(100031,"supplier_s_name","款式供应商",80,"","",true,false,0)

            });
            // Thirty-one columns with consecutive ids; no ratio or discount-amount columns are
            // part of this layout.
            return entitys;
        }
        #endregion

        #region 方法 根据销售单号+结算价统计字段

        /// <summary>根据销售单号+结算价统计字段
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_depotsprice()
        {
            // Layout for 店铺名称+结算价汇总: store name, settlement price, quantity and the settlement
            // amount spsums, paired in Query with Querybycodesprice.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "",true, false,0),
                new CloudFieldEntity(100002,"depot_s_name","店铺名称",165,"","",true,false,0),
                new CloudFieldEntity(100002,"s_price","结算价",165,"","",true,false,0),
                new CloudFieldEntity(100002,"nums","销售数量",165,"","sum",true,false,0),
                new CloudFieldEntity(100003,"spsums","结算金额",165,"","sum",true,false,0)
            });
            // Five columns including 序号.
            return entitys;
        }
        #endregion

        #region 方法 根据营业员统计字段

        /// <summary>根据营业员统计字段
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_codeemp()
        {
            // Layout for 按单营业员逗号隔开查询业绩, keyed by retailemp. It has the order count xscnt, the
            // quantity, amount columns, 赠送现价金额 as zsxjnums and the two ratio columns jssp and
            // fjssp. SUM is set on the counts and amounts and left empty on the two ratios.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "",true, false,0),
                new CloudFieldEntity(100002,"retailemp","营业员姓名",300,"","",true,false,0),
                new CloudFieldEntity(100003,"xscnt","销售单数",80,"","SUM",true,false,0),
                new CloudFieldEntity(100004,"retailnums","销售数量",80,"","SUM",true,false,0),
                new CloudFieldEntity(100005,"retailxsnums","现价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100006,"retailssnums","结算价金额",100,"","SUM",true,false,0),
                new CloudFieldEntity(100007,"retailfssnums","实销价金额",100,"","SUM",true,false,0),
                new CloudFieldEntity(100008,"retailysnums","折扣金额",100,"","SUM",true,false,0),
                new CloudFieldEntity(100009,"zsxjnums","赠送现价金额",100,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"jssp","结算金额占比",100,"","",true,false,0),
                new CloudFieldEntity(100011,"fjssp","实销金额占比",100,"","",true,false,0),

            });
            // The trailing comma after the last element is allowed in a C# array initializer and
            // adds no column, so eleven columns are returned.
            return entitys;
        }
        #endregion

        #region 方法 根据销售单号+营业员统计字段

        /// <summary>根据销售单号+营业员统计字段
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_depotcodeemp()
        {
            // Same columns as get_report_fields_codeemp, with depotid and d_name inserted after
            // 序号, so every later id is shifted by two (xscnt moves from 100003 to 100005).
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "",true, false,0),
                new CloudFieldEntity(100002,"depotid","店铺编号",100,"","",true,false,0),
                new CloudFieldEntity(100003,"d_name","店铺名称",120,"","",true,false,0),
                new CloudFieldEntity(100004,"retailemp","营业员姓名",300,"","",true,false,0),
                new CloudFieldEntity(100005,"xscnt","销售单数",80,"","SUM",true,false,0),
                new CloudFieldEntity(100006,"retailnums","销售数量",80,"","SUM",true,false,0),
                new CloudFieldEntity(100007,"retailxsnums","现价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100008,"retailssnums","结算价金额",100,"","SUM",true,false,0),
                new CloudFieldEntity(100009,"retailfssnums","实销价金额",100,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"retailysnums","折扣金额",100,"","SUM",true,false,0),
                new CloudFieldEntity(100011,"zsxjnums","赠送现价金额",100,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"jssp","结算金额占比",100,"","",true,false,0),
                new CloudFieldEntity(100013,"fjssp","实销金额占比",100,"","",true,false,0)

            });
            // Thirteen columns; paired in Query with Querybydepotcodeemp.
            return entitys;
        }
        #endregion

        #region 方法 根据促销方案统计字段

        /// <summary>根据促销方案统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_bycx()
        {
            // Layout for 按促销活动汇总: promotion code and name as the key, followed by the fourteen
            // statistics columns at 100004–100017.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"cxcode","方案编号",160,"","",true,false,0),
                new CloudFieldEntity(100003,"cxname","活动名称",100,"","",true,false,0),
                new CloudFieldEntity(100004,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100005,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100006,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100007,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100008,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100009,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100010,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100011,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100012,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100013,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100014,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100015,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100016,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100017,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Paired in Query with the SQL from QueryByCx.
            return entitys;
        }
        #endregion

        #region 方法 根据促销方案+SKU统计字段

        /// <summary>根据促销方案+SKU统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_bycxsku()
        {
            // Layout for 按促销活动+店铺+SKU汇总. Promotion, store and item/style/colour/sizeid key columns
            // take 100002–100011, and the statistics block is shifted to 100012–100025. The style
            // name field here is style_name, not stylename as in the SKU layouts.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"cxcode","方案编号",160,"","",true,false,0),
                new CloudFieldEntity(100003,"cxname","活动名称",100,"","",true,false,0),
                new CloudFieldEntity(100004,"depotid","店铺编号",100,"","",true,false,0),
                new CloudFieldEntity(100005,"depot_name","店铺名称",100,"","",true,false,0),
                new CloudFieldEntity(100006,"clothingid","货号",120,"","",true,false,0),
                new CloudFieldEntity(100007,"styleid","款式编码",100,"","",true,false,0),
                new CloudFieldEntity(100008,"style_name","款式名称",100,"","",true,false,0),
                new CloudFieldEntity(100009,"colorid","颜色编号",80,"","",true,false,0),
                new CloudFieldEntity(100010,"colorname","颜色名称",80,"","",true,false,0),
                new CloudFieldEntity(100011,"sizeid","尺码",50,"","",true,false,0),
                new CloudFieldEntity(100012,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100013,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100014,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100015,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100016,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100017,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100018,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100019,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100020,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100021,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100022,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100023,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100024,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100025,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Twenty-five columns; paired in Query with QueryByCxSku.
            return entitys;
        }
        #endregion

        #region 方法 根据促销方案+小类统计字段

        /// <summary>根据促销方案+小类统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_bycxxl()
        {
            // Layout for 按促销活动+店铺+小类: the same promotion and store keys, with st_xl at 100006. The
            // statistics block keeps the 100012–100025 ids of the SKU variant, so 100007–100011 do
            // not occur here.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"cxcode","方案编号",160,"","",true,false,0),
                new CloudFieldEntity(100003,"cxname","活动名称",100,"","",true,false,0),
                new CloudFieldEntity(100004,"depotid","店铺编号",100,"","",true,false,0),
                new CloudFieldEntity(100005,"depot_name","店铺名称",100,"","",true,false,0),
                new CloudFieldEntity(100006,"st_xl","款式小类",120,"","",true,false,0),
                new CloudFieldEntity(100012,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100013,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100014,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100015,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100016,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100017,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100018,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100019,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100020,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100021,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100022,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100023,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100024,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100025,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Paired in Query with the SQL from QueryByCxxl.
            return entitys;
        }
        #endregion

        #region 方法 根据促销方案+种类统计字段

        /// <summary>根据促销方案+种类统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_report_fields_bycxtype()
        {
            // Layout for 按促销活动+店铺+种类: identical to the 小类 variant except that st_type replaces
            // st_xl at 100006.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","",true,false,0),
                new CloudFieldEntity(100002,"cxcode","方案编号",160,"","",true,false,0),
                new CloudFieldEntity(100003,"cxname","活动名称",100,"","",true,false,0),
                new CloudFieldEntity(100004,"depotid","店铺编号",100,"","",true,false,0),
                new CloudFieldEntity(100005,"depot_name","店铺名称",100,"","",true,false,0),
                new CloudFieldEntity(100006,"st_type","款式种类",120,"","",true,false,0),
                new CloudFieldEntity(100012,"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity(100013,"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity(100014,"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity(100015,"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity(100016,"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity(100017,"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity(100018,"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity(100019,"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100020,"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity(100021,"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100022,"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity(100023,"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100024,"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity(100025,"dis_amts","折扣金额",80,"","SUM",true,false,0)
            });
            // Paired in Query with the SQL from QueryByCxtype.
            return entitys;
        }
        #endregion

        #endregion

        #region Method get_filter_dtype

        /// <summary>获取列表来源</summary>
        /// <returns></returns>
        public DbArray get_filter_dtype()
        {
            // Options for the filter_attr filter, in display order. Query compares each value
            // string with ==, so the text has to match exactly, including the + signs. An option
            // that matches no branch makes Query return an entity with no Data.
            var _dbarray = new DbArray();

            // Each entry is a one-key object holding the option text under "value".
            _dbarray.Add(new DbObject("value", "按SKU汇总"));
            _dbarray.Add(new DbObject("value", "按款式汇总"));
            _dbarray.Add(new DbObject("value", "按款式品牌汇总"));
            _dbarray.Add(new DbObject("value", "按款式年份汇总"));
            _dbarray.Add(new DbObject("value", "按款式季节汇总"));
            _dbarray.Add(new DbObject("value", "按款式年份+季节汇总"));
            _dbarray.Add(new DbObject("value", "按款式大类汇总"));
            _dbarray.Add(new DbObject("value", "按款式小类汇总"));
            _dbarray.Add(new DbObject("value", "按款式布种汇总"));
            _dbarray.Add(new DbObject("value", "按款式科目汇总"));
            _dbarray.Add(new DbObject("value", "按款式种类汇总"));
            _dbarray.Add(new DbObject("value", "按款式性别汇总"));
            _dbarray.Add(new DbObject("value", "按款式定位汇总"));
            _dbarray.Add(new DbObject("value", "按款式风格汇总"));
            _dbarray.Add(new DbObject("value", "按款式波段汇总"));
            _dbarray.Add(new DbObject("value", "按款式销售类型汇总"));
            // Sale-code-level options: the plain and the salesperson variants go to separate DA
            // methods and layouts in Query.
            _dbarray.Add(new DbObject("value", "按销售单号+SKU汇总"));
            _dbarray.Add(new DbObject("value", "按销售单号+SKU营业员汇总"));
            _dbarray.Add(new DbObject("value", "店铺名称+结算价汇总"));
            // This option and the next go to Querybycodeemp and Querybydepotcodeemp. The label
            // text itself is the key that Query compares against.
            _dbarray.Add(new DbObject("value", "按单营业员逗号隔开查询业绩"));
            _dbarray.Add(new DbObject("value", "按店+按单营业员逗号隔开"));
            // The four promotion options go to QueryByCx, QueryByCxSku, QueryByCxxl and
            // QueryByCxtype respectively.
            _dbarray.Add(new DbObject("value", "按促销活动汇总"));
            _dbarray.Add(new DbObject("value", "按促销活动+店铺+SKU汇总"));
            _dbarray.Add(new DbObject("value", "按促销活动+店铺+小类"));
            _dbarray.Add(new DbObject("value", "按促销活动+店铺+种类"));
            // Twenty-five options. Each call builds a new array, so GetReport gets a fresh one
            // every time.
            return _dbarray;
        }
        #endregion

        #region  方法 Query 查询
        /// <summary>查询</summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            // If filter_attr matches none of the branches below, Data, MessageInfo and Value stay
            // unset and the entity is still returned.
            var entity = new CloudDataEntity();

            // The report source stays open for the whole branch selection and is disposed when the
            // using block ends. The DA methods receive it together with the depot condition and
            // the request parameters.
            using (var _source = self.GetDbReport())
            {
                // QuerySizeGroup creates its own DASaleStatisticsReport and its own source,
                // separate from these two.
                var _da = new RENVAREX.DefineReport.DataAccess.DASaleStatisticsReport();

                ///条件

                var _filter_attr = self.Get("filter_attr").Value;

                // filterWhere begins with " and " and refers to the alias r, so it only fits SQL
                // that already has a WHERE clause over a row source aliased r. Both branches below
                // assign it, so the empty initial value is never passed on.
                string filterWhere = "";
                ///只能看到自己的数据
                if (self.UserType == EnumUserType.Depot)
                {
                    // Depot users see only their own depot. Depot_Id is embedded as a quoted
                    // literal with each single quote doubled, so the value stays inside the
                    // literal. A null Depot_Id becomes an empty string, giving depot_id= ''.
                    filterWhere = " and  r.depot_id= '" + (self.Depot_Id ?? "").Replace("'", "''") + "' ";
                }
                else
                {
                    // Other users are limited to the depots listed in a temporary table #dpt,
                    // matched on dpt.id. That table has to exist in the session when the final SQL
                    // runs; this method does not create it.
                    filterWhere = " and EXISTS ( SELECT 1 FROM #dpt dpt WHERE dpt.id = r.depot_id ) ";
                }

                // Every branch compares filter_attr with one of the literals listed in
                // get_filter_dtype. Data gets the SQL text ("select * from " plus the string
                // returned by the DA method), MessageInfo gets the column layout as JSON, and
                // Value names xuhao, which every layout includes as its first column.
                if (_filter_attr == "按SKU汇总")
                {
                    // The layout method for this branch calls QuerySizeGroup, which opens a second
                    // report source while _source is still open.
                    entity.Data = "select * from " + _da.QueryBySKU(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_bysku());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按款式汇总")
                {
                    entity.Data = "select * from " + _da.QueryByStyle(_source, filterWhere, self.Params);
                    // get_report_fields_bystyle applies the depot-specific P1002023 check, so the
                    // columns returned for this grouping can depend on the caller's user type.
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_bystyle());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按款式品牌汇总")
                {
                    entity.Data = "select * from " + _da.QueryByBrand(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_bybrand());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按款式年份汇总")
                {
                    entity.Data = "select * from " + _da.QueryByYear(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_byyear());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按款式季节汇总")
                {
                    entity.Data = "select * from " + _da.QueryByMonth(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_bymonth());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按款式年份+季节汇总")
                {
                    entity.Data = "select * from " + _da.QueryByYearMonth(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_byyearmonth());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按款式大类汇总")
                {
                    entity.Data = "select * from " + _da.QueryByDL(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_bydl());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按款式小类汇总")
                {
                    entity.Data = "select * from " + _da.QueryByXL(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_byxl());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按款式布种汇总")
                {
                    entity.Data = "select * from " + _da.QueryByCloth(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_bycloth());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按款式销售类型汇总")
                {
                    // The 销售类型 branch comes before 科目 here, while get_filter_dtype lists it after
                    // 波段. Branch order does not matter, because every literal is distinct.
                    entity.Data = "select * from " + _da.QueryByStyleSaleType(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_byselltype());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按款式科目汇总")
                {
                    entity.Data = "select * from " + _da.QueryByXZ(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_byxz());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按款式种类汇总")
                {
                    entity.Data = "select * from " + _da.QueryByType(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_bytype());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按款式性别汇总")
                {
                    entity.Data = "select * from " + _da.QueryBySex(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_bysex());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按款式定位汇总")
                {
                    entity.Data = "select * from " + _da.QueryByPitch(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_bypitch());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按款式风格汇总")
                {
                    entity.Data = "select * from " + _da.QueryByPatern(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_bypatern());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按款式波段汇总")
                {
                    entity.Data = "select * from " + _da.QueryByBD(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_bybd());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按销售单号+SKU汇总")
                {
                    // Like the SKU branch, this one builds its columns through a layout that calls
                    // QuerySizeGroup.
                    entity.Data = "select * from " + _da.QueryByCodeSKU(_source, filterWhere, self.Params);
                    // get_get_report_fields_bycodesku adds per-size columns, so the column count
                    // of this grouping depends on the size list for the current user.
                    entity.MessageInfo = JsonHelper.ModelToJson(get_get_report_fields_bycodesku());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按销售单号+SKU营业员汇总")
                {
                    // The salesperson variant uses a fixed layout with a single sizeid column, so
                    // no size lookup happens for it.
                    entity.Data = "select * from " + _da.QuerybycodeSKUEmp(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_bycodeskuemp());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "店铺名称+结算价汇总")
                {
                    // Querybycodesprice is paired with the five-column depotsprice layout.
                    entity.Data = "select * from " + _da.Querybycodesprice(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_depotsprice());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按单营业员逗号隔开查询业绩")
                {
                    // The two salesperson performance options use layouts without the statistics
                    // block; their columns are retailemp-based totals and two ratios.
                    entity.Data = "select * from " + _da.Querybycodeemp(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_codeemp());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按店+按单营业员逗号隔开")
                {
                    entity.Data = "select * from " + _da.Querybydepotcodeemp(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_depotcodeemp());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按促销活动汇总")
                {
                    // Each promotion option has its own DA method and its own layout. The summary
                    // layout has promotion keys only, while the other three add store columns.
                    entity.Data = "select * from " + _da.QueryByCx(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_bycx());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按促销活动+店铺+SKU汇总")
                {
                    entity.Data = "select * from " + _da.QueryByCxSku(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_bycxsku());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按促销活动+店铺+小类")
                {
                    entity.Data = "select * from " + _da.QueryByCxxl(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_bycxxl());
                    entity.Value = "xuhao";
                }
                else if (_filter_attr == "按促销活动+店铺+种类")
                {
                    entity.Data = "select * from " + _da.QueryByCxtype(_source, filterWhere, self.Params);
                    entity.MessageInfo = JsonHelper.ModelToJson(get_report_fields_bycxtype());
                    entity.Value = "xuhao";
                }
            }

            // Returned after the using block, so the report source is already disposed. Data holds
            // SQL text, not rows.
            return entity;
        }


        /// <summary>
        /// Fetches the size list for the dynamic size columns of the two SKU layouts. Each call
        /// opens and disposes its own report source, and passes the current user's Depot_Id and the
        /// request parameters to DASaleStatisticsReport.QuerySizeGroup.
        /// </summary>
        private DbArray QuerySizeGroup()
        {
            // The using block limits the source's lifetime to this single lookup.
            using (var _source = self.GetDbReport())
            {
                var _da = new RENVAREX.DefineReport.DataAccess.DASaleStatisticsReport();

                // Depot_Id is passed on as it is, including null, while Query replaces a null
                // Depot_Id with an empty string.
                var _depot_id = self.Depot_Id;

                // The return happens inside the using block, so the source is disposed after the
                // DA call returns. Callers then iterate the returned DbArray after that disposal.
                return _da.QuerySizeGroup(_source, _depot_id, self.Params);
            }
        }
        #endregion

        #region 方法 根据销售单号+SKU统计字段

        /// <summary>根据销售单号+SKU统计字段</summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_get_report_fields_bycodesku()
        {
            // Layout for 按销售单号+SKU汇总. It has sale code, member, style and colour columns, then one
            // column per size, then the statistics block. Size and statistics ids are computed
            // from 100006 + _index, the same way as in get_report_fields_bysku.
            var entitys = new List<CloudFieldEntity>();

            ///基本信息
            entitys.AddRange(new[]
            {
                new CloudFieldEntity(100001, "xuhao", "序号", 50, "", "",true, false,0),
                new CloudFieldEntity(100002,"code","销售单号",168,"","",true,false,0),
                new CloudFieldEntity(100003,"vipcode","会员卡号",80,"","",true,false,0),
                new CloudFieldEntity(100004,"vip_name","会员姓名",80,"","",true,false,0),
                new CloudFieldEntity(100005,"styleid","款式编号",100,"","",true,false,0),
                new CloudFieldEntity(100006,"stylename","款式名称",80,"","",true,false,0),
                new CloudFieldEntity(100007,"colorid","颜色编号",80,"","",true,false,0),
                new CloudFieldEntity(100008,"colorname","颜色名称",80,"","",true,false,0)
            });

            ///尺码列
            var _size_group = QuerySizeGroup();
            //新建个列
            int _index = 0;
            // _index counts the sizes. The statistics block continues from 100006 + _index + 1, so
            // its ids depend on how many sizes QuerySizeGroup returns for this user.
            foreach (DbObject _obj in _size_group)
            {
                _index += 1;
                // Size columns again use sizename as both field name and caption, and carry SUM
                // like the quantity and amount columns.
                entitys.AddRange(new[]
                {
                    new CloudFieldEntity((100006 + _index),_obj.GetString("sizename"),_obj.GetString("sizename"),50,"","SUM",true,false,0)
                });
            }

            ///统计列
            entitys.AddRange(new[]
            {
                new CloudFieldEntity((100006 + _index + 1),"j_price","原价",50,"","",true,false,0),
                new CloudFieldEntity((100006 + _index + 2),"x_price","现价",50,"","",true,false,0),
                new CloudFieldEntity((100006 + _index + 3),"s_price","结算价",60,"","",true,false,0),
                new CloudFieldEntity((100006 + _index + 4),"fcalcprice","实销价",60,"","",true,false,0),
                new CloudFieldEntity((100006 + _index + 5),"discount","折扣",50,"","",true,false,0),
                new CloudFieldEntity((100006 + _index + 6),"nums","销量",50,"","SUM",true,false,0),
                new CloudFieldEntity((100006 + _index + 7),"num_ratio","销量占比",80,"","",true,false,0),
                new CloudFieldEntity((100006 + _index + 8),"j_amts","原价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity((100006 + _index + 9),"x_amts","现价金额",80,"","SUM",true,false,0),
                new CloudFieldEntity((100006 + _index + 10),"amts","结算价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity((100006 + _index + 11),"fcalcamts","实销价金额",90,"","SUM",true,false,0),
                new CloudFieldEntity((100006 + _index + 12),"amt_ratio","结算价金额占比",110,"","",true,false,0),
                new CloudFieldEntity((100006 + _index + 13),"fcalc_ratio","实销价金额占比",110,"","",true,false,0),
                new CloudFieldEntity((100006 + _index + 14),"dis_amts","折扣金额",80,"","SUM",true,false,0)

            });

            // Columns come back in insertion order: base columns, then sizes, then statistics.
            return entitys;
        }
        #endregion
        #endregion
    }
}
