/*
 * Defines and queries a cross-tabulated summary report of settlement-party discount settings.
 * GetReportParams requires only the bill-read permission and registers no filters, so Query
 * receives whatever Params the caller sends, with no declared filter behind them. The field array
 * holds each party's base attributes, one brand field used as the cross axis, and five discount
 * fields used as summary values, all referenced by numeric id when the registration is wired up.
 * Query hands Params and a report database handle to DASellDiscountReport and returns its result
 * as Data.
 */
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
     [ApiAttr("查看结算方折扣设置报表")]
    public class BLSellDiscountReport : BaseBusiness
    {
          [ApiAttr("report.define.selldiscount.get","查看结算方折扣设置报表")]
        public CloudDataEntity GetReportParams()
        {
            CloudDataEntity ret = new CloudDataEntity();
            DefineReportRegister entity = new DefineReportRegister();
            entity.bycross = true;
            entity.report_type = EnumDefineReport.DEFINE_REPORT_TYPE_SUM;
            entity.report_col_summary = false;
            // Only POWER_BILL_READ is added here, and AddFilter is never called, unlike the other
            // report definitions in this set.
            entity.AddPower(EnumDefinePower.POWER_BILL_READ);
            CustomReportFieldsArray fields = new CustomReportFieldsArray();
            // Ids run from 1001 to 1027 with 1010 absent. Only 1001 and 1022 carry a non-empty
            // expression string; all the others pass "".
            fields.AddRange(
                /* 基础字段 */
                new CustomReportFields(1001,0,"tb.merchantid","编号",80,EnumFieldSummany.SUMMANY_NO,"tb.merchantid",false,true,false,true),
                new CustomReportFields(1002,0,"tb.helpid","助记码",50,EnumFieldSummany.SUMMANY_NO,"",true,true,false),
                new CustomReportFields(1003,0,"tb.s_name","名称",80,EnumFieldSummany.SUMMANY_NO,"",true,true,false),
                new CustomReportFields(1004,0,"tb.st_area","地区",80,EnumFieldSummany.SUMMANY_NO,"",true,true,false),
                new CustomReportFields(1005,0,"tb.m_type","类别",80,EnumFieldSummany.SUMMANY_NO,"",true,true,false),
                new CustomReportFields(1006,0,"tb.p_xysums","信誉额度",80,EnumFieldSummany.SUMMANY_1,"",false,false,true),
                new CustomReportFields(1007,0,"tb.p_djsums","冻结金额",80,EnumFieldSummany.SUMMANY_1,"",false,false,true),
                new CustomReportFields(1008,0,"tb.p_pzsums","保证金",80,EnumFieldSummany.SUMMANY_1,"",false,false,true),
                new CustomReportFields(1009,0,"tb.p_pfsums","配货临时信誉额",80,EnumFieldSummany.SUMMANY_1,"",false,false,true),
                new CustomReportFields(1011,0,"tb.p_pfdate","配货临时信誉额到期时间",80,EnumFieldSummany.SUMMANY_NO,"",false,true,false),
                new CustomReportFields(1012,0,"tb.p_fhsums","发货临时信誉额",80,EnumFieldSummany.SUMMANY_1,"",false,false,true),
                new CustomReportFields(1013,0,"tb.p_fhdate","发货临时信誉额到期时间",80,EnumFieldSummany.SUMMANY_NO,"",false,true,false),
                new CustomReportFields(1014,0,"tb.p_htbegdate","合同生效日期",80,EnumFieldSummany.SUMMANY_NO,"",false,true,false),
                new CustomReportFields(1015,0,"tb.p_htenddate","合同失效日期",80,EnumFieldSummany.SUMMANY_NO,"",false,true,false),
                new CustomReportFields(1016,0,"tb.p_th_day","退货天数",80,EnumFieldSummany.SUMMANY_NO,"",false,true,false),
                new CustomReportFields(1017,0,"tb.p_dh_backrate","订货退货率",80,EnumFieldSummany.SUMMANY_NO,"",false,true,true),
                new CustomReportFields(1018,0,"tb.p_bh_backrate","补货退货率",80,EnumFieldSummany.SUMMANY_NO,"",false,true,true),
                new CustomReportFields(1019,0,"tb.p_ph_backrate","铺货退货率",80,EnumFieldSummany.SUMMANY_NO,"",false,true,true),
                new CustomReportFields(1020,0,"tb.p_dx_backrate","代销退货率",80,EnumFieldSummany.SUMMANY_NO,"",false,true,true),
                new CustomReportFields(1021,0,"tb.p_md_backrate","买断退货率",80,EnumFieldSummany.SUMMANY_NO,"",false,true,true),
                /*  横向字段 */
                new CustomReportFields(1022,0,"tb.brand_name","品牌名称",80,EnumFieldSummany.SUMMANY_NO,"max(tb.brand_code)",true,true),
                /*  统计字段 */
                new CustomReportFields(1023,0,"tb.p_dh_dis","订货折扣",80,EnumFieldSummany.SUMMANY_NO,"",false,false,true),
                new CustomReportFields(1024,0,"tb.p_bh_dis","补货折扣",80,EnumFieldSummany.SUMMANY_NO,"",false,false,true),
                new CustomReportFields(1025,0,"tb.p_ph_dis","铺货折扣",80,EnumFieldSummany.SUMMANY_NO,"",false,false,true),
                new CustomReportFields(1026,0,"tb.p_dx_dis","代销折扣",80,EnumFieldSummany.SUMMANY_NO,"",false,false,true),
                new CustomReportFields(1027,0,"tb.p_md_dis","买断折扣",80,EnumFieldSummany.SUMMANY_NO,"",false,false,true)
            );
            // All 26 fields, including the cross and summary ones, are passed as group fields, and
            // the later calls pick items out of this same array by id.
            entity.AddGroupFields(fields);
            // The brand name is the cross axis, and its expression "max(tb.brand_code)" aggregates
            // the brand code alongside it. The id 1022 must stay on that field for GetCrossItem to
            // find it.
            entity.AddCrossFields(fields.GetCrossItem(1022));
            // All five discount fields use SUMMANY_NO, unlike the SUMMANY_1 amount fields 1006 to
            // 1009 and 1012. Each id passed here must exist in the array above.
            entity.AddSummanyFields(fields.GetSummanyItem(1023),fields.GetSummanyItem(1024),
                fields.GetSummanyItem(1025),fields.GetSummanyItem(1026),fields.GetSummanyItem(1027));
            entity.report_query = "Query";
            ret.Data = JsonHelper.ModelToJson<DefineReportRegister>(entity);
            return ret;
        }
          /// <summary>
          /// 获取结算方折扣设置报表
            /// </summary>
          /// <returns></returns>
          public CloudDataEntity Query()
        {
            CloudDataEntity ret=new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DASellDiscountReport access = new DASellDiscountReport();
                // The handle is released when the using block ends, and QueryReport's result is
                // placed in Data as returned.
                ret.Data = access.QueryReport(db,self.Params);
            }
            return ret;
        }
    }
}
