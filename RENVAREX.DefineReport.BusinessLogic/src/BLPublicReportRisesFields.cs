/*
 * Turns rows of column metadata into report field definitions appended to a caller's
 * CustomReportFieldsArray. Each Single variant adds one field per row and can append a total
 * column. They differ in where the caption's first part comes from and in when the total is added.
 * CompleteColumnFields pads a row set so every code has the same number of rows. MuchRisesFields
 * then builds one field per sizegroup, with a caption listing that group's sizeid for each code in
 * code order. Every method changes the arrays it is given in place, and the Fields methods return
 * the same qarr instance.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.BusinessLogic
{
    public class BLPublicReportRisesFields
    {
        public CustomReportFieldsArray SingleRisesFields(CustomReportFieldsArray qarr, DbArray rises_arr
            , string rises1, string rises2, string rises3, bool istotal, string total
            , int fieldwidth, EnumFieldSummany fieldsummany)
            //各字段类型转换并装入数组中
        {
            // A null rises_arr returns qarr unchanged, and then no total is added even if istotal
            // is set.
            if (rises_arr != null)
            {
                foreach (var item in rises_arr)
                {
                    // The key is the row's rises1 value. The caption is the constant rises2, a
                    // "|", then the row's rises3 value.
                    qarr.AddRange(new[]
                                  {
                                      new CustomReportFields(item.GetString(rises1), rises2 + "|" + item.GetString(rises3),
                                                             fieldwidth, fieldsummany, "", "")
                                  });
                }
                if (istotal)
                {
                    // The total column always has width 85 and a Sum summary, whatever fieldwidth
                    // and fieldsummany are.
                    qarr.AddRange(new[]{new CustomReportFields(total, "合计", 85, EnumFieldSummany.Sum, "", "") });
                }
            }
            return qarr;
        }

        public CustomReportFieldsArray SingleRisesFields2(CustomReportFieldsArray qarr, DbArray rises_arr
            , string rises1, string rises2, string rises3, bool istotal, string total
            , int fieldwidth, EnumFieldSummany fieldsummany)
        //各字段类型转换并装入数组中
        {
            if (rises_arr != null)
            {
                foreach (var item in rises_arr)
                {

                    qarr.AddRange(new[]
                                  {
                                      new CustomReportFields(item.GetString(rises1), item.GetString(rises2) + "|" + item.GetString(rises3),fieldwidth, fieldsummany, "", "")
                                  });
                }
                if (istotal)
                {
                    qarr.AddRange(new[] { new CustomReportFields(total, "合计", 85, EnumFieldSummany.Sum, "", "") });
                }
            }
            return qarr;
        }


        public CustomReportFieldsArray SingleRisesFields3(CustomReportFieldsArray qarr, DbArray rises_arr
            , string rises1, string rises2, string rises3, bool istotal, string total, string total_name
            , int fieldwidth, EnumFieldSummany fieldsummany = EnumFieldSummany.Sum)
        //各字段类型转换并装入数组中
        {
            if (rises_arr != null)
            {
                foreach (var item in rises_arr)
                {

                    qarr.AddRange(new[]
                                  {
                                      new CustomReportFields(item.GetString(rises1), rises2 + "|" + item.GetString(rises3),fieldwidth, fieldsummany, "", "")
                                  });
                }
                // The total is skipped when rises_arr is empty. Its caption is total_name followed
                // by "|合计", and it uses fieldwidth, not a fixed 85.
                if (istotal&&rises_arr.Count!=0)
                {
                    qarr.AddRange(new[] { new CustomReportFields(total, total_name + "|合计", fieldwidth, EnumFieldSummany.Sum, "", "") });
                }
            }
            return qarr;
        }

        /// <summary>
        /// Group by code; name and sizegroup are each the string maximum within the group. ToArray
        /// fixes the groups before rows are appended, so adding to rises_arr in the loop does not
        /// change them. An empty rises_arr makes Max throw.
        /// </summary>
        public void CompleteColumnFields(DbArray rises_arr)
        {
            //按列分组排成一般高度
             var list = (from v in rises_arr
                         group v by v.GetString("code")
                         into g
                         select new
                                {
                                    code=g.Max(item=>item.GetString("code")),
                                    name=g.Max(item=>item.GetString("name")),
                                    sizegroup=g.Max(item=>item.GetString("sizegroup")),
                                    cnt=g.Count()
                                }).ToArray();
            var maxCount = list.Select(c => c.cnt).Max();
            foreach (var o in list)
            {
                int cnt = o.cnt;
                // Example: code A has 3 rows and code B has 1, so maxCount is 3 and B gets dif 2.
                // cnt rises to 2 and then 3, so B gets blank rows with sizegroup "size2" and
                // "size3".
                int dif = maxCount - cnt;
                for (int i = 0; i < dif; i++)
                {
                    cnt++;
                    var blank_row = new DbObject();
                    blank_row.Add("code",o.code);
                    blank_row.Add("name",o.name);
                    // Padding rows have an empty sizeid, which MuchRisesFields renders as a blank
                    // segment.
                    blank_row.Add("sizeid","");
                    blank_row.Add("sizegroup","size"+cnt);

                    rises_arr.Add(blank_row);
                }
            }
        }

        public CustomReportFieldsArray MuchRisesFields(CustomReportFieldsArray qarr, DbArray rises_arr
            , string rises1, string rises2, bool istotal, string total
            , int fieldwidth, EnumFieldSummany fieldsummany1
            , EnumFieldSummany fieldsummany2)
        //各字段类型转换并装入数组中
        {
            // One entry per distinct sizegroup, in order of first appearance in rises_arr. That
            // order sets the order of the columns added.
            var puckobject = from v in rises_arr
                             group v by v.GetString("sizegroup")
                                 into g
                                 select new
                                        {
                                            sizegroup = g.Key
                                        };

            foreach (var obj in puckobject.ToArray())
            {

                // Rows are sorted by code, so each caption lists sizeids in the same code order
                // across all sizegroups. If every code has one row per sizegroup, each caption
                // gets one segment per code.
                var classobject = from v in rises_arr
                                  where v.GetString("sizegroup") == obj.sizegroup
                                  orderby v.GetString("code")
                                  select new
                                         {
                                             code = v.GetString("code"),
                                             sizeid = v.GetString("sizeid")
                                         };

                var strvar = classobject.ToArray();

                string size = "";
                foreach (var para in strvar)
                {
                    // An empty sizeid still adds a segment ("| "), so the segment positions stay
                    // aligned across captions.
                    if (para.sizeid == "")
                    {
                        size = size + "| ";
                        continue;
                    }
                    size = size + "|" + para.sizeid;
                }
                // The first four characters of sizegroup, the length of "size", are removed. For
                // rises1 "col" and sizegroup "size2" the key is "col2". A sizegroup shorter than
                // four characters makes Substring throw.
                string rises1_v = rises1 + obj.sizegroup.Substring(4,obj.sizegroup.Length-4); 
                qarr.AddRange(new[]
                              {
                                  new CustomReportFields(rises1_v, rises2 + size, fieldwidth, fieldsummany1, "", "")
                              });

            }
            
             
            // No null or empty check comes before this, so the total is added whenever istotal is
            // set.
            if (istotal)
            {
                qarr.AddRange(new[]
                              {
                                  new CustomReportFields(total, "合计", fieldwidth, fieldsummany2, "", "")
                              });
            }
        
            return qarr;
        }
    }
}
