/*
 * Implements three Excel import endpoints and two private helpers. GetPluginInfo and
 * AddPowerSelect read one sheet of the uploaded file at fileurl into a table in the temp database.
 * They then validate those rows into another table named by self.GetTempTable and return that
 * table name in entity.Data. AddPluginInfo later receives that name back as invalid_temp and
 * inserts its rows into the base database inside one transaction, so the get call must come before
 * the add call. Which routines run depends on the request parameters menuid, bytype, business_type
 * and dtype.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.ExcelTools.DataAccess;

namespace RENVAREX.ExcelTools.BusinessLogic
{
    public partial class BLExcelTools : BaseBusiness
    {
        [ApiAttr("business.exceltools.plugin.get", "获取Excel插件导入")]
        public CloudDataEntity GetPluginInfo()
        {
            var entity = new CloudDataEntity();
            // Only 1010036 triggers validation; for any other menuid ResultTempTable stays empty
            // and that empty name is returned.
            var menuid = self.Get("menuid").ToInt32();
            var fileurl = self.Get("fileurl").Value;
            DAArchives BLL = new DAArchives();

            using (var db = self.GetDbTemp())
            using (var dbBase = self.GetDbBase())
            {
                PublicExcelHandler pek = new PublicExcelHandler();
                ExcelTool tool = new ExcelTool();
                var dbtemp_name = ConfigHelper.GetValue("DbTemp");
                var sp_temp = self.GetTempTable;
                var sheetName = tool.GetSheetName(fileurl);
                var sp_temp_ = self.GetTempTable;
                // Loads sheetName from the file into sp_temp in the temp database named by the
                // DbTemp config value; sp_temp_ is passed to the transfer as a further table name.
                pek.TransferDataPlugin(db, fileurl, sheetName, dbtemp_name, sp_temp, menuid, sp_temp_);

                // Stays empty when bytype is neither "1" nor "2", so the caller gets an empty name
                // with Tag 0.
                string ResultTempTable = "";
                if (menuid == 1010036)//1010036对应菜单单据列表
                {
                    var bytype = self.Get("bytype").Value;

                    //门店或散户
                    if (bytype == "1")
                    {
                        //导入文件内容
                        var targetTemp = self.GetTempTable;
                        // Copies the imported rows from sp_temp into targetTemp through the base
                        // connection, and the check below reads from that copy.
                        BLL.TargetToTemp(dbBase, targetTemp, sp_temp);
                        //校验数据  传入已导入的临时表 传入临时表（导入文件）来存放校验后数据
                        ResultTempTable = self.GetTempTable;
                        //检测Excel数据合法性
                        BLL.CheckPluginTargetDataValid(dbBase, ResultTempTable, targetTemp);
                    }


                    //按门店来set
                    if (bytype == "2")
                    {
                        //导入文件内容
                        var targetTemp = self.GetTempTable;
                        // The by-store path uses its own copy and check routines, then also runs
                        // CheckPowerByDepot on the validated rows with the request parameters.
                        BLL.TargetByDepotToTemp(dbBase, targetTemp, sp_temp);
                        //校验数据  传入已导入的临时表 传入临时表（导入文件）来存放校验后数据
                        ResultTempTable = self.GetTempTable;
                        //检测Excel数据合法性
                        BLL.CheckPluginTargetDptDataValid(dbBase, ResultTempTable, targetTemp);

                        //是否有按门店设置权限
                        pek.CheckPowerByDepot(dbBase, ResultTempTable, self.Params);
                    }

                }

                // Tag is set to 0 on every path that reaches here, whichever branch ran.
                entity.Tag = 0;
                entity.Data = ResultTempTable;//返回临时表名 供插入
            }

            return entity;
        }

        [ApiAttr("business.exceltools.plugin.add", "添加Excel插件导入")]
        public void AddPluginInfo()
        {
            var menuid = self.Get("menuid").ToInt32();
            var invalid_temp = self.Get("invalid_temp").Value;

            using (self.GetDbTemp())
            using (var dbBase = self.GetDbBase())
            {
                // All inserts below share this transaction, which is committed only after every
                // called routine has returned.
                dbBase.BeginTransaction();
                DAArchives BLL = new DAArchives();
                var bll = new Cloud.Public.DataAccess.system.DASystemFormBill();
                if (menuid == 1010036)//1010036对应菜单单据列表
                {
                    // The "1" and "2" checks are independent ifs; any other bytype inserts nothing
                    // and commits an empty transaction.
                    var bytype = self.Get("bytype").Value;

                    //门店或散户
                    if (bytype == "1")
                    {
                        //新增
                        if (!self.Get("byall").ToBool())
                        {
                            //单据编号
                            var id = self.Get("id").Value;
                            //店铺编码
                            var depotid = self.Get("depot_id").Value;
                            //参数检查
                            self.CheckStringParams("单据编号", id, true, 301);
                            self.CheckStringParams("店铺编码", depotid, true, 301);
                            //插入方法
                            BLL.AddTarget(dbBase, invalid_temp, id, depotid, self.Params);
                        }
                        //覆盖
                        else
                        {
                            //单据编号
                            var id = self.Get("id").Value;
                            //参数检查
                            self.CheckStringParams("单据编号", id, true, 301);
                            //插入方法
                            BLL.AddTargetByAllDpt(dbBase, invalid_temp, id, self.Params);
                        }
                    }

                    //按门店设置
                    if (bytype == "2")
                    {
                        //单据编号
                        var id = self.Get("id").Value;
                        //参数检查
                        self.CheckStringParams("单据编号", id, true, 301);
                        //插入方法
                        BLL.AddTargetByDepot(dbBase, invalid_temp, id, self.Params);
                    }
                }
                // Reached only after the chosen insert routine returns, so its rows become visible
                // together.
                dbBase.Commit();
            }
        }

        [ApiAttr("business.exceltools.power.select.add", "权限业务数据Excel导入")]
        public CloudDataEntity AddPowerSelect()
        {
            // Only business_type "dpt" combined with dtype "按结算方" runs validation; otherwise the
            // new table name is still returned even though nothing was written to it.
            var business_type = self.Get("business_type").Value;
            var dtype = self.Get("dtype").Value;
            var fileurl = self.Get("fileurl").Value;
            CloudDataEntity entity = new CloudDataEntity();
            CustomReportFieldsArray crf = new CustomReportFieldsArray();
            using (var db = self.GetDbTemp())
            using (var dbBase = self.GetDbBase())
            {
                PublicExcelHandler pek = new PublicExcelHandler();
                ExcelTool tool = new ExcelTool();
                DAArchives BLL = new DAArchives();
                var dbtemp_name = ConfigHelper.GetValue("DbTemp");
                var sp_temp = self.GetTempTable;
                var sheetName = tool.GetSheetName(fileurl);
                var temp = self.GetTempTable;

                // Unlike the plugin path, TransferDataPower takes no menu id and fills only
                // sp_temp.
                pek.TransferDataPower(db, fileurl, sheetName, dbtemp_name, sp_temp);
                //校验数据  传入已导入的临时表 传入临时表（导入文件）来存放校验后数据
                var resultTempTable = self.GetTempTable;
                if (business_type == "dpt") //往来类型
                {
                    //往来单位授权
                    //判断授权字段
                    if (dtype == "按结算方")//通过结算方
                    {
                        // Validates sp_temp rows into resultTempTable using the request
                        // parameters.
                        pek.InsertPowerDataValid(dbBase, resultTempTable, sp_temp, self.Params);
                    }
                }

                entity.Data = resultTempTable;//返回临时表名 供插入
            }

            return entity;
        }

        /// <summary>
        /// Returns null unchanged and otherwise strips newlines, carriage returns, tabs, spaces and
        /// both slash characters; for example " A/B\n" becomes "AB".
        /// </summary>
        private string SpecialChar(string Schar)
        {
            if (Schar != null)
            {
                return Schar.Replace("\n", "").Replace("/", "").Replace("\\", "").Replace(" ", "").Replace("\t", "").Replace("\r", "");
            }
            return Schar;
        }


        /// <summary>
        /// Writes the cash payment row for document code so that the payments add up to the
        /// document total. The cash amount is spsums minus the summed amounts of the other payment
        /// methods; for example, spsums 100 and other payments 30 give a cash row of 70.
        /// </summary>
        private void PushSkfs(DbBase db, string code, DbObject SummanyObj)
        {
            var bll = new DataAccess.DARetail();
            //取现金方式，
            var skfsObj = bll.GetXjSkfs(db);
            //取一张单据下全部收款方式总额
            var skfsOtherSums = bll.GetSkfsOtherSums(db, code, skfsObj.GetString("id"));
            //push单据 SPDJSKFS
            bll.UpdateSkfs(db, new
            {
                id = base.self.NewId,
                code = code,
                skfs_id = skfsObj.GetString("id"),
                sums = SummanyObj.GetDecimal("spsums") - skfsOtherSums.GetDecimal("sums"),
                byfcalc = skfsObj.GetValue("byfcalc"),
                cr_name = base.self.UserName,
                cr_date = base.self.GetDate,
                comment = ""
            });
        }
    }
}
