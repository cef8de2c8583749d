/*
 * Serves two request endpoints. One returns one page of label-form rows. The other builds a
 * goods-document report, returning column headers in MessageInfo and rows in Data. Query reads the
 * "states" document-type number and the "type" layout flag, fetches three size lists from the
 * report database, and builds the headers. PdGetFields builds them for states 6 and GetFields for
 * all other states. Query then picks one of four data-access report queries. Both header builders
 * and the "二维" data queries receive the same size lists, so every listed size becomes its own
 * column.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic;

using RENVAREX.ZalteNix.DataAccess;

namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// Business endpoints for label-form queries. Every request value is read through self.Get or
    /// self.Params, and the database handle is opened and disposed within each public method.
    /// </summary>
    public class BLTmLabel : BaseBusiness
    {
        /// <summary>
        /// 数据查询
        /// </summary>
        [ApiAttr("business.tmlabel.form.yhcdata.get","按业务类别查询数据")]
        public CloudDataEntity QueryData()
        {
            // The result carries the serialized page in Data, the total row count in RecordCount
            // and the caller's user id in Tag.
            CloudDataEntity dataEntity = new CloudDataEntity();

            // The connection is disposed when the block ends, so the table is serialized to JSON
            // inside the block, while it is still open.
            using (DbBase db = self.GetDbBase())
            {
                // The page table starts out carrying only the requested page index, taken from the
                // "pageindex" request value.
                DbPageTable dt = new DbPageTable();
                dt.PageIndex = self.Get("pageindex").ToInt32();
                DALabelForm DAL = new DALabelForm();
                // queryData gets the page table and every request parameter, and the table it
                // returns replaces the local one. Both Data and RecordCount are read from that
                // returned table.
                dt = DAL.queryData(db, dt, self.Params);

                dataEntity.Data = dt.ToJson();
                dataEntity.RecordCount = dt.RecordCount;

                // The user id is converted to an int because Tag holds an int, so a user id that
                // is not numeric makes this conversion throw.
                dataEntity.Tag = Convert.ToInt32(self.UserId);
            }

            return dataEntity;
        }

        /// <summary>
        /// 查询报表
        /// </summary>
        [ApiAttr("business.produce.sub.data.get","款式信息")]
        public CloudDataEntity Query()
        {
            // Headers go into MessageInfo and rows into Data, each as a separate JSON string. The
            // caller needs both to show the grid.
            CloudDataEntity dataEntity = new CloudDataEntity();

            // Reports use a report database handle from GetDbReport, not the DbBase used by
            // QueryData.
            using (DbReport db = self.GetDbReport())
            {
                DALabelForm DAL = new DALabelForm();
                // The document-type number follows the list above PdGetFields: 1 purchase, 2
                // request, 3 loss, 4 return, 5 transfer out, 6 stocktake. It selects both the
                // header builder and the data query.
                int states = Convert.ToInt32(self.Get("states").Value);

                // All three size lists are fetched for every document type. Only the stocktake
                // path (states 6) reads sksize and cysize. The other paths use only size.
                DbArray size = DAL.GetSize(db,self.Params,states); //尺码
                DbArray sksize = DAL.GetSkSize(db, self.Params, states);
                DbArray cysize = DAL.GetCySize(db, self.Params, states);

                //获取表头
                if(states != 6)
                {
                    dataEntity.MessageInfo = JsonHelper.ModelToJson(GetFields(size, states));
                
                }
                else
                {
                    dataEntity.MessageInfo = JsonHelper.ModelToJson(PdGetFields(size,sksize,cysize,states));
                }



                // Any "type" value other than exactly "二维" takes the single-row-per-size branch.
                // The header builders, though, add the one-dimensional sizeid column only when the
                // value is exactly "一维".
                if (self.Get("type").Value == "二维")
                {
                    //双向报表
                    if (states == 6)
                    {
                        // The two-dimensional stocktake query gets all three size lists, matching
                        // the pd_, kc_ and cy_ column groups built by PdGetFields.
                        dataEntity.Data = JsonHelper.ModelToJson(DAL.QueryPDReport(db, self.Params,size,sksize,cysize));
                    }
                    else
                    {
                        // The two-dimensional query for other types gets the same size list that
                        // GetFields turns into "k"-prefixed columns.
                        dataEntity.Data = JsonHelper.ModelToJson(DAL.QuerytwoReport(db, self.Params,size));
                    }
                }
                else
                {
                    //单项报表
                    if (states == 6)
                    {
                        // The one-dimensional stocktake query takes no size list, because sizes
                        // appear as row values under the single sizeid column.
                        dataEntity.Data = JsonHelper.ModelToJson(DAL.QueryPDOneReport(db, self.Params));
                    }
                    else
                    {
                        // Unlike the stocktake case, the one-dimensional query for other types is
                        // still passed the size list.
                        dataEntity.Data = JsonHelper.ModelToJson(DAL.QueryoneReport(db, self.Params, size));
                    }
                }
               
            }

            return dataEntity;
        }

        //单据
        //1.采购单（入库单） 2.请货单 3.报损单 4.退货单 5.请调单（调出） 6.盘点单

        /// <summary>
        /// 获取盘点单列头
        /// </summary>
        private List<DevGridViewColumns> PdGetFields(DbArray pd, DbArray kc,DbArray cy,int states)
        {
            // Columns are appended in display order, so moving an AddRange call moves that column
            // in the grid. The parameters pd, kc and cy are the size lists for counted, stock and
            // difference quantities.
            List<DevGridViewColumns> fields = new List<DevGridViewColumns>();


            // Leading columns shared by every stocktake layout. The row number column uses Count
            // as its footer summary, and the other two show no summary.
            fields.AddRange(new List<DevGridViewColumns>()
            {
				new DevGridViewColumns{ FieldName="xuhao", Caption="序号", Visible=true, Width=50,GroupTitle="",SummaryItem=SummaryItem.Count},
				new DevGridViewColumns{ FieldName="styleid", Caption="款式编号", Visible=true, Width=100,GroupTitle="",SummaryItem=SummaryItem.Non},
                new DevGridViewColumns{ FieldName="style_name", Caption="款式名称", Visible=true, Width=110,GroupTitle="",SummaryItem=SummaryItem.Non},
			});

            // The mnemonic code column appears only in the "二维" layout.
            if (self.Get("type").Value == "二维")
            {
                fields.AddRange(new List<DevGridViewColumns>
			    {
				    new DevGridViewColumns{ FieldName="style_help", Caption="助记码", Visible=true, Width=100,GroupTitle="",SummaryItem=SummaryItem.Non},
			    });
            }

            // The material flag column is stocktake-specific and is absent from GetFields.
            fields.AddRange(new List<DevGridViewColumns>
			{
				new DevGridViewColumns{ FieldName="st_wl", Caption="是否物料", Visible=true, Width=100,GroupTitle="",SummaryItem=SummaryItem.Non},
			});

            //颜色
            fields.AddRange(new List<DevGridViewColumns >
            {
                new DevGridViewColumns{ FieldName="colorid", Caption="颜色编号", Visible=true, Width=80,GroupTitle="",SummaryItem=SummaryItem.Non},
                new DevGridViewColumns{ FieldName="color_name", Caption="颜色名称", Visible=true, Width=80,GroupTitle="",SummaryItem=SummaryItem.Non},
            });

            // In the "二维" layout, sizes become columns. When "filter_inventory_cyview" is true,
            // only the per-size difference group is shown. Otherwise three groups are shown in
            // this order: counted, stock, difference.
            if (self.Get("type").Value == "二维")
            {
                if (Convert.ToBoolean(self.Get("filter_inventory_cyview").Value))
                {
                    if (cy.Count > 0)
                    {
                        foreach (var item in cy)
                        {
                            // The field name is the prefix plus the size id upper-cased, while the
                            // caption keeps the original text. For example, size "xl" gives field
                            // "cy_XL" and caption "xl". The difference text in GroupTitle groups
                            // these columns under one band.
                            fields.AddRange(new List<DevGridViewColumns>
                            {
                                new DevGridViewColumns{ FieldName=string.Format("cy_{0}",item.GetString("sizeid").ToUpper()), Caption=string.Format( "{0}", item.GetString("sizeid")), Visible=true, Width=50,GroupTitle="差异数量",SummaryItem=SummaryItem.Sum},
					            
                            });
                        }
                    }
                }
                else
                {
                    // Counted-quantity columns, one per entry of pd, named with the "pd_" prefix
                    // and summed in the footer.
                    if (pd.Count > 0)
                    {
                        foreach (var item in pd)
                        {
                            fields.AddRange(new List<DevGridViewColumns>
                            {
                                new DevGridViewColumns{ FieldName=string.Format("pd_{0}",item.GetString("sizeid").ToUpper()), Caption=string.Format( "{0}", item.GetString("sizeid")), Visible=true, Width=50,GroupTitle="盘点数量",SummaryItem=SummaryItem.Sum},
					            
                            });
                        }
                    }

                    // Stock-quantity columns, one per entry of kc, named with the "kc_" prefix.
                    if (kc.Count > 0)
                    {
                        foreach (var item in kc)
                        {
                            fields.AddRange(new List<DevGridViewColumns>
                            {
                                new DevGridViewColumns{ FieldName=string.Format("kc_{0}",item.GetString("sizeid").ToUpper()), Caption=string.Format( "{0}", item.GetString("sizeid")), Visible=true, Width=50,GroupTitle="库存数量",SummaryItem=SummaryItem.Sum},
					            
                            });
                        }
                    }

                    // Difference columns again, for the full three-group view. They are built
                    // exactly as in the filtered branch above.
                    if (cy.Count > 0)
                    {
                        foreach (var item in cy)
                        {
                            fields.AddRange(new List<DevGridViewColumns>
                            {
                                new DevGridViewColumns{ FieldName=string.Format("cy_{0}",item.GetString("sizeid").ToUpper()), Caption=string.Format( "{0}", item.GetString("sizeid")), Visible=true, Width=50,GroupTitle="差异数量",SummaryItem=SummaryItem.Sum},
					            
                            });
                        }
                    }
                }
            }

            // The "一维" layout has one size column, because each row holds a single size. A "type"
            // that is neither value gets no size column of either kind.
            if (self.Get("type").Value == "一维")
            {
                fields.AddRange(new List<DevGridViewColumns>
			    {
				    new DevGridViewColumns{ FieldName="sizeid", Caption="尺码", Visible=true, Width=40,GroupTitle="",SummaryItem=SummaryItem.Non},
			    });
            }

            //数量信息
            fields.AddRange(new List<DevGridViewColumns>
			{
				new DevGridViewColumns{ FieldName="pd_nums", Caption="盘点数量", Visible=true, Width=65,GroupTitle=" ",SummaryItem=SummaryItem.Sum},
                new DevGridViewColumns{ FieldName="kc_nums", Caption="库存数量", Visible=true, Width=65,GroupTitle=" ",SummaryItem=SummaryItem.Sum},
                new DevGridViewColumns{ FieldName="cy_nums", Caption="差异数量", Visible=true, Width=65,GroupTitle=" ",SummaryItem=SummaryItem.Sum},

			});

                // The difference amount column appears only in the "一维" layout.
                if (self.Get("type").Value == "一维")
                {
                    fields.AddRange(new List<DevGridViewColumns>
			        {
				        new DevGridViewColumns{ FieldName="damount", Caption="差异金额", Visible=true, Width=65,GroupTitle="",SummaryItem=SummaryItem.Sum},
			        });
                }

            //价格信息
            fields.AddRange(new List<DevGridViewColumns>
			{
				new DevGridViewColumns{ FieldName="x_price", Caption="现价", Visible=true, Width=50,GroupTitle=" ",SummaryItem=SummaryItem.Non},
                new DevGridViewColumns{ FieldName="s_price", Caption="结算价", Visible=true, Width=60,GroupTitle=" ",SummaryItem=SummaryItem.Sum},
                new DevGridViewColumns{ FieldName="discount", Caption="折扣", Visible=true, Width=60,GroupTitle=" ",SummaryItem=SummaryItem.Non},
			});

            // The current-price amount column appears only in the "二维" layout, but the settlement
            // amount below is always added.
            if (self.Get("type").Value == "二维")
            {
                fields.AddRange(new List<DevGridViewColumns>
			    {
				    new DevGridViewColumns{ FieldName="xpsums", Caption="现价金额", Visible=true, Width=80,GroupTitle=" ",SummaryItem=SummaryItem.Sum},
			    });
            }

            fields.AddRange(new List<DevGridViewColumns>
			{
				new DevGridViewColumns{ FieldName="spsums", Caption="结算金额", Visible=true, Width=80,GroupTitle=" ",SummaryItem=SummaryItem.Sum},
			});

            // Cost price and cost amount columns appear only when the caller's menu permission
            // allows viewing cost.
            if (self.GetMenuPower.byViewcost)
            {
                fields.AddRange(new List<DevGridViewColumns>
			{
				new DevGridViewColumns{ FieldName="j_cost", Caption="成本价", Visible=true, Width=80,GroupTitle=" ",SummaryItem=SummaryItem.Sum},
                new DevGridViewColumns{ FieldName="jhsums", Caption="成本金额", Visible=true, Width=80,GroupTitle=" ",SummaryItem=SummaryItem.Sum},
			});
            }

            // When "style" is "1", the style attribute columns are appended at the end. They are
            // configured with an Average summary.
            if (self.Get("style").Value == "1")
            {
                fields.AddRange(new List<DevGridViewColumns>
			    {
				    new DevGridViewColumns{ FieldName="brand_name", Caption="款式品牌", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_year", Caption="款式年份", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_month", Caption="款式季节", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_dl", Caption="款式大类", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_xl", Caption="款式小类", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_cloth", Caption="款式布种", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_xz", Caption="款式科目", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_type", Caption="款式种类", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_sex", Caption="款式性别", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_pitch", Caption="款式定位", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_patern", Caption="款式风格", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_bd", Caption="款式波段", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_selltype", Caption="款式销售类型", Visible=true,Width=80,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_form", Caption="打板师傅", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_stylist", Caption="设计师", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_price", Caption="价格带", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="unit", Caption="计量单位", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="style_comment", Caption="款式备注", Visible=true,Width=100,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="style_xprice", Caption="款式现价", Visible=true,Width=100,GroupTitle="",SummaryItem=SummaryItem.Average},
			    });
            }

            // The list is built fresh on each call and returned to Query for serialization.
            return fields;
        }

        /// <summary>
        /// 获取列头
        /// </summary>
        private List<DevGridViewColumns> GetFields(DbArray size,int states)
        {
            // Builds headers for every document type except stocktake. Columns are appended in
            // display order, and the size argument supplies one column per size in the "二维"
            // layout.
            List<DevGridViewColumns> fields = new List<DevGridViewColumns>();


            // Leading columns, identical to the stocktake builder.
            fields.AddRange(new List<DevGridViewColumns>()
            {
				new DevGridViewColumns{ FieldName="xuhao", Caption="序号", Visible=true, Width=50,GroupTitle="",SummaryItem=SummaryItem.Count},
				new DevGridViewColumns{ FieldName="styleid", Caption="款式编号", Visible=true, Width=100,GroupTitle="",SummaryItem=SummaryItem.Non},
                new DevGridViewColumns{ FieldName="style_name", Caption="款式名称", Visible=true, Width=110,GroupTitle="",SummaryItem=SummaryItem.Non},
			});

            // The mnemonic code column appears only in the "二维" layout.
            if (self.Get("type").Value == "二维")
            {
                fields.AddRange(new List<DevGridViewColumns>
			    {
				    new DevGridViewColumns{ FieldName="style_help", Caption="助记码", Visible=true, Width=100,GroupTitle="",SummaryItem=SummaryItem.Non},
			    });
            }

            //颜色
            fields.AddRange(new List<DevGridViewColumns >
            {
                new DevGridViewColumns{ FieldName="colorid", Caption="颜色编号", Visible=true, Width=80,GroupTitle="",SummaryItem=SummaryItem.Non},
                new DevGridViewColumns{ FieldName="color_name", Caption="颜色名称", Visible=true, Width=80,GroupTitle="",SummaryItem=SummaryItem.Non},
            });

            // Each size becomes a summed column named "k" plus the upper-cased size id. For
            // example, size "m" gives field "kM" with caption "m". This uses the same list that
            // Query passes to the "二维" data queries.
            if (self.Get("type").Value == "二维")
            {
                if (size.Count > 0)
                {
                    foreach (var item in size)
                    {
                       fields.AddRange(new List<DevGridViewColumns>
                        {
                            new DevGridViewColumns{ FieldName=string.Format("k{0}",item.GetString("sizeid").ToUpper()), Caption=string.Format( "{0}", item.GetString("sizeid")), Visible=true, Width=50,GroupTitle="",SummaryItem=SummaryItem.Sum},
					        
                        });
                    }
                }
            }

            // In the "一维" layout, a single sizeid column replaces the per-size columns.
            if (self.Get("type").Value == "一维")
            {
                fields.AddRange(new List<DevGridViewColumns>
			    {
				    new DevGridViewColumns{ FieldName="sizeid", Caption="尺码", Visible=true, Width=40,GroupTitle="",SummaryItem=SummaryItem.Non},
			    });
            }

            //数量信息
            fields.AddRange(new List<DevGridViewColumns>
			{
				new DevGridViewColumns{ FieldName="nums", Caption="数量", Visible=true, Width=50,GroupTitle="",SummaryItem=SummaryItem.Sum},
                new DevGridViewColumns{ FieldName="x_price", Caption="现价", Visible=true, Width=50,GroupTitle="",SummaryItem=SummaryItem.Sum},
                new DevGridViewColumns{ FieldName="s_price", Caption="结算价", Visible=true, Width=60,GroupTitle="",SummaryItem=SummaryItem.Sum},
                new DevGridViewColumns{ FieldName="discount", Caption="折扣", Visible=true, Width=60,GroupTitle="",SummaryItem=SummaryItem.Non},
			});

            // The current-price amount column appears only in the "二维" layout.
            if (self.Get("type").Value == "二维")
            {
                fields.AddRange(new List<DevGridViewColumns>
			    {
				    new DevGridViewColumns{ FieldName="xpsums", Caption="现价金额", Visible=true, Width=80,GroupTitle="",SummaryItem=SummaryItem.Sum},
			    });
            }

            // The settlement amount column is added for every layout.
            fields.AddRange(new List<DevGridViewColumns>
			{
				new DevGridViewColumns{ FieldName="spsums", Caption="结算金额", Visible=true, Width=80,GroupTitle="",SummaryItem=SummaryItem.Sum},
			});

            // The storage location column is added only for loss documents (3) and transfer-out
            // documents (5).
            if (states == 3 || states == 5)
            {
                fields.AddRange(new List<DevGridViewColumns>
			    {
				    new DevGridViewColumns{ FieldName="seatid", Caption="仓位", Visible=true, Width=80,GroupTitle="",SummaryItem=SummaryItem.Sum},
			    });
            }

            // The supplier column is added only for return documents (4).
            if (states == 4)
            {
                fields.AddRange(new List<DevGridViewColumns>
			    {
				    new DevGridViewColumns{ FieldName="supplier_name", Caption="供应商", Visible=true, Width=100,GroupTitle="",SummaryItem=SummaryItem.Sum},
			    });
            }

            // Cost columns are gated by the same view-cost permission as in PdGetFields.
            if (self.GetMenuPower.byViewcost)
            {
                fields.AddRange(new List<DevGridViewColumns>
			{
				new DevGridViewColumns{ FieldName="j_cost", Caption="成本价", Visible=true, Width=80,GroupTitle="",SummaryItem=SummaryItem.Sum},
                new DevGridViewColumns{ FieldName="jhsums", Caption="成本金额", Visible=true, Width=80,GroupTitle="",SummaryItem=SummaryItem.Sum},
			});
            }

            // When "style" is "1", the same trailing style attribute columns as in the stocktake
            // builder are appended.
            if (self.Get("style").Value == "1")
            {
                fields.AddRange(new List<DevGridViewColumns>
			    {
				    new DevGridViewColumns{ FieldName="brand_name", Caption="款式品牌", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_year", Caption="款式年份", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_month", Caption="款式季节", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_dl", Caption="款式大类", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_xl", Caption="款式小类", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_cloth", Caption="款式布种", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_xz", Caption="款式科目", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_type", Caption="款式种类", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_sex", Caption="款式性别", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_pitch", Caption="款式定位", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_patern", Caption="款式风格", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_bd", Caption="款式波段", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_selltype", Caption="款式销售类型", Visible=true,Width=80,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_form", Caption="打板师傅", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_stylist", Caption="设计师", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="st_price", Caption="价格带", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="unit", Caption="计量单位", Visible=true,Width=70,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="style_comment", Caption="款式备注", Visible=true,Width=100,GroupTitle="",SummaryItem=SummaryItem.Average},
                    new DevGridViewColumns{ FieldName="style_xprice", Caption="款式现价", Visible=true,Width=100,GroupTitle="",SummaryItem=SummaryItem.Average},
			    });
            }

            // The finished list goes back to Query, which serializes it into MessageInfo.
            return fields;
        }
    }
}
