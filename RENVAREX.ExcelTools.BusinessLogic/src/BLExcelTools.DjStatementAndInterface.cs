/*
 * Builds the data behind the Excel tool's export endpoints. One endpoint produces the deposit
 * statement, and the other turns a single bill opened from a front-end screen into head and foot
 * sections. Both endpoints open a database context, hand the reading to PublicExport, and return
 * the outcome as JSON in CloudDataEntity.Data. The deposit statement first reads the company name
 * from the master database and only then opens the business database. The interface export picks a
 * bill table from the menu id and builds its foot lines from that bill's fields.
 */
using System.Data;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic.system;
using RENVAREX.ExcelTools.DataAccess;

namespace RENVAREX.ExcelTools.BusinessLogic
{
    /// <summary>
    /// EXCEl工具
    /// </summary>
    public partial class BLExcelTools : BaseBusiness
    {
        #region 订金对账单
        /// <summary>
        /// Returns the deposit statement export as JSON. The request parameters in self.Params go
        /// to PublicExport.DjStatementExport as they are, so any filtering happens there.
        /// </summary>
        [ApiAttr("business.exceltools.dj.statement.add", "订金对账单导出Excel")]
        public CloudDataEntity DjStatementToExcel()
        {
            CloudDataEntity result = new CloudDataEntity();
            // Declared outside both using blocks because it is filled in the master database scope
            // and used in the business database scope.
            string companyName = "";

            // The master context is disposed before the business context is opened, so the two are
            // never held at the same time.
            using (DbMaster db = self.GetDbMaster())
            {
                Cloud.Public.BusinessLogic.system.BLSystem system = new Cloud.Public.BusinessLogic.system.BLSystem();
                companyName = system.CompanyName(db);
            }

            using (DbBase db = self.GetDbBase())
            {
                PublicExport publicExport = new PublicExport();
                result.Data = JsonHelper.ModelToJson(publicExport.DjStatementExport(db, self.Params, companyName));
            }
            return result;
        }
        #endregion

        #region 前端界面导出EXCEL外接

        /// <summary>
        /// Exports the bill named by the id parameter and chooses its table from menuid. Several
        /// menu ids share one table, so a new screen is added by putting its id into the matching
        /// group.
        /// </summary>
        [ApiAttr("business.exceltools.interface.business.exceltool", "前端界面导出EXCEL外接")]
        public CloudDataEntity InterfaceToExcel()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {

                string billid = self.Get("id").Value;
                // menuid drives all the dispatch below. An id outside every group leaves dataobj
                // as the empty DbObject created further down, and no bill is read.
                int mid = self.Get("menuid").ToInt32();
                
                PublicExport export = new PublicExport();
                DbObject jsonobj = new DbObject();
                DbArray jsonhead = new DbArray();
                DbArray jsonfoot = new DbArray();
                DbObject dataobj = new DbObject();
                // The ids in this switch, the two if statements and the second switch do not
                // overlap. So at most one GetBillInfo call runs, even though each branch assigns
                // dataobj.
                switch (mid)
                {
                    case 1020101:
                    case 1020102:
                    case 1020103:
                    case 1020104:
                    case 1020105:
                    case 2001004:
                    case 2001005:
                    case 3001001:
                    case 3001002:
                    case 3001005:
                    case 3001006:
                    case 3001007:
                        dataobj = export.GetBillInfo(db, billid, "u_indent");
                        break;
                }
                // Checked after the first switch, but since the id sets are disjoint the order of
                // these checks does not change which table is read.
                if (mid == 1021001 || mid == 3001008) dataobj = export.GetBillInfo(db, billid, "u_quota");
                if (mid == 1021002 || mid == 3001009) dataobj = export.GetBillInfo(db, billid, "u_sell");
                // Each case group below maps its menu ids to the bill table named in the call. The
                // trailing comment on the first case of a group names that table.
                switch (mid)
                {
                    case 1021008:
                    case 1021009:
                    case 3001021:
                    case 3001020:
                        dataobj = export.GetBillInfo(db, billid, "u_retail");
                        break;
                    
                    case 1022001:// u_moveplan 报移报损计划单
                    case 3001017:
                    case 1022002:
                    case 3001038:
                        dataobj = export.GetBillInfo(db, billid, "u_moveplan");
                        break;
                    
                    case 1022003:// u_move 报移报损单
                    case 2001006:
                    case 3001018:
                        dataobj = export.GetBillInfo(db, billid, "u_move");
                        break;
                    
                    case 1022005:// u_msell 报移报损销售发票
                    case 2001008:
                    case 3001036:
                    case 3001039:
                        dataobj = export.GetBillInfo(db, billid, "u_msell");
                        break;
                    
                    case 1023001:// u_outindentsq 委外订单
                    case 1023002:
                    case 2001011:
                    case 3001003:
                    case 3001012:
                    case 3001013:
                        dataobj = export.GetBillInfo(db, billid, "u_outindentsq");
                        break;
                    
                    case 1023003:// u_outindentchk委外订单审核
                    case 3001014:
                        dataobj = export.GetBillInfo(db, billid, "u_outindentchk");
                        break;
                    
                    case 1023004:// u_outindentset 委外订单关闭
                    case 2001012:
                    case 3001004:
                    case 3001015:
                        dataobj = export.GetBillInfo(db, billid, "u_outindentset");
                        break;
                    
                    case 1020113:// u_inventory 盘盈单
                    case 1020114:// u_inventory 盘亏单
                    case 1020117 :// u_inventory盘点调整
                    case 2001013:
                    case 2001014:
                    case 2001017:
                    case 3001022:
                    case 3001023:
                    case 3001024:
                        dataobj = export.GetBillInfo(db, billid, "u_inventory");
                        break;
                    
                    case 1020106://u_plan 计划订单
                        dataobj = export.GetBillInfo(db, billid, "u_plan");
                        break;
                    
                    case 1020115:// u_make 制造单
                        dataobj = export.GetBillInfo(db, billid, "u_make");
                        break;
                    
                    case 1020107:// u_plansked 调度明细
                        dataobj = export.GetBillInfo(db, billid, "u_plansked");
                        break;
                    
                    case 1020108:// u_indepotplan 委外入库调度
                        dataobj = export.GetBillInfo(db, billid, "u_indepotplan");
                        break;
                    
                    case 1020109:// u_indepot 委外入库
                        dataobj = export.GetBillInfo(db, billid, "u_indepot");
                        break;
                    
                    case 1020110:// u_outdepotplan 委外出库调度
                        dataobj = export.GetBillInfo(db, billid, "u_outdepotplan");
                        break;
                    
                    case 1020111:// u_outdepot 委外出库
                        dataobj = export.GetBillInfo(db, billid, "u_outdepot");
                        break;
                }

                // 结尾部分
                jsonfoot.Add(new DbObject("key", "金额：" + dataobj.GetString("amount") + "【" + dataobj.GetDouble("spsums") + "】"));
                // The comment field becomes the second foot line, so foot always holds these two
                // entries in this order.
                jsonfoot.Add(new DbObject("key", "备注：" + dataobj.GetString("comment")));

                // head and foot are each passed through JsonHelper.ModelToJson and nested under
                // those keys. The outer object is then serialized into result.Data.
                jsonobj.Add("head", JsonHelper.ModelToJson(jsonhead));
                jsonobj.Add("foot", JsonHelper.ModelToJson(jsonfoot));

                result.Data = JsonHelper.ModelToJson(jsonobj);
                #endregion
            }
            return result;
        }
    }
}
