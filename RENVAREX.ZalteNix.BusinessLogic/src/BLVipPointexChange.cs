/*
 * Request handlers for points exchange and the related order entry. Each handler reads its values
 * from self, opens a DbBase or DbReport connection, calls DAVipPointexChange (and for some steps
 * DSVipUser, DSRetail, DASystemFormBill or BLRefreshSummary), and returns JSON in Data or
 * MessageInfo, or returns nothing. The lookup endpoints only read data. GetStyle validates the
 * member and the points, then, inside one transaction, deducts points, may create and audit a
 * retail document, and records its payment lines. AddOrder creates an order header, while SaveSub
 * and AddEmployee replace an order's detail and staff lines inside their own transactions.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using Cloud.Public;
using Cloud.Public.Entity;
using Cloud.Public.BusinessLogic.domain;
using Cloud.Public.DataAccess.system;

using RENVAREX.ZalteNix.DataAccess;
using System.Data.SqlClient;
namespace RENVAREX.ZalteNix.BusinessLogic
{
    /// <summary>
    /// 积分换购相关接口
    /// </summary>
    public class BLVipPointexChange: BaseBusiness
    {
       #region   积分换购单代码
        [ApiAttr("report.evrirex.vippointchange.vipmessage", "查询会员信息")]
       public CloudDataEntity GetVipMessage()
       {
           CloudDataEntity entity = new CloudDataEntity();

           using (DbBase db = self.GetDbBase())
           {
               DAVipPointexChange vip = new DAVipPointexChange();
               var depot=self.Depot_Id;
               // The "styleid" parameter is passed to GetShopDetail as its style code.
               var code = self.Get("styleid").Value;
               entity.Data = JsonHelper.ModelToJson(vip.GetVipMessage(db, self.Params));
               // The member query runs a second time here to get a DataTable whose first row can
               // be read below.
               var result = vip.GetVipMessage(db, self.Params);
               // Shop details are looked up only when a member row was found. The first row's
               // viptype_id is used together with the current depot and style code, and the result
               // is serialized a second time into MessageInfo.
               if (result.Rows.Count!=0)
               {
                   var viptype = result.Rows[0]["viptype_id"].ToString();
                   entity.MessageInfo = JsonHelper.ModelToJson(vip.GetShopDetail(db, viptype, depot, code));
               }
           }
           return entity;
       }

        [ApiAttr("report.evrirex.searchalltype.collecttype", "查询收款方式")]
       public CloudDataEntity SearchCollectType()
       { 
            CloudDataEntity entity=new CloudDataEntity();
           using (DbBase db=self.GetDbBase())
           {
               DAVipPointexChange vip = new DAVipPointexChange();
               var result = vip.GetSearchCollectType(db, self.Params);
               entity.Data = JsonHelper.ModelToJson(result);
           }
           return entity;
       }
        #region 新加
        /// <summary>
        /// Same body as SearchCollectType; it is only reachable under a different route name.
        /// </summary>
        [ApiAttr("report.evrirex.searchalltype.collecttypeback", "查询收款方式")]
        public CloudDataEntity SearchCollectTypeback()
        {
            CloudDataEntity entity = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAVipPointexChange vip = new DAVipPointexChange();
                var result = vip.GetSearchCollectType(db, self.Params);
                entity.Data = JsonHelper.ModelToJson(result);
            }
            return entity;
        }
        #endregion
        /// <summary>
        /// 模糊查询营业员信息
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.evrirex.searchallassissant.like", "模糊查询营业员信息")]
        public CloudDataEntity SeachLikeAssissant()
        { 
            CloudDataEntity entity=new CloudDataEntity();
            using (DbBase db=self.GetDbBase())
            {
                var depot=self.Depot_Id;
                DAVipPointexChange vip = new DAVipPointexChange();
                
                // The DataSet returned must hold at least two tables: table 0 goes to Data and
                // table 1 goes to MessageInfo.
                var result = vip.GetSeachLikeAssissant(db, self.Params,depot);
                entity.Data = JsonHelper.ModelToJson(result.Tables[0]);
                entity.MessageInfo = JsonHelper.ModelToJson(result.Tables[1]);
            }
            return entity;
        
        }

        /// <summary>
        /// 查询营业员信息
        /// </summary>
        /// <returns></returns>
        [ApiAttr("report.evrirex.searchallassissant.select", "查询营业员")]
        public CloudDataEntity SeachAssissant()
        { 
            CloudDataEntity entity=new CloudDataEntity();
            // Uses a DbReport connection instead of DbBase and filters by the current depot only,
            // with no request parameters.
            using (DbReport db=self.GetDbReport())
            {
                DAVipPointexChange vip = new DAVipPointexChange();
                var depot=self.Depot_Id;
                var result = vip.Getassistant(db,depot);
                entity.Data = JsonHelper.ModelToJson(result.Tables[0]);
                entity.MessageInfo = JsonHelper.ModelToJson(result.Tables[1]);
            }
            return entity;
        }

        [ApiAttr("business.vipjfchange.yhcstyle.centum.judge", "判断积分")]
        public void GetValitePoint()
       {
           // Returns nothing on success; the caller learns of a failed check only through the
           // ResultException.
           using (DbBase db=self.GetDbBase())
           {
               DAVipPointexChange vip=new DAVipPointexChange();
               var vipuser_id = self.Get("vipuser_id").Value;
               var centum=Convert.ToDecimal(self.Get("centum").Value);

               var vipMsg = vip.getVipUser(db, vipuser_id);

               // An empty id string from getVipUser is treated as "member not found".
               if (vipMsg.GetString("id")=="")
               {
                   throw new ResultException("会员不存在，不允许此操作！");                
               }
               else
               {
                   // The balance only has to be equal to or greater than the request. For example,
                   // a balance of 100 with centum 100 passes, while centum 101 throws.
                   if ((decimal)vipMsg.GetDecimal("centum") < centum)
                   {
                       throw new ResultException("会员积分小于允许兑换积分，不允许此操作！");                   
                   }
               }


           }
       }


        [ApiAttr("business.vipjfchange.yhcstyle.centum.collecttype", "查询收款方式")]
       public CloudDataEntity  SearChCollectType()
       {
           CloudDataEntity entity=new CloudDataEntity();
           using(DbBase db=self.GetDbBase())
           {
              DAVipPointexChange vip=new DAVipPointexChange();
               var code=self.Get("code").Value;
              var result= vip.searchtype(db,code);
              entity.Data = JsonHelper.ModelToJson(result);
           }
           return entity;
       }

        /// <summary>
        /// 兑换商品
        /// </summary> 
        [ApiAttr("business.vipjfchange.yhcstyle.centum.set", "兑换商品")]
        public void GetStyle()
       {
           using (DbBase db = self.GetDbBase())
           {
               // Stays empty when no payment type is given, which still differs from the
               // points-deduction name checked below.
               string collect_name = "";                        //收款方式
               var vipuser_id = self.Get("vipuser_id").Value;   //会员
               var centum = Convert.ToDecimal(self.Get("centum").Value);  //兑换积分
               var clothing_id = self.Get("clothing_id").Value;         //款id
               var type = self.Get("type").Value;                  //收款方式
               var s_price = Convert.ToDecimal(self.Get("s_price").Value);   //零售价               
               var dsvip=new DAVipPointexChange();                     //数据层 方法

               var user = dsvip.getVipUser(db, vipuser_id);            //取得会员信息 

               // Checks run in this order: the member exists, centum is not negative (0 is
               // allowed), and the balance covers centum. All of them run before the transaction
               // starts.
               if (user.GetString("id") == "")
               {
                   throw new ResultException("会员不存在，不允许此操作！");
               }
               if (centum < 0)
               {
                   throw new ResultException("兑换积分不能小于0，不允许此操作！");
               }
               if ((decimal)user.GetDecimal("centum") < centum)
               {
                   throw new ResultException("会员积分小于允许兑换积分，不允许此操作！");
               }

               //取的收款名称
               if (type!="")
               {
                   // The payment name is the first cell of the first row, so a non-empty type must
                   // match at least one row.
                   var retrun = dsvip.GetTypename(db, type);
                   collect_name = retrun.Rows[0][0].ToString();
               }

               #region  添加单据业务
               DSVipUser ds = new DSVipUser(self.Params);
                   DSRetail retail = new DSRetail(self.Params);
                   // Everything from the points deduction to the payment lines runs in this one
                   // transaction and is made permanent only by Commit.
                   db.BeginTransaction();

                   //添加会员积分
                   string vipjf_id = self.NewId;
                   // Points are deducted by passing the negative of centum as the change.
                   ds.SetCentum(db, vipuser_id, -centum, "积分换购", "积分换购", vipjf_id);
                   // A retail document is created only when s_price is 0 or more. With a negative
                   // price, points are still deducted and payment lines are still written against
                   // vipjf_id, but no retail header is created.
                   if (s_price >= 0)   //收款方式不加钱或加钱
                   {
                       DASystemFormBill dasys = new DASystemFormBill();
                       //添加零售单
                       string vipretail_id = vipjf_id;
                       // Gets the next document code for the retail form type, using the current
                       // user and the new document id.
                       var jfhgnums = dasys.GetID(db, EnumFormType.零售单, self.UserId, vipretail_id);
                       retail.AddRetail(db, new
                       {
                           id = vipretail_id,
                           num = 0,
                           code = jfhgnums,
                           retail_date = self.GetDate,
                           depot_id = self.Depot_Id,
                           summary = "积分换购",
                           retail_type = enum_u_retail_d_type.零售单,
                           vipuser_id = vipuser_id,
                           date_s = self.GetDate,
                           date_e = self.GetDate,
                           gifttype = 0,//类型
                           giftjf = 0,
                           viptype_id = user.GetString("viptype_id"),
                           create_user = self.UserName,
                           create_userid = self.UserId,
                           from_code = "会员积分换购",
                           gshoppoint = centum//导购积分         
                       });
                       //添加零售单字表
                       retail.AddSub(db,
                        vipretail_id,//
                        clothing_id,
                       1,
                       s_price,
                       "会员积分换购");
                       //重新计算零售单
                       retail.CalcSums(db, vipretail_id);
                       //刷新零售单
                       BLRefreshSummary refreshretail = new BLRefreshSummary();
                       // Runs in order: add the header, add the line, recalculate sums, refresh
                       // the summary, then audit. The audit comes last so that it sees the final
                       // totals.
                       refreshretail.RefreshRetail(db, vipretail_id);
                       //审核零售单
                       retail.ChkAndSure(db, vipretail_id, self.GetDate, "积分换购");
                   }
                   //零售单收款方式
                   retail.AddSkfs(db, vipjf_id, "积分抵扣", 0, centum, "积分抵扣");

                   // A second, money payment line is added only when the chosen payment name is
                   // not the points one and s_price is above 0. For example, with s_price 0 only
                   // the points line exists; with s_price 20 and a cash-type name, a line for 20
                   // is added.
                   if (collect_name!="积分抵扣")
                   {
                       if (s_price>0)
                       {
                       //零售单收款方式 
                       retail.AddSkfs(db, vipjf_id, collect_name, s_price, 0, "换购加钱");                                
                       }
                   }
                   db.Commit();
                   #endregion
           }
       }


       /// <summary>
       /// 添加订单
       /// </summary>
       /// <returns></returns>
        [ApiAttr("business.yhcorder.item.add", "添加订单")]
       public  CloudDataEntity AddOrder()
       {
           CloudDataEntity entity=new CloudDataEntity();
           using (DbBase db=self.GetDbBase())
           {
               var id = self.NewId;
               var vipuser_id = self.Get("vipuser_id").Value;   //id
               // Only the literal "0" becomes null. An empty or whitespace value is kept as it is.
               if(!string.IsNullOrWhiteSpace(vipuser_id))
               {
                   if(vipuser_id=="0")
                   {
                       vipuser_id =null;
                   }
               }
               
              // The header is stored already in the audited state, with dates set to now. The code
              // comes from self.OrderId, and the three totals are taken as raw request values.
              var obj=new{
                   id=id,//主键
                   num=0,//顺序号
                   code=self.OrderId.ToString(),//订货单号
                   selltype=self.Get("selltype").Value,//销售单类型(订货单)
                   state=(int)enum_u_order_state.已审,//单据状态
                   depot_id=self.Depot_Id,//档口
                   vipuser_id= vipuser_id,//会员
                   viptype_id=self.Get("viptype_id").Value,//会员类型
                   date_s=self.GetDate,//业务日期
                   date_e=self.GetDate,//到货日期
                   retail_class=self.Get("retail_class").Value,//零售或批发0=零售，1=批发
                   summary="",//摘要
                   invoice=0,//开票
                   attn="",//联系人
                   contact="",
                   from_code="积分换购",
                   	remark="",//备注
	                printnums=0,//打印次数
                	nums=0,
                	print=1,//打印状态
                    xpsums=self.Get("xpsums").Value,
                    jcsums=self.Get("jcsums").Value,
                    spsums=self.Get("spsums").Value,
                	printdate=self.GetDate,//打印日期
                    printuser=self.UserName,//打印人
                	create_user=self.UserId,//制单人
                	create_time=self.GetDate,//制单日期
                	buyno=0,// 单据发送标志,
                	audituser="",//审核人id
                	auditname="",//审核人姓名
                	check_time=200,
                	url_path="",
                    url_name="",
             
               };

               DAVipPointexChange datasql=new DAVipPointexChange();
               // Any row matching this id is deleted before the insert.
               datasql.delOrder(db, obj.id);
               datasql.addOrder(db, obj);
               // The caller gets the new order id back in MessageInfo.
               entity.MessageInfo = id;

           }

           return entity;

       }

        #region 获取款式信息
        [ApiAttr("business.viporder.style.select", "查询款式信息")]
       public  CloudDataEntity GetStyleMessage()
       {
           CloudDataEntity entity=new CloudDataEntity();
           using (DbBase db=self.GetDbBase())
           {
               DAVipPointexChange datasql = new DAVipPointexChange();
               var clothing_id = self.Get("clothing_id").Value;
               // The price passed to GetClothing is fixed at 1 for this lookup.
               double s_price = 1;
               entity.Data = JsonHelper.ModelToJson(datasql.GetClothing(db, clothing_id, s_price));
           }
           return entity;
       }
       #endregion

        #region 添加订单指令表


       [ApiAttr("business.viporder.sub.save", "保存订单明细")]
        public void SaveSub()
        {
            var code = self.Get("code").Value;
            var s_price = Convert.ToDouble(self.Get("s_price").Value);
            var clothing_id = self.Get("clothing_id").Value;
            // The code is validated before any database work starts.
            self.CheckStringParams("销售单号", code, true, 301);
            using (DbBase db =  self.GetDbBase())
            {
                var datasql = new DAVipPointexChange();
                // The clothing rows are read before the transaction begins. Each returned row
                // becomes one order line.
                var result=datasql.GetClothing(db, clothing_id, s_price);
                db.BeginTransaction();

                // Existing lines for this code are deleted first, so each save replaces the whole
                // detail set instead of adding to it.
                datasql.delOrderSub(db, code);

                foreach (DbObject row in result)
                {
                    var orderSub = new
                    {
                        id = self.NewId,
                        num = 0,
                        code = code,
                        clothing_id = row.GetValue("clothing_id"),
                        style_id = row.GetValue("style_id"),
                        color_id = row.GetValue("color_id"),
                        nums = 1,
                        j_cost = row.GetValue("j_cost"),
                        j_price = row.GetValue("j_price"),
                        x_price = row.GetValue("x_price"),
                        discount = row.GetValue("discount"),
                        s_price = s_price,
                        is_gift = 0,
                        from_code = "积分换购",
                        create_user = self.UserName,
                        create_time = self.GetDate
                    };
                    // Each line gets quantity 1 and the request's s_price. Its cost, prices and
                    // discount are copied from the clothing row.
                    datasql.insertOrderSub(db, orderSub);
                }
                //添加员工
                datasql.addOrderEmp(db, code);
                // Staff are added and the order footer is refreshed inside the same transaction,
                // after all lines are inserted.
                BLRefreshSummary refresh = new BLRefreshSummary();
                refresh.RefreshOrderFooter(db, code);
                db.Commit();

            }
        }


        [ApiAttr("business.order.yhcemployee.add", "添加营业员")]
        public CloudDataEntity AddEmployee()
        {
            CloudDataEntity entity=new CloudDataEntity();
            var code = self.Get("code").Value;
            self.CheckStringParams("订单编号", code, true, 301);
            using (DbBase db = self.GetDbBase())
            {
                DAVipPointexChange datasql = new DAVipPointexChange();
                var data = self.GetDbArray;
                db.BeginTransaction();

                // The order's current staff lines are removed first, so the request's array
                // becomes the full staff list.
                datasql.delOrderEmp(db, new
                {
                    code = code
                });

                // spsums is split evenly across the staff, cut down to whole cents. The last
                // person gets the remainder, so the shares always add up to spsums. For example,
                // 100 split among 3 gives 33.33, 33.33 and 33.34. With one person the whole sum
                // goes to them. With an empty array no line is written and no division happens.
                int count = data.Count;
                decimal spsums = self.Get("spsums").ToDecimal();
                decimal ?total = 0;
                decimal fee = 0;
                int index = 1;
                foreach (DbObject row in data)
                {
                    if(index == count)
                    {
                        fee = spsums - total.Value;
                    }else
                    {
                        // Math.Truncate cuts toward zero rather than rounding. Only the shares
                        // before the last are added to total.
                        fee = Math.Truncate((spsums / count) * 100) / 100;
                        total += fee;
                    }
                    var obj = new
                    {
                        id = self.NewId,
                        code = code,
                        emp_id = row.GetString("id"),
                        fee = fee,
                        create_user = self.UserName,
                        create_time = self.GetDate,
                    };

                    self.TableInsert(db, "u_orderemp", obj);
                    index++;
                }
                db.Commit();
                // The response is the "value" field of every array item, joined with commas.
                var array = data.AsArray<string>("value");
                entity.Data = string.Join(",", array);
            }
            return entity;
        }
        #endregion

        #region 计算合计

        /// <summary>
        /// Passes the request's code and spsums to updateOrder without opening a transaction.
        /// </summary>
        public void UpdateOrder()
        {
            using (DbBase db=self.GetDbBase())
            {
                var code = self.Get("code").Value;
                decimal spsums = Convert.ToDecimal(self.Get("spsums").Value);
                DAVipPointexChange datasqo = new DAVipPointexChange();
                datasqo.updateOrder(db, code, spsums);
            }
        }


        #endregion

        /// <summary>
        /// 删除积分换购单据
        /// </summary>
        [ApiAttr("business.yhcorder.item.delete", "删除单据")]
        public void delOrder()
        {
            using (DbBase db = self.GetDbBase())
            {
                var code = self.Get("code").Value;
                DAVipPointexChange datasql = new DAVipPointexChange();
                // Deletes by the request's code, not by an order id.
                datasql.delOrder(db, new
                {
                    code=code,
                });

            }
        }




        #endregion
    }
}
