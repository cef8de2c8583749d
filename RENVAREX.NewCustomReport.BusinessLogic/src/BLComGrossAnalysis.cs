/*
 * Defines a month-by-month gross-profit report per store. GetReport returns a registration with
 * the report type, permission scopes and a begin/end date filter, and names Query as the data
 * method. Query first asks the data-access layer for the months in range, then builds the report
 * into a second temp table. The same month list drives get_report_fields, so generated column
 * names line up with the data columns. The response carries a select statement rather than rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public.Entity;
using System.Data;
using RENVAREX.NewCustomReport.DataAccess;
using Cloud.Public;

namespace RENVAREX.NewCustomReport.BusinessLogic
{
    /// <summary>
    /// 部门专员毛利分析
    /// </summary>
    [ApiAttr("固定报表-部门专员毛利分析")]
    public class BLComGrossAnalysis : BaseBusiness
    {
        /// <summary>
        /// 获取报表
        /// </summary>
        [ApiAttr("report.department.comgrossanalysis.get", "部门专员毛利分析")]
        public CloudDataEntity GetReport()
        {
            CloudDataEntity entity = new CloudDataEntity();
            DefineReportRegister report = new DefineReportRegister();
            report.report_type = EnumDefineReport.财务分析;
            report.AddPower(EnumDefinePower.店铺专区);
            report.AddPower(EnumDefinePower.品牌);
            #region 查询条件
            // The begin date defaults to the first day of the current month, formatted yyyy-MM-01,
            // and the end date defaults to the current moment.
            report.AddFilter(new DefineReportParam[] { 
                new DefineReportParam(EnumDefineParam.DATETIME,"filter_begdate","开始日期","查询条件", DateTime.Now.ToString("yyyy-MM-01"), null,true),
                new DefineReportParam(EnumDefineParam.DATETIME,"filter_enddate","结束日期","查询条件", DateTime.Now,null, true)
            });
            #endregion
            // This string matches the name of the Query method below.
            report.report_query = "Query";
            entity.Data = JsonHelper.ModelToJson<DefineReportRegister>(report);
            return entity;
        }
        /// <summary>
        /// 获得字段
        /// </summary>
        /// <param name="arr"></param>
        /// <returns></returns>
        private CustomReportFieldsArray get_report_fields(DbArray arr)
        {
            CustomReportFieldsArray lst = new CustomReportFieldsArray();
            lst.AddRange(new CustomReportFields[] { 
                new CustomReportFields("xuhao","序号",55,EnumFieldSummany.NONE,"",""),
                new CustomReportFields("depot_code","店铺编号",80,EnumFieldSummany.NONE,"",""),
                new CustomReportFields("depot_name","店铺名称",90,EnumFieldSummany.NONE,"",""),
                new CustomReportFields("depot_cla","店铺分级",90,EnumFieldSummany.NONE,"",""),
               new CustomReportFields("depot_com","专员分区",80,EnumFieldSummany.NONE,"","")});
            // Each month row adds six columns. Their names are a prefix plus the months value, and
            // their captions are the month, a pipe, then the label. A months value of "M1" gives
            // fields slM1, xsM1, dpM1, cbM1, mlM1 and mllM1 with captions such as "M1|毛利". An
            // empty arr leaves only the fixed and total columns.
            foreach (DbObject obj in arr)
            {
                lst.AddRange(new CustomReportFields[] { 
                    new CustomReportFields("sl"+obj.GetString("months"),obj.GetString("months")+"|销售数量",100,EnumFieldSummany.NONE,"",""),
                    new CustomReportFields("xs"+obj.GetString("months"),obj.GetString("months")+"|销售结算金额",100,EnumFieldSummany.NONE,"",""),
                    new CustomReportFields("dp"+obj.GetString("months"),obj.GetString("months")+"|销售吊牌金额",100,EnumFieldSummany.NONE,"",""),
                    new CustomReportFields("cb"+obj.GetString("months"),obj.GetString("months")+"|成本金额",88,EnumFieldSummany.NONE,"",""),
                    new CustomReportFields("ml"+obj.GetString("months"),obj.GetString("months")+"|毛利",88,EnumFieldSummany.NONE,"",""),
                    new CustomReportFields("mll"+obj.GetString("months"),obj.GetString("months")+"|毛利率%",88,EnumFieldSummany.NONE,"",""),
                    });
            }
            // Six total columns close the layout. Every field in this method uses
            // EnumFieldSummany.NONE, so no column asks for a summary row.
            lst.AddRange(new CustomReportFields[] { 
                new CustomReportFields("totalsl","合计|销售数量",88,EnumFieldSummany.NONE,"",""),
                new CustomReportFields("totalxs","合计|销售结算金额",88,EnumFieldSummany.NONE,"",""),
                new CustomReportFields("totaldp","合计|销售吊牌金额",88,EnumFieldSummany.NONE,"",""),
                new CustomReportFields("totalcb","合计|成本金额",88,EnumFieldSummany.NONE,"",""),
                new CustomReportFields("totalml","合计|毛利",88,EnumFieldSummany.NONE,"",""),
                new CustomReportFields("totalmll","合计|毛利率%",88,EnumFieldSummany.NONE,"","")
            });
            return lst;
        }
        /// <summary>
        /// 获取报表数据
        /// </summary>
        /// <returns></returns>

        public CloudDataEntity Query()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DAComGrossAnalysis da = new DAComGrossAnalysis();
                string temp1 = self.GetTempTable;
                // The month list must be fetched before the report, because GetRepot1 and
                // get_report_fields both take arr to produce the per-month columns.
                DbArray arr = da.GetMonth(db, self.Params, temp1);
                string temp2 = self.GetTempTable;
                // Data holds a select statement over the table name GetRepot1 returns, not the
                // rows themselves. Value names xuhao as the key column.
                entity.Data = "select * from " + da.GetRepot1(db, self.Params, temp2, arr);
                entity.Value = "xuhao";
                entity.MessageInfo = JsonHelper.ModelToJson<CustomReportFieldsArray>(get_report_fields(arr));
            }
            return entity;
        }
    }
}
