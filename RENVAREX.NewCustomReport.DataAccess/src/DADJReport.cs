/*
 * Finds rows of s_followpricestyc with d_type 1 whose price is either in a given list or between
 * two bounds. It joins depot, style, colour and merchant names and numbers the rows by price, then
 * merchant, depot, style and colour code. QueryReport first chooses the price condition, then
 * limits the merchants by user type, runs the batch and returns the builder's table name.
 * SafePriceList reduces the price list to plain numbers before it is pasted into the SQL.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cloud.Public;
using System.Web;
using Cloud.Public.Entity;


namespace RENVAREX.NewCustomReport.DataAccess
{
    public class DADJReport
    {
        public string QueryReport(DbReport db, CloudParamEntity p)
        {
            SqlBuilderEntity sb = new SqlBuilderEntity(db);
            string sqlWhere = "";
            // When filter_dtype is true, the prices are written into the SQL as literals.
            // Otherwise the range uses the begprice and endprice parameters, which Execute below
            // always supplies.
            if (p.Get("filter_dtype").ToBool())
            {
                sqlWhere = "in ("+ SafePriceList(p.Get("prices").Value) + ")";
            }
            else
            {
                sqlWhere = "between @begprice and @endprice";
            }

            // Merchant users are limited to merchant ids found in #jms, which is read only after
            // AddPowerMerchant. System users are limited to the single merchant passed as
            // merchant_id.
            if (p.UserType == Cloud.Public.EnumUserType.Merchant)
            {
                sb.AddPowerMerchant(p);
                sb.Sql.AppendLine($@"

select row_number() over(order by a.s_price, e.merchantid,b.depotid,c.styleid,d.colorid) as xuhao,
e.merchantid,e.s_name as merchantname,
b.depotid,b.s_name as depotname,
c.styleid,c.s_name as stylename,
d.colorid,d.colorname,
a.s_price as dj_price,
a.cr_date
into @@temptable
from s_followpricestyc a(nolock)
left join b_depot b(nolock) on a.depot_id=b.id
left join b_style c(nolock) on a.style_id=c.id
left join b_color d(nolock) on a.color_id=d.id
left join b_merchant e(nolock) on b.merchant_id=e.id
where a.d_type=1
and exists(select 1 from #jms aa where aa.id=b.merchant_id)
and a.s_price {sqlWhere};
");
            }
            else if (p.UserType == EnumUserType.SysUser)
            {
                sb.Sql.AppendLine($@"

select row_number() over(order by a.s_price, e.merchantid,b.depotid,c.styleid,d.colorid) as xuhao,
e.merchantid,e.s_name as merchantname,
b.depotid,b.s_name as depotname,
c.styleid,c.s_name as stylename,
d.colorid,d.colorname,
a.s_price as dj_price,
a.cr_date
into @@temptable
from s_followpricestyc a(nolock)
left join b_depot b(nolock) on a.depot_id=b.id
left join b_style c(nolock) on a.style_id=c.id
left join b_color d(nolock) on a.color_id=d.id
left join b_merchant e(nolock) on b.merchant_id=e.id
where a.d_type=1
and b.merchant_id=@merchant_id
and a.s_price {sqlWhere};
");
            }


            sb.Execute(new
            {
                begprice = p.Get("begprice").Value,
                endprice = p.Get("endprice").Value,
                merchant_id = p.Merchant_Id ,
                
            });

            return sb.TableName;
        }

        /// <summary>
        /// Trims spaces and single quotes from each entry and keeps only entries that parse as
        /// invariant-culture decimals, so "'10', 20.5, abc" gives "10,20.5". If none parse it
        /// returns NULL, and "in (NULL)" then matches no row.
        /// </summary>
        private static string SafePriceList(string prices)
        {
            List<string> list = new List<string>();
            foreach (string item in (prices ?? "").Split(','))
            {
                decimal price;
                if (decimal.TryParse(item.Trim().Trim('\''), NumberStyles.Number, CultureInfo.InvariantCulture, out price))
                {
                    list.Add(price.ToString(CultureInfo.InvariantCulture));
                }
            }
            return list.Count > 0 ? string.Join(",", list) : "NULL";
        }

    }
}
