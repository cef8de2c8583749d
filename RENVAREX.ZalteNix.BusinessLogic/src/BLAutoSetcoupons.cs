/*
 * Backs the automatic coupon settings screens and a routine that issues birthday-month coupons.
 * Each endpoint opens a DbBase inside a using block, hands the request parameters (self.Params) to
 * a DAAutoSetcoupons instance, and returns any result as JSON in a CloudDataEntity. The save and
 * insert endpoints first call Selectisxists with the same parameters and insert when it returns no
 * rows, otherwise update. VipAtBirthTimeCoupon reads the active type-4 rules and keeps those whose
 * month matches the current month. For each rule it loads the coupon template with
 * getTicketBirthMonth and finds members born in that month with SeachVipcardtpye. It skips members
 * SeachAll shows were already issued one this month and year, and writes the rest to vip_ticketsub
 * through insertTicketSub.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;
using RENVAREX.ZalteNix.DataAccess;
using System.Data;

namespace RENVAREX.ZalteNix.BusinessLogic
{
   /// <summary>
   /// Every public endpoint builds its own DAAutoSetcoupons and DbBase, so no connection or
   /// data-access state is carried between calls.
   /// </summary>
   public class BLAutoSetcoupons : BaseBusiness
    {
        /// <summary>
        /// EditVipDetail and VipAtBirthTimeCoupon each declare a local named states, so inside
        /// those methods the name means the local and not this field.
        /// </summary>
        private bool states=true;
        //列表显示
        [ApiAttr("business.auotsetcoupons.item.get", "查询")]
        public CloudDataEntity GetData()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAAutoSetcoupons da = new DAAutoSetcoupons();
                // Paging and filter values come from the request parameters inside GetBillsPager;
                // this method only serializes what it returns.
                result.Data = JsonHelper.ModelToJson(da.GetBillsPager(db, self.Params));
            }

            return result;
        }



        //保存卡类型
        [ApiAttr("business.autoviptype.item.edit", "保存卡类型")]
        public  CloudDataEntity EditViptype()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAAutoSetcoupons da = new DAAutoSetcoupons();
                string username = self.UserName;//获取修改人
                // The timestamp is formatted with the current culture's default pattern and passed
                // on as a string.
                string datetime = DateTime.Now.ToString();
                string ticketid = self.Get("ticketid").Value;
                string param_json = self.Get("param_json").Value;
                string cardtype = self.Get("card_type").Value;
                string viptype_id = self.Get("viptype_id").Value;
                string viptype_name=self.Get("viptype_name").Value;
                // The id is generated before the existence check, so it is created whether or not
                // an insert happens.
                string id = self.NewId;//获取ID
                  //用于查询卡类型是否已经存在对应卡类型
                DataTable dt = da.Selectisxists(db,self.Params);
                // Carries only the id back to the caller.
                DbObject obj = new DbObject();
                // Zero rows from Selectisxists means no setting exists yet, so a new row is
                // inserted under the generated id. Otherwise the existing row is updated from the
                // request parameters.
                if (dt.Rows.Count == 0)
                {

                    da.Insert(db,self.Params, id, viptype_id, viptype_name, username, datetime);
                }
                else
                {
                         da.UpdateCardtype(db, self.Params);
                }

                // In the update branch no row is written under this id, yet it is still returned.
                obj.Set("id", id);
                 result.Data=JsonHelper.ModelToJson(obj);


            }
            return result;
        }

        //修改状态
        [ApiAttr("business.autosetcoupons.states.edit", "修改状态")]
        public CloudDataEntity EditIndentDateStates()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
               DAAutoSetcoupons da = new DAAutoSetcoupons();
               // Returns an empty result; the caller gets no confirmation data beyond the call
               // completing.
               da.UpdateStaes(db, self.Params);
           }
            return result;
        }

      

        //获取会员券详细信息
        [ApiAttr("business.autosetcoupons.vipcoupons.get", "券详情信息 ")]
        public CloudDataEntity GetVipcoupons()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAAutoSetcoupons da = new DAAutoSetcoupons();
                // Serializes whatever SearchAll returns for the current parameters.
                result.Data = JsonHelper.ModelToJson(da.SearchAllVip(db, self.Params));

            }
            return result;
        }

        //获取卡类型
        [ApiAttr("business.autosetcoupons.vipcardtype.get", "获取卡类型")]
        public CloudDataEntity GetVipcardType()
        {
            var result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAAutoSetcoupons da = new DAAutoSetcoupons();
                // Same pattern as GetVipcoupons, using the card-type lookup.
                result.Data = JsonHelper.ModelToJson(da.GetVipcardType(db, self.Params));

            }
            return result;
        }
        //修改数据
        [ApiAttr("business.autocoupon.item.edit", "修改信息")]
        public CloudDataEntity EditVipDetail()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAAutoSetcoupons da = new DAAutoSetcoupons();
                string id = self.Get("id").Value;//获取折扣券ID
                string d_type = self.Get("d_type").Value;
                string ticketid = self.Get("ticketid").Value;
                string code = self.Get("code").Value;
                string param_json = self.Get("param_json").Value;
                string comment = self.Get("comment").Value;
                string username = self.UserName;
                string states = self.Get("states").Value;
                string datetime = DateTime.Now.ToString();
                string viptype_id=self.Get("viptype_id").Value;
                // Used only when the insert branch is taken.
                string newid = self.NewId;
              
                // Uses the same existence check as EditViptype, InsertDetail and DeleteDetail, so
                // all four agree on what counts as an existing record.
                System.Data.DataTable dt = da.Selectisxists(db, self.Params);
              
                if (dt.Rows.Count == 0)
                {
                   
                    da.InsertOne(db, self.Params,newid,viptype_id,ticketid ,username,datetime,param_json);
                }
                else
                {
                    // Chooses one of three updates. An empty d_type or any states value updates
                    // only ticketid, user and time. Otherwise an empty ticketid updates only
                    // d_type and param_json. Otherwise every field is updated. Example: d_type
                    // "4", states "" and ticketid "" take the second branch.
                    if (d_type == "" || states!= "")
                    {
                        da.UpdateDetail(db, id, ticketid, username, datetime);
                    }
                    else if (ticketid=="")
                    {
                        da.UpdateDetail(db, id, d_type ,param_json);
                    }
                    else
                    {
                        da.UpdateDetail(db, ticketid, code, comment, id, d_type, username, datetime, param_json);
                    }
                    
                 }

                

               
            }
            return result;
        }
        //新增数据
        [ApiAttr("business.autocoupon.item.inert", "新增信息")]
        public CloudDataEntity InsertDetail()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAAutoSetcoupons da = new DAAutoSetcoupons();
                string username = self.UserName;//获取修改人
                string datetime = DateTime.Now.ToString();//取时
                string ticketid = self.Get("ticketid").Value;
                string viptype_id = self.Get("viptype_id").Value;
                string param_json = self.Get("param_json").Value;
                string newid = self.NewId;

                // Insert happens only when no matching record exists. An existing record is left
                // untouched and the empty result is returned as if saved.
                System.Data.DataTable dt = da.Selectisxists(db,self.Params);

                if (dt.Rows.Count == 0)
                {
                    da.InsertOne(db, self.Params,newid,viptype_id,ticketid, username, datetime,param_json);
                }
            }

            return result;
        }



        //删除数据
        [ApiAttr("business.autocoupons.item.del", "删除信息")]
        public CloudDataEntity DeleteDetail()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbBase db = self.GetDbBase())
            {
                DAAutoSetcoupons da = new DAAutoSetcoupons();
               // Expects at least one matching row, since the first row's states value decides
               // whether deletion proceeds.
               System.Data.DataTable dt= da.Selectisxists(db, self.Params);
               // Rows with states "1" are kept; any other value allows the delete.
               if (dt.Rows[0]["states"].ToString() != "1")
               {
                   da.DeleteOne(db, self.Params);
               }
            }
            return result;
        }



        //测试
         [ApiAttr("business.autosetcoupons.auto.time", "测试")]
         public void VipAtBirthTimeCoupon()
         {
            
                // The local flag decides per member whether a coupon is written.
                bool states = true;
                using (Cloud.Public.DbBase db = self.GetDbBase())
                {

                    // Only active rules (states=1) of type 4 take part in the birthday run.
                    System.Data.DataTable datatable = db.QueryTable(" SELECT ticket_id,param_json,viptype_id FROM vip_auto_ticket where states=1 and  d_type=4");

                    string StringData = DateTime.Now.ToString("yyyy-MM-dd");
                    // In the "yyyy-MM-dd" form, characters 5 and 6 are the two-digit month, for
                    // example "03".
                    string monthId = StringData.Substring(5, 2);
                    for (int i = 0; i < datatable.Rows.Count; i++)
                    {
                        string p = "";
                        string param_json = datatable.Rows[i][1].ToString();
                        if (param_json != "")
                        {
                            // The two characters at index 2 and 3 of param_json are compared with
                            // that month. A non-empty param_json shorter than four characters
                            // makes Substring throw.
                            p = param_json.Substring(2, 2);

                        }
                        // String comparison, so both sides must be zero-padded; for example "03"
                        // matches "03" but not "3".
                        if (monthId == p)
                        {

                            // For example "03" becomes 3, the form month() returns in SQL.
                            int m = Convert.ToInt32(p);
                            string viptype_id = datatable.Rows[i]["viptype_id"].ToString();
                            System.Data.DataTable dt = SeachVipcardtpye(db, viptype_id, m);//搜索生日月VIP卡
                            // A null result means the ticket does not match the template filters
                            // in getTicketBirthMonth, and the rule is skipped.
                            Cloud.Public.DbObject r = getTicketBirthMonth(db, datatable.Rows[i][0].ToString());//生日修改信息;

                            if (r != null)
                            {
                                if (r.GetInt32("useday") <= 0)
                                {
                                    states = false;
                                }
                                if (r.GetInt32("d_type") != 1)
                                {
                                    states = false;
                                }
                                for (int k = 0; k < dt.Rows.Count; k++)
                                {
                                    // Each member starts from the ticket's own validity, so that one member's
                                    // skip does not block the next.
                                    states = r.GetInt32("useday") > 0 && r.GetInt32("d_type") == 1;
                                    // Rows are ordered newest first, so row 0 is the member's
                                    // latest issue of this ticket.
                                    System.Data.DataTable newdt = SeachAll(db, datatable.Rows[i][0].ToString(), dt.Rows[k][0].ToString());//查询券是否存在
                                    if (newdt.Rows.Count > 0)
                                    {
                                        // cr_dates is in yyyy-mm-dd form, so the substrings below
                                        // pick out month and year.
                                        string newdtime = newdt.Rows[0]["cr_dates"].ToString();//新获取数据修改时间
                                        string newdtimeId = newdtime.Substring(5, 2);//获取修改月份
                                        string dtateyear = newdtime.Substring(0, 4);
                                        string monthdateyear = StringData.Substring(0, 4);

                                        // An issue in the same month and year blocks a second one.
                                        // An issue in the same month of an earlier year does not.
                                        if (monthId == newdtimeId && dtateyear == monthdateyear)
                                        {
                                            states = false;
                                        }

                                    }



                                    // The coupon's validity comes from the template's computed
                                    // s_begdate and s_enddate, and it is tied to the member id
                                    // from the birthday query's first column.
                                    if (states)
                                    {
                                        // 新增券相对于信息  券ID 卡ID 废券编号
                                        int numid = insertTicketSub(db, new { id = self.NewId, states= EnumTicketStates.NoUse, ticket_id = r.GetString("id"),code="XJ"+self.NewId,no=self.NewId,ticktype_id=r.GetString("ticktype_id"), usetype = r.GetInt32("usetype"), ticket_value = r.GetDecimal("ticket_value"), begdate = r.GetString("s_begdate"), enddate = r.GetString("s_enddate"), set_type = 0, vipuser_id =  dt.Rows[k][0].ToString(), cr_date = DateTime.Now, com_id = self.UserId, last_date = DateTime.Now });

                                    }

                                }
                            }



                        }
                    }

                }
          
         }


         //查询VIP型券信息
        public Cloud.Public.DbObject getTicketBirthMonth(Cloud.Public.DbFactory db,string id)
        {
            // The WHERE clause requires set_type=0, so each CASE takes its ELSE branch. The coupon
            // starts now and ends useday-1 days later; for example useday 30 gives a 30-day span
            // counting today. The join also requires the rule to be type 4 and active.
            string sql = @"   
select a.*,    --券有效日期
    CASE ISNULL(a.set_type,0) WHEN 1 THEN begdate ELSE GETDATE() END AS s_begdate,
	CASE ISNULL(a.set_type,0) WHEN 1 THEN enddate ELSE DATEADD(dd,useday-1,GETDATE()) END AS s_enddate 
from vip_ticket a left join vip_auto_ticket b on a.id=b.ticket_id
  WHERE  a.id = @id  and a.set_type=0 and b.d_type=4 and b.states=1 ";
            // VipAtBirthTimeCoupon treats a null return as no matching template.
            return   db.Single(sql,
                               new { id });
         }
        //生成券信息
         public int insertTicketSub(Cloud.Public.DbFactory db, object obj)
        {

            // The return value goes back to VipAtBirthTimeCoupon.
            return db.Insert("vip_ticketsub",obj);

        }

         //查询会员是否已有该券
         public System.Data.DataTable SeachAll(Cloud.Public.DbBase db, string id, string vipuser_id)
         {
             // CONVERT style 120 cut to 10 characters yields yyyy-mm-dd. The @code parameter is
             // bound from the ticket id.
             string sql = "select (CONVERT(varchar(10),cr_date,120))cr_dates,* from  vip_ticketsub where ticket_id=@code and vipuser_id=@vipuser_id order by cr_date desc";

             return db.QueryTable(sql, new { code = id, vipuser_id = vipuser_id });

         }
      
        //查询生日月会员
        public System.Data.DataTable SeachVipcardtpye(Cloud.Public.DbBase db, string viptype_ids, int month)
        {
            string str = "";
            string ids="";
            // With type ids given, each id is trimmed of spaces and single quotes, then rejoined;
            // for example " '3', '5'" becomes "3,5". Both sides are wrapped in commas for
            // CHARINDEX, so id 3 does not match within ",13,".
            if (viptype_ids != "" && viptype_ids!=null)
            {
                ids = string.Join(",", viptype_ids.Split(',').Select(s => s.Trim().Trim('\'').Trim()).ToArray());
                str = @"select a.id, a.name,c.id card_id,c.name card_name  FROM dbo.vip_user a
LEFT JOIN dbo.vip_cardvip(nolock) b ON a.vipcard_id = b.id
LEFT JOIN dbo.vip_type c ON b.viptype_id = c.id  where CHARINDEX(',' + CONVERT(nvarchar(100), a.viptype_id) + ',', ',' + @ids + ',') > 0 and month(a.st_birthday)=@month
and  a.states=1";
                return db.QueryTable(str, new { ids = ids, month = month });
            }
            else
            {
                // Without type ids there is no card-type filter. The month is an int formatted
                // straight into the SQL. Both branches keep only members with states=1.
                str = string.Format(@"select a.id, a.name,c.id card_id,c.name card_name  FROM dbo.vip_user a
LEFT JOIN dbo.vip_cardvip(nolock) b ON a.vipcard_id = b.id
LEFT JOIN dbo.vip_type c ON b.viptype_id = c.id  where a.states=1 and month(a.st_birthday)={0}", month);
            }
            
            return db.QueryTable(str);
        
        }

     }

    
}
