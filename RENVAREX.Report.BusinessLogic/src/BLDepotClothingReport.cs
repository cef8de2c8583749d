/*
 * Builds a store-by-style report from a data source prepared by DARetailReport. RegisterReport
 * pairs the GetFields column list with registration settings whose report_query names
 * GetReportData. GetFields lists settlement columns that become null without the byviewprice flag,
 * then store, style, colour, size, business-type, quantity and list-price columns, and finally
 * shared depot and style fields. GetReportData gets a source name from DARetailReport and returns
 * a FROM clause that left-joins it to shared style and depot views, under the same aliases the
 * field expressions use.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;
using Cloud.Public.DataAccess;
using RENVAREX.Report.DataAccess;

//**************************************
//
//      店铺款式综合自定义报表(ACCEPT)
//
//**************************************
namespace RENVAREX.Report.BusinessLogic
{
    /// <summary>
    /// 自定义报表-店铺款式综合自定义报表(ACCEPT)(款码)
    /// </summary>
    [ApiAttr("报表管理-自定义报表-店铺款式综合自定义报表")]
    public class BLDepotClothingReport : BaseBusiness
    {
        /// <summary>
        /// 注册报表基本信息
        /// </summary>
        /// <returns>注册报表基本信息，自定义字段</returns>
        [ApiAttr("report.custom.depotclothing.register", "店铺款式综合自定义报表")]
        public CloudDataEntity RegisterReport()
        {
            CloudDataEntity result = new CloudDataEntity();

            DefineReportRegister report = new DefineReportRegister();
            report.AddPower(EnumDefinePower.powerViewDepot);
            report.AddPower(EnumDefinePower.powerViewPriceCol);
            report.bySelStates = false;//不修改选型
            // The value is the name of this class's GetReportData method, so the two must be kept
            // in step.
            report.report_query = "GetReportData";

            result.Data = JsonHelper.ModelToJson(GetFields());
            result.MessageInfo = JsonHelper.ModelToJson(report);
            return result;
        }

        /// <summary>
        /// 获取自定义字段
        /// </summary>
        /// <returns></returns>
        public CustomReportFieldsArray GetFields()
        {
            CustomReportFieldsArray list = new CustomReportFieldsArray();
            BLPublicReportFields bl = new BLPublicReportFields();

            DbObject para = this.self.GetDbObject;
            bool byViewCost = para.GetBoolean("byviewcost");
            bool byViewPrice = para.GetBoolean("byviewprice");

            // The settlement discount, price and amount use ids 3038, 3037 and 3039. Only these
            // three are gated by byviewprice below.
            list.AddRange(new CustomReportFields[] {
                new CustomReportFields(3038,0,"data_table.discount","折扣",60,EnumFieldSummany.SummanyDiscount,"",false,false,true,"",""),
                new CustomReportFields(3037,0,"data_table.s_price","结算价",60,EnumFieldSummany.SummanyDiscount,"",false,false,true,"",""),
                new CustomReportFields(3039,0,"data_table.spsums","结算金额",60,EnumFieldSummany.SummanySum,"",false,false,true,"",""),
            });

            if (!byViewPrice)
            {
                list.SetCalcField(3038, "null", "无结算价权限，显示为空");
                list.SetCalcField(3037, "null", "无结算价权限，显示为空");
                list.SetCalcField(3039, "null", "无结算价权限，显示为空");
            }

            // The business-type column shows formtype_name, but its seventh argument aggregates
            // formtype. This is the same pattern the size column uses with size_showorder.
            list.AddRange(new CustomReportFields[] {
                //添加主单据信息
                 new CustomReportFields(3004,0,"data_table.depotid","店铺编号",80,EnumFieldSummany.SummanyMerge,"data_table.depotid",true,true,false,"",""),
                 new CustomReportFields(3005,0,"data_table.depot_name","店铺名称",80,EnumFieldSummany.SummanyMerge,"data_table.depot_name",true,true,false,"",""),
                new CustomReportFields(3016,0,"data_table.clothingid","款号",150,EnumFieldSummany.SummanyMerge,"data_table.clothingid",true,true,false,"",""),
                new CustomReportFields(3017,0,"data_table.styleid","款式编码",120,EnumFieldSummany.SummanyMerge,"data_table.styleid",true,true,false,"",""),
                new CustomReportFields(3018,0,"data_table.style_name","款式名称",200,EnumFieldSummany.SummanyMerge,"data_table.style_name",true,true,false,"",""),
                new CustomReportFields(3019,0,"data_table.style_help","款式助记码",90,EnumFieldSummany.SummanyMerge,"data_table.style_help",true,true,false,"",""),
                new CustomReportFields(3020,0,"data_table.colorid","颜色编号",80,EnumFieldSummany.SummanyMerge,"data_table.colorid",true,true,false,"",""),
                new CustomReportFields(3021,0,"data_table.colorname","颜色名称",80,EnumFieldSummany.SummanyMerge,"data_table.colorname",true,true,false,"",""),
                new CustomReportFields(3022,0,"data_table.sizeid","款式尺码",80,EnumFieldSummany.SummanyMerge,"MAX(data_table.size_showorder)",true,true,false,"",""),
                new CustomReportFields(3023,0,"data_table.formtype_name","业务类别",80,EnumFieldSummany.SummanyMerge,"MAX(data_table.formtype)",true,true,false,"",""),
                new CustomReportFields(3024,0,"data_table.nums","数量",80,EnumFieldSummany.SummanySum,"",false,false,true,"",""),
                new CustomReportFields(3025,0,"data_table.j_price","原价",60,EnumFieldSummany.SummanyMerge,"",false,false,true,"",""),
                new CustomReportFields(3026,0,"data_table.x_price","现价",60,EnumFieldSummany.SummanyMerge,"",false,false,true,"",""),
                new CustomReportFields(3027,0,"data_table.jpsums","原价金额",80,EnumFieldSummany.SummanySum,"",false,false,true,"",""),
                new CustomReportFields(3028,0,"data_table.xpsums","现价金额",80,EnumFieldSummany.SummanySum,"",false,false,true,"","")});

            list.AddRange(bl.GetDepotFields());
            // The argument is the constant false, not byViewCost. Unlike the sending/receiving
            // report, no GetDepotFields2 columns are added here.
            list.AddRange(bl.GetStyleFields(false));
            list.AddRange(bl.GetStyleFields2(self.UserType,self.SystemParams));

            return list;
        }
        /// <summary>
        /// 获取报表数据
        /// </summary>
        /// <returns></returns>
        public CloudDataEntity GetReportData()
        {
            CloudDataEntity result = new CloudDataEntity();
            // The context's DbArray is passed with the request parameters to QueryReportData.
            DbArray byArray = self.GetDbArray;
            using (DbReport db = self.GetDbReport())
            {
                DAPublicReportFields dalevel = new DAPublicReportFields();
                DARetailReport dal = new DARetailReport();
                // The returned name is substituted for {0} and becomes data_table in the FROM
                // clause.
                string name = dal.QueryReportData(db, self.Params, byArray);
                result.Data = string.Format(
@"FROM {0} AS data_table 
left join view_report_base_style AS base_style on data_table.style_id=base_style.id 
left join view_report_base_depot_one AS base_merc_one on base_merc_one.id=data_table.depot_id",name);
            }
            // The joins are left joins to views rather than temp tables, so a data row with no
            // matching style or depot stays in the result with nulls in the joined columns. The
            // aliases base_style and base_merc_one match those the shared field lists expect.
            return result;
        }
    }
}
