/*
 * Builds a year-over-year style sales and stock report. GetRepot fetches the rows from
 * DAStoreSalesCompare and takes the year from the filer_date parameter. From that year it builds a
 * grid column layout in which one column group is titled with that year and another with the
 * following year. The rows go into Data and the column list into MessageInfo, so one response
 * carries both data and layout. GetFields reads no data, and nothing in this code checks that its
 * FieldName values match the columns of the returned table.
 */
using System;
using System.Collections.Generic;
using Cloud.Public.Entity;
using Cloud.Public;
using RENVAREX.ZalteNix.DataAccess;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// The class-level attribute carries only a caption, while the method attribute also gives the
    /// API name that clients call.
    /// </summary>
    [ApiAttr("同比店铺销存分析报表")]
    public class BLStoreSalesCompare : BaseBusiness
    {
        [ApiAttr("repot.evrirex.StoreSalesreport.get", "同比店铺销存分析报表")]
        public CloudDataEntity GetRepot()
        {
            // The connection is opened once and is disposed when the using block ends, including
            // on the return inside it.
            using (DbBase db = self.GetDbBase())
            {
                CloudDataEntity entity = new CloudDataEntity();
                DAStoreSalesCompare das = new DAStoreSalesCompare();
                // The table is fetched with all request parameters before the date is read, so a
                // malformed filer_date fails only after the query has run.
                entity.Data = JsonHelper.ModelToJson(das.GetTable(db, self.Params));
                // The key is filer_date exactly, and its value must begin with a four-digit year.
                string filte = self.Get("filer_date").Value;
                // Substring(0, 4) throws ArgumentOutOfRangeException for a value shorter than four
                // characters.
                string year1 = filte.Substring(0, 4);
                // Convert.ToInt32 throws FormatException if those four characters are not a
                // number. Otherwise, leading digits N give the group titles N and N+1 as plain
                // text.
                string year2 = (Convert.ToInt32(year1) + 1).ToString();
                // Here MessageInfo carries the serialized column list, not message text.
                entity.MessageInfo = JsonHelper.ModelToJson(GetFields(year1, year2));
                entity.Tag = 88;
                return entity;
            }
        }

        /// <summary>
        /// 获取报表列
        /// </summary>
        /// <returns></returns>
        private List<DevGridViewColumns> GetFields(string year, string nextyear)
        {
            // Assembles 38 columns in four groups. First come seven style attribute columns with
            // no group title or summary. Next come twelve columns grouped under year and twelve
            // under nextyear, whose field names mostly add a leading d (acount becomes dcount).
            // Last come seven comparison columns under one fixed title. In each year group, the
            // first seven quantity, amount and stock columns use SUM, while the five rate columns
            // set no SummaryItem. In the comparison group, the three growth amounts use SUM and
            // the four growth ratios set none.
            List<DevGridViewColumns> fields = new List<DevGridViewColumns>();
            //款式货号归属信息
            fields.AddRange(new DevGridViewColumns[] { 
                 new DevGridViewColumns() {  FieldName="xuhao", Caption="序号", Visible = true, Width = 60, SummaryItem = SummaryItem.NONE },
                new DevGridViewColumns() {  FieldName="st_type", Caption="款式种类", Visible = true, Width = 100, SummaryItem = SummaryItem.NONE },
                new DevGridViewColumns() {  FieldName="st_dl", Caption="款式大类", Visible = true, Width = 100, SummaryItem = SummaryItem.NONE },
                new DevGridViewColumns() {  FieldName="st_xl", Caption="款式小类", Visible = true, Width = 120, SummaryItem = SummaryItem.NONE },
                new DevGridViewColumns() {  FieldName="styleid", Caption="款式编码", Visible = true, Width = 150 ,SummaryItem = SummaryItem.NONE },
                new DevGridViewColumns() {  FieldName="s_name",Caption="商品名称", Visible = true, Width = 150,SummaryItem = SummaryItem.NONE },
                new DevGridViewColumns() {  FieldName="st_month",Caption="款式季节", Visible = true, Width = 80,SummaryItem = SummaryItem.NONE }
              });
            //跟年数据
            fields.AddRange(new DevGridViewColumns[] { 
                new DevGridViewColumns() { FieldName = "nums", Caption = "销量", Visible = true, Width = 70 ,GroupTitle = year ,SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "spsums", Caption = "销售额", Visible = true, Width = 85 ,GroupTitle=year ,SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "maolie", Caption = "毛利额", Visible = true, Width = 100 ,GroupTitle = year ,SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "mk_num", Caption = "门店库存数", Visible = true, Width = 80 ,GroupTitle = year ,SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "ck_num", Caption = "总仓库存数", Visible = true, Width = 80 ,GroupTitle = year ,SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "mkprice", Caption = "门店库存成本金额", Visible = true, Width = 100 ,GroupTitle = year ,SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "ckprice", Caption = "总仓库存成本金额", Visible = true, Width = 100 ,GroupTitle = year ,SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "mlv", Caption = "毛利率", Visible = true, Width = 80 ,GroupTitle = year},
                new DevGridViewColumns() { FieldName = "xhv", Caption = "消化率", Visible = true, Width = 80 ,GroupTitle = year},
                new DevGridViewColumns() { FieldName = "dxv", Caption = "动销率", Visible = true, Width = 80 ,GroupTitle = year},
                new DevGridViewColumns() { FieldName = "acount", Caption = "平均折扣", Visible = true, Width = 60 ,GroupTitle = year},
                new DevGridViewColumns() { FieldName = "dpv", Caption = "定价倍率", Visible = true, Width = 60 ,GroupTitle = year}
            });
            //下一年数据
            fields.AddRange(new DevGridViewColumns[] { 
                new DevGridViewColumns() { FieldName = "dnums", Caption = "销量", Visible = true, Width = 70 ,GroupTitle = nextyear ,  SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "dspsums", Caption = "销售额", Visible = true, Width = 85 ,GroupTitle = nextyear,  SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "dmaolie", Caption = "毛利额", Visible = true, Width = 100 ,GroupTitle = nextyear  , SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "dmk_num", Caption = "门店库存数", Visible = true, Width = 80,GroupTitle = nextyear  , SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "dck_num", Caption = "总仓库存数", Visible = true, Width = 80,GroupTitle = nextyear  , SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "dmkprice", Caption = "门店库存成本金额", Visible = true, Width = 100,GroupTitle = nextyear  , SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "dckprice", Caption = "总仓库存成本金额", Visible = true, Width = 100 ,GroupTitle = nextyear , SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "dmlv", Caption = "毛利率", Visible = true, Width = 80 ,GroupTitle = nextyear},
                new DevGridViewColumns() { FieldName = "dxhv", Caption = "消化率", Visible = true, Width = 80 ,GroupTitle = nextyear},
                new DevGridViewColumns() { FieldName = "ddxv", Caption = "动销率", Visible = true, Width = 80 ,GroupTitle = nextyear},
                new DevGridViewColumns() { FieldName = "dcount", Caption = "平均折扣", Visible = true, Width = 60 ,GroupTitle = nextyear},
                new DevGridViewColumns() { FieldName = "ddpv", Caption = "定价倍率", Visible = true, Width = 60 ,GroupTitle = nextyear}
            });
            //增长比
            fields.AddRange(new DevGridViewColumns[] {                 
                new DevGridViewColumns() { FieldName = "moneyup", Caption = "销售金额增长", Visible = true, Width = 100 ,GroupTitle = "相对比(负数下降，正数为增长)" ,SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "maoliup", Caption = "毛利额增长", Visible = true, Width = 100 ,GroupTitle = "相对比(负数下降，正数为增长)",SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "whidup", Caption = "库存成本增长", Visible = true, Width = 100 ,GroupTitle = "相对比(负数下降，正数为增长)",SummaryItem = SummaryItem.SUM},
                new DevGridViewColumns() { FieldName = "moneybiliup", Caption = "销售金额增长比例", Visible = true, Width = 130 ,GroupTitle = "相对比(负数下降，正数为增长)"},
                new DevGridViewColumns() { FieldName = "maolibiliup", Caption = "毛利额比例", Visible = true, Width = 100 ,GroupTitle = "相对比(负数下降，正数为增长)"},
                new DevGridViewColumns() { FieldName = "mk_up", Caption = "门店库存成本金额增长比例", Visible = true, Width = 130 ,GroupTitle = "相对比(负数下降，正数为增长)"},
                new DevGridViewColumns() { FieldName = "ck_up", Caption = "总仓库存成本金额增长比例", Visible = true, Width = 130 ,GroupTitle = "相对比(负数下降，正数为增长)"}
            });

            // The order of the AddRange calls is the order of the returned list, so an inserted
            // column shifts every later one.
            return fields;
        }
    }
}
