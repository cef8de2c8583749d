/*
 * Serves a size-by-size report of styles and colours. Query pulls three size lists through
 * DASeachAllDBHDetail on one DbReport, then returns both a grid column layout and the report rows
 * as JSON. GetFields builds that layout from the size lists and from the request values
 * checkstates, width and visible, in column groups for orders, B发货, C未发 and D库存. The size lists
 * must be fetched before either the layout or the rows are built, since both take them as input.
 * GetDbfhAll opens a DbBase and returns a result with nothing set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// Business object whose public methods are exposed through ApiAttr keys; it reads request
    /// values through self.Params and self.Get.
    /// </summary>
    public class BLSeachAllDBHDetail : BaseBusiness
    {

        #region 表格查询
        /// <summary>
        /// 查询调拨汇总
        /// </summary>
        /// <returns>调拨明细单据列表</returns>
        [ApiAttr("business.seachalldbh.item.searchall", "款式信息")]
        public CloudDataEntity Query()
        {
            CloudDataEntity res = new CloudDataEntity();
            // The DbReport is disposed at the end of the using block, so every data-access call,
            // QueryReport included, must run inside it.
            using (DbReport query = this.self.GetDbReport())
            {
                DASeachAllDBHDetail da = new DASeachAllDBHDetail();

                // size feeds the stock column group: it is passed to GetFields as the stock
                // argument, not as db or fh.
                DbArray size = da.GetSize(query, this.self.Params);

                // db drives both the order group and the unshipped group in GetFields, while fh
                // drives only the shipped group.
                DbArray db = da.GetDBHSize(query, this.self.Params);

                DbArray fh = da.GetFHSize(query,this.self.Params);

                // MessageInfo carries the column layout; checkstates selects the title of the
                // order group.
                res.MessageInfo = JsonHelper.ModelToJson(GetFields(db, fh,size, self.Get("checkstates").Value));
                // Data carries the rows; the same three size lists go to QueryReport, so rows and
                // layout come from one set of sizes.
                res.Data = JsonHelper.ModelToJson(da.QueryReport(query, db, fh, size, this.self.Params));
            }
            return res;
        }
        /// <summary>
        /// 根据存档读取字段属性
        /// </summary>
        /// <returns></returns>
        private List<DevGridViewColumns> GetFields(DbArray db,DbArray fh,DbArray stock,string states)
        {
            // Stays empty when checkstates is anything other than all, dh or bh, including null;
            // in that case the order columns get a blank group title and the C未发 group is left out
            // entirely.
            string groupTitle = "";
            switch(states)
            {
                case "all":
                    groupTitle = "A订补货";
                    break;
                case "dh":
                    groupTitle = "A订货";
                    break;
                case "bh":
                    groupTitle = "A补货";
                    break;
            }
            // Width used for every per-size column; Convert.ToInt32 throws on text that is not an
            // integer, while subtotal and price columns keep their own fixed widths.
            int width = Convert.ToInt32(self.Get("width").Value);
            List<DevGridViewColumns> res = new List<DevGridViewColumns>();
            // Six fixed leading columns; xuhao is summarised as a count, the rest as text.
            res.AddRange(new DevGridViewColumns[6] {
                new DevGridViewColumns() { FieldName = "xuhao", Caption = "序号", Visible = true, Width = 50,GroupTitle="",SummaryItem=SummaryItem.Count}, 
                new DevGridViewColumns() { FieldName = "styleid", Caption = "款式编码", Visible = true, Width = 150,GroupTitle="",SummaryItem=SummaryItem.Text},
                new DevGridViewColumns() { FieldName = "stylename", Caption = "款式名称", Visible = true, Width = 150,GroupTitle="",SummaryItem=SummaryItem.Text}, 
                new DevGridViewColumns() { FieldName = "colorid", Caption = "颜色编码", Visible = true, Width = 100,GroupTitle="",SummaryItem=SummaryItem.Text},
                new DevGridViewColumns() { FieldName = "colorname", Caption = "颜色名称", Visible = true, Width = 100,GroupTitle="",SummaryItem=SummaryItem.Text}, 
                new DevGridViewColumns() { FieldName = "st_bd", Caption = "波段", Visible = true, Width = 80,GroupTitle="",SummaryItem=SummaryItem.Text},
            });

            //订货数量
            if (db.Count != 0)
            {
                // One column per db size: sizeid "xl" gives FieldName "kXL" with caption "xl",
                // since only the FieldName is upper-cased.
                foreach (DbObject temp in db)
                {
                    res.AddRange(new DevGridViewColumns[1]
                    {
                        new DevGridViewColumns() {FieldName=string.Format("{0}","k"+temp.GetString("sizeid").ToUpper()), 
                        Caption=string.Format("{0}",temp.GetString("sizeid")),GroupTitle=groupTitle,
                        Visible = true, Width = width,SummaryItem = SummaryItem.Sum}
                    });
                }
                // The subtotal and price columns follow the per-size ones and appear only when db
                // has rows.
                res.AddRange(new DevGridViewColumns[1]{
                    new DevGridViewColumns{ FieldName="znums",Caption="A小计",Visible=true, 
                        Width = 70,GroupTitle=groupTitle,SummaryItem = SummaryItem.Sum}
                });
                //价格
                if (Convert.ToBoolean(self.Get("visible").Value))
                {
                    // The three amount columns are added only when visible converts to true; each
                    // group checks the same value, so prices appear in every group that is present
                    // or in none.
                    res.AddRange(new DevGridViewColumns[3]{
                        new DevGridViewColumns{ FieldName="j_price",Caption="B原价金额",Visible=true, Width = 80,
                            GroupTitle=groupTitle,SummaryItem = SummaryItem.Sum},
                        new DevGridViewColumns{FieldName="x_price", Caption="C现价金额",Visible=true, Width = 80,
                            GroupTitle=groupTitle,SummaryItem = SummaryItem.Sum},new DevGridViewColumns(){ 
                        FieldName="s_price", Caption="D结算金额",Visible=true, Width = 80,
                            GroupTitle=groupTitle,SummaryItem = SummaryItem.Sum}});
                }
            }
            // The shipped group uses fh sizes with prefix f, so sizeid "m" gives "fM"; it is
            // skipped when fh is empty, whatever checkstates holds.
            if (fh.Count != 0)
            {
                foreach (DbObject temp in fh)
                {
                    res.AddRange(new DevGridViewColumns[1]
                    {
                        new DevGridViewColumns() {FieldName=string.Format("{0}","f"+temp.GetString("sizeid").ToUpper()), 
                        Caption=string.Format("{0}",temp.GetString("sizeid")),
                        GroupTitle="B发货",
                        Visible = true, Width = width,SummaryItem = SummaryItem.Sum}
                    });
                }
                res.AddRange(new DevGridViewColumns[1]{
                    new DevGridViewColumns{ FieldName="fnums",Caption="A小计",Visible=true, 
                        Width = 70,GroupTitle="B发货",SummaryItem = SummaryItem.Sum}
                });
                if (Convert.ToBoolean(self.Get("visible").Value))
                {
                    res.AddRange(new DevGridViewColumns[3]{
                        new DevGridViewColumns{ FieldName="fjprice",Caption="B原价金额",Visible=true, 
                            Width = 80,GroupTitle="B发货",SummaryItem = SummaryItem.Sum},
                        new DevGridViewColumns{FieldName="fxprice", Caption="C现价金额",Visible=true, 
                            Width = 80,GroupTitle="B发货",SummaryItem = SummaryItem.Sum},new DevGridViewColumns(){ 
                        FieldName="fsprice", Caption="D结算金额",Visible=true, 
                            Width = 80,GroupTitle="B发货",SummaryItem = SummaryItem.Sum}});
                }
            }
            // The unshipped group reuses the db sizes with prefix wf rather than the fh sizes, and
            // it is added whenever checkstates was recognised, even if db is empty; in that case
            // only its subtotal and price columns appear.
            if (groupTitle != "")
            {
                foreach (DbObject temp in db)
                {
                    res.AddRange(new DevGridViewColumns[1]
                    {
                        new DevGridViewColumns() {FieldName=string.Format("{0}","wf"+temp.GetString("sizeid").ToUpper()), 
                        Caption=string.Format("{0}",temp.GetString("sizeid")),
                        GroupTitle="C未发",
                        Visible = true, Width = width,SummaryItem = SummaryItem.Sum}
                    });
                }
                res.AddRange(new DevGridViewColumns[1]{
                    new DevGridViewColumns{ FieldName="wfnums",Caption="A小计",Visible=true, 
                        Width = 70,GroupTitle="C未发",SummaryItem = SummaryItem.Sum}
                });
                //价格
                if (Convert.ToBoolean(self.Get("visible").Value))
                {
                    res.AddRange(new DevGridViewColumns[3]{
                        new DevGridViewColumns{ FieldName="wfjprice",Caption="B原价金额",Visible=true, 
                            Width = 80,GroupTitle="C未发",SummaryItem = SummaryItem.Sum},
                        new DevGridViewColumns{FieldName="wfxprice", Caption="C现价金额",Visible=true, 
                            Width = 80,GroupTitle="C未发",SummaryItem = SummaryItem.Sum},new DevGridViewColumns(){ 
                        FieldName="wfsprice", Caption="D结算金额",Visible=true, 
                            Width = 80,GroupTitle="C未发",SummaryItem = SummaryItem.Sum}});
                }

            }
            // The stock group is always added: per-size columns from the stock list with prefix
            // whid, then its subtotal, even when stock is empty.
            foreach (DbObject temp in stock)
            {
                res.AddRange(new DevGridViewColumns[1]
                    {
                        new DevGridViewColumns() {FieldName=string.Format("{0}","whid"+temp.GetString("sizeid").ToUpper()), 
                        Caption=string.Format("{0}",temp.GetString("sizeid")),GroupTitle="D库存",
                        Visible = true, Width = width,SummaryItem = SummaryItem.Sum}
                    });
            }
            res.AddRange(new DevGridViewColumns[1]{
                    new DevGridViewColumns{ FieldName="whidnums",Caption="A小计",
                    Visible=true, Width = 70,GroupTitle="D库存",SummaryItem = SummaryItem.Sum}
                });
            if (Convert.ToBoolean(self.Get("visible").Value))
            {
                res.AddRange(new DevGridViewColumns[3]{
                        new DevGridViewColumns{ FieldName="whidjprice",Caption="B原价金额",Visible=true, 
                            Width = 80,GroupTitle="D库存",SummaryItem = SummaryItem.Sum},
                        new DevGridViewColumns{FieldName="whidxprice", Caption="C现价金额",Visible=true, 
                            Width = 80,GroupTitle="D库存",SummaryItem = SummaryItem.Sum},
                        new DevGridViewColumns{ FieldName="whidsprice", Caption="D结算金额",Visible=true, 
                            Width = 80,GroupTitle="D库存",SummaryItem = SummaryItem.Sum}});
            }
            // Columns come back in the order they were added: the fixed columns, then the order
            // group, B发货, C未发 and D库存.
            return res;
        }
        #endregion

        /// <summary>
        /// Returns a CloudDataEntity with nothing set by this method; the DbBase is opened and
        /// disposed within the call.
        /// </summary>
        [ApiAttr("report.evrirex.seachalldbh.item", "查询报表")]
        public CloudDataEntity GetDbfhAll()
        {
            CloudDataEntity res = new CloudDataEntity();
            using (DbBase query = this.self.GetDbBase())
            {
                DASeachAllDBHDetail da = new DASeachAllDBHDetail();
            }
            return res;
        }

    }
}
