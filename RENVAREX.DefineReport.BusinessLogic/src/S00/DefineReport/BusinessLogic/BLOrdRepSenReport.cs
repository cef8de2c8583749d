/*
 * Builds the parameter description for an order and replenishment shipping report by hand.
 * GetCondition puts a report type of 1, a list of eight filters and three powers into a DbObject,
 * then returns it serialized as JSON in Data.
 */
using System;
using System.Collections.Generic;

using Cloud.Public;
using Cloud.Public.Entity;

using RENVAREX.DefineReport.DataAccess;

namespace S00.DefineReport.BusinessLogic
{
    public class BLOrdRepSenReport : BaseBusiness
    {
        [ApiAttr("", "订补发情况报表参数")]
        public CloudDataEntity GetCondition()
        {
            CloudDataEntity result = new CloudDataEntity();
            DbObject res = new DbObject();
            int reportType = 1;
            List<DefineReportParam> reportParams = new List<DefineReportParam>();
            // Both dates default to self.GetDate. The order and replenishment checkboxes start
            // checked; the money, duplicate-row and order/replenishment-only boxes start clear.
            // The size column width starts at the integer 55. Every filter passes null and true as
            // its last two arguments.
            reportParams.AddRange(new DefineReportParam[] {        
            new  DefineReportParam(EnumDefineParam.DateTime, "filter_begdate", "开始时间","",self.GetDate,null, true),
            new  DefineReportParam(EnumDefineParam.DateTime, "filter_enddate", "结束时间","",self.GetDate,null, true),
            new  DefineReportParam(EnumDefineParam.CheckBox, "filter_isorder", "订货","",true,null, true),
            new  DefineReportParam(EnumDefineParam.CheckBox, "filter_isrepair", "补货","",true,null, true),
            new  DefineReportParam(EnumDefineParam.CheckBox, "filter_ismoney", "显示金额","",false,null, true),
            new  DefineReportParam(EnumDefineParam.D_INT, "filter_sizewidth", "尺码列宽","",55,null, true),
            new  DefineReportParam(EnumDefineParam.CheckBox, "filter_colwidth", "排除重复行","",false,null, true),
            new  DefineReportParam(EnumDefineParam.CheckBox, "filter_isordrep", "只包含订货/补货款式","",false,null, true)   
            });
            List<EnumDefinePower> powers = new List<EnumDefinePower>();
            powers.Add(EnumDefinePower.Secondary);
            powers.Add(EnumDefinePower.Browsing);
            powers.Add(EnumDefinePower.Export);
            res.Add("report_type", reportType);
            res.Add("report_param", reportParams);
            res.Add("report_pwoer", powers);
            result.Data = JsonHelper.ModelToJson(res);

            return result;
        }
    }
}
