/*
 * Registers and runs a seasonal return-rate report. GetReportParams declares a rate switch plus
 * year, season and category dropdowns whose options are loaded from b_looksub, and names Query as
 * the runner. Query looks up the current depot's code and name, passes them with the request
 * parameters to DATHReport to build a result table, and returns a select over it, the xuhao row
 * key and a column layout. The layout depends on the user type: store users get depot columns
 * without the two rate columns, and other users get settlement-party columns plus rate1 and rate2.
 * Each dropdown loader opens its own report connection, so registering the filters runs three
 * separate queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.NewCustomReport.DataAccess;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    [ApiAttr("查询季节退货率 报表")]
    public class BLTHReport : BaseBusiness
    {
        /// <summary>
        /// 获取报表查询参数
        /// 根据接口编码获取这个接口所能查询的报表
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.newcustomer.th.query", "查询季节退货率")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister reg_entity = new DefineReportRegister();
            reg_entity.report_type = EnumDefineReport.表格型报表;
            // Only account-type users get the 联盟区域 power.
            if (self.Params.UserType == EnumUserType.账户)
            {
                reg_entity.AddPower(EnumDefinePower.联盟区域);
            }
            reg_entity.AddFilter
                (
                    new DefineReportParam(EnumDefineParam.文本是非, "filter_rate", "只查询已设置数据", "默认,只查询已设置数据", true, null, true),
                    new DefineReportParam(EnumDefineParam.下拉单选, "filter_dtype", "查询年份", "查询年份", System.DateTime.Now.Year.ToString(), get_filter_dtype(), true),
                    new DefineReportParam(EnumDefineParam.下拉单选, "filter_dtype2", "查询季节", "查询季节", "", get_filter_dtype2(), true),
                    new DefineReportParam(EnumDefineParam.下拉单选, "filter_dtype3", "查询大类", "查询大类", "", get_filter_dtype3(), true)
                );
            reg_entity.report_query = "Query";

            result.Data = JsonHelper.ModelToJson(reg_entity);

            return result;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();

            using (DbReport db = self.GetDbReport())
            {
                String tb;
                DATHReport da = new DATHReport();

                // This is a parameterised lookup of the session's depot by self.Depot_Id. When no
                // row matches, empty strings are passed on for both code and name and the request
                // continues.
                DbObject dbo = db.QueryItem("select depotid,s_name as depotname from b_depot where id=@id", new { id = self.Depot_Id });
                tb = da.QueryReport(db, self.Params, dbo.IsEmpty() ? "" : dbo.GetString("depotid"), dbo.IsEmpty() ? "" : dbo.GetString("depotname"));

                // Store users see depot columns and no rate columns; every other user type,
                // accounts included, gets the merchant layout with rate1 and rate2.
                if (self.UserType == EnumUserType.店铺)
                {
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields2(db, tb));
                }
                else
                {
                    result.MessageInfo = JsonHelper.ModelToJson(get_report_fields(db, tb));
                }
                // Data is a select over the built table, and both layouts use xuhao as the row
                // key.
                result.Data = "select * from " + tb;
                result.Value = "xuhao";
            }

            return result;
        }

        /// <summary>
        /// 获取单据状态
        /// </summary>
        /// <returns></returns>
        DbArray get_filter_bit_states()
        {
            DbArray arry = new DbArray();
            arry.Add(new DbObject("value", "已审核"));
            arry.Add(new DbObject("value", "已登帐"));
            return arry;
        }
        /// <summary>
        /// 获取报表-字段参数
        /// </summary>
        /// <param name="tbname"></param>
        /// <returns></returns>
        List<CloudFieldEntity> get_report_fields(DbFactory db, String tbname)
        {
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            // The djxhh_sums and kjsykt_sums entries use an eight-argument form, with "NONE" where
            // the others pass two strings and 255 as the last value. Every other entry uses the
            // nine-argument form.
            fields.AddRange(new CloudFieldEntity[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","合计",true,false,0),
                new CloudFieldEntity(100002,"merchantid","结算方编号",80,"","COUNT",true,false,0),
                new CloudFieldEntity(100003,"merchantname","结算方名称",100,"","",true,false,0),
                new CloudFieldEntity(100003,"st_year","年份",80,"","",true,false,0),
                new CloudFieldEntity(100003,"st_month","季节",80,"","",true,false,0),
                new CloudFieldEntity(100003,"st_dl","大类",80,"","",true,false,0),
                new CloudFieldEntity(100003,"rate1","当季换货率",80,"","",true,false,0),
                new CloudFieldEntity(100003,"rate2","跨季退货率",80,"","",true,false,0),

                new CloudFieldEntity(100003,"dhfh_sums","订货发货金额",80,"","",true,false,0),
                new CloudFieldEntity(100003,"bhfh_sums","补货发货金额",80,"","",true,false,0),
                new CloudFieldEntity(100003,"phfh_sums","铺货发货金额",80,"","",true,false,0),

                new CloudFieldEntity(100003,"bhhh_sums","订补当季已换金额",100,"","",true,false,0),
                new CloudFieldEntity(100003,"djyt_sums","当季换货退货金额",100,"","",true,false,0),

                new CloudFieldEntity(100003,"dbdjkh_sums","订补当季可换金额",100,"","",true,false,0),
                new CloudFieldEntity(100003,"djxhh_sums","当季需换回金额",100,"NONE",true,false,255),

                new CloudFieldEntity(100003,"kjyt_sums","订补跨季已退金额",100,"","",true,false,0),

                new CloudFieldEntity(100003,"kjsykt_sums","订补跨季可退金额",100,"NONE",true,false,255),

                new CloudFieldEntity(100009,"kqdbsh_sums","跨区调拨收货金额",100,"","",true,false,0),
                new CloudFieldEntity(100009,"kqdbfh_sums","跨区调拨发货金额",100,"","",true,false,0)
            });
            return fields;
        }
        List<CloudFieldEntity> get_report_fields2(DbFactory db, String tbname)
        {
            // Holds the same columns as get_report_fields minus rate1 and rate2, with depotid and
            // depotname in place of merchantid and merchantname.
            List<CloudFieldEntity> fields = new List<CloudFieldEntity>();
            fields.AddRange(new CloudFieldEntity[]
            {
                new CloudFieldEntity(100001,"xuhao","序号",50,"","合计",true,false,0),
                new CloudFieldEntity(100002,"depotid","店铺编号",80,"","COUNT",true,false,0),
                new CloudFieldEntity(100003,"depotname","店铺名称",100,"","",true,false,0),
                new CloudFieldEntity(100003,"st_year","年份",80,"","",true,false,0),
                new CloudFieldEntity(100003,"st_month","季节",80,"","",true,false,0),
                new CloudFieldEntity(100003,"st_dl","大类",80,"","",true,false,0),

                new CloudFieldEntity(100003,"dhfh_sums","订货发货金额",80,"","",true,false,0),
                new CloudFieldEntity(100003,"bhfh_sums","补货发货金额",80,"","",true,false,0),
                new CloudFieldEntity(100003,"phfh_sums","铺货发货金额",80,"","",true,false,0),

                new CloudFieldEntity(100003,"bhhh_sums","订补当季已换金额",100,"","",true,false,0),
                new CloudFieldEntity(100003,"djyt_sums","当季换货退货金额",100,"","",true,false,0),

                new CloudFieldEntity(100003,"dbdjkh_sums","订补当季可换金额",100,"","",true,false,0),
                new CloudFieldEntity(100003,"djxhh_sums","当季需换回金额",100,"NONE",true,false,255),

                new CloudFieldEntity(100003,"kjyt_sums","订补跨季已退金额",100,"","",true,false,0),

                new CloudFieldEntity(100003,"kjsykt_sums","订补跨季可退金额",100,"NONE",true,false,255),

                new CloudFieldEntity(100009,"kqdbsh_sums","跨区调拨收货金额",100,"","",true,false,0),
                new CloudFieldEntity(100009,"kqdbfh_sums","跨区调拨发货金额",100,"","",true,false,0)
            });
            return fields;
        }
        /// <summary>
        /// 获取查询年份
        /// </summary>
        /// <returns></returns>
        DbArray get_filter_dtype()
        {
            // Year options are b_looksub rows with code '1001', sorted by showorder descending.
            // The name is aliased to value so each row has the same value-keyed shape as the fixed
            // option lists.
            DbArray arry = new DbArray();
            // A report connection is opened and disposed for each loader, separate from the one
            // Query uses.
            using (DbReport db = self.GetDbReport())
            {
                arry = db.Query("select name as value from b_looksub where code='1001' order by showorder desc;");
            }

            return arry;
        }
        DbArray get_filter_dtype2()
        {
            // Runs the same query as the year loader but for code '1002', which fills the season
            // dropdown.
            DbArray arry = new DbArray();
            using (DbReport db = self.GetDbReport())
            {
                arry = db.Query("select name as value from b_looksub where code='1002' order by showorder desc;");
            }

            return arry;
        }
        DbArray get_filter_dtype3()
        {
            // Runs the same query again for code '1003', which fills the category dropdown.
            DbArray arry = new DbArray();
            using (DbReport db = self.GetDbReport())
            {
                arry = db.Query("select name as value from b_looksub where code='1003' order by showorder desc;");
            }

            return arry;
        }
    }
}
