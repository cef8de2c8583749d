/*
 * Registers and runs a fixed-header SKC buy, sell and stock report that is built in ten named
 * steps. Register describes the report: its access powers, a begin and end date filter, the column
 * list from GetFilter and the query method name Query. It also puts the ordered step labels in
 * MessageInfo. Query calls GetSKCJXCReport on every call and then uses exec_step to choose what to
 * return: the temp table name at step 01, the incoming exec_temptable at the middle steps, or, at
 * step 10, SQL that reads the finished rows. The step labels are compared as exact strings, so the
 * texts in Register and Query must stay identical.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using Cloud.Public.Entity;
using RENVAREX.DefineReport.DataAccess;

namespace RENVAREX.DefineReport.BusinessLogic
{
    [ApiAttr("报表-进销存缩合汇总报表")]
    public class BLSKCJXCReport : BaseBusiness
    {
        [ApiAttr("report.fixed.skcjxc.report", "SKC进销存进销数据分析")]
        public CloudDataEntity Register()
        {
            CloudDataEntity result = new CloudDataEntity();
            DefineReportRegister register = new DefineReportRegister();
            register.report_type = EnumDefineReport.fixheader;
            register.AddPower(EnumDefinePower.base_supplier);
            register.AddPower(EnumDefinePower.base_depot);
            register.AddPower(EnumDefinePower.superior);

            // The begin date defaults to the first day of the current month, because the format
            // string fixes the day as 01; a run on the 17th defaults to the 1st of that month. The
            // end date defaults to the current moment.
            register.AddFilter(new DefineReportParam[]{
                new DefineReportParam(EnumDefineParam.date, "filter_begdate", "开始日期", "查询条件", DateTime.Now.ToString("yyyy-MM-01"), null, true),
                new DefineReportParam(EnumDefineParam.date, "filter_enddate", "结束日期", "查询条件", DateTime.Now, null, true)
            });

            // The same GetFilter list is returned again at step 10, so the registered columns and
            // the final result columns agree, including any column hidden for depot users.
            register.AddFields(GetFilter());
            register.report_query = "Query";
            result.Data = JsonHelper.ModelToJson(register);
            // Each step is an "NN,label" string. Query compares exec_step against the 01 and 10
            // texts here character for character, so editing a label here without editing Query
            // sends that step to the middle-step branch.
            var re_filter = new DbArray();
            re_filter.Add(new DbObject("step", "01,创建临时表"));
            re_filter.Add(new DbObject("step", "02,发货数据"));
            re_filter.Add(new DbObject("step", "03,总销售数据"));
            re_filter.Add(new DbObject("step", "04,选择仓店的当前库存+在途"));
            re_filter.Add(new DbObject("step", "05,选择收货地的当前库存+在途"));
            re_filter.Add(new DbObject("step", "06,近2周销售"));
            re_filter.Add(new DbObject("step", "07,计划入库差异"));
            re_filter.Add(new DbObject("step", "08,选择仓店结束日期库存"));
            re_filter.Add(new DbObject("step", "09,选择收货地结束日期库存"));
            re_filter.Add(new DbObject("step", "10,汇总数据,添加字段"));
            result.MessageInfo = JsonHelper.ModelToJson(re_filter);
            return result;
        }

        //获取表头字段
        public List<CloudFieldEntity> GetFilter()
        {
            // The first argument is not unique: many entries use 1, and xuhao and style_st_year
            // both use 1001. Only an id that appears once, such as 1016, can pick out a single
            // column.
            List<CloudFieldEntity> result = new List<CloudFieldEntity>();
            // The quantity and count columns carry SUM in the sixth argument, while the ranks,
            // ratios, dates and text columns leave it empty.
            result.AddRange(new CloudFieldEntity[]{
                new CloudFieldEntity(1001, "xuhao", "序号", 60, "","",true,false,0),     
                new CloudFieldEntity(1001, "style_st_year", "款式年份", 60, "","",true,false,0),
                new CloudFieldEntity(1002, "style_st_month", "款式季节", 60, "","",true,false,0),
                new CloudFieldEntity(1003, "style_st_type", "款式种类", 60, "","",true,false,0),
                new CloudFieldEntity(1004, "style_st_sex", "款式性别", 60, "","",true,false,0),
                new CloudFieldEntity(1005, "style_st_pitch", "款式定位", 60, "","",true,false,0),
                new CloudFieldEntity(1006, "style_st_xl", "款式小类", 60, "","",true,false,0),
                new CloudFieldEntity(1018, "style_st_bd", "款式波段", 60, "","",true,false,0),
                new CloudFieldEntity(1019, "style_st_xz", "款式科目", 60, "","",true,false,0),
                new CloudFieldEntity(1007, "skc", "SKC", 130, "","",true,false,0),
                new CloudFieldEntity(1008, "styleid", "款式编码", 100, "","",true,false,0),
                new CloudFieldEntity(1009, "colorid", "颜色编号", 100, "","",true,false,0),
                new CloudFieldEntity(1010, "style_color_name", "颜色名称", 100, "","",true,false,0),
                new CloudFieldEntity(1011, "style_s_name", "款式名称", 140, "","",true,false,0),
                new CloudFieldEntity(1, "style_x_price", "款式现价", 60, "","",true,false,0),
                new CloudFieldEntity(1, "style_h_cost", "计划成本价", 60, "","",true,false,0),
                new CloudFieldEntity(1014, "style_st_dl", "款式大类", 60, "","",true,false,0),
                new CloudFieldEntity(1015, "style_st_patern", "款式风格", 60, "","",true,false,0),
                new CloudFieldEntity(1016, "supname", "款式供应商名称", 60, "","",true,false,0),
                new CloudFieldEntity(1017, "minday", "最早到店日期", 80, "","",true,false,0),
                new CloudFieldEntity(1, "shdaynums", "已上货天数", 60, "","",true,false,0),
                new CloudFieldEntity(1, "rknums", "净入库", 60, "","SUM",true,false,0),
                new CloudFieldEntity(1, "jhnums", "净发货", 60, "","SUM",true,false,0),
                new CloudFieldEntity(1, "xsnums", "总销量", 60, "","SUM",true,false,0),
                new CloudFieldEntity(1, "paiming", "总销量在小类的排名", 60, "","",true,false,0),
                new CloudFieldEntity(1, "cknums", "选择仓店当前库存数量（含在途）", 60, "","SUM",true,false,0),
                new CloudFieldEntity(1, "ck_ls_nums", "选择仓店结束日期库存数量", 60, "","SUM",true,false,0),
                new CloudFieldEntity(1, "cdnums", "选择收货地库存数量（含在途）", 60, "","SUM",true,false,0),
                new CloudFieldEntity(1, "hz_ls_nums", "选择收货地结束日期库存数量", 60, "","SUM",true,false,0),
                new CloudFieldEntity(1, "ljxh", "累计消化率", 60, "","",true,false,0),
                new CloudFieldEntity(1, "xhlv", "累计售罄率", 60, "","",true,false,0),
                new CloudFieldEntity(1, "ljmll", "累计毛利率", 60, "","",true,false,0),
                new CloudFieldEntity(1, "ljdiscount", "累计平均折扣", 60, "","",true,false,0),
                new CloudFieldEntity(1, "dxdepotnums", "动销店铺数量", 60, "","SUM",true,false,0),
                new CloudFieldEntity(1, "phdepotnums", "铺货店数量", 60, "","SUM",true,false,0),
                new CloudFieldEntity(1, "dxlv", "动销店比例", 60, "","",true,false,0),
                new CloudFieldEntity(1, "ykcnums", "现存货店铺数", 60, "","SUM",true,false,0),
                new CloudFieldEntity(1, "jsxhnums", "近2周销量", 60, "","SUM",true,false,0),
                new CloudFieldEntity(1, "paimingtwo", "近2周销量排名", 60, "","",true,false,0),
                new CloudFieldEntity(1, "rjxhnums", "近2周日均销售", 60, "","",true,false,0),
                new CloudFieldEntity(1, "j2dxlv", "近2周消化率", 60, "","",true,false,0),
                new CloudFieldEntity(1039, "shday", "上货时间段", 60, "","",true,false,0),
                new CloudFieldEntity(1, "zzday", "现总库存可周转天数", 60, "","SUM",true,false,0),
                new CloudFieldEntity(1, "dmdepotnums", "现已出现断码的店铺个数", 60, "","SUM",true,false,0),
                new CloudFieldEntity(1042, "dmdepotzb", "断码的店铺数量占总店铺比例", 60, "","",true,false,0),
                new CloudFieldEntity(1, "fdnums", "已经翻单次数", 60, "","SUM",true,false,0),
                new CloudFieldEntity(1, "plantork_cynums", "计划入库差异", 60, "","SUM",true,false,0)
            });
            // For depot users with system switch P1002023 on, the supplier-name column is dropped.
            // Find returns the first entry with id 1016, and it is the only one.
            if (self.Params.UserType == EnumUserType.depot)
            {
                if (self.SystemParams.GetBoolean("P1002023")) result.Remove(result.Find(f => f.FieldId == 1016));
            }
            return result;
        }

        public CloudDataEntity Query()
        {
            CloudDataEntity result = new CloudDataEntity();
            using (DbReport db = self.GetDbReport())
            {
                DASKCJXCReport d = new DASKCJXCReport();
                // GetSKCJXCReport is called on every request, before the branch. Its returned temp
                // table name is used only by the 01 and 10 branches.
                string temptable = d.GetSKCJXCReport(db, self.Params);
                if (self.Get("exec_step").Value == "10,汇总数据,添加字段")
                {
                    // The SELECT and the DELETE use the same TOP count and the same xuhao order,
                    // so the rows handed back are then removed from the temp table. Format inserts
                    // the table name at all three {0} places.
                    result.Data = string.Format(@"
SELECT TOP @@ROWCOUNT a.*
FROM {0} a 
ORDER BY a.xuhao

DELETE FROM {0} WHERE xuhao IN(SELECT TOP @@ROWCOUNT a.xuhao FROM {0} a ORDER BY a.xuhao) 
", temptable);

                    // MessageInfo carries the temp table name and the same column JSON that
                    // Register sent. Tag is set to 1 only on this branch.
                    var p = new DbObject();
                    p.Set("temptable", temptable);
                    p.Set("cols", JsonHelper.ModelToJson(GetFilter()));
                    result.MessageInfo = JsonHelper.ModelToJson(p);
                    result.Tag = 1;
                }
                else if (self.Get("exec_step").Value == "01,创建临时表")
                {
                    result.Data = temptable;
                }
                else
                {
                    // The middle steps return the exec_temptable value they were given instead of
                    // the name just returned by the data-access call.
                    result.Data = self.Get("exec_temptable").Value;
                }
                // On every branch xuhao is named as the key column, matching the first field in
                // GetFilter.
                result.Value = "xuhao";
            }
            return result;
        }
    }
}
