/*
 * Registers and serves a stock report summarized by one product attribute. The user picks the
 * attribute from a six-option dropdown. Query passes that option string to the same data-access
 * method in every case, then attaches a matching three-column layout. Each layout has one grouping
 * column plus summed stock quantity and stock amount. The option strings in get_filter_dtype, the
 * literals checked in Query, and the layout methods must stay paired one to one.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
using System.Collections.Generic;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("库存查询—按类别")]
    public class BLStockBycategory : BaseBusiness
    {
        /// <summary>
        /// 获取报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.stock.category.get", "库存查询-按类别")]
        public CloudDataEntity Register()
        {
            CloudDataEntity ce = new CloudDataEntity();
            DefineReportRegister reg = new DefineReportRegister();
            // Only the row-count permission is registered here; no query permission is added.
            reg.report_type = EnumDefineReport.动态报表;
            reg.AddPower(EnumDefinePower.条数设置权限);
            // The dropdown defaults to "按年份汇总", which Query maps to the year layout.
            reg.AddFilter(new DefineReportParam[]
            {
                new DefineReportParam(EnumDefineParam.下拉单选, "filter_dtype", "汇总方式", "默认", "按年份汇总", get_filter_dtype(), true),
            });
            reg.report_query = "Query";
            ce.Data = JsonHelper.ModelToJson(reg);
            return ce;
        }

        private DbArray get_filter_dtype()
        {
            // The six options are listed in the same order as the branches in Query. Year, season,
            // kind, major class, minor class and band map to the nf, jj, zl, dl, xl and bd layout
            // methods.
            DbArray data = new DbArray();
            data.Add(new DbObject("value", "按年份汇总"));
            data.Add(new DbObject("value", "按季节汇总"));
            data.Add(new DbObject("value", "按种类汇总"));
            data.Add(new DbObject("value", "按大类汇总"));
            data.Add(new DbObject("value", "按小类汇总"));
            data.Add(new DbObject("value", "按波段汇总"));
            return data;
        }

        /// <summary>
        /// 动态数据源
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity Query()
        {
            // filter_begdate and filter_enddate are read but not used below; only filter_dtype
            // selects a branch.
            string filter_begdate = this.self.Get("filter_begdate").Value;
            string filter_enddate = this.self.Get("filter_enddate").Value;
            string filter_dtype = this.self.Get("filter_dtype").Value;
            CloudDataEntity ce = new CloudDataEntity();
            using (DbReport dbReport = this.GetDbReport())
            {
                DAStockBycategory da = new DAStockBycategory();
                // Each branch passes filter_dtype itself to GetStockBycategory, along with the
                // depot id from self.Params, and uses the returned string as Data. Only the layout
                // method differs between branches. For example, "按季节汇总" selects
                // get_reportjj_fields, whose grouping column is "st_month".
                if (filter_dtype == "按年份汇总")
                {
                    string nf = da.GetStockBycategory(dbReport, this.Params, this.self.Params.Depot_Id, filter_dtype);
                    ce.MessageInfo = JsonHelper.ModelToJson(get_reportnf_fields());
                    ce.Data = nf;
                }
                if (filter_dtype == "按季节汇总")
                {
                    string jj = da.GetStockBycategory(dbReport, this.Params, this.self.Params.Depot_Id, filter_dtype);
                    ce.MessageInfo = JsonHelper.ModelToJson(get_reportjj_fields());
                    ce.Data = jj;
                }
                if (filter_dtype == "按种类汇总")
                {
                    string zl = da.GetStockBycategory(dbReport, this.Params, this.self.Params.Depot_Id, filter_dtype);
                    ce.MessageInfo = JsonHelper.ModelToJson(get_reportzl_fields());
                    ce.Data = zl;
                }
                if (filter_dtype == "按大类汇总")
                {
                    string dl = da.GetStockBycategory(dbReport, this.Params, this.self.Params.Depot_Id, filter_dtype);
                    ce.MessageInfo = JsonHelper.ModelToJson(get_reportdl_fields());
                    ce.Data = dl;
                }
                if (filter_dtype == "按小类汇总")
                {
                    string xl = da.GetStockBycategory(dbReport, this.Params, this.self.Params.Depot_Id, filter_dtype);
                    ce.MessageInfo = JsonHelper.ModelToJson(get_reportxl_fields());
                    ce.Data = xl;
                }
                if (filter_dtype == "按波段汇总")
                {
                    string bd = da.GetStockBycategory(dbReport, this.Params, this.self.Params.Depot_Id, filter_dtype);
                    ce.MessageInfo = JsonHelper.ModelToJson(get_reportbd_fields());
                    ce.Data = bd;
                }
            }
            // If filter_dtype equals none of the six literals, ce is returned with Data and
            // MessageInfo left unset.
            return ce;
        }
        /// <summary>
        /// 动态字段
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_reportnf_fields()
        {
            // Every layout method reuses ids 1002 to 1004. Id 1002 is the grouping column, while
            // 1003 ("k_num") and 1004 ("price") are summed with "SUM". Here the grouping column is
            // "st_year".
            List<CloudFieldEntity> results = new List<CloudFieldEntity>();
            results.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity( 1002, "st_year", "年份", 80, "", "", true, false),
                new CloudFieldEntity( 1003, "k_num", "库存数量", 80, "", "SUM", true,false),
                new CloudFieldEntity( 1004, "price", "库存金额", 150, "", "SUM", true,false),
            });
            return results;
        }
        /// <summary>
        /// 动态字段
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_reportjj_fields()
        {
            // The grouping column is "st_month", labelled as season, for the season option.
            List<CloudFieldEntity> results = new List<CloudFieldEntity>();
            results.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity( 1002, "st_month", "季节", 80, "", "", true, false),
                new CloudFieldEntity( 1003, "k_num", "库存数量", 80, "", "SUM", true,false),
                new CloudFieldEntity( 1004, "price", "库存金额", 150, "", "SUM", true,false),
            });
            return results;
        }
        /// <summary>
        /// 动态字段
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_reportzl_fields()
        {
            // The grouping column is "st_type" for the kind option.
            List<CloudFieldEntity> results = new List<CloudFieldEntity>();
            results.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity( 1002, "st_type", "种类", 80, "", "", true, false),
                new CloudFieldEntity( 1003, "k_num", "库存数量", 80, "", "SUM", true,false),
                new CloudFieldEntity( 1004, "price", "库存金额", 150, "", "SUM", true,false),
            });
            return results;
        }
        /// <summary>
        /// 动态字段
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_reportdl_fields()
        {
            // The grouping column is "st_dl" for the major-class option.
            List<CloudFieldEntity> results = new List<CloudFieldEntity>();
            results.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity( 1002, "st_dl", "大类", 80, "", "", true, false),
                new CloudFieldEntity( 1003, "k_num", "库存数量", 80, "", "SUM", true,false),
                new CloudFieldEntity( 1004, "price", "库存金额", 150, "", "SUM", true,false),
            });
            return results;
        }
        /// <summary>
        /// 动态字段
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_reportxl_fields()
        {
            // The grouping column is "st_xl" for the minor-class option.
            List<CloudFieldEntity> results = new List<CloudFieldEntity>();
            results.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity( 1002, "st_xl", "小类", 80, "", "", true, false),
                new CloudFieldEntity( 1003, "k_num", "库存数量", 80, "", "SUM", true,false),
                new CloudFieldEntity( 1004, "price", "库存金额", 150, "", "SUM", true,false),
            });
            return results;
        }
        /// <summary>
        /// 动态字段
        /// </summary>
        /// <returns></returns>
        private List<CloudFieldEntity> get_reportbd_fields()
        {
            // The grouping column is "st_bd" for the band option. The last two columns are the
            // same summed quantity and amount as in the other five layouts.
            List<CloudFieldEntity> results = new List<CloudFieldEntity>();
            results.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity( 1002, "st_bd", "波段", 80, "", "", true, false),
                new CloudFieldEntity( 1003, "k_num", "库存数量", 80, "", "SUM", true,false),
                new CloudFieldEntity( 1004, "price", "库存金额", 150, "", "SUM", true,false),
            });
            return results;
        }
    }
}
