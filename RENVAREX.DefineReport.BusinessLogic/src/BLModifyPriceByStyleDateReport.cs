/*
 * Registers and serves a price-adjustment report that lists, per store and style, the adjustment
 * document with its original, current, discount and unit prices. ModifyPriceByStyleDate builds the
 * registration from depot and role permissions, two date filters and a business-type combo box
 * filled by businesstypelist. The query method reads the chosen business type, gets the matching
 * source from DAModifyPriceByStyleDateReport, and returns SELECT text plus the column layout from
 * ModifyPriceByStyleDateFilter. The three business-type strings must be spelled the same in all
 * three places.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;
namespace RENVAREX.DefineReport.BusinessLogic
{
    //调价查询-按指定时间查款式调价
    [ApiAttr("调价查询-按指定时间查款式调价")]
    public class BLModifyPriceByStyleDateReport : BaseBusiness
    {
        //查询按指定时间查款式调价
        [ApiAttr("report.define.modifypricebystyledate.register", "按指定时间查款式调价")]
        public CloudDataEntity ModifyPriceByStyleDate()
        {
            var result = new CloudDataEntity();

            var registerReport = new DefineReportRegister();

            registerReport.report_type = EnumDefineReport.Power;

            registerReport.AddPower(EnumDefinePower.Depot);
            registerReport.AddPower(EnumDefinePower.Role);

            // filter_date gets no default value, while filter_appointdate defaults to the current
            // moment. The combo defaults to "零售调价", the first entry of businesstypelist.
            registerReport.AddFilter(new[] {
                new DefineReportParam(EnumDefineParam.Date, "filter_date", "按日期查询", "查询条件",null,null, false),
                new DefineReportParam(EnumDefineParam.Date, "filter_appointdate", "指定结束日期", "查询条件", DateTime.Now, null, true),
                new DefineReportParam(EnumDefineParam.Combox, "businesstype", "业务选择", "查询条件", "零售调价", businesstypelist(), true),
            });

            // Holds the name of the query method of this class, spelled exactly as that method is,
            // "Quert" included.
            registerReport.report_query = "ModifyPriceByStyleDateQuert";

            result.Data = JsonHelper.ModelToJson<DefineReportRegister>(registerReport);

            return result;
        }

        /// <summary>
        /// Column ids run from 100001001 to 100001012 in display order. Color columns 006 and 007
        /// are dropped only for "发货调价", so that choice gives ten columns and the other two give
        /// twelve.
        /// </summary>
        public List<CloudFieldEntity> ModifyPriceByStyleDateFilter()
        {
            var filterArray = new List<CloudFieldEntity>();

            filterArray.AddRange(new CloudFieldEntity[] {
                new CloudFieldEntity(100001001,"id","序号",40,"","",true,false,EnumFieldSummany.None),
                new CloudFieldEntity(100001002,"depot_code","店铺编号",60,"","",true,false,EnumFieldSummany.None),
                new CloudFieldEntity(100001003,"depot_name","店铺名称",80,"","",true,false,EnumFieldSummany.None),
                new CloudFieldEntity(100001004,"style_code","款式编号",80,"","",true,false,EnumFieldSummany.None),
                new CloudFieldEntity(100001005,"style_name","款式名称",60,"","",true,false,EnumFieldSummany.None),
               
            });

            if (self.Params.Get("businesstype").Value != "发货调价") 
                filterArray.AddRange(new CloudFieldEntity[] {
                    new CloudFieldEntity(100001006,"color_code","颜色编号",80,"","",true,false,EnumFieldSummany.None),
                    new CloudFieldEntity(100001007,"color_name","颜色名称",60,"","",true,false,EnumFieldSummany.None),
                
                });
            filterArray.AddRange(new CloudFieldEntity[] {  
                new CloudFieldEntity(100001008,"business_code","销售调价单号",160,"","",true,false,EnumFieldSummany.None),
                new CloudFieldEntity(100001009,"j_price","原价",60,"","",true,false,EnumFieldSummany.None),
                new CloudFieldEntity(100001010,"x_price","现价",60,"","",true,false,EnumFieldSummany.None),
                new CloudFieldEntity(100001011,"discount","折扣",60,"","",true,false,EnumFieldSummany.None),
                new CloudFieldEntity(100001012,"s_price","目前单价",60,"","",true,false,EnumFieldSummany.None),
            });
            return filterArray;
        }

        public CloudDataEntity ModifyPriceByStyleDateQuert()
        {
            using (var report = self.GetDbReport())
            {
                var result = new CloudDataEntity();

                var da_modifyPriceByStyleDate = new DAModifyPriceByStyleDateReport();
                // Each branch pairs one combo value with one data-access method. Its return is
                // placed after "select * from ", so Data carries SQL text rather than rows. A
                // value matching none of the three leaves Data unset.
                if (self.Params.Get("businesstype").Value == "零售调价")
                {
                    result.Data = "select * from " + da_modifyPriceByStyleDate.GetSaleModifyPrice(report, self.Params);
                }
                else if (self.Params.Get("businesstype").Value == "发货调价")
                {
                    result.Data = "select * from " + da_modifyPriceByStyleDate.GetOutModifyPrice(report, self.Params);
                }
                else if (self.Params.Get("businesstype").Value == "零售定价")
                {
                    result.Data = "select * from " + da_modifyPriceByStyleDate.GetSaleFixedPrice(report, self.Params);
                }

               
                // "id" is the first column defined in ModifyPriceByStyleDateFilter.
                result.Value = "id";

                result.MessageInfo = JsonHelper.ModelToJson(this.ModifyPriceByStyleDateFilter());

                return result;
            }
        }

        /// <summary>
        /// Each option is an object with a single "value" key; these are the strings compared in
        /// the query and the column filter.
        /// </summary>
        public DbArray businesstypelist()
        {
            return new DbArray(
                       new DbObject("value", "零售调价"),
                       new DbObject("value", "发货调价"),
                       new DbObject("value", "零售定价")
                   );
        }

    }
}
