/*
 * Builds a per-order report of payment methods in which each payment method becomes its own
 * column. GetReportParams registers a k2 report with start and end date filters, and adds the
 * RetailQuery permission only for users who are not administrators. Query chains four data-access
 * calls, each feeding the next: the main select, a column query derived from it, the count of
 * columns, and then either the column rows plus the pivot SQL or an exception when there are none.
 * get_report_fields places the dynamic payment columns between a fixed leading group and a fixed
 * trailing group.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using Cloud.Public.Entity;

using Cloud.Public;

using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    /// <summary>
    /// 按单查询收款方式明细
    /// </summary>
    [ApiAttr("按单查询收款方式明细报表")]
    public class BLRetailSkfsNewReport : BaseBusiness
    {
        #region  获取列参数

        /// <summary>
        /// 获取报表列属性
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.define.retailskfsnewreport.get" , "按单查询收款方式明细报表")]
        public CloudDataEntity GetReportParams()
        {
            var result = new CloudDataEntity();
            DefineReportRegister model = new DefineReportRegister();
            model.report_type = EnumDefineReport.k2;
            // Administrators get no permission requirement; every other user type needs
            // RetailQuery.
            if ( !(self.Params.UserType == EnumUserType.Administrator) )
            {
                model.AddPower( EnumDefinePower.RetailQuery );
            }

            //自定义查询条件
            model.AddFilter( new DefineReportParam[]{
                 new DefineReportParam(EnumDefineParam.Date ,"filter_begdate","开始日期","查询条件" ,DateTime.Now.ToString("yyyy-MM-01") ),
                  new DefineReportParam(EnumDefineParam.Date ,"filter_enddate","结束日期","查询条件" ,DateTime.Now ),
            }
            );

            model.report_query = "Query";// 查询 列表对应 function
            result.Data = JsonHelper.ModelToJson( model );
            return result;
        }
        #endregion

        #region  报表查询

        public CloudDataEntity Query()
        {
            var result = new CloudDataEntity();
            using ( var db = self.GetDbReport() )
            {
                var da = new DARetailSkfsNewReport();
                // The order matters. The column query is derived from the main select, and both
                // strings are needed again for the pivot step.
                string select = da.QueryMainReport( db , self.Params );
                string query = da.QueryColumn( db , select );
                int query_number = da.QueryColumnNumber( db , query );
                // A column count of zero stops the report with the 没有销售数据 exception instead of
                // returning an empty result. Column rows are fetched only when the count is
                // positive.
                if ( query_number > 0 )
                {
                    var rises_arr = da.QueryColumnData( db , query );
                    // The field list depends on the column rows, so MessageInfo differs between
                    // calls whenever the set of payment methods in the data differs.
                    result.MessageInfo = JsonHelper.ModelToJson( get_report_fields( rises_arr ) );
                    // The pivot text is wrapped as a derived table aliased tb. The column count
                    // and the column query are passed along so the pivot can expand one column per
                    // payment method.
                    result.Data = "select * from " + da.QueryData_Pivot( db , select , query , query_number , self.Params ) + " as tb";
                    result.Value = "xuhao";
                }
                else
                {
                    throw new ResultException( "没有销售数据！" );
                }
            }
            return result;
        }

        #endregion

        #region 获取报表动态字段

        /// <summary>
        /// Columns appear in the order they are appended: the fixed sales group first, then the
        /// payment columns built from rises_arr, then the fixed trailing group.
        /// </summary>
        private CustomReportFieldsArray get_report_fields( DbArray rises_arr )
        {
            CustomReportFieldsArray result = new CustomReportFieldsArray();
            result.AddRange( new CustomReportFields[]{
                new CustomReportFields("xuhao","序号" ,80,EnumFieldSummany.count),
                new CustomReportFields("set_date","销售日期",80),
                new CustomReportFields("sure_date","登账日期",80),
                new CustomReportFields("cr_date","制单日期",80),
                new CustomReportFields("code","单据编号",160),
                new CustomReportFields("selltype","单据类型",75),
                new CustomReportFields("depotid","店铺编号",75),
                new CustomReportFields("depot_name","店铺名称",75),
                new CustomReportFields("znums","销售数量",75,EnumFieldSummany.sum),
                new CustomReportFields("fcalcsums","实销金额",75,EnumFieldSummany.sum),
                new CustomReportFields("xssums","虚销金额",75,EnumFieldSummany.sum),
                new CustomReportFields("spsums","结算金额",75,EnumFieldSummany.sum),
                new CustomReportFields("xpsums","现价金额",75,EnumFieldSummany.sum),
                new CustomReportFields("ssums","实收金额",75,EnumFieldSummany.sum),
                new CustomReportFields("zlsums","找零金额",75,EnumFieldSummany.sum)
            } );

            var BllRisesFields = new BLPublicReportRisesFields();
            // The shared helper appends columns to result in place, from rises_arr rows. It
            // receives the key col_field, the caption 收款方式, the name key skfs_name, a true flag,
            // the total key skfs_total, width 75 and sum summaries.
            BllRisesFields.SingleRisesFields( result , rises_arr , "col_field" , "收款方式" , "skfs_name" , true , "skfs_total" , 75 , EnumFieldSummany.sum );

            // Appended after the helper runs, so these columns always follow the payment columns.
            result.AddRange( new CustomReportFields[]{
                new CustomReportFields("comment","单据备注",200),
                new CustomReportFields("empname","营业员",200),
                new CustomReportFields("sure_time","登账时间",200),
                new CustomReportFields("sales_code","促销活动编号",200),
                new CustomReportFields("sales_name","促销活动名称",200),
                new CustomReportFields("sc_sums","开票金额",200,EnumFieldSummany.sum),
                new CustomReportFields("bill","自编号",200)
            } );


            return result;
        }
        #endregion
    }
}
