/*
 * Validates an uploaded one-dimensional Excel sheet for bill-based import and returns the name of
 * the temp table that holds the results. The request's filter_tmbox_excel flag picks one of two
 * paths. The TM/box path reads the sheet with the TM/box reader, loads it into a temp table, and
 * runs the TM/box validity check. The bill path uses the general reader and a bill-link temp
 * table, then runs extra non-negative-quantity checks chosen by menuid and system parameters. Both
 * paths finish with the permission check, and all work happens inside one transaction on one
 * connection.
 */
using RENVAREX.ExcelTools.DataAccess;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.ExcelTools.BusinessLogic
{
    public partial class BLExcelTools : Cloud.Public.Entity.BaseBusiness
    {
        #region 一维Excel按单导入获取校验数据公共处理接口

        /// <summary>
        /// 一维Excel按单导入获取校验数据公共处理接口
        /// </summary>
        /// <returns></returns>
        [Cloud.Public.ApiAttr("business.exceltools.onedimen.bill.get", "一维Excel按单导入获取校验数据公共处理接口")]
        public Cloud.Public.CloudDataEntity GetOneDiMenByBill()
        {
            // Only Data is set on success, and it holds strExcelTable, the temp table name that
            // every check is given; the check outcomes are not copied into the result itself.
            Cloud.Public.CloudDataEntity result = new Cloud.Public.CloudDataEntity();
            //单据
            int intMenuId = self.Get("menuid").ToInt32();
            //文件物理地址
            string strFileUrl = self.Get("fileurl").Value;
            //导入笔数
            int intSizeCount = self.Get("sizecount").ToInt32();
            //无效行数
            int int_invalid_cunt = self.Get("invalid_cunt").ToInt32();
            //filter_tmbox_excel为true为TM、箱号
            string str_filter_tmbox_excel = strFileUrl;

            //公共导入操作类
            PublicExcelHandler pbExcelHandle = new PublicExcelHandler();

            //Excel表报错操作临时表
            string strExcelTable = self.GetTempTable;

            // The using block disposes the connection whether the method returns normally or an
            // exception escapes from any step below.
            using (var db = self.GetDbBase())
            {
                // Both readers, the temp-table loads and every check share this transaction. A
                // thrown ResultException, such as the empty-sheet case, leaves the method before
                // Commit runs.
                db.BeginTransaction();

                //判断是否启用TM、箱号Excel表判断导入条件
                if (self.Get("filter_tmbox_excel").ToBool())
                {
                    //Excel Tm箱号导入
                    DbArray DataTableTM = pbExcelHandle.GetDataTableTmBoxOneDiMen(str_filter_tmbox_excel);

                    //Excel表数据为空
                    if (DataTableTM.Count == 0) throw new Cloud.Public.Entity.ResultException("Excel表数据为空！");

                    //导入TM临时表
                    string tempTMTable = self.GetTempTable;
                    //创建TM临时表
                    pbExcelHandle.DataTempByTmBox(db, DataTableTM, tempTMTable);

                    //进行Excel表数据操作校验判断
                    pbExcelHandle.CheckDataValidByTmBox(db, strExcelTable, tempTMTable, int_invalid_cunt, self.Params);
                    //按权限检测Excel表数据
                    pbExcelHandle.CheckPowerByStyle(db, strExcelTable, self.Params);
                }
                else
                {
                    //Excel Data
                    DbArray DataTable = pbExcelHandle.GetDataTableOneDiMen(strFileUrl);
                    //Excel表数据为空
                    if (DataTable.Count == 0) throw new Cloud.Public.Entity.ResultException("Excel表数据为空！");
                    //导入临时表
                    string tempTable = self.GetTempTable;
                    //创建临时表
                    pbExcelHandle.DataTempByBill(db, DataTable, tempTable);

                    //单据关联临时表
                    string tempBillTable = self.GetTempTable;
                    //进行Excel表数据操作校验判断
                    pbExcelHandle.CheckDataValidByBill(db, strExcelTable, tempTable, int_invalid_cunt, intMenuId, tempBillTable, self.Params,"一维");
                    //按权限检测Excel表数据
                    pbExcelHandle.CheckPowerByStyle(db, strExcelTable, self.Params);

                    #region 业务检测
                    //只允收当前入库量大于0的单据出口确认
                    if (intMenuId == 1020101 || intMenuId == 1020102 || intMenuId == 1020103 || intMenuId == 1020104 || intMenuId == 1020105 || intMenuId == 2001004 || intMenuId == 2001005 || intMenuId == 3001001 || intMenuId == 3001002 || intMenuId == 3001005 || intMenuId == 3001006 || intMenuId == 3001007)
                    {
                        //当前入库量大于0的单据出口确认 判断
                        if (self.SystemParams.GetBoolean("P1002001") == true)
                        {
                            // The menu-id groups in this region have no id in common, so a request
                            // runs CheckNumsNegative at most once. Each group has its own system
                            // parameter. For example, menuid 1020103 with P1002001 false skips the
                            // check, and a menuid outside every group gets no business check.
                            pbExcelHandle.CheckNumsNegative(db, strExcelTable, self.Params);
                        }
                    }

                    //接送任务现场安排单不允许当前入库量小于0
                    if (intMenuId == 1021001 || intMenuId == 3001008)
                    {
                        //接送任务现场安排单不允许当前入库量小于0 判断
                        if (self.SystemParams.GetBoolean("P1002002") == true)
                        {
                            // Reached only for menuid 1021001 or 3001008, and only when P1002002
                            // is true. The call takes the same arguments as every other branch;
                            // only the gating parameter differs.
                            pbExcelHandle.CheckNumsNegative(db, strExcelTable, self.Params);
                        }
                    }

                    //接送任务取送车管理单不允许当前入库量小于0
                    if (intMenuId == 1021002 || intMenuId == 3001009)
                    {
                        //接送任务取送车管理单不允许当前入库量小于0 判断
                        if (self.SystemParams.GetBoolean("P1002028") == true)
                        {
                            // Gated by P1002028. Menu ids 1021002 and 3001009 follow the same
                            // pattern as the previous branch, differing only in which system
                            // parameter enables them.
                            pbExcelHandle.CheckNumsNegative(db, strExcelTable, self.Params);
                        }
                    }

                    //出场凭证单提货派送装车管理单不允许当前入库量小于0
                    if (intMenuId == 1022001 || intMenuId == 3001017)
                    {
                        //出场凭证单提货派送装车管理单不允许当前入库量小于0 判断
                        if (self.SystemParams.GetBoolean("P1002003") == true)
                        {
                            // Gated by P1002003, for menu ids 1022001 and 3001017.
                            pbExcelHandle.CheckNumsNegative(db, strExcelTable, self.Params);
                        }
                    }

                    //出场凭证单直提派送装车管理单不允许当前入库量小于0
                    if (intMenuId == 1022002 || intMenuId == 3001038)
                    {
                        //出场凭证单直提派送装车管理单不允许当前入库量小于0 判断
                        if (self.SystemParams.GetBoolean("P1002004") == true)
                        {
                            // Gated by P1002004, for menu ids 1022002 and 3001038.
                            pbExcelHandle.CheckNumsNegative(db, strExcelTable, self.Params);
                        }
                    }

                    //提货申请单拉货运输装车管理单不允许当前入库量小于0
                    if (intMenuId == 1022003 || intMenuId == 2001006 || intMenuId == 3001018)
                    {
                        //提货申请单拉货运输装车管理单不允许当前入库量小于0 判断
                        if (self.SystemParams.GetBoolean("P1002026") == true)
                        {
                            // Gated by P1002026. This group covers three ids, one from each of the
                            // 102xxxx, 2001xxx and 3001xxx ranges.
                            pbExcelHandle.CheckNumsNegative(db, strExcelTable, self.Params);
                        }
                    }

                    //提货申请单整车进出场装车管理单不允许当前入库量小于0
                    if (intMenuId == 1022005 || intMenuId == 2001008 || intMenuId == 3001036 || intMenuId == 3001039)
                    {
                        //提货申请单整车进出场装车管理单不允许当前入库量小于0 判断
                        if (self.SystemParams.GetBoolean("P1002027") == true)
                        {
                            // Gated by P1002027. This group covers four ids, including two from
                            // the 3001xxx range.
                            pbExcelHandle.CheckNumsNegative(db, strExcelTable, self.Params);
                        }
                    }

                    //配板单一二级卸货管理、配板单一级卸货管理、入库通知单入库管理、查验入库管理装车管理单不允许当前入库量小于0
                    if (intMenuId == 1023001 || intMenuId == 1023002 || intMenuId == 2001011 || intMenuId == 3001003 || intMenuId == 3001012 || intMenuId == 3001013)
                    {
                        //配板单一二级卸货管理、配板单一级卸货管理、入库通知单入库管理、查验入库管理装车管理单不允许当前入库量小于0 判断
                        if (self.SystemParams.GetBoolean("P1002005") == true)
                        {
                            // Gated by P1002005. This is the largest group after the first, with
                            // six ids.
                            pbExcelHandle.CheckNumsNegative(db, strExcelTable, self.Params);
                        }
                    }

                    //查验管理单查验管理装车管理单不允许当前入库量小于0
                    if (intMenuId == 1023003 || intMenuId == 3001014)
                    {
                        //查验管理单查验管理装车管理单不允许当前入库量小于0 判断
                        if (self.SystemParams.GetBoolean("P1002035") == true)
                        {
                            // Gated by P1002035, for menu ids 1023003 and 3001014.
                            pbExcelHandle.CheckNumsNegative(db, strExcelTable, self.Params);
                        }
                    }

                    //理货管理单、理货管理（无头件）装车管理单不允许当前入库量小于0
                    if (intMenuId == 1023004 || intMenuId == 2001012 || intMenuId == 3001004 || intMenuId == 3001015)
                    {
                        //理货管理单、理货管理（无头件）装车管理单不允许当前入库量小于0 判断
                        if (self.SystemParams.GetBoolean("P1002036") == true)
                        {
                            // Gated by P1002036. This is the last group; when the TM/box flag is
                            // set, none of these groups run at all.
                            pbExcelHandle.CheckNumsNegative(db, strExcelTable, self.Params);
                        }
                    }
                    #endregion
                }

                // Commit is reached only after the sheet was non-empty and every check for the
                // chosen path returned without throwing, so the temp tables and their contents are
                // committed together.
                db.Commit();

                //输出Excel校验临时表
                result.Data = strExcelTable;
                // The caller gets back only the temp table name, and must read the check outcomes
                // from that table by that name.
                return result;
            }
        }
        #endregion
    }
}
