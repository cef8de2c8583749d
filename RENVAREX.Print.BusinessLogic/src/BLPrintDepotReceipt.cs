/*
 * Builds print data for receipt-style documents: a standard receipt, a detail summary, a
 * two-dimension size layout and a ten-size wholesale order. The first three share one routing
 * rule. When the menu id is 2001002, the request id is first looked up as an advance retail
 * record. Depending on that record's type and state, either the regular method runs against the
 * record's own id, or an advance-specific method runs against the request id. Every endpoint fills
 * tables named from one per-request prefix and returns only the names. The wholesale order
 * endpoint alone also deletes print-task rows inside a transaction.
 */
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// 打印小票
    /// </summary>
    [ApiAttr("打印小票打印格式")]
    public class BLPrintDepotReceipt : PrintPublic
    {

        /// <summary>
        /// Returns four table names, M, S, E and K, under main_table, sub_table, sub_table2 and
        /// sub_table3 respectively.
        /// </summary>
        [ApiAttr("business.print.depotreceipt.get", "打印小票打印格式")]
        public CloudDataEntity GetPrintPlanTable()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string f_id = self.Get("id").Value;
                var d_type = self.Get("d_type").Value;
                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";
                string tempTableE = self.GetTempTable + "E";
                string tempTableK = self.GetTempTable + "K";

                DAPrintDepotReceipt dao = new DAPrintDepotReceipt();
                // Menu 2001002 is the only case that consults the advance retail record. Every
                // other menu prints the receipt directly from the request id.
                if (MenuId == 2001002)
                {
                    DbObject adv = dao.GetAdvanceRetailInfo(db, f_id);
                    // Either condition is enough, so a record with d_type "9" and states "1" still
                    // takes the regular path. The comparison is on exact strings, so a value such
                    // as "09" does not match.
                    if (adv.GetString("d_type") == "9" || adv.GetString("states") == "2")
                    {
                        // The regular receipt is built from the id stored on the advance record,
                        // not from the request id, so the two can differ.
                        dao.GetPrintDepotReceipt(db, tempTableM, tempTableS, tempTableE, tempTableK, adv.GetString("id"),
                            GetCompany());
                    }
                    else
                    {
                        // Otherwise, the advance layout is printed from the request id itself.
                        dao.GetPrintDepotAdvenceTable(db, tempTableM, tempTableS, tempTableE, tempTableK, f_id, GetCompany());
                    }
                }
                else
                {
                    dao.GetPrintDepotReceipt(db, tempTableM, tempTableS, tempTableE, tempTableK, f_id,
                                            GetCompany());
                }


                var data = new DbObject();

                data.Add("main_table", tempTableM);
                data.Add("sub_table", tempTableS);
                data.Add("sub_table2", tempTableE);
                data.Add("sub_table3", tempTableK);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }

        /// <summary>
        /// Summary variant of the receipt, using the same menu 2001002 routing and the same
        /// four-table response.
        /// </summary>
        [ApiAttr("business.print.depotreceipt.summery.get", "打印小票打印格式(明细汇总)")]
        public CloudDataEntity GetPrintRetailSummeryTable()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string f_id = self.Get("id").Value;
                var d_type = self.Get("d_type").Value;
                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";
                string tempTableE = self.GetTempTable + "E";
                string tempTableK = self.GetTempTable + "K";

                DAPrintDepotReceipt dao = new DAPrintDepotReceipt();
                if (MenuId == 2001002)
                {
                    DbObject adv = dao.GetAdvanceRetailInfo(db, f_id);
                    if (adv.GetString("d_type") == "9" || adv.GetString("states") == "2")
                    {
                        // In the regular case the summary is again built from the advance record's
                        // own id.
                        dao.GetPrintDepotReceiptSummery(db, tempTableM, tempTableS, tempTableE, tempTableK, adv.GetString("id"),
                            GetCompany());
                    }
                    else
                    {
                        dao.GetPrintDepotAdvenceSummery(db, tempTableM, tempTableS, tempTableE, tempTableK, f_id, GetCompany());
                    }
                }
                else
                {
                    dao.GetPrintDepotReceiptSummery(db, tempTableM, tempTableS, tempTableE, tempTableK, f_id,
                                            GetCompany());
                }


                var data = new DbObject();

                data.Add("main_table", tempTableM);
                data.Add("sub_table", tempTableS);
                data.Add("sub_table2", tempTableE);
                data.Add("sub_table3", tempTableK);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }

        /// <summary>
        /// Two-dimension size variant; its routing and four-table response match the receipt
        /// endpoint.
        /// </summary>
        [ApiAttr("business.print.depotreceipt.towdiom.get", "打印小票打印尺码二维格式")]
        public CloudDataEntity GetPrintPlanTowDiomTable()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string f_id = self.Get("id").Value;
                var d_type = self.Get("d_type").Value;
                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";
                string tempTableE = self.GetTempTable + "E";
                string tempTableK = self.GetTempTable + "K";

                DAPrintDepotReceipt dao = new DAPrintDepotReceipt();
                if (MenuId == 2001002)
                {
                    DbObject adv = dao.GetAdvanceRetailInfo(db, f_id);
                    if (adv.GetString("d_type") == "9" || adv.GetString("states") == "2")
                    {
                        dao.GetPrintPlanTowDiomTable(db, tempTableM, tempTableS, tempTableE, tempTableK, adv.GetString("id"),
                            GetCompany());
                    }
                    else
                    {
                        dao.GetPrintDepotAdvenceTowDiomTable(db, tempTableM, tempTableS, tempTableE, tempTableK, f_id, GetCompany());
                    }
                }
                else
                {
                    dao.GetPrintPlanTowDiomTable(db, tempTableM, tempTableS, tempTableE, tempTableK, f_id,
                                            GetCompany());
                }


                var data = new DbObject();

                data.Add("main_table", tempTableM);
                data.Add("sub_table", tempTableS);
                data.Add("sub_table2", tempTableE);
                data.Add("sub_table3", tempTableK);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }

        /// <summary>
        /// Fills three tables and, within one transaction, deletes the print tasks that target this
        /// id. The table fill and the task removal are therefore committed together.
        /// </summary>
        [ApiAttr("business.print.wholesale.order.ten.size.get", "销售开单打印格式(10尺码)")]
        public CloudDataEntity GetWholesaleOrder()
        {
            var response = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                string f_id = self.Get("id").Value;
                var d_type = self.Get("d_type").Value;
                //临时表名
                string tempTableM = self.GetTempTable + "M";
                string tempTableS = self.GetTempTable + "S";
                string tempTableE = self.GetTempTable + "E";
                string tempTableK = self.GetTempTable + "K";

                // The transaction opens before the DAO call so that its work and the delete share
                // one commit. If either step throws, Commit is never reached.
                db.BeginTransaction();
                DAPrintDepotReceipt dao = new DAPrintDepotReceipt();
                dao.GetWholesaleOrder(db, tempTableM, tempTableS, tempTableK, f_id,
                                            GetCompany());

                // Removes every s_print_task row whose f_target_id equals the request id, however
                // many there are.
                db.Delete("dbo.s_print_task", new
                {
                    f_target_id = f_id
                });
                db.Commit();

                var data = new DbObject();

                data.Add("main_table", tempTableM);
                data.Add("sub_table", tempTableS);
                // Here sub_table2 holds the K table. In the receipt endpoints, sub_table2 holds E
                // and K is sub_table3.
                data.Add("sub_table2", tempTableK);
                response.Data = JsonHelper.ModelToJson(data);
            }

            return response;
        }
    }
}
