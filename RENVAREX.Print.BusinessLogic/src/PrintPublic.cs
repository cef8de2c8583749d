/*
 * Registers a fixed catalog of print templates in the base database and returns one template by
 * business type and format number. It also has helpers for the company name, an image base
 * address, and downloading and recompressing style images. RegisterPrintInfo concatenates the four
 * hard-coded lists built by the private list methods and, inside one transaction, inserts each
 * entry whose code and format number are not yet stored. The image path runs from UpdateImage
 * through CompressionImage, which probes each address with JudgeFileExist, downloads the bytes,
 * re-encodes them with the codec from GetEncoder and hands them back for storage. Connections,
 * ids, dates and request values come from the self member; methods that touch the database open
 * their own connection, except UpdateImage, which works on the one it is given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using System.Drawing;
using System.Drawing.Imaging;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic.system;
using RENVAREX.Print.DataAccess;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// Of the public methods, only RegisterPrintInfo and GetPrintInfo carry a keyed attribute of
    /// their own. GetCompany, GetFileServerUrl, SaveImageFromWebInByte and UpdateImage have none,
    /// and UpdateImage takes a connection argument rather than request values.
    /// </summary>
    [ApiAttr("打印管理-公共业务-业务处理")]
    public class PrintPublic : BaseBusiness
    {
        #region 获取公司名称
        /// <summary>
        /// Each call builds a new BLSystem and opens a new master connection, so nothing is cached
        /// and two calls in a row cost two connections. Whatever CompanyName returns, including
        /// null or an empty name, is passed through unchanged.
        /// </summary>
        public string GetCompany()
        {
            // The company name is read through the master database connection, which is disposed
            // as soon as the name is returned.
            BLSystem bs = new BLSystem();
            using (DbMaster db = self.GetDbMaster())
            {
                return bs.CompanyName(db);
            }
        }
        #endregion

        /// <summary>
        /// The setting is read on every call, so a configuration change shows up on the next call.
        /// C# string concatenation treats a null operand as empty, so if the setting comes back
        /// null the result is just "/UploadFiles/styleimage/", a relative path rather than an
        /// exception.
        /// </summary>
        public string GetFileServerUrl()
        { 
            // The configured server address is used as given, with the image folder appended, and
            // the result ends in a slash so a file name can be added directly. For example, a
            // setting of "abc" gives "abc/UploadFiles/styleimage/". If the setting already ends in
            // a slash, the result contains two.
            return ConfigHelper.GetValue("FileServerUrl")+"/UploadFiles/styleimage/";
        }

        #region 系统平台WEB端注册新端口系统打印
        /// <summary>
        /// Takes no request values and can be rerun after the lists grow, since only missing pairs
        /// are inserted. Removing an entry from the lists never deletes its row. Editing an entry's
        /// code or format number turns it into a new row on the next run, while the old row stays.
        /// </summary>
        [ApiAttr("business.print.system.register", "注册系统打印格式")]
        public CloudDataEntity RegisterPrintInfo()
        {
            // The returned entity is always empty; callers learn of failure only through an
            // exception.
            CloudDataEntity ret = new CloudDataEntity();
            // The four lists are simply concatenated, and every entry goes through the same
            // existence check. Because the key is code plus format number, two entries with the
            // same pair in different lists compete for one row.
            List<PrintInfo> printlist = GetPrintList();
            // Entries are processed in the order standard, tablet, custom, default. If a pair ever
            // appeared twice, the earlier entry is checked first; whether the later one is then
            // skipped depends on existsPrintInfo seeing rows inserted earlier in the same
            // transaction.
            printlist.AddRange(GetAppletsPrintList());
            // As the four lists stand, no code and format-number pair appears twice, within one
            // list or across them. Codes in the tablet and custom lists are much longer numbers
            // than the four-digit codes of the main list.
            printlist.AddRange(GetCustomPrintList());
            // The default list goes last, so its two entries under code 9995 are the final ones
            // checked and inserted.
            printlist.AddRange(GetDefaultPrintList());
            // The lists are built before this connection opens, so an error while building them
            // never opens a connection or a transaction. The connection stays open for the whole
            // loop, with one existence query and at most one insert per entry; a first run on an
            // empty table performs both for every entry.
            using (DbBase db = self.GetDbBase())
            {
                // One data-access object serves every entry in the loop, and every call passes the
                // same db, so all of the work shares the transaction begun next.
                DAPrintPublic da = new DAPrintPublic();
                // All inserts run in one transaction, and Commit is reached only when every
                // existence check and insert before it succeeded, so a failure part-way never
                // commits a partial set.
                db.BeginTransaction();
                // On a first run, rows are inserted in list order. GetPrintInfo looks rows up by
                // code and format number, not by position.
                foreach (var it in printlist)
                {
                    // A template is inserted only when no row with the same code and format number
                    // exists yet. Running registration again therefore adds only new entries and
                    // never updates an existing row's name, service key, order or comment;
                    // changing one of those here has no effect on a database that already holds
                    // it.
                    if (!da.existsPrintInfo(db, it.code, it.prn_code))
                    {
                        // New rows are always registered as active (states 1) and not default. The
                        // id and creation date come from the platform, not from the list entry.
                        da.add(db, new
                        {
                            id = self.NewId,
                            states = 1,
                            dtype = it.dtype,
                            code = it.code,
                            prn_code = it.prn_code,
                            name = it.name,
                            bydefault = false,
                            showorder = it.showorder,
                            printfile = it.printfile,
                            apicode = it.api_code,
                            comment = it.comment,
                            cr_name = it.cr_name,
                            cr_date = self.GetDate,
                        });
                    }
                }
                // Commit also runs when every entry already existed and nothing was inserted; the
                // transaction is then simply empty.
                db.Commit();
            }
            // Data is never assigned on this path, unlike GetPrintInfo, so a caller that reads
            // Data gets whatever a fresh CloudDataEntity holds.
            return ret;
        }
        #endregion

        #region 获取打印格式信息
        /// <summary>
        /// Reads formtype and casenumber from the current request, rejects blank values, and puts
        /// the row found by getPrintItem into Data. A caller therefore asks with a pair as
        /// registered by the lists, for example 1013 with 0002.
        /// </summary>
        [ApiAttr("business.print.info.item.get", "获取打印格式信息")]
        public CloudDataEntity GetPrintInfo()
        {
            CloudDataEntity ret = new CloudDataEntity();
            // The connection opens before validation, so even a request rejected for a blank value
            // opens and disposes one connection.
            using (DbBase db = self.GetDbBase())
            {
                // Both values are read from the request and are required; blank or whitespace-only
                // input raises a message instead of querying with an empty key.
                string formtype = self.Get("formtype").Value;
                // Both names must match the keys the client sends, since they are this method's
                // only input. Spaces around a non-blank value are not trimmed, so " 0002" reaches
                // the query as given.
                string casenumber = self.Get("casenumber").Value;
                if (string.IsNullOrWhiteSpace(formtype))
                {
                    // The business type is checked before the format number, so when both are
                    // blank the business-type message is the one issued first.
                    self.ShowRaiseMessage("没有定义业务类别！");
                }
                if (string.IsNullOrWhiteSpace(casenumber))
                {
                    self.ShowRaiseMessage("没有定义格式编号！");
                }
                // getPrintItem receives an anonymous object whose property names are formtype and
                // casenumber. Renaming either property changes what the data-access method
                // receives, even though the local variables keep their names.
                DAPrintPublic da = new DAPrintPublic();
                // The lookup is keyed by business type plus format number, the same pair that
                // registration treats as unique.
                ret.Data = da.getPrintItem(db, new
                {
                    formtype = formtype,
                    casenumber = casenumber,
                }); 
                // Whatever getPrintItem returns goes back unchanged in Data, including its result
                // for a pair that was never registered; no existence check is made here.
                return ret;
            }
        }

        #endregion
        #region 功能实现   
        /// <summary>
        /// Builds the main catalog anew on every call; nothing is cached, so each registration
        /// allocates the full list again. Every entry here passes 0 as its last constructor
        /// argument, while the default, custom and tablet lists pass 9.
        /// </summary>
        List<PrintInfo> GetPrintList()
        {
            // Within a code, format numbers are mostly four-digit strings counting up from 0001,
            // but some groups use other ranges. Examples are 1049 with 1001 to 1003, 1059 with
            // 1001 and 1100, and 1039 mixing 0001 to 0008 with 2001 and 2002. The integer after
            // the name does not always follow the format number: in the 1007 group, format 0001
            // carries 2 and 0002 carries 1, and groups such as 1042 give 1 to every entry.
            List<PrintInfo> list = new List<PrintInfo>();
            // Each entry's code and format-number pair must be unique across all four lists, or
            // only one of them is ever stored. Several codes reuse the same service key with a
            // different format number, so that pair, not the service key, identifies a template.
            list.AddRange(new PrintInfo[] {
            new PrintInfo(1001,"0004","商品入库单标准打印格式",4,"business.print.indepot.ten.get","商品入库单（10个尺码）","张明",0),
new PrintInfo(1001,"0005","商品入库单标准打印格式（带金额）",5,"business.print.indepot.seven.get","商品入库单带金额（7个尺码）","张明",0),
new PrintInfo(1001,"0007","商品入库单标准打印格式（页码在上）",7,"business.print.indepot.ten.get","商品入库单标准打印格式（页码在上）","张明",0),
new PrintInfo(1001,"0008","商品入库单标准打印格式（带金额，页码在上）",8,"business.print.indepot.seven.get","商品入库单标准打印格式（带金额，页码在上）","张明",0),
new PrintInfo(1001,"0009","商品入库单多抬头打印格式",9,"business.print.indepot.ten.risesget","商品入库单多抬头打印格式","张明",0),
new PrintInfo(1001,"0010","商品入库单多抬头打印格式（带金额）",10,"business.print.indepot.style.get","商品入库单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1001,"0011","商品入库单按款汇总打印格式",11,"business.print.indepot.style.get","商品入库单按款汇总打印格式","张明",0),
new PrintInfo(1001,"0012","商品入库单多抬头打印格式(1/2A4纸)",12,"business.print.indepot.ten.risesget","商品入库单多抬头打印格式(1/2A4纸)","张明",0),
new PrintInfo(1001,"0013","云栖-商品入库单多抬头打印格式(12个尺码)",13,"business.print.indepot.tenfive.risesget","云栖-商品入库单多抬头打印格式(12个尺码)","张明",0),
new PrintInfo(1002,"0001","商品退厂单标准打印格式",1,"business.print.outdepot.ten.get","商品退厂单标准打印格式","张明",0),
new PrintInfo(1002,"0002","商品退厂单标准打印格式（带金额）",2,"business.print.outdepot.seven.get","商品退厂单标准打印格式（带金额）","张明",0),
new PrintInfo(1002,"0003","商品退厂单标准打印格式（页码在上）",3,"business.print.outdepot.ten.get","商品退厂单标准打印格式（页码在上）","张明",0),
new PrintInfo(1002,"0004","商品退厂单标准打印格式（带金额，页码在上）",4,"business.print.outdepot.seven.get","商品退厂单标准打印格式（带金额，页码在上）","张明",0),
new PrintInfo(1002,"0005","商品退厂单多抬头打印格式",5,"business.print.outdepot.ten.risesget","商品退厂单多抬头打印格式","张明",0),
new PrintInfo(1002,"0006","商品退厂单多抬头打印格式（带金额）",6,"business.print.outdepot.seven.risesget","商品退厂单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1002,"0007","商品退厂单按款汇总打印格式（A4纸）",7,"business.print.outdepot.style.get","商品退厂单按款汇总打印格式（A4纸）","张明",0),
new PrintInfo(1002,"0008","商品退厂单按款汇总打印格式（链式纸）",8,"business.print.outdepot.style.get","商品退厂单按款汇总打印格式（链式纸）","张明",0),
new PrintInfo(1002,"0009","商品退厂单多抬头打印格式(1/2A4纸)",9,"business.print.outdepot.ten.risesget","商品退厂单多抬头打印格式(1/2A4纸)","张明",0),
new PrintInfo(1002,"0010","云栖-商品退厂单多抬头打印格式(12个尺码)",10,"business.print.outdepot.tenfive.risesget","云栖-商品退厂单多抬头打印格式(12个尺码)","张明",0),
new PrintInfo(1003,"0001","到货通知单标准打印格式",1,"business.print.indepotplan.ten.get","到货通知标准打印格式","张明",0),
new PrintInfo(1003,"0002","到货通知单标准打印格式（带金额）",2,"business.print.indepotplan.seven.get","到货通知标准打印格式（带金额）","张明",0),
new PrintInfo(1003,"0003","B5到货通知单标准打印格式（带页码）",3,"business.print.indepotplan.ten.get","B5到货通知标准打印格式（带页码）","张明",0),
new PrintInfo(1003,"0004","B5到货通知单标准打印格式（带金额、带页码）",4,"business.print.indepotplan.seven.get","B5到货通知标准打印格式（带金额、带页码）","张明",0),
new PrintInfo(1003,"0005","到货通知单多抬头打印格式",5,"business.print.indepotplan.ten.risesget","到货通知单多抬头打印格式","张明",0),
new PrintInfo(1003,"0006","到货通知单多抬头打印格式（带金额）1",6,"business.print.indepotplan.seven.risesget","到货通知单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1003,"0007","到货通知单按款汇总打印格式",7,"business.print.indepotplan.style.get","到货通知单按款汇总打印格式","张明",0),
new PrintInfo(1004,"0001","退厂通知单标准打印格式",1,"business.print.outdepotplan.ten.get","商品退厂通知单标准打印格式","张明",0),
new PrintInfo(1004,"0002","退厂通知单标准打印格式（带金额）",2,"business.print.outdepotplan.seven.get","商品退厂通知单标准打印格式（带金额）","张明",0),
new PrintInfo(1004,"0003","退厂通知单标准打印格式（页码在上）",3,"business.print.outdepotplan.ten.get","商品退厂通知单标准打印格式（页码在上）","张明",0),
new PrintInfo(1004,"0004","退厂通知单标准打印格式（带金额，页码在上）",4,"business.print.outdepotplan.seven.get","商品退厂通知单标准打印格式（带金额，页码在上）","张明",0),
new PrintInfo(1004,"0005","退厂通知单多抬头打印格式",5,"business.print.outdepotplan.ten.risesget","退厂通知单多抬头打印格式","张明",0),
new PrintInfo(1004,"0006","退厂通知单多抬头打印格式（带金额）",6,"business.print.outdepotplan.seven.risesget","退厂通知单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1004,"0007","退厂通知单按款汇总打印格式",7,"business.print.outdepotplan.style.get","退厂通知单按款汇总打印格式","张明",0),
new PrintInfo(1005,"0001","商品计划标准打印格式",1,"business.print.plan.ten.get","商品计划标准打印格式","张明",0),
new PrintInfo(1005,"0002","商品计划标准打印格式（带金额）",2,"business.print.plan.seven.get","商品计划标准打印格式（带金额）","张明",0),
new PrintInfo(1005,"0003","商品计划标准打印格式（页码在上）",3,"business.print.plan.ten.get","商品计划标准打印格式（页码在上）","张明",0),
new PrintInfo(1005,"0004","商品计划标准打印格式（带金额，页码在上）",4,"business.print.plan.seven.get","商品计划标准打印格式（带金额，页码在上）","张明",0),
new PrintInfo(1005,"0005","商品计划多抬头打印格式",5,"business.print.plan.ten.risesget","商品计划多抬头打印格式","张明",0),
new PrintInfo(1005,"0006","商品计划多抬头打印格式(带金额)",6,"business.print.plan.seven.risesget","商品计划多抬头打印格式(带金额)","张明",0),
new PrintInfo(1006,"0001","生产裁床标准打印格式",1,"business.print.plansked.ten.get","生产裁床标准打印格式","张明",0),
new PrintInfo(1006,"0002","生产裁床标准打印格式（带金额）",2,"business.print.plansked.seven.get","生产裁床标准打印格式（带金额）","张明",0),
new PrintInfo(1006,"0003","生产裁床标准打印格式（页码在上）",3,"business.print.plansked.ten.get","生产裁床标准打印格式（页码在上）","张明",0),
new PrintInfo(1006,"0004","生产裁床标准打印格式（带金额，页码在上）",4,"business.print.plansked.seven.get","生产裁床标准打印格式（带金额，页码在上）","张明",0),
new PrintInfo(1006,"0005","生产裁床多抬头打印格式",5,"business.print.plansked.ten.risesget","生产裁床多抬头打印格式","张明",0),
new PrintInfo(1006,"0006","生产裁床多抬头打印格式（带金额）",6,"business.print.plansked.seven.risesget","生产裁床多抬头打印格式（带金额）","张明",0),   
new PrintInfo(1007,"0001","标准打印格式（带金额）",2,"business.print.indent.seven.get","标准打印格式（带金额）","张明",0),
new PrintInfo(1007,"0002","订货标准打印格式",1,"business.print.indent.ten.get","订货标准打印格式","张明",0),
new PrintInfo(1007,"0003","标准打印格式（带金额、页码在上）",4,"business.print.indent.seven.get","标准打印格式（带金额、页码在上）","张明",0),
new PrintInfo(1007,"0004","订货标准打印格式（页码在上）",3,"business.print.indent.ten.get","订货标准打印格式（页码在上）","张明",0),
new PrintInfo(1007,"0005","订货单多抬头打印格式",5,"business.print.indent.ten.risesget","订货单多抬头打印格式","张明",0),
new PrintInfo(1007,"0006","订货单多抬头打印格式（带金额）",6,"business.print.indent.seven.risesget","订货单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1008,"0001","补货标准打印格式",1,"business.print.indent.ten.get","补货标准打印格式","张明",0),
new PrintInfo(1008,"0002","补货标准打印格式（带金额）",2,"business.print.indent.seven.get","补货标准打印格式（带金额）","张明",0),
new PrintInfo(1008,"0003","补货标准打印格式（页码在上）",3,"business.print.indent.ten.get","补货标准打印格式（页码在上）","张明",0),
new PrintInfo(1008,"0004","补货标准打印格式（带金额，页码在上）",4,"business.print.indent.seven.get","补货标准打印格式（带金额，页码在上）","张明",0),
new PrintInfo(1008,"0005","补货单多抬头打印格式",5,"business.print.indent.ten.risesget","补货单多抬头打印格式","张明",0),
new PrintInfo(1008,"0006","补货单多抬头打印格式（带金额）",6,"business.print.indent.seven.risesget","补货单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1009,"0001","铺货标准打印格式",1,"business.print.indent.ten.get","铺货标准打印格式","张明",0),
new PrintInfo(1009,"0002","铺货标准打印格式（带金额）",2,"business.print.indent.seven.get","铺货标准打印格式（带金额）","张明",0),
new PrintInfo(1009,"0003","铺货标准打印格式（页码在上）",3,"business.print.indent.ten.get","铺货标准打印格式（页码在上）","张明",0),
new PrintInfo(1009,"0004","铺货标准打印格式（带金额，页码在上）",4,"business.print.indent.seven.get","铺货标准打印格式（带金额，页码在上）","张明",0),
new PrintInfo(1009,"0005","铺货单多抬头打印格式",5,"business.print.indent.ten.risesget","铺货单多抬头打印格式","张明",0),
new PrintInfo(1009,"0006","铺货单多抬头打印格式（带金额）",6,"business.print.indent.seven.risesget","铺货单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1010,"0001","代销标准打印格式",1,"business.print.indent.ten.get","代销标准打印格式","张明",0),
new PrintInfo(1010,"0002","代销标准打印格式（带金额）",2,"business.print.indent.seven.get","代销标准打印格式（带金额）","张明",0),
new PrintInfo(1010,"0003","代销标准打印格式（页码在上）",3,"business.print.indent.ten.get","代销标准打印格式（页码在上）","张明",0),
new PrintInfo(1010,"0004","代销标准打印格式（带金额、页码在上）",4,"business.print.indent.seven.get","代销标准打印格式（带金额、页码在上）","张明",0),
new PrintInfo(1010,"0005","代销单多抬头打印格式",5,"business.print.indent.ten.risesget","代销单多抬头打印格式","张明",0),
new PrintInfo(1010,"0006","代销单多抬头打印格式（带金额）",6,"business.print.indent.seven.risesget","代销单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1011,"0001","买断标准打印格式",1,"business.print.indent.ten.get","买断标准打印格式","张明",0),
new PrintInfo(1011,"0002","买断标准打印格式（带金额）",2,"business.print.indent.seven.get","买断标准打印格式（带金额）","张明",0),
new PrintInfo(1011,"0003","买断标准打印格式（页码在上）",3,"business.print.indent.ten.get","买断标准打印格式（页码在上）","张明",0),
new PrintInfo(1011,"0004","买断标准打印格式（带金额、页码在上）",4,"business.print.indent.seven.get","买断标准打印格式（带金额、页码在上）","张明",0),
new PrintInfo(1011,"0005","买断单多抬头打印格式",5,"business.print.indent.ten.risesget","买断单多抬头打印格式","张明",0),
new PrintInfo(1011,"0006","买断单多抬头打印格式（带金额）",6,"business.print.indent.seven.risesget","买断单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1012,"0001","配货单标准打印格式",1,"business.print.quota.ten.get","配货单标准打印格式","张明",0),
new PrintInfo(1012,"0002","配货单标准打印格式（带金额）",2,"business.print.quota.seven.get","配货单标准打印格式（带金额）","张明",0),
new PrintInfo(1012,"0003","配货单标准打印格式（页码在上）",3,"business.print.quota.ten.get","配货单标准打印格式（页码在上）","张明",0),
new PrintInfo(1012,"0004","配货单标准打印格式（带金额）（页码在上）",4,"business.print.quota.seven.get","配货单标准打印格式（带金额）（页码在上）","张明",0),
new PrintInfo(1012,"0005","配货单多抬头打印格式",5,"business.print.quota.ten.risesget","配货单多抬头打印格式","张明",0),
new PrintInfo(1012,"0006","配货单多抬头打印格式（带金额）",6,"business.print.quota.seven.risesget","配货单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1013,"0001","发货单标准打印格式",1,"business.print.sell.ten.get","发货单标准打印格式","张明",0),
new PrintInfo(1013,"0002","发货单标准打印格式（带金额）",2,"business.print.sell.seven.get","发货单标准打印格式（带金额）","张明",0),
new PrintInfo(1013,"0003","发货单标准打印格式（页码在上）",3,"business.print.sell.ten.get","发货单标准打印格式（页码在上）","张明",0),
new PrintInfo(1013,"0004","发货单标准打印格式（带金额）（页码在上）",4,"business.print.sell.seven.get","发货单标准打印格式（带金额）（页码在上）","张明",0),
new PrintInfo(1013,"0005","发货单多抬头打印格式",5,"business.print.sell.ten.risesget","发货单多抬头打印格式","张明",0),
new PrintInfo(1013,"0006","发货单多抬头打印格式（带金额）",6,"business.print.sell.seven.risesget","发货单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1013,"0007","发货单多抬头按种类/小类打印格式(A4纸)",7,"business.print.sell.ten.risesget","发货单多抬头按种类/小类打印格式(A4纸)","张明",0),
new PrintInfo(1013,"0008","发货单多抬头按种类/小类打印格式(链式纸)",8,"business.print.sell.tenfive.risesget","发货单多抬头按种类/小类打印格式(链式纸)","张明",0),
new PrintInfo(1013,"0009","发货单多抬头打印格式(1/2A4纸)",9,"business.print.sell.ten.risesget","发货单多抬头打印格式(1/2A4纸)","张明",0),
new PrintInfo(1013,"0011","云栖-发货单多抬头打印格式(12个尺码)",11,"business.print.sell.tenfive.risesget","云栖-发货单多抬头打印格式(12个尺码)","张明",0),
new PrintInfo(1013,"0012","发货单标准打印格式-按款式排序",12,"business.print.sell.tenorderstyle.get","发货单标准打印格式-按款式排序","张明",0),
            new PrintInfo(1048,"0001","发货单明细标准打印格式",1,"business.print.sell.ten.get","发货单明细标准打印格式","陈华",0),
                       
            new PrintInfo(2203,"0001","物流发货确认（链式纸）",1,"business.print.logisticsset.get","物流发货确认（链式纸）","张明",0),

new PrintInfo(1014,"0001","仓店调拨通知标准打印格式",1,"business.print.moveplan.ten.get","仓店调拨通知标准打印格式","张明",0),
new PrintInfo(1014,"0002","仓店调拨通知标准打印格式（带金额）",2,"business.print.moveplan.seven.get","仓店调拨通知标准打印格式（带金额）","张明",0),
new PrintInfo(1014,"0003","仓店调拨通知标准打印格式（页码在上）",3,"business.print.moveplan.ten.get","仓店调拨通知标准打印格式（页码在上）","张明",0),
new PrintInfo(1014,"0004","仓店调拨通知标准打印格式（带金额）(页码在上)",4,"business.print.moveplan.seven.get","仓店调拨通知标准打印格式（带金额）(页码在上)","张明",0),
new PrintInfo(1014,"0005","仓店调拨通知多抬头打印格式",5,"business.print.moveplan.ten.risesget","仓店调拨通知多抬头打印格式","张明",0),
new PrintInfo(1014,"0006","仓店调拨通知多抬头打印格式（带金额）",6,"business.print.moveplan.seven.risesget","仓店调拨通知多抬头打印格式（带金额）","张明",0),
new PrintInfo(1015,"0001","跨区调拨通知标准打印格式",1,"business.print.msellplan.ten.get","跨区调拨通知标准打印格式","张明",0),
new PrintInfo(1015,"0002","跨区调拨通知标准打印格式（带金额）",2,"business.print.msellplan.seven.get","跨区调拨通知标准打印格式（带金额）","张明",0),
new PrintInfo(1015,"0003","跨区调拨通知标准打印格式（页码在上）",3,"business.print.msellplan.ten.get","跨区调拨通知标准打印格式（页码在上）","张明",0),
new PrintInfo(1015,"0004","跨区调拨通知标准打印格式（带金额、页码在上）",4,"business.print.msellplan.seven.get","跨区调拨通知标准打印格式（带金额、页码在上）","张明",0),
new PrintInfo(1015,"0005","跨区调拨通知多抬头打印格式",5,"business.print.msellplan.ten.risesget","跨区调拨通知多抬头打印格式","张明",0),
new PrintInfo(1015,"0006","跨区调拨通知多抬头打印格式（带金额）",6,"business.print.msellplan.seven.risesget","跨区调拨通知多抬头打印格式（带金额）","张明",0),
new PrintInfo(1016,"0001","仓店调拨标准打印格式",1,"business.print.move.ten.get","仓店调拨标准打印格式","张明",0),
new PrintInfo(1016,"0002","仓店调拨标准打印格式（带金额）",2,"business.print.move.seven.get","仓店调拨标准打印格式（带金额）","张明",0),
new PrintInfo(1016,"0003","仓店调拨标准打印格式（页码在上）",3,"business.print.move.ten.get","仓店调拨标准打印格式（页码在上）","张明",0),
new PrintInfo(1016,"0004","仓店调拨标准打印格式（带金额、页码在上）",4,"business.print.move.seven.get","仓店调拨标准打印格式（带金额、页码在上）","张明",0),
new PrintInfo(1016,"0005","仓店调拨单多抬头打印格式",5,"business.print.move.ten.risesget","仓店调拨单多抬头打印格式","张明",0),
new PrintInfo(1016,"0006","仓店调拨单多抬头打印格式（带金额）",6,"business.print.move.seven.risesget","仓店调拨单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1017,"0001","跨区调拨标准打印格式",1,"business.print.msell.ten.get","跨区调拨标准打印格式","张明",0),
new PrintInfo(1017,"0002","跨区调拨标准打印格式（带金额）",2,"business.print.msell.seven.get","跨区调拨标准打印格式（带金额）","张明",0),
new PrintInfo(1017,"0003","跨区调拨标准打印格式（页码在上）",3,"business.print.msell.ten.get","跨区调拨标准打印格式（页码在上）","张明",0),
new PrintInfo(1017,"0004","跨区调拨标准打印格式（带金额、页码在上）",4,"business.print.msell.seven.get","跨区调拨标准打印格式（带金额、页码在上）","张明",0),
new PrintInfo(1017,"0005","跨区调拨单多抬头打印格式",5,"business.print.msell.ten.risesget","跨区调拨单多抬头打印格式","张明",0),
new PrintInfo(1017,"0006","跨区调拨单多抬头打印格式（带金额）",6,"business.print.msell.seven.risesget","跨区调拨单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1049,"1001","同区调拨收货-差异打印格式",1,"business.print.movecy.ten.get","同区调拨收货-差异打印格式","张明",0),
new PrintInfo(1049,"1002","同区调拨收货打印格式取发货数量（15尺码）",1,"business.print.moveget.tenfive.get","同区调拨收货打印格式（15尺码）","张明",0),
new PrintInfo(1049,"1003","同区调拨收货打印格式取扫描数量（15尺码）",1,"business.print.movegetsm.tenfive.get","同区调拨收货打印格式（15尺码）","张明",0),
new PrintInfo(1050,"1001","跨区调拨收货-差异打印格式",1,"business.print.msellcy.ten.get","跨区调拨收货-差异打印格式","张明",0),
new PrintInfo(1050,"1002","跨区调拨收货打印格式取发货数量（15尺码）",2,"business.print.msellget.tenfive.get","打印商品跨区调拨收货单（15尺码）","张明",0),
new PrintInfo(1050,"1003","跨区调拨收货打印格式取扫描数量（15尺码）",3,"business.print.msellgetsm.tenfive.get","打印商品跨区调拨收货单取扫描数量（15尺码）","张明",0),
new PrintInfo(1018,"0001","退货申请标准打印格式",1,"business.print.outindentsq.ten.get","退货申请标准打印格式","张明",0),
new PrintInfo(1018,"0002","退货申请标准打印格式（带金额）",2,"business.print.outindentsq.seven.get","退货申请标准打印格式（带金额）","张明",0),
new PrintInfo(1018,"0003","退货申请标准打印格式（页码在上）",3,"business.print.outindentsq.ten.get","退货申请标准打印格式（页码在上）","张明",0),
new PrintInfo(1018,"0004","退货申请标准打印格式（带金额，页码在上）",4,"business.print.outindentsq.seven.get","退货申请标准打印格式（带金额，页码在上）","张明",0),
new PrintInfo(1018,"0005","退货申请单多抬头打印格式",5,"business.print.outindentsq.ten.risesget","退货申请单多抬头打印格式","张明",0),
new PrintInfo(1018,"0006","退货申请单多抬头打印格式（带金额）",6,"business.print.outindentsq.seven.risesget","退货申请单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1019,"0001","退货审批标准打印格式",1,"business.print.outindentchk.ten.get","退货审批标准打印格式","张明",0),
new PrintInfo(1019,"0002","退货审批标准打印格式（带金额）",2,"business.print.outindentchk.seven.get","退货审批标准打印格式（带金额）","张明",0),
new PrintInfo(1019,"0003","退货审批标准打印格式（页码在上）",3,"business.print.outindentchk.ten.get","退货审批标准打印格式（页码在上）","张明",0),
new PrintInfo(1019,"0004","退货审批标准打印格式（带金额，页码在上）",4,"business.print.outindentchk.seven.get","退货审批标准打印格式（带金额，页码在上）","张明",0),
new PrintInfo(1019,"0005","退货审批单多抬头打印格式",5,"business.print.outindentchk.ten.risesget","退货审批单多抬头打印格式","张明",0),
new PrintInfo(1019,"0006","退货审批单多抬头打印格式（带金额）",6,"business.print.outindentchk.seven.risesget","退货审批单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1020,"0001","退货发货标准打印格式",1,"business.print.outindentset.ten.get","退货发货标准打印格式","张明",0),
new PrintInfo(1020,"0002","退货发货标准打印格式（带金额）",2,"business.print.outindentset.seven.get","退货发货标准打印格式（带金额）","张明",0),
new PrintInfo(1020,"0003","退货发货标准打印格式（页码在上）",3,"business.print.outindentset.ten.get","退货发货标准打印格式（页码在上）","张明",0),
new PrintInfo(1020,"0004","退货发货标准打印格式（带金额，页码在上）",4,"business.print.outindentset.seven.get","退货发货标准打印格式（带金额，页码在上）","张明",0),
new PrintInfo(1020,"0005","退货发货单多抬头打印格式",5,"business.print.outindentset.ten.risesget","退货发货单多抬头打印格式","张明",0),
new PrintInfo(1020,"0006","退货发货单多抬头打印格式（带金额）",6,"business.print.outindentset.seven.risesget","退货发货单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1020,"0007","云栖-退货发货单多抬头打印格式(12个尺码)",7,"business.print.outindentset.tenfive.risesget","云栖-退货发货单多抬头打印格式(12个尺码)","张明",0),
new PrintInfo(1021,"0001","退货收货标准打印格式",1,"business.print.outindent.ten.get","退货收货标准打印格式","张明",0),
new PrintInfo(1021,"0002","退货收货标准打印格式（带金额）",2,"business.print.outindent.seven.get","退货收货标准打印格式（带金额）","张明",0),
new PrintInfo(1021,"0003","退货收货标准打印格式（页码在上）",3,"business.print.outindent.ten.get","退货收货标准打印格式（页码在上）","张明",0),
new PrintInfo(1021,"0004","退货收货标准打印格式（带金额，页码在上）",4,"business.print.outindent.seven.get","退货收货标准打印格式（带金额，页码在上）","张明",0),
new PrintInfo(1021,"0005","退货收货单多抬头打印格式",5,"business.print.outindent.ten.risesget","退货收货单多抬头打印格式","张明",0),
new PrintInfo(1021,"0006","退货收货单多抬头打印格式（带金额）",6,"business.print.outindent.seven.risesget","退货收货单多抬头打印格式（带金额）","张明",0),
new PrintInfo(1021,"0007","退货收货单多抬头打印格式(1/2A4纸)",7,"business.print.outindent.ten.risesget","退货收货单多抬头打印格式(1/2A4纸)","张明",0),
new PrintInfo(1021,"0008","云栖-退货收货单多抬头打印格式(12个尺码)",8,"business.print.outindent.tenfive.risesget","云栖-退货收货单多抬头打印格式(12个尺码)","张明",0),
new PrintInfo(1021,"0009","退货收货差异多抬头打印格式",9,"business.print.outindentget.ten.get","退货收货差异多抬头打印格式","张明",0),
new PrintInfo(1028,"0001","打印盘点单（一维）",1,"business.print.inventory.get","打印盘点单（一维）","张明",0),
new PrintInfo(1028,"0002","打印盘点差异单打印格式",2,"business.print.inventorycy.get","打印盘点差异单打印格式","张明",0),
new PrintInfo(1028,"0003","打印盘点单（二维）",1,"business.print.inventory.seven.get","打印盘点单（二维）","张明",0),
new PrintInfo(1029,"0001","打印库存调整单（一维）",1,"business.print.inventory.get","打印库存调整单（一维）","张明",0),
new PrintInfo(1029,"0002","打印款号调价单[差异]",1,"business.print.inventory.seven.get","打印款号调价单[差异]）","王强",0),
            new PrintInfo(1030, "0001","供应商付款凭证打印格式", 1, "business.print.supplier.cert.get", "供应商付款凭证打印格式", "张明",0),
              new PrintInfo(1030, "0002", "供应商付款凭证打印格式（页码在上）", 1, "business.print.supplier.cert.get", "供应商付款凭证打印格式（页码在上）","张明",0),
            new PrintInfo(1032, "0001", "结算方收款凭证打印格式", 1, "business.print.merchant.cert.get", "结算方收款凭证打印格式","张明",0),
              new PrintInfo(1032, "0002", "结算方收款凭证打印格式（页码在上）", 1, "business.print.merchant.cert.get", "结算方收款凭证打印格式（页码在上）","张明",0),
            new PrintInfo(2921, "0001", "订金收款凭证打印格式", 1, "business.print.dj.cert.get", "订金收款凭证打印格式","张明",0),
            new PrintInfo(1033, "0001", "生产制造单打印格式", 1, "business.print.make.ten.get", "生产制造单打印格式", "张明",0),
              new PrintInfo(1033, "0002", "生产制造单打印格式（带金额）", 2, "business.print.make.seven.get", "生产制造单打印格式（带金额）", "张明",0),
              new PrintInfo(1033, "0003", "生产制造单打印格式(页码在上)", 3, "business.print.make.ten.get", "生产制造单打印格式(页码在上)", "张明",0),
              new PrintInfo(1033, "0004", "生产制造单打印格式（带金额，页码在上）", 4, "business.print.make.seven.get", "生产制造单打印格式（带金额，页码在上）", "张明",0),
              new PrintInfo(1033, "0005", "生产制造单多抬头打印格式", 5, "business.print.make.ten.risesget", "生产制造单多抬头打印格式", "张明",0),
              new PrintInfo(1033, "0006", "生产制造单多抬头打印格式（带金额）", 6, "business.print.make.seven.risesget", "生产制造单多抬头打印格式（带金额）", "张明",0),
              new PrintInfo(1039, "0001","装箱单打印格式", 1, "business.print.tmbox.ten.get", "捡货装箱单十尺码打印格式", "张明",0),
              new PrintInfo(1039, "0002", "装箱单打印格式（带金额）", 2, "business.print.tmbox.ten.get", "捡货装箱单打印格式（带金额）十尺码", "张明",0),
               new PrintInfo(1039, "0003", "发货装箱单标签打印", 3, "business.print.sellpick.label.get", "发货装箱单标签打印", "张明",0),
               new PrintInfo(1039, "0004", "发货装箱单多抬头（15尺码）", 4, "business.print.tmbox.tenfive.risesget", "发货装箱单多抬头（15尺码）", "张明",0),
               new PrintInfo(1039, "0005", "云栖--发货装箱单多抬头（12尺码）", 5, "business.print.tmbox.tenfive.risesget", "云栖--发货装箱单多抬头（12尺码）", "张明",0),
               new PrintInfo(1039, "0006", "发货装箱单多抬头（15尺码链式）", 6, "business.print.tmbox.tenfive.risesget", "发货装箱单多抬头（15尺码链式）", "张明",0),
               new PrintInfo(1039, "2001", "青岚秋水-捡货装箱（10尺码）", 7, "business.print.tmbox.ten.get", "青岚秋水-捡货装箱（10尺码）", "张明",0),
               new PrintInfo(1039, "2002", "青岚秋水-捡货装箱（链式10尺码）", 7, "business.print.tmbox.ten.get", "青岚秋水-捡货装箱（链式10尺码）", "张明",0),
               new PrintInfo(1039, "0007", "发货装箱15尺码打印格式", 7, "business.print.tmbox.tenfive.get", "发货装箱15尺码打印格式", "张明",0),
               new PrintInfo(1039, "0008", "打印装箱单(十尺码)按款式排序", 9, "business.print.tmbox.tenorderstyle.get", "打印装箱单(十尺码)按款式排序", "张明",0),
              new PrintInfo(1040, "0001","捡货单按款式种类打印格式", 1, "business.print.pick.ten.get", "捡货单按款式种类打印格式", "张明",0), 
              new PrintInfo(1040, "0002", "捡货单多抬头打印格式（15尺码）", 2, "business.print.pick.tenfive.risesget", "捡货单多抬头打印格式（15尺码）", "张明",0),
              new PrintInfo(1040, "0003", "云栖--捡货单多抬头（12尺码）", 3, "business.print.pick.tenfive.risesget", "云栖--捡货单多抬头（12尺码）", "张明",0),
              new PrintInfo(1040, "0004", "捡货单15尺码打印格式", 4, "business.print.pick.tenfive.get", "捡货单15尺码打印格式", "张明",0),
              new PrintInfo(1040, "0005", "捡货单15尺码打印格式--按款排序", 4, "business.print.pick.tenfivebystyle.get", "捡货单15尺码打印格式--按款排序", "张明",0),
                new PrintInfo(1040, "0006", "捡货单一维打印格式", 4, "business.print.pick.onediom.get", "捡货单一维打印格式--按款排序", "张明",0),
              new PrintInfo(1042, "0001","打印商品入库装箱单(十尺码)", 1, "business.print.rktmbox.ten.get", "打印商品入库装箱单(十尺码)",  "张明",0),
               new PrintInfo(1042, "0002", "打印商品入库装箱单(十尺码)带金额", 1, "business.print.rktmbox.ten.get", "打印商品入库装箱单(十尺码)带金额", "张明",0),
              new PrintInfo(1042, "0003", "打印商品入库装箱单(十五尺码)", 1, "business.print.rktmbox.tenfive.get", "打印商品入库装箱单(十五尺码)", "张明",0),
               new PrintInfo(1042, "0004", "打印商品入库装箱单一维装箱打印格式", 1, "business.print.rktmbox.onediom.get", "打印商品入库装箱单一维装箱打印格式", "张明",0),
              new PrintInfo(1054, "0001","打印次品退厂装箱单(十尺码)", 1, "business.print.tctmbox.ten.get", "打印次品退厂装箱单(十尺码)",  "张明",0),
               new PrintInfo(1054, "0002", "打印次品退厂装箱单(十尺码)带金额", 1, "business.print.tctmbox.ten.get", "打印次品退厂装箱单(十尺码)带金额", "张明",0),
              new PrintInfo(1054, "0003", "打印次品退厂装箱单(十五尺码)", 1, "business.print.tctmbox.tenfive.get", "打印次品退厂装箱单(十五尺码)", "张明",0),
               new PrintInfo(1054, "0004", "打印次品退厂装箱单一维装箱打印格式", 1, "business.print.tctmbox.onediom.get", "打印次品退厂装箱单一维装箱打印格式", "张明",0),
              new PrintInfo(1043, "0001","打印调拨发货装箱单(十尺码)", 1, "business.print.dftmbox.ten.get", "打印调拨发货装箱单(十尺码)",  "张明",0),
               new PrintInfo(1043, "0002", "打印调拨发货装箱单(十尺码)带金额", 1, "business.print.dftmbox.ten.get", "打印调拨发货装箱单(十尺码)带金额", "张明",0),
              new PrintInfo(1043, "0003", "打印调拨发货装箱单(十五尺码)", 1, "business.print.dftmbox.tenfive.get", "打印调拨发货装箱单(十五尺码)", "张明",0),
              new PrintInfo(1044, "0001","打印跨区调拨发货装箱单(十尺码)", 1, "business.print.kftmbox.ten.get", "打印跨区调拨发货装箱单(十尺码)",  "张明",0),
               new PrintInfo(1044, "0002", "打印跨区调拨发货装箱单(十尺码)带金额", 1, "business.print.kftmbox.ten.get", "打印跨区调拨发货装箱单(十尺码)带金额", "张明",0),
              new PrintInfo(1044, "0003", "打印跨区调拨发货装箱单(十五尺码)", 1, "business.print.kftmbox.tenfive.get", "打印跨区调拨发货装箱单(十五尺码)", "张明",0),
              new PrintInfo(1041, "0001","打印退货发货装箱单(十尺码)", 1, "business.print.tftmbox.ten.get", "打印退货发货装箱单(十尺码)", "张明",0),
               new PrintInfo(1041, "0002", "打印退货发货装箱单(十尺码)带金额", 2, "business.print.tftmbox.ten.get", "打印退货发货装箱单(十尺码)带金额", "张明",0),
               new PrintInfo(1041, "0003", "发货装箱单标签打印", 3, "business.print.tftmbox.ten.get", "发货装箱单标签打印", "张明",0),
               new PrintInfo(1041, "0004", "打印退货发货装箱单(十五尺码)", 2, "business.print.tftmbox.tenfive.get", "打印退货发货装箱单(十五尺码)", "张明",0),
              new PrintInfo(2410, "0001","打印下级发货装箱单(十五尺码)", 1, "business.print.xjselltmbox.ten.get", "打印退货发货装箱单(十五尺码)",  "张明",0),
              new PrintInfo(2411, "0001","打印盘点单装箱单(七尺码)", 1, "business.print.pdtmbox.seven.get", "打印盘点单装箱单(七尺码)",  "张明",0),
               new PrintInfo(2411, "0002","打印盘点单装箱单(十尺码)带金额", 1, "business.print.pdtmbox.ten.get", "打印盘点单装箱单(十尺码)带金额",  "张明",0),
              new PrintInfo(2411, "0003", "打印盘点单装箱单(十五尺码)", 1, "business.print.pdtmbox.tenfive.get", "打印盘点单装箱单(十五尺码)", "张明",0),
               new PrintInfo(2411, "0004", "打印盘点单装箱单一维装箱打印格式", 1, "business.print.pdtmbox.onediom.get", "打印盘点单装箱单一维装箱打印格式", "张明",0),
              new PrintInfo(1045, "0001", "橙枫店铺小票打印（58mm）", 1, "business.print.depotreceipt.get", "", "张明",0),
              new PrintInfo(1045, "0002", "橙枫店铺小票打印（76mm）", 2, "business.print.depotreceipt.get", "","张明",0),
              new PrintInfo(1045, "0004", "晨光店铺小票打印（76mm）", 4, "business.print.depotreceipt.get", "晨光店铺小票打印（76mm）","张明",0),
              new PrintInfo(1045, "0005", "晨光店铺小票打印（55mm）", 5, "business.print.depotreceipt.get", "晨光店铺小票打印（55mm）","张明",0),
              new PrintInfo(1045, "0006", "锦程店铺小票打印（55mm）", 6, "business.print.depotreceipt.get", "锦程店铺小票打印（55mm）","张明",0),
              new PrintInfo(1045, "0007", "锦程店铺小票打印（76mm）", 7, "business.print.depotreceipt.get", "锦程店铺小票打印（76mm）","张明",0),
              new PrintInfo(1045, "0009", "云栖店铺小票打印（76mm）", 9, "business.print.depotreceipt.get", "云栖店铺小票打印（76mm）","张明",0),
              new PrintInfo(1045, "0010", "小票打印二维打印格式", 10, "business.print.depotreceipt.towdiom.get", "小票打印二维打印格式","张明",0),
                 new PrintInfo(2805, "0001", "会员充值小票打印", 1, "business.print.balance.get", "会员充值小票打印","张明",0),
                  new PrintInfo(1046, "0001", "结算方对账单打印格式", 1, "business.print.merchant.statement.get", "结算方对账单打印格式", "张明",0),
                   new PrintInfo(1047, "0001", "供应商对账单打印格式", 1, "business.print.supplier.statement.get", "供应商对账单打印格式", "张明",0),
                 new PrintInfo(1052, "0001", "会员充值小票打印", 1, "business.print.balance.get", "会员充值小票打印","张明",0),
                 new PrintInfo(1055, "0001", "箱档案标签打印", 1, "business.print.pick.label.get", "箱档案标签打印","张明",0),
                 new PrintInfo(1055, "0002", "箱档案标签打印（横向）", 2, "business.print.pick.label.get", "箱档案标签打印（横向）","张明",0),
                 new PrintInfo(1055, "2001", "款式装箱档案增加合并打印格式", 3, "business.print.style.tmbox.merge.get", "款式装箱档案增加合并打印格式","张明",0),
                 new PrintInfo(1056, "1001", "店铺日结单打印格式（76mm）", 1, "business.print.depotdayknot.get", "店铺日结单打印格式（76mm）","张明",0),
                 new PrintInfo(1056, "1002", "店铺日结单打印格式（58mm）", 1, "business.print.depotdayknot.get", "店铺日结单打印格式（58mm）","张明",0),
                  new PrintInfo(1057, "1001", "合并捡货单打印格式", 1, "business.print.merge.pick.ten.get", "合并捡货单打印格式","张明",0),
                  new PrintInfo(1057, "1002", "合并捡货单打印格式按单(二维)", 1, "business.print.merge.pick.twodimen.get", "合并捡货单打印格式(二维)","张明",0),
                  new PrintInfo(1057, "1003", "合并捡货单打印格式按单(二维)（分页）", 1, "business.print.merge.pick.twodimen.get", "合并捡货单打印格式(二维)（分页）","张明",0),
                  new PrintInfo(1057, "1004", "合并捡货单打印格式按明细(二维)", 1, "business.print.mergepick.onedpt.twodimen.get", "合并捡货单打印格式(二维)（分页）","张明",0),
                    new PrintInfo(1059, "1001", "装箱单标签打印(横向)", 1, "business.print.sellpick.label.get", "装箱单标签打印(横向)","张明",0),
                    new PrintInfo(1059, "1100", "装箱单标签打印(竖向)", 1, "business.print.sellpick.label.get", "装箱单标签打印(竖向)","张明",0),
                    new PrintInfo(1060, "1001", "打印捡货单合并单(多抬头十五尺码)", 1, "business.print.mergepick.tenfive.risesget", "打印捡货单合并单(多抬头十五尺码)","张明",0),
                    new PrintInfo(1060, "1002", "打印捡货单合并单(十五尺码)", 1, "business.print.mergepick.tenfive.get", "打印捡货单合并单(十五尺码)","张明",0),
                    new PrintInfo(1060, "2001", "合并打印捡货单合并单（十尺码）", 1, "business.print.merge.mergepick.ten.get", "合并打印捡货单合并单（十尺码）","张明",0),
                    new PrintInfo(1061, "1001", "合并捡货-发货单（链式）", 1, "business.print.mergepick.tenfive.risesget", "合并捡货-发货单（链式）","张明",0),
                    new PrintInfo(1062, "1001", "合单捡货-装箱单多抬头打印格式（15个尺码）", 1, "business.print.selljh.tmbox.tenfive.risesget", "合单捡货-装箱单多抬头打印格式（15个尺码）","张明",0),
                    new PrintInfo(1062, "1002", "合单捡货装箱单打印格式（15尺码）", 2, "business.print.selljh.tmbox.ten.get", "合单捡货装箱单打印格式（15尺码）","张明",0),
                     new PrintInfo(1063, "0001","打印款式库存调整单（一维）", 1, "business.print.inventory.get", "打印款式库存调整单（一维）","张明",0),
                        new PrintInfo(1025, "0001", "一维录入零售单打印", 1, "business.print.retail.One.get", "一维录入零售单打印","王强",0),
                new PrintInfo(1025, "0002", "二维录入零售单打印", 2, "business.print.retail.get", "二维录入零售单打印","王强",0),

            });
            // One service key often serves many codes, for example business.print.indent.ten.get
            // under 1007 through 1011, and business.print.inventory.get under 1028, 1029 and 1063.
            // Groups are not in numeric order either: 1048 and 2203 sit between the 1013 and 1014
            // entries. Position affects only the processing order during registration.
            return list;
        }

        /// <summary>
        /// 所有租户需要默认的打印模板
        /// </summary>
        /// <returns></returns>
        List<PrintInfo> GetDefaultPrintList()
        {
            // Both entries share code 9995 and differ only in their format-number string. Editing
            // either string registers a third row on the next run rather than renaming an existing
            // one.
            List<PrintInfo> list = new List<PrintInfo>();
            // Entries here use long composite format numbers instead of four-digit ones. They are
            // stored and matched the same way as the standard list.
            list.AddRange(new PrintInfo[] { 
                        new PrintInfo(9995, "1021003P001", "捡货单差异打印格式", 1, "business.print.sellpickcy.get", "捡货单差异打印格式", "张明", 9),
            new PrintInfo(9995, "1021012P001", "合并捡货单差异打印格式", 1, "business.print.selljhcy.get", "合并捡货单差异打印格式", "张明", 9),
            });
            return list;
        }

        /// <summary>
        /// 外单定义打印格式
        /// </summary>
        /// <returns></returns>
        List<PrintInfo> GetCustomPrintList()
        {
            // The #region and #endregion lines inside the initializer are preprocessor directives
            // and add nothing to the array. Most codes here hold a single entry, yet the format
            // number still varies: 130104501 to 130104504 use 0001 to 0004, and 102301601 and
            // 102301602 use 0001 and 0002. A lookup must therefore pass the exact pair, such as
            // 130104503 with 0003.
            List<PrintInfo> list = new List<PrintInfo>();
            // Customer-specific templates are registered for every database like the others; only
            // the existence check keeps a rerun from duplicating them.
            list.AddRange(new PrintInfo[] {  
                        new PrintInfo(6001403, "0001", "星罗发货单打印", 1, "business.print.sell.sqrprn.get", "星罗发货单打印", "张明", 9),
                        new PrintInfo(6001405, "0001", "星罗退货单打印", 1, "business.print.outindent.sqrprn.get", "星罗退货单打印", "张明",9),


                #region 固定凭证打印
                new PrintInfo(1301068, "0001", "入库固定报表打印", 1, "report.define.print.get", "入库固定报表打印","王强", 9),
                new PrintInfo(1301067, "0001", "发货固定报表打印", 1, "business.print.FH.ten.get", "发货固定报表打印","王强", 9),
                #endregion
                //款式标签打印
                new PrintInfo(1024006, "0001", "款式标签打印", 1, "business.print.prnstylelab.get", "款式标签打印", "王强", 9),
                new PrintInfo(200100101, "0001", "充值小票打印", 1, "business.print.balance.get", "充值小票打印", "王强", 9),
                 //订货会小票打印
                new PrintInfo(130104501, "0001", "订货会打印格式【按店铺打印】", 1, "business.indentcompact.print.depot.get", "订货会打印格式【按店铺打印】", "张明", 9),
                new PrintInfo(130104502, "0002", "订货会打印格式【按结算方打印】", 1, "business.indentcompact.print.merchant.get", "订货会打印格式【按结算方打印】", "张明", 9),
                new PrintInfo(130104503, "0003", "订货会打印格式黄金款分析【按店铺打印】", 1, "business.indentcompact.print.depot.analy.get", "订货会打印格式黄金款分析【按店铺打印】", "张明", 9),
                    new PrintInfo(130104504, "0004", "订货会打印格式黄金款分析【按结算方打印】", 1, "business.indentcompact.print.merchant.analy.get", "订货会打印格式黄金款分析【按结算方打印】", "张明", 9),
                        //订金
                        new PrintInfo(200102701, "0001", "订金小票打印", 1, "business.print.depositreceipt.get", "订金小票打印","陈华", 9),
                
                        new PrintInfo(102301601, "0001", "总部退货收货按箱打印1", 1, "business.print.outindent.ten.get2", "总部退货收货按箱打印", "赵磊", 9),
                        new PrintInfo(102301602, "0002", "总部退货收货按箱打印2", 1, "business.print.outindent.ten.get2", "总部退货收货按箱打印", "赵磊", 9),
                       
                        new PrintInfo(102100301, "0001", "装箱单打印", 1, "business.print.tmbox.single.get", "装箱单打印", "王强", 9),
                        new PrintInfo(1060102, "0001", "商品维修单", 1, "business.depot.repairrecord.print.get", "商品维修单打印", "王强", 9),
                        new PrintInfo(1021060, "0001", "锦程分拣装箱单打印", 1, "business.print.sell.ygsfj.get", "锦程分拣装箱单打印", "王强", 9),
                        new PrintInfo(1060104, "0001", "76MM维修单", 1, "business.depot.repairrecord.print.get", "76MM维修单打印", "王强", 9),
            });
            // Several entries here share a service key, for example the two under 102301601 and
            // 102301602 and the two under 1060102 and 1060104, so the key alone does not identify
            // a template.
            return list;
        }

        /// <summary>
        /// Four entries, one per code from 90000101 to 90000104, each with format 0001. Two of them
        /// use service keys outside the business.print prefix, which registration stores like any
        /// other key.
        /// </summary>
        List<PrintInfo> GetAppletsPrintList()
        {
            List<PrintInfo> list = new List<PrintInfo>();
            // Tablet templates are merged into the same registration pass and follow the same
            // uniqueness rule on code plus format number.
            list.AddRange(new PrintInfo[] { 
                        new PrintInfo(90000101, "0001", "IPAD批发销售开单", 1, "business.print.wholesale.order.ten.size.get", "IPAD批发销售开单", "张明", 9),
                        new PrintInfo(90000102, "0001", "IPAD批发门店调入", 1, "business.weixin.movein.print", "IPAD批发门店调入", "张明", 9),
            new PrintInfo(90000103, "0001", "IPAD批发门店调出", 1, "business.weixin.moveout.print", "IPAD批发门店调出", "张明", 9),
            new PrintInfo(90000104, "0001", "IPAD批发需求补货", 1, "business.print.wholesale.indent.ten.size.get", "IPAD批发需求补货", "张明", 9),
            });
            return list;
        }

        #endregion

        #region 将online图片下载到本地
        /// <summary>
        /// 下载在线图片并返回其字节内容
        /// </summary>
        /// <param name="imgUrl">图片在线地址</param>
        public byte[] SaveImageFromWebInByte(string imgUrl)
        {
            // A HEAD probe runs first, and any exception, timeout or status other than 200 counts
            // as a missing image. Each image therefore costs two requests.
            if (!JudgeFileExist(imgUrl))
            {
                // When the image is missing, the result is a one-byte array rather than null or
                // empty, so callers always receive a non-null array.
                return new byte[1];
            }
            // The address has already passed the probe, but the download is a separate GET built
            // with WebRequest defaults. The 1000 ms probe limit therefore does not apply here; the
            // HttpWebRequest default timeout of 100 seconds does.
            HttpWebRequest mywebReqest = (HttpWebRequest)WebRequest.Create(imgUrl);
            byte[] bytes;
            // GetResponse throws a WebException for error statuses. An image that passed the HEAD
            // probe but fails on GET therefore raises an exception to the caller instead of
            // returning the one-byte placeholder.
            using (System.IO.Stream responseStream = mywebReqest.GetResponse().GetResponseStream())
            {
                // The whole body is buffered in memory before anything is returned, so memory use
                // grows with the image size.
                using (MemoryStream m = new MemoryStream())
                {
                    // count totals the bytes received, buff is reused for every chunk, and read
                    // holds the length of the latest chunk. The 1024 bytes per read is only the
                    // chunk size, not a limit on image size.
                    int count = 0;
                    byte[] buff = new byte[1024];
                    int read = 0;
                    // Reads continue until the stream reports zero bytes, because a single Read
                    // may return fewer bytes than the buffer holds. The count totals the bytes
                    // actually received; for example, 2500 bytes arrive as reads of 1024, 1024 and
                    // 452.
                    while ((read = responseStream.Read(buff, 0, 1024)) > 0)
                    {
                        count += read;
                        // Only the first read bytes of buff are written, because when a chunk is
                        // shorter, the rest of the buffer still holds data from an earlier chunk.
                        m.Write(buff, 0, read);
                    }
                    // The memory stream must be rewound before reading, or the reader would start
                    // at the end and return nothing.
                    m.Position = 0;
                    // Disposing the BinaryReader also closes the memory stream it wraps. The outer
                    // using then disposes that stream again, which a MemoryStream accepts without
                    // error.
                    using (BinaryReader reader = new BinaryReader(m))
                    {
                        // Reading exactly count bytes returns the whole download. This equals the
                        // memory stream's length because every byte read was written to it.
                        bytes = reader.ReadBytes(count);
                    }
                }
            }
            // On success the array length equals the body length. A zero-length body gives an
            // empty array, which differs from the one-byte array returned for a missing image.
            return bytes;
        }

        /// <summary>
        /// 压缩图片
        /// </summary>
        /// <param name="imgUrl">图片在线地址</param>
        /// <param name="quality">压缩质量（1-100）</param>
        private byte[] CompressionImage(string imgUrl, long quality)
        {
            // Same rule as the plain download: a missing image yields a one-byte array, and the
            // one-byte array is what gets stored for that style.
            if (!JudgeFileExist(imgUrl))
            {
                return new byte[1];
            }
            // As in the plain download, a second GET follows the HEAD probe, using the default
            // request timeout rather than the probe's 1000 ms.
            HttpWebRequest mywebReqest = (HttpWebRequest)WebRequest.Create(imgUrl);
            // This method catches nothing: an error from GetResponse, decoding or encoding leaves
            // the method. When called from UpdateImage, it ends that loop, and the rows already
            // processed stay as written.
            using (System.IO.Stream responseStream = mywebReqest.GetResponse().GetResponseStream())
            {
                using (MemoryStream m = new MemoryStream())
                {
                    int count = 0;
                    byte[] buff = new byte[1024];
                    int read = 0;
                    // The same read-until-zero loop as the plain download, writing each chunk into
                    // the memory stream that the decoder reads next.
                    while ((read = responseStream.Read(buff, 0, 1024)) > 0)
                    {
                        count += read;
                        m.Write(buff, 0, read);
                    }
                    // Without rewinding, Image.FromStream would start at the end of the data and
                    // throw instead of decoding.
                    m.Position = 0;
                    // GDI+ needs the source stream to stay open for as long as the image is in
                    // use, which is why the image is created and used inside the memory stream's
                    // scope.
                    using (Image image = Image.FromStream(m))
                    {
                        //创建Bitmap位图
                        using (Bitmap bitmap = new Bitmap(image))
                        {
                            // The codec is chosen from the source image's own format, so the
                            // output keeps the input format. The quality setting changes size for
                            // JPEG; other encoders may ignore it.
                            ImageCodecInfo imageCodecInfo = GetEncoder(image.RawFormat);
                            // Quality is the only encoder setting supplied; all others stay at the
                            // codec's defaults.
                            System.Drawing.Imaging.Encoder encoderParameter = System.Drawing.Imaging.Encoder.Quality;
                            // The count given here must match the number of slots filled; exactly
                            // one is filled, at index 0.
                            EncoderParameters encoderParameters = new EncoderParameters(1);
                            // Quality is on the encoder's 0 to 100 scale, where a lower value
                            // gives a smaller, coarser image.
                            EncoderParameter imageQualityParameter = new EncoderParameter(encoderParameter, quality);
                            encoderParameters.Param[0] = imageQualityParameter;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                // The codec comes from GetEncoder; if it found none, the null
                                // codec makes Save throw.
                                bitmap.Save(ms, imageCodecInfo, encoderParameters);
                                // Encoder parameters hold unmanaged resources, so they are
                                // disposed before the bytes are returned.
                                encoderParameters.Dispose();
                                imageQualityParameter.Dispose();
                                // ToArray copies the whole stream regardless of its position, so
                                // no rewind is needed after Save. With the quality of 40 that
                                // UpdateImage passes, a JPEG source comes back as a JPEG
                                // re-encoded at quality 40.
                                return ms.ToArray();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 获取编码器的相关参数
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Codecs are matched by comparing each codec's format id with the format's Guid; null
            // is returned when no codec matches.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                // RawFormat of a decoded image carries the Guid of the format it was read from. A
                // PNG source is therefore compared against each codec's FormatID, and the first
                // codec with the PNG Guid is returned.
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            // Reached when no codec in the array has a matching format id. CompressionImage passes
            // the null straight on to Bitmap.Save without checking it.
            return null;
        }
        /// <summary>
        /// 判断图片在线地址是否存在
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static bool JudgeFileExist(string url)
        {
            // Every failure ends in the catch and returns false. This includes a null url, since
            // the Uri constructor throws on null, and a relative address, which Uri rejects
            // without a scheme.
            try
            {
                // The request is built from a Uri, so a malformed address throws here, is caught,
                // and is reported as a missing file.
                var request = (HttpWebRequest)WebRequest.CreateDefault(new Uri(url));
                // HEAD asks only for the status and headers, so the probe does not transfer the
                // image body. A server that refuses HEAD makes the image count as missing even if
                // a GET would succeed.
                request.Method = "HEAD";
                // The probe waits at most 1000 ms; a slower server is treated the same as a
                // missing file.
                request.Timeout = 1000;
                // The response is used only for its status code.
                var response = (HttpWebResponse)request.GetResponse();
                // Only an exact 200 counts as present. Other statuses either throw inside
                // GetResponse and land in the catch, or return false here.
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch
            {
                //URL does not exist
                return false;
            }
        }
        /// <summary>
        /// Works on the caller's connection and opens no transaction of its own. Whether rows
        /// updated before a failure are kept or undone therefore depends on what the caller does
        /// with that connection.
        /// </summary>
        public void UpdateImage(DbBase db, string temp)
        {
            DAPrintPublic da = new DAPrintPublic();
            // Each row returned for the temp table must carry the image address in the "图片" column
            // and the "style_id" key used to write the bytes back.
            DbArray array = da.GetTempInfo(db, temp);
            // An empty result runs the loop zero times, so nothing is downloaded or written. Rows
            // are handled in the order GetTempInfo returns them.
            foreach (DbObject ds in array)
            {
                // Every row's image is downloaded and recompressed at quality 40, one row at a
                // time and synchronously, so total time grows with the row count plus up to one
                // second of probe timeout per unreachable image.
                byte[] bytes = CompressionImage(ds.GetString("图片"), 40L);
                // The compressed bytes replace the image for that style in the same temp table. A
                // missing image writes the one-byte placeholder instead of leaving the old value.
                da.UpdateImage(db, temp, bytes, ds.GetString("style_id"));
            }
        }
        #endregion
    }
}
